/*
 * A character-customisation menu screen for one gamepad. Each menu entry cycles one trait of the
 * PlayerData slot for that pad (gender, head, body, hat or holster count). The shared GunmanModel
 * is then rebuilt so the 3D figure shows the change. Choosing a head also fills endurance, agility
 * and accuracy from constant tables, and Draw shows these as rows of stars. While Unique is set,
 * head choices skip head-and-gender pairs already used by other players, and leaving the screen
 * reassigns any player who still clashes. GameInProgress decides the follow-up when the screen
 * unloads.
 */
#region Using Statements

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

#endregion

namespace XnaGame
{
  /// <summary>
  /// Lets a player customize the look of the gunman and shows the resulting abilities.
  /// </summary>
  class ChooseGunman : GameMenuScreen
  {
    /// <summary>
    /// Holds 0 when opened from the new game menu, 1 for a new game and 2 for a multiplayer start;
    /// it selects which players count as rivals in NextUnique and what OnCancel and UnloadContent
    /// do on exit.
    /// </summary>
    private int GameInProgress;
    /// <summary>
    /// Nothing here sets this to false, so head choices always go through the uniqueness checks.
    /// </summary>
    private bool Unique = true;
    /// <summary>
    /// Stays false until the first Update in which the screen is active.
    /// </summary>
    private bool begin;
    private Texture2D starImage;
    private CameraBase camera;
    private GunmanModel player;
		private PlayerIndex gamePadIndex;

    /// <summary>
    /// The pad index both titles the screen and picks the PlayerData slot that every handler edits.
    /// </summary>
    public ChooseGunman(PlayerIndex playerIndex, GunmanModel player, int gameInProgress)
      : base(string.Format(Strings.PlayerIndex, playerIndex.ToString()))
    {
      Font = GameApp.Instance.Res.FontMenu;

      // Create our menu entries.
      AddMenuEntry(Strings.ChooseGunmanGender, MathHelper.ToRadians(-1.0f), GenderSelected);
      AddMenuEntry(Strings.ChooseGunmanHead, MathHelper.ToRadians(1.0f), HeadSelected);
      AddMenuEntry(Strings.ChooseGunmanBody, MathHelper.ToRadians(1.0f), BodySelected);
      AddMenuEntry(Strings.ChooseGunmanHat, MathHelper.ToRadians(1.0f), HatSelected);
      AddMenuEntry(Strings.ChooseGunmanGuns, MathHelper.ToRadians(1.0f), HolsterSelected);
      // This entry shares OnCancel with the back button, so both ways out run the same cleanup.
      AddMenuEntry(Strings.InfoContinue, MathHelper.ToRadians(-1.0f), OnCancel);

      AddMenuInfo(Strings.InfoContinue, MenuInfo.Cancel);
      AddMenuInfo(Strings.InfoSelect, MenuInfo.Ok);

      this.player = player;
      GameInProgress = gameInProgress;
      gamePadIndex = playerIndex;
    }

    public override void LoadContent()
    {
      starImage = AppInstance.Res.StarPic;
      float aspectRatio = ScreenManager.GraphicsDevice.Viewport.AspectRatio;

      // The camera and its target are both shifted 240 units along X from the gunman, so the view
      // looks straight ahead and the figure sits off-centre.
      float xZoom = player.Position.X + 240.0f;
      camera = new CameraBase(new Vector3(xZoom, 130.0f, 500.0f), new Vector3(xZoom, 0.0f, 0.0f), Vector3.Up,
        1.0f, 10000.0f, aspectRatio);

      // Reset to false in OnCancel.
      player.Move = true;
    }

    public override void UnloadContent()
    {
      camera = null;

      // A value of 0 needs no work here; in that case CheckUnique tells NewGame to refresh its
      // models instead.
      if (GameInProgress > 0)
      {
        GameHelper.ResetAlphaModels(1.0f);

        if (GameInProgress == 1) // New Game
        {
          GameHelper.MakePlayerPic(AppInstance.Res.Player);
        }

        if (GameInProgress == 2) // Multiplayer start
        {
          World world = ScreenManager.GetScreen<World>();
          if (world != null) world.CreatePlayer((int)ControllingPlayer.Value);
        }
      }
    }

