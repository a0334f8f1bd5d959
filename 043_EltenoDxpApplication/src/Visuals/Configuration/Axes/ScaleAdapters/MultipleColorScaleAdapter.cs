/*
 * Gives a color-split Y axis one default scale plus one individual scale for each color category
 * that already differs from the defaults. Category keys are registered from the scales computer
 * through the base constructor and from the color computer here. Individual scales are built by
 * reading the color axis and the scale axis together, taking each category's formatted label and
 * its color as an HTML string. Set hands InvokeScaleDelegate separate writers for the default
 * scale and for individual scales.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.Axes.ScaleAdapters
{
	internal class MultipleColorScaleAdapter : MultipleScaleAdapter
	{
		private readonly IScalesComputer<CategoryKey> colorComputer;
		
		internal MultipleColorScaleAdapter(Action<ConfiguredScale, CategoryKey, FormattingOperations> handleFormattingAction, Func<AxisFormattingKey, FormattingNode> getFormattingNode, IScalesComputer<KeyValuePair<CategoryKey, string>> scalesComputer, IScalesComputer<CategoryKey> colorComputer)
			: base(handleFormattingAction, getFormattingNode, scalesComputer)
		{
			ScaleType = ScaleType.MultipleColor;
			
			this.colorComputer = colorComputer;

			this.colorComputer?.Result?.Value?.ForEach(AddToDictionary);
		}

		internal override List<ConfiguredScale> GetDefaultScales(ScaleAxis scaleAxis)
		{
			return new List<ConfiguredScale>{ GetDefaultColorScaleSettings(scaleAxis)};
		}

		internal override List<IndividualConfiguredScale> GetIndividualConfiguredScales(ScaleAxis scaleAxis)
		{
			var colorScales = ScalesComputer?.Result?.Value;
			// With no computed scales, or when the color read yields null, the base list is
			// returned; otherwise only categories that IsConfigured reports as changed get an
			// entry.
			return colorScales == null
				? base.GetIndividualConfiguredScales(scaleAxis)
				: colorComputer?.Result.Read((ColorAxis colorAxis, ScaleAxis axis) =>
					colorScales.Where(kvp => 
						IsConfigured(axis,kvp.Key)).Select(kvp =>
						GetIndividualColorScaleSettings(axis, kvp.Key, colorAxis.FormatCategoryKey(kvp.Key), colorAxis.Coloring.GetColorForCategory(kvp.Key))).ToList()) ?? base.GetIndividualConfiguredScales(scaleAxis);
		}

		internal override bool Set(ScaleAxis scaleAxis, AxisSettings axisSettings)
		{
			return InvokeScaleDelegate(scaleAxis, axisSettings,
				SetDefaultScales,
				SetIndividualScale);
		}

		private ConfiguredScale GetDefaultColorScaleSettings(ScaleAxis axisSnapshot)
		{
			var scale = axisSnapshot.Scale;
			return new ConfiguredScale(AxisFormattingKey,
				AxisScaleSettings.GetDefaultScaleSettings(axisSnapshot), 
				GeneralScaleIdentifier.DefaultColor.ToString(),
				GeneralScaleIdentifier.DefaultColor.ToString(),
				new LabelVisibilitySettings(scale.ShowLabels, 
					new LabelOrientationState(scale.GetActualLabelOrientation(), false),
					new MaximumNumberLabelsSettings(2,
						MaximumNumberLabels,
						scale.ShowLabels,
						scale.LabelLayout == ScaleLabelLayout.MaximumNumberOfTicks,
						scale.MaximumNumberOfTicks)
				),
				null,
				scaleRange: ScaleRange.GetScaleRange(axisSnapshot, ScaleType),
				formatting: GetFormattingNode(AxisFormattingKey)?.CreateBaseSettings(axisSnapshot, CategoryKey.Empty)
			);
		}

		private IndividualConfiguredScale GetIndividualColorScaleSettings(ScaleAxis axisSnapshot, CategoryKey categoryKey, string formattedText, System.Drawing.Color color)
		{
			return new IndividualConfiguredScale(AxisFormattingKey,
				AxisScaleSettings.GetScaleSettings(axisSnapshot, categoryKey),
				categoryKey.ToString(),
				formattedText,
				labelVisibility: null,
				scalePosition: null,
				scaleRange: ScaleRange.GetScaleRange(axisSnapshot, ScaleType, categoryKey),
				formatting: GetFormattingNode(AxisFormattingKey)?.CreateBaseSettings(axisSnapshot, categoryKey),
				color: System.Drawing.ColorTranslator.ToHtml(color));
		}

		private bool SetDefaultScales(ScaleAxis scaleAxis, ConfiguredScale configuredScale)
		{
			SetLabelVisibility(scaleAxis.Scale, configuredScale.LabelVisibility, CategoryKey.Empty);
			SetReverseScale(scaleAxis, configuredScale.ScaleSettings, CategoryKey.Empty);
			SetLogScale(scaleAxis, configuredScale.ScaleSettings, CategoryKey.Empty);

			HandleFormatting(configuredScale, CategoryKey.Empty, FormattingOperations.Set);

			return SetSingleScaleRange(scaleAxis, configuredScale, ScaleType.MultipleColor, CategoryKey.Empty);
		}

		private bool SetIndividualScale(ScaleAxis scaleAxis, ConfiguredScale configuredScale)
		{
			// Merge keys that were not registered from either computer are ignored, and the scale
			// reports no change.
			if (!CategoryKeyDict.TryGetValue(configuredScale.MergeKey, out var categoryKey))
			{
				return false;
			}

			// Label visibility is not applied here, because individual scales are built with null
			// label settings.
			SetReverseScale(scaleAxis, configuredScale.ScaleSettings, categoryKey);
			SetLogScale(scaleAxis, configuredScale.ScaleSettings, categoryKey);
			HandleFormatting(configuredScale, categoryKey, FormattingOperations.Set);

			return SetScaleRange(scaleAxis, configuredScale, ScaleType.MultipleColor, categoryKey);
		}
	}
}
