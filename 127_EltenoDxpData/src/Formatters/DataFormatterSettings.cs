using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using System;

namespace Elteno.Dxp.Data.Formatters
{
	/// <summary>
	/// DateFormatCategory describes which format pattern to use for Date.
	/// </summary>
	internal enum DateFormatCategory
	{
		/// <summary>
		/// Date category, formatted using a native settings for date.
		/// </summary>
		Date,
		/// <summary>
		/// Custom format.
		/// </summary>
		Custom,
	}

	/// <summary>
	/// DatePartFormatCategory
	/// </summary>
	[PersistenceVersion(2, 0)]
	internal enum DatePartFormatCategory
	{
		/// <summary>
		/// Numeric category.
		/// </summary>
		Numeric,
		/// <summary>
		/// Abbreviated category.
		/// </summary>
		Abbreviated,
		/// <summary>
		/// Full category.
		/// </summary>
		Full,
	}

	/// <summary>
	/// Decimal digits mode.
	/// </summary>
	[ApiVersion("2.2.0")]
	[PersistenceVersion(4, 0)]
	public enum DecimalDigitsMode
	{
		/// <summary>
		/// Displays the specified amount of decimals.
		/// </summary>
		[ApiVersion("2.2.0")]
		Specific,
		/// <summary>
		/// The number of decimals to show varies depending on the value of the number.
		/// </summary>
		[ApiVersion("2.2.0")]
		Auto
	}

	/// <summary>
	/// Formatterns have an internal numeric representation connected to the formatter classes
	/// </summary>
	internal enum FormattingTypes
	{
		/// <summary>
		/// Date formatter.
		/// </summary>
		Date,
		/// <summary>
		/// Time formatter.
		/// </summary>
		Time,
		/// <summary>
		/// Date time formatter.
		/// </summary>
		DateTime,
		/// <summary>
		/// Text formatter.
		/// </summary>
		Text,
		/// <summary>
		/// Number formatter.
		/// </summary>
		Number,
		/// <summary>
		/// Time span formatter.
		/// </summary>
		TimeSpan,
		/// <summary>
		/// Boolean formatter.
		/// </summary>
		Boolean,
	}

	/// <summary>
	/// This interface enables customization of the FormatString property of the built in
	/// formatters.
	/// </summary>
	internal interface ICustomizableFormatterSettings : IFormatterSettings
	{
		/// <summary>
		/// Gets or sets the format string to use.
		/// </summary>
		string FormatString { get; set; }
	}

	/// <summary>
	/// A data formatter formats and parses string representations for
	/// a set of .NET objects (drawn from a set of built-in Formatters.DataType
	/// enumerations).
	/// </summary>
	[ApiVersion("2.0")]
	public interface IDataFormatter
	{
		/// <summary>
		/// Formats the input object as a string.
		/// </summary>
		/// <param name="obj">A .NET object to format as a string.</param>
		/// <returns>A string containing a representation of the input object.</returns>
		[ApiVersion("2.0")]
		string Format(object obj);

		/// <summary>
		/// Formats a string to indicate that the normally valid input is not valid.
		/// E.g. DateFormatter.FormatInvalid("1941-04-14") returns "#4/14/1941#"
		/// </summary>
		/// <param name="error">A string which has been determined to be an invalid
		/// value of some data type.</param>
		/// <returns>A string which indicates what makes the given string invalid.</returns>
		[ApiVersion("2.0")]
		string FormatInvalid(String error);

		/// <summary>
		/// Parses the input string and returns the corresponding .NET object.
		/// </summary>
		/// <param name="str"> The string to parse.</param>
		/// <returns> The object resulting from the string parsing.</returns>
		/// <exception cref="ArgumentException">Thrown if the parser does know how to parse the input string.</exception>
		/// <exception cref="InvalidOperationException">Thrown if the parser cannot finalize the string parsing.</exception>
		[ApiVersion("2.0")]
		object Parse(string str);

		/// <summary>
		/// Try to parse the supplied string and place the result in the output parameter.
		/// </summary>
		/// <param name="str">The string to be parsed.</param>
		/// <param name="result">If the string was parsed successfully, this parameter
		/// will have the object as a result, otherwise <code>null</code>.</param>
		/// <returns><code>true</code> is parsing was successfull, <code>false</code> if not.</returns>
		[ApiVersion("2.0")]
		bool TryParse(String str, out object result);
	}

	/// <summary>
	/// NumberFormatterCategory describes which format pattern to use.
	/// </summary>
	[ApiVersion("2.0")]
	[PersistenceVersion(2, 0)]
	public enum NumberFormatCategory
	{
		/// <summary>
		/// General category.
		/// </summary>
		[ApiVersion("2.0")]
		General,
		/// <summary>
		/// Number category.
		/// </summary>
		[ApiVersion("2.0")]
		Number,
		/// <summary>
		/// Currency category.
		/// </summary>
		[ApiVersion("2.0")]
		Currency,
		/// <summary>
		/// Percentage category.
		/// </summary>
		[ApiVersion("2.0")]
		Percentage,
		/// <summary>
		/// Scientific category.
		/// </summary>
		[ApiVersion("2.0")]
		Scientific,
		/// <summary>
		/// Custom format.
		/// </summary>
		[ApiVersion("2.0")]
		Custom,
	}

	/// <summary>
	/// NumberFormatNegativePattern
	/// </summary>
	[ApiVersion("2.0")]
	[PersistenceVersion(2, 0)]
	public enum NumberFormatNegativePattern
	{
		/// <summary>
		/// NegativeSign pattern.
		/// </summary>
		[ApiVersion("2.0")]
		NegativeSign,
		/// <summary>
		/// Parentheses pattern.
		/// </summary>
		[ApiVersion("2.0")]
		Parentheses,
	}

	/// <summary>
	/// Settings for a formatter. 
	/// All settings exists as properties. 
	/// To create a formatter use the GetFormatter() method.
	/// </summary>
	internal interface IFormatterSettings
	{
		/// <summary>
		/// Gets the type this settings object holds settings for
		/// </summary>
		FormattingTypes Type { get; }

		/// <summary>
		/// The sample string is used for UI representattion.
		/// </summary>
		/// <param name="includeShortNumberFormatting"> Flag to determine whether short number formatting is to be included.</param>
		string GetSampleString(bool includeShortNumberFormatting);

		/// <summary>
		/// Gets the formatter these settings represent
		/// </summary>
		DataFormatterBase GetFormatter();

		/// <summary>
		/// Sets the settings on a data formatter
		/// </summary>
		void SetFormatter(DataFormatterBase formatter);
	}
}
