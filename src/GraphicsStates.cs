/*
 * Builds a fixed catalogue of graphics state objects and switches the device in Shared.Device
 * between them by enum value. Initialise must run before any setter: it fills four public
 * dictionaries (blend, sampler, depth-stencil, rasterizer) with one entry for every State member,
 * and it also builds the private depth, cull and stencil presets. SetState applies one State's
 * blend, depth-stencil and rasterizer objects plus sampler slot 0 in a single call. SetDepthState,
 * SetCullMode and SetStencilMode each replace only one device state, so whichever setter runs last
 * wins; SetDepthState and SetStencilMode also overwrite each other.
 */
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Predestination
{
    /// <summary>
    /// Every member is static, so the whole program shares one set of state objects. The setters
    /// hand these same instances to the device on every switch and never build new ones per call,
    /// so the cost of creating states is paid once in Initialise.
    /// </summary>
    public static class GraphicsStates
    {
        #region Fields

        /// <summary>
        /// Different blend modes used when doing a normal drawing call.
        /// </summary>
        public static Dictionary<State, BlendState> blend;

        /// <summary>
        /// Describes controls for the way pixels are drawn.
        /// </summary>
        public static Dictionary<State, SamplerState> sampler;

        /// <summary>
        /// Describes depth and stencil controls.
        /// </summary>
        public static Dictionary<State, DepthStencilState> depth;

        /// <summary>
        /// Describes the culling rules for models as well as the way the pixels are filled in.
        /// </summary>
        public static Dictionary<State, RasterizerState> raster;

        /// <summary>
        /// Depth presets used only by SetDepthState. "Read" in each name matches DepthBufferEnable
        /// and "Write" matches DepthBufferWriteEnable in Initialise. This field and every other
        /// private preset below stays null until Initialise assigns it.
        /// </summary>
        private static DepthStencilState depthReadOnWriteOn;

        /// <summary>
        /// Built with DepthBufferEnable false and DepthBufferWriteEnable true, in that order of the
        /// name.
        /// </summary>
        private static DepthStencilState depthReadOffWriteOn;

        /// <summary>
        /// Tests incoming depth with LessEqual against the buffer but leaves the stored depth
        /// values unchanged.
        /// </summary>
        private static DepthStencilState depthReadOnWriteOff;

        /// <summary>
        /// Depth test and depth write both turned off, so geometry ignores and keeps whatever depth
        /// is stored.
        /// </summary>
        private static DepthStencilState depthReadOffWriteOff;

        /// <summary>
        /// Rasterizer presets used only by SetCullMode. All six share zero depth bias, no scissor
        /// test and no multisample antialiasing, and they differ only in CullMode and FillMode.
        /// </summary>
        private static RasterizerState cullNoneSolid;

        /// <summary>
        /// CullClockwiseFace discards triangles whose vertices wind clockwise on screen and keeps
        /// counter-clockwise ones.
        /// </summary>
        private static RasterizerState cullClockwiseSolid;

        /// <summary>
        /// The mirror of the previous preset: triangles wound counter-clockwise are discarded.
        /// </summary>
        private static RasterizerState cullCounterClockwiseSolid;

        /// <summary>
        /// Draws both windings, but only as triangle edges instead of filled faces.
        /// </summary>
        private static RasterizerState cullNoneWireFrame;

        /// <summary>
        /// Wireframe edges, with clockwise-wound triangles discarded.
        /// </summary>
        private static RasterizerState cullClockwiseWireFrame;

        /// <summary>
        /// Wireframe edges, with counter-clockwise-wound triangles discarded.
        /// </summary>
        private static RasterizerState cullCounterClockwiseWireFrame;

        /// <summary>
        /// Stencil presets used only by SetStencilMode. The first three keep the depth buffer fully
        /// off, and the three "Depth" variants switch it on. This one has stencil and depth both
        /// disabled.
        /// </summary>
        private static DepthStencilState stencilStateIgnore;

        /// <summary>
        /// Passes only pixels whose stored stencil equals 1 and leaves the stencil buffer as it is.
        /// </summary>
        private static DepthStencilState stencilStateUse;

        /// <summary>
        /// Every drawn pixel replaces its stencil value with 1, whatever was stored before.
        /// </summary>
        private static DepthStencilState stencilStateWrite;

        /// <summary>
        /// Stencil off, with a normal LessEqual depth test and depth writes on.
        /// </summary>
        private static DepthStencilState stencilStateIgnoreDepth;

        /// <summary>
        /// Stencil must equal 1, and the depth test uses GreaterEqual rather than the LessEqual
        /// used everywhere else in this file.
        /// </summary>
        private static DepthStencilState stencilStateUseDepth;

        /// <summary>
        /// Writes stencil 1 like stencilStateWrite, while also running the LessEqual depth test and
        /// writing depth.
        /// </summary>
        private static DepthStencilState stencilStateWriteDepth;

        #endregion Fields

        #region Enums

        /// <summary>
        /// Used to create custom combinations if required.
        /// </summary>
        public enum CullState
        {
            /// <summary>
            /// Each name pairs a cull choice with a fill mode, and SetCullMode maps it to the
            /// private field of the same name. Solid fills triangles and WireFrame draws only their
            /// edges.
            /// </summary>
            cullNoneSolid,
            /// <summary>
            /// Culls clockwise-wound triangles and fills the rest.
            /// </summary>
            cullClockwiseSolid,
            /// <summary>
            /// Culls counter-clockwise-wound triangles and fills the rest.
            /// </summary>
            cullCounterClockwiseSolid,
            /// <summary>
            /// Keeps every triangle and draws its edges.
            /// </summary>
            cullNoneWireFrame,
            /// <summary>
            /// Culls clockwise-wound triangles and draws edges of the rest.
            /// </summary>
            cullClockwiseWireFrame,
            /// <summary>
            /// Culls counter-clockwise-wound triangles and draws edges of the rest.
            /// </summary>
            cullCounterClockwiseWireFrame
        }

        /// <summary>
        /// Used to create custom combinations if required.
        /// </summary>
        public enum DepthState
        {
            /// <summary>
            /// "Read" means the depth test runs and "Write" means passing pixels store their depth.
            /// SetDepthState maps each value to one private preset.
            /// </summary>
            ReadOnWriteOn,
            /// <summary>
            /// Test against stored depth without updating it.
            /// </summary>
            ReadOnWriteOff,
            /// <summary>
            /// Built with the test flag off and the write flag on.
            /// </summary>
            ReadOffWriteOn,
            /// <summary>
            /// Depth ignored entirely.
            /// </summary>
            ReadOffWriteOff
        }

        /// <summary>
        /// A simple way to apply blend, sampler, depth, and rasterizer states at the same time.  This is an abstraction over the long method of applying
        /// each state individually.
        /// </summary>
        public enum State
        {
            #region Normal

            /// <summary>
            /// The values are implicit, counting up from 0, and the trailing comments mark every
            /// fifth index, so inserting a member shifts every later value; TestState ends up as
            /// 18. Lookups in this file go through the dictionaries by enum, so they keep working
            /// after a reorder.
            /// </summary>
            DrawOpaque, //0
            /// <summary>
            /// Non-premultiplied alpha blending, depth test and write on, wrapping texture
            /// addresses.
            /// </summary>
            DrawAlphaBlend,
            /// <summary>
            /// Source scaled by its alpha and added onto the destination. The sampler, depth and
            /// rasterizer are left at library constructor defaults.
            /// </summary>
            DrawAdditive,
            /// <summary>
            /// Blend preset that expects colours already multiplied by their alpha, with depth test
            /// and write on.
            /// </summary>
            DrawPreMultipliedAlpha,
            /// <summary>
            /// Source scaled by alpha and taken away from the destination. Only the blend is
            /// configured, and the other three states are constructor defaults.
            /// </summary>
            DrawSubtractive,
            /// <summary>
            /// Edges only, with depth and stencil both off.
            /// </summary>
            DrawWireFrame, //5
            /// <summary>
            /// Writes stencil value 1 where drawn and writes no colour.
            /// </summary>
            StencilMaskDraw,
            /// <summary>
            /// Opaque draw limited to pixels whose stencil is 1.
            /// </summary>
            StencilUseOpaque,
            /// <summary>
            /// Additive draw limited to pixels whose stencil is 1.
            /// </summary>
            StencilUseAdditive,
            /// <summary>
            /// Non-premultiplied alpha draw limited to pixels whose stencil is 1.
            /// </summary>
            StencilUseAlphaBlend,
            /// <summary>
            /// Premultiplied alpha draw limited to pixels whose stencil is 1.
            /// </summary>
            StencilUsePreMultiplied, //10
            /// <summary>
            /// Alpha-scaled additive blend with the depth buffer off.
            /// </summary>
            Nebula,
            /// <summary>
            /// Subtract blend, source minus destination, with the depth buffer off.
            /// </summary>
            NebulaSubtractive,
            /// <summary>
            /// Plain additive blend with factors of One and the depth buffer off.
            /// </summary>
            Skybox,
            /// <summary>
            /// Non-premultiplied blend, depth on, wrapping sampler with anisotropy 8 and a strong
            /// negative mip bias.
            /// </summary>
            Ships,
            /// <summary>
            /// Same four settings as Ships.
            /// </summary>
            Buildings, //15
            /// <summary>
            /// Like Ships but with a mip bias of -5 instead of -255.
            /// </summary>
            Asteroids,
            /// <summary>
            /// Writes depth only; every colour channel is masked off.
            /// </summary>
            DepthOnly,

            #endregion Normal

            /// <summary>
            /// Sits outside the Normal region but gets entries in all four dictionaries like every
            /// other member. It blends with Max and has depth off.
            /// </summary>
            TestState
        }

        /// <summary>
        /// Used to create custom combinations if required.
        /// </summary>
        public enum StencilState
        {
            /// <summary>
            /// SetStencilMode maps each value to one private preset. The first three keep the depth
            /// buffer off, and the WithDepthOn values also turn it on.
            /// </summary>
            Use,
            /// <summary>
            /// Stencil and depth both disabled.
            /// </summary>
            Ignore,
            /// <summary>
            /// Stencil set to 1 wherever something is drawn.
            /// </summary>
            Write,

            /// <summary>
            /// Stencil must equal 1, and depth passes with GreaterEqual.
            /// </summary>
            UseWithDepthOn,
            /// <summary>
            /// Stencil off, and depth on with LessEqual.
            /// </summary>
            IgnoreWithDepthOn,
            /// <summary>
            /// Writes stencil 1 and also depth-tests and writes with LessEqual.
            /// </summary>
            WriteWithDepthOn
        }

        #endregion Enums

        #region Methods

        /// <summary>
        /// Must run before SetState or any of the other setters. Until then the dictionaries are
        /// null and SetState throws NullReferenceException. A second call makes fresh dictionaries
        /// and fresh objects, so it does not fail on duplicate keys, but earlier references taken
        /// from the dictionaries then point at the old instances.
        /// </summary>
        public static void Initialise()
        {
            // New dictionaries on every call are what keep a repeated Initialise from throwing on
            // the Add calls below.
            blend = new Dictionary<State, BlendState>();
            sampler = new Dictionary<State, SamplerState>();
            depth = new Dictionary<State, DepthStencilState>();
            raster = new Dictionary<State, RasterizerState>();

            // One variable is reused as the key for each block of four Adds. If a block were
            // pasted without reassigning it, the first Add would reuse an existing key and throw
            // ArgumentException.
            State currentState;

            #region Drawing

            // The Drawing region builds the general-purpose combinations. Each block below adds
            // exactly one object per dictionary for its State, so SetState never misses a key.
            currentState = State.DrawAdditive;

            // The key is first filled with default objects and then overwritten through the
            // indexer below. Only the blend entry is replaced, so the sampler, depth and
            // rasterizer for DrawAdditive keep the library's constructor defaults, unlike the
            // explicit values spelled out in later blocks.
            blend.Add(currentState, new BlendState());
            sampler.Add(currentState, new SamplerState());
            depth.Add(currentState, new DepthStencilState());
            raster.Add(currentState, new RasterizerState());

            //~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~

            blend[currentState] = new BlendState()
            {
                AlphaBlendFunction = BlendFunction.Add,

                AlphaDestinationBlend = Blend.One,
                AlphaSourceBlend = Blend.SourceAlpha,

                BlendFactor = BlendState.AlphaBlend.BlendFactor,
                ColorBlendFunction = BlendFunction.Add,

                ColorDestinationBlend = Blend.One,
                ColorSourceBlend = Blend.SourceAlpha,
                ColorWriteChannels = ColorWriteChannels.All,
                ColorWriteChannels1 = ColorWriteChannels.All,
                ColorWriteChannels2 = ColorWriteChannels.All,
                ColorWriteChannels3 = ColorWriteChannels.All,
                MultiSampleMask = BlendState.AlphaBlend.MultiSampleMask
            };

            //~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~

            currentState = State.DrawSubtractive;

            // Like DrawAdditive, four default objects are added, but here the blend object is
            // changed in place through the indexer. This works because it has not yet been bound
            // to the device, and any field not set below keeps its constructor default.
            blend.Add(currentState, new BlendState());
            sampler.Add(currentState, new SamplerState());
            depth.Add(currentState, new DepthStencilState());
            raster.Add(currentState, new RasterizerState());

            // ReverseSubtract computes destination × destination factor − source × source factor.
            // With the factors set below, the result is dst − src·srcAlpha. For example, dst 0.8,
            // src 0.5 and alpha 0.6 give 0.8 − 0.3 = 0.5.
            blend[currentState].AlphaBlendFunction = BlendFunction.ReverseSubtract;
            blend[currentState].ColorBlendFunction = BlendFunction.ReverseSubtract;

            // Scaling the source by its own alpha makes transparent texels (alpha 0) subtract
            // nothing. Alpha is given the same equation as colour so both channels darken
            // together.
            blend[currentState].AlphaSourceBlend = Blend.SourceAlpha;
            blend[currentState].ColorSourceBlend = Blend.SourceAlpha;
            // A destination factor of One keeps the full existing pixel as the starting value that
            // the source is taken away from.
            blend[currentState].AlphaDestinationBlend = Blend.One;
            blend[currentState].ColorDestinationBlend = Blend.One;

            //~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~

            currentState = State.DrawAlphaBlend;

            // BlendState.NonPremultiplied gives src·srcAlpha + dst·(1 − srcAlpha). For example,
            // white at alpha 0.25 over black gives 0.25, and over white gives 0.25 + 0.75 = 1.0.
            blend.Add(currentState, BlendState.NonPremultiplied);
            // Wrap repeats the texture outside 0..1, so u = 1.25 samples the same texel as u =
            // 0.25. The maximum mip level is copied from the library's AnisotropicClamp preset,
            // and the bias of 0 leaves the computed mip level unchanged.
            sampler.Add(currentState, new SamplerState()
            {
                AddressU = TextureAddressMode.Wrap,
                AddressV = TextureAddressMode.Wrap,
                AddressW = TextureAddressMode.Wrap,

                Filter = TextureFilter.Anisotropic,
                MaxAnisotropy = 0,

                MaxMipLevel = SamplerState.AnisotropicClamp.MaxMipLevel,
                MipMapLevelOfDetailBias = default(float)
            });
            // LessEqual lets a pixel pass when its depth is not greater than the stored one, and
            // write-enable stores it. With 0.6 stored, an incoming 0.4 or 0.6 draws and replaces
            // the value, while 0.7 is discarded. Stencil is off, so the stencil fields are inert.
            depth.Add(currentState, new DepthStencilState()
            {
                DepthBufferEnable = true,
                DepthBufferFunction = CompareFunction.LessEqual,
                DepthBufferWriteEnable = true,
                StencilEnable = false,

                StencilFail = StencilOperation.Keep,
                StencilPass = StencilOperation.Keep,
                StencilFunction = CompareFunction.Always,
                ReferenceStencil = 0,
                CounterClockwiseStencilDepthBufferFail = StencilOperation.Keep,
                CounterClockwiseStencilFail = StencilOperation.Keep,
                CounterClockwiseStencilFunction = CompareFunction.Always,
                CounterClockwiseStencilPass = StencilOperation.Keep,
                StencilDepthBufferFail = StencilOperation.Keep,
                StencilMask = Int32.MaxValue,
                StencilWriteMask = Int32.MaxValue,
                TwoSidedStencilMode = false
            });
            // CullMode.None draws triangles of either winding, so back faces of open or flat
            // meshes stay visible. Zero depth bias and slope bias leave depth values as the
            // vertices produce them.
            raster.Add(currentState, new RasterizerState()
            {
                CullMode = CullMode.None,
                DepthBias = 0,
                FillMode = FillMode.Solid,
                MultiSampleAntiAlias = false,
                ScissorTestEnable = false,
                SlopeScaleDepthBias = 0
            });

            //~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~

            currentState = State.DrawOpaque;

            // BlendState.Opaque replaces the destination with the source, so alpha has no effect
            // on the final colour.
            blend.Add(currentState, BlendState.Opaque);
            // Clamp pins coordinates to the edge instead of repeating. For example, u = 1.25
            // samples the texel at u = 1.0 and u = −0.1 samples u = 0.0, which avoids edge bleed
            // on single images.
            sampler.Add(currentState, new SamplerState()
            {
                AddressU = TextureAddressMode.Clamp,
                AddressV = TextureAddressMode.Clamp,
                AddressW = TextureAddressMode.Clamp,

                Filter = TextureFilter.Anisotropic,
                MaxAnisotropy = 0,

                MaxMipLevel = SamplerState.AnisotropicClamp.MaxMipLevel,
                MipMapLevelOfDetailBias = default(float)
            });
            // Same depth rules as DrawAlphaBlend: a normal LessEqual test with writes on, and
            // stencil off.
            depth.Add(currentState, new DepthStencilState()
            {
                DepthBufferEnable = true,
                DepthBufferFunction = CompareFunction.LessEqual,
                DepthBufferWriteEnable = true,
                StencilEnable = false,

                StencilFail = StencilOperation.Keep,
                StencilPass = StencilOperation.Keep,
                StencilFunction = CompareFunction.Always,
                ReferenceStencil = 0,
                CounterClockwiseStencilDepthBufferFail = StencilOperation.Keep,
                CounterClockwiseStencilFail = StencilOperation.Keep,
                CounterClockwiseStencilFunction = CompareFunction.Always,
                CounterClockwiseStencilPass = StencilOperation.Keep,
                StencilDepthBufferFail = StencilOperation.Keep,
                StencilMask = Int32.MaxValue,
                StencilWriteMask = Int32.MaxValue,
                TwoSidedStencilMode = false
            });
            // Solid fill and no culling, identical to the other drawing states.
            raster.Add(currentState, new RasterizerState()
            {
                CullMode = CullMode.None,
                DepthBias = 0,
                FillMode = FillMode.Solid,
                MultiSampleAntiAlias = false,
                ScissorTestEnable = false,
                SlopeScaleDepthBias = 0
            });

            //~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~

            currentState = State.DrawPreMultipliedAlpha;

            // The library's AlphaBlend preset computes src·1 + dst·(1 − srcAlpha), so colours must
            // already be multiplied by alpha. For example, a premultiplied texel of 0.25 with
            // alpha 0.25 over 0.8 gives 0.25 + 0.6 = 0.85.
            blend.Add(currentState, BlendState.AlphaBlend);
            // Clamped addressing and default mip bias, the same sampler shape as DrawOpaque.
            sampler.Add(currentState, new SamplerState()
            {
                AddressU = TextureAddressMode.Clamp,
                AddressV = TextureAddressMode.Clamp,
                AddressW = TextureAddressMode.Clamp,

                Filter = TextureFilter.Anisotropic,
                MaxAnisotropy = 0,

                MaxMipLevel = SamplerState.AnisotropicClamp.MaxMipLevel,
                MipMapLevelOfDetailBias = default(float)
            });
            // Depth test and write on, stencil off, matching the other drawing states.
            depth.Add(currentState, new DepthStencilState()
            {
                DepthBufferEnable = true,
                DepthBufferFunction = CompareFunction.LessEqual,
                DepthBufferWriteEnable = true,
                StencilEnable = false,

                StencilFail = StencilOperation.Keep,
                StencilPass = StencilOperation.Keep,
                StencilFunction = CompareFunction.Always,
                ReferenceStencil = 0,
                CounterClockwiseStencilDepthBufferFail = StencilOperation.Keep,
                CounterClockwiseStencilFail = StencilOperation.Keep,
                CounterClockwiseStencilFunction = CompareFunction.Always,
                CounterClockwiseStencilPass = StencilOperation.Keep,
                StencilDepthBufferFail = StencilOperation.Keep,
                StencilMask = Int32.MaxValue,
                StencilWriteMask = Int32.MaxValue,
                TwoSidedStencilMode = false
            });

            // DepthBias written as 0f here and 0 elsewhere; both mean no depth offset.
            raster.Add(currentState, new RasterizerState()
            {
                CullMode = CullMode.None,
                DepthBias = 0f,
                FillMode = FillMode.Solid,
                MultiSampleAntiAlias = false,
                ScissorTestEnable = false,
                SlopeScaleDepthBias = 0
            });

            #endregion Drawing

            #region Stencil

            // Stencil region. A mask is drawn first with StencilMaskDraw, then content is drawn
            // with one of the StencilUse states so it appears only where the mask marked 1.
            currentState = State.StencilMaskDraw;

            // Every ColorWriteChannels entry is None, for target 0 and the extra targets 1 to 3.
            // The mask shape therefore leaves the colour buffer untouched and affects only
            // stencil, and the One/One factors never reach the screen.
            blend.Add(currentState, new BlendState()
            {
                AlphaBlendFunction = BlendFunction.Add,

                AlphaDestinationBlend = Blend.One,
                AlphaSourceBlend = Blend.One,

                BlendFactor = BlendState.AlphaBlend.BlendFactor,
                ColorBlendFunction = BlendFunction.Add,

                ColorDestinationBlend = Blend.One,
                ColorSourceBlend = Blend.One,
                ColorWriteChannels = ColorWriteChannels.None,
                ColorWriteChannels1 = ColorWriteChannels.None,
                ColorWriteChannels2 = ColorWriteChannels.None,
                ColorWriteChannels3 = ColorWriteChannels.None,
                MultiSampleMask = BlendState.AlphaBlend.MultiSampleMask
            });
            // A texture is still sampled, with clamped addressing, so alpha-tested or textured
            // masks behave the same as the StencilUse draws.
            sampler.Add(currentState, new SamplerState()
            {
                AddressU = TextureAddressMode.Clamp,
                AddressV = TextureAddressMode.Clamp,
                AddressW = TextureAddressMode.Clamp,

                Filter = TextureFilter.Anisotropic,
                MaxAnisotropy = 0,

                MaxMipLevel = SamplerState.AnisotropicClamp.MaxMipLevel,
                MipMapLevelOfDetailBias = default(float)
            });
            // StencilFunction Always passes every pixel, and StencilPass Replace writes
            // ReferenceStencil (1) into it. A pixel holding 0 or 5 ends up as 1. With depth
            // disabled, neither the depth test nor depth writes affect the mask.
            depth.Add(currentState, new DepthStencilState()
            {
                StencilEnable = true,
                StencilFunction = CompareFunction.Always,
                StencilPass = StencilOperation.Replace,
                StencilFail = StencilOperation.Keep,
                ReferenceStencil = 1,

                DepthBufferEnable = false,
                DepthBufferFunction = CompareFunction.LessEqual,
                DepthBufferWriteEnable = false,

                CounterClockwiseStencilDepthBufferFail = StencilOperation.Keep,
                CounterClockwiseStencilFail = StencilOperation.Keep,
                CounterClockwiseStencilFunction = CompareFunction.Always,
                CounterClockwiseStencilPass = StencilOperation.Keep,
                StencilDepthBufferFail = StencilOperation.Keep,
                StencilMask = Int32.MaxValue,
                StencilWriteMask = Int32.MaxValue,
                TwoSidedStencilMode = false
            });
            // No culling, so a mask built from triangles of either winding still marks the
            // stencil.
            raster.Add(currentState, new RasterizerState()
            {
                CullMode = CullMode.None,
                DepthBias = 0,
                FillMode = FillMode.Solid,
                MultiSampleAntiAlias = false,
                ScissorTestEnable = false,
                SlopeScaleDepthBias = 0
            });

            //~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~

            currentState = State.StencilUseOpaque;

            // Opaque content clipped to the mask: the source fully replaces the destination inside
            // the marked area.
            blend.Add(currentState, BlendState.Opaque);
            sampler.Add(currentState, new SamplerState()
            {
                AddressU = TextureAddressMode.Clamp,
                AddressV = TextureAddressMode.Clamp,
                AddressW = TextureAddressMode.Clamp,

                Filter = TextureFilter.Anisotropic,
                MaxAnisotropy = 0,

                MaxMipLevel = SamplerState.AnisotropicClamp.MaxMipLevel,
                MipMapLevelOfDetailBias = default(float)
            });
            // Equal with ReferenceStencil 1 passes only where the stored value is 1. Where it is 0
            // or 2 the pixel is discarded. Both stencil ops are Keep, so drawing never changes the
            // mask, and the full StencilMask keeps every bit in the comparison.
            depth.Add(currentState, new DepthStencilState()
            {
                StencilEnable = true,
                StencilFunction = CompareFunction.Equal,
                StencilPass = StencilOperation.Keep,
                StencilFail = StencilOperation.Keep,
                ReferenceStencil = 1,

                DepthBufferEnable = false,
                DepthBufferFunction = CompareFunction.LessEqual,
                DepthBufferWriteEnable = false,

                CounterClockwiseStencilDepthBufferFail = StencilOperation.Keep,
                CounterClockwiseStencilFail = StencilOperation.Keep,
                CounterClockwiseStencilFunction = CompareFunction.Always,
                CounterClockwiseStencilPass = StencilOperation.Keep,
                StencilDepthBufferFail = StencilOperation.Keep,
                StencilMask = Int32.MaxValue,
                StencilWriteMask = Int32.MaxValue,
                TwoSidedStencilMode = false
            });
            // Rasterizer identical to the mask pass, so mask and content use the same culling.
            raster.Add(currentState, new RasterizerState()
            {
                CullMode = CullMode.None,
                DepthBias = 0,
                FillMode = FillMode.Solid,
                MultiSampleAntiAlias = false,
                ScissorTestEnable = false,
                SlopeScaleDepthBias = 0
            });

            //~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~

            currentState = State.StencilUseAdditive;

            // The library's Additive preset adds src·srcAlpha onto the destination, so the result
            // only ever brightens, and only inside the mask.
            blend.Add(currentState, BlendState.Additive);
            sampler.Add(currentState, new SamplerState()
            {
                AddressU = TextureAddressMode.Clamp,
                AddressV = TextureAddressMode.Clamp,
                AddressW = TextureAddressMode.Clamp,

                Filter = TextureFilter.Anisotropic,
                MaxAnisotropy = 0,

                MaxMipLevel = SamplerState.AnisotropicClamp.MaxMipLevel,
                MipMapLevelOfDetailBias = default(float)
            });
            // Same stencil test as StencilUseOpaque: draw only where the stencil is 1, never
            // update the stencil, depth off.
            depth.Add(currentState, new DepthStencilState()
            {
                StencilEnable = true,
                StencilFunction = CompareFunction.Equal,
                StencilPass = StencilOperation.Keep,
                StencilFail = StencilOperation.Keep,
                ReferenceStencil = 1,

                DepthBufferEnable = false,
                DepthBufferFunction = CompareFunction.LessEqual,
                DepthBufferWriteEnable = false,

                CounterClockwiseStencilDepthBufferFail = StencilOperation.Keep,
                CounterClockwiseStencilFail = StencilOperation.Keep,
                CounterClockwiseStencilFunction = CompareFunction.Always,
                CounterClockwiseStencilPass = StencilOperation.Keep,
                StencilDepthBufferFail = StencilOperation.Keep,
                StencilMask = Int32.MaxValue,
                StencilWriteMask = Int32.MaxValue,
                TwoSidedStencilMode = false
            });
            // Same rasterizer as the other stencil states.
            raster.Add(currentState, new RasterizerState()
            {
                CullMode = CullMode.None,
                DepthBias = 0,
                FillMode = FillMode.Solid,
                MultiSampleAntiAlias = false,
                ScissorTestEnable = false,
                SlopeScaleDepthBias = 0
            });

            //~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~

            currentState = State.StencilUseAlphaBlend;

            // Non-premultiplied blending, the same preset as DrawAlphaBlend, restricted to masked
            // pixels.
            blend.Add(currentState, BlendState.NonPremultiplied);
            sampler.Add(currentState, new SamplerState()
            {
                AddressU = TextureAddressMode.Clamp,
                AddressV = TextureAddressMode.Clamp,
                AddressW = TextureAddressMode.Clamp,

                Filter = TextureFilter.Anisotropic,
                MaxAnisotropy = 0,

                MaxMipLevel = SamplerState.AnisotropicClamp.MaxMipLevel,
                MipMapLevelOfDetailBias = default(float)
            });
            // Stencil equal-to-1 test with depth off, matching the other StencilUse entries.
            depth.Add(currentState, new DepthStencilState()
            {
                StencilEnable = true,
                StencilFunction = CompareFunction.Equal,
                StencilPass = StencilOperation.Keep,
                StencilFail = StencilOperation.Keep,
                ReferenceStencil = 1,

                DepthBufferEnable = false,
                DepthBufferFunction = CompareFunction.LessEqual,
                DepthBufferWriteEnable = false,

                CounterClockwiseStencilDepthBufferFail = StencilOperation.Keep,
                CounterClockwiseStencilFail = StencilOperation.Keep,
                CounterClockwiseStencilFunction = CompareFunction.Always,
                CounterClockwiseStencilPass = StencilOperation.Keep,
                StencilDepthBufferFail = StencilOperation.Keep,
                StencilMask = Int32.MaxValue,
                StencilWriteMask = Int32.MaxValue,
                TwoSidedStencilMode = false
            });
            // Solid fill, no culling.
            raster.Add(currentState, new RasterizerState()
            {
                CullMode = CullMode.None,
                DepthBias = 0,
                FillMode = FillMode.Solid,
                MultiSampleAntiAlias = false,
                ScissorTestEnable = false,
                SlopeScaleDepthBias = 0
            });

            //~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~

            currentState = State.StencilUsePreMultiplied;

            // AlphaBlend preset, premultiplied, the same as DrawPreMultipliedAlpha, restricted to
            // masked pixels.
            blend.Add(currentState, BlendState.AlphaBlend);
            sampler.Add(currentState, new SamplerState()
            {
                AddressU = TextureAddressMode.Clamp,
                AddressV = TextureAddressMode.Clamp,
                AddressW = TextureAddressMode.Clamp,

                Filter = TextureFilter.Anisotropic,
                MaxAnisotropy = 0,

                MaxMipLevel = SamplerState.AnisotropicClamp.MaxMipLevel,
                MipMapLevelOfDetailBias = default(float)
            });
            // Identical stencil test to the other StencilUse states, so any of them can draw
            // inside one mask.
            depth.Add(currentState, new DepthStencilState()
            {
                StencilEnable = true,
                StencilFunction = CompareFunction.Equal,
                StencilPass = StencilOperation.Keep,
                StencilFail = StencilOperation.Keep,
                ReferenceStencil = 1,

                DepthBufferEnable = false,
                DepthBufferFunction = CompareFunction.LessEqual,
                DepthBufferWriteEnable = false,

                CounterClockwiseStencilDepthBufferFail = StencilOperation.Keep,
                CounterClockwiseStencilFail = StencilOperation.Keep,
                CounterClockwiseStencilFunction = CompareFunction.Always,
                CounterClockwiseStencilPass = StencilOperation.Keep,
                StencilDepthBufferFail = StencilOperation.Keep,
                StencilMask = Int32.MaxValue,
                StencilWriteMask = Int32.MaxValue,
                TwoSidedStencilMode = false
            });
            // Solid fill, no culling.
            raster.Add(currentState, new RasterizerState()
            {
                CullMode = CullMode.None,
                DepthBias = 0,
                FillMode = FillMode.Solid,
                MultiSampleAntiAlias = false,
                ScissorTestEnable = false,
                SlopeScaleDepthBias = 0
            });

            #endregion Stencil

            #region Skybox

            // Skybox region. All three entries switch the depth buffer off, so they draw over
            // whatever is already there and leave depth for later geometry.
            currentState = State.Nebula;

            // Same equation as DrawAdditive: src·srcAlpha + dst. For example, src 0.5 at alpha 0.4
            // over 0.3 gives 0.2 + 0.3 = 0.5.
            blend.Add(currentState, new BlendState()
            {
                AlphaBlendFunction = BlendFunction.Add,

                AlphaDestinationBlend = Blend.One,
                AlphaSourceBlend = Blend.SourceAlpha,

                BlendFactor = BlendState.AlphaBlend.BlendFactor,
                ColorBlendFunction = BlendFunction.Add,

                ColorDestinationBlend = Blend.One,
                ColorSourceBlend = Blend.SourceAlpha,
                ColorWriteChannels = ColorWriteChannels.All,
                ColorWriteChannels1 = ColorWriteChannels.All,
                ColorWriteChannels2 = ColorWriteChannels.All,
                ColorWriteChannels3 = ColorWriteChannels.All,
                MultiSampleMask = BlendState.AlphaBlend.MultiSampleMask
            });
            // Clamped, anisotropic sampling with default mip bias.
            sampler.Add(currentState, new SamplerState()
            {
                AddressU = TextureAddressMode.Clamp,
                AddressV = TextureAddressMode.Clamp,
                AddressW = TextureAddressMode.Clamp,

                Filter = TextureFilter.Anisotropic,
                MaxAnisotropy = 0,

                MaxMipLevel = SamplerState.AnisotropicClamp.MaxMipLevel,
                MipMapLevelOfDetailBias = default(float)
            });
            // StencilEnable is false, so the ReferenceStencil of 1 and the Always function have no
            // effect. Depth is neither tested nor written.
            depth.Add(currentState, new DepthStencilState()
            {
                StencilEnable = false,
                StencilFunction = CompareFunction.Always,
                StencilPass = StencilOperation.Keep,
                StencilFail = StencilOperation.Keep,
                ReferenceStencil = 1,

                DepthBufferEnable = false,
                DepthBufferFunction = CompareFunction.LessEqual,
                DepthBufferWriteEnable = false,

                CounterClockwiseStencilDepthBufferFail = StencilOperation.Keep,
                CounterClockwiseStencilFail = StencilOperation.Keep,
                CounterClockwiseStencilFunction = CompareFunction.Always,
                CounterClockwiseStencilPass = StencilOperation.Keep,
                StencilDepthBufferFail = StencilOperation.Keep,
                StencilMask = Int32.MaxValue,
                StencilWriteMask = Int32.MaxValue,
                TwoSidedStencilMode = false
            });
            // No culling, so the geometry shows whichever way its triangles wind.
            raster.Add(currentState, new RasterizerState()
            {
                CullMode = CullMode.None,
                DepthBias = 0,
                FillMode = FillMode.Solid,
                MultiSampleAntiAlias = false,
                ScissorTestEnable = false,
                SlopeScaleDepthBias = 0
            });

            //~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~

            currentState = State.NebulaSubtractive;

            // Subtract computes source − destination, unlike the ReverseSubtract of
            // DrawSubtractive. For example, src 0.5 at alpha 0.6 over dst 0.2 gives 0.3 − 0.2 =
            // 0.1.
            blend.Add(currentState, new BlendState()
            {
                AlphaBlendFunction = BlendFunction.Subtract,

                AlphaDestinationBlend = Blend.One,
                AlphaSourceBlend = Blend.SourceAlpha,

                BlendFactor = BlendState.AlphaBlend.BlendFactor,
                ColorBlendFunction = BlendFunction.Subtract,

                ColorDestinationBlend = Blend.One,
                ColorSourceBlend = Blend.SourceAlpha,
                ColorWriteChannels = ColorWriteChannels.All,
                ColorWriteChannels1 = ColorWriteChannels.All,
                ColorWriteChannels2 = ColorWriteChannels.All,
                ColorWriteChannels3 = ColorWriteChannels.All,
                MultiSampleMask = BlendState.AlphaBlend.MultiSampleMask
            });
            // Same clamped sampler as Nebula.
            sampler.Add(currentState, new SamplerState()
            {
                AddressU = TextureAddressMode.Clamp,
                AddressV = TextureAddressMode.Clamp,
                AddressW = TextureAddressMode.Clamp,

                Filter = TextureFilter.Anisotropic,
                MaxAnisotropy = 0,

                MaxMipLevel = SamplerState.AnisotropicClamp.MaxMipLevel,
                MipMapLevelOfDetailBias = default(float)
            });
            // Depth and stencil off, the same as Nebula.
            depth.Add(currentState, new DepthStencilState()
            {
                StencilEnable = false,
                StencilFunction = CompareFunction.Always,
                StencilPass = StencilOperation.Keep,
                StencilFail = StencilOperation.Keep,
                ReferenceStencil = 1,

                DepthBufferEnable = false,
                DepthBufferFunction = CompareFunction.LessEqual,
                DepthBufferWriteEnable = false,

                CounterClockwiseStencilDepthBufferFail = StencilOperation.Keep,
                CounterClockwiseStencilFail = StencilOperation.Keep,
                CounterClockwiseStencilFunction = CompareFunction.Always,
                CounterClockwiseStencilPass = StencilOperation.Keep,
                StencilDepthBufferFail = StencilOperation.Keep,
                StencilMask = Int32.MaxValue,
                StencilWriteMask = Int32.MaxValue,
                TwoSidedStencilMode = false
            });
            // Solid fill, no culling.
            raster.Add(currentState, new RasterizerState()
            {
                CullMode = CullMode.None,
                DepthBias = 0,
                FillMode = FillMode.Solid,
                MultiSampleAntiAlias = false,
                ScissorTestEnable = false,
                SlopeScaleDepthBias = 0
            });

            //~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~

            currentState = State.Skybox;

            // Both factors are One, so the result is src + dst regardless of alpha. For example,
            // 0.3 over 0.4 gives 0.7.
            blend.Add(currentState, new BlendState()
            {
                AlphaBlendFunction = BlendFunction.Add,

                AlphaDestinationBlend = Blend.One,
                AlphaSourceBlend = Blend.One,

                BlendFactor = BlendState.AlphaBlend.BlendFactor,
                ColorBlendFunction = BlendFunction.Add,

                ColorDestinationBlend = Blend.One,
                ColorSourceBlend = Blend.One,
                ColorWriteChannels = ColorWriteChannels.All,
                ColorWriteChannels1 = ColorWriteChannels.All,
                ColorWriteChannels2 = ColorWriteChannels.All,
                ColorWriteChannels3 = ColorWriteChannels.All,
                MultiSampleMask = BlendState.AlphaBlend.MultiSampleMask
            });
            // Clamped addressing, anisotropic filter, no mip bias.
            sampler.Add(currentState, new SamplerState()
            {
                AddressU = TextureAddressMode.Clamp,
                AddressV = TextureAddressMode.Clamp,
                AddressW = TextureAddressMode.Clamp,

                Filter = TextureFilter.Anisotropic,
                MaxAnisotropy = 0,

                MaxMipLevel = SamplerState.AnisotropicClamp.MaxMipLevel,
                MipMapLevelOfDetailBias = default(float)
            });
            // Depth fully off, so the skybox neither hides nor is hidden by depth already in the
            // buffer.
            depth.Add(currentState, new DepthStencilState()
            {
                StencilEnable = false,
                StencilFunction = CompareFunction.Always,
                StencilPass = StencilOperation.Keep,
                StencilFail = StencilOperation.Keep,
                ReferenceStencil = 1,

                DepthBufferEnable = false,
                DepthBufferFunction = CompareFunction.LessEqual,
                DepthBufferWriteEnable = false,

                CounterClockwiseStencilDepthBufferFail = StencilOperation.Keep,
                CounterClockwiseStencilFail = StencilOperation.Keep,
                CounterClockwiseStencilFunction = CompareFunction.Always,
                CounterClockwiseStencilPass = StencilOperation.Keep,
                StencilDepthBufferFail = StencilOperation.Keep,
                StencilMask = Int32.MaxValue,
                StencilWriteMask = Int32.MaxValue,
                TwoSidedStencilMode = false
            });
            // No culling, so faces are visible from either side.
            raster.Add(currentState, new RasterizerState()
            {
                CullMode = CullMode.None,
                DepthBias = 0,
                FillMode = FillMode.Solid,
                MultiSampleAntiAlias = false,
                ScissorTestEnable = false,
                SlopeScaleDepthBias = 0
            });

            #endregion Skybox

            #region Test

            // Test region. The wireframe entry uses non-premultiplied blending so partially
            // transparent line colours still blend.
            currentState = State.DrawWireFrame;
            blend.Add(currentState, BlendState.NonPremultiplied);
            // Clamped, anisotropic sampling as in most non-model states.
            sampler.Add(currentState, new SamplerState()
            {
                AddressU = TextureAddressMode.Clamp,
                AddressV = TextureAddressMode.Clamp,
                AddressW = TextureAddressMode.Clamp,

                Filter = TextureFilter.Anisotropic,

                MaxAnisotropy = 0,

                MaxMipLevel = SamplerState.AnisotropicClamp.MaxMipLevel,
                MipMapLevelOfDetailBias = default(float)
            });
            // StencilEnable is false, so the Equal function and reference 1 are inert. Depth is
            // off, so wireframe edges show even through nearer geometry.
            depth.Add(currentState, new DepthStencilState()
            {
                StencilEnable = false,
                StencilFunction = CompareFunction.Equal,
                StencilPass = StencilOperation.Keep,
                StencilFail = StencilOperation.Keep,
                ReferenceStencil = 1,

                DepthBufferEnable = false,
                DepthBufferFunction = CompareFunction.LessEqual,
                DepthBufferWriteEnable = false,

                CounterClockwiseStencilDepthBufferFail = StencilOperation.Keep,
                CounterClockwiseStencilFail = StencilOperation.Keep,
                CounterClockwiseStencilFunction = CompareFunction.Always,
                CounterClockwiseStencilPass = StencilOperation.Keep,
                StencilDepthBufferFail = StencilOperation.Keep,
                StencilMask = Int32.MaxValue,
                StencilWriteMask = Int32.MaxValue,
                TwoSidedStencilMode = false
            });
            // FillMode.WireFrame draws only triangle edges, and with no culling the edges of
            // back-facing triangles appear too.
            raster.Add(currentState, new RasterizerState()
            {
                CullMode = CullMode.None,
                DepthBias = 0,
                FillMode = FillMode.WireFrame,
                MultiSampleAntiAlias = false,
                ScissorTestEnable = false,
                SlopeScaleDepthBias = 0
            });

            //~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~

            currentState = State.TestState;

            // Max keeps the larger of source and destination per channel, with both factors One.
            // For example, src 0.6 over dst 0.4 gives 0.6, and src 0.2 over 0.4 keeps 0.4.
            blend.Add(currentState, new BlendState()
            {
                AlphaBlendFunction = BlendFunction.Max,

                AlphaDestinationBlend = Blend.One,
                AlphaSourceBlend = Blend.One,

                BlendFactor = BlendState.AlphaBlend.BlendFactor,
                ColorBlendFunction = BlendFunction.Max,

                ColorDestinationBlend = Blend.One,
                ColorSourceBlend = Blend.One,
                ColorWriteChannels = ColorWriteChannels.All,
                ColorWriteChannels1 = ColorWriteChannels.All,
                ColorWriteChannels2 = ColorWriteChannels.All,
                ColorWriteChannels3 = ColorWriteChannels.All,
                MultiSampleMask = BlendState.AlphaBlend.MultiSampleMask
            });
            // Same clamped sampler as the wireframe state.
            sampler.Add(currentState, new SamplerState()
            {
                AddressU = TextureAddressMode.Clamp,
                AddressV = TextureAddressMode.Clamp,
                AddressW = TextureAddressMode.Clamp,

                Filter = TextureFilter.Anisotropic,

                MaxAnisotropy = 0,

                MaxMipLevel = SamplerState.AnisotropicClamp.MaxMipLevel,
                MipMapLevelOfDetailBias = default(float)
            });
            // Stencil and depth both off, so the Max blend applies to every covered pixel.
            depth.Add(currentState, new DepthStencilState()
            {
                StencilEnable = false,
                StencilFunction = CompareFunction.Equal,
                StencilPass = StencilOperation.Keep,
                StencilFail = StencilOperation.Keep,
                ReferenceStencil = 1,

                DepthBufferEnable = false,
                DepthBufferFunction = CompareFunction.LessEqual,
                DepthBufferWriteEnable = false,

                CounterClockwiseStencilDepthBufferFail = StencilOperation.Keep,
                CounterClockwiseStencilFail = StencilOperation.Keep,
                CounterClockwiseStencilFunction = CompareFunction.Always,
                CounterClockwiseStencilPass = StencilOperation.Keep,
                StencilDepthBufferFail = StencilOperation.Keep,
                StencilMask = Int32.MaxValue,
                StencilWriteMask = Int32.MaxValue,
                TwoSidedStencilMode = false
            });
            // Solid fill, no culling.
            raster.Add(currentState, new RasterizerState()
            {
                CullMode = CullMode.None,
                DepthBias = 0,
                FillMode = FillMode.Solid,
                MultiSampleAntiAlias = false,
                ScissorTestEnable = false,
                SlopeScaleDepthBias = 0
            });

            #endregion Test

            #region Z Pre-pass

            // Z pre-pass region. Geometry is drawn into depth only, so later draws that use a
            // LessEqual test pass only where they match or beat that stored depth.
            currentState = State.DepthOnly;

            // The blend factors are set, but every ColorWriteChannels entry is None, so nothing
            // reaches the colour targets.
            blend.Add(currentState, new BlendState()
            {
                AlphaBlendFunction = BlendFunction.Add,

                AlphaDestinationBlend = Blend.One,
                AlphaSourceBlend = Blend.SourceAlpha,

                BlendFactor = BlendState.AlphaBlend.BlendFactor,
                ColorBlendFunction = BlendFunction.Add,

                ColorDestinationBlend = Blend.One,
                ColorSourceBlend = Blend.SourceAlpha,
                ColorWriteChannels = ColorWriteChannels.None,
                ColorWriteChannels1 = ColorWriteChannels.None,
                ColorWriteChannels2 = ColorWriteChannels.None,
                ColorWriteChannels3 = ColorWriteChannels.None,
                MultiSampleMask = BlendState.AlphaBlend.MultiSampleMask
            });
            // Clamped, anisotropic sampling as in the other non-model states.
            sampler.Add(currentState, new SamplerState()
            {
                AddressU = TextureAddressMode.Clamp,
                AddressV = TextureAddressMode.Clamp,
                AddressW = TextureAddressMode.Clamp,

                Filter = TextureFilter.Anisotropic,

                MaxAnisotropy = 0,

                MaxMipLevel = SamplerState.AnisotropicClamp.MaxMipLevel,
                MipMapLevelOfDetailBias = default(float)
            });
            // Depth test LessEqual with writes on records the nearest depth per pixel. Stencil is
            // off, so the Equal function is inert.
            depth.Add(currentState, new DepthStencilState()
            {
                StencilEnable = false,
                StencilFunction = CompareFunction.Equal,
                StencilPass = StencilOperation.Keep,
                StencilFail = StencilOperation.Keep,
                ReferenceStencil = 1,

                DepthBufferEnable = true,
                DepthBufferFunction = CompareFunction.LessEqual,
                DepthBufferWriteEnable = true,

                CounterClockwiseStencilDepthBufferFail = StencilOperation.Keep,
                CounterClockwiseStencilFail = StencilOperation.Keep,
                CounterClockwiseStencilFunction = CompareFunction.Always,
                CounterClockwiseStencilPass = StencilOperation.Keep,
                StencilDepthBufferFail = StencilOperation.Keep,
                StencilMask = Int32.MaxValue,
                StencilWriteMask = Int32.MaxValue,
                TwoSidedStencilMode = false
            });
            // No culling, so both faces contribute depth.
            raster.Add(currentState, new RasterizerState()
            {
                CullMode = CullMode.None,
                DepthBias = 0,
                FillMode = FillMode.Solid,
                MultiSampleAntiAlias = false,
                ScissorTestEnable = false,
                SlopeScaleDepthBias = 0
            });

            #endregion Z Pre-pass

            #region Models

            // Models region. All three model states use non-premultiplied blending, depth test and
            // write on, and wrapping samplers with anisotropy 8.
            currentState = State.Ships;
            blend.Add(currentState, BlendState.NonPremultiplied);
            // Wrap lets texture coordinates past 1 tile. A mip bias of -255 shifts the computed
            // level so far toward the most detailed one that it is clamped to the level allowed by
            // MaxMipLevel for any realistic texture.
            sampler.Add(currentState, new SamplerState()
            {
                AddressU = TextureAddressMode.Wrap,
                AddressV = TextureAddressMode.Wrap,
                AddressW = TextureAddressMode.Wrap,

                Filter = TextureFilter.Anisotropic,
                MaxAnisotropy = 8,

                MaxMipLevel = SamplerState.AnisotropicClamp.MaxMipLevel,
                MipMapLevelOfDetailBias = -255.0f
            });
            // Normal LessEqual depth test with writes on, so ships occlude and are occluded
            // correctly. Stencil off.
            depth.Add(currentState, new DepthStencilState()
            {
                StencilEnable = false,
                StencilFunction = CompareFunction.Always,
                StencilPass = StencilOperation.Keep,
                StencilFail = StencilOperation.Keep,
                ReferenceStencil = 1,

                DepthBufferEnable = true,
                DepthBufferFunction = CompareFunction.LessEqual,
                DepthBufferWriteEnable = true,

                CounterClockwiseStencilDepthBufferFail = StencilOperation.Keep,
                CounterClockwiseStencilFail = StencilOperation.Keep,
                CounterClockwiseStencilFunction = CompareFunction.Always,
                CounterClockwiseStencilPass = StencilOperation.Keep,
                StencilDepthBufferFail = StencilOperation.Keep,
                StencilMask = Int32.MaxValue,
                StencilWriteMask = Int32.MaxValue,
                TwoSidedStencilMode = false
            });
            // Solid fill, no culling.
            raster.Add(currentState, new RasterizerState()
            {
                CullMode = CullMode.None,
                DepthBias = 0,
                FillMode = FillMode.Solid,
                MultiSampleAntiAlias = false,
                ScissorTestEnable = false,
                SlopeScaleDepthBias = 0
            });

            //~~~~~~~~~~~

            currentState = State.Buildings;
            // Buildings repeat the Ships blend choice.
            blend.Add(currentState, BlendState.NonPremultiplied);
            // The sampler has the same values as Ships, including the -255 mip bias, but is a
            // separate object so it can be changed on its own.
            sampler.Add(currentState, new SamplerState()
            {
                AddressU = TextureAddressMode.Wrap,
                AddressV = TextureAddressMode.Wrap,
                AddressW = TextureAddressMode.Wrap,

                Filter = TextureFilter.Anisotropic,
                MaxAnisotropy = 8,

                MaxMipLevel = SamplerState.AnisotropicClamp.MaxMipLevel,
                MipMapLevelOfDetailBias = -255.0f
            });
            // Depth test and write on, stencil off.
            depth.Add(currentState, new DepthStencilState()
            {
                StencilEnable = false,
                StencilFunction = CompareFunction.Always,
                StencilPass = StencilOperation.Keep,
                StencilFail = StencilOperation.Keep,
                ReferenceStencil = 1,

                DepthBufferEnable = true,
                DepthBufferFunction = CompareFunction.LessEqual,
                DepthBufferWriteEnable = true,

                CounterClockwiseStencilDepthBufferFail = StencilOperation.Keep,
                CounterClockwiseStencilFail = StencilOperation.Keep,
                CounterClockwiseStencilFunction = CompareFunction.Always,
                CounterClockwiseStencilPass = StencilOperation.Keep,
                StencilDepthBufferFail = StencilOperation.Keep,
                StencilMask = Int32.MaxValue,
                StencilWriteMask = Int32.MaxValue,
                TwoSidedStencilMode = false
            });
            // Solid fill, no culling.
            raster.Add(currentState, new RasterizerState()
            {
                CullMode = CullMode.None,
                DepthBias = 0,
                FillMode = FillMode.Solid,
                MultiSampleAntiAlias = false,
                ScissorTestEnable = false,
                SlopeScaleDepthBias = 0
            });

            //~~~~~~~~~~~

            currentState = State.Asteroids;
            // Asteroids use the same blend and depth rules as Ships; only the mip bias differs.
            blend.Add(currentState, BlendState.NonPremultiplied);
            // A bias of -5 moves sampling five mip levels toward detail. A pixel that would read
            // level 6 reads level 1, and one at level 3 would land at -2 and is clamped to the
            // most detailed allowed level.
            sampler.Add(currentState, new SamplerState()
            {
                AddressU = TextureAddressMode.Wrap,
                AddressV = TextureAddressMode.Wrap,
                AddressW = TextureAddressMode.Wrap,

                Filter = TextureFilter.Anisotropic,
                MaxAnisotropy = 8,

                MaxMipLevel = SamplerState.AnisotropicClamp.MaxMipLevel,
                MipMapLevelOfDetailBias = -5.0f
            });
            // Depth test and write on, stencil off.
            depth.Add(currentState, new DepthStencilState()
            {
                StencilEnable = false,
                StencilFunction = CompareFunction.Always,
                StencilPass = StencilOperation.Keep,
                StencilFail = StencilOperation.Keep,
                ReferenceStencil = 1,

                DepthBufferEnable = true,
                DepthBufferFunction = CompareFunction.LessEqual,
                DepthBufferWriteEnable = true,

                CounterClockwiseStencilDepthBufferFail = StencilOperation.Keep,
                CounterClockwiseStencilFail = StencilOperation.Keep,
                CounterClockwiseStencilFunction = CompareFunction.Always,
                CounterClockwiseStencilPass = StencilOperation.Keep,
                StencilDepthBufferFail = StencilOperation.Keep,
                StencilMask = Int32.MaxValue,
                StencilWriteMask = Int32.MaxValue,
                TwoSidedStencilMode = false
            });
            // Solid fill, no culling. The 0f literals are the same zero bias as elsewhere.
            raster.Add(currentState, new RasterizerState()
            {
                CullMode = CullMode.None,
                DepthBias = 0f,
                FillMode = FillMode.Solid,
                MultiSampleAntiAlias = false,
                ScissorTestEnable = false,
                SlopeScaleDepthBias = 0f
            });
            #endregion Models

            #region Depth States

            // Preset for DepthState.ReadOnWriteOn. Stencil is disabled, so the Equal function and
            // reference 1 never act, and LessEqual decides visibility.
            depthReadOnWriteOn = new DepthStencilState()
            {
                StencilEnable = false,
                StencilFunction = CompareFunction.Equal,
                StencilPass = StencilOperation.Keep,
                StencilFail = StencilOperation.Keep,
                ReferenceStencil = 1,

                DepthBufferEnable = true,
                DepthBufferFunction = CompareFunction.LessEqual,
                DepthBufferWriteEnable = true,

                CounterClockwiseStencilDepthBufferFail = StencilOperation.Keep,
                CounterClockwiseStencilFail = StencilOperation.Keep,
                CounterClockwiseStencilFunction = CompareFunction.Always,
                CounterClockwiseStencilPass = StencilOperation.Keep,
                StencilDepthBufferFail = StencilOperation.Keep,
                StencilMask = Int32.MaxValue,
                StencilWriteMask = Int32.MaxValue,
                TwoSidedStencilMode = false
            };

            // Preset for DepthState.ReadOffWriteOn, built with the test flag false and the write
            // flag true.
            depthReadOffWriteOn = new DepthStencilState()
            {
                StencilEnable = false,
                StencilFunction = CompareFunction.Equal,
                StencilPass = StencilOperation.Keep,
                StencilFail = StencilOperation.Keep,
                ReferenceStencil = 1,

                DepthBufferEnable = false,
                DepthBufferFunction = CompareFunction.LessEqual,
                DepthBufferWriteEnable = true,

                CounterClockwiseStencilDepthBufferFail = StencilOperation.Keep,
                CounterClockwiseStencilFail = StencilOperation.Keep,
                CounterClockwiseStencilFunction = CompareFunction.Always,
                CounterClockwiseStencilPass = StencilOperation.Keep,
                StencilDepthBufferFail = StencilOperation.Keep,
                StencilMask = Int32.MaxValue,
                StencilWriteMask = Int32.MaxValue,
                TwoSidedStencilMode = false
            };

            // Preset for DepthState.ReadOnWriteOff. Pixels behind stored depth are rejected, but
            // passing ones do not update depth, so later draws still compare against the earlier
            // values.
            depthReadOnWriteOff = new DepthStencilState()
            {
                StencilEnable = false,
                StencilFunction = CompareFunction.Equal,
                StencilPass = StencilOperation.Keep,
                StencilFail = StencilOperation.Keep,
                ReferenceStencil = 1,

                DepthBufferEnable = true,
                DepthBufferFunction = CompareFunction.LessEqual,
                DepthBufferWriteEnable = false,

                CounterClockwiseStencilDepthBufferFail = StencilOperation.Keep,
                CounterClockwiseStencilFail = StencilOperation.Keep,
                CounterClockwiseStencilFunction = CompareFunction.Always,
                CounterClockwiseStencilPass = StencilOperation.Keep,
                StencilDepthBufferFail = StencilOperation.Keep,
                StencilMask = Int32.MaxValue,
                StencilWriteMask = Int32.MaxValue,
                TwoSidedStencilMode = false
            };

            // Preset for DepthState.ReadOffWriteOff. Stencil and depth are both off, so draw order
            // alone decides what ends up on top.
            depthReadOffWriteOff = new DepthStencilState()
            {
                StencilEnable = false,
                StencilFunction = CompareFunction.Equal,
                StencilPass = StencilOperation.Keep,
                StencilFail = StencilOperation.Keep,
                ReferenceStencil = 1,

                DepthBufferEnable = false,
                DepthBufferFunction = CompareFunction.LessEqual,
                DepthBufferWriteEnable = false,

                CounterClockwiseStencilDepthBufferFail = StencilOperation.Keep,
                CounterClockwiseStencilFail = StencilOperation.Keep,
                CounterClockwiseStencilFunction = CompareFunction.Always,
                CounterClockwiseStencilPass = StencilOperation.Keep,
                StencilDepthBufferFail = StencilOperation.Keep,
                StencilMask = Int32.MaxValue,
                StencilWriteMask = Int32.MaxValue,
                TwoSidedStencilMode = false
            };

            #endregion Depth States

            #region Raster States

            // Culling presets. Each differs from the next only in CullMode or FillMode, and all
            // keep zero depth bias and no scissor test.
            cullNoneSolid = new RasterizerState()
            {
                CullMode = CullMode.None,
                DepthBias = 0f,
                FillMode = FillMode.Solid,
                MultiSampleAntiAlias = false,
                ScissorTestEnable = false,
                SlopeScaleDepthBias = 0
            };

            // For CullState.cullClockwiseSolid.
            cullClockwiseSolid = new RasterizerState()
            {
                CullMode = CullMode.CullClockwiseFace,
                DepthBias = 0f,
                FillMode = FillMode.Solid,
                MultiSampleAntiAlias = false,
                ScissorTestEnable = false,
                SlopeScaleDepthBias = 0
            };

            // For CullState.cullCounterClockwiseSolid.
            cullCounterClockwiseSolid = new RasterizerState()
            {
                CullMode = CullMode.CullCounterClockwiseFace,
                DepthBias = 0f,
                FillMode = FillMode.Solid,
                MultiSampleAntiAlias = false,
                ScissorTestEnable = false,
                SlopeScaleDepthBias = 0
            };

            // For CullState.cullNoneWireFrame: edges of every triangle.
            cullNoneWireFrame = new RasterizerState()
            {
                CullMode = CullMode.None,
                DepthBias = 0f,
                FillMode = FillMode.WireFrame,
                MultiSampleAntiAlias = false,
                ScissorTestEnable = false,
                SlopeScaleDepthBias = 0
            };

            // For CullState.cullClockwiseWireFrame.
            cullClockwiseWireFrame = new RasterizerState()
            {
                CullMode = CullMode.CullClockwiseFace,
                DepthBias = 0f,
                FillMode = FillMode.WireFrame,
                MultiSampleAntiAlias = false,
                ScissorTestEnable = false,
                SlopeScaleDepthBias = 0
            };

            // For CullState.cullCounterClockwiseWireFrame.
            cullCounterClockwiseWireFrame = new RasterizerState()
            {
                CullMode = CullMode.CullCounterClockwiseFace,
                DepthBias = 0f,
                FillMode = FillMode.WireFrame,
                MultiSampleAntiAlias = false,
                ScissorTestEnable = false,
                SlopeScaleDepthBias = 0
            };

            #endregion Raster States

            #region Stencil States

            // Stencil presets for SetStencilMode. This is the Ignore preset, with stencil and
            // depth off, so nothing is tested or written.
            stencilStateIgnore = new DepthStencilState()
            {
                StencilEnable = false,
                StencilFunction = CompareFunction.Always,
                StencilPass = StencilOperation.Keep,
                StencilFail = StencilOperation.Keep,
                ReferenceStencil = 1,

                DepthBufferEnable = false,
                DepthBufferFunction = CompareFunction.LessEqual,
                DepthBufferWriteEnable = false,

                CounterClockwiseStencilDepthBufferFail = StencilOperation.Keep,
                CounterClockwiseStencilFail = StencilOperation.Keep,
                CounterClockwiseStencilFunction = CompareFunction.Always,
                CounterClockwiseStencilPass = StencilOperation.Keep,
                StencilDepthBufferFail = StencilOperation.Keep,
                StencilMask = Int32.MaxValue,
                StencilWriteMask = Int32.MaxValue,
                TwoSidedStencilMode = false
            };

            // The Use preset: draw only where the stencil holds 1, never change the stencil, depth
            // off. These are the same rules as the StencilUse dictionary entries.
            stencilStateUse = new DepthStencilState()
            {
                StencilEnable = true,
                StencilFunction = CompareFunction.Equal,
                StencilPass = StencilOperation.Keep,
                StencilFail = StencilOperation.Keep,
                ReferenceStencil = 1,

                DepthBufferEnable = false,
                DepthBufferFunction = CompareFunction.LessEqual,
                DepthBufferWriteEnable = false,

                CounterClockwiseStencilDepthBufferFail = StencilOperation.Keep,
                CounterClockwiseStencilFail = StencilOperation.Keep,
                CounterClockwiseStencilFunction = CompareFunction.Always,
                CounterClockwiseStencilPass = StencilOperation.Keep,
                StencilDepthBufferFail = StencilOperation.Keep,
                StencilMask = Int32.MaxValue,
                StencilWriteMask = Int32.MaxValue,
                TwoSidedStencilMode = false
            };

            // The Write preset: Always plus Replace stamps 1 into every covered pixel, as in
            // StencilMaskDraw. The colour mask is not part of this object, so colour is still
            // written unless the current blend state blocks it.
            stencilStateWrite = new DepthStencilState()
            {
                StencilEnable = true,
                StencilFunction = CompareFunction.Always,
                StencilPass = StencilOperation.Replace,
                StencilFail = StencilOperation.Keep,
                ReferenceStencil = 1,

                DepthBufferEnable = false,
                DepthBufferFunction = CompareFunction.LessEqual,
                DepthBufferWriteEnable = false,

                CounterClockwiseStencilDepthBufferFail = StencilOperation.Keep,
                CounterClockwiseStencilFail = StencilOperation.Keep,
                CounterClockwiseStencilFunction = CompareFunction.Always,
                CounterClockwiseStencilPass = StencilOperation.Keep,
                StencilDepthBufferFail = StencilOperation.Keep,
                StencilMask = Int32.MaxValue,
                StencilWriteMask = Int32.MaxValue,
                TwoSidedStencilMode = false
            };

            // IgnoreWithDepthOn: stencil off, with a normal LessEqual depth test and depth writes.
            stencilStateIgnoreDepth = new DepthStencilState()
            {
                StencilEnable = false,
                StencilFunction = CompareFunction.Always,
                StencilPass = StencilOperation.Keep,
                StencilFail = StencilOperation.Keep,
                ReferenceStencil = 1,

                DepthBufferEnable = true,
                DepthBufferFunction = CompareFunction.LessEqual,
                DepthBufferWriteEnable = true,

                CounterClockwiseStencilDepthBufferFail = StencilOperation.Keep,
                CounterClockwiseStencilFail = StencilOperation.Keep,
                CounterClockwiseStencilFunction = CompareFunction.Always,
                CounterClockwiseStencilPass = StencilOperation.Keep,
                StencilDepthBufferFail = StencilOperation.Keep,
                StencilMask = Int32.MaxValue,
                StencilWriteMask = Int32.MaxValue,
                TwoSidedStencilMode = false
            };

            // UseWithDepthOn: the stencil must equal 1, and depth passes with GreaterEqual. With
            // 0.4 stored, an incoming 0.6 passes and is written, while 0.3 is rejected.
            stencilStateUseDepth = new DepthStencilState()
            {
                StencilEnable = true,
                StencilFunction = CompareFunction.Equal,
                StencilPass = StencilOperation.Keep,
                StencilFail = StencilOperation.Keep,
                ReferenceStencil = 1,

                DepthBufferEnable = true,
                DepthBufferFunction = CompareFunction.GreaterEqual,
                DepthBufferWriteEnable = true,

                CounterClockwiseStencilDepthBufferFail = StencilOperation.Keep,
                CounterClockwiseStencilFail = StencilOperation.Keep,
                CounterClockwiseStencilFunction = CompareFunction.Always,
                CounterClockwiseStencilPass = StencilOperation.Keep,
                StencilDepthBufferFail = StencilOperation.Keep,
                StencilMask = Int32.MaxValue,
                StencilWriteMask = Int32.MaxValue,
                TwoSidedStencilMode = false
            };

            // WriteWithDepthOn: stamps stencil 1 on pixels that pass the LessEqual depth test, and
            // also writes their depth.
            stencilStateWriteDepth = new DepthStencilState()
            {
                StencilEnable = true,
                StencilFunction = CompareFunction.Always,
                StencilPass = StencilOperation.Replace,
                StencilFail = StencilOperation.Keep,
                ReferenceStencil = 1,

                DepthBufferEnable = true,
                DepthBufferFunction = CompareFunction.LessEqual,
                DepthBufferWriteEnable = true,

                CounterClockwiseStencilDepthBufferFail = StencilOperation.Keep,
                CounterClockwiseStencilFail = StencilOperation.Keep,
                CounterClockwiseStencilFunction = CompareFunction.Always,
                CounterClockwiseStencilPass = StencilOperation.Keep,
                StencilDepthBufferFail = StencilOperation.Keep,
                StencilMask = Int32.MaxValue,
                StencilWriteMask = Int32.MaxValue,
                TwoSidedStencilMode = false
            };

            #endregion Stencil States
        }

        /// <summary>
        /// Sets the depth states to an easily reference spot.
        /// </summary>
        /// <param name="depthState">Pre-sets for various depth information.</param>
        internal static void SetDepthState(DepthState depthState)
        {
            // The checks are separate ifs rather than else-if, but a defined value matches exactly
            // one of them. A value outside the enum, for example one cast from an integer, matches
            // none and leaves the device's depth-stencil state unchanged. This replaces any
            // stencil preset set by SetStencilMode or SetState.
            if (depthState == DepthState.ReadOffWriteOff)
                Shared.Device.DepthStencilState = depthReadOffWriteOff;

            if (depthState == DepthState.ReadOffWriteOn)
                Shared.Device.DepthStencilState = depthReadOffWriteOn;

            if (depthState == DepthState.ReadOnWriteOff)
                Shared.Device.DepthStencilState = depthReadOnWriteOff;

            if (depthState == DepthState.ReadOnWriteOn)
                Shared.Device.DepthStencilState = depthReadOnWriteOn;
        }

        /// <summary>
        /// Sets the culling mode.
        /// </summary>
        /// <param name="cullState">Pre-sets for various culling quality</param>
        internal static void SetCullMode(CullState cullState)
        {
            // Same pattern as SetDepthState: one match for each defined CullState, and no change
            // for an undefined value. It overwrites the rasterizer chosen by the last SetState,
            // and a later SetState overwrites it in turn.
            if (cullState == CullState.cullNoneSolid)
                Shared.Device.RasterizerState = cullNoneSolid;

            if (cullState == CullState.cullClockwiseSolid)
                Shared.Device.RasterizerState = cullClockwiseSolid;

            if (cullState == CullState.cullCounterClockwiseSolid)
                Shared.Device.RasterizerState = cullCounterClockwiseSolid;

            if (cullState == CullState.cullNoneWireFrame)
                Shared.Device.RasterizerState = cullNoneWireFrame;

            if (cullState == CullState.cullClockwiseWireFrame)
                Shared.Device.RasterizerState = cullClockwiseWireFrame;

            if (cullState == CullState.cullCounterClockwiseWireFrame)
                Shared.Device.RasterizerState = cullCounterClockwiseWireFrame;
        }

        /// <summary>
        /// Quick setting to use the pre-defined stencil modes.
        /// </summary>
        /// <param name="stencilState">Pre-defined stencil states</param>
        internal static void SetStencilMode(StencilState stencilState)
        {
            // Writes the same device property as SetDepthState, so the later of the two calls
            // decides both the depth and the stencil behaviour. An undefined value changes
            // nothing.
            if (stencilState == StencilState.Ignore)
                Shared.Device.DepthStencilState = stencilStateIgnore;
            if (stencilState == StencilState.Use)
                Shared.Device.DepthStencilState = stencilStateUse;
            if (stencilState == StencilState.Write)
                Shared.Device.DepthStencilState = stencilStateWrite;

            if (stencilState == StencilState.IgnoreWithDepthOn)
                Shared.Device.DepthStencilState = stencilStateIgnoreDepth;
            if (stencilState == StencilState.UseWithDepthOn)
                Shared.Device.DepthStencilState = stencilStateUseDepth;
            if (stencilState == StencilState.WriteWithDepthOn)
                Shared.Device.DepthStencilState = stencilStateWriteDepth;
        }

        /// <summary>
        /// Sets all required graphics states.
        /// </summary>
        /// <param name="stateName">The name of the state combo to use.</param>
        public static void SetState(State stateName)
        {
            // Throws KeyNotFoundException for a value without entries and NullReferenceException
            // before Initialise. After Initialise, every State member has an entry in all four
            // dictionaries.
            Shared.Device.BlendState = blend[stateName];
            // This replaces any state set earlier with SetDepthState or SetStencilMode, so those
            // calls must come after SetState to take effect.
            Shared.Device.DepthStencilState = depth[stateName];
            Shared.Device.RasterizerState = raster[stateName];

            // Only sampler slot 0 is set, so textures bound to other slots keep whatever sampler
            // was there before.
            Shared.Device.SamplerStates[0] = sampler[stateName];
        }

        #endregion Methods
    }
}
