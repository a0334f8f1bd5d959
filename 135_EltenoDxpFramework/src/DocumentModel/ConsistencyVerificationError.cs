/*
 * Wraps the immutable list of errors from a failed consistency check and renders them as log text,
 * one line per error.
 */
using Elteno.Dxp.Framework.ImmutableCollections;
using System.Linq;
using System.Text;

namespace Elteno.Dxp.Framework.DocumentModel
{
    internal sealed class ConsistencyVerificationError
    {
        private readonly ImmutableList<ConsistencyError> errors;

        public ConsistencyVerificationError(ImmutableList<ConsistencyError> errors)
        {
            this.errors = errors;
        }

        public ImmutableList<ConsistencyError> Errors => this.errors;

        public string GetLogMessage()
        {

            var stringBuilder = new StringBuilder();
            // Only the first 50 are written; the full list stays available through Errors.
            var limitedErrors = errors.Take(50).ToList(); // Limit number of printed errors to avoid log explosions.
            foreach (var x in limitedErrors)
            {
                stringBuilder.AppendLine(x.GetLogMessage());
            }

            return stringBuilder.ToString();
        }

    }

}
