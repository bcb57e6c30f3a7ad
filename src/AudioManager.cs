using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;

namespace XnaGame
{
    /// <summary>
    /// A basic system for loading and playing sound effects and music.
    /// Each sound is loaded once as a SoundEffect and played through
    /// SoundEffectInstances, optionally positioned in 3D.
    /// </summary>
    public class AudioManager : GameComponent
    {
        #region Fields
        
        AudioListener listener = new AudioListener();
        AudioEmitter emitter = new AudioEmitter();
        List<SoundEffect> soundEffects = new List<SoundEffect>();

        /// <summary>
        /// Pairs a playing instance with the emitter whose position it follows each frame; Emitter
        /// is null for non-positional sounds.
        /// </summary>
        class ActiveSound
        {
            public SoundEffectInstance Instance;
            public IAudioEmitter Emitter;
        }

        List<ActiveSound> activeSounds = new List<ActiveSound>();

        #endregion

        /// <summary>
        /// Public constructor. Does not load the sounds; that is done
        /// in Initialize().
        /// </summary>
        public AudioManager(Game game) : base(game)
        {
        }

        #region Properties

        /// <summary>
        /// Provide a AudioListener instance for 3D effects. Currently
        /// the values in the listener class are not updated automatically,
        /// you have to do so manually.
        /// </summary>
        public AudioListener Listener
        {
            get { return listener; }
        }
        #endregion

        public override void Initialize()
        {
            // global factors to control distance and speed at which sounds
            // will fall off and perceived changes in pitch due to relative
            // velocity.
            SoundEffect.DistanceScale = 2000.0f; // default = 1
            // Distances are scaled up so sounds fade over game-world units, and Doppler pitch
            // shift is kept small.
            SoundEffect.DopplerScale = 0.1f; // default = 1

            LoadSoundEffects(Game.Content, Const.soundENames);
            base.Initialize();
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    foreach (SoundEffect s in soundEffects)
                    {
                        s.Dispose();
                    }
                    soundEffects.Clear();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        public override void Update(GameTime gameTime)
        {
            // While the game window is inactive, finished sounds are not released and positions
            // are not refreshed.
            if (!Game.IsActive)
            {
                return;
            }

            int i = 0;

            // The index only advances when nothing was removed, so removing in place does not skip
            // the next entry.
            while (i < activeSounds.Count)
            {
                ActiveSound activeSound = activeSounds[i];

                if (activeSound.Instance.State == SoundState.Stopped)
                {
                    // Stopped instances are disposed and dropped here; this is the only place
                    // activeSounds shrinks, so looped sounds stay until stopped elsewhere.
                    activeSound.Instance.Dispose();
                    activeSounds.RemoveAt(i);
                }
                else
                {
                    // update positional audio information.
                    if (activeSound.Emitter != null)
                    {
                        Apply3D(activeSound);
                    }

                    i++;
                }
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// Updates a sounds' position in 3D space, relative to the AudioListener.
        /// </summary>
        void Apply3D(ActiveSound activeSound)
        {
            // One shared AudioEmitter is filled from the game object each call, so no emitter is
            // allocated per sound.
            emitter.Position = activeSound.Emitter.Position;
            emitter.Forward = activeSound.Emitter.Forward;
            emitter.Up = activeSound.Emitter.Up;
            emitter.Velocity = activeSound.Emitter.Velocity;

            activeSound.Instance.Apply3D(listener, emitter);
        }


        /// <summary>
        /// Loads all sound effects for the entire game. The AudioManager handles
        /// the loading and playing of individual 'sounds', and the actual effect
        /// data is stored in SoundEffect instances.
        /// </summary>
        public void LoadSoundEffects(ContentManager content, string[] soundNames)
        {
            string path;
            foreach (string s in soundNames)
            {
                path = "Sounds/" + s;
                // Sounds are stored in name order, so the Sound enum value is used directly as the
                // list index in Play3DSound.
                soundEffects.Add(content.Load<SoundEffect>(path));
            }
        }

        public void UpdateListener(Vector3 position, Vector3 forward, Vector3 up, Vector3 velocity)
        {
            listener.Position = position;
            listener.Forward = forward;
            listener.Up = up;
            listener.Velocity = velocity;
        }

        public void Pause()
        {
            for (int i = 0; i < activeSounds.Count; i++)
            {
                activeSounds[i].Instance.Pause();
            }
            MediaPlayer.Pause();
        }

        public void Resume()
        {
            for (int i = 0; i < activeSounds.Count; i++)
            {
                activeSounds[i].Instance.Resume();
            }

            MediaPlayer.Resume();
        }

        public void PlayMusic(Song song, bool isLooped)
        {
            MediaPlayer.Play(song);
            // Volume and repeat are set after Play, from the current options.
            MediaPlayer.Volume = GameApp.Instance.GData.Options.MusicVolume;
            MediaPlayer.IsRepeating = isLooped;
        }

        public void PlaySound(Sound sound)
        {
            Play3DSound(sound, false, null, 0, GameApp.Instance.GData.Options.SoundVolume);
        }

        /// <summary>
        /// Plays the specified sound effect, positioned by the emitter if one is given.
        /// </summary>
        public SoundEffectInstance Play3DSound(Sound sound, bool isLooped, IAudioEmitter emitter)
        {
            return Play3DSound(sound, isLooped, emitter, 0, GameApp.Instance.GData.Options.SoundVolume);
        }

        public SoundEffectInstance Play3DSound(Sound sound, bool isLooped, IAudioEmitter emitter, float pitch)
        {
            return Play3DSound(sound, isLooped, emitter, pitch, GameApp.Instance.GData.Options.SoundVolume);
        }

        public SoundEffectInstance Play3DSound(Sound sound, bool isLooped, IAudioEmitter emitter, float pitch, float volume)
        {
            // create an ActiveSound instance basd on the SoundEffect data
            ActiveSound activeSound = new ActiveSound();

            // The cast indexes soundEffects, so every Sound value must be below the number of
            // names loaded.
            activeSound.Instance = soundEffects[(int)sound].CreateInstance();
            activeSound.Instance.IsLooped = isLooped;
            activeSound.Emitter = emitter;

            if (emitter != null)
            {
                // Positioning is applied before Play so a 3D sound starts at its place rather than
                // jumping on the next Update.
                Apply3D(activeSound);
            }

            activeSound.Instance.Pitch = pitch;
            activeSound.Instance.Volume = volume;

            // play the sound!
            activeSound.Instance.Play();

            // The caller gets the instance to stop or change it, but the manager keeps ownership
            // and disposes it once stopped.
            activeSounds.Add(activeSound);

            return activeSound.Instance;
        }
    }
}
