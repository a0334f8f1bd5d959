/*
 * Styles stylesheet text one editor line at a time and, while doing so, records each recognised
 * token in a per-line intellisense context. PerformStyling is the entry point: it first obtains
 * the context left at the end of the previous line, re-scanning earlier lines without altering
 * their styles when no cached context exists, then walks the current line character by character.
 * A switch on the current character dispatches to the MatchAndStyle methods, which share the text,
 * index, currentStyle and currentStyleStartIndex fields: StyleStarts closes the open run before
 * index and opens a new one, StyleEnds closes the run through index, and each closed run is sent
 * to the editor as a byte length with a style. Handlers leave index on the last character of their
 * token so the loop's increment moves on to the next one. SetContext has to be called before lines
 * containing words are styled, because element, property and function lookups read that context.
 */
namespace Elteno.Dxp.Application.SyntaxHighlight
{
    using System;
    using System.Collections.Generic;

    using Elteno.Dxp.Internal;

    internal sealed class StyleSheetStyler
    {
        /// <summary>
        /// Editor being styled; it is also the source of characters for IsPreceededBy and of line
        /// text when earlier lines are rebuilt.
        /// </summary>
        private readonly IScintilla scintilla;

        /// <summary>
        /// Cache indexed by line number holding the intellisense context reached at the end of that
        /// line; a null entry means the line has not been scanned or was invalidated.
        /// </summary>
        private readonly List<StyleSheetIntellisenseContext> preceedingIntellisenseContexts = new List<StyleSheetIntellisenseContext>();

        /// <summary>
        /// Lookup used to decide whether a word is an element, property or function; it stays null
        /// until SetContext is called.
        /// </summary>
        private StyleSheetIntellisense context;

        /// <summary>
        /// Style of the run currently open; with currentStyleStartIndex it describes the run that
        /// the next StyleStarts or StyleEnds sends to the editor.
        /// </summary>
        private StyleSheetStyles currentStyle;

        /// <summary>
        /// Index in text where the open run begins; StyleEnds sets it one past the token it
        /// flushed, so a run can begin on a character the main loop has not yet visited.
        /// </summary>
        private int currentStyleStartIndex;

        /// <summary>
        /// Cursor into text, shared by every matching method; handlers leave it on the last
        /// character of the token they consumed.
        /// </summary>
        private int index;

        /// <summary>
        /// Line currently being scanned; it is replaced at the start of each StyleOneLine call.
        /// </summary>
        private string text;

        /// <summary>
        /// Initializes the <see cref="StyleSheetStyler"/> class.
        /// </summary>
        /// <param name="scintilla">
        /// The scintilla to style.
        /// </param>
        public StyleSheetStyler(IScintilla scintilla)
        {
            this.scintilla = scintilla;
        }

        /// <summary>
        /// Tests if the specified char is a delimiter.
        /// </summary>
        /// <returns><b>true</b> if the specified char is a delimiter; otherwise, <b>false</b>.</returns>
        public static bool IsDelimiterChar(char c)
        {
            // Whitespace and the listed punctuation end words; HandleDefault only starts a word
            // match right after one of these.
            return char.IsWhiteSpace(c) || "(){},/+-*=;:".IndexOfOrdinal(c) != -1;
        }

        /// <summary>
        /// Tests if the specified char is a name char.
        /// </summary>
        /// <returns><b>true</b> if the specified char is a name char; otherwise, <b>false</b>.</returns>
        public static bool IsNameChar(char c)
        {
            // Letters and digits are ASCII only; the hyphen counts both as a name character here
            // and as a delimiter in IsDelimiterChar.
            return 'a' <= c && c <= 'z' || 'A' <= c && c <= 'Z' || '0' <= c && c <= '9' || c == '-' || c == '_';
        }

        /// <summary>
        /// Tests if the specified char is a hex char.
        /// </summary>
        /// <returns><b>true</b> if the specified char is a hex char; otherwise, <b>false</b>.</returns>
        public static bool IsHexChar(char c)
        {
            // Accepts ASCII hex digits in either case; MatchAndStyleHexColor uses it to extend a
            // colour after '#'.
            return 'a' <= c && c <= 'f' || 'A' <= c && c <= 'F' || '0' <= c && c <= '9';
        }

