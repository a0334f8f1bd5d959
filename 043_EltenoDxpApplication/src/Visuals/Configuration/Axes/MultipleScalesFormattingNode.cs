/*
 * A formatting node for a scale axis that can show multiple scales. Applying, resetting and
 * showing the dialog all act on the axis given at construction. CreateBaseSettings works on the
 * axis passed to it and picks its result by scaling state: no individual scaling gives single-axis
 * settings, Dual mode gives empty settings, and other modes give settings with one web adapter
 * when a formatting data type resolves.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.FormattingControl;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.Axes
{
	internal sealed class MultipleScalesFormattingNode : FormattingNode
	{
		private readonly ScaleAxis scaleAxis;

		public MultipleScalesFormattingNode(ScaleAxis scaleAxis)
		{
			this.scaleAxis = scaleAxis;
		}

		public override void ApplyFormattingOption(FormatterKey formatOption, Action<DataFormatterBase, FormattingTypes, DataType> setFormatter, Func<DataFormatterBase> getFormatter, CategoryKey key)
		{
			// Forwards to the base overload with the arguments reordered and this node's axis
			// added.
			ApplyFormattingOption(formatOption, scaleAxis, key, setFormatter, getFormatter);
		}

		public override void ResetFormatting(CategoryKey key)
		{
			ResetFormatting(scaleAxis, key);
		}

		public override AxisFormattingSettings CreateBaseSettings(ScaleAxisBase axis, CategoryKey key)
		{
			// Without individual scaling, the passed key is ignored and the empty category key is
			// used.
			if (!axis.IndividualScaling)
				return CreateSettings(axis, CategoryKey.Empty);

			if (axis.IndividualScalingMode == IndividualScalingMode.Dual)
				return CreateEmptySettings();

			var webAdapters = new List<FormattingWebAdapter>();
			var formattingSettings = CreateFormattingSettings(axis, key);

			// When no data type resolves, settings are built with an empty adapter list and the
			// out value of dataType.
			if(!axis.TryGetFormattingDataType(out DataType dataType))
				return CreateSettings(dataType, webAdapters, formattingSettings);

			// The axis must be a ScaleAxis here, or the cast throws InvalidCastException.
			webAdapters.Add(new FormattingWebAdapter(((ScaleAxis)axis).Scale, dataType, key));

			return CreateSettings(dataType, webAdapters, formattingSettings);
		}

		public override void ShowFormattingDialog(
			Action<DocumentNode, EventHandler, DataFormatterBase, FormattingTypes, DataType, List<FormatterKey>> createFormattingWebView,
			Func<DataFormatterBase> getFormatter,
			CategoryKey key,
			params ScaleAxisBase[] axes)
		{
			if(scaleAxis.IsDualScalesEnabled)
				return;

			// Only whether a data type resolves matters here, and its value is not used.
			if(scaleAxis.IndividualScaling && !scaleAxis.TryGetFormattingDataType(out DataType dataType))
				return;

			ShowFormattingDialog(createFormattingWebView, scaleAxis, key, getFormatter, axes);
		}
	}
}
