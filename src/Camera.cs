/*
 * Builds the per-frame view, projection and culling frustum for a free-rotating camera, and adds
 * random jitter while tracked explosions are active. Shake registers explosions, and Update drops
 * them once they leave the global explosion list. Each Update then derives the shake strength,
 * grows the jitter offsets, composes rotation, shake and position into the camera matrix, and
 * inverts it into the view. Yaw and Pitch only change stored angles, which take effect at the next
 * Update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Predestination {
    public class Camera {
        public Vector3 cameraPosition;
        public Matrix viewMatrix;
        public Matrix cameraMatrix;
        public Matrix projection;
        public Viewport Viewport;
        public Viewport CubeViewport;
        public float leftrightRot;
        public float updownRot;
        public float zRot;
        public float field = 60.0f;
        public BoundingFrustum frustum;
        
        /// <summary>
        /// Accumulated jitter: each Update adds to it while shaking and zeroes it when shaking
        /// stops or is disabled, so the offset wanders rather than restarting each frame.
        /// </summary>
        private Vector3 screenShakePos;
        private Vector3 screenShakeRot;
        public float screenShakeStrengthPos;
        public float screenShakeStrengthRot;
        public float screenShakeDampening = 0.1f;
        public float screenShakeRotationAngle = 0.1f;
        public float screenShakeRotationDisplacement = 1f;
        private List<Explosion> screenShakeExplosions;

        public Camera() {
            screenShakeExplosions = new List<Explosion>();
            cameraPosition = new Vector3(0f, 0f, 0f);
            screenShakeRot = new Vector3(0, 0, 0);
            screenShakePos = new Vector3(0, 0, 0);
        }

        /// <summary>
        /// Registration is skipped when shake is disabled, so an explosion added then never shakes
        /// the camera, even if the option is turned on later.
        /// </summary>
        public void Shake(Explosion explosion) {
            if (!GameOptions.fleetCombatScreenShakeEnabled) {
                return;
            }
            screenShakeExplosions.Add(explosion);
        }

        public void Update(bool sway = false, bool allowClipping = false) {
            // FLEET COMBAT SCREEN SHAKE START

            for (int i = 0; i < screenShakeExplosions.Count; i++) {
                // Iterates by index and decrements i after RemoveAt so the element shifted into
                // slot i is still checked; an entry is dropped when its position factor equals -97
                // or it is missing from Explosion.explosions.
                if (screenShakeExplosions[i].screenShakeFactorPos == -97 ||
                    !Explosion.explosions.Contains(screenShakeExplosions[i])) {
                    screenShakeExplosions.RemoveAt(i--);
                }
            }

            if (GameOptions.fleetCombatScreenShakeEnabled) {
                this.screenShakeStrengthPos = 0f;
                this.screenShakeStrengthRot = 0f;
                
                for (int i = 0; i < screenShakeExplosions.Count; i++) {
                    // Takes the strongest explosion rather than a sum: factors 0.3 and 0.5 give
                    // 0.5.
                    screenShakeStrengthPos = Math.Max(screenShakeStrengthPos, screenShakeExplosions[i].screenShakeFactorPos);
                    screenShakeStrengthRot = Math.Max(screenShakeStrengthRot, screenShakeExplosions[i].screenShakeFactorRot);
                }
                
                screenShakeStrengthPos *= GameOptions.fleetCombatScreenShakeAmount;
                screenShakeStrengthRot *= GameOptions.fleetCombatScreenShakeAmount;
                
                if (screenShakeStrengthPos > 0) {
                    float x = (float)(Shared.random.NextDouble() - 0.5) * 2;
                    float y = (float)(Shared.random.NextDouble() - 0.5) * 2;
                    float z = (float)(Shared.random.NextDouble() - 0.5) * 2;
                    float xPos = (float)(Shared.random.NextDouble() - 0.5) * 2;
                    float yPos = (float)(Shared.random.NextDouble() - 0.5) * 2;
                    float zPos = (float)(Shared.random.NextDouble() - 0.5) * 2;

                    // Each random component lies in [-1, 1), and strength scales the step here and
                    // again when the matrix is built: strength 0.4 and displacement 0.5 give a
                    // step of at most 0.2 per axis, applied as at most 0.08.
                    screenShakePos += new Vector3(xPos, yPos, zPos) * screenShakeStrengthPos * this.screenShakeRotationDisplacement;
                    screenShakeRot += new Vector3(x, y, z) * screenShakeStrengthRot * this.screenShakeRotationAngle;
                }
                else {
                    // Zero strength clears the accumulated jitter, so the camera returns to its
                    // unshaken pose at once.
                    screenShakePos = Vector3.Zero;
                    screenShakeRot = Vector3.Zero;
                }
            }
            else {
                screenShakePos = Vector3.Zero;
                screenShakeRot = Vector3.Zero;
            }

            // FLEET COMBAT SCREEN SHAKE END
            
            float cameraX = 0.0f;
            float cameraY = 0.0f;
            float cameraZ = 0.0f;
            
            // FLEET COMBAT SCREEN SHAKE START
            screenShakeRotationAngle = 0.1f;
            // Both are reassigned on every Update, so outside changes last only until here; the
            // first Update's position step above uses the initializer value 1.
            screenShakeRotationDisplacement = 0.5f;
            
            Vector3 totalRot = new Vector3(cameraX, cameraY, cameraZ);
            Matrix totalRotMat = Matrix.Identity;
            // Shake rotation is in degrees, converted with ToRadians and applied about X, then Y,
            // then Z.
            if (screenShakeRot != Vector3.Zero) {
                totalRot.X += screenShakeRot.X * screenShakeStrengthRot;
                totalRot.Y += screenShakeRot.Y * screenShakeStrengthRot;
                totalRot.Z += screenShakeRot.Z * screenShakeStrengthRot;
                totalRotMat = Matrix.CreateRotationX(MathHelper.ToRadians(totalRot.X))*
                                       Matrix.CreateRotationY(MathHelper.ToRadians(totalRot.Y))*
                                       Matrix.CreateRotationZ(MathHelper.ToRadians(totalRot.Z));
            }
            else if (sway) {
                totalRotMat = Matrix.CreateRotationX(cameraX)*
                                       Matrix.CreateRotationY(cameraY)*
                                       Matrix.CreateRotationZ(cameraZ);
            } 

            // Base orientation is pitch about X, then yaw about Y, then roll about Z; with XNA's
            // row vectors the left factor applies first.
            Matrix totalCameraRotation = Matrix.CreateRotationX(updownRot)*
                                       Matrix.CreateRotationY(leftrightRot)*
                                       Matrix.CreateRotationZ(zRot);
            cameraMatrix = totalCameraRotation*totalRotMat;
            // Translation comes last, so the position jitter moves along world axes rather than
            // the camera's rotated axes.
            cameraMatrix *= Matrix.CreateTranslation(cameraPosition + screenShakePos * screenShakeStrengthPos);
            
            viewMatrix = Matrix.Invert(cameraMatrix);

            // Field is in degrees; the viewport's MinDepth and MaxDepth serve as near and far
            // planes, so they need 0 < MinDepth < MaxDepth, and Height must be non-zero for a
            // finite aspect.
            projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(field),
                Viewport.Width / (float)Viewport.Height, Viewport.MinDepth, Viewport.MaxDepth);

            frustum = new BoundingFrustum(viewMatrix * projection);
        }

        public void Yaw(float _yawAmount) {
            leftrightRot += _yawAmount;
        }

        public void Pitch(float _pitchAmount) {
            updownRot += _pitchAmount;
        }

        /// <summary>
        /// Copies pose, matrices, viewports, offsets and position strength; the explosion list
        /// starts empty and the other shake settings keep their defaults, so the copy stops shaking
        /// at its next Update. BoundingFrustum is a class, so both cameras share one frustum until
        /// an Update replaces it.
        /// </summary>
        internal Camera Clone() {
            Camera newCam = new Camera();
            newCam.cameraPosition = this.cameraPosition;
            newCam.viewMatrix = this.viewMatrix;
            newCam.cameraMatrix = this.cameraMatrix;
            newCam.projection = this.projection;
            newCam.Viewport = this.Viewport;
            newCam.CubeViewport = this.CubeViewport;
            newCam.leftrightRot = this.leftrightRot;
            newCam.updownRot = this.updownRot;
            newCam.zRot = this.zRot;
            newCam.field = this.field;
            newCam.frustum = this.frustum;
            newCam.screenShakeStrengthPos = this.screenShakeStrengthPos;
            newCam.screenShakePos = this.screenShakePos;
            newCam.screenShakeRot = this.screenShakeRot;
            return newCam;
        }
    }
}
