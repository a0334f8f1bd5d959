namespace Elteno.Dxp.Data.Access.Adapters.Proxy
{
	using System;

	using Elteno.Dxp.Data.Access.Query;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;

	/// <summary>
	/// Helper to format <see cref="SqlQuery"/> for use with adapters.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal static class ProxyAdapterQueryFormatter
	{
		/// <summary>
		/// Converts the SQL query to a string representation.
		/// </summary>
		/// <param name="query">The SQL query to convert.</param>
		/// <returns>The string representation of the SQL query.</returns>
		public static string Format(SqlQuery query)
		{
			// A new visitor per call, so no formatting state is shared between queries.
			return new ProxyAdapterQueryFormatterVisitor().FormatQuery(query);
		}

		/// <summary>
		/// Visitor to format <see cref="SqlQuery"/> for use with adapters. 
		/// </summary>
		private sealed class ProxyAdapterQueryFormatterVisitor : SqlQueryFormatterVisitor
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="ProxyAdapterQueryFormatterVisitor"/> class.
			/// </summary>
			public ProxyAdapterQueryFormatterVisitor()
				: base(
					SqlQueryFormatter.IdentifierEscapeCharacterType.SquareBracket,
					SqlQueryFormatter.StringLiteralEscapeCharacterType.DoubleQuote,
					SqlQueryFormatter.Formatting.None,
					SqlQueryFormatter.PreparedStatementMode.None,
					null,
					null)
			{
			}

			/// <summary>
			/// Formats the value.
			/// </summary>
			/// <param name="value">The truth value to format.</param>
			public override void Visit(SqlTruthValue value)
			{
				// An unset truth value is written as the literal NULL rather than TRUE or FALSE.
				if (value.Value.HasValue)
				{
					this.Append(value.Value.Value ? "TRUE" : "FALSE");
				}
				else
				{
					this.Append("NULL");
				}
			}

			/// <summary>
			/// Visits the specified value.
			/// </summary>
			/// <param name="value">The value.</param>
			public override void Visit(SqlDateTimeValue value)
			{
				// Date and time values are written as a type name plus raw ticks in invariant
				// culture, for example DateTime(630822816000000000), so the receiver rebuilds the
				// value without any culture-dependent date text.
				string result = Localization.FormatInvariant("{0}({1})", "DateTime", value.Value.Ticks);
				this.Append(result);
			}

			/// <summary>
			/// Visits the specified value.
			/// </summary>
			/// <param name="value">The value.</param>
			public override void Visit(SqlDateValue value)
			{
				string result = Localization.FormatInvariant("{0}({1})", "Date", value.Value.Ticks);
				this.Append(result);
			}

			/// <summary>
			/// Visits the specified value.
			/// </summary>
			/// <param name="value">The value.</param>
			public override void Visit(SqlTimeValue value)
			{
				string result = Localization.FormatInvariant("{0}({1})", "Time", value.Value.Ticks);
				this.Append(result);
			}

			/// <summary>
			/// Formats the set function call, writing a count without parameter as an empty call.
			/// </summary>
			/// <param name="call">The set function call.</param>
			public override void Visit(SqlSetFunctionCall call)
			{
				// Only a parameterless Count is rewritten to Count(); Count with an argument, and
				// every other set function, goes through the base formatting.
				if ("Count".Equals(call.Name, StringComparison.OrdinalIgnoreCase) && call.Parameter == null)
				{
					this.Append(Localization.FormatInvariant("{0}()", "Count"));
				}
				else
				{
					base.Visit(call);
				}
			}

			/// <inheritdoc />
			public override void Visit(SqlLeftOuterJoinOperation leftOuterJoinOperation)
			{
				// Each join is wrapped in parentheses so nested joins keep their grouping in the
				// flat, unformatted output.
				this.AppendLeftParenthesis();
				base.Visit(leftOuterJoinOperation);
				this.AppendRightParenthesis();
			}

			/// <inheritdoc />
			public override void Visit(SqlRightOuterJoinOperation rightOuterJoinOperation)
			{
				this.AppendLeftParenthesis();
				base.Visit(rightOuterJoinOperation);
				this.AppendRightParenthesis();
			}

			/// <inheritdoc />
			public override void Visit(SqlInnerJoinOperation innerJoinOperation)
			{
				this.AppendLeftParenthesis();
				// The inner join writes its keyword itself through AppendJoinOperation instead of
				// calling the base visit.
				this.AppendJoinOperation(innerJoinOperation, "INNER JOIN");
				this.AppendRightParenthesis();
			}

			/// <inheritdoc />
			public override void Visit(SqlCrossJoinOperation crossJoinOperation)
			{
				this.AppendLeftParenthesis();
				base.Visit(crossJoinOperation);
				this.AppendRightParenthesis();
			}

			/// <inheritdoc />
			public override void Visit(SqlFullOuterJoinOperation fullOuterJoinOperation)
			{
				this.AppendLeftParenthesis();
				base.Visit(fullOuterJoinOperation);
				this.AppendRightParenthesis();
			}

			/// <inheritdoc />
			public override void Visit(SqlBitType bitType)
			{
				// SQL types are written as the product's own data type names, so the text names
				// types the adapter knows rather than SQL type names; decimal maps to Currency and
				// float to SingleReal.
				this.Append(DataType.Boolean.Name);
			}

			/// <inheritdoc />
			public override void Visit(SqlFloatType type)
			{
				this.Append(DataType.SingleReal.Name);
			}

			/// <inheritdoc />
			public override void Visit(SqlIntegerType type)
			{
				this.Append(DataType.Integer.Name);
			}

			/// <inheritdoc />
			public override void Visit(SqlLongType type)
			{
				this.Append(DataType.LongInteger.Name);
			}

			/// <inheritdoc />
			public override void Visit(SqlDecimalType type)
			{
				this.Append(DataType.Currency.Name);
			}

			/// <inheritdoc />
			public override void Visit(SqlDateTimeType type)
			{
				this.Append(DataType.DateTime.Name);
			}

			/// <inheritdoc />
			public override void Visit(SqlDateType type)
			{
				this.Append(DataType.Date.Name);
			}

			/// <inheritdoc />
			public override void Visit(SqlTimeType type)
			{
				this.Append(DataType.Time.Name);
			}

			/// <inheritdoc />
			public override void Visit(SqlTimeSpanType type)
			{
				this.Append(DataType.TimeSpan.Name);
			}

			/// <inheritdoc />
			public override void Visit(SqlDoubleType type)
			{
				this.Append(DataType.Real.Name);
			}

			/// <inheritdoc />
			public override void Visit(SqlVarcharType type)
			{
				this.Append(DataType.String.Name);
			}
		}
	}
}