        /// <summary>
        /// Indicates whether the current word is preceeded by the specified word.
        /// </summary>
        /// <param name="word">
        /// The preceeding word.
        /// </param>
        /// <param name="position">
        /// The position.
        /// </param>
        /// <returns>
        ///   <b>True</b> if the the specified text occurred before the current end position;
        ///   otherwise, <b>false</b>.
        /// </returns>
        public bool IsPreceededBy(string word, int position)
        {
            // Skips whitespace backwards so the comparison starts at the last non-blank character.
            // Example: in 'a url ' with position 5 the loop stops at 4, the letters l, r and u
            // match, position ends at 1 on a space, and the result is true.
            while (position >= 0)
            {
                if (!char.IsWhiteSpace(this.scintilla.CharAt(position)))
                {
                    break;
                }

                position--;
            }

            int j = word.Length - 1;

            // Compares word from its end against the characters before the skipped whitespace; a
            // mismatch, or running out of text before the whole word matched, gives false.
            while (position >= 0 && j >= 0)
            {
                if (this.scintilla.CharAt(position) != word[j])
                {
                    return false;
                }

                position--;
                j--;
            }

            // The word must not be the tail of a longer word, so the character before it has to be
            // a delimiter or the start of the text.
            return j < 0 && (position < 0 || IsDelimiterChar(this.scintilla.CharAt(position)));
        }

        /// <summary>
        /// Determines whether the specified text is an element.
        /// </summary>
        /// <param name="word">
        /// The word.
        /// </param>
        /// <returns>
        ///   <b>true</b> if the specified text is an element; otherwise, <b>false</b>.
        /// </returns>
        public bool IsElement(string word)
        {
            // A lone asterisk is accepted without consulting the context; every other word needs
            // the context set by SetContext.
            return "*".Equals(word, StringComparison.OrdinalIgnoreCase) || this.context.IsElement(word);
        }

        /// <summary>
        /// Styles the line text. Returned intellisense context covers everything up to the next line.
        /// </summary>
        public StyleSheetIntellisenseContext PerformStyling(string textToStyle, int startPositionAbsolute, int lineNumber, int caretPositionInLineText = -1)
        {
            // Gets the context left at the end of the previous line, rebuilding and caching
            // earlier lines when needed; it is null for the first line.
            StyleSheetIntellisenseContext preceedingIntellisenseContext = this.GetPreceedingIntellisenseContext(lineNumber);
            StyleSheetIntellisenseContext intellisenseContext = new StyleSheetIntellisenseContext(textToStyle, caretPositionInLineText, preceedingIntellisenseContext);
            // A mask of 255 lets this line's runs set every style bit, unlike the zero mask used
            // while rebuilding earlier lines.
            this.scintilla.StartStyling(startPositionAbsolute, 255);
            this.StyleOneLine(textToStyle, intellisenseContext);
            // Storing the context after styling lets the next line's call start from it instead of
            // rescanning.
            this.preceedingIntellisenseContexts[lineNumber] = intellisenseContext;
            // StyleOneLine leaves the last run open, so this call flushes it through the final
            // character.
            this.StyleEnds();
            return intellisenseContext;
        }

        /// <summary>
        /// Sets the styler context.
        /// </summary>
        public void SetContext(StyleSheetIntellisense stylerContext)
        {
            this.context = stylerContext;
        }

        private StyleSheetIntellisenseContext GetPreceedingIntellisenseContext(int lineNumber)
        {
            // Pads the cache with nulls so lineNumber is a valid index.
            while (this.preceedingIntellisenseContexts.Count <= lineNumber)
            {
                this.preceedingIntellisenseContexts.Add(null);
            }

            // Restyling this line can change what follows it, so cached contexts from this line
            // onward are cleared up to the first entry that is already null.
            for (int i = lineNumber; i < this.preceedingIntellisenseContexts.Count; i++)
            {
                if (this.preceedingIntellisenseContexts[i] == null)
                {
                    break;
                }

                this.preceedingIntellisenseContexts[i] = null;
            }

            StyleSheetIntellisenseContext result = null;
            int lastIndex = lineNumber;
            while (lastIndex > 0 && result == null)
            {
                lastIndex--;
                result = this.preceedingIntellisenseContexts[lastIndex];
            }

            // A mask of zero lets the runs of the rebuilt lines pass through the editor without
            // changing any style bits.
            this.scintilla.StartStyling(0, 0);
            for (int i = result != null ? lastIndex + 1 : 0; i < lineNumber; i++)
            {
                string line = this.scintilla.GetLine(i);
                StyleSheetIntellisenseContext intellisenseContext = new StyleSheetIntellisenseContext(line, int.MaxValue, result);
                this.StyleOneLine(line, intellisenseContext);
                result = intellisenseContext;
                this.preceedingIntellisenseContexts[i] = result;
            }

            return result;
        }

