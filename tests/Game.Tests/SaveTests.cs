/*
 * Saves a seeded galaxy at turn 3 to slot 7, replaces the live state by generating from another
 * seed, then loads the slot and checks that the seed, turn, stars and player race come back.
 * Deleting the slot must remove its directory.
 */
using System.IO;
using System.Linq;
using Predestination;
using Xunit;

namespace Game.Tests
{
    [Collection("Game")]
    public class SaveTests
    {
        readonly GameFixture game;
        public SaveTests(GameFixture game) { this.game = game; }

        [Fact]
        public void SaveLoadAndDeleteASlot()
        {
            game.Run(() =>
            {
                GalaxyTests.Create("4242", Galaxy.GalaxySize.Tiny);
                Level.turn = 3;
                var stars = Level.galaxy.stars.Select(s => s.name + s.planets.Count).ToList();
                Level.Save(7, "Test Save");
                // The slot path is a plain concatenation, so GetSaveDirectory must end with a
                // separator.
                string slot = GameOptions.GetSaveDirectory() + "Save7";
                Assert.True(File.Exists(Path.Combine(slot, "SaveFile.sav")));

                // Seed "999" overwrites Level state, so the checks below pass only if Load
                // restores it.
                GalaxyTests.Create("999", Galaxy.GalaxySize.Tiny);
                Level.Load(7);
                Assert.Equal("4242", Level.seed);
                Assert.Equal(3, Level.turn);
                Assert.Equal(stars, Level.galaxy.stars.Select(s => s.name + s.planets.Count).ToList());
                Assert.Equal("Sauros", Level.races[0].name);

                MainUI.DeleteSaveGame(7);
                Assert.False(Directory.Exists(slot));
            });
        }
    }
}
