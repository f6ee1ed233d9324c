/*
 * Tests that each start a game and drive the ship designer, shipyard build queue, fleet movement,
 * a ship info panel and trade routes. They check the resulting state, often after one or more
 * TurnTests.EndTurn calls. Every test runs its game code inside game.Run on the shared
 * GameFixture, and some then advance frames with game.Frames so screen changes take effect.
 * BuildStarbase and Home are helpers shared by the queue and fleet tests.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Predestination;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// xUnit does not run tests in the same collection in parallel, so these tests never touch the
    /// shared static game state at the same time.
    /// </summary>
    [Collection("Game")]
    public class ShipTests
    {
        readonly GameFixture game;
        public ShipTests(GameFixture game) { this.game = game; }

        /// <summary>
        /// Single throws unless exactly one planet is both a homeworld and owned by the player
        /// race, so a setup with none or several fails here.
        /// </summary>
        static Planet Home() => Level.galaxy.stars.SelectMany(s => s.planets).Single(p => p.Homeworld && p.owner == Level.myRace);

        /// <summary>Places a starbase joined to the home city by road, as the planet AI does.</summary>
        static Shipyard BuildStarbase(Race me, Planet home)
        {
            // The template comes from the race's "Starbase" design, so that design must exist for
            // the race.
            Infrastructure starbase = Infrastructure.GenerateStarbaseFromShip(me.FindShipDesign("Starbase"));
            // Squares are tried from 0 upward and the first one that works is used; a 4 by 3 grid
            // tries squares 0 to 11.
            for (int sq = 0; sq < home.numGridsx * home.numGridsy; sq++)
            {
                // A throwaway Infrastructure at square sq is built only to ask for a road path
                // from square 0 to it.
                var path = home.CalculateRoadPath(0, new Infrastructure(starbase.building, sq, Level.myRace, home.numGridsx, home.numGridsy));
                if (path == null || path.Count == 0) continue;
                Infrastructure placed = home.AddInfrastructure(starbase, sq, Level.myRace, true);
                // AddInfrastructure can return null for a square, and the search then moves on to
                // the next one.
                if (placed == null) continue;
                // Every square on the path gets the race's first road type, tied to the placed
                // starbase's index in home.infrastructure.
                foreach (int road in path) home.AddRoad(me.roadTypes[0].type, road, home.infrastructure.IndexOf(placed));
                home.UpdateStats(true);
                // The star's shipyard is looked up only after the stats update, and
                // shipyardReference is read only after FindShipyard runs.
                home.parentStar.FindShipyard();
                return home.parentStar.shipyardReference[Level.myRace];
            }
            // No square worked; callers use the result directly, so their next call on it would
            // throw.
            return null;
        }

        [Fact]
        public void ShipyardSavesANewDesignThatIsBuildableAndWrittenToTheSaveSlot()
        {
            game.Run(() =>
            {
                Race me = TurnTests.Start("Laser Beam", "4242");
                ShipYardScreen yard = ShipYardScreen.instance;
                // Tab 0 is selected before the screen opens, using a shipyard object made only for
                // this test.
                yard.designWindow.SelectedTab = 0;
                Shared.OpenShipyard(new Shipyard(0, 0, Level.myRace, -1), null);
                // FindIndex gives -1 if "Science Vessel" is missing from the window's list.
                yard.designWindow.SelectedShip = yard.designWindow.Ships.FindIndex(s => s.name == "Science Vessel");
                yard.SwitchMode(ShipYardScreen.ShipYardScreenMode.EditShip, true);
                // The cost is taken before the engine goes on, because the assert after saving
                // expects the same metal cost.
                int metal = yard.editingShip.metalCost;
                // Takes the first part of the cosmetic list titled "Engines".
                ModularShipPart engine = yard.partWindow.cosmeticPartLists[yard.partWindow.cosmeticPartListTitles.IndexOf("Engines")][0];
                yard.PickUpPartFromList(engine);
                // AttachPart reports success as a bool, and the part goes on with zero vectors and
                // no mirroring.
                Assert.True(yard.editingShip.AttachPart(0, 1, Vector3.Zero, Vector3.Zero, yard.pickedUpPart, ModularShipPart.MirrorAxis.None, ModularShipPart.MirrorAxis.None, Level.myRace));
                Assert.Equal(2, yard.editingShip.numEngines);
                yard.SaveCurrentShipAsNewFile("Fast Surveyor");

                Ship saved = me.FindShipDesign("Fast Surveyor");
                Assert.True(saved.shipDesign.buildable && saved.shipDesign.editable);
                Assert.Equal(metal, saved.shipDesign.metalCost);
                // Reads the window's Buildable flag for whichever design is selected after the
                // save.
                Assert.True(yard.designWindow.Buildable[yard.designWindow.SelectedShip]);

                // Slot 7 maps to Saves/Save7/Ships/<race name>/<design>.ship under the app data
                // directory, as the next assert checks.
                me.SaveShipDesignList(7);
                Assert.True(File.Exists(Path.Combine(GameOptions.GetAppDataDirectory(), "Saves", "Save7", "Ships", me.name, "Fast Surveyor.ship")));
                // After reloading, each name must appear exactly once, so the saved design and the
                // built-in one are each checked with Single.
                me.LoadShipDesignList(7);
                Assert.Single(me.shipDesigns, s => s.name == "Fast Surveyor");
                Assert.Single(me.shipDesigns, s => s.name == "Science Vessel");
                yard.ExitScreen();
            });
            // Two frames let the screen exit take effect outside the Run call.
            game.Frames(2);
        }

        [Fact]
        public void ShipDesignsLoadWhenNoMissionIsSet()
        {
            game.Run(() =>
            {
                GalaxyTests.Create("4242", Galaxy.GalaxySize.Tiny);
                SingleplayerMission mission = Level.singleplayerMission;
                // The mission is cleared only for this call, and finally puts it back even if
                // loading throws, so later tests sharing the fixture still see it.
                Level.singleplayerMission = null;
                try { Level.races[Level.myRace].LoadShipDesignList(-1); }
                finally { Level.singleplayerMission = mission; }
                Assert.Contains(Level.races[Level.myRace].shipDesigns, s => s.name == "Science Vessel");
            });
        }

        [Fact]
        public void DesignCostAndValidityFollowItsParts()
        {
            game.Run(() =>
            {
                Race me = TurnTests.Start("Laser Beam", "4242");
                // The edits below work on the result of Clone rather than on the race's stored
                // design.
                ModularShip cruiser = me.crashedShipDesignWar.shipDesign.Clone(Level.myRace);
                // Cruiser hull 40 + two lasers 10 + mass driver 10 + shield 10 + armour 15.
                Assert.Equal(95, cruiser.metalCost);
                Assert.Equal(80, cruiser.moneyCost);
                Assert.Equal(30, cruiser.powerUsage);
                Assert.Equal(60, cruiser.powerUsageMax);
                Assert.Equal(2, cruiser.numEnginesRequired);
                Assert.Equal(cruiser.numEnginesRequired, cruiser.numEngines);

                // Takes the first engine among hull 0's parts returned by GetPartList(-1).
                ModularShipPart engine = cruiser.hulls[0].GetPartList(-1).First(p => p.type == ModularShipPart.ShipPartType.Engine);
                cruiser.PickUpPartByID(0, engine.partID);
                // Stats are recalculated before the engine count is compared again.
                cruiser.UpdateStats(Level.myRace);
                Assert.True(cruiser.numEngines < cruiser.numEnginesRequired);

                // The simple editor has no Cosmetic tab: its visual design must bring the engine and crew quarters.
                ModularShip frigate = Race.racePreMadeShipDesigns[me.name].Single(d => d.shipClass == Ship.ShipClass.Frigate).Clone(Level.myRace);
                Assert.True(frigate.numEngines == frigate.numEnginesRequired && frigate.numCrewQuarters == frigate.numCrewQuartersRequired);

                ModularShip starbase = me.FindShipDesign("Starbase").shipDesign;
                Assert.Equal(5000, starbase.metalCost);
                Assert.Equal(120, starbase.moneyCost);
            });
        }

        [Fact]
        public void BuildQueueLaunchesTheShipOnceItsMetalIsPaid()
        {
            game.Run(() =>
            {
                Race me = TurnTests.Start("Laser Beam", "4242");
                // Home is looked up again after the starbase is placed, and hasStarbase must then
                // be set.
                Shipyard yard = BuildStarbase(me, Home());
                Planet home = Home();
                Assert.True(home.hasStarbase);
                yard.AddShip(me.crashedShipDesignWar);
                Assert.Single(yard.buildQueue);

                TurnTests.EndTurn();
                Assert.Single(yard.buildQueue);
                // With the 95-metal cost checked above, one turn pays exactly buildRate and leaves
                // the ship queued, so buildRate is below 95 here.
                Assert.Equal(yard.buildRate, yard.buildQueueMetal[0]);
                TurnTests.EndTurn();
                Assert.Empty(yard.buildQueue);
                // Single requires exactly one fleet holding a "War Cruiser", the launched ship.
                Fleet built = Level.fleets.Single(f => f.ships.Any(s => s.name == "War Cruiser"));
                Assert.Equal(home.parentStar.starNumber, built.startStar);
                Assert.False(built.moving);
            });
        }

        [Fact]
        public void FleetSentFromTheSystemWindowArrivesAfterDistanceOverSpeedTurns()
        {
            game.Run(() =>
            {
                Race me = TurnTests.Start("Laser Beam", "4242");
                Star home = Home().parentStar;
                // ElementAt(2) is zero-based, so this is the third-nearest other star that has
                // planets.
                Star dest = Level.galaxy.stars.Where(s => s != home && s.planets.Count > 0).OrderBy(s => Vector3.Distance(s.StarPosition, home.StarPosition)).ElementAt(2);
                SystemWindow window = GalaxyScreen.instance.systemWindow;
                window.SetStar(home.starNumber);
                Ship ship = Level.fleets.Single(f => f.owner == Level.myRace).ships.Single();
                // These steps follow the system window's own flow: select ship slot 0, add it to
                // the pending fleet, set its destination, then confirm.
                window.selectedShips[0] = true;
                window.newFakeFleet.AddShip(ship);
                window.newFakeFleet.SetTestDestination(dest.starNumber, false);
                window.ConfirmFakeFleet(dest.starNumber);
                // Travel time is distance over FTL speed, rounded up: a distance of 250 at speed
                // 100 gives 3 turns.
                int turns = (int)Math.Ceiling(Vector3.Distance(home.StarPosition, dest.StarPosition) / me.ftlSpeedTotal);
                // At least two turns are needed so the loop checks one turn in flight.
                Assert.True(turns > 1);

                for (int t = 1; t < turns; t++)
                {
                    TurnTests.EndTurn();
                    // The fleet is looked up again through its ship on every turn.
                    Assert.True(Level.fleets.Single(f => f.ships.Contains(ship)).moving);
                }
                // The last of the computed turns lands the fleet at the destination and marks the
                // star visited.
                TurnTests.EndTurn();
                Fleet fleet = Level.fleets.Single(f => f.ships.Contains(ship));
                Assert.False(fleet.moving);
                Assert.Equal(dest.starNumber, fleet.startStar);
                Assert.True(dest.visited[Level.myRace]);
            });
        }

        [Fact]
        public void AShipInfoPanelClosedInstantlyStaysClosed()
        {
            // Declared outside the lambdas so the later Run calls can reach the same panel.
            ShipDetailInfoWindow info = null;
            game.Run(() =>
            {
                TurnTests.Start("Laser Beam", "4242");
                info = GalaxyScreen.instance.shipInfoWindow;
                info.Open(Level.fleets.First(f => f.owner == Level.myRace).ships[0], new Rectangle(0, 0, 400, 800));
            });
            // Up to 300 single frames are run, checking IsActive through game.Run between them,
            // until the panel opens.
            for (int i = 0; i < 300 && !game.Run(() => info.IsActive()); i++) game.Frames(1);
            // As loading a game closes the system window and its ship panel.
            game.Run(() =>
            {
                Assert.True(info.IsActive());
                info.CloseInstantly();
            });
            // Two frames pass before checking that the panel is neither active nor drawing.
            game.Frames(2);
            game.Run(() => Assert.False(info.IsActive() || info.ShouldDraw()));
        }

        [Fact]
        public void ATradeRouteCarriesMetalToAnotherColonyEachTurnOnceCargoPodsAreResearched()
        {
            game.Run(() =>
            {
                Race me = TurnTests.Start("Cargo Pods", "4242");
                Planet home = Home();
                Assert.False(me.enableMetalCargoPod);
                // Up to 20 turns are ended while waiting for the metal cargo pod research to
                // finish.
                for (int t = 0; t < 20 && !me.enableMetalCargoPod; t++) TurnTests.EndTurn();
                Assert.True(me.enableMetalCargoPod);
                // The target is the first existing, unowned planet in a colonisable environment
                // whose only trade block is that it is not the player's.
                Planet colony = Level.galaxy.stars.SelectMany(s => s.planets).First(p => p.exists && p.owner < 0 && me.environmentsCanPlaceColonyInReal.Contains(p.environmentType)
                    && p.CanTradeWith(Level.myRace, home.parentStar.starNumber, home.planetNumber) == Planet.CanTradeResponse.NotOwnRace);
                // The planet is generated before it is colonised, and after that the trade check
                // must return CanTrade.
                colony.GeneratePlanet(null, null);
                colony.ColonisePlanet(Level.myRace);
                Assert.Equal(Planet.CanTradeResponse.CanTrade, colony.CanTradeWith(Level.myRace, home.parentStar.starNumber, home.planetNumber));
                // As the system window's export click adds it and the trade route window's plus sets its amount.
                Level.tradeRoutes.Add(new TradeRoute(Level.myRace) { starOrigin = home.parentStar.starNumber, planetOrigin = home.planetNumber,
                    starDestination = colony.parentStar.starNumber, planetDestination = colony.planetNumber, type = TradeRoute.TradeRouteType.Metal, amount = 20 });
                TurnTests.EndTurn();
                // After one turn the full amount of 20 shows as imported at the colony and
                // exported at home.
                Assert.Equal(20, colony.metalImported);
                Assert.Equal(20, home.metalExported);
            });
        }
    }
}
