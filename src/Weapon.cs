/*
 * Defines a combat weapon as a data record and holds the rules for loading, aiming, firing and
 * recovering it. Initialise fills a static name-keyed pool from a text file of '#'-separated
 * blocks, plus a texture pool, and Fetch hands out pool entries directly, or a race's best weapon
 * of a kind. In combat, UpdateFiringMap and Squares build and cache the hexes a weapon covers,
 * which InRange and FiringCost then read. Fire works out the damage of one shot and calls
 * FireCleanup to spend ammo, start cooldown and pay shield cost. EndTurn ticks cooldown,
 * regenerates ammo and decides whether the weapon is disabled next turn; CanFire reads the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.IO;

namespace Predestination
{
    [Serializable]
    public class Weapon
    {
        #region Types

        /// <summary>
        /// Decides range handling, dodge rules, damage rolls and which bonuses apply in Fire. The
        /// loader matches member names case-insensitively against the "Type" key, so renaming a
        /// member changes which data file text is accepted.
        /// </summary>
        public enum WeaponType
        {
            Bomb,
            Beam,
            AreaBeam,
            Projectile,
            DumbMissile,
            DumbTrackerMissile,
            SmartMissile,
            SmartTrackerMissile,
            AreaEffect,
            Drone,
            DroneHeavy,
            SingleSquareEffect
        }

        /// <summary>
        /// Passed to Shared.RecursiveHexList when the covered hexes are built. The loader reads it
        /// from the "Arc" key by case-insensitive name.
        /// </summary>
        public enum WeaponArc
        {
            Forward,
            Left,
            Right,
            Backward,
            Extended,
            Circle,
            Sniper
        }

        /// <summary>
        /// Read from the "Special Effect" key. EndTurn checks Slow, StasisField and PlasmaWeb
        /// against FleetCombat's active lists. Unknown names load as None.
        /// </summary>
        public enum WeaponSpecialEffect
        {
            None,
            Propulsion,
            Weapons,
            Destroy,
            Takeover,
            Communications,
            Gravity,
            Slow,
            Paralyze,
            DetonateMissile,
            DetonateUnfiredMissile,
            ShieldPiercing,
            DestroyPlanet,
            StasisField,
            PlasmaWeb,
            SpinRandomly,
            Psionic,
            TeleportRandom,
            KillCrew
        }

        /// <summary>
        /// Loaded from "SynergiesType". In this class only StellarConverter has an effect: it
        /// forces canBeUsedAsBomb on in SetType and again after loading.
        /// </summary>
        public enum WeaponSynergiesType
        {
            LaserBeam,
            FusionBeam,
            GravitonBeam,
            PhasorBeam,
            ParticleBeam,
            MassDriver,
            MagneticRailgun,
            PlasmaCannon,
            MatterDisruptor,
            TransKineticCannon,
            NuclearMissile,
            GravitonMissile,
            AntiMatterMissile,
            QuantumMissile,
            Fighter,
            AssaultShuttle,
            PlasmaMine,
            StellarConverter,
            Bomb,
            Psionic
        }

        /// <summary>
        /// The loader matches a "Deployable" value against these names and builds a Deployable with
        /// that spawn kind.
        /// </summary>
        public enum WeaponSpawn
        {
            None,
            Mine,
            Junk,
            Asteroid,
            LargeAsteroid,
            IonStorm,
            IceCloud,
            Flare,
            CloakingField,
            OrbitalCannon,
            GravityWell,
            FlameGas,
            DustCloud
        }

        #endregion

        #region Variables

        // [NonSerialized] used for fields that don't get saved but don't need default values
        public int range;
        public int speed;
        /// <summary>
        /// Combined with the owner's facing and range to build the covered hexes in Squares.
        /// </summary>
        public WeaponArc arc;
        public WeaponType type;
        /// <summary>
        /// Not saved with the weapon, so after deserialization it is null until something sets it
        /// again.
        /// </summary>
        [NonSerialized]
        public Ship firedFromShip;
        /// <summary>
        /// Turns to wait after a shot. FireCleanup copies it into cooldownLeft.
        /// </summary>
        public int cooldown;
        /// <summary>
        /// Counts down once per EndTurn. CanFire refuses while it is above zero. EndTurn sets it to
        /// 99 while the weapon is disabled, and Reset clears it.
        /// </summary>
        public int cooldownLeft;
        /// <summary>
        /// Starts at -1 from the constructor. With hasAmmo false and maxAmmo 0 that value never
        /// blocks firing, because CanFire tests hasAmmo and EndTurn tests maxAmmo &gt; 0.
        /// </summary>
        public int ammo;
        public int maxAmmo;
        /// <summary>
        /// Rounds added to ammo each time ammoRegenerationTurnsWaited reaches ammoRegenerationTurns
        /// in EndTurn.
        /// </summary>
        public int ammoRegeneration;
        public int popKill;
        public int troopKill;
        public int groundCombatPenalty;
        public int moralePenalty;
        public float damage;
        public float reactiveStrikeDamage;
        /// <summary>
        /// Damage lost per hex of distance for Beam shots in Fire, after any beamFocus reduction.
        /// SetDamage sets it from the type, and a "Range Dissipation" key overrides it at load.
        /// </summary>
        public float dissipation;
        /// <summary>
        /// effect, effectChance and effectStrength are parallel lists: index i of each describes
        /// the same effect. The loader always adds to all three together, and any new code must
        /// keep them the same length.
        /// </summary>
        public List<WeaponSpecialEffect> effect;
        public List<float> effectChance;
        public List<int> effectStrength; 
        /// <summary>
        /// Loader default is true. Reactive Damage sets it true again, but every non-beam and
        /// non-projectile type forces it back to false after the block is read.
        /// </summary>
        public bool reactiveStrike;
        public bool firedReactiveStrike;
        public bool firesAtHex;
        public bool dumbFire;
        /// <summary>
        /// When true, InRange always answers yes and FiringCost returns 0, so the covered hex list
        /// is not consulted.
        /// </summary>
        public bool ignoreRange;
        /// <summary>
        /// Squares adds the owner's own centre hex when true and removes it when false. For
        /// AreaEffect weapons, Fire also needs it true before a ship can hit itself.
        /// </summary>
        public bool hitsOwnHex;
        /// <summary>
        /// Set by FireCleanup when ammo runs out, and recomputed each EndTurn. CanFire refuses
        /// while true.
        /// </summary>
        public bool disabled;
        public bool CanOnlyFireAtMissiles;
        public bool CanOnlyFireAtMissilesAndFighters;
        public bool armourPiercing;
        /// <summary>
        /// A multi-shot weapon skips cooldown after a normal shot until its ammo is spent (see
        /// FireCleanup).
        /// </summary>
        public bool CanFireMultipleTimesInOneRound;
        public Deployable deployable;
        /// <summary>
        /// Pool name of the weapon whose damage replaces this one's for direct-fire types. It is
        /// resolved lazily through warhead(). An empty string means no warhead.
        /// </summary>
        public string warheadName;
        public int marines;
        public int teleportMarines;
        public int critChance;
        public int shieldCostPerShot;
        public Color beamColour;       
        /// <summary>
        /// INVALID is the "no global terraform" value. It stays unless a "TerraformGlobal" key
        /// names a real environment.
        /// </summary>
        public Planet.EnvironmentType terraformGlobal = Planet.EnvironmentType.INVALID;
        public bool useOnce;
        public bool cantReflect;
        public bool realWeapon;
        public string iconName;
        public string name;
        public string description;
        /// <summary>
        /// Turns counted toward the next ammo refill. EndTurn resets it to 0 each time ammo is
        /// added.
        /// </summary>
        public int ammoRegenerationTurnsWaited;
        public int ammoRegenerationTurns;
        /// <summary>
        /// Hexes within this many steps, on the same arc, are cut out of the covered hexes in
        /// Squares.
        /// </summary>
        public int minimumRange;
        /// <summary>
        /// Offset added to the owner's facing, modulo 6, to aim the arc. For example, owner facing
        /// 4 and weapon facing 3 give direction 1.
        /// </summary>
        public int facing;
        /// <summary>
        /// True only after SetAmmoCapacity. Ammo spending, running dry and regeneration all check
        /// it.
        /// </summary>
        public bool hasAmmo;        
        public bool canBeUsedAsBomb;
        public bool enabledToFire;
        public bool isShipCrew;
        /// <summary>
        /// Collects each environment named by a "TerraformType" key. Repeated keys add more
        /// entries.
        /// </summary>
        public List<Planet.EnvironmentType> terraformFrom;
        /// <summary>
        /// Cached covered hexes for the current owner position. Not saved, so it is rebuilt on
        /// first use after load.
        /// </summary>
        [NonSerialized]
        public List<int> squares;
        /// <summary>
        /// Shared table of template weapons keyed by name, filled by Initialise. Fetch returns
        /// these instances themselves, so changing a fetched weapon changes the template unless it
        /// is cloned first.
        /// </summary>
        [NonSerialized]
        public static Dictionary<string, Weapon> pool;
        /// <summary>
        /// Textures keyed by file name without extension, filled by Initialise and read by
        /// FetchTexture.
        /// </summary>
        [NonSerialized]
        public static Dictionary<string, Texture2D> gfxpool;
        /// <summary>
        /// Holds the resolved warhead between calls to warhead(). EndTurn clears it each turn so it
        /// is looked up again.
        /// </summary>
        [NonSerialized]
        public Weapon warheadCached = null;
        /// <summary>
        /// Ship classes allowed to carry the weapon. The loader always replaces the constructor's
        /// empty list with a filled one.
        /// </summary>
        public List<Ship.ShipClass> classLimit;
        /// <summary>
        /// lastFacing and lastSq record the owner position used to build squares. Squares reuses
        /// the cache only while both still match.
        /// </summary>
        public int lastFacing;
        public int lastSq;
        public bool requiresShieldDown;
        public bool requiresImmobilised;
        public bool lastShotWasCrit;
        public int powerUsage = 0;
        public WeaponSynergiesType synergiesType;
        public int metalCost = 0;
        public int moneyCost = 0;
        public bool enveloping;
        public string pauseFactoryReason;
        public string empReason;
        public int terraformAmount;
        public int EMP;
        public int pauseFactories;
        public bool disassembler;
        public string audioFile;
        public string weaponTexture;
        /// <summary>
        /// Built by SetBulletPattern from a comma list. The constructor default is the single value
        /// 1.
        /// </summary>
        public float[] bulletPattern;
        public bool selfDestruct;
        public bool special;
        public bool retreatShip;
        public bool noAudio;
        public bool noGraphics;
        public bool autoFireOnActivate;
        /// <summary>
        /// The loader sets it to -1 before reading keys, and only a "Firing Timer" key replaces it.
        /// </summary>
        public float firingTimerOverride;
        #endregion

        #region Initialization
        /// <summary>
        /// Sets the defaults that loading relies on. The lists start empty rather than null, so the
        /// loader can Add to them, and cooldown starts at 1.
        /// </summary>
        public Weapon()
        {
            audioFile = "";
            weaponTexture = "";
            firesAtHex = false;
            dumbFire = false;
            cooldown = 1;
            ammo = -1;
            ammoRegeneration = -1;
            ammoRegenerationTurns = 1;
            warheadName = "";
            warheadCached = null;
            classLimit = new List<Ship.ShipClass>();
            terraformFrom = new List<Planet.EnvironmentType>();
            effect = new List<WeaponSpecialEffect>();
            effectChance = new List<float>();
            effectStrength = new List<int>();
            bulletPattern = new float[]{ 1 };
        }

        /// <summary>
        /// Returns the warhead weapon from warheadName, fetched for the owner's race with the Titan
        /// class. A null or empty name returns null. Once resolved, the cached weapon is returned
        /// for any owner until EndTurn clears warheadCached.
        /// </summary>
        public Weapon warhead(int owner)
        {
            if (warheadCached != null)
            {
                return warheadCached;
            }
            if (warheadName != null && warheadName.Length > 0)
            {
                warheadCached = Fetch(warheadName,Level.races[owner], Ship.ShipClass.Titan);
            }

            return warheadCached;
        }

        /// <summary>
        /// Rebuilds the covered hexes through Squares, so the owner's centreSquare, facing and
        /// FleetCombat.instance must be ready. It then makes sure ignoreRange is on for drone and
        /// missile types, even if a field load left it off.
        /// </summary>
        public void UpdateFiringMap(Ship weaponOwner, int numGridsX, int numGridsY)
        {
            // Squares may hand back the cached list when the owner has not moved or turned.
            squares = Squares(weaponOwner);

            if (type == WeaponType.Drone)
            {
                ignoreRange = true;
            }

            if (type == WeaponType.DroneHeavy)
            {
                ignoreRange = true;
            }

            if (type == WeaponType.DumbMissile)
            {
                ignoreRange = true;
            }

            if (type == WeaponType.DumbTrackerMissile)
            {
                ignoreRange = true;
            }

            if (type == WeaponType.SmartMissile)
            {
                ignoreRange = true;
            }

            if (type == WeaponType.SmartTrackerMissile)
            {
                ignoreRange = true;
            }
        }

        /// <summary>
        /// Returns 0 for weapons that ignore range. For a hex in the cached squares it returns the
        /// hex distance from the owner's centre, and 1000 for any hex out of reach. squares must
        /// already be built by UpdateFiringMap or Squares.
        /// </summary>
        public int FiringCost(int sq, Ship weaponOwner)
        {
            if (ignoreRange)
            {
                return 0;
            }
            for (int n = 0; n < squares.Count; n++)
            {
                if (squares[n] == sq)
                {
                    return FleetCombat.instance.DistanceBetweenHexes(weaponOwner.centreSquare, squares[n]);
                }
            }            
            // 1000 is larger than any distance returned above, so callers can treat it as
            // unreachable.
            return 1000;
        }

        /// <summary>
        /// Sets the type and the presentation and firing flags tied to it, and always re-enables
        /// firing. It resets canBeUsedAsBomb and dumbFire first, so a "Not Bomb" key read before
        /// "Type" is undone. Bomb also zeroes ammo and regeneration, which overwrites an earlier
        /// "Ammo" key.
        /// </summary>
        public void SetType(WeaponType typeM)
        {
            canBeUsedAsBomb = false;
            dumbFire = false;
            type = typeM;
            switch (type)
            {
                case WeaponType.Bomb:
                    iconName = "missile";
                    // Bomb starts with no ammo and no regeneration. hasAmmo is left alone here.
                    ammo = 0;
                    ammoRegeneration = 0;
                    canBeUsedAsBomb = true;
                    break;
                case WeaponType.AreaEffect:
                    iconName = "areaeffect";
                    firesAtHex = true;
                    dumbFire = true;
                    break;
                case WeaponType.Beam:
                    iconName = "beam";
                    beamColour = new Color(0.5f,0.25f,0.25f);
                    canBeUsedAsBomb = true;
                    break;
                case WeaponType.AreaBeam:
                    iconName = "areaeffect";
                    beamColour = new Color(0.25f, 0.5f, 0.25f);
                    break;
                case WeaponType.Drone:
                    iconName = "drone";
                    ignoreRange = true;
                    break;
                case WeaponType.DroneHeavy:
                    iconName = "drone";
                    ignoreRange = true;
                    break;
                case WeaponType.DumbMissile:
                    iconName = "missile";
                    ignoreRange = true;
                    firesAtHex = true;
                    canBeUsedAsBomb = true;
                    break;
                case WeaponType.DumbTrackerMissile:
                    iconName = "missile";
                    ignoreRange = true;
                    canBeUsedAsBomb = true;
                    break;
                case WeaponType.Projectile:
                    iconName = "projectile";
                    // Projectiles do not weaken with distance. This also wipes any dissipation
                    // that an earlier "Damage" key set.
                    dissipation = 0;
                    canBeUsedAsBomb = true;
                    break;
                case WeaponType.SingleSquareEffect:
                    iconName = "areaeffect";
                    firesAtHex = true;
                    break;
                case WeaponType.SmartMissile:
                    iconName = "missile";
                    ignoreRange = true;
                    firesAtHex = true;
                    canBeUsedAsBomb = true;
                    break;
                case WeaponType.SmartTrackerMissile:
                    iconName = "missile";
                    ignoreRange = true;
                    canBeUsedAsBomb = true;
                    break;
            }
            // Checked after the switch, so StellarConverter weapons can bomb whatever their type.
            if (synergiesType == WeaponSynergiesType.StellarConverter)
            {
                canBeUsedAsBomb = true;
            }
            enabledToFire = true;
        }

        /// <summary>
        /// Sets base and reactive damage together, then derives per-hex dissipation from the
        /// current type. For example, a Beam with damage 20 gets 1.0 per hex, and an AreaEffect
        /// with 20 gets 2.0. Because the type is read here, "Type" must come before "Damage" in a
        /// data block for the right rate.
        /// </summary>
        public void SetDamage(int weaponDamage)
        {
            damage = weaponDamage;
            reactiveStrikeDamage = weaponDamage;
            if (type == WeaponType.Beam)
            {
                dissipation = damage * 0.05f;
            }
            if (type == WeaponType.AreaBeam)
            {
                dissipation = damage * 0.05f;
            }

            if (type == WeaponType.AreaEffect)
            {
                dissipation = damage * 0.1f;
            }
        }

        /// <summary>
        /// Turns on ammo tracking with a full magazine and no regeneration. A later "Ammo
        /// Regeneration" key must follow this to take effect.
        /// </summary>
        public void SetAmmoCapacity(int capacity)
        {
            ammo = capacity;
            maxAmmo = capacity;
            ammoRegeneration = 0;
            ammoRegenerationTurns = 1;
            hasAmmo = true;
        }

        /// <summary>
        /// Spaces are removed before splitting, so "1, 0.5,0.5" becomes [1, 0.5, 0.5]. An entry
        /// that does not parse stays 0. The parse uses the current culture, unlike the
        /// invariant-culture numeric keys in the loader.
        /// </summary>
        public void SetBulletPattern(string pattern)
        {
            pattern = pattern.Replace(" ", "");
            string[] split = pattern.Split(',');
            
            bulletPattern = new float[split.Length];
            
            for (int i = 0; i < split.Length; i++)
            {
                float value = 0;
                bool success = Single.TryParse(split[i], out value);
            
                bulletPattern[i] = value;
            }
        }
        #endregion

        #region Combat

        /// <summary>
        /// Works out the damage of one shot from attacker to defender. It returns 0 for an
        /// ineligible target or a failed hit roll, -1 when the defender dodged or the shot missed
        /// through missChance, and otherwise the damage rounded to one decimal. A falseAttack
        /// previews the result without spending ammo, starting cooldown or marking a crit, but
        /// still draws random numbers. defender must not be null; attacker may be, and then all
        /// attacker-based bonuses are skipped.
        /// </summary>
        public float Fire(int distance, bool reacting, bool falseAttack, Ship attacker, Ship defender)
        {
            int crit = critChance;
            if (attacker != null)
            {
                // Beam-type weapons add the attacker's beamCrit to the per-weapon crit chance,
                // which is a percentage compared with a 0-99 roll.
                if (type == WeaponType.Beam || type == WeaponType.AreaBeam)
                {
                    crit += attacker.beamCrit;
                }
            }
            float finalDamage = damage;
            Weapon warheadT = null;

            if (attacker != null)
            {
                warheadT = warhead(attacker.owner);
            }
            // For direct-fire types the warhead's damage replaces the weapon's own. Missile and
            // drone types keep their listed damage.
            if (type == WeaponType.AreaBeam || type == WeaponType.AreaEffect || type == WeaponType.Beam || type == WeaponType.Projectile || type == WeaponType.SingleSquareEffect)
            {
                if (warheadT != null)
                    finalDamage = warheadT.damage;
            }

            // Cleanup runs before the target checks below, so ammo, cooldown, self-destruct,
            // retreat and shield cost are applied even when the shot then returns 0.
            if (!falseAttack)
            {
                FireCleanup(reacting, attacker, warheadT);
            }
            int chanceToHit = 0;

            // An area effect hits its own ship only when hitsOwnHex is set.
            if (attacker == defender)
            {
                if (type == WeaponType.AreaEffect && !hitsOwnHex)
                {
                    return chanceToHit;
                }
            }

            // A range of exactly 111 makes every shot return 0 once cleanup has run.
            if (range == 111)
            {
                return chanceToHit;
            }
            // Bombs do damage only to planets.
            if (!defender.isPlanet && type == WeaponType.Bomb)
            {
                return chanceToHit;
            }

            if (!defender.missile && CanOnlyFireAtMissiles)
            {
                return chanceToHit;
            }

            if (!defender.missile && !defender.drone && CanOnlyFireAtMissilesAndFighters)
            {
                return chanceToHit;
            }

            // Hit chance is a percentage compared against a 0-99 roll, so 100 or more always
            // passes.
            int baseHitChance = 100;
            int sizeDif = 0;
            float endDissipation = dissipation;
            if (attacker != null)
            {
                // Only a bigger attacker counts. For example, size 5 against size 3 gives 2, and
                // size 3 against size 5 gives 0.
                sizeDif = Math.Max(attacker.size - defender.size, 0);
            }

            if (defender.cloaked)
            {
                baseHitChance = 75;
            }

            if (attacker != null && attacker.shipClass == Ship.ShipClass.Structure)
            {                
                sizeDif = 0;
            }

            if (attacker != null && attacker.beamFocus > 0)
            {
                //0 means unaffected, 1 means full effect
                endDissipation *= (1f - attacker.beamFocus);
            }

            if (attacker != null && attacker.projectileAim > 0)
            {
                baseHitChance += (int)attacker.projectileAim;
            }

            // Projectile accuracy falls 5 points per hex and 5 per size step. Distance 3 and
            // sizeDif 2 give 100 - 15 - 10 = 75.
            if (type == WeaponType.Projectile)
            {
                baseHitChance -= 5 * distance;
            }
            if (type == WeaponType.Projectile)
            {
                baseHitChance -= 5 * sizeDif;
            }            
            // Beams lose damage with distance and then lose 5% per size step. Damage 20 with 1.0
            // dissipation at distance 4 gives 16, and with sizeDif 2 gives 16 × 0.9 = 14.4.
            if (type == WeaponType.Beam)
            {
                finalDamage -= distance * endDissipation;
            }            
            if (type == WeaponType.Beam)
            {
                finalDamage *= 1f - 0.05f * sizeDif;
            }            
            // Every bonus below is added onto 1, not multiplied in. Race totals are factors, so a
            // beam total of 1.2 adds 0.2, and captain and leader stats are percentages divided by
            // 100.
            float percentMultiplier = 1;
            if (attacker != null)
            {
                // The first matching branch wins: missile and drone totals override the type-based
                // ones.
                if (attacker.missile)
                {
                    percentMultiplier += Level.races[attacker.owner].missileWeaponDamageTotal - 1;
                }
                else if (attacker.drone)
                {
                    percentMultiplier += Level.races[attacker.owner].droneWeaponDamageTotal - 1;
                }
                else if (type == WeaponType.AreaBeam || type == WeaponType.Beam)
                {
                    percentMultiplier += Level.races[attacker.owner].beamWeaponDamageTotal - 1;
                    if (attacker.isPlanet)
                    {
                        percentMultiplier += Level.races[attacker.owner].groundCannonWeaponDamageTotal - 1;
                    }
                }
                else if (type == WeaponType.Projectile)
                {
                    percentMultiplier += Level.races[attacker.owner].projectileWeaponDamageTotal - 1;
                }
                if (attacker.captain != null && type == WeaponType.Beam)
                {
                    percentMultiplier += attacker.captain.FetchStat(ShipCaptain.ShipCaptainStatType.beamDamage, attacker.captainBonus) / 100f;
                }                
                if (attacker.captain != null && type == WeaponType.Projectile)
                {
                    percentMultiplier += attacker.captain.FetchStat(ShipCaptain.ShipCaptainStatType.projectileDamage, attacker.captainBonus) / 100f;
                }
                if (attacker.captain != null && type == WeaponType.Bomb)
                {
                    percentMultiplier += attacker.captain.FetchStat(ShipCaptain.ShipCaptainStatType.bombDamage, attacker.captainBonus) / 100f;
                }
                if (attacker.captain != null && type == WeaponType.AreaBeam)
                {
                    percentMultiplier += attacker.captain.FetchStat(ShipCaptain.ShipCaptainStatType.beamDamage, attacker.captainBonus) / 100f;
                }
                if (attacker.captain != null && reacting)
                {
                    percentMultiplier += attacker.captain.FetchStat(ShipCaptain.ShipCaptainStatType.reactiveStrikeDamage, attacker.captainBonus) / 100f;
                }
                // Missiles and drones use the captain of the ship that launched them, and only
                // during active fleet combat.
                if (attacker.missile || attacker.drone)
                {
                    if (FleetCombat.instance != null && FleetCombat.instance.IsActive && attacker.whoFiredMe != null)
                    {
                        if (attacker.whoFiredMe.captain != null)
                        {
                            if (attacker.missile)
                            {
                                percentMultiplier += attacker.whoFiredMe.captain.FetchStat(ShipCaptain.ShipCaptainStatType.missileDamage, attacker.captainBonus) / 100f;
                            }
                            if (attacker.drone)
                            {
                                percentMultiplier += attacker.whoFiredMe.captain.FetchStat(ShipCaptain.ShipCaptainStatType.droneDamage, attacker.captainBonus) / 100f;
                            }
                        }
                    }
                }
                // A planet firing beams gains its leader's ground cannon stat from the planet in
                // the current combat.
                if (attacker.isPlanet && FleetCombat.instance != null && FleetCombat.instance.IsActive)
                {
                    if (FleetCombat.instance.planet != null && FleetCombat.instance.planet.leader != null)
                    {
                        PlanetLeader leader = FleetCombat.instance.planet.leader;
                        if (type == WeaponType.Beam)
                        {
                            percentMultiplier += (float)leader.FetchStat(PlanetLeader.PlanetLeaderStatType.groundCannonStrength) / 100f;
                        }
                    }
                }

                // The offence minus defence gap counts one point per percent. For example, 30
                // against 10 adds 0.2, so with a 1.2 race total the multiplier becomes 1.4.
                int offense = attacker.CalculateOffensiveBonus();
                int defense = defender.CalculateDefensiveBonus();
                int diff = offense - defense;
                float bonus = diff / (100f);
                percentMultiplier += bonus;
            }
            if (attacker != null)
            {
                percentMultiplier += attacker.damageIncreaseGlobal / 100f;
            }
            finalDamage *= percentMultiplier;

            // Structures and self-destructing ships are always hit. This writes dodgeChance = 1
            // into the defender itself, so the no-dodge state stays on that ship after this call.
            if (defender.shipClass == Ship.ShipClass.Structure)
            {
                baseHitChance = 100;
                defender.dodgeChance = 1;
            }

            if (defender.selfdestructing)
            {
                baseHitChance = 100;
                defender.dodgeChance = 1;
            }
            // All three rolls are drawn every time the target checks pass, whether or not they are
            // used, which keeps the random sequence the same per shot.
            int hitroll = Shared.random.Next(0, 100);
            float damageRoll = (float)Shared.random.NextDouble();
            int critroll = Shared.random.Next(0, 100);

            float endDamage = 0;

            if (hitroll <= baseHitChance)
            {
                bool failedD = false;
                // A dodge roll applies only to Beam, AreaBeam and Projectile, and fails the shot
                // when the draw is at or above dodgeChance. missChance, by contrast, applies to
                // every type.
                if (defender.dodgeChance < 1)
                {
                    double k3 = Shared.random.NextDouble();
                    if ((type == WeaponType.Beam || type == WeaponType.AreaBeam || type == WeaponType.Projectile) && k3 >= defender.dodgeChance)
                    {
                        failedD = true;
                    }
                }
                if (defender.missChance > 0)
                {
                    double chance = Shared.random.NextDouble();
                    if (chance < defender.missChance)
                    {
                        failedD = true;
                    }
                }
                if (!failedD)
                {
                    endDamage = finalDamage;
                    // Beams add up to 100% more from damageRoll, and projectiles up to 50%. Base
                    // 10 with a roll of 0.5 gives 15 for a beam and 12.5 for a projectile.
                    if (type == WeaponType.AreaBeam || type == WeaponType.Beam)
                    {
                        endDamage += ((float)finalDamage) * damageRoll;
                    }
                    if (type == WeaponType.Projectile)
                    {
                        endDamage += (((float)finalDamage) / 2f) * damageRoll;
                    }
                    if (endDamage == 0)
                    {
                        endDamage = 0.0001f;
                    }
                }
                else
                {
                    return -1f;
                }
            }

            // A crit doubles the damage. It is checked outside the hit branch, so on a failed hit
            // roll it doubles 0.
            if (critroll < crit)
            {
                endDamage *= 2;
                if (!falseAttack)
                {
                    lastShotWasCrit = true;
                }
                
            }

            // Fighters firing projectiles deal half damage.
            if (attacker != null && attacker.shipClass == Ship.ShipClass.Fighter && type == WeaponType.Projectile)
            {
                endDamage /= 2;
            }

            // Damage from a revenant race is halved against a galactic council member once a
            // VictoryRevenantDamage resolution has been accepted.
            bool revenantAgainstUs = false;
            if (attacker != null && Level.races[attacker.owner].revenant)
            {
                if (Level.council.members.Contains(defender.owner))
                {
                    for (int i = 0; i < Level.council.resolutionsAccepted.Count; i++)
                    {
                        if (Level.council.resolutionsAccepted[i].type == GalacticCouncil.CouncilResolution.ResolutionType.VictoryRevenantDamage)
                        {
                            revenantAgainstUs = true;
                        }
                    }
                }
            }
            if (revenantAgainstUs)
            {
                endDamage /= 2;
            }


            // Rounds to one decimal and never returns below 0. For example, 12.46 becomes 12.5.
            return (float)Math.Max(0, Math.Round(endDamage,1));
        }

        /// <summary>
        /// Applies the side effects of firing: it spends ammo, starts cooldown, disables an empty
        /// weapon, handles self-destruct or retreat, and charges shield cost. Fire calls it only
        /// for real shots.
        /// </summary>
        private void FireCleanup(bool reacting, Ship attacker, Weapon warheadT)
        {
            if (hasAmmo && ammo > 0)
            {
                ammo--;
            }
            // Reactive strikes never start cooldown. A multi-shot weapon starts it only when its
            // tracked ammo has run out, and every other weapon starts it after each shot.
            if ((!reacting) && (!CanFireMultipleTimesInOneRound || (ammo <= 0 && hasAmmo)))
            {
                // used for true attack (not reactive strike)
                // and single shot
                cooldownLeft = cooldown;
            }
            if (hasAmmo && (!(ammo > 0)))
            {
                //If I have ammo, and that ammo is 0...
                disabled = true;
            }

            // Self-destruct removes the attacker by setting its state to Unexist right after
            // Explode.
            if (selfDestruct && attacker != null)
            {
                attacker.Explode();
                attacker.state = Ship.ShipState.Unexist;
                Sound.Play("button clicked");
            }

            // Retreating also ends the current combat turn through FleetCombat.instance, which
            // must exist.
            if (retreatShip && attacker != null)
            {
                attacker.Retreat();
                FleetCombat.instance.EndTurn(true);
                Sound.Play("button clicked");
            }

            // Shield cost reads attacker.shields, so a weapon with a shield cost needs a non-null
            // attacker here.
            if (shieldCostPerShot > 0)
            {
                float totalShieldStrength = 0;
                int shieldCost = shieldCostPerShot;

                if (warheadT != null)
                {
                    // With a warhead, the cost scales by its damage. For example, 2 per shot with
                    // a 15-damage warhead costs 30.
                    shieldCost = (int)(shieldCostPerShot * warheadT.damage);
                }

                for (int n = 0; n < attacker.shields.Count; n++)
                {
                    totalShieldStrength += attacker.shields[n].currentHP;
                }
                if (totalShieldStrength > shieldCostPerShot)
                {
                    // Spreads the cost over the shields in proportion to their current HP,
                    // rounding up each share of what is still owed. For a cost of 4 with shields
                    // at 30 and 10, the first pays ceil(4 × 0.75) = 3, then the second pays ceil(1
                    // × 0.25) = 1.
                    for (int n = 0; n < attacker.shields.Count; n++)
                    {
                        float thisShieldStrengthRatio = attacker.shields[n].currentHP / totalShieldStrength;
                        int thisShield = (int)Math.Ceiling(shieldCost * thisShieldStrengthRatio);
                        thisShield = Math.Min(thisShield, shieldCost); //Don't overshoot by rounding it up.
                        if (thisShield > 0)
                        {
                            attacker.shields[n].currentHP -= thisShield;
                            shieldCost -= thisShield;
                            // Clamped so no shield goes below 0 HP.
                            attacker.shields[n].currentHP = Math.Max(attacker.shields[n].currentHP, 0);
                        }

                    }
                }
                // Runs whenever there is a shield cost, even when the total was too low to charge
                // anything.
                attacker.DisableWeaponShieldCheck();
            }
        }

        /// <summary>
        /// Prepares the weapon for the next turn, step by step, and the order matters. It drops the
        /// cached warhead, counts cooldown down, regenerates ammo, and sets disabled from ammo. It
        /// then lets the Slow, StasisField and PlasmaWeb checks overwrite disabled, checks shield
        /// cost, and finally parks a disabled weapon at cooldown 99.
        /// </summary>
        public void EndTurn(Ship parentShip)
        {
            warheadCached = null;
            if (cooldownLeft > 0)
            {
                cooldownLeft--;
            }
            if (hasAmmo)
            {
                // Regeneration only counts while below maxAmmo, and the refill is not capped. With
                // turns 3 and regeneration 2, every third qualifying EndTurn adds 2 and clears
                // cooldown.
                if (ammo < maxAmmo)
                {
                    ammoRegenerationTurnsWaited++;
                    if (ammoRegenerationTurnsWaited >= ammoRegenerationTurns)
                    {
                        ammo += ammoRegeneration;
                        ammoRegenerationTurnsWaited = 0;
                        cooldownLeft = 0;
                    }
                }
            }
            // Tests maxAmmo rather than hasAmmo. Any weapon not at exactly 0 ammo is re-enabled
            // here, whatever disabled it last turn.
            if (ammo == 0 && maxAmmo > 0)
            {
                //If I have no ammo...
                disabled = true;
            }
            else
            {
                disabled = false;
            }

            if (FleetCombat.instance != null && FleetCombat.instance.IsActive)
            {
                // While its own entry is in the matching FleetCombat active list, a Slow,
                // StasisField or PlasmaWeb weapon stays disabled. Once it is gone, the weapon is
                // enabled and ready to fire at once, overriding the ammo result above.
                if (effect.Contains(WeaponSpecialEffect.Slow))
                {
                    if (FleetCombat.instance.dampeningWeaponsActive.Contains(this))
                    {
                        disabled = true;
                    }
                    else
                    {
                        disabled = false;
                        cooldownLeft = 0;
                    }
                }
                if (effect.Contains(WeaponSpecialEffect.StasisField))
                {
                    if (FleetCombat.instance.stasisWeaponsActive.Contains(this))
                    {
                        disabled = true;
                    }
                    else
                    {
                        disabled = false;
                        cooldownLeft = 0;
                    }
                }
                if (effect.Contains(WeaponSpecialEffect.PlasmaWeb))
                {
                    if (FleetCombat.instance.webeningWeaponsActive.Contains(this))
                    {
                        disabled = true;
                    }
                    else
                    {
                        disabled = false;
                        cooldownLeft = 0;
                    }
                }
            }

            // A weapon that would otherwise fire is disabled when its ship's combined shield HP is
            // below the cost of one shot.
            if (!disabled)
            {
                if (shieldCostPerShot > 0)
                {
                    float totalShieldStrength = 0;
                    for (int n = 0; n < parentShip.shields.Count; n++)
                    {
                        totalShieldStrength += parentShip.shields[n].currentHP;
                    }
                    if (totalShieldStrength < shieldCostPerShot)
                    {
                        //If I can't fire due to not having enough shields...
                        disabled = true;
                    }
                }
            }

            if (disabled)
            {
                // 99 keeps cooldownLeft above zero across the coming decrements. The next EndTurn
                // that leaves the weapon enabled still has to count it down unless a refill or
                // effect clears it.
                cooldownLeft = 99;
            }

            // Allows one reactive strike again next turn.
            firedReactiveStrike = false;
        }

        /// <summary>
        /// Restores the weapon to ready, with no disable and no cooldown. Ammo refills to maxAmmo
        /// except on missile-class ships, which keep what they have left.
        /// </summary>
        internal void Reset(Ship ship)
        {
            disabled = false;
            cooldownLeft = 0;
            if (ship.shipClass != Ship.ShipClass.Missile)
            {
                ammo = maxAmmo;
            }
        }

        /// <summary>
        /// MemberwiseClone is a shallow copy, so the clone shares effect, classLimit, squares and
        /// the other lists with the source. Replace a list before editing it if the two must
        /// differ.
        /// </summary>
        internal Weapon Clone()
        {
            return (Weapon)MemberwiseClone();
        }
        #endregion

        #region Pool Handling

        /// <summary>
        /// Must run before Fetch or FetchTexture. It rebuilds both static pools from the fixed
        /// Content paths, discarding anything already loaded.
        /// </summary>
        internal static void Initialise()
        {
            pool = new Dictionary<string, Weapon>();
            string path = "Content/weapons.txt";
            LoadIntoPoolFromFile(path);

            gfxpool = new Dictionary<string, Texture2D>();

            string graphicsDir = "Content/Models/WeaponTextures/";
            LoadGFXIntoPoolFromDirectory(graphicsDir);
        }

        /// <summary>
        /// Loads each .png in the folder through the content manager, with the "Content/" prefix
        /// stripped from the path, and keys it by file name without extension. Two files with the
        /// same name would make Dictionary.Add throw.
        /// </summary>
        private static void LoadGFXIntoPoolFromDirectory(string gfxdir)
        {
            string[] files = Directory.GetFiles(gfxdir);
            for (int i = 0; i < files.Length; i++)
            {
                if (files[i].EndsWith(".png"))
                {
                    string replaced = files[i].Replace("Content/", "");
                    Texture2D graphic;
                    graphic = Shared.Content.Load<Texture2D>(replaced);
                    string name = System.IO.Path.GetFileNameWithoutExtension(files[i]);
                    gfxpool.Add(name, graphic);
                }
            }
        }

        /// <summary>
        /// Unknown names fall back to the "default" texture, so that texture must exist in the
        /// folder.
        /// </summary>
        public static Texture2D FetchTexture(string name)
        {
            if (gfxpool.ContainsKey(name))
            {
                return gfxpool[name];
            }
            else return gfxpool["default"];
        }

        /// <summary>
        /// Parses the weapon data file into pool. A missing file returns quietly and leaves pool
        /// empty. Each '#' starts a block, and its first line is a header that is only checked for
        /// being empty or starting with "//". Each later line is a "Key=Value" pair with a
        /// case-insensitive key, and a key that matches nothing is ignored.
        /// </summary>
        public static void LoadIntoPoolFromFile(string str)
        {
            if (!File.Exists(str))
            {
                return;
            }            
            string contents = File.ReadAllText(str);
            // Normalises the text so spaces around '=' and after ',' disappear, all line ends
            // become '?', and tabs vanish. For example, "Range = 5\r\n" becomes "Range=5?".
            contents = contents.Replace(" = ", "=");
            contents = contents.Replace("= ", "=");
            contents = contents.Replace(", ", ",");
            contents = contents.Replace(" =", "=");
            contents = contents.Replace("\r", "?");
            contents = contents.Replace("\n", "?");
            contents = contents.Replace("\t", "");
            // Each pass roughly halves a run of '?', so three passes collapse up to eight line
            // breaks in a row into one. Blank lines become empty entries that match no key.
            contents = contents.Replace("??", "?");
            contents = contents.Replace("??", "?");
            contents = contents.Replace("??", "?");

            string[] weaponblocks = contents.Split('#');
            for (int i = 0; i < weaponblocks.Length; i++)
            {
                string[] splitarray = weaponblocks[i].Split('?');
                if (splitarray.Length == 0 || splitarray[0].Length == 0 || splitarray[0].StartsWith("//")) //if this is a comment block, skip it
                {
                    continue;
                }
                Weapon n = new Weapon();
                // Every block starts as a Beam with reactive strike on and firingTimerOverride at
                // -1. A "Type" key then re-runs SetType, which resets the type-dependent flags.
                n.SetType(WeaponType.Beam);
                float attenuation = 0;
                n.reactiveStrike = true;
                n.firingTimerOverride = -1;
                List<Ship.ShipClass> classLimit = new List<Ship.ShipClass>();
                for (int j = 1; j < splitarray.Length; j++)
                {
                    // Only the text before and after the first '=' is used. A key with no '=' has
                    // no pair[1], so every key that reads a value needs one.
                    string[] pair = splitarray[j].Split('=');
                    if (pair[0].ToLowerInvariant() == "Type".ToLowerInvariant())
                    {
                        foreach (WeaponType typeM in (WeaponType[])Enum.GetValues(typeof(WeaponType)))
                        {
                            if (typeM.ToString().ToLowerInvariant() == pair[1].ToLowerInvariant())
                            {
                                n.SetType(typeM);
                            }
                        }
                    }
                    else if (pair[0].ToLowerInvariant() == "Arc".ToLowerInvariant())
                    {
                        foreach (WeaponArc arc in (WeaponArc[])Enum.GetValues(typeof(WeaponArc)))
                        {
                            if (arc.ToString().ToLowerInvariant() == pair[1].ToLowerInvariant())
                            {
                                n.arc = arc;
                            }
                        }
                    }
                    else if (pair[0].ToLowerInvariant() == "TerraformGlobal".ToLowerInvariant())
                    {
                        foreach (Planet.EnvironmentType env in (Planet.EnvironmentType[])Enum.GetValues(typeof(Planet.EnvironmentType)))
                        {
                            if (env.ToString().ToLowerInvariant() == pair[1].ToLowerInvariant())
                            {
                                n.terraformGlobal = env;
                            }
                        }
                    }
                    else if (pair[0].ToLowerInvariant() == "TerraformType".ToLowerInvariant())
                    {
                        foreach (Planet.EnvironmentType env in (Planet.EnvironmentType[])Enum.GetValues(typeof(Planet.EnvironmentType)))
                        {
                            if (env.ToString().ToLowerInvariant() == pair[1].ToLowerInvariant())
                            {
                                n.terraformFrom.Add(env);
                            }
                        }
                    }
                    else if (pair[0].ToLowerInvariant() == "SynergiesType".ToLowerInvariant())
                    {
                        foreach (WeaponSynergiesType typeM in (WeaponSynergiesType[])Enum.GetValues(typeof(WeaponSynergiesType)))
                        {
                            if (typeM.ToString().ToLowerInvariant() == pair[1].ToLowerInvariant())
                            {
                                n.synergiesType = typeM;
                            }
                        }
                    }
                    else if (pair[0].ToLowerInvariant() == "range".ToLowerInvariant())
                    {
                        // Numeric keys use invariant culture and ignore parse failures, which
                        // leaves the field at its default, usually 0.
                        int.TryParse(pair[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out n.range);
                    }
                    else if (pair[0].ToLowerInvariant() == "minimum range".ToLowerInvariant())
                    {
                        int.TryParse(pair[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out n.minimumRange);
                    }
                    else if (pair[0].ToLowerInvariant() == "terraformamount".ToLowerInvariant())
                    {
                        int.TryParse(pair[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out n.terraformAmount);
                    }
                    else if (pair[0].ToLowerInvariant() == "pausefactories".ToLowerInvariant())
                    {
                        int.TryParse(pair[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out n.pauseFactories);
                    }
                    else if (pair[0].ToLowerInvariant() == "emp".ToLowerInvariant())
                    {
                        int.TryParse(pair[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out n.EMP);
                    }
                    else if (pair[0].ToLowerInvariant() == "disassembler".ToLowerInvariant())
                    {
                        n.disassembler = true;
                    }
                    else if (pair[0].ToLowerInvariant() == "Not Bomb".ToLowerInvariant())
                    {
                        n.canBeUsedAsBomb = false;
                    }
                    else if (pair[0].ToLowerInvariant() == "Requires Shield Down".ToLowerInvariant())
                    {
                        n.requiresShieldDown = true;
                    }
                    else if (pair[0].ToLowerInvariant() == "Requires Immobilised".ToLowerInvariant())
                    {
                        n.requiresImmobilised = true;
                    }
                    else if (pair[0].ToLowerInvariant() == "Warhead".ToLowerInvariant())
                    {
                        n.warheadName = pair[1];
                    }
                    else if (pair[0].ToLowerInvariant() == "pausefactoryreason".ToLowerInvariant())
                    {
                        n.pauseFactoryReason = pair[1];
                    }
                    else if (pair[0].ToLowerInvariant() == "empreason".ToLowerInvariant())
                    {
                        n.empReason = pair[1];
                    }
                    else if (pair[0].ToLowerInvariant() == "Damage".ToLowerInvariant())
                    {
                        // SetDamage reads the type set so far, so its dissipation follows whatever
                        // "Type" came earlier in the block.
                        int damage = 0;
                        int.TryParse(pair[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out damage);
                        n.SetDamage(damage);
                    }
                    else if (pair[0].ToLowerInvariant() == "Name".ToLowerInvariant())
                    {
                        n.name = pair[1];
                    }
                    else if (pair[0].ToLowerInvariant() == "audioFile".ToLowerInvariant())
                    {
                        n.audioFile = pair[1];
                    }
                    else if (pair[0].ToLowerInvariant() == "weaponTexture".ToLowerInvariant())
                    {
                        n.weaponTexture = pair[1];
                    }
                    else if (pair[0].ToLowerInvariant() == "Description".ToLowerInvariant())
                    {
                        n.description = pair[1];
                    }
                    else if (pair[0].ToLowerInvariant() == "bulletpattern".ToLowerInvariant())
                    {
                        n.SetBulletPattern(pair[1]);
                    }
                    else if (pair[0].ToLowerInvariant() == "bullet pattern".ToLowerInvariant())
                    {
                        n.SetBulletPattern(pair[1]);
                    }
                    else if (pair[0].ToLowerInvariant() == "Speed".ToLowerInvariant())
                    {
                        int.TryParse(pair[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out n.speed);
                    }
                    else if (pair[0].ToLowerInvariant() == "Hits Self".ToLowerInvariant())
                    {
                        n.hitsOwnHex = true;
                    }
                    else if (pair[0].ToLowerInvariant() == "Ammo".ToLowerInvariant())
                    {
                        int ammo = 0;
                        int.TryParse(pair[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out ammo);
                        // SetAmmoCapacity resets regeneration to 0, so an "Ammo Regeneration" key
                        // must come after "Ammo". A later "Type=Bomb" would zero ammo again.
                        n.SetAmmoCapacity(ammo);
                    }
                    else if (pair[0].ToLowerInvariant() == "power usage")
                    {
                        int.TryParse(pair[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out n.powerUsage);
                    }
                    else if (pair[0].ToLowerInvariant() == "metal cost")
                    {
                        int.TryParse(pair[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out n.metalCost);
                    }
                    else if (pair[0].ToLowerInvariant() == "money cost")
                    {
                        int.TryParse(pair[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out n.moneyCost);
                    }                
                    else if (pair[0].ToLowerInvariant() == "self-destruct".ToLowerInvariant())
                    {
                        n.selfDestruct = true;
                    }
                    else if (pair[0].ToLowerInvariant() == "selfdestruct".ToLowerInvariant())
                    {
                        n.selfDestruct = true;
                    }
                    else if (pair[0].ToLowerInvariant() == "self destruct".ToLowerInvariant())
                    {
                        n.selfDestruct = true;
                    }
                    else if (pair[0].ToLowerInvariant() == "retreat".ToLowerInvariant())
                    {
                        n.retreatShip = true;
                    }
                    else if (pair[0].ToLowerInvariant() == "no audio".ToLowerInvariant())
                    {
                        n.noAudio = true;
                    }
                    else if (pair[0].ToLowerInvariant() == "no graphics".ToLowerInvariant())
                    {
                        n.noGraphics = true;
                    }
                    else if (pair[0].ToLowerInvariant() == "auto fire on activate".ToLowerInvariant())
                    {
                        n.autoFireOnActivate = true;
                    }
                    else if (pair[0].ToLowerInvariant() == "Firing Timer".ToLowerInvariant())
                    {
                        float.TryParse(pair[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out n.firingTimerOverride);
                    }
                    else if (pair[0].ToLowerInvariant() == "Single Use".ToLowerInvariant())
                    {
                        n.useOnce = true;
                    }
                    else if (pair[0].ToLowerInvariant() == "Special Effect".ToLowerInvariant())
                    {
                        WeaponSpecialEffect effect = WeaponSpecialEffect.None;
                        float chance = 0;
                        int strength = 0;
                        // Value format is name, chance, strength. For example, "Slow,50%,2" gives
                        // effect Slow, chance 0.5 and strength 2. All three parts are needed, and
                        // an unknown name becomes None.
                        pair[1] = pair[1].Replace("%", "");
                        string[] split = pair[1].Split(',');
                        foreach (WeaponSpecialEffect typeM in (WeaponSpecialEffect[])Enum.GetValues(typeof(WeaponSpecialEffect)))
                        {
                            if (typeM.ToString().ToLowerInvariant() == split[0].ToLowerInvariant())
                            {
                                effect = typeM;
                            }
                        }
                        float.TryParse(split[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out chance);
                        int.TryParse(split[2], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out strength);
                        n.effect.Add(effect);
                        n.effectChance.Add(chance / 100f);
                        n.effectStrength.Add(strength);
                    }
                    else if (pair[0].ToLowerInvariant() == "class")
                    {
                        if (pair[1].ToLowerInvariant() == "all")
                        {
                            classLimit.Add(Ship.ShipClass.Battleship);
                            classLimit.Add(Ship.ShipClass.Cruiser);
                            classLimit.Add(Ship.ShipClass.DoomStar);
                            classLimit.Add(Ship.ShipClass.Frigate);
                            classLimit.Add(Ship.ShipClass.Structure);
                            classLimit.Add(Ship.ShipClass.Titan);
                            classLimit.Add(Ship.ShipClass.Fighter);
                        }
                        else if (pair[1].ToLowerInvariant() == "ships")
                        {
                            classLimit.Add(Ship.ShipClass.Battleship);
                            classLimit.Add(Ship.ShipClass.Cruiser);
                            classLimit.Add(Ship.ShipClass.DoomStar);
                            classLimit.Add(Ship.ShipClass.Frigate);
                            classLimit.Add(Ship.ShipClass.Titan);
                            classLimit.Add(Ship.ShipClass.Fighter);
                        }
                        else
                        {
                            foreach (Ship.ShipClass type in (Ship.ShipClass[])Enum.GetValues(typeof(Ship.ShipClass)))
                            {
                                if (type.ToString().ToLowerInvariant() == pair[1].ToLowerInvariant())
                                {
                                    classLimit.Add(type);
                                }
                            }
                        }
                    }
                    else if (pair[0].ToLowerInvariant() == "Shield Cost".ToLowerInvariant())
                    {
                        int.TryParse(pair[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out n.shieldCostPerShot);
                    }
                    else if (pair[0].ToLowerInvariant() == "Crit Chance".ToLowerInvariant())
                    {
                        int.TryParse(pair[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out n.critChance);
                    }
                    else if (pair[0].ToLowerInvariant() == "Popkill".ToLowerInvariant())
                    {
                        int.TryParse(pair[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out n.popKill);
                    }
                    else if (pair[0].ToLowerInvariant() == "GroundCombatPenalty".ToLowerInvariant())
                    {
                        int.TryParse(pair[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out n.groundCombatPenalty);
                    }
                    else if (pair[0].ToLowerInvariant() == "MoralePenalty".ToLowerInvariant())
                    {
                        int.TryParse(pair[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out n.moralePenalty);
                    }
                    else if (pair[0].ToLowerInvariant() == "TroopKill".ToLowerInvariant())
                    {
                        int.TryParse(pair[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out n.troopKill);
                    }
                    else if (pair[0].ToLowerInvariant() == "Cooldown".ToLowerInvariant())
                    {
                        int.TryParse(pair[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out n.cooldown);
                    }
                    else if (pair[0].ToLowerInvariant() == "Ammo Regeneration".ToLowerInvariant())
                    {
                        int.TryParse(pair[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out n.ammoRegeneration);
                    }
                    else if (pair[0].ToLowerInvariant() == "Ammo Regeneration Turns".ToLowerInvariant())
                    {
                        int.TryParse(pair[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out n.ammoRegenerationTurns);
                    }
                    else if (pair[0].ToLowerInvariant() == "No Reactive Strike".ToLowerInvariant())
                    {
                        n.reactiveStrike = false;
                    }
                    else if (pair[0].ToLowerInvariant() == "Reactive Damage".ToLowerInvariant())
                    {
                        // Setting reactive damage also turns reactive strike on, but the type
                        // checks after the loop can still turn it off.
                        float.TryParse(pair[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out n.reactiveStrikeDamage);
                        n.reactiveStrike = true;
                    }
                    else if (pair[0].ToLowerInvariant() == "Range Dissipation".ToLowerInvariant())
                    {
                        // Held until every key is read, then applied against the final damage, so
                        // its place in the block does not matter.
                        float.TryParse(pair[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out attenuation);
                    }
                    else if (pair[0].ToLowerInvariant() == "Can Only Attack Missiles".ToLowerInvariant())
                    {
                        n.CanOnlyFireAtMissiles = true;
                    }
                    else if (pair[0].ToLowerInvariant() == "Can Only Attack Missiles And Fighters".ToLowerInvariant())
                    {
                        n.CanOnlyFireAtMissilesAndFighters = true;
                    }
                    else if (pair[0].ToLowerInvariant() == "Marines".ToLowerInvariant())
                    {
                        int.TryParse(pair[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out n.marines);
                    }
                    else if (pair[0].ToLowerInvariant() == "Teleports Marines".ToLowerInvariant())
                    {
                        int.TryParse(pair[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out n.teleportMarines);
                    }
                    else if (pair[0].ToLowerInvariant() == "AHARMK162".ToLowerInvariant())
                    {
                        // Sets ignoreRange, the same as "Infinite Range".
                        n.ignoreRange = true;
                    }
                    else if (pair[0].ToLowerInvariant() == "Infinite Range".ToLowerInvariant())
                    {
                        n.ignoreRange = true;
                    }
                    else if (pair[0].ToLowerInvariant() == "Cant Reflect".ToLowerInvariant())
                    {
                        n.cantReflect = true;
                    }
                    else if (pair[0].ToLowerInvariant() == "Multi-Shot".ToLowerInvariant())
                    {
                        n.CanFireMultipleTimesInOneRound = true;
                    }
                    else if (pair[0].ToLowerInvariant() == "Armour-Piercing".ToLowerInvariant())
                    {
                        n.armourPiercing = true;
                    }
                    else if (pair[0].ToLowerInvariant() == "Deployable".ToLowerInvariant())
                    {
                        foreach (WeaponSpawn spawn in (WeaponSpawn[])Enum.GetValues(typeof(WeaponSpawn)))
                        {
                            if (spawn.ToString().ToLowerInvariant() == pair[1].ToLowerInvariant())
                            {
                                // The Deployable takes the value text as written in the file, with
                                // a count of 1 and the matched spawn kind.
                                n.deployable = new Deployable(pair[1], 1, spawn);
                            }
                        }
                    }
                }
                // Without a "class" key the weapon fits every listed class except Fighter.
                if (classLimit.Count == 0)
                {
                    classLimit.Add(Ship.ShipClass.Battleship);
                    classLimit.Add(Ship.ShipClass.Cruiser);
                    classLimit.Add(Ship.ShipClass.DoomStar);
                    classLimit.Add(Ship.ShipClass.Frigate);
                    classLimit.Add(Ship.ShipClass.Structure);
                    classLimit.Add(Ship.ShipClass.Titan);
                }
                n.classLimit = classLimit;

                // Only Beam and Projectile keep reactive strike. Every other type loses it here,
                // whatever the block said.
                if (n.type == WeaponType.AreaBeam)
                {
                    n.reactiveStrike = false;
                }
                if (n.type == WeaponType.AreaEffect)
                {
                    n.reactiveStrike = false;
                }
                if (n.type == WeaponType.Bomb)
                {
                    n.reactiveStrike = false;
                }
                if (n.type == WeaponType.Drone)
                {
                    n.reactiveStrike = false;
                }
                if (n.type == WeaponType.DroneHeavy)
                {
                    n.reactiveStrike = false;
                }
                if (n.type == WeaponType.DumbMissile)
                {
                    n.reactiveStrike = false;
                }
                if (n.type == WeaponType.DumbTrackerMissile)
                {
                    n.reactiveStrike = false;
                }
                if (n.type == WeaponType.SingleSquareEffect)
                {
                    n.reactiveStrike = false;
                }
                if (n.type == WeaponType.SmartMissile)
                {
                    n.reactiveStrike = false;
                }
                if (n.type == WeaponType.SmartTrackerMissile)
                {
                    n.reactiveStrike = false;
                }
                if (n.synergiesType == WeaponSynergiesType.StellarConverter)
                {
                    n.canBeUsedAsBomb = true;
                }
                // A reactive weapon with no separate reactive damage uses its normal damage.
                if (n.reactiveStrike && n.reactiveStrikeDamage == 0)
                {
                    n.reactiveStrikeDamage = n.damage;
                }
                if (attenuation > 0)
                {
                    n.dissipation = ((float)n.damage) * attenuation;
                }
                // Keyed by the Name value, not the header, so a later block with the same name
                // replaces the earlier one. A block without a Name key leaves the key null, which
                // Dictionary rejects.
                if (!pool.ContainsKey(n.name))
                {
                    pool.Add(n.name, n);
                }
                else
                {
                    pool[n.name] = n;
                }
            }
        }

        /// <summary>
        /// Returns the hexes this weapon covers from the attacker's position, rebuilding only when
        /// needed. Structures and immobile non-mine ships keep their first list; anything else
        /// rebuilds when its centre or facing changes. It needs FleetCombat.instance for grid size
        /// and writes the result into the squares cache.
        /// </summary>
        private List<int> Squares(Ship attacker)
        {
            if (squares != null && squares.Count > 0 && (attacker.shipClass == Ship.ShipClass.Structure || (attacker.speed == 0 && !attacker.mine)))
            {
                return squares;
            }

            if (squares != null && squares.Count > 0 && (lastFacing == attacker.facing && lastSq == attacker.centreSquare))
            {
                return squares;
            }
            lastSq = attacker.centreSquare;
            lastFacing = attacker.facing;
            int bonusRange = 0;
            // Beam and AreaBeam add the captain's beam range stat, and projectiles the projectile
            // range stat, before the hexes are listed.
            if (type == WeaponType.Beam && attacker.captain != null)
            {
                bonusRange += (int)attacker.captain.FetchStat(ShipCaptain.ShipCaptainStatType.beamRange, attacker.captainBonus);
            }
            if (type == WeaponType.AreaBeam && attacker.captain != null)
            {
                bonusRange += (int)attacker.captain.FetchStat(ShipCaptain.ShipCaptainStatType.beamRange, attacker.captainBonus);
            }
            if (type == WeaponType.Projectile && attacker.captain != null)
            {
                bonusRange += (int)attacker.captain.FetchStat(ShipCaptain.ShipCaptainStatType.projectileRange, attacker.captainBonus);
            }
            List<int> list = Shared.RecursiveHexList(attacker.centreSquare, FleetCombat.instance.numGridsx, FleetCombat.instance.numGridsy, 
                range + bonusRange, arc, (attacker.facing + facing) %6); 
            // Builds the same arc out to minimumRange and removes those hexes, leaving a ring. For
            // example, range 5 and minimum range 2 keep the hexes the arc lists from beyond 2 out
            // to 5.
            if (minimumRange > 0)
            {
                List<int> allSquaresILose = Shared.RecursiveHexList(attacker.centreSquare, FleetCombat.instance.numGridsx, FleetCombat.instance.numGridsy,
                minimumRange, arc, (attacker.facing + facing) % 6);
                for (int n = 0; n < allSquaresILose.Count; n++)
                {
                    list.Remove(allSquaresILose[n]);
                }
            }
            // The own-centre hex is handled last so hitsOwnHex decides it whatever the arc lists
            // produced.
            if (hitsOwnHex)
            {
                if (!list.Contains(attacker.centreSquare))
                {
                    list.Add(attacker.centreSquare);
                }
            }
            else
            {
                list.Remove(attacker.centreSquare);
            }
            Shared.SortAndRemoveDuplicates(list);
            squares = list;
            return list;
        }

        /// <summary>
        /// Ships can cover several hexes, so the defender is in range when any of its squares is in
        /// the covered list. Weapons that ignore range skip the check.
        /// </summary>
        internal bool InRange(Ship attacker, Ship defender)
        {
            if (ignoreRange)
            {
                return true;
            }
            List<int> squares = Squares(attacker);
            for (int n = 0; n < defender.squares.Count; n++)
            {
                if (squares.Contains(defender.squares[n]))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Looks up a weapon by pool name. The "best ..." names instead take the race's best weapon
        /// of that kind for the ship class from techlookup, falling back to a named prototype in
        /// the pool. techlookup is locked while it is read. With no race, the name goes straight to
        /// the pool, and an unknown name throws KeyNotFoundException.
        /// </summary>
        internal static Weapon Fetch(string weaponName, Race race, Ship.ShipClass shipClass)
        {
            if (race != null && race.techlookup != null)
            {
                lock (race.techlookup)
                {
                    if (weaponName.ToLowerInvariant() == "best beam")
                    {
                        if (race.techlookup.Keys.Contains(shipClass))
                        {
                            if (race.techlookup[shipClass].beam != null)
                            {
                                return race.techlookup[shipClass].beam;
                            }
                            else
                            {
                                weaponName = "Prototype Laser Beam";
                            }
                        }
                        else
                        {
                            weaponName = "Prototype Laser Beam";
                        }
                    }
                    else if (weaponName.ToLowerInvariant() == "best projectile")
                    {
                        if (race.techlookup.Keys.Contains(shipClass))
                        {
                            if (race.techlookup[shipClass].projectile != null)
                            {
                                return race.techlookup[shipClass].projectile;
                            }
                            else
                            {
                                weaponName = "Prototype Mass Driver";
                            }
                        }
                        else
                        {
                            weaponName = "Prototype Mass Driver";
                        }
                    }
                    else if (weaponName.ToLowerInvariant() == "best missile")
                    {
                        if (race.techlookup.Keys.Contains(shipClass))
                        {
                            if (race.techlookup[shipClass].missile != null)
                            {
                                return race.techlookup[shipClass].missile;
                            }
                            else
                            {
                                weaponName = "Prototype Nuclear Missile";
                            }
                        }
                        else
                        {
                            weaponName = "Prototype Nuclear Missile";
                        }
                    }
                    else if (weaponName.ToLowerInvariant() == "best weapon")
                    {
                        // Beams count at full damage, but a projectile or missile warhead must
                        // beat the current best at half its damage. The winner then records its
                        // full damage. For example, a beam at 10 and a projectile at 24 give 12 >
                        // 10, so the projectile wins with value 24. A missile warhead at 40 gives
                        // 20, which does not beat 24.
                        if (race.techlookup.Keys.Contains(shipClass))
                        {
                            float bestWeaponVal = 0;
                            Weapon bestWeapon = null;
                            if (race.techlookup[shipClass].beam != null && race.techlookup[shipClass].beam.damage > bestWeaponVal)
                            {
                                bestWeapon = race.techlookup[shipClass].beam;
                                bestWeaponVal = bestWeapon.damage;
                            }
                            if (race.techlookup[shipClass].projectile != null && race.techlookup[shipClass].projectile.damage / 2f > bestWeaponVal)
                            {
                                bestWeapon = race.techlookup[shipClass].projectile;
                                bestWeaponVal = bestWeapon.damage;
                            }
                            if (race.techlookup[shipClass].missile != null && race.techlookup[shipClass].missile.warhead(race.number).damage / 2f > bestWeaponVal)
                            {
                                bestWeapon = race.techlookup[shipClass].missile;
                                bestWeaponVal = bestWeapon.warhead(race.number).damage;
                            }
                            else 
                            {
                                weaponName = "Prototype Laser Beam";
                            }
                            // The prototype name set on the else branch is used only when no tech
                            // weapon was found at all.
                            if (bestWeapon != null)
                            {
                                return bestWeapon;
                            }
                        }
                        else
                        {
                            weaponName = "Prototype Laser Beam";
                        }
                    }
                    else if (weaponName.ToLowerInvariant() == "best missile warhead")
                    {
                        if (race.techlookup.Keys.Contains(shipClass))
                        {
                            if (race.techlookup[shipClass].missileWarhead != null)
                            {
                                return race.techlookup[shipClass].missileWarhead;
                            }
                            else
                            {
                                weaponName = "Prototype Nuclear Warhead";
                            }
                        }
                        else
                        {
                            weaponName = "Prototype Nuclear Warhead";
                        }
                    }
                    else if (weaponName.ToLowerInvariant() == "best bomb")
                    {
                        if (race.techlookup.Keys.Contains(shipClass))
                        {
                            if (race.techlookup[shipClass].bomb != null)
                            {
                                return race.techlookup[shipClass].bomb;
                            }
                            else
                            {
                                weaponName = "Prototype Nuclear Bomb";
                            }
                        }
                        else
                        {
                            weaponName = "Prototype Nuclear Bomb";
                        }
                    }
                }
            }
            return pool[weaponName];
        }

        /// <summary>
        /// Ready only when it is not out of tracked ammo, not disabled and not cooling down. An
        /// untracked weapon with ammo at -1 passes the first check.
        /// </summary>
        internal bool CanFire()
        {
            if (ammo == 0 && hasAmmo)
            {
                return false;
            }
            if (disabled)
            {
                return false;
            }
            if (cooldownLeft > 0)
            {
                return false;
            }
            return true;
        }
        #endregion
    }
}
