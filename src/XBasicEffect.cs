/*
 * Wraps a compiled Effect as an XEffect and loads it from content. The reader reads, in order, an
 * effect reference, a diffuse colour, a texture count and, when that count is positive, one
 * texture reference, then applies the default parameters.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;
using XLibrary.Graphics;

using XLibrary;

namespace XnaGame
{
    public class XBasicEffect : XEffect 
    {
        public XBasicEffect(Effect effect)
            : base(effect)
        {
        }
    }

    public class XBasicMaterialContentTypeReader : ContentTypeReader<XBasicEffect>
    {
        protected override XBasicEffect Read(ContentReader input, XBasicEffect existingInstance)
        {
            Effect effect = input.ReadExternalReference<Effect>();

            IGraphicsDeviceService service = (IGraphicsDeviceService)input.ContentManager.ServiceProvider.GetService(typeof(IGraphicsDeviceService));

            XBasicEffect material = new XBasicEffect(effect);

            material.DiffuseColor = input.ReadVector3();

            // Only the first texture is read; the count just decides whether a reference follows.
            int numTex = input.ReadInt32();

            if (numTex > 0)
            {
                material.Texture = input.ReadExternalReference<Texture2D>();
            }

            // Texture is never left null: a material without one gets the shared NullTexture
            // before SetDefaultParams runs.
            if ( material.Texture == null )
                material.Texture = GameApp.Instance.Res.NullTexture;

            material.SetDefaultParams();

            return material;
        }
    }
}
