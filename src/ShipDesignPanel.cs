/*
 * Shows a ShipDesignWindow inside a panel. Each Update resizes the window from the panel's bounds,
 * clears its selection and reloads the player's race's ship designs. HandleInput runs the base
 * panel's input first, then passes input to the window. Draw first draws the background into a
 * stencil mask, then draws the base panel and the window under stencil alpha blending.
 */
using System;
using Microsoft.Xna.Framework ;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
namespace Predestination
{
    public class ShipDesignPanel : Panel
    {
        ColouredUIElement header;
        Texture2D blankTechImage;
        BasicEffect basicEffect;
        public ShipDesignWindow designWindow;

        public ShipDesignPanel(Rectangle area) : base(area)
        {
            Reset();

            basicEffect = new BasicEffect(Shared.Device);

            blankTechImage = Shared.Content.Load<Texture2D>("UIimages\\"+GameOptions.UIName+"\\Ship Design Panel Background.png");

            header= new ColouredUIElement("", @"\Technology\header", "", 0, 0);
            designWindow = new ShipDesignWindow("", 0, 0, 0, 0); 
        }

        public override void Update()
        {
                        
            // The margin scales with the UI; the cast truncates, so a uiScale of 1.25 gives 25.
            int margin = (int)(20 * Shared.uiScale);
            // The window rises Height+margin above the panel and is 2*Height+2*margin tall; for
            // example, bounds (0,400,600,200) with margin 20 give (0,180,580,440).
            Rectangle newBounds = new Rectangle(bounds.X,bounds.Y - bounds.Height - margin, bounds.Width - margin, bounds.Height*2 +margin*2);
            designWindow.bounds = newBounds;
            designWindow.originalBounds = newBounds; 
            designWindow.finalBounds = newBounds; 
            designWindow.activated = true;

            // The selection is reset to -1 before the list is replaced, so every Update starts
            // with no ship selected.
            designWindow.SelectedShip = -1; 
            // The designs come from Level.races at index Level.myRace, so the list is reloaded on
            // every Update.
            designWindow.SetShipList(Level.races[Level.myRace].shipDesigns);
         }

        public override string HandleInput(int x, int y, bool click, int scrolldif, bool doubleclick, bool leftMouseDown)
        {
            String temp = base.HandleInput(x,y,click,scrolldif,doubleclick,leftMouseDown);

            // The window's input runs after the base panel's; the base panel's string is what the
            // caller gets.
            designWindow.HandleInput(true); 

            return temp ;
        }

        public override void Draw(Color white, Color uiColour, float alpha)
        {
            Color blank = new Color(white, alpha ); 
            Color blankUIColour = new Color(uiColour, alpha); 


            // The background is drawn under the stencil-mask state with alpha testing, and that
            // batch ends before the next Begin.
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilMaskDraw, SpriteSortMode.Immediate, SpriteBatchXNA.alphaTestEffect);
            SpriteBatchXNA.Draw(blankTechImage, new Rectangle(bounds.X,bounds.Y, bounds.Width, bounds.Height), white);
            SpriteBatchXNA.End();

            // The base panel and the design window are drawn after this Begin, under the stencil
            // alpha-blend state.
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Immediate);

            base.Draw (white, uiColour, alpha);
            designWindow.Draw(white, uiColour, false, alpha, false);

        }


    }
}
