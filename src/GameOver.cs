/*
 * Shows a popup at the end of a game with each joined player's portrait, score, time, kills, shots
 * and hits over a dimmed screen. The constructor sizes the main panel from the number of non-null
 * player slots, and LoadContent places the single Continue entry near that panel's bottom. Draw
 * puts the controlling player in the main panel and stacks one 120-pixel panel below it for each
 * other player. Either menu select or cancel plays the cancel sound and closes every screen.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XnaGame
{
    class GameOver : Screen
    {
        #region Fields

        Texture2D background;
        SpriteFont font;
        List<MenuInfo> menuInfo = new List<MenuInfo>();
        Rectangle backgroundRectangle;

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        public GameOver()
        {
            IsPopup = true;

            // Gives a half-second fade in and a 0.2-second fade out, both driving TransitionAlpha
            // for everything drawn here.
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);

            font = GameApp.Instance.Res.FontHand;

            CalculateBackgroundRectangle();

            menuInfo.Add(new MenuInfo(Strings.InfoContinue,
                                      MenuInfo.Ok,
                                      Vector2.Zero));
        }

        private void CalculateBackgroundRectangle()
        {
            // Counts the occupied slots among the four player entries. The main panel plus one
            // 120-pixel panel per extra player forms the total stack height.
            int nPlayers = 0;

            for (int i = 0; i < 4; i++)
            {
                if (AppInstance.GData.Player[i] != null)
                {
                    nPlayers++;
                }
            }

            // With three players, height is 200 + 2 * 120 = 440. The panel's top sits 220 above
            // the viewport middle, which centers the whole stack even though the rectangle itself
            // stays 200 high.
            int height = 200 + (nPlayers - 1) * 120;

            GraphicsDevice device = AppInstance.GraphicsDevice;

            backgroundRectangle = new Rectangle((device.Viewport.Width - 512) / 2,
                                                (device.Viewport.Height - height) / 2,
                                                512,
                                                200);
        }

        public override void LoadContent()
        {
            background = AppInstance.Res.DlgBox;

            float x = backgroundRectangle.X + backgroundRectangle.Width / 2;
            // The menu entry is centered horizontally, and vertically 32 pixels above the panel's
            // bottom edge less half a line of the info font.
            float y = backgroundRectangle.Y + backgroundRectangle.Height - 32 - GameApp.Instance.Res.FontInfo.LineSpacing / 2;

            MenuInfo.CenterPositions(menuInfo, x, y);
        }

        public override void HandleInput(GameTime gameTime, InputManager input)
        {
            PlayerIndex p;

            // Select and cancel are handled the same, so either input ends the screen.
            if (input.IsMenuSelect(ControllingPlayer, out p) ||
                input.IsMenuCancel(ControllingPlayer, out p))
            {
                PlaySound(XnaGame.Sound.Cancel);
                ScreenManager.CloseAllScreens();
            }
        }

        private void DrawPlayer(SpriteBatch spriteBatch,
                                Vector2 position,
                                int index)
        {
            PlayerData player = AppInstance.GData.Player[index];

            // Empty slots draw nothing.
            if (player == null)
            {
                return;
            }

            Color color = Color.White * TransitionAlpha;

            System.Text.StringBuilder sb = ScreenManager.Text;

            // The portrait sheet is a 2 by 2 grid of 128-pixel cells, so index 3 gives row 1,
            // column 1 and source (128, 128, 128, 128).
            int row = index / 2;
            int col = index - row * 2;

            Rectangle source = new Rectangle(col * 128,
                                             row * 128,
                                             128,
                                             128);

            SpriteEffects effect = SpriteEffects.None;
            // Players in slots 1 and 3 have their portrait mirrored horizontally.
            if (index == 1 || index == 3)
            {
                effect = SpriteEffects.FlipHorizontally;
            }

            // The 128-pixel cell is drawn shrunk to 64 by 64 at the given position.
            spriteBatch.Draw(GameApp.Instance.Res.PlayerPic,
                             new Rectangle((int)position.X, (int)position.Y, 64, 64),
                             source,
                             color,
                             0f,
                             Vector2.Zero,
                             effect,
                             0f);

            float scale = 1.0f;

            // Each stat line is built in the one shared ScreenManager.Text builder and drawn right
            // away, before the next line reuses it.
            sb.Copy(Strings.StatsScoreNF);
            sb.AppendInt(player.Score, 6);

            DrawText.Carved(spriteBatch, font, sb, position + new Vector2(80, 10), TransitionAlpha, scale);
            DrawText.Carved(spriteBatch, font, sb.Format(Strings.StatsTime, player.Stats.Time), position + new Vector2(80, 40), TransitionAlpha, scale);

            int shots = player.Stats.Shots;
            int hits = player.Stats.Hits;
            int percent = 0;

            // Accuracy is an integer percent, truncated: 7 hits from 9 shots gives 700 / 9 = 77.
            // With no shots it stays 0 and no division happens.
            if (shots > 0)
            {
                percent = hits * 100 / shots;
            }

            DrawText.Carved(spriteBatch, font, sb.Format(Strings.StatsKills, player.Stats.Kills), position + new Vector2(260, 3), TransitionAlpha, scale);
            DrawText.Carved(spriteBatch, font, sb.Format(Strings.StatsShots, shots), position + new Vector2(260, 25), TransitionAlpha, scale);
            DrawText.Carved(spriteBatch, font, sb.Format(Strings.StatsHits, hits, percent), position + new Vector2(260, 47), TransitionAlpha, scale);
        }

        /// <summary>
        /// Draws the menu.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            // Darkens the back buffer toward black by at most half, following the transition
            // alpha.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 0.5f);

            Color color = Color.White * TransitionAlpha;

            spriteBatch.Begin();

            spriteBatch.Draw(background, backgroundRectangle, color);

            string text = Strings.EndGameOver;

            Vector2 position = new Vector2(
                                (backgroundRectangle.X + backgroundRectangle.Width / 2),
                                (backgroundRectangle.Y + 24 + font.LineSpacing / 2));

            // An origin at half the text width and half a line centers the title on position. The
            // darker copy, offset one pixel up and left beneath the lighter one, gives a carved
            // look.
            Vector2 origin = new Vector2(font.MeasureString(text).X / 2, font.LineSpacing / 2);

            spriteBatch.DrawString(font, text, position + new Vector2(-1, -1), Const.WoodDark * TransitionAlpha,
                0, origin, 1.2f, SpriteEffects.None, 0);
            spriteBatch.DrawString(font, text, position, Const.WoodLight * TransitionAlpha,
                0, origin, 1.2f, SpriteEffects.None, 0);

            position = new Vector2(backgroundRectangle.X + 40, backgroundRectangle.Y + 60);

            // The controlling player's slot decides whose stats fill the main panel.
            int index = (int)ControllingPlayer;

            DrawPlayer(spriteBatch, position, index);

            for (int i = 0; i < menuInfo.Count; i++)
            {
                menuInfo[i].Draw(this, gameTime);
            }

            position = new Vector2(backgroundRectangle.X, backgroundRectangle.Y + backgroundRectangle.Height);

            // Visits the other three slots in cyclic order after the controlling one, so from slot
            // 2 the order is 3, 0, 1.
            int next = index;

            for (int i = 0; i < 3; i++)
            {
                next++;
                if (next > 3)
                {
                    next = 0;
                }

                if (AppInstance.GData.Player[next] != null)
                {
                    // Each present player gets a 512 by 120 panel directly under the previous one.
                    // Y advances only for drawn panels, so empty slots leave no gaps.
                    spriteBatch.Draw(background, new Rectangle((int)position.X, (int)position.Y, 512, 120), color);

                    DrawPlayer(spriteBatch, position + new Vector2(40, 20), next);

                    position.Y += 120;
                }
            }

            spriteBatch.End();
        }
    }
}
