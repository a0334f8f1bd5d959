using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Adapters.DraraNorLdm
{
	/// <summary>
	/// A class that formats a syntax tree into a SQL query in string format.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class DraraNorLdmQueryFormatter : SqlQueryFormatterVisitor
	{
		const SqlQueryFormatter.Formatting Formatting = SqlQueryFormatter.Formatting.Indented;
		static readonly Regex IdentifierRegex = new Regex("^[a-z_][a-z0-9_]*$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

		private readonly SqlBetweenExpression whenClause;

		DraraNorLdmQueryFormatter(SqlBetweenExpression whenClause)
			: base(SqlQueryFormatter.IdentifierEscapeCharacterType.Custom, SqlQueryFormatter.StringLiteralEscapeCharacterType.Custom, Formatting)
		{
			this.whenClause = whenClause;
		}

		public static string FormatQuery(LdmSqlQuery ldmQuery)
		{
			var visitor = new DraraNorLdmQueryFormatter(ldmQuery.WhenClause);
			ldmQuery.Query.Accept(visitor);
			return visitor.Result;
		}

		public static string FormatExpression(SqlExpression expression)
		{
			var visitor = new DraraNorLdmQueryFormatter(null);
			expression.Accept(visitor);
			return visitor.Result;
		}

		/// <summary>
		/// Adds an always-true WHERE when a WHEN clause must be emitted, because the server needs a
		/// WHERE before it in queries with group by.
		/// </summary>
		public override void Visit(SqlQuery query)
		{
			// Odd bug in DraraNor again. We cannot generate
			// "select * from x group by ::" without a where-clause present, so we need to add this fake one.
			if (query.WhereClause == null && whenClause != null)
			{
				query = SqlQueryFactory.CreateQuery(
					query.SelectClause,
					query.FromClause,
					SqlQueryFactory.CreateWhereClause(SqlQueryFactory.CreateTruthValue(true)),
					query.GroupByClause,
					query.HavingClause,
					query.OrderByClause,
					query.Parameters);
			}
			// TOP is not written in the select list; it is emitted after the query as LIMIT.
			base.Visit(query);

			if (query.SelectClause.TopClause.HasValue)
			{
				AppendTopClause(query.SelectClause.TopClause.Value);
			}
		}

		protected override void AppendColumnReferences(IList<SqlColumnReference> columnReferences)
		{
			var delimiter = string.Empty;
			foreach (SqlColumnReference columnReference in columnReferences)
			{
				Append(delimiter);
				delimiter = ", ";
				columnReference.Accept(this);
			}
		}

		public override void Visit(SqlColumnReference columnReference)
		{
			columnReference.Expression.Accept(this);
			// Non-standard aliasing that works with columns starting with digits and similar.
			if (!string.IsNullOrEmpty(columnReference.Alias))
			{
				Append(" AS ");
				Append(FormatAlias(columnReference.Alias));
			}
		}

		public override void Visit(SqlIsNullExpression sqlIsNullExpression)
		{
			Append("isnull(");
			sqlIsNullExpression.Expression.Accept(this);
			Append(")");
		}

		public override void Visit(SqlIsNotNullExpression sqlIsNotNullExpression)
		{
			Append("NOT (isnull(");
			sqlIsNotNullExpression.Expression.Accept(this);
			Append("))");
		}

		public override void Visit(SqlNotExpression sqlNotExpression)
		{
			Append("NOT (");
			sqlNotExpression.Expression.Accept(this);
			Append(")");
		}

		/// <summary>
		/// Each component is named t0, t1, ... in order, e.g. tuple(a AS t0, b AS t1).
		/// </summary>
		public override void Visit(SqlRowValueExpression sqlRowValueExpression)
		{
			Append("tuple(");
			var delimiter = string.Empty;
			var index = 0;
			foreach (SqlExpression component in sqlRowValueExpression.Components)
			{
				Append(delimiter);
				delimiter = ", ";
				component.Accept(this);
				Append(string.Format(" AS t{0}", index++));
			}
			Append(")");
		}

		public override void Visit(SqlInValuesExpression sqlInValuesExpression)
		{
			if (sqlInValuesExpression.Negated)
			{
				Append("NOT (");
			}
			sqlInValuesExpression.Left.Accept(this);
			// Values are written as a bracketed list, e.g. x IN [1, 2, 3]; a negated test is
			// wrapped as NOT (...).
			Append(" IN [");
			IList<SqlExpression> right = sqlInValuesExpression.Right;
			var count = right.Count;
			foreach (SqlExpression expression in right)
			{
				expression.Accept(this);
				if (--count > 0)
				{
					Append(", ");
				}
			}
			Append("]");
			if (sqlInValuesExpression.Negated)
			{
				Append(")");
			}
		}

		public override void Visit(SqlSetFunctionCall setFunctionCall)
		{
			Robustness.Validate(!setFunctionCall.Distinct, "DISTINCT is not supported.");
			Append(setFunctionCall.Name.ToLowerInvariant());
			Append("(");
			var delimiter = string.Empty;
			foreach (SqlExpression item in setFunctionCall.Parameters)
			{
				Append(delimiter);
				item.Accept(this);
				delimiter = ", ";
			}
			Append(")");
		}

		public override void Visit(SqlFunctionCall functionCall)
		{
			SqlFunctionCall fixedUp = SqlQueryFactory.CreateFunctionCall(functionCall.Name.ToLowerInvariant(), functionCall.Parameters, functionCall.ExpectedType);
			base.Visit(fixedUp);
		}

		public override void Visit(SqlSelectClause selectClause)
		{
			// Rebuilt from columns and Distinct only, dropping TOP so it is not written twice.
			SqlSelectClause fixedUp = SqlQueryFactory.CreateSelectClause(selectClause.Columns, selectClause.Distinct);
			base.Visit(fixedUp);
		}

		public override void Visit(SqlTableNameReference tableNameReference)
		{
			AppendIdentifier(tableNameReference.TableName.Name);
		}

		public override void Visit(SqlColumnName columnName)
		{
			AppendIdentifier(columnName.ColumnName);
		}

		public override void Visit(SqlWhereClause whereClause)
		{
			// An always-true condition is left out of the text unless a WHEN clause follows, since
			// the server needs a WHERE before it.
			if (this.whenClause != null || !(whereClause.Expression is SqlTruthValue truthValue && truthValue.Value == true))
			{
				base.Visit(whereClause);
			}

			// Sigh, DraraNor is special.
			if (this.whenClause != null)				
			{
				AppendNewLine();
				AppendWithPadding("WHEN", false, true);
				this.whenClause.Accept(this);
			}
		}

		public override void Visit(SqlSearchedCaseExpression sqlSearchedCaseExpression)
		{
			// Apparently the if-statement in DraraNor cannot have multiple expressions in a condition.
			// I.e. if(cond) expr1 else expr3;
			// is fine, but
			// if(cond1, cond2, cond3) expr1 else expr3
			// is not. Unfortunate.
			var prefix = "(if ";
			foreach (SqlWhenClause whenClause in sqlSearchedCaseExpression.WhenClauses)
			{
				Append(prefix);
				Append("(");
				whenClause.Condition.Accept(this);
				Append(")");
				Append(" then ");
				whenClause.Result.Accept(this);
				prefix = " else if ";
			}
			// With no ELSE, null is produced explicitly so every chain ends in an else branch.
			Append(" else ");
			if (sqlSearchedCaseExpression.ElseClause == null)
			{
				Append("null");
			}
			else
			{
				sqlSearchedCaseExpression.ElseClause.Accept(this);
			}
			Append(")");
		}

		public override void Visit(SqlDateTimeValue value)
		{
			// don't drop the dates from the streaming requests (datetime vs streamdatetime)
			// Elteno always assumes local time-zone so explicit zero offset is incorrect in DraraNor
			string text = Localization.FormatInvariant("{0:yyyy-MM-dd HH:mm:ss.fffzzz}", value.Value);
			Append(Localization.FormatInvariant("timestamp('{0}')", text));
		}

		public override void Visit(SqlTruthValue value)
		{
			Append(value.Value == true ? "true" : "false");
		}

		public override void Visit(SqlTimeSpanValue value)
		{
			// DraraNor has its own format here, similar to clr but with different rules on what is valid and what more is required.
			// Use what the rest of the code structure promises, milliseconds and timestamp instead (which takes a double parameters equal to ms from 0 ad).
			Append(Localization.FormatInvariant("milliseconds({0})", value.Value.TotalMilliseconds));
		}

		public override void Visit(SqlIntegerValue value)
		{
			Append(value.Value.ToString(CultureInfo.InvariantCulture));
			// The L suffix marks a long literal, e.g. 5L; without it the value is read as int.
			if (value.ExpectedType == DataValueType.Long)
			{
				Append("L");
			}
		}

		public override void Visit(SqlFloatingPointValue value)
		{
			Append(value.RoundTripImage);
		}

		public override void Visit(SqlBitType type)
		{
			Append("bool");
		}

		public override void Visit(SqlCharType type)
		{
			Append("string");
		}

		public override void Visit(SqlVarcharType type)
		{
			Append("string");
		}

		public override void Visit(SqlFloatType type)
		{
			Append("double");
		}

		public override void Visit(SqlIntegerType type)
		{
			Append("int");
		}

		public override void Visit(SqlLongType type)
		{
			Append("long");
		}

		public override void Visit(SqlNumericType type)
		{
			Append("double");
		}

		public override void Visit(SqlDateTimeType type)
		{
			Append("timestamp");
		}

		public override void Visit(SqlTimeSpanType type)
		{
			// Durations map to timestamp as well, matching milliseconds() in the time span
			// literal.
			Append("timestamp");
		}

		public override void Visit(SqlDoubleType type)
		{
			Append("double");
		}

		public override void Visit(SqlCastExpression sqlCastExpression)
		{
			sqlCastExpression.DataType.Accept(this);
			Append("(");
			sqlCastExpression.Expression.Accept(this);
			Append(")");
		}

		public override void Visit(SqlBinaryExpression binaryOperatorExpression)
		{
			// Scalibtur doesn't support the SQL standard <> operator, replacing it with the hopefully
			// more understandable != which is used in most programming languages.
			if (binaryOperatorExpression.OperatorName == "<>")
			{
				AppendBinaryExpression(binaryOperatorExpression.Left, binaryOperatorExpression.Right, "!=");
			}
			else
			{
				base.Visit(binaryOperatorExpression);
			}
		}

		protected override void AppendTopClause(int numberOfRows)
		{
			AppendNewLine();
			AppendWithPadding("LIMIT", false, true);
			Append(numberOfRows.ToString(CultureInfo.InvariantCulture));
		}

		protected override string CustomFormatIdentifier(string value)
		{
			// Identifiers are never quoted, so anything outside letters, digits and underscore
			// (not starting with a digit) is rejected.
			Robustness.Validate(IdentifierRegex.IsMatch(value), "'{0}' is not a valid identifier".Printf(value));
			return value;
		}

		protected override string CustomFormatStringLiteral(string value)
		{
			return "\"{0}\"".Printf(value.ReplaceOrdinal("\\", "\\\\").ReplaceOrdinal("\"", "\\u0022"));
		}

		private string FormatAlias(string alias)
		{
			// Aliases use the #"..." form so names that are not plain identifiers, like ones
			// starting with a digit, remain valid.
			return Localization.FormatInvariant("#{0}", CustomFormatStringLiteral(alias));
		}
	}
}
