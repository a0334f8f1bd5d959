/*
 * Holds an editable relation path of a virtual join view: an ordered list of relation names plus
 * the path's column renames, column hides, data type changes, hierarchy renames, hidden hierarchy
 * names and prompt definitions. Callers edit these collections in place through the properties.
 * They then call AsImmutable or AsImmutableWithoutHides to build a VirtualJoinViewRelationPath
 * from the current contents.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Data.Access.Modeling
{
	internal class MutableVirtualJoinViewRelationPath
	{
		private readonly List<string> relationNames;
		private readonly List<ColumnRename> columnRenames;
		private readonly List<ColumnHide> columnsHidden;
		private readonly List<ColumnDataTypeChange> columnDataTypeChanges;
		private readonly List<ColumnRename> hierarchyRenames;
		private readonly HashSet<string> hiddenHierarchies;
		/// <summary>
		/// Stored as mutable wrappers so prompt settings can be edited together with the rest of
		/// the path.
		/// </summary>
		private readonly List<MutablePromptDefinition> promptDefinitions;

		public MutableVirtualJoinViewRelationPath()
		{
			columnRenames = new List<ColumnRename>();
			columnsHidden = new List<ColumnHide>();
			columnDataTypeChanges = new List<ColumnDataTypeChange>();
			hierarchyRenames = new List<ColumnRename>();
			hiddenHierarchies = new HashSet<string>();
			relationNames = new List<string>();
			promptDefinitions = new List<MutablePromptDefinition>();
		}

		/// <summary>
		/// Copies each input sequence into a new list or set, so later edits here leave the
		/// caller's collections unchanged. Prompt definitions are converted one by one with
		/// AsMutable, and duplicate hidden hierarchy names collapse into one set entry. A null
		/// argument throws when its sequence is copied.
		/// </summary>
		public MutableVirtualJoinViewRelationPath(IEnumerable<string> relations, IEnumerable<ColumnRename> columnRenames, IEnumerable<ColumnHide> columnsHidden, IEnumerable<ColumnDataTypeChange> typeChanges, IEnumerable<ColumnRename> hierarchyRenames, IEnumerable<string> hiddenHierarchies, IEnumerable<PromptDefinition> promptDefinitions)
		{
			relationNames = new List<string>(relations);
			this.columnRenames = new List<ColumnRename>(columnRenames);
			this.columnsHidden = new List<ColumnHide>(columnsHidden);
			this.columnDataTypeChanges = new List<ColumnDataTypeChange>(typeChanges);
			this.hierarchyRenames = new List<ColumnRename>(hierarchyRenames);
			this.hiddenHierarchies = new HashSet<string>(hiddenHierarchies);
			this.promptDefinitions = new List<MutablePromptDefinition>(promptDefinitions.Select(p => p.AsMutable()));
		}

		/// <summary>
		/// Returns the live list rather than a copy, and like the other collection properties, what
		/// is added or removed through it is what AsImmutable later reads.
		/// </summary>
		public List<ColumnRename> ColumnRenames
		{
			get { return columnRenames; }
		}

		public List<ColumnHide> ColumnsHidden
		{
			get { return columnsHidden; }
		}

		public List<ColumnDataTypeChange> ColumnDataTypeChanges
		{
			get { return columnDataTypeChanges; }
		}

		public List<ColumnRename> HierarchyRenames
		{
			get { return hierarchyRenames; }
		}

		public HashSet<string> HiddenHierarchies
		{
			get { return hiddenHierarchies; }
		}

		public List<string> RelationNames
		{
			get { return relationNames; }
		}

		public List<MutablePromptDefinition> PromptDefinitions
		{
			get { return promptDefinitions; }
		}

		/// <summary>
		/// Joins relation names with slashes: relations A and B give "A/B", and an empty path gives
		/// an empty string.
		/// </summary>
		public override string ToString()
		{
			return string.Join("/", relationNames);
		}

		/// <summary>
		/// Converts each prompt definition with AsImmutable and passes the other collections as
		/// they currently are.
		/// </summary>
		public VirtualJoinViewRelationPath AsImmutable()
		{
			return new VirtualJoinViewRelationPath(relationNames, columnRenames, columnsHidden, columnDataTypeChanges, hierarchyRenames, hiddenHierarchies, promptDefinitions.Select(p => p.AsImmutable()));
		}

		/// <summary>
		/// Same as AsImmutable except that column hides and hidden hierarchies are passed as empty
		/// arrays, so the result keeps renames, type changes and prompts but hides nothing. The
		/// hide collections held here are not cleared.
		/// </summary>
		public VirtualJoinViewRelationPath AsImmutableWithoutHides()
		{
			return new VirtualJoinViewRelationPath(relationNames, columnRenames, Array.Empty<ColumnHide>(), columnDataTypeChanges, hierarchyRenames, Array.Empty<string>(), promptDefinitions.Select(p => p.AsImmutable()));
		}
	}
}