        private void HandleDefault(StyleSheetIntellisenseContext intellisenseContext)
        {
            // Word matching starts only when no other run is open and the character begins a word,
            // at the start of the line or after a delimiter; characters inside a word fall through
            // and stay in the open Default run.
            if (this.currentStyle == StyleSheetStyles.Default)
            {
                if (this.index == 0 || this.IsDelimiterCharAt(this.index - 1))
                {
                    this.MatchAndStyleElementFunctionOrProperty(intellisenseContext);
                }
            }
        }

        private bool IsDelimiterCharAt(int i)
        {
            // Positions past the end of the line count as delimiters.
            if (i >= this.text.Length)
            {
                return true;
            }

            return IsDelimiterChar(this.text[i]);
        }

        private bool Match(string sequence)
        {
            // Comparison is case-insensitive, and index moves past the sequence only when all of
            // it matches, so a failed Match leaves the cursor where it was.
            if (this.index + sequence.Length > this.text.Length)
            {
                return false;
            }

            for (int j = 0; j < sequence.Length; j++)
            {
                if (char.ToLowerInvariant(this.text[this.index + j]) != char.ToLowerInvariant(sequence[j]))
                {
                    return false;
                }
            }

            this.index += sequence.Length;
            return true;
        }

        private void MatchAndStyleClassIdentifierOrDecimal(StyleSheetIntellisenseContext intellisenseContext)
        {
            // The run starts as ClassSelector and is switched to Default, PseudoClassSelector or
            // Invalid below once the following characters are known.
            this.StyleStarts(StyleSheetStyles.ClassSelector);

            // The predicate looks at the next character, so the step stops on the last name
            // character rather than after it.
            Func<char, char, char, bool> classPredicate = (p, c, n) => IsNameChar(n);

            int startPosition = this.index;

            if (this.Match("."))
            {
                // possible class identifier or decimal
                bool stopped;
                // Digits after the dot make it a number. Example: for '.5em' the step stops at 'e'
                // with index 2, index is moved back to 1, and '.5' is flushed as Default.
                if (this.StepWhile(char.IsNumber, out stopped))
                {
                    // start of a decimal value
                    int currentPosition = stopped ? this.index : this.index - 1;
                    this.index = currentPosition;
                    this.currentStyle = StyleSheetStyles.Default;
                }
                else if (this.StepWhile(classPredicate, out stopped))
                {
                    int endPosition = stopped ? this.index : this.index - 1;
                    intellisenseContext.ClassSelectorAt(startPosition, endPosition);
                }
                else
                {
                    // Reached when neither step advanced, for example for a dot at the end of the
                    // line.
                    this.currentStyle = StyleSheetStyles.Invalid;
                }
            }
            else if (this.Match(":"))
            {
                // possible pseudo-class selector
                int endPosition = this.index;

                // A colon opens a pseudo-class selector; it is reported to the context even when
                // no name follows, in which case the run is Invalid.
                this.currentStyle = StyleSheetStyles.PseudoClassSelector;

                bool stopped;
                if (this.StepWhile(classPredicate, out stopped))
                {
                    endPosition = stopped ? this.index : this.index - 1;
                }
                else
                {
                    this.currentStyle = StyleSheetStyles.Invalid;
                }

                intellisenseContext.PseudoClassSelectorAt(startPosition, endPosition);
            }

            this.StyleEnds();
        }

