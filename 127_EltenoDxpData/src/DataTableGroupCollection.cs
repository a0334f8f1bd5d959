using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using log4net;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data
{
    /// <summary>
    /// A mutable list of data table groups.
    /// </summary>
    [Serializable]
    [PersistenceVersion(2, 0)]
    internal sealed class DataTableGroupCollection : DocumentNode, IEnumerable<DataTableGroup>
    {
        /// <summary>
        /// Used only by EnsureConsistency to report repair work.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DataTableGroupCollection));
        /// <summary>
        /// Static delegates keep the runtime property stateless; they receive the node as an
        /// argument.
        /// </summary>
        private static readonly StatelessDependencyDeclarer UsedColorsTrigger = UsedColorsTrigger_;
        private static readonly StatelessPropertyComputer<ImmutableSet<int>> UsedColorsCompute = UsedColorsCompute_;

        private readonly UndoableList<DataTableGroup> groups;

        /// <summary>
        /// Cached set of palette indices in use; it is recomputed rather than persisted, so it is
        /// rebuilt in both constructors.
        /// </summary>
        [NonSerialized]
        private readonly RuntimeProperty<ImmutableSet<int>> usedColors;
        
        /// <summary>
        /// Creates a new data table group collection.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal DataTableGroupCollection()
        {
            CreateProperty(PropertyNames.Groups, out groups);
            // Must follow group creation, because the trigger watches the Groups property.
            InitRuntimeProperties(out usedColors);
        }
        
        /// <summary>
        /// Deserialization constructor.
        /// </summary>
        private DataTableGroupCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Runtime properties are not serialized, so they are set up again after the groups are
            // read.
            DeserializeProperty(info, context, PropertyNames.Groups, out groups);
            InitRuntimeProperties(out usedColors);
        }
        
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames()
            {
            }

            public static readonly PropertyName UsedColors = CreatePropertyName("UsedColors");
        }

        /// <summary>
        /// Nodes that references table groups must call this (expensive) method when
        /// a table has been removed from a table group.
        /// <para/>
        /// This method takes care of:
        /// <para/>
        /// - Removing the table from the group
        /// <para/>
        /// - Removing the group if it becomes empty
        /// </summary>
        /// <param name="dataTable">The removed table.</param>
        public void TableRemoved(DataTable dataTable)
        {
            // Removes the table first and only then drops groups that have become empty, so a
            // group left with only dangling references also goes.
            foreach (DataTableGroup dataTableGroup in groups)
            {
                dataTableGroup.Remove(dataTable);
            }

            // Snapshot via ToList because groups is changed inside the loop.
            foreach (DataTableGroup dataTableGroup in groups.Where(dataTableGroup => dataTableGroup.IsEmpty()).ToList())
            {
                groups.Remove(dataTableGroup);
            }
        }

        /// <summary>
        /// Nodes that references table groups must call this method when
        /// a table has been added.
        /// </summary>
        /// <param name="dataTable">The added table.</param>
        public void TableAdded(DataTable dataTable)
        {
            // Add new group for table
            DataTableGroupColor color = new DataTableGroupColor(GetUnusedPaletteColor());
            // Each new table starts alone in its own group; relations merge groups later.
            DataTableGroup group = new DataTableGroup(dataTable, color);

            groups.Add(group);
        }

        /// <summary>
        /// Nodes that references table groups must call this method when
        /// a relation has been added.
        /// </summary>
        /// <param name="relation">The added relation.</param>
        public void RelationAdded(DataRelation relation)
        {
            // Update the table groups
            DataTableGroup leftGroup = relation.LeftTable.TableGroup;
            // Both tables must already belong to groups; this relies on TableAdded having run for
            // each.
            DataTableGroup rightGroup = relation.RightTable.TableGroup;

            // Tables already in the same group, whether linked directly or indirectly, need no
            // change.
            if (leftGroup != rightGroup)
            {
                // Merge the two groups.
                groups.Add(new DataTableGroup(leftGroup, rightGroup));
                // The merged group is added before the old ones are removed, so the tables always
                // have a group in between.
                groups.Remove(leftGroup);
                groups.Remove(rightGroup);
            }
        }

        /// <summary>
        /// Nodes that references table groups must call this method when
        /// a relation has been removed.
        /// </summary>
        public void RelationRemoved()
        {
            // Every group is checked, because the removed relation is not passed in.
            DataManager dataManager = Context.GetService<DataManager>();

            // Iterates over a copy since groups are added and removed inside the loop.
            foreach (DataTableGroup group in new List<DataTableGroup>(groups))
            {
                // A group splits only when its tables no longer connect through any relation,
                // invalid ones included.
                List<HashSet<DataTable>> partition = PartitionTables(group.Tables, dataManager.Tables);

                // A single partition means the group is still connected and is left unchanged.
                if (partition.Count > 1)
                {
                    // Find the partition set holding the first table in the order of the dataManager.Tables collection.
                    HashSet<DataTable> firstTable = null;
                    // The part holding the earliest table in document order keeps the old color,
                    // so the color stays with the lead table.
                    foreach (DataTable table in dataManager.Tables)
                    {
                        firstTable = partition.FirstOrDefault(tableSet => tableSet.Contains(table));
                        if (firstTable != null)
                        {
                            break;
                        }
                    }
                    // Fallback when no partition table appears in the data manager's list.
                    if (firstTable == null)
                    {
                        firstTable = partition[0];
                    }

                    // Replace the compound group with the partitioned sets.
                    groups.Add(new DataTableGroup(firstTable, new DataTableGroupColor(group.Color)));

                    // Each data table that is not in the first table needs to create new 
                    // groups to include them.
                    foreach (HashSet<DataTable> tableSet in partition)
                    {					
                        // Every other part gets a new unused palette color; usedColors still
                        // counts the old group, so its color is not reused.
                        if (firstTable != tableSet)
                        {
                            groups.Add(new DataTableGroup(tableSet, new DataTableGroupColor(GetUnusedPaletteColor())));
                        }
                    }

                    // The original group goes last, after its replacements are in place.
                    groups.Remove(group);
                }
            }
        }

        /// <summary>
        /// Gets the data table group of the specified data table.
        /// </summary>
        /// <param name="dataTable">The data table whose group you want to know</param>
        /// <returns>The data table group of the specified data table.</returns>
        public DataTableGroup GetGroup(DataTable dataTable)
        {
            // Views share the group of their base table, which is resolved recursively.
            Robustness.ValidateArgumentNotNull("dataTable", dataTable);

            DataView dataView = dataTable as DataView;

            if (dataView != null)
            {
                return GetGroup(dataView.BaseTable);
            }

            foreach (DataTableGroup tableGroup in groups)
            {
                foreach (DataTable table in tableGroup.Tables)
                {
                    // Using reference comparison is OK here because the tables are part of the same document.
                    if (ReferenceEquals(table, dataTable))
                    {
                        return tableGroup;
                    }
                }
            }

            // Reaching here means the table is in no group, which breaks the one-group-per-table
            // invariant.
            throw ExceptionHelper.Argument("Could not find a group for the table with name '{0}'.", dataTable.Name);
        }

        /// <summary>
        /// Returns an enumerator over the data table groups.
        /// </summary>
        public IEnumerator<DataTableGroup> GetEnumerator()
        {
            foreach (DataTableGroup group in groups)
            {
                yield return group;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Checks that no table belongs to more than one group and that related tables share a group.
        /// If not, the groups are rebuilt from the relations between the tables.
        /// </summary>
        internal void EnsureConsistency()
        {
            // Reference equality, because two distinct tables may compare equal by value.
            HashSet<DataTable> seenTables = new HashSet<DataTable>(ReferenceEqualityComparer<DataTable>.Default);
            bool inconsistent = false;

            // First check: a table listed in two groups is inconsistent.
            foreach (DataTableGroup group in this)
            {
                foreach (DataTable table in group.Tables)
                {
                    if (seenTables.Contains(table))
                    {
                        inconsistent = true;
                    }
                    else
                    {
                        seenTables.Add(table);
                    }
                }
            }

            // Second check, done only when the first passed: both ends of each relation must share
            // a group.
            if (!inconsistent)
            {
                foreach (DataRelation relation in Context.GetAncestor<DataManager>().Relations)
                {
                    if (relation.LeftTable.TableGroup != relation.RightTable.TableGroup)
                    {
                        inconsistent = true;
                        break;
                    }
                }
            }

            if (inconsistent)
            {
                Logger.Warn("Found inconsistent table groups, trying to fix.");

                DataTableCollection tableCollection = Context.GetAncestor<DataTableCollection>();
                // The whole rebuild runs in one transaction, so clearing and re-adding form a
                // single step.
                InternalTransaction(new Executor(
                    delegate
                    {
                        groups.Clear();

                        // Regroups every table by connectivity; the old colors are discarded.
                        foreach (HashSet<DataTable> tableSet in PartitionTables(tableCollection, tableCollection))
                        {
                            // Each call sees the groups added so far, so successive groups get
                            // distinct palette colors while any remain.
                            DataTableGroupColor color = new DataTableGroupColor(GetUnusedPaletteColor());
                            groups.Add(new DataTableGroup(tableSet, color));
                        }
                    }));

                Logger.Debug("Finished fixing inconsistent table groups.");
            }
        }

        /// <summary>
        /// Serialization method.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            base.SerializeProperty(info, context, groups);
        }
        
        /// <summary>
        /// This method is called when the node has been attached and all sub nodes has been configured.
        /// </summary>
        protected override void OnConfigure()
        {
            base.OnConfigure();

            // We need to fix a configuration problem that can occur in files saved in older versions.
            InternalTransaction(new Executor(
                delegate
                {
                    // Groups loaded from the file are always thrown away and rebuilt from tables
                    // and relations, so saved colors are not kept.
                    groups.Clear();

                    // Keys by name, so two tables with the same name would make Add throw.
                    var groupsByTableName = new Dictionary<string, DataTableGroup>();
                    var dataManager = Context.GetAncestor<DataManager>();

                    // Assign a tableGroup for each table using color preference indices.
                    int currentGroup = 0;
                    foreach (DataTable dataTable in dataManager.Tables)
                    {
                        // Colors cycle through the palette by table order; with 8 palette colors
                        // the ninth table gets index 0.
                        var colors = new DataTableGroupColor(currentGroup % DataTableGroupColor.PaletteColorCount);
                        var group = new DataTableGroup(dataTable, colors);
                        groups.Add(group);
                        groupsByTableName.Add(dataTable.Name, group);
                        currentGroup++;
                    }

                    // Merge tableGroups for related tables.
                    foreach (DataRelation relation in dataManager.Relations)
                    {
                        // Invalid relations are skipped here, though PartitionTables does count
                        // them.
                        if (relation.IsValid)
                        {
                            // Get the groups that should be merged.
                            DataTableGroup leftGroup = groupsByTableName[relation.LeftTable.Name];
                            DataTableGroup rightGroup = groupsByTableName[relation.RightTable.Name];

                            // Both ends already share a group when an earlier relation joined
                            // them.
                            if (leftGroup != rightGroup)
                            {
                                // Merge the two groups.
                                DataTableGroup merged = new DataTableGroup(leftGroup, rightGroup);
                                groups.Add(merged);
                                groups.Remove(leftGroup);
                                groups.Remove(rightGroup);

                                // Update references.
                                foreach (DataTable table in merged.Tables)
                                {
                                    groupsByTableName[table.Name] = merged;
                                }
                            }
                        }
                    }
                }));
        }
        
        private static Trigger UsedColorsTrigger_(DocumentNode node)
        {
            // Recomputes when the group list changes or any group's Color property changes.
            Trigger propertyTrigger = Trigger.CreatePropertyTrigger(node, PropertyNames.Groups);
            Trigger subTreeTrigger = Trigger.CreateSubTreeTrigger(node, typeof (DataTableGroup), DataTableGroup.PropertyNames.Color);
            return Trigger.CreateCompositeTrigger(propertyTrigger, subTreeTrigger);
        }

        private static ImmutableSet<int> UsedColorsCompute_(DocumentNode node)
        {
            var dtgc = (DataTableGroupCollection) node;
            var builder = new ImmutableSetBuilder<int>();
            foreach (DataTableGroup group in dtgc.groups)
            {
                if (group.HasUserDefinedColor)
                {
                    // User-defined colors count as used only when they match a palette entry, so
                    // -1 is never stored.
                    if (group.PaletteColorIndex != -1 && !builder.Contains(group.PaletteColorIndex))
                    {
                        builder.Add(group.PaletteColorIndex);
                    }
                }
                else
                {
                    // A palette-backed group always has a valid index, so no -1 check is needed.
                    if (!builder.Contains(group.PaletteColorIndex))
                    {
                        builder.Add(group.PaletteColorIndex);
                    }
                }
            }
            return builder.Build();
        }

        /// <summary>
        /// Greedy connectivity grouping: each table joins the first part it has a route to, tested
        /// against one member of that part. Cost grows with tables times parts.
        /// </summary>
        private static List<HashSet<DataTable>> PartitionTables(IEnumerable<DataTable> tables, DataTableCollection tableCollection)
        {
            List<HashSet<DataTable>> result = new List<HashSet<DataTable>>();
            foreach (DataTable table in tables)
            {
                bool foundPartition = false;
                foreach (HashSet<DataTable> partition in result)
                {
                    DataTable tableInPartition = null;
                    // Any single member stands for the whole part, since every member is connected
                    // to it.
                    foreach (DataTable dt in partition)
                    {
                        tableInPartition = dt;
                        break;
                    }

                    IList<DataTableCollection.Edge> route;
                    // A null third argument and invalid relations both count for connectivity
                    // here.
                    if (tableCollection.GetRouteIncludingInvalidRelations(table, tableInPartition, null, out route))
                    {
                        partition.Add(table);
                        foundPartition = true;
                        break;
                    }						
                }
                // A table with no route to any existing part starts a new one.
                if (!foundPartition)
                {
                    HashSet<DataTable> partition = new HashSet<DataTable>(ReferenceEqualityComparer<DataTable>.Default);
                    partition.Add(table);
                    result.Add(partition);
                }
            }
            return result;
        }

        private void InitRuntimeProperties(out RuntimeProperty<ImmutableSet<int>> usedColors)
        {
            CreateRuntimeProperty(PrivatePropertyNames.UsedColors, out usedColors, UsedColorsTrigger, UsedColorsCompute);
        }

        /// <summary>
        /// Calculates the first color in our color palette that is not already used by another group.
        /// If no unused color is found then we select the color based on the current group count.
        /// </summary>
        private int GetUnusedPaletteColor()
        {
            // When every palette color is used, this falls back by group count; 10 groups and 8
            // colors gives index 2.
            int defaultIndex = groups.Count % DataTableGroupColor.PaletteColorCount;
            for (int i = 0; i < DataTableGroupColor.PaletteColorCount; i++)
            {
                // Returns the lowest free index; the cached set is recomputed only when its
                // triggers fire.
                if (usedColors.Value.Contains(i))
                {
                    continue;
                }
                defaultIndex = i;
                break;
            }
            return defaultIndex;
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
            /// The name of the Groups property.
            /// </summary>
            public static readonly PropertyName Groups = CreatePropertyName("Groups");
        }
    }
}
