using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
	/// <summary>
	/// The kind of node that a row of the configurable nodes list stands for, one for each kind of
	/// configurable node. Sent to the web side as its number, so keep the order.
	/// </summary>
	[TypeScriptDto("Visuals/Configuration/Components/ConfigurableNodesList", "ConfigurableNodeType")]
	internal enum ConfigurableNodeType
	{
		Empty,
		Visualization,
		ParentVisualization,
		GraphicalTableColumn,
		KpiVisualization,
		MapChartLayer,
		HtmlTextArea
	}
}
