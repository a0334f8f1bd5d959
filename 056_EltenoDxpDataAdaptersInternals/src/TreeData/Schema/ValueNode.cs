/*
 * Leaf of the schema tree for one primitive field: it adds exactly one column to a table schema,
 * named after the node's fully qualified name, and copies its flags into an immutable node.
 */
using System;
using System.Globalization;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals.TreeData.DataTree;
using Elteno.Dxp.Data.Adapters.Internals.TreeData.DataTree.Adapter.Json.NET;
using Elteno.Dxp.Data.Adapters.Internals.TreeData.Schema.Immutable;

namespace Elteno.Dxp.Data.Adapters.Internals.TreeData.Schema
{
    /// <summary>
    /// A terminal node which represents a primitive value.
    /// </summary>
    internal class ValueNode : TreeNode
    {
        /// <summary>
        /// Gets or sets the value type of this node.
        /// </summary>
        public DataValueType Type { get; set; }

        /// <summary>
        /// Gets or sets whether this node should be excluded by default.
        /// </summary>
        public bool ExcludeByDefault {get; set;}

        public bool SupportsDataOnDemandFilter { get; set; } = true;

        /// <no-doc />
        public override void CreateTableColumns(MutableDataColumnSchemaCollection columns, bool useFullyQualifiedDisplayName, bool orderByDisplayName = false)
        {
            var displayName = useFullyQualifiedDisplayName ? FullyQualifiedDisplayName : DisplayName;
            // The column key is FullyQualifiedName, which depends on any active TreeContext, so
            // the same node can yield different column names under different contexts.
            var result = new MutableDataColumnSchema(FullyQualifiedName, Type)
            {
                DisplayName = displayName
            };
            if (ExcludeByDefault)
            {
                // This attribute is only written when the flag is set; otherwise it is absent
                // rather than "False".
                result.Attributes["Elteno.ExcludeByDefault"] = bool.TrueString;
            }

            // Invariant culture gives "True" or "False" regardless of locale.
            result.Attributes["SupportsDataOnDemandFilter"] = SupportsDataOnDemandFilter.ToString(CultureInfo.InvariantCulture);
            columns.Add(result);
        }

        public override ImmutableTreeNode ToImmutable()
        {
            // Only name, display name, type and both flags are passed on; the parent link and
            // context state are not.
            return new ImmutableValueNode(Name, DisplayName, Type, ExcludeByDefault, SupportsDataOnDemandFilter);
        }

        public override string ToString()
        {
            return Type.TypeName;
        }
    }
}
