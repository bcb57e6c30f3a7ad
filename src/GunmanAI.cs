/*
 * Runs a computer-controlled gunman each frame. When Brain is set, Update picks the nearest
 * visible candidate among the first four pool entries. With a target, the gunman approaches until
 * it is inside a preferred distance set by Aggressivity, draws its guns once, aims and fires at
 * random. Without a target, it turns toward any Shooter and walks to where the last target was
 * seen. CalculatePositionToGo, CheckStrafe and Dodge plan moves by filling DesiredGo,
 * WayPoint[0..1], WayPointStep and a strafe direction, and UpdateMoving then counts WayPointStep
 * down to 0. Every probe reports through the shared CollisionManager.CData, so each result must be
 * read before the next collision call overwrites it.
 */
using System;
using Microsoft.Xna.Framework;
using XLibrary;

namespace XnaGame
{
    public class GunmanAI : Gunman
    {
        /// <summary>
        /// Squared-distance margin of 300 units. An idle gunman starts approaching only beyond
        /// MinDist2Target plus this margin; with Aggressivity 0 that is 1090000, about 1044 units.
        /// </summary>
        const float Dist2Delta = 90000f;
        /// <summary>
        /// Squared limit of about 1581 units, compared against the horizontal squared distance to
        /// the target before firing.
        /// </summary>
        const float MAXDistToFire = 2500000f;

        /// <summary>
        /// Stays true until a target is first handled, so Unholster runs only once per gunman.
        /// </summary>
        bool GunsInHolsters = true;

        int Aggressivity;
        float Dist2Target;
        float MinDist2Target;
        /// <summary>
        /// True for one frame after Update started an approach that UpdateMoving cancelled in the
        /// same frame. While true, Fire may run beyond MAXDistToFire.
        /// </summary>
        bool Blocked;
        /// <summary>
        /// Last target seen by SelectTarget. Cleared once Update has sent the gunman toward
        /// lastTargetPosition, so that walk is planned only once.
        /// </summary>
        public XObject lastTarget;
        Vector3 lastTargetPosition = Vector3.Zero;
        /// <summary>
        /// Point the gunman faces with LookAt when it reaches its final waypoint.
        /// </summary>
        Vector3 lastTargetPositionToLook = Vector3.Zero;
  
        
        public GunmanAI(int index, Microsoft.Xna.Framework.Graphics.Model model, ModelAnimationData animationData)
            : base(index, model, animationData)
        {
            // Aggressivity is 0 to 5. The preferred distance is (8-A)*125, squared for comparison.
            // For example, A=0 gives 1000 units, or 1000000 squared.
            Aggressivity = Helper.Random.Next(6);
            MinDist2Target = (8-Aggressivity) * 125;
            MinDist2Target *= MinDist2Target;
        }

