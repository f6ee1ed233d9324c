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

        static Race Me => Level.races[Level.myRace];

        static void Create()
        {
            Level.Create("24680", Galaxy.GalaxyAge.Average, Galaxy.GalaxySize.Tiny, Galaxy.GalaxyType.StellarNursery, false, false, 2,
                new Race("Sauros", 0, 3, false), 0, false, Level.EmpireAge.PreWarp, 0, Galaxy.RevenantAttackType.Off,
                PlanetAI.PlanetAIDifficulty.Easy, 0, Race.CrashedShipType.Colony);
            MainUI.popupQueue.Clear();
        }

        static PlanetScreen Open(Planet planet)
        {
            Shared.SwitchToPlanetScreen(planet.parentStar.starNumber, planet.planetNumber, true);
            PlanetScreen.instance.zooming = false;
            return PlanetScreen.instance;
        }

        /// <summary>Centres the camera on the hex and clicks it, as the mouse would.</summary>
        static void ClickHex(int sq)
        {
            PlanetScreen p = PlanetScreen.instance;
            Vector3 centre = p.planet.mapHex[sq].center;
            Shared.cameraPlanet.cameraPosition.X = centre.X;
            Shared.cameraPlanet.cameraPosition.Z = centre.Z;
            p.PostUpdate();
            Shared.frame += GameOptions.planetScreenClosestMapFrequency;
            Vector3 screen = PlanetScreen.Warp(centre);
            GameTime time = new GameTime();
            int x = (int)screen.X, y = (int)screen.Y, xdif = 0, ydif = 0, scroll = 0;
            bool click = true, release = false, right = false, rightRelease = false, down = false, rightDown = false, dbl = false;
            p.HandleInput(ref time, ref x, ref y, ref xdif, ref ydif, ref scroll, ref click, ref release, ref right, ref rightRelease, ref down, ref rightDown, ref dbl);
            Assert.Equal(sq, p.closestHexToMouse);
        }

        static PlanetScreen PickBuilding(Colony colony, int square)
        {
            PlanetScreen p = PlanetScreen.instance;
            p.colonyNearest = p.planet.colonies.IndexOf(colony);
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
                Planet home = Level.galaxy.stars[Me.homeSystem].planets[Me.homePlanet];
                Open(home);
                Colony colony = home.colonies[0];
                int square = colony.getBuildingHexStatus().ToList().IndexOf(Colony.BuildingHex.Status.VALID);
                PickBuilding(colony, square);
                int metal = home.metalStored;
                ClickHex(home.colonies[0].sq);
                Building placed = colony.GetBuildingAt(square);
                Assert.Equal("Storage Depot", placed.name);
                Assert.False(placed.built);
                for (int turn = 0; turn < 5 && !placed.built; turn++)
                {
                    Level.EndTurn();
                    Shared.EndTurnThreadCleanupAndUI();
                }
                Assert.True(placed.built);
                Assert.True(home.metalStored < metal + home.metalProduced * 5);
            });
        }

        [Fact]
        public void AClickOnAnOccupiedOrHiddenCityHexPlacesNothing()
        {
            game.Run(() =>
            {
                Create();
                Planet home = Level.galaxy.stars[Me.homeSystem].planets[Me.homePlanet];
                Open(home);
                Colony colony = home.colonies[0];
                int buildings = colony.BuildingList().Count;
                List<Colony.BuildingHex.Status> status = colony.getBuildingHexStatus().ToList();
                PickBuilding(colony, status.IndexOf(Colony.BuildingHex.Status.OCCUPIED));
                ClickHex(colony.sq);
                PickBuilding(colony, status.IndexOf(Colony.BuildingHex.Status.INVISIBLE));
                ClickHex(colony.sq);
                Assert.Equal(buildings, colony.BuildingList().Count);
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
                target = Level.galaxy.stars[Me.homeSystem].planets.First(pl => pl.exists && pl.owner < 0 && pl.environmentType != Planet.EnvironmentType.AsteroidField);
                colonyShip = Level.fleets.First(f => f.owner == Level.myRace).ships.Single(s => s.name.Contains("Colony"));
                GalaxyScreen.instance.TriggerColoniseScreen(target.parentStar.starNumber, target.planetNumber, colonyShip);
                // The popup answered Yes
                MainUI.popupQueue.Clear();
                GalaxyScreen.instance.ColonisePlanet(Level.myRace, target.parentStar.starNumber, target.planetNumber, null);
            });
            for (int i = 0; i < 300 && game.Run(() => PlanetScreen.instance.planet != target); i++)
                game.Frames(1);
            game.Run(() =>
            {
                PlanetScreen p = PlanetScreen.instance;
                Assert.True(p.placingCity);
                int Banded(System.Func<int, bool> fits) => Enumerable.Range(0, target.map.Length).First(sq =>
                    target.mapHex[sq].center.Z > 1900000 && target.mapHex[sq].center.Z < 3100000 && fits(sq));
                int bad = Banded(sq => !target.CheckIfCanPlaceColonyHere(sq, Level.myRace));
                int good = Banded(sq => target.CheckIfCanPlaceColonyHere(sq, Level.myRace));
                p.zooming = false;

                ClickHex(bad);
                Assert.Empty(target.colonies);
                ClickHex(good);
                Assert.Equal(Level.myRace, target.owner);
                Assert.Equal(good, target.colonies.Single().sq);
                Assert.Equal(Ship.ShipState.Unexist, colonyShip.state);
                Assert.False(p.placingCity);
                Assert.False(target.placingColonyFromOrbit);
            });
        }

        [Fact]
        public void ABombDroppedOnAnotherRacesCityDamagesItsBuildingsAndStartsAWar()
        {
            game.Run(() =>
            {
                Create();
                Race enemy = Level.races.First(r => r.number != Level.myRace && r != Level.revenants);
                Planet target = Level.galaxy.stars[enemy.homeSystem].planets[enemy.homePlanet];
                Ship bomber = new Ship(ModularShip.Load("Content/Races/" + Me.name + "/DefaultShipDesigns/War Cruiser.ship", Me.name), Level.myRace);
                bomber.AddWeapon(Weapon.Fetch("Nuclear Bomb", Me, Ship.ShipClass.Cruiser));
                bomber.UpdateModulesAndWeaponsAttached();
                Fleet fleet = new Fleet(Level.myRace, enemy.homeSystem, new List<Ship> { bomber });
                Level.fleets.Add(fleet);
                fleet.SetDestination(enemy.homeSystem);
                fleet.AdvanceOneTurn();

                PlanetScreen p = Open(target);
                Assert.True(p.hostileWindow.activated);
                p.hostileWindow.selectedBomb = p.hostileWindow.bombIcon.FindIndex(i => ((List<Weapon>)i.tag)[0].name == "Nuclear Bomb");
                Colony city = target.colonies[0];
                int hp = city.BuildingList(false, false).Sum(b => b.hp);
                Assert.False(Level.RacesAtWar(Level.myRace, enemy.number));
                ClickHex(city.sq);
                Assert.True(city.BuildingList(false, false).Sum(b => b.hp) < hp);
                Assert.True(Level.RacesAtWar(Level.myRace, enemy.number));
                Assert.False(bomber.weapons.Single(w => w.name == "Nuclear Bomb").CanFire());
            });
        }
    }
}
