using Microsoft.Xna.Framework; 

namespace XnaGame
{
   /// <summary>
   /// Structure for debugging data
   /// </summary>
    public struct DebugData
    {
        /// <summary>
        /// Holds only debug values.
        /// </summary>
        public Vector3 dVector3;
        public float dFloat;
    }
}
