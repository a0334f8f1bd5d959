using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Adapters.Internals.TreeData.Schema.Immutable;

namespace Elteno.Dxp.Data.Adapters.Internals.TreeData.Schema
{
    /// <summary>
    /// A node which represents a list of items; a list whose items are not lists is a table.
    /// </summary>
    internal class ListNode : TreeNode
    {
        /// <summary>
        /// Gets the node describing each item of the list.
        /// </summary>
        public TreeNode ItemsNode { get; private set; }

        /// <summary>
        /// Sets the node describing each item of the list and makes this list its parent.
        /// </summary>
        /// <param name="itemsNode">The items node.</param>
        public void SetItemsNode(TreeNode itemsNode)
        {
            ItemsNode = itemsNode;
            itemsNode.Parent = this;
        }

        /// <summary>
        /// Gets the schema of the table this list represents; column names are relative to the list.
        /// </summary>
        /// <param name="group">The group of the table, the name of the schema it belongs to.</param>
        /// <param name="useFullyQualifiedDisplayName">True to include all ancestors names in the display names, otherwise false.</param>
        /// <param name="attributes">Additional table attributes, or null.</param>
        /// <param name="orderByDisplayName">True to order the columns by display name, otherwise false.</param>
        public DataTableSchema GetTableSchema(string group, bool useFullyQualifiedDisplayName, IDictionary<string, string> attributes, bool orderByDisplayName = false)
        {
            var tableSchema = new MutableDataTableSchema(FullyQualifiedName, useFullyQualifiedDisplayName ? FullyQualifiedDisplayName : DisplayName);
            tableSchema.Attributes[DataTableSchema.GroupAttributeName] = group;
            if (attributes != null)
            {
                foreach (var attribute in attributes)
                {
                    tableSchema.Attributes[attribute.Key] = attribute.Value;
                }
            }

            // The columns are named inside this list's context, as the data reader names its values.
            using (SetAsContext())
            {
                ItemsNode.CreateTableColumns(tableSchema.Columns, useFullyQualifiedDisplayName, orderByDisplayName);
            }

            if (orderByDisplayName)
            {
                var ordered = tableSchema.Columns.OrderBy(c => c.DisplayName, System.StringComparer.CurrentCultureIgnoreCase).ToList();
                tableSchema.Columns.Clear();
                foreach (var column in ordered)
                {
                    tableSchema.Columns.Add(column);
                }
            }

            return tableSchema.AsImmutable();
        }

        /// <summary>
        /// A list gives no columns to the table around it; its fields belong to its own table.
        /// </summary>
        /// <no-doc />
        public override void CreateTableColumns(MutableDataColumnSchemaCollection columns, bool useFullyQualifiedDisplayName, bool orderByDisplayName = false)
        {
        }

        /// <summary>
        /// Gets the right part of the table name: the list itself and then each of its items.
        /// </summary>
        protected override IEnumerable<string> PathToken => base.PathToken.Concat(new[] { "*" });

        public override ImmutableTreeNode ToImmutable()
        {
            return new ImmutableListNode(Name, DisplayName, ItemsNode.ToImmutable());
        }

        public override string ToString()
        {
            return "[" + ItemsNode + "]";
        }
    }
}
