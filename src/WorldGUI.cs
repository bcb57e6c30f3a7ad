/*
 * Draws the in-game HUD: a city bar at the bottom, a panel in each corner for every active player,
 * an extended stats panel per player, join prompts for empty slots, and a single warning line.
 * Every picture comes from one atlas texture through fixed source rectangles. Fades are kept in
 * FadeInfo values. PressButton and WarningInfo start a fade, Update advances it each frame, and
 * Draw reads the resulting alpha. Draw must store the screen transition alpha first, because every
 * helper multiplies by it.
 */
using System;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;

namespace XnaGame
{
    /// <summary>
    /// Fade state: alpha is the current opacity in 0..1, fade is +1 while fading in, -1 while
    /// fading out and 0 when steady, and time counts how long alpha has stayed at exactly 1.
    /// </summary>
    struct FadeInfo
    {
        public float alpha;
        public int fade;
        public TimeSpan time;

        public void Initialize()
        {
            alpha = 0;
            fade = 0;
            time = TimeSpan.Zero;
        }
    }

    class WorldGUI
    {
        private Texture2D texture;

        /// <summary>
        /// One extended-panel fade per player slot, indexed 0..3 like the corner positions.
        /// </summary>
        FadeInfo[] infoEx = new FadeInfo[4];

        FadeInfo warningFade;
        /// <summary>
        /// Selects the message in DrawWarningInfo (0 to 3; any other value draws nothing).
        /// </summary>
        int warningCode;
        /// <summary>
        /// True only for code 0, which lets Update hide that message on its own through
        /// CheckWarningExitCity.
        /// </summary>
        bool warningExitCity;
        
        /// <summary>
        /// Length of one fade in either direction, used for both the player panels and the warning.
        /// </summary>
        TimeSpan infoExTransitionTime = TimeSpan.FromMilliseconds(500);
        /// <summary>
        /// Copied from the argument of Draw at its start and multiplied into every alpha, so
        /// helpers called outside Draw would use the previous frame's value.
        /// </summary>
        float TransitionAlpha;

        /// <summary>
        /// Scratch digit buffer for DrawNumber, sized for the six-digit score.
        /// </summary>
        int[] NumberArray = new int[6];

        private Vector2 GetDeltaPosition( int chamber )
        {
            return new Vector2(DeltaPos[chamber, 0], DeltaPos[chamber, 1]);
        }

        private ScreenManager ScreenManager;

        /// <summary>
        /// Six offsets of about 8 pixels around the centre of the ammo ring, in screen coordinates:
        /// top, upper-left, lower-left, bottom, lower-right, upper-right.
        /// </summary>
        private int[,] DeltaPos = new[,] { { 0, -8 }, { -7, -4 }, { -7, 4 }, { 0, 8 }, { 7, 4 }, { 7, -4 } };

        /// <summary>
        /// Set from outside; an inactive slot whose flag is true shows the join prompt instead of a
        /// panel.
        /// </summary>
        public bool[] playerToConnect = new bool[4];

        public WorldGUI(Texture2D gui, ScreenManager screenManager)
        {
            texture = gui;
            ScreenManager = screenManager;

            for (int i = 0; i < 4; i++)
            {
                infoEx[i].Initialize();
            }

            warningFade.Initialize();
        }

        /// <summary>
        /// Centres a 256x32 bar near the bottom at half the transition alpha and writes "name -
        /// guns" for the selected city. For example, a 1280x720 viewport puts the bar at (512, 614)
        /// and the text centre at (640, 630).
        /// </summary>
        void DrawInfoCity(SpriteBatch spriteBatch, int guns)
        {
            GraphicsDevice device = GameApp.Instance.GraphicsDevice ;
            SpriteFont font = GameApp.Instance.Res.FontHand;
            StringBuilder text = ScreenManager.Text;
            float alpha = TransitionAlpha * 0.5f;

            Microsoft.Xna.Framework.Rectangle rect = new Microsoft.Xna.Framework.Rectangle(device.Viewport.Width / 2 - 128, device.Viewport.Height - 106, 256, 32);
            spriteBatch.Draw(texture, rect, new Microsoft.Xna.Framework.Rectangle(0, 0, 256, 32), Microsoft.Xna.Framework.Color.White * alpha);

            text.Copy(GameApp.Instance.GData.CityList[GameApp.Instance.GData.CitySelected].Name)
                .Append(" - ").AppendInt(guns);
            DrawText.CarvedCentered(spriteBatch, font, text, new Vector2(device.Viewport.Width / 2, device.Viewport.Height - 90), alpha, 1f);
        }

