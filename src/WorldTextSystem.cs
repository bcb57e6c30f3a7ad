/*
 * Floats small numbers with an icon above points in the 3D world, fading each one in, holding it
 * and fading it out while it rises. WorldText2DSystem keeps the entries in a fixed ring of
 * InfoText2D structs. lastActive is the newest entry, and lastFree is the boundary just past the
 * oldest live one. Update and Draw both walk back from lastActive until they reach lastFree. All
 * times are in milliseconds, because Update passes ElapsedGameTime as milliseconds.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XnaGame
{
    struct InfoText2D
    {
        public int Type; //0->red cross, 1-> green, 2-> yellow
        public Vector3 Position3D;
        public int PlayerIndex;

        public int State;
        public float TransitionAlpha;
        public float Time;

        public int[] NumberArray;
        public int Digits;

        /// <summary>
        /// NumberArray must already be allocated; WorldText2DSystem gives each entry four slots.
        /// The returned count is stored as Digits and decides how many entries are drawn.
        /// </summary>
        public void Initialize(int type, int number, Vector3 position, int playerIndex)
        {
            Type = type;
            Digits = DrawText.CreateNumberArray(number, 0, NumberArray);

            Position3D = position;
            // The text starts 80 units above the given point.
            Position3D.Y += 80;
            PlayerIndex = playerIndex;

            State = 0;
            TransitionAlpha = 0;
            Time = 0;
        }

        public bool UpdateTime(float elapsedTime)
        {
            bool isAlive = true;

            // States run 0 for fade in, 1 for hold and 2 for fade out, then -1 once dead. With the
            // 200 ms fade in, a 16 ms frame adds 0.08 to TransitionAlpha.
            switch (State)
            {
                case 0:
                    TransitionAlpha += elapsedTime / WorldText2DSystem.TransitionOnTime;
                    if (TransitionAlpha > 1)
                    {
                        TransitionAlpha = 1;
                        State = 1;
                    }
                    break;
                case 1:
                    Time += elapsedTime;
                    if (Time > WorldText2DSystem.LifeTime)
                    {
                        State = 2;
                    }
                    break;
                case 2:
                    TransitionAlpha -= elapsedTime / WorldText2DSystem.TransitionOffTime;
                    if (TransitionAlpha < 0)
                    {
                        TransitionAlpha = 0;
                        State = -1;
                        isAlive = false;
                    }
                    break;
            }

            // The text rises 0.2 units per millisecond during hold and fade out, but not while
            // fading in.
            if (State > 0)
            {
                Position3D.Y += elapsedTime * 0.2f;
            }

            return isAlive;
        }

        public void Draw(SpriteBatch spriteBatch, Texture2D gui,
            ref Matrix viewproj, float alpha)
        {
            GraphicsDevice device = GameApp.Instance.GraphicsDevice;

            Vector2 position;
            XMath.Point3DToScreen2D(ref Position3D, ref viewproj, out position);

            int wDigit = 10;
            int h = 16;

            // Width is one icon cell plus one cell per digit. Three digits give a width of 40, so
            // the text spans 20 to either side of the projected point.
            int width = wDigit + Digits * wDigit;
            int hWidth = width / 2;
            int hHeight = h / 2;

            // Drawing is skipped when the text's box lies fully outside the viewport.
            if ((position.X + hWidth < 0) || ((position.X - hWidth) >= device.Viewport.Width) ||
                (position.Y + hHeight < 0) || ((position.Y - hHeight) >= device.Viewport.Height))
            {
                return;
            }

            alpha = alpha * TransitionAlpha;

            Color color = Const.PlayerColor[PlayerIndex] * alpha;

            int x = (int)position.X - hWidth;
            int y = (int)position.Y - hHeight;

            // Type 0 is tinted with the player color, and types 1 and 2 are drawn in white. Any
            // other Type draws no icon, but the digits still follow.
            switch (Type)
            {
                case 0:
                    spriteBatch.Draw(gui, new Rectangle(x, y, wDigit, h), new Rectangle(120, 32, 12, 20), color);
                    break;
                case 1:
                    spriteBatch.Draw(gui, new Rectangle(x, y, wDigit, h), new Rectangle(132, 32, 12, 20), Color.White * alpha);
                    break;
                case 2:
                    spriteBatch.Draw(gui, new Rectangle(x, y, wDigit, h), new Rectangle(144, 32, 12, 20), Color.White * alpha);
                    break;
            }

            x += wDigit;

            for (int i = 0; i < Digits; i++)
            {
                // Each digit selects a 12 by 20 cell at column digit times 12 in one strip of the
                // texture, drawn shrunk to 10 by 16.
                spriteBatch.Draw(gui, new Rectangle(x, y, wDigit, h), new Rectangle(NumberArray[i] * 12, 32, 12, 20), color);
                x += wDigit;
            }
        }
    }

    public class WorldText2DSystem
    {
        /// <summary>
        /// These are structs in an array, so calls through Item[index] change the stored entry in
        /// place. UpdateTime's state changes depend on that.
        /// </summary>
        private InfoText2D[] Item;
        private int lastFree;
        private int lastActive;

        public static float TransitionOnTime = 200;
        public static float TransitionOffTime = 1000;
        public static float LifeTime = 1000;

        public WorldText2DSystem(int maxItems)
        {
            Item = new InfoText2D[maxItems];
            // lastActive equal to lastFree means the ring is empty. The lastFree slot is never
            // live, so at most maxItems - 1 entries are shown.
            lastFree = maxItems - 1;
            lastActive = maxItems - 1;

            for (int i = 0; i < Item.Length; i++)
            {
                Item[i] = new InfoText2D();
                Item[i].NumberArray = new int[4];
            }
        }

        public void AddItem(int type, int number, Vector3 position, int playerIndex)
        {
            lastActive++;

            // Example with maxItems 3, starting at 2 and 2: the first two adds go to slots 0 and
            // 1. The third wraps to slot 2, meets lastFree and pushes it to 0, which drops slot
            // 0's entry and leaves slots 2 and 1 live.
            if (lastActive == Item.Length)
            {
                lastActive = 0;
            }

            // Full: the oldest entry drops out.
            if (lastActive == lastFree && ++lastFree == Item.Length)
            {
                lastFree = 0;
            }

            Item[lastActive].Initialize(type, number, position, playerIndex);
        }

        public void Update(GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            int index = lastActive;

            // Walks from newest to oldest. The first entry that dies becomes the new boundary, so
            // it and every older entry leave the live range and the walk stops.
            while (index != lastFree)
            {
                if (!Item[index].UpdateTime(elapsed))
                {
                    lastFree = index;
                    return;
                }

                index--;
                if (index < 0)
                {
                    index = Item.Length - 1;
                }
            }
        }

        public void Draw(SpriteBatch spriteBatch, Texture2D gui,
            ref Matrix viewproj, float alpha)
        {
            // Draws newest first, down to but not including lastFree.
            int index = lastActive;
            while (index != lastFree)
            {
                Item[index].Draw(spriteBatch, gui, ref viewproj, alpha);

                index--;
                if (index < 0)
                {
                    index = Item.Length - 1;
                }
            }
        }
    }
}
