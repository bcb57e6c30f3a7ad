/*
 * Sorts a model's meshes into collision volumes and drawable parts grouped by level, using tags
 * and words in each mesh name. It keeps bounding boxes for each volume, each level and the whole
 * model. The main constructor makes two passes: the first classifies the meshes and counts volumes
 * and visuals per level to size the arrays, and the second builds the boxes and fills the arrays.
 * DeleteVolume removes a volume along with its matching visual. UpdateVisuals fades upper levels
 * toward translucency when test lines pass through them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace XnaGame
{
    public class BoundingBoxTree
    {
        /// <summary>
        /// Union of all active volume boxes, set by the model constructors.
        /// </summary>
        public BoundingBox BoundingVolume;
        /// <summary>
        /// Only the first VolumeCount entries are active; DeleteVolume swaps removed entries past
        /// that count.
        /// </summary>
        public VolumeBox[] Volumes;
        public int VolumeCount;

        /// <summary>
        /// Taken from a [BV] mesh when the model has one; otherwise it is the union of the level
        /// boxes and BoundingVolume.
        /// </summary>
        public BoundingBox BoundingVisual;
        public VisualLevel[] VisualLevel;

        /// <summary>
        /// Creates an empty tree with room for the given number of volumes; VisualLevel is left
        /// unset.
        /// </summary>
        public BoundingBoxTree(int volumes)
        {
            Volumes = new VolumeBox[volumes];
        }

        public BoundingBoxTree(Model model, Matrix transform)
        {

            int maxlevels = 0;
            int total_volumes = 0;
            bool boundingVisual = false;

            MeshPartData[] data = new MeshPartData[model.Meshes.Count];

            // Four slots are enough for the highest level GetVisualLevel returns, which is 2.
            int[] levels_visuals = new int[4];
            for (int level = 0; level < levels_visuals.Length; level++)
                levels_visuals[level] = 0;

            for (int part = 0; part < model.Meshes.Count; part++)
            {
                ModelMesh mesh = model.Meshes[part];
                string name = mesh.Name;

                // Ignore selection information
                if (name.Contains("[OBJ"))
                {
                    // Meshes tagged [OBJ are recorded as neither volume nor visual, so the second
                    // pass adds nothing for them.
                    data[part] = new MeshPartData(false, false, false, 0);
                    continue;
                }

                bool volume = name.Contains("[VOL]");
                bool visual = name.Contains("[VIS]");
                bool meshboundingvisual = name.Contains("[BV]");
                if (meshboundingvisual)
                    boundingVisual = true;

                int level = GetVisualLevel(name);

                // Get total levels
                if (level > maxlevels)
                    maxlevels = level;

                // Default: both volume and visual
                if (!volume && !visual && !meshboundingvisual)
                {
                    // An untagged mesh counts as both a collision volume and a visual. A mesh
                    // tagged only [BV] counts as neither and just supplies the model's visual box.
                    volume = true;
                    visual = true;
                }

                // Count total visuals per level
                if (visual)
                    levels_visuals[level]++;

                // Count total volumes
                if (volume)
                    total_volumes++;

                data[part] = new MeshPartData(volume, visual, meshboundingvisual, level);
            }

            // Turns the highest level index into a level count; for example, meshes at levels 0
            // and 2 give three levels, with level 1 holding an empty Visuals array.
            maxlevels++;

            Volumes = new VolumeBox[total_volumes];
            VolumeCount = 0;

            VisualLevel = new VisualLevel[maxlevels];

            // VisualLevel elements are structs written in place through the array, so each one's
            // fields are set here before use.
            for (int level = 0; level < maxlevels; level++)
            {
                VisualLevel[level].Visuals = new VisualPart[levels_visuals[level]];
                VisualLevel[level].Count = 0;
                VisualLevel[level].Alpha = 1f;
            }


            for (int part = 0; part < data.Length; part++)
            {
                ModelMesh mesh = model.Meshes[part];

                // A [BV] mesh only sets BoundingVisual; if several meshes carry the tag, the last
                // one wins.
                if (data[part].boundingVisual)
                {
                    CollisionHelper.GetBoundingBox(mesh, ref transform, out BoundingVisual);
                    continue;
                }
                bool volume = data[part].volume;
                bool visual = data[part].visual;
                int level = data[part].level;

                if (volume)
                    AddVolume(mesh, part, ref transform);

                if (visual)
                {
                    VisualLevel[level].AddVisual(part, mesh.Name.Contains("[A]"));

                    // Meshes tagged [NBV] are still drawn with their level but are left out of its
                    // box, and so out of the hit test in UpdateVisuals.
                    if (!mesh.Name.Contains("[NBV]"))
                    {
                        BoundingBox bb;
                        // When the mesh was just added as a volume, its box is the last active
                        // entry, so that box is reused instead of being measured again.
                        if (volume)
                            bb = Volumes[VolumeCount - 1].BB;
                        else
                            CollisionHelper.GetBoundingBox(mesh, ref transform, out bb);

                        BoundingBoxEx.UnionEmpty(ref VisualLevel[level].BB, ref bb);
                    }
                }
            }

            if (VolumeCount > 0)
                BoundingVolume = Volumes[0].BB;

            // Merges the remaining active volumes into the first one's box.
            for (int i = 1; i < VolumeCount; i++)
                BoundingBoxEx.Union(ref BoundingVolume, ref  Volumes[i].BB);

            // If no meshes with [BV]. Bounding Visual = union of visuals level and volumes.
            if (!boundingVisual)
            {
                if (VisualLevel.Length > 0)
                    BoundingVisual = VisualLevel[0].BB;

                for (int level = 1; level < VisualLevel.Length; level++)
                    BoundingBoxEx.Union(ref BoundingVisual, ref VisualLevel[level].BB);

                // Add volume sides to bounding visual (dor items)
                if (VolumeCount > 0)
                    BoundingBoxEx.Union(ref BoundingVisual, ref  BoundingVolume);
            }
        }

        /// <summary>
        /// Builds a tree from only the meshes whose names contain meshName, using one level and
        /// arrays sized for one entry; AddVolume grows Volumes if more meshes match. Each matching
        /// visual overwrites the level box instead of merging with it, so the last match decides
        /// BoundingVisual.
        /// </summary>
        public BoundingBoxTree(Model model, string meshName, Matrix transform)
        {
            Volumes = new VolumeBox[1];
            VolumeCount = 0;

            VisualLevel = new VisualLevel[1];
            VisualLevel[0].Visuals = new VisualPart[1];
            VisualLevel[0].Count = 0;
            VisualLevel[0].Alpha = 1f;

            for (int part = 0; part < model.Meshes.Count; part++)
            {
                ModelMesh mesh = model.Meshes[part];
                string name = mesh.Name;
                if (name.Contains(meshName))
                {
                    bool volume = name.Contains("[VOL]");
                    bool visual = name.Contains("[VIS]");

                    if (!volume && !visual)
                    {
                        volume = true;
                        visual = true;
                    }

                    if (volume)
                        AddVolume(mesh, part, ref transform);

                    if (visual)
                    {
                        VisualLevel[0].AddVisual(part, name.Contains("[A]"));

                        if (volume)
                            VisualLevel[0].BB = Volumes[VolumeCount - 1].BB;
                        else
                            CollisionHelper.GetBoundingBox(mesh, ref transform, out VisualLevel[0].BB);
                    }
                }
            }

            if (VolumeCount > 0)
                BoundingVolume = Volumes[0].BB;

            if (VisualLevel.Length > 0)
                BoundingVisual = VisualLevel[0].BB;
        }

        /// <summary>
        /// Grows the array by one slot, and only when it is full; the main constructor presizes it,
        /// so no resize happens there.
        /// </summary>
        public void AddVolume(ModelMesh modelMesh, int index, ref Matrix transform)
        {
            if (VolumeCount == Volumes.Length)
                Array.Resize(ref Volumes, VolumeCount + 1);

            Volumes[VolumeCount++] = new VolumeBox(modelMesh, index, ref transform);
        }

        /// <summary>
        /// Removal does not keep order: with five active volumes, deleting index 1 moves the volume
        /// at index 4 into slot 1 and leaves four active. Only the first visual with the same mesh
        /// index, searching the levels in order, is removed with it.
        /// </summary>
        public void DeleteVolume(int index)
        {
            if (index < 0 || index >= VolumeCount)
                return;

            int meshindex = Volumes[index].MeshIndex;

            // The volume is swapped with the last active one, index 0 included.
            if (index >= 0)
            {
                VolumeBox temp = Volumes[index];
                Volumes[index] = Volumes[VolumeCount - 1];
                Volumes[VolumeCount - 1] = temp;
            }

            VolumeCount--;

            for (int level = 0; level < VisualLevel.Length; level++)
                for (int part = 0; part < VisualLevel[level].Count; part++)
                {
                    if (VisualLevel[level].Visuals[part].MeshIndex == meshindex)
                    {
                        VisualLevel[level].DeleteVisual(part);
                        return;
                    }
                }
        }

        /// <summary>
        /// The words are checked in this order, so a name containing both "Glass" and "Top" goes to
        /// level 1.
        /// </summary>
        private int GetVisualLevel(string name)
        {
            if (name.Contains("Floor") || name.Contains("Glass"))
                return 1;
            else if (name.Contains("Top"))
                return 2;
            else
                return 0;
        }

        /// <summary>
        /// Returns one more than the highest level any mesh name maps to, with a minimum of 1; for
        /// example, names at levels 0 and 2 give 3.
        /// </summary>
        private int GetNumVisualLevels(Model model)
        {
            int maxlevel = 1;

            for (int part = 0; part < model.Meshes.Count; part++)
            {
                int level = GetVisualLevel(model.Meshes[part].Name);

                if (level >= maxlevel)
                    maxlevel = level + 1;
            }
            return maxlevel;
        }

        public Vector3 GetCenterVolume(int index)
        {
            BoundingBox bb = Volumes[index].BB;
            // Midpoint of the box's two corners.
            return (bb.Min + bb.Max) * 0.5f;
        }

        /// <summary>
        /// Searches only the active volumes and returns -1 when none came from that mesh.
        /// </summary>
        public int GetVolumeBox(int meshIndex)
        {
            for (int i = 0; i < VolumeCount; i++)
                if (Volumes[i].MeshIndex == meshIndex)
                    return i;
            return -1;
        }

        /// <summary>
        /// Level 0 is not tested or faded here. When no line hits any level, maxVisual stays at the
        /// level count, so every upper level fades back in.
        /// </summary>
        public void UpdateVisuals(GameTime gameTime, Line[] lines, int lineCount)
        {
            int maxVisual = VisualLevel.Length;
            for (int i = 0; i < lineCount; i++)
            {
                Ray r = new Ray(lines[i].Position,
                lines[i].Direction);
                for (int level = 1; level < VisualLevel.Length; level++)
                {
                    if (CollisionRay.BoundingBox(ref r, lines[i].Length, ref VisualLevel[level].BB))
                    {
                        // Only the lowest level hit by each line counts, and every level at or
                        // above the lowest one hit by any line fades.
                        maxVisual = Math.Min(maxVisual, level);
                        break;
                    }
                }
            }

            for (int level = 1; level < VisualLevel.Length; level++)
            {
                if (level >= maxVisual)
                {
                    // Fading levels lose 1 alpha per second down to a floor of 0.25, so a full
                    // fade takes 0.75 s; the other levels regain alpha at the same rate up to 1.
                    if (VisualLevel[level].Alpha > 0.25f)
                    {
                        VisualLevel[level].Alpha -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                        if (VisualLevel[level].Alpha < 0.25f)
                            VisualLevel[level].Alpha = 0.25f;
                    }
                }
                else
                {
                    if (VisualLevel[level].Alpha < 1f)
                    {
                        VisualLevel[level].Alpha += (float)gameTime.ElapsedGameTime.TotalSeconds;
                        if (VisualLevel[level].Alpha > 1f)
                            VisualLevel[level].Alpha = 1f;
                    }
                }
            }
        }
    }
}
