/*
 * Keeps the ordered list of per-level subtotal visibility settings for a cross table's row axis,
 * aligned with that axis's expressions. Reads go through the Subtotals getter, which first asks
 * the ancestor CrossTablePlot to bring the list up to date. Update rebuilds the list from the data
 * table's hierarchies, date-time bins and plain axis expressions, carrying visibility over by
 * level name. Counting and the all-visible test ignore the last entry. Changes to the list, or to
 * any subtotal's Visible value, are relayed as the Items and ItemsVisibility property events.
 */
namespace Elteno.Dxp.Application.Visuals
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.Serialization;

	using Elteno.Dxp.Application.Properties;
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Data.Expressions;
	using Elteno.Dxp.Data.Producers;
	using Elteno.Dxp.Framework;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;

	/// <summary>
	/// A collection of subtotals in a Cross Table.
	/// </summary>
	[Serializable]
	[ApiVersion("3.3.0")]
	[PersistenceVersion(8, 0)]
	public sealed class CrossTableSubtotalCollection : DocumentNode, IEnumerable<CrossTableSubtotal>
	{
		/// <summary>
		/// Names for updatable properties of this type.
		/// </summary>
		[ApiVersion("3.3.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Protected constructor to prevent instantiation.
			/// </summary>
			protected PropertyNames()
			{
			}

			/// <summary>
			/// The name of the <see cref="Items"/> property.
			/// </summary>
			[ApiVersion("3.3.0")]
			public static readonly PropertyName Items = CreatePropertyName("Items");
			internal static readonly PropertyName ItemsVisibility = CreatePropertyName("ItemsVisibility");
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			protected PrivatePropertyNames()
			{
			}

			internal static readonly PropertyName Subtotals = CreatePropertyName("Subtotals");
		}

		/// <summary>
		/// Built once per type; each declarer builds the trigger for a given node when its relay is
		/// created in InitEventRelays.
		/// </summary>
		private static readonly StatelessDependencyDeclarer SubtotalsChangedTrigger = new StatelessDependencyDeclarer(SubtotalsChanged_);
		private static readonly StatelessDependencyDeclarer VisibilityChangedTrigger = new StatelessDependencyDeclarer(VisibilityChanged_);

		private readonly UndoableList<CrossTableSubtotal> subtotals;

		internal CrossTableSubtotalCollection()
		{
			CreateProperty(PrivatePropertyNames.Subtotals, out this.subtotals);
			// Both constructors call this, so deserialized collections raise the Items and
			// ItemsVisibility events too.
			this.InitEventRelays();
		}

		private CrossTableSubtotalCollection(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			DeserializeProperty(info, context, PrivatePropertyNames.Subtotals, out this.subtotals);
			this.InitEventRelays();
		}

		/// <summary>
		/// Gets the total number of subtotal columns/rows in the Cross Table.
		/// </summary>
		[ApiVersion("3.3.0")]
		public int Count
		{
			get { return this.Subtotals.Count; }
		}

		private UndoableList<CrossTableSubtotal> Subtotals
		{
			get
			{
				// When the collection has no CrossTablePlot ancestor, the list is returned as
				// stored, without a refresh.
				CrossTablePlot plot = this.Context.GetAncestor<CrossTablePlot>();
				if (plot != null)
				{
					plot.EnsureSubtotalsUpdated();
				}
				return this.subtotals;
			}
		}

		/// <summary>
		/// Gets the <see cref="CrossTableSubtotal"/> of the specified level name.
		/// </summary>
		/// <param name="levelName">The name of the level for which to get the subtotal. Must not be null.</param>
		/// <exception cref="ArgumentNullException">If <paramref name="levelName"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentException"><paramref name="levelName"/> does not exist.</exception>
		[ApiVersion("3.3.0")]
		public CrossTableSubtotal this[string levelName]
		{
			get { return GetSubtotalByName(levelName, this.Subtotals); }
		}

		/// <summary>
		/// Makes all subtotals the Cross Table visible.
		/// </summary>
		[ApiVersion("3.3.0")]
		public void ShowAll()
		{
			// The whole loop runs in one transaction, and it also sets the last subtotal, which
			// the counting methods ignore.
			this.Transactions.ExecuteTransaction(() =>
			{
				foreach (CrossTableSubtotal subtotal in this.Subtotals)
				{
					subtotal.Visible = true;
				}
			});
		}

		/// <summary>
		/// Makes all subtotals the Cross Table hidden.
		/// </summary>
		[ApiVersion("3.3.0")]
		public void HideAll()
		{
			this.Transactions.ExecuteTransaction(() =>
			{
				foreach (CrossTableSubtotal subtotal in this.Subtotals)
				{
					subtotal.Visible = false;
				}
			});
		}

		/// <summary>
		/// Returns an enumerator that iterates through the <see cref="CrossTableSubtotalCollection"/>.
		/// </summary>
		/// <returns>An <see cref="IEnumerator{T}"/> for the <see cref="CrossTableSubtotalCollection"/>.</returns>
		[ApiVersion("3.3.0")]
		IEnumerator<CrossTableSubtotal> IEnumerable<CrossTableSubtotal>.GetEnumerator()
		{
			return this.Subtotals.GetEnumerator();
		}

		/// <summary>
		/// Returns an enumerator that iterates through the <see cref="CrossTableSubtotalCollection"/>.
		/// </summary>
		/// <returns>An <see cref="IEnumerator"/> for the <see cref="CrossTableSubtotalCollection"/>.</returns>
		[ApiVersion("3.3.0")]
		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.Subtotals.GetEnumerator();
		}

		internal bool IsAllVisible()
		{
			return IsAllVisible(this.Subtotals);
		}

		/// <summary>
		/// With zero or one subtotal the visible count is always 0, so this returns true.
		/// </summary>
		internal bool IsAllHidden()
		{
			return GetVisibleSubtotalsCount() == 0;
		}

		internal CrossTableSubtotal GetSubtotalForLevel(int index)
		{
			return GetSubtotalForLevel(index, this.Subtotals);
		}

		internal CrossTableSubtotal Add(string levelName)
		{
			return Add(levelName, this.Subtotals);
		}

		internal void Clear()
		{
			this.Subtotals.Clear();
		}

		internal IndexSet GetVisibleSubtotalsIndexSet(IndexSet excludedLevels)
		{
			// The result is sized to Capacity minus Count of the excluded set and filled
			// compactly. Example: 4 subtotals with levels 1 and 3 excluded give a set of 2, where
			// result[0] is subtotal 0's Visible and result[1] is subtotal 2's.
			IndexSet result = new IndexSet(excludedLevels.Capacity - excludedLevels.Count, false);
			int index = 0;
			for (int i = 0; i < this.Subtotals.Count; i++)
			{
				CrossTableSubtotal subtotal = this.Subtotals[i];
				// The excluded set must be indexable at every subtotal index.
				if (!excludedLevels[i])
				{
					result[index] = subtotal.Visible;
					index++;
				}
			}

			return result;
		}

		internal IndexSet GetVisibleSubtotalsIndexSet(PlotExpressionParsed expressions, DataTable datatable, int levelCount)
		{
			IndexSet excludedLevels = GetExcludedLevels(expressions, datatable, levelCount);
			return this.GetVisibleSubtotalsIndexSet(excludedLevels);
		}

		internal int GetVisibleSubtotalsCount()
		{
			return GetVisibleSubtotalsCount(this.Subtotals);
		}

		internal void Update(CrossTablePlot plot)
		{
			this.Transactions.ExecuteTransaction(() =>
			{
				IDataTable dataTable = plot.Data.DataTableReference;
				// With no data table or an invalid row axis expression, every subtotal is removed.
				// The field is used directly, bypassing the refresh in the Subtotals getter.
				if (dataTable == null || !((ParsedExpression)plot.RowAxis.PlotExpression).IsValid)
				{
					this.subtotals.Clear();
					return;
				}

				UpdateSubtotals(dataTable, plot.RowAxis.PlotExpression.AxisExpressions, this.subtotals);
			});
		}

		internal bool Contains(string levelName)
		{
			return this.Subtotals.Any(subtotal => subtotal.LevelName == levelName);
		}

		/// <inheritdoc/>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, this.subtotals);
		}

		private static int GetVisibleSubtotalsCount(IList<CrossTableSubtotal> subtotals)
		{
			int result = 0;
			// The bound Count - 1 skips the last subtotal, so a visible last entry never adds to
			// the count.
			for (int i = 0; i < subtotals.Count - 1; i++)
			{
				if (GetSubtotalForLevel(i, subtotals).Visible)
				{
					result++;
				}
			}

			return result;
		}

		private static CrossTableSubtotal Add(string levelName, IList<CrossTableSubtotal> subtotals)
		{
			Robustness.ValidateArgumentNotNull("levelName", levelName);

			// Duplicate names are allowed: a new entry is appended and takes the Visible value of
			// the first entry with the same name.
			foreach (CrossTableSubtotal existingSubtotal in subtotals)
			{
				if (existingSubtotal.LevelName == levelName)
				{
					CrossTableSubtotal newSubtotal = new CrossTableSubtotal(levelName) { Visible = existingSubtotal.Visible };
					subtotals.Add(newSubtotal);
					return newSubtotal;
				}
			}

			// A subtotal for an unseen name starts hidden, the constructor's default.
			CrossTableSubtotal subtotal = new CrossTableSubtotal(levelName);
			subtotals.Add(subtotal);
			return subtotal;
		}

		private static CrossTableSubtotal GetSubtotalForLevel(int index, IList<CrossTableSubtotal> subtotals)
		{
			Robustness.ValidateArgumentIndex("index", subtotals.Count, index);
			Robustness.ValidateArgumentNotNegative("index", index);

			return subtotals[index];
		}

		private static bool IsAllVisible(IList<CrossTableSubtotal> subtotals)
		{
			// Fewer than two subtotals never count as all visible.
			if (subtotals.Count < 2)
			{
				return false;
			}

			// Only the entries before the last must be visible. Example: with [A, B, C], A and B
			// visible and C hidden, this returns true.
			return GetVisibleSubtotalsCount(subtotals) == subtotals.Count - 1;
		}

		private static CrossTableSubtotal GetSubtotalByName(string levelName, IEnumerable<CrossTableSubtotal> subtotals)
		{
			Robustness.ValidateArgumentNotNull("levelName", levelName);

			foreach (CrossTableSubtotal subtotal in subtotals)
			{
				if (subtotal.LevelName == levelName)
				{
					return subtotal;
				}
			}

			// The order of the lookup loop means that, with duplicate names, the first match wins.
			throw new ArgumentException(string.Format(Localization.InvariantCulture, Resources.CrossTableSubtotalDoesNotExist, levelName));
		}

		private static List<string> GetSubtotalNamesList(IEnumerable<CrossTableSubtotal> subtotals)
		{
			return subtotals.Select(subtotal => subtotal.LevelName).ToList();
		}

		/// <summary>
		/// Rebuilds the subtotals in axis order, one per level name. Names already present keep
		/// their visibility, new names take the old all-visible state, and a single in-place change
		/// keeps the visibility of the entry it replaces.
		/// </summary>
		private static void UpdateSubtotals(IDataTable dataTable, IEnumerable<AxisExpressionParsed> axisExpressions, IList<CrossTableSubtotal> subtotals)
		{
			List<string> levelNames = new List<string>();

			// These snapshots and allVisible are taken before the list is cleared, since they are
			// all read after the rebuild.
			IList<CrossTableSubtotal> existingSubtotals = subtotals.ToList();
			List<string> existingSubTotalsLevelNames = GetSubtotalNamesList(subtotals);

			bool allVisible = IsAllVisible(subtotals);

			// Each kind of axis expression adds level names the same way GetExcludedLevels assigns
			// positions, so subtotal indexes match level positions there. A hierarchy missing from
			// the table, or with no metadata, adds nothing.
			foreach (AxisExpressionParsed axisExpression in axisExpressions)
			{
				if (axisExpression.IsSimplePrunedHierarchyLevel)
				{
					IDataColumn column;
					string hierarchyName = axisExpression.FirstHierarchyName;
					if (dataTable.Contains(hierarchyName))
					{
						column = dataTable[hierarchyName];
						IDataHierarchyMetaData hierarchy = DataColumn.GetMetadataHierarchy(column);
						if (hierarchy != null)
						{
							for (int i = 0; i < hierarchy.LevelCount; i++)
							{
								string levelName = hierarchy.GetLevelDisplayName(i);
								levelNames.Add(levelName);
							}
						}
					}
				}
				else if (axisExpression.IsBinByDateTime)
				{
					foreach (TimeHierarchyLevel level in axisExpression.BinByDateTimeParameters.Levels.Levels)
					{
						string levelName = level.ToString();
						levelNames.Add(levelName);
					}
				}
				else if (!axisExpression.IsColumnNamesLevel)
				{
					string levelName = axisExpression.GetDisplayName(dataTable, false, false, null);
					levelNames.Add(levelName);
				}
			}

			// Store the current state so we can restore it later.
			Dictionary<string, CrossTableSubtotal> subtotalVisiables = new Dictionary<string, CrossTableSubtotal>();
			// Records the first existing subtotal for each new level name that was already
			// present.
			foreach (string levelName in levelNames)
			{
				if (existingSubTotalsLevelNames.Contains(levelName) && !subtotalVisiables.ContainsKey(levelName))
				{
					subtotalVisiables.Add(levelName, GetSubtotalByName(levelName, subtotals));
				}
			}

			subtotals.Clear();
			foreach (string levelName in levelNames)
			{
				CrossTableSubtotal tmpSubtotal;
				if (subtotalVisiables.TryGetValue(levelName, out tmpSubtotal))
				{
					Add(levelName, subtotals).Visible = tmpSubtotal.Visible;
				}
				else
				{
					// For a new name, Add first copies the visibility of any same-name entry added
					// earlier in this loop, and this assignment then overwrites it with the old
					// all-visible state.
					Add(levelName, subtotals).Visible = allVisible;
				}
			}

			// One of the subTotal levels has moved.
			// Keep the value if the move is the only change.
			if (subtotals.Count == existingSubtotals.Count)
			{
				// Example: old [A, B, C] and new [A, D, C] differ only at index 1, so D takes B's
				// visibility instead of the all-visible default. A swap to [B, A, C] differs at
				// two indexes, and nothing is overridden.
				int movedSubtotalIndex = -1;
				bool multipleMoves = false;
				List<string> newSubtotalLevelNames = GetSubtotalNamesList(subtotals);
				for (int index = 0; index < existingSubtotals.Count; index++)
				{
					string existingLevel = existingSubTotalsLevelNames[index];
					string newLevel = newSubtotalLevelNames[index];

					if (existingLevel != newLevel)
					{
						// Move found in multiple locations.
						if (movedSubtotalIndex > -1)
						{
							multipleMoves = true;
							break;
						}

						movedSubtotalIndex = index;
					}
				}

				// It was only one move
				if (!multipleMoves && movedSubtotalIndex > -1)
				{
					GetSubtotalForLevel(movedSubtotalIndex, subtotals).Visible = existingSubtotals[movedSubtotalIndex].Visible;
				}
			}
		}

		// Gets a excluded list from axis expression.
		// Each index in the index set will restricts a subtotal from being rendered given the "levelCount" parameter.
		private static IndexSet GetExcludedLevels(PlotExpressionParsed expressions, DataTable dataTable, int levelCount)
		{
			// Positions are numbered in axis order. Hierarchy and date-time levels deeper than
			// PruneLevel are excluded, plain expressions take one position, and the column-names
			// level takes none.
			IndexSet excludedLevels = new IndexSet(levelCount, false);
			int level = 0;
			foreach (AxisExpressionParsed axisExpression in expressions.AxisExpressions)
			{
				if (axisExpression.IsSimplePrunedHierarchyLevel)
				{
					string hierarchyName = axisExpression.FirstHierarchyName;
					if (dataTable.Columns.Contains(hierarchyName))
					{
						IDataHierarchyMetaData hierarchy = dataTable.Columns[hierarchyName].GetMetadataHierarchy();

						if (hierarchy != null)
						{
							int pruneLevel = axisExpression.PruneLevel;
							for (int i = 0; i < hierarchy.LevelCount; i++)
							{
								// Example: a 3-level hierarchy with PruneLevel 0 excludes
								// positions 1 and 2 but still advances the position by 3.
								if (i > pruneLevel)
								{
									excludedLevels.AddIndex(level);
								}

								level++;
							}
						}
					}

					continue;
				}

				if (axisExpression.IsBinByDateTime)
				{
					BinByDateTimeParameters parameters = axisExpression.BinByDateTimeParameters;
					int pruneLevel = parameters.PruneLevel;

					for (int i = 0; i < parameters.Levels.Levels.Count; i++)
					{
						if (i > pruneLevel)
						{
							excludedLevels.AddIndex(level);
						}

						level++;
					}

					continue;
				}

				if (!axisExpression.IsColumnNamesLevel)
				{
					level++;
				}
			}

			// After pruning, the last position that is still included is also excluded. Example:
			// with levelCount 4 and positions 1 and 2 excluded, position 3 is also excluded,
			// leaving only 0 included.
			int position = excludedLevels.Capacity;
			while (position > 0)
			{
				position--;
				if (!excludedLevels[position])
				{
					excludedLevels[position] = true;
					break;
				}
			}

			return excludedLevels;
		}

		/// <summary>
		/// Fires when the list itself changes or when Visible changes on any CrossTableSubtotal
		/// below this node.
		/// </summary>
		private static Trigger VisibilityChanged_(DocumentNode node)
		{
			CrossTableSubtotalCollection collection = (CrossTableSubtotalCollection)node;
			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(collection, PrivatePropertyNames.Subtotals),
				Trigger.CreateSubTreeTrigger(collection, typeof(CrossTableSubtotal), CrossTableSubtotal.PropertyNames.Visible));
		}

		/// <summary>
		/// Fires only when the list itself changes, not on visibility edits.
		/// </summary>
		private static Trigger SubtotalsChanged_(DocumentNode node)
		{
			CrossTableSubtotalCollection collection = (CrossTableSubtotalCollection)node;
			return Trigger.CreatePropertyTrigger(collection, PrivatePropertyNames.Subtotals);
		}

		private void InitEventRelays()
		{
			this.CreateEventRelay(PropertyNames.Items, SubtotalsChangedTrigger);
			this.CreateEventRelay(PropertyNames.ItemsVisibility, VisibilityChangedTrigger);
		}
	}
}
