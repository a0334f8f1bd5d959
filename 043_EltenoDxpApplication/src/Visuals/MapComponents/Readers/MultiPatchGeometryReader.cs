/*
 * Parses a multipatch record body by reading, in fixed order, the bounding box, the part and point
 * counts, the part offsets, one type code per part, and then the points, and combines them into a
 * MultiPatchGeometry.
 */
namespace Elteno.Dxp.Application.Visuals.MapComponents.Readers
{
	using System.Collections.Generic;

	using Elteno.Dxp.Application.Visuals.MapComponents.Geometries;
	using Elteno.Dxp.Internal;

	[DoNotUseOutsideAssemblyAttribute]
	internal sealed class MultiPatchGeometryReader : GeometryReader
	{
		protected override ShapeFileType ShapeFileType => ShapeFileType.MultiPatch;

		protected override Geometry ParseCore()
		{
			var boundingBox = this.ReadBoundingBox();

			int numParts = this.ReadInt();
			int numPoints = this.ReadInt();

			var parts = this.ReadParts(numParts);
			var partTypes = this.ReadPartTypes(numParts);
			var points = this.ReadPoints(numPoints);

			return new MultiPatchGeometry(parts, partTypes, points, boundingBox);
		}

		private List<MultiPatchTypes> ReadPartTypes(int numParts)
		{
			var list = new List<MultiPatchTypes>(numParts);
			for (int i = 0; i < numParts; i++)
			{
				// Each type code is read in sequence, so the list lines up by index with the parts
				// list.
				list.Add(ConvertToPatchType(this.ReadInt()));
			}

			return list;
		}

		/// <summary>
		/// The int is cast with no range check, so a code with no named MultiPatchTypes member
		/// still passes through.
		/// </summary>
		private static MultiPatchTypes ConvertToPatchType(int partType)
		{
			return (MultiPatchTypes)partType;
		}
	}
}
