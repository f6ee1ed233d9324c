/*
 * Builds crew members for a race, choosing elite or standard status, role, name and starting XP,
 * and keeps the level derived from XP. Elite names come from a static pool that Initialise loads
 * from a content text file. A parallel list of taken flags means a drawn name is skipped until
 * ResetNameUsage clears them. Initialise must run before any elite member is built, because
 * GenerateEliteName walks both lists. Standard names, and elite ones once the pool is used up,
 * come from the race's leader-name generator.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.IO;

namespace Predestination
{
    [Serializable]
    public class CrewMember
    {
        public enum CrewType { Crewman, Soldier, Scientist, Engineer, Civilian };

        public int currentXP;
        public int maximumXP;
        public int level;
        public bool elite;
        public string name;
        public int owner;
        public CrewType type;

        static string eliteNameFile = "Ship Crew Elite Names.txt";
        static List<string> eliteCrewMemberNames;
        static List<bool> eliteCrewMemberNamesTaken;


        static Random rand;

        public CrewMember(int ownerRace, double chance)
        {

            this.owner = ownerRace;

            // A member is elite when chance is below the owner race's eliteCrewChance. With a rate
            // of 0.1, a chance of 0.05 is elite and a chance of 0.1 is not.
            if (chance < Level.races[owner].eliteCrewChance)
            {
                this.elite = true;
                this.type = CrewType.Soldier;
                // Below 0.3 gives Engineer, 0.3 to 0.6 gives Scientist, and anything else keeps
                // the Soldier default, a 30/30/40 percent split.
                double roll = Shared.random.NextDouble();
                if (roll < 0.3)
                {
                    this.type = CrewType.Engineer;
                }
                else if (roll < 0.6)
                {
                    this.type = CrewType.Scientist;
                }
                this.name = GenerateEliteName(Level.races[ownerRace],  type); // Name generator!
                if (Level.races[ownerRace].revenant)
                {
                    name = "???";
                }

                // Elite members start at 500 of 900 XP, which is level 5 with a ceiling of level
                // 9.
                this.maximumXP = 900;
                this.currentXP = 500;
            }
            else
            {
                this.elite = false;
                this.type = CrewType.Crewman;
                if (Shared.random.NextDouble()<0.5)
                {
                    this.type = CrewType.Civilian;
                }
                this.name = GenerateStandardName(Level.races[ownerRace], type); // Name generator!
                if (Level.races[ownerRace].revenant)
                {
                    name = "???";
                }

                this.maximumXP = 500;
                this.currentXP = 0;
            }

            RefreshLevel();
        }

        void RefreshLevel()
        {
            // Level is whole hundreds of XP, truncated: 499 gives 4 and 500 gives 5.
            this.level = (int)(this.currentXP / 100f);
        }

        public void AddXP(int XPGained)
        {
            this.currentXP += XPGained;

            // Only the upper bound is clamped. A standard member at 450 gaining 120 stops at 500
            // rather than 570.
            if (this.currentXP > this.maximumXP)
            {
                this.currentXP = this.maximumXP;
            }

            RefreshLevel();
        }

        public void AddRandXP(int minXP, int maxXP)
        {
            // Next excludes its upper bound, so adding one makes maxXP reachable: (10, 20) yields
            // 10 to 20 inclusive.
            this.AddXP(Shared.random.Next(minXP, maxXP + 1));
            RefreshLevel();
        }

        public static void Initialise()
        {
            string contentDir = Shared.Content.RootDirectory;

            eliteCrewMemberNames = LoadCrewNamesFromFile(Path.Combine(contentDir, eliteNameFile));

            ResetNameUsage(1104);
        }

        public static void ResetNameUsage(int seed)
        {
            rand = new Random(seed);

            eliteCrewMemberNamesTaken = new List<bool>(new bool[eliteCrewMemberNames.Count]);
        }

        static List<string> LoadCrewNamesFromFile(string filePath)
        {
            List<string> info;
            string[] infoArray;
            string infoString;
            char[] splitChar = { '†' };

            infoString = File.ReadAllText(filePath);

            // Newlines, carriage returns, tabs, semicolons and commas all become the one
            // separator. Spaces are kept, so they stay part of a name.
            infoString = infoString.Replace("\n", "†");
            infoString = infoString.Replace("\r", "†");
            infoString = infoString.Replace("\t", "†");
            infoString = infoString.Replace(";", "†");
            infoString = infoString.Replace(",", "†");

            // Each pass shortens runs of separators, and RemoveEmptyEntries drops any empties that
            // remain. "Ann;Bob\r\nCy" becomes "Ann†Bob††Cy", then "Ann†Bob†Cy", then the list Ann,
            // Bob, Cy.
            infoString = infoString.Replace("††", "†");
            infoString = infoString.Replace("††", "†");
            infoString = infoString.Replace("††", "†");
            infoString = infoString.Replace("††", "†");
            infoString = infoString.Replace("††", "†");

            infoArray = infoString.Split(splitChar, StringSplitOptions.RemoveEmptyEntries);

            info = new List<string>(infoArray);

            return info;
        }

        public static string GenerateStandardName(Race race, CrewType type)
        {
            // Maps the role to the race's leader-name category: Civilian 0, Engineer or Scientist
            // 1, and Crewman or Soldier 2.
            int leaderType = 2;

            if ((type == CrewType.Engineer) || (type == CrewType.Scientist))
            {
                leaderType = 1;
            }
            if (type == CrewType.Civilian)
            {
                leaderType = 0;
            }

            return race.GenerateLeaderName(leaderType);
        }

        public static string GenerateEliteName(Race race, CrewType type)
        {
            List<string> options = new List<string>();

            for (int i = 0; i < eliteCrewMemberNames.Count; i++)
            {
                if (!eliteCrewMemberNamesTaken[i])
                {
                    options.Add(eliteCrewMemberNames[i]);
                }
            }

            if (options.Count > 0)
            {
                int selected = Shared.random.Next(0, options.Count);
                // The random pick is mapped back to its position in the full list so its taken
                // flag can be set. IndexOf finds the first entry with that text.
                int index = eliteCrewMemberNames.IndexOf(options[selected]);
                eliteCrewMemberNamesTaken[index] = true;
                return eliteCrewMemberNames[index];
            }
            else
            {
                return GenerateStandardName(race, type);
            }
        }


    }
}
