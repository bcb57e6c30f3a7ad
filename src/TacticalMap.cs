using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace XnaGame
{

    /// <summary>
    /// Map screen where the controlling pad picks the next uncompleted city with the left stick,
    /// while other pads join with Start or leave with B. selectedCity is mirrored into
    /// GData.CitySelected. A value of -1 means no uncompleted city is left; Update reacts to it
    /// once by pushing PlayerWins. Every way out of the screen ends in Close, and UnloadContent
    /// picks the next screen from the exit and gameOver flags. Update advances the animation values
    /// (pulse, per-city fades, sight) that Draw reads.
    /// </summary>
    class TacticalMap : Screen
    {
        /// <summary>
        /// Help lines at the lower left, rebuilt by UpdateInfoButtons whenever the storage device
        /// state changes.
        /// </summary>
        List<MenuInfo> menuInfo = new List<MenuInfo>();

        protected Texture2D cityImage;
        protected Texture2D starImage;
        /// <summary>
        /// Index into GData.CityList, or -1 once every city is completed.
        /// </summary>
        int selectedCity;
        /// <summary>
        /// Highlight amount per city, from 0 to 1. It ramps toward 1 for the selected city and
        /// toward 0 for the others.
        /// </summary>
        float[] selectionFade;
        /// <summary>
        /// Value from 0 to 2, taken from a sine of total game time.
        /// </summary>
        float pulsate;

        /// <summary>
        /// Refreshed each input pass. It is true for pads that are connected but not active, and
        /// DrawPlayers shows a join icon for them.
        /// </summary>
        public bool[] playerToConnect = new bool[4];

        bool exit;
        bool gameOver;
        /// <summary>
        /// Ramps from 0 to 1 over a quarter second and scales the pulsing of the join icons.
        /// </summary>
        float startFade;
        /// <summary>
        /// Model built for a newly joined player. Update keeps calling its EndUpdate even while
        /// other screens cover this one.
        /// </summary>
        GunmanModel ChoosePlayer;
        /// <summary>
        /// Snapshot of whether a storage device was selected. Both the info layout and the save
        /// option depend on it.
        /// </summary>
        bool deviceSelected;

        Texture2D sightImage;
        Vector2 LS = Vector2.Zero;
        /// <summary>
        /// After a jump, the stick must return almost to centre before it can move the selection
        /// again, so holding it does not skip across many cities.
        /// </summary>
        bool LSEnableToMove;
        /// <summary>
        /// Grows one unit per second and restarts at 0.1 after passing 1.
        /// </summary>
        float SightSize = 0.1f;
        float SightAlpha = 1.0f;

        public TacticalMap()
        {
            selectedCity = AppInstance.GData.CitySelected;
            selectionFade = new float[AppInstance.GData.CityList.Count];

            cityImage = AppInstance.Res.City;
            starImage = AppInstance.Res.StarPic;
            sightImage = AppInstance.Res.Sight;
            UpdateInfoButtons();
            // If the stored city is already completed, the selection advances to the next
            // uncompleted one, or to -1.
            if (AppInstance.GData.CityList[selectedCity].Completed) NextCity(1);
        }

        public void AddMenuInfo(string text, int image)
        {
            float x;
            float y;

            x = GameApp.Instance.GraphicsDevice.Viewport.Width * 0.12f;
            y = 0;
            // With a storage device there are four lines, spaced 34 pixels upward from 90% of the
            // height. Without one there are three lines, spaced 36 from 86%. A 720-pixel viewport
            // gives 648, 614, 580, 546 in the first case.
            if (deviceSelected)
            {
                y = GameApp.Instance.GraphicsDevice.Viewport.Height * 0.90f;
                menuInfo.Add(new MenuInfo(text, image, new Vector2(x, y - menuInfo.Count * 34)));
            }
            else
            {
                y = GameApp.Instance.GraphicsDevice.Viewport.Height * 0.86f;
                menuInfo.Add(new MenuInfo(text, image, new Vector2(x, y - menuInfo.Count * 36)));
            }
        }

        public override void LoadContent()
        {
            // Players whose pads are no longer connected are marked inactive, except the start
            // player.
            for (int n = 0; n < 4; n++)
            {
                if (AppInstance.GData.IsPlayerActive(n))
                {
                    if (!GamePad.GetState((PlayerIndex)n).IsConnected &&
                        ((int)AppInstance.StartPlayer != n))
                    {
                        AppInstance.GData.Player[n].Active = false;
                    }
                }
            }
            GameHelper.MakePlayerPic(AppInstance.Res.Player);
        }

        public override void UnloadContent()
        {
            // The next screen depends on how the map was left: exit confirmed leads to
            // LoadMainMenu(0), game over to LoadMainMenu(1), and a chosen city to LoadWorld.
            if (exit)
                ScreenManager.AddScreen(new LoadMainMenu(0), ControllingPlayer);
            else
                if (!gameOver)
                    ScreenManager.AddScreen(new LoadWorld(), ControllingPlayer);
                else
                    ScreenManager.AddScreen(new LoadMainMenu(1), ControllingPlayer);
        }

        void ConfirmExitAccepted(object sender, PlayerIndexEventArgs e)
        {
            exit = true;
            Close();
        }


        /// <summary>
        /// Steps through the cities in the given direction, wrapping at both ends and skipping
        /// completed ones. If more than count steps pass without a match it gives -1. With three
        /// cities all completed, starting at 0, it visits 1, 2, 0, then at 1 n reaches 4 and the
        /// result is -1.
        /// </summary>
        void NextCity(int increment)
        {
            List<City> CityList = AppInstance.GData.CityList;
            int count = selectionFade.Length;
            int n = 0;
            do
            {
                selectedCity = selectedCity + increment;
                if (selectedCity < 0) selectedCity = count - 1;
                if (selectedCity >= count) selectedCity = 0;
                n++;
                if (n > count)
                {
                    selectedCity = -1;
                    break;
                }
            } while (CityList[selectedCity].Completed);
            AppInstance.GData.CitySelected = selectedCity;
        }

        void SearchLSMove(ref Vector2 ls)
        {
            // With no city selected there is no origin to search from.
            if (selectedCity == -1) return;

            List<City> CityList = AppInstance.GData.CityList;
            int n;

            Vector2 p0;
            Vector2 ps;
            Vector2 d;
            float angle;
            City city;
            int result = -1;
            // Starting the minimum at 10000 also ignores any candidate whose score is that large
            // or larger.
            float minDist = 10000;

            for (n = 0; n < CityList.Count; n++)
            {
                city = CityList[n];
                if ((!city.Completed) && (n != selectedCity))
                {
                    p0 = city.Position;

                    ps = AppInstance.GData.CityList[selectedCity].Position;      // origin
                    d = p0 - ps;
                    // Y is flipped because stick Y grows upward while screen Y grows downward, so
                    // both vectors are compared in the same frame.
                    d.Y = -d.Y;

                    float length;
                    float nextLength;
                    angle = XMath.VectorsAngle(ref ls, ref d);
                    if (angle <= MathHelper.ToRadians(45))
                    {
                        length = d.Length();
                        // The score grows with the off-axis angle, so a city straight ahead beats
                        // one farther to the side. At length 100 the score is 100 at 0 degrees and
                        // about 141 at 45 degrees.
                        nextLength = length * (float)Math.Cos(angle) + length * (float)Math.Sin(angle);
                        if (nextLength < minDist)
                        {
                            minDist = nextLength;
                            result = n;
                        }
                    }
                }
            }
            if (result >= 0)
            {
                // After a jump, further moves wait until HandleInput sees the stick back near
                // centre.
                LSEnableToMove = false;
                selectedCity = result;
                AppInstance.GData.CitySelected = selectedCity;
                PlaySound(Sound.MenuUpDown);
            }
        }

        /// <summary>
        /// A pad with no player data gets new data, a GunmanModel built from its gender, height and
        /// bulk, and a ChooseGunman screen over a background. A pad whose data already exists is
        /// just reactivated.
        /// </summary>
        void ActivatePlayer(int index)
        {
            if (AppInstance.GData.Player[index] == null)
            {
                AppInstance.GData.AddPlayer(index);
                PlayerData currentPlayer = AppInstance.GData.Player[index];
                currentPlayer.Active = true;
                Resources res = GameApp.Instance.Res;

                ChoosePlayer = new GunmanModel(index, res.PlayerModels[currentPlayer.Gender], res.GenderAnimationData[currentPlayer.Gender]);
                ChoosePlayer.Initialize(currentPlayer, res.Guns, res.Hats);
                ChoosePlayer.CreateBonesScale(currentPlayer.Height, currentPlayer.Bulk);
                ChoosePlayer.SetPositionYaw(Vector3.Zero, 180);

                ScreenManager.AddScreen(new BackgroundScreen(AppInstance.Res.BkWorld, 0.7f), null);
                this.ScreenManager.AddScreen(new ChooseGunman((PlayerIndex)index, ChoosePlayer, 1), (PlayerIndex)index);
            }
            else
            {
                AppInstance.GData.Player[index].Active = true;
                ChoosePlayer = null;
            }
        }

        public override void HandleInput(GameTime gameTime, InputManager input)
        {
            // Moving needs more than 0.2 of deflection, but re-arming needs less than 0.05. The
            // gap keeps a stick resting near the threshold from triggering repeatedly.
            LS = input.padState[((int)ControllingPlayer)].ThumbSticks.Left;
            float moveLs = LS.Length();
            if (LSEnableToMove)
            {
                if (moveLs > 0.2F) { SearchLSMove(ref LS); }
            }
            if (!LSEnableToMove)
            {
                if (moveLs < 0.05f) LSEnableToMove = true;
            }

            PlayerIndex playerIndex;

            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                // Select only closes the screen when a city is chosen. exit and gameOver stay
                // false, so UnloadContent loads the world.
                if (selectedCity >= 0)
                {
                    PlaySound(Sound.Select);
                    Close();
                    return;
                }

            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                PlaySound(Sound.Cancel);
                // Cancel only asks for confirmation; ConfirmExitAccepted sets exit before closing.
                MessageBox.YesNo(playerIndex, ConfirmExitAccepted, Strings.ConfirmAbandonLine1);
                return;
            }

            // Pressing Start on a connected inactive pad joins that player. The return limits
            // joining to one pad per frame.
            for (int n = 0; n < 4; n++)
            {
                if (input.padState[n].IsConnected && !AppInstance.GData.IsPlayerActive(n))
                {
                    playerToConnect[n] = true;
                    if (input.IsButtonPressed(Buttons.Start, (PlayerIndex)n, out playerIndex))
                    {
                        ActivatePlayer(n);
                        return;
                    }
                }
                else
                {
                    playerToConnect[n] = false;
                }
            }
            for (int n = 0; n < 4; n++)
            {
                // B on any active pad other than the start player's asks whether to drop that
                // player; ConfirmAbandonAccepted marks it inactive.
                if (input.IsButtonPressed(n, Buttons.B) &&
                    AppInstance.GData.IsPlayerActive(n) &&
                    (n != (int)AppInstance.StartPlayer))
                {
                    playerIndex = (PlayerIndex)n;
                    MessageBox.YesNo(playerIndex, ConfirmAbandonAccepted, string.Format(Strings.PlayerIndex, playerIndex.ToString()), Strings.ConfirmAbandonLine1);
                    return;
                }
            }

            if (input.IsButtonPressed(Buttons.Y, ControllingPlayer, out playerIndex))
                if (menuInfo.Count == 4)
                {
                    PlaySound(Sound.Select);
                    this.ScreenManager.AddScreen(new LoadSaveDlg(false), playerIndex);
                }
        }

        void ConfirmAbandonAccepted(object sender, PlayerIndexEventArgs e)
        {
            AppInstance.GData.Player[(int)e.PlayerIndex].Active = false;
        }


        protected void UpdateMenuInfoLocations()
        {
            int i;
            float t = (float)Math.Pow(TransitionPosition, 2);

            float x = ScreenManager.GraphicsDevice.Viewport.Width * 0.12f - (t * 200.0f);
            MenuInfo item;
            Vector2 pos;

            for (i = 0; i < menuInfo.Count; i++)
            {
                item = menuInfo[i];
                pos = item.Position;
                pos.X = x;
                item.Position = pos;
            }
        }

        void UpdateInfoButtons()
        {
            // deviceSelected must be set before the lines are added, because AddMenuInfo reads it
            // for spacing. The lines stack upward, so Navigate is at the bottom and Select at the
            // top.
            deviceSelected = AppInstance.StorageManager.IsDeviceSelected;
            menuInfo.Clear();
            AddMenuInfo(Strings.InfoNavigate, 4);
            if (deviceSelected) AddMenuInfo(Strings.InfoSave, 3);
            AddMenuInfo(Strings.InfoMainMenu, MenuInfo.Cancel);
            AddMenuInfo(Strings.InfoSelect, MenuInfo.Ok);
        }

        public override void Update(GameTime gameTime, bool focused, bool coveredByOtherScreen)
        {
            base.Update(gameTime, focused, coveredByOtherScreen);
            if (!IsExiting)
            {
                if (AppInstance.StorageManager.IsDeviceRemoved)
                    AppInstance.StorageManager.WarningDeviceRemoved();
                AppInstance.ShowGamePadDisconnected();
                // The help lines are rebuilt only when the device state has changed and this
                // screen has focus.
                if (focused && (deviceSelected != AppInstance.StorageManager.IsDeviceSelected)) UpdateInfoButtons();
            }

            if (ChoosePlayer != null) ChoosePlayer.EndUpdate(gameTime);
            // Everything below pauses while another screen covers this one or it lacks focus.
            if (coveredByOtherScreen || !focused) return;

            // gameOver makes sure PlayerWins is pushed only once.
            if ((selectedCity == -1) && (!gameOver))
            {
                gameOver = true;
                ScreenManager.AddScreen(new PlayerWins(), ControllingPlayer);
            }

            UpdateMenuInfoLocations();

            float seconds = (float)gameTime.ElapsedGameTime.TotalSeconds;

            SightSize = SightSize + seconds;
            if (SightSize > 1.0f) SightSize = 0.1f;
            // Starting from 1, the sequence runs 0.96, 0.9616, and so on, settling near 0.9615.
            SightAlpha = 1.0f - SightAlpha * 0.04f;
            if (SightAlpha < 0) SightAlpha = 0;

            double time = gameTime.TotalGameTime.TotalSeconds;

            // Range 0 to 2, with a period of about 0.785 seconds.
            pulsate = (float)Math.Sin(time * 8) + 1;

            // Four units per second, so a fade goes fully in or out in a quarter second.
            float fadeSpeed = seconds * 4;

            for (int i = 0; i < selectionFade.Length; i++)
            {
                bool select = (IsActive && (i == selectedCity));
                if (select)
                    selectionFade[i] = Math.Min(selectionFade[i] + fadeSpeed, 1);
                else
                    selectionFade[i] = Math.Max(selectionFade[i] - fadeSpeed, 0);

            }
            startFade = Math.Min(startFade + fadeSpeed, 1);
        }

        /// <summary>
        /// Inactive icons are drawn at half strength with a pulsing ring around them. The index
        /// maps onto a 2x2 grid: index 3 is row 1, col 1, which selects source (128,128) in
        /// PlayerPic and (96,32) in the button texture. The small button is placed in the matching
        /// quadrant of the icon.
        /// </summary>
        void DrawPlayerIcon(SpriteBatch spriteBatch, Vector2 position, int index, bool active)
        {
            Color color = Color.White * TransitionAlpha;
            if (!active) color *= 0.5f;

            const int size = 20;

            // Draw container
            AppInstance.Res.ButtonGBS.Draw(spriteBatch, position, color, 0.625f, 0);

            // Draw pic
            int row = index / 2;
            int col = index - row * 2;
            Rectangle rectSource = new Rectangle(col * 128, row * 128, 128, 128);
            spriteBatch.Draw(AppInstance.Res.PlayerPic, new Rectangle((int)position.X - 17, (int)position.Y - 17,
                                                                                 size * 2 - 6, size * 2 - 6), rectSource, color);

            // Draw Buttons
            rectSource = new Rectangle(64 + col * 32, row * 32, 32, 32);
            spriteBatch.Draw(AppInstance.Res.ButtonGBS.Texture, new Rectangle((int)position.X - size + col * size,
                                                                                 (int)position.Y - size + row * size, size, size), rectSource, color);

            // Press the flashing white color button.
            if (!active)
            {
                // The scale runs from 1 to 1.2 as the pulse swings, and grows in with startFade.
                float scale = 1 + pulsate * 0.1f * startFade;
                GameApp.Instance.Res.ButtonGBS.Draw(spriteBatch, position, Color.White * TransitionAlpha, scale * 0.5f, 3);
            }
        }

        void DrawPlayers(SpriteBatch spriteBatch)
        {
            int firstPlayerIndex = (int)AppInstance.StartPlayer;

            // The start player's icon sits alone at (154,508). The others are centred in a row
            // above it.
            DrawPlayerIcon(spriteBatch, new Vector2(154, 508), firstPlayerIndex, true);

            // Count active players and players connected.
            int count = 0;
            for (int n = 0; n < 4; n++)
            {
                if (n != firstPlayerIndex)
                {
                    if (AppInstance.GData.IsPlayerActive(n)||
                        playerToConnect[n])
                    {
                        count++;
                    }
                }
            }
            // The first pass only counts icons so the row can be centred. Three icons start at X
            // 112 and land at 112, 154, 196.
            if (count == 0) return;

            // Draw each icon.
            Vector2 position = new Vector2(154 - (count-1) * 21, 424);
            count = 0;
            bool active;
            for (int n = 0; n < 4; n++)
            {
                if (n != firstPlayerIndex)
                {
                    active = AppInstance.GData.IsPlayerActive(n);
                    if (active || playerToConnect[n])
                    {
                        DrawPlayerIcon(spriteBatch, position, n, active);
                        position.X+=42;
                        if (active) count++;
                    }
                }
            }
            // The counter is reused for active players only, so the leave hint appears only when
            // some non-start player can be dropped.
            if (count == 0) return;
            
            position = new Vector2(154, 462);
            GameApp.Instance.Res.ButtonABXY.Draw(spriteBatch, position, Color.White * TransitionAlpha, 0.5f, 1);

            SpriteFont font = GameApp.Instance.Res.FontInfo;
            Vector2 origin = new Vector2(0, font.LineSpacing / 2);
            spriteBatch.DrawString(font, Strings.InfoLeave, position + new Vector2(20, 0), Const.DarkBrown * TransitionAlpha, 0,
                                   origin, 1, SpriteEffects.None, 0);
        }


        public override void Draw(GameTime gameTime)
        {
            // PlayerPic is rebuilt when its content has been lost, the same way LoadContent first
            // builds it.
            if (AppInstance.Res.PlayerPic.IsContentLost) GameHelper.MakePlayerPic(AppInstance.Res.Player);
            List<City> CityList = AppInstance.GData.CityList;

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = GameApp.Instance.Res.FontHand;
            Vector2 origin = new Vector2(cityImage.Width / 2, cityImage.Height / 2);
            Vector2 pos;
            Vector2 posSelected;
            spriteBatch.Begin();
            if (selectedCity >= 0)
            {
                DrawPlayers(spriteBatch);

                posSelected = CityList[selectedCity].Position;
                // While the stick is armed, the sight is nudged toward it by up to 16 pixels; a
                // deflection of 0.1 gives 8 pixels.
                if (LSEnableToMove)
                {
                    pos = LS;
                    pos.Y = -pos.Y;
                    pos.X = MathHelper.Clamp(pos.X * 80.0f, -16.0f, 16.0f);
                    pos.Y = MathHelper.Clamp(pos.Y * 80.0f, -16.0f, 16.0f);
                    posSelected = posSelected + pos;
                }
                Color sightColor = Color.DarkRed * TransitionAlpha * SightAlpha * 0.8f;
                spriteBatch.Draw(sightImage, posSelected, null, sightColor, 0.0f, new Vector2(32, 32), SightSize * 0.8f, SpriteEffects.None, 0);
            }

            for (int index = 0; index < CityList.Count; index++)
            {
                Color color = new Color(178, 111, 34);
                Color infoColor = Const.DarkBrown;

                // The scale reaches at most 1.4 when a fully faded-in city is at the peak of the
                // pulse.
                float scale = 1 + pulsate * 0.2f * selectionFade[index];

                // If this menu item is being selected, pump its alpha too.
                bool select = (IsActive && (index == selectedCity));
                if (select)
                {
                    // A selected city is brightened by the same pulse factor, with full alpha.
                    color = color * scale;
                    color.A = 255;
                }

                bool isCompleted = CityList[index].Completed;
                if (isCompleted)
                {
                    // Completed cities are always grey, even when selected.
                    color = new Color(128, 128, 128, 192);
                    infoColor = new Color(96, 96, 96, 230);
                }

                spriteBatch.Draw(cityImage, CityList[index].Position, null, color * TransitionAlpha, 0f, origin, scale * 0.2f, SpriteEffects.None, 0);
                // The text and stars use a doubled colour so they stand out against the icon.
                color = color * 2;
                color.A = 255;

                pos = CityList[index].Position + new Vector2(0, 8);
                string city = CityList[index].Name;
                Vector2 origin2 = new Vector2(font.MeasureString(city).X / 2, font.LineSpacing / 2);
                spriteBatch.DrawString(font, city, pos + new Vector2(1, 1), new Color(16, 16, 16, 64) * TransitionAlpha, 0,
                                       origin2, scale, SpriteEffects.None, 0);
                if (select)
                    spriteBatch.DrawString(font, city, pos, color * TransitionAlpha, 0,
                                           origin2, scale, SpriteEffects.None, 0);
                else
                    spriteBatch.DrawString(font, city, pos, infoColor * TransitionAlpha, 0,
                                           origin2, scale, SpriteEffects.None, 0);

                if (!isCompleted)
                {
                    int numStars = CityList[index].Stars;
                    pos = pos + new Vector2(-numStars * 8, -16);
                    // The row holds Stars + 1 icons centred over the city; with Stars 2 the
                    // offsets are -16, 0 and +16.
                    for (int a = 0; a <= numStars; a++)
                    {
                        spriteBatch.Draw(starImage, pos, null, color * TransitionAlpha, 0f, origin, scale * 0.25f, SpriteEffects.None, 0);
                        pos += new Vector2(16, 0);
                    }
                }
            }
            // The help lines are hidden once no city is left to select.
            if (selectedCity >= 0)
            {
                for (int index = 0; index < menuInfo.Count; index++)
                    menuInfo[index].Draw(this, gameTime);
            }
            spriteBatch.End();
        }
    }
}
