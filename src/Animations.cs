using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XnaGame
{
    #region Legs/Coat Animations
    /// <summary>
    /// Values follow declaration order, from Stay = 0 to Die = 12.
    /// </summary>
    enum Animation
    {
        Stay = 0,
        Walk,
        Strafe,
        Turn,
        Aim,
        Unholster,
        FireEmpty,
        Fire,
        FanningRight,
        FanningLeft,
        LoadRight,
        LoadLeft,
        Die
    };
    #endregion

    #region Biped Arm animation

    /// <summary>
    /// List of arm action and animation, based on gun shooting parameters
    /// </summary>
    public enum BipedArmAnimation
    {
        /// <summary>
        /// Values follow declaration order, from Empty = 0 to Hammering = 11.
        /// </summary>
        Empty = 0,
        Idle = Empty,
        Unholster,
        Holster,
        Aim,
        Load,
        Loading,
        Loaded,
        Fire0,
        Fire1,
        Fire2,
        Fanning,
        Hammering
    };
    #endregion

    #region Biped Legs animation
    /// <summary>
    /// List of legs animation
    /// </summary>
    public enum BipedLegsAnimation
    {
        /// <summary>
        /// Values run from Idle = 0 to Die = 3.
        /// </summary>
        Idle = 0,
        Walk,
        Strafe,
        Die
    };
    #endregion
}
