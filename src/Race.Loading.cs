/*
 * Loads each race's data from its folder under Content/Races and rewires research fields from text
 * files. The static initialisers fill shared dictionaries keyed by race folder name: premade ship
 * designs, part models with shader settings, diplomacy messages, and images with screen layout.
 * Instance methods then read from those dictionaries, so InitialiseImages must run before
 * LoadImages, and InitialiseModels must run before AddMissionModelsToRace for the same race. The
 * text parsers share one scheme: line breaks become '†', tabs and spaces around '=' are removed,
 * and each line is split into a key and a value on '='. The research helpers either replace named
 * techs in place, overlay one field's slots onto another's, or append techs to a field.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Predestination
{
    public partial class Race
    {
        /// <summary>
        /// Swaps techs in an existing field for techs loaded from replacementFile, following a list
        /// of "oldName=newName" lines in replacementInstructions + ".txt". Each replacement takes
        /// over the slot and the research state of the tech it replaces. Nothing changes if the
        /// instruction file is missing or the replacement field fails to load.
        /// </summary>
        public static void ReplaceTechsInField(ResearchField field, string replacementInstructions, string replacementFile, Race race, int maxEra)
        {
            // ".txt" is appended only to the instructions path; replacementFile is passed on
            // unchanged to LoadResearchFieldFromFile.
            if (File.Exists(replacementInstructions + ".txt"))
            {
                ResearchField newTechField = LoadResearchFieldFromFile(replacementFile, "", maxEra, true, race);
                if (newTechField == null)
                {
                    return;
                }
                // Flattening removes era and block positions, so a replacement tech is found by
                // name alone, wherever it sits in its own field.
                List<Technology> technologiesToInsert = newTechField.Flatten();
                string input = File.ReadAllText(replacementInstructions + ".txt");
                // Only " = " and " =" are collapsed, so a space that follows '=' without one
                // before it stays at the start of the new name and prevents it from matching.
                input = input.Replace(" = ", "=");
                input = input.Replace(" = ", "=");
                input = input.Replace(" =", "=");
                input = input.Replace("\r", "†");
                input = input.Replace("\r", "†");
                input = input.Replace("\n", "†");
                input = input.Replace("\n", "†");
                input = input.Replace("\t", "");
                input = input.Replace("\t", "");
                // Each pass roughly halves a run of '†'. For example, "a\r\n\r\nb" becomes
                // "a††††b", then "a††b", then "a†b". Longer runs leave empty entries, and the
                // length check below skips them.
                input = input.Replace("††", "†");
                input = input.Replace("††", "†");
                string[] split = input.Split('†');
                List<string> modificationTech = new List<string>();
                List<string> modificationName = new List<string>();
                for (int i = 0; i < split.Length; i++)
                {
                    // Blank lines, '#' lines and '//' lines are skipped. Any other line needs an
                    // '=', or bits[1] throws IndexOutOfRangeException.
                    if (split[i].Length > 0 && !split[i].StartsWith("#") && !split[i].StartsWith("//"))
                    {
                        string[] bits = split[i].Split('=');
                        // Both names are lower-cased, so matching against tech names is
                        // case-insensitive.
                        modificationTech.Add(bits[0].ToLowerInvariant());
                        modificationName.Add(bits[1].ToLowerInvariant());
                    }

                }
                // An instruction file with no usable lines leaves the field untouched.
                if (modificationTech.Count > 0)
                {
                    for (int i = 0; i < field.eras.Count; i++)
                    {
                        for (int j = 0; j < field.eras[i].blocks.Count; j++)
                        {
                            // Null slots are empty positions in a block and are passed over.
                            for (int k = 0; k < field.eras[i].blocks[j].technologies.Length; k++)
                            {
                                Technology t = field.eras[i].blocks[j].technologies[k];
                                if (t != null)
                                {
                                    if (modificationTech.Contains(t.name.ToLowerInvariant()))
                                    {
                                        // IndexOf returns the first entry, so if an old name is
                                        // listed twice, the first line for it wins.
                                        string newName = modificationName[modificationTech.IndexOf(t.name.ToLowerInvariant())];
                                        // The whole flattened list is scanned without stopping. If
                                        // several replacement techs share the target name, the
                                        // last one ends up in the slot.
                                        for (int l = 0; l < technologiesToInsert.Count; l++)
                                        {
                                            if (technologiesToInsert[l].name.ToLowerInvariant() == newName)
                                            {
                                                //We have a match! Insert it!
                                                field.eras[i].blocks[j].technologies[k] = technologiesToInsert[l];
                                                // The inserted tech inherits the replaced tech's
                                                // cost, progress, unlocks, availability, lock flags,
                                                // improvement, manual-selection and trade flags.
                                                // Only its name and any fields not listed here come
                                                // from the replacement file.
                                                field.eras[i].blocks[j].technologies[k].researchPointCost = t.researchPointCost;
                                                field.eras[i].blocks[j].technologies[k].researchPoints = t.researchPoints;
                                                field.eras[i].blocks[j].technologies[k].techUnlocks = t.techUnlocks;
                                                field.eras[i].blocks[j].technologies[k].available = t.available;
                                                field.eras[i].blocks[j].technologies[k].lockedByTechPath = t.lockedByTechPath;
                                                field.eras[i].blocks[j].technologies[k].locked = t.locked;
                                                field.eras[i].blocks[j].technologies[k].improvement = t.improvement;
                                                field.eras[i].blocks[j].technologies[k].cantselectmanually = t.cantselectmanually;
                                                field.eras[i].blocks[j].technologies[k].tradeable = t.tradeable;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Overlays modifications onto field slot by slot, at the same era, block and slot indices.
        /// It returns field after changing it in place. If either argument is null, the other one
        /// is returned unchanged.
        /// </summary>
        private static ResearchField MergeResearchFields(ResearchField field, ResearchField modifications)
        {
            if (modifications == null)
            {
                return field;
            }
            if (field == null)
            {
                return modifications;
            }
            // Indices come from modifications, so field must have at least as many eras, blocks
            // per era and slots per block. Otherwise an index throws.
            for (int i = 0; i < modifications.eras.Count; i++)
            {
                for (int j = 0; j < modifications.eras[i].blocks.Count; j++)
                {
                    //Merge Techs
                    for (int k = 0; k < modifications.eras[i].blocks[j].technologies.Length; k++)
                    {
                        // A null slot in modifications leaves the matching slot in field as it
                        // was.
                        if (modifications.eras[i].blocks[j].technologies[k] != null)
                        {
                            // "Blank" empties the target slot. "BlankMERGE" places the tech and
                            // renames it "Blank", so the slot holds a tech named Blank instead of
                            // null. Any other name overwrites the target slot.
                            if (modifications.eras[i].blocks[j].technologies[k].name == "Blank")
                            {
                                //    Set to null
                                field.eras[i].blocks[j].technologies[k] = null;
                            }
                            else if (modifications.eras[i].blocks[j].technologies[k].name == "BlankMERGE")
                            {
                                //    Replace in target with this one, renamed to Blank
                                field.eras[i].blocks[j].technologies[k] = modifications.eras[i].blocks[j].technologies[k];
                                field.eras[i].blocks[j].technologies[k].name = "Blank";
                            }
                            else
                            {
                                //Replace in target with this one
                                field.eras[i].blocks[j].technologies[k] = modifications.eras[i].blocks[j].technologies[k];
                            }
                        }
                    }
                }
            }
            return field;
        }

        /// <summary>
        /// Hands each non-null, non-"Blank" tech in modifications to field.AppendTech. It visits
        /// them in era, block, slot order, so their positions matter only for the order of the
        /// calls. It returns field, or the other argument when one is null.
        /// </summary>
        private static ResearchField AppendResearchFields(ResearchField field, ResearchField modifications)
        {
            if (modifications == null)
            {
                return field;
            }
            if (field == null)
            {
                return modifications;
            }
            for (int i = 0; i < modifications.eras.Count; i++)
            {
                for (int j = 0; j < modifications.eras[i].blocks.Count; j++)
                {
                    //Append Techs
                    for (int k = 0; k < modifications.eras[i].blocks[j].technologies.Length; k++)
                    {
                        if (modifications.eras[i].blocks[j].technologies[k] != null)
                        {
                            if (modifications.eras[i].blocks[j].technologies[k].name != "Blank")
                            {
                                field.AppendTech(modifications.eras[i].blocks[j].technologies[k]);
                            }
                        }
                    }
                }
            }
            return field;
        }

        /// <summary>
        /// Reads Content/Races/&lt;name&gt;/ai.txt into this race's AI tuning fields. A missing
        /// file makes ReadAllText throw. Keys are matched exactly and case-sensitively, and unknown
        /// keys are ignored.
        /// </summary>
        public void LoadAISettings()
        {
            string path = "Content/Races/" + this.name + "/ai.txt";
            string input = File.ReadAllText(path);
            input = input.Replace(" = ", "=");
            input = input.Replace(" = ", "=");
            input = input.Replace(" =", "=");
            input = input.Replace("\r", "†");
            input = input.Replace("\r", "†");
            input = input.Replace("\n", "†");
            input = input.Replace("\n", "†");
            input = input.Replace("\t", "");
            input = input.Replace("\t", "");
            input = input.Replace("††", "†");
            input = input.Replace("††", "†");
            // Unlike the research parser, empty entries are not filtered out here. An empty entry
            // splits to a single "" key, which matches nothing, so bits[1] is never read for it.
            string[] split = input.Split('†');
            for (int i = 0; i < split.Length; i++)
            {
                if (!split[i].StartsWith("#") && !split[i].StartsWith("//"))
                {
                    string[] bits = split[i].Split('=');
                    if (bits[0] == "ai")
                    {
                        // On failure, TryParse writes the default value into the field. A bad
                        // value therefore sets the setting to false or 0 rather than leaving the
                        // earlier value in place.
                        bool.TryParse(bits[1], out this.canBeRolledAsAI);
                    }
                    else if (bits[0] == "AIFleetCombatAttackSimulations")
                    {
                        // NumberStyles.Any with the invariant culture means "1.5" parses the same
                        // on every machine locale.
                        int.TryParse(bits[1], NumberStyles.Any, CultureInfo.InvariantCulture, out this.AIFleetCombatAttackSimulations);
                    }
                    else if (bits[0] == "AIFleetCombatShieldFactor")
                    {
                        float.TryParse(bits[1], NumberStyles.Any, CultureInfo.InvariantCulture, out this.AIFleetCombatShieldFactor);
                    }
                    else if (bits[0] == "AIFleetCombatArmourFactor")
                    {
                        float.TryParse(bits[1], NumberStyles.Any, CultureInfo.InvariantCulture, out this.AIFleetCombatArmourFactor);
                    }
                    else if (bits[0] == "AIFleetCombatDeathFactor")
                    {
                        float.TryParse(bits[1], NumberStyles.Any, CultureInfo.InvariantCulture, out this.AIFleetCombatDeathFactor);
                    }
                    else if (bits[0] == "AIFleetCombatReactiveStrikeFactor")
                    {
                        float.TryParse(bits[1], NumberStyles.Any, CultureInfo.InvariantCulture, out this.AIFleetCombatReactiveStrikeFactor);
                    }
                    else if (bits[0] == "AIFleetCombatMovingIntoFireRangeFactor")
                    {
                        float.TryParse(bits[1], NumberStyles.Any, CultureInfo.InvariantCulture, out this.AIFleetCombatMovingIntoFireRangeFactor);
                    }
                    else if (bits[0] == "AIFleetCombatDistanceFactor")
                    {
                        float.TryParse(bits[1], NumberStyles.Any, CultureInfo.InvariantCulture, out this.AIFleetCombatDistanceFactor);
                    }
                    else if (bits[0] == "AIFleetCombatRecklessFactor")
                    {
                        float.TryParse(bits[1], NumberStyles.Any, CultureInfo.InvariantCulture, out this.AIFleetCombatRecklessFactor);
                    }
                    else if (bits[0] == "AIFleetCombatSafetyFactor")
                    {
                        float.TryParse(bits[1], NumberStyles.Any, CultureInfo.InvariantCulture, out this.AIFleetCombatSafetyFactor);
                    }
                    else if (bits[0] == "AIOnlyColonisesScannedPlanets")
                    {
                        // Flag keys never read a value. The key alone sets the flag true, even
                        // when written as "AIPrefersBeams=false". This method never sets these
                        // flags back to false.
                        this.AIOnlyColonisesScannedPlanets = true;
                    }
                    else if (bits[0] == "AIPrefersCapturingPlanets")
                    {
                        this.AIPrefersCapturingPlanets = true;
                    }
                    else if (bits[0] == "AICanFireWarpMissiles")
                    {
                        this.AICanFireWarpMissiles = true;
                    }
                    else if (bits[0] == "AIPrefersBeams")
                    {
                        this.AIPrefersBeams = true;
                    }
                    else if (bits[0] == "AIPrefersMissiles")
                    {
                        this.AIPrefersMissiles = true;
                    }
                    else if (bits[0] == "AIPrefersProjectiles")
                    {
                        this.AIPrefersProjectiles = true;
                    }
                    else if (bits[0] == "AIPrefersDrones")
                    {
                        this.AIPrefersDrones = true;
                    }
                    else if (bits[0] == "AIPrefersShields")
                    {
                        this.AIPrefersShields = true;
                    }
                    else if (bits[0] == "AIPrefersSpeed")
                    {
                       this.AIPrefersSpeed = true;
                    }
                    else if (bits[0] == "AIPrefersSmallerShips")
                    {
                        this.AIPrefersSmallerShips = true;
                    }
                    else if (bits[0] == "AIPrefersLargerShips")
                    {
                        this.AIPrefersLargerShips = true;
                    }
                    else if (bits[0] == "AIIgnoresTerritorialClaims")
                    {
                        this.AIIgnoresTerritorialClaims = true;
                    }
                    else if (bits[0] == "AIIgnoresHalfTerritorialClaims")
                    {
                        this.AIIgnoresHalfTerritorialClaims = true;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds racePreMadeShipDesigns from scratch. It adds one list per race folder, keyed by
        /// folder name.
        /// </summary>
        public static void InitialiseDefaultShipDesigns()
        {
            racePreMadeShipDesigns = new Dictionary<string, List<ModularShip>>();
            //For each one of those races, load the preset ship designs
            string[] directories = Directory.GetDirectories("Content/Races/");
            for (int i = 0; i < directories.Length; i++)
            {
                // GetDirectories returns paths that start with the "Content/Races/" argument, so
                // removing that prefix leaves the bare folder name.
                string raceName = directories[i].Replace("Content/Races/", "");
                string effectiveRaceName = raceName;
                // The override file's whole content is used as a folder name. It is not trimmed,
                // so a trailing newline would become part of the path.
                string useModels = directories[i] + "/useModelsOverride.txt";
                if (File.Exists(useModels))
                {
                    effectiveRaceName = File.ReadAllText(useModels);
                }
                List<ModularShip> designs = new List<ModularShip>();
                string saveFilePath = directories[i].Replace("Content/Races/", "");
                // Defaults load unless a real mission sets dontUseDefaultShipDesigns. With no
                // mission, the first operand is true and short-circuits, so the null mission is
                // never dereferenced. A mission that is not real also loads defaults.
                if (!(Level.singleplayerMission != null && Level.singleplayerMission.realMission) || !Level.singleplayerMission.dontUseDefaultShipDesigns)
                {
                    // Design files come from the effective race folder, which may be an override.
                    // They are loaded under saveFilePath, which is always the race's own folder
                    // name.
                    List<string> trials = new List<string>(Directory.GetFiles("Content/Races/" + effectiveRaceName + "/PremadeShipDesigns/", "*.ship"));
                    for (int j = 0; j < trials.Count; j++)
                    {
                        // Load results that are null are dropped, so a design file that fails to
                        // load is skipped.
                        ModularShip design = ModularShip.Load(trials[j], saveFilePath);
                        if (design != null)
                        {
                            designs.Add(design);
                        }
                    }
                }
                // Mission designs are appended after the defaults without removing duplicates, so
                // a design present in both places appears twice.
                if (Level.singleplayerMission != null && Level.singleplayerMission.realMission)
                {
                    string missionPath = Level.singleplayerMission.directory + "/Ship Designs/" + effectiveRaceName + "/PremadeShipDesigns/";
                    if (Directory.Exists(missionPath))
                    {
                        List<string> trials2 = new List<string>(Directory.GetFiles(missionPath, "*.ship"));
                        for (int j = 0; j < trials2.Count; j++)
                        {
                            ModularShip design = ModularShip.Load(trials2[j], saveFilePath);
                            if (design != null)
                            {
                                designs.Add(design);
                            }
                        }
                    }
                }
                racePreMadeShipDesigns.Add(saveFilePath, designs);
            }
        }

        /// <summary>
        /// Builds the RaceModels for one race, where i indexes the array that GetDirectories
        /// returns here. Callers must count races the same way. Add throws if that race was already
        /// initialised, so each index may be used only once per raceModels dictionary.
        /// </summary>
        public static void InitialiseModels(int i)
        {
            if (raceModels == null)
            {
                raceModels = new Dictionary<string, RaceModels>();
            }
            string[] directories = Directory.GetDirectories("Content/Races/");
            RaceModels rm = new RaceModels();
            string raceName = directories[i].Replace("Content/Races/", "");
            string racePathName = directories[i].Replace("Content/Races/", "");
            // Shader settings come from the race's own folder. Part models come from
            // effectiveRaceName, which useModelsOverride.txt can redirect.
            string effectiveRaceName = racePathName;
            string useModelsOverride = directories[i] + "/useModelsOverride.txt";
            string useShaderOverride = directories[i] + "/ShipShaderVariables.txt";
            string shaderData = "";

            if (File.Exists(useModelsOverride))
            {
                effectiveRaceName = File.ReadAllText(useModelsOverride);
            }
            if (File.Exists(useShaderOverride))
            {
                shaderData = File.ReadAllText(useShaderOverride);
            }

            // With no shader file the input is empty, every key misses, and all colour and vector
            // components stay 0. The other rm fields keep whatever RaceModels starts with.
            string input = shaderData;
            input = input.Replace("\t", "");
            input = input.Replace("\t", "");
            input = input.Replace("\t", "");
            input = input.Replace(" = ", "=");
            input = input.Replace("= ", "=");
            input = input.Replace(" =", "=");
            input = input.Replace("\r", "†");
            input = input.Replace("\r", "†");
            input = input.Replace("\r", "†");
            input = input.Replace("\n", "†");
            input = input.Replace("\n", "†");
            input = input.Replace("\n", "†");
            // Three passes collapse runs of up to eight '†' into one. This parser also strips "=
            // ", which the AI and research parsers do not.
            input = input.Replace("††", "†");
            input = input.Replace("††", "†");
            input = input.Replace("††", "†");
            float tempGlowPositiveR = 0;
            float tempGlowPositiveG = 0;
            float tempGlowPositiveB = 0;
            float tempGlowNegativeR = 0;
            float tempGlowNegativeG = 0;
            float tempGlowNegativeB = 0;
            float tempScrollColourR = 0f;
            float tempScrollColourG = 0f;
            float tempScrollColourB = 0f;
            float tempScrollColourA = 0f;
            float tempScrollVectorX = 0f;
            float tempScrollVectorY = 0f;
            string[] split = input.Split('†');
            for (int i2 = 0; i2 < split.Length; i2++)
            {
                // Only '//' marks a comment here; a '#' line is simply a key that matches nothing.
                // Every line that matches a key must contain '=', or bits[1] throws.
                if (!split[i2].StartsWith("//"))
                {
                    string[] bits = split[i2].Split('=');
                    // Keys are lower-cased before comparison, so "Noise Power" and "noise power"
                    // both match. Values are parsed as given.
                    if (bits[0].ToLowerInvariant() == "noise multiplier")
                    {
                        float.TryParse(bits[1], NumberStyles.Any, CultureInfo.InvariantCulture, out rm.noiseMult);
                    }
                    if (bits[0].ToLowerInvariant() == "noise multiplier after")
                    {
                        float.TryParse(bits[1], NumberStyles.Any, CultureInfo.InvariantCulture, out rm.noiseMultAfter);
                    }
                    if (bits[0].ToLowerInvariant() == "noise power")
                    {
                        float.TryParse(bits[1], NumberStyles.Any, CultureInfo.InvariantCulture, out rm.noisePow);
                    }
                    if (bits[0].ToLowerInvariant() == "noise speed")
                    {
                        float.TryParse(bits[1], NumberStyles.Any, CultureInfo.InvariantCulture, out rm.noiseSpeed);
                    }
                    if (bits[0].ToLowerInvariant() == "glow multiplier")
                    {
                        float.TryParse(bits[1], NumberStyles.Any, CultureInfo.InvariantCulture, out rm.glowMult);
                    }
                    if (bits[0].ToLowerInvariant() == "glow power")
                    {
                        float.TryParse(bits[1], NumberStyles.Any, CultureInfo.InvariantCulture, out rm.glowPow);
                    }
                    if (bits[0].ToLowerInvariant() == "glow multiplier after")
                    {
                        float.TryParse(bits[1], NumberStyles.Any, CultureInfo.InvariantCulture, out rm.glowMultAfter);
                    }
                    if (bits[0].ToLowerInvariant() == "glow offset per part")
                    {
                        float.TryParse(bits[1], NumberStyles.Any, CultureInfo.InvariantCulture, out rm.glowOffsetPerPart);
                    }
                    if (bits[0].ToLowerInvariant() == "glow positive r")
                    {
                        float.TryParse(bits[1], NumberStyles.Any, CultureInfo.InvariantCulture, out tempGlowPositiveR);
                    }
                    if (bits[0].ToLowerInvariant() == "glow negative r")
                    {
                        float.TryParse(bits[1], NumberStyles.Any, CultureInfo.InvariantCulture, out tempGlowNegativeR);
                    }
                    if (bits[0].ToLowerInvariant() == "glow positive g")
                    {
                        float.TryParse(bits[1], NumberStyles.Any, CultureInfo.InvariantCulture, out tempGlowPositiveG);
                    }
                    if (bits[0].ToLowerInvariant() == "glow negative g")
                    {
                        float.TryParse(bits[1], NumberStyles.Any, CultureInfo.InvariantCulture, out tempGlowNegativeG);
                    }
                    if (bits[0].ToLowerInvariant() == "glow positive b")
                    {
                        float.TryParse(bits[1], NumberStyles.Any, CultureInfo.InvariantCulture, out tempGlowPositiveB);
                    }
                    if (bits[0].ToLowerInvariant() == "glow negative b")
                    {
                        float.TryParse(bits[1], NumberStyles.Any, CultureInfo.InvariantCulture, out tempGlowNegativeB);
                    }
                    if (bits[0].ToLowerInvariant() == "pulse speed")
                    {
                        float.TryParse(bits[1], NumberStyles.Any, CultureInfo.InvariantCulture, out rm.pulseSpeed);
                    }
                    if (bits[0].ToLowerInvariant() == "pulse strength")
                    {
                        float.TryParse(bits[1], NumberStyles.Any, CultureInfo.InvariantCulture, out rm.pulseStrength);
                    }
                    if (bits[0].ToLowerInvariant() == "scroll colour r")
                    {
                        float.TryParse(bits[1], NumberStyles.Any, CultureInfo.InvariantCulture, out tempScrollColourR);
                    }
                    if (bits[0].ToLowerInvariant() == "scroll colour g")
                    {
                        float.TryParse(bits[1], NumberStyles.Any, CultureInfo.InvariantCulture, out tempScrollColourG);
                    }
                    if (bits[0].ToLowerInvariant() == "scroll colour b")
                    {
                        float.TryParse(bits[1], NumberStyles.Any, CultureInfo.InvariantCulture, out tempScrollColourB);
                    }
                    if (bits[0].ToLowerInvariant() == "scroll colour a")
                    {
                        float.TryParse(bits[1], NumberStyles.Any, CultureInfo.InvariantCulture, out tempScrollColourA);
                    }
                    if (bits[0].ToLowerInvariant() == "scroll vector x")
                    {
                        float.TryParse(bits[1], NumberStyles.Any, CultureInfo.InvariantCulture, out tempScrollVectorX);
                    }
                    if (bits[0].ToLowerInvariant() == "scroll vector y")
                    {
                        float.TryParse(bits[1], NumberStyles.Any, CultureInfo.InvariantCulture, out tempScrollVectorY);
                    }
                }
            }
            // Colour and vector components are gathered separately and built into structs only
            // after the loop, so each component can sit on its own line in any order.
            rm.glowPositive = new Vector3(tempGlowPositiveR, tempGlowPositiveG, tempGlowPositiveB);
            rm.glowNegative = new Vector3(tempGlowNegativeR, tempGlowNegativeG, tempGlowNegativeB);
            rm.scrollVector = new Vector2(tempScrollVectorX, tempScrollVectorY);
            // The float overload of Color takes channels as 0 to 1 fractions. If "scroll colour a"
            // is left out, alpha stays 0.
            rm.scrollColour = new Color(tempScrollColourR, tempScrollColourG, tempScrollColourB, tempScrollColourA);
            //Load default ship models
            List<string> allPartFolders = new List<string>(Directory.GetDirectories("Content/Races/" + effectiveRaceName + "/Ship Part Models/"));
            for (int j = 0; j < allPartFolders.Count; j++)
            {
                List<string> partFiles = new List<string>(Directory.GetFiles(allPartFolders[j], "*.dat"));
                for (int k = 0; k < partFiles.Count; k++)
                {
                    ModularShipPart part = null;
                    // A part load that throws is retried after one second, and again after another
                    // second. If the third attempt throws, the exception leaves this method and
                    // the race is not added to raceModels.
                    try
                    {
                        part = ModularShipPart.Load(partFiles[k], effectiveRaceName);
                    }
                    catch (Exception)
                    {
                        System.Threading.Thread.Sleep(1000);
                        try
                        {
                            part = ModularShipPart.Load(partFiles[k], effectiveRaceName);
                        }
                        catch (Exception)
                        {
                            System.Threading.Thread.Sleep(1000);
                            part = ModularShipPart.Load(partFiles[k], effectiveRaceName);
                        }
                    }
                    rm.shipParts.Add(part);
                }
            }
            // The dictionary key is the race's own folder name, even when the models came from an
            // override folder.
            raceModels.Add(raceName, rm);
        }

        /// <summary>
        /// Adds a real mission's extra part files to a race that is already in raceModels;
        /// otherwise the indexer throws KeyNotFoundException. It reads Level.singleplayerMission
        /// directly and does nothing outside a real mission.
        /// </summary>
        public static void AddMissionModelsToRace(string racename, SingleplayerMission mission)
        {
            RaceModels rm = Race.raceModels[racename];
            string folderName = racename;
            string useModelsOverride = "Content/Races/" + racename + "/useModelsOverride.txt";
            if (File.Exists(useModelsOverride))
            {
                folderName = File.ReadAllText(useModelsOverride);
            }
            // The folder name is first mapped through useModelsOverride.txt. Then "Revenants" is
            // mapped to "Renegades" before the mission path is built.
            if (folderName == "Revenants")
            {
                folderName = "Renegades";
            }
            if (Level.singleplayerMission != null && Level.singleplayerMission.realMission)
            {
                string missionPath = Level.singleplayerMission.directory + "/Ship Designs/" + folderName + "/Ship Part Data Files/";
                if (Directory.Exists(missionPath))
                {
                    List<string> partFiles = new List<string>(Directory.GetFiles(missionPath, "*.dat"));
                    for (int k = 0; k < partFiles.Count; k++)
                    {
                        bool alreadyContained = false;
                        ModularShipPart part = ModularShipPart.Load(partFiles[k], folderName);
                        // Names are compared case-insensitively against every part already in the
                        // list. Parts added earlier in this loop are in that list too, so
                        // duplicates inside the mission folder are skipped as well as ones
                        // matching the default models. The first part with a given name is the one
                        // kept.
                        for (int i = 0; i < rm.shipParts.Count; i++)
                        {
                            if (rm.shipParts[i].name.ToLowerInvariant() == part.name.ToLowerInvariant())
                            {
                                alreadyContained = true;
                            }
                        }
                        if (!alreadyContained)
                        {
                            rm.shipParts.Add(part);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Rebuilds raceMessages on every call. Every race folder must contain
        /// DiplomacyMessages.txt, or ReadAllLines throws partway through the loop.
        /// </summary>
        public static void InitialiseMessages()
        {
            raceMessages = new Dictionary<string, RaceMessages>();
            string[] directories = Directory.GetDirectories("Content/Races/");
            //For each one of those races, load the messages
            for (int i = 0; i < directories.Length; i++)
            {
                RaceMessages im = new RaceMessages();
                string raceName = directories[i].Replace("Content/Races/", "");
                string[] allLines = File.ReadAllLines("Content/Races/" + raceName + "/DiplomacyMessages.txt");
                im.LoadMessages(raceName, allLines);
                raceMessages.Add(raceName, im);
            }
        }

        public static void InitialiseImages()
        {
            // The static flag is set only after every race has loaded. If an asset load throws
            // partway, the flag stays false and the next call starts over with a new dictionary.
            if (RaceImages.initialised)
            {
                //We've already done this, don't reload them all.
                return;
            }
            raceImages = new Dictionary<string, RaceImages>();
            string[] directories = Directory.GetDirectories("Content/Races/");
            //For each one of those races, create new images
            for (int i = 0; i < directories.Length; i++)
            {
                string raceName = directories[i].Replace("Content/Races/", "");
                RaceImages im = new RaceImages();
                // Content manager asset paths use backslashes and no "Content" prefix, unlike the
                // File paths used elsewhere in this method.
                im.icon = Shared.Content.Load<Texture2D>("Races\\" + raceName + "\\icon.png");
                im.fleeticon = new ColouredUIElement("..\\..\\Races\\" + raceName + "\\fleeticon", 0, 0);
                im.smallhexDiplomat = new ColouredUIElement("", "..\\..\\Races\\" + raceName + "\\smallhexdiplomat", "", 0, 0);
                im.smallhexScientist = new ColouredUIElement("", "..\\..\\Races\\" + raceName + "\\smallhexscientist", "", 0, 0);
                im.smallhexSoldier = new ColouredUIElement("", "..\\..\\Races\\" + raceName + "\\smallhexsoldier", "", 0, 0);
                im.diplomacyHex = Shared.Content.Load<Texture2D>("Races\\" + raceName + "\\diplomathex.png");
                im.scientist = Shared.Content.Load<Texture2D>("Races\\" + raceName + "\\scientist.png");
                im.soldier = Shared.Content.Load<Texture2D>("Races\\" + raceName + "\\soldier.png");
                im.diplomat = Shared.Content.Load<Texture2D>("Races\\" + raceName + "\\diplomat.png");
                im.background = Shared.Content.Load<Texture2D>("Races\\" + raceName + "\\background.png");
                im.header = Shared.Content.Load<Texture2D>("Races\\" + raceName + "\\header.png");
                im.noiseTexture = Shared.Content.Load<Texture2D>("Races\\" + raceName + "\\noise.png");
                im.scrollTexture = Shared.Content.Load<Texture2D>("Races\\" + raceName + "\\scroll.png");
                im.shipEffect = Shared.Content.Load<Effect>("Races\\" + raceName + "\\Ships");
                //Load effects
                string effectString = File.ReadAllText("Content/Races/" + raceName + "/effect.txt");
                // All spaces and line breaks are removed before splitting, so effect names cannot
                // contain spaces. Fewer than 24 fields makes bits[pos++] throw.
                effectString = effectString.Replace(" ", "");
                effectString = effectString.Replace(" ", "");
                effectString = effectString.Replace("\r", "");
                effectString = effectString.Replace("\r", "");
                effectString = effectString.Replace("\n", "");
                effectString = effectString.Replace("\n", "");
                string[] bits = effectString.Split(';');
                int pos = 0;
                im.effectNameBackground = bits[pos++];
                im.effectNameCharacter = bits[pos++];
                float x = 0;
                float y = 0;
                float z = 0;
                // Each TryParse overwrites x, y or z, 0 on failure, so a value never carries over
                // from the previous vector.
                float.TryParse(bits[pos++], NumberStyles.Any, CultureInfo.InvariantCulture, out x);
                float.TryParse(bits[pos++], NumberStyles.Any, CultureInfo.InvariantCulture, out y);
                float.TryParse(bits[pos++], NumberStyles.Any, CultureInfo.InvariantCulture, out z);
                im.mainScreenBackgroundPos = new Vector3(x, y, z);
                float.TryParse(bits[pos++], NumberStyles.Any, CultureInfo.InvariantCulture, out x);
                float.TryParse(bits[pos++], NumberStyles.Any, CultureInfo.InvariantCulture, out y);
                float.TryParse(bits[pos++], NumberStyles.Any, CultureInfo.InvariantCulture, out z);
                im.mainScreenDiplomatPos = new Vector3(x, y, z);
                float.TryParse(bits[pos++], NumberStyles.Any, CultureInfo.InvariantCulture, out x);
                float.TryParse(bits[pos++], NumberStyles.Any, CultureInfo.InvariantCulture, out y);
                float.TryParse(bits[pos++], NumberStyles.Any, CultureInfo.InvariantCulture, out z);
                im.mainScreenScientistPos = new Vector3(x, y, z);
                float.TryParse(bits[pos++], NumberStyles.Any, CultureInfo.InvariantCulture, out x);
                float.TryParse(bits[pos++], NumberStyles.Any, CultureInfo.InvariantCulture, out y);
                float.TryParse(bits[pos++], NumberStyles.Any, CultureInfo.InvariantCulture, out z);
                im.mainScreenSoldierPos = new Vector3(x, y, z);
                float.TryParse(bits[pos++], NumberStyles.Any, CultureInfo.InvariantCulture, out x);
                float.TryParse(bits[pos++], NumberStyles.Any, CultureInfo.InvariantCulture, out y);
                im.mainScreenGenericData = new Vector2(x, y);
                float.TryParse(bits[pos++], NumberStyles.Any, CultureInfo.InvariantCulture, out x);
                float.TryParse(bits[pos++], NumberStyles.Any, CultureInfo.InvariantCulture, out y);
                float.TryParse(bits[pos++], NumberStyles.Any, CultureInfo.InvariantCulture, out z);
                im.diplomacyScreenBackgroundPos = new Vector3(x, y, z);
                float.TryParse(bits[pos++], NumberStyles.Any, CultureInfo.InvariantCulture, out x);
                float.TryParse(bits[pos++], NumberStyles.Any, CultureInfo.InvariantCulture, out y);
                float.TryParse(bits[pos++], NumberStyles.Any, CultureInfo.InvariantCulture, out z);
                im.diplomacyScreenDiplomatPos = new Vector3(x, y, z);
                float.TryParse(bits[pos++], NumberStyles.Any, CultureInfo.InvariantCulture, out x);
                float.TryParse(bits[pos++], NumberStyles.Any, CultureInfo.InvariantCulture, out y);
                im.diplomacyScreenGenericData = new Vector2(x, y);
                raceImages.Add(raceName, im);
            }
            RaceImages.initialised = true;
        }

        /// <summary>
        /// Completes every non-null tech in era k of every research field of this race. Each field
        /// must have an era at index k, or the indexer throws.
        /// </summary>
        internal void ResearchEntireEra(int k)
        {
            for (int i = 0; i < this.researchFields.Count; i++)
            {
                for (int j = 0; j < researchFields[i].eras[k].blocks.Count; j++)
                {
                    for (int l = 0; l < researchFields[i].eras[k].blocks[j].technologies.Length; l++)
                    {
                        if (researchFields[i].eras[k].blocks[j].technologies[l] != null)
                        {
                            this.CompleteResearch(researchFields[i].eras[k].blocks[j].technologies[l], true, true);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Shares the RaceImages object already in the static dictionary. InitialiseImages must
        /// have run, and this race's name must be one of the race folder names.
        /// </summary>
        public void LoadImages()
        {
            this.images = Race.raceImages[this.name];
        }

        /// <summary>
        /// Writes this race's editable designs into the save folder for slotNumber, one .ship file
        /// per design. CreateDirectory does nothing if the folder already exists.
        /// </summary>
        public void SaveShipDesignList(int slotNumber)
        {
            string path = GameOptions.GetShipSaveFilePath(name, slotNumber);
            Directory.CreateDirectory(path);
            for (int i = 0; i < this.shipDesigns.Count; i++)
            {
                if (this.shipDesigns[i].shipDesign.IsEditable())
                {
                    // The file name comes from the design's name alone. Two designs whose safe
                    // names match write the same file, and the later one overwrites the earlier.
                    string saveFileName = Shared.MakeSafeFileName(this.shipDesigns[i].shipDesign.shipName);
                    string savePath = Path.Combine(GameOptions.GetShipSaveFilePath(name, slotNumber), saveFileName + ".ship");
                    ModularShip.Save(this.shipDesigns[i].shipDesign, savePath);
                }
            }
            // An empty eliminated.tag marks the race as eliminated for this slot. Dispose closes
            // the handle that File.Create opens. When the race is not eliminated, this method
            // neither writes nor deletes the tag.
            if (this.eliminated)
            {
                string savePath = Path.Combine(GameOptions.GetShipSaveFilePath(name, slotNumber), "eliminated.tag");
                File.Create(savePath).Dispose();
            }
        }
    }
}
