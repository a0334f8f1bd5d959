namespace Elteno.Dxp.Web.Forms.Visuals.Plots.PlotInteraction
{
	using System;

	using Elteno.Dxp.Application.Visuals;
	using Elteno.Dxp.Application.Visuals.Components;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Json;

	/// <summary>
	/// Plot wrapper for Combination chart.
	/// </summary>
	[DoNotUseOutsideAssembly]
	class CombinationChartPlotInteraction : FittingModelPlotInteractionBase<CombinationChart>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CombinationChartPlotInteraction"/> class.
		/// </summary>
		/// <param name="visualization">The combinationChart!</param>
		/// <param name="pickInfo">The plot2dPickInfo</param>
		/// <param name="formattingWebControl">The formatting web control, used in shared formatting interactions</param>
		internal CombinationChartPlotInteraction(CombinationChart visualization, Plot2dPickInfo pickInfo, FormattingWebControl formattingWebControl) : base(visualization, pickInfo, formattingWebControl)
		{
		}

		/// <summary>
		/// When overridden in a derived class. Creates the settings specific to the derived class.
		/// </summary>
		/// <param name="bundle">The bundle to add settings to.</param>
		protected override void CreateSettingsCore(JsonBundle bundle)
		{
			var scaleAxis = this.ScaleAxis;

			if (scaleAxis != null)
			{
				this.AddFormattingSettings(scaleAxis, bundle);
				this.AddReferenceLineSettings(scaleAxis, bundle);
				this.AddTimeRangeLimitSettings(scaleAxis, bundle);

				// The bars' stack mode uses its own key "stackModeCC", kept apart from the bar
				// chart's "stackMode".
				if (this.LivePlot.XAxis == scaleAxis)
				{
					bundle.Add("stackModeCC", this.LivePlot.Bars.StackMode.ToString());
				}

				if (this.LivePlot.YAxis == scaleAxis)
				{
					bundle.Add("labelVisibilityShowAll", this.LivePlot.LabelVisibility == LabelVisibility.All);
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
			if ("labelVisibilityShowAll".Equals(property, StringComparison.Ordinal))
			{
				LivePlot.LabelVisibility = args.GetBool("value", false) ? LabelVisibility.All : LabelVisibility.Marked;
				return true;
			}

			// After handling, this branch still falls through to the base class.
			if ("stackModeCC".Equals(property, StringComparison.Ordinal))
			{
				if (Enum.TryParse(args.GetString("value", null), true, out StackMode parsedStackMode))
				{
					LivePlot.Bars.StackMode = parsedStackMode;
				}
			}

			return base.ApplyChangesCore(property, args);
		}
	}
}
