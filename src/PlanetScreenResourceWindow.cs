/*
 * Shows a planet's resources in a window that slides in from the right edge: a row of population,
 * food, energy and metal indicator columns plus a loyalty hex, each tinted by the planet's warning
 * level and overlaid with fill bars. Activate must run before HandleInput or Draw, because it
 * binds the planet, starts the slide-in and builds every element. Releasing a click over an
 * indicator group calls OpenGraph, which clears the colony and global tabs, lays out the graph
 * area and creates the bar backgrounds for that resource. Draw then advances graphAlpha, which
 * cross-fades from the graph in graphActivatedTypePrevious to the one in graphActivatedType, and
 * calls DrawGraph, which in turn uses DrawStorageGraph and DrawProductionGraph.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;


namespace Predestination
{
    /// <summary>
    /// A sliding side window for one planet; all of its state is rebuilt by Activate, so an
    /// instance can be reused for another planet.
    /// </summary>
    public class PlanetScreenResourceWindow : Window
    {
        /// <summary>
        /// Selects which detail graph is open; None means no graph is shown or fading in.
        /// </summary>
        public enum ResourceTypeW
        {
            None,
            Metal,
            Population,
            Food,
            Energy,
            Loyalty
        }
        /// <summary>
        /// The graph that is fading in or fully shown. HandleInput also keeps this resource's
        /// indicator group highlighted while it is set.
        /// </summary>
        public ResourceTypeW graphActivatedType;
        /// <summary>
        /// The graph that is fading out. Draw resets it to None once graphAlpha reaches 1, which
        /// ends the cross-fade.
        /// </summary>
        public ResourceTypeW graphActivatedTypePrevious;
        /// <summary>
        /// True while graphAlpha is still rising toward 1. OpenGraph and CloseGraph set it, and
        /// Draw clears it when the fade ends.
        /// </summary>
        public bool graphAlphaIncreasing;
        /// <summary>
        /// Fade progress from 0 to 1. The incoming graph is drawn at graphAlpha squared and the
        /// outgoing one at (1 - graphAlpha) squared.
        /// </summary>
        public float graphAlpha;
        ColouredUIElement resourceButton;
        ColouredUIElement populationButton;
        ColouredUIElement foodButton;
        ColouredUIElement energyButton;
        ColouredUIElement metalButton;
        ColouredUIElement resourceButton2;
        ColouredUIElement populationButton2;
        ColouredUIElement foodButton2;
        ColouredUIElement energyButton2;
        ColouredUIElement metalButton2;
        /// <summary>
        /// Frame drawn around the loyalty hex, at the same origin as the hex.
        /// </summary>
        ColouredUIElement loyaltyWarningOutside;

        /// <summary>
        /// Bottom pieces of each column; Draw rewrites their text every frame with the net change
        /// figure.
        /// </summary>
        ColouredUIElement resourceButtonInfo;
        ColouredUIElement populationButtonInfo;
        ColouredUIElement foodButtonInfo;
        ColouredUIElement energyButtonInfo;
        ColouredUIElement metalButtonInfo;

        /// <summary>
        /// Pieces directly under each top indicator. They carry the stored / capacity text, are
        /// tinted by the warning level and get the additive fill bars in Draw.
        /// </summary>
        ColouredUIElement resourceWarningLight;
        ColouredUIElement populationWarningLight;
        ColouredUIElement foodWarningLight;
        ColouredUIElement energyWarningLight;
        ColouredUIElement metalWarningLight;
        ColouredUIElement loyaltyWarningLight;

        /// <summary>
        /// Set by Activate. Draw and DrawGraph read every figure from it, so it must be set before
        /// either runs.
        /// </summary>
        public Planet planet;

        /// <summary>
        /// Moved by OpenGraph to the top-left corner of the module panel area, keeping its own
        /// size.
        /// </summary>
        ColouredUIElement line;

        /// <summary>
        /// Icons drawn above the three loyalty bars. Each is tinted red or white by the sign of the
        /// matching permanent bonus.
        /// </summary>
        ColouredUIElement securityIndicator;
        ColouredUIElement healthIndicator;
        ColouredUIElement loyaltyIndicator;
        ColouredUIElement moraleIndicator;

        /// <summary>
        /// Computed by OpenGraph. DrawGraph draws the planet's warning message inside it.
        /// </summary>
        Rectangle warningArea;

        //Stuff that only needs to be declared once for the graphs
        ColouredUIElement axes;
        /// <summary>
        /// Recreated by every OpenGraph call for the chosen resource: bar1 is the storage bar and
        /// bar2 the production bar. bar3 and bar4 are only created when Loyalty is opened.
        /// </summary>
        ColouredUIElement bar1background;
        ColouredUIElement bar2background;
        ColouredUIElement bar3background;
        ColouredUIElement bar4background;
        /// <summary>
        /// Text layer drawn over bar segments; DrawProductionGraph sets its text before each
        /// DrawAt.
        /// </summary>
        ColouredUIElement overlay;
        /// <summary>
        /// Dark layer drawn under each bar segment before the bar texture.
        /// </summary>
        ColouredUIElement overlayBlack;
        ColouredUIElement horizontalbar;
        /// <summary>
        /// Pixel step of 4, set in Activate. Bar number n is shifted right by gap * n and lifted by
        /// one or two gaps.
        /// </summary>
        int gap;

        /// <summary>
        /// Only resets both graph selectors to None. The planet, the layout and all elements come
        /// from Activate, so the window must be activated before it is drawn or handles input.
        /// </summary>
        public PlanetScreenResourceWindow(string windowName, int topLeftX, int topLeftY, int width, int height)
            : base("PlanetColony", topLeftX, topLeftY, width, height)
        {
            graphActivatedType = ResourceTypeW.None;
            graphActivatedTypePrevious = ResourceTypeW.None;
        }

        /// <summary>
        /// Binds the planet, starts the slide-in and builds every indicator and graph element. The
        /// indicator positions come from finalBounds, the target of the slide, so they are placed
        /// where the window will end up and not where it starts.
        /// </summary>
        public void Activate(Planet thisPlanet)
        {
            planet = thisPlanet;

            // The window is sized from its background image times uiScale; for example, a 400 x
            // 600 image at uiScale 1.5 gives 600 x 900. The start X is the screen width, so the
            // window begins just off the right edge, centred vertically, and AnimateTo moves it
            // over 200 frames to 540 scaled pixels in from the right.
            int w = (int)(background.whiteImage.Width * Shared.uiScale);
            int h = (int)(background.whiteImage.Height * Shared.uiScale);
            bounds = new Rectangle(GameOptions.screenWidth, GameOptions.screenHeight / 2 - h / 2, w, h);
            this.AnimateTo(200, new Rectangle(GameOptions.screenWidth - (int)(540 * Shared.uiScale), GameOptions.screenHeight / 2 - h / 2, (int)(background.whiteImage.Width * Shared.uiScale), (int)(background.whiteImage.Height * Shared.uiScale)));

            int xNow = 0;
            int yNow = 0;
            // extraSpace is 1/25 of the width left of the screen's right edge. At uiScale 1 that
            // width is 540, so extraSpace is 21 after integer division, and the first column
            // starts at X + 21 + 7 = X + 28. titleBarHeight is 1/30 of the window height, for
            // example 30 for a height of 900.
            int extraSpace = (GameOptions.screenWidth - finalBounds.X) / 25;
            int titleBarHeight = finalBounds.Height / 30;
            xNow = finalBounds.X + extraSpace + extraSpace / 3;
            yNow = finalBounds.Y + titleBarHeight;

            //Population*******
            populationButton = new ColouredUIElement("PlanetScreen\\Resource Top Indicator", xNow, yNow);
            populationButton2 = new ColouredUIElement("PlanetScreen\\Resource Middle Indicator", xNow, yNow);
            populationWarningLight = new ColouredUIElement("PlanetScreen\\Resource Warning Light", populationButton.bounds.X, populationButton.bounds.Bottom);
            populationButtonInfo = new ColouredUIElement("PlanetScreen\\Resource Bottom Indicator", populationWarningLight.bounds.X, populationWarningLight.bounds.Bottom);
            // forceableMouseOver lets HandleInput light the whole column when any one piece is
            // hovered.
            populationButton.forceableMouseOver = true;
            populationWarningLight.forceableMouseOver = true;
            populationButtonInfo.forceableMouseOver = true;
            populationWarningLight.forceableMouseOver = true;
            // The label starts with a line break, which pushes the name onto the second line of
            // the top piece.
            populationButton.AddText(8, true, " \n POP", Color.White, Color.White, true);
            // Moves to the next column by the piece width plus a third of extraSpace; for example,
            // an 80 px piece with extraSpace 21 moves 87 px. The columns run population, food,
            // energy, metal, then loyalty.
            xNow += populationButton.bounds.Width + extraSpace / 3;

            //Food*******
            foodButton = new ColouredUIElement("PlanetScreen\\Resource Top Indicator", xNow, yNow);
            foodButton2 = new ColouredUIElement("PlanetScreen\\Resource Middle Indicator", xNow, yNow);
            foodWarningLight = new ColouredUIElement("PlanetScreen\\Resource Warning Light", foodButton.bounds.X, foodButton.bounds.Bottom);
            foodButtonInfo = new ColouredUIElement("PlanetScreen\\Resource Bottom Indicator", foodWarningLight.bounds.X, foodWarningLight.bounds.Bottom);
            foodButton.forceableMouseOver = true;
            foodWarningLight.forceableMouseOver = true;
            foodButtonInfo.forceableMouseOver = true;
            foodWarningLight.forceableMouseOver = true;
            foodButton.AddText(8, true, " \n FOOD", Color.White, Color.White, true);
            xNow += foodButton.bounds.Width + extraSpace / 3;

            //Energy*******
            energyButton = new ColouredUIElement("PlanetScreen\\Resource Top Indicator", xNow, yNow);
            energyButton2 = new ColouredUIElement("PlanetScreen\\Resource Middle Indicator", xNow, yNow);
            energyWarningLight = new ColouredUIElement("PlanetScreen\\Resource Warning Light", energyButton.bounds.X, energyButton.bounds.Bottom);
            energyButtonInfo = new ColouredUIElement("PlanetScreen\\Resource Bottom Indicator", energyWarningLight.bounds.X, energyWarningLight.bounds.Bottom);
            energyButton.forceableMouseOver = true;
            energyWarningLight.forceableMouseOver = true;
            energyButtonInfo.forceableMouseOver = true;
            energyWarningLight.forceableMouseOver = true;
            energyButton.AddText(8, true, " \n ENERGY", Color.White, Color.White, true);
            xNow += energyButton.bounds.Width + extraSpace / 3;

            //Metal*******
            metalButton = new ColouredUIElement("PlanetScreen\\Resource Top Indicator", xNow, yNow);
            metalButton2 = new ColouredUIElement("PlanetScreen\\Resource Middle Indicator", xNow, yNow);
            metalWarningLight = new ColouredUIElement("PlanetScreen\\Resource Warning Light", metalButton.bounds.X, metalButton.bounds.Bottom);
            metalButtonInfo = new ColouredUIElement("PlanetScreen\\Resource Bottom Indicator", metalWarningLight.bounds.X, metalWarningLight.bounds.Bottom);
            metalButton.forceableMouseOver = true;
            metalWarningLight.forceableMouseOver = true;
            metalButtonInfo.forceableMouseOver = true;
            metalWarningLight.forceableMouseOver = true;
            metalButton.AddText(8, true, " \n METAL", Color.White, Color.White, true);
            xNow += metalButton.bounds.Width + extraSpace / 3;

            //Loyalty*******
            loyaltyWarningOutside = new ColouredUIElement("PlanetScreen\\Resource Middle Indicator", xNow, yNow);
            loyaltyWarningLight = new ColouredUIElement("PlanetScreen\\Loyalty Hex Indicator", xNow, yNow);
            loyaltyWarningLight.forceableMouseOver = true;
            loyaltyWarningOutside.forceableMouseOver = true;

            //Once only set up*****************
            graphActivatedType = ResourceTypeW.None;
            graphActivatedTypePrevious = ResourceTypeW.None;
            graphAlphaIncreasing = false;
            // These start at 0,0. axes is moved by OpenGraph, and the overlays are drawn with
            // DrawAt at rectangles computed on each draw.
            axes = new ColouredUIElement("", "PlanetScreen\\Graph Background", "", 0, 0);
            overlay = new ColouredUIElement("", "PlanetScreen\\Graph Overlay", "", 0, 0);
            overlayBlack = new ColouredUIElement("", "PlanetScreen\\Graph Overlay Black", "", 0, 0);
            horizontalbar = new ColouredUIElement("", "PlanetScreen\\Graph Horizontal Bar", "", 0, 0);
            line = new ColouredUIElement("\\PlanetScreen\\Line", 0, 0);
            line.forceableMouseOver = true;
            gap = 4;

            //Set up only for army danger thing*****************
            securityIndicator = new ColouredUIElement("", "PlanetScreen\\Resource Security Indicator", "", 0, 0);
            healthIndicator = new ColouredUIElement("", "PlanetScreen\\Resource Health Indicator", "", 0, 0);
            loyaltyIndicator = new ColouredUIElement("", "PlanetScreen\\Resource Loyalty Indicator", "", 0, 0);
            moraleIndicator = new ColouredUIElement("", "PlanetScreen\\Resource Morale Indicator", "", 0, 0);

            // Enables the indicator branch of Draw.
            activated = true;
        }

        /// <summary>
        /// Any press or held button inside the window sets Shared.interactedWithMenu. Then each
        /// group clears its forced hover and sets it again if the cursor is over any of its pieces
        /// or its graph is open. A click release over a group opens that graph; when the group is
        /// lit only because its graph is open, the call does nothing, because OpenGraph returns
        /// early for the active type.
        /// </summary>
        public override int HandleInput(bool click, bool clickRelease, bool rightclick, bool rightmousedown, bool leftmousedown, int x, int y, int xdif, int ydif)
        {
            if (bounds.Contains(x, y))
            {
                if (click || leftmousedown || rightclick || rightmousedown)
                {
                    Shared.interactedWithMenu = true;
                }
            }

            // graphCentreX is the width of the strip right of the module panel mask. graphCentreY
            // is the midpoint of that strip and is used as the X of the centre. For example, with
            // a screen width of 1920 and the mask at X 1380, the strip is 540 wide and the centre
            // X is 1920 - 270 = 1650. The Y is the vertical centre of the mask.
            float graphCentreX = GameOptions.screenWidth - PlanetScreen.instance.colonyWindow.modulePanelMask.bounds.X;
            float graphCentreY = GameOptions.screenWidth - graphCentreX / 2f;
            float maskCentreY = PlanetScreen.instance.colonyWindow.modulePanelMask.bounds.Y + PlanetScreen.instance.colonyWindow.modulePanelMask.bounds.Height / 2;
            Vector2 graphCentre = new Vector2(graphCentreY, maskCentreY);

            // Food*******
            foodButton.forceMouseOver = false;
            foodButton2.forceMouseOver = false;
            foodButtonInfo.forceMouseOver = false;
            foodWarningLight.forceMouseOver = false;
            if (foodButton.bounds.Contains(x, y) || foodButton2.bounds.Contains(x, y) || foodButtonInfo.bounds.Contains(x, y) || foodWarningLight.bounds.Contains(x, y)
                || this.graphActivatedType == ResourceTypeW.Food)
            {
                foodButton.forceMouseOver = true;
                foodButton2.forceMouseOver = true;
                foodButtonInfo.forceMouseOver = true;
                foodWarningLight.forceMouseOver = true;
                if (clickRelease)
                {
                    OpenGraph(ResourceTypeW.Food, PlanetScreen.instance.colonyWindow.modulePanelMask.bounds, graphCentre);
                }
            }

            // Energy*******
            energyButton.forceMouseOver = false;
            energyButton2.forceMouseOver = false;
            energyButtonInfo.forceMouseOver = false;
            energyWarningLight.forceMouseOver = false;
            if (energyButton.bounds.Contains(x, y) || energyButton2.bounds.Contains(x, y) || energyButtonInfo.bounds.Contains(x, y) || energyWarningLight.bounds.Contains(x, y)
                || this.graphActivatedType == ResourceTypeW.Energy)
            {
                energyButton.forceMouseOver = true;
                energyButton2.forceMouseOver = true;
                energyButtonInfo.forceMouseOver = true;
                energyWarningLight.forceMouseOver = true;
                if (clickRelease)
                {
                    OpenGraph(ResourceTypeW.Energy, PlanetScreen.instance.colonyWindow.modulePanelMask.bounds, graphCentre);
                }
            }

            // Metal********
            metalButton.forceMouseOver = false;
            metalButton2.forceMouseOver = false;
            metalButtonInfo.forceMouseOver = false;
            metalWarningLight.forceMouseOver = false;
            if (metalButton.bounds.Contains(x, y) || metalButton2.bounds.Contains(x, y) || metalButtonInfo.bounds.Contains(x, y) || metalWarningLight.bounds.Contains(x, y)
                || this.graphActivatedType == ResourceTypeW.Metal)
            {
                metalButton.forceMouseOver = true;
                metalButton2.forceMouseOver = true;
                metalButtonInfo.forceMouseOver = true;
                metalWarningLight.forceMouseOver = true;
                if (clickRelease)
                {
                    OpenGraph(ResourceTypeW.Metal, PlanetScreen.instance.colonyWindow.modulePanelMask.bounds, graphCentre);
                }
            }

            // Population************
            populationButton.forceMouseOver = false;
            populationButton2.forceMouseOver = false;
            populationButtonInfo.forceMouseOver = false;
            populationWarningLight.forceMouseOver = false;
            if (populationButton.bounds.Contains(x, y) || populationButton2.bounds.Contains(x, y) || populationButtonInfo.bounds.Contains(x, y) || populationWarningLight.bounds.Contains(x, y)
                || this.graphActivatedType == ResourceTypeW.Population)
            {
                populationButton.forceMouseOver = true;
                populationButton2.forceMouseOver = true;
                populationButtonInfo.forceMouseOver = true;
                populationWarningLight.forceMouseOver = true;
                if (clickRelease)
                {
                    OpenGraph(ResourceTypeW.Population, PlanetScreen.instance.colonyWindow.modulePanelMask.bounds, graphCentre);
                }
            }

            // Loyalty******
            loyaltyWarningLight.forceMouseOver = false;
            loyaltyWarningOutside.forceMouseOver = false;
            // Loyalty hit-tests only the hex; its outer frame is lit along with the hex but does
            // not react to the cursor itself.
            if (loyaltyWarningLight.bounds.Contains(x, y) || this.graphActivatedType == ResourceTypeW.Loyalty)
            {
                loyaltyWarningLight.forceMouseOver = true;
                loyaltyWarningOutside.forceMouseOver = true;
                if (clickRelease)
                {
                    OpenGraph(ResourceTypeW.Loyalty, PlanetScreen.instance.colonyWindow.modulePanelMask.bounds, graphCentre);
                }
            }

            // The rest of the input goes to the base window, and its result is returned unchanged.
            return base.HandleInput(click, clickRelease, rightclick, rightmousedown, leftmousedown, x, y, xdif, ydif);
        }

        /// <summary>
        /// Moves the open graph into the previous slot and restarts the fade at 0, so Draw fades it
        /// out while nothing fades in. With no graph open, nothing changes.
        /// </summary>
        public void CloseGraph()
        {
            if (graphActivatedType == ResourceTypeW.None)
            {
            }
            else
            {
                graphActivatedTypePrevious = graphActivatedType;
                graphActivatedType = ResourceTypeW.None;
                graphAlphaIncreasing = true;
                graphAlpha = 0f;
            }
        }

        /// <summary>
        /// Opening the type that is already open returns at once, so repeated releases do not
        /// restart the fade. Switching from an open graph moves it to previous. Opening from None
        /// keeps whatever previous already holds, so a graph still closing goes on being drawn, at
        /// the alpha the reset graphAlpha gives it.
        /// </summary>
        public void OpenGraph(ResourceTypeW typeToShow, Rectangle area, Vector2 centre)
        {
            if (graphActivatedType == typeToShow) return;
            if (graphActivatedType != ResourceTypeW.None)
            {
                graphActivatedTypePrevious = graphActivatedType;
            }
            graphActivatedType = typeToShow;
            graphAlphaIncreasing = true;
            graphAlpha = 0f;

            // The colony and global tabs are switched off so the graph can take over their panel
            // area.
            PlanetScreen.instance.colonyWindow.cityStatsTab.activated = false;
            PlanetScreen.instance.colonyWindow.buildingListTab.activated = false;
            PlanetScreen.instance.colonyWindow.blueprintTab.activated = false;
            PlanetScreen.instance.globalWindow.statsTab.activated = false;
            PlanetScreen.instance.globalWindow.infrastructureTab.activated = false;
            PlanetScreen.instance.globalWindow.servicesTab.activated = false;

            // This local gap is 60 scaled pixels and hides the field gap used by the bar drawing.
            // For example, at uiScale 1 with area X 1380, area bottom 1000 and screen width 1920,
            // warningArea is (1440, 890, 420, 80).
            int gap = (int)(60 * Shared.uiScale);
            int extraHeight = (int)(110 * Shared.uiScale);
            int graphWidth = GameOptions.screenWidth - area.X - gap * 2;
            int graphHeight = (int)(80 * Shared.uiScale);
            warningArea = new Rectangle(area.X + gap, area.Bottom - extraHeight, graphWidth, graphHeight);
            // The axes must be placed first, because the bar backgrounds below take their
            // positions from the axes bounds. Centre runs after the move, so the final spot
            // depends on both calls.
            axes.Move((int)centre.X, (int)centre.Y);
            axes.Centre();
            line.bounds = new Rectangle(area.X, area.Y, line.bounds.Width, line.bounds.Height);

            // The storage bar sits 4 px inside the axes corner and the production bar starts at
            // its right edge. Loyalty instead creates four bars side by side.
            if (typeToShow == ResourceTypeW.Energy)
            {
                bar1background = new ColouredUIElement("", "PlanetScreen\\Graph Energy Storage Background", "", axes.bounds.X + 4, axes.bounds.Y + 4);
                bar2background = new ColouredUIElement("", "PlanetScreen\\Graph Energy Production Background", "", bar1background.bounds.Right, axes.bounds.Y + 4);
            }
            if (typeToShow == ResourceTypeW.Food)
            {
                bar1background = new ColouredUIElement("", "PlanetScreen\\Graph Food Storage Background", "", axes.bounds.X + 4, axes.bounds.Y + 4);
                bar2background = new ColouredUIElement("", "PlanetScreen\\Graph Food Production Background", "", bar1background.bounds.Right, axes.bounds.Y + 4);
            }
            if (typeToShow == ResourceTypeW.Metal)
            {
                bar1background = new ColouredUIElement("", "PlanetScreen\\Graph Metal Storage Background", "", axes.bounds.X + 4, axes.bounds.Y + 4);
                bar2background = new ColouredUIElement("", "PlanetScreen\\Graph Metal Production Background", "", bar1background.bounds.Right, axes.bounds.Y + 4);
            }
            if (typeToShow == ResourceTypeW.Population)
            {
                bar1background = new ColouredUIElement("", "PlanetScreen\\Graph Population Storage Background", "", axes.bounds.X + 4, axes.bounds.Y + 4);
                bar2background = new ColouredUIElement("", "PlanetScreen\\Graph Population Production Background", "", bar1background.bounds.Right, axes.bounds.Y + 4);
            }
            if (typeToShow == ResourceTypeW.Loyalty)
            {
                bar1background = new ColouredUIElement("", "PlanetScreen\\Graph Loyalty Crime Background", "", axes.bounds.X + 4, axes.bounds.Y + 4);
                bar2background = new ColouredUIElement("", "PlanetScreen\\Graph Loyalty Sickness Background", "", bar1background.bounds.Right, axes.bounds.Y + 4);
                bar3background = new ColouredUIElement("", "PlanetScreen\\Graph Loyalty Morale Background", "", bar2background.bounds.Right, axes.bounds.Y + 4);
                bar4background = new ColouredUIElement("", "PlanetScreen\\Graph Loyalty Loyalty Background", "", bar3background.bounds.Right, axes.bounds.Y + 4);
            }
        }

        /// <summary>
        /// Slides the window toward the bottom-right corner over the given number of frames and
        /// marks it as closing. The target size is the unscaled image size.
        /// </summary>
        public override void Close(int frames)
        {
            int w = background.whiteImage.Width;
            int h = background.whiteImage.Height;
            Rectangle finalPos = new Rectangle(GameOptions.screenWidth, GameOptions.screenHeight, w, h);
            this.AnimateTo(frames, finalPos);
            closing = true;
        }

        /// <summary>
        /// Adds nothing beyond the base animation.
        /// </summary>
        public override void Animate()
        {
            base.Animate();
        }

        /// <summary>
        /// Works in two passes. When justStencillableParts is true, it draws only the base window,
        /// faded with the tax window, and returns. Otherwise it advances the graph fade, draws the
        /// outgoing and incoming graphs, and, while activated, draws the indicators with their text
        /// and fill bars.
        /// </summary>
        public void Draw(Color white, Color uiColour, bool justStencillableParts)
        {
            float alpha;
            float uialpha;
            if (justStencillableParts)
            {
                // Fades with the tax window: multiplied by its percentageOfInitial while that
                // window is active, and by 1 minus that value while it animates closed. For
                // example, 0.3 gives alpha 0.3 while opening and 0.7 while closing.
                float percentageAlpha = 1f;
                if (MainUI.taxWindow.activated)
                {
                    percentageAlpha *= MainUI.taxWindow.percentageOfInitial;
                }
                if (!MainUI.taxWindow.activated && MainUI.taxWindow.animating)
                {
                    percentageAlpha *= (1f - MainUI.taxWindow.percentageOfInitial);
                }
                // Keeps the RGB of uiColour and replaces only its alpha.
                Color newWhite = new Color(1f, 1f, 1f, percentageAlpha);
                Vector3 uiV3 = uiColour.ToVector3();
                Color newUIColour = new Color(uiV3.X, uiV3.Y, uiV3.Z, percentageAlpha);
                base.Draw(newWhite, newUIColour);
                return;
            }

            // Adds a fixed step and then grows by 8%, so the fade speeds up. At animMult 1 the
            // value after n frames is about 0.27 * (1.08^n - 1), which reaches 1 after about 21
            // frames. The fade only advances on non-stencil draws, and reaching 1 clears the
            // outgoing graph.
            if (graphAlphaIncreasing)
            {
                graphAlpha += 0.02f * Shared.animMult;
                graphAlpha *= 1f + 0.08f * Shared.animMult;
                if (graphAlpha >= 1f)
                {
                    graphAlpha = 1f;
                    graphAlphaIncreasing = false;
                    graphActivatedTypePrevious = ResourceTypeW.None;
                }
            }

            // Both factors get the same tax-window fade as the stencil pass.
            alpha = 1f;
            uialpha = 1f;
            if (PlanetScreen.instance.colonyWindow.activated || PlanetScreen.instance.colonyWindow.animating)
            {
            }
            if (MainUI.taxWindow.activated)
            {
                alpha *= MainUI.taxWindow.percentageOfInitial;
                uialpha *= MainUI.taxWindow.percentageOfInitial;
            }
            if (!MainUI.taxWindow.activated && MainUI.taxWindow.animating)
            {
                alpha *= (1f - MainUI.taxWindow.percentageOfInitial);
                uialpha *= (1f - MainUI.taxWindow.percentageOfInitial);
            }

            // Only the alpha channel is scaled. At graphAlpha 0.5 both graphs draw at 0.25 times
            // alpha, so the cross-fade dips in the middle instead of summing to full opacity.
            if (graphActivatedType != ResourceTypeW.None)
            {
                Color whiteX = new Color(white.ToVector4() * new Vector4(1f, 1f, 1f, graphAlpha * graphAlpha * alpha));
                Color uiColorX = new Color(uiColour.ToVector4() * new Vector4(1f, 1f, 1f, graphAlpha * graphAlpha * alpha));
                DrawGraph(graphActivatedType, whiteX, uiColorX);
            }
            // Drawn after the incoming graph, so the outgoing one sits on top while it fades.
            if (graphActivatedTypePrevious != ResourceTypeW.None)
            {
                Color whiteX = new Color(white.ToVector4() * new Vector4(1f, 1f, 1f, (1f - graphAlpha) * (1f - graphAlpha) * alpha));
                Color uiColorX = new Color(uiColour.ToVector4() * new Vector4(1f, 1f, 1f, (1f - graphAlpha) * (1f - graphAlpha) * alpha));
                DrawGraph(graphActivatedTypePrevious, whiteX, uiColorX);
            }

            if (activated)
            {
                Color whiteUI = new Color(white.ToVector4() * new Vector4(1f, 1f, 1f, alpha));
                Color uiColorUI = new Color(uiColour.ToVector4() * new Vector4(1f, 1f, 1f, alpha));
                Color whiteBar = new Color(white.ToVector4() * new Vector4(1f, 1f, 1f, uialpha));
                Color uiColorBar = new Color(uiColour.ToVector4() * new Vector4(1f, 1f, 1f, uialpha));
                // The window body uses the uialpha colours.
                base.Draw(whiteBar, uiColorBar);

                // All five start as the same green and are replaced below by each resource's
                // warning colour. greenFade belongs to food, redFade to metal, greenFade2 to
                // population, amberFade to energy and greenFade3 to loyalty.
                Color greenFade = new Color(0.25f, 1f, 0.25f, alpha);
                Color amberFade = new Color(0.25f, 1f, 0.25f, alpha);
                Color redFade = new Color(0.25f, 1f, 0.25f, alpha);
                Color greenFade2 = new Color(0.25f, 1f, 0.25f, alpha);
                Color greenFade3 = new Color(0.25f, 1f, 0.25f, alpha);

                //FOOD*******
                string toolTopText = "";
                string toolBottomText = "";
                string toolPlusses = "";
                toolTopText = planet.foodStored + " / " + planet.foodStorage;
                if (planet.foodProduced - planet.foodUsed + planet.foodImported - planet.foodExported > 0)
                {
                    toolPlusses = "+";
                }
                toolBottomText = "(" + toolPlusses + (planet.foodProduced - planet.foodUsed + planet.foodImported - planet.foodExported) + ")\n ";
                // Green, Amber and Red each pick a tint; any other warning value leaves the
                // default green.
                if (planet.foodWarning == Planet.WarningLight.Green) greenFade = new Color(0.25f, 1f, 0.25f, alpha);
                if (planet.foodWarning == Planet.WarningLight.Amber) greenFade = new Color(1f, 1f, 0.25f, alpha);
                if (planet.foodWarning == Planet.WarningLight.Red) greenFade = new Color(1f, 0.25f, 0.25f, alpha);
                // AddText runs every frame so the text follows the planet's current figures. The
                // middle piece is drawn first so the info and top pieces appear over it, and the
                // warning light is drawn last with its tint.
                foodWarningLight.AddText(8, true, toolTopText, Color.Transparent, Color.White);
                foodButtonInfo.AddText(8, true, toolBottomText, Color.Transparent, Color.White);
                foodButton2.Draw(alpha, 0);
                foodButtonInfo.Draw(alpha, 0);
                foodButton.Draw(alpha, 0);
                foodWarningLight.Draw(greenFade, new Color(0.25f, 1f, 0.25f, alpha), 0);

                //METAL*******
                toolPlusses = "";
                // Net metal comes from CalculateNetMetal, which is called once for the sign and
                // again for the text.
                if (planet.CalculateNetMetal() > 0) toolPlusses = "+";
                toolTopText = planet.metalStored + " / " + planet.metalStorage;
                toolBottomText = "(" + toolPlusses + (planet.CalculateNetMetal()) + ")\n ";
                if (planet.metalWarning == Planet.WarningLight.Green) redFade = new Color(0.25f, 1f, 0.25f, alpha);
                if (planet.metalWarning == Planet.WarningLight.Amber) redFade = new Color(1f, 1f, 0.25f, alpha);
                if (planet.metalWarning == Planet.WarningLight.Red) redFade = new Color(1f, 0.25f, 0.25f, alpha);
                metalWarningLight.AddText(8, true, toolTopText, Color.Transparent, Color.White);
                metalButtonInfo.AddText(8, true, toolBottomText, Color.Transparent, Color.White);
                metalButton2.Draw(alpha, 0);
                metalButtonInfo.Draw(alpha, 0);
                metalButton.Draw(alpha, 0);
                metalWarningLight.Draw(redFade, new Color(0.25f, 1f, 0.25f, alpha), 0);

                //POPULATION*******
                toolPlusses = "";
                if (planet.populationGrowth - planet.populationDeaths + planet.populationImported - planet.populationExported > 0) toolPlusses = "+";
                toolTopText = planet.populationStored + " / " + planet.populationStorage;
                toolBottomText = "(" + toolPlusses + (planet.populationGrowth - planet.populationDeaths + planet.populationImported - planet.populationExported) + ")\n ";
                // A full population adds a trailing line break to the top text.
                if (planet.populationStored >= planet.populationStorage)
                {
                    toolTopText = planet.populationStored + " / " + planet.populationStorage + "\n";
                }
                // When deaths exceed the stored population, "DEATH" replaces the net figure.
                if (planet.populationDeaths > planet.populationStored)
                {
                    toolBottomText = "DEATH\n ";
                }
                if (planet.populationWarning == Planet.WarningLight.Green) greenFade2 = new Color(0.25f, 1f, 0.25f, alpha);
                if (planet.populationWarning == Planet.WarningLight.Amber) greenFade2 = new Color(1f, 1f, 0.25f, alpha);
                if (planet.populationWarning == Planet.WarningLight.Red) greenFade2 = new Color(1f, 0.25f, 0.25f, alpha);
                populationWarningLight.AddText(8, true, toolTopText, Color.Transparent, Color.White);
                populationButtonInfo.AddText(8, true, toolBottomText, Color.Transparent, Color.White);
                populationButton2.Draw(alpha, 0);
                populationButtonInfo.Draw(alpha, 0);
                populationButton.Draw(alpha, 0);
                populationWarningLight.Draw(greenFade2, new Color(0.25f, 1f, 0.25f, alpha), 0);

                //ENERGY*******
                toolPlusses = "";
                if (planet.energyProduced - planet.energyUsed + planet.energyImported - planet.energyExported > 0) toolPlusses = "+";
                toolTopText = planet.energyStored + " / " + planet.energyStorage;
                toolBottomText = "(" + toolPlusses + (planet.energyProduced - planet.energyUsed + planet.energyImported - planet.energyExported) + ")\n ";
                if (planet.energyWarning == Planet.WarningLight.Green) amberFade = new Color(0.25f, 1f, 0.25f, alpha);
                if (planet.energyWarning == Planet.WarningLight.Amber) amberFade = new Color(1f, 1f, 0.25f, alpha);
                if (planet.energyWarning == Planet.WarningLight.Red) amberFade = new Color(1f, 0.25f, 0.25f, alpha);
                energyWarningLight.AddText(8, true, toolTopText, Color.Transparent, Color.White);
                energyButtonInfo.AddText(8, true, toolBottomText, Color.Transparent, Color.White);
                energyButton2.Draw(alpha, 0);
                energyButtonInfo.Draw(alpha, 0);
                energyButton.Draw(alpha, 0);
                energyWarningLight.Draw(amberFade, new Color(0.25f, 1f, 0.25f, alpha), 0);

                //LOYALTY*******
                toolTopText = "";
                // Green is darker for loyalty than for the other resources, and the hex text is
                // cleared every frame.
                if (planet.loyaltyWarning == Planet.WarningLight.Green) greenFade3 = new Color(0.3f, 0.5f, 0.3f, alpha);
                if (planet.loyaltyWarning == Planet.WarningLight.Amber) greenFade3 = new Color(1f, 1f, 0.25f, alpha);
                if (planet.loyaltyWarning == Planet.WarningLight.Red) greenFade3 = new Color(1f, 0.25f, 0.25f, alpha);
                loyaltyWarningLight.AddText(8, true, toolTopText, Color.Transparent, Color.White);
                loyaltyWarningLight.Draw(greenFade3, new Color(0.25f, 1f, 0.25f, alpha), 0);
                loyaltyWarningOutside.Draw(alpha, 0);

                // The fill bars are drawn with additive blending; alpha blending is restored after
                // them, and these End and Begin calls must stay paired.
                SpriteBatchXNA.End();
                SpriteBatchXNA.Begin(GraphicsStates.State.DrawAdditive, SpriteSortMode.Immediate);

                // The bar width is stored / storage, capped at 1, drawn from the left edge with
                // the same fraction of the source texture, so the image is cropped, not squashed.
                // For example, 300 of 400 gives 0.75, which fills 60 px of an 80 px light. A
                // second layer shows the projected amount stored + produced - used, and where the
                // two overlap the additive blend is brighter.
                float newSize = (float)planet.foodStored / (float)planet.foodStorage;
                newSize = Math.Min(1f, newSize);
                SpriteBatchXNA.Draw(foodWarningLight.whiteImage, new Rectangle(foodWarningLight.bounds.X, foodWarningLight.bounds.Y, (int)(foodWarningLight.bounds.Width * newSize), foodWarningLight.bounds.Height), new Rectangle(0, 0, (int)(foodWarningLight.whiteImage.Width * newSize), foodWarningLight.whiteImage.Height), greenFade);
                newSize = (float)(planet.foodStored + planet.foodProduced - planet.foodUsed) / (float)planet.foodStorage;
                newSize = Math.Min(1f, newSize);
                SpriteBatchXNA.Draw(foodWarningLight.whiteImage, new Rectangle(foodWarningLight.bounds.X, foodWarningLight.bounds.Y, (int)(foodWarningLight.bounds.Width * newSize), foodWarningLight.bounds.Height), new Rectangle(0, 0, (int)(foodWarningLight.whiteImage.Width * newSize), foodWarningLight.whiteImage.Height), greenFade);

                newSize = (float)planet.metalStored / (float)planet.metalStorage;
                newSize = Math.Min(1f, newSize);
                SpriteBatchXNA.Draw(metalWarningLight.whiteImage, new Rectangle(metalWarningLight.bounds.X, metalWarningLight.bounds.Y, (int)(metalWarningLight.bounds.Width * newSize), metalWarningLight.bounds.Height), new Rectangle(0, 0, (int)(metalWarningLight.whiteImage.Width * newSize), metalWarningLight.whiteImage.Height), redFade);
                // The metal projection adds production only, with no usage term.
                newSize = (float)(planet.metalStored + planet.metalProduced) / (float)planet.metalStorage;
                newSize = Math.Min(1f, newSize);
                SpriteBatchXNA.Draw(metalWarningLight.whiteImage, new Rectangle(metalWarningLight.bounds.X, metalWarningLight.bounds.Y, (int)(metalWarningLight.bounds.Width * newSize), metalWarningLight.bounds.Height), new Rectangle(0, 0, (int)(metalWarningLight.whiteImage.Width * newSize), metalWarningLight.whiteImage.Height), redFade);

                newSize = (float)planet.populationStored / (float)planet.populationStorage;
                newSize = Math.Min(1f, newSize);
                SpriteBatchXNA.Draw(populationWarningLight.whiteImage, new Rectangle(populationWarningLight.bounds.X, populationWarningLight.bounds.Y, (int)(populationWarningLight.bounds.Width * newSize), populationWarningLight.bounds.Height), new Rectangle(0, 0, (int)(populationWarningLight.whiteImage.Width * newSize), populationWarningLight.whiteImage.Height), greenFade2);
                // The population projection is stored + growth - deaths.
                newSize = (float)(planet.populationStored + planet.populationGrowth - planet.populationDeaths) / (float)planet.populationStorage;
                newSize = Math.Min(1f, newSize);
                SpriteBatchXNA.Draw(populationWarningLight.whiteImage, new Rectangle(populationWarningLight.bounds.X, populationWarningLight.bounds.Y, (int)(populationWarningLight.bounds.Width * newSize), populationWarningLight.bounds.Height), new Rectangle(0, 0, (int)(populationWarningLight.whiteImage.Width * newSize), populationWarningLight.whiteImage.Height), greenFade2);

                newSize = (float)planet.energyStored / (float)planet.energyStorage;
                newSize = Math.Min(1f, newSize);
                SpriteBatchXNA.Draw(energyWarningLight.whiteImage, new Rectangle(energyWarningLight.bounds.X, energyWarningLight.bounds.Y, (int)(energyWarningLight.bounds.Width * newSize), energyWarningLight.bounds.Height), new Rectangle(0, 0, (int)(energyWarningLight.whiteImage.Width * newSize), energyWarningLight.whiteImage.Height), amberFade);
                newSize = (float)(planet.energyStored + planet.energyProduced - planet.energyUsed) / (float)planet.energyStorage;
                newSize = Math.Min(1f, newSize);
                SpriteBatchXNA.Draw(energyWarningLight.whiteImage, new Rectangle(energyWarningLight.bounds.X, energyWarningLight.bounds.Y, (int)(energyWarningLight.bounds.Width * newSize), energyWarningLight.bounds.Height), new Rectangle(0, 0, (int)(energyWarningLight.whiteImage.Width * newSize), energyWarningLight.whiteImage.Height), amberFade);

                // The hex fills by the smallest of security / 100, health / 100 and 1 + morale /
                // 100, capped at 1, and grows upward from the bottom. For example, security 80,
                // health 60 and morale -50 give 0.8, 0.6 and 0.5, so the bottom half is filled,
                // with the source texture cropped the same way.
                float foodlvl = planet.security / 100f;
                float energydrop = planet.health / 100f;
                float metaldrop = 1f + planet.morale / 100f;
                newSize = Math.Min(1f, Math.Min(metaldrop, Math.Min(foodlvl, energydrop)));
                SpriteBatchXNA.Draw(loyaltyWarningLight.whiteImage, new Rectangle(loyaltyWarningLight.bounds.X, loyaltyWarningLight.bounds.Y + (int)((1f - newSize) * loyaltyWarningLight.bounds.Height), loyaltyWarningLight.bounds.Width, (int)(loyaltyWarningLight.bounds.Height * newSize)), new Rectangle(0, (int)((1f - newSize) * loyaltyWarningLight.whiteImage.Height), loyaltyWarningLight.whiteImage.Width, (int)(loyaltyWarningLight.whiteImage.Height * newSize)), greenFade3);

                SpriteBatchXNA.End();
                SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend, SpriteSortMode.Immediate);
            }
        }

        /// <summary>
        /// Draws one graph in colours that already carry its fade. alpha is read back from white,
        /// and the derived red, orange and yellow keep that alpha. Each resource picks its warning
        /// colour and message from the planet, then the storage and production bars are drawn,
        /// except for Loyalty, which draws three percentage bars.
        /// </summary>
        public void DrawGraph(ResourceTypeW graphType, Color white, Color uiColor)
        {
            if (graphType == ResourceTypeW.None) return;
            float alpha = white.ToVector4().W;
            Color red = new Color(white.ToVector4() * new Vector4(1f, 0.5f, 0.5f, 1f));
            Color orange = new Color(white.ToVector4() * new Vector4(1f, 0.5f, 0.1f, 1f));
            Color yellow = new Color(white.ToVector4() * new Vector4(1f, 1f, 0.1f, 1f));
            Color textCol = Color.White;
            string warningText = "Everything is OK with this material";

            if (graphType == ResourceTypeW.Food)
            {
                if (planet.foodWarning == Planet.WarningLight.Green) textCol = new Color(0.25f, 1f, 0.25f, alpha);
                if (planet.foodWarning == Planet.WarningLight.Amber) textCol = new Color(1f, 1f, 0.25f, alpha);
                if (planet.foodWarning == Planet.WarningLight.Red) textCol = new Color(1f, 0.25f, 0.25f, alpha);
                warningText = planet.foodWarningMessage;
            }
            if (graphType == ResourceTypeW.Energy)
            {
                if (planet.energyWarning == Planet.WarningLight.Green) textCol = new Color(0.25f, 1f, 0.25f, alpha);
                if (planet.energyWarning == Planet.WarningLight.Amber) textCol = new Color(1f, 1f, 0.25f, alpha);
                if (planet.energyWarning == Planet.WarningLight.Red) textCol = new Color(1f, 0.25f, 0.25f, alpha);
                warningText = planet.energyWarningMessage;
            }
            if (graphType == ResourceTypeW.Metal)
            {
                if (planet.metalWarning == Planet.WarningLight.Green) textCol = new Color(0.25f, 1f, 0.25f, alpha);
                if (planet.metalWarning == Planet.WarningLight.Amber) textCol = new Color(1f, 1f, 0.25f, alpha);
                if (planet.metalWarning == Planet.WarningLight.Red) textCol = new Color(1f, 0.25f, 0.25f, alpha);
                warningText = planet.metalWarningMessage;
            }
            if (graphType == ResourceTypeW.Population)
            {
                if (planet.populationWarning == Planet.WarningLight.Green) textCol = new Color(0.25f, 1f, 0.25f, alpha);
                if (planet.populationWarning == Planet.WarningLight.Amber) textCol = new Color(1f, 1f, 0.25f, alpha);
                if (planet.populationWarning == Planet.WarningLight.Red) textCol = new Color(1f, 0.25f, 0.25f, alpha);
                warningText = planet.populationWarningMessage;
            }
            if (graphType == ResourceTypeW.Loyalty)
            {
                if (planet.loyaltyWarning == Planet.WarningLight.Green) textCol = new Color(0.25f, 1f, 0.25f, alpha);
                if (planet.loyaltyWarning == Planet.WarningLight.Amber) textCol = new Color(1f, 1f, 0.25f, alpha);
                if (planet.loyaltyWarning == Planet.WarningLight.Red) textCol = new Color(1f, 0.25f, 0.25f, alpha);
                warningText = planet.loyaltyWarningMessage;
            }

            // Uses warningArea, which is laid out by the latest OpenGraph call.
            Shared.DrawTextInBox(14, warningText, warningArea, textCol);
            // Warnings are refreshed after the colour and message above have been read, so the
            // refreshed values show on the next frame.
            planet.UpdateResourceWarnings(Level.myRace, false);
            // Clears any overlay text left from the previous bar before the axes and bars are
            // drawn.
            overlay.AddText(10, true, "", white, white);
            axes.Draw(white, uiColor, 0);
            line.Draw(white, uiColor, 0);
            if (graphType == ResourceTypeW.Energy)
            {
                // Storage goes on bar1 and production on bar2. The production side counts imports
                // as produced and exports as used.
                DrawStorageGraph(white, uiColor, planet.energyStored, planet.energyStorage, "GJ", "Stored", "Capacity", false);
                DrawProductionGraph(white, uiColor, planet.energyProduced + planet.energyImported, planet.energyUsed + planet.energyExported, "GJ", "Deficit", "Surplus", "Used", "Produced", false);
            }
            if (graphType == ResourceTypeW.Food)
            {
                DrawStorageGraph(white, uiColor, planet.foodStored, planet.foodStorage, "T", "Stored", "Storage", false);
                DrawProductionGraph(white, uiColor, planet.foodProduced + planet.foodImported, planet.foodUsed + planet.foodExported, "T", "Deficit", "Surplus", "Used", "Produced", false);
            }
            if (graphType == ResourceTypeW.Metal)
            {
                DrawStorageGraph(white, uiColor, planet.metalStored, planet.metalStorage, "T", "Stored", "Storage", false);
                // Metal also counts CalculateIndustryTaxed on the used side.
                DrawProductionGraph(white, uiColor, planet.metalProduced + planet.metalImported, planet.metalUsed + planet.metalExported + planet.CalculateIndustryTaxed(), "T", "Deficit", "Surplus", "Used", "Produced", false);
            }
            if (graphType == ResourceTypeW.Population)
            {
                DrawStorageGraph(white, uiColor, planet.populationStored, planet.populationStorage, "M", "Citizens", "Houses", false);
                DrawProductionGraph(white, uiColor, planet.populationGrowth + planet.populationImported, planet.populationDeaths + planet.populationExported, "M", "Decrease", "Increase", "Deaths", "Births", false);
            }
            if (graphType == ResourceTypeW.Loyalty)
            {
                // Security, health and morale each use a 0 to 100 bar at positions 1, 2 and 3. The
                // colour is red below 25, orange below 50, yellow below 75 and white otherwise;
                // for example, 60 is yellow.
                int fullBar = (int)(Shared.uiScale * 64);
                Color securityCol = white;
                Color bonusCol = red;
                if (planet.security < 25) securityCol = red;
                else if (planet.security < 50) securityCol = orange;
                else if (planet.security < 75) securityCol = yellow;
                // fullBar is 64 at uiScale 1. The label box then starts 40 px above the bar top
                // and the bonus box 61 px above it, each 32 px tall, so the bonus sits over
                // "Permanent". The x offset gap * position matches the shift DrawStorageGraph
                // gives the bar.
                Rectangle securityBonusRectangle = new Rectangle(bar1background.bounds.X + gap, bar1background.bounds.Y - fullBar / 2 - fullBar / 8 - fullBar / 3, bar1background.bounds.Width, fullBar / 2);
                Rectangle securityLabelRectangle = new Rectangle(bar1background.bounds.X + gap, bar1background.bounds.Y - fullBar / 2 - fullBar / 8, bar1background.bounds.Width, fullBar / 2);
                int securityBonus = planet.permanentBonusSecurity;
                string securityBonusString = securityBonus.ToString();
                // Zero or positive bonuses get a "+" and white; negative ones keep the minus from
                // ToString and stay red.
                if (securityBonus >= 0)
                {
                    securityBonusString = "+" + securityBonus;
                    bonusCol = white;
                }
                // The icon is centred over the bar, with the same gap shift, and its bottom rests
                // on the bar top.
                securityIndicator.Move(bar1background.bounds.Center.X - securityIndicator.bounds.Width / 2 + gap, bar1background.bounds.Y - securityIndicator.bounds.Height);
                securityIndicator.Draw(bonusCol, bonusCol, 0);
                DrawStorageGraph(securityCol, uiColor, planet.security, 100, "%", "Security", "", true,1);
                Shared.DrawTextInBox(14, true, securityBonusString + " ", securityBonusRectangle, bonusCol, Shared.CentreAxis.bothAxes, true);
                Shared.DrawTextInBox(10, true, "Permanent", securityLabelRectangle, bonusCol, Shared.CentreAxis.bothAxes, true);

                Color healthCol = white;
                bonusCol = red;
                if (planet.health < 25) healthCol = red;
                else if (planet.health < 50) healthCol = orange;
                else if (planet.health < 75) healthCol = yellow;
                Rectangle healthBonusRectangle = new Rectangle(bar2background.bounds.X + gap * 2, bar2background.bounds.Y - fullBar / 2 - fullBar / 8 - fullBar / 3, bar2background.bounds.Width, fullBar / 2);
                Rectangle healthLabelRectangle = new Rectangle(bar2background.bounds.X + gap * 2, bar2background.bounds.Y - fullBar / 2 - fullBar / 8, bar2background.bounds.Width, fullBar / 2);
                int healthBonus = planet.permanentBonusHealth;
                string healthBonusString = healthBonus.ToString();
                if (healthBonus >= 0)
                {
                    healthBonusString = "+" + healthBonus;
                    bonusCol = white;
                }
                // For a Robotic race of the player, health is always drawn white, shows "---" and
                // has no "Permanent" label.
                if (Level.races[Level.myRace].archetype == Race.Archetype.Robotic)
                {
                    bonusCol = white;
                }
                healthIndicator.Move(bar2background.bounds.Center.X - healthIndicator.bounds.Width / 2 + gap * 2, bar2background.bounds.Y - healthIndicator.bounds.Height);
                healthIndicator.Draw(bonusCol, bonusCol, 0);
                DrawStorageGraph(healthCol, uiColor, planet.health, 100, "%", "Health", "", true,2);
                if (Level.races[Level.myRace].archetype == Race.Archetype.Robotic)
                {
                    Shared.DrawTextInBox(14, true, "---", healthBonusRectangle, bonusCol, Shared.CentreAxis.bothAxes, true);
                }
                else
                {
                    Shared.DrawTextInBox(14, true, healthBonusString + " ", healthBonusRectangle, bonusCol, Shared.CentreAxis.bothAxes, true);
                    Shared.DrawTextInBox(10, true, "Permanent", healthLabelRectangle, bonusCol, Shared.CentreAxis.bothAxes, true);
                }

                Color moraleCol = white;
                bonusCol = red;
                if (planet.morale < 25) moraleCol = red;
                else if (planet.morale < 50) moraleCol = orange;
                else if (planet.morale < 75) moraleCol = yellow;
                Rectangle moraleBonusRectangle = new Rectangle(bar3background.bounds.X + gap * 3, bar3background.bounds.Y - fullBar / 2 - fullBar / 8 - fullBar / 3, bar3background.bounds.Width, fullBar / 2);
                Rectangle moraleLabelRectangle = new Rectangle(bar3background.bounds.X + gap * 3, bar3background.bounds.Y - fullBar / 2 - fullBar / 8, bar3background.bounds.Width, fullBar / 2);
                int moraleBonus = planet.permanentBonusMorale;
                string moraleBonusString = moraleBonus.ToString();
                if (moraleBonus >= 0)
                {
                    moraleBonusString = "+" + moraleBonus;
                    bonusCol = white;
                }
                // For Robotic races the morale bonus is also drawn white, but its number is still
                // shown.
                if (Level.races[Level.myRace].archetype == Race.Archetype.Robotic)
                {
                    bonusCol = white;
                }
                moraleIndicator.Move(bar3background.bounds.Center.X - moraleIndicator.bounds.Width / 2 + gap * 3, bar3background.bounds.Y - moraleIndicator.bounds.Height);
                moraleIndicator.Draw(bonusCol, bonusCol, 0);
                DrawStorageGraph(moraleCol, uiColor, planet.morale, 100, "%", "Morale", "", true,3);
                Shared.DrawTextInBox(14, true, moraleBonusString + " ", moraleBonusRectangle, bonusCol, Shared.CentreAxis.bothAxes, true);
                Shared.DrawTextInBox(10, true, "Permanent", moraleLabelRectangle, bonusCol, Shared.CentreAxis.bothAxes, true);
            }
        }

        /// <summary>
        /// Draws at position 1, the first bar.
        /// </summary>
        private void DrawStorageGraph(Color white, Color uiColor, int stored, int storage, string units, string storedText, string storageText, bool combineStoredAndStorage)
        {
            DrawStorageGraph(white, uiColor, stored, storage, units, storedText, storageText, combineStoredAndStorage, 1);
        }

        /// <summary>
        /// A negative stored value is made positive and drawn with a "-" prefix. Position 2, 3 or 4
        /// selects that bar background; any other value uses bar1 but is still shifted by gap times
        /// the value.
        /// </summary>
        private void DrawStorageGraph(Color white, Color uiColor, int stored, int storage, string units, string storedText, string storageText, bool combineStoredAndStorage, int graphPositionOverride)
        {
            bool isNegative = false;
            if (stored < 0)
            {
                stored = -stored;
                isNegative = true;
            }
            float percentage = (float)stored / (float)storage;
            ColouredUIElement bar1 = bar1background;
            if (graphPositionOverride == 2) bar1 = bar2background;
            if (graphPositionOverride == 3) bar1 = bar3background;
            if (graphPositionOverride == 4) bar1 = bar4background;
            // originalHeight is the unfilled part. For example, bar height 200 with 30 of 100
            // stored gives 0.3 and 140. bar1AboveRectangle is the filled lower 60 px starting at Y
            // - gap + 140, and bar1BelowRectangle is the 140 px at the top starting at Y - 2 *
            // gap. With gap 4 the two pieces sit 4 px apart.
            int originalHeight = (int)(bar1.bounds.Height * (1f - percentage));

            Rectangle bar1AboveRectangle = new Rectangle(bar1.bounds.X + gap * graphPositionOverride, bar1.bounds.Y - gap + originalHeight, bar1.bounds.Width, bar1.bounds.Height - originalHeight);
            Rectangle bar1BelowRectangle = new Rectangle(bar1.bounds.X + gap * graphPositionOverride, bar1.bounds.Y - gap * 2, bar1.bounds.Width, originalHeight);
            Rectangle bar1FullRectangle = new Rectangle(bar1.bounds.X + gap * graphPositionOverride, bar1.bounds.Y - gap * 2, bar1.bounds.Width, bar1.bounds.Height);

            overlayBlack.DrawAt(white, uiColor, bar1AboveRectangle);
            overlayBlack.DrawAt(white, uiColor, bar1BelowRectangle);
            // The lower piece is cut from texture row originalHeight, so each piece shows the part
            // of the image it would show if the bar were unsplit.
            SpriteBatchXNA.Draw(bar1.whiteImage, bar1AboveRectangle, new Rectangle(0, originalHeight, bar1AboveRectangle.Width, bar1AboveRectangle.Height), white);
            SpriteBatchXNA.Draw(bar1.whiteImage, bar1BelowRectangle, new Rectangle(0, 0, bar1BelowRectangle.Width, bar1BelowRectangle.Height), white);

            string negativeSign = "";
            if (isNegative) negativeSign = "-";
            string whichStorageType = "";
            // For example, combined "%" gives "-45% \n Security", other combined units give "300 /
            // 400 T Stored", and the split form gives "300 T Stored \n 400 T Storage".
            if (combineStoredAndStorage)
            {
                if (units == "%") whichStorageType = negativeSign + stored + units + " \n " + storedText;
                else whichStorageType = negativeSign + stored + " / " + storage + " " + units + " " + storedText;
            }
            else whichStorageType = negativeSign + stored + " " + units + " " + storedText + " \n " + storage + " " + units + " " + storageText;

            // The overlay covers only the filled piece, while the text is centred on the whole
            // bar.
            overlay.DrawAt(white, uiColor, bar1AboveRectangle);
            Shared.DrawTextInBox(10, true, whichStorageType, bar1FullRectangle, white, Shared.CentreAxis.bothAxes, true);
        }

        /// <summary>
        /// Splits bar2 into a net part at the top and a used or produced share below. In surplus
        /// the percentage is used / produced, and in deficit it is produced / used; for example,
        /// 100 produced and 75 used give 0.75 with a surplus of 25, and 60 produced and 80 used
        /// give 0.75 with a deficit of 20.
        /// </summary>
        private void DrawProductionGraph(Color white, Color uiColor, int produced, int used, string units, string deficitText, string surplusText, string usedText, string producedText, bool combineProductionAndUsage)
        {
            int deficit = produced - used;
            bool isDeficit = false;
            float percentage = (float)used / (float)produced; //According to what we want
            if (deficit < 0)
            {
                percentage = (float)produced / (float)used;
                isDeficit = true;
            }
            // Both zero would give 0 / 0, so the percentage is forced to 0.
            if (produced == 0 && used == 0) percentage = 0f;

            Color red = new Color(white.ToVector4() * new Vector4(1f, 0.25f, 0.25f, 1f));
            Color green = new Color(white.ToVector4() * new Vector4(0.25f, 1f, 0.25f, 1f));

            // The top piece is lifted by two gaps, or by one when used is zero.
            int whyDoesTheFirstBarAlwaysNeedIt = 2;
            if (used == 0) whyDoesTheFirstBarAlwaysNeedIt = 1;

            // With height 200 and percentage 0.75, originalHeight is 50: the top 50 px show the
            // net figure and the lower 150 px show the used share. Both pieces are shifted right
            // by two gaps.
            int originalHeight = (int)(bar2background.bounds.Height * (1f - percentage));
            Rectangle bar2AboveRectangle = new Rectangle(bar2background.bounds.X + gap * 2, bar2background.bounds.Y - gap * whyDoesTheFirstBarAlwaysNeedIt, bar2background.bounds.Width, originalHeight);
            Rectangle bar2BelowRectangle = new Rectangle(bar2background.bounds.X + gap * 2, bar2background.bounds.Y - gap + originalHeight, bar2background.bounds.Width, bar2background.bounds.Height - originalHeight);
            overlayBlack.DrawAt(white, uiColor, bar2AboveRectangle);
            overlayBlack.DrawAt(white, uiColor, bar2BelowRectangle);
            SpriteBatchXNA.Draw(bar2background.whiteImage, bar2AboveRectangle, new Rectangle(0, 0, bar2AboveRectangle.Width, bar2AboveRectangle.Height), white);
            SpriteBatchXNA.Draw(bar2background.whiteImage, bar2BelowRectangle, new Rectangle(0, originalHeight, bar2BelowRectangle.Width, bar2BelowRectangle.Height), white);

            // A deficit is written in red as, for example, "20 T Deficit"; otherwise it is written
            // in green as "25 T Surplus".
            if (isDeficit)
            {
                overlay.text = (used - produced) + " " + units + " " + deficitText;
                overlay.DrawAt(red, uiColor, bar2AboveRectangle);
            }
            else
            {
                overlay.text = (produced - used) + " " + units + " " + surplusText;
                overlay.DrawAt(green, uiColor, bar2AboveRectangle);
            }

            // Below 5% the lower piece is too thin for text; for example, height 200 leaves 4 px.
            // The overlay is then drawn there with no text, and the produced and used text is
            // placed just above the piece, with its height measured from the text.
            if (percentage < 0.05f)
            {
                overlay.text = "";
                overlay.DrawAt(white, uiColor, bar2BelowRectangle);
                if (combineProductionAndUsage) overlay.text = used + " / " + produced + " " + units + " " + usedText;
                else overlay.text = produced + " " + units + " " + producedText + " \n " + used + " " + units + " " + usedText;
                overlay.DrawTextAt(white, uiColor, new Rectangle(bar2BelowRectangle.X, (int)(bar2BelowRectangle.Y - Shared.MeasureString(overlay.fontSize, overlay.text).Y), bar2BelowRectangle.Width, (int)(Shared.MeasureString(overlay.fontSize, overlay.text).Y)));
            }
            else
            {
                // Otherwise the produced and used text is drawn inside the lower piece.
                if (combineProductionAndUsage) overlay.text = used + " / " + produced + " " + units + " " + usedText;
                else overlay.text = produced + " " + units + " " + producedText + " \n " + used + " " + units + " " + usedText;
                overlay.DrawAt(white, uiColor, bar2BelowRectangle);
            }
        }
    }
}
