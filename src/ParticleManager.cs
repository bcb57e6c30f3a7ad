/*
 * Holds a list of particle systems and forwards LoadContent, Update and Draw to each in the order
 * they were added. Each system is given the view and projection before it draws, so every system
 * shares one camera per frame.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using XLibrary;

namespace XnaGame
{
	public class ParticleManager
	{
		List<ParticleSystem> particleList = new List<ParticleSystem>();

		public void AddParticleSystem(ParticleSystem particle)
		{
			particleList.Add(particle);
			// Initialize runs when a system is added. LoadContent runs later for all of them
			// through LoadContent.
			particle.Initialize();
		}

		public void LoadContent()
		{
			foreach (ParticleSystem ps in particleList)
				ps.LoadContent();
		}

		public void Reset()
		{
			foreach (ParticleSystem ps in particleList)
			{
				// Reset passes a null GameTime to every system's Update.
				ps.Update(null);
			}
		}

		public ParticleSystem GetParticleSystem(int index)
		{
			// Index is the order of addition. An out-of-range index throws.
			return particleList[index];
		}

		public void Update(GameTime gameTime)
		{
			foreach (ParticleSystem ps in particleList)
				ps.Update(gameTime);
		}

		public void Draw(GameTime gameTime, Matrix view, Matrix projection)
		{
			foreach (ParticleSystem ps in particleList)
			{
				ps.SetCamera(view, projection);
				ps.Draw(gameTime);
			}
		}
	}
}
