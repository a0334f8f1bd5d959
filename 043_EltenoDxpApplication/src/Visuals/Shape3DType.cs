/*
 * Pairs a 3D shape with its text and category key, and lists the persisted kinds of 3D shape.
 */
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
    [DoNotUseOutsideAssembly]
	struct Shape3DInfo
	{
		public Shape3D shape;
		public string text;
		public CategoryKey key;
	}

	[PersistenceVersion(4, 0)]
	enum Shape3DType
	{
		Cube,
		Sphere,
		Tetrahedron,
		Diamond,
		Plus,
		HorizontalBar,
		VerticalBar,
		Dodecahedron
	}
}
