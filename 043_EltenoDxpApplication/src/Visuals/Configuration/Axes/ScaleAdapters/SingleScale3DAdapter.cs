/*
 * Reads and writes the single scale of a 3D axis as one ConfiguredScale identified as XY, with no
 * scale position. The constructor picks the formatting key from the axis name. Set applies only
 * the first default scale back onto the axis.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Drawing;

namespace Elteno.Dxp.Application.Visuals.Configuration.Axes.ScaleAdapters
{
	/// <summary>
	/// Responsible for mapping axis settings for 3d scatter plot with single scale
	/// </summary>
	internal class SingleScale3DAdapter : BaseScaleAdapter<ScaleAxis3D>
	{
		internal SingleScale3DAdapter(ScaleAxis3D scaleAxis, Action<ConfiguredScale, CategoryKey, FormattingOperations> handleFormattingAction,
									  Func<AxisFormattingKey, FormattingNode> getFormattingNode)
			: base(handleFormattingAction, getFormattingNode)
		{
			ScaleType = ScaleType.SingleScale;

			// A name other than X, Y or Z leaves AxisFormattingKey unassigned here.
			switch (scaleAxis.Name)
			{
				case AxisConstants.X:
					AxisFormattingKey = AxisFormattingKey.XAxisFormatting;
					break;
				case AxisConstants.Y:
					AxisFormattingKey = AxisFormattingKey.YAxisFormatting;
					break;
				case AxisConstants.Z:
					AxisFormattingKey = AxisFormattingKey.ZAxisFormatting;
					break;
			}
		}

		internal override List<ConfiguredScale> GetDefaultScales(ScaleAxis3D scaleAxis)
		{
			var configuredScales = new List<ConfiguredScale>();
			var scale = scaleAxis.Scale;
			configuredScales.Add(new ConfiguredScale(
					 AxisFormattingKey,
					 AxisScaleSettings.GetScaleSettings(scaleAxis),
					 GeneralScaleIdentifier.XY.ToString(),
					 GeneralScaleIdentifier.XY.ToString(), // Since we use the name of parent configured scale to receive a settings change from UI
					 new LabelVisibilitySettings(scale.ShowLabels),
					 null,
					 ScaleRange.GetScaleRange(scaleAxis, ScaleType),
					 GetFormattingNode(AxisFormattingKey)?.CreateBaseSettings(scaleAxis, CategoryKey.Empty)));
			return configuredScales;
		}

		internal override bool Set(ScaleAxis3D scaleAxis, AxisSettings axisSettings)
		{
			// Only the first default scale is read. A null entry returns false before anything
			// changes.
			var configuredScale = axisSettings.DefaultScales[0];
			if (configuredScale == null)
				return false;
			// Unlike the 2D adapter, no scale position or label rendering is set, and null is
			// passed where a category key would go.
			SetLabelVisibility(scaleAxis.Scale, configuredScale.LabelVisibility, null);
			var scaleSettings = configuredScale.ScaleSettings;
			SetReverseScale(scaleAxis, scaleSettings, null);
			SetLogScale(scaleAxis, scaleSettings, null);
			HandleFormatting(configuredScale, CategoryKey.Empty, FormattingOperations.Set);
			// Formatting is stored under CategoryKey.Empty, while the range is set with a null
			// key.
			return SetSingleScaleRange(scaleAxis, configuredScale, ScaleType.SingleScale, null);
		}

		/// <summary>
		/// Copies the formatter for CategoryKey.Empty only; axisSettings is not used.
		/// </summary>
		internal override void CopyFormatter(ScaleAxis3D fromAxis, ScaleAxis3D toAxis, AxisSettings axisSettings) =>
			FormattingWebAdapter.CopyFormatter(fromAxis, toAxis, CategoryKey.Empty);
	}
}
