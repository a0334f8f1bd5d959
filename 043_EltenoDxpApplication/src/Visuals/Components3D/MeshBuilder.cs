using System;
using System.Collections.Generic;

using Elteno.Dxp.Data;

namespace Elteno.Dxp.Application.Visuals.Components3D {
    [Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
    internal class MeshBuilder {

        private IList<Point3D> vertices = new List<Point3D>();
        private IList<Vector3D> normals = new List<Vector3D>();
        private IList<IndexedTriangle> triangles = new List<IndexedTriangle>();

        /// <summary>
        /// Adds a vertex to this mesh
        /// </summary>
        /// <param name="vertex">a vertex</param>
        /// <returns>the index of the newly added vertex in the build mesh vertex collection</returns>
        public int AddVertex(Point3D vertex) {
            vertices.Add(vertex);
            return vertices.Count - 1;
        }

        /// <summary>
        /// Adds a vertex to this mesh
        /// </summary>
        /// <param name="x">x coordinate of a vertex</param>
        /// <param name="y">y coordinate of a vertex</param>
        /// <param name="z">z coordinate of a vertex</param>
        /// <returns>the index of the newly added vertex in the build mesh vertex collection</returns>
        public int AddVertex(float x, float y, float z) {
            return AddVertex(new Point3D(x, y, z));
        }

        /// <summary>
        /// Adds a vertex to this mesh
        /// </summary>
        /// <param name="vertex">a vertex</param>
        /// <param name="normal">a vertex normal</param>
        /// <returns>the index of the newly added vertex in the build mesh vertex collection</returns>
        public int AddVertex(Point3D vertex, Vector3D normal) {
            vertices.Add(vertex);
            normals.Add(normal);
            return vertices.Count - 1;
        }

        /// <summary>
        /// Adds a triangle to this mesh
        /// </summary>
        /// <param name="a">index of vertex "a" in the build mesh vertex collection</param>
        /// <param name="b">index of vertex "b" in the build mesh vertex collection</param>
        /// <param name="c">index of vertex "c" in the build mesh vertex collection</param>
        public void AddTriangle(int a, int b, int c) {
            var triangle = new IndexedTriangle(a, b, c);
            ValidateTriangle(triangle);
            triangles.Add(triangle);
        }

        /// <summary>
        /// Adds a quad to this mesh
        /// 
        ///             d --- c
        ///            /     /
        ///           /     /
        ///          a --- b
        /// </summary>
        /// <param name="a">index of vertex "a" in the build mesh vertex collection</param>
        /// <param name="b">index of vertex "b" in the build mesh vertex collection</param>
        /// <param name="c">index of vertex "c" in the build mesh vertex collection</param>
        /// <param name="d">index of vertex "d" in the build mesh vertex collection</param>
        public void AddQuad(int a, int b, int c, int d) {
            AddTriangle(a, b, c);
            AddTriangle(a, c, d);
        }

        /// <summary>
        /// Validates that this triangle only has indexes to vertices in the build mesh vertex collection
        /// </summary>
        /// <param name="triangle">a triangle</param>
        /// <exception cref="InvalidOperationException">if this triangle has an out of bounds vertex index</exception>
        private void ValidateTriangle(IndexedTriangle triangle) {
            var i = vertices.Count;
            if (triangle.a < 0 || triangle.b < 0 || triangle.c < 0 || triangle.a >= i || triangle.b >= i || triangle.c >= i) {
                throw new InvalidOperationException("A triangle has an out of bounds vertex index.");
            }
        }

        /// <summary>
        /// Builds this mesh.
        /// </summary>
        /// <returns>this mesh</returns>
        /// <exception cref="InvalidOperationException">if there are no vertices or triangles that could make up a mesh, or if the number of normals is not 0 or the same as the number of vertices</exception>
        public Mesh Build() {
            if (vertices.Count == 0) {
                throw new InvalidOperationException("Builder contains no vertices.");
            }
            if (triangles.Count == 0) {
                throw new InvalidOperationException("Builder contains no triangles.");
            }
            if (normals.Count != 0 && normals.Count != vertices.Count) {
                throw new InvalidOperationException("The number of normals must either be 0 or equal to the number of vertices.");
            }
            if (normals.Count == 0) {
                IList<Point3D> vertices2 = new List<Point3D>();
                IList<Vector3D> normals2 = new List<Vector3D>();
                IList<IndexedTriangle> triangles2 = new List<IndexedTriangle>();
                var i = 0;
                foreach (var triangle in triangles) {
                    var a = vertices[triangle.a];
                    vertices2.Add(a);
                    var b = vertices[triangle.b];
                    vertices2.Add(b);
                    var c = vertices[triangle.c];
                    vertices2.Add(c);
                    var normal = Vector3D.Cross(b - a, c - a);
                    normal.Normalize();
                    normals2.Add(normal);
                    normals2.Add(normal);
                    normals2.Add(normal);
                    int j = i * 3;
                    triangles2.Add(new IndexedTriangle(j, (j + 1), (j + 2)));
                    i++;
                }
                return new Mesh(vertices2, normals2, triangles2);
            }
            return new Mesh(vertices, normals, triangles);
        }

        /// <summary>
        /// Builds this mesh. Automatically centers and scales this mesh vertices into a sphere of radius 0.5.
        /// </summary>
        /// <returns>this mesh</returns>
        /// <exception cref="InvalidOperationException">if there are no triangles that could make up a mesh, or if the number of normals is not 0 or the same as the number of vertices</exception>
        public Mesh BuildAndAutoFit() {
            CenterVertices();
            ScaleVerticesToSphere(0.5f);
            return this.Build();
        }

        /// <summary>
        /// Centers the vertices such that the bounding box for the mesh is at the origin (0,0,0)
        /// </summary>
        private void CenterVertices() {
            var aabv = vertices[0];
            var x0r = new RangeF(aabv.X, aabv.X);
            var y0r = new RangeF(aabv.Y, aabv.Y);
            var z0r = new RangeF(aabv.Z, aabv.Z);
            for (int i = 1; i < vertices.Count; i++) {
                var v = vertices[i];
                x0r = RangeF.Union(x0r, new RangeF(v.X, v.X));
                y0r = RangeF.Union(y0r, new RangeF(v.Y, v.Y));
                z0r = RangeF.Union(z0r, new RangeF(v.Z, v.Z));
            }
            for (int i = 0; i < vertices.Count; i++) {
                Point3D v = vertices[i];
                var v1 = new Point3D(v.X - x0r.Midpoint, v.Y - y0r.Midpoint, v.Z - z0r.Midpoint);
                vertices[i] = v1;
            }
        }

        /// <summary>
        /// Sets the radius of the bounding sphere of all the translated vertices
        /// </summary>
        /// <param name="radius">radius of the sphere</param>
        private void ScaleVerticesToSphere(float radius) {
            var rMax = (vertices[0] - Point3D.Origin).Length;
            for (int i = 1; i < vertices.Count; i++) {
                rMax = Math.Max(rMax, (vertices[i] - Point3D.Origin).Length);
            }
            var s = radius / rMax;
            for (int j = 0; j < vertices.Count; j++) {
                var v = vertices[j];
                vertices[j] = new Point3D(v.X * s, v.Y * s, v.Z * s);
            }
        }
	}
}
