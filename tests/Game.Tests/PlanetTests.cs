/*
 * Helpers build a seeded galaxy with a colony ship start, open the planet screen without its zoom,
 * zoom into the home city, and turn a hex index into a click by centring the camera on it and
 * projecting its centre with PlanetScreen.Warp. The tests then check planet, colony, race and
 * screen state after HandleInput clicks, end turns or direct planet and colony calls. Where a
 * window lays out its buttons only as it draws, a test alternates Run and Frames so the bounds
 * exist before it clicks them.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Predestination;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The planet screen's clicks (PlanetScreen.HandleInput) on a tiny galaxy with a fixed seed: placing a building,
    /// landing a colony ship's city, and bombing another race's city.
    /// </summary>
    [Collection("Game")]
    public class PlanetTests
    {
        readonly GameFixture game;
        public PlanetTests(GameFixture game) { this.game = game; }

        /// <summary>
        /// The player's race object, looked up again on each use so it follows the galaxy most
        /// recently created.
        /// </summary>
        static Race Me => Level.races[Level.myRace];

        static void Create()
        {
            // Seed "24680" and a colony crashed-ship start; the popup queue is cleared so leftover
            // popups do not stand in front of the screen.
            Level.Create("24680", Galaxy.GalaxyAge.Average, Galaxy.GalaxySize.Tiny, Galaxy.GalaxyType.StellarNursery, false, false, 2,
                new Race("Sauros", 0, 3, false), 0, false, Level.EmpireAge.PreWarp, 0, Galaxy.RevenantAttackType.Off,
                PlanetAI.PlanetAIDifficulty.Easy, 0, Race.CrashedShipType.Colony);
            MainUI.popupQueue.Clear();
        }

        static PlanetScreen Open(Planet planet)
        {
            // Switches to the planet by star and planet number, then clears zooming so the screen
            // is ready for input at once.
            Shared.SwitchToPlanetScreen(planet.parentStar.starNumber, planet.planetNumber, true);
            PlanetScreen.instance.zooming = false;
            return PlanetScreen.instance;
        }

        /// <summary>Opens the home planet and zooms into its city (a click on the city), as buildings are placed.</summary>
        static Colony OpenHomeCity()
        {
            PlanetScreen p = Open(Level.galaxy.stars[Me.homeSystem].planets[Me.homePlanet]);
            // Zooms into colony 0 and steps PostUpdate until both zoom flags clear, giving up
            // after 100000 steps.
            p.ZoomInToColony(0);
            for (int i = 0; i < 100000 && (p.zooming || p.zoomingin); i++)
                p.PostUpdate();
            return p.planet.colonies[0];
        }

        /// <summary>Centres the camera on the hex and clicks it, as the mouse would.</summary>
        static void ClickHex(int sq)
        {
            PlanetScreen p = PlanetScreen.instance;
            Vector3 centre = p.planet.mapHex[sq].center;
            // Centres the camera on the hex in X and Z, then runs PostUpdate with the new camera.
            Shared.cameraPlanet.cameraPosition.X = centre.X;
            Shared.cameraPlanet.cameraPosition.Z = centre.Z;
            p.PostUpdate();
            // Moving the frame counter on by the closest-map interval makes the closest-hex lookup
            // due when the click is handled.
            Shared.frame += GameOptions.planetScreenClosestMapFrequency;
            Vector3 screen = PlanetScreen.Warp(centre);
            Click((int)screen.X, (int)screen.Y);
            // Confirms the projected point resolved to the intended hex, so a miss fails here
            // rather than in a later assert.
            Assert.Equal(sq, p.closestHexToMouse);
        }

        /// <summary>A left click at a screen point through the planet screen's input.</summary>
        static void Click(int x, int y)
        {
            // A fresh GameTime, as the input handler takes one by reference.
            GameTime time = new GameTime();
            // ScreenManager clears this every frame before the screens take their input.
            Shared.interactedWithMenu = false;
            int xdif = 0, ydif = 0, scroll = 0;
            // Only click is set: a left press with no drag, scroll, right button or double click.
            bool click = true, release = false, right = false, rightRelease = false, down = false, rightDown = false, dbl = false;
            PlanetScreen.instance.HandleInput(ref time, ref x, ref y, ref xdif, ref ydif, ref scroll, ref click, ref release, ref right, ref rightRelease, ref down, ref rightDown, ref dbl);
        }

        static PlanetScreen PickBuilding(Colony colony, int square)
        {
            PlanetScreen p = PlanetScreen.instance;
            // Sets up placement as the building menu would: a fresh clone of the depot, placed
            // more than once, at the given square and marked placeable.
            p.buildingBeingPlaced = Building.Fetch("Storage Depot").Clone();
            p.placingBuilding = true;
            p.placeOnlyOne = false;
            p.buildingBeingPlacedSquare = square;
            p.canPlaceBuildingHere = true;
            return p;
        }

        [Fact]
        public void ABuildingClickedIntoACityIsPaidAndCompletesOverTurns()
        {
            game.Run(() =>
            {
                Create();
                Colony colony = OpenHomeCity();
                // The starting city is full: a depot is demolished (the building menu's Demolish) to free a hex.
                Building depot = colony.BuildingList().First(b => b.name == "Storage Depot");
                // Demolishing frees the depot's hex in the full starting city; that hex is where
                // the new depot is placed.
                int square = depot.hexIndex;
                colony.DemolishBuilding(depot);
                PickBuilding(colony, square);
                // The click goes on the city's own hex; the building lands at the square picked
                // above.
                ClickHex(colony.sq);
                Building placed = colony.GetBuildingAt(square);
                Assert.Equal("Storage Depot", placed.name);
                // A new depot object stands at the square, not the demolished one.
                Assert.NotSame(depot, placed);
                // Ends up to five turns, stopping early once the depot is built.
                for (int turn = 0; turn < 5 && !placed.built; turn++)
                {
                    Level.EndTurn();
                    Shared.EndTurnThreadCleanupAndUI();
                }
                Assert.True(placed.paidFor);
                Assert.True(placed.built);
            });
        }

        [Fact]
        public void TheStatsTabsCityIconZoomsIntoItsCityWithTheColonyWindowOpen()
        {
            game.Run(() =>
            {
                Create();
                Open(Level.galaxy.stars[Me.homeSystem].planets[Me.homePlanet]);
            });
            // Thirty frames let the opened planet screen draw before the Stats tab is clicked.
            game.Frames(30);
            game.Run(() => Click(PlanetScreen.instance.globalWindow.statsTab.bounds.Center.X, PlanetScreen.instance.globalWindow.statsTab.bounds.Center.Y));
            // The Stats tab lays out its city icons as it draws.
            game.Frames(1);
            game.Run(() =>
            {
                PlanetScreen p = PlanetScreen.instance;
                Assert.True(p.globalWindow.statsTab.activated);
                Assert.False(p.colonyWindow.activated);
                // Away from the city's blueprint button in the icon's top-right corner
                Rectangle icon = p.globalWindow.cityShortcutIcon[0].bounds;
                // A quarter in from the icon's bottom-left corner, clear of the blueprint button
                // in its top-right.
                Click(icon.Left + icon.Width / 4, icon.Bottom - icon.Height / 4);
                // The click starts the zoom, opens the colony window on its building list and does
                // not start placing a building.
                Assert.True(p.zoomingin);
                Assert.True(p.colonyWindow.activated);
                Assert.True(p.colonyWindow.buildingListTab.activated);
                Assert.False(p.placingBuilding);
            });
        }

        [Fact]
        public void AClickOnAnOccupiedOrHiddenCityHexPlacesNothing()
        {
            game.Run(() =>
            {
                Create();
                Colony colony = OpenHomeCity();
                int buildings = colony.BuildingList().Count;
                // Statuses are indexed by building hex; IndexOf gives the first occupied and the
                // first hidden one, or -1 if there is none.
                List<Colony.BuildingHex.Status> status = colony.getBuildingHexStatus().ToList();
                PickBuilding(colony, status.IndexOf(Colony.BuildingHex.Status.OCCUPIED));
                ClickHex(colony.sq);
                PickBuilding(colony, status.IndexOf(Colony.BuildingHex.Status.INVISIBLE));
                ClickHex(colony.sq);
                // Neither click added a building.
                Assert.Equal(buildings, colony.BuildingList().Count);
            });
        }

        [Fact]
        public void ABlueprintWithAnUnplacedBuildingIsUpToDateOnTheCityItWasTakenFrom()
        {
            game.Run(() =>
            {
                Create();
                Colony colony = Level.galaxy.stars[Me.homeSystem].planets[Me.homePlanet].colonies[0];
                List<Building> buildings = colony.BuildingList();
                // Fresh from the building list: hexIndex -1, no placement
                buildings.Add(Building.Fetch("Storage Depot").Clone());
                ColonyBlueprint blueprint = new ColonyBlueprint("Home");
                blueprint.SetBuildingList(buildings);
                // A blueprint built from the city's list plus one unplaced depot still counts as
                // up to date with that city.
                Assert.True(blueprint.IsUpToDate(colony));
            });
        }

        [Fact]
        public void AnEmpiresFirstAutoBlueprintsKeepTheirBuildings()
        {
            game.Run(() =>
            {
                Create();
                // As before the race's first refresh, when the blueprint tech arrives
                Me.farmingBlueprint = null;
                // Refreshing with the farming blueprint unset must rebuild it with a non-empty
                // building list.
                Me.RefreshBlueprints();
                Assert.NotEmpty(Me.farmingBlueprint.blueprintBuildings);
            });
        }

        [Fact]
        public void AClickOnAPlayerBlueprintsDeleteIconDeletesItAndFreesTheCityUsingIt()
        {
            ColonyBlueprint mine = null;
            Colony colony = null;
            game.Run(() =>
            {
                Create();
                Me.enableColonyBlueprints = true;
                colony = Level.galaxy.stars[Me.homeSystem].planets[Me.homePlanet].colonies[0];
                mine = new ColonyBlueprint("Mine");
                // The blueprint copies the home city's buildings, is added to the race's list and
                // assigned to the city, then the city is opened.
                mine.SetBuildingList(colony.BuildingList());
                Me.AddBlueprint(mine);
                colony.blueprint = mine;
                OpenHomeCity();
            });
            // Frames let the screen draw before the Blueprint tab is clicked.
            game.Frames(30);
            game.Run(() => Click(PlanetScreen.instance.colonyWindow.blueprintTab.bounds.Center.X, PlanetScreen.instance.colonyWindow.blueprintTab.bounds.Center.Y));
            // The window lays out its buttons as it draws.
            game.Frames(1);
            game.Run(() =>
            {
                PlanetScreenBlueprintWindow window = PlanetScreen.instance.colonyWindow.blueprintWindow;
                // Delete buttons line up with blueprintButtonsCustom, so the index of the button
                // tagged with this blueprint picks its delete button.
                Rectangle delete = window.blueprintDeleteButtons[window.blueprintButtonsCustom.FindIndex(b => b.tag == mine)].bounds;
                Click(delete.Center.X, delete.Center.Y);
                // The blueprint leaves the race's list and the city using it is left with none.
                Assert.DoesNotContain(mine, Me.blueprintList);
                Assert.Null(colony.blueprint);
            });
        }

        [Fact]
        public void AColonyShipsCityLandsWhereClickedAndUsesUpTheShip()
        {
            Planet target = null;
            Ship colonyShip = null;
            game.Run(() =>
            {
                Create();
                // The first existing, unowned planet whose environment the player can colonise.
                target = Level.galaxy.stars.SelectMany(s => s.planets).First(pl => pl.exists && pl.owner < 0 && Me.environmentsCanPlaceColonyInReal.Contains(pl.environmentType));
                // Single throws unless exactly one of the player's ships has "Colony" in its name.
                colonyShip = Level.fleets.First(f => f.owner == Level.myRace).ships.Single(s => s.name.Contains("Colony"));
                GalaxyScreen.instance.TriggerColoniseScreen(target.parentStar.starNumber, target.planetNumber, colonyShip);
                // The popup answered Yes
                MainUI.popupQueue.Clear();
                // Colonises directly, with no fleet argument; the planet screen then opens on the
                // target in placing-city mode over later frames.
                GalaxyScreen.instance.ColonisePlanet(Level.myRace, target.parentStar.starNumber, target.planetNumber, null);
            });
            // Steps single frames until the screen shows the target, at most 300.
            for (int i = 0; i < 300 && game.Run(() => PlanetScreen.instance.planet != target); i++)
                game.Frames(1);
            game.Run(() =>
            {
                PlanetScreen p = PlanetScreen.instance;
                Assert.True(p.placingCity);
                // Banded returns the first hex whose centre Z lies strictly between 1,900,000 and
                // 3,100,000 and that passes the given check; First throws if none does.
                int Banded(System.Func<int, bool> fits) => Enumerable.Range(0, target.map.Length).First(sq =>
                    target.mapHex[sq].center.Z > 1900000 && target.mapHex[sq].center.Z < 3100000 && fits(sq));
                int bad = Banded(sq => !target.CheckIfCanPlaceColonyHere(sq, Level.myRace));
                int good = Banded(sq => target.CheckIfCanPlaceColonyHere(sq, Level.myRace));
                // Stops any zoom so the camera can be set directly by ClickHex.
                p.zooming = false;

                // A click on a hex where a colony cannot go founds nothing; a click on an allowed
                // hex founds the city there.
                ClickHex(bad);
                Assert.Empty(target.colonies);
                ClickHex(good);
                Assert.Equal(Level.myRace, target.owner);
                Assert.Equal(good, target.colonies.Single().sq);
                // The colony ship is used up, and both the screen's and the planet's placement
                // flags are cleared.
                Assert.Equal(Ship.ShipState.Unexist, colonyShip.state);
                Assert.False(p.placingCity);
                Assert.False(target.placingColonyFromOrbit);
            });
        }

        [Fact]
        public void APlanetDestroyedWhileAnotherIsShownIsRebuiltAndTheShownOneIsNot()
        {
            game.Run(() =>
            {
                Create();
                Planet home = Level.galaxy.stars[Me.homeSystem].planets[Me.homePlanet];
                Open(home);
                Planet target = Level.galaxy.stars.SelectMany(s => s.planets).First(pl => pl.exists && pl.owner < 0 && pl != home);
                // Its surface was built when it was last shown.
                target.generated = true;
                // Destroying the unshown planet turns it into an asteroid field and clears its
                // generated flag, while the shown home planet stays generated.
                target.DestroyPlanet(0, Level.myRace, "PLANET DESTROYED!", Planet.EnvironmentType.AsteroidField);
                Assert.Equal(Planet.EnvironmentType.AsteroidField, target.environmentType);
                Assert.False(target.generated);
                Assert.True(home.generated);
            });
        }

        [Fact]
        public void AScoutTripAfterADeletedOneStartsWhereTheDeletedOneDid()
        {
            game.Run(() =>
            {
                Create();
                Planet home = Level.galaxy.stars[Me.homeSystem].planets[Me.homePlanet];
                // A scout at the home city, with trips queued to hexes 10, 200 and 400.
                PlanetScout scout = new PlanetScout(home.colonies[0].loc, home.colonies[0].sq, Level.myRace);
                home.scoutDrones.Add(scout);
                foreach (int sq in new[] { 10, 200, 400 })
                    home.SendScoutMission(home.mapHex[sq].center, scout, true);
                // Removing the middle trip leaves 10 and 400; the second trip now starts at hex
                // 10's centre, and its distance runs from there to hex 400.
                home.DeleteScoutMission(200, true);
                Assert.Equal(new[] { 10, 400 }, scout.surveyMissionSquare);
                Assert.Equal(10, scout.surveyMissionStartLocationSquare[1]);
                Assert.Equal(home.mapHex[10].center.Z, scout.surveyMissionStartLocation[1].Z, 0.5);
                Assert.Equal(Vector3.Distance(scout.surveyMissionStartLocation[1], home.mapHex[400].center), scout.surveyMissionDistance[1], 0.5);
            });
        }

        [Fact]
        public void ABombDroppedOnAnotherRacesCityDamagesItsBuildingsAndItsOwnerDeclaresWar()
        {
            Race enemy = null;
            Ship bomber = null;
            game.Run(() =>
            {
                Create();
                // The first race that is neither the player's nor the revenants.
                enemy = Level.races.First(r => r.number != Level.myRace && r != Level.revenants);
                bomber = new Ship(ModularShip.Load("Content/Races/Renegades/DefaultShipDesigns/War Cruiser.ship", Me.name), Level.myRace);
                // Adds a Nuclear Bomb to the cruiser and re-attaches its weapons so the bomb is
                // usable.
                bomber.AddWeapon(Weapon.Fetch("Nuclear Bomb", Me, Ship.ShipClass.Cruiser));
                bomber.UpdateModulesAndWeaponsAttached();
                Fleet fleet = new Fleet(Level.myRace, enemy.homeSystem, new List<Ship> { bomber });
                Level.fleets.Add(fleet);
                // The fleet starts at the enemy home star, is sent there and advanced one turn
                // before that planet is opened.
                fleet.SetDestination(enemy.homeSystem);
                fleet.AdvanceOneTurn();
                Open(Level.galaxy.stars[enemy.homeSystem].planets[enemy.homePlanet]);
            });
            // One frame lets the screen bring up its hostile window.
            game.Frames(1);
            game.Run(() =>
            {
                PlanetScreen p = PlanetScreen.instance;
                Assert.True(p.hostileWindow.activated);
                // Picks the bomb icon whose tag's first weapon is the Nuclear Bomb.
                p.hostileWindow.selectedBomb = p.hostileWindow.bombIcon.FindIndex(i => ((List<Weapon>)i.tag)[0].name == "Nuclear Bomb");
                Colony city = p.planet.colonies[0];
                // Total HP of the city's buildings before the bomb, and the races are not yet at
                // war.
                int hp = city.BuildingList(false, false).Sum(b => b.hp);
                Assert.False(Level.RacesAtWar(Level.myRace, enemy.number));
                ClickHex(city.sq);
                // The drop lowers that total below the earlier sum.
                Assert.True(city.BuildingList(false, false).Sum(b => b.hp) < hp);
                // The owner's war declaration goes through the diplomacy queue, which the player is shown.
                Assert.Contains(Level.diplomacyQueue, e => e.declareWar && e.raceOrigin == enemy.number && e.raceTarget == Level.myRace);
                // The bomb cannot fire again right after being dropped.
                Assert.False(bomber.weapons.Single(w => w.name == "Nuclear Bomb").CanFire());
            });
        }
    }
}
