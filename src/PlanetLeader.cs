using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using CrashReporterDotNET;



namespace Predestination
{
    [System.Serializable] public class PlanetLeader 
    {
        #region Declarations
		//Serialisable data

		//Name, description and icon image of the leader
		public string name;
		public string description;
		//Technology prerequisite to have leader
		public string technology;
		//Race required to hire leader
		public Race.Archetype archetype; //Which race type is allowed to hire one of these guys
		public bool archetypeRestriction;
		//Trait that is required to hire leader
		public string traitRestriction;
		//Name of image file for this leader
		public string imageName;
		//Cost to hire leader
		public int costToHire;
		//Cost to pay leader every turn
		public int costPerTurn;
		//Images to display stats
		[System.NonSerialized] public static Dictionary<PlanetLeaderStatType, ColouredUIElement> StatImages;
		//Text to desribe stats
		[System.NonSerialized] public static Dictionary<PlanetLeaderStatType, string> StatText;

		//List of stats improved by this leader
		public List<PlanetLeaderStatType> stats; //List of all stats
		public List<float> statFlatBonus; //Flat value of each stat bonus
		public List<float> statPerLevel; //Value per level of each stat bonus
		//Value table filled every turn with true leader bonus taking level into account
		public List<float> statTotal;
	
		//The current AI race that owns the leader
		public int owner;
		//The current experience and level of the leader
		public int level;
		public int xp;
		//The earliest turn that this leader can be hired
		public int earliestTurn;
		#endregion Declarations

		//The Planet Leader stat bonus types
		public enum PlanetLeaderStatType
		{
			NONE,
			metal,
			researchPerTurn,
			food,
			energyBonusPercentage,
			taxBonusPercentage,
			metalBonusPercentage,
			researchBonusPercentage,
			foodBonusPercentage,
			shipyardBuildCapacity,
			groundCombatBonus,
			groundCombatMarines,
			cityShieldEfficiency,
			groundCannonStrength,
			moneyPerTurn,
			diplomacyFactor,
			spyKill,
			spyDefense,
			moraleIncrease,
			securityIncrease,
			healthIncrease,
			moraleDecrease,
			securityDecrease,
			healthDecrease,
			populationGrowthRate
		};

		//Default constructor (for serialisation)
		private PlanetLeader() {}
		/// <summary>
		/// The four stat lists are parallel and indexed together, so every list must be created
		/// here for the UpdateStats call below, which runs while the lists are still empty.
		/// </summary>
		public PlanetLeader(string nameIn, string descriptionIn)
		{
			name = nameIn;
			description = descriptionIn;
			stats = new List<PlanetLeaderStatType>();
			statFlatBonus = new List<float>();
			statPerLevel = new List<float>();
			statTotal = new List<float>();
			UpdateStats();
		}

		//Method for adding experience to leader
		public void AddXP(int xpToAdd)
		{
			// No lower bound is applied, so negative input can lower xp and, after truncation
			// toward zero, the level.
			xp += xpToAdd;
			UpdateStats();
		}

		//Method for adding a stat to leader
		public void AddStat(PlanetLeaderStatType type, float flatBonus, float perLevelBonus)
		{
			// All four lists grow together to keep one index per stat. The new total stays 0 until
			// UpdateStats runs.
			stats.Add(type);
			statFlatBonus.Add(flatBonus);
			statPerLevel.Add(perLevelBonus);
			statTotal.Add(0);
		}

		//Method for updating table
		public void UpdateStats()
		{
			//Update the level and experience level first
			xp = Math.Min(xp, 1000);
			// xp is capped at 1000, so level is 0 to 10 for non-negative xp. For example, xp 720
			// gives level 7.
			level = (int)(xp / 100.0f);
			//Update all the total stat values
			for (int i = 0; i < stats.Count; i++)
			{
				// The totals are rebuilt from the base values each call, so the 50% bonus below
				// never compounds. For example, flat 2, per level 1 and level 7 give 9.
				statTotal[i] = statFlatBonus[i] + (statPerLevel[i] * level);
			}            
			//If leader is owned by a race, increase stats by 50% if race has the trait that says so
			if (owner >= 0)
			{
				// owner defaults to 0 if never assigned, so race 0's trait applies unless owner is
				// set negative.
				if (Level.races != null && Level.races.Count > owner)
				{
					if (Level.races[owner].enableApprenticeship == true)
					{
						for (int i = 0; i < stats.Count; i++)
						{
							// A total of 9 becomes 13.5.
							statTotal[i] = statTotal[i] + (statTotal[i] / 2.0f);
						}
					}
				}
			}
        }

		//Method for getting the value of a stat, taking leader bonuses into account
		public float FetchStat(PlanetLeaderStatType type)
		{
			// Totals are refreshed on each read. Only the first entry of the type counts, and a
			// missing type returns 0.
			UpdateStats();
			for (int i = 0; i < stats.Count; i++)
			{
				if (stats[i] == type)
				{
					return statTotal[i];
				}
			}
			return 0;
		}

        //Method to return the texture associated with this leader
        internal Texture2D Image()
        {
            // Leaders share the captain portrait pool, so ShipCaptain.Initialise must run before
            // this. A missing name throws KeyNotFoundException.
            return ShipCaptain.imagePool[imageName];
        }

        //Method to initialise the class
        public static void Initialise()
		{
			//Set up all the stat images
			StatImages = new Dictionary<PlanetLeaderStatType, ColouredUIElement>();
			StatText = new Dictionary<PlanetLeaderStatType, string>();
			foreach (PlanetLeaderStatType type in (Enum.GetValues(typeof(PlanetLeaderStatType))))
			{
				//Create the new image and add it to the dictionary
				ColouredUIElement image = new ColouredUIElement("", "CommanderStatIcons\\" + type.ToString(), "CommanderStatIcons\\" + type.ToString(), 0, 0);
				//Add the relevant info to the info string
				string info = "";
				// Types with no line here, including NONE, keep the empty string. The decrease
				// types carry a leading minus in their text.
				if (type == PlanetLeaderStatType.cityShieldEfficiency) info = "+%bonus%% Shield Efficiency";
				if (type == PlanetLeaderStatType.diplomacyFactor) info = "+%bonus%% Empire Diplomacy";
				if (type == PlanetLeaderStatType.energyBonusPercentage) info = "+%bonus%% Energy Production";
				if (type == PlanetLeaderStatType.food) info = "+%bonus% Food per turn";
				if (type == PlanetLeaderStatType.foodBonusPercentage) info = "+%bonus%% Food Production";
				if (type == PlanetLeaderStatType.groundCannonStrength) info = "+%bonus%% Ground Cannon Damage";
				if (type == PlanetLeaderStatType.groundCombatBonus) info = "+%bonus% Ground Combat";
				if (type == PlanetLeaderStatType.groundCombatMarines) info = "+%bonus% Marines in each city";
				if (type == PlanetLeaderStatType.metal) info = "+%bonus% Metal per turn";
				if (type == PlanetLeaderStatType.metalBonusPercentage) info = "+%bonus%% Metal Production";
				if (type == PlanetLeaderStatType.moneyPerTurn) info = "+%bonus% BC per turn";
				if (type == PlanetLeaderStatType.researchPerTurn) info = "+%bonus% Research per turn";
				if (type == PlanetLeaderStatType.researchBonusPercentage) info = "+%bonus%% Research";
				if (type == PlanetLeaderStatType.shipyardBuildCapacity) info = "+%bonus% Shipyard Build Capacity";
				if (type == PlanetLeaderStatType.populationGrowthRate) info = "+%bonus%% Population Growth Rate";
				if (type == PlanetLeaderStatType.taxBonusPercentage) info = "+%bonus%% Tax Income";
				if (type == PlanetLeaderStatType.healthIncrease) info = "+%bonus%% Health Rating";
				if (type == PlanetLeaderStatType.moraleIncrease) info = "+%bonus%% Morale Rating";
				if (type == PlanetLeaderStatType.securityIncrease) info = "+%bonus%% Security Rating";
				if (type == PlanetLeaderStatType.spyDefense) info = "+%bonus%% Spy Defense";
				if (type == PlanetLeaderStatType.spyKill) info = "+%bonus% Spy Kill";
				if (type == PlanetLeaderStatType.healthDecrease) info = "-%bonus%% Health Rating";
				if (type == PlanetLeaderStatType.moraleDecrease) info = "-%bonus%% Morale Rating";
				if (type == PlanetLeaderStatType.securityDecrease) info = "-%bonus%% Security Rating";
				// Every enum value gets an entry, so lookups by any stat type succeed after
				// Initialise.
				StatImages.Add(type, image);
				StatText.Add(type, info);
			}
		}
    }
}
