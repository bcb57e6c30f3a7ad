/*
 * Segment tests for a moving point. One tests against a vertical cylinder and feeds the
 * nearest-hit record in CollisionManager.CData. Two test against a box and only answer yes or no.
 */
using Microsoft.Xna.Framework;

namespace XnaGame {
    public class CollisionRay {
        public static bool IZCylinder(Vector3 position, Vector3 velocity, Vector3 C2, Vector3 D2, float R2) {
            Vector3 dirNorm = Vector3.Normalize(velocity);
            // determine the wallpoint in front of the sphere
            float distance = CollisionHelper.RayIZCylinderIntersection(position, dirNorm, C2, R2);
            if (distance < 0f || distance > velocity.Length()) {
                return false;
            }
            // Unlike the sphere tests, the recorded point is the ray hit itself, with no radius
            // offset applied.
            var col = position + dirNorm * distance;
            Vector3 top = C2 + D2;
            Vector3 bottom = C2 - D2;
            if (col.Y < bottom.Y || col.Y > top.Y)
                return false;
            if (!CollisionManager.CData.collisionFound || (distance < CollisionManager.CData.nearestDistance)) {
                CollisionManager.CData.nearestDistance  = distance;
                CollisionManager.CData.intersectionPoint= col;
                CollisionManager.CData.collisionFound   = true;
                return true;
            }
            return false;
        }

        public static bool BoundingBox(ref Ray ray, float rayLength, ref BoundingBox boundingBox) {
            float? result;
            // The returned distance is measured in units of ray.Direction. It can only be compared
            // with rayLength when the direction has unit length, as it does in the overload below.
            ray.Intersects(ref boundingBox, out result);
            if (!result.HasValue) {
                return false;
            }
            var distance = result.Value;
            if (distance > rayLength) {
                return false;
            }
            return true;
        }

        public static bool BoundingBox(ref Vector3 start, ref Vector3 end, ref BoundingBox bb) {
            Vector3 dir = end - start;
            Ray ray = new Ray(start, Vector3.Normalize(dir));
            float rayLength = dir.Length();
            return BoundingBox(ref ray, rayLength, ref bb);
        }

    }
}
