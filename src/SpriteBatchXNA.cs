/*
 * A static wrapper around one XNA SpriteBatch that opens a batch on demand, tracks whether a batch
 * is open, and draws sprites, text and rotated lines. Initialise has to run before any drawing,
 * since it creates the batch, loads the line textures and sets up the alpha-test effect. Begin
 * applies a GraphicsStates state and reopens the batch with the device's current states, ending
 * any batch already open; each Draw and DrawString call opens a default alpha-blend batch if none
 * is open. Rectangle-based Draw overloads also widen the scrollbar extents kept in
 * ColouredUIElement, and the line helpers come down to those Draw calls.
 */
namespace Predestination
{
    using System.Text;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public static class SpriteBatchXNA
    {
        /// <summary>
        /// Ten textures loaded in Initialise, from line0 to line9; DrawLine picks one by comparing
        /// each texture's width with the line length.
        /// </summary>
        private static Texture2D[] lineBrushes;
        private static Texture2D wormholeLineBrush;
        /// <summary>
        /// True between a spriteBatch.Begin and its matching End; Begin uses it to close an open
        /// batch, and End uses it to skip when no batch is open.
        /// </summary>
        public static bool active;
        public static SpriteBatch spriteBatch;

        public static SpriteSortMode spriteSortMode;

        public static GraphicsStates.State currentState;

        /// <summary>
        /// The effect passed to spriteBatch.Begin. It stays set across Begin calls until the
        /// two-argument Begin clears it or a non-null effect replaces it.
        /// </summary>
        private static Effect shader;
        public static AlphaTestEffect alphaTestEffect;
        /// <summary>
        /// Starts as identity in Initialise; a change affects only batches opened afterwards,
        /// because Begin reads it when it opens the batch.
        /// </summary>
        public static Matrix transform;

        public static BlendState backupBlend;
        public static SamplerState backupSampler;
        public static DepthStencilState backupDepth;
        public static RasterizerState backupRaster;

        /// <summary>
        /// While true, every DrawString overload returns without drawing, but sprite Draw calls
        /// still go through.
        /// </summary>
        public static bool masking;

        public static void Initialise()
        {
            transform = Matrix.Identity;

            spriteBatch = new SpriteBatch(Shared.Device);

            // The paths are built from GameOptions.UIName, so that option must be set before
            // Initialise; index i loads line0.png through line9.png.
            lineBrushes = new Texture2D[10];
            for (int i = 0; i < lineBrushes.Length; i++)
            {
                lineBrushes[i] = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\line" + i + ".png");
            }

            wormholeLineBrush = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\wormholeline.png");

            alphaTestEffect = new AlphaTestEffect(Shared.Device);
            // Simple settings for basic sprite batch rendering.
            alphaTestEffect.VertexColorEnabled = false;
            // White is good enough here, since textures are using SpriteBatch.Draw's color parameter to provide color.
            alphaTestEffect.DiffuseColor = Color.White.ToVector3();
            // Simple alpha test: keep pixels with alpha values > 0.
            alphaTestEffect.AlphaFunction = CompareFunction.Greater;
            alphaTestEffect.ReferenceAlpha = 0;
            alphaTestEffect.World = Matrix.Identity;
            alphaTestEffect.View = Matrix.Identity;

            Matrix projection;
            // Maps pixel coordinates with (0,0) at the top-left and Y growing downward, using the
            // viewport size read once here; a later change to the viewport does not update it.
            Matrix.CreateOrthographicOffCenter(0, Shared.Device.Viewport.Width, Shared.Device.Viewport.Height, 0, 0, 1, out projection);

            alphaTestEffect.Projection = projection;

            masking = false;
        }

        /// <summary>
        /// Clears any stored shader first, so batches opened through this overload never use a
        /// custom effect.
        /// </summary>
        public static void Begin(GraphicsStates.State state, SpriteSortMode sortMode = SpriteSortMode.Immediate)
        {
            shader = null;
            Begin(state, sortMode, null);
        }

        public static void Begin(GraphicsStates.State state, SpriteSortMode sortMode, Effect effect)
        {
            // Ends an open batch before restarting, so that new device states and the shader take
            // effect.
            if (active)
            { SpriteBatchXNA.spriteBatch.End(); }
            spriteSortMode = sortMode;
            currentState = state;
            // A null effect leaves the previous shader in place rather than clearing it.
            if (effect != null)
            { shader = effect; }
            // The spriteBatch.Begin calls below read blend, sampler, depth and rasterizer states
            // from Shared.Device, so the batch gets whatever device states exist after this call.
            GraphicsStates.SetState(state);
            active = true;
            // The matrix overload is only used for a non-identity transform; the sortMode
            // argument is stored, but the batch itself always runs Immediate.
            if (transform != Matrix.Identity)
            {
                spriteBatch.Begin(SpriteSortMode.Immediate, Shared.Device.BlendState, Shared.Device.SamplerStates[0], Shared.Device.DepthStencilState, Shared.Device.RasterizerState, shader, transform);
            }
            else
            {
                spriteBatch.Begin(SpriteSortMode.Immediate,Shared.Device.BlendState, Shared.Device.SamplerStates[0], Shared.Device.DepthStencilState, Shared.Device.RasterizerState, shader);
            }
        }

        /// <summary>
        /// The default batch, which any Draw or DrawString call opens when it finds no batch open.
        /// </summary>
        public static void Begin()
        {
            SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend, SpriteSortMode.Immediate);
        }

