/*
 * Base for game objects placed in the 3D world, exposing position and motion through
 * IAudioEmitter. It holds a world matrix, a bounding-box tree built from a model mesh for drawing
 * and collision, and world-space boxes taken from that tree or from a rounded position.
 * CheckCollision moves the object by speed times moveVector, slides it against other objects,
 * applies gravity, flags colliding spheres and then syncs its sphere tree. Subclasses override
 * Update, Draw and the player-over and action hooks.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XnaGame
{
  public abstract class XObject : IAudioEmitter
  {
    protected Matrix worldMatrix = Matrix.Identity;
    protected Model model;
    protected Vector3 position = Vector3.Zero;
    public bool Mobile;
    public bool Collider;
    public bool Interactive;
    public bool PlayerOver;
    public bool Enabled = true;
    public bool Opaque = true;
    public bool Occluder = true;
    public Vector3 Position
    {
      get { return position; }
    }
    public Matrix WorldMatrix
    {
      get { return worldMatrix; }
    }
    public Vector3 Forward
    {
      // Forward returns the raw move vector and Velocity scales it by speed, so both are zero
      // while moveVector is zero.
      get { return moveVector; }
    }
    public Vector3 Up
    {
      get { return Vector3.Up; }
    }
    public Vector3 Velocity
    {
      get { return speed * moveVector; }
    }
    public float speed;
    public BoundingSphereTree SphereTree;
    public BoundingBoxTree BoxTree;
    /// <summary>
    /// wsBox is the world-space bounds; wsBoxEx is that box passed through ShadowsManager.ExtendBB,
    /// and every method here that sets wsBox recomputes it.
    /// </summary>
    public BoundingBox wsBox = new BoundingBox();
    public BoundingBox wsBoxEx = new BoundingBox();

    protected Vector3 moveVector = Vector3.Zero;
    public Vector3 gVelocity = Vector3.Zero;
    /// <summary>
    /// Velocity actually achieved after sliding, in units per second, set by CheckCollision.
    /// </summary>
    public Vector3 newVelocity = Vector3.Zero;

    //======================================================================
    public void SetPosition(Vector3 position)
    {
      // Only the translation row changes, so any rotation set earlier is kept.
      this.position = position;
      worldMatrix.Translation = position;
    }
    public void CreateWsBox(float roundUnits, Vector3 boxSize)
    {
      // Snaps the position to the nearest multiple of roundUnits on each axis: roundUnits 10 and
      // position (23, 7, -14) give (20, 10, -10), and the box spans that point ± boxSize.
      // Math.Round sends halves to the even neighbour, so 2.5 becomes 2.
      Vector3 rvec = new Vector3(roundUnits);

      Vector3 v = position;
      v /= rvec;

      v.X = (float)Math.Round(v.X);
      v.Y = (float)Math.Round(v.Y);
      v.Z = (float)Math.Round(v.Z);

      v *= rvec;

      wsBox.Min = v - boxSize;
      wsBox.Max = v + boxSize;

      wsBoxEx = GameApp.Instance.ShadowsManager.ExtendBB(wsBox);
    }
    public void SetBBTree(Model model, Vector3 position, float angleY)
    {
      this.model = model;

      // CreateRotationY has zero translation, so SetPosition must come after it to place the
      // object.
      worldMatrix = Matrix.CreateRotationY(MathHelper.ToRadians(angleY));
      SetPosition(position);

      // The tree is built with the final world matrix, so its boxes are already in world space.
      BoxTree = new BoundingBoxTree(model, worldMatrix);
      wsBox = BoxTree.BoundingVisual;
      wsBoxEx = GameApp.Instance.ShadowsManager.ExtendBB(wsBox);
    }

    public void SetBBTree(Model model, String meshName, Vector3 position, float angleY)
    {
      this.model = model;

      worldMatrix = Matrix.CreateRotationY(MathHelper.ToRadians(angleY));
      SetPosition(position);

      BoxTree = new BoundingBoxTree(model, meshName, worldMatrix);
      wsBox = BoxTree.BoundingVisual;
      wsBoxEx = GameApp.Instance.ShadowsManager.ExtendBB(wsBox);
    }
    /// <summary>
    /// Requires an earlier SetBBTree, because it reuses model and the existing BoxTree and rebinds
    /// only visual 0 and volume 0 to the named mesh.
    /// </summary>
    public void UpdateBBTree(String meshName, Vector3 position, float angleY)
    {
      worldMatrix = Matrix.CreateRotationY(MathHelper.ToRadians(angleY));
      SetPosition(position);

      int index = Helper.MeshName(model, meshName);
      BoxTree.VisualLevel[0].Visuals[0].MeshIndex = index;
      BoxTree.Volumes[0].MeshIndex = index;

      CollisionHelper.ExtractDataFromModelMesh(model.Meshes[index],
                           out BoxTree.Volumes[0].Vertices,
                           out BoxTree.Volumes[0].Triangles);

      // Vertices come out in model space and are transformed in place; triangles and the box are
      // built after this, so they end up in world space.
      Vector3.Transform(BoxTree.Volumes[0].Vertices, ref worldMatrix, BoxTree.Volumes[0].Vertices);

      CollisionHelper.CreateXTriangleData(BoxTree.Volumes[0].Triangles, BoxTree.Volumes[0].Vertices);

      BoundingBoxEx.FromPoints(BoxTree.Volumes[0].Vertices, out BoxTree.Volumes[0].BB);

      // The visual and collision bounds both become the single volume's box.
      BoxTree.BoundingVisual = BoxTree.Volumes[0].BB;
      BoxTree.BoundingVolume = BoxTree.Volumes[0].BB;

      wsBox = BoxTree.BoundingVisual;
      wsBoxEx = GameApp.Instance.ShadowsManager.ExtendBB(wsBox);
    }
    protected void CheckCollision(GameTime gameTime, XObjectPool objects3D)
    {
      float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
      // Recursion depth lives in the shared CollisionManager.CData and is reset before each slide.
      CollisionManager.CData.RecursionDepth = 0;
      Vector3 oldPosition = position;

      // Example: speed 5, moveVector (1,0,0) and dt 0.02 give a displacement of (0.1,0,0).
      Vector3 vel = speed * moveVector * dt;
      position = CollisionManager.CollideAndSlide(this, position, vel, objects3D);
      // newVelocity is the distance actually moved after sliding, divided by dt; when dt is 0 it
      // stays the raw displacement.
      newVelocity = position - oldPosition;
      if (dt > 0f)
      {
        newVelocity = newVelocity / dt;
      }
      // Gravity works on the already slid position and replaces it; its movement is not part of
      // newVelocity.
      position = CollisionManager.AddGravity(this, dt, objects3D);

      // Spheres 0 and 1 are skipped, as are zero-radius spheres, and this loop only ever sets
      // Collision to true.
      for (int i = 2; i < SphereTree.Spheres.Length; i++)
      {
        if (SphereTree.Spheres[i].Radius != 0f)
        {
          if (CollisionDetection.StaticSphere(this, position + SphereTree.Spheres[i].Position, SphereTree.Spheres[i].Radius, objects3D))
          {
            SphereTree.Spheres[i].Collision = true;
          }
        }
      }

      // position changes here without any update to worldMatrix.
      SphereTree.UpdatePosition(ref position);
    }

    public void DrawVisual0(ref Matrix viewProj, int technique)
    {
      // Only the meshes listed in visual level 0 are drawn; foreach casts every effect on them to
      // XBasicEffect, so an effect of another type would throw.
      VisualLevel vl = BoxTree.VisualLevel[0];
      for (int i = 0; i < vl.Count; i++)
      {
        ModelMesh mesh = model.Meshes[vl.Visuals[i].MeshIndex];
        foreach (XBasicEffect e in mesh.Effects)
        {
          e.SetTechnique(ref worldMatrix, ref viewProj, technique);
        }
        mesh.Draw();
      }
    }
    //----------------------------------------------------------------------
    public virtual bool OnPlayerOver(XObject player)
    {
      // By default the object accepts the player and records it; ResetPlayerOver clears the flag.
      PlayerOver = true;
      return true;
    }
    public virtual void ResetPlayerOver()
    {
      PlayerOver = false;
    }
    public virtual void Action(int playerIndex)
    {
    }
    //======================================================================
    public virtual bool Update(GameTime gameTime, XObjectPool objects3D) { return false; }
    public virtual void Draw(ref Matrix viewProj, int technique) { }
    public virtual void DrawOpaqueParts(ref Matrix viewProj, int technique) { }
    public virtual void DrawTransparentParts(ref Matrix viewProj, int technique) { }
  }
}
