/*
 * Module holds one ship component: its cost, power use, armour and shield values, and its active
 * and passive effects, each with a matching strength. Initialise reads Content/modules.txt through
 * LoadIntoPoolFromFile into the static pool, keyed by module name, and Fetch looks entries up by
 * that name. During fleet combat, Activate applies the active effects to a ship, with the cooldown
 * and toggle state deciding whether it may fire. EndTurn counts the cooldown down. Activate reads
 * and changes the shared FleetCombat.instance state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework;

namespace Predestination {
  [Serializable]
  public class Module {
    //adding more enum names will break old save games

    public List<ActivateEffect> activeEffect;

    /// <summary>
    /// Matched by index with effectStrengthPassive. The constructor throws unless both lists have
    /// the same count.
    /// </summary>
    public List<PassiveEffect> passiveEffect;

    public int powerUsage = 0;

    public int metalCost = 0;

    public int moneyCost = 0;

    public ModuleType type;

    //what is the unique strength of the effect
    public List<float> effectStrengthPassive; //effect strength

    /// <summary>
    /// Matched by index with activeEffect: Activate reads effectStrengthActive[i] as the strength
    /// of activeEffect[i].
    /// </summary>
    public List<float> effectStrengthActive;

    /// <summary>
    /// Each activation sets cooldownLeft to this value. EndTurn then lowers cooldownLeft by one
    /// each turn, and Activate refuses to fire while it is above zero.
    /// </summary>
    public int cooldown;
    public int cooldownLeft;

    public string iconName;

    //used for tool tips etc
    public string name;
    public string description;

    //also string name is used for key
    public int armourHP;

    public int shieldHP;
    public int shieldBlock;

    public int armourPercentage; // % armour lost when attacked prior to HP lost

    public List<Ship.ShipClass> classLimit;

    public bool onePership;
    /// <summary>
    /// For a toggle module, Activate switches active on or off instead of firing once. While the
    /// module is on, EndTurn leaves the cooldown frozen.
    /// </summary>
    public bool toggle;
    public bool active;
    public bool disableOnFire;

    public bool hasAmmo;
    public int ammo;
    /// <summary>
    /// The loader sets this to the starting ammo value from the file.
    /// </summary>
    public int maxAmmo;

    public int shieldClass;

    //THIS MODULE HAS THE FOLLOWING STATS
    //EG. a shield generator these in here
    public enum ModuleType {
      Shield,
      Armour,
      Engine,
      Cloak,
      Special,
    }

    public enum ActivateEffect {
      ShieldPowerTransfer,
      WeaponRecharge,
      Cloak,
      SplitShip,
      Kamikazi,
      SpeedIncrease,
      RepairArmour,
      Boarding,
      None
    }

    public enum PassiveEffect {
      Reflection, //all damagage -25% chance to be reflected for damage
      ShieldRegen,
      Colonists,
      MarineBonus,
      CaptainSurvival,
      CaptainBonus,
      ArmourRegen,
      DodgeChance,
      SpeedIncrease,
      MetalPerTurn,
      MetalPerPlanet,
      MetalPerAsteroidField,
      MetalPerUninhabitedPlanet,
      Ambassador,
      DamperField,
      SurveyScanner,
      StructuralMount,
      MarineStorage,
      RPPerOrganicPlanetVisited,
      RPPerOrganicPlanetScanned,
      RPPerTurn,
      ProjectileAim,
      BeamFocus,
      None,
      Displacement, // chance to be untargetable when outside line of appearance
      BeamCrit,
      DeployOrbitalCannon,
      FleetDamage,
      ShipyardExtension,
      InvisibleOnMap,
      CommandPoint,
      RotationCost,
      RejectsShields,
      SubspaceTeleport,
      TemporalField,
      SpyPod,
      SpyBonus,
      MoraleHitOnDestruction,
      PopulationGrowth,
      FleetDodge,
      MoneyPerTurn,
      Manufacturing,
      EnergyPerTurnToPlanet,
      FoodPerTurnToPlanet,
      MaxPopulationToPlanet,
      TaxBonusToPlanet,
      SecurityBonusToPlanet,
      MoraleBonusToPlanet,
      UnifiedShields,
      RiftScanner,
      DetectCloakedPlanet,
    }

    /// <summary>
    /// Maps a module name to the module built from the file. If a name appears again, the later
    /// definition replaces the earlier one.
    /// </summary>
    [NonSerialized]
    public static Dictionary<string, Module> pool;

    private Module() {
    }

    /// <summary>
    /// The effect and strength lists are stored as passed, not copied. The counts must match
    /// pairwise, or an Exception naming the module is thrown. Example: two ActiveEffect lines where
    /// one name matches no enum value still add two strengths but only one effect, so the result is
    /// "was not found".
    /// </summary>
    public Module(ModuleType moduleType, List<ActivateEffect> moduleEffect, List<PassiveEffect> passiveEffect, List<float> effectStrengthActive, List<float> effectStrengthPassive, string moduleName, string moduleDescription,
        int cooldownTurns) {
      type = moduleType;
      activeEffect = moduleEffect;
      this.passiveEffect = passiveEffect;
      cooldown = cooldownTurns;
      name = moduleName;
      description = moduleDescription;
      this.effectStrengthPassive = effectStrengthPassive;
      this.effectStrengthActive = effectStrengthActive;

      // Neutral defaults. LoadIntoPoolFromFile overwrites these after construction.
      classLimit = new List<Ship.ShipClass> ();
      onePership = false;
      hasAmmo = false;
      ammo = 0;
      maxAmmo = 0;

      if (activeEffect.Count > this.effectStrengthActive.Count) {
        throw new Exception ("One or more " + moduleName + " module Active effects is missing a strength value");
      }
      if (activeEffect.Count < this.effectStrengthActive.Count) {
        throw new Exception ("One or more " + moduleName + " module Active effects was not found");
      }
      if (this.passiveEffect.Count > this.effectStrengthPassive.Count) {
        throw new Exception ("One or more " + moduleName + " module Passive effects is missing a strength value ");
      }
      if (this.passiveEffect.Count < this.effectStrengthPassive.Count) {
        throw new Exception ("One or more " + moduleName + " module Passive effects was not found");
      }
      // The icon comes from the type alone, and each ModuleType value has its own icon name.
      if (type == ModuleType.Armour) {
        iconName = "armour";
      }
      if (type == ModuleType.Cloak) {
        iconName = "cloak";
      }
      if (type == ModuleType.Engine) {
        iconName = "movement";
      }
      if (type == ModuleType.Shield) {
        iconName = "shield";
      }
      if (type == ModuleType.Special) {
        iconName = "special";
      }
    }

    /// <summary>
    /// Applies every active effect to shipTarget, but only once the cooldown and toggle checks
    /// below let it through. For a toggle module, the effect loop runs both when switching on and
    /// when switching off. For example, Cloak flips shipTarget.cloaked on each toggle, so switching
    /// the module off uncloaks the ship again.
    /// </summary>
    public void Activate(Ship shipTarget) {
      if (toggle) {
        // A toggle module that is off cannot be switched on while cooling down. Switching it off
        // is always allowed. Only switching it on starts the cooldown.
        if (cooldownLeft > 0 && !active) {
          return;
        }
        active = !active;

        if (active) {
          cooldownLeft = cooldown;
        }
      }
      else {
        // A one-shot module does nothing while cooling down. Otherwise it starts a new cooldown
        // before its effects run.
        if (cooldownLeft > 0) {
          return;
        }
        cooldownLeft = cooldown;
      }

      for (int i = 0; i < activeEffect.Count; i++) {
        if (activeEffect[i] == ActivateEffect.Cloak) {
          shipTarget.cloaked = !shipTarget.cloaked;
          if (shipTarget.cloaked) {
            shipTarget.discovered = false;
            // Picks the opposing race: the defending fleet's owner, unless this ship belongs to
            // the defender, in which case the attacking fleet's owner. If that race has phased
            // sensors, the ship stays discovered even while cloaked.
            int targetRace = FleetCombat.instance.defendingFleet.owner;
            if (shipTarget.owner == FleetCombat.instance.defendingFleet.owner) {
              targetRace = FleetCombat.instance.attackingFleet.owner;
            }
            if (Level.races[targetRace].enablePhasedSensors) {
              shipTarget.discovered = true;
            }
          }
        }

        if (activeEffect[i] == ActivateEffect.WeaponRecharge) {
          for (int w = 0; w < shipTarget.weapons.Count; w++) {
            // Only Beam and AreaBeam weapons get this early EndTurn call. Other weapon types are
            // left as they are.
            if (shipTarget.weapons[w].type == Weapon.WeaponType.AreaBeam || shipTarget.weapons[w].type == Weapon.WeaponType.Beam) {
              shipTarget.weapons[w].EndTurn (shipTarget); // END ish recharge
            }
          }
        }

        if (activeEffect[i] == ActivateEffect.SpeedIncrease) {
          // The bonus is the strength multiplied by the ship's speed, truncated to an int.
          // Example: strength 0.5 and speed 5 give 2.5, which adds 2 move points. The flag is then
          // cleared so the move costs are no longer treated as worked out.
          shipTarget.movePointsLeft += (int)(effectStrengthActive[i] * shipTarget.speed);
          FleetCombat.instance.workedOutMoveCosts = false;
        }

        //health
        if (activeEffect[i] == ActivateEffect.RepairArmour) {
          // Armour rises by the strength but is capped at maxArmour.
          shipTarget.armour += effectStrengthActive[i];
          if (shipTarget.armour > shipTarget.maxArmour) {
            shipTarget.armour = shipTarget.maxArmour;
          }
        }

        // Turns the ship into a dumb missile whose single weapon is a circle-arc area blast, with
        // the damage set to the strength. It then aims the ship at the nearest ship of another
        // owner and ends the current move.
        if (activeEffect[i] == ActivateEffect.Kamikazi) {
          Weapon onlyWeapon = new Weapon ();
          onlyWeapon.SetType (Weapon.WeaponType.AreaEffect);
          onlyWeapon.arc = Weapon.WeaponArc.Circle;
          onlyWeapon.name = "Engine Overloading...";
          onlyWeapon.SetDamage ((int)effectStrengthActive[i]);
          shipTarget.BecomeMissile (Ship.ShipAI.Dumb, onlyWeapon);
          shipTarget.weapons[0].hitsOwnHex = true;
          shipTarget.shipTarget = shipTarget;
          // Starts at float.MaxValue so the first enemy ship checked always becomes the target. If
          // there are no enemy ships, shipTarget stays aimed at itself.
          float shortestdistance = float.MaxValue;

          for (int i2 = 0; i2 < FleetCombat.instance.ships.Count; i2++) {
            Ship end = FleetCombat.instance.ships[i2];
            if (end.owner == shipTarget.owner) {
              continue;
            }
            // Distance is measured between the positions of the two ships' centre hexes.
            float distance = Vector3.Distance (FleetCombat.instance.centres[end.centreSquare].Position,
                FleetCombat.instance.centres[shipTarget.centreSquare].Position);
            if (distance < shortestdistance) {
              shipTarget.shipTarget = end;
              shortestdistance = distance;
            }
          }
          shipTarget.whoFiredMe = shipTarget;
          shipTarget.whichWeaponWasI = onlyWeapon;
          FleetCombat.instance.turn--;//stop once moving...not end of full turn
          FleetCombat.instance.EndTurn (true);
        }

        // Every shield holding at least 10 HP loses exactly 10. If at least one shield paid, all
        // of the ship's weapon cooldowns reset to zero. Example: shields at 15 and 4 end at 5 and
        // 4, and the weapons reset. Shields at 8 and 4 are unchanged, and no weapons reset.
        if (activeEffect[i] == ActivateEffect.ShieldPowerTransfer)
        {
          Ship defender = shipTarget;
          //remove 10 sp and reset weapon cooldown
          bool shieldremoved = true;
          foreach (Shield s in defender.shields) {
            if (s.currentHP >= 10) {
              shieldremoved = false;
              s.currentHP -= 10;
            }
          }

          if (!shieldremoved) {
            foreach (Weapon w in defender.weapons) {
              w.cooldownLeft = 0;
            }
          }
        }

        // Gathers the hexes one step around the ship, then drops the ship's own hex and every hex
        // already holding a ship.
        if (activeEffect[i] == ActivateEffect.SplitShip) {
          int start_grid = shipTarget.centreSquare;
          List<int> possibilities = Shared.RecursiveHexList (start_grid, FleetCombat.instance.numGridsx, FleetCombat.instance.numGridsy, 1,
              Weapon.WeaponArc.Extended, shipTarget.facing);
          possibilities.Remove (start_grid);
          foreach (Ship doNOTput in FleetCombat.instance.ships) {
            possibilities.Remove (doNOTput.centreSquare);
          }
          // Three free hexes are needed. Returning here leaves Activate entirely: the cooldown has
          // already started, and any effects listed after this one are skipped.
          if (possibilities.Count < 3) {
            return;
          }
          List<int> splits = new List<int> ();

          // Keeps drawing at random until it finds a hex not chosen yet, so the three picks are
          // distinct.
          int split = possibilities[Shared.random.Next (0, possibilities.Count)];
          for (int i2 = 0; i2 < 3; i2++) {
            while (splits.Contains (split)) {
              split = possibilities[Shared.random.Next (0, possibilities.Count)];
            }
            splits.Add (split);
          }

          // Two clones become one-turn holograms on the first two hexes. The original moves to the
          // third hex and is also marked as a hologram, so all three look alike.
          Ship s1 = shipTarget.Clone ();
          s1.Move (splits[0], s1.facing);
          s1.hologram = true;
          s1.dieInXTurns = 1;
          FleetCombat.instance.ships.Add (s1);

          Ship s2 = shipTarget.Clone ();
          s2.Move (splits[1], s2.facing);
          s2.hologram = true;
          s2.dieInXTurns = 1;
          FleetCombat.instance.ships.Add (s2);

          shipTarget.Move (splits[2], shipTarget.facing);
          shipTarget.hologram = true;

          FleetCombat.instance.workedOutMoveCosts = false;
        }
      }
    }

    /// <summary>
    /// A toggle module that is switched on keeps its cooldown frozen. In every other case the
    /// cooldown drops by one per turn, stopping at zero. Example: cooldown 3 sets cooldownLeft to 3
    /// on use, and after three EndTurn calls the module can be used again.
    /// </summary>
    public void EndTurn() {
      if (toggle && active) {
      }
      else if (cooldownLeft > 0) {
        cooldownLeft--;
      }
    }

    /// <summary>
    /// MemberwiseClone makes a shallow copy. Value fields such as cooldownLeft and ammo are
    /// independent, but the effect, strength and classLimit lists are the same objects as in the
    /// source.
    /// </summary>
    internal Module Clone() {
      return (Module)MemberwiseClone ();
    }

    /// <summary>
    /// Replaces the pool with an empty dictionary, then loads the file. This must run before Fetch.
    /// If the file is missing, the pool stays empty.
    /// </summary>
    internal static void Initialise() {
      pool = new Dictionary<string, Module> ();

      string str = "Content/modules.txt";
      LoadIntoPoolFromFile (str);
    }

    /// <summary>
    /// Spaces around '=' are removed, line breaks become '¬', tabs are removed, and '#' separates
    /// module blocks. In each block, the first line is the module name and the rest are key=value
    /// lines. Blocks with an empty first line, or one starting with "//", are skipped. Unknown keys
    /// are ignored.
    /// </summary>
    public static void LoadIntoPoolFromFile(string str) {
      if (!File.Exists (str)) {
        return;
      }
      string data = File.ReadAllText (str);
      data = data.Replace (" = ", "=");
      data = data.Replace ("= ", "=");
      data = data.Replace (" =", "=");
      data = data.Replace ("\r", "¬");
      data = data.Replace ("\n", "¬");
      data = data.Replace ("\t", "");

      // Each pass halves a run of '¬' separators, rounding up. A blank line written with CRLF
      // endings gives four, which three passes reduce to one: 4, then 2, then 1.
      data = data.Replace ("¬¬", "¬");
      data = data.Replace ("¬¬", "¬");
      data = data.Replace ("¬¬", "¬");

      string[] module = data.Split ('#');
      for (int i = 0; i < module.Length; i++) {
        string[] components = module[i].Split ('¬');
        if (components.Length > 0) {
          if (components[0].Length == 0) {
            continue;
          }
          if (components[0].StartsWith ("//")) {
            continue;
          }
          string moduleName = components[0];
          ModuleType moduleType = ModuleType.Special;
          List<ActivateEffect> activeEffect = new List<ActivateEffect> ();
          List<PassiveEffect> passiveEffect = new List<PassiveEffect> ();
          List<float> effectStrengthActive = new List<float> ();
          List<float> effectStrengthPassive = new List<float> ();
          List<Ship.ShipClass> classLimit = new List<Ship.ShipClass>();
          string longDescription = "";
          // TryParse sets its out value to 0 on failure, so a bad number becomes 0 and does not
          // carry over from the previous effect line.
          float strength = 0;
          float strengthP = 0;
          int cooldown = 0;
          int armourHP = 0;
          int shieldHP = 0;
          int shieldBlock = 0;
          int armourPercentage = 0;
          int shieldClassTemp = 0;
          bool onePerShip = false;
          bool disableOnFire = false;
          bool toggle = false;
          bool hasAmmo = false;
          int ammo = 0;
          int metalCost = 0;
          int moneyCost = 0;
          int powerUsage = 0;
          for (int ii = 1; ii < components.Length; ii++) {
            string[] test = components[ii].Split ('=');
            // Keys and enum names are compared case-insensitively. A Type value matching no
            // ModuleType leaves the default, Special.
            if (test[0].ToLowerInvariant () == "Type".ToLowerInvariant ()) {
              foreach (ModuleType mt in (ModuleType[])Enum.GetValues(typeof(ModuleType))) {
                if (mt.ToString ().ToLowerInvariant ()== test[1].ToLowerInvariant()) {
                  moduleType = mt;
                }
              }
            }
            else if (test[0].ToLowerInvariant () == "ActiveEffect".ToLowerInvariant ()) {
              string[] comma = test[1].Split (',');
              foreach (ActivateEffect mt in (ActivateEffect[])Enum.GetValues(typeof(ActivateEffect))) {
                if (mt.ToString ().ToLowerInvariant ()== comma[0].ToLowerInvariant()) {
                  activeEffect.Add (mt);
                }
              }
              // A strength is added even when the effect name matched nothing. The constructor
              // then reports the mismatch.
              float.TryParse (comma[1], NumberStyles.Any, CultureInfo.InvariantCulture, out strength);
              effectStrengthActive.Add (strength);
            }
            else if (test[0].ToLowerInvariant () == "PassiveEffect".ToLowerInvariant ()) {
              string[] comma = test[1].Split (',');
              foreach (PassiveEffect mt in (PassiveEffect[])Enum.GetValues(typeof(PassiveEffect))) {
                if (mt.ToString ().ToLowerInvariant ()== comma[0].ToLowerInvariant()) {
                  passiveEffect.Add (mt);
                }
              }
              float.TryParse (comma[1], NumberStyles.Any, CultureInfo.InvariantCulture, out strengthP);
              effectStrengthPassive.Add (strengthP);
            }
            else if (test[0].ToLowerInvariant () == "class") {
              if (test[1].ToLowerInvariant () == "all") {
                classLimit.Add (Ship.ShipClass.Battleship);
                classLimit.Add (Ship.ShipClass.Cruiser);
                classLimit.Add (Ship.ShipClass.DoomStar);
                classLimit.Add (Ship.ShipClass.Frigate);
                classLimit.Add (Ship.ShipClass.Titan);
                classLimit.Add (Ship.ShipClass.Fighter);
                classLimit.Add (Ship.ShipClass.Structure);
              }
              else if (test[1].ToLowerInvariant () == "ships") {
                classLimit.Add (Ship.ShipClass.Battleship);
                classLimit.Add (Ship.ShipClass.Cruiser);
                classLimit.Add (Ship.ShipClass.DoomStar);
                classLimit.Add (Ship.ShipClass.Frigate);
                classLimit.Add (Ship.ShipClass.Titan);
                classLimit.Add (Ship.ShipClass.Fighter);
              }
              else {
                foreach (Ship.ShipClass mt in (Ship.ShipClass[])Enum.GetValues(typeof(Ship.ShipClass))) {
                  if (mt.ToString ().ToLowerInvariant ()== test[1].ToLowerInvariant()) {
                    classLimit.Add (mt);
                  }
                }
              }
            }
            else if (test[0].ToLowerInvariant () == "cooldown".ToLowerInvariant ()) {
              int.TryParse (test[1], NumberStyles.Any, CultureInfo.InvariantCulture, out cooldown);
            }
            else if (test[0].ToLowerInvariant () == "Description".ToLowerInvariant ()) {
              // Only the text before any second '=' is kept, because the line was split on '='.
              longDescription = test[1];
            }
            else if (test[0].ToLowerInvariant () == "ArmourHP".ToLowerInvariant ()) {
              int.TryParse (test[1], NumberStyles.Any, CultureInfo.InvariantCulture, out armourHP);
            }
            else if (test[0].ToLowerInvariant () == "ArmourPercentage".ToLowerInvariant ()) {
              int.TryParse (test[1], NumberStyles.Any, CultureInfo.InvariantCulture, out armourPercentage);
            }
            else if (test[0].ToLowerInvariant () == "ShieldHP".ToLowerInvariant ()) {
              int.TryParse (test[1], NumberStyles.Any, CultureInfo.InvariantCulture, out shieldHP);
            }
            else if (test[0].ToLowerInvariant () == "Shieldclass".ToLowerInvariant ()) {
              int.TryParse (test[1], NumberStyles.Any, CultureInfo.InvariantCulture, out shieldClassTemp);
            }
            else if (test[0].ToLowerInvariant () == "ShieldBlock".ToLowerInvariant ()) {
              int.TryParse (test[1], NumberStyles.Any, CultureInfo.InvariantCulture, out shieldBlock);
            }
            else if (test[0].ToLowerInvariant () == "onePerShip".ToLowerInvariant ()) {
              // These flag keys need only to be present. Any value after them is ignored.
              onePerShip = true;
            }
            else if (test[0].ToLowerInvariant () == "Toggle Module".ToLowerInvariant ()) {
              toggle = true;
            }
            else if (test[0].ToLowerInvariant () == "Deactivate On Fire".ToLowerInvariant ()) {
              disableOnFire = true;
            }
            else if (test[0].ToLowerInvariant () == "ammo") {
              int.TryParse (test[1], NumberStyles.Any, CultureInfo.InvariantCulture, out ammo);
              hasAmmo = true;
            }
            else if (test[0].ToLowerInvariant () == "power usage") {
              int.TryParse (test[1], NumberStyles.Any, CultureInfo.InvariantCulture, out powerUsage);
            }
            else if (test[0].ToLowerInvariant () == "metal cost") {
              int.TryParse (test[1], NumberStyles.Any, CultureInfo.InvariantCulture, out metalCost);
            }
            else if (test[0].ToLowerInvariant () == "money cost") {
              int.TryParse (test[1], NumberStyles.Any, CultureInfo.InvariantCulture, out moneyCost);
            }
          }

          // With no class line at all, the module fits the six classes listed here, which does not
          // include Fighter.
          if (classLimit.Count == 0) {
            classLimit.Add (Ship.ShipClass.Battleship);
            classLimit.Add (Ship.ShipClass.Cruiser);
            classLimit.Add (Ship.ShipClass.DoomStar);
            classLimit.Add (Ship.ShipClass.Frigate);
            classLimit.Add (Ship.ShipClass.Structure);
            classLimit.Add (Ship.ShipClass.Titan);
          }

          // If an effect and strength count mismatch makes this throw, loading of the rest of the
          // file stops.
          Module m = new Module (moduleType, activeEffect, passiveEffect, effectStrengthActive, effectStrengthPassive, moduleName, longDescription,
              cooldown);
          m.shieldBlock = shieldBlock;
          m.shieldHP = shieldHP;
          m.armourHP = armourHP;
          m.classLimit = classLimit;
          m.onePership = onePerShip;
          m.disableOnFire = disableOnFire;
          m.toggle = toggle;
          m.ammo = ammo;
          m.maxAmmo = ammo;
          m.hasAmmo = hasAmmo;
          m.shieldClass = shieldClassTemp;
          m.armourPercentage = armourPercentage;
          m.powerUsage = powerUsage;
          m.metalCost = metalCost;
          m.moneyCost = moneyCost;

          // Replaces any module with the same name, including one loaded by an earlier call.
          if (!pool.ContainsKey (m.name)) {
            pool.Add (m.name, m);
          }
          else {
            pool[m.name] = m;
          }
        }
      }
    }

    /// <summary>
    /// Returns the pooled object itself, so changes to it change the pool entry. An unknown name
    /// throws KeyNotFoundException.
    /// </summary>
    internal static Module Fetch(string p) {
      return pool[p];
    }
  }
}
