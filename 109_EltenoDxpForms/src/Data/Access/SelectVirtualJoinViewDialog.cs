/*
 * A code-built dialog that lists a connection's views and lets the user pick one. The list holds
 * the view objects themselves, and a Format handler shows each view by its name. The model's
 * current pick, or otherwise the first view, is preselected. OK is enabled only while an item is
 * selected. OK's Click handler copies the selected view back into the model.
 */
using System;
using System.Linq;
using System.Windows.Forms;

using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.Access
{
	/// <summary>
	/// Lets the user pick the one view of a connection that is added when the destination takes a
	/// single table; the pick is written to <see cref="SelectSingleVirtualJoinView.SelectedView"/>
	/// on OK.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class SelectVirtualJoinViewDialog : Form
	{
		private readonly SelectSingleVirtualJoinView model;
		private readonly Label viewsLabel = new Label();
		private readonly ListBox viewsListBox = new ListBox();
		private readonly Button okButton = new Button();
		private readonly Button cancelButton = new Button();

		/// <summary>
		/// Creates the dialog listing the model's views by name, the model's current pick selected.
		/// </summary>
		public SelectVirtualJoinViewDialog(SelectSingleVirtualJoinView model)
		{
			Robustness.ValidateArgumentNotNull("model", model);
			this.model = model;
			InitializeComponent();
			// The views are added as objects, not as names, so the selected item can be cast
			// straight back to a VirtualJoinView.
			viewsListBox.Items.AddRange(model.VirtualJoinViews.Cast<object>().ToArray());
			if (model.SelectedView != null)
			{
				viewsListBox.SelectedItem = model.SelectedView;
			}
			else if (viewsListBox.Items.Count > 0)
			{
				// When the model has no pick, the first view is preselected. An empty list leaves
				// nothing selected, so OK stays disabled.
				viewsListBox.SelectedIndex = 0;
			}
			// This sets OK's initial state. After this, the SelectedIndexChanged handler keeps OK
			// in step with the selection.
			okButton.Enabled = viewsListBox.SelectedItem != null;
		}

		private void OkButtonClick(object sender, EventArgs e)
		{
			// OK can only be clicked while an item is selected, so the value written here is one
			// of the listed views.
			model.SelectedView = (VirtualJoinView)viewsListBox.SelectedItem;
		}

		private static void ViewsListBoxFormat(object sender, ListControlConvertEventArgs e)
		{
			// Items that are not views keep the list box's default text.
			var view = e.ListItem as VirtualJoinView;
			if (view != null)
			{
				e.Value = view.Name;
			}
		}

		private void InitializeComponent()
		{
			SuspendLayout();

			viewsLabel.Text = "Select the view to add:";
			viewsLabel.AutoSize = true;
			viewsLabel.Location = new System.Drawing.Point(12, 12);

			viewsListBox.Location = new System.Drawing.Point(12, 32);
			viewsListBox.Size = new System.Drawing.Size(360, 200);
			viewsListBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			viewsListBox.FormattingEnabled = true;
			viewsListBox.Format += ViewsListBoxFormat;
			viewsListBox.SelectedIndexChanged += (sender, e) => okButton.Enabled = viewsListBox.SelectedItem != null;

			okButton.Text = "OK";
			okButton.DialogResult = DialogResult.OK;
			okButton.Location = new System.Drawing.Point(216, 242);
			okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			okButton.Click += OkButtonClick;

			cancelButton.Text = "Cancel";
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.Location = new System.Drawing.Point(297, 242);
			cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

			Text = "Select View";
			ClientSize = new System.Drawing.Size(384, 277);
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			AcceptButton = okButton;
			CancelButton = cancelButton;
			Controls.AddRange(new Control[] { viewsLabel, viewsListBox, okButton, cancelButton });

			ResumeLayout(false);
			PerformLayout();
		}
	}
}
