using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree
{
	internal class PrettyPrintContext
	{
		readonly bool addNewLines;

		List<ASTLayoutInformation> comments;

		/// <summary>
		/// All the existing comments that need to be checked if they're used when printing.
		/// The expression will go through all comments that has a higher line number than the statements.
		/// </summary>
		internal IList<ASTLayoutInformation> Comments
		{
			get
			{
				return this.comments;
			}
			set
			{
				// Copied into a list so comments can be removed as they are printed without
				// touching the caller's collection; a null value throws here.
				this.comments = value.ToList();
			}
		}

		/// <summary>
		/// Count of lines already emitted, compared with 1-based source line numbers to decide
		/// where to pad.
		/// </summary>
		int newLinesAdded;

		readonly bool autoFormat;
		int currentIndentation;

		readonly CultureInfo cultureInfo;

		/// <summary>
		/// The table names that will be excluded in the WriteQueryTableIdentifier.
		/// </summary>
		/// <remarks>
		/// Use this when writing a string that should be used in the same query as WargQueryAstRoot.
		/// The tables used there is not allowed to be included in the wanted string.
		/// </remarks>
		[DoNotUseOutsideAssembly]
		internal HashSet<string> ExcludedQualifiedTableNames => this.excludedQualifiedTableNames;

		readonly HashSet<string> excludedQualifiedTableNames;

		/// <summary>
		/// Constructs a context with appropriate behavior.
		/// </summary>
		/// <param name="cultureInfo">The floating point culture.</param>
		/// <param name="addNewLines">If the expression is allowed to contain new lines.</param>
		/// <param name="excludedQualifiedTableNames">list with all qualified table names that should not use qualifier.</param>
		/// <param name="autoFormat">if IncludeNewLines are set in the preamble the formatting will used in the output.</param>
		public PrettyPrintContext(CultureInfo cultureInfo, bool addNewLines, IEnumerable<string> excludedQualifiedTableNames = null, bool autoFormat = false)
		{
			this.cultureInfo = cultureInfo;
			this.addNewLines = addNewLines;
			if (excludedQualifiedTableNames != null)
			{
				// Left null when none are given, so readers must handle a null set.
				this.excludedQualifiedTableNames = new HashSet<string>(excludedQualifiedTableNames);
			}
			this.autoFormat = autoFormat;
		}

		/// <summary>
		/// Normal Behavior.
		/// </summary>
		internal static PrettyPrintContext Default
		{
			get
			{
				// Each access builds a new context, since the counters and comment list are per
				// print.
				PrettyPrintContext p = new PrettyPrintContext(CultureInfo.InvariantCulture, true);
				return p;
			}
		}

		/// <summary>
		/// Normal Behavior.
		/// </summary>
		internal static PrettyPrintContext DefaultWithComments
		{
			get
			{
				PrettyPrintContext p = new PrettyPrintContext(CultureInfo.InvariantCulture, true)
				{
					IncludeComments = true
				};

				return p;
			}
		}

		/// <summary>
		/// Normal behavior but with new lines and indents.
		/// </summary>
		internal static PrettyPrintContext DefaultWithAutoFormat
		{
			get
			{
				PrettyPrintContext p = new PrettyPrintContext(CultureInfo.InvariantCulture, true, null, true);
				return p;
			}
		}

		/// <summary>
		/// Invariant Behavior.
		/// </summary>
		internal static PrettyPrintContext Invariant
		{
			get
			{
				return new PrettyPrintContext(CultureInfo.InvariantCulture, false);
			}
		}

		/// <summary>
		/// If comments are going to be included in the output.
		/// </summary>
		internal bool IncludeComments { get; set; }

		/// <summary>
		/// If new lines will be output.
		/// </summary>
		internal bool WillAddNewLines => this.addNewLines;

		/// <summary>
		/// Formats a typed value using the appropriate formatter.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="type">The data type.</param>
		/// <returns>The formatted value.</returns>
		public string FormatValue(object value, DataType type)
		{
			// Primitive types are checked by runtime type first, so the data type is only used for
			// other values.
			if (value is double)
			{
				return this.FormatDouble((double)value);
			}
			if (value is decimal)
			{
				return this.FormatDecimal((decimal)value);
			}
			if (value is int)
			{
				return this.FormatInt((int)value);
			}
			if (value is float)
			{
				return this.FormatFloat((float)value);
			}
			if (value is bool)
			{
				return this.FormatBool((bool)value);
			}
			if (value is long)
			{
				return this.FormatLong((long)value);
			}

			FormatConstantVisitor formatter = new FormatConstantVisitor(value);
			return type.Accept(formatter);
		}

		/// <summary>
		/// Adds new lines to the given output until the line of the given layout is reached.
		/// Comments found on the added lines are inserted.
		/// </summary>
		/// <param name="layout">Layout information to check where new lines are to be added.</param>
		/// <param name="stringBuilder">The string builder the expression is written to.</param>
		/// <returns>if new lines was added.</returns>
		internal bool AddNewLines(ASTLayoutInformation layout, StringBuilder stringBuilder)
		{
			if (layout == null)
			{
				return false;
			}

			int nextLine = layout.Line;
			int nextColumn = layout.Column;
			bool hasAdded = false;
			if (this.addNewLines)
			{
				// Emits line breaks until the output reaches the line before the layout's line,
				// e.g. layout line 4 with 1 line emitted adds 2 breaks.
				while (nextLine - 1 > this.newLinesAdded)
				{
					// Is there a comment with the same line number as the currently empty line


					ASTLayoutInformation comment = this.GetCommentForLine(this.newLinesAdded + 1);

					// If there is a comment on the current empty line insert the comment to fill the line
					if (comment != null)
					{
						InsertComment(comment, stringBuilder);
					}

					stringBuilder.Append("\r\n");
					this.newLinesAdded++;
					hasAdded = true;
				}

				// Indents to the original column only when a break was actually added; columns are
				// 1-based, so column 5 gets 4 spaces.
				if (hasAdded && nextColumn > 1)
				{
					stringBuilder.Append(' ', nextColumn - 1);
				}
			}

			return hasAdded;
		}

		/// <summary>
		/// Ensures that the <paramref name="stringBuilder"/> contains whitespace at the end.
		/// </summary>
		/// <param name="stringBuilder">The string builder.</param>
		internal static void EnsureWhitespace(StringBuilder stringBuilder)
		{
			if (stringBuilder.Length > 0 && !char.IsWhiteSpace(stringBuilder[stringBuilder.Length - 1]))
			{
				stringBuilder.Append(' ');
			}
		}

		/// <summary>
		/// Handles comments that can appear before a statement or a part of a statement.
		/// </summary>
		internal void PreComments(StringBuilder stringBuilder)
		{
			if (!this.addNewLines || !this.IncludeComments || this.Comments == null || this.Comments.Count == 0)
			{
				return;
			}

			// Only comments that start in column 1 on the very next line are emitted here, each
			// taking a whole line.
			while (this.Comments.Count > 0 && this.Comments[0].Line == this.newLinesAdded + 1 && this.Comments[0].Column == 1)
			{
				ASTLayoutInformation comment = this.GetCommentForLine(this.newLinesAdded + 1);
				InsertComment(comment, stringBuilder);
				stringBuilder.Append("\r\n");
				this.newLinesAdded++;
			}
		}

		/// <summary>
		/// Finalizes comments. If any comments are left in the list, and newlines should be printed,
		/// then this will add newlines and put the comments at the end of the expression.
		/// </summary>
		/// <param name="stringBuilder">The string builder to write to.</param>
		internal void FinalizeComments(StringBuilder stringBuilder)
		{
			if (!this.addNewLines || !this.IncludeComments || this.Comments == null || this.Comments.Count == 0)
			{
				return;
			}

			foreach (ASTLayoutInformation comment in this.Comments)
			{
				// Remaining comments are placed on their own source lines; a comment on a line
				// already passed is appended to the current line.
				while (comment.Line - 1 > this.newLinesAdded)
				{
					stringBuilder.Append("\r\n");
					this.newLinesAdded++;
				}

				InsertComment(comment, stringBuilder);
			}

			// Cleared so a later call does not print the same comments twice.
			this.Comments.Clear();
		}

		private static void InsertComment(ASTLayoutInformation comment, StringBuilder stringBuilder)
		{
			// Pad the last line so that the comment starts at its original column
			// (columns start at 1, hence comment.Column - 1)
			int length = LengthOfLastLine(stringBuilder);
			// No padding when the line is already past the column; the comment is then appended
			// directly.
			if (length < comment.Column - 1)
			{
				stringBuilder.Append(' ', comment.Column - 1 - length);
			}

			stringBuilder.Append(comment.Text);
		}

		/// <summary>
		/// Gets the next comment for the specified line. If there isn't a comment one the correct line, returns null.
		/// The returned comment is removed from the comment list after returning it.
		/// </summary>
		private ASTLayoutInformation GetCommentForLine(int lineNumber)
		{
			if (!this.IncludeComments || this.Comments == null || this.Comments.Count == 0)
			{
				return null;
			}

			// Only the head is checked, so comments must be sorted by line for this to find them.
			if (this.Comments[0].Line == lineNumber)
			{
				ASTLayoutInformation returnObject = this.Comments[0];
				this.Comments.RemoveAt(0);
				return returnObject;
			}

			return null;
		}

		private static int LengthOfLastLine(StringBuilder sb)
		{
			int i;
			int lastLineLength;
			// Counts characters back to the last CR or LF; the whole length when there is none.
			for (lastLineLength = 0, i = sb.Length - 1; i >= 0 && sb[i] != '\r' && sb[i] != '\n'; i--)
			{
				lastLineLength++;
			}

			return lastLineLength;
		}

		/// <summary>
		/// Decreases indentation level.
		/// </summary>
		internal void DecreaseIndent()
		{
			this.currentIndentation--;
		}

		/// <summary>
		/// Formats a boolean.
		/// </summary>
		/// <param name="value">The value to format.</param>
		[DoNotUseOutsideAssembly]
		internal virtual string FormatBool(bool value)
		{
			return value.ToString(this.cultureInfo);
		}

		/// <summary>
		/// Formats a decimal so it is ensured that it has a decimal character ('m').
		/// </summary>
		/// <param name="value">The value to format.</param>
		/// <remarks>
		/// <para>
		/// This method is used to ensure that some values are not translated into integer literals,
		/// when only this is possible because of lossy storage in different formats.
		/// </para>
		/// </remarks>
		[DoNotUseOutsideAssembly]
		internal virtual string FormatDecimal(decimal value)
		{
			string ret = value.ToString(this.cultureInfo);
			// The m suffix keeps the literal decimal when reparsed, e.g. 5 prints as "5m".
			return ret + 'm';
		}

		/// <summary>
		/// Formats a double so it is ensured that it has a decimal separator or an exponent.
		/// </summary>
		/// <param name="value">The value to format.</param>
		/// <remarks>
		/// <para>
		/// This method is used to ensure that some values are not translated into integer literals, when only this is possible
		/// because of lossy storage in different formats.
		/// </para>
		/// </remarks>
		[DoNotUseOutsideAssembly]
		internal virtual string FormatDouble(double value)
		{
			// Parsers often don't make any difference between doubles and decimals, so saving an expression and reading
			// it back can make an expression report a decimal type when a double would be more suitable in the expression.
			// The purpose of the following code is to ensure that a double is really a double.
			//
			// Note. Double.ToString with the "R" parameter will format NaN and infinity into the strings "NaN", "Infinity", and "-Infinity".
			string ret = value.ToString("R", this.cultureInfo);

			// Adds ".0" when the round-trip text has neither separator nor exponent, e.g. 3
			// becomes "3.0" while 1E+20 stays; NaN and Infinity also get ".0".
			if (!ret.ContainsOrdinal(this.cultureInfo.NumberFormat.NumberDecimalSeparator) && !ret.ContainsOrdinal("e") && !ret.ContainsOrdinal("E"))
			{
				ret += this.cultureInfo.NumberFormat.NumberDecimalSeparator + "0";
			}

			return ret;
		}

		internal virtual string FormatFloat(float value)
		{
			string ret = value.ToString("R", this.cultureInfo);

			if (!ret.ContainsOrdinal(this.cultureInfo.NumberFormat.NumberDecimalSeparator) && !ret.ContainsOrdinal("e") && !ret.ContainsOrdinal("E"))
			{
				ret += this.cultureInfo.NumberFormat.NumberDecimalSeparator + "0";
			}

			// The f suffix marks a float literal, e.g. 2 becomes "2.0f".
			ret += 'f';
			return ret;
		}

		internal virtual void AppendIdentifier(StringBuilder resultStringBuilder, string identifier, ASTLayoutInformation layout = null)
		{
			// Original source text wins over re-escaping, keeping the user's own quoting.
			string escapedIdentifier = layout?.Text ?? ExpressionUtilities.EscapeIdentifier(identifier);
			this.AppendString(resultStringBuilder, escapedIdentifier);
		}

		internal virtual void AppendValue(StringBuilder resultStringBuilder, object value, DataType dataType, ASTLayoutInformation layout)
		{
			// Use the original text when it is available and new lines are kept
			if (this.WillAddNewLines && layout?.Text != null)
			{
				this.AppendString(resultStringBuilder, layout.Text);
				return;
			}

			// Otherwise format the value.
			string formattedValue = this.FormatValue(value, dataType);

			this.AppendString(resultStringBuilder, formattedValue);
		}

		internal void AppendString(StringBuilder resultStringBuilder, string text)
		{
			resultStringBuilder.Append(text);

			// Increase numbe of new lines if text contains new lines
			this.newLinesAdded += text.Count(c => c == '\n');
		}

		/// <summary>
		/// Formats an integer.
		/// </summary>
		/// <param name="value">The value to format.</param>
		/// <returns>The formatted value.</returns>
		/// <remarks>
		/// This method is used to ensure that integers can be represented as another derived type for example (long).
		/// </remarks>
		[DoNotUseOutsideAssembly]
		internal virtual string FormatInt(int value)
		{
			return value.ToString(this.cultureInfo);
		}

		[DoNotUseOutsideAssembly]
		internal virtual string FormatLong(long value)
		{
			string ret = value.ToString(this.cultureInfo);
			// The l suffix keeps the value a long when reparsed, e.g. 7 becomes "7l".
			return ret + 'l';
		}

		/// <summary>
		/// Increments the indentation level.
		/// </summary>
		internal void IncreaseIndent()
		{
			this.currentIndentation++;
		}

		/// <summary>
		/// Print a new line and indent if auto format is enabled.
		/// </summary>
		internal void NewLineAndIndent(StringBuilder builder, string alternativeString)
		{
			// Without auto format only the alternative string is written, so layout stays on one
			// line.
			if (this.autoFormat == false)
			{
				builder.Append(alternativeString);
				return;
			}
			builder.AppendLine();
			// Two spaces per indentation level; the level is not clamped, and a negative level
			// throws here.
			builder.Append(new string(' ', this.currentIndentation * 2));
		}
		/// <summary>
		/// Print a new line and indent if auto format is enabled.
		/// </summary>
		internal void NewLineAndIndent(StringBuilder builder)
		{
			this.NewLineAndIndent(builder, string.Empty);
		}
	}
}
