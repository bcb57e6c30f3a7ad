namespace XnaGame
{
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework;

    #region IAudioEmitter
    /// <summary>
    /// Interface for an object that can emit audio (such as sound playback)
    /// </summary>
    public interface IAudioEmitter
    {
        /// <summary>
        /// Gets the position of the emitter
        /// </summary>
        Vector3 Position { get; }

        /// <summary>
        /// Gets the world forward vector for the emitter
        /// </summary>
        Vector3 Forward { get; }

        /// <summary>
        /// Gets the world up vector for the emitter
        /// </summary>
        Vector3 Up { get; }

        /// <summary>
        /// Gets the current velocity for the emitter
        /// </summary>
        Vector3 Velocity { get;  }
    }
    #endregion
}
