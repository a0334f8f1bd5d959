/*
 * Stores three public integer indices, a, b and c, which the constructor sets together.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components3D
{
	[DoNotUseOutsideAssembly]
	internal struct IndexedTriangle
	{
		public IndexedTriangle(int a, int b, int c)
		{
			this.a = a;
			this.b = b;
			this.c = c;
		}

		public int a, b, c;
	}
}
