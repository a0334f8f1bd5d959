using System.Collections.Generic;
using System.Threading;

using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;

namespace Elteno.Dxp.Data.Adapters.Odbc {
    /// <summary>
    /// Parses string values from the Elteno UI and returns a translated, native database value
    /// </summary>
    internal interface IPromptValueParser {
        /// <summary>
        /// Parses a set of string values and returns database typed values.
        /// </summary>
        /// <param name="promptDefinition">The prompt definition with information about what data type the parameter is supposed to be</param>
        /// <param name="adapterDataSchema">The data schema that might or might not contain other prompt parameter values</param>
        /// <param name="valuesToParse">The string values to parse</param>
        /// <param name="parsedValues">The output as a <see cref="ParsedPromptValue"/>, which represents the database typed value and its
        /// literal representation within the database</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>The result of the operation</returns>
        DataAdapterMethodError ParsePromptValues(
            PromptDefinition promptDefinition,
            AdapterDataSchema adapterDataSchema,
            IReadOnlyList<string> valuesToParse,
            out IReadOnlyList<ParsedPromptValue> parsedValues,
            CancellationToken cancellationToken);
    }
}
