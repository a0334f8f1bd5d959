/*
 * Turns a ScintillaNET editor into a style sheet editor: it switches on container lexing and sets
 * per-style colors, closes brackets, carries indentation onto new lines and drives autocompletion.
 * Init must run first, because it creates the styler and intellisense objects that SetContext, the
 * event handlers and StyleNeeded use. Typed keys pass through KeyDown, KeyPress and CharAdded into
 * ShowAutoComplete, which loads candidates into autoCompleteList and then filters them for
 * display. startIndexOfCurrentAutoCompleteWord links a shown list to the accept handler, which
 * replaces the whole word itself. StyleNeeded passes each line, from the requested start to the
 * last visible line, to the styler.
 */
using ScintillaNET;
using Elteno.Dxp.Shared;
using Range = ScintillaNET.Range;
using Elteno.Dxp.Application.SyntaxHighlight;
using Elteno.Dxp.Framework.Styles;
using static Elteno.Dxp.Framework.Styles.ContainmentModel;
using Elteno.Dxp.Internal;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Scintilla
{
    [DoNotUseOutsideAssembly]
    internal sealed class StyleSheetLexer
    {
        private readonly ScintillaNET.Scintilla scintilla;

        /// <summary>
        /// Holds the full candidate set from the last ShowAutoComplete call;
        /// ShowFilteredAutoComplete narrows this set as typing goes on and does not query
        /// intellisense again.
        /// </summary>
        private readonly List<string> autoCompleteList = new List<string>();
        private StyleSheetIntellisense intellisense;
        /// <summary>
        /// Set whenever a non-empty filtered list is shown and reset to -1 after an accept; the
        /// accept handler only rewrites text while it is above -1.
        /// </summary>
        private int startIndexOfCurrentAutoCompleteWord;
        private StyleSheetStyler styler;
        /// <summary>
        /// Set by Ctrl+Space in KeyDown so that the space arriving in the following KeyPress is
        /// swallowed and opens autocompletion instead.
        /// </summary>
        private bool suppressNextSpaceKeyPress;

        public StyleSheetLexer(ScintillaNET.Scintilla scintilla)
        {
            this.scintilla = scintilla;
        }

        public void Init()
        {
            // Removing the built-in Ctrl+Space binding lets that key combination reach KeyDown and
            // KeyPress, where it forces autocompletion.
            scintilla.Commands.RemoveBinding(Keys.Space, Keys.Control);
            scintilla.Indentation.SmartIndentType = SmartIndent.None;

            scintilla.ConfigurationManager.Language = string.Empty;
            // With the container lexer, Scintilla raises StyleNeeded and leaves all styling to
            // this class.
            scintilla.Lexing.LexerName = "container";
            scintilla.Lexing.Lexer = Lexer.Container;

            StyleCollection styles = scintilla.Styles;
            styles[(int) StyleSheetStyles.Invalid].ForeColor = Color.Red;
            styles[(int) StyleSheetStyles.Invalid].Underline = true;
            styles[(int) StyleSheetStyles.Function].ForeColor = Color.Black;
            styles[(int) StyleSheetStyles.String].ForeColor = Color.SeaGreen;
            styles[(int) StyleSheetStyles.Color].ForeColor = Color.PaleVioletRed;
            styles[(int) StyleSheetStyles.Color].Bold = false;
            styles[(int) StyleSheetStyles.Element].ForeColor = Color.SlateBlue;
            styles[(int) StyleSheetStyles.Element].Bold = false;
            styles[(int) StyleSheetStyles.ClassSelector].ForeColor = Color.SlateBlue;
            styles[(int) StyleSheetStyles.ClassSelector].Bold = false;
            styles[(int) StyleSheetStyles.PseudoClassSelector].ForeColor = Color.SlateBlue;
            styles[(int) StyleSheetStyles.PseudoClassSelector].Bold = false;
            styles[(int) StyleSheetStyles.Variable].ForeColor = Color.SlateBlue;
            styles[(int) StyleSheetStyles.Variable].Bold = true;
            styles[(int) StyleSheetStyles.Property].ForeColor = Color.Blue;
            styles[(int) StyleSheetStyles.Property].Bold = false;
            styles[(int) StyleSheetStyles.Default].ForeColor = Color.Black;
            styles[(int) StyleSheetStyles.Default].Bold = false;
            styles[(int) StyleSheetStyles.Invalid].ForeColor = styles[(int) StyleSheetStyles.Invalid].ForeColor;
            styles[(int) StyleSheetStyles.Invalid].Bold = true;
            styles[(int) StyleSheetStyles.Comment].ForeColor = Color.ForestGreen;
            styles[(int) StyleSheetStyles.Comment].BackColor = Color.Gainsboro;

            scintilla.StyleNeeded += StyleNeeded;
            scintilla.KeyDown += ScintillaOnKeyDown;
            scintilla.KeyPress += ScintillaOnKeyPress;
            scintilla.CharAdded += ScintillaOnCharAdded;

            scintilla.AutoComplete.List.Clear();
            // Candidates are joined with newlines, so a candidate may contain spaces.
            scintilla.AutoComplete.ListSeparator = '\n';
            scintilla.AutoComplete.IsCaseSensitive = false;
            scintilla.AutoComplete.DropRestOfWord = true;
            scintilla.AutoComplete.MaxHeight = 12;
            scintilla.AutoComplete.AutoHide = false;
            scintilla.AutoComplete.CancelAtStart = true;
            scintilla.AutoCompleteAccepted += ScintillaOnAutoCompleteAccepted;

            // Styler and intellisense share one wrapper, and intellisense also gets the styler, so
            // both see the same editor state.
            ScintillaWrapper scintillaWrapper = new ScintillaWrapper(scintilla);
            styler = new StyleSheetStyler(scintillaWrapper);
            intellisense = new StyleSheetIntellisense(scintillaWrapper, styler);
        }

        public void SetContext(StyleSheet styleSheet, params INode[] rootNodes)
        {
            intellisense.SetContext(styleSheet, rootNodes);
        }

        public void SetFont(Font font)
        {
            // Style.Default is included beside the style sheet styles so that unstyled text uses
            // the same font.
            int[] styleIndices = {
                (int) StyleSheetStyles.ClassSelector,
                (int) StyleSheetStyles.Default,
                (int) StyleSheetStyles.String,
                Style.Default,
                (int) StyleSheetStyles.Element,
                (int) StyleSheetStyles.Function,
                (int) StyleSheetStyles.Invalid,
                (int) StyleSheetStyles.Property,
                (int) StyleSheetStyles.PseudoClassSelector,
                (int) StyleSheetStyles.Color,
                (int) StyleSheetStyles.Variable,
                (int) StyleSheetStyles.Invalid,
                (int) StyleSheetStyles.Comment
            };
            StyleCollection styles = scintilla.Styles;
            foreach (int i in styleIndices)
            {
                // The underline, bold and italic flags set in Init are saved and reapplied after
                // the font is assigned, so they survive the font change.
                bool underline = styles[i].Underline;
                bool bold = styles[i].Bold;
                bool italic = styles[i].Italic;
                styles[i].Font = font;
                styles[i].Underline = underline;
                styles[i].Bold = bold;
                styles[i].Italic = italic;
            }
        }

        private static bool IsIdentifierChar(char c)
        {
            // Counting '-' as part of a word keeps names such as font-size together as one word.
            return Char.IsLetterOrDigit(c) || c == '_' || c == '-';
        }

        private static bool Match(string word, string candidate)
        {
            // Case-insensitive subsequence test: each letter of word must appear in candidate at
            // or after the previous match, so "fs" matches "font-size". j is not advanced after a
            // hit, so "ff" still matches "f"; an empty word matches every candidate.
            int j = 0;
            for (int i = 0; i < word.Length; i++)
            {
                char c = word[i];
                while ((j < candidate.Length) &&
                       (Char.ToUpperInvariant(c) != Char.ToUpperInvariant(candidate[j])))
                    j++;
                if (j >= candidate.Length)
                    return false;
            }
            return true;
        }

        private string GetWordPreceedingCaret()
        {
            List<char> result = new List<char>();
            // Walks left from the caret while characters are identifier characters or '#', '"' or
            // '$', and stops at the first other character or at the document start; the result is
            // empty when the caret follows such a character.
            for (int i = scintilla.CurrentPos - 1; i >= 0; i--)
            {
                char c = scintilla.CharAt(i);
                if (!IsIdentifierChar(c) && c != '#' && c != '"' && c != '$')
                {
                    break;
                }
                result.Add(c);
            }
            result.Reverse();
            return new string(result.ToArray());
        }

        private void InsertOrStepOver(char c)
        {
            char characterAtPosition = '\0';
            if (scintilla.CurrentPos < scintilla.TextLength)
            {
                characterAtPosition = scintilla.CharAt(scintilla.CurrentPos);
            }

            // If the same closer already sits at the caret, for example one auto-inserted after
            // '(' or '{', the caret steps over it instead of doubling it; otherwise the character
            // is inserted and the char-added logic runs by hand, because this text does not come
            // from normal typing.
            if (characterAtPosition != c)
            {
                scintilla.InsertText(c.ToString());
                ScintillaOnCharAdded(c);
            }
            else
            {
                scintilla.CurrentPos++;
            }
        }

        private void ScintillaOnAutoCompleteAccepted(object sender, AutoCompleteAcceptedEventArgs args)
        {
            if (startIndexOfCurrentAutoCompleteWord > -1)
            {
                // Replaces the text from the remembered word start through the rest of the
                // identifier after the list's start position, then cancels the default insertion
                // so the accepted text is not added twice.
                scintilla.Selection.Start = startIndexOfCurrentAutoCompleteWord;

                int endOfIdentifier = args.WordStartPosition;
                while ((endOfIdentifier < scintilla.TextLength) 
                    && IsIdentifierChar(scintilla.CharAt(endOfIdentifier)))
                    endOfIdentifier++;
                scintilla.Selection.End = endOfIdentifier;
                scintilla.Selection.Text = args.Text;
                args.Cancel = true;
                startIndexOfCurrentAutoCompleteWord = -1;
            }
        }

        private void ScintillaOnCharAdded(object sender, CharAddedEventArgs args)
        {
            ScintillaOnCharAdded(args.Ch);
        }

        private void ScintillaOnCharAdded(char c)
        {
            // The caret already sits after the new character, so position - 2 is the character
            // typed before it; a value of '\0' stands for none.
            int position = scintilla.CurrentPos;
            bool atEnd = position == scintilla.TextLength;
            char preceedChar = position > 1 ? scintilla.CharAt(position - 2) : '\0';
            char nextChar = atEnd ? '\0' : scintilla.CharAt(position);

            if (c == '(')
            {
                // A closing ')' is only added after an identifier and before whitespace or the
                // document end, so "rgb(" at a line end becomes "rgb()".
                if (IsIdentifierChar(preceedChar))
                {
                    if (atEnd || Char.IsWhiteSpace(nextChar))
                        scintilla.InsertText(position, ")");
                }

                return;
            }

            if (c == '{')
            {
                scintilla.InsertText(position, "}");
                return;
            }

            if (c == '\n')
            {
                string whitespace;
                // After '{' the new line is indented by four spaces; otherwise it copies the
                // spaces and tabs that begin the previous line.
                if (styler.IsPreceededBy("{", position - 1))
                {
                    whitespace = new string(' ', 4);
                }
                else
                {
                    whitespace = new string(scintilla.Lines.FromPosition(position).Previous.Text.TakeWhile(ch => (ch == ' ') || (ch == '\t')).ToArray());
                }
                if (!string.IsNullOrEmpty(whitespace))
                {
                    scintilla.InsertText(position, whitespace);
                    scintilla.Caret.Position = position + whitespace.Length;
                    // Setting the anchor to the caret leaves no selection over the inserted
                    // indentation.
                    scintilla.Caret.Anchor = scintilla.Caret.Position;
                }
                return;
            }

            if (c == '$')
            {
                // '$' opens the list only when the intellisense context reports the caret inside
                // an expression, and a single match is inserted at once.
                ShowAutoComplete(true, context => context.IsCaretInExpression());
                return;
            }

            // Only a character that continues a word triggers completion, so the first letter of a
            // word does not; an open list is refiltered and a closed one is rebuilt.
            bool insideWord = IsIdentifierChar(preceedChar) && IsIdentifierChar(c);
            if (insideWord)
            {
                if (scintilla.AutoComplete.IsActive)
                {
                    ShowFilteredAutoComplete();
                }
                else
                {
                    ShowAutoComplete(false);
                }
            }
        }

        private void ScintillaOnKeyDown(object sender, KeyEventArgs args)
        {
            if (args.Control && args.KeyCode == Keys.Space)
            {
                suppressNextSpaceKeyPress = true;
            }
        }

        private void ScintillaOnKeyPress(object sender, KeyPressEventArgs args)
        {
            if ((args.KeyChar == ' ') && suppressNextSpaceKeyPress)
            {
                // The space produced by Ctrl+Space is swallowed and completion is forced,
                // inserting directly when exactly one candidate matches.
                args.Handled = true;
                suppressNextSpaceKeyPress = false;

                ShowAutoComplete(true);
                return;
            }

            if (")}".IndexOfOrdinal(args.KeyChar) != -1)
            {
                // ')' and '}' are handled here so that InsertOrStepOver can skip over closers
                // inserted earlier.
                args.Handled = true;
                InsertOrStepOver(args.KeyChar);
            }

            if ("#".ContainsOrdinal(args.KeyChar) && scintilla.AutoComplete.IsActive)
            {
                // Typing '#' closes any open list.
                scintilla.AutoComplete.Cancel();
            }

            if ("(:;. ".ContainsOrdinal(args.KeyChar) && scintilla.AutoComplete.IsActive)
            {
                // Punctuation and space accept the selected item; DropRestOfWord is switched off
                // for this accept and restored afterwards.
                bool dropRestOfWord = scintilla.AutoComplete.DropRestOfWord;
                scintilla.AutoComplete.DropRestOfWord = false;
                scintilla.AutoComplete.Accept();
                scintilla.AutoComplete.DropRestOfWord = dropRestOfWord;
            }
        }

        private void ShowAutoComplete(bool insertIfOnlyOneMatch, Func<StyleSheetIntellisenseContext, bool> showPredicate = null)
        {
            StyleSheetIntellisenseContext intellisenseContext;


            // Using temporary autoCompleteList instead of scintilla.AutoComplete.List since the
            // latter raises O(n log n) number of text updated notifications for each item added.
            autoCompleteList.Clear();
            autoCompleteList.AddRange(intellisense.GetAutoCompleteList(out intellisenseContext));
            // The editor list is replaced even when the predicate below then suppresses display.
            scintilla.AutoComplete.List = autoCompleteList;

            if (showPredicate != null && !showPredicate(intellisenseContext))
            {
                return;
            }
            // No need to show an empty list.
            if (autoCompleteList.Count == 0)
            {
                return;
            }

            if (string.IsNullOrEmpty(intellisenseContext.PartialWord))
            {
                // With no partial word, the list is shown filtered only by the word before the
                // caret.
                ShowFilteredAutoComplete();
                return;
            }

            List<string> filteredCandidates = autoCompleteList
                .Where(item => item.StartsWith(intellisenseContext.PartialWord, StringComparison.OrdinalIgnoreCase)).ToList();
            if (insertIfOnlyOneMatch && filteredCandidates.Count == 1)
            {
                // Replace the partially entered word with the complete match.
                int end = scintilla.CurrentPos;
                // Positions are byte offsets, so the partial word's encoded length is subtracted:
                // caret at 10 with partial word "col" gives a selection start of 7.
                scintilla.Selection.Start = end - scintilla.Encoding.GetByteCount(intellisenseContext.PartialWord);
                // The selection is extended forward to the next delimiter so that the tail of a
                // half-typed word is replaced too.
                while (end < scintilla.TextLength)
                {
                    if (StyleSheetStyler.IsDelimiterChar(scintilla.CharAt(end)))
                        break;
                    end++;
                }
                scintilla.Selection.End = end;
                scintilla.Selection.Text = filteredCandidates[0];
            }
            else
            {
                ShowFilteredAutoComplete();
            }
        }

        private void ShowFilteredAutoComplete()
        {
            string word = GetWordPreceedingCaret();
            // A word starting with '#' closes the list instead of filtering it.
            if (word.StartsWith("#", StringComparison.Ordinal))
            {
                scintilla.AutoComplete.Cancel();
                return;
            }

            List<string> filteredCandidates = autoCompleteList.Where(w => Match(word, w)).ToList();
            scintilla.AutoComplete.List = filteredCandidates;

            if (filteredCandidates.Count > 0)
            {
                // Shorter candidates come first and ties sort by invariant culture, so "top" comes
                // before "color".
                filteredCandidates.Sort(
                    (a, b) =>
                    {
                        int sortByLength = a.Length - b.Length;
                        if (sortByLength != 0)
                            return sortByLength;

                        return CultureInfo.InvariantCulture.CompareInfo.Compare(a, b);
                    });
                scintilla.AutoComplete.ShowUserList(0, filteredCandidates);
                scintilla.AutoComplete.SelectedIndex = 0;
                // Records where the completed word begins by subtracting the typed word's length
                // from the list's start position; the accept handler uses this value.
                startIndexOfCurrentAutoCompleteWord = scintilla.AutoComplete.LastStartPosition - word.Length;
            }
        }

        private void StyleNeeded(object sender, StyleNeededEventArgs e)
        {
            // The line holding the range start is styled first, from the range start over that
            // line's length.
            Range range = e.Range;
            int byteOffset = range.Start;
            int lineNumber = range.StartingLine.Number;
            string currentLine = scintilla.GetRange(byteOffset, byteOffset + range.StartingLine.Length).Text;
            styler.PerformStyling(currentLine, byteOffset, lineNumber, -1);

            Line[] lines = scintilla.Lines.VisibleLines;
            // Every following line up to the last visible one is then restyled, passing -1 as the
            // last argument each time.
            int lastVisibleLineNumber = lines[lines.Length - 1].Number;
            lineNumber++;
            for (; lineNumber <= lastVisibleLineNumber; lineNumber++)
            {
                range = scintilla.Lines[lineNumber].Range;
                byteOffset = range.Start;
                currentLine = scintilla.GetRange(byteOffset, byteOffset + range.StartingLine.Length).Text;
                styler.PerformStyling(currentLine, byteOffset, lineNumber, -1);
            }
        }
    }
}
