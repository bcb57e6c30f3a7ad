/*
 * Runs gameplay over a shared object pool in which slots 0 to 3 hold the human players, slots from
 * 4 up to MobileCount hold moving objects, and PoolStart up to Count hold pooled objects that are
 * removed when their Update returns true. LoadContent builds the camera, the GUI and the 2D
 * overlay systems. Each Update first recomputes the camera target from the enabled players, then
 * updates the players, the moving objects and the pool, and counts the living AI gunmen. When no
 * AI gunman is alive or no player is enabled for more than two seconds, it pushes a CityCompleted
 * or GameOver screen. HandleInput handles pausing and lets extra pads join while the start player
 * stands at a CitySign. UnloadContent picks the next screen from AbandonCity and gameover, and
 * stores city progress before the pool is cleared.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;

namespace XnaGame
{
    //The gameplay screen.
    public class World : Screen
    {
        /// <summary>
        /// Created with 64 in LoadContent and set to null in UnloadContent, so it is only usable
        /// between those two calls.
        /// </summary>
        public WorldText2DSystem Text2DSystem;
        /// <summary>
        /// Receives off-screen markers from SetSignal2D; created with 16 in LoadContent.
        /// </summary>
        public WorldSignal2DSystem Signal2DSystem;

        /// <summary>
        /// Shows the warnings raised by this class through WarningInfo codes, and is given the
        /// living gunman count when drawn.
        /// </summary>
        WorldGUI GUI;
        /// <summary>
        /// One texture shared by the text, signal and GUI drawing.
        /// </summary>
        Texture2D GUITexture;

        //Point of reference for the 3D camera.
        Vector3 CameraTarget = Vector3.Zero;

        //View Camera.
        FollowCamera Camera;
        /// <summary>
        /// Count of enabled players, rewritten by CalculateCameraTarget on every update; above 1,
        /// players are kept inside the shared view.
        /// </summary>
        public int AlivePlayers;
        /// <summary>
        /// True when more than one player slot holds a GunmanHuman, whether that gunman is enabled
        /// or not.
        /// </summary>
        bool Multiplayer;
        /// <summary>
        /// When set, UnloadContent saves the city and goes to city selection (LoadGame) instead of
        /// the main menu.
        /// </summary>
        bool AbandonCity;

        /// <summary>
        /// Time each player has spent off-screen; once it exceeds MaxPlayerHideTime that player is
        /// put into auto mode.
        /// </summary>
        TimeSpan[] PlayerHideTime = new TimeSpan[4];
        TimeSpan MaxPlayerHideTime = TimeSpan.FromSeconds(4);
        /// <summary>
        /// Set to true at the start of every update and cleared by any enabled player.
        /// </summary>
        bool gameover;

        /// <summary>
        /// Living GunmanAI objects in the moving range, recounted on every update; zero means the
        /// city is cleared.
        /// </summary>
        int Guns;
        /// <summary>
        /// Latches once the end screen has been queued or the rewards granted, so neither happens
        /// twice.
        /// </summary>
        bool Completed;
        /// <summary>
        /// Refreshed on every update; new pads may join only while it is true.
        /// </summary>
        bool StartPlayerNearSign;
        /// <summary>
        /// Preview model shown while a new player picks a gunman; CreatePlayer sets it back to
        /// null.
        /// </summary>
        GunmanModel ChoosePlayer;
        /// <summary>
        /// Keeps the gunman of a deactivated slot, so a rejoining pad gets it back instead of a new
        /// one.
        /// </summary>
        GunmanHuman[] PlayerDisconnected = new GunmanHuman[4];
        /// <summary>
        /// Time accumulated since the end condition became true.
        /// </summary>
        TimeSpan finish = TimeSpan.Zero;
        XObjectPool Objects3D;

        /// <summary>
        /// One line per enabled player, from the player to the camera; only the first VLineCount
        /// entries are valid.
        /// </summary>
        Line[] VLines = new Line[4];
        int VLineCount;

        public World()
        {
            IsBackground = true;
        }

        public override void LoadContent()
        {
            // Both are cached because Update, Draw and UnloadContent use them repeatedly.
            GUITexture = AppInstance.Res.WorldGui;
            Objects3D = AppInstance.GData.Objects3D;

            //Create Camera.
            Camera = new FollowCamera(GameApp.Instance.GraphicsDevice.Viewport.AspectRatio);
            // Must run before Camera.Reset so the camera starts on the enabled players; it also
            // sets Multiplayer and AlivePlayers.
            CalculateCameraTarget();
            // The start player's index is passed as the first argument.
            Camera.Reset((int)AppInstance.StartPlayer, CameraTarget, 1500f, 0f, MathHelper.PiOver4);

            //создать трекинг gui
            Text2DSystem = new WorldText2DSystem(64);
            Signal2DSystem = new WorldSignal2DSystem(16);
            //Create pic with gunmen icons
            GameHelper.MakePlayerPic(AppInstance.Res.Player);
            // Needs the texture and the ScreenManager, so it is created after both are available.
            GUI = new WorldGUI(GUITexture, this.ScreenManager);

            // Resets the per-slot state; an active player whose pad is not connected is
            // deactivated, but the start player always stays active.
            for (int i = 0; i < 4; i++)
            { PlayerDisconnected[i] = null; PlayerHideTime[i] = TimeSpan.Zero; VLines[i] = new Line(); if (AppInstance.GData.IsPlayerActive(i)) { if (!GamePad.GetState((PlayerIndex)i).IsConnected && (int)AppInstance.StartPlayer != i) { AppInstance.GData.Player[i].Active = false; } } }
            // Clears decals left from a previous session and prepares vibration before play
            // begins.
            AppInstance.DecalsManager.Reset();
            AppInstance.VibrationManager.Initialize();
            AppInstance.Res.PlaySong(2, @"Sounds/SGame");
        }

        /// <summary>
        /// Queues the next screens and releases the per-session objects.
        /// </summary>
        public override void UnloadContent()
        {
            Camera = null;
            GUI = null;
            //Если игроки сами поменяли город
            if (AbandonCity)
            {
                // Covers leaving within the two-second delay after the last kill: the city still
                // counts as completed and its rewards are granted here.
                if (Guns == 0 && !Completed)
                {
                    Completed = true;
                    CityCompleted();
                }
                // CitySelected indexes CityList.
                City CurrentCity = AppInstance.GData.CityList[AppInstance.GData.CitySelected];
                if (Completed) CurrentCity.Completed = true;
                // Runs before Objects3D.Clear below, so the city's gunman data is read from the
                // live pool.
                CurrentCity.UpdateGunmanData(Objects3D);
                //переход в выбор города
                ScreenManager.AddScreen(new BackgroundScreen(AppInstance.Res.Black, true));
                ScreenManager.AddScreen(new LoadGame(2), ControllingPlayer);
            }
            else
            {
                ScreenManager.AddScreen(new BackgroundScreen(AppInstance.Res.Black, true));
                // A game over and a normal exit load the main menu with different arguments.
                if (gameover)
                {
                    ScreenManager.AddScreen(new LoadMainMenu(2), ControllingPlayer);
                }
                else
                {
                    ScreenManager.AddScreen(new LoadMainMenu(0), ControllingPlayer);
                }
            }
            // Cleared only after the city data has been saved above.
            Objects3D.Clear();
            Text2DSystem = null;
            Signal2DSystem = null;
            AppInstance.ParticleManager.Update(null);
            // Stops any pad vibration still running.
            AppInstance.VibrationManager.Stop();

        }

        /// <summary>
        /// Rewards every active player for clearing the city.
        /// </summary>
        void CityCompleted()
        {
            City CurrentCity = AppInstance.GData.CityList[AppInstance.GData.CitySelected];

            for (int i = 0; i < 4; i++)
                if (AppInstance.GData.IsPlayerActive(i))
                {
                    PlayerData Player = AppInstance.GData.Player[i];
                    // Raises abilities 0, 1 and 2 once each.
                    GameHelper.IncreaseAbility(i, 0);
                    GameHelper.IncreaseAbility(i, 1);
                    GameHelper.IncreaseAbility(i, 2);
                    // The bonus grows with the city's stars: with 2 stars a player gets 3 times
                    // the CityCompleted bonus.
                    Player.Score += (CurrentCity.Stars + 1) * Const.ScoreBonus[(int)ScoreBonusTypes.CityCompleted];
                }
        }

        /// <summary>
        /// Puts a screen-edge marker for the object in pool slot index, pointing from the camera
        /// target towards it.
        /// </summary>
        public void SetSignal2D(int index)
        {
            Vector2 P1, P2;
            Vector3 sigP;
            // Y is set to 0 so the direction lies on the ground plane.
            Vector3 EnemyPos = Objects3D.Item[index].Position; EnemyPos.Y = 0;
            Vector3 Dir = EnemyPos - CameraTarget; Vector3.Normalize(ref Dir, out Dir);
            // A point only 250 units along the direction is projected, so the segment from P1 to
            // P2 stays on the screen side of the camera.
            EnemyPos = CameraTarget + Dir * 250;
            XMath.Point3DToScreen2D(ref CameraTarget, ref Camera.FrustumMatrix, out P1);
            XMath.Point3DToScreen2D(ref EnemyPos, ref Camera.FrustumMatrix, out P2);
            // A negative result means the segment does not cross the screen border, and no marker
            // is added.
            int sig = XMath.ScreenBorderIntersection(ref P1, ref P2, out sigP);
            // index - 4 makes the marker index start at the first non-player slot.
            if (sig >= 0) Signal2DSystem.AddItem(index - 4, sig, sigP);
        }

        /// <summary>
        /// Averages the positions of the enabled players; for example, players at (100,0,0) and
        /// (300,0,200) give (200,0,100).
        /// </summary>
        void CalculateCameraTarget()
        {
            Vector3 previousTarget = CameraTarget;
            int PlayersCount = 0;
            int ActivePlayers = 0;
            CameraTarget = Vector3.Zero;
            for (int i = 0; i < 4; i++)
            {
                GunmanHuman g = Objects3D.Item[i] as GunmanHuman;
                if (g != null)
                {
                    PlayersCount++;
                    // Disabled players count towards PlayersCount only, not towards the average.
                    if (g.Enabled) { CameraTarget += g.Position; ActivePlayers++; }
                }
            }
            // Flattened to the ground plane; the averaging keeps Y at 0.
            CameraTarget.Y = 0;
            // If no player is enabled the previous target is kept, so the camera does not jump to
            // the origin.
            if (ActivePlayers > 0) CameraTarget /= ActivePlayers;
            else CameraTarget = previousTarget;//если все умерли то оставляем последнюю позицию
            if (PlayersCount > 1) Multiplayer = true;
            else Multiplayer = false;
            AlivePlayers = ActivePlayers;
        }

        /// <summary>
        /// Runs only in multiplayer when a single player is alive; when no ammo is left anywhere,
        /// it drops supply boxes at the fallen players' positions.
        /// </summary>
        void CheckOutAmmo()
        {
            int ammo45 = 0;
            for (int i = 0; i < 4; i++)
            {
                GunmanHuman g = Objects3D.Item[i] as GunmanHuman;
                if (g != null && g.Enabled)
                {
                    ammo45 += g.Ammo45;
                    ammo45 += g.GunAmmo[0];
                    // Ammo45 and both gun ammo counters are summed over enabled players.
                    ammo45 += g.GunAmmo[1];
                }
            }
            // Any ammo at all means nothing needs to be dropped.
            if (ammo45 > 0) return;

            for (int i = Objects3D.PoolStart; i < Objects3D.Count; i++)
            {
                SupplyBox b = Objects3D.Item[i] as SupplyBox;
                // An existing type 0 box in the pool means ammo is already available to pick up.
                if (b.Type == 0) return;
            }

            for (int i = 0; i < 4; i++)
            {
                GunmanHuman g = Objects3D.Item[i] as GunmanHuman;
                // ammo45 is zero here, so it now counts how many boxes were dropped.
                if (g != null && !g.Enabled) { SupplyBox.Create(0, g.Position, 12); ammo45++; }
            }
            // Warning 1 for a single drop, warning 2 for several.
            if (ammo45 == 1) GUI.WarningInfo(1);
            else if (ammo45 > 1) GUI.WarningInfo(2);
        }

        /// <summary>
        /// Gives each building's detail tree the sight lines from the players to the camera.
        /// </summary>
        void UpdateVisuals(GameTime gameTime)
        {
            VLineCount = 0;
            for (int i = 0; i < 4; i++)
            {
                XObject e = Objects3D.Item[i];
                if (e != null && e.Enabled)
                {
                    VLines[VLineCount].Set(e.Position, Camera.Position);
                    VLineCount++;
                }
            }

            // Building slots follow the moving objects: from MobileCount+1 for Buildings entries.
            int PoolStart = Objects3D.MobileCount + 1;//все объекты кроме игроков и мобильных
            int PoolEnd = PoolStart + Objects3D.Buildings;
            for (int i = PoolStart; i < PoolEnd; i++)
            {
                BoundingBoxTree b = Objects3D.Item[i].BoxTree;
                // Trees with a single visual level are skipped.
                if (b.VisualLevel.Length > 1)//ничего если нет детализации
                {
                    b.UpdateVisuals(gameTime, VLines, VLineCount);
                }
            }
        }

        /// <summary>
        /// Leaves the city only when every present player stands at a CitySign; otherwise it shows
        /// warning 0.
        /// </summary>
        public void ActionExitMap()
        {
            for (int i = 0; i < 4; i++)
            {
                GunmanHuman g = Objects3D.Item[i] as GunmanHuman;
                // Empty slots do not block leaving.
                if (g != null && !(g.ActionObject is CitySign)) { GUI.WarningInfo(0); return; }
            }
            // Set before CloseAllScreens so UnloadContent takes the city-selection path.
            AbandonCity = true;
            ScreenManager.CloseAllScreens();
        }

        /// <summary>
        /// Finds a free spot near a sign for a joining player.
        /// </summary>
        Vector3 NewPlayerPosition(CitySign sign)
        {
            // Starts 200 units to the sign's right, at height 80.
            Vector3 Pos = sign.Position + sign.WorldMatrix.Right * 200;
            Vector3 Dir = sign.WorldMatrix.Forward;

            Vector3 V = Pos; V.Y = 80;
            // A spot is free when no gunman is within 100 units of it on the ground plane.
            if (GameHelper.IsGunmanEmptySpace(Objects3D, new Vector2(V.X, V.Z), 100))
                return V;

            // Alternates forward and backward along the sign in 50-unit steps, up to 99 steps each
            // way; if none is free, the last candidate tried is returned.
            for (int i = 1; i < 100; i++)
            {
                V = Pos + Dir * i * 50;
                if (GameHelper.IsGunmanEmptySpace(Objects3D, new Vector2(V.X, V.Z), 100))
                    return V;
                V = Pos - Dir * i * 50;
                if (GameHelper.IsGunmanEmptySpace(Objects3D, new Vector2(V.X, V.Z), 100))
                    return V;
            }
            return V;
        }

        /// <summary>
        /// Places a joining player beside the sign where the start player stands.
        /// </summary>
        void SetPosition(GunmanHuman player, int index)
        {
            PlayerData p = AppInstance.GData.Player[index];
            CitySign sign = null;

            GunmanHuman start = Objects3D.Item[(int)GameApp.Instance.StartPlayer] as GunmanHuman;
            // If the start player is not at a sign, the player keeps the position already stored.
            if (start != null && start.ActionObject is CitySign)
                sign = start.ActionObject as CitySign;
            else return;

            p.Position = NewPlayerPosition(sign);
            p.Angle = 0;
            // The yaw comes from the sign's Left vector and is converted to degrees.
            player.SetPositionYaw(p.Position, MathHelper.ToDegrees(XMath.VectorYaw(sign.WorldMatrix.Left)));
        }

        /// <summary>
        /// Builds a gunman from the player's profile, places it near the sign and puts it in slot
        /// index.
        /// </summary>
        public void CreatePlayer(int index)
        {
            PlayerData p = AppInstance.GData.Player[index];
            p.Active = true;
            Resources Res = GameApp.Instance.Res;
            // Model and animation are picked by the profile's Gender.
            GunmanHuman g = new GunmanHuman(index, Res.PlayerModels[p.Gender], Res.GenderAnimationData[p.Gender]);
            g.Initialize(p, Res.Guns, Res.Hats);
            g.CreateBonesScale(p.Height, p.Bulk);
            SetPosition(g, index);
            // Once the gunman is in its slot, Update and the camera start treating it as a player.
            Objects3D.Item[index] = g;

            ChoosePlayer = null;
            // The icon picture is rebuilt so it includes the new player.
            GameHelper.MakePlayerPic(AppInstance.Res.Player);
        }

        /// <summary>
        /// A pad with no profile first goes through gunman selection; one with a profile joins at
        /// once.
        /// </summary>
        void ActivatePlayer(int index)
        {
            if (AppInstance.GData.Player[index] == null)
            {
                AppInstance.GData.AddPlayer(index);
                PlayerData p = AppInstance.GData.Player[index];
                p.Active = true;
                Resources Res = GameApp.Instance.Res;
                // This preview is kept in ChoosePlayer so Update keeps animating it while the
                // selection screen is open.
                ChoosePlayer = new GunmanModel(index, Res.PlayerModels[p.Gender], Res.GenderAnimationData[p.Gender]);
                ChoosePlayer.Initialize(p, Res.Guns, Res.Hats);
                ChoosePlayer.CreateBonesScale(p.Height, p.Bulk);
                ChoosePlayer.SetPositionYaw(Vector3.Zero, 180);
                ScreenManager.AddScreen(new BackgroundScreen(AppInstance.Res.BkWorld, 0.7f));
                ScreenManager.AddScreen(new ChooseGunman((PlayerIndex)index, ChoosePlayer, 2), (PlayerIndex)index);
            }
            else
                CreatePlayer(index);

        }

        /// <summary>
        /// Takes a player out of play without losing its gunman.
        /// </summary>
        public void DeactivatePlayer(int index)
        {
            AppInstance.GData.Player[index].Active = false;
            // Stored so HandleInput can restore the same gunman if this pad presses Start again.
            PlayerDisconnected[index] = Objects3D.Item[index] as GunmanHuman;
            Objects3D.Item[index] = null;
        }

        //Lets the game respond to player input. Unlike the Update method,
        //this will only be called when the gameplay screen is active.
        public override void HandleInput(GameTime gameTime, InputManager input)
        {
            // Input is handled only when no other screen is stacked above this one.
            if (ScreenManager.ScreensCount == 1)
            {
                PlayerIndex activePlayer;
                //Looks for the single player with a controller on any input.
                if (input.IsStartPressed(null, out activePlayer)
                     && AppInstance.GData.IsPlayerActive((int)activePlayer))
                {
                    GunmanHuman g = Objects3D.Item[(int)activePlayer] as GunmanHuman;//если умер то пауза выключена
                    // A dead player cannot pause, except the start player in a multiplayer game.
                    if (g.Health > 0 || (activePlayer == AppInstance.StartPlayer && Multiplayer))
                    {
                        // Music is paused before the pause menu is pushed.
                        MediaPlayer.Pause();
                        ScreenManager.AddScreen(new BackgroundScreen(AppInstance.Res.BkWorld, 0.7f));
                        ScreenManager.AddScreen(new PauseMenu(), activePlayer);
                        return;
                    }
                }

                if (input.IsBackPressed(null, out activePlayer) && AppInstance.GData.IsPlayerActive((int)activePlayer))
                {
                    GUI.PressButton((int)activePlayer);
                }

                // A connected pad with no active player may join by pressing Start.
                for (int i = 0; i < 4; i++)
                {
                    if (input.padState[i].IsConnected
                        && !AppInstance.GData.IsPlayerActive(i)
                        && input.IsButtonPressed(Buttons.Start, (PlayerIndex)i, out activePlayer))
                    {
                        if (StartPlayerNearSign)
                        {
                            // A pad that was deactivated earlier gets its old gunman back, placed
                            // by the sign.
                            if (PlayerDisconnected[i] != null)
                            {
                                AppInstance.GData.Player[i].Active = true;
                                Objects3D.Item[i] = PlayerDisconnected[i];
                                SetPosition(PlayerDisconnected[i], i);
                            }
                            else ActivatePlayer(i);
                            // Returns after the first join, so at most one pad joins per frame.
                            return;
                        }
                        else GUI.WarningInfo(3);
                    }
                }
            }
        }

        /// <summary>
        /// Updates the join flag and which pads the GUI shows as able to connect.
        /// </summary>
        void CheckStartPlayerNearSign(InputManager input)
        {
            GunmanHuman g = Objects3D.Item[(int)GameApp.Instance.StartPlayer] as GunmanHuman;
            if (g != null && g.ActionObject is CitySign) StartPlayerNearSign = true;
            else StartPlayerNearSign = false;
            for (int i = 0; i < 4; i++)
            {
                // Every connected pad is flagged while the start player is at a sign.
                if (StartPlayerNearSign && input.padState[i].IsConnected)
                    GUI.playerToConnect[i] = true;
                else GUI.playerToConnect[i] = false;
            }
        }

        /// <summary>
        /// Passes camera control to the next enabled player, wrapping after slot 3.
        /// </summary>
        void SetNextControllingCamera()
        {
            int Index = Camera.ControllingPlayer;
            for (int i = 0; i < 4; i++)
            {
                // From player 1 the order tried is 2, 3, 0, 1; if none is enabled, control stays
                // where it was.
                Index++;
                if (Index > 3) Index = 0;
                GunmanHuman g = Objects3D.Item[Index] as GunmanHuman;
                if (g != null && g.Enabled)
                { Camera.ControllingPlayer = Index; return; }
            }
        }

        //Устанавливает желаемый угол камеры на основе предыдущего поворота игрока
        void UpdateCameraAzimuth()
        {
            GunmanHuman gun = Objects3D.Item[Camera.ControllingPlayer] as GunmanHuman;

            // Only a player moving without strafing turns the camera; otherwise the auto-rotation
            // speed is 0.
            if (gun != null && gun.speed != 0 && gun.Strafe == 0)
            {
                Camera.DesiredAzimuth = gun.Yaw + gun.YawAngle;
                // Scaled by the AutoCameraSpeed option.
                Camera.SpeedAzimuth = 0.35f * AppInstance.GData.Options.AutoCameraSpeed;
            }
            else Camera.SpeedAzimuth = 0;
        }

        //Updates the state of the game. This method checks the GameScreen.IsActive
        //property, so the game will stop updating when the pause menu is active,
        //or if you tab away to a different application.
        public override void Update(GameTime gameTime, bool focused,
                                                       bool coveredByOtherScreen)
        {
            base.Update(gameTime, focused, coveredByOtherScreen);
            // Storage and pad warnings are checked only while the screen is not exiting.
            if (!IsExiting)
            {
                if (AppInstance.StorageManager.IsDeviceRemoved)
                    AppInstance.StorageManager.WarningDeviceRemoved();

                AppInstance.ShowGamePadDisconnected();
            }

            // Runs before the early return below, so the preview keeps animating while another
            // screen covers this one.
            if (ChoosePlayer != null) ChoosePlayer.EndUpdate(gameTime);

            // Gameplay stops while covered, unfocused or exiting.
            if (((coveredByOtherScreen || !focused)) || IsExiting) return;
            InputManager input = ScreenManager.InputManager;

            //какая - то аннимация
            Helper.Pulsate = (float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 8);

            // The target is computed first because both the azimuth and Camera.Update use it.
            CalculateCameraTarget();
            UpdateCameraAzimuth();
            Camera.Update(CameraTarget, gameTime, input, AlivePlayers > 1);

            // The camera frustum is only needed when more than one player is alive, for the edge
            // checks below.
            Matrix FrustumMatrix = Matrix.Identity;
            if (AlivePlayers > 1) FrustumMatrix = Camera.FrustumMatrix;
            if (Multiplayer && AlivePlayers == 1) CheckOutAmmo();

            // Assumed true and cleared by any enabled player in the loop.
            gameover = true;
            //Обновить игроков
            for (int i = 0; i < 4; i++)
            {
                //если на этой позиции не игрок то пропускаем
                GunmanHuman g = Objects3D.Item[i] as GunmanHuman;
                if (g != null)
                {
                    if (g.Enabled)
                    {
                        gameover = false;
                        Vector3 P = g.Position;
                        // P holds the position before the update so the move can be undone.
                        g.Update(gameTime, input, Objects3D);
                        //если он будет вне камеры то камера должна быть ближе к тому кто бегает
                        if (AlivePlayers > 1)
                        {
                            Vector2 sp = XMath.Point3DToScreen2D(g.Position, ref FrustumMatrix);
                            int edgeDistance = XMath.MinDistanceScreenBorders(sp);
                            // Within 40 of a screen border the player is near the edge; a negative
                            // distance means off-screen.
                            if (edgeDistance < 40)
                            {
                                if (edgeDistance < 0)
                                {
                                    PlayerHideTime[i] += gameTime.ElapsedGameTime;
                                    // After more than 4 seconds off-screen, a player not already
                                    // in auto mode is sent towards the camera target.
                                    if (PlayerHideTime[i] > MaxPlayerHideTime && !g.ModeAuto) g.SetModeAuto(CameraTarget);
                                }

                                if (!g.ModeAuto)
                                {
                                    float PlayerCameraDist = (CameraTarget - P).Length();

                                    // A move that takes the player farther from the camera target
                                    // is undone; at distance 500 before and 510 after, the player
                                    // goes back to P.
                                    if ((CameraTarget - g.Position).Length() > PlayerCameraDist)
                                        g.ResetPosition(P);
                                }
                            }
                            else if (g.ModeAuto)
                            {
                                // Once away from the edge, auto mode ends and the hide timer
                                // restarts.
                                PlayerHideTime[i] = TimeSpan.Zero;
                                g.ModeAuto = false;
                            }
                        }
                        g.SetLegsAnimation();
                    }
                    else if (Multiplayer && AlivePlayers > 0)
                    {
                        // A dead player may not keep the camera while others still live.
                        if (Camera.ControllingPlayer == i) SetNextControllingCamera();
                        g.UpdateStarSystem(gameTime);
                    }
                }
            }

            // Recounted on every update from the moving range below.
            Guns = 0;
            //обновить объекты которые могут перемещаться
            for (int i = 4; i < Objects3D.MobileCount; i++)
            {
                XObject s = Objects3D.Item[i];
                if (s.Enabled) s.Update(gameTime, Objects3D);
                // Counts living AI gunmen even when they are disabled.
                if (s is GunmanAI && ((GunmanAI)s).Health > 0) Guns++;
            }

            //Обновление списка объектов
            for (int i = Objects3D.PoolStart; i < Objects3D.Count; i++)
                if (Objects3D.Item[i].Update(gameTime, Objects3D)) Objects3D.Remove(i);

            // Either end condition must hold for more than two seconds before a screen is queued.
            if (Guns == 0 || gameover)
            {
                if (!Completed)
                {
                    finish += gameTime.ElapsedGameTime;
                    if (finish.TotalSeconds > 2)
                    {
                        Completed = true;
                        // Game over takes priority over a cleared city.
                        if (gameover) ScreenManager.AddScreen(new GameOver(), ControllingPlayer);
                        else
                        {
                            // A cleared city leads to city selection when this screen unloads.
                            AbandonCity = true;
                            ScreenManager.AddScreen(new CityCompleted(), ControllingPlayer);
                        }
                    }
                }
            }

            // Runs after all moves, so the sight lines use this frame's positions.
            UpdateVisuals(gameTime);

            AppInstance.ParticleManager.Update(gameTime);
            AppInstance.DecalsManager.Update(gameTime);
            // The audio listener follows the camera.
            AppInstance.AudioManager.UpdateListener(Camera.Position, Camera.LookAt, Camera.Up, Vector3.Zero);

            // Refreshed at the end, so HandleInput sees this frame's join state.
            CheckStartPlayerNearSign(input);
            Text2DSystem.Update(gameTime);
            Signal2DSystem.Update(gameTime);
            GUI.Update(gameTime);
        }

        //сцена
        void RenderScene(RenderTarget2D renderTarget, CameraBase camera, GameTime gameTime)
        {
            GraphicsDevice d = AppInstance.GraphicsDevice;
            ShadowsManager Shadows = AppInstance.ShadowsManager;

            // Shadow maps are built before the render target is bound.
            Shadows.InitFrame(camera, Objects3D);
            Shadows.CreateShadowMaps(d, Objects3D);
            // A null target means the back buffer.
            d.SetRenderTarget(renderTarget);

            Shadows.RenderOpaqueParts(d, camera, Objects3D);

            // Alpha blending is set after the opaque parts, for decals, aim marks, stars and
            // transparent parts.
            d.BlendState = BlendState.AlphaBlend;
            // Draw Decals.
            AppInstance.DecalsManager.Draw(ref camera.View, ref camera.Projection);
            //draw aim decal
            for (int i = 0; i < 4; i++)
            {
                GunmanHuman g = Objects3D.Item[i] as GunmanHuman;
                if (g != null)
                {
                    // Aim decals are drawn only for players whose pad is connected.
                    if (g.Aim && ScreenManager.InputManager.padState[i].IsConnected)
                    {
                        // Aim2 draws the horizontal decal at full alpha; otherwise the vertical
                        // decal fades with AimAlpha.
                        if (g.Aim2)//если мы находимся в режиме фиксированного поля для осечки
                            AppInstance.Res.QuadH.Draw(AppInstance.Res.Decal[2], Const.PlayerColor[i], 1, g.Aim2World, camera.View, camera.Projection);
                        else
                            AppInstance.Res.QuadV.Draw(AppInstance.Res.Decal[1], Const.PlayerColor[i], g.AimAlpha, g.AimWorld, camera.View, camera.Projection);
                    }
                    if (g.Stars != null) g.Stars.Draw(ref camera.FrustumMatrix);
                }
            }

            Shadows.RenderTransparentParts(d, camera, Objects3D);
            AppInstance.ParticleManager.Draw(gameTime, camera.View, camera.Projection);

            //Original single texturing (separate mesh parts have differ textures).
            d.SamplerStates[0] = SamplerState.PointClamp;
            // Restore the linear sampling state for the next screen.
            d.SamplerStates[0] = SamplerState.LinearClamp;
        }

        /// <summary>
        /// Draws the 3D scene, then the 2D overlays, and fades to black during transitions.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            //picture with gunmen icons is lost
            if (AppInstance.Res.PlayerPic.IsContentLost)
                GameHelper.MakePlayerPic(AppInstance.Res.Player);

            // Renders straight to the back buffer with the gameplay camera.
            RenderScene(null, Camera, gameTime);

            SpriteBatch batch = ScreenManager.SpriteBatch;
            // A single sprite batch covers all overlays, each faded by TransitionAlpha.
            batch.Begin();
            Text2DSystem.Draw(batch, GUITexture, ref Camera.FrustumMatrix, TransitionAlpha);
            Signal2DSystem.Draw(batch, GUITexture, ref Camera.FrustumMatrix, TransitionAlpha);
            GUI.Draw(batch, ref Camera.FrustumMatrix, TransitionAlpha, Guns);
            batch.End();

            // If the game is transitioning on or off, gradually fade it out to black.
            if (State != ScreenState.Active)
                ScreenManager.FadeBackBufferToBlack(TransitionPosition);
        }
    }
}
