using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// A rule's expression evaluated over several columns at once: the aggregations of its marker
	/// become aggregations over all the columns.
	/// </summary>
	[Collection(DataDocument.Collection)]
	public class RuleAggregationTests
	{
		private static readonly QualifiedName[] Columns = { new QualifiedName("A", "T"), new QualifiedName("B", "T") };

		/// <summary>A call that is no aggregation may stand inside an aggregation.</summary>
		[Fact]
		public void ACallInsideAnAggregationIsAllowed()
		{
			DataDocument.Run(document =>
			{
				var registry = document.Context.GetService<GlobalMethodRegistry>();
				ColumnExpressionParsed rule = ColumnExpressionParsed.Create("Max(Abs([Axis.Marker]))", PreprocessorContext.Empty);

				Assert.Equal("Max(Abs([Axis.Marker]))", rule.ReplaceMarkerWithAllColumnsInsideAggregations("Marker", Columns, registry).ToString());
			});
		}

		/// <summary>An aggregation inside an aggregation is refused, also with another call between them.</summary>
		[Fact]
		public void AnAggregationNestedBelowACallIsRefused()
		{
			DataDocument.Run(document =>
			{
				var registry = document.Context.GetService<GlobalMethodRegistry>();
				ColumnExpressionParsed rule = ColumnExpressionParsed.Create("Sum(Abs(Avg([Axis.Marker])))", PreprocessorContext.Empty);

				Assert.Throws<ExpressionTypeException>(() => rule.ReplaceMarkerWithAllColumnsInsideAggregations("Marker", Columns, registry));
			});
		}
	}
}
