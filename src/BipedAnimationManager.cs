/*
 * Drives a skinned biped's pose each frame. It layers one leg animation with two arm animations,
 * then bends bones procedurally for body tilt, turning steps, head glances and arm aim. Finally it
 * turns the local bone poses into skinning matrices. The public action methods (Walk, Turn, Aim,
 * Fire, Load, Die and so on) only choose which clip each layer plays and record the state in
 * LegsAnimation and ArmAnimation. Update reads those states, together with UpRot, TurnRot, AimRot
 * and HandBlockedRot, to decide which corrections to apply.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace XnaGame
{
    public class BipedAnimationManager
    {
        #region Fields
        /// <summary>
        /// Source of the clips, parent indices, inverse bind poses and bone names; every clip
        /// number passed to Play indexes into it.
        /// </summary>
        private XLibrary.ModelAnimationData AnimationData;
        private int numberOfBones;
        /// <summary>
        /// Static, so every instance shares it. It sets the turn clip's playback rate and how fast
        /// each leg steps back: turnSpeed * 2 per second, that is 4 per second on the 0 to 1
        /// TurnLeg scale.
        /// </summary>
        private static float turnSpeed = 2f;
        /// <summary>
        /// Largest TurnRot, in radians, that the hips absorb as a twist before a stepping turn
        /// starts; Turn clamps TurnRot to plus or minus this value.
        /// </summary>
        private static float maxturn = 1f;
        /// <summary>
        /// Indices into TurnLeg and Hip set by Turn: first is the leg that steps back first, and
        /// second is the one that follows.
        /// </summary>
        private int first, second;
        #endregion

        #region Properties
        public XLibrary.BlendedAnimation Legs { get; private set; }
        public XLibrary.BlendedAnimation[] Arm { get; private set; }
        public BipedLegsAnimation LegsAnimation { get; set; }
        public BipedArmAnimation[] ArmAnimation { get; set; }
        public float UpRot { get; set; }
        public float TurnRot { get; set; }
        public float AimRot { get; set; }
        /// <summary>
        /// Per-arm angle, indexed like Arm; when it is non-zero it replaces AimRot for that arm in
        /// Update.
        /// </summary>
        public float[] HandBlockedRot { get; set; }
        /// <summary>
        /// Local pose of each bone for the current frame; the animation layers write it and the
        /// procedural steps in Update multiply corrections into it.
        /// </summary>
        public Matrix[] BoneTransforms { get; private set; }
        public Matrix[] WorldTransforms { get; private set; }
        /// <summary>
        /// Inverse bind pose times world transform for each bone, filled by SetSkinTransforms.
        /// </summary>
        public Matrix[] SkinTransforms { get; private set; }
        public bool Turning { get; set; }
        public bool Heading { get; set; }
        #endregion

        #region Head properties
        /// <summary>
        /// Angle in radians the head is steered toward; HeadRot is the angle actually applied to
        /// bone 5.
        /// </summary>
        public float desiredHeadAngle = 0f;
        /// <summary>
        /// Milliseconds left before RandomHead picks a new glance; it is only counted down while
        /// Heading is true.
        /// </summary>
        private int HeadTime;
        public float HeadRot;
        #endregion Head

        /// <summary>
        /// Sideways leg angle, applied only by DieAnimation; Die resets it to zero.
        /// </summary>
        public float LegsRot;

        #region Hip / turn left, right
        /// <summary>
        /// Progress of each leg's recovery step during a turn, set to 1 by Turn and counted down to
        /// 0 by Update.
        /// </summary>
        private float[] TurnLeg = new float[2];
        /// <summary>
        /// Hip bone per leg; these are the same bones 35 and 40 that the untriggered twist in
        /// Update and the mirrored rotations in DieAnimation use.
        /// </summary>
        private int[] Hip = new int[2];
        #endregion

        /// <summary>
        /// All pose arrays are sized to the skeleton's bone count. The leg layer starts looping
        /// clip 0 at rate 1 with no blend, and both arm states start as Empty.
        /// </summary>
        public BipedAnimationManager(XLibrary.ModelAnimationData animationData)
        {
            AnimationData = animationData;

            numberOfBones = animationData.SkeletonHierarchy.Count;
            BoneTransforms = new Matrix[numberOfBones];
            WorldTransforms = new Matrix[numberOfBones];
            SkinTransforms = new Matrix[numberOfBones];

            // Legs
            Legs = new XLibrary.BlendedAnimation(numberOfBones, BipedBoneWeights.AllBones);
            Legs.Loop = true;
            Legs.Play(animationData, 0, 1f, TimeSpan.Zero);
            LegsAnimation = BipedLegsAnimation.Idle;

            // Arms
            Arm = new XLibrary.BlendedAnimation[2];
            Arm[0] = new XLibrary.BlendedAnimation(numberOfBones, BipedBoneWeights.RightArmBones);
            Arm[1] = new XLibrary.BlendedAnimation(numberOfBones, BipedBoneWeights.LeftArmBones);
            // Each arm layer's current pose is seeded from the leg layer's target pose, so the
            // arms begin matching the legs.
            Legs.targetAnimation.BoneTransforms.CopyTo(Arm[0].currentAnimation.BoneTransforms, 0);
            Legs.targetAnimation.BoneTransforms.CopyTo(Arm[1].currentAnimation.BoneTransforms, 0);

            ArmAnimation = new BipedArmAnimation[2];
            ArmAnimation[0] = BipedArmAnimation.Empty;
            ArmAnimation[1] = BipedArmAnimation.Empty;

            Heading = false;

            // Rotation
            UpRot = 0f;
            TurnRot = 0f;
            AimRot = 0f;

            HandBlockedRot = new float[2];
            HandBlockedRot[0] = 0f;
            HandBlockedRot[1] = 0f;

            Turning = false;
            Hip[0] = 35;
            Hip[1] = 40;

            // Starts the glance timer at 5000 to 7999 ms, a longer first wait than RandomHead
            // schedules later.
            StartHead();
        }

        /// <summary>
        /// World transforms are built from the root down: each bone's local pose is multiplied by
        /// its parent's world transform, and the inverse bind pose is put in front to give the skin
        /// matrix. This only works if every parent index is lower than its child's, so the parent's
        /// world transform is already from this frame when the child reads it.
        /// </summary>
        private void SetSkinTransforms(Matrix[] boneTransforms)
        {
            WorldTransforms[0] = boneTransforms[0];
            SkinTransforms[0] = AnimationData.InverseBindPose[0] * WorldTransforms[0];

            for (int i = 1; i < WorldTransforms.Length; i++)
            {
                int parentbone = AnimationData.SkeletonHierarchy[i];

                WorldTransforms[i] = boneTransforms[i] * WorldTransforms[parentbone];
                SkinTransforms[i] = AnimationData.InverseBindPose[i] * WorldTransforms[i];
            }
        }

        #region Head
        private void RandomHead()
        {
            // Random.Next excludes its upper bound, so the next glance comes after 2000 to 4999
            // ms.
            HeadTime = Helper.Random.Next(2000, 5000);
            // One draw in three (r == 0) looks straight ahead. Otherwise the target is a
            // whole-degree angle from -60 to 59, converted to radians.
            int r = Helper.Random.Next(3);
            if (r == 0)
                desiredHeadAngle = 0;
            else
                desiredHeadAngle = MathHelper.ToRadians(Helper.Random.Next(-60, 60));
        }

        private void StartHead()
        {
            Heading = true;
            HeadTime = Helper.Random.Next(5000, 8000);
        }

        /// <summary>
        /// Clearing the target as well as Heading sets the head's goal back to straight ahead
        /// rather than leaving it on the last glance.
        /// </summary>
        private void StopHead()
        {
            Heading = false;
            desiredHeadAngle = 0;
        }

        /// <summary>
        /// Bends one arm's three bones at 8, 9 and 10, plus 14 for arm 1 (so bones 22, 23 and 24).
        /// A blocked arm gets an X rotation of the full angle on the first bone, and the angle
        /// split 80/20 as Y rotations on the other two. An unblocked arm gets 0.3 of the angle as a
        /// Y rotation on both the second and third bones.
        /// </summary>
        private void RotateArm(int arm, float angle, bool blocked)
        {
            int boneOffset = arm * 14;

            if (blocked)
            {
                Matrix up = Matrix.CreateRotationY(angle * 0.8f);
                Matrix collar = Matrix.CreateRotationY(angle * 0.2f);

                // The negation comes after up and collar are built, so for arm 1 only the first
                // bone's X rotation is mirrored; the Y rotations keep their sign.
                if (arm == 1)
                {
                    angle = -angle;
                }

                Matrix shoulder = Matrix.CreateRotationX(angle);

                BoneTransforms[8 + boneOffset] = BoneTransforms[8 + boneOffset] * shoulder;
                BoneTransforms[9 + boneOffset] = BoneTransforms[9 + boneOffset] * up;
                BoneTransforms[10 + boneOffset] = BoneTransforms[10 + boneOffset] * collar;
            }
            else
            {
                Matrix torotate = Matrix.CreateRotationY(angle * 0.3f);
                BoneTransforms[9 + boneOffset] = BoneTransforms[9 + boneOffset] * torotate;
                BoneTransforms[10 + boneOffset] = BoneTransforms[10 + boneOffset] * torotate;
            }
        }
        #endregion Head

        /// <summary>
        /// Adds death-pose corrections on top of the death clip; nothing is added until the leg
        /// layer has finished blending into that clip.
        /// </summary>
        private void DieAnimation()
        {
            // wait until Legs transition is finished
            if (Legs.Transition)
                return;

            // Up - Down
            if (UpRot > 0)
            {
                // The factors add up to 1, so all of -UpRot is spread over the main and collar
                // bones; for example, UpRot 1.0 gives -0.9 and -0.1 rad.
                BoneTransforms[1] *= Matrix.CreateRotationY(-UpRot * 0.9f);     // Main
                BoneTransforms[2] *= Matrix.CreateRotationY(-UpRot * 0.1f);     // Collar

                // Beyond 45 degrees, both arms are also bent with the blocked form of RotateArm at
                // a fifth of the angle; for example, UpRot 1.0 gives -0.2 rad per arm.
                if (UpRot > MathHelper.PiOver4)
                {
                    float angle = -UpRot * 0.2f;
                    RotateArm(0, angle, true);
                    RotateArm(1, angle, true);
                }
            }

            if (UpRot < 0)
            {
                // A negative UpRot is shared in equal thirds over the main, neck and head bones.
                BoneTransforms[1] *= Matrix.CreateRotationY(-UpRot * 0.333f);   // Main
                BoneTransforms[4] *= Matrix.CreateRotationY(-UpRot * 0.333f);   // Neck
                BoneTransforms[5] *= Matrix.CreateRotationY(-UpRot * 0.333f);   // Head
            }

            // Left - Right
            if (LegsRot != 0)
            {
                // The two hips get opposite Z rotations, while the bones below them (36–37 and
                // 41–42) get Y rotations of the same sign.
                BoneTransforms[35] *= Matrix.CreateRotationZ(LegsRot * 0.2f);
                BoneTransforms[36] *= Matrix.CreateRotationY(LegsRot * 0.3f);
                BoneTransforms[37] *= Matrix.CreateRotationY(LegsRot * 0.33f);

                BoneTransforms[40] *= Matrix.CreateRotationZ(-LegsRot * 0.2f);
                BoneTransforms[41] *= Matrix.CreateRotationY(LegsRot * 0.3f);
                BoneTransforms[42] *= Matrix.CreateRotationY(LegsRot * 0.33f);
            }

            // Head
            if (HeadRot != 0)
                BoneTransforms[5] *= Matrix.CreateRotationX(HeadRot);
        }

        public int GetBoneIndex(string bonename)
        {
            return AnimationData.BoneIndices[bonename];
        }

        /// <summary>
        /// Plays death clip 12 + num on all three layers with a 500 ms blend; for example, num 2
        /// plays clip 14. Looping is turned off so the leg layer does not restart the clip. Walk,
        /// Strafe, Turn and Stop ignore calls from now on. Resetting UpRot and LegsRot means
        /// DieAnimation only tilts the body if the caller sets them again afterwards.
        /// </summary>
        public void Die(int num)
        {
            Legs.Loop = false;
            Legs.Play(AnimationData, 12 + num, 1f, new TimeSpan(0, 0, 0, 0, 500));
            Arm[0].Play(AnimationData, 12 + num, 1f, new TimeSpan(0, 0, 0, 0, 500));
            Arm[1].Play(AnimationData, 12 + num, 1f, new TimeSpan(0, 0, 0, 0, 500));
            LegsAnimation = BipedLegsAnimation.Die;

            UpRot = 0f;
            LegsRot = 0f;
            StopHead();
            desiredHeadAngle = MathHelper.ToRadians(Helper.Random.Next(-60, 60));
        }

        /// <summary>
        /// Cancels any turn in progress and stops the glances, then switches the leg layer to clip
        /// 1 at the given rate, without passing a blend time.
        /// </summary>
        public void Walk(float playbackRate)
        {
            if (LegsAnimation == BipedLegsAnimation.Die)
                return;

            TurnRot = 0f;
            Turning = false;

            StopHead();

            Legs.Play(AnimationData, 1, playbackRate);
            LegsAnimation = BipedLegsAnimation.Walk;
        }

        public void Strafe(float playbackRate)
        {
            if (LegsAnimation == BipedLegsAnimation.Die)
                return;

            TurnRot = 0f;
            Turning = false;

            StopHead();

            // Strafing blends into clip 2 over 50 ms.
            Legs.Play(AnimationData, 2, playbackRate, new TimeSpan(0, 0, 0, 0, 50));
            LegsAnimation = BipedLegsAnimation.Strafe;
        }

        /// <summary>
        /// Starts a stepping turn. TurnRot is clamped to plus or minus maxturn, and both TurnLeg
        /// values are reset to 1. A positive TurnRot makes leg 0 (hip 35) step first and plays clip
        /// 3 at rate 2. Any other value makes leg 1 (hip 40) step first and plays the clip at rate
        /// -2. Update then runs the steps and calls Stop when they finish.
        /// </summary>
        public void Turn()
        {
            if (LegsAnimation == BipedLegsAnimation.Die)
                return;

            TurnRot = MathHelper.Clamp(TurnRot, -maxturn, maxturn);

            Turning = true;
            TurnLeg[0] = 1f;
            TurnLeg[1] = 1f;

            float dir;
            if (TurnRot > 0)
            {
                first = 0;
                second = 1;
                dir = 1f;
            }
            else
            {
                first = 1;
                second = 0;
                dir = -1f;
            }

            Legs.Play(AnimationData, 3, dir * turnSpeed, TimeSpan.Zero);
        }

        public void Stop()
        {
            if (LegsAnimation == BipedLegsAnimation.Die)
                return;

            StartHead();
            // Clip 0 is the same looping clip the constructor starts with.
            Legs.Play(AnimationData, 0);
            LegsAnimation = BipedLegsAnimation.Idle;
        }

        /// <summary>
        /// The current pose is copied into the arm layer's starting pose, so the draw blends from
        /// where the arm is now. Clip 5 plays at double rate, with a 200 ms blend while walking and
        /// 50 ms otherwise.
        /// </summary>
        public void Unholster(int hand)
        {
            desiredHeadAngle = 0f;

            BoneTransforms.CopyTo(Arm[hand].currentAnimation.BoneTransforms, 0);
            if (LegsAnimation == BipedLegsAnimation.Walk)
                Arm[hand].Play(AnimationData, 5, 2f, new TimeSpan(0, 0, 0, 0, 200));
            else
                Arm[hand].Play(AnimationData, 5, 2f, new TimeSpan(0, 0, 0, 0, 50));
            ArmAnimation[hand] = BipedArmAnimation.Unholster;
        }

        /// <summary>
        /// Aiming restarts the glance timer only when the legs are idle.
        /// </summary>
        public void Aim(int hand, TimeSpan time)
        {
            if (LegsAnimation == BipedLegsAnimation.Idle)
                StartHead();
            Arm[hand].Play(AnimationData, 4, 1f, time);
            ArmAnimation[hand] = BipedArmAnimation.Aim;
        }

        /// <summary>
        /// Plays clip 5, the clip Unholster uses, at rate -1 with no blend, again starting from a
        /// copy of the current pose.
        /// </summary>
        public void Holster(int hand)
        {
            BoneTransforms.CopyTo(Arm[hand].currentAnimation.BoneTransforms, 0);
            Arm[hand].Play(AnimationData, 5, -1f, TimeSpan.Zero);
            ArmAnimation[hand] = BipedArmAnimation.Holster;
        }

        /// <summary>
        /// Hands the arm back to the leg pose: the leg layer's current pose becomes the arm layer's
        /// target, and PlayTransition moves toward it over the given time.
        /// </summary>
        public void Empty(int hand, TimeSpan time)
        {
            Legs.currentAnimation.BoneTransforms.CopyTo(Arm[hand].targetAnimation.BoneTransforms, 0);
            Arm[hand].PlayTransition(time);
            ArmAnimation[hand] = BipedArmAnimation.Empty;
        }

        /// <summary>
        /// Both arm layers play the same clip: 10 when hand 0 loads, 11 when hand 1 does. The
        /// loading hand is marked Load and the other Loading. The 200 ms blend is used only when
        /// the loading hand was aiming; from any other state the switch has no blend.
        /// </summary>
        public void Load(int hand, float playbackRate)
        {
            TimeSpan tspan = TimeSpan.Zero;
            if (hand == 0)
            {
                if (ArmAnimation[0] == BipedArmAnimation.Aim)
                    tspan = new TimeSpan(0, 0, 0, 0, 200);

                Arm[0].Play(AnimationData, 10, playbackRate, tspan);
                Arm[1].Play(AnimationData, 10, playbackRate, tspan);

                ArmAnimation[0] = BipedArmAnimation.Load;
                ArmAnimation[1] = BipedArmAnimation.Loading;
            }
            else
            {
                if (ArmAnimation[1] == BipedArmAnimation.Aim)
                    tspan = new TimeSpan(0, 0, 0, 0, 200);

                Arm[0].Play(AnimationData, 11, playbackRate, tspan);
                Arm[1].Play(AnimationData, 11, playbackRate, tspan);

                ArmAnimation[0] = BipedArmAnimation.Loading;
                ArmAnimation[1] = BipedArmAnimation.Load;
            }
        }

        /// <summary>
        /// Returns the loading hand to Aim within 50 ms and lets the other hand go back to the leg
        /// pose over 200 ms; EndFire2 does the same after Fire2.
        /// </summary>
        public void EndLoad(int hand)
        {
            if (hand == 0)
            {
                Aim(0, new TimeSpan(0, 0, 0, 0, 50));
                Empty(1, new TimeSpan(0, 0, 0, 0, 200));
            }
            else
            {
                Aim(1, new TimeSpan(0, 0, 0, 0, 50));
                Empty(0, new TimeSpan(0, 0, 0, 0, 200));
            }
        }

        /// <summary>
        /// Uses clip 7 when ammo remains and clip 6 when ammo is zero or less, both with a 50 ms
        /// blend. Both recorded states still allow aim and block bends in Update.
        /// </summary>
        public void Fire(int hand, int ammo)
        {
            StopHead();
            if (ammo > 0)
            {
                Arm[hand].Play(AnimationData, 7, 1f, new TimeSpan(0, 0, 0, 0, 50));
                ArmAnimation[hand] = BipedArmAnimation.Fire1;
            }
            else
            {
                Arm[hand].Play(AnimationData, 6, 1f, new TimeSpan(0, 0, 0, 0, 50));
                ArmAnimation[hand] = BipedArmAnimation.Fire0;
            }
        }

        /// <summary>
        /// Two-handed firing, laid out like Load: both layers play clip 8 when hand 0 leads and
        /// clip 9 when hand 1 does. The leading hand is marked Fanning and the other Hammering.
        /// </summary>
        public void Fire2(int hand)
        {
            StopHead();

            TimeSpan tspan = TimeSpan.Zero;
            if (hand == 0)
            {
                if (ArmAnimation[0] == BipedArmAnimation.Aim)
                    tspan = new TimeSpan(0, 0, 0, 0, 200);

                Arm[0].Play(AnimationData, 8, 1f, tspan);       // Fanning
                Arm[1].Play(AnimationData, 8, 1f, tspan);       // Hammering

                ArmAnimation[0] = BipedArmAnimation.Fanning;
                ArmAnimation[1] = BipedArmAnimation.Hammering;
            }
            else
            {
                if (ArmAnimation[1] == BipedArmAnimation.Aim)
                    tspan = new TimeSpan(0, 0, 0, 0, 200);

                Arm[0].Play(AnimationData, 9, 1f, tspan);   // Hammering
                Arm[1].Play(AnimationData, 9, 1f, tspan);   // Fanning

                ArmAnimation[1] = BipedArmAnimation.Fanning;
                ArmAnimation[0] = BipedArmAnimation.Hammering;
            }
        }

        public void EndFire2(int hand)
        {
            if (hand == 0)
            {
                Aim(0, new TimeSpan(0, 0, 0, 0, 50));
                Empty(1, new TimeSpan(0, 0, 0, 0, 200));
            }
            else
            {
                Aim(1, new TimeSpan(0, 0, 0, 0, 50));
                Empty(0, new TimeSpan(0, 0, 0, 0, 200));
            }
        }

        /// <summary>
        /// The leg layer and then each arm layer update BoneTransforms in that order. The
        /// procedural corrections are multiplied in after them, and SetSkinTransforms runs last so
        /// the skin matrices include every correction.
        /// </summary>
        public void Update(TimeSpan elapsedTime)
        {
            // Time in seconds
            float deltatime = (float)elapsedTime.TotalSeconds;

            // Update all the animations
            if (Legs.Enabled)
                Legs.Update(elapsedTime, BoneTransforms);

            if (Arm[0].Enabled)
                Arm[0].Update(elapsedTime, BoneTransforms);

            if (Arm[1].Enabled)
                Arm[1].Update(elapsedTime, BoneTransforms);

            #region Dying
            if (LegsAnimation == BipedLegsAnimation.Die)
            {
                DieAnimation();

                SetSkinTransforms(BoneTransforms);
                // While dying, the tilt, turn, head and aim steps below are skipped.
                return;
            }
            #endregion

            #region Up - Down
            if (UpRot != 0)
            {
                // The main bone takes at most 1 rad of UpRot, and any excess is divided by 3 and
                // added to each of five upper bones. For example, UpRot 1.6 gives 1 rad on bone 1
                // and 0.2 rad on each of the others; UpRot -1.3 gives -1 and -0.1.
                float max = 1f;

                float rot = MathHelper.Clamp(UpRot, -max, max);
                BoneTransforms[1] *= Matrix.CreateRotationX(rot);       // Main

                if (UpRot > max || UpRot < -max)
                {
                    if (UpRot > max)
                        rot = (UpRot - max) / 3f;
                    else
                        rot = (max + UpRot) / 3f;

                    Matrix relative = Matrix.CreateRotationX(rot);

                    BoneTransforms[2] *= relative;      // Collar
                    BoneTransforms[3] *= relative;      // Shoulder
                    BoneTransforms[4] *= relative;      // Neck
                    BoneTransforms[7] *= relative;      // Jaw
                    BoneTransforms[21] *= relative;     // Twist Cylinder
                }
            }
            #endregion

            #region Left - Right
            if (TurnRot != 0)
            {
                if (Heading)
                    StopHead();

                // Past maxturn a stepping turn starts. Turn clamps TurnRot, so it is not started
                // again on the next frame unless the caller raises TurnRot beyond the limit once
                // more.
                if (TurnRot > maxturn || TurnRot < -maxturn)
                    Turn();

                if (Turning)
                {
                    // find out witch way to return to origin

                    if (TurnLeg[first] > 0)
                    {
                        // TurnLeg drops by 4 per second, so each leg's step lasts 0.25 s, about 15
                        // frames at 60 frames per second.
                        TurnLeg[first] -= deltatime * turnSpeed * 2f;

                        if (TurnLeg[first] < 0f)
                            TurnLeg[first] = 0f;

                        // While the first leg steps, its hip twist shrinks from TurnRot to 0 as
                        // TurnLeg falls, and the other hip keeps the full twist. The root is
                        // raised by half of TurnLeg, 0.5 at the start, settling to 0 as the step
                        // ends.
                        Matrix move = Matrix.CreateRotationX(-MathHelper.Lerp(0f, TurnRot, TurnLeg[first]));

                        BoneTransforms[Hip[first]] = BoneTransforms[Hip[first]] * move;
                        BoneTransforms[Hip[second]] = BoneTransforms[Hip[second]] * Matrix.CreateRotationX(-TurnRot);

                        // Move up/down
                        BoneTransforms[0] = BoneTransforms[0] * Matrix.CreateTranslation(new Vector3(0f, TurnLeg[first] / 2f, 0f));
                    }
                    else
                    {
                        // Once the first leg is done, the second leg unwinds the same way, and the
                        // first hip gets no extra twist.
                        TurnLeg[second] -= deltatime * turnSpeed * 2f;

                        if (TurnLeg[second] < 0f)
                            TurnLeg[second] = 0f;

                        Matrix move = Matrix.CreateRotationX(-MathHelper.Lerp(0f, TurnRot, TurnLeg[second]));

                        BoneTransforms[Hip[second]] = BoneTransforms[Hip[second]] * move;

                        BoneTransforms[0] = BoneTransforms[0] * Matrix.CreateTranslation(new Vector3(0f, TurnLeg[second] / 2f, 0f));

                        // The clamp above makes TurnLeg reach exactly 0; the turn then ends,
                        // TurnRot is cleared and the legs return to clip 0.
                        if (TurnLeg[second] == 0f)
                        {
                            Turning = false;
                            TurnRot = 0f;
                            Stop();
                        }
                    }
                }
                else
                {
                    // Below the turn threshold, the whole TurnRot is applied as a twist to both
                    // hips.
                    Matrix half = Matrix.CreateRotationX(-TurnRot);

                    BoneTransforms[35] = BoneTransforms[35] * half;
                    BoneTransforms[40] = BoneTransforms[40] * half;
                }
            }
            #endregion

            #region Head
            // Head
            if (Heading)
            {
                // TotalMilliseconds is truncated to an int on each frame before it is subtracted.
                HeadTime -= (int)elapsedTime.TotalMilliseconds;
                if (HeadTime < 0)
                    RandomHead();
            }

            // Rotate Head
            if (desiredHeadAngle != HeadRot)
                Helper.UpdateFactor(ref HeadRot, desiredHeadAngle, 2f, deltatime);

            // HeadRot is passed to Helper.UpdateFactor only while it differs from
            // desiredHeadAngle; whatever value results is applied as an X rotation of bone 5.
            if (HeadRot != 0)
                BoneTransforms[5] = BoneTransforms[5] * Matrix.CreateRotationX(HeadRot);

            // For each arm, a non-zero HandBlockedRot takes precedence over AimRot, and either
            // bend applies only while that arm is in Aim, Fire0 or Fire1. A blocked arm in any
            // other state gets no bend, even if AimRot is set.
            if (HandBlockedRot[0] != 0)
            {
                if (ArmAnimation[0] == BipedArmAnimation.Aim || ArmAnimation[0] == BipedArmAnimation.Fire0 || ArmAnimation[0] == BipedArmAnimation.Fire1)
                    RotateArm(0, HandBlockedRot[0], true);
            }
            else
            {
                if (AimRot != 0)
                {
                    if (ArmAnimation[0] == BipedArmAnimation.Aim || ArmAnimation[0] == BipedArmAnimation.Fire0 || ArmAnimation[0] == BipedArmAnimation.Fire1)
                        RotateArm(0, AimRot, false);
                }
            }

            if (HandBlockedRot[1] != 0)
            {
                if (ArmAnimation[1] == BipedArmAnimation.Aim || ArmAnimation[1] == BipedArmAnimation.Fire0 || ArmAnimation[1] == BipedArmAnimation.Fire1)
                    RotateArm(1, HandBlockedRot[1], true);
            }
            else
            {
                if (AimRot != 0)
                {
                    if (ArmAnimation[1] == BipedArmAnimation.Aim || ArmAnimation[1] == BipedArmAnimation.Fire0 || ArmAnimation[1] == BipedArmAnimation.Fire1)
                        RotateArm(1, AimRot, false);
                }
            }
            #endregion

            SetSkinTransforms(BoneTransforms);
        }
    }
}