        /// <summary>
        /// Keeps enabled entries among pool items 0..3 that lie within 60 degrees of the aim
        /// direction. It casts a ray toward each one and keeps the nearest accepted hit below the
        /// running limit, which starts at 10000. Target is reset first, so it stays null whenever
        /// no candidate qualifies.
        /// </summary>
        void SelectTarget(XObjectPool objects3D)
        {
            float tviewAngle = MathHelper.ToRadians(60);
            float tDistance = 100 * 100;

            // Facing angle that includes the head turn, wrapped to -pi..pi; AimDirection is the
            // horizontal unit vector for it.
            float tRot = MathHelper.WrapAngle(this.Yaw - this.AnimationManager.HeadRot + MathHelper.Pi);
            AimDirection = new Vector3((float)Math.Sin(tRot), 0.0f, (float)Math.Cos(tRot));

            bool gunmanTarget = false;
            Target = null;

            for (int i = 0; i < 4; i++)
            {
                if(objects3D.Item[i] != null && objects3D.Item[i].Enabled)
                {
                    Vector3 difference = objects3D.Item[i].Position - position;

                    float tAngle = XMath.VectorsAngle(AimDirection, difference);
                    if (tAngle > tviewAngle)
                    {
                        continue;
                    }

                    // The candidate index goes into CData.tag before the cast and is checked again
                    // in the acceptance test below.
                    CollisionManager.CData.tag = i;
                    Vector3 direction = Vector3.Normalize(difference);
                    CollisionDetection.RayLREx(this, ref position, 0.5f, ref direction, 100 * 100, objects3D, 0);

                    if (CollisionManager.CData.collisionFound)
                    {
                        if (CollisionManager.CData.xobject == objects3D.Item[i] || CollisionManager.CData.tag != -1)
                        {
                            if (CollisionManager.CData.nearestDistance < tDistance)
                            {
                                tDistance = CollisionManager.CData.nearestDistance;
                                Target = objects3D.Item[i];                                

                                // Tracks whether the current nearest accepted hit was another AI
                                // gunman; a later, nearer candidate overwrites it.
                                if (CollisionManager.CData.xobject is GunmanAI)
                                {
                                    gunmanTarget = true;
                                }
                                else
                                {
                                    gunmanTarget = false;
                                }
                            }
                        }
                    }
                }
            }

            if (Target != null)
            {
                // Sidesteps only when the chosen target is an AI gunman and this gunman is neither
                // turning nor moving.
                if (gunmanTarget)
                {                    
                    lastTargetPosition = Target.Position;

                    if (!(AutoTurn || AutoMove))
                    {
                        this.Dodge(ref lastTargetPosition, objects3D);
                    }
                }
            }
        }

