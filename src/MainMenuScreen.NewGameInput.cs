/*
 * Drives the main menu's two-step new-game flow: a galaxy settings window, then a race selection
 * window. HandleInputNewGame passes mouse input to both windows and cross-fades the galaxy track
 * against the selected race's track using the race window's transition value. It relabels and acts
 * on the Back and Next buttons, and rebuilds the galaxy when the galaxy window reports a settings
 * change. UpdateCameraPosition picks a zoom from galaxy size and orbits the shared galaxy camera.
 * InitialiseCameras creates the four shared cameras and must run once Shared.Device has a
 * viewport.
 */
using System;
using System.IO.Compression;
using System.Linq;
using System.Management;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
namespace Predestination
{
    public partial class MainMenuScreen : GameScreen
    {
        /// <summary>
        /// Reads the per-frame mouse state and returns nothing; galcode keeps the galaxy window's
        /// result until the end, where a value of 1 triggers UpdateGalaxy.
        /// </summary>
        public void HandleInputNewGame(ref GameTime gameTime, ref int x, ref int y, ref int xdif, ref int ydif, ref int scrolldif, ref bool click, ref bool clickRelease, ref bool rightClick, ref bool rightClickRelease, ref bool leftmousedown, ref bool rightmousedown, ref bool doubleClick)
        {
            // Call HandleInput on galaxy window.
            int galcode = galaxyWindow.HandleInput(click, clickRelease, rightClick, rightmousedown, leftmousedown, x, y, xdif, ydif);
            // Call HandleInput on race window, if active.
            if (raceSelectWindow.activated)
            {
                int oldsel = selectedRace;
                // The returned index is used directly into races and alphas below, so it must stay
                // within the race list.
                selectedRace = raceSelectWindow.HandleInput(click, clickRelease, rightClick, rightmousedown, leftmousedown, x, y, xdif, ydif, scrolldif);
                // If the selected race has changed, update tooltips.
                if (selectedRace != oldsel)
                {
                    UpdateTooltips();
                }

                // The race track's volume is the window's transition scaled by that race's alpha,
                // e.g. transition 0.5 and alpha 0.8 give 0.4.
                Music.SetVolume(raceSelectWindow.races[selectedRace].name, raceSelectWindow.transition * alphas[selectedRace], true, 1f);
            }

            // The galaxy track mirrors the race window's transition, so transition 0.25 leaves the
            // galaxy track at 0.75 volume.
            if (raceSelectWindow.closing || !raceSelectWindow.activated)
                Music.SetVolume("Galaxy", 1 - raceSelectWindow.transition, true, 1f);

            for (int i = 0; i < raceSelectWindow.races.Count; i++)
            {
                // Any race track whose alpha has reached zero or below is reset.
                if (alphas[i] <= 0)
                    Music.Reset(raceSelectWindow.races[i].name);
            }

            // Update back and next buttons.
            if (galaxyWindow.activated)
            {
                backButton.text = "Back";
                nextButton.text = "Next";
            }

            // If both windows report activated at once, these labels win because this block runs
            // second.
            if (raceSelectWindow.activated)
            {
                backButton.text = "Back";
                nextButton.text = "Start Game";
            }

            // Nothing in this method grays Next out; it is only re-enabled here.
            if (galaxyWindow.activated)
                nextButton.grayedOut = false;

            if (nextButton.bounds.Contains(x, y) & click & !nextButton.grayedOut)
            {
                // Do nothing while the galaxy window is still animating.
                if (!galaxyWindow.animating)
                {
                    // Next advances from galaxy settings to race selection; from race selection it
                    // returns to the galaxy window and starts the game.
                    if (galaxyWindow.activated)
                    {
                        galaxyWindow.Close();
                        raceSelectWindow.Open();
                    }
                    else if (raceSelectWindow.activated)
                    {
                        raceSelectWindow.Close();
                        galaxyWindow.Open();

                        // Flag the new game to start and fade to black while the map is generated.
                        startingGame = true;
                        startingTutorial = false;
                        startingChallenge = false;
                        startingStory = false;
                        // The fade carries a message shown while the map is generated.
                        FadeToBlack("", "", "Generating Map ...");
                    }
                }
            }

            if (backButton.bounds.Contains(x, y) & click)
            {
                // Clearing the message first means a fade started below shows no leftover text.
                FadeMessage = "";

                if (raceSelectWindow.activated)
                {
                    // Back from race selection only steps back to the galaxy settings window.
                    galaxyWindow.Open();
                    raceSelectWindow.Close();
                }
                else if (galaxyWindow.activated)
                {
                    // Back from galaxy settings leaves the new-game flow: every starting flag is
                    // cleared, music drops to half volume, and the fade runs with no message
                    // before exitingNewGame is acted on.
                    mainmusicvol = 0.5f;
                    startingGame = false;
                    startingNewGame = false;
                    startingTutorial = false;
                    startingChallenge = false;
                    startingStory = false;
                    FadeToBlack("", "", "");
                    loadingLevel = -1;
                    exitingNewGame = true;
                }
            }

            ///////////////////////////////////////////
            // UPDATE GALAXY IF GALAXY SETTINGS HAVE CHANGED
            if (galcode == 1)
            {
                // This runs after the buttons, so a settings change on the same frame as Back or
                // Next still rebuilds the galaxy.
                UpdateGalaxy(galaxyWindow.galaxySize, galaxyWindow.galaxyAge, galaxyWindow.galaxyType,
                    galaxyWindow.numRaces + 1, galaxyWindow.gasColour, galaxyWindow.galaxy2DMap);
            }
        }
                        
