/*
 * Builds and applies scale settings for an axis scaled separately per trellis panel. Reading
 * yields one default trellis scale, plus an individual scale for each computed category key
 * configured on the axis. Set passes SetDefaultScales and SetIndividualScale to
 * InvokeScaleDelegate, which applies the shared and per-panel parts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration.Axes.ScaleAdapters
{
	/// <summary>
	/// Responsible for mapping axis settings to format axis and apply it on an axis.
	/// For multiple trellis scale, an instance of this will be created per axis
	/// </summary>
	internal class MultipleTrellisScaleAdapter : MultipleScaleAdapter
	{
		internal MultipleTrellisScaleAdapter(
			Action<ConfiguredScale, CategoryKey, FormattingOperations> handleFormattingAction,
			Func<AxisFormattingKey, FormattingNode> getFormattingNode,
			IScalesComputer<KeyValuePair<CategoryKey, string>> scalesComputer)
			: base(handleFormattingAction, getFormattingNode, scalesComputer)
		{
			// ScaleType feeds the ScaleRange lookups below, so they fetch trellis ranges.
			ScaleType = ScaleType.MultipleTrellis;
		}

		internal override List<ConfiguredScale> GetDefaultScales(ScaleAxis scaleAxis) =>
			new List<ConfiguredScale> {GetDefaultTrellisScaleSettings(scaleAxis)};

		internal override List<IndividualConfiguredScale> GetIndividualConfiguredScales(ScaleAxis scaleAxis)
		{
			// Without a computed result, this falls back to the base list. Otherwise it keeps only
			// the key/name pairs configured on this axis and maps each one to an individual scale.
			var missingKeysSnapshot = ScalesComputer?.Result?.Value;
			if (missingKeysSnapshot == null)
				return base.GetIndividualConfiguredScales(scaleAxis);

			return missingKeysSnapshot
				.Where(s => IsConfigured(scaleAxis, s.Key))
				.Select(s => GetIndividualTrellisScaleSettings(scaleAxis, s)).ToList();
		}

		internal override bool Set(ScaleAxis scaleAxis, AxisSettings axisSettings) =>
			InvokeScaleDelegate(scaleAxis, axisSettings, SetDefaultScales, SetIndividualScale);

		private ConfiguredScale GetDefaultTrellisScaleSettings(ScaleAxis axisSnapshot)
		{
			var scale = axisSnapshot.Scale;
			// The shared scale is keyed by CategoryKey.Empty. Its label orientation uses
			// GetActualLabelOrientation, and both orientation and the maximum-ticks control are
			// wrapped with ShowLabels via IgnoreObjectValueType.
			return new ConfiguredScale(
					 AxisFormattingKey,
					 AxisScaleSettings.GetDefaultScaleSettings(axisSnapshot),
					 GeneralScaleIdentifier.DefaultTrellis.ToString(),
					 GeneralScaleIdentifier.DefaultTrellis.ToString(), // Since we use the name of parent configured scale to receive a settings change from UI
					 new LabelVisibilitySettings(
						 scale.ShowLabels,
						 new LabelOrientationState(
							 scale.GetActualLabelOrientation(),
							 new IgnoreObjectValueType<bool>(scale.ShowLabels)),
						 new MaximumNumberLabelsSettings(
							 2,
							 MaximumNumberLabels,
							 new IgnoreObjectValueType<bool>(scale.ShowLabels),
							 scale.LabelLayout == ScaleLabelLayout.MaximumNumberOfTicks,
							 scale.MaximumNumberOfTicks)),
					 new ScalePositionState(axisSnapshot.Scale.Dock),
					 ScaleRange.GetScaleRange(axisSnapshot, ScaleType),
					 GetFormattingNode(AxisFormattingKey)?.CreateBaseSettings(axisSnapshot, CategoryKey.Empty));
		}

		private IndividualConfiguredScale GetIndividualTrellisScaleSettings(
			ScaleAxis axisSnapshot, KeyValuePair<CategoryKey, string> pair)
		{
			var key = pair.Key;
			var name = pair.Value;

			// Per-panel scales pass null for label visibility and position, so only scale
			// settings, range and formatting vary by panel. The key's string form identifies the
			// scale, and the computed name labels it.
			return new IndividualConfiguredScale(
					AxisFormattingKey,
					AxisScaleSettings.GetScaleSettings(axisSnapshot, key),
					key.ToString(),
					name,
					null,
					null,
					ScaleRange.GetScaleRange(axisSnapshot, ScaleType, key),
					GetFormattingNode(AxisFormattingKey)?.CreateBaseSettings(axisSnapshot, key));
		}

		private bool SetDefaultScales(ScaleAxis scaleAxis, ConfiguredScale configuredScale)
		{
			// Shared-scale changes are applied under CategoryKey.Empty and also set label
			// visibility and position, which per-panel updates do not.
			var categoryKey = CategoryKey.Empty;
			SetLabelVisibility(scaleAxis.Scale, configuredScale.LabelVisibility, categoryKey);
			SetScalePosition(scaleAxis.Scale, configuredScale.ScalePosition, categoryKey);
			SetReverseScale(scaleAxis, configuredScale.ScaleSettings, categoryKey);
			SetLogScale(scaleAxis, configuredScale.ScaleSettings, categoryKey);
			HandleFormatting(configuredScale, categoryKey, FormattingOperations.Set);
			// The earlier setters always run; only the range step decides the return value.
			return SetSingleScaleRange(scaleAxis, configuredScale,
									   ScaleType.MultipleTrellis, categoryKey);
		}

		private bool SetIndividualScale(ScaleAxis scaleAxis, ConfiguredScale configuredScale)
		{
			// An unknown MergeKey skips the update and returns false without touching the axis.
			if (!CategoryKeyDict.TryGetValue(configuredScale.MergeKey, out var categoryKey))
				return false;

			SetReverseScale(scaleAxis, configuredScale.ScaleSettings, categoryKey);
			SetLogScale(scaleAxis, configuredScale.ScaleSettings, categoryKey);
			HandleFormatting(configuredScale, categoryKey, FormattingOperations.Set);
			return SetScaleRange(scaleAxis, configuredScale,
								 ScaleType.MultipleTrellis, categoryKey);
		}
	}
}
