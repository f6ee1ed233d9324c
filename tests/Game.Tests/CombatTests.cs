/*
 * Ship combat is exercised through the running game: shield blocking and piercing on direct
 * Ship.Attack calls, weapon arc hex lists, a shield-down-only special effect inside a loaded
 * FleetCombat screen, revenant fleet generation and auto-resolved battles. Each body runs on the
 * game's own thread through GameFixture.Run, because Level and Shared hold static state that every
 * test reads and replaces. Most tests build a fresh tiny galaxy with a fixed seed first. The
 * fleet-combat test alternates Run and Frames because the combat screen finishes loading only
 * across game frames.
 */
using System.Collections.Generic;
using System.Linq;
using Predestination;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Every class in the "Game" collection shares one GameFixture, so they all drive the same game
    /// instance and xUnit runs them one at a time rather than in parallel.
    /// </summary>
    [Collection("Game")]
    public class CombatTests
    {
        readonly GameFixture game;
        /// <summary>
        /// xUnit injects the shared fixture here; the tests need it for every Run and Frames call.
        /// </summary>
        public CombatTests(GameFixture game) { this.game = game; }

        // A tiny galaxy where the player starts with the Prototype Warship (Laser Beams, Mass Drivers,
        // Electron Shields, Heavy Armour), as the new-game race window's crashed-ship choice gives it.
        static Fleet StartWithWarship()
        {
            // Seeds the shared random source before the galaxy is created, so rolls drawn from it
            // start from a known state on each run.
            Shared.random = new System.Random(17);
            // The last argument chooses the crashed warship start; the Single call below then
            // expects exactly one fleet owned by the player.
            Level.Create("4242", Galaxy.GalaxyAge.Average, Galaxy.GalaxySize.Tiny, Galaxy.GalaxyType.StellarNursery, false, false, 2,
                new Race("Sauros", 0, 3, false), 0, false, Level.EmpireAge.PreWarp, 0, Galaxy.RevenantAttackType.Off,
                PlanetAI.PlanetAIDifficulty.Easy, 0, Race.CrashedShipType.Warship);
            // Single throws if the player owns no fleet or more than one, so the test stops here
            // if the start gives something else.
            Fleet fleet = Level.fleets.Single(f => f.owner == Level.myRace);
            foreach (Ship ship in fleet.ships)
            {
                // Modules and weapons are attached before stats are computed from them, and Reset
                // comes last, so the weapons list, shields and armour read by the tests are filled
                // in.
                ship.UpdateModulesAndWeaponsAttached();
                ship.UpdateStats();
                ship.Reset();
            }
            return fleet;
        }

        [Fact]
        public void AMassDriverHitIsBlockedByTheFacingShieldAndWhatPassesASpentShieldHitsTheArmour()
        {
            game.Run(() =>
            {
                Ship target = StartWithWarship().ships[0];
                Ship attacker = target.Clone();
                // First throws if the cloned ship carries no projectile weapon.
                Weapon massDriver = attacker.weapons.First(w => w.type == Weapon.WeaponType.Projectile);
                // Angle 0 must face exactly one shield of the target; Assert.Single fails if none
                // or several cover it.
                Shield rear = Assert.Single(target.GetShieldByAngle(0));
                // Baselines for the two hits. With, say, damage 10 and block 2, low is 10 - 2 = 8
                // and high is 10 * 1.5 * 1.1 - 2 = 14.5; the 1.1 factor leaves room for up to ten
                // points of crew advantage.
                float shieldHP = rear.currentHP, armour = target.armour;
                // Point blank, a projectile rolls 100% to 150% of its damage (plus 1% per crew
                // point the attacker has over the target); the shield stops its block and takes the rest.
                float low = massDriver.damage - rear.blockAmount, high = massDriver.damage * 1.5f * 1.1f - rear.blockAmount;

                // First hit, with the facing shield full: the damage left after its block comes
                // off the shield's HP and the armour stays exactly as it was.
                target.Attack(attacker, massDriver, 0, 0, false, false, false);
                Assert.InRange(shieldHP - rear.currentHP, low, high);
                Assert.Equal(armour, target.armour);

                // With the shield emptied by hand, the second hit must leave its HP at zero rather
                // than below, and the same low-to-high range lands on the armour instead.
                rear.currentHP = 0;
                target.Attack(attacker, massDriver, 0, 0, false, false, false);
                Assert.Equal(0f, rear.currentHP);
                Assert.InRange(armour - target.armour, low, high);
            });
        }

        [Fact]
        public void AShieldPiercingHitPassesTheShieldWhenTheAttackersRaceHasShieldModulation()
        {
            game.Run(() =>
            {
                Ship target = StartWithWarship().ships[0];
                Ship attacker = target.Clone();
                // Moves the attacker to the first AI race that is not the revenants, so shield
                // modulation can be switched on for the attacker's side alone; FindIndex gives -1
                // if there is none and the indexing below would throw.
                attacker.owner = Level.races.FindIndex(r => r.galaxyAI != null && !r.revenant);
                Level.races[attacker.owner].enableShieldModulation = true;
                // Confirms the target's race has no modulation, so only the attacker's race can
                // account for the pierce.
                Assert.False(Level.races[target.owner].enableShieldModulation);
                Weapon massDriver = attacker.weapons.First(w => w.type == Weapon.WeaponType.Projectile);
                // The three lists are parallel: index 0 of effect, effectChance and effectStrength
                // together describe one effect, here chance 1 and strength 100, which the asserts
                // below expect to carry the whole hit past the shield.
                massDriver.effect.Add(Weapon.WeaponSpecialEffect.ShieldPiercing);
                massDriver.effectChance.Add(1);
                massDriver.effectStrength.Add(100);
                Shield rear = Assert.Single(target.GetShieldByAngle(0));
                float shieldHP = rear.currentHP, armour = target.armour;

                target.Attack(attacker, massDriver, 0, 0, false, false, false);
                // The shield's HP is untouched while the armour drops, so all of the hit went
                // around the shield.
                Assert.Equal(shieldHP, rear.currentHP);
                Assert.True(target.armour < armour);

                // A strength of 50 sends half of the hit past the shield.
                massDriver.effectStrength[0] = 50;
                // Rebaselines the armour so the next assert measures only the half-strength hit;
                // it checks only that some damage got through, not that it was half.
                armour = target.armour;
                target.Attack(attacker, massDriver, 0, 0, false, false, false);
                Assert.True(target.armour < armour);
            });
        }

        [Fact]
        public void AWeaponArcFromTheGridEdgeStopsAtTheEdge()
        {
            game.Run(() =>
            {
                // Forward arcs, as FleetCombat works out a weapon's reach: facing top-left from the
                // top row, and bottom-right from the bottom row of a 10 x 10 grid.
                Assert.Equal(new List<int> { 4, 5 }, Shared.RecursiveHexList(5, 10, 10, 2, Weapon.WeaponArc.Forward, 1));
                Assert.Equal(new List<int> { 95, 96 }, Shared.RecursiveHexList(95, 10, 10, 2, Weapon.WeaponArc.Forward, 4));
            });
        }

        [Fact]
        public void AShieldDownOnlyEffectIsStoppedByAFacingShieldAndLandsOnceTheShieldsAreDown()
        {
            game.Run(() =>
            {
                Fleet mine = StartWithWarship();
                // The enemy is the first non-revenant AI race, and the War Cruiser design is
                // loaded under that race's name.
                int enemy = Level.races.FindIndex(r => r.galaxyAI != null && !r.revenant);
                string designs = System.IO.Path.Combine(Shared.Content.RootDirectory, "Races/Renegades/DefaultShipDesigns/");
                Ship raider = new Ship(ModularShip.Load(designs + "War Cruiser.ship", Level.races[enemy].name), enemy);
                // This only starts the combat screen; its loading finishes over later frames, so
                // this Run returns before combat is ready.
                Shared.SwitchToFleetCombat(new List<Ship> { raider }, mine.ships, mine.startStar);
            });
            // Checks loaded on the game thread between single frames and gives up after 600
            // frames.
            for (int i = 0; i < 600 && !game.Run(() => FleetCombat.instance.loaded); i++) game.Frames(1);
            game.Run(() =>
            {
                FleetCombat combat = FleetCombat.instance;
                // The player's warship is read from attackingFleet and the raider from
                // defendingFleet, although the raider's list went first in the switch call.
                Ship warship = combat.attackingFleet.ships[0], raider = combat.defendingFleet.ships[0];
                // A fresh weapon that requires the target's shields to be down and carries a
                // single Propulsion effect with chance 0 and strength 3; the last assert shows the
                // strength becomes the turns of paralysis.
                Weapon boarding = new Weapon { requiresShieldDown = true };
                boarding.effect.Add(Weapon.WeaponSpecialEffect.Propulsion);
                boarding.effectChance.Add(0);
                boarding.effectStrength.Add(3);
                // ProcessWeaponSpecialEffects is non-public, so it is reached by reflection; each
                // Invoke passes the firing ship, a seeded Random, the weapon and the list of
                // targets.
                var effects = typeof(FleetCombat).GetMethod("ProcessWeaponSpecialEffects", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

                // The raider must have shields for the first call to be stopped by them.
                Assert.NotEmpty(raider.shields);
                effects.Invoke(combat, new object[] { warship, new System.Random(1), boarding, new List<Ship> { raider } });
                Assert.Equal(0, raider.paralyzed);
                // Empties every shield; the same call with the same seed must now paralyse the
                // raider for 3.
                raider.shields.ForEach(s => s.currentHP = 0);
                effects.Invoke(combat, new object[] { warship, new System.Random(1), boarding, new List<Ship> { raider } });
                Assert.Equal(3, raider.paralyzed);
                // Closes the combat screen so later tests do not start inside it; the two frames
                // after the Run let the close go through the game loop.
                Shared.CloseFleetCombat(combat.attackingFleet, combat.defendingFleet, null, combat.ships, null);
            });
            game.Frames(2);
        }

        [Fact]
        public void ARevenantAttackFleetHasShipsForASmallAndALargeStrength()
        {
            game.Run(() =>
            {
                GalaxyTests.Create("4242", Galaxy.GalaxySize.Tiny, Galaxy.RevenantAttackType.Average);
                // Strength 1 and strength 5000 with the same second argument: the larger fleet
                // must have more ships, all owned by the revenants and at least one of them a
                // cruiser.
                Fleet small = ShipDesignCreator.CreateRevenantFleet(1, false);
                Fleet large = ShipDesignCreator.CreateRevenantFleet(5000, false);
                Assert.NotEmpty(small.ships);
                Assert.True(large.ships.Count > small.ships.Count);
                Assert.All(large.ships, s => Assert.Equal(Level.revenants.number, s.owner));
                Assert.Contains(large.ships, s => s.shipClass == Ship.ShipClass.Cruiser);

                // As a raid arriving at a star fights what it finds there; its fighter drones hit through their warhead.
                Fleet mine = Level.fleets.Single(f => f.owner == Level.myRace);
                // The raid is set at the player's start star and added to the galaxy's fleets
                // before auto-resolve fights it against the player's ships there.
                large.startStar = mine.startStar;
                Level.fleets.Add(large);
                Shared.AutoResolveFleetCombat(mine.ships, large.ships, null, mine.startStar);
                // The player's only ship must no longer be Alive: the raid wins.
                Assert.NotEqual(Ship.ShipState.Alive, mine.ships[0].state);
            });
        }

        [Fact]
        public void AutoResolveWrecksTheWeakerFleetAndExitingTakesTheLossOutOfTheGalaxy()
        {
            game.Run(() =>
            {
                Fleet mine = StartWithWarship();
                Ship warship = mine.ships[0];
                int star = mine.startStar, enemy = Level.races.FindIndex(r => r.galaxyAI != null && !r.revenant);
                string designs = System.IO.Path.Combine(Shared.Content.RootDirectory, "Races/Renegades/DefaultShipDesigns/");
                Ship raider = new Ship(ModularShip.Load(designs + "War Cruiser.ship", Level.races[enemy].name), enemy);
                // The enemy fleet is registered in Level.fleets so the close step below has a
                // galaxy fleet to take the wrecked raider out of.
                Fleet theirs = new Fleet(enemy, star, new List<Ship> { raider });
                Level.fleets.Add(theirs);

                // As the interception popup's Auto-Resolve button calls it.
                Shared.AutoResolveFleetCombat(theirs.ships, mine.ships, null, star);
                // The raider is wrecked while the warship lives, damaged on its armour or on at
                // least one shield, and the results window is open.
                Assert.NotEqual(Ship.ShipState.Alive, raider.state);
                Assert.Equal(Ship.ShipState.Alive, warship.state);
                Assert.True(warship.armour < warship.maxArmour || warship.shields.Any(s => s.currentHP < s.maxHP));
                Assert.True(Shared.victoryWindow.open);

                // Exit Combat on the results window settles the battle as the combat screen's does.
                Shared.CloseFleetCombat(new Fleet(Level.myRace, star, mine.ships), new Fleet(enemy, star, theirs.ships), null, mine.ships.Concat(theirs.ships).ToList(), null);
                // After closing, no galaxy fleet holds the raider, the player keeps a fleet at
                // that star with the warship, and the enemy's declaration of war on the player is
                // queued.
                Assert.DoesNotContain(Level.fleets, f => f.ships.Contains(raider));
                Assert.Contains(Level.fleets, f => f.owner == Level.myRace && f.startStar == star && f.ships.Contains(warship));
                Assert.Contains(Level.diplomacyQueue, e => e.declareWar && e.raceOrigin == enemy && e.raceTarget == Level.myRace);
            });
        }

        [Fact]
        public void AutoResolveEndsWhenNeitherFleetCanDoDamage()
        {
            game.Run(() =>
            {
                GalaxyTests.Create("4242", Galaxy.GalaxySize.Tiny);
                // Every race index except the player's; both others[0] and others[1] must exist,
                // or the indexing below throws.
                List<int> others = Enumerable.Range(0, Level.races.Count).Where(r => r != Level.myRace).ToList();
                string designs = System.IO.Path.Combine(Shared.Content.RootDirectory, "Races/Renegades/DefaultShipDesigns/");
                Ship scout = new Ship(ModularShip.Load(designs + "Science Vessel.ship", Level.races[others[0]].name), others[0]);
                Ship colonist = new Ship(ModularShip.Load(designs + "Colony Ship.ship", Level.races[others[1]].name), others[1]);

                // Two unarmed ships of races other than the player's meet; the end-turn thread resolves such fights.
                var fight = System.Threading.Tasks.Task.Run(() => Shared.AutoResolveFleetCombat(new List<Ship> { colonist }, new List<Ship> { scout }, null, 0));
                Assert.True(fight.Wait(System.TimeSpan.FromSeconds(30)), "The battle never ended");
                // Neither ship has a weapon, so both must still be Alive when the battle ends.
                Assert.Equal(Ship.ShipState.Alive, scout.state);
                Assert.Equal(Ship.ShipState.Alive, colonist.state);
            });
        }
    }
}
