using System.Collections.Generic;

namespace Elteno.Dxp.Data.Adapters.Internals.TreeData.Schema
{
    /// <summary>
    /// A builder to build a schema of a tree data source by listing its tables, their columns and naming the source.
    /// </summary>
    internal class TreeSchemaBuilder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TreeSchemaBuilder"/> class.
        /// </summary>
        public TreeSchemaBuilder()
        {
            // The list is exposed mutable so callers can add tables before Build.
            this.Tables = new List<ListNode>();
        }

        public List<ListNode> Tables { get; }

        /// <summary>
        /// Gets or sets the root of the schema.
        /// </summary>
        public TreeNode Root { get; set; }

        /// <summary>
        /// Gets or sets the name of the schema.
        /// Used to match up to the name of the corresponding data.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets an identifier for the schema.
        /// Used to match up to the identifier of the corresponding data.
        /// </summary>
        public string Identifier { get; set; }

        /// <summary>
        /// Builds the tree data schema.
        /// </summary>
        /// <returns>The tree data schema.</returns>
        public TreeSchema Build()
        {
            // The list is passed by reference, so any later change to Tables also shows in the
            // built schema.
            return new TreeSchema(this.Name, this.Identifier, this.Root, this.Tables);
        }
    }
}
