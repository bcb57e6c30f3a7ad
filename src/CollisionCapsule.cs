/*
 * Tests one upright capsule moving by velocity against a still one, each given by two end points
 * and a radius, and records the hit in the shared CollisionManager.CData. An overlap that already
 * exists on the XZ plane is handled first. Otherwise the move is swept against a vertical cylinder
 * whose radius is the sum of the two radii. In both paths, when one capsule lies wholly past the
 * other in height, the check falls back to a sphere sweep between the facing ends. sphereIndex is
 * set to 1 when the B1 end was tested and to 0 otherwise.
 */
using Microsoft.Xna.Framework;

namespace XnaGame {
    public class CollisionCapsule {
        public static bool Capsule(Vector3 A1, Vector3 B1, float R1, Vector3 velocity, Vector3 A2, Vector3 B2, float R2) {
            // Are we too close?
            var cA1 = A1; cA1.Y = 0;
            var cA2 = A2; cA2.Y = 0;
            // Squared horizontal distance between the A ends. With R1 10 and R2 20 the limit is
            // 900, so ends 25 apart (625) already overlap.
            float distance = Vector3.DistanceSquared(cA1, cA2);
            if (distance < (R1 + R2) * (R1 + R2)) {
                // Too close.  First, see if we're kinda above or below the cylinder.  If we are, just call it a sphere collision
                if (B1.Y < A2.Y) {
                    if (CollisionSphere.Sphere(B1, velocity, R1, A2, R2)) {
                        CollisionManager.CData.sphereIndex = 1;
                        return true;
                    }
                }
                else if (A1.Y > B2.Y) {
                    if (CollisionSphere.Sphere(A1, velocity, R1, B2, R2)) {
                        CollisionManager.CData.sphereIndex = 0;
                        return true;
                    }
                }
                else {
                    var sideA2 = A2;
                    sideA2.Y = A1.Y;
                    Vector3 sideContactPoint = A1 + Vector3.Normalize(sideA2 - A1) * R1;
                    // This side contact replaces any recorded hit without comparing distances. Its
                    // distance is zero because no movement is needed to touch.
                    CollisionManager.CData.nearestDistance = 0;
                    CollisionManager.CData.intersectionPoint = sideContactPoint;
                    CollisionManager.CData.collisionFound = true;
                    CollisionManager.CData.sphereIndex = 0;
                    return true;
                }
            }
            var dirNorm = Vector3.Normalize(velocity);
            // determine the wallpoint in front of the sphere
            distance = CollisionHelper.RayIZCylinderIntersection(A1, dirNorm, A2, R1 + R2);
            if (distance < 0f || distance > velocity.Length()) {
                return false;
            }
            var bottom = A1 + dirNorm * distance;
            // top keeps the capsule's own offset from A1 to B1, placed at the swept hit position.
            var top = bottom + B1 - A1;

            if (top.Y < A2.Y) {
                if (!CollisionSphere.Sphere(B1, velocity, R1, A2, R2)) return false;
                CollisionManager.CData.sphereIndex = 1;
                return true;
            }
            if (bottom.Y > B2.Y) {
                if (!CollisionSphere.Sphere(A1, velocity, R1, B2, R2)) return false;
                CollisionManager.CData.sphereIndex = 0;
                return true;
            }

            var tempA2 = A2;
            tempA2.Y = bottom.Y;
            Vector3 contactPoint = bottom + Vector3.Normalize(tempA2 - bottom) * R1;
            if (!CollisionManager.CData.collisionFound || (distance < CollisionManager.CData.nearestDistance)) {
                CollisionManager.CData.nearestDistance = distance;
                CollisionManager.CData.intersectionPoint = contactPoint;
                CollisionManager.CData.collisionFound = true;
                CollisionManager.CData.sphereIndex = 0;
                return true;
            }

            return false;
        }
    }
}
