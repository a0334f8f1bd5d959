using System.Collections.Generic;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Adapters.Internals.TreeData.DataTree.Adapter.Json.NET;

namespace Elteno.Dxp.Data.Adapters.Internals.TreeData.Schema.Inference
{
    /// <summary>
    /// A candidate list node which represents a table if it is not the root node.
    /// </summary>
    internal class ListCandidateNode : CandidateNode
    {
        public ListCandidateNode(string name)
        {
            this.Name = name;
            this.ItemsNode = new FusionTypeNode(name);
        }

        /// <summary>
        /// Gets the node representing the items.
        /// </summary>
        public FusionTypeNode ItemsNode { get; }

        /// <summary>
        /// Renders this list node to an immutable list node.
        /// </summary>
        public override TreeNode Render(List<ListNode> tables)
        {
            var node = new ListNode
            {
                Name = Name,
                DisplayName = Name
            };
            var items = ItemsNode.Fuse(tables);
            node.SetItemsNode(items);
            // An array directly inside an array still gets a node, but it is not registered as a
            // table.
            if (items is not ListNode)  // Nested arrays are ignored.
            {
                tables.Add(node);
            }
            return node;
        }
    }
}