    /// <summary>
    /// Runs when the screen is left. It finds another occupied slot with this player's head and
    /// gender and gives it a free head from GetHeadUnique. It then recomputes that player's stats
    /// the same way HeadSelected does, including the 10-point accuracy loss for three holsters.
    /// </summary>
    private void CheckUnique()
    {
      int index = (int)gamePadIndex;

      int head = AppInstance.GData.Player[index].Head;
      int gender = AppInstance.GData.Player[index].Gender;

      for (int i = 0; i < 4; i++)
      {
        PlayerData data = AppInstance.GData.Player[i];
        if (data != null)
        {
          if (i != index)
          {
            if (data.Head == head && data.Gender == gender)
            {
              data.Head = AppInstance.GData.GetHeadUnique(data.Gender);
              data.SetConstitution(Const.PlayerConstitution[data.Head, 0], Const.PlayerConstitution[data.Head, 1], Const.PlayerConstitution[data.Head, 2]);
              data.SetAbilities(Const.PlayerAbilities[data.Head, 0], Const.PlayerAbilities[data.Head, 1], Const.PlayerAbilities[data.Head, 2]);
              if (data.Holsters == 3)
                data.Accuracy -= 10.0f;

              if (GameInProgress == 0) // when it comes from the new game menu
              {
                NewGame newGame = ScreenManager.GetScreen<NewGame>();
                if (newGame != null) newGame.UpdateModel(i);
              }

              // Only the first clashing player is changed.
              break;
            }
          }
        }
      }
    }

		/// <summary>
		/// Stops the gunman facing at yaw 180 and idling before the base handler runs. For
		/// GameInProgress above 0, it also closes the screen directly beneath this one.
		/// </summary>
		protected override void OnCancel(PlayerIndex playerIndex)
		{
      if (Unique) CheckUnique();

      player.SetPositionYaw(player.Position, 180.0f);
      player.Move = false; // Stop movement!

      // Back to idle
      player.AnimationManager.Stop();

			base.OnCancel(playerIndex);

      if (GameInProgress > 0)
      {
        Screen screen = ScreenManager.GetScreen(ScreenManager.GetScreenIndex(this) - 1);
        if (screen != null) screen.Close();
      }
		}

    /// <summary>
    /// Ignores input unless this screen's pad is the controlling player.
    /// </summary>
    public override void HandleInput(GameTime gameTime, InputManager input)
    {
      // Wait until the player controlling selects the character.
			if (gamePadIndex != ControllingPlayer)
				return;

      base.HandleInput(gameTime, input);
    }

    /// <summary>
    /// Advances the head, wrapping 3 to 0, until no rival has the same head and gender. Each pass
    /// scans the four slots starting from StartPlayer and wrapping. Null slots are skipped but
    /// still advance the index. With GameInProgress 0, only active players count, and the scan ends
    /// at this player's own slot. For example, with StartPlayer 1 and this pad 3, slots 1 and 2 are
    /// checked.
    /// </summary>
    private void NextUnique()
    {
      PlayerData data = AppInstance.GData.Player[(int)gamePadIndex];

      bool unique;

      do
      {
        // Re-read on every try, so each pass scans from the start player again.
        int index = (int)AppInstance.StartPlayer.Value;

        data.Head++;

        // Is valid Head
        if (data.Head >= 4) data.Head = 0;

        // Check if another player with this head + gender exists
        unique = true;

        for (int i = 0; i < 4; i++)
        {
          if (AppInstance.GData.Player[index] != null)
          {
            if (index != (int)gamePadIndex)
            {
              if ((GameInProgress > 0) || (GameInProgress == 0 && AppInstance.GData.IsPlayerActive(index)))
              {
                int head = AppInstance.GData.Player[index].Head;
                int gender = AppInstance.GData.Player[index].Gender;

                if (data.Head == head && data.Gender == gender)
                {
                  unique = false;
                  break;
                }
              }
            }
            else if (GameInProgress == 0 && index == (int)gamePadIndex) break;
          }

          index++;
          if (index > 3) index = 0;
        }
      }
      while (!unique);
    }