        /// <summary>
        /// The digit count is replaced by what CreateNumberArray returns. Each digit is a 12x20
        /// cell on atlas row 32 at x = digit*12, so 7 reads from x 84. Position is the left edge
        /// and the vertical centre.
        /// </summary>
        void DrawNumber(SpriteBatch spriteBatch, Vector2 position, int number, int digits, Color color)
        {
            digits = DrawText.CreateNumberArray(number, digits, NumberArray);

            int width = 12;
            int height = 20;
            int x = (int)position.X;
            int y = (int)position.Y - height / 2;
            for (int i = 0; i < digits; i++)
            {
                spriteBatch.Draw(texture, new Microsoft.Xna.Framework.Rectangle(x, y, width, height), new Microsoft.Xna.Framework.Rectangle(NumberArray[i] * width, 32, width, height), color);
                x += width;
            }
        }

        /// <summary>
        /// Draws the 26x26 cylinder centred on position, then one 8x8 dot per round at the DeltaPos
        /// slots. A count of 2 fills slots 0 and 1, or slots 5 and 4 while loading. A count above 6
        /// indexes past DeltaPos.
        /// </summary>
        void DrawAmmo(SpriteBatch spriteBatch, Vector2 position, int count, Color color, bool loading )
        {
            spriteBatch.Draw(texture, new Microsoft.Xna.Framework.Rectangle((int)position.X - 13, (int)position.Y - 13, 26, 26), new Microsoft.Xna.Framework.Rectangle(216, 52, 26, 26), color);
            for (int i = 0; i < count; i++)
            {
                Vector2 pos = position;
                if (loading)
                    pos += GetDeltaPosition(5 - i);
                else
                    pos += GetDeltaPosition(i);
                spriteBatch.Draw(texture, new Microsoft.Xna.Framework.Rectangle((int)pos.X - 4, (int)pos.Y - 4, 8, 8), new Microsoft.Xna.Framework.Rectangle(156, 32, 8, 8), color);
            }
        }

        /// <summary>
        /// Draws the ability icon, then one full pip for each 10 points and a partial pip for the
        /// remainder. For 37.5, full is 3 and rest is 37-30 = 7, so the last pip shows 12*7/10 = 8
        /// pixels over a dim backing pip.
        /// </summary>
        void DrawAbility(SpriteBatch spriteBatch, int ability, float count, Vector2 position, float alpha)
        {
            SpriteFont font = GameApp.Instance.Res.FontHand;
            Microsoft.Xna.Framework.Color color = Microsoft.Xna.Framework.Color.White * alpha;
            spriteBatch.Draw(texture, position, new Microsoft.Xna.Framework.Rectangle(168 + ability * 12, 32, 12, 12), color);
            position.X += 14;
            int full = (int)(count / 10);
            int rest = (int)count - full * 10;
            for (int i = 0; i < full; i++)
            {
                spriteBatch.Draw(texture, position, new Microsoft.Xna.Framework.Rectangle(204, 32, 12, 12), color);
                position.X += 12;
            }
            if (rest > 0)
            {
                Microsoft.Xna.Framework.Rectangle lastRect = new Microsoft.Xna.Framework.Rectangle(204, 32, 12 * rest / 10, 12);
                spriteBatch.Draw(texture, position, new Microsoft.Xna.Framework.Rectangle(204, 32, 12, 12), new Microsoft.Xna.Framework.Color(64, 64, 64, 128) * alpha);
                spriteBatch.Draw(texture, position, lastRect, color);
            }
        }

        /// <summary>
        /// Anchor 128 pixels in from the side and 72 from the top or bottom edge for slots 0..3
        /// (top-left, top-right, bottom-left, bottom-right); any other index gives the zero vector.
        /// </summary>
        private Vector2 InfoPlayerPosition(int index)
        {
            GraphicsDevice device = GameApp.Instance.GraphicsDevice;
            const int width = 128;
            const int height = 72;
            Vector2 position = Vector2.Zero;
            switch (index)
            {
                case 0:
                        position = new Vector2(width, height);
                        break;
                case 1:
                        position = new Vector2(device.Viewport.Width - width, height);
                        break;
                case 2:
                        position = new Vector2(width, device.Viewport.Height - height);
                        break;
                case 3:
                        position = new Vector2(device.Viewport.Width - width, device.Viewport.Height - height);
                        break;
            }
            return position;
        }

