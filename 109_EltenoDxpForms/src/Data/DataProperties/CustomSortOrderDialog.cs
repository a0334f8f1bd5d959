/*
 * Lets the user reorder a column's values by hand in a multi-select list box, then hands the
 * result back through SortOrder. The constructor fills the list from the caller's order and hooks
 * Application.Idle, which enables each move button only when that move is possible; FormClosed
 * unhooks it. The single-step moves rebuild the list through ShiftSelection, the first/last moves
 * split it into selected and unselected groups, and both then restore the selection. Reset shows a
 * copy of the original order sorted by the supplied comparer, and clicking OK copies the list box
 * into SortOrder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Data.Transformations.Common;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.DataProperties
{
	/// <summary>
	/// Custom sort order dialog.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class CustomSortOrderDialog : Form
	{
		/// <summary>
		/// Directions for how the items in the sort order list will be shifted when moving the
		/// selected items.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal enum ShiftDirection
		{
			/// <summary>
			/// Moves the items in the sort order up.
			/// </summary>
			Up,

			/// <summary>
			/// Moves the items in the sort order down.
			/// </summary>
			Down
		}

		/// <summary>
		/// The caller's list; it is read to fill the list box and copied on the first reset, but
		/// this class never writes to it.
		/// </summary>
		private IList<string> currentSortOrder;
		private IComparer defaultComparer;
		/// <summary>
		/// Sorted copy of currentSortOrder, built on the first reset and reused by every later
		/// reset.
		/// </summary>
		private string[] defaultSort;
		/// <summary>
		/// Result exposed by SortOrder; it stays an empty list unless OK is clicked, so a cancelled
		/// dialog reports no order.
		/// </summary>
		private IList<string> sortOrder;

		private IContainer components;
		private Button cancelButton;
		private Button okButton;
		private Button helpButton;
		private HelpProvider helpProvider;
		private ErrorProvider errorProvider;
		private Label valueOrderLabel;
		private Button resetButton;
		private Button reverseButton;
		private Button moveLastButton;
		private Button moveFirstButton;
		private Button moveDownButton;
		private Button moveUpButton;
		private ToolTipListBox sortOrderListBox;

		#region [Construction]

		/// <summary>
		/// Initializes a new instance of the CustomSortOrderDialog class.
		/// </summary>
		private CustomSortOrderDialog()
		{
			// Builds every control; the public constructor chains here before it touches any of
			// them.
			InitializeComponent();
		}

		/// <summary>
		/// Initializes a new instance of the CustomSortOrderDialog class.
		/// </summary>
		/// <param name="columnName">The name of the column displaying the current sort order is for.</param>
		/// <param name="currentSortOrder">The sort order to be displayed.</param>
		/// <param name="defaultComparer">The comparer to use when resetting the sort order.</param>
		public CustomSortOrderDialog(string columnName, IList<string> currentSortOrder, IComparer defaultComparer)
			: this()
		{
			Robustness.ValidateArgumentNotNull("defaultComparer", defaultComparer);
			Robustness.ValidateArgumentNotNull("currentSortOrder", currentSortOrder);

			Text = Localization.Format(Resources.CustomSortOrderDialog_Title, columnName);

			this.currentSortOrder = currentSortOrder;
			this.defaultComparer = defaultComparer;
			sortOrder = new List<string>();

			// BeginUpdate and EndUpdate stop the list box repainting on each Add while it is
			// refilled.
			sortOrderListBox.BeginUpdate();

			sortOrderListBox.Items.Clear();
			foreach (string item in this.currentSortOrder)
			{
				sortOrderListBox.Items.Add(item);
			}

			sortOrderListBox.EndUpdate();

			// Application.Idle is a static event, so this subscription keeps the dialog referenced
			// and its handler running until FormClosed removes it.
			System.Windows.Forms.Application.Idle += Application_Idle;
		}

		#endregion [Construction]

		#region [Event Handlers]

		private void Application_Idle(object sender, EventArgs e)
		{
			// Runs whenever the message loop goes idle. Up needs a selection without the top row;
			// with rows {0,2} selected, Up and First are disabled because row 0 cannot go higher.
			moveUpButton.Enabled = sortOrderListBox.SelectedIndices.Count > 0
				&& !sortOrderListBox.SelectedIndices.Contains(0);
			// Down mirrors Up: it needs a selection that leaves out the last row, and Last follows
			// the same rule.
			moveDownButton.Enabled = sortOrderListBox.SelectedIndices.Count > 0
				&& !sortOrderListBox.SelectedIndices.Contains(sortOrderListBox.Items.Count - 1);
			moveFirstButton.Enabled = moveUpButton.Enabled;
			moveLastButton.Enabled = moveDownButton.Enabled;
		}

		private void helpButton_Click(object sender, EventArgs e)
		{
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this),
				helpProvider.GetHelpKeyword(this));
		}

		private void moveUpButton_Click(object sender, EventArgs e)
		{
			// The indices are copied first because clearing Items below also clears the selection.
			var selectedIndices = new List<int>();
			foreach (int index in sortOrderListBox.SelectedIndices)
			{
				selectedIndices.Add(index);
			}

			IList<object> newListItems = new List<object>();

			// A selection that includes row 0 leaves the list unchanged.
			if (!selectedIndices.Contains(0))
			{
				foreach (object item in sortOrderListBox.Items)
				{
					newListItems.Add(item);
				}

				newListItems = ShiftSelection(newListItems, selectedIndices, ShiftDirection.Up);

				sortOrderListBox.BeginUpdate();

				sortOrderListBox.Items.Clear();

				foreach (object item in newListItems)
				{
					sortOrderListBox.Items.Add(item);
				}
				foreach (int index in selectedIndices)
				{
					// Every selected row moved up by exactly one, so index - 1 selects the same
					// items again.
					sortOrderListBox.SelectedIndices.Add(index - 1);
				}

				sortOrderListBox.EndUpdate();
			}
			sortOrderListBox.Invalidate();
		}

		private void moveDownButton_Click(object sender, EventArgs e)
		{
			var selectedIndices = new List<int>();
			foreach (int index in sortOrderListBox.SelectedIndices)
			{
				selectedIndices.Add(index);
			}

			// A selection that includes the last row leaves the list unchanged.
			if (!selectedIndices.Contains(sortOrderListBox.Items.Count - 1))
			{
				IList<object> newListItems = new List<object>();
				foreach (object item in sortOrderListBox.Items)
				{
					newListItems.Add(item);
				}

				newListItems = ShiftSelection(newListItems, selectedIndices, ShiftDirection.Down);

				sortOrderListBox.BeginUpdate();

				sortOrderListBox.Items.Clear();

				foreach (object item in newListItems)
				{
					sortOrderListBox.Items.Add(item);
				}
				foreach (int index in selectedIndices)
				{
					// Every selected row moved down by one, so index + 1 selects the same items
					// again.
					sortOrderListBox.SelectedIndices.Add(index + 1);
				}

				sortOrderListBox.EndUpdate();
			}
			sortOrderListBox.Invalidate();
		}

		private void moveFirstButton_Click(object sender, EventArgs e)
		{
			// The split keeps the relative order inside each group: [A,B,C,D] with B and D
			// selected becomes [B,D,A,C], with B and D still selected.
			var selectedItems = new List<object>();
			var unselectedItems = new List<object>();
			for (int i = 0; i < sortOrderListBox.Items.Count; i++)
			{
				if (sortOrderListBox.SelectedIndices.Contains(i))
				{
					selectedItems.Add(sortOrderListBox.Items[i]);
				}
				else
				{
					unselectedItems.Add(sortOrderListBox.Items[i]);
				}
			}

			// The selection is cleared before the rebuild and then set again item by item below.
			sortOrderListBox.SelectedIndices.Clear();

			sortOrderListBox.BeginUpdate();

			sortOrderListBox.Items.Clear();
			foreach (object item in selectedItems)
			{
				sortOrderListBox.Items.Add(item);
				sortOrderListBox.SelectedItems.Add(item);
			}
			foreach (object item in unselectedItems)
			{
				sortOrderListBox.Items.Add(item);
			}

			sortOrderListBox.EndUpdate();
			sortOrderListBox.Invalidate();
		}

		private void moveLastButton_Click(object sender, EventArgs e)
		{
			var unselectedItems = new List<object>();
			var selectedItems = new List<object>();
			for (int i = 0; i < sortOrderListBox.Items.Count; i++)
			{
				if (sortOrderListBox.SelectedIndices.Contains(i))
				{
					selectedItems.Add(sortOrderListBox.Items[i]);
				}
				else
				{
					unselectedItems.Add(sortOrderListBox.Items[i]);
				}
			}

			sortOrderListBox.SelectedIndices.Clear();

			sortOrderListBox.BeginUpdate();

			sortOrderListBox.Items.Clear();
			foreach (object item in unselectedItems)
			{
				sortOrderListBox.Items.Add(item);
			}
			// The same split with the groups swapped: [A,B,C,D] with B selected becomes [A,C,D,B].
			foreach (object item in selectedItems)
			{
				sortOrderListBox.Items.Add(item);
				sortOrderListBox.SelectedItems.Add(item);
			}

			sortOrderListBox.EndUpdate();
			sortOrderListBox.Invalidate();
		}

		private void reverseButton_Click(object sender, EventArgs e)
		{
			// The selection is cleared because its indices would point at different items after
			// the swap.
			sortOrderListBox.SelectedIndices.Clear();

			int count = sortOrderListBox.Items.Count;
			// Swaps mirror pairs in place; with 5 rows, count / 2 gives 2 swaps and row 2 stays in
			// the middle.
			for (int i = 0; i < count / 2; i++)
			{
				object first = sortOrderListBox.Items[i];
				object last = sortOrderListBox.Items[count - i - 1];
				sortOrderListBox.Items[i] = last;
				sortOrderListBox.Items[count - i - 1] = first;
			}
		}

		private void resetButton_Click(object sender, EventArgs e)
		{
			// The sorted copy is made only once, so later resets show currentSortOrder as it was
			// at the first reset, sorted with defaultComparer.
			if (defaultSort == null)
			{
				// Protect this.currentSortOrder from being modified outside this class.
				defaultSort = new string[currentSortOrder.Count];
				currentSortOrder.CopyTo(defaultSort, 0);
				Array.Sort(defaultSort, defaultComparer);
			}

			sortOrderListBox.BeginUpdate();

			sortOrderListBox.Items.Clear();
			foreach (string category in defaultSort)
			{
				sortOrderListBox.Items.Add(category);
			}

			sortOrderListBox.EndUpdate();
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			// okButton carries DialogResult.OK, so the form closes after this click; the list box
			// order is copied here as the result.
			sortOrder = new List<string>();
			foreach (string item in sortOrderListBox.Items)
			{
				sortOrder.Add(item);
			}
		}

		private void CustomSortOrderDialog_FormClosed(object sender, FormClosedEventArgs e)
		{
			// Detaches from the static Idle event so the closed dialog is no longer called or kept
			// alive by it.
			System.Windows.Forms.Application.Idle -= Application_Idle;
		}

		#endregion [Event Handlers]

		#region [Properties]

		/// <summary>
		/// Gets the sort order selected.
		/// </summary>
		/// <value>The sort order selected.</value>
		public IList<string> SortOrder
		{
			get { return sortOrder; }
		}

		#endregion [Properties]

		#region [Methods]

		/// <summary>
		/// Returns a new list in which each selected index moves one step in the given direction
		/// and the unselected items fill the gaps; the input list is left unchanged. A move that
		/// would push an item past either end returns an unchanged copy.
		/// </summary>
		internal static IList<object> ShiftSelection(IList<object> items, IList<int> selectedIdexes,
			ShiftDirection shiftSelectedDirection)
		{
			int shiftDelta;
			var shiftedList = new List<object>();
			var organizedMovedItems = new List<object>();

			foreach (object item in items)
			{
				shiftedList.Add(item);
			}

			// Collect the items that are moved, in the order of the selected indexes.
			foreach (int index in selectedIdexes)
			{
				organizedMovedItems.Add(items[index]);
			}

			int shiftCount = 0;
			if (shiftSelectedDirection == ShiftDirection.Down)
			{
				if (selectedIdexes.Contains(items.Count - 1))
				{
					return shiftedList;
				}

				shiftDelta = 1;
				// shiftCount counts the selected rows just passed, so each unselected row slides
				// up over them: for [A,B,C,D] with {1,2}, A goes to 0 and D to 3 - 2 = 1.
				for (var i = 0; i < items.Count; i += shiftDelta)
				{
					if (selectedIdexes.Contains(i))
					{
						shiftCount += shiftDelta;
					}
					if (!selectedIdexes.Contains(i))
					{
						shiftedList[i - shiftCount] = items[i];
						shiftCount = 0;
					}
				}
			}
			else
			{
				if (selectedIdexes.Contains(0))
				{
					return shiftedList;
				}

				shiftDelta = -1;
				// Walking from the end, shiftCount turns negative, so an unselected row above a
				// selected run slides down: for [A,B,C,D] with {2}, D goes to 3 and B to 1 + 1 =
				// 2.
				for (var i = items.Count - 1; i >= 0; i += shiftDelta)
				{
					if (selectedIdexes.Contains(i))
					{
						shiftCount += shiftDelta;
					}
					if (!selectedIdexes.Contains(i))
					{
						shiftedList[i - shiftCount] = items[i];
						shiftCount = 0;
					}
				}
			}

			// Replace the originally selected items in their new locations.
			int arrayCount = 0;
			foreach (int index in selectedIdexes)
			{
				// Each saved item lands at its own index plus shiftDelta, which completes the
				// examples as [A,D,B,C] and [A,C,B,D].
				shiftedList[index + shiftDelta] = organizedMovedItems[arrayCount];
				arrayCount++;
			}

			return shiftedList;
		}

		#endregion [Methods]

		#region [Designer]

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			// The components container owns the error provider, so disposing it releases that
			// provider too.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// MultiExtended selection lets the move handlers act on several rows at once, and
		/// AcceptButton and CancelButton map Enter and Escape to OK and Cancel.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(CustomSortOrderDialog));
			this.cancelButton = new Button();
			this.okButton = new Button();
			this.helpButton = new Button();
			this.helpProvider = new DxpHelpProvider();
			this.moveUpButton = new Button();
			this.moveDownButton = new Button();
			this.moveFirstButton = new Button();
			this.moveLastButton = new Button();
			this.reverseButton = new Button();
			this.resetButton = new Button();
			this.valueOrderLabel = new Label();
			this.sortOrderListBox = new ToolTipListBox();
			this.errorProvider = new ErrorProvider(this.components);
			((ISupportInitialize)this.errorProvider).BeginInit();
			this.SuspendLayout();
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = DialogResult.OK;
			this.okButton.Name = "okButton";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new EventHandler(this.okButton_Click);
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new EventHandler(this.helpButton_Click);
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// moveUpButton
			// 
			resources.ApplyResources(this.moveUpButton, "moveUpButton");
			this.moveUpButton.Name = "moveUpButton";
			this.moveUpButton.UseVisualStyleBackColor = true;
			this.moveUpButton.Click += new EventHandler(this.moveUpButton_Click);
			// 
			// moveDownButton
			// 
			resources.ApplyResources(this.moveDownButton, "moveDownButton");
			this.moveDownButton.Name = "moveDownButton";
			this.moveDownButton.UseVisualStyleBackColor = true;
			this.moveDownButton.Click += new EventHandler(this.moveDownButton_Click);
			// 
			// moveFirstButton
			// 
			resources.ApplyResources(this.moveFirstButton, "moveFirstButton");
			this.moveFirstButton.Name = "moveFirstButton";
			this.moveFirstButton.UseVisualStyleBackColor = true;
			this.moveFirstButton.Click += new EventHandler(this.moveFirstButton_Click);
			// 
			// moveLastButton
			// 
			resources.ApplyResources(this.moveLastButton, "moveLastButton");
			this.moveLastButton.Name = "moveLastButton";
			this.moveLastButton.UseVisualStyleBackColor = true;
			this.moveLastButton.Click += new EventHandler(this.moveLastButton_Click);
			// 
			// reverseButton
			// 
			resources.ApplyResources(this.reverseButton, "reverseButton");
			this.reverseButton.Name = "reverseButton";
			this.reverseButton.UseVisualStyleBackColor = true;
			this.reverseButton.Click += new EventHandler(this.reverseButton_Click);
			// 
			// resetButton
			// 
			resources.ApplyResources(this.resetButton, "resetButton");
			this.resetButton.Name = "resetButton";
			this.resetButton.UseVisualStyleBackColor = true;
			this.resetButton.Click += new EventHandler(this.resetButton_Click);
			// 
			// valueOrderLabel
			// 
			resources.ApplyResources(this.valueOrderLabel, "valueOrderLabel");
			this.valueOrderLabel.Name = "valueOrderLabel";
			// 
			// sortOrderListBox
			// 
			resources.ApplyResources(this.sortOrderListBox, "sortOrderListBox");
			this.sortOrderListBox.FormattingEnabled = true;
			this.sortOrderListBox.Name = "sortOrderListBox";
			this.sortOrderListBox.SelectionMode = SelectionMode.MultiExtended;
			// 
			// errorProvider
			// 
			this.errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
			this.errorProvider.ContainerControl = this;
			// 
			// CustomSortOrderDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.sortOrderListBox);
			this.Controls.Add(this.valueOrderLabel);
			this.Controls.Add(this.resetButton);
			this.Controls.Add(this.reverseButton);
			this.Controls.Add(this.moveLastButton);
			this.Controls.Add(this.moveFirstButton);
			this.Controls.Add(this.moveDownButton);
			this.Controls.Add(this.moveUpButton);
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CustomSortOrderDialog";
			this.helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.FormClosed += new FormClosedEventHandler(this.CustomSortOrderDialog_FormClosed);
			((ISupportInitialize)this.errorProvider).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion [Designer]
	}
}
