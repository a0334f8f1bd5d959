/*
 * Highlights R source one line per call, writing consecutive style runs to the editor under a
 * five-bit style mask. StyleOneLine hands each character to a MatchAndStyle method. These share
 * the text, index, currentStyle and currentStyleStartIndex fields, and StyleStarts and StyleEnds
 * turn those fields into runs. StyleEnds also records each line's closing style in
 * LineEndingStyleMap, so a string or backquoted name left open on one line is continued at the
 * start of the next. Lines therefore need to be styled in order, and lastLineNumber marks the
 * final line, where an unclosed quote is Invalid instead of carrying over.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.JetBrainsAnnotations;

namespace Elteno.Dxp.Application.SyntaxHighlight
{
    internal sealed class RStyler
    {
        private readonly IScintilla scintilla;
        private RStyles currentStyle;
        private int currentStyleStartIndex;
        private int index;
        /// <summary>
        /// Key under which this line's closing style is recorded; the entry for the line before it
        /// is read at the line start.
        /// </summary>
        private int lineNumber;
        /// <summary>
        /// Unclosed quotes on this line are Invalid; on earlier lines they continue onto the next
        /// line.
        /// </summary>
        private int endingLineNumber;
        /// <summary>
        /// Quote character of the string or name being read. It persists between calls and is
        /// reused when a string from the previous line is continued.
        /// </summary>
        private char currentStringChar;
        /// <summary>
        /// Maps a line number to the style in force when the line's last recorded run ended. String
        /// or BackQuoteName means the line ends inside an open quote.
        /// </summary>
        private Dictionary<int, RStyles> lineEndingStyleMap;
        private string text;
        /// <summary>
        /// Compared ordinally and case-sensitively, so TRUE is reserved but true is not.
        /// </summary>
        private readonly List<string> reservedTokenList = new List<string>
                                                          {
                                                              "return", "if", "else", "repeat", "while", "function",
                                                              "for", "in", "next", "break", "TRUE", "FALSE", "NULL", "Inf",
                                                              "NaN", "NA", "NA_integer_", "NA_real_",
                                                              "NA_complex_", "NA_character_"
                                                          };
        private readonly List<string> specialTokenList = new List<string>
                                                         {
                                                             "<-",
                                                             "<<-",
                                                             "->",
                                                             "->>",
                                                         };

        public RStyler(IScintilla scintilla)
        {
            this.scintilla = scintilla;
        }

        /// <summary>
        /// Can be shared or replaced by the caller; StyleOneLine creates an empty map when none was
        /// set.
        /// </summary>
        public Dictionary<int, RStyles> LineEndingStyleMap
        {
            get { return lineEndingStyleMap; }
            set { lineEndingStyleMap = value; }
        }

        /// <summary>
        /// Styles one line from its absolute document offset. currentLineNumber selects the map
        /// entry that is written and the previous entry that is read.
        /// </summary>
        public void PerformStyling(string textToStyle, int startPosition, int currentLineNumber, int lastLineNumber)
        {
            lineNumber = currentLineNumber;
            endingLineNumber = lastLineNumber;
            ScintillaStartStyling(startPosition);
            StyleOneLine(textToStyle);
        }

        /// <summary>
        /// Returns true if the expression can be parsed as a double
        /// </summary>
        private static bool IsNumeric(string expression)
        {
            if (string.IsNullOrEmpty(expression))
                return false;
            Double num;
            // Float with thousands separators in the invariant culture accepts forms such as 1e5,
            // .5, -3 and 1,000. Double.TryParse also accepts "NaN" and "Infinity", so the caller
            // excludes NaN itself.
            return Double.TryParse(expression, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out num);
        }

        // True when the char at position is preceded by an odd number of backslashes
        private bool IsEscapedAt(int position)
        {
            // Example: a quote preceded by two backslashes gives a count of 2 and is not escaped;
            // with three backslashes it is.
            int count = 0;
            while (position - count > 0 && text[position - count - 1] == '\\')
                count++;
            return count % 2 == 1;
        }

        // A-Z | 0-9 | . | _
        private static bool IsIdentifierChar(char c)
        {
            // ASCII letters only, so a non-ASCII letter ends a name.
            return ('a' <= c && c <= 'z') || ('A' <= c && c <= 'Z') || ('0' <= c && c <= '9') || c == '.' || c == '_';
        }

        // + | - | * | / | = | ^ | > | < | ! | & | | | ~ | $ | @ | :
        private static bool IsSpecialOperatorChar(char c)
        {
            return c == '+' || c == '-' ||
                   c == '*' || c == '/' || c == '=' || c == '^' ||
                   c == '>' || c == '<' || c == '!' || c == '&' ||
                   c == '|' || c == '~' || c == '$' || c == '@' ||
                   c == ':';
        }

        // ...  | ...N (N >= 0)
        private static bool IsReservedTokenEllipsis(string token)
        {
            // Accepts "..." and ".." followed by an integer, such as "..1". It rejects "....",
            // "..a" and "..". Reaching i == 2 with a non-dot character parses the rest of the
            // token as an Int32.
            bool isValid = false;
            if (string.IsNullOrEmpty(token))
                return false;

            for (int i = 0; i < token.Length; ++i)
            {
                if ((i == 0 || i == 1) && token[i] != '.')
                {
                    // First and second characters need to be '.'
                    break;
                }
                if (i == 2 && token[i] == '.' && i == token.Length - 1)
                {
                    // First and second are '.',
                    // Last character is '.', so valid
                    isValid = true;
                    break;
                }
                if (i == 2 && token[i] == '.' && i < token.Length - 1)
                {
                    // First and second are '.',
                    // Third character is '.', but not the last character, so invalid
                    break;
                }
                if (i > 1)
                {
                    // First and second are '.'
                    // Third character is not '.'

                    // Check if last character(s) are digits. If it isn't a digit, then it's invalid
                    int aNumber;
                    isValid = Int32.TryParse(token.Substring(i),
                                             out aNumber);
                    break;
                }
            }

            return isValid;
        }

        private void ScintillaStartStyling(int start)
        {
            // Mask 0x1f lets the runs change only the low five style bits of each cell.
            scintilla.StartStyling(start, 0x1f);
        }

        private void ScintillaSetStyling(int style, int length)
        {
            scintilla.SetStyling(length, style);
        }

        /// <summary>
        /// Before the main loop, the previous line's recorded style decides how this line starts.
        /// String resumes the string from index 0 without skipping an opening quote, BackQuoteName
        /// resumes the name, and anything else opens a Default run. Each case below leaves index on
        /// its last consumed character for the shared increment.
        /// </summary>
        private void StyleOneLine(string textToStyle)
        {
            text = textToStyle;
            index = 0;

            if (lineEndingStyleMap == null)
            {
                lineEndingStyleMap = new Dictionary<int, RStyles>();
            }

            // Check for any styles from previous lines
            if (lineNumber > 0 && LineEndingStyleMap.ContainsKey(lineNumber - 1))
            {
                RStyles prevStyle = LineEndingStyleMap[lineNumber - 1];
                if (prevStyle == RStyles.String)
                {
                    // Relies on currentStringChar still holding the quote set by the most recent
                    // string; the increment then steps past the closing quote or off the end.
                    MatchAndStyleString(false);
                    index++;
                }
                else if (prevStyle == RStyles.BackQuoteName)
                {
                    MatchAndStyleBackQuote(true);
                    index++;
                }
                else
                {
                    StyleStarts(RStyles.Default);
                }
            }
            else
            {
                StyleStarts(RStyles.Default);
            }

            // parse and style each character
            while (index < text.Length)
            {
                char ch = text[index];
                switch (ch)
                {
                    // Whitespace, brackets and commas each become a one-character Default run.
                    case '\t':
                    case '\n':
                    case '\r':
                    case ' ':
                    case '(':
                    case ')':
                    case ',':
                    case '[':
                    case ']':
                    case '{':
                    case '}':
                        StyleDefault();
                        break;
                    case '`':
                        currentStringChar = ch;
                        MatchAndStyleBackQuote();
                        break;
                    case '"':
                    case '\'':
                        currentStringChar = ch;
                        MatchAndStyleString();
                        break;
                    case '#':
                        MatchAndStyleComment();
                        break;
                    case '%':
                        MatchAndStyleInfixOperator();
                        break;
                    case '!':
                    case '$':
                    case '&':
                    case '*':
                    case '+':
                    case '-':
                    case '/':
                    case ':':
                    case '<':
                    case '=':
                    case '>':
                    case '@':
                    case '^':
                    case '|':
                    case '~':
                        MatchAndStyleOperator();
                        break;
                    // Any other character, digits included, starts a word.
                    default:
                        MatchAndStyleIdentifier();
                        break;
                }

                ++index;
            }
        }

        /// <summary>
        /// Determines the starting position of the next style.
        /// </summary>
        /// <param name="style">the new style</param>
        private void StyleStarts(RStyles style)
        {
            int length = index - currentStyleStartIndex;

            if (length > 0)
            {
                string styledText = text.Substring(currentStyleStartIndex, length);
                SetStyle(currentStyle, styledText);
            }

            currentStyle = style;
            currentStyleStartIndex = index;
        }

        /// <summary>
        /// Flushes the pending run through index, with index clamped to the last character. The
        /// recorded line style is read after the reset, so it is Default unless setDefaultStyle is
        /// false, which is how an open string or name marks the line. A run that is exactly "\r" or
        /// "\n" is not recorded, so trailing line-break runs keep the style recorded before them.
        /// </summary>
        private void StyleEnds(bool setDefaultStyle = true)
        {
            if (index >= text.Length)
            {
                index = text.Length - 1;
            }

            int length = index - currentStyleStartIndex + 1;
            string styledText = string.Empty;

            if (length > 0)
            {
                styledText = text.Substring(currentStyleStartIndex, length);                
                SetStyle(currentStyle, styledText);
            }

            if (setDefaultStyle)
            {
                currentStyle = RStyles.Default;
            }
            if (!styledText.EqualsOrdinal("\n") && !styledText.EqualsOrdinal("\r"))
            {
                if (LineEndingStyleMap.ContainsKey(lineNumber))
                {
                    LineEndingStyleMap[lineNumber] = currentStyle;
                }
                else
                {
                    LineEndingStyleMap.Add(lineNumber, currentStyle);
                }
            }

            currentStyleStartIndex = index + 1;
        }

        private void SetStyle(RStyles style, string styledText)
        {
            int byteLength = scintilla.Encoding.GetByteCount(styledText);
            if (byteLength > 0)
            {
                ScintillaSetStyling((int) style, byteLength);
            }
        }

        private void StyleDefault()
        {
            StyleStarts(RStyles.Default);
            currentStyle = RStyles.Default;
            StyleEnds();
        }

        /// <summary>
        /// Takes the current character whatever it is, then any following identifier characters.
        /// Examples: "12" and "1e5" are Number; "1L", "_x" and ".5a" are Default; "NaN" and "TRUE"
        /// reach ReservedWord; "..." and "..2" are ReservedWord through the ellipsis test.
        /// </summary>
        private void MatchAndStyleIdentifier()
        {
            StyleStarts(RStyles.Invalid);
            int startIndex = index;

            bool stoppedAtDelimiter;
            // The predicate tests the next character, so index stops on the word's last character.
            // The flag is true only when the line ended first, and then index is already one past
            // the end, so nothing is added.
            StepWhile((p, c, n) => IsIdentifierChar(n),
                      out stoppedAtDelimiter);

            int endIndex = index;
            int length = endIndex - startIndex + (stoppedAtDelimiter ? 0 : 1);
            string word = text.Substring(startIndex, length);

            if (!"NaN".EqualsOrdinal(word) && IsNumeric(word))
            {
                currentStyle = RStyles.Number;
            }
            else if (word.Length > 1 && char.IsDigit(word[0]) ||
                     word.Length > 1 && word[0] == '_' ||
                     word.Length > 1 && word[0] == '.' && char.IsDigit(word[1]))
            {
                currentStyle = RStyles.Default;
            }
            else if (IsSpecialToken(word))
            {
                currentStyle = RStyles.SpecialWord;
            }
            else if (IsReservedToken(word) || IsReservedTokenEllipsis(word))
            {
                currentStyle = RStyles.ReservedWord;
            }
            else
            {
                currentStyle = RStyles.Default;
            }
            StyleEnds();
        }

        /// <summary>
        /// Styles a string from after the opening quote, or from index 0 when continuing, up to the
        /// matching quote unless an odd run of backslashes escapes it. An unclosed string on the
        /// last line is Invalid. On any other line the run keeps the String style, so StyleEnds
        /// records String and the next line resumes it.
        /// </summary>
        private void MatchAndStyleString(bool advanceCursor = true)
        {
            StyleStarts(RStyles.String);
            if (advanceCursor)
                ++index;

            // IsEscapedAt reads the index field, which StepWhile keeps on the character being
            // tested.
            var predicate = new Func<char, char, char, bool>((p, c, n) => c != currentStringChar || IsEscapedAt(index));

            bool stoppedAtEndOfLine;
            StepWhile(predicate, out stoppedAtEndOfLine);

            if (stoppedAtEndOfLine && lineNumber == endingLineNumber)
            {
                // R gives an error on missing end quotes, so we do the same.
                currentStyle = RStyles.Invalid;
            }

            if (stoppedAtEndOfLine && lineNumber != endingLineNumber)
            {
                // This means that the string is spanning multiple lines. Need to mark this line as a string line
                StyleEnds(false);
                return;
            }

            StyleEnds();
        }

        /// <summary>
        /// Works like MatchAndStyleString but without escapes: only the matching backquote ends the
        /// name.
        /// </summary>
        private void MatchAndStyleBackQuote(bool advanceCursor = true)
        {
            StyleStarts(RStyles.BackQuoteName);
            if (advanceCursor)
                ++index;

            var predicate = new Func<char, char, char, bool>((p, c, n) => c != currentStringChar);

            bool stoppedAtEndOfLine;
            StepWhile(predicate, out stoppedAtEndOfLine);

            if (stoppedAtEndOfLine && lineNumber == endingLineNumber)
            {
                // R gives an error on missing end quotes, so we do the same.
                currentStyle = RStyles.Invalid;
            }

            if (stoppedAtEndOfLine && lineNumber != endingLineNumber)
            {
                // This means that the string is spanning multiple lines. Need to mark this line as a string line
                StyleEnds(false);
                return;
            }
            StyleEnds();
        }

        /// <summary>
        /// Styles an infix operator such as %in% up to and including the closing %. With no closing
        /// %, the run is just the '%' as SpecialWord. A NUL character before any closing % stops
        /// the search and styles that '%' as SpecialOperator.
        /// </summary>
        private void MatchAndStyleInfixOperator()
        {
            StyleStarts(RStyles.SpecialWord);
            int startIndex = index;
            for (int i = startIndex; i < text.Length; i++)
            {
                if (i > startIndex && text[i] == '%')
                {
                    index = i;
                    currentStyle = RStyles.SpecialWord;
                    break;
                }

                if (text[i] == 0)
                {
                    currentStyle = RStyles.SpecialOperator;
                    break;
                }
            }
            StyleEnds();            
        }

        /// <summary>
        /// Gathers consecutive operator characters, such as "&lt;&lt;-" or "&lt;-", into one
        /// SpecialOperator run. A '-' followed by a digit and preceded by a space or NUL is
        /// Default. In "x &lt;- -5", the "&lt;-" is SpecialOperator, the lone '-' is Default, and
        /// the 5 is then read as a Number.
        /// </summary>
        private void MatchAndStyleOperator()
        {
            StyleStarts(RStyles.Invalid);
            int startIndex = index;

            bool stoppedAtDelimiter;
            StepWhile((p, c, n) => IsSpecialOperatorChar(n), out stoppedAtDelimiter);

            int endIndex = index;
            int length = endIndex - startIndex + (stoppedAtDelimiter ? 0 : 1);
            string word = text.Substring(startIndex, length);

            if (char.IsDigit(word[0])
                || (word[0] == '-' && text.Length > startIndex + 1 && char.IsDigit(text[startIndex + 1]) &&
                    startIndex > 0 && (text[startIndex - 1] == ' ' || text[startIndex - 1] == '\0')))
            {
                currentStyle = RStyles.Default;
            }
            else
            {
                currentStyle = RStyles.SpecialOperator;
            }
            StyleEnds();
        }

        private void MatchAndStyleComment()
        {
            StyleStarts(RStyles.Comment);

            bool stoppedAtEndOfLine;
            // Stops just before a '\r'. With '\n'-only line endings the comment runs to the end of
            // the text, break included.
            StepWhile((p, c, n) => n != '\r', out stoppedAtEndOfLine);
            StyleEnds();
        }

        /// <summary>
        /// Check if the token is a special 'hardcoded' based token list
        /// </summary>
        private bool IsSpecialToken(string token)
        {
            bool isSpecialToken = false;
            if (!string.IsNullOrEmpty(token) && specialTokenList.Any(t => token.Equals(t, StringComparison.Ordinal)))
            {
                isSpecialToken = true;
            }
            return isSpecialToken;
        }

        /// <summary>
        /// Check if the token is a reserved keyword in R
        /// </summary>
        private bool IsReservedToken(string token)
        {
            bool isReservedToken = false;
            if (!string.IsNullOrEmpty(token) && reservedTokenList.Any(t => token.Equals(t, StringComparison.Ordinal)))
            {
                isReservedToken = true;
            }
            return isReservedToken;
        }

        /// <summary>
        /// Advances index while the predicate accepts (previous, current, next), with '\0' standing
        /// in past either end. The out flag is true only when the end of the text stopped the scan.
        /// </summary>
        private void StepWhile([InstantHandle] Func<char, char, char, bool> predicate, out bool stoppedDueToEndOfLine)
        {
            stoppedDueToEndOfLine = true;
            while (index < text.Length)
            {
                char prevChar = index > 0 ? text[index - 1] : '\0';
                char ch = text[index];
                char nextChar = index + 1 < text.Length ? text[index + 1] : '\0';

                if (!predicate(prevChar, ch, nextChar))
                {
                    stoppedDueToEndOfLine = false;
                    break;
                }
                ++index;
            }
        }
    }
}
