using Elteno.Dxp.Data;
using System.Collections.Generic;

namespace Elteno.Dxp.Application.Visuals.Components3D {
	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	internal class Mesh {
		private IList<Point3D> vertices;
		private IList<Vector3D> normals;
		private IList<IndexedTriangle> triangles;

		internal Mesh(IList<Point3D> vertices, IList<Vector3D> normals, IList<IndexedTriangle> triangles) {
			this.vertices = vertices;
			this.normals = normals;
			this.triangles = triangles;
		}

		public IList<Point3D> Vertices { get { return this.vertices; } }
		public IList<Vector3D> Normals { get { return this.normals; } }
		public IList<IndexedTriangle> Triangles { get { return this.triangles; } }
	}
}
