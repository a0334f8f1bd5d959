/*
 * Defines the JSON data objects that hold the state of a value-formatting dialog, and each one
 * converts itself to and from JSON text with Newtonsoft.Json. FormattingSettings is the root
 * object. It inherits the dialog title, the disabled-OK tooltip and the copy settings from
 * IBaseSettings, lists Formatter entries alongside a selected FormatterKey, and carries one
 * optional config object per kind of format: percentage, currency, scientific, number, date part,
 * date-time, custom and boolean. The currency and number configs nest an SNFUIConfig and a
 * NegativeUIConfig, currency also nests ICurrency entries, date part nests ITimeLevel entries, and
 * custom nests a CustomHelpUIConfig. No class here checks its values; each stores what it is given
 * and serializes it as is.
 */
using Newtonsoft.Json;
using Elteno.Dxp.Internal;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.SortFormatBase;


namespace Elteno.Dxp.Data.FormattingControl {
	/// <summary>
	/// A text and value pair, used both as an entry of CurrencyUIConfig.Currencies and as its
	/// SelectedCurrency. Both strings are written even when null, for example as "text":null.
	/// </summary>
	[TypeScriptDto("Data/FormattingControl", "ICurrency")]
	internal class ICurrency : IJsonable {

		/// <summary>
		/// There is no parameterless constructor, so on FromJson Newtonsoft.Json builds the object
		/// by calling this constructor. It passes each JSON value to the parameter of the same
		/// name, ignoring case, and any key missing from the JSON arrives as null.
		/// </summary>
		public ICurrency(string text, string value) {
			Text = text;
			Value = value;
		}

		[JsonProperty("text")]
		public string Text { get; set; }

		[JsonProperty("value")]
		public string Value { get; set; }


		/// <summary>
		/// Uses the default serializer settings, so new ICurrency("Euro", "EUR") gives
		/// {"text":"Euro","value":"EUR"}.
		/// </summary>
		public string ToJson() {
			return JsonConvert.SerializeObject(this);
		}


		/// <summary>
		/// Returns null when json is the literal null and throws a Newtonsoft.Json exception on
		/// malformed text. Under the default settings, unknown keys are skipped rather than
		/// rejected.
		/// </summary>
		public static ICurrency FromJson(string json) {
			return JsonConvert.DeserializeObject<ICurrency>(json);
		}


	}
	
	[TypeScriptDto("Data/FormattingControl", "ITimeLevel")]
	internal class ITimeLevel : IJsonable {

		/// <summary>
		/// Takes value before text, which is the reverse of ICurrency, so positional calls must
		/// swap the arguments. Reading JSON is unaffected because parameters are matched by name.
		/// </summary>
		public ITimeLevel(string value, string text) {
			Value = value;
			Text = text;
		}

		[JsonProperty("value")]
		public string Value { get; set; }

		[JsonProperty("text")]
		public string Text { get; set; }


		public string ToJson() {
			return JsonConvert.SerializeObject(this);
		}


		public static ITimeLevel FromJson(string json) {
			return JsonConvert.DeserializeObject<ITimeLevel>(json);
		}


	}
	
	/// <summary>
	/// Pairs a FormatterKey with the name shown for it. FormattingSettings.AvailableFormatters
	/// holds a list of these, while SelectedFormatter holds a single key.
	/// </summary>
	[TypeScriptDto("Data/FormattingControl", "Formatter")]
	internal class Formatter : IJsonable {

		public Formatter(FormatterKey key, string displayName) {
			Key = key;
			DisplayName = displayName;
		}

		[JsonProperty("key")]
		public FormatterKey Key { get; set; }

		[JsonProperty("displayName")]
		public string DisplayName { get; set; }


		public string ToJson() {
			return JsonConvert.SerializeObject(this);
		}


		public static Formatter FromJson(string json) {
			return JsonConvert.DeserializeObject<Formatter>(json);
		}


	}
	
