namespace Elteno.Dxp.Forms.Application.Administration
{
    partial class SearchPrincipalControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            availableView.SelectedIndexChanged -= availableView_SelectedIndexChanged;
            availableView.DoubleClick -= availableView_DoubleClick;
            if (disposing)
            {
                DiscardSearchResults();
                if (components != null)
                {
                    components.Dispose();
                }

                System.Windows.Forms.Application.RemoveMessageFilter(this);
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SearchPrincipalControl));
            this.searchTextBox = new System.Windows.Forms.TextBox();
            this.searchButton = new System.Windows.Forms.Button();
            this.availableLabel = new System.Windows.Forms.Label();
            this.availableView = new Elteno.Dxp.Forms.Application.Administration.PrincipalListView();
            this.searchTypeComboBox = new System.Windows.Forms.ComboBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.paginationControl = new Elteno.Dxp.Forms.Application.Administration.PaginationControl();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // searchTextBox
            // 
            resources.ApplyResources(this.searchTextBox, "searchTextBox");
            this.searchTextBox.Name = "searchTextBox";
            this.searchTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.searchTextBox_KeyDown);
            // 
            // searchButton
            // 
            resources.ApplyResources(this.searchButton, "searchButton");
            this.searchButton.Name = "searchButton";
            this.searchButton.UseVisualStyleBackColor = true;
            this.searchButton.Click += new System.EventHandler(this.searchButton_Click);
            // 
            // availableLabel 
            // 
            resources.ApplyResources(this.availableLabel, "availableLabel");
            this.availableLabel.Name = "availableLabel";
            // 
            // availableView
            // 
            this.availableView.AdministrationHandler = null;
            resources.ApplyResources(this.availableView, "availableView");
            this.availableView.FullRowSelect = true;
            this.availableView.HideSelection = false;
            this.availableView.Name = "availableView";
            this.availableView.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.availableView.UseCompatibleStateImageBehavior = false;
            this.availableView.UseContextMenu = false;
            this.availableView.View = System.Windows.Forms.View.Details;
            // 
            // searchTypeComboBox
            // 
            resources.ApplyResources(this.searchTypeComboBox, "searchTypeComboBox");
            this.searchTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.searchTypeComboBox.FormattingEnabled = true;
            this.searchTypeComboBox.Items.AddRange(new object[] {
            resources.GetString("searchTypeComboBox.Items"),
            resources.GetString("searchTypeComboBox.Items1"),
            resources.GetString("searchTypeComboBox.Items2")});
            this.searchTypeComboBox.Name = "searchTypeComboBox";
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.paginationControl, 0, 1);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.searchTextBox);
            this.panel1.Controls.Add(this.searchTypeComboBox);
            this.panel1.Controls.Add(this.searchButton);
            this.panel1.Controls.Add(this.availableView);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // paginationControl
            // 
            resources.ApplyResources(this.paginationControl, "paginationControl");
            this.paginationControl.Name = "paginationControl";
            // 
            // SearchPrincipalControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.availableLabel);
            this.MinimumSize = new System.Drawing.Size(262, 331);
            this.Name = "SearchPrincipalControl";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.TextBox searchTextBox;
        private System.Windows.Forms.Button searchButton;
        private System.Windows.Forms.Label availableLabel;
        private PrincipalListView availableView;
        private System.Windows.Forms.ComboBox searchTypeComboBox;
        private PaginationControl paginationControl;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Panel panel1;
    }
}
