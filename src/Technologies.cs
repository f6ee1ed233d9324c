/*
 * Models the research tree: a ResearchField holds eras, each era holds blocks, and each block
 * holds a fixed array of Technology slots. A Technology lists what it unlocks (buildings, modules,
 * weapons, effects, infrastructure), carries stat bonuses as the parallel lists stats and
 * statNumbers, and tracks its research and lock state. FetchStat totals bonuses for one tech or
 * for a list of techs. IsSameTech decides whether two techs match, by uniqueID when either has one
 * and otherwise by comparing their contents. ResearchField.Flatten lists every filled slot, and
 * AppendTech replaces techs of the same name or adds the tech to the first block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Predestination
{
    [Serializable]
    public class Technology  
    {
        public string name;
        public string description;
        public string basedescription;
        public List<string> buildings;
        public List<string> modules;
        public List<string> weapons;
        public List<string> effects;
        public Infrastructure infrastructure;

        /// <summary>
        /// Parallel to stats: the bonus of type stats[i] has the amount statNumbers[i]. The same
        /// Stat may appear more than once.
        /// </summary>
        public List<float> statNumbers;
        public List<Stat> stats;
        public bool revenant;


        public Rectangle buttonBounds;
        public int researchPoints;
        public int researchPointCost;
        public bool available;
        public bool locked;
        public bool lockedByTechPath;
        public bool tradeable;
        public List<int> techUnlocks;
        public int tempValue;
        public Race.Archetype raceLockRace;
        public bool raceLocked;
        
        public bool synergy;
        public bool improvement;
        public bool cantselectmanually;
        public bool temporal;
        public bool unique;
        /// <summary>
        /// When this has length zero, IsSameTech compares contents instead of IDs.
        /// </summary>
        public string uniqueID = "";
        

        /// <summary>
        /// Parameterless constructor that leaves every field at its default; Clone starts from it.
        /// </summary>
        private Technology() { }

        /// <summary>
        /// Adds the amounts of every entry whose stat matches, and returns 0 if none do. With stats
        /// [MoneyPerTurn, Morale, MoneyPerTurn] and numbers [5, 2, 3], MoneyPerTurn gives 8.
        /// statNumbers must be at least as long as stats.
        /// </summary>
        public float FetchStat(Stat whichStat)
        {
            float value = 0;
            for (int i = 0; i < stats.Count; i++)
            {
                if (stats[i] == whichStat)
                {
                    value += statNumbers[i];
                }
            }
            return value;
        }

        /// <summary>
        /// A new tech starts locked and unavailable, with all lists empty rather than null so
        /// callers can add to them at once; infrastructure stays null.
        /// </summary>
        public Technology(string techname)
        {
            available = false;
            synergy = false;
            techUnlocks = new List<int>();
            name = techname;
            locked = true;
            description = "";
            basedescription = "";
            buildings = new List<string>();
            effects = new List<string>();
            modules = new List<string>();
            weapons = new List<string>();
            stats = new List<Stat>();
            statNumbers = new List<float>();
            buttonBounds = new Rectangle(0, 0, 0, 0);
            uniqueID = "";
        }


        /// <summary>
        /// The four early checks mean that if either tech has a uniqueID, the result is simply
        /// whether the IDs are equal. For example, "A" against an empty ID gives false, and two
        /// empty IDs fall through to the content comparison.
        /// </summary>
        public static bool IsSameTech(Technology tech, Technology technology)
        {
            if (tech.uniqueID.Length > 0 && tech.uniqueID != technology.uniqueID)
            {
                return false;
            }
            if (technology.uniqueID.Length > 0 && tech.uniqueID != technology.uniqueID)
            {
                return false;
            }
            if (tech.uniqueID.Length > 0 && tech.uniqueID == technology.uniqueID)
            {
                return true;
            }
            if (technology.uniqueID.Length > 0 && tech.uniqueID == technology.uniqueID)
            {
                return true;
            }
            bool matchesExactly = false;
            // Content matching needs equal counts of effects, buildings, weapons, modules and
            // stats, then equal elements in the same order, so the same items in a different order
            // do not match. Name, description and cost are not compared.
            if (tech.effects.Count == technology.effects.Count && tech.buildings.Count == technology.buildings.Count && tech.weapons.Count == technology.weapons.Count && tech.modules.Count == technology.modules.Count && tech.stats.Count == technology.stats.Count)
            {
                matchesExactly = true;
                for (int i = 0; i < tech.effects.Count; i++)
                {
                    if (tech.effects[i] != technology.effects[i])
                    {
                        matchesExactly = false;
                    }
                }
                for (int i = 0; i < tech.stats.Count; i++)
                {
                    if (tech.stats[i] != technology.stats[i])
                    {
                        matchesExactly = false;
                    }
                }
                for (int i = 0; i < tech.statNumbers.Count; i++)
                {
                    if (tech.statNumbers[i] != technology.statNumbers[i])
                    {
                        matchesExactly = false;
                    }
                }
                for (int i = 0; i < tech.weapons.Count; i++)
                {
                    if (tech.weapons[i] != technology.weapons[i])
                    {
                        matchesExactly = false;
                    }
                }
                for (int i = 0; i < tech.modules.Count; i++)
                {
                    if (tech.modules[i] != technology.modules[i])
                    {
                        matchesExactly = false;
                    }
                }
                for (int i = 0; i < tech.buildings.Count; i++)
                {
                    if (tech.buildings[i] != technology.buildings[i])
                    {
                        matchesExactly = false;
                    }
                }
                // Infrastructure is compared by name only; two null infrastructures count as a
                // match.
                if (tech.infrastructure == null && technology.infrastructure != null)
                {
                    matchesExactly = false;
                }
                else if (tech.infrastructure != null && technology.infrastructure == null)
                {
                    matchesExactly = false;
                }
                else if (tech.infrastructure != null && technology.infrastructure != null)
                {
                    if (tech.infrastructure.name != technology.infrastructure.name)
                    {
                        matchesExactly = false;
                    }
                }
                if (tech.raceLocked != technology.raceLocked)
                {
                    matchesExactly = false;
                }
                // The race is compared only when both techs are race-locked.
                if (tech.raceLocked && technology.raceLocked && technology.raceLockRace != tech.raceLockRace)
                {
                    matchesExactly = false;
                }
                if (tech.cantselectmanually != technology.cantselectmanually)
                {
                    matchesExactly = false;
                }
            }
            return matchesExactly;
        }

        /// <summary>
        /// The kinds of bonus a tech can carry, used as keys in the stats list.
        /// </summary>
        public enum Stat
        {
            None,
            TaxPercentage,
            MoneyPerTurn,
            MetalPerTurn,
            FoodPerTurn,
            EnergyPerTurn,
            EnergyPerTurnPercentage,
            ResearchPerTurn,
            MetalPerTurnPercentage,
            FoodPerTurnPercentage,
            ResearchPerTurnPercentage,
            PopulationGrowthRatePercentage,
            GroundCombat,
            SpyBonus,
            ArmourHPPercentage,
            ShieldHPPercentage,
            ShieldRegenPercentage,
            ArmourRegenPercentage,
            LaserDamagePercentage,
            ProjectileDamagePercentage,
            MissileDamagePercentage,
            DroneDamagePercentage,
            GroundCannonDamagePercentage,
            ScoutSpeed,
            ScoutAdditional,
            FTLSpeed,
            ExtraSpy,
            Morale,
            Health,
            Security,
            PopulationCapBonus,
            CombatSpeed,
            CommandPoints,
            ShipyardBuildRate,
            SpyInfiltrationPerTurn,
            StarClaims,
            RevenantAttackDisable,
            MinusRevenantAttackSurvival,
            SensorRange,
            InfrastructureMaintenance
        }

        /// <summary>
        /// Totals one stat across a list of techs; an empty list gives 0.
        /// </summary>
        internal static float FetchStat(List<Technology> technology, Stat stat)
        {
            float value = 0;
            for (int i = 0; i < technology.Count; i++)
            {
                value += technology[i].FetchStat(stat);
            }
            return value;
        }

        /// <summary>
        /// Copies every field into a new instance. The list fields and infrastructure still refer
        /// to the same objects as the source, so adding a building to the clone's list also changes
        /// the original; the value-type fields are independent copies.
        /// </summary>
        internal Technology Clone()
        {
            Technology output = new Technology();
            output.name = name;
            output.description = description;
            output.basedescription = basedescription;
            output.buildings = buildings;
            output.modules = modules;
            output.weapons = weapons;
            output.effects = effects;
            output.infrastructure = infrastructure;
            output.statNumbers = statNumbers;
            output.stats = stats;
            output.revenant = revenant;
            output.buttonBounds = buttonBounds;
            output.researchPoints = researchPoints;
            output.researchPointCost = researchPointCost;
            output.available = available;
            output.locked = locked;
            output.lockedByTechPath = lockedByTechPath;
            output.tradeable = tradeable;
            output.techUnlocks = techUnlocks;
            output.tempValue = tempValue;
            output.raceLockRace = raceLockRace;
            output.raceLocked = raceLocked;
            output.synergy = synergy;
            output.improvement = improvement;
            output.cantselectmanually = cantselectmanually;
            output.temporal = temporal;
            output.unique = unique;
            output.uniqueID = uniqueID;
        
            return output;

        }
    }

    [Serializable]
    public class ResearchField
    {
        /// <summary>
        /// Ordered eras; Flatten and AppendTech treat eras[0].blocks[0] as the first slot area.
        /// </summary>
        public List<TechEra> eras;
        public string name;

        private ResearchField() { }

        public ResearchField(string fieldName)
        {
            name = fieldName;
            eras = new List<TechEra>();
        }

        /// <summary>
        /// Collects techs in era, then block, then slot order, skipping empty slots.
        /// </summary>
        internal List<Technology> Flatten()
        {
            List<Technology> flat = new List<Technology>();
            for(int i = 0; i<eras.Count; i++)
            {
                for (int j=0; j<eras[i].blocks.Count; j++)
                {
                    for (int k = 0; k<eras[i].blocks[j].technologies.Length; k++)
                    {
                        Technology tech = eras[i].blocks[j].technologies[k];
                        if (tech != null)
                        {
                            flat.Add(tech);
                        }
                    }
                }
            }

            return flat;
        }

        /// <summary>
        /// Searches every slot and replaces each named tech whose name equals the new tech's name.
        /// The search does not stop at the first match, so duplicates are all replaced.
        /// </summary>
        internal void AppendTech(Technology technology)
        {
            bool replacedTech = false;
            ResearchField rf = this;

            int era = -1;
            int blk = -1;
            int pos = -1;
            for (int e = 0; e < rf.eras.Count; e++)
            {
                era = e;
                for (int b = 0; b < rf.eras[e].blocks.Count; b++)
                {
                    blk = b;
                    for (int t = 0; t < rf.eras[e].blocks[b].technologies.Length; t++)
                    {
                        if (rf.eras[e].blocks[b].technologies[t] != null)
                        {
                            if (rf.eras[e].blocks[b].technologies[t].name != null && rf.eras[e].blocks[b].technologies[t].name.Length > 0)
                            {
                                pos = t;
                                if (rf.eras[e].blocks[b].technologies[t].name == technology.name)
                                {
                                    rf.eras[e].blocks[b].technologies[t] = technology;
                                    replacedTech = true;
                                }
                            }
                        }
                    }
                }
            }

            // With no match, the first block of the first era is grown by one slot and the tech is
            // put at the end. That block can therefore hold more than six entries. At least one
            // era with one block must exist, or the indexing throws.
            if (replacedTech == false)
            {
                Technology[] newArr = new Technology[rf.eras[0].blocks[0].technologies.Length+1];
                for (int i = 0; i < rf.eras[0].blocks[0].technologies.Length; i++)
                {
                    newArr[i] = rf.eras[0].blocks[0].technologies[i];
                }
                newArr[newArr.Length-1] = technology;
                rf.eras[0].blocks[0].technologies = newArr;
            }
        }
    }

    [Serializable]
    public class TechEra
    {
        public string name;
        public List<TechBlock> blocks;
        private TechEra() { }

        public TechEra(string eraName)
        {
            name = eraName;
            blocks = new List<TechBlock>();
        }
    }

    [Serializable]
    public class TechBlock
    {
        /// <summary>
        /// Fixed slots, which may be null; Flatten skips null slots and AppendTech grows only the
        /// first block.
        /// </summary>
        public Technology[] technologies;

        public TechBlock()
        {
            // A new block has six empty slots.
            technologies = new Technology[6];
        }

        /// <summary>
        /// Writes into the given slot and overwrites anything already there. position must be
        /// within the array bounds, or an IndexOutOfRangeException is thrown.
        /// </summary>
        public void AddTechnology(Technology tech, int position)
        {
            technologies[position] = tech;
        }
    }
}
