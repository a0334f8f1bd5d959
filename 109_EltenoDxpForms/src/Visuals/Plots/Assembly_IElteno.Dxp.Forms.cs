/*
 * Implements a property page for choosing which aggregation measures a box plot statistics table
 * shows, in what order, and by which measure and direction it is sorted. The page talks only to a
 * StatisticsTablePropertyPageAdapter. It reads Measures, SortMeasure and SortMode from the adapter
 * to fill two list boxes and a sort combo box, and writes user edits back through UpdateMeasures
 * and the sort setters. BoxPlotTablePropertyPageAdapter forwards those calls to a live plot's
 * table inside a transaction and raises UpdateControls when the table changes, so the page
 * refreshes. PreferenceTablePropertyPageAdapter only keeps the values in fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Elteno.Dxp;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Rules;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Utilities;
using static Elteno.Dxp.Web.Forms.Application.Changes;
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;
using Elteno.Dxp.Web.Controls;
namespace Elteno.Dxp.Forms.Visuals.Plots
{
	[DesignTimeVisibleAttribute(false)]
	[DoNotUseOutsideAssemblyAttribute]
	internal class BoxPlotTablePropertyPage : PropertyPage
	{
		/// <summary>
		/// Owned by the page: it is unsubscribed and disposed in Dispose, so the caller must not
		/// reuse it after the page is disposed.
		/// </summary>
		private StatisticsTablePropertyPageAdapter adapter;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
		private System.Windows.Forms.Label availableMeasuresLabel;
		private System.Windows.Forms.Panel buttonPanel;
		private System.Windows.Forms.Button removeButton;
		private System.Windows.Forms.Button removeAllButton;
		private System.Windows.Forms.Button moveDownButton;
		private System.Windows.Forms.Button moveUpButton;
		private System.Windows.Forms.Button addButton;
		private System.Windows.Forms.Button setButton;
		private System.Windows.Forms.Label selectedMeasuresLabel;
		private Elteno.Dxp.Forms.Data.Transformations.Common.ToolTipListBox selectedListBox;
		private Elteno.Dxp.Forms.Data.Transformations.Common.ToolTipListBox availableListBox;
		private System.Windows.Forms.Panel sortingPanel;
		private System.Windows.Forms.Label sortByLabel;
		private System.Windows.Forms.RadioButton descendingRadioButton;
		private System.Windows.Forms.RadioButton ascendingRadioButton;
		private System.Windows.Forms.ComboBox sortByComboBox;
		/// <summary>
		/// Shows a measure's full text only when it is wider than its list box; see
		/// SetToolTipToListBoxItem.
		/// </summary>
		private System.Windows.Forms.ToolTip tooltipControl;
		/// <summary>
		/// Container created in InitializeComponent that owns tooltipControl, so disposing it also
		/// disposes the tooltip.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Only builds the controls; it connects no adapter and leaves the lists empty.
		/// </summary>
		private BoxPlotTablePropertyPage() : base ()
		{
			InitializeComponent();
		}
		/// <summary>
		/// Controls must exist before Connect and UpdateControls, because the refresh writes into
		/// the list boxes and combo box.
		/// </summary>
		public BoxPlotTablePropertyPage(StatisticsTablePropertyPageAdapter adapter, string topicId) : base (topicId)
		{
			InitializeComponent();
			Robustness.ValidateArgumentNotNull("adapter", adapter);
			this.adapter = adapter;
			Connect();
			UpdateControls();
		}

		/// <summary>
		/// Subscribes to adapter changes; Disconnect must run before the adapter is disposed so no
		/// handler outlives the page.
		/// </summary>
		private void Connect()
		{
			adapter.UpdateControls += table_PropertyChanged;
		}

		private void Disconnect()
		{
			adapter.UpdateControls -= table_PropertyChanged;
		}

		/// <summary>
		/// Raised by the adapter after the underlying table changes; ignored while the page is
		/// already updating, so a refresh is not nested inside another refresh.
		/// </summary>
		private void table_PropertyChanged(object sender, System.EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}
			UpdateControls();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
					components = null;
				}
				// Disconnect comes first so the adapter's event no longer references this page,
				// then the adapter is disposed and cleared, which makes a second Dispose call skip
				// this block.
				if (adapter != null)
				{
					Disconnect();
					adapter.Dispose();
					adapter = null;
				}
			}
			base.Dispose(disposing);
		}
		/// <summary>
		/// Rebuilds both lists from the adapter while keeping the user's selection by index. Every
		/// available method gets one wrapper keyed by name, and a stored measure reuses that same
		/// instance, so Remove takes exactly that instance out of the available list. A stored name
		/// with no matching method still appears in the selected list through a placeholder
		/// wrapper.
		/// </summary>
		protected override void OnUpdateControls()
		{
			// Indices are copied before the lists are cleared, because clearing empties
			// SelectedIndices.
			int[] availableSelection = new int[availableListBox.SelectedIndices.Count];
			availableListBox.SelectedIndices.CopyTo(availableSelection, 0);
			int[] selectedSelection = new int[selectedListBox.SelectedIndices.Count];
			selectedListBox.SelectedIndices.CopyTo(selectedSelection, 0);
			availableListBox.Items.Clear();
			selectedListBox.Items.Clear();
			sortByComboBox.Items.Add(MethodWrapper.None);
			System.Collections.Generic.Dictionary<string, MethodWrapper> wrappers = new System.Collections.Generic.Dictionary<string, MethodWrapper>();
			foreach (Elteno.Dxp.Data.Computations.IPublicMethod method in Elteno.Dxp.Application.Visuals.BoxPlot.AvailableAggregationMethods)
			{
				MethodWrapper wrapper = new MethodWrapper(method);
				availableListBox.Items.Add(wrapper);
				wrappers.Add(method.Name, wrapper);
			}
			System.Collections.Generic.List<MethodWrapper> measures = new System.Collections.Generic.List<MethodWrapper>();
			foreach (string measure in adapter.Measures)
			{
				MethodWrapper wrapper;
				if (!wrappers.TryGetValue(measure, out wrapper))
				{
					wrapper = MethodWrapper.CreateNoLongerExistingMethod(measure);
					// Cached so that a name stored twice gets the same placeholder instance both
					// times.
					wrappers.Add(measure, wrapper);
				}
				measures.Add(wrapper);
			}
			Add(selectedListBox, measures);
			Remove(availableListBox, measures);
			// Old indices are reapplied only if still in range. For example, an old selection {3}
			// on a list that now has 2 items selects nothing here, and the fallback below selects
			// item 0.
			foreach (int index in availableSelection)
			{
				if (availableListBox.Items.Count > index)
				{
					availableListBox.SetSelected(index, true);
				}
			}
			if (availableListBox.SelectedIndices.Count == 0 && availableListBox.Items.Count > 0)
			{
				availableListBox.SetSelected(0, true);
			}
			foreach (int index in selectedSelection)
			{
				if (selectedListBox.Items.Count > index)
				{
					selectedListBox.SetSelected(index, true);
				}
			}
			if (selectedListBox.SelectedIndices.Count == 0 && selectedListBox.Items.Count > 0)
			{
				selectedListBox.SetSelected(0, true);
			}
			// Must follow filling selectedListBox, because the sort choices are built from its
			// items.
			UpdateAvailableColumnsForSort();
			sortByComboBox.SelectedIndex = 0;
			// If the stored sort measure has no wrapper, the combo stays on None, the entry at
			// index 0.
			if (adapter.SortMeasure != null && wrappers.ContainsKey(adapter.SortMeasure))
			{
				sortByComboBox.SelectedItem = wrappers[adapter.SortMeasure];
			}
			ascendingRadioButton.Checked = adapter.SortMode == Elteno.Dxp.Application.Visuals.BoxPlotSortMode.Ascending;
			descendingRadioButton.Checked = adapter.SortMode == Elteno.Dxp.Application.Visuals.BoxPlotSortMode.Descending;
			UpdateButtonStatus();
		}

		/// <summary>
		/// Appends in the given order, so selection order decides where moved items land in the
		/// target list.
		/// </summary>
		private static void Add(System.Windows.Forms.ListBox listBox, System.Collections.Generic.IList<MethodWrapper> items)
		{
			listBox.SuspendLayout();
			foreach (MethodWrapper item in items)
			{
				listBox.Items.Add(item);
			}
			listBox.Update();
		}

		private static void Remove(System.Windows.Forms.ListBox listBox, System.Collections.Generic.IList<MethodWrapper> items)
		{
			listBox.SuspendLayout();
			foreach (MethodWrapper item in items)
			{
				listBox.Items.Remove(item);
			}
			listBox.Update();
		}

		/// <summary>
		/// Handles indices in ascending order so that a contiguous block moves together. For
		/// example, selecting indices 1 and 2 in [A,B,C,D] first gives [B,A,C,D] and then
		/// [B,C,A,D], and reselects indices 0 and 1. An item already at index 0 is left in place.
		/// </summary>
		private void MoveUp(System.Collections.Generic.IList<int> selectedIndices)
		{
			selectedListBox.SuspendLayout();
			int[] newIndices = new int[selectedIndices.Count];
			for (int i = 0; i < selectedIndices.Count; i++)
			{
				int index = selectedIndices[i];
				if (index > 0 && index < selectedListBox.Items.Count)
				{
					object item = selectedListBox.Items[index];
					selectedListBox.Items.RemoveAt(index);
					selectedListBox.Items.Insert(index - 1, item);
					newIndices[i] = index - 1;
				}
			}
			selectedListBox.Update();
			selectedListBox.ClearSelected();
			foreach (int index in newIndices)
			{
				selectedListBox.SetSelected(index, true);
			}
		}

		/// <summary>
		/// Handles indices from last to first, the mirror of MoveUp. For example, selecting indices
		/// 1 and 2 in [A,B,C,D] first gives [A,B,D,C] and then [A,D,B,C]. An item already at the
		/// end is not moved.
		/// </summary>
		private void MoveDown(System.Collections.Generic.IList<int> selectedIndices)
		{
			selectedListBox.SuspendLayout();
			int[] newIndices = new int[selectedIndices.Count];
			for (int i = selectedIndices.Count - 1; i >= 0; i--)
			{
				int index = selectedIndices[i];
				if (index >= 0 && index < selectedListBox.Items.Count - 1)
				{
					object item = selectedListBox.Items[index];
					selectedListBox.Items.RemoveAt(index);
					selectedListBox.Items.Insert(index + 1, item);
					newIndices[i] = index + 1;
				}
			}
			selectedListBox.Update();
			selectedListBox.ClearSelected();
			foreach (int index in newIndices)
			{
				selectedListBox.SetSelected(index, true);
			}
		}

		private static System.Collections.Generic.IList<MethodWrapper> GetSelection(System.Windows.Forms.ListBox listBox)
		{
			System.Collections.Generic.IList<MethodWrapper> selection = new System.Collections.Generic.List<MethodWrapper>();
			foreach (MethodWrapper item in listBox.SelectedItems)
			{
				selection.Add(item);
			}
			return selection;
		}

		private static System.Collections.Generic.IList<MethodWrapper> GetItems(System.Windows.Forms.ListBox listBox)
		{
			System.Collections.Generic.IList<MethodWrapper> items = new System.Collections.Generic.List<MethodWrapper>();
			foreach (MethodWrapper item in listBox.Items)
			{
				items.Add(item);
			}
			return items;
		}

		private static System.Collections.Generic.IList<int> GetSelectionIndices(System.Windows.Forms.ListBox listBox)
		{
			int[] indices = new int[listBox.SelectedIndices.Count];
			listBox.SelectedIndices.CopyTo(indices, 0);
			return indices;
		}

		/// <summary>
		/// Sends the full selected list to the adapter in its on-screen order, so reordering and
		/// add/remove all go through this one call.
		/// </summary>
		private void UpdateMeasures()
		{
			System.Collections.Generic.List<string> measures = new System.Collections.Generic.List<string>(selectedListBox.Items.Count);
			foreach (MethodWrapper item in selectedListBox.Items)
			{
				measures.Add(item.Method);
			}
			adapter.UpdateMeasures(measures);
		}

		/// <summary>
		/// SelectedIndices is ascending, so the first entry decides whether any item can move up
		/// and the last decides whether any can move down.
		/// </summary>
		private void UpdateButtonStatus()
		{
			addButton.Enabled = availableListBox.SelectedItems.Count > 0;
			removeAllButton.Enabled = selectedListBox.Items.Count > 0;
			if (selectedListBox.SelectedItems.Count > 0)
			{
				removeButton.Enabled = true;
				moveUpButton.Enabled = selectedListBox.SelectedIndices[0] > 0;
				moveDownButton.Enabled = selectedListBox.SelectedIndices[selectedListBox.SelectedIndices.Count - 1] < selectedListBox.Items.Count - 1;
				return;
			}
			removeButton.Enabled = false;
			moveUpButton.Enabled = false;
			moveDownButton.Enabled = false;
		}

		/// <summary>
		/// Offers None plus every selected measure as a sort key. The previous choice is kept only
		/// if it is still selected; otherwise None is chosen. That change fires
		/// sortByComboBox_SelectedIndexChanged, which writes the new sort measure to the adapter
		/// unless the page is updating.
		/// </summary>
		private void UpdateAvailableColumnsForSort()
		{
			MethodWrapper previousSelection = (MethodWrapper)sortByComboBox.SelectedItem;
			sortByComboBox.SuspendLayout();
			sortByComboBox.Items.Clear();
			sortByComboBox.Items.Add(MethodWrapper.None);
			// Contains compares wrappers by method name, per MethodWrapper.Equals.
			System.Collections.Generic.IList<MethodWrapper> items = GetItems(selectedListBox);
			foreach (MethodWrapper item in items)
			{
				sortByComboBox.Items.Add(item);
			}
			if (previousSelection != null && items.Contains(previousSelection))
			{
				sortByComboBox.SelectedItem = previousSelection;
			}
			else
			{
				sortByComboBox.SelectedIndex = 0;
			}
			sortByComboBox.ResumeLayout();
		}

		/// <summary>
		/// The shared pattern for every edit: change the lists, rebuild the sort choices, then push
		/// the measures to the adapter.
		/// </summary>
		private void Add()
		{
			System.Collections.Generic.IList<MethodWrapper> selection = GetSelection(availableListBox);
			Remove(availableListBox, selection);
			Add(selectedListBox, selection);
			UpdateAvailableColumnsForSort();
			UpdateMeasures();
		}

		private void Remove()
		{
			System.Collections.Generic.IList<MethodWrapper> selection = GetSelection(selectedListBox);
			Remove(selectedListBox, selection);
			Add(availableListBox, selection);
			UpdateAvailableColumnsForSort();
			UpdateMeasures();
		}

		/// <summary>
		/// The items are copied before Clear, because Clear would empty the collection being read.
		/// </summary>
		private void RemoveAll()
		{
			System.Collections.Generic.IList<MethodWrapper> items = new System.Collections.Generic.List<MethodWrapper>();
			foreach (MethodWrapper item in selectedListBox.Items)
			{
				items.Add(item);
			}
			selectedListBox.Items.Clear();
			Add(availableListBox, items);
			UpdateMeasures();
			UpdateAvailableColumnsForSort();
		}

		private void MoveUp()
		{
			System.Collections.Generic.IList<int> selectedIndices = GetSelectionIndices(selectedListBox);
			MoveUp(selectedIndices);
			UpdateAvailableColumnsForSort();
			UpdateMeasures();
		}

		private void MoveDown()
		{
			System.Collections.Generic.IList<int> selectedIndices = GetSelectionIndices(selectedListBox);
			MoveDown(selectedIndices);
			UpdateAvailableColumnsForSort();
			UpdateMeasures();
		}

		/// <summary>
		/// Both radio buttons call this handler, so the ascending button alone decides the mode:
		/// unchecked means Descending.
		/// </summary>
		private void SetSortMode()
		{
			Elteno.Dxp.Application.Visuals.BoxPlotSortMode sortMode = ascendingRadioButton.Checked
				? Elteno.Dxp.Application.Visuals.BoxPlotSortMode.Ascending
				: Elteno.Dxp.Application.Visuals.BoxPlotSortMode.Descending;
			adapter.SortMode = sortMode;
		}

		private void SetSortMeasure()
		{
			MethodWrapper selected = (MethodWrapper)sortByComboBox.SelectedItem;
			// Choosing None stores its SortName, which is string.Empty, as the sort measure.
			adapter.SortMeasure = selected.SortName;
		}

		private void listBox1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			UpdateButtonStatus();
		}

		private void listBox2_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			UpdateButtonStatus();
		}

		private void removeButton_Click(object sender, System.EventArgs e)
		{
			this.Remove();
		}

		private void removeAllButton_Click(object sender, System.EventArgs e)
		{
			RemoveAll();
		}

		private void addButton_Click(object sender, System.EventArgs e)
		{
			this.Add();
		}

		private void moveUpButton_Click(object sender, System.EventArgs e)
		{
			MoveUp();
		}

		private void moveDownButton_Click(object sender, System.EventArgs e)
		{
			MoveDown();
		}

		private void listBox1_DoubleClick(object sender, System.EventArgs e)
		{
			this.Add();
		}

		private void listBox2_DoubleClick(object sender, System.EventArgs e)
		{
			this.Remove();
		}

		/// <summary>
		/// Both radio buttons fire CheckedChanged when either toggles. The IsUpdating guard keeps
		/// OnUpdateControls, which sets Checked, from writing back to the adapter.
		/// </summary>
		private void sortMode_CheckedChanged(object sender, System.EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}
			SetSortMode();
		}

		private void sortByComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}
			SetSortMeasure();
		}

		private void listBox_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			System.Windows.Forms.ListBox listBox = sender as System.Windows.Forms.ListBox;
			if (listBox == null)
			{
				return;
			}
			SetToolTipToListBoxItem(listBox, new System.Drawing.Point(e.X, e.Y));
		}

		/// <summary>
		/// Compares with the current tooltip text first, so the string is measured only when the
		/// pointer reaches an item whose text differs. Moving over blank space below the items
		/// removes all tooltips.
		/// </summary>
		private void SetToolTipToListBoxItem(System.Windows.Forms.ListBox listBox, System.Drawing.Point mousePositionInClientCoords)
		{
			int index = listBox.IndexFromPoint(mousePositionInClientCoords);
			if (index > -1)
			{
				string text = listBox.Items[index].ToString();
				if (tooltipControl.GetToolTip(listBox) == text)
				{
					return;
				}
				using (System.Drawing.Graphics graphics = listBox.CreateGraphics())
				{
					// Text wider than the client area is likely clipped, so the full name is shown
					// as a tooltip; text that fits clears it.
					if (graphics.MeasureString(text, listBox.Font).Width > listBox.ClientRectangle.Width)
					{
						tooltipControl.SetToolTip(listBox, text);
						return;
					}
					tooltipControl.SetToolTip(listBox, null);
				}
			}
			else
			{
				tooltipControl.RemoveAll();
			}
		}

		/// <summary>
		/// Builds the layout: available list, button column and selected list in row 2, and the
		/// sorting panel spanning the three columns of row 3. Both list boxes allow extended
		/// multi-selection and share listBox_MouseMove for tooltips. Texts and positions come from
		/// the page's resources.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BoxPlotTablePropertyPage));
			this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.availableListBox = new Elteno.Dxp.Forms.Data.Transformations.Common.ToolTipListBox();
			this.availableMeasuresLabel = new System.Windows.Forms.Label();
			this.buttonPanel = new System.Windows.Forms.Panel();
			this.removeButton = new System.Windows.Forms.Button();
			this.removeAllButton = new System.Windows.Forms.Button();
			this.moveDownButton = new System.Windows.Forms.Button();
			this.moveUpButton = new System.Windows.Forms.Button();
			this.addButton = new System.Windows.Forms.Button();
			this.setButton = new System.Windows.Forms.Button();
			this.selectedMeasuresLabel = new System.Windows.Forms.Label();
			this.selectedListBox = new Elteno.Dxp.Forms.Data.Transformations.Common.ToolTipListBox();
			this.sortingPanel = new System.Windows.Forms.Panel();
			this.descendingRadioButton = new System.Windows.Forms.RadioButton();
			this.ascendingRadioButton = new System.Windows.Forms.RadioButton();
			this.sortByComboBox = new System.Windows.Forms.ComboBox();
			this.sortByLabel = new System.Windows.Forms.Label();
			this.tooltipControl = new System.Windows.Forms.ToolTip(this.components);
			this.tableLayoutPanel.SuspendLayout();
			this.buttonPanel.SuspendLayout();
			this.sortingPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanel
			// 
			resources.ApplyResources(this.tableLayoutPanel, "tableLayoutPanel");
			this.tableLayoutPanel.Controls.Add(this.availableListBox, 0, 2);
			this.tableLayoutPanel.Controls.Add(this.availableMeasuresLabel, 0, 0);
			this.tableLayoutPanel.Controls.Add(this.buttonPanel, 1, 2);
			this.tableLayoutPanel.Controls.Add(this.selectedMeasuresLabel, 2, 0);
			this.tableLayoutPanel.Controls.Add(this.selectedListBox, 2, 2);
			this.tableLayoutPanel.Controls.Add(this.sortingPanel, 0, 3);
			this.tableLayoutPanel.Name = "tableLayoutPanel";
			// 
			// availableListBox
			// 
			this.availableListBox.CausesValidation = false;
			this.availableListBox.DisplayMember = "Name";
			resources.ApplyResources(this.availableListBox, "availableListBox");
			this.availableListBox.FormattingEnabled = true;
			this.availableListBox.Name = "availableListBox";
			this.availableListBox.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.availableListBox.SelectedIndexChanged += new System.EventHandler(this.listBox1_SelectedIndexChanged);
			this.availableListBox.DoubleClick += new System.EventHandler(this.listBox1_DoubleClick);
			this.availableListBox.MouseMove += new System.Windows.Forms.MouseEventHandler(this.listBox_MouseMove);
			// 
			// availableMeasuresLabel
			// 
			resources.ApplyResources(this.availableMeasuresLabel, "availableMeasuresLabel");
			this.availableMeasuresLabel.Name = "availableMeasuresLabel";
			// 
			// buttonPanel
			// 
			this.buttonPanel.Controls.Add(this.removeButton);
			this.buttonPanel.Controls.Add(this.removeAllButton);
			this.buttonPanel.Controls.Add(this.moveDownButton);
			this.buttonPanel.Controls.Add(this.moveUpButton);
			this.buttonPanel.Controls.Add(this.addButton);
			this.buttonPanel.Controls.Add(this.setButton);
			resources.ApplyResources(this.buttonPanel, "buttonPanel");
			this.buttonPanel.Name = "buttonPanel";
			// 
			// removeButton
			// 
			resources.ApplyResources(this.removeButton, "removeButton");
			this.removeButton.Name = "removeButton";
			this.removeButton.Click += new System.EventHandler(this.removeButton_Click);
			// 
			// removeAllButton
			// 
			resources.ApplyResources(this.removeAllButton, "removeAllButton");
			this.removeAllButton.Name = "removeAllButton";
			this.removeAllButton.Click += new System.EventHandler(this.removeAllButton_Click);
			// 
			// moveDownButton
			// 
			resources.ApplyResources(this.moveDownButton, "moveDownButton");
			this.moveDownButton.Name = "moveDownButton";
			this.moveDownButton.Click += new System.EventHandler(this.moveDownButton_Click);
			// 
			// moveUpButton
			// 
			resources.ApplyResources(this.moveUpButton, "moveUpButton");
			this.moveUpButton.Name = "moveUpButton";
			this.moveUpButton.Click += new System.EventHandler(this.moveUpButton_Click);
			// 
			// addButton
			// 
			resources.ApplyResources(this.addButton, "addButton");
			this.addButton.Name = "addButton";
			this.addButton.Click += new System.EventHandler(this.addButton_Click);
			// 
			// setButton
			// 
			resources.ApplyResources(this.setButton, "setButton");
			this.setButton.Name = "setButton";
			// 
			// selectedMeasuresLabel
			// 
			resources.ApplyResources(this.selectedMeasuresLabel, "selectedMeasuresLabel");
			this.selectedMeasuresLabel.Name = "selectedMeasuresLabel";
			// 
			// selectedListBox
			// 
			this.selectedListBox.CausesValidation = false;
			this.selectedListBox.DisplayMember = "Name";
			resources.ApplyResources(this.selectedListBox, "selectedListBox");
			this.selectedListBox.FormattingEnabled = true;
			this.selectedListBox.Name = "selectedListBox";
			this.selectedListBox.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.selectedListBox.SelectedIndexChanged += new System.EventHandler(this.listBox2_SelectedIndexChanged);
			this.selectedListBox.DoubleClick += new System.EventHandler(this.listBox2_DoubleClick);
			this.selectedListBox.MouseMove += new System.Windows.Forms.MouseEventHandler(this.listBox_MouseMove);
			// 
			// sortingPanel
			// 
			this.tableLayoutPanel.SetColumnSpan(this.sortingPanel, 3);
			this.sortingPanel.Controls.Add(this.descendingRadioButton);
			this.sortingPanel.Controls.Add(this.ascendingRadioButton);
			this.sortingPanel.Controls.Add(this.sortByComboBox);
			this.sortingPanel.Controls.Add(this.sortByLabel);
			resources.ApplyResources(this.sortingPanel, "sortingPanel");
			this.sortingPanel.Name = "sortingPanel";
			// 
			// descendingRadioButton
			// 
			resources.ApplyResources(this.descendingRadioButton, "descendingRadioButton");
			this.descendingRadioButton.MinimumSize = new System.Drawing.Size(150, 0);
			this.descendingRadioButton.Name = "descendingRadioButton";
			this.descendingRadioButton.TabStop = true;
			this.descendingRadioButton.UseVisualStyleBackColor = true;
			this.descendingRadioButton.CheckedChanged += new System.EventHandler(this.sortMode_CheckedChanged);
			// 
			// ascendingRadioButton
			// 
			resources.ApplyResources(this.ascendingRadioButton, "ascendingRadioButton");
			this.ascendingRadioButton.MinimumSize = new System.Drawing.Size(150, 0);
			this.ascendingRadioButton.Name = "ascendingRadioButton";
			this.ascendingRadioButton.TabStop = true;
			this.ascendingRadioButton.UseVisualStyleBackColor = true;
			this.ascendingRadioButton.CheckedChanged += new System.EventHandler(this.sortMode_CheckedChanged);
			// 
			// sortByComboBox
			// 
			resources.ApplyResources(this.sortByComboBox, "sortByComboBox");
			this.sortByComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.sortByComboBox.FormattingEnabled = true;
			this.sortByComboBox.Name = "sortByComboBox";
			this.sortByComboBox.SelectedIndexChanged += new System.EventHandler(this.sortByComboBox_SelectedIndexChanged);
			// 
			// sortByLabel
			// 
			resources.ApplyResources(this.sortByLabel, "sortByLabel");
			this.sortByLabel.Name = "sortByLabel";
			// 
			// tooltipControl
			// 
			this.tooltipControl.UseAnimation = false;
			this.tooltipControl.UseFading = false;
			// 
			// BoxPlotTablePropertyPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tableLayoutPanel);
			this.MinimumSize = new System.Drawing.Size(350, 280);
			this.Name = "BoxPlotTablePropertyPage";
			this.tableLayoutPanel.ResumeLayout(false);
			this.tableLayoutPanel.PerformLayout();
			this.buttonPanel.ResumeLayout(false);
			this.sortingPanel.ResumeLayout(false);
			this.sortingPanel.PerformLayout();
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Wraps a method for display in the lists and combo box, keeping the name stored in the
		/// table apart from the text shown. Equality uses only the method name, so wrappers with
		/// different display text for the same name count as equal.
		/// </summary>
		private sealed class MethodWrapper
		{
			/// <summary>
			/// A single shared None entry always sits at index 0 of the sort combo box. Its
			/// SortName is string.Empty.
			/// </summary>
			public static MethodWrapper None = new MethodWrapper(Elteno.Dxp.Forms.Properties.Resources.NoneString, Elteno.Dxp.Forms.Properties.Resources.NoneString, string.Empty);

			private readonly string methodName;
			private readonly string displayName;
			private readonly string sortName;

			public MethodWrapper(Elteno.Dxp.Data.Computations.IPublicMethod method) : this(method.Name, method.DisplayName, method.Name)
			{
			}

			private MethodWrapper(string method, string displayName, string sortName)
			{
				this.methodName = method;
				this.displayName = displayName;
				this.sortName = sortName;
			}

			/// <summary>
			/// For a stored name that matches no available method, the name is used as method,
			/// display and sort name alike, so it still shows and round-trips through
			/// UpdateMeasures.
			/// </summary>
			public static MethodWrapper CreateNoLongerExistingMethod(string methodName)
			{
				return new MethodWrapper(methodName, methodName, methodName);
			}

			public string SortName
			{
				get { return sortName; }
			}

			public string Method
			{
				get { return methodName; }
			}

			public override string ToString()
			{
				return Elteno.Dxp.Data.Computations.PublicMethodExtensions.GetDisplayName(methodName, displayName);
			}

			public override bool Equals(object obj)
			{
				MethodWrapper other = obj as MethodWrapper;
				if (other == null)
				{
					return false;
				}
				// Two null names are equal; a null name and a non-null name are not.
				if (methodName == null || other.methodName == null)
				{
					return methodName == null && other.methodName == null;
				}
				return methodName.Equals(other.methodName);
			}

			public override int GetHashCode()
			{
				return methodName.GetHashCode();
			}
		}
	}
	/// <summary>
	/// The contract a statistics table property page works through: measure list, sort settings, a
	/// change notification and disposal.
	/// </summary>
	[DoNotUseOutsideAssemblyAttribute]
	internal abstract class StatisticsTablePropertyPageAdapter : IDisposable
	{
		protected StatisticsTablePropertyPageAdapter() : base ()
		{
		}
		public event EventHandler<EventArgs> UpdateControls;
		public abstract System.Collections.Generic.IList<string> Measures
		{
			get;
		}
		public abstract Elteno.Dxp.Application.Visuals.BoxPlotSortMode SortMode
		{
			get;
			set;
		}
		public abstract string SortMeasure
		{
			get;
			set;
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// Raised by subclasses when their source changes, which prompts a subscribed page to
		/// refresh its controls.
		/// </summary>
		protected void OnUpdateControls()
		{
			if (UpdateControls != null)
			{
				UpdateControls.Invoke(this, new EventArgs());
			}
		}
		public abstract void Dispose(bool disposing);
		public abstract void UpdateMeasures(System.Collections.Generic.IList<string> measures);
	}

	[DoNotUseOutsideAssemblyAttribute]
	internal sealed class BoxPlotTablePropertyPageAdapter : StatisticsTablePropertyPageAdapter
	{
		private Elteno.Dxp.Application.Visuals.BoxPlot plot;
		private ExternalEventManager eventManager;

		/// <summary>
		/// Refreshes the page when the table's SortMeasure or SortMode changes or its Measures list
		/// changes its items.
		/// </summary>
		public BoxPlotTablePropertyPageAdapter(Elteno.Dxp.Application.Visuals.BoxPlot plot) : base ()
		{
			this.plot = plot;
			eventManager = new ExternalEventManager();
			eventManager.AddEventHandler(
				OnUpdateControls,
				Trigger.CreateCompositeTrigger(
					Trigger.CreatePropertyTrigger(
						plot.Table,
						BoxPlotStatisticsTable.PropertyNames.SortMeasure,
						BoxPlotStatisticsTable.PropertyNames.SortMode),
					Trigger.CreatePropertyTrigger(
						plot.Table.Measures,
						DocumentNodeListBase<string>.PropertyNames.Items)));
		}
		public override System.Collections.Generic.IList<string> Measures => plot.Table.Measures;
		public override Elteno.Dxp.Application.Visuals.BoxPlotSortMode SortMode
		{
			get => plot.Table.SortMode;
			set
			{
				plot.Table.SortMode = value;
			}
		}
		public override string SortMeasure
		{
			get => plot.Table.SortMeasure;
			set
			{
				plot.Table.SortMeasure = value;
			}
		}
		public override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (eventManager != null)
				{
					// Disposing the event manager stops the table triggers from calling
					// OnUpdateControls after the page is gone.
					eventManager.Dispose();
					eventManager = null;
				}
				plot = null;
			}
		}
		/// <summary>
		/// Clearing and re-adding run inside one transaction, so the table gets one change for the
		/// whole new list rather than one per item.
		/// </summary>
		public override void UpdateMeasures(System.Collections.Generic.IList<string> measures)
		{
			plot.Table.Transactions.ExecuteTransaction(delegate
			{
				plot.Table.Measures.Clear();
				foreach (string measure in measures)
				{
					plot.Table.Measures.Add(measure);
				}
			});
		}
	}

	/// <summary>
	/// Holds the settings in memory and never raises UpdateControls, so edits are read back through
	/// its properties rather than pushed to the page.
	/// </summary>
	[DoNotUseOutsideAssemblyAttribute]
	internal sealed class PreferenceTablePropertyPageAdapter : StatisticsTablePropertyPageAdapter
	{
		private Elteno.Dxp.Application.Visuals.BoxPlotSortMode sortMode;
		private string sortMeasure;
		private System.Collections.Generic.IList<string> measures;

		public PreferenceTablePropertyPageAdapter(Elteno.Dxp.Application.Visuals.BoxPlotSortMode sortMode, string sortMeasure, System.Collections.Generic.IList<string> measures) : base ()
		{
			this.sortMode = sortMode;
			this.sortMeasure = sortMeasure;
			this.measures = measures;
		}
		public override System.Collections.Generic.IList<string> Measures => measures;
		public override Elteno.Dxp.Application.Visuals.BoxPlotSortMode SortMode
		{
			get => sortMode;
			set
			{
				sortMode = value;
			}
		}
		public override string SortMeasure
		{
			get => sortMeasure;
			set
			{
				sortMeasure = value;
			}
		}
		public override void Dispose(bool disposing)
		{
		}
		/// <summary>
		/// Replaces the stored list with the caller's list instead of copying items into the old
		/// one.
		/// </summary>
		public override void UpdateMeasures(System.Collections.Generic.IList<string> measures)
		{
			this.measures = measures;
		}
	}
}
