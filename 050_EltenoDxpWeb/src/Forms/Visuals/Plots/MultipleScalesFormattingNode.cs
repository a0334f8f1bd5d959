/*
 * Supplies formatting settings and the formatting dialog for a scale axis, choosing between one
 * shared formatting and per-category formatting. With individual scaling in trellis mode the
 * settings are empty. In other individual-scaling modes there is one adapter per category key of
 * the axis formatting. Without individual scaling a single setting uses the empty category key.
 * Format options are always applied to the empty key, and the dialog does nothing while dual
 * scales are enabled.
 */
using System.Collections.Generic;
using System.Linq;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Json;


namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	internal sealed class MultipleScalesFormattingNode : FormattingNode
	{
		private readonly ScaleAxis scaleAxis;

		public MultipleScalesFormattingNode(ScaleAxis scaleAxis)
		{
			this.scaleAxis = scaleAxis;
		}

		public override void CreateSettings(JsonBundle bundle, string key)
		{
			if (scaleAxis.IndividualScaling)
			{
				if (scaleAxis.IndividualScalingMode == IndividualScalingMode.Trellis)
				{
					CreateEmptySettings(bundle, key);
					return;
				}

				var webAdapters = new List<FormattingWebAdapter>();
				// If the data type cannot be determined, no adapters are added, but settings are
				// still created with the empty list.
				if (scaleAxis.TryGetFormattingDataType(out DataType dataType))
				{
					foreach (var categoryKey in GetCategoryKeysInFormatting(dataType))
					{
						webAdapters.Add(new FormattingWebAdapter(scaleAxis.Scale, dataType, categoryKey));
					}
				}

				CreateSettings(bundle, key, dataType, webAdapters);
			}
			else
			{
				CreateSettings(bundle, key, scaleAxis, CategoryKey.Empty);
			}
		}

		public override void ApplyFormattingOption(string formatOption, FormattingWebControl control)
		{
			ApplyFormattingOption(formatOption, control, scaleAxis, CategoryKey.Empty);
		}

		public override void ShowFormattingDialog(FormattingWebControl control, JsonBundle jsonArgs)
		{
			if (scaleAxis.IsDualScalesEnabled)
			{
				return;
			}

			if (scaleAxis.IndividualScaling)
			{
				if (scaleAxis.TryGetFormattingDataType(out DataType dataType))
				{
					var availableKeys = GetCategoryKeysInFormatting(dataType);
					FormattingWebAdapter.ShowFormattingDialog(control, scaleAxis, availableKeys);
				}
			}
			else
			{
				ShowFormattingDialog(control, scaleAxis, CategoryKey.Empty);
			}
		}

		private List<CategoryKey> GetCategoryKeysInFormatting(DataType dataType)
		{
			// The empty key always comes first, and the filter keeps it from appearing twice. For
			// example, categories {Empty, A, B} give [Empty, A, B].
			var keys = new List<CategoryKey> {CategoryKey.Empty};
			keys.AddRange(scaleAxis.Scale.Formatting.GetCategories(dataType).Where(key => !key.IsEmpty));
			return keys;
		}
	}
}
