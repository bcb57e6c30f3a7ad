using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using XLibrary.Display2D;

namespace XnaGame
{
	/// <summary>
	/// Submenu that opens help, controls, gameplay and sound screens on top of itself through
	/// ScreenManager.
	/// </summary>
	class HelpOptionsMenu : GameMenuScreen
	{
		public HelpOptionsMenu()
			: base(Strings.MainMenuHelpOptions)
		{
			Font = GameApp.Instance.Res.FontMenu;

			// The angle given with each entry is a small tilt in radians, alternating in sign
			// between neighbouring entries.
			AddMenuEntry(Strings.HelpMenuTitle, MathHelper.ToRadians(-1.0f), HelpSelected);
			AddMenuEntry(Strings.OptionsMenuControls, MathHelper.ToRadians(0.8f), ControlsSelected);
			AddMenuEntry(Strings.OptionsMenuGameplay, MathHelper.ToRadians(-1.0f), GameplaySelected);
			AddMenuEntry(Strings.OptionsMenuSound, MathHelper.ToRadians(1.0f), SoundSelected);
			// The Back entry and the cancel button share OnCancel, so both of them save the
			// options.
			AddMenuEntry(Strings.InfoBack, MathHelper.ToRadians(-1.0f), OnCancel);

			AddMenuInfo(Strings.InfoBack, MenuInfo.Cancel);
			AddMenuInfo(Strings.InfoSelect, MenuInfo.Ok);
		}

		void HelpSelected(object sender, PlayerIndexEventArgs e)
		{
			ScreenManager.AddScreen(new HelpDlg(), e.PlayerIndex);
		}

		void GameplaySelected(object sender, PlayerIndexEventArgs e)
		{
			ScreenManager.AddScreen(new GameplayOptions(), e.PlayerIndex);
		}

		void ControlsSelected(object sender, PlayerIndexEventArgs e)
		{
			// Opens the controls screen with argument 0, the same for every player index.
			ScreenManager.AddScreen(new Controls(0), e.PlayerIndex);
		}
		void SoundSelected(object sender, PlayerIndexEventArgs e)
		{
			ScreenManager.AddScreen(new SoundOptions(), e.PlayerIndex);
		}
		/// <summary>
		/// Options changed in any child screen are written to storage only here, when this menu is
		/// left.
		/// </summary>
		protected override void OnCancel(PlayerIndex playerIndex)
		{
			AppInstance.GData.Options.Save();
			Close();

		}
	}
}
