/*
 * Shows a FleetWindow as a panel on the galaxy screen. Update sizes the window and refreshes its
 * planet list, HandleInput passes every input call on to it, and Draw paints the panel background
 * through the stencil and then draws the window on top.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Predestination
{
    // Hosts the fleet window inside a galaxy screen panel
    public class FleetPanel : Panel
    {
        ColouredUIElement header;
        Texture2D blankTechImage;
        BasicEffect basicEffect;
        FleetWindow fleetWindow;
        public FleetPanel(Rectangle area)
            : base(area)
        {
            Reset();
            basicEffect = new BasicEffect(Shared.Device);

            blankTechImage = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\Ship Design Panel Background.png");
            header = new ColouredUIElement("", @"\Technology\header", "", 0, 0);

            fleetWindow = new FleetWindow("", 0, 0, 0, 0);

        }

        public override void Update()
        {
            int offset = (int)(20 * Shared.uiScale);
            // The window reaches one full panel height plus offset above the panel and offset
            // below it, and is offset narrower. For example, bounds (0,500,400,300) at uiScale 1
            // gives (0,180,380,640).
            Rectangle newBounds = new Rectangle(bounds.X, bounds.Y - (bounds.Height) - offset, bounds.Width - offset, (bounds.Height * 2) + offset * 2);
            fleetWindow.bounds = newBounds;
            // All three bounds get the same rectangle, and the window is marked activated before
            // its planet list is refreshed.
            fleetWindow.originalBounds = newBounds;
            fleetWindow.finalBounds = newBounds;
            fleetWindow.activated = true;
            fleetWindow.RefreshPlanetList();
        }

        public override string HandleInput(int x, int y, bool click, int scrolldif, bool doubleclick, bool leftMouseDown)
        {
            string tooltip = base.HandleInput(x, y, click, scrolldif, doubleclick, leftMouseDown);
            // The window gets input on every call, whatever the base panel returned.
            fleetWindow.HandleInput(true);
            return tooltip;
        }

        public override void Draw(Color white, Color uiColour, float alpha)
        {
            Color a = new Color(white, alpha);
            Color u = new Color(uiColour, alpha);
            // The background is drawn into the stencil, and the batch is then reopened in the
            // stencil-using state for the window. That batch is still open when Draw returns.
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilMaskDraw, SpriteSortMode.Immediate, SpriteBatchXNA.alphaTestEffect);
            SpriteBatchXNA.Draw(blankTechImage, new Rectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height), white);
            SpriteBatchXNA.End();
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Immediate);
            base.Draw(white, uiColour, alpha);
            fleetWindow.Draw(white, uiColour, false, alpha);
        }
    }
}
