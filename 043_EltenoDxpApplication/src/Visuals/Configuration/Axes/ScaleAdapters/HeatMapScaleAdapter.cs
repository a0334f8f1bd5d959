/*
 * Maps a heat map's X or Y scale axis to one configured scale with label visibility, orientation,
 * tick limit and dock position. Set writes those values back together with reverse, log,
 * formatting and label rendering. The configured scale carries no range or formatting node, and
 * Set returns false whatever it applies.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration.Axes.ScaleAdapters
{
	internal class HeatMapScaleAdapter : BaseScaleAdapter<ScaleAxis>
	{
		internal HeatMapScaleAdapter(ScaleAxis scaleAxis, Action<ConfiguredScale, CategoryKey, FormattingOperations> handleFormattingAction, Func<AxisFormattingKey, FormattingNode> getFormattingNode) : base(handleFormattingAction, getFormattingNode)
		{
			ScaleType = ScaleType.SingleScale;
			// The match is ordinal: only the exact name "X" selects X formatting, and every other
			// axis name selects Y.
			AxisFormattingKey = scaleAxis.Name.EqualsOrdinal("X") ? Configuration.AxisFormattingKey.XAxisFormatting : Configuration.AxisFormattingKey.YAxisFormatting;
		}

		internal override List<ConfiguredScale> GetDefaultScales(ScaleAxis scaleAxis)
		{
			var configuredScales = new List<ConfiguredScale>();

			var scale = scaleAxis.Scale;

			configuredScales.Add(new ConfiguredScale(AxisFormattingKey,
					AxisScaleSettings.GetScaleSettings(scaleAxis),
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
					new ScalePositionState(scale.Dock))
			);
			return configuredScales;
		}

		internal override bool Set(ScaleAxis scaleAxis, AxisSettings axisSettings)
		{
			var defaultConfiguredScale = axisSettings.DefaultScales[0];

			// A null first entry stops the write before any axis property changes.
			if (defaultConfiguredScale == null)
			{
				return false;
			}

			SetLabelVisibility(scaleAxis.Scale, defaultConfiguredScale.LabelVisibility);
			SetScalePosition(scaleAxis.Scale, defaultConfiguredScale.ScalePosition);
			IScaleSettings scaleSettings = defaultConfiguredScale.ScaleSettings;

			SetReverseScale(scaleAxis, scaleSettings);
			SetLogScale(scaleAxis, scaleSettings);

			HandleFormatting(defaultConfiguredScale, CategoryKey.Empty, FormattingOperations.Set);
			// Label rendering receives the whole AxisSettings rather than the single default
			// scale, and it runs after formatting has been set.
			SetLabelRendering(scaleAxis, axisSettings);

			return false;
		}

		internal override void CopyFormatter(ScaleAxis fromAxis, ScaleAxis toAxis, AxisSettings axisSettings)
		{
			FormattingWebAdapter.CopyFormatter(fromAxis, toAxis, CategoryKey.Empty);
		}
	}
}
