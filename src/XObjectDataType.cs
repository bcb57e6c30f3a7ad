using Microsoft.Xna.Framework;

namespace XnaGame
{
    #region XObjectData
    /// <summary>
    /// List of tags for an object on the game world, also as int, for colision
    /// </summary>
    enum XObjectDataType
    {
        /// <summary>
        /// Values run from Gunman = 0 to Supply = 3 and are used as int tags.
        /// </summary>
        Gunman = 0,
        Building,
        Stuff,
        Supply
    }
    #endregion
}
