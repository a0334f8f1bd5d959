/*
 * Turns selected hierarchy filter values into node paths and reapplies one path to a check box
 * hierarchy filter. GetValues walks each selected value tree depth first and emits one path per
 * leaf, a list of DistinctDataValue from the root level down. Each path item is found by
 * formatting the hierarchy's node keys at that level and comparing them ordinally with the stored
 * filter key. ApplyFilterValue takes one of those paths, clears every check and checks just that
 * path.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Elteno.Dxp.Application.Export.Pdf.Settings;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.Cxx;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	[DoNotUseOutsideAssembly]
	internal class EltenoCheckBoxHierarchyFilter : IEltenoCheckBoxHierarchyFilter
	{
		private readonly CheckBoxHierarchyFilter checkBoxHierarchyFilter;

		public EltenoCheckBoxHierarchyFilter(CheckBoxHierarchyFilter checkBoxHierarchyFilter)
		{
			this.checkBoxHierarchyFilter = checkBoxHierarchyFilter;
		}

		/// <summary>
		/// For example, a root "2020" with children "Q1" and "Q2" yields two paths, [2020, Q1] and
		/// [2020, Q2]; a root with no children yields the one-item path [2020].
		/// </summary>
		public Collection<object> GetValues(FilterValueCollection selectedValues)
		{
			Collection<object> result = new Collection<object>();
			foreach (HierarchyFilterValueInfo filterValueInfo in selectedValues)
			{
				AddValues(filterValueInfo, 0, new List<DistinctDataValue>(), result);
			}

			return result;
		}

		public void ApplyFilterValue(object filterValue)
		{
			// Clearing first makes the applied path the only checked selection rather than adding
			// to earlier checks.
			checkBoxHierarchyFilter.UncheckAllNodes();
			// filterValue must be a List<DistinctDataValue> as produced by GetValues, or the cast
			// throws.
			checkBoxHierarchyFilter.Check((List<DistinctDataValue>)filterValue);
		}

		private void AddValues(HierarchyFilterValueInfo valueInfo, int levelIndex, List<DistinctDataValue> nodePath, Collection<object> nodePaths)
		{
			DistinctDataValue nodePathItem = GetNodePathItem(valueInfo.FilterKey, levelIndex);
			// When a level's key is not found, the whole branch, including all its descendants,
			// adds no path.
			if (nodePathItem != null)
			{
				nodePath.Add(nodePathItem);
				if (valueInfo.Childs.Count == 0)
				{
					nodePaths.Add(nodePath);
				}
				else
				{
					foreach (HierarchyFilterValueInfo childInfo in valueInfo.Childs)
					{
						// Each child gets its own copy of the path so sibling branches do not
						// append into a shared list.
						AddValues(childInfo, levelIndex + 1, new List<DistinctDataValue>(nodePath), nodePaths);
					}
				}
			}
		}

		private DistinctDataValue GetNodePathItem(string value, int levelIndex)
		{
			CxxDataHierarchyImpl dataHierarchy = checkBoxHierarchyFilter.CxxDataHierarchy;
			// Hierarchies with more than 10000 nodes never match, so GetValues returns an empty
			// collection for them.
			if (dataHierarchy.NodeCount > 10000)
			{
				return null;
			}

			var levelFormatter = dataHierarchy.GetLevelFormatter(levelIndex);
			foreach (object dataValue in dataHierarchy.GetNodeKeys(dataHierarchy.GetNodesForLevel(levelIndex)))
			{
				// The first key whose formatted text equals the stored key exactly, with case
				// significant, wins; later duplicates are ignored.
				if (levelFormatter.Format(dataValue).EqualsOrdinal(value))
				{
					return new DistinctDataValue(dataValue);
				}
			}

			return null;
		}
	}
}