        private void MatchAndStyleHexColor(StyleSheetIntellisenseContext intellisenseContext)
        {
            this.StyleStarts(StyleSheetStyles.Color);

            int startPosition = this.index;

            if (this.Match("#"))
            {
                // has #
                bool stopped;
                // Hex digits are tested on the current character, so the step stops after the
                // colour. Example: '#fff;' stops at ';' with index 4; index moves back to 3, the
                // context gets 0 to 3, and '#fff' is flushed.
                if (this.StepWhile(IsHexChar, out stopped))
                {
                    int endPosition = stopped ? this.index : this.index - 1;
                    this.index = endPosition;
                    intellisenseContext.HexColorAt(startPosition, endPosition);
                }
                else
                {
                    // A '#' with no hex digit after it is styled Invalid.
                    this.currentStyle = StyleSheetStyles.Invalid;
                }
            }

            this.StyleEnds();
        }

        private void MatchAndStyleVariable(StyleSheetIntellisenseContext intellisenseContext)
        {
            this.StyleStarts(StyleSheetStyles.Variable);

            int startPosition = this.index;

            if (this.Match("$"))
            {
                bool stopped;
                // The step stops on the first non-name character, or at the end of the line, when
                // stopped is set.
                if (!this.StepWhile(IsNameChar, out stopped))
                {
                    this.currentStyle = StyleSheetStyles.Invalid;
                }

                int endPosition = stopped ? this.index : this.index - 1;
                this.index = endPosition;

                // The extra 1 counts the last character when the step stopped inside the line.
                // Example: '$x ' gives endPosition 1 and length 2; '$x' at the end of the line
                // gives endPosition 2 and length 2, so both yield '$x'.
                int length = endPosition - startPosition + (!stopped ? 1 : 0);
                string match = this.text.Substring(startPosition, length);
                intellisenseContext.VariableAt(startPosition, endPosition, match);
            }

            this.StyleEnds();
        }

        private void MatchAndStyleElementFunctionOrProperty(StyleSheetIntellisenseContext intellisenseContext)
        {
            // Starts as Invalid, so a word that none of the checks below recognises is styled
            // Invalid.
            this.StyleStarts(StyleSheetStyles.Invalid);

            int startPosition = this.index;

            bool stopped = false;
            // An asterisk is taken as a one-character word. Other words are extended while the
            // next character is a name character; the first character itself is not tested.
            if (this.text[this.index] != '*')
            {
                this.StepWhile((p, c, n) => IsNameChar(n), out stopped);
            }

            int endPosition = this.index;

            // The step stops on the last word character, so 1 is added to include it. Example:
            // 'color:' from 0 stops at index 4 and gives length 5, 'color'.
            int length = endPosition - startPosition + (!stopped ? 1 : 0);
            string match = this.text.Substring(startPosition, length);

            // Words starting with a digit are numeric values and stay Default.
            if (char.IsDigit(match[0]))
            {
                this.currentStyle = StyleSheetStyles.Default;
                this.StyleEnds();
                return;
            }

            // Inside a declaration block a word is a function when inside an expression and
            // otherwise a property; outside a block it is a function, a lone asterisk left as
            // Default, or an element.
            if (intellisenseContext.IsInDeclarationBlock())
            {
                string expression;
                if (intellisenseContext.IsInExpression(out expression))
                {
                    if (this.context.IsFunction(expression, match))
                    {
                        this.currentStyle = StyleSheetStyles.Function;
                        intellisenseContext.FunctionAt(startPosition, endPosition, match);
                    }
                }
                else
                {
                    if (this.context.IsProperty(match))
                    {
                        this.currentStyle = StyleSheetStyles.Property;
                        intellisenseContext.PropertyAt(startPosition, endPosition, match);
                    }
                }
            }
            else
            {
                string expression;
                if (intellisenseContext.IsInExpression(out expression))
                {
                    if (this.context.IsFunction(expression, match))
                    {
                        this.currentStyle = StyleSheetStyles.Function;
                        intellisenseContext.FunctionAt(startPosition, endPosition, match);
                    }
                    else if ("*".Equals(match, StringComparison.Ordinal))
                    {
                        this.currentStyle = StyleSheetStyles.Default;
                    }
                }
                else if (this.IsElement(match))
                {
                    this.currentStyle = StyleSheetStyles.Element;
                    intellisenseContext.ElementAt(startPosition, endPosition);
                }
            }

            this.StyleEnds();
        }

