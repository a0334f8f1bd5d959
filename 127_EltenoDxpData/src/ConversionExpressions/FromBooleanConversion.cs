using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.ConversionExpressions
{
	/// <summary>
	/// A conversion to a new data type with optionally custom values for true and false.
	/// </summary>
	[Serializable]
	[PersistenceVersion(21, 0)]
	[PersistenceCompatibilityTypeAdded(21, 0)]
	internal sealed class FromBooleanConversion : ChangeDataTypeConversion
	{
		private readonly object trueValue;
		private readonly object falseValue;
	
		/// <summary>
		/// Creates a new converter.
		/// </summary>
		/// <param name="resultType">The data type of the result.</param>
		/// <param name="trueValue">The value to use for true, or null if default should be used.</param>
		/// <param name="falseValue">The value to use for false, or null if default should be used.</param>
		public FromBooleanConversion(DataType resultType, object trueValue, object falseValue) : 
            base(resultType)
        {
			string invalidReason;
			// Custom values are checked against ResultType so that the CASE branches always get
			// constants of the result type. Null skips the check and means a typed null.
			if (trueValue != null && !resultType.Validate(trueValue, out invalidReason))
			{
				throw ExceptionHelper.Argument("The type of 'trueValue' does not match 'resultType'");
			}

			if (falseValue != null && !resultType.Validate(falseValue, out invalidReason))
			{
				throw ExceptionHelper.Argument("The type of 'falseValue' does not match 'resultType'");
			}

			this.trueValue = trueValue;
			this.falseValue = falseValue;
		}

		/// <summary>
		/// Deserialization constructor.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		private FromBooleanConversion(SerializationInfo info, StreamingContext context) : 
            base(info,context)
        {
			trueValue = info.GetValue<object>("TrueValue");
			falseValue = info.GetValue<object>("FalseValue");
		}

		/// <summary>
		/// Returns the string "FromBoolean"
		/// </summary>
		public override string ConversionIdentifier
		{
			get { return "FromBoolean"; }
		}

		/// <summary>
		/// Returns a CASE expression using the custom values to use as true and false.
		/// </summary>
		/// <param name="inputType">The type of the input column.</param>
		/// <returns>A CASE expression.</returns>
		public override string GetExpression(DataType inputType)
		{
			bool trueValueIsNull = trueValue == null;
			bool falseValueIsNull = falseValue == null;
			// When both values are null, this returns a typed null constant rather than a CASE. An
			// example is "cast (null as <ResultType.Name>)".
			if (trueValueIsNull & falseValueIsNull)
			{
				return "cast (null as " + this.ResultType.Name + ")";
			}

			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			// Example with custom values for true and false: "CASE WHEN [Value] THEN <true
			// constant> ELSE <false constant> END ". The trailing space is part of the output.
			builder.Append("CASE WHEN [Value] THEN ");

			if (trueValueIsNull)
			{
				builder.Append("cast (null as " + this.ResultType.Name + ")");
			}
			else
			{
				// The visitor writes the value as a literal in the syntax of ResultType, so this
				// does not depend on the value's ToString.
				FormatConstantVisitor trueVisitor = new FormatConstantVisitor(trueValue);
				builder.Append(this.ResultType.Accept(trueVisitor));
			}

			builder.Append(" ELSE ");

			if (falseValueIsNull)
			{
				builder.Append("cast (null as " + this.ResultType.Name + ")");
			}
			else
			{
				FormatConstantVisitor falseVisitor = new FormatConstantVisitor(falseValue);
				builder.Append(this.ResultType.Accept(falseVisitor));
			}

			builder.Append(" END ");

			return builder.ToString();
		}

		/// <summary>
		/// Provides formatting help for the user if this conversion is to a time type.
		/// </summary>
		/// <param name="column">The column to convert.</param>
		/// <returns>A bundle containing a format help string.</returns>
		public override JsonBundle GetUiData(DataColumn column)
		{
			JsonBundle bundle = new JsonBundle();

			if (this.ResultType.IsTime)
			{
				// These are fixed sample values used only to show the user the result formatter's
				// output. They are not taken from the column.
				DateTime sampleValue = new DateTime(2009,10,16,15,25,55,754);
				bundle["formatHelp"] = Localization.Format(Resources.FromBooleanConversion_FormatSample, this.ResultType.Formatter.Format(sampleValue));
			}
			else if (this.ResultType == DataType.TimeSpan)
			{
				TimeSpan sampleValue = new TimeSpan(25,9,3,7,15);
				bundle["formatHelp"] = Localization.Format(Resources.FromBooleanConversion_FormatSample, this.ResultType.Formatter.Format(sampleValue));
			}
			
			return bundle;
		}

		/// <summary>
		/// Gets the current settings for this conversion.
		/// </summary>
		/// <param name="column">The column to convert.</param>
		/// <returns>A bundle containing the true and false values.</returns>
		public override JsonBundle GetSettings(DataColumn column)
		{
			JsonBundle settings = base.GetSettings(column);

			settings["hasSettings"] = true;
			// Null is shown as an empty string. AssignSettings turns blank text back into null, so
			// the two round-trip.
			settings["trueValue"] = trueValue == null ? string.Empty : this.ResultType.Formatter.Format(trueValue);
			settings["falseValue"] = falseValue == null ? string.Empty : this.ResultType.Formatter.Format(falseValue);

			return settings;
		}

		/// <summary>
		/// Sets the data for serialization.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("TrueValue", trueValue);
			info.AddValue("FalseValue", falseValue);
		}

		/// <summary>
		/// Assigns the settings to this conversion.
		/// </summary>
		/// <param name="settings">The settings to use.</param>
		/// <returns>A new conversion.</returns>
		public override ConversionExpression AssignSettings(JsonBundle settings)
		{
			// Non-string entries pass through without parsing, and the constructor then checks
			// them against ResultType.
			object trueValue = settings["trueValue"];
			object falseValue = settings["falseValue"];

			string strTrueValue = trueValue as string;
			if (strTrueValue != null)
			{
				// Blank or whitespace-only text means "use null" and is not parsed.
				if (String.IsNullOrWhiteSpace(strTrueValue))
				{
					trueValue = null;
				}
				else
				{
					// Parse is assumed to succeed, because ValidateSettings should have rejected
					// text that cannot be parsed. Calling this without validating first may throw.
					trueValue = this.ResultType.Formatter.Parse((string)trueValue);
				}
			}

			string strFalseValue = falseValue as string;
			if (strFalseValue != null)
			{
				if (String.IsNullOrWhiteSpace(strFalseValue))
				{
					falseValue = null;
				}
				else
				{
					falseValue = this.ResultType.Formatter.Parse((string)falseValue);
				}
			}

			return new FromBooleanConversion(this.ResultType, trueValue, falseValue);
		}

		/// <summary>
		/// Validates the given settings.
		/// </summary>
		/// <param name="settings">The settings to verify.</param>
		/// <param name="localizedInvalidReason">If the expression is invalid this parameter returns a localized message.</param>
		/// <returns>False if the given settings are invalid.</returns>
		public override bool ValidateSettings(JsonBundle settings, out string localizedInvalidReason)
		{
			if (!base.ValidateSettings(settings, out localizedInvalidReason))
			{
				return false;
			}

			object trueValue = settings["trueValue"];
			object falseValue = settings["falseValue"];

			string strTrueValue = trueValue as string;
			// Blank entries and non-string entries are not checked here. Only non-blank text has
			// to parse with the result formatter.
			if (!string.IsNullOrWhiteSpace(strTrueValue))
			{
				object value;
				if (!this.ResultType.Formatter.TryParse(strTrueValue, out value))
				{
					localizedInvalidReason = Resources.FromBooleanConversion_ValidateSettings_InvalidTrueValue;
					return false;
				}
			}

			string strFalseValue = falseValue as string;
			if (!string.IsNullOrWhiteSpace(strFalseValue))
			{
				object value;
				if (!this.ResultType.Formatter.TryParse(strFalseValue, out value))
				{
					localizedInvalidReason = Resources.FromBooleanConversion_ValidateSettings_InvalidFalseValue;
					return false;
				}
			}

			localizedInvalidReason = null;
			return true;
		}

		/// <summary>
		/// Add details to the builder.
		/// </summary>
		/// <param name="builder">The builder to add the details to.</param>
		protected override void AddHistoryDetails(DataHistoryBuilder builder)
		{
			IDataFormatter formatter = this.ResultType.Formatter;
			// Null values are passed to the formatter as they are, so the history shows whatever
			// the formatter produces for null.
			builder.AddDetail(Resources.DataTableHistory_ConvertTrueTo, formatter.Format(trueValue));
			builder.AddDetail(Resources.DataTableHistory_ConvertedFalseTo, formatter.Format(falseValue));
		}
	}
}
