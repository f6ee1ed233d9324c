/*
 * Drives the planet screen's side panel for acting against a planet: bombing, an intelligence
 * summary and spying. Activate picks the planet and gathers the player's ships parked at its star
 * as attackers. It also builds a defense fleet for the non-player race that holds the most
 * colonies. BuildBuildingList then turns weapons, marines, crew, spy pods, installed spies and
 * colonies into icon lists whose tags point back at the game objects. Each frame Draw positions
 * the tabs, masks the panel with the stencil buffer and lays the active tab's icons out in
 * scrolled grids, while HandleInput switches tabs and stores selection indices into those lists.
 * Grey-out flags, the engage button's visibility, spyMissionOver and spyCameraOver are written
 * while drawing and read by the next click.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
namespace Predestination
{
    public class PlanetScreenHostileWindow : Window
    {
        /// <summary>
        /// Index into spyMissionsAvailable of the mission block under the mouse at the last draw,
        /// or -1. DrawSpyingActionList resets it every frame and DrawSpyMission sets it on hover,
        /// so a click in HandleSpyingTab acts on whatever the most recent Draw saw under the
        /// cursor.
        /// </summary>
        public int spyMissionOver;
        /// <summary>
        /// Planet currently shown. Activate compares the incoming planet with this one before
        /// overwriting it, and only a change of planet makes it pass true to the scrollbar rebuild.
        /// </summary>
        public Planet planet;
        /// <summary>
        /// Attackers are the ships of the player's stationary fleets at the planet's star.
        /// Defenders come from the planet's defense fleet for the strongest non-player colony
        /// owner, and are emptied when that fleet is only the planet itself. Both are rebuilt only
        /// by Activate, not by Refresh.
        /// </summary>
        public List<Ship> attackers, defenders;
        /// <summary>
        /// Its image is drawn into the stencil buffer to clip the scrolled list, and its bounds
        /// decide whether the mouse is over the list. Every list icon and the engage button use it
        /// as parent, and it is re-anchored to the bottom of finalBounds on activation and every
        /// drawn frame.
        /// </summary>
        public ColouredUIElement modulePanelMask;
        /// <summary>
        /// Each list's icons carry their model object in tag. Bomb icons hold a List&lt;Weapon&gt;
        /// of same-named weapons, troop icons a synthetic Weapon, spy pod icons a Module, and
        /// active-spy icons a Spying.Spy or no tag for an empty slot. City icons hold a Colony and
        /// ship icons a Ship. Selection indices point into these lists.
        /// </summary>
        public List<ColouredUIElement> bombIcon, troopIcon, spyActiveIcon, 
            spyPodIcon, cityShortcutIcon, friendlyShipIcons, enemyShipIcons;
        /// <summary>
        /// Its visible flag is cleared and reset by DrawBombList every frame, and HandlebombingTab
        /// only reacts to it while visible, so it is clickable only after a draw in which both
        /// sides had ships.
        /// </summary>
        public ColouredUIElement engageEnemyForcesButton;
        /// <summary>
        /// damageIcon is never drawn here; only its height is used to place damage and combat-bonus
        /// text near the bottom of an icon. moneyIcon is reused with fresh bounds for every cost
        /// label.
        /// </summary>
        private ColouredUIElement damageIcon, moneyIcon, energyIcon,
            energyIconNegative;
        /// <summary>
        /// Off-screen and partly on-screen window rectangles worked out in the constructor; the
        /// window starts at inactiveBounds.
        /// </summary>
        private Rectangle activeBounds, inactiveBounds;
        /// <summary>
        /// Background pictures for bomb icons; DrawBombIcon chooses one from the first weapon's
        /// type, and troop icons always use the army picture.
        /// </summary>
        private Texture2D bombIconBomb, bombIconBeam, bombIconAreaEffect, bombIconDrone,
            bombIconMissile, bombIconProjectile, bombIconArmy;

        /// <summary>
        /// line is the separator under the tabs: tabs are placed so their bottom edge touches its
        /// top, and Draw moves it to the top of the panel mask. The three tabs are mutually
        /// exclusive through their activated flags, which HandleInput sets as a group.
        /// </summary>
        public ColouredUIElement line, spyingTab, statsTab, bombingTab;
        /// <summary>
        /// meter is the background plate behind each stats row; its height plus two pixels sets the
        /// row spacing in the list drawers.
        /// </summary>
        private ColouredUIElement foodIcon, mineralIcon, uraniumIcon, researchIcon, coalIcon, 
            popIcon, meter;

        /// <summary>
        /// One header element shared by every section. Each drawer moves it and rewrites its text
        /// just before drawing, so no header keeps its own state between sections.
        /// </summary>
        private ColouredUIElement territoryHeader;

        /// <summary>
        /// -1 means nothing selected. Bomb and troop selections exclude each other, and right click
        /// or Escape clears any of the three in HandleInput.
        /// </summary>
        public int selectedBomb, selectedTroop, selectedSpyPod;
        /// <summary>
        /// Parallel to spyPodIcon: entry i is the ship carrying the pod module shown by
        /// spyPodIcon[i]. Both are rebuilt together in BuildSpyPodList.
        /// </summary>
        public List<Ship> spyPodIconShip;

        /// <summary>
        /// Parallel lists: missionChance[i] is the simulated success percentage of
        /// spyMissionsAvailable[i] for the first installed spy. DrawSpyMission reads missionChance
        /// by the same index, so both lists must always be rebuilt together.
        /// </summary>
        public List<Spying.SpyMission> spyMissionsAvailable;
        public List<int> missionChance;
        /// <summary>
        /// spyMissionBackgroundBlock is one element reused for every mission row; it also serves as
        /// the lock object guarding the mission lists across UpdateAvailableMissions,
        /// HandleSpyingTab and the spying drawers.
        /// </summary>
        private ColouredUIElement spyInfiltrationIcon, spyMissionBackgroundBlock, spySuccessChance, spyMissionTurns;
        private Texture2D spyDropPodIcon, spyInstalledIcon;
        private Texture2D spyCameraIcon;
        private Matrix view;
        /// <summary>
        /// Filled by FindSpySatellite: whether a player ship with a SpyBonus module sits at the
        /// planet's star, and its fleet and ship positions in Level.fleets. spyCameraOver is set
        /// while drawing when the install button is hovered.
        /// </summary>
        bool spyCameraInSystem;
        int spyCameraFleet;
        int spyCameraShip;
        bool spyCameraOver;

        Vector3 rot;
        Vector3 camPos;

        /// <summary>
        /// Set from outside to ask for a rebuild; HandleInput performs it through Refresh at the
        /// start of its next call, before any click is processed.
        /// </summary>
        public bool scheduleRefresh;
        public Scrollbar scrollbar;

        /// <summary>
        /// Loads icons and textures, creates the three tabs and works out the window rectangles
        /// from the background image scaled by Shared.uiScale. The window ends parked at
        /// inactiveBounds with nothing selected.
        /// </summary>
        public PlanetScreenHostileWindow(string windowName, int topLeftX, int topLeftY, int width, int height) : base("PlanetColony", topLeftX, topLeftY, width, height)
        {
            popIcon = new ColouredUIElement("", "populationicon", "", 0, 0);
            damageIcon = new ColouredUIElement("", "metalicon", "", 0, 0);
            moneyIcon = new ColouredUIElement("", "moneyicon", "", 0, 0);
            energyIcon = new ColouredUIElement("", "powericonon", "", 0, 0);
            energyIconNegative = new ColouredUIElement("", "powericonoff", "", 0, 0);
            // -1 in every selection and hover index marks "nothing", which the handlers and
            // drawers test with >= 0.
            selectedBomb = -1;
            selectedTroop = -1;
            selectedSpyPod = -1;
            spyMissionOver = -1;
            spyPodIconShip = new List<Ship>();
            spyMissionsAvailable = new List<Spying.SpyMission>();
            missionChance = new List<int>();

            foodIcon = new ColouredUIElement("", "foodicon", "", 0, 0);
            mineralIcon = new ColouredUIElement("", "mineralicon", "", 0, 0);
            uraniumIcon = new ColouredUIElement("", "uraniumicon", "", 0, 0);
            coalIcon = new ColouredUIElement("", "coalicon", "", 0, 0);
            researchIcon = new ColouredUIElement("", "researchicon", "", 0, 0);

            // Texture paths include GameOptions.UIName, so the selected UI skin decides which
            // folder the bomb and spy pictures are loaded from.
            bombIconBomb = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\PlanetScreen\\bombIconBomb.png");
            bombIconBeam = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\PlanetScreen\\bombIconBeam.png");
            bombIconAreaEffect = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\PlanetScreen\\bombIconAreaEffect.png");
            bombIconDrone = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\PlanetScreen\\bombIconDrone.png");
            bombIconMissile = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\PlanetScreen\\bombIconMissile.png");
            bombIconProjectile = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\PlanetScreen\\bombIconProjectile.png");
            bombIconArmy = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\PlanetScreen\\bombIconArmy.png");
            spyCameraIcon = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\PlanetScreen\\Spy Install camera.png");
            spyDropPodIcon = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\PlanetScreen\\Spy Drop Pod Icon.png");
            spyInstalledIcon = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\PlanetScreen\\Spy Installed Icon.png");
            spyInfiltrationIcon = new ColouredUIElement("", "\\PlanetScreen\\Spy Infiltration Rating Icon", "", 0, 0);
            spyMissionBackgroundBlock = new ColouredUIElement("", "\\PlanetScreen\\Spy Mission Background Block", "", 0, 0);
            spySuccessChance = new ColouredUIElement("", "\\PlanetScreen\\Spy Success Chance Icon", "", 0, 0);
            spyMissionTurns = new ColouredUIElement("", "\\PlanetScreen\\Spy Mission Turns Icon", "", 0, 0);

            spyCameraInSystem = false;
            spyCameraFleet = -1;
            spyCameraShip = -1;

            // Placed with its top-left at the window's bottom-left, then raised by its own height
            // so its bottom edge lines up with the window's bottom.
            modulePanelMask = new ColouredUIElement("", "\\PlanetScreen\\panelmask", "", bounds.Left, bounds.Bottom);
            modulePanelMask.MoveBy(0, -modulePanelMask.bounds.Height);

            scrollbar = new Scrollbar(modulePanelMask, 0, Scrollbar.ScrollbarType.LeftWithAngle);

            line = new ColouredUIElement("\\PlanetScreen\\Line", topLeftX, topLeftY + 100);
            line.forceableMouseOver = true;
            // Tabs start far off-screen at -1000,-1000; Draw gives them their real positions each
            // frame before drawing them.
            bombingTab = new ColouredUIElement("PlanetScreen\\Planet Global Tab", -1000, -1000);
            bombingTab.AddText(10, false, "Bombing", Color.White, Color.White);
            bombingTab.mouseoverOnActivatedAndMouseover = true;
            // The bombing tab is the default; Activate restores this choice every time a planet is
            // opened.
            bombingTab.activated = true;
            MainUI.tooltips.Register(bombingTab, "Bombing Tab", "Drop bombs on the planet. Troop drops for capturing cities will be added in a future update.");
            statsTab = new ColouredUIElement("PlanetScreen\\Planet Global Tab", -1000, -1000);
            statsTab.AddText(10, false, "Intelligence", Color.White, Color.White);
            statsTab.mouseoverOnActivatedAndMouseover = true;
            statsTab.activated = false;
            MainUI.tooltips.Register(statsTab, "Intelligence Tab", "A breakdown of your intelligence on the planet, gathered by spies and ships in orbit.");
            spyingTab = new ColouredUIElement("PlanetScreen\\Planet Global Tab", -1000, -1000);
            spyingTab.AddText(10, false, "Spying", Color.White, Color.White);
            spyingTab.mouseoverOnActivatedAndMouseover = true;
            spyingTab.activated = false;
            MainUI.tooltips.Register(spyingTab, "Spying Tab", "Insert spies into the planet and send them on sabotage, espionage or intelligence missions.");

            meter = new ColouredUIElement("PlanetScreen\\Stats Button", 0, 0);

            territoryHeader = new ColouredUIElement("", "PlanetScreen\\Territory Header White", "", 0, 0);
            territoryHeader.AddText(16, true, "Territory Infrastructure:", Color.White, Color.White, true);

            rot = new Vector3(0, 0, 0);
            camPos = new Vector3(0, 1, 0);

            // The final rectangle is right-aligned and vertically centred. For example, a
            // 1920x1080 screen, a 400x600 image and uiScale 1 give X = 1520, Y = 540 - 300 = 240,
            // size 400x600.
            finalBounds.X = GameOptions.screenWidth - (int)(background.whiteImage.Width * Shared.uiScale);
            finalBounds.Y = GameOptions.screenHeight / 2 - (int)(background.whiteImage.Height * Shared.uiScale) / 2;
            finalBounds.Width = (int)(background.whiteImage.Width * Shared.uiScale);
            finalBounds.Height = (int)(background.whiteImage.Height * Shared.uiScale);

            // Parked position: the left edge lies three quarters of the window width past the
            // right screen edge, so the window is fully hidden. With the numbers above X = 1920 +
            // 300 = 2220.
            inactiveBounds.X = GameOptions.screenWidth + (int)( background.whiteImage.Width * 0.75f * Shared.uiScale);
            inactiveBounds.Y = GameOptions.screenHeight / 2 - (int)(background.whiteImage.Height * Shared.uiScale) / 2;
            inactiveBounds.Width = (int)(background.whiteImage.Width * Shared.uiScale);
            inactiveBounds.Height = (int)(background.whiteImage.Height * Shared.uiScale);

            // Peek position, three quarters of the window width in from the right edge (1920 - 300
            // = 1620 in the same example), sharing the parked Y.
            activeBounds.X = GameOptions.screenWidth - (int)(background.whiteImage.Width * 0.75f * Shared.uiScale);
            activeBounds.Y = inactiveBounds.Y;
            activeBounds.Width = (int)(inactiveBounds.Width * Shared.uiScale);
            activeBounds.Height = (int)(inactiveBounds.Height * Shared.uiScale);

            engageEnemyForcesButton = new ColouredUIElement("PlanetScreen\\engageEnemyForces",
            "PlanetScreen\\engageEnemyForces", "PlanetScreen\\engageEnemyForces", 0, 0);
            engageEnemyForcesButton.parent = modulePanelMask;

            // bounds and finalBounds are both set to the parked rectangle, so the window sits
            // hidden with no animation pending until something moves it.
            bounds = inactiveBounds;
            finalBounds = inactiveBounds;
        }

        /// <summary>
        /// Binds the window to a planet and rebuilds all of its data: selections reset, tabs reset
        /// to bombing, attackers and defenders gathered, icon lists rebuilt, scrollbar rebuilt, and
        /// finally activated set. Calling it again for the same planet keeps the scroll position.
        /// </summary>
        public void Activate(Planet planetToActivate)
        {
            bool sameAsLast = false;
            selectedBomb = -1;
            selectedTroop = -1;
            selectedSpyPod = -1;

            if (planet == planetToActivate)
            {
                sameAsLast = true;
            }

            planet = planetToActivate;
            int width = background.whiteImage.Width;
            int height = background.whiteImage.Height;

            // The panel mask is pinned to the bottom of the final window rectangle, keeping its
            // own size, so the list area follows the window wherever it ends up.
            modulePanelMask.bounds = new Rectangle(finalBounds.X, finalBounds.Bottom - modulePanelMask.bounds.Height,
                modulePanelMask.bounds.Width, modulePanelMask.bounds.Height);

            statsTab.grayedOut = false;
            spyingTab.grayedOut = false;
            bombingTab.grayedOut = false;
            statsTab.activated = false;
            spyingTab.activated = false;
            bombingTab.activated = true;

            // A negative owner marks an unowned planet: there is no intelligence or spying to
            // show, so only the bombing tab stays usable.
            if (planetToActivate.owner < 0)
            {
                statsTab.grayedOut = true;
                spyingTab.grayedOut = true;
                bombingTab.grayedOut = false;
            }

            int oldOwner = planet.originalOwner;
            // Counts colonies per race, indexed by race id; colonies with a negative owner are
            // skipped so they never index the array.
            int[] owners = new int[Level.races.Count];
            for (int c = 0; c < planet.colonies.Count; c++)
            {
                if (planet.colonies[c].owner < 0)
                {
                    continue;
                }
                owners[planet.colonies[c].owner]++;
            }
            int maxOwned = -1;
            int maxOwner = -1;
            // Chooses the race with the most colonies other than the player. The strict
            // greater-than lets the lower race index win ties: counts {player: 2, race 1: 3, race
            // 2: 3} give race 1.
            for (int c = 0; c < owners.Length; c++)
            {
                if (owners[c] > 0 && owners[c] > maxOwned)
                {
                    if (c != Level.myRace)
                    {
                        maxOwned = owners[c];
                        maxOwner = c;
                    }
                }
            }
            // With no non-player colony owner there is nobody to defend the planet, so the
            // defender list is empty rather than generated.
            if (maxOwner == -1)
            {
                defenders = new List<Ship>();
            }
            else
            {
                defenders = planet.GenerateDefenseFleet(true, maxOwner);
            }
            attackers = new List<Ship>();

            // A generated fleet made only of the planet itself counts as no defenders. This keeps
            // the engage button hidden and lets the bombing and ground combat sections appear in
            // DrawBombList.
            if (defenders.Count == 1 && defenders[0].isPlanet)
            {
                defenders = new List<Ship>();
            }
            // A fleet counts as attacking when its destination equals its start star, meaning it
            // is not travelling, when that star is the planet's star, and when it belongs to the
            // player. Every ship of such fleets joins the attackers.
            for (int f = 0; f < Level.fleets.Count; f++)
            {
                if (Level.fleets[f].destinationStar == Level.fleets[f].startStar)
                {
                    if (Level.galaxy.stars[Level.fleets[f].destinationStar] == planet.parentStar)
                    {
                        if (Level.fleets[f].owner == Level.myRace)
                        {
                            attackers.AddRange(Level.fleets[f].ships);
                        }
                    }
                }
            }

            // The icon lists must exist before the scrollbar is rebuilt; activated is set last, so
            // Refresh does nothing until a planet has been fully set up.
            BuildBuildingList();

            scrollbar.BuildScrollbar(!sameAsLast);

            activated = true;
        }

        /// <summary>
        /// Rebuilds every icon list from the current planet, attackers and defenders.
        /// BuildSpyActiveList also refreshes the mission list, and FindSpySatellite updates the
        /// satellite fields the spying tab draws from. Used by Activate and Refresh.
        /// </summary>
        public void BuildBuildingList()
        {
            BuildBombList();
            BuildTroopList();
            BuildSpyPodList();
            BuildSpyActiveList();
            FindSpySatellite(Level.myRace);
            BuildFriendlyShipList();
            BuildEnemyShipList();
            BuildCityShortcutList();
        }

        private void BuildCityShortcutList()
        {
            // The old icons' tooltip registrations are removed before the list is replaced, so the
            // tooltip system does not keep entries for icons that are no longer drawn.
            if (cityShortcutIcon != null)
            {
                foreach (ColouredUIElement c in cityShortcutIcon)
                {
                    MainUI.tooltips.DeRegister(c);
                }
            }
            cityShortcutIcon = new List<ColouredUIElement>();
            // One icon per colony, in colony order, so icon index i is also the colony index
            // HandleStatsTab passes to ZoomToColony.
            for (int i = 0; i < planet.colonies.Count; i++)
            {
                ColouredUIElement newIcon = new ColouredUIElement("PlanetScreen\\Small Territory Icon", 0, 0);
                newIcon.parent = modulePanelMask;
                cityShortcutIcon.Add(newIcon);
                if (planet.colonies.Count > i)
                {
                    newIcon.tag = planet.colonies[i];
                    MainUI.tooltips.Register(newIcon, planet.colonies[i], TooltipWindow.TooltipType.PlanetTooltipCity);
                }
            }
        }

        /// <summary>
        /// One icon per defender with the Ship as tag. Draw uses these icons' centres to render the
        /// ship models, and their names are drawn on top of them.
        /// </summary>
        private void BuildEnemyShipList()
        {
            if (enemyShipIcons != null)
            {
                foreach (ColouredUIElement c in enemyShipIcons)
                {
                    MainUI.tooltips.DeRegister(c);
                }
            }
            enemyShipIcons = new List<ColouredUIElement>();
            for (int i = 0; i < defenders.Count; i++)
            {
                ColouredUIElement newIcon = new ColouredUIElement("PlanetScreen\\Tiny Territory Icon", 0, 0);
                newIcon.tag = defenders[i];
                newIcon.parent = modulePanelMask;
                newIcon.mouseoverOnActivated = true;
                newIcon.tag = defenders[i];
                enemyShipIcons.Add(newIcon);
            }
        }

        /// <summary>
        /// Same construction as the enemy list but from the attackers.
        /// </summary>
        private void BuildFriendlyShipList()
        {
            if (friendlyShipIcons != null)
            {
                foreach (ColouredUIElement c in friendlyShipIcons)
                {
                    MainUI.tooltips.DeRegister(c);
                }
            }
            friendlyShipIcons = new List<ColouredUIElement>();
            for (int i = 0; i < attackers.Count; i++)
            {
                ColouredUIElement newIcon = new ColouredUIElement("PlanetScreen\\Tiny Territory Icon", 0, 0);
                newIcon.tag = attackers[i];
                newIcon.parent = modulePanelMask;
                newIcon.mouseoverOnActivated = true;
                newIcon.tag = attackers[i];
                friendlyShipIcons.Add(newIcon);
            }
        }

        /// <summary>
        /// Builds one bomb icon per distinct weapon name across all attacking ships. Usable weapons
        /// are pooled so ammo from several ships shows as one entry.
        /// </summary>
        private void BuildBombList()
        {
            if (bombIcon != null)
            {
                foreach (ColouredUIElement c in bombIcon)
                {
                    MainUI.tooltips.DeRegister(c);
                }
            }
            bombIcon = new List<ColouredUIElement>();
            List<List<Weapon>> bombs = new List<List<Weapon>>();

            //we are now grouping all bombs of the same name and type together, so that we get no duplicates in the list showing on the
            //planet screen, but the ammo is spread between the bombs.
            for (int i = 0; i < attackers.Count; i++)
            {
                for (int j = 0; j < attackers[i].weapons.Count; j++)
                {
                    Weapon testBomb = attackers[i].weapons[j];
                    // Psionic weapons are switched on or off as bombs by their owner race's
                    // enableConquerMorale flag. This writes to the weapon object itself, so the
                    // setting holds outside this window too.
                    if (testBomb.synergiesType == Weapon.WeaponSynergiesType.Psionic)
                    {
                        if (Level.races[attackers[i].owner].enableConquerMorale)
                        {
                            testBomb.canBeUsedAsBomb = true;
                        }
                        else
                        {
                            testBomb.canBeUsedAsBomb = false;
                        }
                    }
                    // A weapon qualifies when it can bomb, still has ammo or does not use ammo, is
                    // not disabled, and carries no marines or teleport marines; marine carriers
                    // are handled by BuildTroopList instead.
                    if (testBomb.canBeUsedAsBomb && (testBomb.ammo != 0 || !testBomb.hasAmmo) && !testBomb.disabled && testBomb.marines == 0 && testBomb.teleportMarines == 0)
                    {
                        // The firing ship is stored on the weapon so later use of a pooled weapon
                        // can still tell which ship it came from.
                        testBomb.firedFromShip = attackers[i];
                        bool saved = false;
                        // Groups by name only: two ships carrying "Nuke" and one carrying "Laser"
                        // give [Nuke, Nuke] and [Laser]. A new group is created only when no group
                        // matches, so at most one group ever has a given name.
                        for (int k = 0; k < bombs.Count; k++)
                        {
                            if (bombs[k][0].name == testBomb.name)
                            {
                                bombs[k].Add(testBomb);
                                saved = true;
                            }
                        }
                        if (!saved)
                        {
                            List<Weapon> newBombAmmo = new List<Weapon>();
                            newBombAmmo.Add(testBomb);
                            bombs.Add(newBombAmmo);
                        }
                    }
                }
            }

            // The whole group is the icon's tag, and the tooltip uses the first weapon's name and
            // description since all members share the name.
            for (int b = 0; b < bombs.Count; b++)
            {
                ColouredUIElement newIcon = new ColouredUIElement("PlanetScreen\\Small Territory Icon", 0, 0);
                newIcon.tag = bombs[b];
                newIcon.parent = modulePanelMask;
                MainUI.tooltips.Register(newIcon, bombs[b][0].name, bombs[b][0].description);
                bombIcon.Add(newIcon);
            }
        }

        /// <summary>
        /// Makes synthetic Weapon objects that stand for each attacking ship's marines and, for
        /// teleport-capable ships, its crew. Their ammo capacity is the headcount, so they can be
        /// shown and selected like bombs. An empty attacker list leaves the troop list empty.
        /// </summary>
        private void BuildTroopList()
        {
            if (troopIcon != null)
            {
                foreach (ColouredUIElement c in troopIcon)
                {
                    MainUI.tooltips.DeRegister(c);
                }
            }
            troopIcon = new List <ColouredUIElement>();
            if (attackers == null)
            {
            }
            else
            {
                if (attackers.Count == 0)
                {
                    return;
                }
                List<Weapon> marines = new List<Weapon>();
                for (int a = 0; a < attackers.Count; a++)
                {
                    int marineCount = 0;
                    for (int m = 0; m < attackers[a].modules.Count; m++)
                    {
                        for (int e = 0; e < attackers[a].modules[m].passiveEffect.Count; e++)
                        {
                            if (attackers[a].modules[m].passiveEffect[e] == Module.PassiveEffect.MarineBonus)
                            {
                                marineCount += (int)attackers[a].modules[m].effectStrengthPassive[e];
                            }
                        }
                    }
                }

                // A marine entry is made for every attacker with at least one marine, regardless
                // of other weapons.
                for (int i = 0; i < attackers.Count; i++)
                {
                    if (attackers[i].marines != null && attackers[i].marines.crewList.Count > 0)
                    {
                        // Teleporting is possible when any weapon on the ship has teleportMarines
                        // above zero; this switches the entry from a drop to a transport.
                        bool teleport = false;
                        for (int j = 0; j < attackers[i].weapons.Count; j++)
                        {
                            if (attackers[i].weapons[j].teleportMarines > 0)
                            {
                                teleport = true;
                            }
                        }
                        // Combat bonus is the owner race's tech and race ground bonuses plus each
                        // MarineBonus module strength truncated to an int. Tech 2, race 1 and one
                        // module of 3.7 give 2 + 1 + 3 = 6.
                        float damage = (Level.races[attackers[i].owner].groundCombatBonusTech + Level.races[attackers[i].owner].groundCombatBonusRace);
                        for (int m = 0; m < attackers[i].modules.Count; m++)
                        {
                            for (int e = 0; e < attackers[i].modules[m].passiveEffect.Count; e++)
                            {
                                if (attackers[i].modules[m].passiveEffect[e] == Module.PassiveEffect.MarineBonus)
                                {
                                    damage += (int)attackers[i].modules[m].effectStrengthPassive[e];
                                }
                            }
                        }
                        Weapon newTroopPod = new Weapon();
                        newTroopPod.damage = damage;
                        if (teleport)
                        {
                            // Exactly one of teleportMarines and marines is set to 1, which
                            // DrawTroopIcon multiplies by ammo to show the headcount.
                            newTroopPod.teleportMarines = 1;
                            newTroopPod.name = "Transport Marines From " + attackers[i].name;

                        }
                        else
                        {
                            newTroopPod.marines = 1;
                            newTroopPod.name = "Drop Marines From " + attackers[i].name;
                        }
                        newTroopPod.type = Weapon.WeaponType.Bomb;
                        // One unit of ammo per marine in the ship's marine crew list, so each use
                        // sends one marine.
                        newTroopPod.SetAmmoCapacity(attackers[i].marines.crewList.Count);
                        newTroopPod.firedFromShip = attackers[i];
                        // isShipCrew separates these marine entries from crew entries built below,
                        // which otherwise look alike.
                        newTroopPod.isShipCrew = false;
                        marines.Add(newTroopPod);
                    }

                    // Crew entries exist only for ships that can teleport; without teleport a crew
                    // list adds nothing to the troop list.
                    if (attackers[i].crew != null && attackers[i].crew.crewList.Count > 0)
                    {
                        bool teleport = false;
                        for (int j = 0; j < attackers[i].weapons.Count; j++)
                        {
                            if (attackers[i].weapons[j].teleportMarines > 0)
                            {
                                teleport = true;
                            }
                        }
                        float damage = (Level.races[attackers[i].owner].groundCombatBonusTech + Level.races[attackers[i].owner].groundCombatBonusRace);
                        for (int m = 0; m < attackers[i].modules.Count; m++)
                        {
                            for (int e = 0; e < attackers[i].modules[m].passiveEffect.Count; e++)
                            {
                                if (attackers[i].modules[m].passiveEffect[e] == Module.PassiveEffect.MarineBonus)
                                {
                                    damage += (int)attackers[i].modules[m].effectStrengthPassive[e];
                                }
                            }
                        }
                        Weapon newTroopPod = new Weapon();
                        newTroopPod.damage = damage;
                        if (teleport)
                        {
                            newTroopPod.teleportMarines = 1;
                            newTroopPod.name = "Transport Ship Crew From " + attackers[i].name;
                            newTroopPod.type = Weapon.WeaponType.Bomb;
                            newTroopPod.SetAmmoCapacity(attackers[i].crew.crewList.Count);
                            newTroopPod.firedFromShip = attackers[i];
                            newTroopPod.isShipCrew = true;
                            marines.Add(newTroopPod);
                        }
                    }
                }
                // Icons follow the order of the troop entries, marines before crew for each ship
                // in attacker order.
                for (int b = 0; b < marines.Count; b++)
                {
                    ColouredUIElement newIcon = new ColouredUIElement("PlanetScreen\\Small Territory Icon", 0, 0);
                    newIcon.tag = marines[b];
                    newIcon.parent = modulePanelMask;
                    MainUI.tooltips.Register(newIcon, marines[b].name, marines[b].description);
                    troopIcon.Add(newIcon);
                }
            }
        }

        /// <summary>
        /// Searches the race's non-moving fleets at the planet's star for any ship with a SpyBonus
        /// module. The loops do not stop early, so when several match, the last fleet and ship
        /// found win. The stored positions index Level.fleets and go stale if fleets change, which
        /// is why HandleSpyingTab calls this again right before using them.
        /// </summary>
        public void FindSpySatellite(int raceID)
        {
            spyCameraInSystem = false;
            spyCameraFleet = -1;
            spyCameraShip = -1;
            for (int i = 0; i < Level.fleets.Count; i++)
            {
                if (Level.fleets[i].moving == false && Level.fleets[i].startStar == planet.parentStar.starNumber && Level.fleets[i].owner == raceID)
                {
                    for (int s = 0; s < Level.fleets[i].ships.Count; s++)
                    {
                        for (int m = 0; m < Level.fleets[i].ships[s].modules.Count; m++)
                        {
                            if (Level.fleets[i].ships[s].modules[m].passiveEffect.Contains(Module.PassiveEffect.SpyBonus))
                            {
                                spyCameraInSystem = true;
                                spyCameraFleet = i;
                                spyCameraShip = s;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows the player's installed spies on this planet, padded with empty slots up to the
        /// race's spy limit, then refreshes the mission list. An early return leaves the list
        /// empty, and the spying tab then draws neither the active-spy section nor the missions.
        /// </summary>
        private void BuildSpyActiveList()
        {
            if (spyActiveIcon != null)
            {
                foreach (ColouredUIElement c in spyActiveIcon)
                {
                    MainUI.tooltips.DeRegister(c);
                }
            }
            spyActiveIcon = new List<ColouredUIElement>();
            // Unowned planets (negative owner) get no active spy slots at all.
            if (planet.owner < 0)
            {
                return;
            }

            if (planet.spiesInstalled[Level.myRace] == null)
            {
                return;
            }
            if (planet.spiesInstalled[Level.myRace].Count == 0)
            {
                return;
            }
            List<Spying.Spy> spyActivePods = planet.spiesInstalled[Level.myRace];
            // One icon per installed spy, with the Spying.Spy as tag; DrawSpyActiveIcon reads its
            // name and infiltration rating.
            for (int i = 0; i < spyActivePods.Count; i++)
            {
                ColouredUIElement newIcon = new ColouredUIElement("PlanetScreen\\Small Territory Icon", 0, 0);
                newIcon.tag = spyActivePods[i];
                newIcon.parent = modulePanelMask;
                string toolText = "Name: " + spyActivePods[i].name
                    + " \n Rating: " + spyActivePods[i].baseSpyValue
                    + " \n Infiltration: " + spyActivePods[i].infiltrationRating +"%" 
                    + " \n Successful Missions: " + spyActivePods[i].successfulMissions;
                spyActiveIcon.Add(newIcon);
            }
            // Empty slots have no tag, which DrawSpyActiveIcon renders as "No Spy". A limit of 3
            // with one spy adds two slots; spies at or above the limit add none.
            while (spyActiveIcon.Count < Level.races[Level.myRace].spyLimit)
            {
                ColouredUIElement newIcon = new ColouredUIElement("PlanetScreen\\Small Territory Icon", 0, 0);
                MainUI.tooltips.Register(newIcon, "No Spy", "You can install up to " + Level.races[Level.myRace].spyLimit + " spies on an enemy planet. This spy slot is currently empty.");
                spyActiveIcon.Add(newIcon);
            }
            UpdateAvailableMissions();
        }

        /// <summary>
        /// Rebuilds both mission lists under the lock on spyMissionBackgroundBlock, the same lock
        /// the spying handlers and drawers take, so no one reads the lists half-built. With no
        /// spies installed both lists end empty.
        /// </summary>
        public void UpdateAvailableMissions()
        {
            lock (spyMissionBackgroundBlock)
            {
                List<Spying.Spy> spies = planet.spiesInstalled[Level.myRace];
                spyMissionsAvailable = new List<Spying.SpyMission>();
                missionChance = new List<int>();
                if (spies.Count > 0)
                {
                    // Assigns the shared mission catalogue itself, not a copy, so this window
                    // lists every mission type and shares its order with
                    // Spying.SpyMission.missions.
                    spyMissionsAvailable = Spying.SpyMission.missions;

                    if (spyMissionsAvailable != null && spyMissionsAvailable.Count > 0)
                    {
                        for (int m = 0; m < spyMissionsAvailable.Count; m++)
                        {
                            // The success chance is simulated for the first installed spy only,
                            // matching HandleSpyingTab, which always starts a mission with that
                            // spy.
                            int chance = spyMissionsAvailable[m].SimulateSuccessChance(spies[0], planet);
                            missionChance.Add(chance);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lists one icon for every module with the SpyPod effect on any attacking ship. Modules
        /// are not grouped, so two pods on one ship give two icons, and spyPodIconShip records the
        /// carrying ship at the same index.
        /// </summary>
        private void BuildSpyPodList()
        {
            spyPodIconShip = new List<Ship>();
            if (spyPodIcon != null)
            {
                foreach (ColouredUIElement c in spyPodIcon)
                {
                    MainUI.tooltips.DeRegister(c);
                }
            }
            spyPodIcon = new List<ColouredUIElement>();
            if (attackers == null)
            {
            }
            else
            {
                if (attackers.Count == 0)
                {
                    return;
                }

                List<Module> spyPods = new List<Module>();
                for (int j = 0; j < attackers.Count; j++)
                {
                    bool teleport = false;
                    for (int i = 0; i < attackers[j].weapons.Count; i++) 
                    {
                        if (attackers[j].weapons[i].teleportMarines > 0)
                        {
                            teleport = true;
                        }
                    }
                    for (int i = 0; i < attackers[j].modules.Count; i++)
                    {
                        if (attackers[j].modules[i].passiveEffect.Contains(Module.PassiveEffect.SpyPod))
                        {
                            spyPods.Add(attackers[j].modules[i]);
                            spyPodIconShip.Add(attackers[j]);
                        }
                    }
                }
                for (int b = 0; b < spyPods.Count; b++)
                {
                    ColouredUIElement newIcon = new ColouredUIElement("PlanetScreen\\Small Territory Icon", 0, 0);
                    // The Module is the tag; DrawSpyPodIcon reads its ammo to decide whether the
                    // pod can still be dropped.
                    newIcon.tag = spyPods[b];
                    newIcon.parent = modulePanelMask;
                    MainUI.tooltips.Register(newIcon, spyPods[b].name, spyPods[b].description);
                    spyPodIcon.Add(newIcon);
                }
            }
        }

        /// <summary>
        /// Processes one frame of input for the window and returns the base window's result, or 0
        /// when it bails out early. Tab switches come first, then the active tab's handler for
        /// mouse positions inside the panel, then right click or Escape to cancel selections.
        /// </summary>
        public int HandleInput(bool click, bool clickRelease, bool rightclick, bool rightmousedown, bool leftmousedown, int x, int y, int xdif, int ydif, int scrolldif)
        {
            // While the colony window or the infrastructure stats window is mid-transition this
            // window ignores input entirely; Draw fades it out over the same transitions.
            if (PlanetScreen.instance.colonyWindow.transition > 0)
            {
                return 0;
            }
            if (PlanetScreen.instance.infrastructureStatWindow.transition > 0)
            {
                return 0;
            }

            // Runs the deferred refresh before reading clicks, so the handlers below work on
            // freshly built icon lists.
            if (scheduleRefresh)
            {
                Refresh();
                scheduleRefresh = false;
            }

            // Clicking a tab makes it the only active one, closes the resource graph, scrolls back
            // to the top and clears every selection. The single & evaluates both sides, which
            // gives the same result here since Contains only tests the position.
            if (statsTab.Contains(x, y) & click && !statsTab.grayedOut)
            {
                statsTab.activated = true;
                bombingTab.activated = false;
                spyingTab.activated = false;
                PlanetScreen.instance.resourceWindow.CloseGraph();
                scrollbar.moduleListScrollOffset = 0;
                selectedBomb = -1;
                selectedSpyPod = -1;
                selectedTroop = -1;
            }


            if (bombingTab.Contains(x, y) & click && !bombingTab.grayedOut)
            {
                statsTab.activated = false;
                bombingTab.activated = true;
                spyingTab.activated = false;
                PlanetScreen.instance.resourceWindow.CloseGraph();
                scrollbar.moduleListScrollOffset = 0;
                selectedBomb = -1;
                selectedSpyPod = -1;
                selectedTroop = -1;
            }
            if (spyingTab.Contains(x, y) & click && !spyingTab.grayedOut)
            {
                statsTab.activated = false;
                bombingTab.activated = false;
                spyingTab.activated = true;
                PlanetScreen.instance.resourceWindow.CloseGraph();
                scrollbar.moduleListScrollOffset = 0;
                selectedBomb = -1;
                selectedSpyPod = -1;
                selectedTroop = -1;
            }
            // While a resource graph is open no panel input is handled, though tab clicks above
            // still go through.
            if (PlanetScreen.instance.resourceWindow.graphActivatedType != PlanetScreenResourceWindow.ResourceTypeW.None)
            {
                return 0;
            }

            // Only mouse positions inside the panel reach a tab handler; the activated flags are
            // exclusive, so in practice one handler runs per call.
            if (modulePanelMask.Contains(x, y))
            {
                if (bombingTab.activated)
                {
                    HandlebombingTab(click, x, y);
                }
                if (statsTab.activated)
                {
                    HandleStatsTab(click, x, y);
                }
                if (spyingTab.activated)
                {
                    HandleSpyingTab(click, x, y);
                }
                if (bounds.Contains(x, y))
                {
                    // Any button activity over the window is flagged through
                    // Shared.interactedWithMenu.
                    if (click || leftmousedown || rightclick || rightmousedown)
                    {
                        Shared.interactedWithMenu = true;
                    }
                }
            }
            // Right click or Escape cancels a pending troop, spy pod or bomb selection wherever
            // the mouse is, and flags the interaction as handled.
            if (selectedTroop >= 0 && rightclick)
            {
                selectedTroop = -1;
                Shared.interactedWithMenu = true;
            }
            if (selectedTroop >= 0 && KeyboardHandler.IsKeyPressed(Keys.Escape))
            {
                selectedTroop = -1;
                Shared.interactedWithMenu = true;
            }
            if (selectedSpyPod >= 0 && rightclick)
            {
                selectedSpyPod = -1;
                Shared.interactedWithMenu = true;
            }
            if (selectedSpyPod >= 0 && KeyboardHandler.IsKeyPressed(Keys.Escape))
            {
                selectedSpyPod = -1;
                Shared.interactedWithMenu = true;
            }
            if (selectedBomb >= 0 && rightclick)
            {
                selectedBomb = -1;
                Shared.interactedWithMenu = true;
            }
            if (selectedBomb >= 0 && KeyboardHandler.IsKeyPressed(Keys.Escape))
            {
                selectedBomb = -1;
                Shared.interactedWithMenu = true;
            }

            // scrolldif is not forwarded; the base window receives the other mouse values
            // unchanged.
            return base.HandleInput(click, clickRelease, rightclick, rightmousedown, leftmousedown, x, y, xdif, ydif);
        }

        /// <summary>
        /// Intelligence tab: any selection is dropped, and clicking a city icon zooms the planet
        /// screen to that colony. Clicks already taken by another element this frame, signalled by
        /// Shared.interactedWithMenu, are ignored.
        /// </summary>
        private void HandleStatsTab(bool click, int x, int y)
        {
            selectedBomb = -1;
            selectedTroop = -1;
            selectedSpyPod = -1;

            if (Shared.interactedWithMenu)
            {
            }
            else
            {
                for (int i = 0; i < cityShortcutIcon.Count; i++)
                {
                    // A click starts no new zoom while the planet screen is already zooming.
                    if (cityShortcutIcon[i].Contains(x, y) && click && !PlanetScreen.instance.zooming)
                    {
                        if (click)
                        {
                            Shared.interactedWithMenu = true;
                        }
                        // The icon index doubles as the colony index because BuildCityShortcutList
                        // creates the icons in colony order.
                        PlanetScreen.instance.ZoomToColony(i, 4);
                        // The colony window's tabs are all cleared and an open colony window is
                        // closed immediately, so the zoom is not covered by it.
                        PlanetScreen.instance.colonyWindow.cityStatsTab.activated = false;
                        PlanetScreen.instance.colonyWindow.buildingListTab.activated = false;
                        PlanetScreen.instance.colonyWindow.blueprintTab.activated = false;
                        if (PlanetScreen.instance.colonyWindow.activated == true)
                        {
                            PlanetScreen.instance.colonyWindow.Close(0);
                        }
                        PlanetScreen.instance.resourceWindow.CloseGraph();
                    }
                }
            }
        }

        /// <summary>
        /// Spying tab clicks are tried in a fixed priority, at most one per click: installing the
        /// spy satellite when its button was hovered at the last draw, then starting the hovered
        /// mission, then toggling a spy pod selection. The mission lists are read under the shared
        /// lock.
        /// </summary>
        private void HandleSpyingTab(bool click, int x, int y)
        {
            selectedBomb = -1;
            selectedTroop = -1;
            lock (spyMissionBackgroundBlock)
            {
                if (click)
                {
                    if (modulePanelMask.Contains(x, y))
                    {
                        if (spyCameraOver)
                        {
                            // The satellite's fleet and ship positions are looked up again right
                            // before use, since fleets may have changed since they were last
                            // found.
                            FindSpySatellite(Level.myRace);
                            // The ship is taken out of its fleet and becomes the player's
                            // satellite in orbit, set to expire after 100 turns.
                            planet.spySatelliteInOrbit[Level.myRace] = Level.fleets[spyCameraFleet].ships[spyCameraShip];
                            Level.fleets[spyCameraFleet].RemoveShip(Level.fleets[spyCameraFleet].ships[spyCameraShip]);
                            planet.spySatelliteInOrbit[Level.myRace].dieInXTurns = 100;
                            // Activate rebuilds every list for the changed fleets but resets the
                            // tabs to bombing, so the spying tab is switched back on straight
                            // after it.
                            Activate(planet);
                            spyingTab.activated = true;
                            bombingTab.activated = false;
                            statsTab.activated = false;
                        }
                        else if (spyMissionOver >= 0)
                        {
                            // A mission always starts with the first installed spy. Money per turn
                            // is recalculated because missions cost BC each turn, and the chances
                            // are recomputed for the new state.
                            planet.BeginSpyMission(spyMissionsAvailable[spyMissionOver], planet.spiesInstalled[Level.myRace][0]);
                            Level.RefreshMoneyPerTurn();
                            spyMissionOver = -1;
                            UpdateAvailableMissions();
                        }
                        else
                        {
                            // Clicking the selected pod deselects it, clicking an available pod
                            // selects it and clears other selections, and clicking a greyed pod
                            // plays an error sound. Grey states come from the last draw, for a
                            // full spy limit, lack of money or an empty pod.
                            for (int i = 0; i < spyPodIcon.Count; i++)
                            {
                                if (spyPodIcon[i].Contains(x, y))
                                {
                                    if (selectedSpyPod == i)
                                    {
                                        selectedSpyPod = -1;
                                    }
                                    else if (spyPodIcon[i].grayedOut == false)
                                    {
                                        selectedSpyPod = i;

                                        selectedTroop = -1;
                                        selectedBomb = -1;
                                    }
                                    else
                                    {
                                        Sound.Play("error");
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Bombing tab: grey states are recomputed first so the click below uses current fire
        /// readiness. Then a click may start fleet combat through the engage button or toggle a
        /// bomb or troop selection.
        /// </summary>
        private void HandlebombingTab(bool click, int x, int y)
        {
            selectedSpyPod = -1;
            for (int i = 0; i < bombIcon.Count; i++)
            {
                List<Weapon> ammo = (List<Weapon>)bombIcon[i].tag;
                // A bomb group is greyed when it is empty or none of its weapons can fire;
                // readyAmmo counts the members whose CanFire is true. DrawBombList later rewrites
                // these flags from cooldowns for display.
                bombIcon[i].grayedOut = ammo.Count == 0;
                int readyAmmo = 0;
                for (int w = 0; w < ammo.Count; w++)
                {
                    if (ammo[w].CanFire())
                    {
                        readyAmmo++;
                    }
                }
                if (readyAmmo == 0)
                {
                    bombIcon[i].grayedOut = true;
                }
            }
            if (click)
            {
                if (modulePanelMask.Contains(x, y))
                {
                    // Combat starts only when the button was made visible by the last draw, which
                    // needs both attackers and defenders, and defenders still exist. Defenders,
                    // attackers and the planet are handed to Shared.SwitchToFleetCombat.
                    if (engageEnemyForcesButton.visible == true && engageEnemyForcesButton.bounds.Contains(x, y) && defenders.Count > 0)
                    {

                        Shared.SwitchToFleetCombat(defenders, attackers, planet);

                    }
                    // Selecting a bomb clears the troop selection and selecting a troop clears the
                    // bomb selection, so at most one weapon is armed at a time. Clicking the
                    // selected icon again deselects it.
                    for (int i = 0; i < bombIcon.Count; i++)
                    {
                        if (bombIcon[i].Contains(x, y))
                        {
                            if (selectedBomb == i)
                            {
                                selectedBomb = -1;
                            }
                            else if (bombIcon[i].grayedOut == false)
                            {
                                selectedBomb = i;
                                selectedTroop = -1;
                            }
                            else
                            {
                                Sound.Play("error");
                            }
                        }
                    }
                    for (int i = 0; i < troopIcon.Count; i++)
                    {
                        if (troopIcon[i].Contains(x, y))
                        {
                            if (selectedTroop == i)
                            {
                                selectedTroop = -1;
                            }
                            else if (troopIcon[i].grayedOut == false)
                            {
                                selectedTroop = i;
                                selectedBomb = -1; 
                            }
                            else
                            {
                                Sound.Play("error");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The window jumps to the resource window's final rectangle and animates towards that same
        /// rectangle over the game's standard window animation frame count, with closing set. The
        /// frames argument is not used.
        /// </summary>
        public override void Close(int frames)
        {

            bounds = new Rectangle(PlanetScreen.instance.resourceWindow.finalBounds.X, PlanetScreen.instance.resourceWindow.finalBounds.Y,
                PlanetScreen.instance.resourceWindow.finalBounds.Width, PlanetScreen.instance.resourceWindow.finalBounds.Height);
            AnimateTo(GameOptions.timerWindowAnimationFrames, new Rectangle(PlanetScreen.instance.resourceWindow.finalBounds.X, PlanetScreen.instance.resourceWindow.finalBounds.Y,
                 PlanetScreen.instance.resourceWindow.finalBounds.Width, PlanetScreen.instance.resourceWindow.finalBounds.Height));
            closing = true;
        }

        public override void Animate()
        {
            base.Animate();
        }

        /// <summary>
        /// Draws the tab strip always, then, when the window is activated and visible enough, the
        /// stencil-clipped list of the active tab, the 3D ship models with their names, and the
        /// scrollbar. Planets with no colony list or no colonies are disowned here as a side effect
        /// of drawing.
        /// </summary>
        public void Draw(Color white, Color uiColour, bool justStencillableParts)
        {
            if (planet == null)
            {
                return;
            }
            if (planet.exists == false)
            {
                return;
            }
            if (planet.colonies == null)
            {
                planet.Disown();
            }
            if (planet.colonies.Count == 0)
            {
                planet.Disown();
            }
            

            // This window has no stencil-only parts of its own, so a stencil-only pass ends after
            // the planet checks.
            if (justStencillableParts)
            {
                return;
            }

            // The list fades with the colony and infrastructure window transitions and, while a
            // graph is open, with the graph's alpha; a previous graph type other than None forces
            // it to 0. The tab strip's otherAlpha ignores the graph, so tabs stay visible under
            // it.
            float alpha = 1 - PlanetScreen.instance.colonyWindow.transition;
            alpha = Math.Min(alpha, 1 - PlanetScreen.instance.infrastructureStatWindow.transition);
            if (PlanetScreen.instance.resourceWindow.graphActivatedType != PlanetScreenResourceWindow.ResourceTypeW.None)
            {
                alpha = Math.Min(alpha, 1 - PlanetScreen.instance.resourceWindow.graphAlpha);
            }
            if (PlanetScreen.instance.resourceWindow.graphActivatedTypePrevious != PlanetScreenResourceWindow.ResourceTypeW.None)
            {
                alpha = 0;
            }
            float otherAlpha = 1 - PlanetScreen.instance.colonyWindow.transition;
            otherAlpha = Math.Min(otherAlpha, 1 - PlanetScreen.instance.infrastructureStatWindow.transition);
            // Both alphas are scaled by the tax window's progress while it is open, and by its
            // complement while it animates after being closed.
            if (MainUI.taxWindow.activated)
            {
                alpha *= MainUI.taxWindow.percentageOfInitial;
                otherAlpha *= MainUI.taxWindow.percentageOfInitial;
            }
            if (MainUI.taxWindow.activated == false && MainUI.taxWindow.animating)
            {
                alpha *= 1 - MainUI.taxWindow.percentageOfInitial;
                otherAlpha *= 1 - MainUI.taxWindow.percentageOfInitial;
            }
            // Maps 0..1 onto -1..1, so content only shows in the upper half of a fade: 0.75
            // becomes 0.5, 0.5 becomes 0, and anything lower is negative and stops the list
            // drawing below.
            alpha *= 2f;
            alpha -= 1f;
            otherAlpha *= 2f;
            otherAlpha -= 1f;
            // After the remap the open tax window scales the alphas again, and once more by its
            // complement while it is still animating open.
            if (MainUI.taxWindow.activated)
            {
                alpha *= MainUI.taxWindow.percentageOfInitial;
                otherAlpha *= MainUI.taxWindow.percentageOfInitial;
            }
            if (MainUI.taxWindow.activated == true && MainUI.taxWindow.animating)
            {
                alpha *= 1 - MainUI.taxWindow.percentageOfInitial;
                otherAlpha *= 1 - MainUI.taxWindow.percentageOfInitial;
            }

            // The three tabs are laid out from three tab widths left of the screen's right edge,
            // each sitting on the line's top. A 120-pixel tab on a 1920-pixel screen puts them at
            // 1560, 1680 and 1800.
            int width = GameOptions.screenWidth - statsTab.bounds.Width * 3;
            statsTab.bounds = new Rectangle(width, line.bounds.Top - statsTab.bounds.Height,
                statsTab.bounds.Width, statsTab.bounds.Height);
            statsTab.Draw(otherAlpha);
            width += bombingTab.bounds.Width;
            bombingTab.bounds = new Rectangle(width, line.bounds.Top - bombingTab.bounds.Height,
                bombingTab.bounds.Width, bombingTab.bounds.Height);
            bombingTab.Draw(otherAlpha);
            width += statsTab.bounds.Width;
            spyingTab.bounds = new Rectangle(width, line.bounds.Top - spyingTab.bounds.Height,
                spyingTab.bounds.Width, spyingTab.bounds.Height);
            spyingTab.Draw(otherAlpha);
            line.Draw(otherAlpha);

            // Below zero only the tabs and line are drawn; the list, ship models and scrollbar are
            // skipped this frame.
            if (alpha <= 0f)
            {
                return;
            }

            // Alpha-scaled colours passed by ref to the list drawers; the red variant halves the
            // green and blue channels.
            Color alphaWhite = new Color((white.ToVector4() * new Vector4(1f, 1f, 1f, alpha)));
            Color alphaRed = new Color((white.ToVector4() * new Vector4(1f, 0.5f, 0.5f, alpha)));
            Color alphauiColour = new Color(uiColour.ToVector4() * new Vector4(1f, 1f, 1f, alpha));

            if (activated)
            {
                // The mask and the separator line are re-anchored every frame, so the list follows
                // the window while it animates.
                modulePanelMask.bounds = new Rectangle(finalBounds.X, finalBounds.Bottom - modulePanelMask.bounds.Height,
                    modulePanelMask.bounds.Width, modulePanelMask.bounds.Height);

                line.bounds = new Rectangle(statsTab.bounds.X, modulePanelMask.bounds.Y, line.bounds.Width, line.bounds.Height);

                DrawPanelMask();
                // The scrollbar extent is reset before the list drawers run, because
                // DrawSpyMission raises ColouredUIElement.highestItemForScrollbar as it lays out
                // rows.
                ColouredUIElement.ResetScrollbar();
                if (statsTab.activated && !statsTab.grayedOut)
                {
                    DrawStatsList(alpha, ref alphaWhite, ref alphaRed, ref alphauiColour);
                }
                if (spyingTab.activated && !spyingTab.grayedOut)
                {
                    DrawSpyingActionList(alpha, ref alphaWhite, ref alphaRed, ref alphauiColour);
                }
                if (bombingTab.activated && !bombingTab.grayedOut)
                {
                    DrawBombList(alpha, ref alphaWhite, ref alphaRed, ref alphauiColour);
                }
                // The sprite batch is closed so the ship models can be rendered with Draw2D at the
                // icon centres placed by DrawBombList, turned by a yaw that swings with
                // Shared.bounce.
                SpriteBatchXNA.End();
                if (bombingTab.activated)
                {
                    if (friendlyShipIcons.Count > 0)
                    {
                        for (int i = 0; i < friendlyShipIcons.Count; i++)
                        {
                            Ship friendly = (Ship)friendlyShipIcons[i].tag;
                            friendly.Draw2D(Shared.cameraPlanet, new Vector2(friendlyShipIcons[i].bounds.Center.X
                                + (int)(friendlyShipIcons[i].bounds.Width * 0f * Shared.uiScale), friendlyShipIcons[i].bounds.Center.Y
                                - (int)(friendlyShipIcons[i].bounds.Height * 0f * Shared.uiScale)),
                                new Vector3(30f + 60f * Shared.bounce, 0, 0), 0.02f, alpha, i);
                        }
                    }
                    if (enemyShipIcons.Count > 0)
                    {
                        for (int i = 0; i < enemyShipIcons.Count; i++)
                        {
                            Ship enemy = (Ship)enemyShipIcons[i].tag;
                            enemy.Draw2D(Shared.cameraPlanet, new Vector2(enemyShipIcons[i].bounds.Center.X
                                + (int)(enemyShipIcons[i].bounds.Width * 0f * Shared.uiScale), enemyShipIcons[i].bounds.Center.Y
                                - (int)(enemyShipIcons[i].bounds.Height * 0f * Shared.uiScale)),
                                new Vector3(30f + 60f * Shared.bounce, 0, 0), 0.02f, alpha, i);
                        }
                    }
                    // Ship names are drawn over the models in a band at the top of each icon,
                    // inset by a twentieth of the icon size and a quarter of its height tall.
                    SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Immediate);
                    for (int i = 0; i < friendlyShipIcons.Count; i++)
                    {
                        Ship friendly = (Ship)friendlyShipIcons[i].tag;

                        int wid = friendlyShipIcons[i].bounds.Width / 20;
                        int hei = friendlyShipIcons[i].bounds.Height / 20;
                        Rectangle textBounds = new Rectangle(friendlyShipIcons[i].bounds.X + wid,
                                friendlyShipIcons[i].bounds.Y + hei,
                                friendlyShipIcons[i].bounds.Width - wid * 2, friendlyShipIcons[i].bounds.Height / 4);
                        Shared.DrawTextInBox(10f, true, friendly.name, textBounds, white, Shared.CentreAxis.xAxis, true);
                    }
                    for (int i = 0; i < enemyShipIcons.Count; i++)
                    {
                        Ship enemy = (Ship)enemyShipIcons[i].tag;

                        int wid = enemyShipIcons[i].bounds.Width / 20;
                        int hei = enemyShipIcons[i].bounds.Height / 20;
                        Rectangle textBounds = new Rectangle(enemyShipIcons[i].bounds.X + wid,
                                enemyShipIcons[i].bounds.Y + hei,
                                enemyShipIcons[i].bounds.Width - wid * 2, enemyShipIcons[i].bounds.Height / 4);
                        Shared.DrawTextInBox(10f, true, enemy.name, textBounds, white, Shared.CentreAxis.xAxis, true);
                    }

                    SpriteBatchXNA.End();
                }
                // The batch is reopened in the stencil state so the scrollbar and the caller
                // continue inside an open batch.
                SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Immediate);

            }
            scrollbar.Draw(alphaWhite);
        }

        /// <summary>
        /// Rebuilds the stencil clip: the stencil buffer is cleared, the mask image is drawn under
        /// the StencilMaskDraw state with the alpha-test effect, and the batch restarts in
        /// StencilUseAlphaBlend for the list contents.
        /// </summary>
        private void DrawPanelMask()
        {
            SpriteBatchXNA.End();

            Shared.Device.Clear(ClearOptions.Stencil, Color.Black, 0f, 0);
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilMaskDraw, Microsoft.Xna.Framework.Graphics.SpriteSortMode.Immediate, SpriteBatchXNA.alphaTestEffect);
            SpriteBatchXNA.Draw(modulePanelMask.whiteImage, modulePanelMask.bounds, Color.White);
            SpriteBatchXNA.End();
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Immediate);
        }

        /// <summary>
        /// Intelligence list: a header with the city count, a grid of city shortcut icons, then
        /// income and cost rows. Every y position has the scroll offset subtracted when drawn, and
        /// an unowned planet only shows "Uninhabited".
        /// </summary>
        private void DrawStatsList(float alpha, ref Color alphaWhite, ref Color alphaRed, ref Color alphauiColour)
        {
            // Spacing units are a thirtieth of the mask size; the vertical unit is then replaced
            // by the meter height plus two pixels for row spacing.
            int wid = modulePanelMask.bounds.Width / 30;
            int hei = modulePanelMask.bounds.Height / 30;
            int x = modulePanelMask.bounds.Left + wid * 2;
            int y = modulePanelMask.bounds.Top + hei;
            int yStart = modulePanelMask.bounds.Top + hei;
            int windowWidth = GameOptions.screenWidth - modulePanelMask.bounds.X;

            hei = meter.bounds.Height + 2;
            float hover = 0;
            int hoverCounter = 0;
            string hoverType = "";

            if (planet.owner < 0)
            {
                y += hei / 4;
                territoryHeader.Move(x, y - scrollbar.moduleListScrollOffset);
                territoryHeader.text = "Uninhabited";
                territoryHeader.Draw(0.75f);
                y += territoryHeader.bounds.Height;
                y += hei / 4;
            }
            else
            {
                y += hei / 4;
                territoryHeader.Move(x, y - scrollbar.moduleListScrollOffset);
                territoryHeader.text = "Cities Built: (" + planet.colonies.Count + " / " + planet.maxColonies + ")";
                territoryHeader.Draw(0.75f);
                y += territoryHeader.bounds.Height;
                y += hei / 4;
                // Cities are drawn in rows of three; DrawExistingCityIcon advances x and y through
                // the grid by ref.
                for (int i = 0; i < planet.colonies.Count; i++)
                {
                    DrawExistingCityIcon(alpha, wid, hei, ref x, ref y, i);
                }

                y += hei / 2;
                territoryHeader.Move(x, y - scrollbar.moduleListScrollOffset);
                territoryHeader.text = "Global Stats:";
                territoryHeader.Draw(0.75f);
                y += territoryHeader.bounds.Height;
                y += hei / 4;
                // Each stats row puts its label at x and a meter plate six horizontal units to the
                // right with the value centred on it, then steps back and down one row. With wid
                // 12 the plate starts 72 pixels right of the label.
                Shared.DrawText(12, true, "Tax Income:", new Vector2(x, y - scrollbar.moduleListScrollOffset + meter.bounds.Height / 2), Color.White, Shared.CentreAxis.yAxis);
                x += wid * 6;
                SpriteBatchXNA.Draw(meter.whiteImage, new Rectangle(x, y - scrollbar.moduleListScrollOffset, meter.bounds.Width, meter.bounds.Height), Color.White);
                Shared.DrawText(12, "+" + planet.tax + " BC / Turn", new Vector2(x + meter.bounds.Width / 2, y - scrollbar.moduleListScrollOffset + meter.bounds.Height / 2), Color.White, Shared.CentreAxis.bothAxes);
                x -= wid * 6;
                y += hei;
                Shared.DrawText(12, true, "Maintenance:", new Vector2(x, y - scrollbar.moduleListScrollOffset + meter.bounds.Height / 2), Color.White, Shared.CentreAxis.yAxis);
                x += wid * 6;
                SpriteBatchXNA.Draw(meter.whiteImage, new Rectangle(x, y - scrollbar.moduleListScrollOffset, meter.bounds.Width, meter.bounds.Height), Color.White);
                Shared.DrawText(12, "-" + planet.upkeep + " BC / Turn", new Vector2(x + meter.bounds.Width / 2, y - scrollbar.moduleListScrollOffset + meter.bounds.Height / 2), Color.White, Shared.CentreAxis.bothAxes);
                x -= wid * 6;
                y += hei;

                // The export cost row appears only when the planet pays trade route costs, so the
                // rows below shift up when it is absent.
                if (planet.tradeRouteCost > 0)
                {
                    Shared.DrawText(12, true, "Export Costs:", new Vector2(x, y - scrollbar.moduleListScrollOffset + meter.bounds.Height / 2), Color.White, Shared.CentreAxis.yAxis);
                    x += wid * 6;
                    SpriteBatchXNA.Draw(meter.whiteImage, new Rectangle(x, y - scrollbar.moduleListScrollOffset, meter.bounds.Width, meter.bounds.Height), Color.White);
                    Shared.DrawText(12, "-" + planet.tradeRouteCost + " BC / Turn", new Vector2(x + meter.bounds.Width / 2, y - scrollbar.moduleListScrollOffset + meter.bounds.Height / 2), Color.White, Shared.CentreAxis.bothAxes);
                    x -= wid * 6;
                    y += hei;
                }
                Shared.DrawText(12, true, "Research:", new Vector2(x, y - scrollbar.moduleListScrollOffset + meter.bounds.Height / 2), Color.White, Shared.CentreAxis.yAxis);
                x += wid * 6;
                SpriteBatchXNA.Draw(meter.whiteImage, new Rectangle(x, y - scrollbar.moduleListScrollOffset, meter.bounds.Width, meter.bounds.Height), Color.White);
                int padding = (int)planet.researchPerTurn;
                Shared.DrawText(12, planet.researchPerTurn + " RP", new Vector2(x + meter.bounds.Width / 2, y - scrollbar.moduleListScrollOffset + meter.bounds.Height / 2), Color.White, Shared.CentreAxis.bothAxes);
                x -= wid * 6;
                y += hei;
            }
        }

        /// <summary>
        /// Spying list: satellite state, pods to deploy, installed spies and missions, each section
        /// only when it has content. spyMissionOver and spyCameraOver are cleared first, so only
        /// what is hovered during this pass is available to the next click.
        /// </summary>
        private void DrawSpyingActionList(float alpha, ref Color alphaWhite, ref Color alphaRed, ref Color alphauiColour)
        {
            lock (spyMissionBackgroundBlock)
            {
                spyMissionOver = -1;
                int wid = modulePanelMask.bounds.Width / 30;
                int hei = modulePanelMask.bounds.Height / 30;
                int x = modulePanelMask.bounds.Left + wid + (wid / 2);
                int y = modulePanelMask.bounds.Top + hei;
                int yStart = modulePanelMask.bounds.Top + hei;
                int windowWidth = GameOptions.screenWidth - modulePanelMask.bounds.X;

                hei = meter.bounds.Height + 2;
                float hover = 0;
                int hoverCounter = 0;
                string hoverType = "";

                spyCameraOver = false;

                // The install button shows when a spy satellite ship is in the system and the
                // player has none in orbit. The button takes the texture size times uiScale at the
                // header position without drawing the header, and hovering it sets spyCameraOver.
                if (spyCameraInSystem == true && (planet.spySatelliteInOrbit == null || planet.spySatelliteInOrbit[Level.myRace] == null))
                {
                    y += hei / 4;
                    territoryHeader.Move(x, y - scrollbar.moduleListScrollOffset);
                    Rectangle bounds = new Rectangle(territoryHeader.bounds.X, territoryHeader.bounds.Y,
                     (int)((float)spyCameraIcon.Width * Shared.uiScale), (int)((float)spyCameraIcon.Height * Shared.uiScale));
                    SpriteBatchXNA.Draw(spyCameraIcon, bounds, alphaWhite);
                    if (bounds.Contains(MouseHandler.x, MouseHandler.y))
                    {
                        SpriteBatchXNA.Draw(spyCameraIcon, bounds, alphaWhite);
                        spyCameraOver = true;
                    }
                    Shared.DrawTextInBox(25f, true, "Install Spy Satellite", bounds, alphaWhite, Shared.CentreAxis.bothAxes);
                    y += bounds.Height;
                    y += hei / 4;
                }
                else if (planet.spySatelliteInOrbit != null && planet.spySatelliteInOrbit[Level.myRace] != null)
                {
                    int turnsRemaining = planet.spySatelliteInOrbit[Level.myRace].dieInXTurns;
                    y += hei / 4;
                    territoryHeader.Move(x, y - scrollbar.moduleListScrollOffset);
                    Rectangle bounds = new Rectangle(territoryHeader.bounds.X, territoryHeader.bounds.Y,
                     (int)((float)spyCameraIcon.Width * Shared.uiScale), (int)((float)spyCameraIcon.Height * Shared.uiScale));
                    SpriteBatchXNA.Draw(spyCameraIcon, bounds, alphaWhite);
                    Shared.DrawTextInBox(25f, true, "Spy Satellite In Orbit: \n (" + turnsRemaining + " turns remaining)", bounds, alphaWhite, Shared.CentreAxis.bothAxes);
                    y += bounds.Height;
                    y += hei / 4;
                }

                if (spyPodIcon.Count > 0)
                {
                    // Deployment is unaffordable only when a cost is set and the race's money is
                    // below it; a cost of zero never blocks.
                    bool canAffordSpyDeployment = true;
                    if (Level.races[Level.myRace].spyDeployCost > 0)
                    {
                        if (Level.races[Level.myRace].spaceMoney < Level.races[Level.myRace].spyDeployCost)
                        {
                            canAffordSpyDeployment = false;
                        }
                    }
                    y += hei / 4;
                    territoryHeader.Move(x, y - scrollbar.moduleListScrollOffset);
                    territoryHeader.text = "Deploy Spies:";
                    // Every pod is greyed when the player's installed spies reach the race's limit
                    // or deployment is unaffordable. DrawSpyPodIcon greys empty pods on top of
                    // this.
                    for (int i = 0; i < spyPodIcon.Count; i++)
                    {
                        spyPodIcon[i].grayedOut = false;
                        if (planet.spiesInstalled[Level.myRace].Count >= Level.races[Level.myRace].spyLimit)
                        {
                            spyPodIcon[i].grayedOut = true;
                        }
                        if (!canAffordSpyDeployment)
                        {
                            spyPodIcon[i].grayedOut = true;
                        }
                    }
                    territoryHeader.Draw(0.75f * alpha);
                    y += territoryHeader.bounds.Height;
                    y += hei / 4;
                    int xStart1 = x;
                    int yStart1 = y;
                    for (int i = 0; i < spyPodIcon.Count; i++)
                    {
                        DrawSpyPodIcon(alpha, wid, hei, ref x, ref y, i, canAffordSpyDeployment);
                    }

                }

                if (spyActiveIcon.Count > 0)
                {
                    y += hei / 4;
                    territoryHeader.Move(x, y - scrollbar.moduleListScrollOffset);
                    territoryHeader.text = "Active Spies:";
                    for (int i = 0; i < spyActiveIcon.Count; i++)
                    {
                        spyActiveIcon[i].grayedOut = false;
                    }
                    territoryHeader.Draw(0.75f * alpha);
                    y += territoryHeader.bounds.Height;
                    y += hei / 4;
                    int xStart2 = x;
                    int yStart2 = y;
                    for (int i = 0; i < spyActiveIcon.Count; i++)
                    {
                        DrawSpyActiveIcon(alpha, wid, hei, ref x, ref y, i);
                    }

                    spyMissionOver = -1;
                    y += hei / 4;

                    territoryHeader.Move(x, y - scrollbar.moduleListScrollOffset);
                    // The mission header states whether the player already has a mission running
                    // on this planet.
                    if (planet.spyMissionActive[Level.myRace] != null)
                    {
                        territoryHeader.text = "Mission Currently Underway";
                    }
                    else
                    {
                        territoryHeader.text = "Select Mission:";
                    }
                    for (int i = 0; i < spyActiveIcon.Count; i++)
                    {
                        spyActiveIcon[i].grayedOut = false;
                    }
                    territoryHeader.Draw(0.75f * alpha);
                    y += territoryHeader.bounds.Height;
                    y += hei / 4;
                    int xStart3 = x;
                    int yStart3 = y;
                    // Each mission row may record itself in spyMissionOver when hovered, which is
                    // what a click in HandleSpyingTab starts.
                    for (int i = 0; i < spyMissionsAvailable.Count; i++)
                    {
                        DrawSpyMission(spyMissionsAvailable[i], alpha, wid, hei, ref x, ref y, i);
                    }
                }
            }
        }

        /// <summary>
        /// Draws one mission row with the shared background block: icon, name, description and
        /// either the running mission's turns left or its success chance and cost. Greying, hover
        /// tracking, highlighting and the scrollbar extent are updated as side effects.
        /// </summary>
        private void DrawSpyMission(Spying.SpyMission mission, float alpha,
            int wid, int hei, ref int x, ref int y, int i )
        {
            lock (spyMissionBackgroundBlock)
            {
                // A mission is underway when it is the player's active mission on this planet.
                bool missionUnderway = false;
                if (planet.spyMissionActive[Level.myRace] != null && planet.spyMissionActive[Level.myRace] == mission)
                {
                    missionUnderway = true;
                }
                bool grayedOut = false;
                if (planet.spyMissionActive[Level.myRace] != null && planet.spyMissionActive[Level.myRace] != mission)
                {
                    grayedOut = true;
                }

                Color lightRed = new Color(0.75f, 0.4f, 0.4f, alpha);
                Color alphaWhite = new Color(1f, 1f, 1f, alpha);
                Color alphaWhiteFaded = new Color(1f, 1f, 1f, alpha * 0.7f);
                Color alphaBlue = new Color(Shared.blue, alpha);
                Color alphaRed = new Color(Shared.red, alpha);
                Color darkTrans = new Color(0f, 0f,0f, alpha * 0.5f);
                Color greyBackground = new Color(0.7f, 0.7f, 0.7f, 0.7f * alpha);

                int compressedIconWidth = (int)(Shared.uiScale * 16);

                Color textColour = alphaWhite;
                spyMissionBackgroundBlock.grayedOut = false;
                // A row is greyed when the mission is not underway and costs more than the race's
                // money, or when Spying.SpyMission.IsMissionPossible rejects it. A greyed row gets
                // a grey text colour and loses its mouseover.
                if(missionUnderway == false && mission.cost > Level.races[Level.myRace].spaceMoney)
                {
                    spyMissionBackgroundBlock.grayedOut = true;
                    textColour = greyBackground;
                }
                if(Spying.SpyMission.IsMissionPossible(mission, planet, Level.myRace) == false)
                {
                    spyMissionBackgroundBlock.grayedOut = true;
                    textColour = greyBackground;
                }

                spyMissionBackgroundBlock.parent = modulePanelMask;
                spyMissionBackgroundBlock.hasMouseover = !spyMissionBackgroundBlock.grayedOut;
                spyMissionBackgroundBlock.Move(x, y - scrollbar.moduleListScrollOffset);
                spyMissionBackgroundBlock.Draw(textColour, textColour, i + 1);
                // Hover is recorded only for rows that are not greyed and not already running.
                if (spyMissionBackgroundBlock.grayedOut == false && spyMissionBackgroundBlock.Contains(MouseHandler.x, MouseHandler.y) && missionUnderway == false)
                {
                    spyMissionOver = i;
                }
                // The running mission is highlighted in blue with an id of i + 1000, and the
                // highlight is removed from every other row, so switching missions does not leave
                // stale highlights.
                if (missionUnderway)
                {
                    ScreenManager.AddHighlight(spyMissionBackgroundBlock, Shared.blue, i + 1000);
                }
                else
                {
                    ScreenManager.RemoveHighlight(spyMissionBackgroundBlock, i + 1000);
                }

                // The icon is a square as tall as the block at its left edge; the name band and
                // description area share the remaining width. With uiScale 1 the unit is 16, so
                // the name box starts 8 pixels down and is 24 pixels tall.
                Rectangle iconBounds = new Rectangle(spyMissionBackgroundBlock.bounds.X,
                    spyMissionBackgroundBlock.bounds.Y, spyMissionBackgroundBlock.bounds.Height, spyMissionBackgroundBlock.bounds.Height);
                SpriteBatchXNA.Draw(mission.Icon(), iconBounds, textColour);
                Rectangle boundsTop = new Rectangle(iconBounds.Right,
                    iconBounds.Top + compressedIconWidth / 2, spyMissionBackgroundBlock.bounds.Width - iconBounds.Width - compressedIconWidth,
                    compressedIconWidth + compressedIconWidth / 2);
                Rectangle boundsBottom = new Rectangle(iconBounds.Right,
                    iconBounds.Top + compressedIconWidth * 2, spyMissionBackgroundBlock.bounds.Width - iconBounds.Width,
                    spyMissionBackgroundBlock.bounds.Height - compressedIconWidth * 4);
                Shared.DrawTextInBox(16, true, mission.name, boundsTop, textColour, Shared.CentreAxis.bothAxes);
                string description = mission.description;
                // The %planetleader% placeholder becomes the leader's name followed by ", who is",
                // or a generic phrase when the planet has no leader.
                if (planet.leader != null)
                {
                    description = description.Replace("%planetleader%", planet.leader.name + ", who is");
                }
                else
                {
                    description = description.Replace("%planetleader%", "a legendary planet leader");
                }
                Shared.DrawTextInBox(10, true, description, boundsBottom, textColour);

                // A running mission shows its turns left from spyMissionActiveTurns beside the
                // success icon. Other rows show their simulated chance, read from missionChance by
                // the same index, and their cost per turn.
                if (missionUnderway == true)
                {
                    Rectangle bounds1 = new Rectangle(boundsTop.X + boundsTop.Width / 4 - compressedIconWidth / 2, 
                        iconBounds.Bottom - compressedIconWidth * 2, compressedIconWidth + compressedIconWidth / 2, compressedIconWidth + compressedIconWidth / 2);
                    Rectangle bounds2 = new Rectangle(bounds1.Right + compressedIconWidth / 4, bounds1.Y, compressedIconWidth * 60, bounds1.Height);
                    spySuccessChance.bounds = bounds1;
                    spySuccessChance.Draw(alphaWhite);
                    Shared.DrawTextInBox(13, true, planet.spyMissionActiveTurns[Level.myRace] + " turns left", bounds2, alphaWhite);
                }
                else
                {
                    Rectangle bounds1 = new Rectangle(boundsTop.Center.X + (compressedIconWidth * 2) - compressedIconWidth / 2,
                        iconBounds.Bottom - compressedIconWidth * 2, compressedIconWidth + compressedIconWidth / 2, compressedIconWidth + compressedIconWidth / 2);
                    Rectangle bounds2 = new Rectangle(bounds1.Right + compressedIconWidth / 4, bounds1.Y, compressedIconWidth * 6, bounds1.Height);
                    spySuccessChance.bounds = bounds1;
                    spySuccessChance.Draw(alphaWhite);
                    Shared.DrawTextInBox(13, true, missionChance[i] + "%", bounds2, alphaWhite);


                    Rectangle bounds3 = new Rectangle(boundsTop.X,
                        iconBounds.Bottom - compressedIconWidth * 2, compressedIconWidth + compressedIconWidth / 2, compressedIconWidth + compressedIconWidth / 2);
                    Rectangle bounds4 = new Rectangle(bounds3.Right + compressedIconWidth / 4, bounds3.Y, compressedIconWidth * 18, bounds3.Height);
                    moneyIcon.bounds = bounds3;
                    moneyIcon.Draw(alphaWhite);
                    Shared.DrawTextInBox(13, true, mission.cost + " BC/Turn", bounds4, alphaWhite);
                    // The shared block's grey flag is cleared after each row, so the next row
                    // starts from a clean state.
                    spyMissionBackgroundBlock.grayedOut = false;
                }



                y += spyMissionBackgroundBlock.bounds.Height + (compressedIconWidth / 2);
                spyMissionBackgroundBlock.grayedOut = false;
                // The scrollbar extent grows to this row's bottom plus one more row height: a
                // bottom at 900 with a 120-pixel row gives 1020.
                if (spyMissionBackgroundBlock.bounds.Bottom + spyMissionBackgroundBlock.bounds.Height > ColouredUIElement.highestItemForScrollbar)
                {
                    ColouredUIElement.highestItemForScrollbar = spyMissionBackgroundBlock.bounds.Bottom + spyMissionBackgroundBlock.bounds.Height;
                }
            }
        }

        /// <summary>
        /// Draws one deployable spy pod: a pod with ammo shows its name with a drop shadow and,
        /// when deployment costs money, the cost. An empty pod is forced grey, drops any selection
        /// pointing at it and shows "(Empty)". x and y advance through a three-wide grid.
        /// </summary>
        private void DrawSpyPodIcon(float alpha, int wid, int hei, ref int x, ref int y, int i, bool canAffordSpyDeployment)
        {
            spyPodIcon[i].Move(x, y - scrollbar.moduleListScrollOffset);
            Color lightRed = new Color(0.75f, 0.4f, 0.4f, alpha);
            Color alphaWhite = new Color(1f, 1f, 1f, alpha);
            Color alphaWhiteFaded = new Color(1f, 1f, 1f, alpha * 0.7f);
            Color alphaBlue = new Color(Shared.blue, alpha);
            Color alphaRed = new Color(Shared.red, alpha);
            Color darkTrans = new Color(0f, 0f, 0f, alpha * 0.5f);
            int compressedIconWidth = (int)(Shared.uiScale * 32);
            Color textColour = alphaWhite;
            if (spyPodIcon[i].grayedOut)
            {
                textColour = new Color(textColour.ToVector4() * 0.75f);
            }
            Module spyPod = null;
            if (spyPodIcon[i].tag != null)
            {
                spyPod = (Module)spyPodIcon[i].tag;
            }
            // A pod is usable only when it uses ammo and has some left; otherwise it falls to the
            // empty branch.
            if (spyPod.hasAmmo && spyPod.ammo > 0)
            {
                SpriteBatchXNA.Draw(spyDropPodIcon, spyPodIcon[i].bounds, textColour);
                spyPodIcon[i].Draw(alpha);
                if (selectedSpyPod == i)
                {
                    spyPodIcon[i].Draw(alphaBlue, alphaBlue);
                }
                int insideWidth = spyPodIcon[i].bounds.Width / 20;
                int insideHeight = spyPodIcon[i].bounds.Height / 20;
                Rectangle textBounds = new Rectangle((int)(spyPodIcon[i].bounds.X + insideWidth + compressedIconWidth / 32f),
                    (int)(spyPodIcon[i].bounds.Y + insideHeight + compressedIconWidth / 32f),
                    spyPodIcon[i].bounds.Width - insideWidth * 2, spyPodIcon[i].bounds.Height / 4);
                // The name is drawn twice, first in translucent black nudged by a thirty-second of
                // the icon unit, about one pixel at uiScale 1, then in full colour as a drop
                // shadow.
                Shared.DrawTextInBox(16, true, spyPod.name, textBounds, darkTrans, Shared.CentreAxis.xAxis);
                textBounds = new Rectangle(spyPodIcon[i].bounds.X + insideWidth,
                    spyPodIcon[i].bounds.Y + insideHeight,
                    spyPodIcon[i].bounds.Width - insideWidth * 2, spyPodIcon[i].bounds.Height / 4);
                Shared.DrawTextInBox(16, true, spyPod.name, textBounds, textColour, Shared.CentreAxis.xAxis);
                int centreX = spyPodIcon[i].bounds.Center.X;
                int widthY = spyPodIcon[i].bounds.Bottom - (int)(damageIcon.bounds.Height * 0.45f);
                Color widthC = textColour;
                if (Level.races[Level.myRace].spyDeployCost > 0)
                {
                    if (!canAffordSpyDeployment)
                    {
                        // The cost figure turns light red when the race cannot afford deployment.
                        widthC = lightRed;
                    }
                    moneyIcon.bounds = new Rectangle((int)(spyPodIcon[i].bounds.X + compressedIconWidth + compressedIconWidth / 16f),
                        (int)(spyPodIcon[i].bounds.Bottom - compressedIconWidth - compressedIconWidth / 4 + compressedIconWidth / 16f),
                        compressedIconWidth, compressedIconWidth);
                    moneyIcon.Draw(darkTrans);
                    moneyIcon.bounds = new Rectangle(spyPodIcon[i].bounds.X + compressedIconWidth,
                        spyPodIcon[i].bounds.Bottom - compressedIconWidth - compressedIconWidth / 4,
                        compressedIconWidth, compressedIconWidth);
                    moneyIcon.Draw(textColour);
                    Shared.DrawText(14, true, "" + Level.races[Level.myRace].spyDeployCost, new Vector2(moneyIcon.bounds.Right + compressedIconWidth / 4 + compressedIconWidth / 32f,
                        moneyIcon.bounds.Center.Y + compressedIconWidth / 32f), darkTrans, Shared.CentreAxis.yAxis);
                    Shared.DrawText(14, true, "" + Level.races[Level.myRace].spyDeployCost, new Vector2(moneyIcon.bounds.Right + compressedIconWidth / 4,
                        moneyIcon.bounds.Center.Y), widthC, Shared.CentreAxis.yAxis);
                }
            }
            else
            {
                spyPodIcon[i].grayedOut = true;
                Color newColour = textColour;
                if (spyPodIcon[i].grayedOut)
                {
                    newColour = new Color(0.7f, 0.7f, 0.7f, 0.7f);
                }
                SpriteBatchXNA.Draw(spyDropPodIcon, spyPodIcon[i].bounds, newColour);
                spyPodIcon[i].Draw(alpha);
                if (selectedSpyPod == i)
                {
                    selectedSpyPod = -1;
                }
                int insideWidth = spyPodIcon[i].bounds.Width / 20;
                int insideHeight = spyPodIcon[i].bounds.Height / 20;
                Rectangle textBounds = new Rectangle((int)(spyPodIcon[i].bounds.X + insideWidth + compressedIconWidth / 32f),
                (int)(spyPodIcon[i].bounds.Y + insideHeight + compressedIconWidth / 32f),
                spyPodIcon[i].bounds.Width - insideWidth * 2, spyPodIcon[i].bounds.Height / 4);
                textBounds = new Rectangle(spyPodIcon[i].bounds.X + insideWidth,
                    spyPodIcon[i].bounds.Y + insideHeight,
                    spyPodIcon[i].bounds.Width - insideWidth * 2, spyPodIcon[i].bounds.Height / 4);
                Shared.DrawTextInBox(16, true, spyPod.name, textBounds, newColour, Shared.CentreAxis.xAxis);
                int centreX = spyPodIcon[i].bounds.Center.X;
                int widthY = spyPodIcon[i].bounds.Bottom - (int)(damageIcon.bounds.Height * 0.45f);
                if (Level.races[Level.myRace].spyDeployCost > 0)
                {
                    moneyIcon.bounds = new Rectangle(spyPodIcon[i].bounds.X + compressedIconWidth,
                        spyPodIcon[i].bounds.Bottom - compressedIconWidth - compressedIconWidth / 4,
                        compressedIconWidth, compressedIconWidth);
                    Shared.DrawText(14, true, "(Empty)", new Vector2(spyPodIcon[i].bounds.Center.X,
                        moneyIcon.bounds.Center.Y), newColour, Shared.CentreAxis.bothAxes);
                }
            }
            // Grid step for three columns. Items 0 and 1 move x right by one icon width plus a
            // third of wid; item 2 ends the row, moving y down by the icon height plus a gap and x
            // back two steps. The last item in a partial row moves down and back by (Count - 1) %
            // 3 steps, so five pods end with x at the row start.
            if ((i + 1) % 3 == 0)
            {
                y += spyPodIcon[i].bounds.Height;
                y += hei / 3;
                x -= (spyPodIcon[i].bounds.Width + wid / 3) * 2;
            }
            else if (i == spyPodIcon.Count - 1)
            {
                y += spyPodIcon[i].bounds.Height;
                x -= (spyPodIcon[i].bounds.Width + wid / 3) * ((spyPodIcon.Count - 1) % 3);
            }
            else
            {
                x += (spyPodIcon[i].bounds.Width + wid / 3);
            }
        }

        /// <summary>
        /// Draws one installed-spy slot: an empty slot with no tag is greyed and labelled "No Spy";
        /// a filled slot shows the spy's name with a shadow and its infiltration rating. It
        /// advances the same three-wide grid as the pod icons.
        /// </summary>
        private void DrawSpyActiveIcon(float alpha, int wid, int hei, ref int x, ref int y, int i)
        {
            spyActiveIcon[i].Move(x, y - scrollbar.moduleListScrollOffset);
            Color lightRed = new Color(0.75f, 0.4f, 0.4f, alpha);
            Color alphaWhite = new Color(1f, 1f, 1f, alpha);
            Color alphaWhiteFaded = new Color(1f, 1f, 1f, alpha * 0.7f);
            Color alphaBlue = new Color(Shared.blue, alpha);
            Color alphaRed = new Color(Shared.red, alpha);
            Color darkTrans = new Color(0f, 0f, 0f, alpha * 0.5f);
            int compressedIconWidth = (int)(Shared.uiScale * 32);
            Spying.Spy spyPod = null;
            if (spyActiveIcon[i].tag != null)
            {
                spyPod = (Spying.Spy)spyActiveIcon[i].tag;
            }
            if (spyPod == null)
            {
                Color textColour = new Color(0.7f, 0.7f, 0.7f, 0.7f);
                spyActiveIcon[i].grayedOut = true;
                spyActiveIcon[i].Draw(alpha);
                int insideWidth = spyActiveIcon[i].bounds.Width / 20;
                int insideHeight = spyActiveIcon[i].bounds.Height / 20;
                Rectangle textBounds = spyActiveIcon[i].bounds;
                Shared.DrawTextInBox(14f, true, "No Spy", textBounds, textColour, Shared.CentreAxis.bothAxes, true);
            }
            else
            {
                SpriteBatchXNA.Draw(spyDropPodIcon, spyActiveIcon[i].bounds, Color.White);
                spyActiveIcon[i].Draw(alpha);
                int insideWidth = spyActiveIcon[i].bounds.Width / 20;
                int insideHeight = spyActiveIcon[i].bounds.Height / 20;
                Rectangle textBounds = new Rectangle((int)(spyActiveIcon[i].bounds.X + insideWidth + compressedIconWidth / 32f),
                (int)(spyActiveIcon[i].bounds.Y + insideHeight + compressedIconWidth / 32f),
                spyActiveIcon[i].bounds.Width - insideWidth * 2, spyActiveIcon[i].bounds.Height / 4);
                Shared.DrawTextInBox(16, true, spyPod.name, textBounds, darkTrans, Shared.CentreAxis.xAxis);
                textBounds = new Rectangle(spyActiveIcon[i].bounds.X + insideWidth,
                    spyActiveIcon[i].bounds.Y + insideHeight,
                    spyActiveIcon[i].bounds.Width - insideWidth * 2, spyActiveIcon[i].bounds.Height / 4);
                Shared.DrawTextInBox(16, true, spyPod.name, textBounds, alphaWhite, Shared.CentreAxis.xAxis);
                int centreX = spyActiveIcon[i].bounds.Center.X;
                int widthY = spyActiveIcon[i].bounds.Bottom - (int)(damageIcon.bounds.Height * 0.45f);
                Color widthC = alphaWhite;
                spyInfiltrationIcon.bounds = new Rectangle((int)(spyActiveIcon[i].bounds.X + compressedIconWidth + compressedIconWidth / 16f),
                        (int)(spyActiveIcon[i].bounds.Bottom - compressedIconWidth - compressedIconWidth / 4 + compressedIconWidth / 16f),
                        compressedIconWidth, compressedIconWidth);
                spyInfiltrationIcon.Draw(darkTrans);
                spyInfiltrationIcon.bounds = new Rectangle(spyActiveIcon[i].bounds.X + compressedIconWidth,
                    spyActiveIcon[i].bounds.Bottom - compressedIconWidth - compressedIconWidth / 4,
                    compressedIconWidth, compressedIconWidth);
                spyInfiltrationIcon.Draw(alphaWhite);
                Shared.DrawText(14, true, "" + spyPod.infiltrationRating + "%", new Vector2(spyInfiltrationIcon.bounds.Right + compressedIconWidth / 4 + compressedIconWidth / 32f,
                    spyInfiltrationIcon.bounds.Center.Y + compressedIconWidth / 32f), darkTrans, Shared.CentreAxis.yAxis);
                Shared.DrawText(14, true, "" + spyPod.infiltrationRating + "%", new Vector2(spyInfiltrationIcon.bounds.Right + compressedIconWidth / 4,
                    spyInfiltrationIcon.bounds.Center.Y), widthC, Shared.CentreAxis.yAxis);
            }
            if ((i + 1) % 3 == 0)
            {
                y += spyActiveIcon[i].bounds.Height;
                y += hei / 3;
                x -= (spyActiveIcon[i].bounds.Width + wid / 3) * 2;
            }
            else if (i == spyActiveIcon.Count - 1)
            {
                y += spyActiveIcon[i].bounds.Height;
                x -= (spyActiveIcon[i].bounds.Width + wid / 3) * ((spyActiveIcon.Count - 1) % 3);
            }
            else
            {
                x += (spyActiveIcon[i].bounds.Width + wid / 3);
            }
        }

        /// <summary>
        /// Bombing list: the engage button when both sides have ships, then the attacking and
        /// defending fleets. Bombing and ground combat options appear only when no defending icons
        /// exist, so the defending fleet has to be dealt with before bombs or troops can be chosen.
        /// </summary>
        private void DrawBombList(float alpha, ref Color alphaWhite, ref Color alphaRed, ref Color alphauiColour)
        {
            int wid = modulePanelMask.bounds.Width / 30;
            int hei = modulePanelMask.bounds.Height / 30;
            int x = modulePanelMask.bounds.Left + wid * 2;
            int y = modulePanelMask.bounds.Top + hei;
            int yStart = modulePanelMask.bounds.Top + hei;
            int windowWidth = GameOptions.screenWidth - modulePanelMask.bounds.X;

            hei = meter.bounds.Height + 2;
            float hover = 0;
            int hoverCounter = 0;
            string hoverType = "";

            int xStart = x;
            int yStart2 = y;

            // Visibility is cleared every frame and set only when the button is drawn, which is
            // what HandlebombingTab checks before starting combat.
            engageEnemyForcesButton.visible = false;
            if (attackers.Count > 0 && defenders.Count > 0)
            {
                y += hei / 4;
                engageEnemyForcesButton.Move(x, y - scrollbar.moduleListScrollOffset);
                engageEnemyForcesButton.visible = true;
                engageEnemyForcesButton.Draw(0.75f * alpha);
                y += engageEnemyForcesButton.bounds.Height;
            }
            // x returns to the section start after each section, so every section begins at the
            // left margin.
            x = xStart;

            if (friendlyShipIcons.Count > 0)
            {
                y += hei / 4;
                territoryHeader.Move(x, y - scrollbar.moduleListScrollOffset);
                territoryHeader.text = "Attacking Fleet:";
                territoryHeader.Draw(0.75f * alpha);
                y += territoryHeader.bounds.Height;
                y += hei / 4;
                xStart = x;
                yStart2 = y;
                for (int i = 0; i < friendlyShipIcons.Count; i++)
                {
                    DrawFShipIcon(alpha, wid, hei, ref x, ref y, i);
                }
            }
            x = xStart;
        

            if (enemyShipIcons.Count > 0)
            {
                y += hei / 4;
                territoryHeader.Move(x, y - scrollbar.moduleListScrollOffset);
                territoryHeader.text = "Defending Fleet:";
                territoryHeader.Draw(0.75f * alpha);
                y += territoryHeader.bounds.Height;
                y += hei / 4;
                xStart = x;
                yStart2 = y;
                for (int i = 0; i < enemyShipIcons.Count; i++)
                {
                    DrawEShipIcon(alpha, wid, hei, ref x, ref y, i);
                }
            }
            x = xStart;
            if (enemyShipIcons.Count == 0)
            {
                if (bombIcon.Count > 0)
                {
                    y += hei / 4;
                    territoryHeader.Move(x, y - scrollbar.moduleListScrollOffset);
                    territoryHeader.text = "Bombing:";

                    for (int i = 0; i < bombIcon.Count; i++)
                    {
                        // Grey flags are cleared before drawing so DrawBombIcon can decide them
                        // from cooldowns alone; HandlebombingTab recomputes them from CanFire on
                        // input.
                        bombIcon[i].grayedOut = false;
                    }
                    territoryHeader.Draw(0.75f * alpha);
                    y += territoryHeader.bounds.Height;
                    y += hei / 4;
                    xStart = x;
                    yStart2 = y;
                    for (int i = 0; i < bombIcon.Count; i++)
                    {
                        DrawBombIcon(alpha, wid, hei, ref x, ref y, i);
                    }
                }
                if (troopIcon.Count > 0)
                {
                    y += hei / 4;
                    territoryHeader.Move(x, y - scrollbar.moduleListScrollOffset);
                    territoryHeader.text = "Ground Combat:";

                    for (int i = 0; i < troopIcon.Count; i++)
                    {
                        troopIcon[i].grayedOut = false;
                    }
                    territoryHeader.Draw(0.75f * alpha);
                    y += territoryHeader.bounds.Height;
                    y += hei / 4;
                    xStart = x;
                    yStart2 = y;
                    for (int i = 0; i < troopIcon.Count; i++)
                    {
                        DrawTroopIcon(alpha, wid, hei, ref x, ref y, i);
                    }
                }
            }
        }

        /// <summary>
        /// Draws one pooled bomb icon: picture by weapon type, name, ready ammo total with a shadow
        /// and a damage label. The icon is greyed when no member is off cooldown, and x and y
        /// advance through the three-wide grid.
        /// </summary>
        private void DrawBombIcon(float alpha, int wid, int hei, ref int x, ref int y, int i)
        {
            bombIcon[i].Move(x, y - scrollbar.moduleListScrollOffset);
            Color lightRed = new Color(0.75f, 0.4f, 0.4f, alpha);
            Color alphaWhite = new Color(1f, 1f, 1f, alpha);
            Color alphaWhiteFaded = new Color(1f, 1f, 1f, alpha * 0.7f);
            Color alphaBlue = new Color(Shared.blue, alpha);
            Color alphaRed = new Color(Shared.red, alpha);
            Color textColour = alphaWhite;
            if (bombIcon[i].grayedOut)
            {
                textColour = new Color(textColour.ToVector4() * 0.75f);
            }
            List<Weapon> ammo = (List<Weapon>)bombIcon[i].tag;
            int bombReady = -1;
            Weapon firstBomb = ammo[0];
            for (int b = 0; b < ammo.Count; b++)
            {
                if (ammo[b].cooldownLeft == 0)
                {
                    bombReady = b;
                    break;
                }
            }
            if (bombReady == -1)
            {
                bombIcon[i].grayedOut = true;
            }
            // Later type checks override earlier ones and unmatched types keep the plain bomb
            // picture; both beam types share one picture, as do the drone types and the missile
            // types.
            Texture2D icon = bombIconBomb;
            if (firstBomb.type == Weapon.WeaponType.AreaBeam)
            {
                icon = bombIconBeam;
            }
            if (firstBomb.type == Weapon.WeaponType.AreaEffect)
            {
                icon = bombIconAreaEffect;
            }
            if (firstBomb.type == Weapon.WeaponType.Beam)
            {
                icon = bombIconBeam;
            }
            if (firstBomb.type == Weapon.WeaponType.Drone)
            {
                icon = bombIconDrone;
            }
            if (firstBomb.type == Weapon.WeaponType.DroneHeavy)
            {
                icon = bombIconDrone;
            }
            if (firstBomb.type == Weapon.WeaponType.DumbMissile)
            {
                icon = bombIconMissile;
            }
            if (firstBomb.type == Weapon.WeaponType.DumbTrackerMissile)
            {
                icon = bombIconMissile;
            }
            if (firstBomb.type == Weapon.WeaponType.Projectile)
            {
                icon = bombIconProjectile;
            }
            if (firstBomb.type == Weapon.WeaponType.SmartMissile)
            {
                icon = bombIconMissile;
            }
            if (firstBomb.type == Weapon.WeaponType.SmartTrackerMissile)
            {
                icon = bombIconMissile;
            }
            SpriteBatchXNA.Draw(icon, bombIcon[i].bounds, Color.White);
            bombIcon[i].Draw(alpha);
            if (selectedBomb == i)
            {
                bombIcon[i].Draw(alphaBlue, alphaBlue);
            }

            int insideWidth = bombIcon[i].bounds.Width / 20;
            int insideHeight = bombIcon[i].bounds.Height / 20;
            Rectangle textBounds = new Rectangle(bombIcon[i].bounds.X + insideWidth,
                    bombIcon[i].bounds.Y + insideHeight,
                    bombIcon[i].bounds.Width - insideWidth * 2, bombIcon[i].bounds.Height / 4);
            Shared.DrawTextInBox(10, true, firstBomb.name, textBounds, textColour, Shared.CentreAxis.xAxis);

            // Only members off cooldown count: a weapon without ammo adds 1, one with ammo adds
            // its ammo. A ready laser without ammo, a ready weapon with 3 ammo and one with 2 ammo
            // on cooldown show "4x".
            int totalAmmo = 0;
            for (int b = 0; b < ammo.Count; b++)
            {
                if (ammo[b].cooldownLeft == 0 && ammo[b].hasAmmo == false)
                {
                    totalAmmo++;
                }
                else if (ammo[b].cooldownLeft == 0 && ammo[b].ammo > 0)
                {
                    totalAmmo += ammo[b].ammo;
                }
            }

            Shared.DrawTextInBox(22, true, "" + totalAmmo + "x", new Rectangle(bombIcon[i].bounds.X + 2,
                bombIcon[i].bounds.Y + 2, bombIcon[i].bounds.Width, bombIcon[i].bounds.Height), Color.Black, Shared.CentreAxis.bothAxes);
            Shared.DrawTextInBox(22, true, "" + totalAmmo + "x", bombIcon[i].bounds, textColour, Shared.CentreAxis.bothAxes);

            int centreX = bombIcon[i].bounds.Center.X;
            int widthY = bombIcon[i].bounds.Bottom - (int)(damageIcon.bounds.Height * 0.45f);
            Color widthC = textColour;
            // Bomb-type weapons show their own damage; other weapons show their warhead's damage
            // for the player's race when it has any, and otherwise a range from damage to twice
            // damage, so 5 shows "5-10 DMG".
            if (firstBomb.type == Weapon.WeaponType.Bomb && firstBomb.damage > 0)
            {
                Shared.DrawText(10, true, "" + firstBomb.damage + " DMG", new Vector2(centreX, widthY + damageIcon.bounds.Height / 6), widthC, Shared.CentreAxis.bothAxes);
            }
            else if (firstBomb.warhead(Level.myRace) != null && firstBomb.warhead(Level.myRace).damage > 0)
                {
                    Shared.DrawText(10, true, "" + firstBomb.warhead(Level.myRace).damage + " DMG", new Vector2(centreX, widthY + damageIcon.bounds.Height / 6), widthC, Shared.CentreAxis.bothAxes);
                }
            else
            {
                if (firstBomb.damage > 0)
                {
                    Shared.DrawText(10, true, "" + firstBomb.damage + "-" + firstBomb.damage * 2 + " DMG", new Vector2(centreX, widthY + damageIcon.bounds.Height / 6), widthC, Shared.CentreAxis.bothAxes);
                }
            }
            if ((i + 1) % 3 == 0)
            {
                y += bombIcon[i].bounds.Height;
                y += hei / 3;
                x -= (bombIcon[i].bounds.Width + wid / 3) * 2;
            }
            else if (i == bombIcon.Count - 1)
            {
                y += bombIcon[i].bounds.Height;
                x -= (bombIcon[i].bounds.Width + wid / 3) * ((bombIcon.Count - 1) % 3);
            }
            else
            {
                x += (bombIcon[i].bounds.Width + wid / 3);
            }
        }

        /// <summary>
        /// Draws one marine or crew entry with the army picture: greyed while on cooldown, name,
        /// headcount with a shadow and the combat bonus. It advances the three-wide grid.
        /// </summary>
        private void DrawTroopIcon(float alpha, int wid, int hei, ref int x, ref int y, int i)
        {
            troopIcon[i].Move(x, y - scrollbar.moduleListScrollOffset);
            Color lightRed = new Color(0.75f, 0.4f, 0.4f, alpha);
            Color alphaWhite = new Color(1f, 1f, 1f, alpha);
            Color alphaWhiteFaded = new Color(1f, 1f, 1f, alpha * 0.7f);
            Color alphaBlue = new Color(Shared.blue, alpha);
            Color alphaRed = new Color(Shared.red, alpha);
            Color textColour = alphaWhite;
            if (troopIcon[i].grayedOut)
            {
                textColour = new Color(textColour.ToVector4() * 0.75f);
            }
            Weapon ammo = (Weapon)troopIcon[i].tag;
            if (ammo.cooldownLeft > 0)
            {
                troopIcon[i].grayedOut = true;
            }
            Texture2D icon = bombIconArmy;
            SpriteBatchXNA.Draw(icon, troopIcon[i].bounds, Color.White);
            troopIcon[i].Draw(alpha);
            if (selectedTroop == i)
            {
                troopIcon[i].Draw(alphaBlue, alphaBlue);
            }
            int insideWidth = troopIcon[i].bounds.Width / 20;
            int insideHeight = troopIcon[i].bounds.Height / 20;
            Rectangle textBounds = new Rectangle(troopIcon[i].bounds.X + insideWidth,
                    troopIcon[i].bounds.Y + insideHeight,
                    troopIcon[i].bounds.Width - insideWidth * 2, troopIcon[i].bounds.Height / 4);
            Shared.DrawTextInBox(10, true, ammo.name, textBounds, textColour, Shared.CentreAxis.xAxis);
            // The synthetic entries set one of marines or teleportMarines to 1, so the headcount
            // equals the entry's ammo value.
            int totalMarines = (ammo.marines + ammo.teleportMarines) * ammo.ammo;
            string type = " Crew";
            if (!ammo.name.Contains("Crew"))
            {
                type = " Marines";
            }
            Shared.DrawTextInBox(22, true, "" + totalMarines + "x", new Rectangle(troopIcon[i].bounds.X + 2,
                troopIcon[i].bounds.Y + 2, troopIcon[i].bounds.Width, troopIcon[i].bounds.Height), Color.Black, Shared.CentreAxis.bothAxes);
            Shared.DrawTextInBox(22, true, "" + totalMarines + "x", troopIcon[i].bounds, textColour, Shared.CentreAxis.bothAxes);
            int centreX = troopIcon[i].bounds.X + (wid * 2) / 3 ;
            int widthY = troopIcon[i].bounds.Bottom - (int)(damageIcon.bounds.Height * 0.45f);
            Color widthC = textColour;
            if (ammo.damage > 0)
            {
                Shared.DrawText(10, true, "Combat Bonus: " + ammo.damage, new Vector2(troopIcon[i].bounds.Center.X, widthY + damageIcon.bounds.Height / 6), widthC, Shared.CentreAxis.bothAxes);
            }
            if ((i + 1) % 3 == 0)
            {
                y += troopIcon[i].bounds.Height;
                y += hei / 3;
                x -= (troopIcon[i].bounds.Width + wid / 3) * 2;
            }
            else if (i == troopIcon.Count - 1)
            {
                y += troopIcon[i].bounds.Height;
                x -= (troopIcon[i].bounds.Width + wid / 3) * ((troopIcon.Count - 1) % 3);
            }
            else
            {
                x += (troopIcon[i].bounds.Width + wid / 3);
            }
        }

        /// <summary>
        /// Draws one attacking ship's icon frame; the ship model itself is drawn later in Draw at
        /// this icon's centre. These icons wrap after every fourth entry.
        /// </summary>
        private void DrawFShipIcon(float alpha, int wid, int hei, ref int x, ref int y, int i)
        {
            friendlyShipIcons[i].Move(x, y - scrollbar.moduleListScrollOffset);
            Color lightRed = new Color(0.75f, 0.4f, 0.4f, alpha);
            Color alphaWhite = new Color(1f, 1f, 1f, alpha);
            Color alphaWhiteFaded = new Color(1f, 1f, 1f, alpha * 0.7f);
            Color textColour = alphaWhite;
            if (friendlyShipIcons[i].grayedOut)
            {
                textColour = new Color(textColour.ToVector4() * 0.75f);
            }
            Ship ammo = (Ship)friendlyShipIcons[i].tag;
            friendlyShipIcons[i].Draw(alpha);

            // Every fourth icon ends a row: y moves down and x moves back three steps of icon
            // width plus a third of wid.
            if ((i + 1) % 4 == 0)
            {
                y += friendlyShipIcons[i].bounds.Height;
                y += hei / 3;
                x -= (friendlyShipIcons[i].bounds.Width + wid / 3) * 3;
            }
            else if (i == friendlyShipIcons.Count - 1)
            {
                y += friendlyShipIcons[i].bounds.Height;
                x -= (friendlyShipIcons[i].bounds.Width + wid / 3) * ((friendlyShipIcons.Count - 1) % 3);
            }
            else
            {
                x += (friendlyShipIcons[i].bounds.Width + wid / 3);
            }
        }

        /// <summary>
        /// Same as the attacking ship icons but with a wider gap of half plus a quarter of wid; wid
        /// 12 gives a 9-pixel gap.
        /// </summary>
        private void DrawEShipIcon(float alpha, int wid, int hei, ref int x, ref int y, int i)
        {
            enemyShipIcons[i].Move(x, y - scrollbar.moduleListScrollOffset);
            Color lightRed = new Color(0.75f, 0.4f, 0.4f, alpha);
            Color alphaWhite = new Color(1f, 1f, 1f, alpha);
            Color alphaWhiteFaded = new Color(1f, 1f, 1f, alpha * 0.7f);
            Color textColour = alphaWhite;
            if (enemyShipIcons[i].grayedOut)
            {
                textColour = new Color(textColour.ToVector4() * 0.75f);
            }
            Ship ammo = (Ship)enemyShipIcons[i].tag;
            enemyShipIcons[i].Draw(alpha);

            if ((i + 1) % 4 == 0)
            {
                y += enemyShipIcons[i].bounds.Height;
                y += hei / 3;
                x -= (enemyShipIcons[i].bounds.Width + wid / 2  + wid / 4) * 3;
            }
            else if (i == enemyShipIcons.Count - 1)
            {
                y += enemyShipIcons[i].bounds.Height;
                x -= (enemyShipIcons[i].bounds.Width + wid / 3) * i % 4;
            }
            else
            {
                x += (enemyShipIcons[i].bounds.Width + wid / 2 + wid / 4);
            }
        }

        /// <summary>
        /// Draws one city shortcut icon labelled with its blueprint name, or the owner race's
        /// demonym plus " City" when it has no blueprint, in the colony owner's colour. x and y
        /// advance through a three-wide grid.
        /// </summary>
        private void DrawExistingCityIcon(float alpha, int wid, int hei, ref int x, ref int y, int i)
        {
            Color lightRed = new Color(0.75f, 0.4f, 0.4f, alpha);
            Color alphaWhite = new Color(1f, 1f, 1f, alpha);
            Color alphaWhiteFaded = new Color(1f, 1f, 1f, alpha * 0.7f);
            Colony colony = null;
            ColonyBlueprint name = null;
            Color textColour = alphaWhite;
            if (planet.colonies.Count > i)
            {
                colony = planet.colonies[i];
                name = colony.blueprint;
                textColour = Level.races[planet.colonies[i].owner].colour;
            }
            cityShortcutIcon[i].grayedOut = colony == null;
            cityShortcutIcon[i].Move(x, y - scrollbar.moduleListScrollOffset);
            cityShortcutIcon[i].Draw(alphaWhite, alphaWhite);
            if (colony == null)
            {
                Shared.DrawTextInBox(10f, true, "No City", cityShortcutIcon[i].bounds, alphaWhiteFaded, Shared.CentreAxis.bothAxes);
            }
            else
            {
                if (name == null)
                {
                    Shared.DrawTextInBox(10f, true, Level.races[planet.owner].demonym + " City", cityShortcutIcon[i].bounds, textColour, Shared.CentreAxis.bothAxes);
                }
                else
                {
                    Shared.DrawTextInBox(10f, true, name.blueprintName, cityShortcutIcon[i].bounds, textColour, Shared.CentreAxis.bothAxes);
                }
            }

            // Columns step by the icon width plus three quarters of wid, and every third icon
            // moves down a row and back two columns.
            if ((i + 1) % 3 == 0)
            {
                y += cityShortcutIcon[i].bounds.Height;
                y += hei / 3;
                x -= (cityShortcutIcon[i].bounds.Width + wid / 2 + wid / 4) * 2;
            }
            else
            {
                
                x += (cityShortcutIcon[i].bounds.Width + wid / 2 + wid / 4);
            }
            // After the last colony of a partial row, the next section starts on a fresh row at
            // the left margin. With four colonies the fourth icon advances x one column, then
            // moves back one column and down one row.
            if ((i + 1) % 3 != 0 && i == planet.colonies.Count - 1)
            {
                y += cityShortcutIcon[i].bounds.Height;
                y += hei / 3;
                x -= (cityShortcutIcon[i].bounds.Width + wid / 2 + wid / 4) * ((i + 1) % 3);
            }
        }

        /// <summary>
        /// Rebuilds the icon lists for the current planet while keeping the scroll position.
        /// Attackers and defenders are not regathered, so the ship lists still reflect the fleets
        /// found by the last Activate. It does nothing before the window has been activated.
        /// </summary>
        internal void Refresh()
        {
            if (!activated)
            {
                return;
            }
            BuildBuildingList();
            scrollbar.BuildScrollbar(false);
        }
    }
}
