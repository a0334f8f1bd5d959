using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Elteno.Dxp.Data.Access;

namespace Elteno.Dxp.Data.Adapters.Internals.TreeData.Schema.Inference
{
    /// <summary>
    /// Base of the list, structure and value candidates that are gathered while a sample is read
    /// and then rendered into schema nodes.
    /// </summary>
    internal abstract class CandidateNode
    {
        /// <summary>
        /// Gets the name of the candidate node.
        /// </summary>
        public string Name { get; protected set; }

        /// <summary>
        /// Renders the candidate node into an immutable tree data schema node node.
        /// </summary>
        /// <param name="tables">The complete collection of tables in the resulting schema.</param>
        public abstract TreeNode Render(List<ListNode> tables);
    }
}
