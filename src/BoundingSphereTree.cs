/*
 * Approximates an object for collision with spheres tied to skeleton bones, an axis-aligned box
 * and a vertical cylinder radius. UpdateBipedTree rebuilds the sphere positions each frame and
 * stores them relative to Center, so callers add the object's position before testing or drawing
 * them. The check methods record the colliding sphere in CollisionManager.CData.sphereIndex, which
 * CollideAndSlide later uses to pick that sphere's offset.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XnaGame
{
    /// <summary>
    /// Offset is in the bone's local space. Position is the result of the last UpdateBipedTree,
    /// stored relative to the tree's Center.
    /// </summary>
    public struct SkinnedSphere
    {
        public Vector3 Position;
        public int BoneIndex;
        public float Radius;

        public Vector3 Offset;

        /// <summary>
        /// Cleared to false for every sphere on each UpdateBipedTree pass.
        /// </summary>
        public bool Collision;

        public SkinnedSphere(int boneIndex, float radius, Vector3 offset)
        {
            Position = Vector3.Zero;

            BoneIndex = boneIndex;
            Radius = radius;

            Offset = offset;

            Collision = false;
        }
    }

    public class BoundingSphereTree
    {
        //floorRadius: para añadir la gravedad
        public float FloorRadius = 20;

        //HitRadius: para proyectiles
        public float HitRadius = 30;

        //referente a la posicion de dc.Position
        public Vector3 Center;
        public Vector3 HalfExtent;

        //RCylinder + radio de los xobject linea cilindro
        public float RCylinder = 40;

        /// <summary>
        /// Not allocated by the constructor. Spheres must be assigned before UpdateBipedTree,
        /// CheckBoxTreePart or Draw, and Visuals before AddVisual.
        /// </summary>
        public SkinnedSphere[] Spheres;

        public VisualPart[] Visuals;
        
        public BoundingBox BoundingVolume;

        public BoundingSphereTree(Vector3 center,
            float hExtXZ, float hExtY)
        {
            Center = center;

            // The box is square in plan because X and Z share hExtXZ: hExtXZ 20 and hExtY 50 give
            // a 40 by 100 by 40 box.
            HalfExtent = new Vector3(hExtXZ, hExtY, hExtXZ);
        }

        public bool AddVisual(int index, Model model, string name)
        {
            // A negative mesh index means the model has no mesh matching name; the slot is left
            // untouched and false is returned.
            int meshIndex = Helper.MeshName(model, name);
            if (meshIndex >= 0)
            {
                Visuals[index] = new VisualPart(meshIndex, false);
                return true;
            }
            return false;
        }

        public void UpdatePosition(ref Vector3 position)
        {
            // The box is centered on position itself, not shifted by Center.
            BoundingVolume.Min = position - HalfExtent;
            BoundingVolume.Max = position + HalfExtent;
        }

        public void ChangeSkinnedSphere(int index, Vector3 offset,
            float radius)
        {
            Spheres[index].Offset = offset;
            Spheres[index].Radius = radius;
        }

        public void UpdateBipedTree(BipedAnimationManager animationManager,
            Matrix[] boneScale, ref Matrix worldParent)
        {
            for (int i = 0; i < Spheres.Length; i++)
            {
                int boneIndex = Spheres[i].BoneIndex;

                // Bone 0 is treated as fixed: its offset is used as is, without the animation,
                // scale or parent transforms.
                if (boneIndex == 0)
                {
                    Spheres[i].Position = Spheres[i].Offset - Center;
                }
                else
                {
                    // XNA multiplies row vectors, so the offset is applied first, then the
                    // animated bone transform, then the bone's scale, and last the parent world
                    // matrix.
                    Matrix world = Matrix.CreateTranslation(Spheres[i].Offset);

                    world *= animationManager.WorldTransforms[boneIndex];
                    world *= boneScale[boneIndex];
                    world *= worldParent;

                    // Subtracting Center keeps every sphere position in the same frame as the
                    // bone-0 case above.
                    Spheres[i].Position = world.Translation - Center;
                }

                Spheres[i].Collision = false;
            }
        }

        #region comprueba con las caras de los volumenes
        public void CheckBoxTreePart(ref Vector3 position, ref Vector3 velocity,
            ref Vector3 velocityN, ref VolumeBox volumeBox)
        {
            // Only the first two spheres are tested against the box faces, so Spheres needs at
            // least two entries.
            int nLaterales = 2;
            for (int i = 0; i < nLaterales; i++)
            {
                for (int j = 0; j < volumeBox.Triangles.Length; j++)
                {
                    TriangleData triData = volumeBox.Triangles[j];

                    // Faces whose normal points along the movement direction are skipped, since
                    // the sphere is moving away from them.
                    if (Vector3.Dot(triData.Normal, velocityN) > 0)  //Normal away from movement
                        continue;

                    Vector3 pos = position + this.Spheres[i].Position;

                    // When several triangles report a hit, sphereIndex keeps the index from the
                    // last one tested.
                    if (CollisionSphere.Triangle(ref pos, this.Spheres[i].Radius,
                        ref velocity, triData, volumeBox.Vertices))
                    {
                        CollisionManager.CData.sphereIndex = i;
                    }
                }
            }
        }
        #endregion

        #region comprueba con cilindro
        public void CheckCylinder(ref Vector3 position, ref Vector3 velocity,
            ref Vector3 xmPosition, BoundingSphereTree sphereTree)
        {
            // This tree's RCylinder is passed as the radius for both cylinders, around this object
            // and the other tree's Center.
            if (CollisionIZCylinder.IZCylinder(ref position, ref Center, RCylinder, 
                ref velocity, ref xmPosition, ref sphereTree.Center, RCylinder))                
            {
                // An intersection found exactly at the mover's height is moved down by RCylinder.
                // Sphere 0 is then reported as the colliding sphere.
                if (CollisionManager.CData.intersectionPoint.Y == position.Y)
                    CollisionManager.CData.intersectionPoint.Y -= RCylinder;

                CollisionManager.CData.sphereIndex = 0;
            } 
        }
        #endregion

        public void Draw(Vector3 position, Matrix view, Matrix projection)
        {
            Matrix matrix = Matrix.Identity;

            for (int i = 0; i < this.Spheres.Length; i++)
            {
                // The debug sphere is scaled uniformly by the radius and placed at the given
                // position plus the sphere's relative Position.
                float scale = this.Spheres[i].Radius;

                matrix.Translation = position + this.Spheres[i].Position;

                matrix.M11 = scale;
                matrix.M22 = scale;
                matrix.M33 = scale;

                Helper.DebugSphere.Draw(matrix, view, projection, Color.Red);
            }
        }
    }
}