	/// <summary>
	/// Root object of the formatting dialog. Because it extends IBaseSettings, its JSON also
	/// carries dialogTitle and, when they are set, okButtonDisabledTooltip and copySettings.
	/// </summary>
	[TypeScriptDto("Data/FormattingControl", "FormattingSettings")]
	internal class FormattingSettings : IBaseSettings, IJsonable {

		/// <summary>
		/// Every parameter after dialogTitle is optional. The base constructor stores the three
		/// shared values and this constructor stores the rest. A dialog that needs only number
		/// formatting can pass just numberSettings, and its JSON then has no percentageSettings key
		/// at all.
		/// </summary>
		public FormattingSettings(bool includeFormatterTypes, Formatter[] availableFormatters, FormatterKey selectedFormatter, string sample, string dialogTitle, PercentageUIConfig percentageSettings = null, CurrencyUIConfig currencySettings = null, ScientificUIConfig scientificSettings = null, NumberUIConfig numberSettings = null, DatePartUIConfig datePartSettings = null, DateTimeUIConfig dateTimeSettings = null, CustomUIConfig customSettings = null, BooleanUIConfig booleanSettings = null, string okButtonDisabledTooltip = null, CopySettings copySettings = null) : base(dialogTitle, okButtonDisabledTooltip, copySettings) {
			IncludeFormatterTypes = includeFormatterTypes;
			AvailableFormatters = availableFormatters;
			SelectedFormatter = selectedFormatter;
			Sample = sample;
			PercentageSettings = percentageSettings;
			CurrencySettings = currencySettings;
			ScientificSettings = scientificSettings;
			NumberSettings = numberSettings;
			DatePartSettings = datePartSettings;
			DateTimeSettings = dateTimeSettings;
			CustomSettings = customSettings;
			BooleanSettings = booleanSettings;
		}

		[JsonProperty("includeFormatterTypes")]
		public bool IncludeFormatterTypes { get; set; }

		/// <summary>
		/// Written as a JSON array, or as null when none is given. Nothing here compares it with
		/// SelectedFormatter.
		/// </summary>
		[JsonProperty("availableFormatters")]
		public Formatter[] AvailableFormatters { get; set; }

		[JsonProperty("selectedFormatter")]
		public FormatterKey SelectedFormatter { get; set; }

		/// <summary>
		/// Always written, as "sample":null when it is null, unlike the per-format configs below.
		/// </summary>
		[JsonProperty("sample")]
		public string Sample { get; set; }

		/// <summary>
		/// NullValueHandling.Ignore drops this key from the output while the property is null, and
		/// the same rule holds for the seven configs that follow.
		/// </summary>
		[JsonProperty("percentageSettings", NullValueHandling = NullValueHandling.Ignore)]
		public PercentageUIConfig PercentageSettings { get; set; }

		[JsonProperty("currencySettings", NullValueHandling = NullValueHandling.Ignore)]
		public CurrencyUIConfig CurrencySettings { get; set; }

		[JsonProperty("scientificSettings", NullValueHandling = NullValueHandling.Ignore)]
		public ScientificUIConfig ScientificSettings { get; set; }

		[JsonProperty("numberSettings", NullValueHandling = NullValueHandling.Ignore)]
		public NumberUIConfig NumberSettings { get; set; }

		[JsonProperty("datePartSettings", NullValueHandling = NullValueHandling.Ignore)]
		public DatePartUIConfig DatePartSettings { get; set; }

		[JsonProperty("dateTimeSettings", NullValueHandling = NullValueHandling.Ignore)]
		public DateTimeUIConfig DateTimeSettings { get; set; }

		[JsonProperty("customSettings", NullValueHandling = NullValueHandling.Ignore)]
		public CustomUIConfig CustomSettings { get; set; }

		[JsonProperty("booleanSettings", NullValueHandling = NullValueHandling.Ignore)]
		public BooleanUIConfig BooleanSettings { get; set; }


