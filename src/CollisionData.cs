using Microsoft.Xna.Framework;

namespace XnaGame
{
    #region CollisionData
    /// <summary>
    /// Structure with information of the collisions
    /// </summary>
    public struct CollisionData
    {
        //Different collision parameters
        public bool collisionFound;
        /// <summary>
        /// Filled in by collision queries such as CollisionDetection.Sphere.
        /// </summary>
        public int sphereIndex;
        public float nearestDistance;
        public Vector3 intersectionPoint;
        public int tag;
        public XObject xobject;
        public int volumeBox;
        public int RecursionDepth;
    }
    #endregion

}
