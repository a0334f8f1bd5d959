using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Data.Access.Query
{
	/// <summary>
	/// The formatter class for SQL queries.
	/// </summary>
	[DataAccessApi]
	public sealed class SqlQueryFormatter
	{
		/// <summary>
		/// Defines the escape character formatting we may use when printing identifiers
		/// </summary>
		[DataAccessApi]
		public enum IdentifierEscapeCharacterType
		{
			/// <summary>
			/// Do not escape any identifiers
			/// </summary>
			[Obsolete("Use IdentifierEscapeCharacterType.Custom instead.")]
			None = 0,

			/// <summary>
			/// Format identifiers using the "ANSI" double quote standard
			/// </summary>
			DoubleQuote,

			/// <summary>
			/// Format identifiers using SQLServer syntaxt with square brackets
			/// </summary>
			SquareBracket,

			/// <summary>
			/// Format identifiers using MySQL syntax with back ticks.
			/// </summary>
			BackTick,

			/// <summary>
			/// Use a custom identifier defined outside this class.
			/// </summary>
			Custom,
		}

		/// <summary>
		/// Defines the escape character formatting we may use when printing string literals
		/// </summary>
		[DataAccessApi]
		public enum StringLiteralEscapeCharacterType
		{
			/// <summary>
			/// Use the standard SQL-92 format for quoting strings
			/// </summary>
			SingleQuote,

			/// <summary>
			/// Use the-slash-escape-char syntax used by MySQL, PostgreSQL and others
			/// </summary>
			SingleQuoteBackslash,

			/// <summary>
			/// Use the syntax used by MS SQLServer for quoting strings
			/// </summary>
			DoubleQuote,

			/// <summary>
			/// Use the syntax used by MS SQLServer for quoting strings
			/// </summary>
			DoubleQuoteBackslash,

			/// <summary>
			/// Use a custom string literal escape character defined outside this class.
			/// </summary>
			Custom,

			/// <summary>
			/// Use the PostgreSQL escape string syntax, E'...', where backslashes and single quotes are
			/// escaped with a backslash
			/// </summary>
			LetterE,
		}

		/// <summary>
		/// Determines how the final formatted query will look.
		/// </summary>
		[DataAccessApi]
		public enum Formatting
		{
			/// <summary>All query tokens are placed on a single line.</summary>
			None = 0,

			/// <summary>The formatting is indented with each major query clause on its own line with indentation reflecting the level.</summary>
			Indented = 1
		}


		/// <summary>
		/// Indicates what kind of prepared statement the user wants returned.
		/// </summary>
		[DataAccessApi]
		public enum PreparedStatementMode
		{
			/// <summary>
			/// No prepared statement, return the query as is
			/// </summary>
			None = 0,
			/// <summary>
			/// Insert a '?' for every parameter. Note that this approach may not work with some data providers.
			/// </summary>
			PositionalWithQuestionMark = 1,
			/// <summary>
			/// Returns a prepared statement with the identifier obtained from SqlConstantValues recorded for the parameters as the names.
			/// Do not use this option because there is no guarantee the names remain unique. Use <see cref="PreparedStatementMode.NamedWithUniqueIdentifier"/> instead.
			/// </summary>
			NamedWithIdentifier = 2,
			/// <summary>
			/// Returns a prepared statement where parameters are named so they are guaranteed to not clash with anything.
			/// </summary>
			NamedWithUniqueIdentifier = 3,
			
		}

		/// <summary>
		/// Creates a query formatter.
		/// </summary>
		public SqlQueryFormatter()
		{
			// The defaults are single-line output, ANSI double-quoted identifiers and SQL-92
			// single-quoted strings.
			Format = Formatting.None;
			IdentifierEscapeCharacter = IdentifierEscapeCharacterType.DoubleQuote;
			StringLiteralEscapeCharacter = StringLiteralEscapeCharacterType.SingleQuote;
		}


		/// <summary>
		/// Gets or sets the escape character to use for identifiers.
		/// </summary>
		public IdentifierEscapeCharacterType IdentifierEscapeCharacter { get; set; }


		/// <summary>
		/// Gets or sets the escape character format to use when printing string literals
		/// </summary>
		public StringLiteralEscapeCharacterType StringLiteralEscapeCharacter { get; set; }


		/// <summary>
		/// Gets or sets the formatting to use when writing the query.
		/// </summary>
		public Formatting Format { get; set; }


		/// <summary>
		/// Format a SQL query.
		/// </summary>
		/// <param name="query">The query to format.</param>
		/// <returns>A string representation of the SQLTree.</returns>
		public string FormatQuery(SqlQuery query)
		{
			Robustness.ValidateArgumentNotNull("query", query);
			// PreparedStatementMode.None means literal values are printed inline. The query's own
			// parameter collection is handed to the visitor, and dataSchema is null here.
			SqlQueryFormatterVisitor formatter = new SqlQueryFormatterVisitor(IdentifierEscapeCharacter, StringLiteralEscapeCharacter, Format, PreparedStatementMode.None, null, query.Parameters);
			return formatter.FormatQuery(query);
		}

		/// <summary>
		/// Format a SQL query with a DataSchema, the only difference against <see cref="FormatQuery(SqlQuery)"/> is that this method make use of the DataSchema
		/// to format SqlTypes.
		/// </summary>
		/// <param name="query">The query to format.</param>
		/// <param name="dataSchema">The DataSchema to use when formatting.</param>
		/// <returns>A string representation of the SQLTree.</returns>
		public string FormatQuery(SqlQuery query, DataSchema dataSchema)
		{
			Robustness.ValidateArgumentNotNull("query", query);
			// This is the same as the overload above except that the schema is handed to the
			// visitor for formatting SqlTypes.
			SqlQueryFormatterVisitor formatter = new SqlQueryFormatterVisitor(IdentifierEscapeCharacter, StringLiteralEscapeCharacter, Format, PreparedStatementMode.None, dataSchema, query.Parameters);
			return formatter.FormatQuery(query);
		}

		/// <summary>
		/// Format a query with positional parameter markers (?)
		/// </summary>
		/// <param name="query">The query to format</param>
		/// <param name="dataSchema">The DataSchema to use when formatting.</param>
		/// <param name="parameters">The parameters found in the query, in the position they are found</param>
		/// <returns>A string representation of the SQLTree with '?' as the parameter.</returns>
		public string FormatQueryNamedParametersPositional(SqlQuery query, DataSchema dataSchema, out List<SqlConstantValue> parameters)
		{
			Robustness.ValidateArgumentNotNull("query", query);
			// Each parameter becomes a "?" marker, so the order of the values collected while
			// visiting has to match the order the markers appear in the text.
			SqlQueryFormatterVisitor formatter = new SqlQueryFormatterVisitor(IdentifierEscapeCharacter, StringLiteralEscapeCharacter, Format, PreparedStatementMode.PositionalWithQuestionMark, dataSchema, query.Parameters);
			string result = formatter.FormatQuery(query);
			parameters = new List<SqlConstantValue>();
			// The names are dropped here, and the values are kept in the order the visitor
			// recorded them.
			foreach (Tuple<string, SqlConstantValue> entry in formatter.PreparedStatementValues)
			{
				parameters.Add(entry.Item2);
			}
			return result;
		}

		/// <summary>
		/// Format a query with named parameter markers.
		/// </summary>
		/// <param name="query">The query to format</param>
		/// <param name="dataSchema">The DataSchema to use when formatting.</param>
		/// <param name="parameters">The parameters found in the query, indexed by the name returned as prepared statement parameters.</param>
		/// <returns>A string representation of the SQLTree with prepared statement parameters.</returns>
		public string FormatQueryNamedParameters(SqlQuery query, DataSchema dataSchema, out Dictionary<string, SqlConstantValue> parameters)
		{
			Robustness.ValidateArgumentNotNull("query", query);
			// This uses NamedWithUniqueIdentifier rather than NamedWithIdentifier, so two values
			// that share an identifier still produce distinct names.
			SqlQueryFormatterVisitor formatter = new SqlQueryFormatterVisitor(IdentifierEscapeCharacter, StringLiteralEscapeCharacter, Format, PreparedStatementMode.NamedWithUniqueIdentifier, dataSchema, query.Parameters);
			string result = formatter.FormatQuery(query);
			parameters = new Dictionary<string, SqlConstantValue>();
			foreach (Tuple<string, SqlConstantValue> entry in formatter.PreparedStatementValues)
			{
				// The indexer assignment means a repeated name overwrites the earlier value
				// instead of throwing, so only the last value for each name is kept.
				parameters[entry.Item1] = entry.Item2;
			}
			return result;
		}


		/// <summary>
		/// Format the provided tree node and all its children.
		/// </summary>
		/// <param name="obj">The object to be formatted.</param>
		/// <returns>A string representation of the SQLTree rooted in the provided node.</returns>
		internal string DoFormat<T>(T obj) where T : SqlTreeNode
		{
			Robustness.ValidateArgumentNotNull("obj", obj);
			// This constructor is called without a prepared-statement mode, schema or parameters,
			// so only the node's own subtree is formatted.
			SqlQueryFormatterVisitor formatter = new SqlQueryFormatterVisitor(IdentifierEscapeCharacter, StringLiteralEscapeCharacter, Format);
			return formatter.Format(obj);
		}
	}


}
