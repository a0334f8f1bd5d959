namespace Elteno.Dxp.Web.Forms.Visuals.Plots.PlotInteraction
{
	using System;

	using Elteno.Dxp.Application.Visuals;
	using Elteno.Dxp.Application.Visuals.Components;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Json;

	/// <summary>
	/// PlotInteraction for BarChart. Should only be interacting with BarChart properties.
	/// </summary>
	[DoNotUseOutsideAssembly]
	class BarChartPlotInteraction : FilterRulesPlotInteraction<BarChart>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="BarChartPlotInteraction"/> class.
		/// </summary>
		/// <param name="visualization">The bar chart</param>
		/// <param name="pickInfo">The plot 2d pick info, holds the some of the pick logic</param>
		/// <param name="formattingWebControl">The formatting web control, used in shared formatting interactions</param>
		internal BarChartPlotInteraction(BarChart visualization, Plot2dPickInfo pickInfo, FormattingWebControl formattingWebControl) : base(visualization,pickInfo, formattingWebControl)
		{
		}

		/// <summary>
		/// When overridden in a derived class. Creates the settings specific to the derived class.
		/// </summary>
		/// <param name="bundle">The bundle to add settings to.</param>
		protected override void CreateSettingsCore(JsonBundle bundle)
		{
			// Base settings come first, so the top-N settings added there precede the bar-specific
			// ones.
			base.CreateSettingsCore(bundle);
			var scaleAxis = this.ScaleAxis;

			if (scaleAxis != null)
			{
				this.AddFormattingSettings(scaleAxis, bundle);
				this.AddReferenceLineSettings(scaleAxis, bundle);
				this.AddTimeRangeLimitSettings(scaleAxis, bundle);

				// Label visibility belongs to the Y axis panel and orientation, stacking and
				// sorting to the X axis panel, so each shows only for its axis.
				if (scaleAxis == this.LivePlot.YAxis)
				{
					bundle.Add("labelVisibilityShowAll", this.LivePlot.LabelVisibility == LabelVisibility.All);
				}

				if (Equals(scaleAxis, this.LivePlot.XAxis))
				{
					bundle.Add("orientation", this.LivePlot.Orientation.ToString());
					bundle.Add("stackMode", this.LivePlot.StackMode.ToString());

					// Bar sorting is offered only when the X axis is in linear mode.
					if (this.LivePlot.XAxis.AxisMode == AxisMode.Continuous)
					{
						bundle.Add("sortedBars", this.LivePlot.SortedBars);
					}
				}
			}
		}

		/// <summary>
		/// Applies the changes core.
		/// </summary>
		/// <param name="property">The property.</param>
		/// <param name="args">The argument passed from javascript.</param>
		/// <returns>True if the change has been processed/handled by the visual element; otherwise false.</returns>
		protected override bool ApplyChangesCore(string property, JsonBundle args)
		{
			if ("stackMode".Equals(property, StringComparison.Ordinal))
			{
				// Parsing is case-insensitive; an unknown value is ignored but still counted as
				// handled.
				if (Enum.TryParse(args.GetString("value", null), true, out StackMode parsedStackMode))
				{
					LivePlot.StackMode = parsedStackMode;
				}

				return true;
			}

			if ("orientation".Equals(property, StringComparison.Ordinal))
			{
				if (Enum.TryParse(args.GetString("value", null), true, out BarChartOrientation orientation))
				{
					// Changing orientation goes through a method that also applies the chart's
					// heuristics, rather than a plain property set.
					this.LivePlot.ChangeOrientationAndPerformHeuristics(orientation);
				}

				return true;
			}

			if ("sortedBars".Equals(property, StringComparison.Ordinal))
			{
				LivePlot.SortedBars = args.GetBool("value", false);
				return true;
			}

			if ("labelVisibilityShowAll".Equals(property, StringComparison.Ordinal))
			{
				// Unchecking shows labels only for marked items rather than hiding them.
				LivePlot.LabelVisibility = args.GetBool("value", false) ? LabelVisibility.All : LabelVisibility.Marked;
				return true;
			}

			return base.ApplyChangesCore(property, args);
		}
	}
}
