/*
 * Runs fleet-combat actions as an animated, timed sequence. A static queue of FleetCombatState
 * entries (moves, preparing-to-fire steps and firing steps) is advanced by ProcessStateQueue once
 * per frame with the elapsed time. Each state checks that it is still valid, calls Start on its
 * first tick to choose a duration and play sounds, counts its timer down, and in Finish applies
 * its game effect: moving and turning a ship, checking for reactive strikes and drone collisions,
 * or resolving an attack through FleetCombat. Preparing states and reactive strikes push new
 * states to the front of the queue, so follow-up actions run before anything queued earlier.
 * Initialise must run before anything is queued, and when the queue empties the active ship's turn
 * may end.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

namespace Predestination
{
    public class FleetCombatState
    {
        /// <summary>
        /// None, Normal and Animating share Idle's value 0, so a state made with any of them
        /// compares equal to Idle. Process, Start and Finish then do no movement or firing work for
        /// it.
        /// </summary>
        public enum FleetCombatStateInternal
        {
            Idle = 0,
            Moving = 1,
            Firing = 2,
            PreparingToFire = 3,
            None = Idle, Normal = Idle, Animating = Idle
        }

        /// <summary>
        /// Queue of pending actions with the front at index 0. Interrupt inserts at the front and
        /// Queue appends at the back. The list is null until Initialise runs, so every static
        /// method that reads it needs Initialise first.
        /// </summary>
        public static List<FleetCombatState> fleetCombatStates;
        public int reactingToSquare;
        public bool reacting;
        public Ship shipAttacking;
        public int shipMovingToHex;
        public int shipMovingFromHex;
        public int shipMovingToFacing;
        public int shipMovingFromFacing;
        /// <summary>
        /// Exponent applied to movement progress only when it is greater than zero. The constructor
        /// sets -1, which keeps the position interpolation linear.
        /// </summary>
        public float shipMovingSpeedExponential;
        public int hexBeingAttacked;
        public Ship shipBeingAttacked;
        public Ship shipMoving;
        public Weapon weaponBeingFired;
        /// <summary>
        /// Hexes hit by a hex-based shot. FirePreparedShots fills this from the weapon type only
        /// when the list arrives null or empty, so a creator can supply its own list.
        /// </summary>
        public List<int> hexesBeingAttacked;
        /// <summary>
        /// Set by Finish or by the TestValidity checks. ProcessStateQueue removes a state from the
        /// queue as soon as this is true.
        /// </summary>
        public bool finished;
        public bool started;
        /// <summary>
        /// When true, ProcessStateQueue goes on to the next state in the same frame instead of
        /// stopping after this one, so several states can advance together.
        /// </summary>
        public bool skip;
        /// <summary>
        /// Read in Finish to end the active turn after a shot or a move. FirePreparedShots copies
        /// endTurnAfterFire onto every firing state it creates, so a flag set on a preparing state
        /// reaches the actual shot.
        /// </summary>
        public bool endTurnAfterFire;
        public bool endTurnAfterMove;

        /// <summary>
        /// Counts down from maxTimer towards zero. Process calls Finish once it is zero or below,
        /// and Progress divides it by maxTimer.
        /// </summary>
        public float timer;
        public float maxTimer;

        /// <summary>
        /// Built in Initialise as an Idle state; Initialise does not add it to the queue.
        /// </summary>
        public static FleetCombatState defaultState;
        public static FleetCombatState GetState() { return FleetCombat.instance.State; }
        public FleetCombatStateInternal state;

        // TURN OF EVENTS
        // when ship moves - visualise ship moving from hex to square
        // when ship turns - visualise ship turning
        // when ship is attacked and hit - visualise weapon firing, then hit
        // when ship is attacked and missed - visualise weapon firing, then miss
        // when ship attacks something - visualise weapon firing and hits/misses
        // when ship uses special ability - show effects of ability + displays

        public Weapon weaponBeingHighlighted;

        /// <summary>
        /// Replaces the queue with an empty list, which drops any states still pending from
        /// earlier.
        /// </summary>
        public static void Initialise()
        {
            fleetCombatStates = new List<FleetCombatState>();

            FleetCombatState defaultState = new FleetCombatState(FleetCombatStateInternal.Idle);
            defaultState.finished = false;
            FleetCombatState.defaultState = defaultState;

        }

        /// <summary>
        /// Insert(0) makes the state the next one processed. Several interrupts in a row run in
        /// reverse order, with the last one inserted running first.
        /// </summary>
        public static void Interrupt(FleetCombatState state)
        {
            fleetCombatStates.Insert(0, state);
        }

        /// <summary>
        /// Appends, so the state runs after everything already queued and after any interrupts
        /// added later.
        /// </summary>
        public static void Queue(FleetCombatState state)
        {
            fleetCombatStates.Add(state);
        }

        /// <summary>
        /// Called with the elapsed time for a frame. With an empty queue it decides whether the
        /// active ship's turn ends on its own; otherwise it advances states from the front.
        /// </summary>
        public static void ProcessStateQueue(float deltaTime)
        {
            // if no fleet combat states are left, then the current ship's turn is over
            if (fleetCombatStates.Count == 0)
            {
                // Ends the turn when the active ship is AI-controlled, auto combat is on, or the
                // ship is a missile or a fighter. Only a player-controlled ship in manual mode
                // keeps its turn and waits for input. Example: a player cruiser with autoCombat
                // off stays active, and the same cruiser with autoCombat on ends its turn here.
                if (!(FleetCombat.instance.activeShip.ai == false && FleetCombat.instance.autoCombat == false && FleetCombat.instance.activeShip.shipClass != Ship.ShipClass.Missile) || FleetCombat.instance.activeShip.shipClass == Ship.ShipClass.Fighter)
                {
                    FleetCombat.instance.EndTurn(true);
                }

                // safeguards for the active ship being in a weird state
                if (FleetCombat.instance.activeShip.state != Ship.ShipState.Alive)
                {
                    // A non-alive active ship cannot act, so its turn ends even under player
                    // control.
                    FleetCombat.instance.EndTurn(true);
                }
            }
            else
            {
                // A state with skip false ends the loop by pushing i past the end. Normally only
                // the front state advances each frame; states flagged skip let the loop carry on
                // to the next one.
                for (int i = 0; i < fleetCombatStates.Count; i++)
                {
                    FleetCombatState fightComState = fleetCombatStates[i];

                    fightComState.Process(deltaTime);

                    if (fightComState.finished)
                    {
                        // Removes the state by reference once it reports finished, whether its
                        // timer ran out or a validity check failed.
                        fleetCombatStates.Remove(fightComState);
                        i = 0;
                    }

                    if (fightComState.skip == false)
                    {
                        i = fleetCombatStates.Count + 1;
                    }
                }
            }
        }

        /// <summary>
        /// Fraction of time left. It is 1 when a state starts and falls to 0 as the timer runs out.
        /// Finished and zero-length states report 0, so interpolations that use 1 - Progress land
        /// exactly on their end point.
        /// </summary>
        public float Progress
        {
            get
            {
                if (finished)
                {
                    return 0;
                }

                if (maxTimer == 0)
                {
                    return 0;
                }

                return timer / maxTimer;
            }
        }

        /// <summary>
        /// The -1 defaults on the hex, facing and exponent fields mark them as unset. The timer
        /// starts equal to a maxTimer of 1, so Progress starts at 1.
        /// </summary>
        public FleetCombatState(FleetCombatStateInternal stateType)
        {
            state = stateType;
            maxTimer = 1;
            timer = maxTimer;
            reacting = false;

            shipAttacking = null;
            shipMoving = null;
            shipMovingToHex = -1;
            shipMovingFromHex = -1;
            shipMovingToFacing = -1;
            shipMovingFromFacing = -1;
            shipMovingSpeedExponential = -1;
            hexBeingAttacked = -1;
            weaponBeingFired = null;
            shipBeingAttacked = null;
            hexesBeingAttacked = null;

            finished = false;
            skip = false;

        }

        /// <summary>
        /// The speed argument only seeds maxTimer and timer here. Start replaces maxTimer with a
        /// value based on ship class on the first tick and resets the timer from it.
        /// </summary>
        public static FleetCombatState CreateMove(Ship movingShip, int movingToHex, int movingFromHex, int movingToFacing, int movingFromFacing, float speed)
        {
            FleetCombatState state = new FleetCombatState(FleetCombatStateInternal.Moving);
            state.shipMoving = movingShip;
            state.shipMovingToHex = movingToHex;
            state.shipMovingFromHex = movingFromHex;
            state.shipMovingToFacing = movingToFacing;
            state.shipMovingFromFacing = movingFromFacing;
            state.maxTimer = speed;
            state.timer = state.maxTimer;

            return state;
        }

        /// <summary>
        /// Moves between the two hex centres using 1 - Progress, which rises from 0 to 1 over the
        /// move. With an exponent of 2, halfway through (Progress 0.5) the amount is 0.25, so the
        /// ship starts slowly and finishes fast. A state that is not a move returns zero.
        /// </summary>
        private Vector3 InterpolatedPosition()
        {
            if (state == FleetCombatStateInternal.Moving)
            {
                Vector3 fromCentre = FleetCombat.instance.centres[shipMovingFromHex].Position;
                Vector3 toCentre = FleetCombat.instance.centres[shipMovingToHex].Position;

                float interpolationAmount = 1 - Progress;

                if (shipMovingSpeedExponential > 0)
                {
                    interpolationAmount = (float)Math.Pow(interpolationAmount, shipMovingSpeedExponential);
                }
                    
                Vector3 interpolatedPosition = Vector3.Lerp(fromCentre, toCentre, interpolationAmount);

                return interpolatedPosition;
            }
            else
            {
                return Vector3.Zero;
            }
        }


        private Vector3 InterpolatedRotation()
        {
            if (state == FleetCombatStateInternal.Moving)
            {
                // let's work out the rotation...

                float fromRotation = -60 * shipMovingFromFacing;
                Vector3 fromFacing = new Vector3(0, fromRotation, 0);

                // Each facing step is -60 about the Y axis, and six steps make a full turn. The
                // target is tried as it is and shifted six steps either way, and the candidate
                // closest to the start angle is kept so the ship turns the short way. Example:
                // from facing 5 (-300) to facing 0, the candidates 0, -360 and 360 differ by 300,
                // 60 and 660, so -360 is used and the ship turns one step instead of five.
                float toRotation = -60 * shipMovingToFacing;
                float toRotationChanged = -60 * (shipMovingToFacing + 6);
                float toRotationChangedA = -60 * (shipMovingToFacing - 6);

                float diffRotation = Math.Abs(toRotation - fromRotation);
                float diffRotationChanged = Math.Abs(toRotationChanged - fromRotation);
                float diffRotationChangedA = Math.Abs(toRotationChangedA - fromRotation);

                float toFacingR = toRotation;
                float smallestDiff = diffRotation;
                if (diffRotationChanged < smallestDiff)
                {
                    toFacingR = toRotationChanged;
                    smallestDiff = diffRotationChanged;
                }
                if (diffRotationChangedA < smallestDiff)
                {
                    toFacingR = toRotationChangedA;
                    smallestDiff = diffRotationChangedA;
                }

                Vector3 toFacing = new Vector3(0, toFacingR, 0);

                float interpolationAmount = 1 - Progress;

                if (shipMovingSpeedExponential > 0)
                {
                    interpolationAmount = (float)Math.Pow(interpolationAmount, shipMovingSpeedExponential);
                }
                // The turn eases as 1 - Progress^4. At Progress 0.5 the amount is already 0.9375,
                // so most of the rotation happens early in the move.
                interpolationAmount = 1 - (float)Math.Pow(Progress, 4);

                Vector3 interpolatedRotation = Vector3.Lerp(fromFacing, toFacing, interpolationAmount);

                return interpolatedRotation;
            }
            else
            {
                return Vector3.Zero;
            }
        }

        /// <summary>
        /// Uses the first started Moving state for this ship, in queue order. A move that is queued
        /// but not yet started does not count, so the ship is drawn at its current centre square
        /// until its move begins.
        /// </summary>
        public static Vector3 GetPosition(Ship ship)
        {
            for (int i = 0; i < fleetCombatStates.Count; i++)
            {
                if (fleetCombatStates[i].started == true && fleetCombatStates[i].state == FleetCombatStateInternal.Moving)
                {
                    if (fleetCombatStates[i].shipMoving == ship)
                    {
                        return fleetCombatStates[i].InterpolatedPosition();
                    }
                }
            }

            return FleetCombat.instance.centres[ship.centreSquare].Position;
        }

        /// <summary>
        /// Same lookup as GetPosition, applied to rotation. With no active move, the rotation is
        /// -60 per facing step of the ship's stored facing.
        /// </summary>
        public static Vector3 GetRotation(Ship ship)
        {
            for (int i = 0; i < fleetCombatStates.Count; i++)
            {
                if (fleetCombatStates[i].started == true && fleetCombatStates[i].state == FleetCombatStateInternal.Moving)
                {
                    if (fleetCombatStates[i].shipMoving == ship)
                    {
                        return fleetCombatStates[i].InterpolatedRotation();
                    }
                }
            }


            return new Vector3(0, -60 * ship.facing, 0);
        }

        /// <summary>
        /// Order per tick: a validity check for the state's kind, an early return if finished,
        /// Start on the first tick, then the countdown and Finish at zero. A state that fails
        /// validity never starts, so it plays no sound and applies no effect. A zero-length state
        /// finishes on the same tick it starts.
        /// </summary>
        internal void Process(float deltaTime)
        {
            if (state == FleetCombatStateInternal.Moving)
            {
                TestValidityMoving();
            }

            if (state == FleetCombatStateInternal.PreparingToFire)
            {
                TestValidityPreparingToFire();
            }

            if (state == FleetCombatStateInternal.Firing)
            {
                TestValidityFiring();
            }

            if (finished)
            {
                return;
            }
            
            // we've not started - so let's get this party started
            if (started == false)
            {
                Start();
            }

            timer -= deltaTime;
            if (timer <= 0)
            {
                Finish();
            }
        }

        private void Start()
        {
            // Threatened hexes stay empty while an action plays. Finish rebuilds them through
            // CalculateThreatenedHexes.
            FleetCombat.instance.threatenedHexes.Clear();
            started = true;

            if (state == FleetCombatStateInternal.Firing)
            {
                maxTimer = 1;
            }

            // The move duration is 0.2 by default and grows with hull size: 0.35 for cruisers, 0.5
            // for battleships and 0.75 for titans.
            if (state == FleetCombatStateInternal.Moving)
            {
                maxTimer = 0.2f;

                if (shipMoving.shipClass == Ship.ShipClass.Cruiser)
                {
                    maxTimer = 0.35f;
                }

                if (shipMoving.shipClass == Ship.ShipClass.Battleship)
                {
                    maxTimer = 0.5f;
                }

                if (shipMoving.shipClass == Ship.ShipClass.Titan)
                {
                    maxTimer = 0.75f;
                }


                if (shipMoving.shipClass == Ship.ShipClass.Fighter || shipMoving.shipClass == Ship.ShipClass.Missile)
                {
                    // Fighters and missiles scale their duration by distance per unit of speed.
                    // Example: moving 3 hexes at speed 6 takes 0.2 × 3 / 6 = 0.1.
                    int distance = FleetCombat.instance.DistanceBetweenHexes(shipMovingFromHex, shipMovingToHex);

                    float divisor = (float)distance / shipMoving.speed;

                    maxTimer = 0.2f * divisor;
                }

                if (shipMoving.shipClass == Ship.ShipClass.Structure)
                {
                    // Structures get zero duration, so their move completes on the tick it starts.
                    maxTimer = 0;
                }

            }

            if (state == FleetCombatStateInternal.PreparingToFire)
            {
                // Preparing to fire has no duration of its own. It finishes on the tick it starts
                // and hands over to the firing states created in FirePreparedShots.
                maxTimer = 0;
            }

            // The engine loop starts only if it is not already playing, so a chain of steps keeps
            // one loop. Ships with speed 0 stay silent. Finish stops the loop when no further move
            // of the same ship follows.
            if (state == FleetCombatStateInternal.Moving && shipMoving.engineSoundPlaying == false)
            {
                if (shipMoving.speed > 0)
                {
                    Sound.Play(shipMoving.engineFile, true);
                    shipMoving.engineSoundPlaying = true;
                }
            }

            if (state == FleetCombatStateInternal.Firing)
            {
                // Refreshes the weapon's firing squares from the attacker's current position
                // before the shot plays.
                weaponBeingFired.UpdateFiringMap(shipAttacking, FleetCombat.instance.numGridsx, FleetCombat.instance.numGridsy);

                // play the sound of firing - based on firing weapon
                string audioFile = "";
                // -1 means "take the duration from the sound". Missile, drone and area types set 0
                // instead, which stays 0 after halving when a sound plays.
                maxTimer = -1;

                if (weaponBeingFired.type == Weapon.WeaponType.Beam)
                {
                    audioFile = "beam fire";
                }
                if (weaponBeingFired.type == Weapon.WeaponType.Projectile)
                {
                    audioFile = "projectile fire";
                }

                if (weaponBeingFired.type == Weapon.WeaponType.DumbMissile)
                {
                    audioFile = "missile launch";
                    maxTimer = 0.0f;
                }

                if (weaponBeingFired.type == Weapon.WeaponType.SmartMissile)
                {
                    audioFile = "missile launch";
                    maxTimer = 0.0f;
                }

                if (weaponBeingFired.type == Weapon.WeaponType.DumbTrackerMissile)
                {
                    audioFile = "missile launch";
                    maxTimer = 0.0f;
                }

                if (weaponBeingFired.type == Weapon.WeaponType.SmartTrackerMissile)
                {
                    audioFile = "missile launch";
                    maxTimer = 0.0f;
                }

                if (weaponBeingFired.type == Weapon.WeaponType.Drone)
                {
                    audioFile = "missile launch";
                    maxTimer = 0.0f;
                }

                if (weaponBeingFired.type == Weapon.WeaponType.DroneHeavy)
                {
                    audioFile = "missile launch";
                    maxTimer = 0.0f;
                }

                if (weaponBeingFired.type == Weapon.WeaponType.AreaEffect)
                {
                    if (weaponBeingFired.range == 0)
                    {
                        audioFile = "missile explosion";
                    }
                    else
                    {
                        audioFile = "explosion";
                    }
                    maxTimer = 0.0f;
                }

                // A weapon's own audio file replaces the default for its type, and noAudio
                // silences the shot whatever was chosen.
                if (weaponBeingFired.audioFile != null && weaponBeingFired.audioFile.Length > 0)
                {
                    audioFile = weaponBeingFired.audioFile;
                }

                if (weaponBeingFired.noAudio == true)
                {
                    audioFile = "";
                }

                // The duration is the sound length quartered for beams and halved for other
                // weapons. Example: a projectile sound of length 1.2 gives 0.6, and a beam with
                // the same length gives 0.3. With no sound the step lasts 1.
                if (audioFile != null && audioFile.Length > 0)
                {
                    Sound.Play(audioFile);

                    if (maxTimer == -1)
                    {
                        maxTimer = Sound.Length(audioFile);
                    }

                    if (weaponBeingFired.type == Weapon.WeaponType.Beam)
                    {
                        maxTimer = maxTimer / 4;
                    }
                    else
                    {
                        maxTimer = maxTimer / 2;
                    }
                }
                else
                {
                    // default 1 second - no audio duration
                    maxTimer = 1;
                }
                // A non-negative override wins over every value above; a negative one keeps the
                // computed duration.
                if (weaponBeingFired.firingTimerOverride >= 0)
                {
                    maxTimer = weaponBeingFired.firingTimerOverride;
                }

                if (shipAttacking.cloaked)
                {
                    // When the attacker fires while cloaked, Activate is called again with the
                    // ship on each of its active modules that carry the Cloak effect.
                    for (int i = 0; i < shipAttacking.modules.Count; i++)
                    {
                        // if we're using a cloaking module
                        for (int j = 0; j < shipAttacking.modules[i].activeEffect.Count; j++)
                        {
                            if (shipAttacking.modules[i].activeEffect[j] == Module.ActivateEffect.Cloak)
                            {
                                // then reselect if we've fired
                                if (shipAttacking.modules[i].active)
                                {
                                    shipAttacking.modules[i].Activate(shipAttacking);
                                }
                            }
                        }
                    }
                }

                // Standing in a cloaking-field nebula keeps the attacker cloaked. Any cloaked
                // attacker is then marked discovered, so firing reveals it.
                for (int n = 0; n < FleetCombat.instance.nebulae.Count; n++)
                {
                    if (FleetCombat.instance.nebulae[n].type == Nebula.NebulaType.CloakingField)
                    {
                        if (FleetCombat.instance.nebulae[n].squaresCovered.Contains(shipAttacking.centreSquare))
                        {
                            shipAttacking.cloaked = true;
                        }
                    }
                }
                if (shipAttacking.cloaked)
                {
                    shipAttacking.discovered = true;
                }
            }

            // The countdown restarts from the duration chosen above, replacing whatever the
            // creator put in timer.
            timer = maxTimer;
        }

        private void Finish()
        {
            // Marking finished first means ProcessStateQueue removes this state after Process
            // returns, even though Finish may insert new states ahead of it.
            finished = true;
            timer = 0;

            // calculate threatened hexes
            FleetCombat.instance.CalculateThreatenedHexes();

            if (state == FleetCombatStateInternal.Moving)
            {
                // finished with moving
                if (shipMovingFromHex != shipMovingToHex)
                {
                    // Only a change of hex costs a move point; turning on the spot costs nothing
                    // here.
                    shipMoving.movePointsLeft--;
                }
                if (shipMovingToFacing != shipMoving.facing)
                {
                    shipMoving.Turn(shipMovingToFacing);
                }
                // The facing is applied before the ship is placed on its new hex.
                shipMoving.Move(shipMovingToHex);
                // Tells the AI move record that its step is done, for AI ships and for any ship
                // under auto combat.
                if (shipMoving.ai == true || FleetCombat.instance.autoCombat == true)
                {
                    if (shipMoving.aiMove != null)
                    {
                        shipMoving.aiMove.moveCompleted = true;
                    }
                }

                // cloaking treatment here
                int centreSquare = shipMoving.centreSquare;

                // Cloak is recalculated from scratch after each step. An active cloaking module
                // cloaks the ship and resets discovered to false, while a cloaking-field nebula
                // cloaks it without changing discovered.
                shipMoving.cloaked = false;

                for (int i = 0; i < shipMoving.modules.Count; i++)
                {
                    if (shipMoving.modules[i].activeEffect.Contains(Module.ActivateEffect.Cloak) && shipMoving.modules[i].active == true)
                    {
                        shipMoving.cloaked = true;
                        shipMoving.discovered = false;
                    }
                }

                for (int n = 0; n < FleetCombat.instance.nebulae.Count; n++)
                {
                    if (FleetCombat.instance.nebulae[n].type == Nebula.NebulaType.CloakingField)
                    {
                        if (FleetCombat.instance.nebulae[n].squaresCovered.Contains(centreSquare))
                        {
                            shipMoving.cloaked = true;
                        }
                    }
                }
                // Reactive strikes are checked only when the mover can be seen.
                if (shipMoving.cloaked == false || shipMoving.discovered == true)
                {
                    // if any hidden enemy ship has reactive strike weapons, add a state to take those weapons into account
                    bool foundReactiveStrike = false;
                    for (int i = 0; i < FleetCombat.instance.ships.Count; i++)
                    {
                        Ship shipToTest = FleetCombat.instance.ships[i];
                        if (shipToTest.owner != shipMoving.owner && shipToTest.state == Ship.ShipState.Alive)
                        {
                            // Ships held by stasis weapons cannot react.
                            if (FleetCombat.instance.stasisWeaponsTarget != null && FleetCombat.instance.stasisWeaponsTarget.Contains(shipToTest))
                            {
                                continue;
                            }

                            // Enemies that are themselves visible are skipped, so only hidden
                            // enemies (cloaked and undiscovered) react.
                            if (shipMoving.cloaked == false || shipMoving.discovered == true)
                            {
                                if (shipToTest.cloaked == false || shipToTest.discovered == true)
                                {
                                    continue;
                                }
                            }

                            for (int j = 0; j < shipToTest.weapons.Count; j++)
                            {
                                Weapon weaponToTest = shipToTest.weapons[j];
                                // A weapon can react only if it is enabled, marked for reactive
                                // strike, has ammo or needs none, is off cooldown, and has not
                                // already fired a reactive strike.
                                if (weaponToTest.disabled == false && weaponToTest.reactiveStrike == true && (weaponToTest.hasAmmo == false || weaponToTest.ammo > 0) && weaponToTest.cooldownLeft == 0 && weaponToTest.firedReactiveStrike == false)
                                {
                                    weaponToTest.UpdateFiringMap(shipToTest, FleetCombat.instance.numGridsx, FleetCombat.instance.numGridsy);

                                    for (int k = 0; k < weaponToTest.squares.Count; k++)
                                    {
                                        // Each firing square that overlaps the mover pushes a
                                        // PreparingToFire state to the front, so reactions run
                                        // before the rest of the queue.
                                        // TestValidityPreparingToFire later drops any whose weapon
                                        // has since run out of ammo or gone on cooldown.
                                        if (shipMoving.squares.Contains(weaponToTest.squares[k]))
                                        {
                                            FleetCombatState state = new FleetCombatState(FleetCombatStateInternal.PreparingToFire);
                                            state.shipAttacking = shipToTest;
                                            state.weaponBeingFired = weaponToTest;
                                            state.shipBeingAttacked = shipMoving;
                                            state.reacting = true;
                                            FleetCombatState.Interrupt(state);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // check for collision by drones
                if (shipMoving.drone == true && shipMoving.passive == true)
                {
                    // A passive drone with a ship target explodes if that target is no longer
                    // alive. If the drone's centre lies inside the target's squares, the drone is
                    // set to Unexist and the weapon that launched it is reset with that target.
                    if (shipMoving.shipTarget != null)
                    {
                        if (shipMoving.shipTarget.state != Ship.ShipState.Alive)
                        {
                            shipMoving.Explode();
                        }
                        else
                        {
                            if (shipMoving.shipTarget.squares.Contains(shipMoving.centreSquare))
                            {
                                shipMoving.state = Ship.ShipState.Unexist;
                                shipMoving.whichWeaponWasI.Reset(shipMoving.shipTarget);
                            }
                        }
                    }
                }

                // check for whether a second move action will be issued
                bool anotherMoveFollows = FleetCombatState.fleetCombatStates.Count > 1 && FleetCombatState.fleetCombatStates[1].state == FleetCombatStateInternal.Moving && FleetCombatState.fleetCombatStates[1].shipMoving == shipMoving;

                // The engine sound, move costs, teleport count, weapon arcs and attack area are
                // refreshed only when the next queued entry is not another move by the same ship.
                // A multi-hex path therefore keeps its engine loop and skips these updates between
                // steps.
                if (anotherMoveFollows == false)
                {
                    // get rid of the sound if necessary
                    if (shipMoving.engineSoundPlaying == true)
                    {
                        Sound.Stop(shipMoving.engineFile);
                        shipMoving.engineSoundPlaying = false;
                    }

                    FleetCombat.instance.workedOutMoveCosts = false;

                    // Takes one teleport from the active ship per completed move sequence, as long
                    // as it has any left.
                    if (FleetCombat.instance.activeShip.teleportsLeft > 0)
                    {
                        FleetCombat.instance.activeShip.teleportsLeft--;
                    }

                    FleetCombat.instance.WorkOutMoveCostForMap(FleetCombat.instance.activeShip);

                    // refresh firing arcs and all that
                    FleetCombat.instance.activeShip.RefreshAllWeaponArcs(FleetCombat.instance.numGridsx, FleetCombat.instance.numGridsy);

                    if (FleetCombat.instance.displayFiringArea || FleetCombat.instance.displayFiringAreaFriendly)
                    {
                        FleetCombat.instance.WorkOutAttackAreaForMap();
                    }
                }

                if (endTurnAfterMove)
                {
                    // The turn ends after everything above, including any reactive strikes already
                    // inserted in the queue.
                    FleetCombat.instance.EndTurn(true);
                }
            }

            if (state == FleetCombatStateInternal.PreparingToFire)
            {
                // Expands the prepared shot into firing states placed at the front of the queue.
                FirePreparedShots();
            }

            if (state == FleetCombatStateInternal.Firing)
            {
                // finished with firing
                CompleteAttack();

                if (reacting)
                {
                    // Recording the reactive strike makes the eligibility check in the move branch
                    // reject this weapon for further reactions.
                    weaponBeingFired.firedReactiveStrike = true;
                }

                // Testing for death and ending turn
                if (reacting == true && FleetCombat.instance.CheckForDeath(shipBeingAttacked) == true)
                {
                    FleetCombat.instance.EndTurn(true);
                }
                else if (endTurnAfterFire)
                {
                    FleetCombat.instance.EndTurn(true);
                }

            }
        }

        /// <summary>
        /// Finishing without calling Finish means a dead mover spends no move point and does not
        /// change hex.
        /// </summary>
        public void TestValidityMoving()
        {
            if (shipMoving.state != Ship.ShipState.Alive)
            {
                finished = true;
                return;
            }
        }

        /// <summary>
        /// Drops the prepared shot if the attacker is not alive, the target is dead or friendly,
        /// the attacker is held by stasis weapons, the target is hidden, or the weapon has no ammo,
        /// is cooling down or is disabled. A null target skips the target checks, which lets
        /// hex-based attacks through.
        /// </summary>
        public void TestValidityPreparingToFire()
        {
            if (shipAttacking.state != Ship.ShipState.Alive)
            {
                finished = true;
                return;
            }

            if (shipBeingAttacked != null)
            {
                if (shipBeingAttacked.state != Ship.ShipState.Alive)
                {
                    finished = true;
                    return;
                }

                if (shipBeingAttacked.owner == shipAttacking.owner)
                {
                    finished = true;
                    return;
                }
            }

            if (FleetCombat.instance.stasisWeaponsTarget != null && FleetCombat.instance.stasisWeaponsTarget.Contains(shipAttacking))
            {
                finished = true;
                return;
            }

            if (shipBeingAttacked != null && shipBeingAttacked.cloaked == true && shipBeingAttacked.discovered == false)
            {
                finished = true;
                return;
            }


            if (weaponBeingFired.hasAmmo == true)
            {
                if (weaponBeingFired.ammo <= 0)
                {
                    finished = true;
                    return;
                }
            }

            if (weaponBeingFired.cooldownLeft > 0)
            {
                finished = true;
                return;
            }

            if (weaponBeingFired.disabled)
            {
                finished = true;
                return;
            }
        }

        /// <summary>
        /// Only life checks happen here, since ammo, cooldown and visibility were checked at the
        /// preparing stage.
        /// </summary>
        public void TestValidityFiring()
        {
            if (shipAttacking.state != Ship.ShipState.Alive)
            {
                finished = true;
                return;
            }

            if (shipBeingAttacked != null && shipBeingAttacked.state != Ship.ShipState.Alive)
            {
                finished = true;
                return;
            }

        }

        /// <summary>
        /// Turns one prepared shot into firing states by target kind: a single ship, a set of
        /// hexes, or every ship hit by an area beam.
        /// </summary>
        public void FirePreparedShots()
        {
            Ship attackingShip = shipAttacking;
            Weapon weaponRef = weaponBeingFired;

            if (shipBeingAttacked != null)
            {
                // Weapons that fire at hexes aim at the target's centre hex and drop the ship
                // reference, so they fall through to the hex branch below.
                if (weaponRef.firesAtHex == true)
                {
                    hexBeingAttacked = shipBeingAttacked.centreSquare;
                    shipBeingAttacked = null;
                }
            }

            if (shipBeingAttacked != null)
            {
                // individual ship based attacking - only 1
                FleetCombatState state = new FleetCombatState(FleetCombatStateInternal.Firing);
                state.shipAttacking = shipAttacking;
                state.shipBeingAttacked = shipBeingAttacked;
                state.weaponBeingFired = weaponBeingFired;
                state.maxTimer = maxTimer;
                state.timer = maxTimer;
                state.endTurnAfterFire = endTurnAfterFire;
                // The firing state is inserted at the front and carries this state's target,
                // weapon and end-turn flag.
                FleetCombatState.Interrupt(state);

                finished = true;
            }
            else if (hexBeingAttacked >= 0 && (weaponRef.type == Weapon.WeaponType.SingleSquareEffect || weaponRef.type == Weapon.WeaponType.AreaEffect))
            {
                // hex based attacking - possibly multiple ships or mines etc
                if (attackingShip.missile)
                {
                    // A missile re-aims at its own hex target, or else at its target ship's
                    // current centre, before the hex list is built.
                    if (attackingShip.hexTarget >= 0)
                    {
                        hexBeingAttacked = attackingShip.hexTarget;
                    }
                    else if (attackingShip.shipTarget != null)
                    {
                        hexBeingAttacked = attackingShip.shipTarget.centreSquare;
                    }
                }

                FleetCombatState state = new FleetCombatState(FleetCombatStateInternal.Firing);
                state.shipAttacking = shipAttacking;
                state.weaponBeingFired = weaponRef;
                state.shipBeingAttacked = shipBeingAttacked;
                state.maxTimer = maxTimer;
                state.timer = maxTimer;
                state.hexBeingAttacked = hexBeingAttacked;
                // The hex list is built only when none was supplied. A single-square weapon hits
                // just the target hex.
                if (hexesBeingAttacked == null || hexesBeingAttacked.Count == 0)
                {
                    hexesBeingAttacked = new List<int>();
                    if (weaponRef.type == Weapon.WeaponType.SingleSquareEffect)
                    {
                        hexesBeingAttacked.Add(hexBeingAttacked);
                    }
                    if (weaponRef.type == Weapon.WeaponType.AreaEffect)
                    {
                        // An area weapon covers the hexes that RecursiveHexList returns from the
                        // attacker's weapon square, using the weapon's range and arc and the
                        // ship's facing.
                        List<int> hexes = Shared.RecursiveHexList(attackingShip.weaponSquare, FleetCombat.instance.numGridsx, FleetCombat.instance.numGridsy, weaponRef.range, weaponRef.arc, attackingShip.facing, false);
                        hexesBeingAttacked.AddRange(hexes);

                        // and remove your own square
                        if (attackingShip.shipClass != Ship.ShipClass.Fighter && attackingShip.shipClass != Ship.ShipClass.Missile)
                        {
                            if (weaponRef.hitsOwnHex == false && weaponRef.autoFireOnActivate == false)
                            {
                                // List.Remove deletes only the first match, so three calls remove
                                // up to three copies of the weapon square. This applies only to
                                // ships other than fighters and missiles, with weapons that
                                // neither hit their own hex nor fire on activation.
                                hexesBeingAttacked.Remove(attackingShip.weaponSquare);
                                hexesBeingAttacked.Remove(attackingShip.weaponSquare);
                                hexesBeingAttacked.Remove(attackingShip.weaponSquare);
                            }
                        }
                    }
                }
                state.endTurnAfterFire = endTurnAfterFire;
                state.hexesBeingAttacked = hexesBeingAttacked;

                FleetCombatState.Interrupt(state);
                finished = true;
            }
            else if (hexBeingAttacked >= 0 && weaponRef.type == Weapon.WeaponType.AreaBeam)
            {
                // area beam effect, still ship based - to all ships in area
                List<Ship> shipTargets = FleetCombat.instance.GetShipTargetsForHexBasedAttack(attackingShip, weaponRef, hexBeingAttacked);
                // Creates one firing state per ship returned, each inserted at the front, so they
                // run in reverse order: targets A, B, C are queued as C, B, A.
                for (int j = 0; j < shipTargets.Count; j++)
                {
                    FleetCombatState state = new FleetCombatState(FleetCombatStateInternal.Firing);
                    state.shipAttacking = shipAttacking;
                    state.shipBeingAttacked = shipBeingAttacked;
                    state.weaponBeingFired = weaponRef;
                    state.maxTimer = maxTimer;
                    state.timer = maxTimer;
                    state.hexBeingAttacked = -1;
                    state.shipBeingAttacked = shipTargets[j];
                    state.endTurnAfterFire = endTurnAfterFire;

                    FleetCombatState.Interrupt(state);
                }

                finished = true;
            }
        }
        /// <summary>
        /// Hands the shot to FleetCombat.CompleteAttack when there is a ship target or a non-empty
        /// hex list. With neither, nothing is resolved.
        /// </summary>
        public void CompleteAttack()
        {
            Ship attackingShip = shipAttacking;
            Ship defendingShip = shipBeingAttacked;

            Weapon weaponRef = weaponBeingFired;

            if (shipBeingAttacked != null)
            {
                FleetCombat.instance.CompleteAttack(attackingShip, defendingShip, weaponRef, reacting);
            }
            else if (hexesBeingAttacked != null && hexesBeingAttacked.Count > 0)
            {
                FleetCombat.instance.CompleteAttack(attackingShip, defendingShip, weaponRef, reacting);
            }
        }
    }
}
