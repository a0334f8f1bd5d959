/*
 * Splits one Y axis into two separately configured scales, near and far, each addressed by a
 * category key built from its dock. GetDefaultScales returns that pair with the dock name as merge
 * key. Set and CopyFormatter pass InvokeScaleDelegate only an individual-scale delegate, and that
 * delegate parses the merge key back into a dock. The color computer's result seeds
 * AddToDictionary at construction. When the range button was clicked, the same result supplies the
 * current data range for the dock.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.Axes.ScaleAdapters
{
	internal class DualScaleAdapter : BaseScaleAdapter<ScaleAxis>
	{
		private readonly IScalesComputer<CategoryKey> colorComputer;

		internal DualScaleAdapter(Action<ConfiguredScale, CategoryKey, FormattingOperations> handleFormattingAction, Func<AxisFormattingKey, FormattingNode> getFormattingNode, IScalesComputer<CategoryKey> colorComputer)
			: base(handleFormattingAction, getFormattingNode)
		{
			ScaleType = ScaleType.DualScale;
			AxisFormattingKey = AxisFormattingKey.YAxisDualFormatting;

			this.colorComputer = colorComputer;

			// Each computed category key is passed to AddToDictionary once, at construction;
			// nothing here repeats this when the computer's result changes.
			this.colorComputer?.Result?.Value?.ForEach(AddToDictionary);
		}

		internal override List<ConfiguredScale> GetDefaultScales(ScaleAxis scaleAxis)
		{
			ConfiguredScale GetSettingsForScale(ScaleDock scaleDock, string mergeKey)
			{
				var scale = scaleAxis.Scale;

				var categoryKey = new CategoryKey(scaleDock);
				return new ConfiguredScale(
					AxisFormattingKey,
					AxisScaleSettings.GetScaleSettings(scaleAxis, categoryKey),
					mergeKey,
					mergeKey,
					new LabelVisibilitySettings(scale.IndexedShowLabels[categoryKey], new LabelOrientationState(scale.IndexedLabelOrientation[categoryKey], true),
						new MaximumNumberLabelsSettings(2, MaximumNumberLabels, scale.IndexedShowLabels[categoryKey], scale.IndexedScaleLabelLayout[categoryKey] == ScaleLabelLayout.MaximumNumberOfTicks, scale.IndexedMaximumNumberOfTicks[categoryKey])),
					scalePosition: null,
					scaleRange:  ScaleRange.GetScaleRange(scaleAxis, ScaleType, categoryKey), 
					formatting: GetFormattingNode(AxisFormattingKey)?.CreateBaseSettings(scaleAxis, categoryKey)
				);
			}

			return new List<ConfiguredScale>
			{
				GetSettingsForScale(ScaleDock.Near, ScaleDock.Near.ToString()),
				GetSettingsForScale(ScaleDock.Far, ScaleDock.Far.ToString())
			};
		}

		internal override bool Set(ScaleAxis scaleAxis, AxisSettings axisSettings)
		{
			return InvokeScaleDelegate(scaleAxis, axisSettings, defaultScaleDelegate: null, individualScaleDelegate: SetIndividualScale);
		}

		internal override void CopyFormatter(ScaleAxis fromAxis, ScaleAxis toAxis, AxisSettings axisSettings)
		{
			InvokeScaleDelegate(toAxis, axisSettings, null, (scaleAxis, configuredScale) =>
			{
				// Scales whose merge key does not parse as a ScaleDock are skipped without
				// copying.
				if(!Enum.TryParse<ScaleDock>(configuredScale.MergeKey, out var dock))
				{
					return false;
				}

				var categoryKey = new CategoryKey(dock);
				FormattingWebAdapter.CopyFormatter(fromAxis, scaleAxis, categoryKey);
				return false;
			});
		}

		protected bool SetScaleRange(ScaleAxis scaleAxis, ConfiguredScale configuredScale, CategoryKey key, ScaleDock scaleDock)
		{
			AxisRange GetCurrentDualScaleRange(ScaleDock dock)
			{
				// Falls back to the default range when the computer or its value is missing;
				// otherwise the dock's range is read inside the current snapshot.
				var result = AxisRange.DefaultRange;
				var scalesResult = colorComputer?.Result;
				if (scalesResult?.Value == null)
				{
					return result;
				}
				scalesResult.CurrentSnapshot.Read(axis =>
				{
					result = axis.CalculateAxisRangeForDualScale(dock);
				});
				return result;
			}

			// A clicked range button first overwrites the stored range for this dock with the
			// range computed from current data, and the base overload then runs with the
			// dual-scale type and the same key.
			if (configuredScale.ScaleRange.RangeButton.HasBeenClicked)
			{
				scaleAxis.IndexedRange[key] = GetCurrentDualScaleRange(scaleDock);
			}
			return SetScaleRange(scaleAxis, configuredScale, ScaleType.DualScale, key);
		}

		private bool SetIndividualScale(ScaleAxis scaleAxis, ConfiguredScale configuredScale)
		{
			// An unparsable merge key leaves the axis unchanged and reports false.
			if (!Enum.TryParse<ScaleDock>(configuredScale.MergeKey, out var dock))
			{
				return false;
			}

			var categoryKey = new CategoryKey(dock);
			SetLabelVisibility(scaleAxis.Scale, configuredScale.LabelVisibility, categoryKey);
			SetReverseScale(scaleAxis, configuredScale.ScaleSettings, categoryKey);
			SetLogScale(scaleAxis, configuredScale.ScaleSettings, categoryKey);

			HandleFormatting(configuredScale, categoryKey, FormattingOperations.Set);

			return SetScaleRange(scaleAxis, configuredScale, categoryKey, dock);
		}
	}
}
