namespace Elteno.Dxp.Data.Adapters.Odbc.Formatting
{
	using System;
	using System.Text;
	using Elteno.Dxp.Data.Access.Query;

	/// <summary>
	/// Base class for a visitor that formats data types written to SQL queries.
	/// </summary>
	internal abstract class TypeFormatter : ISimpleFormatter<SqlBitType>, ISimpleFormatter<SqlCharType>, ISimpleFormatter<SqlVarcharType>, ISimpleFormatter<SqlIntegerType>, ISimpleFormatter<SqlLongType>, ISimpleFormatter<SqlFloatType>, ISimpleFormatter<SqlDoubleType>, ISimpleFormatter<SqlNumericType>, ISimpleFormatter<SqlDecimalType>, ISimpleFormatter<SqlDateTimeType>, ISimpleFormatter<SqlDateType>, ISimpleFormatter<SqlTimeType>, ISimpleFormatter<SqlTimeSpanType>
	{
		/// <summary>
		/// Generates an SQL format for the common types used in the Odbc library.
		/// </summary>
		internal static TypeFormatter Sql92 { get; } = new Sql92TypeFormatter();

		/// <summary>
		/// Write a string representation of the SqlDateType.
		/// </summary>
		/// <param name="value">The object that is to be converted to its SQL representation.</param>
		/// <param name="appender">The string builder that will receive the notation.</param>
		public abstract void Format(SqlDateType value, StringBuilder appender);

		/// <summary>
		/// Write a string representation of the value
		/// </summary>
		/// <param name="value">The object that is to be converted to its SQL representation.</param>
		/// <param name="appender">The string builder that will receive the notation.</param>
		public abstract void Format(SqlBitType value, StringBuilder appender);

		/// <summary>
		/// Write a string representation of the value
		/// </summary>
		/// <param name="value">The object that is to be converted to its SQL representation.</param>
		/// <param name="appender">The string builder that will receive the notation.</param>
		public abstract void Format(SqlCharType value, StringBuilder appender);

		/// <summary>
		/// Write a string representation of the value
		/// </summary>
		/// <param name="value">The object that is to be converted to its SQL representation.</param>
		/// <param name="appender">The string builder that will receive the notation.</param>
		public abstract void Format(SqlVarcharType value, StringBuilder appender);

		/// <summary>
		/// Write a string representation of the value
		/// </summary>
		/// <param name="value">The object that is to be converted to its SQL representation.</param>
		/// <param name="appender">The string builder that will receive the notation.</param>
		public abstract void Format(SqlIntegerType value, StringBuilder appender);

		/// <summary>
		/// Write a string representation of the value
		/// </summary>
		/// <param name="value">The object that is to be converted to its SQL representation.</param>
		/// <param name="appender">The string builder that will receive the notation.</param>
		public abstract void Format(SqlLongType value, StringBuilder appender);

		/// <summary>
		/// Write a string representation of the value
		/// </summary>
		/// <param name="value">The object that is to be converted to its SQL representation.</param>
		/// <param name="appender">The string builder that will receive the notation.</param>
		public abstract void Format(SqlFloatType value, StringBuilder appender);

		/// <summary>
		/// Write a string representation of the value
		/// </summary>
		/// <param name="value">The object that is to be converted to its SQL representation.</param>
		/// <param name="appender">The string builder that will receive the notation.</param>
		public abstract void Format(SqlDoubleType value, StringBuilder appender);

		/// <summary>
		/// Write a string representation of the value
		/// </summary>
		/// <param name="value">The object that is to be converted to its SQL representation.</param>
		/// <param name="appender">The string builder that will receive the notation.</param>
		public abstract void Format(SqlNumericType value, StringBuilder appender);

		/// <summary>
		/// Write a string representation of the value
		/// </summary>
		/// <param name="value">The object that is to be converted to its SQL representation.</param>
		/// <param name="appender">The string builder that will receive the notation.</param>
		public abstract void Format(SqlDecimalType value, StringBuilder appender);

		/// <summary>
		/// Write a string representation of the value
		/// </summary>
		/// <param name="value">The object that is to be converted to its SQL representation.</param>
		/// <param name="appender">The string builder that will receive the notation.</param>
		public abstract void Format(SqlDateTimeType value, StringBuilder appender);

