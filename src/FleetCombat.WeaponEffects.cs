/*
 * Resolves what happens when a ship's weapon goes off in a hex-grid fleet battle: area hits and
 * the nebulae they react with or spawn, rolled special effects such as paralysis, wormholes and
 * boarding, and the queueing of shots for each ready weapon. FireAllActiveWeapons filters an
 * attacker's weapons against one defender and hands each eligible shot to
 * FleetCombatState.Interrupt as a PreparingToFire state. GetShipTargetsForHexBasedAttack and
 * GetSquaresForWeapon turn a chosen hex into the ships and squares a weapon reaches.
 * CalculateAngleOfAttack supplies the defender-relative bearing that both the damage calls and the
 * shield checks use. State is shared through the partial FleetCombat instance: ships, asteroids,
 * nebulae, explosions, the grid centres, and parallel lists of stasis, dampening and plasma-web
 * links, which the three Update*Effects methods recompute each time a link is added here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Predestination
{
    public partial class FleetCombat : GameScreen
   {
        /// <summary>
        /// Applies one area strike to a list of grid squares. It plays the visuals and sound first,
        /// then damages every live ship square in the area, adding ice and flame gas modifiers. Any
        /// deployable payload (a mine or a cloud) is spawned last. The caller's list is
        /// deduplicated in place along the way.
        /// </summary>
        private void ProcessAreaEffectWeapon(Ship attacker, List<int> squaresBeingAttacked, Weapon weapon)
        {
            // An empty target list ends the call before any sound, explosion, damage or spawn, so
            // a strike that reached nothing leaves no trace.
            if (squaresBeingAttacked.Count == 0)
                return;


            // An AreaEffect weapon flagged noGraphics falls through to the else branch. There the
            // noGraphics test still suppresses explosions, but a launch sound can still play if
            // the weapon carries a deployable.
            if (weapon.type == Weapon.WeaponType.AreaEffect && !weapon.noGraphics )
            {
                for (int i = 0; i < squaresBeingAttacked.Count; i++)
                    explosions.Add(new Explosion(Nebula.NebulaType.OrangeExplosion, squaresBeingAttacked[i]));
            }
            else
            {
                // The launch sound plays once per call, not once per square, for any weapon that
                // carries a deployable.
                if (weapon.deployable != null)                
                    Sound.Play("missile launch");
                

                // A zero-damage non-AreaEffect weapon, such as a pure cloud layer, draws no
                // explosions even though its squares still go through the damage loop below.
                if (weapon.damage > 0 && !weapon.noGraphics)
                {
                    for (int i = 0; i < squaresBeingAttacked.Count; i++)
                        explosions.Add(new Explosion(Nebula.NebulaType.OrangeExplosion, squaresBeingAttacked[i]));
                }
            }
            
            // Explosions above were made per list entry before this step. From here on each square
            // appears once, so the deployable loop creates one nebula per distinct square and
            // ProcessMineLaunch gets the deduplicated list.
            Shared.SortAndRemoveDuplicates(squaresBeingAttacked);
            
            // Hits are counted per ship square, not per ship. A live ship with three of its
            // squares inside the area is attacked three times, and ships in any state other than
            // Alive are skipped.
            for (int i = 0; i < ships.Count; i++)
            {
                if (ships[i].state == Ship.ShipState.Alive)
                {
                    for (int j = 0; j < ships[i].squares.Count; j++)
                    {
                        // Contains is a linear scan of the attacked list, so this costs ships ×
                        // ship squares × area size comparisons.
                        if (squaresBeingAttacked.Contains(ships[i].squares[j]))
                        {
                           
                            // The weapon's firing cost from the attacker to this square is passed
                            // to Attack as its facing argument. A square that is the attacker's
                            // own centre (the attacker caught in its own blast) is forced to 0.
                            int facingAttacker = weapon.FiringCost(ships[i].squares[j], attacker);
                            if (ships[i].squares[j] == attacker.centreSquare)
                                facingAttacker = 0;

                            bool icy =false;
                            bool flamey =false;
                            // Every nebula is scanned. One square can be both icy and flamey, in
                            // which case the damage is halved and the flame bonus hit still fires.
                            for (int d = 0; d < nebulae.Count; d++)
                            {
                                if (nebulae[d].type == Nebula.NebulaType.FlameGas)
                                {
                                    if (nebulae[d].squaresCovered.Contains(ships[i].squares[j]))
                                    {
                                       flamey = true;
                                    }
                                }
                                if (nebulae[d].type == Nebula.NebulaType.IceCloud)
                                {
                                    if (nebulae[d].squaresCovered.Contains(ships[i].squares[j]))
                                    {
                                        icy = true;
                                    }
                                }

                            }
                            
                            // Passed as the last argument of Attack. It is 0.5 when the square
                            // lies inside any ice cloud and 1 otherwise, with no stacking for
                            // overlapping clouds.
                            float icyMod = 1 ;
                            if (icy)
                                icyMod = .5f;
                                                       
                            
                            // The bearing depends only on the two ships' centre squares, so every
                            // square of the same ship gets the same angle.
                            float attackAngle = CalculateAngleOfAttack(attacker, ships[i]);
                            ships[i].Attack(attacker, weapon, facingAttacker, attackAngle, false, false, icyMod);



                            
                            // Flame gas adds a second hit on top of the normal one. A fresh
                            // circle-arc Beam of range 2 with the weapon's damage truncated to an
                            // int (12.7 becomes 12) is applied with no attacker, facing argument 0
                            // and angle -1000. It also makes its own explosion and sound on this
                            // square.
                            if (flamey )
                            {
                                int facingAttacker2 = 0;
                                Weapon babyBomb = new Weapon();
                                babyBomb.SetType(Weapon.WeaponType.Beam);
                                babyBomb.arc = Weapon.WeaponArc.Circle;
                                babyBomb.name = "Amplified Explosion";
                                babyBomb.description = "";
                                babyBomb.range = 2;
                                babyBomb.SetDamage((int)weapon.damage);

                                ships[i].Attack(null, babyBomb, facingAttacker2, -1000);

                            
                                explosions.Add(new Explosion(Nebula.NebulaType.OrangeExplosion, ships[i].squares[j]));
                                Sound.Play("ionstrike");
                            }

                        }
                    }
                }
            }




            // Deployables are spawned only after all damage is dealt, so clouds created by this
            // strike do not count as ice or flame for its own hits.
            if (weapon.deployable != null)
            {
                Deployable d = weapon.deployable;
                if (d != null)
                {
                    // A mine payload is launched once with the whole square list. The per-square
                    // loop below still runs, but a Mine type matches none of its branches.
                    if (d.type == Weapon.WeaponSpawn.Mine)                    
                        ProcessMineLaunch(attacker, squaresBeingAttacked, weapon);
                    
                    // Each remaining spawn type makes one nebula of the matching NebulaType
                    // centred on each distinct attacked square, with 1 as the last argument of
                    // CreateNebula.
                    for (int i = 0; i < squaresBeingAttacked.Count; i++)
                    {
                        if (d.type == Weapon.WeaponSpawn.IonStorm)
                        {

                            Vector3 loc = centres[attacker.centreSquare].Position;
                            CreateNebula(Nebula.NebulaType.IonStorm, squaresBeingAttacked[i], 1);
                        }

                        if (d.type == Weapon.WeaponSpawn.GravityWell)
                        {      
                           Vector3 loc = centres[attacker.centreSquare].Position;
                            CreateNebula(Nebula.NebulaType.GravityWell, squaresBeingAttacked[i], 1);
                        }

                        if (d.type == Weapon.WeaponSpawn.FlameGas)
                        {
                            Vector3 loc = centres[attacker.centreSquare].Position;
                            CreateNebula(Nebula.NebulaType.FlameGas, squaresBeingAttacked[i], 1);
                        }
                        if (d.type == Weapon.WeaponSpawn.DustCloud)
                        {
                            Vector3 loc = centres[attacker.centreSquare].Position;
                            CreateNebula(Nebula.NebulaType.DustCloud, squaresBeingAttacked[i], 1);
                        }
                        if (d.type == Weapon.WeaponSpawn.IceCloud)
                        {
                            Vector3 loc = centres[attacker.centreSquare].Position;
                            CreateNebula(Nebula.NebulaType.IceCloud, squaresBeingAttacked[i], 1);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Rolls and applies each special effect of a weapon to each listed target, then runs the
        /// shield or mobility gate and, where it passes, boarding and the effects that need
        /// contact. The boarding part runs once per non-None, non-DestroyPlanet effect entry per
        /// target. A weapon with two such effects and marines therefore fights two boarding actions
        /// on each target.
        /// </summary>
        private void ProcessWeaponSpecialEffects(Ship attacker, Random rand, Weapon weapon, List<Ship> shipsToUseSpecialOn)
        {
            // effect, effectChance and effectStrength are parallel lists read at the same index.
            // The chance and strength lists must be at least as long as effect.
            for (int i = 0; i < weapon.effect.Count; i++)
            {
               

                Weapon.WeaponSpecialEffect type = weapon.effect[i];
                float chance = weapon.effectChance[i];


                int strength = weapon.effectStrength[i];
                // DestroyPlanet and None both skip the whole per-target body, including the shield
                // gate and boarding.
                if (type == Weapon.WeaponSpecialEffect.DestroyPlanet)
                {
                }

                else if (type != Weapon.WeaponSpecialEffect.None)
                {
                    for (int j = 0; j < shipsToUseSpecialOn.Count; j++)
                    {
                        Ship target = shipsToUseSpecialOn[j];
                      
                        // A missiles-only weapon skips any target that is neither flagged missile
                        // nor of Missile class.
                        if (target.missile == false && target.shipClass != Ship.ShipClass.Missile &&  weapon.CanOnlyFireAtMissiles)    
                            continue;

                        // A missiles-and-fighters weapon skips targets that are not missiles and
                        // not drones. The drone flag is what stands for a fighter here.
                        if (target.missile == false && target.shipClass != Ship.ShipClass.Missile && target.drone==false && weapon.CanOnlyFireAtMissilesAndFighters)
                            continue;
                         
                        //these always land.
                        bool always = false;
                        // A positive chance is compared with a roll in [0,1): with chance 0.25, a
                        // roll of 0.1 lands and a roll of 0.4 does not. A chance of 0 or below
                        // always lands.
                        if (chance > 0)
                        {
                            float shot = (float)rand.NextDouble();
                            if (shot < chance)
                                always = true;
                        }
                        else
                            always = true;

                        if (always)
                        {
                            if (type == Weapon.WeaponSpecialEffect.Paralyze)
                            {
                                // Paralysis only ever raises the remaining turns. A target already
                                // paralyzed for 5 turns hit with strength 3 keeps 5 and gets no
                                // message.
                                if (target.paralyzed < strength)
                                {
                                    target.paralyzed = strength;
                                    MainUI.damageNumbers.Add(new DamageNumber(instance.centres[target.centreSquare].Position, "Engines Disabled\n(" + target.paralyzed + " turns)", DamageNumber.DamageType.MessagePurple, Shared.cameraFleet));
                                }
                                // All three link recalculations run after the paralysis change,
                                // because a changed paralysis count can alter the results of those
                                // passes.
                                UpdateStasisEffects();
                                UpdateDampeningEffects();
                                UpdatePlasmaWebEffects();
                            }


                            if (type == Weapon.WeaponSpecialEffect.TeleportRandom)
                            {
                                MainUI.damageNumbers.Add(new DamageNumber(instance.centres[target.centreSquare].Position, "Wormhole!", DamageNumber.DamageType.MessagePurple, Shared.cameraFleet));
                                bool tryAgain = true;
                                int newSpot = -1;
                                int loops = 0;
                                while (tryAgain)
                                {
                                    // Random.Next excludes its upper bound, so x falls in [4,
                                    // numGridsx-6] and y in [4, numGridsy-6], keeping a border of
                                    // at least four squares. The index is row-major: x + y ×
                                    // width.
                                    int randx = rand.Next(4, numGridsx - 5);
                                    int randy = rand.Next(4, numGridsy - 5);
                                    newSpot = randx + randy * numGridsx;
                                    List<int> squares = target.Squares(target.facing, newSpot, false);

                                    // Only the chosen centre square is tested against live ships
                                    // and asteroids. A spot is rejected if any live ship or any
                                    // asteroid covers it.
                                    tryAgain = false;
                                    for (int k = 0; k < ships.Count; k++)
                                    {
                                        if (ships[k].state == Ship.ShipState.Alive)
                                            if (ships[k].squares.Contains(newSpot))
                                                tryAgain = true;
                                    }
                                    for (int k = 0; k < asteroids.Count; k++)
                                    {
                                        if (asteroids[k].squares.Contains(newSpot))
                                            tryAgain = true;
                                    }

                                    // Only failed attempts are counted. The search gives up once
                                    // the 21st candidate in a row is rejected.
                                    if (tryAgain)
                                        loops++;

                                    if (loops > 20)
                                        tryAgain = false;
                                }
                                if (loops > 20)
                                    MainUI.damageNumbers.Add(new DamageNumber(instance.centres[target.centreSquare].Position, "Wormhole Failed!", DamageNumber.DamageType.MessagePurple, Shared.cameraFleet));
                                else
                                {
                                    // The wormhole message is added at the old centre before Move
                                    // and again at the new centre after it, so both ends show a
                                    // marker.
                                    MainUI.damageNumbers.Add(new DamageNumber(instance.centres[target.centreSquare].Position, "Wormhole!", DamageNumber.DamageType.MessagePurple, Shared.cameraFleet));
                                    target.Move(newSpot);
                                    MainUI.damageNumbers.Add(new DamageNumber(instance.centres[target.centreSquare].Position, "Wormhole!", DamageNumber.DamageType.MessagePurple, Shared.cameraFleet));

                                }
                            }


                            if (type == Weapon.WeaponSpecialEffect.SpinRandomly)
                            {
                                MainUI.damageNumbers.Add(new DamageNumber(instance.centres[target.centreSquare].Position, "Ship Spun!", DamageNumber.DamageType.MessagePurple, Shared.cameraFleet));
                                // The old facing is kept and a new facing in 0–5 is drawn until it
                                // differs, so the ship always ends up pointing a different way.
                                int loops = target.facing;
                                while (target.facing == loops)
                                    target.facing = rand.Next(0, 6);
                            }

                            if (type == Weapon.WeaponSpecialEffect.Psionic)
                            {
                                
                                // The roll picks one of three outcomes by thirds: engines below
                                // 0.33, weapons below 0.66, shields otherwise. For a target with
                                // no shields the roll is redrawn until it is below 0.66, so only
                                // the engine and weapon outcomes can happen.
                                double roll = rand.NextDouble();
                                if (target.shields == null || target.shields.Count == 0)
                                {
                                    while (roll >= 0.66f)
                                        roll = rand.NextDouble();
                                }
                                if (roll < 0.33f)
                                {
                                    // Like Paralyze, this takes the larger of the current and new
                                    // values instead of adding to them.
                                    target.paralyzed = Math.Max(target.paralyzed, strength);
                                    MainUI.damageNumbers.Add(new DamageNumber(instance.centres[target.centreSquare].Position, "Engines Disabled\n(" + strength + " Turns)!", DamageNumber.DamageType.MessagePurple, Shared.cameraFleet));
                                    target.UpdateStats();
                                }
                                else if (roll < 0.66f)
                                {
                                    for (int k = 0; k < target.weapons.Count; k++)
                                    {
                                        // Each of the target's weapons has its cooldown raised to
                                        // at least strength turns, which is how the weapons are
                                        // disabled.
                                        target.weapons[k].cooldownLeft = Math.Max(target.weapons[k].cooldownLeft, strength);
                                    }
                                    MainUI.damageNumbers.Add(new DamageNumber(instance.centres[target.centreSquare].Position, "Weapons Disabled\n(" + strength + " Turns)!", DamageNumber.DamageType.MessagePurple, Shared.cameraFleet));
                                    target.UpdateStats();



                                }
                                else
                                {
                                    // The shield outage uses the larger value as well, so a
                                    // shorter psionic hit never shortens an outage already in
                                    // place.
                                    target.shieldsDownForTurns = Math.Max(target.shieldsDownForTurns, strength);
                                    MainUI.damageNumbers.Add(new DamageNumber(instance.centres[target.centreSquare].Position, "Shields Disabled\n(" + strength + " Turns)!", DamageNumber.DamageType.MessagePurple, Shared.cameraFleet));
                                    target.UpdateStats();
                                }
                            }
                            if (type == Weapon.WeaponSpecialEffect.PlasmaWeb)
                            {
                               
                                // These four lists are parallel, one entry per active web link:
                                // weapon, emitter, target and amount must be appended together so
                                // indexes stay aligned for UpdatePlasmaWebEffects.
                                webeningWeaponsActive.Add(weapon);
                                webeningWeaponsEmitter.Add(attacker);
                                webeningWeaponsTarget.Add(target);
                                webeningWeaponsAmount.Add(strength);
                                // The emitting weapon is disabled while its link is in place.
                                // FireAllActiveWeapons skips disabled weapons, so it cannot be
                                // queued to fire again.
                                weapon.disabled = true;

                                UpdateStasisEffects();
                                UpdateDampeningEffects();
                                UpdatePlasmaWebEffects();
                                MainUI.damageNumbers.Add(new DamageNumber(instance.centres[target.centreSquare].Position, "Disintegrating!", DamageNumber.DamageType.MessagePurple, Shared.cameraFleet));
                            }
                            if (type == Weapon.WeaponSpecialEffect.StasisField)
                            {
                                
                                // Same parallel-list layout as the web links, read by
                                // UpdateStasisEffects. The weapon is likewise disabled.
                                stasisWeaponsActive.Add(weapon);
                                stasisWeaponsEmitter.Add(attacker);
                                stasisWeaponsTarget.Add(target);
                                stasisWeaponsAmount.Add(strength);
                                weapon.disabled = true;

                                UpdateStasisEffects();
                                UpdateDampeningEffects();
                                UpdatePlasmaWebEffects();
                            
                                MainUI.damageNumbers.Add(new DamageNumber(instance.centres[target.centreSquare].Position, "In Stasis", DamageNumber.DamageType.MessagePurple, Shared.cameraFleet));
                            }
                            if (type == Weapon.WeaponSpecialEffect.Slow)
                            {
                                // Immobilised is read before and after the dampening
                                // recalculation. A newly immobilised target gets both messages. A
                                // target already immobilised before and after gets neither. Any
                                // other target gets only the slowed message.
                                bool previouslyImmoble = target.immobilised;
                                
                                // Dampening links follow the same four-list layout as stasis and
                                // web links.
                                dampeningWeaponsActive.Add(weapon);
                                dampeningWeaponsEmitter.Add(attacker);
                                dampeningWeaponsTarget.Add(target);
                                dampeningWeaponsAmount.Add(strength);
                                weapon.disabled = true;

                                UpdateStasisEffects();
                                UpdateDampeningEffects();
                                UpdatePlasmaWebEffects();
                                if (target.immobilised && previouslyImmoble == false)
                                    MainUI.damageNumbers.Add(new DamageNumber(instance.centres[target.centreSquare].Position, "Immobilised!", DamageNumber.DamageType.MessagePurple, Shared.cameraFleet));
                                if (target.immobilised && previouslyImmoble == true)
                                { }
                                else
                                    MainUI.damageNumbers.Add(new DamageNumber(instance.centres[target.centreSquare].Position, "Slowed by " + strength, DamageNumber.DamageType.MessageWhite, Shared.cameraFleet));
                            }

                            if (type == Weapon.WeaponSpecialEffect.DetonateMissile)
                            {
                                if (target.missile)
                                {
                                    // If the missile owner's race has enableMissileNeuralCircuits,
                                    // detonation is blocked and only a message is shown.
                                    if (Level.races[target.owner].enableMissileNeuralCircuits)
                                    {
                                        MainUI.damageNumbers.Add(new DamageNumber(instance.centres[target.centreSquare].Position, "ECM Countered", DamageNumber.DamageType.MessageWhite, Shared.cameraFleet));
                                    }
                                    else
                                    {
                                        target.Explode();
                                        MainUI.damageNumbers.Add(new DamageNumber(instance.centres[target.centreSquare].Position, "Missile Destroyed", DamageNumber.DamageType.MessagePurple, Shared.cameraFleet));
                                    }
                                }
                            }
                            
                            if (type == Weapon.WeaponSpecialEffect.DetonateUnfiredMissile)
                            {
                                // Every bomb or missile launcher on the target that still has ammo
                                // detonates one round against its own ship, unless the owner's
                                // race has missile neural circuits. Each launcher loses at most
                                // one round per effect.
                                for (int k = 0; k < target.weapons.Count; k++)
                                {
                                    if (target.weapons[k].type == Weapon.WeaponType.Bomb)
                                    {
                                        if (target.weapons[k].ammo > 0)
                                        {
                                            if (Level.races[target.owner].enableMissileNeuralCircuits)
                                            {
                                                MainUI.damageNumbers.Add(new DamageNumber(instance.centres[target.centreSquare].Position, "ECM Countered", DamageNumber.DamageType.MessageWhite, Shared.cameraFleet));
                                            }
                                            else
                                            {
                                                explosions.Add(new Explosion(Nebula.NebulaType.RedExplosion, target.centreSquare, 1, false ));
                                                Weapon w = new Weapon();
                                                // A detonated bomb hits its carrier for a tenth of
                                                // its listed damage through a throwaway range-0
                                                // AreaEffect weapon. A bomb of damage 50 deals 5.
                                                w.damage = target.weapons[k].damage/10f;
                                                w.type = Weapon.WeaponType.AreaEffect;
                                                w.range = 0;
                                                w.arc = Weapon.WeaponArc.Circle;
                                               
                                                target.Attack(target, w, 0, -1000);
                                                target.weapons[k].ammo -= 1;
                                                MainUI.damageNumbers.Add(new DamageNumber(instance.centres[target.centreSquare].Position, target.weapons[k].name + "\nDetonated", DamageNumber.DamageType.MessagePurple, Shared.cameraFleet));
                                            }
                                        } 
                                    }
                                    else
                                    if (target.weapons[k].type == Weapon.WeaponType.DumbMissile || target.weapons[k].type == Weapon.WeaponType.DumbTrackerMissile ||
                                        target.weapons[k].type == Weapon.WeaponType.SmartMissile || target.weapons[k].type == Weapon.WeaponType.SmartTrackerMissile)
                                    {
                                        if (target.weapons[k].ammo > 0)
                                        {
                                            if (Level.races[target.owner].enableMissileNeuralCircuits)
                                            {
                                                MainUI.damageNumbers.Add(new DamageNumber(instance.centres[target.centreSquare].Position, "ECM Countered", DamageNumber.DamageType.MessageWhite, Shared.cameraFleet));
                                            }
                                            else
                                            {
                                                explosions.Add(new Explosion(Nebula.NebulaType.GreenExplosion, target.centreSquare, 1, false));
                                                // A missile launcher detonates its full warhead, as
                                                // built for the target's owner, on the target
                                                // itself.
                                                target.Attack(target, target.weapons[k].warhead(target.owner), 0, -1000);
                                                target.weapons[k].ammo -= 1;
                                                MainUI.damageNumbers.Add(new DamageNumber(instance.centres[target.centreSquare].Position, target.weapons[k].name + "\nDetonated", DamageNumber.DamageType.MessagePurple, Shared.cameraFleet));
                                            }
                                        } 
                                    }
                                }
                                
                                if (chance > 0)
                                {
                                    float shot = (float)rand.NextDouble();
                                    if (shot > chance)
                                        always = true;
                                }
                                else
                                    always = true;
                                    
                            }
                            // Gravity only acts on a target that is already immobilised.
                            // ProcessGravityWeapon receives the effect strength.
                            if (type == Weapon.WeaponSpecialEffect.Gravity)
                            {
                                if (target.immobilised)
                                {
                                    ProcessGravityWeapon(attacker, target, strength);

                                }
                            }
                        }

                        // couldBoard decides whether the contact effects below apply.
                        // shieldsGripping serves as the general blocking flag for both the shield
                        // test and the mobility test.
                        bool couldBoard = false;
                        bool shieldsGripping = false;

                        // Boarding and other contact effects need the shield facing the attacker
                        // to be down; shieldsGripping becomes true if any shield on that side
                        // still has HP left.
                        if (weapon.requiresShieldDown)
                        {
                            if (target.shields != null && target.shields.Count > 0)
                            {
                                // The bearing from CalculateAngleOfAttack selects the shields
                                // covering the side that faces the attacker, and any of them with
                                // HP left blocks contact.
                                float attackAngle = CalculateAngleOfAttack(attacker, target);
                                List<Shield> shields = target.GetShieldByAngle(attackAngle);
                                for (int k = 0; k < shields.Count; k++)
                                {
                                    if (shields[k].currentHP > 0)
                                        shieldsGripping = true;
                                }
                            }
                            if (shieldsGripping)
                                MainUI.damageNumbers.Add(new DamageNumber(instance.centres[target.centreSquare].Position, "Facing Shield\nStill Up!", DamageNumber.DamageType.MessageWhite, Shared.cameraFleet));
                        }



                        else if (weapon.requiresImmobilised && ((target.immobilised == false && target.speed > 0 && !(target.paralyzed > 0))))
                        {
                            // Mobile means not immobilised, speed above 0 and not paralyzed. Such
                            // a target blocks the effect, and the weapon is reset on the attacker.
                            shieldsGripping = true;
                            MainUI.damageNumbers.Add(new DamageNumber(instance.centres[target.centreSquare].Position, "Target Ship\nStill Mobile!", DamageNumber.DamageType.MessageWhite, Shared.cameraFleet));
                            weapon.Reset(attacker);
                        }

                        if (!shieldsGripping)
                        {



                            
                            //commando

                            if (weapon.marines > 0 || weapon.teleportMarines > 0)
                            {
                                // Both marine counts are pooled into one boarding party size.
                                int numberOfCommandos = weapon.marines + weapon.teleportMarines;

                                //attacking marines

                                List<CrewMember> marines = new List<CrewMember>();
                                // marines holds the whole party for the fight, including crew.
                                // marines2 keeps only those drawn from the marine roster, so they
                                // can be handed back after a win.
                                List<CrewMember> marines2 = new List<CrewMember>();
                                if (attacker.marines!=null && attacker.marines.crewList.Count > 0)
                                {
                                    int loopToSize = Math.Min(numberOfCommandos, attacker.marines.crewList.Count);
                                    for (int k = 0; k < loopToSize; k++)
                                    {
                                        // Members are drawn at random without replacement: each
                                        // pick is removed from the attacker's roster, so the party
                                        // never holds the same member twice.
                                        CrewMember cm = attacker.marines.crewList[rand.Next(0, attacker.marines.crewList.Count)];
                                        marines.Add(cm);
                                        marines2.Add(cm);
                                        attacker.marines.crewList.Remove(cm);
                                    }
                                }
                                List<CrewMember> crewNotMarines = new List<CrewMember>();
                                if (attacker.crew != null && attacker.crew.crewList.Count > 0)
                                {
                                    // Any shortfall left after the marine roster is filled from
                                    // the ordinary crew. With a party of 5 and 3 marines
                                    // available, up to 2 crew are added. They are tracked in
                                    // crewNotMarines.
                                    int loopToSize = Math.Min(numberOfCommandos - marines.Count, attacker.crew.crewList.Count);
                                    for (int k = 0; k < loopToSize; k++)
                                    {
                                        CrewMember cm = attacker.crew.crewList[rand.Next(0, attacker.crew.crewList.Count)];
                                        marines.Add(cm);
                                        crewNotMarines.Add(cm);
                                        attacker.crew.crewList.Remove(cm);

                                    }
                                }

                                //defending marines

                                List<CrewMember> defendersMarines = new List<CrewMember>();
                                // Defenders are the target's marines, if it has a roster, plus all
                                // of its crew. Both are copied into a local list, so losses in the
                                // fight below do not change the target's rosters directly.
                                if (target.marines!=null)
                                    defendersMarines.AddRange(target.marines.crewList);
                                defendersMarines.AddRange(target.crew.crewList);

                                int attack = 0;
                                int defend = 0;

                                // With no party drawn, the fight is skipped and couldBoard stays
                                // false. The later always branch is an else of the marine test, so
                                // it is not reached either.
                                if (marines.Count > 0)
                                {
                                    // The attack score adds the owner race's tech and race
                                    // ground-combat bonuses, the ship's marine bonus and twice the
                                    // party's average level, truncated to an int.
                                    attack += Level.races[attacker.owner].groundCombatBonusTech;
                                    attack += Level.races[attacker.owner].groundCombatBonusRace;
                                    attack += attacker.marineBonus;

                                    float averageLevelAttackers = 0;
                                    for (int k = 0; k < marines.Count; k++)
                                    {
                                        averageLevelAttackers += marines[k].level;
                                    }
                                    averageLevelAttackers /= marines.Count;


                                    // Average levels 3, 4 and 4 give 3.67, truncated to 3, so the
                                    // level adds 6 to the attack score.
                                    attack += ((int)averageLevelAttackers) * 2;



                                    defend += Level.races[target.owner].groundCombatBonusTech;
                                    defend += Level.races[target.owner].groundCombatBonusRace;
                                    defend += target.marineBonus;

                                    float averageLevelDefenders = 0;
                                    for (int k = 0; k < defendersMarines.Count; k++)
                                    {
                                        averageLevelDefenders += defendersMarines[k].level;
                                    }
                                    averageLevelDefenders /= defendersMarines.Count;

                                    defend += ((int)averageLevelDefenders) * 2;

                                    // A warlord defender adds 15. A defensive race attacked by a
                                    // non-defensive one adds another 15. A Takeover effect adds 10
                                    // more, so capturing a ship is harder than other boarding.
                                    if (Level.races[target.owner].warlord)
                                        defend += 15;
                                    if (Level.races[target.owner].archetype == Race.Archetype.Defensive && Level.races[attacker.owner].archetype != Race.Archetype.Defensive)
                                        defend += 15;
                                    if (type == Weapon.WeaponSpecialEffect.Takeover)
                                        defend += 10;



                                    int marineThing = 0;
                                    int marineThing2 = 0;
                                    int marinesAtStartAttack = marines.Count;
                                    int marinesAtStartDefend = defendersMarines.Count;
                                    // Each round removes the first member of the losing side, and
                                    // fighting goes on until one side is empty, so exactly one
                                    // side always ends with members left.
                                    while (marines.Count > 0 && defendersMarines.Count > 0)
                                    {
                                        // Each side rolls in [score-30, score+29], since the upper
                                        // bound is excluded. Only a strictly higher attack roll
                                        // wins, so ties go to the defender. Scores 20 against 35
                                        // give ranges [-10,49] and [5,64].
                                        int randAttack = rand.Next(attack - 30, attack + 30);
                                        int randDefend = rand.Next(defend - 30, defend + 30);
                                        if (randAttack > randDefend)
                                        {
                                            defendersMarines.RemoveAt(0);
                                            marineThing++;
                                        }
                                        else
                                        {
                                            marines.RemoveAt(0);
                                            marineThing2++;
                                        }
                                    }
                                    // On a win the target's crew list is replaced by a new empty
                                    // list. The drawn marines are returned to the attacker's
                                    // marine roster, and the drawn ordinary crew become the
                                    // target's whole crew.
                                    if (marines.Count > 0)
                                    {
                                        couldBoard = true;
                                        target.crew.crewList = new List<CrewMember>();
                                        int startingValue = 0;
                                        if (type == Weapon.WeaponSpecialEffect.Takeover)
                                        { startingValue = target.crew.maxCrewSize; }
                                        for (int k = 0; k < marines2.Count; k++)
                                        {
                                            attacker.marines.AddCrewMember(marines2[k]);
                                        }
                                        for (int k = 0; k < crewNotMarines.Count; k++)
                                        {
                                            target.crew.AddCrewMember(crewNotMarines[k]);
                                        }
                                    }



                                    // Defenders remain only when the party was wiped out, so these
                                    // messages appear only after a failed boarding and report how
                                    // many defenders fell first.
                                    if (marineThing > 0 && defendersMarines.Count > 0)
                                        MainUI.damageNumbers.Add(new DamageNumber(instance.centres[target.centreSquare].Position, marineThing + " Enemy\nMarines Killed!", DamageNumber.DamageType.MessageBlue, Shared.cameraFleet));
                                    if (marineThing == 0 && defendersMarines.Count > 0)
                                        MainUI.damageNumbers.Add(new DamageNumber(instance.centres[target.centreSquare].Position, "No Enemy\nMarines Killed", DamageNumber.DamageType.MessageWhite, Shared.cameraFleet));

                                }
                            
                            }

                            else if (always)
                            {
                                // Weapons without marines reach the contact effects whenever the
                                // earlier roll landed and no gate blocked them.
                                couldBoard = true;
                            }

                            if (couldBoard)
                            {
                                if (type == Weapon.WeaponSpecialEffect.Communications)
                                {
                                    // The scrambled computer hands the target to AI control for
                                    // strength turns.
                                    target.ai = true;
                                    target.aiTurns = strength;
                                    MainUI.damageNumbers.Add(new DamageNumber(instance.centres[target.centreSquare].Position, "Computer Scrambled!", DamageNumber.DamageType.MessagePurple, Shared.cameraFleet));
                                }

                                if (type == Weapon.WeaponSpecialEffect.Destroy)
                                {
                                    target.Explode();
                                    MainUI.damageNumbers.Add(new DamageNumber(instance.centres[target.centreSquare].Position, "Drive Destroyed!", DamageNumber.DamageType.MessagePurple, Shared.cameraFleet));
                                }

                                if (type == Weapon.WeaponSpecialEffect.Propulsion)
                                {
                                    // Unlike Paralyze and Psionic, this overwrites the paralysis
                                    // count, so it can lower an existing longer count.
                                    target.paralyzed = strength;
                                    MainUI.damageNumbers.Add(new DamageNumber(instance.centres[target.centreSquare].Position, "Engines Damaged!", DamageNumber.DamageType.MessagePurple, Shared.cameraFleet));
                                }
                                
                                if (type == Weapon.WeaponSpecialEffect.KillCrew)
                                {
                                    if (target.crew.crewList.Count > 0)
                                    {
                                        // One crew member is removed per hit. An already empty
                                        // crew only produces the all-dead message.
                                        target.crew.RemoveOneCrewman();
                                        MainUI.damageNumbers.Add(new DamageNumber(instance.centres[target.centreSquare].Position, "1 Crew Killed!", DamageNumber.DamageType.MessagePurple, Shared.cameraFleet));
                                    }
                                    else
                                        MainUI.damageNumbers.Add(new DamageNumber(instance.centres[target.centreSquare].Position, "All Crew Dead!", DamageNumber.DamageType.MessagePurple, Shared.cameraFleet));
                                }

                                if (type == Weapon.WeaponSpecialEffect.Takeover)
                                {
                                    bool reallySelfDestructed = false;
                                    // A race with self-destruct enabled never loses the ship to
                                    // capture. Half the time it explodes at once, otherwise a
                                    // countdown starting at 0 with size 1 is set. Both paths mark
                                    // the ship as self-destructed, so the ownership change below
                                    // is skipped.
                                    if (Level.races[target.owner].enableSelfDestruct)
                                    {
                                            float selfdestructRisk = .5f;
                                            // This roll uses Shared.random, not the rand passed
                                            // in, so it is not tied to the caller's random
                                            // sequence.
                                            if (Shared.random.NextDouble() < selfdestructRisk)
                                            {
                                                reallySelfDestructed = true;
                                                target.Explode();
                                                MainUI.damageNumbers.Add(new DamageNumber(instance.centres[target.centreSquare].Position, "Self-Destruct!", DamageNumber.DamageType.MessagePurple, Shared.cameraFleet));
                                            }
                                            else
                                            {
                                                target.selfdestructing = true;
                                                target.selfdestructCountdown = 0;
                                                target.selfdestructSize = 1;
                                                reallySelfDestructed = true;
                                                MainUI.damageNumbers.Add(new DamageNumber(instance.centres[target.centreSquare].Position, "Self-Destruct!", DamageNumber.DamageType.MessagePurple, Shared.cameraFleet));
                                            }
                                    }
                                    if (reallySelfDestructed == false)
                                    {
                                        // The captured ship takes the attacker's owner and AI
                                        // setting. Strength 0 also leaves it paralyzed for 1000
                                        // turns, and strength 1 forces AI control regardless of
                                        // the attacker.
                                        target.owner = attacker.owner;
                                        target.ai = attacker.ai;
                                        MainUI.damageNumbers.Add(new DamageNumber(instance.centres[target.centreSquare].Position, "Ship Captured!", DamageNumber.DamageType.MessagePurple, Shared.cameraFleet));
                                        if (strength == 0)
                                            target.paralyzed = 1000;
                                        if (strength == 1)
                                            target.ai = true;
                                    }
                                }

                                if (type == Weapon.WeaponSpecialEffect.Weapons)
                                {
                                    MainUI.damageNumbers.Add(new DamageNumber(instance.centres[target.centreSquare].Position, "Weapons Disabled", DamageNumber.DamageType.MessagePurple, Shared.cameraFleet));
                                    // Every weapon on the target is disabled, which also keeps
                                    // FireAllActiveWeapons from queueing any of them.
                                    for (int k = 0; k < target.weapons.Count; k++)
                                        target.weapons[k].disabled = true;
                                }
                            }
                        }
                    }
                }
              
            }
        }
        
        /// <summary>
        /// Queues one PreparingToFire interrupt for each of the attacker's weapons that is ready,
        /// enabled, in range and not blocked by the defender's shields, mobility, planet status or
        /// missile-only targeting.
        /// </summary>
        private void FireAllActiveWeapons(Ship attacker, Ship defender)
        {
            // Shots are only queued while combat is in its idle internal state, so a call made
            // during another firing sequence does nothing.
            if (State.state != FleetCombatState.FleetCombatStateInternal.None)
                return;
               

            if (defender.state != Ship.ShipState.Alive)
                return;

            for (int i = 0; i < attacker.weapons.Count; i++)
            {
                // CanFire, the disabled flag and InRange must all pass before the blocking checks
                // are even evaluated.
                if (attacker.weapons[i].CanFire())
                {
                    Weapon w = attacker.weapons[i];
                    if (!w.disabled && w.InRange(attacker,defender))
                    {
                        // shieldsGripping is used as a general block flag here. It is set by a
                        // facing shield with HP left, a mobile target for an immobilise-only
                        // weapon, a planet hit by a non-bomb weapon, or a non-missile hit by a
                        // missiles-only weapon.
                        bool shieldsGripping = false;
                        if (w.requiresShieldDown)
                        {
                            if (defender.shields != null && defender.shields.Count > 0)
                            {
                                float attackAngle = CalculateAngleOfAttack(attacker, defender);
                                List<Shield> shields = defender.GetShieldByAngle(attackAngle);
                                for (int j = 0; j < shields.Count; j++)
                                {
                                    if (shields[j].currentHP > 0)
                                        shieldsGripping = true;
                                }
                            }
                        }
                        if (w.requiresImmobilised && ((defender.immobilised == false && defender.speed > 0 && !(defender.paralyzed > 0))))
                        {
                            shieldsGripping = true;
                        }
                        if (defender.isPlanet && !w.canBeUsedAsBomb)
                            shieldsGripping = true;

                        if (w.CanOnlyFireAtMissiles && !defender.missile)
                            shieldsGripping = true;

                        // An undiscovered cloaked defender clears every block above, so each ready
                        // in-range weapon is queued against it.
                        if (defender.cloaked && !defender.discovered)
                            shieldsGripping = false;

                        if (!shieldsGripping)
                        {
                            // Each eligible weapon gets its own state object that carries the
                            // attacker, the defender and the weapon, and
                            // FleetCombatState.Interrupt receives it.
                            FleetCombatState fcs = new FleetCombatState(FleetCombatState.FleetCombatStateInternal.PreparingToFire);
                            fcs.shipAttacking = attacker;
                            fcs.shipBeingAttacked = defender;
                            fcs.weaponBeingFired = w;
                            FleetCombatState.Interrupt(fcs);
                        }
                        
                    }
                }
            }
        }
        /// <summary>
        /// Returns the bearing of the attacker as seen from the defender, measured from the
        /// defender's facing, in [0, 360). Each facing step is 60 degrees on the hex grid.
        /// </summary>
        private float CalculateAngleOfAttack(Ship attacker, Ship defender)
        {
            Vector3 attackPos = centres[attacker.centreSquare].Position;
            Vector3 defendPos = centres[defender.centreSquare].Position;
            // The ground plane is X and Z of the centre positions, and the vertical axis is
            // ignored.
            float diffx = defendPos.X - attackPos.X;
            float diffy = defendPos.Z - attackPos.Z;

            // Atan2 gives the direction from attacker to defender. Adding π reverses it to point
            // from defender to attacker. A defender directly along +X of the attacker gives 0 + π,
            // which is 180 degrees.
            float attackAngle = MathHelper.ToDegrees((float)((Math.Atan2(diffy, diffx)) + Math.PI));
            // Subtracting 60 per facing step makes the angle relative to the defender's nose, and
            // the added 360s keep it positive before the modulo. With 180 degrees and facing 2:
            // 360 + 180 − 120 = 420, plus 360 = 780, and 780 mod 360 = 60.
            float defendAngle = 360 + attackAngle - 60 * defender.facing;
            defendAngle += 360;
            defendAngle %= 360;
                       
            return defendAngle;
        }
        
        /// <summary>
        /// Reports whether square p is blocked. Asteroids always block. Live ships block unless
        /// passthroughShips is set, except missiles, fighters, structures and the ship at list
        /// index exempt.
        /// </summary>
        private bool CheckForCollision(int p, bool passthroughShips, int exempt)
        {
            if (passthroughShips == false)
            {
                for (int j = 0; j < ships.Count; j++)
                {
                    if (ships[j].squares.Contains(p))
                    {                        
                        // exempt is compared with the position in the ships list, not with a ship
                        // id, so a caller excludes itself by passing its own index.
                        if (ships[j].state == Ship.ShipState.Alive && ships[j].missile==false && ships[j].shipClass != Ship.ShipClass.Fighter &&
                            ships[j].shipClass != Ship.ShipClass.Missile && ships[j].shipClass != Ship.ShipClass.Structure && j!=exempt)
                        return true;
                    }
                }
            }
            // Asteroids are checked even when ships are passed through.
            foreach (Asteroid n in asteroids)
            {
                if (n.squares.Contains(p))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the live ships a weapon aimed at startingHex will hit. An AreaBeam weapon covers
        /// every ship touching its hex pattern. The listed single-target types cover only ships on
        /// startingHex. Any other weapon type yields an empty list.
        /// </summary>
        public List<Ship> GetShipTargetsForHexBasedAttack(Ship attacker, Weapon weapon, int startingHex)
        {
            List<Ship> shipsAttacked = new List<Ship>();

            if (weapon.type == Weapon.WeaponType.AreaBeam)
            {
                
                // The area beam pattern comes from the shared range and arc calculation, with any
                // captain range bonus included.
                List<int> toBeAttacked = GetSquaresForWeapon(attacker, weapon, startingHex);
                
                foreach (Ship c in ships)
                {
                    bool shipCorrect = false;
                    // A ship is added at most once however many of its squares fall inside the
                    // pattern, which differs from ProcessAreaEffectWeapon's per-square hits.
                    foreach (int i in toBeAttacked)
                    {
                        if (c.squares.Contains(i) && c.state == Ship.ShipState.Alive)
                        { shipCorrect = true; }

                    }
                    if (shipCorrect)
                        shipsAttacked.Add(c);
                }
            }

            // For these types only the aimed hex matters, and a ship qualifies if it is alive and
            // any of its squares is that hex.
            if (weapon.type == Weapon.WeaponType.Beam || weapon.type == Weapon.WeaponType.Projectile || weapon.type == Weapon.WeaponType.SingleSquareEffect ||
                weapon.type == Weapon.WeaponType.AreaEffect || weapon.type == Weapon.WeaponType.Drone || weapon.type == Weapon.WeaponType.DroneHeavy ||
                weapon.type == Weapon.WeaponType.DumbMissile || weapon.type == Weapon.WeaponType.DumbTrackerMissile || weapon.type == Weapon.WeaponType.SmartMissile || weapon.type == Weapon.WeaponType.SmartTrackerMissile)
            {
                foreach (Ship c in ships)
                {
                    if (c.squares.Contains(startingHex) && c.state == Ship.ShipState.Alive)
                        shipsAttacked.Add(c);
                }
            }


            return shipsAttacked; 
        }

        /// <summary>
        /// Builds the list of hexes a weapon covers from startingHex, using its range plus any
        /// captain bonus and its arc turned by the ship's facing.
        /// </summary>
        private List<int> GetSquaresForWeapon(Ship attacker, Weapon weapon, int startingHex)
        {
            //captain bonuses
            int captainBonus = 0;
            // Beam and AreaBeam weapons use the captain's beam range stat and Projectile weapons
            // the projectile range stat, each truncated to an int. Other types, or a ship without
            // a captain, get no bonus.
            if (weapon.type == Weapon.WeaponType.Beam && attacker.captain != null)
            {
                captainBonus += (int)attacker.captain.FetchStat(ShipCaptain.ShipCaptainStatType.beamRange, attacker.captainBonus);
            }
            if (weapon.type == Weapon.WeaponType.AreaBeam && attacker.captain != null)
            {
                captainBonus += (int)attacker.captain.FetchStat(ShipCaptain.ShipCaptainStatType.beamRange, attacker.captainBonus);
            }
            if (weapon.type == Weapon.WeaponType.Projectile && attacker.captain != null)
            {
                captainBonus += (int)attacker.captain.FetchStat(ShipCaptain.ShipCaptainStatType.projectileRange, attacker.captainBonus);
            }

                // The weapon's own facing is added to the ship's facing and wrapped to the six hex
                // directions. A weapon facing 4 on a ship facing 3 gives (4 + 3) % 6 = 1.
                return Shared.RecursiveHexList(startingHex, numGridsx, numGridsy, weapon.range + captainBonus, weapon.arc, (weapon.facing + attacker.facing) % 6);
        }
    }
}
