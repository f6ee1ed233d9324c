/*
 * Tests that drive scripted content through the real game loop: the tutorial popups, a mission's
 * stages and medal, a conversation, a challenge map's start, and the victory check. Until runs up
 * to 400 frames inside one game.Run call until its condition holds, and Top returns the last
 * screen in the screen manager's list. Two tests start content by setting private MainMenuScreen
 * fields through reflection and then calling the menu's fade-to-black handler directly. Tests that
 * change static state, such as the mission progress file or the victory condition, set or reset it
 * themselves.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Predestination;
using Xunit;

namespace Game.Tests
{
    [Collection("Game")]
    public class StoryTests
    {
        readonly GameFixture game;
        public StoryTests(GameFixture game) { this.game = game; }

        /// <summary>Runs frames of the game loop until the condition holds (or a frame limit).</summary>
        void Until(Func<bool> condition) =>
            Assert.True(game.Run(() => { for (int i = 0; i < 400 && !condition(); i++) Program.game.RunOneFrame(); return condition(); }));

        /// <summary>
        /// Last throws if the screen list is empty.
        /// </summary>
        static GameScreen Top() => Program.game.screenManager.GetScreens().Last();

        [Fact]
        public void TutorialPopupsAdvanceOnTheirTriggersIntoTheNextFileAndQuitToTheMenu()
        {
            game.Run(() =>
            {
                // startingTutorial is a private instance field, so it is set through reflection
                // before the handler runs.
                typeof(MainMenuScreen).GetField("startingTutorial", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(MainMenuScreen.instance, true);
                MainMenuScreen.instance.FadeBlackCommandHandler("", "");
                Assert.Equal(new[] { "Renegades", "Sauros", "Revenants" }, Level.races.Select(r => r.name));
                Assert.Equal(3, TutorialPopup.tutorials.Count);
            });
            // The same list object is kept, and the later asserts see it grow to four entries and
            // then empty, so it changes in place.
            var popups = TutorialPopup.tutorials;
            Until(() => popups[0].open);
            game.Run(() => popups[0].Close(Top()));
            Until(() => popups[1].open);
            game.Run(() => popups[1].Close(Top()));
            // Waits until the second popup reports blocked before checking that the third has not
            // opened.
            Until(() => popups[1].blocked);
            // The next popup waits for its trigger, tutorial.openedStar.
            Assert.False(popups[2].open);
            // Opening the home system in the system window gives the third popup its trigger.
            game.Run(() => GalaxyScreen.instance.systemWindow.SetStar(Level.races[Level.myRace].homeSystem));
            Until(() => popups[2].open);
            game.Run(() => popups[2].Close(Top()));
            // Closing the third popup has added a fourth to the list.
            Assert.Equal(4, popups.Count);
            Until(() => popups[3].open);
            game.Run(() => popups[3].Close(Top()));
            // Closing the last popup empties the list, marks the tutorial completed and leaves
            // only the main menu.
            Assert.Empty(popups);
            Assert.True(GameOptions.gameplayCompletedTutorial);
            Assert.Equal(new GameScreen[] { MainMenuScreen.instance }, Program.game.screenManager.GetScreens());
        }

        [Fact]
        public void AMissionStageCompletesOnItsTechAndItsVictoryScoresTheMedalThatUnlocksTheNextMission()
        {
            // The file name is appended straight onto the save directory string.
            string progress = GameOptions.GetSaveDirectory() + "missionProgress.dat";
            game.Run(() =>
            {
                // An empty progress file is loaded so that "Shields Up" starts locked.
                File.WriteAllText(progress, "");
                SingleplayerMission.LoadMissionCompletion();
                Assert.True(SingleplayerMission.missions.Single(m => m.name == "Shields Up").locked);
                SingleplayerMission.missions.Single(m => m.name == "First Steps").ActivateMissionFromMainMenu();
            });
            // The mission opens on a victory screen, which is closed before the stage is
            // triggered.
            Until(() => Top() is VictoryScreen);
            game.Run(() =>
            {
                VictoryScreen.instance.Close();
                SingleplayerMission mission = Level.singleplayerMission;
                Assert.Equal("Renegades", Level.races[Level.myRace].name);
                // The briefing's "trigger mission stage" line starts the stage.
                mission.TriggerActiveStage("Build a Fleet");
                mission.Evaluate(true);
                // The stage stays untriggered while its objective's tech is still missing.
                Assert.False(mission.stages[0].triggered);
                Level.races[Level.myRace].CompleteResearch("Laser Beam");
                mission.Evaluate();
                Assert.True(mission.stages[0].objectives[0].completed);
                Assert.True(mission.stages[0].triggered);
                // Finishing the stage does not yet write the medal.
                Assert.DoesNotContain("First Steps Bronze", File.ReadAllLines(progress));
            });
            // The closing victory screen must be closed before the score screen appears and the
            // medal is written.
            Until(() => Top() == VictoryScreen.instance);
            game.Run(() => VictoryScreen.instance.Close());
            Until(() => Top() is ScoreScreen);
            game.Run(() =>
            {
                Assert.Contains("First Steps Bronze", File.ReadAllLines(progress));
                Assert.False(SingleplayerMission.missions.Single(m => m.name == "Shields Up").locked);
                // The score screen is removed before the test ends.
                Program.game.screenManager.RemoveScreen(ScoreScreen.instance);
            });
        }

        [Fact]
        public void AConversationWhoseFirstSlideOffersRepliesWaitsForOne()
        {
            ConversationScreen talk = null;
            game.Run(() =>
            {
                // The directory string ends with "/" because the file name is appended to it.
                string dir = Path.Combine(GameOptions.GetSaveDirectory(), "Conversations") + "/";
                Directory.CreateDirectory(dir);
                // One slide with a "new response" line gives the conversation a reply to wait on.
                File.WriteAllText(dir + "Offer.txt", "image = [%race%]\neffect = [race]\ntext = Join us?\nnew response = Yes\n");
                // The mission is loaded only for its voice and image paths.
                SingleplayerMission mission = SingleplayerMission.LoadMission(SingleplayerMission.missions.Single(m => m.name == "First Steps").directory);
                GalaxyTests.Create("31337", Galaxy.GalaxySize.Tiny);
                talk = new ConversationScreen(Level.myRace, dir, "Offer.txt", mission.voicePath + "Conversations/", mission.imagePath, mission);
                Program.game.screenManager.AddScreen(talk, null);
            });
            // The screen is removed once it pauses waiting for a reply.
            Until(() => talk.pausedWaitingForResponses);
            game.Run(() => Program.game.screenManager.RemoveScreen(talk));
        }

        [Fact]
        public void AChallengeMapPlaysItsStartSequenceOnceThenOpensOnItsFirstStage()
        {
            game.Run(() =>
            {
                // Static is included because loadingChallenge is set with a null target, which
                // only works for a static field.
                var flags = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
                typeof(MainMenuScreen).GetField("startingChallenge", flags).SetValue(MainMenuScreen.instance, true);
                typeof(MainMenuScreen).GetField("loadingChallenge", flags).SetValue(null, 0);
                MainMenuScreen.instance.FadeBlackCommandHandler("", "");
                VictoryScreen start = VictoryScreen.instance;
                // Adding the start screen fades the menu to black, which runs its handler again.
                MainMenuScreen.instance.FadeBlackCommandHandler("", "");
                // The second handler call must leave the first start screen in place rather than
                // make a new one.
                Assert.Same(start, VictoryScreen.instance);
            });
            Until(() => Top() is VictoryScreen);
            game.Run(() =>
            {
                VictoryScreen.instance.Close();
                // After the start screen closes, the challenge mission is loaded with its first
                // stage active.
                Assert.Equal("Race for Space", Level.singleplayerMission.name);
                Assert.True(Level.singleplayerMission.stages[0].active);
            });
        }

        [Fact]
        public void TestForVictoryFindsDominationThenDefeatAndTheVictoryScreenReadsItsText()
        {
            game.Run(() =>
            {
                GalaxyTests.Create("31337", Galaxy.GalaxySize.Tiny);
                var planets = Level.galaxy.stars.SelectMany(s => s.planets).Where(p => p != null && p.exists && p.owner >= 0).ToList();
                // Clearing every other race's planets leaves only the player's, which
                // TestForVictory reports as galactic domination.
                foreach (Planet p in planets.Where(p => p.owner != Level.myRace)) p.owner = -1;
                Shared.TestForVictory();
                Assert.Equal(VictoryScreen.VictoryCondition.GalacticDomination, Shared.victoryConditionMet);

                // With the player's planets cleared too, the result becomes Lose.
                foreach (Planet p in planets) p.owner = -1;
                Shared.TestForVictory();
                Assert.Equal(VictoryScreen.VictoryCondition.Lose, Shared.victoryConditionMet);
                Assert.NotEmpty(new VictoryScreen(Shared.victoryConditionMet, Level.myRace).slideshowText);
                // victoryConditionMet is static, so it is reset here to keep the result from
                // reaching other tests that share the game.
                Shared.victoryConditionMet = VictoryScreen.VictoryCondition.None;
            });
        }
    }
}
