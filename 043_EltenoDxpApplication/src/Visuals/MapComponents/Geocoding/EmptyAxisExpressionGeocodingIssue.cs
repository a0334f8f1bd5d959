/*
 * Reports an Error-severity geocoding problem tied to one GroupByAxis; the axis is held through a
 * DocumentNodeHandle, and the Axis property reads it back from the handle's Node.
 */
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Geocoding
{
	internal class EmptyAxisExpressionGeocodingIssue : GeocodingIssue
	{
		private readonly DocumentNodeHandle<GroupByAxis> axis;

		public EmptyAxisExpressionGeocodingIssue(GroupByAxis axis) : base(SeverityRank.Error)
		{
			this.axis = new DocumentNodeHandle<GroupByAxis>(axis);
		}

		public override string Description => Resources.GeocodingIssue_EmptyAxisExpression_Description;

		public GroupByAxis Axis => axis.Node;
	}
}
