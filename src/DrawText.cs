using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XnaGame
{
    static class Align { public const int Left = 0, Center = 1, Right = 2; }
    enum DrawTextFlags { JustifyLeft = Align.Left, JustifyCenter = Align.Center }

    /// <summary>
    /// Static text helpers that draw through an already begun SpriteBatch; they never call Begin or
    /// End themselves.
    /// </summary>
    class DrawText
    {

        #region Number Array

        /// <summary>
        /// Creates an array of the given number using a digits variable to
        /// force what size the array will be filled in. This is will then make
        /// to have preceding 0's. If any numbers are higher than 10, the array
        /// size will increase and the digits will represent this new number.
        /// For example, passing 35 with 3 as the digits variable, puts array
        /// at size 3 with an array of: { 0, 3, 5 }. Passing 351 with 2 for digits
        /// will make the digits variable change size to 3, which will represent
        /// the number 351. The digits used, capped to the array length, are returned.
        /// </summary>
        /// <param name="number">Number to create the array with</param>
        /// <param name="digits">The size of the array</param>
        public static int CreateNumberArray(int number, int digits, int[] array)
        {
            // Get actual digits needed to be used to make array
            int digitsCounter = 0;
            // Counts decimal digits by repeated division, so 351 gives 3 and 0 or a negative
            // number gives 0, which leaves the array all zeros.
            for (int i = number; i > 0; i /= 10)
                digitsCounter++;

            // Compare to see if we have to resize larger to fit number passed
            if (digitsCounter > digits)
                digits = digitsCounter;

            // Check to make sure there is enough room to fill out array
            if (digits > array.Length)
                digits = array.Length;

            // add all of the value with 0's to fill preceeding digits
            int r;
            // Fills from the last slot backwards so the lowest digit lands rightmost; when digits
            // was capped by the array length, the highest digits are dropped, so 351 in a 2 slot
            // array becomes { 5, 1 }.
            for (int i = digits - 1; i >= 0; i--)
                if (number > 0)
                {
                    // Peels off the lowest digit without the modulo operator, for example 351
                    // gives r = 35 and array[i] = 351 - 350 = 1.
                    r = number / 10;
                    array[i] = number - (r * 10);
                    number = r;
                }
                else
                    array[i] = 0;

            // return the new digits used to make the array
            return digits;
        }

        #endregion

        #region Normal Text

        /// <summary>
        /// Draws string with default parameters
        /// </summary>
        public static void Normal(SpriteBatch spriteBatch, SpriteFont font, string text, Vector2 position, Color color, float scale, int align)
        {
            // A null string draws nothing instead of letting MeasureString throw.
            if (text == null)
                return;

            Vector2 txtMeasure = font.MeasureString(text);
            Vector2 origin = Vector2.Zero;

            // Every alignment centres the text vertically on position; only the horizontal anchor
            // changes. An align value matching no case keeps the origin at the top left corner.
            switch (align)
            {
                case Align.Left:
                    origin = new Vector2(0, txtMeasure.Y / 2);
                    break;
                case Align.Center:
                    origin = new Vector2(txtMeasure.X / 2, txtMeasure.Y / 2);
                    break;
                case Align.Right:
                    // The origin sits at the right edge, so the text ends at position.X.
                    origin = new Vector2(txtMeasure.X, txtMeasure.Y / 2);
                    break;
            }

            // The origin is given in unscaled text units, so alignment stays correct for any
            // scale.
            spriteBatch.DrawString(font, text, position, color, 0f, origin, scale, SpriteEffects.None, 0);
        }

        /// <summary>
        /// Same as the string overload, for StringBuilder text that can be rebuilt each frame.
        /// </summary>
        public static void Normal(SpriteBatch spriteBatch, SpriteFont font, System.Text.StringBuilder text, Vector2 position, Color color, float scale, int align)
        {
            if (text == null)
                return;

            Vector2 txtMeasure = font.MeasureString(text);
            Vector2 origin = Vector2.Zero;

            switch (align)
            {
                case Align.Left:
                    origin = new Vector2(0, txtMeasure.Y / 2);
                    break;
                case Align.Center:
                    origin = new Vector2(txtMeasure.X / 2, txtMeasure.Y / 2);
                    break;
                case Align.Right:
                    origin = new Vector2(txtMeasure.X, txtMeasure.Y / 2);
                    break;
            }

            spriteBatch.DrawString(font, text, position, color, 0f, origin, scale, SpriteEffects.None, 0);
        }
        #endregion

        #region Carved Text

        /// <summary>
        /// The dark copy is drawn first, one pixel up and left, so the light copy covers it and
        /// only a thin dark edge shows, giving a carved look. Both colours are multiplied by alpha
        /// so the text fades as a whole.
        /// </summary>
        public static void Carved(SpriteBatch spriteBatch, SpriteFont font, System.Text.StringBuilder text, Vector2 position, float alpha, Vector2 origin, float scale)
        {
            // Draw text shadow
            spriteBatch.DrawString(font,
                text,
                position + new Vector2(-1, -1),
                Const.WoodDark * alpha, 0f, origin, scale, SpriteEffects.None, 0);

            // Draw text
            spriteBatch.DrawString(font,
                text,
                position,
                Const.WoodLight * alpha, 0f, origin, scale, SpriteEffects.None, 0);
        }

        public static void Carved(SpriteBatch spriteBatch, SpriteFont font, System.Text.StringBuilder text, Vector2 position, float alpha, float scale)
        {
            Carved(spriteBatch, font, text, position, alpha, Vector2.Zero, scale);
        }

        /// <summary>
        /// Without an origin or scale, position is the top left corner of the text. Null text is
        /// not checked here.
        /// </summary>
        public static void Carved(SpriteBatch spriteBatch, SpriteFont font, System.Text.StringBuilder text, Vector2 position, float alpha)
        {
            // Draw text shadow
            spriteBatch.DrawString(font,
                text,
                position + new Vector2(-1, -1),
                Const.WoodDark * alpha);

            // Draw text
            spriteBatch.DrawString(font,
                text,
                position,
                Const.WoodLight * alpha);
        }

        /// <summary>
        /// Centres using the font line spacing rather than the measured height, so the vertical
        /// centre stays the same whatever the glyphs are.
        /// </summary>
        public static void CarvedCentered(SpriteBatch spriteBatch, SpriteFont font, System.Text.StringBuilder text, Vector2 position, float alpha, float scale)
        {
            Carved(spriteBatch,
                font,
                text,
                position,
                alpha,
                new Vector2(font.MeasureString(text).X / 2, font.LineSpacing / 2),
                scale);
        }

        #endregion

        #region Shadowed Text

        public static void Shadowed(SpriteBatch spriteBatch, SpriteFont font, string text, Vector2 position, Color color, float angle, float scale, int align)
        {
            if (text == null)
                return;

            Vector2 txtMeasure = font.MeasureString(text);
            Vector2 origin = Vector2.Zero;

            switch (align)
            {
                case Align.Left:
                    origin = new Vector2(0, txtMeasure.Y / 2);
                    break;
                case Align.Center:
                    origin = new Vector2(txtMeasure.X / 2, txtMeasure.Y / 2);
                    break;
                case Align.Right:
                    origin = new Vector2(txtMeasure.X, txtMeasure.Y / 2);
                    break;
            }

            // The shadow takes on the text colour's own transparency, so fading text also fades
            // its shadow; for example A = 128 gives a shadow at about half strength.
            float alpha = color.A / 255f;

            // Draw text shadow
            spriteBatch.DrawString(font,
                text,
                position + new Vector2(2, 2),
                Const.ShadowColor * alpha, angle, origin, scale, SpriteEffects.None, 0);

            // Draw text
            spriteBatch.DrawString(font,
                text,
                position,
                color, angle, origin, scale, SpriteEffects.None, 0);
        }

        public static void Shadowed(SpriteBatch spriteBatch, SpriteFont font, string text, Vector2 position, Color color, int align)
        {
            Shadowed(spriteBatch, font, text, position, color, 0f, 1f, align);
        }

        public static void Shadowed(SpriteBatch spriteBatch, SpriteFont font, string text, Vector2 position, Color color, float scale, int align)
        {
            Shadowed(spriteBatch, font, text, position, color, 0f, scale, align);
        }

        #endregion

        #region StringBuilder - Shadowed
        /// <summary>
        /// StringBuilder version of the shadowed draw; the shadow lies 2 pixels down and right and
        /// is drawn first so the text covers it.
        /// </summary>
        public static void Shadowed(SpriteBatch spriteBatch, SpriteFont font, System.Text.StringBuilder text, Vector2 position, Color color, float angle, float scale, int align)
        {
            if (text == null)
                return;

            Vector2 txtMeasure = font.MeasureString(text);
            Vector2 origin = Vector2.Zero;

            switch (align)
            {
                case Align.Left:
                    origin = new Vector2(0, txtMeasure.Y / 2);
                    break;
                case Align.Center:
                    origin = new Vector2(txtMeasure.X / 2, txtMeasure.Y / 2);
                    break;
                case Align.Right:
                    origin = new Vector2(txtMeasure.X, txtMeasure.Y / 2);
                    break;
            }

            float alpha = color.A / 255f;

            // Draw text shadow
            spriteBatch.DrawString(font,
                text,
                position + new Vector2(2, 2),
                Const.ShadowColor * alpha, angle, origin, scale, SpriteEffects.None, 0);

            // Draw text
            spriteBatch.DrawString(font,
                text,
                position,
                color, angle, origin, scale, SpriteEffects.None, 0);
        }

        public static void Shadowed(SpriteBatch spriteBatch, SpriteFont font, System.Text.StringBuilder text, Vector2 position, Color color, int align = Align.Left)
        {
            Shadowed(spriteBatch, font, text, position, color, 0f, 1f, align);
        }

        public static void Shadowed(SpriteBatch spriteBatch, SpriteFont font, System.Text.StringBuilder text, Vector2 position, Color color, float scale, int align = Align.Left)
        {
            Shadowed(spriteBatch, font, text, position, color, 0f, scale, align);
        }
        #endregion

    }
}
