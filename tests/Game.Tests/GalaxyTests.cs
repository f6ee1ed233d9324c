/*
 * Tests of galaxy generation, each run on the game thread through the shared GameFixture. They
 * check that one seed always rebuilds the same galaxy with the player's homeworld, that six races
 * each get a distinct name and a home, and that Program.GameData describes the galaxy or reports
 * it as null. Create fixes every Level.Create argument except the seed, the size and the revenant
 * attacks, and SaveTests and TurnTests build their galaxies through it. All tests change static
 * Level state, so they share the "Game" collection, which xUnit runs one test at a time.
 */
using System;
using System.Linq;
using System.Threading;
using Predestination;
using Xunit;

namespace Game.Tests
{
    [Collection("Game")]
    public class GalaxyTests
    {
        readonly GameFixture game;
        public GalaxyTests(GameFixture game) { this.game = game; }

        /// <summary>
        /// The player's race is named Sauros, which later asserts find as Level.races[0].
        /// </summary>
        internal static void Create(string seed, Galaxy.GalaxySize size, Galaxy.RevenantAttackType attacks = Galaxy.RevenantAttackType.Off)
        {
            Level.Create(seed, Galaxy.GalaxyAge.Average, size, Galaxy.GalaxyType.StellarNursery, false, false, 2,
                new Race("Sauros", 0, 3, false), 0, false, Level.EmpireAge.PreWarp, 0, attacks,
                PlanetAI.PlanetAIDifficulty.Easy, 0, Race.CrashedShipType.Science);
        }

        [Fact]
        public void LevelCreateBuildsTheSameGalaxyFromTheSameSeedWithThePlayersHome()
        {
            game.Run(() =>
            {
                Create("12345-54321", Galaxy.GalaxySize.Tiny);
                // Star names joined with planet counts form a fingerprint of the galaxy, so two
                // galaxies can be compared as ordered string lists.
                var stars = Level.galaxy.stars.Select(s => s.name + s.planets.Count).ToList();
                Assert.NotEmpty(stars);
                Assert.Equal("Sauros", Level.races[0].name);
                Assert.Contains(Level.races, r => r.name == "Revenants");
                // Single fails when race 0 owns no homeworld or more than one.
                Planet home = Level.galaxy.stars.SelectMany(s => s.planets).Single(p => p.Homeworld && p.owner == 0);
                Assert.Equal(Level.races[0].homePlanetName, home.name);
                Assert.NotNull(home.map);

                // Regenerating from the same seed must give the same fingerprint in the same star
                // order.
                Create("12345-54321", Galaxy.GalaxySize.Tiny);
                Assert.Equal(stars, Level.galaxy.stars.Select(s => s.name + s.planets.Count).ToList());
            });
        }

        /// <summary>Ends Level.Create's redraws of race names when the pool runs dry and they never finish.</summary>
        class Expired : Random { public override int Next(int min, int max) => throw new TimeoutException("Level.Create did not finish"); }

        [Fact]
        public void LevelCreateWithFiveEnemyRacesGivesEveryRaceAHome()
        {
            game.Run(() =>
            {
                // The timer fires once, after 120000 ms, because its period is Timeout.Infinite.
                // If generation is still at "Loading Races", swapping Level.random makes the next
                // Next(min, max) throw, so the test fails instead of hanging. The using disposes
                // the timer once Create returns.
                using (new Timer(_ => { if (Shared.generationPhase == "Loading Races") Level.random = new Expired(); }, null, 120000, Timeout.Infinite))
                    Level.Create("5", Galaxy.GalaxyAge.Average, Galaxy.GalaxySize.Tiny, Galaxy.GalaxyType.StellarNursery, false, false, 6,
                        new Race("Sauros", 0, 7, false), 0, false, Level.EmpireAge.PreWarp, 0, Galaxy.RevenantAttackType.Off,
                        PlanetAI.PlanetAIDifficulty.Easy, 0, Race.CrashedShipType.Science);
                Assert.Equal(6, Level.races.Count(r => !r.revenant));
                // Six distinct names, apart from Revenants, means no two of the six races share a
                // name.
                Assert.Equal(6, Level.races.Select(r => r.name).Distinct().Count(n => n != "Revenants"));
                // The name of each race is the assert message, so a failure shows which race's
                // homeSystem or homePlanet index misses a homeworld it owns.
                foreach (Race r in Level.races.Where(r => !r.revenant))
                    Assert.True(Level.galaxy.stars[r.homeSystem].planets[r.homePlanet] is Planet home && home.Homeworld && home.owner == r.number, r.name);
            });
        }

        [Fact]
        public void CrashReportGameDataDescribesTheGalaxyOrItsAbsence()
        {
            game.Run(() =>
            {
                Create("777", Galaxy.GalaxySize.Tiny);
                string data = Program.GameData();
                Assert.Contains("Level Seed -  777", data);
                Assert.Contains("Galaxy Size -  Tiny", data);
                Assert.DoesNotContain("[Galaxy is null]", data);
                Galaxy galaxy = Level.galaxy;
                Level.galaxy = null;
                Assert.Contains("[Galaxy is null]", Program.GameData());
                Level.galaxy = galaxy;
            });
        }
    }
}
