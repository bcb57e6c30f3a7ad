using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace XnaGame
{
    /// <summary>
    /// The first screen shown when the game runs, it simply pauses at the start for
    /// a short window to let the player know something is going on.
    /// </summary>
    class Logo : Screen
    {
        #region Fields

        Texture2D backImage;

        /// <summary>
        /// The logo stays up one second after it becomes active, not counting the one second fades.
        /// </summary>
        TimeSpan totalTime = TimeSpan.FromSeconds(1);
        TimeSpan time = TimeSpan.Zero;

        #endregion

        #region Initialization

        /// <summary>
        /// Constructs the logo screen.
        /// </summary>
        public Logo()
        {
            TransitionOnTime = TimeSpan.FromMilliseconds(1000.0);
            TransitionOffTime = TimeSpan.FromMilliseconds(1000.0);
        }

        /// <summary>
        /// Loads the content needed for the screen.
        /// </summary>
        public override void LoadContent()
        {
            backImage = AppInstance.Res.LoadBkLogo();
        }

        /// <summary>
        /// When the logo screen finishes unloading, add the title screen.
        /// </summary>
        public override void UnloadContent()
        {
            // Unloading the logo is what queues the next screens, so both the timeout and a skip
            // lead to the black background and InitScreen.
            AppInstance.Res.Unload(0);

            ScreenManager.AddScreen(new BackgroundScreen(AppInstance.Res.Black, true), null);
            ScreenManager.AddScreen(new InitScreen(), null);
        }

        #endregion

        #region Handle Input

        /// <summary>
        /// Lets the player skip the logo screen.
        /// </summary>
        public override void HandleInput(GameTime gameTime, InputManager input)
        {
            PlayerIndex playerIndex;
            // The time check makes a second press during the fade-out do nothing.
            if ((input.IsMenuSelect(ControllingPlayer, out playerIndex)) && (time < totalTime))
            {
                time = totalTime;
                Close();
            }
        }

        #endregion

        #region Update and Draw
        
        /// <summary>
        /// Update the logo screen to close things out when the timer runs
        /// down.
        /// </summary>
        public override void Update(GameTime gameTime, bool focused, bool coveredByOtherScreen)
        {
            base.Update(gameTime, focused, coveredByOtherScreen);

            // The timer only runs while fully active, so the fade-in does not count toward the one
            // second.
            if (State != ScreenState.Active)
                return;

            time += gameTime.ElapsedGameTime;
            if (time > totalTime)
            {
                Close();
            }
        }

        /// <summary>
        /// Draws the logo screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            GraphicsDevice graphics = AppInstance.GraphicsDevice;
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            spriteBatch.Begin();
            spriteBatch.Draw(backImage, graphics.Viewport.Bounds, Color.White * TransitionAlpha);
            spriteBatch.End();
        }

        #endregion
    }
}
