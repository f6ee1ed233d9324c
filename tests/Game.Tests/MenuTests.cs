/*
 * Options persistence and a few UI widgets are checked: values written to Predestination.ini and
 * read back by GameOptions.Initialize even past bad lines, the menu dropdown keeping a slider
 * option set after it was built, the tax window closing the ship info window, and scrollbar arrows
 * sitting on the side their type names. The options tests save the original values first and
 * restore and re-save them in finally, because GameOptions statics and the settings file are
 * shared by later tests and later runs.
 */
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Predestination;
using Xunit;

namespace Game.Tests
{
    [Collection("Game")]
    public class MenuTests
    {
        readonly GameFixture game;
        public MenuTests(GameFixture game) { this.game = game; }

        [Fact]
        public void OptionsWrittenToTheSettingsFileAreReadBackAtTheNextStart()
        {
            game.Run(() =>
            {
                // Originals kept so finally can restore both memory and the settings file whether
                // or not the asserts pass.
                bool autoEndTurn = GameOptions.gameplayAutoEndTurn;
                float music = GameOptions.musicVolume;
                Color colour = GameOptions.uiColour;
                try
                {
                    GameOptions.gameplayAutoEndTurn = !autoEndTurn;
                    GameOptions.musicVolume = 0.35f;
                    GameOptions.uiColour = new Color(10, 20, 30, 40);
                    GameOptions.SaveSettingsToFile();
                    string ini = File.ReadAllText(Path.Combine(GameOptions.GetAppDataDirectory(), "Predestination.ini"));
                    // Each option is written as "name = value" ending in CRLF, and 0.35 appears
                    // without trailing zeros.
                    Assert.Contains("musicVolume = 0.35\r\n", ini);
                    // Hand-edited lines, an integer out of range and a known name with no value,
                    // are skipped and the lines after them still read.
                    File.WriteAllText(Path.Combine(GameOptions.GetAppDataDirectory(), "Predestination.ini"), "screenWidth = 99999999999\r\nuiColour\r\n" + ini);

                    // Memory is moved away from what the file holds, for example music at 1
                    // against 0.35 on file, so only the reload can bring the saved values back.
                    GameOptions.gameplayAutoEndTurn = autoEndTurn;
                    GameOptions.musicVolume = 1f;
                    GameOptions.uiColour = Color.White;
                    GameOptions.Initialize();
                    Assert.Equal(!autoEndTurn, GameOptions.gameplayAutoEndTurn);
                    Assert.Equal(0.35f, GameOptions.musicVolume);
                    Assert.Equal(new Color(10, 20, 30, 40), GameOptions.uiColour);
                }
                finally
                {
                    // Restores the originals and saves again, so the ini holds the user's values
                    // rather than the test's.
                    GameOptions.gameplayAutoEndTurn = autoEndTurn;
                    GameOptions.musicVolume = music;
                    GameOptions.uiColour = colour;
                    GameOptions.SaveSettingsToFile();
                }
            });
        }

        [Fact]
        public void OpeningTheMenuKeepsASliderOptionChangedSinceItWasBuilt()
        {
            game.Run(() =>
            {
                float size = GameOptions.galaxyScreenStarNameSizeFactor;
                MenuDropdown menu = MainUI.menuMenu;
                try
                {
                    // As the main menu's own Options panel sets it after MainUI was built.
                    GameOptions.galaxyScreenStarNameSizeFactor = size == 1f ? 0.5f : 1f;
                    // The value set after the menu was built; opening the menu must keep it.
                    float changed = GameOptions.galaxyScreenStarNameSizeFactor;
                    // A press at the centre of the menu button, passed straight to the dropdown's
                    // HandleInput.
                    menu.HandleInput(menu.button.bounds.Center.X, menu.button.bounds.Center.Y, true, 0, false, true);
                    Assert.True(menu.openingMenu);
                    Assert.Equal(changed, GameOptions.galaxyScreenStarNameSizeFactor);
                }
                finally
                {
                    // Closes the menu by its flag and puts the factor back before saving.
                    menu.openingMenu = false;
                    GameOptions.galaxyScreenStarNameSizeFactor = size;
                    GameOptions.SaveSettingsToFile();
                }
            });
        }

        [Fact]
        public void OpeningTheTaxWindowClosesAnOpenShipInfoWindow()
        {
            game.Run(() =>
            {
                GalaxyTests.Create("1357", Galaxy.GalaxySize.Tiny);
                ShipDetailInfoWindow info = Game1.galaxyScreen.shipInfoWindow;
                // Activating the background marks the ship info window as open without going
                // through its own open call.
                info.background.activated = true;
                try
                {
                    MainUI.taxWindow.Open();
                    // Opening the tax window must set the info window to closing.
                    Assert.True(info.isClosing);
                }
                finally
                {
                    // Closes the tax window and shuts the info window at once so neither stays
                    // open for the next test.
                    MainUI.taxWindow.Close();
                    info.CloseInstantly();
                }
            });
        }

        /// <summary>
        /// Reads the scrollbar's non-public scrollup element by reflection and returns its bounds.
        /// </summary>
        static Rectangle ScrollUp(Scrollbar bar) =>
            ((ColouredUIElement)typeof(Scrollbar).GetField("scrollup", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(bar)).bounds;

        [Fact]
        public void AScrollbarsArrowsSitOnTheSideItsTypeNamesAndMoveWhenTheTypeChanges()
        {
            game.Run(() =>
            {
                // The mask spans x 100 to 500, so its centre X is 300, the line the arrow
                // positions are compared with.
                ColouredUIElement mask = new ColouredUIElement("FleetCombat\\scrollbar", 100, 100, 400, 300);
                Scrollbar bar = new Scrollbar(mask, 0, Scrollbar.ScrollbarType.LeftWithTopAndBottomAngle);
                // Lays the bar out for a list height of 1000.
                bar.RebuildScrollbarHeight(1000);
                // The left-hand type puts the up arrow left of the mask's centre.
                Assert.True(ScrollUp(bar).X < mask.bounds.Center.X);
                // A new type at the same list height rebuilds the layout.
                bar.BuildScrollbar(true, Scrollbar.ScrollbarType.RightWithAngle);
                // Rebuilding with the right-hand type at the same height moves the arrow right of
                // centre.
                Assert.True(ScrollUp(bar).X > mask.bounds.Center.X);
            });
        }
    }
}
