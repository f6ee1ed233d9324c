/*
 * Mirrors the explore panel for a planet leader window. Each update fits the window to a rectangle
 * built from the panel bounds, marks it active and rebuilds its planet list, while input and
 * drawing pass through to it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Predestination
{
    public class PlanetLeaderPanel : Panel
    {
        ColouredUIElement header;
        Texture2D blankTechImage;
        BasicEffect basicEffect;
        PlanetLeaderWindow exploreWindow;

        public PlanetLeaderPanel(Rectangle area)
            : base(area)
        {
            Reset();

            basicEffect = new BasicEffect(Shared.Device);

            blankTechImage = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\Ship Design Panel Background.png");

            header = new ColouredUIElement("", "\\Technology\\header", "", 0, 0);

            exploreWindow = new PlanetLeaderWindow("", 0, 0, 0, 0);
        }

        public override void Update()
        {
            int offset = (int)(20 * Shared.uiScale);

            // Same geometry as the explore panel: x stays the same, width loses the scaled
            // 20-pixel margin, the top rises by the panel height plus the margin, and the height
            // is doubled plus two margins.
            Rectangle newArea = new Rectangle(bounds.X, bounds.Y - bounds.Height - offset, bounds.Width - offset, bounds.Height * 2 + offset * 2);

            exploreWindow.bounds = newArea;
            exploreWindow.originalBounds = newArea;
            exploreWindow.finalBounds = newArea;
            exploreWindow.activated = true;
            // The planet list is rebuilt on every update call, not only when the panel opens.
            exploreWindow.RefreshPlanetList();
        }

        public override string HandleInput(int x, int y, bool click, int scrolldif, bool doubleclick, bool leftMouseDown)
        {
            string returnString = base.HandleInput(x, y, click, scrolldif, doubleclick, leftMouseDown);

            // Called with true on every input pass, regardless of x and y.
            exploreWindow.HandleInput(true);

            return returnString;
        }

        public override void Draw(Color white, Color uiColour, float alpha)
        {
            Color whiteschar =new Color(white, alpha);
            Color uicol = new Color(uiColour, alpha);

            // The stencil mask pass runs first, then an alpha-blend batch that tests against it
            // for the base panel and the window.
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilMaskDraw, SpriteSortMode.Immediate, SpriteBatchXNA.alphaTestEffect);
            SpriteBatchXNA.Draw(blankTechImage, new Rectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height), white);
            SpriteBatchXNA.End();

            SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Immediate);

            base.Draw(white, uiColour, alpha);

            exploreWindow.Draw(white, uiColour, false, alpha);
        }
    }
}
