/*
 * Shows the results pane after a fleet battle, whether fought live or auto-resolved, and hands out
 * salvage, research, money and XP. Open records the battle's end state, splits the ships into
 * friendly and enemy sides, and has BuildShipList lay out a grid of buttons. Each button's tag
 * object decides what a click does: "RP"/"BC" strings, Technology, Ship, ShipCaptain, CrewMember,
 * or a Model once claimed. HandleInput must run every frame: it advances the opening animations,
 * fades the reward text, routes clicks to ClickButton and closes through Shared.CloseFleetCombat.
 * Draw rebuilds each button's on-screen rectangle under the scrollbar offset, clips the grid with
 * a stencil mask, then draws models, portraits and messages; both methods return at once while
 * open is false.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using static Predestination.GraphicsStates;

namespace Predestination
{
    public class FleetCombatVictoryWindow
    {
        /// <summary>
        /// Pane behind everything; its activated and animating flags gate both input and drawing,
        /// and its finalBounds anchors every other element's position.
        /// </summary>
        public ColouredUIElement background;
        /// <summary>
        /// The three result banners share one layout; Open starts the animation of only the one
        /// that matches the outcome, so the other two stay inactive and are never drawn.
        /// </summary>
        public ColouredUIElement victoryImage;
        public ColouredUIElement doubleKOImage;
        public ColouredUIElement defeatImage;
        /// <summary>
        /// Draw relabels this button each frame: "Salvage All" while any reward button is
        /// unclaimed, otherwise "Exit Combat".
        /// </summary>
        public ColouredUIElement closeButton;
        /// <summary>
        /// Set by Open from whichever fleet Level.myRace owns; PickTechnology reads enemyShips, and
        /// Draw takes the faction colour and portrait images from the owner of friendlyShips[0].
        /// </summary>
        List<Ship> friendlyShips;
        List<Ship> enemyShips;
        /// <summary>
        /// Same XP amount handed to every captain and crew member button; it is worked out once per
        /// battle in BuildShipList.
        /// </summary>
        int xpGained;

        /// <summary>
        /// Holds every reward button, not only enemy ships: bonus resources, technologies, wrecks
        /// on both sides, and surviving captains and crew. An index into this list is what
        /// appearingTextButton stores.
        /// </summary>
        List<ColouredUIElement> enemyShipButtons;

        VictoryCondition outcome;

        /// <summary>
        /// Claimed "BC" and "RP" buttons have their tag swapped to these models, so
        /// DrawShipModelsOnButtons shows a spinning coin or star in place of the text tag.
        /// </summary>
        Model cashmodel;
        Model metalmodel;
        Model researchModel;

        /// <summary>
        /// Three parallel lists with one entry per reward message: the text, its fade-in alpha, and
        /// the index of the button it is drawn over. ClickButton always appends to all three
        /// together, so they stay the same length.
        /// </summary>
        List<string> appearingText;
        List<float> appearingTextAlpha;
        List<int> appearingTextButton;

        public bool open;

        ColouredUIElement header;
        /// <summary>
        /// box supplies the grid's button size and is reused as a scratch rectangle while portraits
        /// are drawn; boxBottom is the XP strip moved under each portrait.
        /// </summary>
        ColouredUIElement box;
        ColouredUIElement bigbox;
        ColouredUIElement boxBottom;
        ColouredUIElement bigboxBottom;

        /// <summary>
        /// Stencil shape that the button grid is clipped to; the scrollbar is built on it, and the
        /// buttons take it as their parent in Draw.
        /// </summary>
        ColouredUIElement modulePanelMask;

        /// <summary>
        /// Battle end state kept from Open until the close click passes it to
        /// Shared.CloseFleetCombat; the live overload copies it from FleetCombat.instance, the
        /// auto-resolve overload from its arguments.
        /// </summary>
        Fleet endAttackFleet;
        Fleet endDefendFleet;
        Planet endPlanet;
        List<Ship> endShips;
        TemporalRift endRift;

        bool inFleetCombat;

        /// <summary>
        /// Its moduleListScrollOffset is subtracted from every button's Y in Draw, which is what
        /// scrolls the grid.
        /// </summary>
        public Scrollbar scrollbar;

        public enum VictoryCondition { Victory, Defeat, DoubleKO }

        /// <summary>
        /// Builds every element once; Open later only resets and re-animates them.
        /// </summary>
        public FleetCombatVictoryWindow()
        {
            appearingText = new List<string>();
            appearingTextAlpha = new List<float>();
            appearingTextButton = new List<int>();

            background = new ColouredUIElement("FleetCombat\\Victory Pane",
                GameOptions.screenWidth / 2, GameOptions.screenHeight / 2);
            background.Centre();
            // The pane is centred first, so finalBounds keeps its full-size placement. Then bounds
            // and originalBounds collapse to a zero-size rectangle at screen centre, which Open
            // restores before each opening animation.
            background.bounds = new Rectangle(GameOptions.screenWidth / 2,
                GameOptions.screenHeight / 2, 0, 0);
            background.originalBounds = new Rectangle(GameOptions.screenWidth / 2,
                GameOptions.screenHeight / 2, 0, 0);
            background.forceableMouseOver = true;
            background.framesCalc = 30;

            // Banners sit at the centre of the pane's top edge and are collapsed to zero size in
            // the same way as the pane.
            victoryImage = new ColouredUIElement("", "FleetCombat\\Victory Image", "",
                background.finalBounds.Center.X, background.finalBounds.Top);
            victoryImage.Centre();
            victoryImage.bounds = new Rectangle(background.finalBounds.Center.X,
                background.finalBounds.Top, 0, 0);
            victoryImage.originalBounds = new Rectangle(background.finalBounds.Center.X,
                background.finalBounds.Top, 0, 0);
            victoryImage.forceableMouseOver = true;
            victoryImage.framesCalc = 30;

            doubleKOImage = new ColouredUIElement("", "FleetCombat\\Double KO Image", "",
                background.finalBounds.Center.X, background.finalBounds.Top);
            doubleKOImage.Centre();
            doubleKOImage.bounds = new Rectangle(background.finalBounds.Center.X,
                background.finalBounds.Top, 0, 0);
            doubleKOImage.originalBounds = new Rectangle(background.finalBounds.Center.X,
                background.finalBounds.Top, 0, 0);
            doubleKOImage.forceableMouseOver = true;
            doubleKOImage.framesCalc = 30;

            defeatImage = new ColouredUIElement("", "FleetCombat\\Defeat Image", "",
                background.finalBounds.Center.X, background.finalBounds.Top);
            defeatImage.Centre();
            defeatImage.bounds = new Rectangle(background.finalBounds.Center.X,
                background.finalBounds.Top, 0, 0);
            defeatImage.originalBounds = new Rectangle(background.finalBounds.Center.X,
                background.finalBounds.Top, 0, 0);
            defeatImage.forceableMouseOver = true;
            defeatImage.framesCalc = 30;

            // Initial spot is 260 by 80 scaled units in from the pane's bottom-right corner; Draw
            // moves it to 60 units from the bottom once the pane is open.
            closeButton = new ColouredUIElement("FleetCombat\\Close Button",
                background.finalBounds.Right - (int)(260 * Shared.uiScale),
                background.finalBounds.Bottom - (int)(80 * Shared.uiScale));
            closeButton.AddText(14, "Exit Combat", Color.White, Color.White);

            enemyShipButtons = new List<ColouredUIElement>();

            cashmodel = Shared.Content.Load<Model>("Models\\coin");
            metalmodel = Shared.Content.Load<Model>("Models\\scaffolding");
            researchModel = Shared.Content.Load<Model>("Models\\rpstar");
            researchModel.Tag = "nodepthbufferwhiteemissive";

            header = new ColouredUIElement("", "PlanetScreen\\Territory Header White", "", 0, 0);
            box = new ColouredUIElement("PlanetScreen\\Tiny Territory Icon");
            boxBottom = new ColouredUIElement("XP Button");
            bigbox = new ColouredUIElement("PlanetScreen\\Small Territory Icon");
            bigboxBottom = new ColouredUIElement("XP Button Big");

            modulePanelMask = new ColouredUIElement("", "FleetCombat\\Victory Pane Mask", "", 0, 0);

            // The scrollbar is tied to the mask element; Open rebuilds it after the buttons exist.
            scrollbar = new Scrollbar(modulePanelMask, 0, Scrollbar.ScrollbarType.LeftWithAngle);

            open = false;
        }

        /// <summary>
        /// Opens the pane for a live FleetCombat battle. The end state is read from
        /// FleetCombat.instance, and rift scanner modules on surviving friendly ships add data
        /// disks.
        /// </summary>
        public void Open(Fleet defender, Fleet attacker, int wrecks, int technologies, int datadisks, int bonusRP, int bonusMoneyBags, int bonusXP, VictoryCondition victoryType, bool rift)
        {
            // A second call while the pane is open is ignored, so the first battle's rewards stand
            // until the pane is closed.
            if (open == true)
            {
                return;
            }

            // New message lists so that text from a previous battle is not drawn over the new
            // buttons; BuildShipList replaces the button list in the same way.
            appearingText = new List<string>();
            appearingTextAlpha = new List<float>();
            appearingTextButton = new List<int>();

            open = true;

            inFleetCombat = true;

            // Captured now rather than at close time, so closing hands Shared.CloseFleetCombat the
            // fleets, planet, ships and rift of the battle this pane shows.
            endAttackFleet = FleetCombat.instance.attackingFleet;
            endDefendFleet = FleetCombat.instance.defendingFleet;
            endPlanet = FleetCombat.instance.planet;
            endShips = FleetCombat.instance.ships;
            endRift = FleetCombat.instance.rift;

            // The defender is checked first, so if Level.myRace owned both fleets the defender's
            // ships would count as friendly.
            if (defender.owner == Level.myRace)
            {
                friendlyShips = defender.ships;
                enemyShips = attacker.ships;
            }
            else if (attacker.owner == Level.myRace)
            {
                friendlyShips = attacker.ships;
                enemyShips = defender.ships;
            }
            else
            {
                // Player not involved. Currently does nothing.
            }


            // With astronomy research enabled, a battle at a rift adds two data disks; on a
            // victory each disk becomes its own RP button.
            if (Level.races[Level.myRace].enableAstronomyResearch == true && rift == true) { datadisks += 2; }
            // Only Alive friendly ships count. Each RiftScanner passive adds its strength
            // truncated to an int, so a strength of 1.5 adds one disk and two such modules add
            // two.
            for (int i = 0; i < friendlyShips.Count; i++)
			{
                if (friendlyShips[i].state == Ship.ShipState.Alive)
                {
                    for (int j = 0; j < friendlyShips[i].modules.Count; j++)
                    {
                        for (int k = 0; k < friendlyShips[i].modules[j].passiveEffect.Count; k++)
                        {
                            if (friendlyShips[i].modules[j].passiveEffect[k] == Module.PassiveEffect.RiftScanner)
                            {
                                datadisks += (int)friendlyShips[i].modules[j].effectStrengthPassive[k];
                            }
                        }
                    }
                }
			}

            // BuildShipList creates the buttons and sets xpGained; the scrollbar is rebuilt only
            // after the buttons exist.
            int height = this.BuildShipList(victoryType, wrecks, technologies, datadisks, bonusRP, bonusMoneyBags, bonusXP);
            scrollbar.BuildScrollbar(true, Scrollbar.ScrollbarType.NoChange);

            // The pane is reset to its collapsed rectangle, with progress 0 and activated false,
            // before StartAnimating, so every opening replays from nothing instead of resuming a
            // finished animation.
            background.bounds = background.originalBounds;
            background.percentageOfInitial = 0;

            background.activated = false;
            background.StartAnimating();

            // All three banners are reset first, so a banner left from an earlier battle with a
            // different outcome does not stay drawn.
            victoryImage.bounds = victoryImage.originalBounds;
            victoryImage.percentageOfInitial = 0;

            victoryImage.activated = false;

            defeatImage.bounds = defeatImage.originalBounds;
            defeatImage.percentageOfInitial = 0;

            defeatImage.activated = false;

            doubleKOImage.bounds = doubleKOImage.originalBounds;
            doubleKOImage.percentageOfInitial = 0;

            doubleKOImage.activated = false;

            if (victoryType == VictoryCondition.Victory)
            {
                victoryImage.StartAnimating();
            }
            else if (victoryType == VictoryCondition.Defeat)
            {
                defeatImage.StartAnimating();
            }
            else if (victoryType == VictoryCondition.DoubleKO)
            {
                doubleKOImage.StartAnimating();
            }

            // Records which of the three outcomes this opening shows.
            outcome = victoryType;
        }
        /// <summary>
        /// Opens the window for auto-resolved combat, where no FleetCombat instance holds the
        /// battle, so the end state comes in as arguments. inFleetCombat is false here. Unlike the
        /// other overload, this one skips rift scanner disks.
        /// </summary>
        public void Open(Fleet defender, Fleet attacker, int wrecks, int technologies, int datadisks, int bonusRP, int bonusMoneyBags, int bonusXP, VictoryCondition victoryType, TemporalRift rift, Planet planet, List<Ship> allships) // AUTORESOLVE
        {
            if (open == true)
            {
                return;
            }

            appearingText = new List<string>();
            appearingTextAlpha = new List<float>();
            appearingTextButton = new List<int>();

            open = true;

            // False marks that no FleetCombat instance backs this result.
            inFleetCombat = false;

            endAttackFleet = attacker;
            endDefendFleet = defender;
            endPlanet = planet;
            endShips = allships;
            endRift = rift;

            if (defender.owner == Level.myRace)
            {
                friendlyShips = defender.ships;
                enemyShips = attacker.ships;
            }
            else if (attacker.owner == Level.myRace)
            {
                friendlyShips = attacker.ships;
                enemyShips = defender.ships;
            }
            else
            {
                // Player not involved. Currently does nothing.
            }

            // The rift counts as present when the argument is non-null, where the live overload
            // tests a bool flag instead.
            if (Level.races[Level.myRace].enableAstronomyResearch == true && rift != null) { datadisks += 2; }
            int height = this.BuildShipList(victoryType, wrecks, technologies, datadisks, bonusRP, bonusMoneyBags, bonusXP);
            scrollbar.BuildScrollbar(true, Scrollbar.ScrollbarType.NoChange);

            // Start doing stuff
            background.bounds = background.originalBounds;
            background.percentageOfInitial = 0;
            background.activated = false;
            background.StartAnimating();

            victoryImage.bounds = victoryImage.originalBounds;
            victoryImage.percentageOfInitial = 0;
            victoryImage.activated = false;

            defeatImage.bounds = defeatImage.originalBounds;
            defeatImage.percentageOfInitial = 0;
            defeatImage.activated = false;

            doubleKOImage.bounds = doubleKOImage.originalBounds;
            doubleKOImage.percentageOfInitial = 0;
            doubleKOImage.activated = false;

            if (victoryType == VictoryCondition.Victory)
            {
                victoryImage.StartAnimating();
            }
            else if (victoryType == VictoryCondition.Defeat)
            {
                defeatImage.StartAnimating();
            }
            else if (victoryType == VictoryCondition.DoubleKO)
            {
                doubleKOImage.StartAnimating();
            }

            outcome = victoryType;
        }

        /// <summary>
        /// Lays out the reward buttons in a row-major grid and returns the height from the first
        /// button's top to the last button's bottom. Buttons are created only for a Victory, so
        /// Defeat and DoubleKO leave the list empty and return 0. Order is bonus RP, bonus money,
        /// data disks, technologies, enemy wrecks, friendly wrecks, then the captain and crew of
        /// each surviving friendly ship.
        /// </summary>
        private int BuildShipList(VictoryCondition victoryCondition, int bonusWrecks, int bonusTechnologies, int bonusDatadisks, int bonusRP, int bonusMoneyBags, int bonusXP)
        {
            // Replaces the previous battle's buttons, so the indices in the fresh
            // appearingTextButton list refer to this list.
            enemyShipButtons = new List<ColouredUIElement>();

            int buttonX = 5;
            float width = background.finalBounds.Width - 80 * Shared.uiScale;
            int buttonWidth = box.bounds.Width;
            int buttonHeight = box.bounds.Height;

            // Column count is the usable width divided by one button width, rounded down. For a
            // 900-wide pane at uiScale 1, 900 - 80 = 820, and with 100-wide buttons that gives 8
            // columns.
            buttonX = (int)(width / buttonWidth);

            // Running button index: column = scroll % buttonX and row = scroll / buttonX. With 8
            // columns, a 100-wide button and a gap of 16, index 10 sits in column 2, row 1, at
            // Left + 232 and Top + (height + 16).
            int scroll = 0;

            if (victoryCondition == VictoryCondition.Victory)
            {
                xpGained = Shared.random.Next(5, 10);

                // Only Left and Top of this rectangle are read; they put the grid 40 and 80 scaled
                // units inside the pane's top-left corner.
                Rectangle panel = new Rectangle(background.finalBounds.Left + (int)(40 * Shared.uiScale),
                    background.finalBounds.Top + (int)(80 * Shared.uiScale), buttonWidth * buttonX, buttonWidth * buttonX);

                float gap = 16 * Shared.uiScale;

                // All bonus RP goes into one button; the "RP" prefix plus number is parsed back in
                // ClickButton.
                if (bonusRP > 0)
                {
                    ColouredUIElement shipButton = new ColouredUIElement(box.whiteImage,
                        new Rectangle(panel.Left + (int)(((scroll) % buttonX) * (buttonWidth + gap)),
                        panel.Top + (int)(((scroll) / buttonX) * (buttonHeight + gap)), buttonWidth, buttonHeight));
                    shipButton.tag = "RP" + bonusRP;
                    enemyShipButtons.Add(shipButton);
                    scroll++;
                }

                if (bonusMoneyBags > 0)
                {
                    ColouredUIElement shipButton = new ColouredUIElement(box.whiteImage,
                        new Rectangle(panel.Left + (int)(((scroll) % buttonX) * (buttonWidth + gap)),
                        panel.Top + (int)(((scroll) / buttonX) * (buttonHeight + gap)), buttonWidth, buttonHeight));
                    shipButton.tag = "BC" + bonusMoneyBags;
                    enemyShipButtons.Add(shipButton);
                    scroll++;
                }

                // Each data disk gets its own button worth a random 50 to 99 RP, because Next's
                // upper bound is exclusive.
                for (int i = 0; i < bonusDatadisks; i++)
                {
                    int rp = Shared.random.Next(50, 100);

                    ColouredUIElement shipButton = new ColouredUIElement(box.whiteImage,
                        new Rectangle(panel.Left + (int)(((scroll) % buttonX) * (buttonWidth + gap)),
                        panel.Top + (int)(((scroll) / buttonX) * (buttonHeight + gap)), buttonWidth, buttonHeight));
                    shipButton.tag = "RP" + rp;
                    enemyShipButtons.Add(shipButton);
                    scroll++;
                }

                // PickTechnology can return null; a null tag makes the click show "Nothing Found".
                for (int i = 0; i < bonusTechnologies; i++)
                {
                    Technology tech = PickTechnology(Level.myRace);

                    ColouredUIElement shipButton = new ColouredUIElement(box.whiteImage,
                        new Rectangle(panel.Left + (int)(((scroll) % buttonX) * (buttonWidth + gap)),
                        panel.Top + (int)(((scroll) / buttonX) * (buttonHeight + gap)), buttonWidth, buttonHeight));
                    shipButton.tag = tech;
                    enemyShipButtons.Add(shipButton);
                    scroll++;
                }

                // xpGained starts from bonusXP, replacing the earlier random value, and then grows
                // per defeated enemy below.
                xpGained = bonusXP;

                // Only Wreck or Disabled enemies get salvage buttons, but XP grows by 3 or 4 for
                // every enemy neither Alive nor Retreated. So 2 destroyed ships and 1 wreck with
                // bonusXP 10 give 10 plus three rolls, 19 to 22 XP.
                for (int i = 0; i < enemyShips.Count; i++)
                {
                    if (enemyShips[i].state == Ship.ShipState.Wreck || enemyShips[i].state == Ship.ShipState.Disabled)
                    {
                        ColouredUIElement shipButton = new ColouredUIElement(box.whiteImage,
                            new Rectangle(panel.Left + (int)(((scroll) % buttonX) * (buttonWidth + gap)),
                            panel.Top + (int)(((scroll) / buttonX) * (buttonHeight + gap)), buttonWidth, buttonHeight));
                        shipButton.tag = enemyShips[i];
                        enemyShipButtons.Add(shipButton);
                        scroll++;
                    }

                    if (enemyShips[i].state != Ship.ShipState.Alive && enemyShips[i].state != Ship.ShipState.Retreated)
                    {
                        xpGained += Shared.random.Next(3, 5);
                    }
                }
                // Friendly wrecks are salvaged the same way as enemy ones: the Ship tag goes
                // through the same roll in ClickButton.
                for (int i = 0; i < friendlyShips.Count; i++)
                {
                    if (friendlyShips[i].state == Ship.ShipState.Wreck || friendlyShips[i].state == Ship.ShipState.Disabled)
                    {
                        ColouredUIElement shipButton = new ColouredUIElement(box.whiteImage,
                            new Rectangle(panel.Left + (int)(((scroll) % buttonX) * (buttonWidth + gap)),
                            panel.Top + (int)(((scroll) / buttonX) * (buttonHeight + gap)), buttonWidth, buttonHeight));
                        shipButton.tag = friendlyShips[i];
                        enemyShipButtons.Add(shipButton);
                        scroll++;
                    }
                }

                // Only ships still Alive contribute people. A ship without a captain still adds a
                // button for each crew member, and every one of them later receives the same
                // xpGained.
                for (int i = 0; i < friendlyShips.Count; i++)
                {
                    if (friendlyShips[i].state == Ship.ShipState.Alive)
                    {
                        if (friendlyShips[i].captain != null)
                        {
                            ColouredUIElement shipButton = new ColouredUIElement(box.whiteImage,
                                new Rectangle(panel.Left + (int)(((scroll) % buttonX) * (buttonWidth + gap)),
                                panel.Top + (int)(((scroll) / buttonX) * (buttonHeight + gap)), buttonWidth, buttonHeight));
                            shipButton.tag = friendlyShips[i].captain;
                            enemyShipButtons.Add(shipButton);
                            scroll++;
                        }

                        for (int k = 0; k < friendlyShips[i].crew.crewList.Count; k++)
                        {
                            ColouredUIElement shipButton = new ColouredUIElement(box.whiteImage,
                                new Rectangle(panel.Left + (int)(((scroll) % buttonX) * (buttonWidth + gap)),
                                panel.Top + (int)(((scroll) / buttonX) * (buttonHeight + gap)), buttonWidth, buttonHeight));
                            shipButton.tag = friendlyShips[i].crew.crewList[k];
                            enemyShipButtons.Add(shipButton);
                            scroll++;
                        }
                    }
                }
            }

            // With two rows of 100-high buttons and a 16 gap, this gives 100 + 16 + 100 = 216.
            if (enemyShipButtons.Count > 0)
            {
                return enemyShipButtons[enemyShipButtons.Count - 1].bounds.Bottom - enemyShipButtons[0].bounds.Top;
            }
            return 0;
        }


        /// <summary>
        /// Picks a technology, from the race that owns enemyShips[0], whose weapon or module is
        /// fitted on the enemy ships but missing from raceID's technologies. Revenant enemies take
        /// a separate artifact path, and null means nothing was picked.
        /// </summary>
        private Technology PickTechnology(int raceID)
        {
            if (enemyShips == null || enemyShips.Count == 0)
            {
                return null;
            }
            else if (enemyShips[0].owner == Level.revenants.number)
            {
                return PickRevenantTechnology();
            }
            else
            {
                List<Technology> potentialTechs = new List<Technology>();

                // Every fitted instance adds a name, so a weapon carried by many enemy ships
                // appears many times. That weighs the random pick toward common equipment.
                List<string> bestWeaponsToTake = new List<string>();
                List<string> bestModulesToTake = new List<string>();

                for (int l = 0; l < enemyShips.Count; l++)
                {
                    for (int i = 0; i < enemyShips[l].weapons.Count; i++)
                    {
                        bestWeaponsToTake.Add(enemyShips[l].weapons[i].name);
                    }
                    for (int i = 0; i < enemyShips[l].modules.Count; i++)
                    {
                        bestModulesToTake.Add(enemyShips[l].modules[i].name);
                    }
                }
                // List.Remove drops one occurrence per call, so it is repeated as many times as
                // the list's starting length to strip every copy of a name the race already has.
                // From [Laser, Laser, Missile] with Laser known, two removals succeed, the third
                // does nothing, and [Missile] is left.
                for (int i = 0; i < Level.races[raceID].technology.Count; i++)
                {
                    Technology tech = Level.races[raceID].technology[i];

                    for (int k = 0; k < tech.weapons.Count; k++)
                    {
                        int amt = bestWeaponsToTake.Count;
                        for (int j = 0; j < amt; j++)
                        {
                            bestWeaponsToTake.Remove(tech.weapons[k]);
                        }
                    }
                    for (int k = 0; k < tech.modules.Count; k++)
                    {
                        int amt = bestModulesToTake.Count;
                        for (int j = 0; j < amt; j++)
                        {
                            bestModulesToTake.Remove(tech.modules[k]);
                        }
                    }
                }

                // A roughly even split between weapons and modules, falling back to the other kind
                // when the preferred list is empty; at most one of the two flags ends up set.
                double chooseWeapon = Shared.random.NextDouble();

                bool weapon = false;
                bool module = false;

                if (bestWeaponsToTake.Count > 0 && chooseWeapon < 0.5) { weapon = true; }
                else if (bestModulesToTake.Count > 0 && chooseWeapon > 0.5) { module = true; }
                else if (bestWeaponsToTake.Count > 0 && chooseWeapon > 0.5) { weapon = true; }
                else if (bestModulesToTake.Count > 0 && chooseWeapon < 0.5) { module = true; }

                Technology pickedTechnology = null;

                if (weapon == true)
                {
                    // Takes a random remaining name and returns the first enemy-race technology
                    // that lists it; if none lists it, the method falls through and returns null.
                    string wepName = bestWeaponsToTake[Shared.random.Next(0, bestWeaponsToTake.Count)];

                    for (int i = 0; i < Level.races[enemyShips[0].owner].technology.Count; i++)
                    {
                        Technology checkTech = Level.races[enemyShips[0].owner].technology[i];
                        if (checkTech.weapons.Contains(wepName)) { return checkTech; }
                    }
                }
                if (module == true)
                {
                    string modName = bestModulesToTake[Shared.random.Next(0, bestModulesToTake.Count)];

                    for (int i = 0; i < Level.races[enemyShips[0].owner].technology.Count; i++)
                    {
                        Technology checkTech = Level.races[enemyShips[0].owner].technology[i];
                        if (checkTech.modules.Contains(modName)) { return checkTech; }
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// With a 10% chance hands out the first entry of Level.shipArtifacts and removes it, so
        /// artifacts are given out once each and in list order; otherwise returns null.
        /// </summary>
        private Technology PickRevenantTechnology()
        {
            double chance = Shared.random.NextDouble();

            if (chance < 0.1f && Level.shipArtifacts.Count > 0)
            {
                Technology returnTech = Level.shipArtifacts[0];
                Level.shipArtifacts.RemoveAt(0);

                return returnTech;
            }
            return null;
        }
        
        /// <summary>
        /// Runs once per frame while the pane may be shown. Besides clicks it drives the opening
        /// animations and text fades, so these stall whenever it returns early. It returns a
        /// MainUI.HandledWindow value, or 0 when it took no input.
        /// </summary>
        public int HandleInput(bool click, bool clickRelease, bool rightclick, bool rightmousedown, bool leftmousedown, int x, int y, int xdif, int ydif, int scrolldif, int currentShipTurn)
        {
            if (MainUI.dialogPopup.isActive || MainUI.dialogPopup.animating)
            {
                return 0;
            }

            // While combat explosions are still playing and no tutorials are queued, the pane
            // neither animates nor takes input, so the results wait for the explosions to finish.
            if (FleetCombat.instance != null && FleetCombat.instance.explosions != null &&
                FleetCombat.instance.explosions.Count > 0 && TutorialPopup.tutorials.Count == 0)
            {
                return 0;
            }

            if (open == false)
            {
                return 0;
            }
            // After closing, background is inactive and not animating, so input passes through to
            // other windows.
            if (background.activated == false && background.animating == false)
            {
                return 0;
            }

            // Animation advances here and not in Draw, one step per HandleInput call.
            if (background.animating == true) { background.Animate(); }
            if (victoryImage.animating == true) { victoryImage.Animate(); }
            if (defeatImage.animating == true) { defeatImage.Animate(); }
            if (doubleKOImage.animating == true) { doubleKOImage.Animate(); }

            // Each unfinished alpha adds 0.01 and is then multiplied by 1.15 (at animMult 1): 0
            // becomes 0.0115, then 0.0247, then 0.0399, speeding up until it is clamped at 1.
            for (int i = 0; i < appearingText.Count; i++)
            {
                if (appearingTextAlpha[i] >= 1) { appearingTextAlpha[i] = 1; }
                else
                {
                    appearingTextAlpha[i] += 0.01f * Shared.animMult;
                    appearingTextAlpha[i] *= (1 + 0.15f * Shared.animMult);
                }
            }

            // The first click on the close button claims every remaining button; once all are
            // grayed, the next click closes. With no buttons at all, as after a defeat, the first
            // click closes.
            if (closeButton.Contains(x, y) && click == true)
            {
                bool allGreyedOut = true;
                for (int i = 0; i < this.enemyShipButtons.Count; i++)
                {
                    if (enemyShipButtons[i].grayedOut == false)
                    {
                        allGreyedOut = false;
                    }
                }
                if (allGreyedOut == false)
                {
                    this.ClickAllButtons();
                }
                else
                {
                    // Hands the stored end state back and resets the pane's flags, so the next
                    // Open replays the animation. MouseHandler.click is cleared so the same click
                    // is not handled again by windows below.
                    Shared.CloseFleetCombat(endAttackFleet, endDefendFleet, endPlanet, endShips, endRift);
                    
                    open = false;

                    background.activated = false;
                    background.percentageOfInitial = 0;
                    background.animating = false;

                    MouseHandler.click = false;
                    return (int)MainUI.HandledWindow.FleetCombatVictory;
                }                
            }
            // Hit tests use the bounds that Draw last wrote, which already include the scroll
            // offset. Buttons just claimed by the close click are grayed and ignore a second
            // ClickButton.
            for (int i = 0; i < enemyShipButtons.Count; i++)
            {
                if (click && enemyShipButtons[i].Contains(x, y))
                {
                    this.ClickButton(i);
                }
            }

            // While the pane is active it reports the input as taken, even for clicks that hit
            // nothing.
            if (background.activated == true)
            {
                if (background.bounds.Contains(MouseHandler.x, MouseHandler.y))
                {
                }
                return (int)MainUI.HandledWindow.Window;
            }
            return 0;
        }

        /// <summary>
        /// ClickButton may change a button's tag and call itself again, but it never adds buttons,
        /// so the count read by this loop does not change.
        /// </summary>
        public void ClickAllButtons()
        {
            for (int i=0;i<this.enemyShipButtons.Count;i++)
            {
                if (this.enemyShipButtons[i].grayedOut == false)
                {
                    this.ClickButton(i);
                }
            }
        }

        /// <summary>
        /// Claims button i once. It grays the button, then acts on the exact runtime type of its
        /// tag, found with GetType so subclasses do not match. A Ship tag is rolled into a
        /// technology, RP or BC tag and claimed again through recursion, and every result adds a
        /// fading message over the button.
        /// </summary>
        public void ClickButton(int i)
        {
            if (enemyShipButtons[i].grayedOut == true)
            {
                return;
            }

            enemyShipButtons[i].grayedOut = true;

            if (enemyShipButtons[i].tag == null)
            {
                appearingText.Add("Nothing Found");
                appearingTextAlpha.Add(0);
                appearingTextButton.Add(i);

                enemyShipButtons[i].tag = null;
            }
            else
            {
                if (enemyShipButtons[i].tag.GetType() == typeof(string))
                {
                    string s = (string)enemyShipButtons[i].tag;
                    // The number after the two-letter prefix is parsed, and a failed parse leaves
                    // 0. After the money is added, the tag becomes the coin model, so the type
                    // checks below all miss and Draw shows a coin.
                    if (s.StartsWith("BC"))
                    {
                        int value = 0;
                        Int32.TryParse(s.Substring(2, s.Length - 2), out value);

                        appearingText.Add(value + " BC");
                        appearingTextAlpha.Add(0);
                        appearingTextButton.Add(i);

                        Level.races[Level.myRace].spaceMoney += value;
                        enemyShipButtons[i].tag = cashmodel;
                    }
                    // RP goes into the current research project, capped at its cost: cost 500, 480
                    // points, +60 gives 540, stored as 500. With no current project the message
                    // still shows but the points are not stored.
                    if (s.StartsWith("RP"))
                    {
                        int value = 0;
                        Int32.TryParse(s.Substring(2, s.Length - 2), out value);

                        appearingText.Add(value + " RP");
                        appearingTextAlpha.Add(0);
                        appearingTextButton.Add(i);

                        if(Level.races[Level.myRace].currentResearchProject != null)
                        {
                            Level.races[Level.myRace].currentResearchProject.researchPoints += value;
                            if(Level.races[Level.myRace].currentResearchProject.researchPoints > Level.races[Level.myRace].currentResearchProject.researchPointCost)
                            {
                                Level.races[Level.myRace].currentResearchProject.researchPoints = Level.races[Level.myRace].currentResearchProject.researchPointCost;
                            }
                        }

                        enemyShipButtons[i].tag = researchModel;
                    }
                }

                // Captains and crew both receive the battle-wide xpGained, and their tag stays the
                // same so Draw keeps showing the portrait.
                if (enemyShipButtons[i].tag.GetType() == typeof(ShipCaptain))
                {
                    ShipCaptain captain = (ShipCaptain)enemyShipButtons[i].tag;
                    captain.AddXP(this.xpGained);

                    appearingText.Add("+" + xpGained + " XP");
                    appearingTextAlpha.Add(0);
                    appearingTextButton.Add(i);
                }


                if (enemyShipButtons[i].tag.GetType() == typeof(Technology))
                {
                    Technology tech = (Technology)enemyShipButtons[i].tag;
                    Level.races[Level.myRace].CompleteResearch(tech, true, true);

                    appearingText.Add(tech.name + " Recovered!");
                    appearingTextAlpha.Add(0);
                    appearingTextButton.Add(i);
                }

                if (enemyShipButtons[i].tag.GetType() == typeof(CrewMember))
                {
                    CrewMember crew = (CrewMember)enemyShipButtons[i].tag;
                    crew.AddXP(this.xpGained);

                    appearingText.Add("+" + xpGained + " XP");
                    appearingTextAlpha.Add(0);
                    appearingTextButton.Add(i);
                }

                {
                    // Roll is 0 to 100 inclusive, 101 values. Disabled: below 20 technology, below
                    // 40 RP, below 80 BC, 80 to 100 nothing. Wreck: below 10, 30 and 70.
                    // Destroyed: no technology, below 10 RP, below 40 BC. Any other state has
                    // every band at zero and always finds nothing.
                    if (enemyShipButtons[i].tag.GetType() == typeof(Ship))
                    {
                        Ship ship = (Ship)enemyShipButtons[i].tag;
                        int roll = Shared.random.Next(0, 101);

                        int threshold = 0;
                        int muliplier = 0;
                        int addition = 0;

                        if (ship.state == Ship.ShipState.Disabled)
                        {
                            threshold = 20;
                            muliplier = 20;
                            addition = 40;
                        }
                        else if (ship.state == Ship.ShipState.Wreck)
                        {
                            threshold = 10;
                            muliplier = 20;
                            addition = 40;
                        }
                        else if (ship.state == Ship.ShipState.Destroyed)
                        {
                            threshold = 0;
                            muliplier = 10;
                            addition = 30;
                        }

                        if (roll < threshold)
                        {
                            Technology tech = this.PickTechnology(Level.myRace);
                            enemyShipButtons[i].tag = tech;
                            // grayedOut is cleared so the recursive call gets past its guard,
                            // handles the new tag and grays the button again; a null technology
                            // ends as "Nothing Found".
                            enemyShipButtons[i].grayedOut = false;
                            this.ClickButton(i);

                        }
                        else if (roll < threshold + muliplier)
                        {
                            // Salvaged research is worth 25 to 49 RP.
                            int rupees = Shared.random.Next(25, 50);

                            enemyShipButtons[i].tag = "RP" + rupees;
                            enemyShipButtons[i].grayedOut = false;
                            this.ClickButton(i);
                        }
                        else if (roll < threshold + muliplier + addition)
                        {
                            // Money is drawn from 1 up to the design's cost minus one, with the
                            // cost raised to at least 10; a cost of 4 becomes 10, so 1 to 9 BC.
                            int value = ship.shipDesign.moneyCost;
                            if (value < 10) { value = 10; }

                            int money = Shared.random.Next(1, value);

                            enemyShipButtons[i].tag = "BC" + money;
                            enemyShipButtons[i].grayedOut = false;
                            this.ClickButton(i);
                        }
                        else
                        {
                            appearingText.Add("Nothing Found");
                            appearingTextAlpha.Add(0);
                            appearingTextButton.Add(i);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// With justStencillableParts true only the pane background is drawn; otherwise banners,
        /// close button, masked grid, models, portraits, messages and scrollbar follow.
        /// </summary>
        public void Draw(bool justStencillableParts)
        {
            if (MainUI.dialogPopup.isActive || MainUI.dialogPopup.animating)
            {
                return;
            }

            if (open == false)
            {
                return;
            }

            if (background.activated == true || background.animating == true)
            {
                background.Draw(0);
            }

            if (justStencillableParts == true) { return; }

            if (victoryImage.activated == true || victoryImage.animating == true)
            {
                victoryImage.Draw(0);
            }
            if (defeatImage.activated == true || defeatImage.animating == true)
            {
                defeatImage.Draw(0);
            }
            if (doubleKOImage.activated == true || doubleKOImage.animating == true)
            {
                doubleKOImage.Draw(0);
            }


            // When no combat is active, as after an auto-resolve, the 3D models are projected
            // through the galaxy camera instead of the fleet camera.
            Camera camera = Shared.cameraFleet;
            float scale = 1;

            if (FleetCombat.instance == null || FleetCombat.instance.IsActive == false)
            {
                camera = Shared.cameraGalaxy;
                scale = 3;
            }

            // Uses the same all-grayed test as HandleInput, so the label always names what the
            // next click will do.
            bool allGreyedOut = true;
            for (int i = 0; i < this.enemyShipButtons.Count; i++)
            {
                if (enemyShipButtons[i].grayedOut == false)
                {
                    allGreyedOut = false;
                }
            }
            if (allGreyedOut == false)
            {
                closeButton.text = "Salvage All";
            }
            else
            {
                closeButton.text = "Exit Combat";
            }

            // The close button and the grid only appear after the opening animation ends, which
            // also keeps their bounds stable for HandleInput.
            if (background.activated == true && background.animating == false)
            {
                closeButton.Move(background.finalBounds.Right - (int)(260 * Shared.uiScale),
                    background.finalBounds.Bottom - (int)(60 * Shared.uiScale));
                closeButton.Draw(0);
            }

            SpriteBatchXNA.End();

            if (background.activated == true && background.animating == false)
            {
                // The mask is pinned to the bottom-left of the pane's current bounds before the
                // stencil is written from it.
                modulePanelMask.Move(background.bounds.X,
                    background.bounds.Bottom - modulePanelMask.bounds.Height);

                this.DrawModulePanelMask();

                ColouredUIElement.ResetScrollbar();

                // Rectangles are rebuilt every frame from the index, with the same grid as
                // BuildShipList plus a half-gap X inset and minus the scroll offset. For index 10
                // with 8 columns, 100-wide buttons and a gap of 16, X is Left + 8 + 232 and Y is
                // Top + 116 - offset.
                for (int i = 0; i < this.enemyShipButtons.Count; i++)
                {
                    int scroll = i;

                    int buttonX = 5;
                    float width = background.finalBounds.Width - 80 * Shared.uiScale;
                    int buttonWidth = box.bounds.Width;
                    int buttonHeight = box.bounds.Height;

                    buttonX = (int)(width / buttonWidth);

                    Rectangle panel = new Rectangle(background.finalBounds.Left + (int)(40 * Shared.uiScale),
                        background.finalBounds.Top + (int)(80 * Shared.uiScale), buttonWidth * buttonX, buttonWidth * buttonX);

                    float gap = 16 * Shared.uiScale;

                    Rectangle realPos = new Rectangle(panel.Left + (int)(gap / 2 + (int)(((scroll)%buttonX) * (buttonWidth + gap))),
                         panel.Top + (int)(((scroll)/buttonX) * (buttonHeight+gap))
                         - this.scrollbar.moduleListScrollOffset,
                         buttonWidth, buttonHeight);

                    this.enemyShipButtons[i].hasMouseover = true;
                    this.enemyShipButtons[i].parent = this.modulePanelMask;
                    this.enemyShipButtons[i].bounds = realPos;
                    this.enemyShipButtons[i].Draw(i);
                }

                SpriteBatchXNA.End();

                Shared.lensFlarelightpos = new Vector3((float)(Shared.cycle * Math.PI), 0, 0);

                boxBottom.parent = this.modulePanelMask;
                box.parent = this.modulePanelMask;

                // Draws in this state are limited to where DrawModulePanelMask marked the stencil,
                // so models and portraits scrolled outside the mask are hidden.
                SpriteBatchXNA.Begin(State.StencilUseAlphaBlend, SpriteSortMode.Immediate);

                this.DrawShipModelsOnButtons(camera);

                SpriteBatchXNA.Begin(State.StencilUseAlphaBlend, SpriteSortMode.Immediate);

                for (int i = 0; i < enemyShipButtons.Count; i++)
                {
                    
                        Rectangle drawRect = new Rectangle(enemyShipButtons[i].bounds.X,
                            enemyShipButtons[i].bounds.Y, enemyShipButtons[i].bounds.Width, enemyShipButtons[i].bounds.Height);

                        drawRect.Y += drawRect.Height / 8;
                        drawRect.X += drawRect.Width / 16;
                        drawRect.Width -= drawRect.Width / 8;

                        Color basicColour = Microsoft.Xna.Framework.Color.White;
                        // The XP bar fill uses the colour of the race owning the first friendly
                        // ship.
                        Vector4 faction = Level.races[this.friendlyShips[0].owner].colour.ToVector4();
                        Color factionColor = new Color(faction.X, faction.Y, faction.Z, faction.W);

                        if (enemyShipButtons[i].tag != null)
                        {
                            if (enemyShipButtons[i].tag.GetType() == typeof(CrewMember))
                            {
                                CrewMember member = (CrewMember)enemyShipButtons[i].tag;
                                // box is reused as a scratch rectangle set to this button, so the
                                // portrait math below works in button space.
                                box.bounds = enemyShipButtons[i].bounds;

                                Texture2D image = Race.raceImages[Level.races[this.friendlyShips[0].owner].name].diplomat;

                                // Civilians use the diplomat image, Crewman and Soldier the
                                // soldier image, Engineer and Scientist the scientist image; any
                                // other type keeps the diplomat default.
                                if (member.type == CrewMember.CrewType.Civilian)
                                {
                                    image = Race.raceImages[Level.races[this.friendlyShips[0].owner].name].diplomat;
                                }
                                if (member.type == CrewMember.CrewType.Crewman)
                                {
                                    image = Race.raceImages[Level.races[this.friendlyShips[0].owner].name].soldier;
                                }
                                if (member.type == CrewMember.CrewType.Engineer)
                                {
                                    image = Race.raceImages[Level.races[this.friendlyShips[0].owner].name].scientist;
                                }
                                if (member.type == CrewMember.CrewType.Scientist)
                                {
                                    image = Race.raceImages[Level.races[this.friendlyShips[0].owner].name].scientist;
                                }
                                if (member.type == CrewMember.CrewType.Soldier)
                                {
                                    image = Race.raceImages[Level.races[this.friendlyShips[0].owner].name].soldier;
                                }

                                // The portrait is scaled to the button height minus the XP strip,
                                // keeping its aspect ratio, centred, and resting on the strip. A
                                // 120-high box with a 20-high strip and a 150x200 image gives
                                // ratio 0.5 and a 75x100 portrait.
                                float ratio = (box.bounds.Height - boxBottom.bounds.Height) / (float)image.Height;

                                int height = (int)(image.Height * ratio);
                                int width = (int)(image.Width * ratio);

                                Rectangle imageRect = new Rectangle(box.bounds.Center.X - width / 2,
                                    box.bounds.Bottom - boxBottom.bounds.Height - height, width, height);


                                SpriteBatchXNA.Draw(image, imageRect, basicColour);

                                boxBottom.Move(box.bounds.X,
                                    box.bounds.Bottom - boxBottom.bounds.Height);

                                boxBottom.Draw(basicColour, basicColour, i);

                                float starRatio = 0.75f;
                                // The crew star texture is indexed by level directly, while
                                // captains below use level - 1.
                                int height2 = (int)(PlanetScreen.instance.combatQuadStarRatingsTex[member.level].Height * starRatio);
                                int width2 = (int)(PlanetScreen.instance.combatQuadStarRatingsTex[member.level].Width * starRatio);

                                Rectangle starRect = new Rectangle(box.bounds.Right - width2, box.bounds.Y, width2, height2);

                                SpriteBatchXNA.Draw(PlanetScreen.instance.combatQuadStarRatingsTex[member.level], starRect, basicColour);


                                // Bar fill is XP within the current hundred: 250 XP gives 0.5, so
                                // half the strip width and half the source texture are used.
                                float amount = (member.currentXP % 100) / 100.0f;
                                SpriteBatchXNA.Draw(boxBottom.whiteImage,
                                    new Rectangle(boxBottom.bounds.X, boxBottom.bounds.Y,
                                    (int)(boxBottom.bounds.Width * amount), boxBottom.bounds.Height),
                                    new Rectangle(0, 0, (int)(boxBottom.whiteImage.Width * amount), boxBottom.whiteImage.Height), factionColor);

                                SpriteBatchXNA.Draw(boxBottom.whiteImage, new Rectangle(boxBottom.bounds.X, boxBottom.bounds.Y,
                                    (int)(boxBottom.bounds.Width * amount), boxBottom.bounds.Height),
                                    new Rectangle(0, 0, (int)(boxBottom.whiteImage.Width * amount), boxBottom.whiteImage.Height), factionColor);


                                if (boxBottom.bounds.Contains(MouseHandler.x, MouseHandler.y))
                                {
                                    if (member.level == 9)
                                    {
                                        // Hover text shows XP against (level + 1) * 100, for
                                        // example "250 / 300 XP" at level 2.
                                        Shared.DrawTextInBox(10, true,
                                            member.currentXP + " / " + ((member.level + 1) * 100) + " XP",
                                            boxBottom.bounds, basicColour, Shared.CentreAxis.bothAxes, true);
                                    }
                                    else
                                    {
                                        Shared.DrawTextInBox(10, true,
                                            member.currentXP + " / " + ((member.level + 1) * 100) + " XP",
                                            boxBottom.bounds, basicColour, Shared.CentreAxis.bothAxes, true);
                                    }
                                }
                            }

                            if (enemyShipButtons[i].tag.GetType() == typeof(ShipCaptain))
                            {
                                ShipCaptain officer = (ShipCaptain)enemyShipButtons[i].tag;

                                box.bounds = enemyShipButtons[i].bounds;

                                Texture2D image = officer.Image();

                                float ratio = (box.bounds.Height - boxBottom.bounds.Height) / (float)image.Height;

                                int height = (int)(image.Height * ratio);
                                int width = (int)(image.Width * ratio);

                                Rectangle imageRect = new Rectangle(box.bounds.Center.X - width / 2,
                                    box.bounds.Bottom - boxBottom.bounds.Height - height, width, height);

                                SpriteBatchXNA.Draw(image, imageRect, basicColour);

                                boxBottom.Move(box.bounds.X,
                                    box.bounds.Bottom - boxBottom.bounds.Height);

                                boxBottom.Draw(basicColour, basicColour, 0);

                                float starRatio = 0.75f;
                                int height2 = (int)(PlanetScreen.instance.combatQuadStarRatingsTex[officer.level-1].Height * starRatio);
                                int width2 = (int)(PlanetScreen.instance.combatQuadStarRatingsTex[officer.level-1].Width * starRatio);

                                Rectangle starRect = new Rectangle(box.bounds.Right - width2, box.bounds.Y, width2, height2);

                                SpriteBatchXNA.Draw(PlanetScreen.instance.combatQuadStarRatingsTex[officer.level-1], starRect, basicColour);

                                // Captains use the same hundred-point bar as crew, read from their
                                // xp field.
                                float amount = (officer.xp % 100) / 100.0f;
                                SpriteBatchXNA.Draw(boxBottom.whiteImage,
                                    new Rectangle(boxBottom.bounds.X, boxBottom.bounds.Y,
                                    (int)(boxBottom.bounds.Width * amount), boxBottom.bounds.Height),
                                    new Rectangle(0, 0, (int)(boxBottom.whiteImage.Width * amount), boxBottom.whiteImage.Height), factionColor);

                                SpriteBatchXNA.Draw(boxBottom.whiteImage, new Rectangle(boxBottom.bounds.X, boxBottom.bounds.Y,
                                    (int)(boxBottom.bounds.Width * amount), boxBottom.bounds.Height),
                                    new Rectangle(0, 0, (int)(boxBottom.whiteImage.Width * amount), boxBottom.whiteImage.Height), factionColor);


                                if (boxBottom.bounds.Contains(MouseHandler.x, MouseHandler.y))
                                {
                                    if (officer.level == 9)
                                    {
                                        Shared.DrawTextInBox(10, true,
                                            officer.xp + " / " + ((officer.level + 1) * 100) + " XP",
                                            boxBottom.bounds, basicColour, Shared.CentreAxis.bothAxes, true);
                                    }
                                    else
                                    {
                                        Shared.DrawTextInBox(10, true,
                                            officer.xp + " / " + ((officer.level + 1) * 100) + " XP",
                                            boxBottom.bounds, basicColour, Shared.CentreAxis.bothAxes, true);
                                    }
                                }
                            }
                        }
                    }

                // Messages read their button's current bounds, so they scroll with the grid; texts
                // over 8 characters drop from size 14 to 10, so "+7 XP" stays at 14 and "Nothing
                // Found" uses 10.
                for (int i = 0; i < appearingText.Count; i++)
                {
                    Rectangle drawRect = new Rectangle(enemyShipButtons[appearingTextButton[i]].bounds.X,
                        enemyShipButtons[appearingTextButton[i]].bounds.Y, enemyShipButtons[appearingTextButton[i]].bounds.Width, enemyShipButtons[appearingTextButton[i]].bounds.Height);

                    drawRect.Y += drawRect.Height / 16;
                    drawRect.X += drawRect.Width / 32;
                    drawRect.Width -= drawRect.Width / 16;

                    Color basicColour = Microsoft.Xna.Framework.Color.White;

                    int fontSize = 14;
                    if (appearingText[i].Length > 8) { fontSize = 10; }
                    Shared.DrawTextInBox(fontSize, true, appearingText[i], drawRect, new Color(1f, 1f, 1f, appearingTextAlpha[i]), Shared.CentreAxis.bothAxes, true);
                }
            }

            scrollbar.Draw(Microsoft.Xna.Framework.Color.White);
        }

        /// <summary>
        /// Draws 3D content over buttons whose tag is a Model (claimed coin or star), a Ship
        /// (wreck) or a Technology (matching ship part), each centred on its button and turning
        /// with Shared.bounce.
        /// </summary>
        private void DrawShipModelsOnButtons(Camera camera)
        {
            for (int i = 0; i < this.enemyShipButtons.Count; i++)
            {
                if (enemyShipButtons[i].tag != null)
                {
                    if (enemyShipButtons[i].tag.GetType() == typeof(Model))
                    {
                        
                        // The button centre is unprojected at half the viewport's depth, turning
                        // the screen point into a world position for the model.
                        Vector3 scalar = camera.Viewport.Unproject(new Vector3(enemyShipButtons[i].bounds.Center.X, enemyShipButtons[i].bounds.Center.Y, camera.Viewport.MaxDepth / 2), camera.projection, camera.viewMatrix, Matrix.Identity);
                        
                        Vector3 rot = new Vector3(0, MathHelper.ToDegrees((float)(Shared.bounce * Math.PI)), 0);

                        Shared.DrawBasicModel(camera, (Model)enemyShipButtons[i].tag, 0.02f * Shared.uiScale, 1, scalar, new Vector3(10, 10, 0) + rot);
                    }

                    if (enemyShipButtons[i].tag.GetType() == typeof(Ship))
                    {
                        Ship ship = (Ship)enemyShipButtons[i].tag;
                        float scale = 0.024f;
                        ship.Draw2D(camera, new Vector2(enemyShipButtons[i].bounds.Center.X, enemyShipButtons[i].bounds.Center.Y),
                            new Vector3(30 + Shared.bounce * 60, 0, 0), scale, i);
                    }

                    if (enemyShipButtons[i].tag.GetType() == typeof(Technology))
                    {
                        Technology tech = (Technology)enemyShipButtons[i].tag;

                        float scale = 0.04f;
                        
                        ModularShipPart part = null;

                        // The part search uses Level.myRace's ship part models. Names are compared
                        // without case, a later match replaces an earlier one, and a module match
                        // replaces a weapon match; with no match nothing is drawn.
                        List<ModularShipPart> parts = Race.raceModels[Level.races[Level.myRace].name].shipParts;

                        if (tech.weapons != null && tech.weapons.Count > 0)
                        {
                            for (int j = 0; j < parts.Count; j++)
                            {
                                if (parts[j].weapon != null && parts[j].weapon.ToLowerInvariant() == tech.weapons[0].ToLowerInvariant())
                                {
                                    part = parts[j];
                                }
                            }
                        }

                        if (tech.modules != null && tech.modules.Count > 0)
                        {
                            for (int j = 0; j < parts.Count; j++)
                            {
                                if (parts[j].module != null && parts[j].module.ToLowerInvariant() == tech.modules[0].ToLowerInvariant())
                                {
                                    part = parts[j];
                                }
                            }
                        }

                        if (part != null)
                        {
                            Vector3 rot = new Vector3(0, MathHelper.ToDegrees((float)(Shared.bounce * Math.PI)), 0);
                            part.Draw2D(camera, new Vector2(enemyShipButtons[i].bounds.Center.X, enemyShipButtons[i].bounds.Center.Y),
                                rot, scale*10, 1, Shared.random);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites the stencil from the mask. It ends the open batch, clears the stencil to 0,
        /// draws the mask's white image with the stencil-writing state and alpha test so only its
        /// opaque pixels mark, then leaves a batch open in the stencil-using state for the caller.
        /// </summary>
        private void DrawModulePanelMask()
        {
            SpriteBatchXNA.End();

            Shared.Device.Clear(ClearOptions.Stencil, Color.Black, 0, 0);

            SpriteBatchXNA.Begin(State.StencilMaskDraw, SpriteSortMode.Immediate, SpriteBatchXNA.alphaTestEffect);

            SpriteBatchXNA.Draw(modulePanelMask.whiteImage, modulePanelMask.bounds, Color.White);

            SpriteBatchXNA.End();

            SpriteBatchXNA.Begin(State.StencilUseAlphaBlend, SpriteSortMode.Immediate);
        }
    }
}
