/*
 * Finds pregenerated planet files on disk and copies one onto a planet already in play. Initialise
 * fills planetCacheFiles, grouped by environment type and then by size, with matching file paths.
 * LoadCacheFile takes one such path and reads the gzip-compressed Planet it holds. It rebuilds
 * that planet's per-race state for the current number of races and the new owner, then imprints it
 * onto the existing planet object, so outside references to that object keep pointing at it.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;
using System.IO.Compression;

namespace Predestination
{
    public static class PlanetCacheSystem
    {
        public static bool initialised;

        public static List<List<List<string>>> planetCacheFiles;

        public static void Initialise()
        {
            // The flag is set before the files are listed, so it stays true even if listing
            // throws.
            initialised = true;

            LoadCacheFiles();
        }

        //load single planet cache file and imprint it on a new planet
        public static void LoadCacheFile(Planet planetToReplace, string planetCacheFilename, int numRacesInGalaxy, int newOwner, string newName)
        {
            // A null path or a missing file returns without touching planetToReplace.
            if (planetCacheFilename == null)
            {
                return;
            }

            if (File.Exists(planetCacheFilename) != true)
            {
                return;
            }

            Planet planetFromCache;
            // The parent star is read before Imprint and set back afterwards, so the planet keeps
            // its place in its star.
            Star starOfPlanetToReplace = planetToReplace.parentStar;

            Stopwatch watch = new Stopwatch();
            watch.Start();

            using (GZipStream input = new GZipStream(File.OpenRead(planetCacheFilename), CompressionMode.Decompress))
            {
                BinaryFormatter formatter = new BinaryFormatter() { SurrogateSelector = new SerializationSurrogates() };
                planetFromCache = (Planet)formatter.Deserialize(input);
            }
            planetFromCache.owner = newOwner;
            planetFromCache.originalOwner = newOwner;
            planetFromCache.anomalies = new List<Planet.Anomaly>();

            // Per-race arrays from the file are replaced with fresh arrays sized to
            // numRacesInGalaxy. Every race starts with nothing explored, and every deposit starts
            // hidden, inaccessible and unknown with no sharing.
            for (int s = 0; s < planetFromCache.map.Length; s++)
            {
                planetFromCache.map[s].isExplored = new bool[numRacesInGalaxy];
                planetFromCache.map[s].isScoutSent = new bool[numRacesInGalaxy];
            }

            planetFromCache.explorationPercentage = new float[numRacesInGalaxy];
            for (int s = 0; s < planetFromCache.deposits.Count; s++)
            {
                planetFromCache.deposits[s].hidden = new bool[numRacesInGalaxy];
                planetFromCache.deposits[s].accessible = new bool[numRacesInGalaxy];
                planetFromCache.deposits[s].known = new bool[numRacesInGalaxy];
                for (int j = 0; j < numRacesInGalaxy; j++)
                {
                    planetFromCache.deposits[s].hidden[j] = true;
                    planetFromCache.deposits[s].accessible[j] = false;
                    planetFromCache.deposits[s].known[j] = false;
                }
                planetFromCache.deposits[s].sharedWith = new List<int>();
            }

            planetFromCache.spiesInstalled = new List<Spying.Spy>[numRacesInGalaxy];
            planetFromCache.spySatelliteInOrbit = new Ship[numRacesInGalaxy];
            planetFromCache.spyMissionActive = new Spying.SpyMission[numRacesInGalaxy];
            planetFromCache.spyMissionActiveTurns = new int[numRacesInGalaxy];
            for (int j = 0; j < numRacesInGalaxy; j++)
            {
                planetFromCache.spiesInstalled[j] = new List<Spying.Spy>();
            }
            // A negative newOwner gives no race any exploration. Otherwise the owner sees the
            // whole map and every deposit, and takes over each colony and building.
            if (newOwner >= 0)
            {
                planetFromCache.explorationPercentage[newOwner] = 1f;
                for (int s = 0; s < planetFromCache.map.Length; s++)
                {
                    planetFromCache.map[s].isExplored[newOwner] = true;
                }

                for (int s = 0; s < planetFromCache.deposits.Count; s++)
                {
                    planetFromCache.deposits[s].hidden[newOwner] = false;
                    planetFromCache.deposits[s].accessible[newOwner] = true;
                    planetFromCache.deposits[s].known[newOwner] = true;
                }

                for (int s = 0; s < planetFromCache.colonies.Count; s++)
                {
                    planetFromCache.colonies[s].owner = newOwner;
                    planetFromCache.colonies[s].raceID = newOwner;
                }

                for (int s = 0; s < planetFromCache.infrastructure.Count; s++)
                {
                    planetFromCache.infrastructure[s].owner = newOwner;
                    planetFromCache.infrastructure[s].building.originalOwner = newOwner;
                    planetFromCache.infrastructure[s].raceID = newOwner;
                }
            }

            planetFromCache.aiGovernor = null;
            planetFromCache.name = newName;

            // The slot number is captured before Imprint. If it is negative, it is taken from the
            // planet's position in its star's list, so the third planet gets 2.
            int planetNumber = planetToReplace.planetNumber;
            if (planetNumber < 0) { planetNumber = starOfPlanetToReplace.planets.IndexOf(planetToReplace); }
            planetToReplace.Imprint(planetFromCache);
            planetToReplace.parentStar = starOfPlanetToReplace;
            // Each colony is pointed back at planetToReplace rather than at the deserialised
            // object.
            for (int i = 0; i < planetToReplace.colonies.Count; i++)
            {
                planetToReplace.colonies[i].planet = planetToReplace;
            }
            planetToReplace.planetNumber = planetNumber;

            planetToReplace.RecalculateOrbits();
            planetToReplace.RecalculateRuins();
            planetToReplace.ResetScouts();
        }

        //load list of files in planet cache folder
        public static void LoadCacheFiles()
        {
            // Each call rebuilds the whole list from scratch.
            planetCacheFiles = new List<List<List<string>>>();

            // There are 12 environment types, each cast to Planet.EnvironmentType so its name
            // becomes the folder name.
            for (int i = 0; i < 12; i++)
            {
                List<List<string>> planetTypeFiles = new List<List<string>>();
                // j runs from 1 to 5, giving the sizes Tiny, Small, Medium, Large and Huge at list
                // positions 0 to 4.
                for (int j = 1; j < 6; j++)
                {
                    string planetSize = "Tiny";
                    if (j == 2)
                    {
                        planetSize = "Small";
                    }
                    if (j == 3)
                    {
                        planetSize = "Medium";
                    }
                    if (j == 4)
                    {
                        planetSize = "Large";
                    }
                    if (j == 5)
                    {
                        planetSize = "Huge";
                    }
                    if (j == 6)
                    {
                        planetSize = "Colossal";
                    }
                    string path = "Content/PlanetMaps/PlanetCache/" + ((Planet.EnvironmentType)i).ToString();
                    // Matches files whose names start with the size word and end in .pln.
                    // Directory.GetFiles throws if the folder does not exist.
                    List<string> planetFiles = new List<string>(Directory.GetFiles(path, planetSize + "*.pln"));
                    planetTypeFiles.Add(planetFiles);
                }
                planetCacheFiles.Add(planetTypeFiles);
            }
        }
    }
}
