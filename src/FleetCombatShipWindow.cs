/*
 * Shows the fleet-combat ships in initiative order as a vertical, scrollable list of buttons
 * inside a panel whose top starts at the bottom edge of the screen. Selecting a button opens a
 * drop-down under it listing that ship's speed, weapons and modules, next to a stat window. The
 * constructor reads scrollbar offsets from the UI details file and creates the panel pieces.
 * Activate or Update must run before YOverride, HandleInput or Draw, because only Update creates
 * the button list. HandleInput runs once per frame: it advances animations, scrolls the list, and
 * turns clicks into ActivateDropDown calls. Draw clips the list to the panel mask through the
 * stencil buffer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Predestination
{
    public class FleetCombatShipWindow
    {
        /// <summary>
        /// Drop-down area that opens under the selected button; its finalBounds height also sets
        /// the stat window's ship scale and the drop-down text box size.
        /// </summary>
        ColouredUIElement dropdownmask;
        /// <summary>
        /// Copy of the previous drop-down's rectangles, animated separately when the selection
        /// moves from one button to another.
        /// </summary>
        ColouredUIElement dropdownmask2;

        ColouredUIElement scrollup;
        ColouredUIElement scrolldown;
        ColouredUIElement scrollbar;
        ColouredUIElement scrollnotch;
        /// <summary>
        /// Pixels the list is scrolled down, kept between 0 and moduleWindowScrollDownMax by
        /// HandleInput.
        /// </summary>
        int moduleListScrollOffset = 0;
        int moduleWindowScrollDownMax;
        /// <summary>
        /// One button height; each mouse-wheel step scrolls the list by this amount.
        /// </summary>
        int moduleListScrollIncrement;

        /// <summary>
        /// Parsed from the UI details file, negated, then reduced by the up-arrow width, so the
        /// scrollbar sits that far left of the panel's right edge.
        /// </summary>
        int scrollbarHardOffsetX;
        int scrollbarHardOffsetY;
        /// <summary>
        /// Visible length divided by total content height; turns list offsets into notch movement
        /// and notch drags back into list offsets.
        /// </summary>
        float moduleListScrollFactorForNotch;
        /// <summary>
        /// True while the notch is held with the mouse, and for the single HandleInput call in
        /// which a wheel step over the panel is handled.
        /// </summary>
        bool scrollingpanel = false;
        /// <summary>
        /// Computed once per instance from the configured start height, the UI scale and a further
        /// factor of 1.2.
        /// </summary>
        public int startHeight = (int)(GameOptions.fleetCombatShipWindowStartHeight * Shared.uiScale*1.2f);


        /// <summary>
        /// Index into weaponButtons of the selected button; -99 means no button is selected.
        /// </summary>
        int activatedWeaponButton = -99;

        ColouredUIElement modulePanel;
        ColouredUIElement modulePanelMask;
        /// <summary>
        /// One button per listed ship, in initiative order; each button's tag holds its Ship.
        /// </summary>
        List<ColouredUIElement> weaponButtons;

        FleetCombatStatWindow statWindow;

        List<Ship> ships;
        /// <summary>
        /// Holds indices into ships. Button indices differ from positions in this list, because
        /// Update skips some ships.
        /// </summary>
        List<int> shipInitiativeOrder;

        /// <summary>
        /// Scroll offset that eased scrolling moves toward; HandleInput clamps it into the scroll
        /// range.
        /// </summary>
        int animateToScroll;
        bool animateScrolling = false;

        /// <summary>
        /// The two lists are kept as shared references, not copied, so Update sees later changes to
        /// them when it rebuilds the buttons.
        /// </summary>
        public void Activate(ref List<Ship> shipsList, ref List<int> shipInitiatives)
        {
            ships = shipsList;
            shipInitiativeOrder = shipInitiatives;
            // Rebuilds the buttons and the scrollbar from the newly stored lists.
            Update(0);

            BuildScrollbar();

            // The buttons are shifted by the gap between the panel top and the screen height, the
            // same shift the constructor gave the panel.
            int yoffset = GameOptions.screenHeight - modulePanel.bounds.Y;

            for (int i = 0; i < weaponButtons.Count; i++)
            {
                weaponButtons[i].MoveBy(0, yoffset);
            }

            //activate individual weapon button
            int activation = -1;
            // When several buttons match, the last match wins, but the value is used only to test
            // whether any button holds ships[0].
            for (int i = 0; i < weaponButtons.Count; i++)
            {
                if ((Ship)weaponButtons[i].tag == ships[0])
                { activation = i; }
            }

            if (activation != -1)
            {
                // When some button holds the first ship, the stat window opens for the ship on the
                // first button, with ship number 0.
                statWindow.OpenOrUpdate((Ship)weaponButtons[0].tag,0);
                
            }
        }

        public FleetCombatShipWindow(int topLeftX, int topLeftY, ref List<Ship> shipsList, ref List<int> shipInitiatives)
        {
            ships = new List<Ship>();
            shipInitiativeOrder = new List<int>();
            string uiDetailsTextFile = "Content/UIimages/" + GameOptions.UIName + "/UIDetails.txt";
            // The file is split on commas only, so fields 2 and 3 must be plain integers; it
            // throws if it has fewer than four fields. A field that fails to parse leaves that
            // offset at 0.
            string wholetext = File.ReadAllText(uiDetailsTextFile);
            string[] removechars = wholetext.Split(new Char[] { ',' });

            int.TryParse(removechars[2], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out scrollbarHardOffsetX);
            scrollbarHardOffsetX = -scrollbarHardOffsetX;
            int.TryParse(removechars[3], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out scrollbarHardOffsetY);

            string folderpath = "\\FleetCombat\\";

            modulePanel = new ColouredUIElement(folderpath + "modulepanel", topLeftX, topLeftY);
            modulePanelMask = new ColouredUIElement("", folderpath + "modulepanelmask", "", topLeftX, topLeftY);

            dropdownmask = new ColouredUIElement("", "FleetCombat\\dropdownmaskShipWindow", "", 0, 0, 0, 0);
            dropdownmask2 = new ColouredUIElement("", "FleetCombat\\dropdownmaskShipWindow", "", 0, 0, 0, 0);

            // Scroll arrows are forced to 14 by 14 in all three rectangles. BuildScrollbar later
            // replaces only their positions, keeping these sizes.
            scrollup = new ColouredUIElement("FleetCombat\\scrollup", modulePanel.bounds.Right, modulePanel.bounds.Top);
            scrollup.bounds.Width = 14;
            scrollup.bounds.Height = 14;
            scrollup.finalBounds.Width = 14;
            scrollup.finalBounds.Height = 14;
            scrollup.originalBounds.Width = 14;
            scrollup.originalBounds.Height = 14;

            scrolldown = new ColouredUIElement("FleetCombat\\scrolldown", modulePanel.bounds.Right, modulePanel.bounds.Bottom, scrollup.bounds.Width, scrollup.bounds.Height);
            scrollbar = new ColouredUIElement("FleetCombat\\scrollbar", modulePanel.bounds.Right, modulePanel.bounds.Top, scrollup.bounds.Width, modulePanel.bounds.Height);
            scrollnotch = new ColouredUIElement("FleetCombat\\scrollnotch", modulePanel.bounds.Right, modulePanel.bounds.Top + scrollup.bounds.Height, scrollup.bounds.Width, modulePanel.bounds.Height - scrollup.bounds.Height - scrolldown.bounds.Height);

            // Moves the scrollbar left by its own width, so it sits inside the panel's right edge,
            // not on it.
            scrollbarHardOffsetX -= scrollup.bounds.Width;

            // Moves the panel and its masks down until the panel top is at the screen height. With
            // a panel top of 100 on a 1080-pixel screen, everything moves down 980 pixels.
            int yoffset = GameOptions.screenHeight - modulePanel.bounds.Y;

            modulePanel.MoveBy(0, yoffset);

            modulePanelMask.MoveBy(0, yoffset);

            dropdownmask.MoveBy(0, yoffset);
            dropdownmask2.MoveBy(0, yoffset);

            moduleWindowScrollDownMax += yoffset;

            statWindow = new FleetCombatStatWindow();

            // 240 is the divisor here and in ActivateDropDown; Draw uses 120.
            statWindow.shipScale = dropdownmask.finalBounds.Height / 240f;
        }

        /// <summary>
        /// Moves the panel so its top sits at the given y. It needs weaponButtons, so Update or
        /// Activate must have run first.
        /// </summary>
        public void YOverride(int ydifp)
        {
            int ydif = ydifp - modulePanel.bounds.Y;
            modulePanel.MoveBy(0, ydif);
            modulePanelMask.MoveBy(0, ydif);
            dropdownmask.MoveBy(0, ydif);
            dropdownmask2.MoveBy(0, ydif);

            // BuildScrollbar, called next, recomputes moduleWindowScrollDownMax from the new panel
            // position.
            moduleWindowScrollDownMax += ydif;
            BuildScrollbar();
            for (int i = 0; i < weaponButtons.Count; i++)
            {
                weaponButtons[i].MoveBy(0, ydif);
            }
        }

        /// <summary>
        /// Any scroll is dropped, so the new buttons start at the panel's unscrolled position.
        /// </summary>
        public void Update(int currentShipTurn)
        {
            moduleListScrollOffset = 0;
            weaponButtons = new List<ColouredUIElement>();
            string folderpath = "\\FleetCombat\\";

            
            int yo = 0;
            for (int i = 0; i < shipInitiativeOrder.Count; i++)
            {
                // Only living ships are listed; missiles, mines and drones are left out.
                if (ships[shipInitiativeOrder[i]].state == Ship.ShipState.Alive && !ships[shipInitiativeOrder[i]].missile && !ships[shipInitiativeOrder[i]].mine && !ships[shipInitiativeOrder[i]].drone)
                {
                    // Ships in the rift's emerging fleet stay off the list until the rift is open.
                    if (FleetCombat.instance.rift != null && FleetCombat.instance.rift.fleetEmerge.Contains(ships[shipInitiativeOrder[i]]) && !FleetCombat.instance.rift.open)
                    {
                        continue;
                    }
                    string p = folderpath + "";
                    // Friendly and enemy ships get different button images, chosen by comparing
                    // the owner with the player's race.
                    bool friendlyShip = ships[shipInitiativeOrder[i]].owner == Level.myRace;
                    if (friendlyShip)
                    {
                        p += "friendlyship";
                    }
                    else
                    {
                        p += "enemyship";
                    }
                    // Buttons are right-aligned 40 pixels inside the panel's right edge, with the
                    // first one 40 pixels below the panel top and the rest stacked by button
                    // height.
                    ColouredUIElement weaponButton = new ColouredUIElement(p, modulePanel.bounds.Right - 40, modulePanel.bounds.Top + 40 + yo);
                    weaponButton.MoveBy(-weaponButton.bounds.Width, 0);
                    // finalBounds sits one scaled drop-down height below bounds; it is the
                    // position a button is animated toward when a drop-down opens above it.
                    weaponButton.finalBounds.Offset(0, (int)(dropdownmask.whiteImage.Height * Shared.uiScale));
                    weaponButton.forceableMouseOver = true;
                    weaponButton.framesCalc = 10;
                    weaponButton.tag = ships[shipInitiativeOrder[i]];
                    weaponButtons.Add(weaponButton);
                    yo += weaponButton.bounds.Height;
                }
            }

            // Any earlier selection points into the old button list, so it is cleared.
            activatedWeaponButton = -99;

            BuildScrollbar();
        }

        /// <summary>
        /// Lays out the arrows, track and notch, and recomputes the scroll range and the notch
        /// factor from the current panel position and button count.
        /// </summary>
        void BuildScrollbar()
        {
            int arrowoffsetfromsideX = scrollbarHardOffsetX;
            int arrowoffsetfromsideY = scrollbarHardOffsetY;
            scrollup.bounds = new Rectangle(modulePanel.bounds.Right + arrowoffsetfromsideX, modulePanel.bounds.Top + arrowoffsetfromsideY, scrollup.bounds.Width, scrollup.bounds.Height);
            // Runs from below the up arrow to the bottom of the screen, so the down arrow's top
            // lands at the screen height minus the up-arrow height.
            int scrollbarLength = GameOptions.screenHeight - (modulePanel.bounds.Top + arrowoffsetfromsideY + scrollup.bounds.Height);
            scrolldown.bounds = new Rectangle(modulePanel.bounds.Right + arrowoffsetfromsideX, modulePanel.bounds.Top + scrollbarLength + arrowoffsetfromsideY, scrolldown.bounds.Width, scrolldown.bounds.Height);
            scrollbar.bounds = new Rectangle(modulePanel.bounds.Right + arrowoffsetfromsideX, modulePanel.bounds.Top + scrollup.bounds.Height + arrowoffsetfromsideY, scrollup.bounds.Width, scrollbarLength - scrolldown.bounds.Height);
            int totalHeight = 0;
            if (weaponButtons.Count > 0)
                totalHeight = (weaponButtons.Count + 1) * weaponButtons[0].bounds.Height + (int)(dropdownmask.whiteImage.Height*Shared.uiScale);
            int notchHeight = scrollbarLength - scrollup.bounds.Height;

            // Works out as scrollbarLength / totalHeight. With 12 buttons 60 high, a 200-pixel
            // mask and a 600-pixel track: total = 13*60+200 = 980 and the ratio is about 0.612.
            // With no buttons the float division by zero makes it infinite or NaN, which hides the
            // scrollbar below.
            float visibleRatioOfHeight = 1.0f - ((float)(totalHeight - scrollbarLength) / totalHeight);// ratio
            if (totalHeight > scrollbarLength)
            {
                // The notch shrinks to the visible share of the track: 586 * 0.612 gives 358.
                notchHeight = (int)(notchHeight * visibleRatioOfHeight);
            }

            // The notch never gets shorter than its scaled image.
            if (notchHeight < (int)(scrollnotch.whiteImage.Height*Shared.uiScale))
                notchHeight = (int)(scrollnotch.whiteImage.Height*Shared.uiScale);

            scrollnotch.bounds = new Rectangle(modulePanel.bounds.Right + arrowoffsetfromsideX, modulePanel.bounds.Top + arrowoffsetfromsideY + scrollup.bounds.Height, scrollup.bounds.Width, notchHeight);
            scrollnotch.originalBounds = new Rectangle(modulePanel.bounds.Right + arrowoffsetfromsideX, modulePanel.bounds.Top + arrowoffsetfromsideY + scrollup.bounds.Height, scrollup.bounds.Width, notchHeight);
            // Continuing the example: 980 - 600 - 14 / 0.612 = 357.1, truncated to 357. With no
            // buttons the value is negative, which turns off wheel and drag scrolling in
            // HandleInput.
            moduleWindowScrollDownMax = (int)(totalHeight - scrollbarLength - scrollup.bounds.Height / visibleRatioOfHeight);

            if (weaponButtons.Count > 0)
                moduleListScrollIncrement = weaponButtons[0].bounds.Height;
            moduleListScrollFactorForNotch = visibleRatioOfHeight;
            // The scrollbar shows only when the content is taller than the track.
            if (visibleRatioOfHeight < 1)
            {
                scrollup.visible = true;
                scrolldown.visible = true;
                scrollnotch.visible = true;
                scrollbar.visible = true;
            }
            else
            {
                scrollup.visible = false;
                scrolldown.visible = false;
                scrollnotch.visible = false;
                scrollbar.visible = false;
            }
        }

        public int HandleInput(bool click, bool clickRelease, bool rightclick, bool rightmousedown, bool leftmousedown, int x, int y, int xdif, int ydif, int scrolldif, int currentShipTurn)
        {
            // The stat window gets the same input first, whatever this panel does with it.
            statWindow.HandleInput(click, clickRelease, rightclick, rightmousedown, leftmousedown, x, y, xdif, ydif, scrolldif);

            // Animations advance one step per HandleInput call, so this must run every frame for
            // drop-downs and buttons to finish moving.
            if (dropdownmask.animating)
                dropdownmask.Animate();
            if (dropdownmask2.animating)
                dropdownmask2.Animate();

            for (int i = 0; i < weaponButtons.Count; i++)
            {
                if (weaponButtons[i].animating)
                    weaponButtons[i].Animate();
            }

            for (int i = 0; i < weaponButtons.Count; i++)
            {
                weaponButtons[i].forceMouseOver = false;
            }

            for (int i = 0; i < weaponButtons.Count; i++)
            {
                // Hover uses MouseHandler's position rather than the x and y passed in; the
                // selected button stays highlighted.
                if (weaponButtons[i].Contains(MouseHandler.x, MouseHandler.y) || activatedWeaponButton == i)
                    weaponButtons[i].forceMouseOver = true;
            }

            // Pressing on the notch starts a drag that lasts until the mouse is released.
            if (click && scrollnotch.bounds.Contains(x, y))
            {
                scrollingpanel = true;
            }
            if (scrollingpanel && clickRelease)
            {
                scrollingpanel = false;
            }

            bool scrollingDisselected = false;
            // A wheel step over the panel turns on scrolling for this call only;
            // scrollingDisselected clears it again afterwards.
            if (modulePanel.bounds.Contains(x, y) && scrolldif != 0)
            {
                scrollingpanel = true;
                scrollingDisselected = true;
            }

            int yoffset = 0;
            // Eased scrolling takes priority over wheel, drag and button clicks, which are ignored
            // until it ends.
            if (animateScrolling)
            {
                int mum = 0;
                if (animateToScroll < 0)
                {
                    animateToScroll = 0;
                }
                if (animateToScroll > moduleWindowScrollDownMax)
                {
                    animateToScroll = moduleWindowScrollDownMax;
                }
                {
                    if (animateToScroll != moduleListScrollOffset)
                    {
                        // Each step moves a tenth of the remaining distance plus one pixel. From
                        // offset 0 toward 200: mum = -200, yoffset = -21, and the offset becomes
                        // 21.
                        mum = moduleListScrollOffset - animateToScroll;
                        if (mum > 0)
                            yoffset = mum / 10 + 1;
                        else
                            yoffset = mum / 10 - 1;
                    }
                }
                // mum is measured before the step, so a gap of one pixel is closed by this final
                // step and the animation then stops.
                if (mum == 0 || mum == 1 || mum == -1)
                    animateScrolling = false;
            }
            else if (scrollingpanel)
            {
                if (scrolldif != 0 && moduleWindowScrollDownMax > 0)
                {
                    if (scrolldif < 0)
                        yoffset -= moduleListScrollIncrement;
                    else if (scrolldif > 0)
                        yoffset += moduleListScrollIncrement;
                }
                else if (scrollingpanel && ydif != 0 && moduleWindowScrollDownMax > 0)
                {
                    // Converts notch movement back into list movement by dividing by the visible
                    // ratio: dragging 10 pixels with a ratio of 0.612 scrolls the list 16 pixels.
                    yoffset -= (int)(ydif / moduleListScrollFactorForNotch);
                }
            }
            else if (modulePanel.bounds.Contains(x, y))
            {
                // Button clicks are handled only when the panel is neither scrolling nor easing.
                for (int i = 0; i < weaponButtons.Count; i++)
                {
                    if (weaponButtons[i].bounds.Contains(x, y) && click)
                    {
                        ActivateDropDownByImageNumber(i);
                    }
                }

            }

            if (scrollingDisselected)
                scrollingpanel = false;

            if (yoffset != 0)
            {
                // A negative yoffset raises the offset, so scrolling down moves the content up.
                moduleListScrollOffset -= yoffset;
                if (moduleListScrollOffset > moduleWindowScrollDownMax)
                {
                    // When clamped, yoffset shrinks to the distance actually scrolled. From offset
                    // 350 with max 357, a step of -21 becomes -7, so the content moves only 7
                    // pixels.
                    yoffset -= moduleWindowScrollDownMax - moduleListScrollOffset;
                    moduleListScrollOffset = moduleWindowScrollDownMax;
                }
                if (moduleListScrollOffset < 0)
                {
                    // Clamps at 0 the same way: from offset 10, a step of 21 becomes 10.
                    yoffset += moduleListScrollOffset;
                    moduleListScrollOffset = 0;
                }
                // The notch follows the offset scaled by the visible ratio, measured from its
                // unscrolled position.
                scrollnotch.bounds = new Rectangle(scrollnotch.bounds.X, scrollnotch.originalBounds.Y + (int)(moduleListScrollOffset * moduleListScrollFactorForNotch), scrollnotch.bounds.Width, scrollnotch.bounds.Height);
                for (int i = 0; i < weaponButtons.Count; i++)
                {
                    weaponButtons[i].MoveBy(0, yoffset);
                }
                // The stat window and both drop-down masks move with the buttons so they stay
                // attached to their rows.
                statWindow.MoveBy(0, yoffset);

                dropdownmask.MoveBy(0, yoffset);
                dropdownmask2.MoveBy(0, yoffset);
            }
            // Returns 1 when the pointer is over the panel and 0 otherwise, so the caller can tell
            // whether this panel lies under the pointer.
            if (modulePanel.bounds.Contains(x, y))
                return 1;
            return 0;
        }

        /// <summary>
        /// Converts a button index into an initiative-order index by matching the button's ship,
        /// since skipped ships make the two differ. An index with no match does nothing.
        /// </summary>
        public void ActivateDropDownByImageNumber(int imagenumber)
        {
            int activation = -1;
            for (int i = 0; i < shipInitiativeOrder.Count; i++)
            {
                if ((Ship)weaponButtons[imagenumber].tag == ships[shipInitiativeOrder[i]])
                { activation = i; }
            }

            if (activation != -1)
            {
                ActivateDropDown(activation);
            }

        }

        public void ActivateDropDown(int shipnumber)
        {
            // During deployment, choosing a ship also makes it the current turn and the active
            // ship.
            if (FleetCombat.instance.deploymentPhase)
            {
                FleetCombat.instance.currentShipTurn = shipInitiativeOrder[shipnumber];
                FleetCombat.instance.activeShip = FleetCombat.instance.ships[FleetCombat.instance.currentShipTurn];
            }

            int imageactivation = -1;
            for (int i = 0; i < weaponButtons.Count; i++)
            {
                if ((Ship)weaponButtons[i].tag == ships[shipInitiativeOrder[shipnumber]])
                { imageactivation = i; }
            }

            // Ships without a button, such as dead ones or ships still behind a closed rift, are
            // ignored.
            if (imageactivation == -1)
                return;

            statWindow.OpenOrUpdate((Ship)weaponButtons[imageactivation].tag, shipnumber);
            
                // imageactivation is a valid index here, so wasActive ends up true only when this
                // button is already the selected one, and selected is then false.
                bool wasActive = imageactivation >= weaponButtons.Count;
                int actualImageactivation = imageactivation;
                if (wasActive)
                    actualImageactivation -= weaponButtons.Count;
                wasActive = !wasActive && actualImageactivation == activatedWeaponButton;
                bool selected = !wasActive && !(imageactivation >= weaponButtons.Count);
                int oldactivatedButton = activatedWeaponButton;

                if (selected)
                {
                    activatedWeaponButton = actualImageactivation;
                }
                if (selected)
                {
                    // With an earlier selection, dropdownmask2 takes over the open mask's
                    // rectangles, with a zero-height originalBounds, and animates as a separate
                    // fading element.
                    if (oldactivatedButton != -99)
                    {
                        //other window still activated
                        //for dropdownmask2
                        dropdownmask2.finalBounds = new Rectangle(dropdownmask.finalBounds.Left, dropdownmask.finalBounds.Top, dropdownmask.finalBounds.Width, dropdownmask.finalBounds.Height);
                        dropdownmask2.originalBounds = new Rectangle(dropdownmask.finalBounds.Left, dropdownmask.finalBounds.Top, dropdownmask.originalBounds.Width, 0);
                        dropdownmask2.bounds = new Rectangle(dropdownmask.bounds.Left, dropdownmask.bounds.Top, dropdownmask.bounds.Width, dropdownmask.bounds.Height);

                        // When the new selection is at or above the old one, its originalBounds
                        // moves down by one button height.
                        if (oldactivatedButton >= actualImageactivation)
                        {
                            dropdownmask2.originalBounds.Y += weaponButtons[activatedWeaponButton].bounds.Height;
                        }

                        dropdownmask2.activated = true;
                        dropdownmask2.fadein = true;
                        dropdownmask2.framesCalc = 10;
                        dropdownmask2.StartAnimating();
                    }

                    int maskwidth = (int)(dropdownmask.whiteImage.Width * Shared.uiScale);
                    int maskheight = (int)(dropdownmask.whiteImage.Height * Shared.uiScale);
                    //now for dropdownmask
                    dropdownmask.originalBounds = new Rectangle(weaponButtons[activatedWeaponButton].bounds.Left, weaponButtons[activatedWeaponButton].bounds.Bottom, maskwidth, 0);
                    dropdownmask.finalBounds = new Rectangle(weaponButtons[activatedWeaponButton].bounds.Left, weaponButtons[activatedWeaponButton].bounds.Bottom, maskwidth, maskheight);
                    dropdownmask.bounds = new Rectangle(weaponButtons[activatedWeaponButton].bounds.Left, weaponButtons[activatedWeaponButton].bounds.Bottom, maskwidth, 0);
                    // When the previous selection sits above the new one, the mask's final top is
                    // raised by its own height.
                    if (oldactivatedButton != -99 && oldactivatedButton < activatedWeaponButton)
                    {
                        dropdownmask.finalBounds.Y -= dropdownmask.finalBounds.Height;
                    }

                    dropdownmask.activated = false;
                    dropdownmask.framesCalc = 10;
                    dropdownmask.StartAnimating();

                    statWindow.MoveTo(80, dropdownmask.finalBounds.Center.Y);
                    statWindow.shipScale = dropdownmask.finalBounds.Height / 240f;
                    // Eases the list so the selected button ends up about one row below the top.
                    // With 60-pixel buttons, selecting index 5 scrolls to 240; index 0 gives -60,
                    // which HandleInput clamps to 0.
                    animateToScroll = weaponButtons[0].bounds.Height * (activatedWeaponButton-1);
                    animateScrolling = true;
                }

                // Buttons at or below the selected index are restarted only when their activated
                // flag is set, and buttons after it only when it is clear. Each button's
                // finalBounds was placed one mask height lower in Update.
                for (int i = 0; i < weaponButtons.Count; i++)
                {
                    int ii = i;
                    if (i <= imageactivation)
                    {
                        if (weaponButtons[ii].activated)
                        {
                            weaponButtons[ii].StartAnimating();
                        }
                    }
                    else
                    {
                        if (!(i <= imageactivation))
                        {
                            if (!weaponButtons[ii].activated)
                            {
                                weaponButtons[ii].StartAnimating();
                            }
                        }
                    }
                }
            
        }

        /// <summary>
        /// Closes the open drop-down by passing the button index to ActivateDropDownByImageNumber,
        /// which turns it into the initiative index that ActivateDropDown expects.
        /// </summary>
        public void DeactivateAllModuleAndWeaponButtons()
        {
            // -99 means nothing is selected. Otherwise the selected button's own index is passed
            // on, so ActivateDropDown sees it as already selected.
            if (activatedWeaponButton != -99)
                ActivateDropDownByImageNumber(activatedWeaponButton);
        }

        /// <summary>
        /// The caller must have a sprite batch begun; Draw ends and restarts it, and leaves one
        /// begun on return.
        /// </summary>
        public void Draw(Color color,int currentShipTurn, bool justStencillableParts)
        {
            modulePanel.Draw(0);

            // The stencil-only pass draws just the panel background.
            if (justStencillableParts)
            {
            }
            else
            {
                // Every later draw in this pass is clipped by the stencil the panel mask writes.
                DrawModulePanelMask();

                for (int i = 0; i < weaponButtons.Count; i++)
                {
                    Ship ship = (Ship)weaponButtons[i].tag;
                    // Button tint is the owner race's colour with 0.3 added to each channel.
                    weaponButtons[i].Draw(new Color(Level.races[ship.owner].colour.ToVector3() + new Vector3(0.3f, 0.3f, 0.3f)), GameOptions.uiColour, 0);
                    Shared.DrawText(14, false, ship.GetName(), new Vector2(weaponButtons[i].bounds.Left + weaponButtons[i].bounds.Width / 8, weaponButtons[i].bounds.Center.Y), Color.White, Shared.CentreAxis.yAxis);
                }

                scrollbar.Draw(0);
                scrolldown.Draw(0);
                scrollup.Draw(0);
                scrollnotch.Draw(0);

                // The 3D ship previews are drawn outside a sprite batch, so it is ended here and
                // begun again afterwards with the stencil state.
                SpriteBatchXNA.End();

                for (int i = 0; i < weaponButtons.Count; i++)
                {
                    Ship ship = (Ship)weaponButtons[i].tag;
                    ship.Draw2D(FleetCombat.instance.staticCamera, new Vector2(weaponButtons[i].bounds.Right - 50, weaponButtons[i].bounds.Top + 20), new Vector3(-60, Shared.bounce, 0), 0.018f, i);
                }

                SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Deferred);

                for (int i = 0; i < weaponButtons.Count; i++)
                {
                    Ship ship = (Ship)weaponButtons[i].tag;
                    if (activatedWeaponButton == i)
                    {
                        // The detail text box starts 180 pixels right of the button's left edge
                        // and directly below it, with the drop-down's height.
                        Rectangle r = new Rectangle(weaponButtons[i].bounds.X + 180, weaponButtons[i].bounds.Bottom, dropdownmask.finalBounds.Width - 180, dropdownmask.finalBounds.Height);

                        if (ship.paralyzed > 0)
                        {
                            // This message is boxed in the button's finalBounds rather than the
                            // detail rectangle.
                            Shared.DrawTextInBox(10, "Engines Disabled\n(" + ship.paralyzed + " turns)", weaponButtons[i].finalBounds, Color.White);
                        }
                        else
                        {
                            Shared.DrawTextInBox(10, "Speed: " + ship.speed, r, Color.White);
                        }
                        // Each weapon and module line moves the box down by the height the text
                        // drawing returns, so wrapped names do not overlap.
                        r.Offset(0, 16);
                        for (int ii = 0; ii < ship.weapons.Count; ii++)
                        {
                            float width = Shared.DrawTextInBox(10, " - " + ship.weapons[ii].name, r, Color.White);
                            r.Offset(0, (int)width);
                        }
                        for (int ii = 0; ii < ship.modules.Count; ii++)
                        {
                            float width = Shared.DrawTextInBox(10, " - " + ship.modules[ii].name, r, Color.White);
                            r.Offset(0, (int)width);
                        }
                        statWindow.MoveTo(80, weaponButtons[i].bounds.Bottom + dropdownmask.finalBounds.Height / 2);
                    }
                }


                    statWindow.shipScale = dropdownmask.finalBounds.Height / 120f;
                    statWindow.Draw(false);
                    statWindow.DrawShip();
            }

        }

        /// <summary>
        /// Rebuilds the stencil from the panel mask image: it clears the stencil, draws the mask
        /// with alpha testing in the stencil-writing state, then reopens the batch in the state
        /// that draws through that stencil.
        /// </summary>
        void DrawModulePanelMask()
        {
            SpriteBatchXNA.End();
            Shared.Device.Clear(ClearOptions.Stencil, Color.Black, 0, 0);
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilMaskDraw, SpriteSortMode.Deferred, SpriteBatchXNA.alphaTestEffect);
            SpriteBatchXNA.Draw(modulePanelMask.whiteImage, modulePanelMask.bounds, Color.White);
            SpriteBatchXNA.End();
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Deferred);
        }
    }
}
