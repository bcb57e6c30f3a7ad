/*
 * Static helpers for axis-aligned boxes: one grows a box to enclose another, one builds a box from
 * a set of points, and one tests overlap while ignoring height. The union methods change the first
 * box in place through ref, so the caller's variable is updated; the second box is only read.
 */
using Microsoft.Xna.Framework;

namespace XnaGame {
    public static class BoundingBoxEx {
        public static void Union(ref BoundingBox bb, ref BoundingBox bbu) {
            if (bbu.Min.X < bb.Min.X) {
                bb.Min.X = bbu.Min.X;
            }
            if (bbu.Min.Y < bb.Min.Y) {
                bb.Min.Y = bbu.Min.Y;
            }
            if (bbu.Min.Z < bb.Min.Z) {
                bb.Min.Z = bbu.Min.Z;
            }
            if (bbu.Max.X > bb.Max.X) {
                bb.Max.X = bbu.Max.X;
            }
            if (bbu.Max.Y > bb.Max.Y) {
                bb.Max.Y = bbu.Max.Y;
            }
            if (bbu.Max.Z > bb.Max.Z) {
                bb.Max.Z = bbu.Max.Z;
            }
        }

        /// <summary>
        /// A box whose six coordinates are all zero counts as unset, and it is replaced by a copy
        /// of bbu. Any other box is merged with bbu, so a zeroed box can start an accumulation.
        /// </summary>
        public static void UnionEmpty(ref BoundingBox bb, ref BoundingBox bbu) {
            if (bb.Min.X == 0 && bb.Min.Y == 0 && bb.Min.Z == 0 && bb.Max.X == 0 && bb.Max.Y == 0 && bb.Max.Z == 0) {
                bb.Min = bbu.Min;
                bb.Max = bbu.Max;
                return;
            }
            Union(ref bb, ref bbu);
        }

        /// <summary>
        /// Needs at least one point, because corners[0] seeds both corners, so an empty array
        /// throws. Example: (1,5,0) and (3,2,-1) give Min (1,2,-1) and Max (3,5,0).
        /// </summary>
        public static void FromPoints(Vector3[] corners, out BoundingBox bb) {
            bb.Min = corners[0];
            bb.Max = corners[0];
            for (int i = 1; i < corners.Length; i++) {
                if (corners[i].X < bb.Min.X) {
                    bb.Min.X = corners[i].X;
                }
                if (corners[i].Y < bb.Min.Y) {
                    bb.Min.Y = corners[i].Y;
                }
                if (corners[i].Z < bb.Min.Z) {
                    bb.Min.Z = corners[i].Z;
                }
                if (corners[i].X > bb.Max.X) {
                    bb.Max.X = corners[i].X;
                }
                if (corners[i].Y > bb.Max.Y) {
                    bb.Max.Y = corners[i].Y;
                }
                if (corners[i].Z > bb.Max.Z) {
                    bb.Max.Z = corners[i].Z;
                }
            }
        }

        public static bool IntersectsXZ(ref BoundingBox bb1, ref BoundingBox bb2) {
            if (bb2.Min.X > bb1.Max.X) {
                return false;
            }
            if (bb2.Max.X < bb1.Min.X) {
                return false;
            }
            if (bb2.Min.Z > bb1.Max.Z) {
                return false;
            }
            if (bb2.Max.Z < bb1.Min.Z) {
                return false;
            }
            
            // Boxes whose edges just touch still pass, because each test uses a strict comparison.
            return true;
        }
    }
}
