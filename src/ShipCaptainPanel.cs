/*
 * Shows a ShipCaptainWindow inside a panel. Each Update resizes the window from the panel's
 * bounds, marks it activated and refreshes its planet list. HandleInput runs the base panel's
 * input first, then passes input to the window. Draw first draws the background into a stencil
 * mask, then draws the base panel and the window under stencil alpha blending.
 */
using System;
using Microsoft.Xna.Framework ;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
namespace Predestination
{
    public class ShipCaptainPanel : Panel
    {
        ColouredUIElement header;
        Texture2D blankTechImage;
        BasicEffect basicEffect;
        ShipCaptainWindow exploreWindow;
        public ShipCaptainPanel( Rectangle area) : base(area)
        {
            Reset();

            basicEffect = new BasicEffect(Shared.Device);

            blankTechImage = Shared.Content.Load<Texture2D>("UIimages\\"+GameOptions.UIName+"\\Ship Design Panel Background.png");

            header= new ColouredUIElement("", @"\Technology\header", "", 0, 0);
            exploreWindow = new ShipCaptainWindow("", 0, 0, 0, 0); 
        }

        public override void Update()
        {
                        
            // The margin scales with the UI, and the cast truncates, so a uiScale of 1.5 gives 30.
            int margin = (int)(20 * Shared.uiScale);
            // The window starts Height+margin above the panel's top and is twice its height plus
            // two margins tall, so it ends one margin below the panel's bottom; for example,
            // bounds (100,500,400,300) with margin 20 give (100,180,380,640).
            Rectangle newBounds = new Rectangle(bounds.X,bounds.Y - bounds.Height - margin, bounds.Width - margin, bounds.Height*2 +margin*2);
            exploreWindow.bounds = newBounds;
            // All three bounds fields are set to the same rectangle on every Update.
            exploreWindow.originalBounds = newBounds; 
            exploreWindow.finalBounds = newBounds; 
            exploreWindow.activated = true; 

            exploreWindow.RefreshPlanetList();
         }

        public override string HandleInput(int x, int y, bool click, int scrolldif, bool doubleclick, bool leftMouseDown)
        {
            String temp = base.HandleInput(x,y,click,scrolldif,doubleclick,leftMouseDown);

            // The window's input runs after the base panel's, and only the base panel's result
            // string is returned.
            exploreWindow.HandleInput(true); 

            return temp ;
        }

        public override void Draw(Color white, Color uiColour, float alpha)
        {
            Color blank = new Color(white, alpha ); 
            Color blankUIColour = new Color(uiColour, alpha); 


            // The background texture is drawn in the stencil-mask state with the alpha-test
            // effect, and that batch ends before the next Begin.
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilMaskDraw, SpriteSortMode.Immediate, SpriteBatchXNA.alphaTestEffect);
            SpriteBatchXNA.Draw(blankTechImage, new Rectangle(bounds.X,bounds.Y, bounds.Width, bounds.Height), white);
            SpriteBatchXNA.End();

            // The base panel and the window are drawn after this Begin, under the stencil
            // alpha-blend state.
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Immediate);

            base.Draw (white, uiColour, alpha);
            exploreWindow.Draw(white, uiColour, false, alpha);

        }


    }
}
