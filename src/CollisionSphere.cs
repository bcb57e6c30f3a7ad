/*
 * Swept collision tests for a sphere moving by a velocity vector, against another sphere, an
 * upright cylinder and a triangle. Each swept test finds how far along the move contact starts. It
 * writes that to the shared CollisionManager.CData only when no hit is recorded yet or the new one
 * is nearer, so calls over many objects leave the nearest contact there. A true result therefore
 * means the record was replaced. TriangleD is a plain overlap check at the end of the move and
 * never touches CData.
 */
using System;
using Microsoft.Xna.Framework;

namespace XnaGame {
    public class CollisionSphere {
        public static bool Sphere(Vector3 s1Position, Vector3 s1Velocity, float s1r, Vector3 s2Position, float s2r) 
        {
            Vector3 velocityN = Vector3.Normalize(s1Velocity);
            // determine the wallpoint in front of the sphere
            float distance = CollisionHelper.RaySphereIntersection(s1Position, velocityN, s2Position, s1r + s2r);
            // A negative distance is treated as no forward hit. A hit farther than the move length
            // is out of reach this step.
            if (distance < 0f || distance > s1Velocity.Length())
            {
                return false;
            }
            Vector3 wall = s1Position + velocityN * distance;
            // wall is the moving center at first touch. The contact point lies s1r from it toward
            // the other center, which puts it on the surface of both spheres.
            Vector3 contactPoint = wall + Vector3.Normalize(s2Position - wall) * s1r;
            if (!CollisionManager.CData.collisionFound || (distance < CollisionManager.CData.nearestDistance))
            {
                CollisionManager.CData.nearestDistance  = distance;
                CollisionManager.CData.intersectionPoint= contactPoint;
                CollisionManager.CData.collisionFound   = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Determine if a sphere and an IZ Cylinder are touching, and do a quick 'n dirty bounce
        /// Assume cylinder's height center is at 0, and it's overall height is Height
        /// </summary>
        /// <param name="position">center of sphere</param>
        /// <param name="radius">radius of sphere</param>
        /// <param name="velocity">direction and length of movement</param>
        /// <param name="C2">center of cylinder</param>
        /// <param name="D2">center to top and center to bottom</param>
        /// <param name="R2">cylinder radius</param>
        /// <returns>true if the sphere and cylinder collided</returns>
        public static bool IZCylinder(
            ref Vector3 position, float radius, 
            ref Vector3 velocity, ref Vector3 C2, ref Vector3 D2, float R2) 
        {
            Vector3 dirNorm = Vector3.Normalize(velocity);
            float distance = CollisionHelper.RayIZCylinderIntersection(position, dirNorm, C2, radius + R2);
            if (distance < 0f || distance > velocity.Length()) {
                return false;
            }
            Vector3 col = position + dirNorm*distance;

            // The height range is widened by the sphere radius at both ends. With C2.Y 0, D2.Y 50
            // and radius 10, hit heights from -60 to 60 are accepted.
            Vector3 rr = new Vector3(0, radius, 0);
            Vector3 top = C2 + D2 + rr;
            Vector3 bottom = C2 - D2 - rr;
            if (col.Y < bottom.Y || col.Y > top.Y) {
                return false;
            }
            // A copy of C2 is moved to the hit height; the caller's vector stays as it is.
            Vector3 flat = C2;
            flat.Y = col.Y;
            // The normal is horizontal because the flattened copy shares the hit height, so the
            // contact point sits one radius away on the sphere's side.
            Vector3 normal = Vector3.Normalize(flat - col);
            var contactPoint = col + normal * radius;
            if (!CollisionManager.CData.collisionFound || (distance < CollisionManager.CData.nearestDistance)) {
                CollisionManager.CData.nearestDistance = distance;
                CollisionManager.CData.intersectionPoint = contactPoint;
                CollisionManager.CData.collisionFound = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only the end position is checked. The sphere counts as touching when the triangle point
        /// nearest to position plus velocity lies closer than radius, compared in squared form so
        /// no square root is needed.
        /// </summary>
        public static bool TriangleD(Vector3 position, float radius, Vector3 velocity, TriangleData tvi, Vector3[] Vertex) {
            Vector3 p0 = Vertex[tvi.V0];
            Vector3 p1 = Vertex[tvi.V1];
            Vector3 p2 = Vertex[tvi.V2];
            Vector3 endPosition = position + velocity;
            Vector3 nearestPoint = CollisionHelper.NearestPointOnTriangle(endPosition, p0, p1, p2);
            return Vector3.DistanceSquared(endPosition, nearestPoint) < radius * radius;
        }

        /// <summary>
        /// Finds the earliest fraction t of velocity, from 0 to 1, at which the sphere touches the
        /// triangle. It tests the face interior first; if that misses, it looks for the earliest
        /// touch of any of the three corners or edges. Vertex indices come from tvi and index into
        /// the Vertex array.
        /// </summary>
        public static bool Triangle(ref Vector3 position, float radius, ref Vector3 velocity,
                                        TriangleData tvi, Vector3[] Vertex) {
            float t0, t1;
            var embedded = false;
            // With tvi.dotNV as the plane offset, this is the signed distance from the center to
            // the triangle's plane, scaled by the length of Normal. normDotVelocity is how much
            // that distance changes over a full step.
            float distToSphere = Vector3.Dot(position, tvi.Normal) + tvi.dotNV;
            float normDotVelocity = Vector3.Dot(tvi.Normal, velocity);
            // The sphere moves parallel to the plane, so it either never reaches the plane or
            // stays within radius of it for the whole step. The interval then spans 0 to 1, and
            // the face-interior test is skipped.
            if (normDotVelocity == 0.0f) {
                if (Math.Abs(distToSphere) >= radius) {
                    return false;
                }
                embedded = true;
                t0 = 0.0f;
                t1 = 1.0f;
            }
            else {
                // t0 and t1 are the fractions where the signed distance equals -radius and
                // +radius. Example: distance 5, radius 1 and normDotVelocity -10 give 0.6 and 0.4,
                // which are swapped to 0.4 and then 0.6.
                t0 = (-radius - distToSphere) / normDotVelocity;
                t1 = (radius - distToSphere) / normDotVelocity;
                if (t0 > t1) {
                    var temps = t1;
                    t1 = t0;
                    t0 = temps;
                }
                if (t0 > 1.0f || t1 < 0.0f) {
                    return false;
                }
                if (t0 < 0) t0 = 0;
                if (t1 < 0) t1 = 0;
                if (t0 > 1) t0 = 1;
                if (t1 > 1) t1 = 1;
            }
            var p0 = Vertex[tvi.V0];
            var p1 = Vertex[tvi.V1];
            var p2 = Vertex[tvi.V2];

            Vector3 colPoint = Vector3.Zero;
            var found = false;
            float t = 1.0f;
            Vector3 planePoint;
            if (!embedded) {
                // This is the point of the sphere nearest the plane, moved to time t0. If it falls
                // inside the triangle it is the first contact, and no corner or edge can come
                // earlier.
                planePoint = position - radius*tvi.Normal + t0*velocity;

                if (CollisionHelper.IsPointInTriangle(planePoint, p0, p1, p2)) {
                    found = true;
                    t = t0;
                    colPoint = planePoint;
                }
            }
            float a, b, c;
            Vector3 temp;
            if (!found) {
                float r = radius * radius;

                float velocitysquaredlength = velocity.LengthSquared();
                float newT = 0f;

                // Each corner test solves |position + t*velocity - p|² = radius² for t, where r
                // already holds the squared radius. a stays the squared speed for all three
                // corners.
                a = velocitysquaredlength;

                // P0 -- Sphere to ccw to tri edge
                b = 2.0f * Vector3.Dot(velocity, position - p0);
                temp = p0 - position;
                c = temp.LengthSquared() - r;

                // t is handed in as the bound for the root, so each later corner or edge replaces
                // the hit only when it comes earlier.
                if (CollisionHelper.QLowestRoot(a, b, c, t, ref newT)) {
                    t = newT;
                    found = true;
                    colPoint = p0;
                }
                // P1 -- Sphere to ccw to tri edge
                b = 2.0f * Vector3.Dot(velocity, position - p1);
                temp = p1 - position;
                c = temp.LengthSquared() - r;

                if (CollisionHelper.QLowestRoot(a, b, c, t, ref newT)) {
                    t = newT;
                    found = true;
                    colPoint = p1;
                }
                // P2 -- Sphere to ccw (??) to tri edge
                b = 2.0f * Vector3.Dot(velocity, position - p2);
                temp = p2 - position;
                c = temp.LengthSquared() - r;

                if (CollisionHelper.QLowestRoot(a, b, c, t, ref newT)) {
                    t = newT;
                    found = true;
                    colPoint = p2;
                }

                var edge = p1 - p0;
                var basePtoSphere = p0 - position;
                var edgesquaredlength = edge.LengthSquared();
                var edgedotVelocity = Vector3.Dot(edge, velocity);
                var edgedotBase = Vector3.Dot(edge, basePtoSphere);
                
                // Quadratic for the sphere touching the infinite line through the edge. edgeFraction
                // then checks that the contact falls within the segment, 0 to 1 along the edge.
                a = edgesquaredlength * -velocitysquaredlength + edgedotVelocity * edgedotVelocity;
                b = edgesquaredlength * (2.0f * Vector3.Dot(velocity, basePtoSphere))
                    - 2.0f * edgedotVelocity * edgedotBase;
                c = edgesquaredlength * (r - basePtoSphere.LengthSquared())
                    + edgedotBase * edgedotBase;
                if (CollisionHelper.QLowestRoot(a, b, c, t, ref newT)) {
                    // edgeFraction is where along the edge the touched point lies. Outside 0 to 1
                    // the sphere meets the line beyond the segment's ends, and the corner tests
                    // cover that case.
                    float edgeFraction = (edgedotVelocity * newT - edgedotBase) / edgesquaredlength;
                    if (edgeFraction >= 0.0f && edgeFraction <= 1.0f) {
                        t = newT;
                        found = true;
                        colPoint = p0 + edgeFraction * edge;
                    }
                }
                edge = p2 - p1;
                basePtoSphere = p1 - position;
                edgesquaredlength = edge.LengthSquared();
                edgedotVelocity = Vector3.Dot(edge, velocity);
                edgedotBase = Vector3.Dot(edge, basePtoSphere);

                a = edgesquaredlength * -velocitysquaredlength + edgedotVelocity * edgedotVelocity;
                b = edgesquaredlength * (2.0f * Vector3.Dot(velocity, basePtoSphere))
                    - 2.0f * edgedotVelocity * edgedotBase;
                c = edgesquaredlength * (r - basePtoSphere.LengthSquared())
                    + edgedotBase * edgedotBase;
                if (CollisionHelper.QLowestRoot(a, b, c, t, ref newT)) {
                    float edgeFraction = (edgedotVelocity * newT - edgedotBase) / edgesquaredlength;
                    if (edgeFraction >= 0.0f && edgeFraction <= 1.0f) {
                        t = newT;
                        found = true;
                        colPoint = p1 + edgeFraction * edge;

                    }
                }

                edge = p0 - p2;
                basePtoSphere = p2 - position;
                edgesquaredlength = edge.LengthSquared();
                edgedotVelocity = Vector3.Dot(edge, velocity);
                edgedotBase = Vector3.Dot(edge, basePtoSphere);

                a = edgesquaredlength * -velocitysquaredlength + edgedotVelocity * edgedotVelocity;
                b = edgesquaredlength * (2.0f * Vector3.Dot(velocity, basePtoSphere))
                    - 2.0f * edgedotVelocity * edgedotBase;
                c = edgesquaredlength * (r - basePtoSphere.LengthSquared())
                    + edgedotBase * edgedotBase;
                if (CollisionHelper.QLowestRoot(a, b, c, t, ref newT)) {
                    float edgeFraction = (edgedotVelocity * newT - edgedotBase) / edgesquaredlength;
                    if (edgeFraction >= 0.0f && edgeFraction <= 1.0f) {
                        t = newT;
                        found = true;
                        colPoint = p2 + edgeFraction * edge;
                    }
                }
            }
            if (found) {
                // t is a fraction of the move, so multiplying it by the velocity length gives a
                // world distance that compares with the other tests' ray distances. For example, t
                // 0.4 with a length of 10 records 4.
                float hitDistance = t*velocity.Length();
                if (!CollisionManager.CData.collisionFound || (hitDistance < CollisionManager.CData.nearestDistance)) 
                {
                    CollisionManager.CData.nearestDistance = hitDistance;
                    CollisionManager.CData.intersectionPoint = colPoint;
                    CollisionManager.CData.collisionFound = true;
                    return true;
                }
            }
            return false;
        }
    }
}
