/*
 * Splits one editor line at a time into tokens (line and block comments, bracketed identifiers
 * with an optional dot-separated second part, quoted strings, delimiters and words). It sends each
 * styled run to an IScintilla as a length and a style, and records what it found in a
 * CustomIntellisenseContext. PerformStyling first rebuilds the contexts of earlier lines from a
 * per-line cache, with styling suppressed, so that each line's context chains to the one before
 * it; then it styles the requested line. The lexing methods share a cursor (index) into text and a
 * pending run (currentStyle, currentStyleStartIndex). StyleStarts flushes that run up to but
 * excluding the cursor, and StyleEnds flushes it including the cursor, so each token matcher
 * leaves the cursor on its token's last character for the main loop to step past.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.JetBrainsAnnotations;

namespace Elteno.Dxp.Application.SyntaxHighlight
{
	internal sealed class CustomStyler
	{
		private readonly HashSet<string> reservedWords;
		private readonly HashSet<string> lineCommentTags;
		private readonly List<Tuple<string, string>> blockCommentTags;
		private readonly List<Tuple<char, char>> identifierSeparators;
		private readonly List<Tuple<char, char>> stringSeparators;
		/// <summary>
		/// Context per line number, each built from the previous line's context; null marks a line
		/// not yet computed or cleared by a later restyle.
		/// </summary>
		private readonly List<CustomIntellisenseContext> preceedingIntellisenseContexts = new List<CustomIntellisenseContext>();
		private readonly IScintilla scintilla;

		/// <summary>
		/// Style of the run not yet sent to the editor; StyleEnds resets it to Default.
		/// </summary>
		private CustomStyles currentStyle;
		private int currentStyleStartIndex;
		/// <summary>
		/// Cursor into text; token matchers leave it on their token's last character and
		/// StyleOneLine's loop steps past it.
		/// </summary>
		private int index;
		private string text;
		/// <summary>
		/// Set while earlier lines are lexed only to rebuild their contexts, so SetStyle sends
		/// nothing.
		/// </summary>
		private bool suppressStyling;

		public CustomStyler(IScintilla scintilla, IEnumerable<string> reservedWords, IEnumerable<Tuple<char, char>> identifierSeparators, IEnumerable<Tuple<char, char>> stringSeparators, IEnumerable<string> lineCommentTags, IEnumerable<Tuple<string, string>> blockCommentTags)
		{
			// The arguments are copied into new collections, so later changes to the caller's
			// sequences do not affect the styler.
			this.identifierSeparators = new List<Tuple<char, char>>(identifierSeparators);
			this.stringSeparators = new List<Tuple<char, char>>(stringSeparators);
			this.scintilla = scintilla;
			this.reservedWords = new HashSet<string>(reservedWords);
			this.lineCommentTags = new HashSet<string>(lineCommentTags);
			this.blockCommentTags = new List<Tuple<string, string>>(blockCommentTags);
		}

		public IList<Tuple<char, char>> IdentifierSeparators
		{
			// Returns the styler's own list, so changes made through it affect delimiter checks
			// and lexing of later lines.
			get { return identifierSeparators; }
		}

		public IList<Tuple<char, char>> StringSeparators
		{
			get { return stringSeparators; }
		}

		/// <summary>
		/// Whether the character is a word delimiter.
		/// </summary>
		public bool IsDelimiterChar(char c)
		{
			// Whitespace, the listed operator characters and both characters of every identifier
			// and string separator pair end a word; '.' is not listed, so "a.b" is one word unless
			// a separator pair uses '.'.
			if (char.IsWhiteSpace(c) || "(),/+-*%&=<>~^!#".IndexOfOrdinal(c) != -1)
			{
				return true;
			}

			foreach (var str in this.identifierSeparators)
			{
				if (c == str.Item1 || c == str.Item2)
				{
					return true;
				}
			}

			foreach (var str in this.stringSeparators)
			{
				if (c == str.Item1 || c == str.Item2)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Whether the word corresponding to the character at the specified position is preceded by the specified word (not taking into account whitespace before end of line).
		/// </summary>
		public bool IsPreceededBy(string word, int position)
		{
			char chr;

			// Reads the editor document through CharAt rather than text, skipping whitespace
			// backwards from position itself, so position may sit on trailing spaces after the
			// word.
			for (; position >= 0; position--)
			{
				chr = this.scintilla.CharAt(position);
				if (!char.IsWhiteSpace(chr))
				{
					break;
				}
			}

			int i;

			// Compares the word from its last character backwards, case-sensitively; reaching the
			// document start before the word is used up leaves i at 0 or more and yields false.
			for (i = word.Length - 1; position >= 0 && i >= 0; position--, i--)
			{
				chr = this.scintilla.CharAt(position);
				if (chr != word[i])
				{
					return false;
				}
			}

			// The whole word matched, and it counts only if a delimiter or the document start
			// precedes it. Example: in "x FROM  " with position on the last space and word "FROM",
			// the spaces are skipped, FROM matches and the space before it is a delimiter, so the
			// result is true; in "xFROM" it is false.
			if (i < 0)
			{
				if (position >= 0)
				{
					chr = this.scintilla.CharAt(position);
					return IsDelimiterChar(chr);
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Whether the specified word is a reservered word (case-insensitively).
		/// </summary>
		public bool IsReservedWord(string word)
		{
			// Scans every entry with OrdinalIgnoreCase instead of using the set's own lookup, so
			// "select" matches a stored "SELECT".
			return this.reservedWords.Any(rw => rw.Equals(word, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Styles the specified text
		/// </summary>
		/// <param name="textToStyle">Text to style.</param>
		/// <param name="startPositionAbsolute">Text start position in the Text Area (document).</param>
		/// <param name="lineNumber">Line number of the line of text to style.</param>
		/// <param name="caretPositionInLineText">Optional character position in text</param>
		/// <returns>A styling context</returns>
		public CustomIntellisenseContext PerformStyling(string textToStyle, int startPositionAbsolute, int lineNumber, int caretPositionInLineText = -1)
		{
			// Runs before StartStyling; it relexes earlier lines with output suppressed and clears
			// cached contexts from this line on.
			CustomIntellisenseContext preceedingIntellisenseContext = this.GetPreceedingIntellisenseContext(lineNumber);
			CustomIntellisenseContext intellisenseContext = new CustomIntellisenseContext(textToStyle, caretPositionInLineText, preceedingIntellisenseContext);

			this.scintilla.StartStyling(startPositionAbsolute, 255);
			this.StyleOneLine(textToStyle, intellisenseContext);

			// Caching this line's context lets a later line chain from it without relexing.
			this.preceedingIntellisenseContexts[lineNumber] = intellisenseContext;
			// StyleOneLine leaves the final run pending with the cursor on the last character, so
			// this flushes it; for empty text the cursor is -1 and nothing is sent.
			this.StyleEnds();

			return intellisenseContext;
		}

		private CustomIntellisenseContext GetPreceedingIntellisenseContext(int lineNumber)
		{
			// Grow the Intellisense Contexts as needed.
			while (this.preceedingIntellisenseContexts.Count <= lineNumber)
			{
				this.preceedingIntellisenseContexts.Add(null);
			}

			// Clear any later Intellisense Contexts (they are invalid after editing).
			for (var i = lineNumber; i < this.preceedingIntellisenseContexts.Count; i++)
			{
				// Stops at the first uncached entry, so only the unbroken run of cached contexts
				// from lineNumber onward is cleared.
				if (this.preceedingIntellisenseContexts[i] == null)
				{
					break;
				}

				this.preceedingIntellisenseContexts[i] = null;
			}

			// Look for an Intellisense Context preceeding the requested line number.
			CustomIntellisenseContext preceedingIntellisenseContext = null;
			int styleLineNumber = lineNumber;
			while (styleLineNumber > 0 && preceedingIntellisenseContext == null)
			{
				styleLineNumber--;
				preceedingIntellisenseContext = this.preceedingIntellisenseContexts[styleLineNumber];
			}

			// Style lines to create Intellisense Contexts up to and including the line preceding the requested line number.
			// We don't need to style the lines as there is no need to give visual feedback on this.
			this.suppressStyling = true;
			try
			{
				for (var i = preceedingIntellisenseContext == null ? styleLineNumber : styleLineNumber + 1; i < lineNumber; i++)
				{
					string line = this.scintilla.GetLine(i);
					// Int32.MaxValue as caret position lies beyond any index in the line.
					CustomIntellisenseContext context = new CustomIntellisenseContext(line, Int32.MaxValue, preceedingIntellisenseContext);
					this.StyleOneLine(line, context);
					preceedingIntellisenseContext = context;
					this.preceedingIntellisenseContexts[i] = preceedingIntellisenseContext;
				}
			}
			finally
			{
				this.suppressStyling = false;
			}

			return preceedingIntellisenseContext;
		}

		private void HandleDefault(CustomIntellisenseContext intellisenseContext)
		{
			if (this.currentStyle == CustomStyles.Default)
			{
				// Only a character at index 0 or right after a delimiter starts a word; others
				// stay in the pending Default run.
				if (this.index == 0 || this.IsDelimiterCharAt(this.index - 1)) // Start of method or type
				{
					this.MatchAndStyleMethodOrReservedWord(intellisenseContext);
				}
			}
		}

		private bool IsDelimiterCharAt(int i)
		{
			// Positions past the end count as delimiters, like the end of the line.
			if (i >= this.text.Length)
			{
				return true;
			}
			else
			{
				return this.IsDelimiterChar(this.text[i]);
			}
		}

		private bool MatchIdentifierStart(out string match)
		{
			// Tries each pair's opening character in list order and consumes the first that
			// matches; the pair's closing character is returned for the caller's scan.
			foreach (Tuple<char, char> pair in identifierSeparators)
			{
				string sequence = new string(pair.Item1, 1);
				if (this.Match(sequence))
				{
					match = new string(pair.Item2, 1);
					return true;
				}
			}

			match = null;
			return false;
		}

		private bool MatchIdentifierMiddle(out string match)
		{
			foreach (Tuple<char, char> pair in identifierSeparators)
			{
				// Example: for a pair ('[', ']') this matches "].[", the first part's closer, a
				// dot and the second part's opener.
				string sequence = new string(pair.Item2, 1) + "." + new string(pair.Item1, 1);
				if (this.Match(sequence))
				{
					match = new string(pair.Item2, 1);
					return true;
				}
			}

			match = null;
			return false;
		}

		private bool Match(string sequence)
		{
			// A sequence running past the end never matches, and the cursor moves only on a full,
			// case-insensitive match.
			if (this.index + sequence.Length > this.text.Length)
			{
				return false;
			}

			for (int i = 0; i < sequence.Length; i++)
			{
				if (char.ToLowerInvariant(this.text[this.index + i]) != char.ToLowerInvariant(sequence[i]))
				{
					return false;
				}
			}

			this.index += sequence.Length;
			return true;
		}

		private void MatchAndStyleColumnIdentifier(CustomIntellisenseContext intellisenseContext)
		{
			string endIdentifier;
			// The whole identifier, openers and closers included, becomes one Identifier run.
			this.StyleStarts(CustomStyles.Identifier);

			// A one-element array so both predicate lambdas can share and change the flag.
			var isEscaped = new[] { false };

			// Match the table name
			string tableName = null;
			string columnName = null;
			var tStart = 0;
			var tEnd = 0;
			if (this.MatchIdentifierStart(out endIdentifier))
			{
				Func<char, char, char, bool> stepCondition = (p, c, n) =>
				{
					// A closer followed by another closer is an escape: the first sets the flag,
					// the second clears it, and both are stepped over; an unescaped closer stops
					// the scan on it.
					if (c == endIdentifier[0])
					{
						if (isEscaped[0])
						{
							isEscaped[0] = false;
							return true;
						}

						if (n == endIdentifier[0])
						{
							isEscaped[0] = true;
							return true;
						}

						return false;
					}

					return true;
				};

				tStart = this.index;
				if (this.StepWhile(stepCondition, out bool stoppedByEof))
				{
					// When stopped by a closer the name ends just before it; at end of line it
					// runs to the end. Example: with ('[', ']') and "[a]]b].[c]", the scan runs
					// from 1 and stops on the closer at 5, so tEnd is 4 and "a]]b" becomes
					// tableName "a]b".
					tEnd = stoppedByEof ? this.index : this.index - 1;
					var tLength = this.index - tStart;
					tableName = this.text.Substring(tStart, tLength).ReplaceOrdinal(endIdentifier + endIdentifier, endIdentifier);
				}
				else
				{
					// Nothing stepped means the closer came straight after the opener, giving an
					// empty name.
					tableName = string.Empty;
					tEnd = this.index;
				}
			}

			// Match the column name
			var cStart = 0;
			var cEnd = 0;
			// Continuing the example, "].[" matches at 5, the column scan runs from 8 and stops at
			// 9, so columnName is "c" with cStart and cEnd both 8; the cursor stays on the final
			// closer, which StyleEnds includes.
			if (this.MatchIdentifierMiddle(out endIdentifier))
			{
				Func<char, char, char, bool> stepCondition = (p, c, n) =>
				{
					if (c == endIdentifier[0])
					{
						if (isEscaped[0])
						{
							isEscaped[0] = false;
							return true;
						}

						if (n == endIdentifier[0])
						{
							isEscaped[0] = true;
							return true;
						}

						return false;
					}

					return true;
				};

				cStart = this.index;
				// Reset so escape state from the first part cannot carry into the second.
				isEscaped[0] = false;
				if (this.StepWhile(stepCondition, out bool stoppedByEof))
				{
					cEnd = stoppedByEof ? this.index : this.index - 1;
					var cLength = this.index - cStart;
					columnName = this.text.Substring(cStart, cLength).ReplaceOrdinal(endIdentifier + endIdentifier, endIdentifier);
				}
				else
				{
					columnName = string.Empty;
					cEnd = this.index;
				}
			}

			if (tableName != null)
			{
				if (columnName != null)
				{
					intellisenseContext.TableAndColumnAt(tStart, tEnd, tableName, cStart, cEnd);
				}
				else
				{
					intellisenseContext.TableOrColumnAt(tStart, tEnd);
					// With no second part the single name is reported as table or column; copying
					// it keeps the emptiness check below from failing only because there is no
					// column part.
					columnName = tableName;
				}

				// An empty part, as in "[]", turns the whole run Invalid.
				if (string.IsNullOrEmpty(tableName) || string.IsNullOrEmpty(columnName))
				{
					this.currentStyle = CustomStyles.Invalid;
				}
			}

			this.StyleEnds();
		}

		private void MatchAndStyleMethodOrReservedWord(CustomIntellisenseContext intellisenseContext)
		{
			this.StyleStarts(CustomStyles.Default);

			// We expect a delimiter at all other positions than this one, otherwise we wouldn't
			// have browsed to here. We use the last position, however, in order to overcome some
			// limitations in the editor component (when styling every line, the delimiter may
			// come in the next line, specifically when ends with newline in a serialized string).
			int start = this.index;
			bool stoppedByEndOfLine;
			// The predicate tests the next character, so stepping stops on the word's last
			// character before a delimiter, or runs to the end. Example: in "abc d" from 0 it
			// stops at 2 and endForStyling is 3; in a line ending "xy" from 0 it reaches 2, the
			// end, and endForStyling is 2.
			this.StepWhile((p, c, n) => !this.IsDelimiterChar(n), out stoppedByEndOfLine);
			int end = this.index; // Exclusive
			int endForStyling = end - start + (stoppedByEndOfLine ? 0 : 1);
			string word = this.text.Substring(start, endForStyling);

			// Words starting with a digit stay Default and are not reported to the context.
			if (char.IsDigit(word[0]))
			{
				this.currentStyle = CustomStyles.Default;
			}
			else if (this.IsReservedWord(word))
			{
				this.currentStyle = CustomStyles.ReservedWord;
				intellisenseContext.ReservedWordAt(start, end);
			}
			else
			{
				intellisenseContext.MethodOrReservedWordAt(start, end);
			}

			this.StyleEnds();
		}

		private void MatchAndStyleString()
		{
			this.StyleStarts(CustomStyles.String);

			// The string closes on the same character that opened it.
			char startChar = this.text[this.index];
			this.index++;

			// A character right after a backslash does not close the string. Example: in "a\"b"
			// with its quotes, the quote at 3 is stepped over and the scan stops on the quote at
			// 5.
			Func<char, char, char, bool> stepCondition = (p, c, n) => p == '\\' || c != startChar;
			this.StepWhile(stepCondition, out bool stoppedByEof);

			// No closing character before the end of line makes the rest of the line Invalid.
			if (stoppedByEof)
			{
				this.currentStyle = CustomStyles.Invalid;
			}

			this.StyleEnds();
		}

		private void SetStyle(CustomStyles style, string styledText)
		{
			if (this.suppressStyling)
			{
				return;
			}

			// SetStyling receives the run's length in bytes of the editor's encoding, not in
			// chars, so a character encoded as two bytes counts 2.
			int charLength = this.scintilla.Encoding.GetByteCount(styledText);
			this.scintilla.SetStyling(charLength, (int)style);
		}

		/// <summary>
		/// Steps while the provided predicate is true.
		/// </summary>
		/// <param name="predicate">The predicate. If it returns <c>true</c>, stepping continues. If it returns <c>false</c>, stepping
		/// interupts and the character is not stepped past.</param>
		/// <param name="stoppedDueToEndOfLine">Whether stepping reached the end of the text.</param>
		/// <returns>Whether anything was stepped at all.</returns>
		private bool StepWhile([InstantHandle] Func<char, char, char, bool> predicate, out bool stoppedDueToEndOfLine)
		{
			int start = this.index;
			// Cleared only when the predicate rejects a character, so a call starting at or past
			// the end reports end of text and returns false.
			stoppedDueToEndOfLine = true;
			while (this.index < this.text.Length)
			{
				// Outside the text the previous and next characters are given as '\0'.
				char p = this.index > 0 ? this.text[this.index - 1] : '\0';
				char c = this.text[this.index];
				char n = (this.index + 1) < this.text.Length ? this.text[this.index + 1] : '\0';
				if (!predicate(p, c, n))
				{
					stoppedDueToEndOfLine = false;
					break;
				}

				this.index++;
			}

			return this.index > start;
		}

		private void StyleEnds()
		{
			// Matchers that ran to the end leave the cursor at text.Length; clamping to the last
			// character keeps the inclusive substring in range.
			if (this.index >= this.text.Length)
			{
				this.index = this.text.Length - 1;
			}

			// The run includes the cursor's character, and the next run starts after it.
			int length = this.index - this.currentStyleStartIndex + 1;
			if (length > 0)
			{
				string styledText = this.text.Substring(this.currentStyleStartIndex, length);
				this.SetStyle(this.currentStyle, styledText);
			}

			this.currentStyle = CustomStyles.Default;
			this.currentStyleStartIndex = this.index + 1;
		}

		private void StyleOneLine(string textToStyle, CustomIntellisenseContext intellisenseContext)
		{
			this.text = textToStyle;
			this.index = 0;
			// At index 0 this flushes nothing and restarts the pending run at 0, dropping any
			// start position left from the previous line.
			this.StyleStarts(CustomStyles.Default);
			while (this.index < this.text.Length)
			{
				char chr = this.text[this.index];
				bool matched = false;
				// A backslash outside strings and comments skips the next character, so neither
				// starts a token; both stay in the pending run.
				if (chr == '\\')
				{
					this.index++;
				}
				else
				{
					if (!matched)
					{
						// Checks run in order: line comment, block comment, identifier, string,
						// then delimiter or word. Only a tag's first character is tested here; the
						// first tag whose first character matches decides, and if no full tag
						// follows, the later checks still run.
						foreach (string commentTag in this.lineCommentTags)
						{
							if (chr == commentTag[0])
							{
								matched = this.MatchAndStyleLineComment();
								break;
							}
						}
					}

					if (!matched)
					{
						foreach (Tuple<string, string> pair in this.blockCommentTags)
						{
							if (chr == pair.Item1[0])
							{
								// MatchAndStyleBlockComment returns its last scan's end-of-text
								// flag, so a comment closed within the line leaves matched false
								// and the later checks run against chr, the character read before
								// the comment.
								matched = this.MatchAndStyleBlockComment();
								break;
							}
						}
					}

					if (!matched)
					{
						foreach (Tuple<char, char> pair in this.identifierSeparators)
						{
							if (chr == pair.Item1)
							{
								this.MatchAndStyleColumnIdentifier(intellisenseContext);
								matched = true;
								break;
							}
						}
					}

					if (!matched)
					{
						foreach (Tuple<char, char> pair in this.stringSeparators)
						{
							if (chr == pair.Item1)
							{
								this.MatchAndStyleString();
								matched = true;
								break;
							}
						}
					}

					if (!matched)
					{
						// Delimiters are reported to the context with their position; any other
						// character may start a word.
						if (this.IsDelimiterChar(chr))
						{
							intellisenseContext.CharAt(chr, this.index);
						}
						else
						{
							this.HandleDefault(intellisenseContext);
						}
					}
				}

				this.index++;
			}

			// The loop ends one past the last character; stepping back puts the cursor on it,
			// where PerformStyling's StyleEnds expects it, and '\0' marks the end of the line for
			// the context.
			this.index--;
			intellisenseContext.CharAt('\0', this.index);
		}

		private bool MatchAndStyleLineComment()
		{
			foreach (string commentTag in this.lineCommentTags)
			{
				int i = this.index;
				// Compares ordinally against every tag in turn, not only the one whose first
				// character matched.
				if (this.text.Substring(i, this.text.Length - i).StartsWith(commentTag, StringComparison.Ordinal))
				{
					this.StyleStarts(CustomStyles.LineComment);
					// The comment takes the rest of the line; StyleEnds clamps the cursor back to
					// the last character.
					this.index = this.text.Length;
					this.StyleEnds();
					return true;
				}
			}

			return false;
		}

		private bool MatchAndStyleBlockComment()
		{
			foreach (Tuple<string, string> tag in this.blockCommentTags)
			{
				int i = this.index;
				if (this.text.Substring(i, this.text.Length - i).StartsWith(tag.Item1, StringComparison.Ordinal))
				{
					this.StyleStarts(CustomStyles.BlockComment);
					// Skipping the opener keeps its characters from being taken as part of the
					// closer.
					this.index += tag.Item1.Length;

					Func<char, char, char, bool> stepCondition = (p, c, n) => p == '\\' || c != tag.Item2[tag.Item2.Length - 1];
					var stoppedByEof = false;
					var done = false;
					while (!done)
					{
						this.StepWhile(stepCondition, out stoppedByEof);
						// The loop also ends once the cursor plus the closer's length reaches the
						// text length, whether or not a closer is there.
						if (this.index + tag.Item2.Length < this.text.Length && !this.text.Substring(this.index - 1, tag.Item2.Length).StartsWith(tag.Item2, StringComparison.Ordinal))
						{
							index++;
						}
						else
						{
							done = true;
						}
					}

					this.StyleEnds();
					return stoppedByEof ? true : false;
				}
			}

			return false;
		}

		private void StyleStarts(CustomStyles style)
		{
			// Flushes the pending run up to but excluding the cursor, then starts the new style at
			// the cursor.
			int length = this.index - this.currentStyleStartIndex;
			if (length > 0)
			{
				string styledText = this.text.Substring(this.currentStyleStartIndex, length);
				this.SetStyle(this.currentStyle, styledText);
			}

			this.currentStyle = style;
			this.currentStyleStartIndex = this.index;
		}
	}
}
