/*
 * Builds the non-professional properties panel for a scatter plot. A nested properties object
 * watches many plot, layer, axis and line-connection settings through triggers and refreshes the
 * panel whenever any of them changes. It also registers axis tray controls and formatting
 * sections, and exchanges state with the client in both directions: callbacks from the client are
 * applied to the plot, and settings are written into a JSON bundle. The shape mode is derived from
 * the marker class plus a local flag, so the panel can show "shape by column" before any shape
 * column has been chosen.
 */
using System;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using Elteno.Dxp.Data.Expressions;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	/// <summary>
	/// The properties of a Scatter Plot.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ScatterPlotPropertiesButton : VisualPropertiesWebControl<ScatterPlot>
	{
		public ScatterPlotPropertiesButton(ScatterPlot scatterPlot, Guid plotWebViewId) : base(scatterPlot, plotWebViewId, false)
		{
		}

		/// <summary>
		/// Builds a new properties object for the current plot on every call; the popout and
		/// context flags are not used here.
		/// </summary>
		protected override VisualPropertiesBase InitializePropertiesCore(bool openingPopout, bool contextSensitive)
		{
			return new ScatterPlotProperties(Content);
		}

		private sealed class ScatterPlotProperties : VisualProperties<ScatterPlot>
		{
			/// <summary>
			/// Remembers that the user chose shape-by-column while the shape axis expression may
			/// still be empty. Without it, CreateSettingsCore would report "FixedShape" until a
			/// column is picked.
			/// </summary>
			private bool shapeByColumn;

			public ScatterPlotProperties(ScatterPlot scatterPlot)
				: base(scatterPlot)
			{
				// Starts true only when markers are simple and a shape expression is already set,
				// which matches what CreateSettingsCore would derive from the model alone.
				shapeByColumn = (Content.MarkerClass == MarkerClass.Simple) && !Content.ShapeAxis.PlotExpression.IsEmpty;

				Trigger sizeByColumnChanged = Trigger.CreatePropertyTrigger(Content, ScatterPlot.PropertyNames.MarkerSize);
				Trigger jitterChanged = Trigger.CreatePropertyTrigger(Content, ScatterPlot.PropertyNames.XJitter, ScatterPlot.PropertyNames.YJitter);
				// Subtree trigger, so a change to DefaultShape on any ShapeAxis under the plot
				// fires it.
				Trigger shapeChanged = Trigger.CreateSubTreeTrigger(Content, typeof(ShapeAxis), ShapeAxis.PropertyNames.DefaultShape);
				// Fires on label visibility, limit, layout and empty-label changes on the layer,
				// and also on edits to the label column's expression.
				Trigger labelColumnChanged = Trigger.CreateCompositeTrigger(
					Trigger.CreatePropertyTrigger(Content.ScatterLayer, ScatterLayer.PropertyNames.LabelVisibility, ScatterLayer.PropertyNames.MaxNumberOfLabels, ScatterLayer.PropertyNames.MarkerLabelLayout, ScatterLayer.PropertyNames.ShowEmptyLabels),
					Trigger.CreatePropertyTrigger(Content.ScatterLayer.LabelColumn, ExpressionColumn.PropertyNames.Expression));
				Trigger lineConnectionChanged = Trigger.CreateCompositeTrigger(
					Trigger.CreatePropertyTrigger(Content.LineConnection.ConnectionAxis, Axis.PropertyNames.Expression),
					Trigger.CreatePropertyTrigger(Content.LineConnection.OrderAxis, Axis.PropertyNames.Expression));
				Trigger connectionSettingsChanged = Trigger.CreatePropertyTrigger(Content.LineConnection, LineConnection.PropertyNames.Color, LineConnection.PropertyNames.IsBackground,
					LineConnection.PropertyNames.ShowArrows, LineConnection.PropertyNames.UseMarkerColor, LineConnection.PropertyNames.Width);
				// Covers both halves of the shape mode: the shape axis expression and the marker
				// class.
				Trigger shapeByChanged = Trigger.CreateCompositeTrigger(
					Trigger.CreatePropertyTrigger(Content.ShapeAxis, Axis.PropertyNames.Expression),
					Trigger.CreatePropertyTrigger(Content, ScatterPlot.PropertyNames.MarkerClass));
				Trigger manualZoomChanged = Trigger.CreateSubTreeTrigger(Content, typeof(ScaleAxisBase), ScaleAxisBase.PropertyNames.ManualZoom);
				Trigger scaleInvertedChanged = Trigger.CreateSubTreeTrigger(Content, typeof(ScaleAxisBase), ScaleAxisBase.PropertyNames.IndividualScaling, ScaleAxisBase.PropertyNames.IndividualScalingMode);
				// Joins the X and Y scale formatting triggers so that a format change on either
				// axis refreshes the panel.
				Trigger formattingChange = Trigger.CreateCompositeTrigger(Content.XAxis.Scale.Formatting.CreateFormattingTrigger(), Content.YAxis.Scale.Formatting.CreateFormattingTrigger());
				Trigger reverseOrderingChanged = Trigger.CreatePropertyTrigger(Content.ScatterLayer.DrawingOrderAxis, OrderByAxis.PropertyNames.Reversed);
				Trigger rotateClockwiseChanged = Trigger.CreatePropertyTrigger(Content.ScatterLayer.MarkerRotationAxis, MarkerRotationAxis.PropertyNames.RotateClockwise,
					Axis.PropertyNames.PlotExpression);

				// Every trigger above goes to one handler, HandleUpdates, so any of these changes
				// refreshes the whole panel.
				AddEventHandler(HandleUpdates, jitterChanged, sizeByColumnChanged, shapeChanged, labelColumnChanged, lineConnectionChanged,
					connectionSettingsChanged, shapeByChanged, manualZoomChanged, scaleInvertedChanged, formattingChange, reverseOrderingChanged, rotateClockwiseChanged);


				AddAdditionalControl("ConnectionAxis", new AxisTrayWebViewControl(scatterPlot.LineConnection.ConnectionAxis));
				AddAdditionalControl("OrderAxis", new AxisTrayWebViewControl(scatterPlot.LineConnection.OrderAxis));
				AddAdditionalControl("ColorAxis", new AxisTrayWebViewControl(scatterPlot.ColorAxis));
				AddAdditionalControl("SizeAxis", new AxisTrayWebViewControl(scatterPlot.SizeAxis));
				AddAdditionalControl("RotationAxis", new AxisTrayWebViewControl(scatterPlot.ScatterLayer.MarkerRotationAxis));
				AddAdditionalControl("MarkerByAxis", new AxisTrayWebViewControl(scatterPlot.MarkerByAxis));
				AddAdditionalControl("ShapeByExpression", new AxisTrayWebViewControl(scatterPlot.ShapeAxis));
				AddAdditionalControl("LabelColumn", new AxisTrayWebViewControl(scatterPlot.ScatterLayer.LabelColumn));
				AddAdditionalControl("XAxis", new AxisTrayWebViewControl(scatterPlot.XAxis));
				AddAdditionalControl("YAxis", new AxisTrayWebViewControl(scatterPlot.YAxis));
				AddFormattingSettings("XAxisFormatting", scatterPlot.XAxis);
				// The Y axis gets multiple-scales formatting settings; the X axis uses the single
				// formatting section added just above.
				AddMultipleScalesFormattingSettings(this.Content.YAxis);
				AddAdditionalControl("DrawingOrderAxis", new AxisTrayWebViewControl(scatterPlot.DrawingOrderAxis));
			}

			protected override void ServicesAvailable()
			{
				base.ServicesAvailable();
				// Error-bar settings for both axes are set up here, after the base call, rather
				// than in the constructor.
				ErrorBars(Content.XAxis, Content.YAxis);
			}

			protected override bool ApplyActionCore(string callbackIdentifier, string arguments)
			{
				// Scatter-layer callbacks are tried first; when that helper handles the
				// identifier, nothing below runs.
				if (ScatterLayerPropertiesButton.ApplyAction(callbackIdentifier, arguments, Content.ScatterLayer))
				{
					return true;
				}

				if ("ShapeByMode".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					// The flag is cleared for every argument, including Tile, Chart and
					// unrecognized values, so only the ShapeByColumn branch leaves it set.
					shapeByColumn = false;

					if (arguments.Equals("FixedShape", StringComparison.Ordinal))
					{
						// Marker class and the emptied shape expression change in one transaction,
						// which makes the switch a single model change.
						Content.Transactions.ExecuteTransaction(() =>
							{
								Content.MarkerClass = MarkerClass.Simple;
								Content.ShapeAxis.PlotExpression = PlotExpressionParsed.EmptyCategorical;
							});
						
						// HandleUpdates is called directly because the flag is a field, not a
						// model property. If the plot already had simple markers and an empty
						// expression, no watched property would change and no trigger would
						// refresh the panel.
						if(Content.MarkerClass == MarkerClass.Simple)
						{
							HandleUpdates();
						}
					}
					else if (arguments.Equals("ShapeByColumn", StringComparison.Ordinal))
					{
						shapeByColumn = true;

						// Only the marker class changes; the shape expression is kept. The flag
						// makes CreateSettingsCore report "ShapeByColumn" even when the expression
						// is empty.
						Content.MarkerClass = MarkerClass.Simple;
						if (Content.MarkerClass == MarkerClass.Simple)
						{
							HandleUpdates();
						}
					}
					else if (arguments.Equals("Tile", StringComparison.Ordinal))
					{
						Content.MarkerClass = MarkerClass.Tile;
					}
					else if (arguments.Equals("Chart", StringComparison.Ordinal))
					{
						Content.MarkerClass = MarkerClass.Chart;
					}

					// The callback counts as handled even if the argument matched none of the
					// modes.
					return true;
				}
				else if ("XManualZoom".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					bool manual;
					// Arguments that do not parse as a boolean are ignored, but the callback still
					// counts as handled.
					if (Boolean.TryParse(arguments, out manual))
					{
						Content.XAxis.ManualZoom = manual;
					}
					return true;
				}
				else if ("YManualZoom".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					bool manual;
					if (Boolean.TryParse(arguments, out manual))
					{
						Content.YAxis.ManualZoom = manual;
					}
					return true;
				}
				else if ("ScaleMode".Equals(callbackIdentifier, StringComparison.Ordinal))
				{
					ScaleMode mode;
					// Enum.TryParse is case-sensitive by default; CreateSettingsCore sends the
					// mode using ToString, so the value round-trips. Unparsable input leaves the
					// scale mode unchanged.
					if (Enum.TryParse(arguments, out mode))
					{
						ScaleModeHelper.UpdateScaleMode(Content.YAxis, mode);
					}
					return true;
				}
				else if ("RotateClockwise".Equals(callbackIdentifier, StringComparison.Ordinal))
                {
					bool rotateClockwise;
					if (Boolean.TryParse(arguments, out rotateClockwise))
					{
						Content.ScatterLayer.MarkerRotationAxis.RotateClockwise = rotateClockwise;
					}
					return true;
				}

				// Identifiers not matched here go to the base class.
				return base.ApplyActionCore(callbackIdentifier, arguments);
			}

			protected override void CreateSettingsCore(JsonBundle bundle)
			{
				ScatterLayerPropertiesButton.CreateSettings(bundle, Content.ScatterLayer);

				if (Content.MarkerClass == MarkerClass.Simple)
				{
					// Example: simple markers, empty shape expression, flag false gives
					// "FixedShape". The same model with the flag true, or any non-empty
					// expression, gives "ShapeByColumn".
					bundle["ShapeByMode"] = Content.ShapeAxis.PlotExpression.IsEmpty && !shapeByColumn ? "FixedShape" : "ShapeByColumn";
				}
				else if (Content.MarkerClass == MarkerClass.Tile)
				{
					bundle["ShapeByMode"] = "Tile";
				}
				else
				{
					// Every marker class other than Simple and Tile is reported as "Chart".
					bundle["ShapeByMode"] = "Chart";
				}

				bundle["XManualZoom"] = Content.XAxis.ManualZoom;
				bundle["YManualZoom"] = Content.YAxis.ManualZoom;
				bundle["ScaleMode"] = ScaleModeHelper.GetScaleMode(Content.YAxis).ToString();
				// Sent as the strings "true" and "false", while the zoom flags above are sent as
				// booleans; Boolean.TryParse accepts both spellings on the way back.
				bundle["RotateClockwise"] = Content.ScatterLayer.MarkerRotationAxis.RotateClockwise ? "true" : "false";
				// Rotation controls are enabled only when the rotation axis has an expression.
				bundle["RotateControlsEnabled"] = !Content.ScatterLayer.MarkerRotationAxis.PlotExpression.IsEmpty;
			}
		}
	}
}