    /// <summary>
    /// Toggles gender between 0 and 1 and swaps the model and its animations. If the new pair
    /// clashes, it calls HeadSelected, which moves to a free head and rebuilds the model.
    /// </summary>
    private void GenderSelected(object sender, PlayerIndexEventArgs e)
    {
      PlayerData data = AppInstance.GData.Player[(int)gamePadIndex];

      // Get the next gender
      data.Gender++;
      if (data.Gender > 1) data.Gender = 0;

      player.SetModelGender(GameApp.Instance.Res.PlayerModels[data.Gender], GameApp.Instance.Res.GenderAnimationData[data.Gender]);

      // Check until one gender is free
      if (Unique && !AppInstance.GData.IsPlayerUnique((int)gamePadIndex))
        HeadSelected(null, null); // Call method to set the next head
    }

    /// <summary>
    /// The head row in PlayerConstitution and PlayerAbilities sets all stats. After the model is
    /// reinitialised, the bones are rescaled from the Height and Bulk held in the data.
    /// </summary>
    private void HeadSelected(object sender, PlayerIndexEventArgs e)
    {
      PlayerData data = AppInstance.GData.Player[(int)gamePadIndex];

      if (Unique)
        NextUnique();
      else
      {
        // Increment the head (four different heads)
        data.Head++;
        if (data.Head >= 4) data.Head = 0;
      }

      // Ensure a fix constitution
      data.SetConstitution(Const.PlayerConstitution[data.Head, 0], Const.PlayerConstitution[data.Head, 1], Const.PlayerConstitution[data.Head, 2]);
      data.SetAbilities(Const.PlayerAbilities[data.Head, 0], Const.PlayerAbilities[data.Head, 1], Const.PlayerAbilities[data.Head, 2]);
      if (data.Holsters == 3)
        data.Accuracy -= 10.0f;

      player.Initialize(data, GameApp.Instance.Res.Guns, GameApp.Instance.Res.Hats);
      player.CreateBonesScale(data.Height, data.Bulk);
    }

    private void BodySelected(object sender, PlayerIndexEventArgs e)
    {
      PlayerData data = AppInstance.GData.Player[(int)gamePadIndex];

      // Increment the body (four different bodies...)
      data.Body++;
      if (data.Body >= 4) data.Body = 0;

      player.Initialize(data, GameApp.Instance.Res.Guns, GameApp.Instance.Res.Hats);
    }

    private void HatSelected(object sender, PlayerIndexEventArgs e)
    {
      PlayerData data = AppInstance.GData.Player[(int)gamePadIndex];

      // Increment the hat
      data.Hat++;
      if (data.Hat >= Const.HatsCount) data.Hat = 0;

      player.Initialize(data, GameApp.Instance.Res.Guns, GameApp.Instance.Res.Hats);
    }

    private void HolsterSelected(object sender, PlayerIndexEventArgs e)
    {
      PlayerData data = AppInstance.GData.Player[(int)gamePadIndex];

      // Change from two to one to three guns
      data.Holsters++;
      // Cycles 1 → 2 → 3 → 1.
      if (data.Holsters > 3) data.Holsters = 1;

      // Refresh the valid value
      data.Accuracy = Const.PlayerAbilities[data.Head, 2];
      // Accuracy is first reset to the head's base value, so the penalty for three holsters never
      // stacks when the count is cycled again.
      if (data.Holsters == 3)
        data.Accuracy -= 10.0f;        

      player.Initialize(data, GameApp.Instance.Res.Guns, GameApp.Instance.Res.Hats);
    }

