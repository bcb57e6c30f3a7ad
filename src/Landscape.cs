/*
 * Draws textures for menu-style screens. ImageControl moves a selection value toward 1 or 0 in
 * Update, and Draw uses that value to pulse the image's scale around its centre. Sprite cuts a
 * texture into equal frames laid out row by row and draws one chosen frame about the frame centre,
 * with or without rotation. Update should run before Draw each frame so that Draw uses the current
 * fade value.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace XnaGame
{
    class ImageControl
    {
        Texture2D image;
        /// <summary>
        /// Stays between 0 and 1. At 4 units per second, a full fade in or out takes a quarter of a
        /// second.
        /// </summary>
        float selectionFade;
        Vector2 position;

        public ImageControl(Texture2D image, Vector2 position)
        {
            this.image = image;
            this.position = position;
        }

        public virtual void Update(bool isSelected, GameTime gameTime)
        {
            const float fadeSpeed = 4;

            // When the menu entry is selected, fade it in. When not selected, fade it out.
            float fadeDelta = (float)gameTime.ElapsedGameTime.TotalSeconds * fadeSpeed;

            if (isSelected)
                selectionFade = Math.Min(selectionFade + fadeDelta, 1);
            else
                selectionFade = Math.Max(selectionFade - fadeDelta, 0);
        }

        public virtual void Draw(Screen screen, bool isSelected, GameTime gameTime)
        {
            // Pulsate the size of the selected menu entry.
            ScreenManager scmanager = screen.ScreenManager;
            SpriteBatch spriteBatch = scmanager.SpriteBatch;
            double time = gameTime.TotalGameTime.TotalSeconds;

            // Adding 1 keeps the pulse between 0 and 2. At full fade the scale swings from 1 to
            // 1.2 before the draw call halves it. At fade 0 the scale stays at 1.
            float pulsate = (float)Math.Sin(time * 8) + 1;

            float scale = 1 + pulsate * 0.1f * selectionFade;

            // This is integer division, so an odd width such as 65 puts the origin at 32.
            Vector2 origin = new Vector2(image.Width / 2, image.Height / 2);

            // The whole image fades in and out with the owning screen's transition.
            Color color = Color.White * screen.TransitionAlpha;

            // Draw the entry.

            spriteBatch.Draw(image, position, null, color, 0, origin,
                             scale * 0.5f, SpriteEffects.None, 0);
        }
    }

    public class Sprite
    {
        Texture2D texture;

        int width, height;
        int colCount, rowCount;

        Vector2 origin;

        public Texture2D Texture
        {
            get { return texture; }
        }

        public int Width
        {
            get { return width; }
        }

        public int Height
        {
            get { return height; }
        }

        public Vector2 Origin
        {
            get { return origin; }
        }

        public Sprite(int w, int h, Texture2D text2D)
        {
            width = w;
            height = h;
            texture = text2D;
            // Integer division drops any partial column or row at the texture's right or bottom
            // edge.
            colCount = text2D.Width / w;
            rowCount = text2D.Height / h;
            origin = new Vector2(width / 2f, height / 2f);
        }

        public Rectangle GetSourceRectangle(int frame)
        {
            // Frames are numbered row by row. With 4 columns of 32x32 frames, frame 6 gives row 1
            // and column 2, so the rectangle starts at (64, 32).
            int row = frame / colCount;
            int col = frame - row * colCount;

            col *= width;
            row *= height;

            return new Rectangle(col, row, width, height);
        }

        public void Draw(SpriteBatch spriteBatch, Vector2 position, Color color, float scale, int frame)
        {
            spriteBatch.Draw(texture, position, GetSourceRectangle(frame), color, 0, origin, scale, SpriteEffects.None, 0);
        }
        public void Draw(SpriteBatch spriteBatch, Vector2 position, Color color, float rotation, float scale, int frame)
        {
            spriteBatch.Draw(texture, position, GetSourceRectangle(frame), color, rotation, origin, scale, SpriteEffects.None, 0);
        }
    }
}
