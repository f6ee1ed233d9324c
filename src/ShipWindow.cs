/*
 * Shows one fleet's ships as a scrolling grid of buttons in a window that grows out of the fleet's
 * projected screen position and shrinks back to it on close. Activate rebuilds two per-ship flag
 * lists that run parallel to fleet.ships. Draw lays out the grid, clips it to a stencil mask and
 * records which ship the mouse is over. HandleInput uses that record on the next update to toggle
 * selection or open ship details. Whenever any ship is selected, the fleet becomes the galaxy
 * screen's moving fleet.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Predestination
{
    public class ShipWindow : Window
    {
        /// <summary>
        /// Only its whiteImage is used by this class: its scaled size sets the window's final
        /// bounds, and it is the sole image drawn in the stencil-only pass.
        /// </summary>
        public ColouredUIElement background;
        public ColouredUIElement selectAllButton;
        public ColouredUIElement closeButton;

        /// <summary>
        /// A single element is reused for every ship: Draw moves it to each grid cell before
        /// drawing it there, so after a frame its bounds hold the last visible ship's cell.
        /// </summary>
        ColouredUIElement shipButton;
        Texture2D imgBorder;
        Texture2D imgOverlay;
        Texture2D imgBackground;
        Rectangle shipButtonArea;

        public Fleet fleet;
        /// <summary>
        /// Indexed by ship position in fleet.ships and rebuilt by Activate to the same count, so
        /// Draw and HandleInput can index it with the same i as fleet.ships.
        /// </summary>
        public List<bool> selectedShips;
        /// <summary>
        /// True for each ship that may be listed; hidden entries are skipped in every layout pass
        /// without taking a grid cell.
        /// </summary>
        public List<bool> visibleShips;
        /// <summary>
        /// Grid column count; the row-wrap steps in Draw step back three cells, which lands on the
        /// first column only because a row holds four.
        /// </summary>
        int buttonsWide = 4;
        int shipButtonwidth;
        /// <summary>
        /// Set by Imprint and cleared by Activate; while set, Draw stops after the window frame and
        /// draws no header, buttons or grid.
        /// </summary>
        bool blank;
        
        /// <summary>
        /// Index into fleet.ships of the button under the mouse, or -1. Draw resets and fills it,
        /// and HandleInput reads it, so a click acts on the hover state found by the previous Draw.
        /// </summary>
        int shipOvered;
        public int starNumber;

        ColouredUIElement header;

        ColouredUIElement modulePanelMask;
        public Scrollbar scrollbar;
        
        public ShipWindow()
            : base("System", 0, 0, 0, 0)
        {
            shipOvered = -1;
            background = new ColouredUIElement("", @"Windows\System", "", 0, 0, 0, 0);
            
            fleet = new Fleet(0, 0, new List<Ship>());
            // The size comes from the background image scaled by uiScale, and the window is
            // vertically centred; X is set again below so the window sits 16 scaled pixels right
            // of the research menu.
            finalBounds.X = GameOptions.screenWidth - (int)(background.whiteImage.Width * Shared.uiScale);
            finalBounds.Y = (GameOptions.screenHeight / 2) - (int)((float)background.whiteImage.Height * Shared.uiScale) / 2;
            finalBounds.Width = (int)((float)background.whiteImage.Width * Shared.uiScale);
            finalBounds.Height = (int)((float)background.whiteImage.Height * Shared.uiScale);
            finalBounds.X = (int)((float)MainUI.researchMenu.bounds.Right + 16 * Shared.uiScale);

            modulePanelMask = new ColouredUIElement("", @"\ShipPanel Background", "", 0, 0);

            int middleBorder = (int)(10 * Shared.uiScale);
            // Horizontal midpoint of the space between the window's left edge and the screen's
            // right edge, pushed right by the middle border; used only to place the header before
            // the panel is rebuilt.
            int headerOffset = finalBounds.X + (GameOptions.screenWidth - finalBounds.X) / 2 + middleBorder;
            header = new ColouredUIElement("", @"shipPanelHeader", "", headerOffset, finalBounds.Y);
            int fillBorder = (int)(Shared.uiScale * 16);

            modulePanelMask.bounds = new Rectangle(
                headerOffset - header.bounds.Width / 2,
                finalBounds.Y + (int)(header.bounds.Height * 1.75f),
                header.bounds.Width - (fillBorder),
                finalBounds.Height - (int)(header.bounds.Height * 4));

            // Places the header so its bottom edge touches the top of the mask rectangle computed
            // just above.
            header.Move(modulePanelMask.bounds.X, modulePanelMask.bounds.Y - header.bounds.Height);

            // The scrollbar receives the mask element while its bounds still hold the header-based
            // layout; the mask bounds are replaced just after.
            scrollbar = new Scrollbar(modulePanelMask, 0, Scrollbar.ScrollbarType.LeftWithAngle);

            header.bounds = new Rectangle(
                finalBounds.X,
                finalBounds.Y,
                (int)(header.bounds.Width * 1),
                (int)(header.bounds.Height * 1));

            // Final panel layout: it starts under the header, extends to the right screen edge and
            // fills the window height left below the header, less one fill border.
            modulePanelMask.bounds = new Rectangle(
                finalBounds.X + middleBorder,
                header.bounds.Bottom,
                GameOptions.screenWidth - finalBounds.X - middleBorder,
                finalBounds.Height - header.bounds.Height - fillBorder);

            shipButtonArea = new Rectangle(
                modulePanelMask.bounds.X + fillBorder,
                modulePanelMask.bounds.Y + fillBorder,
                modulePanelMask.bounds.Width - fillBorder * 3,
                modulePanelMask.bounds.Height - middleBorder - fillBorder);

            shipButtonwidth = (int)((float)shipButtonArea.Width / (float)buttonsWide);

            int x3 = 0;
            // Narrows the button area by fillBorder when the rows needed, plus one, would be at
            // least as tall as the panel less two borders. The fleet is empty at this point, so
            // the check reduces to one button width against that height.
            if ((int)(System.Math.Ceiling((float)fleet.ships.Count / (float)buttonsWide) + 1) * shipButtonwidth >= modulePanelMask.bounds.Height - fillBorder * 2)
                x3 = fillBorder;
            
            shipButtonArea = new Rectangle(
               modulePanelMask.bounds.X + fillBorder,
                modulePanelMask.bounds.Y + fillBorder,
                modulePanelMask.bounds.Width - fillBorder * 3 - x3,
                modulePanelMask.bounds.Height - fillBorder);

            // With four columns, an area 400 pixels wide gives 100-pixel cells.
            shipButtonwidth = (int)((float)shipButtonArea.Width / (float)buttonsWide);

            selectAllButton = new ColouredUIElement("Menus\\Button", 0, 0);
            selectAllButton.Move(finalBounds.Left + (GameOptions.screenWidth - finalBounds.Left) / 2 - selectAllButton.bounds.Width, header.bounds.Bottom - middleBorder - selectAllButton.bounds.Height);
            selectAllButton.mouseoverOnActivated = true;
            selectAllButton.AddText(12, "Select All", new Color(0.7f, 0.7f, 0.7f, 1f), Color.White);
            // Both buttons sit on the same baseline just above the header's bottom; Close is 30
            // scaled pixels right of the midpoint, Select All ends at it.
            closeButton = new ColouredUIElement("Menus\\Button", finalBounds.Left + (GameOptions.screenWidth - finalBounds.Left) / 2 + (int)(30f * Shared.uiScale), header.bounds.Bottom - middleBorder - selectAllButton.bounds.Height);
            closeButton.AddText(12, "Close", new Color(0.7f, 0.7f, 0.7f, 1f), Color.White);

            shipButton = new ColouredUIElement("PlanetScreen\\Tiny Territory Icon", 0, 0);
            shipButton.mouseoverOnActivatedAndMouseover = true;
        }

        /// <summary>
        /// Opens the window for a fleet. Both flag lists are rebuilt from scratch, so they always
        /// match the fleet's current ship count, and all selection is cleared. An open tax window
        /// is closed first.
        /// </summary>
        public void Activate(Fleet selectedFleet)
        {
            blank = false;
            fleet = selectedFleet;
            activated = true;
            if (MainUI.taxWindow.activated)
                MainUI.taxWindow.Close();

            selectedShips = new List<bool>();
            visibleShips = new List<bool>();
            for (int i = 0; i < fleet.ships.Count; i++)
            {
                selectedShips.Add(false);
                bool visible = true;
                // Visibility filtering applies only to other races' fleets. Such a ship is hidden
                // if any passive effect of any of its modules is InvisibleOnMap, and the player's
                // own ships are always listed.
                if (fleet.owner != Level.myRace)
                {
                    for (int v = 0; v < fleet.ships[i].modules.Count; v++)
                    {
                        for (int y = 0; y < fleet.ships[i].modules[v].passiveEffect.Count; y++)
                        {
                            if (fleet.ships[i].modules[v].passiveEffect[y] == Module.PassiveEffect.InvisibleOnMap)
                            {
                                visible = false;
                            }
                        }
                    }
                }
                visibleShips.Add(visible);
            }
            // The scrollbar is rebuilt for the new ship list each time the window opens.
            scrollbar.BuildScrollbar(true, Scrollbar.ScrollbarType.NoChange);
            // Projects the fleet's world position to screen space. The zero-size rectangle at that
            // point is the start of the opening animation toward finalBounds, with 500 passed as
            // AnimateTo's duration argument.
            Vector3 vec = Shared.cameraGalaxy.Viewport.Project(selectedFleet.currentLoc, Shared.cameraGalaxy.projection, Shared.cameraGalaxy.viewMatrix, Matrix.Identity);
            bounds = new Rectangle((int)vec.X, (int)vec.Y, 0, 0);
            finalBounds.X = GameOptions.screenWidth - (int)(background.whiteImage.Width * Shared.uiScale);
            finalBounds.Y = (GameOptions.screenHeight / 2) - (int)((float)background.whiteImage.Height * Shared.uiScale) / 2;
            finalBounds.Width = (int)((float)background.whiteImage.Width * Shared.uiScale);
            finalBounds.Height = (int)((float)background.whiteImage.Height * Shared.uiScale);
            finalBounds.X = (int)((float)MainUI.researchMenu.bounds.Right + 16 * Shared.uiScale);
            activated = true;
            bounds = new Rectangle((int)vec.X, (int)vec.Y, 0, 0);
            AnimateTo(500, finalBounds);
            selectAllButton.activated = false;
            for (int i = 0; i < selectedShips.Count; i++)
                selectedShips[i] = false;
        }

        /// <summary>
        /// Reads the mouse once per update. It does nothing while the window is inactive or
        /// mid-animation, and it hands all input to the ship info window while that window is
        /// drawn.
        /// </summary>
        public void HandleInput()
        {
            if (!activated || animating)
                return;
            bool leftButtonPressed = MouseHandler.IsButtonPressed(MouseButton.LEFT);
            bool leftButtonHeld = MouseHandler.IsButtonHeld(MouseButton.LEFT);
            bool leftButtonReleased = MouseHandler.IsButtonReleased(MouseButton.LEFT);
            bool rightButtonPressed = MouseHandler.IsButtonPressed(MouseButton.RIGHT);
            bool rightButtonHeld = MouseHandler.IsButtonHeld(MouseButton.RIGHT);

            int x = MouseHandler.GetMouseX();
            int deltaX = MouseHandler.GetMouseXDelta();

            int y = MouseHandler.GetMouseY();
            int deltaY = MouseHandler.GetMouseYDelta();

            int deltaScroll = MouseHandler.GetMouseScrollDelta();

            // Any press or hold inside the window is flagged as menu interaction, even when the
            // info window then takes the input.
            if(bounds.Contains(x, y))
            {
                if (leftButtonPressed || leftButtonHeld || rightButtonPressed || rightButtonHeld)
                    Shared.interactedWithMenu = true;
            }

            if (Game1.galaxyScreen.shipInfoWindow.shouldDraw)
            {
                Game1.galaxyScreen.shipInfoWindow.HandleInput(leftButtonPressed, leftButtonReleased, rightButtonPressed, rightButtonHeld, leftButtonHeld, x, y, deltaX, deltaY, deltaScroll);
                return;
            }

            // Despite its name, this flag stays true only when no entry in selectedShips is set;
            // one selected ship makes the fleet the galaxy screen's moving fleet, and none clears
            // it.
            bool doesNotContainBounds = true;
            for (int i = 0; i < selectedShips.Count; i++)
            {
                if (selectedShips[i])
                    doesNotContainBounds = false;
            }
            
            if (!doesNotContainBounds)
                Game1.galaxyScreen.movingFleet = fleet;
            else
                Game1.galaxyScreen.movingFleet = null;

            selectAllButton.grayedOut = true;
            shipButton.grayedOut = true;
            // Selecting ships and opening ship details are allowed only for the player's own
            // fleets; for others Select All stays grayed out.
            if (fleet.owner == Level.myRace)
            {
                shipButton.grayedOut = true;
                selectAllButton.grayedOut = false;
                if (shipOvered >= 0)
                {
                    if (leftButtonPressed)
                    {
                        // After a toggle, Select All is shown active only if every ship is
                        // selected. With three ships, selecting the third while the other two are
                        // selected switches it on, and deselecting any one switches it off.
                        selectedShips[shipOvered] = !selectedShips[shipOvered];
                        bool isActive = true;
                        for (int i = 0; i < selectedShips.Count; i++)
                        {
                            if (!selectedShips[i])
                                isActive = false;
                        }
                        selectAllButton.activated = isActive;
                    }
                    else if (rightButtonPressed)
                    {
                        // Right click opens the hovered ship's details, passing this window's
                        // bounds.
                        Game1.galaxyScreen.shipInfoWindow.Open(fleet.ships[shipOvered], bounds, false);
                    }
                }
                if (selectAllButton.bounds.Contains(x, y) && leftButtonPressed)
                {
                    // Select All flips its own state and copies it to every entry, so it selects
                    // all or clears all regardless of the mix before the click.
                    selectAllButton.activated = !selectAllButton.activated;
                    for (int i = 0; i < selectedShips.Count; i++)
                        selectedShips[i] = selectAllButton.activated;
                }
            }
            else
            {
                selectAllButton.grayedOut = true;
            }

            // Close reacts to the left button being released over it, unlike the other controls,
            // which react to the press.
            if (leftButtonReleased)
                if (closeButton.bounds.Contains(x, y))
                    Close(GameOptions.timerWindowAnimationFrames);
        }

        /// <summary>
        /// Shrinks the window toward the fleet's current screen position, or toward its own centre
        /// when it has no fleet. It also closes an active ship info window and unloads ship models.
        /// </summary>
        public override void Close(int frames)
        {
            Vector3 vec = new Vector3(this.bounds.Center.X, this.bounds.Center.Y, 0);
            if (fleet != null)
            {
                vec = Shared.cameraGalaxy.Viewport.Project(fleet.currentLoc, Shared.cameraGalaxy.projection, Shared.cameraGalaxy.viewMatrix, Matrix.Identity);
            }
            Rectangle newRectangle = new Rectangle((int)vec.X, (int)vec.Y, 0, 0);
            AnimateTo(frames, newRectangle);
            closing = true;
            if (Game1.galaxyScreen.shipInfoWindow.isActive)
            {
                Game1.galaxyScreen.shipInfoWindow.Close(GameOptions.timerWindowAnimationFrames);
            }

            Shared.UnloadShipModels();

        }

        /// <summary>
        /// Same shrinking animation and model unload as Close, but an active info window is closed
        /// through its own CloseSilently.
        /// </summary>
        public override void CloseSilently(int frames)
        {
            Vector3 vec = new Vector3(this.bounds.Center.X, this.bounds.Center.Y, 0);
            if (fleet != null)
            {
                vec = Shared.cameraGalaxy.Viewport.Project(fleet.currentLoc, Shared.cameraGalaxy.projection, Shared.cameraGalaxy.viewMatrix, Matrix.Identity);
            }
            Rectangle newRectangle = new Rectangle((int)vec.X, (int)vec.Y, 0, 0);
            AnimateTo(frames, newRectangle);
            closing = true;
            if (Game1.galaxyScreen.shipInfoWindow.isActive)
            {
                Game1.galaxyScreen.shipInfoWindow.CloseSilently(GameOptions.timerWindowAnimationFrames);
            }

            Shared.UnloadShipModels();

        }

        /// <summary>
        /// The background is advanced before the base window so both animations move together each
        /// frame.
        /// </summary>
        public override void Animate()
        {
            background.Animate();
            base.Animate();
        }

        public override void MouseDown(int x,int y)
        {
            base.MouseDown(x, y);
        }

        public override int MouseUp()
        {
            return base.MouseUp();
        }

        /// <summary>
        /// With justStencillableParts set, only the background image is drawn into the current
        /// bounds and the method returns. Otherwise it opens its own sprite batch, draws the
        /// window, and ends that batch before returning.
        /// </summary>
        public void Draw(Color white, Color uiColour, bool justStencillableParts, float fadealpha)
        {
            if (justStencillableParts)
            {
                SpriteBatchXNA.Draw(background.whiteImage, bounds, white);
                return;
            }
            white = Color.White;
            Animate();
            if (fleet == null)
                return;
            
            if (activated)
            {
                SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend, SpriteSortMode.Immediate);
                if (justStencillableParts)
                {
                    base.Draw(white, uiColour);
                    SpriteBatchXNA.End();
                    return;
                }
                // The window fades with whichever is lower, its own transition or the caller's
                // fade, so it never shows brighter than either. With a transition of 0.4 and a
                // fade of 0.9, alpha is 0.4.
                float adjustedFadealpha = Math.Min(transition, fadealpha);
                Color newWhite = new Color(white.ToVector4() * new Vector4(1f, 1f, 1f, adjustedFadealpha));
                Color newWhiteInverse = new Color(white.ToVector4() * new Vector4(1f, 0.5f, 0.5f, adjustedFadealpha));

                Color newUIColour = new Color(uiColour.ToVector4() * new Vector4(1f, 1f, 1f, adjustedFadealpha));

                // Rebuilt every frame from finalBounds so the panel clip area follows the window's
                // resting position, 11 scaled pixels in from the left and 12 scaled pixels taller
                // than the mask's final height.
                modulePanelMask.bounds = new Rectangle(
                    finalBounds.X + (int)(Shared.uiScale * 11.0f),
                    header.bounds.Bottom,
                    modulePanelMask.finalBounds.Width,
                    modulePanelMask.finalBounds.Height + (int)(Shared.uiScale * 12));

                base.Draw(white, newUIColour);

                // Only the window frame is drawn while the info window is drawn, during animation,
                // or for an imprinted blank window.
                if (Game1.galaxyScreen.shipInfoWindow.shouldDraw)
                {
                    SpriteBatchXNA.End();
                    return;
                }
                else if (animating || blank)
                {
                    SpriteBatchXNA.End();
                    return;
                }


                header.Draw(newWhite, newUIColour);

                // For a fleet at rest, the title names the star whose index is fleet.startStar.
                string title = Level.races[this.fleet.owner].name + " Fleet";
                if (fleet.moving)
                {
                    title += " (in space)";
                }
                else
                {
                    title += " (at " + Level.galaxy.stars[fleet.startStar].name + ")";
                }
                Shared.DrawText(14, false, title, new Vector2(modulePanelMask.bounds.Center.X, header.bounds.Y + Shared.uiScale * 30), newWhite, Shared.CentreAxis.bothAxes, true);

                closeButton.Draw(newWhite, uiColour, adjustedFadealpha, 0);
                selectAllButton.Draw(newWhite, uiColour, adjustedFadealpha, 0);


                // From here on, drawing goes through the stencil written by DrawPanelMask, so
                // ships scrolled outside the panel are clipped.
                DrawPanelMask();

                Color buttonWhite = new Color((new Vector4(0.7f, 0.7f, 0.7f, 0.7f)));

                int borders = (int)(16 * Shared.uiScale);
                int offsetx = modulePanelMask.bounds.X + borders * 2;
                // The grid origin moves up by the scroll offset; rows above the panel are still
                // laid out but hidden by the stencil.
                int offsety = modulePanelMask.bounds.Top + borders - scrollbar.moduleListScrollOffset;

                int resetOffsetx = offsetx;
                int resetOffsety = offsety;

                // One cell step is the button size plus a border. A 64-pixel button with a
                // 16-pixel border gives an 80-pixel step in each direction.
                int toShipx = shipButton.bounds.Width + borders;
                int toShipy = shipButton.bounds.Height + borders;


                // Hover is recomputed from scratch each frame; when several buttons contain the
                // mouse, the last one drawn wins.
                shipOvered = -1;
                shipButton.grayedOut = true;
                // The buttons are shown grayed for fleets of other races.
                if (fleet.owner == Level.myRace)
                    shipButton.grayedOut = false;
                ColouredUIElement.ResetScrollbar();
                int drawn = 0;
                SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Immediate);
                for (int i = 0; i < fleet.ships.Count; i++)
                {
                    if (visibleShips[i])
                    {
                        shipButton.mouseoverOnActivatedAndMouseover = true;
                        shipButton.Move(offsetx, offsety);
                        Color modC = buttonWhite;
                        if (selectedShips[i])
                            modC = white;
                        shipButton.Draw(modC, modC);
                        if (shipButton.Contains(MouseHandler.x, MouseHandler.y))
                            shipOvered = i;
                        // The row ends when the drawn count lands in the last column. Examples:
                        // with four per row, the 4th, 8th and 12th drawn buttons wrap. The count
                        // uses how many ships were drawn, not the ship index.
                        if (drawn++ % buttonsWide == buttonsWide - 1)
                        {
                            // Three steps back undoes the three rightward moves made within the
                            // row, returning to the first column; the next row starts one step
                            // lower.
                            offsetx -= toShipx * 3;
                            offsety += toShipy;
                        }
                        else
                            offsetx += toShipx;

                    }
                }
                SpriteBatchXNA.End();
                SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Immediate);
                // Set before the ship models are drawn in the next pass.
                Shared.lensFlarelightpos = new Vector3(-3, 0, 0);
                drawn = 0;
                // The model and name passes repeat the button pass's layout from the same origin
                // and counter, so the three loops must advance identically or models and names
                // drift out of their buttons.
                offsetx = resetOffsetx;
                offsety = resetOffsety;
                for (int i = 0; i < fleet.ships.Count; i++)
                {
                    if (visibleShips[i])
                    {
                        // Each model is centred in its button cell. The vector argument varies
                        // over time with Shared.bounce, ranging from 30 up to 90 in its first
                        // component as bounce goes from 0 to 1.
                        fleet.ships[i].Draw2D(Shared.cameraGalaxy, new Vector2(offsetx + shipButton.bounds.Width / 2, offsety + shipButton.bounds.Height / 2),
                            new Vector3(30f + 60f * Shared.bounce, 0, 0),
                            0.02f, adjustedFadealpha, i);

                        if (drawn++ % buttonsWide == buttonsWide - 1)
                        {
                            offsetx -= toShipx * 3;
                            offsety += toShipy;
                        }
                        else
                            offsetx += toShipx;

                    }
                }

                drawn = 0;
                SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Immediate);
                offsetx = resetOffsetx;
                offsety = resetOffsety;
                for (int i = 0; i < fleet.ships.Count; i++)
                {
                    if (visibleShips[i])
                    {
                        string shipText = fleet.ships[i].GetName();
                        
                        // Names go into the lower half of each button, full width, centred on both
                        // axes.
                        Rectangle shipButton2 = new Rectangle(offsetx, offsety + shipButton.bounds.Height / 2, shipButton.bounds.Width, shipButton.bounds.Height / 2);
                        // Selected ships get a full-white name, the rest the same translucent gray
                        // as their buttons.
                        if (selectedShips[i])
                        {
                            Shared.DrawTextInBox(10, true, shipText, shipButton2, white, Shared.CentreAxis.bothAxes, true);
                        }
                        else
                            Shared.DrawTextInBox(10, true, shipText, shipButton2, buttonWhite, Shared.CentreAxis.bothAxes, true);

                        if (drawn++ % buttonsWide == buttonsWide - 1)
                        {
                            offsetx -= toShipx * 3;
                            offsety += toShipy;
                        }
                        else
                            offsetx += toShipx;

                    }
                }

                scrollbar.Draw(newWhite);

                SpriteBatchXNA.End();

            }
        }

        /// <summary>
        /// Ends the caller's open batch and clears the stencil to 0. It then writes the panel mask
        /// image into the stencil with alpha testing and leaves a batch open that draws only where
        /// that mask was written, so a batch must be open before calling it.
        /// </summary>
        private void DrawPanelMask()
        {
            SpriteBatchXNA.End();

            Shared.Device.Clear(ClearOptions.Stencil, Color.Black, 0, 0);
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilMaskDraw, SpriteSortMode.Immediate, SpriteBatchXNA.alphaTestEffect);
            SpriteBatchXNA.Draw(modulePanelMask.whiteImage, modulePanelMask.bounds, Color.White);
            SpriteBatchXNA.End();
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Immediate);
        }

        /// <summary>
        /// Copies another window's geometry and fleet and marks this one blank, so it draws as an
        /// empty frame in the same place. Draw returns before reading the selection lists, which
        /// are not copied.
        /// </summary>
        internal void Imprint(ShipWindow shipWindow)
        {
            bounds = shipWindow.bounds;
            finalBounds = shipWindow.finalBounds;
            originalBounds = shipWindow.originalBounds;
            fleet = shipWindow.fleet;
            blank = true;
        }

        /// <summary>
        /// Hides the window at once with no closing animation: activated, animating and closing
        /// flags are cleared and both this window and its background are set to 0 percentage of
        /// initial. Ship models are still unloaded, as in Close.
        /// </summary>
        internal void CloseInstantly()
        {
            background.animating = false;
            background.activated = false;
            background.percentageOfInitial = 0;
            percentageOfInitial = 0;
            activated = false;
            animating = false;
            closing = false;
            Shared.UnloadShipModels();
        }
    }

}
