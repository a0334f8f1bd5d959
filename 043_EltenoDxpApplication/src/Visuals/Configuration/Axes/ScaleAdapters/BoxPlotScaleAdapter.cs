/*
 * Maps a box plot's X or Y scale axis to one configured scale and writes back only its reverse and
 * log settings. GetDefaultScales builds one entry that uses the XY identifier both as merge key
 * and as label, with no range or formatting attached. Set reads the first default scale and
 * applies it to the axis. CopyFormatter copies formatting between axes under the empty category
 * key.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration.Axes.ScaleAdapters
{
	internal class BoxPlotScaleAdapter : BaseScaleAdapter<ScaleAxis>
	{
		internal BoxPlotScaleAdapter(ScaleAxis scaleAxis, Action<ConfiguredScale, CategoryKey, FormattingOperations> handleFormattingAction, Func<AxisFormattingKey, FormattingNode> getFormattingNode) : base(handleFormattingAction, getFormattingNode)
		{
			ScaleType = ScaleType.SingleScale;
			// The comparison is ordinal, so only the exact name "X" selects the X formatting key;
			// any other name, including "x", selects the Y key.
			AxisFormattingKey = scaleAxis.Name.EqualsOrdinal("X") ? Configuration.AxisFormattingKey.XAxisFormatting : Configuration.AxisFormattingKey.YAxisFormatting;
		}

		internal override List<ConfiguredScale> GetDefaultScales(ScaleAxis scaleAxis)
		{
			// The settings this call returns are not used, because the configured scale below is
			// built with null formatting.
			GetFormattingNode(AxisFormattingKey)?.CreateBaseSettings(scaleAxis, CategoryKey.Empty);
			return new List<ConfiguredScale>
			{
				new ConfiguredScale(AxisFormattingKey, AxisScaleSettings.GetScaleSettings(scaleAxis),
					GeneralScaleIdentifier.XY.ToString(), GeneralScaleIdentifier.XY.ToString(), scaleRange: null,
					formatting: null)
			};
		}

		internal override bool Set(ScaleAxis scaleAxis, AxisSettings axisSettings)
		{
			var defaultConfiguredScale = axisSettings.DefaultScales[0];

			if (defaultConfiguredScale == null)
			{
				return false;
			}

			IScaleSettings scaleSettings = defaultConfiguredScale.ScaleSettings;

			SetReverseScale(scaleAxis, scaleSettings);
			SetLogScale(scaleAxis, scaleSettings);

			return false;
		}

		internal override void CopyFormatter(ScaleAxis fromAxis, ScaleAxis toAxis, AxisSettings axisSettings)
		{
			FormattingWebAdapter.CopyFormatter(fromAxis, toAxis, CategoryKey.Empty);
		}
	}
}
