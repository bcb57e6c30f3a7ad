/*
 * Provides two textured quad renderers. DecalSystem keeps a fixed array of decals as a ring
 * buffer: AddDecal writes the newest one at lastActive, Update ages every live decal and retires
 * the old ones once they pass 30 seconds, and Draw fades each one out linearly over that lifetime.
 * QuadDrawer draws a single alpha-tested quad in the XY or XZ plane with a caller-supplied
 * texture, colour, alpha and matrices.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XnaGame
{
  public struct Decal
  {
    /// <summary>
    /// World places and sizes the unit quad, and Time is the decal's age in seconds.
    /// </summary>
    public Matrix World;
    public Single Time;

    public void Initialize(Matrix world)
    {
      this.World = world;
      this.Time = 0;
    }
  }
  public class DecalSystem
  {
    const Single LifeTime = 30;

    /// <summary>
    /// Live decals run backwards from lastActive (newest) to just after lastFree (oldest); the slot
    /// at lastFree is never drawn, so at most maxDecals - 1 decals are live.
    /// </summary>
    Decal[] decals;

    Int32 lastFree;
    int lastActive;

    GraphicsDevice graphicsDevice;
    AlphaTestEffect effect;
    VertexPositionTexture[] vertices;

    public DecalSystem(GraphicsDevice device, Int32 maxDecals)
    {
      graphicsDevice = device;
      // initialize decals
      decals = new Decal[maxDecals];
      // Equal indices mean the buffer is empty.
      this.lastFree = maxDecals - 1;
      this.lastActive = maxDecals - 1;

      for (int i = 0; i < decals.Length; i++)
        decals[i] = new Decal();

      // load effect for rendering
      effect = new AlphaTestEffect(device);

      // create quad spanning from -1 to 1 in xy-plane
      vertices = new VertexPositionTexture[4];
      // In triangle-strip order the vertices form triangles 0-1-2 and 1-2-3, covering -1..1; u
      // runs opposite to x and v opposite to y.
      vertices[0].Position = new Vector3(1, 1, 0);
      vertices[0].TextureCoordinate = new Vector2(0, 0);
      vertices[1].Position = new Vector3(-1, 1, 0);
      vertices[1].TextureCoordinate = new Vector2(1, 0);
      vertices[2].Position = new Vector3(1, -1, 0);
      vertices[2].TextureCoordinate = new Vector2(0, 1);
      vertices[3].Position = new Vector3(-1, -1, 0);
      vertices[3].TextureCoordinate = new Vector2(1, 1);
    }

    public void Reset()
    {
      // Empties the live range at once; the old data stays in the array until later adds overwrite
      // it.
      this.lastFree = decals.Length - 1;
      this.lastActive = decals.Length - 1;
    }
    /// <summary>
    /// When full, adding a decal overwrites the oldest one: on reaching lastFree, lastFree moves
    /// on past the oldest.
    /// </summary>
    public void AddDecal(Matrix world)
    {
      // move lastActive forwards in ring buffer
      lastActive++;
      // Example with 4 slots starting at 3/3: three adds fill slots 0, 1 and 2, and the fourth
      // moves lastActive to 3, which meets lastFree, so lastFree steps to 0 and the decal in slot
      // 0 drops out.
      if (lastActive == decals.Length) lastActive = 0;
      if (lastActive == lastFree && ++lastFree == decals.Length) lastFree = 0;

      // add new decal
      decals[lastActive].Initialize(world);
    }
    public void Update(GameTime gameTime)
    {
      float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
      // Walks from newest to oldest, and age grows toward the tail, so the first decal found at or
      // past LifeTime is the newest expired one; moving lastFree onto it drops that decal and
      // every older one in one step.
      int current = lastActive;
      while (current != lastFree)
      {
        if (decals[current].Time < LifeTime)
          decals[current].Time += elapsedTime;
        else
        {
          lastFree = current;
          break;
        }

        current--;
        if (current < 0) current = decals.Length - 1;
      }
    }
    public void Draw(ref Matrix view, ref Matrix projection)
    {
      // draw each active decal
      effect.Texture = GameApp.Instance.Res.Decal[0];
      effect.View = view;
      effect.Projection = projection;
      int current = lastActive;
      while (current != lastFree)
      {
        // Linear fade: age 0 gives alpha 1, 15 s gives 0.5 and 30 s gives 0.
        effect.Alpha = 1 - decals[current].Time / LifeTime;
        effect.World = decals[current].World;
        // Apply must follow the parameter changes so each decal is drawn with its own world matrix
        // and alpha.
        effect.CurrentTechnique.Passes[0].Apply();

        graphicsDevice.DrawUserPrimitives<VertexPositionTexture>(PrimitiveType.TriangleStrip, vertices, 0, 2);

        current--;
        if (current < 0) current = decals.Length - 1;
      }
    }
  }

  public class QuadDrawer
  {
    GraphicsDevice graphicsDevice;
    AlphaTestEffect effect;
    VertexPositionTexture[] vertices;
    const float textureRepeats = 1;      // textura se opakuje

    public QuadDrawer(GraphicsDevice device, QuadOrientation orientation)
    {
      graphicsDevice = device;

      // load effect for rendering
      effect = new AlphaTestEffect(device);
      // Pixels whose alpha is not above 64 (of 255) are discarded, so soft texture edges are cut
      // off instead of blended.
      effect.AlphaFunction = CompareFunction.Greater;
      effect.ReferenceAlpha = 64;

      vertices = new VertexPositionTexture[4];

      // fill verex positions
      if (orientation == QuadOrientation.Vertical)      // planes XY
      {
        // The vertical quad lies in the XY plane, facing along Z.
        vertices[0].Position = new Vector3(1, 1, 0);
        vertices[1].Position = new Vector3(-1, 1, 0);
        vertices[2].Position = new Vector3(1, -1, 0);
        vertices[3].Position = new Vector3(-1, -1, 0);
      }
      else if (orientation == QuadOrientation.Horizontal) // planes XZ
      {
        // The horizontal quad lies flat in the XZ plane.
        vertices[0].Position = new Vector3(1, 0, 1);
        vertices[1].Position = new Vector3(-1, 0, 1);
        vertices[2].Position = new Vector3(1, 0, -1);
        vertices[3].Position = new Vector3(-1, 0, -1);
      }

      // fill tex coords
      vertices[0].TextureCoordinate = new Vector2(0, 0);
      // With textureRepeats at 1 the texture maps once across the quad, with u going from 0 at +X
      // to 1 at -X.
      vertices[1].TextureCoordinate = new Vector2(textureRepeats, 0);
      vertices[2].TextureCoordinate = new Vector2(0, textureRepeats);
      vertices[3].TextureCoordinate = new Vector2(textureRepeats, textureRepeats);
    }
    public void Draw(Texture2D texture, Color color, float alpha, Matrix world, Matrix view, Matrix projection)
    {
      // Only the RGB of color is used as DiffuseColor; transparency comes from the separate alpha
      // argument.
      Vector3 diffColor = color.ToVector3();

      effect.Texture = texture;
      effect.DiffuseColor = diffColor;
      effect.Alpha = alpha;
      effect.World = world;
      effect.View = view;
      effect.Projection = projection;

      effect.CurrentTechnique.Passes[0].Apply();
      // Four vertices give two triangles, and the array is sent on every call without a vertex
      // buffer.
      graphicsDevice.DrawUserPrimitives<VertexPositionTexture>(PrimitiveType.TriangleStrip, vertices, 0, 2);
    }
  }
}
