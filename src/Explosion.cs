/*
 * Runs the short-lived blasts shown on the fleet and planet screens, each wrapping a Nebula that
 * covers a set of board squares. Explosions live in the static explosions list. Reset must create
 * that list before any constructor runs, because SetExplosionType reads its count. Each frame,
 * ProcessExplosions starts explosions whose start frame has arrived, plays their sound and shakes
 * the camera at most once per frame. For started ones it drives the nebula's gas and dust alpha
 * and the shake strength from elapsed time, and drops finished ones. Draw renders only started
 * explosions.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Predestination
{
    public class Explosion
    {
        public Vector3 position;
        public Nebula.NebulaType type;
        public Nebula nebula;
        public List<int> squares;
        /// <summary>
        /// One animation unit in animTime ticks. Elapsed time is divided by it, so 1.0 means one
        /// full unit.
        /// </summary>
        public int animFrames;
        public int startFrame;
        /// <summary>
        /// Values 1 to 4 lengthen the animation by half a unit per step and use a slower dust fade;
        /// any other value keeps a length of 1.
        /// </summary>
        public int lingerDust;
        public bool started;
        public float screenShakeFactorPos;
        public float screenShakeFactorRot;
        public float baseScreenShakeFactor;
        public string soundEffect;
        public bool destroyPlanet;
        public Planet.EnvironmentType destroyPlanetEnv;

        public static List<Explosion> explosions;

        public static void Reset()
        {
            explosions = new List<Predestination.Explosion>();
        }

        public Explosion(Nebula.NebulaType explosionType, int square, int size = 0, bool planetScreen = false)
        {

            SetExplosionType(explosionType);

            nebula = new Nebula(explosionType, square, size, planetScreen);
            squares = nebula.squaresCovered;

            Shared.SortAndRemoveDuplicates(squares);

        }

        Nebula.NebulaType temporalRift;
        List<int> squaresCovered;

        public Explosion(Nebula.NebulaType explosionType, List<int> squaresCovered, bool planetscreen, bool destroyPlanet = false, Planet.EnvironmentType destroyPlanetEnv = Planet.EnvironmentType.INVALID)
        {


            SetExplosionType(explosionType);

            nebula = new Nebula(explosionType, squaresCovered, planetscreen);
            this.squares = nebula.squaresCovered;



            this.destroyPlanet = destroyPlanet;
            this.destroyPlanetEnv = destroyPlanetEnv;

            Shared.SortAndRemoveDuplicates(this.squares);
        }

        void SetExplosionType(Nebula.NebulaType explosionType)
        {
            this.type = explosionType;
            this.startFrame = Shared.animTime;

            // When more than one explosion already exists, the start is pushed back 0 to 9 frames
            // so simultaneous blasts are staggered.
            if (explosions.Count > 1)
            {
                this.startFrame += Shared.random.Next(0, 10);
            }


        }





        public static void ProcessExplosions(bool planetScreen = false)
        {
            Camera camera = Shared.cameraFleet;
            if (planetScreen)
            {
                camera = Shared.cameraPlanet;
            }

            // The planet screen uses its own options and half, rather than a quarter, of the
            // multiplier.
            float screenShakePos = GameOptions.fleetCombatScreenShakePosMult * 0.25f;
            float screenShakeRot = GameOptions.fleetCombatScreenShakeRotMult * 0.25f;

            if (planetScreen)
            {
                screenShakePos = GameOptions.fleetCombatScreenShakePosMultPlanet * 0.5f;
                screenShakeRot = GameOptions.fleetCombatScreenShakeRotMultPlanet * 0.5f;
            }


            bool shakenThisFrame = false;

            if (explosions == null)
            {
                explosions = new List<Predestination.Explosion>();
            }

            for (int i = 0; i < Explosion.explosions.Count; i++)
            {

                if (!explosions[i].started)
                {
                    // A negative value means the staggered start frame has not arrived yet.
                    float framesElapsed = (Shared.animTime - explosions[i].startFrame) / (float)explosions[i].animFrames;

                    if (framesElapsed >= 0)
                    {
                        if ((explosions[i].soundEffect != null) && (explosions[i].soundEffect.Length > 0))
                        {
                            Sound.Play(explosions[i].soundEffect);
                        }
                        explosions[i].started = true;


                        // Only the first explosion to start in a frame shakes the camera, so
                        // several starting together don't stack.
                        if ((GameOptions.fleetCombatScreenShakeEnabled) && (!shakenThisFrame))
                        {
                            shakenThisFrame = true;
                            camera.Shake(explosions[i]);
                        }
                    }
                }
                else
                {
                    float timeElapsed = (Shared.animTime - explosions[i].startFrame) / (float)explosions[i].animFrames;

                    float gasAlphaCalc = 0f;
                    float dustAlphaCalc = 0f;



                    float animationLength = 1f;

                    int lingerDust = explosions[i].lingerDust;

                    // Length in animation units: 1 for level 0, then 1.5, 2, 2.5 and 3.
                    if (lingerDust == 1) { animationLength = 1.5f; }
                    if (lingerDust == 2) { animationLength = 2f; }
                    if (lingerDust == 3) { animationLength = 2.5f; }
                    if (lingerDust == 4) { animationLength = 3f; }



                    if (timeElapsed >= animationLength)
                    {
                        explosions[i].screenShakeFactorPos = -97f;
                        // The post-decrement keeps i on the element that slides into the removed
                        // slot.
                        explosions.RemoveAt(i--);
                        continue;
                    }

                    // Gas rises as sin(3.14t) to about 1 at t = 0.5, then follows pieces that
                    // roughly meet at their joins. At t = 1 the middle piece gives sin(2.625) ≈
                    // 0.49 and the last gives ((sin(3.6)+1)/2)·1.8 ≈ 0.50. At t = 1.742 the last
                    // argument is about 4.71, near 3π/2, so alpha reaches 0.
                    if (timeElapsed < 0.5f)
                    {
                        gasAlphaCalc = (float)Math.Sin(timeElapsed * 3.14f);
                    }
                    else if (timeElapsed < 1f)
                    {
                        gasAlphaCalc = (float)Math.Sin((timeElapsed + 0.25f) * 2.1f);
                    }
                    else if (timeElapsed < 1.742f)
                    {
                        gasAlphaCalc = ((float)Math.Sin((timeElapsed + 1.4f) * 1.5f) + 1) / 2 * 1.8f;
                    }
                    else
                    {
                        gasAlphaCalc = 0f;
                    }

                    if (timeElapsed < 0.5f)
                    {
                        dustAlphaCalc = (float)Math.Sin(timeElapsed * 3.14f);
                    }
                    else if (lingerDust == 0 && timeElapsed < 1.742f)
                    {
                        dustAlphaCalc = ((float)Math.Sin((timeElapsed + 1.4f) * 1.5f) + 1) / 2 * 1.8f;
                    }
                    else if (lingerDust == 1 && timeElapsed < 2.642f)
                    {
                        dustAlphaCalc = ((float)Math.Sin((timeElapsed + 0.5f) * 1.5f) + 1) / 2 * 1f;
                    }
                    else if (lingerDust == 2 && timeElapsed < 3.712f)
                    {
                        dustAlphaCalc = ((float)Math.Sin((timeElapsed + 1f) * 1f) + 1) / 2 * 1f;
                    }
                    else if (lingerDust == 3 && timeElapsed < 4.683f)
                    {
                        dustAlphaCalc = ((float)Math.Sin((timeElapsed + 1.6f) * 0.75f) + 1) / 2 * 1f;
                    }
                    else if (lingerDust == 4 && timeElapsed < 5.35f)
                    {
                        dustAlphaCalc = ((float)Math.Sin((timeElapsed + 1.9f) * 0.65f) + 1) / 2 * 1f;
                    }
                    else
                    {
                        dustAlphaCalc = 0f;
                    }

                    // Shake follows gas brightness, peaking near t = 0.5 and fading with the
                    // cloud.
                    explosions[i].screenShakeFactorPos = gasAlphaCalc * explosions[i].baseScreenShakeFactor * screenShakePos;
                    explosions[i].screenShakeFactorRot = gasAlphaCalc * explosions[i].baseScreenShakeFactor * screenShakeRot;
                    explosions[i].nebula.gasAlpha = gasAlphaCalc;
                    explosions[i].nebula.dustAlpha = dustAlphaCalc;


                    // Past 0.9 of a unit on the planet screen, the planet takes the new
                    // environment and SetPlanet rebuilds it. The inequality check makes this
                    // happen once rather than every frame.
                    if ((planetScreen) && (explosions[i].destroyPlanet) && (timeElapsed > 0.9f) && (PlanetScreen.instance.planet.environmentType != explosions[i].destroyPlanetEnv))
                    {
                        PlanetScreen.instance.planet.environmentType = explosions[i].destroyPlanetEnv;
                        PlanetScreen.instance.planet.generated = false;
                        PlanetScreen.instance.SetPlanet(PlanetScreen.instance.planet.parentStar.starNumber, PlanetScreen.instance.planet.planetNumber);
                    }
                }

            }
        }



        public static void Draw(Camera camera)
        {
            int i;


            for (i = 0; i < explosions.Count; i++)
            {
                // Pending explosions stay hidden until ProcessExplosions marks them started.
                if (explosions[i].started)
                {
                    explosions[i].nebula.Draw(camera, explosions[i]);
                }
            }
        }

    }
}
