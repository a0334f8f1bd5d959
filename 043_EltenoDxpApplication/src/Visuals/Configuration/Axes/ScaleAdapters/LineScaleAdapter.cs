/*
 * Maps a line chart's Y axis to one configured scale, identified by the default-line key, that
 * covers labels, dock position and range but no formatting. Set writes labels, position, reverse
 * and log back to the axis, then returns the outcome of the single-scale range write for the
 * multiple-line scale type.
 */
using System.Collections.Generic;

namespace Elteno.Dxp.Application.Visuals.Configuration.Axes.ScaleAdapters
{
	internal class LineScaleAdapter : BaseScaleAdapter<ScaleAxis>
	{
		internal LineScaleAdapter()
		{
			// The scale type is MultipleLine even though only one configured scale is produced;
			// the same type is passed to the range lookup and to SetSingleScaleRange.
			ScaleType = ScaleType.MultipleLine;
			AxisFormattingKey = AxisFormattingKey.YAxisFormatting;
		}

		internal override List<ConfiguredScale> GetDefaultScales(ScaleAxis scaleAxis)
		{
			var configuredScales = new List<ConfiguredScale>();

			var scale = scaleAxis.Scale;

			configuredScales.Add(new ConfiguredScale(AxisFormattingKey,
					AxisScaleSettings.GetScaleSettings(scaleAxis),
					GeneralScaleIdentifier.DefaultLine.ToString(),
					GeneralScaleIdentifier.DefaultLine.ToString(), 
					new LabelVisibilitySettings(scale.ShowLabels,
						new LabelOrientationState(scale.LabelOrientation, true),
						new MaximumNumberLabelsSettings(2,
							MaximumNumberLabels,
							scale.ShowLabels,
							scale.LabelLayout == ScaleLabelLayout.MaximumNumberOfTicks,
							scale.MaximumNumberOfTicks)
					),
					scalePosition: new ScalePositionState(scale.Dock), 
					scaleRange: ScaleRange.GetScaleRange(scaleAxis, ScaleType)));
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

            SetReverseScale(scaleAxis, scaleSettings);
            SetLogScale(scaleAxis, scaleSettings);

            return SetSingleScaleRange(scaleAxis, defaultConfiguredScale, ScaleType.MultipleLine);
		}
	}
}
