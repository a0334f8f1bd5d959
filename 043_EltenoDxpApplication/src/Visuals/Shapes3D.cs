using System.Collections.Generic;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals {
	/// <summary>
	/// Contains a collection of predefined shapes.
	/// </summary>
	[ApiVersion("2.2.0")]
	public static class Shapes3D {
		private static Shape3D cube = new Shape3D(Shape3DType.Cube);
		private static Shape3D sphere = new Shape3D(Shape3DType.Sphere);
		private static Shape3D tetrahedron = new Shape3D(Shape3DType.Tetrahedron);
		private static Shape3D diamond = new Shape3D(Shape3DType.Diamond);
		private static Shape3D plus = new Shape3D(Shape3DType.Plus);
		private static Shape3D horizontalBar = new Shape3D(Shape3DType.HorizontalBar);
		private static Shape3D verticalBar = new Shape3D(Shape3DType.VerticalBar);
		private static Shape3D dodecahedron = new Shape3D(Shape3DType.Dodecahedron);

		/// <summary>
		/// Gets a cube shape.
		/// </summary>
		[ApiVersion("2.2.0")]
		public static Shape3D Cube { get { return cube; } }

		/// <summary>
		/// Gets a sphere shape.
		/// </summary>
		[ApiVersion("2.2.0")]
		public static Shape3D Sphere { get { return sphere; } }

		/// <summary>
		/// Gets a tetrahedron shape.
		/// </summary>
		[ApiVersion("2.2.0")]
		public static Shape3D Tetrahedron { get { return tetrahedron; } }

		/// <summary>
		/// Gets a diamond shape.
		/// </summary>
		[ApiVersion("2.2.0")]
		public static Shape3D Diamond { get { return diamond; } }

		/// <summary>
		/// Gets a plus sign shape.
		/// </summary>
		[ApiVersion("2.2.0")]
		public static Shape3D Plus { get { return plus; } }

		/// <summary>
		/// Gets a horizontal bar shape.
		/// </summary>
		[ApiVersion("2.2.0")]
		public static Shape3D HorizontalBar { get { return horizontalBar; } }

		/// <summary>
		/// Gets a vertical bar shape.
		/// </summary>
		[ApiVersion("2.2.0")]
		public static Shape3D VerticalBar { get { return verticalBar; } }

		/// <summary>
		/// Gets a dodecahedron shape.
		/// </summary>
		[ApiVersion("2.2.0")]
		public static Shape3D Dodecahedron { get { return dodecahedron; } }

		/// <summary>
		/// A new list is made on each call, so callers may change it. The order here sets the order
		/// in which new categories receive shapes, and the list's length is the cycle length used
		/// when shapes repeat.
		/// </summary>
		internal static IList<Shape3D> CreateListOfAllShapes() {
			// Cube comes first, and it is also the axis's default shape.
			return new List<Shape3D> { 
				Cube, Sphere, Tetrahedron, Diamond, Plus, HorizontalBar, VerticalBar, Dodecahedron
			};
		}
	}
}
