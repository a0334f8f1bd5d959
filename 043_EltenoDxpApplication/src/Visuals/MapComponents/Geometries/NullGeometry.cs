/*
 * A shape with no bounding box: the base receives null and both render hooks stay empty.
 */
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Drawing;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Geometries {
	[DoNotUseOutsideAssembly]
	internal sealed class NullGeometry : Geometry {

		internal NullGeometry()
			: base(null) {
		}
	}
}
