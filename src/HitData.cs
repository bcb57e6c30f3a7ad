using Microsoft.Xna.Framework;

namespace XnaGame
{
    /// <summary>
    /// Structure with information of the bullet hit in any object, for instance when a gun is fired and the bullet reach the specific target, wall, building, ground, trigger
    /// </summary>
    public struct HitData
    {
        /// <summary>
        /// Hit is true when the bullet struck something; the other fields describe that hit.
        /// </summary>
        public bool Hit;
        public int HitValue;
        public float HitDistance;
        public Vector3 HitPosition;
        public Vector3 HitNormal;
        public Vector3 HitUp;
    }
}
