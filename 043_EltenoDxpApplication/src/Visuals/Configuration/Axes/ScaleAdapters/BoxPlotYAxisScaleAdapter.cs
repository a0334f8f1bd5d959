/*
 * Maps a box plot's Y axis to one configured scale that carries label, position, range and
 * formatting state, and writes that state back to the axis and to its owning box plot. The
 * constructor stores the nearest BoxPlot ancestor in Plot, and both the trigger and the
 * relative-scale write depend on it. Set applies labels, position, reverse, log and relative-scale
 * settings, then formatting, and returns the result of the single-scale range write.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.Axes.ScaleAdapters
{
	internal class BoxPlotYAxisScaleAdapter : BaseScaleAdapter<ScaleAxis>
	{
		internal BoxPlotYAxisScaleAdapter(ScaleAxis scaleAxis, Action<ConfiguredScale, CategoryKey, FormattingOperations> handleFormattingAction, Func<AxisFormattingKey, FormattingNode> getFormattingNode) : base(handleFormattingAction, getFormattingNode)
		{
			ScaleType = ScaleType.SingleScale;
			AxisFormattingKey = AxisFormattingKey.YAxisFormatting;
			// Plot keeps the ancestor found here unless it is reassigned; GetTriggers and Set use
			// it, while GetDefaultScales looks the ancestor up again.
			Plot = scaleAxis.Context.GetAncestor<BoxPlot>();
		}

		public BoxPlot Plot { get; set; }

		public override Trigger GetTriggers
		{
			// Reacts to changes of the plot's UseRelativeScale property, which is the one box-plot
			// setting this adapter writes outside the axis.
			get { return Trigger.CreatePropertyTrigger(Plot, BoxPlot.PropertyNames.UseRelativeScale); }
		}

		internal override List<ConfiguredScale> GetDefaultScales(ScaleAxis scaleAxis)
		{
			List<ConfiguredScale> configuredScales = new List<ConfiguredScale>();

			Scale scale = scaleAxis.Scale;
			BoxPlot plot = scaleAxis.Context.GetAncestor<BoxPlot>();

			configuredScales.Add(new ConfiguredScale
				(AxisFormattingKey,
					AxisScaleSettings.GetScaleSettings(scaleAxis, plot),
					GeneralScaleIdentifier.XY.ToString(),
					GeneralScaleIdentifier.XY.ToString(),
					new LabelVisibilitySettings(scale.ShowLabels,
						new LabelOrientationState(scale.LabelOrientation, true),
						new MaximumNumberLabelsSettings(2,
							MaximumNumberLabels,
							scale.ShowLabels,
							scale.LabelLayout == ScaleLabelLayout.MaximumNumberOfTicks,
							scale.MaximumNumberOfTicks)
					),
					scalePosition: new ScalePositionState(scale.Dock),
					scaleRange: ScaleRange.GetScaleRange(scaleAxis, ScaleType),
					formatting: GetFormattingNode(AxisFormattingKey)?.CreateBaseSettings(scaleAxis, CategoryKey.Empty)
				));
			return configuredScales;
		}

		internal override bool Set(ScaleAxis scaleAxis, AxisSettings axisSettings)
		{
			var defaultConfiguredScale = axisSettings.DefaultScales[0];

			if (defaultConfiguredScale == null)
			{
				return false;
			}

			SetLabelVisibility(scaleAxis.Scale, defaultConfiguredScale.LabelVisibility);
			SetScalePosition(scaleAxis.Scale, defaultConfiguredScale.ScalePosition);
			var scaleSettings = defaultConfiguredScale.ScaleSettings;

			void SetUseRelativeScale()
			{
				// A null UseRelativeScale entry or a null IsChecked gives no value, so the plot
				// property is left untouched rather than set to false.
				var relativeScale = scaleSettings.UseRelativeScale?.IsChecked;
				if (!relativeScale.HasValue)
				{
					return;
				}

				Plot.UseRelativeScale = relativeScale.Value;
			}

			SetReverseScale(scaleAxis, scaleSettings);
			SetLogScale(scaleAxis, scaleSettings);
			// Relative scale is written after reverse and log and before formatting and range, so
			// the range write comes last.
			SetUseRelativeScale();

			HandleFormatting(defaultConfiguredScale, CategoryKey.Empty, FormattingOperations.Set);
			return SetSingleScaleRange(scaleAxis, defaultConfiguredScale, ScaleType.SingleScale);
		}

		internal override void CopyFormatter(ScaleAxis fromAxis, ScaleAxis toAxis, AxisSettings axisSettings)
		{
			FormattingWebAdapter.CopyFormatter(fromAxis, toAxis, CategoryKey.Empty);
		}
	}
}
