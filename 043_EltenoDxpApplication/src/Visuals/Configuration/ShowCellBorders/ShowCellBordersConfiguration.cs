/*
 * Maps a single "show cell borders" toggle onto three table-like visualizations that store it
 * differently. The abstract ShowCellBordersConfiguration fixes the invariant name and search
 * strings, and turns Set into a call to SetShowCellBorders. Each concrete class reads and writes
 * its own property: ShowGridlines for CrossTablePlot, ShowCellBorders for GraphicalTable, and
 * CellBorderStyle for TablePlotBase. Each one's trigger watches the property it writes. Every
 * concrete constructor is private, so instances come only from the static Create methods.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.ShowCellBorders
{
	internal class CrossTableCellBordersConfiguration : ShowCellBordersConfiguration<CrossTablePlot>
	{
		private CrossTableCellBordersConfiguration(CrossTablePlot visualization) : base(visualization)
		{
		}

		public static CrossTableCellBordersConfiguration Create(CrossTablePlot visualization)
		{
			return new CrossTableCellBordersConfiguration(visualization);
		}

		public override ShowCellBordersSettings Get(CrossTablePlot visualizationSnapshot)
		{
			// The toggle is the cross table's ShowGridlines value, read from the snapshot.
			return new ShowCellBordersSettings { IsEnabled = visualizationSnapshot.ShowGridlines };
		}

		public override Trigger GetOnChangeTrigger()
		{
			return Trigger.CreatePropertyTrigger(
				Node,
				CrossTablePlot.PropertyNames.ShowGridlines);
		}

		public override void SetShowCellBorders(ShowCellBordersSettings setting)
		{
			// A null IsEnabled leaves ShowGridlines untouched.
			if (setting.IsEnabled != null)
			{
				Node.ShowGridlines = setting.IsEnabled.Value;
			}
		}
	}

	internal class GraphicalTableCellBordersConfiguration : ShowCellBordersConfiguration<GraphicalTable>
	{
		private GraphicalTableCellBordersConfiguration(GraphicalTable visualization) : base(visualization)
		{
		}

		public static GraphicalTableCellBordersConfiguration Create(GraphicalTable visualization)
		{
			return new GraphicalTableCellBordersConfiguration(visualization);
		}

		public override ShowCellBordersSettings Get(GraphicalTable visualizationSnapshot)
		{
			return new ShowCellBordersSettings { IsEnabled = visualizationSnapshot.ShowCellBorders };
		}

		public override Trigger GetOnChangeTrigger()
		{
			// The trigger fires only on ShowCellBorders, the one property this class reads and
			// writes.
			return Trigger.CreatePropertyTrigger(Node, GraphicalTable.PropertyNames.ShowCellBorders);
		}

		public override void SetShowCellBorders(ShowCellBordersSettings setting)
		{
			// Null means "not specified". The graphical table keeps whatever border state it has.
			if (setting.IsEnabled != null)
			{
				Node.ShowCellBorders = setting.IsEnabled.Value;
			}
		}
	}

	/// <summary>
	/// Set always hands the settings to SetShowCellBorders and echoes them back with false.
	/// Subclasses decide how a null value is handled.
	/// </summary>
	internal abstract class ShowCellBordersConfiguration<TVisualization> : ConfigurableProperty<TVisualization, ShowCellBordersSettings>
		where TVisualization : Visualization
	{
		public abstract override ShowCellBordersSettings Get(TVisualization visualizationSnapshot);
		public abstract void SetShowCellBorders(ShowCellBordersSettings setting);
		public abstract override Trigger GetOnChangeTrigger();
		protected ShowCellBordersConfiguration(TVisualization visualization) : base(visualization)
		{
		}

		public override PropertyInvariantName InvariantName
		{
			get { return PropertyInvariantName.ShowCellBorders; }
		}
		public override IEnumerable<string> GetSearchStrings(TVisualization modelSnapshot)
		{
			// Cell-border searches match on its help header, its label or the Appearance tab
			// title. The snapshot is ignored.
			yield return Application.Properties.Resources.VisualizationPropertiesPanel_Show_Cell_Borders_Help_Header;
			yield return Application.Properties.Resources.VisualizationPropertiesPanel_Show_Cell_Borders_Label;
			yield return Application.Properties.Resources.VisualizationPropertiesPanel_Tab_Appearance;
		}

		public override (ShowCellBordersSettings, bool) Set(ShowCellBordersSettings settings)
		{
			SetShowCellBorders(settings);

			return (settings: settings, false);
		}
	}

	internal class TablePlotCellBordersConfiguration : ShowCellBordersConfiguration<TablePlotBase>
	{
		private TablePlotCellBordersConfiguration(TablePlotBase visualization) : base(visualization)
		{
		}

		public static TablePlotCellBordersConfiguration Create(TablePlotBase visualization)
		{
			return new TablePlotCellBordersConfiguration(visualization);
		}

		public override ShowCellBordersSettings Get(TablePlotBase visualizationSnapshot)
		{
			// Only Solid counts as enabled. Any other CellBorderStyle value reads as false.
			return new ShowCellBordersSettings { IsEnabled = visualizationSnapshot.CellBorderStyle == TablePlotBase.BorderStyle.Solid };
		}

		public override Trigger GetOnChangeTrigger()
		{
			return Trigger.CreatePropertyTrigger(
				Node,
				TablePlotBase.PropertyNames.CellBorderStyle);
		}

		public override void SetShowCellBorders(ShowCellBordersSettings setting)
		{
			if (setting.IsEnabled != null)
			{
				// The bool maps back as true → Solid and false → None. So a style other than Solid
				// that is read as disabled becomes None if the same settings are written back.
				Node.CellBorderStyle = setting.IsEnabled.Value ? TablePlotBase.BorderStyle.Solid : TablePlotBase.BorderStyle.None;
			}
		}
	}
}
