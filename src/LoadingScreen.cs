using System;
using System.Text;
using System.Threading;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Media;

namespace XnaGame
{
    //A screen that runs a second background thread to load data,
    //so the main thread can concurrently display an animation.
    public abstract class ThreadScreen : Screen
    {
        private Thread backgroundThread;
        private EventWaitHandle backgroundThreadExit;
        private GameTime startTime;

        /// <summary>
        /// Only valid once the thread exists; a Thread that was never started reports false.
        /// </summary>
        public bool IsThreadAlive { get { return backgroundThread.IsAlive; } }

        public ThreadScreen()
        {
            // A Thread can be started only once, so each screen instance can run StartThread a
            // single time.
            backgroundThread = new Thread(BackgroundWorkerThread);
            backgroundThreadExit = new ManualResetEvent(false);
        }

        public void StartThread()
        {
            startTime = new GameTime();
            backgroundThread.Start();
        }

        public void StartThread(GameTime gameTime)
        {
            startTime = gameTime;
            backgroundThread.Start();
        }

        public void ExitThread()
        {
            // Shut down the background thread.
            backgroundThreadExit.Set();
            // Join waits for the draw loop to finish its current frame so the main thread regains
            // sole use of the device.
            backgroundThread.Join();
            // The loading time would otherwise appear as one huge elapsed step in the next game
            // update.
            GameApp.Instance.ResetElapsedTime();
        }

        GameTime GetGameTime(ref long lastTime)
        {
            long now = Stopwatch.GetTimestamp();
            long deltaCounter = now - lastTime;
            lastTime = now;
            // Converts Stopwatch counts to TimeSpan ticks. TotalGameTime is start plus only the
            // last delta, not the running sum.
            TimeSpan Elapsed = TimeSpan.FromTicks(deltaCounter * TimeSpan.TicksPerSecond / Stopwatch.Frequency);
            return new GameTime(startTime.TotalGameTime + Elapsed, Elapsed);
        }

        //The background thread repeatedly draws the screen until ExitThread is called.
        //Each time it draws, it uses the GraphicsDevice from the main thread, the Draw method
        //of this class, and a GameTime based on the elapsed time of the background thread.
        void BackgroundWorkerThread()
        {
            long lastTime = Stopwatch.GetTimestamp();

            // Redraws about every 16 ms until the exit event is set.
            while (!backgroundThreadExit.WaitOne(16))
            {
                GameTime gameTime = GetGameTime(ref lastTime);

                GraphicsDevice device = GameApp.Instance.GraphicsDevice;
                if (device == null || device.IsDisposed)
                    return;

                try
                {
                    Draw(gameTime);
                    // Present is called from this thread while the main thread is blocked in
                    // LoadData.
                    device.Present();// Like a Flush In C++
                }
                catch
                {
                    // A failed frame is dropped and the loop keeps going, so a draw error does not
                    // end the animation.
                    device = null;
                }
            }
        }
    }

    //The loading screen coordinates transitions between the menu system and the
    //game proper. It also shows an optional "Loading..." message.
    abstract class LoadingScreen : ThreadScreen
    {
        protected bool loaded;

        Texture2D LoadingPicture;
        float Transition;
        int Angle;

        protected bool DarkBackground = true;
        protected int DrawAnimation = 2;
        /// <summary>
        /// Volatile because LoadData on the main thread writes it while the background thread reads
        /// it to draw.
        /// </summary>
        protected volatile int _percent = -1;//-1 dont show
        StringBuilder msg = new StringBuilder(16);

        /// <summary>
        /// Six points on a hexagon of radius about 64 around the screen centre, one per bullet
        /// position.
        /// </summary>
        int[,] DeltaPos = new int[6, 2]{{0,-64},{ 55,-32},{ 55, 32},
                                           {0, 64},{-55, 32},{-55,-32}};

        public LoadingScreen()
        {
            LoadingPicture = GameApp.Instance.Res.Bullet;
            Transition = 0f;
            Angle = 0;
        }

        Vector2 GetDeltaPosition(int angle)
        {
            return new Vector2(DeltaPos[angle, 0], DeltaPos[angle, 1]);
        }

