/*
 * Draws a building whose model is split into visual levels, each with its own alpha: an opaque
 * pass and a transparent pass draw different parts of the same meshes. Initialize must run before
 * either draw. It splits the building code, adds up to two horse models and tags the marker
 * effects with an index into colors. Both draw methods then read that Tag to apply this building's
 * colour, and set alpha on effects that other buildings may also use.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XLibrary;

namespace XnaGame
{
    public class Building : XObject
    {
        /// <summary>
        /// Low two decimal digits of data.Building, set in Initialize.
        /// </summary>
        public int type;
        /// <summary>
        /// Hundreds part of data.Building; all digits above the last two end up here.
        /// </summary>
        public int subtype;
        public float angleY;
        /// <summary>
        /// Number of filled entries in horseTT (0 to 2), so the draw loop skips unset slots.
        /// </summary>
        int horseTTCount;
        HorseTT[] horseTT = new HorseTT[2];
        /// <summary>
        /// Index 0 holds the interior colour and index 1 the exterior colour, matching the marker
        /// Tag values set in Initialize.
        /// </summary>
        Vector3[] colors = new Vector3[2];

        public Building()
        {
            Enabled = false;
            Collider = true;
            Opaque = false;
        }

        public void Initialize(Model horseTTmodel, BuildingData data)
        {
            // Integer division splits the code, e.g. 305 gives subtype 3 and then type 305 - 300 =
            // 5.
            subtype = data.Building / 100;
            type = data.Building - subtype * 100;
            angleY = data.Angle;

            // Each side with a positive value adds one HorseTT, 180 units to the right or left and
            // 510 forward in model space; the right one comes first when both are present.
            if (data.HorseTTRight > 0)
                horseTT[horseTTCount++] = new HorseTT(this, horseTTmodel, data.HorseTTRight,
                    new Vector3(180f, 0f, 510f));
            if (data.HorseTTLeft > 0)
                horseTT[horseTTCount++] = new HorseTT(this, horseTTmodel, data.HorseTTLeft,
                    new Vector3(-180f, 0f, 510f));

            // Change color for dinamic lights
            colors[0] = data.ColorInt;
            colors[1] = data.ColorExt;
            for (int ph = 0; ph < model.Meshes.Count; ph++)
            {
                ModelMesh mesh = model.Meshes[ph];
                for (int m = 0; m < mesh.Effects.Count; m++)
                {
                    XBasicEffect effect = (XBasicEffect)mesh.Effects[m];
                    // Magenta and yellow diffuse colours act as markers, replaced by the interior
                    // and exterior colours from the data. The model's effects are shared by every
                    // building made from it, so the marker is kept in the effect's Tag and each
                    // building sets its own colour when it draws.
                    if (effect.DiffuseColor == new Vector3(1f, 0f, 1f))
                        effect.Tag = 0;
                    if (effect.DiffuseColor == new Vector3(1f, 1f, 0f))
                        effect.Tag = 1;
                }
            }
        }

        /// <summary>
        /// no transparent && no translucent
        /// </summary>
        public override void DrawOpaqueParts(ref Matrix viewProj, int technique)
        {
            // Levels run from last to first; for any technique above zero, levels still fading
            // (alpha below 1) are left to the transparent pass.
            for (int x = BoxTree.VisualLevel.Length - 1; x >= 0 ; x--)
                if(technique <= 0 || BoxTree.VisualLevel[x].Alpha >= 1.0)
                for (int h = 0; h < BoxTree.VisualLevel[x].Count; h++)
                {
                    // Transparent visuals are drawn only by DrawTransparentParts.
                    if (BoxTree.VisualLevel[x].Visuals[h].Transparent)
                        continue;

                    int index = BoxTree.VisualLevel[x].Visuals[h].MeshIndex;
                    ModelMesh mesh = model.Meshes[index];

                    foreach (XBasicEffect effect in mesh.Effects)
                    {
                        // The transparent pass writes a level's alpha into the effects, so an
                        // opaque draw resets any lowered value back to 1.
                        if (effect.Alpha < 1f)
                            effect.Alpha = 1f;
                        // Tagged effects take this building's colour each time they draw, because
                        // another building may have changed the shared DiffuseColor.
                        if (effect.Tag is int marker)
                            effect.DiffuseColor = colors[marker];
                        effect.SetTechnique(ref worldMatrix, ref viewProj, technique);
                    }
                    mesh.Draw();
                }

            // Horse models are drawn only in the opaque pass.
            for (int x = 0; x < horseTTCount; x++)
            {
                horseTT[x].Render(ref viewProj, technique);
            }
        }

        /// <summary>
        /// transparent && translucent
        /// </summary>
        public override void DrawTransparentParts(ref Matrix viewProj, int technique)
        {
            // Draw threads to alpha
            for (int x = 0; x < BoxTree.VisualLevel.Length; x++)
            {
                float alpha = BoxTree.VisualLevel[x].Alpha;
                // A level with alpha 0 is hidden completely.
                if (alpha == 0) continue;

                for (int h = 0; h < BoxTree.VisualLevel[x].Count; h++)
                {
                    VisualPart part = BoxTree.VisualLevel[x].Visuals[h];
                    // Opaque parts of a fully visible level are skipped here because the opaque
                    // pass drew them. A fading level draws all of its parts at its alpha, e.g.
                    // 0.5.
                    if (!part.Transparent && alpha == 1f)
                        continue;

                    ModelMesh mesh = model.Meshes[part.MeshIndex];

                    foreach (XBasicEffect effect in mesh.Effects)
                    {
                        effect.Alpha = alpha;
                        if (effect.Tag is int marker)
                            effect.DiffuseColor = colors[marker];
                        effect.SetTechnique(ref worldMatrix, ref viewProj, technique);
                    }
                    mesh.Draw();
                }
            }
        }
    }
}
