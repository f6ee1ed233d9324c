/*
 * Models a temporal rift on the galaxy map. Each rift takes one of a fixed number of pooled slots,
 * counts down turn by turn first to opening and then to closing, and is drawn as a coloured nebula
 * with a dust layer. When triggered, it applies one of several outcomes at a given star and
 * planet. Initialise must run before any rift is constructed, because the constructor takes its
 * Star, and drawing takes its billboard handlers, from static lists filled there and indexed by
 * the slot. Execute chooses between starting a fleet combat, auto-resolving a fight or applying
 * the effect directly; CreatePopup applies several effects and queues their messages, and
 * ExecuteFleetCombat finishes the combat path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;

namespace Predestination
{
    /// <summary>
    /// A rift at a fixed position with two countdowns and one outcome type. It borrows one slot's
    /// Star and billboard handlers from the static pools. Its outcome needs the indices of a star
    /// and of a planet on that star in the galaxy.
    /// </summary>
    [Serializable]
    public class TemporalRift
    {        
        //Dimensional Rift_ Needs a start and an end time
        public int numberofTurnsUntilOpen;
        /// <summary>
        /// Turns left before the rift closes. EndTurn decrements it once the open countdown is
        /// finished and asks for removal when it reaches zero or below.
        /// </summary>
        public int numberofTurnsUntilClose;
        //Original values of turns given
        private int numberTurnsOpen;
        private int numberTurnsClose;

        /// <summary>
        /// False while counting down to opening. EndTurn switches it to true, which also moves Draw
        /// onto the closing colour ramp.
        /// </summary>
        public bool open;
        /// <summary>
        /// Selects the outcome in Execute and CreatePopup. Both methods can rewrite it to Nothing
        /// when the chosen effect cannot apply, so it may differ from the value given to the
        /// constructor.
        /// </summary>
        public TemporalRift.RiftType type;
        public Vector3 position;
        [NonSerialized]
        public GalaxyBillboardHandler nebulaHandler;
        [NonSerialized]
        public GalaxyBillboardHandler dustHandler;
        private int seed;
        /// <summary>
        /// The pooled Star for this rift's slot, moved to the rift's position. Fleets at the rift
        /// are found by its starNumber, and its visited array records which races can reach it.
        /// </summary>
        public Star star;
        public int size;

        /// <summary>
        /// Pools shared by all rifts, one entry per slot, built once in Initialise and sized by
        /// GameOptions.galaxyScreenMaxTemporalRifts.
        /// </summary>
        public static List<GalaxyBillboardHandler> nebulas;
        public static List<GalaxyBillboardHandler> dusts;
        public static List<Star> stars;

        /// <summary>
        /// Index of this rift's slot in the static pools and in nebulasInUse.
        /// </summary>
        public int whichNebulaToUse;
        /// <summary>
        /// One flag per slot, true while a rift holds that slot. RiftSlot and IsRiftSlotOpen scan
        /// it; the constructor sets the flag for the slot it takes.
        /// </summary>
        public static bool[] nebulasInUse;

        /// <summary>
        /// Index of a star in Level.galaxy.stars and of a planet on that star. Execute and
        /// ExecuteFleetCombat look them up every time they run, so the indices must stay valid.
        /// </summary>
        public int nearStar, nearPlanet;
        /// <summary>
        /// Ships that came through the rift for the player's combat, set by Execute just before the
        /// switch to fleet combat and read by ExecuteFleetCombat.
        /// </summary>
        public List<Ship> fleetEmerge;
        /// <summary>
        /// Set to 3 or 4 by Execute on the combat path; the random upper bound of 5 is exclusive.
        /// </summary>
        public int riftOpenTurns;
        /// <summary>
        /// Natural combat features for the encounter, rebuilt by GenerateDeployables on each
        /// Execute.
        /// </summary>
        public List<Deployable> deployables;

        public bool executing=false;

        /// <summary>
        /// Set by the constructor so the first Draw binds the pooled handlers before drawing; Draw
        /// clears it afterwards.
        /// </summary>
        public bool riftGraphicsToGenerate;

        private TemporalRift()
        {
        }

        /// <summary>
        /// constructor
        /// </summary>
        public TemporalRift(Vector3 riftPosition, RiftType riftType, int nearStar, int nearPlanet)
        {
            // Claims the first free slot. A free slot has to exist at this point: with none,
            // RiftSlot returns -1, and that value is used directly as an array index and a list
            // index.
            whichNebulaToUse = RiftSlot();
            TemporalRift.nebulasInUse[whichNebulaToUse] = true;
            this.position = riftPosition;
            // Random.Next excludes its upper bound, so the open time lands in [base - variance,
            // base + variance - 1]. For example, base 10 and variance 3 give 7 to 12 turns. A
            // variance of 0 gives exactly the base.
            this.numberofTurnsUntilOpen = Level.galaxy.temporalRiftOpenTime + Shared.random.Next(-Level.galaxy.temporalRiftOpenTimeVariance,Level.galaxy.temporalRiftOpenTimeVariance);
            this.numberofTurnsUntilClose = Level.galaxy.temporalRiftCloseTime + Shared.random.Next(-Level.galaxy.temporalRiftCloseTimeVariance, Level.galaxy.temporalRiftCloseTimeVariance);
            // The originals are kept so Draw can turn the live countdowns into fractions.
            this.numberTurnsOpen = numberofTurnsUntilOpen;
            this.numberTurnsClose = numberofTurnsUntilClose;
            int location = Shared.random.Next(0, 100);
            this.type = riftType;
            deployables = new List<Deployable>();
            this.open = false;
            this.seed = Shared.random.Next(1000, 10000);
            this.size = 5;

            this.riftGraphicsToGenerate = true;

            // The slot's pooled Star becomes this rift's star and is moved to the rift. Any
            // earlier position of that pooled Star is overwritten.
            star = stars[whichNebulaToUse];
            star.StarPosition = position;
            this.nearStar = nearStar;
            this.nearPlanet = nearPlanet;
        }

        /// <summary>
        /// Linear scan for the first slot whose in-use flag is false. Returns -1 when every slot is
        /// taken, and also when the array is empty.
        /// </summary>
        public static int RiftSlot()
        {
            for (int i = 0; i < TemporalRift.nebulasInUse.Length; i++)
            {
                if (nebulasInUse[i] == false)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Same scan as RiftSlot, but answers only whether a free slot exists. Checking this first
        /// avoids constructing a rift with slot -1.
        /// </summary>
        public static bool IsRiftSlotOpen()
        {
            for (int i = 0; i < TemporalRift.nebulasInUse.Length; i++)
            {
                if (nebulasInUse[i] == false)
                {
                    return true;
                }
            }

            return false;
        }
        

        /// <summary>
        /// Builds the per-slot pools once: a nebula handler and a dust handler for each slot, then
        /// a Star for each slot. The loop count and the size of nebulasInUse both come from
        /// GameOptions.galaxyScreenMaxTemporalRifts, so they stay in step. Calling it again
        /// replaces all three lists and clears every in-use flag.
        /// </summary>
        public static void Initialise(Texture2D nebulaBillboard, Texture2D dustBillboard)
        {
            nebulas = new List<GalaxyBillboardHandler>();
            dusts = new List<GalaxyBillboardHandler>();
            
            for (int i = 0; i < GameOptions.galaxyScreenMaxTemporalRifts; i++)
            {
                //The arguments are nebula reference, volume per edge in light years, random number generator, max particles
                GalaxyBillboardHandler ngbh = new GalaxyBillboardHandler(ref nebulaBillboard, 0.5f, Shared.random, 40000);
                GalaxyBillboardHandler ndgbh = new GalaxyBillboardHandler(ref dustBillboard, 0.1f, Shared.random, 40000);

                int size = 5;
                // The seed depends only on the slot index, so slot i gets the same nebula shape on
                // every run. For example, slot 2 uses seed 246.
                int seed = 123 * i;
                nebulas.Add(ngbh);
                dusts.Add(ndgbh);

                ngbh.Reset(ref nebulaBillboard, 0.5f, Shared.random);
                // The nebula layer draws additively and the dust layer subtractively. Draw sets
                // these flags again before each frame.
                ngbh.subtractive = false;

                ndgbh.Reset(ref nebulaBillboard, 0.1f, Shared.random);
                ndgbh.subtractive = true;
                
                // The dust blob takes a smaller radius factor (4.0 against 4.5 times size), a
                // lower value for the size - 1 against size - 2 argument, a greyer colour and a
                // smaller scale than the nebula. With size 5 that is 22 against 20 for the radius
                // and 2.5 against 2.0 for the scale.
                NebulaGraphics.AddBlobbyNebula(ngbh, seed, 200, (int)(4.5f * size), size - 1, Vector3.Zero, 16, new Vector3(255f, 255f, 255f), 11, 6, size * 0.5f, 1f);
                NebulaGraphics.AddBlobbyNebula(ndgbh, seed, 200, (int)(4.0f * size), size - 2, Vector3.Zero, 8, new Vector3(212f, 212f, 212f), 11, 6, size * 0.4f, 1);

                // Builds the handlers' drawable data after the blobs have been added; the
                // particles have to exist before Build runs.
                ngbh.Build(false, true);
                ndgbh.Build(false, true);
                ndgbh.subtractive = true;
            }

            nebulasInUse = new bool[GameOptions.galaxyScreenMaxTemporalRifts];


            stars = new List<Star>();
            for (int i = 0; i < GameOptions.galaxyScreenMaxTemporalRifts; i++)
            {
                // Each slot gets its own placeholder star, flagged as a temporal rift and named
                // "Temporal Rift". It has no planets, and its visited and shipyard arrays hold 100
                // entries. EndTurn indexes visited by race, so the race count must stay below 100.
                Star rift = new Star(9, 10000, 10000, 10000, 200, 99999);
                rift.planets = new List<Planet>();
                rift.visited = new bool[100];
                rift.shipyardReference = new Shipyard[100];
                rift.generated = true;
                // Resets every entry to not visited and to no shipyard.
                for (int j = 0; j < rift.visited.Length; j++)
                {
                    rift.visited[j] = false;
                    rift.shipyardReference[j] = null;
                }
                rift.name = "Temporal Rift";
                rift.temporalRift = true;

                stars.Add(rift);
            }
        }

        /// <summary>
        /// Initialises the Graphics for the Dimensional Rift
        /// </summary>
        public void GenerateRiftGraphics(Texture2D nebulaBillboard, int size)
        {
            // Binds this rift's handlers to the pooled pair for its slot. No particles are
            // generated here; Initialise builds them all.
            nebulaHandler = nebulas[whichNebulaToUse];
            dustHandler = dusts[whichNebulaToUse];
        }

        /// <summary>
        /// Draws the nature of the Dimensional rift
        /// </summary>
        public void Draw(Effect starEffect, Camera camera, Texture2D texture)
        {
            // Handlers are bound lazily here because they are not serialized.
            if (riftGraphicsToGenerate)
            {
                GenerateRiftGraphics(texture, size);
                riftGraphicsToGenerate = false;
            }
            float riftAlpha = 1;
            float nearOpenAlpha = 0, nearCloseAlpha = 0;

            // Closed rift: progress is the share of the opening countdown already used. Alpha
            // rises from 0.25 to 0.75 as opening nears, and the red weight falls from 1 to 0. For
            // example, 6 of 8 turns used gives progress 0.75, alpha 0.625 and red weight 0.25.
            if (open == false)
            {
                int currentTurn = (numberTurnsOpen - numberofTurnsUntilOpen);

                riftAlpha = ((float)currentTurn / (float)numberTurnsOpen) / 2 + 0.25f;
                nearOpenAlpha = 1 - ((float)currentTurn / (float)numberTurnsOpen);
            }
            else
            {
                // Open rift: the remaining share of the closing countdown drives both values.
                // Alpha falls toward 0.25 as the rift closes, and the blue weight grows toward 1.
                // For example, 4 of 10 turns left gives alpha 0.45 and blue weight 0.6.
                int currentTurn = (numberofTurnsUntilClose);

                riftAlpha = ((float)currentTurn / (float)numberTurnsClose) / 2 + 0.25f;
                nearCloseAlpha = 1 - ((float)currentTurn / (float)numberTurnsClose);
            }
            Vector4 red = new Vector4(1, 0.5f, 0.5f, 1);
            Vector4 blue = new Vector4(0.5f, 0.5f, 1f, 1);
            Vector4 white = new Vector4(1, 1, 1, 1);
            // Blends the tint with weights that sum to 1. Only one of nearOpenAlpha and
            // nearCloseAlpha is non-zero, so the tint fades between white and red before opening
            // and between white and blue after.
            Vector4 color = red * nearOpenAlpha + blue * nearCloseAlpha + white * (1 - nearCloseAlpha - nearOpenAlpha);

            // Both handlers are shared pool objects, so their blend flags are set again on every
            // draw to match the render state chosen below.
            dustHandler.subtractive = true;
            nebulaHandler.subtractive = false;

            //Set whether we are drawing additive or multiply, set off the Depth-Stencil state, set off cull state
            GraphicsStates.SetState(GraphicsStates.State.DrawAdditive);
            GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOffWriteOn);
            GraphicsStates.SetCullMode(GraphicsStates.CullState.cullNoneSolid);
            //Draw the nebula handler
            nebulaHandler.Draw(starEffect, true, camera.cameraPosition, camera.viewMatrix, camera.projection, 1, 0.15f * riftAlpha, true, color, 3f, position);

            //Set the state to Multiply, read off,no Cull
            GraphicsStates.SetState(GraphicsStates.State.DrawSubtractive);
            GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOffWriteOn);
            GraphicsStates.SetCullMode(GraphicsStates.CullState.cullNoneSolid);
            //Draw the dust handler
            dustHandler.Draw(starEffect, true, camera.cameraPosition, camera.viewMatrix, camera.projection, 1, 2f * riftAlpha, true, Vector4.One, 3f, position);
        }

        /// <summary>
        /// Ends the Turn for the rift.
        /// </summary>
        public bool EndTurn()
        {
            // Advances the rift by one turn and returns true when it has finished closing. A rift
            // that starts with an opening count of zero or below goes straight to the closing
            // countdown without open being set.
            bool remove = false;

            if (open == false && this.numberofTurnsUntilOpen > 0)
            {
                --this.numberofTurnsUntilOpen;
                // The turn the count reaches zero is the turn the rift opens; closing starts
                // counting on the next call.
                if (numberofTurnsUntilOpen <= 0)
                {
                    open = true;
                }
              }
            else
            {
                --this.numberofTurnsUntilClose;
                if (numberofTurnsUntilClose <= 0)
                {
                    remove = true;
                }
            }

            // Marks each race as having visited the rift star once that race can send a ship to
            // its position. A mark is never cleared here, so it stays set.
            for (int i = 0; i < Level.races.Count; i++)
            {
                if (this.star.visited[i] == false)
                {
                    bool canv = GalaxyScreen.instance.CanSendShipTo3DCoordinates(this.star.StarPosition, i);
                    if (canv)
                    {
                        this.star.visited[i] = true; 
                    }
                }
            }
            return remove;
        }

        /// <summary>
        /// Resolves the rift's outcome. It collects stationary fleets at the rift star, builds the
        /// ships or effect for the current type, then takes one of three paths: a combat for the
        /// player's fleet, an auto-resolved fight for another race's fleet that is at war with the
        /// arrivals, or direct application of the effect with a popup.
        /// </summary>
        internal void Execute()
        {
            // Runs before fleets are scanned, so the scan works on the list as FleetCleanup leaves
            // it.
            Level.FleetCleanup();

            executing = false;
            List<Fleet> fleetsHere = new List<Fleet>();
            // Only fleets that are not moving and whose startStar is the rift's star count as
            // present.
            for (int i = 0; i < Level.fleets.Count; i++)
            {
                if (Level.fleets[i].moving == false)
                {
                    if (Level.fleets[i].startStar == star.starNumber)
                    {
                        fleetsHere.Add(Level.fleets[i]);
                    }
                }
            }

            Star nearStar = Level.galaxy.stars[this.nearStar];
            Planet nearPlanet = Level.galaxy.stars[this.nearStar].planets[this.nearPlanet];

            int owner = nearPlanet.owner;

            bool allNative = fleetsHere.Count == 0;
            bool anyNative = true;
            bool allFriendly = true;
            bool isMyFleetHere = false;
            Fleet aFleet = null;
            Fleet mineFleet = null;

            List<int> ownersHere = new List<int>();
            //populate the list of owners here
            for (int j = 0; j < fleetsHere.Count; j++)
            {
                if (fleetsHere[j].owner != owner)
                {
                    allFriendly = false;
                }
                if (fleetsHere[j].owner == owner)
                {
                    anyNative = true;
                }
                // If several of the player's fleets are present, the last one found is used.
                if (fleetsHere[j].owner == Level.myRace)
                {
                    isMyFleetHere = true;
                    mineFleet = fleetsHere[j];
                }
                if (!ownersHere.Contains(fleetsHere[j].owner))
                {
                    ownersHere.Add(fleetsHere[j].owner);
                }
            }

            // A random present fleet is chosen, used as the opponent when the player is absent.
            if (fleetsHere.Count > 0)
            {
                aFleet = fleetsHere[Shared.random.Next(0, fleetsHere.Count)];
            }

            Fleet shipsToEncounter = null;

            int numFrigates = 2;
            int numCruisers = 2;
            int numDreadnoughts = 10;
            int numStructures = 5;
            int raceNum = nearPlanet.owner;

            // The race the outcome is credited to: the player's fleet owner if present, else the
            // random fleet's owner, else the planet owner, which may be negative for an unowned
            // planet.
            if (mineFleet != null)
            {
                raceNum = mineFleet.owner;
            }
            else if (aFleet != null)
            {
                raceNum = aFleet.owner;
            }


            // Places two ruin deposits. The reveal indexes races by planet owner, so it runs only
            // when the planet has an owner.
            if (type == RiftType.AddAncientRuins)
            {
                // Two ruin deposits are placed. The reveal below indexes races by planet owner, so
                // it runs only when the planet has an owner.
                nearPlanet.placeDeposit(Deposit.DepositType.AncientRuins);
                nearPlanet.placeDeposit(Deposit.DepositType.AncientRuins);

                if (nearPlanet.owner >= 0)
                    Level.races[nearPlanet.owner].RevealDepositsInExploredAreas(Deposit.DepositType.AncientRuins);
            }
            if (type == RiftType.Asteroids)
            {
                // Outcomes that spawn objects load a design from the content folder and credit it
                // to the last race in Level.races. The fleet is created at the rift star with an
                // empty list and filled below.
                string path = System.IO.Path.Combine(Shared.Content.RootDirectory, "Races/Renegades/DefaultShipDesigns/");
                ModularShip ms = ModularShip.Load(path+"Asteroid.ship", Level.races[Level.races.Count - 1].name);
                
                shipsToEncounter = new Fleet(Level.races.Count - 1, star.starNumber, new List<Ship>());

                // s is only a template; the clones are the ships that enter the fleet. Here two
                // identical asteroid wrecks are added, each a motionless structure flagged
                // notAShip.
                Ship s = new Ship(ms, Level.races.Count - 1);
                Ship s2 = s.Clone();
                s2.state = Ship.ShipState.Wreck;
                s2.speed = 0;
                s2.shipClass = Ship.ShipClass.Structure;
                s2.notAShip = true;

                shipsToEncounter.AddShip(s2);

                s2 = s.Clone();
                s2.state = Ship.ShipState.Wreck;
                s2.speed = 0;
                s2.shipClass = Ship.ShipClass.Structure;
                s2.notAShip = true;

                shipsToEncounter.AddShip(s2);
            }
            if (type == RiftType.Commander)
            {
                string path = System.IO.Path.Combine(Shared.Content.RootDirectory, "Races/Renegades/DefaultShipDesigns/");
                ModularShip ms = ModularShip.Load(path+"Asteroid.ship", Level.races[Level.races.Count - 1].name);

                shipsToEncounter = new Fleet(Level.races.Count - 1, star.starNumber, new List<Ship>());

                // One escape pod: a wreck at a fifth of the model scale, marked as retreating.
                // CreatePopup turns it into a recruited captain or leader.
                Ship s = new Ship(ms, Level.races.Count - 1);
                Ship s2 = s.Clone();
                s2.state = Ship.ShipState.Wreck;
                s2.speed = 0;
                s2.name = "Escape Pod";
                s2.shipDesign.shipName = "Escape Pod";
                s2.retreating = true;
                s2.shipDesign.hulls[0].modelScale /= 5;
                s2.shipClass = Ship.ShipClass.Structure;
                s2.notAShip = false;

                shipsToEncounter.AddShip(s2);
            }
            if (type == RiftType.DestroyShip)
            {
                string path = System.IO.Path.Combine(Shared.Content.RootDirectory, "Races/Renegades/DefaultShipDesigns/");
                ModularShip ms = ModularShip.Load(path+"Missile.ship", Level.races[Level.races.Count - 1].name);

                shipsToEncounter = new Fleet(Level.races.Count - 1, star.starNumber, new List<Ship>());

                // A stationary, live mine that dies when it fires. Its self-destruct countdown is
                // 1 and its blast size is 5.
                Ship s = new Ship(ms, Level.races.Count - 1);
                Ship s2 = s.Clone();
                s2.state = Ship.ShipState.Alive;
                s2.speed = 0;
                s2.shipDesign.combatSpeed = 0;
                s2.name = "Space Mine";
                s2.shipDesign.shipName = "Space Mine";
                s2.shipClass = Ship.ShipClass.Structure;
                s2.dieOnFire = true;
                s2.notAShip = false;
                s2.selfdestructing=true;
                s2.selfdestructSize=5;
                s2.selfdestructCountdown = 1;

                shipsToEncounter.AddShip(s2);
            }
            if (type == RiftType.EnemyShips)
            {
                // Picks a race other than the planet owner from indices 0 to Count - 2, since Next
                // excludes Count - 1 and the last race is never picked. With two races or fewer
                // the loop does not run and the planet owner is kept. GenerateFreeFleet returns
                // null for a negative owner.
                int ownerNum = nearPlanet.owner;
                while (ownerNum == nearPlanet.owner && Level.races.Count > 2)
                {
                    ownerNum = Shared.random.Next(0, Level.races.Count - 1);
                }
                shipsToEncounter = GenerateFreeFleet(ownerNum, false);
            }
            if (type == RiftType.FreezeLock)
            {
                // Sets a freeze of 5 turns. On the popup path CreatePopup overwrites it with 10 to
                // 19 turns.
                nearPlanet.temporalFreeze = 5;
            }
            if (type == RiftType.FriendlyShips)
            {
                bool safe = false;

                // Builds a fleet for the planet owner, not promoted. With no owner or no
                // affordable ships the result is null, so the outcome falls back to Nothing.
                shipsToEncounter = GenerateFreeFleet(nearPlanet.owner, safe);

                if (shipsToEncounter == null || shipsToEncounter.ships.Count == 0)
                {
                    shipsToEncounter = null;
                    type = RiftType.Nothing;
                }
            }
            if (type == RiftType.Nothing)
            {
            }
            if (type == RiftType.ResearchVirus)
            {
            }
            if ( type ==  RiftType.RevenantPlanet)
            {
            }
            if (type == RiftType.Revenants)
            {
                // Revenants need an owned planet, because their strength is read from that owner's
                // military score.
                if (nearPlanet.owner < 0)
                {
                    type = RiftType.Nothing;
                }
                else
                {
                    int strength = GalaxyAI.militaryFleetStrengthScore[nearPlanet.owner];

                    shipsToEncounter = ShipDesignCreator.CreateRevenantFleet(strength, true);                
                }
            }
            if (type == RiftType.Salvage)
            {
                // Wrecks from a race other than the player's fleet owner, or the planet owner if
                // the player is absent; the choice rule is the same as for EnemyShips. With a
                // budget of 1 command point, only a frigate costing at most 1 fits, so the fleet
                // is at most one ship before cloning.
                int where = nearPlanet.owner;
                if (mineFleet != null) where = mineFleet.owner;
                int ownerNum = where;
                while (ownerNum == where && Level.races.Count > 2)
                {
                    ownerNum = Shared.random.Next(0, Level.races.Count - 1);
                }
                shipsToEncounter = GenerateFreeFleet(ownerNum, 1, false);
                // Adds 2 to 5 clones of the first ship, so a single generated ship becomes 3 to 6
                // wrecks. The null check skips both loops when no fleet could be built.
                int numShips = Shared.random.Next(2, 6);
                for (int i = 0; shipsToEncounter != null && i < numShips; i++)
                {
                    shipsToEncounter.ships.Add(shipsToEncounter.ships[0].Clone());
                }
                for (int i = 0; shipsToEncounter != null && i < shipsToEncounter.ships.Count; i++)
                {
                    shipsToEncounter.ships[i].state = Ship.ShipState.Wreck;
                }
            }
            if ( type ==  RiftType.SpeedUp)
            {
            }
            // Same as Salvage, but the source ship has its weapons promoted before being cloned
            // into wrecks.
            if (type == RiftType.Technology)
            {
                int where = nearPlanet.owner;
                if (mineFleet != null) where = mineFleet.owner;
                int ownerNum = where;
                while (ownerNum == where && Level.races.Count > 2)
                {
                    ownerNum = Shared.random.Next(0, Level.races.Count - 1);
                }
                shipsToEncounter = GenerateFreeFleet(ownerNum, 1, true);
                int numShips = Shared.random.Next(2, 6);
                for (int i = 0; shipsToEncounter != null && i < numShips; i++)
                {
                    shipsToEncounter.ships.Add(shipsToEncounter.ships[0].Clone());
                }
                for (int i = 0; shipsToEncounter != null && i < shipsToEncounter.ships.Count; i++)
                {
                    shipsToEncounter.ships[i].state = Ship.ShipState.Wreck;
                }
            }
            if ( type ==  RiftType.TimeExpand)
            {
            }

            // The arguments are positional: 2 obscuring nebulae, 2 ion storms, 10 asteroids and 5
            // large asteroids, with nebula size 4, ion storm size 2 and asteroid cluster 1. The
            // local names describe ship counts, but the callee reads them as feature counts.
            GenerateDeployables(numFrigates, numCruisers, numDreadnoughts, numStructures, 4, 2, 1);

            // Places the generated fleet at the rift star's current position. Fresh vectors are
            // built from the star's coordinates.
            if (shipsToEncounter != null)
            {
                shipsToEncounter.startStar = star.starNumber;
                shipsToEncounter.startStarLoc = new Vector3(star.StarPosition.X,star.StarPosition.Y,star.StarPosition.Z);
                shipsToEncounter.currentLoc = new Vector3(star.StarPosition.X, star.StarPosition.Y, star.StarPosition.Z);
            }

            bool destroyed = false; 
            // Player path: the player's ships defend against whatever came through. When nothing
            // came through, a single invisible structure with state Unexist stands in so that the
            // combat has an attacking side.
            if (mineFleet != null)
            {
                List<Ship> attackers = new List<Ship>();
                if (shipsToEncounter != null)
                {
                    attackers.AddRange(shipsToEncounter.ships);
                }
                else
                {
                    string path = System.IO.Path.Combine(Shared.Content.RootDirectory, "Races/Renegades/DefaultShipDesigns/");
                    ModularShip ms = ModularShip.Load(path+"Asteroid.ship", Level.races[Level.races.Count - 1].name);

                    shipsToEncounter = new Fleet(Level.races.Count - 1, star.starNumber, new List<Ship>());

                    Ship s = new Ship(ms, Level.races.Count - 1);
                    Ship s2 = s.Clone();
                    s2.state = Ship.ShipState.Unexist;
                    s2.speed = 0;
                    s2.shipDesign.combatSpeed = 0;
                    s2.name = "Nothing";
                    s2.shipDesign.shipName = "Nothing";
                    s2.shipDesign.hulls[0].modelScale /= 5;
                    s2.shipClass = Ship.ShipClass.Structure;
                    s2.notAShip = true;


                    attackers.Add(s2);
                }

                List<Ship> defenders = mineFleet.ships;
                // Stored before the switch, because ExecuteFleetCombat reads fleetEmerge and the
                // combat receives this rift.
                this.fleetEmerge = attackers;
                this.riftOpenTurns = Shared.random.Next(3, 5);

                Music.PlayJingle("Jingle Big Discovery", 1);
                Shared.SwitchToFleetCombat(defenders, attackers, this);
            }
            else if (aFleet != null && shipsToEncounter != null)
            {
                List<Ship> defenders = shipsToEncounter.ships;
                List<Ship> attackers = aFleet.ships;


                //if they're at war with the ships at the dimensional split, attack
                if (shipsToEncounter.owner != aFleet.owner)
                {
                    bool atWar = false;
                    for (int i = 0; i < Level.races[shipsToEncounter.owner].treaties.Count; i++)
                    {
                        if (Level.races[shipsToEncounter.owner].treaties[i].type == Diplomacy.Treaty.TreatyType.War)
                        {
                            if (Level.races[shipsToEncounter.owner].treaties[i].raceOfReceiver == aFleet.owner)
                            {
                                atWar = true;
                            }
                        }
                    }
                    for (int i = 0; i < Level.races[aFleet.owner].treaties.Count; i++)
                    {
                        if (Level.races[aFleet.owner].treaties[i].type == Diplomacy.Treaty.TreatyType.War)
                        {
                            if (Level.races[aFleet.owner].treaties[i].raceOfReceiver == shipsToEncounter.owner)
                            {
                                atWar = true;
                            }
                        }
                    }
                    if (atWar)
                    {
                        Shared.AutoResolveFleetCombat(attackers, defenders,null, star.starNumber);
                        destroyed = true;
                        // After auto-resolve, the arrivals count as destroyed only if none of them
                        // is still Alive.
                        for (int i = 0; i < defenders.Count; i++)
                        {
                            if (defenders[i].state == Ship.ShipState.Alive)
                            {
                                destroyed = false;
                            }
                        }
                    }
                }

                
            }
            else
            {
                // No fleet is here, or no ships came through for a present fleet. The effect
                // applies without combat, and the popup is credited to raceNum.
                destroyed = false;
                CreatePopup(nearPlanet, raceNum, false);

                // Generated friendly or enemy fleets join the galaxy's fleet list as they are. A
                // FriendlyShips rift with no fleet has already become Nothing, so it adds nothing
                // here.
                if (this.type == RiftType.FriendlyShips)
                {
                    Level.fleets.Add(shipsToEncounter);
                }
                if (this.type == RiftType.EnemyShips && shipsToEncounter != null)
                {
                    Level.fleets.Add(shipsToEncounter);
                }
                if (this.type == RiftType.Revenants)
                {
                    if (shipsToEncounter.ships.Count > 0)
                    {
                        Shared.DispatchRevenants(shipsToEncounter.ships, this);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the deployable list from four templates, adding the requested number of clones
        /// of each in the order asteroids, large asteroids, nebulae, ion storms. The cluster
        /// arguments set the nebula and ion storm sizes and the asteroid count per deployable; a
        /// large asteroid has a fixed count of 1.
        /// </summary>
        private void GenerateDeployables(int numGreenNebula, int numIonStorm, int numAsteroid, int numAsteroidLarge, int clusterGreenNebula, int clusterIonStorm, int clusterAsteroid)
        {
            
            this.deployables = new List<Deployable>();
            Deployable a = new Deployable("Asteroid", clusterAsteroid, Weapon.WeaponSpawn.Asteroid);
            Deployable al = new Deployable("Large Asteroid", 1, Weapon.WeaponSpawn.LargeAsteroid);
            Deployable g = new Deployable("Obscuring Nebula", 1, Weapon.WeaponSpawn.CloakingField);
            Deployable i = new Deployable("Ion Storm", 1, Weapon.WeaponSpawn.IonStorm);
            a.natural = true;
            al.natural = true;

            g.natural = true;
            g.size = clusterGreenNebula;
            i.size = clusterIonStorm;
            i.natural = true;
            for (int j = 0; j < numAsteroid; j++)
            {
                this.deployables.Add(a.Clone());
            }
            for (int j = 0; j < numAsteroidLarge; j++)
            {
                this.deployables.Add(al.Clone());
            }

            for (int j = 0; j < numGreenNebula; j++)
            {
                this.deployables.Add(g.Clone());
            }
            for (int j = 0; j < numIonStorm; j++)
            {
                this.deployables.Add(i.Clone());
            }
        }

        /// <summary>
        /// Sets a budget from half of the race's unused command points, capped at a quarter of its
        /// total. For example, 40 total and 10 used give min(15, 10) = 10, then a random budget
        /// from 2 to 10. Budgets below 2 pass through unchanged. Returns null for a negative owner.
        /// </summary>
        private Fleet GenerateFreeFleet(int owner, bool prototype)
        {
            if (owner < 0) return null;

            int commandPointsLeft = (Level.races[owner].commandPoints - Level.races[owner].commandPointsUsed)/2;
            commandPointsLeft = Math.Min(commandPointsLeft, Level.races[owner].commandPoints / 4);

            if (commandPointsLeft >= 2)
            {
                commandPointsLeft = Shared.random.Next(2, commandPointsLeft + 1);
            }
            return this.GenerateFreeFleet(owner, commandPointsLeft, prototype);
        }

        /// <summary>
        /// Builds a fleet for the owner within a command-point budget from its strongest finished
        /// designs. It returns null when no ship fits.
        /// </summary>
        private Fleet GenerateFreeFleet(int owner, int commandPointsLeft, bool prototype)
        {

            Ship f = null;
            int score = int.MinValue;
            Ship c = null;
            int scoreC = int.MinValue;
            Ship dn = null;
            int scoreD = int.MinValue;
            Ship hull = null;

            // Among designs that are not editable and carry weapons, keeps the highest
            // MilitaryScore for each class: frigate, cruiser and battleship. Each candidate's
            // stats are refreshed before it is scored. A frigate with no weapons or modules of any
            // kind is remembered as a bare hull.
            for (int i = 0; i < Level.races[owner].shipDesigns.Count; i++)
            {
                if (!Level.races[owner].shipDesigns[i].shipDesign.editable)
                {
                    if (Level.races[owner].shipDesigns[i].shipDesign.weaponsAttached.Count > 0)
                    {
                        Level.races[owner].shipDesigns[i].UpdateModulesAndWeaponsAttached();
                        Level.races[owner].shipDesigns[i].UpdateStats();
                        int s = Level.races[owner].shipDesigns[i].MilitaryScore();
                        if (Level.races[owner].shipDesigns[i].shipDesign.shipClass == Ship.ShipClass.Frigate)
                        {
                            if (s > score)
                            {
                                f = Level.races[owner].shipDesigns[i];
                                score = s;
                            }
                        }
                        if (Level.races[owner].shipDesigns[i].shipDesign.shipClass == Ship.ShipClass.Cruiser)
                        {
                            if (s > scoreC)
                            {
                                c = Level.races[owner].shipDesigns[i];
                                scoreC = s;
                            }
                        }
                        if (Level.races[owner].shipDesigns[i].shipDesign.shipClass == Ship.ShipClass.Battleship)
                        {
                            if (s > scoreD)
                            {
                                dn = Level.races[owner].shipDesigns[i];
                                scoreD = s;
                            }
                        }
                    }

                    if (Level.races[owner].shipDesigns[i].shipDesign.weaponsAttached.Count == 0 && Level.races[owner].shipDesigns[i].shipDesign.modulesAttached.Count == 0 && Level.races[owner].shipDesigns[i].shipDesign.weaponsAttachedExtra.Count == 0 && Level.races[owner].shipDesigns[i].shipDesign.modulesAttachedExtra.Count == 0 && Level.races[owner].shipDesigns[i].shipDesign.shipClass == Ship.ShipClass.Frigate)
                    {
                        hull = Level.races[owner].shipDesigns[i];
                    }

                }
            }
            // The bare frigate hull is used only when no armed frigate exists.
            if (f == null)
            {
                f = hull;
            }

            #region not yet unlocked
            // A class the race has not unlocked is dropped, even when a design for it was found.
            if (!Level.races[owner].unlockedShips.Contains(Ship.ShipClass.Frigate))
            {
                f = null;
            }
            if (!Level.races[owner].unlockedShips.Contains(Ship.ShipClass.Cruiser))
            {
                c = null;
            }
            if (!Level.races[owner].unlockedShips.Contains(Ship.ShipClass.Battleship))
            {
                dn = null;
            }
            #endregion

            List<Ship> ships = new List<Ship>();
            // At most one battleship, and only if the budget strictly exceeds its cost plus one
            // cruiser and one frigate. For example, budget 10 with costs 5, 3 and 1 gives 10 > 9,
            // so a battleship is added and 5 points remain.
            if (dn != null && dn.commandPoints > 0)
            {
                if (commandPointsLeft > dn.commandPoints + (c != null ? c.commandPoints : 0) + (f != null ? f.commandPoints : 0))
                {
                    Ship sh = dn.Clone();
                    ships.Add(sh);
                    commandPointsLeft -= sh.commandPoints;
                }
            }

            // Fills with as many cruisers as the budget allows, but only when it is strictly above
            // one cruiser's cost. Continuing the example, 5 > 3 adds one cruiser and leaves 2.
            // Frigates use greater-or-equal, so the 2 remaining buy two 1-point frigates.
            if (c != null && c.commandPoints > 0)
            {
                if (commandPointsLeft > c.commandPoints)
                {
                    int howmany = commandPointsLeft / c.commandPoints;

                    for (int i = 0; i < howmany; i++)
                    {
                        Ship sh = c.Clone();
                        ships.Add(sh);
                        commandPointsLeft -= sh.commandPoints;
                    }
                }
            }
            if (f != null && f.commandPoints > 0)
            {
                if (commandPointsLeft >= f.commandPoints)
                {
                    int howmany = commandPointsLeft / f.commandPoints;

                    for (int i = 0; i < howmany; i++)
                    {
                        Ship sh = f.Clone();
                        ships.Add(sh);
                        commandPointsLeft -= sh.commandPoints;
                    }
                }
            }

            // A ship with no weapons, such as one built from the bare hull, gets two
            // forward-facing Laser Beams before its attachments are refreshed.
            for (int i = 0; i < ships.Count; i++)
            {
                if (ships[i].shipDesign.weaponsAttached.Count == 0)
                {
                    ships[i].shipDesign.weaponsAttached.Add("Laser Beam");
                    ships[i].shipDesign.weaponsAttached.Add("Laser Beam");
                    ships[i].shipDesign.weaponsAttachedFacing.Add(0);
                    ships[i].shipDesign.weaponsAttachedFacing.Add(0);
                }
                ships[i].UpdateModulesAndWeaponsAttached();
            }

            #region nonPrototype

            // With prototype set, every weapon is replaced by its promoted version and the ship's
            // attachments are refreshed.
            if (prototype)
            {
                for (int i = 0; i < ships.Count; i++)
                {
                    bool laser = false;
                    bool shield = false;
                    double r = Shared.random.NextDouble();
                    if (r > 0.50)
                    {
                        laser = true;
                        shield = false;
                    }
                    else
                    {
                        laser = false;
                        shield = true;
                    }
                    if (ships[i].shipDesign.weaponsAttached.Count > 0)
                    {
                        for (int which = 0; which < ships[i].shipDesign.weaponsAttached.Count; which++)
                        {
                            ships[i].shipDesign.weaponsAttached[which] = ShipDesignCreator.PromoteWeapon(ships[i].shipDesign.weaponsAttached[which]);
                        }
                        ships[i].UpdateModulesAndWeaponsAttached();
                    }
                }
            }
            #endregion


            if (ships.Count > 0)
            {
                Fleet fleet = new Fleet(owner, star.starNumber, ships);
                
                return fleet;
            }
            return null;
        }

        /// <summary>
        /// Runs inside the combat started by Execute. It hides the arrivals and clears their
        /// warp-in delay, then shortens every pending warp. The popup is credited to the defending
        /// fleet's owner, the combat is checked for a winner, and auto combat and AI are turned off
        /// for the player's ships.
        /// </summary>
        internal void ExecuteFleetCombat()
        {
            Star nearStar = Level.galaxy.stars[this.nearStar];
            Planet nearPlanet = Level.galaxy.stars[this.nearStar].planets[this.nearPlanet];

            int owner = FleetCombat.instance.defendingFleet.owner;
            for (int i = 0; i < fleetEmerge.Count; i++)
            {
                fleetEmerge[i].visible = false;
                fleetEmerge[i].warpInDelay = 0;
                // Runs once per arriving ship, so each warp counter drops by attackers × 15 for
                // every arrival. For example, 2 arrivals and 3 attacking ships cut it by 90, and
                // it is clamped at 0.
                for (int j = 0; j < FleetCombat.instance.warps.Count; j++)
                {
                    FleetCombat.instance.warps[j].turnsDelay = 0;

                    FleetCombat.instance.warps[j].counter -= (FleetCombat.instance.attackingFleet.ships.Count) * 15;
                    if (FleetCombat.instance.warps[j].counter < 0) FleetCombat.instance.warps[j].counter = 0;
                }
            }
            FleetCombat.instance.shipListWindow.Update(FleetCombat.instance.currentShipTurn);
            int researchPointsPlundered = Shared.random.Next(10, 25);
            int moneyScrapped = 0;
            



            this.CreatePopup(nearPlanet, owner, true);
            FleetCombat.instance.CheckForWinner();
            FleetCombat.instance.autoCombat = false;
            for (int i = 0; i < FleetCombat.instance.ships.Count; i++)
            {
                if (FleetCombat.instance.ships[i].owner == Level.myRace)
                {
                    FleetCombat.instance.ships[i].ai = false;
                }
            }

        }

        /// <summary>
        /// Applies the effect for the current type and queues its popup. In combat it also opens
        /// the victory window for most types. Several branches rewrite the type to Nothing, and the
        /// Nothing branch comes last, so a rewritten outcome still shows the "nothing emerges"
        /// popup during combat.
        /// </summary>
        private void CreatePopup(Planet planetAt, int riftOwner, bool inFleetCombat)
        {
            #region Ancient Ruins
            if (type == RiftType.AddAncientRuins)
            {
                string title = "Temporal Rift: Ancient Ruins";
                string text = "A Temporal Rift has opened and released a huge burst of temporal energy. Long-range sensors report that new ancient ruins have mysteriously appeared on the planet " + planetAt.name + ".";

                // Outside combat the player sees the message only when they can send a ship to the
                // planet's star.
                if (inFleetCombat || GalaxyScreen.instance.CanSendShipTo3DCoordinates(planetAt.parentStar.StarPosition, Level.myRace))
                {
                    MainUI.PopupInfo popupInfo = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.Basic);
                    popupInfo.AddImage(MainUI.researchIcon.whiteImage, 1.0f, false, new Vector2(0.075f, 0.1f));
                    popupInfo.AddTitle(title, 16, true);
                    popupInfo.AddText(text, 12, true, 0.1f, 0.75f);
                    popupInfo.AddRightButton("OK", null);
                    popupInfo.AddJingle("Jingle Big Discovery", 0.5f);

                    MainUI.popupQueue.Add(popupInfo);
                }

                if (inFleetCombat) 
                {
                    FleetCombat.instance.victoryWindow.Open(FleetCombat.instance.defendingFleet, FleetCombat.instance.attackingFleet, 0, 0, 0, 0, 0, 0, FleetCombatVictoryWindow.VictoryCondition.Victory, true);
                }
            }
            #endregion

            #region Asteroids
            if (type == RiftType.Asteroids)
            {
                // Asteroids have an effect only in combat; on the direct path the type becomes
                // Nothing.
                if (inFleetCombat)
                {
                    string title = "Temporal Rift: Asteroids";
                    string text = "A Temporal Rift has opened, but only a few asteroids have come through.";

                    MainUI.PopupInfo popupInfo = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.Basic);
                    popupInfo.AddImage(MainUI.researchIcon.whiteImage, 1.0f, false, new Vector2(0.075f, 0.1f));
                    popupInfo.AddTitle(title, 16, true);
                    popupInfo.AddText(text, 12, true, 0.1f, 0.75f);
                    popupInfo.AddRightButton("OK", null);
                    popupInfo.AddJingle("Jingle Big Discovery", 0.5f);

                    MainUI.popupQueue.Add(popupInfo);

                    if (inFleetCombat)
                    {
                        FleetCombat.instance.victoryWindow.Open(FleetCombat.instance.defendingFleet, FleetCombat.instance.attackingFleet, 0, 0, 0, 0, 0, 0, FleetCombatVictoryWindow.VictoryCondition.Victory, true);
                    }
                }
                else
                {
                    type = RiftType.Nothing;
                }
            }
            #endregion

            #region Commander
            if (type == RiftType.Commander)
            {
                if (inFleetCombat)
                {
                    ShipCaptain newCaptain = null;
                    PlanetLeader newLeader = null;
                    // Picks either a captain or a leader for the race the rift is credited to. The
                    // recruit always joins the player's race, at no hiring cost and with upkeep
                    // capped at zero. If both are returned, both join and the leader's text and
                    // title are shown.
                    Level.SelectCaptainOrLeaderAtRandom(riftOwner, ref newCaptain, ref newLeader);

                    MainUI.PopupInfo popupInfo = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.Basic);
                    string title = "";
                    string text = "";
                    if (newCaptain != null)
                    {
                        title = "Temporal Rift: Ship Captain";
                        text = "A Temporal Rift opens and an escape pod comes through carrying a stranded legendary ship captain from the future. \n \n " + newCaptain.name + " thanks you for the rescue and agrees to join your empire and work for free.";
                        newCaptain.costToHire = 0;
                        newCaptain.costPerTurn = Math.Min(newCaptain.costPerTurn, 0);
                        Level.races[Level.myRace].AddShipCaptain(newCaptain);
                        popupInfo.AddImage(newCaptain.Image(), 0.75f, false, new Vector2(0.075f, 0.1f));
                    }
                    if (newLeader != null)
                    {

                        title = "Temporal Rift: Planet Leader";
                        text = "A Temporal Rift opens and an escape pod comes through carrying a stranded legendary planet leader from the future. \n \n " + newLeader.name + " thanks you for the rescue and agrees to join your empire and work for free.";
                        newLeader.costToHire = 0;
                        newLeader.costPerTurn = Math.Min(newLeader.costPerTurn, 0);
                        Level.races[Level.myRace].AddPlanetLeader(newLeader);
                        popupInfo.AddImage(newLeader.Image(), 0.75f, false, new Vector2(0.075f, 0.1f));
                    }
                    
                    
                    popupInfo.AddTitle(title, 16, true);
                    popupInfo.AddText(text, 12, true, 0.1f, 0.75f);
                    popupInfo.AddRightButton("OK", null);
                    popupInfo.AddJingle("Jingle Big Discovery", 0.5f);

                    MainUI.popupQueue.Add(popupInfo);
                    if (inFleetCombat)
                    {
                        FleetCombat.instance.victoryWindow.Open(FleetCombat.instance.defendingFleet, FleetCombat.instance.attackingFleet, 0, 0, 0, 0, 0, 0, FleetCombatVictoryWindow.VictoryCondition.Victory, true);
                    }
                }
                else
                {
                    type = RiftType.Nothing;
                }
            }
            #endregion

            #region DestroyShips
            if (type == RiftType.DestroyShip)
            {
                if (inFleetCombat)
                {
                    string title = "Temporal Rift: Unexploded Mine";
                    string text = "A Temporal Rift opens and a piece of unexploded ordinance comes through from the future. Sensors indicate that the mine's detonator is about to trigger and it's going to be a big blast! Get your ships to a safe distance before it goes off!";

                    MainUI.PopupInfo popupInfo = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.Basic);
                    popupInfo.AddImage(MainUI.researchIcon.whiteImage, 1.0f, false, new Vector2(0.075f, 0.1f));
                    popupInfo.AddTitle(title, 16, true);
                    popupInfo.AddText(text, 12, true, 0.1f, 0.75f);
                    popupInfo.AddRightButton("OK", null);
                    popupInfo.AddJingle("Jingle Big Discovery", 0.5f);

                    MainUI.popupQueue.Add(popupInfo);
                }
            }
            #endregion

            #region EnemyShip
            if (type == RiftType.EnemyShips)
            {
                if (inFleetCombat)
                {
                    // The race is taken from the attacking fleet, which on the combat path is the
                    // set of ships that came through.
                    Race defender = Level.races[FleetCombat.instance.attackingFleet.owner];

                    string title = "Temporal Rift: " + defender.properName + " Ships";
                    string text = "A Temporal Rift opens and ships belonging to the " + defender.properName + " emerge. If you destroy the ships now, the " + defender.properName + " in this time will never know. If you retreat, the ships will seek out the nearest " + defender.properName + " planet and join their empire.";

                    MainUI.PopupInfo popupInfo = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.Basic);
                    popupInfo.AddImage(MainUI.researchIcon.whiteImage, 1.0f, false, new Vector2(0.075f, 0.1f));
                    popupInfo.AddTitle(title, 16, true);
                    popupInfo.AddText(text, 12, true, 0.1f, 0.75f);
                    popupInfo.AddRightButton("OK", null);
                    popupInfo.AddJingle("Jingle Big Discovery", 0.5f);

                    MainUI.popupQueue.Add(popupInfo);
                }
            }
            #endregion

            #region Freeze Lock
            if (type == RiftType.FreezeLock)
            {
                // Replaces any freeze value set in Execute with 10 to 19 turns, since the upper
                // bound of 20 is excluded. The count is read back into the message.
                planetAt.temporalFreeze = Shared.random.Next(10, 20);

                string title = "Temporal Rift: Temporal Freeze";
                string text = "A Temporal Rift opens and releases a huge burst of temporal energy. Long-Range sensors report that the planet " + planetAt.name + " has been trapped in a temporal bubble and will be frozen in time for the next " + planetAt.temporalFreeze + " turns.";

                if (inFleetCombat || GalaxyScreen.instance.CanSendShipTo3DCoordinates(planetAt.parentStar.StarPosition, Level.myRace))
                {
                    MainUI.PopupInfo popupInfo = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.Basic);
                    popupInfo.AddImage(MainUI.researchIcon.whiteImage, 1.0f, false, new Vector2(0.075f, 0.1f));
                    popupInfo.AddTitle(title, 16, true);
                    popupInfo.AddText(text, 12, true, 0.1f, 0.75f);
                    popupInfo.AddRightButton("OK", null);
                    popupInfo.AddJingle("Jingle Big Discovery", 0.5f);

                    MainUI.popupQueue.Add(popupInfo);
                }

                if (inFleetCombat)
                {
                    FleetCombat.instance.victoryWindow.Open(FleetCombat.instance.defendingFleet, FleetCombat.instance.attackingFleet, 0, 0, 0, 0, 0, 0, FleetCombatVictoryWindow.VictoryCondition.Victory, true);
                }
            }
            #endregion

            #region Friendly Ships
            if (type == RiftType.FriendlyShips)
            {
                // The generated fleet was made for the planet owner, so the popup appears only
                // when that owner is the player.
                if (planetAt.owner == Level.myRace)
                {
                    Race defender = Level.races[planetAt.owner];

                    string title = "Temporal Rift: " + defender.properName + " Ships!";
                    string text = "A Temporal Rift opens and ships belonging to your race emerge undamaged! The ships have comparable technology to your own and join your empire for free.";


                    MainUI.PopupInfo popupInfo = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.Basic);
                    popupInfo.AddImage(MainUI.researchIcon.whiteImage, 1.0f, false, new Vector2(0.075f, 0.1f));
                    popupInfo.AddTitle(title, 16, true);
                    popupInfo.AddText(text, 12, true, 0.1f, 0.75f);
                    popupInfo.AddRightButton("OK", null);
                    popupInfo.AddJingle("Jingle Big Discovery", 0.5f);

                    MainUI.popupQueue.Add(popupInfo);
                }
            }
            #endregion

            #region Research Virus
            if (type == RiftType.ResearchVirus)
            {
                // Needs a research project in progress; without one the outcome becomes Nothing.
                if (Level.races[Level.myRace].currentResearchProject == null)
                {
                    type = RiftType.Nothing;
                }
                else
                {
                    if (inFleetCombat || planetAt.owner == Level.myRace)
                    {

                        string projectName = Level.races[Level.myRace].currentResearchProject.name;
                        // Integer division removes the rounded-down half. For example, 75 points
                        // loses 37 and keeps 38.
                        int researchLost = Level.races[Level.myRace].currentResearchProject.researchPoints / 2;
                        Level.races[Level.myRace].currentResearchProject.researchPoints -= researchLost;

                        string title = "Temporal Rift: Computer Virus";
                        string text = "A Temporal Rift opens and a data transmission is detected from the other side. The transmission contained a virus which has infected your computer systems, wiping out " + researchLost + " research points worth of progress toward the " + projectName + " technology.";

                        MainUI.PopupInfo popupInfo = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.Basic);
                        popupInfo.AddImage(MainUI.researchIcon.whiteImage, 1.0f, false, new Vector2(0.075f, 0.1f));
                        popupInfo.AddTitle(title, 16, true);
                        popupInfo.AddText(text, 12, true, 0.1f, 0.75f);
                        popupInfo.AddRightButton("OK", null);
                        popupInfo.AddJingle("Jingle Big Discovery", 0.5f);

                        MainUI.popupQueue.Add(popupInfo);
                    }
                    if (inFleetCombat)
                    {
                        FleetCombat.instance.victoryWindow.Open(FleetCombat.instance.defendingFleet, FleetCombat.instance.attackingFleet, 0, 0, 0, 0, 0, 0, FleetCombatVictoryWindow.VictoryCondition.Victory, true);
                    }

                }

            }
            #endregion

            #region Revenants
            if (type == RiftType.Revenants)
            {
                if (inFleetCombat)
                {
                    Fleet f = FleetCombat.instance.attackingFleet;

                    string title = "Temporal Rift: Revenant Ships!";
                    string text = "A Temporal Rift opens and " + f.ships.Count + " powerful Revenant ships emerge, ready for combat. Destroying the Revenant ships may yield some useful technology or salvageable material. If you fail to stop them during this encounter, they will head to a nearby populated planet and attack.";

                    MainUI.PopupInfo popupInfo = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.Basic);
                    popupInfo.AddImage(MainUI.researchIcon.whiteImage, 1.0f, false, new Vector2(0.075f, 0.1f));
                    popupInfo.AddTitle(title, 16, true);
                    popupInfo.AddText(text, 12, true, 0.1f, 0.75f);
                    popupInfo.AddRightButton("OK", null);
                    popupInfo.AddJingle("Jingle War Negative", 0.5f);

                    MainUI.popupQueue.Add(popupInfo);
                }
            }
            #endregion

            #region Salvage
            if (type == RiftType.Salvage)
            {
                if (inFleetCombat)
                {
                    // The fifth argument to the victory window carries scrap, which is 0 or 1 with
                    // even odds.
                    int money = 0;
                    int data = 0;
                    int scrap = 0;
                    money = Shared.random.Next(1, 5);
                    if (Shared.random.NextDouble() > 0.5)
                    {
                        data = 1;
                    }
                    if (Shared.random.NextDouble() > 0.5)
                    {
                        scrap = 1;
                    }


                    string title = "Temporal Rift: Salvage";
                    string text = "A Temporal Rift opens and scrap metal spews out from the final battle with the Revenants in the future. As your ships are the first on the scene, you're free to salvage it for money, data disks, and any working pieces of technology.";

                    MainUI.PopupInfo popupInfo = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.Basic);
                    popupInfo.AddImage(MainUI.researchIcon.whiteImage, 1.0f, false, new Vector2(0.075f, 0.1f));
                    popupInfo.AddTitle(title, 16, true);
                    popupInfo.AddText(text, 12, true, 0.1f, 0.75f);
                    popupInfo.AddRightButton("OK", null);
                    popupInfo.AddJingle("Jingle Big Discovery", 0.5f);

                    MainUI.popupQueue.Add(popupInfo);
                    FleetCombat.instance.victoryWindow.Open(FleetCombat.instance.defendingFleet, FleetCombat.instance.attackingFleet, 0, 0, scrap, 0, 0, 0, FleetCombatVictoryWindow.VictoryCondition.Victory, true);
                }
            }
            #endregion

            #region Speed Up
            if (type == RiftType.SpeedUp)
            {
                // Sets acceleration to 10 to 19 turns and quotes that value in the message.
                planetAt.temporalAcceleration = Shared.random.Next(10, 20);

                string title = "Temporal Rift: Temporal Acceleration";
                string text = "A Temporal Rift opens and releases a huge burst of temporal energy. Sensors report that the planet " + planetAt.name + " is now experiencing a temporal acceleration effect that will cause it to take double turns for the next " + planetAt.temporalAcceleration + " turns.";

                if (inFleetCombat || GalaxyScreen.instance.CanSendShipTo3DCoordinates(planetAt.parentStar.StarPosition, Level.myRace))
                {
                    MainUI.PopupInfo popupInfo = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.Basic);
                    popupInfo.AddImage(MainUI.researchIcon.whiteImage, 1.0f, false, new Vector2(0.075f, 0.1f));
                    popupInfo.AddTitle(title, 16, true);
                    popupInfo.AddText(text, 12, true, 0.1f, 0.75f);
                    popupInfo.AddRightButton("OK", null);
                    popupInfo.AddJingle("Jingle Big Discovery", 0.5f);

                    MainUI.popupQueue.Add(popupInfo);
                }

                if (inFleetCombat)
                {
                    FleetCombat.instance.victoryWindow.Open(FleetCombat.instance.defendingFleet, FleetCombat.instance.attackingFleet, 0, 0, 0, 0, 0, 0, FleetCombatVictoryWindow.VictoryCondition.Victory, true);
                }
            }
            #endregion

            #region Technology
            if (type == RiftType.Technology)
            {
                if (inFleetCombat)
                {
                    int money = 0;
                    int resource = 0;
                    int data = 0;
                    money = Shared.random.Next(1, 5);
                    resource = Shared.random.Next(1, 3);
                   
                    if (Shared.random.NextDouble() > 0.5)
                    {
                        data = 1;
                    }


                    string title = "Temporal Rift: Salvage";
                    string text = "A Temporal Rift opens and scrap metal spews out from the final battle with the Revenants in the future. As your ships are the first on the scene, you're free to salvage it for money, data disks, and any working pieces of technology.";

                    MainUI.PopupInfo popupInfo = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.Basic);
                    popupInfo.AddImage(MainUI.researchIcon.whiteImage, 1.0f, false, new Vector2(0.075f, 0.1f));
                    popupInfo.AddTitle(title, 16, true);
                    popupInfo.AddText(text, 12, true, 0.1f, 0.75f);
                    popupInfo.AddRightButton("OK", null);
                    popupInfo.AddJingle("Jingle Big Discovery", 0.5f);

                    MainUI.popupQueue.Add(popupInfo);
                    FleetCombat.instance.victoryWindow.Open(FleetCombat.instance.defendingFleet, FleetCombat.instance.attackingFleet, 0, 0, 0, 0, 0, 0, FleetCombatVictoryWindow.VictoryCondition.Victory, true);
                
                }
            }
            #endregion

            #region Time Expand
            if (type == RiftType.TimeExpand)
            {
                // Requires an owned planet, and the planet's TemporalExpand must report success;
                // otherwise the outcome becomes Nothing.
                if (planetAt.owner < 0)
                {
                    type = RiftType.Nothing;
                }
                else
                {
                    bool result = planetAt.TemporalExpand();

                    if (!result)
                    {
                      type = RiftType.Nothing;
                    }
                    else
                    {

                        string title = "Temporal Rift: Temporal Bubble";
                        string text = "A Temporal Rift opens and releases a huge burst of temporal energy. Sensors report that the planet " + planetAt.name + " has been trapped in a temporal bubble and pushed forward in time by at least 100,000 years. The civilisation on the planet has become extinct and the planetary infrastructure is completely gone, but ancient ruins now exist where the cities used to be.";

                        if (inFleetCombat || GalaxyScreen.instance.CanSendShipTo3DCoordinates(planetAt.parentStar.StarPosition, Level.myRace))
                        {
                            MainUI.PopupInfo popupInfo = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.Basic);
                            popupInfo.AddImage(MainUI.researchIcon.whiteImage, 1.0f, false, new Vector2(0.075f, 0.1f));
                            popupInfo.AddTitle(title, 16, true);
                            popupInfo.AddText(text, 12, true, 0.1f, 0.75f);
                            popupInfo.AddRightButton("OK", null);
                            popupInfo.AddJingle("Jingle Big Discovery", 0.5f);

                            MainUI.popupQueue.Add(popupInfo);
                        }
                        if (inFleetCombat)
                        {
                            FleetCombat.instance.victoryWindow.Open(FleetCombat.instance.defendingFleet, FleetCombat.instance.attackingFleet, 0, 0, 0, 0, 0, 0, FleetCombatVictoryWindow.VictoryCondition.Victory, true);
                        }
                    }
                }
            }
            #endregion

            #region Nothing
            if (type == RiftType.Nothing)
            {
                if (inFleetCombat)
                {
                    string title = "Temporal Rift: ???";
                    string text = "A Temporal Rift opens briefly, but nothing emerges.";

                    MainUI.PopupInfo popupInfo = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.Basic);
                    popupInfo.AddImage(MainUI.researchIcon.whiteImage, 1.0f, false, new Vector2(0.075f, 0.1f));
                    popupInfo.AddTitle(title, 16, true);
                    popupInfo.AddText(text, 12, true, 0.1f, 0.75f);
                    popupInfo.AddRightButton("OK", null);
                    popupInfo.AddJingle("Jingle Big Discovery", 0.5f);

                    MainUI.popupQueue.Add(popupInfo);
                    FleetCombat.instance.victoryWindow.Open(FleetCombat.instance.defendingFleet, FleetCombat.instance.attackingFleet, 0, 0, 0, 0, 0, 0, FleetCombatVictoryWindow.VictoryCondition.Victory, true);
                }
            }
            #endregion
        }

        /// <summary>
        /// The possible rift outcomes, read by Execute and CreatePopup.
        /// </summary>
        public enum RiftType
        {
            Nothing,
            Asteroids,
            DestroyShip,
            Salvage,
            Technology,
            Commander,
            ResearchVirus,
            Revenants,
            EnemyShips,
            FriendlyShips,
            FreezeLock,
            SpeedUp,
            AddAncientRuins,
            TimeExpand,
            RevenantPlanet
        };

        
    }
}
