using System.Linq;
using Predestination;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
    [Collection("Game")]
    public class StoryTests
    {
        readonly GameFixture game;
        readonly ITestOutputHelper output;
        public StoryTests(GameFixture game, ITestOutputHelper output) { this.game = game; this.output = output; }

        [Fact]
        public void Probe()
        {
            game.Run(() =>
            {
                output.WriteLine("myRace=" + Level.myRace + " races=" + string.Join(",", Level.races.Select(r => "'" + r.name + "'")));
                output.WriteLine("missions=" + string.Join(",", SingleplayerMission.missions.Select(m => m.name + ":" + m.locked + ":" + m.directory)));
            });
        }
    }
}