		/// <summary>
		/// SerializeObject(this) uses the runtime type, so the inherited IBaseSettings properties
		/// appear in the output alongside these.
		/// </summary>
		public string ToJson() {
			return JsonConvert.SerializeObject(this);
		}


		/// <summary>
		/// The JSON may hold any subset of keys, and the constructor receives defaults for the
		/// missing ones, for example false for includeFormatterTypes and null for each per-format
		/// config.
		/// </summary>
		public static FormattingSettings FromJson(string json) {
			return JsonConvert.DeserializeObject<FormattingSettings>(json);
		}


	}
	
	/// <summary>
	/// Holds two string lists and one selected key. Nothing here requires the two lists to have the
	/// same length or SelectedKey to occur in Keys.
	/// </summary>
	[TypeScriptDto("Data/FormattingControl", "NegativeUIConfig")]
	internal class NegativeUIConfig : IJsonable {

		public NegativeUIConfig(string[] displayValues, string[] keys, string selectedKey) {
			DisplayValues = displayValues;
			Keys = keys;
			SelectedKey = selectedKey;
		}

		[JsonProperty("displayValues")]
		public string[] DisplayValues { get; set; }

		[JsonProperty("keys")]
		public string[] Keys { get; set; }

		[JsonProperty("selectedKey")]
		public string SelectedKey { get; set; }


		public string ToJson() {
			return JsonConvert.SerializeObject(this);
		}


		public static NegativeUIConfig FromJson(string json) {
			return JsonConvert.DeserializeObject<NegativeUIConfig>(json);
		}


	}
	
	/// <summary>
	/// Holds display strings and one selected index. The index is stored as given, so a value of
	/// -1, or one past the end of DisplayValues, passes into the JSON unchanged.
	/// </summary>
	[TypeScriptDto("Data/FormattingControl", "SNFUIConfig")]
	internal class SNFUIConfig : IJsonable {

		public SNFUIConfig(string[] displayValues, int selectedIndex) {
			DisplayValues = displayValues;
			SelectedIndex = selectedIndex;
		}

		[JsonProperty("displayValues")]
		public string[] DisplayValues { get; set; }

		[JsonProperty("selectedIndex")]
		public int SelectedIndex { get; set; }


		public string ToJson() {
			return JsonConvert.SerializeObject(this);
		}


		public static SNFUIConfig FromJson(string json) {
			return JsonConvert.DeserializeObject<SNFUIConfig>(json);
		}


	}
	
	/// <summary>
	/// Has only two fields, so new PercentageUIConfig(1, true).ToJson() gives
	/// {"decimals":1,"thousandsSep":true}.
	/// </summary>
	[TypeScriptDto("Data/FormattingControl", "PercentageUIConfig")]
	internal class PercentageUIConfig : IJsonable {

		public PercentageUIConfig(int decimals, bool thousandsSep) {
			Decimals = decimals;
			ThousandsSep = thousandsSep;
		}

		[JsonProperty("decimals")]
		public int Decimals { get; set; }

		[JsonProperty("thousandsSep")]
		public bool ThousandsSep { get; set; }


		public string ToJson() {
			return JsonConvert.SerializeObject(this);
		}


		public static PercentageUIConfig FromJson(string json) {
			return JsonConvert.DeserializeObject<PercentageUIConfig>(json);
		}


	}
	
	/// <summary>
	/// Adds a currency list and an optional selected currency to the same fields as NumberUIConfig.
	/// The currencies, shortNumberFormat and negative keys are written even when their values are
	/// null.
	/// </summary>
	[TypeScriptDto("Data/FormattingControl", "CurrencyUIConfig")]
	internal class CurrencyUIConfig : IJsonable {

		public CurrencyUIConfig(int decimals, bool thousandsSep, ICurrency[] currencies, SNFUIConfig shortNumberFormat, NegativeUIConfig negative, ICurrency selectedCurrency = null) {
			Decimals = decimals;
			ThousandsSep = thousandsSep;
			Currencies = currencies;
			ShortNumberFormat = shortNumberFormat;
			Negative = negative;
			SelectedCurrency = selectedCurrency;
		}

