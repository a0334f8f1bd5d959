/*
 * Collects the editable settings of a virtual join view and produces an immutable VirtualJoinView
 * from them in Build. These settings include column and hierarchy renames, hidden columns and
 * hierarchies, data type changes, primary keys, prompts, named parameter values, attributes and an
 * ordered list of relation paths. There are three ways to start: a base table name and view name,
 * a copy of an existing VirtualJoinView, or a JSON bundle. The per-column and per-hierarchy edit
 * methods resolve their target through GetRelationPath. An empty relation path edits the builder's
 * own view-level lists, and any other path edits the lists held by the matching relation path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access.Modeling.Olap;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.Access.Modeling
{
    internal class VirtualJoinViewBuilder
    {
        /// <summary>
        /// Kept ordered by AddRelationPath so that a path sits after the existing paths that begin
        /// with its parent names.
        /// </summary>
        private readonly List<MutableVirtualJoinViewRelationPath> relationPaths;
        private readonly List<ColumnRename> columnRenames;
        private readonly List<ColumnHide> columnsHidden;
        private readonly List<ColumnDataTypeChange> columnDataTypeChanges;
        /// <summary>
        /// Sets of external hierarchy names, so adding an already hidden or partial name has no
        /// effect.
        /// </summary>
        private readonly HashSet<string> hiddenHierarchies;
        private readonly HashSet<string> partialHierarchies;
        private readonly List<ColumnRename> hierarchyRenames;
        private readonly List<ColumnPath> primaryKeyColumns;
        private readonly List<MutablePromptDefinition> mutablePromptDefinitions;
        private readonly List<NamedValues> namedParameterValues;
        
        /// <summary>
        /// Keyed by column name; HasColumnAttributesChanged compares these entries against a
        /// caller's earlier snapshot.
        /// </summary>
        private readonly Dictionary<string, ReadOnlyAttributes> userDefinedColumnAttributes;
        private readonly Dictionary<string, ReadOnlyAttributes> userDefinedNamedParameterAttributes;

        public VirtualJoinViewBuilder(string baseTableName, string name, IEnumerable<VirtualJoinViewRelationPath> relationPaths = null)
        {
            // A fresh id for a new view; the JSON constructor overwrites it when the bundle
            // carries its own id.
            Id = Guid.NewGuid();
            BaseTableName = baseTableName;
            Name = name;
            AllowedImportModes = AllowedImportModes.All;

            columnRenames = new List<ColumnRename>();
            columnsHidden = new List<ColumnHide>();
            columnDataTypeChanges = new List<ColumnDataTypeChange>();

            hierarchyRenames = new List<ColumnRename>();
            hiddenHierarchies = new HashSet<string>();
            partialHierarchies = new HashSet<string>();

            primaryKeyColumns = new List<ColumnPath>();

            this.relationPaths = new List<MutableVirtualJoinViewRelationPath>();
            // A null argument means no paths. Each given path goes through AddRelationPath, so the
            // prefix ordering holds from the start.
            if (relationPaths != null)
            {
                foreach (VirtualJoinViewRelationPath path in relationPaths)
                    AddRelationPath(path.AsMutable());
            }

            StaticFilter = new MutableLimitModel();

            mutablePromptDefinitions = new List<MutablePromptDefinition>();
            namedParameterValues = new List<NamedValues>();

            AdditionalQueryParameters = new Dictionary<string, string>();

            userDefinedColumnAttributes = new Dictionary<string, ReadOnlyAttributes>();
            userDefinedNamedParameterAttributes = new Dictionary<string, ReadOnlyAttributes>();
        }

        /// <summary>
        /// Each collection is wrapped in a new list, set or dictionary, so later edits to the
        /// builder do not add or remove entries in the source view's collections.
        /// </summary>
        public VirtualJoinViewBuilder(VirtualJoinView virtualJoinView)
        {
            Id = virtualJoinView.Id;
            BaseTableName = virtualJoinView.BaseTableName;
            Name = virtualJoinView.Name;
            AllowedImportModes = virtualJoinView.AllowedImportModes;

            relationPaths = virtualJoinView.RelationPaths.Select(rp => rp.AsMutable()).ToList();

            columnRenames = new List<ColumnRename>(virtualJoinView.ColumnRenames);
            columnsHidden = new List<ColumnHide>(virtualJoinView.ColumnsHidden);
            columnDataTypeChanges = new List<ColumnDataTypeChange>(virtualJoinView.ColumnDataTypeChanges);

            hierarchyRenames = new List<ColumnRename>(virtualJoinView.HierarchyRenames);
            hiddenHierarchies = new HashSet<string>(virtualJoinView.HiddenHierarchies);
            partialHierarchies = new HashSet<string>(virtualJoinView.PartialHierarchies);

            primaryKeyColumns = new List<ColumnPath>(virtualJoinView.PrimaryKeyColumns);

            // A view without a static filter gets an empty mutable one, so StaticFilter is not
            // null after construction.
            if (virtualJoinView.StaticFilter != null)
                StaticFilter = virtualJoinView.StaticFilter.AsMutable();
            else
                StaticFilter = new MutableLimitModel();

            this.mutablePromptDefinitions = virtualJoinView.PromptDefinitions.Select(p => p.AsMutable()).ToList();
            this.namedParameterValues = new List<NamedValues>(virtualJoinView.NamedParameterValues);

            AdditionalQueryParameters = new Dictionary<string, string>(virtualJoinView.AdditionalQueryParameters);
            
            userDefinedColumnAttributes = new Dictionary<string, ReadOnlyAttributes>(virtualJoinView.UserDefinedColumnAttributes);
            userDefinedNamedParameterAttributes = new Dictionary<string, ReadOnlyAttributes>(virtualJoinView.UserDefinedNamedParameterAttributes);
        }

        /// <summary>
        /// Chaining to the first constructor with no paths creates every collection before the JSON
        /// entries are applied. A missing BaseTableName or Name becomes null.
        /// </summary>
        public VirtualJoinViewBuilder(JsonBundle bundle)
            :this(bundle.GetString("BaseTableName", null), bundle.GetString("Name", null), null)
        {
            Guid id;
            // Uses the bundle's id when it can be read as a Guid; otherwise a new one replaces the
            // id set by the chained constructor.
            Id = bundle.TryGetGuid("Id", out id) ? id : Guid.NewGuid();

            // Each Columns entry applies only at view level. IsHidden hides the column through an
            // empty relation path, and a RenamedName appends a rename from Name to it.
            foreach (JsonBundle viewColumn in bundle.GetBundles("Columns"))
            {
                string name = viewColumn.GetString("Name", null);
                string renamedName = viewColumn.GetString("RenamedName", null);
                bool isHidden = viewColumn.GetBool("IsHidden", false);

                if (isHidden)
                    SetColumnVisible(new string[] { }, name, false);
                if (renamedName != null)
                    columnRenames.Add(new ColumnRename(name, renamedName));
            }
            // Replaces the empty list made by the chained constructor before the bundle's prompts
            // are added.
            mutablePromptDefinitions = new List<MutablePromptDefinition>();
            foreach (JsonBundle bundlePrompt in bundle.GetBundles("Prompts"))
            {
                var promptDefinition = new PromptDefinition(bundlePrompt).AsMutable();
                promptDefinition.SetLoadAutomaticallyDefault();
                mutablePromptDefinitions.Add(promptDefinition);
            }
        }

        /// <summary>
        /// These properties hand out the live collections, so callers edit the builder's state
        /// directly through them.
        /// </summary>
        public Dictionary<string, ReadOnlyAttributes> UserDefinedColumnAttributes => userDefinedColumnAttributes;
        public Dictionary<string, ReadOnlyAttributes> UserDefinedNamedParameterAttributes => userDefinedNamedParameterAttributes;

        public Guid Id { get; set; }

        public string BaseTableName { get; set; }

        public string Name { get; set; }

        public AllowedImportModes AllowedImportModes { get; set; }


        public MutableLimitModel StaticFilter { get; set; }

        public List<ColumnRename> ColumnRenames => columnRenames;

        public List<ColumnHide> ColumnsHidden => columnsHidden;

        public List<ColumnDataTypeChange> ColumnDataTypeChanges => columnDataTypeChanges;

        public List<ColumnRename> HierarchyRenames => hierarchyRenames;

        public HashSet<string> HiddenHierarchies => hiddenHierarchies;

        public HashSet<string> PartialHierarchies => partialHierarchies;

        public List<ColumnPath> PrimaryKeyColumns => primaryKeyColumns;

        public List<MutablePromptDefinition> PromptDefinitions => mutablePromptDefinitions;

        public IReadOnlyList<MutableVirtualJoinViewRelationPath> RelationPaths => relationPaths;

        public List<NamedValues> NamedParameterValues => namedParameterValues;

        /// <summary>
        /// Get-only, but the dictionary itself stays mutable and is passed unchanged to Build.
        /// </summary>
        public IDictionary<string, string> AdditionalQueryParameters { get; }

        /// <summary>
        /// Reports a change if only one side has an entry for the column, or if both have one and
        /// ContentEquals fails. For example, with no current entry and a previous entry the result
        /// is true; with neither it is false.
        /// </summary>
        public bool HasColumnAttributesChanged(string columnName, IDictionary<string, ReadOnlyAttributes> previousAttributes)
        {
            if (!UserDefinedColumnAttributes.TryGetValue(columnName, out var currentAttributes))
            {
                return previousAttributes.ContainsKey(columnName);
            }
            if (!previousAttributes.TryGetValue(columnName, out var previousAttributesInner))
            {
                return true;
            }

            return !currentAttributes.ContentEquals(previousAttributesInner);
        }

        /// <summary>
        /// Multi-name paths are inserted right after the last existing path that begins with the
        /// new path's parent names; other paths are appended. For example, with [a],[b],[a,c],
        /// adding [b,e] has parent [b]. Scanning from the end, [a,c] takes [a] and fails, then [b]
        /// matches at index 1, so [b,e] goes to index 2.
        /// </summary>
        public void AddRelationPath(MutableVirtualJoinViewRelationPath path)
        {
            if (path.RelationNames.Count > 1)
            {
                List<string> partialPath = path.RelationNames.Take(path.RelationNames.Count - 1).ToList();
                for (int ii = relationPaths.Count - 1; ii >= 0; --ii)
                {
                    // A shorter existing path yields fewer names from Take, so SequenceEqual fails
                    // and it cannot match.
                    if (relationPaths[ii].RelationNames.Take(partialPath.Count).SequenceEqual(partialPath))
                    {
                        relationPaths.Insert(ii + 1, path);
                        return;
                    }
                }
            }
            relationPaths.Add(path);
        }

        /// <summary>
        /// Only this path is removed; longer paths that extend it stay in the list.
        /// </summary>
        public void RemoveRelationPath(MutableVirtualJoinViewRelationPath path)
        {
            relationPaths.Remove(path);
        }

        public void RemoveAllRelationPaths(Predicate<MutableVirtualJoinViewRelationPath> predicate)
        {
            relationPaths.RemoveAll(predicate);
        }

        public VirtualJoinView Build()
        {
            // Select is deferred, so AsImmutable runs only when the sequence is enumerated, after
            // the prompt defaults below are set.
            var immutableRelationPaths = RelationPaths.Select(rp => rp.AsImmutable());

            var immutablePromptDefinitions = PromptDefinitions.Select(pd => pd.AsImmutable());

            // Mutates the builder's prompt definitions, so calling Build changes the builder's
            // state as well.
            SetPromptDefinitionDefaultValues();

            // StaticFilter is settable and may have been set to null, in which case an empty
            // LimitModel is used.
            return new VirtualJoinView(Name, Id, BaseTableName, AllowedImportModes, StaticFilter == null ? new LimitModel() : StaticFilter.AsImmutable(),
                    immutableRelationPaths, columnRenames, columnsHidden, columnDataTypeChanges, hierarchyRenames, hiddenHierarchies, 
                    partialHierarchies, primaryKeyColumns,
                    immutablePromptDefinitions, namedParameterValues, AdditionalQueryParameters, 
                    userDefinedColumnAttributes, userDefinedNamedParameterAttributes);
        }

        // Sync the named values with the default values for the prompt definitions
        private void SetPromptDefinitionDefaultValues()
        {
            // Only named-parameter prompts are synced, each with the first NamedValues of the same
            // name. Prompts with no matching values keep their current SelectedValues.
            foreach ( var promptDefinition in PromptDefinitions.Where(pd => pd.IsNamedParameterType) )
            {
                var namedValues = namedParameterValues.Find( nv =>  nv.Name == promptDefinition.Name );
                if ( namedValues != null )
                    promptDefinition.SelectedValues = namedValues.Values;
            }
        }

        /// <summary>
        /// Visibility is keyed by the column's origin name from the VirtualJoinView.OriginColumn
        /// attribute, falling back to its own name, so a renamed column is still found.
        /// </summary>
        internal bool IsColumnVisible(MutableDataColumnSchema column)
        {
            string externalName;
            if (!column.Attributes.TryGetValue("VirtualJoinView.OriginColumn", out externalName))
                externalName = column.Name;
            return IsColumnVisible(column.RelationPath, externalName);
        }

        internal bool IsHierarchyVisible(MutableDataHierarchySchema column)
        {
            string externalName;
            if (!column.Attributes.TryGetValue("VirtualJoinView.OriginColumn", out externalName))
                externalName = column.Name;
            return IsHierarchyVisible(column.RelationPath, externalName);
        }

        /// <summary>
        /// A column is visible unless any ColumnHide in the resolved list carries its external
        /// name. An empty relation path checks the view-level list.
        /// </summary>
        internal bool IsColumnVisible(IReadOnlyCollection<string> relationPath, string externalName)
        {
            MutableVirtualJoinViewRelationPath path = GetRelationPath(relationPath);
            return (path == null ? columnsHidden : path.ColumnsHidden).All(h => h.ColumnName != externalName);
        }

        internal bool IsHierarchyVisible(IReadOnlyCollection<string> relationPath, string externalName)
        {
            MutableVirtualJoinViewRelationPath path = GetRelationPath(relationPath);
            return !(path == null ? hiddenHierarchies : path.HiddenHierarchies).Contains(externalName);
        }

        /// <summary>
        /// Removing earlier renames first keeps one rename per original name at this level, which
        /// GetColumnRename's SingleOrDefault expects.
        /// </summary>
        internal void RenameColumn(IReadOnlyCollection<string> relationPath, string externalName, string newName)
        {
            MutableVirtualJoinViewRelationPath path = GetRelationPath(relationPath);
            var renames = path == null ? columnRenames : path.ColumnRenames;
            renames.RemoveAll(ren => ren.OriginalColumnName == externalName);
            renames.Add(new ColumnRename(externalName, newName));
        }

        internal void RenameHierarchy(IReadOnlyCollection<string> relationPath, string externalName, string newName)
        {
            MutableVirtualJoinViewRelationPath path = GetRelationPath(relationPath);
            var renames = path == null ? hierarchyRenames : path.HierarchyRenames;
            renames.RemoveAll(ren => ren.OriginalColumnName == externalName);
            renames.Add(new ColumnRename(externalName, newName));
        }

        /// <summary>
        /// Hiding appends an entry even when the column is already hidden. Showing removes every
        /// entry for the name, so a single show undoes repeated hides.
        /// </summary>
        internal void SetColumnVisible(IReadOnlyCollection<string> relationPath, string externalName, bool visible)
        {
            MutableVirtualJoinViewRelationPath path = GetRelationPath(relationPath);
            var hides = path == null ? columnsHidden : path.ColumnsHidden;
            if (visible)
                hides.RemoveAll(h => h.ColumnName == externalName);
            else
                hides.Add(new ColumnHide(externalName));
        }

        internal void SetHierarchyVisible(IReadOnlyCollection<string> relationPath, string externalName, bool visible)
        {
            MutableVirtualJoinViewRelationPath path = GetRelationPath(relationPath);
            // The local shadows the field, so the field is reached through this.
            HashSet<string> hiddenHierarchies = (path == null ? this.hiddenHierarchies : path.HiddenHierarchies);
            if (visible)
                hiddenHierarchies.Remove(externalName);
            else
                hiddenHierarchies.Add(externalName);
        }

        internal ColumnRename GetColumnRename(MutableDataColumnSchema column)
        {
            string externalName;
            if (!column.Attributes.TryGetValue("VirtualJoinView.OriginColumn", out externalName))
                externalName = column.Name;
            return GetColumnRename(column.RelationPath, externalName);
        }

        /// <summary>
        /// Returns null when no rename exists. SingleOrDefault throws if the resolved list holds
        /// two renames for the same original name.
        /// </summary>
        internal ColumnRename GetColumnRename(IReadOnlyCollection<string> relationPath, string originalColumnName)
        {
            MutableVirtualJoinViewRelationPath path = GetRelationPath(relationPath);
            return (path == null ? columnRenames : path.ColumnRenames).SingleOrDefault(r => r.OriginalColumnName == originalColumnName);
        }

        internal MutablePromptDefinition GetPromptDefinition(IReadOnlyCollection<string> relationPath, string promptDefinitionName)
        {
            MutableVirtualJoinViewRelationPath path = GetRelationPath(relationPath);
            return (path == null ? mutablePromptDefinitions : path.PromptDefinitions).FirstOrDefault(p => p.Name == promptDefinitionName);
        }

        /// <summary>
        /// Replaces the definition with the same InternalKey in place, keeping its position;
        /// otherwise appends. GetPromptDefinition looks up by Name instead.
        /// </summary>
        internal void SetPromptDefinition(IReadOnlyCollection<string> relationPath, MutablePromptDefinition promptDefinition)
        {
            MutableVirtualJoinViewRelationPath path = GetRelationPath(relationPath);
            var definitions = path == null ? mutablePromptDefinitions : path.PromptDefinitions;
            int index = definitions.FindIndex(p => p.InternalKey == promptDefinition.InternalKey);
            if (index != -1)
                definitions[index] = promptDefinition;
            else
                definitions.Add(promptDefinition);
        }

        /// <summary>
        /// A null newDataType clears any change for the column. Otherwise the new change replaces
        /// the first existing entry for the column, or is appended.
        /// </summary>
        internal void SetColumnDataType(IReadOnlyCollection<string> relationPath, string externalColumnName, DataValueType originalDataType, DataValueType newDataType)
        {
            MutableVirtualJoinViewRelationPath path = GetRelationPath(relationPath);
            var changes = path == null ? columnDataTypeChanges : path.ColumnDataTypeChanges;

            if (newDataType == null)
            {
                changes.RemoveAll(c => c.ColumnName == externalColumnName);
            }
            else
            {
                var change = new ColumnDataTypeChange(externalColumnName, originalDataType, newDataType);

                int ix = changes.FindIndex(c => c.ColumnName == externalColumnName);
                if (ix == -1)
                    changes.Add(change);
                else
                    changes[ix] = change;
            }
        }

        /// <summary>
        /// An empty sequence returns null, which callers read as view level. Single throws when no
        /// relation path, or more than one, has exactly these names.
        /// </summary>
        internal MutableVirtualJoinViewRelationPath GetRelationPath(IReadOnlyCollection<string> relationNames)
        {
            if (!relationNames.Any())
                return null;
            else
                return RelationPaths.Single(rp => rp.RelationNames.SequenceEqual(relationNames));
        }
    }
}
