using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.Odbc.Formatting;

using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Data.Adapters.Odbc
{    
    /// <summary>
    /// Custom formatter for strings and such.
    /// </summary>
    internal class CustomValueFormatter : ValueFormatter.DefaultFormatter
    {
        private readonly IReadOnlyCollection<EscapeSequence> escapeSequences;

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomValueFormatter"/> class.
        /// </summary>
        /// <param name="types">
        /// The types.
        /// </param>
        /// <param name="escapeSequences">
        /// The escape sequences.
        /// </param>
        public CustomValueFormatter(SqlTypeScope types, IEnumerable<EscapeSequence> escapeSequences)
            : base(types)
        {
            // Copied once so the sequences are fixed for the life of the formatter and can be
            // enumerated on every call.
            this.escapeSequences = escapeSequences.ToList();
        }

        /// <summary>
        /// Replaces all escape sequences with the database equivalents.
        /// </summary>
        /// <param name="str">
        /// The string to check for any escape chars.
        /// </param>
        /// <returns>
        /// The string, with escape chars replaced.
        /// </returns>
        public override string HandleEscapeChars(string str)
        {
            string result = str;
            // Replacements are applied in list order, each on the output of the previous one, so a
            // later sequence can match text produced by an earlier one.
            foreach (EscapeSequence sequence in this.escapeSequences)
            {
                result = result.ReplaceOrdinal(sequence.Find, sequence.Replace);
            }

            return result;
        }
    }
}
