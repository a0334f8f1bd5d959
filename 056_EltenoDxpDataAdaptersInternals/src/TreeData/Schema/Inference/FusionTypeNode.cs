using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Elteno.Dxp.Data.Adapters.Internals.TreeData.Schema.Inference
{
    /// <summary>
    /// A node that collects the list, structure and value candidates found at one position of the sample data.
    /// </summary>
    internal class FusionTypeNode
    {
        public FusionTypeNode(string name)
        {
            this.Name = name;
            this.ListNode = null;
            this.StructureNode = null;
            this.ValueNode = null;
        }

        /// <summary>
        /// Gets the name of the node.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets or sets a list node representing a json array.
        /// </summary>
        public ListCandidateNode ListNode { get; set; }

        /// <summary>
        /// Gets or sets a structure node representing a json object.
        /// </summary>
        public StructureCandidateNode StructureNode { get; set; }

        /// <summary>
        /// Gets or sets a value node representing any json simple type.
        /// </summary>
        public ValueCandidateNode ValueNode { get; set; }

        /// <summary>
        /// True until the node has seen at least one token.
        /// </summary>
        public bool IsEmpty => this.ListNode == null && this.StructureNode == null && this.ValueNode == null;

        /// <summary>
        /// Fuses this node into an immutable tree data schema node.
        /// </summary>
        public TreeNode Fuse(List<ListNode> tables)
        {
            // Only one shape is kept when a position held mixed kinds: a list wins over a
            // structure, and a structure wins over a value.
            var item = (CandidateNode)this.ListNode ?? (CandidateNode)this.StructureNode ?? this.ValueNode;

            return item.Render(tables);
        }

        public void SetEmptyValueNode()
        {
            // A None candidate type matches no rule in Render, so the value is typed as string.
            this.ValueNode = new ValueCandidateNode(Name)
            {
                CandidateTypes =
                {
                    JTokenType.None
                }
            };
        }
    }
}
