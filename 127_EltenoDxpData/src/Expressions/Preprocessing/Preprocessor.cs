/*
 * Expands preprocessor entities in expression text: ${name} references to document, table and
 * column properties, and the $csearch, $esc and $map functions, each replaced by text built from
 * its value. Characters are pulled through NextChar into textBuffer, a replay buffer fed from a
 * stack of readers. A successful parse cuts the entity out of the buffer and pushes a reader that
 * yields the value followed by the lookahead characters consumed past the entity, so values are
 * rescanned and nested entities expand, while a failed parse only rewinds nextCharPos.
 * Identifications on the reader stack detect circular definitions, and problems are collected in
 * Errors rather than thrown. Separately, the constructor tokenizes the raw text into string,
 * property-reference and table-reference parts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Expressions.Preprocessing
{
	/// <summary>
	/// A preprocessor for preprocessed references
	/// </summary>
	internal sealed class Preprocessor : IDisposable
	{
		/// <summary>
		/// Equals the value TextReader.Read returns at end of input; it is stored in textBuffer
		/// like any character, so the end is replayed after a rewind.
		/// </summary>
		private const int EOF = -1;
		/// <summary>
		/// Marks an absent second lookahead character; ReaderWithLookaheadState does not queue it.
		/// </summary>
		private const int NotAvailable = -2;
		/// <summary>
		/// Substituted in place of an expansion refused by Push, either for a cycle or for too many
		/// $csearch or $map expansions.
		/// </summary>
		private const string CircularityErrorText = "???cycle???";
		/// <summary>
		/// Written into a $map format string for a list whose size differs from the first list,
		/// e.g. "???list size=3???".
		/// </summary>
		private const string ListSizeErrorFormatText = "???list size={0}???";
		/// <summary>
		/// A single character written into a $map format string for each list-valued entity;
		/// ApplyFormatString later splits the string on it.
		/// </summary>
		private const string ListElementPlaceHolder = "\u001A";
		private const char ListSeparator = ',';

		private readonly PreprocessorContext context;
		/// <summary>
		/// Every character read so far, including EOF values. Because characters stay here, a
		/// failed parse can rewind by resetting nextCharPos and replay them without reading again.
		/// </summary>
		private readonly List<int> textBuffer = new List<int>(2048);
		/// <summary>
		/// The bottom entry is the input reader; each substitution pushes a reader on top, and the
		/// identifications on the stack form the expansion chain checked for cycles.
		/// </summary>
		private readonly List<ReaderState> stack = new List<ReaderState>(5);
		private readonly PreprocessorVariablesContainer usedVariables = new PreprocessorVariablesContainer();
		/// <summary>
		/// Maps each table name met in $csearch to whether the table existed at that moment.
		/// </summary>
		private readonly Dictionary<string, bool> referencedTables = new Dictionary<string, bool>();
		/// <summary>
		/// Filled instead of throwing; preprocessing goes on with substitute text.
		/// </summary>
		private readonly List<PreprocessorException> errors = new List<PreprocessorException>();

		/// <summary>
		/// Always the top entry of stack.
		/// </summary>
		private ReaderState reader;

		/// <summary>
		/// Set once any $csearch, $esc or $map is expanded.
		/// </summary>
		private bool preprocessorFunctionsFlags;

		/// <summary>
		/// One past the character last consumed: textBuffer[nextCharPos - 1] is the current
		/// character that GetChar and NextChar(out) return.
		/// </summary>
		private int nextCharPos;
		/// <summary>
		/// Shared suffix source for "esc#", "cycle#" and "unknown#" identifications, so each gets a
		/// distinct name and never matches an earlier one as a cycle.
		/// </summary>
		private int counter;
		private int csearchCount;
		/// <summary>
		/// Like csearchCount, checked against a limit of 100 in Push.
		/// </summary>
		private int mapCount;

		private bool disposed;

		internal Preprocessor(string text, PreprocessorContext context)
			: this(new StringReader(text), context)
		{
			// Tokenizing scans the raw text statically, independent of Preprocess and of the
			// context, so ExpressionParts is filled as soon as the object exists.
			Tokenize(text, usedVariables.ExpressionParts);
		}

		private Preprocessor(TextReader reader, PreprocessorContext context)
		{
			this.context = context;
			// The input reader has an empty identification and is never removable, so it stays at
			// the bottom of the stack.
			this.reader = new ReaderState(reader);
			stack.Add(this.reader);
		}

		internal UsedPreprocessorVariables UsedPreprocessorVariables
		{
			// A new object is built on every read from the current containers; variables, tables
			// and the functions flag are recorded as Preprocess runs, so read this afterwards for
			// the full set.
			get { return new UsedPreprocessorVariables(usedVariables, referencedTables, preprocessorFunctionsFlags); }
		}

		internal IList<PreprocessorException> Errors
		{
			get { return errors; }
		}

		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Puts a backslash before each "${", "$map", "$esc" and "$csearch", so Preprocess passes
		/// them through as literal text; "a${b}" becomes "a\${b}" while "$x" is left alone. Text
		/// with no '$' is returned as it is. Only the keyword prefix is compared, so "$mapping" is
		/// escaped too.
		/// </summary>
		internal static string EscapeExpression(string expression)
		{
			int i = expression.IndexOfOrdinal('$');
			if (i == -1)
			{
				return expression;
			}

			var sb = new StringBuilder(expression.Length + 10);
			sb.Append(expression.Substring(0, i));
			for (int c = i; c < expression.Length; c++)
			{
				// A '$' in the last position cannot start any construct and is copied; the c ==
				// Length - 1 test also keeps expression[c + 1] within range.
				if (expression[c] != '$' || c == expression.Length - 1)
				{
					sb.Append(expression[c]);
				}
				else if (expression[c + 1] == '{')
				{
					sb.Append("\\${");
					c++;
				}
				else if (Match("map", expression, c + 1))
				{
					sb.Append("\\$map");
					// c lands on the last keyword character, and the loop's own c++ steps past it.
					c += 3;
				}
				else if (Match("esc", expression, c + 1))
				{
					sb.Append("\\$esc");
					c += 3;
				}
				else if (Match("csearch", expression, c + 1))
				{
					sb.Append("\\$csearch");
					c += 7;
				}
				else
				{
					sb.Append(expression[c]);
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Reverses EscapeExpression: "\${", "\$map", "\$esc" and "\$csearch" lose their backslash,
		/// so "a\${b}" becomes "a${b}". Any other "\$" is kept, and a backslash not followed by '$'
		/// is copied unchanged.
		/// </summary>
		internal static string UnescapeExpression(string expression)
		{
			int i = expression.IndexOf(@"\$", StringComparison.Ordinal);
			if (i == -1)
			{
				return expression;
			}

			var sb = new StringBuilder(expression.Length);
			sb.Append(expression.Substring(0, i));
			for (int c = i; c < expression.Length; c++)
			{
				// The c + 2 bound requires a character after "\$"; a "\$" that ends the text falls
				// to the else branch and is copied one character at a time.
				if (expression[c] == '\\' && c + 2 < expression.Length && expression[c + 1] == '$')
				{
					if (expression[c + 2] == '{')
					{
						sb.Append("${");
						c += 2;
					}
					else if (Match("map", expression, c + 2))
					{
						sb.Append("$map");
						c += 4;
					}
					else if (Match("esc", expression, c + 2))
					{
						sb.Append("$esc");
						c += 4;
					}
					else if (Match("csearch", expression, c + 2))
					{
						sb.Append("$csearch");
						c += 8;
					}
					else
					{
						// Both characters are kept and c moves onto the '$', so the character
						// after it is examined normally in the next round; "\$x" stays "\$x".
						sb.Append(@"\$");
						c++;
					}
				}
				else
				{
					sb.Append(expression[c]);
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Builds the preprocessor variable name for a property of the given class; any class other
		/// than Column or Table is treated as a document property, and tableName and columnName are
		/// used only where the class needs them. For a list-valued property the name is then
		/// inserted into listValuePropertyFormatting through Localization.FormatInvariant.
		/// </summary>
		internal static string CreateExpression(IDataProperty dataProperty, DataPropertyClass propertyClass, string tableName, string columnName, string listValuePropertyFormatting)
		{
			string expression;
			switch (propertyClass)
			{
				case DataPropertyClass.Column:
					expression = ExpressionUtilities.CreatePreprocessorVariableForColumnProperty(tableName, columnName, dataProperty.Name);
					break;
				case DataPropertyClass.Table:
					expression = ExpressionUtilities.CreatePreprocessorVariableNameForTableProperty(tableName, dataProperty.Name);
					break;
				default:
					expression = ExpressionUtilities.CreatePreprocessorVariableNameForDocumentProperty(dataProperty.Name);
					break;
			}
			if (dataProperty.IsListValued)
			{
				expression = Localization.FormatInvariant(listValuePropertyFormatting, expression);
			}
			return expression;
		}

		/// <summary>
		/// Pulls characters through GetChar until EOF; entities are expanded inside GetChar, so the
		/// builder only receives substituted text.
		/// </summary>
		internal string Preprocess()
		{
			var textBuilder = new StringBuilder(2048);
			// After a backslash the next character is read raw through NextChar, so "\$" keeps the
			// '$' from starting an entity while the backslash stays in the output. A second
			// backslash read this way escapes the character after it in turn.
			for (int ch = GetChar(false); ch != EOF; ch = GetChar(ch == '\\'))
			{
				textBuilder.Append(AsChar(ch));
			}

			return textBuilder.ToString();
		}

		internal bool IsPreprocessorEntitiesUsed()
		{
			return preprocessorFunctionsFlags || usedVariables.HasVariables();
		}

		internal bool IsPreprocessorVariablesUsed()
		{
			return usedVariables.HasVariables();
		}

		internal bool IsPreprocessorFunctionsUsed()
		{
			return preprocessorFunctionsFlags;
		}

		/// <summary>
		/// Splits the raw text into parts without resolving anything. A well-formed ${...} chain,
		/// including .{...} qualifiers, becomes a property-reference part, the table name inside
		/// $csearch(...) becomes a table-reference part, and the text between them becomes string
		/// parts; for "a${x}b" the parts are "a", "${x}" and "b". A backslash makes the scan skip
		/// the next character.
		/// </summary>
		private static void Tokenize(string text, List<PreprocessedPart> parts)
		{
			var lastIdx = 0;

			// Note that expressions as $csearch(), $map() or ${...} may contain separate strings. Therefore, let each string token refer directly to the
			// full text.
			for (var i = 0; i < text.Length; i++)
			{
				char c = text[i];
				switch (c)
				{
					case '$':
						int variableEndIdx;
						if (TryParseVariable(text, i + 1, out variableEndIdx))
						{
							if (lastIdx < i)
								parts.Add(new PreprocessedStringPart(text.Substring(lastIdx, i - lastIdx))); // token between (if any)

							// lastIdx moves past the closing '}', so the next string part starts
							// after the reference.
							lastIdx = variableEndIdx + 1;
							parts.Add(new PreprocessedPropertyReferencePart(text.Substring(i, lastIdx - i)));
						}
						else if (Match("csearch", text, i + 1))
						{
							// i + 8 is just past "$csearch"; TokenizeColumnSearch moves lastIdx
							// when it emits a table part.
							TokenizeColumnSearch(text, i + 8, out variableEndIdx, parts, ref lastIdx);
						}

						// i moves on failure too: when '$' is not followed by '{', variableEndIdx
						// is i + 1, so that character is skipped by the loop's i++. An unclosed
						// "${" sets it to the last index and ends the scan, and the rest becomes
						// trailing text.
						i = variableEndIdx;
						break;
					case '\\':
						i++; // Skip
						break;
				}
			}

			if (lastIdx < text.Length)
				parts.Add(new PreprocessedStringPart(text.Substring(lastIdx))); // trailing characters (if any).
		}

		/// <summary>
		/// Recognizes "{name}" optionally followed by repeated ".{name}", with endIdx set to the
		/// last '}' that belongs to the chain. For "${t}.{c}" it ends at the final '}'; for
		/// "${a}.x" it ends at the '}' of a, because the '.' is not followed by a valid name.
		/// </summary>
		private static bool TryParseVariable(string text, int startIdx, out int endIdx)
		{
			if (!TryParseName(text, startIdx, out endIdx))
			{
				return false; // Variable name missing.
			}

			int prevEndIdx;
			int newStartIdx;
			do
			{
				newStartIdx = endIdx + 1;
				if ((newStartIdx >= text.Length) || (text[newStartIdx] != '.'))
				{
					return true;
				}
				prevEndIdx = endIdx;
			} while (TryParseName(text, newStartIdx + 1, out endIdx));

			// The failed TryParseName overwrote endIdx, so fall back to the end of the previous
			// good name.
			endIdx = prevEndIdx;
			return true;
		}

		/// <summary>
		/// Only the table-name argument becomes its own part: the text since plainTextStartIdx is
		/// emitted as a string part first, and the rest of the call is left to the following string
		/// part. Whitespace is allowed before '(' and before the name. Without '(' endIdx is the
		/// first non-space index; when the name does not parse, endIdx is what the identifier
		/// parser reported and no part is added.
		/// </summary>
		private static void TokenizeColumnSearch(string text, int startIdx, out int endIdx, List<PreprocessedPart> parts, ref int plainTextStartIdx)
		{
			var idx = startIdx;
			SkipWhitespace(text, ref idx);
			if (idx < text.Length && text[idx] == '(')
			{
				idx++;
				SkipWhitespace(text, ref idx);
				if (idx >= text.Length)
				{
					endIdx = idx;
					return;
				}

				// Data table name
				bool escaped;
				if (text[idx] == '[')
				{
					if (TryParseEscapedIdentifier(text, idx, out endIdx))
					{
						escaped = true;
					}
					else
					{
						return;
					}
				}
				else
				{
					if (TryParseUnescapedIdentifier(text, idx, out endIdx))
					{
						escaped = false;
					}
					else
					{
						return;
					}
				}

				if (plainTextStartIdx < idx)
					parts.Add(new PreprocessedStringPart(text.Substring(plainTextStartIdx, idx - plainTextStartIdx))); // Plain text (if any)

				plainTextStartIdx = endIdx + 1;
				string name = text.Substring(idx, plainTextStartIdx - idx);
				// Bracketed names are stored unescaped and flagged as escaped.
				parts.Add(new PreprocessorDataTableReferencePart(escaped ? ExpressionUtilities.UnescapeIdentifier(name) : name, escaped));
			}
			else
			{
				endIdx = idx;
			}
		}

		/// <summary>
		/// Expects '{' at startIdx and finds the closing '}', skipping any character preceded by a
		/// backslash, so "{a\}b}" is one name ending at the last '}'. On failure endIdx is startIdx
		/// when there is no '{', or the last index when the text ends first.
		/// </summary>
		private static bool TryParseName(string text, int startIdx, out int endIdx)
		{
			if (startIdx == text.Length)
			{
				// The input string was an empty string.
				endIdx = text.Length - 1;
				return false;
			}

			if (text[startIdx] != '{')
			{
				endIdx = startIdx;
				return false;
			}

			for (int i = startIdx + 1; i < text.Length; i++)
			{
				char c = text[i];
				switch (c)
				{
					case '\\':
						// The next character is quoted.
						i++;
						break;
					case '}':
						// End of variable name.
						endIdx = i;
						return true;
				}
			}

			// The name was not properly ended.
			endIdx = text.Length - 1;
			return false;
		}

		/// <summary>
		/// Parses a bracketed identifier in which "]]" stands for a literal ']', with endIdx at the
		/// closing ']'. Trace "[a]]b]": the scan stops at index 2, index 3 is another ']' so it is
		/// doubled, the scan resumes and stops at 5, and index 6 is past the end, so endIdx is 5.
		/// Text ending inside the brackets fails with endIdx at the last index.
		/// </summary>
		private static bool TryParseEscapedIdentifier(string text, int startIdx, out int endIdx)
		{
			if (startIdx == text.Length)
			{
				// The input string was empty.
				endIdx = text.Length - 1;
				return false;
			}

			if (text[startIdx] != '[')
			{
				endIdx = startIdx;
				return false;
			}

			int i = startIdx + 1;
			while (i < text.Length && text[i] != ']')
			{
				i++;
			}
			while (true)
			{
				if (i == text.Length)
				{
					// Identifier not complete.
					endIdx = text.Length - 1;
					return false;
				}

				i++;
				if (i == text.Length || text[i] != ']')
				{
					endIdx = i - 1;
					return true;
				}

				i++;
				while (i < text.Length && text[i] != ']')
				{
					i++;
				}
			}
		}

		/// <summary>
		/// A plain identifier is a letter followed by letters or digits, and endIdx is its last
		/// character: "Tab1," parsed from 0 gives 3. Underscores and other symbols end it.
		/// </summary>
		private static bool TryParseUnescapedIdentifier(string text, int startIdx, out int endIdx)
		{
			if (startIdx == text.Length)
			{
				// The string was empty string.
				endIdx = text.Length - 1;
				return false;
			}

			if (!char.IsLetter(text[startIdx]))
			{
				endIdx = startIdx;
				return false;
			}

			int i = startIdx + 1;
			while (i < text.Length && char.IsLetterOrDigit(text[i]))
			{
				i++;
			}

			endIdx = i - 1;
			return true;
		}

		private static void SkipWhitespace(string text, ref int idx)
		{
			while (idx < text.Length && char.IsWhiteSpace(text[idx]))
			{
				idx++;
			}
		}

		/// <summary>
		/// Builds the error for an entity that reappears in its own expansion chain. The path lists
		/// the chain in stack order followed by the entity, so path [B] with entity A gives "A has
		/// a circular definition via B,A". The invariant text becomes the exception message and the
		/// resource text the user message.
		/// </summary>
		private static PreprocessorException CreateCircularPreprocessorException(string entity, IList<string> path)
		{
			var stringPath = new StringBuilder(20 * path.Count + 50);

			bool first = true;
			foreach (var name in path)
			{
				if (first)
				{
					first = false;
				}
				else
				{
					stringPath.Append(',');
				}
				stringPath.Append(name);
			}
			if (!first)
			{
				stringPath.Append(',');
			}
			stringPath.Append(entity);

			string sp = stringPath.ToString();

			// These non-localized messages are appended to the beginning of the localized one.
			var shortMsg = Localization.FormatInvariant("{0} has a circular definition via {1}", entity, sp);
			var localizedMessage = Localization.FormatInvariant(Resources.CircularDefinitionInPreprocessor, entity, sp);
			return new PreprocessorException(shortMsg).SetUserMessage(localizedMessage, true);
		}

		private static PreprocessorException CreateIllegalPreprocessorVariableException(string sourceProperty, string name)
		{
			// A non-empty source property prefixes the message, followed by the display separator.
			var msg = ((!string.IsNullOrEmpty(sourceProperty) ? sourceProperty + Resources.ColonWithSpaceStringForDisplay : string.Empty)
							 + name + " is not a correct preprocessor variable.");
			return new PreprocessorException(msg);
		}

		/// <summary>
		/// Used for undefined properties, tables and columns met inside ${...}; errorVariable is
		/// the raw entity text shown in the non-localized message.
		/// </summary>
		private static PreprocessorException CreateUndefinedPreprocessorEntityException(string name, string errorVariable, string sourceProperty)
		{
			string nameForErrorVariable = name;
			if (!string.IsNullOrEmpty(sourceProperty))
			{
				nameForErrorVariable = sourceProperty + Resources.ColonWithSpaceStringForDisplay + name;
			}

			// These non-localized messages are appended to the beginning of the localized one.
			var nonLocalizedMessage = nameForErrorVariable + " is undefined in " + errorVariable;

			var localizedMessage = Localization.Format(Resources.Expression_UndefinedPreprocessorEntity, nameForErrorVariable);
			return new PreprocessorException(nonLocalizedMessage).SetUserMessage(localizedMessage, true);
		}

		/// <summary>
		/// Used by $csearch; a name written in brackets is shown in escaped form again through
		/// EscapeIdentifier.
		/// </summary>
		private static PreprocessorException CreateUndefinedPreprocessorEntityException(string tableName, bool escaped, string sourceProperty)
		{
			string nameForErrorVariable = escaped ? ExpressionUtilities.EscapeIdentifier(tableName) : tableName;

			// These non-localized messages are appended to the beginning of the localized one.
			var nonLocalizedMessage = (!string.IsNullOrEmpty(sourceProperty)
										? sourceProperty + Resources.ColonWithSpaceStringForDisplay
										: string.Empty) + "The table " + nameForErrorVariable + " could not be found";

			var localizedMessage = Localization.Format(Resources.Expression_TableNotFound, nameForErrorVariable);

			return new PreprocessorException(nonLocalizedMessage).SetUserMessage(localizedMessage, true);
		}

		/// <summary>
		/// First undoes EscapeExpression, then drops each remaining backslash and keeps the
		/// character after it, so "a\.b" yields "a.b" and "a\\b" yields "a\b". A backslash at the
		/// very end is kept.
		/// </summary>
		private static string UnescapeName(string name)
		{
			// name must be properly quoted at this point.
			string s = UnescapeExpression(name);
			int i = s.IndexOfOrdinal('\\');
			if (i == -1)
			{
				return s;
			}

			var sb = new StringBuilder(s.Length);
			sb.Append(s.Substring(0, i));
			for (int c = i; c < s.Length; c++)
			{
				if (s[c] == '\\' && c < s.Length - 1)
				{
					sb.Append(s[++c]);
				}
				else
				{
					sb.Append(s[c]);
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Binary and Undefined values are not written as literals; callers emit a property
		/// function call instead, such as DocumentProperty("name").
		/// </summary>
		private static bool UseVariableSubstitution(IDataProperty variableValue)
		{
			return !Equals(variableValue.DataType, DataType.Binary) && !Equals(variableValue.DataType, DataType.Undefined);
		}

		/// <summary>
		/// EOF becomes a space so it can be handled as a char; callers that must detect the end
		/// test the int value, since the result equals a real space.
		/// </summary>
		private static char AsChar(int ch)
		{
			return ch == EOF ? ' ' : Convert.ToChar(ch);
		}

		/// <summary>
		/// Renders a value as literal expression text in invariant culture: double 3 gives "3.0"
		/// while 1.5 and 1E+20 stay, float 2.5 gives "2.5f", long 7 gives "7L", currency gets an
		/// 'm' suffix, and date and time types use the type's invariant formatter. A list becomes
		/// its elements' images joined by ','. The CLR type is tested before the data type, and
		/// anything else falls back to ToString.
		/// </summary>
		private static string ImageOf(object obj, DataType type)
		{
			if (obj is double)
			{
				string str = ((double)obj).ToString(CultureInfo.InvariantCulture);
				if (!str.ContainsOrdinal(".") && !str.ContainsOrdinal("e") && !str.ContainsOrdinal("E"))
				{
					// When formatting a 'whole' number, add ".0" to the result.
					str += ".0";
				}
				return str;
			}
			if (obj is float)
			{
				return ((float)obj).ToString(CultureInfo.InvariantCulture) + "f";
			}
			if (obj is long)
			{
				return ((long)obj).ToString(CultureInfo.InvariantCulture) + "L";
			}

			var ilistValue = obj as IList;
			if (ilistValue != null)
			{
				var valueList = new StringBuilder(1024);
				bool first = true;
				foreach (var element in ilistValue)
				{
					if (first)
					{
						first = false;
					}
					else
					{
						valueList.Append(ListSeparator);
					}
					valueList.Append(ImageOf(element, type));
				}
				return valueList.ToString();
			}

			if (Equals(type, DataType.Currency))
			{
				return (type.InvariantFormatter.Format(obj) + 'm');
			}
			if (Equals(type, DataType.Date) || Equals(type, DataType.Time) || Equals(type, DataType.DateTime) || Equals(type, DataType.TimeSpan))
			{
				return type.InvariantFormatter.Format(obj);
			}

			// Types not listed above: integer, boolean, string.
			return obj.ToString();
		}

		/// <summary>
		/// Expands a $map format string whose placeholders appear in the same order as
		/// listValuedProperties. The string is split on the placeholder, and for each index up to
		/// the longest list the pieces are interleaved with the images of that index's elements, a
		/// shorter list giving empty text. For "x&lt;placeholder&gt;y" and the list [1, 2] the
		/// result is "x1y" and "x2y". Null means there were no lists, and the caller then uses the
		/// format string as it is.
		/// </summary>
		private static IList<string> ApplyFormatString(string formatString, List<IList> listValuedProperties, List<DataType> listValuedPropertiesTypes)
		{
			if (listValuedProperties.Count == 0)
			{
				return null;
			}

			int size = 0;
			foreach (var list in listValuedProperties)
			{
				if (size < list.Count)
				{
					size = list.Count;
				}
			}

			var parameters = formatString.Split(ListElementPlaceHolder[0]);
			var result = new List<string>(size);
			for (int i = 0; i < size; i++)
			{
				var element = new StringBuilder(1024);
				for (int j = 0; j < listValuedProperties.Count; j++)
				{
					var list = listValuedProperties[j];
					var type = listValuedPropertiesTypes[j];

					string parameter = (i < list.Count) ? ImageOf(list[i], type) : string.Empty;
					element.Append(parameters[j]).Append(parameter);
				}
				// Appends the text after the last placeholder; the split yields one more piece
				// than there are placeholders.
				if (listValuedProperties.Count < parameters.Length)
				{
					element.Append(parameters[listValuedProperties.Count]);
				}

				result.Add(element.ToString());
			}

			return result;
		}

		/// <summary>
		/// Ordinal, case-sensitive comparison of stringToMatch with str at startIndex; it returns
		/// false instead of indexing past the end.
		/// </summary>
		private static bool Match(string stringToMatch, string str, int startIndex)
		{
			if ((startIndex + stringToMatch.Length) > str.Length)
			{
				return false;
			}

			for (int i = 0; i < stringToMatch.Length; i++)
			{
				if (str[startIndex + i] != stringToMatch[i])
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Parses one entity at the current position and, if found, substitutes its image into the
		/// stream; a null value substitutes empty text. Callers loop on this until it fails, so a
		/// value that itself starts with an entity is expanded in turn.
		/// </summary>
		private bool TryParsePreprocessorEntity()
		{
			string entityName;
			DataType entityType;
			object entityValue;
			int entityStartIdx;
			int lastChar1;
			int lastChar2;
			if (TryParsePreprocessorEntity(out entityName, out entityType, out entityValue, out entityStartIdx, out lastChar1, out lastChar2))
			{
				// State found.
				string substitutionStr = entityValue == null ? string.Empty : ImageOf(entityValue, entityType);
				DoVariableSubstitution(substitutionStr, lastChar1, lastChar2, entityName, entityStartIdx);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Consumes one character and tries to parse an entity starting with it. On success it
		/// returns the value, type, the identification used for cycle detection, the buffer index
		/// of the '$', and up to two characters read past the entity that must be replayed after
		/// the value. On failure nextCharPos is reset to just after the first character, so that
		/// character counts as consumed and everything after it is re-read from textBuffer.
		/// </summary>
		private bool TryParsePreprocessorEntity(out string entityName, out DataType entityType, out object entityValue, out int substitutionStartIdx, out int lastChar1, out int lastChar2)
		{
			var ch = AsChar(NextChar());
			// startIdx is one past the first character, so a '$' sits at startIdx - 1, where
			// substitution starts.
			int startIdx = nextCharPos;

			while (ch == '$')
			{
				int nextChar;
				var nextCh = AsChar(nextChar = NextChar());
				switch (nextCh)
				{
					case '{':
						{
							List<string> qualifiedName = new List<string>(3);
							int endQualifiedNamePos;
							// TryParseName stops with nextChar holding the '}', and nextCharPos
							// just past it.
							var name = TryParseName(out nextChar);
							if (name == null)
							{
								// Ill-formed text e.g. no closing }.
								nextCharPos = startIdx;
								entityName = null;
								entityType = null;
								entityValue = null;
								lastChar1 = nextChar;
								lastChar2 = NotAvailable;
								substitutionStartIdx = EOF;
								return false;
							}
							// Kept so GetText(startIdx - 1, endQualifiedNamePos) yields the entity
							// text from '$' through the last '}'.
							endQualifiedNamePos = nextCharPos;
							qualifiedName.Add(UnescapeName(name.ToString()));

							int lc;
							// Reads past the last name: a character other than '.' ends the chain
							// with lc NotAvailable, and a '.' not followed by '{' ends it with
							// both characters kept as lookahead. For "${a}.b" nextChar is '.' and
							// lc is 'b', so ".b" follows the substituted value.
							while (true)
							{
								lc = NotAvailable;
								nextChar = NextChar();
								ch = AsChar(nextChar);
								if (ch != '.')
								{
									break;
								}

								lc = NextChar();
								ch = AsChar(lc);
								if (ch != '{')
								{
									break;
								}

								// More qualified names will follow.
								name = TryParseName(out nextChar);
								if (name == null)
								{
									nextCharPos = startIdx;
									entityName = null;
									entityType = null;
									entityValue = null;
									lastChar1 = nextChar;
									lastChar2 = NotAvailable;
									substitutionStartIdx = EOF;
									return false;
								}
								endQualifiedNamePos = nextCharPos;
								qualifiedName.Add(UnescapeName(name.ToString()));
							}

							foreach (var element in qualifiedName)
							{
								if (string.IsNullOrEmpty(element))
								{
									// Illegal state: an empty qualified name element is found, e.g. ${}, ${.}, etc.
									var inputStr = GetText(startIdx - 1, endQualifiedNamePos);
									errors.Add(CreateIllegalPreprocessorVariableException(inputStr, reader.Identification));
									nextCharPos = startIdx;
									entityName = null;
									entityType = null;
									entityValue = null;
									lastChar1 = nextChar;
									lastChar2 = lc;
									substitutionStartIdx = EOF;
									return false;
								}
							}

							int qualifiedElementsCount = qualifiedName.Count;
							switch (qualifiedElementsCount)
							{
								case 1:
									{
										string propertyName = qualifiedName[0];

										// Look for document property with the specified name.
										IDataProperty property;
										// A single name is a document property; the registry
										// decides whether the name exists, and the value comes
										// from the property found.
										if ((context == null)
											 || (context.Properties == null)
											 || (!context.Properties.TryGetProperty(DataPropertyClass.Analysis, propertyName, out property)))
										{
											// No such document property, so return the undefined variable text for context and an error message.
											usedVariables.AddDocumentVariable(propertyName);

											// Undefined entities still return true: the context's
											// undefined text is substituted under the raw entity
											// text as identification, so the surrounding text
											// keeps its shape while the error is recorded.
											entityName = GetText(startIdx - 1, endQualifiedNamePos);
											errors.Add(CreateUndefinedPreprocessorEntityException(propertyName, entityName, reader.Identification));
											entityValue = context.UndefinedVariableText;
											entityType = DataType.String;
											lastChar1 = nextChar;
											lastChar2 = lc;
											substitutionStartIdx = startIdx - 1;
											return true;
										}
										else
										{
											usedVariables.AddDocumentVariable(property.Name);
											// Either use variable substitution (i.e. "assigning" value and type of this expression) or construct the appropriate preprocessor variable name.
											if (UseVariableSubstitution(property))
											{
												entityValue = property.Value;
												entityType = property.DataType;
											}
											else
											{
												entityValue = "DocumentProperty(\"" + propertyName + "\")";
												entityType = DataType.String;
											}
										}
										// This generated name is the identification pushed on the
										// reader stack, so a property whose value expands back
										// into itself is found as a cycle.
										entityName = ExpressionUtilities.CreatePreprocessorVariableNameForDocumentProperty(propertyName);

										// Signal TRUE and return state. This simulate the character after "${...}" to be the value of the expression after evaluation.
										lastChar1 = nextChar;
										lastChar2 = lc;
										substitutionStartIdx = startIdx - 1;
										// Found.
										return true;
									}
								case 2:
									{
										string tableName = qualifiedName[0];
										string propertyName = qualifiedName[1];

										// Look for table property with the specified name.
										IDataProperty property;
										if ((context == null)
											 || (context.Properties == null)
											 || (!context.Properties.TryGetProperty(DataPropertyClass.Table, propertyName, out property)))
										{
											// No such table property, so return the undefined variable text for context and an error message.
											usedVariables.AddTableVariable(propertyName, tableName);

											entityName = GetText(startIdx - 1, endQualifiedNamePos);
											errors.Add(CreateUndefinedPreprocessorEntityException(propertyName, entityName, reader.Identification));
											entityValue = context.UndefinedVariableText;
											entityType = DataType.String;
											lastChar1 = nextChar;
											lastChar2 = lc;
											substitutionStartIdx = startIdx - 1;
											return true;
										}
										else
										{
											// Now, check to see if the table that is refered to in the preprocessing already exists.
											IDataTable table = context.LookupTable(tableName);
											if (table == null)
											{
												// Table by that name does not exist.
												usedVariables.AddTableVariable(property.Name, tableName);

												entityName = GetText(startIdx - 1, endQualifiedNamePos);
												errors.Add(CreateUndefinedPreprocessorEntityException(tableName, entityName, reader.Identification));
												entityValue = context.UndefinedVariableText;
												entityType = DataType.String;
												// Signal TRUE and return state. This simulate the character after "${...}" to be the value of the expression after evaluation.
												lastChar1 = nextChar;
												lastChar2 = lc;
												substitutionStartIdx = startIdx - 1;
												// Found.
												return true;
											}

											// Fetch column properties from column itself (if existing) or "manually" from table.
											IDataPropertyContainer propObj = (table as IDataPropertyContainer) ?? table.PropertyRegistry.GetStandardProperties();

											usedVariables.AddTableVariable(property.Name, tableName);
											// Either use variable substitution (i.e. "assigning" value and type of this expression) or construct the appropriate preprocessor variable name.
											if (UseVariableSubstitution(property))
											{
												entityValue = (propObj != null) ? propObj.GetProperty(propertyName) : property.Value;
												entityType = property.DataType;
											}
											else
											{
												entityValue = "DataTableProperty(\"" + propertyName + "\")";
												entityType = DataType.String;
											}
										}
										entityName = ExpressionUtilities.CreatePreprocessorVariableNameForTableProperty(tableName, propertyName);

										// Signal TRUE and return state. This simulate the character after "${...}" to be the value of the expression after evaluation.
										lastChar1 = nextChar;
										lastChar2 = lc;
										substitutionStartIdx = startIdx - 1;
										// Found.
										return true;
									}
								case 3:
									{
										string tableName = qualifiedName[0];
										string columnName = qualifiedName[1];
										string propertyName = qualifiedName[2];

										// Look for column property with the specified name.
										IDataProperty property;
										if ((context == null)
											 || (context.Properties == null)
											 || (!context.Properties.TryGetProperty(DataPropertyClass.Column, propertyName, out property)))
										{
											// No such column property, so return the undefined variable text for context and an error message.
											usedVariables.AddColumnVariable(propertyName, new QualifiedName(columnName, tableName));

											entityName = GetText(startIdx - 1, endQualifiedNamePos);
											errors.Add(CreateUndefinedPreprocessorEntityException(propertyName, entityName, reader.Identification));
											entityValue = context.UndefinedVariableText;
											entityType = DataType.String;
											lastChar1 = nextChar;
											lastChar2 = lc;
											substitutionStartIdx = startIdx - 1;
											return true;
										}
										else
										{
											// Now, check to see if the table that is refered to in the preprocessing already exists.
											IDataTable table = context.LookupTable(tableName);
											if (table == null)
											{
												// Table by that name does not exist.
												usedVariables.AddColumnVariable(property.Name, new QualifiedName(columnName, tableName));

												entityName = GetText(startIdx - 1, endQualifiedNamePos);
												errors.Add(CreateUndefinedPreprocessorEntityException(tableName, entityName, reader.Identification));
												entityValue = context.UndefinedVariableText;
												entityType = DataType.String;
												// Signal TRUE and return state. This simulate the character after "${...}" to be the value of the expression after evaluation.
												lastChar1 = nextChar;
												lastChar2 = lc;
												substitutionStartIdx = startIdx - 1;
												// Found.
												return true;
											}

											// Fetch column properties from column itself or "manually" from table.
											// Check to see if the column that is refered to in the preprocessing already exists.
											IDataPropertyContainer propObj;
											IDataColumn column;
											// A missing column is reported by its name, and the
											// variable is recorded under the found table's Name
											// rather than the tableName as written.
											if (table.TryGetColumn(columnName, out column))
											{
												propObj = (column as IDataPropertyContainer) ?? column.Properties;
											}
											else
											{
												// Column by that name does not exist (anymore).
												usedVariables.AddColumnVariable(property.Name, new QualifiedName(columnName, table.Name));

												entityName = GetText(startIdx - 1, endQualifiedNamePos);
												errors.Add(CreateUndefinedPreprocessorEntityException(columnName, entityName, reader.Identification));
												entityValue = context.UndefinedVariableText;
												entityType = DataType.String;
												// Signal TRUE and return state. This simulate the character after "${...}" to be the value of the expression after evaluation.
												lastChar1 = nextChar;
												lastChar2 = lc;
												substitutionStartIdx = startIdx - 1;
												// Found.
												return true;
											}

											usedVariables.AddColumnVariable(property.Name, new QualifiedName(columnName, table.Name));
											// Either use variable substitution (i.e. "assigning" value and type of this expression) or construct the appropriate preprocessor variable name.
											if (UseVariableSubstitution(property))
											{
												entityValue = propObj != null ? propObj.GetProperty(propertyName) : property.Value;
												entityType = property.DataType;
											}
											else
											{
												// The column name is escaped because it is embedded
												// in expression text; the property name goes in
												// double quotes.
												entityValue = "ColumnProperty(" + ExpressionUtilities.EscapeIdentifier(columnName) + ",\"" + propertyName + "\")";
												entityType = DataType.String;
											}
										}
										entityName = ExpressionUtilities.CreatePreprocessorVariableForColumnProperty(tableName, columnName, propertyName);

										// Signal TRUE and return state. This simulate the character after "${...}" to be the value of the expression after evaluation.
										lastChar1 = nextChar;
										lastChar2 = lc;
										substitutionStartIdx = startIdx - 1;
										// Found.
										return true;
									}
								default:
									{
										// qualifiedElementsCount == 0 || qualifiedElementsCount > 3

										// Illegal state: there are no qualified name element at all, e.g. ${} or more elements than to '.' between, e.g. ${first.second.third.fourth}
										var inputStr = GetText(startIdx - 1, endQualifiedNamePos);
										errors.Add(CreateIllegalPreprocessorVariableException(inputStr, reader.Identification));
										nextCharPos = startIdx;
										entityName = null;
										entityType = null;
										entityValue = null;
										lastChar1 = nextChar;
										lastChar2 = lc;
										substitutionStartIdx = EOF;
										return false;
									}
							}
						}
					// '$c' may start $csearch; the rest is checked in TryParseColumnSearch. Its
					// list of column names becomes the value, rendered comma-separated by ImageOf.
					case 'c':
						{
							IList<string> matches = TryParseColumnSearch(out nextChar);
							if (matches != null)
							{
								entityValue = matches;
								entityType = DataType.String;
								// Each call gets its own identification, such as "csearch#0", so
								// two calls never look circular; the count is also limited in
								// Push.
								entityName = "csearch#" + csearchCount++;
								lastChar1 = nextChar;
								lastChar2 = NotAvailable;
								substitutionStartIdx = startIdx - 1;
								preprocessorFunctionsFlags = true;
								return true;
							}
							nextCharPos = startIdx;
							entityName = null;
							entityType = null;
							entityValue = null;
							lastChar1 = nextChar;
							lastChar2 = NotAvailable;
							substitutionStartIdx = EOF;
							return false;
						}
					// '$e' may start $esc; its value is a list of escaped strings.
					case 'e':
						{
							IList<string> result = TryParseEscape(out nextChar);
							if (result != null)
							{
								entityValue = result;
								entityType = DataType.String;
								entityName = "esc#" + counter++;
								lastChar1 = nextChar;
								lastChar2 = NotAvailable;
								substitutionStartIdx = startIdx - 1;
								preprocessorFunctionsFlags = true;
								return true;
							}
							nextCharPos = startIdx;
							entityName = null;
							entityType = null;
							entityValue = null;
							lastChar1 = nextChar;
							lastChar2 = NotAvailable;
							substitutionStartIdx = EOF;
							return false;
						}
					// '$m' may start $map; its value is the already joined string.
					case 'm':
						{
							string result = TryParseMap(out nextChar);
							if (result != null)
							{
								entityValue = result;
								entityType = DataType.String;
								entityName = "map#" + mapCount++;
								lastChar1 = nextChar;
								lastChar2 = NotAvailable;
								substitutionStartIdx = startIdx - 1;
								preprocessorFunctionsFlags = true;
								return true;
							}
							nextCharPos = startIdx;
							entityName = null;
							entityType = null;
							entityValue = null;
							lastChar1 = nextChar;
							lastChar2 = NotAvailable;
							substitutionStartIdx = EOF;
							return false;
						}
					// '$' followed by anything else is ordinary text; lastChar1 is the '$' itself.
					default:
						{
							nextCharPos = startIdx;
							entityName = null;
							entityType = null;
							entityValue = null;
							lastChar1 = ch;
							lastChar2 = NotAvailable;
							substitutionStartIdx = EOF;
							return false;
						}
				}
			}

			// The first character was not '$', so it is consumed as ordinary text.
			nextCharPos = startIdx;
			entityName = null;
			entityType = null;
			entityValue = null;
			lastChar1 = ch;
			lastChar2 = NotAvailable;
			substitutionStartIdx = EOF;
			return false;
		}

		/// <summary>
		/// Collects the characters after '{' up to the closing '}', keeping each backslash together
		/// with the character it escapes, so "\}" does not end the name; UnescapeName removes the
		/// backslashes later. Characters are read raw through NextChar, so nothing is expanded
		/// inside a name. Null means EOF came first, including right after a backslash.
		/// </summary>
		private StringBuilder TryParseName(out int lastChar)
		{
			var name = new StringBuilder(128);

			lastChar = NextChar();
			for (char ch = AsChar(lastChar); ch != '}'; ch = AsChar(lastChar))
			{
				if (ch == '\\')
				{
					// For escape the following character.
					name.Append(ch);
					lastChar = NextChar();
					ch = AsChar(lastChar);
				}
				if (lastChar == EOF)
				{
					// Unexpected end of stream found. This happens if we have ${ without a corresponding }("Ill-formed string").
					return null;
				}

				name.Append(ch);
				// Normal char.
				lastChar = NextChar();
			}
			return name;
		}

		/// <summary>
		/// Parses the rest of $csearch(table, "pattern") after '$c', with whitespace allowed around
		/// the arguments. Keyword characters are read raw, but arguments are read through
		/// NextChar(out), so entities inside them are expanded first. lookaheadChar ends as the
		/// character after ')'. A missing table still succeeds with the undefined text as its only
		/// match, a pattern rejected with ArgumentException gives an empty list, and any syntax
		/// error gives null.
		/// </summary>
		private IList<string> TryParseColumnSearch(out int lookaheadChar)
		{
			if (AsChar(NextChar()) != 's' || AsChar(NextChar()) != 'e' || AsChar(NextChar()) != 'a' || AsChar(NextChar()) != 'r' || AsChar(NextChar()) != 'c'
				 || AsChar(NextChar()) != 'h' || AsChar(NextChar()) != '(')
			{
				lookaheadChar = NotAvailable;
				return null;
			}

			NextChar(out lookaheadChar);

			SkipWhitespace(ref lookaheadChar);
			bool tableNameEscaped;
			var tableName = TryParseDataIdentifier(ref lookaheadChar, out tableNameEscaped);
			if (tableName == null)
			{
				return null;
			}

			SkipWhitespace(ref lookaheadChar);
			if (AsChar(lookaheadChar) != ',')
			{
				return null;
			}

			NextChar(out lookaheadChar);

			SkipWhitespace(ref lookaheadChar);
			var regex = TryParseStringConstant(ref lookaheadChar);
			if (regex == null)
			{
				return null;
			}

			SkipWhitespace(ref lookaheadChar);
			if (AsChar(lookaheadChar) != ')')
			{
				return null;
			}

			NextChar(out lookaheadChar);

			var matches = new List<string>();

			IDataTable table = context.LookupTable(tableName);
			// Every table name met is recorded with whether it currently exists.
			referencedTables[tableName] = table != null;

			if (table == null)
			{
				// Null indicates that the table does not exist.
				errors.Add(CreateUndefinedPreprocessorEntityException(tableName, tableNameEscaped, reader.Identification));
				matches.Add(context.UndefinedVariableText);
			}
			else
			{
				// The pattern is trimmed and handed to context.FindColumns; the matches are the
				// Properties.Name of each column returned.
				var buffer = regex.ToString().Trim();
				try
				{
					foreach (var column in context.FindColumns(table, buffer))
					{
						matches.Add(column.Properties.Name);
					}
				}
				catch (ArgumentException ex)
				{
					errors.Add(new PreprocessorException("Error in the search expression. Cause: " + ex.Message));
					matches.Clear();
				}
			}
			return matches;
		}

		/// <summary>
		/// Parses $map("format", "separator") after '$m'. The format string is expanded once per
		/// element of its list-valued entities and the results are joined with the separator:
		/// format "x${L}y", separator ", " and L = [1, 2] give "x1y, x2y". A missing separator is
		/// recorded as an error and the undefined text is used in its place; a missing ')' gives
		/// null.
		/// </summary>
		private string TryParseMap(out int lookaheadChar)
		{
			if (AsChar(NextChar()) != 'a' || AsChar(NextChar()) != 'p' || AsChar(NextChar()) != '(')
			{
				lookaheadChar = NotAvailable;
				return null;
			}

			NextChar(out lookaheadChar);

			SkipWhitespace(ref lookaheadChar);
			string formatString;
			List<IList> listValuedPropertiesList;
			List<DataType> listValuedPropertiesTypes;
			if (!TryParseFormatStringConstant(ref lookaheadChar, out formatString, out listValuedPropertiesList, out listValuedPropertiesTypes))
			{
				return null;
			}

			SkipWhitespace(ref lookaheadChar);

			string concatString;
			if (AsChar(lookaheadChar) == ',')
			{
				NextChar(out lookaheadChar);
				SkipWhitespace(ref lookaheadChar);

				StringBuilder sb = TryParseStringConstant(ref lookaheadChar);
				if (sb == null)
				{
					return null;
				}
				concatString = sb.ToString();
				SkipWhitespace(ref lookaheadChar);
			}
			else
			{
				concatString = context.UndefinedVariableText;
				errors.Add(new PreprocessorException("$map: The concatenation string is missing (2nd parameter)"));
			}

			if (AsChar(lookaheadChar) == ')')
			{
				NextChar(out lookaheadChar);
				IList<string> elements = ApplyFormatString(formatString, listValuedPropertiesList, listValuedPropertiesTypes);
				if (elements == null)
				{
					// No list-valued entity, or the lists were dropped after a size mismatch: the
					// expanded format string is the result.
					return formatString;
				}

				var result = new StringBuilder(1024);
				var first = true;
				foreach (var element in elements)
				{
					if (first)
					{
						first = false;
					}
					else
					{
						result.Append(concatString);
					}
					result.Append(element);
				}

				return result.ToString();
			}

			return null;
		}

		/// <summary>
		/// Parses $esc(entity) after '$e'. The entity must follow '(' directly and ')' must
		/// directly follow it, since the inner parse reads the very next character and reports the
		/// one after the entity as lastChar1. The inner value is not pushed into the stream; each
		/// element, or the single value, is imaged and passed through EscapeIdentifier, with empty
		/// images kept empty.
		/// </summary>
		private IList<string> TryParseEscape(out int lookaheadChar)
		{
			if (AsChar(NextChar()) != 's' || AsChar(NextChar()) != 'c' || AsChar(NextChar()) != '(')
			{
				lookaheadChar = NotAvailable;
				return null;
			}

			string entityName;
			DataType entityType;
			object entityValue;
			int substitutionStartIdx;
			int lastChar2;
			int lastChar1;
			if (!TryParsePreprocessorEntity(out entityName, out entityType, out entityValue, out substitutionStartIdx, out lastChar1, out lastChar2))
			{
				errors.Add(new PreprocessorException("The parameter to $esc must be a preprocessor entity such as ${property}, $map, $csearch"));
				lookaheadChar = NotAvailable;
				return null;
			}

			if (AsChar(lastChar1) == ')')
			{
				NextChar(out lookaheadChar);
			}
			else
			{
				errors.Add(new PreprocessorException("The $esc construct must be ended by a right parenthesis"));
				lookaheadChar = NotAvailable;
				return null;
			}

			var list = new List<string>();
			// A null inner value yields an empty list, which substitutes as empty text.
			if (entityValue != null)
			{
				var entityList = entityValue as IList;
				if (entityList != null)
				{
					foreach (var element in entityList)
					{
						var strVal = ImageOf(element, entityType);
						if (!string.IsNullOrEmpty(strVal))
						{
							list.Add(ExpressionUtilities.EscapeIdentifier(strVal));
						}
						else
						{
							list.Add(string.Empty);
						}
					}
				}
				else
				{
					var s = ImageOf(entityValue, entityType);
					if (!string.IsNullOrEmpty(s))
					{
						list.Add(ExpressionUtilities.EscapeIdentifier(s));
					}
					else
					{
						list.Add(string.Empty);
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Reads a double-quoted string from the opening quote in lookaheadChar, with "" standing
		/// for one quote. Entities inside are substituted and their images re-read as ordinary
		/// characters, except list values, which become placeholders and are collected with their
		/// types in order. On a list size mismatch an error is recorded and the lists are cleared,
		/// so the caller uses the string as it is. lookaheadChar ends as the character after the
		/// closing quote; EOF inside gives false.
		/// </summary>
		private bool TryParseFormatStringConstant(ref int lookaheadChar, out string formatString, out List<IList> listValuedProperties, out List<DataType> listValuedPropertiesTypes)
		{
			listValuedProperties = new List<IList>();
			listValuedPropertiesTypes = new List<DataType>();
			formatString = null;

			var lookaheadCh = AsChar(lookaheadChar);
			if (lookaheadCh != '"')
			{
				return false;
			}

			var formatStr = new StringBuilder(1024);
			bool quotePending = false;
			int? listValuedSize = null;
			bool sizeMismatchFound = false;
			while (true)
			{
				string entityName;
				DataType entityType;
				object entityValue;
				int substitutionStartIdx;
				int lastChar1;
				int lastChar2;
				if (TryParsePreprocessorEntity(out entityName, out entityType, out entityValue, out substitutionStartIdx, out lastChar1, out lastChar2))
				{
					string substitutionStr;
					if (entityValue != null)
					{
						var entityValueList = entityValue as IList;
						if (entityValueList != null)
						{
							// The first list fixes the expected size; later lists of that size get
							// placeholders too, while lists of 2 then 3 elements give a
							// placeholder and then "???list size=3???".
							if (!listValuedSize.HasValue || listValuedSize == entityValueList.Count)
							{
								substitutionStr = ListElementPlaceHolder;
								listValuedProperties.Add(entityValueList);
								listValuedPropertiesTypes.Add(entityType);
								listValuedSize = entityValueList.Count;
							}
							else
							{
								sizeMismatchFound = true;
								// With exactly one list collected, the placeholder already read
								// into formatStr is rewritten as its size text, e.g. "???list
								// size=2???".
								if (listValuedProperties.Count == 1)
								{
									formatStr.Replace(ListElementPlaceHolder, string.Format(CultureInfo.InvariantCulture, ListSizeErrorFormatText, listValuedProperties[0].Count));
								}
								listValuedProperties.Add(entityValueList);
								listValuedPropertiesTypes.Add(entityType);
								substitutionStr = string.Format(CultureInfo.InvariantCulture, ListSizeErrorFormatText, entityValueList.Count);
							}
						}
						else
						{
							substitutionStr = ImageOf(entityValue, entityType);
						}
					}
					else
					{
						substitutionStr = string.Empty;
						if (string.IsNullOrEmpty(entityName))
						{
							entityName = "unknown#" + counter++;
						}
					}
					DoVariableSubstitution(substitutionStr, lastChar1, lastChar2, entityName, substitutionStartIdx);
				}
				else
				{
					// No entity: the character just consumed is the next character of the string.
					lookaheadChar = textBuffer[nextCharPos - 1];
					if (lookaheadChar == EOF)
					{
						return false;
					}

					lookaheadCh = AsChar(lookaheadChar);
					// After a quote, a second quote is a literal quote; anything else means the
					// first quote closed the string, and that character is left as the lookahead.
					if (quotePending)
					{
						if (lookaheadCh != '"')
						{
							break;
						}
						formatStr.Append(lookaheadCh);
						quotePending = false;
					}
					else
					{
						if (lookaheadCh == '"')
						{
							quotePending = true;
						}
						else
						{
							formatStr.Append(lookaheadCh);
						}
					}
				}
			}

			if (sizeMismatchFound)
			{
				errors.Add(new PreprocessorException("$map format string: The sizes of the list valued preprocessor variables must be the same"));
				listValuedProperties.Clear();
				listValuedPropertiesTypes.Clear();
			}

			formatString = formatStr.ToString();
			return true;
		}

		/// <summary>
		/// Reads a double-quoted string from the opening quote in lookaheadChar, with "" standing
		/// for one quote, so "ab""c" yields ab"c. Characters come through NextChar(out), so
		/// entities inside are expanded. lookaheadChar ends as the character after the closing
		/// quote; EOF inside the string gives null.
		/// </summary>
		private StringBuilder TryParseStringConstant(ref int lookaheadChar)
		{
			var lookaheadCh = AsChar(lookaheadChar);
			if (lookaheadCh != '"')
			{
				return null;
			}

			var str = new StringBuilder(1024);
			var ch = NextChar(out lookaheadChar);
			for (; ch != '"'; ch = NextChar(out lookaheadChar))
			{
				if (lookaheadChar == EOF)
				{
					return null;
				}
				str.Append(ch);
			}
			// A quote right after the closing one is an escaped quote: it is appended and reading
			// continues to the next quote.
			while (true)
			{
				ch = NextChar(out lookaheadChar);
				if (ch != '"')
				{
					break;
				}

				str.Append(ch);
				ch = NextChar(out lookaheadChar);
				for (; ch != '"'; ch = NextChar(out lookaheadChar))
				{
					if (lookaheadChar == EOF)
					{
						return null;
					}
					str.Append(ch);
				}
			}

			return str;
		}

		/// <summary>
		/// Reads a table identifier at lookaheadChar, either bracketed with "]]" continuing the
		/// name, or a letter followed by letters and digits. The bracketed text with its brackets,
		/// such as "[a]]b]", is passed to UnescapeIdentifier. lookaheadChar ends on the character
		/// after the identifier; an unterminated bracket or a non-letter start gives null.
		/// </summary>
		private string TryParseDataIdentifier(ref int lookaheadChar, out bool escapedIdentifier)
		{
			var sb = new StringBuilder(128);
			var lookaheadCh = AsChar(lookaheadChar);
			if (lookaheadCh == '[')
			{
				escapedIdentifier = true;
				sb.Append(lookaheadCh);
				var ch = NextChar(out lookaheadChar);
				for (; ch != ']'; ch = NextChar(out lookaheadChar))
				{
					if (lookaheadChar == EOF)
					{
						return null;
					}
					sb.Append(ch);
				}

				while (true)
				{
					// ch is the ']' just found; a second ']' right after it keeps the name open
					// until the next ']'.
					sb.Append(ch);
					ch = NextChar(out lookaheadChar);
					if (ch != ']')
					{
						break;
					}

					sb.Append(ch);
					ch = NextChar(out lookaheadChar);
					for (; ch != ']'; ch = NextChar(out lookaheadChar))
					{
						if (lookaheadChar == EOF)
						{
							return null;
						}
						sb.Append(ch);
					}
				}

				return ExpressionUtilities.UnescapeIdentifier(sb.ToString());
			}
			else
			{
				if (char.IsLetter(lookaheadCh))
				{
					escapedIdentifier = false;
					sb.Append(lookaheadCh);
					var ch = NextChar(out lookaheadChar);
					for (; char.IsLetterOrDigit(ch); ch = NextChar(out lookaheadChar))
					{
						sb.Append(ch);
					}
					return sb.ToString();
				}

				escapedIdentifier = false;
				return null;
			}
		}

		/// <summary>
		/// Advances past whitespace through NextChar(out), so entities met on the way are expanded;
		/// it stops at EOF.
		/// </summary>
		private void SkipWhitespace(ref int lookaheadChar)
		{
			for (var ch = AsChar(lookaheadChar); lookaheadChar != EOF && char.IsWhiteSpace(ch); ch = AsChar(NextChar(out lookaheadChar)))
			{
				;
			}
		}

		/// <summary>
		/// Returns the next character of the expanded stream. Unless escaped, it first lets
		/// TryParsePreprocessorEntity substitute entities until an attempt fails; the failed
		/// attempt has consumed exactly one character, found at textBuffer[nextCharPos - 1].
		/// </summary>
		private int GetChar(bool inEscape)
		{
			// Evaluate pending preprocessor entities.
			if (inEscape)
			{
				return NextChar();
			}
			while (TryParsePreprocessorEntity())
			{
				;
			}
			return textBuffer[nextCharPos - 1];
		}

		/// <summary>
		/// Same as GetChar(false), but also hands back the int so callers can test for EOF.
		/// </summary>
		private char NextChar(out int nextChar)
		{
			// Evaluate pending preprocessor entities.
			while (TryParsePreprocessorEntity())
				;
			nextChar = textBuffer[nextCharPos - 1];
			return AsChar(nextChar);
		}

		/// <summary>
		/// Returns the next raw character, replaying from textBuffer when a rewind left nextCharPos
		/// behind its end, and otherwise reading one character from the top reader and storing it.
		/// No entity parsing happens here.
		/// </summary>
		private int NextChar()
		{
			if (nextCharPos >= textBuffer.Count)
			{
				// Readers that have returned all their lookahead characters are popped first, so
				// reading resumes in the enclosing reader and their identification stops counting
				// for cycle detection; the bottom reader is never removable.
				while (reader.IsRemovableFromReaderStack())
				{
					reader.Close();
					stack.RemoveAt(stack.Count - 1);
					reader = stack[stack.Count - 1];
				}

				var nextChar = reader.Read();
				textBuffer.Add(nextChar);
			}
			return textBuffer[nextCharPos++];
		}

		/// <summary>
		/// Cuts the buffer from the entity's '$' to its end, dropping the entity text and the
		/// lookahead characters read past it, then pushes a reader yielding the substitution text
		/// followed by those characters. Setting nextCharPos to the cut point makes the next
		/// NextChar read from the new reader, so the value is scanned again for entities.
		/// </summary>
		private void DoVariableSubstitution(string substitutionText, int lookaheadChar1, int lookaheadChar2, string identification, int startIdx)
		{
			textBuffer.RemoveRange(startIdx, textBuffer.Count - startIdx);
			Push(substitutionText, identification, lookaheadChar1, lookaheadChar2);
			nextCharPos = startIdx;
		}

		/// <summary>
		/// Pushes the reader for a substitution after checking the identifications on the stack. If
		/// the same identification is already active, or more than 100 $csearch or $map expansions
		/// were counted, the error is recorded and "???cycle???" is substituted under a fresh
		/// "cycle#" identification, which stops the recursion.
		/// </summary>
		private void Push(string substitutionText, string identification, int lookaheadChar1, int lookaheadChar2)
		{
			PreprocessorException exception = null;

			// Detect circularity.
			for (int i = stack.Count - 1; i >= 0; i--)
			{
				var id = stack[i].Identification;
				// If any part of the expression chain is already disabled, then don't report circularity.
				if (id.StartsWithOrdinal("cycle#"))
				{
					break;
				}

				if (id.EqualsOrdinal(identification))
				{
					var names = new List<string>();
					// Collects the identifications above the match, in stack order, to describe
					// the path.
					for (var j = stack.Count - 1; j > i; j--)
					{
						names.Insert(0, stack[j].Identification);
					}
					exception = CreateCircularPreprocessorException(identification, names);
				}
			}

			// The counters are incremented when the entity is parsed, so the 101st expansion of
			// either kind is the first refused.
			if (csearchCount > 100)
			{
				exception = new PreprocessorException("Too many csearch expressions.");
			}
			if (mapCount > 100)
			{
				exception = new PreprocessorException("Too many map expressions.");
			}

			ReaderState next;
			if (exception == null)
			{
				next = new ReaderWithLookaheadState(identification, new StringReader(substitutionText), lookaheadChar1, lookaheadChar2);
			}
			else
			{
				errors.Add(exception);
				next = new ReaderWithLookaheadState("cycle#" + counter++, new StringReader(CircularityErrorText), lookaheadChar1, lookaheadChar2);
			}

			stack.Add(next);
			reader = next;
		}

		/// <summary>
		/// Disposes only the reader currently at the top of the stack, and only on the first call.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					reader.Dispose();
				}
				disposed = true;
			}
		}

		private string GetText(int startIdx, int endIdx)
		{
			// Rebuilds the text of buffer indexes from startIdx up to but excluding endIdx, with
			// EOF shown as a space.
			var textBuilder = new StringBuilder(endIdx - startIdx);
			for (int i = startIdx; i < endIdx; i++)
			{
				textBuilder.Append(AsChar(textBuffer[i]));
			}
			return textBuilder.ToString();
		}

		/// <summary>
		/// Wraps a TextReader with the identification used for cycle detection. This base form
		/// holds the input text and never reports itself removable, so it stays on the stack.
		/// </summary>
		private class ReaderState : TextReader
		{
			private readonly string id;
			private readonly TextReader reader;

			internal ReaderState(TextReader reader)
				: this(string.Empty, reader)
			{
			}

			internal ReaderState(string id, TextReader reader)
			{
				this.id = id;
				this.reader = reader;
			}

			internal string Identification
			{
				get { return id; }
			}

			public override int Read()
			{
				return reader.Read();
			}

			public override void Close()
			{
				reader.Close();
			}

			internal virtual bool IsRemovableFromReaderStack()
			{
				return false;
			}
		}

		/// <summary>
		/// Reader for substituted text: after the text ends it returns the lookahead characters
		/// consumed past the entity, in order, and only then reports itself removable.
		/// </summary>
		private class ReaderWithLookaheadState : ReaderState
		{
			private readonly List<int> enclosingLookaheadChars = new List<int>();
			private bool readChars = true;
			private bool canBeRemoved;

			internal ReaderWithLookaheadState(string id, TextReader reader, int lookaheadChar1, int lookaheadChar2)
				: this(id, reader, lookaheadChar1)
			{
				// The second lookahead is queued only when present; the first is always queued,
				// even when it is EOF.
				if (lookaheadChar2 != NotAvailable)
				{
					enclosingLookaheadChars.Add(lookaheadChar2);
				}
			}

			private ReaderWithLookaheadState(string id, TextReader reader, int lookaheadChar)
				: base(id, reader)
			{
				enclosingLookaheadChars.Add(lookaheadChar);
			}

			public override int Read()
			{
				int nextChar;
				if (readChars)
				{
					nextChar = base.Read();
					if (nextChar != EOF)
					{
						return nextChar;
					}

					// Once the text has reported EOF it is not read again.
					readChars = false;
				}

				if (enclosingLookaheadChars.Count == 0)
				{
					return EOF;
				}

				nextChar = enclosingLookaheadChars[0];
				enclosingLookaheadChars.RemoveAt(0);
				// Removable right after its last queued character is returned, so NextChar pops it
				// on the next read instead of asking it for more.
				canBeRemoved = enclosingLookaheadChars.Count == 0;
				return nextChar;
			}

			internal override bool IsRemovableFromReaderStack()
			{
				return canBeRemoved;
			}
		}
	}
}
