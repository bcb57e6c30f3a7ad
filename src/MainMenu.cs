#region Using Statements

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

#endregion

namespace XnaGame
{
  /// <summary>
  /// The main menu screen is the first thing displayed when the game starts up.
  /// </summary>
  class MainMenu : GameMenuScreen
  {
    private bool exit;
    private bool loadGame;

		public bool flagUpdateMenuEntries;

    public MainMenu()
      : base(Strings.MainMenuTitle)
    {
      Font = GameApp.Instance.Res.FontMenu;

			UpdateMenuEntries();

      AddMenuInfo(Strings.MainMenuExit, 1);
      AddMenuInfo(Strings.InfoSelect, 0);

      // Trial mode adds a purchase hint and, when Continue exists, starts the cursor on New Game.
      if (Guide.IsTrialMode)
      {
        AddMenuInfo(Strings.InfoPurchase, 2);

        // Case of exist saved data (continue + load + new + help + scores + exit)
				if (menuEntries.Count == 6)
          SelectedEntry = 2;
      }
    }

		/// <summary>
		/// Updates the menu entry list.
		/// </summary>
		public void UpdateMenuEntries()
		{
			menuEntries.Clear();

			// Case of exist saved data
			if (GameApp.Instance.GData.SaveSlotExists(0))
				AddMenuEntry(Strings.MainMenuContinue, MathHelper.ToRadians(-1.0f), ContinueGameSelected);
				
			AddMenuEntry(Strings.MainMenuLoadGame, MathHelper.ToRadians(1.5f), LoadGameSelected);
			AddMenuEntry(Strings.MainMenuNewGame, MathHelper.ToRadians(-1.0f), NewGameSelected);
      AddMenuEntry(Strings.MainMenuHelpOptions, MathHelper.ToRadians(1.5f), HelpOptionsSelected);
			AddMenuEntry(Strings.MainMenuScores, MathHelper.ToRadians(-0.8f), ScoresSelected);
			AddMenuEntry(Strings.MainMenuExit, MathHelper.ToRadians(1.0f), OnCancel);
		}

    public override void UnloadContent()
    {
      if (exit)
      {
        AppInstance.Exit();
      }

      if (loadGame)
        ScreenManager.AddScreen(new LoadGame(1), ControllingPlayer);
    }

    public override void HandleInput(GameTime gameTime, InputManager input)
    {
      // If trial mode is active, call the marketplace if X is pressed
      PlayerIndex playerIndex;
      // X opens the marketplace only in trial mode; if that fails, a LIVE warning is shown to a
      // player who is not signed in.
      if (input.IsButtonPressed(Buttons.X, ControllingPlayer, out playerIndex) && Guide.IsTrialMode)
      {
				try
				{
					Guide.ShowMarketplace(playerIndex);
				}
				catch
				{
					if (!Helper.IsSignedInToLive(playerIndex))
						MessageBox.Ok(playerIndex, Strings.WarningLIVE1, Strings.WarningLIVE2, Strings.WarningLIVE3);
				}
        return;
      }

      // Remove purchase game info
      if (!Guide.IsTrialMode && menuInfo.Count > 2)
        menuInfo.RemoveAt(2);

      for (int i = 0; i < 4; i++)
      {
        if (input.IsButtonPressed(i, Buttons.B))
        {
          // B lets an active non-starting player leave after confirming; the starting player
          // cannot be dropped this way.
          if (AppInstance.GData.IsPlayerActive(i) && i != (int)AppInstance.StartPlayer.Value)
          {
            playerIndex = (PlayerIndex)i;

            MessageBox.YesNo(playerIndex, ConfirmAbandonAccepted, string.Format(Strings.PlayerIndex, playerIndex.ToString()),
              Strings.ConfirmAbandonLine1);
            break;
          }
        }
      }

      base.HandleInput(gameTime, input);
    }

    private void ConfirmAbandonAccepted(object sender, PlayerIndexEventArgs e)
    {
      AppInstance.GData.Player[(int)e.PlayerIndex].Active = false;
    }

		public override void Update(GameTime gameTime, bool focused, bool coveredByOtherScreen)
		{
			base.Update(gameTime, focused, coveredByOtherScreen);

			// Case of load game to refresh the entries (Continue)
			if (flagUpdateMenuEntries)
			{
				flagUpdateMenuEntries = false;
				UpdateMenuEntries();
				UpdateMenuLocations();
			}

			// Avoid updating the component when exiting the scene. This would cause it to reappear,
			// giving the feeling to be sticky when coming back.
			if (!IsExiting)
			{
				// Removed device?
				if (AppInstance.StorageManager.IsDeviceRemoved)
					AppInstance.StorageManager.WarningDeviceRemoved();

				// Disconnected joystick?
				AppInstance.ShowGamePadDisconnected();
			}
		}

    public void LoadGame()
    {
      loadGame = true;
      Close();
    }

    private void ContinueGameSelected(object sender, PlayerIndexEventArgs e)
    {
      // Trial mode can't load game
      if (Guide.IsTrialMode)
			{
        MessageBox.Ok(e.PlayerIndex, Strings.WarningTrial);
				return;
			}
      
			// Is the game data correct?
			if (AppInstance.GData.LoadGame(0))
      {
        // Load the game asynchronously
        loadGame = true;
        Close();
      }
			else
			{
        // Remove the "Continue" menu entry. The player should select load or new game now...
				menuEntries.RemoveAt(0);
			}
    }

    private void LoadGameSelected(object sender, PlayerIndexEventArgs e)
    {
			// Trial mode can't load game
      if (Guide.IsTrialMode)
			{
        MessageBox.Ok(e.PlayerIndex, Strings.WarningTrial);
				return;
			}

      ScreenManager.AddScreen(new LoadSaveDlg(true), e.PlayerIndex);
    }

    private void NewGameSelected(object sender, PlayerIndexEventArgs e)
    {
      // Change the background image for better aspect
      ScreenManager.ChangeBackground(AppInstance.Res.BkNewGame);

      // Add the New Game screen
      ScreenManager.AddScreen(new NewGame(), e.PlayerIndex);
    }

    private void HelpOptionsSelected(object sender, PlayerIndexEventArgs e)
    {
      ScreenManager.AddScreen(new HelpOptionsMenu(), e.PlayerIndex);
    }

    private void ScoresSelected(object sender, PlayerIndexEventArgs e)
    {
      ScreenManager.AddScreen(new Scores(), e.PlayerIndex);
    }

    protected override void OnCancel(PlayerIndex playerIndex)
    {
      MessageBox.YesNo(playerIndex, ConfirmExitAccepted, Strings.ConfirmExit);
    }

    private void ConfirmExitAccepted(object sender, PlayerIndexEventArgs e)
    {
      Close();
      // The actual exit happens in UnloadContent once the screen has finished closing.
      exit = true;
    }
  }
}
