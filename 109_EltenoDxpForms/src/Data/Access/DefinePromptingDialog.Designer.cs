using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Components;


namespace Elteno.Dxp.Forms.Data.Access
{
	internal partial class DefinePromptingDialog
	{
		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			var resources = new System.ComponentModel.ComponentResourceManager(typeof(DefinePromptingDialog));
			var cellStyle1 = new DataGridViewCellStyle();
			this.promptsDataGridView = new DataGridView();
			this.ParameterColumn = new DataGridViewTextBoxColumn();
			this.DescriptionColumn = new DataGridViewTextBoxColumn();
			this.SelectionColumn = new DataGridViewTextBoxColumn();
			this.instructionLabel = new Label();
			this.helpButton = new Button();
			this.okButton = new Button();
			this.removeButton = new Button();
			this.upButton = new Button();
			this.downButton = new Button();
			this.cancelButton = new Button();
			this.newButton = new Button();
			this.editButton = new Button();
			this.busyIndicator = new BusyIndicator(this.components);
			this.helpProvider = new DxpHelpProvider();
			((ISupportInitialize)this.promptsDataGridView).BeginInit();
			this.SuspendLayout();
			// 
			// promptsDataGridView
			// 
			this.promptsDataGridView.AllowUserToAddRows = false;
			this.promptsDataGridView.AllowUserToDeleteRows = false;
			this.promptsDataGridView.AllowUserToResizeRows = false;
			resources.ApplyResources(this.promptsDataGridView, "promptsDataGridView");
			this.promptsDataGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			this.promptsDataGridView.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
			this.promptsDataGridView.BackgroundColor = SystemColors.ControlLightLight;
			this.promptsDataGridView.BorderStyle = BorderStyle.Fixed3D;
			this.promptsDataGridView.CellBorderStyle = DataGridViewCellBorderStyle.None;
			this.promptsDataGridView.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
			cellStyle1.Alignment = DataGridViewContentAlignment.MiddleLeft;
			cellStyle1.BackColor = SystemColors.Control;
			cellStyle1.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			cellStyle1.ForeColor = SystemColors.WindowText;
			cellStyle1.Padding = new Padding(0, 2, 0, 2);
			cellStyle1.SelectionBackColor = SystemColors.Highlight;
			cellStyle1.SelectionForeColor = SystemColors.HighlightText;
			cellStyle1.WrapMode = DataGridViewTriState.True;
			this.promptsDataGridView.ColumnHeadersDefaultCellStyle = cellStyle1;
			this.promptsDataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.promptsDataGridView.Columns.AddRange(new DataGridViewColumn[] {
            this.ParameterColumn,
            this.DescriptionColumn,
            this.SelectionColumn});
			this.promptsDataGridView.GridColor = SystemColors.ControlLightLight;
			this.promptsDataGridView.Name = "promptsDataGridView";
			this.promptsDataGridView.ReadOnly = true;
			this.promptsDataGridView.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
			this.promptsDataGridView.RowHeadersVisible = false;
			this.promptsDataGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			this.promptsDataGridView.StandardTab = true;
			this.promptsDataGridView.CellFormatting += this.PromptsDataGridViewCellFormatting;
			this.promptsDataGridView.CellMouseDoubleClick += this.ColumnsToPromptForCellMouseDoubleClick;
			this.promptsDataGridView.SelectionChanged += this.SelectionChanged;
			// 
			// parameterColumn
			// 
			this.ParameterColumn.DataPropertyName = "DisplayName";
			resources.ApplyResources(this.ParameterColumn, "ParameterColumn");
			this.ParameterColumn.Name = "ParameterColumn";
			this.ParameterColumn.ReadOnly = true;
			this.ParameterColumn.Resizable = DataGridViewTriState.True;
			this.ParameterColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
			// 
			// descriptionColumn
			// 
			this.DescriptionColumn.DataPropertyName = "Description";
			resources.ApplyResources(this.DescriptionColumn, "DescriptionColumn");
			this.DescriptionColumn.Name = "DescriptionColumn";
			this.DescriptionColumn.ReadOnly = true;
			this.DescriptionColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
			// 
			// selection
			// 
			this.SelectionColumn.DataPropertyName = "Selection";
			resources.ApplyResources(this.SelectionColumn, "SelectionColumn");
			this.SelectionColumn.Name = "SelectionColumn";
			this.SelectionColumn.ReadOnly = true;
			this.SelectionColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
			// 
			// instructionLabel
			// 
			resources.ApplyResources(this.instructionLabel, "instructionLabel");
			this.instructionLabel.Name = "instructionLabel";
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += this.HelpButtonClick;
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = DialogResult.OK;
			this.okButton.Name = "okButton";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += this.OkClick;
			// 
			// removeButton
			// 
			resources.ApplyResources(this.removeButton, "removeButton");
			this.removeButton.Name = "removeButton";
			this.removeButton.UseVisualStyleBackColor = true;
			this.removeButton.Click += this.DeleteButtonClick;
			// 
			// upButton
			// 
			resources.ApplyResources(this.upButton, "upButton");
			this.upButton.Name = "upButton";
			this.upButton.UseVisualStyleBackColor = true;
			this.upButton.Click += this.UpDownButtonClick;
			// 
			// downButton
			// 
			resources.ApplyResources(this.downButton, "downButton");
			this.downButton.Name = "downButton";
			this.downButton.UseVisualStyleBackColor = true;
			this.downButton.Click += this.UpDownButtonClick;
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += this.CancelButtonClick;
			// 
			// newButton
			// 
			resources.ApplyResources(this.newButton, "newButton");
			this.newButton.Name = "newButton";
			this.newButton.UseVisualStyleBackColor = true;
			this.newButton.Click += this.NewButtonClick;
			// 
			// editButton
			// 
			resources.ApplyResources(this.editButton, "editButton");
			this.editButton.Name = "editButton";
			this.editButton.UseVisualStyleBackColor = true;
			this.editButton.Click += this.EditButtonClick;
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// DefinePromptingDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.editButton);
			this.Controls.Add(this.newButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.downButton);
			this.Controls.Add(this.upButton);
			this.Controls.Add(this.removeButton);
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.promptsDataGridView);
			this.Controls.Add(this.instructionLabel);
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, ((HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DefinePromptingDialog";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = SizeGripStyle.Hide;
			this.Load += this.OnFormLoad;
			((ISupportInitialize)(this.promptsDataGridView)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		private IContainer components;
		private DataGridView promptsDataGridView;
		private Button okButton;
		private Button cancelButton;
		private Button upButton;
		private Button downButton;
		private Label instructionLabel;
		private Button helpButton;
		private Button removeButton;
		private BusyIndicator busyIndicator;
		private Button newButton;
		private Button editButton;
		private DxpHelpProvider helpProvider;
		private DataGridViewTextBoxColumn ParameterColumn;
		private DataGridViewTextBoxColumn DescriptionColumn;
		private DataGridViewTextBoxColumn SelectionColumn;
	}
}
