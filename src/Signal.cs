using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using XLibrary.Graphics3D;

namespace XnaGame
{
	/// <summary>
	/// Hit indicator lifecycle: State 0 fades in, 1 holds at full alpha, 2 fades out, -1 is a free
	/// slot that is skipped by update and draw.
	/// </summary>
	struct Signal2D
	{
		int Border;
		Vector2 Position2D;
		float Angle;
		public int State;
		public float TransitionAlpha;
		public float Time;

		public void Initialize(int border, Vector2 pos, float angle)
		{
			Border = border;
			Position2D = pos;
			Angle = angle;

			State = 0;
			TransitionAlpha = 0;
			Time = 0;
		}

		// Update return false if must be deleted
		public bool UpdateTime(float elapsedTime)
		{
			bool retvalue = true;
			switch (State)
			{
				case 0:
					// Times are in milliseconds, so with TransitionOnTime 50 a 16 ms frame adds
					// 0.32 and full alpha is reached in about four frames.
					TransitionAlpha += elapsedTime / WorldSignal2DSystem.TransitionOnTime;
					if (TransitionAlpha > 1)
					{
						TransitionAlpha = 1;
						State = 1;
					}
					break;

				case 1:
					Time += elapsedTime;
					if (Time > WorldSignal2DSystem.LifeTime)
						State = 2;
					break;

				case 2:
					// With TransitionOffTime 400 a 16 ms frame removes 0.04, so the fade out takes
					// about 25 frames.
					TransitionAlpha -= elapsedTime / WorldSignal2DSystem.TransitionOffTime;
					if (TransitionAlpha < 0)
					{
						TransitionAlpha = 0;
						// Going back to -1 frees the slot for the owner to reuse; the false return
						// is ignored by WorldSignal2DSystem.Update, which reads State instead.
						State = -1;
						retvalue = false;
					}
					break;
			}

			return retvalue;
		}

		public void Draw(SpriteBatch spriteBatch, Texture2D gui, ref Matrix viewproj, float alpha)
		{
			GraphicsDevice device = GameApp.Instance.GraphicsDevice;

			Color color = Color.Red * alpha * TransitionAlpha;
			// The origin (0, 10) is the vertical middle of the 32x20 source rectangle, so the
			// arrow turns about its left edge centre by Angle.
			spriteBatch.Draw(gui, Position2D, new Rectangle(216, 80, 32, 20), color, Angle, new Vector2(0, 10), 1.0f, SpriteEffects.None, 0.0f);
		}
	}

	public class WorldSignal2DSystem
	{
		public static float TransitionOnTime = 50; // ms
		public static float TransitionOffTime = 400; // ms
		public static float LifeTime = 200; // ms

		Signal2D[] Item;

		public WorldSignal2DSystem(int maxItems)
		{
			Item = new Signal2D[maxItems];

			for (int i = 0; i < maxItems; i++)
			{
				Item[i] = new Signal2D();
				// Every slot starts free so nothing is drawn until AddItem fills it.
				Item[i].State = -1;
			}
		}

		/// <summary>
		/// The caller picks the slot; an index out of range is silently dropped, and a live slot at
		/// that index is restarted from State 0.
		/// </summary>
		public void AddItem(int index, int border, Vector3 pos)
		{
			if (index < Item.Length)
			{
				// The Z component carries the rotation angle in radians, not depth; X and Y are
				// screen coordinates.
				Item[index].Initialize(border, new Vector2(pos.X, pos.Y), pos.Z);
			}
		}

		public void Update(GameTime gameTime)
		{
			float ms = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

			for (int i = 0; i < Item.Length; i++)
			{
				if (Item[i].State < 0)
					continue;

				Item[i].UpdateTime(ms);
			}
		}

		public void Draw(SpriteBatch spriteBatch, Texture2D gui, ref Matrix viewproj, float alpha)
		{
			for (int i = 0; i < Item.Length; i++)
			{
				if (Item[i].State < 0)
					continue;

				Item[i].Draw(spriteBatch, gui, ref viewproj, alpha);
			}
		}
	}
}
