namespace Elteno.Dxp.Data.Adapters.Odbc.Formatting
{
	using System;
	using System.Text;
	using Elteno.Dxp.Data.Access.Query;
	using Elteno.Dxp.Data.Adapters.Internals.Common;

	/// <summary>
	/// Represents a formatter that formats constants for an Odbc connection.
	/// </summary>
	internal abstract partial class ValueFormatter : ISimpleFormatter<SqlTruthValue>, ISimpleFormatter<SqlStringValue>, ISimpleFormatter<SqlIntegerValue>, ISimpleFormatter<SqlDecimalValue>, ISimpleFormatter<SqlFloatingPointValue>, ISimpleFormatter<SqlBinaryValue>, ISimpleFormatter<SqlDateTimeValue>, ISimpleFormatter<SqlDateValue>, ISimpleFormatter<SqlTimeValue>, ISimpleFormatter<SqlTimeSpanValue>
	{
		/// <summary>
		/// Write a string representation of the value
		/// </summary>
		/// <param name="value">The object that is to be converted to its SQL representation.</param>
		/// <param name="appender">The string builder that will receive the notation.</param>
		public abstract void Format(SqlTruthValue value, StringBuilder appender);

		/// <summary>
		/// Write a string representation of the value
		/// </summary>
		/// <param name="value">The object that is to be converted to its SQL representation.</param>
		/// <param name="appender">The string builder that will receive the notation.</param>
		public abstract void Format(SqlStringValue value, StringBuilder appender);

		/// <summary>
		/// Write a string representation of the value
		/// </summary>
		/// <param name="value">The object that is to be converted to its SQL representation.</param>
		/// <param name="appender">The string builder that will receive the notation.</param>
		public abstract void Format(SqlIntegerValue value, StringBuilder appender);

		/// <summary>
		/// Write a string representation of the value
		/// </summary>
		/// <param name="value">The object that is to be converted to its SQL representation.</param>
		/// <param name="appender">The string builder that will receive the notation.</param>
		public abstract void Format(SqlDecimalValue value, StringBuilder appender);

		/// <summary>
		/// Write a string representation of the value
		/// </summary>
		/// <param name="value">The object that is to be converted to its SQL representation.</param>
		/// <param name="appender">The string builder that will receive the notation.</param>
		public abstract void Format(SqlFloatingPointValue value, StringBuilder appender);

		/// <summary>
		/// Write a string representation of the value
		/// </summary>
		/// <param name="value">The object that is to be converted to its SQL representation.</param>
		/// <param name="appender">The string builder that will receive the notation.</param>
		public abstract void Format(SqlBinaryValue value, StringBuilder appender);

		/// <summary>
		/// Write a string representation of the value
		/// </summary>
		/// <param name="value">The object that is to be converted to its SQL representation.</param>
		/// <param name="builder">The string builder that will receive the notation.</param>
		public abstract void Format(SqlDateTimeValue value, StringBuilder builder);

		/// <summary>
		/// Write a string representation of the value
		/// </summary>
		/// <param name="value">The object that is to be converted to its SQL representation.</param>
		/// <param name="builder">The string builder that will receive the notation.</param>
		public abstract void Format(SqlDateValue value, StringBuilder builder);

		/// <summary>
		/// Write a string representation of the value
		/// </summary>
		/// <param name="value">The object that is to be converted to its SQL representation.</param>
		/// <param name="builder">The string builder that will receive the notation.</param>
		public abstract void Format(SqlTimeValue value, StringBuilder builder);

		/// <summary>
		/// Write a string representation of the value
		/// </summary>
		/// <param name="value">The object that is to be converted to its SQL representation.</param>
		/// <param name="builder">The string builder that will receive the notation.</param>
		public abstract void Format(SqlTimeSpanValue value, StringBuilder builder);

		/// <summary>
		/// Escape blacklisted chars so they can be used within a string sent to a datasource.
		/// </summary>
		/// <param name="str">The string to apply escaping to. It is assumed to have been escaped for PRECAUTION quotes already.</param>
		/// <returns>The original string with the escape characters added.</returns>
		public abstract string HandleEscapeChars(string str);

		/// <summary>
		/// Generates a formatter from a type scope.
		/// </summary>
		/// <param name="types">The type scope to format for.</param>
		/// <returns>A formatter with the behavior.</returns>
		internal static ValueFormatter Default(SqlTypeScope types) => new DefaultFormatter(types);

		/// <summary>
		/// Dispatches formatting to the appropriate sub method.
		/// </summary>
		/// <param name="value">The value to format.</param>
		/// <param name="appender">A builder that the string is written to.</param>
		/// <exception cref="NotImplementedException">The constant is of unknown type or not implemented for the formatter.</exception>
		public void Format(SqlConstantValue value, StringBuilder appender)
		{
			// Cases are tested in order. Keep each subtype ahead of any base type it derives from,
			// or the base overload will catch it.
			switch (value)
			{
				case SqlTruthValue truthValue:
					this.Format(truthValue, appender);
					break;
				case SqlStringValue stringValue:
					this.Format(stringValue, appender);
					break;
				case SqlIntegerValue integer:
					this.Format(integer, appender);
					break;
				case SqlDecimalValue decimalValue:
					this.Format(decimalValue, appender);
					break;
				case SqlFloatingPointValue floatingPoint:
					this.Format(floatingPoint, appender);
					break;
				case SqlBinaryValue binary:
					this.Format(binary, appender);
					break;
				case SqlDateTimeValue dateTime:
					this.Format(dateTime, appender);
					break;
				case SqlDateValue date:
					this.Format(date, appender);
					break;
				case SqlTimeValue time:
					this.Format(time, appender);
					break;
				case SqlTimeSpanValue timeSpan:
					this.Format(timeSpan, appender);
					break;
				default:
					// A null value fails here on the member access before any message can be
					// built.
					throw new NotImplementedException("Unsupported data type " + value.ExpectedExternalTypeInfo.TypeName);
			}
		}
	}
}
