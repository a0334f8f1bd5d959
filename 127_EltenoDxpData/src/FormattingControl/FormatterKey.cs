using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Data.FormattingControl
{
	/// <summary>
	/// Enum listing all Formatter classes
	/// </summary>
	[TypeScriptDto("Data/FormattingControl", "FormatterKey")]
	[JsonConverter(typeof(StringEnumConverter))]
	internal enum FormatterKey
	{
		/// <summary>
		/// GeneralFormatter
		/// </summary>
		[EnumMember(Value = "General")]
		General = 0,

		/// <summary>
		/// PercentageFormatter
		/// </summary>
		[EnumMember(Value = "Percentage")]
		Percentage = 1,

		/// <summary>
		/// CurrencyFormatter
		/// </summary>
		[EnumMember(Value = "Currency")]
		Currency = 2,

		/// <summary>
		/// ScientificFormatter
		/// </summary>
		[EnumMember(Value = "Scientific")]
		Scientific = 3,

		/// <summary>
		/// NumberFormatter<int>
		/// </summary>
		[EnumMember(Value = "Number")]
		Number = 4,

		/// <summary>
		/// DatePartFormatterDouble
		/// </summary>
		[EnumMember(Value = "DatePart")]
		DatePart = 5,

		/// <summary>
		/// TimeFormatter
		/// </summary>
		[EnumMember(Value = "Time")]
		Time = 6,

		/// <summary>
		/// DateTimeFormatter
		/// </summary>
		[EnumMember(Value = "DateTime")]
		DateTime = 7,

		/// <summary>
		/// DateFormatter
		/// </summary>
		[EnumMember(Value = "Date")]
		Date = 8,

		/// <summary>
		/// TimeSpanFormatter
		/// </summary>
		[EnumMember(Value = "TimeSpan")]
		TimeSpan = 9,

		/// <summary>
		/// Custom formatter factory
		/// </summary>
		[EnumMember(Value = "Custom")]
		Custom = 10,

		/// <summary>
		/// Boolean formatter.
		/// </summary>
		[EnumMember(Value = "Boolean")]
		Boolean = 11
	}
}
