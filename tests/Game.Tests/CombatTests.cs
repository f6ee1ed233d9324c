using System;
using System.Collections.Generic;
using System.Linq;
using Predestination;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
    [Collection("Game")]
    public class CombatTests
    {
        readonly GameFixture game;
        readonly ITestOutputHelper output;
        public CombatTests(GameFixture game, ITestOutputHelper output) { this.game = game; this.output = output; }

        static Ship Warship(int owner)
        {
            string path = System.IO.Path.Combine(Shared.Content.RootDirectory, "Races/Renegades/DefaultShipDesigns/");
            Ship s = new Ship(ModularShip.Load(path + "War Cruiser.ship", Level.races[owner].name), owner);
            s.AddModule(Module.Fetch("Electron Shield (Cruiser)"));
            s.AddModule(Module.Fetch("Heavy Armour (Cruiser)"));
            s.AddWeapon(Weapon.Fetch("Laser Beam", Level.races[owner], Ship.ShipClass.Cruiser));
            s.AddWeapon(Weapon.Fetch("Mass Driver", Level.races[owner], Ship.ShipClass.Cruiser));
            return s;
        }

        [Fact]
        public void Explore()
        {
            game.Run(() =>
            {
                Level.Create("4242", Galaxy.GalaxyAge.Average, Galaxy.GalaxySize.Tiny, Galaxy.GalaxyType.StellarNursery, false, false, 2,
                    new Race("Sauros", 0, 3, false), 0, false, Level.EmpireAge.PreWarp, 0, Galaxy.RevenantAttackType.Off,
                    PlanetAI.PlanetAIDifficulty.Easy, 0, Race.CrashedShipType.Warship);
                foreach (var f in Level.fleets) System.IO.File.AppendAllText("/tmp/j17/log.txt", "fleet owner " + f.owner + " star " + f.startStar + " ships " + string.Join(",", f.ships.Select(s => s.name + " w" + s.weapons.Count + " a" + s.armour + "/" + s.maxArmour)) + "\n");
                output.WriteLine("races " + string.Join(",", Level.races.Select(r => r.name)));
                var mine = Level.fleets.First(f => f.owner == 0).ships;
                var theirs = new List<Ship> { Warship(1) };
                Shared.SwitchToFleetCombat(theirs, mine, Level.races[0].homeSystem);
            });
            for (int i = 0; i < 100; i++)
            {
                game.Frames(5);
                string s = game.Run(() => "over " + FleetCombat.instance.over + " turn " + FleetCombat.instance.turn + " state " + FleetCombat.instance.State?.state + " deploy " + FleetCombat.instance.deploymentPhase + " active " + FleetCombat.instance.activeShip?.name);
                System.IO.File.AppendAllText("/tmp/j17/log.txt", i + " " + s + "\n");
            }
        }
    }
}
