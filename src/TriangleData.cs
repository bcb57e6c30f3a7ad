using Microsoft.Xna.Framework; 

namespace XnaGame
{
    /// <summary>
    /// Structure for storage the collision information of a particular triangle on a model task
    /// </summary>
    public struct TriangleData
    {
        /// <summary>
        /// Vertex indices of the triangle, with its normal and a cached dot value.
        /// </summary>
        public int V0;
        public int V1;
        public int V2;
        public Vector3 Normal;
        public float dotNV;
    }
}
