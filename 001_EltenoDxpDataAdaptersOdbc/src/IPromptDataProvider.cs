using System.Threading;

using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Adapters.Hierarchy;
using Elteno.Dxp.Data.Access.Query;

namespace Elteno.Dxp.Data.Adapters.Odbc {
    /// <summary>
    /// Provides data for prompts
    /// </summary>
    internal interface IPromptDataProvider {
        /// <summary>
        /// Provides data for a prompt
        /// </summary>
        /// <param name="schema">The schema. Note that this is a schema without defined prompts, and only exists to
        /// for the prompting process.</param>
        /// <param name="promptDefinition">The prompt definition</param>
        /// <param name="parameters">The prompt parameters. If prompts are nested, each definition may have different
        /// set of parameters</param>
        /// <param name="nodeToExpand">If <see cref="PromptDefinition.RequiresHierarchicalView"/> is set, a value node to expand besides the root node</param>
        /// <param name="valuesNode">If <see cref="PromptDefinition.RequiresHierarchicalView"/> is set, a value node to return. Otherwise null</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>The result of the operation</returns>
        DataAdapterMethodError GetDataForPrompt(
            AdapterDataSchema schema,
            PromptDefinition promptDefinition,
            SqlParameterCollection parameters,
            ValuesNode nodeToExpand,
            out ValuesNode valuesNode,
            CancellationToken cancellationToken);
    }
}
