/*
 * Categories of text that get a font, with None first at value 0; the rest take implicit values in
 * declaration order.
 */
namespace Elteno.Dxp.Application.Visuals
{
	internal enum FontCategory
	{
		None,

		LegendLabel,

		TrellisHeaders,

		ScaleLabels,

		AxisTitle,

		AxisTitle3D,

		OtherLabels,

		TableText,

		CrossTableText,

		TreemapHierarchyHeaders,

		TreemapLabels,

		BoxPlotTableText,

		SummaryTableText,

		CurveLabels,

		TextAreaText,

		TableHeader,

		CrossTableHeader,

		SummaryTableHeader,

		CrossTableTotals,

		GraphicalTableText,

		GraphicalTableHeader,

		GraphicalTableSectionHeader,

		MapChartScale,

		DescriptionText,

		LimitingMarkingsEmptyMessage,

		ExportReportHeaderFooter,

		KpiBase,

		/// <summary>
		/// Inserting a member earlier than this would shift the numbers of every later member.
		/// </summary>
		ExpressionTextBox,
        }
}
