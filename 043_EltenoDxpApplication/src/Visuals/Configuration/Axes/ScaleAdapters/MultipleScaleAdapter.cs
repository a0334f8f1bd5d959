/*
 * Base for Y axes that carry one scale per data category, keyed by CategoryKey. The constructor
 * registers every category from the scales computer's current result, so that merge keys from
 * configured scales can be mapped back to keys through CategoryKeyDict. Reset clears a changed
 * category's stored reverse, transform, range and zoom values. IsConfigured checks whether the
 * reverse, transform or range values, or the formatting, differ from the defaults. SetScaleRange
 * refreshes a range from computed data before delegating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration.Axes.ScaleAdapters
{
	internal abstract class MultipleScaleAdapter : BaseScaleAdapter<ScaleAxis>
	{
		protected IScalesComputer<KeyValuePair<CategoryKey, string>> ScalesComputer { get; }

		protected MultipleScaleAdapter(Action<ConfiguredScale, CategoryKey, FormattingOperations> handleFormattingAction, Func<AxisFormattingKey, FormattingNode> getFormattingNode, IScalesComputer<KeyValuePair<CategoryKey, string>> scalesComputer)
			: base(handleFormattingAction, getFormattingNode)
		{
			ScalesComputer = scalesComputer;
			AxisFormattingKey = AxisFormattingKey.YAxisFormatting;
			ScalesComputer?.Result?.Value?.ForEach(s =>
			{
				AddToDictionary(s.Key);
			});
		}

		internal override void Reset(ScaleAxis scaleAxis, AxisSettings axisSettings)
		{
			axisSettings.ChangedScaleMergeKeys.ForEach((string mergeKey) =>
			{
				if (!CategoryKeyDict.TryGetValue(mergeKey, out var categoryKey))
				{
					return;
				}

				scaleAxis.IndexedReversed.ClearValue(categoryKey);
				scaleAxis.IndexedTransformType.ClearValue(categoryKey);
				scaleAxis.IndexedRange.ClearValue(categoryKey);
				scaleAxis.IndexedIncludeZeroInAutoZoom.ClearValue(categoryKey);

				// Formatting reset uses the first scale in the first container whose merge key
				// matches; First throws if no scale matches.
				HandleFormatting(axisSettings.ConfiguredScalesContainer[0].ConfiguredScales.First(data => data.MergeKey.EqualsOrdinal(mergeKey)), categoryKey,
					FormattingOperations.Reset);
			});
		}

		protected bool IsConfigured(ScaleAxis scaleAxis, CategoryKey key)
		{
			if (!scaleAxis.IndexedReversed.Contains(key) && !scaleAxis.IndexedTransformType.Contains(key) &&
			    !scaleAxis.IndexedRange.Contains(key) &&
			    GetFormattingNode(AxisFormattingKey)?.CreateBaseSettings(scaleAxis, key).IsDefault != false)
			{
				return false;
			}

			return true;
		}

		protected bool SetScaleRange(ScaleAxis scaleAxis, ConfiguredScale configuredScale, ScaleType scaleType, CategoryKey key)
		{
			AxisRange GetCurrentMultipleScaleRange()
			{
				AxisRange axisRange = AxisRange.DefaultRange;
				ScalesComputer?.Result?.Read(axis =>
				{
					// Without a computed result the default range stays.
					axisRange = axis.CalculateAxisRange(key);
				});
				return axisRange;
			}

			if (configuredScale.ScaleRange.RangeButton.HasBeenClicked)
			{
				scaleAxis.IndexedRange[key] = GetCurrentMultipleScaleRange();
			}
			return base.SetScaleRange(scaleAxis, configuredScale, scaleType, key);
		}

		internal override void CopyFormatter(ScaleAxis fromAxis, ScaleAxis toAxis, AxisSettings axisSettings)
		{
			InvokeScaleDelegate(toAxis, axisSettings, (scaleAxis, configuredScale) =>
				{
					FormattingWebAdapter.CopyFormatter(fromAxis, scaleAxis, CategoryKey.Empty);
					return false;
				},
				(scaleAxis, configuredScale) =>
				{
					// Unknown merge keys are skipped, so no formatting is copied for them.
					if (!CategoryKeyDict.TryGetValue(configuredScale.MergeKey, out var categoryKey))
					{
						return false;
					}
					FormattingWebAdapter.CopyFormatter(fromAxis, scaleAxis, categoryKey);

					return false;
				});
		}
	}
}
