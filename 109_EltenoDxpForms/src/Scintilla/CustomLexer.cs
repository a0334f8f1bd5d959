/*
 * Sets up a ScintillaNET editor so that its text is styled by this code rather than a built-in
 * language. Init switches the control to the container lexer, sets the style colours, hooks
 * StyleNeeded, KeyPress and CharAdded, configures auto-completion, and finally builds the
 * CustomStyler that holds the separator and comment rules. The handlers read the styler, so Init
 * must finish before the control raises them. Typing an opening separator also inserts its closing
 * partner, and typing a character that already sits under the caret moves past it. StyleNeeded
 * passes the text of the requested starting line to the styler.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ScintillaNET;
using Elteno.Dxp.Application.SyntaxHighlight;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Scintilla
{
    [DoNotUseOutsideAssembly]
    internal sealed class CustomLexer
    {
        private readonly ScintillaNET.Scintilla scintilla;
        /// <summary>
        /// Null until Init runs; it supplies the separator pairs used by the key handlers and
        /// performs all styling.
        /// </summary>
        private CustomStyler styler;

        public CustomLexer(ScintillaNET.Scintilla scintilla)
        {
            this.scintilla = scintilla;
        }

        public void Init(
            IEnumerable<string> reservedWords,
            IEnumerable<Tuple<char, char>> identifierSeparators,
            IEnumerable<Tuple<char, char>> stringSeparators,
            IEnumerable<string> lineCommentTags,
            IEnumerable<Tuple<string, string>> blockCommentTags)
        {
            ScintillaNET.Scintilla ctrl = this.scintilla;

            ctrl.Commands.RemoveBinding(Keys.Space, Keys.Control);
            ctrl.Indentation.SmartIndentType = ScintillaNET.SmartIndent.None;
            // With the language cleared and the container lexer selected, the control raises
            // StyleNeeded and leaves colouring to this class instead of to a built-in lexer.
            ctrl.ConfigurationManager.Language = string.Empty;
            ctrl.Lexing.LexerName = "container";
            ctrl.Lexing.Lexer = ScintillaNET.Lexer.Container;
            StyleCollection style = ctrl.Styles;

            style[12].ForeColor = Color.Red;
            style[12].Underline = true;
            style[13].ForeColor = Color.Black;
            style[16].ForeColor = Color.PaleVioletRed;
            style[16].Bold = false;
            style[17].ForeColor = Color.SeaGreen;
            style[17].Bold = false;
            style[19].ForeColor = Color.Blue;
            style[19].Bold = false;
            style[20].ForeColor = Color.DimGray;
            style[20].Italic = true;
            style[21].ForeColor = Color.DimGray;
            style[21].Italic = true;
            // Must come after style 12 is given its colour, because style 35 copies that colour.
            style[35].ForeColor = style[12].ForeColor;
            style[35].Bold = true;
            style[34].ForeColor = Color.ForestGreen;
            style[34].BackColor = Color.Gainsboro;

            // These handlers read the styler field, which is only assigned at the end of Init.
            ctrl.StyleNeeded += this.StyleNeeded;
            ctrl.KeyPress += this.ScintillaOnKeyPress;
            ctrl.CharAdded += this.ScintillaOnCharAdded;

            ctrl.AutoComplete.List.Clear();
            ctrl.AutoComplete.ListSeparator = '\n';
            ctrl.AutoComplete.IsCaseSensitive = false;
            ctrl.AutoComplete.DropRestOfWord = true;
            ctrl.AutoComplete.MaxHeight = 12;
            ctrl.AutoComplete.AutoHide = false;
            ctrl.AutoComplete.CancelAtStart = true;

            ScintillaWrapper wrapper = new ScintillaWrapper(ctrl);
            this.styler = new CustomStyler(
                wrapper,
                reservedWords,
                identifierSeparators,
                stringSeparators,
                lineCommentTags,
                blockCommentTags);
        }

        /// <summary>
        /// Assigns one font to a fixed set of style IDs while keeping each style's underline, bold
        /// and italic settings.
        /// </summary>
        public void SetFont(Font font)
        {
            int[] styles = new int[]
                {
                    21,
                    32,
                    12,
                    13,
                    20,
                    13,
                    16,
                    17,
                    19,
                    35,
                    34
                };

            StyleCollection style = this.scintilla.Styles;
            foreach (int styleID in styles)
            {
                // The flags are read before the font is assigned and written back afterwards,
                // because assigning Font may overwrite them.
                bool underline = style[styleID].Underline;
                bool bold = style[styleID].Bold;
                bool italic = style[styleID].Italic;

                style[styleID].Font = font;
                style[styleID].Underline = underline;
                style[styleID].Bold = bold;
                style[styleID].Italic = italic;
            }
        }

        /// <summary>
        /// Matches either member of a pair, so opening and closing characters both count; an empty
        /// sequence gives false.
        /// </summary>
        private static bool IsAnyOf(char theChar, IEnumerable<Tuple<char, char>> anyof)
        {
            foreach (Tuple<char, char> c in anyof)
            {
                if (c.Item1.Equals(theChar) || c.Item2.Equals(theChar))
                {
                    return true;
                }
            }

            return false;
        }

        private void ScintillaOnKeyPress(object sender, KeyPressEventArgs args)
        {
            // Typed separator characters are marked handled so the control does not insert them
            // itself; InsertOrStepOver decides what happens instead.
            if (IsAnyOf(args.KeyChar, this.styler.IdentifierSeparators.Concat(this.styler.StringSeparators)))
            {
                args.Handled = true;
                this.InsertOrStepOver(args.KeyChar);
            }
        }

        private void InsertOrStepOver(char c)
        {
            char charAtCurrentPos = '\0';
            // At the end of the text there is no character under the caret, so the sentinel '\0'
            // makes the typed character be inserted.
            if (this.scintilla.CurrentPos < this.scintilla.TextLength)
            {
                charAtCurrentPos = this.scintilla.CharAt(this.scintilla.CurrentPos);
            }

            if (charAtCurrentPos != c)
            {
                this.scintilla.Selection.Text = new string(c, 1);
                // The key press was marked handled, so the pairing step is run here directly for
                // the inserted character.
                this.ScintillaOnCharAdded(c);
            }
            else
            {
                // Stepping over: with the pair ('"', '"'), typing '"' in front of an existing '"'
                // only moves the caret and inserts nothing.
                this.scintilla.CurrentPos++;
            }
        }

        private void ScintillaOnCharAdded(object sender, ScintillaNET.CharAddedEventArgs args)
        {
            this.ScintillaOnCharAdded(args.Ch);
        }

        /// <summary>
        /// Identifier pairs are checked before string pairs, and the first pair whose opener
        /// matches wins. With ('(', ')'), typing '(' writes ')' at the caret position.
        /// </summary>
        private void ScintillaOnCharAdded(char c)
        {
            int curPos = this.scintilla.CurrentPos;

            foreach (Tuple<char, char> tuple in this.styler.IdentifierSeparators)
            {
                if (c == tuple.Item1)
                {
                    this.scintilla.InsertText(curPos, new string(tuple.Item2, 1));
                    return;
                }
            }

            foreach (Tuple<char, char> tuple in this.styler.StringSeparators)
            {
                if (c == tuple.Item1)
                {
                    this.scintilla.InsertText(curPos, new string(tuple.Item2, 1));
                    return;
                }
            }
        }

        /// <summary>
        /// Only the starting line of the requested range is styled. Its text runs from range.Start
        /// for the length of that line, and it is passed on together with the line number.
        /// </summary>
        private void StyleNeeded(object sender, ScintillaNET.StyleNeededEventArgs e)
        {
            var range = e.Range;
            int start = range.Start;
            string lines = this.scintilla.GetRange(start, start + range.StartingLine.Length).Text;
            this.styler.PerformStyling(lines, start, range.StartingLine.Number, -1);
        }
    }
}