        /// <summary>
        /// A second call with no Begin in between does nothing.
        /// </summary>
        public static void End()
        {
            if (!active) { return; }
            SpriteBatchXNA.spriteBatch.End();
            active = false;
        }

        public static void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
        {
            // Opens a default alpha-blend batch if none is active, so callers can draw without
            // calling Begin first.
            if (!active) { SpriteBatchXNA.Begin(); }
            SpriteBatchXNA.spriteBatch.Draw(texture, destinationRectangle, color);
            int top = destinationRectangle.Top;
            int bottom = destinationRectangle.Bottom;
            // Widens the scrollbar extents: lowestItemForScrollbar tracks the smallest top and
            // highestItemForScrollbar the largest bottom. Drawing at top 40 and bottom 300, then
            // at top 10, leaves them at 10 and 300 if they started outside that range.
            if (top < ColouredUIElement.lowestItemForScrollbar)
            { ColouredUIElement.lowestItemForScrollbar = top; }
            if (bottom > ColouredUIElement.highestItemForScrollbar)
            { ColouredUIElement.highestItemForScrollbar = bottom; }
        }

        /// <summary>
        /// The position-based overloads draw the same way but leave the scrollbar extents
        /// unchanged.
        /// </summary>
        public static void Draw(Texture2D texture, Vector2 position, Color color)
        {
            if (!active) { SpriteBatchXNA.Begin(); }
            SpriteBatchXNA.spriteBatch.Draw(texture, position, color);
        }

