/*
 * A modal popup that shows lines of text centred in a box sized to fit them, with button hints
 * beneath. The static Ok, YesNo and StorageWarning helpers build one and push it onto the screen
 * manager for a given pad. The constructor measures the text, sizes the box and places the hints,
 * so the font is assigned before those steps. Select raises Accepted and cancel raises Cancelled,
 * each followed by Close; MapEditor uses YesNo to confirm a player leaving.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace XnaGame
{
    class MessageBox : Screen
    {
        /// <summary>
        /// Event raised when the user selects ok.
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> Accepted;
        /// <summary>
        /// Event raised when the user cancels the message box.
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> Cancelled;

        /// <summary>
        /// Lines are drawn top to bottom. The box is sized from them once in the constructor.
        /// </summary>
        private string[] line;
        
        private Texture2D background;
        private SpriteFont font;
        private Rectangle backgroundRectangle;

        private List<MenuInfo> menuInfo = new List<MenuInfo>();

        private bool sound = true;

        /// <summary>
        /// Pixel gaps: interline between text lines, hPad and vPad between the text and the box
        /// edge.
        /// </summary>
        private float interline = 8;
        private float hPad = 64;
        private float vPad = 32;

        private MessageBox(string[] line, EventHandler<PlayerIndexEventArgs> acceptEvent, EventHandler<PlayerIndexEventArgs> cancelEvent, MessageBoxType type)
        {
            IsPopup = true;

            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);

            // Assigned before CalculateBackgroundRectangle, which measures the lines with it.
            font = GameApp.Instance.Res.FontInfo;

            this.line = line;

            if (acceptEvent != null)
            {
                Accepted += acceptEvent;
            }

            if (cancelEvent != null)
            {
                Cancelled += cancelEvent;
            }

            CalculateBackgroundRectangle();

            // Each type adds its hints in order. Storage pairs the Yes label with a
            // storage-specific second option and turns off the select and cancel sounds.
            switch (type)
            {
                case MessageBoxType.Ok:
                    menuInfo.Add(new MenuInfo(Strings.MessageBoxOk, 0, Vector2.Zero));
                    break;
                case MessageBoxType.YesNo:
                    menuInfo.Add(new MenuInfo(Strings.MessageBoxYes, 0, Vector2.Zero));
                    menuInfo.Add(new MenuInfo(Strings.MessageBoxNo, 1, Vector2.Zero));
                    break;
                case MessageBoxType.Storage:
                    menuInfo.Add(new MenuInfo(Strings.MessageBoxYes, 0, Vector2.Zero));
                    menuInfo.Add(new MenuInfo(Strings.Storage6, 1, Vector2.Zero));
                    sound = false;
                    break;
            }

            // Hints are centred horizontally and placed half a line above the bottom padding, in
            // the extra row CalculateBackgroundRectangle reserves below the text.
            MenuInfo.CenterPositions(menuInfo, GameApp.Instance.GraphicsDevice.Viewport.Width / 2,
               backgroundRectangle.Y + backgroundRectangle.Height - vPad - font.LineSpacing / 2);
        }

        public static void Ok(PlayerIndex? controllingPlayer, params string[] line)
        {
            GameApp.Instance.ScreenManager.AddScreen(new MessageBox(line, null, null, MessageBoxType.Ok), controllingPlayer);
        }

        /// <summary>
        /// Only the accept handler is wired, so choosing No just closes the box.
        /// </summary>
        public static void YesNo(PlayerIndex? controllingPlayer, EventHandler<PlayerIndexEventArgs> acceptEvent, params string[] line)
        {
            GameApp.Instance.ScreenManager.AddScreen(new MessageBox(line, acceptEvent, null, MessageBoxType.YesNo),
                controllingPlayer);
        }

        public static void StorageWarning(PlayerIndex? controllingPlayer, EventHandler<PlayerIndexEventArgs> acceptEvent, EventHandler<PlayerIndexEventArgs> cancelEvent, params string[] line)
        {
            GameApp.Instance.ScreenManager.AddScreen(new MessageBox(line, acceptEvent, cancelEvent, MessageBoxType.Storage),
                controllingPlayer);
        }

        public override void LoadContent()
        {
            background = AppInstance.Res.DlgBox;
        }

        private Vector2 MeasureStrings()
        {
            float width = 0;
            float height = 0;
            // Width is the widest line. Height adds each line plus interline, then removes the
            // trailing gap: two 30 px lines give 30 + 8 + 30 + 8 - 8 = 68.
            for (int i = 0; i < this.line.Length; i++)
            {
                Vector2 size = font.MeasureString(this.line[i]);
                if (size.X > width)
                {
                    width = size.X;    
                }
                height += size.Y + this.interline;
            }
            height -= interline;

            return new Vector2(width, height);
        }

        private void CalculateBackgroundRectangle()
        {
            // Adds interline * 2 plus one line height below the text for the hint row, then
            // centres and pads the box. On 1280x720, text of 400x68 with a 30 px line becomes
            // 400x114, giving the box (376, 271, 528, 178).
            Vector2 size = MeasureStrings() + new Vector2(0, (interline * 2) + font.LineSpacing);

            GraphicsDevice graphics = AppInstance.GraphicsDevice;

            backgroundRectangle = 
                new Rectangle((int)((graphics.Viewport.Width - size.X) / 2 - hPad), 
                    (int)((graphics.Viewport.Height - size.Y) / 2 - vPad), 
                    (int)(size.X + hPad * 2), (int)(size.Y + vPad * 2));
        }

        public override void HandleInput(GameTime gameTime, InputManager input)
        {
            PlayerIndex playerIndex;

            // Select is checked first, so if both are pressed in one frame only Accepted fires.
            // playerIndex is the pad the input manager reports as pressing, and it is passed on to
            // the handler.
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                if (sound)
                {
                    PlaySound(Sound.Select);
                }

                if (Accepted != null)
                    Accepted(this, new PlayerIndexEventArgs(playerIndex));
                Close();
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                if (sound)
                {
                    PlaySound(Sound.Cancel);
                }

                if (Cancelled != null)
                    Cancelled(this, new PlayerIndexEventArgs(playerIndex));
                Close();
            }
        }

        public override void Draw(GameTime gameTime)
        {
            GraphicsDevice graphics = AppInstance.GraphicsDevice;
            SpriteBatch batch = ScreenManager.SpriteBatch;
            
            // Darkens whatever is already drawn by up to half, following the transition.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 0.5f);

            Color color = Color.White * TransitionAlpha;

            batch.Begin();
            batch.Draw(background, backgroundRectangle, color);

            Vector2 pos = new Vector2(graphics.Viewport.Width / 2, backgroundRectangle.Y + vPad + font.LineSpacing / 2);

            for (int i = 0; i < this.line.Length; i++)
            {
                Vector2 origin = new Vector2(font.MeasureString(this.line[i]).X / 2, font.LineSpacing / 2);
                // Each line is drawn twice, a dark copy one pixel up and left under the light one,
                // as a shadow.
                batch.DrawString(font, this.line[i], pos + new Vector2(-1, -1), Const.WoodDark * TransitionAlpha, 0, origin, 1f, 0, 0);
                batch.DrawString(font, this.line[i], pos, Const.WoodLight * TransitionAlpha, 0, origin, 1f, 0, 0);
                pos.Y += font.LineSpacing + interline;
            }

            for (int i = 0; i < menuInfo.Count; i++)
            {
                menuInfo[i].Draw(this, gameTime);
            }
            batch.End();
        }
    }
}
