/*
 * Base for tree view models that expose a flat list of visible rows plus a set of selected row
 * indexes. Each public operation forwards to a protected virtual Core hook; by default these hooks
 * do nothing or return false. When a derived class replaces ViewNodes, the selection is carried
 * over to the new rows using the equality comparer given at construction. The setter then raises
 * Updated, followed by the selection-changed hook.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using IndexSet = Elteno.Dxp.Data.IndexSet;

namespace Elteno.Dxp.Data.Access
{
	/// <summary>
	/// For internal use.
	/// </summary>
	[DataAccessApi]
	public abstract class VirtualTreeViewModel
	{
		public event EventHandler Updated;

		private readonly IEqualityComparer<VirtualTreeViewNode> nodeEqualityComparer;

		/// <summary>
		/// This stays null until a derived class first assigns ViewNodes.
		/// </summary>
		private IReadOnlyList<VirtualTreeViewNode> viewNodes;

		/// <summary>
		/// Holds positions in viewNodes, so it must be remapped whenever that list is replaced.
		/// </summary>
		private IndexSet selectedIndexes = new IndexSet();

		protected VirtualTreeViewModel() : this(EqualityComparer<VirtualTreeViewNode>.Default)
		{
		}
		protected VirtualTreeViewModel(IEqualityComparer<VirtualTreeViewNode> nodeEqualityComparer)
		{
			this.nodeEqualityComparer = nodeEqualityComparer;
		}

		/// <summary>
		/// The visible nodes of the tree.
		/// </summary>
		public IReadOnlyList<VirtualTreeViewNode> ViewNodes
		{
			get { return viewNodes; }
			protected set
			{
				// try to keep the selection if new nodes are created
				List<VirtualTreeViewNode> checkedNodes = selectedIndexes.Select(i => viewNodes[i]).ToList();

				viewNodes = value;

				// rebuild selection with equal view node semantics instead of reference equality
				selectedIndexes = new IndexSet(viewNodes.Count, false);

				var viewIndicesByValue = new Dictionary<VirtualTreeViewNode, int>(nodeEqualityComparer);

				// If the comparer treats two new rows as equal, Dictionary.Add throws
				// ArgumentException.
				for (var i = 0; i < viewNodes.Count; i++)
				{
					viewIndicesByValue.Add(viewNodes[i], i);
				}

				foreach (var checkedNode in checkedNodes)
				{
					int viewIndex;
					// A previously selected row is reselected only if an equal row exists in the
					// new list; otherwise its selection is dropped.
					if (viewIndicesByValue.TryGetValue(checkedNode, out viewIndex))
					{
						selectedIndexes.AddIndex(viewIndex);
					}
				}

				OnUpdated(EventArgs.Empty);
				OnSelectionChangedCore();
			}
		}
		public int SelectedIndex
		{
			// When there are several selected indexes, the first one returned by the set is used.
			get { return selectedIndexes.IsEmpty ? -1 : selectedIndexes.First(); }
			set
			{
				if (value != SelectedIndex)
				{
					// Clear returns the set itself, so the old selection is replaced by this
					// single index.
					selectedIndexes.Clear().AddIndex(value);
					OnSelectionChangedCore();
				}
			}
		}
		public IndexSet SelectedIndexes
		{
			get { return selectedIndexes.AsReadOnly(); }
			set
			{
				// Setting more than one index is rejected unless the derived class reports
				// multi-select.
				if (value.Count > 1 && !IsMultiSelectCore())
				{
					throw ExceptionHelper.InvalidOperation("This virtual tree view model does not support multi select.");
				}

				if (!value.Equals(SelectedIndexes))
				{
					// The given set is stored as it is, not copied.
					selectedIndexes = value;

					OnSelectionChangedCore();
				}
			}
		}
		public bool IsMultiSelect
		{
			get { return IsMultiSelectCore(); }
		}
		public bool HasCheckBoxes
		{
			get { return HasCheckBoxesCore(); }
		}

		public void SetChecked(int index, bool isChecked)
		{
			SetCheckedCore(index, isChecked);
		}
		public void CheckAll()
		{
			CheckAllCore();
		}
		public void UncheckOthers(int index)
		{
			UncheckOthersCore(index);
		}
		public void Collapse(int index)
		{
			CollapseCore(index);
		}
		public void Expand(int index)
		{
			ExpandCore(index);
		}

		/// <summary>
		/// If the tree view supports multi selection.
		/// </summary>
		protected virtual bool IsMultiSelectCore()
		{
			return false;
		}
		protected virtual bool HasCheckBoxesCore()
		{
			return false;
		}
		protected virtual void OnSelectionChangedCore()
		{
		}
		protected virtual void SetCheckedCore(int index, bool isChecked)
		{
		}
		protected virtual void CheckAllCore()
		{
		}
		protected virtual void UncheckOthersCore(int index)
		{
		}
		protected virtual void CollapseCore(int index)
		{
		}
		protected virtual void ExpandCore(int index)
		{
		}

		/// <summary>
		/// Derived classes call this after changing check states in place, so that views redraw
		/// without a list rebuild.
		/// </summary>
		protected void OnUpdated(EventArgs args)
		{
			if (Updated != null)
			{
				Updated(this, args);
			}
		}
	}

	/// <summary>
	/// For internal use.
	/// </summary>
	[DataAccessApi]
	public class VirtualTreeViewNode
	{
		public string Text { get; set; }
		public string TooltipText { get; set; }
		public int Level { get; set; }
		public bool IsExpanded { get; set; }
		public VirtualTreeViewNodeCheckState CheckState { get; set; }
		public bool HasChildren { get; set; }
		public int ImageIndex { get; set; }
		public object Tag { get; set; }
	}
}
