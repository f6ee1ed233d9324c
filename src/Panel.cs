/*
 * Implements a generic UI panel that keeps buttons, line segments, headings, text boxes,
 * checkboxes and sliders in parallel lists, pairing each element with a group index that picks a
 * shared pair of offsets and an alpha at draw time. Checkboxes and sliders are bound by reflection
 * to a named static field of GameOptions. They read that field when built and on Update, and write
 * it back when toggled, clicked or scrolled, and a slider also saves settings to file when its
 * value changes. HandleInput checks buttons from last to first and returns the action string of
 * the first clicked visible one. Otherwise it toggles checkboxes, moves sliders and returns
 * "None". The two derived panels first draw a background into a stencil mask and begin a
 * stencil-using batch, then draw the base elements inside it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace Predestination
{
    public class Panel
    {
        /// <summary>
        /// Checkbox bound by name to a static bool field of GameOptions. With an empty name it
        /// reads and writes no field and only changes its own state.
        /// </summary>
        public class CheckBox
        {
            public ColouredUIElement checkbox;
            /// <summary>
            /// Drawn over the checkbox only while activated, in the same rectangle, which the
            /// constructor copies from the checkbox.
            /// </summary>
            public ColouredUIElement checkboxHighlight;
            /// <summary>
            /// Name of a public static bool field of GameOptions, or empty. If the name contains
            /// RESETADAPTOR, Toggle also resets the graphics adaptor.
            /// </summary>
            public string gameOption;
            /// <summary>
            /// The tooltip title and text are kept here as well as registered with MainUI, so a
            /// main-menu screen can show them itself.
            /// </summary>
            public string tooltipNameForMainMenu;
            public string tooltipDescForMainMenu;
            public bool activated;

            /// <summary>
            /// Re-reads the bound field so the checkbox follows changes made elsewhere.
            /// Panel.Update calls this for each checkbox. The unboxing cast throws if the field is
            /// not a bool.
            /// </summary>
            public void Update()
            {
                // Starting from false means an unbound checkbox is set back to unchecked on every
                // Update, so a toggle of it lasts only until the next Update.
                activated = false;
                if (gameOption.Length > 0)
                    activated = (bool)typeof(GameOptions).GetField(gameOption).GetValue(null);
                checkbox.activated = activated;
            }

            /// <summary>
            /// A null option name is stored as empty, so the later Length and Contains checks never
            /// see null.
            /// </summary>
            public CheckBox(int x, int y, string gameOptionToToggle, bool smallCheckbox)
            {
                gameOption = gameOptionToToggle;
                if (gameOptionToToggle == null)
                    gameOption = "";

                activated = false;
                if (gameOption.Length > 0)
                    activated = (bool)typeof(GameOptions).GetField(gameOption).GetValue(null);

                // The small and normal variants differ only in the textures loaded; the rest of
                // the setup is shared.
                if (smallCheckbox)
                {
                    checkbox = new ColouredUIElement("\\Small Checkbox", x, y);
                    checkboxHighlight = new ColouredUIElement("", "\\Small Checkbox Mouseover", "", x, y);
                }
                else
                {
                    checkbox = new ColouredUIElement("\\Checkbox", x, y);
                    checkboxHighlight = new ColouredUIElement("", "\\Checkbox Mouseover", "", x, y);
                }
                checkbox.mouseoverOnActivatedAndMouseover = true;
                checkbox.activated = activated;
                // All three rectangles are copied so the highlight keeps the checkbox's position
                // through any later use of original or final bounds.
                checkboxHighlight.bounds = checkbox.bounds;
                checkboxHighlight.originalBounds = checkbox.originalBounds;
                checkboxHighlight.finalBounds = checkbox.finalBounds;
            }

            /// <summary>
            /// Flips the state, plays the matching sound, writes the bound field and, for
            /// RESETADAPTOR options, resets the adaptor. Unlike the slider, nothing is saved to
            /// file here.
            /// </summary>
            public void Toggle()
            {
                activated = !activated;
                checkbox.activated = activated;
                if (activated)
                    Sound.Play("Checkbox On");
                else
                    Sound.Play("Checkbox Off");
                if (gameOption.Length > 0)
                    typeof(GameOptions).GetField(gameOption).SetValue(null, activated);
                // This runs after the field is written, so the adaptor reset happens with the new
                // value already in place.
                if (gameOption.Contains("RESETADAPTOR"))               
                    GameOptions.ResetGraphicsAdaptor();
            }

            public void SetTooltip(string title, string text)
            {
                MainUI.tooltips.Register(checkbox, title, text);
                tooltipNameForMainMenu = title;
                tooltipDescForMainMenu = text;
            }

            /// <summary>
            /// Both elements move by the same call, which keeps the highlight aligned with the
            /// checkbox.
            /// </summary>
            internal void Move(int x, int y)
            {
                checkbox.Move(x, y);
                checkboxHighlight.Move(x, y);
            }

            /// <summary>
            /// The single colour is passed as both colours. The highlight is drawn only while
            /// activated, so it marks the checked state.
            /// </summary>
            internal void Draw(Color white)
            {
                checkbox.Draw(white, white);
                if (activated)
                    checkboxHighlight.Draw(white, white);
            }

            /// <summary>
            /// Hit testing uses only the checkbox element. The highlight shares its rectangle, so
            /// the area is the same.
            /// </summary>
            internal bool Contains(int x, int y)
            {
                return checkbox.Contains(x, y);
            }

            /// <summary>
            /// The checkbox body goes through the two-colour overload, so the alpha given here
            /// reaches only the highlight.
            /// </summary>
            internal void Draw(Color white, Color uiColour, float alpha = 1f)
            {
                checkbox.Draw(white, uiColour);
                if (activated)
                    checkboxHighlight.Draw(white, uiColour, alpha);
            }           
        }

        /// <summary>
        /// Horizontal slider bound to a static float field of GameOptions that holds a fraction
        /// from 0 to 1. Clicks and scrolls snap it to sliderTicks equal steps.
        /// </summary>
        public class Slider
        {
            public ColouredUIElement sliderBackground;
            public ColouredUIElement sliderNotch;
            /// <summary>
            /// Number of equal steps, giving sliderTicks + 1 positions on the track. Every position
            /// calculation divides by this count.
            /// </summary>
            public int sliderTicks;
            public string gameOption;
            /// <summary>
            /// Fraction along the track from 0 to 1, mirrored into the bound GameOptions field
            /// whenever Mousedown or Scroll changes it.
            /// </summary>
            private float setting;
            public string tooltipNameForMainMenu;
            public string tooltipDescForMainMenu;

            /// <summary>
            /// Reads the bound float field, then places the notch on the track for that value. The
            /// field's type must be float or the unboxing cast throws.
            /// </summary>
            public Slider(int x, int y, string gameOptionToChange, int notches)
            {
                gameOption = gameOptionToChange;
                sliderTicks = notches;
                if (gameOption.Length > 0)
                    setting = (float)typeof(GameOptions).GetField(gameOption).GetValue(null);

                sliderBackground = new ColouredUIElement("", "\\Menus\\Slider Background", "", x, y);
                sliderBackground.mouseoverOnActivated = true;
                sliderBackground.activated = false;
                sliderNotch = new ColouredUIElement("", "\\PlanetScreen\\Teensy Weensy Territory Icon White", "", x, y);
                sliderNotch.mouseoverOnActivated = true;
                sliderNotch.activated = false;
                // Notch x is the left edge, plus half the notch width, plus the usable track
                // length times setting. For example, with background X 100 and width 200, notch
                // width 10 and setting 0.5: 100 + 5 + 190 * 0.5 = 200.
                sliderNotch.Move((int)(sliderBackground.bounds.X + sliderNotch.bounds.Width / 2 + (sliderBackground.bounds.Width - sliderNotch.bounds.Width) * setting), sliderBackground.bounds.Center.Y);
                // Every placement of the notch in this class is followed by Centre, here and in
                // Mousedown and Scroll, so new placement code should keep the same pairing.
                sliderNotch.Centre();
            }

            /// <summary>
            /// Registers the tooltip on the background, so hovering anywhere on the track shows it.
            /// The text is also kept for the main menu.
            /// </summary>
            public void SetTooltip(string title, string text)
            {
                MainUI.tooltips.Register(sliderBackground, title, text);
                tooltipNameForMainMenu = title;
                tooltipDescForMainMenu = text;
            }

            #region sliders

            /// <summary>
            /// Deal with clicking on a slider
            /// </summary>
            /// <param name="x"></param>
            /// <param name="y"></param>
            public void Mousedown(int x, int y)
            {
                // Only clicks inside the background rectangle change the value.
                if (sliderBackground.Contains(x, y))
                {
                    float oldSetting = setting;

                    // This raw fraction is replaced by the nearest tick in the loop below whenever
                    // any tick lies within 99999 pixels of x, so the stored value becomes i /
                    // sliderTicks.
                    float newPosition = (float)(x - sliderBackground.bounds.X) / sliderBackground.bounds.Width;
                    int lowestdif = 99999;
                    for (int i = 0; i <= sliderTicks; i++)
                    {
                        // Tick pixel positions use the same formula as notch placement, rounded
                        // away from zero. For example, with X 100, width 200, notch 10 and 10
                        // ticks, the spacing is 19, so tick 3 sits at 100 + 5 + 57 = 162.
                        int localTickPosition = (int)System.Math.Round(sliderBackground.bounds.X + sliderNotch.bounds.Width / 2 + ((sliderBackground.bounds.Width - sliderNotch.bounds.Width) / (float)sliderTicks) * i, System.MidpointRounding.AwayFromZero);
                        int dif = System.Math.Abs(x - localTickPosition);
                        // The strict comparison means a click exactly between two ticks picks the
                        // lower index.
                        if (dif < lowestdif)
                        {
                            lowestdif = dif;
                            newPosition = i / (float)sliderTicks;
                        }
                    }

                    setting = newPosition;
                    sliderNotch.Move((int)(sliderBackground.bounds.X + sliderNotch.bounds.Width / 2 + (sliderBackground.bounds.Width - sliderNotch.bounds.Width) * setting), sliderBackground.bounds.Center.Y);
                    sliderNotch.Centre();
                    // The field is written even when the value did not change, but the settings
                    // file is saved only on a real change.
                    typeof(GameOptions).GetField(gameOption).SetValue(null, setting);

                    if (oldSetting != setting)
                        GameOptions.SaveSettingsToFile();
                }
            }

            /// <summary>
            /// Strangely enough this function handles scrollling up and down
            /// </summary>
            /// <param name="scrolldif"></param>
            internal void Scroll(int scrolldif)
            {
                // The option may have been changed elsewhere (e.g. the main menu's own panel) since
                // this slider last read it, so the step starts from its current value.
                setting = (float)typeof(GameOptions).GetField(gameOption).GetValue(null);
                // Captured after the re-read, so the file is saved only when this scroll itself
                // changes the value.
                float oldSetting = setting;

                // Each scroll step moves one tick and is then clamped to 0 to 1. A scrolldif of 0
                // only places the notch again at the current value, which Move and Update depend on.
                if (scrolldif > 0)
                    setting += 1f / sliderTicks;
                else if (scrolldif < 0)
                    setting -= 1f / sliderTicks;
                // Clamping also pulls back any out-of-range value written elsewhere. Since
                // Panel.Update calls Scroll(0), such a value is corrected and saved on the next
                // update.
                if (setting < 0)
                    setting = 0;
                if (setting > 1)
                    setting = 1;
                sliderNotch.Move((int)(sliderBackground.bounds.X + sliderNotch.bounds.Width / 2 + (sliderBackground.bounds.Width - sliderNotch.bounds.Width) * setting), sliderBackground.bounds.Center.Y);
                sliderNotch.Centre();
                // Written back on every call, including scrolldif 0, so the field always ends up
                // holding the clamped value.
                typeof(GameOptions).GetField(gameOption).SetValue(null, setting);

                if (oldSetting != setting)
                    GameOptions.SaveSettingsToFile();
            }

            #endregion

            /// <summary>
            /// After moving both elements, Scroll(0) puts the notch back at the current value's
            /// position on the moved background.
            /// </summary>
            internal void Move(int x, int y)
            {
                sliderBackground.Move(x, y);
                sliderNotch.Move(x, y);
                Scroll(0);
            }

            /// <summary>
            /// Draws the background, then the notch, then the track line and tick marks over both.
            /// </summary>
            internal void Draw(Color white, Color uiColour, float alpha)
            {
                sliderBackground.Draw(white, uiColour, alpha);
                sliderNotch.Draw(white, uiColour, alpha);
                
                Color color = new Color(0.7f, 0.7f, 0.7f, alpha);
                // The track line runs from half a notch width inside each end, which matches the
                // range of notch positions. For example, with X 100, width 200 and notch 10, it
                // spans x 105 to 295.
                SpriteBatchXNA.DrawLine(new Vector2(sliderBackground.bounds.X + sliderNotch.bounds.Width / 2, sliderBackground.bounds.Center.Y), new Vector2(sliderBackground.bounds.Right - sliderNotch.bounds.Width / 2, sliderBackground.bounds.Center.Y), color, 3);

                // Every fifth index, counting from 0, is a major tick. Ticks reach a fraction of
                // the background height above and below its centre. With height 20, major ticks
                // span 16 pixels and minor ticks span 10.
                for (int i = 0; i <= sliderTicks; i++)
                {
                    // minor ticks
                    Color color2 = new Color(0.4f, 0.4f, 0.4f, 1f);
                    float length = 0.25f;
                    // major ticks
                    if (i % 5 == 0)
                    {
                        color2 = new Color(0.6f, 0.6f, 0.6f, 1f);
                        length = 0.4f;
                    }
                    // Same x formula as Mousedown, without rounding, so the marks line up with the
                    // snap positions.
                    float tickTop0 = sliderBackground.bounds.X + sliderNotch.bounds.Width / 2 + ((sliderBackground.bounds.Width - sliderNotch.bounds.Width) / (float)sliderTicks) * i;
                    float tickTop1 = sliderBackground.bounds.Center.Y - sliderBackground.bounds.Height * length;
                    float tickBottom0 = sliderBackground.bounds.X + sliderNotch.bounds.Width / 2 + ((sliderBackground.bounds.Width - sliderNotch.bounds.Width) / (float)sliderTicks) * i;
                    float tickBottom1 = sliderBackground.bounds.Center.Y + sliderBackground.bounds.Height * length;
                    SpriteBatchXNA.DrawLine(new Vector2(tickTop0, tickTop1), new Vector2(tickBottom0, tickBottom1), color, 2);
                }
            }
        }

        /// <summary>
        /// Plain holder for boxed text. Panel.Draw adds the group offsets to bounds and scales
        /// textColor's alpha by the group alpha.
        /// </summary>
        public class TextBox
        {
            public string text;
            public Rectangle bounds;
            public Color textColor;
            public bool border;
            public float fontSize;
            public bool fontBold;
            public Shared.CentreAxis centreAxis;

            public TextBox(float fontSize, bool fontBold, string text, Rectangle bounds, Color textColor, bool border, Shared.CentreAxis centreAxis)
            {
                this.text = text;
                this.bounds = bounds;
                this.textColor = textColor;
                this.border = border;
                this.fontSize = fontSize;
                this.fontBold = fontBold;
                this.centreAxis = centreAxis;
            }
        }

        /// <summary>
        /// Plain holder for a heading. Panel.Draw adds the group offsets to headingPosition and
        /// passes rotation, centreAxis and border to Shared.DrawText.
        /// </summary>
        public class Heading
        {
            public float fontSize; 
            public bool fontBold; 
            public string heading;
            public Vector2 headingPosition;
            public float rotation;
            public Shared.CentreAxis centreAxis;
            public Color textColor;
            public bool border;

            public Heading(float fontSize, bool fontBold, string heading, Vector2 headingPosition, float rotation, Shared.CentreAxis centreAxis, Color textColor, bool border)
            {
                this.fontSize = fontSize;
                this.fontBold = fontBold;
                this.heading = heading;
                this.headingPosition = headingPosition;
                this.rotation = rotation;
                this.centreAxis = centreAxis;
                this.textColor = textColor;
                this.border = border;
            }
        }

        /// <summary>
        /// UI panel that is relatively generic
        /// </summary>
        /// 
        public Rectangle bounds;
        /// <summary>
        /// buttons, buttonActions, buttonClickOnce and buttonsGroup are parallel lists by index.
        /// Every add method appends to all four, so indexes stay aligned.
        /// </summary>
        public List<ColouredUIElement> buttons;
        public List<string> buttonActions;
        public List<bool> buttonClickOnce;
        /// <summary>
        /// Holds two points per line, start then end, while linesGroup and lineColours hold one
        /// entry per line. Draw therefore reads them at i / 2.
        /// </summary>
        public List<Vector2> lines;
        public List<int> linesGroup;
        public List<int> headingsGroup;
        public List<int> buttonsGroup;
        /// <summary>
        /// Offset per group, indexed by group number. Draw adds this and elementGroupOffset2
        /// together. The constructor allocates ten groups, so a group number outside 0 to 9 makes
        /// Draw throw.
        /// </summary>
        public List<Vector2> elementGroupOffset;
        public List<Vector2> elementGroupOffset2;
        /// <summary>
        /// Per-group alpha, multiplied by the alpha passed to Draw.
        /// </summary>
        public List<float> elementGroupAlphas;
        public List<Color> lineColours;
        public List<Heading> headings;

        /// <summary>
        /// textBoxes, checkboxes and sliders each have a group list kept parallel by their add
        /// methods.
        /// </summary>
        public List<TextBox> textBoxes;
        public List<int> textBoxGroup;

        public List<CheckBox> checkboxes;
        public List<int> checkboxGroup;

        public List<Slider> sliders;
        public List<int> sliderGroup;

        public Color textColour;
        public List<float> headingsRotations;

        /// <summary>
        /// Creates every list, copies the area into bounds and allocates ten groups with zero
        /// offsets and full alpha. The group numbers used by callers index these lists.
        /// </summary>
        public Panel(Rectangle area)
        {
            buttons = new List<ColouredUIElement>();
            buttonActions = new List<string>();
            buttonClickOnce = new List<bool>();
            lines = new List<Vector2>();
            lineColours = new List<Color>();
            headings = new List<Heading>();
            bounds = new Rectangle(area.X, area.Y, area.Width, area.Height);
            textColour = new Color(0.7f, 0.7f, 0.7f, 1f);
            linesGroup = new List<int>();
            headingsGroup = new List<int>();
            buttonsGroup = new List<int>();
            sliders = new List<Slider>();
            sliderGroup = new List<int>();
            headingsRotations = new List<float>();
            textBoxes = new List<TextBox>();
            textBoxGroup = new List<int>();
            checkboxes = new List<CheckBox>();
            checkboxGroup = new List<int>();
            elementGroupAlphas = new List<float>();
            elementGroupOffset = new List<Vector2>();
            elementGroupOffset2 = new List<Vector2>();

            // first group both moves with main menu and has offset for animation
            // this alpha group contains headings to main main menu plus first 2 element groups
            elementGroupOffset.Add(new Vector2(0f, 0f));
            elementGroupOffset2.Add(new Vector2(0f, 0f));
            elementGroupAlphas.Add(1f);

            // allocate element groups for main menu (must match list in PlayerDetailsScreen, they are indexes)
            elementGroupOffset.Add(new Vector2(0f, 0f)); // empire details add ship
            elementGroupOffset.Add(new Vector2(0f, 0f)); // empire details add ship air
            elementGroupOffset.Add(new Vector2(0f, 0f)); // empire details add ship land
            elementGroupOffset.Add(new Vector2(0f, 0f)); // empire details add building
            elementGroupOffset.Add(new Vector2(0f, 0f)); // empire details add building air
            elementGroupOffset.Add(new Vector2(0f, 0f)); // empire details add building land
            elementGroupOffset.Add(new Vector2(0f, 0f)); // system info
            elementGroupOffset.Add(new Vector2(0f, 0f)); // system info
            elementGroupOffset.Add(new Vector2(0f, 0f)); // surrender detail overlay

            elementGroupOffset2.Add(new Vector2(0f, 0f)); // empire details add ship
            elementGroupOffset2.Add(new Vector2(0f, 0f)); // empire details add ship air
            elementGroupOffset2.Add(new Vector2(0f, 0f)); // empire details add ship land
            elementGroupOffset2.Add(new Vector2(0f, 0f)); // empire details add building
            elementGroupOffset2.Add(new Vector2(0f, 0f)); // empire details add building air
            elementGroupOffset2.Add(new Vector2(0f, 0f)); // empire details add building land
            elementGroupOffset2.Add(new Vector2(0f, 0f)); // system info
            elementGroupOffset2.Add(new Vector2(0f, 0f)); // system info
            elementGroupOffset2.Add(new Vector2(0f, 0f)); // surrender detail overlay

            elementGroupAlphas.Add(1f); // empire details add ship
            elementGroupAlphas.Add(1f); // empire details add ship air
            elementGroupAlphas.Add(1f); // empire details add ship land
            elementGroupAlphas.Add(1f); // empire details add building
            elementGroupAlphas.Add(1f); // empire details add building air
            elementGroupAlphas.Add(1f); // empire details add building land
            elementGroupAlphas.Add(1f); // system info
            elementGroupAlphas.Add(1f); // system info
            elementGroupAlphas.Add(1f); // surrender detail overlay

            ResetAnimation();
        }

        public void AddButton(ColouredUIElement button, string action, string label, Color textBaseColour, Color textMouseOverColour)
        {
            // Adds the label at font size 10 with no black border. The overloads below differ only
            // in the border flag and group number.
            button.AddText(10, label, textBaseColour, textMouseOverColour, false);
            buttons.Add(button);
            buttonActions.Add(action);
            buttonsGroup.Add(0);
            // Each add method here stores true, so the StartAnimating branch in HandleInput runs
            // only for entries later changed to false.
            buttonClickOnce.Add(true);
        }

        public void AddButton(ColouredUIElement button, string action, string label, Color textBaseColour, Color textMouseOverColour, bool textBlackBorder)
        {
            button.AddText(10, label, textBaseColour, textMouseOverColour, textBlackBorder);
            buttons.Add(button);
            buttonActions.Add(action);
            buttonsGroup.Add(0);
            buttonClickOnce.Add(true);
        }

        public void AddButton(ColouredUIElement button, string action, string label, Color textBaseColour, Color textMouseOverColour, bool textBlackBorder, int groupNumber)
        {
            button.AddText(10, label, textBaseColour, textMouseOverColour, textBlackBorder);
            buttons.Add(button);
            buttonActions.Add(action);
            buttonsGroup.Add(groupNumber);
            buttonClickOnce.Add(true);
        }

        /// <summary>
        /// Lines added without a group number go to group 0, which Draw offsets and fades like any
        /// other group.
        /// </summary>
        public void AddLine(Color colour, Vector2 start, Vector2 end)
        {
            lines.Add(start);
            lines.Add(end);
            linesGroup.Add(0);
            lineColours.Add(colour);
        }

        public void AddLine(Color colour, Vector2 start, Vector2 end, int groupNumber)
        {
            lines.Add(start);
            lines.Add(end);
            linesGroup.Add(groupNumber);
            lineColours.Add(colour);
        }

        /// <summary>
        /// Same as AddButton except that no label text is added to the element.
        /// </summary>
        public void AddClickableUIElement(ColouredUIElement button, string action)
        {
            buttons.Add(button);
            buttonActions.Add(action);
            buttonClickOnce.Add(true);
            buttonsGroup.Add(0);
        }

        public void AddClickableUIElement(ColouredUIElement button, string action, int groupNumber)
        {
            buttons.Add(button);
            buttonActions.Add(action);
            buttonClickOnce.Add(true);
            buttonsGroup.Add(groupNumber);
        }

        public void AddHeading(Heading heading, int groupNumber)
        {
            headings.Add(heading);
            headingsGroup.Add(groupNumber);
        }

        /// <summary>
        /// This overload always stores the heading as bold.
        /// </summary>
        public void AddHeading(float fontSize, string heading, Vector2 headingPosition, float rotation, Shared.CentreAxis centreAxis, Color textColor, bool border, int groupNumber)
        {
            Heading heading2 = new Heading(fontSize, true, heading, headingPosition, rotation, centreAxis, textColor, border);
            headings.Add(heading2);
            headingsGroup.Add(groupNumber);
        }

        public void AddHeading(float fontSize, bool bold, string heading, Vector2 headingPosition, float rotation, Shared.CentreAxis centreAxis, Color textColor, bool border, int groupNumber)
        {
            Heading heading2 = new Heading(fontSize, bold, heading, headingPosition, rotation, centreAxis, textColor, border);
            headings.Add(heading2);
            headingsGroup.Add(groupNumber);
        }

        #region sliders

        /// <summary>
        /// Sliders added without a group number use group 0's alpha.
        /// </summary>
        internal void AddSlider(Slider slider)
        {
            sliders.Add(slider);
            sliderGroup.Add(0);
        }

        internal void AddSlider(Slider slider, int groupNumber)
        {
            sliders.Add(slider);
            sliderGroup.Add(groupNumber);
        }

        #endregion

        public void AddTextBox(TextBox box, int groupNumber)
        {
            textBoxes.Add(box);
            textBoxGroup.Add(groupNumber);
        }

        /// <summary>
        /// Button hits end the call at once, so checkboxes and sliders are handled only when no
        /// button was clicked. Buttons are scanned from last to first, and Draw paints later
        /// buttons over earlier ones, so the topmost button wins an overlap.
        /// </summary>
        public virtual string HandleInput(int x, int y, bool click, int scrolldif, bool doubleclick, bool leftMouseDown)
        {
            string action = "None";
            for (int i = buttons.Count - 1; i >= 0; i--)
            {
                // Animation advances here, once per call. On a click, buttons with lower indexes
                // are skipped for that call because of the early return.
                if (buttons[i].animating)
                    buttons[i].Animate();

                // Hit testing uses the bounds that Draw last set from finalBounds plus group
                // offsets, so the clickable area follows where the button was drawn.
                if (buttons[i].Contains(x, y) && click && buttons[i].visible)
                {
                    // Buttons with either mouseover flag act as toggles and flip their activated
                    // state on each click.
                    if (buttons[i].mouseoverOnActivated || buttons[i].mouseoverOnActivatedAndMouseover)
                        buttons[i].activated = !buttons[i].activated;

                    if (!buttonClickOnce[i])
                        buttons[i].StartAnimating();

                    return buttonActions[i];
                }
            }

            // There is no early return here, so every checkbox under the point toggles. The hit
            // test uses the checkbox's own bounds without any group offset.
            for (int i = 0; i < checkboxes.Count; i++)
            {
                if (checkboxes[i].Contains(x, y) && click)
                    checkboxes[i].Toggle();
            }

            #region sliders
            
            // A held left button takes priority over scrolling. Mousedown runs on every call while
            // leftMouseDown is true, so dragging across the track keeps snapping the notch to the
            // nearest tick.
            for (int i = 0; i < sliders.Count; i++)
            {
                if (sliders[i].sliderBackground.Contains(x, y) && leftMouseDown)
                    sliders[i].Mousedown(x, y);
                else if (sliders[i].sliderBackground.Contains(x, y) && scrolldif != 0)
                    sliders[i].Scroll(scrolldif);
            }

            #endregion

            // Still "None" when a checkbox or slider changed, so callers learn only of button
            // actions.
            return action;
        }

        /// <summary>
        /// Draws buttons, headings, text boxes, lines, checkboxes, then sliders, so later kinds
        /// appear over earlier ones. Each element's alpha is its group alpha times the alpha given
        /// here.
        /// </summary>
        public virtual void Draw(Color white, Color uiColour, float alpha)
        {
            for (int i = 0; i < buttons.Count; i++)
            {
                if (buttons[i].visible)
                {
                    // Rebuilds bounds from finalBounds plus both group offsets. For example,
                    // finalBounds X 100 with offsets 20 and -5 gives X 115, and HandleInput hit
                    // tests against that result.
                    buttons[i].bounds = new Rectangle((int)(buttons[i].finalBounds.X + elementGroupOffset[buttonsGroup[i]].X + elementGroupOffset2[buttonsGroup[i]].X),
                                                      (int)(buttons[i].finalBounds.Y + elementGroupOffset[buttonsGroup[i]].Y + elementGroupOffset2[buttonsGroup[i]].Y),
                                                       buttons[i].finalBounds.Width, buttons[i].finalBounds.Height);
                    // For example, group alpha 0.5 with a Draw alpha of 0.8 draws the button at
                    // 0.4.
                    buttons[i].Draw(white, uiColour, elementGroupAlphas[buttonsGroup[i]] * alpha);
                }
            }

            for (int i = 0; i < headings.Count; i++)
            {
                // Multiplying by (1, 1, 1, a) keeps the heading's RGB and scales only its alpha.
                Shared.DrawText(headings[i].fontSize, true, headings[i].heading, 
                                                headings[i].headingPosition + elementGroupOffset[headingsGroup[i]] + elementGroupOffset2[headingsGroup[i]], 
                                                new Color(headings[i].textColor.ToVector4() * new Vector4(1f, 1f, 1f, elementGroupAlphas[headingsGroup[i]] * alpha)),
                                                headings[i].centreAxis, headings[i].border, headings[i].rotation);
            }

            for (int i = 0; i < textBoxes.Count; i++)
            {
                Shared.DrawTextInBox(textBoxes[i].fontSize, textBoxes[i].fontBold, textBoxes[i].text, 
                                                new Rectangle((int)(textBoxes[i].bounds.X + elementGroupOffset[textBoxGroup[i]].X + elementGroupOffset2[textBoxGroup[i]].X),
                                                      (int)(textBoxes[i].bounds.Y + elementGroupOffset[textBoxGroup[i]].Y + elementGroupOffset2[textBoxGroup[i]].Y),
                                                       textBoxes[i].bounds.Width, textBoxes[i].bounds.Height),
                                                new Color(textBoxes[i].textColor.ToVector4() * new Vector4(1f, 1f, 1f, elementGroupAlphas[textBoxGroup[i]] * alpha)),
                                                textBoxes[i].centreAxis, textBoxes[i].border);
            }

            // Steps by two through the point list. Colour and group come from index i / 2, so line
            // k uses points 2k and 2k + 1.
            for (int i = 0; i < lines.Count; i += 2)
            {
                SpriteBatchXNA.DrawLine(lines[i] + elementGroupOffset[linesGroup[i / 2]] + elementGroupOffset2[linesGroup[i / 2]], 
                                        lines[i + 1] + elementGroupOffset[linesGroup[i / 2]] + elementGroupOffset2[linesGroup[i / 2]],
                                        new Color(lineColours[i / 2].ToVector4() * new Vector4(1f, 1f, 1f, elementGroupAlphas[linesGroup[i / 2]] * alpha)), 
                                        1f);
            }

            // Checkboxes and sliders take only their group alpha; their positions get no group
            // offset.
            for (int i = 0; i < checkboxes.Count; i++)
            {
                checkboxes[i].Draw(white, uiColour, elementGroupAlphas[checkboxGroup[i]] * alpha);
            }

            #region sliders

            for (int i = 0; i < sliders.Count; i++)
            {
                sliders[i].Draw(white, uiColour, elementGroupAlphas[sliderGroup[i]] * alpha);
            }

            #endregion
        }

        /// <summary>
        /// Replaces the element lists with new empty ones. The group offset and alpha lists are
        /// left as they are, so the ten groups from the constructor stay valid, and sliders and
        /// sliderGroup also keep their entries.
        /// </summary>
        protected void Reset()
        {
            buttons = new List<ColouredUIElement>();
            buttonActions = new List<string>();
            buttonClickOnce = new List<bool>();
            lines = new List<Vector2>();
            lineColours = new List<Color>();
            headings = new List<Heading>();
            textColour = new Color(0.7f, 0.7f, 0.7f, 1f); 
            linesGroup = new List<int>();
            headingsGroup = new List<int>();
            buttonsGroup = new List<int>();
            headingsRotations = new List<float>();
            textBoxes = new List<TextBox>();
            textBoxGroup = new List<int>();
            checkboxes = new List<CheckBox>();
            checkboxGroup = new List<int>();
        }

        internal void AddCheckBox(CheckBox checkbox, int groupNumber)
        {
            checkboxes.Add(checkbox);
            checkboxGroup.Add(groupNumber);
        }

        /// <summary>
        /// Re-syncs every checkbox and slider from GameOptions. For sliders this goes through
        /// Scroll(0), which also clamps and may save.
        /// </summary>
        public virtual void Update()
        {
            for (int i = 0; i < checkboxes.Count; i++)
            {
                checkboxes[i].Update();
            }

            #region sliders

            for (int i = 0; i < sliders.Count; i++)
            {
                sliders[i].Scroll(0);
            }

            #endregion
        }

        /// <summary>
        /// Sets every allocated group back to zero offsets and full alpha.
        /// </summary>
        internal void ResetAnimation()
        {
            for (int i = 0; i < elementGroupOffset.Count; i++)
            {
                elementGroupOffset[i] = new Vector2(0f, 0f);
                elementGroupOffset2[i] = new Vector2(0f, 0f);
                elementGroupAlphas[i] = 1f;
            }
        }
    }

    /// <summary>
    /// Blank panel using UI blur that hides stuff underneath it
    /// </summary>
    public class PanelTemplate : Panel
    {
        private ColouredUIElement header;
        private Texture2D blankTechImage;
        private BasicEffect basicEffect;

        /// <summary>
        /// Reset runs after the base constructor. It gives empty element lists and keeps the ten
        /// groups. The background texture path depends on the current UI name.
        /// </summary>
        public PanelTemplate(Rectangle area) : base(area)
        {
            Reset();
            basicEffect = new BasicEffect(Shared.Device);
            blankTechImage = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\Technology\\background.png");
            header = new ColouredUIElement("", "\\Technology\\header", "", 0, 0);
        }

        public override string HandleInput(int x, int y, bool click, int scrolldif, bool doubleclick, bool leftMouseDown)
        {
            string action = base.HandleInput(x, y, click, scrolldif, doubleclick, leftMouseDown);
            return action;
        }

        /// <summary>
        /// Empty, so the base checkbox and slider re-sync does not run for this panel.
        /// </summary>
        public override void Update()
        {
        }

        /// <summary>
        /// Draws the background into the stencil mask using the alpha test effect. It then begins a
        /// stencil-using alpha-blend batch and draws the base elements inside it. No End follows
        /// this second Begin in this method.
        /// </summary>
        public override void Draw(Color white, Color uiColour, float alpha)
        {
            Color whiteWithAlpha = new Color(white, alpha);
            Color uiColourWithAlpha = new Color(uiColour, alpha);

            SpriteBatchXNA.Begin(GraphicsStates.State.StencilMaskDraw, SpriteSortMode.Immediate, SpriteBatchXNA.alphaTestEffect);
            SpriteBatchXNA.Draw(blankTechImage, new Rectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height), white);
            SpriteBatchXNA.End();
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Immediate);

            base.Draw(white, uiColour, alpha);
        }
    }

    /// <summary>
    /// Panel with its own background and a PlanetEmpireWindow, which Update resizes around the
    /// panel and HandleInput and Draw drive after the base elements.
    /// </summary>
    public class PlanetEmpirePanel : Panel
    {
        private ColouredUIElement header;
        private Texture2D blankTechImage;
        private BasicEffect basicEffect;
        public PlanetEmpireWindow empireWindow;

        public PlanetEmpirePanel(Rectangle area) : base(area)
        {
            Reset();
            basicEffect = new BasicEffect(Shared.Device);
            blankTechImage = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\Ship Design Panel Background.png");
            header = new ColouredUIElement("", "\\Technology\\header", "", 0, 0);
            empireWindow = new PlanetEmpireWindow("", 0, 0, 0, 0);
        }

        /// <summary>
        /// Replaces the base Update, so checkboxes and sliders are not re-synced here. On each call
        /// it sizes the window, activates it and sets selectedShip to -1. For example, bounds (100,
        /// 300, 400, 200) with uiScale 1 give a window at (100, 80) sized 380 by 440.
        /// </summary>
        public override void Update()
        {
            int differenceX = (int)(20 * Shared.uiScale);
            Rectangle empireWindowBounds = new Rectangle(bounds.X, bounds.Y - bounds.Height - differenceX, bounds.Width - differenceX, bounds.Height * 2 + differenceX * 2);
            empireWindow.bounds = empireWindowBounds;
            empireWindow.originalBounds = empireWindowBounds;
            empireWindow.finalBounds = empireWindowBounds;
            empireWindow.activated = true;
            empireWindow.selectedShip = -1;
        }

        /// <summary>
        /// The window's input is handled on every call, whatever action the base panel returns.
        /// </summary>
        public override string HandleInput(int x, int y, bool click, int scrolldif, bool doubleclick, bool leftMouseDown)
        {
            string action = base.HandleInput(x, y, click, scrolldif, doubleclick, leftMouseDown);

            empireWindow.HandleInput(true);

            return action;
        }

        /// <summary>
        /// Uses the same stencil setup as PanelTemplate. The empire window is drawn last, over all
        /// base elements.
        /// </summary>
        public override void Draw(Color white, Color uiColour, float alpha)
        {
            Color whiteWithAlpha = new Color(white, alpha);
            Color uiColourWithAlpha = new Color(uiColour, alpha);

            SpriteBatchXNA.Begin(GraphicsStates.State.StencilMaskDraw, SpriteSortMode.Immediate, SpriteBatchXNA.alphaTestEffect);
            SpriteBatchXNA.Draw(blankTechImage, new Rectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height), white);
            SpriteBatchXNA.End();
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Immediate);

            base.Draw(white, uiColour, alpha);

            empireWindow.Draw(white, uiColour, false, alpha);
        }
    }
}
