/*
 * Error-severity geocoding issue that holds a group-by axis, through a DocumentNodeHandle, and a
 * parsed axis expression. Its description formats the localized invalid-axis-expression text with
 * the pretty-printed expression.
 */
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Geocoding
{
	internal class InvalidAxisExpressionGeocodingIssue : GeocodingIssue
	{
		readonly DocumentNodeHandle<GroupByAxis> axis;
		readonly AxisExpressionParsed expression;

		public InvalidAxisExpressionGeocodingIssue(GroupByAxis axis, AxisExpressionParsed expression)
			: base(SeverityRank.Error)
		{
			this.axis = new DocumentNodeHandle<GroupByAxis>(axis);
			this.expression = expression;
		}

		public override string Description => Localization.Format(Resources.GeocodingIssue_InvalidAxisExpression_Description, expression.PrettyPrint());

		public GroupByAxis Axis => axis.Node;

		public AxisExpressionParsed Expression => expression;
	}
}
