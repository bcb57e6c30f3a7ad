namespace XnaGame
{
    #region Orientation
    /// <summary>
    /// Spatial orientation of an object
    /// </summary>
    public enum Orientation
    {
        /// <summary>
        /// Values run clockwise from Up = 0 to Left = 3.
        /// </summary>
        Up,
        Right,
        Bottom,
        Left
    };
    #endregion

    #region QuadOrientation
    /// <summary>
    /// Spatial orientation of an object
    /// </summary>
    public enum QuadOrientation
    {
        Vertical,
        Horizontal
    };
    #endregion
}
