using System;
using System.Linq;
using System.Text;
using Elteno.Dxp.Application.SyntaxHighlight;
using Elteno.Dxp.Data;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// The expression editors' stylers, which style a line and tell the auto-completion what the
	/// caret is in, run on an editor that holds a small document.
	/// </summary>
	public class SyntaxHighlightTests
	{
		/// <summary>
		/// An editor holding <c>lines</c>, each ended by a line feed: positions count the document's
		/// (ASCII) characters, and the styling runs land where Scintilla puts them, the bits outside
		/// the mask kept.
		/// </summary>
		private sealed class Editor : IScintilla
		{
			private readonly string[] lines;
			private readonly string document;
			public readonly int[] Styles;
			private int position;
			private int mask;

			public Editor(params string[] lines)
			{
				this.lines = lines;
				document = string.Concat(lines.Select(line => line + "\n"));
				Styles = new int[document.Length];
			}

			public int LineStart(int lineNumber) => lines.Take(lineNumber).Sum(line => line.Length + 1);

			public Encoding Encoding => Encoding.UTF8;

			public void StartStyling(int position, int mask)
			{
				this.position = position;
				this.mask = mask;
			}

			public void SetStyling(int lengthInBytes, int style)
			{
				for (int end = position + lengthInBytes; position < end && position < Styles.Length; position++)
					Styles[position] = (Styles[position] & ~mask) | (style & mask);
			}

			public char CharAt(int position) => document[position];

			public string GetLine(int lineNumber) => lines[lineNumber];

			public string GetCurrentLine(out int caretPositionInBytesRelative, out int startPositionInBytesAbsolute, out int lineNumber) =>
				throw new NotSupportedException();
		}

		/// <summary>A table Sales, with no columns or methods of its own.</summary>
		private sealed class SalesScope : INcfeStylerContext
		{
			public string DefaultTableName => "Data";
			public bool IsInScope(string tableName, string columnOrHierarchyName) => false;
			public bool IsInPostAggregateScope(string columnOrHierarchyName) => false;
			public bool IsMethodInScope(string methodName, bool useGlobalMethodRegistry) => false;
			public bool IsPropertyInScope(DataPropertyClass propertyClass, string propertyName) => false;
			public bool IsTableInScope(string tableName) => tableName == "Sales";
			public bool AllowPreprocessorSyntax => true;
		}

		[Fact]
		public void StyleSheet_ClosingBraceAfterAValueWithoutSemicolon_EndsTheBlock()
		{
			const string line = "table { color: red } cell";
			var context = new StyleSheetIntellisenseContext(line, line.Length, null);
			context.CharAt('{', line.IndexOf('{'));
			context.CharAt(':', line.IndexOf(':'));
			context.CharAt('}', line.IndexOf('}'));

			Assert.False(context.IsInDeclarationBlock());
		}

		[Fact]
		public void CustomStyler_TableThenColumnInBrackets_CompletesTheColumnOfThatTable()
		{
			const string line = "[Sales].[Amo";
			var styler = new CustomStyler(new Editor(line), new string[0], new[] { Tuple.Create('[', ']') },
				new[] { Tuple.Create('"', '"') }, new[] { "//" }, new Tuple<string, string>[0]);

			CustomIntellisenseContext context = styler.PerformStyling(line, 0, 0, line.Length);

			Assert.True(context.InColumn);
			Assert.Equal("Sales", context.TableName);
			Assert.Equal("Amo", context.PartialWord);
		}

		[Fact]
		public void NcfeStyler_TableInCsearchOnASecondLine_IsStyledAsAnIdentifier()
		{
			var editor = new Editor("Sum([Amount])", "$csearch(Sales, 1)");
			var styler = new NcfeStyler(editor);
			styler.SetNcfeContext(new SalesScope());

			styler.PerformStyling("$csearch(Sales, 1)", editor.LineStart(1), 1);

			Assert.Equal((int)NcfeStyles.Identifier, editor.Styles[editor.LineStart(1) + "$csearch(".Length]);
		}
	}
}
