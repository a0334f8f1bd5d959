using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.NameMappers;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Data
{
    /// <summary>
    /// A mutable set of data tables that are relationed between each other, either directly or indirectly.
    /// </summary>
    [Serializable]
    [PersistenceVersion(6, 0)]
    internal sealed class DataTableGroup : DocumentNode
    {
        /// <summary>
        /// Holds references rather than tables, so an entry can outlive its table; readers skip
        /// entries whose Table is null.
        /// </summary>
        private readonly UndoableSet<DataTableReference> tables;
        private readonly UndoableProperty<DataTableGroupColor> color;


        /// <summary>
        /// Creates a new data table group with one initial data table
        /// </summary>
        /// <param name="table">The first table in the group</param>
        /// <param name="color">The color</param>
        [DoNotUseOutsideAssembly]
        internal DataTableGroup(DataTable table, DataTableGroupColor color)
        {
            Robustness.ValidateArgumentNotNull("table", table);

            // Properties must be created before any table is added, since Add writes through the
            // undoable set.
            CreateProperty(PropertyNames.Tables, out tables);
            CreateProperty(PropertyNames.Color, out this.color, color);

            // A group built this way always starts with exactly one table reference.
            tables.Add(DataTableReference.Create(table));
        }

        /// <summary>
        /// Creates a data table group with a range of initial data tables.
        /// </summary>
        /// <param name="tables">A collection of tables in the group</param>
        /// <param name="color">The color of the group</param>
        [DoNotUseOutsideAssembly]
        internal DataTableGroup(IEnumerable<DataTable> tables, DataTableGroupColor color)
        {
            // Only the sequence itself is checked; a null element reaches
            // DataTableReference.Create unchecked.
            Robustness.ValidateArgumentNotNull("tables", tables);
            
            CreateProperty(PropertyNames.Tables, out this.tables);
            CreateProperty(PropertyNames.Color, out this.color, color);
            
            // Every table gets a fresh reference, so this group never shares reference objects
            // with another group.
            foreach (DataTable table in tables)
            {
                this.tables.Add(DataTableReference.Create(table));
            }
        }

        /// <summary>
        /// Creates a new data table group with data tables from two other groups.
        /// </summary>
        /// <param name="left">The first data table group.</param>
        /// <param name="right">The second data table group</param>
        [DoNotUseOutsideAssembly]
        internal DataTableGroup(DataTableGroup left, DataTableGroup right)
        {
            // Both groups are read before either is removed from its collection, so their tables
            // and colors stay available.
            Robustness.ValidateArgumentNotNull("left", left);
            Robustness.ValidateArgumentNotNull("right", right);

            CreateProperty(PropertyNames.Tables, out tables);
            // Fresh references are made from the old ones, leaving the source groups untouched. A
            // table in both groups yields two entries.
            foreach (DataTableReference reference in left.tables)
            {
                tables.Add(DataTableReference.Create(reference.Table));
            }
            foreach (DataTableReference reference in right.tables)
            {
                tables.Add(DataTableReference.Create(reference.Table));
            }

            // A user-defined color wins over a palette color; between two of the same kind the
            // lower-ranked group wins. Two palette groups at indices 4 and 1 merge to index 1.
            DataTableGroupColor mergedColor;

            if (left.HasUserDefinedColor)
            {
                if (right.HasUserDefinedColor)
                {
                    // Both are user defined.

                    // Use color from group with lowest index
                    mergedColor = new DataTableGroupColor(GetGroupWithLowestIndex(left, right).Color);
                }
                else
                {
                    // Left is user defined, right is not.

                    // Use color from left.
                    mergedColor = new DataTableGroupColor(left.Color);
                }
            }
            else if (right.HasUserDefinedColor)
            {
                // Right is user defined, left is not.

                // Use color from right.
                mergedColor = new DataTableGroupColor(right.Color);
            }
            else
            {
                // Neither are user defined.

                // Use color from the group with the lowest index.
                mergedColor = new DataTableGroupColor(Math.Min(left.color.Value.PaletteIndex, right.color.Value.PaletteIndex));
            }

            // The color property is created only here, after the merge rule has picked a value.
            CreateProperty(PropertyNames.Color, out color, mergedColor);
        }

        /// <summary>
        /// Deserialization constructor.
        /// </summary>
        private DataTableGroup(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Property names must match those written by GetObjectData, or the fields stay unset.
            base.DeserializeProperty(info, context, PropertyNames.Tables, out tables);
            base.DeserializeProperty(info, context, PropertyNames.Color, out color);
        }

        /// <summary>
        /// Gets or sets the color of the tables in this group.
        /// </summary>
        public Color Color
        {
            get { return color.Value.Color; }
            set
            {				
                // Any color assigned here becomes user-defined, even if it equals a palette color,
                // so IsUserDefined turns true.
                color.Value = new DataTableGroupColor(value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the color of the group is explicitly defined by a user.
        /// </summary>
        public bool HasUserDefinedColor
        {
            // True when the group stores a raw color instead of a palette index.
            get { return color.Value.IsUserDefined; }
        }

        /// <summary>
        /// Gets the index of the color in the color palette. Returns -1 if the color is not in the color palette.
        /// </summary>
        public int PaletteColorIndex
        {
            // For a user-defined color this searches the palette on every call; -1 means no
            // palette color matches.
            get { return color.Value.PaletteIndex; }
        }

        /// <summary>
        /// Gets an immutable set of the identifiers of the tables in this group.
        /// </summary>
        /// <seealso cref="System.Guid"/>
        public ImmutableSet<Guid> TableIdentifiers
        {
            get
            {
                // Built anew on each read, so later changes to the group do not show in a returned
                // set.
                ImmutableSetBuilder<Guid> builder = new ImmutableSetBuilder<Guid>();
                foreach (DataTableReference reference in tables)
                {
                    // Entries whose table is gone are skipped, so the set can be smaller than the
                    // reference count.
                    if (reference != null && reference.Table != null)
                    {
                        builder.Add(reference.Table.Id);
                    }
                }
                return builder.Build();
            }
        }

        /// <summary>
        /// Gets enumerable of the data tables in this table group.
        /// </summary>
        public IEnumerable<DataTable> Tables
        {
            get
            {
                // Lazy: the set is read while the caller enumerates, so removing tables from this
                // group mid-loop changes what is walked.
                foreach (DataTableReference reference in tables)
                {
                    if (reference != null)
                    {
                        if (reference.Table != null)
                        {
                            yield return reference.Table;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Indicates that the data table group is empty, e.g. contains references but not tables.
        /// </summary>
        public bool IsEmpty()
        {
            // A group holding only dangling references counts as empty; a group with no references
            // also returns true.
            foreach (DataTableReference reference in tables)
            {
                if (reference.Table != null)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Removes the specified table from this group, together with any reference
        /// that is not bound to a table.
        /// </summary>
        public void Remove(DataTable table)
        {
            // Snapshot with ToList before removing, since the set cannot change while Where
            // enumerates it. Dangling references are dropped in the same pass.
            foreach (DataTableReference reference in tables.Where(reference => reference != null && (reference.Table == table || !reference.HasReference)).ToList())
            {
                tables.Remove(reference);
            }
        }
        
        /// <summary>
        /// Serialization method.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            // Serialization writes the same two properties the deserialization constructor reads.
            base.SerializeProperty(info, context, tables);
            base.SerializeProperty(info, context, color);
        }

        /// <summary>
        /// Returns the group with the lowest color preference index.
        /// </summary>
        private static DataTableGroup GetGroupWithLowestIndex(DataTableGroup left, DataTableGroup right)
        {
            // Ranks the groups by the order of tables in the data manager; whichever group owns
            // the earliest table wins.
            DataManager dataManager = left.Context.GetService<DataManager>();

            ImmutableSet<Guid> leftTables = left.TableIdentifiers;
            ImmutableSet<Guid> rightTables = right.TableIdentifiers;

            // Left is checked first, so a table in both groups favours left.
            foreach (DataTable dataTable in dataManager.Tables)
            {
                if (leftTables.Contains(dataTable.Id))
                {
                    return left;
                }
                if (rightTables.Contains(dataTable.Id))
                {
                    return right;
                }
            }

            // Only reached when neither group holds a live table in the data manager.
            return left; // One of the groups must contain a data table
        }

        /// <summary>
        /// Declaration of the names of all the undoable properties. These values are used when 
        /// the properties are created and when they are persisted.
        /// </summary>
        public new abstract class PropertyNames : DocumentNode.PropertyNames
        {
            protected PropertyNames()
            {
            }

            /// <summary>
            /// The name of the Tables property.
            /// </summary>
            public static readonly PropertyName Tables = CreatePropertyName("Tables");

            /// <summary>
            /// The name of the Color property.
            /// </summary>
            public static readonly PropertyName Color = CreatePropertyName("Color");
        }
    }
}