    public override void Update(GameTime gameTime, bool focused, bool coveredByOtherScreen)
    {
			base.Update(gameTime, focused, coveredByOtherScreen);

      if (!IsActive) return;

      // The model is built from the pad's data on the first active frame, not in LoadContent.
      if (!begin)
      {
        begin = true;

        if (Unique)
        {
          PlayerData data = AppInstance.GData.Player[(int)gamePadIndex];
          player.Initialize(data, GameApp.Instance.Res.Guns, GameApp.Instance.Res.Hats);
          player.CreateBonesScale(data.Height, data.Bulk);
        }
      }

      player.Update(gameTime, ScreenManager.InputManager);
    }

    /// <summary>
    /// Draws a label with a 2-pixel shadow and a row of stars below it. Each 10 points fills one
    /// star, drawn at half scale with a 32-pixel step. The leftover is a dim star partly covered by
    /// a bright one cropped to remainder/10 of its width. For example, 37 gives three stars plus a
    /// crop 44 pixels wide (64 × 7 / 10 = 44.8, truncated). Any fraction of count is dropped.
    /// </summary>
    private void DrawAbility(SpriteBatch spriteBatch, string text, float count, Vector2 position)
    {
      Color shadowColor = new Color(16, 16, 16, 192) * TransitionAlpha;

      spriteBatch.DrawString(Font, text, position + new Vector2(2.0f, 2.0f), shadowColor);
      spriteBatch.DrawString(Font, text, position, Color.Yellow * TransitionAlpha);

      position += new Vector2(16.0f, Font.LineSpacing + 16.0f);

      Vector2 origin = new Vector2(starImage.Width / 2, starImage.Height / 2);
        
      int wholeStars = (int)(count / 10.0f);
      int remainder = (int)count - (wholeStars * 10);

      for (int i = 0; i < wholeStars; i++)
      {
        spriteBatch.Draw(starImage, position + new Vector2(2.0f, 2.0f), null, shadowColor, 0,
          origin, 0.5f, SpriteEffects.None, 0f); // shadow

        spriteBatch.Draw(starImage, position, null, Color.White * TransitionAlpha, 0,
          origin, 0.5f, SpriteEffects.None, 0f);

        position += new Vector2(32.0f, 0.0f);
      }

      if (remainder > 0)
      {
        // The origin is still the centre of the full texture, so the cropped part lines up with
        // the left edge of the dim star beneath it.
        Rectangle rect = new Rectangle(0, 0, (int)(64.0f * remainder / 10.0f), 64);

        spriteBatch.Draw(starImage, position + new Vector2(2.0f, 2.0f), null, shadowColor, 0,
          origin, 0.5f, SpriteEffects.None, 0f); // shadow

        spriteBatch.Draw(starImage, position, null, new Color(64, 64, 64, 192) * TransitionAlpha, 0,
          origin, 0.5f, SpriteEffects.None, 0f);

        spriteBatch.Draw(starImage, position, rect, Color.White * TransitionAlpha, 0,
          origin, 0.5f, SpriteEffects.None, 0f);
      }
    }

    public override void Draw(GameTime gameTime)
    {
      base.Draw(gameTime);

      GraphicsDevice device = AppInstance.GraphicsDevice;

      // Alpha blending with depth testing lets the gunman fade with TransitionAlpha while still
      // drawing correctly in 3D.
      device.BlendState = BlendState.AlphaBlend;
      device.DepthStencilState = DepthStencilState.Default;

      // Draw alpha gunman
      player.Draw(ref camera.FrustumMatrix, 2, TransitionAlpha);

			SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

      spriteBatch.Begin();

      PlayerData data = AppInstance.GData.Player[(int)gamePadIndex];
      // The three ability rows are 100 pixels apart and are skipped when this pad has no data.
      if (data != null)
      {
        DrawAbility(spriteBatch, Strings.AbilityEndurance, data.Endurance, new Vector2(350.0f, 210.0f));
        DrawAbility(spriteBatch, Strings.AbilityAgility, data.Agility, new Vector2(350.0f, 310.0f));
        DrawAbility(spriteBatch, Strings.AbilityAccuracy, data.Accuracy, new Vector2(350.0f, 410.0f));
      }

			spriteBatch.End();
    }
  }
}
