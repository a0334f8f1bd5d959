using System;
using System.Windows.Forms;
using Elteno.Dxp.Automation.Tasks.Tasks;
using Elteno.Dxp.Automation.Tasks.Tasks.Implementation;

namespace Elteno.Dxp.Automation.Tasks.Views.Dialogs
{
	/// <summary>
	/// Asks for the library path of a data source to transform. The path starts in the task's
	/// library folder; OK needs a path that no other transformation of the task already uses.
	/// </summary>
	internal class LibraryDsTransformAddDataSourceDialog : Form
	{
		private readonly LibraryDataSourcesTransformTask model;
		private readonly DataSourceTransformationSource editedSource;
		private readonly TextBox pathTextBox;
		private readonly Label errorLabel;
		private readonly Button okButton;

		/// <summary>
		/// Creates the dialog for a new data source.
		/// </summary>
		public LibraryDsTransformAddDataSourceDialog(LibraryDataSourcesTransformTask model, string libraryFolder)
			: this(null, model, libraryFolder)
		{
		}

		/// <summary>
		/// Creates the dialog for changing the path of <paramref name="source"/>.
		/// </summary>
		public LibraryDsTransformAddDataSourceDialog(DataSourceTransformationSource source, LibraryDataSourcesTransformTask model, string libraryFolder)
		{
			this.model = model;
			this.editedSource = source;

			Text = source == null ? "Add Data Source" : "Edit Data Source";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new System.Drawing.Size(460, 120);

			var pathLabel = new Label { Text = "Library path of the data source:", Left = 12, Top = 12, Width = 430 };
			pathTextBox = new TextBox { Left = 12, Top = 32, Width = 436, Name = "pathTextBox" };
			errorLabel = new Label { Left = 12, Top = 58, Width = 436, ForeColor = System.Drawing.Color.DarkRed, Name = "errorLabel" };
			okButton = new Button { Text = "OK", Left = 292, Top = 85, Width = 75, DialogResult = DialogResult.OK, Name = "okButton" };
			var cancelButton = new Button { Text = "Cancel", Left = 373, Top = 85, Width = 75, DialogResult = DialogResult.Cancel };
			Controls.AddRange(new Control[] { pathLabel, pathTextBox, errorLabel, okButton, cancelButton });
			AcceptButton = okButton;
			CancelButton = cancelButton;

			pathTextBox.TextChanged += (s, e) => Validate(pathTextBox.Text);
			pathTextBox.Text = source?.Path ?? (string.IsNullOrEmpty(libraryFolder) ? "/" : libraryFolder.TrimEnd('/') + "/");
			Validate(pathTextBox.Text);
		}

		/// <summary>
		/// The chosen data source.
		/// </summary>
		public DataSourceTransformationSource Result => new DataSourceTransformationSource { Path = pathTextBox.Text.Trim() };

		private void Validate(string path)
		{
			string error = null;
			string trimmed = path.Trim();
			if (trimmed.Length == 0 || trimmed.EndsWith("/", StringComparison.Ordinal))
			{
				error = "Give the path of a data source in the library.";
			}
			else
			{
				var candidate = new DataSourceTransformationSource { Path = trimmed };
				if (candidate != editedSource && model.GetTransformationWithSource(candidate) != null)
				{
					error = "The data source is already in the list.";
				}
			}

			errorLabel.Text = error ?? string.Empty;
			okButton.Enabled = error == null;
		}
	}
}
