/*
 * Checks the state that the fixture's startup leaves behind: the main menu screen is active, the
 * Kazzir and Sauros race images are loaded, and the galaxy and fleet combat screens exist. It also
 * checks that loading the text .x model "coin" yields meshes with a non-zero bounding sphere and
 * BasicEffect effects. After Unload of that one asset, Load must build a new Model.
 */
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Predestination;
using Xunit;

namespace Game.Tests
{
    [Collection("Game")]
    public class StartTests
    {
        readonly GameFixture game;
        public StartTests(GameFixture game) { this.game = game; }

        [Fact]
        public void StartReachesTheMainMenuWithEveryRaceLoaded()
        {
            game.Run(() =>
            {
                Assert.Contains(MainMenuScreen.instance, Program.game.screenManager.GetScreens());
                Assert.Contains("Kazzir", Race.raceImages.Keys);
                Assert.Contains("Sauros", Race.raceImages.Keys);
                Assert.NotNull(Game1.galaxyScreen);
                Assert.NotNull(Game1.fleetcombatScreen);
            });
        }

        [Fact]
        public void ContentTrackerLoadsATextXModelIntoMeshesWithBounds()
        {
            game.Run(() =>
            {
                Model model = Shared.Content.Load<Model>("Models\\coin");
                Assert.NotEmpty(model.Meshes);
                Assert.True(model.Meshes[0].BoundingSphere.Radius > 0);
                Assert.All(model.Meshes[0].Effects, e => Assert.IsType<BasicEffect>(e));
                Shared.Content.Unload(model);
                // A Load returning the same reference here would mean Unload left the model
                // cached.
                Assert.NotSame(model, Shared.Content.Load<Model>("Models\\coin"));
            });
        }
    }
}
