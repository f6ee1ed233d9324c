/*
 * Builds ship loadouts automatically for computer-controlled races and for the Revenant fleet.
 * TechLookup scans a race's researched weapons and modules for one ship class. It keeps only the
 * hull parts the race can mount on that class, and records the strongest item in each category
 * together with the power its matching part draws. AddModulesToShip reads the owner's cached
 * TechLookup and turns the requested ShipType and the race's preferences into priority lists of
 * weapons and modules with power costs. It then fills the ship round-robin until the weapon and
 * module power budgets run out. CreateRevenantFleet refits the last race's designs through
 * CreateRevenantShip, scores them and buys ships greedily; PromoteWeapon maps a weapon name to the
 * next one in a fixed chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Predestination
{
    public static class ShipDesignCreator
    {
        /// <summary>
        /// Per-race, per-class summary of the best item in each weapon and module category. Every
        /// category that has one is held as a triplet: the chosen Weapon or Module, the stat it won
        /// on, and its power cost from FindPowerGrid (-1 when no mountable part carries it). The
        /// max fields start at zero and are only replaced on a strictly greater value, so an item
        /// whose stat is zero or negative is never chosen. Its slot then stays null.
        /// </summary>
        public class TechLookup
        {
            /// <summary>
            /// Beam only takes weapons whose reactive strike is on and deals the same damage as the
            /// normal shot; see the selection loop below.
            /// </summary>
            public Weapon beam; public float maxBeamDamage; public int beamPower;
            public Weapon projectile; public float maxProjectileDamage; public int projectilePower;
            public Weapon fighter; public float maxFighterDamage; public int fighterPower;
            public Weapon missile; public float maxMissileDamage; public int missilePower;
            /// <summary>
            /// Warhead of whichever missile won the missile category, taken from
            /// warhead(race.number) at the moment it was chosen.
            /// </summary>
            public Weapon missileWarhead;
            public Weapon areaEffect; public float maxAreaEffectDamage; public int areaEffectPower;
            public Weapon bomb; public float maxBombDamage; public int bombPower;
            public Weapon antiMissile; public float maxAntiMissileDamage; public int antiMissilePower;
            /// <summary>
            /// Assault shuttles are ranked by the marines their warhead carries rather than by
            /// damage.
            /// </summary>
            public Weapon assaultShuttles; public float maxAssaultShuttleMarines; public int assaultShuttlePower;
            public Module armourPlate; public float maxArmourPlate; public int armourPlatePower;
            public Module armourRepair; public float maxArmourRepair; public int armourRepairPower;
            public Module shieldGenerator; public float maxShieldGenerator; public int shieldGeneratorPower;
            public Module shieldRegen; public float maxShieldRegen; public int shieldRegenPower;
            public Module thruster; public float maxThrusterSpeed; public int thrusterPower;
            public Module afterburner; public float maxAfterburnerBoost; public int afterburnerPower;
            public Module orbitalScanner; public float maxorbitalScanner; public int orbitalScannerPower;
            /// <summary>
            /// Chosen from passive DodgeChance effects by strength.
            /// </summary>
            public Module dodgeChance; public float maxDodgeChance; public int dodgeChancePower;
            public Module miner; public float maxMiner; public int minerPower;
            public Module researchModule; public float maxResearch; public int researchModulePower;
            public Module spyCamera; public float maxSpyCamera; public int spyCameraPower;
            public Module spyPod; public float maxSpyPod; public int spyPodPower;
            public Module colony; public float maxColony; public int colonyPower;
            public Module securityStation; public float maxSecurityBonus; public int securityStationPower;
            public Module sensorArray; public float maxSensorArray; public int sensorArrayPower;
            public Module ambassador; public float maxAmbassador; public int ambassadorPower;
            public Module armourRegen; public float maxArmourRegen; public int armourRegenPower;
            public Module damperField; public float maxDamperField; public int damperFieldPower;
            public Module reflectionField; public float maxReflectionField; public int reflectionFieldPower;
            public Module displacementDevice; public float maxDisplacementDevice; public int displacementDevicePower;
            public Module cloakingDevice; public float maxCloakingDevice; public int cloakingDevicePower;
            public Module kamikazi; public float maxKamikazi; public int kamikaziPower;
            public Module shieldPowerTransfer; public float maxShieldPowerTransfer; public int shieldPowerTransferPower;
            public Module splitShip; public float maxSplitShip; public int splitShipPower;
            public Module transporters;
            /// <summary>
            /// Unlike the other categories, troopPod is not ranked: the last module with a
            /// MarineStorage passive effect wins, and troopPodMax is left at its default.
            /// </summary>
            public Module troopPod; public float troopPodMax; public int troopPodPower;
            /// <summary>
            /// Set only when the race's global entry enables missile armour, by fetching a fixed
            /// module name. No power cost is recorded, and callers add it with cost 0.
            /// </summary>
            public Module missileArmour;

            /// <summary>
            /// Hull parts from the race model that the race can actually use on this class.
            /// FindPowerGrid searches only this list, so it must be filled before any power lookup.
            /// It stays null when the constructor returns early.
            /// </summary>
            public List<ModularShipPart> shipParts;
            

            /// <summary>
            /// Fills every category in three passes. First it filters the race's hull parts into
            /// shipParts. Then it gathers all researched weapons and modules, dropping ones too
            /// power-hungry for large hulls when requested. Last it keeps the best per category.
            /// bypassClassLimits ignores each item's class restriction list, and
            /// onlyUseHalfPowerGridForWeaponsOrModules caps Frigate to Titan items at half that
            /// class's base power.
            /// </summary>
            public TechLookup(Race race, Ship.ShipClass shipClass, bool onlyUseHalfPowerGridForWeaponsOrModules, bool bypassClassLimits)
            {
                // powerRating becomes the index of shipClass in race.unlockedShips; the last match
                // wins if the class appears twice. The same index reads
                // race.unlockedShipsBasePower, so the two lists must stay aligned.
                int powerRating = -1;

                for (int q = 0; q < race.unlockedShips.Count; q++)
                {
                    if (race.unlockedShips[q] == shipClass)
                    {
                        powerRating = q;
                    }
                }


                // A class the race has not unlocked leaves the lookup empty: shipParts stays null,
                // every category stays null and every power stays zero.
                if (powerRating == -1)
                {
                    return;
                }

                // Parts come from the shared model for the race's name, not from the race object
                // itself.
                List<ModularShipPart> parts = Race.raceModels[race.name].shipParts;

                shipParts = new List<ModularShipPart>();

                // Each part is judged on the weapon or module it carries. A part with a weapon or
                // module is usable only if some researched technology lists that item's name,
                // compared case-insensitively.
                for (int v = 0; v < parts.Count; v++)
                {
                    bool portAvailable = false;

                    if (parts[v].weapon != null)
                    {
                        for (int x = 0; x < race.technology.Count; x++)
                        {
                            for (int y = 0; y < race.technology[x].weapons.Count; y++)
                            {
                                // The flag is set true on every matching technology entry and then
                                // possibly cleared. When the same weapon appears in several
                                // technologies, the verdict of the last match is the one kept.
                                if (race.technology[x].weapons[y].ToLowerInvariant() == parts[v].weapon.ToLowerInvariant())
                                {
                                    portAvailable = true;
                                    Weapon w = Weapon.Fetch(race.technology[x].weapons[y], race, shipClass);
                                    // An empty classLimit means the weapon fits every class;
                                    // otherwise the class must be listed unless limits are
                                    // bypassed.
                                    if (w.classLimit.Count > 0 && !w.classLimit.Contains(shipClass) && !bypassClassLimits)
                                    {
                                        portAvailable = false;
                                    }
                                    // Half-grid rule, example: with a base power of 41 for this
                                    // class, the cap is 41 / 2 = 20 by integer division, so a part
                                    // drawing 21 is dropped and one drawing 20 stays. Smaller
                                    // classes are never capped.
                                    if (onlyUseHalfPowerGridForWeaponsOrModules)
                                    {
                                        if (shipClass == Ship.ShipClass.Frigate || shipClass == Ship.ShipClass.Cruiser || shipClass == Ship.ShipClass.Battleship ||
                                            shipClass == Ship.ShipClass.DoomStar || shipClass == Ship.ShipClass.Titan)
                                        {
                                            if (parts[v].PowerUsage(race) > race.unlockedShipsBasePower[powerRating] / 2)
                                            {
                                                portAvailable = false;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (parts[v].module != null)
                    {
                        for (int x = 0; x < race.technology.Count; x++)
                        {
                            for (int y = 0; y < race.technology[x].modules.Count; y++)
                            {
                                // Same name match, class-limit check and half-grid cap as the
                                // weapon branch, applied to the module the part carries.
                                if (race.technology[x].modules[y].ToLowerInvariant() == parts[v].module.ToLowerInvariant())
                                {
                                    portAvailable = true;
                                    Module m = Module.Fetch(race.technology[x].modules[y]);
                                    if (m.classLimit.Count > 0 && !m.classLimit.Contains(shipClass) && !bypassClassLimits)
                                    {
                                        portAvailable = false;
                                    }
                                    if (onlyUseHalfPowerGridForWeaponsOrModules)
                                    {
                                        if (shipClass == Ship.ShipClass.Frigate || shipClass == Ship.ShipClass.Cruiser || shipClass == Ship.ShipClass.Battleship ||
                                            shipClass == Ship.ShipClass.DoomStar || shipClass == Ship.ShipClass.Titan)
                                        {
                                            if (parts[v].PowerUsage(race) > race.unlockedShipsBasePower[powerRating] / 2)
                                            {
                                                portAvailable = false;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Parts that carry neither a weapon nor a module are always available.
                        portAvailable = true;
                    }

                    if (portAvailable)
                    {
                        // A part flagged unusable is left out even when the race has its
                        // technology.
                        if (!parts[v].unusable)
                        {
                            shipParts.Add(parts[v]);
                        }
                    }
                }

                // Collects every researched weapon and module in technology order, which decides
                // ties later because ranking uses strictly greater comparisons. weieghts is filled
                // in step with both lists.
                List<Module> mods = new List<Module>();
                List<Weapon> weps = new List<Weapon>();
                List<int> weieghts = new List<int>();

                for (int x = 0; x < race.technology.Count; x++)
                {
                    for (int m = 0; m < race.technology[x].weapons.Count; m++)
                    {
                        Weapon fetchWeapon = Weapon.Fetch(race.technology[x].weapons[m], race, shipClass);
                        if (onlyUseHalfPowerGridForWeaponsOrModules)
                        {
                            if (shipClass == Ship.ShipClass.Frigate || shipClass == Ship.ShipClass.Cruiser || shipClass == Ship.ShipClass.Battleship ||
                                shipClass == Ship.ShipClass.DoomStar || shipClass == Ship.ShipClass.Titan)
                            {
                                // Here the cap uses the power of the matching part in shipParts.
                                // An item with no such part (-1) is skipped as well, but only when
                                // the half-grid rule applies; otherwise it stays and may later be
                                // recorded with power -1.
                                int power = FindPowerGrid(fetchWeapon, race);
                                if (power == -1 || power > race.unlockedShipsBasePower[powerRating] / 2)
                                {
                                    continue;
                                }
                            }
                        }

                        weps.Add(fetchWeapon);
                        weieghts.Add(race.technology[x].researchPointCost);
                    }

                    for (int m = 0; m < race.technology[x].modules.Count; m++)
                    {
                        Module fetchModule = Module.Fetch(race.technology[x].modules[m]);
                        if (onlyUseHalfPowerGridForWeaponsOrModules)
                        {
                            if (shipClass == Ship.ShipClass.Frigate || shipClass == Ship.ShipClass.Cruiser || shipClass == Ship.ShipClass.Battleship ||
                                shipClass == Ship.ShipClass.DoomStar || shipClass == Ship.ShipClass.Titan)
                            {
                                int power = FindPowerGrid(fetchModule, race);
                                if (power == -1 || power > race.unlockedShipsBasePower[powerRating] / 2)
                                {
                                    continue;
                                }
                            }
                        }
                        mods.Add(fetchModule);
                        weieghts.Add(race.technology[x].researchPointCost);
                    }
                }
                // Reads the race's entry in Level.races by its number rather than the race passed
                // in.
                if (Level.races[race.number].enableMissileArmour)
                {
                    missileArmour = Module.Fetch("Bytanium Missile Armour");
                }
                
                
                // One weapon can win several categories: anti-missile selection does not look at
                // type, so an anti-missile weapon of another type may also be ranked as a bomb or
                // area effect. Beam and projectile explicitly exclude anti-missile-only weapons.
                for (int m = 0; m < weps.Count; m++)
                {
                    if (weps[m].type == Weapon.WeaponType.Beam && !weps[m].CanOnlyFireAtMissiles && !weps[m].CanOnlyFireAtMissilesAndFighters &&
                        weps[m].reactiveStrike && weps[m].reactiveStrikeDamage == weps[m].damage)
                    {
                        if (weps[m].damage > maxBeamDamage)
                        {
                            maxBeamDamage = weps[m].damage;
                            beam = weps[m];
                            beamPower = FindPowerGrid(weps[m], race);
                        }
                    }
                    if (weps[m].type == Weapon.WeaponType.Projectile)
                    {
                        if (weps[m].damage > maxProjectileDamage && !weps[m].CanOnlyFireAtMissiles && !weps[m].CanOnlyFireAtMissilesAndFighters)
                        {
                            maxProjectileDamage = weps[m].damage;
                            projectile = weps[m];
                            projectilePower = FindPowerGrid(weps[m], race);
                        }
                    }
                    // The first plain drone is kept, but any heavy drone overwrites it. Once a
                    // heavy is set, fighter is no longer null, so later plain drones cannot
                    // displace it, and the last heavy drone listed wins.
                    if (weps[m].type == Weapon.WeaponType.Drone && fighter == null)
                    {
                        fighter = weps[m];
                        fighterPower = FindPowerGrid(weps[m], race);
                    }
                    if (weps[m].type == Weapon.WeaponType.DroneHeavy)
                    {
                        fighter = weps[m];
                        fighterPower = FindPowerGrid(weps[m], race);
                    }
                    if (weps[m].type == Weapon.WeaponType.Bomb)
                    {
                        if (weps[m].damage > maxBombDamage)
                        {
                            maxBombDamage = weps[m].damage;
                            bomb = weps[m];
                            bombPower = FindPowerGrid(weps[m], race);
                        }
                    }
                    if (weps[m].type == Weapon.WeaponType.SmartTrackerMissile)
                    {
                        // Only smart tracker missiles whose warhead carries marines count as
                        // shuttles, e.g. warheads with 4 then 6 marines leave the 6-marine weapon.
                        if (weps[m].warhead(race.number) != null &&
                            weps[m].warhead(race.number).marines > maxAssaultShuttleMarines)
                        {
                            maxAssaultShuttleMarines = weps[m].warhead(race.number).marines;
                            assaultShuttles = weps[m];
                            assaultShuttlePower = FindPowerGrid(weps[m], race);
                        }
                    }
                    if (weps[m].CanOnlyFireAtMissiles || weps[m].CanOnlyFireAtMissilesAndFighters)
                    {
                        if (weps[m].damage > maxAntiMissileDamage)
                        {
                            maxAntiMissileDamage = weps[m].damage;
                            antiMissile = weps[m];
                            antiMissilePower = FindPowerGrid(weps[m], race);
                        }
                    }
                    // Missiles are ranked by warhead damage and must carry no marines, so a marine
                    // warhead goes only to the shuttle category.
                    if (weps[m].type == Weapon.WeaponType.DumbTrackerMissile || weps[m].type == Weapon.WeaponType.SmartTrackerMissile)
                    {
                        if (weps[m].warhead(race.number).damage > maxMissileDamage && weps[m].warhead(race.number).marines == 0)
                        {
                            maxMissileDamage = weps[m].warhead(race.number).damage;
                            missile = weps[m];
                            missilePower = FindPowerGrid(weps[m], race);
                            missileWarhead = weps[m].warhead(race.number);
                        }
                    }
                    if (weps[m].type == Weapon.WeaponType.AreaEffect)
                    {
                        if (weps[m].damage > maxAreaEffectDamage)
                        { 
                            maxAreaEffectDamage = weps[m].damage;
                            areaEffect = weps[m];
                            areaEffectPower = FindPowerGrid(weps[m], race);
                        }
                    }
                }


                for (int m = 0; m < mods.Count; m++)
                {
                    // Only modules not limited to one per ship compete for armour plate and shield
                    // generator, because those two are stacked repeatedly by AddModulesToShip.
                    if (mods[m].onePership == false)
                    {
                        if (mods[m].armourPercentage > maxArmourPlate)
                        {                            
                            maxArmourPlate = mods[m].armourPercentage;
                            armourPlate = mods[m];
                            armourPlatePower = FindPowerGrid(mods[m], race);
                        }
                        if (mods[m].shieldHP > maxShieldGenerator)
                        {
                            maxShieldGenerator = mods[m].shieldHP;
                            shieldGenerator = mods[m];
                            shieldGeneratorPower = FindPowerGrid(mods[m], race);
                        }
                    }


                    // activeEffect and effectStrengthActive are parallel lists read at the same
                    // index j; a module with several effects can win several categories.
                    for (int j = 0; j < mods[m].activeEffect.Count; j++)
                    {
                        if (mods[m].activeEffect[j] == Module.ActivateEffect.RepairArmour)
                        {
                            if (mods[m].effectStrengthActive[j] > maxArmourRepair)
                            {
                                maxArmourRepair = mods[m].effectStrengthActive[j];
                                armourRepair = mods[m];
                                armourRepairPower = FindPowerGrid(mods[m], race);
                            }
                        }
                        if (mods[m].activeEffect[j] == Module.ActivateEffect.SpeedIncrease)
                        {
                            if (mods[m].effectStrengthActive[j] > maxAfterburnerBoost)
                            {
                                maxAfterburnerBoost = mods[m].effectStrengthActive[j];
                                afterburner = mods[m];
                                afterburnerPower = FindPowerGrid(mods[m], race);
                            }
                        }
                        if (mods[m].activeEffect[j] == Module.ActivateEffect.Cloak)
                        {
                            if (mods[m].effectStrengthActive[j] > maxCloakingDevice)
                            {
                                maxCloakingDevice = mods[m].effectStrengthActive[j];
                                cloakingDevice = mods[m];
                                cloakingDevicePower = FindPowerGrid(mods[m], race);
                            }
                        }
                        if (mods[m].activeEffect[j] == Module.ActivateEffect.Kamikazi)
                        {
                            if (mods[m].effectStrengthActive[j] > maxKamikazi)
                            {
                                maxKamikazi = mods[m].effectStrengthActive[j];
                                kamikazi = mods[m];
                                kamikaziPower = FindPowerGrid(mods[m], race);
                            }
                        }
                        if (mods[m].activeEffect[j] == Module.ActivateEffect.ShieldPowerTransfer)
                        {
                            if (mods[m].effectStrengthActive[j] > maxShieldPowerTransfer)
                            {
                                maxShieldPowerTransfer = mods[m].effectStrengthActive[j];
                                shieldPowerTransfer = mods[m];
                                shieldPowerTransferPower = FindPowerGrid(mods[m], race);
                            }
                        }
                        if (mods[m].activeEffect[j] == Module.ActivateEffect.SplitShip)
                        {
                            if (mods[m].effectStrengthActive[j] > maxSplitShip)
                            {
                                maxSplitShip = mods[m].effectStrengthActive[j];
                                splitShip = mods[m];
                                splitShipPower = FindPowerGrid(mods[m], race);
                            }
                        }
                    }

                    // Passive effects use the parallel lists passiveEffect and
                    // effectStrengthPassive in the same way.
                    for (int j = 0; j < mods[m].passiveEffect.Count; j++)
                    {
                        if (mods[m].passiveEffect[j] == Module.PassiveEffect.ShieldRegen)
                        {
                            if (mods[m].effectStrengthPassive[j] > maxShieldRegen)
                            {
                                maxShieldRegen = mods[m].effectStrengthPassive[j];
                                shieldRegen = mods[m];
                                shieldRegenPower = FindPowerGrid(mods[m], race);
                            }
                        }
                        // A thruster must have speed as its only passive effect, so multi-effect
                        // modules that also add speed are not picked.
                        if (mods[m].passiveEffect[j] == Module.PassiveEffect.SpeedIncrease && mods[m].passiveEffect.Count == 1)
                        {
                            if (mods[m].effectStrengthPassive[j] > maxThrusterSpeed)
                            {
                                maxThrusterSpeed = mods[m].effectStrengthPassive[j];
                                thruster = mods[m];
                                thrusterPower = FindPowerGrid(mods[m], race);
                            }
                        }
                        if (mods[m].passiveEffect[j] == Module.PassiveEffect.SurveyScanner)
                        {
                            if (mods[m].effectStrengthPassive[j] > maxorbitalScanner)
                            {
                                maxorbitalScanner = mods[m].effectStrengthPassive[j];
                                orbitalScanner = mods[m];
                                orbitalScannerPower = FindPowerGrid(mods[m], race);
                            }
                        }
                        if (mods[m].passiveEffect[j] == Module.PassiveEffect.DodgeChance)
                        {
                            if (mods[m].effectStrengthPassive[j] > maxDodgeChance)
                            {
                                maxDodgeChance = mods[m].effectStrengthPassive[j];
                                dodgeChance = mods[m];
                                dodgeChancePower = FindPowerGrid(mods[m], race);
                            }
                        }
                        if (mods[m].passiveEffect[j] == Module.PassiveEffect.MetalPerAsteroidField)
                        {
                            if (mods[m].effectStrengthPassive[j] > maxMiner)
                            {
                                maxMiner = mods[m].effectStrengthPassive[j];
                                miner = mods[m];
                                minerPower = FindPowerGrid(mods[m], race);
                            }
                        }
                        if (mods[m].passiveEffect[j] == Module.PassiveEffect.RPPerTurn)
                        {
                            if (mods[m].effectStrengthPassive[j] > maxResearch)
                            {
                                maxResearch = mods[m].effectStrengthPassive[j];
                                researchModule = mods[m];
                                researchModulePower = FindPowerGrid(mods[m], race);
                            }
                        }
                        if (mods[m].passiveEffect[j] == Module.PassiveEffect.Colonists)
                        {
                            if (mods[m].effectStrengthPassive[j] > maxColony)
                            {
                                maxColony = mods[m].effectStrengthPassive[j];
                                colony = mods[m];
                                colonyPower = FindPowerGrid(mods[m], race);
                            }
                        }
                        if (mods[m].passiveEffect[j] == Module.PassiveEffect.MarineBonus)
                        {
                            if (mods[m].effectStrengthPassive[j] > maxSecurityBonus)
                            {
                                maxSecurityBonus = mods[m].effectStrengthPassive[j];
                                securityStation = mods[m];
                                securityStationPower = FindPowerGrid(mods[m], race);
                            }
                        }
                        // The sensor array likewise must have fleet damage as its sole passive
                        // effect.
                        if (mods[m].passiveEffect[j] == Module.PassiveEffect.FleetDamage && mods[m].passiveEffect.Count == 1)
                        {
                            if (mods[m].effectStrengthPassive[j] > maxSensorArray)
                            {
                                maxSensorArray = mods[m].effectStrengthPassive[j];
                                sensorArray = mods[m];
                                sensorArrayPower = FindPowerGrid(mods[m], race);
                            }
                        }
                        if (mods[m].passiveEffect[j] == Module.PassiveEffect.MarineStorage)
                        {
                            troopPod = mods[m];
                            troopPodPower = FindPowerGrid(mods[m], race);
                        }
                        if (mods[m].passiveEffect[j] == Module.PassiveEffect.Ambassador)
                        {
                            if (mods[m].effectStrengthPassive[j] > maxAmbassador)
                            {
                                maxAmbassador = mods[m].effectStrengthPassive[j];
                                ambassador = mods[m];
                                ambassadorPower = FindPowerGrid(mods[m], race);
                            }
                        }
                        if (mods[m].passiveEffect[j] == Module.PassiveEffect.ArmourRegen)
                        {
                            if (mods[m].effectStrengthPassive[j] > maxArmourRegen)
                            {
                                maxArmourRegen = mods[m].effectStrengthPassive[j];
                                armourRegen = mods[m];
                                armourRegenPower = FindPowerGrid(mods[m], race);
                            }
                        }
                        if (mods[m].passiveEffect[j] == Module.PassiveEffect.DamperField)
                        {
                            if (mods[m].effectStrengthPassive[j] > maxDamperField)
                            {
                                maxDamperField = mods[m].effectStrengthPassive[j];
                                damperField = mods[m];
                                damperFieldPower = FindPowerGrid(mods[m], race);
                            }
                        }
                        if (mods[m].passiveEffect[j] == Module.PassiveEffect.Reflection)
                        {
                            if (mods[m].effectStrengthPassive[j] > maxReflectionField)
                            {
                                maxReflectionField = mods[m].effectStrengthPassive[j];
                                reflectionField = mods[m];
                                reflectionFieldPower = FindPowerGrid(mods[m], race);
                            }
                        }
                        if (mods[m].passiveEffect[j] == Module.PassiveEffect.Displacement)
                        {
                            if (mods[m].effectStrengthPassive[j] > maxDisplacementDevice)
                            {
                                maxDisplacementDevice = mods[m].effectStrengthPassive[j];
                                displacementDevice = mods[m];
                                displacementDevicePower = FindPowerGrid(mods[m], race);
                            }
                        }
                        if (mods[m].passiveEffect[j] == Module.PassiveEffect.SpyPod)
                        {
                            if (mods[m].effectStrengthPassive[j] > maxSpyPod)
                            {
                                maxSpyPod = mods[m].effectStrengthPassive[j];
                                spyPod = mods[m];
                                spyPodPower = FindPowerGrid(mods[m], race);
                            }
                        }
                        if (mods[m].passiveEffect[j] == Module.PassiveEffect.SpyBonus)
                        {
                            if (mods[m].effectStrengthPassive[j] > maxSpyCamera)
                            {
                                maxSpyCamera = mods[m].effectStrengthPassive[j];
                                spyCamera = mods[m];
                                spyCameraPower = FindPowerGrid(mods[m], race);
                            }
                        }
                    }
                }
            }
            /// <summary>
            /// Returns the power draw of the first usable hull part whose module name matches,
            /// case-insensitively, after resolving the part's module key through Module.pool. It
            /// returns -1 when no part matches. Callers treat -1 as "cannot be mounted".
            /// </summary>
            int FindPowerGrid(Module module, Race race)
            {
                for (int v = 0; v < shipParts.Count; v++)
                {
                    if (shipParts[v].module != null && shipParts[v].module.Length > 0)
                    {
                        if (Module.pool[shipParts[v].module].name.ToLowerInvariant() == module.name.ToLowerInvariant())
                        {
                            return shipParts[v].PowerUsage(race);
                        }
                    }
                }
                return -1;
            }
            /// <summary>
            /// Weapon counterpart of the module lookup: resolves each part's weapon key through
            /// Weapon.pool, compares names case-insensitively and returns that part's PowerUsage,
            /// or -1 if none matches.
            /// </summary>
            int FindPowerGrid(Weapon weapon, Race race)
            {
                for (int v = 0; v < shipParts.Count; v++)
                {
                    if (shipParts[v].weapon != null && shipParts[v].weapon.Length > 0)
                    {
                        if (Weapon.pool[shipParts[v].weapon].name.ToLowerInvariant() == weapon.name.ToLowerInvariant())
                        {
                            return shipParts[v].PowerUsage(race);
                        }
                    }
                }
                return -1;
            }
        }
        /// <summary>
        /// Role requested of AddModulesToShip. BestWeapon is resolved inside it to Beam, Missile or
        /// Projectile before weapons are added.
        /// </summary>
        public enum ShipType
        {
            ColonyShip, SurveyProbe, MetalFreighter,
            EnergyFreighter, FoodFreighter, Ambassador,
            Scout, MiningBarge, Beam,
            Missile, Projectile, Drone,
            Station, OrbitalCannon, MissileWarhead,
            DroneFighter, DroneFighterHeavy, Bomber,
            TroopTransport, AssaultCarrier, FighterSquad,
            BestWeapon, SpyPod, SpyCamera
        }
        /// <summary>
        /// Equips a non-editable ship for the given role. It builds three parallel lists each for
        /// weapons and modules: the item, its power cost, and whether it is added at most once
        /// (true) or repeated while budget allows (false). It then splits the design's power
        /// between weapons and modules and spends each budget round-robin. The whole build runs
        /// under a lock on the owner's techlookup dictionary.
        /// </summary>
        public static void AddModulesToShip(Ship ship, ShipType type)
        {
            // Editable designs are left exactly as they are, and their attached lists and stats
            // are not refreshed either.
            if (ship.shipDesign.editable)
            {
                return;
            }

            System.Random dRand = new System.Random(50184957);

            // The design name is captured before UpdateStats and written back to both ship and
            // design afterwards.
            string sName = ship.shipDesign.shipName;

            // Locking the dictionary makes the presence check, the rebuild and the read one step
            // with respect to other code that locks the same object.
            lock (Level.races[ship.owner].techlookup)
            {
                // Fighters have no entry of their own in the presence check; the Frigate entry
                // stands in for them.
                Ship.ShipClass controlShipClass = ship.shipClass;
                if (controlShipClass == Ship.ShipClass.Fighter)
                {
                    controlShipClass = Ship.ShipClass.Frigate;
                }
                // One rebuild is attempted when the class is missing. If it is still absent, the
                // exception lists the classes that are present, e.g. "UpdateTechLookup failed
                // --/[Frigate] [Cruiser] ".
                if (!Level.races[ship.owner].techlookup.ContainsKey(controlShipClass))
                {
                    Level.races[ship.owner].UpdateTechLookup();
                }

                if (!Level.races[ship.owner].techlookup.ContainsKey(controlShipClass))
                {
                    string s = "";
                    List<Ship.ShipClass> shipClasses = new List<Ship.ShipClass>(Level.races[ship.owner].techlookup.Keys.ToList());
                    for (int q = 0; q < shipClasses.Count; q++)
                    {
                        s += "[" + shipClasses[q].ToString() + "] ";
                    }
                    throw new Exception("UpdateTechLookup failed --/" + s);
                }

                // The lookup used from here on is read by the ship's own class.
                TechLookup tl = Level.races[ship.owner].techlookup[ship.shipClass];
                ship.shipDesign.UpdateStats(ship.owner);

                // Missile warheads and both drone types are flagged as missiles, and the drones
                // also as drones, before any part is added.
                if (type == ShipType.MissileWarhead)
                {
                    ship.missile = true;
                }
                if (type == ShipType.DroneFighter)
                {
                    ship.missile = true;
                    ship.drone = true;
                }
                if (type == ShipType.DroneFighterHeavy)
                {
                    ship.missile = true;
                    ship.drone = true;
                }
                if (type == ShipType.OrbitalCannon)
                {
                    ship.isOrbitalCannon = true;
                }

                ship.name = sName;
                ship.shipDesign.shipName = sName;

                // Each hull the race has not enabled receives the module named VOID; the build
                // then continues normally. The same is done for shipyards via Structure and for
                // orbital cannons.
                if (ship.shipClass == Ship.ShipClass.Frigate && !Level.races[ship.owner].enableFrigateHull)
                {
                    ship.AddModule(Module.Fetch("VOID"));
                }
                if (ship.shipClass == Ship.ShipClass.Cruiser && !Level.races[ship.owner].enableCruiserHull)
                {
                    ship.AddModule(Module.Fetch("VOID"));
                }
                if (ship.shipClass == Ship.ShipClass.Battleship && !Level.races[ship.owner].enableBattleshipHull)
                {
                    ship.AddModule(Module.Fetch("VOID"));
                }
                if (ship.shipClass == Ship.ShipClass.Titan && !Level.races[ship.owner].enableTitanHull)
                {
                    ship.AddModule(Module.Fetch("VOID"));
                }
                if (ship.shipClass == Ship.ShipClass.DoomStar && !Level.races[ship.owner].enableDreadnoughtHull)
                {
                    ship.AddModule(Module.Fetch("VOID"));
                }
                if (ship.shipClass == Ship.ShipClass.Structure && !Level.races[ship.owner].enableShipyard)
                {
                    ship.AddModule(Module.Fetch("VOID"));
                }
                if (ship.isOrbitalCannon && !Level.races[ship.owner].enableOrbitalCannon)
                {
                    ship.AddModule(Module.Fetch("VOID"));
                }

                // The three lists of each kind must stay the same length and aligned by index.
                // Every add and removal below touches all three together.
                List<Weapon> wepList = new List<Weapon>();
                List<int> wepPrior = new List<int>();
                List<bool> wepPship = new List<bool>();

                List<Module> modList = new List<Module>();
                List<int> modPrior = new List<int>();
                List<bool> modPship = new List<bool>();

                // Single-role types each need one key module. Without it the ship gets VOID
                // instead, and no other equipment is queued, since these branches skip the general
                // combat branch.
                if (type == ShipType.Ambassador)
                {
                    if (tl.ambassador == null)
                    {
                        ship.AddModule(Module.Fetch("VOID"));
                    }
                    else
                    {
                        modList.Add(tl.ambassador);
                        modPrior.Add(tl.ambassadorPower);
                        modPship.Add(true);
                    }
                }
                else if (type == ShipType.ColonyShip)
                {
                    if (tl.colony == null)
                    {
                        ship.AddModule(Module.Fetch("VOID"));
                    }
                    else
                    {
                        modList.Add(tl.colony);
                        modPrior.Add(tl.colonyPower);
                        modPship.Add(true);
                    }
                }
                else if (type == ShipType.SurveyProbe)
                {
                    if (tl.orbitalScanner == null)
                    {
                        ship.AddModule(Module.Fetch("VOID"));
                    }
                    else
                    {
                        modList.Add(tl.orbitalScanner);
                        modPrior.Add(tl.orbitalScannerPower);
                        // The scanner is marked repeatable, so a survey probe stacks scanners
                        // until its module budget (set to the full grid below) is spent.
                        modPship.Add(false);
                    }
                }
                else if (type == ShipType.SpyCamera)
                {
                    if (tl.spyCamera == null)
                    {
                        ship.AddModule(Module.Fetch("VOID"));
                    }
                    else
                    {
                        modList.Add(tl.spyCamera);
                        modPrior.Add(tl.spyCameraPower);
                        modPship.Add(true);
                    }
                }
                else if (type == ShipType.SpyPod)
                {
                    // A spy pod gets one cloaking device if available, then repeatable spy pods,
                    // or VOID if there are none.
                    if (tl.cloakingDevice != null)
                    {
                        modList.Add(tl.cloakingDevice);
                        modPrior.Add(tl.cloakingDevicePower);
                        modPship.Add(true);
                    }
                    if (tl.spyPod == null)
                    {
                        ship.AddModule(Module.Fetch("VOID"));
                    }
                    else
                    {
                        modList.Add(tl.spyPod);
                        modPrior.Add(tl.spyPodPower);
                        modPship.Add(false);
                    }
                }
                else if (type == ShipType.MissileWarhead)
                {
                    // Missile armour is queued at cost 0 and at most once.
                    if (tl.missileArmour != null)
                    {
                        modList.Add(tl.missileArmour);
                        modPrior.Add(0);
                        modPship.Add(true);
                    }
                }
                else if (type == ShipType.DroneFighter)
                {
                    // A drone fighter gets one beam at cost 0, falling back to the pool entry
                    // named "Prototype Laser Beam". Budgets for drones are forced to zero later,
                    // so only cost-0 entries like these can be added.
                    if (tl.beam != null)
                    {
                        wepList.Add(tl.beam);
                        wepPrior.Add(0);
                        wepPship.Add(true);
                    }
                    else
                    {
                        wepList.Add(Weapon.pool["Prototype Laser Beam"]);
                        wepPrior.Add(0);
                        wepPship.Add(true);
                    }
                }
                else if (type == ShipType.DroneFighterHeavy)
                {
                    // Listing the beam twice as once-only entries yields exactly two beams. Armour
                    // and shield follow, also at cost 0.
                    if (tl.beam != null)
                    {
                        wepList.Add(tl.beam);
                        wepPrior.Add(0);
                        wepPship.Add(true);
                        wepList.Add(tl.beam);
                        wepPrior.Add(0);
                        wepPship.Add(true);
                    }
                    else
                    {
                        wepList.Add(Weapon.pool["Prototype Laser Beam"]);
                        wepPrior.Add(0);
                        wepPship.Add(true);
                        wepList.Add(Weapon.pool["Prototype Laser Beam"]);
                        wepPrior.Add(0);
                        wepPship.Add(true);
                    }
                    if (tl.armourPlate != null)
                    {
                        modList.Add(tl.armourPlate);
                        modPrior.Add(0);
                        modPship.Add(true);
                    }
                    if (tl.shieldGenerator != null)
                    {
                        modList.Add(tl.shieldGenerator);
                        modPrior.Add(0);
                        modPship.Add(true);
                    }
                }
                else if (type == ShipType.TroopTransport)
                {
                    // The security station goes first, once; troop pods are repeatable and fill
                    // the rest of the module budget.
                    if (tl.securityStation != null)
                    {
                        modList.Add(tl.securityStation);
                        modPrior.Add(tl.securityStationPower);
                        modPship.Add(true);
                    }
                    if (tl.troopPod == null)
                    {
                        ship.AddModule(Module.Fetch("VOID"));
                    }
                    else
                    {
                        if (tl.troopPod != null)
                        {
                            modList.Add(tl.troopPod);
                            modPrior.Add(tl.troopPodPower);
                            modPship.Add(false);
                        }
                    }
                }
                else if (type == ShipType.Bomber)
                {
                    // Bombers stack bombs; with weapons queued, the usual weapon/module split
                    // applies.
                    if (tl.bomb == null)
                    {
                        ship.AddModule(Module.Fetch("VOID"));
                    }
                    else
                    {
                        if (tl.bomb != null)
                        {
                            wepList.Add(tl.bomb);
                            wepPrior.Add(tl.bombPower);
                            wepPship.Add(false);
                        }
                    }
                }
                else if (type == ShipType.MiningBarge)
                {
                    if (tl.miner == null)
                    {
                        ship.AddModule(Module.Fetch("VOID"));
                    }
                    else
                    {
                        if (tl.miner != null)
                        {
                            modList.Add(tl.miner);
                            modPrior.Add(tl.minerPower);
                            modPship.Add(false);
                        }
                    }
                }
                else
                {
                    // General combat branch. Preferences and role entries are appended in order,
                    // and the order matters because the round-robin fill starts at index 0 and
                    // stops at the first entry it cannot afford.
                    if (type == ShipType.FighterSquad)
                    {
                        // A fighter squad is built only on cruisers: two repeatable beams (or VOID
                        // without a beam), then missile and projectile. Any other class gets VOID.
                        if (ship.shipClass == Ship.ShipClass.Cruiser)
                        {
                            if (tl.beam != null)
                            {
                                wepList.Add(tl.beam);
                                wepPrior.Add(tl.beamPower);
                                wepPship.Add(false);
                            }
                            else
                            {
                                ship.AddModule(Module.Fetch("VOID"));
                            }
                            if (tl.beam != null)
                            {
                                wepList.Add(tl.beam);
                                wepPrior.Add(tl.beamPower);
                                wepPship.Add(false);
                            }
                            if (tl.missile != null)
                            {
                                wepList.Add(tl.missile);
                                wepPrior.Add(tl.missilePower);
                                wepPship.Add(false);
                            }
                            if (tl.projectile != null)
                            {
                                wepList.Add(tl.projectile);
                                wepPrior.Add(tl.projectilePower);
                                wepPship.Add(false);
                            }
                        }
                        else
                        {
                            ship.AddModule(Module.Fetch("VOID"));
                        }
                    }
                    if (type == ShipType.BestWeapon)
                    {
                        // Preferences are checked in order, so a race preferring several weapon
                        // kinds ends with projectiles over missiles over beams. The fetched weapon
                        // is then compared with == to the lookup's beam, missile and projectile to
                        // set type. If none matches, type stays BestWeapon and no primary weapon
                        // is queued.
                        Weapon bestWeapon = Weapon.Fetch("Best Weapon", Level.races[ship.owner], ship.shipClass);

                        if (Level.races[ship.owner].AIPrefersBeams)
                        {
                            bestWeapon = Weapon.Fetch("Best Beam", Level.races[ship.owner], ship.shipClass);
                        }
                        if (Level.races[ship.owner].AIPrefersMissiles)
                        {
                            bestWeapon = Weapon.Fetch("Best Missile", Level.races[ship.owner], ship.shipClass);
                        }
                        if (Level.races[ship.owner].AIPrefersProjectiles)
                        {
                            bestWeapon = Weapon.Fetch("Best Projectile", Level.races[ship.owner], ship.shipClass);
                        }
                        if (bestWeapon == tl.beam)
                        {
                            type = ShipType.Beam;
                        }
                        if (bestWeapon == tl.missile)
                        {
                            type = ShipType.Missile;
                        }
                        if (bestWeapon == tl.projectile)
                        {
                            type = ShipType.Projectile;
                        }
                    }
                    
                    // Drone carriers queue extra once-only fighter entries by class: 1 by default,
                    // 2 on a Cruiser, 3 on a Battleship, 4 on a Structure and 5 on a Titan.
                    if (Level.races[ship.owner].AIPrefersDrones)
                    {
                        if (tl.fighter != null)
                        {
                            wepList.Add(tl.fighter);
                            wepPrior.Add(tl.fighterPower);
                            wepPship.Add(true);

                            if (ship.shipClass == Ship.ShipClass.Cruiser)
                            {
                                wepList.Add(tl.fighter);
                                wepPrior.Add(tl.fighterPower);
                                wepPship.Add(true);
                            }
                            if (ship.shipClass == Ship.ShipClass.Battleship)
                            {
                                wepList.Add(tl.fighter);
                                wepPrior.Add(tl.fighterPower);
                                wepPship.Add(true);
                            }
                            if (ship.shipClass == Ship.ShipClass.Battleship)
                            {
                                wepList.Add(tl.fighter);
                                wepPrior.Add(tl.fighterPower);
                                wepPship.Add(true);
                            }
                            if (ship.shipClass == Ship.ShipClass.Structure)
                            {
                                wepList.Add(tl.fighter);
                                wepPrior.Add(tl.fighterPower);
                                wepPship.Add(true);
                            }
                            if (ship.shipClass == Ship.ShipClass.Structure)
                            {
                                wepList.Add(tl.fighter);
                                wepPrior.Add(tl.fighterPower);
                                wepPship.Add(true);
                            }
                            if (ship.shipClass == Ship.ShipClass.Structure)
                            {
                                wepList.Add(tl.fighter);
                                wepPrior.Add(tl.fighterPower);
                                wepPship.Add(true);
                            }
                            if (ship.shipClass == Ship.ShipClass.Titan)
                            {
                                wepList.Add(tl.fighter);
                                wepPrior.Add(tl.fighterPower);
                                wepPship.Add(true);
                            }
                            if (ship.shipClass == Ship.ShipClass.Titan)
                            {
                                wepList.Add(tl.fighter);
                                wepPrior.Add(tl.fighterPower);
                                wepPship.Add(true);
                            }
                            if (ship.shipClass == Ship.ShipClass.Titan)
                            {
                                wepList.Add(tl.fighter);
                                wepPrior.Add(tl.fighterPower);
                                wepPship.Add(true);
                            }
                            if (ship.shipClass == Ship.ShipClass.Titan)
                            {
                                wepList.Add(tl.fighter);
                                wepPrior.Add(tl.fighterPower);
                                wepPship.Add(true);
                            }
                        }
                    }
                    // Speed-preferring races get once-only thrusters: 1, or 2 on a Cruiser,
                    // Battleship or Titan. Structures and orbital cannons get none, and the
                    // repeatable thruster near the end adds more.
                    if (Level.races[ship.owner].AIPrefersSpeed)
                    {
                        if (tl.thruster != null && ship.shipClass != Ship.ShipClass.Structure && !ship.isOrbitalCannon)
                        {
                            modList.Add(tl.thruster);
                            modPrior.Add(tl.thrusterPower);
                            modPship.Add(true);

                            if (ship.shipClass == Ship.ShipClass.Cruiser)
                            {
                                modList.Add(tl.thruster);
                                modPrior.Add(tl.thrusterPower);
                                modPship.Add(true);
                            }
                            if (ship.shipClass == Ship.ShipClass.Battleship)
                            {
                                modList.Add(tl.thruster);
                                modPrior.Add(tl.thrusterPower);
                                modPship.Add(true);
                            }
                            if (ship.shipClass == Ship.ShipClass.Titan)
                            {
                                modList.Add(tl.thruster);
                                modPrior.Add(tl.thrusterPower);
                                modPship.Add(true);
                            }
                        }
                    }
                    // Primary weapons are queued as repeatable, so they keep cycling with other
                    // repeatable entries until the weapon budget is spent; a missing weapon gives
                    // VOID.
                    if (type == ShipType.AssaultCarrier)
                    {
                        if (tl.assaultShuttles != null)
                        {
                            wepList.Add(tl.assaultShuttles);
                            wepPrior.Add(tl.assaultShuttlePower);
                            wepPship.Add(false);
                        }
                        else
                        {
                            ship.AddModule(Module.Fetch("VOID"));
                        }
                    }
                    if (type == ShipType.Beam)
                    {
                        if (tl.beam != null)
                        {
                            wepList.Add(tl.beam);
                            wepPrior.Add(tl.beamPower);
                            wepPship.Add(false);
                        }
                        else
                        {
                            ship.AddModule(Module.Fetch("VOID"));
                        }
                    }
                    if (type == ShipType.Missile)
                    {
                        if (tl.missile != null)
                        {
                            wepList.Add(tl.missile);
                            wepPrior.Add(tl.missilePower);
                            wepPship.Add(false);
                        }
                        else
                        {
                            ship.AddModule(Module.Fetch("VOID"));
                        }
                    }
                    if (type == ShipType.Projectile)
                    {
                        if (tl.projectile != null)
                        {
                            wepList.Add(tl.projectile);
                            wepPrior.Add(tl.projectilePower);
                            wepPship.Add(false);
                        }
                        else
                        {
                            ship.AddModule(Module.Fetch("VOID"));
                        }
                    }
                    // A station takes one anti-missile weapon, then repeatable beam, projectile,
                    // missile and fighter. It also gets one security station and one sensor array.
                    if (type == ShipType.Station)
                    {
                        if (tl.antiMissile != null)
                        {
                            wepList.Add(tl.antiMissile);
                            wepPrior.Add(tl.antiMissilePower);
                            wepPship.Add(true);
                        }
                        if (tl.beam != null)
                        {
                            wepList.Add(tl.beam);
                            wepPrior.Add(tl.beamPower);
                            wepPship.Add(false);
                        }
                        if (tl.projectile != null)
                        {
                            wepList.Add(tl.projectile);
                            wepPrior.Add(tl.projectilePower);
                            wepPship.Add(false);
                        }
                        if (tl.missile != null)
                        {
                            wepList.Add(tl.missile);
                            wepPrior.Add(tl.missilePower);
                            wepPship.Add(false);
                        }
                        if (tl.fighter != null)
                        {
                            wepList.Add(tl.fighter);
                            wepPrior.Add(tl.fighterPower);
                            wepPship.Add(false);
                        }
                        if (tl.securityStation != null)
                        {
                            modList.Add(tl.securityStation);
                            modPrior.Add(tl.securityStationPower);
                            modPship.Add(true);
                        }
                        if (tl.sensorArray != null)
                        {
                            modList.Add(tl.sensorArray);
                            modPrior.Add(tl.sensorArrayPower);
                            modPship.Add(true);
                        }
                    }
                    // An orbital cannon without beams or projectiles gets VOID. With both
                    // available, two beams win when beam power is at least half of projectile
                    // power. Example: beam 12, projectile 25 gives 25 / 2 = 12, and 12 >= 12 picks
                    // two beams; beam 11 picks one projectile.
                    if (type == ShipType.OrbitalCannon)
                    {
                        if (tl.beam == null && tl.projectile == null)
                        {
                            ship.AddModule(Module.Fetch("VOID"));
                        }
                        else
                        {
                            if (tl.beam != null && tl.projectile == null)
                            {
                                wepList.Add(tl.beam);
                                wepPrior.Add(0);
                                wepPship.Add(true);

                                wepList.Add(tl.beam);
                                wepPrior.Add(0);
                                wepPship.Add(true);
                            }
                            else if (tl.projectile != null && tl.beam == null)
                            {
                                wepList.Add(tl.projectile);
                                wepPrior.Add(0);
                                wepPship.Add(true);
                            }
                            else
                            {
                                if (tl.beamPower >= tl.projectilePower / 2)
                                {
                                    wepList.Add(tl.beam);
                                    wepPrior.Add(0);
                                    wepPship.Add(true);

                                    wepList.Add(tl.beam);
                                    wepPrior.Add(0);
                                    wepPship.Add(true);
                                }
                                else
                                {
                                    wepList.Add(tl.projectile);
                                    wepPrior.Add(0);
                                    wepPship.Add(true);
                                }
                            }
                        }
                        if (tl.armourPlate != null)
                        {
                            modList.Add(tl.armourPlate);
                            modPrior.Add(0);
                            modPship.Add(true);
                        }
                        if (tl.shieldGenerator != null)
                        {
                            modList.Add(tl.shieldGenerator);
                            modPrior.Add(0);
                            modPship.Add(true);
                        }
                    }

                    // Structures and orbital cannons are made immobile.
                    if (ship.shipClass == Ship.ShipClass.Structure || ship.isOrbitalCannon)
                    {
                        ship.speed = 0;
                    }

                    

                    // From here on every combat type gets the same defensive tail: reflection
                    // field, then shields or armour, then dodge and thrusters.
                    if (tl.reflectionField != null)
                    {
                        modList.Add(tl.reflectionField);
                        modPrior.Add(tl.reflectionFieldPower);
                        modPship.Add(true);
                    }

                    // Shields are chosen when preferred or when owner plus the seed's hash is
                    // even. Example: owner 3 and hash 5 give 8 % 2 == 0, so shields. A negative
                    // odd sum gives -1 in C#, which is not 0, so armour. Armour is also the
                    // fallback whenever no shield generator exists.
                    if (((Level.races[ship.owner].AIPrefersShields) ||
                        (ship.owner + Level.seed.GetHashCode()) % 2 == 0) && tl.shieldGenerator != null)
                    {
                        modList.Add(tl.shieldGenerator);
                        modPrior.Add(tl.shieldGeneratorPower);
                        modPship.Add(false);

                        if (tl.shieldRegen != null)
                        {
                            modList.Add(tl.shieldRegen);
                            modPrior.Add(tl.shieldRegenPower);
                            modPship.Add(true);
                        }
                    }
                    else if (tl.armourPlate != null)
                    {
                        if (tl.damperField != null)
                        {
                            modList.Add(tl.damperField);
                            modPrior.Add(tl.damperFieldPower);
                            modPship.Add(true);
                        }

                        modList.Add(tl.armourPlate);
                        modPrior.Add(tl.armourPlatePower);
                        modPship.Add(false);

                        if (ship.shipClass == Ship.ShipClass.Cruiser && tl.armourRepair != null)
                        {
                            modList.Add(tl.armourRepair);
                            modPrior.Add(tl.armourRepairPower);
                            modPship.Add(true);
                        }
                        if (ship.shipClass == Ship.ShipClass.Battleship && tl.armourRepair != null)
                        {
                            modList.Add(tl.armourRepair);
                            modPrior.Add(tl.armourRepairPower);
                            modPship.Add(true);
                        }
                        if (ship.shipClass == Ship.ShipClass.Titan && tl.armourRepair != null)
                        {
                            modList.Add(tl.armourRepair);
                            modPrior.Add(tl.armourRepairPower);
                            modPship.Add(true);
                        }
                    }
                    // Dodge is skipped on structures, DoomStars and orbital cannons.
                    if (tl.dodgeChance != null && ship.shipClass != Ship.ShipClass.Structure && ship.shipClass != Ship.ShipClass.DoomStar && !ship.isOrbitalCannon)
                    {
                        modList.Add(tl.dodgeChance);
                        modPrior.Add(tl.dodgeChancePower);
                        modPship.Add(true);
                    }
                    // This thruster entry is repeatable and competes for leftover module budget
                    // with the other repeatable modules.
                    if (tl.thruster != null && ship.shipClass != Ship.ShipClass.Structure && !ship.isOrbitalCannon)
                    {
                        modList.Add(tl.thruster);
                        modPrior.Add(tl.thrusterPower);
                        modPship.Add(false);
                    }
                }

                // Defaults give the whole grid to modules, which is what applies when no weapon
                // was queued.
                int wepPowerAllocation = 0;
                int modPowerAllocation = ship.shipDesign.powerUsageMax;

                int index = 0;

                int maxWepPower = ship.shipDesign.powerUsageMax;
                int maxModPower = ship.shipDesign.powerUsageMax;

                // With weapons queued, the grid is split evenly unless a warlord (65%), a Military
                // leader (60%) or an Agricultural leader (40%) shifts it. Example: 101 split
                // evenly gives 50 and 50, leaving 1 unused; a warlord at 100 gives 65 and 35.
                if (wepList.Count > 0)
                {
                    wepPowerAllocation = maxWepPower / 2;
                    modPowerAllocation = maxModPower / 2;

                    if (Level.races[ship.owner].warlord)
                    {
                        wepPowerAllocation = (int)(maxWepPower * 0.65f);
                        modPowerAllocation = maxModPower - wepPowerAllocation;
                    }
                    else if (Level.races[ship.owner].leader != null &&
                        Level.races[ship.owner].leader.personality == PlanetAI.PlanetAIPersonality.Military)
                    {
                        wepPowerAllocation = (int)(maxWepPower * 0.6f);
                        modPowerAllocation = maxModPower - wepPowerAllocation;
                    }
                    
                    else if (Level.races[ship.owner].leader != null &&
                        Level.races[ship.owner].leader.personality == PlanetAI.PlanetAIPersonality.Agricultural)
                    {
                        wepPowerAllocation = (int)(maxWepPower * 0.4f);
                        modPowerAllocation = maxModPower - wepPowerAllocation;
                    }
                }

                // Zero budgets mean only cost-0 entries can be added, which is why these types
                // queue everything at cost 0.
                if (type == ShipType.OrbitalCannon || type == ShipType.DroneFighter || type == ShipType.DroneFighterHeavy)
                {
                    wepPowerAllocation = 0;
                    modPowerAllocation = 0;
                }
                // Non-combat types spend the whole grid on modules and add no weapons.
                if (type == ShipType.SurveyProbe || type == ShipType.TroopTransport ||
                    type == ShipType.SpyPod || type == ShipType.SpyCamera)
                {
                    wepPowerAllocation = 0;
                    modPowerAllocation = maxModPower;
                }

                // A missile-type Missile hull spends everything on weapons.
                if (type == ShipType.Missile && ship.shipClass == Ship.ShipClass.Missile)
                {
                    wepPowerAllocation = maxWepPower;
                    modPowerAllocation = 0;
                }

                // A station on a Structure hull gives weapons 60% by default, 70% under a Military
                // leader and 50% under Agricultural or Balanced leaders. Modules get the rest;
                // e.g. 100 under a Military leader gives 70 and 30.
                if (type == ShipType.Station && ship.shipClass == Ship.ShipClass.Structure)
                {
                    wepPowerAllocation = (int)(maxWepPower * 0.6f);
                    if (Level.races[ship.owner].leader != null &&
                        Level.races[ship.owner].leader.personality == PlanetAI.PlanetAIPersonality.Military)
                    {
                        wepPowerAllocation = (int)(maxWepPower * 0.7f);
                    }
                    if (Level.races[ship.owner].leader != null &&
                        Level.races[ship.owner].leader.personality == PlanetAI.PlanetAIPersonality.Agricultural)
                    {
                        wepPowerAllocation = (int)(maxWepPower * 0.5f);
                    }
                    if (Level.races[ship.owner].leader != null &&
                        Level.races[ship.owner].leader.personality == PlanetAI.PlanetAIPersonality.Balanced)
                    {
                        wepPowerAllocation = (int)(maxWepPower * 0.5f);
                    }
                    modPowerAllocation = maxModPower - wepPowerAllocation;
                }


                // Entries whose cost is negative (-1 from FindPowerGrid: no mountable part) are
                // removed from all three lists. The x-- rechecks the element that shifted into the
                // freed slot.
                for (int x = 0; x < wepPrior.Count; x++)
                {
                    if (wepPrior[x] < 0)
                    {
                        wepPship.RemoveAt(x);
                        wepPrior.RemoveAt(x);
                        wepList.RemoveAt(x);
                        x--;
                    }
                }
                for (int x = 0; x < modPrior.Count; x++)
                {
                    if (modPrior[x] < 0)
                    {
                        modPship.RemoveAt(x);
                        modPrior.RemoveAt(x);
                        modList.RemoveAt(x);
                        x--;
                    }
                }

                // Round-robin spend, example: budget 50 with repeatable beam 20 and missile 15
                // adds beam (30 left), missile (15 left), then stops at beam 20 > 15. The loop
                // ends at the first unaffordable entry even if a cheaper one follows. Once-only
                // entries are removed after one add, and index %= Count keeps index on the entry
                // that moved into its slot, wrapping to 0 when it was last.
                while (wepList.Count > 0 && (wepPowerAllocation >= wepPrior[index]))
                {
                    ship.AddWeapon(wepList[index]);

                    wepPowerAllocation -= wepPrior[index];

                    if (wepPship[index])
                    {
                        wepList.RemoveAt(index);
                        wepPrior.RemoveAt(index);
                        wepPship.RemoveAt(index);

                        if (wepList.Count > 0)
                        {
                            index %= wepList.Count;
                        }
                    }
                    else
                    {
                        if (wepList.Count > 0)
                        {
                            index = (index + 1) % wepList.Count;
                        }
                    }
                }
                index = 0;

                // Modules follow the same rules, and a module flagged onePership is also removed
                // after one add even when queued as repeatable.
                while (modList.Count > 0 && (modPowerAllocation >= modPrior[index]))
                {
                    ship.AddModule(modList[index]);

                    modPowerAllocation -= modPrior[index];

                    if (modPship[index] || modList[index].onePership == true)
                    {
                        modList.RemoveAt(index);
                        modPrior.RemoveAt(index);
                        modPship.RemoveAt(index);

                        if (modList.Count > 0)
                        {
                            index %= modList.Count;
                        }
                    }
                    else
                    {
                        if (modList.Count > 0)
                        {
                            index = (index + 1) % modList.Count;
                        }
                    }
                }
                index = 0;
            }

            // Attached lists and stats are refreshed after the lock is released, once all parts
            // are added.
            ship.UpdateModulesAndWeaponsAttached();
            ship.UpdateStats();
        }
        /// <summary>
        /// Maps an exact, case-sensitive weapon name to the next in its chain: beams, mass drivers,
        /// bombs, missiles and fighter bays. Any other name, including the last of each chain,
        /// comes back unchanged. Example: "Fusion Beam" becomes "Ancient Ion Cannon", then
        /// "Graviton Beam" on a second call; "Laser Beam" becomes "Ancient Laser Beam", which has
        /// no further step.
        /// </summary>
        internal static string PromoteWeapon(string p)
        {
            if (p == "Laser Beam")
            {
                p = "Ancient Laser Beam";
            }
            else if (p == "Fusion Beam")
            {
                p = "Ancient Ion Cannon";
            }
            else if (p == "Ancient Ion Cannon")
            {
                p = "Graviton Beam";
            }
            else if (p == "Graviton Beam")
            {
                p = "Phasor Beam";
            }
            else if (p == "Phasor Beam")
            {
                p = "Particle Beam";
            }

            else if (p == "Mass Driver")
            {
                p = "Ancient Mass Driver";
            }
            else if (p == "Ancient Mass Driver")
            {
                p = "Magnetic Railgun";
            }
            else if (p == "Magnetic Railgun")
            {
                p = "Plasma Cannon";
            }
            else if (p == "Plasma Cannon")
            {
                p = "Matter Disruptor";
            }

            else if (p == "Nuclear Bomb")
            {
                p = "Fusion Bomb";
            }
            else if (p == "Fusion Bomb")
            {
                p = "Plasma Storm Bomb";
            }
            else if (p == "Plasma Storm Bomb")
            {
                p = "Anti-Matter Bomb";
            }

            else if (p == "Nuclear Missile")
            {
                p = "Fusion Missile";
            }
            else if (p == "Fusion Missile")
            {
                p = "Gravimetric Missile";
            }
            else if (p == "Gravimetric Missile")
            {
                p = "Anti-Matter Torpedo";
            }
            else if (p == "Anti-Matter Torpedo")
            {
                p = "Quantum Torpedo";
            }

            else if (p == "Fighter Bay")
            {
                p = "Heavy Fighter Bay";
            }
            return p;
        }
        /// <summary>
        /// Builds a fleet for the last race in Level.races. For each class it takes a design,
        /// refits it, and scores it with MilitaryScore. It then greedily buys the largest class
        /// first while keeping enough strength for the smaller ones. With allowModificationOfScore
        /// it also applies and advances the galaxy's escalation state, so repeated calls grow
        /// stronger.
        /// </summary>
        public static Fleet CreateRevenantFleet(int fleetStrength, bool allowModificationOfScore)
        {
            Level.races[Level.races.Count - 1].LoadShipDesignList();

            Ship frigate = null;
            Ship cruiser = null;
            Ship battleship = null;
            Ship titan = null;

            // When several designs share a class, the last one in the list is the one kept; each
            // is cloned and assigned to the Revenant owner.
            for (int q = 0; q < Level.races[Level.races.Count - 1].shipDesigns.Count; q++)
            {
                if (Level.races[Level.races.Count - 1].shipDesigns[q].shipClass == Ship.ShipClass.Frigate)
                {
                    frigate = Level.races[Level.races.Count - 1].shipDesigns[q].Clone();
                    frigate.owner = Level.races.Count - 1;
                }
                if (Level.races[Level.races.Count - 1].shipDesigns[q].shipClass == Ship.ShipClass.Cruiser)
                {
                    cruiser = Level.races[Level.races.Count - 1].shipDesigns[q].Clone();
                    cruiser.owner = Level.races.Count - 1;
                }
                if (Level.races[Level.races.Count - 1].shipDesigns[q].shipClass == Ship.ShipClass.Battleship)
                {
                    battleship = Level.races[Level.races.Count - 1].shipDesigns[q].Clone();
                    battleship.owner = Level.races.Count - 1;
                }
                if (Level.races[Level.races.Count - 1].shipDesigns[q].shipClass == Ship.ShipClass.Titan)
                {
                    titan = Level.races[Level.races.Count - 1].shipDesigns[q].Clone();
                    titan.owner = Level.races.Count - 1;
                }
            }
            

            // Scores stay 0 for missing classes, so those classes add nothing to the reserve sums
            // below.
            int spectre = 0;
            int phantom = 0;
            int draugr = 0;
            int abhartach = 0;
            
            if (frigate != null)
            {
                CreateRevenantShip(frigate);
                spectre = frigate.MilitaryScore();
            }
            if (cruiser != null)
            {
                CreateRevenantShip(cruiser);
                phantom = cruiser.MilitaryScore();
            }
            if (battleship != null)
            {
                CreateRevenantShip(battleship);
                draugr = battleship.MilitaryScore();
            }
            if (titan != null)
            {
                CreateRevenantShip(titan);
                abhartach = titan.MilitaryScore();
            }

            int nspectre = 0;
            int nphantom = 0;
            int ndraugr = 0;
            int nabhartach = 0;

            // A positive flat start replaces the requested strength. Then the accumulated
            // escalation is added and the total is advanced for next time. Example: total 100,
            // mult 1.5, escalation 50 adds 100 now and leaves the total at 100 * 1.5 + 50 = 200.
            if (allowModificationOfScore)
            {
                if (Level.galaxy.revenantAttackFlatStartScore > 0) 
                {
                    fleetStrength = Level.galaxy.revenantAttackFlatStartScore;
                }
                fleetStrength += Level.galaxy.revenantAttackEscalationTotal;
                if (Level.galaxy.revenantAttackEscalationMult > 1)
                {
                    Level.galaxy.revenantAttackEscalationTotal = (int)(Level.galaxy.revenantAttackEscalationTotal * Level.galaxy.revenantAttackEscalationMult);
                }
                Level.galaxy.revenantAttackEscalationTotal += Level.galaxy.revenantAttackEscalation;
            }

            // The galaxy's strength factor scales the result, truncated to int.
            fleetStrength = (int)(fleetStrength * Level.galaxy.revenantAttackStrength);
            // make fleet...
            if (titan != null)
            {
                // Each tier buys while strength exceeds its own score plus one of every smaller
                // class and two frigates. Example: titan 100, battleship 50, cruiser 20, frigate
                // 10, strength 300 buys 2 titans (300, 200 > 190), 1 battleship (100 >= 90), 1
                // cruiser (50 >= 40), then 3 frigates from the remaining 30. The titan test is
                // strict; the others allow equality.
                while (fleetStrength > abhartach + draugr + phantom + spectre * 2)
                {
                    nabhartach++;
                    fleetStrength -= abhartach;
                }
            }
            if (battleship != null)
            {
                while (fleetStrength >= draugr + phantom + spectre * 2)
                {
                    ndraugr++;
                    fleetStrength -= draugr;
                }
            }
            if (cruiser != null)
            {
                while (fleetStrength >= phantom + spectre * 2)
                {
                    nphantom++;
                    fleetStrength -= phantom;
                }
            }
            if (frigate != null)
            {
                while (fleetStrength >= spectre)
                {
                    nspectre++;
                    fleetStrength -= spectre;
                }
            }

            // A fleet always has at least one ship: a single frigate when nothing could be bought.
            if (ndraugr == 0 && nphantom == 0 && nabhartach == 0 && nspectre == 0)
            {
                nspectre = 1;
            }

            // Ships are clones of the refit designs, added smallest class first, and each is
            // flagged to die on bombing a planet.
            List<Ship> s = new List<Ship>();
            for (int q = 0; q < nspectre; q++)
            {
                s.Add(frigate.Clone());
            }
            for (int q = 0; q < nphantom; q++)
            {
                s.Add(cruiser.Clone());
            }
            for (int q = 0; q < ndraugr; q++)
            {
                s.Add(battleship.Clone());
            }
            for (int q = 0; q < nabhartach; q++)
            {
                s.Add(titan.Clone());
            }
            for (int q = 0; q < s.Count; q++)
            {
                s[q].dieOnBombPlanet = true;
            }

            Fleet f = new Fleet(Level.races.Count - 1, 0, s);
            return f;
        }
        /// <summary>
        /// Gives a non-editable ship a fixed Revenant loadout by class. It uses a fresh TechLookup
        /// that ignores class limits and the half-grid cap, and clears the design's attached lists
        /// first so the loadout replaces any previous one. Classes other than Frigate, Cruiser,
        /// Battleship and Titan end up with no parts and keep their original name.
        /// </summary>
        public static void CreateRevenantShip(Ship ship)
        {
            if (ship.shipDesign.editable)
            {
                return;
            }

            System.Random dRand = new System.Random(50184957);

            string sName = ship.name;

            // Built directly rather than taken from the race's cached lookups, so the bypass flags
            // apply only here.
            TechLookup tl = new TechLookup(Level.races[ship.owner], ship.shipClass, false, true);
            ship.shipDesign.modulesAttached = new List<string>();
            ship.shipDesign.modulesAttachedExtra = new List<string>();
            ship.shipDesign.weaponsAttached = new List<string>();
            ship.shipDesign.weaponsAttachedExtra = new List<string>();
            ship.shipDesign.weaponsAttachedFacing = new List<int>();
            ship.shipDesign.weaponsAttachedParts = new List<ModularShipPart>();
            // The cleared lists are pushed to the ship and the stats recomputed before adding
            // parts.
            ship.UpdateModulesAndWeaponsAttached();
            ship.shipDesign.UpdateStats(ship.owner);
            

            // Fixed loadouts are added one by one with no power budget check. Frigates get a
            // damper, a beam and two bombs; Cruisers add armour, a second beam and a fighter.
            if (ship.shipClass == Ship.ShipClass.Frigate)
            {
                sName = "Revenant Spectre";
                ship.AddModule(tl.damperField);

                ship.AddWeapon(tl.beam);
                ship.AddWeapon(tl.bomb);
                ship.AddWeapon(tl.bomb);
            }
            if (ship.shipClass == Ship.ShipClass.Cruiser)
            {
                sName = "Revenant Phantom";
                ship.AddModule(tl.damperField);
                ship.AddModule(tl.armourPlate);

                ship.AddWeapon(tl.beam);
                ship.AddWeapon(tl.beam);
                ship.AddWeapon(tl.fighter);
                ship.AddWeapon(tl.bomb);
                ship.AddWeapon(tl.bomb);
            }
            // Battleships and Titans share the same weapons. Titans carry four armour plates
            // instead of two.
            if (ship.shipClass == Ship.ShipClass.Battleship)
            {
                sName = "Revenant Draugr";
                ship.AddModule(tl.damperField);
                ship.AddModule(tl.reflectionField);
                ship.AddModule(tl.displacementDevice);
                ship.AddModule(tl.armourPlate);
                ship.AddModule(tl.armourPlate);

                ship.AddWeapon(tl.beam);
                ship.AddWeapon(tl.beam);
                ship.AddWeapon(tl.beam);
                ship.AddWeapon(tl.beam);
                ship.AddWeapon(tl.fighter);
                ship.AddWeapon(tl.areaEffect);
                ship.AddWeapon(tl.bomb);
                ship.AddWeapon(tl.bomb);
            }
            if (ship.shipClass == Ship.ShipClass.Titan)
            {
                sName = "Revenant Abhartach";
                ship.AddModule(tl.damperField);
                ship.AddModule(tl.reflectionField);
                ship.AddModule(tl.displacementDevice);
                ship.AddModule(tl.armourPlate);
                ship.AddModule(tl.armourPlate);
                ship.AddModule(tl.armourPlate);
                ship.AddModule(tl.armourPlate);

                ship.AddWeapon(tl.beam);
                ship.AddWeapon(tl.beam);
                ship.AddWeapon(tl.beam);
                ship.AddWeapon(tl.beam);
                ship.AddWeapon(tl.fighter);
                ship.AddWeapon(tl.areaEffect);
                ship.AddWeapon(tl.bomb);
                ship.AddWeapon(tl.bomb);
            }

            // The Revenant name is written to both the ship and its design, and stats are
            // refreshed for the new parts.
            ship.name = sName;
            ship.shipDesign.shipName = sName;

            ship.UpdateModulesAndWeaponsAttached();
            ship.UpdateStats();
        }
    }
}
