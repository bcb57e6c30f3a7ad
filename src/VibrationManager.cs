/*
 * Keeps a rumble timer for each of the four pads. Shoot starts a motor burst sized by range,
 * Update adds elapsed time every frame and turns the motors off once a burst outlasts its
 * duration, and Stop silences all pads at once. VibrationState records whether a pad is rumbling
 * and for how long.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;


namespace XnaGame
{
    struct VibrationState
    {
        public bool vibrate;
        public TimeSpan time;
        public TimeSpan maxTime;

        /// <summary>
        /// Leaves maxTime as it was; it is only read while vibrate is set.
        /// </summary>
        public void Initialize()
        {
            vibrate = false;
            time = TimeSpan.Zero;
        }
    }

    public class VibrationManager
    {
        void StopVibration(int index)
        {
            // State is cleared only when the pad accepts the request; otherwise vibrate stays set
            // and Update tries again on the next frame.
            if (GamePad.SetVibration((PlayerIndex)index, 0 , 0))
            {
                vibrationState[index].Initialize();
            }
        }

        void StartVibration(int index, float large, float small, TimeSpan duration)
        {
            GamePad.SetVibration((PlayerIndex)index, large, small);
            // Starting resets the timer, so a new shot replaces a running burst rather than adding
            // to it.
            vibrationState[index].vibrate = true;
            vibrationState[index].time = TimeSpan.Zero;
            vibrationState[index].maxTime = duration;
        }


        VibrationState[] vibrationState = new VibrationState[4];

        public void Initialize()
        {
            for (int i = 0; i < 4; i++)
            {
                vibrationState[i].Initialize(); 
            }
        }

        public void Shoot(int index, float range)
        {
            // Range is clamped to 10..100. Strength is range / 100 but at least 0.5, and duration
            // is range * 10 ms: range 30 gives 0.5 for 300 ms, range 80 gives 0.8 for 800 ms.
            range = MathHelper.Clamp(range, 10, 100);
            float vibration = MathHelper.Max(0.5f, range / 100f);
            TimeSpan time = TimeSpan.FromMilliseconds(range * 10);
            StartVibration(index, vibration, vibration, time);
        }

        public void Stop()
        {
            for (int i = 0; i < 4; i++)
            {
                StopVibration(i);
            }
        }

        public void Update(GameTime gameTime)
        {
            for (int i = 0; i < 4; i++)
            {
                if (vibrationState[i].vibrate)
                {
                    vibrationState[i].time += gameTime.ElapsedGameTime;

                    if (vibrationState[i].time > vibrationState[i].maxTime)
                    {
                        StopVibration(i);
                    }
                }
            }
        }
    }
}
