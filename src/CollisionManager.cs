using Microsoft.Xna.Framework;

namespace XnaGame
{
    public class CollisionManager
    {
        /// <summary>
        /// Gravity is in world units per second squared, downwards on Y.
        /// </summary>
        private static Vector3 Gravity = new Vector3(0.0f, -980.0f, 0.0f);
        private const float DistMIN = 0.005f; //menor distancia entre dos objetos
        private const float HDist = 0.1f;  //distance from moving XModel origin to floor
        public static CollisionData CData;
        public static HitData HData;

        #region Obtiene nueva posicion "pegada" al objeto xobject que evita la colision
        /// <summary>
        /// Obtiene la posicion donde despues de una colision xobject no deberia avanzar
        /// </summary>
        /// <param name="xobject"></param>
        /// <param name="position">posicion del xobject</param>
        /// <param name="velocity">velocidad de avance del xobject</param>
        /// <returns></returns>
        public static Vector3 CollideAndSlide(XObject xobject, Vector3 position,
            Vector3 velocity, XObjectPool objects3D)
        {
            // The detector writes its result into the shared CData, which the rest of this method
            // reads; position may be adjusted by reference.
            CollisionDetection.XMObject(xobject, ref position, velocity, objects3D);

            if (!CData.collisionFound)
                return position + velocity;

            BoundingSphereTree sphereTree = xobject.SphereTree;
            Vector3 newPosition;

            // Zero distance means the sphere already overlaps the surface; the object is pushed
            // out one unit along the direction from the contact point to the sphere centre.
            if (CData.nearestDistance == 0)
            {
                // Estamos "dentro" del plano.
                newPosition = position + sphereTree.Spheres[CData.sphereIndex].Position;

                // from intersection point to new position
                Vector3 planeNormal = newPosition - CData.intersectionPoint;
                planeNormal.Normalize();

                return position + planeNormal;
            }

            // se situa en el centro de la esfera que colisiona
            position += sphereTree.Spheres[CData.sphereIndex].Position;

            // generate the position of where the sphere wants to end up
            Vector3 endPosition = position + velocity;

            Vector3 newPositionOrigin = position;

            // Move the sphere to just short of the collision point to
            // avoid tunneling problems
            if (CData.nearestDistance >= DistMIN)
            {
                Vector3 velocityNorm = velocity;
                velocityNorm.Normalize();
                newPositionOrigin = position +
                    velocityNorm * (CData.nearestDistance - DistMIN);
                CData.intersectionPoint -= DistMIN * velocityNorm;
            }

            // determine the plane normal
            Vector3 newPositionVector = CData.intersectionPoint;
            // The sliding plane is taken as tangent at the contact point, with its normal pointing
            // from the contact to the sphere centre.
            Vector3 planeNormalVector = newPositionOrigin - CData.intersectionPoint;

            planeNormalVector.Normalize();

            // determine equation of the plane (A,B,C,D)
            // Ax + By + Cz + D = 0
            float d = -(planeNormalVector.X * newPositionVector.X +
                   planeNormalVector.Y * newPositionVector.Y +
                   planeNormalVector.Z * newPositionVector.Z);

            // determine distance of the end position from the plane
            float distanceFromPlane = Vector3.Dot(endPosition, planeNormalVector) + d;

            // determine the position where the intersecting sphere wants to go on
            // the plane
            Vector3 finalPosition = endPosition - distanceFromPlane * planeNormalVector;

            // we can now easily find the vector along which the motion
            // will now occur.

            Vector3 finalDestination = finalPosition - CData.intersectionPoint;

            newPositionOrigin -= sphereTree.Spheres[CData.sphereIndex].Position;

            // If the slide vector is very short then we can 
            // stop in the place where we are.

            if (finalDestination.Length() < DistMIN)
            {
                return newPositionOrigin;
            }

            // bound the recursion
            CData.RecursionDepth++;

            // Safety, only try 5 iterations
            if (CData.RecursionDepth > 5)
            {
                return newPositionOrigin;
            }

            return CollideAndSlide(xobject, newPositionOrigin, finalDestination, objects3D);
        }
        #endregion

        #region Añade gravedad al objeto xobject
        /// <summary>
        /// Obtiene la posicion del objeto xobject, si este no colisiona 
        /// con nada, le añade la velocidad de la gravedad.
        /// </summary>
        /// <param name="xobject"></param>
        /// <param name="elapsedSeconds"></param>
        /// <returns></returns>
        public static Vector3 AddGravity(XObject xobject, float elapsedSeconds, XObjectPool objects3D)
        {
            // Falling speed builds up across frames in gVelocity and resets only on landing.
            xobject.gVelocity += Gravity * elapsedSeconds;

            Vector3 position = xobject.Position;

            Vector3 deltaPosition = xobject.SphereTree.Center;
            float floorRadius = xobject.SphereTree.FloorRadius;

            // A floorRadius sphere is swept downward from the object origin with this frame's
            // fall.
            CollisionDetection.Sphere(xobject, ref position, floorRadius,
                -deltaPosition + xobject.gVelocity * elapsedSeconds, objects3D);

            if (CData.collisionFound)
            {
                // On landing the object is dropped by the hit distance, corrected for the sphere
                // radius and centre height, and left HDist above the floor.
                position.Y -= (CData.nearestDistance + floorRadius -
                              deltaPosition.Y - HDist);
                xobject.gVelocity = Vector3.Zero;
                return position;
            }

            position += xobject.gVelocity * elapsedSeconds;

            return position;
        }
        #endregion

        public static void ProjectileTest(XObject owner, ref Vector3 position, 
            float radius,
            ref Vector3 aimDirection, float range, XObjectPool objects3D)
        {
            // Do the test and record all information
            if (owner is GunmanHuman)
                CollisionDetection.RayLREx(owner, ref position, radius, ref aimDirection, range, objects3D,
                    0);
            else
                CollisionDetection.RayLREx(owner, ref position, radius, ref aimDirection, range, objects3D,
                    2);

            if (!CData.collisionFound)
            {
                HData.Hit = false;
                return;
            }

            // Check if human shooting to human, don't hit
            if (owner is GunmanHuman && CData.xobject is GunmanHuman)
            {
                HData.Hit = false;
                return;
            }

            Vector3 CPt = position + aimDirection * CData.nearestDistance;

            Vector3 Normal = Vector3.Normalize(CPt - CData.intersectionPoint);

            //Up is perpendicular to aimDirection and Normal
            Vector3 Up = Vector3.Cross(Vector3.Cross(Normal, aimDirection), Normal);

            if (Up == Vector3.Zero)
                Up = Vector3.Up;

            HData.Hit = true;
            if (CData.xobject.Mobile)
                HData.HitValue = -1; //hit human
            else
                HData.HitValue = CData.xobject.BoxTree.Volumes[CData.volumeBox].HitValue;
            HData.HitDistance = CData.nearestDistance;
            HData.HitPosition = CPt;
            HData.HitNormal = Normal;
            HData.HitUp = Up;
        }
    }
}
