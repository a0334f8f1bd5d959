namespace Elteno.Dxp.Data.Expressions
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using System.Text;
	using System.Text.RegularExpressions;
	using Elteno.Dxp.Data.Exceptions;
	using Elteno.Dxp.Data.Expressions.Preprocessing;
	using Elteno.Dxp.Data.Formatters;
	using Elteno.Dxp.Data.Properties;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.ImmutableCollections;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;

	/// <summary>
	/// Utility to ease the creation of expressions.
	/// </summary>
	[ApiVersion("2.0")]
	public static class ExpressionUtilities
	{
		/// <summary>
		/// Escapes the input string according to the rules for entering data table, column or other identifiers.
		/// </summary>
		/// <remarks>
		/// This method first escapes the expression parts of the input.
		/// It then surrounds the result with square brackets after replacing all occurrences of ] with ]] in the input.
		/// </remarks>
		/// <param name="identifier">The input string used as identifier.</param>
		/// <returns>A string suitable for using as identifier in an expression.</returns>
		[ApiVersion("2.0")]
		public static string EscapeIdentifier(this string identifier)
		{
			Robustness.ValidateArgumentNotNull("identifier", identifier);

			// first escape out expression parts
			var escapedExpression = Preprocessor.EscapeExpression(identifier);

			// second escape square brackets
			return "[" + escapedExpression.ReplaceOrdinal("]", "]]") + "]";
		}

		/// <summary>
		/// Escapes the input string according to the rules for entering constant strings in expressions.
		/// </summary>
		/// <remarks>
		/// This method replaces all occurrences of " with "" in the input string and surrounds the result with double quotation marks.
		/// </remarks>
		/// <param name="literal">The input string used as a constant string.</param>
		/// <returns>A string suitable for using as a constant string in an expression.</returns>
		[ApiVersion("2.0")]
		public static string EscapeStringLiteral(string literal)
		{
			Robustness.ValidateArgumentNotNull("literal", literal);

			// first escape with escape sequences
			var escapedExpression = AddEscapeSequences(literal);

			// second, escape quotation marks and expression parts
			escapedExpression = Preprocessor.EscapeExpression(escapedExpression.ReplaceOrdinal("\"", "\"\""));

			return "\"" + escapedExpression + "\"";
		}

		/// <summary>
		/// Unescapes identifiers, to enable the display of the string as read by the expression parser.
		/// </summary>
		/// <remarks>
		/// This method removes the surrounding square brackets and replaces all occurrences of ]] with ]. The result then has its expression parts unescaped.
		/// </remarks>
		/// <param name="identifier">The input string used as a constant string.</param>
		/// <returns>The result of unescaping the input string.</returns>
		[ApiVersion("2.0")]
		public static string UnescapeIdentifier(string identifier)
		{
			Robustness.ValidateArgumentNotNull("identifier", identifier);

			// Needs at least two characters, so "[" alone cannot count as opening and closing
			// bracket at once. Example: "[a]]b]" unescapes to "a]b".
			if (identifier.Length < 2 || identifier.StartsWithOrdinal("[") == false || identifier.EndsWithOrdinal("]") == false)
			{
				throw new ArgumentException(Localization.FormatInvariant("The identifier '{0}' was not escaped.", identifier), "identifier");
			}

			// unescape square brackets
			var unescapedInput = identifier.Substring(1, identifier.Length - 2).ReplaceOrdinal("]]", "]");

			// unescape out expression parts
			unescapedInput = Preprocessor.UnescapeExpression(unescapedInput);
			return unescapedInput;
		}

		internal static string GetUnescapedIdentifier(string maybeQuotedIdentifier)
		{
			if (IsEscapedIdentifier(maybeQuotedIdentifier))
			{
				return UnescapeIdentifier(maybeQuotedIdentifier);
			}

			return maybeQuotedIdentifier;
		}

		/// <summary>
		/// Unlike UnescapeIdentifier, this does no length check, so the one-character string "[" is
		/// not matched because it does not end with "]"; "[]" is matched and unescapes to an empty
		/// string.
		/// </summary>
		internal static bool IsEscapedIdentifier(string identifier)
		{
			return identifier.StartsWithOrdinal("[") && identifier.EndsWithOrdinal("]");
		}

		/// <summary>
		/// Unescapes the input string according to the rules for entering constant strings in expressions.
		/// </summary>
		/// <remarks>
		/// This method removes the surrounding single or double quotes and replaces all doubled occurrences of that quotation mark with a single one.
		/// Escape sequences and expression parts are then unescaped.
		/// </remarks>
		/// <param name="literal">The input string used as a constant string.</param>
		/// <returns>The result of unescaping the input string.</returns>
		[ApiVersion("2.0")]
		public static string UnescapeStringLiteral(string literal)
		{
			Robustness.ValidateArgumentNotNull("literal", literal);

			// Accepts a literal of at least two characters that both starts and ends with the same
			// kind of quote, either double or single. A mixed pair such as "abc' is rejected.
			if (literal.Length < 2 ||
				(literal.StartsWith("\"", StringComparison.OrdinalIgnoreCase) == false ||
				literal.EndsWith("\"", StringComparison.OrdinalIgnoreCase) == false)
				&&
				(literal.StartsWith("\'", StringComparison.OrdinalIgnoreCase) == false ||
				literal.EndsWith("\'", StringComparison.OrdinalIgnoreCase) == false))
			{
				throw new ArgumentException(Localization.FormatInvariant("The identifier '{0}' was not escaped.", literal), "literal");
			}

			char quoteType = literal[0]; // " or ', the first char
			literal = literal.Substring(1, literal.Length - 2);
			// Only the quote character that opened the literal is undoubled; in a single-quoted
			// literal a doubled double quote stays as it is.
			literal = literal.ReplaceOrdinal(new string(quoteType, 2), new string(quoteType, 1));

			// unescape escape sequences
			literal = HandleEscapeSequences(literal);

			// unescape out expression parts
			var unescapedInput = Preprocessor.UnescapeExpression(literal);
			return unescapedInput;
		}

		internal static string CreateSelectionExpression(string selectionName, string? tableName)
		{
			return
				"Selection(" +
				EscapeIdentifier(selectionName) +
				(string.IsNullOrWhiteSpace(tableName) ? string.Empty : ", " + EscapeIdentifier(tableName!)) +
				")";
		}

		[DoNotUseOutsideAssembly]
		internal static bool ContainsDateTimeNowMethod(string expression)
		{
			if (string.IsNullOrEmpty(expression))
			{
				return false;
			}

			// Plain substring test without case: any expression containing "datetimenow",
			// including inside a name or a string constant, counts as time-dependent.
			return expression.IndexOf("DateTimeNow", StringComparison.InvariantCultureIgnoreCase) > -1;
		}

		[DoNotUseOutsideAssembly]
		internal static bool ContainsTodayMethod(string expression)
		{
			if (string.IsNullOrEmpty(expression))
			{
				return false;
			}

			// Same substring rule: a column named "TodaySales" also makes this return true.
			return expression.IndexOf("Today", StringComparison.InvariantCultureIgnoreCase) > -1;
		}

		internal static bool ContainsCurrentTime(string expression)
		{
			return ExpressionUtilities.ContainsDateTimeNowMethod(expression) || ExpressionUtilities.ContainsTodayMethod(expression);
		}

		internal static string CreateColumnPropertyExpressionWithoutPreprocessor(DataColumn dataColumn, string propertyName)
		{
			return "ColumnProperty(" + ExpressionUtilities.CreateQualifiedExpression(dataColumn) + ", \"" + propertyName + "\")";
		}

		internal static string CreatePreprocessorVariableForColumnProperty(string tableName, string columnName, string propertyName)
		{
			// Example: table T, column C, property P gives ${T}.{C}.{P}, assuming the preprocessor
			// escape leaves these plain names as they are.
			return "$" + ExpressionUtilities.CreatePreprocessorName(tableName) + "." + ExpressionUtilities.CreatePreprocessorName(columnName) + "." + ExpressionUtilities.CreatePreprocessorName(propertyName);
		}

		internal static string CreatePreprocessorVariableNameForDocumentProperty(string propertyName)
		{
			return "$" + ExpressionUtilities.CreatePreprocessorName(propertyName);
		}

		internal static string CreatePreprocessorVariableNameForTableProperty(string tableName, string propertyName)
		{
			return "$" + ExpressionUtilities.CreatePreprocessorName(tableName) + "." + ExpressionUtilities.CreatePreprocessorName(propertyName);
		}

		internal static string CreatePropertyExpression(DataPropertyClass propertyClass, string propertyName, string columnName)
		{
			switch (propertyClass)
			{
				case DataPropertyClass.Analysis:
					return Localization.FormatInvariant("DocumentProperty(\"{0}\")", propertyName);
				case DataPropertyClass.Column:
					return Localization.FormatInvariant("ColumnProperty({0},\"{1}\")", ExpressionUtilities.EscapeIdentifier(columnName), propertyName);
				case DataPropertyClass.Table:
					return Localization.FormatInvariant("DataTableProperty(\"{0}\")", propertyName);
				default:
					throw ExceptionHelper.NotSupported("The property class is not supported.");
			}
		}

		internal static string CreateQualifiedDocumentPropertyExpression(string propertyName)
		{
			return ExpressionUtilities.CreatePreprocessorVariableNameForDocumentProperty(propertyName);
		}

		internal static string CreateQualifiedDocumentPropertyExpressionWithoutPreprocessor(string propertyName)
		{
			return "DocumentProperty(\"" + propertyName + "\")";
		}

		internal static string CreateQualifiedExpression(DataColumn dataColumn)
		{
			return ExpressionUtilities.EscapeIdentifier(dataColumn.Context.GetAncestor<DataTable>().Name) + "." + ExpressionUtilities.EscapeIdentifier(dataColumn.Name);
		}

		internal static string CreateQualifiedExpression(DataTable dataTable, string propertyName)
		{
			return ExpressionUtilities.CreatePreprocessorVariableNameForTableProperty(dataTable.Name, propertyName);
		}

		internal static string CreateTablePropertyExpressionWithoutPreprocessor(string propertyName)
		{
			return "DataTableProperty(\"" + propertyName + "\")";
		}

		internal static DataType DataTypeFromDateTime(DateTime dateTime)
		{
			// A value with no time part becomes Date, even at midnight on any day. A value on the
			// first day of DateTime.MinValue with a nonzero time becomes Time. Everything else
			// becomes DateTime.
			if (dateTime.Date == dateTime)
			{
				return DataType.Date;
			}

			if (dateTime.Date == DateTime.MinValue.Date)
			{
				return DataType.Time;
			}

			return DataType.DateTime;
		}

		internal static string EscapeQualifiedName(this QualifiedName name)
		{
			return ExpressionUtilities.EscapeQualifiedName(name.Name, name.TableName);
		}

		internal static string EscapeQualifiedName(string name, string tableName)
		{
			// Without a table name the result is a bare escaped column, for example [Sales]. With
			// one it is [Table].[Sales].
			if (string.IsNullOrEmpty(tableName))
			{
				return ExpressionUtilities.EscapeIdentifier(name);
			}

			return ExpressionUtilities.EscapeIdentifier(tableName) + "." + ExpressionUtilities.EscapeIdentifier(name);
		}

		internal static string FormatObjectValue(object? value, DataType dataType)
		{
			// Only DateTime uses the caller's data type; every other value falls back to the
			// type-driven overload.
			if (value is DateTime)
			{
				return FormatValue((DateTime)value, dataType);
			}

			return FormatObjectValue(value);
		}

		internal static string FormatObjectValue(object? value)
		{
			if (value is int)
			{
				return FormatValue((int)value);
			}

			if (value is double)
			{
				return FormatValue((double)value);
			}

			if (value is decimal)
			{
				return FormatValue((decimal)value);
			}

			if (value is string)
			{
				return FormatValue((string)value);
			}

			if (value is DateTime)
			{
				return FormatValue((DateTime)value, DataTypeFromDateTime((DateTime)value));
			}

			if (value is BinaryLargeObject)
			{
				return FormatValue((BinaryLargeObject)value);
			}

			if (value is long)
			{
				return FormatValue((long)value);
			}

			if (value is float)
			{
				return FormatValue((float)value);
			}

			if (value is bool)
			{
				return FormatValue((bool)value);
			}

			if (value is TimeSpan)
			{
				return FormatValue((TimeSpan)value);
			}

			// Reached also for null, since no type test matches a null value.
			throw new ArgumentException("The type of the value is not supported.");
		}

		internal static string FormatValue(BinaryLargeObject value)
		{
			return DataType.Binary.Formatter.Format(value);
		}

		internal static string FormatValue(int value)
		{
			return Elteno.Dxp.Data.Expressions.SyntaxTree.PrettyPrintContext.Default.FormatInt(value);
		}

		internal static string FormatValue(double value)
		{
			return Elteno.Dxp.Data.Expressions.SyntaxTree.PrettyPrintContext.Default.FormatDouble(value);
		}

		internal static string FormatValue(decimal value)
		{
			return Elteno.Dxp.Data.Expressions.SyntaxTree.PrettyPrintContext.Default.FormatDecimal(value);
		}

		internal static string FormatValue(string value)
		{
			return ExpressionUtilities.EscapeStringLiteral(value);
		}

		internal static string FormatValue(long value)
		{
			return Elteno.Dxp.Data.Expressions.SyntaxTree.PrettyPrintContext.Default.FormatLong(value);
		}

		internal static string FormatValue(float value)
		{
			return Elteno.Dxp.Data.Expressions.SyntaxTree.PrettyPrintContext.Default.FormatFloat(value);
		}

		internal static string FormatValue(bool value)
		{
			return Elteno.Dxp.Data.Expressions.SyntaxTree.PrettyPrintContext.Default.FormatBool(value);
		}

		internal static string FormatValue(DateTime value, DataType timeDataType)
		{
			// Rejects non-time data types; any time data type other than DateTime or Date is
			// written as a time of day only.
			if (!timeDataType.IsTime)
			{
				throw new ArgumentException(Localization.FormatInvariant("Data type must be a time data type."), "timeDataType");
			}

			if (timeDataType == DataType.DateTime)
			{
				// Milliseconds are kept, so 2020-01-02 03:04:05.678 is written as
				// DateTime("2020-01-02 03:04:05.678"). Ticks below one millisecond are dropped.
				var strivalue = value.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
				return "DateTime(\"" + strivalue + "\")";
			}
			else if (timeDataType == DataType.Date)
			{
				var strivalue = value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
				return "Date(\"" + strivalue + "\")";
			}

			var tmpvalue = value.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture);
			return "Time(\"" + tmpvalue + "\")";
		}

		internal static string FormatValue(TimeSpan value)
		{
			var formatter = (TimeSpanFormatter)DataType.TimeSpan.CreateLocalizedFormatter();
			// Fixed form of days.hours:minutes:seconds with three fraction digits, so an
			// expression gets the same text whatever the user's locale.
			formatter.FormatString = "d.h:m:s.f3";

			return "TimeSpan(\"" + formatter.Format(value) + "\")";
		}

		internal static bool IsSimplePropertyExpression(string expression, DataManager dataManager)
		{
			// Each check parses the expression again. The document-property check lets a parse
			// exception through.
			if (TryGetSimpleDocumentPropertyName(expression, dataManager, out _))
			{
				return true;
			}

			if (TryGetSimpleTablePropertyName(expression, dataManager, out _, out _))
			{
				return true;
			}

			if (TryGetSimpleColumnPropertyName(expression, dataManager, out _, out _))
			{
				return true;
			}

			return false;
		}

		internal static string StringFormatEscape(string text)
		{
			// Matches composite-format placeholders such as {0}, {1,-5} or {2:N}, with the format
			// part one or more characters long. A placeholder directly after $ is not matched, so
			// its braces are doubled like plain text. The match may also take one leading
			// character before the brace, which is copied unchanged.
			var matches = Regex.Matches(text, @"[^$]?\{\d+([,][+-]?\d+)?([:][^}]+)?\}");
			if (matches.Count == 0)
			{
				return text;
			}

			var outText = new StringBuilder();
			int currentPosition = 0;

			foreach (Match match in matches)
			{
				// escape text before match
				if (match.Index > currentPosition)
				{
					var textBeforeMatch = text.Substring(currentPosition, match.Index - currentPosition);
					// Braces outside the matched placeholders are doubled so that a later
					// string.Format treats them as literal text.
					outText.Append(textBeforeMatch.ReplaceOrdinal("{", "{{").ReplaceOrdinal("}", "}}"));
				}

				// add match
				outText.Append(text.Substring(match.Index, match.Length));

				// update current position
				currentPosition = match.Index + match.Length;
			}

			// escape text after match
			if (currentPosition < text.Length)
			{
				var textAfterMatch = text.Substring(currentPosition);

				outText.Append(textAfterMatch.ReplaceOrdinal("{", "{{").ReplaceOrdinal("}", "}}"));
			}

			return outText.ToString();
		}

		internal static bool TryGetSimpleColumnPropertyName(string expression, DataManager dataManager, out QualifiedName columnName, out string propertyName)
		{
			try
			{
				// Parse errors are reported as a false result, so callers can probe any user text.
				var expressions = ColumnExpressionList.Create(expression, dataManager);
				if (expressions.Count != 1)
				{
					columnName = null;
					propertyName = null;
					return false;
				}
				var expressionParsed = expressions[0];
				if (!expressionParsed.IsValid || expressionParsed.Comments.Count > 0)
				{
					columnName = null;
					propertyName = null;
					return false;
				}
				if (expressionParsed.IsPreprocessorVariablesUsed)
				{
					// $Table.Column.Property - resolved column name via variable
					if (expressionParsed.IsLiteral &&
						expressionParsed.UsedPreprocessorVariables.PropertyCount == 1 &&
						expressionParsed.UsedPreprocessorVariables.ColumnProperties.Count == 1)
					{
						var columnProperty = new List<KeyValuePair<string, ImmutableSet<QualifiedName>>>(expressionParsed.UsedPreprocessorVariables.ColumnProperties);
						propertyName = columnProperty[0].Key;
						var columns = new List<QualifiedName>(columnProperty[0].Value);

						columnName = columns[0];
						return true;
					}
					columnName = null;
					propertyName = null;
					return false;
				}
				// Expressions without preprocessor variables are left to the parsed expression to
				// recognise, for example a written ColumnProperty(...) call.
				return expressionParsed.TryGetSimpleColumnPropertyName(out columnName, out propertyName);
			}
			catch (ExpressionException)
			{
			}

			columnName = null;
			propertyName = null;
			return false;
		}

		internal static bool TryGetSimpleDocumentPropertyName(string expression, DataManager dataManager, out string? propertyName)
		{
			propertyName = null;
			// Unlike the table and column variants, this catches no ExpressionException, so parse
			// errors reach the caller.
			var expressionParsed = ColumnExpressionParsed.Create(expression, dataManager);
			if (expressionParsed.Comments.Count > 0)
			{
				return false;
			}

			if (expressionParsed.IsPreprocessorVariablesUsed)
			{
				// $DocumentProperty
				if (expressionParsed.IsValid
					&& expressionParsed.IsLiteral
					&& expressionParsed.UsedPreprocessorVariables.PropertyCount == 1
					&& expressionParsed.UsedPreprocessorVariables.DocumentProperties.Count == 1)
				{
					var documentProperties = new List<string>(expressionParsed.UsedPreprocessorVariables.DocumentProperties);
					propertyName = documentProperties[0];
					return true;
				}
				return false;
			}
			return expressionParsed.TryGetSimpleDocumentPropertyName(out propertyName);
		}

		internal static bool TryGetSimpleLiteral(string expression, DataManager dataManager, out object? value)
		{
			value = null;

			var expressionParsed = ColumnExpressionParsed.Create(expression, dataManager);
			// An expression using preprocessor variables is never a plain constant, even when it
			// would resolve to one.
			if (expressionParsed.IsPreprocessorVariablesUsed)
			{
				return false;
			}

			if (expressionParsed.Comments.Count > 0)
			{
				return false;
			}

			if (expressionParsed.IsLiteral == false)
			{
				return false;
			}

			value = expressionParsed.GetLiteralValue();
			return true;
		}

		/// <summary>
		/// Escapes the input string according to the rules for entering constant strings in expressions,
		/// except escaping the expression parts.
		///
		/// This method replaces all occurrences of " with "" in the input string and surrounds the result with double quotation marks.
		/// </summary>
		/// <remarks>
		/// This method is for use in cases when we don't want to resolve any variables in the expression.
		/// </remarks>
		/// <param name="literal">The input string used as a constant string.</param>
		/// <returns>A string suitable for using as a constant string in an expression.</returns>
		internal static string EscapeStringLiteralWithoutPreprocessor(string literal)
		{
			Robustness.ValidateArgumentNotNull("literal", literal);

			// first escape with escape sequences
			var escapedExpression = AddEscapeSequences(literal);

			return "\"" + escapedExpression.ReplaceOrdinal("\"", "\"\"") + "\"";
		}

		internal static bool TryGetSimpleTablePropertyName(string expression, DataManager dataManager, out string tableName, out string propertyName)
		{
			try
			{
				var expressions = ColumnExpressionList.Create(expression, dataManager);
				if (expressions.Count != 1)
				{
					tableName = null;
					propertyName = null;
					return false;
				}
				var expressionParsed = expressions[0];
				var isValid = expressionParsed.IsValid;
				// An empty expression counts as valid here, so the checks that follow look only at
				// its preprocessor variables.
				if (!isValid && expressionParsed.ParseException is ExpressionEmptyException)
				{
					isValid = true;
				}
				else isValid = isValid && expressionParsed.IsLiteral;
				if (!isValid || expressionParsed.UsedPreprocessorVariables.PropertyCount != 1 ||
					expressionParsed.UsedPreprocessorVariables.TableProperties.Count != 1 ||
					expressionParsed.Comments.Count > 0)
				{
					propertyName = null;
					tableName = null;
					return false;
				}
				var tableProperty = new List<KeyValuePair<string, ImmutableSet<string>>>(expressionParsed.UsedPreprocessorVariables.TableProperties)[0];
				// A property bound to more than one table is not a single reference.
				if (tableProperty.Value.Count != 1)
				{
					propertyName = null;
					tableName = null;
					return false;
				}

				tableName = new List<string>(tableProperty.Value)[0];
				propertyName = tableProperty.Key;
				return true;
			}
			catch (ExpressionException)
			{

			}

			tableName = null;
			propertyName = null;
			return false;
		}

		/// <summary>
		/// Expression may be constructed ("DataTableProperty('Prop', '<TABLENAME>') = <VALUE>")
		/// regardless if table id is valid or not.
		/// </summary>
		internal static bool TryGetSingleTablePropertyNameWithoutValidCheck(string expression, DataManager dataManager, out string tableName, out string propertyName)
		{
			try
			{
				var expressions = ColumnExpressionList.Create(expression, dataManager);
				if (expressions.Count == 1)
				{
					var expressionParsed = expressions[0];
					// Unlike TryGetSimpleTablePropertyName, this skips the validity, literal and
					// comment checks, so a comparison that merely uses one table property also
					// matches.
					if (expressionParsed.UsedPreprocessorVariables.PropertyCount == 1 &&
						expressionParsed.UsedPreprocessorVariables.TableProperties.Count == 1)
					{
						var tableProperty = expressionParsed.UsedPreprocessorVariables.TableProperties.First();
						if (tableProperty.Value.Count == 1)
						{
							tableName = tableProperty.Value.First();
							propertyName = tableProperty.Key;
							return true;
						}
					}
				}
				tableName = null;
				propertyName = null;
				return false;
			}
			catch (ExpressionException)
			{

			}

			tableName = null;
			propertyName = null;
			return false;
		}

		private static string AddEscapeSequences(string constant)
		{
			// Backslashes must be doubled before the other replacements; otherwise the backslashes
			// those replacements add would be doubled as well, and "\t" would come back as a
			// literal backslash and t instead of a tab.
			constant = constant.ReplaceOrdinal("\\", "\\\\");

			// Common escape sequences must be handled separatly, in order
			// to more accurately reflect the actual character that is used
			// in the expression and the EscapeStringLiteral-process was designed 
			// for converting the characters that should be replaced for a constant
			// and not the escape sequences found in a typical usage.
			constant = constant.ReplaceOrdinal("\b", "\\b");
			constant = constant.ReplaceOrdinal("\t", "\\t");
			constant = constant.ReplaceOrdinal("\n", "\\n");
			constant = constant.ReplaceOrdinal("\f", "\\f");
			constant = constant.ReplaceOrdinal("\r", "\\r");
			return constant;
		}

		private static string CreatePreprocessorName(string preprocessorName)
		{
			// Closing braces are escaped with a backslash so the braced name ends only at the
			// final brace.
			return "{" + Preprocessor.EscapeExpression(preprocessorName).ReplaceOrdinal("}", "\\}") + "}";
		}

		private static string HandleEscapeSequences(string constant)
		{
			var outConstant = new StringBuilder();

			// Walks the text once, copying plain characters and decoding each backslash sequence;
			// any unknown or truncated sequence throws ExpressionParseException. Example: the four
			// characters a\tb decode to 'a', tab, 'b'.
			int i = 0;
			while (i < constant.Length)
			{
				if (constant[i] != '\\')
				{
					outConstant.Append(constant[i]);
					i++;
					continue;
				}

				i++;
				if (i >= constant.Length)
				{
					var ex = new ExpressionParseException(Localization.FormatInvariant("Invalid escape sequence '{0}'.", @"\"));
					ExceptionHelper.SetUserMessage(ex, Localization.Format(Resources.Expression_InvalidEscapeSequence, @"\"));
					throw ex;
				}
				var c = constant[i];

				if (c == '\\')
				{
					outConstant.Append('\\');
					i++;
				}
				else if (c == 'b')
				{
					outConstant.Append('\b');
					i++;
				}
				else if (c == 't')
				{
					outConstant.Append('\t');
					i++;
				}
				else if (c == 'n')
				{
					outConstant.Append('\n');
					i++;
				}
				else if (c == 'f')
				{
					outConstant.Append('\f');
					i++;
				}
				else if (c == 'r')
				{
					outConstant.Append('\r');
					i++;
				}
				else if (c == '$')
				{
					// A backslash before $ is kept as the two characters \$ rather than reduced to
					// $, so the preprocessor unescape that runs afterwards in
					// UnescapeStringLiteral still sees an escaped dollar.
					outConstant.Append(@"\$");
					i++;
				}
				else if (c == 'u')
				{
					// 4 hexadecimal chars

					// verify that there are not too few chars in the constant
					if (i + 4 >= constant.Length)
					{
						var ex = new ExpressionParseException("Escape sequence was too short.");
						ExceptionHelper.SetUserMessage(ex, Localization.Format(Resources.Expression_InvalidEscapeSequence, @"\u"));
						throw ex;
					}

					i++;
					var x1 = constant[i];
					if (!IsHexadecimal(x1))
					{
						var ex = new ExpressionParseException(Localization.FormatInvariant("Invalid escape sequence '{0}'.", @"\" + c + x1));
						ExceptionHelper.SetUserMessage(ex, Localization.Format(Resources.Expression_InvalidEscapeSequence, @"\" + c + x1));
						throw ex;
					}
					i++;
					var x2 = constant[i];
					if (!IsHexadecimal(x2))
					{
						var ex = new ExpressionParseException(Localization.FormatInvariant("Invalid escape sequence '{0}'.", @"\" + c + x1 + x2));
						ExceptionHelper.SetUserMessage(ex, Localization.Format(Resources.Expression_InvalidEscapeSequence, @"\" + c + x1 + x2));
						throw ex;
					}
					i++;
					var x3 = constant[i];
					if (!IsHexadecimal(x3))
					{
						var ex = new ExpressionParseException(Localization.FormatInvariant("Invalid escape sequence '{0}'.", @"\" + c + x1 + x2 + x3));
						ExceptionHelper.SetUserMessage(ex, Localization.Format(Resources.Expression_InvalidEscapeSequence, @"\" + c + x1 + x2 + x3));
						throw ex;
					}
					i++;
					var x4 = constant[i];
					if (!IsHexadecimal(x4))
					{
						var ex = new ExpressionParseException(Localization.FormatInvariant("Invalid escape sequence '{0}'.", @"\" + c + x1 + x2 + x3 + x4));
						ExceptionHelper.SetUserMessage(ex, Localization.Format(Resources.Expression_InvalidEscapeSequence, @"\" + c + x1 + x2 + x3 + x4));
						throw ex;
					}

					var hexDigits = new StringBuilder();
					hexDigits.Append(x1);
					hexDigits.Append(x2);
					hexDigits.Append(x3);
					hexDigits.Append(x4);

					// Four hex digits give at most FFFF (65535), which always fits in a char, so
					// Convert.ToChar cannot overflow here.
					var unicodeChar = Convert.ToChar(int.Parse(hexDigits.ToString(), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
					outConstant.Append(unicodeChar);

					// Moves past the fourth hex digit; the three earlier increments only reached
					// it.
					i++;
				}
				else if (IsOctal(c))
				{
					// 3 octal chars

					// verify that there are not too few chars in the constant
					if (i + 2 >= constant.Length)
					{
						var ex = new ExpressionParseException(Localization.FormatInvariant("Escape sequence was too short."));
						ExceptionHelper.SetUserMessage(ex, Localization.Format(Resources.Expression_InvalidEscapeSequence, @"\" + c));
						throw ex;
					}

					i++;
					var x1 = constant[i];
					if (!IsOctal(x1))
					{
						var ex = new ExpressionParseException(Localization.FormatInvariant("Invalid escape sequence '{0}'.", @"\" + c + x1));
						ExceptionHelper.SetUserMessage(ex, Localization.Format(Resources.Expression_InvalidEscapeSequence, @"\" + c + x1));
						throw ex;
					}
					i++;
					var x2 = constant[i];
					if (!IsOctal(x2))
					{
						var ex = new ExpressionParseException(Localization.FormatInvariant("Invalid escape sequence '{0}'.", @"\" + c + x1 + x2));
						ExceptionHelper.SetUserMessage(ex, Localization.Format(Resources.Expression_InvalidEscapeSequence, @"\" + c + x1 + x2));
						throw ex;
					}

					var octal1 = int.Parse(c.ToString(), NumberStyles.Number, CultureInfo.InvariantCulture);
					var octal2 = int.Parse(x1.ToString(), NumberStyles.Number, CultureInfo.InvariantCulture);
					var octal3 = int.Parse(x2.ToString(), NumberStyles.Number, CultureInfo.InvariantCulture);

					// Three octal digits combine as c*64 + x1*8 + x2; for example \101 gives 1*64
					// + 0*8 + 1 = 65, which is 'A'. The largest value, \777, is 511.
					var unicodeChar = Convert.ToChar(octal1 * 8 * 8 + octal2 * 8 + octal3);
					outConstant.Append(unicodeChar);

					i++;
				}
				else
				{
					// incorrect escape sequence
					var ex = new ExpressionParseException(Localization.FormatInvariant("Invalid escape sequence '{0}'.", @"\" + c));
					ExceptionHelper.SetUserMessage(ex, Localization.Format(Resources.Expression_InvalidEscapeSequence, @"\" + c));
					throw ex;
				}
			}

			return outConstant.ToString();
		}

		private static bool IsHexadecimal(char character)
		{
			return char.IsDigit(character) ||
				   character == 'A' ||
				   character == 'a' ||
				   character == 'B' ||
				   character == 'b' ||
				   character == 'C' ||
				   character == 'c' ||
				   character == 'D' ||
				   character == 'd' ||
				   character == 'E' ||
				   character == 'e' ||
				   character == 'F' ||
				   character == 'f';
		}

		private static bool IsOctal(char character)
		{
			// char.IsDigit also accepts non-ASCII Unicode decimal digits, so they count as octal
			// here too; int.Parse with NumberStyles.Number then parses them.
			return char.IsDigit(character) && character != '8' && character != '9';
		}
	}
}