        void UpdateLoadingAnimation(GameTime gameTime)
        {
            //interpolation animation
            Transition += (float)gameTime.ElapsedGameTime.TotalSeconds * 8;
            // At 8 per second one step takes about 0.125 s, so a full six-step turn takes about
            // 0.75 s.
            if (Transition > 1) { Transition = 0; Angle++; if (Angle > 5) Angle = 0; }
        }

        protected void DrawLoading(GameTime gameTime)
        {
            GraphicsDevice device = AppInstance.GraphicsDevice;
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            Vector2 ScreenCenter = new Vector2(device.Viewport.Width / 2, device.Viewport.Height / 2);

            Vector2 Origin = new Vector2(LoadingPicture.Width / 2, LoadingPicture.Height / 2);

            UpdateLoadingAnimation(gameTime);

            int firstangle = Angle;
            Color tintColor = Color.White * TransitionAlpha;
            spriteBatch.Begin();
            //draw bullets
            float transparent = Transition;
            // The bullet at the current angle fades in with Transition; the five after it have
            // fixed alpha 0.2..1.0, each reduced by 0.2*Transition, giving a rotating trail.
            spriteBatch.Draw(LoadingPicture,
                             ScreenCenter + GetDeltaPosition(firstangle),
                             null,
                             tintColor * transparent,
                             0,
                             Origin,
                             1,
                             SpriteEffects.None, 0);

            float step = 0.2f;
            for (int i = 0; i < 5; i++)
            {
                firstangle++;
                if (firstangle > 5) firstangle = 0;
                transparent = step - 0.2f * Transition;

                spriteBatch.Draw(LoadingPicture,
                             ScreenCenter + GetDeltaPosition(firstangle),
                             null,
                             tintColor * transparent,
                             0,
                             Origin,
                             1,
                             SpriteEffects.None, 0);
                step += 0.2f;
            }
            if (DrawAnimation == 2)
            {
                SpriteFont font = GameApp.Instance.Res.FontMenu;

                if (_percent >= 0) StringBuilderExtensions.Format(msg, "{0} %", _percent);
                else msg.Copy(Strings.LoadingText);

                Vector2 size = font.MeasureString(msg);
                Vector2 center = new Vector2((float)Math.Round(size.X / 2), (float)Math.Round(size.Y / 2));

                // Dark copy offset by one pixel as a shadow under the text.
                spriteBatch.DrawString(font, msg,
                                       ScreenCenter + new Vector2(1, 1),
                                       new Color(16, 16, 16, 192) * TransitionAlpha, 0, center, 1, SpriteEffects.None, 0);

                spriteBatch.DrawString(font,
                                            msg,
                                            ScreenCenter,
                                            Color.White * TransitionAlpha, 0, center, 1, SpriteEffects.None, 0);
            }
            spriteBatch.End();
        }

        //Updates the loading screen.
        public override void Update(GameTime gameTime, bool focused, bool coveredByOtherScreen)
        {
            // LoadData runs on the main thread and blocks it. Under OpenGL the background thread
            // cannot draw (the context belongs to the main thread), so loading waits until the
            // screen has been drawn faded in, and the spinner stays in view while it blocks.
            bool inView = State == ScreenState.Active;
            base.Update(gameTime, focused, coveredByOtherScreen);

            if (!loaded && inView)
            {
                StartThread();
                LoadData();
                ExitThread();
                loaded = true;
            }

            if (State == ScreenState.Active && loaded)
            {
                Close();
            }
        }


        //Draws the loading screen.
        public override void Draw(GameTime gameTime)
        {
            // If the load has already finished the screen will have transitioned
            // off and there is nothing more for us to draw. However if we are still
            // here, either the game is still loading or the transition has not finished,
            // so we should draw a loading message and/or animation.
            if (IsThreadAlive)
            {
                // While the thread draws, the main loop is blocked, so the screen and the
                // background are advanced here by hand to keep the transition moving.
                base.Update(gameTime, true, false);

                //Dim
                BackgroundScreen backgroundScreen = ScreenManager.GetScreen<BackgroundScreen>();
                if (backgroundScreen != null)
                {
                    backgroundScreen.Update(gameTime, false, true);
                    backgroundScreen.Draw(gameTime);
                }
            }

            if (DarkBackground)
            {
                ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 0.5f);
            }

            if (DrawAnimation > 0) DrawLoading(gameTime);
        }

        public virtual void LoadData() { }
    }
}