        void DrawActionButton(SpriteBatch spriteBatch, Vector2 position, int index, string text, float alpha)
        {
            // The 24 extra pixels cover the 20-pixel icon and a gap; the whole button is then
            // centred horizontally on position and lifted 10 pixels.
            int width = (int)GameApp.Instance.Res.FontHand.MeasureString(text).X + 24;

            position += new Vector2(-width / 2, -10);
            spriteBatch.Draw(texture, position, new Microsoft.Xna.Framework.Rectangle(216, 32, 20, 20), Microsoft.Xna.Framework.Color.White * alpha);
            spriteBatch.DrawString(GameApp.Instance.Res.FontHand, text, position + new Vector2(24, -3), Microsoft.Xna.Framework.Color.Yellow * alpha);
        }

        /// <summary>
        /// Same layout as DrawActionButton, with the health warning icon and string.
        /// </summary>
        void DrawHealthWarning(SpriteBatch spriteBatch, Vector2 position, int index, float alpha)
        {
            int width = (int)GameApp.Instance.Res.FontHand.MeasureString(Strings.WarningHealth).X + 24;

            position += new Vector2(-width / 2, -10);
            spriteBatch.Draw(texture, position, new Microsoft.Xna.Framework.Rectangle(216, 100, 20, 20), Microsoft.Xna.Framework.Color.White * alpha);
            spriteBatch.DrawString(GameApp.Instance.Res.FontHand, Strings.WarningHealth, position + new Vector2(24, -3), Microsoft.Xna.Framework.Color.Yellow * alpha);
        }

        /// <summary>
        /// Same layout again, with the reload icon and string.
        /// </summary>
        void DrawReloadWarning(SpriteBatch spriteBatch, Vector2 position, int index, float alpha)
        {
            int width = (int)GameApp.Instance.Res.FontHand.MeasureString(Strings.WarningReload).X + 24;

            position += new Vector2(-width / 2, -10);
            spriteBatch.Draw(texture, position, new Microsoft.Xna.Framework.Rectangle(236, 32, 20, 20), Microsoft.Xna.Framework.Color.White * alpha);
            spriteBatch.DrawString(GameApp.Instance.Res.FontHand, Strings.WarningReload, position + new Vector2(24, -3), Microsoft.Xna.Framework.Color.Yellow * alpha);
        }

