/*
 * Defines a vertex with a position, a normal and two sets of texture coordinates, so a mesh can
 * sample two textures. The matching VertexDeclaration is built once in the static constructor and
 * returned through IVertexType. Its byte offsets 0, 12, 24 and 32 follow the field order and sizes
 * (Vector3 is 12 bytes, Vector2 is 8), for a 40-byte stride.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XnaGame
{
    public struct VertexPositionNormalTexture2 : IVertexType
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Vector2 TextureCoordinate;
        public Vector2 TextureCoordinate2;

        /// <summary>
        /// Shared by every instance and built by the static constructor before first use.
        /// </summary>
        public static readonly VertexDeclaration VertexDeclaration;

        public VertexPositionNormalTexture2(Vector3 position, Vector3 normal,
                                        Vector2 textureCoordinate, Vector2 textureCoordinate2)
        {
            Position = position;
            Normal = normal;
            TextureCoordinate = textureCoordinate;
            TextureCoordinate2 = textureCoordinate2;
        }

        /// <summary>
        /// Explicit interface implementation that graphics calls use to read the layout from the
        /// vertex type.
        /// </summary>
        VertexDeclaration IVertexType.VertexDeclaration
        {
            get { return VertexDeclaration; }
        }

        static VertexPositionNormalTexture2()
        {
            // Usage index 0 and 1 tell the two texture coordinate sets apart. Reordering the
            // struct fields requires matching offsets here.
            VertexElement[] elements = new VertexElement[] 
	                                    {
		                                    new VertexElement(0,VertexElementFormat.Vector3, VertexElementUsage.Position,0),
		                                    new VertexElement(12,VertexElementFormat.Vector3, VertexElementUsage.Normal,0),
		                                    new VertexElement(24,VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate,0),
                                            new VertexElement(32,VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate,1)
	                                    };
            VertexDeclaration = new VertexDeclaration(elements);
        }
    }
}
