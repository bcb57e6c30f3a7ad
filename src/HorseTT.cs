using System;
using System.Linq;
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
	/// Hitching post or water trough belonging to a building; its position is local to the
	/// building, and its collision boxes go into the building's box tree.
	/// </summary>
	public class HorseTT : XObject
	{
		Building building;
		ModelMesh HorseTie;
		ModelMesh HorseTrough;

		// 1 = Horse Ties, 2 = Horse Trough
		public int Type;

		public HorseTT(Building parent, Model horseTTmodel, int type, Vector3 pos)
		{
			building = parent;
			Type = type;

			position = pos;
			worldMatrix.Translation = position;

			// Modelos
			horseTTmodel.Meshes.TryGetValue("HorseTie", out HorseTie);
			horseTTmodel.Meshes.TryGetValue("HorseTrough", out HorseTrough);

			//Caja
			Matrix auxw = worldMatrix * building.WorldMatrix;
			BoundingBoxTree boxTree = building.BoxTree;

			if (Type == 1)
			{
				boxTree.AddVolume(HorseTie, 0, ref auxw);

				int index = Helper.MeshContainsName(horseTTmodel, "Block1");
				if (index >= 0)
				{
					boxTree.AddVolume(horseTTmodel.Meshes[index], 0, ref auxw);
					// The extra block volume is merged into the tree's overall bounds so tree
					// queries reach it; the tie and trough volumes are not merged here.
					BoundingBoxEx.Union(ref boxTree.BoundingVolume, ref boxTree.Volumes[boxTree.VolumeCount - 1].BB);
				}
			}
			else if (Type == 2)
			{
				// A trough also carries a tie mesh, which Render likewise always draws first.
				boxTree.AddVolume(HorseTie, 0, ref auxw);
				boxTree.AddVolume(HorseTrough, 0, ref auxw);

				int index = Helper.MeshContainsName(horseTTmodel, "Block2");
				if (index >= 0)
				{
					boxTree.AddVolume(horseTTmodel.Meshes[index], 0, ref auxw);
					BoundingBoxEx.Union(ref boxTree.BoundingVolume, ref boxTree.Volumes[boxTree.VolumeCount - 1].BB);
				}
			}
		}

		/// <summary>
		/// Uses the same local-times-building matrix as the constructor, so the drawn mesh matches
		/// its collision boxes.
		/// </summary>
		public void Render(ref Matrix viewProj, int technique)
		{
			Matrix auxw = worldMatrix * building.WorldMatrix;

			foreach (XBasicEffect effect in HorseTie.Effects)
			{
				effect.SetTechnique(ref auxw, ref viewProj, technique);
			}
			HorseTie.Draw();

			// Any type other than 2 draws only the tie.
			if (Type == 2)
			{
				foreach (XBasicEffect effect in HorseTrough.Effects)
				{
					effect.SetTechnique(ref auxw, ref viewProj, technique);
				}
				HorseTrough.Draw();
			}
		}
	}
}
