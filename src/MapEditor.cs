/*
 * A screen for editing the world map's towns with gamepads, which also manages which players take
 * part. LoadContent sizes the per-town fade array to the town list and switches off players whose
 * pad is absent. HandleInput moves the selected town with the first pad's right stick, cycles its
 * star count with X, saves with Y, steps the selection with the menu directions, and lets the
 * other pads join or leave. Update advances the pulse and fade values, and Draw reads them to
 * render the player icons, every town with its name and stars, and the button hints. HandleInput
 * changes the town list in AppInstance.GData.Cities in place, and Save writes it out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace XnaGame
{
    class MapEditor : Screen
    {
        private Texture2D cityImage;
        private Texture2D starImage;

        /// <summary>
        /// Index into AppInstance.GData.Cities and selectionFade. Navigation wraps it within 0 to
        /// selectionFade.Length - 1, and Update treats -1 as the signal to push PlayerWins once.
        /// </summary>
        private int selectedCity;
        /// <summary>
        /// One value per town, in 0..1. It rises toward 1 for the selected town and falls toward 0
        /// for the others at 4 per second, so the highlight eases in and out over a quarter second.
        /// </summary>
        private float[] selectionFade;

        private SpriteFont Font;

        /// <summary>
        /// Holds sin(8t) + 1, which ranges from 0 to 2 and is recomputed every Update. It scales
        /// the selected town's highlight and the pulsing overlay on inactive player icons.
        /// </summary>
        private float pulsate;

        private List<MenuInfo> menuInfo = new List<MenuInfo>();

        /// <summary>
        /// Set once PlayerWins has been pushed, so it is not pushed again on later frames.
        /// </summary>
        private bool gameOver;

        /// <summary>
        /// One flag per pad, true while that pad is connected but its player is not active, so
        /// DrawPlayers shows a dimmed icon inviting it to join.
        /// </summary>
        public bool[] playerToConnect = new bool[4];

        /// <summary>
        /// Climbs from 0 to 1 over the first quarter second of updates and damps the pulsing on
        /// inactive player icons until then.
        /// </summary>
        private float startFade;

        /// <summary>
        /// Preview model built for a newly joined player and handed to ChooseGunman; it is cleared
        /// when an existing player is only reactivated.
        /// </summary>
        private GunmanModel ChoosePlayer;

        public MapEditor()
        {
            // Hints stack upward in the order they are added, so Save sits lowest and Select
            // highest.
            AddMenuInfo(Strings.InfoSave, 3);
            AddMenuInfo(Strings.InfoMainMenu, MenuInfo.Cancel);
            AddMenuInfo(Strings.InfoSelect, MenuInfo.Ok);
        }

        public void AddMenuInfo(string text, int image)
        {
            float x, y;
            // Every hint shares x at 12% of the viewport width, and each new one is placed 36 px
            // above the last, starting at 88% of the height. On a 720 px viewport the third hint
            // lands at 633.6 - 72 = 561.6.
            x = GameApp.Instance.GraphicsDevice.Viewport.Width * 0.12f;
            y = GameApp.Instance.GraphicsDevice.Viewport.Height * 0.88f;
            menuInfo.Add(new MenuInfo(text, image, new Vector2(x, y - menuInfo.Count * 36)));
        }

        public override void LoadContent()
        {
            // Sized once from the town count here; selection wrapping in HandleInput uses this
            // length as the town count.
            selectionFade = new float[AppInstance.GData.Cities.Count];

            cityImage = AppInstance.Res.City;
            starImage = AppInstance.Res.StarPic;
            Font = AppInstance.Res.FontHand;

            // Players marked active whose pad is not connected are switched off, except the start
            // player, who stays active whatever the pad state.
            for (int i = 0; i < 4; i++) 
            {
                if (AppInstance.GData.IsPlayerActive(i))
                {
                    if (!Microsoft.Xna.Framework.Input.GamePad.GetState((PlayerIndex)i).IsConnected
                        && (int)AppInstance.StartPlayer.Value != i)
                    {
                        AppInstance.GData.Player[i].Active = false;
                    }
                }
            }


            // Builds the player picture sheet that DrawPlayerIcon uses; Draw rebuilds it if its
            // content is lost.
            GameHelper.MakePlayerPic(AppInstance.Res.Player);            

            // Scales each city 94% toward the centre of a 1280x720 frame, but only in a copy:
            // CityData is a struct and the copy is not written back, so the towns keep the
            // positions loaded and Save writes them unchanged.
            float halfWidth = 1280f / 2;
            float halfHeight = 720f / 2;

            List<CityData> list = AppInstance.GData.Cities;
            for (int i = 0; i < list.Count; i++)
            {
                CityData city = list[i];
                float x = city.Position.X - halfWidth;
                x = x * 94 / 100;
                float y = city.Position.Y - halfHeight;
                y = y * 94 / 100;
                city.Position.X = x + halfWidth;
                city.Position.Y = y + halfHeight;
            }
        }

        /// <summary>
        /// A pad with no PlayerData yet gets one created and goes through gunman selection: a
        /// background screen and a ChooseGunman screen bound to that pad are pushed above this one.
        /// A pad whose data already exists is just marked active again and keeps its earlier
        /// choices.
        /// </summary>
        private void ActivatePlayer(int index)
        {
            if (AppInstance.GData.Player[index] == null)
            {
                AppInstance.GData.AddPlayer(index);
                PlayerData player = AppInstance.GData.Player[index];
                player.Active = true;
                Resources res = GameApp.Instance.Res;
                // The model uses the mesh and animation data for the player's gender. It is then
                // set up from the player data with the gun and hat resources, scaled by height and
                // bulk, and placed at the origin turned 180 degrees for the preview.
                ChoosePlayer = new GunmanModel(index, res.PlayerModels[player.Gender], res.GenderAnimationData[player.Gender]);
                ChoosePlayer.Initialize(player, res.Guns, res.Hats);
                ChoosePlayer.CreateBonesScale(player.Height, player.Bulk);
                ChoosePlayer.SetPositionYaw(Vector3.Zero, 180);


                ScreenManager.AddScreen(new BackgroundScreen(AppInstance.Res.BkWorld, 0.7f), null);
                ScreenManager.AddScreen(new ChooseGunman((PlayerIndex)index, ChoosePlayer, 1), (PlayerIndex?)index);
            }
            else
            {
                AppInstance.GData.Player[index].Active = true;
                ChoosePlayer = null;
            }
        }

        public override void HandleInput(GameTime gameTime, InputManager input)
        {
            // Only the first pad moves towns. Y is negated so that pushing the stick up moves a
            // town up the screen, where screen y grows downward.
            Vector2 rightStick = input.padState[0].ThumbSticks.Right;
            rightStick.Y = -rightStick.Y;

            // Speed grows with the cube of stick deflection: the squared (length * 10) factor
            // times the stick vector. At 60 fps full deflection gives 1/60 * 5 * 100 ≈ 8.3 px per
            // frame, while half deflection gives 1/60 * 5 * 25 * 0.5 ≈ 1 px for fine placement.
            float amount = (float)gameTime.ElapsedGameTime.TotalSeconds * 5;
            amount *= (float)Math.Pow(rightStick.Length() * 10, 2);

            // The town is read out, moved and written back into the list every frame, even when
            // the stick is still. The star change below reuses the same value, so it keeps the
            // move.
            CityData data = AppInstance.GData.Cities[selectedCity];
            data.Position += rightStick * amount;
            AppInstance.GData.Cities[selectedCity] = data;


            // X cycles the star count through 0, 1, 2, 3, 4 and back to 0; Draw shows Stars + 1
            // star icons.
            if (input.IsButtonPressed(0, Buttons.X))
            {
                data.Stars = data.Stars + 1;
                if (data.Stars > 4)
                {
                    data.Stars = 0;
                }

                AppInstance.GData.Cities[selectedCity] = data;
            }

            // Y writes every town to disk at once, with no confirmation.
            if (input.IsButtonPressed(0, Buttons.Y))
            {
                Save();
            }

            // Up and down jump ten towns, left and right one. Going past either end jumps to the
            // opposite end rather than wrapping by modulo: with 25 towns, up from index 3 gives -7
            // and lands on 24, and down from 18 gives 28 and lands on 0.
            if (input.IsMenuUp(ControllingPlayer))
            {
                selectedCity -= 10;
                if (selectedCity < 0)
                {
                    selectedCity = selectionFade.Length - 1;
                }
            }

            if (input.IsMenuLeft(ControllingPlayer))
            {
                selectedCity--;
                if (selectedCity < 0)
                {
                    selectedCity = selectionFade.Length - 1;
                }
            }

            if (input.IsMenuDown(ControllingPlayer))
            {
                selectedCity += 10;
                if (selectedCity >= selectionFade.Length)
                {
                    selectedCity = 0;
                }
            }

            if (input.IsMenuRight(ControllingPlayer))
            {
                selectedCity++;
                if (selectedCity >= selectionFade.Length)
                {
                    selectedCity = 0;
                }
            }

            PlayerIndex playerIndex;
            // Cancel only counts when select was not also pressed. It returns to the main menu by
            // pushing the loader before closing this screen.
            if (!input.IsMenuSelect(ControllingPlayer, out playerIndex)
                && input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                ScreenManager.AddScreen(new LoadMainMenu(0), null);
                Close();
            }

            // Each pad that is connected but not playing is flagged for an invite icon, and Start
            // on that pad joins it through ActivatePlayer. Pads that are playing or unplugged have
            // the flag cleared.
            for (int i = 0; i < 4; i++) 
            {
                if (input.padState[i].IsConnected && !AppInstance.GData.IsPlayerActive(i))
                {
                    playerToConnect[i] = true;
                    if (input.IsButtonPressed(Buttons.Start, (PlayerIndex)i, out playerIndex))
                    {
                        ActivatePlayer(i);
                    }
                }
                else 
                {
                    playerToConnect[i] = false;
                }
            }

            // B on any active pad other than the start player's asks that pad to confirm leaving,
            // and accepting clears its Active flag in ConfirmAbandonAccepted. The start player
            // cannot leave this way.
            for (int i = 0; i < 4; i++)
            {
                if (input.IsButtonPressed(i, Buttons.B))
                {
                    if (AppInstance.GData.IsPlayerActive(i)
                        && i != (int)AppInstance.StartPlayer.Value)
                    {
                        playerIndex = (PlayerIndex)i;
                        MessageBox.YesNo(playerIndex, ConfirmAbandonAccepted, String.Format(Strings.PlayerIndex, playerIndex.ToString()), Strings.ConfirmAbandonLine1);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the towns over the cities.dat the game loads, in the layout GameData.LoadCities
        /// reads.
        /// </summary>
        private void Save()
        {
            List<CityData> list = AppInstance.GData.Cities;
            // File.Create replaces any existing file. The count is written first, then the name,
            // position and star count of each town in list order.
            Stream stream = File.Create(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content", "cities.dat"));
            XBinaryWriter writer = new XBinaryWriter(stream);
            writer.Write(list.Count);
            for (int i = 0; i < list.Count; i++)
            {
                writer.Write(list[i].Name);
                writer.Write(list[i].Position);
                writer.Write(list[i].Stars);
            }
            writer.Close();
        }

        void ConfirmAbandonAccepted(object sender, PlayerIndexEventArgs e)
        {
            // Deactivates the pad named in the event's player index.
            AppInstance.GData.Player[(int)e.PlayerIndex].Active = false;
        }

        protected virtual void UpdateMenuInfoLocations()
        {
            // Squaring TransitionPosition eases the slide: at 0.5 the hints sit 0.25 * 200 = 50 px
            // left of their resting x, and fully transitioned they are 200 px off. Only x changes;
            // each hint keeps the y that AddMenuInfo gave it.
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

            float x = this.ScreenManager.GraphicsDevice.Viewport.Width * 0.12f - transitionOffset * 200;

            for (int i = 0; i < menuInfo.Count; i++)
            {
                MenuInfo info = menuInfo[i];
                Vector2 pos = info.Position;
                pos.X = x;
                info.Position = pos;
            }
        }

        public override void Update(GameTime gameTime, bool focused, bool coveredByOtherScreen)
        {
            base.Update(gameTime, focused, coveredByOtherScreen);

            // Storage-removal and pad-disconnection warnings are checked every frame until the
            // screen starts exiting, even while it is covered.
            if (!IsExiting)
            {
                if (AppInstance.StorageManager.IsDeviceRemoved)
                {
                    AppInstance.StorageManager.WarningDeviceRemoved();
                }

                AppInstance.ShowGamePadDisconnected();
            }

            // Past this point nothing advances while another screen, such as the leave prompt,
            // covers this one or focus is lost, so the pulse and fades freeze.
            if (coveredByOtherScreen || !focused)
            {
                return;
            }

            // PlayerWins is pushed on the first frame selectedCity is -1, and gameOver blocks any
            // repeat.
            if (selectedCity == -1 && !gameOver)
            {
                gameOver = true;
                ScreenManager.AddScreen(new PlayerWins(), ControllingPlayer);
            }

            UpdateMenuInfoLocations();

            double time = gameTime.TotalGameTime.TotalSeconds;
            pulsate = (float)Math.Sin(time * 8) + 1;

            // Fades move at 4 per second, so a town's highlight goes fully in or out in 0.25 s
            // whatever the frame rate.
            float fadeSpeed = (float)gameTime.ElapsedGameTime.TotalSeconds * 4;

            for (int i = 0; i < selectionFade.Length; i++)
            {
                // IsActive is part of the test, so no town keeps growing its highlight while the
                // screen is not active.
                bool selected = IsActive && (i == selectedCity);

                if (selected)
                {
                    selectionFade[i] = Math.Min(selectionFade[i] + fadeSpeed, 1);
                }
                else
                {
                    selectionFade[i] = Math.Max(selectionFade[i] - fadeSpeed, 0);
                }
            }
            startFade = Math.Min(startFade + fadeSpeed, 1);
        }

        private void DrawNumber(SpriteBatch spriteBatch, Vector2 position, int number, int digits, Color color)
        {
            int integers = 0;
            int aux = number;
            while (aux > 0)
            {
                integers++;
                aux /= 10;
            }

            if (integers > digits)
            {
                digits = integers;
            }

            int[] buffer = new int[digits];
            for (int i = digits - 1; i >= 0; i--)
            {
                if (number > 0)
                {
                    aux = number / 10;
                    buffer[i] = number - aux * 10;
                    number = aux;
                }
                else
                {
                    buffer[i] = 0;
                }
            }

            int horzOffset = 16;
            int width = (int)position.X;
            for (int i = 0; i < digits; i++)
            {
                width += horzOffset;
            }
        }

        /// <summary>
        /// Draws a player badge: a ButtonGBS background, the player's 34 px portrait and a small
        /// corner marker. Inactive players are drawn at half alpha with a pulsing overlay on top.
        /// </summary>
        private void DrawPlayerIcon(SpriteBatch spriteBatch, Vector2 position, int index, bool active)
        {
            Color color = Color.White * TransitionAlpha;

            if (!active)
            {
                color *= 0.5f;
            }

            int padding = 20;

            GameApp.Instance.Res.ButtonGBS.Draw(spriteBatch, position, color, 0.625f, 0);

            // The index maps onto a 2x2 grid. Index 3 gives row 1, col 1, so the portrait comes
            // from the 128 px tile at (128,128) of PlayerPic and the marker from the 32 px tile at
            // (96,32) of the ButtonGBS texture, drawn 20 px square in the icon's lower-right
            // quadrant; index 0 uses the upper-left.
            int row = index / 2;
            int col = index - row * 2;

            Rectangle rect = new Rectangle(col * 128, row * 128, 128, 128);
            spriteBatch.Draw(AppInstance.Res.PlayerPic, 
                new Rectangle((int)position.X - 17, (int)position.Y - 17, 34, 34),
                rect, color);


            rect = new Rectangle(64 + col * 32, row * 32, 32, 32);
            spriteBatch.Draw(GameApp.Instance.Res.ButtonGBS.Texture,
                new Rectangle((int)position.X - padding + col * padding, 
                    (int)position.Y - padding + row * padding, padding, padding),
                rect, color);

            if (!active)
            {
                // Once startFade reaches 1, the overlay scale runs from 0.5 up to 0.5 * 1.2 = 0.6
                // at the pulse peak.
                float scale = (1 + pulsate * 0.1f * startFade);
                GameApp.Instance.Res.ButtonGBS.Draw(spriteBatch, position,
                    Color.White * TransitionAlpha,
                    scale * 0.5f, 3);
            }
        }

        /// <summary>
        /// The start player's icon is always drawn active at (154,514). Other pads that are playing
        /// or invited are drawn in a row above it, and the leave hint appears only when at least
        /// one of them is actually playing.
        /// </summary>
        private void DrawPlayers(SpriteBatch spriteBatch)
        {
            int start = (int)AppInstance.StartPlayer.Value;
            DrawPlayerIcon(spriteBatch, new Vector2(154, 514), start, true);

            int invited = 0;
            for (int i = 0; i < 4; i++)
            {
                if (i != start)
                {
                    if (AppInstance.GData.IsPlayerActive(i) || playerToConnect[i])
                    {
                        invited++;
                    }
                }
            }

            if (invited == 0)
            {
                return;
            }

            // The row is centred on x = 154 with icons 42 px apart: three icons start at 154 - 2 *
            // 21 = 112 and fall at 112, 154 and 196.
            Vector2 pos = new Vector2(154 - (invited - 1) * 21, 424);
            // The counter is reused to count only active players, since they are the ones B can
            // remove.
            invited = 0;
            for (int i = 0; i < 4; i++) 
            {
                if (i != start)
                {
                    bool active = AppInstance.GData.IsPlayerActive(i);
                    if (active || playerToConnect[i])
                    {
                        DrawPlayerIcon(spriteBatch, pos, i, active);
                        pos.X += 42;

                        if (active)
                        {
                            invited++;
                        }
                    }
                }
            }

            if (invited == 0)
            {
                return;
            }

            pos = new Vector2(154, 464);

            GameApp.Instance.Res.ButtonABXY.Draw(spriteBatch, pos,
                Color.White * TransitionAlpha, 0.5f, 1);

            SpriteFont font = GameApp.Instance.Res.FontInfo;
            Vector2 origin = new Vector2(0, font.LineSpacing / 2);

            spriteBatch.DrawString(font, Strings.InfoLeave,
                pos + new Vector2(20, 0), Const.DarkBrown * TransitionAlpha, 0, origin, 1f, 0, 0);
        }

        public override void Draw(GameTime gameTime)
        {
            // Rebuilds the portraits when their content is reported lost, before DrawPlayerIcon
            // uses them.
            if (AppInstance.Res.PlayerPic.IsContentLost)
            {
                GameHelper.MakePlayerPic(AppInstance.Res.Player);
            }

            SpriteBatch batch = ScreenManager.SpriteBatch;

            Vector2 origin = new Vector2(cityImage.Width / 2, cityImage.Height / 2);

            List<CityData> cities = AppInstance.GData.Cities;

            batch.Begin();

            DrawPlayers(batch);

            for (int i = 0; i < cities.Count; i++)
            {
                Color color = new Color(178, 111, 34); //shade of orange
                // Each town's scale follows its own fade, so a town leaving the selection shrinks
                // back smoothly. At full fade the scale swings between 1 and 1.4 with the pulse.
                float scale = 1 + pulsate * 0.2f * selectionFade[i];

                bool selected = IsActive && (i == selectedCity);

                if (selected)
                {
                    // The pulse brightens the selected town. Alpha is reset to 255 because
                    // multiplying a Color scales its alpha too.
                    color *= scale;
                    color.A = 255;
                }

                batch.Draw(cityImage, cities[i].Position, null,
                    color * TransitionAlpha, 0, origin, scale * 0.2f, 0, 0);

                Vector2 txtPos = cities[i].Position + new Vector2(0, 8);
                string text = cities[i].Name;
                Vector2 txtOrigin = new Vector2(Font.MeasureString(text).X / 2, Font.LineSpacing / 2);
                // Doubles the colour used for the selected name and for every town's stars;
                // unselected names use DarkBrown instead.
                color *= 2;
                color.A = 255;
                if (selected)
                {  
                    batch.DrawString(Font, text, txtPos, color * TransitionAlpha, 0, txtOrigin, scale, 0, 0);
                }
                else
                {
                    batch.DrawString(Font, text, txtPos, Const.DarkBrown * TransitionAlpha, 0, txtOrigin, scale, 0, 0);
                }


                int stars = cities[i].Stars;

                // Stars + 1 icons are laid 16 px apart, starting Stars * 8 px left of the name,
                // which centres them. With Stars 2 they sit at -16, 0 and +16, 16 px above the
                // name.
                txtPos += new Vector2(-stars * 8, -16);
                for (int j = 0; j <= stars; j++)
                {
                    batch.Draw(starImage, txtPos, null,
                        color * TransitionAlpha, 0, origin, scale * 0.25f, 0, 0);
                    txtPos += new Vector2(16, 0);
                }
            }

            // Hints are hidden once selectedCity is -1, the state in which Update pushes
            // PlayerWins.
            if (selectedCity >= 0)
            {
                for (int i = 0; i < menuInfo.Count; i++)
                {
                    menuInfo[i].Draw(this, gameTime);
                }
            }

            batch.End();
        }
    }
}
