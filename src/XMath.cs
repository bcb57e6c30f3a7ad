using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XnaGame
{
    class XMath
    {
        /// <summary>
        /// Project a 3D point into the 2D screen.
        /// </summary>
        public static void Point3DToScreen2D(ref Vector3 point, ref Matrix viewproj, out Vector2 point2D)
        {
            // The output is in pixels, with (0,0) at the top left of the viewport.
            float halfScreenWidth, halfScreenHeight;

            //Transform world->view->clip space using viewproj matrix
             
            Vector4 vec4 = new Vector4(point, 1f);
            
            Viewport viewport = GameApp.Instance.GraphicsDevice.Viewport;
            
            // The width is halved in integer maths, so an odd width loses half a pixel.
            halfScreenWidth = viewport.Width / 2;
            halfScreenHeight = GameApp.Instance.GraphicsDevice.Viewport.Height / 2;

            Vector4.Transform(ref vec4, ref viewproj, out vec4);

            // The divide is skipped when W is 0, to avoid dividing by zero; the unscaled X and Y
            // are then used.
            if (vec4.W != 0)
            {
                vec4.X /= vec4.W;
                vec4.Y /= vec4.W;
                vec4.Z /= vec4.W;
            }

            vec4.W = 1f;

            // Convert the resulting clip-space coordinate to UI space.  For the math to work
            // out, we need X and Y to be in the range [-1, +1] and Z in the range [0, 1].

            point2D.X = vec4.X * halfScreenWidth + halfScreenWidth;
            // Y is negated because clip-space Y points up and screen Y points down. For example, X
            // -1 maps to pixel 0 and X +1 maps to the full width.
            point2D.Y = -vec4.Y * halfScreenHeight + halfScreenHeight;
        }

        public static Vector2 Point3DToScreen2D(Vector3 point, ref Matrix viewproj)
        {
            float halfScreenWidth, halfScreenHeight;

            //Transform world->view->clip space using viewproj matrix
            Vector4 vec4 = new Vector4(point, 1f);
            
            Viewport viewport = GameApp.Instance.GraphicsDevice.Viewport;
            
            halfScreenWidth = viewport.Width / 2;
            halfScreenHeight = GameApp.Instance.GraphicsDevice.Viewport.Height / 2;

            vec4 = Vector4.Transform(vec4, viewproj);
            vec4 /= vec4.W;

            // Convert the clip-space coordinate to UI space
            return new Vector2(vec4.X * halfScreenWidth + halfScreenWidth,
                               -vec4.Y * halfScreenHeight + halfScreenHeight);
        }


        public Ray CalculateCursorRay(Vector2 position, Matrix projectionMatrix, Matrix viewMatrix)
        {
            // create 2 positions in screenspace using the cursor position. 0 is as
            // close as possible to the camera, 1 is as far away as possible.
            Vector3 nearSource = new Vector3(position, 0);
            Vector3 farSource = new Vector3(position, 1);

            // use Viewport.Unproject to tell what those two screen space positions
            // would be in world space. we'll need the projection matrix and view
            // matrix, which are passed in as parameters. We also need a world
            // matrix, which can just be identity.
            Vector3 nearPoint;
            Vector3 farPoint;
            Viewport viewport = GameApp.Instance.GraphicsDevice.Viewport;
            
            nearPoint = viewport.Unproject(nearSource, projectionMatrix, viewMatrix, Matrix.Identity);
            farPoint = GameApp.Instance.GraphicsDevice.Viewport.Unproject(farSource, projectionMatrix, viewMatrix, Matrix.Identity);


            // find the direction vector that goes from the nearPoint to the farPoint
            // and normalize it....
            Vector3 direction;
            direction = farPoint - nearPoint;
            direction.Normalize();

            // and then create a new ray using nearPoint as the source.
            return new Ray(nearPoint, direction);
        }

        /// <summary>
        /// Returns the pixel distance to the nearest screen edge. The value is negative when the
        /// point lies outside the viewport.
        /// </summary>
        public static int MinDistanceScreenBorders(Vector2 point)
        {
            int screenWidth, screenHeight;
            int left, top;
            int minLR, minTD;

            Viewport viewport = GameApp.Instance.GraphicsDevice.Viewport;
            
            screenWidth = viewport.Width;
            screenHeight = GameApp.Instance.GraphicsDevice.Viewport.Height;

            left = (int)point.X;
            top = (int)point.Y;

            minLR = Math.Min(left, screenWidth - left);
            minTD = Math.Min(top, screenHeight - top);

            return Math.Min(minLR, minTD);
        }

        // get position and angle (plane x-z)
        public static int ScreenBorderIntersection(ref Vector2 P0, ref Vector2 P1, out Vector3 point2D)
        {
            float left, right, top, bottom;
            float m, f, angle;

            Viewport viewport = GameApp.Instance.GraphicsDevice.Viewport;

            right = viewport.Width;
            left = 0;

            bottom = GameApp.Instance.GraphicsDevice.Viewport.Height;
            top = 0; 

            // Vertical lines skip this branch, so the slope is never divided by zero. Horizontal
            // lines skip the next one for the same reason.
            if (P0.X != P1.X)
            {
                m = (P1.Y - P0.Y) / (P1.X - P0.X);
                if (P1.X < P0.X)
                {
                    f = (left - P0.X) * m + P0.Y;
                    // A side-edge hit only counts if it lies within the screen height. Otherwise
                    // the top and bottom edges are tried next.
                    if (f >= top && f <= bottom)
                    {
                        angle = (float)Math.Atan(m);
                        point2D = new Vector3(left, f, angle);
                        return 0;
                    }
                }
                if (P1.X > P0.X)
                {
                    f = (right - P0.X) * m + P0.Y;
                    if (f >= top && f <= bottom)
                    {
                        angle = MathHelper.WrapAngle((float)Math.Atan(m) + MathHelper.Pi);
                        point2D = new Vector3(right, f, angle);
                        return 2;
                    }
                }
            }
            if (P0.Y != P1.Y)
            {
                m = (P1.X - P0.X) / (P1.Y - P0.Y);
                if (P1.Y < P0.Y)
                {
                    f = (top - P0.Y) * m + P0.X;
                    if (f >= left && f <= right)
                    {
                        angle = MathHelper.WrapAngle(MathHelper.PiOver2 - (float)Math.Atan(m));
                        point2D = new Vector3(f, top, angle);
                        return 1;
                    }
                }
                if (P1.Y > P0.Y)
                {
                    f = (bottom - P0.Y) * m + P0.X;
                    if (f >= left && f <= right)
                    {
                        angle = MathHelper.WrapAngle(MathHelper.PiOver2 - (float)Math.Atan(m) + MathHelper.Pi);
                        point2D = new Vector3(f, bottom, angle);
                        return 3;
                    }
                }
            }
            point2D = Vector3.Zero;
            return -1;
        }

        /// <summary>
        /// Atan2 of X over Z, turned by half a turn. For example, direction (0,0,1) gives -Pi.
        /// </summary>
        public static float VectorYaw(Vector3 dir)
        {
            float angle = (float)Math.Atan2(dir.X, dir.Z);
            if (dir.X < 0f)
            {
                angle = MathHelper.Pi + angle;
            }
            else
            {
                angle = -MathHelper.Pi + angle;
            }
            return angle;
        }

        public static float VectorAnglePlaneH(Vector3 dir)
        {
            float length = dir.Length();

            // A zero vector returns 0 instead of dividing by zero.
            if (length == 0) return 0f;

            // Elevation from the horizontal plane, from -Pi/2 to +Pi/2.
            float f = (float)Math.Asin(dir.Y / length);
            
            return f;
        }

        public static float VectorsAngle(Vector3 v0, Vector3 v1)
        {
            float f = Vector3.Dot(v0, v1);
            float len = v0.Length() * v1.Length();
            // If either vector has zero length, the raw dot product is passed to Acos. Rounding can
            // take the cosine just past ±1, so it is clamped.
            if (len != 0f)
            {
                f /= len;
            }
            return (float)Math.Acos(MathHelper.Clamp(f, -1f, 1f));
        }

        public static float VectorsAngle(ref Vector2 v0, ref Vector2 v1)
        {
            float f = Vector2.Dot(v0, v1);

            float len = v0.Length() * v1.Length();

            if (len != 0f)
            {
                f /= len;
            }
            return (float)Math.Acos(MathHelper.Clamp(f, -1f, 1f));
        }
    }
}
