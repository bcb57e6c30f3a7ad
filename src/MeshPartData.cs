/*
 * Value type holding four settings for a mesh part: the volume, visual and boundingVisual flags
 * and an integer level, all set together by the constructor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;

namespace XnaGame
{
    public struct MeshPartData
    {
        public bool volume;
        public bool visual;
        public bool boundingVisual;
        public int level;

        public MeshPartData(bool volume, bool visual, bool boundingVisual, int level)
        {
            this.volume = volume;
            this.visual = visual;
            this.boundingVisual = boundingVisual;
            this.level = level;
        }
    }
}
