/*
 * Reads random-event definitions from Content/disasters.txt into a static list of Disaster
 * objects, loads the event and option icons, and then tests and applies those events against
 * planets. Initialise must run first, because it fills disasters, eventIcons and optionIcons, and
 * ExecuteOption looks up optionIcons by name. For a given planet, CheckIfPossible screens a
 * Disaster against its turn, ownership, race, environment, star, building, technology, deposit and
 * stat requirements, and RollChance decides whether it fires. A chosen Option then changes the
 * planet and its owning race through ExecuteOption. Requirements and effects are kept as parallel
 * lists, and the Add methods keep those lists at equal length.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Globalization;

namespace Predestination
{
    [Serializable]
    public class Disaster
    {
        /// <summary>
        /// Percentage used by RollChance: a roll from 0 to 100 inclusive succeeds when it is at
        /// most this value. It is read from a "chance" line, and a value that fails to parse leaves
        /// 0 because TryParse writes 0 on failure.
        /// </summary>
        public int chance;
        public string name;
        public string description;
        /// <summary>
        /// Response choices, in the order their "option N name" lines were read. An option is added
        /// only when its name line is parsed. Later lines for the same option still reach it
        /// because the list holds that same object.
        /// </summary>
        public List<Option> options;
        /// <summary>
        /// requiredBuildingNames, requiredBuildingNumber and requiredBuildingAbove are parallel
        /// lists that CheckIfPossible indexes with one i. AddBuildingRequirement appends to all
        /// three so their lengths stay equal. Names are compared with Equals, so they are
        /// case-sensitive.
        /// </summary>
        public List<string> requiredBuildingNames;
        public List<int> requiredBuildingNumber;
        public List<bool> requiredBuildingAbove;
        /// <summary>
        /// requiredDeposits, requiredDepositNumber and requiredDepositAbove form another parallel
        /// triple, filled by AddDepositRequirement. A deposit name the parser does not recognise is
        /// stored as DepositType.Invalid.
        /// </summary>
        public List<Deposit.DepositType> requiredDeposits;
        public List<int> requiredDepositNumber;
        public List<bool> requiredDepositAbove;
        /// <summary>
        /// requiredStats, requiredStatNumber and requiredStatAbove are indexed together, even
        /// though requiredStatAbove is declared further down. AddStatRequirement appends to all
        /// three.
        /// </summary>
        public List<DisasterStat> requiredStats;
        public List<int> requiredStatNumber;
        /// <summary>
        /// Paired by index with requiredTechnologyNot. A true entry there means the owner must not
        /// have researched this technology; false means the owner must have researched it.
        /// </summary>
        public List<string> requiredTechnologyNames;
        public List<bool> requiredTechnologyNot;
        public List<bool> requiredStatAbove;
        /// <summary>
        /// CheckIfPossible rejects the disaster while Level.turn is below this value. The default
        /// of 0 never blocks a non-negative turn.
        /// </summary>
        public int requiredTurn;
        /// <summary>
        /// Each of these three lists is an any-of set. An empty list means no restriction.
        /// Otherwise the owner's archetype, the planet's environment or its star's spectralClass
        /// must equal one of the entries.
        /// </summary>
        public List<Race.Archetype> requiredRaceArchetype;
        public List<Planet.EnvironmentType> requiredPlanetType;
        /// <summary>
        /// Holds the integers produced by the star-name mapping in Initialise; for example "yellow"
        /// becomes 4 and "neutron" becomes 8.
        /// </summary>
        public List<int> requiredStarType;
        public string iconName;
        public string jingle;

        /// <summary>
        /// True if the planet must be occupied by a race who is not the homeworld owner
        /// </summary>
        public bool requiredPlanetOccupied;

        /// <summary>
        /// Event images, keyed by the part of the file name between "Random Event " and ".png".
        /// </summary>
        [NonSerialized]
        public static Dictionary<string, Texture2D> eventIcons;
        /// <summary>
        /// Option images, keyed the same way from "Event Option *.png" files. ExecuteOption indexes
        /// this with an option's iconName, so that name must match a loaded file.
        /// </summary>
        [NonSerialized]
        public static Dictionary<string, Texture2D> optionIcons;



        /// <summary>
        /// Every definition parsed from Content/disasters.txt. Initialise rebuilds it from scratch
        /// each time it runs.
        /// </summary>
        [NonSerialized]
        public static List<Disaster> disasters;


        /// <summary>
        /// Builds all static state in a fixed order: icons first, then the definitions. The
        /// definition file is a flat sequence of key=value lines. Each recognised key writes into
        /// the disaster being built, and an "end" line stores that disaster and starts a fresh one.
        /// Keys are matched case-insensitively after lowercasing, and lines with unknown keys are
        /// passed over without effect.
        /// </summary>
        public static void Initialise()
        {
            eventIcons = new Dictionary<string, Texture2D>();
            optionIcons = new Dictionary<string, Texture2D>();

            // GetFiles returns each path as the given folder text plus the file name, which lets
            // the Replace below strip that same prefix off again. Example: a path ending in
            // "Random Event X.png" gives the key "X".
            string[] files = System.IO.Directory.GetFiles("Content/UIimages/" + GameOptions.UIName + "/", "Random Event *.png");
            foreach (string sourcefile in files)
            {
                string name = sourcefile.Replace("Content/UIimages/" + GameOptions.UIName + "/Random Event ", "");
                // Replace removes every ".png" in the name, not only the one at the end.
                name = name.Replace(".png", "");
                eventIcons.Add(name, FromFile.Tex2D(sourcefile));
            }

            // Option icons follow the same pattern with the "Event Option " prefix. Dictionary.Add
            // throws on a repeated key, but distinct file names in one folder, all sharing the
            // prefix, give distinct keys.
            files = System.IO.Directory.GetFiles("Content/UIimages/" + GameOptions.UIName + "/", "Event Option *.png");
            foreach (string sourcefile in files)
            {
                string name = sourcefile.Replace("Content/UIimages/" + GameOptions.UIName + "/Event Option ", "");
                name = name.Replace(".png", "");
                optionIcons.Add(name, FromFile.Tex2D(sourcefile));
            }

            disasters = new List<Disaster>();

            // Every \r and \n is turned into the marker '†', so the text can be split on one
            // character whatever mix of line endings the file uses.
            string dataIn = System.IO.File.ReadAllText("Content/disasters.txt");
            dataIn = dataIn.Replace("\r", "†");
            dataIn = dataIn.Replace("\n", "†");
            dataIn = dataIn.Replace("\r", "†");
            dataIn = dataIn.Replace("\n", "†");
            // Replace scans without overlap, so each pass turns a run of n markers into ceil(n/2).
            // Four passes shrink any run of up to 16, such as blank lines between blocks, to one
            // marker. Longer runs leave empty pieces, and the Length check below skips them.
            dataIn = dataIn.Replace("††", "†");
            dataIn = dataIn.Replace("††", "†");
            dataIn = dataIn.Replace("††", "†");
            dataIn = dataIn.Replace("††", "†");

            // Spaces next to '=' are removed so that "name = X" and "name=X" give the same key and
            // value. Each pattern runs twice, so doubled spaces beside the sign are also removed.
            // Spaces elsewhere stay, which is why multi-word keys like "turn required" still
            // match.
            dataIn = dataIn.Replace(" = ", "=");
            dataIn = dataIn.Replace(" = ", "=");
            dataIn = dataIn.Replace(" =", "=");
            dataIn = dataIn.Replace(" =", "=");
            dataIn = dataIn.Replace("= ", "=");
            dataIn = dataIn.Replace("= ", "=");
            string[] lines = dataIn.Split(new char[] { '†' });
            // newDisaster and the three Option objects carry the block being parsed across loop
            // iterations. They are replaced only on an "end" line, so values set after the last
            // "end" never reach the disasters list.
            Disaster newDisaster = new Disaster();
            Option option1 = new Option();
            Option option2 = new Option();
            Option option3 = new Option();
            foreach (string s in lines)
            {
                // Empty pieces are skipped, and lines beginning with // or # are treated as
                // comments.
                if (s.Length > 0)
                {
                    if (!s.StartsWith("//") && !s.StartsWith("#"))
                    {
                        // Only pieces [0] and [1] are read, so text after a second '=' in a value
                        // is dropped. Keys that take a value need the '=' because piece [1] is
                        // indexed directly. "end" and "requires planet occupied" take no value.
                        string[] setupcommands = s.Split(new char[] { '=' });

                        // Storing the disaster and then allocating new objects is what separates
                        // blocks. Reusing the old objects would make two disasters share the same
                        // options and requirement lists.
                        if (setupcommands[0].ToLowerInvariant() == "end")
                        {
                            disasters.Add(newDisaster);
                            newDisaster = new Disaster();
                            option1 = new Option();
                            option2 = new Option();
                            option3 = new Option();
                        }

                        if (setupcommands[0].ToLowerInvariant() == "chance")
                        {
                            int.TryParse(setupcommands[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newDisaster.chance);
                        }
                        if (setupcommands[0].ToLowerInvariant() == "turn required")
                        {
                            // As with chance, a value that fails to parse sets the field to 0.
                            int.TryParse(setupcommands[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newDisaster.requiredTurn);
                        }
                        if (setupcommands[0].ToLowerInvariant() == "name")
                        {
                            // The value keeps its original case and inner spaces; only the key was
                            // lowercased.
                            newDisaster.name = setupcommands[1];
                        }
                        if (setupcommands[0].ToLowerInvariant() == "description")
                        {
                            newDisaster.description = setupcommands[1];
                        }
                        if (setupcommands[0].ToLowerInvariant() == "icon")
                        {
                            newDisaster.iconName = setupcommands[1];
                        }
                        if (setupcommands[0].ToLowerInvariant() == "jingle")
                        {
                            newDisaster.jingle = setupcommands[1];
                        }
                        // The value format is "<stat> <above|other> <number>", split on single
                        // spaces. Example: "FoodPerTurn below 5" gives args FoodPerTurn, below and
                        // 5, meaning food per turn must be under 5. The value needs at least three
                        // words, since args[2] is read.
                        if (setupcommands[0].ToLowerInvariant() == "stat required")
                        {
                            string[] args = setupcommands[1].Split(new char[] { ' ' });
                            DisasterStat stat = DisasterStat.EnergyPerTurn;
                            bool above = false;
                            int requirement = 0;
                            
                            // Enum names are compared case-insensitively. If nothing matches, the
                            // stat stays EnergyPerTurn.
                            foreach (DisasterStat ds in Enum.GetValues(typeof(DisasterStat)))
                            {
                                if (ds.ToString().ToLowerInvariant() == args[0].ToLowerInvariant())
                                {
                                    stat = ds;
                                }
                            }

                            // Any second word other than "above" gives a below requirement.
                            // CheckIfPossible treats both directions as strict, so a value equal
                            // to the number never passes.
                            int.TryParse(args[2], NumberStyles.Any, CultureInfo.InvariantCulture, out requirement);
                            if (args[1].ToLowerInvariant() == "above")
                            {
                                above = true;
                            }
                            newDisaster.AddStatRequirement(stat, requirement, above);
                        }
                        // Star names map to fixed integers that are compared with
                        // parentStar.spectralClass. An unrecognised name falls through to 0, the
                        // same number as "redgiant".
                        if (setupcommands[0].ToLowerInvariant() == "star type required")
                        {
                            int star = 0;
                            // Names are compared whole after lowercasing, so "bright blue" with a
                            // space matches nothing and gives 0.
                            if (setupcommands[1].ToLowerInvariant() == "blackhole")
                            {
                                star = 9;
                            }
                            if (setupcommands[1].ToLowerInvariant() == "blue")
                            {
                                star = 6;
                            }
                            if (setupcommands[1].ToLowerInvariant() == "brightblue")
                            {
                                star = 7;
                            }
                            if (setupcommands[1].ToLowerInvariant() == "neutron")
                            {
                                star = 8;
                            }
                            if (setupcommands[1].ToLowerInvariant() == "orangered")
                            {
                                star = 3;
                            }
                            if (setupcommands[1].ToLowerInvariant() == "orange")
                            {
                                star = 2;
                            }
                            if (setupcommands[1].ToLowerInvariant() == "redgiant")
                            {
                                star = 0;
                            }
                            if (setupcommands[1].ToLowerInvariant() == "red")
                            {
                                star = 1;
                            }
                            if (setupcommands[1].ToLowerInvariant() == "white")
                            {
                                star = 5;
                            }
                            if (setupcommands[1].ToLowerInvariant() == "yellow")
                            {
                                star = 4;
                            }

                            newDisaster.AddStarRequirement(star);
                        }
                        // An environment name that matches no enum value defaults to Gaia rather
                        // than being rejected.
                        if (setupcommands[0].ToLowerInvariant() == "planet type required")
                        {
                            Planet.EnvironmentType pType = Planet.EnvironmentType.Gaia;

                            foreach (Planet.EnvironmentType envType in Enum.GetValues(typeof(Planet.EnvironmentType)))
                            {
                                if (envType.ToString().ToLowerInvariant() == setupcommands[1].ToLowerInvariant())
                                {
                                    pType = envType;
                                }
                            }

                            newDisaster.AddPlanetRequirement(pType);
                        }
                        // An archetype name that matches no enum value defaults to Humanoid.
                        if (setupcommands[0].ToLowerInvariant() == "race type required")
                        {
                            Race.Archetype raceType = Race.Archetype.Humanoid;

                            foreach (Race.Archetype race in Enum.GetValues(typeof(Race.Archetype)))
                            {
                                if (race.ToString().ToLowerInvariant() == setupcommands[1].ToLowerInvariant())
                                {
                                    raceType = race;
                                }
                            }

                            newDisaster.AddRaceRequirement(raceType);
                        }
                        // Takes no value; only the key is checked.
                        if (setupcommands[0].ToLowerInvariant() == "requires planet occupied")
                        {
                            newDisaster.requiredPlanetOccupied = true;
                        }
                        // The format is "<above|other> <count> <name>", and a name with spaces is
                        // wrapped in double quotes. The loop drops the quote characters and turns
                        // spaces inside them into '-', so the split keeps the name as one word;
                        // '-' is then turned back into spaces. Example: above 1 "Big Farm" becomes
                        // above 1 Big-Farm and stores "Big Farm" with count 1. A real hyphen in a
                        // name also ends up as a space.
                        if (setupcommands[0].ToLowerInvariant() == "building required")
                        {
                            string data2 = "";
                            char[] chars2 = setupcommands[1].ToCharArray();
                            bool inBracket = false;
                            for (int i = 0; i < chars2.Length; i++)
                            {
                                if (chars2[i] == '\"')
                                {
                                    inBracket = !inBracket;
                                    continue;
                                }

                                if (chars2[i] == ' ' && inBracket)
                                {
                                    data2 += "-";
                                }
                                else
                                {
                                    data2 += chars2[i];
                                }
                            }
                            string[] args = data2.Split(new char[] { ' ' });
                           
                            bool above = false;
                            if (args[0].ToLowerInvariant() == "above")
                            {
                                above = true;
                            }
                            int howmanybuildings = 0;
                            int.TryParse(args[1], NumberStyles.Any, CultureInfo.InvariantCulture, out howmanybuildings);
                            newDisaster.AddBuildingRequirement(args[2].Replace('-', ' '), howmanybuildings, above);
                        }
                        // Uses the same quote handling as building requirements. A leading word
                        // "not" moves the name to args[1] and stores a negated requirement.
                        // Example: not "Space Flight" requires that technology to be unresearched.
                        if (setupcommands[0].ToLowerInvariant() == "technology required")
                        {
                            string data2 = "";
                            char[] chars2 = setupcommands[1].ToCharArray();
                            bool inBracket = false;
                            for (int i = 0; i < chars2.Length; i++)
                            {
                                if (chars2[i] == '\"')
                                {
                                    inBracket = !inBracket;
                                    continue;
                                }

                                if (chars2[i] == ' ' && inBracket)
                                {
                                    data2 += "-";
                                }
                                else
                                {
                                    data2 += chars2[i];
                                }
                            }
                            string[] args = data2.Split(new char[] { ' ' });

                            bool not = false;
                            if (args[0].ToLowerInvariant() == "not")
                            {
                                not = true;
                                newDisaster.AddTechnologyRequirement(args[1].Replace('-', ' '), not);
                            }
                            else
                            {
                                newDisaster.AddTechnologyRequirement(args[0].Replace('-', ' '), not);
                            }
                           
                        }
                        // Deposit types are single words with no quote handling, in the format
                        // "<above|other> <count> <type>". A type name that matches nothing stays
                        // Invalid.
                        if (setupcommands[0].ToLowerInvariant() == "deposit required")
                        {
                            string[] args = setupcommands[1].Split(new char[] { ' ' });

                            bool above = false;
                            if (args[0].ToLowerInvariant() == "above")
                            {
                                above = true;
                            }
                            int howmanydeposits = 0;
                            int.TryParse(args[1], NumberStyles.Any, CultureInfo.InvariantCulture, out howmanydeposits);
                            Deposit.DepositType deptype = Deposit.DepositType.Invalid;
                            foreach (Deposit.DepositType dep in Enum.GetValues(typeof(Deposit.DepositType)))
                            {
                                if (dep.ToString().ToLowerInvariant() == args[2].ToLowerInvariant())
                                {
                                    deptype = dep;
                                }
                            }
                            newDisaster.AddDepositRequirement(deptype, howmanydeposits, above);
                        }
                        // Handles keys of the form "option N field". Anything that does not start
                        // with "option 2" or "option 3" goes to option1. Only the prefixes "option
                        // 1 ", "option 2 " and "option 3 " are stripped, so a key such as "option
                        // 4 name" leaves a subcommand that matches no field.
                        if (setupcommands[0].ToLowerInvariant().StartsWith("option "))
                        {
                            Option correspondingOption = option1;
                            if (setupcommands[0].ToLowerInvariant().StartsWith("option 2"))
                            {
                                correspondingOption = option2;
                            }
                            if (setupcommands[0].ToLowerInvariant().StartsWith("option 3"))
                            {
                                correspondingOption = option3;
                            }

                            // The subcommand comes from the lowercased key, so field names such as
                            // "Response Title" match in any case.
                            string subcommand = setupcommands[0].ToLowerInvariant().Replace("option 1 ", "");
                            subcommand = subcommand.Replace("option 2 ", "");
                            subcommand = subcommand.Replace("option 3 ", "");
                            // The name line is what attaches the option to the disaster, so each
                            // option needs one. A repeated name line would add the same object a
                            // second time.
                            if (subcommand == "name")
                            {
                                correspondingOption.name = setupcommands[1];
                                newDisaster.AddOption(correspondingOption);
                            }
                            if (subcommand == "description")
                            {
                                correspondingOption.description = setupcommands[1];
                            }
                            if (subcommand == "response title")
                            {
                                correspondingOption.responseTitle = setupcommands[1];
                            }
                            if (subcommand == "response description")
                            {
                                correspondingOption.responseDescription = setupcommands[1];
                            }
                            if (subcommand == "icon")
                            {
                                correspondingOption.iconName = setupcommands[1];
                            }

                            if (subcommand == "metal cost")
                            {
                                // Costs that fail to parse become 0, so the option is free of that
                                // resource.
                                int.TryParse(setupcommands[1], NumberStyles.Any, CultureInfo.InvariantCulture, out correspondingOption.costInMetal);
                            }
                            if (subcommand == "money cost")
                            {
                                int.TryParse(setupcommands[1], NumberStyles.Any, CultureInfo.InvariantCulture, out correspondingOption.costInMoney);
                            }
                            // The format is "<disaster name> <turns>", with quotes around
                            // multi-word names. Example: "Solar Flare" 5 stores "solar flare" with
                            // 5 turns. The name is stored lowercase, and ExecuteOption lowercases
                            // it again when copying it to the race.
                            if (subcommand == "disaster immunity")
                            {
                                string data2 = "";
                                char[] chars2 = setupcommands[1].ToCharArray();
                                bool inBracket = false;
                                for (int i = 0; i < chars2.Length; i++)
                                {
                                    if (chars2[i] == '\"')
                                    {
                                        inBracket = !inBracket;
                                        continue;
                                    }

                                    if (chars2[i] == ' ' && inBracket)
                                    {
                                        data2 += "-";
                                    }
                                    else
                                    {
                                        data2 += chars2[i];
                                    }
                                }
                                string[] args = data2.Split(new char[] { ' ' });

                                int turns = 0;
                                int.TryParse(args[1], NumberStyles.Any, CultureInfo.InvariantCulture, out turns);
                                correspondingOption.disasterImmunity.Add(args[0].ToLowerInvariant().Replace('-', ' '));
                                correspondingOption.disasterImmunityTurns.Add(turns);
                            }
                            // The format is "<effect> <number> [<target>]". args[1] is parsed as
                            // the amount for every effect, but its meaning varies: a count, a
                            // percent, a number of turns or a bonus. A third word is read only for
                            // DestroyBuildings, as a building name, and DestroyDeposits, as a
                            // deposit type.
                            if (subcommand == "effect")
                            {
                                string data2 = "";
                                char[] chars2 = setupcommands[1].ToCharArray();
                                bool inBracket = false;
                                for (int i = 0; i < chars2.Length; i++)
                                {
                                    if (chars2[i] == '\"')
                                    {
                                        inBracket = !inBracket;
                                        continue;
                                    }

                                    if (chars2[i] == ' ' && inBracket)
                                    {
                                        data2 += "-";
                                    }
                                    else
                                    {
                                        data2 += chars2[i];
                                    }
                                }
                                string[] args = data2.Split(new char[] { ' ' });

                                int effectnumber = 0;
                                Option.DisasterEffect effect = Option.DisasterEffect.None;
                                
                                // An unknown effect name stays None, and ExecuteOption has no
                                // branch for None.
                                foreach (Option.DisasterEffect deceffect in Enum.GetValues(typeof(Option.DisasterEffect)))
                                {
                                    if (deceffect.ToString().ToLowerInvariant() == args[0].ToLowerInvariant())
                                    {
                                        effect = deceffect;
                                    }
                                }

                                int.TryParse(args[1], NumberStyles.Any, CultureInfo.InvariantCulture, out effectnumber);
                                if (effect == Option.DisasterEffect.DestroyBuildings)
                                {
                                    correspondingOption.AddEffect(effect, effectnumber, args[2].Replace('-', ' '));
                                }
                                else if (effect == Option.DisasterEffect.DestroyDeposits)
                                {
                                    Deposit.DepositType deptype = Deposit.DepositType.Invalid;
                                    foreach (Deposit.DepositType dep in Enum.GetValues(typeof(Deposit.DepositType)))
                                    {
                                        if (dep.ToString().ToLowerInvariant() == args[2].ToLowerInvariant())
                                        {
                                            deptype = dep;
                                        }
                                    }
                                    correspondingOption.AddEffect(effect, effectnumber, deptype);
                                }
                                else if (effect == Option.DisasterEffect.ChangePlanetEnvironment)
                                {
                                    Planet.EnvironmentType pType = Planet.EnvironmentType.Gaia;

                                    foreach (Planet.EnvironmentType envType in Enum.GetValues(typeof(Planet.EnvironmentType)))
                                    {
                                        if (envType.ToString().ToLowerInvariant() == args[1].ToLowerInvariant())
                                        {
                                            pType = envType;
                                        }
                                    }
                                    correspondingOption.AddEffect(effect, 0, pType);
                                }
                                else
                                {
                                    // All other effects store only the number; this overload pads
                                    // the remaining effect lists.
                                    correspondingOption.AddEffect(effect, effectnumber);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The planet measures a stat requirement can test. CheckIfPossible maps each value to one
        /// planet field or calculation.
        /// </summary>
        public enum DisasterStat
        {
            MetalPerTurn,
            FoodPerTurn,
            EnergyPerTurn,
            
            ResearchPerTurn,
            Population,
            HealthRating,
            PoliceRating,
            Morale
        }

        /// <summary>
        /// One response to an event: its costs, immunity grants and list of effects. The five
        /// effect lists are parallel and are read with the same index j in ExecuteOption. Appending
        /// only through the AddEffect overloads keeps their lengths equal.
        /// </summary>
        public class Option
        {
            public string name;
            public string description;

            public string responseTitle;
            public string responseDescription;

            /// <summary>
            /// Money is taken from the owner race and metal from the planet when the option runs.
            /// </summary>
            public int costInMoney;
            public int costInMetal;
            /// <summary>
            /// disasterImmunity and disasterImmunityTurns are paired by index. When the option
            /// runs, they are appended to the owner race's matching lists.
            /// </summary>
            public List<string> disasterImmunity;
            public List<int> disasterImmunityTurns;
            
            public List<DisasterEffect> effects;
            public List<int> effectNumber;
            public List<string> effectBuildingNames;
            public List<Planet.EnvironmentType> effectPlanetEnvironment;
            public List<Deposit.DepositType> effectDepositType;
            public string iconName;

            /// <summary>
            /// Every list starts empty rather than null, so an option with no effects or immunities
            /// runs its loops zero times.
            /// </summary>
            public Option()
            {
                effects = new List<DisasterEffect>();
                effectNumber = new List<int>();
                effectBuildingNames = new List<string>();
                effectPlanetEnvironment = new List<Planet.EnvironmentType>();
                effectDepositType = new List<Deposit.DepositType>();
                disasterImmunity = new List<string>();
                disasterImmunityTurns = new List<int>();
            }

            /// <summary>
            /// Each overload appends exactly one entry to every effect list. Unused slots get "",
            /// EnvironmentType.INVALID or DepositType.Invalid, so index j names the same effect in
            /// all five lists.
            /// </summary>
            public void AddEffect(DisasterEffect effect, int effectNumber)
            {
                effects.Add(effect);
                this.effectNumber.Add(effectNumber);
                effectBuildingNames.Add("");
                effectPlanetEnvironment.Add(Planet.EnvironmentType.INVALID);
                effectDepositType.Add(Deposit.DepositType.Invalid);
            }

            public void AddEffect(DisasterEffect effect, int effectNumber, string effectBuildingName)
            {
                effects.Add(effect);
                this.effectNumber.Add(effectNumber);
                effectBuildingNames.Add(effectBuildingName);
                effectPlanetEnvironment.Add(Planet.EnvironmentType.INVALID);
                effectDepositType.Add(Deposit.DepositType.Invalid);
            }
            public void AddEffect(DisasterEffect effect, int effectNumber, Planet.EnvironmentType effectPlanetEnvironment)
            {
                effects.Add(effect);
                this.effectNumber.Add(effectNumber);
                effectBuildingNames.Add("");
                this.effectPlanetEnvironment.Add(effectPlanetEnvironment);
                effectDepositType.Add(Deposit.DepositType.Invalid);
            }
            public void AddEffect(DisasterEffect effect, int effectNumber, Deposit.DepositType depositType)
            {
                effects.Add(effect);
                this.effectNumber.Add(effectNumber);
                effectBuildingNames.Add("");
                effectPlanetEnvironment.Add(Planet.EnvironmentType.INVALID);
                effectDepositType.Add(depositType);
            }

            /// <summary>
            /// The effect kinds that ExecuteOption dispatches on. The parser matches them by name
            /// case-insensitively and uses None when no name matches.
            /// </summary>
            public enum DisasterEffect
            {
                None,
                DamageBuildingsRandomly,
                ChangePlanetEnvironment,
                AddDeposits,
                DestroyDeposits,
                DestroyBuildings,
                DiplomacyReputationChange,
                KillPopulation,
                KillPopulationPercent,
                PauseResearch,
                PauseResearchGlobal,
                PauseFarms,
                PauseFactories,
                DestroyFoodReserves,
                DestroyMetalReserves,
                DestroyEnergyReserves,
                DestroyFoodReservesPercent,
                DestroyMetalReservesPercent,
                DestroyEnergyReservesPercent,
                DestroyCity,
                PlanetLeaveEmpire,
                PermanentBonusResearch,
                PermanentBonusMorale,
                PermanentBonusSecurity,
                PermanentBonusHealth,
                PlanetCivGovernment,
                CaptureCity,
                Invalid
            }
            
            /// <summary>
            /// Applies the option to a planet; nothing happens when the planet is null or its owner
            /// is below 0. The order is: pay costs, apply every effect in list order, recalculate
            /// the planet's map and stats, grant immunities, show a result popup to the local
            /// player, and finally reset the terrain if an environment change asked for it.
            /// </summary>
            public void ExecuteOption(Planet planet, Star eventStar)
            {
                if (planet != null )
                {
                    int planetOwner = planet.owner;
                    if (planetOwner >= 0)
                    {
                        // Costs are subtracted with no lower bound, so stored metal or money can
                        // drop below zero.
                        planet.metalStored -= costInMetal;
                        Level.races[planetOwner].spaceMoney -= costInMoney;
                        // updateMap is set by the environments that wipe the surface (Barren,
                        // Molten, Toxic) and triggers the terrain reset after the loop.
                        // destroyActualDeposits is set when a uranium deposit is destroyed, and it
                        // controls the graphics refresh in that reset.
                        bool updateMap = false;
                        bool destroyActualDeposits = false;
                        for (int j = 0; j < effects.Count; j++)
                        {
                            // Places effectNumber[j] deposits one at a time; a number of 0 or less
                            // places none.
                            if (effects[j] == DisasterEffect.AddDeposits)
                            {
                                for (int i = 0; i < effectNumber[j]; i++)
                                {
                                    planet.placeDeposit(effectDepositType[j]);
                                }
                            }
                            // Permanent bonuses accumulate, so running the same option twice
                            // doubles the bonus, and a negative number lowers it.
                            if (effects[j] == DisasterEffect.PermanentBonusResearch)
                            {
                                planet.permanentBonusResearch += (effectNumber[j]);
                            }
                            if (effects[j] == DisasterEffect.PermanentBonusMorale)
                            {
                                planet.permanentBonusMorale += (effectNumber[j]);
                            }
                            if (effects[j] == DisasterEffect.PermanentBonusSecurity)
                            {
                                planet.permanentBonusSecurity += (effectNumber[j]);
                            }
                            if (effects[j] == DisasterEffect.PermanentBonusHealth)
                            {
                                planet.permanentBonusHealth += (effectNumber[j]);
                            }
                            // The terraform weights are set to a fixed mix for the new
                            // environment; for example, Swamp is half ocean and half terran, and
                            // Tundra is half ice and half terran. Gaia and Terran get identical
                            // weights. An environment not listed here, such as INVALID, changes
                            // environmentType but leaves the weights as they were.
                            if (effects[j] == DisasterEffect.ChangePlanetEnvironment)
                            {
                                planet.environmentType = effectPlanetEnvironment[j];
                                if (effectPlanetEnvironment[j] == Planet.EnvironmentType.Arid)
                                {
                                    planet.terraformDesert = 0.5f;
                                    planet.terraformIce = 0.0f;
                                    planet.terraformOcean = 0.0f;
                                    planet.terraformTerran = 0.5f;
                                }
                                if (effectPlanetEnvironment[j] == Planet.EnvironmentType.Barren)
                                {
                                    planet.terraformDesert = 0.0f;
                                    planet.terraformIce = 0.0f;
                                    planet.terraformOcean = 0.0f;
                                    planet.terraformTerran = 0.0f;
                                    updateMap = true;
                                }
                                if (effectPlanetEnvironment[j] == Planet.EnvironmentType.Desert)
                                {
                                    planet.terraformDesert = 1.0f;
                                    planet.terraformIce = 0.0f;
                                    planet.terraformOcean = 0.0f;
                                    planet.terraformTerran = 0.0f;
                                }
                                if (effectPlanetEnvironment[j] == Planet.EnvironmentType.Gaia)
                                {
                                    planet.terraformDesert = 0.0f;
                                    planet.terraformIce = 0.0f;
                                    planet.terraformOcean = 0.0f;
                                    planet.terraformTerran = 1.0f;
                                }
                                if (effectPlanetEnvironment[j] == Planet.EnvironmentType.Ice)
                                {
                                    planet.terraformDesert = 0.0f;
                                    planet.terraformIce = 1.0f;
                                    planet.terraformOcean = 0.0f;
                                    planet.terraformTerran = 0.0f;
                                }
                                if (effectPlanetEnvironment[j] == Planet.EnvironmentType.Molten)
                                {
                                    planet.terraformDesert = 0.0f;
                                    planet.terraformIce = 0.0f;
                                    planet.terraformOcean = 0.0f;
                                    planet.terraformTerran = 0.0f;
                                    // Molten and Toxic also drop waterHeight to 0. Like Barren,
                                    // they request the surface rebuild after the loop.
                                    planet.waterHeight = 0;
                                    updateMap = true;
                                }
                                if (effectPlanetEnvironment[j] == Planet.EnvironmentType.Ocean)
                                {
                                    planet.terraformDesert = 0.0f;
                                    planet.terraformIce = 0.0f;
                                    planet.terraformOcean = 1.0f;
                                    planet.terraformTerran = 0.0f;
                                }
                                if (effectPlanetEnvironment[j] == Planet.EnvironmentType.Swamp)
                                {
                                    planet.terraformDesert = 0.0f;
                                    planet.terraformIce = 0.0f;
                                    planet.terraformOcean = 0.5f;
                                    planet.terraformTerran = 0.5f;
                                }
                                if (effectPlanetEnvironment[j] == Planet.EnvironmentType.Terran)
                                {
                                    planet.terraformDesert = 0.0f;
                                    planet.terraformIce = 0.0f;
                                    planet.terraformOcean = 0.0f;
                                    planet.terraformTerran = 1.0f;
                                }
                                if (effectPlanetEnvironment[j] == Planet.EnvironmentType.Toxic)
                                {
                                    planet.terraformDesert = 0.0f;
                                    planet.terraformIce = 0.0f;
                                    planet.terraformOcean = 0.0f;
                                    planet.terraformTerran = 0.0f;
                                    planet.waterHeight = 0;
                                    updateMap = true;
                                }
                                if (effectPlanetEnvironment[j] == Planet.EnvironmentType.Tundra)
                                {
                                    planet.terraformDesert = 0.0f;
                                    planet.terraformIce = 0.5f;
                                    planet.terraformOcean = 0.0f;
                                    planet.terraformTerran = 0.5f;
                                }
                                // The graphics refresh runs only when the planet screen exists, is
                                // active and is showing this planet.
                                if (PlanetScreen.instance != null && PlanetScreen.instance.IsActive && PlanetScreen.instance.planet == planet)
                                {
                                    PlanetScreen.instance.RefreshGraphics();
                                }
                            }
                            if (effects[j] == DisasterEffect.DamageBuildingsRandomly)
                            {
                            }
                            // Finds the first building whose name equals the stored name exactly
                            // and destroys only that one by dropping a weapon on its square,
                            // credited to Level.myRace. Nuclear buildings get the "Nuclear
                            // Meltdown" weapon instead of "Destroy Building". The break ends the
                            // scan, so one effect entry removes at most one building.
                            if (effects[j] == DisasterEffect.DestroyBuildings)
                            {
                                for (int i = 0; i < planet.infrastructure.Count; i++)
                                {
                                    if (planet.infrastructure[i].name.Equals(effectBuildingNames[j]))
                                    {
                                    
                                        if (planet.infrastructure[i].building.nuclear)
                                        {

                                            Weapon hydro = Weapon.Fetch("Nuclear Meltdown", null, Ship.ShipClass.Titan);
                                            planet.DropBombOnPlanet(hydro, planet.infrastructure[i].sq, Level.myRace, true);
                                        }
                                        else
                                        {
                                            Weapon hydro = Weapon.Fetch("Destroy Building", null, Ship.ShipClass.Titan);
                                            planet.DropBombOnPlanet(hydro, planet.infrastructure[i].sq, Level.myRace, true);
                                        }
                                        break;
                                    }
                                }
                            }
                            // effectNumber is a colony count: a negative value means all colonies,
                            // and larger values are capped at the count. Example: with 4 colonies,
                            // -1 bombs all four and 2 bombs colonies 0 and 1. The squares of each
                            // chosen colony and its infrastructure are all gathered before the
                            // first bomb is dropped.
                            if (effects[j] == DisasterEffect.DestroyCity)
                            {
                                if (planet.colonies.Count > 0)
                                {
                                    int number = effectNumber[j];
                                    if (number < 0)
                                    {
                                        number = planet.colonies.Count;
                                    }
                                    if (number > planet.colonies.Count)
                                    {
                                        number = planet.colonies.Count;
                                    }
                                    List<int> destroyedSq = new List<int>();
                                    for (int i = 0; i < number; i++)
                                    {
                                        destroyedSq.Add(planet.colonies[i].sq);
                                        for (int k = 0; k < planet.colonies[i].infrastructure.Count; k++)
                                        {
                                            destroyedSq.Add(planet.colonies[i].infrastructure[k].sq);
                                        }
                                    }
                                    for (int i = 0; i < destroyedSq.Count; i++)
                                    {
                                        Weapon hydro = Weapon.Fetch("Destroy Building", null, Ship.ShipClass.Titan);
                                        planet.DropBombOnPlanet(hydro, destroyedSq[i], Level.myRace, true);
                                    }
                                }
                            }
                            // Only colonies not owned by planet.originalOwner are candidates. The
                            // count follows the DestroyCity rule: a negative value means all, and
                            // larger values are capped. Each pick is random and is removed from
                            // loyalClonies, so no colony is chosen twice. Example: 3 candidates
                            // and a number of 5 caps to 3, capturing all of them in random order.
                            if (effects[j] == DisasterEffect.CaptureCity)
                            {
                                if (planet.colonies.Count > 0)
                                {
                                    int number = effectNumber[j];
                                    List<Colony> loyalClonies = new List<Colony>();
                                    for (int i = 0; i < planet.colonies.Count; i++ )
                                    {
                                        if (planet.colonies[i].owner != planet.originalOwner)
                                        {
                                            loyalClonies.Add(planet.colonies[i]);
                                        }
                                    }
                                    if (number < 0)
                                    {
                                        number = loyalClonies.Count;
                                    }
                                    if (number > loyalClonies.Count)
                                    {
                                        number = loyalClonies.Count;
                                    }
                                    
                                    for (int i = 0; i < number; i++)
                                    {
                                        Colony randColony = loyalClonies[Shared.random.Next(0, loyalClonies.Count)];
                                        // A one-off troop weapon with 1 marine and 1000 damage,
                                        // dropped for planet.originalOwner on the chosen colony's
                                        // square.
                                        Weapon hydro = new Weapon();
                                        hydro.name = "Freedom Fighter";
                                        hydro.marines = 1;
                                        hydro.damage = 1000;
                                        planet.DropTroopOnPlanet(hydro, randColony.sq, planet.originalOwner, null, false, true, false);
                                        loyalClonies.Remove(randColony);
                                    }
                                }
                            }
                            if (effects[j] == DisasterEffect.PlanetLeaveEmpire)
                            {
                                planet.LoyaltyDefection();
                            }
                            // Hands the planet to an easy, balanced AI and marks it as under
                            // civilian control.
                            if (effects[j] == DisasterEffect.PlanetCivGovernment)
                            {
                                planet.PutAIInControl(PlanetAI.PlanetAIDifficulty.Easy, PlanetAI.PlanetAIPersonality.Balanced, PlanetAI.PlanetAISpecialisation.Balanced);
                                planet.underCivilianControl = true;
                            }
                            // number counts how many matching deposits are still to be destroyed.
                            // 0 destroys none. A negative value only moves further from 0 as it is
                            // decremented, so every deposit of that type is destroyed. Example: 2
                            // with three matching deposits destroys the first two found in list
                            // order.
                            if (effects[j] == DisasterEffect.DestroyDeposits)
                            {
                                int number = effectNumber[j];
                                for (int i = 0; i < planet.deposits.Count; i++)
                                {
                                    if (planet.deposits[i].type == effectDepositType[j])
                                    {
                                        if (number != 0)
                                        {
                                            // Destroying a uranium deposit also leaves a crater
                                            // wall and a crater at the centre of the deposit's
                                            // hex, and sets destroyActualDeposits for the later
                                            // graphics refresh.
                                            if (planet.deposits[i].type == Deposit.DepositType.Uranium)
                                            {
                                                planet.AddMountain("Content\\PlanetMaps\\craterwall.png", planet.mapHex[planet.deposits[i].sq].center);
                                                planet.AddCrater("crater.png", planet.mapHex[planet.deposits[i].sq].center);
                                                destroyActualDeposits = true;
                                            }
                                            planet.deposits[i].Destroy();
                                            number--;
                                        }
                                    }
                                }
                            }
                            // The flat loss is clamped to the range 0 to energyStorage, so a
                            // negative number adds reserves up to storage. The food and metal flat
                            // losses follow the same rule.
                            if (effects[j] == DisasterEffect.DestroyEnergyReserves)
                            {
                                planet.energyStored -= effectNumber[j];
                                if (planet.energyStored < 0)
                                {
                                    planet.energyStored = 0;
                                }
                                if (planet.energyStored > planet.energyStorage)
                                {
                                    planet.energyStored = planet.energyStorage;
                                }
                            }
                            if (effects[j] == DisasterEffect.DestroyFoodReserves)
                            {
                                planet.foodStored -= effectNumber[j];
                                if (planet.foodStored < 0)
                                {
                                    planet.foodStored = 0;
                                }
                                if (planet.foodStored > planet.foodStorage)
                                {
                                    planet.foodStored = planet.foodStorage;
                                }
                            }
                            if (effects[j] == DisasterEffect.DestroyMetalReserves)
                            {
                                planet.metalStored -= effectNumber[j];
                                if (planet.metalStored < 0)
                                {
                                    planet.metalStored = 0;
                                }
                                if (planet.metalStored > planet.metalStorage)
                                {
                                    planet.metalStored = planet.metalStorage;
                                }
                            }
                            // The percent loss is truncated to an int. Example: 40 with 250 stored
                            // removes (int)(250 * 0.4) = 100, leaving 150. A value of 100 empties
                            // the store, and the clamps handle percentages outside 0 to 100.
                            if (effects[j] == DisasterEffect.DestroyEnergyReservesPercent)
                            {
                                planet.energyStored -= (int)(planet.energyStored * (effectNumber[j] / 100.0f));
                                if (planet.energyStored < 0)
                                {
                                    planet.energyStored = 0;
                                }
                                if (planet.energyStored > planet.energyStorage)
                                {
                                    planet.energyStored = planet.energyStorage;
                                }
                            }
                            if (effects[j] == DisasterEffect.DestroyFoodReservesPercent)
                            {
                                planet.foodStored -= (int)(planet.foodStored * (effectNumber[j] / 100.0f));
                                if (planet.foodStored < 0)
                                {
                                    planet.foodStored = 0;
                                }
                                if (planet.foodStored > planet.foodStorage)
                                {
                                    planet.foodStored = planet.foodStorage;
                                }
                            }
                            if (effects[j] == DisasterEffect.DestroyMetalReservesPercent)
                            {
                                planet.metalStored -= (int)(planet.metalStored * (effectNumber[j] / 100.0f));
                                if (planet.metalStored < 0)
                                {
                                    planet.metalStored = 0;
                                }
                                if (planet.metalStored > planet.metalStorage)
                                {
                                    planet.metalStored = planet.metalStorage;
                                }
                            }
                            // Clamped to the range 0 to populationStorage, in the same way as the
                            // reserves.
                            if (effects[j] == DisasterEffect.KillPopulation)
                            {
                                planet.populationStored -= effectNumber[j];
                                if (planet.populationStored < 0)
                                {
                                    planet.populationStored = 0;
                                }
                                if (planet.populationStored > planet.populationStorage)
                                {
                                    planet.populationStored = planet.populationStorage;
                                }
                            }
                            // Example: 10 percent of a population of 95 removes (int)9.5 = 9.
                            if (effects[j] == DisasterEffect.KillPopulationPercent)
                            {
                                planet.populationStored -= (int)(planet.populationStored * (effectNumber[j] / 100.0f));
                                if (planet.populationStored < 0)
                                {
                                    planet.populationStored = 0;
                                }
                                if (planet.populationStored > planet.populationStorage)
                                {
                                    planet.populationStored = planet.populationStorage;
                                }
                            }
                            if (effects[j] == DisasterEffect.DiplomacyReputationChange)
                            {
                            }
                            // Planet-level pauses overwrite any running value with effectNumber
                            // rather than adding to it.
                            if (effects[j] == DisasterEffect.PauseFactories)
                            {
                                planet.pauseFactories = effectNumber[j];
                                planet.pauseFactoryReason = "a random event";
                            }
                            if (effects[j] == DisasterEffect.PauseFarms)
                            {
                                planet.pauseFarms = effectNumber[j];
                                planet.pauseFactoryReason = "a random event";
                            }
                            if (effects[j] == DisasterEffect.PauseResearch)
                            {
                                planet.pauseResearch = effectNumber[j];
                            }
                            // Unlike the planet pauses, the race-wide research pause is added to
                            // the existing counter, so repeated events lengthen it.
                            if (effects[j] == DisasterEffect.PauseResearchGlobal)
                            {
                                Level.races[planetOwner].pauseResearch += effectNumber[j];
                            }
                        }
                        //Recalculate all the planet data
                        planet.UpdateMap(false);
                        // These calls run once after all effects, so every effect of the option is
                        // reflected in a single recalculation.
                        planet.RefreshMapEmpty();
                        planet.UpdateStats();

                        // Each immunity is copied to the owner race in lowercase, and its turn
                        // count is added in the same step, which keeps the race's two lists
                        // paired.
                        for (int k = 0; k < disasterImmunity.Count; k++)
                        {
                            Level.races[planetOwner].disasterImmunity.Add(disasterImmunity[k].ToLowerInvariant());
                            Level.races[planetOwner].disasterImmunityCounter.Add(disasterImmunityTurns[k]);
                        }


                        // Options whose icon is one of the two close-button names show no response
                        // box. Any other icon name must be a key of optionIcons, or the dictionary
                        // lookup below throws.
                        if (iconName.ToLowerInvariant() ==  "rightclosebutton" || iconName.ToLowerInvariant() == "leftclosebutton")
                        {
                            //do not show a box
                        }
                        else
                        {
                            // Only the local player's race, Level.myRace, gets the response popup.
                            if (planetOwner == Level.myRace)
                            {
                                MainUI.PopupInfo popup = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.Basic);
                                popup.AddTitle(responseTitle, 16, true);
                                popup.AddImage(optionIcons[iconName], 1.0f, false, new Vector2(0.05f, 0.1f));
                                popup.AddText(responseDescription, 12, true, 0.2f, 0.8f);
                                popup.AddRightButton("Close", DialogResult.CLOSE);
                                MainUI.AddPopupToOpenedQueue(popup);
                            }
                        }
                        // For Barren, Molten or Toxic, the colonies list is replaced with an empty
                        // one, the surface is unterraformed and marked as not generated, and the
                        // terrain is flagged to be drawn again. This runs after the UpdateMap and
                        // UpdateStats calls above, so those calls still saw the old colonies.
                        if (updateMap)
                        {
                            planet.colonies = new List<Colony>();
                            planet.Unterraform();
                            planet.generated = false;
                            PlanetScreen.instance.terrain.neverDrawn = true;


                            // When the screen is showing this planet, the graphics are refreshed
                            // only if a uranium deposit was destroyed during this run.
                            if (PlanetScreen.instance.IsActive && PlanetScreen.instance.planet == planet)
                            {
                                if (destroyActualDeposits)
                                {
                                    PlanetScreen.instance.RefreshGraphics();
                                }
                                PlanetScreen.instance.terrain.neverDrawn = true;
                            }
                        }

                    }
                }
            }



        }


        /// <summary>
        /// Every requirement list starts empty, and CheckIfPossible treats an empty list as no
        /// requirement of that kind.
        /// </summary>
        public Disaster()
        {
            options = new List<Option>();
            requiredBuildingNames = new List<string>();
            requiredBuildingNumber = new List<int>();
            requiredBuildingAbove = new List<bool>();
            requiredDeposits = new List<Deposit.DepositType>();
            requiredDepositNumber = new List<int>();
            requiredDepositAbove = new List<bool>();
            requiredStats = new List<DisasterStat>();
            requiredStatNumber = new List<int>();
            requiredStatAbove = new List<bool>();
            requiredPlanetType = new List<Planet.EnvironmentType>();
            requiredStarType = new List<int>();
            requiredRaceArchetype = new List<Race.Archetype>();
            requiredTechnologyNames = new List<string>();
            requiredTechnologyNot = new List<bool>();
        }

        public void AddPlanetRequirement(Planet.EnvironmentType type)
        {
            requiredPlanetType.Add(type);
        }

        /// <summary>
        /// The number is a spectral class, compared with parentStar.spectralClass.
        /// </summary>
        public void AddStarRequirement(int number)
        {
            requiredStarType.Add(number);
        }

        /// <summary>
        /// Appends to the three building lists together so that CheckIfPossible can read a name,
        /// its count and its direction with the same index.
        /// </summary>
        public void AddBuildingRequirement(string buildingName, int howmany, bool above)
        {
            requiredBuildingNames.Add(buildingName);
            requiredBuildingNumber.Add(howmany);
            requiredBuildingAbove.Add(above);
        }

        /// <summary>
        /// Private, like AddTechnologyRequirement; within this class only Initialise calls them.
        /// </summary>
        void AddRaceRequirement(Race.Archetype dep)
        {
            requiredRaceArchetype.Add(dep);
        }

        void AddTechnologyRequirement(string technologyName, bool not)
        {
            requiredTechnologyNames.Add(technologyName);
            requiredTechnologyNot.Add(not);
        }

        /// <summary>
        /// Appends to the three deposit lists together, with the same pairing rule as buildings.
        /// </summary>
        public void AddDepositRequirement(Deposit.DepositType type, int depositNumber, bool above)
        {
            requiredDeposits.Add(type);
            requiredDepositNumber.Add(depositNumber);
            requiredDepositAbove.Add(above);
        }

        public void AddStatRequirement(DisasterStat stat, int statNumber, bool above)
        {
            requiredStats.Add(stat);
            requiredStatNumber.Add(statNumber);
            requiredStatAbove.Add(above);
        }

        /// <summary>
        /// Appends with no upper limit. The parser supplies at most three distinct options per
        /// disaster, but a repeated name line adds the same object again.
        /// </summary>
        public void AddOption(Option option)
        {
            if (options.Count > 2)
            {
            }
            options.Add(option);
        }

        /// <summary>
        /// Returns false at the first requirement that fails and true only if all pass. The checks
        /// run in this order: turn, occupation, race, environment, star, buildings, technologies,
        /// deposits, then stats. Requirements of one kind must all hold; only the race, environment
        /// and star lists act as any-of sets. When race or technology requirements exist,
        /// planet.owner indexes Level.races and so must be a valid index.
        /// </summary>
        public bool CheckIfPossible(Planet planet)
        {

            //Check if disaster can happen because it is too early in the game
            if (Level.turn < requiredTurn)
            {
                return false;
            }

            // Passes only if the planet is held by someone other than its original owner and that
            // original owner has not been eliminated.
            if (requiredPlanetOccupied)
            {
                if (planet.owner == planet.originalOwner)
                {
                    return false;
                }
                if (Level.races[planet.originalOwner].eliminated)
                {
                    return false;
                }
            }

            //Check race archetype
            if (requiredRaceArchetype.Count > 0)
            {
                if (!requiredRaceArchetype.Contains(Level.races[planet.owner].archetype))
                {
                    return false;
                }
            }

            //Check if the planet type is wrong
            if (requiredPlanetType.Count > 0)
            {
                if (!requiredPlanetType.Contains(planet.environmentType))
                {
                    return false;
                }
            }

            //Check if the star type is wrong
            if (requiredStarType.Count > 0)
            {
                if (!requiredStarType.Contains(planet.parentStar.spectralClass))
                {
                    return false;
                }
            }

            //Check the buildings
            List<int> matchingBuildings = new List<int>();

            // Counts buildings for each requirement by exact, case-sensitive name match against
            // the planet's infrastructure.
            for (int i = 0; i < requiredBuildingNames.Count; i++)
            {
                matchingBuildings.Add(0);
            }

            for (int i = 0; i < requiredBuildingNames.Count; i++)
            {
                for (int j = 0; j < planet.infrastructure.Count; j++)
                {
                    if (requiredBuildingNames[i].Equals(planet.infrastructure[j].name))
                    {
                        matchingBuildings[i]++;
                    }
                }
            }

            // "above" means strictly more than the number; otherwise the count must be strictly
            // fewer. Example: above 2 passes with 3 matching buildings and fails with 2, and a
            // below requirement of 2 passes with 1 and fails with 2. A below requirement of 0 can
            // never pass.
            for (int i = 0; i < matchingBuildings.Count; i++)
            {
                if (requiredBuildingAbove[i])
                {
                    if (matchingBuildings[i] <= requiredBuildingNumber[i])
                    {
                        return false;
                    }
                }
                else
                {
                    if (matchingBuildings[i] >= requiredBuildingNumber[i])
                    {
                        return false;
                    }
                }
            }

            //Check the technologies
            for (int i = 0; i < requiredTechnologyNames.Count; i++)
            {
                // Technology names are compared case-insensitively with every entry in the owner's
                // technology list.
                bool researched = false;
                for (int j = 0; j < Level.races[planet.owner].technology.Count; j++)
                {
                    if (Level.races[planet.owner].technology[j].name.ToLowerInvariant() == requiredTechnologyNames[i].ToLowerInvariant())
                    {
                        researched = true;
                    }
                }
                // A negated requirement fails when the technology is found, and a normal one fails
                // when it is missing.
                if (requiredTechnologyNot[i] && researched)
                {
                    return false;
                }
                if (!requiredTechnologyNot[i] && !researched)
                {
                    return false;
                }
            }


            //Check the deposits

            List<int> matchingDeposits = new List<int>();

            // Deposits are counted by type and then judged by the same strict above/below rule as
            // buildings.
            for (int i = 0; i < requiredDeposits.Count; i++)
            {
                matchingDeposits.Add(0);
            }

            for (int i = 0; i < requiredDeposits.Count; i++)
            {
                for (int j = 0; j < planet.deposits.Count; j++)
                {
                    if (planet.deposits[j].type == requiredDeposits[i])
                    {
                        matchingDeposits[i]++;
                    }
                }
            }

            for (int i = 0; i < matchingDeposits.Count; i++)
            {
                if (requiredDepositAbove[i])
                {
                    if (matchingDeposits[i] <= requiredDepositNumber[i])
                    {
                        return false;
                    }
                }
                else
                {
                    if (matchingDeposits[i] >= requiredDepositNumber[i])
                    {
                        return false;
                    }
                }
            }
            
            //Check the stats
            for (int i = 0; i < requiredStats.Count; i++)
            {
                // Energy and food per turn are net flows: produced minus used, plus imported minus
                // exported. Example: 10 produced, 4 used, 2 imported and 3 exported gives 5, which
                // passes "above 4" but not "above 5".
                if (requiredStats[i] == DisasterStat.EnergyPerTurn)
                {
                    int statValue = (planet.energyProduced - planet.energyUsed) + (planet.energyImported - planet.energyExported);
                    if (requiredStatAbove[i])
                    {
                        if (statValue <= requiredStatNumber[i])
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (statValue >= requiredStatNumber[i])
                        {
                            return false;
                        }
                    }
                }

                if (requiredStats[i] == DisasterStat.FoodPerTurn)
                {
                    int statValue = (planet.foodProduced - planet.foodUsed) + (planet.foodImported - planet.foodExported);
                    if (requiredStatAbove[i])
                    {
                        if (statValue <= requiredStatNumber[i])
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (statValue >= requiredStatNumber[i])
                        {
                            return false;
                        }
                    }
                }

                if (requiredStats[i] == DisasterStat.HealthRating)
                {
                    if (requiredStatAbove[i])
                    {
                        if (planet.health <= requiredStatNumber[i])
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (planet.health >= requiredStatNumber[i])
                        {
                            return false;
                        }
                    }
                }

                // Metal per turn comes from the planet's own CalculateNetMetal rather than from
                // fields summed here.
                if (requiredStats[i] == DisasterStat.MetalPerTurn)
                {
                    int statValue = planet.CalculateNetMetal();
                    if (requiredStatAbove[i])
                    {
                        if (statValue <= requiredStatNumber[i])
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (statValue >= requiredStatNumber[i])
                        {
                            return false;
                        }
                    }
                }

                // PoliceRating is tested against planet.security.
                if (requiredStats[i] == DisasterStat.PoliceRating)
                {
                    if (requiredStatAbove[i])
                    {
                        if (planet.security <= requiredStatNumber[i])
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (planet.security >= requiredStatNumber[i])
                        {
                            return false;
                        }
                    }
                }

                if (requiredStats[i] == DisasterStat.Population)
                {
                    if (requiredStatAbove[i])
                    {
                        if (planet.populationStored <= requiredStatNumber[i])
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (planet.populationStored >= requiredStatNumber[i])
                        {
                            return false;
                        }
                    }
                }

                if (requiredStats[i] == DisasterStat.ResearchPerTurn)
                {
                    if (requiredStatAbove[i])
                    {
                        if (planet.researchPerTurn <= requiredStatNumber[i])
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (planet.researchPerTurn >= requiredStatNumber[i])
                        {
                            return false;
                        }
                    }
                }

                if (requiredStats[i] == DisasterStat.Morale)
                {
                    if (requiredStatAbove[i])
                    {
                        if (planet.morale <= requiredStatNumber[i])
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (planet.morale >= requiredStatNumber[i])
                        {
                            return false;
                        }
                    }
                }

                

            }

            return true;
        }

        /// <summary>
        /// rand.Next(0, 101) returns a value from 0 to 100 inclusive, so there are 101 outcomes. A
        /// chance of c passes on c + 1 of them. So 0 still fires about 1 time in 101, 25 fires 26
        /// times in 101, 100 or more always fires, and a negative chance never fires.
        /// </summary>
        internal bool RollChance(Random rand)
        {
            int roll = rand.Next(0,101);
            if (roll <= chance)
            {
                return true;
            }
            return false;
        }
    }
}
