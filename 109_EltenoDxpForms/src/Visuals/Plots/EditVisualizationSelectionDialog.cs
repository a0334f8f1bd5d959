using System;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// Dialog that edits a subset of a visualization limited by a marking or a filtering scheme:
	/// its name, the selection it uses and whether the complement of that selection is shown. OK
	/// writes all three; Cancel changes nothing.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class EditVisualizationSelectionDialog : Form
	{
		private readonly DataManager dataManager;
		private readonly DataSelectionVisualizationSubset subset;
		private readonly bool isEdit;
		private readonly TextBox nameTextBox;
		private readonly ComboBox selectionComboBox;
		private readonly CheckBox complementCheckBox;
		private readonly Button okButton;

		/// <summary>
		/// Initializes a new instance of the <see cref="EditVisualizationSelectionDialog"/> class.
		/// </summary>
		/// <param name="dataManager">The data manager whose markings and filterings are offered.</param>
		/// <param name="subset">The subset to edit.</param>
		/// <param name="isEdit">True when an existing subset is edited, false when a new one is set up.</param>
		public EditVisualizationSelectionDialog(DataManager dataManager, DataSelectionVisualizationSubset subset, bool isEdit)
		{
			Robustness.ValidateArgumentNotNull("dataManager", dataManager);
			Robustness.ValidateArgumentNotNull("subset", subset);
			this.dataManager = dataManager;
			this.subset = subset;
			this.isEdit = isEdit;

			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.AutoSize = true;
			this.AutoSizeMode = AutoSizeMode.GrowAndShrink;

			var layout = new TableLayoutPanel { ColumnCount = 3, RowCount = 4, AutoSize = true, Padding = new Padding(8) };
			layout.Controls.Add(new Label { Text = "Name:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
			this.nameTextBox = new TextBox { Width = 260 };
			layout.Controls.Add(this.nameTextBox, 1, 0);
			layout.SetColumnSpan(this.nameTextBox, 2);
			layout.Controls.Add(new Label { Text = "Selection:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 1);
			this.selectionComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 260, DisplayMember = "Name" };
			this.selectionComboBox.SelectedIndexChanged += (sender, e) => this.okButton.Enabled = this.selectionComboBox.SelectedItem != null;
			layout.Controls.Add(this.selectionComboBox, 1, 1);
			layout.SetColumnSpan(this.selectionComboBox, 2);
			this.complementCheckBox = new CheckBox { Text = "Show the rows not in the selection", AutoSize = true };
			layout.Controls.Add(this.complementCheckBox, 1, 2);
			layout.SetColumnSpan(this.complementCheckBox, 2);
			this.okButton = new Button { Text = "OK" };
			this.okButton.Click += this.OkButtonClick;
			var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			layout.Controls.Add(this.okButton, 1, 3);
			layout.Controls.Add(cancelButton, 2, 3);
			this.Controls.Add(layout);
			this.AcceptButton = this.okButton;
			this.CancelButton = cancelButton;
		}

		/// <summary>
		/// Fills the controls from the subset: the markings, then the filtering schemes, with the
		/// subset's own selection chosen.
		/// </summary>
		public void Init()
		{
			this.Text = this.isEdit ? this.subset.DisplayName : string.Empty;
			this.nameTextBox.Text = this.subset.ManualDisplayName ?? string.Empty;
			this.selectionComboBox.Items.Clear();
			foreach (DataMarkingSelection marking in this.dataManager.Markings)
			{
				this.selectionComboBox.Items.Add(marking);
			}
			foreach (DataFilteringSelection filtering in this.dataManager.Filterings)
			{
				this.selectionComboBox.Items.Add(filtering);
			}
			this.selectionComboBox.SelectedItem = this.subset.SelectionReference;
			this.okButton.Enabled = this.selectionComboBox.SelectedItem != null;
			this.complementCheckBox.Checked = this.subset.ShowComplement;
		}

		private void OkButtonClick(object sender, EventArgs e)
		{
			this.subset.ManualDisplayName = this.nameTextBox.Text.Trim();
			this.subset.SelectionReference = (DataSelection)this.selectionComboBox.SelectedItem;
			this.subset.ShowComplement = this.complementCheckBox.Checked;
			this.DialogResult = DialogResult.OK;
			this.Close();
		}
	}
}