        /// <summary>
        /// Draws one corner panel: a 108-pixel frame and portrait, ammo cylinders, a health bar,
        /// score, Ammo45 and FAK counts, and at most one action or health hint plus a reload hint.
        /// </summary>
        void DrawPlayerInfo(SpriteBatch spriteBatch, int index, int holsters)            
        {
            Vector2 position = InfoPlayerPosition(index);
            float alpha = TransitionAlpha * 0.8f;
            
            Microsoft.Xna.Framework.Color colorHealth = Microsoft.Xna.Framework.Color.White;
            Microsoft.Xna.Framework.Color colorInfo = Microsoft.Xna.Framework.Color.White * alpha;
            Microsoft.Xna.Framework.Color colorPicture = colorInfo * 0.8f;
            GunmanHuman gunman = GameApp.Instance.GData.Objects3D.Item[index] as GunmanHuman;

            if ( gunman == null )
                return;

            // Scales health to the 84-pixel bar. Above 32, red is (64-h)/32, so it is 0 or less
            // from 64 up and rises toward 1 near 33. At 32 and below, green falls from 1 to 0. For
            // example, Health 50 gives 42 and red 0.6875.
            int health = gunman.Health * 84 / 100;
            if (health > 32)
                colorHealth = new Microsoft.Xna.Framework.Color((64-health) / 32.0f, 1, 0);
            else
                colorHealth = new Microsoft.Xna.Framework.Color(1, health / 32.0f, 0);

            // Bottom and right anchors are shifted by the 108-pixel panel size so the panel grows
            // toward the screen centre.
            if (index > 1)  position.Y -= 108;
            if (index == 1 || index == 3) position.X -= 108;

            // A healthy frame stays white; a low-health frame takes the health colour.
            if (health > 32)
            {
                spriteBatch.Draw(texture, position, new Microsoft.Xna.Framework.Rectangle(0, 52, 108, 108), colorInfo);
            }
            else
            {
                spriteBatch.Draw(texture, position, new Microsoft.Xna.Framework.Rectangle(0, 52, 108, 108), colorHealth * alpha);
            }

            // Portraits sit in a 2x2 grid of 128-pixel cells, so index 3 gives row 1, column 1 at
            // (128, 128).
            int row = index / 2;
            int column = index - (row*2);
            Microsoft.Xna.Framework.Rectangle myRectangle = new Microsoft.Xna.Framework.Rectangle(column * 128, row * 128, 128, 128);
            spriteBatch.Draw(GameApp.Instance.Res.PlayerPic, new Microsoft.Xna.Framework.Rectangle((int)position.X + 6, (int)position.Y + 2, 96, 96), myRectangle, colorPicture);

            // Holsters 1 and 2 each enable one cylinder (GunAmmo[0] on the right, GunAmmo[1] on
            // the left), and 3 enables both.
            if (holsters == 2 || holsters == 3)
                DrawAmmo(spriteBatch, position + new Vector2(14, 94), gunman.GunAmmo[1], colorPicture, gunman.Loading );
            if (holsters == 1 || holsters == 3)
                DrawAmmo(spriteBatch, position + new Vector2(94, 94), gunman.GunAmmo[0], colorPicture, gunman.Loading );

            // The info strip goes beside the panel on the side facing the screen centre: right of
            // it for left corners, 100 pixels left of it for right corners.
            if (index == 0 || index == 2)
            {
                position.X += 108;
            }
            else
            {
                position.X -= 100;
            }
            spriteBatch.Draw(texture, position + new Vector2(0, 26), new Microsoft.Xna.Framework.Rectangle(108, 52, 100, 12), colorInfo);
            // The destination width is the scaled health, while the source width is raw Health, so
            // a Health of 100 squeezes 100 source pixels into 84.
            Microsoft.Xna.Framework.Rectangle myProgressBar = new Microsoft.Xna.Framework.Rectangle((int)position.X + 8, (int)position.Y + 28, health, 8);
            spriteBatch.Draw(texture, myProgressBar, new Microsoft.Xna.Framework.Rectangle(108, 64, gunman.Health, 8), colorHealth * alpha);

            Microsoft.Xna.Framework.Color colorPlayer = Const.PlayerColor[index] * alpha;
            // Score in six digits and the player's colour.
            DrawNumber(spriteBatch, position + new Vector2(14, 52), GameApp.Instance.GData.Player[index].Score, 6, colorPlayer);

            spriteBatch.Draw(texture, position + new Vector2(14, 62), new Microsoft.Xna.Framework.Rectangle(137, 32, 6, 20), colorInfo);
            // Ammo45 and FAK show one digit each.
            DrawNumber(spriteBatch, position + new Vector2(22, 72), gunman.Ammo45, 1, colorPlayer);

            spriteBatch.Draw(texture, position + new Vector2(50, 62), new Microsoft.Xna.Framework.Rectangle(144, 32, 12, 20), colorInfo);
            DrawNumber(spriteBatch, position + new Vector2(62, 72), gunman.FAK, 1, colorPlayer);

            bool buttonShow = false;
            // The action button appears only for the starting player standing at a CitySign;
            // otherwise a hurt player (1..80) who has a FAK gets the health hint instead.
            if (gunman.ActionObject != null && gunman.ActionObject is CitySign && index == (int)GameApp.Instance.StartPlayer.Value)
                buttonShow = true;

            if (buttonShow)
            {
                DrawActionButton(spriteBatch, position + new Vector2(50, 10), index, Strings.Action2, alpha);
            }
            else if (gunman.Health > 0 && gunman.Health <= 80 && gunman.FAK > 0)
            {
                DrawHealthWarning(spriteBatch, position + new Vector2(50, 10), index, alpha);
            }

            if (gunman.ReloadWarning)
            {
                DrawReloadWarning(spriteBatch, position + new Vector2(50, 98), index, alpha);
            }
        }

