using ScintillaNET;
using Elteno.Dxp.Shared;
using Elteno.Dxp.Application.SyntaxHighlight;
using Elteno.Dxp.Internal;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Scintilla
{
	/// <summary>
	/// This class provides tokenization lexing and styling of C-like text.
	/// This lexer maintains the state of the controlContainer (for R).
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class RLexer
	{
		/// <summary>
		/// Numbers must match those used by RStyler; StyleMatch and StyleErrorSelected get no
		/// colors here.
		/// </summary>
		private const int StyleComment = 11;
		private const int StyleError = 12;
		private const int StyleNumber = 16;
		private const int StyleOperator = 17;
		private const int StyleString = 19;
		private const int StyleStringEscapeSequence = 22;
		private const int StyleStringVerbatim = 23;
		private const int StyleIdentifier = 24;
		private const int StyleSymbol = 25;
		private const int StyleKeyword = 26;
		private const int StyleDefault = 32;
		private const int StyleErrorSelected = 34;
		private const int StyleMatch = 35;

		private readonly ScintillaNET.Scintilla scintilla;

		private RStyler styler;
		/// <summary>
		/// Clicks on margin 2 toggle folds; other margins are ignored.
		/// </summary>
		private const int MarginScriptFoldIndex = 2;
		bool initialized;

		public RLexer(ScintillaNET.Scintilla scintilla)
		{
			this.initialized=false;
			this.scintilla = scintilla;
		}

		public bool Initialized
		{
			get
			{
				return initialized;
			}
			set
			{
				this.initialized= value;
			}
		}
		public void Init()
		{
			var scintilla2 = this.scintilla;

			// Remove the ctrl+space keyboard binding since ctrl+space is also used to insert a language-sensitive non-breaking
			// space ( ) char in the editor text.
			scintilla2.Commands.RemoveBinding(Keys.Space, Keys.Control);

			scintilla2.Indentation.SmartIndentType = SmartIndent.None;
			scintilla2.ConfigurationManager.Language = string.Empty;

			scintilla2.Lexing.LexerName = "container";
			scintilla2.Lexing.Lexer = Lexer.Container;

			var style = scintilla2.Styles;
			style[StyleDefault].ForeColor = Color.Black;
			style[StyleComment].ForeColor = Color.FromArgb(96, 96, 96);
			style[StyleComment].Italic = true;
			style[StyleNumber].ForeColor = Color.LightSlateGray;
			style[StyleString].ForeColor = Color.FromArgb(0, 0, 255);
			style[StyleStringEscapeSequence].ForeColor = Color.FromArgb(128, 102, 255);
			style[StyleStringVerbatim].ForeColor = Color.FromArgb(128, 102, 255);
			style[StyleOperator].ForeColor = Color.Black;
			style[StyleSymbol].ForeColor = Color.Black;
			style[StyleError].ForeColor = Color.Red;
			style[StyleIdentifier].ForeColor = Color.Blue;
			style[StyleKeyword].ForeColor = Color.FromArgb(255, 128, 0);
	
			// Style needed event is fired as soon as required styling of a text (arbitrary part of the text) is needed.
			scintilla2.StyleNeeded += this.StyleNeeded;
			scintilla2.MarginClick += this.MarginClick;

			scintilla2.AutoComplete.List.Clear();
			scintilla2.AutoComplete.ListSeparator = '\n';
			scintilla2.AutoComplete.IsCaseSensitive = false;
			scintilla2.AutoComplete.DropRestOfWord = true;
			scintilla2.AutoComplete.MaxHeight = 12;
			scintilla2.AutoComplete.AutoHide = false;
			scintilla2.AutoComplete.CancelAtStart = true;

			var sci = new ScintillaWrapper(scintilla2);
			this.styler = new RStyler(sci);
			this.initialized = true;
		}

		internal void StyleNeeded(ScintillaNET.Range range)
		{
			// Until Init has run nothing is styled, but folding is still recomputed.
			if (this.styler != null && this.scintilla != null && this.initialized)
			{
				int styleStart = range.Start;
				int startLine = range.StartingLine.Number;
				int endLine = range.EndingLine.Number;
				string text = this.scintilla.GetRange(styleStart, styleStart + range.StartingLine.Length).Text;
				this.styler.PerformStyling(text, styleStart, startLine, endLine);

				// Style the rest of the text that is visible
				Line[] visibleLines = this.scintilla.Lines.VisibleLines;
				// Lines after the requested one are restyled up to the last visible line, so a
				// change such as an opened string also recolors the following visible lines.
				var lastLine = visibleLines[visibleLines.Length - 1].Number;
				startLine = startLine + 1;
				while (startLine <= lastLine)
				{
					range = this.scintilla.Lines[startLine].Range;
					styleStart = range.Start;
					text = this.scintilla.GetRange(styleStart, styleStart + range.StartingLine.Length).Text;
					this.styler.PerformStyling(text, styleStart, startLine, lastLine + 1);
					startLine++;
				}
			}
			// Update folding.
			this.SetFolding();

		}

		internal void SetFont(Font font)
		{
			int[] styles = new int[] { StyleDefault, StyleComment, StyleError,
													StyleNumber, StyleString, StyleStringEscapeSequence,
													StyleStringVerbatim, StyleOperator, StyleSymbol,
													StyleIdentifier, StyleKeyword, StyleError, 
                                                    StyleMatch, StyleErrorSelected};


			StyleCollection style = this.scintilla.Styles;
			foreach (int s in styles)
			{
				bool underlined = style[s].Underline;
				bool bold = style[s].Bold;
				bool italic = style[s].Italic;
				style[s].Font = font;
				style[s].Underline = underlined;
				style[s].Bold = bold;
				style[s].Italic = italic;
			}
		}

		internal void StyleNeeded(object sender, StyleNeededEventArgs e)
		{
			this.StyleNeeded(e.Range);
		}

		/// <summary>
		/// Toggles the fold, only on lines marked as fold points.
		/// </summary>
		private void ToggleFold(int lineNumber)
		{
			if (this.scintilla.Lines[lineNumber].IsFoldPoint)
			{
				this.scintilla.Lines[lineNumber].ToggleFoldExpanded();
			}

		}

		/// <summary>
		/// Recomputes fold levels for every line on each call, so cost grows with document length.
		/// </summary>
		private void SetFolding()
		{
			// Regular expressions definitions for folding.
			Regex oneLineBlock = new Regex(@"([{|}]{1}.*[}|{]{1})");
			// Matches a line ending in "{" followed only by whitespace.
			Regex begin = new Regex(@"([.]*{[\s]*($))");
			Regex end = new Regex(@"([.]*}[\s]*($))");
			// Create a list containing information about all line for folding.
			List<FoldLine> foldList = new List<FoldLine>();

			// Start at the base fold level.
			int foldLevel = 1024;

			// Loop through all the lines and calculate the correct fold points and fold levels.
			foreach (Line l in this.scintilla.Lines)
			{
				Match mOne = oneLineBlock.Match(l.Text);
				Match mBegin = begin.Match(l.Text);
				Match mEnd = end.Match(l.Text);

				// A line with both braces keeps its level and is not a fold point; if it ends with
				// "}" the level drops by the number of unmatched closing braces.
				if (mOne.Success && mBegin.Success)
				{
					foldList.Add(new FoldLine() { IsFoldPoint = false, FoldLevel = foldLevel, LineNumber = l.Number });
				}
				else if (mOne.Success && mEnd.Success)
				{
					foldList.Add(new FoldLine() { IsFoldPoint = false, FoldLevel = foldLevel, LineNumber = l.Number });
					foldLevel -= l.Text.Split('}').Length - l.Text.Split('{').Length;
				}
				else if (l.Text.ContainsOrdinal("{") && !mOne.Success)
				{
					foldList.Add(new FoldLine() { IsFoldPoint = true, FoldLevel = foldLevel, LineNumber = l.Number });
					foldLevel++;
				}
				else if (l.Text.ContainsOrdinal("}") && !mOne.Success)
				{
					foldList.Add(new FoldLine() { IsFoldPoint = false, FoldLevel = foldLevel, LineNumber = l.Number });
					foldLevel--;
				}
				else
				{
					foldList.Add(new FoldLine() { IsFoldPoint = false, FoldLevel = foldLevel, LineNumber = l.Number });
				}
			}

			// Apply correct settings to all the lines in one batch.
			foreach (FoldLine fl in foldList)
			{
				this.scintilla.Lines[fl.LineNumber].IsFoldPoint = fl.IsFoldPoint;
				this.scintilla.Lines[fl.LineNumber].FoldLevel = fl.FoldLevel;
			}
		}

		// Helper class for folding lines.
		private class FoldLine
		{
			public int FoldLevel { get; set; }
			public bool IsFoldPoint { get; set; }
			public int LineNumber { get; set; }
		}

		private void MarginClick(object sender, MarginClickEventArgs e)
		{
			// Toggle folds associated with a script if the script margin is clicked
			bool isScriptMargin = e.Margin.Number == MarginScriptFoldIndex;
			if (isScriptMargin)
			{
				this.ToggleFold(e.Line.Number);
			}
		}
	}
}
