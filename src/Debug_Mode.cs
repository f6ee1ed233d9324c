/*
 * Provides cheat hotkeys and an on-screen debug overlay, and both do nothing unless
 * GameOptions.CHEAT_DEBUG_MODE_ENABLED is true. HandleDebugKeys is the input entry point. It first
 * checks the Ctrl-Shift-D chord that switches debug mode off, then routes to a per-screen handler
 * by the exact runtime type of the calling screen, and finally runs the handler for keys that work
 * on every screen. DrawDebugOverlay is the drawing entry point: it uses the same type dispatch
 * inside one sprite batch that it opens and closes itself. Both paths read and change global state
 * held in Level, GameOptions, GalaxyAI and the screens' static instance fields, and Initialise
 * must run before the overlay can draw its indicator.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace Predestination
{
    public static class Debug_Mode
    {
        // UI Indicator
        static ColouredUIElement debugOverlayIndicator;

        /// <summary>
        /// Creates the indicator element that the overlay draws. Until this runs the field stays
        /// null and DrawDebugOverlay returns before drawing anything.
        /// </summary>
        public static void Initialise()
        {
            debugOverlayIndicator = new ColouredUIElement("", "debugmode", "", 0, 0);
        }

        /// <summary>
        /// Dispatch compares GetType() with typeof, so a subclass of a listed screen matches none
        /// of the branches and only the shared handler runs. Each branch tests a different type, so
        /// at most one screen handler fires per call.
        /// </summary>
        public static void HandleDebugKeys(GameScreen callingScreen)
        {
            // Toggle debug mode if ctrl-shift-D is held
            if ((KeyboardHandler.IsKeyHeld(Microsoft.Xna.Framework.Input.Keys.LeftShift) || KeyboardHandler.IsKeyHeld(Microsoft.Xna.Framework.Input.Keys.RightShift)) &&
                (KeyboardHandler.IsKeyHeld(Microsoft.Xna.Framework.Input.Keys.LeftControl) || KeyboardHandler.IsKeyHeld(Microsoft.Xna.Framework.Input.Keys.RightControl)) &&
                (KeyboardHandler.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.D)))
            {
                // Toggle it off (and only off, not back on)
                GameOptions.CHEAT_DEBUG_MODE_ENABLED = false;
                // Saves the switch-off so it lasts past a restart. The check right below then
                // returns in the same call, so no cheat key is handled in the frame the chord is
                // pressed.
                GameOptions.SaveSettingsToFile();
            }

            // Do nothing if debug mode is off
            if (!GameOptions.CHEAT_DEBUG_MODE_ENABLED)
                return;

            // Galaxy Screen Debug Stuff
            if (callingScreen.GetType() == typeof(GalaxyScreen))
                HandleDebugKeysGalaxyScreen();

            // Diplomacy Screen Debug Stuff
            if (callingScreen.GetType() == typeof(DiplomacyScreen))
                HandleDebugKeysDiplomacyScreen();

            // Planet Screen Debug Stuff
            if (callingScreen.GetType() == typeof(PlanetScreen))
                HandleDebugKeysPlanetScreen();

            // Ship Yard Screen Debug Stuff
            if (callingScreen.GetType() == typeof(ShipYardScreen))
                HandleDebugKeysShipyardScreen();

            // Fleet Combat Screen Debug Stuff
            if (callingScreen.GetType() == typeof(FleetCombat))
                HandleDebugKeysFleetCombatScreen();

            // These don't depend on what the user's mouse is over
            HandleDebugKeysNoScreen();
        }

        /// <summary>
        /// Runs after whichever screen handler matched. A key used both here and on a screen, such
        /// as F12 on the galaxy, planet and combat screens, therefore triggers both actions in one
        /// call.
        /// </summary>
        static void HandleDebugKeysNoScreen()
        {
            // Page Down : reset graphics states
            if (KeyboardHandler.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.PageDown))
            {
                // Rebuilds the shared graphics states by running their initialiser again.
                GraphicsStates.Initialise();                
            }
            // Alt-Plus : switch selected player race
            if (KeyboardHandler.IsKeyHeld(Microsoft.Xna.Framework.Input.Keys.LeftAlt) && KeyboardHandler.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.OemPlus))
            {
                // Steps the controlled race index forward and wraps it. With 4 races, 3 becomes 4,
                // which is >= Count, so it goes back to 0.
                Level.myRace++;
                if (Level.myRace >= Level.races.Count)
                    Level.myRace = 0;
            }
            // F12 : rethink alien AI now
            if (KeyboardHandler.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.F12))
            {
                // Always acts on race 0, whatever myRace is. Race 0's GalaxyAI is replaced with a
                // fresh one at the current difficulty.
                Level.races[0].galaxyAI = new GalaxyAI(Level.difficultyLevel, 0);
                // The home planet is found through the race's homeSystem index into the star list
                // and its homePlanet index into that star's planets, and it is handed to a
                // balanced planet AI.
                Level.galaxy.stars[Level.races[0].homeSystem].planets[Level.races[0].homePlanet].PutAIInControl(Level.difficultyLevel, PlanetAI.PlanetAIPersonality.Balanced, PlanetAI.PlanetAISpecialisation.Balanced);
            }
        }

        static void HandleDebugKeysFleetCombatScreen()
        {
            // Uses the combat screen's static instance, and each key below works on its currently
            // active ship.
            FleetCombat f = FleetCombat.instance;

            // fill own ship's HP
            if (KeyboardHandler.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.F1))
                f.activeShip.Reset();
            // end turn
            if (KeyboardHandler.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.F4))
                f.EndTurn(true);
            // add stellar converter
            if (KeyboardHandler.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.F2))
                f.activeShip.AddWeaponTemp(Weapon.Fetch("Stellar Converter", Level.races[0], Ship.ShipClass.Titan));
            // add explosion and temporal rifts next to the active ship
            if (KeyboardHandler.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.F5))
            {
                // Places one purple explosion and three temporal rifts on the four grid indices
                // directly after the active ship's centre square, each with 0 and false for the
                // remaining arguments.
                f.explosions.Add(new Explosion(Nebula.NebulaType.PurpleExplosion, f.activeShip.centreSquare + 1, 0, false));
                f.explosions.Add(new Explosion(Nebula.NebulaType.TemporalRift, f.activeShip.centreSquare + 2, 0, false));
                f.explosions.Add(new Explosion(Nebula.NebulaType.TemporalRift, f.activeShip.centreSquare + 3, 0, false));
                f.explosions.Add(new Explosion(Nebula.NebulaType.TemporalRift, f.activeShip.centreSquare + 4, 0, false));
            }
            // add SO EXPLOSIONS
            if (KeyboardHandler.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.F12))
            {
                // Adds 900 explosions in total: 200 each of red, green, orange and blue with 0 as
                // the third argument, then 100 purple ones with 1. Random.Next excludes its upper
                // bound, so squares run from 1 to centres.Length - 3; with 100 centres that is 1
                // to 97.
                for (int i = 0; i < 200; i++)
                {
                    int square = Shared.random.Next(1, f.centres.Length - 2);
                    f.explosions.Add(new Explosion(Nebula.NebulaType.RedExplosion, square, 0, false));
                }
                for (int i = 0; i < 200; i++)
                {
                    int square = Shared.random.Next(1, f.centres.Length - 2);
                    f.explosions.Add(new Explosion(Nebula.NebulaType.GreenExplosion, square, 0, false));
                }
                for (int i = 0; i < 200; i++)
                {
                    int square = Shared.random.Next(1, f.centres.Length - 2);
                    f.explosions.Add(new Explosion(Nebula.NebulaType.OrangeExplosion, square, 0, false));
                }
                for (int i = 0; i < 200; i++)
                {
                    int square = Shared.random.Next(1, f.centres.Length - 2);
                    f.explosions.Add(new Explosion(Nebula.NebulaType.BlueExplosion, square, 0, false));
                }
                for (int i = 0; i < 100; i++)
                {
                    int square = Shared.random.Next(1, f.centres.Length - 2);
                    f.explosions.Add(new Explosion(Nebula.NebulaType.PurpleExplosion, square, 1, false));
                }
            }
        }

        static void HandleDebugKeysShipyardScreen()
        {
            // Works on the shipyard screen's static instance; F2 below reads the instance directly
            // rather than through s.
            ShipYardScreen s = ShipYardScreen.instance;

            if (KeyboardHandler.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.F1))
            {
                // Fake a completed item in the build queue
                if (s.shipyard.buildQueue.Count > 0)
                    s.shipyard.buildQueueMetal[0] = s.shipyard.buildQueueCost[0] - 1;
            }
            if (KeyboardHandler.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.F2))
            {
                // Rebuilds the shipyard's sector grid, passing 0f.
                ShipYardScreen.instance.SetUpSectorGrid(0f);
            }
        }

        /// <summary>
        /// Caches the screen's planet, terrain and the hex nearest the mouse before the key checks.
        /// Apart from the key actions, this handler also refills the planet's stores on every call
        /// while debug mode is on and the planet screen is calling.
        /// </summary>
        static void HandleDebugKeysPlanetScreen()
        {
            PlanetScreen p = PlanetScreen.instance;
            // sq is only read by the radius reveal under F1.
            int sq = p.closestHexToMouse;
            Planet pl = p.planet;
            Terrain terr = p.terrain;

            // Scout Map
            if (KeyboardHandler.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.F1))
            {
                // Holding shift reveals the entire planet
                if (KeyboardHandler.IsKeyHeld(Microsoft.Xna.Framework.Input.Keys.LeftShift))
                {
                    // Only LeftShift is tested here, because RightShift held is handled at the end
                    // of this method as map panning. Each map index is scouted for myRace, with
                    // null as the second argument.
                    for (int i = 0; i < pl.map.Length; i++)
                        pl.CompleteScoutMission(i, null, Level.myRace);
                }
                else
                {
                    // reveal surrounding squares
                    List<int> overlaySquares = Shared.RecursiveHexList(sq, pl.numGridsx, pl.numGridsy, 2, true);
                    // RecursiveHexList gathers the hexes within 2 steps of the mouse hex on the
                    // numGridsx by numGridsy grid. Each one is scouted in the same way as the full
                    // reveal.
                    foreach (int i in overlaySquares)
                        pl.CompleteScoutMission(i, null, Level.myRace);
                }
            }
            // Generate caches on disk
            if (KeyboardHandler.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.F2))
            {
                // Writes the cache under a fixed folder on drive C, and one subfolder per
                // environment name is made below. CreateDirectory does nothing if a folder already
                // exists, so pressing F2 again reuses the folders.
                System.IO.Directory.CreateDirectory("C:\\PlanetCache\\");
                // Casts 0 to 11 to EnvironmentType, so the folders are named by ToString of the
                // first twelve enum values.
                for (int von = 0; von < 12; von++)
                {
                    Planet.EnvironmentType et = (Planet.EnvironmentType)von;
                    string etS = et.ToString();
                    System.IO.Directory.CreateDirectory("C:\\PlanetCache\\"+etS+"\\");
                    for (int pSize = 1; pSize < 6; pSize++)
                    {
                        // Sizes 1 to 5 map to Tiny, Small, Medium, Large and Huge with 150, 200,
                        // 300, 300 and 150 planets. That is 1100 files per environment and 13200
                        // in all.
                        int numPlanets = 150;
                        string pSC = "Tiny";

                        if (pSize == 2)
                        {
                            pSC = "Small";
                            numPlanets = 200;
                        }
                        if (pSize == 3)
                        {
                            pSC = "Medium";
                            numPlanets = 300;
                        }
                        if (pSize == 4)
                        {
                            pSC = "Large";
                            numPlanets = 300;
                        }
                        if (pSize == 5)
                        {
                            pSC = "Huge";
                            numPlanets = 150;
                        }

                        for (int blockNo = 0; blockNo < numPlanets; blockNo++)
                        {
                            // The seed is 123456 + blockNo, so the random size offset depends only
                            // on the block number: Small-7 gets the same offset under every
                            // environment and on every run. The size argument is pSize * 25 + 1
                            // plus Next(0, 23), which gives 0 to 22, so Medium (pSize 3) spans 76
                            // to 98.
                            System.Random seedRandom = new System.Random(123456 + blockNo);

                            // Define paths
                            string itemName = etS + "\\" + pSC + "-" + blockNo + ".pln";
                            // For example, a Desert Medium planet with block 12 is written to
                            // C:\PlanetCache\Desert\Medium-12.pln, and the same relative name also
                            // feeds the planet's hash argument.
                            string saveGamePath = "C:\\PlanetCache\\" + itemName;
                            // Generate planet
                            pl = new Planet(itemName.GetHashCode(), -99, et, ((pSize * 25) + 1) + seedRandom.Next(0,23), 3, Level.galaxy.stars[0]);
                            
                            // Serialize it to disk
                            pl.generated = false;
                            // generated is set false just before GeneratePlanet.
                            // PlanetGenerator.SetPlanet is then run on the result before it is
                            // written, and both calls take nulls for their other arguments.
                            pl.GeneratePlanet(null, null);
                            PlanetGenerator.SetPlanet(pl, null, null);
                            // Each planet is written as its own gzip stream at optimal
                            // compression. The false leaveOpen flag makes disposing the GZipStream
                            // also close the file, so the using block releases each file before
                            // the next is created.
                            using (System.IO.Compression.GZipStream fileStream = new System.IO.Compression.GZipStream(System.IO.File.Create(saveGamePath), System.IO.Compression.CompressionLevel.Optimal, false))
                            {
                                var bfm = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                                // BinaryFormatter writes the whole object graph reachable from the
                                // planet, so every type in that graph must be marked
                                // [Serializable] or Serialize throws.
                                bfm.Serialize(fileStream, pl);
                            }

                        
                        }   // Close Block Set (For a single size and single terrain...)
                    }   // Close Size Set
                }   // Close Terrain Set
            }

            // # immediate food production
            pl.populationStored = pl.populationStorage;
            // These assignments run on every call, not under a key, so stores are put back to
            // capacity each frame.
            pl.foodStored = pl.foodStorage;
            // Imported food is set equal to stored population, so 40 population imports 40 food.
            pl.foodImported = pl.populationStored;

            // Works for autoproduce
            pl.energyProduced = 1000;
            // Energy production is fixed at 1000, and energy and metal stores are filled to
            // capacity on every frame as well.
            pl.energyStored = pl.energyStorage;
            pl.metalStored = pl.metalStorage;
            
            // Completes the active mission stages only when the mission is a real one. For each
            // active stage, every objective is marked completed and then Evaluate(false, false) is
            // called on that stage. The galaxy screen's F3 does the same.
            if (KeyboardHandler.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.F3))
            {
                // complete the objectives of the active mission stages
                if (Level.singleplayerMission.realMission)
                {
                    for (int i = 0; i < Level.singleplayerMission.stages.Count; i++)
                    {
                        if (Level.singleplayerMission.stages[i].active)
                        {
                            for (int j = 0; j < Level.singleplayerMission.stages[i].objectives.Count; j++)
                                Level.singleplayerMission.stages[i].objectives[j].completed = true;
                            Level.singleplayerMission.stages[i].Evaluate(false, false);
                        }
                    }
                }
            }
            // instantly complete all research items
            if (KeyboardHandler.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.F4))
            {
                // Walks field, era, block and technology array, skipping null slots.
                // CompleteResearch is called with true and false for each technology found.
                List<ResearchField> fields = Level.races[Level.myRace].researchFields;
                for (int i = 0; i < fields.Count-1; i++)
                {
                    for (int j = 0; j < fields[i].eras.Count; j++)
                    {
                        for (int k = 0; k < fields[i].eras[j].blocks.Count; k++)
                        {
                            for (int m = 0; m < fields[i].eras[j].blocks[k].technologies.Length; m++)
                            {
                                if (fields[i].eras[j].blocks[k].technologies[m] != null)
                                    Level.races[Level.myRace].CompleteResearch(fields[i].eras[j].blocks[k].technologies[m], true, false);
                            }
                        }
                    }
                }
                // After the research loop, both planet-screen windows are flagged to refresh.
                PlanetScreen.instance.colonyWindow.scheduleRefresh = true;
                PlanetScreen.instance.globalWindow.scheduleRefresh = true;
            }
            // City process
            if (KeyboardHandler.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.F5))
            {
                // Indexes colonies[0], so the screen's planet needs at least one colony for this
                // key.
                PlanetScreen.instance.planet.colonies[0].UpdateStats(false);
            }
            // Give self money
            if (KeyboardHandler.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.F6))
            {
                Level.races[Level.myRace].spaceMoney += 1000;
                // Adds on top of the fill above. With metalStorage 500, metal ends this frame at
                // 1500, but the next call sets metalStored back to 500.
                pl.metalStored += 1000;
            }
            // new seed on planet
            if (KeyboardHandler.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.F7))
            {
                // Picks a new seed from 12345 to 54320, since the upper bound is excluded, and
                // sets neverDrawn alongside it.
                terr.planet.seed = Shared.random.Next(12345, 54321);
                terr.neverDrawn = true;                    
            }
            // cycle terrain things
            if (KeyboardHandler.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.F8))
            {
                // Advances the environment type through the fixed cycle Terran, Desert, Ice,
                // Ocean, Swamp, Tundra, Arid, Barren, Molten, Toxic, Revenant and back to Terran.
                // A type outside that chain is left unchanged.
                terr.neverDrawn = true;

                // actual terrain type
                if (pl.environmentType == Planet.EnvironmentType.Terran)
                    pl.environmentType = Planet.EnvironmentType.Desert;
                else if (pl.environmentType == Planet.EnvironmentType.Desert)
                    pl.environmentType = Planet.EnvironmentType.Ice;
                else if (pl.environmentType == Planet.EnvironmentType.Ice)
                    pl.environmentType = Planet.EnvironmentType.Ocean;
                else if (pl.environmentType == Planet.EnvironmentType.Ocean)
                    pl.environmentType = Planet.EnvironmentType.Swamp;
                else if (pl.environmentType == Planet.EnvironmentType.Swamp)
                    pl.environmentType = Planet.EnvironmentType.Tundra;
                else if (pl.environmentType == Planet.EnvironmentType.Tundra)
                    pl.environmentType = Planet.EnvironmentType.Arid;
                else if (pl.environmentType == Planet.EnvironmentType.Arid)
                    pl.environmentType = Planet.EnvironmentType.Barren;
                else if (pl.environmentType == Planet.EnvironmentType.Barren)
                    pl.environmentType = Planet.EnvironmentType.Molten;
                else if (pl.environmentType == Planet.EnvironmentType.Molten)
                    pl.environmentType = Planet.EnvironmentType.Toxic;
                else if (pl.environmentType == Planet.EnvironmentType.Toxic)
                    pl.environmentType = Planet.EnvironmentType.Revenant;
                else if (pl.environmentType == Planet.EnvironmentType.Revenant)
                    pl.environmentType = Planet.EnvironmentType.Terran;

                // terraform terrain
                if (pl.environmentType == Planet.EnvironmentType.Terran)
                {
                    // Terraform weights: each of the four pure types gets 1 in its own slot. Arid,
                    // Tundra and Swamp split 0.5 between Terran and Desert, Ice or Ocean
                    // respectively, and the remaining listed types get all zeros.
                    pl.terraformTerran = 1;
                    pl.terraformDesert = 0;
                    pl.terraformIce = 0;
                    pl.terraformOcean = 0;
                }
                if (pl.environmentType == Planet.EnvironmentType.Desert)
                {
                    pl.terraformTerran = 0;
                    pl.terraformDesert = 1;
                    pl.terraformIce = 0;
                    pl.terraformOcean = 0;
                }
                if (pl.environmentType == Planet.EnvironmentType.Ice)
                {
                    pl.terraformTerran = 0;
                    pl.terraformDesert = 0;
                    pl.terraformIce = 1;
                    pl.terraformOcean = 0;
                }
                if (pl.environmentType == Planet.EnvironmentType.Ocean)
                {
                    pl.terraformTerran = 0;
                    pl.terraformDesert = 0;
                    pl.terraformIce = 0;
                    pl.terraformOcean = 1;
                }
                if (pl.environmentType == Planet.EnvironmentType.Arid)
                {
                    pl.terraformTerran = 0.5f;
                    pl.terraformDesert = 0.5f;
                    pl.terraformIce = 0;
                    pl.terraformOcean = 0;
                }
                if (pl.environmentType == Planet.EnvironmentType.Tundra)
                {
                    pl.terraformTerran = 0.5f;
                    pl.terraformDesert = 0;
                    pl.terraformIce = 0.5f;
                    pl.terraformOcean = 0;
                }
                if (pl.environmentType == Planet.EnvironmentType.Swamp)
                {
                    pl.terraformTerran = 0.5f;
                    pl.terraformDesert = 0;
                    pl.terraformIce = 0;
                    pl.terraformOcean = 0.5f;
                }
                if (pl.environmentType == Planet.EnvironmentType.Revenant)
                {
                    pl.terraformTerran = 0;
                    pl.terraformDesert = 0;
                    pl.terraformIce = 0;
                    pl.terraformOcean = 0;
                }
                if (pl.environmentType == Planet.EnvironmentType.Toxic)
                {
                    pl.terraformTerran = 0;
                    pl.terraformDesert = 0;
                    pl.terraformIce = 0;
                    pl.terraformOcean = 0;
                }
                if (pl.environmentType == Planet.EnvironmentType.Molten)
                {
                    pl.terraformTerran = 0;
                    pl.terraformDesert = 0;
                    pl.terraformIce = 0;
                    pl.terraformOcean = 0;
                }
                if (pl.environmentType == Planet.EnvironmentType.Barren)
                {
                    pl.terraformTerran = 0;
                    pl.terraformDesert = 0;
                    pl.terraformIce = 0;
                    pl.terraformOcean = 0;
                }
                if (pl.environmentType == Planet.EnvironmentType.Gaia)
                {
                    pl.terraformTerran = 0;
                    pl.terraformDesert = 0;
                    pl.terraformIce = 0;
                    pl.terraformOcean = 0;
                }

                // water level from the terraform mix
                int waterLevelTERRAN = Planet.WaterHeight(Planet.EnvironmentType.Terran);
                int waterLevelDESERT = Planet.WaterHeight(Planet.EnvironmentType.Desert);
                int waterLevelICE = Planet.WaterHeight(Planet.EnvironmentType.Ice);
                int waterLevelOCEAN = Planet.WaterHeight(Planet.EnvironmentType.Ocean);
                // Water height is the weighted blend of the four pure types' heights, truncated by
                // the int cast. For Arid, heights of 40 for Terran and 10 for Desert give 0.5 * 40
                // + 0.5 * 10 = 25.
                int waterLevel = (int)((waterLevelTERRAN * pl.terraformTerran) +
                                        (waterLevelOCEAN * pl.terraformOcean) +
                                        (waterLevelICE * pl.terraformIce) +
                                        (waterLevelDESERT * pl.terraformDesert));

                // For Barren, Molten, Revenant, Toxic, INVALID and the enum's default value, the
                // blend would use zero weights, so the type's own WaterHeight replaces it.
                if (pl.environmentType == Planet.EnvironmentType.Barren || pl.environmentType == default(Planet.EnvironmentType) ||
                    pl.environmentType == Planet.EnvironmentType.INVALID || pl.environmentType == Planet.EnvironmentType.Molten || 
                    pl.environmentType == Planet.EnvironmentType.Revenant || pl.environmentType == Planet.EnvironmentType.Toxic)
                {
                    waterLevel = Planet.WaterHeight(pl.environmentType);
                }

                // The computed height is stored on the planet before it is set up again below.
                pl.waterHeight = waterLevel;

                // set the planet (you don't want it saving the cleared mapHex detail from this pass...)
                Planet pl2 = pl;
                pl = null;
                // Clears generated on the planet, then has the screen set it up again by its
                // parent star's number and its own planet number, so the new type, terraform
                // weights and water height are in place.
                pl2.generated = false;
                p.SetPlanet(pl2.parentStar.starNumber, pl2.planetNumber);
            }
            // put self under AI (useful for AI testing)
            if (KeyboardHandler.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.F9))
            {
                // Hands this planet to a balanced planet AI at the current difficulty.
                pl.PutAIInControl(Level.difficultyLevel, PlanetAI.PlanetAIPersonality.Balanced, PlanetAI.PlanetAISpecialisation.Balanced);
            }
            // complete current research item
            if (KeyboardHandler.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.F10))
            {
                // Completes only the race's current research project, using the same flags as the
                // planet screen's F4.
                Level.races[Level.myRace].CompleteResearch(Level.races[Level.myRace].currentResearchProject, true, false);
            }
            // inflict SO EXPLOSIONS on planet screen's planet
            if (KeyboardHandler.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.F12))
            {
                // Triggers 1000 infrastructure explosions at level 0. Squares run from 1 to
                // map.Length - 3 because the upper bound of Next is excluded, and INVALID is
                // passed as the environment argument.
                int level = 0;
                for (int i = 0; i < 1000; i++)
                {
                    int square = Shared.random.Next(1, PlanetScreen.instance.planet.map.Length - 2);
                    PlanetScreen.instance.AddExplosion(square, level, 0, Nebula.NebulaType.PlanetInfrastructureExplosion, pl, false, Planet.EnvironmentType.INVALID);
                }
            }
            
            // pan planet screen to the left. SWIFTLY TO THE LEFT!
            if (KeyboardHandler.IsKeyHeld(Microsoft.Xna.Framework.Input.Keys.RightShift))
            {
                // Moves the planet camera left by the screen's speed on each frame RightShift is
                // held, and sets movingMap.
                Shared.cameraPlanet.cameraPosition.X -= p.speed;
                p.movingMap = true;
            }
        }

        /// <summary>
        /// No diplomacy-screen keys are defined, so dispatch reaches this and returns at once.
        /// </summary>
        static void HandleDebugKeysDiplomacyScreen()
        {

        }       

        static void HandleDebugKeysGalaxyScreen()
        {
            // Set short temporal rift timings and roll a revenant attack
            if (KeyboardHandler.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.F1))
            {
                // Sets short open and close times for temporal rifts and their variances.
                Level.galaxy.temporalRiftOpenTime = 10;
                Level.galaxy.temporalRiftOpenTimeVariance = 1;
                Level.galaxy.temporalRiftCloseTime = 5;
                Level.galaxy.temporalRiftCloseTimeVariance = 1;

                // The revenant attack counter is reset to 0 before an attack is rolled.
                Level.galaxy.revenantAttackCounter = 0;
                Level.RollRevenantAttack();
            }

            // turn on/off omniscience mode
            if (KeyboardHandler.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.F2))
            {
                // Each press flips omniscience, so a second press undoes the first.
                GameOptions.CHEAT_OMNISCIENT = !GameOptions.CHEAT_OMNISCIENT;
            }
            // complete the objectives of the active mission stages
            if (KeyboardHandler.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.F3))
            {
                if (Level.singleplayerMission.realMission)
                {
                    for (int i = 0; i < Level.singleplayerMission.stages.Count; i++)
                    {
                        if (Level.singleplayerMission.stages[i].active)
                        {
                            for (int j = 0; j < Level.singleplayerMission.stages[i].objectives.Count; j++)
                                Level.singleplayerMission.stages[i].objectives[j].completed = true;
                            Level.singleplayerMission.stages[i].Evaluate(false, false);
                        }
                    }
                }
            }
            // instantly complete all research items
            if (KeyboardHandler.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.F4))
            {
                // Unlike the planet screen's F4, this path calls AddTechnology and reloads ship
                // designs.
                List<ResearchField> fields = Level.races[Level.myRace].researchFields;
                for (int i = 0; i < fields.Count; i++)
                {
                    for (int j = 0; j < fields[i].eras.Count; j++)
                    {
                        for (int k = 0; k < fields[i].eras[j].blocks.Count; k++)
                        {
                            for (int m = 0; m < fields[i].eras[j].blocks[k].technologies.Length; m++)
                            {
                                if (fields[i].eras[j].blocks[k].technologies[m] != null)
                                {
                                    Level.races[Level.myRace].AddTechnology(fields[i].eras[j].blocks[k].technologies[m], true, true);
                                    // LoadShipDesignList(-1) runs once after every technology
                                    // added, not once at the end, so its cost grows with the
                                    // number of technologies.
                                    Level.races[Level.myRace].LoadShipDesignList(-1);
                                }
                            }
                        }
                    }
                }
            }
            // turn off star range limitations
            if (KeyboardHandler.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.F8))
            {
                // Each press flips the ship range cheat on or off.
                GameOptions.CHEAT_IGNORE_SHIP_RANGE = !GameOptions.CHEAT_IGNORE_SHIP_RANGE;
            }
            // instantly conquer the galaxy
            if (KeyboardHandler.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.F9))
            {
                // Marks race 1 as having colonised the revenant planet and sets the victory
                // condition to Technology.
                Level.galaxy.revenantPlanetColonisedBy = 1;
                Shared.victoryConditionMet = VictoryScreen.VictoryCondition.Technology;
            }
            // make self under AI control
            if (KeyboardHandler.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.F10))
            {
                // Toggles AI control of race 0: an existing GalaxyAI is removed, otherwise a fresh
                // one is created at the current difficulty.
                if (Level.races[0].galaxyAI != null)
                {
                    Level.races[0].galaxyAI = null;
                }
                else
                {
                    Level.races[0].galaxyAI = new GalaxyAI(Level.difficultyLevel, 0);
                }
            }
            // silently play games 100 turns
            if (KeyboardHandler.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.F11))
            {
                // Mutes sound for the run. Each of the 100 turns calls EndTurn, the end-turn
                // cleanup and UI step, and the diplomacy queue in that order, all in this one
                // call.
                float oldVolume = GameOptions.soundVolume;
                GameOptions.soundVolume = 0;
                for (int i = 0; i < 100; i++)
                {
                    Level.EndTurn();
                    Shared.EndTurnThreadCleanupAndUI();
                    MainUI.HandleDiplomacyQueue();
                }
                // The saved volume is restored after the loop, and then the "shield" sound marks
                // completion.
                GameOptions.soundVolume = oldVolume;

                // Play a sound as notification that we're done
                Sound.Play("shield");
            }
            // CRASH GAME DELIBERATELY
            if (KeyboardHandler.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.F12))
            {
                Sound.Play("crash the game pls");
            }
            // Show/Hide Star Chart Plane
            if (KeyboardHandler.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.C))
            {
                // Each press flips whether the galaxy screen shows the star chart plane.
                GameOptions.galaxyScreenShowStarChartPlane = !GameOptions.galaxyScreenShowStarChartPlane;
            }
            if (KeyboardHandler.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.B))
            {
                // Each press flips the galaxy screen's sensor sphere override.
                GalaxyScreen.instance.showSensorSpheresOverride = !GalaxyScreen.instance.showSensorSpheresOverride;
            }
        }

        /// <summary>
        /// Returns before any drawing unless debug mode is on, Initialise has run and the tooltip
        /// system exists. Otherwise it registers the indicator's tooltip again on every frame and
        /// opens one immediate-mode alpha-blend batch that the per-screen overlays draw into before
        /// it is ended.
        /// </summary>
        public static void DrawDebugOverlay(GameScreen callingScreen)
        {
            // cheat option
            if (!GameOptions.CHEAT_DEBUG_MODE_ENABLED)
                return;

            // not initialised yet
            if (debugOverlayIndicator == null)
                return;

            // Make sure things are in order
            if (MainUI.tooltips == null)
                return;

            // Register
            MainUI.tooltips.Register(debugOverlayIndicator, "DEBUG MODE ENABLED", "This icon indicates that debug mode has been enabled via the Predestination.ini file. You may switch this off at any time by pressing Ctrl-Shift-D or editing the ini file again.");

            // Start spritebatching
            SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend, SpriteSortMode.Immediate);

            // The indicator is placed at the top-left corner of the MainUI cluster's bounds on
            // every frame, so it follows the cluster if that moves.
            debugOverlayIndicator.Move(MainUI.cluster.bounds.X, MainUI.cluster.bounds.Y);
            // Purple is passed for both colour arguments.
            debugOverlayIndicator.Draw(Shared.purple, Shared.purple, 0);

            // Galaxy Screen
            if (callingScreen.GetType() == typeof(GalaxyScreen))
                DrawDebugOverlayGalaxyScreen();

            // Diplomacy Screen
            if (callingScreen.GetType() == typeof(DiplomacyScreen))
                DrawDebugOverlayDiplomacyScreen();

            // Planet Screen
            if (callingScreen.GetType() == typeof(PlanetScreen))
                DrawDebugOverlayPlanetScreen();

            // Shipyard Screen
            if (callingScreen.GetType() == typeof(ShipYardScreen))
                DrawDebugOverlayShipyardScreen();

            // Combat Screen
            if (callingScreen.GetType() == typeof(FleetCombat))
                DrawDebugOverlayFleetCombatScreen();

            // End spritebatching
            SpriteBatchXNA.End();
        }

        /// <summary>
        /// Draws a table of per-race statistics starting at (100, 100): a header row, then one
        /// 14-pixel row per race. Columns from x + 800 hold economy totals; columns from x to x +
        /// 720 hold GalaxyAI military scores and goals.
        /// </summary>
        static void DrawDebugOverlayGalaxyScreen()
        {
            int x = 100;
            int y = 100;

            // Headers
            Shared.DrawText(10, true, "Fleet Scores:", new Vector2(x, y), Color.White);
            Shared.DrawText(10, true, "Fleet:", new Vector2(x + 120, y), Color.White);
            Shared.DrawText(10, true, "Planet:", new Vector2(x + 180, y), Color.White);
            Shared.DrawText(10, true, "Total:", new Vector2(x + 250, y), Color.White);
            Shared.DrawText(10, true, "War Factor:", new Vector2(x + 320, y), Color.White);
            Shared.DrawText(10, true, "Ahead Of:", new Vector2(x + 430, y), Color.White);
            Shared.DrawText(10, true, "Threat By:", new Vector2(x + 540, y), Color.White);
            Shared.DrawText(10, true, "Goal:", new Vector2(x + 640, y), Color.White);
            Shared.DrawText(10, true, "#Planets:", new Vector2(x + 720, y), Color.White);
            Shared.DrawText(10, true, "POPUL:", new Vector2(x + 800, y), Color.White);
            Shared.DrawText(10, true, "METAL:", new Vector2(x + 800 + 70, y), Color.White);
            Shared.DrawText(10, true, "RESEA:", new Vector2(x + 800 + 140, y), Color.White);
            Shared.DrawText(10, true, "MONEY:", new Vector2(x + 800 + 210, y), Color.White);
            Shared.DrawText(10, true, "TOT RP:", new Vector2(x + 800 + 280, y), Color.White);
            // Data rows start 20 pixels below the header, at y = 120.
            y += 20;

            // Rundown of race stats
            for (int i = 0; i < Level.races.Count-1; i++)
            {
                int universalPop = 0;
                int universalMetal = 0;
                int money = 0;
                int allRP = 0;
                int researchRate = 0;
                for (int j = 0; j < Level.galaxy.stars.Count; j++)
                {
                    for (int k = 0; k < Level.galaxy.stars[j].planets.Count; k++)
                    {
                        Planet p = Level.galaxy.stars[j].planets[k];
                        // Counts only planets that are non-null, exist and are owned by race index
                        // i. Population sums populationStored, and metal sums CalculateNetMetal.
                        if (p != null && p.exists && p.owner == i)
                        {
                            universalPop += p.populationStored;
                            universalMetal += p.CalculateNetMetal();
                        }
                    }
                }
                money = Level.races[i].spaceMoneyPerTurn;
                researchRate = Level.races[i].calculatedResearchPerTurn;
                allRP = GalaxyAI.totalRP[i];

                // Rows are placed at y + 14 * i without moving y, so race 2 draws at 148. The
                // fleet loop below starts from the same y and adds 14 per race, so both parts line
                // up on one row per race.
                Shared.DrawText(10, true, "" + universalPop, new Vector2(x + 800, y + (14 * i)), Level.races[i].colour);
                Shared.DrawText(10, true, "" + universalMetal, new Vector2(x + 800 + 70, y + (14 * i)), Level.races[i].colour);
                Shared.DrawText(10, true, "" + researchRate, new Vector2(x + 800 + 140, y + (14 * i)), Level.races[i].colour);
                Shared.DrawText(10, true, "" + money, new Vector2(x + 800 + 210, y + (14 * i)), Level.races[i].colour);
                Shared.DrawText(10, true, "" + allRP, new Vector2(x + 800 + 280, y + (14 * i)), Level.races[i].colour);
            }

            // Fleet scores
            for (int i = 0; i < GalaxyAI.militaryFleetStrengthScore.Count; i++)
            {
                // The name is drawn for every race; the score columns after it are drawn only for
                // races not eliminated.
                Shared.DrawText(10, true, Level.races[i].name + ": ", new Vector2(x, y), Level.races[i].colour);
                if (!Level.races[i].eliminated)
                {
                    Shared.DrawText(10, true, "" + GalaxyAI.militaryFleetStrengthScore[i], new Vector2(x + 120, y), Level.races[i].colour);
                    if (GalaxyAI.planetDefenseScore != null && GalaxyAI.planetDefenseScore.Count > 0)
                    {
                        Shared.DrawText(10, true, "+ " + GalaxyAI.militaryAveragePlanetScore[i], new Vector2(x + 180, y), Level.races[i].colour);
                        Shared.DrawText(10, true, "= " + GalaxyAI.militaryTotalScore[i], new Vector2(x + 250, y), Level.races[i].colour);
                    }
                    if (GalaxyAI.militaryWarThresholds[i] != null && GalaxyAI.militaryWarThresholds[i].Count > 0)
                    {
                        Shared.DrawText(10, true, "< " + GalaxyAI.militaryWarThresholds[i][0], new Vector2(x + 320, y), Level.races[i].colour);
                    }
                    int numRacesAheadAll = 0;
                    for (int j = 0; j < GalaxyAI.militaryFleetStrengthScore.Count; j++)
                    {
                        if (i != j && GalaxyAI.militaryWarThresholds[i] != null && GalaxyAI.militaryWarThresholds[i].Count > 0)
                        {
                            // numRacesAheadAll counts the other races j whose total score is below
                            // race i's war threshold against j.
                            if (GalaxyAI.militaryTotalScore[j] < GalaxyAI.militaryWarThresholds[i][j])
                                numRacesAheadAll++;
                        }
                    }
                    Shared.DrawText(10, true, "(" + numRacesAheadAll + ")", new Vector2(x + 380, y), Level.races[i].colour);
                    if (GalaxyAI.militaryWarThresholds[i] != null && GalaxyAI.militaryWarThresholds[i].Count > 0)
                    {
                        Shared.DrawText(10, true, "< " + (GalaxyAI.militaryWarThresholds[i][0] * 2), new Vector2(x + 430, y), Level.races[i].colour);
                    }
                    int numRacesAheadDouble = 0;
                    for (int j = 0; j < GalaxyAI.militaryFleetStrengthScore.Count; j++)
                    {
                        if (i != j && GalaxyAI.militaryWarThresholds[i] != null && GalaxyAI.militaryWarThresholds[i].Count > 0)
                        {
                            // Same test against twice the threshold. With a threshold of 400 and a
                            // total of 500, j is not counted above but is counted here, since 500
                            // < 800.
                            if (GalaxyAI.militaryTotalScore[j] < GalaxyAI.militaryWarThresholds[i][j] * 2)
                                numRacesAheadDouble++;
                        }
                    }
                    Shared.DrawText(10, true, "(" + numRacesAheadDouble + ")", new Vector2(x + 490, y), Level.races[i].colour);
                    int numRacesAheadAgainst = 0;
                    for (int j = 0; j < GalaxyAI.militaryFleetStrengthScore.Count; j++)
                    {
                        if (i != j && GalaxyAI.militaryWarThresholds[i] != null && GalaxyAI.militaryWarThresholds[i].Count > 0)
                        {
                            // This count goes the other way: it counts races j for which race i's
                            // own total is below a quarter of j's threshold against i.
                            if (GalaxyAI.militaryTotalScore[i] < GalaxyAI.militaryWarThresholds[j][i]/4)
                                numRacesAheadAgainst++;
                        }
                    }
                    Shared.DrawText(10, true, "(" + numRacesAheadAgainst + " Races)", new Vector2(x + 540, y), Level.races[i].colour);
                }
                if (Level.races[i].eliminated)
                {
                    Shared.DrawText(10, true, "[ Eliminated ]", new Vector2(x + 640, y), Level.races[i].colour);
                }
                else if (Level.races[i].galaxyAI != null)
                {
                    // The goal column shows Eliminated, the AI's goal, or Player when the race has
                    // no GalaxyAI.
                    Shared.DrawText(10, true, "[" + Level.races[i].galaxyAI.goal + "]", new Vector2(x + 640, y), Level.races[i].colour);
                }
                else
                    Shared.DrawText(10, true, "[ Player ]", new Vector2(x + 640, y), Level.races[i].colour);
                // The Count > i guard skips races that have no planetsControlled entry. The
                // leading spaces in the text pad its position.
                if (GalaxyAI.planetsControlled != null && GalaxyAI.planetsControlled.Count > i)
                    Shared.DrawText(10, true,"                        " + GalaxyAI.planetsControlled[i].Count + "", new Vector2(x + 720, y), Level.races[i].colour);
                // y advances per race here, which keeps the fleet rows in step with the economy
                // rows above.
                y += 14;
            }

            // Turns since recalc
            y += 20;
            // Shows turns since GalaxyAI last scored; with turn 50 and lastEvaluatedTurn 47 it
            // reads "Last scored 3 turns ago".
            Shared.DrawText(10, true, "Last scored " + (Level.turn - GalaxyAI.lastEvaluatedTurn) + " turns ago", new Vector2(x, y), Color.White);
            y += 20;
        }

        /// <summary>
        /// No diplomacy overlay is drawn.
        /// </summary>
        static void DrawDebugOverlayDiplomacyScreen()
        {              
        }

        /// <summary>
        /// No planet overlay is drawn.
        /// </summary>
        static void DrawDebugOverlayPlanetScreen()
        {
            
        }

        /// <summary>
        /// Holding O ends the caller's batch, clears the device to black and opens a default batch
        /// that draws the ship-part render target at full size from the origin. That batch stays
        /// open so the End in DrawDebugOverlay still pairs with it.
        /// </summary>
        static void DrawDebugOverlayShipyardScreen()
        {
            ShipYardScreen s = ShipYardScreen.instance;

            if (KeyboardHandler.IsKeyHeld(Microsoft.Xna.Framework.Input.Keys.O))
            {
                SpriteBatchXNA.End();

                Texture2D tex = s.shipPartRenderTargetXYZ;
                Shared.Device.Clear(Color.Black);
                SpriteBatchXNA.Begin();
                SpriteBatchXNA.Draw(tex, new Rectangle(0, 0, tex.Width, tex.Height), Color.White);
            }
            // XYZ
            if (KeyboardHandler.IsKeyHeld(Microsoft.Xna.Framework.Input.Keys.D1))
            {
                // Keys 1 to 4 form an else-if chain, so if several are held only the first in
                // order is used to pick the shader that draws the ship.
                s.DrawShipWithShader(s.xyzEffect);
            }
            // Normal map
            else if (KeyboardHandler.IsKeyHeld(Microsoft.Xna.Framework.Input.Keys.D2))
            {
                s.DrawShipWithShader(s.normalEffect);
            }
            // Data
            else if (KeyboardHandler.IsKeyHeld(Microsoft.Xna.Framework.Input.Keys.D3))
            {
                s.DrawShipWithShader(s.dataEffect);
            }
            // Scale
            else if (KeyboardHandler.IsKeyHeld(Microsoft.Xna.Framework.Input.Keys.D4))
            {
                s.DrawShipWithShader(s.scaleErrorEffect);
            }
        }

        /// <summary>
        /// No fleet combat overlay is drawn.
        /// </summary>
        static void DrawDebugOverlayFleetCombatScreen()
        {
            
        }

        /// <summary>
        /// Marked [Serializable], which BinaryFormatter needs of any type it writes. It groups a
        /// hex map, deposits, and continent and mountain data in one object.
        /// </summary>
        [Serializable()]
        class PlanetCacheBlob
        {
            public MapHex[] map;
            public List<Deposit> deposits;
            public List<PlanetGenerator.ContinentFileData> continents;
            public List<PlanetGenerator.ContinentFileData> mountains;
        }
    }
}
