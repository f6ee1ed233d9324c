/*
 * Draws and drives the fleet-combat side panel that lists the current ship's weapons and then its
 * modules as a column of icon buttons, with module activate and deactivate buttons, a description
 * dropdown under the chosen button, and a scrollbar. The constructor reads the scrollbar offsets
 * and parks the panel at the screen bottom. Activate must then bind the ship list and build the
 * buttons, because HandleInput, Draw and YOverride all read moduleButtons. Each frame, HandleInput
 * advances animations, scrolls, and routes clicks to ActivateDropDown or to a module's Activate.
 * Draw relabels the buttons from ship state and sets the activate buttons' activated flags that
 * HandleInput later reads. Weapons and modules share one index space in ActivateDropDown, with
 * weapons first.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Predestination
{
    /// <summary>
    /// Holds one ship's buttons at a time. The lists are rebuilt when the ship or its weapon or
    /// module counts change, and both selection indices use -99 for none.
    /// </summary>
    public class FleetCombatModuleWindow
    {
        /// <summary>
        /// modulePanel is the anchor for every other position. modulePanelMask is drawn only into
        /// the stencil buffer, in DrawModulePanelMask.
        /// </summary>
        ColouredUIElement modulePanel, modulePanelMask;
        /// <summary>
        /// moduleButtons[i] and moduleActivateButtons[i] pair with
        /// ships[currentShipTurn].modules[i] by index, so the counts must match the ship's module
        /// list.
        /// </summary>
        List<ColouredUIElement> moduleButtons;
        List<ColouredUIElement> moduleActivateButtons;
        /// <summary>
        /// weaponButtons[i] pairs with ships[currentShipTurn].weapons[i]. The activate and
        /// deactivate lists are only cleared in this class.
        /// </summary>
        List<ColouredUIElement> weaponButtons, weaponActivateButtons, weaponDeactivateButtons;
        /// <summary>
        /// Empty after the constructor; Activate replaces it with the caller's list.
        /// </summary>
        List<Ship> ships;
        ColouredUIElement moduleDeactivateButton;
        /// <summary>
        /// dropdownmask is the growing area under the open button. dropdownmask2 takes over the
        /// previous dropdown's rectangle when another button opens. moduleGrayout is one overlay
        /// reused for every dimmed button by reassigning its bounds.
        /// </summary>
        ColouredUIElement dropdownmask,dropdownmask2, moduleGrayout;
        ColouredUIElement scrollup, scrolldown, scrollbar, scrollnotch;
        /// <summary>
        /// Pixels the list is scrolled down. HandleInput keeps it between 0 and
        /// moduleWindowScrollDownMax, and BuildShipList resets it to 0.
        /// </summary>
        int shipListScrollOffset;
        int moduleWindowScrollDownMax;
        /// <summary>
        /// One wheel step, equal to one row height, set by BuildScrollbar.
        /// </summary>
        int moduleListScrollIncrement;
        /// <summary>
        /// Read from tokens 2 and 3 of UIDetails.txt. X is stored negated.
        /// </summary>
        int scrollbarHardOffsetX;
        int scrollbarHardOffsetY;
        /// <summary>
        /// Visible-to-full list height ratio. It converts list offset into notch movement and notch
        /// drags back into list offset.
        /// </summary>
        float moduleListScrollFactorForNotch;
        /// <summary>
        /// True while the notch is being dragged, from a click on it until the click is released.
        /// </summary>
        bool scrollingpanel;
        bool activatedMissile;
        public int startHeight;
        int activatedModuleButton;
        int activatedWeaponButton;
        /// <summary>
        /// Must run before the first HandleInput or Draw. It builds fresh buttons at the panel's
        /// current position, so scrolling resets and any open dropdown is dropped.
        /// </summary>
        public void Activate(ref List<Ship> shipsList)
        {
            ships = shipsList;
            BuildShipList(FleetCombat.instance.currentShipTurn);
            BuildScrollbar();
            // The buttons are built from the panel's current Top, so they already sit on the panel
            // and need no extra push, even when the panel was moved before they existed.
            int yDif = 0;
            for (int i=0; i<moduleButtons.Count; i++)
            {
                moduleButtons[i].MoveBy(0, yDif);
            }
            for (int i = 0; i < weaponButtons.Count; i++)
            {
                weaponButtons[i].MoveBy(0, yDif);
            }
        }
        public FleetCombatModuleWindow(int topLeftX, int topLeftY, ref List<Ship> shipsList)
        {
            // Option value × uiScale × 1.2, truncated to int. It is only stored here.
            startHeight = (int)(GameOptions.fleetCombatModuleWindowStartHeight*Shared.uiScale*1.2f);
            ships = new List<Ship>();
            weaponActivateButtons = new List<ColouredUIElement>();
            weaponDeactivateButtons = new List<ColouredUIElement>();
            // File.ReadAllText throws if the file is missing. The split needs at least four
            // comma-separated tokens. A token that fails TryParse leaves its offset at 0.
            string fileLoc = "Content/UIimages/" + GameOptions.UIName + "/UIDetails.txt";
            string text = System.IO.File.ReadAllText(fileLoc);
            string[] tokens = text.Split(Convert.ToChar(","));
            int.TryParse(tokens[2], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out this.scrollbarHardOffsetX);
            // Negated because BuildScrollbar adds it to the panel's Left, so a positive value in
            // the file places the scrollbar left of the panel's edge.
            scrollbarHardOffsetX = -scrollbarHardOffsetX;
            int.TryParse(tokens[3], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out this.scrollbarHardOffsetY);
            this.modulePanel = new ColouredUIElement("\\FleetCombat\\modulepanel", topLeftX, topLeftY);
            this.modulePanelMask = new ColouredUIElement("", "\\FleetCombat\\modulepanelmask", "", topLeftX, topLeftY);
            this.dropdownmask = new ColouredUIElement("", "FleetCombat\\dropdownmask", "", 0, 0);
            this.dropdownmask2 = new ColouredUIElement("", "FleetCombat\\dropdownmask", "", 0, 0);           
            this.moduleGrayout = new ColouredUIElement("FleetCombat\\modulegrayout", 0, 0, 0, 0);
            this.moduleDeactivateButton = new ColouredUIElement("FleetCombat\\moduledeactivate", 0, 0);
            this.scrollup = new ColouredUIElement("FleetCombat\\scrollup", modulePanel.bounds.Right, modulePanel.bounds.Top);
            // All three rectangles are forced to 14×14 so that none keeps the image's own size.
            // scrolldown, scrollbar and scrollnotch then take their width from this.
            this.scrollup.bounds.Width = 14;
            this.scrollup.bounds.Height = 14;
            this.scrollup.finalBounds.Width = 14;
            this.scrollup.finalBounds.Height = 14;
            this.scrollup.originalBounds.Width = 14;
            this.scrollup.originalBounds.Height = 14;
            // These positions are provisional. BuildScrollbar replaces the bounds of all four
            // scroll elements from the panel's position and the hard offsets.
            this.scrolldown = new ColouredUIElement("FleetCombat\\scrolldown", modulePanel.bounds.Right, modulePanel.bounds.Bottom, scrollup.bounds.Width, scrollup.bounds.Height);
            this.scrollbar = new ColouredUIElement("FleetCombat\\scrollbar", modulePanel.bounds.Right, modulePanel.bounds.Top, scrollup.bounds.Width, modulePanel.bounds.Height);
            this.scrollnotch = new ColouredUIElement("FleetCombat\\scrollnotch", modulePanel.bounds.Right, modulePanel.bounds.Top + scrollup.bounds.Height, scrollup.bounds.Width, modulePanel.bounds.Height - scrollup.bounds.Height - scrolldown.bounds.Height);
            // The panel is first built at the given position, then pushed down so its top sits on
            // the screen's bottom edge. YOverride later moves the buttons by the same kind of
            // difference.
            int yDif = GameOptions.screenHeight-modulePanel.bounds.Y;
            modulePanel.MoveBy(0, yDif);
            modulePanelMask.MoveBy(0, yDif);
            dropdownmask.MoveBy(0, yDif);
            dropdownmask2.MoveBy(0, yDif);
            // BuildScrollbar recomputes this value from scratch, so this adjustment only lasts
            // until Activate builds the buttons.
            moduleWindowScrollDownMax += yDif;
        }
        /// <summary>
        /// Places the panel's top at the absolute Y ydifp. Example: panel at Y 1080 and ydifp 900
        /// give yDif -180, and the panel, masks and buttons all move up 180. The activate buttons
        /// are not moved here; Draw re-anchors them to their module button when they show.
        /// </summary>
        public void YOverride(int ydifp)
        {
            int yDif = ydifp-modulePanel.bounds.Y;
            modulePanel.MoveBy(0, yDif);
            modulePanelMask.MoveBy(0, yDif);
            dropdownmask.MoveBy(0, yDif);
            dropdownmask2.MoveBy(0, yDif);
            moduleWindowScrollDownMax += yDif;
            // Rebuilt rather than moved, because the scrollbar's bottom is pinned to the screen
            // height and its heights change with the panel's top.
            BuildScrollbar();
            for (int i = 0; i < moduleButtons.Count; i++)
            {
                moduleButtons[i].MoveBy(0, yDif);
            }
            for (int i = 0; i < weaponButtons.Count; i++)
            {
                weaponButtons[i].MoveBy(0, yDif);
            }
        }
        /// <summary>
        /// Throws away all buttons and rebuilds them from the ship's current weapons and modules at
        /// the panel's current Top. It resets the scroll offset and both selections, so an open
        /// dropdown vanishes without animating. Called by Activate, and by Draw whenever the counts
        /// stop matching.
        /// </summary>
        public void BuildShipList(int currentShipTurn)
        {
            if (weaponActivateButtons.Count > 0)
                weaponActivateButtons.Clear();
            if (weaponDeactivateButtons.Count > 0)
                weaponDeactivateButtons.Clear();
            shipListScrollOffset = 0;
            this.weaponButtons = new List<ColouredUIElement>();
            this.moduleButtons = new List<ColouredUIElement>();
            this.moduleActivateButtons = new List<ColouredUIElement>();
            string path = "\\FleetCombat\\";
            int initXSpace = (int)(dropdownmask.whiteImage.Width* Shared.uiScale);
            int initYSpace = (int)(dropdownmask.whiteImage.Height*Shared.uiScale);
            // yDisp carries on from the weapons into the modules, so every module sits below all
            // weapons. Example: two weapons 40 tall put the first module at Top + 40 + 80.
            int yDisp = 0;
            for (int i = 0; i < ships[currentShipTurn].weapons.Count; i++)
            {
                ColouredUIElement button = new ColouredUIElement(path + ships[currentShipTurn].weapons[i].iconName, modulePanel.bounds.Left + 40, modulePanel.bounds.Top + 40 + yDisp);
                // finalBounds sits one dropdownmask height below bounds, leaving room for a
                // dropdown opened above this button.
                button.finalBounds.Offset(0, dropdownmask.finalBounds.Height);
                button.forceableMouseOver = true;
                button.framesCalc = 10;
                weaponButtons.Add(button);
                yDisp += button.bounds.Height;
            }
            for (int i = 0; i < ships[currentShipTurn].modules.Count; i++)
            {
                ColouredUIElement button = new ColouredUIElement(path + ships[currentShipTurn].modules[i].iconName, modulePanel.bounds.Left + 40, modulePanel.bounds.Top + 40 + yDisp);
                button.finalBounds.Offset(0, dropdownmask.finalBounds.Height);
                button.forceableMouseOver = true;
                button.framesCalc = 10;
                moduleButtons.Add(button);
                yDisp += button.bounds.Height;

                // Placed at the button's right edge, then moved left by its own width, so it sits
                // right-aligned inside the module button.
                ColouredUIElement activateButton = new ColouredUIElement("FleetCombat\\moduleactivate", button.bounds.Right, button.bounds.Top);
                activateButton.MoveBy(-activateButton.bounds.Width, 0);
                activateButton.alpha = 0;
                activateButton.framesCalc = 10;
                activateButton.percentageOfInitial = 1;
                moduleActivateButtons.Add(activateButton);
                activateButton.activated = false;
                activateButton.alpha = 0;
                // Only a module with no cooldown left starts its activate button's animation. The
                // others stay at alpha 0.
                if (ships[currentShipTurn].modules[i].cooldownLeft==0)
                {
                    activateButton.StartAnimating();
                }
            }
            // -99 marks that no weapon or module dropdown is open.
            activatedModuleButton = -99;
            activatedWeaponButton = -99;
            BuildScrollbar();

        }
        private void BuildScrollbar()
        {
            // scrollup sits at the panel's Left/Top plus the hard offsets from UIDetails.txt.
            scrollup.bounds = new Rectangle(modulePanel.bounds.Left+scrollbarHardOffsetX, modulePanel.bounds.Top+scrollbarHardOffsetY, scrollup.bounds.Width, scrollup.bounds.Height);
            // Distance from the bottom of the up arrow to the screen bottom. Putting scrolldown at
            // Top + shovelHeight + offsetY works out to screenHeight minus its height, so the down
            // arrow always touches the screen bottom whatever the panel's position.
            int shovelHeight = GameOptions.screenHeight - (modulePanel.bounds.Top + scrollbarHardOffsetY + scrollup.bounds.Height);
            scrolldown.bounds = new Rectangle(modulePanel.bounds.Left+ scrollbarHardOffsetX, modulePanel.bounds.Top + shovelHeight+ scrollbarHardOffsetY, scrolldown.bounds.Width, scrolldown.bounds.Height);
            scrollbar.bounds = new Rectangle(modulePanel.bounds.Left + scrollbarHardOffsetX, modulePanel.bounds.Top + scrollup.bounds.Height + scrollbarHardOffsetY, scrollup.bounds.Width, shovelHeight-scrolldown.bounds.Height);
            string path = "\\FleetCombat\\missile";
            ColouredUIElement testclass = new ColouredUIElement(path,0,0);
            // Counts one row more than there are buttons and uses the missile icon's height as the
            // height of every row.
            int fullModuleListHeight = (moduleButtons.Count + weaponButtons.Count+1) * testclass.bounds.Height;
            int scrollNotchHeight = shovelHeight - scrollup.bounds.Height;
            // Simplifies to shovelHeight / fullModuleListHeight. Example: 5 buttons of height 40
            // give a full height of 6 × 40 = 240; with a shovelHeight of 180 the ratio is 0.75.
            // The extra row keeps the divisor above zero whenever the row height is.
            float uipBasedOnScruller = 1.0f - (fullModuleListHeight - (float)shovelHeight) / fullModuleListHeight;

            if (fullModuleListHeight > shovelHeight)
            {
                // The notch shrinks in proportion only when the list is taller than the track.
                // Example: (180 - 14) × 0.75 = 124.5, truncated to 124.
                scrollNotchHeight = (int)(float)(scrollNotchHeight * (float)uipBasedOnScruller);
            }
            // Never smaller than the notch image's height × uiScale.
            if (scrollNotchHeight < (int)(scrollnotch.whiteImage.Height * Shared.uiScale))
            {
                scrollNotchHeight = (int)(scrollnotch.whiteImage.Height * Shared.uiScale);
            }
            scrollnotch.bounds = new Rectangle(modulePanel.bounds.Left + scrollbarHardOffsetX, modulePanel.bounds.Top + scrollbarHardOffsetY + scrollup.bounds.Height, scrollup.bounds.Width, scrollNotchHeight);
            scrollnotch.originalBounds = new Rectangle(modulePanel.bounds.Left + scrollbarHardOffsetX, modulePanel.bounds.Top + scrollbarHardOffsetY + scrollup.bounds.Height, scrollup.bounds.Width, scrollNotchHeight);
            // The division by the ratio is floating point. Example: 240 - 180 - 14 / 0.75 = 41.33,
            // truncated to 41. When the list fits, the result is zero or less, and HandleInput
            // then refuses to scroll.
            moduleWindowScrollDownMax = (int)(fullModuleListHeight - shovelHeight - scrollup.bounds.Height / uipBasedOnScruller);
            moduleListScrollIncrement = testclass.bounds.Height;
            moduleListScrollFactorForNotch = uipBasedOnScruller;
            // A ratio below 1 means the list is taller than the track; only then are the four
            // scroll parts shown.
            if (uipBasedOnScruller < 1)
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
        /// <summary>
        /// Call once per frame. It returns 0 during deployment, else 1 when (x, y) is inside the
        /// panel and 0 otherwise. Dropdown and button animations only advance through these calls.
        /// Hover highlighting reads MouseHandler's position, while scrolling and clicks use x and
        /// y.
        /// </summary>
        public int HandleInput(bool click, bool clickRelease, bool rightclick, bool rightmousedown, bool leftmousedown, int x, int y, int xdif, int ydif, int scrolldif, int currentShipTurn)
        {
            if (FleetCombat.instance.deploymentPhase)
                return 0;
            if (dropdownmask.animating)
            {
                dropdownmask.Animate();
            }
            if (dropdownmask2.animating)
            {
                dropdownmask2.Animate();
            }
            for (int i = 0; i < moduleActivateButtons.Count; i++)
            {
                if (moduleActivateButtons[i].animating)
                {
                    moduleActivateButtons[i].Animate();
                }
            }
            for (int i = 0; i < moduleButtons.Count; i++)
            {
                if (moduleButtons[i].animating)
                {
                    moduleButtons[i].Animate();
                }
            }
            for (int i = 0; i < weaponButtons.Count; i++)
            {
                if (weaponButtons[i].animating)
                {
                    weaponButtons[i].Animate();
                }
            }
            // forceMouseOver is rebuilt every call. It is cleared, then set for hovered buttons
            // that are usable and for the open button, so the open one stays highlighted when the
            // mouse leaves.
            for (int i = 0; i < moduleButtons.Count; i++)
            {
                moduleButtons[i].forceMouseOver = false;
            }
            for (int i = 0; i < weaponButtons.Count; i++)
            {
                weaponButtons[i].forceMouseOver = false;
            }
            for (int i = 0; i < moduleButtons.Count; i++)
            {
                // A module counts as usable only with cooldownLeft 0, and a weapon only when
                // CanFire returns true.
                if (((ships[currentShipTurn].modules[i].cooldownLeft == 0) && moduleButtons[i].Contains(MouseHandler.x, MouseHandler.y)) || activatedModuleButton == i)
                {
                    moduleButtons[i].forceMouseOver = true;
                }
            }
            for (int i = 0; i < weaponButtons.Count; i++)
            {
                if ((ships[currentShipTurn].weapons[i].CanFire() && weaponButtons[i].Contains(MouseHandler.x, MouseHandler.y)) || activatedWeaponButton == i)
                {
                    weaponButtons[i].forceMouseOver = true;
                }
            }                
            // the thing we actually care about and that isn't covered by any of the above! The scroll bar!
            if (click && scrollnotch.bounds.Contains(x, y))
            {
                scrollingpanel = true;
            }
            // Releasing the mouse anywhere ends a notch drag.
            if (scrollingpanel && clickRelease)
            {
                scrollingpanel = false;
            }
            // but just for good measure:
            bool setScrollingFalse = false;
            // The wheel over the panel turns scrolling on for this call only. setScrollingFalse
            // turns it off again at the end, so a wheel turn never starts a drag.
            if (modulePanel.bounds.Contains(x, y) && scrolldif != 0)
            {
                scrollingpanel = true;
                setScrollingFalse = true;
            }
            if (scrollingpanel)
            {
                int scrollpanelup = 0;
                // Each wheel event moves exactly one row, whatever its size. A wheel event takes
                // priority over a drag in the same call, and neither scrolls unless the list is
                // taller than the track.
                if (scrolldif != 0 && moduleWindowScrollDownMax > 0)
                {
                    if (scrolldif < 0)
                    {
                        scrollpanelup -= moduleListScrollIncrement;
                    }
                    else if (scrolldif > 0)
                    {
                        scrollpanelup += moduleListScrollIncrement;
                    }
                }
                else if (scrollingpanel && ydif != 0 && moduleWindowScrollDownMax > 0)
                {
                    // Dragging converts notch pixels into list pixels. Example: ratio 0.75 and a
                    // 6-pixel drag down give -8, so the offset grows by 8 and the notch moves 8 ×
                    // 0.75 = 6, staying under the mouse.
                    scrollpanelup -= (int)(ydif / moduleListScrollFactorForNotch);
                }
                if (scrollpanelup != 0)
                {
                    // Clamping rewrites scrollpanelup so the buttons move exactly as far as the
                    // offset changed. Example: offset 35, max 41 and scrollpanelup -10 give 45,
                    // which is over the max; scrollpanelup becomes 35 - 41 = -6 and the offset
                    // becomes 41.
                    shipListScrollOffset -= scrollpanelup;
                    if (shipListScrollOffset > moduleWindowScrollDownMax)
                    {
                        scrollpanelup -= moduleWindowScrollDownMax - shipListScrollOffset;
                        shipListScrollOffset = moduleWindowScrollDownMax;
                    }
                    if (shipListScrollOffset < 0)
                    {
                        scrollpanelup += shipListScrollOffset;
                        shipListScrollOffset = 0;
                    }
                    // The notch is placed from its unscrolled Y plus offset × ratio, not moved
                    // incrementally, so rounding never accumulates.
                    scrollnotch.bounds = new Rectangle(scrollnotch.bounds.X, scrollnotch.originalBounds.Y+(int)(shipListScrollOffset * moduleListScrollFactorForNotch), scrollnotch.bounds.Width, scrollnotch.bounds.Height);
                    // Buttons, activate buttons and both masks move together so an open dropdown
                    // stays under its button.
                    for (int i = 0; i < moduleButtons.Count; i++)
                    {
                        moduleButtons[i].MoveBy(0, scrollpanelup);
                    }
                    for (int i = 0; i < weaponButtons.Count; i++)
                    {
                        weaponButtons[i].MoveBy(0, scrollpanelup);
                    }
                    for (int i = 0; i < moduleActivateButtons.Count; i++)
                    {
                        moduleActivateButtons[i].MoveBy(0, scrollpanelup);
                    }
                    dropdownmask.MoveBy(0, scrollpanelup);
                    dropdownmask2.MoveBy(0, scrollpanelup);
                }
            }
            else if (modulePanel.bounds.Contains(x, y))
            {
                // Clicks only act on the player's own ship when it is not a missile. Clicks are
                // also ignored in any call that is scrolling, because of the else above.
                if (ships[currentShipTurn].owner == Level.myRace && !ships[currentShipTurn].missile)
                {
                    bool buttonActivated = false;
                    for (int i = 0; i < moduleActivateButtons.Count; i++)
                    {
                        // activated is set in Draw from the module's active effects, so a Draw
                        // must have run since the buttons were built.
                        if (moduleActivateButtons[i].activated)
                        {
                            if (!moduleActivateButtons[i].grayedOut && click && moduleActivateButtons[i].bounds.Contains(x, y))
                            {
                                // After activating, every dropdown is closed and the button is
                                // grayed out. Further clicks on it are ignored until Draw clears
                                // grayedOut, either when the cooldown returns to 0 or when the
                                // module is active.
                                ships[currentShipTurn].modules[i].Activate(ships[currentShipTurn]);
                                this.DeactivateAllModuleAndWeaponButtons();
                                moduleActivateButtons[i].grayedOut = true;
                                buttonActivated = true;
                            }
                        }
                    }
                    // A click used by an activate button is not also passed to the weapon and
                    // module buttons.
                    if (!buttonActivated)
                    {
                        for (int i = 0; i < weaponButtons.Count; i++)
                        {
                            // Weapon dropdowns open only in the Idle combat state, while module
                            // dropdowns open in any state. Modules are passed as i +
                            // weaponButtons.Count to form the combined index.
                            if (weaponButtons[i].bounds.Contains(x, y) && click && FleetCombat.instance.State.state == FleetCombatState.FleetCombatStateInternal.Idle)
                            {
                                this.ActivateDropDown(i);
                            }
                        }
                        for (int i = 0; i < moduleButtons.Count; i++)
                        {
                            if (moduleButtons[i].bounds.Contains(x, y) && click)
                            {
                                this.ActivateDropDown(i + weaponButtons.Count);
                            }
                        }
                    }
                }
            }
            if (setScrollingFalse)
                scrollingpanel = false;
            // The return value reports whether the pointer was over the panel, scrolling or not.
            if (this.modulePanel.bounds.Contains(x, y))
            {
                return 1;
            }
            return 0;

        }
        /// <summary>
        /// p is a combined index: values below weaponButtons.Count are weapons, and the rest are
        /// modules shifted down by that count. Example: with 2 weapons, p = 3 is module 1. Choosing
        /// the open button again closes it, and choosing another switches to it.
        /// </summary>
        public void ActivateDropDown(int p)
        {
            bool isModule = false;
            if (p >= weaponButtons.Count)
                isModule = true;
            int trueP = p;
            if (isModule)
                trueP -= weaponButtons.Count;
            bool deactivateWeapon = false;
            bool deactivateModule = false;
            bool activateWeapon = false;
            bool activateModule = false;
            // For any p exactly one of the four flags ends true: close a weapon, close a module,
            // open a weapon or open a module.
            if (!isModule && trueP == activatedWeaponButton)
                deactivateWeapon = true;
            if (isModule && trueP == activatedModuleButton)
                deactivateModule = true;
            if (!deactivateModule && !deactivateWeapon && !isModule)
                activateWeapon = true;
            if (!deactivateWeapon && !deactivateModule && isModule)
                activateModule = true;
            int previousModuleButton = activatedModuleButton;
            int previousWeaponButton = activatedWeaponButton;
            // Opening is refused while the item is on cooldown, and nothing changes. Closing is
            // always allowed.
            if (activateWeapon && ships[FleetCombat.instance.currentShipTurn].weapons[trueP].cooldownLeft > 0)
            {
                return;
            }
            if (activateModule && ships[FleetCombat.instance.currentShipTurn].modules[trueP].cooldownLeft > 0)
            {
                return;
            }
            
            // Closing clears both indices and the weapon highlight, and restarts dropdownmask's
            // animation.
            if (deactivateModule)
            {
                //Deactivate all
                activatedModuleButton = -99;
                activatedWeaponButton = -99;
                FleetCombat.instance.State.weaponBeingHighlighted = null;
                this.dropdownmask.StartAnimating();
            }
            if (deactivateWeapon){
                //Deactivate all
                activatedModuleButton = -99;
                activatedWeaponButton = -99;
                // Closing a weapon also clears FleetCombat.instance.workedOutMoveCosts; closing a
                // module does not.
                FleetCombat.instance.workedOutMoveCosts = false;
                FleetCombat.instance.State.weaponBeingHighlighted = null;
                this.dropdownmask.StartAnimating();
            }
            if (activateWeapon){ //activate one button
                activatedModuleButton = -99;
                activatedWeaponButton = trueP;
                // The highlighted weapon is taken from FleetCombat.instance.activeShip, while the
                // cooldown and type checks use ships[currentShipTurn].
                FleetCombat.instance.State.weaponBeingHighlighted = FleetCombat.instance.activeShip.weapons[trueP];
                // Any of the four missile weapon types sets activatedMissile.
                if (ships[FleetCombat.instance.currentShipTurn].weapons[trueP].type == Weapon.WeaponType.DumbMissile || ships[FleetCombat.instance.currentShipTurn].weapons[trueP].type == Weapon.WeaponType.DumbTrackerMissile || ships[FleetCombat.instance.currentShipTurn].weapons[trueP].type == Weapon.WeaponType.SmartMissile || ships[FleetCombat.instance.currentShipTurn].weapons[trueP].type == Weapon.WeaponType.SmartTrackerMissile)
                {
                    activatedMissile = true;
                }
            }
            if (activateModule){
                FleetCombat.instance.State.weaponBeingHighlighted = null;
                activatedWeaponButton = -99;
                activatedModuleButton = trueP;
            }
            if (activateModule)
            {
                // When another module was open, dropdownmask2 copies the old dropdown's rectangles
                // so it can animate in the old place while dropdownmask is reused for the new
                // button. Switching from a weapon to a module skips this.
                if (previousModuleButton != -99){
                    dropdownmask2.finalBounds = new Rectangle(dropdownmask.finalBounds.Left,dropdownmask.finalBounds.Top,dropdownmask.finalBounds.Width,dropdownmask.finalBounds.Height);
                    dropdownmask2.originalBounds = new Rectangle(dropdownmask.finalBounds.Left,dropdownmask.finalBounds.Top,dropdownmask.originalBounds.Width,0);
                    dropdownmask2.bounds = new Rectangle(dropdownmask.bounds.Left, dropdownmask.bounds.Top, dropdownmask.bounds.Width, dropdownmask.bounds.Height);
                    // If the old module is at or below the new one, the copy's start Y moves down
                    // one button height.
                    if (previousModuleButton >= trueP)
                        dropdownmask2.originalBounds.Y += moduleButtons[activatedModuleButton].bounds.Height;
                    dropdownmask2.activated = true;
                    dropdownmask2.fadein = true;
                    dropdownmask2.framesCalc = 10;
                    dropdownmask2.StartAnimating();
                }
                int initXSpace = (int)(dropdownmask.whiteImage.Width * Shared.uiScale);
                int initYSpace = (int)(dropdownmask.whiteImage.Height * Shared.uiScale);
                // The new dropdown starts with zero height at the chosen button's bottom-left and
                // grows to the mask image's size × uiScale.
                dropdownmask.originalBounds = new Rectangle(moduleButtons[activatedModuleButton].bounds.Left, moduleButtons[activatedModuleButton].bounds.Bottom, initXSpace, 0);
                dropdownmask.finalBounds = new Rectangle(moduleButtons[activatedModuleButton].bounds.Left, moduleButtons[activatedModuleButton].bounds.Bottom, initXSpace, initYSpace);
                dropdownmask.bounds = new Rectangle(moduleButtons[activatedModuleButton].bounds.Left, moduleButtons[activatedModuleButton].bounds.Bottom, initXSpace, 0);
                // When the old open button was above this one, the target Y is raised by its own
                // height. That covers an earlier module or any weapon, since weapons come first.
                // The chosen button currently sits one dropdown lower, and the loop below restarts
                // its animation.
                if ((previousModuleButton!=-99 && previousModuleButton < trueP) || previousWeaponButton!=-99)
                    dropdownmask.finalBounds.Y -= dropdownmask.finalBounds.Height;
                dropdownmask.activated = false;
                dropdownmask.framesCalc = 10;
                dropdownmask.StartAnimating();
            }
            else if (activateWeapon)
            {
                // Only a previously open weapon hands its rectangle to dropdownmask2 here; an open
                // module is not carried over.
                if (previousWeaponButton != -99)
                {
                    dropdownmask2.finalBounds = new Rectangle(dropdownmask.finalBounds.Left, dropdownmask.finalBounds.Top, dropdownmask.finalBounds.Width, dropdownmask.finalBounds.Height);
                    dropdownmask2.originalBounds = new Rectangle(dropdownmask.finalBounds.Left, dropdownmask.finalBounds.Top, dropdownmask.originalBounds.Width, 0);
                    dropdownmask2.bounds = new Rectangle(dropdownmask.bounds.Left, dropdownmask.bounds.Top, dropdownmask.bounds.Width, dropdownmask.bounds.Height);
                    if (previousWeaponButton >= trueP)
                        dropdownmask2.originalBounds.Y += dropdownmask.finalBounds.Height;
                    dropdownmask2.activated = true;
                    dropdownmask2.fadein = true;
                    dropdownmask2.framesCalc = 10;
                    dropdownmask2.StartAnimating();
                }
                int initXSpace = (int)(dropdownmask.whiteImage.Width*Shared.uiScale);
                int initYSpace = (int)(dropdownmask.whiteImage.Height * Shared.uiScale);
                dropdownmask.originalBounds = new Rectangle(weaponButtons[activatedWeaponButton].bounds.Left,weaponButtons[activatedWeaponButton].bounds.Bottom,initXSpace,0);
                dropdownmask.finalBounds = new Rectangle(weaponButtons[activatedWeaponButton].bounds.Left, weaponButtons[activatedWeaponButton].bounds.Bottom, initXSpace, initYSpace);
                dropdownmask.bounds = new Rectangle(weaponButtons[activatedWeaponButton].bounds.Left, weaponButtons[activatedWeaponButton].bounds.Bottom, initXSpace, 0);
                // Unlike the module branch, the target is raised only for an earlier weapon.
                if (previousWeaponButton != -99 && previousWeaponButton < trueP)
                    dropdownmask.finalBounds.Y -= dropdownmask.finalBounds.Height;
                dropdownmask.activated = false;
                dropdownmask.framesCalc = 10;
                dropdownmask.StartAnimating();
            }
            // Walks every button in the combined index. On close, every button with activated set
            // starts animating. On open, buttons at or before p start animating only if activated
            // is set, and those after p only if it is not.
            for (int i = 0; i < weaponButtons.Count+moduleButtons.Count; i++)
            {
                bool isModule2 = false;
                if (i >= weaponButtons.Count)
                    isModule2 = true;
                int trueI = i;
                if (isModule2)
                    trueI -= weaponButtons.Count;
                if (deactivateWeapon || deactivateModule)
                {
                    if (isModule2)
                    {
                        if (moduleButtons[trueI].activated)
                            moduleButtons[trueI].StartAnimating();
                    }
                    else
                    {
                        if (weaponButtons[trueI].activated)
                            weaponButtons[trueI].StartAnimating();
                    }
                }
                else
                {
                    if (i <= p)
                    {
                        if (isModule2 && moduleButtons[trueI].activated)
                            moduleButtons[trueI].StartAnimating();
                        else if (!isModule2 && weaponButtons[trueI].activated)
                            weaponButtons[trueI].StartAnimating();
                    }
                    else if (i > p)
                    {
                        if (isModule2 && !moduleButtons[trueI].activated)
                            moduleButtons[trueI].StartAnimating();
                        else if (!isModule2 && !weaponButtons[trueI].activated)
                            weaponButtons[trueI].StartAnimating();
                    }
                }
            }
        }
        /// <summary>
        /// Closes whichever dropdown is open by sending its own index back through
        /// ActivateDropDown, which takes the close branch. If a module was open, that first call
        /// resets both indices, so the weapon call is skipped.
        /// </summary>
        public void DeactivateAllModuleAndWeaponButtons()
        {
            if (activatedModuleButton != -99)
                this.ActivateDropDown(activatedModuleButton + weaponButtons.Count);
            if (activatedWeaponButton != -99)
                this.ActivateDropDown(activatedWeaponButton);
        }
        /// <summary>
        /// Draws nothing during deployment. With justStencillableParts only the panel is drawn.
        /// Otherwise the mask goes into the stencil first, and everything after is drawn in the
        /// StencilUseAlphaBlend batch, which is left open for the caller.
        /// </summary>
        public void Draw(Color color, int currentShipTurn,bool justStencillableParts)
        {
            if (FleetCombat.instance.deploymentPhase)
            {
                return;
            }
            this.modulePanel.Draw(0);
            if (justStencillableParts)
            {
                return;
            }
            this.DrawModulePanelMask();
            // The counts are compared with FleetCombat.instance.currentShipTurn, not the
            // parameter. A mismatch rebuilds the buttons, which resets scrolling and drops any
            // open dropdown.
            if (moduleButtons.Count != ships[FleetCombat.instance.currentShipTurn].modules.Count)
                BuildShipList(FleetCombat.instance.currentShipTurn);
            if (weaponButtons.Count != ships[FleetCombat.instance.currentShipTurn].weapons.Count)
                BuildShipList(FleetCombat.instance.currentShipTurn);
            for (int i = 0; i < moduleButtons.Count; i++)
            {
                string name = ships[currentShipTurn].modules[i].name;
                // grayedOut on module buttons is reset every frame; the dimming comes from the
                // draw calls below, not from this flag.
                moduleButtons[i].grayedOut = false;
                // An active toggle module wins over cooldown, and cooldown over the plain look.
                // Only the cooldown case is dimmed and overlaid with moduleGrayout.
                if (ships[currentShipTurn].modules[i].toggle && ships[currentShipTurn].modules[i].active)
                {
                    name += " (Active)";
                    moduleButtons[i].Draw(Color.White, Color.White, 0);
                    // The label starts 1.32 row heights right of the button's left edge, clearing
                    // the square icon. Example: height 40 puts it at Left + 52.8, centred
                    // vertically on the button.
                    Shared.DrawText(14, name, new Vector2(moduleButtons[i].bounds.Left + moduleButtons[i].bounds.Height * 1.32f, moduleButtons[i].bounds.Center.Y), Color.White, Shared.CentreAxis.yAxis);
                }
                else if (ships[currentShipTurn].modules[i].cooldownLeft > 0)
                {
                    name += " (" + ships[currentShipTurn].modules[i].cooldownLeft+ " turns)";
                    moduleButtons[i].Draw(0.5f,0);
                    Shared.DrawText(14, name, new Vector2(moduleButtons[i].bounds.Left + moduleButtons[i].bounds.Height * 1.32f, moduleButtons[i].bounds.Center.Y), new Color(1f, 1f, 1f, 0.5f), Shared.CentreAxis.yAxis);
                    moduleGrayout.bounds = moduleButtons[i].bounds;
                    moduleGrayout.Draw(0);
                }
                else
                {
                    moduleButtons[i].Draw(1f, 0);
                    Shared.DrawText(14, name, new Vector2(moduleButtons[i].bounds.Left + moduleButtons[i].bounds.Height * 1.32f, moduleButtons[i].bounds.Center.Y), Color.White, Shared.CentreAxis.yAxis);
                }
            }
            for (int i = 0; i < weaponButtons.Count; i++)
            {
                string name = ships[currentShipTurn].weapons[i].name;
                // Marine weapons show the crew count plus any marines. Draw also writes the
                // weapon's disabled flag: true when that total is 0, false otherwise.
                if (ships[currentShipTurn].weapons[i].marines > 0 || ships[currentShipTurn].weapons[i].teleportMarines > 0)
                {
                    int marinesSize = ships[currentShipTurn].crew.crewList.Count;
                    if (ships[currentShipTurn].marines != null)
                        marinesSize += ships[currentShipTurn].marines.crewList.Count;
                    name += " (" + marinesSize + " Marines)";
                    ships[currentShipTurn].weapons[i].disabled = marinesSize == 0;
                }
                else
                {
                    if (ships[currentShipTurn].weapons[i].hasAmmo)
                    {
                        name += " (" + ships[currentShipTurn].weapons[i].ammo + "/" + ships[currentShipTurn].weapons[i].maxAmmo + ")";
                    }
                    else
                    {
                        // "(Disabled)" is shown only for a disabled weapon that is not in the
                        // empty-ammo case of ammo 0 with maxAmmo above 0.
                        if (!(ships[currentShipTurn].weapons[i].ammo == 0 && ships[currentShipTurn].weapons[i].maxAmmo > 0) && ships[currentShipTurn].weapons[i].disabled)
                        {
                            name += " (Disabled)";
                        }
                    }
                }
                // Full brightness needs CanFire on the turn's ship and the player's own race.
                // Anything else is dimmed to half alpha with the grayout overlay.
                if (ships[FleetCombat.instance.currentShipTurn].weapons[i].CanFire() && ships[currentShipTurn].owner == Level.myRace)
                {
                    weaponButtons[i].Draw(0);
                    Shared.DrawText(14, name, new Vector2(weaponButtons[i].bounds.Left + weaponButtons[i].bounds.Height * 1.32f, weaponButtons[i].bounds.Center.Y), Color.White, Shared.CentreAxis.yAxis);
                }
                else
                {
                    weaponButtons[i].Draw(0.5f, 0);
                    Shared.DrawText(14, name, new Vector2(weaponButtons[i].bounds.Left + weaponButtons[i].bounds.Height * 1.32f, weaponButtons[i].bounds.Center.Y), new Color(1f, 1f, 1f, 0.5f), Shared.CentreAxis.yAxis);
                    moduleGrayout.bounds = weaponButtons[i].bounds;
                    moduleGrayout.Draw(0);
                }
            }
            for (int i = 0; i < moduleActivateButtons.Count; i++)
            {
                // activated is derived every frame from whether the module has any active effects.
                // HandleInput relies on it to accept clicks.
                moduleActivateButtons[i].activated = ships[currentShipTurn].modules[i].activeEffect.Count>0;
                // The grayedOut flag set by a click in HandleInput is lifted once the cooldown is
                // back to 0, or while the module is active.
                if (moduleActivateButtons[i].grayedOut && ships[currentShipTurn].modules[i].cooldownLeft == 0)
                {
                    moduleActivateButtons[i].grayedOut = false;
                }
                if (moduleActivateButtons[i].grayedOut && ships[currentShipTurn].modules[i].active)
                {
                    moduleActivateButtons[i].grayedOut = false;
                }
                if (moduleActivateButtons[i].activated)
                {
                    // Once shown, the button moves to the module button's top-left at half its
                    // original size, replacing the right-aligned spot from BuildShipList.
                    moduleActivateButtons[i].Move(moduleButtons[i].bounds.Left, moduleButtons[i].bounds.Top);
                    moduleActivateButtons[i].bounds.Width = moduleActivateButtons[i].originalBounds.Width/2;
                    moduleActivateButtons[i].bounds.Height = moduleActivateButtons[i].originalBounds.Height / 2;
                    // An active module shows the shared deactivate button in that spot instead.
                    // During cooldown, the activate button is drawn at alpha 0.
                    if (ships[currentShipTurn].modules[i].active)
                    {
                        moduleDeactivateButton.bounds = moduleActivateButtons[i].bounds;
                        moduleDeactivateButton.visible = true;
                        moduleDeactivateButton.alpha = 1f;
                        moduleDeactivateButton.Draw(0);
                    }
                    else
                    {
                        if (ships[currentShipTurn].modules[i].cooldownLeft > 0)
                        {
                            moduleActivateButtons[i].alpha = 0f;
                        }
                        moduleActivateButtons[i].Draw(0);
                    }
                }
            }
            // Drawn after the buttons, so the scrollbar parts cover any button that scrolls under
            // them.
            scrollbar.Draw(0);
            scrolldown.Draw(0);
            scrollup.Draw(0);
            scrollnotch.Draw(0);
            // A description appears only for the open button, and only once its animation has
            // stopped. The box below the button takes dropdownmask's current height.
            for (int i = 0; i < weaponButtons.Count; i++)
            {
                if (activatedWeaponButton == i && !weaponButtons[i].animating)
                {
                    Shared.DrawTextInBox(10, ships[currentShipTurn].weapons[i].description, new Rectangle(weaponButtons[i].bounds.X, weaponButtons[i].bounds.Bottom, weaponButtons[i].bounds.Width, dropdownmask.bounds.Height), Color.White);
                }
            }
            for (int i = 0; i < moduleButtons.Count; i++)
            {
                if (activatedModuleButton == i && !moduleButtons[i].animating)
                {
                    Shared.DrawTextInBox(10, ships[currentShipTurn].modules[i].description, new Rectangle(moduleButtons[i].bounds.X, moduleButtons[i].bounds.Bottom, moduleButtons[i].bounds.Width, dropdownmask.bounds.Height), Color.White);
                }
            }
        }

        //Stencil mask for the module panel
        private void DrawModulePanelMask()
        {
            // Must be entered inside an open sprite batch, which it ends. It clears the stencil to
            // 0 and draws the mask image in its own StencilMaskDraw batch with the alpha-test
            // effect; that batch is ended so the mask is written before later draws. It then
            // reopens the batch in StencilUseAlphaBlend and leaves it open.
            SpriteBatchXNA.End();
            Shared.Device.Clear(ClearOptions.Stencil, Color.Black, 0f, 0);
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilMaskDraw, SpriteSortMode.Immediate, SpriteBatchXNA.alphaTestEffect);
            SpriteBatchXNA.Draw(this.modulePanelMask.whiteImage, this.modulePanelMask.bounds, Color.White);
            SpriteBatchXNA.End();
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Immediate);
        }
    }
}
