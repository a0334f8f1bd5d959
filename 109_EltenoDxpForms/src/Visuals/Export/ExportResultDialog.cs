/*
 * Saves a batch ExportResult into a folder the user picks, listing each part's relative path and
 * media type in a read-only grid. The folder text starts at the last folder picked with Browse
 * during this process, or at the personal folder. Save stays enabled only while the text names an
 * existing directory. Saving writes the result, optionally opens the folder, and closes with OK.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Export
{
	/// <summary>
	/// The ExportResultDialog class creates a dialog showing information about the result of a batch export.
	/// </summary>
	[DoNotUseOutsideAssemblyAttribute]
	internal class ExportResultDialog : Form
	{
		/// <summary>
		/// Static, so it is shared by every instance; only Browse updates it, not typing in the
		/// text box.
		/// </summary>
		private static string lastUsedFolderPath;
		private readonly ExportResult result;
		private IContainer components;
		private Button cancelButton;
		private Button saveButton;
		private Button helpButton;
		private DataGridView contentsGridView;
		private FolderBrowserDialog folderBrowserDialog1;
		private Label label1;
		private TextBox pathTextBox;
		private Button browseButton;
		private DataGridViewTextBoxColumn pathColumn;
		private DataGridViewTextBoxColumn contentTypeColumn;
		private Label label2;
		private CheckBox openFolderCheckBox;

		/// <summary>
		/// Initializes a new instance of the <see cref="ExportResultDialog"/> class.
		/// </summary>
		public ExportResultDialog(ExportResult result)
			: this()
		{
			this.result = result;

			// The TextChanged handler is already attached by InitializeComponent, so this
			// assignment also sets Save's enabled state.
			pathTextBox.Text = lastUsedFolderPath ?? Environment.GetFolderPath(Environment.SpecialFolder.Personal);

			foreach (var part in result)
			{
				// Each part of the result becomes one row.
				contentsGridView.Rows.Add(new object[] {part.RelativePath, part.ContentType.MediaType});
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ExportResultDialog"/> class.
		/// </summary>
		private ExportResultDialog()
		{
			InitializeComponent();
		}

		#region Event Handlers
		/// <summary>
		/// Apply directory selected by user
		/// </summary>
		private void BrowseButtonClick(object sender, EventArgs e)
		{
			folderBrowserDialog1.SelectedPath = pathTextBox.Text;

			if (folderBrowserDialog1.ShowDialog(this) == DialogResult.OK)
			{
				var folderPath = folderBrowserDialog1.SelectedPath;
				pathTextBox.Text = folderPath;
				lastUsedFolderPath = folderPath;
			}
		}

		private void CancelButtonClick(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}

		/// <summary>
		/// Enables saving only when the entered folder exists.
		/// </summary>
		private void PathTextBoxTextChanged(object sender, EventArgs e)
		{
			// Runs on every keystroke; a half-typed path disables Save until the text matches an
			// existing folder.
			saveButton.Enabled = Directory.Exists(pathTextBox.Text);
		}

		private void SaveButtonClick(object sender, EventArgs e)
		{
			var folderPath = pathTextBox.Text;

			// The path is taken as typed; if Save throws, the folder is not opened and the dialog
			// stays open.
			result.Save(folderPath);

			if (openFolderCheckBox.Checked == true)
			{
				// Opens the folder through the shell's default handler.
				Process.Start(
					new ProcessStartInfo
					{
						FileName = folderPath,
						UseShellExecute = true,
						Verb = "open"
					});
			}

			DialogResult = DialogResult.OK;
			Close();
		}
		#endregion

		/// <summary>
		/// Releases the unmanaged resources used by the Control and its child controls and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			var resources = new ComponentResourceManager(typeof(ExportResultDialog));
			cancelButton = new Button();
			saveButton = new Button();
			helpButton = new Button();
			contentsGridView = new DataGridView();
			pathColumn = new DataGridViewTextBoxColumn();
			contentTypeColumn = new DataGridViewTextBoxColumn();
			folderBrowserDialog1 = new FolderBrowserDialog();
			label1 = new Label();
			pathTextBox = new TextBox();
			browseButton = new Button();
			label2 = new Label();
			openFolderCheckBox = new CheckBox();
			((ISupportInitialize) contentsGridView).BeginInit();
			SuspendLayout();
			// 
			// cancelButton
			// 
			resources.ApplyResources(cancelButton, "cancelButton");
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.Name = "cancelButton";
			cancelButton.UseVisualStyleBackColor = true;
			cancelButton.Click += CancelButtonClick;
			// 
			// saveButton
			// 
			resources.ApplyResources(saveButton, "saveButton");
			saveButton.DialogResult = DialogResult.OK;
			saveButton.Name = "saveButton";
			saveButton.UseVisualStyleBackColor = true;
			saveButton.Click += SaveButtonClick;
			// 
			// helpButton
			// 
			resources.ApplyResources(helpButton, "helpButton");
			helpButton.Name = "helpButton";
			helpButton.UseVisualStyleBackColor = true;
			// 
			// contentsGridView
			// 
			contentsGridView.AllowUserToAddRows = false;
			contentsGridView.AllowUserToDeleteRows = false;
			resources.ApplyResources(contentsGridView, "contentsGridView");
			contentsGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			contentsGridView.Columns.AddRange(new DataGridViewColumn[] {pathColumn, contentTypeColumn});
			contentsGridView.Name = "contentsGridView";
			contentsGridView.ReadOnly = true;
			contentsGridView.StandardTab = true;
			// 
			// pathColumn
			// 
			pathColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			resources.ApplyResources(pathColumn, "pathColumn");
			pathColumn.Name = "pathColumn";
			pathColumn.ReadOnly = true;
			// 
			// contentTypeColumn
			// 
			resources.ApplyResources(contentTypeColumn, "contentTypeColumn");
			contentTypeColumn.Name = "contentTypeColumn";
			contentTypeColumn.ReadOnly = true;
			// 
			// label1
			// 
			resources.ApplyResources(label1, "label1");
			label1.Name = "label1";
			// 
			// pathTextBox
			// 
			resources.ApplyResources(pathTextBox, "pathTextBox");
			pathTextBox.Name = "pathTextBox";
			pathTextBox.TextChanged += PathTextBoxTextChanged;
			// 
			// browseButton
			// 
			resources.ApplyResources(browseButton, "browseButton");
			browseButton.Name = "browseButton";
			browseButton.UseVisualStyleBackColor = true;
			browseButton.Click += BrowseButtonClick;
			// 
			// label2
			// 
			resources.ApplyResources(label2, "label2");
			label2.Name = "label2";
			// 
			// openFolderCheckBox
			// 
			resources.ApplyResources(openFolderCheckBox, "openFolderCheckBox");
			openFolderCheckBox.Checked = true;
			openFolderCheckBox.CheckState = CheckState.Checked;
			openFolderCheckBox.Name = "openFolderCheckBox";
			openFolderCheckBox.UseVisualStyleBackColor = true;
			// 
			// ExportResultDialog
			// 
			AcceptButton = saveButton;
			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = cancelButton;
			Controls.Add(openFolderCheckBox);
			Controls.Add(label2);
			Controls.Add(browseButton);
			Controls.Add(pathTextBox);
			Controls.Add(label1);
			Controls.Add(contentsGridView);
			Controls.Add(helpButton);
			Controls.Add(saveButton);
			Controls.Add(cancelButton);
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "ExportResultDialog";
			ShowIcon = false;
			ShowInTaskbar = false;
			SizeGripStyle = SizeGripStyle.Hide;
			((ISupportInitialize) contentsGridView).EndInit();
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
