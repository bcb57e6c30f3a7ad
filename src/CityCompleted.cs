/*
 * Shows a popup after a city is finished. The constructor gives each active player slot (0–3) a
 * score bonus and calls GameHelper.IncreaseAbility for three abilities, recording which calls
 * returned true. The constructor also sizes the dialog from the active-player count, and
 * LoadContent then centers the Continue prompt inside that dialog. Update drains the pending bonus
 * of one player at a time, and the drawing code subtracts that pending amount from the score, so
 * the shown score climbs up to the real one. Select or cancel closes every screen, and MenuInfo
 * lays out and draws the button prompts.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using XLibrary.Graphics;

namespace XnaGame
{
    internal class CityCompleted : Screen
    {
        //  Members
        private Texture2D background;
        private Texture2D starImage;
        private SpriteFont font;
        
        /// <summary>
        /// Holds a single Continue prompt; LoadContent positions it and Draw renders it.
        /// </summary>
        private List<MenuInfo> menuInfo = new List<MenuInfo>();
        private Rectangle backgroundRectangle;
        /// <summary>
        /// Becomes the longest Stats[i].Time over all four slots, whether or not that slot's player
        /// is active.
        /// </summary>
        private TimeSpan totalTime = TimeSpan.Zero;

        /// <summary>
        /// Set only by CalculateBackgroundRectangle, which the constructor calls; Update uses it to
        /// choose the count speed and Draw uses it to decide whether side panels appear.
        /// </summary>
        private int playerCount = 0;

        private float fade;
        /// <summary>
        /// Pulse amplitude for increased-ability stars, from 0 up to 0.1 once fade has reached 1.
        /// </summary>
        private float fadeScale;
        /// <summary>
        /// Running total of bonus points to subtract; it is cleared only when one player's bonus
        /// reaches zero.
        /// </summary>
        private float decrement;

        /// <summary>
        /// Indexed by [player slot, ability]; the three PlayerAbilities values cast here must be
        /// below 3 to fit the columns.
        /// </summary>
        private bool[,] abilityIncreased = new bool[4, 3];
        /// <summary>
        /// Bonus still waiting to be shown per slot; it starts at the awarded amount and Update
        /// counts it down to zero.
        /// </summary>
        private int[] cityBonus = new int[4];

        public CityCompleted()
        {
            IsPopup = true;
            TransitionOnTime = TimeSpan.FromSeconds(0.5f);
            TransitionOffTime = TimeSpan.FromSeconds(0.2f);

            font = GameApp.Instance.Res.FontHand;

            CalculateBackgroundRectangle();
            menuInfo.Add(new MenuInfo(Strings.InfoContinue, MenuInfo.Ok, Vector2.Zero));

            City city = GameApp.Instance.GData.CityList[GameApp.Instance.GData.CitySelected];
            for (int i = 0; i < 4; i++)
            {
                if (city.Stats[i].Time > totalTime)
                {
                    totalTime = city.Stats[i].Time;
                }

                // Null or inactive slots skip the awards, so their flags stay false and their
                // bonus stays 0.
                if (GameApp.Instance.GData.Player[i] != null && GameApp.Instance.GData.Player[i].Active)
                {
                    if (GameHelper.IncreaseAbility(i, (int)PlayerAbilities.Endurance))
                    {
                        abilityIncreased[i, (int)PlayerAbilities.Endurance] = true;
                    }
                    if (GameHelper.IncreaseAbility(i, (int)PlayerAbilities.Agility))
                    {
                        abilityIncreased[i, (int)PlayerAbilities.Agility] = true;
                    }
                    if (GameHelper.IncreaseAbility(i, (int)PlayerAbilities.Accuracy))
                    {
                        abilityIncreased[i, (int)PlayerAbilities.Accuracy] = true;
                    }

                    // Example: a city with Stars 2 gives 3 × the CityCompleted bonus. Score
                    // already includes the whole bonus here, and DrawPlayer hides the part still
                    // held in cityBonus.
                    cityBonus[i] = (city.Stars + 1) * Const.ScoreBonus[(int)ScoreBonusTypes.CityCompleted];
                    GameApp.Instance.GData.Player[i].Score += cityBonus[i];
                }
            }
        }

        public override void LoadContent()
        {
            background = GameApp.Instance.Res.DlgBox;
            starImage = GameApp.Instance.Res.StarPic;

            float centerX = backgroundRectangle.X + backgroundRectangle.Width / 2;
            // The prompt sits 32 px plus half a line above the dialog's bottom edge.
            MenuInfo.CenterPositions(menuInfo, centerX, backgroundRectangle.Y + backgroundRectangle.Height - 32 - (GameApp.Instance.Res.FontInfo.LineSpacing / 2));
        }

        private void CalculateBackgroundRectangle()
        {
            for (int i = 0; i < 4; i++)
            {
                if (GameApp.Instance.GData.Player[i] != null && GameApp.Instance.GData.Player[i].Active)
                {
                    playerCount++;
                }
            }

            GraphicsDevice device = GameApp.Instance.GraphicsDevice;
            // A 512×256 dialog centered in the viewport; with more than one player it moves to
            // X=128 so the side panels drawn at X=640 fit to its right.
            backgroundRectangle = new Rectangle((device.Viewport.Width - 512) / 2, (device.Viewport.Height - 256) / 2, 512, 256);
            if (playerCount > 1)
            {
                backgroundRectangle.X = 128;
            }
        }

        public override void HandleInput(GameTime gameTime, InputManager input)
        {
            PlayerIndex playerIndex;
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex) ||
                input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                PlaySound(Sound.Select);
                // Closes all screens, not only this popup.
                ScreenManager.CloseAllScreens();
            }
        }

        public override void Update(GameTime gameTime, bool focused, bool coveredByOtherScreen)
        {
            base.Update(gameTime, focused, coveredByOtherScreen);

            double time = gameTime.TotalGameTime.TotalSeconds;

            // Ranges from 0 to 2, at 8 radians per second.
            float pulsate = (float)Math.Sin(time * 8) + 1;
            // fade reaches 1.0 a quarter second after the popup opens.
            fade = Math.Min(fade + ((float)gameTime.ElapsedGameTime.TotalSeconds * 4), 1.0f);
            fadeScale = pulsate * 0.05f * fade;

            // The bonus count does not start until the opening transition has finished.
            if (State == ScreenState.TransitionOn)
            {
                return;
            }
            // Points per second; doubled when several players must be counted.
            float countSpeed = 500;
            if (playerCount > 1)
            {
                countSpeed = 1000;
            }
            // Because decrement keeps growing, each frame takes off the running total. Example: at
            // 500/s and 60 fps, successive frames subtract about 8, 16, 25 and so on.
            decrement += (float)gameTime.ElapsedGameTime.TotalSeconds * countSpeed;

            // Starts at the controlling player (ControllingPlayer must have a value) and wraps,
            // visiting each slot once. The first active slot with a pending bonus is drained and
            // the method returns, so bonuses count down one player after another.
            int index = (int)ControllingPlayer.Value;
            for (int i = 0; i < 4; i++)
            {
                if (GameApp.Instance.GData.Player[index] != null && GameApp.Instance.GData.Player[index].Active)
                {
                    if (cityBonus[index] > 0)
                    {
                        cityBonus[index] -= (int)decrement;
                        if (cityBonus[index] <= 0)
                        {
                            cityBonus[index] = 0;
                            // Clears the running total so the next player's count starts from slow
                            // again.
                            decrement = 0f;
                        }

                        return;
                    }
                }

                index++;
                if (index > 3)
                {
                    index = 0;
                }
            }
        }

        /// <summary>
        /// count is read in tenths of a star. Example: 27 draws 2 whole stars, then a third star
        /// cropped to 7/10 of its width.
        /// </summary>
        private void DrawAbility(SpriteBatch spriteBatch, string text, float count, Vector2 position, bool increased)
        {
            StringBuilder builder = ScreenManager.Text;
            builder.Copy(text);
            if (increased)
            {
                builder.Append(" +");
            }

            DrawText.Carved(spriteBatch, font, builder, position, TransitionAlpha);

            position += new Vector2(8, font.LineSpacing + 5);
            Color shadow = new Color(16, 16, 16, 192) * TransitionAlpha;
            Vector2 origin = new Vector2(starImage.Width / 2, starImage.Height / 2);

            int wholeStars = (int)(count / 10);
            int remainder = (int)count - (wholeStars * 10);
            // Once raised for a pulsing star, scale is not reset; it only affects stars drawn
            // after it.
            float scale = 0.25f;
            for (int i = 0; i < wholeStars; i++)
            {
                // With an exact multiple of ten, the last whole star pulses; otherwise the partial
                // star pulses instead.
                if (increased && remainder == 0 && i == (wholeStars - 1))
                {
                    scale = 0.25f + fadeScale;
                }

                spriteBatch.Draw(starImage, position + new Vector2(2, 2), null, shadow, 0f, origin, scale, 0, 0f);
                spriteBatch.Draw(starImage, position, null, Color.White * TransitionAlpha, 0f, origin, scale, 0, 0f);

                position += new Vector2(16, 0);
            }

            if (remainder > 0)
            {
                if (increased)
                {
                    scale = 0.25f + fadeScale;
                }

                // Crops the source to the remainder's share of a 64-px-wide image; remainder 7
                // gives 64*7/10 = 44 px.
                Rectangle recSource = new Rectangle(0, 0, 64 * remainder / 10, 64);
                spriteBatch.Draw(starImage, position + new Vector2(2, 2), null, shadow, 0f, origin, scale, 0, 0f);
                // A dim full star is drawn first, so the cropped bright part reads as a partly
                // filled star.
                spriteBatch.Draw(starImage, position, null, new Color(64, 64, 64, 192) * TransitionAlpha, 0f, origin, scale, 0, 0f);
                spriteBatch.Draw(starImage, position, recSource, Color.White * TransitionAlpha, 0f, origin, scale, 0, 0f);
            }
        }

        private void DrawPlayer(SpriteBatch spriteBatch, Vector2 position, int index)
        {
            PlayerData playerData = GameApp.Instance.GData.Player[index];
            if (playerData == null)
            {
                return;
            }

            City city = GameApp.Instance.GData.CityList[GameApp.Instance.GData.CitySelected];

            Color color = new Color(255, 255, 255, 255) * TransitionAlpha;

            StringBuilder builder = ScreenManager.Text;

            //Draw Icon
            int row = index / 2;
            // Maps the slot to a 2×2 grid of 128-px cells on PlayerPic: 0→(0,0), 1→(1,0), 2→(0,1),
            // 3→(1,1). Slots 1 and 3 are mirrored.
            int col = index - (row * 2);
            Rectangle source = new Rectangle(col * 128, row * 128, 128, 128);
            SpriteEffects mirror = 0;
            if (index == 1 || index == 3)
            {
                mirror = SpriteEffects.FlipHorizontally;
            }
            spriteBatch.Draw(GameApp.Instance.Res.PlayerPic, new Rectangle((int)position.X, (int)position.Y + 20, 80, 80), source, color, 0, Vector2.Zero, mirror, 0);

            //Draw Standard
            int shots = city.Stats[index].Shots;
            int hits = city.Stats[index].Hits;
            int percent = 0;
            if (shots > 0)
            {
                // Integer division truncates: 7 hits from 9 shots gives 77; with zero shots the
                // result stays 0.
                percent = (hits * 100) / shots;
            }

            // Shows the score minus the bonus not yet counted, so the number rises while Update
            // drains cityBonus.
            int score = (playerData.Score - cityBonus[index]);

            builder.Copy(Strings.StatsScoreNF);
            builder.AppendInt(score, 6);
            DrawText.Carved(spriteBatch, font, builder, position + new Vector2(100, 2), TransitionAlpha);
            DrawText.Carved(spriteBatch, font, builder.Format(Strings.StatsKills, city.Stats[index].Kills), position + new Vector2(100, 32), TransitionAlpha);
            DrawText.Carved(spriteBatch, font, builder.Format(Strings.StatsShots, shots), position + new Vector2(100, 62), TransitionAlpha);
            DrawText.Carved(spriteBatch, font, builder.Format(Strings.StatsHits, hits, percent), position + new Vector2(100, 92), TransitionAlpha);

            DrawAbility(spriteBatch, Strings.AbilityEndurance, playerData.Endurance, position + new Vector2(280, -2), abilityIncreased[index, (int)PlayerAbilities.Endurance]);
            DrawAbility(spriteBatch, Strings.AbilityAgility, playerData.Agility, position + new Vector2(280, 39), abilityIncreased[index, (int)PlayerAbilities.Agility]);
            DrawAbility(spriteBatch, Strings.AbilityAccuracy, playerData.Accuracy, position + new Vector2(280, 80), abilityIncreased[index, (int)PlayerAbilities.Accuracy]);
        }

        public override void Draw(GameTime gameTime)
        {
            GraphicsDevice device = ScreenManager.GraphicsDevice;
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            // Darkens the screens beneath to at most half strength.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 0.5f);

            Color color = Color.White * TransitionAlpha;
            StringBuilder builder = ScreenManager.Text;
            
            spriteBatch.Begin();

            //Draw Back Board
            spriteBatch.Draw(background, backgroundRectangle, color);

            //Draw Time
            builder.Format(Strings.StatsTime, totalTime);
            Vector2 position = new Vector2(backgroundRectangle.X + backgroundRectangle.Width / 2, backgroundRectangle.Y + 24 + (font.LineSpacing / 2));
            Vector2 origin = new Vector2(font.MeasureString(builder).X / 2, font.LineSpacing / 2);
            DrawText.Carved(spriteBatch, font, builder, position, TransitionAlpha, origin, 1.2f);

            //Draw Player
            position = new Vector2(backgroundRectangle.X + 40, backgroundRectangle.Y + 64);
            // The main dialog always shows the controlling player.
            int index = (int)ControllingPlayer.Value;
            DrawPlayer(spriteBatch, position, index);

            //Draw Info
            for (int i = 0; i < menuInfo.Count; i++)
            {
                menuInfo[i].Draw(this, gameTime);
            }

            //Draw Stats
            if (playerCount > 1)
            {
                // Total height of the other players' panels: (n−1) panels of 160 px plus (n−2)
                // gaps of 20 px. Example: 3 players give 340 px, which is centered vertically.
                int space = ((playerCount - 1) * 160) + ((playerCount - 2) * 20);
                position = new Vector2(680, (device.Viewport.Height - space) / 2);

                // Visits the three slots after the controlling one, wrapping past 3 to 0.
                for (int i = 0; i < 3; i++)
                {
                    index++;
                    if (index > 3)
                    {
                        index = 0;
                    }

                    if (GameApp.Instance.GData.Player[index] != null && GameApp.Instance.GData.Player[index].Active)
                    {
                        spriteBatch.Draw(background, new Rectangle(640, (int)position.Y, 512, 160), color);

                        position.Y += 20;
                        DrawPlayer(spriteBatch, position, index);
                        // Together with the earlier 20 px, each panel advances 180 px: a 160-px
                        // panel plus a 20-px gap.
                        position.Y += 160;
                    }
                }
            }

            spriteBatch.End();
        }
    }

    public class MenuInfo
    {
        /// <summary>
        /// Frame numbers passed to ButtonABXY.Draw to pick which button icon is shown.
        /// </summary>
        public const int Ok = 0, Cancel = 1, Help = 2;
        //  Properties
        public Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }
        public string Text
        {
            get { return text; }
            set { text = value; }
        }
        
        //  Members
        private int image;
        private string text;
        private Vector2 position;

        public MenuInfo(string text, int image, Vector2 position)
        {
            this.text = text;
            this.image = image;
            this.position = position;
        }

        public Vector2 GetLength()
        {
            // Text width plus 36 px, which covers the button icon and its spacing.
            return GameApp.Instance.Res.FontInfo.MeasureString(text) + new Vector2(36, 0);
        }

        public static void CenterPositions(List<MenuInfo> menuInfo, float x0, float y0)
        {
            float space = 20;
            float total = 0;
            for (int i = 0; i < menuInfo.Count; i++)
            {
                total += menuInfo[i].GetLength().X;
            }
            // One 20-px gap between each pair of prompts; an empty list would subtract a gap.
            total += space * (menuInfo.Count - 1);

            // Starts at the row's left edge plus 16. Example: a single prompt of width W starts at
            // x0 − W/2 + 16.
            float x = x0 - total / 2 + 16;

            for (int i = 0; i < menuInfo.Count; i++)
            {
                menuInfo[i].Position = new Vector2(x, y0);
                x += menuInfo[i].GetLength().X + space;
            }
        }
        
        public virtual void Draw(Screen screen, GameTime gameTime)
        {
            ScreenManager screenManager = screen.ScreenManager;
            SpriteBatch spriteBatch = screenManager.SpriteBatch;
            SpriteFont font = GameApp.Instance.Res.FontInfo;

            Color color = Color.White * screen.TransitionAlpha;
            Color textColor = Const.DarkBrown * screen.TransitionAlpha;

            Vector2 origin = new Vector2(0, font.LineSpacing / 2);

            GameApp.Instance.Res.ButtonABXY.Draw(spriteBatch, position, color, 0.5f, image);
            // The text starts 20 px right of the icon and, through origin, is vertically centered
            // on position.Y.
            spriteBatch.DrawString(font, text, position + new Vector2(20, 0), textColor, 0, origin, 1.0f, SpriteEffects.None, 0);
        }
    }
}