        /// <summary>
        /// Sweeps a shape of size 45 from source to destination. Returns true when something blocks
        /// the way, and CData.nearestDistance then holds the hit distance.
        /// </summary>
        bool CheckGo(ref Vector3 source, ref Vector3 destination, XObjectPool objects3D)
        {
            float tlength;
            Vector3.Distance(ref destination, ref source, out tlength);
            Vector3 tNormal = Vector3.Normalize(destination - source);

            CollisionDetection.XSObject(this, ref source, 45, tNormal*tlength, objects3D);                       
            if (CollisionManager.CData.collisionFound)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same test as CheckGo, but through XSObjectRay. Callers use it for lines of sight and for
        /// paths from a side point.
        /// </summary>
        bool CheckGoRay(ref Vector3 source, ref Vector3 destination, XObjectPool objects3D)
        {
            float tlength;
            Vector3.Distance(ref destination, ref source, out tlength);
            Vector3 tNormal = Vector3.Normalize(destination - source);

            CollisionDetection.XSObjectRay(this, ref source, 45, tNormal*tlength, objects3D);                       
            if (CollisionManager.CData.collisionFound)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tries a 100-unit sidestep to the right and then to the left. A side wins only if the
        /// sidestep itself is clear and the line from that side point to destination is clear. On
        /// success, WayPoint[1] holds the current position and WayPointStep is 1, so UpdateMoving
        /// strafes first and then walks to WayPoint[0]. Returns 1 for right, -1 for left, 0 for
        /// neither.
        /// </summary>
        int CheckStrafe(ref Vector3 right, ref Vector3 destination, XObjectPool objects3D)
        {
            Vector3 tpt = this.position + right*100;
            if (!CheckGo(ref this.position, ref tpt, objects3D))
            {
                if(!CheckGoRay(ref tpt, ref destination, objects3D))
                {
                    this.WayPoint[1] = this.position;
                    this.WayPointStep = 1; 
                    return 1;
                }
            }

            tpt = this.position - right*100;
            if (!CheckGo(ref this.position, ref tpt, objects3D))
            {
                if(!CheckGoRay(ref tpt, ref destination, objects3D))
                {
                    this.WayPoint[1] = this.position;
                    this.WayPointStep = 1;
                    return -1;
                }
            }

            return 0;
        }

        /// <summary>
        /// Heads straight for destination if that path is clear. Otherwise it tries destination
        /// shifted 100 units right, then 100 units left, then a strafe. If all of these fail, it
        /// walks straight but stops 80 units short of the hit. Example: a hit at 300 puts the
        /// waypoint 220 along the path, and a hit at 50 keeps 50. Move is always called at the end.
        /// </summary>
        void CalculatePositionToGo(ref Vector3 destination, XObjectPool objects3D)
        {
            this.DesiredGo = destination;
            this.WayPoint[0] = destination;
            this.WayPointStep = 0;
            int strafe = 0;

            if (CheckGo(ref this.position, ref destination, objects3D))
            {
                // Read now, because the CheckGo calls below overwrite CData.
                float length = CollisionManager.CData.nearestDistance;
                Vector3 normal = Vector3.Normalize(destination - position);
                // Horizontal vector perpendicular to the walking direction, used for the 100-unit
                // side offsets.
                Vector3 right = Vector3.Cross(normal, Vector3.Up);

                this.WayPoint[0] = destination + right*100;
                if (CheckGo(ref this.position, ref this.WayPoint[0], objects3D))
                {
                    this.WayPoint[0] = destination - right*100;
                    if (CheckGo(ref this.position, ref this.WayPoint[0], objects3D))
                    {
                        strafe = CheckStrafe(ref right, ref destination, objects3D);
                        if (strafe == 0)
                        {
                            if (length > 80f) 
                                length -= 80f;
                            this.WayPoint[0] = position + normal*length;
                        }
                    }
                }
            }

            Move(strafe);
        }

        /// <summary>
        /// Picks a random side and falls back to the other side, giving up when both 100-unit
        /// sidesteps are blocked. On success it strafes away from the current position, held in
        /// WayPoint[1], and then walks toward destination, held in WayPoint[0].
        /// </summary>
        void Dodge(ref Vector3 destination, XObjectPool objects3D)
        {
            Vector3 dodgeVector = Vector3.Normalize(destination - position);
            Vector3 right = Vector3.Cross(dodgeVector, Vector3.Up);

            int dodgeDir = 1;
            if (Helper.Random.Next(2) == 0)
                dodgeDir = -1;
            Vector3 tpt = this.position + right*100*dodgeDir;

            if (CheckGo(ref this.position, ref tpt, objects3D))
            {
                dodgeDir = -dodgeDir;
                tpt = this.position + right*100*dodgeDir;
                if (CheckGo(ref this.position, ref tpt, objects3D))
                {
                    dodgeDir = 0;
                }
            }

            if (dodgeDir != 0)
            {
                this.DesiredGo = destination;
                this.WayPoint[0] = destination;
                this.WayPoint[1] = this.position;
                this.WayPointStep = 1;
                Move(dodgeDir);
            }
        }

        /// <summary>
        /// Reacts to a shot fired by emitter, whose Target must not be null. If that target is in
        /// clear line of sight, it becomes Shooter. Otherwise the method steps from the target
        /// toward the emitter up to five times and walks to the first point with a clear line. Each
        /// step is 100 units, or a fifth of the gap when the gap is over 500. Example: a gap of
        /// 1000 gives steps of 200, and the fifth point lands on the emitter.
        /// </summary>
        public void CalculatePathSoundEmitter(Gunman emitter, XObjectPool objects3D)
        {            
            Vector3 tpoint = emitter.Target.Position;
            if (!CheckGoRay(ref this.position, ref tpoint, objects3D))
            {
                Shooter = emitter.Target;
                return;
            }
             
            Vector3 soundpoint = emitter.Position - tpoint;        
            Vector3 normal;
            Vector3.Normalize(ref soundpoint, out normal);
            float tLength = soundpoint.Length();
            float stepLength = 100;
            if(tLength > 500f)
            {
                stepLength = tLength/5;
            }

            normal *= stepLength;
            int c;
            for(c=0; c<5; c++)
            {
                tpoint += normal;
                if (!CheckGoRay(ref this.position, ref tpoint, objects3D))
                {
                    DesiredGo = tpoint;
                    WayPoint[0] = tpoint;
                    WayPointStep = 0;
                    Move(0);
                    return;
                }
            }

            // If every sampled point is blocked, Shooter is set only when the target lies more
            // than 20 degrees off the forward direction, so that Update turns toward it.
            float tAccuracy = MathHelper.ToRadians(20);
            if (XMath.VectorsAngle(worldMatrix.Forward, emitter.Target.Position - position) <= tAccuracy)
                return;

            Shooter = emitter.Target;
        }

        /// <summary>
        /// Restarts the leg animation only when it differs from the current one, so repeated calls
        /// do not reset the cycle.
        /// </summary>
        void Move(int direction)
        {
            this.Strafe = direction;
            this.AutoMove = true;
            if (this.Strafe == 0)
            {
                if (this.AnimationManager.LegsAnimation != BipedLegsAnimation.Walk)
                {
                    this.AnimationManager.Walk(dexterity);
                }
            }
            else
            {
                if (this.AnimationManager.LegsAnimation != BipedLegsAnimation.Strafe)
                {
                    this.AnimationManager.Strafe(dexterity);
                }
            }
        }

        void Stop()
        {
            this.Strafe = 0;
            this.speed = 0;
            this.AnimationManager.Stop();
            this.AutoMove = false;
        }

        /// <summary>
        /// Turns only the head when the target is within 1.4 radians (about 80 degrees) either
        /// side; beyond that, the whole body turns through TurnTowards.
        /// </summary>
        void LookAt(Vector3 destination)
        {
            float tYaw = XMath.VectorYaw(destination - position);
            float tAngle = -MathHelper.WrapAngle(tYaw - this.Yaw);

            if (tAngle > -1.4f && tAngle < 1.4f)
            {
                this.AnimationManager.desiredHeadAngle = tAngle;
                return;
            }

            TurnTowards(tYaw);
        }

        void Fire()
        {
            // dexterity*6 is clamped to 5..10, so tRand is 2..7. Each frame has a 1-in-tRand chance
            // to shoot: 1 in 2 at high dexterity, 1 in 7 at low.
            int tRand = 12 - (int)MathHelper.Clamp(dexterity*6, 5, 10);

            if (Helper.Random.Next(tRand) != 0)
                return;

            // Each hand fires only while its arm is in the Aim pose, so both guns can fire in the
            // same frame.
            if (this.AnimationManager.ArmAnimation[0] == BipedArmAnimation.Aim)
            {
                this.AnimationManager.Fire(0, this.GunAmmo[0]);
            }
            if (this.AnimationManager.ArmAnimation[1] == BipedArmAnimation.Aim)
            {
                this.AnimationManager.Fire(1, this.GunAmmo[1]);
            }
        }

        /// <summary>
        /// Uses the horizontal squared distance to the current waypoint. While strafing, that
        /// waypoint is the start point, so 10000 minus the distance drops below 400 after about 98
        /// of the 100 units. Walking then resumes toward WayPoint[0]. At step 0, the gunman stops
        /// within 20 units and faces lastTargetPositionToLook. Until then it keeps aiming at
        /// WayPoint[0] and eases its speed toward dexterity*200 when walking or dexterity*50 when
        /// strafing.
        /// </summary>
        void UpdateMoving(float elapsedSeconds, XObjectPool objects3D)
        {
            float distance = Vector2.DistanceSquared(new Vector2(WayPoint[WayPointStep].X, WayPoint[WayPointStep].Z), new Vector2(position.X, position.Z));
            if (Strafe != 0)
                distance = 10000-distance;

            if (distance < 400f)
            {
                if (WayPointStep == 0)
                {
                    Stop();
                    LookAt(lastTargetPositionToLook);                    
                }
                else
                {
                    WayPointStep--;
                    if (Strafe != 0)
                        Move(0);
                }
            }
            else
            {
                AimToPosition(WayPoint[0], elapsedSeconds);
                float tspeed = dexterity;
                if (Strafe == 0)
                    tspeed = tspeed * 200f;
                else
                    tspeed = tspeed * 50f;

                if (tspeed != this.speed)
                    Helper.UpdateFactor(ref this.speed, tspeed, this.Acceleration, elapsedSeconds);
            }

            if (Strafe == 0)
            {
                // When walking, a 30-unit sphere is swept 50 units along moveVector, and any hit
                // stops the gunman.
                CollisionDetection.Sphere(this, ref this.position, 30f, this.moveVector * 50, objects3D);
                if (CollisionManager.CData.collisionFound)
                {
                    this.Stop();
                }
            }
        }

        /// <summary>
        /// Order of each frame: death handling, reload, target selection, behaviour, movement, then
        /// EndUpdate. Every path returns false.
        /// </summary>
        public override bool Update(Microsoft.Xna.Framework.GameTime gameTime, XObjectPool objects3D)
        {
            // A dying gunman runs only DieUpdate and skips EndUpdate.
            if (AnimationManager.LegsAnimation == BipedLegsAnimation.Die)
            {
                DieUpdate(gameTime, objects3D);
                return false;
            }

            float elapsedSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Reloads only when both guns are empty.
            if (this.GunAmmo[0] == 0 && this.GunAmmo[1] == 0)
            {
                this.Reload();
            }
            
            if (this.Brain)
            {
                this.SelectTarget(objects3D);
                if (Target != null)
                {
                    lastTarget = Target;
                    lastTargetPosition = Target.Position;
                }
            }

            bool dodge = false;
            // With no target this frame, the gunman turns toward any Shooter. Unless it is already
            // turning, it also plans one walk to the last seen target position.
            if (this.Target == null)
            {
                if (Shooter != null)
                {
                    this.TurnTowards(XMath.VectorYaw(Shooter.Position - position));
                }

                if(!AutoTurn && lastTarget != null)
                {
                    lastTargetPositionToLook = lastTarget.Position;
                    this.CalculatePositionToGo(ref lastTargetPosition, objects3D);
                    lastTarget = null;
                }
            }
            else if (!AutoTurn)
            {
                Dist2Target = Vector2.DistanceSquared(new Vector2(Target.Position.X, Target.Position.Z), new Vector2(position.X, position.Z));

                // While moving, the final waypoint follows the live target, and walking (not
                // strafing) stops inside the preferred distance. Example: Aggressivity 5 gives 375
                // units (140625 squared).
                if (AutoMove)
                {
                    this.WayPoint[0] = Target.Position;
                    if(Strafe == 0 && Dist2Target < MinDist2Target)
                    {
                        Stop();
                    }
                }
                else if (Dist2Target > MinDist2Target + Dist2Delta)
                {
                    dodge = true;
                    WayPoint[0] = Target.Position;
                    this.CalculatePositionToGo(ref WayPoint[0], objects3D);
                }

                if (GunsInHolsters)
                {
                    GunsInHolsters = false;
                    Unholster();
                }

                if (AimToPosition(Target.Position, elapsedSeconds))
                {
                    if (!loading)
                    {
                        // Fires only within MAXDistToFire, unless Blocked or the pool's Render
                        // flag for this gunman's index is set.
                        if (Dist2Target < MAXDistToFire || Blocked || objects3D.Render[this.index])
                        {
                            Fire();
                        }
                    }
                }
            }

            if (AutoMove)
            {
                UpdateMoving(elapsedSeconds, objects3D);
            }

            // Cleared every frame, so Shooter affects turning only if CalculatePathSoundEmitter
            // sets it again before the next Update.
            Shooter = null;
            if (dodge && (!AutoMove))
                Blocked = true;
            else
                Blocked = false;

            EndUpdate(gameTime, objects3D);
            return false;
        }
    }
}
