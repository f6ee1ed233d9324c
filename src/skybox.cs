using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Predestination
{
	public static class Skybox
	{
		public static TextureCube skyCube;

		private static Model skySphere;
		private static Effect skySphereEffect;
		private static Matrix Rotation;

		public static void Initialise()
		{
			// Until something changes Rotation, the backdrop is drawn unrotated except for the
			// background tilt.
			Rotation = Matrix.Identity;
			// Initialise must run before Draw, which uses skySphereEffect and skySphere without
			// checking them.
			Shared.cameraPlanet.Viewport = Shared.cameraPlanet.CubeViewport;
			// 15,000,000 is a long way to go for the eye to see, we draw the skybox upon reachof the eye's view
			Shared.cameraPlanet.Viewport.MinDepth = 1.0f;
			Shared.cameraPlanet.Viewport.MaxDepth = 15000000f;	
		
			skySphere = Shared.Content.Load<Model>("skybox");
			skySphereEffect = Shared.Content.Load<Effect>("Shaders\\skybox");
			// Every mesh part is given the skybox shader so that mesh.Draw uses it instead of the
			// model's own effect.
			foreach (ModelMesh mesh in skySphere.Meshes)
			{
				foreach (ModelMeshPart meshPart in mesh.MeshParts)
				{
					meshPart.Effect = skySphereEffect;
				}
			}
		}

		public static void Draw(Camera camera, GameTime gameTime)
		{
			GraphicsStates.SetState(GraphicsStates.State.Skybox);

			// The sphere is scaled up and centred on the camera each frame, so moving the camera
			// never brings the backdrop closer.
			skySphereEffect.Parameters["World"].SetValue(Matrix.CreateScale(5000.0f) * Matrix.CreateTranslation(camera.cameraPosition));
			skySphereEffect.Parameters["Projection"].SetValue(camera.projection);
			skySphereEffect.Parameters["EyePosition"].SetValue(camera.cameraPosition);
			skySphereEffect.Parameters["View"].SetValue(camera.viewMatrix);

			skySphereEffect.Parameters["Rotate"].SetValue(
				Shared.backgroundTilt * 
				Matrix.CreateRotationY(0) * 
				Rotation
			);

			try
			{
				// skyCube is not loaded here; it has to be assigned from outside before the sky
				// shows a texture.
				skySphereEffect.Parameters["surfaceTexture"].SetValue(skyCube);
				foreach (ModelMesh mesh in skySphere.Meshes)
				{
					mesh.Draw();
				}
			}
			catch (Exception e)
			{
				//Do nothing. no idea why it gets exceptions every once and a while.
			}
		}
	}
}
