/*
 * Runs the research screen: a star map of the player race's technologies for one research field at
 * a time, and a preview pane for the hovered or chosen technology. Initialise loads textures and
 * lays out the field buttons, the scroll controls and the preview pane. Refresh calls Initialise
 * on first use, places one star per technology in world space, projects it to set that
 * technology's buttonBounds hit box, and fills the per-field lists techFields, techImages,
 * techAlphas and techAlphaIncreasings. HandleInput scrolls through ScrollPage, finds the hovered
 * technology from the hit boxes, fades previews and starts research on a click. Draw renders
 * links, era bands, labels, stars and the fading previews.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Predestination
{
    public class ResearchPanel : Panel
    {
        /// <summary>
        /// Preview pane at the bottom left of the panel; its bounds place the technology image, the
        /// model preview, the lock icon and the dividing line above it.
        /// </summary>
        private ColouredUIElement expandedPaneImage;
        private Panel.TextBox techInfoBox;
        private Panel.Heading techName;
        /// <summary>
        /// Scroll arrows, bar and notch are created off-screen in Initialise, and Draw positions
        /// them on every frame at the panel's right edge.
        /// </summary>
        private ColouredUIElement scrollleft;
        private ColouredUIElement scrollright;
        private ColouredUIElement scrollbar;
        private ColouredUIElement scrollnotch;
        private ColouredUIElement line;
        public List<ColouredUIElement> fieldButtons;
        private ColouredUIElement synergiesButton;
        private ColouredUIElement eraHeaderImage;
        private ColouredUIElement startResearchButton;
        public Texture2D blankTechImage;
        private List<Texture2D> fieldImages;
        private int lasty;
        /// <summary>
        /// True while the scrollbar is being dragged. ScrollPage sets it on mouse-down over the bar
        /// and clears it on mouse-up.
        /// </summary>
        private bool scrolling;
        /// <summary>
        /// World-space width (five sixths of it) and height of the map area, measured in Refresh
        /// from unprojected screen points; star and era positions are multiples of these.
        /// </summary>
        private float xdifference;
        private float ydifference;
        /// <summary>
        /// Map corners unprojected at depth 0 with the unscrolled view, so that they are
        /// independent of the current scroll.
        /// </summary>
        private Vector3 bottomleft;
        private Vector3 bottomright;
        private Vector3 topleft;
        /// <summary>
        /// Per field, technologies in walk order (era, then block, then slot, skipping nulls).
        /// Index j here matches techImages, techAlphas, techAlphaIncreasings and the order in which
        /// stars were added to that field's handler.
        /// </summary>
        public List<List<Technology>> techFields;
        public List<List<Texture2D>> techImages;
        /// <summary>
        /// Preview opacity per technology, kept between -0.12 and 1. Only values above 0 are drawn,
        /// so the negative floor delays a fade-in.
        /// </summary>
        private List<List<float>> techAlphas;
        /// <summary>
        /// Per-technology fade direction. HandleInput clears every flag each frame and then sets at
        /// most one.
        /// </summary>
        private List<List<bool>> techAlphaIncreasings;
        /// <summary>
        /// Screen position of each era header, one per era of field 0. It is rebuilt in Refresh and
        /// updated in place by ScrollPage.
        /// </summary>
        private List<Vector2> eraButtonPos;
        public int selectedFieldIndex;
        private Texture2D researchPanelMask;
        private Texture2D techButtonUnlockProgress;
        private Texture2D highlightedResearch;
        public Texture2D lockedTechImage;
        private int eraHeight;
        private int eraWidth;
        private BasicEffect basicEffect;
        /// <summary>
        /// One minus the brightest preview alpha, recomputed in HandleInput on each call.
        /// </summary>
        private float blankTechAlpha;
        /// <summary>
        /// Projection borrowed from the galaxy camera, so Project and Unproject agree with the
        /// map's world coordinates.
        /// </summary>
        private Matrix projection;
        private Matrix viewMatrix;
        /// <summary>
        /// Camera position; its Y follows scrollX in ScrollPage, and viewMatrix is always rebuilt
        /// as the inverse translation to it.
        /// </summary>
        private Vector3 coordinates;
        private Effect starEffect;
        private Texture2D starBillboard;
        /// <summary>
        /// Hovered technology and its walk index. When mouseOverTechnologyLocked is true,
        /// HandleInput keeps the previous hover instead of recalculating it.
        /// </summary>
        private Technology mouseOverTechnology;
        private int mouseOverTechnologyInt;
        private bool mouseOverTechnologyLocked;
        public bool opened;
        /// <summary>
        /// Scroll offset, clamped between 0 and scrollXMax when the wheel or the arrows move it.
        /// </summary>
        private int scrollX;
        private int scrollXMax;
        /// <summary>
        /// Technology picked in this panel, with its field and walk index. Its preview stays lit
        /// when nothing is hovered, and the three values are reset to null and -1 once the race has
        /// no current project.
        /// </summary>
        private Technology researchingTech;
        private int researchingTechField;
        private int researchingTechNumber;
        public bool initialised;
        /// <summary>
        /// Cleared by Refresh, so setting it marks the panel as needing a rebuild.
        /// </summary>
        public bool scheduleRefresh;
        private List<ResearchField> fields;
        /// <summary>
        /// Per-field billboard handlers. stars draw additively and blackStars subtractively.
        /// Refresh refills both lists from fieldStars and fieldStarsBlack, which hold five handlers
        /// each, created in Initialise.
        /// </summary>
        private List<GalaxyBillboardHandler> stars;
        private List<GalaxyBillboardHandler> blackStars;
        private List<GalaxyBillboardHandler> fieldStars;
        private List<GalaxyBillboardHandler> fieldStarsBlack;

        /// <summary>
        /// Places a fixed camera 100 units along Z looking at the map plane. The view is the
        /// inverse of that translation, and scrolling later moves only its Y.
        /// </summary>
        public ResearchPanel(Rectangle area) : base(area)
        {
            selectedFieldIndex = 0;
            coordinates = new Vector3(0f, 0f, 100f);
            viewMatrix = Matrix.Invert(Matrix.CreateTranslation(coordinates));
            projection = Shared.cameraGalaxy.projection;
            basicEffect = new BasicEffect(Shared.Device);
        }

        /// <summary>
        /// Loads every texture and lays out the static elements. Refresh and ScrollPage call it
        /// when initialised is false, so it runs before any star layout.
        /// </summary>
        public void Initialise()
        {
            this.Reset();
            this.initialised = true;
            this.fields = Level.races[Level.myRace].researchFields;
            this.scrollX = 0;
            this.selectedFieldIndex = 0;
            // Era width is 95% of the panel; era height is a quarter of it less a 48th, for
            // example 960 px gives 240 - 20 = 220.
            this.eraWidth = (int)((float)this.bounds.Width * 0.95f);
            this.eraHeight = this.bounds.Height / 4 - this.bounds.Height / 48;
            // A light grey despite its name; it colours the technology heading.
            Color white = new Color(0.7f, 0.7f, 0.7f, 1f);
            // Asset paths are built from GameOptions.UIName, so each UI skin supplies its own
            // copies of these images.
            this.researchPanelMask = Shared.Content.Load<Texture2D>(string.Concat(new object[]
            {
                "UIimages\\",
                GameOptions.UIName,
                "\\Menus\\Research\\researchpanemask.png"
            }));
            this.techButtonUnlockProgress = Shared.Content.Load<Texture2D>(string.Concat(new object[]
            {
                "UIimages\\",
                GameOptions.UIName,
                "\\Menus\\Research\\TechUnlock.png"
            }));
            this.highlightedResearch = Shared.Content.Load<Texture2D>(string.Concat(new object[]
            {
                "UIimages\\",
                GameOptions.UIName,
                "\\Planet Highlight White.png"
            }));
            this.blankTechImage = Shared.Content.Load<Texture2D>(string.Concat(new object[]
            {
                "UIimages\\",
                GameOptions.UIName,
                "\\Technology\\background.png"
            }));
            this.lockedTechImage = Shared.Content.Load<Texture2D>(string.Concat(new object[]
            {
                "UIimages\\",
                GameOptions.UIName,
                "\\Technology\\locked.png"
            }));
            this.eraHeaderImage = new ColouredUIElement("", "\\Technology\\header", "", 0, 0);
            this.startResearchButton = new ColouredUIElement("Menus\\Button", 0, 0);
            // Places the start button one and a half button sizes in from the panel's bottom-right
            // corner; a 200 px wide button on a panel ending at x 1600 lands at x 1300.
            this.startResearchButton.Move(this.bounds.Right - (int)((float)this.startResearchButton.bounds.Width * 1.5f), this.bounds.Bottom - (int)((float)this.startResearchButton.bounds.Height * 1.5f));
            this.startResearchButton.AddText(12f, true, "Select Research", Color.White, Color.White, true);
            this.starBillboard = Shared.Content.Load<Texture2D>("star1");
            this.starEffect = Shared.Content.Load<Effect>("Shaders\\optimisedgalaxybillboard");
            // Created far off-screen; Draw moves them into place before they can be clicked.
            this.scrollleft = new ColouredUIElement("scrollup", -1000, -1000);
            this.scrollright = new ColouredUIElement("scrolldown", -1000, -1000);
            this.scrollbar = new ColouredUIElement("scrollbar", -1000, -1000);
            this.scrollnotch = new ColouredUIElement("scrollnotch", -1000, -1000);
            // The margin scales with era height; it spaces the heading and the text box away from
            // the preview pane.
            int margin = this.eraHeight / 8;
            this.expandedPaneImage = new ColouredUIElement("", "Technology\\blank", "", 0, 0);
            // Pane sits flush left, with its bottom 2 px above the panel's bottom.
            this.expandedPaneImage.Move(this.bounds.Left, this.bounds.Bottom - this.expandedPaneImage.bounds.Height - 2);
            this.line = new ColouredUIElement("", "PlanetScreen\\Line White", "", 0, 0);
            // The line spans the panel's full width directly above the pane and separates the star
            // map from the preview area.
            this.line.bounds = new Rectangle(this.bounds.Left, this.expandedPaneImage.bounds.Y - this.line.bounds.Height, this.bounds.Width, this.line.bounds.Height);
            // Provisional value only; Refresh and ScrollPage overwrite scrollXMax with a formula
            // based on ydifference.
            this.scrollXMax = (int)(((float)this.bounds.Height - this.expandedPaneImage.bounds.Height) * 0.5f * this.fields[0].eras.Count / 1f);
            ColouredUIElement fieldButtonTemplate = new ColouredUIElement("Menus\\Research\\Field Button", 0, 0);
            this.fieldButtons = new List<ColouredUIElement>();
            Rectangle area;
            for (int i = 0; i < this.fields.Count; i++)
            {
                // Buttons line up left to right on top of the line; button i starts at left + i ×
                // template width.
                ColouredUIElement fieldButton = new ColouredUIElement("Menus\\Research\\Field Button", this.bounds.Left + fieldButtonTemplate.bounds.Width * i, this.line.bounds.Top - fieldButtonTemplate.bounds.Height);
                fieldButton.AddText(14f, true, this.fields[i].name, Color.White, Color.White, true);
                fieldButton.mouseoverOnActivatedAndMouseover = true;
                this.fieldButtons.Add(fieldButton);
            }
            this.fieldImages = new List<Texture2D>();
            for (int j = 0; j < this.fields.Count; j++)
            {
                // Background file names are 1-based: field 0 loads "Field1 Background.png".
                this.fieldImages.Add(Shared.Content.Load<Texture2D>(string.Concat(new object[]
                {
                    "UIimages\\",
                    GameOptions.UIName,
                    "\\Technology\\Field",
                    j + 1,
                    " Background.png"
                })));
            }
            // Heading and description box sit to the right of the preview pane; the box is inset
            // so that four margins remain free on the right.
            this.techName = new Panel.Heading(16f, true, "", new Vector2((float)(this.expandedPaneImage.bounds.Right + margin), (float)(this.expandedPaneImage.bounds.Y + margin / 2)), 0f, Shared.CentreAxis.none, white, true);
            area = new Rectangle(this.expandedPaneImage.bounds.Right + margin, this.expandedPaneImage.bounds.Y + margin + margin / 2, this.bounds.Width - this.expandedPaneImage.bounds.Right - margin * 4, this.expandedPaneImage.bounds.Height - margin / 2);
            this.techInfoBox = new Panel.TextBox(14f, false, "", area, Color.White, true, Shared.CentreAxis.bothAxes);
            this.fieldStars = new List<GalaxyBillboardHandler>();
            this.fieldStarsBlack = new List<GalaxyBillboardHandler>();
            // Five pairs of handlers, each seeded with 123, so every handler starts from the same
            // random sequence.
            for (int k = 0; k < 5; k++)
            {
                this.fieldStars.Add(new GalaxyBillboardHandler(ref this.starBillboard, 0.67f, new Random(123), 40000));
                this.fieldStarsBlack.Add(new GalaxyBillboardHandler(ref this.starBillboard, 0.67f, new Random(123), 40000));
            }
        }

        /// <summary>
        /// Rebuilds the star map from the race's current research fields. With firstTime false, the
        /// existing per-technology lists and images are kept and only stars, hit boxes and era
        /// positions are rebuilt, so the technology layout must not have changed.
        /// </summary>
        public void Refresh(bool firstTime = true)
        {
            if (!this.initialised)
            {
                Initialise();
            }
            this.scheduleRefresh = false;
            this.fields = Level.races[Level.myRace].researchFields;
            for (int i = 0; i < this.fields.Count; i++)
            {
                // Relabels the buttons by index; this needs at least as many buttons as fields, as
                // Initialise creates one per field.
                this.fieldButtons[i].text = this.fields[i].name;
            }
            for (int i = 0; i < Level.races.Count; i++)
            {
                for (int j = 0; j < Level.races[i].researchFields.Count; j++)
                {
                    // Descriptions are refreshed for every race's fields, not only the player's.
                    Race.UpdateTechDescriptions(Level.races[i].researchFields[j]);
                }
            }
            this.stars = new List<GalaxyBillboardHandler>();
            this.blackStars = new List<GalaxyBillboardHandler>();
            // World bounds and the parallel lists are built only on the first refresh.
            if (firstTime)
            {
                this.techFields = new List<List<Technology>>();
                this.techImages = new List<List<Texture2D>>();
                this.techAlphas = new List<List<float>>();
                this.techAlphaIncreasings = new List<List<bool>>();
                // Unproject the panel corners at depth 0 into world space once, so the star layout
                // scales with the screen area below the main UI line and above the field buttons.
                // The unscrolled view is used, so a scrolled pane keeps its layout.
                Matrix view = Matrix.Invert(Matrix.CreateTranslation(new Vector3(0f, 0f, 100f)));
                Vector3 position = new Vector3(0f, (float)this.fieldButtons[0].bounds.Top, 0f);
                this.bottomleft = Shared.cameraGalaxy.Viewport.Unproject(position, this.projection, view, Matrix.Identity);
                Vector3 position2 = new Vector3((float)MainUI.researchMenu.button.bounds.Right, (float)this.fieldButtons[0].bounds.Top, 0f);
                this.bottomright = Shared.cameraGalaxy.Viewport.Unproject(position2, this.projection, view, Matrix.Identity);
                Vector3 position3 = new Vector3(0f, (float)(MainUI.line.bounds.Bottom + this.fieldButtons[0].bounds.Height * 2), 0f);
                this.topleft = Shared.cameraGalaxy.Viewport.Unproject(position3, this.projection, view, Matrix.Identity);
                // The width spans from the screen's left edge to the research button's right edge
                // and is cut to five sixths of that; the height spans from the field buttons up to
                // two button heights below the main UI line.
                this.xdifference = Math.Abs(this.bottomright.X - this.bottomleft.X) * 5f / 6f;
                this.ydifference = Math.Abs(this.bottomleft.Y - this.topleft.Y);
            }
            this.eraButtonPos = new List<Vector2>();
            // Scroll range grows with era count, for example 4 eras and ydifference 0.5 give 3 ×
            // 645 × 0.5 ≈ 967.
            this.scrollXMax = (int)(((float)(this.fields[0].eras.Count - 1) * 645f) * this.ydifference);
            for (int i = 0; i < this.fields.Count; i++)
            {
                // Each refresh resets a field's handlers with the same seed before re-adding its
                // stars.
                this.fieldStars[i].Reset(ref this.starBillboard, 0.67f, new Random(123));
                this.fieldStarsBlack[i].Reset(ref this.starBillboard, 0.67f, new Random(123));
                List<Technology> techs = new List<Technology>();
                List<Texture2D> images = new List<Texture2D>();
                List<float> alphas = new List<float>();
                List<bool> alphaIncreasings = new List<bool>();
                for (int j = 0; j < this.fields[i].eras.Count; j++)
                {
                    // Era anchors come from field 0 only, so every field shares the same header
                    // positions.
                    if (i == 0)
                    {
                        // Anchor for era j is at x = 85 × xdifference and y = topleft.Y × 90 + (4
                        // + 100j) × ydifference. Higher eras have a larger world Y and therefore
                        // appear higher on screen.
                        Vector3 eraAnchor = new Vector3(85f * this.xdifference, (float)this.topleft.Y * 90f + (4f * this.ydifference + (float)j * 100f * this.ydifference), 0f);
                        Vector3 projectedAnchor = Shared.cameraGalaxy.Viewport.Project(eraAnchor, this.projection, this.viewMatrix, Matrix.Identity);
                        this.eraButtonPos.Add(new Vector2((float)this.bounds.Center.X, projectedAnchor.Y));
                    }
                    for (int k = 0; k < this.fields[i].eras[j].blocks.Count; k++)
                    {
                        for (int l = 0; l < this.fields[i].eras[j].blocks[k].technologies.Length; l++)
                        {
                            if (this.fields[i].eras[j].blocks[k].technologies[l] != null)
                            {
                                Technology technology = this.fields[i].eras[j].blocks[k].technologies[l];
                                float aspectRatio = (float)GameOptions.screenWidth / (float)GameOptions.screenHeight;
                                float inverseAspectRatio = (float)GameOptions.screenHeight / (float)GameOptions.screenWidth;
                                // Slot l steps 20 × xdifference across, block k steps 20 ×
                                // ydifference up, and era j steps 100 × ydifference. With both
                                // differences at 1, slot 2 of block 1 in era 0 starts at (40, 20).
                                Vector3 starPosition = new Vector3((float)l * 20f * this.xdifference, (float)k * 20f * this.ydifference + (float)j * 100f * this.ydifference, 0f);
                                float researchButtonScale = (float)GameOptions.screenWidth / (float)MainUI.researchMenu.button.bounds.Right;
                                // Shifts the star to the map's lower-left corner scaled by 90;
                                // with bottomleft at (-50, -30) and differences of 1, the example
                                // above ends at (-4459, -2676).
                                starPosition.Y += this.ydifference * 4f;
                                starPosition.X += this.xdifference * 1f;
                                starPosition.X += (float)this.bottomleft.X * 90f;
                                starPosition.Y += (float)this.bottomleft.Y * 90f;
                                // Star type reflects content: 5 by default, 6 for buildings, 1 for
                                // weapons, 4 for modules. Later checks win, so a technology with
                                // weapons and modules gets 4.
                                int starType = 5;
                                if (technology.buildings != null && technology.buildings.Count > 0)
                                {
                                    starType = 6;
                                }
                                if (technology.weapons != null && technology.weapons.Count > 0)
                                {
                                    starType = 1;
                                }
                                if (technology.modules != null && technology.modules.Count > 0)
                                {
                                    starType = 4;
                                }
                                float starSize = 2f;
                                float starAlpha = 1f;
                                // Stars of unresearched technologies that are blocked by the tech
                                // path and not owned by the race are drawn at half alpha and 0.8
                                // size.
                                if (technology.researchPoints < technology.researchPointCost && technology.lockedByTechPath && !Level.races[Level.myRace].technology.Contains(technology))
                                {
                                    starAlpha = 0.5f;
                                    starSize = 0.8f;
                                }
                                Star star = new Star(starType, starPosition.X, starPosition.Y, starPosition.Z, starSize, -1);
                                // Colour overrides run in order, so improvement beats synergy,
                                // which beats raceLocked. Their alpha is 1.1 × starAlpha, for
                                // example 0.5 becomes 0.55.
                                Color c = new Color(star.starColour, starAlpha);
                                if (technology.raceLocked)
                                {
                                    c = new Color(0.5f, 1f, 0.5f, starAlpha * 1.1f);
                                }
                                if (technology.synergy)
                                {
                                    c = new Color(1f, 0.5f, 1f, starAlpha * 1.1f);
                                }
                                if (technology.improvement)
                                {
                                    c = new Color(0.33f, 0.66f, 1f, starAlpha * 1.1f);
                                }
                                // The scientific-victory technology is tripled in size. Otherwise
                                // an unresearched technology that cannot be picked by hand is
                                // halved.
                                if (technology.effects.Contains("enableScientificVictory"))
                                {
                                    starSize *= 3f;
                                }
                                else if (technology.cantselectmanually && technology.researchPoints < technology.researchPointCost)
                                {
                                    starSize /= 2f;
                                }
                                // Unlocked technologies get stars 1.5 times larger than locked
                                // ones.
                                if (technology.locked)
                                {
                                    this.fieldStars[i].Add(starPosition, c, starSize, 1f);
                                }
                                else
                                {
                                    this.fieldStars[i].Add(starPosition, c, starSize * 1.5f, 1f);
                                }
                                // Available technologies (unresearched, not path-blocked,
                                // selectable) also get a slightly smaller star in the subtractive
                                // handler, drawn over the coloured one.
                                if (technology.researchPoints < technology.researchPointCost && !technology.lockedByTechPath && !technology.cantselectmanually)
                                {
                                    Color black = new Color(1f, 1f, 1f, 0.7f);
                                    this.fieldStarsBlack[i].Add(starPosition, black, starSize * 0.9f, 1f);
                                }
                                // Per-technology entries are appended only on the first refresh,
                                // in the same walk order as the stars.
                                if (firstTime)
                                {
                                    techs.Add(technology);
                                    // A technology with no image of its own falls back to the
                                    // blank texture.
                                    if (System.IO.File.Exists("Content/UIimages/" + GameOptions.UIName + "/Technology/" + technology.name + ".png"))
                                    {
                                        images.Add(Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\Technology\\" + technology.name + ".png"));
                                    }
                                    else
                                    {
                                        images.Add(Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\Technology\\blank.png"));
                                    }
                                    // Each preview starts invisible and not rising.
                                    alphaIncreasings.Add(false);
                                    alphas.Add(0f);
                                }
                                // Hit box is a square 10 × hitBoxScale wide (100 px at uiScale 1),
                                // centred on the star as projected through the current, possibly
                                // scrolled, view.
                                float hitBoxScale = 10f * Shared.uiScale;
                                Vector3 projectedStar = Shared.cameraGalaxy.Viewport.Project(starPosition, this.projection, this.viewMatrix, Matrix.Identity);
                                int x = (int)projectedStar.X;
                                int y = (int)projectedStar.Y;
                                technology.buttonBounds = new Rectangle(x - (int)(5f * hitBoxScale), y - (int)(5f * hitBoxScale), (int)(10f * hitBoxScale), (int)(10f * hitBoxScale));
                            }
                        }
                    }
                }
                if (firstTime)
                {
                    this.techImages.Add(images);
                    this.techFields.Add(techs);
                    this.techAlphaIncreasings.Add(alphaIncreasings);
                    this.techAlphas.Add(alphas);
                }
                // The black handler must be marked subtractive before Build.
                this.fieldStars[i].Build(false, false);
                this.fieldStarsBlack[i].subtractive = true;
                this.fieldStarsBlack[i].Build(false, false);
                this.stars.Add(this.fieldStars[i]);
                this.blackStars.Add(this.fieldStarsBlack[i]);
            }
            Technology tech = Level.races[Level.myRace].currentResearchProject;
            // Deregistering first avoids a second tooltip registration for the same icon.
            MainUI.tooltips.DeRegister(MainUI.researchIcon);
            if (tech == null)
            {
                MainUI.tooltips.Register(MainUI.researchIcon, "<No Current Research>", "You are currently not researching anything. Click this button to open the Research pane.");
            }
            else
            {
                MainUI.tooltips.Register(MainUI.researchIcon, tech.name, tech.description);
            }
        }

        /// <summary>
        /// Processes one frame of mouse input: scrolling and field selection through ScrollPage,
        /// hover detection, research on click, and the preview fade animation. It returns the base
        /// panel's result unchanged.
        /// </summary>
        public override string HandleInput(int x, int y, bool click, int scrolldif, bool doubleclick, bool leftMouseDown)
        {
            string result = base.HandleInput(x, y, click, scrolldif, doubleclick, leftMouseDown);
            // While a turn is ending or its clean-up is unfinished, only the base panel reacts.
            if (Shared.endingTurn || !Shared.endingTurnCleanedUp)
            {
                return result;
            }
            // Arrow clicks add ±100 to the wheel delta; the top arrow raises scrollX.
            if (click && this.scrollleft.bounds.Contains(x, y))
            {
                scrolldif += 100;
            }
            if (click && this.scrollright.bounds.Contains(x, y))
            {
                scrolldif -= 100;
            }
            // Mouse-up is passed as the inverse of the button being held, which ends any scrollbar
            // drag.
            this.ScrollPage(x, y, click, scrolldif, !leftMouseDown, leftMouseDown);
            // Keeps only the selected field's button in its activated look.
            for (int i = 0; i < this.fieldButtons.Count; i++)
            {
                if (this.selectedFieldIndex == i)
                {
                    this.fieldButtons[i].activated = true;
                }
                else
                {
                    this.fieldButtons[i].activated = false;
                }
            }
            // Hover is tested only from the panel's top down to the line above the preview pane.
            Rectangle rectangle = new Rectangle(this.bounds.X, this.bounds.Y, this.bounds.Width, this.line.bounds.Y - this.bounds.Top);
            if (!this.mouseOverTechnologyLocked)
            {
                this.mouseOverTechnology = null;
                this.mouseOverTechnologyInt = -1;
                if (rectangle.Contains(x, y))
                {
                    // techIndex counts technologies of the selected field in walk order so the hovered
                    // one indexes techAlphaIncreasings; it only advances on non-matching slots, so
                    // the index equals the count of technologies before the hit only when earlier
                    // slots did not match.
                    int techIndex = 0;
                    for (int k = 0; k < this.fields[this.selectedFieldIndex].eras.Count; k++)
                    {
                        for (int l = 0; l < this.fields[this.selectedFieldIndex].eras[k].blocks.Count; l++)
                        {
                            for (int m = 0; m < this.fields[this.selectedFieldIndex].eras[k].blocks[l].technologies.Length; m++)
                            {
                                if (this.fields[this.selectedFieldIndex].eras[k].blocks[l].technologies[m] != null)
                                {
                                    Technology technology = this.fields[this.selectedFieldIndex].eras[k].blocks[l].technologies[m];
                                    if (technology.buttonBounds.Contains(x, y))
                                    {
                                        this.mouseOverTechnology = technology;
                                        this.mouseOverTechnologyInt = techIndex;
                                    }
                                    else
                                    {
                                        techIndex++;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // All fade flags are cleared, so only the hovered technology or the one being
            // researched rises this frame.
            for (int i = 0; i < this.techAlphaIncreasings.Count; i++)
            {
                for (int j = 0; j < this.techAlphaIncreasings[i].Count; j++)
                {
                    this.techAlphaIncreasings[i][j] = false;
                }
            }
            if (this.mouseOverTechnology != null)
            {
                // Field and index pick the hovered entry in the parallel lists.
                this.techAlphaIncreasings[this.selectedFieldIndex][this.mouseOverTechnologyInt] = true;
                // Hides the start button while a technology is hovered.
                this.startResearchButton.visible = false;
                // A click starts research only on an unlocked technology that can be selected by
                // hand.
                if (click && !this.mouseOverTechnology.locked && !this.mouseOverTechnology.cantselectmanually)
                {
                    this.ResearchSelectedTech();
                }
            }
            else if (this.researchingTech != null && this.researchingTechField >= 0 && this.researchingTechNumber >= 0 && this.techAlphaIncreasings.Count > this.researchingTechField && this.techAlphaIncreasings[this.researchingTechField].Count > this.researchingTechNumber)
            {
                this.techAlphaIncreasings[this.researchingTechField][this.researchingTechNumber] = true;
            }
            // Rising alpha adds 0.02 × animMult and then grows by 10%; falling alpha shrinks by 5%
            // and then subtracts 0.02. With animMult 1, a rise from 0 gives 0.022, 0.046, 0.073,
            // and a fall from 1 gives 0.93.
            float brightestAlpha = 0f;
            for (int i = 0; i < this.techAlphaIncreasings.Count; i++)
            {
                for (int j = 0; j < this.techAlphaIncreasings[i].Count; j++)
                {
                    if (this.techAlphaIncreasings[i][j])
                    {
                        this.techAlphas[i][j] += 0.02f * Shared.animMult;
                        this.techAlphas[i][j] *= 1f + 0.1f * Shared.animMult;
                    }
                    else if (this.techAlphas[i][j] > -0.12f)
                    {
                        this.techAlphas[i][j] *= 1f - 0.05f * Shared.animMult;
                        this.techAlphas[i][j] -= 0.02f * Shared.animMult;
                    }
                    if (this.techAlphas[i][j] >= 1f)
                    {
                        this.techAlphas[i][j] = 1f;
                    }
                    // The -0.12 floor means a fade-in from rest spends several frames below zero
                    // before it shows, because growth also deepens negative values: -0.12 becomes
                    // -0.11, then -0.099.
                    if (this.techAlphas[i][j] <= -0.12f)
                    {
                        this.techAlphas[i][j] = -0.12f;
                    }
                    if (this.techAlphas[i][j] >= brightestAlpha)
                    {
                        brightestAlpha = this.techAlphas[i][j];
                    }
                }
            }
            this.blankTechAlpha = 1f - brightestAlpha;
            // Forgets the remembered research once the race has no project, for example after it
            // completes.
            if (Level.races[Level.myRace].currentResearchProject == null)
            {
                this.researchingTech = null;
                this.researchingTechField = -1;
                this.researchingTechNumber = -1;
            }
            return result;
        }

        /// <summary>
        /// Handles wheel, arrow and drag scrolling plus field selection, and re-projects hit boxes
        /// and era headers when any of them changed. Called with the default scrolldif while the
        /// point is inside the panel, it drives scrollX to 0.
        /// </summary>
        public void ScrollPage(int x, int y, bool click, int scrolldif = -10000, bool mouseup = true, bool mousedown = false)
        {
            // Recomputed on every call so the range tracks ydifference and the era count.
            this.scrollXMax = (int)(((float)(this.fields[0].eras.Count - 1) * 645f) * this.ydifference);
            if (!this.initialised)
            {
                Initialise();
            }
            bool dragged = false;
            // Drag starts on mouse-down over the bar and lasts until mouse-up, even if the pointer
            // leaves the bar.
            if (this.scrolling && mouseup)
            {
                this.scrolling = false;
            }
            if (!this.scrolling && mousedown && this.scrollbar.Contains(x, y))
            {
                this.scrolling = true;
            }
            // The pointer's y is clamped to the bar and mapped in reverse: the top gives
            // scrollXMax and the bottom gives 0. With a bar from 100 to 500, y = 200 gives a
            // fraction of 0.25 and scrollX = 0.75 × max.
            if (this.scrolling)
            {
                int barTop = this.scrollleft.bounds.Bottom;
                int barBottom = this.scrollright.bounds.Top;
                y = Math.Max(y, barTop);
                y = Math.Min(y, barBottom);
                float dragFraction = (float)(y - barTop) / ((float)(barBottom - barTop));
                this.scrollX = (int)((float)this.scrollXMax * (1f - dragFraction));
                dragged = true;
            }
            // Wheel input is applied only while the pointer is inside the panel.
            if (scrolldif != 0 && this.bounds.Contains(x, y))
            {
                this.scrollX += scrolldif;
                if (this.scrollX < 0)
                {
                    this.scrollX = 0;
                }
                if (this.scrollX > this.scrollXMax)
                {
                    this.scrollX = this.scrollXMax;
                }
            }
            // The camera moves 0.15 world units per scroll unit; scrollX 1000 puts it at Y 150.
            // Every later projection uses this view.
            if (scrolldif != 0 || dragged)
            {
                this.coordinates = new Vector3(0f, (float)this.scrollX * 0.15f, 100f);
                this.viewMatrix = Matrix.Invert(Matrix.CreateTranslation(this.coordinates));
                Shared.interactedWithMenu = true;
            }
            bool fieldChanged = false;
            for (int i = 0; i < this.fieldButtons.Count; i++)
            {
                // Only a click on a different, non-greyed button changes the field.
                if (this.fieldButtons[i].Contains(x, y) && click && !this.fieldButtons[i].grayedOut && this.selectedFieldIndex != i)
                {
                    this.selectedFieldIndex = i;
                    Sound.Play("button clicked");
                    fieldChanged = true;
                }
            }
            // Only the selected field's hit boxes are re-projected; other fields keep their boxes
            // until one of them is selected.
            if (scrolldif != 0 || fieldChanged || dragged)
            {
                float hitBoxScale = Shared.uiScale * 10f;
                for (int j = 0; j < this.techFields[this.selectedFieldIndex].Count; j++)
                {
                    // treeList holds the selected field's star positions, taken in the same order
                    // as techFields.
                    Vector3 projectedStar = Shared.cameraGalaxy.Viewport.Project(this.stars[this.selectedFieldIndex].treeList[j], this.projection, this.viewMatrix, Matrix.Identity);
                    int screenX = (int)projectedStar.X;
                    int screenY = (int)projectedStar.Y;
                    this.techFields[this.selectedFieldIndex][j].buttonBounds = new Rectangle((int)((float)screenX - 5f * hitBoxScale), (int)((float)screenY - 5f * hitBoxScale), (int)(10f * hitBoxScale), (int)(10f * hitBoxScale));
                }
                for (int k = 0; k < this.fields[0].eras.Count; k++)
                {
                    Vector3 eraAnchor = new Vector3(85f * this.xdifference, (float)this.topleft.Y * 90f + (4f * this.ydifference + (float)k * 100f * this.ydifference), 0f);
                    Vector3 projectedAnchor = Shared.cameraGalaxy.Viewport.Project(eraAnchor, this.projection, this.viewMatrix, Matrix.Identity);
                    // Headers are updated in place, so eraButtonPos must already hold one entry
                    // per era from Refresh.
                    this.eraButtonPos[k] = new Vector2((float)this.bounds.Center.X, projectedAnchor.Y);
                }
            }
        }

        /// <summary>
        /// Records the hovered technology as the one being researched, makes it the race's current
        /// project for the selected field, recalculates research points, updates the research icon
        /// tooltip and closes the research menu.
        /// </summary>
        private void ResearchSelectedTech()
        {
            this.researchingTech = this.mouseOverTechnology;
            this.researchingTechField = this.selectedFieldIndex;
            this.researchingTechNumber = this.mouseOverTechnologyInt;
            Sound.Play("button clicked");
            Level.races[Level.myRace].currentResearchProject = this.mouseOverTechnology;
            Level.races[Level.myRace].currentResearchProjectField = this.selectedFieldIndex;
            Level.races[Level.myRace].CalculateResearchPoints();
            if (Level.singleplayerMission != null && Level.singleplayerMission.realMission)
            {
            }
            MainUI.tooltips.Register(MainUI.researchIcon, this.mouseOverTechnology.name, this.mouseOverTechnology.description);
            MainUI.researchMenu.Close();
        }

        public override void Draw(Color white, Color uiColour, float alpha)
        {
            // Faded copies of the two colours are used for era headers and their text.
            Color fadedWhite = new Color(white, alpha);
            Color fadedUiColour = new Color(uiColour, alpha);
            for (int i = 0; i < this.fieldButtons.Count; i++)
            {
                this.fieldButtons[i].Draw(alpha, 0);
            }
            // The preview pane always gets the blank background; technology images fade in over it
            // in DrawTechPreviewText.
            SpriteBatchXNA.Draw(this.blankTechImage, this.expandedPaneImage.bounds, fadedWhite);
            this.line.Draw(0.5f * alpha, 0);
            // Scroll controls sit at the panel's right edge: the up arrow at the top, the down
            // arrow just above the line, and the bar filling the gap between them.
            int x = this.bounds.Right - this.scrollleft.bounds.Width;
            int y = this.bounds.Y;
            this.scrollleft.bounds = new Rectangle(x, y, this.scrollleft.bounds.Width, this.scrollleft.bounds.Height);
            this.scrollright.bounds = new Rectangle(x, this.line.bounds.Top - this.scrollleft.bounds.Height, this.scrollleft.bounds.Width, this.scrollleft.bounds.Height);
            this.scrollbar.bounds = new Rectangle(x, this.scrollleft.bounds.Bottom, this.scrollleft.bounds.Width, this.scrollright.bounds.Top - this.scrollleft.bounds.Bottom);
            // The notch is 40 px high and climbs from the bar's bottom as scrollX grows. With a
            // 400 px bar, scrollX at its maximum moves it up 360 px to the top.
            int notchHeight = 40;
            float notchPixelsPerScroll = (float)(this.scrollbar.bounds.Height - notchHeight) / (float)this.scrollXMax;
            int notchOffset = (int)((float)this.scrollX * notchPixelsPerScroll);
            this.scrollnotch.bounds = new Rectangle(this.scrollleft.bounds.Left, this.scrollright.bounds.Top - notchOffset - notchHeight, this.scrollleft.bounds.Width, notchHeight);
            this.scrollbar.mouseoverOnActivated = true;
            this.scrollbar.activated = false;
            this.scrollleft.Draw(alpha, 0);
            this.scrollright.Draw(alpha, 0);
            this.scrollbar.Draw(alpha, 0);
            this.scrollnotch.Draw(alpha, 0);
            // Ends the current batch and writes the map area (panel top to the field buttons) into
            // the stencil; the following batches draw only inside that area.
            SpriteBatchXNA.End();
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilMaskDraw, SpriteSortMode.Immediate, SpriteBatchXNA.alphaTestEffect);
            SpriteBatchXNA.Draw(this.blankTechImage, new Rectangle(this.bounds.X, this.bounds.Y, this.bounds.Width, this.fieldButtons[0].bounds.Top - this.bounds.Top), white);
            SpriteBatchXNA.End();
            // Unlock links are drawn additively inside the stencil.
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAdditive, SpriteSortMode.Immediate);
            for (int i = 0; i < this.fields[this.selectedFieldIndex].eras.Count; i++)
            {
                for (int j = 0; j < this.fields[this.selectedFieldIndex].eras[i].blocks.Count; j++)
                {
                    for (int k = 0; k < this.fields[this.selectedFieldIndex].eras[i].blocks[j].technologies.Length; k++)
                    {
                        if (this.fields[this.selectedFieldIndex].eras[i].blocks[j].technologies[k] != null)
                        {
                            Technology technology = this.fields[this.selectedFieldIndex].eras[i].blocks[j].technologies[k];
                            for (int l = 0; l < technology.techUnlocks.Count; l++)
                            {
                                // techUnlocks holds slot indexes into the next block of the same
                                // era.
                                Technology unlockedTech = this.fields[this.selectedFieldIndex].eras[i].blocks[j + 1].technologies[technology.techUnlocks[l]];
                                if (unlockedTech != null)
                                {
                                    Vector2 start = new Vector2((float)technology.buttonBounds.Center.X, (float)technology.buttonBounds.Center.Y);
                                    Vector2 end = new Vector2((float)unlockedTech.buttonBounds.Center.X, (float)unlockedTech.buttonBounds.Center.Y);
                                    Color linkColour = Color.Transparent;
                                    // A researched parent linked to an available, unresearched
                                    // child gets a pulsing double line; two researched ends get a
                                    // solid white line; every other pair gets a thin grey line.
                                    if (technology.researchPoints >= technology.researchPointCost && unlockedTech.researchPoints < unlockedTech.researchPointCost && !unlockedTech.locked)
                                    {
                                        linkColour = new Color(0.5f, 0.5f, 0.5f, 0.25f * alpha);
                                        SpriteBatchXNA.DrawLine(start, end, linkColour, 4f);
                                        linkColour = new Color(1f, 1f, 1f, 0.5f * alpha * Shared.pulse);
                                        SpriteBatchXNA.DrawLine(start, end, linkColour, 8f);
                                    }
                                    else if (technology.researchPoints >= technology.researchPointCost && unlockedTech.researchPoints >= unlockedTech.researchPointCost)
                                    {
                                        linkColour = new Color(1f, 1f, 1f, 0.5f * alpha);
                                        SpriteBatchXNA.DrawLine(start, end, linkColour, 6f);
                                    }
                                    else if (unlockedTech.lockedByTechPath)
                                    {
                                        linkColour = new Color(0.3f, 0.3f, 0.3f, 0.3f * alpha);
                                        SpriteBatchXNA.DrawLine(start, end, linkColour, 4f);
                                    }
                                    else
                                    {
                                        linkColour = new Color(0.3f, 0.3f, 0.3f, 0.3f * alpha);
                                        SpriteBatchXNA.DrawLine(start, end, linkColour, 4f);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Era bands, headers and labels are drawn alpha-blended inside the stencil.
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Immediate);
            // Pixel distance between the first two headers sets each band's height; with a single
            // era, the band uses the whole screen height.
            int eraSpacing = GameOptions.screenHeight;
            if (this.eraButtonPos.Count > 1)
            {
                eraSpacing = (int)(this.eraButtonPos[0].Y - this.eraButtonPos[1].Y);
            }
            for (int i = 0; i < this.fields[this.selectedFieldIndex].eras.Count; i++)
            {
                this.eraHeaderImage.Move((int)this.eraButtonPos[i].X, (int)this.eraButtonPos[i].Y);
                this.eraHeaderImage.Centre();
                this.eraHeaderImage.AddText(12f, true, this.fields[this.selectedFieldIndex].eras[i].name, fadedWhite, fadedWhite, true);
                // The header is stretched from x 0 to the scrollbar, keeping its centred Y.
                this.eraHeaderImage.bounds = new Rectangle(0, this.eraHeaderImage.bounds.Y, this.bounds.Width - this.scrollleft.bounds.Width, this.eraHeaderImage.bounds.Height);
                this.eraHeaderImage.Draw(fadedWhite, fadedUiColour, 0);
                Color eraTint = Color.White;
                // Fields 0 to 4 get their own tint, and its alpha rises 0.1 per era: 0.2 for era 0
                // and 0.5 for era 3. Any other field keeps opaque white.
                if (this.selectedFieldIndex == 0)
                {
                    eraTint = new Color(1f, 0.5f, 0.5f, (0.2f + 0.1f * (float)i) * alpha);
                }
                if (this.selectedFieldIndex == 1)
                {
                    eraTint = new Color(0.8f, 0.8f, 0.5f, (0.2f + 0.1f * (float)i) * alpha);
                }
                if (this.selectedFieldIndex == 2)
                {
                    eraTint = new Color(0.5f, 1f, 0.5f, (0.2f + 0.1f * (float)i) * alpha);
                }
                if (this.selectedFieldIndex == 3)
                {
                    eraTint = new Color(0.5f, 0.5f, 1f, (0.2f + 0.1f * (float)i) * alpha);
                }
                if (this.selectedFieldIndex == 4)
                {
                    eraTint = new Color(0.5f, 0.5f, 0.5f, (0.2f + 0.1f * (float)i) * alpha);
                }
                // Uses the smaller of the two ratios against 1920×1080, so 2560×1080 gives 1.
                float widthRatio = (float)GameOptions.screenWidth / 1920f;
                float heightRatio = (float)GameOptions.screenHeight / 1080f;
                float screenScale = widthRatio;
                if (widthRatio > heightRatio)
                {
                    screenScale = heightRatio;
                }
                // The background is sized to the band height and kept proportional. If it is wider
                // than the map it shifts left by the excess; if narrower it is stretched to the
                // map width. A 1000×500 image with a 250 px band on a 1500 px map becomes 1500 px
                // wide at the panel's left.
                float mapWidth = (float)(this.bounds.Width - this.scrollleft.bounds.Width);
                float backgroundWidth = (float)this.fieldImages[this.selectedFieldIndex].Width * screenScale;
                float backgroundHeight = (float)this.fieldImages[this.selectedFieldIndex].Height * screenScale;
                float fitScale = eraSpacing / backgroundHeight;
                backgroundWidth *= fitScale;
                float overflow = backgroundWidth - mapWidth;
                if (overflow < 0f)
                {
                    backgroundWidth -= overflow;
                    overflow = 0f;
                }
                SpriteBatchXNA.Draw(this.fieldImages[this.selectedFieldIndex], new Rectangle((int)((float)this.bounds.X - overflow), this.eraHeaderImage.bounds.Y, (int)backgroundWidth, eraSpacing), eraTint);
                for (int j = 0; j < this.fields[this.selectedFieldIndex].eras[i].blocks.Count; j++)
                {
                    for (int k = 0; k < this.fields[this.selectedFieldIndex].eras[i].blocks[j].technologies.Length; k++)
                    {
                        if (this.fields[this.selectedFieldIndex].eras[i].blocks[j].technologies[k] != null)
                        {
                            Technology technology = this.fields[this.selectedFieldIndex].eras[i].blocks[j].technologies[k];
                            int padding = (int)(10f * Shared.uiScale);
                            // Label box is centred horizontally on the star's hit box and starts
                            // two paddings above its centre.
                            Rectangle area = new Rectangle(technology.buttonBounds.X - padding, technology.buttonBounds.Center.Y - padding * 2, technology.buttonBounds.Width + padding * 2, technology.buttonBounds.Height);
                            Color col = new Color(1f, 1f, 1f, 1f * alpha);
                            // Locked, unresearched technologies are labelled in grey.
                            if (technology.locked && technology.researchPoints < technology.researchPointCost)
                            {
                                col = new Color(0.4f, 0.4f, 0.4f, 1f * alpha);
                            }
                            int fontSize = 10;
                            int costLineOffset = 3;
                            int extraLift = 0;
                            bool showCost = true;
                            // The scientific-victory label uses a larger font, sits one padding
                            // higher and hides its cost.
                            if (technology.effects.Contains("enableScientificVictory"))
                            {
                                fontSize = 14;
                                costLineOffset = 4;
                                extraLift = 1;
                                showCost = false;
                            }
                            // The height returned by the first call lifts the box so the name sits
                            // above the star.
                            float nameHeight = Shared.DrawTextInBox((float)fontSize, true, technology.name, area, col, Shared.CentreAxis.bothAxes, true, 1f, true, false);
                            area.Y -= (int)nameHeight;
                            area.Y -= padding * extraLift;
                            Shared.DrawTextInBox((float)fontSize, true, technology.name, area, col, Shared.CentreAxis.xAxis, true);
                            // The current research project's name is drawn again in blue at size
                            // 10.
                            if (technology == Level.races[Level.myRace].currentResearchProject)
                            {
                                Shared.DrawTextInBox(10f, true, technology.name, area, Shared.blue, Shared.CentreAxis.xAxis, true);
                            }
                            // Costs above 1 are shown in parentheses below the star; costs of 0 or
                            // 1 are hidden.
                            if (technology.researchPointCost > 1 & showCost)
                            {
                                Shared.DrawText((float)fontSize, true, "(" + technology.researchPointCost + ")", new Vector2((float)technology.buttonBounds.Center.X, (float)(technology.buttonBounds.Center.Y + padding * costLineOffset)), col, Shared.CentreAxis.bothAxes, true);
                            }
                        }
                    }
                }
            }
            SpriteBatchXNA.End();
            // Only the selected field's stars are drawn: first the coloured ones additively, then
            // the black ones subtractively, both inside the stencil. The hovered index is passed
            // to the additive draw only.
            for (int i = 0; i < this.stars.Count; i++)
            {
                if (this.selectedFieldIndex == i)
                {
                    GraphicsStates.SetState(GraphicsStates.State.DrawAdditive);
                    GraphicsStates.SetStencilMode(GraphicsStates.StencilState.Use);
                    GraphicsStates.SetCullMode(GraphicsStates.CullState.cullNoneSolid);
                    this.stars[i].alpha = alpha * 0.75f;
                    this.stars[i].DrawResearchStars(this.starEffect, false, this.coordinates, this.viewMatrix, this.projection, this.mouseOverTechnologyInt);
                    GraphicsStates.SetState(GraphicsStates.State.DrawSubtractive);
                    GraphicsStates.SetStencilMode(GraphicsStates.StencilState.Use);
                    GraphicsStates.SetCullMode(GraphicsStates.CullState.cullNoneSolid);
                    this.blackStars[i].alpha = alpha * 0.62f;
                    this.blackStars[i].DrawResearchStars(this.starEffect, false, this.coordinates, this.viewMatrix, this.projection, -1);
                }
            }
            // Models are drawn first, then the base panel, then the preview text and images over
            // them.
            this.DrawTechPreviewModels(alpha);
            base.Draw(white, uiColour, alpha);
            this.DrawTechPreviewText(alpha);
        }

        /// <summary>
        /// Draws the preview image, heading, description and lock markers for every technology
        /// whose alpha is above 0, in any field. Several previews can overlap while one fades out
        /// and another fades in.
        /// </summary>
        private void DrawTechPreviewText(float alpha)
        {
            SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend, SpriteSortMode.Immediate);
            for (int i = 0; i < this.techAlphas.Count; i++)
            {
                for (int j = 0; j < this.techAlphas[i].Count; j++)
                {
                    if (this.techAlphas[i][j] > 0f)
                    {
                        Technology technology = this.techFields[i][j];
                        Color color = new Color(1f, 1f, 1f, Math.Max(0f, this.techAlphas[i][j] * alpha));
                        string name = "";
                        // A technology the race does not own shows its remaining RP. For example,
                        // cost 300 with 120 done at 50 per turn reads "180 RP (4 turns)", because
                        // 3.6 is rounded up.
                        if (!Level.races[Level.myRace].technology.Contains(technology))
                        {
                            if (technology.lockedByTechPath)
                            {
                                name = technology.name + " - " + (technology.researchPointCost - technology.researchPoints) + " RP(Locked)";
                            }
                            else if (technology.researchPointCost <= 1)
                            {
                                // Costs of 0 or 1 show only the name, matching the hidden cost
                                // label on the map.
                                name = technology.name ?? "";
                            }
                            else if (Level.races[Level.myRace].calculatedResearchPerTurn > 0)
                            {
                                name = technology.name + " - " + (technology.researchPointCost - technology.researchPoints) + " RP (" + Math.Ceiling((double)((float)(technology.researchPointCost - technology.researchPoints) / (float)Level.races[Level.myRace].calculatedResearchPerTurn)) + " turns)";
                            }
                            else
                            {
                                name = technology.name + " - " + (technology.researchPointCost - technology.researchPoints) + " RP";
                            }
                        }
                        else
                        {
                            name = technology.name ?? "";
                        }
                        if (technology == this.researchingTech)
                        {
                            name = "[Researching] " + name;
                        }
                        // The technology image covers the pane at the fade colour, over the blank
                        // background drawn earlier.
                        SpriteBatchXNA.Draw(this.techImages[i][j], this.expandedPaneImage.bounds, color);
                        if (technology.raceLocked)
                        {
                            Shared.DrawText(12f, true, technology.raceLockRace.ToString() + " Only", new Vector2((float)this.expandedPaneImage.bounds.Left + Shared.uiScale * 10f, (float)this.expandedPaneImage.bounds.Bottom - Shared.uiScale * 20f), color, Shared.CentreAxis.yAxis, true);
                        }
                        // The lock icon fills the pane's bottom-right third for locked
                        // technologies the race does not own.
                        if (technology.locked && !Level.races[Level.myRace].technology.Contains(technology))
                        {
                            Rectangle area = new Rectangle(this.expandedPaneImage.bounds.Right - this.expandedPaneImage.bounds.Width / 3, this.expandedPaneImage.bounds.Bottom - this.expandedPaneImage.bounds.Height / 3, this.expandedPaneImage.bounds.Width / 3, this.expandedPaneImage.bounds.Height / 3);
                            SpriteBatchXNA.Draw(this.lockedTechImage, area, color);
                        }
                        Shared.DrawText(this.techName.fontSize, this.techName.fontBold, name, this.techName.headingPosition, color, this.techName.centreAxis);
                        Shared.DrawTextInBox(this.techInfoBox.fontSize, this.techInfoBox.fontBold, technology.description, this.techInfoBox.bounds, color, Shared.CentreAxis.none, true);
                        // The start button's text follows the preview fade.
                        this.startResearchButton.textColour = color;
                        this.startResearchButton.textMousedOverColour = color;
                        this.startResearchButton.Draw(color, color, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Collects preview models for every technology with positive alpha into three parallel
        /// lists (alpha, item, kind) and draws the first entry. Kind 0 is a Building, kind 1 is a
        /// ModularShipPart, and kind 2 is a biosphere variant name.
        /// </summary>
        private void DrawTechPreviewModels(float alpha)
        {
            GraphicsStates.SetState(GraphicsStates.State.DrawAlphaBlend);
            GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOnWriteOn);
            GraphicsStates.SetCullMode(GraphicsStates.CullState.cullNoneSolid);
            List<float> previewAlphas = new List<float>();
            List<object> previewItems = new List<object>();
            List<int> previewKinds = new List<int>();
            for (int i = 0; i < this.techAlphas.Count; i++)
            {
                for (int j = 0; j < this.techAlphas[i].Count; j++)
                {
                    if (this.techAlphas[i][j] > 0f)
                    {
                        Technology technology = this.techFields[i][j];
                        // Buildings are looked up by name through Building.Fetch.
                        for (int k = 0; k < technology.buildings.Count; k++)
                        {
                            previewAlphas.Add(this.techAlphas[i][j] * alpha);
                            previewItems.Add(Building.Fetch(technology.buildings[k]));
                            previewKinds.Add(0);
                        }
                        if (technology.infrastructure != null)
                        {
                            previewAlphas.Add(this.techAlphas[i][j] * alpha);
                            previewItems.Add(Building.Fetch(technology.infrastructure.building.name));
                            previewKinds.Add(0);
                        }
                        // A technology can add several biosphere entries, one for each matching
                        // effect.
                        if (technology.effects.Contains("enableExpeditionBiospheres") || technology.effects.Contains("enableCityBiospheres"))
                        {
                            previewAlphas.Add(this.techAlphas[i][j] * alpha);
                            previewItems.Add("biosphere");
                            previewKinds.Add(2);
                        }
                        if (technology.effects.Contains("enableBarrenBiospheres"))
                        {
                            previewAlphas.Add(this.techAlphas[i][j] * alpha);
                            previewItems.Add("biospheregray");
                            previewKinds.Add(2);
                        }
                        if (technology.effects.Contains("enableMoltenBiospheres"))
                        {
                            previewAlphas.Add(this.techAlphas[i][j] * alpha);
                            previewItems.Add("biospherered");
                            previewKinds.Add(2);
                        }
                        if (technology.effects.Contains("enableToxicBiospheres"))
                        {
                            previewAlphas.Add(this.techAlphas[i][j] * alpha);
                            previewItems.Add("biospherepurple");
                            previewKinds.Add(2);
                        }
                        // Each weapon maps to the race model's part with that weapon; when several
                        // match, the last one wins, and when none matches, shipParts[0] is used.
                        for (int l = 0; l < technology.weapons.Count; l++)
                        {
                            previewAlphas.Add(this.techAlphas[i][j] * alpha);
                            ModularShipPart weaponPart = Race.raceModels[Level.races[Level.myRace].name].shipParts[0];
                            for (int m = 0; m < Race.raceModels[Level.races[Level.myRace].name].shipParts.Count; m++)
                            {
                                if (Race.raceModels[Level.races[Level.myRace].name].shipParts[m].weapon == technology.weapons[l])
                                {
                                    weaponPart = Race.raceModels[Level.races[Level.myRace].name].shipParts[m];
                                }
                            }
                            previewItems.Add(weaponPart);
                            previewKinds.Add(1);
                        }
                        // Modules are matched to ship parts the same way as weapons.
                        for (int l = 0; l < technology.modules.Count; l++)
                        {
                            previewAlphas.Add(this.techAlphas[i][j] * alpha);
                            ModularShipPart modulePart = Race.raceModels[Level.races[Level.myRace].name].shipParts[0];
                            for (int m = 0; m < Race.raceModels[Level.races[Level.myRace].name].shipParts.Count; m++)
                            {
                                if (Race.raceModels[Level.races[Level.myRace].name].shipParts[m].module == technology.modules[l])
                                {
                                    modulePart = Race.raceModels[Level.races[Level.myRace].name].shipParts[m];
                                }
                            }
                            previewItems.Add(modulePart);
                            previewKinds.Add(1);
                        }
                    }
                }
            }
            // At most one item is drawn: the first one collected, which comes from the lowest
            // field and index with positive alpha.
            for (int i = 0; i < Math.Min(previewItems.Count, 1); i++)
            {
                if (previewKinds[i] == 0)
                {
                    Building building = (Building)previewItems[i];
                    // Shared.bounce drives a vertical bob of the model above the pane's centre.
                    Vector3 modelOffset = new Vector3(0f, 30f + Shared.bounce * 120f, 0f);
                    Shared.DrawBuilding2D((Camera)null, 1f * alpha * previewAlphas[i], building, new Vector2((float)this.expandedPaneImage.bounds.Center.X, (float)this.expandedPaneImage.bounds.Center.Y), 3f, (Planet)null, 3f, modelOffset);
                }
                if (previewKinds[i] == 1)
                {
                    ModularShipPart shipPart = (ModularShipPart)previewItems[i];
                    // A temporary ship with the one part as its hull is drawn turning with
                    // Shared.bounce. The scale is set on the part object taken from the race model
                    // list.
                    ModularShip modularShip = new ModularShip();
                    modularShip.hulls.Add(shipPart);
                    shipPart.partScale = new Vector3(0.4f, 0.4f, 0.4f);
                    Vector2 position = new Vector2((float)this.expandedPaneImage.bounds.Center.X, (float)(this.expandedPaneImage.bounds.Center.Y + (int)(this.expandedPaneImage.bounds.Height * 0.105f)));
                    float widthRatio = (float)GameOptions.screenWidth / 1920f;
                    float heightRatio = (float)GameOptions.screenHeight / 1080f;
                    // Ship size is divided by the larger of the two screen ratios against
                    // 1920×1080.
                    float screenRatio = Math.Max(widthRatio, heightRatio);
                    modularShip.Draw2D(null, position, new Vector3(180f + 180f * Shared.bounce, 0f, 0f), 0.061f, Ship.ShipState.Alive, previewAlphas[i], 0, 1f / screenRatio);
                }
                if (previewKinds[i] == 2)
                {
                    float num4 = 6000f;
                    float num5 = 6000f;
                    float num6 = 1f;
                    Vector3 biosphereOffset = new Vector3(0f, 30f + Shared.bounce * 120f, 0f);
                    // The glass colour is chosen from the variant name, and plain glass is used
                    // for "biosphere". The metal frame is drawn at full preview alpha and the
                    // glass at a quarter of it.
                    if ((string)previewItems[i] == "biospheregray")
                    {
                        Shared.DrawBuilding2D(Shared.cameraPlanet, 1f * alpha * previewAlphas[i], 0.25f * alpha * previewAlphas[i], Building.Fetch("Biosphere Metal"), Building.Fetch("Biosphere Glass Gray"), new Vector2((float)this.expandedPaneImage.bounds.Center.X, (float)this.expandedPaneImage.bounds.Center.Y), 3f, (Planet)null, 3f, biosphereOffset);
                    }
                    else if ((string)previewItems[i] == "biospherepurple")
                    {
                        Shared.DrawBuilding2D(Shared.cameraPlanet, 1f * alpha * previewAlphas[i], 0.25f * alpha * previewAlphas[i], Building.Fetch("Biosphere Metal"), Building.Fetch("Biosphere Glass Purple"), new Vector2((float)this.expandedPaneImage.bounds.Center.X, (float)this.expandedPaneImage.bounds.Center.Y), 3f, (Planet)null, 3f, biosphereOffset);
                    }
                    else if ((string)previewItems[i] == "biospherered")
                    {
                        Shared.DrawBuilding2D(Shared.cameraPlanet, 1f * alpha * previewAlphas[i], 0.25f * alpha * previewAlphas[i], Building.Fetch("Biosphere Metal"), Building.Fetch("Biosphere Glass Red"), new Vector2((float)this.expandedPaneImage.bounds.Center.X, (float)this.expandedPaneImage.bounds.Center.Y), 3f, (Planet)null, 3f, biosphereOffset);
                    }
                    else
                    {
                        Shared.DrawBuilding2D(Shared.cameraPlanet, 1f * alpha * previewAlphas[i], 0.25f * alpha * previewAlphas[i], Building.Fetch("Biosphere Metal"), Building.Fetch("Biosphere Glass"), new Vector2((float)this.expandedPaneImage.bounds.Center.X, (float)this.expandedPaneImage.bounds.Center.Y), 3f, (Planet)null, 3f, biosphereOffset);
                    }
                }
            }
        }
    }
}
