using System;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.InformationDesigner
{
	/// <summary>
	/// Asks how default data model elements are created from data source items: the description
	/// and keywords they get, and what happens when a name is already taken.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DefaultModelCreationOptionsDialog : Form
	{
		private readonly TextBox descriptionTextBox = new TextBox();
		private readonly TextBox keywordsTextBox = new TextBox();
		private readonly ComboBox conflictStrategyComboBox = new ComboBox();
		private readonly Button okButton = new Button();
		private readonly Button cancelButton = new Button();

		/// <summary>
		/// Creates the dialog; a taken name gets a unique name by default.
		/// </summary>
		public DefaultModelCreationOptionsDialog()
		{
			InitializeComponent();
			foreach (NameConflictStrategy strategy in Enum.GetValues(typeof(NameConflictStrategy)))
			{
				conflictStrategyComboBox.Items.Add(strategy);
			}
			conflictStrategyComboBox.SelectedItem = NameConflictStrategy.CreateUniqueName;
		}

		/// <summary>
		/// Gets the description and keywords (entered separated by commas) the new elements get.
		/// </summary>
		public LibraryItemMetadataSettings Settings
		{
			get
			{
				var settings = new LibraryItemMetadataSettings();
				settings.Description = descriptionTextBox.Text;
				settings.SetKeywords(keywordsTextBox.Text.Split(',').Select(k => k.Trim()).Where(k => k.Length > 0).ToArray());
				return settings;
			}
		}

		/// <summary>
		/// Gets what is done when an element of the same name exists already.
		/// </summary>
		public NameConflictStrategy ConflictStrategy
		{
			get { return (NameConflictStrategy)conflictStrategyComboBox.SelectedItem; }
		}

		private void InitializeComponent()
		{
			SuspendLayout();

			var layout = new TableLayoutPanel();
			layout.ColumnCount = 2;
			layout.RowCount = 3;
			layout.Location = new System.Drawing.Point(12, 12);
			layout.Size = new System.Drawing.Size(360, 100);
			layout.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			AddRow(layout, 0, "Description:", descriptionTextBox);
			AddRow(layout, 1, "Keywords:", keywordsTextBox);
			AddRow(layout, 2, "If the name exists:", conflictStrategyComboBox);
			conflictStrategyComboBox.DropDownStyle = ComboBoxStyle.DropDownList;

			okButton.Text = "OK";
			okButton.DialogResult = DialogResult.OK;
			okButton.Location = new System.Drawing.Point(216, 122);
			okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

			cancelButton.Text = "Cancel";
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.Location = new System.Drawing.Point(297, 122);
			cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

			Text = "Default Model Creation Options";
			ClientSize = new System.Drawing.Size(384, 157);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			AcceptButton = okButton;
			CancelButton = cancelButton;
			Controls.AddRange(new Control[] { layout, okButton, cancelButton });

			ResumeLayout(false);
		}

		private static void AddRow(TableLayoutPanel layout, int row, string label, Control control)
		{
			layout.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left }, 0, row);
			control.Dock = DockStyle.Fill;
			layout.Controls.Add(control, 1, row);
		}
	}
}
