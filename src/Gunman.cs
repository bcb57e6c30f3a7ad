/*
 * A skinned, animated gunman that can shoot, reload, take damage and fall dead. The constructor
 * builds a four-sphere collision tree and routes arm and leg animation completion events to this
 * object. Initialize then attaches the head, body and holster meshes, the guns and the hat. Each
 * frame EndUpdate runs turning, reloading, posing, collision and hand blocking, and rebuilds
 * worldMatrix. DieUpdate is the separate per-frame path that tilts the dying body until it rests
 * against geometry. Completion events place guns in hand or holster, fire shots and count reloaded
 * rounds, and Hit turns a shot into damage and a death pose.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XLibrary;
#endregion

namespace XnaGame
{
    public class Gunman : XObject
    {
        /// <summary>
        /// Sets the stagger of the ElapsedTime "Brain" timer and is passed to the vibration and 2D
        /// signal calls in Hit.
        /// </summary>
        protected int index;

        /// <summary>
        /// Set by Reload and cleared by UpdateLoading, which EndUpdate calls every frame while this
        /// is true.
        /// </summary>
        protected bool loading = false;
        /// <summary>
        /// When true, UpdateLoading ends the load on any arm already in Loaded state and then
        /// clears loading.
        /// </summary>
        protected bool stopLoading = false;
        /// <summary>
        /// Bit mask recorded by Reload: 1 means the right arm was drawn, 2 means the left arm was
        /// drawn, 3 both. UpdateLoading uses it after reloading to return each arm to how it was.
        /// </summary>
        protected int  endLoading = 0;

        /// <summary>
        /// Bone-attached models: the hat sits on bone 6, and the guns sit on bones 36 and 41 when
        /// holstered and 10 and 24 when in hand.
        /// </summary>
        protected Applet Hat;
        protected Applet GunRight;
        protected Applet GunLeft;

        /// <summary>
        /// 0 moves along the facing direction, 1 moves right and any other value moves left (see
        /// EndUpdate). Turn also halves its turn speed while this is nonzero.
        /// </summary>
        public int   Strafe = 0;
        /// <summary>
        /// Heading in radians, kept wrapped to -Pi..Pi by every method here that changes it.
        /// </summary>
        public float Yaw { get; protected set; }
        protected float YawSpeed = 6f;
        /// <summary>
        /// Extra yaw added on top of Yaw in the world matrix and copied into AnimationManager.UpRot
        /// each EndUpdate. On death Hit folds it into Yaw and replaces it with a random sideways
        /// fall angle.
        /// </summary>
        public float YawAngle = 0f;
        protected float Acceleration = 2000f;

        /// <summary>
        /// One scale matrix per bone (45). Draw multiplies it into the skin transforms and the bone
        /// collision tests multiply it into bone positions, so both agree on the gunman's shape.
        /// </summary>
        public Matrix[] BoneScale { get; protected set; }

        public bool HolsterRight { get; protected set; }
        public bool HolsterLeft  { get; protected set; }

        public BipedAnimationManager AnimationManager { get; protected set; }

        /// <summary>
        /// Scratch buffer that both Draw overloads refill every call, so drawing allocates nothing
        /// per frame.
        /// </summary>
        protected Matrix[] boneTransforms = new Matrix[45];

        /// <summary>
        /// Drops by the truncated damage in Hit and is clamped to 0 on death. Revive sets it back
        /// to 100.
        /// </summary>
        public int Health = 100;
        public int FAK    = 12;

        /// <summary>
        /// Rounds loaded in each gun: index 0 is the right gun and 1 the left, with at most 6 each.
        /// Ammo45 is the reserve used when reloading, and only a GunmanHuman spends it.
        /// </summary>
        public int[] GunAmmo = new int[2];
        public int   Ammo45  = 48;

        /// <summary>
        /// Set in Hit: a human shooter is stored directly, and for any other shooter the shooter's
        /// own Target is stored instead.
        /// </summary>
        public XObject Shooter; // the actual shooter
        public XObject Target;  // the gunman the Object has as a target

        /// <summary>
        /// Limits for the aim pitch theta (about plus or minus 0.52 rad). thetaMin is also the
        /// lowest rotation UnblockHand allows for a blocked hand.
        /// </summary>
        protected float thetaMin = MathHelper.ToRadians(-30);
        protected float thetaMax = MathHelper.ToRadians(30);
        /// <summary>
        /// Current aim pitch in radians, changed only by AimToPosition and read by FireProjectile.
        /// </summary>
        protected float theta;
        protected Vector3 AimDirection = Vector3.Zero;

        /// <summary>
        /// Death state. The fall ends once both the bottom and top flags are set. DieDirection 0
        /// falls forward and 1 backward. DieSideways 0 falls straight, while 1 and 2 twist the fall
        /// by a random YawAngle to one side or the other.
        /// </summary>
        protected bool  DieCollisionTop    = false;
        protected bool  DieCollisionBottom = false;
        protected float DieAngleDown       = 0f;
        protected float DieRandomAngleY;
        protected int   DieDirection;
        protected int   DieSideways;

        public GunmanData gunmanData;
        /// <summary>
        /// Derived from Agility in Initialize. It multiplies turn, auto-turn and aim speeds and is
        /// passed to the load animation.
        /// </summary>
        protected float dexterity;

        protected bool AutoTurn = false;
        /// <summary>
        /// Target heading for UpdateAutoTurn, wrapped to -Pi..Pi by TurnTowards.
        /// </summary>
        private  float AutoTurnYaw;

        public bool    AutoMove = false;
        protected int  WayPointStep;
        protected Vector3 DesiredGo = Vector3.Zero;
        protected Vector3[] WayPoint = new Vector3[2];

        protected TimeSpan lastFire;
        /// <summary>
        /// Multiplies the shot spread computed in FireProjectile: 1 keeps it, 2 doubles it.
        /// </summary>
        public float AccFireRate = 1f;

        /// <summary>
        /// Accumulates frame time. Once it passes MaxElapsedTime, Brain is true for exactly one
        /// EndUpdate. The constructor starts it at 0.05 * index, so gunman 4 begins at 0.2 and
        /// first pulses after about 0.8 s, which spreads the gunmen's pulses over different frames.
        /// </summary>
        private float ElapsedTime;
        protected float MaxElapsedTime = 1f;
        protected bool Brain;

        public bool Loading
        {
            get { return loading; }
        }

        public int Index
        {
            get { return index; }
        }

        public Gunman(int index, Model model, ModelAnimationData animationData)
        {
            this.index = index;
            // Staggers the once-per-second Brain pulse by 50 ms per gunman index.
            this.ElapsedTime = 0.05f * index;

            this.model = model;

            // The bone indices below are looked up by name, so model.Tag must be a
            // ModelAnimationData containing Root, ClavicleR and ClavicleL.
            ModelAnimationData ma = model.Tag as ModelAnimationData;

            //create collision
            this.Collider = true;
            this.Mobile = true;

            //Tree 0-3-6  15-18 primary
            SphereTree = new BoundingSphereTree(new Vector3(0f, 80f, 0f), 50f, 85f);
            // Spheres 0 and 1 ride the root and cover the lower and upper body. Spheres 2 and 3
            // follow the clavicles with radius 0 until ArmAnimationCompleted enlarges them to 10
            // when a gun is drawn into that hand.
            SphereTree.Spheres = new SkinnedSphere[4];
            SphereTree.Spheres[0] = new SkinnedSphere(
                ma.BoneIndices["Root"],
                49f,
                new Vector3(0f, 49f, 0f));

            SphereTree.Spheres[1] = new SkinnedSphere(
                ma.BoneIndices["Root"],
                45f,
                new Vector3(0f, 120f, 0f));

            SphereTree.Spheres[2] = new SkinnedSphere(
                ma.BoneIndices["ClavicleR"],
                0f,
                new Vector3(0f, 0, 0f));

            SphereTree.Spheres[3] = new SkinnedSphere(
                ma.BoneIndices["ClavicleL"],
                0f,
                new Vector3(0f, 0, 0f));

            this.Yaw = 0f;

            this.HolsterRight = false;
            this.HolsterLeft  = false;

            // Entries start as zero matrices, so CreateBonesScale must fill them before Draw or
            // any bone collision test runs.
            BoneScale = new Matrix[45];

            AnimationManager = new BipedAnimationManager(animationData);
            // Both arms share one handler, which tells them apart by the event sender.
            AnimationManager.Arm[0].Completed   += new EventHandler(Animation_Completed);
            AnimationManager.Arm[1].Completed   += new EventHandler(Animation_Completed);
            AnimationManager.Legs.Completed += new EventHandler(LegsAnimation_Completed);
        }

        public void Initialize(GunmanData data, Model modelGuns, Model modelHats)
        {
            this.gunmanData = data;
            // Agility 0..100 gives dexterity 0.8..1.8, which scales turn, aim and reload speed.
            this.dexterity = 0.8f + (gunmanData.Agility / 100f);

            //tree
            if (data.Holsters == 3)
            {
                SphereTree.Visuals = new VisualPart[4];
            }
            else
            {
                SphereTree.Visuals = new VisualPart[3];
            }

            // Cleared first so that a gunman initialized again with fewer holsters does not keep
            // guns from the earlier setup.
            GunRight = null;
            GunLeft  = null;
            Hat      = null;

            //head
            this.SphereTree.AddVisual(0, model, "Head" + data.Head.ToString("00"));
            //body
            this.SphereTree.AddVisual(1, model, "Body" + data.Body.ToString("00"));

            // Holsters: 0 has no guns, 1 has a right gun, 2 has a left gun and 3 has both. A gun
            // is attached even when its holster mesh is missing, but the Holster flag is set only
            // when AddVisual succeeds.
            switch (data.Holsters)
            {
                case 0:
                    break;

                case 1:
                    if (this.SphereTree.AddVisual(2, model, "HolsterR00"))
                    {
                        this.HolsterRight = true;
                    }

                    this.GunRight = new Applet(modelGuns, "Gun" + data.Gun.ToString("00"));
                    // Holstered pose: right gun on bone 36 offset -8 in Y. The holster branch of
                    // ArmAnimationCompleted restores this exact placement.
                    this.GunRight.Initialize(this, 36, new Vector3(0f, -8f, 0f), Vector3.Zero);
                    break;

                case 2:
                    if (this.SphereTree.AddVisual(2, model, "HolsterL00"))
                    {
                        this.HolsterLeft = true;
                    }

                    this.GunLeft = new Applet(modelGuns, "Gun" + data.Gun.ToString("00"));
                    this.GunLeft.Initialize(this, 41, new Vector3(0f, 8f, 0f), Vector3.Zero);
                    break;

                case 3:
                    if (this.SphereTree.AddVisual(2, model, "HolsterR00"))
                    {
                        this.HolsterRight = true;
                    }

                    this.GunRight = new Applet(modelGuns, "Gun" + data.Gun.ToString("00"));
                    this.GunRight.Initialize(this, 36, new Vector3(0f, -8f, 0f), Vector3.Zero);

                    if (this.SphereTree.AddVisual(3, model, "HolsterL00"))
                    {
                        this.HolsterLeft = true;
                    }

                    this.GunLeft = new Applet(modelGuns, "Gun" + data.Gun.ToString("00"));
                    this.GunLeft.Initialize(this, 41, new Vector3(0f, 8f, 0f), Vector3.Zero);
                    break;
            }

            // Restocks the reserve to 48 and loads 6 rounds into each gun that exists. The ammo
            // slot of a missing gun is left untouched.
            this.Ammo45 = 48;
            if (this.GunRight != null)
            {
                this.GunAmmo[0] = 6;
            }

            if (this.GunLeft != null)
            {
                this.GunAmmo[1] = 6;
            }

            this.Hat = new Applet(modelHats, "Hat" + data.Hat.ToString("00"));
            // The hat attaches to bone 6 with no offset or rotation.
            this.Hat.Initialize(this, 6, Vector3.Zero, Vector3.Zero);
        }

        public void SetModelGender(Model model, ModelAnimationData animationData)
        {
            // The new manager must get the same Completed hooks as the constructor adds, or arm
            // and leg events would no longer reach this gunman.
            AnimationManager = null;
            this.model = model;

            AnimationManager = new BipedAnimationManager(animationData);
            AnimationManager.Arm[0].Completed   += new EventHandler(Animation_Completed);
            AnimationManager.Arm[1].Completed   += new EventHandler(Animation_Completed);
            AnimationManager.Legs.Completed += new EventHandler(LegsAnimation_Completed);
        }

        /// <summary>
        /// Scales every bone by bulk across and height up, then overrides bones 4 to 6 with bulk
        /// clamped to 0.9..1.1. Example: bulk 1.3 and height 1.1 give (1.3, 1.1, 1.3) for most
        /// bones and (1.1, 1.1, 1.1) for bones 4 to 6.
        /// </summary>
        public void CreateBonesScale(float height, float bulk)
        {
            for (int i = 0; i < BoneScale.Length; i++)
            {
                BoneScale[i] = Matrix.CreateScale(bulk, height, bulk);
            }

            float volume = MathHelper.Clamp(bulk, 0.9f, 1.1f);
            for (int i = 4; i <= 6; i++)
            {
                BoneScale[i] = Matrix.CreateScale(volume, height, volume);
            }
        }

        public void SetPositionYaw(Vector3 position, float angle)
        {
            this.SetPosition(position);
            // The caller gives the angle in degrees. Moving the sphere tree at once keeps
            // collision in line with the new position before the next EndUpdate.
            Yaw = MathHelper.ToRadians(angle);
            SphereTree.UpdatePosition(ref position);
        }

        /// <summary>
        /// Finishes a death. It acts only when the Die leg clip has finished and DieUpdate has
        /// found both body contacts. The Enabled guard makes it run once: the body stops colliding,
        /// and a non-human drops a supply box where it lies.
        /// </summary>
        private void LegsAnimation_Completed(object sender, EventArgs e)
        {
            if ((AnimationManager.LegsAnimation == BipedLegsAnimation.Die) && 
                AnimationManager.Legs.Finished)
            {
                if (DieCollisionBottom && DieCollisionTop)
                {
                    if (this.Enabled)
                    {
                        this.Enabled = false;
                        this.Collider = false;

                        if (this is GunmanHuman)
                        {
                            return;
                        }

                        SupplyBox.AddSupply(position, false);
                    }
                }
            }
        }

        private void Animation_Completed(object sender, EventArgs e)
        {
            // Two independent ifs, so each arm's event is handled only by its own branch.
            if (sender == AnimationManager.Arm[0])
            {
                ArmAnimationCompleted(0);
            }
            if (sender == AnimationManager.Arm[1])
            {
                ArmAnimationCompleted(1);
            }
        }

        /// <summary>
        /// Reacts to arm clip events. Events that come while the clip is still running (Finished
        /// false) are cues inside the clip, such as the moment a gun leaves the holster or a shot
        /// goes off. Events with Finished true mark the end of the clip. Everything is ignored once
        /// the legs play Die.
        /// </summary>
        private void ArmAnimationCompleted(int hand)
        {
            BipedArmAnimation animation = AnimationManager.ArmAnimation[hand];

            if (AnimationManager.LegsAnimation == BipedLegsAnimation.Die)
            {
                return;
            }

            //unholster
            if (animation == BipedArmAnimation.Unholster)
            {
                // Mid-clip: the gun moves from the holster bone to the hand bone (10 right, 24
                // left), turned 90 degrees about X, and the hand sphere grows to radius 10 so
                // EndUpdate can detect the gun hitting walls.
                if (!AnimationManager.Arm[hand].Finished)
                {
                    if (hand == 0)
                    {
                        GunRight.Initialize(this, 10, new Vector3(-18f, 10f, 3f), new Vector3(
                            (float)(Math.PI / 2.0f), 0, 0));
                        SphereTree.ChangeSkinnedSphere(2, new Vector3(-20f, 4f, -50f), 10f);
                    }
                    else
                    {
                        GunLeft.Initialize(this, 24, new Vector3(-18f, -10f, 3f), new Vector3(
                            -(float)(Math.PI / 2.0f), 0f, 0f));
                        SphereTree.ChangeSkinnedSphere(3, new Vector3(-20f, -4f, -50f), 10f);
                    }
                }
                else
                {
                    // Once drawing ends, the arm goes straight to the aim pose.
                    AnimationManager.Aim(hand, TimeSpan.Zero);
                }
            }

            //idle
            if (animation == BipedArmAnimation.Idle)
            {
                // An idle arm that is not blending between clips is switched off so the body pose
                // alone drives it.
                if (!AnimationManager.Arm[hand].Transition)
                {
                    AnimationManager.Arm[hand].Enabled = false;
                }
            }

            //holster
            if (animation == BipedArmAnimation.Holster)
            {
                if (AnimationManager.Arm[hand].Finished)
                {
                    if (hand == 0)
                    {
                        // Back to the same holster bone and offset used by Initialize. The hand
                        // sphere shrinks to radius 0 so a holstered hand never blocks.
                        GunRight.Initialize(this, 36, new Vector3(0f, -8f, 0f), Vector3.Zero);
                        SphereTree.ChangeSkinnedSphere(2, new Vector3(0f, 0f, 0f), 0f);
                    }
                    else
                    {
                        GunLeft.Initialize(this, 41, new Vector3(0f, 8f, 0f), Vector3.Zero);
                        SphereTree.ChangeSkinnedSphere(3, new Vector3(0f, 0f, 0f), 0f);
                    }

                    // Clears the arm after a 100 ms blend.
                    AnimationManager.Empty(hand, new TimeSpan(0, 0, 0, 0, 100));
                }
            }

            //load
            if (animation == BipedArmAnimation.Load)
            {
                if (!AnimationManager.Arm[hand].Finished)
                {
                    // Mid-clip cue plays the reload sound. The round itself is counted only when
                    // the clip ends.
                    GameApp.Instance.AudioManager.Play3DSound(Sound.Reload, false, this);
                }
                else
                {
                    //change ammo
                    if (this.GunAmmo[hand] < 6)
                    {
                        // One round per load clip. Setting Loaded below lets UpdateLoading start
                        // another clip until the gun holds 6 or the reserve runs out.
                        this.GunAmmo[hand]++;
                        //substract the 45 hand ammo
                        if (this is GunmanHuman)
                        {
                            this.Ammo45--;
                        }
                    }

                    AnimationManager.ArmAnimation[hand] = BipedArmAnimation.Loaded;
                }
            }

            //fire
            if ((animation == BipedArmAnimation.Fire1) || (animation == BipedArmAnimation.Fire0))
            {
                if (!AnimationManager.Arm[hand].Finished)
                {
                    // Fire0 and Fire1 fire one shot on their mid-clip cue and return to aiming at
                    // the end.
                    FireProjectile(hand);
                }
                else
                {
                    AnimationManager.Aim(hand, TimeSpan.Zero);
                }
            }

            //fanning
            if (animation == BipedArmAnimation.Fanning)
            {
                if (!AnimationManager.Arm[hand].Finished)
                {
                    // Fanning fires on every mid-clip cue it raises, and when it ends the arm is
                    // left in the Fire2 state.
                    FireProjectile(hand);
                }
                else
                {
                    AnimationManager.ArmAnimation[hand] = BipedArmAnimation.Fire2;
                }
            }
        }

        //-------------------------------------------------------------------------------------
        // ACTIONS
        //-------------------------------------------------------------------------------------
        private void FireProjectile(int hand)
        {
            // An empty gun only clicks. A human also gets AutoReload set so its own update can
            // start reloading.
            if (this.GunAmmo[hand] == 0)
            {
                GameApp.Instance.AudioManager.Play3DSound(Sound.FireEmpty, false, this);

                if (this is GunmanHuman)
                {
                    ((GunmanHuman)this).AutoReload = true;
                }
            }
            else
            {
                //play fire sound
                GameApp.Instance.AudioManager.Play3DSound(Sound.Fire, false, this);

                //ammo --
                this.GunAmmo[hand]--;

                // The smoke effect starts 20 units past the gun origin along the gun's Left axis,
                // with two puffs 10 units apart. They drift at half the gunman's current velocity.
                ParticleManager particles = GameApp.Instance.ParticleManager;

                //fire particle system
                Matrix gun;
                if (hand == 0)
                {
                    gun = GunRight.WorldMatrix;
                }
                else
                {
                    gun = GunLeft.WorldMatrix;
                }

                Vector3 direction = Vector3.Normalize(gun.Left);
                Vector3 position  = gun.Translation + (direction * 20);

                Vector3 gunmanSpeed = (speed * moveVector) * 0.5f;
                //smocking gun particles
                for (int i = 0; i < 2; i++)
                {
                    particles.GetParticleSystem(2).AddParticle(position +
                        (direction * i * 10), gunmanSpeed);
                }

                //inaccurate
                float curInaccuracy = MathHelper.Clamp(100 - gunmanData.Accuracy, 5f, 100f);

                curInaccuracy = 2f * (float)Math.Sqrt(curInaccuracy);
                curInaccuracy *= AccFireRate;

                float thetaY = MathHelper.ToRadians(((float)Helper.Random.NextDouble() - 0.5f) * curInaccuracy);
                float thetaP = MathHelper.ToRadians(((float)Helper.Random.NextDouble() - 0.5f) * curInaccuracy);

                //get the fire direction
                float yaw = MathHelper.WrapAngle(this.Yaw + thetaY + MathHelper.Pi);

                // Builds a unit vector from heading and pitch: the cosine of the pitch splits
                // between X and Z by the sine and cosine of yaw, and Y takes the sine of the
                // pitch. Yaw has Pi added before this step.
                float planeLength = (float)Math.Cos(theta  + thetaP);

                AimDirection.X = planeLength * (float)Math.Sin(yaw);
                AimDirection.Y = (float)Math.Sin(theta + thetaP);
                AimDirection.Z = planeLength * (float)Math.Cos(yaw);

                if (this is GunmanHuman)
                {
                    ((GunmanHuman)this).AddPlayerStats(4);
                }

                // The ray starts at the gunman's position, not at the muzzle. The test writes its
                // results into the shared CollisionManager.HData and CData, so they must be read
                // before any other collision test runs.
                GameHelper.SetShootSoundAlert(this);
                CollisionManager.ProjectileTest(this, ref this.position, 0.5f,
                    ref AimDirection, 5000f, GameApp.Instance.GData.Objects3D);
                
                if (CollisionManager.HData.Hit)
                {
                    Vector3 hitPosition = CollisionManager.HData.HitPosition;
                    Vector3 hitNormal = CollisionManager.HData.HitNormal;

                    // A gunman hit gets four particles along the surface normal and then Hit. Hit
                    // itself reads CollisionManager.CData again, so it relies on being called
                    // right after this test.
                    if (CollisionManager.CData.xobject is Gunman)
                    {
                        //hit a player
                        for (int i = 0; i < 4; i++)
                        {
                            particles.GetParticleSystem(0).AddParticle(
                                hitPosition, hitNormal * (i + 1) * 5f);
                        }

                        ((Gunman)CollisionManager.CData.xobject).Hit(this,
                            CollisionManager.HData.HitDistance);
                    }
                    else
                    {
                        BoundingBoxTree bTree = CollisionManager.CData.xobject.BoxTree;
                        int box = CollisionManager.CData.volumeBox;

                        switch (CollisionManager.HData.HitValue)
                        {
                            // HitValue picks the reaction to the hit surface: 0 is solid scenery,
                            // 1 and 2 are breakable window volumes in the object's box tree.
                            case 0: //static object
                                //wall particles
                                for (int i = 0; i < 3; i++)
                                {
                                    particles.GetParticleSystem(1).AddParticle(
                                        hitPosition, hitNormal * (i + 1) * 15f);
                                }

                                //decal
                                Matrix worldMatrix = Matrix.CreateScale(2f) *
                                    Matrix.CreateWorld(hitPosition + hitNormal,
                                    hitNormal, CollisionManager.HData.HitUp);

                                GameApp.Instance.DecalsManager.AddDecal(worldMatrix);

                                break;

                            case 1: //test window lineal
                                // The window pane's box volume is deleted so later shots pass
                                // through. The particles start from its centre and fly opposite
                                // the hit normal, into the far side.
                                hitPosition = bTree.GetCenterVolume(box);
                                bTree.DeleteVolume(box);
                                //wall particles
                                for (int i = 0; i < 3; i++)
                                {
                                    particles.GetParticleSystem(3).AddParticle(
                                        hitPosition, -hitNormal * (i + 1) * 20f);
                                }

                                //hit window
                                GameApp.Instance.AudioManager.Play3DSound(
                                    Sound.Glass, false, CollisionManager.CData.xobject,
                                    (float)Helper.Random.NextDouble() * 0.1f);
                                break;

                            case 2: //test window cross
                                // Cross windows use the horizontal direction across the pane to
                                // spray glass from two points 16 units to either side of the
                                // centre.
                                Vector3 vCross = Vector3.Cross(hitNormal, Vector3.Up);

                                hitPosition = bTree.GetCenterVolume(box);
                                bTree.DeleteVolume(box);
                                //wall particles
                                for (int i = 0; i < 2; i++)
                                {
                                    particles.GetParticleSystem(3).AddParticle(
                                        hitPosition + vCross * 16f, -hitNormal * (i + 1) * 20f);

                                    particles.GetParticleSystem(3).AddParticle(
                                        hitPosition - vCross * 16f, -hitNormal * (i + 1) * 20f);
                                }

                                //hit window
                                GameApp.Instance.AudioManager.Play3DSound(
                                    Sound.Glass, false, CollisionManager.CData.xobject,
                                    -(float)Helper.Random.NextDouble() * 0.1f);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns and tilts toward pos by at most 5 * dexterity rad/s on each axis. Yaw steps under
        /// 0.01 are dropped to stop jitter. It returns true once the remaining yaw step is under
        /// 0.02, meaning the gunman is aimed horizontally. Pitch is always kept within plus or
        /// minus 30 degrees.
        /// </summary>
        protected bool AimToPosition(Vector3 pos, float elapsedSeconds)
        {
            // Maximum turn this frame in radians. The clamps below limit both yaw and pitch to it.
            float incremental = 5f * dexterity * elapsedSeconds;

            //horitzontal
            float desiredYaw = XMath.VectorYaw(pos - this.position);
            // Negated because TurnAngle subtracts its argument from Yaw. Example: target 0.3 rad
            // to the left, dexterity 1, 16 ms gives a limit of 0.08, so -0.08 is passed and Yaw
            // rises by 0.08.
            float increaseYaw = MathHelper.Clamp(
                -1f * MathHelper.WrapAngle(desiredYaw - this.Yaw),
                -incremental, incremental);

            if ((increaseYaw > -0.01f) && (increaseYaw < 0.01f))
            {
                increaseYaw = 0f;
            }

            this.TurnAngle(increaseYaw);

            //vertical
            float desiredTheta = XMath.VectorAnglePlaneH(pos - this.position);
            float increaseTheta = MathHelper.Clamp(
                MathHelper.WrapAngle(desiredTheta - this.theta),
                -incremental, incremental);

            this.theta = MathHelper.Clamp(theta + increaseTheta, thetaMin, thetaMax);

            // Because the step is clamped to the per-frame limit, a very short frame (limit under
            // 0.02) also reports aimed. The result reflects the step size even when TurnAngle
            // refused to turn during a turn animation.
            return (increaseYaw > -0.02f) && (increaseYaw < 0.02f);
        }

        protected void Unholster()
        {
            //right
            if (GunRight != null)
            {
                // Only an idle arm holding a gun starts drawing. Arms already drawn or busy are
                // left alone.
                if (AnimationManager.ArmAnimation[0] == BipedArmAnimation.Idle)
                {
                    AnimationManager.Unholster(0);
                }
            }

            //left
            if (GunLeft != null)
            {
                if (AnimationManager.ArmAnimation[1] == BipedArmAnimation.Idle)
                {
                    AnimationManager.Unholster(1);
                }
            }
        }

        protected void Holster()
        {
            //right
            if (AnimationManager.ArmAnimation[0] == BipedArmAnimation.Aim)
            {
                AnimationManager.Holster(0);
            }

            //left
            if (AnimationManager.ArmAnimation[1] == BipedArmAnimation.Aim)
            {
                AnimationManager.Holster(1);
            }
        }

        protected void Reload()
        {
            // Without reserve rounds the call does nothing and loading stays as it was.
            if (Ammo45 == 0)
            {
                //no ammo in the backpack to reload the gun
                return;
            }

            loading = true;
            stopLoading = false;

            // Example: right arm drawn and left idle gives endLoading 1, so after reloading only
            // the right gun is drawn again.
            endLoading = 0;
            if (AnimationManager.ArmAnimation[0] != BipedArmAnimation.Idle)
            {
                endLoading++;
            }

            if (AnimationManager.ArmAnimation[1] != BipedArmAnimation.Idle)
            {
                endLoading += 2;
            }
        }

        protected void Turn(float turn, float elapsedSeconds)
        {
            // Turn input is ignored while the leg turn animation plays.
            if (AnimationManager.Turning)
            {
                return;
            }

            if (turn != 0f)
            {
                //yaw
                float increase = turn * elapsedSeconds * dexterity;
                // Example: turn 1, 20 ms, dexterity 1.3 and no strafe gives 1 * 0.02 * 1.3 * 4 =
                // 0.104 rad this frame.
                if (Strafe == 0)
                {
                    increase *= 4; //fast turn
                }
                else
                {
                    increase *= 2; //strafe no have fast turn
                }

                this.Yaw = MathHelper.WrapAngle(this.Yaw - increase);

                //Turn rotation for legs is only done when are in idle position
                if (AnimationManager.LegsAnimation == BipedLegsAnimation.Idle)
                {
                    AnimationManager.TurnRot = MathHelper.WrapAngle(
                        AnimationManager.TurnRot + increase);
                }
            }
            else
            {
                if (AnimationManager.TurnRot != 0f)
                {
                    AnimationManager.Turn();
                }
            }
        }

        /// <summary>
        /// Same as Turn, but the caller gives the angle directly with no speed or dexterity
        /// scaling. Positive angles lower Yaw.
        /// </summary>
        protected void TurnAngle(float angle)
        {
            if (AnimationManager.Turning)
            {
                return;
            }

            if (angle != 0f)
            {
                this.Yaw = MathHelper.WrapAngle(this.Yaw - angle);

                //Turn rotation for legs is only done when are in idle position
                if (AnimationManager.LegsAnimation == BipedLegsAnimation.Idle)
                {
                    AnimationManager.TurnRot = MathHelper.WrapAngle(
                        AnimationManager.TurnRot + angle);
                }
            }
            else
            {
                if (AnimationManager.TurnRot != 0f)
                {
                    AnimationManager.Turn();
                }
            }
        }

        /// <summary>
        /// Stops movement and starts a slow walk cycle so the feet move while UpdateAutoTurn
        /// rotates the body. EndUpdate then calls UpdateAutoTurn each frame until the heading is
        /// reached.
        /// </summary>
        protected void TurnTowards(float angle)
        {
            AutoTurn = true;
            AutoTurnYaw = MathHelper.WrapAngle(angle);

            speed = 0f;
            AutoMove = false;

            AnimationManager.Walk(0.1f);
        }

        /// <summary>
        /// Turns toward AutoTurnYaw at 6 * dexterity rad/s. It snaps to the exact target on the last
        /// step and stops the walk animation that TurnTowards started.
        /// </summary>
        private void UpdateAutoTurn(TimeSpan elapsedTime)
        {
            // Example: target 1.0 rad from Yaw 0, dexterity 1, 16 ms gives steps of 0.096 rad.
            // Once the remaining gap is at most one step, Yaw snaps to the target. A zero gap ends
            // at once.
            float turn = 6f * dexterity * (float)elapsedTime.TotalSeconds;

            bool end = false;
            float increase = MathHelper.WrapAngle(AutoTurnYaw - this.Yaw);
            if (increase > 0)
            {
                if (increase > turn)
                {
                    increase = turn;
                }
                else
                {
                    end = true;
                }
            }
            else
            {
                if (increase < -turn)
                {
                    increase = -turn;
                }
                else
                {
                    end = true;
                }
            }

            this.Yaw = MathHelper.WrapAngle(this.Yaw + increase);

            if (end)
            {
                this.Yaw = AutoTurnYaw;
                AutoTurn = false;
                AnimationManager.Stop();
            }
        }

        /// <summary>
        /// Moves Yaw toward desiredYaw at a fixed 10 rad/s, whatever the dexterity, along the
        /// shorter way round. It snaps exactly when within one step.
        /// </summary>
        public void UpdateYaw(float desiredYaw, float elapsedSeconds)
        {
            float keyboardTurnSpeed = 10 * elapsedSeconds;

            float increment = MathHelper.WrapAngle(desiredYaw - this.Yaw);
            if (increment > 0)
            {
                if (increment > keyboardTurnSpeed)
                {
                    this.Yaw = MathHelper.WrapAngle(this.Yaw + keyboardTurnSpeed);
                }
                else
                {
                    this.Yaw = desiredYaw;
                }
            }
            else
            {
                if (increment < -keyboardTurnSpeed)
                {
                    this.Yaw = MathHelper.WrapAngle(this.Yaw - keyboardTurnSpeed);
                }
                else
                {
                    this.Yaw = desiredYaw;
                }
            }
        }
        //-------------------------------------------------------------------------------------
        // END ACTIONS
        //-------------------------------------------------------------------------------------

        protected void UpdateLoading()
        {
            // Set when the right gun still needs rounds, so the left gun is not processed on the
            // same frame. The right gun is therefore filled completely before the left one.
            bool changes = false;

            BipedArmAnimation armRight = AnimationManager.ArmAnimation[0];
            BipedArmAnimation armLeft  = AnimationManager.ArmAnimation[1];

            //check for end loading by user
            if (stopLoading)
            {
                if (armRight == BipedArmAnimation.Loaded)
                {
                    stopLoading = false;
                    AnimationManager.EndLoad(0);
                }

                if (armLeft == BipedArmAnimation.Loaded)
                {
                    stopLoading = false;
                    AnimationManager.EndLoad(1);
                }
                
                if (!stopLoading)
                {
                    loading = false;
                    return;
                }
            }

            if (GunRight != null)
            {
                if (Ammo45 > 0)
                {
                    // Right gun reload steps: draw it if idle, holster the left if both are aimed,
                    // then start a load clip once the right aims alone or has just finished a
                    // round (Loaded). Only one of these steps applies per state, so it takes
                    // several frames.
                    if (GunAmmo[0] < 6)
                    {
                        if (armRight == BipedArmAnimation.Idle)
                        {
                            AnimationManager.Unholster(0);
                        }

                        if ((armRight == BipedArmAnimation.Aim) && (armLeft == BipedArmAnimation.Aim))
                        {
                            AnimationManager.Holster(1);
                        }

                        if (((armRight == BipedArmAnimation.Aim) && (armLeft == BipedArmAnimation.Idle)) ||
                            (armRight == BipedArmAnimation.Loaded))
                        {
                            AnimationManager.Load(0, dexterity);
                        }

                        changes = true;
                    }
                    else
                    {
                        // Gun full (or reserve empty below): leave the loaded pose.
                        if (armRight == BipedArmAnimation.Loaded)
                        {
                            AnimationManager.EndLoad(0);
                        }
                    }
                }
                else
                {
                    if (armRight == BipedArmAnimation.Loaded)
                    {
                        AnimationManager.EndLoad(0);
                    }
                }
            }

            if (GunLeft != null && !changes)
            {
                if (Ammo45 > 0)
                {
                    // Same steps for the left gun, mirrored, reached only when the right gun
                    // needed nothing this frame.
                    if (GunAmmo[1] < 6)
                    {
                        if (armLeft == BipedArmAnimation.Idle)
                        {
                            AnimationManager.Unholster(1);
                        }

                        if ((armRight == BipedArmAnimation.Aim) && (armLeft == BipedArmAnimation.Aim))
                        {
                            AnimationManager.Holster(0);
                        }

                        if (((armLeft == BipedArmAnimation.Aim) && (armRight == BipedArmAnimation.Idle)) ||
                            (armLeft == BipedArmAnimation.Loaded))
                        {
                            AnimationManager.Load(1, dexterity);
                        }
                    }
                    else
                    {
                        if (armLeft == BipedArmAnimation.Loaded)
                        {
                            AnimationManager.EndLoad(1);
                        }
                    }
                }
                else
                {
                    if (armLeft == BipedArmAnimation.Loaded)
                    {
                        AnimationManager.EndLoad(1);
                    }
                }
            }

            //Check for end loading
            int fullGuns = 0;
            if (GunRight == null)
            {
                fullGuns++;
            }
            else
            {
                if (GunAmmo[0] == 6)
                {
                    fullGuns++;
                }
            }

            if (GunLeft == null)
            {
                fullGuns++;
            }
            else
            {
                if (GunAmmo[1] == 6)
                {
                    fullGuns++;
                }
            }

            // Done reloading: restore each arm to the state in endLoading, one animation request
            // per frame, with return. Example endLoading 1: an idle right arm is drawn again, and
            // an aimed left arm is holstered.
            if ((fullGuns == 2) || (Ammo45 == 0))
            {
                if (GunRight != null)
                {
                    if (armRight == BipedArmAnimation.Idle)
                    {
                        if ((this.endLoading == 1) || (this.endLoading == 3))
                        {
                            AnimationManager.Unholster(0);
                            return;
                        }
                    }

                    if (armRight == BipedArmAnimation.Aim)
                    {
                        if ((this.endLoading == 0) || (this.endLoading == 2))
                        {
                            AnimationManager.Holster(0);
                            return;
                        }
                    }
                }

                if (GunLeft != null)
                {
                    if (armLeft == BipedArmAnimation.Idle)
                    {
                        if ((this.endLoading == 2) || (this.endLoading == 3))
                        {
                            AnimationManager.Unholster(1);
                            return;
                        }
                    }

                    if (armLeft == BipedArmAnimation.Aim)
                    {
                        if ((this.endLoading == 0) || (this.endLoading == 1))
                        {
                            AnimationManager.Holster(1);
                            return;
                        }
                    }
                }

                // loading ends as soon as either arm rests in Idle or Aim after the restore steps
                // above found nothing more to start.
                if ((armRight == BipedArmAnimation.Idle) || (armRight == BipedArmAnimation.Aim))
                {
                    loading = false;
                }

                if ((armLeft == BipedArmAnimation.Idle) || (armLeft == BipedArmAnimation.Aim))
                {
                    loading = false;
                }
            }
        }

        /// <summary>
        /// True for angles strictly between 45 and 135 degrees to either side. Example: 1.0 rad
        /// (about 57 degrees) is a strafe, while 0.5 and Pi are not. The boundaries themselves are
        /// excluded.
        /// </summary>
        protected bool IsStrafeAngle(float angle)
        {
            if (angle > MathHelper.PiOver4 && angle < MathHelper.PiOver4 * 3)
            {
                return true;
            }

            if (angle < -MathHelper.PiOver4 && angle > -(MathHelper.PiOver4 * 3))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Keeps the hand's block rotation between thetaMin and 0. EndUpdate moves it at 4 rad/s,
        /// so the full 0.52 rad range takes about 0.13 s.
        /// </summary>
        protected void UnblockHand(int hand, float increment)
        {
            float blocked = MathHelper.Clamp(
                AnimationManager.HandBlockedRot[hand] + increment, thetaMin, 0f);

            AnimationManager.HandBlockedRot[hand] = blocked;
        }

        protected bool CollisionTop(XObjectPool objects3D)
        {
            // Bone 6 in world space, built in the same order as Draw (animation transform, then
            // BoneScale, then worldMatrix). The capsule has radius 18 and reaches 35 units along
            // the bone's -Left axis.
            Matrix pos = AnimationManager.WorldTransforms[6];
            pos = pos * BoneScale[6];
            pos = pos * worldMatrix;

            return CollisionDetection.StaticCapsule(
                this, pos.Translation, 18f, -pos.Left * 35f, objects3D);
        }

        protected bool CollisionBone(int boneIndex, float radius, XObjectPool objects3D)
        {
            Matrix pos = AnimationManager.WorldTransforms[boneIndex];
            pos = pos * BoneScale[boneIndex];
            pos = pos * worldMatrix;

            return CollisionDetection.StaticSphere(this, pos.Translation, radius, objects3D);
        }

        /// <summary>
        /// Makes the body collide and act again with full health and idle, looping legs. It clears
        /// the death contact flags so a new death starts a fresh fall.
        /// </summary>
        public void Revive()
        {
            this.Enabled = true;
            this.Collider = true;
            this.Health = 100;

            AnimationManager.LegsAnimation = BipedLegsAnimation.Idle;
            AnimationManager.Legs.Loop     = true;

            DieCollisionTop    = false;
            DieCollisionBottom = false;
            DieAngleDown       = 0f;
        }

        private void Yell(int yell)
        {
            //0 = injured
            //1 = dead
            int gender = 0;
            PlayerData player;
            if (this is GunmanHuman)
            {
                player = this.gunmanData as PlayerData;
                gender = player.Gender;
            }

            // The sound enum is indexed as injured or dead times 2, plus gender. A dying female
            // human (gender 1) plays MaleInjured0 + 3. Non-humans always use gender 0, and the
            // last argument is gunmanData.Pitch.
            int sound = (int)Sound.MaleInjured0 + (yell * 2) + gender;
            GameApp.Instance.AudioManager.Play3DSound((Sound)sound, false, this, 
                gunmanData.Pitch);
        }

        public void Hit(XObject shooter, float distance)
        {
            //damage
            distance = MathHelper.Clamp(distance, 0, 5000);

            //from 80 to 100
            float fEndurance = MathHelper.Lerp(0.8f, 1f,
                (100f - this.gunmanData.Endurance) / 100f);

            float damageRange = 40 - 20;//range of damege (min, max)
            float minDamage = 20f;//min damage
            //inverse relation (the more distance the less damage)
            float baseDamage = MathHelper.Lerp(minDamage, minDamage + damageRange, (5000 - distance) / 5000);
            baseDamage += Helper.Random.Next(0, 11); //the random factor of hit

            float fDamage = 0;

            //usage modifier 10% for each diff from (skill - diff)
            if (this is GunmanHuman)
            {
                // Human victim: the multiplier grows with difficulty, the shooter's AI and the
                // number of living players, then is scaled by 0.1 and capped at 0.4. Example:
                // Difficulty 1, shooter AI 2, one player gives 2 * 2 = 4, which is 0.4 after
                // scaling, so base 35 deals 14. Difficulty 0, AI 0 gives 0.1, which deals 3.5. The
                // shooter must be a Gunman.
                fDamage = GameApp.Instance.GData.Difficulty + 1;

                float skill = ((Gunman)shooter).gunmanData.AI;
                if (skill > 0)
                {
                    fDamage *= 1f + (skill * 0.5f);
                }

                int alivePlayers = GameHelper.GetAlivePlayers();
                if (alivePlayers > 1)
                {
                    fDamage += alivePlayers * 0.1f;
                }

                fDamage = MathHelper.Min((fDamage * 0.1f), 0.4f);

                fDamage *= baseDamage * fEndurance; //the original distance gives the damage
            }
            else
            {
                //The heroes
                float skill = gunmanData.AI * 0.5f;
                float modifier = (2 - GameApp.Instance.GData.Difficulty) + 3 - skill;

                modifier *= 0.1f;

                fDamage = baseDamage * fEndurance * modifier;
            }

            GunmanHuman player = null;
            if (shooter is GunmanHuman)
            {
                player = shooter as GunmanHuman;
                player.AddPlayerStats(3); //add hit      
                    
                //player score
                if ((Health - fDamage) > 0)
                {
                    // The score comes from the distance in the shared collision data, in steps of
                    // 80 units worth 5 points each, with a minimum of 5. Example: 400 gives 25,
                    // and 50 gives 5. It is awarded only when the hit does not kill.
                    int score = (int)CollisionManager.CData.nearestDistance / 80;
                    if (score < 1)
                    {
                        score = 5;
                    }
                    else
                    {
                        score *= 5;
                    }

                    if (score > 0)
                    {
                        player.AddScore(score, CollisionManager.CData.xobject.Position);
                    }
                }

                this.Shooter = shooter;
            }
            else
            {
                this.Shooter = ((Gunman)shooter).Target;
            }

            if ((Health - fDamage) > 0)
            {
                if (baseDamage > 60)
                {
                    Yell(0);
                }
            }

            //do damage if are alive
            if (Health > 0)
            {
                // Damage is truncated to whole points, e.g. 9.45 removes 9. The Health > 0 check
                // above keeps an already dead gunman from being hit again.
                Health -= (int)fDamage;

                if (this is GunmanHuman)
                {
                    GameApp.Instance.VibrationManager.Shoot(
                        this.Index, fDamage);

                    GameHelper.AddSignal2DItem(((Gunman)shooter).index);
                }

                if (Health <= 0)
                {
                    Health = 0;

                    if (this is GunmanHuman)
                    {
                        ((GunmanHuman)this).Aim = false;
                    }

                    Yell(1);

                    if (player != null)
                    {
                        player.AddPlayerStats(1); //add death
                        // The kill bonus is indexed by the victim's AI level.
                        player.AddScore(Const.ScoreBonus[this.gunmanData.AI], 
                            CollisionManager.CData.xobject.Position);
                    }

                    //dying
                    Yaw += YawAngle;
                    YawAngle = 0f;

                    // Picks the fall at random. DieSideways 0 plays Die 0 or 1 by direction.
                    // DieSideways 1 twists 20..89 degrees and plays Die 2, and 2 twists -90..-21
                    // degrees and plays Die 3. DieDirection is drawn in every case and still
                    // decides forward or backward tilt in DieUpdate.
                    DieSideways = Helper.Random.Next(3);
                    DieDirection = Helper.Random.Next(2);
                    DieRandomAngleY = MathHelper.ToRadians(Helper.Random.Next(-20, 20));

                    if (DieSideways == 0)
                    {
                        if (DieDirection == 0)
                        {
                            AnimationManager.Die(0);
                        }
                        else
                        {
                            AnimationManager.Die(1);
                        }
                    }
                    else
                    {
                        if (DieSideways == 1)
                        {
                            YawAngle = MathHelper.ToRadians(Helper.Random.Next(20, 90));
                            AnimationManager.Die(2);
                        }
                        else if (DieSideways == 2)
                        {
                            YawAngle = MathHelper.ToRadians(Helper.Random.Next(-90, -20));
                            AnimationManager.Die(3);
                        }
                    }
                }
            }
        }

        private void CreateDieWorldMatrix(float frameFactor, float elapsedSeconds, float direction)
        {
            // Peaks at factor 0.5 and is zero at 0 and 1, so the sideways roll swells and settles
            // during the fall.
            float horizontalAngle = (float)Math.Sin(frameFactor * MathHelper.Pi);

            // The tilt keeps growing faster as the fall goes on, and nothing clamps it here. It
            // stops only when DieUpdate stops calling this method.
            DieAngleDown += elapsedSeconds * (2.5f + frameFactor);

            float yaw = this.Yaw + YawAngle + (frameFactor * DieRandomAngleY);
            float pitch = -DieAngleDown * direction;
            float roll = horizontalAngle * DieRandomAngleY * 0.4f * direction;

            // Rotation only. Every caller sets the translation right after.
            worldMatrix = Matrix.CreateFromYawPitchRoll(yaw, pitch, roll);
        }

        private void CheckTopCollision(TimeSpan elapsedTime, XObjectPool objects3D, float increment)
        {
            int count = 0;
            // Nudges UpRot and poses the skeleton again until the upper body capsule is clear, at
            // most 21 steps per frame. With 0.017 rad steps that is about 0.36 rad per frame.
            while (this.CollisionTop(objects3D))
            {
                DieCollisionTop = true;
                AnimationManager.UpRot += increment;
                AnimationManager.Update(elapsedTime);
                count++;
                //avoid hanging when the body stays stuck
                if (count > 20)
                {
                    break;
                }
            }

            // A body bent beyond these UpRot limits counts as resting on the ground too, which
            // ends the fall.
            if (AnimationManager.UpRot > 1.5f || AnimationManager.UpRot < -0.5f)
            {
                DieCollisionBottom = true;
            }
        }

        private void CheckLegsCollision(TimeSpan elapsedTime, XObjectPool objects3D, 
            float radius, float increment)
        {
            int count = 0;
            // Same loop for the sphere on bone 38, at most 41 steps. LegsRot is then limited to
            // plus or minus 45 degrees.
            while (this.CollisionBone(38, radius, objects3D))
            {
                AnimationManager.LegsRot += increment;
                AnimationManager.Update(elapsedTime);
                
                count++;
                if (count > 40)
                {
                    break;
                }
            }
            AnimationManager.LegsRot = MathHelper.Clamp(AnimationManager.LegsRot,
                -MathHelper.PiOver4, MathHelper.PiOver4);
        }

        public void DieUpdate(GameTime gameTime, XObjectPool objects3D)
        {
            //Flick Fix dt
            float maxElapsedTime = 33; //milleseconds
            // Long frames are capped at 33 ms so a stall cannot tilt the body a large amount in
            // one step.
            TimeSpan elapsedTime = gameTime.ElapsedGameTime;
            if (elapsedTime.TotalMilliseconds > maxElapsedTime)
            {
                elapsedTime = TimeSpan.FromMilliseconds(maxElapsedTime);
            }

            //Fix physics, the up rot are in base of 45 degrees!
            //0 - 10.
            float legsPerPosition = AnimationManager.Legs.PerPosition * 30;
            if (DieSideways > 0 && legsPerPosition > 0 && legsPerPosition < 10)
            {
                float factor = MathHelper.Clamp(legsPerPosition / 10f, 0f, 1f);

                worldMatrix = Matrix.CreateFromYawPitchRoll(
                    this.Yaw + (this.YawAngle * factor), 0f, 0f);

                worldMatrix.Translation = position - SphereTree.Center;
            }

            // 10 - 20.
            if (legsPerPosition >= 10f)
            {
                float elapsedSeconds = (float)elapsedTime.TotalSeconds;

                // Second phase factor: 15 gives 0.5. The head turns toward desiredHeadAngle in
                // step with it.
                float factor = MathHelper.Clamp((legsPerPosition - 10) / 10f, 0f, 1f);
                AnimationManager.HeadRot = factor * AnimationManager.desiredHeadAngle;

                switch (DieDirection)
                {
                    //forward
                    case 0:
                        // Forward falls keep tilting and sliding the body up to 30 units
                        // (straight) or 14 units (sideways) until both contacts are found. After
                        // that worldMatrix is no longer rebuilt, so the body stays in its last
                        // pose.
                        if (!DieCollisionBottom || !DieCollisionTop)
                        {
                            this.CreateDieWorldMatrix(factor, elapsedSeconds, 1f);

                            if (DieSideways == 0)
                            {
                                worldMatrix.Translation = position - SphereTree.Center -
                                    (worldMatrix.Forward * 30 * factor);
                            }
                            else
                            {
                                worldMatrix.Translation = position - SphereTree.Center -
                                    (worldMatrix.Forward * 14 * factor);
                            }

                            DieCollisionBottom = this.CollisionBone(1, 10f, objects3D);
                        }

                        //move up.
                        this.CheckTopCollision(elapsedTime, objects3D, -0.017f);

                        if (DieCollisionTop)
                        {
                            // Once the upper body touches, the legs bend by the tilt still missing
                            // from 90 degrees, capped at 0.8 or 0.6. Example: DieAngleDown 1.2
                            // gives 0.37.
                            if (DieSideways == 0)
                            {
                                AnimationManager.LegsRot =
                                    MathHelper.Clamp((MathHelper.Pi / 2) - DieAngleDown, 0, 0.8f);
                            }
                            else
                            {
                                AnimationManager.LegsRot =
                                    MathHelper.Clamp((MathHelper.Pi / 2) - DieAngleDown, 0, 0.6f);
                            }
                        }
                        break;

                    //backward
                    case 1:
                        // Backward falls tilt back and shift along Forward until bone 0 touches.
                        // Then UpRot drops at 3 rad/s until the top capsule also touches.
                        if (!DieCollisionBottom)
                        {
                            this.CreateDieWorldMatrix(factor, elapsedSeconds, -1f);
                            worldMatrix.Translation = position - SphereTree.Center +
                                (worldMatrix.Forward * 10 * factor);

                            DieCollisionBottom = this.CollisionBone(0, 10f, objects3D);
                        }
                        else if (!DieCollisionTop)
                        {
                            AnimationManager.UpRot -= elapsedSeconds * 3f;
                        }

                        //move up.
                        this.CheckTopCollision(elapsedTime, objects3D, 0.017f);
                        this.CheckLegsCollision(elapsedTime, objects3D, 3f, -0.010f);
                        break;
                }
            }

            //set the bone rotations
            AnimationManager.Update(elapsedTime);
        }

        /// <summary>
        /// Runs the per-frame order: Brain timer, auto-turn, reload steps, heading and move
        /// direction, posing, sphere tree and collision, hand blocking, then the final translation.
        /// The sphere tree is updated while worldMatrix is still rotation only.
        /// </summary>
        public void EndUpdate(GameTime gameTime, XObjectPool objects3D)
        {
            float elapsedSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Brain is true for only the frame in which the timer wrapped. The next call clears it
            // first.
            if (Brain == true)
            {
                Brain = false;
            }

            ElapsedTime += elapsedSeconds;
            if (ElapsedTime > MaxElapsedTime)
            {
                ElapsedTime = 0f;
                Brain = true;
            }

            if (AutoTurn)
            {
                this.UpdateAutoTurn(gameTime.ElapsedGameTime);
            }

            if (loading)
            {
                this.UpdateLoading();
            }

            worldMatrix = Matrix.CreateRotationY(Yaw + YawAngle);
            // moveVector follows Strafe: 0 uses the facing direction, 1 the right side and any
            // other value the left. FireProjectile uses it for smoke drift.
            if (Strafe == 0)
            {
                moveVector = worldMatrix.Forward;
            }
            else if (Strafe == 1)
            {
                moveVector = worldMatrix.Right;
            }
            else
            {
                moveVector = worldMatrix.Left;
            }

            this.AnimationManager.UpRot = this.YawAngle;
            this.AnimationManager.Update(gameTime.ElapsedGameTime);

            SphereTree.UpdateBipedTree(AnimationManager, BoneScale, ref worldMatrix);
            this.CheckCollision(gameTime, objects3D);

            //blocks

            if (AnimationManager.ArmAnimation[0] != BipedArmAnimation.Idle)
            {
                if (SphereTree.Spheres[2].Collision)
                {
                    UnblockHand(0, -elapsedSeconds * 4f);
                }
                else
                {
                    if (AnimationManager.HandBlockedRot[0] < 0f)
                    {
                        UnblockHand(0, elapsedSeconds * 4f);
                    }
                }
            }

            if (AnimationManager.ArmAnimation[1] != BipedArmAnimation.Idle)
            {
                if (SphereTree.Spheres[3].Collision)
                {
                    UnblockHand(1, -elapsedSeconds * 4f);
                }
                else
                {
                    if (AnimationManager.HandBlockedRot[1] < 0f)
                    {
                        UnblockHand(1, elapsedSeconds * 4f);
                    }
                }
            }

            //position

            worldMatrix.Translation = position - SphereTree.Center;
            CreateWsBox(10f, new Vector3(100f));
        }

        public override sealed void Draw(ref Matrix viewProj, int technique)
        {
            //render hat and guns
            if (Hat != null)
            {
                Hat.Render(ref viewProj, technique);
            }

            if (GunRight != null)
            {
                GunRight.Render(ref viewProj, technique);
            }

            if (GunLeft != null)
            {
                GunLeft.Render(ref viewProj, technique);
            }

            //render gunman
            AnimationManager.SkinTransforms.CopyTo(boneTransforms, 0);
            for (int i = 0; i < 45; i++)
            {
                boneTransforms[i] = boneTransforms[i] * this.BoneScale[i];
            }

            //render segment parts
            for (int i = 0; i < SphereTree.Visuals.Length; i++)
            {
                ModelMesh mesh = this.model.Meshes[this.SphereTree.Visuals[i].MeshIndex];

                foreach (XSkinnedEffect effect in mesh.Effects)
                {
                    // The mesh effects are shared with the alpha overload, which leaves its alpha
                    // set, so this path puts it back to 1.
                    if (effect.Alpha != 1)
                    {
                        effect.Alpha = 1;
                    }

                    effect.SetTechnique(ref worldMatrix, ref viewProj, technique);

                    if (boneTransforms != null)
                    {
                        effect.SetBoneTransforms(boneTransforms);
                    }
                }

                mesh.Draw();
            }
        }

        public void Draw(ref Matrix viewProj, int technique, float alpha)
        {
            //render hat and guns
            if (Hat != null)
            {
                Hat.Render(ref viewProj, technique, alpha);
            }

            if (GunRight != null)
            {
                GunRight.Render(ref viewProj, technique, alpha);
            }

            if (GunLeft != null)
            {
                GunLeft.Render(ref viewProj, technique, alpha);
            }

            //render gunman
            AnimationManager.SkinTransforms.CopyTo(boneTransforms, 0);
            for (int i = 0; i < 45; i++)
            {
                boneTransforms[i] = boneTransforms[i] * this.BoneScale[i];
            }

            //render segment parts
            for (int i = 0; i < SphereTree.Visuals.Length; i++)
            {
                ModelMesh mesh = this.model.Meshes[this.SphereTree.Visuals[i].MeshIndex];

                foreach (XSkinnedEffect effect in mesh.Effects)
                {
                    // Alpha is left on the shared effects after drawing. The other Draw overload
                    // resets it.
                    effect.Alpha = alpha;

                    effect.SetTechnique(ref worldMatrix, ref viewProj, technique);

                    if (boneTransforms != null)
                    {
                        effect.SetBoneTransforms(boneTransforms);
                    }
                }

                mesh.Draw();
            }
        }
    }
}
