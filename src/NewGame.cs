/*
 * Sets up a new game before play starts. The menu cycles through three tours and three
 * difficulties, and each connected gamepad gets a player slot shown as a 3D gunman model. Each
 * frame, Update polls the pads to add or drop models, fades the highlight on the selected tour,
 * and refreshes the footer when the storage device changes. Start or Back writes the choices and
 * player looks to the options and saves them. Start also begins the game, closes the main menu and
 * this screen, and sets a flag so UnloadContent pushes LoadGame(0) once this screen goes away.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace XnaGame
{
	class NewGame : GameMenuScreen
	{
		// TEXTURES
		Texture2D tour;

		// Options
		int tourSelected;
		int difficultySelected;

		Vector2 tourPosition;
		/// <summary>
		/// Highlight level from 0 to 1 for each of the three tours. It rises at 4 per second only
		/// while the tour entry is focused and the tour is selected, and it scales the pulse in
		/// DrawTours.
		/// </summary>
		float[] selectionFade = new float[3];
		/// <summary>
		/// Set only by StartSelected. UnloadContent checks it so the loading screen is added after
		/// this screen has closed, not when Back is pressed.
		/// </summary>
		bool startNewGame;

		// 3D
		CameraBase camera;
		StringBuilder tourText = new StringBuilder(32);
		/// <summary>
		/// Ramps from 0 to 1 at 4 per second, so it is full after 0.25 s. It scales the pulse of
		/// the join button drawn over models.
		/// </summary>
		float startFade;

		// Conexiones
		bool[] gamePadConnected = new bool[4];
		/// <summary>
		/// Storage state seen at the last UpdateButtons call. Update compares it with the live
		/// value to know when the footer needs rebuilding.
		/// </summary>
		bool deviceSelected;

		// 3D
		GunmanModel[] modelPlayer = new GunmanModel[4];

		public NewGame()
			: base(Strings.MainMenuNewGame)
		{
			Font = GameApp.Instance.Res.FontMenu;

			GameOptions options = GameApp.Instance.GData.Options;
			
			// Create our menu entries.
			AddMenuEntry(Strings.NewGameChangeTour, MathHelper.ToRadians(-1),
										ChangeTourSelected);
			AddMenuEntry(Strings.NewGameChangeGunman, MathHelper.ToRadians(1),
										ChangeGunmanSelected);
			AddMenuEntry(Strings.NewGameDifficulty0, MathHelper.ToRadians(1),
										ChangeDifficulty);
			AddMenuEntry(Strings.NewGameStart, MathHelper.ToRadians(-1), StartSelected);
			AddMenuEntry(Strings.InfoBack, MathHelper.ToRadians(1), OnCancel);
			// Index 3 is the fourth entry added, so the menu opens with Start focused.
			SelectedEntry = 3;

			// Menu Info
			AddMenuInfo(Strings.InfoBack, MenuInfo.Cancel);
			AddMenuInfo(Strings.InfoSelect, MenuInfo.Ok);
			// UpdateButtons writes menuInfo[0] and tests Count == 2, so both footer entries must
			// exist before it runs.
			UpdateButtons();

			tourSelected = options.Tour;
			difficultySelected = options.Difficulty;
			// X is fixed at 384. Y is set every frame by UpdateTours from the transition.
			tourPosition = new Vector2(384, 0);

			SetTourText();
			SetDifficultyText();
		}

		public override void LoadContent()
		{
			// Load sprites.
			tour = AppInstance.Res.Tour;
			
			// Load 3D
			GraphicsDevice graphics = ScreenManager.GraphicsDevice;
			float aspectRatio = graphics.Viewport.AspectRatio;
			camera = new CameraBase(new Vector3(0.0f, 100.0f, 700.0f), new Vector3(0.0f, 30.0f, 0.0f), Vector3.Up, 1.0f, 10000.0f, aspectRatio);
			// Player data is reset before UpdatePlayers so the models are built from fresh slots
			// for each connected pad.
			AppInstance.GData.ResetPlayers();
			UpdatePlayers();
		}

		public override void UnloadContent()
		{
			camera = null;
			modelPlayer = null;
			tour = null;
			
			GameHelper.ResetAlphaModels(1.0f);

			// A new game goes on to LoadGame type 0, which saves slot 0 and loads the world.
			if (startNewGame)
				ScreenManager.AddScreen(new LoadGame(0), ControllingPlayer);
		}

		public override void HandleInput(GameTime gameTime, InputManager input)
		{
			PlayerIndex playerIndex;
			
			// Start Player.
			for (int i = 0; i < 4; i++)
			{
				// Slots without a model belong to pads that are not connected and are skipped.
				// Start on a connected but inactive pad makes that player join.
				if (modelPlayer[i] == null)
					continue;

				if (gamePadConnected[i] && !AppInstance.GData.IsPlayerActive(i))
				{
					if (input.IsButtonPressed(i, Buttons.Start))
					{
						AppInstance.GData.Player[i].Active = true;
						UpdateButtons();
					}
				}
				// Abandonar el juego.
				if (input.IsButtonPressed(i, Buttons.B))
				{
					// Only players other than the starting player can leave, after a Yes/No box.
					// The break limits this to one box per frame.
					if (AppInstance.GData.IsPlayerActive(i) && i != (int)AppInstance.StartPlayer.Value)
					{
						playerIndex = (PlayerIndex)i;
						MessageBox.YesNo(playerIndex,
							ConfirmAbandonAccepted,
							string.Format(Strings.PlayerIndex, playerIndex.ToString()),
							Strings.ConfirmAbandonLine1);
						break;
					}
				}
			}

			if (input.IsButtonPressed(Buttons.Y, ControllingPlayer, out playerIndex))
			{
				// The footer has three entries only while no storage device is selected, which
				// adds the storage entry. With three screens on the stack, Y reopens the device
				// selector once the last selection has ended, and return keeps base input from
				// also handling this frame.
				if (menuInfo.Count == 3 && this.ScreenManager.ScreensCount == 3)
				{
					if (AppInstance.StorageManager.EndShowSelector)
						AppInstance.StorageManager.Prompt(null);
					return;
				}
			}
			base.HandleInput(gameTime, input);
		}
		
		// Confirmacion del mensaje.
		void ConfirmAbandonAccepted(object sender, PlayerIndexEventArgs e)
		{
			AppInstance.GData.Player[(int)e.PlayerIndex].Active = false;
			UpdateButtons();
		}

		void UpdateButtons()
		{
			bool playersActive = false;
			for (int i=0; i<4; i++)
			{
				// Any joined player besides the starting one switches the Back label to its leave
				// variant.
				if (GameApp.Instance.GData.IsPlayerActive(i) && i != (int)GameApp.Instance.StartPlayer.Value)
				{
					playersActive = true;
					break;
				}
			}
			if (playersActive)
				menuInfo[0].Text = Strings.InfoBackLeave;
			else
				menuInfo[0].Text = Strings.InfoBack;

			deviceSelected = GameApp.Instance.StorageManager.IsDeviceSelected;
			// The storage footer entry at index 2 is shown only while no device is selected. The
			// Count checks keep it from being added twice.
			if (deviceSelected)
			{
				if (menuInfo.Count > 2)
					menuInfo.RemoveAt(2);
			}
			else
			{
				if (menuInfo.Count == 2)
					AddMenuInfo(Strings.Storage0, 3);
			}
		}

		void UpdateOptions()
		{
			// Opciones
			GameOptions options = AppInstance.GData.Options;
			options.Tour = tourSelected;
			options.Difficulty = difficultySelected;

			for (int i = 0; i < 4; i++)
			{
				// Players.
				if (!AppInstance.GData.IsPlayerActive(i))
					AppInstance.GData.Player[i] = null;
				PlayerData pData = AppInstance.GData.Player[i];
				if (pData != null)
				{
					options.Player[i].Gender = pData.Gender;
					options.Player[i].Head = pData.Head;
					options.Player[i].Body = pData.Body;
					options.Player[i].Holsters = pData.Holsters;
					options.Player[i].Gun = pData.Gun;
					options.Player[i].Hat = pData.Hat;
				}
			}

			// Options are written back to GData before Save persists them.
			AppInstance.GData.Options = options;
			options.Save();
		}

		void ChangeDifficulty(object sender, PlayerIndexEventArgs e)
		{
			// Cycles 0 → 1 → 2 → 0. SetDifficultyText refreshes the menu label.
			difficultySelected++;
			if (difficultySelected > 2)
				difficultySelected = 0;
			SetDifficultyText();
		}

		void ChangeTourSelected(object sender, PlayerIndexEventArgs e)
		{
			// Cycles 0 → 1 → 2 → 0 over the three tours.
			tourSelected++;
			if (tourSelected > 2)
				tourSelected = 0;
			SetTourText();
		}

		void ChangeGunmanSelected(object sender, PlayerIndexEventArgs e)
		{
			// The walk starts one slot below the controlling player and wraps from 0 to 3. Over
			// four steps it visits every slot in descending order, ending with the controlling
			// player. For controlling player 1 the order is 0, 3, 2, 1. A ChooseGunman screen is
			// added for each active slot with a model.
			int pIndex = (int)ControllingPlayer.Value;
			pIndex--;
			if (pIndex < 0)
				pIndex = 3;

			for (int i = 0; i < 4; i++)
			{
				if (modelPlayer[pIndex] != null && AppInstance.GData.IsPlayerActive(pIndex))
				{
					ScreenManager.AddScreen(new ChooseGunman((PlayerIndex)pIndex,
						modelPlayer[pIndex], 0), (PlayerIndex)pIndex);
				}
				pIndex--;
				if (pIndex < 0)
					pIndex = 3;
			}
		}

		void StartSelected(object sender, PlayerIndexEventArgs e)
		{
			// Opciones
			UpdateOptions();
			AppInstance.GData.NewGame(tourSelected, difficultySelected);

			// The main menu is closed too, so it is not beneath the game once loading finishes.
			ScreenManager.GetScreen<MainMenu>().Close();
			Close();
			startNewGame = true;
		}

		protected override void OnCancel(PlayerIndex playerIndex)
		{
			// Opciones
			UpdateOptions();
			ScreenManager.ChangeBackground(GameApp.Instance.Res.BkMain);
			Close();
		}

		void SetTourText()
		{
			// The tour name is copied in first, then the city count for that tour is inserted with
			// the NewGameTourCities format.
			int cities = Const.GetNumberOfCities(tourSelected);
			switch (tourSelected)
			{
				case 0:
					tourText.Copy(Strings.NewGameShortTour);
					break;
				case 1:
					tourText.Copy(Strings.NewGameMediumTour);
					break;
				case 2:
					tourText.Copy(Strings.NewGameLongTour);
					break;
			}
			tourText.InsertInt(Strings.NewGameTourCities, cities);
		}

		void UpdateTours(bool isSelected, GameTime gameTime)
		{
			// With a squared ease, Y goes from 180 at TransitionPosition 0 to 180 − 220 = −40 at
			// 1, sliding the tours up as the screen transitions out.
			float ease = (float)Math.Pow(TransitionPosition, 2);
			tourPosition.Y = 180.0f - (ease * 220);

			// Update the selection effect.
			float fadeSpeed = 4 * (float)gameTime.ElapsedGameTime.TotalSeconds;
			for (int t = 0; t < 3; t++)
			{
				if (isSelected && t == tourSelected)
					selectionFade[t] = Math.Min(selectionFade[t] + fadeSpeed, 1);
				else
					selectionFade[t] = Math.Max(selectionFade[t] - fadeSpeed, 0);
			}
		}

		void DrawTours(GameTime gameTime)
		{
			SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

			Vector2 origin;
			float scale = 1.0f;
			Color color;
			double time = gameTime.TotalGameTime.TotalSeconds;
			// pulsate ranges from 0 to 2, so a fully faded-in tour scales up to 1 + 2 × 0.05 =
			// 1.1.
			float pulsate = (float)Math.Sin(time * 8) + 1;
			for (int t = 0; t < 3; t++)
			{
				Vector2 tourPos = tourPosition;
				// The three tours sit 140 px apart at X offsets −140, 0 and +140 from
				// tourPosition.
				tourPos.X += t*140-140;
				scale = 1 + pulsate * 0.05f * selectionFade[t];

				// Unselected tours are shrunk to 80% and grey.
				if (t == tourSelected)
				{
					color = Color.White * TransitionAlpha;
				}
				else
				{
					scale *= 0.8f;
					color = Color.Gray * TransitionAlpha * 0.8f;
				}
				// The tour texture stacks three 256×192 frames vertically, and tour t uses the
				// frame at y = t × 192. It is drawn centred at half scale.
				Rectangle rect = new Rectangle(0, t * (256 * 3 / 4), 256, 256 * 3 / 4);
				spriteBatch.Draw(tour, tourPos, rect,
					color, 0, new Vector2(rect.Width / 2f, rect.Height / 2f), scale*0.5f, SpriteEffects.None, 0);
			}
			// Dibuja los textos debajo de la selección.
			SpriteFont font = Font;
			// The text is centred on its width and line height. The dark copy at (2, −78) is drawn
			// first, so the yellow copy at (0, −80) sits over a 2 px drop shadow.
			origin = new Vector2(font.MeasureString(tourText).X / 2, font.LineSpacing / 2);
			scale = 1;
			color = new Color(16, 16, 16, 192) * TransitionAlpha;
			spriteBatch.DrawString(font, tourText, tourPosition + new Vector2(2, -78),
				color, 0, origin, scale * 0.6f, SpriteEffects.None, 0);

			color = new Color(255, 255, 0) * TransitionAlpha;
			spriteBatch.DrawString(font, tourText, tourPosition + new Vector2(0, -80),
				color, 0, origin, scale * 0.6f, SpriteEffects.None, 0);
		}
		
		public void SetDifficultyText()
		{
			// Builds the label in the screen manager's shared StringBuilder, then ToString copies
			// it into menu entry 2, the difficulty entry.
			StringBuilder str = GameApp.Instance.ScreenManager.Text;
			switch (difficultySelected)
			{
				case 0:
					str.Format(Strings.NewGameDifficulty, Strings.NewGameDifficulty0);
					break;
				case 1:
					str.Format(Strings.NewGameDifficulty, Strings.NewGameDifficulty1);
					break;
				case 2:
					str.Format(Strings.NewGameDifficulty, Strings.NewGameDifficulty2);
					break;
			}
			menuEntries[2].Text = str.ToString();
		}

		void SetPlayerPositions()
		{
			int playerCount = 0;
			for (int i = 0; i < 4; i++)
				if (modelPlayer[i] != null) playerCount++;

			int cPlayer = 0;
			for (int i = 0; i < 4; i++)
			{
				if (modelPlayer[i] != null)
				{
					// X = −200 − (n − 1) × 50 + c × 100 centres n models 100 apart around −200.
					// For n = 2 that gives −250 and −150. For n = 4 it gives −350, −250, −150 and
					// −50. Yaw 180 turns them toward the camera.
					modelPlayer[i].SetPositionYaw(new Vector3(-200 - (playerCount - 1) * 50 + cPlayer * 100, 0, 0), 180.0f);
					cPlayer++;
				}
			}
		}

		void CreatePlayer(int index)
		{
			Resources res = GameApp.Instance.Res;
			PlayerData pData = AppInstance.GData.Player[index];
			// With no player data the old model is kept unchanged.
			if (pData == null)
				return;
			modelPlayer[index] = null;
			modelPlayer[index] = new GunmanModel(index, res.PlayerModels[pData.Gender],
				res.GenderAnimationData[pData.Gender]);

			modelPlayer[index].Initialize(pData, res.Guns, res.Hats);
			modelPlayer[index].CreateBonesScale(pData.Height, pData.Bulk);
		}

		public void UpdateModel(int index)
		{
			Resources res = GameApp.Instance.Res;
			PlayerData pData = AppInstance.GData.Player[index];
			if (pData == null)
				return;
			modelPlayer[index].Initialize(pData, res.Guns, res.Hats);
			modelPlayer[index].CreateBonesScale(pData.Height, pData.Bulk);
		}

		void UpdatePlayers()
		{
			InputManager inputManager = this.ScreenManager.InputManager;

			bool changed = false;
			for (int i = 0; i < 4; i++)
			{
				// A connected pad without a model gets player data, added if missing, and a new
				// model. A disconnected pad loses its data and model only if it has not joined.
				// Joined players keep their model after their pad disconnects.
				gamePadConnected[i] = inputManager.padState[i].IsConnected;
				if (gamePadConnected[i] && modelPlayer[i] == null)
				{
					GameData data = AppInstance.GData;
					if (data.Player[i] == null)
						data.AddPlayer(i);
					CreatePlayer(i);
					changed = true;
				}
				else if (!gamePadConnected[i] && !AppInstance.GData.IsPlayerActive(i))
				{
					modelPlayer[i] = null;
					AppInstance.GData.Player[i] = null;
					changed = true;
				}
			}

			// Positions are recomputed only when a model was added or removed, so the lineup stays
			// centred.
			if (changed)
				SetPlayerPositions();
		}

		public void DrawConnections(SpriteBatch spriteBatch, GameTime gameTime)
		{
			double time = gameTime.TotalGameTime.TotalSeconds;
			float pulsate = (float)Math.Sin(time * 6) + 1;
			// The pulse grows in with startFade, up to 1 + 2 × 0.1 = 1.2.
			float scale = 1 + pulsate * 0.1f * startFade;

			for (int i = 0; i < 4; i++)
			{
				// The join button is drawn at each model that has a connected pad but no active
				// player, projected from the model's 3D position to the screen with the camera
				// matrix.
				if (modelPlayer[i] != null && gamePadConnected[i] && !AppInstance.GData.IsPlayerActive(i))
				{
					Vector2 pos = XMath.Point3DToScreen2D(modelPlayer[i].Position, ref camera.FrustumMatrix);
					GameApp.Instance.Res.ButtonGBS.Draw(spriteBatch, pos,
						Color.White * TransitionAlpha, scale * 0.8f, 3);
				}
			}
		}
		
		public override void Update(GameTime gameTime, bool focused, bool coveredByOtherScreen)
		{
			base.Update(gameTime, focused, coveredByOtherScreen);
			if (!IsExiting)
			{
				if (focused)
				{
					// Refreshes the footer only while focused and not exiting, once the storage
					// selection state changes.
					if (deviceSelected != AppInstance.StorageManager.IsDeviceSelected)
						UpdateButtons();
				}
			}

			// The tour highlight fades in only while entry 0, the tour option, is focused.
			UpdateTours(SelectedEntry == 0, gameTime);

			float scaleSpeed = 4 * (float)gameTime.ElapsedGameTime.TotalSeconds;
			startFade = Math.Min(startFade + scaleSpeed, 1);

			// Pads are polled only when no other screen covers this one.
			if (!coveredByOtherScreen)
				UpdatePlayers();

			for (int i = 0; i < 4; i++)
			{
				if (modelPlayer[i] != null)
					modelPlayer[i].EndUpdate(gameTime);
			}
		}

		public override void Draw(GameTime gameTime)
		{
			base.Draw(gameTime);

			GraphicsDevice device = AppInstance.GraphicsDevice;
			// Alpha blending and depth testing are set after base.Draw so the 3D models draw with
			// them.
			device.BlendState = BlendState.AlphaBlend;
			device.DepthStencilState = DepthStencilState.Default;

			float transAlpha;
			for (int i = 0; i < 4; i++)
			{
				transAlpha = TransitionAlpha;
				// Players who have not joined are drawn at half transparency.
				if (!AppInstance.GData.IsPlayerActive(i))
					transAlpha *= 0.5f;

				if (modelPlayer[i] != null)
					modelPlayer[i].Draw(ref camera.FrustumMatrix, 2, transAlpha);
			}

			SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
			spriteBatch.Begin();

			DrawTours(gameTime);

			DrawConnections(spriteBatch, gameTime);

			spriteBatch.End();
		}
	}
}
