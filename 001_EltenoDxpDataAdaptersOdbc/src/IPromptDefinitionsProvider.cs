using System.Collections.Generic;
using System.Threading;

using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.Odbc {
    /// <summary>
    /// Provides prompts for the prompting process
    /// </summary>
    internal interface IPromptDefinitionsProvider {
        /// <summary>
        /// Gets prompt definitions based on a given schema
        /// </summary>
        /// <param name="schema">The schema</param>
        /// <param name="promptDefinitions">The output prompt definitions</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>The result of the operation</returns>
        DataAdapterMethodError GetPromptDefinitions(AdapterDataSchema schema, out IReadOnlyList<PromptDefinition> promptDefinitions, CancellationToken cancellationToken);
    }
}
