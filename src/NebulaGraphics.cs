/*
 * Builds and draws the billboard particle clouds used for nebulae, storms and explosions, seen
 * through either the fleet camera or the planet camera. The constructor stores the nebula type and
 * lets SetVariables choose that type's tint, sizes, layer alphas, lobe separation and shader
 * effect. It then creates one dust handler and one gas handler per lobe and fills them through
 * Generate and AddTacticalNebula. Draw builds any handler whose built flag is false, then draws
 * dust subtractively and gas additively at a camera-dependent position. AttachExplosion copies
 * per-type timing and shake onto an Explosion, and UpdateAlpha/UpdateAlphaBy rescale layer
 * transparency.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Predestination
{
    /// <summary>
    /// Each instance owns its handler lists. Its size and look are fixed by the type given to the
    /// constructor, and SetVariables must run before any handler reads dust or gas.
    /// </summary>
    public class NebulaGraphics
    {
        /// <summary>
        /// Particle texture shared by every dust and gas handler. It is passed by reference into
        /// each GalaxyBillboardHandler constructor.
        /// </summary>
        Texture2D starBillboard;
        /// <summary>
        /// Billboard shader used for every draw. ContentManager returns a cached asset per name, so
        /// parameters set on it may be seen by other users of the same shader. That is why Draw
        /// sets "bobo" and "animating" again right before each handler draw.
        /// </summary>
        Effect effect2;
        /// <summary>
        /// Parallel to gasHandlers: index k in both lists is the same lobe. UpdateAlpha,
        /// UpdateAlphaBy and Draw loop over dustHandlers.Count and index gasHandlers with it, so
        /// the two lists must stay the same length.
        /// </summary>
        public List<GalaxyBillboardHandler> dustHandlers;
        public List<GalaxyBillboardHandler> gasHandlers;
        /// <summary>
        /// Base tint set by SetColour in 0–255 byte channels. Generate turns it into a 0–1 vector
        /// and multiplies it by colourMult.
        /// </summary>
        public Color colour;
        public int size;
        public int lobes;
        /// <summary>
        /// particleSize and nebulaSize are the per-particle radius bound and the shell scale handed
        /// to AddTacticalNebula. dust and gas are the base alphas that UpdateAlpha multiplies.
        /// </summary>
        private float particleSize;
        private float nebulaSize;
        private float colourMult;
        private float dust;
        private float gas;
        /// <summary>
        /// Scales how far lobes sit from the centre in Generate. A value of 0 puts every lobe at
        /// the centre.
        /// </summary>
        private float separation;
        /// <summary>
        /// Set to true by AttachExplosion.
        /// </summary>
        private bool explosion;
        /// <summary>
        /// Chooses which shader animation Draw computes. It is set only by SetVariables branches.
        /// </summary>
        public Nebula.NebulaEffect effect;
        public Nebula.NebulaType type;

        /// <summary>
        /// The order here matters. type is assigned before SetVariables reads it, and SetVariables
        /// runs before the handler loop copies dust and gas into each handler's alpha.
        /// </summary>
        public NebulaGraphics(Nebula.NebulaType nebulaType, int sizeIn, bool isExplosion)
        {
            this.size = sizeIn;
            this.type = nebulaType;
            this.starBillboard = Shared.Content.Load<Texture2D>("Nebulae\\gas3");
            effect2 = Shared.Content.Load<Effect>("Shaders\\optimisedfleetbillboard");
            // The noise texture is set once here rather than per draw.
            this.effect2.Parameters["perlinTexture"].SetValue(Shared.Content.Load<Texture2D>("Textures\\noise"));
            this.dustHandlers = new List<GalaxyBillboardHandler>();
            this.gasHandlers = new List<GalaxyBillboardHandler>();

            SetVariables();

            //Set up the nebula here
            int particles = GameOptions.fleetCombatNumParticlesPerNebula;
            int lobes = GameOptions.fleetCombatNumLobesPerNebula;
            // Explosions take their particle and lobe counts from separate GameOptions values, so
            // normal nebulae and explosions can be tuned apart.
            if (isExplosion == true)
            {
                particles = GameOptions.fleetCombatNumParticlesPerExplosion;
                lobes = GameOptions.fleetCombatNumLobesPerExplosion;
            }
            // The local lobes shadows the field until this assignment, so the field always matches
            // the number of handler pairs created below.
            this.lobes = lobes;
            // With one ring, each handler holds particles particles and Generate runs once.
            int rings = 1;

            for (int j = 0; j < lobes; j++)
            {
                // One dust and one gas handler per lobe, each sized for particles * rings
                // billboards. Generate adds exactly numParticles particles to each handler.
                dustHandlers.Add(new GalaxyBillboardHandler(ref starBillboard,
                    0.0f,
                    Shared.random,
                    particles * rings));
                gasHandlers.Add(new GalaxyBillboardHandler(ref starBillboard,
                    0.0f,
                    Shared.random,
                    particles * rings));

                // Initial layer alphas come straight from the type's base values. Later
                // UpdateAlpha calls rescale from these same bases.
                dustHandlers[j].alpha = this.dust;
                gasHandlers[j].alpha = this.gas;
                // Both layers are marked premultiplied, so their colour is treated as already
                // scaled by alpha.
                dustHandlers[j].premultiplied = true;
                gasHandlers[j].premultiplied = true;
            }

            // Each pass calls Generate once on every lobe's handler pair.
            for (int j = 0; j < rings; j++)
            {
                this.Generate(Vector3.Zero, particles);
            }


        }

        /// <summary>
        /// Sets the look of the nebula from type through a chain of independent if blocks. Exactly
        /// one block matches a given type. A type with no block keeps the defaults below, and keeps
        /// whatever colour and effect the fields already hold.
        /// </summary>
        public void SetVariables()
        {
            int numParticles = Shared.random.Next(12345, 54321);
            //Initial values
            particleSize = 0.015f;
            nebulaSize = 0.7f;
            
            colourMult = 1.0f;
            dust = 0.02f;
            gas = 0.03f;
            separation = 1f;
            explosion = false;

            // Green and IonStormExplosion share sizes (30, 1.2) and faint dust 0.002/gas 0.02.
            // They differ in tint and in separation (0.4 against 0).
            if (type == Nebula.NebulaType.GreenExplosion)
            {
                SetColour(Nebula.NebulaColour.Green);
                colourMult = 2f;
                effect = Nebula.NebulaEffect.Lightning;
                particleSize = 30f;
                nebulaSize = 1.2f;
                dust = 0.002f;
                gas = 0.02f;
                separation = 0.4f;
            }

            
            // Warpout is the only type with colourMult 8. White's 128/255 ≈ 0.50 per channel times
            // 8 ≈ 4.0 saturates every channel once the float Color constructor clamps it.
            // Separation 0 stacks all lobes at the centre.
            if (type == Nebula.NebulaType.Warpout)
            {
                SetColour(Nebula.NebulaColour.White);
                colourMult = 8.0f;
                effect = Nebula.NebulaEffect.None;
                particleSize = 42f;
                nebulaSize = 3.2f;
                dust = 0.002f;
                gas = 0.04f;
                separation = 0f;
            }

            // The orange, blue, pink, red and yellow explosions share identical sizes and alphas
            // (35, 2.8, dust 0.008, gas 0.16, separation 0.6) and differ only in tint.
            if (type == Nebula.NebulaType.OrangeExplosion)
            {
                SetColour(Nebula.NebulaColour.Orange);
                colourMult = 1f;
                effect = Nebula.NebulaEffect.Lightning;
                particleSize = 35f;
                nebulaSize = 2.8f;
                dust = 0.008f;
                gas = 0.16f;
                separation = 0.6f;
            }

            if (type == Nebula.NebulaType.BlueExplosion)
            {
                SetColour(Nebula.NebulaColour.Blue);
                colourMult = 1f;
                effect = Nebula.NebulaEffect.Lightning;
                particleSize = 35f;
                nebulaSize = 2.8f;
                dust = 0.008f;
                gas = 0.16f;
                separation = 0.6f;
            }

            if (type == Nebula.NebulaType.PinkExplosion)
            {
                SetColour(Nebula.NebulaColour.Pink);
                colourMult = 1f;
                effect = Nebula.NebulaEffect.Lightning;
                particleSize = 35f;
                nebulaSize = 2.8f;
                dust = 0.008f;
                gas = 0.16f;
                separation = 0.6f;
            }

            if (type == Nebula.NebulaType.RedExplosion)
            {
                SetColour(Nebula.NebulaColour.Red);
                colourMult = 1f;
                effect = Nebula.NebulaEffect.Lightning;
                particleSize = 35f;
                nebulaSize = 2.8f;
                dust = 0.008f;
                gas = 0.16f;
                separation = 0.6f;
            }

            if (type == Nebula.NebulaType.YellowExplosion)
            {
                SetColour(Nebula.NebulaColour.Yellow);
                colourMult = 1f;
                effect = Nebula.NebulaEffect.Lightning;
                particleSize = 35f;
                nebulaSize = 2.8f;
                dust = 0.008f;
                gas = 0.16f;
                separation = 0.6f;
            }

            // Purple uses colourMult 5 because its base tint (32,20,32) is the darkest listed
            // after black. It also halves gas to 0.08 and spreads lobes fully at separation 1.
            if (type == Nebula.NebulaType.PurpleExplosion)
            {
                SetColour(Nebula.NebulaColour.Purple);
                colourMult = 5f;
                effect = Nebula.NebulaEffect.Lightning;
                particleSize = 35f;
                nebulaSize = 2.8f;
                dust = 0.008f;
                gas = 0.08f;
                separation = 1f;
            }

            // Separation 0 here places every lobe at the centre, like Warpout.
            if (type == Nebula.NebulaType.IonStormExplosion)
            {
                SetColour(Nebula.NebulaColour.Blue);
                colourMult = 2f;
                effect = Nebula.NebulaEffect.Lightning;
                particleSize = 30f;
                nebulaSize = 1.2f;
                dust = 0.002f;
                gas = 0.02f;
                separation = 0.0f;
            }

            if (type == Nebula.NebulaType.LightningStorm)
            {
                SetColour(Nebula.NebulaColour.Blue);
                colourMult = 1f;
                effect = Nebula.NebulaEffect.Lightning;
                particleSize = 38f;
                nebulaSize = 3.2f;
                dust = 0.005f;
                gas = 0.07f;
                separation = 0.4f;
            }

            if (type == Nebula.NebulaType.IonStorm)
            {
                SetColour(Nebula.NebulaColour.Blue);
                colourMult = 1f;
                effect = Nebula.NebulaEffect.Lightning;
                particleSize = 38f;
                nebulaSize = 3.2f;
                dust = 0.004f;
                gas = 0.06f;
                separation = 0.4f;
            }

            if (type == Nebula.NebulaType.TemporalRift)
            {
                SetColour(Nebula.NebulaColour.Gray);
                colourMult = 1f;
                effect = Nebula.NebulaEffect.Lightning;
                particleSize = 38f;
                nebulaSize = 3.2f;
                dust = 0.004f;
                gas = 0.03f;
                separation = 0.4f;
            }

            if (type == Nebula.NebulaType.TemporalRiftHole)
            {
                SetColour(Nebula.NebulaColour.Black);
                colourMult = 1f;
                effect = Nebula.NebulaEffect.Lightning;
                particleSize = 38f;
                nebulaSize = 3.2f;
                dust = 0.008f;
                gas = 0.06f;
                separation = 0.4f;
            }

            // IceCloud is the only Pulsing type, which gives a slow triangle-wave shader value in
            // Draw. Its very low alphas (dust 0.0005, gas 0.004) are offset by colourMult 6.
            if (type == Nebula.NebulaType.IceCloud)
            {
                SetColour(Nebula.NebulaColour.Blue);
                colourMult = 6f;
                effect = Nebula.NebulaEffect.Pulsing;
                particleSize = 38f;
                nebulaSize = 3.2f;
                dust = 0.0005f;
                gas = 0.004f;
                separation = 0.4f;
            }

            // CloakingField is the only StaticLightning type. Its shader value in Draw never
            // changes with the frame.
            if (type == Nebula.NebulaType.CloakingField)
            {
                SetColour(Nebula.NebulaColour.Green);
                colourMult = 1f;
                effect = Nebula.NebulaEffect.StaticLightning;
                particleSize = 38f;
                nebulaSize = 3.2f;
                dust = 0.005f;
                gas = 0.04f;
                separation = 0.4f;
            }
            if (type == Nebula.NebulaType.FlameGas)
            {
                SetColour(Nebula.NebulaColour.Red);
                colourMult = 2.0f;
                effect = Nebula.NebulaEffect.Lightning;
                particleSize = 36f;
                nebulaSize = 3.6f;
                dust = 0.005f;
                gas = 0.04f;
                separation = 0.5f;
            }
            // DustCloud uses no shader effect, so Draw passes h = 0 with animating false.
            if (type == Nebula.NebulaType.DustCloud)
            {
                SetColour(Nebula.NebulaColour.Orange);
                colourMult = 6f;
                effect = Nebula.NebulaEffect.None;
                particleSize = 32f;
                nebulaSize = 3.2f;
                dust = 0.004f;
                gas = 0.004f;
                separation = 0.6f;
            }
            if (type == Nebula.NebulaType.GravityWell)
            {
                SetColour(Nebula.NebulaColour.Purple);
                colourMult = 2f;
                effect = Nebula.NebulaEffect.Lightning;
                particleSize = 36f;
                nebulaSize = 3.6f;
                dust = 0.008f;
                gas = 0.04f;
                separation = 0.5f;
            }

            // Planet-screen types are scaled ×4000 after the shared values. For example,
            // nebulaSize 2.8 → 11200 and particleSize 35 → 140000, matching the planet map's far
            // larger units.
            if (type == Nebula.NebulaType.PlanetCityExplosion)
            {
                SetColour(Nebula.NebulaColour.Purple);
                colourMult = 1f;
                effect = Nebula.NebulaEffect.Lightning;
                particleSize = 35f;
                nebulaSize = 2.8f;
                dust = 0.008f;
                gas = 0.16f;
                separation = 0.6f;

                nebulaSize *= 4000f;
                particleSize *= 4000f;
            }

            if (type == Nebula.NebulaType.PlanetInfrastructureExplosion)
            {
                SetColour(Nebula.NebulaColour.Yellow);
                colourMult = 1f;
                effect = Nebula.NebulaEffect.Lightning;
                particleSize = 35f;
                nebulaSize = 2.8f;
                dust = 0.008f;
                gas = 0.16f;
                separation = 0.6f;

                nebulaSize *= 4000f;
                particleSize *= 4000f;
            }

            if (type == Nebula.NebulaType.PlanetBuildingExplosion)
            {
                SetColour(Nebula.NebulaColour.Orange);
                colourMult = 1f;
                effect = Nebula.NebulaEffect.Lightning;
                particleSize = 35f;
                nebulaSize = 1.4f;
                dust = 0.008f;
                gas = 0.16f;
                separation = 0.6f;

                nebulaSize *= 4000f;
                particleSize *= 4000f;
            }

            if (type == Nebula.NebulaType.PlanetRoadExplosion)
            {
                SetColour(Nebula.NebulaColour.Red);
                colourMult = 1f;
                effect = Nebula.NebulaEffect.Lightning;
                particleSize = 35f;
                nebulaSize = 2.0f;
                dust = 0.008f;
                gas = 0.16f;
                separation = 0.6f;

                nebulaSize *= 4000f;
                particleSize *= 4000f;
            }
            if (type == Nebula.NebulaType.PlanetMissBombExplosion)
            {
                SetColour(Nebula.NebulaColour.Orange);
                colourMult = 1f;
                effect = Nebula.NebulaEffect.Lightning;
                particleSize = 35f;
                nebulaSize = 2.8f;
                dust = 0.008f;
                gas = 0.16f;
                separation = 0.6f;

                nebulaSize *= 4000f;
                particleSize *= 4000f;
            }

            if (type == Nebula.NebulaType.PlanetMissBeamExplosion)
            {
                SetColour(Nebula.NebulaColour.Red);
                colourMult = 1f;
                effect = Nebula.NebulaEffect.Lightning;
                particleSize = 35f;
                nebulaSize = 2.0f;
                dust = 0.008f;
                gas = 0.16f;
                separation = 0.6f;

                nebulaSize *= 4000f;
                particleSize *= 4000f;
            }

            if (type == Nebula.NebulaType.PlanetMissProjectileExplosion)
            {
                SetColour(Nebula.NebulaColour.Red);
                colourMult = 1f;
                effect = Nebula.NebulaEffect.Lightning;
                particleSize = 35f;
                nebulaSize = 2.0f;
                dust = 0.008f;
                gas = 0.16f;
                separation = 0.6f;

                nebulaSize *= 4000f;
                particleSize *= 4000f;
            }

            if (type == Nebula.NebulaType.PlanetMissTroopExplosion)
            {
                SetColour(Nebula.NebulaColour.Red);
                colourMult = 1f;
                effect = Nebula.NebulaEffect.Lightning;
                particleSize = 35f;
                nebulaSize = 1.4f;
                dust = 0.008f;
                gas = 0.16f;
                separation = 0.6f;

                nebulaSize *= 4000f;
                particleSize *= 4000f;
            }
        }

        /// <summary>
        /// Writes per-type animation length, screen-shake strength and linger-dust level onto the
        /// host explosion. A type with no block leaves those fields untouched.
        /// </summary>
        public void AttachExplosion(Explosion hostExplosion)
        {
            explosion = true;
            //Set the animation time first

            if (type == Nebula.NebulaType.GreenExplosion)
            { 
                hostExplosion.animFrames = 30;
                hostExplosion.baseScreenShakeFactor = 5.0f;
                hostExplosion.lingerDust = 1;
                // GreenExplosion is the only branch that assigns a sound effect name.
                hostExplosion.soundEffect = "explosion";
            }


            if (type == Nebula.NebulaType.Warpout)
            { 
                // Warpout lasts 30 frames per entry in hostExplosion.squares. For example, 3
                // squares give 90 frames, and an empty list gives 0.
                int squares = 1;
                squares = hostExplosion.squares.Count;
                hostExplosion.animFrames = 30 * squares;
                hostExplosion.baseScreenShakeFactor = 0f;
                hostExplosion.lingerDust = 0;
            }


            if (type == Nebula.NebulaType.OrangeExplosion)
            {
                hostExplosion.animFrames = 30;
                hostExplosion.baseScreenShakeFactor = 10f;
                hostExplosion.lingerDust = 2;
            }

            if (type == Nebula.NebulaType.BlueExplosion)
            {
                hostExplosion.animFrames = 30;
                hostExplosion.baseScreenShakeFactor = 10f;
                hostExplosion.lingerDust = 2;
            }

            if (type == Nebula.NebulaType.PinkExplosion)
            {
                hostExplosion.animFrames = 30;
                hostExplosion.baseScreenShakeFactor = 10f;
                hostExplosion.lingerDust = 2;
            }

            if (type == Nebula.NebulaType.RedExplosion)
            {
                hostExplosion.animFrames = 30;
                hostExplosion.baseScreenShakeFactor = 10f;
                hostExplosion.lingerDust = 2;
            }

            if (type == Nebula.NebulaType.YellowExplosion)
            {
                hostExplosion.animFrames = 30;
                hostExplosion.baseScreenShakeFactor = 10f;
                hostExplosion.lingerDust = 2;
            }


            if (type == Nebula.NebulaType.PurpleExplosion)
            {
                hostExplosion.animFrames = 60;
                hostExplosion.baseScreenShakeFactor = 20f;
                hostExplosion.lingerDust = 3;
            }


            if (type == Nebula.NebulaType.IonStormExplosion)
            {
                hostExplosion.animFrames = 30;
                hostExplosion.baseScreenShakeFactor = 0f;
                hostExplosion.lingerDust = 0;
            }


            // Storms, clouds, fields, flame gas and gravity wells get 600 frames with no shake or
            // linger dust, so they persist as area effects rather than bursts.
            if (type == Nebula.NebulaType.LightningStorm)
            {
                hostExplosion.animFrames = 600;
                hostExplosion.baseScreenShakeFactor = 0f;
                hostExplosion.lingerDust = 0;
            }

            if (type == Nebula.NebulaType.IonStorm)
            {
                hostExplosion.animFrames = 600;
                hostExplosion.baseScreenShakeFactor = 0f;
                hostExplosion.lingerDust = 0;
            }

            if (type == Nebula.NebulaType.TemporalRift)
            {
                hostExplosion.animFrames = 120;
                hostExplosion.baseScreenShakeFactor = 4f;
                hostExplosion.lingerDust = 0;
            }

            if (type == Nebula.NebulaType.TemporalRiftHole)
            {
                hostExplosion.animFrames = 60;
                hostExplosion.baseScreenShakeFactor = 8f;
                hostExplosion.lingerDust = 0;
            }

            if (type == Nebula.NebulaType.IceCloud)
            {
                hostExplosion.animFrames = 600;
                hostExplosion.baseScreenShakeFactor = 0f;
                hostExplosion.lingerDust = 0;
            }
            if (type == Nebula.NebulaType.DustCloud)
            {
                hostExplosion.animFrames = 600;
                hostExplosion.baseScreenShakeFactor = 0f;
                hostExplosion.lingerDust = 0;
            }
            if (type == Nebula.NebulaType.CloakingField)
            {
                hostExplosion.animFrames = 600;
                hostExplosion.baseScreenShakeFactor = 0f;
                hostExplosion.lingerDust = 0;
            }
            if (type == Nebula.NebulaType.FlameGas)
            {
                hostExplosion.animFrames = 600;
                hostExplosion.baseScreenShakeFactor = 0f;
                hostExplosion.lingerDust = 0;
            }
            if (type == Nebula.NebulaType.GravityWell)
            {
                hostExplosion.animFrames = 600;
                hostExplosion.baseScreenShakeFactor = 0f;
                hostExplosion.lingerDust = 0;
            }

            // The planet explosions run 15–60 frames, with shake from 2 to 10 and linger dust from
            // 2 to 4. The city blast is the longest and strongest.
            if (type == Nebula.NebulaType.PlanetCityExplosion)
            {
                hostExplosion.animFrames = 60;
                hostExplosion.baseScreenShakeFactor = 10f;
                hostExplosion.lingerDust = 4;
            }

            if (type == Nebula.NebulaType.PlanetInfrastructureExplosion)
            {
                hostExplosion.animFrames = 30;
                hostExplosion.baseScreenShakeFactor = 6f;
                hostExplosion.lingerDust = 3;
            }

            if (type == Nebula.NebulaType.PlanetBuildingExplosion)
            {
                hostExplosion.animFrames = 15;
                hostExplosion.baseScreenShakeFactor = 4f;
                hostExplosion.lingerDust = 3;
            }

            if (type == Nebula.NebulaType.PlanetRoadExplosion)
            {
                hostExplosion.animFrames = 15;
                hostExplosion.baseScreenShakeFactor = 4f;
                hostExplosion.lingerDust = 2;
            }

            if (type == Nebula.NebulaType.PlanetMissBombExplosion)
            {
                hostExplosion.animFrames = 20;
                hostExplosion.baseScreenShakeFactor = 4f;
                hostExplosion.lingerDust = 2;
            }

            if (type == Nebula.NebulaType.PlanetMissBeamExplosion)
            {
                hostExplosion.animFrames = 15;
                hostExplosion.baseScreenShakeFactor = 2f;
                hostExplosion.lingerDust = 2;
            }

            if (type == Nebula.NebulaType.PlanetMissProjectileExplosion)
            {
                hostExplosion.animFrames = 15;
                hostExplosion.baseScreenShakeFactor = 2f;
                hostExplosion.lingerDust = 2;
            }

            if (type == Nebula.NebulaType.PlanetMissTroopExplosion)
            {
                hostExplosion.animFrames = 15;
                hostExplosion.baseScreenShakeFactor = 2f;
                hostExplosion.lingerDust = 2;
            }

        }

        /// <summary>
        /// Maps a colour name to a byte-channel tint. Most tints keep channels at or below 64 and
        /// rely on colourMult for brightness. A name with no branch leaves colour unchanged.
        /// </summary>
        private void SetColour(Nebula.NebulaColour color)
        {
            if (color == Nebula.NebulaColour.Green)
            {
                this.colour = new Color(32, 64, 32);

            }
            else if (color == Nebula.NebulaColour.Yellow)
            {
                this.colour = new Color(64, 64, 16);
            }
            else if (color == Nebula.NebulaColour.Red)
            {
                this.colour = new Color(64, 32, 32);
            }

            else if (color == Nebula.NebulaColour.Purple)
            {
                this.colour = new Color(32, 20, 32);
            }

            else if (color == Nebula.NebulaColour.Blue)
            {
                this.colour = new Color(28, 36, 64);
            }
            else if (color == Nebula.NebulaColour.Orange)
            {
                this.colour = new Color(64, 54, 16);
            }
            else if (color == Nebula.NebulaColour.Pink)
            {
                this.colour = new Color(64, 58, 58);
            }
            else if (color == Nebula.NebulaColour.White)
            {
                // White is the only tint with channels above 64.
                this.colour = new Color(128, 128, 128);
            }
            else if (color == Nebula.NebulaColour.Black)
            {
                // Black yields a zero vector in Generate, so those particles carry no colour at
                // any colourMult.
                this.colour = new Color(0, 0, 0);
            }
            else if (color == Nebula.NebulaColour.Gray)
            {
                this.colour = new Color(64, 64, 64);
            }
        }


        /// <summary>
        /// Generates a nebula
        /// </summary>
        public void Generate(Vector3 centre, int numParticles)
        {
            // One seed per call. Each lobe derives its dust and gas Random from it, so a lobe's
            // particle layout is reproducible from nebSeed plus its index.
            int nebSeed = Shared.random.Next(12345, 54321);

            // Builds one lobe per handler pair. It picks a random lobe offset, places the dust
            // layer nearer the centre than the gas layer, and fills both through
            // AddTacticalNebula.
            for (int j = 0; j < gasHandlers.Count; j++)
            {
                // Rejection sampling keeps each offset component in [0.25, 0.5) in magnitude with
                // random sign. Half of all draws pass, so each loop averages two tries. The effect
                // is to push lobes away from the centre on every axis.
                float x = (float)(Shared.random.NextDouble() - 0.5f);
                while (Math.Abs(x) < 0.25f)
                {
                    x = (float)(Shared.random.NextDouble() - 0.5f);
                }
                float y = (float)(Shared.random.NextDouble() - 0.5f);
                while (Math.Abs(y) < 0.25f)
                {
                    y = (float)(Shared.random.NextDouble() - 0.5f);
                }
                float z = (float)(Shared.random.NextDouble() - 0.5f);
                while (Math.Abs(z) < 0.25f)
                {
                    z = (float)(Shared.random.NextDouble() - 0.5f);
                }
                float x0 = x;
                float y0 = y;
                float z0 = z;
                x0 = (float)(Shared.random.NextDouble() - 0.5f);
                while (Math.Abs(x0) < 0.25f)
                {
                    x0 = (float)(Shared.random.NextDouble() - 0.5f);
                }
                y0 = (float)(Shared.random.NextDouble() - 0.5f);
                while (Math.Abs(y0) < 0.25f)
                {
                    y0 = (float)(Shared.random.NextDouble() - 0.5f);
                }
                z0 = (float)(Shared.random.NextDouble() - 0.5f);
                while (Math.Abs(z0) < 0.25f)
                {
                    z0 = (float)(Shared.random.NextDouble() - 0.5f);
                }

                // Offset each lobe a bit
                if (j == 0)
                {
                    // Lobe 0 is always centred, so a nebula with one lobe, or with separation 0,
                    // sits exactly at centre.
                    x = 0.0f;
                    y = 0.0f;
                    z = 0.0f;
                }
                // Gas lobe centre. For example, x = 0.4, y = −0.3, z = 0.25 and separation 0.6
                // give (4.32, −0.72, 2.7). The smaller Y factor (4 against 18) keeps lobes flatter
                // vertically.
                Vector3 pos = centre + new Vector3(
                                        x * 18 * separation,
                                        y * 4 * separation,
                                        z * 18 * separation
                                        );

                Vector3 pos0 = centre + new Vector3
                                        (
                                        x0 * 18 * separation,
                                        y0 * 4 * separation,
                                        z0 * 18 * separation
                                        );
                                        
                float size = nebulaSize;
                float size0 = particleSize;
                // Dust lobe centre, using the same x, y, z at smaller factors (12/3/12). The
                // example above gives (2.88, −0.54, 1.8), so dust sits between the centre and its
                // gas lobe.
                pos0 = centre + new Vector3
                                        (
                                        x * 12 * separation,
                                        y * 3 * separation,
                                        z * 12 * separation
                                        );

                // Only the dust layer uses these enlarged sizes (×1.2, e.g. 35 → 42). The gas call
                // below passes the unscaled fields.
                size *= 1.2f;
                size0 *= 1.2f;


                // Clearing built makes Draw rebuild both handlers before their next draw, so newly
                // added particles are uploaded.
                gasHandlers[j].built = false;
                dustHandlers[j].built = false;

                // Star nebula
                AddTacticalNebula(
                    dustHandlers[j],
                    new Random(nebSeed+j),
                    numParticles,
                    size0,
                    size,
                    pos0.X,
                    pos0.Y,
                    pos0.Z,
                    0,
                    this.colour.ToVector3() * this.colourMult,
                    5,
                    1.0f
                    );
                // Dust uses seed nebSeed+j and gas uses nebSeed+j+123, so the two layers of a lobe
                // differ. Both use variability 0, type 5 (a hollow shell) and alpha 1. The tint is
                // colour.ToVector3() times colourMult. For example, Blue (28,36,64) becomes
                // ≈(0.11, 0.14, 0.25), and IceCloud's ×6 gives ≈(0.66, 0.85, 1.51), whose blue
                // channel clamps to 1.
                AddTacticalNebula(
                    gasHandlers[j],
                    new Random(nebSeed+j+123),
                    numParticles,
                    particleSize,
                    nebulaSize,
                    pos.X,
                    pos.Y,
                    pos.Z,
                    0,
                    this.colour.ToVector3() * this.colourMult,
                    5,
                    1.0f);
            }
        }

        /// <summary>
        /// Updates the alpha values of the nebula, because they are of fixed alpha to begin with
        /// </summary>
        public void UpdateAlpha(float gasAlphaMultiplier, float dustAlphaMultiplier)
        {
            // Sets alpha absolutely from the base dust and gas values, so repeated calls do not
            // compound. For example, gas 0.16 with multiplier 0.5 gives 0.08 every time.
            for (int i = 0; i < dustHandlers.Count; i++)
            {
                dustHandlers[i].alpha = this.dust * dustAlphaMultiplier;
                gasHandlers[i].alpha = this.gas * gasAlphaMultiplier;
            }
        }

        /// <summary>
        /// Multiplies the current alpha instead of the base. Effects compound: two calls with 0.5
        /// leave a quarter of the previous alpha, and UpdateAlpha is the way back to a known value.
        /// </summary>
        public void UpdateAlphaBy(float gasAlphaMultiplier, float dustAlphaMultiplier)
        {
            for (int i = 0; i < dustHandlers.Count; i++)
            {
                dustHandlers[i].alpha *= dustAlphaMultiplier;
                gasHandlers[i].alpha *= gasAlphaMultiplier;
            }
        }


        /// <summary>
        /// Generates a blobby nebula
        /// </summary>
        /// <returns>Positions of each blob for particle emitters</returns>
        public static List<Vector3> AddBlobbyNebula(GalaxyBillboardHandler handler, int nebSeed, int numberOfParticles, int sizeOfParticles,
            int sizeOfNebula, Vector3 pos, int variability, Vector3 nebulaColour,
            int nebulaType, int numberOfBlobs, float distBetweenBlobs, float alpha)
        {
            // Places numberOfBlobs clusters with one seeded Random shared by every AddNebula call,
            // so the same seed reproduces the whole layout. The returned list holds only the extra
            // blobs, not the first one at pos, and is empty when numberOfBlobs ≤ 1.
            List<Vector3> blobPositions = new List<Vector3>();
            Random rand = new Random(nebSeed);
            // The first blob always sits at pos with the unenlarged sizes.
            AddNebula(handler, rand, numberOfParticles, sizeOfParticles, sizeOfNebula, pos.X, pos.Y, pos.Z,
                variability, nebulaColour, nebulaType, alpha);

            for (int i = 1; i < numberOfBlobs; i++)
            {
                int repositions = 0;
                // previous is reset to pos on every outer pass, so each candidate is offset from
                // the first blob's centre rather than from the last blob placed.
                Vector3 previous = new Vector3(pos.X, pos.Y, pos.Z);
                Vector3 point = new Vector3();
                float shortestdist = float.MaxValue;

                do
                {
                    // Find a point around the previous one
                    Vector3 dir = new Vector3((float)rand.NextDouble() * 2 - 1f, 0f, (float)rand.NextDouble() * 2 - 1f) * distBetweenBlobs;
                    dir = new Vector3(dir.X + previous.X, previous.Y, dir.Z + previous.Z);
                    point = new Vector3(dir.X, dir.Y, dir.Z);

                    // A candidate's clearance is its distance to pos and to each blob already
                    // placed. The loop below retries while that clearance is under
                    // distBetweenBlobs.
                    shortestdist = Vector3.Distance(pos, point);
                    foreach (Vector3 p in blobPositions)
                    {
                        shortestdist = Math.Min(shortestdist, (Vector3.Distance(point, p)));
                    }

                    // After 20 tries the last candidate is kept even if it is too close, so the
                    // loop always ends.
                    repositions++;
                }
                while (shortestdist < distBetweenBlobs && repositions < 20);

                blobPositions.Add(point);
                // Extra blobs get larger, randomised sizes. For example, sizeOfParticles 10
                // becomes 10–29 via rand.Next(0, 20), and the same rule applies to sizeOfNebula.
                // Both must be non-negative, or Next throws on a negative upper bound.
                AddNebula(handler, rand, numberOfParticles, sizeOfParticles + rand.Next(0, sizeOfParticles * 2), sizeOfNebula + rand.Next(0, sizeOfNebula * 2), point.X, point.Y, point.Z,
                variability, nebulaColour, nebulaType, alpha);
            }
            return blobPositions;
        }

        /// <summary>
        /// Generates a nebula
        /// </summary>
        public static void AddNebula(GalaxyBillboardHandler handler, Random rand, int numberOfParticles, int sizeOfParticles,
            int sizeOfNebula, float inX, float inY, float inZ, int variability, Vector3 nebulaColour, int nebulaType, float alpha)
        {
            // Integer-unit variant of particle placement. It adds numberOfParticles billboards to
            // the handler at (inX, inY, inZ). Colour channels are in 0–255 and are divided by 255
            // here, and each billboard takes the handler's own alpha.
            Star star;

            for (int i = 0; i < numberOfParticles; i++)
            {
                // frac grows with the particle index, so later particles sample larger shells. For
                // example, 100 particles give frac values 50 through 149, and the outer particles
                // define the cloud's edge.
                int frac = i + numberOfParticles / 2;

                float x, y, z, radius;

                // Type 1337 is sampled on all three axes at full range and kept only inside a
                // hollow shell between 0.5 and 1.0 of frac·sizeOfNebula.
                if (nebulaType == 1337)
                {
                    do
                    {
                        x = rand.Next(-frac, frac) * sizeOfNebula;
                        y = rand.Next(-frac, frac) * sizeOfNebula;
                        z = rand.Next(-frac, frac) * sizeOfNebula;
                        // rand.Next(frac, frac·sizeOfParticles) needs sizeOfParticles ≥ 1 whenever
                        // frac > 0, or the upper bound falls below the lower and Next throws. With
                        // sizeOfParticles 1 it always returns frac.
                        radius = rand.Next(frac, (frac) * sizeOfParticles);
                    }
                    while (
                        Math.Sqrt(x * x + y * y + z * z) > (frac * sizeOfNebula)
                            ||
                            Math.Sqrt(x * x + y * y + z * z) < (frac * 0.5f * sizeOfNebula));
                }



                else if (nebulaType == 5 || nebulaType == 6 || nebulaType == 7 || nebulaType == 11 || nebulaType == 12)
                {
                    do
                    {
                        // Types 5, 6, 7, 11 and 12 use the same hollow shell as 1337 but with y
                        // drawn over half the range. Accepted points therefore lie in a flattened
                        // band of the shell.
                        x = rand.Next(-frac, frac) * sizeOfNebula;
                        y = rand.Next(-frac, frac) * sizeOfNebula * 0.5f;
                        z = rand.Next(-frac, frac) * sizeOfNebula;
                        radius = rand.Next(frac, (frac) * sizeOfParticles);
                    }
                    while (
                        Math.Sqrt(x * x + y * y + z * z) > (frac * sizeOfNebula)
                            ||
                            Math.Sqrt(x * x + y * y + z * z) < (frac * 0.5f * sizeOfNebula));
                }
                else
                {
                    // Every other type keeps any point inside the full radius with halved y, which
                    // gives a filled, flattened disc rather than a shell.
                    do
                    {
                        x = rand.Next(-frac, frac) * sizeOfNebula;
                        y = rand.Next(-frac, frac) * sizeOfNebula * 0.5f;
                        z = rand.Next(-frac, frac) * sizeOfNebula;
                        radius = rand.Next(frac, (frac) * sizeOfParticles);
                    }
                    while (Math.Sqrt(x * x + y * y + z * z) > (frac * sizeOfNebula));
                }
                // Converts the sampled radius to billboard size with a floor. For example, 1000 →
                // 50 → 0.5, while 200 → 10 → raised to 15 → 0.15. Every particle is therefore at
                // least 0.15.
                radius = Math.Max(15, radius / 20f);
                radius *= 0.01f;
                // Positions shrink by 0.005 before the per-type axis factors below stretch or
                // flatten the cloud.
                x *= 0.005f;
                y *= 0.005f;
                z *= 0.005f;

                // Each type applies its own X/Y/Z scale before offsetting by the centre. Types
                // without a branch, including 0 and anything above 13 other than 1337, take the
                // 1.3/0.3/0.7 default.
                if (nebulaType == 1)
                {
                    star = new Star(0, x * 0.7f + inX, y * 0.2f + inY, z * 0.5f + inZ, radius, 0);
                }
                else if (nebulaType == 2)
                {
                    star = new Star(0, x * 0.2f + inX, y * 0.2f + inY, z * 0.4f + inZ, radius, 0);
                }
                else if (nebulaType == 3)
                {
                    star = new Star(0, x * 0.2f + inX, y * 0.3f + inY, z * 0.1f + inZ, radius, 0);
                }
                else if (nebulaType == 4)
                {
                    star = new Star(0, x * 0.3f + inX, y * 0.3f + inY, z * 0.3f + inZ, radius, 0);
                }
                else if (nebulaType == 5)
                {
                    star = new Star(0, x * 0.3f + inX, y * 0.3f + inY, z * 0.3f + inZ, radius, 0);
                }
                else if (nebulaType == 6)
                {
                    star = new Star(0, x * 1.3f + inX, y * 0.2f + inY, z * 0.5f + inZ, radius, 0);
                }
                else if (nebulaType == 7)
                {
                    star = new Star(0, x * 0.7f + inX, y * 0.08f + inY, z * 0.5f + inZ, radius, 0);
                }
                else if (nebulaType == 8)
                {
                    star = new Star(0, x * 1.3f + inX, y * 0.1f + inY, z * 0.7f + inZ, radius, 0);
                }
                else if (nebulaType == 9)
                {
                    star = new Star(0, x * 1.3f + inX, y * 0.03f + inY, z * 0.7f + inZ, radius, 0);
                }
                else if (nebulaType == 10)
                {
                    star = new Star(0, x * 1.3f + inX, y * 0.01f + inY, z * 0.7f + inZ, radius, 0);
                }
                else if (nebulaType == 11)
                {
                    star = new Star(0, x * 0.2f + inX, y * 0.25f + inY, z * 0.35f + inZ, radius, 0);
                }
                else if (nebulaType == 12)
                {
                    star = new Star(0, x * 0.25f + inX, y * 0.3f + inY, z * 0.25f + inZ, radius, 0);
                }
                else if (nebulaType == 13)
                {
                    star = new Star(0, x * 0.4f + inX, y * 0.2f + inY, z * 0.4f + inZ, radius, 0);
                }

                else if (nebulaType == 1337)
                {
                    star = new Star(0, x * 0.1f + inX, y * 0.1f + inY, z * 0.1f + inZ, radius, 0);
                }
                else
                {
                    star = new Star(0, x * 1.3f + inX, y * 0.3f + inY, z * 0.7f + inZ, radius, 0);
                }

                // rand.Next(−variability, variability) shifts each channel by −variability through
                // variability−1 before scaling to 0–1. Variability 0 leaves the colour exact, and
                // a negative value makes Next throw.
                handler.Add(star.StarPosition,
                    new Color(
                        ((float)(rand.Next(-variability, variability) + nebulaColour.X) / 255f),
                        ((float)(rand.Next(-variability, variability) + nebulaColour.Y) / 255f),
                        ((float)(rand.Next(-variability, variability) + nebulaColour.Z) / 255f), alpha),
                    star.size, handler.alpha);

            }
        }

        /// <summary>
        /// Generates a nebula
        /// </summary>
        public static void AddTacticalNebula(GalaxyBillboardHandler handler, Random rand, int numberOfParticles, float sizeOfParticles,
            float sizeOfNebula, float inX, float inY, float inZ, int variability, Vector3 nebulaColour, int nebulaType, float alpha)
        {
            // Float variant used by Generate. Positions are continuous and there is no 0.005
            // shrink or radius floor. nebulaColour is expected already in 0–1, so any variability
            // shifts a channel by whole multiples of its full range. The explicit alpha argument,
            // not handler.alpha, is passed per billboard.
            Star star;

            for (int i = 0; i < numberOfParticles; i++)
            {
                // frac grows with the index as in AddNebula. For example, 100 particles,
                // sizeOfNebula 2.8 and type 5 give a last shell bound of 149·2.8 = 417.2, and x
                // scaled by 0.3 reaches about 125 units from the centre.
                int frac = i + numberOfParticles / 2;

                float x, y, z, radius;

                if (nebulaType == 5 || nebulaType == 6 || nebulaType == 7 || nebulaType == 11 || nebulaType == 12)
                {
                    // Rejection inside a cube of half-width frac·sizeOfNebula keeps points in the
                    // shell between half and full radius. That shell is about 46% of the cube (7/8
                    // of π/6), so a particle needs roughly 2.2 draws on average.
                    do
                    {
                        x = (float)((rand.NextDouble() * 2 - 1) * frac * sizeOfNebula);
                        y = (float)((rand.NextDouble() * 2 - 1) * frac * sizeOfNebula);
                        z = (float)((rand.NextDouble() * 2 - 1) * frac * sizeOfNebula);
                        // Particle radius is uniform over [0, sizeOfParticles), so some billboards
                        // can be near zero size.
                        radius = (float)(rand.NextDouble()) * sizeOfParticles;
                    }
                    while (
                        Math.Sqrt(x * x + y * y + z * z) > (frac * sizeOfNebula)
                            ||
                            Math.Sqrt(x * x + y * y + z * z) < (frac * 0.5f * sizeOfNebula));
                }
                else
                {
                    do
                    {
                        x = (float)((rand.NextDouble() * 2 - 1) * frac * sizeOfNebula);
                        y = (float)((rand.NextDouble() * 2 - 1) * frac * sizeOfNebula);
                        z = (float)((rand.NextDouble() * 2 - 1) * frac * sizeOfNebula);
                        radius = (float)(rand.NextDouble()) * sizeOfParticles;
                    }
                    while (Math.Sqrt(x * x + y * y + z * z) > (frac * sizeOfNebula));
                }

                // Axis factors largely mirror AddNebula. Types 5, 11, 12 and 13 use different
                // scales here, so the two methods do not give the same shape for one type number.
                if (nebulaType == 1)
                {
                    star = new Star(0, x * 0.7f + inX, y * 0.2f + inY, z * 0.5f + inZ, radius, 0);
                }
                else if (nebulaType == 2)
                {
                    star = new Star(0, x * 0.2f + inX, y * 0.2f + inY, z * 0.4f + inZ, radius, 0);
                }
                else if (nebulaType == 3)
                {
                    star = new Star(0, x * 0.2f + inX, y * 0.3f + inY, z * 0.1f + inZ, radius, 0);
                }
                else if (nebulaType == 4)
                {
                    star = new Star(0, x * 0.3f + inX, y * 0.3f + inY, z * 0.3f + inZ, radius, 0);
                }
                else if (nebulaType == 5)
                {
                    star = new Star(0, x * 0.3f + inX, y * 0.2f + inY, z * 0.3f + inZ, radius, 0);
                }
                else if (nebulaType == 6)
                {
                    star = new Star(0, x * 1.3f + inX, y * 0.2f + inY, z * 0.5f + inZ, radius, 0);
                }
                else if (nebulaType == 7)
                {
                    star = new Star(0, x * 0.7f + inX, y * 0.08f + inY, z * 0.5f + inZ, radius, 0);
                }
                else if (nebulaType == 8)
                {
                    star = new Star(0, x * 1.3f + inX, y * 0.1f + inY, z * 0.7f + inZ, radius, 0);
                }
                else if (nebulaType == 9)
                {
                    star = new Star(0, x * 1.3f + inX, y * 0.03f + inY, z * 0.7f + inZ, radius, 0);
                }
                else if (nebulaType == 10)
                {
                    star = new Star(0, x * 1.3f + inX, y * 0.01f + inY, z * 0.7f + inZ, radius, 0);
                }
                else if (nebulaType == 11)
                {
                    star = new Star(0, x * 0.2f + inX, y * 0.2f + inY, z * 0.4f + inZ, radius, 0);
                }
                else if (nebulaType == 12)
                {
                    star = new Star(0, x * 0.2f + inX, y * 0.3f + inY, z * 0.1f + inZ, radius, 0);
                }
                else if (nebulaType == 13)
                {
                    star = new Star(0, x * 0.8f + inX, y * 0.2f + inY, z * 0.5f + inZ, radius, 0);
                }
                else
                {
                    star = new Star(0, x * 1.3f + inX, y * 0.3f + inY, z * 0.7f + inZ, radius, 0);
                }

                // Channels go straight to the float Color constructor, which clamps to 0–1. Alpha
                // is multiplied by 255 first, so alpha 1 becomes 255 and clamps to full opacity.
                handler.Add(star.StarPosition,
                    new Color(
                        ((float)(rand.Next(-variability, variability) + nebulaColour.X)),
                        ((float)(rand.Next(-variability, variability) + nebulaColour.Y)),
                        ((float)(nebulaColour.Z + rand.Next(-variability, variability))),
                        alpha * 255f),
                    star.size, alpha);

            }
        }

        /// <summary>
        /// frame drives the shader animation value, while i and k shift its phase per instance and
        /// per lobe. sq indexes the fleet-combat centre or planet hex that positions the cloud.
        /// </summary>
        public void Draw(Nebula hostNebula, int frame, int i, Camera camera, int sq)
        {
            
            Vector3 pos = Vector3.Zero;
            float scale = 1.0f;

            // In fleet combat the cloud sits 8 units above the chosen centre. A camera other than
            // the fleet or planet camera leaves it at the origin.
            if (camera == Shared.cameraFleet)
            {
                pos = FleetCombat.instance.centres[sq].Position;
                pos += new Vector3(0f, 8f, 0f);
            }
            else if (camera == Shared.cameraPlanet)
            {
                // On the planet screen the hex centre is lowered by half the camera's height and
                // then passed through PlanetScreen.WarpNoProject, so the cloud follows the same
                // warp as the map.
                pos = PlanetScreen.instance.planet.mapHex[sq].center;
                pos.Y -= (Shared.cameraPlanet.cameraPosition.Y / 2f);
                pos += new Vector3(0f, 0f, 0f);
                pos = PlanetScreen.WarpNoProject(pos);
            }

            for (int k = 0; k < dustHandlers.Count; k++)
            {
                // Both layers of every lobe are translated to the same position. Lobe offsets come
                // from the particle positions set in Generate.
                dustHandlers[k].randrot = Matrix.CreateTranslation(pos);
                gasHandlers[k].randrot = Matrix.CreateTranslation(pos);

                double h = 0;
                double h2 = 0;
                bool animating = false;
                if (effect == Nebula.NebulaEffect.Pulsing)
                {
                    // Triangle wave with a 360-frame period in 0–1. Frame 90 gives 0.5, frame 180
                    // gives 1, and frame 270 gives 1.5, which is mirrored to 0.5.
                    h = frame % 360f;
                    h /= 180d;
                    if (h > 1)
                    {
                        h = 2 - h;
                    }
                    animating = true;
                }

                if (effect == Nebula.NebulaEffect.Flashing)
                {
                    // Flashing picks a fresh random value in [−0.5, 0.5) per lobe and per draw. It
                    // only feeds the dust layer because h2 stays 0.
                    h = (Shared.random.NextDouble() - 0.5);
                    animating = true;
                }

                if (effect == Nebula.NebulaEffect.Lightning)
                {
                    // Lightning alone sets h2. The gas phase is offset 3170·k instead of 317·k, so
                    // lobes flicker apart but lobe 0's layers match. For example, frame 20, i 2
                    // and k 1 give h = 10371·0.015 = 155.565 and h2 = 13224·0.015 = 198.36.
                    h = (frame % 10000 + 10000 + i * 17 + 317 * k) * 0.015;
                    h2 = (frame % 10000 + 10000 + i * 17 + 3170 * k) * 0.015;
                    animating = true;
                }

                if (effect == Nebula.NebulaEffect.SlowLightning)
                {
                    // Same phase as Lightning at one fifth of the rate. The gas layer gets 0
                    // because h2 is not set.
                    h = (frame % 10000 + 10000 + i * 17 + 317 * k) * 0.003;
                    animating = true;
                }

                if (effect == Nebula.NebulaEffect.StaticLightning)
                {
                    // No frame term, and animating stays false, so the value is fixed per instance
                    // and lobe.
                    h = (12345 + i * 17 + 317 * k) * 0.005;
                }



                // Lazy build runs on the first draw after Generate cleared built, so filling
                // particles and creating buffers happen at different times.
                if (!dustHandlers[k].built)
                {
                    dustHandlers[k].Build(true, true);
                }

                if (!gasHandlers[k].built)
                {
                    gasHandlers[k].Build(false, true);
                }

                // The shared effect gets this lobe's dust value immediately before the dust draw,
                // because the gas draw below overwrites the same parameters.
                effect2.Parameters["bobo"].SetValue((float)(h));
                effect2.Parameters["animating"].SetValue(animating);
                // Dust is drawn subtractively first to darken the background, then gas is drawn
                // additively on top. Depth writes stay on while depth reads are off, so later
                // geometry is still tested against these billboards.
                GraphicsStates.SetState(GraphicsStates.State.DrawSubtractive);
                GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOffWriteOn);
                GraphicsStates.SetCullMode(GraphicsStates.CullState.cullNoneSolid);
                dustHandlers[k].Draw(effect2, false,
                    pos,
                    camera.viewMatrix, camera.projection, scale, 1.0f, false,
                    Vector4.One, 1f, pos);


                // The gas layer takes h2, which is 0 for every effect except Lightning.
                effect2.Parameters["bobo"].SetValue((float)(h2));
                effect2.Parameters["animating"].SetValue(animating);
                GraphicsStates.SetState(GraphicsStates.State.DrawAdditive);
                GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOffWriteOn);
                GraphicsStates.SetCullMode(GraphicsStates.CullState.cullNoneSolid);
                gasHandlers[k].Draw(effect2, false,
                    pos
                    , camera.viewMatrix, camera.projection, scale, 1.0f, false,
                     Vector4.One, 1f, pos
                     
                     );
                

            }
        }
    }
}
