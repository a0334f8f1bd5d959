using Elteno.Dxp.Application.SyntaxHighlight;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Internal;
using ScintillaNET;
using Elteno.Dxp.Shared;
using Range = ScintillaNET.Range;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Scintilla
{
	/// <summary>
	/// Container lexer for the expression editor: styling comes from NcfeStyler through
	/// StyleNeeded, and typed brackets are auto-closed or stepped over while suggestions come from
	/// NcfeIntellisense.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class NcfeLexer
	{
		/// <summary>
		/// Style numbers must match the ones NcfeStyler applies, and any style added here must also
		/// be added to the list in SetFont or it keeps the old font.
		/// </summary>
		private const int StylePreprocessor = 11;
		private const int StyleErrorSelected = 12;
		private const int StyleDefault = 13;
		private const int StyleNumber = 16;
		private const int StyleKeyword = 17;
		private const int StyleIdentifier = 18;
		private const int StyleString = 19;
		private const int StyleComment = 20;
		private const int StyleConstantHelpText = 32;
		private const int StyleMatch = 34;
		private const int StyleError = 35;

		private readonly ScintillaNET.Scintilla scintilla;
		private readonly ScintillaTextBox scintillaTextBox;
		/// <summary>
		/// Null until Init runs, so every public method except the constructor requires Init to
		/// have been called first.
		/// </summary>
		private NcfeIntellisense intellisense;
		/// <summary>
		/// Context of the last shown list, kept because the accepted event arrives later and has no
		/// context of its own.
		/// </summary>
		private NcfeIntellisenseContext intellisenseContextAtLastAutoComplete;
		private NcfeStyler styler;
		private bool suppressNextSpaceKeyPress;
		/// <summary>
		/// Set when "(" accepts the list, so the accepted handler does not add a second
		/// parenthesis.
		/// </summary>
		private bool skipNextInsertionOfBracesAtAutoComplete;

		public NcfeLexer(ScintillaNET.Scintilla scintilla, ScintillaTextBox scintillaTextBox)
		{
			this.scintilla = scintilla;
			this.scintillaTextBox = scintillaTextBox;
		}

		public void Init()
		{
			var scintilla2 = this.scintilla;

			// Remove the ctrl+space keyboard binding since ctrl+space is also used to insert a language-sensitive non-breaking
			// space ( ) char in the editor text.
			scintilla2.Commands.RemoveBinding(Keys.Space, Keys.Control);

			scintilla2.Indentation.SmartIndentType = SmartIndent.None;
			scintilla2.ConfigurationManager.Language = string.Empty;

			// Container lexing makes Scintilla raise StyleNeeded instead of coloring text itself.
			scintilla2.Lexing.LexerName = "container";
			scintilla2.Lexing.Lexer = Lexer.Container;

			var style = scintilla2.Styles;
			style[StyleErrorSelected].ForeColor = Color.Red;
			style[StyleDefault].ForeColor = Color.Black;
			style[StyleNumber].ForeColor = Color.PaleVioletRed;
			style[StyleNumber].Bold = false;
			style[StyleKeyword].ForeColor = Color.SeaGreen;
			style[StyleKeyword].Bold = false;
			style[StyleIdentifier].ForeColor = Color.SlateBlue;
			style[StyleIdentifier].Bold = true;
			style[StyleString].ForeColor = Color.Blue;
			style[StyleString].Bold = false;
			style[StyleComment].Italic = true;
			style[StyleComment].ForeColor = Color.FromArgb(96, 96, 96);
			style[StyleComment].Bold = false;
			style[StylePreprocessor].ForeColor = Color.DarkBlue;
			style[StylePreprocessor].Bold = false;
			// Errors share the red of StyleErrorSelected, so this must stay after that color is
			// set.
			style[StyleError].ForeColor = style[StyleErrorSelected].ForeColor;
			style[StyleError].Bold = true;
			style[StyleMatch].ForeColor = Color.ForestGreen;
			style[StyleMatch].BackColor = Color.Gainsboro;

			// Style needed event is fired as soon as required styling of a text (arbitrary part of the text) is needed.
			scintilla2.StyleNeeded += this.StyleNeeded;

			scintilla2.KeyDown += this.ScintillaOnKeyDown;
			scintilla2.KeyPress += this.ScintillaOnKeyPress;
			scintilla2.CharAdded += this.ScintillaOnCharAdded;

			scintilla2.AutoComplete.List.Clear();
			// Newline separator lets candidates such as column names contain spaces or commas.
			scintilla2.AutoComplete.ListSeparator = '\n';
			scintilla2.AutoComplete.IsCaseSensitive = false;
			scintilla2.AutoComplete.DropRestOfWord = true;
			scintilla2.AutoComplete.MaxHeight = 12;
			scintilla2.AutoComplete.AutoHide = false;
			// The list closes when the caret moves before the position where it was opened.
			scintilla2.AutoComplete.CancelAtStart = true;
			scintilla2.AutoCompleteAccepted += this.ScintillaOnAutoCompleteAccepted;

			// The styler must exist before the intellisense, which is built on top of it.
			var sci = new ScintillaWrapper(scintilla2);
			this.styler = new NcfeStyler(sci);
			this.intellisense = new NcfeIntellisense(sci, this.styler);
		}

		/// <summary>
		/// Enable auto-completion of aggregations / transformations that need a categorical as argument
		/// </summary>
		public void EnableCategoricalKeywordsAutoComplete()
		{
			this.intellisense.EnableCategoricalKeywordsAutoComplete();
		}

		public void SetFont(Font font)
		{
			int[] styles = new int[] { StylePreprocessor, StyleErrorSelected, StyleDefault,
													StyleNumber, StyleKeyword, StyleIdentifier,
													StyleString, StyleComment, StyleConstantHelpText,
													StyleMatch, StyleError};

			StyleCollection style = this.scintilla.Styles;
			foreach (int s in styles)
			{
				// Setting Font resets the attributes, so they are saved first and put back after.
				bool underlined = style[s].Underline;
				bool bold = style[s].Bold;
				bool italic = style[s].Italic;
				style[s].Font = font;
				style[s].Underline = underlined;
				style[s].Bold = bold;
				style[s].Italic = italic;
			}
		}

		public void SetNcfeContext(IDataTable table, QualifiedTypeCheckContext qualifiedTypeCheckContext, LicensedMethodRegistry globalLicensedMethodRegistry, bool allowPreprocessorSyntax, Func<IPublicMethod, bool> additionalFilterPredicate = null)
		{
			this.intellisense.SetNcfeContext(table, qualifiedTypeCheckContext, globalLicensedMethodRegistry, allowPreprocessorSyntax, additionalFilterPredicate);
		}

		private static bool IsIdentifierChar(char c)
		{
			return char.IsLetterOrDigit(c) || c == '_';
		}

		/// <summary>
		/// Inserts c unless the same char is already under the caret, in which case the caret just
		/// moves past it; typing ")" before an auto-inserted ")" therefore does not double it.
		/// </summary>
		private void InsertOrStepOver(char c)
		{
			char nextChar = '\0';
			if (this.scintilla.CurrentPos < this.scintilla.TextLength)
			{
				nextChar = this.scintilla.CharAt(this.scintilla.CurrentPos);
			}

			if (nextChar != c)
			{
				this.scintilla.InsertText(new string(c, 1));
				// Called by hand because InsertText does not raise CharAdded, so "[" or "{"
				// inserted here still gets its closing bracket and the list.
				this.ScintillaOnCharAdded(c);
			}
			else
			{
				++this.scintilla.CurrentPos;
			}
		}

		/// <summary>
		/// Finishes an accepted word by its context: closes "}" or "]", chains ".{" or ".[" for a
		/// table, adds "(" after a method, or a space after a reserved word.
		/// </summary>
		private void InsertOrStepOverBraces(NcfeIntellisenseContext intelliseneContext, string word)
		{
			if (intelliseneContext.InDocumentProperty)
			{
				this.InsertOrStepOver('}');

				// insert : if this is a table
				if (this.intellisense.IsTableInScope(word))
				{
					this.InsertOrStepOver('.');
					this.InsertOrStepOver('{');
					this.ShowAutoComplete();
				}
			}
			else if (intelliseneContext.InTableProperty)
			{
				this.InsertOrStepOver('}');

				// insert : if this column is within table scope
				if (this.intellisense.IsInScope(intelliseneContext.TableName, word))
				{
					this.InsertOrStepOver('.');
					this.InsertOrStepOver('{');
					this.ShowAutoComplete();
				}
			}
			else if (intelliseneContext.InColumnProperty)
			{
				this.InsertOrStepOver('}');
			}
			else if (intelliseneContext.InColumn || intelliseneContext.InTable)
			{
				// add brackets if one of them is missing
				if (word.ContainsOrdinal(']'))
				{
					// A "]" inside a bracketed name is written as "]]", so "a]b" becomes "a]]b"
					// before the closing bracket is added.
					string wordWithDoubleBrackets = word.ReplaceOrdinal("]", "]]");
					// Selection positions are bytes, so the word length is counted in the editor
					// encoding rather than in chars.
					this.scintilla.Selection.Start = this.scintilla.CurrentPos - this.scintilla.Encoding.GetByteCount(word);
					this.scintilla.Selection.End = this.scintilla.CurrentPos;
					this.scintilla.Selection.Text = wordWithDoubleBrackets;
				}
				this.InsertOrStepOver(']');

				// insert : if this is a table
				if (this.intellisense.IsTableInScope(word))
				{
					this.InsertOrStepOver('.');
					this.InsertOrStepOver('[');
					this.ShowAutoComplete();
				}
			}
			else if (this.intellisense.IsMethodInScope(word, intelliseneContext.InPostAggregate) && !this.styler.IsReservedWord(word))
			{
				this.InsertOrStepOver('(');
			}
			else if (this.styler.IsReservedWord(word))
			{
				this.InsertOrStepOver(' ');
			}
		}

		private void ScintillaOnAutoCompleteAccepted(object sender, AutoCompleteAcceptedEventArgs args)
		{
			var intelliseneContext = this.intellisenseContextAtLastAutoComplete;
			if (intelliseneContext == null)
			{
				return;
			}

			if (this.skipNextInsertionOfBracesAtAutoComplete)
			{
				this.skipNextInsertionOfBracesAtAutoComplete = false;
				return;
			}

			// When autoCompleteAccepted event is fired, the text in the document is expected to be already inserted therefore auto completion
			// of: (){} should be done. Unfortunately, it isn't true. When function onTextChange is invoked, document has been updated with
			// new text, thus synchronous auto-completion is not possible.
			this.scintillaTextBox.BeginInvoke((MethodInvoker) delegate
			{
				this.InsertOrStepOverBraces(intelliseneContext, args.Text);
			});
		}

		private void ScintillaOnCharAdded(object sender, CharAddedEventArgs args)
		{
			this.ScintillaOnCharAdded(args.Ch);
		}

		private void ScintillaOnCharAdded(char c)
		{
			int cpos = this.scintilla.CurrentPos;
			bool atEof = cpos == this.scintilla.TextLength;
			// cpos - 2 is the char before the one just added; at the start of the text '\0' is
			// used, which is neither letter nor identifier char.
			char prevChar = cpos > 1 ? this.scintilla.CharAt(cpos - 2) : '\0';
			char nextChar = atEof ? '\0' : this.scintilla.CharAt(cpos);

			// insert closing brace or parenthesis
			if (c == '[')
			{
				// The closing bracket goes at cpos, so the caret stays between the brackets.
				this.scintilla.InsertText(cpos, "]");

				// if this is not an alias then show auto-complete
				if (this.styler.IsPreceededBy("as", cpos - 2))
				{
					return;
				}

				this.ShowAutoComplete();
			}
			else if (c == '(')
			{
				// if prev char is identifier and cpos is last char or followed by whitespace
				if (IsIdentifierChar(prevChar) && (atEof || char.IsWhiteSpace(nextChar)))
				{
					// add closing paren
					this.scintilla.InsertText(cpos, ")");
				}
			}
			else if (c == '{')
			{
				this.scintilla.InsertText(cpos, "}");
				this.ShowAutoComplete();
			}
			else if (char.IsLetter(prevChar) && char.IsLetter(c) && !this.scintilla.AutoComplete.IsActive)
			{
				// show auto-complete if two chars were entered but list was not displayed (for example F1)
				this.ShowAutoComplete(false);
			}

			// cancel auto-complete on white space chars in candidate list that doesn't contains white spaces
			if (char.IsWhiteSpace(c) && this.scintilla.AutoComplete.IsActive && this.intellisenseContextAtLastAutoComplete != null &&
				 !this.intellisenseContextAtLastAutoComplete.InWhitespaceIdentifier)
			{
				this.scintilla.AutoComplete.Cancel();
			}
		}

		private void ScintillaOnKeyDown(object sender, KeyEventArgs args)
		{
			// Remember Ctrl+Space so that the following space key press opens the list instead of inserting a space.
			if (args.Control && args.KeyCode == Keys.Space)
			{
				this.suppressNextSpaceKeyPress = true;
			}
		}

		private void ScintillaOnKeyPress(object sender, KeyPressEventArgs args)
		{
			// Always perform auto-complete when the user presses ctrl+space.
			if (args.KeyChar == ' ' && this.suppressNextSpaceKeyPress)
			{
				// Marks the space handled so no space is inserted; the flag is cleared so only one
				// space is swallowed.
				args.Handled = true;
				this.suppressNextSpaceKeyPress = false;
				this.ShowAutoComplete();
				return;
			}

			// step over or insert ')', ']', '}'
			if (")]}".IndexOfOrdinal(args.KeyChar) != -1)
			{
				// Handled so the key is not inserted a second time by Scintilla.
				args.Handled = true;
				this.InsertOrStepOver(args.KeyChar);
			}

			// Autocompletion with parenthesis issue.
			// Always insert the current list item when the user presses "(" and we aren't currently writing the name of a custom aggregation.
			if ('(' == args.KeyChar && this.scintilla.AutoComplete.IsActive && this.intellisenseContextAtLastAutoComplete != null && !this.intellisenseContextAtLastAutoComplete.InParenthesisIdentifier)
			{
				// Autocompletion with parenthesis: double parenthesis
				// Don't add another parenthesis when we press "(" while auto-completing.
				this.skipNextInsertionOfBracesAtAutoComplete = true;

				// Custom aggregations case insensitive
				// Don't drop the rest of the current word if the user presses (
				bool originalDropRestOfWord = this.scintilla.AutoComplete.DropRestOfWord;
				// DropRestOfWord is turned off only for this accept and put back right after, so
				// text after the caret is kept here only.
				this.scintilla.AutoComplete.DropRestOfWord = false;
				this.scintilla.AutoComplete.Accept();
				this.scintilla.AutoComplete.DropRestOfWord = originalDropRestOfWord;
			}
		}

		private void ShowAutoComplete(bool insertIfOnlyOneMatch = true)
		{
			NcfeIntellisenseContext intellisenseContext;
			// An empty list leaves the previous context and list untouched.
			List<string> candidateList = this.intellisense.GetAutoCompleteList(out intellisenseContext);
			if (candidateList.Count == 0)
			{
				return;
			}

			this.scintilla.AutoComplete.List = candidateList;
			this.intellisenseContextAtLastAutoComplete = intellisenseContext;

			// if starting a new word then just show the auto complete box
			if (string.IsNullOrEmpty(intellisenseContext.PartialWord))
			{
				this.scintilla.AutoComplete.Show();
				return;
			}

			List<string> partialCandidateList = candidateList.Where(item => item.StartsWith(intellisenseContext.PartialWord, StringComparison.OrdinalIgnoreCase)).ToList();

			// auto-complete if exactly one match was found and the option was enabled
			if (insertIfOnlyOneMatch && partialCandidateList.Count == 1)
			{
				bool isColumn = intellisenseContext.InColumn;
				int incrementalPos = this.scintilla.CurrentPos;
				// Selection starts at the beginning of the partial word, counted in bytes like
				// other positions.
				this.scintilla.Selection.Start = incrementalPos - this.scintilla.Encoding.GetByteCount(intellisenseContext.PartialWord);
				// Extends the selection to the end of the current word so the whole word, not only
				// the typed part, is replaced.
				for (; incrementalPos < this.scintilla.TextLength; incrementalPos++)
				{
					char incrementalChar = this.scintilla.CharAt(incrementalPos);

					// Column names may contain spaces, so white space does not end a column name.
					if (isColumn && char.IsWhiteSpace(incrementalChar))
					{
						continue;
					}

					if (NcfeStyler.IsDelimiterChar(incrementalChar))
					{
						break;
					}
				}

				this.scintilla.Selection.End = incrementalPos;
				this.scintilla.Selection.Text = partialCandidateList[0];
				this.InsertOrStepOverBraces(intellisenseContext, partialCandidateList[0]);
			}
			else
			{
				// The argument is the typed length in bytes, so the list filters on the partial word
				// already in the text.
				this.scintilla.AutoComplete.Show(this.scintilla.Encoding.GetByteCount(intellisenseContext.PartialWord));
			}
		}

		private void StyleNeeded(object sender, StyleNeededEventArgs e)
		{
			Range range = e.Range;
			int styleStart = range.Start;
			// Only the first line of the range is read and styled, from the range start.
			string text = this.scintilla.GetRange(styleStart, styleStart + range.StartingLine.Length).Text;

			this.styler.PerformStyling(text, styleStart, range.StartingLine.Number, -1);
		}
	}
}
