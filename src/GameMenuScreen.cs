/*
 * Builds and draws a menu screen: a top image centred on menuPosition, a title bar under it, a
 * column of entries and a stack of info lines at the lower left. The constructor takes both
 * textures from the shared resources, and AddMenuEntry and AddMenuInfo fill the lists kept by
 * MenuScreen. UpdateMenuLocations, called from the base Update each frame, recomputes every
 * position from the squared TransitionPosition so the parts slide in and out together. Draw then
 * renders the top image, title, entries and info lines inside a single SpriteBatch Begin/End pair.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XnaGame
{

    public abstract class GameMenuScreen : MenuScreen
    {
        /// <summary>
        /// Texture used both as the backing of each entry and, stretched, as the title bar in Draw.
        /// </summary>
        Texture2D bkEntries;

        public GameMenuScreen(string title)
            : base(title)
        {
            background = GameApp.Instance.Res.MenuRoot;
            bkEntries = GameApp.Instance.Res.MenuEntries;
        }

        public void AddMenuEntry(string text, float rotation, EventHandler<PlayerIndexEventArgs> eventHandler)
        {
            // The number passed is Count + 1, so the first entry added receives 1, the second 2,
            // and so on.
            MenuEntry menuEntry = new MenuEntry(text, bkEntries, menuEntries.Count + 1, rotation);

            // A null handler still adds the entry; it just has nothing subscribed to Selected.
            if (eventHandler != null)
                menuEntry.Selected += eventHandler;

            menuEntries.Add(menuEntry);
        }

        public void AddMenuInfo(string text, int image)
        {
            float x;
            float y;
            Vector2 pos;

            x = GameApp.Instance.GraphicsDevice.Viewport.Width * 0.12f;
            y = GameApp.Instance.GraphicsDevice.Viewport.Height * 0.88f;
            // Each new line sits 40 pixels above the previous one, stacking upward from 88% of the
            // viewport height; with a 720-pixel viewport the Y values are 633.6, 593.6, 553.6.
            // Only Y is kept, because UpdateMenuLocations overwrites X every frame.
            pos = new Vector2(x, y - menuInfo.Count * 40);
            menuInfo.Add(new MenuInfo(text, image, pos));
        }

        protected override void UpdateMenuLocations()
        {
            // Squaring eases the slide: at TransitionPosition 0.5 the offset factor is only 0.25.
            float t = (float)System.Math.Pow(TransitionPosition, 2);

            menuPosition = new Vector2(ScreenManager.GraphicsDevice.Viewport.Width * 0.72f, 80);
            // While transitioning on, the top block rises up to 256 pixels above its resting Y of
            // 80; in any other state it drops by up to 1024. With t at 0 neither offset moves it.
            if (State == ScreenState.TransitionOn)
                menuPosition.Y -= t * 256;
            else
                menuPosition.Y += t * 1024;

            float spacing = 76.0f;

            Vector2 position = new Vector2(0f, 240);
            // Fewer than six entries push the column down and spread it out; more than six pull it
            // up and tighten it. With 4 entries adjust is 24, so the first entry sits at 264 with
            // spacing 100; with 8 it is -24, giving 216 and 52.
            int adjust = (6 - menuEntries.Count) * 12;
            position.Y += adjust;
            spacing += adjust;
            for (int index = 0; index < menuEntries.Count; index++)
            {
                MenuEntry menuEntry = menuEntries[index];

                position.X = ScreenManager.GraphicsDevice.Viewport.Width * 0.72f;

                // Even indices get -1 and odd indices +1, so neighbouring entries slide in from
                // opposite sides. The exit direction is reversed relative to the entry direction,
                // and its distance is larger.
                int side = index & 1;
                if (side == 0) side = -1;
                if (State == ScreenState.TransitionOn)
                    position.X += t * 800 * side;
                else
                    position.X -= t * 1024 * side;

                menuEntry.Position = position;
                
                position.Y += spacing;
            }

            int i;

            // Info lines slide left by up to 200 pixels with t; their Y stays where AddMenuInfo
            // put it.
            float x = ScreenManager.GraphicsDevice.Viewport.Width * 0.12f - (t * 200.0f);
            MenuInfo item;

            Vector2 pos;

            for (i = 0; i < menuInfo.Count; i++)
            {
                item = menuInfo[i];
                if (item != null)
                {
                    pos = item.Position;
                    pos.X = x;
                    item.Position = pos;
                }
            }


        }

        public override void Draw(GameTime gameTime)
        { 
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            // Half the measured size, used as origin, centres the title on posTitle.
            Vector2 titleOrigin = font.MeasureString(title) / 2;
            Color titleDark = Const.MenuTitleDark * TransitionAlpha;
            Color titleColor = Const.MenuTitle * TransitionAlpha;
            Color entryColor = Color.White * TransitionAlpha;
            float titleScale = 1.1f;

            Vector2 posTitle = menuPosition + new Vector2(0, 64);

            // Calculate width horizontal of entries 
            float width = font.MeasureString(title).X + 200f;
            // The bar is the title width plus 200 pixels, never under 400. The scale maps that
            // width onto the texture width, so a 400-pixel bar on a 512-wide texture gives 0.78.
            if (width < 400f) width = 400f;    // Min width
            Vector2 scale = new Vector2(width / bkEntries.Width, 1f);
            // The origin is the centre of the 512x72 source rectangle, so the bar is centred on
            // posTitle like the title text.
            Vector2 origin = new Vector2(256f, 36f);
            Rectangle rectSource = new Rectangle(0, 0, 512, 72);

            spriteBatch.Begin();

            // Draw menu top
            spriteBatch.Draw(background, menuPosition, null, entryColor, 0,
                                        new Vector2(background.Width / 2, 0),
                                        1, SpriteEffects.None, 0);

            // Draw Entry background
            spriteBatch.Draw(bkEntries, posTitle, rectSource, entryColor,
                                        0, origin, scale, SpriteEffects.None, 0);

            // The dark copy is drawn first, one pixel up and left, so it shows as an edge behind
            // the main title.
            spriteBatch.DrawString(font, title, posTitle + new Vector2(-1, -1), titleDark, 0,
                                     titleOrigin, titleScale, SpriteEffects.None, 0);
            spriteBatch.DrawString(font, title, posTitle, titleColor, 0,
                                     titleOrigin, titleScale, SpriteEffects.None, 0);

            // Draw each menu entry in turn.
            for (int i = 0; i < menuEntries.Count; i++)
            {
                // Highlighting needs the screen to be active as well as the index to match.
                bool isSelected = IsActive && (i == selectedEntry);

                menuEntries[i].Draw(this, isSelected, gameTime);
            }

            // Draw info in each menu entry in turn.
            for (int i = 0; i < menuInfo.Count; i++)
            {
                if (menuInfo[i] != null)
                    menuInfo[i].Draw(this, gameTime);
            }

            spriteBatch.End();
        }
    }
}
