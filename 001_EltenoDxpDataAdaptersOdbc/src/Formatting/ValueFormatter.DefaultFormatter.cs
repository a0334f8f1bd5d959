namespace Elteno.Dxp.Data.Adapters.Odbc.Formatting
{
	using System.Globalization;
	using System.Text;
	using Elteno.Dxp.Data.Access;
	using Elteno.Dxp.Data.Access.Odbc;
	using Elteno.Dxp.Data.Access.Query;
	using Elteno.Dxp.Data.Adapters.Internals.Common;

	/// <summary>
	/// Contains formatting specific for a type scope.
	/// </summary>
	internal abstract partial class ValueFormatter
	{
		/// <summary>
		/// Default formatter that formats constant values from a type scope.
		/// </summary>
		internal class DefaultFormatter : ValueFormatter
		{
			private readonly SqlTypeScope types;

			/// <summary>
			/// Initializes a new instance of the DefaultFormatter class.
			/// </summary>
			/// <param name="types">The types the conversion sould be done for.</param>
			public DefaultFormatter(SqlTypeScope types) => this.types = types;

			/// <summary>
			/// Write a string representation of the value
			/// </summary>
			/// <param name="value">The object that is to be converted to its SQL representation.</param>
			/// <param name="appender">The string builder that will receive the notation.</param>
			public override void Format(SqlTruthValue value, StringBuilder appender)
			{
				// A null truth value is written as the SQL three-valued literal UNKNOWN instead of
				// NULL.
				var truthString = value.Value.HasValue ? (value.Value.Value ? "TRUE" : "FALSE") : "UNKNOWN";
				appender.Append(truthString);
			}

			/// <summary>
			/// Write a string representation of the value
			/// </summary>
			/// <param name="value">The object that is to be converted to its SQL representation.</param>
			/// <param name="appender">The string builder that will receive the notation.</param>
			public override void Format(SqlStringValue value, StringBuilder appender)
			{
				// The string's expected external type decides which literal delimiters are used.
				// If that type is missing or unparsed, the scope's string type is used instead.
				SqlTypeInfo type = (value != null) && (value.ExpectedExternalTypeInfo?.TypeName != null)
					? this.types.FromExternalTypeName(value.ExpectedExternalTypeInfo.TypeName) ?? this.types.FromDxpType(DataValueType.String) // Fallback for expected type that we can't parse.
					: this.types.FromDxpType(DataValueType.String);

				// Each suffix delimiter is doubled, so with ' as the suffix the text it's becomes
				// it''s. This must run before HandleEscapeChars, which expects quotes to be
				// escaped already.
				var text = Strings.ReplaceOrdinal(value.Value, type.LiteralSuffix, type.LiteralSuffix + type.LiteralSuffix);

				// Odbc doesn't know how to handle \ escape codes (e.g. \n). As such we have our own escaper. All characters already escaped by the external escaping are not affected.
				text = this.HandleEscapeChars(text);
				// Prefix and suffix come from the same type info, so the delimiters always match
				// the doubling done above.
				appender.Append(type.LiteralPrefix);
				appender.Append(text);
				appender.Append(type.LiteralSuffix);
			}

			/// <summary>
			/// Formats the value as a number using invariant culture formatting and taking the expected type into account.
			/// </summary>
			/// <param name="value">The value to format.</param>
			/// <param name="appender">The appender to receive the value.</param>
			public override void Format(SqlIntegerValue value, StringBuilder appender)
			{
				var type = value.ExpectedExternalTypeInfo;

				// Only checks that the expected type maps to a foreign type; the lookup result is
				// not used for formatting.
				var foreignType = this.types.FromDxpType(value.ExpectedType);
				if (foreignType == null)
				{
					throw new System.InvalidOperationException("Type info is null.");
				}

				// Invariant culture keeps group separators and local digits out of the SQL text.
				var image = value.Value.ToString(CultureInfo.InvariantCulture);
				// Surrounding spaces keep a negative value from fusing with a preceding minus
				// operator into "--", which would start a comment.
				appender.Append(" " + image + " ");
			}

			/// <summary>
			/// Formats the value as a number using fixed point formatting and taking the expected type into account.
			/// </summary>
			/// <param name="value">The value to format.</param>
			/// <param name="appender">The appender to receive the value.</param>
			public override void Format(SqlDecimalValue value, StringBuilder appender)
			{
				var type = value.ExpectedExternalTypeInfo;
				int? scale = type?.Scale;

				// With a known scale, the value is rounded to that many fraction digits; 1.005
				// with scale 2 gives "1.01" or "1.00" depending on the underlying representation.
				// Without a scale, the value's own image is written as is.
				if (scale.HasValue)
				{
					int width = scale.Value;
					var format = "{0:F" + width.ToString() + "}";
					appender.Append(string.Format(CultureInfo.InvariantCulture, format, value.Value));
				}
				else
				{
					appender.Append(value.Image);
				}
			}

			/// <summary>
			/// Write a string representation of the value
			/// </summary>
			/// <param name="value">The object that is to be converted to its SQL representation.</param>
			/// <param name="appender">The string builder that will receive the notation.</param>
			public override void Format(SqlFloatingPointValue value, StringBuilder appender)
			{
				var expectedPrecision = value.ExpectedExternalTypeInfo?.Precision;
				// Without an expected precision, sixteen fraction digits are used in exponent form,
				// enough for any double to read back unchanged: 1234.5 gives "1.2345000000000000E+003".
				int precision = expectedPrecision ?? 16;

				appender.Append(string.Format(CultureInfo.InvariantCulture, "{0:E" + precision.ToString() + "}", value.Value));
			}

			/// <summary>
			/// Write a string representation of the value
			/// </summary>
			/// <param name="value">The object that is to be converted to its SQL representation.</param>
			/// <param name="appender">The string builder that will receive the notation.</param>
			public override void Format(SqlBinaryValue value, StringBuilder appender)
			{
				throw new System.NotSupportedException();
			}

			/// <summary>
			/// Write a string representation of the value
			/// </summary>
			/// <param name="value">The object that is to be converted to its SQL representation.</param>
			/// <param name="builder">The string builder that will receive the notation.</param>
			public override void Format(SqlDateTimeValue value, StringBuilder builder)
			{
				// Uses the ODBC timestamp escape. Fractional seconds are dropped, because the
				// format stops at seconds.
				builder.AppendFormatInvariant("{{ts '{0:yyyy-MM-dd HH:mm:ss}'}}", value.Value);
			}

			/// <summary>
			/// Write a string representation of the value
			/// </summary>
			/// <param name="value">The object that is to be converted to its SQL representation.</param>
			/// <param name="builder">The string builder that will receive the notation.</param>
			public override void Format(SqlDateValue value, StringBuilder builder)
			{
				// Uses the ODBC date escape, so the time of day is not written.
				builder.AppendFormatInvariant("{{d '{0:yyyy-MM-dd}'}}", value.Value);
			}

			/// <summary>
			/// Write a string representation of the value
			/// </summary>
			/// <param name="value">The object that is to be converted to its SQL representation.</param>
			/// <param name="builder">The string builder that will receive the notation.</param>
			public override void Format(SqlTimeValue value, StringBuilder builder)
			{
				// Uses the ODBC time escape; sub-second parts are dropped.
				builder.AppendFormatInvariant("{{t '{0:HH:mm:ss}'}}", value.Value);
			}

			/// <summary>
			/// Write a string representation of the value
			/// </summary>
			/// <param name="value">The object that is to be converted to its SQL representation.</param>
			/// <param name="builder">The string builder that will receive the notation.</param>
			public override void Format(SqlTimeSpanValue value, StringBuilder builder)
			{
				// There is no standard ODBC escape sequence for a time span value.
				throw new System.NotSupportedException();
			}

			/// <summary>
			/// Escape blacklisted chars so they can be used within a string sent to a datasource.
			/// </summary>
			/// <param name="str">The string to apply escaping to. It is assumed to have been escaped for precaution quotes already.</param>
			/// <returns>The original string with the escape characters added.</returns>
			public override string HandleEscapeChars(string str) => str;
		}
	}
}
