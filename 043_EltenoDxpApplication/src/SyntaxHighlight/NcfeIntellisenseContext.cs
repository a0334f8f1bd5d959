using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Application.SyntaxHighlight
{
	internal sealed class NcfeIntellisenseContext
	{
		private readonly List<Part> parts = new List<Part>();
		private readonly List<NestingLevel> toplevelExpressions = new List<NestingLevel>();
		
		private readonly int position;
		private readonly string text;

		private NestingLevel currentNesting;
		private string lastSeenMethod;
		private NestingLevel nestingOfCaretPosition;

		/// <param name="text">The text located at the current row</param>
		/// <param name="caretPositionInCurrentLine">The position of the caret within the expression</param>
		/// <param name="preceeding">The context object for the expression preceeding the current one, or null if this is the first one. The preceeding object must be the same instance that was produced for the partial expression before the current one was inserted.</param>
		public NcfeIntellisenseContext(string text, int caretPositionInCurrentLine, NcfeIntellisenseContext preceeding)
		{
			this.text = text;
			position = caretPositionInCurrentLine;

			if (preceeding == null)
			{
				PartialWord = string.Empty;
				toplevelExpressions.Add(new NestingLevel(null, 0, null));
				return;
			}

			var delta = preceeding.text.Length;
			this.InTable = preceeding.InTable;
			this.InColumn = preceeding.InColumn;
			this.InMethod = preceeding.InMethod;
			this.InReservedWord = preceeding.InReservedWord;
			this.InDocumentProperty = preceeding.InDocumentProperty;
			this.InTableProperty = preceeding.InTableProperty;
			this.InColumnProperty = preceeding.InColumnProperty;
			this.InComment = preceeding.InComment;
			this.TableName = preceeding.TableName;
			this.ColumnName = preceeding.ColumnName;
			this.PartialWord = preceeding.PartialWord;
			this.PreceedingChar = preceeding.PreceedingChar;

			var cloneDictionary = new Dictionary<NestingLevel, NestingLevel>();
			// Clones share one dictionary so currentNesting, nestingOfCaretPosition and the
			// top-level chains keep pointing at the same copied instances, not at separate
			// duplicates of a common outer level.
			this.currentNesting = preceeding.currentNesting != null ? preceeding.currentNesting.Copy(cloneDictionary, delta) : null;
			this.lastSeenMethod = preceeding.lastSeenMethod;
			this.nestingOfCaretPosition = preceeding.nestingOfCaretPosition != null ? preceeding.nestingOfCaretPosition.Copy(cloneDictionary, delta) : null;
			
			// All stored indices are shifted left by the preceding text's length, so offsets stay
			// relative to this line; a part at 12..15 with a 10-character predecessor becomes 2..5
			// and may go negative.
			this.parts.AddRange(preceeding.parts.Select(p => new Part(p.StartIndex - delta, p.EndIndex - delta)));
			this.toplevelExpressions.AddRange(preceeding.toplevelExpressions.Select(e => e.Copy(cloneDictionary, delta)));
		}

		/// <summary>Gets the table name of the column if the context position is in a column.</summary>
		public string ColumnName { get; private set; }

		/// <summary>Gets a value indicating whether the context position is in a column.</summary>
		public bool InColumn { get; private set; }

		/// <summary>Gets a value indicating whether the context position is in a column property.</summary>
		public bool InColumnProperty { get; private set; }

		/// <summary>Gets a value indicating whether the context position is in a document property.</summary>
		public bool InDocumentProperty { get; private set; }

		/// <summary>Gets a value indicating whether the context position is in a method (or preceeded by one).</summary>
		public bool InMethod { get; private set; }

		/// <summary>Gets a value indicating whether the context position is in a square-parenthesis separator.</summary>
		public bool InParenthesisIdentifier { get { return InColumn || InTable; } }

		/// <summary>Gets a value indicating whether the context position is in a position considered to be an aggregated data set.</summary>
		public bool InPostAggregate { get { return IsIndexInPostAggregate(this.position); } }

		/// <summary>Gets a value indicating whether the context position is in a reserved word.</summary>
		public bool InReservedWord { get; private set; }

		/// <summary>Gets a value indicating whether the context position is in a table.</summary>
		public bool InTable { get; private set; }

		/// <summary>Gets a value indicating whether the context position is in a table property.</summary>
		public bool InTableProperty { get; private set; }

		/// <summary>Gets a value indicating whether the context position is in a whitespace (or preceeded by one).</summary>
		public bool InWhitespaceIdentifier { get { return InColumn || InTable; } }

		/// <summary>Gets a value indicating whether the context position is in a comment.</summary>
		public bool InComment { get; private set; }

		/// <summary>Gets the partial word of the context position, if any.</summary>
		public string PartialWord { get; private set; }

		/// <summary>Gets the character preceeding the current word, or a null-character if nothing precedes the current word.</summary>
		public char PreceedingChar { get; private set; }

		/// <summary>Gets the table name of the partial word, if any.</summary>
		public string TableName { get; private set; }

		/// <summary> Adds a part of a [table] or [table]].[column] that has just ended inside the text. </summary>
		/// <param name="startIndex">The start index of the part.</param>
		/// <param name="endIndex">The end index of the part.</param>
		public void AddPart(int startIndex, int endIndex)
		{
			this.parts.Add(new Part(startIndex, endIndex));
		}

		/// <summary>Applies the char at the index to the context. Used for parenthesis etc.</summary>
		/// <param name="c">The char to process. E.g. '(' or ')'.</param>
		/// <param name="index">The index of the char.</param>
		public void CharAt(char c, int index)
		{
			var n = currentNesting;
			switch (c)
			{
				case '(':
					StartNestlingLevelAt(index);
					break;
				case ')':
					// Closing an OVER level first means ')' ends both the OVER clause and the
					// parenthesis that holds it; an OVER level has no ')' of its own.
					if (n != null && n.IsOver)
					{
						EndCurrentNestlingLevelAt(index);
					}
					EndCurrentNestlingLevelAt(index);
					break;
				case ',':
					var processed = true;
					if (n != null)
					{
						processed = false;
						if (n.IsOver)
						{
							EndCurrentNestlingLevelAt(index);
							// A comma ends an OVER clause and only counts as a top-level separator
							// when no level is left open; otherwise it is dropped.
							processed = (this.currentNesting == null);
						}
						else
						{
							n.AddPart(index);
						}
					}
					if (processed)
					{
						// The finished top-level expression ends just before the comma, and the
						// next one starts at the comma index itself.
						toplevelExpressions[toplevelExpressions.Count - 1].EndIndex = index - 1;
						toplevelExpressions.Add(new NestingLevel(null, index, null));
					}
					break;
			}
			// The caret level is only replaced by an inner one or set the first time, so a later
			// sibling level never overrides the innermost match.
			if (n != null && n.Contains(position) && (this.nestingOfCaretPosition == null || n.Outer == this.nestingOfCaretPosition))
			{
				this.nestingOfCaretPosition = n;
			}
		}

		/// <summary>
		/// Gets the method name and the index of the argument in that method at the current position. Returns false if current position is not in a method.
		/// </summary>
		/// <param name="methodName">Receives the method name of the current position, if in a method.</param>
		/// <param name="argumentIndex">Receives the index of the argument in the method, 0 for first, 1 for second, etc.</param>
		/// <returns>True if current position is in a method argument.</returns>
		public bool IsInMethodArgument(out string methodName, out int argumentIndex)
		{
			var n = this.nestingOfCaretPosition;
			if (n == null || string.IsNullOrEmpty(n.MethodName))
			{
				methodName = null;
				argumentIndex = -1;
				return false;
			}
			methodName = n.MethodName;
			// The argument index comes from the comma start indices recorded for this level, so it
			// is -1 if the caret lies outside it.
			argumentIndex = n.GetPartIndex(position);
			return true;
		}

		/// <summary>Returns whether the current position is within an OVER expression.</summary>
		/// <returns>True if the caret is nested inside an OVER expression.</returns>
		public bool IsInOver()
		{
			var n = nestingOfCaretPosition;
			while (n != null)
			{
				// Walks outward because the caret may sit in a nested call or CASE inside the OVER
				// clause.
				if ("OVER".Equals(n.MethodName, StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
				n = n.Outer;
			}
			return false;
		}

		/// <summary>Returns whether a specific position was a post-aggregate method.</summary>
		/// <param name="index">The index to return a state for.</param>
		/// <returns>Whether the position was after the first part of its top-level expression.</returns>
		public bool IsIndexInPostAggregate(int index)
		{
			foreach (var expression in this.toplevelExpressions)
			{
				if (expression.Contains(index))
				{
					// Any part after the first one, e.g. after a top-level THEN, counts as
					// post-aggregate.
					return expression.GetPartIndex(index) > 0;
				}
			}
			return false;
		}

		/// <summary>Process a method name at the given position.</summary>
		/// <param name="startIndex">The start index of the method. Don't include '(' if it is a method.</param>
		/// <param name="endIndex">The end index of the method.</param>
		/// <param name="methodName">The method name.</param>
		public void MethodAt(int startIndex, int endIndex, string methodName)
		{
			// endIndex + 1 lets a caret placed right after the last character still count as
			// inside the word.
			if (startIndex <= position && position <= endIndex + 1)
			{
				Reset();
				SetPreceedingChar(startIndex - 1);
				InMethod = true;
				SetPartialWord(startIndex);
			}
			// Recorded even outside the caret so the next '(' opens a level named after this
			// method.
			lastSeenMethod = methodName;
		}

		/// <summary>Process a possible method name or a reserved word at the given position.</summary>
		/// <param name="startIndex">The start index of the method/reserved word. Don't include '(' if it is a method/reserved word.</param>
		/// <param name="endIndex">The end index of the method/reserved word.</param>
		public void MethodOrReservedWordAt(int startIndex, int endIndex)
		{
			if (startIndex <= position && position <= endIndex + 1)
			{
				Reset();
				SetPreceedingChar(startIndex - 1);
				InMethod = true;
				InReservedWord = true;
				SetPartialWord(startIndex);
			}
		}

		/// <summary>Process a reserved word at the given position.</summary>
		/// <param name="startIndex">The start index of the reserved word.</param>
		/// <param name="endIndex">The end index of the reserved word.</param>
		/// <param name="word">The reserved word.</param>
		public void ReservedWordAt(int startIndex, int endIndex, string word)
		{
			if (startIndex <= position && position <= endIndex + 1)
			{
				Reset();
				SetPreceedingChar(startIndex - 1);
				InReservedWord = true;
				SetPartialWord(startIndex);
			}

			// A top-level THEN closes a pending OVER clause and then starts a new part of the
			// current top-level expression.
			if (word.Equals("then", StringComparison.OrdinalIgnoreCase))
			{
				var n = currentNesting;
				if (n != null && n.IsOver)
				{
					EndCurrentNestlingLevelAt(startIndex);
				}
				if (currentNesting == null)
				{
					toplevelExpressions[toplevelExpressions.Count - 1].AddPart(startIndex);
				}
			}
			if (word.Equals("case", StringComparison.OrdinalIgnoreCase))
			{
				// CASE opens a level like '(' and consumes any pending method name; END closes it,
				// so the two must stay balanced.
				StartNestlingLevelAt(startIndex);
				return;
			}
			if (word.Equals("end", StringComparison.OrdinalIgnoreCase))
			{
				EndCurrentNestlingLevelAt(endIndex);
				return;
			}

			if (word.Equals("OVER", StringComparison.OrdinalIgnoreCase))
			{
				// The OVER level starts after the keyword, so the keyword itself is not inside it.
				StartNestlingLevelAt(endIndex, "OVER");
			}
		}

		/// <summary>Produces the data for the collected table/column/property parts and clears them.</summary>
		/// <param name="tableName">When in a table [] or a column []].[] in the last part of this method, receives the name of the table name. Cannot be null if
		/// inTable or inColumn is true.</param>
		/// <param name="columnName">When in a column []].[] in the last part of ths method, receives the name of the column.</param>
		/// <param name="propertyName">Receives the property name of the currently analyzed position, is string.Empty if not in a property (could be in a column or a table).</param>
		public void StyledPreprocessor(out string tableName, out string columnName, out string propertyName)
		{
			tableName = null;
			columnName = null;
			propertyName = string.Empty;
			// One part is a document property, two are a table and its property, three are table,
			// column and property; other counts produce only the defaults.
			if (parts.Count == 1)
			{
				var part = parts[0];
				// Substring uses the inclusive end, which can throw if an index was shifted before
				// the start of this line's text.
				propertyName = text.Substring(part.StartIndex, part.Length);
				if (part.Contains(position))
				{
					Reset();
					InDocumentProperty = true;
					InTable = true;
					SetPartialWord(part.StartIndex);
				}
			}
			else if (parts.Count == 2)
			{
				var first = parts[0];
				var second = parts[1];
				tableName = text.Substring(first.StartIndex, first.Length);
				propertyName = text.Substring(second.StartIndex, second.Length);
				if (first.Contains(position))
				{
					Reset();
					InTable = true;
					SetPartialWord(first.StartIndex);
				}
				else if (second.Contains(position))
				{
					Reset();
					TableName = tableName;
					InColumn = true;
					InTableProperty = true;
					SetPartialWord(second.StartIndex);
				}
			}
			else if (parts.Count == 3)
			{
				var first = parts[0];
				var second = parts[1];
				var third = parts[2];
				tableName = text.Substring(first.StartIndex, first.Length);
				columnName = text.Substring(second.StartIndex, second.Length);
				propertyName = text.Substring(third.StartIndex, third.Length);
				if (first.Contains(position))
				{
					Reset();
					InTable = true;
					SetPartialWord(first.StartIndex);
				}
				else if (second.Contains(position))
				{
					Reset();
					TableName = tableName;
					InColumn = true;
					SetPartialWord(second.StartIndex);
				}
				else if (third.Contains(position))
				{
					Reset();
					TableName = tableName;
					InColumnProperty = true;
					ColumnName = columnName;
					SetPartialWord(third.StartIndex);
				}
			}
			// Parts are cleared on every call so the next bracket chain starts from zero.
			parts.Clear();
		}

		/// <summary>Type-processes a [table].[column] combination at the given indices of the expression.</summary>
		/// <param name="tableStartIndex">The start index of the table name.</param>
		/// <param name="tableEndIndex">The end index of the table name.</param>
		/// <param name="tableName">The name of the table.</param>
		/// <param name="columnStartIndex">The end index for the column (or start of the sqae bracket separator).</param>
		/// <param name="columnEndIndex">The end index of the column name.</param>
		public void TableAndColumnAt(int tableStartIndex, int tableEndIndex, string tableName, int columnStartIndex, int columnEndIndex)
		{
			if (tableStartIndex <= position && position <= columnEndIndex + 1)
			{
				Reset();
				// Minus two skips the opening '[' to reach the character before the identifier.
				SetPreceedingChar(tableStartIndex - 2);
				TableName = tableName;

				// The caret right after the table name still counts as in the table; between that
				// and columnStartIndex neither flag is set.
				if (position <= tableEndIndex + 1)
				{
					InTable = true;
					SetPartialWord(tableStartIndex);
					return;
				}
				else if (columnStartIndex <= position)
				{
					InColumn = true;
					SetPartialWord(columnStartIndex);
				}
			}
		}

		/// <summary>Type-processes a [table]|[column] which may be part of a [table].[column] or just a stand-alone one, depending on how the preceeding characters was processed.</summary> 
		/// <param name="startIndex">The start index of the table name, or the start index of the column name if this is within a table-column-combination.</param>
		/// <param name="endIndex">The start index of the column name, or end index of the table name if this is within a table-column-combination.</param>
		public void TableOrColumnAt(int startIndex, int endIndex)
		{
			if (startIndex <= position && position <= endIndex + 1)
			{
				Reset();
				SetPreceedingChar(startIndex - 2);
				InTable = true;
				InColumn = true;
				SetPartialWord(startIndex);
			}
		}

		/// <summary>
		/// Notifies the context that that a comment was found between (and including) these indices.
		/// </summary>
		/// <param name="startIndex">The start index where the comment prefix starts.</param>
		/// <param name="endIndex">The end index where the comment ends.</param>
		public void CommentAt(int startIndex, int endIndex)
		{
			// Plus two excludes the comment prefix itself, so a caret inside the prefix is not a
			// comment position.
			if (position >= startIndex + 2 && position <= endIndex)
			{
				Reset();
				InComment = true;
			}
		}

		private void EndCurrentNestlingLevelAt(int endIndex)
		{
			var n = currentNesting;
			if (n != null)
			{
				currentNesting = n.Outer;
				n.EndIndex = endIndex;
				// Caret level is cleared only when the closed level turns out not to contain the
				// caret.
				if (nestingOfCaretPosition == n && !n.Contains(position))
				{
					nestingOfCaretPosition = null;
				}
			}
		}

		private void Reset()
		{
			this.InTable = false;
			this.InColumn = false;
			this.InMethod = false;
			this.InReservedWord = false;
			this.InDocumentProperty = false;
			this.InTableProperty = false;
			this.InColumnProperty = false;
			this.InComment = false;
			this.TableName = null;
			this.ColumnName = null;
			this.PartialWord = string.Empty;
			this.PreceedingChar = '\0';
		}

		private void SetPartialWord(int startIndex)
		{
			// Escaped "]]" inside bracketed names is reduced to "]", so the partial word is
			// shorter than position - startIndex when escapes occur.
			this.PartialWord = text.Substring(startIndex, position - startIndex).ReplaceOrdinal("]]", "]");
			// A caret word ties the caret level to the level open at the word, overriding what
			// CharAt found.
			this.nestingOfCaretPosition = this.currentNesting;
		}

		private void SetPreceedingChar(int index)
		{
			this.PreceedingChar = index < 0 ? '\0' : text[index];
		}

		private void StartNestlingLevelAt(int startIndex, string keyword = null)
		{
			var methodName = keyword ?? lastSeenMethod;
			// The keyword wins over the pending method name, and the pending name is used only
			// once.
			currentNesting = new NestingLevel(methodName, startIndex, currentNesting);
			lastSeenMethod = null;
		}

		/// <summary>Represents a part of a table/column</summary>
		[Internal.DoNotUseOutsideAssembly]
		internal class Part
		{
			private readonly int endIndex;
			private readonly int startIndex;

			public Part(int startIndex, int endIndex)
			{
				this.startIndex = startIndex;
				this.endIndex = endIndex;
			}

			public int EndIndex
			{
				get { return this.endIndex; }
			}

			public int Length
			{
				// Both ends are inclusive; a part 3..5 has length 3.
				get { return this.EndIndex - this.StartIndex + 1; }
			}

			public int StartIndex
			{
				get { return this.startIndex; }
			}

			public bool Contains(int index)
			{
				// Contains allows one past the end so a caret just after the last character is
				// still in the part.
				return this.StartIndex <= index && index <= this.EndIndex + 1;
			}
		}

		private class NestingLevel
		{
			private readonly string methodName;
			private readonly NestingLevel outer;
			private readonly List<int> startIndicesOfParts = new List<int>();

			public NestingLevel(string methodName, int startIndex, NestingLevel outer)
			{
				this.methodName = methodName;
				this.startIndicesOfParts.Add(startIndex);
				this.outer = outer;
				// int.MaxValue marks a level still open, so it contains every later index.
				this.EndIndex = int.MaxValue;
			}

			public int EndIndex { get; set; }

			public bool IsOver
			{
				get { return this.methodName != null && "OVER".Equals(this.methodName, StringComparison.OrdinalIgnoreCase); }
			}

			public string MethodName
			{
				get { return this.methodName; }
			}

			public NestingLevel Outer
			{
				get { return this.outer; }
			}

			public void AddPart(int index)
			{
				startIndicesOfParts.Add(index);
			}
				
			public bool Contains(int index)
			{
				// The first start index is the level's start; later ones are comma positions.
				return this.startIndicesOfParts[0] <= index && index <= EndIndex;
			}

			public NestingLevel Copy(Dictionary<NestingLevel, NestingLevel> cloneDictionary, int offset)
			{
				NestingLevel n;
				// Returning an existing clone keeps shared outer levels shared in the copy.
				if (cloneDictionary.TryGetValue(this, out n))
				{
					return n;
				}
				var outerCopy = this.Outer != null ? this.Outer.Copy(cloneDictionary, offset) : null;
				n = new NestingLevel(this.MethodName, 0, outerCopy);
				n.startIndicesOfParts.Clear();
				n.startIndicesOfParts.AddRange(startIndicesOfParts.Select(i => i - offset));
				// Open levels keep int.MaxValue instead of being shifted, so they stay open.
				n.EndIndex = this.EndIndex < int.MaxValue ? EndIndex - offset : int.MaxValue;
				cloneDictionary.Add(this, n);
				return n;
			}

			public int GetPartIndex(int index)
			{
				if (!Contains(index))
				{
					return -1;
				}
				int i = 0;
				// Strict less-than leaves a caret sitting exactly on a comma in the preceding
				// argument; with parts at 4 and 9, index 9 gives 0 and index 10 gives 1.
				while ((i + 1) < this.startIndicesOfParts.Count && this.startIndicesOfParts[i + 1] < index)
				{
					i++;
				}
				return i;
			}
		}
	}
}
