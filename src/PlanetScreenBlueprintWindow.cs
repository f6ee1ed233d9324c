/*
 * Shows the player's colony blueprints for one colony as a scrollable grid of buttons, and turns
 * clicks on them into apply, update, delete and save-as actions. Activate or Refresh first marks
 * each blueprint as possible or impossible for the colony, then rebuilds the button lists with
 * each button's tag set to its ColonyBlueprint. Draw runs every frame: it lays the buttons out in
 * rows of three under two headers and resets their grayed and highlight state. HandleInput then
 * reads the bounds and grayed flags left by the last Draw, so hit-testing only works once a frame
 * has been drawn. Changes to blueprints either apply directly or go through confirmation popups
 * queued on MainUI.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Predestination
{
    public class PlanetScreenBlueprintWindow : Window
    {
        /// <summary>
        /// Clip region for the blueprint grid; every button is parented to it, and Draw copies its
        /// bounds from the colony window's mask each frame.
        /// </summary>
        ColouredUIElement modulePanelMask;
        ColouredUIElement metalIcon, energyIcon, energyIconNegative;
        ColouredUIElement header;
        public ColouredUIElement line, saveBlueprintButton;

        public int blueprintwhichIsMine;

        public Colony colony;
        public List<ColouredUIElement> blueprintButtonsCustom, blueprintUpdateButtons, blueprintDeleteButtons, blueprintButtons;

        public Planet planet;

        ColouredUIElement foodIcon, mineralIcon, uraniumIcon, researchIcon, coalIcon;
        ColouredUIElement foodIconOff, mineralIconOff, uraniumIconOff, researchIconOff, coalIconOff;

        /// <summary>
        /// Off-screen and on-screen rectangles for the window; both share the background image's
        /// size and vertical centring.
        /// </summary>
        Rectangle activeBounds, inactiveBounds;

        public Scrollbar scrollbar;

        /// <summary>
        /// The windowName argument is not passed on; the base window is always created as
        /// "PlanetColony".
        /// </summary>
        public PlanetScreenBlueprintWindow(string windowName, int topLeftX, int topLeftY, int width, int height)
            : base("PlanetColony", topLeftX, topLeftY, width, height)
        {
            metalIcon = new ColouredUIElement("", "metalicon", "", 0, 0);
            energyIcon = new ColouredUIElement("", "powericonon", "", 0, 0);
            energyIconNegative = new ColouredUIElement("", "powericonoff", "", 0, 0);

            foodIcon = new ColouredUIElement("", "foodicon", "", 0, 0);
            foodIconOff = new ColouredUIElement("", "foodiconoff", "", 0, 0);
            mineralIcon = new ColouredUIElement("", "mineralicon", "", 0, 0);
            mineralIconOff = new ColouredUIElement("", "mineraliconoff", "", 0, 0);
            uraniumIcon = new ColouredUIElement("", "uraniumicon", "", 0, 0);
            uraniumIconOff = new ColouredUIElement("", "uraniumiconoff", "", 0, 0);
            coalIcon = new ColouredUIElement("", "coalicon", "", 0, 0);
            coalIconOff = new ColouredUIElement("", "coaliconoff", "", 0, 0);
            researchIcon = new ColouredUIElement("", "researchicon", "", 0, 0);
            researchIconOff = new ColouredUIElement("", "researchiconoff", "", 0, 0);

            header = new ColouredUIElement("", @"PlanetScreen\Territory Header White", "", 0, 0);
            // Created at the window's bottom-left, then shifted up by its own height so that its
            // bottom edge lines up with the window's bottom edge.
            modulePanelMask = new ColouredUIElement("", @"\PlanetScreen\panelmask", "", bounds.Left, bounds.Bottom);
            modulePanelMask.MoveBy(0, -modulePanelMask.bounds.Height);

            // The scrollbar keeps a reference to the mask; Draw reassigns it every frame because
            // the mask's bounds are replaced there.
            scrollbar = new Scrollbar(modulePanelMask, 0, Scrollbar.ScrollbarType.LeftWithAngle);

            line = new ColouredUIElement(@"\PlanetScreen\Line", topLeftX, topLeftY + 100);
            line.forceableMouseOver = true;

            blueprintButtonsCustom = new List<ColouredUIElement>();
            blueprintUpdateButtons = new List<ColouredUIElement>();
            blueprintDeleteButtons = new List<ColouredUIElement>();
            blueprintButtons = new List<ColouredUIElement>();

            // X is one pixel past the right screen edge, which keeps the whole window out of view;
            // Y centres the background image vertically.
            inactiveBounds.X = GameOptions.screenWidth + 1;
            inactiveBounds.Y = (GameOptions.screenHeight - background.whiteImage.Height) / 2;
            inactiveBounds.Width = background.whiteImage.Width;
            inactiveBounds.Height = background.whiteImage.Height;

            // Only three quarters of the scaled width slides onto the screen. For example, a 1920
            // screen, a 400-pixel image and uiScale 1 give X = 1920 - 300 = 1620.
            activeBounds.X = GameOptions.screenWidth - (int)(background.whiteImage.Width * 0.75f * Shared.uiScale);
            activeBounds.Y = inactiveBounds.Y;
            activeBounds.Width = inactiveBounds.Width;
            activeBounds.Height = inactiveBounds.Height;
            // Both the current and final bounds start at the active rectangle, so the window
            // begins in its shown position rather than sliding in.
            bounds = activeBounds;
            finalBounds = activeBounds;
        }

        /// <summary>
        /// Binds the window to one colony of a planet and rebuilds its contents. The checks run
        /// after the planet field is updated: if any fails, the method returns without setting
        /// activated, and colony keeps its previous value.
        /// </summary>
        public void Activate(Planet planet, int colonyNumber)
        {
            // The scroll position is reset only when a different planet is shown. Switching
            // colonies on the same planet keeps the current offset.
            bool scrollbarReset = (this.planet != planet);
            this.planet = planet;

            if (this.planet == null)
                return;
            if (!this.planet.exists)
                return;
            if (this.planet.owner != Level.myRace)
                return;
            if (this.planet.colonies == null)
                return;
            // colonyNumber must be a valid index; a count of 2 accepts 0 and 1 only.
            if (this.planet.colonies.Count <= colonyNumber)
                return;
            if (this.planet.colonies[colonyNumber] == null)
                return;

            colony = planet.colonies[colonyNumber];
            // The list must exist before BuildScrollbar runs, since the scrollbar is sized against
            // the buttons just created.
            BuildBlueprintList();
            scrollbar.BuildScrollbar(scrollbarReset, Scrollbar.ScrollbarType.NoChange);
            activated = true;
        }

        /// <summary>
        /// Throws away all buttons and makes fresh ones each time it runs. Feasibility flags are
        /// settled before any button is made, so grayed state and tooltips see the current result.
        /// </summary>
        void BuildBlueprintList()
        {
            List<ColonyBlueprint> blueprintList = Level.races[Level.myRace].GetBlueprints();
            PruneBlueprintList(blueprintList);

            ColouredUIElement button = new ColouredUIElement(@"PlanetScreen\Blueprint Button", 0, 0);

            blueprintButtonsCustom.Clear();
            blueprintButtons.Clear();
            blueprintUpdateButtons.Clear();
            blueprintDeleteButtons.Clear();

            // The loop starts at 1, so the blueprint at index 0 of the race's list never gets a
            // button.
            for (int i = 1; i < blueprintList.Count; i++)
            {
                ColouredUIElement temp = new ColouredUIElement(@"PlanetScreen\Small Territory Icon", 0, 0);
                temp.parent = modulePanelMask;
                // The tag is the only link from a button back to its blueprint; HandleInput and
                // the draw methods cast it back to ColonyBlueprint.
                temp.tag = blueprintList[i];
                temp.mouseoverOnActivatedAndMouseover = true;

                if (blueprintList[i].impossible)
                    temp.grayedOut = true;
                MainUI.tooltips.Register(temp, blueprintList[i], TooltipWindow.TooltipType.PlanetTooltipBlueprint);

                if (blueprintList[i].autoGenerated)
                    blueprintButtons.Add(temp);
                else
                {
                    blueprintButtonsCustom.Add(temp);

                    ColouredUIElement temp2 = new ColouredUIElement(@"PlanetScreen\Blueprint Update", 0, 0);
                    temp2.parent = modulePanelMask;
                    if (blueprintList[i].autoGenerated)
                    {
                        temp2.grayedOut = true;
                        temp2.visible = false;
                    }
                    blueprintUpdateButtons.Add(temp2);
                    MainUI.tooltips.Register(temp2, "Update Blueprint", "Update the blueprint with the current city's layout. The changes will be relayed throughout your empire.");

                    ColouredUIElement temp3 = new ColouredUIElement(@"PlanetScreen\Blueprint Delete", 0, 0);
                    temp3.parent = modulePanelMask;
                    if (blueprintList[i].autoGenerated)
                    {
                        temp3.grayedOut = true;
                        temp3.visible = false;
                    }
                    blueprintDeleteButtons.Add(temp3);
                    MainUI.tooltips.Register(temp3, "Delete Blueprint", "Delete this blueprint. Any cities throughout your empire using this blueprint will switch to using no blueprint.");
                }
            }

            // Rebuilt with the list; the same image is used for the grid cells, so its height also
            // serves as the row height in the draw methods.
            saveBlueprintButton = new ColouredUIElement(@"PlanetScreen\Small Territory Icon", 0, 0);
        }

        /// <summary>
        /// Sets each blueprint's impossible flag by testing whether this colony could build every
        /// building the blueprint contains. It works against a freshly generated hex layout and
        /// then puts the real hexes back.
        /// </summary>
        void PruneBlueprintList(List<ColonyBlueprint> blueprintList)
        {
            // Only the array reference is kept; the later restore depends on GenerateBuildingHexes
            // putting a new array on the colony rather than changing this one in place.
            Colony.BuildingHex[] buildingHexesOriginal = colony.buildingHexes;

            // Turn off all the buildings so you can calc them correctly vs the other blueprints
            colony.GenerateBuildingHexes();
            // Building options are worked out against the cleared layout before CanBuildMore is
            // consulted, so the checks measure each blueprint from an empty city rather than on
            // top of the current buildings.
            List<Building> buildingOptions = colony.WorkOutBuildingOptions(false);

            for (int i = 0; i < blueprintList.Count; i++)
            {
                bool possible = true;

                List<Building> buildingList = blueprintList[i].GetBlueprintBuildingList();
                // Entries whose hexIndex is 84 are removed before the feasibility test; j is
                // stepped back so the entry that moves into slot j is not skipped.
                for (int j = 0; j < buildingList.Count; j++)
                    if (buildingList[j].hexIndex == 84) { buildingList.RemoveAt(j--); }

                // One building that fails CanBuildMore for the planet's owner marks the whole
                // blueprint impossible. An empty list leaves it possible.
                for (int j = 0; j < buildingList.Count; j++)
                    if (!colony.CanBuildMore(buildingList[j], planet.owner))
                        possible = false;

                blueprintList[i].impossible = !possible;
            }

            // The original hexes go back first and the options are worked out again. The return
            // value is discarded, so the call is made only for its effect on the colony's state
            // after the temporary layout.
            colony.buildingHexes = buildingHexesOriginal;
            colony.WorkOutBuildingOptions(false);
        }

        /// <summary>
        /// Rebuilds the buttons for the current planet and colony without changing which colony is
        /// shown. The scroll offset is left as it is.
        /// </summary>
        public void Refresh()
        {
            if (planet == null)
                return;
            if (colony == null)
                return;

            if (!planet.exists)
                return;
            if (planet.owner != Level.myRace)
                return;
            if (planet.colonies == null)
                return;

            BuildBlueprintList();
            scrollbar.BuildScrollbar(false, Scrollbar.ScrollbarType.NoChange);
        }

        /// <summary>
        /// Returns 0 without handling anything when there is no valid owned colony or while a
        /// dialog popup is open or animating. Otherwise it acts on a click over the grid and then
        /// defers to the base window. scrolldif is not forwarded.
        /// </summary>
        public int HandleInput(bool click, bool clickRelease, bool rightclick, bool rightmousedown, bool leftmousedown, int x, int y, int xdif, int ydif, int scrolldif)
        {
            if (planet == null)
                return 0;
            if (colony == null)
                return 0;
            if (!planet.exists)
                return 0;
            if (planet.owner != Level.myRace)
                return 0;
            if (planet.colonies == null)
                return 0;
            if (MainUI.dialogPopup.animating || MainUI.dialogPopup.isActive)
                return 0;

            // Clicks are ignored while the planet screen is zooming.
            if (click && modulePanelMask.Contains(x, y) && !PlanetScreen.instance.zooming)
            {
                // The loops only pick a blueprint to apply or delete. The action happens after
                // both loops, so the lists are not changed while they are being walked. If several
                // buttons match, the last one wins.
                ColonyBlueprint blueprintApplied = null;
                ColonyBlueprint blueprintDeleted = null;

                if (modulePanelMask.Contains(x, y))
                {
                    for (int i = 0; i < blueprintButtonsCustom.Count; i++)
                    {
                        ColonyBlueprint blueprint = (ColonyBlueprint)blueprintButtonsCustom[i].tag;

                        // The delete icon and the update strip sit inside the custom button's
                        // bounds, so they are tested first. The else keeps a click on either from
                        // also applying the blueprint.
                        if (blueprintDeleteButtons[i].bounds.Contains(x, y))
                        {
                            if (click && !blueprintDeleteButtons[i].grayedOut)
                                blueprintDeleted = blueprint;
                        }
                        else if (blueprintUpdateButtons[i].bounds.Contains(x, y))
                        {
                            // Only the confirmation dialog is opened here; the actual overwrite
                            // happens wherever the OverwriteBlueprint popup result is handled. The
                            // dialog is not shown while any tutorial popup is queued.
                            if (click && !blueprintUpdateButtons[i].grayedOut)
                            {
                                if (TutorialPopup.tutorials.Count == 0)
                                    OpenOverwriteBlueprintDialog(blueprint);
                            }
                        }

                        else if (blueprintButtonsCustom[i].bounds.Contains(x, y) && click && !blueprint.impossible && !blueprintButtonsCustom[i].grayedOut
                            && colony.upgradingToBlueprint == null && colony.blueprint != blueprint)
                        { blueprintApplied = blueprint; }
                    }
                    for (int i = 0; i < blueprintButtons.Count; i++)
                    {
                        ColonyBlueprint blueprint = (ColonyBlueprint)blueprintButtons[i].tag;

                        if (blueprintButtons[i].bounds.Contains(x, y) && click && !blueprint.impossible && !blueprintButtons[i].grayedOut
                            && colony.upgradingToBlueprint == null && colony.blueprint != blueprint)
                        { blueprintApplied = blueprint; }
                    }
                    // The save button opens its naming dialog whatever its grayed state is.
                    if (saveBlueprintButton.Contains(x, y))
                        OpenSaveNewBlueprintAsDialog(colony);
                }

                // Deletion needs no confirmation. DeleteBlueprint also rebuilds every button list.
                if (blueprintDeleted != null)
                    DeleteBlueprint(blueprintDeleted);

                if (blueprintApplied != null)
                {
                    // Always false here, so ApplyBlueprint is never asked for an instant clean
                    // from this window.
                    bool instantClean = false;

                    #region check for buildings in the way

                    bool badBuildingOverride = false;

                    List<Building> blueprintBuildings = blueprintApplied.GetBlueprintBuildingList();
                    List<Building> currentBuildings = colony.BuildingList();

                    // Any shared hex is enough. For example, a blueprint building on hex 12 and an
                    // existing building on hex 12 send the player to the upgrade dialog instead of
                    // a direct apply.
                    for (int i = 0; i < blueprintBuildings.Count; i++)
                    {
                        for (int j = 0; j < currentBuildings.Count; j++)
                        {
                            if (currentBuildings[j].hexIndex == blueprintBuildings[i].hexIndex)
                            {
                                badBuildingOverride = true;
                            }
                        }
                    }
                    #endregion

                    if (blueprintApplied.impossible)
                        Sound.Play("error");

                    else if (!badBuildingOverride)
                        colony.ApplyBlueprint(blueprintApplied, instantClean, false, false);

                    else
                    {
                        // The upgrade goes through a confirmation popup that shows cost and time.
                        // When tutorials are queued, nothing happens at all.
                        if (TutorialPopup.tutorials.Count == 0)
                            OpenOverwriteByBlueprintDialog(blueprintApplied);
                    }
                }
            }

            // Any mouse press inside the window's bounds is recorded as an interaction with a
            // menu, whether or not a button was hit.
            if (bounds.Contains(x, y))
            {
                if (click || leftmousedown || rightclick || rightmousedown)
                {
                    Shared.interactedWithMenu = true;
                }
            }

            return base.HandleInput(click, clickRelease, rightclick, rightmousedown, leftmousedown, x, y, xdif, ydif);
        }

        /// <summary>
        /// Removes the blueprint from the player's race list, then walks every star and planet.
        /// Each colony on a planet the player owns that uses this blueprint breaks away from it.
        /// </summary>
        void DeleteBlueprint(ColonyBlueprint blueprint)
        {
            // Cities using the blueprint keep their buildings and switch to no blueprint.
            Level.races[Level.myRace].GetBlueprints().Remove(blueprint);
            for (int i = 0; i < Level.galaxy.stars.Count; i++)
                for (int j = 0; j < Level.galaxy.stars[i].planets.Count; j++)
                    if (Level.galaxy.stars[i].planets[j].owner == Level.myRace)
                        foreach (Colony other in Level.galaxy.stars[i].planets[j].colonies)
                            if (other.blueprint == blueprint)
                                other.BreakFromBlueprint();
            // Rebuilding is required because the button lists still hold the deleted blueprint and
            // would no longer match the race's list.
            Refresh();
        }

        /// <summary>
        /// Queues a confirmation popup. The Yes button carries the blueprint as its value, so
        /// whatever handles OverwriteBlueprint results receives the blueprint to overwrite.
        /// </summary>
        void OpenOverwriteBlueprintDialog(ColonyBlueprint blueprint)
        {
            MainUI.PopupInfo popup = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.OverwriteBlueprint);
            popup.AddTitle("Overwrite Blueprint?", 16f, true);
            popup.AddText("You are about to save over the " + blueprint.GetBlueprintName()
                + " blueprint with the current city layout on the screen. All cities across your empire that are using this blueprint will automatically update to the new design. \n \n Would you like to proceed?", 12f, true, 0.2f, 0.6f);
            popup.AddLeftButton("Yes", blueprint);
            popup.AddRightButton("Cancel", DialogResult.CANCEL);
            MainUI.AddPopupToOpenedQueue(popup);
        }
        /// <summary>
        /// The cost and turn count are worked out for the colony held by the planet screen's
        /// blueprint window, using that colony's current buildings. The Yes button carries the
        /// blueprint to upgrade to.
        /// </summary>
        void OpenOverwriteByBlueprintDialog(ColonyBlueprint blueprint)
        {
            int upgradeTime = blueprint.WorkOutUpgradeTime(PlanetScreen.instance.colonyWindow.blueprintWindow.colony);
            int cost = blueprint.CalculateNetBuildingCost(PlanetScreen.instance.colonyWindow.blueprintWindow.colony.BuildingList());
            MainUI.PopupInfo popup = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.OverwriteByBlueprint);
            popup.AddTitle("Upgrade to Blueprint?", 16f, true);
            popup.AddText("Upgrading to this blueprint will cost " + cost + " metal and take " + upgradeTime
                + " turns to complete once upgrading begins. The existing buildings will continue to function as normal until the upgrade is complete. \n \n Would you like to proceed?", 14f, true, 0.15f, 0.6f);
            popup.AddLeftButton("Yes", blueprint);
            popup.AddRightButton("Cancel", DialogResult.CANCEL);
            MainUI.AddPopupToOpenedQueue(popup);
        }
        /// <summary>
        /// The popup has a typing area for the name. The Confirm button carries the colony whose
        /// layout is to be saved.
        /// </summary>
        void OpenSaveNewBlueprintAsDialog(Colony colony)
        {
            MainUI.PopupInfo popup = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.SaveNewBlueprintAs);
            popup.AddTitle("Save New City Blueprint", 16f, true);
            popup.AddText("Enter a name for this blueprint:", 12f, true, 0.2f, 0.4f);
            popup.AddTypingArea(0.5f, 0.8f);
            popup.AddLeftButton("Confirm", colony);
            popup.AddRightButton("Cancel", DialogResult.CANCEL);
            MainUI.AddPopupToOpenedQueue(popup);
        }

        /// <summary>
        /// Snaps the window to the resource window's final rectangle, starts an animation to that
        /// same rectangle over the configured frame count, and marks the window as closing.
        /// </summary>
        public override void Close(int frames)
        {
            bounds = new Rectangle(PlanetScreen.instance.resourceWindow.finalBounds.X, PlanetScreen.instance.resourceWindow.finalBounds.Y,
                PlanetScreen.instance.resourceWindow.finalBounds.Width, PlanetScreen.instance.resourceWindow.finalBounds.Height);
            AnimateTo(GameOptions.timerWindowAnimationFrames, new Rectangle(PlanetScreen.instance.resourceWindow.finalBounds.X, PlanetScreen.instance.resourceWindow.finalBounds.Y,
                PlanetScreen.instance.resourceWindow.finalBounds.Width, PlanetScreen.instance.resourceWindow.finalBounds.Height));
            closing = true;
        }

        /// <summary>
        /// Keeps the mask pinned to the window's bottom-left while it moves. It also aligns custom
        /// buttons at 45 pixels past the final left edge, keeping their vertical position. Draw
        /// repositions these buttons again on the next frame.
        /// </summary>
        public override void Animate()
        {
            int left = bounds.X;
            int top = 30;
            int pt = 0;

            modulePanelMask.Move(bounds.X, bounds.Bottom - modulePanelMask.bounds.Height);

            foreach (ColouredUIElement blueprint in blueprintButtonsCustom)
            {
                blueprint.Move(finalBounds.X + 45, blueprint.bounds.Y);
                pt++;
            }

            base.Animate();
        }

        public void Draw(float alpha, ref Color alphaWhite, ref Color alphaRed, ref Color alphauiColour)
        {
            // The grid clips to the same region as the colony window. The scrollbar and the clip
            // reset must follow this line so they use the copied bounds.
            modulePanelMask.bounds = PlanetScreen.instance.colonyWindow.modulePanelMask.bounds;
            scrollbar.modulePanelMask = modulePanelMask;
            ColouredUIElement.ResetScrollbar();

            // Base unit for all spacing, scaled with the UI. At uiScale 1.5 it is 15, so the grid
            // starts 60 pixels right of the mask and 30 pixels below its top, minus the scroll
            // offset.
            int ten = (int)(10 * Shared.uiScale);
            int x = modulePanelMask.bounds.X + ten * 4;
            int y = modulePanelMask.bounds.Y - scrollbar.moduleListScrollOffset + ten * 2;

            int centreX = x + header.bounds.Width / 2;

            int pt = 0;

            // x, y and pt are passed by reference, so the player-designed section starts below
            // wherever the auto-updating section ended.
            DrawBlueprintButtonsAuto(centreX, ten, ref x, ref y, ref alphaWhite, ref pt);
            DrawBlueprintButtons(centreX, ten, ref x, ref y, ref alphaWhite, ref pt);

            scrollbar.Draw(alphaWhite);
        }

        public void DrawWindows(float alpha, ref Color alphaWhite, ref Color alphaRed, ref Color alphauiColour)
        {
        }

        /// <summary>
        /// Clears the stencil buffer, draws the mask image into it, and reopens the sprite batch in
        /// stencil-test mode. Draws that follow are then limited to the mask's shape until the
        /// batch is ended.
        /// </summary>
        private void DrawModulePanelMask()
        {
            SpriteBatchXNA.End();
            Shared.Device.Clear(ClearOptions.Stencil, Color.Black, 0, 0);
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilMaskDraw, SpriteSortMode.Immediate, SpriteBatchXNA.alphaTestEffect); // Begin stencil region
            SpriteBatchXNA.Draw(modulePanelMask.whiteImage, modulePanelMask.bounds, Color.White);
            SpriteBatchXNA.End();
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Immediate); // End stencil region
        }

        void DrawBlueprintButtonsAuto(int centreX, int ten, ref int x, ref int y, ref Color white, ref int pt)
        {
            if (blueprintButtons.Count == 0)
                return;

            x = centreX - header.bounds.Width / 2;
            header.Move(x, y);
            header.Draw(white, white, 0);
            Shared.DrawText(14, true, "Auto-Updating Blueprints",
                new Vector2(header.bounds.Center.X, header.bounds.Center.Y), white, Shared.CentreAxis.bothAxes, true);
            y += header.bounds.Height + ten;

            pt = 0;

            for (int i = 0; i < blueprintButtons.Count; i++)
            {
                ColonyBlueprint blueprint = (ColonyBlueprint)blueprintButtons[i].tag;

                // Grayed state is worked out again every frame from feasibility and whether an
                // upgrade is running. HandleInput reads these flags on the next click.
                if (blueprint.impossible)
                    blueprintButtons[i].grayedOut = true;
                else
                    blueprintButtons[i].grayedOut = false;
                if (colony.upgradingToBlueprint != null)
                    blueprintButtons[i].grayedOut = true;

                if (blueprint.autoGenerated)
                {
                    blueprintButtons[i].Move(x, y);
                    blueprintButtons[i].Draw(white, white, 0);

                    Rectangle box = new Rectangle(blueprintButtons[i].bounds.X + ten, blueprintButtons[i].bounds.Y + ten,
                        blueprintButtons[i].bounds.Width - ten * 2, blueprintButtons[i].bounds.Height - ten * 2);
                    Shared.DrawTextInBox(12, true, blueprint.blueprintName ?? "", box, white, Shared.CentreAxis.bothAxes, true);

                    int cost = blueprint.CalculateNetBuildingCost(colony.BuildingList(false, false));

                    metalIcon.bounds = new Rectangle(blueprintButtons[i].bounds.X + ten * 2, blueprintButtons[i].bounds.Bottom - ten * 3,
                        ten * 2, ten * 2);

                    // Matching is by name, so a blueprint counts as active or upgrading when its
                    // name matches either of the colony's blueprints.
                    if (colony.blueprint != null && colony.blueprint.blueprintName == blueprint.blueprintName
                        ||
                        colony.upgradingToBlueprint != null && colony.upgradingToBlueprint.blueprintName == blueprint.blueprintName)
                    {
                        ScreenManager.AddHighlight(blueprintButtons[i], Shared.blue);

                        if (colony.upgradingToBlueprint != null)
                            Shared.DrawText(10, true, "(Upgrading)", new Vector2(blueprintButtons[i].bounds.Center.X, metalIcon.bounds.Y), white, Shared.CentreAxis.bothAxes, true);
                        else
                            Shared.DrawText(10, true, "(Active)", new Vector2(blueprintButtons[i].bounds.Center.X, metalIcon.bounds.Y), white, Shared.CentreAxis.bothAxes, true);
                    }
                    else
                    {
                        // The single metalIcon element is moved for each button and drawn next to
                        // the net metal cost of switching to this blueprint.
                        metalIcon.Draw(white, white, 0);
                        Shared.DrawText(10, true, "" + cost, new Vector2(metalIcon.bounds.Right + ten, metalIcon.bounds.Center.Y), white, Shared.CentreAxis.yAxis, true);
                    }
                }

                x += blueprintButtons[i].bounds.Width + ten * 2;
                // pt counts cells in this section. After the cells with pt 0, 1 and 2, the row is
                // full, so y moves down one row and x returns to the left margin.
                if (pt % 3 == 2)
                {
                    y += blueprintButtons[i].bounds.Height + ten;
                    x = centreX - header.bounds.Width / 2;
                }

                pt++;
            }

            // A partly filled last row still needs its height added, so the next section does not
            // overlap it. Five buttons leave pt at 5, and 5 % 3 is 2, so one more row is added.
            if (pt % 3 != 0)
                y += saveBlueprintButton.bounds.Height + ten;
        }

        /// <summary>
        /// Draws the player-designed section. The header always appears, and it is followed by the
        /// custom buttons and then the save button as one more cell in the same three-per-row grid.
        /// </summary>
        void DrawBlueprintButtons(int centreX, int ten, ref int x, ref int y, ref Color white, ref int pt)
        {
            x = centreX - header.bounds.Width / 2;
            header.Move(x, y);
            header.Draw(white, white, 0);
            Shared.DrawText(14, true, "Player-Designed Blueprints",
                new Vector2(header.bounds.Center.X, header.bounds.Center.Y), white, Shared.CentreAxis.bothAxes, true);
            y += header.bounds.Height + ten;

            pt = 0;

            for (int i = 0; i < blueprintButtonsCustom.Count; i++)
            {
                ColonyBlueprint blueprint = (ColonyBlueprint)blueprintButtonsCustom[i].tag;

                if (blueprint.impossible)
                    blueprintButtonsCustom[i].grayedOut = true;
                else
                    blueprintButtonsCustom[i].grayedOut = false;

                // While any upgrade is in progress, every custom button, including its update
                // strip and delete icon, is disabled for clicks.
                if (colony.upgradingToBlueprint != null)
                {
                    blueprintButtonsCustom[i].grayedOut = true;
                    blueprintDeleteButtons[i].grayedOut = true;
                    blueprintUpdateButtons[i].grayedOut = true;
                }

                List<Building> buildingList = colony.BuildingList(false, false);

                // A blueprint counts as up to date when it is the colony's active blueprint by
                // name and IsUpToDate agrees, or when the colony is currently upgrading to it.
                bool upToDate = ((colony.blueprint != null && colony.blueprint.blueprintName == blueprint.blueprintName && blueprint.IsUpToDate(colony))
                    ||
                    (colony.upgradingToBlueprint != null && colony.upgradingToBlueprint.blueprintName == blueprint.blueprintName));

                int cost = 0;
                // The cost is only worked out when it will be shown. Up-to-date blueprints show a
                // status label instead, so cost stays 0.
                if (!upToDate)
                    cost = blueprint.CalculateNetBuildingCost(buildingList);

                if (upToDate)
                {
                    blueprintUpdateButtons[i].grayedOut = true;
                    blueprintButtonsCustom[i].grayedOut = true;
                }

                blueprintButtonsCustom[i].Move(x, y);
                metalIcon.bounds = new Rectangle(blueprintButtonsCustom[i].bounds.Center.X, blueprintButtonsCustom[i].bounds.Bottom - ten * 3,
                    ten * 3, ten * 3);

                blueprintUpdateButtons[i].Move(blueprintButtonsCustom[i].bounds.X, blueprintButtonsCustom[i].bounds.Bottom - blueprintUpdateButtons[i].bounds.Height);

                blueprintButtonsCustom[i].Draw(white, white, 0);

                Rectangle box = new Rectangle(blueprintButtonsCustom[i].bounds.X + ten, blueprintButtonsCustom[i].bounds.Y + ten,
                    blueprintButtonsCustom[i].bounds.Width - ten * 2, blueprintButtonsCustom[i].bounds.Height - ten * 2 -
                    blueprintUpdateButtons[i].bounds.Height);
                Shared.DrawTextInBox(12, true, blueprint.blueprintName ?? "", box, white, Shared.CentreAxis.bothAxes, true);

                // Disabled by default and re-enabled only when the layout differs from the
                // blueprint. This also overrides the re-enable that would otherwise be needed
                // after the up-to-date check above.
                blueprintUpdateButtons[i].grayedOut = true;
                if (!upToDate)
                {
                    blueprintUpdateButtons[i].grayedOut = false;

                    // The strip becomes the bottom quarter of the button; a 120-pixel button gives
                    // a 30-pixel strip flush with its bottom edge. HandleInput tests this
                    // rectangle before the button itself.
                    blueprintUpdateButtons[i].bounds = new Rectangle(blueprintButtonsCustom[i].bounds.X, blueprintButtonsCustom[i].bounds.Bottom - blueprintButtonsCustom[i].bounds.Height / 4,
                        blueprintButtonsCustom[i].bounds.Width, blueprintButtonsCustom[i].bounds.Height / 4);
                    blueprintUpdateButtons[i].Draw(white, white, 0);

                    Shared.DrawText(10, true, "Update", new Vector2(blueprintUpdateButtons[i].bounds.Center.X, blueprintUpdateButtons[i].bounds.Center.Y), white, Shared.CentreAxis.bothAxes, true);
                }

                // The delete icon sits in the button's top-right corner and is drawn in every
                // state; only its grayed flag changes.
                blueprintDeleteButtons[i].Move(blueprintButtonsCustom[i].bounds.Right - blueprintDeleteButtons[i].bounds.Width, blueprintButtonsCustom[i].bounds.Y);
                blueprintDeleteButtons[i].Draw(white, white, 0);
                if (colony.blueprint != null && colony.blueprint.blueprintName == blueprint.blueprintName
                    ||
                    colony.upgradingToBlueprint != null && colony.upgradingToBlueprint.blueprintName == blueprint.blueprintName)
                {
                    ScreenManager.AddHighlight(blueprintButtonsCustom[i], Shared.blue);

                    if (colony.upgradingToBlueprint != null)
                        Shared.DrawText(10, true, "(Upgrading)", new Vector2(blueprintButtonsCustom[i].bounds.Center.X, metalIcon.bounds.Y), white, Shared.CentreAxis.bothAxes, true);
                    else
                        Shared.DrawText(10, true, "(Active)", new Vector2(blueprintButtonsCustom[i].bounds.Center.X, metalIcon.bounds.Y), white, Shared.CentreAxis.bothAxes, true);
                }
                else
                {
                    // The cost icon is drawn just above the update strip, so it stays clear of the
                    // strip when the strip appears.
                    metalIcon.DrawAt(white, GameOptions.uiColour, new Rectangle(blueprintButtonsCustom[i].bounds.X + ten * 3, blueprintButtonsCustom[i].bounds.Bottom - ten * 3 - blueprintUpdateButtons[i].bounds.Height, ten * 3, ten * 3));
                    Shared.DrawText(10, true, "" + cost, new Vector2(metalIcon.bounds.Right + ten, metalIcon.bounds.Center.Y), white, Shared.CentreAxis.yAxis, true);
                }

                x += blueprintButtonsCustom[i].bounds.Width + ten * 2;
                if (pt % 3 == 2)
                {
                    y += blueprintButtonsCustom[i].bounds.Height + ten;
                    x = centreX - header.bounds.Width / 2;
                }

                pt++;
            }

            saveBlueprintButton.parent = modulePanelMask;
            // Saving as a new blueprint is shown as unavailable when the colony has no blueprint.
            saveBlueprintButton.grayedOut = (colony.blueprint == null);
            saveBlueprintButton.Move(x, y);
            saveBlueprintButton.Draw(white, white, 0);

            Rectangle smallBox = new Rectangle(saveBlueprintButton.bounds.X + ten, saveBlueprintButton.bounds.Y + ten,
                saveBlueprintButton.bounds.Width - ten * 2, saveBlueprintButton.bounds.Height - ten * 2);
            Shared.DrawTextInBox(12, true, "Save as New \n Blueprint", smallBox, white, Shared.CentreAxis.bothAxes, true);

            x += saveBlueprintButton.bounds.Width + ten * 2;
            // The save button takes a grid cell like any blueprint, so it also wraps the row after
            // a third cell.
            if (pt % 3 == 2)
            {
                y += saveBlueprintButton.bounds.Height + ten;
                x = centreX - header.bounds.Width / 2;
            }
            pt++;

            // Same trailing-row rule as the auto section. For example, two custom buttons plus the
            // save button fill a row exactly (pt 3), and no extra height is added.
            if (pt % 3 != 0)
                y += saveBlueprintButton.bounds.Height + ten;
        }
    }
}
