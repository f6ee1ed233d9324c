/*
 * Hosts a planet exploration window inside a panel. Every update resizes the window from the panel
 * bounds, all input is forwarded to it, and it is drawn over a stencil-masked background. Update
 * has to run first so the window has its bounds before input or drawing use them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Predestination
{
    public class PlanetExplorePanel : Panel
    {
        ColouredUIElement header;
        Texture2D blankTechImage;
        BasicEffect basicEffect;
        public PlanetExploreWindow exploreWindow;

        public PlanetExplorePanel(Rectangle area)
            : base(area)
        {
            Reset();

            basicEffect = new BasicEffect(Shared.Device);

            blankTechImage = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\Ship Design Panel Background.png");

            header = new ColouredUIElement("","\\Technology\\header", "", 0, 0);

            exploreWindow = new PlanetExploreWindow("", 0,0,0,0);
        }

        public override void Update()
        {
            int offset = (int)(20 * Shared.uiScale);

            // Stretches the window upward by one panel height plus a margin. With uiScale 1 and
            // bounds (100,300,400,200), offset is 20 and the window gets (100,80,380,440), ending
            // 20 pixels below the panel bottom.
            Rectangle newArea = new Rectangle(bounds.X, bounds.Y - bounds.Height - offset, bounds.Width - offset, bounds.Height * 2 + offset * 2);

            exploreWindow.bounds = newArea;
            exploreWindow.originalBounds = newArea;
            exploreWindow.finalBounds = newArea;
            exploreWindow.activated = true;
            // Runs on every update, so any ship the window selects is cleared again before the
            // next update.
            exploreWindow.selectedShip = -1;
        }
        
        public override string HandleInput(int x, int y, bool click, int scrolldif, bool doubleclick, bool leftMouseDown)
        {
            string returnString = base.HandleInput(x, y, click, scrolldif, doubleclick, leftMouseDown);

            // The window gets input after the base panel, whatever the cursor position, and only
            // the base result is returned.
            exploreWindow.HandleInput(true);
            
            return returnString;
        }

        public override void Draw(Color white, Color uiColour, float alpha)
        {
            Color whiteschar = new Color(white, alpha);
            Color uicol = new Color(uiColour, alpha);
            
            // The background is drawn into the stencil mask first, so the second batch and
            // everything drawn in it stays inside the panel area.
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilMaskDraw, SpriteSortMode.Immediate, SpriteBatchXNA.alphaTestEffect);
            SpriteBatchXNA.Draw(blankTechImage, new Rectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height), white);
            SpriteBatchXNA.End();

            SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Immediate);

            base.Draw(white, uiColour, alpha);

            exploreWindow.Draw(white, uiColour, false, alpha);
        }
    }
}
