/*
 * A perspective camera that holds its eye, target and up vectors together with the view matrix,
 * the projection matrix and their product. Initialize sets all of them. After that, UpdateFrustum
 * refreshes the view and the product from the public vectors but keeps the projection.
 * CalculateFrustum builds a culling volume that uses other clip distances.
 */
using Microsoft.Xna.Framework;

namespace XnaGame {
    public class CameraBase {
        public Vector3 Position;                     // Position of the camera
        public Vector3 LookAt;                       // LookAt of the Camera
        public Vector3 Up;                           // Up Vector of the Camera
        public Matrix  View;                         // View Matrix of the camera
        public Matrix  Projection;                   // Projection of the matrix
        public Matrix  FrustumMatrix;                // Combined View and Projection

        public float AspectRatio {
            get;
            protected set;
        }
        public float FieldOfView {
            get;
            protected set;
        }
        public float NearPlaneDistance {
            get;
            protected set;
        }
        public float FarPlaneDistance {
            get;
            protected set;
        }
        
        /// <summary>
        /// Leaves every matrix and property at zero, so Initialize must run before the camera is
        /// used.
        /// </summary>
        public CameraBase() {
        }

        public CameraBase(float nearPlane, float farPlane, float aspectRatio) {
            Initialize(Vector3.Zero, Vector3.Zero, Vector3.Up, 45.0f, 
                       aspectRatio, nearPlane, farPlane);
        }

        public CameraBase(Vector3 position, Vector3 lookAt, Vector3 up, float nearPlane, float farPlane, float aspectRatio) {
            Initialize(position, lookAt, up, 45.0f, 
                       aspectRatio, nearPlane, farPlane);
        }

        /// <summary>
        /// fieldOfView is given in degrees and stored in radians; the constructors pass 45, which
        /// becomes about 0.785. FrustumMatrix is View times Projection, so a point is moved into
        /// view space before it is projected.
        /// </summary>
        public void Initialize(Vector3 position, Vector3 lookAt, Vector3 up,
                               float fieldOfView, float aspectRatio, 
                               float nearPlane, float farPlane) 
        {
            Position           = position;
            LookAt             = lookAt;
            Up                 = up;
            NearPlaneDistance  = nearPlane;
            FarPlaneDistance   = farPlane;
            FieldOfView        = MathHelper.ToRadians(fieldOfView);
            AspectRatio        = aspectRatio;

            Matrix.CreateLookAt(ref Position, ref LookAt, ref Up, out View);
            Matrix.CreatePerspectiveFieldOfView(FieldOfView, AspectRatio, 
                        NearPlaneDistance, FarPlaneDistance, out Projection);
            Matrix.Multiply(ref View, ref Projection, out FrustumMatrix);
        }

        /// <summary>
        /// Call this after changing Position, LookAt or Up. The projection is not rebuilt, so the
        /// clip distances and aspect ratio set by Initialize stay as they were.
        /// </summary>
        protected void UpdateFrustum() {
            Matrix.CreateLookAt(ref Position, ref LookAt, ref Up, out View);
            Matrix.Multiply(ref View, ref Projection, out FrustumMatrix);
        }


        /// <summary>
        /// Uses the current View, so the result is only as recent as the last view update. The
        /// stored Projection is left untouched.
        /// </summary>
        public BoundingFrustum CalculateFrustum(float nearPlane, float farPlane) {
            Matrix p = Matrix.CreatePerspectiveFieldOfView(FieldOfView, AspectRatio, 
                                                           nearPlane, farPlane);
            return new BoundingFrustum(View * p);
        }
    }
}
