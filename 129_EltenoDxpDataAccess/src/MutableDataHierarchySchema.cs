using Elteno.Dxp.Internal;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Data.Access
{
    /// <summary>
    /// Represents mutable data hierarchy schema.
    /// </summary>
    [DataAccessApi]
    public sealed class MutableDataHierarchySchema
    {
        /// <summary>
        /// Attributes and columns are created once. Callers change them through the getters and
        /// cannot replace them.
        /// </summary>
        private readonly IDictionary<string, string> attributes;
        private readonly MutableDataColumnSchemaCollection columns;

        /// <summary>
        /// Internal, so hierarchies are only created inside this library.
        /// </summary>
        internal MutableDataHierarchySchema(string name, DataHierarchyType type)
        {
            attributes = new Dictionary<string, string>();
            columns = new MutableDataColumnSchemaCollection();
            Name = name;
            HierarchyType = type;
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the unique display name.
        /// </summary>
        public string UniqueDisplayName { get; set; }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets a dictionary of attributes that define certain behaviors for this hierarchy.
        /// </summary>
        public IDictionary<string, string> Attributes
        {
            get { return attributes; }
        }

        /// <summary>
        /// Gets or sets the hierarchy type.
        /// </summary>
        public DataHierarchyType HierarchyType { get; set; }

        /// <summary>
        /// Gets the columns of the hierarchy.
        /// </summary>
        public MutableDataColumnSchemaCollection Columns
        {
            get { return columns; }
        }

        /// <summary>
        /// Stays null unless it is set. It is not passed to the immutable form.
        /// </summary>
        internal IReadOnlyList<string> RelationPath { get; set; }

        internal bool IsPartial { get; set; }

        /// <summary>
        /// Returns an immutable version of the data hierarchy.
        /// </summary>
        /// <param name="dataColumnSchemas"></param>
        /// <returns>Immutable data hierarchy schema.</returns>
        public DataHierarchySchema AsImmutable(IList<DataColumnSchema> dataColumnSchemas)
        {
            var columns = new List<DataColumnSchema>();
            foreach (var oldColumn in this.columns)
            {
                columns.Add(dataColumnSchemas.Single(c => c.Name == oldColumn.Name));
            }

            return new DataHierarchySchema(
                Name,
                UniqueDisplayName,
                DisplayName,
                new Dictionary<string, string>(attributes),
                columns,
                HierarchyType,
                IsPartial);
        }

        /// <summary>
        /// Throws KeyNotFoundException for a column name missing from the dictionary. The Select is
        /// lazy, so the lookup runs when DataHierarchySchema enumerates it.
        /// </summary>
        public DataHierarchySchema AsImmutable(IReadOnlyDictionary<string, DataColumnSchema> dataColumnSchemas)
        {
            IEnumerable<DataColumnSchema> columns = this.columns.Select(c => dataColumnSchemas[c.Name]);

            return new DataHierarchySchema(
                Name,
                UniqueDisplayName,
                DisplayName,
                new Dictionary<string, string>(attributes),
                columns,
                HierarchyType,
                IsPartial);
        }

        /// <summary>
        /// Falls back from DisplayName to Name to "", so the result is never null.
        /// </summary>
        internal string GetDisplayName()
        {
            return DisplayName ??
                   Name ??
                   string.Empty;
        }
    }
}
