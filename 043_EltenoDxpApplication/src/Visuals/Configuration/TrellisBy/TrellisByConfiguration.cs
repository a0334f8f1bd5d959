/*
 * Maps a trellis visualization's Trellis node to the Trellis by settings: the mode, the panel axis
 * with manual row and column counts, and the row, column and page axes. Get builds these from the
 * current axes. Each tray also reports whether advanced settings are enabled, which depends on the
 * VisualizationData service having a data table reference. Set applies the subset chosen by the
 * operation, and the change trigger watches the trellis properties plus that data table reference
 * so the advanced flag stays current.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.TrellisBy
{
	internal class TrellisByConfiguration : ConfigurableProperty<TrellisVisualization, TrellisSettings>
	{
		/// <summary>
		/// Bounds for the manual counts; the same 1 and 1000 appear as literals in the spinner
		/// settings and in IsValid.
		/// </summary>
		private const int MaxNumOfPanels = 1000;

		private const int MinNumOfPanels = 1;

		private TrellisByConfiguration(TrellisVisualization visualization)
			: base(visualization)
		{
		}

		public override PropertyInvariantName InvariantName => PropertyInvariantName.TrellisBy;

		public static TrellisByConfiguration Create(TrellisVisualization visualization)
		{
			return new TrellisByConfiguration(visualization);
		}

		public override TrellisSettings Get(TrellisVisualization trellisVisualizationSnapshot)
		{
			Trellis trellis = trellisVisualizationSnapshot.Trellis;
			// The spinners carry the range 1 to 1000 and the current manual counts.
			PanelSettings panelSettings = new PanelSettings(new IntSpinnerSettings(1, 1000, new int?(trellis.ManualRowCount)), new IntSpinnerSettings(1, 1000, new int?(trellis.ManualColumnCount)), CreateTraySettings(trellis.PanelAxis), trellis.ManualLayout);
			RowsColumnsSettings rowsColumnsSettings = new RowsColumnsSettings(CreateTraySettings(trellis.RowAxis), CreateTraySettings(trellis.ColumnAxis), CreateTraySettings(trellis.PageAxis));
			return new TrellisSettings(trellis.TrellisMode, panelSettings, rowsColumnsSettings);
			TraySettings CreateTraySettings(TrellisAxis trellisAxis)
			{
				// A tray reports its expression, whether that expression is empty, whether
				// advanced settings apply, and the axis error message.
				return new TraySettings(trellisAxis.Expression, Axis.IsEmptyExpression(trellisAxis.Expression), IsAdvancedSettingsEnabled(trellisAxis), trellisAxis.ErrorMessage);
			}
		}

		public override Dictionary<AxisTrayKey, Axis> GetAxes()
		{
			return new Dictionary<AxisTrayKey, Axis>
			{
				[AxisTrayKey.TrellisRow] = (Axis)base.Node.Trellis.RowAxis,
				[AxisTrayKey.TrellisColumn] = (Axis)base.Node.Trellis.ColumnAxis,
				[AxisTrayKey.TrellisPage] = (Axis)base.Node.Trellis.PageAxis,
				[AxisTrayKey.TrellisPanel] = (Axis)base.Node.Trellis.PanelAxis
			};
		}

		public override Trigger GetOnChangeTrigger()
		{
			// The second trigger is needed because IsAdvancedSettingsEnabled reads
			// DataTableReference. Without it, the trays would keep an outdated advanced flag after
			// the data table reference changes.
			return Trigger.CreateCompositeTrigger(Trigger.CreatePropertyTrigger(base.Node.Trellis, Trellis.PropertyNames.TrellisMode, Trellis.PropertyNames.ManualLayout, Trellis.PropertyNames.ManualRowCount, Trellis.PropertyNames.ManualColumnCount), Trigger.CreatePropertyTrigger(base.Node.Context.GetService<VisualizationData>(), VisualizationData.PropertyNames.DataTableReference));
		}

		public override IEnumerable<string> GetSearchStrings(TrellisVisualization trellisVisualization)
		{
			yield return Resources.VisualizationPropertiesPanel_Tab_Configuration;
			yield return Resources.VisualizationPropertiesPanel_Trellis_Card_Header;
			yield return Resources.VisualizationPropertiesPanel_Card_with_axis_expression_search_term;
			yield return Resources.VisualizationPropertiesPanel_Trellis_Card_Rows_Tray_Label;
			yield return Resources.VisualizationPropertiesPanel_Trellis_Card_Columns_Tray_Label;
			yield return Resources.VisualizationPropertiesPanel_Trellis_Card_Trellis_Type_Panels;
			yield return Resources.VisualizationPropertiesPanel_Trellis_Card_Panels_Tray_Label;
			// Row, column and page expressions are searchable; the panel axis expression is not
			// included.
			yield return trellisVisualization.Trellis.RowAxis.Expression;
			yield return trellisVisualization.Trellis.ColumnAxis.Expression;
			yield return trellisVisualization.Trellis.PageAxis.Expression;
		}

		public override (TrellisSettings, bool) Set(TrellisSettings settings)
		{
			(TrellisSettings, bool) result = default((TrellisSettings, bool));
			// SetTrellisByType writes only the mode, and Set writes only the panel settings. Any
			// other operation writes mode, panel, rows and columns together.
			switch (settings.Operation)
			{
			case TrellisOperations.SetTrellisByType:
				base.Node.Trellis.TrellisMode = settings.TrellisType;
				break;
			case TrellisOperations.Set:
				SetPanelSettings();
				break;
			default:
				base.Node.Trellis.TrellisMode = settings.TrellisType;
				SetPanelSettings();
				SetRowsColumnSettings();
				break;
			}
			result.Item1 = settings;
			result.Item2 = false;
			return result;
			void SetPanelSettings()
			{
				PanelSettings panelSettings = settings.PanelSettings;
				// A null expression means no change, so partial settings keep the current panel
				// axis.
				if (panelSettings.Panel.Expression != null)
				{
					base.Node.Trellis.PanelAxis.Expression = panelSettings.Panel.Expression;
				}
				if (panelSettings.IsManualLayoutChecked.HasValue)
				{
					bool value = panelSettings.IsManualLayoutChecked.Value;
					base.Node.Trellis.ManualLayout = value;
					// Counts are written only when manual layout is being turned on. Turning it
					// off, or leaving the flag null, keeps the stored counts.
					if (value)
					{
						int? value2 = panelSettings.MaxNumOfRows.Value;
						// Out-of-range counts are dropped rather than clamped: 0 and 1001 leave
						// the stored count unchanged, while 1000 is applied.
						if (value2.HasValue && IsValid(value2.Value))
						{
							base.Node.Trellis.ManualRowCount = value2.Value;
						}
						int? value3 = panelSettings.MaxNumOfColumns.Value;
						if (value3.HasValue && IsValid(value3.Value))
						{
							base.Node.Trellis.ManualColumnCount = value3.Value;
						}
					}
				}
			}
			void SetRowsColumnSettings()
			{
				RowsColumnsSettings rowsColumnsSettings = settings.RowsColumnsSettings;
				// Each axis is updated on its own and only when its expression is non-null.
				if (rowsColumnsSettings.Column.Expression != null)
				{
					base.Node.Trellis.ColumnAxis.Expression = rowsColumnsSettings.Column.Expression;
				}
				if (rowsColumnsSettings.Row.Expression != null)
				{
					base.Node.Trellis.RowAxis.Expression = rowsColumnsSettings.Row.Expression;
				}
				if (rowsColumnsSettings.Page.Expression != null)
				{
					base.Node.Trellis.PageAxis.Expression = rowsColumnsSettings.Page.Expression;
				}
			}
			bool IsValid(int value)
			{
				if (value >= 1)
				{
					return value <= 1000;
				}
				return false;
			}
		}

		private static bool IsAdvancedSettingsEnabled(Axis axis)
		{
			// The null-conditional makes a missing VisualizationData service count as disabled.
			return axis.Context.GetService<VisualizationData>()?.DataTableReference != null;
		}
	}
}