		/// <summary>
		/// Write a string representation of the value
		/// </summary>
		/// <param name="value">The object that is to be converted to its SQL representation.</param>
		/// <param name="appender">The string builder that will receive the notation.</param>
		public abstract void Format(SqlTimeType value, StringBuilder appender);

		/// <summary>
		/// Write a string representation of the value
		/// </summary>
		/// <param name="value">The object that is to be converted to its SQL representation.</param>
		/// <param name="appender">The string builder that will receive the notation.</param>
		public abstract void Format(SqlTimeSpanType value, StringBuilder appender);

		/// <summary>
		/// Generate a formatter that produces escape sequences for a given type scope.
		/// </summary>
		/// <param name="types">The type scope to produce escape sequences for.</param>
		/// <returns>A formatter.</returns>
		internal static TypeFormatter Default(SqlTypeScope types) => new DefaultFormatter(types);

		/// <summary>
		/// Format a type.
		/// </summary>
		/// <param name="type">Type to be formatted.</param>
		/// <returns>A string</returns>
		internal string Format(SqlDataType type)
		{
			// Convenience overload that formats into a fresh builder and returns the text.
			var appender = new StringBuilder();
			this.Format(type, appender);
			return appender.ToString();
		}

		/// <summary>
		/// Write a string representation of the value
		/// </summary>
		/// <param name="type">The object that is to be converted to its SQL representation.</param>
		/// <param name="appender">The string builder that will receive the notation.</param>
		/// <exception cref="ArgumentException">Thrown if the data type has an unidentifiable type.</exception>
		internal void Format(SqlDataType type, StringBuilder appender)
		{
			// Each case forwards to the matching typed overload. A subclass only overrides those
			// overloads and inherits this dispatch unchanged.
			switch (type)
			{
				case SqlBitType bit:
					this.Format(bit, appender);
					break;
				case SqlCharType charType:
					this.Format(charType, appender);
					break;
				case SqlVarcharType varchar:
					this.Format(varchar, appender);
					break;
				case SqlIntegerType integer:
					this.Format(integer, appender);
					break;
				case SqlLongType longType:
					this.Format(longType, appender);
					break;
				case SqlFloatType floatType:
					this.Format(floatType, appender);
					break;
				case SqlDoubleType doubleType:
					this.Format(doubleType, appender);
					break;
				case SqlNumericType numeric:
					this.Format(numeric, appender);
					break;
				case SqlDecimalType decimalType:
					this.Format(decimalType, appender);
					break;
				case SqlDateTimeType dateTime:
					this.Format(dateTime, appender);
					break;
				case SqlDateType date:
					this.Format(date, appender);
					break;
				case SqlTimeType time:
					this.Format(time, appender);
					break;
				case SqlTimeSpanType timeSpan:
					this.Format(timeSpan, appender);
					break;
				default:
					// A null type is not caught here; reading type.TypeName on it raises a
					// NullReferenceException instead.
					throw new ArgumentException("Unexpected type: " + type.TypeName);
			}
		}

		/// <summary>
		/// The sql 92 type formatter.
		/// </summary>
		private class Sql92TypeFormatter : TypeFormatter
		{
			/// <summary>
			/// Write a string representation of the SqlDateType.
			/// </summary>
			/// <param name="value">The object that is to be converted to its SQL representation.</param>
			/// <param name="appender">The string builder that will receive the notation.</param>
			public override void Format(SqlDateType value, StringBuilder appender) => appender.Append("DATE");

			/// <summary>
			/// Formats a Bit.
			/// </summary>
			/// <param name="value">The object that is to be converted to its SQL representation.</param>
			/// <param name="appender">The string builder that will receive the notation.</param>
			public override void Format(SqlBitType value, StringBuilder appender) => appender.Append("BIT");

			/// <summary>
			/// Formats a char.
			/// </summary>
			/// <param name="value">The value to be formatted.</param>
			/// <param name="appender">The string builder to add the format to.</param>
			public override void Format(SqlCharType value, StringBuilder appender) => appender.Append("CHARACTER");

