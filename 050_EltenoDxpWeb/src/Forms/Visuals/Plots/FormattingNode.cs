/*
 * Base for formatting pane nodes, with static helpers that subclasses call to fill a JSON bundle
 * with formatting settings, apply a clicked formatting option to an axis and open the formatting
 * dialog. Settings creation passes through the overloads down to the one that writes two entries
 * per key. Each helper builds FormattingWebAdapter instances from the axis's formatting host, data
 * type and category key, and then delegates to FormattingWebAdapter.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots {

	/// <summary>
	/// A logical node in the formatting pane that can provide settings and handle option clicks
	/// </summary>
	internal abstract class FormattingNode {
		public abstract void CreateSettings(JsonBundle bundle, string key);
		public abstract void ApplyFormattingOption(string formatOption, FormattingWebControl control);
		public abstract void ShowFormattingDialog(FormattingWebControl control, JsonBundle jsonArgs);

		/// <summary>
		/// Sets the bundle settings for the formatting node.
		/// </summary>
		protected static void CreateSettings(JsonBundle bundle, string key, IFormattingAxis formattingAxis, CategoryKey categoryKey) {
			// If the axis yields no formatting data type, the adapter list stays empty, and the
			// out value is still passed on for FormattingWebAdapter to work from.
			var adapters = new List<FormattingWebAdapter>();
			DataType dataType;
			if (formattingAxis.TryGetFormattingDataType(out dataType)) {
				adapters.Add(new FormattingWebAdapter(formattingAxis.GetFormattingHost(), dataType, categoryKey));
			}
			CreateSettings(bundle, key, dataType, adapters);
		}

		/// <summary>
		/// Sets the bundle settings for the formatting node.
		/// </summary>
		protected static void CreateSettings(JsonBundle bundle, string key, DataType dataType, List<FormattingWebAdapter> adapters) {
			JsonBundle formattingOptions;
			bool showFormattingSettings;
			FormattingWebAdapter.CreateSettings(dataType, adapters, out formattingOptions, out showFormattingSettings);
			CreateSettings(bundle, key, showFormattingSettings, formattingOptions);
		}

		protected static void CreateEmptySettings(JsonBundle bundle, string key) {
			CreateSettings(bundle, key, false, FormattingWebAdapter.CreateEmptyFormattingOptions());
		}

		protected static void CreateSettings(JsonBundle bundle, string key, bool showFormattingSettings, JsonBundle formattingOptions) {
			// Each node gets two entries: for key "axis" the bundle gets "axisEnabled" holding the
			// visibility flag and "axis" holding the options. CreateEmptySettings writes false
			// with empty options.
			bundle[key + "Enabled"] = showFormattingSettings;
			bundle[key] = formattingOptions;
		}


		/// <summary>
		/// Applies the formatting option to the formatting axis.
		/// </summary>
		protected static void ApplyFormattingOption(string formatOption, FormattingWebControl control, IFormattingAxis formattingAxis, CategoryKey categoryKey) {
			DataType dataType;
			if (!formattingAxis.TryGetFormattingDataType(out dataType)) {
				return;
			}
			// Only numeric, string, time, time span and boolean types are formatted. Any other
			// type returns without change, as does a failed data type lookup above.
			if (!(dataType.IsNumeric || dataType == DataType.String || dataType.IsTime || dataType == DataType.TimeSpan || dataType == DataType.Boolean)) {
				return;
			}

			var host = formattingAxis.GetFormattingHost();
			var adapter = new FormattingWebAdapter(host, dataType, categoryKey);
			FormattingWebAdapter.ApplyFormattingOption(host.Formatting, formatOption, control, new List<FormattingWebAdapter> { adapter }, dataType);
		}


		/// <summary>
		/// Displays the formatting pane.
		/// </summary>
		protected static void ShowFormattingDialog(FormattingWebControl control, IFormattingAxis formattingAxis, CategoryKey categoryKey) {
			var categoryKeys = new List<CategoryKey> { categoryKey };
			FormattingWebAdapter.ShowFormattingDialog(control, formattingAxis, categoryKeys);
		}
	}
}
