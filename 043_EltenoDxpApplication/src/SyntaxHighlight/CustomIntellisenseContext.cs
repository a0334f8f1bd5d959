/*
 * Tracks where a caret sits in a line of query text: whether it is inside a table, column, method
 * or reserved-word token, the partial word typed up to it, and which argument of which
 * parenthesized method call contains it. A scanner feeds it every character through CharAt and
 * each recognized token span through MethodAt, ReservedWordAt, TableAndColumnAt and the similar
 * methods, in text order. Each span that reaches the caret first calls Reset, so the last such
 * span decides the flags. A context built from a preceding one copies its state and shifts every
 * stored index left by the preceding text's length, so scanning can continue on the next line.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.SyntaxHighlight {
	internal sealed class CustomIntellisenseContext {
		/// <summary>
		/// Caret index within text; every span and nesting check compares against it.
		/// </summary>
		private readonly int position;
		private readonly string text;

		/// <summary>
		/// Innermost parenthesis level still open, or null at top level; outer levels are reached
		/// through Outer.
		/// </summary>
		private NestingLevel currentNesting;
		/// <summary>
		/// Name from the last MethodAt call, used to label the level opened by the next '(' and
		/// then cleared.
		/// </summary>
		private string lastSeenMethod;
		/// <summary>
		/// Innermost parenthesis level known to contain the caret, or null; IsInMethodArgument
		/// reads it.
		/// </summary>
		private NestingLevel nestingOfCaretPosition;
		private readonly List<Part> parts = new List<Part>();
		/// <summary>
		/// Comma-separated segments outside any parentheses; the first starts at index 0 and each
		/// top-level comma closes the last one and opens another.
		/// </summary>
		private readonly List<NestingLevel> toplevelExpressions = new List<NestingLevel>();

		public CustomIntellisenseContext(string text, int caretPositionInCurrentLine, CustomIntellisenseContext preceeding) {
			this.text = text;
			position = caretPositionInCurrentLine;
			if (preceeding == null) {
				PartialWord = string.Empty;
				toplevelExpressions.Add(new NestingLevel(null, 0, null));
			}
			else {
				// For example, a level opened at index 12 of a 20-character preceding line is
				// stored at -8, so it still lies before any caret in the new line.
				var delta = preceeding.text.Length;
				//
				// Copy the current state from the preceeding context.
				//
				InTable = preceeding.InTable;
				InColumn = preceeding.InColumn;
				InMethod = preceeding.InMethod;
				InReservedWord = preceeding.InReservedWord;
				TableName = preceeding.TableName;
				ColumnName = preceeding.ColumnName;
				PartialWord = preceeding.PartialWord;
				PreceedingChar = preceeding.PreceedingChar;
				PreceedingStyle = preceeding.PreceedingStyle;

				//
				// Find the correct nesting level for the current position.
				//
				var cloneDictionary = new Dictionary<NestingLevel, NestingLevel>();

				// One cloneDictionary is shared by all copies so that levels reachable from
				// several places map to a single clone; the reference check Outer ==
				// nestingOfCaretPosition in CharAt depends on this.
				currentNesting = preceeding.currentNesting == null
					? null
					: preceeding.currentNesting.Copy(cloneDictionary, delta);

				lastSeenMethod = preceeding.lastSeenMethod;

				nestingOfCaretPosition = preceeding.nestingOfCaretPosition == null
					? null
					: preceeding.nestingOfCaretPosition.Copy(cloneDictionary, delta);

				//
				// Copy top level parts.
				//
				parts.AddRange(preceeding.parts.Select(p => new Part(p.StartIndex - delta, p.EndIndex - delta)));
				toplevelExpressions.AddRange(preceeding.toplevelExpressions.Select(e => e.Copy(cloneDictionary, delta)));

			}
		}

		public string ColumnName {
			get;
			private set;
		}

		public bool InColumn {
			get;
			private set;
		}

		public bool InMethod {
			get;
			private set;
		}

		public bool InParenthesisIdentifier {
			get {
				return InColumn || InTable;
			}
		}

		public bool InReservedWord {
			get;
			private set;
		}

		public bool InTable {
			get;
			private set;
		}

		public bool InWhitespaceIdentifier {
			get {
				return InColumn || InTable;
			}
		}

		/// <summary>
		/// Text from the token start up to the caret, with each doubled "]]" collapsed to "]".
		/// </summary>
		public string PartialWord {
			get;
			private set;
		}

		public char PreceedingChar {
			get;
			private set;
		}

		public CustomStyles PreceedingStyle {
			get;
			private set;
		}

		public string TableName {
			get;
			private set;
		}

		public void AddPart(int startIndex, int endIndex) {
			parts.Add(new Part(startIndex, endIndex));
		}

		/// <summary>
		/// currentLevel is captured before the switch, so for '(' it is the enclosing level and for
		/// ')' it is the level being closed. The caret level is only replaced when none is set or
		/// the new level sits directly inside it, so as scanning descends the innermost level
		/// containing the caret is kept.
		/// </summary>
		public void CharAt(char c, int index) {
			var currentLevel = currentNesting;
			switch (c) {
				case '(': {
					StartNestlingLevelAt(index);
					break;
				}
				case ')': {
					EndCurrentNestlingLevelAt(index);
					break;
				}

				case ',': {
					var isTopLevel = true;
					if (currentLevel != null) {
						isTopLevel = false;
						currentLevel.AddPart(index);
					}
					if (isTopLevel) {
						// A top-level comma at index 10 ends the current segment at 9 and starts
						// the next one at 10.
						toplevelExpressions[toplevelExpressions.Count - 1].EndIndex = index - 1;
						toplevelExpressions.Add(new NestingLevel(null, index, null));
					}
					break;
				}
			}

			if (currentLevel != null && currentLevel.Contains(position)) {
				if (nestingOfCaretPosition == null || currentLevel.Outer == nestingOfCaretPosition) {
					nestingOfCaretPosition = currentLevel;
				}
			}
		}

		/// <summary>
		/// Returns false with -1 when no level holds the caret or that level had no method name, as
		/// with plain grouping parentheses.
		/// </summary>
		public bool IsInMethodArgument(out string methodName, out int argumentIndex) {
			var nest = nestingOfCaretPosition;
			if (nest == null || string.IsNullOrEmpty(nest.MethodName)) {
				methodName = null;
				argumentIndex = -1;
				return false;
			}
			methodName = nest.MethodName;
			argumentIndex = nest.GetPartIndex(position);
			return true;
		}

		public void MethodAt(int startIndex, int endIndex, string methodName) {
			// The end is widened by one so a caret just after the token still counts: for a span
			// of 4..7, a caret at 8 matches.
			if (startIndex <= position && position <= endIndex + 1) {
				Reset();
				SetPreceedingChar(startIndex - 1);
				InMethod = true;
				SetPartialWord(startIndex);
			}
			// Recorded even when the caret is elsewhere, so the following '(' is labeled with this
			// method.
			lastSeenMethod = methodName;
		}

		public void MethodOrReservedWordAt(int startIndex, int endIndex) {
			if (startIndex <= position && position <= endIndex + 1) {
				Reset();
				SetPreceedingChar(startIndex - 1);
				InMethod = true;
				InReservedWord = true;
				SetPartialWord(startIndex);
			}
		}

		public void ReservedWordAt(int startIndex, int endIndex) {
			if (startIndex <= position && position <= endIndex + 1) {
				Reset();
				SetPreceedingChar(startIndex - 1);
				InReservedWord = true;
				SetPartialWord(startIndex);
			}
		}

		/// <summary>
		/// A caret up to one past the table part is in the table; from columnStartIndex on it is in
		/// the column. A caret between these two ranges sets only TableName. With a table at 0..4
		/// and a column at 6..9, a caret at 5 is in the table and a caret at 6 is in the column
		/// with an empty partial word.
		/// </summary>
		public void TableAndColumnAt(int tableStartIndex, int tableEndIndex, string tableName, int columnStartIndex, int columnEndIndex) {
			if (tableStartIndex <= position && position <= columnEndIndex + 1) {
				Reset();
				SetPreceedingChar(tableStartIndex - 2);
				TableName = tableName;
				if (position <= tableEndIndex + 1) {
					InTable = true;
					SetPartialWord(tableStartIndex);
				}
				else if (columnStartIndex <= position) {
					InColumn = true;
					SetPartialWord(columnStartIndex);
				}
			}
		}

		public void TableOrColumnAt(int startIndex, int endIndex) {
			if (startIndex <= position && position <= endIndex + 1) {
				Reset();
				SetPreceedingChar(startIndex - 2);
				InTable = true;
				InColumn = true;
				SetPartialWord(startIndex);
			}
		}

		/// <summary>
		/// An unmatched ')' with no open level is ignored. Closing clears the caret level only if
		/// the caret lies past this level's end.
		/// </summary>
		private void EndCurrentNestlingLevelAt(int endIndex) {
			NestingLevel n = currentNesting;
			if (n != null) {
				currentNesting = n.Outer;
				n.EndIndex = endIndex;

				if (nestingOfCaretPosition == n && !n.Contains(position)) {
					nestingOfCaretPosition = null;
				}
			}
		}

		private void Reset() {
			InTable = false;
			InColumn = false;
			InMethod = false;
			InReservedWord = false;
			TableName = null;
			ColumnName = null;
			PartialWord = string.Empty;
			PreceedingChar = '\0';
		}

		private void SetPartialWord(int startIndex) {
			// The span checks ensure startIndex is at most position, so the length is never
			// negative. The token is at the caret, so the current level becomes the caret level.
			PartialWord = text.Substring(startIndex, position - startIndex).ReplaceOrdinal("]]", "]");
			nestingOfCaretPosition = currentNesting;
		}

		private void SetPreceedingChar(int index) {
			// A token at the start of the line has no preceding character and gets '\0'.
			PreceedingChar = index < 0 ? '\0' : text[index];
		}

		private void StartNestlingLevelAt(int startIndex, string keyword = null) {
			// The shown callers pass no keyword, so the label comes from lastSeenMethod. Clearing
			// it means a later '(' with no method before it opens an unnamed level.
			var methodName = keyword ?? lastSeenMethod;
			currentNesting = new NestingLevel(methodName, startIndex, currentNesting);
			lastSeenMethod = null;
		}

		[DoNotUseOutsideAssembly]
		internal class Part {
			private readonly int endIndex;
			private readonly int startIndex;

			public Part(int startIndex, int endIndex) {
				this.startIndex = startIndex;
				this.endIndex = endIndex;
			}

			public int EndIndex => endIndex;

			/// <summary>
			/// Both ends count: 3..5 gives 3.
			/// </summary>
			public int Length => EndIndex - StartIndex + 1;

			public int StartIndex => startIndex;

			public bool Contains(int index) {
				return StartIndex <= index && index <= EndIndex + 1 ? true : false;
			}
		}

		/// <summary>
		/// One parenthesized region: the first start index is the '(' and each later one is a comma
		/// inside it. EndIndex stays int.MaxValue while the level is open.
		/// </summary>
		private class NestingLevel {
			private readonly string methodName;
			private readonly NestingLevel outer;
			private readonly List<int> startIndicesOfParts = new List<int>();

			public NestingLevel(string methodName, int startIndex, NestingLevel outer) {
				this.methodName = methodName;
				startIndicesOfParts.Add(startIndex);
				this.outer = outer;
				EndIndex = int.MaxValue;
			}

			public int EndIndex {
				get; set;
			}

			public string MethodName => methodName;

			public NestingLevel Outer => outer;

			public void AddPart(int index) {
				startIndicesOfParts.Add(index);
			}

			public bool Contains(int index) {
				return startIndicesOfParts[0] <= index && index <= EndIndex ? true : false;
			}

			/// <summary>
			/// Memoized recursion copies Outer first so shared ancestors are cloned once. An open
			/// level's int.MaxValue is not shifted, so it stays open.
			/// </summary>
			public NestingLevel Copy(Dictionary<NestingLevel, NestingLevel> cloneDictionary, int offset) {
				NestingLevel result;
				if (cloneDictionary.TryGetValue(this, out result)) {
					return result;
				}
				var clonedOuter = Outer == null ? null : Outer.Copy(cloneDictionary, offset);
				result = new NestingLevel(MethodName, 0, clonedOuter);
				result.startIndicesOfParts.Clear();
				result.startIndicesOfParts.AddRange(startIndicesOfParts.Select(i => i - offset));
				result.EndIndex = EndIndex < int.MaxValue ? EndIndex - offset : int.MaxValue;
				cloneDictionary.Add(this, result);
				return result;
			}

			public int GetPartIndex(int index) {
				if (!Contains(index)) {
					return -1;
				}
				var result = 0;
				// Counts commas strictly before index: with '(' at 5 and commas at 9 and 14, index
				// 12 gives 1, index 14 gives 1 and index 15 gives 2.
				while (result + 1 < startIndicesOfParts.Count && startIndicesOfParts[result + 1] < index) {
					result++;
				}
				return result;
			}
		}
	}
}
