/*
 * Models one combat ship: it builds its live weapon, module and shield lists from a ModularShip
 * design plus its owning race's researched bonuses, resolves incoming fire through angle-selected
 * shields and then armour, lays itself out on the hex grid of the active FleetCombat, and advances
 * its per-turn state. The constructor picks size, command points and starting marines from the
 * ship class, then calls UpdateModulesAndWeaponsAttached before UpdateStats, because the stats are
 * read from the freshly built module list. Much of the code reads shared global state: Level.races
 * indexed by owner, Level.council, FleetCombat.instance and MainUI.damageNumbers. Each combat turn
 * goes through EndTurn, which ticks equipment, regenerates and counts down status effects, while
 * Reset runs EndTurn and then restores full values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;
using System.Reflection;

namespace Predestination
{
    /// <summary>
    /// Serializable, so every instance field below takes part when a ship is serialized, apart from
    /// aiMove, which is marked NonSerialized.
    /// </summary>
    [Serializable]
    public class Ship
    {
        //Every ship begins the game as a probe and is turned into a specific design.
        //This state represents their modular status as a probe in the beginning.
        public int owner; //Race
        public int originalOwner; //Who originally built the ship (in case you capture it, you can't build exact copies of it unless you got the design from other sources)
        public int speed; //Used to generate movement points.
        public int size; //How much it takes up in fleet combat and rotation cost.
        public int movePointsLeft; //Ticks down as the ship moves in fleet combat. Also used for spooling up FTL.
        public int facing;//0-5 to say which direction the ship is naturally facing, regardless of which direction it is travelling
        public int ftlSpeedCap;
        public int order; //What is the ship's currently selected action?
        public bool hologram; //Is it just a hologram for weapon purchases?

        public bool exploding = false; //Whether the ship just flagged for explosion
        public bool retreating; //Gets out when the player retreats.
        public bool visible; //Whether the ship is drawn.
        public bool cloaked; //If the ship is cloaked or not.
        public bool discovered; //Whether the ship was discovered by someone else.
        public bool isPlanet; //Whether this ship stands in for a planet.

        public int dieInXTurns; //used to make planets spend X turns becoming dead

        public int FTLSpoolupTime; //How long it takes to spool up for FTL. Normally 1.
        public int FTLSpoolupTimeLeft; //Decreases whenever FTL is called to be spooled up. Normally counteracted at the start of a turn. If this is 0, then ship can move FTL.

        public int initiativeBonus;
        /// <summary>
        /// Anchor hex for the footprint; Move sets it together with weaponSquare and squares, so
        /// changing it directly leaves squares describing the old position.
        /// </summary>
        public int centreSquare; //Where in the hex grid it's centred.
        /// <summary>
        /// Equals centreSquare except on Titans and DoomStars, where Move shifts it to the
        /// neighbouring hex in the facing direction.
        /// </summary>
        public int weaponSquare;
        public float globalSensorRange; //Each closeby ship is revealed within this range.

        /// <summary>
        /// Works as a multiplier that shrinks as dodging improves: UpdateStats starts it at 1,
        /// every dodge source lowers it, and MilitaryScore rewards 1 - dodgeChance.
        /// </summary>
        public float dodgeChance;
        /// <summary>
        /// Rebuilt by Move from Squares; CheckForCollision compares a candidate footprint against
        /// other alive ships' lists, so a stale list blocks the wrong hexes.
        /// </summary>
        public List<int> squares; //What hexes this ship is taking up.
        public List<Weapon> weapons; //What weapons the ship has (which is more complex internally than the intended design, to allow for things like combat upgrades)
        public Weapon selectedWeapon; //In the UI, a weapon is selected to be fired at a target or when it is enabled.
        public List<Module> modules; //Similar thing. Modules on a ship are for a variety of things.
        public string name; //What's this ship class called?
        public int lastInitiativeRoll;
        [NonSerialized]
        public static RenderTarget2D renderTarget;

        /// <summary>
        /// Cleared at the start of every Attack; SimulateAttack counts the runs in which it is set
        /// into its Z component.
        /// </summary>
        bool wouldDie = false; //Used internally for checking whether the ship would die from an attack (predicted attacks do not modify hp)
        public bool salvaged; //Whether this ship was a merchant ship
        public int commandPoints; //How many command points this ship uses up. 0 for all except for capital ships.
        public bool coloniseOnArrival; //Whether this ship has an order to colonise a planet
        public bool scanOnArrival;
        public bool spyOnArrival;
        public bool attackOnArrival;
        public int destinationPlanet; //Where should this ship be colonising
        public PlanetAI coloniseAI; //Who's doing the ordering?
        public int attackPlanet;
        public List<Building> buildings; //For orbital cannons
        public ShipCrew crew;
        public ShipCrew marines;
        public int marineBonus;
        public int fakeFleetStarDest;
        public int fakeFleetStarOrig;
        public Deployable deployable;
        public List<Vector3> highlightpath;
        public VertexPositionColor[] path;



        public bool missile; //false for most ships, true for explosive missles and bombs, and orbital mines
        public bool drone; //uses game AI
        public bool passive; //can not ever do anything, always stationary
        public bool mine; //becomes a gravity well when it would die. changes state to location unexist once it explodes.
        /// <summary>
        /// -99 after construction, -1 while MissileTargetShip is tracking a ship, otherwise the hex
        /// set by MissileTargetHex.
        /// </summary>
        public int hexTarget; //where do I want to go?
        public Ship shipTarget; //otherwise wait until I can see him
        public bool beingdragged; //moving with the mouse
        public Ship whoFiredMe; //out of all the people who targeted me who shot first
        public Weapon whichWeaponWasI; //what weapon did that guy use to hit me
        public ShipAI missileAI = ShipAI.Dumb; //What AI routine does this thingue have? Most things will just go straight for the ship it's after, ignoring targets of opportunity.
        public int paralyzed; //Disabled for a small number of turns (for non ai ships)
        public int invulnerability; //immune to damage for X turns

        public enum ShipAI
        {
            Dumb,
            Smart,
            Cautious
        }
        public ShipState state;

        public enum ShipState
        {
            Alive, //In the game
            Disabled, //Stopped working
            Wreck, //Standing around as an asteroid
            Destroyed,//Removed in fleet combat, but still good for post-battle shenanigans
            Retreated,
            Unexist
        }
        /// <summary>
        /// -1 until the first facing is applied; Move records here the facing that the current
        /// squares list was built with.
        /// </summary>
        public int lastfacing; //What was in squares
        /// <summary>
        /// -1 until Move copies the battle grid size; Squares passes these fields to Shared.HexList
        /// for every neighbour lookup.
        /// </summary>
        public int numGridsx; //How many hexes this is on in the x axis
        public int numGridsy; //How many hexes this is on in the y axis
        public float shieldRechargeRate;
        public float armourRegen;
        public bool notAShip; //Can't be targeted
        public int warpInDelay;
        public bool selfdestructing;
        public int selfdestructSize;
        public int selfdestructCountdown;
        public bool immobilised;
        public int speedDampening;
        /// <summary>
        /// UpdateStats resets it to 1 on every recalculation; each Turn step subtracts it from
        /// movePointsLeft.
        /// </summary>
        public int rotationCost; //For immovable members of the fleet battle, i.e. planets and bombers
        public bool isOrbitalCannon;
        public Vector3 planetDrawPos;

        //These are used in displaying the ships.

        public bool engineSoundPlaying;
        //Everything here and below this line is for all kinds of ships.

        public float armour; //What a ship has left until it is blown up
        /// <summary>
        /// Derived in UpdateStats from race base armour, armour tech, captain, flat module armour
        /// and module percentages; Reset and RegenerateShields use it as the ceiling for armour.
        /// </summary>
        public float maxArmour; //How beefy the ship is.
        public float armourDamageReduction; //Sometimes armour is useful at reducing damage
        public List<Shield> shields; //Deflecte most damage until they are whittled down



        [NonSerialized]
        public AIMove aiMove; //Where will I be?
        public bool ai; //whether I'm just following an AI
        public bool dieOnFire; //for missiles that can hurt their launchers
        public bool dieOnBombPlanet; //for bombers. Remove themselves from the fleet once they have unloaded their weaponry on a planet.
        /// <summary>
        /// EndTurn counts it down and switches ai off on the turn it reaches zero.
        /// </summary>
        public int aiTurns; //for how long would this promise for me to go on AI mode be in force
        public ShipClass shipClass; //general designation of the ship
        public ModularShip shipDesign; //modular version
        public ShipCaptain captain; //what is the first officer like?
        /// <summary>
        /// projectileAim, beamFocus and beamCrit are summed from module effects in UpdateStats;
        /// BeamFocus strengths are divided by 100 first.
        /// </summary>
        public int projectileAim;
        public float beamFocus;
        public int beamCrit;
        public float missChance; //Whether the beams tend to miss or not, in percentage
        public int orbitalCannonsToDeploy;
        public int foodPerTurnToPlanet;
        public int energyPerTurnToPlanet;
        public int manufacturingBonusToPlanet;
        public int fleetDamage;
        public int teleportsLeft;
        public List<int> fakeFleetAutoPilotRoute;
        public List<int> fakeFleetAutoPilotRouteTurns;
        public int arrivedTurn;
        public string engineFile;
        public float fleetDodge;
        public float damageIncreaseGlobal;
        /// <summary>
        /// While positive, UpdateStats builds no shields at all; EndTurn counts it down by one per
        /// turn.
        /// </summary>
        public int shieldsDownForTurns;
        public int attackingRace;
        public bool captainSafety;
        /// <summary>
        /// Passed into every captain.FetchStat call; it is 1 unless a CaptainBonus module sets it,
        /// and with several such modules the last one wins.
        /// </summary>
        public float captainBonus;

        public enum ShipClass
        {
            Probe,
            Missile,
            Fighter,
            Frigate,
            Cruiser,
            Battleship,
            Titan,
            DoomStar,
            Structure
        }

        internal int tutorialNumber;
        /// <summary>
        /// Set by UpdateCrewBonuses when the crew is under half strength; RegenerateShields then
        /// halves both shield and armour regeneration.
        /// </summary>
        internal bool halfRegeneration;

        /// <summary>
        /// Creates no lists and sets no defaults, so every field keeps its type default.
        /// </summary>
        private Ship()
        {
        }

        /// <summary>
        /// Builds a ship of the design's class for owningRace, which becomes both current and
        /// original owner. With a design, the lists are created before
        /// UpdateModulesAndWeaponsAttached runs, because that method first reads the old weapons
        /// list to carry ammo across, and UpdateStats runs after it because it reads the new
        /// modules. With a null design the class falls back to Frigate and weapons, modules,
        /// shields, crew, path and highlightpath all stay null.
        /// </summary>
        public Ship(ModularShip ship, int owningRace)
        {
            shipDesign = ship;
            owner = owningRace;
            originalOwner = owningRace;
            engineFile = "engine";

            if (ship == null)
            {
                shipClass = ShipClass.Frigate;
            }
            else
            {
                shipClass = ship.shipClass;
            }

            // Local count that hides the marines field; it only sizes the ShipCrew below, while
            // the field is filled later by UpdateStats from MarineStorage modules and the captain.
            int marines = 0;
            // Each class gets a fixed size, command cost and starting marine count: a Cruiser
            // takes size 4, 2 command points and 4 marines, a DoomStar 10, 16 and 32. Marines
            // double at each step from Fighter upward, and a Structure takes a Battleship's size
            // with no command cost and a Titan's 16 marines.
            if (shipClass == ShipClass.Missile)
            {
                size = 1;
                commandPoints = 0;
                marines = 0;
            }
            if (shipClass == ShipClass.Probe)
            {
                size = 1;
                commandPoints = 0;
                marines = 0;
            }
            if (shipClass == ShipClass.Fighter)
            {
                size = 1;
                commandPoints = 0;
                marines = 1;
            }
            if (shipClass == ShipClass.Frigate)
            {
                size = 2;
                commandPoints = 1;
                marines = 2;
            }
            if (shipClass == ShipClass.Cruiser)
            {
                size = 4;
                commandPoints = 2;
                marines = 4;
            }
            if (shipClass == ShipClass.Battleship)
            {
                size = 6;
                commandPoints = 4;
                marines = 8;
            }
            if (shipClass == ShipClass.Titan)
            {
                size = 8;
                commandPoints = 8;
                marines = 16;
            }
            if (shipClass == ShipClass.DoomStar)
            {
                size = 10;
                commandPoints = 16;
                marines = 32;
            }
            //Structures are special. They are immobile.
            if (shipClass == ShipClass.Structure)
            {
                size = 6;
                commandPoints = 0;
                marines = 16;
            }

            // -1 marks grid size and last facing as unknown; Move(int) tests numGridsx == -1 to
            // pull the grid size from the active battle on first use. hexTarget -99 means no
            // missile target yet, distinct from the -1 used while tracking a ship.
            lastfacing = -1;
            numGridsx = -1;
            numGridsy = -1;
            shipTarget = null;
            hexTarget = -99;

            //Ships start off with no idea where they want to move and with no FTL spooled up
            ftlSpeedCap = -1;
            // speed is still at its default of zero here, because UpdateStats sets it later, so
            // usable move points first come from EndTurn or Reset.
            movePointsLeft = speed;
            state = ShipState.Alive;
            missChance = 0;

            captainSafety = false;
            captainBonus = 1;

            if (shipDesign != null)
            {
                // The crew is sized from the class's marine count and belongs to the owner; it is
                // filled straight after stats are computed.
                crew = new ShipCrew(marines, owner);
                //Weapons composes of the weaponsattached and weaponsattachedextra lists in shipDesign.
                weapons = new List<Weapon>();

                //Same with the modules
                modules = new List<Module>();

                //Used for highlighting movement paths in the pre-strategic combat phase
                highlightpath = new List<Vector3>();

                //the shields. god!
                shields = new List<Shield>();

                visible = true;

                // Preallocates ten line-list vertices, green at the origin; the loop advances x
                // twice per pass, so it writes them as five start/end pairs. CreateMovementPath
                // later replaces the array with one sized to the highlighted route.
                path = new VertexPositionColor[5 * 2];
                for (int x = 0; x < 5 * 2; x++)
                {
                    path[x] = new VertexPositionColor(Vector3.Zero, Color.Green);
                    x++;
                    path[x] = new VertexPositionColor(Vector3.Zero, Color.Green);
                }

                // Order matters here: this rebuild needs the empty weapons list created above, and
                // UpdateStats then reads the modules it produces.
                UpdateModulesAndWeaponsAttached();

                UpdateStats();

                //Immediately fill all crew positions
                crew.AutoFillCrew();
            }

            // Created whether or not a design exists, so the autopilot route lists are never null
            // on a constructed ship.
            fakeFleetAutoPilotRoute = new List<int>();
            fakeFleetAutoPilotRouteTurns = new List<int>();
        }

        /// <summary>
        /// Only stores the captain; its armour, speed, dodge, marine and shield effects take hold
        /// the next time UpdateStats runs.
        /// </summary>
        public void SetCaptain(ShipCaptain shipCaptain)
        {
            captain = shipCaptain;
        }

        /// <summary>
        /// Rebuilds the live modules and weapons from the design's attached name lists, then
        /// applies race synergies and class adjustments. Weapons are fetched anew, so any earlier
        /// change to a live weapon is lost except its ammo, which is matched back by weapon name.
        /// Needs weapons to be non-null, because the old list is read first.
        /// </summary>
        public void UpdateModulesAndWeaponsAttached()
        {
            // Holds the ship's own monitor for the whole rebuild, so concurrent calls of this
            // method on the same ship run one after another.
            lock (this)
            {
                shipDesign.UpdateStats(owner); //make sure the shipDesign thinks the module boundaries with shields are right

                modules = new List<Module>();

                bool isStructure = false;
                // Structures and orbital cannons get a Structural Mount module placed first in the
                // list; unlike the design's modules it is added as fetched, without Clone.
                // isStructure later widens their weapons.
                if (shipClass == ShipClass.Structure || isOrbitalCannon)
                {
                    modules.Add(Module.Fetch("Structural Mount"));
                    isStructure = true;
                }

                for (int x = 0; x < shipDesign.modulesAttached.Count; x++)
                {
                    // Each design module is cloned, so the cooldown, ammo and active writes from
                    // Reset and EndTurn land on this ship's own copy.
                    modules.Add(Module.Fetch(shipDesign.modulesAttached[x]).Clone());
                }

                //This bit is specifically made so that loading your saved ships doesn't just find new copies of the weapons you have and replace all your ammo etc.
                List<int> ammo = new List<int>();
                List<string> names = new List<string>();

                // Snapshots ammo and names as two parallel lists before the weapons list is
                // replaced, so the matching loop below can hand each remembered ammo count to a
                // new weapon of the same name.
                for (int x = 0; x < weapons.Count; x++)
                {
                    ammo.Add(weapons[x].ammo);
                    names.Add(weapons[x].name);
                }

                weapons = new List<Weapon>();

                for (int x = 0; x < shipDesign.weaponsAttached.Count; x++)
                {
                    // Each entry is fetched by name for the owner's race and this ship's class,
                    // then cloned, so the stat edits below change only this ship's weapon.
                    Weapon weapon = Weapon.Fetch(shipDesign.weaponsAttached[x], Level.races[owner], shipClass).Clone();


                    // First match wins and is consumed: with two old weapons of one name holding 3
                    // and 5 ammo, the first new one takes 3 and removes that pair, and the second
                    // then finds 5. A new weapon with no old match keeps the ammo it was fetched
                    // with.
                    for (int y = 0; y < ammo.Count; y++)
                    {
                        if (weapon.name == names[y])
                        {
                            //weapon start in combat with whatever ammo they had left
                            weapon.ammo = ammo[y];

                            ammo.RemoveAt(y);
                            names.RemoveAt(y);

                            // Pushing y past the end stops the scan after the first match, since
                            // the lists have just shrunk.
                            y = ammo.Count + 1;
                        }
                    }

                    //If the facing is above 5, aka can turn, it is irrelevant because we need to remain intact as this weapon is being fetched from someone's ship design.
                    weapon.facing = shipDesign.weaponsAttachedFacing[x] % 6;

                    //If it is part of a weapon with a synergy, get that effect going.
                    if (weapon.synergiesType == Weapon.WeaponSynergiesType.LaserBeam)
                    {
                        // Race research flags stack within each weapon family, and all owned
                        // upgrades apply. A 50-damage laser beam with Heavy Mount gains 1 range
                        // and becomes 55, and Point Defense then sets its reactive strike to twice
                        // the boosted figure, 110, because it is checked after Heavy Mount.
                        if (Level.races[owner].enableLaserBeamHeavyMount)
                        {
                            weapon.range++;
                            weapon.damage += weapon.damage / 10; //10%
                        }
                        if (Level.races[owner].enableLaserBeamHighFocus)
                        {
                            weapon.dissipation = 0;
                        }
                        if (Level.races[owner].enableLaserBeamPointDefense)
                        {
                            weapon.reactiveStrikeDamage = weapon.damage * 2;
                        }
                    }
                    if (weapon.synergiesType == Weapon.WeaponSynergiesType.FusionBeam)
                    {
                        // Fusion beams: Continuous adds two range, Heavy Mount adds a fifth of
                        // damage (50 becomes 60), High Focus halves dissipation.
                        if (Level.races[owner].enableFusionBeamContinuous)
                        {
                            weapon.range += 2;
                        }
                        if (Level.races[owner].enableFusionBeamHeavyMount)
                        {
                            weapon.damage += weapon.damage / 5; //20%
                        }
                        if (Level.races[owner].enableFusionBeamHighFocus)
                        {
                            weapon.dissipation /= 2;
                        }
                    }
                    if (weapon.synergiesType == Weapon.WeaponSynergiesType.GravitonBeam)
                    {
                        // Graviton point defence reads damage before Heavy Mount adds its tenth,
                        // so the reactive strike is twice the unboosted value: 50 damage gives 100
                        // while damage itself ends at 55. Extra Secondary Effect doubles only the
                        // first entry of effectChance.
                        if (Level.races[owner].enableGravitonBeamPointDefense)
                        {
                            weapon.reactiveStrikeDamage = weapon.damage * 2;
                        }
                        if (Level.races[owner].enableGravitonBeamHeavyMount)
                        {
                            weapon.range++;
                            weapon.damage += weapon.damage / 10;
                        }
                        if (Level.races[owner].enableGravitonBeamExtraSecondaryEffect)
                        {
                            weapon.effectChance[0] *= 2;
                        }
                    }
                    if (weapon.synergiesType == Weapon.WeaponSynergiesType.PlasmaCannon)
                    {
                        // Plasma cannons: Enveloping makes Attack treat every shield as facing the
                        // hit, Heavy adds a quarter (40 becomes 50), Sniper adds two range.
                        if (Level.races[owner].enablePlasmaCannonEnveloping)
                        {
                            weapon.enveloping = true;
                        }
                        if (Level.races[owner].enablePlasmaCannonHeavy)
                        {
                            weapon.damage += weapon.damage / 4; //25%
                        }
                        if (Level.races[owner].enablePlasmaCannonSniper)
                        {
                            weapon.range += 2;
                        }
                    }
                    if (weapon.type == Weapon.WeaponType.DumbMissile ||
                        weapon.type == Weapon.WeaponType.DumbTrackerMissile ||
                        weapon.type == Weapon.WeaponType.SmartMissile ||
                        weapon.type == Weapon.WeaponType.SmartTrackerMissile)
                    {
                        // All four missile kinds share these upgrades; Racks double maxAmmo but
                        // leave current ammo as it is, and Reset later fills ammo up to the
                        // doubled maximum.
                        if (Level.races[owner].enableMissileRacks)
                        {
                            weapon.maxAmmo *= 2;
                        }
                        if (Level.races[owner].enableOverloadedMissiles)
                        {
                            weapon.damage += weapon.damage / 10; //10%
                        }
                    }
                    if (weapon.synergiesType == Weapon.WeaponSynergiesType.MagneticRailgun)
                    {
                        if (Level.races[owner].enableMagneticRailgunDoubleCritical)
                        {
                            weapon.critChance += 10; //20% instead of 10
                        }
                    }
                    if (weapon.synergiesType == Weapon.WeaponSynergiesType.PlasmaMine)
                    {
                        if (Level.races[owner].enablePlasmaMineRadiusIncrease)
                        {
                            weapon.range++;
                        }
                    }
                    if (weapon.synergiesType == Weapon.WeaponSynergiesType.MassDriver)
                    {
                        if (Level.races[owner].enableArmourPiercingMassDriver)
                        {
                            weapon.armourPiercing = true;
                        }
                    }

                    // Fighter weapons are reshaped whatever they were fetched as: range 2 with
                    // ignoreRange, a full circle arc, no reactive strike, projectile damage halved
                    // and an ammo capacity of 2, or 4 on the race's heavy drone design. This runs
                    // after the synergies, so any synergy range bonus is overwritten.
                    if(shipClass == ShipClass.Fighter)
                    {
                        //weapon cut down
                        weapon.range = 2;
                        if (weapon.type == Weapon.WeaponType.Projectile)
                        {
                            weapon.damage /= 2;
                        }
                        weapon.arc = Weapon.WeaponArc.Circle;
                        weapon.reactiveStrike = false;
                        weapon.ignoreRange = true;
                        weapon.SetAmmoCapacity(2);

                        if (Level.races[owner].droneDesignHeavy != null && shipDesign == Level.races[owner].droneDesignHeavy.shipDesign)
                        {
                            weapon.SetAmmoCapacity(4);
                        }
                    }

                    // Structure and orbital cannon weapons fire all round with half again the
                    // range, truncated (range 5 becomes 7), and their ammo, whether freshly
                    // fetched or carried over above, is doubled.
                    if (isStructure)
                    {
                        weapon.arc = Weapon.WeaponArc.Circle;
                        weapon.range = (int)(weapon.range * 1.5f);
                        weapon.ammo *= 2;
                    }

                    //Add the resultant weapon to the list in the ship
                    weapons.Add(weapon);
                }
            }
        }

        /// <summary>
        /// Should really be run after major changes to the ship's design or racial bonuses etc. Make sure changes are synced to the integer ship design too. Sensor ranges and things can be added too I think.
        /// </summary>
        public void UpdateStats()
        {
            // Without a design nothing is recomputed. Planets only have speed zeroed and every
            // other stat keeps its value; all other ships rebuild armour, speed, dodge,
            // regeneration, shields and the summed module effects from reset starting values.
            if (shipDesign == null)
            {
                return;
            }

            if (isPlanet)
            {
                speed = 0;
            }
            else
            {
                maxArmour = 0;
                speed = 0;

                // totalShips, totalShipsBaseArmour and totalShipsBaseSpeed are parallel per-race
                // lists; the last entry whose class matches wins, and a class the race lacks
                // leaves armour and speed at zero.
                for (int x = 0; x < Level.races[owner].totalShips.Count; x++)
                {
                    if (Level.races[owner].totalShips[x] == shipClass)
                    {
                        maxArmour = Level.races[owner].totalShipsBaseArmour[x];
                        speed = Level.races[owner].totalShipsBaseSpeed[x];
                    }
                }

                //missiles and probes are fast and fragile, as per usual gameplay reasons
                if (missile)
                {
                    // Only non-drone missiles are halved; drones keep their full base armour.
                    if (!drone)
                        maxArmour /= 2;
                }

                // Only the best armour tech owned applies, checked from strongest down: Norn Iron
                // x5, Neutronium x4, Dragonium x3, Bytanium x2, Tritanium x1. It scales the race
                // base before module armour is added, so base 100 with Bytanium gives 200, and a
                // +50 module later adds just 50.
                if (Level.races[owner].enableNornIronArmour)
                {
                    maxArmour *= 5;
                }
                else if (Level.races[owner].enableNeutroniumArmour)
                {
                    maxArmour *= 4;
                }
                else if (Level.races[owner].enableDragoniumArmour)
                {
                    maxArmour *= 3;
                }
                else if (Level.races[owner].enableBytaniumArmour)
                {
                    maxArmour *= 2;
                }
                else if (Level.races[owner].enableTritaniumArmour)
                {
                    maxArmour *= 1;
                }

                //I must find the captain bonus first before anything else, since it might slightly shape me in the ship module effects.

                captainSafety = false;
                // The captain modifiers are found before anything else because captainBonus is
                // passed to every FetchStat below; any CaptainSurvival module sets captainSafety.
                captainBonus = 1f;
                for (int m = 0; m < modules.Count; m++)
                {
                    for (int a = 0; a < modules[m].passiveEffect.Count; a++)
                    {
                        if (modules[m].passiveEffect[a] == Module.PassiveEffect.CaptainSurvival)
                        {
                            captainSafety = true;
                        }
                        if (modules[m].passiveEffect[a] == Module.PassiveEffect.CaptainBonus)
                        {
                            captainBonus = modules[m].effectStrengthPassive[a];
                        }
                    }
                }

                // The captain's armour stat is a percentage applied to the race-and-tech armour,
                // before modules add their own armour.
                if (captain != null)
                {
                    maxArmour *= (1 + captain.FetchStat(ShipCaptain.ShipCaptainStatType.armourHP, captainBonus) / 100);
                }

                //a captain might make this ship faster
                if (captain != null)
                {
                    speed += (int)(captain.FetchStat(ShipCaptain.ShipCaptainStatType.combatSpeed, captainBonus));
                }

                // Structures and orbital cannons are set to speed zero after the captain bonus but
                // before the module loop, where SpeedIncrease effects can still add to it.
                if (shipClass == ShipClass.Structure || isOrbitalCannon)
                {
                    speed = 0; //I stay in one place
                }

                name = shipDesign.shipName;

                //Reset in case armour didnt do anything
                armourDamageReduction = 1;

                //Also reset the dodge chance in case of captains
                dodgeChance = 1f;

                // Zeroed before the module loop sums into them, so a recalculation does not add
                // onto the previous totals.
                beamCrit = 0;
                beamFocus = 0;
                projectileAim = 0;

                //Also reset the marines in case of captains
                int marinesAboard = 0;
                // marinesAboard gathers MarineStorage capacity and captain marines; below it can
                // only grow the marines crew, never shrink it.
                marineBonus = 0;

                //Don't forget this either
                FTLSpoolupTime = 1;

                //Base regen
                shieldRechargeRate = 0.1f;
                //Multiphased shields RP trait
                if (Level.races[owner].enableMultiPhasedShields)
                {
                    // Shield recharge is a fraction of max shield HP per turn: base 0.1, plus 0.1
                    // for Multi-Phased Shields, plus each ShieldRegen module, all scaled by the
                    // race multiplier at the end. For example 0.1 + 0.1 + 0.05 = 0.25, times a
                    // race factor of 1.2, gives 0.3.
                    shieldRechargeRate += 0.1f;
                }
                //New bit about Energisers:
                for (int x = 0; x < modules.Count; x++)
                {
                    for (int j = 0; j < modules[x].passiveEffect.Count; j++)
                    {
                        if (modules[x].passiveEffect[j] == Module.PassiveEffect.ShieldRegen)
                        {
                            shieldRechargeRate += modules[x].effectStrengthPassive[j];
                        }
                    }
                }
                //Repair function now more transparent
                armourRegen = 0;

                // armourRegen is likewise a fraction of maxArmour restored per turn by
                // RegenerateShields, built from ArmourRegen modules, the race total and later the
                // captain's percentage.
                for (int x = 0; x < modules.Count; x++)
                {
                    for (int j = 0; j < modules[x].passiveEffect.Count; j++)
                    {
                        if (modules[x].passiveEffect[j] == Module.PassiveEffect.ArmourRegen)
                        {
                            armourRegen += modules[x].effectStrengthPassive[j];
                        }
                    }
                }

                armourRegen += (Level.races[owner].armourRegenTotal);

                missChance = 0;

                //Add shield generation and accordingly adjust their HP and regen rate
                shields = new List<Shield>();

                // Shield modules pool into one HP total and one block total; shieldClass keeps the
                // highest class among them, and count records how many there are, for averaging
                // the block below.
                float shieldHP = 0;
                float shieldBlockRegular = 0;

                int count = 0;

                orbitalCannonsToDeploy = 0;
                fleetDamage = 0;
                fleetDodge = 0;
                damageIncreaseGlobal = 0;
                rotationCost = 1;

                int shieldClass = 0;

                int percentageArmour = 0;

                if (modules != null)
                {
                    // One pass gathers shields, flat armour, armour percentages and every summed
                    // passive effect; the percentage is applied only after all flat armour is in.
                    for (int x = 0; x < modules.Count; x++)
                    {
                        if (modules[x].shieldBlock > 0)
                        {
                            shieldBlockRegular += modules[x].shieldBlock;
                            shieldHP += modules[x].shieldHP;
                            count++;

                            if (modules[x].shieldClass > shieldClass)
                                shieldClass = modules[x].shieldClass;
                        }
                        if (modules[x].armourHP > 0)
                        {
                            maxArmour += modules[x].armourHP;
                        }
                        if (modules[x].armourPercentage > 0)
                        {
                            percentageArmour += modules[x].armourPercentage;
                        }

                        for (int j = 0; j < modules[x].passiveEffect.Count; j++)
                        {
                            if (modules[x].passiveEffect[j] == Module.PassiveEffect.DamperField)
                            {
                                // The last DamperField module replaces the reduction rather than
                                // stacking with earlier ones.
                                armourDamageReduction = modules[x].effectStrengthPassive[j];
                            }
                            if (modules[x].passiveEffect[j] == Module.PassiveEffect.SpeedIncrease)
                            {
                                speed += (int)modules[x].effectStrengthPassive[j];
                            }
                            if (modules[x].passiveEffect[j] == Module.PassiveEffect.DodgeChance)
                            {
                                // Lower means better dodging: a 0.2 dodge module turns 1 into 0.8,
                                // and with several modules only the strongest counts, because each
                                // takes the minimum.
                                dodgeChance = Math.Min(1f - modules[x].effectStrengthPassive[j], dodgeChance); //most strenious dodgeChance is used though
                            }
                            if (modules[x].passiveEffect[j] == Module.PassiveEffect.MarineStorage)
                            {
                                marinesAboard += (int)modules[x].effectStrengthPassive[j];
                            }
                            if (modules[x].passiveEffect[j] == Module.PassiveEffect.MarineBonus)
                            {
                                marineBonus += (int)modules[x].effectStrengthPassive[j];
                            }
                            if (modules[x].passiveEffect[j] == Module.PassiveEffect.BeamFocus)
                            {
                                beamFocus += (modules[x].effectStrengthPassive[j]/100);
                            }
                            if (modules[x].passiveEffect[j] == Module.PassiveEffect.ProjectileAim)
                            {
                                projectileAim += (int)modules[x].effectStrengthPassive[j];
                            }
                            if (modules[x].passiveEffect[j] == Module.PassiveEffect.Displacement)
                            {
                                // Displacement does not stack; the single highest value becomes
                                // missChance.
                                missChance = Math.Max(modules[x].effectStrengthPassive[j], missChance);
                            }
                            if (modules[x].passiveEffect[j] == Module.PassiveEffect.BeamCrit)
                            {
                                beamCrit += (int)modules[x].effectStrengthPassive[j];
                            }
                            if (modules[x].passiveEffect[j] == Module.PassiveEffect.DeployOrbitalCannon)
                            {
                                orbitalCannonsToDeploy += (int)modules[x].effectStrengthPassive[j];
                            }
                            if (modules[x].passiveEffect[j] == Module.PassiveEffect.FleetDamage)
                            {
                                fleetDamage += (int)modules[x].effectStrengthPassive[j];
                            }
                            if (modules[x].passiveEffect[j] == Module.PassiveEffect.FleetDodge)
                            {
                                fleetDodge += modules[x].effectStrengthPassive[j];
                            }
                        }
                    }
                }

                // Percentages are summed before they apply: 10% and 15% modules multiply armour by
                // 1.25, so 240 becomes 300.
                if (percentageArmour > 0)
                {
                    float multi = 1 + ((float)percentageArmour / 100f);
                    maxArmour *= multi;
                }

                //Now apply the Captain to the stats
                if (captain != null)
                {
                    // The captain's stats are refreshed and then applied on top of the module
                    // totals: marines and marine bonus add, dodge drops by a percentage, armour
                    // regen gains its percentage as a fraction, and pooled shield HP is scaled by
                    // its percentage.
                    captain.UpdateStats();

                    marinesAboard += (int)(captain.FetchStat(ShipCaptain.ShipCaptainStatType.marineNumber, captainBonus));

                    dodgeChance -= captain.FetchStat(ShipCaptain.ShipCaptainStatType.dodgeChance, captainBonus) / 100f;

                    armourRegen += captain.FetchStat(ShipCaptain.ShipCaptainStatType.armourRegen, captainBonus) / 100;

                    marineBonus += (int)(captain.FetchStat(ShipCaptain.ShipCaptainStatType.marineBonus, captainBonus));

                    shieldHP *= 1 + captain.FetchStat(ShipCaptain.ShipCaptainStatType.shieldHP, captainBonus) / 100f;
                }


                //This causes shields to be meeker in block ability if there is more of them. The main idea is that smaller shields should block less damage instead.
                if (count > 0)
                {
                    // Block is averaged over the shield modules, so two modules blocking 10 and 6
                    // give 8, which Multi-Phased Shields then double to 16. Pooled HP is not
                    // averaged.
                    shieldBlockRegular /= count;
                }

                //Multi
                if (Level.races[owner].enableMultiPhasedShields)
                {
                    shieldBlockRegular *= 2;
                }

                //Unified shields reference
                bool unifiedShields = false;

                // Each UnifiedShields effect multiplies the pooled HP by its strength, so two such
                // modules multiply twice.
                for (int x = 0; x < modules.Count; x++)
                {
                    for (int j = 0; j < modules[x].passiveEffect.Count; j++)
                    {
                        if (modules[x].passiveEffect[j] == Module.PassiveEffect.UnifiedShields)
                        {
                            shieldHP *= modules[x].effectStrengthPassive[j];
                            unifiedShields = true;
                        }
                    }
                }

                // No shields are built while shieldsDownForTurns is positive or there is no pooled
                // HP, which leaves the list empty. Otherwise one unified shield covers all six
                // arcs, or six separate shields, one per arc, each receive the full pooled HP and
                // block.
                if (shieldHP > 0 && shieldsDownForTurns == 0)
                {
                    //Normal shields
                    if (unifiedShields)
                    {
                        Shield s = new Shield(shieldHP, shieldBlockRegular, shieldClass);
                        s.AddArc(Shield.ShieldArc.ForwardCenter, shipClass);
                        s.AddArc(Shield.ShieldArc.ForwardLeft, shipClass);
                        s.AddArc(Shield.ShieldArc.ForwardRight, shipClass);
                        s.AddArc(Shield.ShieldArc.RearCenter, shipClass);
                        s.AddArc(Shield.ShieldArc.RearLeft, shipClass);
                        s.AddArc(Shield.ShieldArc.RearRight, shipClass);
                        AddShield(s, shieldClass);
                    }
                    else
                    {
                        Shield s = new Shield(shieldHP, shieldBlockRegular, shieldClass);
                        s.AddArc(Shield.ShieldArc.ForwardCenter, shipClass);
                        AddShield(s, shieldClass);

                        s = new Shield(shieldHP, shieldBlockRegular, shieldClass);
                        s.AddArc(Shield.ShieldArc.ForwardLeft, shipClass);
                        AddShield(s, shieldClass);

                        s = new Shield(shieldHP, shieldBlockRegular, shieldClass);
                        s.AddArc(Shield.ShieldArc.ForwardRight, shipClass);
                        AddShield(s, shieldClass);

                        s = new Shield(shieldHP, shieldBlockRegular, shieldClass);
                        s.AddArc(Shield.ShieldArc.RearCenter, shipClass);
                        AddShield(s, shieldClass);

                        s = new Shield(shieldHP, shieldBlockRegular, shieldClass);
                        s.AddArc(Shield.ShieldArc.RearLeft, shipClass);
                        AddShield(s, shieldClass);

                        s = new Shield(shieldHP, shieldBlockRegular, shieldClass);
                        s.AddArc(Shield.ShieldArc.RearRight, shipClass);
                        AddShield(s, shieldClass);
                    }
                }

                // The marines crew is created, or replaced by a larger one, only when capacity
                // exceeds its current maxCrewSize; a smaller capacity keeps the existing crew.
                if (marinesAboard > 0)
                {
                    if (marines == null || marines.maxCrewSize < marinesAboard)
                    {
                        marines = new ShipCrew(marinesAboard, owner);
                    }
                }

                // The race-wide dodge lowers the multiplier again, after the module and captain
                // effects.
                dodgeChance -= Level.races[owner].globalDodgeChance;


                //check for fleet bonuses
                if (FleetCombat.instance != null && FleetCombat.instance.IsActive)
                {
                    // Fleet-wide dodge and damage bonuses apply only while this ship is in the
                    // active battle, taken from whichever side's fleet lists it.
                    if (FleetCombat.instance.ships != null && FleetCombat.instance.ships.Contains(this))
                    {
                        if (FleetCombat.instance.attackingFleet.ships.Contains(this))
                        {
                            dodgeChance -= FleetCombat.instance.attackerFleetDodge;
                            damageIncreaseGlobal += FleetCombat.instance.attackerFleetDamage;
                        }
                        else if (FleetCombat.instance.defendingFleet.ships.Contains(this))
                        {
                            dodgeChance -= FleetCombat.instance.defenderFleetDodge;
                            damageIncreaseGlobal += FleetCombat.instance.defenderFleetDamage;
                        }
                    }
                }

                // The race factor scales the whole summed recharge, including the module and
                // Multi-Phased additions.
                shieldRechargeRate *= Level.races[owner].shieldRegenTotal;

                engineFile = "engine";

                if (isPlanet)
                {
                    speed = 0;
                }
            }
        }

        /// <summary>
        /// Does the ship want to move into the square squareToGoTo, facing in its current direction?
        /// </summary>
        /// <param name="squareToGoTo"></param>
        /// <returns></returns>
        public bool CheckForCollision(int squareToGoTo)
        {
            // Uses the current facing, so it tests a move with no rotation.
            return CheckForCollision(squareToGoTo, facing);
        }

        /// <summary>
        /// Builds the footprint the ship would occupy centred on squareToGoTo with facingToUse and
        /// returns true if any of its hexes is in another alive ship's current squares or in any
        /// asteroid's squares. The ship itself and ships in any other state are ignored.
        /// FleetCombat.instance must be set.
        /// </summary>
        public bool CheckForCollision(int squareToGoTo, int facingToUse)
        {
            List<int> squaresTaken = Squares(facingToUse, squareToGoTo, false);

            if (squaresTaken != null)
            {
                for (int x = 0; x < FleetCombat.instance.ships.Count; x++)
                {
                    if (FleetCombat.instance.ships[x] != this && FleetCombat.instance.ships[x].squares != null && FleetCombat.instance.ships[x].state == ShipState.Alive)
                    {
                        for (int y = 0; y < squaresTaken.Count; y++)
                        {
                            if (FleetCombat.instance.ships[x].squares.Contains(squaresTaken[y]))
                                return true;
                        }
                    }
                }

                for (int x = 0; x < FleetCombat.instance.asteroids.Count; x++)
                {
                    for (int y = 0; y < squaresTaken.Count; y++)
                    {
                        if (FleetCombat.instance.asteroids[x].squares.Contains(squaresTaken[y]))
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Re-enables, then possibly disables, each weapon that costs shield HP per shot, comparing
        /// its cost with the summed current HP of every shield, not just one arc. Weapons with no
        /// shield cost are left as they are.
        /// </summary>
        internal void DisableWeaponShieldCheck()
        {
            float shieldsHP = 0f;
            for (int i = 0; i < this.shields.Count; i++)
            {
                shieldsHP += shields[i].currentHP;
            }
            for (int i = 0; i < this.weapons.Count; i++)
            {
                if (weapons[i].shieldCostPerShot > 0)
                {

                    weapons[i].disabled = false;

                    if (weapons[i].shieldCostPerShot > 0)
                    {
                        float tt = weapons[i].shieldCostPerShot;
                        // With a warhead the cost is a ratio of warhead damage, truncated: 0.5 of
                        // 30 damage costs 15, so 12 shield HP in total disables the weapon while
                        // exactly 15 keeps it enabled.
                        if (weapons[i].warhead(owner) != null)
                            tt = (int)((weapons[i].shieldCostPerShot) * weapons[i].warhead(owner).damage);
                        if (tt > shieldsHP)
                        {
                            weapons[i].disabled = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Move instantly to the position.
        /// </summary>
        /// <param name="squaretoGoTo"></param>
        public void Move(int squaretoGoTo, int facingToUse)
        {
            // Does nothing unless a battle is active and loaded, so the ship keeps its old centre,
            // facing and squares until then. The battle's grid size is copied first because
            // Squares reads numGridsx and numGridsy.
            if (FleetCombat.instance != null && FleetCombat.instance.IsActive && FleetCombat.instance.loaded)
            {
                numGridsx = FleetCombat.instance.numGridsx;
                numGridsy = FleetCombat.instance.numGridsy;
            }
            else
            {
                return;
            }
            centreSquare = squaretoGoTo;
            weaponSquare = centreSquare;
            facing = facingToUse;

            // Titans and DoomStars fire from the hex next to the centre in the facing direction;
            // facing % 6 keeps the index within the six neighbours.
            if (shipClass == ShipClass.Titan || shipClass == ShipClass.DoomStar)
            {
                int[] list = Shared.HexList(centreSquare, numGridsx, numGridsy, false);

                weaponSquare = list[facing % 6];
            }

            // The footprint is rebuilt for the new facing, and lastfacing then records which
            // facing that was.
            squares = Squares(facingToUse);

            lastfacing = facingToUse;
        }

        /// <summary>
        /// Move instantly to the position.
        /// </summary>
        /// <param name="squaretoGoTo"></param>
        public void Move(int squaretoGoTo)
        {
            // Keeps the current facing and, unlike the two-argument Move, needs no loaded battle;
            // it copies the grid size only while it is still the -1 set by the constructor.
            if (numGridsx == -1)
            {
                numGridsx = FleetCombat.instance.numGridsx;
                numGridsy = FleetCombat.instance.numGridsy;
            }
            centreSquare = squaretoGoTo;
            weaponSquare = centreSquare;
            if (shipClass == ShipClass.Titan || shipClass == ShipClass.DoomStar)
            {
                int[] list = Shared.HexList(centreSquare, numGridsx, numGridsy, false);

                weaponSquare = list[facing % 6];
            }

            squares = Squares(facing);
        }

        /// <summary>
        /// Stores a new Shield built from the given one's max HP, block, arcs, damage multiplier
        /// and regeneration flag, with the arcs re-added for this ship's class; the caller's object
        /// is not kept in the list.
        /// </summary>
        public void AddShield(Shield shield, int shieldClass)
        {
            Shield s = new Shield(shield.maxHP, shield.blockAmount, shieldClass);

            for (int x = 0; x < shield.shieldArcs.Count; x++)
            {
                s.AddArc(shield.shieldArcs[x], this.shipClass);
            }

            s.DamageMultiplier = shield.DamageMultiplier;

            s.regenerates = shield.regenerates;

            shields.Add(s);
        }

        /// <summary>
        /// Ship is spanned out across the grid in squares.
        /// </summary>
        /// <param name="facingToUse"></param>
        /// <returns></returns>
        public List<int> Squares(int facingToUse)
        {
            return Squares(facingToUse, centreSquare, true);
        }

        /// <summary>
        /// Returns the hex indices covered when centred on squareToUse with facingToUse, starting
        /// with the centre. Neighbours come from Shared.HexList over this ship's stored grid size
        /// and are indexed by (k + facing + 6) % 6, so footprints rotate in 60-degree steps.
        /// Probes, missiles, fighters and frigates stay on the single centre hex.
        /// </summary>
        public List<int> Squares(int facingToUse, int squareToUse, bool cache = false)
        {
            //First add the square the ship is on
            List<int> squares = new List<int>();
            squares.Add(squareToUse);

            if (shipClass == ShipClass.Probe)
            {
                //currently just take the centre, life is simple
            }
            if (shipClass == ShipClass.Missile)
            {
                //you're either at the centre, or you just shot it
            }
            if (shipClass == ShipClass.Fighter)
            {
            }
            if (shipClass == ShipClass.Frigate)
            {
                //Right now a frigate is simple. It takes up a single square.
            }
            else if (shipClass == ShipClass.Cruiser)
            {
                /*   F
                 *  f f
                 *  o o
                 *   O
                 * where f = spaces with 'front' tiles, and O = 'back' tile.
                */
                int[] hexList = Shared.HexList(squareToUse, numGridsx, numGridsy, false);
                // A cruiser adds three of its six neighbours, four hexes in all: indices 2, 3 and
                // 4 at facing 0, and 3, 4 and 5 at facing 1.
                squares.Add(hexList[(2 + facingToUse + 6) % 6]);
                squares.Add(hexList[(3 + facingToUse + 6) % 6]);
                squares.Add(hexList[(4 + facingToUse + 6) % 6]);
            }
            else if (shipClass == ShipClass.Battleship)
            {
                /*
                 *  FfF
                 *  w x y
                 *  o O o
                 *   O
                 * */
                int[] hexList = Shared.HexList(squareToUse, numGridsx, numGridsy, false);
                // A battleship adds every neighbour except the one at index facing % 6, six hexes
                // in all; a structure below adds all six neighbours for seven.
                squares.Add(hexList[(1 + facingToUse + 6) % 6]);
                squares.Add(hexList[(2 + facingToUse + 6) % 6]);
                squares.Add(hexList[(3 + facingToUse + 6) % 6]);
                squares.Add(hexList[(4 + facingToUse + 6) % 6]);
                squares.Add(hexList[(5 + facingToUse + 6) % 6]);
            }
            else if (shipClass == ShipClass.Structure)
            {
                /*
                 *   W
                 *  W W
                 *  W W
                 *   W 
                 * */
                int[] hexList = Shared.HexList(squareToUse, numGridsx, numGridsy, false);
                squares.Add(hexList[(0 + facingToUse + 6) % 6]);
                squares.Add(hexList[(1 + facingToUse + 6) % 6]);
                squares.Add(hexList[(2 + facingToUse + 6) % 6]);
                squares.Add(hexList[(3 + facingToUse + 6) % 6]);
                squares.Add(hexList[(4 + facingToUse + 6) % 6]);
                squares.Add(hexList[(5 + facingToUse + 6) % 6]);
            }
            else if (shipClass == ShipClass.Titan)
            {
                /*    F
                 *   f f
                 *  f f f
                 *   f f A
                 *    O0A
                 *     A
                 *     
                 * */
                int[] hexList = Shared.HexList(squareToUse, numGridsx, numGridsy, false);
                // A Titan joins a radius-2 forward arc around its centre with a radius-2 extended
                // arc around the neighbour three steps round from its facing; the two areas
                // overlap, so the combined list goes through Shared.SortAndRemoveDuplicates.
                int secondSquare = hexList[(3 + facingToUse + 6) % 6];

                List<int> squaresA = Shared.RecursiveHexList(squareToUse, numGridsx, numGridsy, 2,
                    Weapon.WeaponArc.Forward, facingToUse);

                List<int> squaresB = Shared.RecursiveHexList(secondSquare, numGridsx, numGridsy, 2,
                    Weapon.WeaponArc.Extended, facingToUse);
                squares.AddRange(squaresA);
                squares.AddRange(squaresB);
                Shared.SortAndRemoveDuplicates(squares);
            }
            else if (shipClass == ShipClass.DoomStar)
            {
                /*     SS
                 *    S f S
                 *   S F f S
                 *  S O f t S
                 *   S o o S
                 *    S W S
                 *     SS
                 * */
                squares = Shared.RecursiveHexList(squareToUse, numGridsx, numGridsy, 2);
            }

            // For a DoomStar the list holding the centre was replaced outright, so the result is
            // whatever Shared.RecursiveHexList returns for radius 2 around squareToUse.
            return squares;
        }

        /// <summary>
        /// Makes a duplicate of this ship.
        /// </summary>
        /// <returns></returns>
        public Ship Clone()
        {
            // The copy starts from a cloned design and the same owner, so it gets fresh weapons,
            // modules, crew and stats, not this ship's damage, ammo, captain or state.
            Ship s = new Ship(shipDesign.Clone(owner), owner);

            // The placement only takes effect during a loaded battle, since Move returns early
            // otherwise. The constructor had already built modules and stats, so these two calls
            // rebuild them again, the weapon rebuild carrying over the just-fetched ammo.
            s.Move(centreSquare, facing);
            s.UpdateModulesAndWeaponsAttached();
            s.UpdateStats();
            return s;
        }

        public void Draw(Camera camera, Vector3 pos, int extrafacing, int i, float scale, float alpha, bool deploymentPhase)
        {
            if (!visible)
                return;

            // An extrafacing of zero or more overrides the stored facing for display only; each
            // facing step turns the model -60 degrees about the up axis, so facing 2 draws at -120
            // degrees.
            int towardsDisplay = facing;

            if (extrafacing >= 0)
                towardsDisplay = extrafacing;

            shipDesign.DrawFleetCombat(camera, pos, Quaternion.Identity, Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.ToRadians(towardsDisplay * -60)),
                state, scale, alpha, i);
        }

        public void Draw2D(Camera camera, Vector2 coords, Vector3 rotation, float scale, int numbero)
        {
            Draw2D(camera, coords, rotation, scale, 1f, numbero);
        }
        /// <summary>
        /// The overload without alpha forwards here at full opacity; the design receives the
        /// inverse of Shared.uiScale as its last argument.
        /// </summary>
        public void Draw2D(Camera camera, Vector2 coords, Vector3 rotation, float scale, float alpha, int numbero = 0)
        {
            shipDesign.Draw2D(camera, coords, rotation, scale, state, alpha, numbero, 1f/Shared.uiScale);
        }

        /// <summary>
        /// Marks the ship as exploding and rolls a number from 0 to 100 inclusive. Missiles, mines
        /// and drones cease to exist. Ships of size 3 or more, so cruisers and up, become Disabled
        /// on 80 or above (21 of 101 rolls), Wrecks on 10 to 79 and Destroyed below 10; smaller
        /// ships are Wrecks on 50 or above and otherwise Destroyed. Status timers are cleared
        /// either way, and 0 is returned.
        /// </summary>
        public float Explode()
        {
            exploding = true;
            int x = Shared.random.Next(0, 101);
            if (missile || mine)
            {
                state = ShipState.Unexist;
            }
            else if (drone)
            {
                state = ShipState.Unexist;
            }
            else if (size >= 3)
            {
                if (x >= 80)
                {
                    state = ShipState.Disabled;
                }
                else if (x >= 10)
                {
                    state = ShipState.Wreck;
                }
                else
                {
                    state = ShipState.Destroyed;
                }
            }
            else
            {
                if (x >= 50)
                {
                    state = ShipState.Wreck;
                }
                else
                {
                    state = ShipState.Destroyed;
                }
            }

            invulnerability = 0;
            paralyzed = 0;
            shieldsDownForTurns = 0;
            immobilised = false;

            return 0f;
        }

        /// <summary>
        /// returns the damage dealt.
        /// </summary>
        /// <param name="attacker"></param>
        /// <param name="weapon"></param>
        /// <param name="range">used to determine the effect of the weapon</param>
        /// <param name="angleOfAttack"></param>
        /// <returns></returns>
        public float Attack(Ship attacker, Weapon weapon, int range, float angleOfAttack, bool reacting = false, bool falseAttack = false)
        {
            // Both shorter overloads count as real fleet combat; this one also uses a damage
            // modifier of 1.
            return Attack(attacker, weapon, range, angleOfAttack, reacting, falseAttack, true, 1f);
        }

        public float Attack(Ship attacker, Weapon weapon, int range, float angleOfAttack, bool reacting, bool falseAttack, float damageMod)
        {
            return Attack(attacker, weapon, range, angleOfAttack, reacting, falseAttack, true, damageMod);
        }

        /// <summary>
        /// Resolves one hit and returns the damage figure to show or predict. Damage from
        /// weapon.Fire, scaled by damageMod, passes through the shields facing angleOfAttack and
        /// then armour. With falseAttack no shield HP, armour or state changes, yet the computed
        /// figure is still returned. With inRealFleetCombat false the damage is the average of 100
        /// Fire calls and no messages are shown.
        /// </summary>
        public float Attack(Ship attacker, Weapon weapon, int range, float angleOfAttack, bool reacting, bool falseAttack, bool inRealFleetCombat, float damageMod = 1f)
        {
            int amountOfStructuresAdjacentToAttacker = 2; //planets will have a stable attacker (or nothing at all!) and we don't want this to happen

            bool isAttackerCloakedAtStart = cloaked;

            weapon.lastShotWasCrit = false;

            // Council penalties only apply to real, non-predicted shots with a known attacker.
            if (attacker != null)
            {
                amountOfStructuresAdjacentToAttacker = attacker.size;

                //Penalise the use of weapons banned by the council.
                if (inRealFleetCombat && !falseAttack)
                {
                    int bb = 0;
                    while (bb < attacker.squares.Count)
                    {
                        bb++;
                    }


                    if (Level.council != null && Level.council.resolutionsAccepted != null && Level.council.resolutionsAccepted.Count > 0)
                    {
                        for (int x = 0; x < Level.council.resolutionsAccepted.Count; x++)
                        {
                            // Banned names compare case-insensitively, and DiplomaticPenalty is
                            // called once for each accepted resolution naming this weapon, after
                            // the owner indices are range-checked.
                            if (Level.council.resolutionsAccepted[x].bannedWeapon != null && Level.council.resolutionsAccepted[x].bannedWeapon.Length > 0 && Level.council.resolutionsAccepted[x].bannedWeapon.ToLowerInvariant() == weapon.name.ToLowerInvariant())
                            {
                                if (attacker != null && attacker.owner >= 0 && attacker.owner < Level.races.Count && owner >= 0)
                                {
                                    Level.races[attacker.owner].DiplomaticPenalty(Diplomacy.MemoryEvent.MemoryEventType.UseCouncilBannedWeapon, -20, owner, 100);
                                }
                            }
                        }
                    }
                }
            }

            //Find how much damage to do
            float damage = 0;
            //for simulated attacks, simulate 100 repeated attacks and take the average

            if (!inRealFleetCombat)
            {
                // Predictions average 100 Fire calls in false mode to smooth out random misses and
                // crits: 30 results of 0 and 70 of 20 average 14.
                float average = 0;
                for (int x = 0; x < 100; x++)
                {
                    average += weapon.Fire(range, reacting, true, attacker, this);
                }
                average /= 100;
                damage = average;
            }
            else damage = weapon.Fire(range, reacting, falseAttack, attacker, this);

            // damageA keeps the post-modifier figure so the early returns below can report it
            // before shields and armour reduce the damage.
            damage *= damageMod;
            float damageA = damage;

            wouldDie = false;

            int hexNumber = centreSquare;

            if (inRealFleetCombat)
            {
                // Weapons with special effects that rolled zero are raised to a token 0.01, so
                // they pass the miss checks and the 0.0001 cut-off below and still reach the
                // shield path.
                if (weapon.effect.Count > 0 && damage == 0)
                {
                    damage = 0.01f;
                }
                if (!falseAttack && attacker != null && attacker.state == ShipState.Alive)
                {
                    // A hit on a ship held in stasis breaks the stasis instead of being refused:
                    // paralysis and invulnerability are cleared and every matching entry is
                    // removed from the four parallel stasis lists at the same index, with x-- so
                    // the next entry is not skipped. The hit then carries on normally.
                    if (FleetCombat.instance != null && FleetCombat.instance.IsActive && FleetCombat.instance.stasisWeaponsTarget.Contains(this))
                    {
                        MainUI.damageNumbers.Add(new DamageNumber(FleetCombat.instance.centres[hexNumber].Position, "Stasis Broken", DamageNumber.DamageType.MessageWhite, Shared.cameraFleet));
                        this.paralyzed = 0;
                        this.invulnerability = 0;

                        for (int x = 0; x < FleetCombat.instance.stasisWeaponsTarget.Count; x++)
                        {
                            if (FleetCombat.instance.stasisWeaponsTarget[x] == this)
                            {
                                FleetCombat.instance.stasisWeaponsTarget.RemoveAt(x);
                                FleetCombat.instance.stasisWeaponsActive.RemoveAt(x);
                                FleetCombat.instance.stasisWeaponsAmount.RemoveAt(x);
                                FleetCombat.instance.stasisWeaponsEmitter.RemoveAt(x);
                                x--;
                            }
                        }
                    }
                    else
                    {

                        // Outside stasis, invulnerability absorbs the whole hit, then Fire's
                        // result is classified: exactly 0 is shown as Miss and exactly -1 as
                        // Dodged. These messages and early returns only happen for real attacks
                        // from a living attacker.
                        if (invulnerability > 0)
                        {
                            MainUI.damageNumbers.Add(new DamageNumber(FleetCombat.instance.centres[hexNumber].Position, "Invulnerable", DamageNumber.DamageType.MessageWhite, Shared.cameraFleet));
                            return 0;
                        }

                        if (damage == 0)
                        {
                            MainUI.damageNumbers.Add(new DamageNumber(FleetCombat.instance.centres[hexNumber].Position, "Miss", DamageNumber.DamageType.MissShot, Shared.cameraFleet));
                            return 0;
                        }
                        else if (damage == -1)
                        {
                            MainUI.damageNumbers.Add(new DamageNumber(FleetCombat.instance.centres[hexNumber].Position, "Dodged", DamageNumber.DamageType.MissShot, Shared.cameraFleet));
                            return 0;
                        }
                        else if (damage <= 0 && weapon.effect.Count == 0)
                        {
                            // Any other non-positive result from a weapon without effects is shown
                            // as a Miss but returns the raw figure rather than 0.
                            MainUI.damageNumbers.Add(new DamageNumber(FleetCombat.instance.centres[hexNumber].Position, "Miss", DamageNumber.DamageType.MissShot, Shared.cameraFleet));
                            return damageA;
                        }
                    }
                }
            }

            // Anything at or below 0.0001 stops here, including predictions and shots from dead or
            // missing attackers that skipped the checks above.
            if (damage <= 0.0001f)
            {
                return damageA;
            }

            float piercedDamage = 0;

            for (int x = 0; x < weapon.effect.Count; x++)
            {
                if (weapon.effect[x] == Weapon.WeaponSpecialEffect.ShieldPiercing)
                {
                    //Modulated Shields reference: the attacker's race, or this ship's own for hits with no attacker (plasma web)
                    if (Level.races[attacker != null ? attacker.owner : owner].enableShieldModulation)
                    {
                        // Shield piercing needs Modulated Shields on the attacker's race and
                        // diverts effectStrength percent of the damage straight to armour: 40
                        // damage at 25% sends 10 past the shields and leaves 30 for them.
                        piercedDamage = weapon.effectStrength[x] / 100f * damage;
                        damage -= piercedDamage;
                    }
                }
            }

            //Special weapons ignore the facing (gravitons, area effects and plasma effects)
            if (weapon.enveloping)
            {
                // -1000 is the value GetShieldByAngle reads as every shield facing; enveloping and
                // area-effect weapons use it.
                angleOfAttack = -1000;
            }

            if (weapon.type == Weapon.WeaponType.AreaEffect)
            {
                angleOfAttack = -1000;
            }

            // This local list of the facing shields hides the field of the same name for the rest
            // of the method.
            List<Shield> shields = GetShieldByAngle(angleOfAttack);

            float[] dmgArray = new float[shields.Count];

            int shieldsFacingCount = 0;

            float excess = 0;

            float totalShieldBlock = 0;

            if (shields.Count > 0)
            {
                for (int y = 0; y < shields.Count; y++)
                {
                    if (shields[y].blockAmount > 0)
                    {
                        shieldsFacingCount++;

                        // Every facing shield with a positive block meets the full floored damage
                        // on its own; shields with zero block are skipped and take nothing.
                        float dmg = damage;
                        dmg = (int)Math.Floor(dmg); //work with a positive int

                        if (dmg > shields[y].blockAmount)
                        {
                            totalShieldBlock += shields[y].blockAmount;
                        }
                        else//the shield absorbs all the damage
                        {
                            totalShieldBlock += dmg;
                        }

                        // The block is subtracted and the remainder floored at zero, then scaled
                        // by a positive DamageMultiplier. With 30 damage and block 8, 22 gets
                        // through; if the shield holds only 15 HP, 15 is recorded and 7 becomes
                        // excess.
                        dmg -= shields[y].blockAmount; //this will take away the difference

                        dmg = (int)Math.Floor(dmg);

                        dmg = (int)Math.Max(dmg, 0);

                        if (shields[y].DamageMultiplier > 0)
                        {
                            dmgArray[y] = (int)(dmg * shields[y].DamageMultiplier);
                        }
                        else
                        {
                            dmgArray[y] = (int)dmg;
                        }

                        if (dmgArray[y] > shields[y].currentHP)
                        {
                            excess += dmgArray[y] - shields[y].currentHP;
                            dmgArray[y] = shields[y].currentHP;
                        }
                    }
                }
            }
            else
            {
                // With no facing shields all damage is excess, and a count of 1 makes the division
                // below leave it whole.
                excess = damage;
                shieldsFacingCount = 1;
            }

            float totalShieldDamage = 0f;

            for (int x = 0; x < dmgArray.Length; x++)
            {
                totalShieldDamage += (int)dmgArray[x];
            }

            float shieldom = totalShieldDamage / shieldsFacingCount;
            shieldom = (int)Math.Max(shieldom, 0);
            totalShieldDamage = (int)Math.Max(totalShieldDamage, 0);

            //if it needs to go on to damage armour as well...
            if (excess + piercedDamage > 0)
            {
                // Overflow is averaged over the facing shields, then pierced damage is added: one
                // shield overflowing by 7 plus 10 pierced sends 17 at the armour, while two
                // shields overflowing by 7 and 5 send 6 plus the pierced part.
                damage = (excess / shieldsFacingCount) + piercedDamage;
            }
            else
            {
                // When shields stop everything, real attacks show the block actually used, summed
                // over the facing shields.
                if (inRealFleetCombat && !falseAttack)
                {
                    MainUI.damageNumbers.Add(new DamageNumber(FleetCombat.instance.centres[hexNumber].Position, ((int)(totalShieldBlock)).ToString() + " Blocked", DamageNumber.DamageType.MissShot, Shared.cameraFleet));
                }
                damageA = shieldom;
                damage = 0;
            }

            damage = (int)Math.Max(damage, 0);

            float armourDamage = 0;

            bool structureDestroyed = false;

            if (armour > 0 && damage > 0)
            {
                if (weapon.armourPiercing)
                {
                    // Armour-piercing weapons double only what reaches armour; the hit is then
                    // capped at the armour left, and reaching it marks the ship destroyed. 17
                    // doubles to 34, so against 30 armour it deals 30 and the ship explodes.
                    damage *= 2;
                }

                damage = (int)Math.Max(damage, 0);

                armourDamage = damage;

                if (armourDamage >= armour)
                {
                    armourDamage = armour;
                    structureDestroyed = true;
                }
            }

            // A ship already at zero armour counts as destroyed by any hit that gets this far,
            // even one absorbed by its shields.
            if (armour == 0)
            {
                structureDestroyed = true;
            }

            // The returned figure is the armour damage plus the recorded shield damage, replacing
            // the earlier values.
            damageA = armourDamage + totalShieldDamage;


            if (!falseAttack)
            {
                for (int x = 0; x < shields.Count; x++)
                {
                    if (shields[x].DamageMultiplier > 0)
                    {
                        // Shield HP falls by the recorded figure divided back by a positive
                        // DamageMultiplier, so the multiplier changes what is capped, shown and
                        // returned, not the raw loss: with multiplier 2, a recorded 44 removes 22
                        // HP.
                        shields[x].currentHP -= (int)(dmgArray[x] / shields[x].DamageMultiplier);
                    }
                    else
                    {
                        shields[x].currentHP -= (int)dmgArray[x];
                    }
                }

                if (armourDamage > 0)
                {
                    armour -= armourDamage;
                }

                // Explode rolls the ship's fate at once, so its state has already changed when the
                // pop-ups below are added.
                if (structureDestroyed)
                {
                    Explode();
                }

                if (inRealFleetCombat)
                {
                    for (int x = 0; x < shields.Count; x++)
                    {
                        if (dmgArray[x] > 0 && weapon.lastShotWasCrit)
                        {
                            MainUI.damageNumbers.Add(new DamageNumber(FleetCombat.instance.centres[hexNumber].Position, dmgArray[x], DamageNumber.DamageType.CriticalShield, Shared.cameraFleet));
                        }
                        else if (dmgArray[x] > 0)
                        {
                            MainUI.damageNumbers.Add(new DamageNumber(FleetCombat.instance.centres[hexNumber].Position, dmgArray[x], DamageNumber.DamageType.ShieldNumber, Shared.cameraFleet));
                        }
                    }
                    if (armourDamage > 0 && weapon.lastShotWasCrit)
                    {
                        MainUI.damageNumbers.Add(new DamageNumber(FleetCombat.instance.centres[hexNumber].Position, armourDamage, DamageNumber.DamageType.CriticalArmour, Shared.cameraFleet));
                    }
                    else if (armourDamage > 0)
                    {
                        MainUI.damageNumbers.Add(new DamageNumber(FleetCombat.instance.centres[hexNumber].Position, armourDamage, DamageNumber.DamageType.ArmourNumber, Shared.cameraFleet));
                    }

                    // A real hit that damages armour from a raw angle within 30 degrees of 0, the
                    // angle GetShieldByAngle turns into the rear-centre arc, has a 10% chance to
                    // disable engines for 1 or 2 turns, keeping any longer paralysis. The -1000
                    // value also passes the < 30 test, so area and enveloping hits qualify.
                    if (armourDamage > 0 && (angleOfAttack < 30 || angleOfAttack > 330))
                    {
                        if (Shared.random.NextDouble() < 0.1)
                        {
                            int turns = Shared.random.Next(1, 3);

                            if (paralyzed < turns)
                            {
                                paralyzed = turns;
                                MainUI.damageNumbers.Add(new DamageNumber(FleetCombat.instance.centres[hexNumber].Position, "Engines Disabled\n(" + turns.ToString() + " turns)", DamageNumber.DamageType.MessagePurple, Shared.cameraFleet));
                            }
                        }
                    }
                    // Stasis, dampening and plasma web effects are refreshed after every applied
                    // real hit, since this ship's state or HP may have changed.
                    FleetCombat.instance.UpdateStasisEffects();
                    FleetCombat.instance.UpdateDampeningEffects();
                    FleetCombat.instance.UpdatePlasmaWebEffects();
                }
            }

            return damageA;
        }

        /// <summary>
        /// Sums level + 1 for each crewman, soldier or civilian, counted twice for elites: a level
        /// 2 elite adds 6, a level 0 regular adds 1. Needs a crew, which ships built without a
        /// design lack.
        /// </summary>
        internal int CalculateOffensiveBonus()
        {
            int bonus = 0;

            for (int x = 0; x < this.crew.crewList.Count; x++)
            {
                if (crew.crewList[x].type == CrewMember.CrewType.Crewman || crew.crewList[x].type == CrewMember.CrewType.Soldier
                    || this.crew.crewList[x].type == CrewMember.CrewType.Civilian)
                {
                    bonus += crew.crewList[x].level + 1;
                    if (crew.crewList[x].elite)
                    {
                        bonus += crew.crewList[x].level + 1;
                    }
                }
            }

            return bonus;
        }

        /// <summary>
        /// Same scoring as the offensive bonus, but over engineers and scientists only.
        /// </summary>
        internal int CalculateDefensiveBonus()
        {
            int bonus = 0;

            for (int x = 0; x < crew.crewList.Count; x++)
            {
                if (crew.crewList[x].type == CrewMember.CrewType.Engineer || crew.crewList[x].type == CrewMember.CrewType.Scientist)
                {
                    bonus += crew.crewList[x].level + 1;
                    if (crew.crewList[x].elite)
                    {
                        bonus += crew.crewList[x].level + 1;
                    }
                }
            }

            return bonus;
        }

        /// <summary>
        /// Simulates X attacks on this ship and returns what percentage of its hp would be lost under these conditions.
        /// </summary>
        /// <returns></returns>
        public Vector3 SimulateAttack(Ship attacker, Weapon weapon, int range, float angleOfAttack, int howManyIterations, bool reacting = false)
        {
            int hexNumber = centreSquare;

            // Runs Attack in its false mode howManyIterations times, snapshotting the facing
            // shields' HP and the armour before each run and restoring them afterwards. X sums
            // lost shield HP as fractions of each shield's max, Y lost armour as a fraction of
            // maxArmour, and Z counts the runs with wouldDie set; all three are divided by the
            // iteration count at the end.
            Vector3 chanceResult = new Vector3(0, 0, 0);
            for (int x = 0; x < howManyIterations; x++)
            {
                //Special weapons ignore the facing (gravitons, area effects and plasma effects)
                if (weapon.enveloping)
                {
                    // Enveloping weapons use the all-shields value, so for them the snapshot
                    // covers every shield.
                    angleOfAttack = -1000;
                }
                List<Shield> shieldy = GetShieldByAngle(angleOfAttack);
                List<float> shieldResult = new List<float>();

                for (int y = 0; y < shieldy.Count; y++)
                {
                    shieldResult.Add(shieldy[y].currentHP);
                }

                float armourResult = armour;

                Attack(attacker, weapon, range, angleOfAttack, reacting, true);

                //how much are we hurt

                for (int y = 0; y < shieldy.Count; y++)
                {
                    chanceResult.X += (shieldResult[y] - shieldy[y].currentHP) / shieldy[y].maxHP;
                }

                chanceResult.Y += (armourResult - armour) / maxArmour;

                if (wouldDie)
                {
                    chanceResult.Z++;
                }

                //restore these hp results for next iteration
                for (int y = 0; y < shieldy.Count; y++)
                {
                    shieldy[y].currentHP = shieldResult[y];
                }
                armour = armourResult;
            }

            //clean up
            chanceResult *= (1f / howManyIterations);
            return chanceResult;
        }

        /// <summary>
        /// Returns the shields that cover the side hit from angleOfAttack, in degrees. The angle is
        /// shifted by 180 and wrapped, then sorted into 60-degree bands, each matched against one
        /// arc; a shield enters the result once even if several bands match it. Any angle below
        /// -900 returns every shield.
        /// </summary>
        public List<Shield> GetShieldByAngle(float angleOfAttack)
        {
            //simulate weapons ignore facing
            bool ignoreFacing = angleOfAttack < -900;

            List<Shield> shieldyA = new List<Shield>();

            // C# % keeps the sign, so negative angles stay negative after wrapping: -200 becomes
            // -20, which the -30 lower bound of the first band catches as ForwardCenter, while 0
            // becomes 180, RearCenter, and 90 becomes 270, ForwardLeft.
            angleOfAttack += 180;
            angleOfAttack %= 360;

            for (int x = 0; x < shields.Count; x++)
            {
                bool shieldFluffer = false;
                float shieldOpenerOptimizer = 0;
                float shieldSquisher = 0;

                shieldOpenerOptimizer = -30;
                shieldSquisher = 30;

                if (angleOfAttack >= shieldOpenerOptimizer && angleOfAttack < shieldSquisher)
                {
                    if (shields[x].shieldArcs.Contains(Shield.ShieldArc.ForwardCenter))
                    {
                        shieldFluffer = true;
                    }
                }

                shieldOpenerOptimizer = 30;
                shieldSquisher = 90;
                if (angleOfAttack >= shieldOpenerOptimizer && angleOfAttack < shieldSquisher)
                {
                    if (shields[x].shieldArcs.Contains(Shield.ShieldArc.ForwardRight))
                    {
                        shieldFluffer = true;
                    }
                }

                shieldOpenerOptimizer = 90;
                shieldSquisher = 150;
                if (angleOfAttack >= shieldOpenerOptimizer && angleOfAttack < shieldSquisher)
                {
                    if (shields[x].shieldArcs.Contains(Shield.ShieldArc.RearRight))
                    {
                        shieldFluffer = true;
                    }
                }

                shieldOpenerOptimizer = 150;
                shieldSquisher = 210;
                if (angleOfAttack >= shieldOpenerOptimizer && angleOfAttack < shieldSquisher)
                {
                    if (shields[x].shieldArcs.Contains(Shield.ShieldArc.RearCenter))
                    {
                        shieldFluffer = true;
                    }
                }

                shieldOpenerOptimizer = 210;
                shieldSquisher = 270;
                if (angleOfAttack >= shieldOpenerOptimizer && angleOfAttack < shieldSquisher)
                {
                    if (shields[x].shieldArcs.Contains(Shield.ShieldArc.RearLeft))
                    {
                        shieldFluffer = true;
                    }
                }

                shieldOpenerOptimizer = 270;
                shieldSquisher = 330;
                if (angleOfAttack >= shieldOpenerOptimizer && angleOfAttack < shieldSquisher)
                {
                    if (shields[x].shieldArcs.Contains(Shield.ShieldArc.ForwardLeft))
                    {
                        shieldFluffer = true;
                    }
                }

                // The forward-centre arc spans both ends of the circle, -30 to 30 and 330 to 360,
                // so angles on either side of the wrap land on it.
                shieldOpenerOptimizer = 330;
                shieldSquisher = 360;
                if (angleOfAttack >= shieldOpenerOptimizer && angleOfAttack < shieldSquisher)
                {
                    if (shields[x].shieldArcs.Contains(Shield.ShieldArc.ForwardCenter))
                    {
                        shieldFluffer = true;
                    }
                }

                if (shieldFluffer | ignoreFacing)
                {
                    shieldyA.Add(shields[x]);
                }
            }
            return shieldyA;
        }

        /// <summary>
        /// Turns the ship into a missile carrying only the given weapon, removed when it fires, and
        /// recomputes stats so a non-drone missile gets half armour.
        /// </summary>
        public void BecomeMissile(ShipAI missileAIType, Weapon weapon)
        {
            missileAI = missileAIType;
            missile = true;
            dieOnFire = true;
            weapons = new List<Weapon>();
            weapons.Add(weapon);

            UpdateStats();
        }

        /// <summary>
        /// Sets the AI type and both missile and drone flags, but keeps the current weapons and
        /// does not call UpdateStats, so armour stays as it is until the next recalculation, where
        /// the drone flag keeps it unhalved.
        /// </summary>
        public void BecomeDrone(ShipAI droneAIType, Weapon weapon)
        {
            missileAI = droneAIType;
            missile = true;
            drone = true;
        }

        /// <summary>
        /// Hex and ship targets exclude each other: setting a hex clears the ship, and
        /// MissileTargetShip sets hexTarget to -1.
        /// </summary>
        public void MissileTargetHex(int hexToTarget)
        {
            hexTarget = hexToTarget;
            shipTarget = null;
        }

        public void MissileTargetShip(Ship shipToTarget)
        {
            hexTarget = -1;
            shipTarget = shipToTarget;

        }

        /// <summary>
        /// Records only the weapon's name on the design's extra list; this call leaves the live
        /// weapons list untouched.
        /// </summary>
        public void AddWeapon(Weapon weapon)
        {
            shipDesign.weaponsAttachedExtra.Add(weapon.name);
        }

        /// <summary>
        /// Adds straight to the live list, which UpdateModulesAndWeaponsAttached rebuilds from the
        /// design, so the weapon is gone after the next rebuild.
        /// </summary>
        public void AddWeaponTemp(Weapon weapon)
        {
            weapons.Add(weapon);
        }

        /// <summary>
        /// Same split as the weapon pair: AddModule records a name on the design, while
        /// AddModuleTemp adds to the live list that the next rebuild replaces.
        /// </summary>
        public void AddModule(Module module)
        {
            shipDesign.modulesAttachedExtra.Add(module.name);
        }

        public void AddModuleTemp(Module module)
        {
            modules.Add(module);
        }

        /// <summary>
        /// At the end of battle, all capabilities and powers need to reset to full values
        /// </summary>
        public void Reset()
        {
            // EndTurn runs first, so weapons and modules tick and shields regenerate, then the
            // values below overwrite its results; this order means EndTurn's retreat countdown and
            // dampened move points are replaced by full values.
            EndTurn();


            FTLSpoolupTimeLeft = FTLSpoolupTime;
            armour = maxArmour;
            // Move points refill to full speed and dampening is cleared, whereas EndTurn subtracts
            // speedDampening.
            movePointsLeft = speed;
            speedDampening = 0;
            immobilised = false;
            paralyzed = 0;
            // Every weapon and module is refilled to max ammo with cooldowns cleared, modules are
            // switched off and every shield goes back to max HP; armour was restored above.
            for (int x = 0; x < weapons.Count; x++)
            {
                weapons[x].ammo = weapons[x].maxAmmo;

                weapons[x].disabled = false;
                weapons[x].cooldownLeft = 0;
            }
            for (int x = 0; x < modules.Count; x++)
            {
                modules[x].cooldownLeft = 0;
                modules[x].ammo = modules[x].maxAmmo;
                modules[x].active = false;
            }
            for (int x = 0; x < shields.Count; x++)
            {
                shields[x].currentHP = shields[x].maxHP;
            }
            //calculateTeleportsLeft
            teleportsLeft = 0;
            // Counted as in EndTurn: the summed strength of every SubspaceTeleport effect.
            for (int x = 0; x < modules.Count; x++)
            {
                for (int y = 0; y < modules[x].passiveEffect.Count; y++)
                {
                    if (modules[x].passiveEffect[y] == Module.PassiveEffect.SubspaceTeleport)
                    {
                        teleportsLeft += (int)modules[x].effectStrengthPassive[y];
                    }
                }
            }
        }

        /// <summary>
        /// Advances the ship one combat turn: weapons and modules tick, teleports are recounted,
        /// move points refill, temporary AI control and status timers count down, and shields and
        /// armour regenerate.
        /// </summary>
        public void EndTurn()
        {
            for (int x = 0; x < weapons.Count; x++)
            {
                weapons[x].EndTurn(this);
            }

            for (int x = 0; x < modules.Count; x++)
            {
                modules[x].EndTurn();
            }

            //calculateTeleportsLeft
            teleportsLeft = 0;
            // teleportsLeft is recounted from the modules each turn, so teleports spent this turn
            // come back: two modules of strength 1 give 2.
            for (int x = 0; x < modules.Count; x++)
            {
                for (int y = 0; y < modules[x].passiveEffect.Count; y++)
                {
                    if(modules[x].passiveEffect[y] == Module.PassiveEffect.SubspaceTeleport)
                    {
                        teleportsLeft += (int)modules[x].effectStrengthPassive[y];
                    }
                }
            }

            // Dampening cuts the fresh move points: speed 5 with dampening 2 gives 3.
            movePointsLeft = speed - speedDampening;

            // Temporary AI control ends on the turn aiTurns reaches zero; a value already at zero
            // leaves ai untouched.
            if (aiTurns > 0)
            {
                aiTurns--;
                if (aiTurns <= 0)
                {
                    ai = false;
                }
            }

            // Regeneration runs before UpdateCrewBonuses, so a halfRegeneration flag set in this
            // turn first halves the following turn's regeneration.
            RegenerateShields();

            UpdateCrewBonuses();

            if (shieldsDownForTurns > 0)
            {
                shieldsDownForTurns--;
            }

            // This runs after UpdateCrewBonuses, so an uncrewed ship set to 2 ends the turn at 1.
            if (paralyzed > 0)
            {
                paralyzed--;
            }

            if (invulnerability > 0)
            {
                invulnerability--;
            }

            // A retreating ship counts its spool-up down each turn; the field's own comment
            // describes 0 as ready for FTL.
            if (retreating)
            {
                FTLSpoolupTimeLeft--;
            }
        }

        /// <summary>
        /// Applies crew shortfall penalties to crewed classes from frigate up, skipping missiles,
        /// drones and ships with no crew capacity. An empty crew paralyses the ship; fewer than
        /// half the slots filled sets halfRegeneration, with integer halving, so a 5-slot crew
        /// triggers it only at 1 member.
        /// </summary>
        private void UpdateCrewBonuses()
        {
            if (crew != null && crew.crewList != null && !missile && !drone)
            {
                if (crew.maxCrewSize > 0)
                {
                    if (shipClass == ShipClass.DoomStar || shipClass == ShipClass.Structure || shipClass == ShipClass.Titan || shipClass == ShipClass.Battleship || shipClass == ShipClass.Cruiser || shipClass == ShipClass.Frigate)
                    {
                        if (crew.crewList.Count == 0)
                        {
                            paralyzed = 2;
                        }
                        else if (crew.crewList.Count < crew.maxCrewSize / 2)
                        {
                            halfRegeneration = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// turns the ship clockwise
        /// </summary>
        /// <param name="clockwise"></param>
        public void Turn(bool clockwise)
        {
            // Rotates one step for rotationCost move points, provided at least one point is left,
            // wrapping 5 to 0 clockwise and 0 to 5 anticlockwise; missiles cannot turn. If the
            // rotated footprint would collide the points are refunded and nothing moves; otherwise
            // Move, which needs a loaded battle, applies the facing.
            int oldmovepoint = movePointsLeft;
            int turnedFacing = facing;

            if (!missile)
            {
                if (movePointsLeft > 0)
                {
                    movePointsLeft -= rotationCost; //Rotation has its speed cost

                    if (clockwise)
                    {
                        turnedFacing++;
                        if (turnedFacing == 6)
                        {
                            turnedFacing = 0;
                        }
                    }
                    else
                    {
                        turnedFacing--;
                        if (turnedFacing == -1)
                        {
                            turnedFacing = 5;
                        }
                    }

                    if (!CheckForCollision(centreSquare, turnedFacing))
                    {
                        Move(centreSquare, turnedFacing);
                    }
                    else
                    {
                        movePointsLeft = oldmovepoint;
                    }
                }
            }
        }

        /// <summary>
        /// Turns towards the given value if the ship has enough movement points left.
        /// </summary>
        /// <param name="newFacing"></param>
        public void Turn(int newFacing)
        {
            // Turns straight to newFacing by the shorter way round: from 0 to 5 the raw gap of 5
            // becomes 1 step, while 1 to 4 stays 3.
            int oldfacing = facing;

            int angle = Math.Abs(newFacing - oldfacing);
            if (angle > 3)
            {
                angle = 6 - angle;
            }

            int oldmovepoint = movePointsLeft;

            if (!missile)
            {
                // Needs at least one point per step, then pays rotationCost for each step while
                // points remain; a collision refunds everything and leaves the facing as it was.
                // Missiles cannot turn.
                if (movePointsLeft >= angle)
                {
                    while (movePointsLeft > 0 && angle > 0)
                    {
                        movePointsLeft -= rotationCost; //Rotation has its speed cost
                        angle--;
                    }

                    if (!CheckForCollision(centreSquare, newFacing))
                    {
                        Move(centreSquare, newFacing);
                    }
                    else
                    {
                        movePointsLeft = oldmovepoint;
                    }
                }
            }
        }

        /// <summary>
        /// Favours fast, small ships, uses no randomness, and is stored as lastInitiativeRoll:
        /// speed 5, size 2 and no bonus give 7, while a DoomStar's size 10 subtracts 6.
        /// </summary>
        public int RollInitiative()
        {
            return (lastInitiativeRoll = speed + (4 - size) + initiativeBonus);
        }

        /// <summary>
        /// Builds the line-list vertices for the highlighted route, two per segment and each lifted
        /// 2 units above the path. Brightness pulses along the route as a triangle wave over a
        /// 240-tick animation cycle, shifted by 40 ticks per point, so a bright band travels along
        /// the line.
        /// </summary>
        public void CreateMovementPath()
        {
            path = new VertexPositionColor[highlightpath.Count * 2];
            int count = 0;
            for (int y = 0; y < highlightpath.Count - 1; y++)
            {
                // Adding 1200 before the modulo keeps the value positive for up to 30 points of
                // shift, since C# % keeps the sign. Cycle 100 at point 3: 100 - 120 = -20, plus
                // 1200 is 1180, mod 240 is 220, divided by 120 gives 1.83, which folds to 0.17.
                float result = (Shared.animTime % 240) - (40 * y);

                result += 1200;
                result %= 240;

                result /= 120;
                if (result > 1)
                    result = 2 - result;

                // Ordinary ships tint the race colour mostly through green, scaled by the pulse
                // plus 0.15; missiles keep the full race colour and use the pulse as alpha
                // instead.
                Color c = new Color(Level.races[this.owner].colour.ToVector3() * new Vector3(0.25f, result + 0.15f, 0.25f));

                if (missile)
                {
                    Vector3 colour = Level.races[this.owner].colour.ToVector3();
                    c = new Color(colour.X, colour.Y, colour.Z, result);
                }
                path[count++] = new VertexPositionColor(highlightpath[y] + new Vector3(0, 2, 0), c);

                result = (Shared.animTime % 240) - (40 * (y + 1));

                result += 1200;
                result %= 240;

                result /= 120;
                if (result > 1)
                    result = 2 - result;

                c = new Color(Level.races[this.owner].colour.ToVector3() * new Vector3(0.25f, result + 0.15f, 0.25f));

                if (missile)
                {
                    Vector3 colour = Level.races[this.owner].colour.ToVector3();
                    c = new Color(colour.X, colour.Y, colour.Z, result);
                }
                path[count++] = new VertexPositionColor(highlightpath[y + 1] + new Vector3(0, 2, 0), c);
            }
        }

        /// <summary>
        /// Only flags the ship; EndTurn then counts its FTL spool-up down each turn.
        /// </summary>
        internal void Retreat()
        {
            retreating = true;
        }

        /// <summary>
        /// Returns the weapons which are currently available to fire.
        /// </summary>
        /// <returns></returns>
        public List<Weapon> GetActiveWeapons()
        {
            // Keeps the weapons whose own CanFire is true, in list order.
            List<Weapon> active = new List<Weapon>();

            foreach (Weapon W in weapons)
            {
                if (W.CanFire())
                {
                    active.Add(W);
                }
            }
            return active;
        }

        /// <summary>
        /// Returns occupied squares of the active weapons.
        /// </summary>
        /// <returns></returns>
        public List<int> GetActiveFiringArcs()
        {
            // Collects the hexes covered by every weapon enabled to fire, from the ship's centre
            // and facing, the weapon's arc, and its range plus the captain's range bonus for
            // beams, area beams and projectiles. Lists are appended without merging, so
            // overlapping arcs add the same hex more than once.
            List<int> squaresToBlank = new List<int>();

            List<int> listToAdd;

            foreach (Weapon w in weapons)
            {
                int bonusRange = 0;
                if (w.type == Weapon.WeaponType.Beam && captain != null)
                {
                    bonusRange += (int)(captain.FetchStat(ShipCaptain.ShipCaptainStatType.beamRange, captainBonus));
                }
                if (w.type == Weapon.WeaponType.AreaBeam && captain != null)
                {
                    bonusRange += (int)(captain.FetchStat(ShipCaptain.ShipCaptainStatType.beamRange, captainBonus));
                }
                if (w.type == Weapon.WeaponType.Projectile && captain != null)
                {
                    bonusRange += (int)(captain.FetchStat(ShipCaptain.ShipCaptainStatType.projectileRange, captainBonus));
                }

                if (w.enabledToFire)
                {
                    listToAdd = Shared.RecursiveHexList(centreSquare, FleetCombat.instance.numGridsx, FleetCombat.instance.numGridsy, w.range + bonusRange, w.arc, facing);
                    squaresToBlank.AddRange(listToAdd);
                }
            }

            return squaresToBlank;
        }

        /// <summary>
        /// Keeps the design's name and the cached name field in step; UpdateStats also copies the
        /// design name back into the field.
        /// </summary>
        public void SetName(string name)
        {
            shipDesign.shipName = name;
            this.name = name;
        }

        /// <summary>
        /// Reads the design rather than the cached field, with a fixed fallback when there is no
        /// design.
        /// </summary>
        public string GetName()
        {
            if (shipDesign != null)
            {
                return shipDesign.shipName;
            }
            else return "BROKEN SHIP";
        }

        /// <summary>
        /// Determines whether the player can change the ship further in the academy. If it is a base class race design, it's no, but if it is a mutant, it becomes yes.
        /// </summary>
        /// <returns></returns>
        public bool IsEditable()
        {
            return shipDesign.IsEditable();
        }

        public ModularShip GetDesign()
        {
            return shipDesign;
        }

        /// <summary>
        /// Regenerates the design under the original builder's race name, then re-links the captain
        /// by name to the current owner's roster entry and refreshes its stats; if no captain of
        /// that name remains, the ship loses its captain. Reset then restores full combat values.
        /// </summary>
        internal void Regenerate()
        {
            shipDesign.Regenerate(Level.races[originalOwner].name);

            if (captain != null)
            {
                bool captainVanished = false;
                // captainVanished is set true when a match is found, and the last roster entry
                // with that name wins.
                for (int x = 0; x < Level.races[owner].shipCaptains.Count; x++)
                {
                    if (Level.races[owner].shipCaptains[x].name == captain.name)
                    {
                        captain = Level.races[owner].shipCaptains[x];
                        captain.UpdateStats();
                        captainVanished = true;
                    }
                }
                if (!captainVanished)
                {
                    captain = null;
                }
            }

            Reset();
        }

        /// <summary>
        /// Estimates combat value as offensive points plus weighted defensive points and module
        /// bonuses, minus a share for size. A ship with no offensive value scores 0 whatever its
        /// defences.
        /// </summary>
        internal int MilitaryScore()
        {
            float baseIndex = 0;

            float offensive = 0;
            float defensive = 0;
            float total = 0;
            float focuses = 0;

            //Firepower:
            for (int i = 0; i < weapons.Count; i++)
            {
                Weapon weapon = weapons[i];

                // Offensive weight per weapon type, truncated per weapon: area beams and area
                // effects 2.5x damage, beams and projectiles 2x, missiles 1.1x to 1.5x warhead
                // damage from dumb to smart tracker, bombs 0.01x, single-square effects 1x.
                if (weapon.type == Weapon.WeaponType.AreaBeam)
                {
                    offensive += ((int)(weapon.damage * 2.5f));
                }
                if (weapon.type == Weapon.WeaponType.AreaEffect)
                {
                    offensive += ((int)(weapon.damage * 2.5f));
                }
                if (weapon.type == Weapon.WeaponType.Beam)
                {
                    offensive += ((int)(weapon.damage * 2));
                }
                if (weapon.type == Weapon.WeaponType.Bomb)
                {
                    offensive += ((int)(weapon.damage * 0.01f));
                }
                // Drone launchers are scored by the race's Best Beam weapon fetched for this
                // class: 1x its damage if it is a projectile, 2x if a beam.
                if (weapon.type == Weapon.WeaponType.Drone || weapon.type == Weapon.WeaponType.DroneHeavy)
                {
                    Weapon w = Weapon.Fetch("Best Beam", Level.races[this.owner], this.shipClass);
                    if (w.type == Weapon.WeaponType.Projectile)
                    {
                        offensive += ((int)(w.damage * 1));
                    }
                    else if (w.type == Weapon.WeaponType.Beam)
                    {
                        offensive += ((int)(w.damage * 2));
                    }
                }
                if (weapon.type == Weapon.WeaponType.DumbMissile)
                {
                    offensive += ((int)(weapon.warhead(owner).damage * 1.1f));
                }
                if (weapon.type == Weapon.WeaponType.DumbTrackerMissile)
                {
                    offensive += ((int)(weapon.warhead(owner).damage * 1.3f));
                }
                if (weapon.type == Weapon.WeaponType.Projectile)
                {
                    offensive += ((int)(weapon.damage * 2));
                }
                if (weapon.type == Weapon.WeaponType.SingleSquareEffect)
                {
                    offensive += ((int)(weapon.damage * 1));
                }
                if (weapon.type == Weapon.WeaponType.SmartMissile)
                {
                    offensive += ((int)(weapon.warhead(owner).damage * 1.3f));
                }
                if (weapon.type == Weapon.WeaponType.SmartTrackerMissile)
                {
                    offensive += ((int)(weapon.warhead(owner).damage * 1.5f));
                }

                // Mine and gravity well deployables add a flat 50 and 100.
                if (weapon.deployable != null)
                {
                    if (weapon.deployable.type == Weapon.WeaponSpawn.Mine)
                    {
                        offensive += 50;
                    }

                    if (weapon.deployable.type == Weapon.WeaponSpawn.GravityWell)
                    {
                        offensive += 100;
                    }
                }
            }

            if (offensive == 0)
            {
                return 0;
            }

            // Defence uses current armour rather than max, so damaged ships score lower; each
            // DamperField effect doubles the armour share. 200 armour gives 50, doubled to 100,
            // before armourRegen is added.
            float baseArmour = (armour / 4);

            for (int i = 0; i < modules.Count; i++)
            {
                for (int j = 0; j < modules[i].passiveEffect.Count; j++)
                {
                    if (modules[i].passiveEffect[j] == Module.PassiveEffect.DamperField)
                    {
                        baseArmour *= 2;
                    }
                }
            }

            float armourTotal = baseArmour + armourRegen;

            float shieldBase = 0;
            float shieldRatio = 0;
            for (int i = 0; i < shields.Count; i++)
            {
                shieldBase += (shields[i].currentHP / 4);
                shieldRatio += shields[i].blockAmount;
            }

            float shieldTotal = 0;

            if (shields.Count > 0)
            {
                // Shield value is averaged per shield: mean quarter-HP, mean block, and recharge
                // rate times mean quarter-HP. Six shields of 40 HP and block 8 at rate 0.2 give 10
                // + 8 + 2 = 20.
                shieldTotal = (shieldBase / shields.Count) + (shieldRatio / shields.Count) + (shieldRechargeRate * (shieldBase / shields.Count));
            }


            defensive = armourTotal + shieldTotal;

            // Planets add no defence; structures halve both offence and defence.
            if (isPlanet)
            {
                defensive = 0;
            }

            if (shipClass == ShipClass.Structure)
            {
                offensive /= 2;
                defensive /= 2;
            }

            total = 0;

            total += offensive;
            total += defensive;

            // Defence counts again for dodging and displacement: a dodgeChance of 0.8 adds another
            // 20% of defence, and missChance multiplies defence once more.
            total += defensive * (1-dodgeChance);

            total += defensive * missChance;

            focuses = defensive + offensive;

            // Each module carrying an effect adds its bonus once, however many times it lists that
            // effect; a structural mount adds the whole offensive score again.
            for (int m = 0; m < modules.Count; m++)
            {
                if (modules[m].passiveEffect.Contains(Module.PassiveEffect.DeployOrbitalCannon))
                {
                    total += (focuses / 10);
                }
                if (modules[m].passiveEffect.Contains(Module.PassiveEffect.FleetDamage))
                {
                    total += (focuses / 10);
                }
                if (modules[m].passiveEffect.Contains(Module.PassiveEffect.SpeedIncrease))
                {
                    total += (focuses / 10);
                }
                if (modules[m].passiveEffect.Contains(Module.PassiveEffect.MarineStorage))
                {
                    total += defensive * 0.05f;
                }
                if (modules[m].passiveEffect.Contains(Module.PassiveEffect.MarineBonus))
                {
                    total += defensive * 0.05f;
                }
                if (modules[m].passiveEffect.Contains(Module.PassiveEffect.ProjectileAim))
                {
                    total += (offensive / 10);
                }
                if (modules[m].passiveEffect.Contains(Module.PassiveEffect.BeamFocus))
                {
                    total += (offensive / 10);
                }
                if (modules[m].passiveEffect.Contains(Module.PassiveEffect.BeamCrit))
                {
                    total += (offensive / 10);
                }
                if (modules[m].passiveEffect.Contains(Module.PassiveEffect.StructuralMount))
                {
                    total += (offensive);
                }
                if (modules[m].activeEffect.Contains(Module.ActivateEffect.Cloak))
                {
                    total += (focuses / 10);
                }
                if (modules[m].activeEffect.Contains(Module.ActivateEffect.RepairArmour))
                {
                    total += (armourTotal / 5);
                }
                if (modules[m].activeEffect.Contains(Module.ActivateEffect.SpeedIncrease))
                {
                    total += (focuses / 10);
                }
                if (modules[m].activeEffect.Contains(Module.ActivateEffect.SplitShip))
                {
                    total += (defensive / 5);
                }
            }

            // A size share comes off last: a total of 320 on a size 4 ship loses 40 and scores
            // 280, while a DoomStar loses ten thirty-seconds of its total.
            float scurricule = total / 32 * size;

            total -= scurricule;

            return (int)total;
        }

        /// <summary>
        /// Prior to a turn of warfare, restores shields and armour according to their regeneration rates, never exceeding the maximum HP.
        /// </summary>
        internal void RegenerateShields()
        {
            // Each regenerating shield gains maxHP times shieldRechargeRate, truncated and halved
            // under halfRegeneration: 60 HP at 0.25 gives 15, or 7 when halved. Shields marked not
            // to regenerate are skipped.
            for (int x = 0; x < shields.Count; x++)
            {
                if (shields[x].regenerates)
                {
                    int amount = (int)(shields[x].maxHP * shieldRechargeRate);

                    if (halfRegeneration)
                        amount /= 2;

                    shields[x].currentHP += amount;

                    //did the regeneration make me go over the limit?
                    if (shields[x].currentHP > shields[x].maxHP)
                    {
                        shields[x].currentHP = shields[x].maxHP;
                    }
                }
            }
            // Armour gains armourRegen as a fraction of maxArmour, so 0.05 of 300 restores 15,
            // without truncation and capped at maxArmour.
            float fixedShieldBonus = (armourRegen * maxArmour) ;

            if (halfRegeneration)
                fixedShieldBonus /= 2;

            armour += fixedShieldBonus;

            //did the regeneration make me go over the limit?
            armour = Math.Min(armour, maxArmour);
        }

        /// <summary>
        /// A scout is a buildable, non-editable frigate with no weapons and none of the listed
        /// utility effects; a null weapons list counts as having none.
        /// </summary>
        internal bool IsScout()
        {
            if (shipDesign.buildable == false)
                return false;
            if (shipDesign.editable == true)
                return false;
            bool noScoutFlag = true;
            if (shipClass != ShipClass.Frigate)
                noScoutFlag = false;
            if (weapons != null)
            {
                if (weapons.Count > 0)
                {
                    noScoutFlag = false;
                }
            }
            for (int y = 0; y < modules.Count; y++)
            {
                for (int z = 0; z < modules[y].passiveEffect.Count; z++)
                {
                    if (modules[y].passiveEffect[z] == Module.PassiveEffect.Ambassador)
                        noScoutFlag = false;
                    if (modules[y].passiveEffect[z] == Module.PassiveEffect.Colonists)
                        noScoutFlag = false;
                    if (modules[y].passiveEffect[z] == Module.PassiveEffect.MarineStorage)
                        noScoutFlag = false;
                    if (modules[y].passiveEffect[z] == Module.PassiveEffect.MetalPerTurn)
                        noScoutFlag = false;
                    if (modules[y].passiveEffect[z] == Module.PassiveEffect.MetalPerAsteroidField)
                        noScoutFlag = false;
                    if (modules[y].passiveEffect[z] == Module.PassiveEffect.MetalPerPlanet)
                        noScoutFlag = false;
                    if (modules[y].passiveEffect[z] == Module.PassiveEffect.MetalPerUninhabitedPlanet)
                        noScoutFlag = false;
                    if (modules[y].passiveEffect[z] == Module.PassiveEffect.SurveyScanner)
                        noScoutFlag = false;
                    if (modules[y].passiveEffect[z] == Module.PassiveEffect.StructuralMount)
                        noScoutFlag = false;
                }
            }
            return noScoutFlag;
        }

        /// <summary>
        /// Any module with a Colonists passive effect makes this true.
        /// </summary>
        internal bool IsColonyShip()
        {
            bool hasCol = false;
            for (int y = 0; y < modules.Count; y++)
            {
                for (int z = 0; z < modules[y].passiveEffect.Count; z++)
                {
                    if (modules[y].passiveEffect[z] == Module.PassiveEffect.Colonists)
                        hasCol = true;
                }
            }
            return hasCol;
        }

        /// <summary>
        /// True when any weapon is of the Bomb type.
        /// </summary>
        internal bool IsBomber()
        {
            bool cnr = false;
            for (int y = 0; y < weapons.Count; y++)
            {
                if (weapons[y].type == Weapon.WeaponType.Bomb)
                    cnr = true;
            }
            return cnr;
        }

        /// <summary>
        /// Weapons that carry marines, or any MarineStorage module, mark a troop ship.
        /// </summary>
        internal bool IsTroop()
        {
            bool cnr = false;
            for (int y = 0; y < weapons.Count; y++)
            {
                if (weapons[y].marines > 0)
                    cnr = true;
            }
            for (int y = 0; y < modules.Count; y++)
            {
                if (modules[y].passiveEffect.Contains(Module.PassiveEffect.MarineStorage))
                {
                    cnr = true;
                }
            }
            return cnr;
        }

        internal bool IsSurveyShip()
        {
            bool hadSurveyMissileTech = false;
            for (int y = 0; y < modules.Count; y++)
            {
                for (int z = 0; z < modules[y].passiveEffect.Count; z++)
                {
                    if (modules[y].passiveEffect[z] == Module.PassiveEffect.SurveyScanner)
                        hadSurveyMissileTech = true;
                }
            }
            return hadSurveyMissileTech;
        }

        internal bool IsSpyShip()
        {
            bool hadSpyMissileTech = false;
            for (int y = 0; y < modules.Count; y++)
            {
                for (int z = 0; z < modules[y].passiveEffect.Count; z++)
                {
                    if (modules[y].passiveEffect[z] == Module.PassiveEffect.SpyPod)
                        hadSpyMissileTech = true;
                }
            }
            return hadSpyMissileTech;
        }


        /// <summary>
        /// Each weapon recomputes its firing map from this ship and the given grid size.
        /// </summary>
        internal void RefreshAllWeaponArcs(int numGridsx, int numGridsy)
        {
            for (int x = 0; x < weapons.Count; x++)
            {
                weapons[x].UpdateFiringMap(this, numGridsx, numGridsy);
            }
        }

        /// <summary>
        /// Gives the same XP to every member of the main crew; the marines crew is not included.
        /// </summary>
        internal void AddXP(int xpboost)
        {
            for (int x = 0; x < crew.crewList.Count; x++)
            {
                crew.crewList[x].AddXP(xpboost);
            }
        }

        /// <summary>
        /// Blast radius by class, from 1 for frigates up to 4 for titans, doomstars and structures;
        /// probes, missiles and fighters get 0.
        /// </summary>
        internal static int SelfdestructSize(ShipClass shipClass)
        {
            int area = 0;
            if (shipClass == ShipClass.Frigate)
                area = 1;
            if (shipClass == ShipClass.Cruiser)
                area = 2;
            if (shipClass == ShipClass.Battleship)
                area = 3;
            if (shipClass == ShipClass.Titan)
                area = 4;
            if (shipClass == ShipClass.DoomStar)
                area = 4;
            if (shipClass == ShipClass.Structure)
                area = 4;
            return area;
        }

        /// <summary>
        /// Damage factor by class, from 1 for frigates to 2.5 for titans, doomstars and structures,
        /// and 0 for probes, missiles and fighters.
        /// </summary>
        internal static float SelfDestructDamage(ShipClass shipClass)
        {
            float dmg = 0;
            if (shipClass == ShipClass.Frigate)
                dmg = 1;
            if (shipClass == ShipClass.Cruiser)
                dmg = 1.5f;
            if (shipClass == ShipClass.Battleship)
                dmg = 2;
            if (shipClass == ShipClass.Titan)
                dmg = 2.5f;
            if (shipClass == ShipClass.DoomStar)
                dmg = 2.5f;
            if (shipClass == ShipClass.Structure)
                dmg = 2.5f;
            return dmg;
        }
    }
}
