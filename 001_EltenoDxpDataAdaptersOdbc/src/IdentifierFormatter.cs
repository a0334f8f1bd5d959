/*
 * Turns identifiers into SQL text. Create returns a formatter that wraps each identifier in the
 * given quote string and doubles any quote inside it. The string overload of Format runs the
 * StringBuilder overload on a new builder and returns its text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Elteno.Dxp.Data.Adapters.Internals.Common;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
    internal abstract class IdentifierFormatter
    {
        internal static IdentifierFormatter Create(
            string identifierQuote,
            ICollection<string> reservedKeywords,
            ICollection<char> allowedSpecialCharacters)
        {
            return new AlwaysQuoteImpl(identifierQuote);
        }

        internal string Format(string id)
        {
            var builder = new StringBuilder();
            Format(builder, id);
            return builder.ToString();
        }

        internal abstract void Format(StringBuilder builder, string id);

        private class AlwaysQuoteImpl : IdentifierFormatter
        {
            private readonly string quoteChar;

            public AlwaysQuoteImpl(string quoteChar)
            {
                this.quoteChar = quoteChar;
            }

            internal override void Format(StringBuilder builder, string id)
            {
                builder.Append(quoteChar);
                // Doubling the quote, with ordinal matching, stops an embedded quote from ending
                // the identifier: with quote " the id a"b becomes "a""b".
                builder.Append(id.ReplaceOrdinal(quoteChar, quoteChar + quoteChar));
                builder.Append(quoteChar);
            }
        }

        private class RegexpImpl : IdentifierFormatter
        {
            private readonly Regex validWithoutQuote;
            private readonly Regex validWithQuote;
            private readonly string quoteChar;

            public RegexpImpl(Regex validWithoutQuote, Regex validWithQuote, string quoteChar)
            {
                this.validWithoutQuote = validWithoutQuote;
                this.validWithQuote = validWithQuote;
                this.quoteChar = quoteChar;
            }

            internal override void Format(StringBuilder builder, string id)
            {
                if (validWithoutQuote.IsMatch(id))
                {
                    builder.Append(id);
                }
                else if (validWithQuote.IsMatch(id))
                {
                    builder.Append(quoteChar);
                    builder.Append(id);
                    builder.Append(quoteChar);
                }
                else
                {
                    throw new ArgumentException("Identifier contains invalid characters" + validWithQuote.ToString());
                }
            }
        }

        private abstract class Impl : IdentifierFormatter
        {
            private readonly string identifierQuoteString;
            private readonly ReadOnlyCollection<string> reservedKeywords;

            public Impl(string identifierQuoteString, ReadOnlyCollection<string> reservedKeywords)
            {
                this.identifierQuoteString = identifierQuoteString;
                this.reservedKeywords = reservedKeywords;
            }
        }
    }
}