		[JsonProperty("decimals")]
		public int Decimals { get; set; }

		[JsonProperty("thousandsSep")]
		public bool ThousandsSep { get; set; }

		[JsonProperty("currencies")]
		public ICurrency[] Currencies { get; set; }

		/// <summary>
		/// When this is null the key is absent from the JSON, rather than present with a null
		/// value. SelectedCurrency is a separate object and not an index into Currencies, so
		/// nothing here keeps the two in step.
		/// </summary>
		[JsonProperty("selectedCurrency", NullValueHandling = NullValueHandling.Ignore)]
		public ICurrency SelectedCurrency { get; set; }

		[JsonProperty("shortNumberFormat")]
		public SNFUIConfig ShortNumberFormat { get; set; }

		[JsonProperty("negative")]
		public NegativeUIConfig Negative { get; set; }


		public string ToJson() {
			return JsonConvert.SerializeObject(this);
		}


		public static CurrencyUIConfig FromJson(string json) {
			return JsonConvert.DeserializeObject<CurrencyUIConfig>(json);
		}


	}
	
	/// <summary>
	/// Has the same decimals, thousandsSep, shortNumberFormat and negative keys as CurrencyUIConfig
	/// but no currency fields. All four keys are written even when their values are null or zero.
	/// </summary>
	[TypeScriptDto("Data/FormattingControl", "NumberUIConfig")]
	internal class NumberUIConfig : IJsonable {

		public NumberUIConfig(int decimals, bool thousandsSep, SNFUIConfig shortNumberFormat, NegativeUIConfig negative) {
			Decimals = decimals;
			ThousandsSep = thousandsSep;
			ShortNumberFormat = shortNumberFormat;
			Negative = negative;
		}

		[JsonProperty("decimals")]
		public int Decimals { get; set; }

		[JsonProperty("thousandsSep")]
		public bool ThousandsSep { get; set; }

		[JsonProperty("shortNumberFormat")]
		public SNFUIConfig ShortNumberFormat { get; set; }

		[JsonProperty("negative")]
		public NegativeUIConfig Negative { get; set; }


		public string ToJson() {
			return JsonConvert.SerializeObject(this);
		}


		public static NumberUIConfig FromJson(string json) {
			return JsonConvert.DeserializeObject<NumberUIConfig>(json);
		}


	}
	
	/// <summary>
	/// Holds only a decimal count, so new ScientificUIConfig(3).ToJson() gives {"decimals":3}. A
	/// negative count is stored as given.
	/// </summary>
	[TypeScriptDto("Data/FormattingControl", "ScientificUIConfig")]
	internal class ScientificUIConfig : IJsonable {

		public ScientificUIConfig(int decimals) {
			Decimals = decimals;
		}

		[JsonProperty("decimals")]
		public int Decimals { get; set; }


		public string ToJson() {
			return JsonConvert.SerializeObject(this);
		}


		public static ScientificUIConfig FromJson(string json) {
			return JsonConvert.DeserializeObject<ScientificUIConfig>(json);
		}


	}
	
	/// <summary>
	/// Holds a list of ITimeLevel entries and an index into it. The constructor does not compare
	/// the index with the length of the array.
	/// </summary>
	[TypeScriptDto("Data/FormattingControl", "DatePartUIConfig")]
	internal class DatePartUIConfig : IJsonable {

		public DatePartUIConfig(ITimeLevel[] timeLevels, int selectedTimeLevelIndex) {
			TimeLevels = timeLevels;
			SelectedTimeLevelIndex = selectedTimeLevelIndex;
		}

		[JsonProperty("timeLevels")]
		public ITimeLevel[] TimeLevels { get; set; }

		[JsonProperty("selectedTimeLevelIndex")]
		public int SelectedTimeLevelIndex { get; set; }


		public string ToJson() {
			return JsonConvert.SerializeObject(this);
		}


