using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using System.Text;

namespace XnaGame
{
    /// <summary>
    /// The screen manager is a component which manages one or more GameScreen
    /// instances. It maintains a stack of screens, calls their Update and Draw
    /// methods at the appropriate times, and automatically routes input to the
    /// topmost active screen.
    /// </summary>
    public class ScreenManager : DrawableGameComponent
    {
        InputManager inputManager;
        SpriteBatch spriteBatch;
        SpriteFont font;
        Texture2D blankTexture;
        bool isInitialized;

        // trace on screen boolean
        public bool traceEnabled;

        /// <summary>
        /// Gets the manager responsible for updating and reading input state.
        /// </summary>
        public InputManager InputManager
        {
            get { return inputManager; }
        }

        /// <summary>
        /// Gets the sprite batch used for correct screens.
        /// </summary>
        public SpriteBatch SpriteBatch
        {
            get { return spriteBatch; }
        }

        /// <summary>
        /// Gets the font used for trace screens.
        /// </summary>
        public SpriteFont Font
        {
            get { return font; }
        }

        /// <summary>
        /// When set, screens in the Off state are removed at the end of the next Update.
        /// </summary>
        public bool ScreensToRemove
        {
            get;
            set;
        }

        /// <summary>
        /// Number of screens currently registered with the manager.
        /// </summary>
        public int ScreensCount
        {
            get
            {
                return screenList.Count;
            }
        }

        List<Screen> screenList = new List<Screen>(8);

        // If true, the safe area is displayed in trace mode
        public bool showSafeArea = true;

        // Text buffer
        public StringBuilder Text = new StringBuilder(128);

        /// <summary>
        /// Constructs a new screen manager component.
        /// </summary>
        public ScreenManager(Game game) : base(game)
        {
            inputManager = new InputManager();
        }


        /// <summary>
        /// Initializes the screen manager component.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            isInitialized = true;
        }

        protected override void LoadContent()
        {
            // Load content belonging to the screen manager.
            ContentManager content = Game.Content;

            spriteBatch = new SpriteBatch(GraphicsDevice);
            font = content.Load<SpriteFont>("Fonts/Default");
            blankTexture = content.Load<Texture2D>("blank");

            // Tell each of the screens to load their content.
            foreach (Screen screen in screenList)
            {
                screen.LoadContent();
            }
        }

        protected override void UnloadContent()
        {
            // Tell each of the screens to unload their content.
            for (int i = screenList.Count - 1; i >= 0; i--)
            {
                screenList[i].Unload();
            }


        }

        /// <summary>
        /// Allows each screen run logic.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // Read the keyboard and gamepad.
            inputManager.Update();

            bool isActive = Game.IsActive;

            // While the window is inactive, no screen is updated and no screen receives input.
            if (!isActive)
                return;

            bool otherScreenHasFocus = false;

            // Loop as long as there are screens waiting to be updated.
            for (int i = screenList.Count-1; i >= 0; i--)
            {
                Screen screen = screenList[i];

                screen.Update(gameTime, isActive, otherScreenHasFocus);

                if (screen.State == ScreenState.TransitionOn || screen.State == ScreenState.Active)
                {
                    // If this is the first active screen we came across,
                    // give it a chance to handle input.
                    if (isActive)
                    {
                        screen.HandleInput(gameTime, inputManager);
                        isActive = false;
                    }

                    if (!screen.IsPopup)
                        otherScreenHasFocus = true;
                }
            }

            // remove off screens
            if (ScreensToRemove)
            {
                RemoveOffScreens();
            }