        /// <summary>
        /// Combines the transition alpha, 0.8 and this slot's fade. It places the ability bars
        /// below top panels or above bottom panels, and then the kill, shot and hit lines.
        /// </summary>
        void DrawPlayerInfoEx(SpriteBatch spriteBatch, int index )
        {
            Vector2 position = InfoPlayerPosition(index);
            SpriteFont font = GameApp.Instance.Res.FontHand;
            PlayerData player = GameApp.Instance.GData.Player[index];
            float alpha = TransitionAlpha * 0.8f;
            alpha *= infoEx[index].alpha;

            if (index == 0 || index == 2)
            {
                position.X += 32;
            }
            else
            {
                position.X -= 176;
            }

            if (index < 2)
            {
                position.Y += 116;
            }
            else
            {
                position.Y -= 160;
            }

            DrawAbility(spriteBatch, 0, player.Endurance, position + new Vector2(0, 0), alpha);
            DrawAbility(spriteBatch, 1, player.Agility, position + new Vector2(0, 16), alpha); 
            DrawAbility(spriteBatch, 2, player.Accuracy, position + new Vector2(0, 32), alpha);

            if (index < 2)
            {
                position+=new Vector2(4, 46);
            }
            else
            {
                position += new Vector2(4, -66);
            }

            Microsoft.Xna.Framework.Color colorInfo = Microsoft.Xna.Framework.Color.Yellow * alpha;
            StringBuilder text = ScreenManager.Text;
            int shots = player.Stats.Shots;
            int hits = player.Stats.Hits;
            // Zero shots leaves the percentage at 0 instead of dividing by zero; 7 hits of 20
            // shots gives 35.
            int percent = 0;
            if (shots > 0)
                percent = hits * 100 / shots;
            spriteBatch.DrawString(font, text.Format(Strings.StatsKills, player.Stats.Kills), position, colorInfo);
            spriteBatch.DrawString(font, text.Format(Strings.StatsShots, shots), position + new Vector2(0, 19), colorInfo);
            spriteBatch.DrawString(font, text.Format(Strings.StatsHits, hits, percent), position + new Vector2(0, 38), colorInfo);
        }

        /// <summary>
        /// Draws a dim join prompt at 0.4 alpha. The frame appears only when PlayerData exists for
        /// the slot, while the portrait and a button icon, pulsing between scale 1 and 1 ± 0.1,
        /// always appear.
        /// </summary>
        void DrawPlayerToConnect(SpriteBatch spriteBatch, int index )            
        {
            Vector2 position = InfoPlayerPosition( index );
            float alpha = TransitionAlpha * 0.4f;
            Microsoft.Xna.Framework.Color colorInfo = Microsoft.Xna.Framework.Color.White * alpha;

            if (index > 1)  position.Y-=108;
            if (index == 1 || index == 3) position.X -= 108;

            if (GameApp.Instance.GData.Player[index] != null )
            {
                spriteBatch.Draw(texture, position, new Microsoft.Xna.Framework.Rectangle(0, 52, 108, 108), colorInfo);
            }

            int row = index / 2;
            int column = index - (row*2);
            Microsoft.Xna.Framework.Rectangle myRectangle = new Microsoft.Xna.Framework.Rectangle(column * 128, row * 128, 128, 128);
            spriteBatch.Draw(GameApp.Instance.Res.PlayerPic, new Microsoft.Xna.Framework.Rectangle((int)position.X + 6, (int)position.Y + 2, 96, 96), myRectangle, colorInfo);
            if (index == 0 || index == 2)
            {
                position += new Vector2(108, 0);
            }
            else
            {
                position += new Vector2(-64, 0);
            }

            const float AvgScale = 1.0f;
            float helpScale = AvgScale + Helper.Pulsate * 0.1f;
            GameApp.Instance.Res.ButtonGBS.Draw(spriteBatch, position + new Vector2(32, 48), Microsoft.Xna.Framework.Color.White * alpha, helpScale, 3);
        }

        void DrawWarningInfo(SpriteBatch spriteBatch)            
        {
            GraphicsDevice device = GameApp.Instance.GraphicsDevice;
            SpriteFont font = GameApp.Instance.Res.FontHand;
            // The warning is centred 160 pixels above the bottom edge.
            Vector2 position = new Vector2(device.Viewport.Width / 2, device.Viewport.Height - 160);
            float alpha = TransitionAlpha * warningFade.alpha;

            switch (warningCode)
            {
                case 0:
                    DrawText.Normal(spriteBatch, font, Strings.WarningExitCity, position, Microsoft.Xna.Framework.Color.Yellow * alpha, 1, 1);
                    break;
                case 1:
                    DrawText.Normal(spriteBatch, font, Strings.WarningOutOfAmmo1, position, Microsoft.Xna.Framework.Color.Yellow * alpha, 1, 1);
                    break;
                case 2:
                    DrawText.Normal(spriteBatch, font, Strings.WarningOutOfAmmo2, position, Microsoft.Xna.Framework.Color.Yellow * alpha, 1, 1);
                    break;
                case 3:
                    StringBuilder text = ScreenManager.Text;
                    // Code 3 shows the starting player as a 1-based number.
                    text.Format(Strings.WarningAddPlayer, (int)GameApp.Instance.StartPlayer.Value + 1);
                    DrawText.Normal(spriteBatch, font, text, position, Color.Yellow * alpha, 1, 1);
                    break;
            }            
        }

