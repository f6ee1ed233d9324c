using System;
using System.Linq;
using Predestination;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
    [Collection("Game")]
    public class ShipTests
    {
        readonly GameFixture game;
        readonly ITestOutputHelper output;
        public ShipTests(GameFixture game, ITestOutputHelper output) { this.game = game; this.output = output; }

        static void Create(string seed)
        {
            Level.Create(seed, Galaxy.GalaxyAge.Average, Galaxy.GalaxySize.Tiny, Galaxy.GalaxyType.StellarNursery, false, false, 2,
                new Race("Sauros", 0, 3, false), 0, false, Level.EmpireAge.PreWarp, 0, Galaxy.RevenantAttackType.Off,
                PlanetAI.PlanetAIDifficulty.Easy, 0, Race.CrashedShipType.Science);
        }

        [Fact]
        public void Explore()
        {
            game.Run(() =>
            {
                Create("4242");
                Race me = Level.races[Level.myRace];
                output.WriteLine("myRace " + Level.myRace + " designs: " + string.Join(", ", me.shipDesigns.Select(s => s.shipDesign.shipName + "/" + s.shipDesign.buildable + "/" + s.shipDesign.metalCost + "/" + s.shipDesign.moneyCost + "/" + s.shipDesign.powerUsage + "of" + s.shipDesign.powerUsageMax + " e" + s.shipDesign.numEngines + "/" + s.shipDesign.numEnginesRequired + " c" + s.shipDesign.numCrewQuarters + "/" + s.shipDesign.numCrewQuartersRequired)));
                output.WriteLine("fleets " + string.Join(", ", Level.fleets.Select(f => f.owner + "@" + f.startStar + ":" + f.ships.Count + " speed " + f.speed)));
                foreach (Star s in Level.galaxy.stars)
                    output.WriteLine(s.starNumber + " " + s.name + " " + s.StarPosition + " yards " + string.Join(",", s.shipyardReference?.Select(y => y == null ? "-" : y.buildRate + "q" + y.buildQueue.Count) ?? new string[0]) + " planets " + string.Join(",", s.planets.Select(p => p.owner + (p.hasStarbase ? "S" : "") + " m" + p.metalStored)));
                output.WriteLine("cmd " + me.commandPoints + " used " + me.commandPointsUsed + " ftl " + me.ftlSpeedTotal + " money " + me.spaceMoney);
                output.WriteLine("tradeRoutes " + Level.tradeRoutes?.Count);
            });
        }
    }
}