            // update the frame rate counter
            if (traceEnabled)
            {
                CalculateFPS(gameTime);             
            }
        }


        /// <summary>
        /// Tells each screen to draw itself.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);

            // Draw each screen in the screen stack
            for (int i = 0; i < screenList.Count; i++)
            {
                Screen screen = screenList[i];

                // Hidden screens are skipped. Drawing goes bottom to top, so the top screen ends
                // up in front.
                if (screen == null || screen.State == ScreenState.Hidden)
                    continue;

                screen.Draw(gameTime);
            }

            // If we're in the trace mode, draw out the list of all the screens
            // on the debug console.
            if (traceEnabled)
                TraceScreens();
            if (traceEnabled && showSafeArea)
                DrawSafeArea();
        }

        /// <summary>
        /// Remove offscreens.
        /// </summary>
        protected void RemoveOffScreens()
        {
            // The loop runs backwards so that RemoveAt does not shift screens that have not been
            // checked yet.
            for (int i = screenList.Count; i > 0; i--)
            {
                // If this screen has gone off, tell it to unload itself.
                if (screenList[i-1].State == ScreenState.Off)
                {
                    // Content is unloaded only if the manager was initialized, matching AddScreen,
                    // which loads content only in that case.
                    if (isInitialized)
                        screenList[i-1].Unload();

                    screenList[i - 1] = null;

                    screenList.RemoveAt(i-1);
                }
            }

            ScreensToRemove = false;
        }

        /// <summary>
        /// Adds a new screen to the screen manager.
        /// </summary>
        public void AddScreen(Screen screen, PlayerIndex? controllingPlayer = null)
        {
            // A screen added before Initialize gets its content loaded later by LoadContent.
            screen.Initialize(this, controllingPlayer);

            if (isInitialized)
                screen.LoadContent();

            screenList.Add(screen);
        }

        /// <summary>
        /// Close all screens.
        /// </summary>
        public void CloseAllScreens()
        {
            // Close only starts each screen's exit. The screens are removed later, once they reach
            // the Off state and ScreensToRemove is set.
            for (int i = 0; i < screenList.Count; i++)
            {
                Screen screen = screenList[i];

                screen.Close();
            }
        }

        /// <summary>
        /// Get Index Screen.
        /// </summary>
        public int GetScreenIndex(Screen screen)
        {
            for (int i = 0; i < screenList.Count; i++)
            {
                if (screenList[i] == screen)
                    return i;
            }
            // Returns -1 when the screen is not in the stack.
            return -1;
        }

        /// <summary>
        /// Get Screen for Index.
        /// </summary>
        public Screen GetScreen(int index)
        {
            if (index < 0 || index >= screenList.Count)
                return null;
            else
                return screenList[index];
        }

        /// <summary>
        /// Returns the lowest screen in the stack of type T, or null.
        /// </summary>
        public T GetScreen<T>() where T : class
        {
            for (int i = 0; i < screenList.Count; i++)
            {
                if (screenList[i] is T)
                    return screenList[i] as T;
            }

            return null;
        }

        /// <summary>
        /// Change background image
        /// </summary>
        public void ChangeBackground(Texture2D newImage)
        {
            // Needs at least one screen on the stack. Only a background at index 0 is changed;
            // otherwise nothing happens.
            if (screenList[0] is BackgroundScreen)
            {
                BackgroundScreen bgscreen = screenList[0] as BackgroundScreen;

                bgscreen.ChangeImage(newImage);
            }
        }

        /// <summary>
        /// Covers the whole viewport with the blank texture tinted black, where alpha runs from 0
        /// (no effect) to 1 (fully black).
        /// </summary>
        public void FadeBackBufferToBlack(float alpha)
        {
            Viewport viewport = GraphicsDevice.Viewport;

            spriteBatch.Begin();

            spriteBatch.Draw(blankTexture, new Rectangle(0, 0, viewport.Width, viewport.Height),
                             Color.Black * alpha);

            spriteBatch.End();
        }

        public void FadeBackBuffer(Color color, float alpha)
        {
            Viewport viewport = GraphicsDevice.Viewport;

            spriteBatch.Begin();

            spriteBatch.Draw(blankTexture, new Rectangle(0, 0, viewport.Width, viewport.Height),
                             color * alpha);

            spriteBatch.End();
        }

        void TraceScreens()
        {
            float fontHeight = 0f;

            spriteBatch.Begin();

            foreach (Screen screen in screenList)
            {
                Text.Length = 0;
                Text.Append(screen.Name);
                spriteBatch.DrawString(font, Text, new Vector2(0f, fontHeight), Color.White);
                fontHeight += 20f;
            }

            Viewport viewport = GraphicsDevice.Viewport;

            // The FPS value is only refreshed while tracing is on, because CalculateFPS runs only
            // then.
            Text.Format("{0}x{1} FPS:{2}", viewport.Width, viewport.Height, FPS);
            spriteBatch.DrawString(font, Text, new Vector2(0f, 700f), Color.White);

            spriteBatch.End();
        }



        // trace Safe Area
        void DrawSafeArea()
        {
            // 80 percent safe leaves a 10 percent margin on each side. At 1280x720 the bands are
            // 128 pixels wide and 72 pixels high.
            float percentSafe = 80f;
            int width, height;

            Viewport viewport = GraphicsDevice.Viewport;
            width = (int)(viewport.Width * (100f - percentSafe) / 100f * 0.5f);
            height = (int)(viewport.Height * (100f - percentSafe) / 100f * 0.5f);

            Color col = Color.Red * 0.5f;

            // text safe
            spriteBatch.Begin();

            // The top and bottom bands span only between the side bands, so the corners are not
            // tinted twice.
            spriteBatch.Draw(blankTexture, new Rectangle(width, 0, viewport.Width - width * 2, height), col);
            spriteBatch.Draw(blankTexture, new Rectangle(0, 0, width, viewport.Height), col);
            spriteBatch.Draw(blankTexture, new Rectangle(viewport.Width - width, 0, width, viewport.Height), col);
            spriteBatch.Draw(blankTexture, new Rectangle(width, viewport.Height - height, viewport.Width - width * 2, height), col);

            spriteBatch.End();
        }

        int FPS;

        private int frameCounter = 0;
        private float elapsedTime = 0f;

        void CalculateFPS(GameTime gameTime)
        {
            frameCounter++;

            elapsedTime += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            // Counts frames over at least one second. Time above 1000 ms is dropped on reset, so
            // FPS is frames per second or slightly fewer.
            if (elapsedTime >= 1000f)
            {
                FPS = frameCounter;
                elapsedTime = 0; 
                frameCounter = 0;
            }
        }
    }
}
