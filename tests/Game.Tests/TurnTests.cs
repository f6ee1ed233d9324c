/*
 * Drives end-of-turn processing on the game thread. Start builds a tiny galaxy and chooses the
 * player's research project by name. EndTurn follows the End Turn button's order: it clears
 * popups, starts the turn thread, joins it, then runs the cleanup here. The tests check income,
 * homeworld growth, research completion, the effect of rifts opening, and that drone damage does
 * not compound across updates.
 */
using System.Linq;
using Predestination;
using Xunit;

namespace Game.Tests
{
    [Collection("Game")]
    public class TurnTests
    {
        readonly GameFixture game;
        public TurnTests(GameFixture game) { this.game = game; }

        /// <summary>A tiny galaxy with a research project chosen.</summary>
        internal static Race Start(string techName, string seed = "2468")
        {
            GalaxyTests.Create(seed, Galaxy.GalaxySize.Tiny);
            Race me = Level.races[Level.myRace];
            // Searches every technology of every block, era and field. Null slots are skipped, and
            // First throws when no technology has the given name.
            me.currentResearchProject = me.researchFields.SelectMany(f => f.eras).SelectMany(e => e.blocks)
                .SelectMany(b => b.technologies).First(t => t != null && t.name == techName);
            return me;
        }

        /// <summary>Ends a turn as the End Turn button does, once the queued popups are closed (they hold it back):
        /// the turn thread, then the cleanup on this thread.</summary>
        internal static void EndTurn()
        {
            MainUI.popupQueue.Clear();
            Shared.EndTurnThread();
            // EndTurnThread must have set endingTurn before the Join, showing the turn really
            // started.
            Assert.True(Shared.endingTurn);
            // Joining blocks this thread until the turn thread finishes, so the cleanup sees a
            // completed turn.
            Shared.endTurnThread.Join();
            Shared.EndTurnThreadCleanupAndUI();
        }

        [Fact]
        public void EndTurnGrowsTheHomeworldAndPaysItsIncome()
        {
            game.Run(() =>
            {
                Race me = Start("Laser Beam");
                Planet home = Level.galaxy.stars[me.homeSystem].planets[me.homePlanet];
                // Half of storage leaves room for the growth checked below.
                home.populationStored = home.populationStorage / 2;
                int turn = Level.turn, money = me.spaceMoney, population = home.populationStored;

                EndTurn();

                Assert.Equal(turn + 1, Level.turn);
                Assert.True(me.spaceMoneyPerTurn > 0);
                // Money must rise by exactly the per-turn income worked out during the turn.
                Assert.Equal(money + me.spaceMoneyPerTurn, me.spaceMoney);
                Assert.True(home.foodProduced > home.foodUsed);
                Assert.True(home.populationStored > population);
                // This holds only because the newly chosen project starts with no points, so one
                // turn adds exactly one turn's research.
                Assert.Equal(me.calculatedResearchPerTurn, me.currentResearchProject.researchPoints);

                // Refreshing one race's stats, as closing a diplomacy screen does, leaves the others' income alone.
                var others = Level.races.Where(r => r != me).Select(r => r.spaceMoneyPerTurn).ToList();
                // Only the player's stats are refreshed, and the other races' incomes are compared
                // before and after.
                Level.UpdateStats(Level.myRace);
                Assert.Equal(others, Level.races.Where(r => r != me).Select(r => r.spaceMoneyPerTurn));
            });
        }

        [Fact]
        public void FinishedResearchIsLearntAndLeavesNoProject()
        {
            game.Run(() =>
            {
                Race me = Start("Laser Beam");
                Technology laser = me.currentResearchProject;
                // Being one point short of the cost means any positive research finishes the
                // project this turn.
                laser.researchPoints = laser.researchPointCost - 1;
                // Finishing research must add at least one taskbar button.
                int icons = MainUI.taskBar.buttons.Count;

                EndTurn();

                Assert.Null(me.currentResearchProject);
                Assert.Contains(laser, me.technology);
                Assert.True(laser.locked);
                Assert.True(MainUI.taskBar.buttons.Count > icons);
            });
        }

        [Fact]
        public void RiftsOpeningAtEndTurnRunTheirEvents()
        {
            game.Run(() =>
            {
                Race me = Start("Laser Beam");
                Technology laser = me.currentResearchProject;
                laser.researchPoints = laser.researchPointCost / 2;
                foreach (TemporalRift.RiftType type in new[] { TemporalRift.RiftType.ResearchVirus, TemporalRift.RiftType.Salvage })
                    GalaxyScreen.instance.AddTemporalRift(me.homeSystem, me.homePlanet, type, false).numberofTurnsUntilOpen = 1;
                int before = laser.researchPoints;

                // A virus wipes half the project's progress, as its popup says; a salvage field
                // opens even when no other race can build a ship for it.
                EndTurn();

                // The turn's research is added before the virus halves the progress with integer
                // division. For example, 101 points gives 101 - 50 = 51, so the kept half rounds
                // up.
                int points = before + me.calculatedResearchPerTurn;
                Assert.Equal(points - points / 2, laser.researchPoints);
            });
        }

        [Fact]
        public void TheRacesDroneDamageIsRecomputedFromItsTraitEachUpdate()
        {
            game.Run(() =>
            {
                Race me = Start("Laser Beam");
                me.droneWeaponDamage = 1.2f;
                me.Update();
                me.Update();
                // Two updates still give 1.2 to three decimals, so the total is rebuilt from
                // droneWeaponDamage on each update and is not multiplied again.
                Assert.Equal(1.2f, me.droneWeaponDamageTotal, 3);
            });
        }
    }
}
