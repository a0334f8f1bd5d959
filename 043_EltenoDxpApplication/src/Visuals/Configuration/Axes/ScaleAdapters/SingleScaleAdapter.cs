/*
 * Reads and writes the single shared scale of a 2D axis as one ConfiguredScale identified as XY.
 * That scale carries label visibility, orientation, maximum-tick layout, dock position, range and
 * formatting. Set applies the first default scale back onto the axis in a fixed sequence and
 * returns the range step's result.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration.Axes.ScaleAdapters
{
	/// <summary>
	/// Responsible for mapping axis settings to format axis and apply it on an axis
	/// </summary>
	internal class SingleScaleAdapter : BaseScaleAdapter<ScaleAxis>
	{
		internal SingleScaleAdapter(ScaleAxis scaleAxis, Action<ConfiguredScale, CategoryKey, FormattingOperations> handleFormattingAction, 
									Func<AxisFormattingKey, FormattingNode> getFormattingNode)
			: base(handleFormattingAction, getFormattingNode)
		{
			ScaleType = ScaleType.SingleScale;
			// Any name not ordinally equal to X gets Y-axis formatting.
			AxisFormattingKey = scaleAxis.Name.EqualsOrdinal(AxisConstants.X)
									? AxisFormattingKey.XAxisFormatting
									: AxisFormattingKey.YAxisFormatting;
		}

		internal override List<ConfiguredScale> GetDefaultScales(ScaleAxis scaleAxis)
		{
			var configuredScales = new List<ConfiguredScale>();
			var scale = scaleAxis.Scale;
			// Orientation here is the stored LabelOrientation, wrapped with true. The trellis
			// adapter instead uses the actual orientation wrapped with ShowLabels.
			configuredScales.Add(new ConfiguredScale(
					 AxisFormattingKey,
					 AxisScaleSettings.GetScaleSettings(scaleAxis),
					 GeneralScaleIdentifier.XY.ToString(),
					 GeneralScaleIdentifier.XY.ToString(), // Since we use the name of parent configured scale to receive a settings change from UI
					 new LabelVisibilitySettings(
						 scale.ShowLabels,
						 new LabelOrientationState(
							 scale.LabelOrientation,
							 new IgnoreObjectValueType<bool>(true)),
						 new MaximumNumberLabelsSettings(
							 2,
							 MaximumNumberLabels,
							 new IgnoreObjectValueType<bool>(scale.ShowLabels),
							 scale.LabelLayout == ScaleLabelLayout.MaximumNumberOfTicks,
							 scale.MaximumNumberOfTicks)),
					 new ScalePositionState(scale.Dock),
					 ScaleRange.GetScaleRange(scaleAxis, ScaleType),
					 GetFormattingNode(AxisFormattingKey)?.CreateBaseSettings(scaleAxis, CategoryKey.Empty)));
			return configuredScales;
		}

		internal override bool Set(ScaleAxis scaleAxis, AxisSettings axisSettings)
		{
			// A null first scale returns false before any setter runs.
			var configuredScale = axisSettings.DefaultScales[0];
			if (configuredScale == null)
				return false;

			// Label visibility and position take no category key here, unlike the trellis
			// adapter's empty-key calls.
			SetLabelVisibility(scaleAxis.Scale, configuredScale.LabelVisibility);
			SetScalePosition(scaleAxis.Scale, configuredScale.ScalePosition);
			var scaleSettings = configuredScale.ScaleSettings;
			SetReverseScale(scaleAxis, scaleSettings, null);
			SetLogScale(scaleAxis, scaleSettings, null);
			HandleFormatting(configuredScale, CategoryKey.Empty, FormattingOperations.Set);
			// SetLabelRendering receives the whole AxisSettings, not just the first scale.
			SetLabelRendering(scaleAxis, axisSettings);
			return SetSingleScaleRange(scaleAxis, configuredScale, ScaleType.SingleScale, null);
		}

		/// <summary>
		/// axisSettings is unused; the formatter is copied under CategoryKey.Empty.
		/// </summary>
		internal override void CopyFormatter(ScaleAxis fromAxis, ScaleAxis toAxis, AxisSettings axisSettings) =>
			FormattingWebAdapter.CopyFormatter(fromAxis, toAxis, CategoryKey.Empty);
	}
}
