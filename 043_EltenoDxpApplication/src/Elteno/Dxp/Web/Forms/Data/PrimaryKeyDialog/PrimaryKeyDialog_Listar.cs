/*
 * Defines the JSON payloads of a primary key dialog. Settings carries the dialog's flags, a
 * ColumnLimitation and a nested SimpleSelectColumnsControl.Settings, while LimitationDropdownArg
 * and ExcludeCheckboxArg each carry a single value. Every class writes itself with Json.NET under
 * its JsonProperty names and reads itself back through its static FromJson.
 */
using System;
using Newtonsoft.Json;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Web.Forms.Data.SimpleSelectColumnsControl;

namespace Elteno.Dxp.Web.Forms.Data.PrimaryKeyDialog {
	/// <summary>
	/// All seven values are always written, and the four booleans default to false when missing
	/// from incoming JSON.
	/// </summary>
	[TypeScriptDto("Data/PrimaryKeyDialog", "Settings")]
	internal class Settings : IJsonable {

		/// <summary>
		/// Json.NET binds incoming keys to these parameters by name, and the nested columns
		/// settings object is read according to its own class's attributes.
		/// </summary>
		public Settings(
			Guid webViewId,
			Elteno.Dxp.Web.Forms.Data.SimpleSelectColumnsControl.Settings columnsControlSettings,
			bool hideExcludeColumnsWithConversionsCheckbox,
			bool excludeColumnsWithConversionsChecked,
			ColumnLimitation columnLimitation,
			bool okButtonEnabled,
			bool hideRecommended
		) {
			this.WebViewId = webViewId;
			this.ColumnsControlSettings = columnsControlSettings;
			this.HideExcludeColumnsWithConversionsCheckbox = hideExcludeColumnsWithConversionsCheckbox;
			this.ExcludeColumnsWithConversionsChecked = excludeColumnsWithConversionsChecked;
			this.ColumnLimitation = columnLimitation;
			this.OkButtonEnabled = okButtonEnabled;
			this.HideRecommended = hideRecommended;
		}

		[JsonProperty("webViewId")]
		public Guid WebViewId { get; set; }

		/// <summary>
		/// The type name is fully qualified because inside this namespace the bare name Settings
		/// resolves to this class itself, not to the imported SimpleSelectColumnsControl one.
		/// </summary>
		[JsonProperty("columnsControlSettings")]
		public Elteno.Dxp.Web.Forms.Data.SimpleSelectColumnsControl.Settings ColumnsControlSettings { get; set; }

		[JsonProperty("hideExcludeColumnsWithConversionsCheckbox")]
		public Boolean HideExcludeColumnsWithConversionsCheckbox { get; set; }

		[JsonProperty("excludeColumnsWithConversionsChecked")]
		public Boolean ExcludeColumnsWithConversionsChecked { get; set; }

		[JsonProperty("columnLimitation")]
		public ColumnLimitation ColumnLimitation { get; set; }

		[JsonProperty("okButtonEnabled")]
		public Boolean OkButtonEnabled { get; set; }

		[JsonProperty("hideRecommended")]
		public Boolean HideRecommended { get; set; }

		public String ToJson() {
			return JsonConvert.SerializeObject(this);
		}

		public static Settings FromJson(string json) {
			return JsonConvert.DeserializeObject<Settings>(json);
		}
	}

	/// <summary>
	/// Selected has the same ColumnLimitation type as Settings.ColumnLimitation.
	/// </summary>
	[TypeScriptDto("Data/PrimaryKeyDialog", "LimitationDropdownArg")]
	internal class LimitationDropdownArg : IJsonable {

		public LimitationDropdownArg(
			ColumnLimitation selected
		) {
			this.Selected = selected;
		}

		[JsonProperty("selected")]
		public ColumnLimitation Selected { get; set; }

		public String ToJson() {
			return JsonConvert.SerializeObject(this);
		}

		public static LimitationDropdownArg FromJson(string json) {
			return JsonConvert.DeserializeObject<LimitationDropdownArg>(json);
		}
	}

	/// <summary>
	/// A missing isChecked deserializes to false, so it cannot be told apart from an explicit
	/// false.
	/// </summary>
	[TypeScriptDto("Data/PrimaryKeyDialog", "ExcludeCheckboxArg")]
	internal class ExcludeCheckboxArg : IJsonable {

		public ExcludeCheckboxArg(
			Boolean isChecked
		) {
			this.IsChecked = isChecked;
		}

		[JsonProperty("isChecked")]
		public Boolean IsChecked { get; set; }

		public String ToJson() {
			return JsonConvert.SerializeObject(this);
		}

		public static ExcludeCheckboxArg FromJson(string json) {
			return JsonConvert.DeserializeObject<ExcludeCheckboxArg>(json);
		}
	}
}
