/*
 * Tracks progress through a scripted tutorial and moves the game to set points within it. The
 * screen flags are set from outside, and they choose which branches of Update run on each call.
 * Each branch reads the live planet, galaxy, diplomacy or fleet-combat state, sets progress flags
 * that stay true until Reset, and refreshes the screen rectangles held in ColouredUIElement
 * fields. The other public methods change game state: they fast-forward eras, turns or first
 * contact, stock troop pods and move menus, and CompleteTutorial applies set-up for a step and
 * then loads the next tutorial text file. Several of these actions use researchPanel, and only
 * Update's planet branch assigns it, so that branch must have run at least once before them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Predestination
{
    /// <summary>
    /// All state is held in public instance fields and no member is static, so progress belongs to
    /// whichever instance the caller keeps and passes around.
    /// </summary>
    public class Tutorial
    {
        /// <summary>
        /// Each screen flag enables one branch of Update. diplomacyscreen takes priority: when it
        /// is true, Update clears the planet, galaxy and shipyard flags before any branch runs, but
        /// it leaves fleetcombatscreen as it is.
        /// </summary>
        public bool planetscreen;
        public bool galaxyscreen;
        public bool shipyardscreen;
        public bool diplomacyscreen;
        public bool fleetcombatscreen;
        /// <summary>
        /// Not assigned in this class. Update reads its metRaces, metRacesLastTurn and name, so it
        /// must be set before Update runs with planetscreen, galaxyscreen or diplomacyscreen true.
        /// </summary>
        public Race myRace;
        /// <summary>
        /// Progress flags like this one stay set: Update sets them to true when it sees the
        /// condition, and only Reset sets them back to false.
        /// </summary>
        public bool clickedFarm;
        public bool placedFarm;
        /// <summary>
        /// Planet-space centres of the planet's farm, ore and coal hexes. The matching hex indices
        /// are kept in farmhexsq, orehexsq and coalhexsq, and all six are refreshed on every
        /// planet-screen Update.
        /// </summary>
        public Vector3 farmhexloc;
        public Vector3 oredepositloc;
        public Vector3 coalDeposit;
        public bool placedOreRefinery;
        /// <summary>
        /// Index in the planet's infrastructure list of the last ore-refinery entry found by a
        /// planet-screen Update. It keeps its previous value when no refinery exists.
        /// </summary>
        public int placedOreRefineryIndex;
        public int farmhexsq;
        public int orehexsq;
        public int coalhexsq;
        /// <summary>
        /// Each planet-screen Update sets this to 110 and uses it as the colonyPlaneCentres index
        /// for openBuildingLoc. Reset sets it to 0.
        /// </summary>
        public int openBuildingSpot;
        public bool atColony;
        public bool builtFoodProcessor;
        /// <summary>
        /// UI element fields like this hold one of two things: references copied from MainUI on
        /// each Update of the matching screen, or highlight elements created on first use whose
        /// bounds Update moves on every call.
        /// </summary>
        public ColouredUIElement researchMenuButton;
        public bool menuOpenResearch;
        public ResearchPanel researchPanel;
        public bool researchCon;
        /// <summary>
        /// Rebuilt on each planet-screen Update over the button of the tech in the selected
        /// research field whose buildings include Factory (Tier 1). It keeps its old value if no
        /// tech matches.
        /// </summary>
        public ColouredUIElement archeologyImg;
        public bool selectedTech;
        public ColouredUIElement researchHex;
        public ColouredUIElement endturnHex;
        /// <summary>
        /// Recomputed from Level.turn on each planet-screen Update: turnfour is true from turn 4
        /// onward, and turnten from turn 10 onward.
        /// </summary>
        public bool turnfour;
        public bool turnten;
        /// <summary>
        /// Set once the task bar has any button; taskbarArea then holds the first button.
        /// </summary>
        public bool notification;
        public ColouredUIElement taskbarArea;
        public ColouredUIElement taskbarFirstIcon;
        public bool brokwarp;
        public ColouredUIElement galaxyButton;
        /// <summary>
        /// Screen position of the start star of the last player-owned fleet in Level.fleets, or
        /// Vector2.Zero if the player owns none. Recomputed on each galaxy-screen Update.
        /// </summary>
        public Vector2 fleeticon;
        public bool placedCoal;
        /// <summary>
        /// A fixed fraction of the screen size. For example, a 1920 by 1080 screen gives (921.6,
        /// 432).
        /// </summary>
        public Vector2 shipbuildingloc;
        public ColouredUIElement moneyButton;
        public ColouredUIElement techArea;
        public ColouredUIElement kazzirImg;
        public ColouredUIElement buildButton;
        /// <summary>
        /// taxOpen shows whether the tax window is active right now, while taxOpened stays true
        /// once it has been seen open. loyaltyGraphOpen and loyaltyGraphOpened follow the same
        /// pattern.
        /// </summary>
        public bool taxOpen;
        public bool loyaltyGraphOpen;
        public bool placingColony;
        public bool placedColony;
        public bool taxOpened;
        public bool loyaltyGraphOpened;
        public bool designSaved;
        public bool openedStar;
        public bool openedShipyard;
        /// <summary>
        /// The last infrastructure entry on the current planet whose building yields metal per ore
        /// deposit. Reset does not clear it.
        /// </summary>
        public Infrastructure refineryPlaced;
        public Vector3 scoutlocation;
        /// <summary>
        /// Set to the first colony's square minus 8 whenever the planet has a colony. For example,
        /// a colony on square 100 gives hex 92, and that hex's centre becomes scoutlocation.
        /// </summary>
        public int scoutlocationHex;
        /// <summary>
        /// Each planet-screen Update fixes this at 1440, and CompleteTutorial passes it as the
        /// first argument to RecursiveHexList. newCityHexLoc is only updated when the map has more
        /// than 1440 hexes.
        /// </summary>
        public int newCityHex;
        public Vector3 centralBuildingLoc;
        public Vector3 newCityHexLoc;
        public Vector3 openBuildingLoc;
        public Vector3 planetLoc;
        /// <summary>
        /// Set when any stationary player fleet has startStar 6; see the fleet loop in the galaxy
        /// branch.
        /// </summary>
        public bool fleetArrived;
        public bool diplomenuOpen;
        public bool fleetCombatMissileFired;
        public bool shipsArrivedSauros;
        public bool metSauros;
        public bool scientistAdvisorOpened;
        public ColouredUIElement diplomacyContactButton;
        public ColouredUIElement diplomacyButton;
        public ColouredUIElement diplomacyBar;
        public ColouredUIElement bombIcon;
        /// <summary>
        /// The keyLocation of the first diplomacy panel, copied on each galaxy-screen Update.
        /// </summary>
        public Vector2 diplomacyBottomThing;
        public ColouredUIElement sendFleetHere;
        public ColouredUIElement sendFleetHereSauros;
        public ColouredUIElement planetSauros;
        public ColouredUIElement fleetCombatAtkHex;
        public ColouredUIElement fleetCombatAtkHex2;
        public ColouredUIElement fleetCombatMoveHex;
        public ColouredUIElement scientistAdvisor;
        /// <summary>
        /// Highlight square over colony plane centre 110. It is created on first use and
        /// re-projected on each planet-screen Update, so it follows the planet camera.
        /// </summary>
        public ColouredUIElement buildingOneTen;
        /// <summary>
        /// True while the current planet has fewer colonies than its maxColonies. It is recomputed
        /// on each call, not kept once set.
        /// </summary>
        public bool bombedcity;
        public bool capturedPlanet;
        public bool finishedMovingCamera;
        /// <summary>
        /// Set when the player owns exactly one colony on the current planet; capturedCityLast is
        /// set when the player owns exactly two.
        /// </summary>
        public bool capturedCity;
        public bool capturedCityLast;
        /// <summary>
        /// Set only by FirstContactHack and cleared by Reset. Both assignments of metSauros require
        /// it, so metSauros stays false until that method has run.
        /// </summary>
        public bool firstContactHack;
        /// <summary>
        /// Once true, Update skips the fleet scan that looks for colony ships.
        /// </summary>
        public bool builtColonyShip;

        public void ZoomToOreDeposit()
        {
            
        }

        /// <summary>
        /// Clears progress flags and hex indices for a fresh run. UI element references, positions,
        /// myRace, researchPanel and refineryPlaced keep their values, so highlight elements
        /// already created are reused and only have their bounds moved.
        /// </summary>
        public void Reset()
        {
            planetscreen = false;
            galaxyscreen = false;
            shipyardscreen = false;
            diplomacyscreen = false;
            fleetcombatscreen = false;

            clickedFarm = false;
            placedFarm = false;
            placedOreRefinery = false;
            placedOreRefineryIndex = 0;
            farmhexsq = 0;
            orehexsq = 0;
            coalhexsq = 0;
            openBuildingSpot = 0;
            atColony = false;
            builtFoodProcessor = false;
            menuOpenResearch = false;
            researchCon = false;
            selectedTech = false;
            turnfour = false;
            turnten = false;
            notification = false;
            brokwarp = false;
            placedCoal = false;
            taxOpen = false;
            loyaltyGraphOpen = false;
            placingColony = false;
            placedColony = false;
            taxOpened = false;
            loyaltyGraphOpened = false;
            designSaved = false;
            openedStar = false;
            openedShipyard = false;
            scoutlocationHex = 0;
            newCityHex = 0;
            fleetArrived = false;
            diplomenuOpen = false;
            fleetCombatMissileFired = false;
            shipsArrivedSauros = false;
            metSauros = false;
            scientistAdvisorOpened = false;
            bombedcity = false;
            capturedPlanet = false;
            finishedMovingCamera = false;
            capturedCity = false;
            capturedCityLast = false;
            firstContactHack = false;
            builtColonyShip = false;
        }

        /// <summary>
        /// Meant to be called repeatedly. It reads global state through Level, MainUI and the
        /// singleton screen instances, so the instance behind each enabled screen flag must exist
        /// when this runs. Several branches also read PlanetScreen.instance for iceHexIcon.
        /// </summary>
        public void Update()
        {
            if (diplomacyscreen)
            {
                galaxyscreen = false;
                planetscreen = false;
                shipyardscreen = false;
            }

            // Checks every ship in every fleet, including fleets owned by other races. Once a
            // colony ship is found, later calls skip this scan.
            if (!builtColonyShip)
            {
                for (int i = 0; i < Level.fleets.Count; i++)
                {
                    for (int j = 0; j < Level.fleets[i].ships.Count; j++)
                    {
                        if (Level.fleets[i].ships[j].IsColonyShip())
                        {
                            builtColonyShip = true;
                        }
                    }
                }
            }

            if (planetscreen)
            {
                // Each hostile-window bomb icon carries a List<Weapon> as its tag. bombIcon ends
                // up as the last icon whose list holds a Bomb-type weapon, and keeps its old value
                // if none does.
                if (PlanetScreen.instance.hostileWindow != null && PlanetScreen.instance.hostileWindow.bombIcon != null && PlanetScreen.instance.hostileWindow.bombIcon.Count > 0)
                {
                    for (int i = 0; i < PlanetScreen.instance.hostileWindow.bombIcon.Count; i++)
                    {
                        List<Weapon> weapons = (List<Weapon>)PlanetScreen.instance.hostileWindow.bombIcon[i].tag;
                        for (int j = 0; j < weapons.Count; j++)
                        {
                            if (weapons[j] != null && weapons[j].type == Weapon.WeaponType.Bomb)
                            {
                                bombIcon = PlanetScreen.instance.hostileWindow.bombIcon[i];
                            }
                        }
                    }
                }

                // Compares the resource window's active graph against Loyalty. The Open flag
                // follows that comparison on every call, while the Opened flag only ever turns on.
                if (PlanetScreen.instance.resourceWindow.graphActivatedType == PlanetScreenResourceWindow.ResourceTypeW.Loyalty)
                {
                    loyaltyGraphOpen = true;
                    loyaltyGraphOpened = true;
                }
                else
                {
                    loyaltyGraphOpen = false;
                }

                taxOpen = MainUI.taxWindow.activated;
                if (MainUI.taxWindow.activated)
                {
                    taxOpened = true;
                }

                // A building counts as a farm if it gives food per turn or per hex. clickedFarm is
                // set while such a building is being placed, and placedFarm once one exists in the
                // planet's infrastructure.
                if (PlanetScreen.instance.infrastructureBeingPlaced != null && PlanetScreen.instance.infrastructureBeingPlaced.building != null && (PlanetScreen.instance.infrastructureBeingPlaced.building.foodPerTurn > 0 || PlanetScreen.instance.infrastructureBeingPlaced.building.foodPerHex > 0))
                {
                    clickedFarm = true;
                }
                for (int i = 0; i < PlanetScreen.instance.planet.infrastructure.Count; i++)
                {
                    if (PlanetScreen.instance.planet.infrastructure[i].building.foodPerTurn > 0 || PlanetScreen.instance.planet.infrastructure[i].building.foodPerHex > 0)
                    {
                        placedFarm = true;
                    }

                    // Uses the same infrastructure pass: a positive metalPerOreDeposit marks a
                    // refinery and records its index, and a Coal entry in depositRequired marks a
                    // coal building.
                    if (PlanetScreen.instance.planet.infrastructure[i].building.metalPerOreDeposit > 0)
                    {
                        placedOreRefinery = true;
                        placedOreRefineryIndex = i;
                    }

                    if (PlanetScreen.instance.planet.infrastructure[i].building.depositRequired.Contains(Deposit.DepositType.Coal))
                    {
                        placedCoal = true;
                    }
                }

                shipbuildingloc = new Vector2(GameOptions.screenWidth * 0.48f, GameOptions.screenHeight * 0.4f);

                farmhexloc = PlanetScreen.instance.planet.mapHex[PlanetScreen.instance.planet.farmsquare].center;
                farmhexsq = PlanetScreen.instance.planet.farmsquare;
                oredepositloc = PlanetScreen.instance.planet.mapHex[PlanetScreen.instance.planet.oresquare].center;
                orehexsq = PlanetScreen.instance.planet.oresquare;
                coalDeposit = PlanetScreen.instance.planet.mapHex[PlanetScreen.instance.planet.coalsquare].center;
                coalhexsq = PlanetScreen.instance.planet.coalsquare;
                // A colonyNearest value below 0 means no colony is nearest, which makes atColony
                // false.
                atColony = PlanetScreen.instance.colonyNearest >= 0;
                if (PlanetScreen.instance.planet.colonies.Count > 0)
                {
                    scoutlocationHex = PlanetScreen.instance.planet.colonies[0].sq - 8;
                    scoutlocation = PlanetScreen.instance.planet.mapHex[scoutlocationHex].center;
                }

                // Reads a fixed entry of colonyPlaneCentres without a length check, so the array
                // must have more than 84 entries here.
                centralBuildingLoc = PlanetScreen.instance.colonyPlaneCentres[84];

                if (PlanetScreen.instance.planet.colonies.Count > 0)
                {
                    // A food processor is detected as any building in the first colony with a
                    // positive farmBonus.
                    List<Building> buildingList = PlanetScreen.instance.planet.colonies[0].BuildingList();
                    for (int i = 0; i < buildingList.Count; i++)
                    {
                        if (buildingList[i].farmBonus > 0)
                        {
                            builtFoodProcessor = true;
                        }
                    }
                }

                // Uses the same refinery test as placedOreRefinery above, and the last match wins.
                for (int i = 0; i < PlanetScreen.instance.planet.infrastructure.Count; i++)
                {
                    if (PlanetScreen.instance.planet.infrastructure[i].building.metalPerOreDeposit > 0)
                    {
                        refineryPlaced = PlanetScreen.instance.planet.infrastructure[i];
                    }
                }

                researchMenuButton = MainUI.researchMenu.button;
                menuOpenResearch = MainUI.researchMenu.menuOpen;
                // This cast is the only place researchPanel is assigned. The fast-forward methods
                // and CompleteTutorial call Refresh on it. researchCon is true when the selected
                // field index is 1.
                researchPanel = (ResearchPanel)MainUI.researchMenu.panels[0];
                researchCon = researchPanel.selectedFieldIndex == 1;
                if (MainUI.taskBar.buttons.Count > 0)
                {
                    taskbarFirstIcon = MainUI.taskBar.buttons[0];
                }

                // Scans only the techs of the currently selected research field.
                for (int i = 0; i < researchPanel.techFields[researchPanel.selectedFieldIndex].Count; i++)
                {
                    if (researchPanel.techFields[researchPanel.selectedFieldIndex][i].buildings.Contains("Factory (Tier 1)"))
                    {
                        archeologyImg = new ColouredUIElement(PlanetScreen.instance.iceHexIcon, researchPanel.techFields[researchPanel.selectedFieldIndex][i].buttonBounds);
                    }
                }
                
                // True whenever the player's race has a current research project, and false again
                // once it has none.
                selectedTech = Level.races[Level.myRace].currentResearchProject != null;

                // placingColony is set once the planet screen is placing a city after the warp
                // barrier is broken. placedColony is then set on the first call where the planet
                // has any colony, so on a planet that already has one it follows right after
                // placingColony.
                if (PlanetScreen.instance.placingCity && Level.races[Level.myRace].brokeWarpBarrier)
                {
                    placingColony = true;
                }

                if (placingColony && PlanetScreen.instance.planet.colonies.Count > 0 && Level.races[Level.myRace].brokeWarpBarrier)
                {
                    placedColony = true;
                }

                researchHex = MainUI.researchIcon;
                endturnHex = MainUI.endTurnButton;
                turnfour = Level.turn >= 4;
                turnten = Level.turn >= 10;
                if (MainUI.taskBar.buttons != null && MainUI.taskBar.buttons.Count > 0)
                {
                    notification = true;
                    taskbarArea = MainUI.taskBar.buttons[0];
                }

                brokwarp = Level.races[Level.myRace].brokeWarpBarrier;
                designSaved = false;
                for (int i = 1; i < Level.races[Level.myRace].blueprintList.Count; i++)
                {
                    if (!Level.races[Level.myRace].blueprintList[i].autoGenerated)
                    {
                        designSaved = true;
                    }
                }

                openBuildingSpot = 110;
                if (PlanetScreen.instance.planet.colonies.Count > 0)
                {
                    // The building spot's world position is the first colony's location plus the
                    // offset of plane centre 110.
                    openBuildingLoc = PlanetScreen.instance.planet.colonies[0].loc + PlanetScreen.instance.colonyPlaneCentres[openBuildingSpot];
                }

                // The bounds check leaves newCityHexLoc unchanged on maps with 1440 hexes or
                // fewer.
                newCityHex = 1488 - 48;
                if (PlanetScreen.instance.planet.mapHex.Length > newCityHex)
                {
                    newCityHexLoc = PlanetScreen.instance.planet.mapHex[newCityHex].center;
                }

                galaxyButton = MainUI.galaxyButton;
                moneyButton = MainUI.moneyIcon;

                // The planet-screen version reads metRaces[1], and the galaxy branch reads
                // metRacesLastTurn[1]. Both require firstContactHack, and when both screens are
                // enabled the galaxy value is written last.
                metSauros = myRace.metRaces[1] && firstContactHack;

                bombedcity = PlanetScreen.instance.planet.colonies.Count < PlanetScreen.instance.planet.maxColonies;
                // Compares the planet's owner with the player's race index; recomputed on each
                // call.
                capturedPlanet = PlanetScreen.instance.planet.owner == Level.myRace;
                // Counts the colonies the player owns here. A count of exactly 1 sets capturedCity
                // and exactly 2 sets capturedCityLast; other counts change neither flag.
                int numMyColonies = 0;
                for (int i = 0; i < PlanetScreen.instance.planet.colonies.Count; i++)
                {
                    if (PlanetScreen.instance.planet.colonies[i].owner == Level.myRace)
                    {
                        numMyColonies++;
                    }
                }
                if (numMyColonies == 1)
                {
                    capturedCity = true;
                }
                if (numMyColonies == 2)
                {
                    capturedCityLast = true;
                }

                const int COLONYTOHIGHLIGHT = 110;
                if (PlanetScreen.instance.colonyPlaneCentres.Length > COLONYTOHIGHLIGHT)
                {
                    // Projects plane centre 110 through the planet camera into screen space and
                    // centres a square 2 * iconSize wide on it. For example, uiScale 1.5 gives
                    // iconSize 36 and a 72 by 72 square from X-36 to X+36.
                    Vector3 projectedLoc = Shared.cameraPlanet.Viewport.Project(PlanetScreen.instance.colonyPlaneCentres[COLONYTOHIGHLIGHT], Shared.cameraPlanet.projection, Shared.cameraPlanet.viewMatrix, Matrix.Identity);
                    int iconSize = (int)(24 * Shared.uiScale);

                    if (buildingOneTen == null)
                    {
                        buildingOneTen = new ColouredUIElement(PlanetScreen.instance.iceHexIcon, new Rectangle((int)(projectedLoc.X - iconSize), (int)(projectedLoc.Y - iconSize), iconSize * 2, iconSize * 2));
                    }
                    else
                    {
                        buildingOneTen.bounds = new Rectangle((int)(projectedLoc.X - iconSize), (int)(projectedLoc.Y - iconSize), iconSize * 2, iconSize * 2);
                    }
                }
            }

            if (galaxyscreen)
            {
                int myHomeSystem = Level.races[Level.myRace].homeSystem;
                Vector3 kazzirPos = Level.galaxy.stars[myHomeSystem].StarPosition;
                Vector3 projectedPos = Level.galaxy.stars[myHomeSystem].projectedPosition;

                // The icon shrinks as zoom grows. For example, uiScale 1 and zoomLevel 2 give 24 *
                // 1 * 3 / 2 = 36, so a 36 by 36 square starts 18 pixels up and left of the star's
                // projected position.
                int iconSize = (int)(24 * Shared.uiScale * 3f / GalaxyScreen.instance.zoomLevel);

                if (kazzirImg == null)
                {
                    // Marks the player's home star and uses its projected position. kazzirPos is
                    // read but not used to place anything.
                    kazzirImg = new ColouredUIElement(PlanetScreen.instance.iceHexIcon, new Rectangle((int)(projectedPos.X - iconSize / 2), (int)(projectedPos.Y - iconSize / 2), iconSize, iconSize));
                }
                else
                {
                    kazzirImg.bounds = new Rectangle((int)(projectedPos.X - iconSize / 2), (int)(projectedPos.Y - iconSize / 2), iconSize, iconSize);
                }

                // Places the same-sized square over the star whose number is held by
                // Level.galaxy.orion, and then over race 1's home star.
                projectedPos = Level.galaxy.stars[Level.galaxy.orion.starNumber].projectedPosition;
                if (sendFleetHere == null)
                {
                    sendFleetHere = new ColouredUIElement(PlanetScreen.instance.iceHexIcon, new Rectangle((int)(projectedPos.X - iconSize / 2), (int)(projectedPos.Y - iconSize / 2), iconSize, iconSize));
                }
                else
                {
                    sendFleetHere.bounds = new Rectangle((int)(projectedPos.X - iconSize / 2), (int)(projectedPos.Y - iconSize / 2), iconSize, iconSize);
                }

                projectedPos = Level.galaxy.stars[Level.races[1].homeSystem].projectedPosition;
                if (sendFleetHereSauros == null)
                {
                    sendFleetHereSauros = new ColouredUIElement(PlanetScreen.instance.iceHexIcon, new Rectangle((int)(projectedPos.X - iconSize / 2), (int)(projectedPos.Y - iconSize / 2), iconSize, iconSize));
                }
                else
                {
                    sendFleetHereSauros.bounds = new Rectangle((int)(projectedPos.X - iconSize / 2), (int)(projectedPos.Y - iconSize / 2), iconSize, iconSize);
                }

                // Only updated while the system window shows race 1's home star. It then covers
                // that race's home planet's planetBounds inside the window.
                if (GalaxyScreen.instance.systemWindow.star != null)
                {
                    if (GalaxyScreen.instance.systemWindow.star.starNumber == Level.races[1].homeSystem)
                    {
                        if (planetSauros == null)
                        {
                            planetSauros = new ColouredUIElement(PlanetScreen.instance.iceHexIcon, GalaxyScreen.instance.systemWindow.star.planets[Level.races[1].homePlanet].planetBounds);
                        }
                        else
                        {
                            planetSauros.bounds = GalaxyScreen.instance.systemWindow.star.planets[Level.races[1].homePlanet].planetBounds;
                        }
                    }
                }

                // True only when the diplomacy menu is open and has finished its opening state.
                diplomenuOpen = MainUI.diplomacyMenu.menuOpen && !MainUI.diplomacyMenu.openingMenu;

                // Checks each player fleet that is not moving. fleetArrived is set when a fleet's
                // startStar is 6, and shipsArrivedSauros when it is race 1's home system.
                for (int i = 0; i < Level.fleets.Count; i++)
                {
                    if (Level.fleets[i].owner == Level.myRace && !Level.fleets[i].moving)
                    {
                        if (Level.fleets[i].startStar == 6)
                        {
                            fleetArrived = true;
                        }

                        if (Level.fleets[i].startStar == Level.races[1].homeSystem)
                        {
                            shipsArrivedSauros = true;
                        }
                    }
                }

                if (GalaxyScreen.instance.systemWindow.activated)
                {
                    openedStar = true;
                }

                // Cleared first so that it reads Vector2.Zero whenever the player has no fleets.
                fleeticon = Vector2.Zero;
                for (int i = 0; i < Level.fleets.Count; i++)
                {
                    if (Level.fleets[i].owner == Level.myRace)
                    {
                        fleeticon = new Vector2(Level.galaxy.stars[Level.fleets[i].startStar].projectedPosition.X, Level.galaxy.stars[Level.fleets[i].startStar].projectedPosition.Y);
                    }
                }

                diplomacyButton = MainUI.diplomacyMenu.button;
                metSauros = myRace.metRacesLastTurn[1] && firstContactHack;
                // Casts the first diplomacy panel, so that panel must be a DiplomacyPanel.
                diplomacyBottomThing = ((DiplomacyPanel)MainUI.diplomacyMenu.panels[0]).keyLocation;
            }

            if (shipyardscreen)
            {
                openedShipyard = true;
            }

            if (diplomacyscreen)
            {
                // Looks up the race image set by myRace.name. scientistAdvisorOpened is recomputed
                // on each call and is true while the advisor popup is animating or active.
                scientistAdvisor = Race.raceImages[myRace.name].smallhexScientist;
                scientistAdvisorOpened = DiplomacyScreen.instance.bottomWindow.advisorPopup.animating || DiplomacyScreen.instance.bottomWindow.advisorPopup.isActive;
            }

            if (fleetcombatscreen)
            {
                const int sqHex = 5;
                // The move hint targets the hex whose index is the active ship's first square
                // minus 5; for example, square 40 gives hex 35. Only indices from 1 to
                // centres.Length - 1 are projected, so any other result leaves the old bounds in
                // place.
                int hexToFind = (FleetCombat.instance.activeShip.squares[0] - sqHex);
                if (FleetCombat.instance.centres.Length > hexToFind && hexToFind > 0 && hexToFind < FleetCombat.instance.centres.Length)
                {
                    Vector3 projectedLoc = Shared.cameraFleet.Viewport.Project(FleetCombat.instance.centres[hexToFind].Position, Shared.cameraFleet.projection, Shared.cameraFleet.viewMatrix, Matrix.Identity);
                    int iconSize = (int)(24 * Shared.uiScale);

                    if (fleetCombatMoveHex == null)
                    {
                        fleetCombatMoveHex = new ColouredUIElement(PlanetScreen.instance.iceHexIcon, new Rectangle((int)(projectedLoc.X - iconSize), (int)(projectedLoc.Y - iconSize), iconSize * 2, iconSize * 2));
                    }
                    else
                    {
                        fleetCombatMoveHex.bounds = new Rectangle((int)(projectedLoc.X - iconSize), (int)(projectedLoc.Y - iconSize), iconSize * 2, iconSize * 2);
                    }
                }

                // Set when the active ship's first weapon has exactly 4 ammo; any other count
                // leaves the flag unchanged.
                if (FleetCombat.instance.activeShip.weapons.Count > 0)
                {
                    if (FleetCombat.instance.activeShip.weapons[0].ammo == 4)
                    {
                        fleetCombatMissileFired = true;
                    }
                }

                // The two attack hints sit on the centre squares of the defending fleet's first
                // two ships, so that fleet needs at least two ships. Only the upper bound of each
                // index is checked.
                hexToFind = FleetCombat.instance.defendingFleet.ships[0].centreSquare;
                if (FleetCombat.instance.centres.Length > hexToFind)
                {
                    Vector3 projectedLoc = Shared.cameraFleet.Viewport.Project(FleetCombat.instance.centres[hexToFind].Position, Shared.cameraFleet.projection, Shared.cameraFleet.viewMatrix, Matrix.Identity);
                    int iconSize = (int)(24 * Shared.uiScale);

                    if (fleetCombatAtkHex == null)
                    {
                        fleetCombatAtkHex = new ColouredUIElement(PlanetScreen.instance.iceHexIcon, new Rectangle((int)(projectedLoc.X - iconSize), (int)(projectedLoc.Y - iconSize), iconSize * 2, iconSize * 2));
                    }
                    else
                    {
                        fleetCombatAtkHex.bounds = new Rectangle((int)(projectedLoc.X - iconSize), (int)(projectedLoc.Y - iconSize), iconSize * 2, iconSize * 2);
                    }
                }

                hexToFind = FleetCombat.instance.defendingFleet.ships[1].centreSquare;
                if (FleetCombat.instance.centres.Length > hexToFind)
                {
                    Vector3 projectedLoc = Shared.cameraFleet.Viewport.Project(FleetCombat.instance.centres[hexToFind].Position, Shared.cameraFleet.projection, Shared.cameraFleet.viewMatrix, Matrix.Identity);
                    int iconSize = (int)(24 * Shared.uiScale);

                    if (fleetCombatAtkHex2 == null)
                    {
                        fleetCombatAtkHex2 = new ColouredUIElement(PlanetScreen.instance.iceHexIcon, new Rectangle((int)(projectedLoc.X - iconSize), (int)(projectedLoc.Y - iconSize), iconSize * 2, iconSize * 2));
                    }
                    else
                    {
                        fleetCombatAtkHex2.bounds = new Rectangle((int)(projectedLoc.X - iconSize), (int)(projectedLoc.Y - iconSize), iconSize * 2, iconSize * 2);
                    }
                }

                // Set once fleet combat is on turn 1 and the camera is no longer moving.
                if (FleetCombat.instance.turn == 1 && !FleetCombat.instance.m_movingCamera)
                {
                    finishedMovingCamera = true;
                }
            }
        }

        /// <summary>
        /// Sets the current project's points to its cost minus the planet's research per turn plus
        /// 1. For example, cost 200 and 30 per turn give 171, so a further 30 points would reach
        /// 201, past the cost. A current project must exist.
        /// </summary>
        public void MaxRPOnTech()
        {
            Level.races[Level.myRace].currentResearchProject.researchPoints = (int)(Level.races[Level.myRace].currentResearchProject.researchPointCost - PlanetScreen.instance.planet.researchPerTurn + 1);
        }

        public void UnlockFleetCombatMovement()
        {
            // Clears the combat flag that blocks ship movement during the tutorial.
            FleetCombat.instance.blockMovementTutorial = false;
        }

        /// <summary>
        /// Records in the options that the tutorial is complete, saves them, clears all tutorial
        /// popup state, and flags the main menu as just reopened.
        /// </summary>
        public void Quit()
        {
            GameOptions.gameplayCompletedTutorial = true;
            GameOptions.SaveSettingsToFile();
            TutorialPopup.opened = false;
            TutorialPopup.opening = false;
            TutorialPopup.closing = false;
            TutorialPopup.tutorials.Clear();
            MainMenuScreen.instance.justReOpened = true;
            
            // Removes every screen whose exact type is not MainMenuScreen, so only main menu
            // screens remain afterwards.
            GameScreen[] screens = Game1.reference.screenManager.GetScreens();
            for (int i = 0; i < screens.Length; i++)
            {
                if (screens[i].GetType() != typeof(MainMenuScreen))
                {
                    Game1.reference.screenManager.RemoveScreen(screens[i]);
                }
            }
        }

        /// <summary>
        /// Starts a screen fade with this key and on-screen text. The method itself changes no game
        /// state.
        /// </summary>
        public void TriggerFastForwardToSpaceExploration()
        {
            ScreenManager.FadeTopScreen("fadingToSpaceExplorationTutorial", "", "Fast-forwarding to \n Space Exploration era");
        }

        /// <summary>
        /// Moves the player's race into era 1 in one step, sets up the home planet, and ends three
        /// turns. It must run after a planet-screen Update has set researchPanel.
        /// </summary>
        public void FastForwardToSpaceExploration()
        {
            Level.races[Level.myRace].brokeWarpBarrier = true;
            Level.UnlockEra(Level.myRace, 1);

            // Sound volume and its exponent are zeroed for the duration and restored at the end,
            // so the turns ended here play silently.
            float oldVolume = GameOptions.soundVolume;
            float oldExponent = GameOptions.soundVolumeExponent;
            GameOptions.soundVolume = 0f;
            GameOptions.soundVolumeExponent = 0f;

            // Passes every unfinished era-0 technology of every research field to AddTechnology.
            // Technologies whose points already reach their cost are skipped.
            for (int f = 0; f < Level.races[Level.myRace].researchFields.Count; f++)
            {
                for (int b = 0; b < Level.races[Level.myRace].researchFields[f].eras[0].blocks.Count; b++)
                {
                    for (int t = 0; t < Level.races[Level.myRace].researchFields[f].eras[0].blocks[b].technologies.Length; t++)
                    {
                        if (Level.races[Level.myRace].researchFields[f].eras[0].blocks[b].technologies[t] != null)
                        {
                            Technology tech = Level.races[Level.myRace].researchFields[f].eras[0].blocks[b].technologies[t];
                            if (tech.researchPoints < tech.researchPointCost)
                            {
                                Level.races[Level.myRace].AddTechnology(tech, false, true);
                            }
                        }
                    }
                }
            }
            Level.races[Level.myRace].CompleteResearch("Electron Shield");
            Level.races[Level.myRace].CompleteResearch("Laser Beam");

            // The first of three turn ends. Each Level.EndTurn is followed by the shared cleanup
            // call, and that pairing is kept everywhere in this class.
            Level.EndTurn();
            Shared.EndTurnThreadCleanupAndUI();

            int playerNum = Level.myRace;

            Planet homePlanet = Level.galaxy.stars[Level.races[playerNum].homeSystem].planets[Level.races[playerNum].homePlanet];

            // Completes a scout mission on every square of the home planet's map, with the player
            // as the scout.
            for (int i = 0; i < homePlanet.map.Length; i++)
            {
                homePlanet.CompleteScoutMission(i, null, playerNum);
            }

            bool addBackAI = false;

            Level.races[Level.myRace].CompleteResearch("Starbase");
            Level.races[Level.myRace].CompleteResearch("Shipyard Starbase");
            Level.races[Level.myRace].CompleteResearch("Colony Module");

            // The loop only stops once demolishing square 0's entry has emptied the infrastructure
            // list.
            while (homePlanet.infrastructure.Count > 0)
            {
                homePlanet.DemolishInfrastructureInSquare(homePlanet.infrastructure[0].sq);
            }
            homePlanet.colonies[0].ApplyBlueprint(Level.races[Level.myRace].scienceBlueprint, false, true, false);

            // BuildAllCities needs a governor, so one with balanced settings is added if the
            // planet has none. It is removed again afterwards, which leaves an existing governor
            // untouched.
            if (homePlanet.aiGovernor == null)
            {
                homePlanet.PutAIInControl(Level.difficultyLevel, PlanetAI.PlanetAIPersonality.Balanced, PlanetAI.PlanetAISpecialisation.Balanced);
                addBackAI = true;
            }

            // Saves the money balance before the build and raises stored metal and storage to
            // 10000 so the cities can be built. Afterwards money is put back and stored metal is
            // set to 1000.
            int oldMoney = Level.races[playerNum].spaceMoney;
            homePlanet.metalStored = 10000;
            homePlanet.metalStorage = 10000;

            homePlanet.aiGovernor.BuildAllCities();

            if (addBackAI)
            {
                homePlanet.aiGovernor = null;
            }
            homePlanet.metalStored = 1000;

            Level.races[playerNum].spaceMoney = oldMoney;
            // Fills population to 80 percent of storage, truncated (for example, storage 505 gives
            // 404), and fills food storage completely.
            homePlanet.populationStored = (int)(homePlanet.populationStorage * 0.8f);
            homePlanet.foodStored = homePlanet.foodStorage;

            homePlanet.TakeTurn();
            homePlanet.TakeTurn();

            // Robotic races get both tax rates set to 0; every other archetype gets 30. Space
            // money is then set to 1000 whatever its value was.
            if (Level.races[playerNum].archetype != Race.Archetype.Robotic)
            {
                Level.races[playerNum].taxFromGDP = 30;
                Level.races[playerNum].productionTax = 30;
            }
            else
            {
                Level.races[playerNum].taxFromGDP = 0;
                Level.races[playerNum].productionTax = 0;
            }
            Level.races[playerNum].spaceMoney = 1000;
            researchPanel.Refresh(false);

            Level.EndTurn();
            Shared.EndTurnThreadCleanupAndUI();
            Level.EndTurn();
            Shared.EndTurnThreadCleanupAndUI();

            // Clears the task bar and resets the game's elapsed time after the turns have been
            // ended.
            MainUI.taskBar.Clear();
            Game1.reference.ResetElapsedTime();

            GameOptions.soundVolume = oldVolume;
            GameOptions.soundVolumeExponent = oldExponent;
        }

        public void TriggerFastForwardToFirstContact()
        {
            ScreenManager.FadeTopScreen("fadingToFirstContactTutorial", "", "Fast-forwarding to \n First Contact");
        }

        /// <summary>
        /// Sets up a fixed first-contact battle scenario: it clears all contact state, grants
        /// weapons research, builds a fleet for each race at its home star, and ends one turn. It
        /// needs researchPanel to be set.
        /// </summary>
        public void FastForwardToFirstContact()
        {
            float oldVolume = GameOptions.soundVolume;
            float oldExponent = GameOptions.soundVolumeExponent;
            GameOptions.soundVolume = 0f;
            GameOptions.soundVolumeExponent = 0f;

            // Clears the player's first-contact signal flags, then every race's met and
            // met-last-turn flags, so no race has met another.
            Level.races[Level.myRace].firstContactSignal = false;
            Level.races[Level.myRace].firstContactSignalUnlock = false;
            
            for (int i = 0; i < Level.races.Count; i++)
            {
                for (int j = 0; j < Level.races[i].metRaces.Length; j++)
                {
                    Level.races[i].metRaces[j] = false;
                    Level.races[i].metRacesLastTurn[j] = false;
                }
            }

            // Every race gets these five technologies, and the player's race also gets the beam,
            // shield, armour, engine and suit technologies below.
            for (int i = 0; i < Level.races.Count; i++)
            {
                Level.races[i].CompleteResearch("Fusion Bomb");
                Level.races[i].CompleteResearch("Laser Beam");
                Level.races[i].CompleteResearch("Nuclear Missile");
                Level.races[i].CompleteResearch("Mass Driver");
                Level.races[i].CompleteResearch("Troop Pods");
            }
            Level.races[Level.myRace].CompleteResearch("Fusion Beam");
            Level.races[Level.myRace].CompleteResearch("Continuous Fusion Beam");
            Level.races[Level.myRace].CompleteResearch("Heavy Fusion Beam");
            Level.races[Level.myRace].CompleteResearch("High-Focus Fusion Beam");
            Level.races[Level.myRace].CompleteResearch("Magnetic Shield");

            Level.races[Level.myRace].CompleteResearch("Dragonium Armour");
            Level.races[Level.myRace].CompleteResearch("Augmented Engines");
            Level.races[Level.myRace].CompleteResearch("Combat Boosters");
            Level.races[Level.myRace].CompleteResearch("Bytanium Battle Suit");

            // Searches all fields and eras for a tech whose effects include enableGravitonSensors
            // and makes it the current project, recalculating research points. The last match
            // found wins.
            for (int f = 0; f < Level.races[Level.myRace].researchFields.Count; f++)
            {
                for (int e = 0; e < Level.races[Level.myRace].researchFields[f].eras.Count; e++)
                {
                    for (int b = 0; b < Level.races[Level.myRace].researchFields[f].eras[e].blocks.Count; b++)
                    {
                        for (int t = 0; t < Level.races[Level.myRace].researchFields[f].eras[e].blocks[b].technologies.Length; t++)
                        {
                            if (Level.races[Level.myRace].researchFields[f].eras[e].blocks[b].technologies[t] != null)
                            {
                                Technology tech = Level.races[Level.myRace].researchFields[f].eras[e].blocks[b].technologies[t];
                                if (tech.effects.Contains("enableGravitonSensors"))
                                {
                                    Level.races[Level.myRace].currentResearchProject = tech;
                                    Level.races[Level.myRace].currentResearchProjectField = f;
                                    Level.races[Level.myRace].CalculateResearchPoints();
                                }
                            }
                        }
                    }
                }
            }

            // Loops over every race except the last one in Level.races. Each race's design list is
            // refreshed before the scan.
            for (int f = 0; f < Level.races.Count - 1; f++)
            {
                Level.races[f].Update();
                Level.races[f].LoadShipDesignList(-1);

                List<Ship> shipList3 = new List<Ship>();

                Ship ship3 = null;
                Ship ship4 = null;
                Ship ship5 = null;
                Ship ship6 = null;
                Ship ship7 = null;
                Ship ship8 = null;
                Ship ship9 = null;

                // The scan needs, for each race, a frigate design with weapons, one with a Troop
                // Pod module, and one with a Fusion Bomb, because all seven ships are used below.
                // For each test, the last matching design wins.
                for (int i = 0; i < Level.races[f].shipDesigns.Count; i++)
                {
                    if (Level.races[f].shipDesigns[i].shipDesign.weaponsAttached.Count > 0 && Level.races[f].shipDesigns[i].shipDesign.shipClass == Ship.ShipClass.Frigate)
                    {
                        // Ships 3, 4, 5, 6 and 9 are new ships built from clones of the armed
                        // frigate design, with both weapon lists emptied so the loadouts below
                        // start from scratch.
                        ship3 = new Ship(Level.races[f].shipDesigns[i].shipDesign.Clone(f), f);
                        ship3.shipDesign.weaponsAttached = new List<string>();
                        ship3.shipDesign.weaponsAttachedExtra = new List<string>();

                        ship4 = new Ship(Level.races[f].shipDesigns[i].shipDesign.Clone(f), f);
                        ship4.shipDesign.weaponsAttached = new List<string>();
                        ship4.shipDesign.weaponsAttachedExtra = new List<string>();

                        ship5 = new Ship(Level.races[f].shipDesigns[i].shipDesign.Clone(f), f);
                        ship5.shipDesign.weaponsAttached = new List<string>();
                        ship5.shipDesign.weaponsAttachedExtra = new List<string>();

                        ship6 = new Ship(Level.races[f].shipDesigns[i].shipDesign.Clone(f), f);
                        ship6.shipDesign.weaponsAttached = new List<string>();
                        ship6.shipDesign.weaponsAttachedExtra = new List<string>();

                        ship9 = new Ship(Level.races[f].shipDesigns[i].shipDesign.Clone(f), f);
                        ship9.shipDesign.weaponsAttached = new List<string>();
                        ship9.shipDesign.weaponsAttachedExtra = new List<string>();
                    }
                    if (Level.races[f].shipDesigns[i].shipDesign.modulesAttached.Contains("Troop Pod") && Level.races[f].shipDesigns[i].shipDesign.shipClass == Ship.ShipClass.Frigate)
                    {
                        // ship7 and ship8 are the stored design entries themselves, not clones.
                        // The armour added below therefore goes onto those entries, and the fleet
                        // receives clones of them.
                        ship7 = Level.races[f].shipDesigns[i];
                    }
                    if (Level.races[f].shipDesigns[i].shipDesign.weaponsAttached.Contains("Fusion Bomb") && Level.races[f].shipDesigns[i].shipDesign.shipClass == Ship.ShipClass.Frigate)
                    {
                        ship8 = Level.races[f].shipDesigns[i];
                    }
                }

                // Each loadout adds weapons and modules to the extra lists and then calls
                // UpdateModulesAndWeaponsAttached before UpdateStats, so the stats reflect the new
                // loadout.
                ship3.shipDesign.weaponsAttachedExtra.Add("Laser Beam");
                ship3.UpdateModulesAndWeaponsAttached();
                ship3.UpdateStats();

                ship4.shipDesign.weaponsAttachedExtra.Add("Fusion Beam");
                ship4.shipDesign.weaponsAttachedExtra.Add("Fusion Beam");
                ship4.shipDesign.weaponsAttachedExtra.Add("Fusion Beam");
                ship4.shipDesign.modulesAttachedExtra.Add("Augmented Engines (Frigate)");
                ship4.shipDesign.modulesAttachedExtra.Add("Heavy Armour (Frigate)");
                ship4.shipDesign.modulesAttachedExtra.Add("Heavy Armour (Frigate)");
                ship4.UpdateModulesAndWeaponsAttached();
                ship4.UpdateStats();

                ship5.shipDesign.weaponsAttachedExtra.Add("Fusion Beam");
                ship5.shipDesign.weaponsAttachedExtra.Add("Fusion Beam");
                ship5.shipDesign.weaponsAttachedExtra.Add("Fusion Beam");
                ship5.shipDesign.modulesAttachedExtra.Add("Augmented Engines (Frigate)");
                ship5.shipDesign.modulesAttachedExtra.Add("Heavy Armour (Frigate)");
                ship5.shipDesign.modulesAttachedExtra.Add("Heavy Armour (Frigate)");
                ship5.UpdateModulesAndWeaponsAttached();
                ship5.UpdateStats();

                ship6.shipDesign.weaponsAttachedExtra.Add("Nuclear Missile");
                ship6.shipDesign.weaponsAttachedExtra.Add("Nuclear Missile");
                ship6.shipDesign.weaponsAttachedExtra.Add("Nuclear Missile");
                ship6.shipDesign.modulesAttachedExtra.Add("Heavy Armour (Frigate)");
                ship6.shipDesign.modulesAttachedExtra.Add("Heavy Armour (Frigate)");
                ship6.UpdateModulesAndWeaponsAttached();
                ship6.UpdateStats();

                ship9.shipDesign.weaponsAttachedExtra.Add("Nuclear Missile");
                ship9.UpdateModulesAndWeaponsAttached();
                ship9.UpdateStats();

                ship7.shipDesign.modulesAttachedExtra.Add("Heavy Armour (Frigate)");
                ship7.shipDesign.modulesAttachedExtra.Add("Heavy Armour (Frigate)");
                ship7.UpdateModulesAndWeaponsAttached();
                ship7.UpdateStats();

                ship8.shipDesign.modulesAttachedExtra.Add("Heavy Armour (Frigate)");
                ship8.shipDesign.modulesAttachedExtra.Add("Heavy Armour (Frigate)");
                ship8.UpdateModulesAndWeaponsAttached();
                ship8.UpdateStats();

                // Other races get three ships: ship3, ship9, ship3. The player gets seven: ship5,
                // ship6, two ship4, one ship7 and two ship8.
                if (f != Level.myRace)
                {
                    for (int i = 0; i < 1; i++)
                    {
                        shipList3.Add(ship3.Clone());
                    }
                    for (int i = 0; i < 1; i++)
                    {
                        shipList3.Add(ship9.Clone());
                    }
                    for (int i = 0; i < 1; i++)
                    {
                        shipList3.Add(ship3.Clone());
                    }
                }
                else
                {
                    for (int i = 0; i < 1; i++)
                    {
                        shipList3.Add(ship5.Clone());
                    }
                    for (int i = 0; i < 1; i++)
                    {
                        shipList3.Add(ship6.Clone());
                    }

                    // Tags the two ships just added: 333 goes on the ship6 clone and 444 on the
                    // ship5 clone.
                    shipList3[shipList3.Count - 1].tutorialNumber = 333;
                    shipList3[shipList3.Count - 2].tutorialNumber = 444;

                    for (int i = 0; i < 2; i++)
                    {
                        shipList3.Add(ship4.Clone());
                    }
                    for (int i = 0; i < 1; i++)
                    {
                        shipList3.Add(ship7.Clone());
                    }
                    for (int i = 0; i < 2; i++)
                    {
                        shipList3.Add(ship8.Clone());
                    }
                }

                // Each fleet is created at its race's home star, given that star as its
                // destination, and advanced one turn.
                Fleet fleet3 = new Fleet(f, Level.races[f].homeSystem, shipList3);
                Level.fleets.Add(fleet3);
                fleet3.SetDestination(Level.races[f].homeSystem);
                fleet3.AdvanceOneTurn();
            }

            // Refreshes the research panel and ends one turn with sound still muted, then restores
            // timing and volume.
            researchPanel.Refresh(false);

            Level.EndTurn();
            Shared.EndTurnThreadCleanupAndUI();

            Game1.reference.ResetElapsedTime();

            GameOptions.soundVolume = oldVolume;
            GameOptions.soundVolumeExponent = oldExponent;
        }

        /// <summary>
        /// Activates the friendly-ships tab and deactivates the enemy-ships and stats tabs in the
        /// galaxy system window.
        /// </summary>
        public void OpenFriendlyShipsTab()
        {
            GalaxyScreen.instance.systemWindow.enemyShipsTab.activated = false;
            GalaxyScreen.instance.systemWindow.friendlyShipsTab.activated = true;
            GalaxyScreen.instance.systemWindow.statsTab.activated = false;
        }

        /// <summary>
        /// Sets the flag that lets Update report metSauros, then ends the given number of turns.
        /// </summary>
        public void FirstContactHack(int turns)
        {
            firstContactHack = true;
            FastForwardTurns(turns);
        }

        /// <summary>
        /// Ends the given number of turns with sound muted and restores the volume afterwards. A
        /// count of 0 or less ends no turns.
        /// </summary>
        public void FastForwardTurns(int turns)
        {
            float oldVolume = GameOptions.soundVolume;
            float oldExponent = GameOptions.soundVolumeExponent;
            GameOptions.soundVolume = 0f;
            GameOptions.soundVolumeExponent = 0f;

            for (int i = 0; i < turns; i++)
            {
                Level.EndTurn();
                Shared.EndTurnThreadCleanupAndUI();
            }

            GameOptions.soundVolume = oldVolume;
            GameOptions.soundVolumeExponent = oldExponent;
        }

        /// <summary>
        /// Adds 5750 to the first entry of the metal build queue of the player's shipyard at its
        /// home star, then ends turns silently, like FastForwardTurns.
        /// </summary>
        public void FastForwardTurnsMetal(int turns)
        {
            float oldVolume = GameOptions.soundVolume;
            float oldExponent = GameOptions.soundVolumeExponent;
            GameOptions.soundVolume = 0f;
            GameOptions.soundVolumeExponent = 0f;

            Level.galaxy.stars[Level.races[Level.myRace].homeSystem].shipyardReference[Level.myRace].buildQueueMetal[0] += 5750;

            for (int i = 0; i < turns; i++)
            {
                Level.EndTurn();
                Shared.EndTurnThreadCleanupAndUI();
            }

            GameOptions.soundVolume = oldVolume;
            GameOptions.soundVolumeExponent = oldExponent;
        }

        /// <summary>
        /// Reads the first troop icon's tag as a single Weapon, not a list like the bomb icons, and
        /// sets its ammo to 1.
        /// </summary>
        void StockTroopPodsToOne()
        {
            Weapon podWeapon = (Weapon)PlanetScreen.instance.hostileWindow.troopIcon[0].tag;
            podWeapon.ammo = 1;
        }

        /// <summary>
        /// Sets the troop pod ammo before zooming, so the zoomed view shows one pod.
        /// </summary>
        public void StockPodAndZoom(int whichColony)
        {
            StockTroopPodsToOne();
            PlanetScreen.instance.ZoomInToColony(whichColony);
        }

        /// <summary>
        /// Projects the given colony plane centre through the planet camera and opens the building
        /// radial menu at that screen point.
        /// </summary>
        public void MoveRadialMenuBuilding(int buildingNumber)
        {
            Vector3 projectedLoc = PlanetScreen.instance.colonyPlaneCentres[buildingNumber];
            Vector3 projectedLocation = Shared.cameraPlanet.Viewport.Project(projectedLoc, Shared.cameraPlanet.projection, Shared.cameraPlanet.viewMatrix, Matrix.Identity);

            PlanetScreen.instance.radialMenuBuilding.Open((int)projectedLocation.X, (int)projectedLocation.Y, false);
        }

        /// <summary>
        /// Sets an absolute scroll offset scaled by uiScale rather than adding to the current one.
        /// For example, 100 at uiScale 1.5 gives 150.
        /// </summary>
        public void ScrollDownHostileWindow(int scrollDist)
        {
            PlanetScreen.instance.hostileWindow.scrollbar.moduleListScrollOffset = (int)(scrollDist * Shared.uiScale);
        }

        /// <summary>
        /// Tutorial text files are numbered one above the step index, so step 4 runs the set-up for
        /// file 5 and then loads Content/Tutorials/5.txt. Indices outside 4 to 8 only load the
        /// file.
        /// </summary>
        public void CompleteTutorial(int whichSet)
        {
            int whichFile = whichSet + 1;

            // Scouts the hexes RecursiveHexList returns for newCityHex on this planet's grid,
            // refreshes the map and deposits, closes the tax window, and grants the three city
            // technologies.
            if (whichFile == 5)
            {
                Planet planetPassed = PlanetScreen.instance.planet;
                List<int> hexesToScout = Shared.RecursiveHexList(newCityHex, planetPassed.numGridsx, planetPassed.numGridsy, 5);
                for (int i = 0; i < hexesToScout.Count; i++)
                {
                    planetPassed.CompleteScoutMission(hexesToScout[i], null, Level.myRace);
                }
                planetPassed.UpdateMap(true);
                planetPassed.UpdateDeposits();
                MainUI.taxWindow.Close();
                Level.races[Level.myRace].CompleteResearch("City Construction");
                Level.races[Level.myRace].CompleteResearch("Housing");
                Level.races[Level.myRace].CompleteResearch("City Blueprints");
                researchPanel.Refresh(false);
            }

            // File 6 zooms out of the planet view; file 7 switches to the galaxy screen and runs
            // the first-contact fast-forward; file 8 ends two turns.
            if (whichFile == 6)
            {
                PlanetScreen.instance.ZoomOut();
            }

            if (whichFile == 7)
            {
                Shared.SwitchToGalaxyScreen();
                FastForwardToFirstContact();
            }
            if (whichFile == 8)
            {
                Level.EndTurn();
                Shared.EndTurnThreadCleanupAndUI();
                Level.EndTurn();
                Shared.EndTurnThreadCleanupAndUI();
            }

            if (whichFile == 9)
            {
                // Breaks race 1's second home colony from its blueprint and demolishes each
                // building on the hexes RecursiveHexList returns for hex 110.
                Level.galaxy.stars[Level.races[1].homeSystem].planets[Level.races[1].homePlanet].colonies[1].BreakFromBlueprint();
                List<int> squaresToDestroy = Shared.RecursiveHexList(110, 13, 13, 1);
                for (int i = 0; i < squaresToDestroy.Count; i++)
                {
                    Building currentBuilding = Level.galaxy.stars[Level.races[1].homeSystem].planets[Level.races[1].homePlanet].colonies[1].buildingHexes[squaresToDestroy[i]].building;
                    if (currentBuilding != null)
                    {
                        Level.galaxy.stars[Level.races[1].homeSystem].planets[Level.races[1].homePlanet].colonies[1].DemolishBuilding(currentBuilding);
                    }
                }
                // Places a City Shield (Tier 1) on hex 110 and marks it built and paid for, then
                // updates the planet's stats, sets its stored energy to 300, and sets troop pods
                // to one.
                Level.galaxy.stars[Level.races[1].homeSystem].planets[Level.races[1].homePlanet].colonies[1].PlaceBuilding(Building.Fetch("City Shield (Tier 1)"), 110, true);
                Building building = Level.galaxy.stars[Level.races[1].homeSystem].planets[Level.races[1].homePlanet].colonies[1].buildingHexes[110].building;
                building.built = true;
                building.paidFor = true;
                Level.galaxy.stars[Level.races[1].homeSystem].planets[Level.races[1].homePlanet].UpdateStats();
                Level.galaxy.stars[Level.races[1].homeSystem].planets[Level.races[1].homePlanet].energyStored = 300;
                StockTroopPodsToOne();
            }

            // Loaded last, after any set-up for that step.
            TutorialPopup.LoadTutorials("Content/Tutorials/" + whichFile + ".txt");
        }
    }
}
