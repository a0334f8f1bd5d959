/*
 * Tracks where the caret is in one line of style-sheet text while a styler reports tokens and
 * characters to it in order. Bracket-like characters push and pop a chain of NestingLevel objects
 * linked outward through Outer. The level that contains the caret is remembered as
 * nestingOfCaretPosition. Token callbacks (ElementAt, PropertyAt and the rest) set a single In...
 * flag and PartialWord when the caret falls within or right after the token. A context built from
 * a preceding one carries its state across lines by shifting every index back by the preceding
 * text length.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.SyntaxHighlight
{
	internal sealed class StyleSheetIntellisenseContext
	{
		private readonly List<Part> parts = new List<Part>();

		private readonly int position;

		private readonly string text;

		private NestingLevel currentNesting;

		private string lastSeenIdentifier;

		private NestingLevel nestingOfCaretPosition;

		/// <summary>
		/// When preceeding is given, its indices are shifted by its text length, so a level opened
		/// at index 5 of a 20-character previous line starts at -15 here.
		/// </summary>
		public StyleSheetIntellisenseContext(string text, int caretPositionInCurrentLine, StyleSheetIntellisenseContext preceeding)
		{
			this.text = text;
			position = caretPositionInCurrentLine;

			if (preceeding == null)
			{
				PartialWord = string.Empty;
			}
			else
			{
				int delta = preceeding.text.Length;
				InElement = preceeding.InElement;
				InClassSelector = preceeding.InClassSelector;
				InPseudoClassSelector = preceeding.InPseudoClassSelector;
				InProperty = preceeding.InProperty;
				InVariable = preceeding.InVariable;
				InHexColor = preceeding.InHexColor;
				InFunction = preceeding.InFunction;
				PartialWord = preceeding.PartialWord;
				PreceedingChar = preceeding.PreceedingChar;

				// Shared outer levels are cloned only once through this dictionary, so the cloned
				// chain keeps the same shape as the original.
				Dictionary<NestingLevel, NestingLevel> cloneDictionary = new Dictionary<NestingLevel, NestingLevel>();
				currentNesting = preceeding.currentNesting != null ? preceeding.currentNesting.Copy(cloneDictionary, delta) : null;
				lastSeenIdentifier = preceeding.lastSeenIdentifier;
				// Only the innermost open level is tested against the caret; if it does not
				// contain the caret, no caret level is known until a later event sets one.
				nestingOfCaretPosition = currentNesting != null && currentNesting.Contains(position) ? currentNesting : null;
				parts.AddRange(preceeding.parts.Select(p => new Part(p.StartIndex - delta, p.EndIndex - delta)));
			}
		}

		public bool InClassSelector { get; private set; }

		public bool InElement { get; private set; }

		public bool InFunction { get; private set; }

		public bool InHexColor { get; private set; }

		public bool InProperty { get; private set; }

		public bool InPseudoClassSelector { get; private set; }

		public bool InVariable { get; private set; }

		public string PartialWord { get; private set; }

		public char PreceedingChar { get; private set; }

		public void AddPart(int startIndex, int endIndex)
		{
			parts.Add(new Part(startIndex, endIndex));
		}

		/// <summary>
		/// Only brackets, ':', '=', ';' and ',' change nesting. ':' and '=' open a level that the
		/// next ';' or ')' closes; a '}' also closes any such level left open inside its block.
		/// </summary>
		public void CharAt(char c, int index)
		{
			NestingLevel currentLevel = currentNesting;

			switch (c)
			{
				case '{':
					StartNestlingLevelAt(index, NestingLevel.DeclarationBlock);
					break;
				case '}':
					// Closes any open ':', '=' or '(' levels inside the block, then closes the
					// block or comment itself; for example, in "{ a: b }" the ':' level is closed
					// first, then the block.
					while (currentNesting != null && !currentNesting.IsDeclarationblock && !currentNesting.IsComment)
					{
						EndCurrentNestlingLevelAt(index);
					}
					EndCurrentNestlingLevelAt(index);
					break;
				case '(':
				case ':':
				case '=':
					StartNestlingLevelAt(index);
					break;
				case ')':
				case ';':
					EndCurrentNestlingLevelAt(index);
					break;
				case ',':
					// A comma starts a new argument in the current level, which GetPartIndex later
					// counts.
					if (currentLevel != null)
					{
						currentLevel.AddPart(index);
					}
					break;
				case '*':
				case '+':
				case '<':
					break;
			}
		}

		public void ClassSelectorAt(int startIndex, int endIndex)
		{
			// The caret counts as inside the token from its start through one past its end, so a
			// caret just after the last character still completes that word.
			if (startIndex <= position && position <= endIndex + 1)
			{
				Reset();
				SetPreceedingChar(startIndex - 1);
				InClassSelector = true;
				SetPartialWord(startIndex);
			}
		}

		public void ElementAt(int startIndex, int endIndex)
		{
			if (startIndex <= position && position <= endIndex + 1)
			{
				Reset();
				SetPreceedingChar(startIndex - 1);
				InElement = true;
				SetPartialWord(startIndex);
			}
		}

		public void EnterComment(int index)
		{
			StartNestlingLevelAt(index, NestingLevel.Comment);
		}

		public void ExitComment(int index)
		{
			EndCurrentNestlingLevelAt(index);
		}

		public void FunctionAt(int startIndex, int endIndex, string methodName)
		{
			if (startIndex <= position && position <= endIndex + 1)
			{
				Reset();
				SetPreceedingChar(startIndex - 1);
				InFunction = true;
				SetPartialWord(startIndex);
			}

			// The name is consumed by the next opening character; for example, "rgb(" names the
			// new level "rgb".
			lastSeenIdentifier = methodName;
		}

		public void HexColorAt(int startIndex, int endIndex)
		{
			if (startIndex <= position && position <= endIndex + 1)
			{
				Reset();
				SetPreceedingChar(startIndex - 1);
				InHexColor = true;
				SetPartialWord(startIndex);
			}
		}

		/// <summary>
		/// Walks outward from the caret's level, so a caret inside a value inside a block still
		/// counts as in the block.
		/// </summary>
		public bool IsCaretInDeclarationBlock()
		{
			for (NestingLevel currentLevel = nestingOfCaretPosition; currentLevel != null; currentLevel = currentLevel.Outer)
			{
				if (currentLevel.IsDeclarationblock)
				{
					return true;
				}
			}

			return false;
		}

		public bool IsCaretInExpression(out string leftHandSide)
		{
			return IsInExpression(nestingOfCaretPosition, out leftHandSide);
		}

		public bool IsCaretInExpression()
		{
			string ignored;
			return IsInExpression(nestingOfCaretPosition, out ignored);
		}

		/// <summary>
		/// Looks only at the innermost level, unlike IsCaretInDeclarationBlock which walks outward.
		/// </summary>
		public bool IsInComment()
		{
			NestingLevel currentLevel = currentNesting;
			return currentLevel != null && currentLevel.IsComment;
		}

		public bool IsCaretInComment()
		{
			NestingLevel currentLevel = nestingOfCaretPosition;
			return currentLevel != null && currentLevel.IsComment;
		}

		public bool IsInDeclarationBlock()
		{
			for (NestingLevel currentLevel = currentNesting; currentLevel != null; currentLevel = currentLevel.Outer)
			{
				if (currentLevel.IsDeclarationblock)
				{
					return true;
				}
			}

			return false;
		}

		public bool IsInExpression(out string leftHandSide)
		{
			return IsInExpression(currentNesting, out leftHandSide);
		}

		/// <summary>
		/// argumentIndex is the zero-based comma-separated part of the caret's level that holds the
		/// caret.
		/// </summary>
		public bool IsInMethodArgument(out string methodName, out int argumentIndex)
		{
			NestingLevel currentLevel = nestingOfCaretPosition;
			if (currentLevel == null || string.IsNullOrEmpty(currentLevel.MethodName))
			{
				methodName = null;
				argumentIndex = -1;
				return false;
			}
			else
			{
				methodName = currentLevel.MethodName;
				argumentIndex = currentLevel.GetPartIndex(position);
				return true;
			}
		}

		public void PropertyAt(int startIndex, int endIndex, string propertyName)
		{
			if (startIndex <= position && position <= endIndex + 1)
			{
				Reset();
				SetPreceedingChar(startIndex - 1);
				InProperty = true;
				SetPartialWord(startIndex);
			}

			// Makes the property the name of the level the following ':' opens, which
			// IsInExpression reports as leftHandSide.
			lastSeenIdentifier = propertyName;
		}

		public void PseudoClassSelectorAt(int startIndex, int endIndex)
		{
			if (startIndex <= position && position <= endIndex + 1)
			{
				Reset();
				SetPreceedingChar(startIndex - 1);
				InPseudoClassSelector = true;
				SetPartialWord(startIndex);
			}
		}

		public void VariableAt(int startIndex, int endIndex, string propertyName)
		{
			if (startIndex <= position && position <= endIndex + 1)
			{
				Reset();
				SetPreceedingChar(startIndex - 1);
				InVariable = true;
				SetPartialWord(startIndex);
			}

			lastSeenIdentifier = propertyName;
		}

		/// <summary>
		/// Walks outward to the first "$" assignment level, or to the level sitting directly inside
		/// a block, and returns its name. For "{ color: rgb(1,2" with the caret in rgb, rgb's outer
		/// is the color level, whose outer is the block, so leftHandSide is "color". Reaching a
		/// block or the outermost level without a match gives false.
		/// </summary>
		private static bool IsInExpression(NestingLevel nestingLevel, out string leftHandSide)
		{
			leftHandSide = null;
			while (nestingLevel != null && !nestingLevel.IsDeclarationblock)
			{
				if (nestingLevel.IsVariableAssignment)
				{
					leftHandSide = nestingLevel.MethodName ?? string.Empty;
					return true;
				}

				NestingLevel outer = nestingLevel.Outer;
				if (outer != null && outer.IsDeclarationblock)
				{
					leftHandSide = nestingLevel.MethodName ?? string.Empty;
					return true;
				}

				nestingLevel = outer;
			}

			leftHandSide = null;
			return false;
		}

		private void EndCurrentNestlingLevelAt(int endIndex)
		{
			NestingLevel currentLevel = currentNesting;
			// A closer with no open level does nothing, so stray ')' or ';' are ignored.
			if (currentLevel != null)
			{
				currentNesting = currentLevel.Outer;
				currentLevel.EndIndex = endIndex;

				// When the caret's level closes before the caret, the caret belongs to the
				// enclosing level from then on.
				if (ReferenceEquals(nestingOfCaretPosition, currentLevel) && !currentLevel.Contains(position))
				{
					nestingOfCaretPosition = currentNesting;
				}
			}
		}

		private void Reset()
		{
			InElement = false;
			InClassSelector = false;
			InPseudoClassSelector = false;
			InProperty = false;
			InFunction = false;
			InVariable = false;
			InHexColor = false;
			PartialWord = string.Empty;
			PreceedingChar = '\0';
		}

		private void SetPartialWord(int startIndex)
		{
			// The caret checks in the callers guarantee position >= startIndex; for example, with
			// "color" at 0..4 and the caret at 3, this gives "col".
			PartialWord = text.Substring(startIndex, position - startIndex);
			nestingOfCaretPosition = currentNesting;
		}

		private void SetPreceedingChar(int index)
		{
			PreceedingChar = index < 0 ? '\0' : text[index];
		}

		private void StartNestlingLevelAt(int startIndex, string keyword = null)
		{
			string methodName = keyword ?? lastSeenIdentifier;
			currentNesting = new NestingLevel(methodName, startIndex, currentNesting);
			// Clearing the name stops one identifier from naming more than one level.
			lastSeenIdentifier = null;

			if (currentNesting.Contains(position))
			{
				nestingOfCaretPosition = currentNesting;
			}
		}

		private class NestingLevel
		{
			public const string Comment = "{Comment}";

			public const string DeclarationBlock = "{DeclarationBlock}";

			private readonly List<int> startIndicesOfParts = new List<int>();

			private readonly string methodName;

			private readonly NestingLevel outer;

			public NestingLevel(string methodName, int startIndex, NestingLevel outer)
			{
				this.methodName = methodName;
				startIndicesOfParts.Add(startIndex);
				this.outer = outer;
				// int.MaxValue marks a still-open level, so it contains every caret position after
				// its start.
				EndIndex = int.MaxValue;
			}

			public int EndIndex { get; set; }

			public bool IsComment
			{
				get { return Comment.Equals(methodName, StringComparison.Ordinal); }
			}

			public bool IsDeclarationblock
			{
				get { return DeclarationBlock.Equals(methodName, StringComparison.Ordinal); }
			}

			public bool IsVariableAssignment
			{
				get { return !string.IsNullOrEmpty(methodName) && methodName.StartsWith("$", StringComparison.Ordinal); }
			}

			public string MethodName
			{
				get { return methodName; }
			}

			public NestingLevel Outer
			{
				get { return outer; }
			}

			public void AddPart(int index)
			{
				startIndicesOfParts.Add(index);
			}

			public bool Contains(int caretPosition)
			{
				// Excludes the opening character's own index and includes the closing index; a
				// level spanning 3..8 contains caret positions 4 through 8.
				return startIndicesOfParts[0] < caretPosition && caretPosition <= EndIndex;
			}

			public NestingLevel Copy(Dictionary<NestingLevel, NestingLevel> cloneDictionary, int offset)
			{
				NestingLevel original;
				if (cloneDictionary.TryGetValue(this, out original))
				{
					return original;
				}

				NestingLevel outerClone = Outer != null ? Outer.Copy(cloneDictionary, offset) : null;
				NestingLevel clone = new NestingLevel(MethodName, 0, outerClone);
				clone.startIndicesOfParts.Clear();
				clone.startIndicesOfParts.AddRange(startIndicesOfParts.Select(i => i - offset));
				// An open level's EndIndex stays int.MaxValue rather than being shifted.
				clone.EndIndex = EndIndex < int.MaxValue ? EndIndex - offset : int.MaxValue;

				cloneDictionary.Add(this, clone);
				return clone;
			}

			public int GetPartIndex(int index)
			{
				if (!Contains(index))
				{
					return -1;
				}

				int i = 0;
				// Counts the part starts that lie before index; with starts [3, 6, 9], index 7
				// gives 1, and index 6 gives 0.
				for (; i + 1 < startIndicesOfParts.Count && startIndicesOfParts[i + 1] < index; ++i) ;
				return i;
			}
		}

		[DoNotUseOutsideAssembly]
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
				get { return endIndex; }
			}

			public int Length
			{
				// Both ends are inclusive, so a part spanning 2..4 has length 3.
				get { return EndIndex - StartIndex + 1; }
			}

			public int StartIndex
			{
				get { return startIndex; }
			}

			public bool Contains(int index)
			{
				return StartIndex < index && index <= EndIndex;
			}
		}
	}
}
