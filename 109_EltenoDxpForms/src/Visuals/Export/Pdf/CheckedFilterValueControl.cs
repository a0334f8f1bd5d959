/*
 * Shows filter values as checkboxes: a flat checked list, or a checked tree when the first value
 * is hierarchical. Callers read or set the checked state by leaf index or from settings.
 * PopulateFilterValues clears the view, picks the target layout and fills it, either on the
 * calling thread or through a delegate run asynchronously whose additions are marshalled onto the
 * UI thread one at a time. While loading, the left split panel shows the progress panel.
 * Completion then shows the target layout, applies initial settings once and raises
 * AsyncOperationCompleted. A load requested during another is parked and started after the running
 * one ends.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using log4net;
using Elteno.Dxp.Application.Export.Pdf;
using Elteno.Dxp.Application.Export.Pdf.Settings;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Export.Pdf
{
	/// <summary>
	/// Please do not use this object.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal partial class CheckedFilterValueControl : UserControl
	{
		private static readonly ILog log = LogManager.GetLogger("PdfSyncfusionExportTool");
		private enum LayoutMode{List, Hierarchy, Progress}

		private LayoutMode currentLayoutMode = LayoutMode.List;
		/// <summary>
		/// Layout to show once the running or next load finishes; chosen in PopulateFilterValues
		/// from the type of the first value.
		/// </summary>
		private LayoutMode intendedLayoutMode;

		/// <summary>
		/// Non-null only while an asynchronous load runs; OnAsyncProcessingEnded resets it to null,
		/// and PopulateFilterValues uses it to tell whether a load is still in progress.
		/// </summary>
		private AddElementsToListDelegate addElementsToListWorker;
		/// <summary>
		/// Applied once, after the next load completes, then set to null, so settings given before
		/// loading still take effect when the items exist.
		/// </summary>
		private FilterBasedExportSettings initialfilterSettings;
		/// <summary>
		/// Written on the UI thread and read by the worker before each top-level value, so a cancel
		/// stops the load between elements and leaves the values added so far in place.
		/// </summary>
		private bool backgroundWorkerCancelled;

		/// <summary>
		/// Set while TreeView_AfterCheck cascades check states, because each Checked assignment it
		/// makes raises AfterCheck again.
		/// </summary>
		private bool blockTreeViewAfterCheckEvent;
		private bool asynchronMode;
		/// <summary>
		/// Values to load once the running load has ended.
		/// </summary>
		private FilterValueCollection pendingFilterValueInfos;

		/// <summary>
		/// Initializes a new instance of the <see cref="CheckedFilterValueControl"/> class.
		/// </summary>
		public CheckedFilterValueControl()
		{
			InitializeComponent();
			ChangeLayoutMode(LayoutMode.List);
			SuspendLayout();
			// The control starts disabled; nothing in this class enables it again.
			Enabled = false;
			// The three panels fill whatever container ChangeLayoutMode puts them in.
			panelCheckedListBox.Dock = DockStyle.Fill;
			panelTreeView.Dock = DockStyle.Fill;
			tableLayoutPanelInProgress.Dock = DockStyle.Fill;
			ResumeLayout();
		}

        public event AsycOperationCompletedEvent AsyncOperationCompleted;
		public event EventHandler SettingsChanged;

		/// <summary>
		/// Gets or sets a value indicating whether the component should run in synchron or asynchron mode.
		/// </summary>
		public bool AsynchronMode
		{
			get { return asynchronMode; }
			set { asynchronMode = value; }
		}

		/// <summary>
		/// Gets a value indicating whether the component is loading it's content.
		/// </summary>
		public bool IsLoading { get; private set; }

		/// <summary>
		/// Gets the checked indexes currently set in this control instance.
		/// </summary>
		/// <value>The checked indexes.</value>
		public Collection<int> CheckedIndexes
		{
			get
			{
				// In list mode the result holds item positions; in tree mode it holds leaf
				// positions counted depth-first over the whole tree.
				var checkedIndexes = new Collection<int>();
				if (currentLayoutMode == LayoutMode.List)
				{
					for (int i = 0; i < checkedListBox.Items.Count; i++)
					{
						if (checkedListBox.GetItemChecked(i))
						{
							checkedIndexes.Add(i);
						}
					}
				}
				else
				{
					// Example: roots A (children a1, a2) and B (a leaf) number a1=0, a2=1, B=2;
					// with a2 and B checked, the result is {1, 2}.
					int leafCount = 0;
					foreach (TreeNode node in treeView.Nodes)
					{
						GetCheckedLeafIndexes(node, ref leafCount, checkedIndexes);
					}
				}
				return checkedIndexes;
			}
		}

		/// <summary>
		/// Cancels the loading.
		/// </summary>
		public void CancelLoading()
		{
			// Only asks the worker to stop; the completion event still fires later, with its
			// cancelled flag set. Values waiting for the next load are dropped too.
			backgroundWorkerCancelled = true;
			pendingFilterValueInfos = null;
		}

		/// <summary>
		/// Clears all data in the controls.
		/// </summary>
		public void Clear()
		{
			checkedListBox.Items.Clear();
			treeView.Nodes.Clear();
		}

		/// <summary>
		/// Fill the settings with the filter values currently shown in the control.
		/// </summary>
		/// <param name="filterValueCollection">Collection of filter values, may not be null.</param>
		public void FillSettingsFilterValues(FilterValueCollection filterValueCollection)
		{
			if (currentLayoutMode == LayoutMode.List)
			{
                // Each list item's Tag holds the ItemFilterValueInfo it was built from in
                // AddElementToList.
                foreach (KeyValuePresentation item in checkedListBox.CheckedItems)
				{
					filterValueCollection.Add((ItemFilterValueInfo)item.Tag);
				}
			}
			else
			{
				// Only checked top-level nodes are added, each as the info object stored in its
				// Tag at load time, with the children it was loaded with.
				for (int i = 0; i < treeView.Nodes.Count; i++)
				{
					if (treeView.Nodes[i].Checked)
					{
						filterValueCollection.Add(GetHierarchyFilterValueInfo(treeView.Nodes[i]));
					}
				}
			}
		}

		/// <summary>
		/// Checks the states the filterValues from the filterIndexList
		/// </summary>
		/// <param name="filterIndexList">The filter index list.</param>
		public void SetFilterValuesCheckedFromList(Collection<int> filterIndexList)
		{
			if (currentLayoutMode == LayoutMode.List)
			{
				for (int i = 0; i < checkedListBox.Items.Count; i++)
				{
					// Every item is set, so positions missing from the list are unchecked; each
					// SetItemChecked raises ItemCheck and with it SettingsChanged.
					checkedListBox.SetItemChecked(i, filterIndexList.Contains(i));
				}
			}
			else
			{
                // Setting Checked on a root raises AfterCheck, which unchecks its whole subtree
                // through TreeView_AfterCheck.
                foreach (TreeNode item in treeView.Nodes)
				{
					item.Checked = false;
				}
                // Leaves are numbered depth-first, as in CheckedIndexes. Each matched leaf is
                // checked, which also checks its ancestors through AfterCheck, and the matched
                // index is removed from the caller's collection.
                int leafIndex = 0;
                foreach (TreeNode item in treeView.Nodes)
				{
					CheckLeafItems(item, ref leafIndex, filterIndexList);
				}
			}
		}

		/// <summary>
		/// Populates the filter values into this control instance.
		/// </summary>
		/// <param name="filterValueInfos">The filter value infos to use.</param>
		public void PopulateFilterValues(FilterValueCollection filterValueInfos)
		{
			// An empty collection leaves the view cleared and the layout unchanged, and raises no
			// completion event.
			Clear();

			if (filterValueInfos.Count == 0)
			{
				return;
			}

			// The whole collection is treated by the type of its first element.
			if (filterValueInfos[0] is HierarchyFilterValueInfo)
			{
				intendedLayoutMode = LayoutMode.Hierarchy;
			}
			else
			{
				intendedLayoutMode = LayoutMode.List;
			}

			if (asynchronMode)
			{
				ChangeLayoutMode(LayoutMode.Progress);

				// If a load is still running, it is cancelled and these values are loaded once
				// it has ended.
				if (addElementsToListWorker != null)
				{
					// The running worker stops at its next check; OnAsyncProcessingEnded sees the
					// pending values, skips its completion steps and queues StartPendingLoad.
					backgroundWorkerCancelled = true;
					pendingFilterValueInfos = filterValueInfos;
				}
				else
				{
					backgroundWorkerCancelled = false;
					addElementsToListWorker = AddElementsToList;
					IsLoading = true;
					// The delegate's BeginInvoke runs AddElementsToList off the UI thread and
					// calls OnAsyncProcessingEnded on that thread when it returns.
					addElementsToListWorker.BeginInvoke(filterValueInfos, OnAsyncProcessingEnded, null);
				}
			}
			else
			{
				ChangeLayoutMode(LayoutMode.Progress);

				// Runs on the calling thread, so the progress layout set just before is replaced
				// before it can be drawn.
				AddElementsToList(filterValueInfos);

				ChangeLayoutMode(intendedLayoutMode);
				if (initialfilterSettings != null && initialfilterSettings.FilterValues != null)
				{
					SetFilterValuesCheckedFromSettings(initialfilterSettings.FilterValues);
					initialfilterSettings = null;
				}

                if (AsyncOperationCompleted != null)
                {
                    AsyncOperationCompleted(this, new AsycOperationCompletedEventArgs(false));
                }
			}
		}

		/// <summary>
		/// Sets the settings, e.g. for setting the filter values after loading maight be complete.
		/// </summary>
		/// <param name="filterSettings">The filter settings.</param>
		public void SetInitialSettings(FilterBasedExportSettings filterSettings)
		{
			initialfilterSettings = filterSettings;
		}

        private static void CheckParentNodes(TreeNode child)
		{
			// Walks up to the root and checks every ancestor; each assignment raises AfterCheck,
			// which TreeView_AfterCheck ignores while its block flag is set.
			TreeNode actualParent = child.Parent;

			while (actualParent != null)
			{
				actualParent.Checked = true;
				actualParent = actualParent.Parent;
			}
		}

		private static HierarchyFilterValueInfo GetHierarchyFilterValueInfo(TreeNode parent)
		{
			return (HierarchyFilterValueInfo)parent.Tag;
		}

        private static void UncheckParentNodesIfNeeded(TreeNode child)
		{
			// Climbs while every child of the current ancestor is unchecked. For example,
			// unchecking a2 while a1 stays checked stops at A and leaves it checked.
			TreeNode actualParent = child.Parent;
			while (actualParent != null)
			{
                foreach (TreeNode parentChild in actualParent.Nodes)
				{
					if (parentChild.Checked)
					{
						return;
					}
				}
				actualParent.Checked = false;
				actualParent = actualParent.Parent;
			}
		}

		/// <summary>
		/// Gets the leaf indexes of the checked items.
		/// </summary>
		/// <param name="node">The node to check.</param>
		/// <param name="leafCount">The current leaf index count.</param>
		/// <param name="checkedLeafIndexes">Modified list in which the check indexes are returned.</param>
		private void GetCheckedLeafIndexes(TreeNode node, ref int leafCount, Collection<int> checkedLeafIndexes)
		{
			// A node without children is a leaf; leafCount advances for every leaf, checked or
			// not, so indexes match the numbering used in SetFilterValuesCheckedFromList.
			if (node.Nodes.Count == 0)
			{
				if (node.Checked)
				{
					checkedLeafIndexes.Add(leafCount);
				}
				leafCount++;
			}
			else
			{
                foreach (TreeNode childNode in node.Nodes)
                {
                    GetCheckedLeafIndexes(childNode, ref leafCount, checkedLeafIndexes);
                }
			}
		}

		private void ChangeLayoutMode(LayoutMode layoutMode)
		{
			if (currentLayoutMode == layoutMode)
			{
				return;
			}

			SuspendLayout();
			// The left split panel holds exactly one of the three panels; clearing it only
			// detaches the panels, which are reused on the next switch.
			splitContainer.Panel1.Controls.Clear();
			switch (layoutMode)
			{
				case LayoutMode.List:
					splitContainer.Panel1.Controls.Add(panelCheckedListBox);
					buttonDeselectAllFilterValues.Visible = true;
					buttonSelectAllFilterValues.Visible = true;
					break;
				case LayoutMode.Hierarchy:
					splitContainer.Panel1.Controls.Add(panelTreeView);
					buttonDeselectAllFilterValues.Visible = true;
					buttonSelectAllFilterValues.Visible = true;
					break;
				case LayoutMode.Progress:
					splitContainer.Panel1.Controls.Add(tableLayoutPanelInProgress);
					buttonDeselectAllFilterValues.Visible = false;
					buttonSelectAllFilterValues.Visible = false;
					break;
			}
			ResumeLayout();
			// Recorded after the switch, and an unchanged mode returns early, so repeated calls do
			// no layout work.
			currentLayoutMode = layoutMode;
		}

		private void CheckUncheckChildNodes(TreeNode parent, bool check)
		{
			// Recurses through the whole subtree, setting every node to the same state.
			parent.Checked = check;
            foreach (TreeNode child in parent.Nodes)
			{
				CheckUncheckChildNodes(child, check);
			}
		}

		private void CheckLeafItems(HierarchyFilterValueInfo node, TreeNode treeNode)
		{
			// Positions come from FilterValueIndex: each child's index selects the tree node's
			// child at that position, so the settings must match the order the tree was loaded in.
			if (node.Childs.Count == 0)
			{
				treeNode.Checked = true;
			}
			else
			{
                foreach (HierarchyFilterValueInfo informationChild in node.Childs)
				{
					CheckLeafItems(informationChild, treeNode.Nodes[informationChild.FilterValueIndex]);
				}
			}
		}

		private void CheckLeafItems(TreeNode node, ref int leafIndex, Collection<int> checkedLeafIndexes)
		{
			if (node.Nodes.Count == 0)
			{
				if (checkedLeafIndexes.Contains(leafIndex))
				{
					node.Checked = true;
					checkedLeafIndexes.Remove(leafIndex);
				} 
				leafIndex++;
			}
			else
			{
                foreach (TreeNode childNode in node.Nodes)
                {
                    CheckLeafItems(childNode, ref  leafIndex, checkedLeafIndexes);
                }
            
			}
		}

		private void SetFilterValuesCheckedFromSettings(FilterValueCollection filterValueCollection)
		{
			if (currentLayoutMode == LayoutMode.List)
			{
				for (int i = 0; i < checkedListBox.Items.Count; i++)
				{
                    KeyValuePresentation item = (KeyValuePresentation)checkedListBox.Items[i];
					// Each item's key, wrapped in a one-element collection, is passed to Contains;
					// the item is checked on a match and unchecked otherwise.
					if (filterValueCollection.Contains(new Collection<int> { item.Key }))
					{
						checkedListBox.SetItemChecked(i, true);
					}
					else
					{
						checkedListBox.SetItemChecked(i, false);
					}
				}
			}
			else
			{
                foreach (TreeNode item in treeView.Nodes)
				{
					item.Checked = false;
				}
                // The roots were unchecked above, so only the leaves named in the settings, and
                // their ancestors through AfterCheck, end up checked.
                foreach (HierarchyFilterValueInfo item in filterValueCollection)
				{
					// FilterValueIndex is used directly as the root's position in the tree.
					CheckLeafItems(item, treeView.Nodes[item.FilterValueIndex]);
				}
			}
		}

		private void AddElementsToList(FilterValueCollection filterValueInfos)
		{
			// Exceptions are logged and not rethrown, so an asynchronous load still reaches
			// OnAsyncProcessingEnded and resets its state.
			try
			{
				if (filterValueInfos[0].GetType() == typeof(HierarchyFilterValueInfo))
				{
                    foreach (HierarchyFilterValueInfo informationItem in filterValueInfos)
                    {
                        if (backgroundWorkerCancelled)
                        {
                            return;
                        }
                        AddElementToTree(informationItem);
                    }

					// Expanding after all roots are added, rather than per node, needs a single
					// call to the UI thread.
					if (InvokeRequired)
					{
						Invoke((MethodInvoker)(() => treeView.ExpandAll()));
					}
					else
					{
						treeView.ExpandAll();
					}
				}
				else
				{
                    foreach (ItemFilterValueInfo informationItem in filterValueInfos)
                    {
                        if (backgroundWorkerCancelled)
                        {
                            return;
                        }
                        AddElementToList(informationItem);
                    }
				}
			}
			catch (Exception ex)
			{
				log.Error(ex);
			}
		}

		private void AddElementToTree(HierarchyFilterValueInfo filterValueInfo)
		{
			if (InvokeRequired)
			{
				// GetNode runs inside the marshalled call, so the whole subtree is built on the UI
				// thread and added in one step.
				Invoke((MethodInvoker)(() => treeView.Nodes.Add(GetNode(filterValueInfo))));
			}
			else
			{
				treeView.Nodes.Add(GetNode(filterValueInfo));
			}
		}

        private TreeNode GetNode(HierarchyFilterValueInfo filterValueInfo)
		{
            // New nodes start checked; they are not yet in the tree, so no AfterCheck is raised
            // while the subtree is built.
            TreeNode newNode = new TreeNode(filterValueInfo.FilterValue)
			{
				Checked = true,
				Tag = filterValueInfo
			};
			if (filterValueInfo.Childs.Count == 0)
			{
				return newNode;
			}

            foreach (HierarchyFilterValueInfo childFilterValueInfo in filterValueInfo.Childs)
			{
				newNode.Nodes.Add(GetNode(childFilterValueInfo));
			}
			return newNode;
		}

		private void AddElementToList(ItemFilterValueInfo filterValueInfo)
		{
			if (InvokeRequired)
			{
				Invoke((MethodInvoker)delegate
				       {
                           // The key is FilterValueIndex, which SetFilterValuesCheckedFromSettings
                           // matches on, and the info is kept for FillSettingsFilterValues.
                           checkedListBox.Items.Add(new KeyValuePresentation(filterValueInfo.FilterValueIndex, filterValueInfo.FilterValue, filterValueInfo));
				           // The new item is the last one, so Count - 1 addresses it; checking it
				           // raises ItemCheck and SettingsChanged.
				           checkedListBox.SetItemChecked(checkedListBox.Items.Count - 1, true);
				       });
				return;
			}

            checkedListBox.Items.Add(new KeyValuePresentation(filterValueInfo.FilterValueIndex, filterValueInfo.FilterValue, filterValueInfo));
			checkedListBox.SetItemChecked(checkedListBox.Items.Count - 1, true);
		}

        private void OnAsyncProcessingEnded(IAsyncResult result)
		{
			try
			{
				if (InvokeRequired)
				{
					Invoke((MethodInvoker)delegate
					{
						// This return leaves only the marshalled delegate: a queued reload keeps
						// IsLoading set, keeps the progress layout and raises no event, and the
						// finally block still runs.
						if (pendingFilterValueInfos != null)
						{
							return;
						}
						IsLoading = false;

						ChangeLayoutMode(intendedLayoutMode);
						if (initialfilterSettings != null && initialfilterSettings.FilterValues != null)
						{
							SetFilterValuesCheckedFromSettings(initialfilterSettings.FilterValues);
							initialfilterSettings = null;
						}

                        if (AsyncOperationCompleted != null)
                        {
                            // The event reports whether this load was cancelled, through the
                            // shared flag.
                            AsyncOperationCompleted(this, new AsycOperationCompletedEventArgs(backgroundWorkerCancelled));
                        }
					});
				}
				else
				{
					IsLoading = false;

					ChangeLayoutMode(intendedLayoutMode);
					if (initialfilterSettings != null && initialfilterSettings.FilterValues != null)
					{
						SetFilterValuesCheckedFromSettings(initialfilterSettings.FilterValues);
						initialfilterSettings = null;
					}

                    if (AsyncOperationCompleted != null)
                    {
                        AsyncOperationCompleted(this, new AsycOperationCompletedEventArgs(backgroundWorkerCancelled));
                    }
				}
			}
			catch (Exception e)
			{
				log.Error(e);
			}
			finally
			{
				// EndInvoke must follow BeginInvoke on a delegate, and clearing the field marks
				// that no load is running, which StartPendingLoad checks.
				addElementsToListWorker.EndInvoke(result);
				addElementsToListWorker = null;
				if (IsHandleCreated && !IsDisposed)
				{
					// Posting to the UI thread lets the queued load start after this callback and
					// any marshalled work already queued.
					BeginInvoke((MethodInvoker)StartPendingLoad);
				}
			}
		}

		private void StartPendingLoad()
		{
			// Both conditions are checked again because a cancel may have dropped the pending
			// values, or another load may have started, before this posted call runs.
			if (pendingFilterValueInfos != null && addElementsToListWorker == null)
			{
				FilterValueCollection pending = pendingFilterValueInfos;
				pendingFilterValueInfos = null;
				PopulateFilterValues(pending);
			}
		}

        private void ButtonSelectDeselectAllFilterValues_Click(object sender, EventArgs e)
		{
			if (currentLayoutMode == LayoutMode.List)
			{
				for (int i = 0; i < checkedListBox.Items.Count; i++)
				{
					// The same handler serves both buttons; the sender decides whether items are
					// checked or unchecked.
					checkedListBox.SetItemChecked(i, sender == buttonSelectAllFilterValues);
				}
			}
			else
			{
                foreach (TreeNode node in treeView.Nodes)
				{
					// Setting each root raises AfterCheck, which carries the state down its whole
					// subtree.
					node.Checked = sender == buttonSelectAllFilterValues;
				}
			}
		}

        private void ButtonFilterValuesLoadingCancel_Click(object sender, EventArgs e)
		{
			backgroundWorkerCancelled = true;
			pendingFilterValueInfos = null;
		}

        private void TreeView_AfterCheck(object sender, TreeViewEventArgs e)
		{
			if (blockTreeViewAfterCheckEvent)
			{
				return;
			}

			// While set, the nested AfterCheck events raised by the changes below return at once,
			// so each user change cascades once and raises SettingsChanged once.
			blockTreeViewAfterCheckEvent = true;
			if (e.Node.Checked)
			{
				CheckUncheckChildNodes(e.Node, true);
                CheckParentNodes(e.Node);
            }
			else
			{
				CheckUncheckChildNodes(e.Node, false);
				UncheckParentNodesIfNeeded(e.Node);
			}

            if (SettingsChanged != null)
            {
                SettingsChanged(this, null);
            }
            blockTreeViewAfterCheckEvent = false;
		}

        private void CheckedListBox_ItemCheck(object sender, ItemCheckEventArgs e)
		{
            // ItemCheck is raised before the item's state changes, so a listener that reads
            // CheckedIndexes at this point still sees the old state.
            if (SettingsChanged != null)
            {
                SettingsChanged(this, null);
            }
		}
	}
}
