/*
 * Modal dialog that asks for the name of the table a heat map dendrogram is exported to. The
 * constructor fills the text box with a default name that HeatMap.TruncateTitle builds from a row
 * or column resource string and the owning heat map's title. When no owner is found, the default
 * heat map title is used instead. Each text change validates the trimmed name, enabling OK and
 * clearing the error only when it passes. TableName exposes that trimmed text.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// Export heat map dendrogram dialog.
	/// </summary>
    [DoNotUseOutsideAssembly]
    internal class HeatMapExportDendrogramDialog : Form
	{
		/// <summary>
		/// Set only by the parameterised constructor. The parameterless constructor leaves it null.
		/// </summary>
		private Dendrogram dendrogram;
		private IContainer components;
		private Button helpButton;
		private Button cancelButton;
		private Button okButton;
		private DxpHelpProvider helpProvider1;
		private Label tableNameLabel;
		private TextBox tableNameTextBox;
		private ErrorProvider errorProvider1;

	    public HeatMapExportDendrogramDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Initializes an instance of <see cref="HeatMapExportDendrogramDialog"/>
		/// </summary>
		/// <param name="dendrogram">The dendrogram.</param>
		public HeatMapExportDendrogramDialog(Dendrogram dendrogram)
		{
            Robustness.ValidateArgumentNotNull("dendrogram", dendrogram);

			this.dendrogram = dendrogram;
		    InitializeComponent();
            // Null when the dendrogram has no HeatMap ancestor, which selects the default-title
            // branch below.
            HeatMap owner = this.dendrogram.Context.GetAncestor<HeatMap>();
            string defaultTableName;
            // A horizontal tree gets the column table name resource, and any other orientation
            // gets the row one.
            if (this.dendrogram.Orientation == Elteno.Dxp.Application.Layout.Orientation.Horizontal)
            {
                defaultTableName =
                    owner != null ? HeatMap.TruncateTitle(Elteno.Dxp.Application.Properties.Resources.HeatMapClusteringExportColumnTableName, owner.Title)
                    : HeatMap.TruncateTitle(Elteno.Dxp.Application.Properties.Resources.HeatMapClusteringExportColumnTableName, Elteno.Dxp.Application.Properties.Resources.HeatMapDefaultTitle);
            }
            else
            {
                defaultTableName = owner != null
                    ? HeatMap.TruncateTitle(Elteno.Dxp.Application.Properties.Resources.HeatMapClusteringExportRowTableName, owner.Title)
                    : HeatMap.TruncateTitle(Elteno.Dxp.Application.Properties.Resources.HeatMapClusteringExportRowTableName, Elteno.Dxp.Application.Properties.Resources.HeatMapDefaultTitle);
            }

            // When this differs from the current text, TextChanged fires, so the default name is
            // validated and the OK state is set before the dialog is shown.
            this.tableNameTextBox.Text = defaultTableName;
		}

		/// <summary>
		/// Gets the name of the table the data should be exported to.
		/// </summary>
		public string TableName
		{
			get
			{
				// Leading and trailing spaces are dropped before validation and export. For
				// example, "  Tree  " becomes "Tree".
				return this.tableNameTextBox.Text.Trim();
			}
		}

		/// <summary>
		/// Returns true only when NameString accepts the trimmed name and it has at most 1000
		/// characters. A valid name of 1001 characters fails.
		/// </summary>
		private bool CheckTableNameValidity()
		{
			var tableName = TableName;
			if (!NameString.IsValidName(tableName))
			{
				return false;
			}

			if (tableName.Length > 1000)
			{
				// Name is valid apart from being too long
				return false;
			}

			return true;
		}
		#region EventHandlers

		private void HelpButton_Click(object sender, EventArgs e)
		{
			Help.ShowHelp(this, this.helpProvider1.HelpNamespace, HelpNavigator.TopicId, this.helpProvider1.GetHelpKeyword(this));
		}

		private void TableNameTextBox_TextChanged(object sender, EventArgs e)
		{
			if (CheckTableNameValidity())
			{
				this.okButton.Enabled = true;
				this.errorProvider1.SetError(this.tableNameTextBox, String.Empty);
			}
			else
			{
				this.okButton.Enabled = false;
				// The same error text is shown for every failure, including a name that is only
				// too long.
				this.errorProvider1.SetError(this.tableNameTextBox, Forms.Properties.Resources.InsertDataTableWizardDataTableNameIsEmpty);
			}
		}
		#endregion

		#region Overridden methods
		/// <summary>
		/// Disposes managed and unmanaged resources.
		/// </summary>
		/// <param name="disposing"> true uninitializes managed resources, false does not. </param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}

			base.Dispose(disposing);
		}
		#endregion

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HeatMapExportDendrogramDialog));
			this.helpButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.tableNameLabel = new System.Windows.Forms.Label();
			this.tableNameTextBox = new System.Windows.Forms.TextBox();
			this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
			this.helpProvider1 = new DxpHelpProvider();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
			this.SuspendLayout();
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpProvider1.SetHelpKeyword(this.helpButton, resources.GetString("helpButton.HelpKeyword"));
			this.helpProvider1.SetHelpNavigator(this.helpButton, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("helpButton.HelpNavigator"))));
			this.helpButton.Name = "helpButton";
			this.helpProvider1.SetShowHelp(this.helpButton, ((bool)(resources.GetObject("helpButton.ShowHelp"))));
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new System.EventHandler(this.HelpButton_Click);
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.helpProvider1.SetHelpKeyword(this.cancelButton, resources.GetString("cancelButton.HelpKeyword"));
			this.helpProvider1.SetHelpNavigator(this.cancelButton, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("cancelButton.HelpNavigator"))));
			this.cancelButton.Name = "cancelButton";
			this.helpProvider1.SetShowHelp(this.cancelButton, ((bool)(resources.GetObject("cancelButton.ShowHelp"))));
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.helpProvider1.SetHelpKeyword(this.okButton, resources.GetString("okButton.HelpKeyword"));
			this.helpProvider1.SetHelpNavigator(this.okButton, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("okButton.HelpNavigator"))));
			this.okButton.Name = "okButton";
			this.helpProvider1.SetShowHelp(this.okButton, ((bool)(resources.GetObject("okButton.ShowHelp"))));
			this.okButton.UseVisualStyleBackColor = true;
			// 
			// tableNameLabel
			// 
			resources.ApplyResources(this.tableNameLabel, "tableNameLabel");
			this.helpProvider1.SetHelpKeyword(this.tableNameLabel, resources.GetString("tableNameLabel.HelpKeyword"));
			this.helpProvider1.SetHelpNavigator(this.tableNameLabel, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("tableNameLabel.HelpNavigator"))));
			this.tableNameLabel.Name = "tableNameLabel";
			this.helpProvider1.SetShowHelp(this.tableNameLabel, ((bool)(resources.GetObject("tableNameLabel.ShowHelp"))));
			// 
			// tableNameTextBox
			// 
			resources.ApplyResources(this.tableNameTextBox, "tableNameTextBox");
			this.helpProvider1.SetHelpKeyword(this.tableNameTextBox, resources.GetString("tableNameTextBox.HelpKeyword"));
			this.helpProvider1.SetHelpNavigator(this.tableNameTextBox, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("tableNameTextBox.HelpNavigator"))));
			this.tableNameTextBox.Name = "tableNameTextBox";
			this.helpProvider1.SetShowHelp(this.tableNameTextBox, ((bool)(resources.GetObject("tableNameTextBox.ShowHelp"))));
			this.tableNameTextBox.TextChanged += new System.EventHandler(this.TableNameTextBox_TextChanged);
			// 
			// errorProvider1
			// 
			this.errorProvider1.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
			this.errorProvider1.ContainerControl = this;
			// 
			// helpProvider1
			// 
			resources.ApplyResources(this.helpProvider1, "helpProvider1");
			// 
			// HeatMapExportDendrogramDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.tableNameTextBox);
			this.Controls.Add(this.tableNameLabel);
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.helpProvider1.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider1.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "HeatMapExportDendrogramDialog";
			this.helpProvider1.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
