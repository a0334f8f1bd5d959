/*
 * Lets the user reorder prompt definitions in a list view, using the up and down buttons or drag
 * and drop, and returns them in the new order. Each row keeps its prompt definition in Tag, so
 * PromptDefinitions just reads the rows from top to bottom. Both ways of moving set isUpdating
 * while rows shift, so the selection events raised along the way don't refresh the buttons; the
 * buttons are refreshed once at the end.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;


namespace Elteno.Dxp.Forms.Data.Access.Olap
{

	/// <summary>
	/// Dialog that allow the user to reorder the prompts.
	/// </summary>
	[DoNotUseOutsideAssembly]
	sealed partial class ReorderPromptsDialog : Form
	{

		/// <summary>
		/// True while rows are being moved in bulk; the selection handler skips updating the
		/// buttons then.
		/// </summary>
		private bool isUpdating;


		/// <summary>
		/// Initializes a new instance of the ReorderPromptsDialog class.
		/// </summary>
		/// <param name="promptDefinitions">The prompts to reorder.</param>
		public ReorderPromptsDialog(IEnumerable<MutablePromptDefinition> promptDefinitions) : this()
		{
			var items = from pd in promptDefinitions
						select new ListViewItem { Text = pd.DisplayName, Tag = pd };
			promptsListView.Items.AddRange(items.ToArray());

			if (promptsListView.Items.Count > 0)
			{
				// Selects the first row as a starting point; with no prompts nothing is selected.
				promptsListView.SelectedIndices.Add(0);
			}
		}


		private ReorderPromptsDialog()
		{
			InitializeComponent();
		}


		/// <summary>
		/// Gets all prompt definitions, in their new order.
		/// </summary>
		/// <value>A list of the prompt definitions.</value>
		public List<MutablePromptDefinition> PromptDefinitions
		{
			get
			{
				return (from item in promptsListView.Items.Cast<ListViewItem>()
						select (MutablePromptDefinition) item.Tag).ToList();
			}
		}


		private void PromptsListViewSelectedIndexChanged(object sender, EventArgs e)
		{
			if (!isUpdating)
			{
				UpdateUpDownButtons();
			}
		}


		private void UpdateUpDownButtons()
		{
			ListView.SelectedIndexCollection selectedIndices = promptsListView.SelectedIndices;
			// Up is disabled when nothing is selected or the first row is selected, and down
			// likewise for the last row, so index + delta in MoveUpDownButtonClick stays in range.
			moveUpButton.Enabled = selectedIndices.Count > 0 && !selectedIndices.Contains(0);
			moveDownButton.Enabled = selectedIndices.Count > 0 && !selectedIndices.Contains(promptsListView.Items.Count - 1);
		}


		private void MoveUpDownButtonClick(object sender, EventArgs e)
		{
			int delta = sender == moveUpButton ? -1 : +1;
			// Rows are moved starting from the side they move toward: ascending for up, descending
			// for down. Moving rows 1 and 2 down, row 2 goes to 3 first and then row 1 goes to 2;
			// in ascending order, row 1 would land on 2 and then be pushed on to 3.
			List<int> selectedIndices = (from x in promptsListView.SelectedIndices.Cast<int>()
										 orderby x * -delta
										 select x).ToList();

			promptsListView.SuspendLayout();
			isUpdating = true;

			foreach (int index in selectedIndices)
			{
				ListViewItem item = promptsListView.Items[index];
				promptsListView.Items.RemoveAt(index);
				promptsListView.Items.Insert(index + delta, item);
			}

			promptsListView.ResumeLayout();
			isUpdating = false;
			UpdateUpDownButtons();
		}


		private void PromptsListViewItemDrag(object sender, ItemDragEventArgs e)
		{
			// The selected index collection itself is the drag payload, and DragEnter accepts only
			// that type.
			promptsListView.DoDragDrop(promptsListView.SelectedIndices, DragDropEffects.Move);
		}


		private void PromptsListViewDragEnter(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(typeof (ListView.SelectedIndexCollection)))
			{
				e.Effect = e.AllowedEffect;
			}
		}


		private void PromptsListViewDragLeave(object sender, EventArgs e)
		{
			promptsListView.InsertionMark.Index = -1;
		}


		private void PromptsListViewDragOver(object sender, DragEventArgs e)
		{
			// Goes on only if DragEnter accepted the data, so other drags show no insertion mark.
			if (e.Effect == e.AllowedEffect)
			{
				Point clientPoint = promptsListView.PointToClient(new Point(e.X, e.Y));
				int targetIndex = promptsListView.InsertionMark.NearestIndex(clientPoint);

				if (targetIndex != -1)
				{
					Rectangle itemBounds = promptsListView.GetItemRect(targetIndex);
					// A pointer below the row's midpoint puts the mark after that row: with top 40
					// and height 20, y 55 is past 50.
					promptsListView.InsertionMark.AppearsAfterItem = (clientPoint.Y > itemBounds.Top + (itemBounds.Height / 2));
				}

				promptsListView.InsertionMark.Index = targetIndex;
			}
		}


		private void PromptsListViewDragDrop(object sender, DragEventArgs e)
		{
			int targetIndex = promptsListView.InsertionMark.Index;

			if (targetIndex != -1)
			{
				var selectedIndices = (ListView.SelectedIndexCollection) e.Data.GetData(typeof (ListView.SelectedIndexCollection));

				if (promptsListView.InsertionMark.AppearsAfterItem)
				{
					// A mark after row 3 means the rows are inserted at index 4.
					targetIndex++;
				}

				// Saves the scroll position and the focused row so they can be restored after the
				// move.
				int topIndex = promptsListView.TopItem.Index;
				ListViewItem focusedItem = promptsListView.FocusedItem;
				promptsListView.BeginUpdate();

				isUpdating = true;
				CollectionUtilities.MoveItems(promptsListView.Items, selectedIndices.Cast<int>(), targetIndex);

				promptsListView.TopItem = promptsListView.Items[topIndex];
				promptsListView.FocusedItem = focusedItem;
				promptsListView.EndUpdate();
				isUpdating = false;

				UpdateUpDownButtons();
				// Setting the index to -1 hides the insertion mark.
				promptsListView.InsertionMark.Index = -1;
			}
		}
	}
}
