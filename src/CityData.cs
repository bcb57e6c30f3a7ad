using Microsoft.Xna.Framework; 

namespace XnaGame
{   
    
    /// <summary>
    /// Structure for store city data and city map initial values
    /// </summary>
    public struct CityData
    {
        /// <summary>
        /// City name
        /// </summary>
        public string Name;
        /// <summary>
        /// City grid position
        /// </summary>
        public Vector2 Position;
        /// <summary>
        /// Difficulty of the city
        /// </summary>
        public int Stars;

    }
}
