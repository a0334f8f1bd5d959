/*
 * Adds drop targets over a KPI chart: one set per KPI in its collection, plus a target that adds a
 * new KPI from the first dragged column. Each KPI contributes five axis targets (value, time,
 * tile, comparative, color), matched by position to the icon and title lists. The first KPI's
 * targets go into the area directly. Each later KPI puts each target on a new row of the area
 * column at the same index, so a column stacks one axis kind across all KPIs.
 */
using Elteno.Dxp.Data;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Web.Forms.DragDrop
{
	internal class KpiChartPlotDropTargetAreaController : VisualizationDropTargetAreaController<KpiChart>
	{
		public KpiChartPlotDropTargetAreaController(KpiChart visualization): base(visualization)
		{
		}

		protected override void AddDataColumnDropTargets(KpiChart plot, DropTargetArea area, string displayText, JsonBundle dragEventArgs)
		{
			base.AddDataColumnDropTargets(plot,area, displayText, dragEventArgs);

			// The icon list, the title list and the axes list below are indexed together, so all
			// three must keep the same five-item order.
			List<string> iconpath = new List<string>()
			{
				"Images/DropTargets/KPI-Value-Axis-Change-PrimaryValue.svg",
				"Images/DropTargets/KPI-Time-Axis.svg",
				"Images/DropTargets/KPI-Changes-column-On-Tile.svg",
				"Images/DropTargets/KPI-chart-Comparative-Value.svg",
				"Images/DropTargets/ColorBy.svg"
			};

			List<string> iconTitle = new List<string>()
			{
				WebControlResources.DropTargetDescriptionKpiValueAxis,
				WebControlResources.DropTargetDescriptionKpiTimeAxis,
				WebControlResources.DropTargetDescriptionKpiTileAxis,
				WebControlResources.DropTargetDescriptionKpiComparativeAxis,
				WebControlResources.DropTargetDescriptionKpiColorAxis
			};

			int columnIndex = 0;
			foreach (KpiVisualization kpi in plot.KpiCollection.Select(kc => kc.Visualization))
			{

				List<Axis> axes = new List<Axis>
				{
						kpi.YAxis, kpi.XAxis, kpi.TileAxis, kpi.ComparativeAxis, kpi.ColorAxis
				};
				Action<IDataAxis, string, string> addAxisTargetMethod;

				// Later KPIs look up area.Columns at indexes 0 to 4, which relies on the columns
				// that exist after this first pass.
				if (columnIndex == 0)
				{
					addAxisTargetMethod = area.CreateAddAxisTargetMethod(kpi, displayText, ((Visualization)kpi).Data.DataTableReference, dragEventArgs);
					for (int index = 0; index < axes.Count; index++)
					{
						// Example: a KPI titled Revenue gives a tooltip made of the axis title
						// followed by 'Revenue'.
						string tooltip = Localization.Format("{0} '{1}'", iconTitle[index], ((VisualContent)kpi).Title);
						addAxisTargetMethod.Invoke(axes[index], iconpath[index], tooltip);
					}
				}
				else
				{
					for (int index = 0; index < axes.Count; index++)
					{
						string tooltip = Localization.Format("{0} '{1}'", iconTitle[index], ((VisualContent)kpi).Title);
						// A fresh delegate is created per axis, bound to the column at the same
						// index, so this KPI's target lands under the matching target of earlier
						// KPIs.
						addAxisTargetMethod = DropTargetArea.CreateAddAxisTargetMethodOnNewRow(area.Columns[index], kpi, displayText, ((Visualization)kpi).Data.DataTableReference, dragEventArgs);
						addAxisTargetMethod.Invoke(axes[index], iconpath[index], tooltip);
					}
				}

				columnIndex++;
			}
			IList<DataColumn> dataColumns = DropTargetArea.GetDataColumns(plot,dragEventArgs);

			// Evaluated when the target asks. It is false when nothing is dragged, or when any
			// dragged column is binary or a hierarchy column.
			Func<bool> isEnabled = () =>
			{
				if (dataColumns.Count == 0)
					return false;

				if (dataColumns.Any(c => (c.DataType == DataType.Binary)))
					return false;

				if (dataColumns.Any(c => c.IsHierarchyColumn))
					return false;

				return true;
			};

			DataColumn column = dataColumns.FirstOrDefault();
			// With no dragged column, the name is empty and column stays null; the target is still
			// added, but isEnabled reports it as disabled.
			string columnName = column != null ? column.Name : string.Empty;

			// When the area has no columns yet, the add-new target gets a column of its own.
			// Otherwise it is added as a new row in the column at index 2.
			DropTargetRow newVisualizationRoot = (area.Columns.Count == 0 ? area.AddColumn().AddRow() : area.Columns[2].AddRow());
			newVisualizationRoot.AddTarget("Images/DropTargets/AddNew-KPI-chart.svg",
				Localization.Format(WebControlResources.DropTargetDescriptionKpiAddNew, columnName),
				args => plot.KpiCollection.OnDropDataColumn(column),
				isEnabled);
		}
	}
}
