/*
 * Highlights one editor line at a time for a query language whose reserved words include select,
 * from and join, with bracketed [table].[column] names, quoted strings, // comments and $-prefixed
 * preprocessor forms, and records each token in an NcfeIntellisenseContext. StyleOneLine walks the
 * line by index and hands off to the MatchAndStyle methods. These share the text, index,
 * currentStyle and currentStyleStartIndex fields, and StyleStarts and StyleEnds turn those fields
 * into consecutive style runs sent to the editor. Each line's context is chained to the previous
 * line's and cached per line, so PerformStyling first rebuilds any missing earlier contexts. Names
 * are checked against the INcfeStylerContext given to SetNcfeContext, and names that fail get the
 * Invalid style.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.JetBrainsAnnotations;

namespace Elteno.Dxp.Application.SyntaxHighlight {
	internal sealed class NcfeStyler {
		/// <summary>
		/// Column names accepted with no table qualification outside post-aggregate positions.
		/// Contains on this list compares ordinally and case-sensitively.
		/// </summary>
		public static readonly IList<string> ReservedColumnNames =
			new List<string> { "Axis.Default.Names", "Axis.Subsets.Names" }.AsReadOnly();

		private readonly IScintilla scintilla;
		/// <summary>
		/// Answers scope questions for tables, columns, methods and properties. It is dereferenced
		/// without a null check whenever words, names or preprocessor parts are validated, so
		/// SetNcfeContext has to be called before lines containing them are styled.
		/// </summary>
		private INcfeStylerContext context;
		/// <summary>
		/// Style and line offset of the run not yet sent to the editor; StyleStarts and StyleEnds
		/// flush it.
		/// </summary>
		private NcfeStyles currentStyle;
		private int currentStyleStartIndex;
		/// <summary>
		/// Scan position in text. The MatchAndStyle methods leave it on the last character they
		/// consumed, and the loop in StyleOneLine then steps past it.
		/// </summary>
		private int index;
		private string text;
		/// <summary>
		/// Per-line cache of finished contexts, indexed by line number. A null entry marks a line
		/// whose context must be rebuilt before a later line can chain to it.
		/// </summary>
		private readonly List<NcfeIntellisenseContext> preceedingIntellisenseContexts = new List<NcfeIntellisenseContext>();

		/// <summary>
		/// Matched case-insensitively by IsReservedWord.
		/// </summary>
		private readonly string[] reservedWords = {
			"asc", "and", "as", "between", "by", "cached", "case", "cast", "constraint",
			"create", "cross", "distinct", "derived", "desc", "dot", "else", "end",
			"error", "except", "false", "for", "foreign", "from", "full", "group",
			"having", "hierarchy", "in", "inner", "interval", "is", "join", "key", "last",
			"leading", "left", "level", "like", "limit", "natural", "nest", "nested",
			"next", "not", "notaggregated", "null", "on", "or", "order", "outer",
			"over", "pivot", "right", "select", "selection", "set", "table", "then", "to",
			"true", "union", "unionall", "unique", "unpivot", "view", "with",
			"without", "when", "where", "while"
		};

		public NcfeStyler(IScintilla scintilla) {
			this.scintilla = scintilla;
		}

		/// <summary>
		/// Words end at whitespace or at one of these symbols. Dots, quotes and $ are not
		/// delimiters, so "t.c" is scanned as one word.
		/// </summary>
		public static bool IsDelimiterChar(char c) {
			return char.IsWhiteSpace(c) || "()[],/+-*%&=<>~^!#".IndexOfOrdinal(c) != -1;
		}

		/// <summary>
		/// Reads the document, not the current line. It skips whitespace backward from position,
		/// compares word right to left, and requires the character before the word to be a
		/// delimiter or the document start. For "x as  " with position on the last space it skips
		/// both spaces and matches; for "has " it fails because 'h' is not a delimiter. The
		/// comparison is case-sensitive.
		/// </summary>
		public bool IsPreceededBy(string word, int position) {
			for (; position >= 0; position--) {
				if (!char.IsWhiteSpace(scintilla.CharAt(position))) {
					break;
				}
			}

			int i;
			for (i = word.Length - 1; position >= 0 && i >= 0; position--, i--) {
				if (scintilla.CharAt(position) != word[i]) {
					return false;
				}
			}

			if (i < 0 && (position < 0 || IsDelimiterChar(scintilla.CharAt(position)))) {
				return true;
			}

			return false;
		}

		public bool IsReservedWord(string word) {
			return reservedWords.Any(rw => rw.Equals(word, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Styles one line from its absolute document offset and returns its context, which is also
		/// cached for the line. The nearest earlier context is fetched first, which may restyle
		/// earlier lines under a zero mask. Only then is styling restarted here with a full mask.
		/// The final StyleEnds flushes the run left open at the end of the line.
		/// </summary>
		public NcfeIntellisenseContext PerformStyling(string textToStyle, int startPositionAbsolute,
			int lineNumber, int caretPositionInLineText = -1) {
			NcfeIntellisenseContext preceedingCtx = GetPreceedingIntellisenseContext(lineNumber);

			var ctx = new NcfeIntellisenseContext(textToStyle, caretPositionInLineText, preceedingCtx);

			scintilla.StartStyling(startPositionAbsolute, 0xff);
			StyleOneLine(textToStyle, startPositionAbsolute, ctx);

			preceedingIntellisenseContexts[lineNumber] = ctx;
			StyleEnds();

			return ctx;
		}

		public void SetNcfeContext(INcfeStylerContext stylerContext) {
			context = stylerContext;
		}

		private NcfeIntellisenseContext GetPreceedingIntellisenseContext(int lineNumber) {
			while (preceedingIntellisenseContexts.Count <= lineNumber) {
				preceedingIntellisenseContexts.Add(null);
			}
			for (int i = lineNumber; i < preceedingIntellisenseContexts.Count; i++) {
				if (preceedingIntellisenseContexts[i] == null)
					break;
				preceedingIntellisenseContexts[i] = null;
			}

			NcfeIntellisenseContext currentPreceededByCtx = null;
			int firstUnknownIndex = lineNumber;
			while (firstUnknownIndex > 0 && currentPreceededByCtx == null) {
				firstUnknownIndex--;
				currentPreceededByCtx = preceedingIntellisenseContexts[firstUnknownIndex];
			}
			// A mask of zero lets the runs below pass through the editor without changing any
			// style bits.
			scintilla.StartStyling(0, 0);
			for (int i = currentPreceededByCtx != null ? firstUnknownIndex + 1 : firstUnknownIndex; i < lineNumber; i++) {
				string lineText = scintilla.GetLine(i);

				var ctx = new NcfeIntellisenseContext(lineText, int.MaxValue, currentPreceededByCtx);
				// Restyles earlier lines at offset 0 only to rebuild their contexts; the styling
				// runs go through the editor under the zero mask set above.
				StyleOneLine(lineText, 0, ctx);

				currentPreceededByCtx = ctx;
				preceedingIntellisenseContexts[i] = currentPreceededByCtx;
			}

			return currentPreceededByCtx;
		}

		/// <summary>
		/// Starts a word only when no other run is open and the character begins a word, meaning
		/// the line start or a position after a delimiter. Any other character stays in the pending
		/// run.
		/// </summary>
		private void HandleDefault(NcfeIntellisenseContext intellisenseContext) {
			if (currentStyle == NcfeStyles.Default) {
				if (index == 0 || IsDelimiterCharAt(index - 1)) {
					MatchAndStyleMethodOrReservedWord(intellisenseContext);
				}
			}
		}

		private bool IsAtLastChar() {
			return index == text.Length - 1;
		}

		private bool IsDelimiterCharAt(int i) {
			if (i >= text.Length) {
				return true;
			}

			return IsDelimiterChar(text[i]);
		}

		/// <summary>
		/// Case-insensitive prefix test at index. Index moves past the sequence only on success and
		/// is unchanged otherwise, so callers can try several forms in turn.
		/// </summary>
		private bool Match(string sequence) {
			if (index + sequence.Length > text.Length) {
				return false;
			}

			for (int i = 0; i < sequence.Length; i++) {
				if (char.ToLowerInvariant(text[index + i]) != char.ToLowerInvariant(sequence[i])) {
					return false;
				}
			}

			index += sequence.Length;
			return true;
		}

		/// <summary>
		/// Styles the name after AS. Leading whitespace becomes a Default run and // comments are
		/// styled and skipped, repeatedly. If the line runs out first it returns, and StyleOneLine
		/// picks the alias up on the next line through IsPreceededBy. A name starting with '[' runs
		/// to the closing ']' inclusive. Otherwise it runs to the next delimiter, and the step back
		/// keeps that delimiter out of the Alias run.
		/// </summary>
		private void MatchAndStyleAlias(NcfeIntellisenseContext intellisenseContext) {
			while (true) {
				if (index < text.Length && char.IsWhiteSpace(text[index])) {
					StyleStarts(NcfeStyles.Default);
					if (StepWhile(char.IsWhiteSpace, intellisenseContext)) {
						// Steps back onto the last whitespace character because StyleEnds includes
						// the character at index.
						index--;
						StyleEnds();
						index++;
					}
				}

				if (index >= text.Length) {
					return;
				}

				bool _;
				if (StepWhile((prev, cur, next) => {
					if (cur == '/' && next == '/')
						return true;

					return false;
				}, intellisenseContext, out _)) {
					// Steps back onto a slash so MatchAndStyleComment begins its run there.
					index--;
					MatchAndStyleComment(intellisenseContext);
				} else {
					break;
				}
			}

			StyleStarts(NcfeStyles.Alias);
			bool withQuotes = text[index] == '[';
			Func<char, bool> predicate;
			if (withQuotes) {
				predicate = c => c != ']';
			} else {
				predicate = c => !IsDelimiterChar(c);
			}

			StepWhile(predicate, intellisenseContext);
			if (!withQuotes && !IsAtLastChar()) {
				index--;
			}
			StyleEnds();
		}

		/// <summary>
		/// Styles "[name]" or "[table].[column]" as one Identifier run. Inside brackets "]]" stands
		/// for a literal ']': the predicate marks the first ']' of a pair, accepts the second, and
		/// stops at a lone ']'. Example: "[a]]b]" yields the name "a]b". For each part the out flag
		/// is true when the line ended before a closing bracket, so the end offset is the scan end
		/// rather than the character before ']'. An empty "[]" gives an empty part, which is later
		/// marked Invalid.
		/// </summary>
		private void MatchAndStyleColumnIdentifier(NcfeIntellisenseContext intellisenseContext) {
			StyleStarts(NcfeStyles.Identifier);
			var isEscaped = new bool[] {false};
			Func<char, char, char, bool> columnOrTablePredicate = (p, c, n) => {
				if (c == ']') {
					if (isEscaped[0]) {
						isEscaped[0] = false;
						return true;
					}

					if (n == ']') {
						isEscaped[0] = true;
						return true;
					}

					return false;
				}

				return true;
			};

			string firstPart = null, secondPart = null;
			int firstStartIndex = 0, firstEndIndex = 0;
			int secondStartIndex = 0, secondEndIndex = 0;

			if (Match("[")) {
				firstStartIndex = index;
				bool stoppedAtEndBracket;
				if (StepWhile(columnOrTablePredicate, intellisenseContext, out stoppedAtEndBracket)) {
					firstEndIndex = stoppedAtEndBracket ? index : index - 1;
					int partLength = index - firstStartIndex;
					firstPart = text.Substring(firstStartIndex, partLength).ReplaceOrdinal("]]", "]");
				} else {
					firstPart = string.Empty;
					firstEndIndex = index;
				}
			}
			// Match consumes the ']' that ended the first part together with ".[". Without that
			// sequence, index stays on the ']' and StyleEnds includes it in the run.
			if (Match("].[")) {
				secondStartIndex = index;
				isEscaped[0] = false;
				bool stoppedAtEndBracket;
				if (StepWhile(columnOrTablePredicate, intellisenseContext, out stoppedAtEndBracket)) {
					secondEndIndex = stoppedAtEndBracket ? index : index - 1;
					int partLength = index - secondStartIndex;
					secondPart = text.Substring(secondStartIndex, partLength).ReplaceOrdinal("]]", "]");
				} else {
					secondPart = string.Empty;
					secondEndIndex = index;
				}
			}

			if (firstPart != null) {
				StyleColumnAndTableNames(intellisenseContext, firstPart, secondPart,
					firstStartIndex, firstEndIndex, secondStartIndex, secondEndIndex);
			}
			StyleEnds();
		}

		/// <summary>
		/// Reports the name positions to the context and may switch the run to Invalid. An
		/// unqualified name is treated as a column of the default table, and names containing "${"
		/// are left unchecked. In post-aggregate positions only unqualified names in post-aggregate
		/// scope pass. Elsewhere, reserved column names pass, and so does a name in table scope
		/// whose offset minus 3 is preceded by "$csearch" (in "$csearch([T]" that offset is the
		/// final 'h'). Every other name needs its table and column in scope.
		/// </summary>
		private void StyleColumnAndTableNames(NcfeIntellisenseContext intellisenseContext,
			string firstPart, string secondPart,
			int firstStartIndex, int firstEndIndex,
			int secondStartIndex, int secondEndIndex) {
			bool hasTable = secondPart != null;
			if (hasTable) {
				intellisenseContext.TableAndColumnAt(firstStartIndex, firstEndIndex, firstPart, secondStartIndex,
					secondEndIndex);
			} else {
				intellisenseContext.TableOrColumnAt(firstStartIndex, firstEndIndex);
				secondPart = firstPart;
				firstPart = context.DefaultTableName;
			}

			// An empty bracket pair, or a missing default table for an unqualified name, makes the
			// name Invalid.
			if (string.IsNullOrEmpty(firstPart) || string.IsNullOrEmpty(secondPart)) {
				currentStyle = NcfeStyles.Invalid;
				return;
			}

			if (firstPart.ContainsOrdinal("${") || secondPart.ContainsOrdinal("${")) {
				return;
			}

			if (intellisenseContext.IsIndexInPostAggregate(firstStartIndex)) {
				if (hasTable || !context.IsInPostAggregateScope(secondPart)) {
					currentStyle = NcfeStyles.Invalid;
				}
			} else {
				if (!hasTable && ReservedColumnNames.Contains(secondPart)) {
					// These are hard-coded for now, but it can be extended
					// if we have a column and no table, e.g. Axis.Default.Names
					return;
				}

				// $csearch(..., 'Table'=..., ...) support
				if (IsPreceededInLineBy("$csearch", firstStartIndex - 3) && context.IsTableInScope(secondPart)) {
					return;
				}

				if (!context.IsInScope(firstPart, secondPart)) {
					currentStyle = NcfeStyles.Invalid;
				}
			}
		}

		/// <summary>
		/// Reads one word and tests it in this order: digit-led stays Default; reserved word;
		/// method in scope, with post-aggregate position taken into account; table name, which is
		/// an Identifier only right after "$csearch(" and Invalid otherwise; column of the default
		/// table; then "table.column" validated as a pair. Anything else is reported to the context
		/// and stays Invalid.
		/// </summary>
		private void MatchAndStyleMethodOrReservedWord(NcfeIntellisenseContext intellisenseContext) {
			StyleStarts(NcfeStyles.Invalid);
			int startIndex = index;
			bool stoppedAtDelimiter;
			// The predicate tests the next character, so index stops on the word's last character
			// and one is added for the length. When the line ends first, the flag is true and
			// index is already past the end. Example: "select a" stops at 5, giving length 6.
			StepWhile((p, c, n) => !IsDelimiterChar(n), intellisenseContext, out stoppedAtDelimiter);
			int endIndex = index;
			int length = endIndex - startIndex + (stoppedAtDelimiter ? 0 : 1);
			string word = text.Substring(startIndex, length);

			if (char.IsDigit(word[0])) {
				currentStyle = NcfeStyles.Default;
			} else if (IsReservedWord(word)) {
				currentStyle = NcfeStyles.ReservedWord;
				intellisenseContext.ReservedWordAt(startIndex, endIndex, word);
			} else if (context.IsMethodInScope(word, intellisenseContext.IsIndexInPostAggregate(startIndex))) {
				currentStyle = NcfeStyles.Method;
				intellisenseContext.MethodAt(startIndex, endIndex, word);
			} else if (context.IsTableInScope(word)) {
				// Warn if trying to access table <table_name> directly and has not been aliased
				if (IsPreceededInLineBy("$csearch", startIndex - 2)) {
					currentStyle = NcfeStyles.Identifier;
				} else {
					currentStyle = NcfeStyles.Invalid;
				}
			} else if (context.IsInScope(context.DefaultTableName, word)) {
				// If this is part of a column in the default band
				currentStyle = NcfeStyles.Identifier;
			} else {
				string[] wordParts = word.Split('.');
				if (wordParts.Length == 2) {
					currentStyle = NcfeStyles.Identifier;
					// Both offsets point just past the dot and are passed as the first part's end
					// and the second part's start.
					int firstPartIndexStart = startIndex + wordParts[0].Length + 1; // +1  for the dot
					int firstPartIndexEnd = startIndex + wordParts[0].Length + 1; // +1  for the dot
					// A trailing dot, as in "t.", splits into "t" and an empty part and is
					// Invalid.
					if (word[word.Length - 1] == '.') {
						currentStyle = NcfeStyles.Invalid;
					} else {
						StyleColumnAndTableNames(intellisenseContext, wordParts[0], wordParts[1],
							startIndex, firstPartIndexEnd, firstPartIndexStart, endIndex);
					}
				} else {
					intellisenseContext.MethodOrReservedWordAt(startIndex, endIndex);
				}
			}
			StyleEnds();

			// highlight any column names (or table name+alias) after the AS word.
			if (word.Equals("as", StringComparison.OrdinalIgnoreCase) && !IsAtLastChar()) {
				// Index was on the last letter of "as"; moving one on lets the alias scan start
				// after it.
				index++;
				MatchAndStyleAlias(intellisenseContext);
			}
		}

		/// <summary>
		/// Styles $esc, $csearch and $map as a single keyword run, or a ${...}.{...}.{...}
		/// reference with up to three brace parts reported to the context. Prefixes match
		/// case-insensitively. The run is Invalid when preprocessor syntax is not allowed, or when
		/// the table, alias or property returned by StyledPreprocessor is out of scope. With no
		/// table, the property is checked as a table-class property.
		/// </summary>
		private void MatchAndStylePreprocessor(NcfeIntellisenseContext intellisenseContext) {
			StyleStarts(context.AllowPreprocessorSyntax ? NcfeStyles.Preprocessor : NcfeStyles.Invalid);

			if (Match("$esc")) {
				// Match left index after the keyword; stepping back puts it on the last letter,
				// which StyleEnds includes.
				index--;
				StyleEnds();
				return;
			}

			if (Match("$csearch")) {
				index--;
				StyleEnds();
				return;
			}

			if (Match("$map")) {
				index--;
				StyleEnds();
				return;
			}

			if (Match("${")) {
				// table
				int startIndex = index;
				// Stops on the closing brace, so the part ends one before index. A nested "${"
				// inside is styled by StepWhile itself.
				StepWhile(c => c != '}', intellisenseContext);
				intellisenseContext.AddPart(startIndex, index - 1);
			}

			if (Match("}.{")) {
				// alias
				int startIndex = index;
				StepWhile(c => c != '}', intellisenseContext);
				intellisenseContext.AddPart(startIndex, index - 1);
			}

			if (Match("}.{")) {
				int startIndex = index;
				StepWhile(c => c != '}', intellisenseContext);
				intellisenseContext.AddPart(startIndex, index - 1);
			}

			string tableName, aliasName, propertyName;
			intellisenseContext.StyledPreprocessor(out tableName, out aliasName, out propertyName);
			if (tableName != null) {
				if (aliasName != null) {
					// Column property
					if (!context.IsInScope(tableName, aliasName) ||
						!context.IsPropertyInScope(DataPropertyClass.Column, propertyName)) {
						currentStyle = NcfeStyles.Invalid;
					}
				} else {
					// Table property
					if (!context.IsTableInScope(tableName) || !context.IsPropertyInScope(DataPropertyClass.Table, propertyName)) {
						currentStyle = NcfeStyles.Invalid;
					}
				}
			} else {
				// Data Source property
				if (!context.IsPropertyInScope(DataPropertyClass.Table, propertyName)) {
					currentStyle = NcfeStyles.Invalid;
				}
			}

			// Index rests on the final '}' when parts were read, or still on '$' when none
			// matched, and the run ends there.
			StyleEnds();
		}

		/// <summary>
		/// Styles a string opened by ' or " up to and including the same quote. A backslash makes
		/// the next character literal, so in 'it\'s' the middle quote does not end it. Reaching the
		/// end of the line without the closing quote makes the run Invalid.
		/// </summary>
		private void MatchAndStyleString(NcfeIntellisenseContext intellisenseContext) {
			StyleStarts(NcfeStyles.String);
			char startChar = text[index];
			++index;

			bool inEscapeSequence = false;
			var predicate = new Func<char, char, char, bool>((p, c, n) => {
				if (inEscapeSequence) {
					inEscapeSequence = false;
					return true;
				}
				inEscapeSequence = c == '\\';
				if (c == startChar) {
					return false;
				}
				return true;
			});

			bool stoppedAtEndOfLine;
			StepWhile(predicate, intellisenseContext, out stoppedAtEndOfLine);

			if (stoppedAtEndOfLine) {
				// NCFE gives an error on missing end quotes, so we do the same
				currentStyle = NcfeStyles.Invalid;
			}

			StyleEnds();
		}

		/// <summary>
		/// Styles from index up to the line break as a comment and reports its span. Index is
		/// stepped back so the break stays outside the comment run, then restored so callers resume
		/// on the break.
		/// </summary>
		private void MatchAndStyleComment(NcfeIntellisenseContext intellisenseContext) {
			StyleStarts(NcfeStyles.Comment);
			int startIndex = index;
			++index;
			while (index < text.Length && text[index] != '\r' && text[index] != '\n') {
				++index;
			}

			intellisenseContext.CommentAt(startIndex, index);

			--index;
			StyleEnds();
			++index;
		}

		/// <summary>
		/// As IsPreceededBy, but reads the line being styled, so position is an offset in that line
		/// rather than in the document.
		/// </summary>
		private bool IsPreceededInLineBy(string word, int position) {
			while (position >= 0 && char.IsWhiteSpace(text[position])) {
				position--;
			}

			int i;
			for (i = word.Length - 1; position >= 0 && i >= 0; position--, i--) {
				if (text[position] != word[i]) {
					return false;
				}
			}

			return i < 0 && (position < 0 || IsDelimiterChar(text[position]));
		}

		/// <summary>
		/// Scintilla counts styling length in bytes, so the run's text is measured with the
		/// editor's encoding; in UTF-8 a non-ASCII character takes more than one byte.
		/// </summary>
		private void SetStyle(NcfeStyles style, string styledText) {
			int length = scintilla.Encoding.GetByteCount(styledText);
			scintilla.SetStyling(length, (int) style);
		}

		private bool StepWhile([InstantHandle] Func<char, bool> predicate, NcfeIntellisenseContext intellisenseContext) {
			bool _;
			return StepWhile((p, c, n) => predicate(c), intellisenseContext, out _);
		}

		/// <summary>
		/// Advances index while the predicate accepts (previous, current, next), with '\0' standing
		/// in past either end. A "${" is styled as a preprocessor in place and the outer style
		/// restored, so the outer run resumes after the closing brace. The out flag is true only
		/// when the end of the text stopped the scan. The result tells whether index moved.
		/// </summary>
		private bool StepWhile([InstantHandle] Func<char, char, char, bool> predicate,
			NcfeIntellisenseContext intellisenseContext, out bool stoppedDueToEndOfLine) {
			int startIndex = index;

			stoppedDueToEndOfLine = true;
			while (index < text.Length) {
				char prevChar = index > 0 ? text[index - 1] : '\0';
				char ch = text[index];
				char nextChar = index + 1 < text.Length ? text[index + 1] : '\0';

				if (ch == '$' && nextChar == '{') {
					// preprocessors can be nested inside everything, handle them
					NcfeStyles lastStyleBeforePreprocessor = currentStyle;
					MatchAndStylePreprocessor(intellisenseContext);
					currentStyle = lastStyleBeforePreprocessor;
				} else if (!predicate(prevChar, ch, nextChar)) {
					stoppedDueToEndOfLine = false;
					break;
				}
				++index;
			}
			return index > startIndex;
		}

		/// <summary>
		/// Flushes the pending run up to and including index, clamping index to the last character
		/// so scans that ran off the end still close there. It then reopens a Default run after it.
		/// </summary>
		private void StyleEnds() {
			if (index >= text.Length) {
				index = text.Length - 1;
			}

			int length = index - currentStyleStartIndex + 1;

			if (length > 0) {
				string styledText = text.Substring(currentStyleStartIndex, length);
				SetStyle(currentStyle, styledText);
			}

			currentStyle = NcfeStyles.Default;
			currentStyleStartIndex = index + 1;
		}

		/// <summary>
		/// If the document text just before this line ends in the word "as", the line begins with
		/// an alias. The loop handles one character or token per pass, and each handler leaves
		/// index on its last consumed character for the shared increment. A backslash skips the
		/// character after it. At the end, index is put back on the last character and '\0' tells
		/// the context the line is over. PerformStyling then flushes the open run.
		/// </summary>
		private void StyleOneLine(string textToStyle, int startPosition,
			NcfeIntellisenseContext intellisenseContext) {
			text = textToStyle;
			index = 0;
			StyleStarts(NcfeStyles.Default);

			int prevIndex = startPosition - 1;
			if (startPosition > 0 && IsPreceededBy("as", prevIndex)) {
				// highlight any column names (or table name+alias) after the AS word
				MatchAndStyleAlias(intellisenseContext);
				// Moves past the alias's last character before the main loop starts.
				if (index != 0) {
					index++;
				}
			}


			while (index < text.Length) {
				char ch = text[index];
				switch (ch) {
					case '\\':
						index++;
						break;
					case '"':
					case '\'':
						MatchAndStyleString(intellisenseContext);
						break;
					case '[':
						MatchAndStyleColumnIdentifier(intellisenseContext);
						break;
					case '$':
						MatchAndStylePreprocessor(intellisenseContext);
						break;
					default:
						if (index + 1 < text.Length && ch == '/' && text[index + 1] == '/') {
							MatchAndStyleComment(intellisenseContext);
						} else if (IsDelimiterChar(ch)) {
							intellisenseContext.CharAt(ch, index);
						} else {
							HandleDefault(intellisenseContext);
						}
						break;
				}

				index++;
			}

			currentStyle = NcfeStyles.Default;
			index--;
			intellisenseContext.CharAt('\0', index); // signal end of line
		}

		/// <summary>
		/// Flushes the pending run up to but not including index, then opens a run of the given
		/// style at index. At index 0 of a new line the length is not positive, so a leftover start
		/// from the previous line is dropped.
		/// </summary>
		private void StyleStarts(NcfeStyles style) {
			int length = index - currentStyleStartIndex;

			if (length > 0) {
				string styledText = text.Substring(currentStyleStartIndex, length);
				SetStyle(currentStyle, styledText);
			}

			currentStyle = style;
			currentStyleStartIndex = index;
		}
	}
}
