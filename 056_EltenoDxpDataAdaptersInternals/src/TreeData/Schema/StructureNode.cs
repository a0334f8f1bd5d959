using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Adapters.Internals.TreeData.Schema.Immutable;

namespace Elteno.Dxp.Data.Adapters.Internals.TreeData.Schema
{
    /// <summary>
    /// A node which represents a structure of named fields.
    /// </summary>
    internal class StructureNode : TreeNode
    {
        private readonly List<TreeNode> children = new List<TreeNode>();

        /// <summary>
        /// Gets the fields of the structure.
        /// </summary>
        public IReadOnlyList<TreeNode> Children => children;

        /// <summary>
        /// Adds a field to the structure and makes this structure its parent.
        /// </summary>
        /// <param name="child">The field to add.</param>
        public void AddChild(TreeNode child)
        {
            child.Parent = this;
            children.Add(child);
        }

        /// <summary>
        /// Adds fields to the structure.
        /// </summary>
        /// <param name="newChildren">The fields to add.</param>
        public void AddChildren(IEnumerable<TreeNode> newChildren)
        {
            foreach (var child in newChildren)
            {
                AddChild(child);
            }
        }

        /// <no-doc />
        public override void CreateTableColumns(MutableDataColumnSchemaCollection columns, bool useFullyQualifiedDisplayName, bool orderByDisplayName = false)
        {
            foreach (var child in children)
            {
                child.CreateTableColumns(columns, useFullyQualifiedDisplayName, orderByDisplayName);
            }
        }

        public override ImmutableTreeNode ToImmutable()
        {
            return new ImmutableStructureNode(Name, DisplayName, children.Select(c => c.ToImmutable()).ToList());
        }

        public override string ToString()
        {
            return "{" + string.Join(", ", children.Select(c => c.Name + ": " + c)) + "}";
        }
    }
}