        private void MatchAndStyleCommentOrSlash(StyleSheetIntellisenseContext intellisenseContext)
        {
            this.StyleStarts(StyleSheetStyles.Invalid);

            int startPosition = this.index;

            if (this.Match("/*"))
            {
                // comment
                this.currentStyle = StyleSheetStyles.Comment;

                intellisenseContext.EnterComment(startPosition);
                this.StyleUntilCommentEnd(intellisenseContext);
            }
            else
            {
                string _;
                // A single slash inside an expression is styled Default; elsewhere it stays
                // Invalid.
                if (intellisenseContext.IsInExpression(out _))
                {
                    this.currentStyle = StyleSheetStyles.Default;
                }

                this.StyleEnds();
            }
        }

        private void StyleUntilCommentEnd(StyleSheetIntellisenseContext intellisenseContext)
        {
            bool stoppedDueToEndOfLine;
            // Steps until the current character is a slash preceded by an asterisk, leaving index
            // on the closing slash so StyleEnds includes it.
            this.StepWhile((p, c, n) => p != '*' || c != '/', out stoppedDueToEndOfLine);

            // If the line ends first, ExitComment is not called and the context is left inside the
            // comment; StyleOneLine checks IsInComment at the start of a line to continue it.
            if (!stoppedDueToEndOfLine)
            {
                intellisenseContext.ExitComment(this.index);
            }

            this.StyleEnds();
        }

        private void MatchAndStyleString()
        {
            this.StyleStarts(StyleSheetStyles.String);

            // Remembers which quote opened the string so only the same quote closes it.
            char startChar = this.text[this.index];
            this.index++;

            // A quote preceded by a backslash does not end the string.
            Func<char, char, char, bool> stringPredicate = (p, c, n) => p == '\\' || c != startChar;

            bool stoppedAtEndOfLine;
            this.StepWhile(stringPredicate, out stoppedAtEndOfLine);

            // A string still open at the end of the line is styled Invalid.
            if (stoppedAtEndOfLine)
            {
                this.currentStyle = StyleSheetStyles.Invalid;
            }

            this.StyleEnds();
        }

        private void SetStyle(StyleSheetStyles style, string styledText)
        {
            // The editor's styling lengths count bytes, so the token is measured in the editor's
            // encoding; a character that encodes to two bytes counts as 2.
            int length = this.scintilla.Encoding.GetByteCount(styledText);
            this.scintilla.SetStyling(length, (int)style);
        }

        private bool StepWhile(
            [Elteno.Dxp.Internal.JetBrainsAnnotations.InstantHandle]
            Func<char, bool> predicate,
            out bool stoppedDueToEndOfLine)
        {
            // Adapts a single-character test to the three-character form by ignoring the
            // neighbours.
            return this.StepWhile((p, c, n) => predicate(c), out stoppedDueToEndOfLine);
        }

        private bool StepWhile(
            [Elteno.Dxp.Internal.JetBrainsAnnotations.InstantHandle]
            Func<char, char, char, bool> predicate,
            out bool stoppedDueToEndOfLine)
        {
            int startIndex = this.index;

            // Stays true if the loop runs off the end of the text, including when it starts there.
            stoppedDueToEndOfLine = true;
            while (this.index < this.text.Length)
            {
                // Neighbours beyond either end of the line read as '\0', so a next-character test
                // such as IsNameChar fails on the last character.
                char pc = this.index > 0 ? this.text[this.index - 1] : '\0';
                char c = this.text[this.index];
                char nc = this.index + 1 < this.text.Length ? this.text[this.index + 1] : '\0';

                if (!predicate(pc, c, nc))
                {
                    stoppedDueToEndOfLine = false;
                    break;
                }

                this.index++;
            }

            // Reports whether at least one character was consumed; index is left on the first
            // character that failed the predicate.
            return this.index > startIndex;
        }

