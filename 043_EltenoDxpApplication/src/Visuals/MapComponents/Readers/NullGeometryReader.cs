/*
 * Handles the null shape type by reading nothing from the record and returning a new NullGeometry
 * instance on every call.
 */
namespace Elteno.Dxp.Application.Visuals.MapComponents.Readers
{
	using Elteno.Dxp.Application.Visuals.MapComponents.Geometries;
	using Elteno.Dxp.Internal;

	[DoNotUseOutsideAssemblyAttribute]
	internal sealed class NullGeometryReader : GeometryReader
	{
		protected override ShapeFileType ShapeFileType => ShapeFileType.NullShape;

		protected override Geometry ParseCore() => new NullGeometry();
	}
}