        public static void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color)
        {
            if (!active) { SpriteBatchXNA.Begin(); }
            SpriteBatchXNA.spriteBatch.Draw(texture, destinationRectangle, sourceRectangle, color);
            int top = destinationRectangle.Top;
            int bottom = destinationRectangle.Bottom;
            if (top < ColouredUIElement.lowestItemForScrollbar)
            { ColouredUIElement.lowestItemForScrollbar = top; }
            if (bottom > ColouredUIElement.highestItemForScrollbar)
            { ColouredUIElement.highestItemForScrollbar = bottom; }
        }

        public static void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color)
        {
            if (!active) { SpriteBatchXNA.Begin(); }
            SpriteBatchXNA.spriteBatch.Draw(texture, position, sourceRectangle, color);
        }

        public static void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, SpriteEffects effects, float layerDepth)
        {
            if (!active) { SpriteBatchXNA.Begin(); }
            SpriteBatchXNA.spriteBatch.Draw(texture, destinationRectangle, sourceRectangle, color, rotation, origin, effects, layerDepth);
            // The extents come from the unrotated destination rectangle, so a rotated sprite such
            // as a line is counted by its top and bottom before rotation.
            int top = destinationRectangle.Top;
            int bottom = destinationRectangle.Bottom;
            if (top < ColouredUIElement.lowestItemForScrollbar)
            { ColouredUIElement.lowestItemForScrollbar = top; }
            if (bottom > ColouredUIElement.highestItemForScrollbar)
            { ColouredUIElement.highestItemForScrollbar = bottom; }
        }

        public static void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            if (!active) { SpriteBatchXNA.Begin(); }
            SpriteBatchXNA.spriteBatch.Draw(texture, position, sourceRectangle, color, rotation, origin, scale, effects, layerDepth);
        }

        public static void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
        {
            if (!active) { SpriteBatchXNA.Begin(); }
            SpriteBatchXNA.spriteBatch.Draw(texture, position, sourceRectangle, color, rotation, origin, scale, effects, layerDepth);
        }

        public static void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
        {
            // Text is skipped entirely while masking is set.
            if (masking) { return; }
            if (!active) { SpriteBatchXNA.Begin(); }
            SpriteBatchXNA.spriteBatch.DrawString(spriteFont, text, position, color);
        }

        public static void DrawString(SpriteFont spriteFont, StringBuilder text, Vector2 position, Color color)
        {
            if (masking) { return; }
            if (!active) { SpriteBatchXNA.Begin(); }
            SpriteBatchXNA.spriteBatch.DrawString(spriteFont, text, position, color);
        }

        public static void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            if (masking) { return; }
            if (!active) { SpriteBatchXNA.Begin(); }
                if (text.Contains("Loading Save"))
                {
                    System.Console.Write("");
                }
            SpriteBatchXNA.spriteBatch.DrawString(spriteFont, text, position, color, rotation, origin, scale, effects, layerDepth);
        }

        public static void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
        {
            if (masking) { return; }
            if (!active) { SpriteBatchXNA.Begin(); }
            SpriteBatchXNA.spriteBatch.DrawString(spriteFont, text, position, color, rotation, origin, scale, effects, layerDepth);
        }

        public static void DrawString(SpriteFont spriteFont, StringBuilder text, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            if (masking) { return; }
            if (!active) { SpriteBatchXNA.Begin(); }
            SpriteBatchXNA.spriteBatch.DrawString(spriteFont, text, position, color, rotation, origin, scale, effects, layerDepth);
        }

        public static void DrawString(SpriteFont spriteFont, StringBuilder text, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
        {
            if (masking) { return; }
            if (!active) { SpriteBatchXNA.Begin(); }
            SpriteBatchXNA.spriteBatch.DrawString(spriteFont, text, position, color, rotation, origin, scale, effects, layerDepth);
        }

        public static void DrawWormholeLine(Vector2 begin, Vector2 end, Color color, int width)
        {
            // The rectangle starts at begin, is as long as the segment plus width, and is width
            // tall; for example, begin (0,0), end (30,40) and width 4 give a 54 by 4 rectangle.
            Rectangle lineLength = new Rectangle((int)begin.X, (int)begin.Y, (int)(end - begin).Length() + width, width);
            Vector2 v = Vector2.Normalize(begin - end);
            // The acos of v against -UnitX equals the angle between end-begin and +X, in the range
            // 0 to pi. Lines that rise on screen (begin.Y > end.Y) are mirrored to 2pi minus that
            // value, so the rotation covers the full circle. For example, (0,0) to (0,10) gives
            // pi/2, and (0,10) to (0,0) gives 3pi/2.
            float angle = (float)System.Math.Acos(Vector2.Dot(v, -Vector2.UnitX));
            if (begin.Y > end.Y) angle = MathHelper.TwoPi - angle;

            Texture2D brush = wormholeLineBrush;

            // The origin is the brush's left edge at half its height, so the rotation pivots at
            // begin and the line is centred on the segment across its width.
            SpriteBatchXNA.Draw(brush, lineLength, null, color, angle, new Vector2(0, brush.Height / 2f), SpriteEffects.None, 0);
        }

        public static void DrawLineWithGraphic(Vector2 begin, Vector2 end, Color color, int width, Texture2D Pixel)
        {
            // Uses the same geometry as DrawWormholeLine but with a texture from the caller, whose
            // height sets the vertical pivot.
            Rectangle lineLength = new Rectangle((int)begin.X, (int)begin.Y, (int)(end - begin).Length() + width, width);
            Vector2 v = Vector2.Normalize(begin - end);
            float angle = (float)System.Math.Acos(Vector2.Dot(v, -Vector2.UnitX));
            if (begin.Y > end.Y) angle = MathHelper.TwoPi - angle;


            SpriteBatchXNA.Draw(Pixel, lineLength, null, color, angle, new Vector2(0, Pixel.Height / 2f), SpriteEffects.None, 0);

        }

        public static void DrawLine(Vector2 begin, Vector2 end, Color color, float width)
        {
            // Unlike the two rectangle-based line helpers, this draws through the position
            // overload, centred on the midpoint with the brush centre as origin, so it does not
            // touch the scrollbar extents.
            Vector2 center = (end + begin)/2;

            Vector2 v = Vector2.Normalize(begin - end);
            float angle = (float)System.Math.Acos(Vector2.Dot(v, -Vector2.UnitX));
            if (begin.Y > end.Y) angle = MathHelper.TwoPi - angle;
            float distance = Vector2.Distance(begin, end);

            Texture2D brush = lineBrushes[0];

            // Keeps the last brush, in index order, whose width times three is below the line
            // length; if none qualifies, index 0 stays. With widths 16 and 40 at indices 0 and 1
            // and a 100-pixel line, 48 < 100 picks index 0 and 120 > 100 rejects index 1, though a
            // later index can still override.
            for (int i = 0; i < lineBrushes.Length; i++)
            {
                if (distance > lineBrushes[i].Width * 3f)
                {
                    brush = lineBrushes[i];
                }
            }
            

            SpriteBatchXNA.Draw(brush, center, null, color, angle, new Vector2(brush.Width / 2f, brush.Height / 2f),new Vector2(((float)(end - begin).Length() / brush.Height),((float)width / brush.Width)), SpriteEffects.None, 0);
        }

        public static void DrawDottedLine(Vector2 start, Vector2 end, Color color, float width, int segments, bool twothree)
        {
            // Splits start to end into equal steps and draws step i from fraction i/segments to
            // (i+1)/segments. With twothree false, only even i are drawn, so 5 segments draw steps
            // 0, 2 and 4 and leave gaps at 1 and 3.
            for (int i = 0; i < segments; i++)
            {
                if (((twothree && (i % 2 == 0 || i % 2 == 1)) || (!twothree && i % 2 == 0)))
                {
                    DrawLine(start + (end - start) * ((float)1 / segments * i), start + (end - start) * ((float)1 / segments * (i + 1)), color, width);
                }
            }
        } 

        public static void DrawMovingLine(Vector2 start, Vector2 end, Color color, int width, float length, float progress, Texture2D texture, int segments)
        {
            // Progress above 1 is clamped, so the moving piece never passes end.
            if (progress > 1)
            {
                progress = 1;
            }
            Vector2 direction = end - start;
            Vector2 distance = direction * length;

            // The drawn piece is length times the full span and slides from start to end as
            // progress goes from 0 to 1. For example, start (0,0), end (100,0), length 0.2 and
            // progress 0.5 give a piece from (40,0) to (60,0).
            Vector2 actualStart = (start + (direction - distance) * progress);
            Vector2 actualEnd = (actualStart + distance);

            DrawLineWithGraphic(actualStart, actualEnd, color, width, texture);
        }

        public static void DrawPolyLine(Vector2[] points, Color color, int width, bool closed)
        {
            // Joins each consecutive pair, so n points make n-1 segments, plus one from the last
            // point back to the first when closed is true.
            for (int i = 0; i < points.Length - 1; i++)
            {
                DrawLine(points[i],points[i+1], color, width);
            }
            if (closed)
            {
                DrawLine(points[points.Length - 1], points[0], color, width);
            }
        }
    }
}
