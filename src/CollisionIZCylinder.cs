using Microsoft.Xna.Framework;

namespace XnaGame {
    public class CollisionIZCylinder {

        /// <summary>
        /// Moving vertical cylinder against a standing one. The radii are summed so that C1 can be
        /// swept as a ray. A hit is also allowed up to 0.2 above the top of the standing cylinder.
        /// </summary>
        public static bool IZCylinder(ref Vector3 C1, ref Vector3 D1, float R1, ref Vector3 velocity, ref Vector3 C2, ref Vector3 D2, float R2) {
            Vector3 dirNorm = Vector3.Normalize(velocity);
            // determine the wallpoint in front of the sphere
            float distance = CollisionHelper.RayIZCylinderIntersection(C1, dirNorm, C2, R1+R2);
            if (distance < 0f || distance > velocity.Length()) {
                return false;
            }
            Vector3 col = C1;
            if (distance > 0) {
                col += dirNorm * distance;
            }
            Vector3 top = col + D1;
            Vector3 bottom = col - D1;
            Vector3 acyltop = C2 + D2;
            Vector3 acylbot = C2 - D2;
            if (top.Y < acylbot.Y || bottom.Y > acyltop.Y+.2f) {
                return false;
            }
            // A copy of C2 is flattened to the hit height so the contact normal is horizontal; the
            // caller's vector stays as it is.
            Vector3 flat = C2;
            flat.Y = col.Y;
            var contactPoint = col + Vector3.Normalize(flat - col) * R1;
            if (!CollisionManager.CData.collisionFound || (distance < CollisionManager.CData.nearestDistance)) {
                CollisionManager.CData.nearestDistance = distance;
                CollisionManager.CData.intersectionPoint = contactPoint;
                CollisionManager.CData.collisionFound = true;
                return true;
            }
            return false;
        }
    }
}