        private void StyleEnds()
        {
            // It can be that we're at the end of the document, or that we are missing
            // style on the last character.
            if (this.index >= this.text.Length)
            {
                this.index = this.text.Length - 1;
            }

            // Unlike StyleStarts, the run includes the character at index. Example: start 0 and
            // index 3 flush 4 characters.
            int length = this.index - this.currentStyleStartIndex + 1;

            if (length > 0)
            {
                string token = this.text.Substring(this.currentStyleStartIndex, length);

                this.SetStyle(this.currentStyle, token);
            }

            this.currentStyle = StyleSheetStyles.Default;
            // The next run begins after the flushed token, where the main loop's increment lands.
            this.currentStyleStartIndex = this.index + 1;
        }

        private void StyleOneLine(string textToStyle, StyleSheetIntellisenseContext intellisenseContext)
        {
            this.text = textToStyle;
            // StyleStarts at index 0 also discards the run start left by the previous line: that
            // start is never negative, so the computed length is not positive and nothing is
            // flushed.
            this.index = 0;

            this.StyleStarts(StyleSheetStyles.Default);

            // We have to continue a comment
            if (intellisenseContext.IsInComment())
            {
                this.currentStyle = StyleSheetStyles.Comment;
                this.StyleUntilCommentEnd(intellisenseContext);

                // Skips the closing slash that StyleUntilCommentEnd left at index, because the
                // main loop's increment is not reached here.
                this.index++;
                if (this.index < this.text.Length)
                {
                    this.StyleStarts(StyleSheetStyles.Default);
                }
            }

            while (this.index < this.text.Length)
            {
                char c = this.text[this.index];
                switch (c)
                {
                    case '"':
                        this.MatchAndStyleString();
                        break;
                    case '.':
                        this.MatchAndStyleClassIdentifierOrDecimal(intellisenseContext);
                        break;
                    case ':':
                        if (intellisenseContext.IsInDeclarationBlock())
                        {
                            // pseudo-class selectors are not allowed in a declaration block.
                            intellisenseContext.CharAt(c, this.index);
                        }
                        else
                        {
                            this.MatchAndStyleClassIdentifierOrDecimal(intellisenseContext);
                        }

                        break;
                    case '/':
                        this.MatchAndStyleCommentOrSlash(intellisenseContext);
                        break;
                    case '#':
                        this.MatchAndStyleHexColor(intellisenseContext);
                        break;
                    case '$':
                        this.MatchAndStyleVariable(intellisenseContext);
                        break;
                    case '*':
                        if (intellisenseContext.IsInDeclarationBlock())
                        {
                            // Inside a declaration block an asterisk is only reported to the
                            // context as a character, not matched as a word.
                            intellisenseContext.CharAt(c, this.index);
                        }
                        else
                        {
                            this.MatchAndStyleElementFunctionOrProperty(intellisenseContext);
                        }

                        break;
                    default:
                        // Delimiters are only reported to the context; they stay in the open
                        // Default run until the next StyleStarts or the final StyleEnds flushes
                        // it.
                        if (IsDelimiterChar(c))
                        {
                            intellisenseContext.CharAt(c, this.index);
                        }
                        else
                        {
                            this.HandleDefault(intellisenseContext);
                        }

                        break;
                }

                // Handlers leave index on their token's last character, so this moves to the first
                // character not yet handled.
                this.index++;
            }

            this.currentStyle = StyleSheetStyles.Default;
            // Moves index back onto the last character and reports '\0' there to mark the end of
            // the line for the context; for an empty line index becomes -1.
            this.index--;
            intellisenseContext.CharAt('\0', this.index);
        }

        private void StyleStarts(StyleSheetStyles style)
        {
            // Flushes the run from currentStyleStartIndex up to but not including index, then
            // opens the new run at index.
            int currentStyleLength = this.index - this.currentStyleStartIndex;
            if (currentStyleLength > 0)
            {
                // If the length is 0, there is no token to style.
                // This happens if e.g. a style changes after a " or ;
                // because currentStyleStartIndex and index references
                // the same trailing (but not included) character.
                string token = this.text.Substring(this.currentStyleStartIndex, currentStyleLength);
                this.SetStyle(this.currentStyle, token);
            }

            this.currentStyle = style;
            this.currentStyleStartIndex = this.index;
        }
    }
}
