/*
 * Keeps a pool of asteroid models, one for each subdirectory of the asteroid content folder, and
 * draws them with one shared shader. Initialise must run first: it loads the effect, builds the
 * pool and sorts each name into category lists by prefix. Each model loads its mesh and 256
 * textures when constructed. Drawing by name looks the model up, builds a world matrix from scale,
 * position and two rotations, and passes it to the core Draw, which sets the shader parameters and
 * three lights. When the options ask for textures above 256, a draw of an unloaded model starts a
 * thread that loads the larger maps, and the 256 maps are used until it marks the model loaded.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.IO;
using System.Threading;

namespace Predestination
{
    public class AsteroidModel
    {
        [NonSerialized]
        public Model model;

        [NonSerialized]
        Texture2D colorMap, normalMap, colorMapLowRes, normalMapLowRes;

        /// <summary>
        /// Set true by LoadTextureThreaded once the larger maps are assigned, or at once when both
        /// option sizes are 256 or less; cleared by UnloadTexture.
        /// </summary>
        public bool loaded = false;

        public string modelFilePath;
        public string modelFileName;

        /// <summary>
        /// Static, so Draw starts no new load thread while one it started is still running;
        /// LoadTextureThreaded clears it after assigning both maps.
        /// </summary>
        public static bool loading = false;
        public static Thread loadingThread;

        [NonSerialized]
        public static Effect asteroidEffect;

        [NonSerialized]
        public static Dictionary<string, AsteroidModel> pool;

        /// <summary>
        /// Filled by Initialise from directory names; a name that matches no prefix is still in the
        /// pool but in none of these lists.
        /// </summary>
        public static List<string> moltenCores, moltenSmall, rockCores, rockSmall, iceCores, iceSmall;


        public static void Initialise()
        {
            moltenCores = new List<string>();
            moltenSmall = new List<string>();
            rockCores = new List<string>();
            rockSmall = new List<string>();
            iceCores = new List<string>();
            iceSmall = new List<string>();

            pool = new Dictionary<string, AsteroidModel>();

            // One effect instance serves every asteroid, so each Draw call overwrites all the
            // parameters it uses before drawing.
            asteroidEffect = Shared.Content.Load<Effect>("Shaders\\Ships");

            // The field is also the lock object for loading and unloading; Draw assigns a new
            // thread to it before starting a load.
            loadingThread = new Thread(LoadTextureThreaded);

            // Each subdirectory name becomes a pool key, and the constructor loads from it at
            // once, so every folder here must hold a model and 256 textures.
            string[] dirs = System.IO.Directory.GetDirectories("Content/Models/Asteroids/");

            foreach (string dir in dirs)
            {
                string modelName = new DirectoryInfo(dir).Name;
                AsteroidModel newAsteroid = new AsteroidModel(modelName);
                pool.Add(modelName, newAsteroid);
                // The checks are independent; for example "RockCore2" is added to rockCores only,
                // since it starts with no other prefix.
                if (modelName.StartsWith("MoltenCore"))
                {
                    moltenCores.Add(modelName);
                }
                if (modelName.StartsWith("MoltenSmall"))
                {
                    moltenSmall.Add(modelName);
                }
                if (modelName.StartsWith("RockCore"))
                {
                    rockCores.Add(modelName);
                }
                if (modelName.StartsWith("RockSmall"))
                {
                    rockSmall.Add(modelName);
                }
                if (modelName.StartsWith("IceCore"))
                {
                    iceCores.Add(modelName);
                }
                if (modelName.StartsWith("IceSmall"))
                {
                    iceSmall.Add(modelName);
                }
            }
        }

        /// <summary>
        /// Runs on the thread Draw starts, with obj the AsteroidModel passed to Start.
        /// </summary>
        public static void LoadTextureThreaded(object obj)
        {
            lock (loadingThread)
            {
                AsteroidModel shipModel = (AsteroidModel)obj;

                // With both sizes at 256 or less, no larger maps exist to load, so the model is
                // just marked loaded.
                if (GameOptions.graphicsShipPartTextureSize <= 256 && GameOptions.graphicsShipPartTextureSizeNormal <= 256)
                {
                    shipModel.loaded = true;
                    return;
                }

                if (shipModel.loaded == true) return;

                // The texture size from the options picks the subfolder; for a colour size of 1024
                // the colour map comes from the 1024 folder under this model's folder.
                string dir = "Models\\Asteroids\\" + shipModel.modelFileName + "\\";

                shipModel.normalMap = Shared.Content.Load<Texture2D>(dir + @"\" + GameOptions.graphicsShipPartTextureSizeNormal + @"\DefaultMaterial_Normal_DirectX");
                shipModel.colorMap = Shared.Content.Load<Texture2D>(dir + @"\" + GameOptions.graphicsShipPartTextureSize + @"\DefaultMaterial_Base_Color");

                // loaded is set only after both maps are assigned, so Draw does not switch to the
                // larger maps before both exist.
                shipModel.loaded = true;
                loading = false;
            }

        }

        /// <summary>
        /// Takes the same lock as the loader, so it waits for a running load to finish. Clearing
        /// loaded lets the next Draw load the maps again; the model and 256 maps are kept.
        /// </summary>
        public void UnloadTexture()
        {
            lock (loadingThread)
            {
                loaded = false;
                if (colorMap != null) Shared.Content.Unload(colorMap);
                if (normalMap != null) Shared.Content.Unload(normalMap);
                colorMap = null;
                normalMap = null;
            }
        }

        /// <summary>
        /// The mesh and 256 maps are loaded eagerly, so a model can always draw with the
        /// low-resolution maps.
        /// </summary>
        public AsteroidModel(string modelDir)
        {
            loaded = false;
            modelFileName = modelDir;
            modelFilePath = "Models\\Asteroids\\" + modelFileName + "\\";
            normalMapLowRes = Shared.Content.Load<Texture2D>(modelFilePath + @"256\DefaultMaterial_Normal_DirectX");
            colorMapLowRes = Shared.Content.Load<Texture2D>(modelFilePath + @"256\DefaultMaterial_Base_Color");

            model = Shared.Content.Load<Model>(modelFilePath + @"\model");
        }

        public static void UnloadTextures()
        {
            foreach(KeyValuePair<string, AsteroidModel> pair in pool  )
            {
                pair.Value.UnloadTexture();
            }
        }

        /// <summary>
        /// The name must be a pool key; a Dictionary indexer throws KeyNotFoundException for an
        /// unknown key.
        /// </summary>
        public static void Draw(string asteroidName, Camera camera, float alpha, float scale, Vector3 position, Vector3 rotation, float rotateAxisFactor, Vector3 lightVector)
        {
            pool[asteroidName].Draw(camera, alpha, scale, position, rotation, rotateAxisFactor, lightVector);
        }
        
        public void Draw(Camera camera, float alpha, float scale, Vector3 position, Vector3 rotation, float rotateAxisFactor, Vector3 lightVector)
        {
            Matrix Projection = camera.projection;
            Matrix View = camera.viewMatrix;
            Vector3 CameraPosition = camera.cameraPosition;

            Matrix scalingMatrix = Matrix.CreateScale(scale);
            //handlerotation
            Matrix worldMatrix = Matrix.CreateWorld(position, Vector3.Forward, Vector3.Up);
            Matrix rotationMatrix = Matrix.CreateFromYawPitchRoll(rotation.X, rotation.Y, rotation.Z);
            Matrix rotationAxisMatrix = Matrix.CreateFromYawPitchRoll(rotation.X * rotateAxisFactor, rotation.Y * rotateAxisFactor, rotation.Z * rotateAxisFactor);

            // Row-vector order applies the left matrix first: scale, then a spin about the model's
            // own centre by the angles times rotateAxisFactor, then the move to position, then
            // rotationMatrix, which turns the moved model about the world origin. With a factor of
            // 0 the asteroid only circles the origin and does not spin.
            Matrix finalMatrix = scalingMatrix * rotationAxisMatrix * worldMatrix * rotationMatrix;

            Vector3 lightDirection = new Vector3(lightVector.X, lightVector.Y, lightVector.Z);
            // Only the direction is used, so the length of lightVector has no effect.
            lightDirection.Normalize();
            lightDirection *= 1f;

            Draw(View, Projection, finalMatrix, CameraPosition, alpha, lightDirection);
        }
        
        /// <summary>
        /// Same matrix and light steps as the camera overload, for callers that supply view,
        /// projection and eye position directly.
        /// </summary>
        public void Draw(Matrix view, Matrix projection, Vector3 cameraPosition, float alpha, float scale, Vector3 position, Vector3 rotation, float rotateAxisFactor, Vector3 lightVector)
        {
            Matrix scalingMatrix = Matrix.CreateScale(scale);
            //handlerotation
            Matrix worldMatrix = Matrix.CreateWorld(position, Vector3.Forward, Vector3.Up);
            Matrix rotationMatrix = Matrix.CreateFromYawPitchRoll(rotation.X, rotation.Y, rotation.Z);
            Matrix rotationAxisMatrix = Matrix.CreateFromYawPitchRoll(rotation.X * rotateAxisFactor, rotation.Y * rotateAxisFactor, rotation.Z * rotateAxisFactor);

            Matrix finalMatrix = scalingMatrix * rotationAxisMatrix * worldMatrix * rotationMatrix;

            Vector3 lightDirection = new Vector3(lightVector.X, lightVector.Y, lightVector.Z);
            lightDirection.Normalize();
            lightDirection *= 1f;

            Draw(view, projection, finalMatrix, cameraPosition, alpha, lightDirection);
        }

        public void Draw(Matrix view, Matrix projection, Matrix wMatrix, Vector3 cameraPosition, float alpha, Vector3 lightDirection)
        {
            // A load starts only if this model is not loaded, no load is running, and at least one
            // option size is above 256. IsBackground false makes it a foreground thread, so the
            // process does not exit until the load ends.
            if (loaded == false && loading == false && (GameOptions.graphicsShipPartTextureSize > 256 || GameOptions.graphicsShipPartTextureSizeNormal > 256))
            {
                loading = true;

                loadingThread = new Thread(LoadTextureThreaded);
                loadingThread.IsBackground = false;
                loadingThread.Start(this);
            }

            // Bone transforms are recomputed on every draw so each mesh is placed by its bone.
            Matrix[] absoluteBoneTransforms = new Matrix[model.Bones.Count];

            Effect theEffect = asteroidEffect;

            model.CopyAbsoluteBoneTransformsTo(absoluteBoneTransforms);

            theEffect.Parameters["Projection"].SetValue(projection);
            theEffect.Parameters["View"].SetValue(view);

            theEffect.Parameters["modificationMatrix"].SetValue(Matrix.Identity);
            theEffect.Parameters["slowpulse"].SetValue(Shared.slowPulse);

            // alpha feeds the ambient intensity, the ambient colour's alpha and the shader's
            // alpha.
            theEffect.Parameters["AmbientIntensity"].SetValue(alpha);
            theEffect.Parameters["AmbientColor"].SetValue(new Vector4(0.2f, 0.2f, 0.2f, alpha));
            
            theEffect.Parameters["alpha"].SetValue(alpha);

            theEffect.Parameters["EyePosition"].SetValue(cameraPosition);
            // Falls back to the 256 maps until the larger maps have loaded.
            if (loaded == true)
            {
                theEffect.Parameters["ColorMap"].SetValue(colorMap);
                theEffect.Parameters["NormalMap"].SetValue(normalMap);
            }
            else
            {
                theEffect.Parameters["ColorMap"].SetValue(colorMapLowRes);
                theEffect.Parameters["NormalMap"].SetValue(normalMapLowRes);
            }

            // Both fill lights are rotations of the main light, so they move with it: the first
            // turns -90 degrees about Y then -14 about Z, the second 180 about Y then 44 about Z.
            Matrix light1Rotation = Matrix.CreateRotationY(MathHelper.ToRadians(-90)) * Matrix.CreateRotationZ(MathHelper.ToRadians(-14));
            Matrix light2Rotation = Matrix.CreateRotationY(MathHelper.ToRadians(180)) * Matrix.CreateRotationZ(MathHelper.ToRadians(44));

            Vector3[] lightDirections = new Vector3[3];
            Vector4[] diffuseColors = new Vector4[3];
            float[] diffuseIntensities = new float[3];
            Vector4[] specularColors = new Vector4[3];
            float[] specularIntensities = new float[3];
            
            lightDirections[0] = lightDirection;
            lightDirections[1] = Vector3.Transform(lightDirection, light1Rotation);
            lightDirections[2] = Vector3.Transform(lightDirection, light2Rotation);
                
            // The main light is white at full diffuse intensity; the two fills are a bluish and a
            // warm tint at 0.34. Only the third light has a specular colour, blue, at intensity 2
            // rather than 32.
            diffuseColors[0] = new Vector4(1f, 1f, 1f, 1f);
            diffuseColors[1] = new Vector4(0.6f, 0.6f, 0.8f, 1f);
            diffuseColors[2] = new Vector4(0.67f, 0.6f, 0.5f, 1f);
            specularColors[0] = Color.Transparent.ToVector4();
            specularColors[1] = Color.Transparent.ToVector4();
            specularColors[2] = Color.Blue.ToVector4();

            diffuseIntensities[0] = 1f;
            diffuseIntensities[1] = 0.34f;
            diffuseIntensities[2] = 0.34f;
        
            specularIntensities[0] = 32f;
            specularIntensities[1] = 32f;
            specularIntensities[2] = 2f;
            

            theEffect.Parameters["DiffuseColor"].SetValue(diffuseColors);
            theEffect.Parameters["DiffuseIntensity"].SetValue(diffuseIntensities);
            theEffect.Parameters["SpecularColor"].SetValue(specularColors);
            theEffect.Parameters["SpecularIntensity"].SetValue(specularIntensities);

            theEffect.Parameters["LightDirection"].SetValue(lightDirections);

            theEffect.CurrentTechnique = theEffect.Techniques["Technique1"];

            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    // World is set on the shared effect inside the loop. The draw loop below sets
                    // it again for each mesh, so each mesh draws with its own bone transform.
                    theEffect.Parameters["World"].SetValue(
                        absoluteBoneTransforms[mesh.ParentBone.Index] * wMatrix);
                    // Each mesh part is given the shared effect, so mesh.Draw renders with the
                    // parameters set above.
                    meshPart.Effect = theEffect;
                }
            }

            //Draw the model. A model can have multiple meshes, so loop.
            foreach (ModelMesh mesh in model.Meshes)
            {
                // World is the bone transform followed by wMatrix, so each mesh sits in its bone's
                // place before the asteroid's own scale, rotation and position apply.
                theEffect.Parameters["World"].SetValue(
                    absoluteBoneTransforms[mesh.ParentBone.Index] * wMatrix);
                foreach (Effect effect in mesh.Effects)
                {
                    mesh.Draw();
                }
            }
        }
    }
}