		public static DatePartUIConfig FromJson(string json) {
			return JsonConvert.DeserializeObject<DatePartUIConfig>(json);
		}


	}
	
	/// <summary>
	/// Holds a selected index, a flag and a list of date strings. The flag is set independently of
	/// the list, and nothing here checks the index against Dates.
	/// </summary>
	[TypeScriptDto("Data/FormattingControl", "DateTimeUIConfig")]
	internal class DateTimeUIConfig : IJsonable {

		public DateTimeUIConfig(int selectedIndex, bool hasCustomOption, string[] dates) {
			SelectedIndex = selectedIndex;
			HasCustomOption = hasCustomOption;
			Dates = dates;
		}

		[JsonProperty("selectedIndex")]
		public int SelectedIndex { get; set; }

		[JsonProperty("hasCustomOption")]
		public bool HasCustomOption { get; set; }

		[JsonProperty("dates")]
		public string[] Dates { get; set; }


		public string ToJson() {
			return JsonConvert.SerializeObject(this);
		}


		public static DateTimeUIConfig FromJson(string json) {
			return JsonConvert.DeserializeObject<DateTimeUIConfig>(json);
		}


	}
	
	/// <summary>
	/// Error is supplied by the caller; no code here parses CustomString or derives the flag from
	/// it. Help is written to the JSON even when it is null.
	/// </summary>
	[TypeScriptDto("Data/FormattingControl", "CustomUIConfig")]
	internal class CustomUIConfig : IJsonable {

		public CustomUIConfig(string customString, bool error, CustomHelpUIConfig help) {
			CustomString = customString;
			Error = error;
			Help = help;
		}

		[JsonProperty("customString")]
		public string CustomString { get; set; }

		[JsonProperty("error")]
		public bool Error { get; set; }

		[JsonProperty("help")]
		public CustomHelpUIConfig Help { get; set; }


		public string ToJson() {
			return JsonConvert.SerializeObject(this);
		}


		public static CustomUIConfig FromJson(string json) {
			return JsonConvert.DeserializeObject<CustomUIConfig>(json);
		}


	}
	
	[TypeScriptDto("Data/FormattingControl", "CustomHelpUIConfig")]
	internal class CustomHelpUIConfig : IJsonable {

		public CustomHelpUIConfig(string html, string helpId) {
			Html = html;
			HelpId = helpId;
		}

		/// <summary>
		/// Html is written to the JSON as an ordinary string. Default serialization escapes quotes,
		/// backslashes and control characters but leaves angle brackets unchanged.
		/// </summary>
		[JsonProperty("html")]
		public string Html { get; set; }

		[JsonProperty("helpId")]
		public string HelpId { get; set; }


		public string ToJson() {
			return JsonConvert.SerializeObject(this);
		}


		public static CustomHelpUIConfig FromJson(string json) {
			return JsonConvert.DeserializeObject<CustomHelpUIConfig>(json);
		}


	}
	
	/// <summary>
	/// A list of strings with a selected index, stored without range checks. For example, new
	/// BooleanUIConfig(new[] {"Yes", "No"}, 0).ToJson() gives
	/// {"booleanValues":["Yes","No"],"selectedIndex":0}.
	/// </summary>
	[TypeScriptDto("Data/FormattingControl", "BooleanUIConfig")]
	internal class BooleanUIConfig : IJsonable {

		public BooleanUIConfig(string[] booleanValues, int selectedIndex) {
			BooleanValues = booleanValues;
			SelectedIndex = selectedIndex;
		}

		[JsonProperty("booleanValues")]
		public string[] BooleanValues { get; set; }

		[JsonProperty("selectedIndex")]
		public int SelectedIndex { get; set; }


		public string ToJson() {
			return JsonConvert.SerializeObject(this);
		}


		public static BooleanUIConfig FromJson(string json) {
			return JsonConvert.DeserializeObject<BooleanUIConfig>(json);
		}


	}
}
