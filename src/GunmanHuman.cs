/*
 * Controls one player's gunman each frame from their gamepad, and records that player's stats and
 * score. Update is the entry point. It runs ModeA or ModeB, depending on the player's control
 * option, to set speed, yaw and pitch (theta). It then handles the triggers, shoulders and face
 * buttons for firing, holstering, healing and reloading, and recomputes the aim markers. Finally
 * it calls EndUpdate, undoes moves that mostly stalled, and finds a nearby interactive object. Ray
 * tests report through the shared CollisionManager.CData, so each result is read at once, before
 * the next ray call. SetLegsAnimation applies the LegsAnimation and playback rate chosen here.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XLibrary;

namespace XnaGame
{
    public class GunmanHuman : Gunman
    {
        /// <summary>
        /// The interactive object found in the last Update that accepted OnPlayerOver; the A button
        /// calls its Action.
        /// </summary>
        XObject actionObject;
        public XObject ActionObject { get { return actionObject; } }
        public StarSystem Stars;
        /// <summary>
        /// Pulse scale of the aim marker, stepped by CalculateAim.
        /// </summary>
        private float AimSize = 1f;
        public float AimAlpha = 1f;
        public bool ReloadWarning;
        public bool AutoReload;
        public bool Aim;
        public bool Aim2;
        /// <summary>
        /// Pulse scale of the enemy marker. It starts at 0, so the first aimed frame resets it to
        /// 50.
        /// </summary>
        private float Aim2Size;

        public Matrix AimWorld = Matrix.Identity;
        public Matrix Aim2World = Matrix.Identity;

        // Mode A
        public bool ModeAuto;

        BipedLegsAnimation LegsAnimation;
        /// <summary>
        /// Speed factor handed to the legs animation. It is negative when walking backward and
        /// carries the strafe sign.
        /// </summary>
        float LegsAnimationPlaybackRate;

        public GunmanHuman(int index, Model model, ModelAnimationData animationData)
            : base(index, model, animationData)
        {
            MaxElapsedTime = 0.2f;
        }

        /// <summary>
        /// Fire rate falls with time since the last shot, using the player's game time from
        /// Stats.Time. At 1 s it is 1 - 0.15 = 0.85, and at 3 s it is 0.55. From 4 s it switches to
        /// 0.12 per second: 5 s gives 0.6, and 8 s or more clamps to 1. The result is always kept
        /// within 0.4..1.
        /// </summary>
        void Fire(int hand, bool onehand)
        {
            TimeSpan fireTime = GameApp.Instance.GData.Player[index].Stats.Time;
            TimeSpan sinceLastFire = fireTime - lastFire;
            if (sinceLastFire < TimeSpan.FromSeconds(4))
                AccFireRate = 1f - (0.15f * (float)sinceLastFire.TotalSeconds);
            else
                AccFireRate = 0.12f * (float)sinceLastFire.TotalSeconds;
            AccFireRate = MathHelper.Clamp(AccFireRate, 0.4f, 1f);
            lastFire = fireTime;
            if (onehand)
                AnimationManager.Fire(hand, GunAmmo[hand]);
            else
                AnimationManager.Fire2(hand);
        }

        /// <summary>
        /// Builds the aim direction from yaw and pitch, casts a ray up to 5000 units and places the
        /// aim marker where the ray hits. Another human player blocks aiming. Any other Gunman also
        /// gets an enemy marker.
        /// </summary>
        void CalculateAim(XObjectPool objects3D, float elapsedSeconds)
        {
            // Calcular mira. Solo con un brazo armado
            // Recto de frente para el jugador
            float yaw = MathHelper.WrapAngle(Yaw + MathHelper.Pi) ;
            // Spherical to cartesian: theta is the pitch, and cos(theta) is the length of the
            // direction projected on the ground plane.
            float planeLength = (float)Math.Cos(theta);
            AimDirection.X = planeLength * (float)Math.Sin(yaw);
            AimDirection.Y = (float)Math.Sin(theta);
            AimDirection.Z = planeLength * (float)Math.Cos(yaw);
            // Intersection
            CollisionDetection.RayLREx(
                this,
                ref position,
                0.5f,
                ref AimDirection,
                5000f,
                objects3D, 0);
            if (CollisionManager.CData.collisionFound)
            {
                if (CollisionManager.CData.xobject is GunmanHuman)
                {
                    Aim = false;
                    return;
                }
                Aim = true;
                // Calculate direction of bullet
                // BULLET IS NOT FIRED FROM CENTER OF MODEL
                Vector3 target = position + AimDirection * CollisionManager.CData.nearestDistance;
                Vector3 up = (target - CollisionManager.CData.intersectionPoint);
                up.Normalize();
                // A vector at right angles to up, lying in the plane of up and the aim direction.
                // It is zero when these are parallel, hence the Vector3.Up fallback.
                Vector3 right = Vector3.Cross(Vector3.Cross(up, AimDirection), up);

                if (right == Vector3.Zero)
                    right = Vector3.Up;

                // The marker grows 10 units per second and wraps from above 16 back to 1, a cycle
                // of about 1.5 s.
                AimSize += elapsedSeconds * 10f;
                if (AimSize > 16f)
                    AimSize = 1f;

                // Alpha fades with size: 0.96 at size 1 and 0.36 at size 16.
                AimAlpha = 1f - AimSize * 0.04f;
                if (AimAlpha < 0f)
                    AimAlpha = 0f;
                
                AimWorld = Matrix.CreateScale(AimSize * 2f) * Matrix.CreateWorld(target + up,
                    up, right);

                if (CollisionManager.CData.xobject is Gunman)
                {
                    Gunman enemy = CollisionManager.CData.xobject as Gunman;
                    // Shrinks 20 units per second from 50 and resets below 30, about a one-second
                    // pulse.
                    Aim2Size -= elapsedSeconds * 20f;
                    if (Aim2Size < 30f)
                        Aim2Size = 50f;

                    Aim2World = Matrix.CreateScale(Aim2Size) *
                        Matrix.CreateRotationY((float)Math.PI / 8f * index);
                    Aim2World.Translation = enemy.Position - new Vector3(0, 79, 0);
                    Aim2 = true;
                }
                else
                    Aim2 = false;
            }
            else
                Aim = false;
        }

        /// <summary>
        /// Auto-aim target pick. It looks at enabled pool entries from index 4 up to MobileCount
        /// that lie within 30 degrees of the current AimDirection. A candidate is kept only if a
        /// ray toward it hits that object first. The cone then narrows to that candidate's angle,
        /// so the final Target is the visible one closest to the aim line, or null.
        /// </summary>
        void SelectTarget(XObjectPool objects3D)
        {
            float angle = MathHelper.ToRadians(30);
            Target = null;
            for (int i = 4; i < objects3D.MobileCount; i++)
            {
                if (objects3D.Item[i] != null)
                {
                    XObject gunman = objects3D.Item[i];
                    if (gunman.Enabled)
                    {
                        float gunmanAngle = XMath.VectorsAngle(AimDirection, (gunman.Position - position));

                        if (gunmanAngle > angle)
                            continue;

                        Vector3 direction = Vector3.Normalize(gunman.Position - position);
                        CollisionDetection.RayLREx(
                            this,
                            ref position,
                            0.5f,
                            ref direction,
                            5000f,
                            objects3D, 0);

                        if (CollisionManager.CData.collisionFound)
                        {
                            if (CollisionManager.CData.xobject == gunman)
                            {
                                angle = gunmanAngle;
                                Target = gunman;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves back to a saved position. The world translation is offset by the sphere tree
        /// centre, the same as elsewhere for this object, and the legs go idle.
        /// </summary>
        public void ResetPosition(Vector3 oldPosition)
        {
            position = oldPosition;
            worldMatrix.Translation = position - SphereTree.Center;
            LegsAnimation = BipedLegsAnimation.Idle;
        }

        /// <summary>
        /// Uses one first aid kit to heal 20, capped at 100, so 90 becomes 100. Nothing happens at
        /// exactly 100 health. The caller checks FAK &gt; 0 first.
        /// </summary>
        void Restore()
        {
            if (Health == 100)
                return;
            int add = 20;
            FAK--;
            Health += add;
            if (Health > 100)
                Health = 100;

            AddPlayerStats(0, null);
        }

        /// <summary>
        /// Adds to both the selected city's stats for this player and the player's overall totals.
        /// Codes: 0 restore, 1 kill, 2 time, 3 hit, 4 shot. Code 2 needs a time, because Value
        /// throws on null. Any other code changes nothing.
        /// </summary>
        public void AddPlayerStats(int stat, TimeSpan? time = null)
        {
            City city = GameApp.Instance.GData.CityList[GameApp.Instance.GData.CitySelected];
            PlayerData data = GameApp.Instance.GData.Player[index];

            switch (stat)
            {
                case 0:
                    city.Stats[index].Restore++;
                    data.Stats.Restore++;
                    break;

                case 1:
                    city.Stats[index].Kills++;
                    data.Stats.Kills++;
                    break;

                case 2:
                    city.Stats[index].Time += time.Value;
                    data.Stats.Time += time.Value;
                    break;

                case 3:
                    city.Stats[index].Hits++;
                    data.Stats.Hits++;
                    break;

                case 4:
                    city.Stats[index].Shots++;
                    data.Stats.Shots++;
                    break;
            }
        }

        /// <summary>
        /// Score is capped at 999999. The floating score text is added even if there is no
        /// PlayerData.
        /// </summary>
        public void AddScore(int score, Vector3 position)
        {
            PlayerData data = GameApp.Instance.GData.Player[index];
            if (data != null)
            {
                data.Score += score;
                if (data.Score > 999999)
                    data.Score = 999999;
            }
            GameHelper.AddWorldText2DItem(0, score, position, index);
        }

        /// <summary>
        /// Starts a legs animation only when the kind changes; otherwise only the playback rate is
        /// updated, so the walk cycle does not restart each frame.
        /// </summary>
        public void SetLegsAnimation()
        {
            if (LegsAnimation == BipedLegsAnimation.Idle)
            {
                if (AnimationManager.LegsAnimation != BipedLegsAnimation.Idle)
                    AnimationManager.Stop();
                return;
            }

            if (LegsAnimation == BipedLegsAnimation.Walk)
            {
                if (AnimationManager.LegsAnimation != BipedLegsAnimation.Walk)
                    AnimationManager.Walk(LegsAnimationPlaybackRate);
                else
                    AnimationManager.Legs.PlaybackRate = LegsAnimationPlaybackRate;
            }

            if (LegsAnimation == BipedLegsAnimation.Strafe)
            {
                if (AnimationManager.LegsAnimation != BipedLegsAnimation.Strafe)
                    AnimationManager.Strafe(LegsAnimationPlaybackRate);
                else
                    AnimationManager.Legs.PlaybackRate = LegsAnimationPlaybackRate;
            }
        }

        public void SetModeAuto(Vector3 destination)
        {
            ModeAuto = true;
            // Clearing AutoMove means the auto branch in ModeA and ModeB starts walking only after
            // AutoTurn is false, i.e. after turning toward the destination.
            AutoMove = false;

            DesiredGo = destination;

            WayPoint[0] = DesiredGo;
            TurnTowards(XMath.VectorYaw(WayPoint[0] - position));
        }

        /// <summary>
        /// Creates the star effect once, 50 units above bone 6's world position, then updates it on
        /// every call. Its centre does not follow the gunman afterwards.
        /// </summary>
        public void UpdateStarSystem(GameTime gameTime)
        {
            if (Stars == null)
            {
                Matrix matrix = AnimationManager.WorldTransforms[6] * BoneScale[6];
                matrix *= worldMatrix;
                Vector3 center = matrix.Translation;
                center.Y += 50;
                Stars = new StarSystem(center);
            }
            Stars.Update(gameTime);
        }

        /// <summary>
        /// Body-relative control. The left stick walks forward or backward toward the stick angle,
        /// or strafes; the right stick X turns and Y pitches. desiredYaw = atan2(x, y) gives 0 for
        /// straight up and pi/2 for right.
        /// </summary>
        void ModeA(float elapsedSeconds, InputManager input, XObjectPool objects3D)
        {
            Vector2 padL = input.padState[index].ThumbSticks.Left;
            Vector2 padR = input.padState[index].ThumbSticks.Right;

            float newVelocity = 0;
            float desiredYawAngle = 0;
            float moveRate = 0;

            // Update movement
            if (!ModeAuto)
            {
                // Stick deflection scaled by dexterity. Any non-zero input is raised to at least
                // 0.25, so small deflections still move at a visible speed.
                moveRate = padL.Length() * dexterity;
                Strafe = 0;
                // A stick at exact rest gives 0, so the legs go idle.
                if (moveRate > 0)
                {
                    float desiredYaw = (float)Math.Atan2(padL.X, padL.Y);
                    if (moveRate < 0.25f)
                        moveRate = 0.25f;
                    // We are on a strafing angle and we are not moving forward
                    if (IsStrafeAngle(desiredYaw) && AnimationManager.LegsAnimation != BipedLegsAnimation.Walk)
                    {
                        Strafe = 1;
                    }
                    // Anything within 90 degree of normal movement is treated as forward movement
                    if (Strafe == 0)
                    {
                        // Check if our desired yaw is more than 45 degrees off from our body 
                        // direction. In this case, we need to slow down our movement to start
                        // rotating to face the moving direction.
                        if (IsStrafeAngle(desiredYaw))
                        {
                            moveRate *= 0.8f;
                            if (moveRate < 0.25f)
                                moveRate = 0.25f;
                        }
                        // input is a backwards direction, moving relatively to
                        // our body
                        if (padL.Y < 0)
                        {
                            // Backward walk, e.g. stick (0, -1) with dexterity 1: desiredYaw = pi,
                            // moveRate = -0.8, yaw wraps to 0, so velocity is -160 with no body
                            // turn.
                            moveRate = -moveRate * 0.8f;
                            if (moveRate > -0.25f) moveRate = -0.25f;
                            // desiredYaw is in the opposite direction
                            desiredYaw = MathHelper.WrapAngle(desiredYaw - MathHelper.Pi);
                        }

                        newVelocity = 200f * moveRate;
                        desiredYawAngle = -desiredYaw;
                        LegsAnimation = BipedLegsAnimation.Walk;
                        LegsAnimationPlaybackRate = moveRate;
                    }
                    else
                    {
                        // Check if we strafe left or right
                        if (padL.X > 0)
                        {
                            Strafe = 1;
                            desiredYawAngle = MathHelper.WrapAngle(MathHelper.PiOver2 - desiredYaw);
                        }
                        else
                        {
                            Strafe = -1;
                            desiredYawAngle = MathHelper.WrapAngle(-(MathHelper.PiOver2 + desiredYaw));
                        }

                        // Strafing is a quarter of walking speed. The signed playback rate runs
                        // the strafe animation backward for the left side.
                        newVelocity = 50f * moveRate;
                        LegsAnimation = BipedLegsAnimation.Strafe;
                        LegsAnimationPlaybackRate = moveRate * Strafe;
                    }
                }
                else
                    LegsAnimation = BipedLegsAnimation.Idle;

                // update the gunner's aim direction.
                Target = null;
                bool fire = (AnimationManager.ArmAnimation[0] != BipedArmAnimation.Empty ||
                    AnimationManager.ArmAnimation[1] != BipedArmAnimation.Empty);
                if (GameApp.Instance.GData.Options.AutoAim && Brain)
                {
                    // Auto-aim only picks a target while an arm is drawn and the right stick is
                    // near rest, so manual aiming overrides it.
                    if (fire && padR.Length() < 0.1f)
                        SelectTarget(objects3D);
                }

                if (Target != null)
                {
                    AimToPosition(Target.Position, elapsedSeconds);
                }
                else
                {
                    // Squaring gives finer turning near the centre. Any non-zero value below 0.04
                    // becomes 0.02, e.g. X = 0.1 gives 0.01 and then 0.02; the sign comes back
                    // from X.
                    float yawangle = (float)Math.Pow(padR.X, 2);
                    if (yawangle > 0 && yawangle < 0.04f)
                        yawangle = 0.02f;
                    if (padR.X < 0)
                        yawangle = -yawangle;
                    Turn(yawangle, elapsedSeconds);
                }
            }
            else // Auto mode
            {
                LegsAnimation = BipedLegsAnimation.Walk;
                if (!AutoTurn && !AutoMove)
                    AutoMove = true;

                if (AutoMove)
                {
                    // Auto walking uses a fixed rate of 3 (velocity 600). When the step collides,
                    // the gunman is placed at a free spot from WorldEmptySpace unless that returns
                    // Vector3.Zero.
                    moveRate = 3f;
                    newVelocity = 200f * moveRate;
                    LegsAnimationPlaybackRate = moveRate;

                    CollisionDetection.XMObject(
                        this,
                        ref position,
                        newVelocity * moveVector * elapsedSeconds,
                        objects3D);
                    if (CollisionManager.CData.collisionFound)
                    {
                        Vector3 newPos = GameHelper.WorldEmptySpace(DesiredGo, this, objects3D);
                        if (newPos != Vector3.Zero)
                            position = newPos;
                    }
                }
            }

            // While a turn animation plays, velocity comes from its rotation and Strafe is forced
            // to 1.
            if (AnimationManager.Turning)
            {
                newVelocity = AnimationManager.TurnRot * 10f;
                Strafe = 1;
            }

            // Speed and yaw ease toward their targets at the Acceleration and YawSpeed rates
            // instead of jumping.
            if (newVelocity != speed)
                Helper.UpdateFactor(ref speed, newVelocity, Acceleration, elapsedSeconds);

            if (desiredYawAngle != YawAngle)
                Helper.UpdateFactor(ref YawAngle, desiredYawAngle, YawSpeed, elapsedSeconds);

            float pitchInput = padR.Y;
            // With no pitch input, auto-centre enabled and the gunman moving, the pitch eases back
            // to level. Otherwise the right stick Y changes it by up to 2 radians per second
            // within thetaMin..thetaMax.
            if (pitchInput == 0 && GameApp.Instance.GData.Options.AutoCenter && moveRate != 0)
                Helper.UpdateFactor(ref theta, 0, 1f, elapsedSeconds);
            else
                theta = MathHelper.Clamp(theta + pitchInput * elapsedSeconds * 2,
                    thetaMin, thetaMax);
        }

        /// <summary>
        /// Camera-relative control. The left stick gives a direction relative to the camera
        /// azimuth, the body turns toward it and always walks forward, and YawAngle eases back to
        /// 0. Deflections of 0.2 or less count as rest, and dexterity is applied only above that.
        /// </summary>
        void ModeB(float elapsedSeconds, InputManager input, XObjectPool objects3D)
        {
            Vector2 padL = input.padState[index].ThumbSticks.Left;
            Vector2 padR = input.padState[index].ThumbSticks.Right;

            float newSpeed = 0;
            float moveRate = 0;
            Strafe = 0;

            // Turn in the desired direction moving right and move forward
            if (!ModeAuto)
            {
                moveRate = padL.Length();
                if (moveRate > 0.2f)
                {
                    moveRate *= dexterity;
                    float desiredYaw = (float)Math.Atan2(-padL.X, padL.Y);

                    if (moveRate < 0.25f)
                        moveRate = 0.25f;

                    UpdateYaw(MathHelper.WrapAngle(desiredYaw + GameApp.Instance.GData.CameraAzimuth), elapsedSeconds);

                    newSpeed = 200f * moveRate;
                    LegsAnimation = BipedLegsAnimation.Walk;
                    LegsAnimationPlaybackRate = moveRate;
                }
                else
                    LegsAnimation = BipedLegsAnimation.Idle;

                // update the gunner's aim direction.
                Target = null;
                bool fire = (AnimationManager.ArmAnimation[0] != BipedArmAnimation.Empty ||
                    AnimationManager.ArmAnimation[1] != BipedArmAnimation.Empty);
                if (GameApp.Instance.GData.Options.AutoAim && Brain)
                {
                    // Unlike ModeA, both sticks must be near rest, because the left stick also
                    // turns the body here.
                    if (fire && padL.Length() < 0.1f && padR.Length() < 0.1f)
                        SelectTarget(objects3D);
                }

                if (Target != null)
                {
                    // With a target, the body turns toward it, which overrides the stick heading
                    // set above.
                    UpdateYaw(XMath.VectorYaw(Target.Position - position), elapsedSeconds);
                }
            }
            else // Auto mode
            {
                LegsAnimation = BipedLegsAnimation.Walk;
                if (!AutoTurn && !AutoMove)
                    AutoMove = true;

                if (AutoMove)
                {
                    moveRate = 3f;
                    newSpeed = 200f * moveRate;
                    LegsAnimationPlaybackRate = moveRate;

                    CollisionDetection.XMObject(
                        this,
                        ref position,
                        newSpeed * moveVector * elapsedSeconds,
                        objects3D);

                    if (CollisionManager.CData.collisionFound)
                    {
                        Vector3 newPos = GameHelper.WorldEmptySpace(DesiredGo, this, objects3D);
                        if (newPos != Vector3.Zero)
                            position = newPos;
                    }
                }
            }

            if (AnimationManager.Turning)
            {
                newSpeed = AnimationManager.TurnRot * 10f;
                Strafe = 1;
            }

            if (newSpeed != speed)
                Helper.UpdateFactor(ref speed, newSpeed, Acceleration, elapsedSeconds);

            if (YawAngle != 0)
                Helper.UpdateFactor(ref YawAngle, 0, YawSpeed, elapsedSeconds);

            float pitchInput = padR.Y;
            if (pitchInput == 0 && GameApp.Instance.GData.Options.AutoCenter && moveRate != 0)
                Helper.UpdateFactor(ref theta, 0, 1f, elapsedSeconds);
            else
                theta = MathHelper.Clamp(theta + pitchInput * elapsedSeconds * 2,
                    thetaMin, thetaMax);
        }

        public void Update(GameTime gameTime, InputManager input, XObjectPool objects3D)
        {
            // A dying gunman runs only the death update; no input, stats or aiming.
            if (AnimationManager.LegsAnimation == BipedLegsAnimation.Die)
            {
                DieUpdate(gameTime, objects3D);
                return;
            }

            // Frame time goes into the time stat first, so Fire's Stats.Time already includes this
            // frame.
            AddPlayerStats(2, gameTime.ElapsedGameTime);

            float elapsedSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (GameApp.Instance.GData.Options.ControlMethod[index] == 0)
            {
                ModeA(elapsedSeconds, input, objects3D);
            }
            else
            {
                ModeB(elapsedSeconds, input, objects3D);
            }

            // Update ARMS ANIMATION updating triggers
            bool rightShoulder = input.IsButtonDown(index, Buttons.RightShoulder);
            bool leftShoulder = input.IsButtonDown(index, Buttons.LeftShoulder);
            // Arm states are captured before any trigger handling, so holster, unholster or fire
            // calls made below only show up in these checks on the next frame.
            BipedArmAnimation rightAnimation = AnimationManager.ArmAnimation[0];
            BipedArmAnimation leftAnimation = AnimationManager.ArmAnimation[1];
            // ****************GUN RIGHT *****************************
            if (input.IsTriggerRightPressed(index) && GunRight != null)
            {
                if (loading)
                    stopLoading = true;

                if (rightAnimation == BipedArmAnimation.Empty)
                {
                    AnimationManager.Unholster(0);
                }
                if (rightAnimation == BipedArmAnimation.Aim)
                {
                    if(!rightShoulder)
                        Fire(0, true);
                }
            }
            // ****************GUN LEFT *****************************
            if (input.IsTriggerLeftPressed(index) && GunLeft != null)
            {
                if (loading)
                    stopLoading = true;

                if (leftAnimation == BipedArmAnimation.Empty)
                {
                    AnimationManager.Unholster(1);
                }
                if (leftAnimation == BipedArmAnimation.Aim)
                {
                    if(!leftShoulder)
                        Fire(1, true);
                }
            }
            // ****************GUN RIGHT *****************************
            if (input.IsTriggerRightDown(index))
            {
                if (rightShoulder && GunRight != null)
                {
                    if (!loading)
                    {
                        // DUAL AIM
                        if (rightAnimation == BipedArmAnimation.Aim &&
                            leftAnimation == BipedArmAnimation.Aim)
                        {
                            AnimationManager.Holster(1);
                        }
                        if (rightAnimation == BipedArmAnimation.Aim &&
                            leftAnimation == BipedArmAnimation.Empty ||
                            rightAnimation == BipedArmAnimation.Fire2)
                        {
                            Fire(0, false);
                        }
                    }
                }
            }
            // ****************GUN LEFT *****************************
            if (input.IsTriggerLeftDown(index))
            {
                if (leftShoulder && GunLeft != null)
                {
                    if (!loading)
                    {
                        // DUAL AIM
                        if (rightAnimation == BipedArmAnimation.Aim &&
                            leftAnimation == BipedArmAnimation.Aim)
                        {
                            AnimationManager.Holster(0);
                        }
                        if (leftAnimation == BipedArmAnimation.Aim &&
                            rightAnimation == BipedArmAnimation.Empty ||
                            leftAnimation == BipedArmAnimation.Fire2)
                        {
                            Fire(1, false);
                        }
                    }
                }
            }

            // B holsters, X uses a first aid kit if one is left, and Y reloads.
            if (input.IsButtonPressed(index, Buttons.B))
            {
                Holster();
            }

            if (input.IsButtonPressed(index, Buttons.X)
                && FAK > 0)
            {
                Restore();
            }

            // ReLoading
            if (input.IsButtonPressed(index, Buttons.Y))
                Reload();

            // The aim ray is cast only while at least one arm is out.
            if (rightAnimation != BipedArmAnimation.Empty ||
                leftAnimation != BipedArmAnimation.Empty)
                CalculateAim(objects3D, elapsedSeconds);
            else
                Aim = false;

            // Convert the control (user) theta to the arm's AimRot。
            AnimationManager.AimRot = -theta;

            if (rightAnimation == BipedArmAnimation.Fire2)
            {
                // Two-handed fire ends when both shoulder and trigger are released for that side,
                // or when an auto-reload is pending.
                if(!rightShoulder && !input.IsTriggerRightDown(index) || AutoReload)
                    AnimationManager.EndFire2(0);
            }
            if (leftAnimation == BipedArmAnimation.Fire2)
            {
                if(!leftShoulder && !input.IsTriggerLeftDown(index) || AutoReload)
                    AnimationManager.EndFire2(1);
            }

            // Auto-reload waits until neither arm is fanning, then reloads once.
            if (AutoReload &&
                rightAnimation != BipedArmAnimation.Fanning &&
                leftAnimation != BipedArmAnimation.Fanning)
            {
                AutoReload = false;
                Reload();
            }

            // Warning. When Reload
            ReloadWarning = false;
            // The warning shows when spare ammo exists, no reload is running, and a held gun has
            // one round or none.
            if (Ammo45 > 0 && !loading)
            {
                if (GunRight != null && GunAmmo[0] <= 1)
                {
                    ReloadWarning = true;
                }
                if (GunLeft != null && GunAmmo[1] <= 1)
                {
                    ReloadWarning = true;
                }
            }

            // Saved so a move that mostly stalls can be undone after EndUpdate.
            Vector3 ghostPosition = position; // position before finishing update

            EndUpdate(gameTime, objects3D);

            // Check sticking
            if (speed > 0 && newVelocity.Y == 0)
            {
                float moved = newVelocity.Length() * 100f / speed;
                // Is stick 50 %
                if (moved < 50f)
                {
                    ResetPosition(ghostPosition);
                }
            }

            actionObject = null;
            // Box around the gunman, tested against every static interactive object from pool
            // index 4 up to Count. Objects out of range get ResetPlayerOver. The last one in range
            // that accepts OnPlayerOver becomes the action object.
            BoundingBox boundingBox = new BoundingBox(
                position - SphereTree.HalfExtent, position + SphereTree.HalfExtent);
            for (int i = 4; i < objects3D.Count; i++)
            {
                // Can be used?
                if (objects3D.Item[i].Interactive && !objects3D.Item[i].Mobile)
                {
                    if (boundingBox.Intersects(objects3D.Item[i].BoxTree.BoundingVolume))
                    {
                        // Some like switch
                        if (objects3D.Item[i].OnPlayerOver(this))
                        {
                            actionObject = objects3D.Item[i];
                        }
                    }
                    else
                    {
                        objects3D.Item[i].ResetPlayerOver();
                    }
                }
            }

            if (input.IsButtonPressed(index, Buttons.A))
            {
                if (actionObject != null)
                {
                    actionObject.Action(index);
                }
            }
        }
    }
}
