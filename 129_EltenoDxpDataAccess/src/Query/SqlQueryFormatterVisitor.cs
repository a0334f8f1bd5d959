using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Elteno.Dxp.Data.Access.Query
{
	/// <summary>
	/// Visitor for formatting a query.
	/// </summary>
	[DataAccessApi]
	public class SqlQueryFormatterVisitor : SqlQueryWalker
	{
		/// <summary>
		/// Pattern matching named parameters in custom queries.
		/// </summary>
		public const string ParameterNamePattern = "\\?[a-z]+[a-z0-9_]*(\\.[a-z]+[a-z0-9_]*)*";

		private readonly SqlQueryFormatter.IdentifierEscapeCharacterType identifierEscapeCharacter;
		private readonly SqlQueryFormatter.StringLiteralEscapeCharacterType stringLiteralEscapeCharacter;
		private readonly DataSchema schema;
		private readonly SqlParameterCollection namedParameterCollection;
		private readonly bool format;
		private readonly List<Tuple<string, SqlConstantValue>> preparedStatementValues;
		/// <summary>
		/// Keyed by structural comparison rather than reference, so equal constants from different
		/// tree nodes map to one parameter name in NamedWithIdentifier mode.
		/// </summary>
		private readonly SortedDictionary<SqlConstantValue, string> valueLookupDictionary = new SortedDictionary<SqlConstantValue, string>(new SqlConstantValueComparer());
		private readonly string aliasKeyword = " AS ";
		private string namedParameterCharacter = "@";
		/// <summary>
		/// Only half of this is ever used for placeholders (see TryFormatForPreparedStatement),
		/// which leaves headroom under a driver's parameter limit.
		/// </summary>
		private int maxNumberOfPreparedStatements = 2100;
		private SqlQueryFormatter.PreparedStatementMode preparedStatementMode;
		private int level;
		/// <summary>
		/// Monotonic over the visitor's lifetime and never reset, so reusing one visitor for
		/// several queries keeps numbering upward.
		/// </summary>
		private int parameterIndex;

		private bool isDirectlyInsideWhereClause;
		/// <summary>
		/// Not cleared by FormatQuery or Format, so each call returns everything appended so far by
		/// this instance.
		/// </summary>
		private StringBuilder builder = new StringBuilder();

		/// <summary>
		/// Initializes a new instance of the <see cref="SqlQueryFormatterVisitor"/> class.
		/// </summary>
		/// <param name="identifierEscapeCharacter">Type of identifier escape character to use.</param>
		/// <param name="stringLiteralEscapeCharacter">Type of string literal escape character to use.</param>
		/// <param name="formatting">Type of formatting. Use <see cref="SqlQueryFormatter.Formatting.Indented"/> for pretty printing.</param>
		public SqlQueryFormatterVisitor(SqlQueryFormatter.IdentifierEscapeCharacterType identifierEscapeCharacter, SqlQueryFormatter.StringLiteralEscapeCharacterType stringLiteralEscapeCharacter, SqlQueryFormatter.Formatting formatting)
			: this(identifierEscapeCharacter, stringLiteralEscapeCharacter, formatting, SqlQueryFormatter.PreparedStatementMode.None, null, new SqlParameterCollection())
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="SqlQueryFormatterVisitor"/> class.
		/// </summary>
		/// <param name="identifierEscapeCharacter">Type of identifier escape character to use.</param>
		/// <param name="stringLiteralEscapeCharacter">Type of string literal escape character to use.</param>
		/// <param name="formatting">Type of formatting. Use <see cref="SqlQueryFormatter.Formatting.Indented"/> for pretty printing.</param>
		/// <param name="preparedStatementMode">Prepared statement format to use.</param>
		/// <param name="schema">Schema for the data model in which the query should be executed.</param>
		/// <param name="namedParameterCollection">Named parameter values excluding the selection parameter.</param>
		public SqlQueryFormatterVisitor(SqlQueryFormatter.IdentifierEscapeCharacterType identifierEscapeCharacter, SqlQueryFormatter.StringLiteralEscapeCharacterType stringLiteralEscapeCharacter, SqlQueryFormatter.Formatting formatting, SqlQueryFormatter.PreparedStatementMode preparedStatementMode, DataSchema schema, SqlParameterCollection namedParameterCollection)
			: this(identifierEscapeCharacter, stringLiteralEscapeCharacter, formatting, preparedStatementMode, true, schema, namedParameterCollection)
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="SqlQueryFormatterVisitor"/> class.
		/// </summary>
		/// <param name="identifierEscapeCharacter">Type of identifier escape character to use.</param>
		/// <param name="stringLiteralEscapeCharacter">Type of string literal escape character to use.</param>
		/// <param name="formatting">Type of formatting. Use <see cref="SqlQueryFormatter.Formatting.Indented"/> for pretty printing.</param>
		/// <param name="preparedStatementMode">Type of the format using prepared statements.</param>
		/// <param name="useAsAliasKeyword">True if the keyword AS should be used for column references, false if blank space will be used.</param>
		/// <param name="schema">Schema for the data model in which the query should be executed.</param>
		/// <param name="namedParameterCollection">Named parameter values excluding the selection parameter.</param>
		public SqlQueryFormatterVisitor(SqlQueryFormatter.IdentifierEscapeCharacterType identifierEscapeCharacter, SqlQueryFormatter.StringLiteralEscapeCharacterType stringLiteralEscapeCharacter, SqlQueryFormatter.Formatting formatting, SqlQueryFormatter.PreparedStatementMode preparedStatementMode, bool useAsAliasKeyword, DataSchema schema, SqlParameterCollection namedParameterCollection)
		{
			this.identifierEscapeCharacter = identifierEscapeCharacter;
			this.stringLiteralEscapeCharacter = stringLiteralEscapeCharacter;
			this.format = formatting == SqlQueryFormatter.Formatting.Indented;
			this.level = 0;
			this.preparedStatementMode = preparedStatementMode;
			this.schema = schema;
			// Without AS, aliases are separated by a single space, for dialects that reject AS
			// before table aliases.
			this.aliasKeyword = useAsAliasKeyword ? this.aliasKeyword : " ";
			// A null collection is replaced by an empty one, so named-parameter lookups never need
			// a null check.
			this.namedParameterCollection = (namedParameterCollection != null) ? namedParameterCollection : new SqlParameterCollection();
			this.preparedStatementValues = new List<Tuple<string, SqlConstantValue>>();
		}

		/// <summary>
		/// Gets the Data Schema
		/// </summary>
		public DataSchema DataSchema { get { return this.schema; } }

		/// <summary>
		/// Gets the collection of named parameters.
		/// </summary>
		public SqlParameterCollection Parameters
		{
			get
			{
				return this.namedParameterCollection;
			}
		}

		/// <summary>
		/// Gets the formatted query.
		/// </summary>
		public string Result
		{
			get
			{
				return this.builder.ToString();
			}
		}

		/// <summary>
		/// Gets a collection of name value pairs for the parameters used when formatting a prepared statement.
		/// </summary>
		public IList<Tuple<string, SqlConstantValue>> PreparedStatementValues
		{
			get
			{
				return this.preparedStatementValues;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether or not we are directly inside a where clause. Used internally when walking
		/// the query to decide when we support parameterized queries.
		/// </summary>
		protected bool IsDirectlyInsideWhereClause
		{
			get { return isDirectlyInsideWhereClause; }
			set { isDirectlyInsideWhereClause = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating the character used to name parameters for named prepared statement.
		/// </summary>
		protected string NamedParameterCharacter
		{
			get { return namedParameterCharacter; }
			set { namedParameterCharacter = value; }
		}

		/// <summary>
		/// Gets or sets the maximum number of prepared statements that should be used when formatting queries 
		/// using prepared statements.
		/// </summary>
		protected int MaxNumberOfPreparedStatements
		{
			get { return maxNumberOfPreparedStatements; }
			set { maxNumberOfPreparedStatements = value; }
		}

		/// <summary>
		/// Gets the left escape character.
		/// </summary>
		protected string LeftIdentifierEscapeCharacter
		{
			get
			{
				switch (this.identifierEscapeCharacter)
				{
					case SqlQueryFormatter.IdentifierEscapeCharacterType.DoubleQuote:
						return "\"";

					case SqlQueryFormatter.IdentifierEscapeCharacterType.SquareBracket:
						return "[";

					case SqlQueryFormatter.IdentifierEscapeCharacterType.BackTick:
						return "`";

					// Custom and any unlisted type yield no quote characters; Custom quoting is
					// done by CustomFormatIdentifier instead.
					default:
						return string.Empty;
				}
			}
		}

		/// <summary>
		/// Gets the right escape character.
		/// </summary>
		protected string RightIdentifierEscapeCharacter
		{
			get
			{
				switch (this.identifierEscapeCharacter)
				{
					case SqlQueryFormatter.IdentifierEscapeCharacterType.DoubleQuote:
						return "\"";

					case SqlQueryFormatter.IdentifierEscapeCharacterType.SquareBracket:
						return "]";

					case SqlQueryFormatter.IdentifierEscapeCharacterType.BackTick:
						return "`";

					default:
						return string.Empty;
				}
			}
		}

		/// <summary>
		/// Gets the string literal escape character.
		/// </summary>
		protected string StringLiteralEscapeCharacter
		{
			get
			{
				// The backslash variants share the quote character with the plain ones; they
				// differ only in EscapeStringLiteral.
				switch (this.stringLiteralEscapeCharacter)
				{
					case SqlQueryFormatter.StringLiteralEscapeCharacterType.SingleQuote:
					case SqlQueryFormatter.StringLiteralEscapeCharacterType.SingleQuoteBackslash:
					case SqlQueryFormatter.StringLiteralEscapeCharacterType.LetterE:
						return "'";

					case SqlQueryFormatter.StringLiteralEscapeCharacterType.DoubleQuote:
					case SqlQueryFormatter.StringLiteralEscapeCharacterType.DoubleQuoteBackslash:
						return "\"";

					default:
						return string.Empty;
				}
			}
		}

		/// <summary>
		/// Formats the given select query.
		/// </summary>
		/// <param name="query">Sql query</param>
		/// <returns>Formatted string.</returns>
		public string FormatQuery(SqlQuery query)
		{
			this.Visit(query);
			return builder.ToString();
		}

		/// <summary>
		/// Formats the given object.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="obj">Object to format.</param>
		/// <returns>Formatted string.</returns>
		public string Format<T>(T obj) where T : SqlTreeNode
		{
			obj.Accept(this);
			return builder.ToString();
		}

		/// <summary>
		/// Formats a custom query, replacing named parameters. Throws an exception of the named parameter does not exist in the collection.
		/// </summary>
		/// <param name="query">Query to format.</param>
		public void FormatCustomQuery(string query)
		{
			IList<string> missing;
			if (!this.TryFormatCustomQuery(query, out missing))
			{
				throw ExceptionHelper.InvalidOperation("The following undefined parameters were used in the query: " + string.Join(", ", missing));
			}
		}

		/// <summary>
		/// Formats a custom query, replacing named parameters.
		/// </summary>
		/// <param name="query">Query to format.</param>
		/// <param name="missingParameters">List of missing parameters.</param>
		/// <returns>True if the query was succesfully formatted, false otherwise.</returns>
		public bool TryFormatCustomQuery(string query, out IList<string> missingParameters)
		{
			IList<string> unused;
			return this.TryFormatCustomQuery(query, out missingParameters, out unused);
		}

		/// <summary>
		/// Formats a custom query, replacing named parameters.
		/// </summary>
		/// <param name="query">Query to format.</param>
		/// <param name="missingParameters">List of missing parameters.</param>
		/// <param name="usedParameters">List of used parameters.</param>
		/// <returns>True if the query was succesfully formatted, false otherwise.</returns>
		public bool TryFormatCustomQuery(string query, out IList<string> missingParameters, out IList<string> usedParameters)
		{
			var missing = new List<string>();
			var used = new List<string>();
			// Runs once per regex match. The leading '?' is stripped to get the lookup name, so
			// "?region.id" looks up "region.id". Unknown names are left in the text unchanged and
			// collected, so all missing names are reported together rather than at the first one.
			MatchEvaluator eval = match =>
			{
				var name = match.Value.Substring(1);

				SqlParameterValue value;
				if (!namedParameterCollection.TryGetValue(name, out value))
				{
					missing.Add(name);
					return match.Value;
				}

				// Records every occurrence, so a name used twice appears twice in usedParameters,
				// unlike missingParameters, which is de-duplicated.
				used.Add(name);

				string template = string.Empty;
				var preparedStatement = new StringBuilder();
				switch (preparedStatementMode)
				{
					case SqlQueryFormatter.PreparedStatementMode.None:
						// The builder is swapped temporarily so that Accept on each constant
						// writes into a scratch buffer whose text becomes the replacement. It must
						// be restored before returning, or the rest of the query would land in the
						// scratch buffer. The constants are visited with whatever
						// IsDirectlyInsideWhereClause currently holds, so they may themselves
						// become placeholders.
						var oldBuilder = builder;
						builder = new StringBuilder();
						// A multi-valued parameter expands to a comma-separated list, for example
						// "1, 2, 3"; an empty value set yields an empty string.
						foreach (var constantValue in value.AsSqlConstantValues())
						{
							Append(template);
							template = ", ";
							constantValue.Accept(this);
						}
						string result = builder.ToString();
						builder = oldBuilder;
						return result;

					case SqlQueryFormatter.PreparedStatementMode.PositionalWithQuestionMark:
						foreach (var constantValue in value.AsSqlConstantValues())
						{
							preparedStatement.Append(template);
							template = ", ";
							preparedStatement.Append('?');
							// Unlike TryFormatForPreparedStatement, custom-query values are added
							// here without the WHERE or limit checks.
							preparedStatementValues.Add(new Tuple<string, SqlConstantValue>(GetParameterName(), constantValue));
						}
						return preparedStatement.ToString();

					case SqlQueryFormatter.PreparedStatementMode.NamedWithIdentifier:
						foreach (var constantValue in value.AsSqlConstantValues())
						{
							preparedStatement.Append(template);
							template = ", ";
							var nextParameterName = GetParameterName(constantValue);
							preparedStatement.Append(this.namedParameterCharacter + nextParameterName);
							preparedStatementValues.Add(new Tuple<string, SqlConstantValue>(nextParameterName, constantValue));
						}
						return preparedStatement.ToString();

					case SqlQueryFormatter.PreparedStatementMode.NamedWithUniqueIdentifier:
						foreach (var constantValue in value.AsSqlConstantValues())
						{
							preparedStatement.Append(template);
							template = ", ";
							var nextParameterName = GetParameterName();
							preparedStatement.Append(this.namedParameterCharacter + nextParameterName);
							preparedStatementValues.Add(new Tuple<string, SqlConstantValue>(nextParameterName, constantValue));
						}
						return preparedStatement.ToString();

					default:
						throw new InvalidOperationException("Unexpected prepared statement mode: " + preparedStatementMode.ToString() + ".");
				}
			};

			// The match is case-insensitive, so "?Region" and "?region" both match. The pattern
			// requires a letter after '?', so a bare '?' placeholder already in the query is left
			// untouched.
			Append(Regex.Replace(query, ParameterNamePattern, eval, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant));
			// Returns false when any parameter was missing; the partially replaced text has still
			// been appended to the result by then.
			missingParameters = missing.Distinct().ToList();
			usedParameters = used;

			return missing.Count == 0;
		}

		/// <inheritdoc/>
		public override void Visit(SqlQuery query)
		{
			// Saved and cleared so that a subquery nested inside a WHERE starts outside any WHERE,
			// then restored for the rest of the outer clause.
			var oldValue = this.isDirectlyInsideWhereClause;
			this.isDirectlyInsideWhereClause = false;
			base.Visit(query);
			this.isDirectlyInsideWhereClause = oldValue;
		}

		/// <inheritdoc/>
		public override void Visit(SqlSelectClause selectClause)
		{
			this.IndentSection();
			this.Append(selectClause.Distinct ? "SELECT DISTINCT " : "SELECT ");

			if (selectClause.TopClause.HasValue)
			{
				this.AppendTopClause(selectClause.TopClause.Value);
			}

			if (selectClause.Columns.Count > 0)
			{
				this.AppendColumnReferences(selectClause.Columns);
			}
			else
			{
				this.Append("*");
			}
		}

		/// <inheritdoc/>
		public override void Visit(SqlFromClause fromClause)
		{
			this.Format();
			this.AppendWithPadding("FROM", !this.format, true);

			var reference = fromClause.TableReference;

			// Only these reference kinds may appear directly after FROM. Any other node throws
			// instead of being emitted as malformed SQL.
			if (reference is SqlTableNameReference
				|| reference is SqlJoinOperation
				|| reference is SqlUnpivotExpression
				|| reference is SqlSubqueryTableReference)
			{
				reference.Accept(this);
			}
			else
			{
				throw new InvalidOperationException();
			}
		}

		/// <inheritdoc/>
		public override void Visit(SqlWhereClause whereClause)
		{
			// Set to false afterwards rather than restored. Anything visited later in the same
			// query, such as GROUP BY or HAVING, never gets placeholders.
			this.isDirectlyInsideWhereClause = true;
			this.Format();
			this.AppendWithPadding("WHERE", !this.format, true);
			whereClause.Expression.Accept(this);
			this.isDirectlyInsideWhereClause = false;
		}

		/// <inheritdoc/>
		public override void Visit(SqlGroupByClause groupByClause)
		{
			this.Format();
			this.AppendWithPadding("GROUP BY", !this.format, true);
			this.AppendColumnReferences(groupByClause.Columns);
		}

		/// <inheritdoc/>
		public override void Visit(SqlOrderByClause orderByClause)
		{
			this.Format();
			this.AppendWithPadding("ORDER BY", !this.format, true);
			this.AppendCommaSeparated(orderByClause.OrderedColumns);
		}

		/// <inheritdoc/>
		public override void Visit(SqlOrderBySpecification orderBySpecification)
		{
			this.AppendIdentifier(orderBySpecification.Column);

			switch (orderBySpecification.SortOrder)
			{
				case SqlOrderBySpecification.SortOrdering.Ascending:
					this.AppendWithPadding("ASC", true, false);
					break;
				case SqlOrderBySpecification.SortOrdering.Descending:
					this.AppendWithPadding("DESC", true, false);
					break;
			}
		}

		/// <inheritdoc/>
		public override void Visit(SqlHavingClause havingClause)
		{
			this.Format();
			this.AppendWithPadding("HAVING", !this.format, true);
			havingClause.Expression.Accept(this);
		}

		/// <inheritdoc/>
		public override void Visit(SqlSubquery selectSubquery)
		{
			// The subquery body is indented one level deeper and the closing parenthesis is
			// aligned with the enclosing level.
			this.AppendLeftParenthesis();
			this.AppendNewLine();

			this.PushLevel();
			selectSubquery.Query.Accept(this);
			this.AppendNewLine();
			this.PopLevel();

			this.IndentSection();
			this.AppendRightParenthesis();
		}

		/// <inheritdoc/>
		public override void Visit(SqlInnerJoinOperation innerJoinOperation)
		{
			this.AppendJoinOperation(innerJoinOperation, "JOIN");
		}

		/// <inheritdoc/>
		public override void Visit(SqlRightOuterJoinOperation rightOuterJoinOperation)
		{
			this.AppendJoinOperation(rightOuterJoinOperation, "RIGHT OUTER JOIN");
		}

		/// <inheritdoc/>
		public override void Visit(SqlLeftOuterJoinOperation leftOuterJoinOperation)
		{
			this.AppendJoinOperation(leftOuterJoinOperation, "LEFT OUTER JOIN");
		}

		/// <inheritdoc/>
		public override void Visit(SqlFullOuterJoinOperation fullOuterJoinOperation)
		{
			this.AppendJoinOperation(fullOuterJoinOperation, "FULL OUTER JOIN");
		}

		/// <inheritdoc/>
		public override void Visit(SqlCrossJoinOperation crossJoinOperation)
		{
			this.AppendJoinOperation(crossJoinOperation, "CROSS JOIN");
		}
		/// <inheritdoc/>
		public override void Visit(SqlUnionOperation sqlUnionOperation)
		{
			this.AppendNewLine();
			this.PushLevel();
			this.IndentSection();
			sqlUnionOperation.Left.Accept(this);
			// UNION alone means distinct rows; ALL is added only when duplicates must be kept.
			AppendWithPadding("UNION", true, true);
			if (!sqlUnionOperation.Distinct)
			{
				AppendWithPadding("ALL", false, true);
			}

			if (sqlUnionOperation.CorrespondingSpecification != null)
			{
				sqlUnionOperation.CorrespondingSpecification.Accept(this);
				AppendWithPadding(" ", false, false);
			}

			sqlUnionOperation.Right.Accept(this);
			this.PopLevel();
		}

		/// <inheritdoc/>
		public override void Visit(SqlCorrespondingOnSpecification sqlCorrespondingOnSpecification)
		{
			AppendWithPadding("CORRESPONDING ON (", false, false);
			this.AppendCommaSeparated(sqlCorrespondingOnSpecification.CorrespondingColumns);
			AppendWithPadding(")", false, false);
		}

		/// <inheritdoc/>
		public override void Visit(SqlCorrespondingColumnSpecification sqlCorrespondingColumnSpecification)
		{
			AppendWithPadding("(", false, false);
			sqlCorrespondingColumnSpecification.FirstColumnName.Accept(this);
			AppendWithPadding(",", false, true);
			sqlCorrespondingColumnSpecification.SecondColumnName.Accept(this);
			this.Append(")");
			this.Append(this.aliasKeyword);
			this.AppendIdentifier(sqlCorrespondingColumnSpecification.ResultColumnName);
		}

		/// <inheritdoc/>
		public override void Visit(SqlUnpivotExpression unpivotExpression)
		{
			this.AppendNewLine();
			this.PushLevel();
			this.IndentSection();

			unpivotExpression.InputTable.Accept(this);

			AppendWithPadding("UNPIVOT", true, true);
			AppendWithPadding("(", false, false);

			unpivotExpression.ValueColumn.Accept(this);

			AppendWithPadding("FOR", true, true);

			unpivotExpression.PivotColumn.Accept(this);

			AppendWithPadding("IN", true, true);

			AppendWithPadding("(", false, false);

			this.AppendCommaSeparated(unpivotExpression.NarrowedColumns);

			AppendWithPadding(")", false, false);

			AppendWithPadding(")", false, false);

			if (!string.IsNullOrEmpty(unpivotExpression.Alias))
			{
				this.Append(this.aliasKeyword);
				this.AppendIdentifier(unpivotExpression.Alias);
			}
		}

		/// <inheritdoc/>
		public override void Visit(SqlSubqueryTableReference subqueryTableReference)
		{
			this.AppendLeftParenthesis();
			this.AppendNewLine();

			this.PushLevel();
			subqueryTableReference.Subquery.Accept(this);
			this.AppendNewLine();
			this.PopLevel();

			this.IndentSection();
			this.AppendRightParenthesis();

			if (!string.IsNullOrEmpty(subqueryTableReference.Alias))
			{
				this.Append(this.aliasKeyword);
				this.AppendIdentifier(subqueryTableReference.Alias);
			}
		}

		/// <inheritdoc/>
		public override void Visit(SqlTableName tableName)
		{
			this.AppendIdentifier(tableName.Name);
		}

		/// <summary>
		/// False when there is no schema or the table name is not in it. An ordinary table
		/// reference is then formatted by name.
		/// </summary>
		public bool IsCustomQuery(SqlTableNameReference tableNameReference)
		{
			if (DataSchema == null) return false;
			var tableName = tableNameReference.TableName.Name;
			DataTableSchema tableSchema;
			return DataSchema.Tables.TryGet(tableName, out tableSchema) && tableSchema.IsCustomQuery;
		}

		/// <inheritdoc/>
		public override void Visit(SqlTableNameReference tableNameReference)
		{
			if (IsCustomQuery(tableNameReference))
			{
				FormatCustomQuery(tableNameReference);
				return;
			}

			tableNameReference.TableName.Accept(this);

			if (!string.IsNullOrEmpty(tableNameReference.Alias))
			{
				this.Append(this.aliasKeyword);
				this.AppendIdentifier(tableNameReference.Alias);
			}
		}

		/// <inheritdoc/>
		public override void Visit(SqlColumnName columnName)
		{
			this.AppendIdentifier(columnName.TableName);
			this.Append(".");
			this.AppendIdentifier(columnName.ColumnName);
		}

		/// <inheritdoc/>
		public override void Visit(SqlColumnReference columnReference)
		{
			columnReference.Expression.Accept(this);

			if (!string.IsNullOrEmpty(columnReference.Alias))
			{
				this.Append(this.aliasKeyword);
				this.AppendIdentifier(columnReference.Alias);
			}
		}

		/// <inheritdoc/>
		public override void Visit(SqlIntegerValue value)
		{
			if (this.TryFormatForPreparedStatement(value))
			{
				return;
			}

			this.Append(value.Value.ToString(CultureInfo.InvariantCulture));
		}

		/// <inheritdoc/>
		public override void Visit(SqlDecimalValue value)
		{
			if (this.TryFormatForPreparedStatement(value))
			{
				return;
			}

			this.Append(value.Value.ToString(CultureInfo.InvariantCulture));
		}

		/// <inheritdoc/>
		public override void Visit(SqlFloatingPointValue value)
		{
			if (this.TryFormatForPreparedStatement(value))
			{
				return;
			}

			// Uses the parsed text as written rather than re-rendering the double, which avoids
			// round-trip precision changes.
			this.Append(value.Image);
		}

		/// <inheritdoc/>
		public override void Visit(SqlTruthValue value)
		{
			if (this.TryFormatForPreparedStatement(value))
			{
				return;
			}

			if (value.Value.HasValue)
			{
				// A null truth value becomes the SQL three-valued UNKNOWN rather than NULL.
				this.Append(value.Value.Value ? "TRUE" : "FALSE");
			}
			else
			{
				this.Append("UNKNOWN");
			}
		}

		/// <inheritdoc/>
		public override void Visit(SqlLiteralValue value)
		{
			// Inserted verbatim with no escaping and never parameterized.
			this.Append(value.Image);
		}

		/// <inheritdoc/>
		public override void Visit(SqlDateValue value)
		{
			if (this.TryFormatForPreparedStatement(value))
			{
				return;
			}

			this.Append(string.Format(CultureInfo.InvariantCulture, "'{0}'", value.Image));
		}

		/// <inheritdoc/>
		public override void Visit(SqlTimeValue value)
		{
			if (this.TryFormatForPreparedStatement(value))
			{
				return;
			}

			// When a precision is known, the time is re-rendered to that many fraction digits; for
			// example, precision 3 gives "HH:mm:ss.fff", such as '13:05:09.123'.
			var image = value.ExpectedExternalTypeInfo != null && value.ExpectedExternalTypeInfo.Precision.HasValue
				? value.Value.ToString(GetTimeFormat(value.ExpectedExternalTypeInfo.Precision.Value), CultureInfo.InvariantCulture)
				: value.Image;

			this.Append(string.Format(CultureInfo.InvariantCulture, "'{0}'", image));
		}

		/// <inheritdoc/>
		public override void Visit(SqlDateTimeValue value)
		{
			if (this.TryFormatForPreparedStatement(value))
			{
				return;
			}

			string image;
			if (value.ExpectedExternalTypeInfo != null && value.ExpectedExternalTypeInfo.Precision.HasValue)
			{
				var baseFormat = GetTimeFormat(value.ExpectedExternalTypeInfo.Precision.Value);
				var format = "{0:yyyy-MM-dd " + baseFormat + "}";
				image = string.Format(Localization.InvariantCulture, format, value.Value);
			}
			else
			{
				image = value.Image;
			}

			this.Append(string.Format(CultureInfo.InvariantCulture, "'{0}'", image));
		}

		private static string GetTimeFormat(int precision)
		{
			// .NET custom formats allow at most seven 'f' digits, so higher precisions are clamped
			// to 7; 0 gives no fraction part at all.
			var decimalPrecision = Math.Min(precision, 7);
			return "HH:mm:ss" + (decimalPrecision > 0 ? ("." + new string('f', decimalPrecision)) : string.Empty);
		}

		/// <inheritdoc/>
		public override void Visit(SqlTimeSpanValue value)
		{
			if (this.TryFormatForPreparedStatement(value))
			{
				return;
			}

			string image;
			if (value.ExpectedExternalTypeInfo != null && value.ExpectedExternalTypeInfo.Precision.HasValue)
			{
				// Example of how the formatted value looks like: "23:59:59.9999999" 
				image = value.Value.ToString("c", CultureInfo.InvariantCulture);

				// Locate the position of the decimal point of the seconds value in the formatted value
				var positionOfStartDecimalpoint = image.IndexOf('.', image.LastIndexOf(':'));
				// The "c" format prints a fraction only when it is nonzero, so a whole-second span
				// has no '.' and is left as is. Searching after the last ':' skips a day separator
				// such as "1.02:03:04".
				if (positionOfStartDecimalpoint != -1)
				{
					var precision = value.ExpectedExternalTypeInfo.Precision.Value;
					var imageWithoutMicroseconds = image.Substring(0, positionOfStartDecimalpoint);

					if (precision > 0)
					{
						var microseconds = image.Substring(positionOfStartDecimalpoint);

						// Add one to precision to account for the decimal point
						if (microseconds.Length > (precision + 1))
						{
							// This truncates rather than rounds. For precision 3, ".9999999"
							// becomes ".999".
							microseconds = microseconds.Substring(0, precision + 1);
						}

						image = imageWithoutMicroseconds + microseconds;
					}
					else
					{
						image = imageWithoutMicroseconds;
					}
				}
			}
			else
			{
				image = value.Image;
			}

			this.Append(string.Format(CultureInfo.InvariantCulture, "'{0}'", image));
		}

		/// <inheritdoc/>
		public override void Visit(SqlStringValue value)
		{
			if (this.TryFormatForPreparedStatement(value))
			{
				return;
			}

			this.Append(this.FormatStringLiteral(value.Value));
		}

		/// <inheritdoc/>
		public override void Visit(SqlCoalesceExpression sqlCoalesceExpression)
		{
			this.Append("COALESCE");
			this.AppendLeftParenthesis();
			this.AppendCommaSeparated(sqlCoalesceExpression.Parameters);
			this.AppendRightParenthesis();
		}

		/// <inheritdoc/>
		public override void Visit(SqlCastExpression sqlCastExpression)
		{
			this.Append("CAST");
			this.AppendLeftParenthesis();
			sqlCastExpression.Expression.Accept(this);
			this.Append(" AS ");
			// Casting to DECIMAL from a known numeric type picks an explicit width: Int becomes
			// DECIMAL(9,0) and Long becomes DECIMAL(18,0). Float and Double become DOUBLE
			// PRECISION rather than a fixed-scale decimal.
			if (sqlCastExpression.DataType is SqlDecimalType
				&& sqlCastExpression.Expression.ExpectedType != null)
			{
				var dataValueType = sqlCastExpression.Expression.ExpectedType;
				if (dataValueType.Equals(DataValueType.Int))
				{
					Append("DECIMAL(9,0)");
				}
				else if (dataValueType.Equals(DataValueType.Long))
				{
					Append("DECIMAL(18,0)");
				}
				else if (dataValueType.Equals(DataValueType.Float))
				{
					Append("DOUBLE PRECISION");
				}
				else if (dataValueType.Equals(DataValueType.Double))
				{
					Append("DOUBLE PRECISION");
				}
				else
				{
					sqlCastExpression.DataType.Accept(this);
				}
			}
			else
			{
				sqlCastExpression.DataType.Accept(this);
			}
			this.AppendRightParenthesis();
		}

		/// <inheritdoc/>
		public override void Visit(SqlSystemSpecificCastExpression sqlSystemSpecificCastExpression)
		{
			this.Append("CAST");
			this.AppendLeftParenthesis();
			sqlSystemSpecificCastExpression.Expression.Accept(this);
			this.Append(" AS ");
			// The type text is appended as given, without quoting.
			this.Append(sqlSystemSpecificCastExpression.DataType);
			this.AppendRightParenthesis();
		}

		/// <inheritdoc/>
		public override void Visit(SqlSimpleCaseExpression sqlSimpleCaseExpression)
		{
			this.AppendWithPadding("CASE", false, true);
			sqlSimpleCaseExpression.Condition.Accept(this);
			this.Append(" ");
			this.AppendNewLine();
			foreach (var whenClause in sqlSimpleCaseExpression.WhenClauses)
			{
				this.PushLevel();
				whenClause.Accept(this);
				this.PopLevel();
				this.AppendNewLine();
			}
			if (sqlSimpleCaseExpression.ElseClause != null)
			{
				this.PushLevel();
				this.AppendWithPadding("ELSE", false, true);
				sqlSimpleCaseExpression.ElseClause.Accept(this);
				this.Append(" ");
				this.PopLevel();
				this.AppendNewLine();
			}
			this.AppendWithPadding("END", false, false);
		}

		/// <inheritdoc/>
		public override void Visit(SqlSearchedCaseExpression sqlSearchedCaseExpression)
		{
			this.AppendWithPadding("CASE", false, true);
			AppendNewLine();
			foreach (var whenClause in sqlSearchedCaseExpression.WhenClauses)
			{
				this.PushLevel();
				whenClause.Accept(this);
				this.PopLevel();
				this.AppendNewLine();
			}
			if (sqlSearchedCaseExpression.ElseClause != null)
			{
				this.PushLevel();
				this.AppendWithPadding("ELSE", false, true);
				sqlSearchedCaseExpression.ElseClause.Accept(this);
				this.Append(" ");
				this.PopLevel();
				this.AppendNewLine();
			}
			this.AppendWithPadding("END", false, false);
		}

		/// <inheritdoc/>
		public override void Visit(SqlWhenClause sqlWhenClause)
		{
			this.AppendWithPadding("WHEN", false, true);
			sqlWhenClause.Condition.Accept(this);
			this.AppendWithPadding("THEN", true, true);
			sqlWhenClause.Result.Accept(this);
			this.Append(" ");
		}


		/// <inheritdoc/>
		public override void Visit(SqlNull sqlNull)
		{
			this.Append("NULL");
		}

		/// <inheritdoc/>
		public override void Visit(SqlFloatType type)
		{
			this.Append("FLOAT");
		}

		/// <inheritdoc/>
		public override void Visit(SqlCharType type)
		{
			this.Append("CHAR");
		}

		/// <inheritdoc/>
		public override void Visit(SqlIntegerType type)
		{
			this.Append("INT");
		}

		/// <inheritdoc/>
		public override void Visit(SqlLongType type)
		{
			this.Append("BIGINT");
		}

		/// <inheritdoc/>
		public override void Visit(SqlNumericType type)
		{
			this.Append("NUMERIC");
		}

		/// <inheritdoc/>
		public override void Visit(SqlDecimalType type)
		{
			this.Append("DECIMAL");
		}

		/// <inheritdoc/>
		public override void Visit(SqlDateTimeType type)
		{
			this.Append("DATETIME");
		}

		/// <inheritdoc/>
		public override void Visit(SqlDateType type)
		{
			this.Append("DATE");
		}

		/// <inheritdoc/>
		public override void Visit(SqlTimeType type)
		{
			this.Append("TIME");
		}

		/// <inheritdoc/>
		public override void Visit(SqlTimeSpanType type)
		{
			this.Append("TIMESTAMP");
		}

		/// <inheritdoc/>
		public override void Visit(SqlDoubleType type)
		{
			this.Append("DOUBLE PRECISION");
		}

		/// <inheritdoc/>
		public override void Visit(SqlVarcharType type)
		{
			this.Append("VARCHAR");
		}

		/// <inheritdoc/>
		public override void Visit(SqlBitType type)
		{
			this.Append("BIT");
		}

		/// <inheritdoc/>
		public override void Visit(SqlBinaryExpression binaryOperatorExpression)
		{
			var opName = binaryOperatorExpression.OperatorName;

			// Relational comparisons are written bare. Other operators are wrapped in parentheses
			// so that nesting keeps the tree's precedence regardless of SQL operator precedence.
			if (binaryOperatorExpression.IsRelational)
			{
				this.AppendBinaryExpression(binaryOperatorExpression.Left, binaryOperatorExpression.Right, opName);
			}
			else if (opName == "^")
			{
				this.Append("POWER");
				this.AppendLeftParenthesis();
				binaryOperatorExpression.Left.Accept(this);
				this.Append(", ");
				binaryOperatorExpression.Right.Accept(this);
				this.AppendRightParenthesis();
			}
			else
			{
				this.AppendLeftParenthesis();
				this.AppendBinaryExpression(binaryOperatorExpression.Left, binaryOperatorExpression.Right, opName);
				this.AppendRightParenthesis();
			}
		}

		/// <inheritdoc/>
		public override void Visit(SqlBetweenExpression sqlBetweenExpression)
		{
			sqlBetweenExpression.Expression.Accept(this);
			this.Append(" BETWEEN ");
			sqlBetweenExpression.LowerBound.Accept(this);
			this.Append(" AND ");
			sqlBetweenExpression.UpperBound.Accept(this);
		}

		/// <inheritdoc/>
		public override void Visit(SqlLikeExpression sqlLikeExpression)
		{
			// Columns and string literals are written bare; any other operand is parenthesized so
			// operators inside it cannot bind to LIKE.
			var columnOrString = sqlLikeExpression.MatchExpression is SqlColumnName || sqlLikeExpression.MatchExpression is SqlStringValue;
			if (!columnOrString)
			{
				this.AppendLeftParenthesis();
			}
			sqlLikeExpression.MatchExpression.Accept(this);
			if (!columnOrString)
			{
				this.AppendRightParenthesis();
			}

			if (sqlLikeExpression.Negated)
			{
				this.Append(" NOT");
			}
			this.Append(" LIKE ");

			columnOrString = sqlLikeExpression.Pattern is SqlStringValue;
			if (!columnOrString)
			{
				this.AppendLeftParenthesis();
			}
			sqlLikeExpression.Pattern.Accept(this);
			if (!columnOrString)
			{
				this.AppendRightParenthesis();
			}

			if (sqlLikeExpression.EscapeCharacter != null)
			{
				this.Append(" ESCAPE ");
				columnOrString = sqlLikeExpression.EscapeCharacter is SqlStringValue;
				if (!columnOrString)
				{
					this.AppendLeftParenthesis();
				}
				sqlLikeExpression.EscapeCharacter.Accept(this);
				if (!columnOrString)
				{
					this.AppendRightParenthesis();
				}
			}
		}

		/// <inheritdoc/>
		public override void Visit(SqlInValuesExpression sqlInValuesExpression)
		{
			sqlInValuesExpression.Left.Accept(this);
			if (sqlInValuesExpression.Negated)
			{
				this.Append(" NOT IN ");
			}
			else
			{
				this.Append(" IN ");
			}

			this.AppendLeftParenthesis();
			string delimiter = string.Empty;
			foreach (var expr in sqlInValuesExpression.Right)
			{
				Append(delimiter);
				delimiter = ", ";
				expr.Accept(this);
			}
			this.AppendRightParenthesis();
		}

		/// <inheritdoc/>
		public override void Visit(SqlNotExpression notExpression)
		{
			this.AppendWithPadding("NOT", false, true);
			// Only a nested NOT is parenthesized, giving "NOT (NOT x)" instead of "NOT NOT x".
			bool isNotExpression = notExpression.Expression is SqlNotExpression;
			if (isNotExpression)
			{
				this.AppendLeftParenthesis();
			}
			notExpression.Expression.Accept(this);
			if (isNotExpression)
			{
				this.AppendRightParenthesis();
			}
		}

		/// <inheritdoc/>
		public override void Visit(SqlIsNullExpression sqlIsNullExpression)
		{
			sqlIsNullExpression.Expression.Accept(this);
			this.Append(" IS NULL");
		}

		/// <inheritdoc/>
		public override void Visit(SqlIsNotNullExpression sqlIsNotNullExpression)
		{
			sqlIsNotNullExpression.Expression.Accept(this);
			this.Append(" IS NOT NULL");
		}

		/// <inheritdoc/>
		public override void Visit(SqlFunctionCall sqlFunctionCall)
		{
			this.AppendWithPadding(sqlFunctionCall.Name, false, false);
			this.AppendLeftParenthesis();
			this.AppendCommaSeparated(sqlFunctionCall.Parameters);
			this.AppendRightParenthesis();
		}

		/// <inheritdoc/>
		public override void Visit(SqlSetFunctionCall sqlSetFunctionCall)
		{
			this.AppendSetFunction(sqlSetFunctionCall, sqlSetFunctionCall.Name);
		}

		/// <inheritdoc/>
		public override void Visit(SqlUnaryMinusExpression unaryMinusExpression)
		{
			this.Append("-");
			var operandStart = this.builder.Length;
			unaryMinusExpression.Expression.Accept(this);
			if (this.builder.Length > operandStart && this.builder[operandStart] == '-')
			{
				this.builder.Insert(operandStart, ' ');
			}
		}

		/// <inheritdoc/>
		public override void Visit(SqlRowValueExpression sqlRowValueExpression)
		{
			// Braces enclose the row components rather than parentheses.
			this.Append("{");
			this.AppendCommaSeparated(sqlRowValueExpression.Components);
			this.Append("}");
		}

		/// <summary>
		/// Sets the prepared statement mode.
		/// </summary>
		/// <param name="mode">New prepared statement mode.</param>
		/// <returns>The previous mode.</returns>
		protected SqlQueryFormatter.PreparedStatementMode SetPreparedStatementMode(SqlQueryFormatter.PreparedStatementMode mode)
		{
			var old = this.preparedStatementMode;
			this.preparedStatementMode = mode;
			return old;
		}

		/// <summary>
		/// Formats a custom query, replacing parameters.
		/// </summary>
		/// <param name="tableNameReference">Table name reference to format.</param>
		/// <exception cref="InvalidOperationException">Table schema referenced by reference is missing.</exception>
		protected virtual void FormatCustomQuery(SqlTableNameReference tableNameReference)
		{
			string name = tableNameReference.TableName.Name;

			DataTableSchema schema;
			if (DataSchema == null || !DataSchema.Tables.TryGet(name, out schema))
			{
				// Reached when the table is in no schema. A schema entry that is not a custom
				// query would still pass this check.
				throw new InvalidOperationException("Tried to format custom query with no query defined.");
			}

			this.AppendLeftParenthesis();
			this.FormatCustomQuery(schema.CustomQuery);
			this.AppendRightParenthesis();
			// The derived table always gets an alias, falling back to the schema's table name,
			// because SQL requires a name for a subquery in FROM.
			this.Append(this.aliasKeyword);
			if (!string.IsNullOrEmpty(tableNameReference.Alias))
			{
				this.AppendIdentifier(tableNameReference.Alias);
			}
			else
			{
				this.AppendIdentifier(schema.Name);
			}
		}

		/// <summary>
		/// Appends a string to the current result.
		/// </summary>
		/// <param name="str">String to be appended.</param>
		protected void Append(string str)
		{
			builder.Append(str);
		}

		/// <summary>
		/// Appends a join operation.
		/// </summary>
		/// <param name="joinOperation">Join operation to be appended.</param>
		/// <param name="joinType">Type of the join operation.</param>
		protected void AppendJoinOperation(SqlJoinOperation joinOperation, string joinType)
		{
			this.AppendNewLine();
			this.PushLevel();
			this.IndentSection();

			joinOperation.Left.Accept(this);

			AppendWithPadding(joinType, true, true);

			joinOperation.Right.Accept(this);

			if (joinOperation.Condition != null)
			{
				this.Append(" ON ");
				joinOperation.Condition.Accept(this);
			}

			this.PopLevel();
		}

		/// <summary>
		/// Appends a union operation.
		/// </summary>
		/// <param name="sqlUnionOperation">Union operation to be appended.</param>
		/// <param name="unionType">Type of the union operation.</param>
		protected void AppendUnionOperation(SqlBinaryTableReference sqlUnionOperation, string unionType)
		{
			this.PushLevel();
			this.IndentSection();
			sqlUnionOperation.Left.Accept(this);
			
			AppendWithPadding(unionType, true, true);

			sqlUnionOperation.Right.Accept(this);
			this.PopLevel();
		}

		/// <summary>
		/// Appends a binary expression, with parenthesises.
		/// </summary>
		/// <param name="left">Left part of the expression.</param>
		/// <param name="right">Right part of the expression.</param>
		/// <param name="operation">The operation.</param>
		protected void AppendBinaryExpressionWithParentheses(SqlExpression left, SqlExpression right, string operation)
		{
			this.AppendLeftParenthesis();
			this.AppendBinaryExpression(left, right, operation);
			this.AppendRightParenthesis();
		}

		/// <summary>
		/// Appends a binary expression.
		/// </summary>
		/// <param name="left">Left part of the expression.</param>
		/// <param name="right">Right part of the expression.</param>
		/// <param name="operation">The operation.</param>
		protected void AppendBinaryExpression(SqlExpression left, SqlExpression right, string operation)
		{
			left.Accept(this);
			this.Append(" ");
			this.Append(operation);
			this.Append(" ");
			right.Accept(this);
		}

		/// <summary>
		/// Appends an identifier by the currently used method of escaping.
		/// </summary>
		/// <param name="identifier">Identifier to append.</param>
		protected void AppendIdentifier(string identifier)
		{
			this.Append(this.FormatIdentifier(identifier));
		}

		/// <summary>
		/// Appends a ')'.
		/// </summary>
		protected void AppendRightParenthesis()
		{
			this.Append(")");
		}

		/// <summary>
		/// Appends a '('.
		/// </summary>
		protected void AppendLeftParenthesis()
		{
			this.Append("(");
		}

		/// <summary>
		/// Appends a string, with a specified left and right padding.
		/// </summary>
		/// <param name="str">String to be appended.</param>
		/// <param name="leftPadding">A value indicating whether or not left padding should be used.</param>
		/// <param name="rightPadding">A value indicating whether or not right padding should be used.</param>
		protected void AppendWithPadding(string str, bool leftPadding, bool rightPadding)
		{
			if (leftPadding)
			{
				builder.Append(' ');
			}
			builder.Append(str);
			if (rightPadding)
			{
				builder.Append(' ');
			}
		}

		/// <summary>
		/// Appends the left escape character.
		/// </summary>
		protected void AppendLeftEscapeCharacter()
		{
			this.Append(this.LeftIdentifierEscapeCharacter);
		}

		/// <summary>
		/// Appends the right escape character.
		/// </summary>
		protected void AppendRightEscapeCharacter()
		{
			this.Append(this.RightIdentifierEscapeCharacter);
		}

		/// <summary>
		/// Appends the string literal escape character.
		/// </summary>
		protected void AppendStringLiteralEscapeCharacter()
		{
			this.Append(StringLiteralEscapeCharacter);
		}

		/// <summary>
		/// Escapes and quotes an identifier by the currently used method of escaping. 
		/// </summary>
		/// <param name="value">Identifier to escape.</param>
		/// <returns>Formatted identifier.</returns>
		public string FormatIdentifier(string value)
		{
			StringBuilder formatter = new StringBuilder();

			if (this.identifierEscapeCharacter == SqlQueryFormatter.IdentifierEscapeCharacterType.Custom)
			{
				// Custom quoting bypasses both the quote characters and EscapeIdentifier; the
				// override must do both.
				formatter.Append(CustomFormatIdentifier(value));
			}
			else
			{
				formatter.Append(this.LeftIdentifierEscapeCharacter);
				formatter.Append(EscapeIdentifier(value));
				formatter.Append(this.RightIdentifierEscapeCharacter);
			}

			return formatter.ToString();
		}

		/// <summary>
		/// Escapes a string by the currently used method of escaping.
		/// </summary>
		/// <param name="value">String to be escaped.</param>
		/// <returns>Escaped string.</returns>
		public string EscapeIdentifier(string value)
		{
			switch (this.identifierEscapeCharacter)
			{
				case SqlQueryFormatter.IdentifierEscapeCharacterType.DoubleQuote:
					// Embedded closing quotes are doubled, so a"b becomes "a""b".
					return value.ReplaceOrdinal("\"", "\"\"");
				case SqlQueryFormatter.IdentifierEscapeCharacterType.SquareBracket:
					return value.ReplaceOrdinal("]", "]]");
				case SqlQueryFormatter.IdentifierEscapeCharacterType.BackTick:
					return value.ReplaceOrdinal("`", "``");
				default:
					return value;
			}
		}

		/// <summary>
		/// Escapes and quotes a string literal by the currently used string
		/// literal escape escheme.
		/// </summary>
		/// <param name="value">Value to format.</param>
		/// <returns>Formatted string literal.</returns>
		public string FormatStringLiteral(string value)
		{
			StringBuilder formatter = new StringBuilder();

			if (this.stringLiteralEscapeCharacter == SqlQueryFormatter.StringLiteralEscapeCharacterType.Custom)
			{
				formatter.Append(CustomFormatStringLiteral(value));
			}
			else
			{
				if (this.stringLiteralEscapeCharacter == SqlQueryFormatter.StringLiteralEscapeCharacterType.LetterE)
				{
					formatter.Append('E');
				}

				formatter.Append(StringLiteralEscapeCharacter);
				formatter.Append(EscapeStringLiteral(value));
				formatter.Append(StringLiteralEscapeCharacter);
			}

			return formatter.ToString();
		}

		/// <summary>
		/// Escapes a string literal by the currently used string
		/// literal escape escheme.
		/// </summary>
		/// <param name="value">Value to escape.</param>
		/// <returns>Escaped string literal.</returns>
		public string EscapeStringLiteral(string value)
		{
			switch (this.stringLiteralEscapeCharacter)
			{
				case SqlQueryFormatter.StringLiteralEscapeCharacterType.SingleQuote:
					return value.ReplaceOrdinal("'", "''");
				case SqlQueryFormatter.StringLiteralEscapeCharacterType.SingleQuoteBackslash:
				case SqlQueryFormatter.StringLiteralEscapeCharacterType.LetterE:
					// Backslashes are escaped first. Reversing the order would double the
					// backslash added before each quote, so it's becomes 'it\'s', not 'it\\'s'.
					return value.ReplaceOrdinal("\\", "\\\\").ReplaceOrdinal("'", "\\'");
				case SqlQueryFormatter.StringLiteralEscapeCharacterType.DoubleQuote:
					return value.ReplaceOrdinal("\"", "\"\"");
				case SqlQueryFormatter.StringLiteralEscapeCharacterType.DoubleQuoteBackslash:
					return value.ReplaceOrdinal("\\", "\\\\").ReplaceOrdinal("\"", "\\\"");
				default:
					return value;
			}
		}

		/// <summary>
		/// Appends a list of nodes separated with comma.
		/// </summary>
		/// <param name="nodes">Nodes to be appended.</param>
		protected void AppendCommaSeparated(IEnumerable<SqlTreeNode> nodes)
		{
			string delimiter = string.Empty;
			foreach (var node in nodes)
			{
				Append(delimiter);
				delimiter = ", ";
				node.Accept(this);
			}
		}

		/// <summary>
		/// Escapes and formats an identifier by a custom method of escaping. 
		/// </summary>
		/// <param name="value">The identifier to escape.</param>
		/// <returns>Formatted identifier.</returns>
		/// <exception cref="NotImplementedException">CustomFormatIdentifier() has not been overriden in the derived class.</exception>
		protected virtual string CustomFormatIdentifier(string value)
		{
			// Reached only when Custom is chosen without an override.
			throw ExceptionHelper.NotImplemented(
				"CustomFormatIdentifier(string) must be overriden when using SqlQueryFormatter.IdentifierEscapeCharacterType.Custom.");
		}

		/// <summary>
		/// Escapes and formats a string literal by a custom string
		/// literal escape escheme.
		/// </summary>
		/// <param name="value">Value to format.</param>
		/// <returns>Formatted string literal.</returns>
		/// <exception cref="NotImplementedException">CustomFormatStringLiteral() has not been overriden in the derived class.</exception>
		protected virtual string CustomFormatStringLiteral(string value)
		{
			throw ExceptionHelper.NotImplemented(
				"CustomFormatStringLiteral(string) must be overriden when using SqlQueryFormatter.StringLiteralEscapeCharacterType.Custom.");
		}

		/// <summary>
		/// Appends column references.
		/// </summary>
		/// <param name="columnReferences">Column references to be appended.</param>
		protected virtual void AppendColumnReferences(IList<SqlColumnReference> columnReferences)
		{
			// The counter ensures a separator goes only between items, so the last item has no
			// trailing comma.
			var i = columnReferences.Count;
			foreach (var columnReference in columnReferences)
			{
				columnReference.Expression.Accept(this);
				if (!string.IsNullOrEmpty(columnReference.Alias))
				{
					this.Append(this.aliasKeyword);
					this.AppendIdentifier(columnReference.Alias);
				}

				if (--i > 0)
				{
					Append(", ");
				}
			}
		}

		/// <summary>
		/// Appends a set function.
		/// </summary>
		/// <param name="setFunction">Set function to append.</param>
		/// <param name="type">Name of the function.</param>
		protected void AppendSetFunction(SqlSetFunctionCall setFunction, string type)
		{
			this.builder.Append(type.ToUpperInvariant());
			this.AppendLeftParenthesis();
			// A call with no arguments becomes "NAME(*)", as in COUNT(*). DISTINCT is applied only
			// when there are arguments.
			if (setFunction.Parameters.Count != 0)
			{
				if (setFunction.Distinct)
				{
					AppendWithPadding("DISTINCT", false, true);
				}
				this.AppendCommaSeparated(setFunction.Parameters);
			}
			else
			{
				Append("*");
			}
			this.AppendRightParenthesis();
		}

		/// <summary>
		/// Appends a top clause.
		/// </summary>
		/// <param name="numberOfRows">the number of rows to include in the top clause</param>
		protected virtual void AppendTopClause(int numberOfRows)
		{
			this.Append("TOP");
			this.AppendLeftParenthesis();
			// Invariant culture keeps large counts free of group separators, such as "1000" rather
			// than "1,000".
			this.Append(numberOfRows.ToString(CultureInfo.InvariantCulture));
			this.AppendRightParenthesis();
			this.Append(" ");
		}

		/// <summary>
		/// Appends a new line.
		/// </summary>
		protected void AppendNewLine()
		{
			if (this.format)
			{
				this.Append(Environment.NewLine);
			}
		}

		/// <summary>
		/// Adds an appropriate indentation at the nesting level reached so far.
		/// </summary>
		protected void IndentSection()
		{
			if (this.format)
			{
				// Four spaces per nesting level. PushLevel and PopLevel calls must stay balanced,
				// or later sections are misindented.
				for (int i = 0; i < level * 4; ++i)
				{
					this.Append(" ");
				}
			}
		}

		/// <summary>
		/// Appends a new line if the query has been beautified followed by an indentation.
		/// </summary>
		protected void Format()
		{
			if (this.format)
			{
				this.AppendNewLine();
				this.IndentSection();
			}
		}

		/// <summary>
		/// Reduces nesting level by 1.
		/// </summary>
		protected void PopLevel()
		{
			// Not guarded at zero; an extra pop makes the level negative, which simply yields no
			// indentation.
			--this.level;
		}

		/// <summary>
		/// Increases nesting level by 1.
		/// </summary>
		protected void PushLevel()
		{
			++this.level;
		}

		/// <summary>
		/// Formats the constant value for a prepared statement. 
		/// </summary>
		/// <param name="value">Value to format.</param>
		/// <returns>True if formatting was successful, false otherwise.</returns>
		protected bool TryFormatForPreparedStatement(SqlConstantValue value)
		{
			// Placeholders are emitted only for constants reached directly under a WHERE clause,
			// and only while the collected values stay under half of
			// MaxNumberOfPreparedStatements. With the default of 2100 that means at most 1050
			// placeholders; past that, constants are written inline as literals. The formatted
			// text can therefore mix placeholders and literals.
			if (!this.isDirectlyInsideWhereClause || this.preparedStatementValues.Count >= this.maxNumberOfPreparedStatements / 2)
			{
				return false;
			}

			switch (this.preparedStatementMode)
			{
				case SqlQueryFormatter.PreparedStatementMode.PositionalWithQuestionMark:
					this.Append("?");
					this.preparedStatementValues.Add(new Tuple<string, SqlConstantValue>(GetParameterName(), value));
					return true;

				case SqlQueryFormatter.PreparedStatementMode.NamedWithIdentifier:
					var positionalParameterName = GetParameterName(value);
					this.Append(this.namedParameterCharacter + positionalParameterName);
					this.preparedStatementValues.Add(new Tuple<string, SqlConstantValue>(positionalParameterName, value));
					return true;

				case SqlQueryFormatter.PreparedStatementMode.NamedWithUniqueIdentifier:
					var uniqueParameterName = GetParameterName();
					this.Append(this.namedParameterCharacter + uniqueParameterName);
					this.preparedStatementValues.Add(new Tuple<string, SqlConstantValue>(uniqueParameterName, value));
					return true;

				default:
					return false;
			}
		}

		private string GetParameterName(SqlConstantValue value)
		{
			string parameterName;
			if (this.valueLookupDictionary.TryGetValue(value, out parameterName))
			{
				return parameterName;
			}

			// Each distinct constant value gets the next "p" index and keeps it. Repeated values
			// (by StructuralCompareTo) reuse the same name, so "x = 5 OR y = 5" yields @p1 twice
			// with one entry per occurrence in PreparedStatementValues.
			parameterName = "p" + (++this.parameterIndex);
			this.valueLookupDictionary.Add(value, parameterName);
			return parameterName;
		}

		private string GetParameterName()
		{
			// Always returns a fresh name. The counter is shared with the value-keyed overload, so
			// names never collide across the two modes within one visitor.
			return "p" + (++this.parameterIndex);
		}

		private class SqlConstantValueComparer : IComparer<SqlConstantValue>
		{
			public int Compare(SqlConstantValue x, SqlConstantValue y)
			{
				return x.StructuralCompareTo(y);
			}
		}
	}
}
