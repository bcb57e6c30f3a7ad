/*
 * Shows a popup listing save slots, either to load a game or to save one. The constructor picks
 * the title and frame height by mode. In save mode, selection and drawing start at slot 1, so slot
 * 0 is neither shown nor chosen. LoadContent creates the slot data and a render target of player
 * pictures, then reads the slots. Input moves the selection with clamping. Select loads a filled
 * slot, saves into an empty one, or asks before overwriting. X asks before deleting a filled slot.
 * Setting the public flagReadSlots makes the next Update re-read the slots and hides the slot list
 * until then.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace XnaGame
{
    class LoadSaveDlg : Screen
    {
        /// <summary>
        /// Three entries are added: select, cancel, delete.
        /// </summary>
        protected List<MenuInfo> menuInfo = new List<MenuInfo>(4);

        /// <summary>
        /// Five slots, which also sets the picture's five 64 px rows: 5 * 64 = 320.
        /// </summary>
        protected int slotCount = 5;
        /// <summary>
        /// 0 in load mode and 1 in save mode, so saving cannot target slot 0.
        /// </summary>
        protected int minSelectedSlot;
        protected int selectedSlot;
        protected Texture2D background;
        RenderTarget2D playersPic;
        SaveSlots saveSlots;
        bool loadGame;
        string title;
        Rectangle frameBk;
        public bool flagReadSlots;

        public LoadSaveDlg(bool load)
        {
            IsPopup = true;
            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);

            loadGame = load;
            Viewport vp = GameApp.Instance.GraphicsDevice.Viewport;
            if (loadGame)
            {
                title = Strings.MainMenuLoadGame;
                // Centres the frame: on a 1280x720 viewport its top-left is (240, 64). The load
                // frame is 80 px taller because it draws one more slot row.
                frameBk = new Rectangle((vp.Width - 800) / 2, (vp.Height - 592) / 2, 800, 592);
            }
            else
            {
                title = Strings.InfoSave;
                selectedSlot = 1;
                minSelectedSlot = 1;
                frameBk = new Rectangle((vp.Width - 800) / 2, (vp.Height - 512) / 2, 800, 512);
            }

            menuInfo.Add(new MenuInfo(Strings.InfoSelect, 0, Vector2.Zero));
            menuInfo.Add(new MenuInfo(Strings.InfoCancel, 1, Vector2.Zero));
            menuInfo.Add(new MenuInfo(Strings.InfoDelete, 2, Vector2.Zero));
        }

        public void ReadSlots()
        {
            // Re-reads the slots first because the picture is built from the fresh slot data.
            saveSlots.ReadSlots();
            GameHelper.MakePlayersSlotPic(ref playersPic, saveSlots);
            // Resets the game's elapsed time so the time spent reading is not taken as one long
            // frame.
            ScreenManager.Game.ResetElapsedTime();
        }

        public override void LoadContent()
        {
            background = AppInstance.Res.DlgHelp;
            // Holds a 64x64 cell per player and slot: 4 columns (256 px) by 5 rows (320 px).
            playersPic = new RenderTarget2D(AppInstance.GraphicsDevice, 256, 320, false, SurfaceFormat.Color, DepthFormat.Depth16);
            saveSlots = new SaveSlots(GameApp.Instance.StorageManager, slotCount);
            ReadSlots();

            Vector2 center;
            int middle = GameApp.Instance.GraphicsDevice.Viewport.Height / 2;
            center = new Vector2(GameApp.Instance.GraphicsDevice.Viewport.Width / 2, middle);
            // Only center.X is used; the info row sits 32 px plus half a line above the frame's
            // bottom edge.
            MenuInfo.CenterPositions(menuInfo, center.X, frameBk.Bottom - 32 - (GameApp.Instance.Res.FontInfo.LineSpacing / 2));
        }

        public override void UnloadContent()
        {
            background = null;
            // Assumes LoadContent ran, since playersPic is created there.
            playersPic.Dispose();
            playersPic = null;
        }

        void SaveGame()
        {
            AppInstance.GData.SaveGame(selectedSlot);
            ScreenManager.Game.ResetElapsedTime();
            Close();
        }

        public override void HandleInput(GameTime gameTime, InputManager input)
        {
            if (input.IsMenuUp(ControllingPlayer))
            {
                PlaySound(Sound.MenuUpDown);
                selectedSlot--;
                // Clamps at the ends instead of wrapping.
                if (selectedSlot < minSelectedSlot)
                    selectedSlot = minSelectedSlot;
            }
            else if (input.IsMenuDown(ControllingPlayer))
            {
                PlaySound(Sound.MenuUpDown);
                selectedSlot++;
                // Clamps at slot 4.
                if (selectedSlot >= slotCount)
                    selectedSlot = slotCount - 1;
            }
            PlayerIndex playerIndex;
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                if (loadGame)
                {
                    // An empty slot only gives the cancel sound and leaves the dialog open.
                    if (!saveSlots.Slot[selectedSlot].IsEmpty)
                    {
                        PlaySound(Sound.Select);
                        // The dialog closes whether or not loading succeeds; the main menu is told
                        // only on success.
                        if (AppInstance.GData.LoadGame(selectedSlot))
                        {
                            ScreenManager.GetScreen<MainMenu>().LoadGame();
                        }
                        Close();
                    }
                    else
                    {
                        PlaySound(Sound.Cancel);
                    }
                }
                else if (saveSlots.Slot[selectedSlot].IsEmpty)
                {
                    // An empty slot is saved at once, with no confirmation.
                    PlaySound(Sound.Select);
                    SaveGame();
                }
                else
                {
                    PlaySound(Sound.Cancel);
                    // ConfirmOverwrite saves into whatever selectedSlot holds when it runs.
                    MessageBox.YesNo(playerIndex, new EventHandler<PlayerIndexEventArgs>(ConfirmOverwrite), Strings.WarningOverwrite);
                }
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                PlaySound(Sound.Cancel);
                Close();
            }
            else if (input.IsButtonPressed(Buttons.X, ControllingPlayer, out playerIndex))
            {
                PlaySound(Sound.Cancel);
                // The cancel sound plays even when the slot is empty and nothing follows.
                if (!saveSlots.Slot[selectedSlot].IsEmpty)
                    MessageBox.YesNo(playerIndex, new EventHandler<PlayerIndexEventArgs>(ConfirmDelete), Strings.WarningDelete);
            }
        }

        void ConfirmDelete(object sender, PlayerIndexEventArgs e)
        {
            // Deletes the file, then marks the slot empty in memory without re-reading, so
            // DrawSlot stops at the background bar for it.
            AppInstance.StorageManager.DeleteFile(Global.ContainerName, Global.FilenameSave(selectedSlot));
            saveSlots.Slot[selectedSlot].IsEmpty = true;
            // Slot 0 is the one labelled as autosave, and deleting it in load mode also refreshes
            // the main menu entries.
            if (loadGame && selectedSlot == 0)
                ScreenManager.GetScreen<MainMenu>().UpdateMenuEntries();
        }

        void ConfirmOverwrite(object sender, PlayerIndexEventArgs e)
        {
            SaveGame();
        }

        void DrawSlot(SpriteBatch spriteBatch, Vector2 position, int slot)
        {
            Color color = Color.White * TransitionAlpha;
            Color darkcolor = Const.DarkBrown * TransitionAlpha;
            Color bkcolor = darkcolor;
            StringBuilder strbuild = ScreenManager.Text;
            SpriteFont font = AppInstance.Res.FontInfo;
            // The selected slot's bar, number and text all switch to yellow.
            if (selectedSlot == slot)
            {
                darkcolor = Color.Yellow * TransitionAlpha;
                bkcolor = Color.Yellow * TransitionAlpha;
                color = bkcolor;
            }
            // A 512x80 bar centred on position.
            spriteBatch.Draw(AppInstance.Res.Slot, new Rectangle((int)position.X - 256, (int)position.Y - 40, 512, 80), bkcolor);
            if (slot > 0)
                DrawText.Shadowed(spriteBatch, font, strbuild.Format("{0}.", slot), position + new Vector2(-240, 0), darkcolor, 1.2f, (int)DrawTextFlags.JustifyCenter);
            // An empty slot shows only the bar and, for slots above 0, its number.
            if (saveSlots.Slot[slot].IsEmpty)
                return;
            int count = 0;
            for (int i = 0; i < 4; i++)
            {
                if (saveSlots.Slot[slot].Player[i] != null && saveSlots.Slot[slot].Player[i].Active)
                    count++;
            }
            Vector2 picPos = position;
            // Centres the icons on x = position - 96 when the start player is among the active
            // ones: with 3 active players the icons land at -144, -96 and -48.
            picPos.X += -96 - (count - 1) * 24;
            // Requires StartPlayer to have a value, or .Value throws.
            int startPlayer = (int)AppInstance.StartPlayer.Value;
            // The column picks the player and the row picks the slot in the picture.
            Rectangle rect = new Rectangle(startPlayer * 64, slot * 64, 64, 64);
            // Draws the 64 px cell at 48x48, centred horizontally and 36 px above position.
            spriteBatch.Draw(playersPic, new Rectangle((int)picPos.X - 24, (int)picPos.Y - 36, 48, 48), rect, color);
            for (int i = 0; i < 4; i++)
            {
                if (i != startPlayer && saveSlots.Slot[slot].Player[i] != null && saveSlots.Slot[slot].Player[i].Active)
                {
                    picPos.X += 48;
                    rect = new Rectangle(i * 64, slot * 64, 64, 64);
                    // Each other active player goes 48 px further right, in player-index order.
                    spriteBatch.Draw(playersPic, new Rectangle((int)picPos.X - 24, (int)picPos.Y - 36, 48, 48), rect, color);
                }
            }
            DrawText.Shadowed(spriteBatch, font, saveSlots.Slot[slot].Time, position + new Vector2(-96, 24), darkcolor, 0.9f, (int)DrawTextFlags.JustifyLeft);
            // Only tour values 0, 1 and 2 set the text.
            switch (saveSlots.Slot[slot].Tour)
            {
                case 0: strbuild.Copy(Strings.NewGameShortTour); break;
                case 1: strbuild.Copy(Strings.NewGameMediumTour); break;
                case 2: strbuild.Copy(Strings.NewGameLongTour); break;
            }
            // Numbered slots show two lines at default scale, while slot 0 fits three smaller
            // lines including the autosave label.
            if (slot > 0)
            {
                DrawText.Shadowed(spriteBatch, font, strbuild, position + new Vector2(128, -16), darkcolor, (int)DrawTextFlags.JustifyLeft);
                strbuild.Format(Strings.SlotCompleted, saveSlots.Slot[slot].CityCompleted, saveSlots.Slot[slot].CityCount);
                DrawText.Shadowed(spriteBatch, font, strbuild, position + new Vector2(128, 16), darkcolor, (int)DrawTextFlags.JustifyLeft);
            }
            else
            {
                DrawText.Shadowed(spriteBatch, font, strbuild, position + new Vector2(128, -20), darkcolor, 0.9f, (int)DrawTextFlags.JustifyLeft);
                strbuild.Format(Strings.SlotCompleted, saveSlots.Slot[slot].CityCompleted, saveSlots.Slot[slot].CityCount);
                DrawText.Shadowed(spriteBatch, font, strbuild, position + new Vector2(128, 0), darkcolor, 0.9f, (int)DrawTextFlags.JustifyLeft);
                DrawText.Shadowed(spriteBatch, font, Strings.SlotAutosave, position + new Vector2(128, 24), darkcolor, 0.9f, (int)DrawTextFlags.JustifyLeft);
            }
        }

        public override void Update(GameTime gameTime, bool focused, bool coveredByOtherScreen)
        {
            base.Update(gameTime, focused, coveredByOtherScreen);
            // The flag is public; when set, the next Update re-reads the slots and clears it.
            if (flagReadSlots)
            {
                ReadSlots();
                flagReadSlots = false;
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // Rebuilds the pictures when the render target's content has been lost, before it is
            // sampled.
            if (playersPic.IsContentLost)
                GameHelper.MakePlayersSlotPic(ref playersPic, saveSlots);
            GraphicsDevice device = ScreenManager.GraphicsDevice;
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 0.5f);
            spriteBatch.Begin();
            spriteBatch.Draw(background, frameBk, Color.White * TransitionAlpha);
            Vector2 framePos = new Vector2(device.Viewport.Width / 2, frameBk.Top);
            DrawText.Shadowed(spriteBatch, AppInstance.Res.FontInfo, title, framePos + new Vector2(0, 64), Const.DarkBrown * TransitionAlpha, 1.2f, (int)DrawTextFlags.JustifyCenter);
            // slot entries
            if (!flagReadSlots)
            {
                // While the flag is set, the slot list is skipped. Otherwise the first slot is 136
                // px below the frame top, and each later one is 80 px lower.
                framePos.Y += 64 + 56 + 16;
                // Starts at minSelectedSlot, so save mode draws four rows and load mode five.
                for (int e = minSelectedSlot; e < slotCount; e++)
                {
                    DrawSlot(spriteBatch, framePos, e);
                    framePos.Y += 64 + 16;
                }
            }
            // buttons
            for (int e = 0; e < menuInfo.Count; e++)
            {
                menuInfo[e].Draw(this, gameTime);
            }
            spriteBatch.End();
        }
    }
}
