using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XnaGame
{
    public class CollisionHelper
    {
        #region Terrain Collision Helper Functions

        /// <summary>
        /// Determinants with a smaller magnitude are treated as a ray running parallel to the
        /// triangle.
        /// </summary>
        private const float EPSILON = 1e-20f;

        /// <summary>
        /// Reads only the Vector3 positions of a mesh part, moves them by xform and appends them to
        /// vertices. Any other position format throws.
        /// </summary>
        public static void ExtractVertexData(ModelMeshPart meshPart, ref Matrix xform, List<Vector3> vertices)
        {
            VertexDeclaration decl = meshPart.VertexBuffer.VertexDeclaration;

            VertexElement[] vertexElements = decl.GetVertexElements();
            VertexElement vertexPosElement = new VertexElement();
            foreach (VertexElement vertexElement in vertexElements)
                if (vertexElement.VertexElementUsage == VertexElementUsage.Position &&
                    vertexElement.VertexElementFormat == VertexElementFormat.Vector3)
                {
                    vertexPosElement = vertexElement;
                    break;
                }

            // A default VertexElement stays in place when no Vector3 position element exists, so
            // this check catches a missing position element.
            if (vertexPosElement.VertexElementUsage != VertexElementUsage.Position ||
                vertexPosElement.VertexElementFormat != VertexElementFormat.Vector3)
                throw new Exception("Unsupported vertex format");

            Vector3[] meshVertices = new Vector3[meshPart.NumVertices];
            int stride = decl.VertexStride;

            // Obtain the vertex data from the mesh part
            int offset = (meshPart.VertexOffset * stride) + vertexPosElement.Offset;
            // Reads with the vertex stride so only the position field of each interleaved vertex
            // is copied, starting at the part's first vertex.
            meshPart.VertexBuffer.GetData<Vector3>(offset, meshVertices, 0, meshPart.NumVertices, stride);

            // We need to apply the transform matrix to all the vertices in order to get a correct
            // vertex representation
            Vector3.Transform(meshVertices, ref xform, meshVertices);

            // Add the vertices to the general list
            vertices.AddRange(meshVertices);
        }

        /// <summary>
        /// Gets the bounding box of a model mesh in world space
        /// </summary>
        /// <param name="transform">World transform applied to the mesh</param>
        /// <param name="bb">The resulting bounding box</param>
        public static void GetBoundingBox(ModelMesh modelMesh, ref Matrix transform, out BoundingBox bb)
        {
            List<Vector3> vertices = new List<Vector3>();

            // Extract position data from all meshparts of the mesh
            Matrix absoluteTransform = GetAbsoluteTransform(modelMesh.ParentBone);

            foreach (ModelMeshPart mp in modelMesh.MeshParts)
            {
                ExtractVertexData(mp, ref absoluteTransform, vertices);
            }

            // Transform the vertices to be in world space
            Vector3[] transformedVerts = vertices.ToArray();
            // Vertices are already in model space from the bone transform; this second transform
            // places them in the world.
            Vector3.Transform(transformedVerts, ref transform, transformedVerts);

            // Make a bounding box out of all the vertices inside the mesh
            BoundingBoxEx.FromPoints(transformedVerts, out bb);
        }

        /// <summary>
        /// Obtain the absolute Transformation matrix of this model bone by looking
        /// in the hierarchy above
        /// </summary>
        /// <param name="bone">Current model bone</param>
        public static Matrix GetAbsoluteTransform(ModelBone bone)
        {
            // The recursion stops at the root bone, above which the identity matrix applies.
            if (bone == null)
                return Matrix.Identity;

            // Child times parent in XNA row vector order, so the bone's local transform is applied
            // before its ancestors' transforms.
            return bone.Transform * GetAbsoluteTransform(bone.Parent);
        }

        /// <summary>
        /// Extracts the triangle data from a model mesh part
        /// </summary>
        public static void ExtractModelMeshPartData(ModelMeshPart meshPart, ref Matrix xform,
            List<Vector3> vertices, List<TriangleData> triangleData)
        {
            // Triangle indices of this part are local to it, so they are shifted by the number of
            // vertices already in the shared list.
            int oldVerticesCount = vertices.Count;

            VertexDeclaration decl = meshPart.VertexBuffer.VertexDeclaration;

            VertexElement[] vertexElements = decl.GetVertexElements();
            VertexElement vertexPosElement = new VertexElement();
            foreach (VertexElement vertexElement in vertexElements)
                if (vertexElement.VertexElementUsage == VertexElementUsage.Position &&
                    vertexElement.VertexElementFormat == VertexElementFormat.Vector3)
                {
                    vertexPosElement = vertexElement;
                    break;
                }

            if (vertexPosElement.VertexElementUsage != VertexElementUsage.Position ||
                vertexPosElement.VertexElementFormat != VertexElementFormat.Vector3)
                throw new Exception("Unsupported vertex format");

            Vector3[] meshVertices = new Vector3[meshPart.NumVertices];
            int stride = decl.VertexStride;

            // Obtain the vertex data from the mesh part
            int offset = (meshPart.VertexOffset * stride) + vertexPosElement.Offset;
            meshPart.VertexBuffer.GetData<Vector3>(offset, meshVertices, 0, meshPart.NumVertices, stride);

            // We need to apply the transform matrix to all the vertices in order to get a correct
            // vertex representation
            Vector3.Transform(meshVertices, ref xform, meshVertices);

            // Add the vertices to the general list
            vertices.AddRange(meshVertices);

            // Now we obtain the triangle data
            // We assume the mesh part has a 16-bit index buffer
            if (meshPart.IndexBuffer.IndexElementSize != IndexElementSize.SixteenBits)
                throw new Exception("Model uses 32-bit indices, which are not supported.");

            // Obtain indexes
            ushort[] indexes = new ushort[meshPart.PrimitiveCount * 3];
            // The start offset is in bytes, and each 16-bit index takes 2 bytes.
            meshPart.IndexBuffer.GetData<ushort>(meshPart.StartIndex * 2, indexes, 0, meshPart.PrimitiveCount * 3);
            TriangleData[] meshTriangles = new TriangleData[meshPart.PrimitiveCount];

            // Extract triangle indices
            for (int i = 0; i < meshTriangles.Length; i++)
            {
                // Unsigned, so indices above 32767 stay positive.
                meshTriangles[i].V0 = indexes[i * 3] + oldVerticesCount;
                meshTriangles[i].V1 = indexes[i * 3 + 1] + oldVerticesCount;
                meshTriangles[i].V2 = indexes[i * 3 + 2] + oldVerticesCount;
            }

            // Add the triangle data to the general list
            triangleData.AddRange(meshTriangles);
        }

        /// <summary>
        /// When you have the same model mesh in different disconnected model parts
        /// it will have duplicated vertices, what whill generate duplicated triangle
        /// data, this functions find cases like this and deletes and assign corresponding
        /// mapping indexes
        /// </summary>
        private static void DeleteVertex(List<TriangleData> triangleData, int index, int index0)
        {
            // Points every use of duplicate vertex index at its first copy index0, and moves every
            // higher index down one to match the vertex removed from the list. Call it before
            // RemoveAt, while the indices still line up.
            TriangleData triData;
            for (int i = 0; i < triangleData.Count; i++)
            {
                triData = triangleData[i];

                if (triData.V0 == index)
                    triData.V0 = index0;
                else if (triData.V0 > index)
                    triData.V0--;

                if (triData.V1 == index)
                    triData.V1 = index0;
                else if (triData.V1 > index)
                    triData.V1--;

                if (triData.V2 == index)
                    triData.V2 = index0;
                else if (triData.V2 > index)
                    triData.V2--;

                triangleData[i] = triData;
            }
        }

        /// <summary>
        /// Checks every pair of vertices, so the cost grows with the square of the vertex count.
        /// Only exactly equal positions are merged.
        /// </summary>
        public static void MergeDuplicateTriangleData(List<Vector3> vertices, List<TriangleData> triangleData)
        {
            for (int i = 0; i < vertices.Count; i++)
            {
                for (int j = (i + 1); j < vertices.Count; j++)
                {
                    if (vertices[j] == vertices[i])
                    {
                        DeleteVertex(triangleData, j, i);

                        vertices.RemoveAt(j);
                        // Steps back because RemoveAt moved the next vertex into slot j.
                        j--;
                    }
                }
            }
        }

        /// <summary>
        /// Calculates for every triangle its plane normal and the plane constant
        /// (the negated dot product of the normal with the first vertex).
        /// </summary>
        public static void CreateXTriangleData(TriangleData[] triangleData, Vector3[] vertex)
        {
            // The normal follows the cross product of (v2 - v0) and (v1 - v0), so its facing
            // depends on the triangle winding. A degenerate triangle gives a zero vector, and
            // normalizing it yields NaN.
            for (int i = 0; i < triangleData.Length; i++)
            {
                Vector3 v0 = vertex[triangleData[i].V0];
                Vector3 v1 = vertex[triangleData[i].V1];
                Vector3 v2 = vertex[triangleData[i].V2];

                Vector3 planarNormal = Vector3.Cross((v2 - v0), (v1 - v0));
                planarNormal.Normalize();

                triangleData[i].Normal = planarNormal;
                // With this constant, Dot(normal, p) + dotNV is the signed distance of p from the
                // plane.
                triangleData[i].dotNV = -(planarNormal.X * v0.X + planarNormal.Y * v0.Y + planarNormal.Z * v0.Z);
            }
        }

        /// <summary>
        /// Extracts triangleData, and vertex representation from a model mesh
        /// </summary>
        public static void ExtractDataFromModelMesh(ModelMesh mesh,
            out Vector3[] vertices, out TriangleData[] triangles)
        {
            List<Vector3> verticesList = new List<Vector3>();
            List<TriangleData> triangleDataList = new List<TriangleData>();

            Matrix absoluteTransform = GetAbsoluteTransform(mesh.ParentBone);
            foreach (ModelMeshPart mp in mesh.MeshParts)
            {
                ExtractModelMeshPartData(mp, ref absoluteTransform, verticesList, triangleDataList);
            }

            // Merging runs after every part is appended so duplicates across parts and meshes are
            // found as well.
            MergeDuplicateTriangleData(verticesList, triangleDataList);

            vertices = verticesList.ToArray();
            triangles = triangleDataList.ToArray();
        }

        /// <summary>
        /// Extracts triangleData, and vertex representation from a model
        /// </summary>
        public static void ExtractDataFromModel(Model model,
            out Vector3[] vertices, out TriangleData[] triangles)
        {
            List<Vector3> verticesList = new List<Vector3>();
            List<TriangleData> triangleDataList = new List<TriangleData>();

            // Each mesh gets its own bone transform, so meshes placed apart in the model keep
            // their positions.
            Matrix absoluteTransform = Matrix.Identity;
            foreach (ModelMesh mesh in model.Meshes)
            {
                absoluteTransform = GetAbsoluteTransform(mesh.ParentBone);
                foreach (ModelMeshPart mp in mesh.MeshParts)
                {
                    ExtractModelMeshPartData(mp, ref absoluteTransform, verticesList, triangleDataList);
                }
            }

            MergeDuplicateTriangleData(verticesList, triangleDataList);

            vertices = verticesList.ToArray();
            triangles = triangleDataList.ToArray();
        }

        /// <summary>
        /// Barycentric test: the point is inside or on the edge when both weights are at least zero
        /// and their sum is at most the full determinant. The point is assumed to lie in the
        /// triangle's plane; any offset from the plane is ignored.
        /// </summary>
        public static bool IsPointInTriangle(Vector3 point, Vector3 v0, Vector3 v1, Vector3 v2)
        {
            Vector3 v01 = v1 - v0;
            Vector3 v02 = v2 - v0;

            float a = v01.LengthSquared();
            float p = Vector3.Dot(v01, v02);
            float c = v02.LengthSquared();

            Vector3 v03 = point - v0;
            float q = Vector3.Dot(v03, v01);
            float r = Vector3.Dot(v03, v02);

            float beta = (q * c - r * p);
            float gamma = (r * a - q * p);
            float determinant = (a * c - p * p);
            if (beta >= 0 && gamma >= 0 && beta + gamma <= determinant)
                return true;

            return false;
        }

        /// <summary>
        /// Returns the smallest root of a*x^2 + b*x + c that lies strictly between 0 and maxR. a
        /// must not be zero.
        /// </summary>
        public static bool QLowestRoot(float a, float b, float c, float maxR, ref float root)
        {
            // Check if a solution exists
            float determinant = b * b - 4.0f * a * c;

            // If determinant is negative it means no solutions.
            if (determinant < 0.0f) return false;

            // calculate the two roots: (if determinant == 0 then
            // x1==x2 but lets disregard that slight optimization)
            float sqrtD = (float)Math.Sqrt(determinant);
            float r1 = (-b - sqrtD) / (2 * a);
            float r2 = (-b + sqrtD) / (2 * a);

            // Sort so x1 <= x2
            if (r1 > r2)
            {
                float temp = r2;
                r2 = r1;
                r1 = temp;
            }

            // Get lowest root:
            if (r1 > 0 && r1 < maxR)
            {
                root = r1;
                return true;
            }

            // It is possible that we want x2 - this can happen
            // if x1 < 0
            if (r2 > 0 && r2 < maxR)
            {
                root = r2;
                return true;
            }

            // No (valid) solutions
            return false;
        }

        /// <summary>
        /// Returns the ray parameter t of the hit, which is a distance only when rayDirection has
        /// unit length. A ray lying inside the plane returns 0, and a parallel ray off the plane
        /// returns null.
        /// </summary>
        public static float? RayPlaneIntersection(Vector3 rayOrigin, Vector3 rayDirection, Vector3 planeOrigin, Vector3 planeNormal)
        {
            float dotNV = -Vector3.Dot(planeNormal, planeOrigin);
            float numerator = Vector3.Dot(planeNormal, rayOrigin) + dotNV;
            float denominator = Vector3.Dot(planeNormal, rayDirection);
            if (numerator != 0f)
            {
                //Denominator equals zero, no intersection
                if (denominator == 0f)
                    return null;

                return -(numerator / denominator);
            }
            if (denominator == 0f)
                return 0f;

            return -(numerator / denominator);
        }

        /// <summary>
        /// Takes the plane as normal and dotNV as from CreateXTriangleData. A parallel ray returns
        /// 0, the same value as a hit at the origin.
        /// </summary>
        public static float RayPlaneIntersection(Vector3 rayOrigin, Vector3 rayDirection, Vector3 planeNormal, float dotNV)
        {
            float numerator = Vector3.Dot(planeNormal, rayOrigin) + dotNV;
            float denominator = Vector3.Dot(planeNormal, rayDirection);
            if (denominator == 0f)
                return 0f;

            return -(numerator / denominator);
        }

        /// <summary>Gets an intersection between a ray and a sphere</summary>
        /// <returns>The intersection distnce. Negative values means a no intersection</returns>
        public static float RaySphereIntersection(Vector3 rayOrigin, Vector3 rayDirection, Vector3 sOrigin, float radius)
        {
            Vector3 o = rayOrigin - sOrigin;
            float b = Vector3.Dot(o, o) - radius * radius;
            if (b < 0f) // Inside the sphere
                return 0f;

            float res, a = Vector3.Dot(o, rayDirection);
            float det = a * a - b;

            if (det < 0f)
                return -1f;

            res = -a - (float)Math.Sqrt(det);
            return res;
        }

        /// <summary>Gets an intersection between a cylinder and a ray, the cylinder is on the Y axis</summary>
        /// <returns>The intersection distance. Negative values means a no intersection</returns>
        public static float RayIZCylinderIntersection(Vector3 rayOrigin, Vector3 rayDirection, Vector3 cOrigin, float radius)
        {
            Vector3 o = rayOrigin - cOrigin;
            float c = o.X * o.X + o.Z * o.Z - radius * radius;
            if (c < 0f) // Inside the cylinder
                return 0f;

            float res, b = Vector3.Dot(rayDirection, o) - rayDirection.Y * o.Y;
            float a = 1f - rayDirection.Y * rayDirection.Y;
            float det = b * b - a * c;

            if (det < 0f || a == 0f)
                return -1f;

            res = (-b - (float)Math.Sqrt(det)) / a;
            return res;
        }

        /// <summary>
        /// Gets the triangle ray Intersection using the method of Moller-Trumbore
        /// </summary>
        /// <returns>The ray distance from the origin of the ray to the intersection point with the triangle. Null if no intersection</returns>
        public static float? RayTriangleIntersects(Vector3 rayOrigin, Vector3 rayDirection, Vector3 v0, Vector3 v1, Vector3 v2)
        {
            Vector3 e1, e2;  //Edge1, Edge2
            Vector3 P, Q, T;
            float det, u, v;
            float t;

            // Find vectors for two edges sharing V1
            e1 = v1 - v0;
            e2 = v2 - v0;

            P = Vector3.Cross(rayDirection, e2);
            det = Vector3.Dot(e1, P);

            if (det >= EPSILON)
            {
                T = rayOrigin - v0;

                u = Vector3.Dot(T, P);
                if (u < 0f || u > det)
                    return null;

                Q = Vector3.Cross(T, e1);

                v = Vector3.Dot(rayDirection, Q);
                if (v < 0f || u + v > det)
                    return null;

                // Calculate t, ray intersects triangle
                t = Vector3.Dot(e2, Q);
                if (t < 0f)
                    return null;
            }

            else if (det <= -EPSILON)
            {
                T = rayOrigin - v0;

                u = Vector3.Dot(T, P);
                if (u > 0f || u < det)
                    return null;

                Q = Vector3.Cross(T, e1);

                v = Vector3.Dot(rayDirection, Q);
                if (v > 0f || (u + v) < det)
                    return null;

                // Calculate t, ray intersects triangle
                t = Vector3.Dot(e2, Q);
                if (t > 0f)
                    return null;
            }

            else
                return null;

            // The one division turns the scaled t into the ray parameter, which is positive for a
            // hit in front of the origin.
            return t / det;
        }

        /// <summary>
        /// A surface faces the direction when they point against each other; perpendicular counts
        /// as front facing.
        /// </summary>
        public static bool IsFrontFacing(Vector3 normal, Vector3 direction)
        {
            float d = Vector3.Dot(normal, direction);
            if (d <= 0f)
                return true;
            return false;
        }

        public static float DistanceTo(Vector3 point, Vector3 normal, float dotNV)
        {
            float distance = Vector3.Dot(point, normal) + dotNV;
            return distance;
        }

        /// <summary>
        /// Finds the closest point by testing the vertex, edge and face regions in turn. Not every
        /// vertex region is tested separately; points beyond v1 or v2 reach the BC clamp at the
        /// end.
        /// </summary>
        public static Vector3 NearestPointOnTriangle(Vector3 p, Vector3 v0, Vector3 v1, Vector3 v2)
        {
            // Check if P in vertex region outside v0
            Vector3 a = p - v0;
            Vector3 b = v1 - v0;
            Vector3 c = v2 - v0;

            float d1 = b.LengthSquared();
            float d2 = Vector3.Dot(b, c);
            float d3 = c.LengthSquared();
            float d4 = Vector3.Dot(b, a);
            float d5 = Vector3.Dot(c, a);
            float d6 = a.LengthSquared();

            float va = d4 * d3 - d5 * d2;
            float vb = d5 * d1 - d4 * d2;
            float vc = d1 * d3 - d2 * d2;

            float v;
            float w;

            if (d4 <= 0f && d5 <= 0f)
                return v0;

            // Check if P in edge region of AC, if so return projection of P onto AC
            if (va <= 0f && d5 >= 0f && d5 <= d3)
            {
                w = d5 / d3;
                return v0 + (c * w);
            }

            // Check if P in edge region of AB, if so return projection of P onto AB
            if (vb <= 0f && d4 >= 0f && d4 <= d1)
            {
                v = d4 / d1;
                return v0 + (b * v);
            }

            // P is inside face region. Compute barycentric coordinates (u, v, w)
            // corresponding to P and Return u*A + v*B + w*C
            if (va >= 0f && vb >= 0f && (va + vb) <= vc)
            {
                w = 1.0f / vc;
                v = va * w;
                w = vb * w;
                return v0 + (b * v) + (c * w);
            }

            // P is in edge region of BC, return projection of P onto BC clamped to B and C
            float bcProjection = d5 - d4 - d2 + d1;
            float bcLengthSquared = d3 + d1 - 2 * d2;
            if (bcProjection <= 0f)
                return v1;

            if (bcProjection >= bcLengthSquared)
                return v2;

            return v1 + (v2 - v1) * (bcProjection / bcLengthSquared);
        }

        //Tests if one AABox overlaps the other. 
        public bool AABoxOverlaps(BoundingBox aaboxA, BoundingBox aaboxB)
        {
            Vector3 aCenter = Vector3.Zero;
            aCenter.X = (aaboxA.Max.X + aaboxA.Min.X) * 0.5f;
            aCenter.Y = (aaboxA.Max.Y + aaboxA.Min.Y) * 0.5f;
            aCenter.Z = (aaboxA.Max.Z + aaboxA.Min.Z) * 0.5f;

            Vector3 aExtents;
            aExtents.X = (aaboxA.Max.X - aaboxA.Min.X) * 0.5f;
            aExtents.Y = (aaboxA.Max.Y - aaboxA.Min.Y) * 0.5f;
            aExtents.Z = (aaboxA.Max.Z - aaboxA.Min.Z) * 0.5f;


            Vector3 bCenter = Vector3.Zero;
            bCenter.X = (aaboxB.Max.X + aaboxB.Min.X) * 0.5f;
            bCenter.Y = (aaboxB.Max.Y + aaboxB.Min.Y) * 0.5f;
            bCenter.Z = (aaboxB.Max.Z + aaboxB.Min.Z) * 0.5f;

            Vector3 bExtents;
            bExtents.X = (aaboxB.Max.X - aaboxB.Min.X) * 0.5f;
            bExtents.Y = (aaboxB.Max.Y - aaboxB.Min.Y) * 0.5f;
            bExtents.Z = (aaboxB.Max.Z - aaboxB.Min.Z) * 0.5f;
            
            Vector3 diff = bCenter - aCenter;

            return Math.Abs(diff.X) <= (aExtents.X + bExtents.X) &&
                Math.Abs(diff.Y) <= (aExtents.Y + bExtents.Y) &&
                Math.Abs(diff.Z) <= (aExtents.Z + bExtents.Z); 
        }
        #endregion
    }
}
