/*
 * Turns the categorical hierarchy on a visualization axis into JSON data for mods.
 * CreateMetadataBundle describes the levels and node counts, and BuildNodeTree walks the tree
 * depth first, adding one row per node to a ModChunkAccumulator. Both read the axis's
 * CategoricalRowMapper. When its category mode is not ShowAll, they limit the hierarchy to the
 * mapper's filtered leaves, shifted by FirstLeaf. GetValidHierarchyAxes picks the axes these
 * methods accept, and a hierarchy that is not a CxxDataHierarchyImpl makes them throw. Date, time
 * and time span values are turned into millisecond numbers or strings before transport.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Mods;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Json;
using Elteno.Dxp.Data.Visuals;

namespace Elteno.Dxp.Web.Mods
{
	internal static class ModHierarchyBuilder
	{
		/// <summary>
		/// Creates a bundle with metadata for a hierarchy on an axis, or null if there is no hierarchy on the axis.
		/// 
		/// The data is structured like this:
		/// Axis
		///		Name: string
		///		LeafCount: int
		///		NodeCount: int
		///		DisplayName: string
		///		Levels: Array of Level
		///			Level
		///				DisplayName: string
		///				DataTypeName: string
		/// </summary>
		public static JsonBundle CreateMetadataBundle(Axis axis)
		{
			// A non-categorical axis has no hierarchy, so the caller gets null instead of a
			// bundle.
			if (axis.AxisMode != AxisMode.Categorical)
			{
				return null;
			}
			var rootBundle = new JsonBundle();
			rootBundle["name"] = axis.Name;
			rootBundle["displayName"] = axis.Name;
			// An axis with no expression still yields a bundle, with name, display name and an
			// "empty" flag but no levels or counts.
			if (axis.PlotExpression.IsEmpty)
			{
				rootBundle.Add("empty", true);
				return rootBundle;
			}

			// A row mapper of another type, or a mapper without a hierarchy, also means no bundle.
			var mapper = axis.GetCategoricalAxis().RowMapper as CategoricalRowMapper;
			if (mapper == null)
			{
				return null;
			}
			CxxDataHierarchy hierarchy = mapper.Hierarchy;
			if (hierarchy == null)
			{
				return null;
			}
			CxxDataHierarchyImpl hierarchyImpl = hierarchy as CxxDataHierarchyImpl;
			if (!(hierarchy is CxxDataHierarchyImpl))
			{
				throw new InvalidOperationException("Trying to create a mods hierarchy from unknown implementation.");
			}

			// Both steps write into the same root bundle: levels first, then leaf and node counts.
			AddLevelInfo(hierarchyImpl, rootBundle);

			BuildTreeMetadata(hierarchyImpl, mapper, rootBundle);
			return rootBundle;
		}

		private static void AddLevelInfo(CxxDataHierarchyImpl hierarchyImpl, JsonBundle rootBundle)
		{
			List<JsonBundle> levels = new List<JsonBundle>();
			// One entry per level, starting at index 0, so the array order matches the level order
			// of the hierarchy.
			for (int i = 0; i < hierarchyImpl.LevelCount; i++)
			{
				var levelBundle = new JsonBundle();
				levelBundle["displayName"] = hierarchyImpl.GetLevelDisplayName(i);
				levelBundle["dataTypeName"] = hierarchyImpl.GetLevelDataType(i).Name;
				levels.Add(levelBundle);
			}

			rootBundle["levels"] = levels;
		}

		private static void BuildTreeMetadata(CxxDataHierarchyImpl hierarchyImpl, CategoricalRowMapper mapper,
			JsonBundle rootBundle)
		{
			var builder = hierarchyImpl.CreateHierarchyCursorBuilder();
			// When filtering is active, the counts come from the mapper's filtered sets instead of
			// from the whole hierarchy.
			if (mapper.CategoryMode != InternalCategoryMode.ShowAll)
			{
				int firstLeaf = mapper.FirstLeaf;
				var filteredLeafNodes = mapper.FilteredLeafNodes;
				rootBundle["leafCount"] = filteredLeafNodes.Count;
				rootBundle["nodeCount"] = mapper.FilteredNodes.Count;

				// Mapper leaf indices are offset by FirstLeaf, and subtracting it gives hierarchy
				// table rows. For example, with FirstLeaf 10 and filtered leaves 10 and 12, this
				// yields rows 0 and 2.
				IEnumerable<int> EnumerateFilteredLeafNodes()
				{
					foreach (int leafIndex in filteredLeafNodes)
					{
						yield return leafIndex - firstLeaf;
					}
				}

				// The set is sized to the hierarchy table's row count and holds the shifted leaf
				// rows.
				IndexSet filter = new IndexSet(hierarchyImpl.HierarchyTable.GetRowCount(), EnumerateFilteredLeafNodes());
				builder.Where(filter);
			}
			else
			{
				rootBundle["leafCount"] = hierarchyImpl.Leaves.Count;
				rootBundle["nodeCount"] = hierarchyImpl.NodeCount;
			}
		}

		internal static Axis[] GetValidHierarchyAxes(ModVisualization mod)
		{
			return mod.GetAxes().OfType<Axis>().Where(HasValidHierarchy).ToArray();
		}

		/// <summary>
		/// Uses the same checks as CreateMetadataBundle. An empty categorical axis counts as valid,
		/// so it is listed and later gets the "empty" bundle.
		/// </summary>
		private static bool HasValidHierarchy(Axis axis)
		{
			if (axis.AxisMode != AxisMode.Categorical)
			{
				return false;
			}
			if (axis.PlotExpression.IsEmpty)
			{
				return true;
			}
			CxxDataHierarchy hierarchy = (axis.GetCategoricalAxis().RowMapper as CategoricalRowMapper)?.Hierarchy;
			if (hierarchy == null)
			{
				return false;
			}
			CxxDataHierarchyImpl hierarchyImpl = hierarchy as CxxDataHierarchyImpl;
			if (hierarchyImpl == null)
			{
				throw new InvalidOperationException("Trying to create a mods hierarchy from unknown implementation.");
			}
			return true;
		}

		/// <summary>
		/// Returns without adding rows for non-categorical, empty or hierarchy-less axes. The
		/// value, formatted and key cursors come from the same builder as the hierarchy cursor, and
		/// the walk reads them at each node it visits.
		/// </summary>
		public static void BuildNodeTree(Axis axis, ModChunkAccumulator accumulator)
		{
			if (axis.AxisMode != AxisMode.Categorical)
			{
				return;
			}
			if (axis.PlotExpression.IsEmpty)
			{
				return;
			}

			var mapper = axis.GetCategoricalAxis().RowMapper as CategoricalRowMapper;
			var hierarchy = mapper?.Hierarchy;
			if (hierarchy == null)
			{
				return;
			}
			CxxDataHierarchyImpl hierarchyImpl = hierarchy as CxxDataHierarchyImpl;
			if (hierarchyImpl == null)
			{
				throw new InvalidOperationException("Trying to create a mods hierarchy from unknown implementation.");
			}

			var builder = hierarchyImpl.CreateHierarchyCursorBuilder();
			if (mapper.CategoryMode != InternalCategoryMode.ShowAll)
			{
				int firstLeaf = mapper.FirstLeaf;
				var filteredLeafNodes = mapper.FilteredLeafNodes;

				IEnumerable<int> EnumerateFilteredLeafNodes()
				{
					foreach (int leafIndex in filteredLeafNodes)
					{
						yield return leafIndex - firstLeaf;
					}
				}

				IndexSet filter = new IndexSet(hierarchyImpl.HierarchyTable.GetRowCount(), EnumerateFilteredLeafNodes());
				builder.Where(filter);
			}
			CxxHierarchyNodeCursorBase values = builder.CreateValues();
			CxxHierarchyNodeCursor<string> formatted = builder.CreateFormatted();
			CxxHierarchyNodeCursorBase keys = builder.CreateKeys();

			using CxxHierarchyCursor hierarchyCursor = builder.Build();
			BuildNodeTree(hierarchyImpl, hierarchyCursor, values, formatted, keys, accumulator, -1);
		}

		/// <summary>
		/// Each call walks the siblings at the cursor's current level and recurses into each
		/// non-leaf node, passing that node's index as the parent.
		/// </summary>
		private static void BuildNodeTree(CxxDataHierarchyImpl hierarchyImpl, CxxHierarchyCursor hierarchyCursor,
			CxxHierarchyNodeCursorBase valueCursor,
			CxxHierarchyNodeCursor<string> formattedCursor,
			CxxHierarchyNodeCursorBase keyCursor,
			ModChunkAccumulator result, int parentIndex)
		{
			// Cancellation is checked once per sibling list, so a long walk can stop between
			// levels.
			ProgressService.CurrentProgress.CheckCancel();
			// All siblings share one level, so the data type is read once before the loop.
			DataType dataType = hierarchyImpl.GetLevelDataType(hierarchyCursor.Level);
			while (hierarchyCursor.MoveNext())
			{
				int nextParentIndex = hierarchyCursor.CurrentNodeIndex;
				// Row layout: leaf flag (1 or 0), node index, transport value or null, formatted
				// text, key string or null, and parent node index.
				object[] row = {
					hierarchyCursor.IsLeaf() ? 1 : 0,
					hierarchyCursor.CurrentNodeIndex,
					valueCursor.IsCurrentValueValid ? ToValueTransportFormat(valueCursor.CurrentValueAsObject, dataType) : null,
					formattedCursor.CurrentValue,
					keyCursor.IsCurrentValueValid ? ToKeyTransportFormat(keyCursor.CurrentValueAsObject, dataType) : null,
					parentIndex
				};
				result.AddHierarchyNode(hierarchyImpl.Name, row);
				// A non-leaf node moves the cursor down and recurses. MoveUp then restores the
				// level so that MoveNext continues among the siblings.
				if (hierarchyCursor.IsLeaf())
				{
					continue;
				}
				hierarchyCursor.MoveDown();
				BuildNodeTree(hierarchyImpl, hierarchyCursor, valueCursor, formattedCursor, keyCursor, result, nextParentIndex);
				hierarchyCursor.MoveUp();
			}

			static object ToValueTransportFormat(object value, DataType dataType)
			{
				// TimeSpan and Time are tested before the general IsTime check, so they get their
				// own numeric formats; other time types become DateTime strings.
				if (dataType == DataType.TimeSpan)
				{
					return SerializeTimeSpan((TimeSpan)value);
				}
				if (dataType == DataType.Time)
				{
					return SerializeTime((DateTime)value);
				}
				if (dataType.IsTime)
				{
					return SerializeDateTime((DateTime)value);
				}

				return value;
			}

			static string ToKeyTransportFormat(object value, DataType dataType)
			{
				value = ToValueTransportFormat(value, dataType);
				// Keys are always strings formatted with the invariant culture; for example, a 1.5
				// second TimeSpan gives "1500".
				return value != null ? string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", value) : null;
			}
		}

		public static string SerializeDateTime(DateTime value)
		{
			// Whole milliseconds, minus a fixed offset, are followed by the leftover
			// sub-millisecond ticks after a semicolon, but only when that leftover is nonzero. A
			// value 2345 ticks past a whole millisecond gives "<ms>;2345".
			long dateTimeMilliseconds = value.Ticks / TimeSpan.TicksPerMillisecond - 62135596800000L;
			long ticksInMilliseconds = value.Ticks % TimeSpan.TicksPerMillisecond;
			return ticksInMilliseconds != 0L
				? string.Format("{0};{1}",
					dateTimeMilliseconds,
					ticksInMilliseconds)
				: string.Format("{0}",
					dateTimeMilliseconds);
		}

		public static object SerializeTimeSpan(TimeSpan value)
		{
			// The cast truncates toward zero, so 1.9 ms becomes 1.
			return (long)value.TotalMilliseconds;
		}

		public static object SerializeTime(DateTime value)
		{
			// Whole milliseconds from the raw ticks, with no offset, unlike SerializeDateTime;
			// 15,000,000 ticks gives 1500.
			return value.Ticks / TimeSpan.TicksPerMillisecond;
		}

	}
}
