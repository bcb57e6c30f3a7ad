using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using XLibrary.Graphics2D;

namespace XnaGame
{
	/// <summary>
	/// Pause menu toggles; each handler rewrites the option and then refreshes the label of its
	/// entry by position.
	/// </summary>
	class GameplayPauseOptions : PauseMenuScreen
	{
		public GameplayPauseOptions()
			: base(Strings.OptionsMenuGameplay)
		{
			Font = GameApp.Instance.Res.FontMenu;

			GameOptions goptions = GameApp.Instance.GData.Options;

			// Optiones
			AddMenuEntry(goptions.AutoAimString(), AutoAimSelected);
			AddMenuEntry(goptions.AutoCenterString(), AutoCenterSelected);
			AddMenuEntry(goptions.AutoCameraString(), AutoCameraSelected);
			AddMenuEntry(goptions.InvertYAxisString(), InvertYAxisSelected);

			// Info
			menuInfo.Add(new MenuInfo(Strings.InfoSelect, MenuInfo.Ok, Vector2.Zero));
			menuInfo.Add(new MenuInfo(Strings.InfoBack, MenuInfo.Cancel, Vector2.Zero));

			// Info entries are centred around half the viewport width.
			MenuInfo.CenterPositions(menuInfo, GameApp.Instance.GraphicsDevice.Viewport.Width / 2, 0);
		}

		// First option
		void AutoAimSelected(object sender, PlayerIndexEventArgs e)
		{
			// The options are read, changed and stored back as a whole, which also keeps the
			// change if GameOptions is a value type.
			GameOptions goptions = GameApp.Instance.GData.Options;
			goptions.AutoAim = !goptions.AutoAim;
			GameApp.Instance.GData.Options = goptions;

			menuEntries[0].Text = goptions.AutoAimString();
		}

		// Second option
		void AutoCenterSelected(object sender, PlayerIndexEventArgs e)
		{
			GameOptions goptions = GameApp.Instance.GData.Options;
			goptions.AutoCenter = !goptions.AutoCenter;
			GameApp.Instance.GData.Options = goptions;

			menuEntries[1].Text = goptions.AutoCenterString();
		}

		// Third option
		void AutoCameraSelected(object sender, PlayerIndexEventArgs e)
		{
			GameOptions goptions = GameApp.Instance.GData.Options;

			// The automatic camera is stored as a speed; this toggle maps any positive value to 0
			// and everything else to 1.
			if (goptions.AutoCameraSpeed > 0)
			{
				goptions.AutoCameraSpeed = 0;
			}
			else
			{
				goptions.AutoCameraSpeed = 1;
			}
			GameApp.Instance.GData.Options = goptions;

			menuEntries[2].Text = goptions.AutoCameraString();
		}

		// Fourth option
		void InvertYAxisSelected(object sender, PlayerIndexEventArgs e)
		{
			GameOptions goptions = GameApp.Instance.GData.Options;
			goptions.InvertYAxis = !goptions.InvertYAxis;
			GameApp.Instance.GData.Options = goptions;

			menuEntries[3].Text = goptions.InvertYAxisString();
		}
	}
}
