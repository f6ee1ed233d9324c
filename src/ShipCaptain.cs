using System;
using System.IO;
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
 
	//This class defines a Ship Captain	
	[System.Serializable] public class ShipCaptain
	{
		#region Declarations
			//Serialisable data
		//Name and Description of captain
		public string name;
		public string description;
		//Technology prerequisite to have captain
		public string technology;
		//Race required to hire captain
		public Race.Archetype archetype; //Which race type is allowed to hire one of these guys
		public bool archetypeRestriction;
		//Trait that is required to hire captain
		public string traitRestriction;
		//Name of image file for this captain
		public string imageName;
		//Cost to hire captain
		public int costToHire;
		//Cost to pay captain every turn
		public int costPerTurn;
		//Pool of all Captain Portraits as textures
		[System.NonSerialized] public static Dictionary<string, Texture2D> imagePool;
		//Images to display stats
		[System.NonSerialized] public static Dictionary<ShipCaptainStatType, ColouredUIElement> StatImages;
		//Text to display stats
		[System.NonSerialized] public static Dictionary<ShipCaptainStatType, string> StatText;

		//List of stats improved by this captain
		public List<ShipCaptainStatType> stats; //List of all stats
		public List<float> statFlatBonus; //Flat value of each stat bonus
		public List<float> statPerLevel; //Value per level of each stat bonus
		//Value table filled every turn with true captain bonus taking level into account
		public List<float> statTotal;

		//The AI race that hired this captain
		public int owner;
		//The current experience and level of this captain
		public int level;
		public int xp;
		//The earliest turn that this captain can be hired
		public int earliestTurn;
		#endregion Declarations

		//The Ship Captain stat bonus types
		public enum ShipCaptainStatType
		{
			NONE,
			beamDamage,
			projectileDamage,
			droneDamage,
			missileDamage,
			bombDamage,
			ftlSpeed,
			dodgeChance,
			armourRegen,
			shieldRegen,
			armourHP,
			shieldHP,
			marineNumber,
			marineBonus,
			crewNumber,
			combatSpeed,
			diplomacyFactor,
			researchPerTurn,
			moneyPerTurn,
			reactiveStrikeDamage,
			missileSpeed,
			droneSpeed,
			beamRange,
			projectileRange,
			crewXPBonus
		};

		//Default constructor (for serialisation)
		private ShipCaptain() {}
		/// <summary>
		/// The four stat lists are parallel and indexed together, so every list must be created
		/// here for the UpdateStats call below, which runs while the lists are still empty.
		/// </summary>
		public ShipCaptain(string nameIn, string descriptionIn)
		{
			name = nameIn;
			description = descriptionIn;
			stats = new List<ShipCaptainStatType>();
			statFlatBonus = new List<float>();
			statPerLevel = new List<float>();
			statTotal = new List<float>();
			UpdateStats();
		}

		//Method for adding experience to captain
		public void AddXP(int xpToAdd)
		{
			// No lower bound is applied, so negative input can lower xp. The int cast in
			// UpdateStats truncates toward zero, so xp -150 gives level -1.
			xp += xpToAdd;
			UpdateStats();
		}

		//Method for adding a stat to captain
		public void AddStat(ShipCaptainStatType type, float flatBonus, float perLevelBonus)
		{
			// All four lists grow together to keep one index per stat. The new total stays 0 until
			// UpdateStats runs, and FetchStat runs it before reading.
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
			// xp is capped at 1000, so level is 0 to 10 for non-negative xp. For example, xp 350
			// gives level 3.
			level = (int)(xp / 100.0f);
			//Update all the total stat values
			for (int i = 0; i < stats.Count; i++)
			{
				// Each total is rebuilt from the flat and per-level values, so the 50% bonus below
				// never compounds across calls. For example, flat 5, per level 2 and level 3 give
				// 11.
				statTotal[i] = statFlatBonus[i] + (statPerLevel[i] * level);
			}
            //If captain is owned by a race, increase stats by 50% if race has the trait that says so
            if (owner >= 0)
            {
                // owner defaults to 0 when it is never assigned, so race 0's trait applies unless
                // owner is set negative. The count check avoids indexing past the race list.
                if (Level.races != null && Level.races.Count > owner)
                {
                    if (Level.races[owner].enableApprenticeship == true)
                    {
                        for (int i = 0; i < stats.Count; i++)
                        {
                            // A total of 11 becomes 16.5. Negative totals also grow 50% in
                            // magnitude.
                            statTotal[i] = statTotal[i] + (statTotal[i] / 2.0f);
                        }
                    }
                }
            }
        }

		//Method for getting the value of a stat, taking captain bonuses into account
		public float FetchStat(ShipCaptainStatType type, float bonus = 1f)
		{
			// This refreshes the totals on every read, so it also applies the xp cap and the
			// current owner's trait.
			UpdateStats();
			for (int i = 0; i < stats.Count; i++)
			{
				// Only the first entry of a given type is used. Later duplicates of that type are
				// ignored.
				if (stats[i] == type)
				{
					// bonus is a multiplier on the total. A type the captain lacks returns 0
					// whatever the bonus.
					return statTotal[i] * bonus;
				}
			}
			return 0;
		}

		//Method to return the texture associated with this captain
		internal Texture2D Image()
        {
            // The key is the portrait file name without ".png". An imageName not loaded by
            // Initialise throws KeyNotFoundException.
            return imagePool[imageName];
        }

		//Method to initialise the class
		public static void Initialise()
		{
            //Load the portraits into the dictionary
            imagePool = new Dictionary<string, Texture2D>();
            // This path is relative to the working directory, and GetFiles throws if the folder is
            // missing.
            List<string> filelist = new List<string>(System.IO.Directory.GetFiles("Content/CommanderPortraits/"));
            for (int i = 0; i < filelist.Count; i++)
            {
                // The match is case-sensitive, so ".PNG" files are not loaded.
                if (filelist[i].EndsWith(".png") == true)
                {
                    // This drops the directory and the last 4 characters. For example,
                    // "Content/CommanderPortraits/Ava.png" becomes "Ava".
                    string subPath = filelist[i].Substring(filelist[i].LastIndexOf("/") + 1, filelist[i].Length - (filelist[i].LastIndexOf("/") + 1) - 4);
                    imagePool.Add(subPath, Predestination.FromFile.Tex2D(filelist[i]));
                }
            }
			//Set up all the stat images
			StatImages = new Dictionary<ShipCaptainStatType, ColouredUIElement>();
			StatText = new Dictionary<ShipCaptainStatType, string>();
			foreach (ShipCaptainStatType type in (Enum.GetValues(typeof(ShipCaptainStatType))))
			{
				//Create the new image and add it to the dictionary
				ColouredUIElement image = new ColouredUIElement("", "CommanderStatIcons\\" + type.ToString(), "CommanderStatIcons\\" + type.ToString(), 0, 0);
				//Add the relevant info to the info string
				string info = "";
				// "%bonus%" is the placeholder for the value. Types with no line here, including
				// NONE, keep the empty string.
				if (type == ShipCaptainStatType.armourHP) info = "+%bonus%% Armour Hitpoints";
				if (type == ShipCaptainStatType.armourRegen) info = "+%bonus%% Armour Regeneration";
				if (type == ShipCaptainStatType.beamDamage) info = "+%bonus%% Beam Weapon Damage";
				if (type == ShipCaptainStatType.beamRange) info = "+%bonus% Beam Weapon Range";
				if (type == ShipCaptainStatType.bombDamage) info = "+%bonus%% Bomb Damage";
				if (type == ShipCaptainStatType.combatSpeed) info = "+%bonus% Combat Speed";
				if (type == ShipCaptainStatType.crewNumber) info = "+%bonus% Ship Crew";
				if (type == ShipCaptainStatType.crewXPBonus) info = "+%bonus% Crew XP After Battle";
				if (type == ShipCaptainStatType.diplomacyFactor) info = "+%bonus%% Empire Diplomacy";
				if (type == ShipCaptainStatType.dodgeChance) info = "+%bonus%% Dodge Chance";
				if (type == ShipCaptainStatType.droneDamage) info = "+%bonus%% Drone Damage";
				if (type == ShipCaptainStatType.droneSpeed) info = "+%bonus% Drone Speed";
				if (type == ShipCaptainStatType.ftlSpeed) info = "+%bonus% ly Per Turn in Warp";
				if (type == ShipCaptainStatType.marineBonus) info = "+%bonus% Marine Combat Rating";
				if (type == ShipCaptainStatType.marineNumber) info = "+%bonus% Additional Marines";
				if (type == ShipCaptainStatType.missileDamage) info = "+%bonus%% Missile Damage";
				if (type == ShipCaptainStatType.missileSpeed) info = "+%bonus% Missile Speed";
				if (type == ShipCaptainStatType.moneyPerTurn) info = "+%bonus% BC Per Turn";
				if (type == ShipCaptainStatType.projectileDamage) info = "+%bonus%% Projectile Weapon Damage";
				if (type == ShipCaptainStatType.projectileRange) info = "+%bonus% Projectile Weapon Range";
				if (type == ShipCaptainStatType.reactiveStrikeDamage) info = "+%bonus%% Reactive Strike Damage";
				if (type == ShipCaptainStatType.researchPerTurn) info = "+%bonus% Research Per Turn";
				if (type == ShipCaptainStatType.shieldHP) info = "+%bonus%% Shield Hitpoints";
				if (type == ShipCaptainStatType.shieldRegen) info = "+%bonus%% Shield Recharge";
				// Every enum value, NONE included, gets an entry, so lookups by any stat type
				// succeed after Initialise.
				StatImages.Add(type, image);
				StatText.Add(type, info);
			}
		}
    }
}
