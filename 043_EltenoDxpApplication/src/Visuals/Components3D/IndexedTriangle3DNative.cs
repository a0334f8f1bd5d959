using System.Runtime.InteropServices;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components3D
{
	/// <summary>
	/// A triangle as the native 3D renderer reads it: three consecutive vertex indices.
	/// </summary>
	[DoNotUseOutsideAssembly]
	[StructLayout(LayoutKind.Sequential)]
	internal struct IndexedTriangle3DNative
	{
		public int A;
		public int B;
		public int C;

		public IndexedTriangle3DNative(IndexedTriangle triangle)
		{
			this.A = triangle.a;
			this.B = triangle.b;
			this.C = triangle.c;
		}
	}
}
