using System;
using System.Windows.Forms;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Application.UserPreferences
{
	/// <summary>
	/// Lists the default value renderers, one row a content type with the renderer chosen for it,
	/// and lets the user remove rows. Edits the collection it is given in place; callers hand it a
	/// copy and keep it only on OK. Written from its callers, without a designer file.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ValueRenderersDialog : Form
	{
		private readonly ValueRendererPreferenceCollection preferences;
		private readonly ListView renderersListView;
		private readonly Button removeButton;

		public ValueRenderersDialog(ValueRendererPreferenceCollection preferences)
		{
			this.preferences = preferences;

			Text = "Default Value Renderers";
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;
			MinimizeBox = false;
			MaximizeBox = false;
			ClientSize = new System.Drawing.Size(420, 300);

			renderersListView = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false };
			renderersListView.Columns.Add("Content type", 200);
			renderersListView.Columns.Add("Renderer", 200);
			renderersListView.SelectedIndexChanged += (sender, e) => removeButton.Enabled = renderersListView.SelectedItems.Count > 0;

			removeButton = new Button { Text = "Remove", Enabled = false };
			removeButton.Click += RemoveButtonClick;
			var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK };
			var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			var buttonPanel = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
			buttonPanel.Controls.Add(cancelButton);
			buttonPanel.Controls.Add(okButton);
			buttonPanel.Controls.Add(removeButton);

			Controls.Add(renderersListView);
			Controls.Add(buttonPanel);
			AcceptButton = okButton;
			CancelButton = cancelButton;

			FillList();
		}

		private void FillList()
		{
			renderersListView.Items.Clear();
			foreach (ValueRendererPreference preference in preferences)
			{
				var item = new ListViewItem(new[] { preference.ContentType, Convert.ToString(preference.TypeIdentifier) }) { Tag = preference };
				renderersListView.Items.Add(item);
			}
		}

		private void RemoveButtonClick(object sender, EventArgs e)
		{
			foreach (ListViewItem item in renderersListView.SelectedItems)
			{
				preferences.Remove((ValueRendererPreference)item.Tag);
			}
			FillList();
		}
	}
}
