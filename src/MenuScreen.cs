/*
 * Base for menu screens: it holds the entries, the info lines and a selected index, and turns up,
 * down, select and cancel input into sounds, selection changes and entry events. Up and down wrap
 * the selection around the list. Select fires the chosen entry's handlers, and cancel closes the
 * screen unless OnCancel is overridden. Each Update first calls the base update, then the
 * UpdateMenuLocations hook, then updates every entry with its selected flag. Subclasses supply
 * background, menuPosition and font.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XnaGame
{
    /// <summary>
    /// Base class for screens that contain a menu of options. The user can
    /// move up and down to select an entry, or cancel to back out of the screen.
    /// </summary>
    public abstract class MenuScreen : Screen
    {
        public SpriteFont Font { get { return font; } protected set { font = value; } }
        protected List<MenuEntry> menuEntries = new List<MenuEntry>(8);
        protected List<MenuInfo> menuInfo = new List<MenuInfo>(4);
        public int SelectedEntry { get { return selectedEntry; } protected set { selectedEntry = value; } }

        protected int selectedEntry;

        protected Texture2D background;

        protected Vector2 menuPosition;

        protected string title;
        
        protected SpriteFont font;

        public MenuScreen(string title)
        {
            this.title = title;
        }

        public override void HandleInput(GameTime gameTime, InputManager input)
        {
            if (input.IsMenuUp(ControllingPlayer))
            {
                PlaySound(Sound.MenuUpDown);
                // Moving up from the first entry wraps to the last.
                selectedEntry--;

                if (selectedEntry < 0)
                    selectedEntry = menuEntries.Count - 1;
            }

            else if (input.IsMenuDown(ControllingPlayer))
            {
                PlaySound(Sound.MenuUpDown);
                selectedEntry++;

                // Moving down past the last entry wraps to the first.
                if (selectedEntry >= menuEntries.Count)
                    selectedEntry = 0;
            }

            PlayerIndex playerIndex;

            // Select is tested first, so cancel is only checked on a frame with no select press.
            // The player who pressed is passed on, not ControllingPlayer.
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                PlaySound(Sound.Select);
                menuEntries[selectedEntry].OnSelectEntry(playerIndex);
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                PlaySound(Sound.Cancel);
                OnCancel(playerIndex);
            }
        }

        /// <summary>
        /// By default cancelling just closes this screen.
        /// </summary>
        protected virtual void OnCancel(PlayerIndex playerIndex)
        {
            Close();
        }

        /// <summary>
        /// This overload matches the entry event signature, so it can be subscribed to an entry's
        /// Selected event and still route through the virtual overload.
        /// </summary>
        protected void OnCancel(object sender, PlayerIndexEventArgs e)
        {
            OnCancel(e.PlayerIndex);
        }

        protected virtual void UpdateMenuLocations()
        {
        }

        public override void Update(GameTime gameTime, bool focused, bool coveredByOtherScreen)
        {
            base.Update(gameTime, focused, coveredByOtherScreen);

            // Positions are set before the entries update, so each entry sees this frame's
            // position.
            UpdateMenuLocations();

            // Update each nested MenuEntry object.
            for (int i = 0; i < menuEntries.Count; i++)
            {
                bool isSelected = IsActive && (i == selectedEntry);

                menuEntries[i].Update(isSelected, gameTime);
            }
        }

    }
}
