#region Using Statements
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace XnaGame
{
	/// <summary>
	/// Fits one square sun shadow map to the visible objects each frame and draws the scene in the
	/// order of the object pool.
	/// </summary>
	public class ShadowsManager
	{
		// Shadow Map Shine Fix

		public const float DELTAZ = 1000;
		/// <summary>
		/// Direction from the ground toward the sun, (-1, 2, 2)/3; the light view looks along its
		/// negation.
		/// </summary>
		public static Vector3 SunLightDirection = Vector3.Normalize(new Vector3(-1, 2, 2));
		public static Vector3 SunLightColor = new Vector3(0.7f, 0.6f, 0.5f);
		public static Vector3 AmbientLightColor = new Vector3(0.8f, 0.8f, 0.8f);

		int WidthHeight;
		public RenderTarget2D SMTexture { get; protected set; }
		bool DrawShadows = true;
		public Matrix LightViewProjection = Matrix.Identity;

		Vector3 LightDirection = Vector3.Zero;
		Matrix LightRotation = Matrix.Identity;
		Matrix InvertLightRotation = Matrix.Identity;
		Vector3 LightProj = Vector3.Zero;
		float LightTheta;

		BoundingFrustum Frustum = new BoundingFrustum(Matrix.Identity);
		Vector3[] iCorners = new Vector3[8];

		public ShadowsManager(GraphicsDevice gd, int widthHeight)
		{
			WidthHeight = widthHeight;

			// Single-channel float target for light depth, with its own 24-bit depth buffer.
			SMTexture = new RenderTarget2D(gd, widthHeight, widthHeight, false,
				SurfaceFormat.Single, DepthFormat.Depth24);

			LightDirection = SunLightDirection;

			LightRotation = Matrix.CreateLookAt(Vector3.Zero, -LightDirection, Vector3.Up);
			InvertLightRotation = Matrix.Invert(LightRotation);

			// Horizontal component of the light direction, (-1, 0, 2)/3 with length about 0.745,
			// so LightTheta is the sun elevation, acos(0.745), about 0.73 rad.
			LightProj = Vector3.Cross(Vector3.Cross(Vector3.Up, -LightDirection), Vector3.Up);
			LightTheta = (float)Math.Acos(LightProj.Length() / LightDirection.Length());

			ResetTexture(gd);
		}

		public void ResetTexture(GraphicsDevice gd)
		{
			// Reset
			gd.SetRenderTarget(SMTexture);
			// White is the clear value, so texels where nothing is drawn hold the largest depth.
			gd.Clear(Color.White);
			gd.SetRenderTarget(null);
		}

		void CreateAABB(Vector3[] corners, ref Matrix transform, out BoundingBox bb)
		{
			// Overwrites the input corners, so iCorners holds transformed values after the call.
			Vector3.Transform(corners, ref transform, corners);

			// First corner
			bb.Min = corners[0];
			bb.Max = corners[0];

			for (int i = 1; i < corners.Length; ++i)
			{
				if (corners[i].X < bb.Min.X)
					bb.Min.X = corners[i].X;
				if (corners[i].Y < bb.Min.Y)
					bb.Min.Y = corners[i].Y;
				if (corners[i].Z < bb.Min.Z)
					bb.Min.Z = corners[i].Z;

				if (corners[i].X > bb.Max.X)
					bb.Max.X = corners[i].X;
				if (corners[i].Y > bb.Max.Y)
					bb.Max.Y = corners[i].Y;
				if (corners[i].Z > bb.Max.Z)
					bb.Max.Z = corners[i].Z;
			}
		}

		/// <summary>
		/// Snaps the box outward to multiples of rvalue so that small camera moves keep the box,
		/// and the texel grid, the same.
		/// </summary>
		void RoundBB(ref BoundingBox bbox, float rvalue)
		{
			Vector3 divisor = new Vector3(rvalue);

			bbox.Min = bbox.Min / divisor;
			bbox.Max = bbox.Max / divisor;

			// With rvalue 100, Min.X 237 becomes 200 and Max.X 412 becomes 500.
			bbox.Min.X = (float)Math.Floor(bbox.Min.X);
			bbox.Min.Y = (float)Math.Floor(bbox.Min.Y);
			bbox.Min.Z = (float)Math.Floor(bbox.Min.Z);

			bbox.Max.X = (float)Math.Ceiling(bbox.Max.X);
			bbox.Max.Y = (float)Math.Ceiling(bbox.Max.Y);
			bbox.Max.Z = (float)Math.Ceiling(bbox.Max.Z);

			bbox.Min = bbox.Min * divisor;
			bbox.Max = bbox.Max * divisor;
		}

		/// <summary>
		/// Stretches the box along the ground away from the sun by the shadow length of its top,
		/// plus 100, and merges the result with the original.
		/// </summary>
		public BoundingBox ExtendBB(BoundingBox bbox)
		{
			// The shadow of a height h reaches h / tan(elevation) across the ground, about 1.11 h
			// for this sun.
			float dy = bbox.Max.Y / (float)Math.Tan(LightTheta);
			dy += 100;

			Vector3 voffset = LightProj * dy;
			BoundingBox bbox2 = new BoundingBox(bbox.Min + voffset, bbox.Max + voffset);

			return BoundingBox.CreateMerged(bbox, bbox2);
		}

		protected void CalculateLightMatrix(BoundingFrustum frustum, XObjectPool objects3D)
		{
			BoundingBox shadowbb = new BoundingBox();
			BoundingBox occluderbb = new BoundingBox();

			bool shadowBBinit = false;
			bool occluderBBinit = false;

			bool isInFrustum;
			bool isOccluder;

			// Mobiles occupy indices 0 to MobileCount-1, the player sits at MobileCount and static
			// objects follow, so the pool order fixes what each loop covers.
			for (int i = 0; i < objects3D.MobileCount; i++)
			{
				if (objects3D.Item[i] == null)
				{
					objects3D.Render[i] = false;
					continue;
				}

				XObject obj3D = objects3D.Item[i];
				
				frustum.Intersects(ref obj3D.wsBoxEx, out isInFrustum);
				// Render flags are set here for use by the draw passes later in the same frame.
				objects3D.Render[i] = isInFrustum;

				if (!isInFrustum)
					continue;

				BoundingBox bbox = new BoundingBox();
				obj3D.wsBox.GetCorners(iCorners);
				CreateAABB(iCorners, ref LightRotation, out bbox);

				if (shadowBBinit)
				{
					BoundingBoxEx.Union(ref shadowbb, ref bbox);
				}
				else
				{
					shadowbb = bbox;
					shadowBBinit = true;
				}

				if (obj3D.Occluder)
				{
					if (occluderBBinit)
					{
						BoundingBoxEx.Union(ref occluderbb, ref bbox);
					}
					else
					{
						occluderbb = bbox;
						occluderBBinit = true;
					}
				}
			}

			// Player!
			objects3D.Render[objects3D.MobileCount] = true;

			// No Occluders
			for (int i = objects3D.MobileCount + 1; i < objects3D.Count; i++)
			{
				XObject obj3D = objects3D.Item[i];

				frustum.Intersects(ref obj3D.wsBoxEx, out isInFrustum);
				objects3D.Render[i] = isInFrustum;

				if (!isInFrustum)
					continue;

				isOccluder = obj3D.Occluder;

				BoundingBox bbox = new BoundingBox();
				obj3D.wsBox.GetCorners(iCorners);
				CreateAABB(iCorners, ref LightRotation, out bbox);

				if (shadowBBinit)
				{
					BoundingBoxEx.Union(ref shadowbb, ref bbox);
				}
				else
				{
					shadowbb = bbox;
					shadowBBinit = true;
				}

				if (isOccluder)
				{
					// Fisrt time
					if (occluderBBinit)
					{
						BoundingBoxEx.Union(ref occluderbb, ref bbox);
					}
					else
					{
						occluderbb = bbox;
						occluderBBinit = true;
					}
				}
			}


			// Combine the shadow casting bounding box with the view frustum
			BoundingBox fbox = new BoundingBox();
			frustum.GetCorners(iCorners);
			CreateAABB(iCorners, ref LightRotation, out fbox);

			BoundingBox bbox2 = new BoundingBox();

			// In X and Y the map covers only the overlap of occluders, visible objects and the
			// camera frustum.
			bbox2.Min.X = MathHelper.Max(MathHelper.Max(occluderbb.Min.X, shadowbb.Min.X), fbox.Min.X);
			bbox2.Max.X = MathHelper.Min(MathHelper.Min(occluderbb.Max.X, shadowbb.Max.X), fbox.Max.X);

			bbox2.Min.Y = MathHelper.Max(MathHelper.Max(occluderbb.Min.Y, shadowbb.Min.Y), fbox.Min.Y);
			bbox2.Max.Y = MathHelper.Min(MathHelper.Min(occluderbb.Max.Y, shadowbb.Max.Y), fbox.Max.Y);

			// The near side comes from occluders or the frustum, whichever is nearer, so casters
			// outside the view still throw shadows into it.
			bbox2.Min.Z = MathHelper.Min(occluderbb.Min.Z, fbox.Min.Z);

			#region Method with DELTAZ
			// Pixel overflow on borders
			bbox2.Max.Z = MathHelper.Min(shadowbb.Max.Z, fbox.Max.Z) + DELTAZ;
			#endregion

			// Round it to cover cracking
			RoundBB(ref bbox2, 100);

			// Create the crop matrix
			Vector3 diag = bbox2.Max - bbox2.Min;
			Vector3 center = bbox2.Min + diag * 0.5f;
			// The eye is put at the middle of the near face, so the projection depth range starts
			// at it.
			center.Z = bbox2.Min.Z;

			Vector3.Transform(ref center, ref InvertLightRotation, out center);

			// Its the center of the top face of the box
			Matrix view = Matrix.CreateLookAt(center, center - LightDirection, Vector3.Up);

			Matrix proj;
			// The depth range is symmetric, from -diag.Z to diag.Z, around the eye at the near
			// face, so the whole box depth fits.
			Matrix.CreateOrthographic(diag.X, diag.Y, -diag.Z, diag.Z, out proj);

			Matrix.Multiply(ref view, ref proj, out LightViewProjection);
		}

		public void DrawShadowMapToScreen(SpriteBatch spriteBatch, GraphicsDevice gd)
		{
			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque,
				SamplerState.PointClamp, null, null);

			// Debug overlay drawn at a fixed screen position of 1024 by 0, at 256 pixels square.
			spriteBatch.Draw(SMTexture, new Rectangle(1024, 0, 256, 256), Color.White);
			spriteBatch.End();
		}

		/// <summary>
		/// Must run before CreateShadowMaps and the render passes, because it sets
		/// LightViewProjection and the Render flags they read.
		/// </summary>
		public void InitFrame(CameraBase camera, XObjectPool objects3D)
		{
			// Shadow Map
			Frustum.Matrix = camera.FrustumMatrix;
			CalculateLightMatrix(Frustum, objects3D);
		}

		public void CreateShadowMaps(GraphicsDevice gd, XObjectPool objects3D)
		{
			// The states are set even when shadows are off, so the following passes always start
			// from opaque blending with depth testing.
			gd.BlendState = BlendState.Opaque;
			gd.DepthStencilState = DepthStencilState.Default;

			if (!DrawShadows)
				return;

			// The render target is left bound here; the caller has to restore the back buffer.
			gd.SetRenderTarget(SMTexture);
			gd.Clear(Color.White);

			// No occluders
			for (int i = objects3D.MobileCount + 1; i < objects3D.Count; i++)
			{
				if (!objects3D.Render[i])
					continue;

				// Opaque objects draw their whole visual; the others draw only their opaque parts
				// into the depth map.
				if (objects3D.Item[i].Opaque)
				{
					objects3D.Item[i].DrawVisual0(ref LightViewProjection, 0);
				}
				else
				{
					objects3D.Item[i].DrawOpaqueParts(ref LightViewProjection, 0);
				}
			}

			// Mobiles
			for (int i = 0; i < objects3D.MobileCount; i++)
			{
				if (!objects3D.Render[i])
					continue;

				objects3D.Item[i].Draw(ref LightViewProjection, 0);
			}
		}

		public void RenderOpaqueParts(GraphicsDevice gd, CameraBase camera, XObjectPool objects3D)
		{
			// Player
			objects3D.Item[objects3D.MobileCount].Draw(ref camera.FrustumMatrix, 1);

			// No Occluders
			for (int i = objects3D.MobileCount + 1; i < objects3D.Count; i++)
			{
				if (!objects3D.Render[i])
					continue;

				if (objects3D.Item[i].Opaque)
				{
					objects3D.Item[i].DrawVisual0(ref camera.FrustumMatrix, 1);
				}
				else
				{
					objects3D.Item[i].DrawOpaqueParts(ref camera.FrustumMatrix, 1);
				}
			}

			// Mobiles
			for (int i = 0; i < objects3D.MobileCount; i++)
			{
				if (!objects3D.Render[i])
					continue;

				objects3D.Item[i].Draw(ref camera.FrustumMatrix, 1);
			}
		}

		public void RenderTransparentParts(GraphicsDevice gd, CameraBase camera, XObjectPool objects3D)
		{
			gd.BlendState = BlendState.AlphaBlend;

			int first = objects3D.MobileCount + 1;
			// Only the building range right after the player gets a transparent pass, so buildings
			// have to be stored first among the static objects.
			int last = first + objects3D.Buildings;

			for (int i = first; i < last; i++)
			{
				if (!objects3D.Render[i])
					continue;

				objects3D.Item[i].DrawTransparentParts(ref camera.FrustumMatrix, 1);
			}
		}
	}
}
