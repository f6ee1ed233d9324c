/*
 * Models one resource deposit on a planet square and holds shared per-type display tables for
 * deposits. Initialise builds five static lists (colour, name, description, bonus label, icon)
 * with one entry per DepositType in enum order, so every table is read with (int)type as its
 * index. UpdateDescriptions then rewrites the bonus and description entries in place for the race
 * at Level.myRace. The constructor sets up per-race visibility arrays, special and strategic
 * flags, the starting amount and the depletion rate from the type, and for ancient ruins and
 * crashed ships it calls AssignRuinsRP, which scales depositAmountMax by distance from the nearest
 * homeworld, by nebula and by the revenant home planet. Destroy turns a deposit into a hidden
 * placeholder of type Invalid, and Level.races must be filled before any instance is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Predestination
{
    /// <summary>
    /// Instance fields are saved with the object, but static fields are not part of instance
    /// serialization, so the lookup tables below must be rebuilt by Initialise on each run.
    /// </summary>
    [Serializable]
    public class Deposit
    {
        public bool used;
        /// <summary>
        /// Set by the constructor for ruins, ships, excavated sites, Crystals, GoldDeposits,
        /// Uranium and the four strategic types, cleared again for OreDepleted, CoralMetal and the
        /// gas types, and cleared by Destroy.
        /// </summary>
        public bool special;
        /// <summary>
        /// grown and deepcore are set false by both the constructor and Destroy; nothing in this
        /// class sets them true.
        /// </summary>
        public bool grown;
        public bool deepcore;
        public bool linkable;
        /// <summary>
        /// The constructor sets this true only for OreDepleted.
        /// </summary>
        public bool depleted;
        /// <summary>
        /// The constructor sets this true only for AncientRuins and CrashedShip.
        /// </summary>
        public bool canDeplete;
        /// <summary>
        /// True only for CoffeeBeans, Helium3, Osmium and Neodymium; Destroy leaves it unchanged.
        /// </summary>
        public bool strategic;

        /// <summary>
        /// Set by Destroy, which at the same time sets type to Invalid and sq to -1.
        /// </summary>
        public bool destroyed;

        /// <summary>
        /// The three per-race arrays are indexed by race index and sized to Level.races.Count when
        /// the deposit is built or destroyed; both of those paths start every race as hidden, not
        /// known and not accessible.
        /// </summary>
        public bool[] hidden;
        public bool[] known;
        public bool[] accessible;

        /// <summary>
        /// Picks this deposit's entries in the static tables through (int)type; it becomes Invalid
        /// after Destroy.
        /// </summary>
        public DepositType type;

        /// <summary>
        /// Square index of the deposit on its planet; -1 after Destroy.
        /// </summary>
        public int sq;
        /// <summary>
        /// Starts as a random 100 to 124 when a Random is passed, otherwise 0, and is forced to 0
        /// for ruins, crashed ships, geothermal vents, coral, gases and depleted ore.
        /// </summary>
        public int depositAmount;
        /// <summary>
        /// Copies the starting depositAmount for most types; geothermal vents get 100, and ruins
        /// and crashed ships get 1000 or a distance-based value from AssignRuinsRP.
        /// </summary>
        public int depositAmountMax;
        /// <summary>
        /// Set per type in the constructor: 0 for the strategic types, Coal, GoldDeposits and
        /// geothermal vents, 2 for Ore and the gases, 50, 100 or 200 for the food types, and 1 for
        /// the rest.
        /// </summary>
        public int depletionRate;

        /// <summary>
        /// Starts empty in the constructor; Destroy does not clear it.
        /// </summary>
        public List<int> sharedWith;

        /// <summary>
        /// Icon per DepositType, taken from PlanetScreen.instance in Initialise; as in the lists
        /// below, entry i belongs to (DepositType)i.
        /// </summary>
        [NonSerialized]
        public static List<Texture2D> icon;

        /// <summary>
        /// Colour per type; any type whose Initialise branch sets no colour falls back to
        /// Colours.rareDeposit.
        /// </summary>
        [NonSerialized]
        public static List<Colour> color;

        /// <summary>
        /// Display name per type, set only by Initialise; UpdateDescriptions never changes it.
        /// </summary>
        [NonSerialized]
        public static List<string> name;

        /// <summary>
        /// Description per type; Initialise writes the first text and UpdateDescriptions overwrites
        /// it.
        /// </summary>
        [NonSerialized]
        public static List<string> description;

        /// <summary>
        /// Short label per type such as "+2" or "x2", also rewritten by UpdateDescriptions.
        /// </summary>
        [NonSerialized]
        public static List<string> bonus;

        /// <summary>
        /// Keeps code outside this class from creating a Deposit without a type, square and planet.
        /// </summary>
        private Deposit() { }

        /// <summary>
        /// Each call replaces all five lists with new ones, which discards anything
        /// UpdateDescriptions wrote, so UpdateDescriptions has to run again afterwards.
        /// PlanetScreen.instance must already hold its icons, since the loop reads them directly.
        /// </summary>
        public static void Initialise()
        {
            Deposit.color = new List<Colour>();
            Deposit.name = new List<string>();
            Deposit.description = new List<string>();
            Deposit.bonus = new List<string>();
            Deposit.icon = new List<Texture2D>();

            // Invalid is the last enum member, so its value equals the number of real types; the
            // loop visits them in order, which keeps each list index equal to the enum value.
            for (int i = 0; i < (int)DepositType.Invalid; i++)
            {
                DepositType type = (DepositType)i;
                // Fallback values for any branch below that does not set them: the rare-deposit
                // colour and empty strings.
                Colour col = Colours.rareDeposit;
                string desc = "";
                string na = "";
                string bo = "";
                bool strat = false;
                // Research gets "+100%" here, but UpdateDescriptions later replaces that label
                // with an empty one.
                if (type == DepositType.Research)
                {
                    col = Colours.researchDeposit;
                    bo = "+100%";
                    na = "Scientific Interest";
                    desc = "";
                }
                else if (type == DepositType.Ore)
                {
                    col = Colours.oreDeposit;
                    bo = "+2";
                    na = "Ore Deposit";
                    desc = "A common ore deposit that provides +2 metal/turn to an ore refinery.";
                }
                else if (type == DepositType.Coal)
                {
                    col = Colours.coalDeposit;
                    bo = "";
                    na = "Fossil Fuels";
                    desc = "A coal or oil deposit that can run a fossil fuel power plant.";
                }
                else if (type == DepositType.Uranium)
                {
                    col = Colours.uraniumDeposit;
                    bo = "";
                    na = "Uranium";
                    desc = "A large deposit of radioactive Uranium, enough to run a Nuclear Power Plant or other similar technology.";
                }
                else if (type == DepositType.Food)
                {
                    col = Colours.foodDeposit;
                    bo = "+100";
                    na = "Fertile Soil";
                    desc = "Fertile land that provides an additional +100 food/turn bonus. Requires a Cactus Farm (Reptilian) or AutoFarm (Humanoid) to cultivate.";
                }
                else if (type == DepositType.Cactus)
                {
                    col = Colours.foodDeposit;
                    bo = "+100";
                    na = "Cactus Plot";
                    desc = "A plot of natural cactus plants provide an additional +100 food/turn bonus. Requires a Cactus Farm (Reptilian) to cultivate.";
                }
                else if (type == DepositType.Fish)
                {
                    col = Colours.foodDeposit;
                    bo = "+50";
                    na = "Fish";
                    desc = "Fish abound in this area of the ocean, providing an additional +50 food/turn. Requires a Fishery or Fishing Coral Reef (Aquatic) to cultivate.";
                }
                else if (type == DepositType.LandAnimals)
                {
                    col = Colours.foodDeposit;
                    bo = "+200";
                    na = "Land Animals";
                    desc = "Native land animals have adapted to the environment on this part of the planet, providing +200 food/turn and +1% Morale. Requires an AutoFarm (Humanoid) to cultivate.";
                }
                else if (type == DepositType.Helium3)
                {
                    bo = "";
                    na = "Helium-3";
                    desc = "Strategic Resource: A rare isotope of Helium that acts as an engine catalyst, increasing the speeds of all ships by +1 hex in combat and +2 ly/turn in warp.";
                }
                else if (type == DepositType.Osmium)
                {
                    bo = "";
                    na = "Osmium-186";
                    desc = "Strategic Resource: A rare isotope of Osmium with useful molecular compression properties, improving the effective armour hitpoints on all ships by 10%.";
                }
                else if (type == DepositType.Neodymium)
                {
                    bo = "";
                    na = "Neodymium-150";
                    desc = "Strategic Resource: A rare isotope of Neodymium that can produce efficient focusing crystals, increasing beam weapon damage on all of your ships by 10%.";
                }
                else if (type == DepositType.CoffeeBeans)
                {
                    bo = "Yay!";
                    na = "Coffee Beans";
                    desc = "Strategic Resource: What's the point of building an interstellar empire if you can't get a good cup of coffee? Increases all research in your empire by 5%.";
                }
                else if (type == DepositType.AncientRuins)
                {
                    bo = "100%";
                    na = "Ancient Ruins";
                    desc = "Ancient ruins that could be the key to unlocking advanced planetary technology.";
                }
                else if (type == DepositType.CrashedShip)
                {
                    bo = "100%";
                    na = "Crashed Ship";
                    desc = "A crashed ship that could contain advanced starship technology or weapons.";
                }
                else if (type == DepositType.Crystals)
                {
                    bo = "+1";
                    na = "Crystal Deposit";
                    desc = "A deposit of gemstones, useful for industry and trade. Provides 1 BC/turn and 1 Metal/turn.";
                }
                else if (type == DepositType.GoldDeposits)
                {
                    bo = "+1";
                    na = "Gold Deposit";
                    desc = "A rich deposit of Gold provides 1 BC/turn.";
                }
                else if (type == DepositType.GeothermalVent)
                {
                    // Geothermal vents are the only type coloured from the planet-energy palette.
                    col = Colours.planetEnergyGeothermal;
                    bo = "x2";
                    na = "Geothermal Vent";
                    desc = "A Geothermal Power Plant built on this vent will generate double the amount of energy per turn.";
                }
                else if (type == DepositType.ExcavatedShip)
                {
                    bo = "50%";
                    na = "Excavated Ship";
                    desc = "This ancient ship has been fully excavated, but will continue to give a +50% bonus to Research in the connected city.";
                }
                else if (type == DepositType.ExcavatedRuins)
                {
                    bo = "50%";
                    na = "Excavated Ruins";
                    desc = "This ancient piece of infrastructure has been excavated, but is too badly damaged to reactivate. It continues to provide +50% Research in the connected city.";
                }
                else if (type == DepositType.ExcavatedRuins2)
                {
                    bo = "--";
                    na = "Excavated Ruins";
                    desc = "This ancient piece of infrastructure has been excavated and reactivated! It also continues to provide +50% Research in the connected city.";
                }
                else if (type == DepositType.OreDepleted)
                {
                    col = Colours.oreDeposit;
                    bo = "+1";
                    na = "Depleted Ore Deposit";
                    desc = "This Ore Deposit has been depleted, and will only produce +1 metal/turn.";
                }
                else if (type == DepositType.CoralMetal)
                {
                    col = Colours.oreDeposit;
                    bo = "+1";
                    na = "Metallic Coral";
                    desc = "This coral extracts metallic ions from the ocean and incorporates them into metallic composite materials, producing 1 Metal/turn.";
                }
                else if (type == DepositType.GasAmmonia)
                {
                    col = Colours.oreDeposit;
                    bo = "+2";
                    na = "Ammonia Gas";
                    desc = "A corrosive gas that has many industrial applications, producing 2 Metal/turn.";
                }
                else if (type == DepositType.GasXenon)
                {
                    col = Colours.oreDeposit;
                    bo = "+2";
                    na = "Xenon Gas";
                    desc = "A rare noble gas that can be used in scientific research, producing 2 Research/turn.";
                }
                else if (type == DepositType.GasMethane)
                {
                    col = Colours.oreDeposit;
                    bo = "+2";
                    na = "Methane Gas";
                    desc = "A highly combustable gas that can be used as a power source, producing 2 Energy/turn.";
                }

                // These adds sit after the branch chain, so each type gets exactly one entry in
                // each of these four lists, even if no branch matched it.
                Deposit.color.Add(col);
                Deposit.name.Add(na);
                Deposit.description.Add(desc);
                Deposit.bonus.Add(bo);

                // Every enum member before Invalid has a branch in this chain. A new type added
                // without a branch would get no icon, which shifts every later icon onto the wrong
                // index.
                if (type == DepositType.AncientRuins)
                    Deposit.icon.Add(PlanetScreen.instance.ancientruinsIcon);
                else if (type == DepositType.ExcavatedRuins)
                    Deposit.icon.Add(PlanetScreen.instance.ancientruinsIcon);
                else if (type == DepositType.ExcavatedRuins2)
                    Deposit.icon.Add(PlanetScreen.instance.ancientruinsIcon);
                else if (type == DepositType.Coal)
                    Deposit.icon.Add(PlanetScreen.instance.coalIcon);
                else if (type == DepositType.CrashedShip)
                    Deposit.icon.Add(PlanetScreen.instance.crashedshipIcon);
                else if (type == DepositType.ExcavatedShip)
                    Deposit.icon.Add(PlanetScreen.instance.crashedshipIcon);
                else if (type == DepositType.Crystals)
                    Deposit.icon.Add(PlanetScreen.instance.crystalsIcon);
                else if (type == DepositType.Food)
                    Deposit.icon.Add(PlanetScreen.instance.foodIcon);
                else if (type == DepositType.Cactus)
                    Deposit.icon.Add(PlanetScreen.instance.cactusIcon);
                else if (type == DepositType.GoldDeposits)
                    Deposit.icon.Add(PlanetScreen.instance.golddepositsIcon);
                else if (type == DepositType.Ore)
                    Deposit.icon.Add(PlanetScreen.instance.mineralIcon);
                else if (type == DepositType.OreDepleted)
                    Deposit.icon.Add(PlanetScreen.instance.mineralIcon);
                else if (type == DepositType.Research)
                    Deposit.icon.Add(PlanetScreen.instance.researchIcon);
                else if (type == DepositType.Uranium)
                    Deposit.icon.Add(PlanetScreen.instance.uraniumIcon);
                else if (type == DepositType.GeothermalVent)
                    Deposit.icon.Add(PlanetScreen.instance.unknownIcon);
                else if (type == DepositType.CoffeeBeans)
                    Deposit.icon.Add(PlanetScreen.instance.coffeebeanIcon);
                else if (type == DepositType.Fish)
                    Deposit.icon.Add(PlanetScreen.instance.fishIcon);
                else if (type == DepositType.Helium3)
                    Deposit.icon.Add(PlanetScreen.instance.heliumIcon);
                else if (type == DepositType.LandAnimals)
                    Deposit.icon.Add(PlanetScreen.instance.landanimalsIcon);
                else if (type == DepositType.Neodymium)
                    Deposit.icon.Add(PlanetScreen.instance.neodymiumIcon);
                else if (type == DepositType.Osmium)
                    Deposit.icon.Add(PlanetScreen.instance.osmiumIcon);
                else if (type == DepositType.CoralMetal)
                    Deposit.icon.Add(PlanetScreen.instance.coralIcon);
                else if (type == DepositType.GasAmmonia)
                    Deposit.icon.Add(PlanetScreen.instance.gasAmmoniaIcon);
                else if (type == DepositType.GasMethane)
                    Deposit.icon.Add(PlanetScreen.instance.gasMethaneIcon);
                else if (type == DepositType.GasXenon)
                    Deposit.icon.Add(PlanetScreen.instance.gasXenonIcon);
            }
        }

        /// <summary>
        /// Writes into existing list slots by index, so Initialise must have run first or the
        /// indexers throw; names, colours and icons keep their Initialise values.
        /// Level.races[Level.myRace] must be valid, since each pass reads it.
        /// </summary>
        public static void UpdateDescriptions()
        {
            for (int i = 0; i < (int)DepositType.Invalid; i++)
            {
                // Metal yield shown for Ore, Crystals and GoldDeposits: 2 normally and 3 with
                // enableCarbonideDrills, so with drills Ore reads "+3" and "A common ore deposit
                // that provides +3 Metal/turn."
                int minerals = 2;
                if (Level.races[Level.myRace].enableCarbonideDrills)
                    minerals = 3;
                DepositType type = (DepositType)i;
                // The branches follow the same type list as Initialise, but the values here
                // replace the ones set there; for example, Research ends with an empty label and
                // the Excavated types end with "+100%".
                if (type == DepositType.Research)
                {
                    Deposit.bonus[i] = "";
                    Deposit.description[i] = "";
                }
                else if (type == DepositType.Ore)
                {
                    Deposit.bonus[i] = "+" + minerals;
                    // Here and in the later branches that use concatenation, the description is
                    // built from the label just stored, so both show the same number.
                    Deposit.description[i] = "A common ore deposit that provides " + Deposit.bonus[i] + " Metal/turn.";
                }
                else if (type == DepositType.Coal)
                {
                    Deposit.bonus[i] = "";
                    Deposit.description[i] ="A coal or oil deposit that can run a fossil fuel power plant.";
                }
                else if (type == DepositType.Uranium)
                {
                    Deposit.bonus[i] = "";
                    Deposit.description[i] ="A large deposit of radioactive Uranium, enough to run a Nuclear Power Plant or other similar technology.";
                }
                else if (type == DepositType.Food)
                {
                    Deposit.bonus[i] = "+100";
                    Deposit.description[i] ="Fertile land that provides an additional " + Deposit.bonus[i] + " Food/turn bonus. Requires a Cactus Farm or AutoFarm to cultivate.";
                }
                else if (type == DepositType.Cactus)
                {
                    Deposit.bonus[i] = "+100";
                    Deposit.description[i] = "A plot of natural cactus plants provide an additional " + Deposit.bonus[i] + " Food/turn bonus. Requires a Cactus Farm to cultivate.";
                }
                else if (type == DepositType.Fish)
                {
                    Deposit.bonus[i] = "+50";
                    Deposit.description[i] = "Fish abound in this area of the ocean, providing an additional " + Deposit.bonus[i] + " Food/turn. Requires a Fishery or Fishing Coral Reef to cultivate.";
                }
                else if (type == DepositType.LandAnimals)
                {
                    Deposit.bonus[i] = "+200";
                    Deposit.description[i] = "Native land animals have adapted to the environment on this part of the planet, providing " + Deposit.bonus[i] + " Food/turn and +1% Morale. Requires an AutoFarm to cultivate.";
                }
                else if (type == DepositType.Helium3)
                {
                    // The three isotope types show "!" as their label after this update.
                    Deposit.bonus[i] = "!";
                    Deposit.description[i] = "Strategic Resource: A rare isotope of Helium that acts as an engine catalyst, increasing the speeds of all ships by +1 hex in combat and +2 ly/turn in warp.";
                }
                else if (type == DepositType.Osmium)
                {
                    Deposit.bonus[i] = "!";
                    Deposit.description[i] = "Strategic Resource: A rare isotope of Osmium with useful molecular compression properties, improving the effective armour hitpoints on all ships by 10%.";
                }
                else if (type == DepositType.Neodymium)
                {
                    Deposit.bonus[i] = "!";
                    Deposit.description[i] = "Strategic Resource: A rare isotope of Neodymium that can produce efficient focusing crystals, increasing beam weapon damage on all of your ships by 10%.";
                }
                else if (type == DepositType.CoffeeBeans)
                {
                    Deposit.bonus[i] = "Yay!";
                    Deposit.description[i] = "Strategic Resource: What's the point of building an interstellar empire if you can't get a good cup of coffee? Increases all research in your empire by 5%.";
                }
                else if (type == DepositType.AncientRuins)
                {
                    Deposit.bonus[i] = "100%";
                    Deposit.description[i] = "Ancient ruins that could be the key to unlocking advanced planetary technology.";
                }
                else if (type == DepositType.CrashedShip)
                {
                    Deposit.bonus[i] = "100%";
                    Deposit.description[i] = "A crashed ship that could contain advanced starship technology or weapons.";
                }
                else if (type == DepositType.Crystals)
                {
                    // Crystals and GoldDeposits follow the same minerals value as Ore, so they
                    // also change from "+2" to "+3" with drills.
                    Deposit.bonus[i] = "+" + minerals;
                    Deposit.description[i] = "A deposit of gemstones, useful for industry and trade. Provides " + Deposit.bonus[i] + " Metal/turn and a bonus of 2 BC/turn.";
                }
                else if (type == DepositType.GoldDeposits)
                {
                    Deposit.bonus[i] = "+" + minerals;
                    Deposit.description[i] = "A rich deposit of Gold, useful for industry and trade. Provides " + Deposit.bonus[i] + " Metal/turn and a bonus of 1 BC/turn.";
                }
                else if (type == DepositType.GeothermalVent)
                {
                    Deposit.bonus[i] = "x2";
                    Deposit.description[i] = "A Geothermal Power Plant built on this vent will generate double the amount of energy per turn.";
                }
                else if (type == DepositType.ExcavatedShip)
                {
                    Deposit.bonus[i] = "+100%";
                    Deposit.description[i] = "This ancient ship has been fully excavated, but will continue to give a " + Deposit.bonus[i] + " bonus to Research in the connected city.";
                }
                else if (type == DepositType.ExcavatedRuins)
                {
                    Deposit.bonus[i] = "+100%";
                    Deposit.description[i] = "This ancient piece of infrastructure has been excavated, but is too badly damaged to reactivate. It continues to provide " + Deposit.bonus[i] + " Research in the connected city.";
                }
                else if (type == DepositType.ExcavatedRuins2)
                {
                    Deposit.bonus[i] = "+100%";
                    Deposit.description[i] = "This ancient piece of infrastructure has been excavated and reactivated! It also continues to provide " + Deposit.bonus[i] + " Research in the connected city.";
                }
                else if (type == DepositType.OreDepleted)
                {
                    Deposit.bonus[i] = "+1";
                    Deposit.description[i] = "This Ore Deposit has been depleted, and will only produce " + Deposit.bonus[i] + " Metal/turn.";
                }
                else if (type == DepositType.CoralMetal)
                {
                    Deposit.bonus[i] = "+1";
                    Deposit.description[i] = "This coral extracts metallic ions from the ocean and incorporates them into metallic composite materials, producing " + Deposit.bonus[i] + " Metal/turn.";
                }
                else if (type == DepositType.GasAmmonia)
                {
                    Deposit.bonus[i] = "+2";
                    Deposit.description[i] = "A corrosive gas that has many industrial applications, producing " + Deposit.bonus[i] + " Metal/turn.";
                }
                else if (type == DepositType.GasXenon)
                {
                    Deposit.bonus[i] = "+2";
                    Deposit.description[i] = "A rare noble gas that can be used in scientific research, producing " + Deposit.bonus[i] + " Research/turn.";
                }
                else if (type == DepositType.GasMethane)
                {
                    Deposit.bonus[i] = "+2";
                    Deposit.description[i] = "A highly combustable gas that can be used as a power source, producing " + Deposit.bonus[i] + " Energy/turn.";
                }
            }
        }

        /// <summary>
        /// Keeps the object but marks it gone. Its type becomes Invalid, which has no entry in the
        /// static tables, so callers must check destroyed or type before indexing them.
        /// </summary>
        public void Destroy()
        {
            this.destroyed = true;
            this.type = DepositType.Invalid;
            this.sq = -1;

            // The arrays are reallocated at the current race count rather than cleared in place,
            // so their length follows Level.races as it is now.
            this.hidden = new bool[Level.races.Count];
            this.accessible = new bool[Level.races.Count];
            this.known = new bool[Level.races.Count];

            for (int i = 0; i < Level.races.Count; i++)
            {
                this.hidden[i] = true;
                this.accessible[i] = false;
                this.known[i] = false;
            }

            // Amounts, depletion fields, strategic and sharedWith are left as they were.
            this.special = false;
            this.deepcore = false;
            this.grown = false;
        }

        /// <summary>
        /// Level.races must already be filled, since the per-race arrays take their length from it.
        /// A null rand leaves the starting amount at 0. A null or non-existent planet means ruins
        /// and ships keep the flat 1000 maximum, because AssignRuinsRP is skipped.
        /// </summary>
        public Deposit(DepositType depositType, int square, Random rand, Planet planet)
        {
            this.type = depositType;
            this.sq = square;
            // Every race starts with the deposit hidden, unknown and inaccessible.
            this.hidden = new bool[Level.races.Count];
            this.accessible = new bool[Level.races.Count];
            this.known = new bool[Level.races.Count];

            for (int i = 0; i < Level.races.Count; i++)
            {
                this.hidden[i] = true;
                this.accessible[i] = false;
                this.known[i] = false;
            }

            this.special = false;
            this.deepcore = false;
            this.grown = false;

            // Ruins, crashed ships, excavated sites, Crystals, GoldDeposits and Uranium are
            // flagged special; the four strategic resources below get both special and strategic.
            if (type == DepositType.ExcavatedShip)
                special = true;
            if (type == DepositType.ExcavatedRuins2)
                special = true;
            if (type == DepositType.ExcavatedRuins)
                special = true;
            if (type == DepositType.AncientRuins)
                special = true;
            if (type == DepositType.CrashedShip)
                special = true;
            if (type == DepositType.Crystals)
                special = true;
            if (type == DepositType.GoldDeposits)
                special = true;
            if (type == DepositType.Uranium)
                special = true;
            if (type == DepositType.CoffeeBeans)
            {
                special = true;
                strategic = true;
            }
            if (type == DepositType.Helium3)
            {
                special = true;
                strategic = true;
            }
            if (type == DepositType.Osmium)
            {
                special = true;
                strategic = true;
            }
            if (type == DepositType.Neodymium)
            {
                special = true;
                strategic = true;
            }

            this.sharedWith = new List<int>();

            // Random.Next excludes its upper bound, so the roll is 100 to 124; the maximum then
            // copies it, giving a full deposit.
            if (rand != null)
                this.depositAmount = rand.Next(100, 125);
            this.depositAmountMax = this.depositAmount;

            // Defaults before the per-type overrides; the blocks run in order, so a later
            // assignment for the same type wins.
            this.depletionRate = 1;
            this.canDeplete = false;

            if (type == DepositType.CoffeeBeans)
                this.depletionRate = 0;
            if (type == DepositType.Helium3)
                this.depletionRate = 0;
            if (type == DepositType.Osmium)
                this.depletionRate = 0;
            if (type == DepositType.Neodymium)
                this.depletionRate = 0;
            if (type == DepositType.Coal)
                this.depletionRate = 0;
            if (type == DepositType.GoldDeposits)
                this.depletionRate = 0;
            if (type == DepositType.Crystals)
                this.depletionRate = 1;
            if (type == DepositType.LandAnimals)
                this.depletionRate = 200;
            if (type == DepositType.Fish)
                this.depletionRate = 50;
            if (type == DepositType.Food)
                this.depletionRate = 100;
            if (type == DepositType.Cactus)
                this.depletionRate = 100;
            if (type == DepositType.Ore)
                this.depletionRate = 2;
            // OreDepleted starts empty and already marked depleted.
            if (type == DepositType.OreDepleted)
            {
                this.depletionRate = 1;
                this.depleted = true;
                this.canDeplete = false;
                this.depositAmount = 0;
                this.depositAmountMax = 0;
                this.special = false;
            }

            // Coral and the three gas types also start at zero amounts and cannot deplete; they
            // differ only in rate, 1 for coral and 2 for each gas.
            if (type == DepositType.CoralMetal)
            {
                this.depletionRate = 1;
                this.depleted = false;
                this.canDeplete = false;
                this.depositAmount = 0;
                this.depositAmountMax = 0;
                this.special = false;
            }

            if (type == DepositType.GasMethane)
            {
                this.depletionRate = 2;
                this.depleted = false;
                this.canDeplete = false;
                this.depositAmount = 0;
                this.depositAmountMax = 0;
                this.special = false;
            }

            if (type == DepositType.GasXenon)
            {
                this.depletionRate = 2;
                this.depleted = false;
                this.canDeplete = false;
                this.depositAmount = 0;
                this.depositAmountMax = 0;
                this.special = false;
            }

            if (type == DepositType.GasAmmonia)
            {
                this.depletionRate = 2;
                this.depleted = false;
                this.canDeplete = false;
                this.depositAmount = 0;
                this.depositAmountMax = 0;
                this.special = false;
            }

            // Ruins and crashed ships start at 0 with a maximum of 1000, which AssignRuinsRP
            // replaces when the planet exists.
            if (type == DepositType.CrashedShip || type == DepositType.AncientRuins)
            {
                this.canDeplete = true;
                this.depositAmountMax = 1000;
                this.depositAmount = 0;

                if (planet != null && planet.exists)
                {
                    // The current deposit count is passed only to vary the random seed inside
                    // AssignRuinsRP.
                    this.AssignRuinsRP(planet, planet.deposits.Count);
                }
            }

            // Geothermal vents get a fixed maximum of 100 and a depletion rate of 0.
            if (type == DepositType.GeothermalVent)
            {
                this.depositAmountMax = 100;
                this.depositAmount = 0;
                this.depletionRate = 0;
                this.canDeplete = false;
            }
        }

        /// <summary>
        /// The numeric order is the index into every static table. Invalid must stay last, because
        /// the loops use it as the type count and Destroy uses it to mark removed deposits. A new
        /// type goes before Invalid and needs a branch in the icon chain of Initialise.
        /// </summary>
        public enum DepositType
        {
            Ore,
            Coal,
            Uranium,
            Research,
            Food,
            Crystals,
            AncientRuins,
            GoldDeposits,
            CrashedShip,
            GeothermalVent,
            OreDepleted,
            ExcavatedShip,
            ExcavatedRuins,
            ExcavatedRuins2,
            CoffeeBeans,
            Fish,
            Helium3,
            LandAnimals,
            Osmium,
            Neodymium,
            CoralMetal,
            GasMethane,
            GasXenon,
            GasAmmonia,
            Cactus,
            Invalid,
        }

        /// <summary>
        /// Sets depositAmountMax only for AncientRuins and CrashedShip and returns early for any
        /// other type or a null planet. The value rises with distance from the nearest homeworld,
        /// doubles in a nebula up to 4000, becomes 8000 on the revenant home planet, and then gets
        /// a seeded jitter.
        /// </summary>
        public void AssignRuinsRP(Planet planet, int depositIndex)
        {
            // Stays at float.MaxValue when no race has both a homeworld and a non-negative
            // homeSystem, and that skips the distance tiers below.
            float closestRaceDist = float.MaxValue;

            if (planet == null)
                return;
            if (type != DepositType.AncientRuins && type != DepositType.CrashedShip)
                return;

            // A homeworld counts as distance 0, so it lands in the lowest tier.
            if (planet.Homeworld)
            {
                closestRaceDist = 0f;
            }
            else
            {
                for (int i = 0; i < Level.races.Count; i++)
                {
                    // Races flagged nohomeworld or with a negative homeSystem are skipped; the
                    // rest are compared by straight-line distance between their home star and this
                    // planet's star.
                    if (!Level.races[i].nohomeworld)
                    {
                        if (Level.races[i].homeSystem >= 0)
                        {
                            float dist = Vector3.Distance(Level.galaxy.stars[Level.races[i].homeSystem].StarPosition, planet.parentStar.StarPosition);
                            if (dist < closestRaceDist)
                            {
                                closestRaceDist = dist;
                            }
                        }
                    }
                }
            }

            // The tiers are separate ifs, so each later one overwrites the earlier one. A distance
            // of 30 passes >2 (2000) and >25 (3000) but not >50, ending at 3000; 2 or less gives
            // 1000, and over 50 gives 4000.
            if (closestRaceDist < float.MaxValue)
            {
                if (closestRaceDist <= 2f)
                {
                    depositAmountMax = 1000;
                }
                if (closestRaceDist > 2f)
                {
                    depositAmountMax = 2000;
                }
                if (closestRaceDist > 25f)
                {
                    depositAmountMax = 3000;
                }
                if (closestRaceDist > 50f)
                {
                    depositAmountMax = 4000;
                }
            }

            // A star with a nebulaNumber of 0 or more doubles the value and caps it at 4000: 1000
            // becomes 2000, while 2000 and 3000 both end at 4000.
            if (planet.parentStar.nebulaNumber > -1)
            {
                depositAmountMax *= 2;
                depositAmountMax = Math.Min(depositAmountMax, 4000);
            }

            // All three revenant checks must pass and the planet must be that exact home planet
            // object; then 8000 replaces every earlier result, the nebula cap included.
            if (Level.revenants != null)
            {
                if (Level.revenants.homeSystem >= 0)
                {
                    if (Level.revenants.homePlanet >= 0)
                    {
                        Planet homePlanet = Level.galaxy.stars[Level.revenants.homeSystem].planets[Level.revenants.homePlanet];
                        if (homePlanet != null && homePlanet.exists)
                        {
                            if (planet == homePlanet)
                            {
                                depositAmountMax = 8000;
                            }
                        }
                    }
                }
            }

            // now slightly randomise
            Random rand = new Random(planet.seed + depositIndex * 7);
            // The seed is planet.seed plus depositIndex * 7, so the same planet and index always
            // give the same jitter. The upper bound of Random.Next is exclusive: up to 2000 the
            // change is -100 to 499 (1000 becomes 900 to 1499), and above 2000 it is -750 to 749
            // (8000 becomes 7250 to 8749).
            if (depositAmountMax <= 1000)
            {
                // When no distance tier applied and the revenant check did not match, the jitter
                // is added to whatever maximum the deposit already held.
                this.depositAmountMax += rand.Next(-100, 500);
            }
            else if (depositAmountMax <= 2000)
            {
                this.depositAmountMax += rand.Next(-100, 500);
            }
            else
            {
                this.depositAmountMax += rand.Next(-750, 750);
            }
        }
    }
}
