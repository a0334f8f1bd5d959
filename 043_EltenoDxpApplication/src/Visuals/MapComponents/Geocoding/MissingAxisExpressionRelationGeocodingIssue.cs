/*
 * Error-severity geocoding issue that holds a group-by axis, through a DocumentNodeHandle, and a
 * parsed axis expression. Its description formats a localized message with the pretty-printed
 * expression and the UI path to the data table properties.
 */
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Geocoding
{
	internal class MissingAxisExpressionRelationGeocodingIssue : GeocodingIssue
	{
		readonly DocumentNodeHandle<GroupByAxis> axis;
		readonly AxisExpressionParsed expression;

		public MissingAxisExpressionRelationGeocodingIssue(GroupByAxis axis, AxisExpressionParsed expression) : base(SeverityRank.Error)
		{
			this.axis = new DocumentNodeHandle<GroupByAxis>(axis);
			this.expression = expression;
		}

		public override string Description => Localization.Format(Resources.GeocodingIssue_MissingAxisExpressionRelation_Description, expression.PrettyPrint(), UIPath.Data.DataTableProperties.Path);

		public GroupByAxis Axis => axis.Node;

		public AxisExpressionParsed Expression => expression;
	}
}
