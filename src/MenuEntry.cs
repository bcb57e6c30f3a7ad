#region Using Statements

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

#endregion

namespace XnaGame
{
	#region EventArgs Classes

	public class PlayerIndexEventArgs : EventArgs
	{
		PlayerIndex playerIndex;

		public PlayerIndex PlayerIndex
		{
			get { return playerIndex; }
		}


		public PlayerIndexEventArgs(PlayerIndex playerIndex)
		{
			this.playerIndex = playerIndex;
		}
	}
	#endregion

  #region MenuEntry
  /// <summary>
  /// Helper class represents a single entry in a MenuScreen. By default this
  /// just draws the entry text string, but it can be customized to display menu
  /// entries in different ways. This also provides an event that will be raised
  /// when the menu entry is selected.
  /// </summary>
  public class MenuEntry
  {
		Texture2D background;
    int numSprite;

    /// <summary>
    /// Gets or sets the text of this menu entry.
    /// </summary>
    public string Text
    {
      get { return text; }
      set { text = value; }
    }

    /// <summary>
    /// Tracks a fading selection effect on the entry.
    /// </summary>
    /// <remarks>
    /// The entries transition out of the selection effect when they are deselected.
    /// </remarks>
    float selectionFade;

    // Entry state
    string text;
    float rotation;
    float pulsate;
    Vector2 position;

    /// <summary>
    /// Gets or sets the position at which to draw this menu entry.
    /// </summary>
    public Vector2 Position
    {
      get { return position; }
      set { position = value; }
    }

    /// <summary>
    /// Event raised when the menu entry is selected.
    /// </summary>
    public event EventHandler<PlayerIndexEventArgs> Selected;

    /// <summary>
    /// Method for raising the Selected event.
    /// </summary>
    protected internal virtual void OnSelectEntry(PlayerIndex playerIndex)
    {
      if (Selected != null) Selected(this, new PlayerIndexEventArgs(playerIndex));
    }

    /// <summary>
    /// Constructs a new menu entry with the specified text.
    /// </summary>
    public MenuEntry(string text)
    {
      this.text = text;
    }

    public MenuEntry(string text, Texture2D background, int numSprite, float rotation)
    {
      this.text = text;
		  this.background = background;
      this.numSprite = numSprite;

      this.rotation = rotation;
    }

    /// <summary>
    /// Updates the menu entry.
    /// </summary>
    public virtual void Update(bool isSelected, GameTime gameTime)
    {
      float time = (float)gameTime.ElapsedGameTime.TotalSeconds * 4.0F;
  
      // When the menu selection changes, entries gradually fade between
      // their selected and deselected appearance, rather than instantly
      // popping to the new state.
      if (isSelected)
        selectionFade = Math.Min(selectionFade + time, 1);
      else
        selectionFade = Math.Max(selectionFade - time, 0);

      double totalTime = gameTime.TotalGameTime.TotalSeconds;
      // Sine shifted by 1 keeps the pulse between 0 and 2.
      pulsate = (float)Math.Sin(totalTime * 8) + 1;
    }

    /// <summary>
    /// Draws the menu entry. This can be overridden to customize the appearance.
    /// </summary>
    public virtual void Draw(MenuScreen screen, bool isSelected, GameTime gameTime)
    {
      // Draw the selected entry in yellow, otherwise in a faded brown.
      Color color = isSelected ? Color.Yellow : new Color(134, 83, 25, 64);
      Color colorBackground = Color.White * screen.TransitionAlpha;

      // Pulsate the size of the selected menu entry.
      float scale = 0.95f + pulsate * 0.05f * selectionFade;

      color *= screen.TransitionAlpha;
      Color shadowColor = new Color(32, 16, 16, 232) * screen.TransitionAlpha;

      ScreenManager screenManager = screen.ScreenManager;
			SpriteBatch spriteBatch = screenManager.SpriteBatch;
			SpriteFont font = screen.Font;

      if (background != null)
      {
        int width = 512;
        int height = 72;

        // Backgrounds are stacked 512x72 sprites, and numSprite picks the row.
        Rectangle rect = new Rectangle(0, height * numSprite, width, height);

        Vector2 originBackground = new Vector2(width / 2, height / 2);
        float backgroundWidth = font.MeasureString(text).X + 160.0f;

        // The background is stretched to the text width plus padding, never narrower than 300
        // pixels.
        if (backgroundWidth < 300.0f)
          backgroundWidth = 300.0f;

        Vector2 scaleBackground = new Vector2(backgroundWidth / background.Width, scale * 0.95f);
        scaleBackground.X += pulsate * 0.05f * selectionFade;

        spriteBatch.Draw(background, position, rect, colorBackground, rotation,
          originBackground, scaleBackground, SpriteEffects.None, 0.0f);
      }

      Vector2 originText = new Vector2(font.MeasureString(text).X / 2.0f, font.LineSpacing / 2);

      // Draw text, centered on the middle of each line.
			spriteBatch.DrawString(font, text, position + new Vector2(-1.0f, -1.0f), shadowColor, rotation,
        originText, scale, SpriteEffects.None, 0.0f);

			spriteBatch.DrawString(font, text, position, color, rotation,
        originText, scale, SpriteEffects.None, 0.0f);
    }
  }
  #endregion // MenuEntry
}
