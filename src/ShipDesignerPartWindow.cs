/*
 * Shows the ship parts available to the player's race in the shipyard design editor. The parts are
 * grouped into titled lists under four tabs. The player can pick a part up for placement or select
 * a part already attached to the ship being edited. Activate filters the parts by the race's
 * technology and the ship class, then sorts them into cosmetic, module and weapon lists;
 * UpdateEquippedParts builds the lists of attached parts for each hull. Each frame Draw lays out
 * the lists, records which button is under the mouse in partOver/listOver, and calls
 * ReAssessSaving to decide whether Update and Save As New Design are allowed. HandleInput then
 * uses those results to act on clicks, and almost all editing state lives on
 * ShipYardScreen.instance.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Predestination
{
    /// <summary>
    /// Side panel of the shipyard editor. It uses the bounds, transition, activated and closing
    /// members of Window to place and animate itself, and it must be activated before Draw shows
    /// any content.
    /// </summary>
    public class ShipDesignerPartWindow : Window
    {
        /// <summary>
        /// Number of part buttons per row in DrawPartList. It is used as a modulo divisor there, so
        /// it must stay above zero; the constructor sets it to 3.
        /// </summary>
        int buttonsWide = 0;

        /// <summary>
        /// Area the part lists scroll inside. It is used as the stencil mask that clips the lists,
        /// the host of the scrollbar, the area a part click must fall in, and the parent of every
        /// part button.
        /// </summary>
        public ColouredUIElement modulePanelMask;
        /// <summary>
        /// Icon elements reused for the cost and power figures on every part button; DrawPartList
        /// overwrites their bounds each time it draws a figure.
        /// </summary>
        public ColouredUIElement metalIcon;
        public ColouredUIElement powerIcon;
        public ColouredUIElement moneyIcon;
        ColouredUIElement newDesignButton;
        ColouredUIElement saveButton;
        ColouredUIElement saveAsNewDesignButton;
        /// <summary>
        /// Tab headers: 0 cosmetic, 1 modules, 2 weapons, 3 attached. Only modules and weapons are
        /// shown unless the advanced editor mode is on.
        /// </summary>
        ColouredUIElement tabCosmetic, tabModules, tabWeapons, tabAttached;

        /// <summary>
        /// A single element that is moved and redrawn for every part button in every list, so its
        /// position and grayedOut state only reflect the last button drawn.
        /// </summary>
        ColouredUIElement shipPartButton;
        ColouredUIElement baseChooseButton;

        /// <summary>
        /// Parallel to cosmeticPartListTitles: the list at index h is drawn under the title at
        /// index h. The same pairing holds for the weapon and module lists below.
        /// </summary>
        public List<List<ModularShipPart>> cosmeticPartLists;
        public List<string> cosmeticPartListTitles;
        /// <summary>
        /// Index of the hovered button within its list, and the index of that list. Both are -1
        /// when nothing enabled is hovered. Draw resets and recomputes them while laying out
        /// buttons, and HandleInput reads them on the following frame.
        /// </summary>
        int partOver = -1;
        int listOver = -1;

        public List<List<ModularShipPart>> weaponPartLists;
        public List<string> weaponPartListTitles;

        public List<List<ModularShipPart>> modulePartLists;
        public List<string> modulePartListTitles;


        /// <summary>
        /// Three lists per hull, in the order modules, weapons, cosmetic. equippedPartListNames and
        /// equippedPartListHullIDs hold one entry per list at the same index.
        /// </summary>
        public List<List<ModularShipPart>> equippedPartList;
        List<string> equippedPartListNames;
        List<int> equippedPartListHullIDs;


        /// <summary>
        /// Its moduleListScrollOffset shifts every list upward when Draw lays them out. Each tab
        /// change resets it to 0.
        /// </summary>
        public Scrollbar scrollbar;

        ColouredUIElement line;
        ColouredUIElement header;

        /// <summary>
        /// Fade factor for the part lists. Draw skips the lists while it is 0, and clicks and hover
        /// highlighting are only handled once it reaches 1.
        /// </summary>
        public float partListAlpha = 0;

        /// <summary>
        /// Whether Update and Save As New Design may be used. ReAssessSaving recomputes both on
        /// every Draw, and Draw also clears ableToSave when the race cannot pay the update cost.
        /// </summary>
        bool ableToSave = false;
        bool ableToSaveNew = true;

        /// <summary>
        /// 0 cosmetic, 1 modules, 2 weapons, 3 attached parts. It selects which list set Draw shows
        /// and ClickBuildingButton indexes into.
        /// </summary>
        public int selectedTab = 0;

		/// <summary>
		/// Creates every element at a placeholder position; Draw moves them into place each frame.
		/// ShipYardScreen.instance must already exist, because its header element is taken here.
		/// </summary>
		public ShipDesignerPartWindow(string windowName, int topLeftX, int topLeftY, int width, int height) : base("PlanetColony", topLeftX, topLeftY, width, height)
		{
            metalIcon = new ColouredUIElement("", "moneyicon", "", 0, 0);
            moneyIcon = new ColouredUIElement("", "metalicon", "", 0, 0);
            powerIcon = new ColouredUIElement("", "powericonon", "", 0, 0);
            header = ShipYardScreen.instance.header;
            
            // Placed 100 pixels below the window's top for now; Draw re-anchors it to the bottom
            // of the background every frame.
            modulePanelMask = new ColouredUIElement("", "\\ShipyardNewPanelmask", "", topLeftX, topLeftY + 100);
            scrollbar = new Scrollbar(modulePanelMask, 0, Scrollbar.ScrollbarType.LeftWithAngle);

            line = new ColouredUIElement("\\PlanetScreen\\Line", topLeftX, topLeftY + 100);
            line.forceableMouseOver = true;

            string buttonTex = "ShipDesignHalfButton";
            // The three buttons start at the window's bottom-right corner; Draw lines them up
            // along the top of the window each frame.
            saveButton = new ColouredUIElement(buttonTex, topLeftX + width, topLeftY + height);
            saveButton.AddText(14, true, "Save", Color.White, Color.White);
            saveButton.forceableMouseOver = true;

            newDesignButton = new ColouredUIElement(buttonTex, topLeftX + width, topLeftY + height);
            newDesignButton.AddText(14, true, "Start New Design", Color.White, Color.White);
            newDesignButton.forceableMouseOver = true;

            saveAsNewDesignButton = new ColouredUIElement(buttonTex, topLeftX + width, topLeftY + height);
            saveAsNewDesignButton.AddText(14, true, "Save As New Design", Color.White, Color.White);
            saveAsNewDesignButton.forceableMouseOver = true;

            tabCosmetic = new ColouredUIElement("Ship Design Small Tab", 0, 0);
            tabModules = new ColouredUIElement("Ship Design Small Tab", 0, 0);
            tabWeapons = new ColouredUIElement("Ship Design Small Tab", 0, 0);
            tabAttached = new ColouredUIElement("Ship Design Small Tab", 0, 0);


            // Only equippedPartList starts out empty here. Its name and hull-ID companions are
            // first created by UpdateEquippedParts. While it stays empty, the attached tab draws
            // nothing and never indexes those companions.
            cosmeticPartLists = new List<List<ModularShipPart>>();
            cosmeticPartListTitles = new List<string>();
            equippedPartList = new List<List<ModularShipPart>>();

            shipPartButton = new ColouredUIElement("ShipDesignButton", 0, 0);
            baseChooseButton = new ColouredUIElement("ShipDesignButton", 0, 0);

            ableToSaveNew = true;

            buttonsWide = 3;
		}

        /// <summary>
        /// Rebuilds every part list for the given ship class, then animates the window into the
        /// place of the shipyard's queue window. A weapon part is kept only if its weapon name
        /// appears in some technology of the player's race, and a module part likewise. Parts
        /// naming neither are kept without a technology check. Parts marked unusable are always
        /// dropped.
        /// </summary>
        public void Activate(List<ModularShipPart> parts, Ship.ShipClass shipClass)
        {
            List<ModularShipPart> realParts = new List<ModularShipPart>();
            for (int i = 0; i < parts.Count; i++)
            {
                bool available = false;
                if (parts[i].weapon != null)
                {
                    for (int t = 0; t < Level.races[Level.myRace].technology.Count; t++)
                    {
                        for (int w = 0; w < Level.races[Level.myRace].technology[t].weapons.Count; w++)
                        {
                            // Names are compared after ToLowerInvariant, so entries differing only
                            // in letter case count as the same weapon.
                            if (Level.races[Level.myRace].technology[t].weapons[w].ToLowerInvariant() == parts[i].weapon.ToLowerInvariant())
                            {
                                available = true;
                                Weapon weap = Weapon.Fetch(Level.races[Level.myRace].technology[t].weapons[w], Level.races[Level.myRace], shipClass);
                                if (weap.classLimit.Count > 0 && !weap.classLimit.Contains(shipClass))
                                {
                                }
                            }
                        }
                    }
                }
                else if (parts[i].module != null)
                {
                    for (int t = 0; t < Level.races[Level.myRace].technology.Count; t++)
                    {
                        for (int m = 0; m < Level.races[Level.myRace].technology[t].modules.Count; m++)
                        {
                            if (Level.races[Level.myRace].technology[t].modules[m].ToLowerInvariant() == parts[i].module.ToLowerInvariant())
                            {
                                available = true;
                                Module mod = Module.Fetch(Level.races[Level.myRace].technology[t].modules[m]);
                                if (mod.classLimit.Count > 0 && !mod.classLimit.Contains(shipClass))
                                {
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Parts that name neither a weapon nor a module, such as crew quarters,
                    // engines and cosmetic parts, skip the technology check entirely.
                    available = true;
                }

                // The unusable flag overrides availability, so even a researched part is left out
                // when it is set.
                if (available && !parts[i].unusable)
                {
                    realParts.Add(parts[i]);
                }
            }

            // All list sets are replaced on each call, so nothing from an earlier activation
            // carries over.
            cosmeticPartLists = new List<List<ModularShipPart>>();
            cosmeticPartListTitles = new List<string>();

            weaponPartLists = new List<List<ModularShipPart>>();
            weaponPartListTitles = new List<string>();

            modulePartLists = new List<List<ModularShipPart>>();
            modulePartListTitles = new List<string>();


            // The cosmetic tab always gets three lists in this fixed order: Crew Quarters,
            // Engines, Cosmetic Parts. Each is added even when empty, and Draw simply skips empty
            // ones.
            List<ModularShipPart> cosmetics = new List<ModularShipPart>();
            for (int i = 0; i < realParts.Count; i++)
            {
                if (realParts[i].type == ModularShipPart.ShipPartType.CrewQuarters)
                {
                    cosmetics.Add(realParts[i]);
                }
            }
            cosmeticPartLists.Add(cosmetics);
            cosmeticPartListTitles.Add("Crew Quarters");


            List<ModularShipPart> engines = new List<ModularShipPart>();
            for (int i = 0; i < realParts.Count; i++)
            {
                if (realParts[i].type == ModularShipPart.ShipPartType.Engine)
                {
                    engines.Add(realParts[i]);
                }
            }
            cosmeticPartLists.Add(engines);
            cosmeticPartListTitles.Add("Engines");


            List<ModularShipPart> cosmeticStuff = new List<ModularShipPart>();
            for (int i = 0; i < realParts.Count; i++)
            {
                if (realParts[i].type == ModularShipPart.ShipPartType.Cosmetic)
                {
                    cosmeticStuff.Add(realParts[i]);
                }
            }
            cosmeticPartLists.Add(cosmeticStuff);
            cosmeticPartListTitles.Add("Cosmetic Parts");


            // Each module lands in exactly one of these buckets; the first matching test in the
            // chain below decides which.
            List<ModularShipPart> starbaseModules = new List<ModularShipPart>();
            List<ModularShipPart> probeModules = new List<ModularShipPart>();
            List<ModularShipPart> missileModules = new List<ModularShipPart>();
            List<ModularShipPart> shieldArmourModules = new List<ModularShipPart>();
            List<ModularShipPart> otherModules = new List<ModularShipPart>();
            List<ModularShipPart> movementModules = new List<ModularShipPart>();
            List<ModularShipPart> combatModules = new List<ModularShipPart>();
            List<ModularShipPart> nonCombatModules = new List<ModularShipPart>();
            for (int i = 0; i < realParts.Count; i++)
            {
                if (realParts[i].type == ModularShipPart.ShipPartType.Module)
                {
                    Module m = Module.Fetch(realParts[i].module);
                    // Modules restricted to other ship classes are dropped here. Because of this,
                    // the single-class buckets below can only fill when shipClass is that very
                    // class.
                    if (m.classLimit.Count > 0 && !m.classLimit.Contains(shipClass))
                    {
                        continue;
                    }

                    // Only a class limit of exactly one entry counts here. A module limited to,
                    // say, both Structure and Probe falls through to the effect-based tests.
                    if (m.classLimit.Count == 1 && m.classLimit[0] == Ship.ShipClass.Structure)
                    {
                        starbaseModules.Add(realParts[i]);
                    }
                    else
                    {
                        if (m.classLimit.Count == 1 && m.classLimit[0] == Ship.ShipClass.Missile)
                        {
                            missileModules.Add(realParts[i]);
                        }
                        else
                        {
                            if (m.classLimit.Count == 1 && m.classLimit[0] == Ship.ShipClass.Probe)
                            {
                                probeModules.Add(realParts[i]);
                            }
                            else
                            {
                                // Shield checks come before armour, movement and the rest. For
                                // example, a module with shieldHP 50 that also has SpeedIncrease
                                // goes to the shield & armour list and never to the engine list.
                                if (m.shieldHP > 0 || m.passiveEffect.Contains(Module.PassiveEffect.ShieldRegen))
                                {
                                    shieldArmourModules.Add(realParts[i]);
                                }
                                else
                                {
                                    if (m.armourHP > 0 || m.armourPercentage > 0 || m.passiveEffect.Contains(Module.PassiveEffect.ArmourRegen))
                                    {
                                        shieldArmourModules.Add(realParts[i]);
                                    }
                                    else
                                    {
                                        if (m.passiveEffect.Contains(Module.PassiveEffect.SpeedIncrease) ||
                                            m.passiveEffect.Contains(Module.PassiveEffect.SubspaceTeleport))
                                        {
                                            movementModules.Add(realParts[i]);
                                        }
                                        else
                                        {
                                            // Defensive and stealth effects count as special
                                            // combat modules. Any one of the listed effects is
                                            // enough.
                                            if (m.passiveEffect.Contains(Module.PassiveEffect.DamperField) || //projectile damper
                                                m.passiveEffect.Contains(Module.PassiveEffect.Displacement) || //beam damper
                                                m.passiveEffect.Contains(Module.PassiveEffect.DodgeChance) ||
                                                m.passiveEffect.Contains(Module.PassiveEffect.Reflection) ||
                                                m.passiveEffect.Contains(Module.PassiveEffect.InvisibleOnMap) ||
                                                m.passiveEffect.Contains(Module.PassiveEffect.MarineBonus)
                                                )
                                            {
                                                combatModules.Add(realParts[i]);
                                            }
                                            else
                                            {
                                                // Economy, colonisation, research and survey effects
                                                // make a module non-combat. A module with none of
                                                // the tested effects ends up in Other Modules.
                                                if (m.passiveEffect.Contains(Module.PassiveEffect.Ambassador) ||
                                                    m.passiveEffect.Contains(Module.PassiveEffect.Colonists) ||
                                                    m.passiveEffect.Contains(Module.PassiveEffect.MetalPerTurn) ||
                                                    m.passiveEffect.Contains(Module.PassiveEffect.MetalPerAsteroidField) ||
                                                    m.passiveEffect.Contains(Module.PassiveEffect.MetalPerPlanet) ||
                                                    m.passiveEffect.Contains(Module.PassiveEffect.MetalPerUninhabitedPlanet) ||
                                                    m.passiveEffect.Contains(Module.PassiveEffect.MetalPerTurn) ||
                                                    m.passiveEffect.Contains(Module.PassiveEffect.MoneyPerTurn) ||
                                                    m.passiveEffect.Contains(Module.PassiveEffect.RPPerTurn) ||
                                                    m.passiveEffect.Contains(Module.PassiveEffect.RPPerOrganicPlanetScanned) ||
                                                    m.passiveEffect.Contains(Module.PassiveEffect.RPPerOrganicPlanetVisited) ||
                                                    m.passiveEffect.Contains(Module.PassiveEffect.SurveyScanner))
                                                {
                                                    nonCombatModules.Add(realParts[i]);
                                                }
                                                else
                                                {
                                                    otherModules.Add(realParts[i]);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The class-specific list is put first, and only for the matching class. The five
            // general module lists follow in a fixed order and are always added, even when empty.
            if (shipClass == Ship.ShipClass.Structure)
            {
                modulePartLists.Add(starbaseModules);
                modulePartListTitles.Add("Starbase Modules");
            }
            if (shipClass == Ship.ShipClass.Probe)
            {
                modulePartLists.Add(probeModules);
                modulePartListTitles.Add("Probe Modules");
            }
            if (shipClass == Ship.ShipClass.Missile)
            {
                modulePartLists.Add(missileModules);
                modulePartListTitles.Add("Missile Modules");
            }
            modulePartLists.Add(shieldArmourModules);
            modulePartListTitles.Add("Shield & Armour Modules");

            modulePartLists.Add(movementModules);
            modulePartListTitles.Add("Engine Modules");

            modulePartLists.Add(combatModules);
            modulePartListTitles.Add("Special Combat Modules");

            modulePartLists.Add(nonCombatModules);
            modulePartListTitles.Add("Non-Combat Modules");

            modulePartLists.Add(otherModules);
            modulePartListTitles.Add("Other Modules");





            // Each weapon lands in exactly one bucket, chosen by the first matching test below.
            List<ModularShipPart> beamWeapons = new List<ModularShipPart>();
            List<ModularShipPart> projWeapons = new List<ModularShipPart>();
            List<ModularShipPart> massWeapons = new List<ModularShipPart>();
            List<ModularShipPart> planetBombs = new List<ModularShipPart>();
            List<ModularShipPart> droneLaunchers = new List<ModularShipPart>();
            List<ModularShipPart> specialWeapons = new List<ModularShipPart>();
            for (int i = 0; i < realParts.Count; i++)
            {
                if (realParts[i].type == ModularShipPart.ShipPartType.Weapon)
                {
                    // Fetched for the player's race and this ship class, so the class limit and
                    // type checked below are those of that variant.
                    Weapon w = Weapon.Fetch(realParts[i].weapon, Level.races[Level.myRace], shipClass);
                    if (w.classLimit.Count > 0 && !w.classLimit.Contains(shipClass))
                    {
                        continue;
                    }

                    // A beam counts as a beam weapon only if it has none of the listed special
                    // effects. Such a beam matches none of the later type tests, so it goes to
                    // Drones & Fighters if its warhead has Takeover, and otherwise to Special
                    // Weapons.
                    if ((w.type == Weapon.WeaponType.AreaBeam || w.type == Weapon.WeaponType.Beam) &&
                        (!w.effect.Contains(Weapon.WeaponSpecialEffect.Communications) &&
                        !w.effect.Contains(Weapon.WeaponSpecialEffect.Destroy) &&
                        !w.effect.Contains(Weapon.WeaponSpecialEffect.DestroyPlanet) &&
                        !w.effect.Contains(Weapon.WeaponSpecialEffect.Gravity) &&
                        !w.effect.Contains(Weapon.WeaponSpecialEffect.PlasmaWeb) &&
                        !w.effect.Contains(Weapon.WeaponSpecialEffect.Propulsion) &&
                        !w.effect.Contains(Weapon.WeaponSpecialEffect.Psionic) &&
                        !w.effect.Contains(Weapon.WeaponSpecialEffect.Slow) &&
                        !w.effect.Contains(Weapon.WeaponSpecialEffect.SpinRandomly) &&
                        !w.effect.Contains(Weapon.WeaponSpecialEffect.StasisField) &&
                        !w.effect.Contains(Weapon.WeaponSpecialEffect.Takeover) &&
                        !w.effect.Contains(Weapon.WeaponSpecialEffect.TeleportRandom) &&
                        !w.effect.Contains(Weapon.WeaponSpecialEffect.Weapons)))
                    {
                        beamWeapons.Add(realParts[i]);
                    }
                    else
                    {
                        if (w.type == Weapon.WeaponType.Projectile)
                        {
                            projWeapons.Add(realParts[i]);
                        }
                        else
                        {
                            if (w.type == Weapon.WeaponType.Bomb)
                            {
                                planetBombs.Add(realParts[i]);
                            }
                            else
                            {
                                // Besides the two drone types, any weapon whose warhead for the
                                // player's race carries the Takeover effect is listed with drones
                                // and fighters.
                                if (w.type == Weapon.WeaponType.DroneHeavy || w.type == Weapon.WeaponType.Drone ||
                                    (w.warhead(Level.myRace) != null && w.warhead(Level.myRace).effect.Contains(Weapon.WeaponSpecialEffect.Takeover)))
                                {
                                    droneLaunchers.Add(realParts[i]);
                                }
                                else
                                {
                                    // All four missile types share the Missile Launchers list.
                                    if (w.type == Weapon.WeaponType.DumbMissile || w.type == Weapon.WeaponType.DumbTrackerMissile ||
                                        w.type == Weapon.WeaponType.SmartMissile || w.type == Weapon.WeaponType.SmartTrackerMissile)
                                    {
                                        massWeapons.Add(realParts[i]);
                                    }
                                    else
                                    {
                                        specialWeapons.Add(realParts[i]);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Weapon lists keep this order. Planetary Bombs is left out for Structure hulls, so
            // Special Weapons shifts from index 5 to index 4. Titles are added alongside, so
            // listOver still matches the right title.
            weaponPartLists.Add(beamWeapons);
            weaponPartListTitles.Add("Beam Weapons");

            weaponPartLists.Add(projWeapons);
            weaponPartListTitles.Add("Projectile Weapons");

            weaponPartLists.Add(massWeapons);
            weaponPartListTitles.Add("Missile Launchers");

            weaponPartLists.Add(droneLaunchers);
            weaponPartListTitles.Add("Drones & Fighters");

            if (shipClass != Ship.ShipClass.Structure)
            {
                weaponPartLists.Add(planetBombs);
                weaponPartListTitles.Add("Planetary Bombs");
            }

            weaponPartLists.Add(specialWeapons);
            weaponPartListTitles.Add("Special Weapons");



            int w2 = background.whiteImage.Width;
            int h = background.whiteImage.Height;

            // bounds, finalBounds and originalBounds are all copied from the queue window, so this
            // window appears in exactly that window's place.
            bounds = ShipYardScreen.instance.queueWindow.bounds;
            finalBounds = bounds;
            originalBounds = bounds;
            AnimateUsingExistingBounds(GameOptions.timerWindowAnimationFrames);

            // Opening the part list starts a fresh change history in the shipyard.
            ShipYardScreen.instance.changeHistory.Clear();

            scrollbar.BuildScrollbar(true, Scrollbar.ScrollbarType.NoChange);

            // Draw shows nothing beyond the base window until this is set.
            activated = true;
        }

        /// <summary>
        /// Reads the mouse once, handles this window's buttons, tabs and part clicks, then returns
        /// whatever the Window overload returns for the same mouse state. Button and part clicks
        /// only count once the window has fully opened (transition 1) and the lists have fully
        /// faded in (partListAlpha 1).
        /// </summary>
        public int HandleInput()
        {
            bool leftMouseClicked = MouseHandler.IsButtonPressed(MouseButton.LEFT);
            bool leftMouseHeld = MouseHandler.IsButtonHeld(MouseButton.LEFT);

            bool rightMouseClicked = MouseHandler.IsButtonPressed(MouseButton.RIGHT);
            bool rightMouseHeld = MouseHandler.IsButtonHeld(MouseButton.RIGHT);

            bool leftMouseReleased = MouseHandler.IsButtonReleased(MouseButton.LEFT);
            int mouseX = MouseHandler.GetMouseX();
            int mouseY = MouseHandler.GetMouseY();
            int mouseMoveX = MouseHandler.GetMouseXDelta();
            int mouseMoveY = MouseHandler.GetMouseYDelta();
            int scrollDelta = MouseHandler.GetMouseScrollDelta();

            // Outside advanced mode the cosmetic and attached tabs are hidden, so either of them
            // falls back to the modules tab.
            if (!GameOptions.shipDesignerAdvancedEditorMode && (selectedTab == 0 || selectedTab == 3))
            {
                selectedTab = 1;
            }

            // Records in the shared flag that the mouse is over this window.
            if (bounds.Contains(mouseX, mouseY))
            {
                Shared.interactedWithMenu = true;
            }


            bool clickHandled = false;
            if (leftMouseClicked)
            {
                if (partListAlpha >= 1 && transition >= 1)
                {
                    // ableToSave comes from the last Draw's ReAssessSaving and money check.
                    // ReAssessSaving leaves it false whenever no design is selected, so the Ships
                    // lookup below always has a selected index.
                    if (saveButton.Contains(mouseX, mouseY) && ableToSave && !saveButton.grayedOut)
                    {
                        // Only Structure designs charge for an update. The charge is the cost
                        // increase times the number of planets using the design, and only a
                        // positive charge is deducted. Example: old cost 100, new cost 120, 3
                        // planets gives 20 × 3 = 60 taken from spaceMoney. A cheaper design
                        // refunds nothing.
                        int cost = 0;
                        if (ShipYardScreen.instance.editingShip.hulls[0].shipClass == Ship.ShipClass.Structure)
                        {
                            cost = ShipYardScreen.instance.editingShip.moneyCost - ShipYardScreen.instance.designWindow.Ships[ShipYardScreen.instance.designWindow.SelectedShip].shipDesign.moneyCost;
                            cost = cost * ShipYardScreen.instance.planetsUsingThisDesign;
                        }
                        if (cost > 0)
                        {
                            Level.races[Level.myRace].spaceMoney -= cost;
                        }

                        ShipYardScreen.instance.SaveCurrentShip();
                        Sound.Play("button clicked");
                    }
                    if (saveAsNewDesignButton.Contains(mouseX, mouseY) && ableToSaveNew && !saveAsNewDesignButton.grayedOut)
                    {
                        ShipYardScreen.instance.OpenSaveAsNewFileDialog();
                    }
                    // Clears the selection, then switches to the main menu and back to editing, so
                    // editing restarts with no design selected. This button is not gated by any
                    // saving flag.
                    if (newDesignButton.Contains(mouseX, mouseY))
                    {
                        Sound.Play("button clicked");

                        Shared.interactedWithMenu = true;
                        ShipYardScreen.instance.designWindow.SelectedShip = -1;
                        ShipYardScreen.instance.SwitchMode(ShipYardScreen.ShipYardScreenMode.MainMenu, true);
                        ShipYardScreen.instance.SwitchMode(ShipYardScreen.ShipYardScreenMode.EditShip, true);
                    }


                    // Cosmetic and attached tabs only respond in advanced mode, matching Draw,
                    // which only places them there. Every tab click scrolls the list back to the
                    // top.
                    if (GameOptions.shipDesignerAdvancedEditorMode)
                    {
                        if (tabCosmetic.Contains(mouseX, mouseY))
                        {
                            selectedTab = 0;
                            scrollbar.moduleListScrollOffset = 0;
                        }

                        if (tabAttached.Contains(mouseX, mouseY))
                        {
                            selectedTab = 3;
                            scrollbar.moduleListScrollOffset = 0;
                        }
                    }
                    if (tabModules.Contains(mouseX, mouseY))
                    {
                        selectedTab = 1;
                        scrollbar.moduleListScrollOffset = 0;
                    }
                    if (tabWeapons.Contains(mouseX, mouseY))
                    {
                        selectedTab = 2;
                        scrollbar.moduleListScrollOffset = 0;
                    }

                }
            }

            // partOver and listOver were set by the previous Draw, so clicks and hover act on what
            // was last shown.
            if (partListAlpha >= 1 && transition >= 1)
            {
                if (leftMouseClicked)
                {
                    // The click must also fall inside the panel mask. Buttons scrolled outside the
                    // visible panel are hidden by the stencil and must not be clickable.
                    if (modulePanelMask.Contains(mouseX, mouseY))
                    {
                        if (partOver >= 0 && listOver >= 0)
                        {
                            ClickBuildingButton(partOver, listOver);
                        }
                    }
                }
                else
                {
                    // On the attached tab, hovering a part tells the shipyard which hull and part
                    // to highlight; leaving all parts resets both to -1. This only happens on
                    // frames without a left click.
                    if (selectedTab == 3 && partOver >= 0 && listOver >= 0)
                    {
                        ShipYardScreen.instance.highlightPartID = equippedPartList[listOver][partOver].partID;
                        ShipYardScreen.instance.highlightHullID = equippedPartListHullIDs[listOver];
                    }
                    else
                    {
                        if (selectedTab == 3 && (partOver < 0 || listOver < 0))
                        {
                            ShipYardScreen.instance.highlightPartID = -1;
                            ShipYardScreen.instance.highlightHullID = -1;
                        }
                    }
                }
            }


            return HandleInput(leftMouseClicked, leftMouseReleased, rightMouseClicked, rightMouseHeld, leftMouseHeld, mouseX, mouseY, mouseMoveX, mouseMoveY);
        }


        /// <summary>
        /// Queues a confirmation popup of type ChangeShipHull. Its Yes button carries the chosen
        /// hull and its Cancel button carries DialogResult.CANCEL, so nothing changes until the
        /// popup is answered.
        /// </summary>
        private void OpenDialogDiscardChangesChangeHull(ModularShip hull)
        {
            MainUI.PopupInfo info = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.ChangeShipHull);
            info.AddTitle("Discard Ship Design?", 16, true);
            info.AddText("Changing to a different base hull will discard your current design and create a new blank one. Are you sure you want to do this?", 12, true, 0.1f, 0.6f);
            info.AddLeftButton("Yes", hull);
            info.AddRightButton("Cancel", DialogResult.CANCEL);
            MainUI.AddPopupToOpenedQueue(info);
        }

        /// <summary>
        /// Replaces the edited ship with a clone of the given hull for the player's race, so later
        /// edits are made on the clone. Stats are updated before the hex grid is recoloured, and
        /// changesMade is set so ReAssessSaving can offer Update.
        /// </summary>
        public void ChangeHull(ModularShip hull)
        {
            ShipYardScreen.instance.editingShip = hull.Clone(Level.myRace);
            ShipYardScreen.instance.isPartRenderTargetDirty = true;
            ShipYardScreen.instance.editingShip.UpdateStats(Level.myRace);
            ShipYardScreen.instance.ResetHexGridColours();
            ShipYardScreen.instance.RecolourThreatenedSquares();
            ShipYardScreen.instance.changesMade = true;
            ShipYardScreen.instance.RecolourShipHexes();
        }

        /// <summary>
        /// Acts on the part at the given list and button indices of the current tab. Tabs 0 to 2
        /// hand the listed part to the shipyard to be picked up and placed. Tab 3 makes the
        /// attached part active by its hull ID and partID. The indices must come from a Draw of the
        /// same tab.
        /// </summary>
        void ClickBuildingButton(int partover, int listover)
        {
            Sound.Play("button clicked");
            Shared.interactedWithMenu = true;

            if (selectedTab == 0)
            {
                ShipYardScreen.instance.PickUpPartFromList(cosmeticPartLists[listover][partover]);
            }
            if (selectedTab == 1)
            {
                ShipYardScreen.instance.PickUpPartFromList(modulePartLists[listover][partover]);
            }
            if (selectedTab == 2)
            {
                ShipYardScreen.instance.PickUpPartFromList(weaponPartLists[listover][partover]);
            }
            if (selectedTab == 3)
            {
                ShipYardScreen.instance.SetActivePart(equippedPartListHullIDs[listover], equippedPartList[listover][partover].partID);
            }
        }

        /// <summary>
        /// Keeps the current bounds as both start and end, starts the window animation and marks
        /// the window as closing.
        /// </summary>
        public override void Close(int frames)
        {
            finalBounds = bounds;
            originalBounds = bounds;
            AnimateUsingExistingBounds(GameOptions.timerWindowAnimationFrames);
            closing = true;
        }

        public override void Animate()
        {
            base.Animate();
        }

        /// <summary>
        /// With justStencillableParts only the base window is drawn. Otherwise the whole panel is
        /// drawn, faded by the window transition: the tabs, the clipped part lists with their hover
        /// tracking, the scrollbar, the three buttons with cost and enable state, and the
        /// selected-tab highlight.
        /// </summary>
        public void Draw(Color white, Color uiColour, bool justStencillableParts)
        {
            if (justStencillableParts)
            {
                base.Draw(white, uiColour);
            }
            else
            {
                // Cubic easing: transition 0.5 gives 0.125. While the new-hull window opens, this
                // panel fades out against it. For example, that window at transition 0.8 gives t =
                // 0.512, which caps the panel's fade at 0.488.
                float realTransition = transition * transition * transition;
                if (ShipYardScreen.instance.newHullWindow.transition > 0)
                {
                    float t = ShipYardScreen.instance.newHullWindow.transition * ShipYardScreen.instance.newHullWindow.transition * ShipYardScreen.instance.newHullWindow.transition;
                    realTransition = (float)Math.Min(1 - t, realTransition);
                }

                // alphaKindaWhite dims colour and alpha to 70% for disabled labels; alphaRedWhite
                // halves green and blue for an unaffordable cost.
                Color alphaWhite = new Color(white.ToVector4() * new Vector4(1, 1, 1, realTransition));
                Color alphaKindaWhite = new Color(white.ToVector4() * new Vector4(0.7f, 0.7f, 0.7f, (0.7f * realTransition)));
                Color alphaRedWhite = new Color(white.ToVector4() * new Vector4(1, 0.5f, 0.5f, realTransition));
                Color alphauiColour = new Color(uiColour.ToVector4() * new Vector4(1, 1, 1, realTransition));

                // Ten pixels scaled by the UI scale; most gaps below are multiples of it.
                int ten = (int)(10 * Shared.uiScale);
                int middleXMinusWindow = finalBounds.X + (GameOptions.screenWidth - finalBounds.X) / 2 + ten;
                
                if (activated)
                {
                    base.Draw(alphaWhite, alphauiColour);                 
                    // Layout is redone every frame from the bottom up: the mask sits at the bottom
                    // of the background, the line just above it, and the tabs just above the line.
                    modulePanelMask.Move(background.bounds.X, background.bounds.Bottom - modulePanelMask.bounds.Height);
                    line.Move(modulePanelMask.bounds.X + ten, modulePanelMask.bounds.Top - line.bounds.Height);
                    line.Draw(alphaWhite, alphauiColour, 0);

                    int gapFromLeft = (int)(Shared.uiScale * 11);
                    if (GameOptions.shipDesignerAdvancedEditorMode)
                    {
                        // Four tabs side by side, each offset by one tabCosmetic width, starting
                        // 11 scaled pixels from the mask's left edge.
                        tabCosmetic.Move(modulePanelMask.bounds.Left + gapFromLeft, line.bounds.Y - tabCosmetic.bounds.Height);
                        tabModules.Move(modulePanelMask.bounds.Left + gapFromLeft + tabCosmetic.bounds.Width, line.bounds.Y - tabCosmetic.bounds.Height);
                        tabWeapons.Move(modulePanelMask.bounds.Left + gapFromLeft + tabCosmetic.bounds.Width * 2, line.bounds.Y - tabCosmetic.bounds.Height);
                        tabAttached.Move(modulePanelMask.bounds.Left + gapFromLeft + tabCosmetic.bounds.Width * 3, line.bounds.Y - tabCosmetic.bounds.Height);

                        // Restores the normal tab size, because the simple-mode branch enlarges
                        // these two bounds and the enlargement would otherwise remain after
                        // advanced mode is switched on.
                        tabModules.bounds = new Rectangle(tabModules.bounds.X, tabModules.bounds.Y, tabModules.finalBounds.Width, tabModules.finalBounds.Height);
                        tabWeapons.bounds = new Rectangle(tabWeapons.bounds.X, tabWeapons.bounds.Y, tabWeapons.finalBounds.Width, tabWeapons.finalBounds.Height);

                        tabCosmetic.AddText(12, true, "Cosmetic", alphaWhite, alphaWhite, true);
                        tabModules.AddText(12, true, "Modules", alphaWhite, alphaWhite, true);
                        tabWeapons.AddText(12, true, "Weapons", alphaWhite, alphaWhite, true);
                        tabAttached.AddText(12, true, "Attached", alphaWhite, alphaWhite, true);

                        tabCosmetic.Draw(alphaWhite, alphaWhite);
                        tabModules.Draw(alphaWhite, alphaWhite);
                        tabWeapons.Draw(alphaWhite, alphaWhite);
                        tabAttached.Draw(alphaWhite, alphaWhite);
                    }
                    else
                    {
                        // Simple mode shows only two tabs, with weapons two tab widths to the
                        // right. Their bounds are stretched to twice the width plus ten and 1.5
                        // times the height, raised by half a height. Example: a 100×40 tab with
                        // ten = 10 becomes 210×60, starting 20 pixels higher.
                        tabModules.Move(modulePanelMask.bounds.Left + gapFromLeft, line.bounds.Y - tabCosmetic.bounds.Height);
                        tabWeapons.Move(modulePanelMask.bounds.Left + gapFromLeft + tabCosmetic.bounds.Width * 2, line.bounds.Y - tabCosmetic.bounds.Height);

                        tabModules.bounds = new Rectangle(tabModules.bounds.X, tabModules.bounds.Y - tabModules.finalBounds.Height / 2, tabModules.finalBounds.Width * 2 + ten, tabModules.finalBounds.Height + tabModules.finalBounds.Height / 2);
                        tabWeapons.bounds = new Rectangle(tabWeapons.bounds.X + ten, tabWeapons.bounds.Y - tabWeapons.finalBounds.Height / 2, tabWeapons.finalBounds.Width * 2 + ten, tabWeapons.finalBounds.Height + tabWeapons.finalBounds.Height / 2);

                        tabModules.AddText(12, true, "Modules", alphaWhite, alphaWhite, true);
                        tabWeapons.AddText(12, true, "Weapons", alphaWhite, alphaWhite, true);

                        tabModules.Draw(alphaWhite, alphaWhite);
                        tabWeapons.Draw(alphaWhite, alphaWhite);
                    }

                    // From here on, drawing is clipped to the panel mask through the stencil
                    // buffer.
                    DrawPanelMask();

                    float separate = 10;
                    ColouredUIElement.ResetScrollbar();

                    if (partListAlpha > 0)
                    {
                        Color alphaWhite2 = new Color(alphaWhite.ToVector4() * new Vector4(1f, 1f, 1f, partListAlpha));
                        Color alphauiColour2 = new Color(alphauiColour.ToVector4() * new Vector4(1, 1, 1, partListAlpha));

                        // Reset before the lists are drawn. DrawPartList sets partOver for an
                        // enabled button under the mouse and returns true, and listOver then takes
                        // that list's index. If no button is hovered, both stay -1.
                        partOver = -1;
                        listOver = -1;

                        // Lists start 30 scaled pixels in from the mask's left edge and ten below
                        // its top, minus the scroll offset, so scrolling moves every list up
                        // together.
                        int actualX = modulePanelMask.bounds.X + ten * 3;
                        int actualY = modulePanelMask.bounds.Top - scrollbar.moduleListScrollOffset;

                        int x = actualX;
                        int y = actualY;
                        y = y + ten;


                        if (selectedTab == 0)
                        {
                            // Empty lists are skipped without taking space, but h still counts
                            // them. So listOver is the index into the full list set, which is what
                            // ClickBuildingButton indexes.
                            for (int h = 0; h < cosmeticPartLists.Count; h++)
                            {
                                if (cosmeticPartLists[h].Count > 0)
                                {
                                    bool doIt = DrawPartList(realTransition, ref alphaWhite2, ref alphauiColour2, ten, ref x, ref y, cosmeticPartLists[h], cosmeticPartListTitles[h]);
                                    if (doIt)
                                    {
                                        listOver = h;
                                    }

                                    x = actualX;
                                    // DrawPartList leaves y a header height plus ten below the
                                    // list. Subtracting the header height here leaves a gap of ten
                                    // before the next title.
                                    y = y - header.bounds.Height;
                                }
                            }
                        }
                        else if (selectedTab == 1)
                        {
                            for (int h = 0; h < modulePartLists.Count; h++)
                            {
                                if (modulePartLists[h].Count > 0)
                                {
                                    bool doIt = DrawPartList(realTransition, ref alphaWhite2, ref alphauiColour2, ten, ref x, ref y, modulePartLists[h], modulePartListTitles[h]);
                                    if (doIt)
                                    {
                                        listOver = h;
                                    }

                                    x = actualX;
                                    y = y - header.bounds.Height;
                                }
                            }
                        }
                        else if (selectedTab == 2)
                        {
                            for (int h = 0; h < weaponPartLists.Count; h++)
                            {
                                if (weaponPartLists[h].Count > 0)
                                {
                                    bool doIt = DrawPartList(realTransition, ref alphaWhite2, ref alphauiColour2, ten, ref x, ref y, weaponPartLists[h], weaponPartListTitles[h]);
                                    if (doIt)
                                    {
                                        listOver = h;
                                    }

                                    x = actualX;
                                    y = y - header.bounds.Height;
                                }
                            }
                        }
                        else if (selectedTab == 3)
                        {
                            for (int h = 0; h < equippedPartList.Count; h++)
                            {
                                // An extra header-height gap separates the lists of one hull from
                                // those of the next.
                                if (h > 0 && equippedPartListHullIDs[h] != equippedPartListHullIDs[h - 1])
                                {
                                    y = y + header.bounds.Height;
                                }

                                if (equippedPartList[h].Count > 0)
                                {
                                    string fullName = equippedPartListNames[h];
                                    // Each hull adds three lists, so more than three means several
                                    // hulls, and titles get a 1-based hull number. Example: hull
                                    // ID 1 gives "Weapons (Hull 2)".
                                    if (equippedPartList.Count > 3)
                                    {
                                        fullName = fullName + " (Hull " + (equippedPartListHullIDs[h] + 1) + ")";
                                    }
                                    bool doIt = DrawPartList(realTransition, ref alphaWhite2, ref alphauiColour2, ten, ref x, ref y, equippedPartList[h], fullName);
                                    if (doIt)
                                    {
                                        listOver = h;
                                    }

                                    x = actualX;
                                    y = y - header.bounds.Height;
                                }
                            }
                        }
                    }

                    // Restarting with plain alpha blending ends the stencil clipping, so the
                    // scrollbar and buttons below are drawn in full.
                    SpriteBatchXNA.End();
                    SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend);

                    scrollbar.Draw(alphaWhite);

                    newDesignButton.forceableMouseOver = false;
                    // The three buttons run left to right along the top of the window, ten scaled
                    // pixels apart: new design, update, save as new.
                    newDesignButton.Move(bounds.X + ten * 5, bounds.Y + ten * 2 + ten / 2);

                    saveButton.forceableMouseOver = false;
                    saveButton.Move(newDesignButton.bounds.Right + ten, newDesignButton.bounds.Y);

                    saveAsNewDesignButton.forceableMouseOver = false;
                    saveAsNewDesignButton.Move(saveButton.bounds.Right + ten, saveButton.bounds.Y);

                    // Runs before the money check below, which can then still switch ableToSave
                    // off.
                    ReAssessSaving();

                    // Same formula as the charge in HandleInput, but with no design selected the
                    // cost stays 0.
                    int cost = 0;
                    if (ShipYardScreen.instance.editingShip.hulls[0].shipClass == Ship.ShipClass.Structure)
                    {
                        if (ShipYardScreen.instance.designWindow.SelectedShip >= 0)
                        {
                            cost = ShipYardScreen.instance.editingShip.moneyCost - ShipYardScreen.instance.designWindow.Ships[ShipYardScreen.instance.designWindow.SelectedShip].shipDesign.moneyCost;
                            cost = cost * ShipYardScreen.instance.planetsUsingThisDesign;
                        }
                    }

                    // The element's own text is cleared because the label is drawn by hand below,
                    // in a colour that depends on the saving state.
                    saveButton.text = "";
                    Color col = alphaWhite;
                    // If the race cannot pay, Update is disabled for this frame and the cost is
                    // shown in red.
                    if (Level.races[Level.myRace].spaceMoney < cost)
                    {
                        col = alphaRedWhite;
                        ableToSave = false;
                    }
                    saveButton.grayedOut = !ableToSave;
                    saveAsNewDesignButton.grayedOut = !ableToSaveNew;

                    newDesignButton.Draw();
                    saveButton.Draw();

                    // With a positive cost, the Update label moves to the upper part of the
                    // button. The icon and the amount followed by " BC" fill its lower third.
                    if (cost > 0)                    
                    {
                        int t = (int)(24 * Shared.uiScale);
                        Rectangle icon = new Rectangle(saveButton.bounds.X + saveButton.bounds.Width / 8, saveButton.bounds.Bottom - saveButton.bounds.Height / 3, t, t);
                        SpriteBatchXNA.Draw(metalIcon.whiteImage, icon, col);

                        Rectangle costLabel = new Rectangle(icon.Right + t / 2, icon.Y, saveButton.bounds.Right - icon.Right, icon.Height);
                        Shared.DrawTextInBox(12, true, cost + " BC", costLabel, col, Shared.CentreAxis.yAxis);


                        Rectangle updateLabel = new Rectangle(saveButton.bounds.X, saveButton.bounds.Y, saveButton.bounds.Width, saveButton.bounds.Height - saveButton.bounds.Height / 4);
                        if (ableToSave)
                        {
                            Shared.DrawTextInBox(14, true, "Update", updateLabel, alphaWhite, Shared.CentreAxis.bothAxes);
                        }
                        else
                        {
                            Shared.DrawTextInBox(14, true, "Update ", updateLabel, alphaKindaWhite, Shared.CentreAxis.bothAxes);
                        }
                    }
                    else
                    {
                        if (ableToSave)
                        {
                            Shared.DrawTextInBox(14, true, "Update", saveButton.bounds, alphaWhite, Shared.CentreAxis.bothAxes);
                        }
                        else
                        {
                            Shared.DrawTextInBox(14, true, "Update", saveButton.bounds, alphaKindaWhite, Shared.CentreAxis.bothAxes);
                        }
                    }


                    saveAsNewDesignButton.text = "";
                    saveAsNewDesignButton.Draw();
                    if (ableToSaveNew)
                    {
                        Shared.DrawTextInBox(14, true, "Save As New Design", saveAsNewDesignButton.bounds, alphaWhite, Shared.CentreAxis.bothAxes);
                    }
                    else
                    {
                        Shared.DrawTextInBox(14, true, "Save As New Design", saveAsNewDesignButton.bounds, alphaKindaWhite, Shared.CentreAxis.bothAxes);
                    }

                    // An additive pass redraws the selected tab in blue over its normal image to
                    // highlight it. The batch is then restored to alpha blending.
                    SpriteBatchXNA.End();
                    SpriteBatchXNA.Begin(GraphicsStates.State.DrawAdditive);
                    Color highlight = new Color(Shared.blue.ToVector4() * new Vector4(1f, 1f, 1f, realTransition));
                    if (selectedTab == 0)
                        tabCosmetic.Draw(highlight, highlight);
                    else if (selectedTab == 1)
                        tabModules.Draw(highlight, highlight);
                    else if (selectedTab == 2)
                        tabWeapons.Draw(highlight, highlight);
                    else if (selectedTab == 3)
                        tabAttached.Draw(highlight, highlight);
                    SpriteBatchXNA.End();
                    SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend);
                }
            }
        }

        /// <summary>
        /// Clears the stencil buffer to 0 and draws the mask texture in a stencil-writing state
        /// using the alpha-test effect. It then leaves the batch begun in a state that only draws
        /// where the stencil was marked. Callers must draw the clipped content right after.
        /// </summary>
        void DrawPanelMask()
        {
            SpriteBatchXNA.End();
            Shared.Device.Clear(ClearOptions.Stencil, Color.Black, 0, 0);
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilMaskDraw, SpriteSortMode.Immediate, SpriteBatchXNA.alphaTestEffect);
            SpriteBatchXNA.Draw(modulePanelMask.whiteImage, modulePanelMask.bounds, Color.White);
            SpriteBatchXNA.End();
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend);
        }

        /// <summary>
        /// Draws a title and a grid of part buttons in three passes: button frames, then 3D
        /// previews of the parts, then text and costs. It advances x and y by ref so the caller can
        /// place the next list. It returns true and sets partOver when an enabled button is under
        /// the mouse.
        /// </summary>
        bool DrawPartList(float alpha, ref Color alphaWhite, ref Color alphauiColour, int ten, ref int x, ref int y, List<ModularShipPart> list, string listName)
        {
            // Added to each button index, so buttons in different lists pass different values as
            // the third argument of Draw.
            int r32 = listName.GetHashCode();

            bool doIt = false;
            header.Move(x, y);
            // y moves below the title, and x is indented by ten, so the grid starts under and
            // slightly right of the title.
            y = y + header.bounds.Height + ten;
            header.AddText(14, true, listName, alphaWhite, alphaWhite, true);
            header.Draw(alphaWhite, alphauiColour);

            x = x + ten;

            int xSeparation = shipPartButton.bounds.Width + ten;
            int ySeparation = shipPartButton.bounds.Height + ten;

            int localX = x;
            int localY = y;

            string shipPartName = "";
            List<Vector2> partCentres = new List<Vector2>();
            List<string> partOverText = new List<string>();
            
            for (int i = 0; i < list.Count; i++)
            {
                // A button is grayed, with a reason stored in shipPartName, when a one-per-ship
                // module is already on the ship or when the part's class limit excludes the edited
                // ship's class. A later failing check overwrites an earlier reason. Parts on the
                // attached tab (3) are never grayed.
                shipPartName = "";
                shipPartButton.grayedOut = false;
                if (list[i].module != null)
                {
                    Module m = Module.Fetch(list[i].module);
                    if (selectedTab < 3 && m.onePership)
                    {
                        if (ShipYardScreen.instance.editingShip.hasPart(list[i].name))
                        {
                            shipPartButton.grayedOut = true;
                            shipPartName = "Limit of one per ship";
                        }
                    }
                    if (selectedTab < 3 && m.classLimit.Count > 0 && !m.classLimit.Contains(ShipYardScreen.instance.editingShip.shipClass))
                    {
                        shipPartButton.grayedOut = true;
                        shipPartName = m.name + " not compatible with " + ShipYardScreen.instance.editingShip.shipClass.ToString() + " hull";
                    }
                }
                if (selectedTab < 3)
                {
                    if (list[i].weapon != null)
                    {
                        Weapon w = Weapon.Fetch(list[i].weapon, Level.races[Level.myRace], ShipYardScreen.instance.editingShip.shipClass);
                        if (w.classLimit.Count > 0 && !w.classLimit.Contains(ShipYardScreen.instance.editingShip.shipClass))
                        {
                            shipPartButton.grayedOut = true;
                            shipPartName = w.name + " not compatible with " + ShipYardScreen.instance.editingShip.shipClass.ToString() + " hull";
                        }
                    }
                }
                shipPartButton.Move(x, y);
                shipPartButton.parent = modulePanelMask;
                shipPartButton.Draw(alphaWhite, alphauiColour, i + r32);
                // Grayed buttons never become partOver, so they cannot be clicked or highlighted.
                if (!shipPartButton.grayedOut)
                {
                    if (shipPartButton.Contains(MouseHandler.x, MouseHandler.y))
                    {
                        partOver = i;
                        doIt = true;
                    }
                }

                // The reason text and preview centre are stored per button for the later passes;
                // an empty reason means the button is enabled.
                partOverText.Add(shipPartName);
                partCentres.Add(new Vector2(shipPartButton.bounds.Center.X, shipPartButton.bounds.Center.Y - shipPartButton.bounds.Height / 8));
                // Grid stepping: after each buttonsWide-th button the row ends. With 3 per row,
                // indices 0, 1 and 2 fill columns 0 to 2, then x returns to column 0 and y moves
                // down a row for index 3.
                if (i % buttonsWide == buttonsWide - 1)
                {
                    x = x - xSeparation * (buttonsWide - 1);
                    y = y + ySeparation;
                }
                else
                {
                    x = x + xSeparation;
                }
            }

            // The sprite batch is ended so the part previews can be rendered with the ship
            // graphics, stencil and cull states.
            SpriteBatchXNA.End();

            GraphicsStates.SetState(GraphicsStates.State.Ships);
            GraphicsStates.SetStencilMode(GraphicsStates.StencilState.UseWithDepthOn);
            GraphicsStates.SetCullMode(GraphicsStates.CullState.cullNoneSolid);
            // Each part is wrapped in a temporary ModularShip and rendered at its button's stored
            // centre. Its scale, offset and mirror settings are set on the listed part object
            // first.
            for (int i = 0; i < list.Count; i++)
            {
                ModularShip dummyModularShip = new ModularShip();
                dummyModularShip.hulls.Add(list[i]);
                list[i].partScale = new Vector3(0.20f, 0.20f, 0.20f);
                list[i].offsetPositionFromParent = Vector3.Zero;
                list[i].mirrorAxis = ModularShipPart.MirrorAxis.None;
                list[i].flipAxis = ModularShipPart.MirrorAxis.None;
                // The preview scale is divided by the larger of the width and height ratios
                // against 1920×1080. For example, a 3840×2160 screen gives ratio 2 and factor 0.5.
                // The rotation pulses with Shared.slowPulse.
                float xScale = ((float)GameOptions.screenWidth) / 1920;
                float yScale = ((float)GameOptions.screenHeight) / 1080;
                float maxScale = Math.Max(xScale, yScale);
                dummyModularShip.Draw2D(null, partCentres[i], new Vector3(180 + 180 * Shared.slowPulse, 0, 0), 0.0610f, Ship.ShipState.Alive, partListAlpha, 0, 1 / maxScale);
            }
           

            // Restarts the batch with stencil clipping so labels stay inside the panel.
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend);

            int sixteen = (int)(Shared.uiScale * 16);
            x = localX;
            y = localY;
            // Repeats the same grid walk from the saved start position. This pass takes the grayed
            // state from the stored reason text rather than rechecking the part.
            for (int i = 0; i < list.Count; i++)
            {
                shipPartButton.grayedOut = false;
                if (partOverText[i].Length > 0)
                {
                    shipPartButton.grayedOut = true;
                }

                shipPartButton.Move(x, y);

                if (shipPartButton.grayedOut)
                {
                    Shared.DrawTextInBox(12, true, partOverText[i], shipPartButton.bounds, new Color(0.7f, 0.7f, 0.7f, 0.7f), Shared.CentreAxis.bothAxes);
                }
                else
                {
                    // For the player's race, the value in met is drawn next to moneyIcon at the
                    // bottom left, the value in mon next to metalIcon at the bottom centre, and
                    // power as a negative number at the top right. Each figure is drawn only when
                    // it is above zero.
                    int mon = list[i].MoneyCost(Level.races[Level.myRace]);
                    int met = list[i].MetalCost(Level.races[Level.myRace]);
                    int pow = list[i].PowerUsage(Level.races[Level.myRace]);

                    if (met > 0)
                    {
                        moneyIcon.bounds = new Rectangle(shipPartButton.bounds.X + sixteen, shipPartButton.bounds.Bottom - sixteen * 2, ten * 2, ten * 2);
                        moneyIcon.Draw(alphaWhite, alphaWhite);
                        Shared.DrawText(10, true, "" + met, new Vector2(moneyIcon.bounds.Right + sixteen / 8, moneyIcon.bounds.Center.Y), alphaWhite, Shared.CentreAxis.yAxis);
                    }
                    if (mon > 0)
                    {
                        metalIcon.bounds = new Rectangle(shipPartButton.bounds.Center.X + sixteen, shipPartButton.bounds.Bottom - sixteen * 2, ten * 2, ten * 2);
                        metalIcon.Draw(alphaWhite, alphaWhite);
                        Shared.DrawText(10, true, "" + mon, new Vector2(metalIcon.bounds.Right + sixteen / 8, metalIcon.bounds.Center.Y), alphaWhite, Shared.CentreAxis.yAxis);
                    }
                    if (pow > 0)
                    {
                        powerIcon.bounds = new Rectangle(shipPartButton.bounds.Center.X + sixteen, shipPartButton.bounds.Top + ten, ten * 2, ten * 2);
                        powerIcon.Draw(alphaWhite, alphaWhite);
                        Shared.DrawText(10, true, "-" + pow, new Vector2(powerIcon.bounds.Right + sixteen / 8, powerIcon.bounds.Center.Y), alphaWhite, Shared.CentreAxis.yAxis);
                    }

                    string text = list[i].name;
                    Shared.DrawTextInBox(10, true, text, new Rectangle(shipPartButton.bounds.X, shipPartButton.bounds.Center.Y, shipPartButton.bounds.Width, shipPartButton.bounds.Height / 3), alphaWhite, Shared.CentreAxis.bothAxes);
                }

                partCentres.Add(new Vector2(shipPartButton.bounds.Center.X, shipPartButton.bounds.Center.Y - shipPartButton.bounds.Height / 8));
                if (i % buttonsWide == buttonsWide - 1)
                {
                    x = x - xSeparation * (buttonsWide - 1);
                    y = y + ySeparation;
                }
                else
                {
                    x = x + xSeparation;
                }
            }

            // Full rows were already stepped down inside the loop, so only a partly filled last
            // row needs one more step. Example with 3 per row: 4 parts moves down once in the loop
            // and once here, while 3 parts moves down only once. A title-height-plus-ten gap
            // follows.
            x = localX;
            if (list.Count % buttonsWide != 0)
            {
                y = y + ySeparation;
            }
            y = y + header.bounds.Height + ten;
            return doIt;
        }
        
        /// <summary>
        /// Recomputes both saving flags from scratch, and clears the shield warning, on every call.
        /// While a part is being placed, both stay off. With no selected design only Save As New is
        /// allowed, and with one selected both are. Then a missing name or a non-editable ship
        /// blocks Update. Power overuse, too few crew quarters or engines, or a shield conflict
        /// blocks both. If no changes were made, Update is blocked.
        /// </summary>
        internal void ReAssessSaving()
        {
            ableToSave = false;
            ableToSaveNew = false;
            ShipYardScreen.instance.shieldCompatibilityWarning = "";

            if (ShipYardScreen.instance != null)
            {
                if (ShipYardScreen.instance.IsActive)
                {
                    if (ShipYardScreen.instance.editingShip != null)
                    {
                        if (ShipYardScreen.instance.placingPart)
                        {
                            ableToSave = false;
                            ableToSaveNew = false;
                        }
                        else
                        {
                            if (ShipYardScreen.instance.designWindow.SelectedShip < 0)
                            {
                                ableToSave = false;
                                ableToSaveNew = true;
                            }
                            else
                            {
                                ableToSave = true;
                                ableToSaveNew = true;
                            }
                        }

                        // A missing or empty name, or a non-editable design, only blocks Update;
                        // the design can still be saved as new.
                        if (ShipYardScreen.instance.editingShip.shipName == null || ShipYardScreen.instance.editingShip.shipName.Equals(string.Empty) || !ShipYardScreen.instance.editingShip.editable)
                        {
                            ableToSave = false;
                        }

                        // Example: power usage 12 against a maximum of 10, or 1 engine where 2 are
                        // required, disables both save buttons.
                        if (ShipYardScreen.instance.editingShip.powerUsage > ShipYardScreen.instance.editingShip.powerUsageMax ||
                            ShipYardScreen.instance.editingShip.numCrewQuarters < ShipYardScreen.instance.editingShip.numCrewQuartersRequired ||
                            ShipYardScreen.instance.editingShip.numEngines < ShipYardScreen.instance.editingShip.numEnginesRequired)
                        {
                            ableToSaveNew = false;
                            ableToSave = false;
                        }


                        // A module with RejectsShields cannot be combined with any module that has
                        // shield HP. When both are attached, saving is blocked and the rejecting
                        // module's name becomes the shipyard's warning.
                        int numShields = 0;
                        bool isPhaseShield = false; ;
                        string phaseShieldName = "";
                        for (int j = 0; j < ShipYardScreen.instance.editingShip.modulesAttached.Count; j++)
                        {
                            Module module = Module.Fetch(ShipYardScreen.instance.editingShip.modulesAttached[j]);
                            if (module.shieldHP > 0)
                            {
                                numShields++;
                            }

                            if (module.passiveEffect.Contains(Module.PassiveEffect.RejectsShields))
                            {
                                phaseShieldName = module.name;
                                isPhaseShield = true;
                            }
                        }

                        if (isPhaseShield && numShields > 0)
                        {
                            ableToSaveNew = false;
                            ableToSave = false;
                            ShipYardScreen.instance.shieldCompatibilityWarning = phaseShieldName;
                        }

                        //If no changes have been made
                        if (!ShipYardScreen.instance.changesMade)
                        {
                            ableToSave = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the attached-part lists from the edited ship. For each hull it adds three lists
        /// in the order modules, weapons, cosmetic, each tagged with that hull's index. The first
        /// entry of each hull's part list is left out, and every part that is neither a module nor
        /// a weapon counts as cosmetic.
        /// </summary>
        public void UpdateEquippedParts()
        {
            equippedPartList = new List<List<ModularShipPart>>();
            equippedPartListNames = new List<string>();
            equippedPartListHullIDs = new List<int>();
            for (int j = 0; j < ShipYardScreen.instance.editingShip.hulls.Count; j++)
            {
                List<ModularShipPart> parts = ShipYardScreen.instance.editingShip.hulls[j].GetPartList(-1);

                List<ModularShipPart> cosmetic = new List<ModularShipPart>();
                List<ModularShipPart> weapons = new List<ModularShipPart>();
                List<ModularShipPart> modules = new List<ModularShipPart>();
                for (int i = 0; i < parts.Count; i++)
                {
                    // The lists hold the results of Clone instead of the entries GetPartList
                    // returned. DrawPartList later sets the preview scale, offset and mirroring on
                    // these entries.
                    parts[i] = parts[i].Clone();
                    if (i > 0)
                    {
                        if (parts[i].type == ModularShipPart.ShipPartType.Module)
                        {
                            modules.Add(parts[i]);
                        }
                        else if (parts[i].type == ModularShipPart.ShipPartType.Weapon)
                        {
                            weapons.Add(parts[i]);
                        }
                        else
                        {
                            cosmetic.Add(parts[i]);
                        }
                    }
                }

                // Three consecutive entries per hull. Draw relies on this to spot several hulls
                // (count above 3) and to add gaps when the hull ID changes. HandleInput and
                // ClickBuildingButton read the hull ID at the same index as the list.
                equippedPartList.Add(modules);
                equippedPartListNames.Add("Modules");
                equippedPartListHullIDs.Add(j);

                equippedPartList.Add(weapons);
                equippedPartListNames.Add("Weapons");
                equippedPartListHullIDs.Add(j);

                equippedPartList.Add(cosmetic);
                equippedPartListNames.Add("Cosmetic");
                equippedPartListHullIDs.Add(j);
            }
        }
    }
}