			/// <summary>
			/// Formats varchar.
			/// </summary>
			/// <param name="value">The value to be formatted.</param>
			/// <param name="appender">The string builder to add the format to.</param>
			public override void Format(SqlVarcharType value, StringBuilder appender) => throw new NotSupportedException();

			/// <summary>
			/// Write a string representation of the value
			/// </summary>
			/// <param name="value">The object that is to be converted to its SQL representation.</param>
			/// <param name="appender">The string builder that will receive the notation.</param>
			public override void Format(SqlIntegerType value, StringBuilder appender) => appender.Append("NUMERIC(32,0)");

			/// <summary>
			/// Formats a long.
			/// </summary>
			/// <param name="value">The object that is to be converted to its SQL representation.</param>
			/// <param name="appender">The string builder that will receive the notation.</param>
			public override void Format(SqlLongType value, StringBuilder appender) => appender.Append("NUMERIC(64,0)");

			/// <summary>
			/// Write a string representation of the value
			/// </summary>
			/// <param name="value">The object that is to be converted to its SQL representation.</param>
			/// <param name="appender">The string builder that will receive the notation.</param>
			public override void Format(SqlFloatType value, StringBuilder appender) => appender.Append("REAL");

			/// <summary>
			/// Formats a double precision.
			/// </summary>
			/// <param name="value">The object that is to be converted to its SQL representation.</param>
			/// <param name="appender">The string builder that will receive the notation.</param>
			public override void Format(SqlDoubleType value, StringBuilder appender) => appender.Append("DOUBLE PRECISION");

			/// <summary>
			/// Formats a numeric.
			/// </summary>
			/// <param name="value">The object that is to be converted to its SQL representation.</param>
			/// <param name="appender">The string builder that will receive the notation.</param>
			public override void Format(SqlNumericType value, StringBuilder appender) => appender.Append("NUMERIC(64,0)");

			/// <summary>
			/// Write a string representation of the value
			/// </summary>
			/// <param name="value">The object that is to be converted to its SQL representation.</param>
			/// <param name="appender">The string builder that will receive the notation.</param>
			public override void Format(SqlDecimalType value, StringBuilder appender) => appender.Append("DECIMAL(29,0)");

			/// <summary>
			/// Write a string representation of the value.
			/// </summary>
			/// <param name="value">The object that is to be converted to its SQL representation.</param>
			/// <param name="appender">The string builder that will receive the notation.</param>
			public override void Format(SqlDateTimeType value, StringBuilder appender) => appender.Append("TIMESTAMP");

			/// <summary>
			/// Write a string representation of the value.
			/// </summary>
			/// <param name="value">The object that is to be converted to its SQL representation.</param>
			/// <param name="appender">The string builder that will receive the notation.</param>
			public override void Format(SqlTimeType value, StringBuilder appender) => appender.Append("TIME");

			/// <summary>
			/// Write a string representation of the value.
			/// </summary>
			/// <param name="value">The object that is to be converted to its SQL representation.</param>
			/// <param name="appender">The string builder that will receive the notation.</param>
			public override void Format(SqlTimeSpanType value, StringBuilder appender) => throw new NotSupportedException();
		}

		/// <summary>
		/// Formats a type as a foreign type escape from the type scope.
		/// </summary>
		private class DefaultFormatter : TypeFormatter
		{
			private readonly SqlTypeScope types;

			/// <summary>
			/// Initializes a new instance of the DefaultFormatter class.
			/// </summary>
			/// <param name="types">The type scope to take the foreign type from.</param>
			public DefaultFormatter(SqlTypeScope types) => this.types = types;

			/// <summary>
			/// Formats a date.
			/// </summary>
			/// <param name="value">The object that is to be converted to its SQL representation.</param>
			/// <param name="appender">The string builder that will receive the notation.</param>
			public override void Format(SqlDateType value, StringBuilder appender) => this.DefaultFormat(value, appender);

			/// <summary>
			/// Formats a Bit.
			/// </summary>
			/// <param name="value">The object that is to be converted to its SQL representation.</param>
			/// <param name="appender">The string builder that will receive the notation.</param>
			public override void Format(SqlBitType value, StringBuilder appender) => this.DefaultFormat(value, appender);