        public void PressButton( int index )
        {
            // A press toggles only when the panel is fully hidden or fully shown; presses mid-fade
            // are ignored. Each press starts the shown time afresh.
            infoEx[index].time = TimeSpan.Zero;
            if (infoEx[index].alpha == 0)
                infoEx[index].fade = 1;

            if (infoEx[index].alpha == 1)
                infoEx[index].fade = -1;
        }

        /// <summary>
        /// Code 0 is the exit-city warning.
        /// </summary>
        public void WarningInfo(int code)
        {
            // A repeated warning while fully visible just resets its timer and swaps the text; one
            // that is fading out fades back in.
            if (warningFade.alpha < 1 || warningFade.fade < 0)
                warningFade.fade = 1;

            warningFade.time = TimeSpan.Zero;
            warningCode = code;
            // Only code 0 arms the automatic dismissal checked in Update; any later code disarms
            // it.
            if (code == 0)
            {
                warningExitCity = true;
            }
            else
            {
                warningExitCity = false;
            }
        }

        /// <summary>
        /// Returns as soon as any human gunman is away from a CitySign. Only when all of them are
        /// at one, and the warning is fully shown, does it start the fade-out; a fade-in still
        /// running is left alone.
        /// </summary>
        private void CheckWarningExitCity()
        {
            for (int i = 0; i < 4; i++)
            {
                GunmanHuman gunman = GameApp.Instance.GData.Objects3D.Item[i] as GunmanHuman;
                if (gunman == null)
                    continue;
                if (!(gunman.ActionObject is CitySign))
                    return;
            }

            if (warningFade.alpha == 1)
                warningFade.fade = -1;
        }

        /// <summary>
        /// While fading, alpha moves by elapsed/time per frame; a 16.7 ms frame with 500 ms is
        /// about 0.033, roughly 30 frames. When alpha crosses a bound it is clamped and fade stops,
        /// which makes the later exact comparison with 1 work. Alpha held at 1 accumulates time
        /// until totalTime, then fades out. Alpha resting at 0 stays idle.
        /// </summary>
        private void UpdateTransition(GameTime gameTime, ref FadeInfo info, TimeSpan time, TimeSpan totalTime)
        {
            if (info.fade != 0)
            {
                float transitionDelta = (float)(gameTime.ElapsedGameTime.TotalMilliseconds / time.TotalMilliseconds);
                int fade = info.fade;
                info.alpha += transitionDelta * fade;

                if ((fade < 0 && info.alpha <= 0) || (fade > 0 && info.alpha >= 1))
                {
                    info.alpha = MathHelper.Clamp(info.alpha, 0, 1);
                    info.fade = 0;
                }
            }
            else if (info.alpha == 1)
            {
                info.time += gameTime.ElapsedGameTime;
                if (info.time > totalTime)
                {
                    info.fade = -1;
                    info.time = TimeSpan.Zero;
                }
            }
        }

        /// <summary>
        /// Player panels hold for 10 seconds and the warning for 5, both with 500 ms fades.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            for (int i = 0; i < 4; i++)
            {
                UpdateTransition(gameTime, ref infoEx[i], infoExTransitionTime, TimeSpan.FromSeconds(10));
            }

            UpdateTransition(gameTime, ref warningFade, infoExTransitionTime, TimeSpan.FromSeconds(5));
            if (warningFade.alpha > 0 && warningExitCity)
                CheckWarningExitCity();
        }

        /// <summary>
        /// Draw order is city bar, then players in slot order, then the warning, so later items
        /// overlap earlier ones.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, ref Matrix viewproj, float transitionAlpha, int guns)
        {
            TransitionAlpha = transitionAlpha;

            DrawInfoCity(spriteBatch, guns);

            for (int i = 0; i < 4; i++)
            {
                PlayerData playerdata = GameApp.Instance.GData.Player[i];
                // An active player gets a panel, and the extended panel while it is still faded
                // in. Otherwise the join prompt shows only if that slot is flagged.
                if (playerdata != null && playerdata.Active)
                {
                    DrawPlayerInfo(spriteBatch, i, playerdata.Holsters);
                    if (infoEx[i].alpha > 0)
                        DrawPlayerInfoEx(spriteBatch, i);
                }
                else if (playerToConnect[i])
                {
                    DrawPlayerToConnect(spriteBatch, i);
                }
            }

            if (warningFade.alpha > 0)
            {
                DrawWarningInfo(spriteBatch);
            }
        }
    }
}
