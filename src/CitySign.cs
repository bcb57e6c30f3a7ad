/*
 * A hidden, interactive collider that, when the start player uses it, tells the World screen to
 * leave the map; actions from any other player index are ignored.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XnaGame
{
    class CitySign : XObject
    {
        public CitySign()
        {
            this.Enabled = false;
            this.Interactive = true;
            this.Collider = true;
        }

        public override void Action(int playerIndex)
        {
            if (playerIndex == (int)GameApp.Instance.StartPlayer.Value)
            {
                World world = GameApp.Instance.ScreenManager.GetScreen<World>();
                world.ActionExitMap();
            }
        }
    }
}