			/// <summary>
			/// Formats a char.
			/// </summary>
			/// <param name="value">The object that is to be converted to its SQL representation.</param>
			/// <param name="appender">The string builder that will receive the notation.</param>
			public override void Format(SqlCharType value, StringBuilder appender) => this.DefaultFormat(value, appender);

			/// <summary>
			/// Formats a varchar.
			/// </summary>
			/// <param name="value">The object that is to be converted to its SQL representation.</param>
			/// <param name="appender">The string builder that will receive the notation.</param>
			public override void Format(SqlVarcharType value, StringBuilder appender) => this.DefaultFormat(value, appender);

			/// <summary>
			/// Formats a int.
			/// </summary>
			/// <param name="value">The object that is to be converted to its SQL representation.</param>
			/// <param name="appender">The string builder that will receive the notation.</param>
			public override void Format(SqlIntegerType value, StringBuilder appender) => this.DefaultFormat(value, appender);

			/// <summary>
			/// Formats a long.
			/// </summary>
			/// <param name="value">The object that is to be converted to its SQL representation.</param>
			/// <param name="appender">The string builder that will receive the notation.</param>
			public override void Format(SqlLongType value, StringBuilder appender) => this.DefaultFormat(value, appender);

			/// <summary>
			/// Formats a float.
			/// </summary>
			/// <param name="value">The object that is to be converted to its SQL representation.</param>
			/// <param name="appender">The string builder that will receive the notation.</param>
			public override void Format(SqlFloatType value, StringBuilder appender) => this.DefaultFormat(value, appender);

			/// <summary>
			/// Formats a double precision.
			/// </summary>
			/// <param name="value">The object that is to be converted to its SQL representation.</param>
			/// <param name="appender">The string builder that will receive the notation.</param>
			public override void Format(SqlDoubleType value, StringBuilder appender) => this.DefaultFormat(value, appender);

			/// <summary>
			/// Formats a numeric.
			/// </summary>
			/// <param name="value">The object that is to be converted to its SQL representation.</param>
			/// <param name="appender">The string builder that will receive the notation.</param>
			public override void Format(SqlNumericType value, StringBuilder appender) => this.DefaultFormat(value, appender);

			/// <summary>
			/// Formats a decimal.
			/// </summary>
			/// <param name="value">The object that is to be converted to its SQL representation.</param>
			/// <param name="appender">The string builder that will receive the notation.</param>
			public override void Format(SqlDecimalType value, StringBuilder appender) => this.DefaultFormat(value, appender);

			/// <summary>
			/// Formats a datetime.
			/// </summary>
			/// <param name="value">The object that is to be converted to its SQL representation.</param>
			/// <param name="appender">The string builder that will receive the notation.</param>
			public override void Format(SqlDateTimeType value, StringBuilder appender) => this.DefaultFormat(value, appender);

			/// <summary>
			/// Formats a time type.
			/// </summary>
			/// <param name="value">The object that is to be converted to its SQL representation.</param>
			/// <param name="appender">The string builder that will receive the notation.</param>
			public override void Format(SqlTimeType value, StringBuilder appender) => this.DefaultFormat(value, appender);

			/// <summary>
			/// Formats a time span type.
			/// </summary>
			/// <param name="value">The object that is to be converted to its SQL representation.</param>
			/// <param name="appender">The string builder that will receive the notation.</param>
			public override void Format(SqlTimeSpanType value, StringBuilder appender) => this.DefaultFormat(value, appender);

			/// <summary>
			/// Formats the data type.
			/// </summary>
			/// <param name="value">The value to be formated.</param>
			/// <param name="appender">The append to add the potential notation to.</param>
			private void DefaultFormat(SqlDataType value, StringBuilder appender)
			{
				// Every type name is resolved through the scope, so the output is whatever name
				// the data source uses for that type. If the scope has no entry for the name, this
				// throws at the .TypeName dereference.
				appender.Append(this.types.FromTypeName(value.TypeName).TypeName);
			}
		}
	}
}
