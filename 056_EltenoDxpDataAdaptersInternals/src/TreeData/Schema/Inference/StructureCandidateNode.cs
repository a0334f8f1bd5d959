using System.Collections.Generic;
using Elteno.Dxp.Data.Adapters.Internals.TreeData.DataTree.Adapter.Json.NET;
using Elteno.Dxp.Data.Adapters.Internals.TreeData.Schema.Immutable;

namespace Elteno.Dxp.Data.Adapters.Internals.TreeData.Schema.Inference
{
    /// <summary>
    /// A candidate structure node representing columns in a table. The root-node is a special case where it
    /// can have a list node as its direct parent rather then being indirectly connected to the parent through a
    /// structure node.
    /// </summary>
    internal class StructureCandidateNode : CandidateNode
    {
        public StructureCandidateNode(string name)
        {
            this.Name = name;
            this.Children = new Dictionary<string, FusionTypeNode>();
        }

        /// <summary>
        /// Gets the children nodes of this structure node.
        /// </summary>
        public Dictionary<string, FusionTypeNode> Children { get; }

        /// <summary>
        /// Renders this structure node to immutable structure node.
        /// </summary>
        public override TreeNode Render(List<ListNode> tables)
        {
            var node = new StructureNode
            {
                Name = Name,
                DisplayName = Name
            };

            var children = new List<TreeNode>();
            // Children render in the order their property names were first seen in the sample.
            foreach (var fusionTypeNode in this.Children.Values)
            {
                var candidateNode = fusionTypeNode.Fuse(tables);

                children.Add(candidateNode);
            }

            node.AddChildren(children);
            return node;
        }
    }
}