        /// <summary>
        /// Does nothing unless both the galaxy screen and galaxy exist; a size not matched below
        /// leaves zoomLevel unchanged.
        /// </summary>
        public void UpdateCameraPosition()
        {
            if (Game1.galaxyScreen != null && galaxy != null)
            {
                if (galaxy.gsize == Galaxy.GalaxySize.Colossal)
                    Game1.galaxyScreen.zoomLevel = 2f;

                if (galaxy.gsize == Galaxy.GalaxySize.Huge)
                    Game1.galaxyScreen.zoomLevel = 2.25f;

                if (galaxy.gsize == Galaxy.GalaxySize.Large)
                    Game1.galaxyScreen.zoomLevel = 3f;

                if (galaxy.gsize == Galaxy.GalaxySize.Medium)
                    Game1.galaxyScreen.zoomLevel = 3.5f;

                if (galaxy.gsize == Galaxy.GalaxySize.Small)
                    Game1.galaxyScreen.zoomLevel = 4f;

                if (galaxy.gsize == Galaxy.GalaxySize.Tiny)
                    Game1.galaxyScreen.zoomLevel = 5.5f;

                Game1.galaxyScreen.mapPosition = Vector3.Zero;

                // Yaw grows by 0.02 per unit of deltaTime on each call, giving a steady orbit,
                // while pitch is held at about 45 degrees down.
                Shared.cameraGalaxy.leftrightRot += 0.02f * Shared.deltaTime;
                Shared.cameraGalaxy.updownRot = -0.785f;
                Shared.cameraGalaxy.cameraPosition = Game1.galaxyScreen.mapPosition;
                Shared.cameraGalaxy.Update(true);
                // The camera is pulled back along its forward vector by the maximum jump distance
                // times the zoom, so a Tiny galaxy (5.5) sits farther out than a Colossal one (2).
                Shared.cameraGalaxy.cameraPosition -= Shared.cameraGalaxy.cameraMatrix.Forward * new Vector3(GameOptions.PRIVATEmaxStarSystemJumpDistance * Game1.galaxyScreen.zoomLevel);

                // The yaw and pitch are offset only for this Update and then restored, so the
                // update uses the offset view while the stored angles keep the orbit continuous
                // for the next call.
                float theta = .5f;
                Shared.cameraGalaxy.leftrightRot -= theta;
                Shared.cameraGalaxy.updownRot -= .14f;
                Shared.cameraGalaxy.Update(true);
                Shared.cameraGalaxy.leftrightRot += theta;
                Shared.cameraGalaxy.updownRot += .14f;
            }
        }

        /// <summary>
        /// All four cameras copy the device viewport, use a 60 field and start pitched about 90
        /// degrees down.
        /// </summary>
        private static void InitialiseCameras()
        {
            Shared.cameraFleet = new Camera();
            Shared.cameraFleet.Viewport = Shared.Device.Viewport;
            // The fleet camera alone has a near plane of 0.01 and a far plane of 1.5 million; the
            // others use 1 and 15 million.
            Shared.cameraFleet.Viewport.MinDepth = 0.01f;
            Shared.cameraFleet.Viewport.MaxDepth = 1500000f;
            Shared.cameraFleet.field = 60.0f;
            Shared.cameraFleet.cameraPosition = new Vector3(0, 0, 0);
            Shared.cameraFleet.updownRot = -1.57f;
            Shared.cameraFleet.leftrightRot = -0f;
            Shared.cameraFleet.Update(false);

            Shared.cameraPlanet = new Camera();
            Shared.cameraPlanet.Viewport = Shared.Device.Viewport;
            Shared.cameraPlanet.Viewport.MinDepth = 1f;
            Shared.cameraPlanet.Viewport.MaxDepth = 15000000f;
            Shared.cameraPlanet.field = 60.0f;
            // The planet camera is the only one that starts away from the origin.
            Shared.cameraPlanet.cameraPosition = new Vector3(2422176, 24900, 2620832);
            Shared.cameraPlanet.updownRot = -1.57f;
            Shared.cameraPlanet.leftrightRot = -0f;
            Shared.cameraPlanet.Update(false);

            Shared.cameraGalaxy = new Camera();
            Shared.cameraGalaxy.Viewport = Shared.Device.Viewport;
            Shared.cameraGalaxy.Viewport.MinDepth = 1f;
            Shared.cameraGalaxy.Viewport.MaxDepth = 15000000f;
            Shared.cameraGalaxy.field = 60.0f;
            Shared.cameraGalaxy.cameraPosition = new Vector3(0, 0, 0);
            Shared.cameraGalaxy.updownRot = -1.57f;
            Shared.cameraGalaxy.leftrightRot = -0f;
            Shared.cameraGalaxy.Update(false);

            Shared.cameraShipyard = new Camera();
            Shared.cameraShipyard.Viewport = Shared.Device.Viewport;
            Shared.cameraShipyard.Viewport.MinDepth = 1f;
            Shared.cameraShipyard.Viewport.MaxDepth = 15000000f;
            Shared.cameraShipyard.field = 60.0f;
            Shared.cameraShipyard.cameraPosition = new Vector3(0, 0, 0);
            Shared.cameraShipyard.updownRot = -1.57f;
            Shared.cameraShipyard.leftrightRot = -0f;
            Shared.cameraShipyard.Update(false);
        }
    }
}
