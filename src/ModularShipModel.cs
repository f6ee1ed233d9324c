/*
 * Draws one modular ship part, either fully lit with its race's effect or with a flat-colour
 * replacement shader used for part picking in the shipyard. Both paths build a world matrix from
 * the part's own scale, rotation, position and mirror setting, then apply the ship's global
 * rotation and position. Low-resolution textures come from the constructor. Higher-resolution ones
 * are loaded on a separate thread that DrawShipModel starts the first time a part is drawn while
 * the texture options are above 256. The static loading flag and loadingThread are shared by all
 * instances, so at most one such load is started at a time, and loadingThread is also the lock
 * object between the loader and UnloadTexture.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Predestination;
using System.Threading;

namespace Predestination
{
    //this class is used by ships and by shipyard for drawing the ships
    public class ModularShipModel
    {
        /// <summary>
        /// Model whose meshes are drawn; its Tag, when set, is expected to hold a Matrix that is
        /// read as the part's placement in model space.
        /// </summary>
        [NonSerialized]
        public Model shipPartModel;
        /// <summary>
        /// High-resolution maps, written by the loader thread under the lock and cleared by
        /// UnloadTexture; they are used only while loaded is true.
        /// </summary>
        [NonSerialized]
        Texture2D colorMap;
        [NonSerialized]
        Texture2D normalMap;
        /// <summary>
        /// Low-resolution maps passed to the constructor, bound to the shader whenever loaded is
        /// false.
        /// </summary>
        [NonSerialized]
        Texture2D colorMapLowRes;
        [NonSerialized]
        Texture2D normalMapLowRes;

        /// <summary>
        /// Written by the loader thread and read by the game thread in DrawShipModel; true means
        /// colorMap and normalMap are bound instead of the low-resolution pair.
        /// </summary>
        public bool loaded;
        public string raceName, modelFileName;

        /// <summary>
        /// Filled by Initialise; DrawShipModel declares a local of the same name and draws with the
        /// effect stored for the part's race.
        /// </summary>
        [NonSerialized]
        public static Effect shipEffect;
        [NonSerialized]
        public static Effect testShipEffect;

        /// <summary>
        /// Set on the game thread just before a load thread starts and cleared by the loader, so a
        /// second draw does not start another load while one runs.
        /// </summary>
        public static bool loading;
        /// <summary>
        /// Replaced by each new load, and locked on by both the loader and UnloadTexture, so it
        /// must be non-null before either runs.
        /// </summary>
        public static Thread loadingThread;

        /// <summary>
        /// Must run before any UnloadTexture call, because it gives loadingThread its first value
        /// and lock throws on a null object; the thread created here is never started.
        /// </summary>
        public static void Initialise()
        {
            shipEffect = Shared.Content.Load<Effect>("Shaders\\Ships");
            testShipEffect = Shared.Content.Load<Effect>("Shaders\\TestShips");
            loadingThread = new Thread(new ParameterizedThreadStart(LoadTextureThreaded));
        }


        public static void LoadTextureThreaded(object obj)
        {
            // The textures are made outside the lock: on OpenGL a texture made on this thread
            // waits for the game thread, which may itself be waiting for the lock in
            // UnloadTexture. The lock on loadingThread keeps UnloadTexture out while they are
            // stored. The thread field is swapped for every load, so the lock object changes too.
            {
                // The model to fill arrives as the thread start argument from DrawShipModel.
                ModularShipModel model = (ModularShipModel)obj;

                //the low resolution textures are already enough, so there's no point in loading them again
                if (GameOptions.graphicsShipPartTextureSize <= 256 && GameOptions.graphicsShipPartTextureSizeNormal <= 256)
                {
                    // With both option sizes at 256 or below, no file is read and the model is
                    // only marked as loaded.
                    model.loaded = true;
                    return;
                }

                // Another load for this same instance may already have stored the textures.
                if (model.loaded) return;

                // The texture folder is chosen by the option size, so a size of 1024 reads from a
                // folder named "1024" below the part's model folder.
                string modPath = "Races\\" + model.raceName + "\\Ship Part Models\\" + model.modelFileName + "\\";
                Texture2D normalMap = Shared.Content.Load<Texture2D>(modPath + "\\" + GameOptions.graphicsShipPartTextureSizeNormal + "\\DefaultMaterial_Normal_DirectX" );
                Texture2D colorMap = Shared.Content.Load<Texture2D>(modPath + "\\" + GameOptions.graphicsShipPartTextureSize + "\\DefaultMaterial_Base_Color");
                // The draw thread reads colorMap, normalMap and loaded while this block writes
                // them, and UnloadTexture also waits on this lock.
                lock (loadingThread)
                {
                    model.normalMap = normalMap;
                    model.colorMap = colorMap;
                    model.loaded = true;
                    loading = false;
                }
            }
        }

        /// <summary>
        /// Runs under the same lock as the loader, so it never clears a pair that is only half
        /// stored.
        /// </summary>
        public void UnloadTexture()
        {
            lock(loadingThread)
            {
                // Set to false first, so the next draw falls back to the low-resolution maps and
                // can start a new load.
                loaded = false;
                if (colorMap != null) Shared.Content.Unload(colorMap);
                if (normalMap != null) Shared.Content.Unload(normalMap);
                colorMap = null;
                normalMap = null;
            }
        }

        /// <summary>
        /// The ref parameters are only read: their references are copied into fields and nothing is
        /// written back to the caller.
        /// </summary>
        public ModularShipModel(ref Model partModel, ref Texture2D color, ref Texture2D normal, string raceName, string modelFileName)
        {
            loaded = false;
            shipPartModel = partModel;
            colorMapLowRes = color;
            normalMapLowRes = normal;
            this.raceName = raceName;
            this.modelFileName = modelFileName;
        }

        //required to animate ships in the shipyard.
        public void Draw(Camera camera, Vector3 basePosition, Vector3 globalPos, Quaternion basePointRotation, Quaternion globalRotation, Vector3 baseScale, Ship.ShipState state, float alpha, Color highlight,ModularShipPart.MirrorAxis mirrorAxis, Random rand , int partID)
        {
            // Turns both quaternions into matrices and hands off to the matrix overload below.
            Matrix rotationMatrix = Matrix.CreateFromQuaternion(basePointRotation);
            Matrix globalRotationMatrix = Matrix.CreateFromQuaternion(globalRotation);
            Draw(camera, basePosition, globalPos, baseScale, rotationMatrix, globalRotationMatrix, state, alpha, highlight, mirrorAxis, rand , partID);
        }

        /// <summary>
        /// The state chooses the jitter: Alive draws steady, Disabled wobbles slightly, and Wreck
        /// wobbles strongly and flickers. rand is drawn from on every call, so the jitter changes
        /// every frame.
        /// </summary>
        public void Draw(Camera camera, Vector3 pos, Vector3 globalPos, Vector3 scale, Matrix rotationMatrix, Matrix globalRotationMatrix, Ship.ShipState state, float alpha, Color highlight, ModularShipPart.MirrorAxis mirrorAxis, Random rand, int partID)
        {
            // Copied so that the Wreck flicker can zero it for one draw without changing the
            // caller's value.
            float a = alpha;

            Vector3 shake = Vector3.Zero;
            if (state == Ship.ShipState.Disabled)
            {
                // Each component is uniform in -0.5..0.5; after normalising, the three yaw, pitch
                // and roll angles together make a vector of length 1 radian.
                Vector3 wobble = new Vector3((float)rand.NextDouble() - 0.5f, (float)rand.NextDouble() - 0.5f, (float)rand.NextDouble() - 0.5f);
                wobble.Normalize();
                // Dividing by 4 limits the disabled wobble to a rotation vector of length 0.25
                // radians.
                wobble = wobble / 4f;
                // Multiplied on the right, so the wobble turns the part after its own rotation and
                // before it is moved into place.
                rotationMatrix = rotationMatrix * Matrix.CreateFromYawPitchRoll(wobble.X, wobble.Y, wobble.Z);

                // Each shake component lies in -0.005..0.005 of a unit, moving the part slightly
                // off its position.
                shake = (new Vector3((float)rand.NextDouble() - 0.5f, (float)rand.NextDouble() - 0.5f, (float)rand.NextDouble() - 0.5f)) * 0.01f;
            }

            if (state == Ship.ShipState.Wreck)
            {
                Vector3 wobble = new Vector3((float)rand.NextDouble() - 0.5f, (float)rand.NextDouble() - 0.5f, (float)rand.NextDouble() - 0.5f);
                wobble.Normalize();
                // No division here, so a wreck's wobble vector has the full length of 1 radian.
                rotationMatrix = rotationMatrix * Matrix.CreateFromYawPitchRoll(wobble.X, wobble.Y, wobble.Z);

                // The factor of 0.03 makes each shake component lie in -0.015..0.015, three times
                // the disabled range.
                shake = (new Vector3((float)rand.NextDouble() - 0.5f, (float)rand.NextDouble() - 0.5f, (float)rand.NextDouble() - 0.5f)) * 0.03f;

                // The part disappears on about half the frames, which makes wrecks flicker.
                if (rand.NextDouble() > 0.5) a = 0;
            }
            
            if (mirrorAxis != ModularShipPart.MirrorAxis.None)
            {
                scale *= 1.002f;//fix for mirror gaps
                shake -= new Vector3(0.001f);//fix for mirror gaps (z-fighting)
                
            }

            
            // XNA matrices apply left to right, so scale comes first, then any mirror, then
            // rotation and translation in the part's frame.
            Matrix worldMatrix = Matrix.CreateScale(scale);
            
            // LocalXAxis negates Y before the rotation, mirroring the part in its own frame.
            if (mirrorAxis == ModularShipPart.MirrorAxis.LocalXAxis)
            {
                worldMatrix = worldMatrix * Matrix.CreateScale(1, -1, 1);
                worldMatrix = worldMatrix * rotationMatrix;
                worldMatrix = worldMatrix * Matrix.CreateTranslation(pos + shake);
            }
            else if (mirrorAxis == ModularShipPart.MirrorAxis.GlobalXAxis)
            {
                // GlobalXAxis negates Z after the part is placed, mirroring it across the ship's
                // XY plane before the global transform.
                worldMatrix = worldMatrix * rotationMatrix;
                worldMatrix = worldMatrix * Matrix.CreateTranslation(pos + shake);
                worldMatrix = worldMatrix * Matrix.CreateScale(1, 1, -1);
            }
            else if (mirrorAxis == ModularShipPart.MirrorAxis.FlipXAxis)
            {
                // FlipXAxis applies both mirrors, the local Y flip and the ship-space Z flip.
                worldMatrix = worldMatrix * Matrix.CreateScale(1, -1, 1);
                worldMatrix = worldMatrix * rotationMatrix;
                worldMatrix = worldMatrix * Matrix.CreateTranslation(pos + shake);
                worldMatrix = worldMatrix * Matrix.CreateScale(1, 1, -1);
            }
            else
            {
                // No mirror: scale, rotate, then translate.
                worldMatrix = worldMatrix * rotationMatrix;
                worldMatrix = worldMatrix * Matrix.CreateTranslation(pos + shake);
            }
            
            // Global rotation and position come last, carrying the whole ship-space part into the
            // world.
            worldMatrix = worldMatrix * globalRotationMatrix * Matrix.CreateTranslation(globalPos);

            // Passes the possibly zeroed alpha a rather than the caller's alpha.
            DrawShipModel(camera, a, worldMatrix,  state, highlight, rand, mirrorAxis, partID);
            
        }

        /// <summary>
        /// Same world-matrix build as Draw, but with no state wobble, shake or flicker, so the
        /// picking colours stay steady under the cursor.
        /// </summary>
        public void DrawWithShader(Camera camera, Effect effect, Vector3 pos, Vector3 globalPos, Vector3 scale, Quaternion rotation, Quaternion rotationGlobal, int index, ModularShipPart.MirrorAxis mirrorAxis, int hullID)
        {
            Matrix rotationMatrix = Matrix.CreateFromQuaternion(rotation);
            Matrix rotationGlobalMatrix = Matrix.CreateFromQuaternion(rotationGlobal);
            Vector3 shake = Vector3.Zero;

            if (mirrorAxis != ModularShipPart.MirrorAxis.None)
            {
                scale *= 1.002f;//fix for mirror gaps
                shake -= new Vector3(0.001f);//fix for mirror gaps
            }


            // Steps and order match Draw, so a picked part lines up with the part that is drawn.
            Matrix worldMatrix = Matrix.CreateScale(scale);

            if (mirrorAxis == ModularShipPart.MirrorAxis.LocalXAxis)
            {
                worldMatrix = worldMatrix * Matrix.CreateScale(1, -1, 1);
                worldMatrix = worldMatrix * rotationMatrix;
                worldMatrix = worldMatrix * Matrix.CreateTranslation(pos + shake);
            }
            else if (mirrorAxis == ModularShipPart.MirrorAxis.GlobalXAxis)
            {
                worldMatrix = worldMatrix * rotationMatrix;
                worldMatrix = worldMatrix * Matrix.CreateTranslation(pos + shake);
                worldMatrix = worldMatrix * Matrix.CreateScale(1, 1, -1);
            }
            else if (mirrorAxis == ModularShipPart.MirrorAxis.FlipXAxis)
            {
                worldMatrix = worldMatrix * Matrix.CreateScale(1, -1, 1);
                worldMatrix = worldMatrix * rotationMatrix;
                worldMatrix = worldMatrix * Matrix.CreateTranslation(pos + shake);
                worldMatrix = worldMatrix * Matrix.CreateScale(1, 1, -1);
            }
            else
            {
                worldMatrix = worldMatrix * rotationMatrix;
                worldMatrix = worldMatrix * Matrix.CreateTranslation(pos + shake);
            }

            worldMatrix = worldMatrix * rotationGlobalMatrix * Matrix.CreateTranslation(globalPos);

            DrawWithShader(camera, effect, worldMatrix, index, mirrorAxis, hullID);
        }

        

        //draw ships outside of galaxy
        public void DrawShipModel(Camera camera, float alpha, Matrix wMatrix, Ship.ShipState state, Color highlight, Random rand, ModularShipPart.MirrorAxis mirrorAxis, int partID = 0)
        {
            // Every branch picks the same model; any other state leaves it null and draws nothing.
            Model model = null;
            if (state == Ship.ShipState.Alive)
            {
                model = shipPartModel;

            }

            if (state == Ship.ShipState.Disabled)
            {
                model = shipPartModel;

            }

            if (state == Ship.ShipState.Wreck)
            {
                model = shipPartModel;

            }
            if (model == null) return;

            // Starts the high-resolution load only when an option size is above 256 and no load is
            // running; until the loader sets loaded, this and later draws use the low-resolution
            // maps.
            if (!loaded && !loading)
            {
                if (GameOptions.graphicsShipPartTextureSize > 256 || GameOptions.graphicsShipPartTextureSizeNormal > 256)
                {
                    if (!loading)
                    {
                        loading = true;
                        loadingThread = new Thread(new ParameterizedThreadStart(LoadTextureThreaded));
                        // A foreground thread keeps the process alive until the texture load ends.
                        loadingThread.IsBackground = false;
                        loadingThread.Start(this);
                    }
                }
            }
            
            // Each mesh is drawn with its parent bone's absolute transform placed ahead of the
            // part's world matrix.
            Matrix[] transforms = new Matrix[model.Bones.Count];
            // Uses the effect stored for this race, not the static field; its parameters persist
            // between calls, so whatever is not set below keeps the value from an earlier draw
            // with that effect.
            Effect shipEffect = Race.raceImages[raceName].shipEffect;

            model.CopyAbsoluteBoneTransformsTo(transforms);

            // All noise, glow, scroll and pulse settings come from the race's model settings.
            float noiseMult = Race.raceModels[raceName].noiseMult;
            float noiseMultAfter = Race.raceModels[raceName].noiseMultAfter;
            float noisePow = Race.raceModels[raceName].noisePow;
            float noiseSpeed = Race.raceModels[raceName].noiseSpeed;

            float glowMult = Race.raceModels[raceName].glowMult;
            float glowPow = Race.raceModels[raceName].glowPow;
            float glowMultAfter = Race.raceModels[raceName].glowMultAfter;
            float glowOffsetPerPart = Race.raceModels[raceName].glowOffsetPerPart;

            Vector3 colour1 = Race.raceModels[raceName].glowPositive;
            Vector3 colour2 = Race.raceModels[raceName].glowNegative;

            Vector4 scrollColour = Race.raceModels[raceName].scrollColour.ToVector4();
            Vector2 scrollVector = Race.raceModels[raceName].scrollVector;

            float pulseSpeed = Race.raceModels[raceName].pulseSpeed;
            float pulseStrength = Race.raceModels[raceName].pulseStrength;

            // Game time in 30 ms steps, shifted per part by partID times glowOffsetPerPart so the
            // pulse peaks at different moments on different parts.
            double divVal = Shared.time.TotalGameTime.TotalMilliseconds / 30f;
            divVal += partID * glowOffsetPerPart;

            // Triangle wave from 1 down to 0 and back: with pulseSpeed 10, divVal 0 gives 1, 10
            // gives 0, 20 gives 1 again, and 25 gives 25 % 20 = 5, |5 - 10| / 10 = 0.5; it is then
            // scaled by pulseStrength.
            float slowpulse = (float)Math.Abs( (( (divVal) % (pulseSpeed * 2f))) - pulseSpeed) / pulseSpeed;
            slowpulse *= pulseStrength;
            shipEffect.Parameters["glowPositiveColour"].SetValue(colour1);
            shipEffect.Parameters["glowNegativeColour"].SetValue(colour2);
            shipEffect.Parameters["glowMult"].SetValue(glowMult);
            shipEffect.Parameters["glowPow"].SetValue(glowPow);
            shipEffect.Parameters["glowMultAfter"].SetValue(glowMultAfter);

            // The noise frame advances with animation time at the race's noise speed.
            shipEffect.Parameters["frame"].SetValue(Shared.animTime * noiseSpeed);
            shipEffect.Parameters["NoiseMap"].SetValue(Race.raceImages[raceName].noiseTexture);
            // Scroll values are sent only when the scroll colour has alpha above zero; otherwise
            // the effect keeps its earlier scroll values.
            if (scrollColour.W > 0)
            {
                shipEffect.Parameters["scrollColour"].SetValue(scrollColour);
                shipEffect.Parameters["scrollVector"].SetValue(scrollVector);
                shipEffect.Parameters["ScrollMap"].SetValue(Race.raceImages[raceName].scrollTexture);
            }

            shipEffect.Parameters["noiseMult"].SetValue(noiseMult);
            shipEffect.Parameters["noisePow"].SetValue(noisePow);
            shipEffect.Parameters["noiseMultAfter"].SetValue(noiseMultAfter);


            // The Tag matrix, when present, is decomposed, and only its rotation reaches the
            // shader below as modificationMatrix.
            Matrix baseMat = Matrix.Identity;
            if (shipPartModel.Tag != null) baseMat = ((Matrix)shipPartModel.Tag);
            Quaternion modRot;
            Vector3 modPos;
            Vector3 modScale;
            // Splits the Tag matrix into scale, rotation and translation; the scale is not passed
            // on in this path.
            baseMat.Decompose(out modScale, out modRot, out modPos);

            if (baseMat == Matrix.Identity)
            {
                modScale = Vector3.One;
            }
            else
            {
                if (modScale != Vector3.One)
                    Console.Write("");
            }
            baseMat = Matrix.CreateTranslation(modPos) *
                      Matrix.CreateFromQuaternion(modRot);


            shipEffect.Parameters["Projection"].SetValue(camera.projection);
            shipEffect.Parameters["View"].SetValue(camera.viewMatrix);

            // Only the rotation part of the Tag matrix is sent here.
            shipEffect.Parameters["modificationMatrix"].SetValue(Matrix.CreateFromQuaternion(modRot));
            shipEffect.Parameters["slowpulse"].SetValue(slowpulse); 

            shipEffect.Parameters["AmbientIntensity"].SetValue(alpha);
            // The highlight colour keeps its RGB, while its alpha is multiplied by the draw alpha.
            shipEffect.Parameters["AmbientColor"].SetValue(highlight.ToVector4() * new Vector4(1f, 1f, 1f, alpha));

            shipEffect.Parameters["alpha"].SetValue(alpha);

            shipEffect.Parameters["EyePosition"].SetValue(camera.cameraPosition);

            // Chooses the texture pair under the same loaded flag the loader thread sets.
            if (loaded)
            {
                shipEffect.Parameters["ColorMap"].SetValue(colorMap);
                shipEffect.Parameters["NormalMap"].SetValue(normalMap);
            }
            else
            {
                shipEffect.Parameters["ColorMap"].SetValue(colorMapLowRes);
                shipEffect.Parameters["NormalMap"].SetValue(normalMapLowRes);
            }

            // The main light shines from the lens-flare light position toward the origin, as a
            // unit direction.
            Vector3 lightDir = -Shared.lensFlarelightpos;
            lightDir.Normalize();
            lightDir = lightDir * 1f;

            // The two fill lights come from turning the main direction: -90° about Y then -14°
            // about Z, and 180° about Y then 44° about Z.
            Matrix modMat = Matrix.CreateRotationY(MathHelper.ToRadians(-90));
            modMat *= Matrix.CreateRotationZ(MathHelper.ToRadians(-14));

            Matrix modMat2 = Matrix.CreateRotationY(MathHelper.ToRadians(180));
            modMat2 *= Matrix.CreateRotationZ(MathHelper.ToRadians(44));
            
            // Parallel arrays with one entry per light: index 0 is the main light, and 1 and 2 are
            // the dimmer fills.
            Vector3[] lightPos = new Vector3[3];
            Vector4[] DiffuseColour = new Vector4[3];
            float[] DiffuseIntensity = new float[3];
            Vector4[] SpecularColour = new Vector4[3];
            float[] SpecularIntensity = new float[3];

            lightPos[0] = lightDir;
            lightPos[1] = Vector3.Transform(lightDir, modMat);
            lightPos[2] = Vector3.Transform(lightDir, modMat2);

            DiffuseColour[0] = new Vector4(1, 1, 1, 1);
            DiffuseColour[1] = new Vector4(0.6f, 0.6f, 0.8f, 1);
            DiffuseColour[2] = new Vector4(0.67f, 0.6f, 0.5f, 1);

            // Fill light 1 and the main light have transparent specular colour, and light 2 gives
            // a blue highlight at a lower specular intensity of 2.
            SpecularColour[0] = Color.Transparent.ToVector4();
            SpecularColour[1] = Color.Transparent.ToVector4();
            SpecularColour[2] = Color.Blue.ToVector4();

            DiffuseIntensity[0] = 1f;
            DiffuseIntensity[1] = 0.34f;
            DiffuseIntensity[2] = 0.34f;

            SpecularIntensity[0] = 32f;
            SpecularIntensity[1] = 32f;
            SpecularIntensity[2] = 2f;

            shipEffect.Parameters["DiffuseColor"].SetValue(DiffuseColour);
            shipEffect.Parameters["DiffuseIntensity"].SetValue(DiffuseIntensity);
            shipEffect.Parameters["SpecularColor"].SetValue(SpecularColour);
            shipEffect.Parameters["SpecularIntensity"].SetValue(SpecularIntensity);
            shipEffect.Parameters["LightDirection"].SetValue(lightPos);

            // The technique is picked by name, so the effect file must define one called
            // Technique1.
            shipEffect.CurrentTechnique = shipEffect.Techniques["Technique1"];
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {

                    // World is set once per mesh part here, and set again for each mesh just
                    // before it is drawn, since the parameter is shared by all meshes.
                    shipEffect.Parameters["World"].SetValue( transforms[mesh.ParentBone.Index] * wMatrix);
                    // Every mesh part is pointed at the race effect before anything is drawn, and
                    // keeps it after this call.
                    part.Effect = shipEffect;
                }
            }
            // World is set per mesh just before that mesh draws, since all meshes share one
            // effect.
            foreach (ModelMesh mesh in model.Meshes)
            {
                shipEffect.Parameters["World"].SetValue(transforms[mesh.ParentBone.Index] * wMatrix);
                // The mesh is drawn once for each entry in its Effects collection.
                foreach (Effect effect in mesh.Effects)
                {
                    mesh.Draw();
                }
            }
        }

        //draw a ship using the shipyard shader - assume black lighting
        //this is used when placing parts in shipyard
        public void DrawWithShader(Camera camera, Effect replacementShader, Matrix worldMatrix, int index, ModularShipPart.MirrorAxis mirrorAxis , int hullID)
        {
            // Draws into a picking target: each pixel's colour tells which part, hull and mirror
            // mode is under it.
            Matrix[] transforms = new Matrix[shipPartModel.Bones.Count];
            shipPartModel.CopyAbsoluteBoneTransformsTo(transforms);

            // Uses the replacement shader's first technique, whatever its name.
            replacementShader.CurrentTechnique = replacementShader.Techniques[0];

            replacementShader.Parameters["View"].SetValue(camera.viewMatrix);
            replacementShader.Parameters["Projection"].SetValue(camera.projection);

            //part index, mirror axis and hull id are encoded into the colour
            Vector3 colour = new Vector3(index / 255f, 0, hullID / 255f);
            // Mirror mode goes into green as 0, 0.25, 0.5 or 0.75. For example, index 3, hull 10
            // and GlobalXAxis give (3/255, 0.5, 10/255), about (0.012, 0.5, 0.039); index and hull
            // stay within 0..1 only for values 0..255.
            if (mirrorAxis == ModularShipPart.MirrorAxis.LocalXAxis) colour.Y = 0.25f;
            if (mirrorAxis == ModularShipPart.MirrorAxis.GlobalXAxis) colour.Y = 0.5f;
            if (mirrorAxis == ModularShipPart.MirrorAxis.FlipXAxis) colour.Y = 0.75f;
            replacementShader.Parameters["Colour"].SetValue(colour);

            //this translation is used to move the ship model back to centered from where ever it is in model space
            Matrix baseMat = Matrix.Identity;
            // The Tag matrix, when present, holds the part's placement in model space.
            if (shipPartModel.Tag != null) baseMat = ((Matrix)shipPartModel.Tag);


            // LocalXAxis leaves the matrix unchanged, while FlipXAxis adds a Y flip after it.
            if (mirrorAxis == ModularShipPart.MirrorAxis.LocalXAxis) 
            {  }
            else if (mirrorAxis == ModularShipPart.MirrorAxis.FlipXAxis )
            {  baseMat = baseMat * Matrix.CreateScale(1, -1, 1); }

            Quaternion modRot;
            Vector3 modPos;
            Vector3 modScale;
            // The scale taken from the matrix goes to the shader as scaler; an identity matrix
            // forces it to exactly One.
            baseMat.Decompose(out modScale, out modRot, out modPos);

            if (baseMat == Matrix.Identity)
            {
                modScale = Vector3.One;
            }
            else
            {
                if (modScale != Vector3.One)
                    Console.Write("");
            }

            // For the shipyard's normal effect the matrix is rebuilt from translation and rotation
            // only, so the Y flip and any scale drop out. Any other shader gets the full Tag
            // matrix, with the flip when there is one.
            if (replacementShader == ShipYardScreen.instance.normalEffect)
            {
                baseMat = Matrix.CreateTranslation(modPos) *
                          Matrix.CreateFromQuaternion(modRot);
            }
            
            
            
            // Sends either the rebuilt matrix or the full Tag matrix, depending on the shader test
            // above.
            replacementShader.Parameters["modificationMatrix"].SetValue(baseMat);

            // The scale still reaches the shader here, whichever matrix was sent above.
            replacementShader.Parameters["scaler"].SetValue(modScale);

            //swap in the replacement shader, remembering the original effect
            Effect backup = null;
            // backup ends up holding the effect of the last mesh part visited, and that one effect
            // is put back on every part afterwards.
            foreach (var mesh in shipPartModel.Meshes)
            {
                foreach (var meshPart in mesh.MeshParts)
                {
                    // Saves the part's effect before it is swapped for the replacement shader.
                    backup = meshPart.Effect;
                    meshPart.Effect = replacementShader;
                    meshPart.Effect.Parameters["World"].SetValue(transforms[mesh.ParentBone.Index] * worldMatrix);
                }
            }


            // World is set per mesh just before it draws, because all parts share the replacement
            // shader.
            foreach (var mesh in shipPartModel.Meshes)
            {
                replacementShader.Parameters["World"].SetValue(transforms[mesh.ParentBone.Index] * worldMatrix);
                foreach (var effect in mesh.Effects)
                {
                    mesh.Draw();
                }
            }

            //restore backup effect
            foreach (var mesh in shipPartModel.Meshes)
            {
                foreach (var meshPart in mesh.MeshParts)
                {
                    // Restores the saved effect so that later lit draws see the model as they left
                    // it.
                    meshPart.Effect = backup;
                }
            }           
        }

        /// <summary>
        /// Returns the shared Model object itself, not a copy.
        /// </summary>
        public Model GetModel()
        {
            return shipPartModel;
        }

        /// <summary>
        /// Returns this same instance, so callers share its loaded flag, its textures and its
        /// model.
        /// </summary>
        public ModularShipModel CloneDefault()
        {
            return this;
        }
    }
}
