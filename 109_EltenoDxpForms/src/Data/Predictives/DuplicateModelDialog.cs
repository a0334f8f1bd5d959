using System;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Predictives
{
	/// <summary>
	/// Asks for the name of the copy of a predictive model. OK is accepted only for a name that is
	/// not empty and that no data function of the document has (case ignored).
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DuplicateModelDialog : Form
	{
		private readonly Label nameLabel = new Label();
		private readonly TextBox nameTextBox = new TextBox();
		private readonly Button okButton = new Button();
		private readonly Button cancelButton = new Button();

		/// <summary>
		/// Creates the dialog.
		/// </summary>
		public DuplicateModelDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Gets or sets the document whose data function names the new name must not repeat.
		/// </summary>
		public Document Document { get; set; }

		/// <summary>
		/// Gets or sets the name of the new model, trimmed.
		/// </summary>
		public string NewModelName
		{
			get { return nameTextBox.Text.Trim(); }
			set { nameTextBox.Text = value; }
		}

		/// <summary>
		/// Shows the dialog modally; true when the user confirmed a valid name.
		/// </summary>
		public bool DisplayModal()
		{
			return ShowDialog(Parent) == DialogResult.OK;
		}

		private void OkButtonClick(object sender, EventArgs e)
		{
			string name = NewModelName;
			if (name.Length == 0)
			{
				MessageBox.Show(this, Resources.DuplicateModelDialog_InvalidModelName_Message, Resources.DuplicateModelDialog_InvalidModelName_Title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			if (Document != null)
			{
				foreach (DataFunction dataFunction in Document.Data.DataFunctions)
				{
					if (string.Equals(dataFunction.Name, name, StringComparison.CurrentCultureIgnoreCase))
					{
						MessageBox.Show(this, Resources.DuplicateModelDialog_DuplicateModelName_Message, Resources.DuplicateModelDialog_DuplicateModelName_Title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
						return;
					}
				}
			}

			DialogResult = DialogResult.OK;
		}

		private void InitializeComponent()
		{
			SuspendLayout();

			nameLabel.Text = "New model name:";
			nameLabel.AutoSize = true;
			nameLabel.Location = new System.Drawing.Point(12, 15);

			nameTextBox.Location = new System.Drawing.Point(12, 35);
			nameTextBox.Size = new System.Drawing.Size(360, 20);
			nameTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

			okButton.Text = "OK";
			okButton.Location = new System.Drawing.Point(216, 70);
			okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			okButton.Click += OkButtonClick;

			cancelButton.Text = "Cancel";
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.Location = new System.Drawing.Point(297, 70);
			cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

			Text = "Duplicate Model";
			ClientSize = new System.Drawing.Size(384, 105);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			AcceptButton = okButton;
			CancelButton = cancelButton;
			Controls.AddRange(new Control[] { nameLabel, nameTextBox, okButton, cancelButton });

			ResumeLayout(false);
			PerformLayout();
		}
	}
}
