/*
 * An orbiting camera that trails a target point. Its desired eye position lies on a sphere around
 * the target, set by Radius, Azimuth and Zenith. Each Update reads the pad through HandleInput and
 * recomputes the cached offset only when the radius or an angle changed. It then eases Position
 * toward the target plus the offset and rebuilds the view through the base class. A multiplayer
 * flag swaps in a tighter follow, a wider and steeper minimum view, and a horizontal shift of the
 * look-at point.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace XnaGame {
    public class FollowCamera : CameraBase {
        /// <summary>
        /// Cached results of UpdatePositionOffset. They go stale whenever Radius, Azimuth or Zenith
        /// change without that call.
        /// </summary>
        Vector3 positionOffset, targetOffset;
        Vector3 desiredPosition;
        public float Azimuth;
        public float Zenith;
        public float Radius = 1000f;
        public float RadiusMin = 1000f;
        public float RadiusMax = 2000f;
        public float ZenithMin  = MathHelper.ToRadians( 35.0f );
        public float ZenithMax  = MathHelper.ToRadians( 80.0f );
        public int ControllingPlayer; //which player index to use to control the camera
        private bool Multiplayer;

        /// <summary>
        /// Used as the per-second lerp rate in Update, so a larger value closes the gap to the
        /// desired position faster.
        /// </summary>
        private float Damping = 4f; //higher damping makes the camera lag more
        public float DesiredAzimuth;
        public float SpeedAzimuth;

        public FollowCamera(float aspectRatio) : base(1f,20000f, aspectRatio) {
        }

        protected void UpdatePositionOffset() {
            // Converts spherical values to a Cartesian offset. With Radius 1000, Zenith 45 degrees
            // and Azimuth 0 the offset is about (0, 707, 707).
            float radiusCosZenith = Radius * (float)Math.Cos(Zenith);
            positionOffset.X = radiusCosZenith * (float)Math.Sin(Azimuth);
            positionOffset.Y = Radius * (float)Math.Sin(Zenith);
            positionOffset.Z = radiusCosZenith * (float)Math.Cos(Azimuth);
            if (Multiplayer) {
                // In multiplayer the look-at point is pushed horizontally along the azimuth by 340
                // times the cotangent of Zenith; at 50 degrees that is about 285.
                radiusCosZenith = 340f * (float)Math.Tan(MathHelper.PiOver2 - Zenith);
                targetOffset = new Vector3(radiusCosZenith * (float)Math.Sin(Azimuth), 0f,
                                           radiusCosZenith * (float)Math.Cos(Azimuth));
            }
        }

        public void Reset(int player, Vector3 target, float radius, float azimuth, float zenith) {
            ControllingPlayer = player;
            // The first pass, with Radius zero, puts Position on the target. The second pass
            // stores the full offset, so later updates ease the camera outward from there.
            Radius     = 0f;
            Azimuth    = azimuth;
            Zenith     = zenith;
            UpdatePositionOffset();
            LookAt     = target;
            desiredPosition = LookAt + positionOffset;
            Position        = desiredPosition;

            Radius     = radius;
            UpdatePositionOffset();
            // The eye sits on the target, so the view looks from where it is heading.
            View            = Matrix.CreateLookAt(LookAt + positionOffset, LookAt, Up);
        }

        public void SetPosition(float radius, float azimuth, float zenith) {
            Radius     = radius;
            Azimuth    = azimuth;
            Zenith     = zenith;
            UpdatePositionOffset();
        }

        bool UpdateAzimuthA(InputManager input, float elapsedSeconds) {
            var changedUP = false;

            if (input.padState[ControllingPlayer].DPad.Right == ButtonState.Pressed) 
            {
                // The pad turns the camera at one radian per second, wrapped back into the range
                // -π to π.
                Azimuth += elapsedSeconds;
                if (Azimuth > MathHelper.Pi) {
                    Azimuth -= MathHelper.TwoPi;
                }
                changedUP = true;
            } 
            else if (input.padState[ControllingPlayer].DPad.Left == ButtonState.Pressed)
            {
                Azimuth -= elapsedSeconds;
                if (Azimuth < -MathHelper.Pi) {
                    Azimuth += MathHelper.TwoPi;
                }
                changedUP = true;
            }
            else if (SpeedAzimuth > 0f)
            {
                float maxDistanceThisFrame = SpeedAzimuth * elapsedSeconds;
                // WrapAngle picks the shorter way round: going from 3.0 toward -3.0, the raw gap
                // of -6.0 becomes about 0.28. Each step is capped at SpeedAzimuth radians per
                // second.
                float deltaAngle = MathHelper.Clamp(MathHelper.WrapAngle(DesiredAzimuth - Azimuth), -maxDistanceThisFrame, maxDistanceThisFrame);
                Azimuth = MathHelper.WrapAngle(Azimuth + deltaAngle);
                changedUP = true;
            }
            return changedUP;
        }

        bool UpdateAzimuthB(InputManager input, float elapsedSeconds) {
            var changedUP = false;
            var right = input.padState[ControllingPlayer].ThumbSticks.Right;
            // The stick has a dead zone of 0.1. Pushing right lowers Azimuth at up to one radian
            // per second.
            if (right.X > 0.1f || right.X < -0.1f) {
                Azimuth = MathHelper.WrapAngle(Azimuth - elapsedSeconds * right.X);
                changedUP = true;
            }
            else if (SpeedAzimuth > 0f) {
                float maxDistanceThisFrame = SpeedAzimuth * elapsedSeconds;
                float deltaAngle = MathHelper.Clamp(MathHelper.WrapAngle(DesiredAzimuth - Azimuth), -maxDistanceThisFrame, maxDistanceThisFrame);
                Azimuth = MathHelper.WrapAngle(Azimuth + deltaAngle);
                changedUP = true;                
            }
            return changedUP;
        }

        public void HandleInput(InputManager input, float elapsedSeconds) {
            bool changed = false;
        if (GameApp.Instance.GData.Options.ControlMethod[ControllingPlayer] == 0) {
                changed = UpdateAzimuthA(input, elapsedSeconds);
            } else {
                changed = UpdateAzimuthB(input, elapsedSeconds);
            }
            var right = input.padState[ControllingPlayer].ThumbSticks.Right;
            // Only a firm push past 0.7 tilts the camera. The clamp also pulls Zenith into range
            // if a mode change left it below ZenithMin.
            if (right.Y > .7f || right.Y < -.7f) {
                if (GameApp.Instance.GData.Options.InvertYAxis) {
                    right.Y = -right.Y;
                }
                Zenith = MathHelper.Clamp(Zenith - right.Y * elapsedSeconds, ZenithMin, ZenithMax);
                changed = true;
            }
            if (!Multiplayer) {
                if (input.padState[ControllingPlayer].DPad.Up == ButtonState.Pressed) {
                    Radius = MathHelper.Clamp(Radius - 1000f * elapsedSeconds, RadiusMin, RadiusMax);
                    changed = true;
                }
                if (input.padState[ControllingPlayer].DPad.Down == ButtonState.Pressed) {
                    Radius = MathHelper.Clamp(Radius + 1000f * elapsedSeconds, RadiusMin, RadiusMax);
                    changed = true;
                }
            } else {
                // slowly get to the right place
                if (Radius < RadiusMin) {
                    Radius += 1000f * elapsedSeconds;
                    if (Radius > RadiusMin) {
                        Radius = RadiusMin;
                    }
                    changed = true;
                }
                if (Zenith < ZenithMin) {
                    Zenith += 1f * elapsedSeconds;
                    if (Zenith > ZenithMin) {
                        Zenith = ZenithMin;
                    }
                    changed = true;
                }
            }
            if (changed)
                UpdatePositionOffset();
        }

        public void Update(Vector3 target, GameTime gameTime, InputManager input, bool multiplayer) {
            var elapsedSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // The settings change only when the mode flips, so changes to RadiusMin or ZenithMin
            // made elsewhere stay in effect until the next switch.
            if (multiplayer != Multiplayer) {
                Multiplayer = multiplayer;
                if (!multiplayer) {
                    Damping = 4f;
                    RadiusMin = 1000f;
                    ZenithMin  = MathHelper.ToRadians(35.0f);
                }
                else {
                    Damping = 18f;
                    RadiusMin = 2000f;
                    ZenithMin  = MathHelper.ToRadians(50.0f);
                }
            }
            HandleInput(input, elapsedSeconds);
            GameApp.Instance.GData.CameraAzimuth = Azimuth;

            LookAt = target;
            if (multiplayer) {
                LookAt = LookAt + targetOffset;
            }
            desiredPosition = LookAt + positionOffset;
            // The fraction of the remaining gap covered this frame. At 1/60 second, a Damping of 4
            // gives about 0.067 and 18 gives 0.3. A long frame is capped at 1 so the camera never
            // overshoots.
            var lerp = MathHelper.Clamp(elapsedSeconds * Damping, 0f, 1f);
            Position = Vector3.Lerp(Position, desiredPosition, lerp);
            // Must come after the Position and LookAt updates, since the view is rebuilt from
            // them.
            UpdateFrustum();
        }
    }
}
