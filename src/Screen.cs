/*
 * Base class for screens owned by a ScreenManager. Each screen tracks a transition position from 1
 * (fully off) to 0 (fully on). Update moves that position using the on or off duration, depending
 * on whether the screen is exiting, covered by another screen or uncovered, and sets State to
 * match. TransitionAlpha is derived from the position, and subclasses use it to fade their
 * drawing. Close starts a timed exit, while Exit removes the screen at once; both hand removal to
 * the manager by raising its ScreensToRemove flag. Initialize must run before Update, Close or
 * Exit, because they use ScreenManager.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XnaGame
{
  public abstract class Screen
  {
    public GameApp AppInstance
    {
      get;
      protected set;
    }
    public ScreenManager ScreenManager
    {
      get;
      internal set;
    }
    public PlayerIndex? ControllingPlayer
    {
      get;
      protected set;
    }
    public ScreenState State
    {
      get;
      protected set;
    }
    public String Name
    {
      get { return name; }
    }
    public bool IsBackground
    {
      get { return isBackground; }
      protected set { isBackground = value; }
    }
    public bool IsPopup
    {
      get { return isPopup; }
      protected set { isPopup = value; }
    }
    public TimeSpan TransitionOnTime
    {
      get { return transitionOnTime; }
      protected set { transitionOnTime = value; }
    }
    public TimeSpan TransitionOffTime
    {
      get { return transitionOffTime; }
      protected set { transitionOffTime = value; }
    }
    public float TransitionPosition
    {
      get { return transitionPosition; }
      protected set { transitionPosition = value; }
    }
    public float TransitionAlpha
    {
      // Position 1 gives alpha 0, so a screen that has not yet transitioned on draws invisibly.
      get { return 1f - transitionPosition; }
    }
    public bool IsActive
    {
      get
      {
        // An active screen needs focus and a fade-in that is under way or finished; a screen
        // fading out never counts.
        return hasFocus && (State == ScreenState.TransitionOn || State == ScreenState.Active);
      }
    }
    public bool IsExiting
    {
      get { return isExiting; }
    }

    TimeSpan transitionOnTime = TimeSpan.FromMilliseconds(400.0);
    TimeSpan transitionOffTime = TimeSpan.FromMilliseconds(400.0);
    /// <summary>
    /// Starts fully off, so the first Updates fade the screen in unless Activate is called.
    /// </summary>
    float transitionPosition = 1f;

    private bool isExiting = false;
    private bool hasFocus = false;
    public String name = null;
    private bool isBackground = false;
    private bool isPopup = false;   // je to popup screen (nemeni se v nem GameScreen)

    public Screen()
    {
      AppInstance = GameApp.Instance;
    }

    /// <summary>
    /// Moves transitionPosition by elapsed/duration per call in the given direction (+1 toward off,
    /// -1 toward on), returning false and clamping to 0..1 once the end is reached. Example: a 16.7
    /// ms frame with a 200 ms duration steps 0.083, so about 12 calls are needed. A zero duration
    /// finishes in one call.
    /// </summary>
    bool UpdateTransition(GameTime gameTime, TimeSpan time, int direction)
    {
      float transitionDelta;
      if (time == TimeSpan.Zero)
      {
        transitionDelta = 1f;
      }
      else
      {
        transitionDelta = (float)(gameTime.ElapsedGameTime.TotalMilliseconds / time.TotalMilliseconds);
      }
      transitionPosition += transitionDelta * direction;
      if ((direction < 0 && transitionPosition <= 0f) || (direction > 0 && transitionPosition >= 1f))
      {
        transitionPosition = MathHelper.Clamp(transitionPosition, 0f, 1f);
        return false;
      }
      return true;
    }
    public void Initialize(ScreenManager screenManager, PlayerIndex? controllingPlayer)
    {
      ScreenManager = screenManager;
      ControllingPlayer = controllingPlayer;
      isExiting = false;

      // name stays null unless tracing is on.
      if (screenManager.traceEnabled)
      {
        name = GetType().Name;
      }
    }
    public void Unload()
    {
      UnloadContent();
    }
    public virtual void Update(GameTime gameTime, bool focused, bool coveredByOtherScreen)
    {
      hasFocus = focused;
      if (isExiting)
      {
        State = ScreenState.TransitionOff;
        // Once fully off, the screen flags the manager for removal and skips the rest of the state
        // handling.
        if (!UpdateTransition(gameTime, TransitionOffTime, 1))
        {
          ScreenManager.ScreensToRemove = true;
          State = ScreenState.Off;
          return;
        }
      }
      else if (coveredByOtherScreen && !isBackground)
      {
        // Covered screens that are not background screens fade out and end Hidden, not Off, and
        // are not flagged for removal; the last branch fades them back in once uncovered.
        if (State != ScreenState.Hidden)
        {
          if (!UpdateTransition(gameTime, TransitionOffTime, 1))
          {
            State = ScreenState.Hidden;
          }
          else
          {
            State = ScreenState.TransitionOff;
          }
        }
      }
      else
      {
        // Skipped when already Active, so the position is not touched in the steady state.
        if (State != ScreenState.Active)
        {
          if (!UpdateTransition(gameTime, TransitionOnTime, -1))
          {
            State = ScreenState.Active;
          }
          else
          {
            State = ScreenState.TransitionOn;
          }
        }
      }
    }
    public void SetFocus(bool focused)
    {
      hasFocus = focused;
    }
    public void Activate()
    {
      // Snaps to fully visible with no fade.
      transitionPosition = 0f;
      State = ScreenState.Active;
    }
    public void Close()
    {
      // With zero off time there is nothing to animate, so the screen is removed as Exit does;
      // otherwise Update runs the fade and removes it at the end.
      if (TransitionOffTime == TimeSpan.Zero)
      {
        ScreenManager.ScreensToRemove = true;
        State = ScreenState.Off;
      }
      else
      {
        isExiting = true;
        State = ScreenState.TransitionOff;
      }
    }
    public void Exit()
    {
      // Removes the screen at once, whatever TransitionOffTime is; isExiting keeps later Updates
      // on the exit path.
      ScreenManager.ScreensToRemove = true;
      State = ScreenState.Off;
      isExiting = true;
    }

    public void PlaySound(Sound sound)
    {
      // Only these three sounds are forwarded; any other value plays nothing.
      switch (sound)
      {
        case Sound.Select:
          AppInstance.AudioManager.PlaySound(Sound.Select);
          break;
        case Sound.Cancel:
          AppInstance.AudioManager.PlaySound(Sound.Cancel);
          break;
        case Sound.MenuUpDown:
          AppInstance.AudioManager.PlaySound(Sound.MenuUpDown);
          break;
      }
    }
    public virtual void LoadContent() { }
    public virtual void UnloadContent() { }
    public virtual void HandleInput(GameTime gameTime, InputManager input) { }
    public virtual void Draw(GameTime gameTime) { }
  }
}
