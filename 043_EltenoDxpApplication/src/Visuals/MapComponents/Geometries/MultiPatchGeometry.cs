/*
 * Keeps the parts integer list, the MultiPatchTypes list and the point list as given, with a
 * caller-supplied bounding box. It overrides neither render hook, so drawing it does nothing.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Geometries {
	[DoNotUseOutsideAssembly]
	internal sealed class MultiPatchGeometry : Geometry {
        private List<int> parts;
        private List<MultiPatchTypes> partTypes;
        private List<PointGeometry> points;

		internal MultiPatchGeometry(List<int> parts, List<MultiPatchTypes> partTypes,
			List<PointGeometry> points, BoundingBox boundingBox)
			: base(boundingBox) {
			this.parts = parts;
			this.partTypes = partTypes;
			this.points = points;
		}
	}
}
