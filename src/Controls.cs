/*
 * Shows a popup where a player picks one of two control methods. Left and right wrap the
 * highlighted entry and write it straight into that player's control-method entry in the options.
 * Select and cancel both close the popup and keep the current choice. On closing, the options are
 * saved when the controlling player is not the start player. Otherwise, when the constructor
 * argument was 0, the start player's choice is copied to all four players. Drawing shows a dimmed
 * backdrop, the dialog box, the title with a shadow, the two entries and a three-row legend for
 * the method in force.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XnaGame
{
    class Controls : MenuScreen
    {
        int type;

        public Controls(int num)
            : base(Strings.OptionsMenuControls)
        {
            IsPopup = true;
            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);

            Font = GameApp.Instance.Res.FontMenu;
            // Only checked on close: the value 0 is what lets the start player's choice spread to
            // all four players.
            type = num;
            menuEntries.Add(new MenuEntry(Strings.ControlMethodA));
            menuEntries.Add(new MenuEntry(Strings.ControlMethodB));
            menuInfo.Add(new MenuInfo(Strings.MessageBoxOk, 0, Vector2.Zero));
        }

        public override void LoadContent()
        {
            // Starts the highlight on the method already stored for this player, so
            // ControllingPlayer must be set before LoadContent runs.
            selectedEntry = GameApp.Instance.GData.Options.ControlMethod[(int)ControllingPlayer];
            background = AppInstance.Res.DlgBox;
            {
                Vector2 center = new Vector2(GameApp.Instance.GraphicsDevice.Viewport.Width / 2, GameApp.Instance.GraphicsDevice.Viewport.Height / 2);
                // Places the entry row one line plus 24 px below the top edge of the unscaled
                // background.
                Vector2 framePos = center + new Vector2(0, -background.Height / 2) + new Vector2(0, font.LineSpacing + 24);
                // Shifts left by 100 px per extra entry so the row, stepped 200 px, is centred:
                // with 2 entries they sit at center.X - 100 and center.X + 100.
                framePos += new Vector2(-(menuEntries.Count - 1) * 100, 0);
                for (int e = 0; e < menuEntries.Count; e++)
                {
                    menuEntries[e].Position = framePos;
                    framePos.X += 200;
                }
                // Centres the info row on a line half a line height plus 4 px above the
                // background's bottom edge.
                MenuInfo.CenterPositions(menuInfo, center.X, center.Y + (background.Height / 2) - 4 - (font.LineSpacing / 2));
            }
        }

        public override void HandleInput(GameTime gameTime, InputManager input)
        {
            if (input.IsMenuLeft(ControllingPlayer))
            {
                PlaySound(Sound.MenuUpDown);
                selectedEntry--;
                // Wraps rather than clamps: with two entries, 0 minus 1 becomes 1.
                if (selectedEntry < 0)
                    selectedEntry = menuEntries.Count - 1;
                AppInstance.GData.Options.ControlMethod[(int)ControllingPlayer] = selectedEntry; // instant effect
            }
            else if (input.IsMenuRight(ControllingPlayer))
            {
                PlaySound(Sound.MenuUpDown);
                selectedEntry++;
                if (selectedEntry >= menuEntries.Count)
                    selectedEntry = 0;
                AppInstance.GData.Options.ControlMethod[(int)ControllingPlayer] = selectedEntry; // instant effect
            }
            PlayerIndex playerIndex;
            // Cancel does not undo the change, because the choice was already written on each left
            // or right press.
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex) || input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                // Only a player other than the start player causes a save from this screen.
                if (ControllingPlayer != AppInstance.StartPlayer)
                {
                    AppInstance.GData.Options.Save();
                }
                else if (type == 0)
                {
                    int value = AppInstance.GData.Options.ControlMethod[(int)ControllingPlayer];
                    // Copies the value into indices 0 to 3.
                    for (int e = 0; e < 4; e++)
                        AppInstance.GData.Options.ControlMethod[e] = value;
                }
                PlaySound(Sound.Cancel);
                Close();
            }
        }

        void DrawControls(SpriteBatch spriteBatch, Vector2 position)
        {
            SpriteFont font = AppInstance.Res.FontInfo;
            // Draws frames 4, 5 and 6 of the button sheet at half scale, 40 px apart, one per
            // legend row.
            AppInstance.Res.ButtonABXY.Draw(spriteBatch, position, Color.White * TransitionAlpha, 0.5f, 4);
            AppInstance.Res.ButtonABXY.Draw(spriteBatch, position + new Vector2(0, 40), Color.White * TransitionAlpha, 0.5f, 5);
            AppInstance.Res.ButtonABXY.Draw(spriteBatch, position + new Vector2(0, 80), Color.White * TransitionAlpha, 0.5f, 6);
            // Moves the text 20 px right of the icons and 14 px up so each line lines up with its
            // icon.
            position += new Vector2(20, -14);
            // Reuses the screen manager's shared builder; each Copy overwrites it before the next
            // draw.
            StringBuilder strbuild = ScreenManager.Text;
            // Method 0 shows the A legend, and any other value shows the B legend.
            if (AppInstance.GData.Options.ControlMethod[(int)ControllingPlayer] == 0)
            {
                strbuild.Copy(Strings.ControlsA_LS);
                DrawText.Carved(spriteBatch, font, strbuild, position + new Vector2(0, 0), TransitionAlpha);
                strbuild.Copy(Strings.ControlsA_RS);
                DrawText.Carved(spriteBatch, font, strbuild, position + new Vector2(0, 40), TransitionAlpha);
                strbuild.Copy(Strings.ControlsA_DPad);
                DrawText.Carved(spriteBatch, font, strbuild, position + new Vector2(0, 80), TransitionAlpha);
            }
            else
            {
                strbuild.Copy(Strings.ControlsB_LS);
                DrawText.Carved(spriteBatch, font, strbuild, position + new Vector2(0, 0), TransitionAlpha);
                strbuild.Copy(Strings.ControlsB_RS);
                DrawText.Carved(spriteBatch, font, strbuild, position + new Vector2(0, 40), TransitionAlpha);
                strbuild.Copy(Strings.ControlsB_DPad);
                DrawText.Carved(spriteBatch, font, strbuild, position + new Vector2(0, 80), TransitionAlpha);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            GraphicsDevice graphics = ScreenManager.GraphicsDevice;
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 0.5f);
            Vector2 center = new Vector2(graphics.Viewport.Width / 2, graphics.Viewport.Height / 2);
            Vector2 origin = new Vector2(background.Width / 2, background.Height / 2);
            Vector2 framePos = center + new Vector2(0, -background.Height / 2 + 20);
            // Half the title size used as origin centres the title on framePos.
            Vector2 textorig = font.MeasureString(title) / 2;
            Color bcolor = Const.MenuTitleDark * TransitionAlpha;
            Color fcolor = Const.MenuTitle * TransitionAlpha;
            float scale = 1f;
            spriteBatch.Begin();
            // Scales the box by 1.2 around its centre, while the layout offsets use the unscaled
            // size.
            spriteBatch.Draw(background, center, null, Color.White * TransitionAlpha, 0, origin, 1.2f, SpriteEffects.None, 0);
            // Draws the dark copy 1 px up and left first, so the bright title on top gets a
            // shadow.
            spriteBatch.DrawString(font, title, framePos + new Vector2(-1, -1), bcolor, 0, textorig, scale, SpriteEffects.None, 0);
            spriteBatch.DrawString(font, title, framePos, fcolor, 0, textorig, scale, SpriteEffects.None, 0);
            Vector2 entriesPos = center + new Vector2(0, -background.Height / 2) + new Vector2(-48, font.LineSpacing + 60);
            for (int e = 0; e < menuEntries.Count; e++)
            {
                // No entry is highlighted while the screen is not active.
                bool selected = IsActive && (e == selectedEntry);
                menuEntries[e].Draw(this, selected, gameTime);
                entriesPos.Y += (font.LineSpacing + 10);
            }
            // center - origin is the unscaled box's top-left corner, and the legend starts 60 px
            // right and 110 px down from it.
            DrawControls(spriteBatch, center - origin + new Vector2(60, 110));
            //buttons
            for (int e = 0; e < menuInfo.Count; e++)
            {
                menuInfo[e].Draw(this, gameTime);
            }
            spriteBatch.End();
        }

    }
}
