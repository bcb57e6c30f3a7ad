/*
 * Draws one texture stretched over the whole viewport as a background screen, and cross-fades to
 * another texture when ChangeImage is called. ChangeImage stores the new texture as frontImage and
 * sets the screen back into TransitionOn. While the change is pending, Draw paints the old image
 * underneath and the new one on top, scaled by TransitionAlpha. Update promotes frontImage to
 * backImage once the base Screen logic reports Active or TransitionOff, which ends the cross-fade.
 */
using XLibrary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XnaGame
{
    class BackgroundScreen : Screen
    {
        Texture2D backImage;
        Texture2D frontImage;
        /// <summary>
        /// Set only by ChangeImage and cleared by Update after the swap. While it is set, Draw
        /// layers frontImage over backImage.
        /// </summary>
        bool changeImage;
        /// <summary>
        /// Fixed opacity factor applied to every draw, on top of TransitionAlpha. Defaults to fully
        /// opaque.
        /// </summary>
        float alpha = 1f;

        public BackgroundScreen(Texture2D image, bool activate)
        {
            this.IsBackground = true;
            backImage = image;
            if(activate)
                this.Activate();
        }

        /// <summary>
        /// Unlike the other constructor, this one never calls Activate.
        /// </summary>
        public BackgroundScreen(Texture2D image, float alpha)
        {
            this.IsBackground = true;
            backImage = image;
            this.alpha = alpha;
        }

        public void ChangeImage(Texture2D image)
        {
            this.changeImage = true;
            this.frontImage = image; 
            // Restarting from position 1 in TransitionOn makes TransitionAlpha fade the new image
            // in from the start.
            this.TransitionPosition = 1.0f;
            this.State = ScreenState.TransitionOn;
        }

        public override void Update(GameTime gameTime, bool focused, bool coveredByOtherScreen)
        {
            base.Update(gameTime, focused, coveredByOtherScreen);

            if (this.changeImage)
            {
                // The swap waits until base.Update has moved the state past TransitionOn, so the
                // new image has finished fading in first.
                if (this.State == ScreenState.Active || this.State == ScreenState.TransitionOff)
                {
                    this.backImage = this.frontImage;
                    this.frontImage = null;
                    this.changeImage = false;
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            GraphicsDevice device = this.AppInstance.GraphicsDevice;
            SpriteBatch spriteBatch = this.ScreenManager.SpriteBatch;

            spriteBatch.Begin();
            if (!this.changeImage)
            {
                spriteBatch.Draw(backImage, device.Viewport.Bounds, Color.White * this.TransitionAlpha * this.alpha);
            }
            else
            {
                // The old image ignores TransitionAlpha so it stays fully visible beneath the
                // image that is fading in.
                spriteBatch.Draw(backImage, device.Viewport.Bounds, Color.White * this.alpha);
                spriteBatch.Draw(frontImage, device.Viewport.Bounds, Color.White * this.TransitionAlpha * this.alpha);
            }
            spriteBatch.End();
        }
    }
}
