/*
 * Exposes a scatter plot's line connection options to the panel: placement, marker colour, custom
 * colour, width and arrows. It also exposes the two axes that define which points are connected
 * and in what order. Get packs the current values, plus the fixed width range and default, into
 * one settings object. Set applies each optional field that is present. The trigger watches those
 * five properties on the LineConnection node. The unqualified PropertyNames resolves to
 * LineConnection's through the using static import.
 */
using static Elteno.Dxp.Application.Visuals.LineConnection;
using Elteno.Dxp.Framework.DocumentModel;
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Properties;

namespace Elteno.Dxp.Application.Visuals.Configuration.LineConnection
{
	#pragma warning disable ELTENO002 // Visual-specific pull request exception.
	internal class LineConnectionConfiguration : ConfigurableProperty<ScatterPlot, LineConnectionSettings>
	{
		/// <summary>
		/// These are the width bounds that Get reports and Set enforces. DefaultWidth is only
		/// reported.
		/// </summary>
		const int MinimumWidth = 1;
		const int MaximumWidth = 10;
		const int DefaultWidth = 2;

		public LineConnectionConfiguration(ScatterPlot visualization) : base(visualization)
		{
		}

		public override PropertyInvariantName InvariantName
		{
			get { return PropertyInvariantName.LineConnection; }
		}

		public static LineConnectionConfiguration Create(ScatterPlot visualization)
		{
			return new LineConnectionConfiguration(visualization);
		}

		public override Dictionary<AxisTrayKey, Axis> GetAxes()
		{
			// The two tray keys map to the connection axis and the order axis of the same
			// LineConnection object.
			return new Dictionary<AxisTrayKey, Axis>
			{
				{ AxisTrayKey.LineConnection, Node.LineConnection.ConnectionAxis },
				{ AxisTrayKey.LineOrder, Node.LineConnection.OrderAxis }
			};
		}

		public override LineConnectionSettings Get(ScatterPlot visualizationSnapshot)
		{
			// The width is cast to int, so any fractional part is dropped before it reaches the
			// panel.
			return new LineConnectionSettings(
				MinimumWidth, 
				MaximumWidth,
				visualizationSnapshot.LineConnection.IsBackground,
				visualizationSnapshot.LineConnection.UseMarkerColor,
				ColorTranslator.ToHtml(visualizationSnapshot.LineConnection.Color),
				(int)visualizationSnapshot.LineConnection.Width,
				DefaultWidth,
				visualizationSnapshot.LineConnection.ShowArrows
			);
		}
		public override Trigger GetOnChangeTrigger()
		{
			// A change to any one of the five properties refreshes the settings.
			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(Node.LineConnection,PropertyNames.IsBackground), 
				Trigger.CreatePropertyTrigger(Node.LineConnection, PropertyNames.UseMarkerColor), 
				Trigger.CreatePropertyTrigger(Node.LineConnection, PropertyNames.Color), 
				Trigger.CreatePropertyTrigger(Node.LineConnection, PropertyNames.Width),
				Trigger.CreatePropertyTrigger(Node.LineConnection, PropertyNames.ShowArrows));
		}

		public override IEnumerable<string> GetSearchStrings(ScatterPlot modelSnapshot)
		{
			yield return Resources.VisualizationPropertiesPanel_Tab_Configuration;
			yield return Resources.VisualizationPropertiesPanel_LineConnection_Header_Label;
			yield return Resources.VisualizationPropertiesPanel_LineConnection_Line_Per_Value;
			yield return Resources.VisualizationPropertiesPanel_LineConnection_Placement;
			yield return Resources.VisualizationPropertiesPanel_LineConnection_Placement_Background;
			yield return Resources.VisualizationPropertiesPanel_LineConnection_Placement_Foreground;
			yield return Resources.VisualizationPropertiesPanel_LineConnection_Color;
			yield return Resources.VisualizationPropertiesPanel_LineConnection_Color_As_Marker;
			yield return Resources.VisualizationPropertiesPanel_LineConnection_Color_Custom;
			yield return Resources.VisualizationPropertiesPanel_LineConnection_Width;
			yield return Resources.VisualizationPropertiesPanel_LineConnection_Show_Arrows;
			yield return Resources.VisualizationPropertiesPanel_Card_with_axis_expression_search_term;
			// When LineConnection is null, the null-conditional makes both of these yield null
			// entries instead of throwing.
			yield return modelSnapshot.LineConnection?.ConnectionAxis.Expression;
			yield return modelSnapshot.LineConnection?.OrderAxis.Expression;
		}

		public override (LineConnectionSettings, bool) Set(LineConnectionSettings settings)
		{
			if (settings.IsBackground.HasValue)
			{
				Node.LineConnection.IsBackground = settings.IsBackground.Value;
			}
			if (settings.UseMarkerColor.HasValue)
			{
				Node.LineConnection.UseMarkerColor = settings.UseMarkerColor.Value;
			}
			// A null colour string leaves the colour as it is. A non-null string is parsed by
			// FromHtml with no catch here, unlike LineColorConfiguration. If parsing fails, the
			// exception leaves Set after IsBackground and UseMarkerColor have already been
			// written.
			if (settings.Color != null)
			{
				Node.LineConnection.Color = ColorTranslator.FromHtml(settings.Color);
			}
			if (settings.Width.HasValue)
			{
				// Out-of-range widths are pulled to the nearest bound, so 15 becomes 10 and 0
				// becomes 1.
				Node.LineConnection.Width = settings.Width.Value.Clamp(MinimumWidth,MaximumWidth);
			}
			if (settings.ShowArrows.HasValue)
			{
				Node.LineConnection.ShowArrows = settings.ShowArrows.Value;
			}
			return (settings, false);
		}
	}
	#pragma warning restore ELTENO002 // Visual-specific pull request exception.
}
