#pragma warning disable 1591

namespace Elteno.Dxp.Forms.Data.Ncfe {
    
    
    partial class EditCherryBinningControl {

        private global::System.ComponentModel.IContainer components;

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            global::System.ComponentModel.ComponentResourceManager resources = new global::System.ComponentModel.ComponentResourceManager(typeof(EditCherryBinningControl));
            this.editButton = new global::System.Windows.Forms.Button();
            this.removeButton = new global::System.Windows.Forms.Button();
            this.addButton = new global::System.Windows.Forms.Button();
            this.binListView = new global::System.Windows.Forms.ListView();
            this.columnHeader1 = new global::System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new global::System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // editButton
            // 
            resources.ApplyResources(this.editButton, "editButton");
            this.editButton.Name = "editButton";
            this.editButton.UseVisualStyleBackColor = true;
            this.editButton.Click += new global::System.EventHandler(this.EditButton_Click);
            // 
            // removeButton
            // 
            resources.ApplyResources(this.removeButton, "removeButton");
            this.removeButton.Name = "removeButton";
            this.removeButton.UseVisualStyleBackColor = true;
            this.removeButton.Click += new global::System.EventHandler(this.RemoveButton_Click);
            // 
            // addButton
            // 
            resources.ApplyResources(this.addButton, "addButton");
            this.addButton.Name = "addButton";
            this.addButton.UseVisualStyleBackColor = true;
            this.addButton.Click += new global::System.EventHandler(this.AddButton_Click);
            // 
            // binListView
            // 
            resources.ApplyResources(this.binListView, "binListView");
            this.binListView.Columns.AddRange(new global::System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.binListView.FullRowSelect = true;
            this.binListView.HideSelection = false;
            this.binListView.Name = "binListView";
            this.binListView.UseCompatibleStateImageBehavior = false;
            this.binListView.View = global::System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // columnHeader2
            // 
            resources.ApplyResources(this.columnHeader2, "columnHeader2");
            // 
            // EditCherryBinningControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.editButton);
            this.Controls.Add(this.removeButton);
            this.Controls.Add(this.addButton);
            this.Controls.Add(this.binListView);
            this.Name = "EditCherryBinningControl";
            this.ResumeLayout(false);
        }
        #endregion
        private global::System.Windows.Forms.Button editButton;
        private global::System.Windows.Forms.Button removeButton;
        private global::System.Windows.Forms.Button addButton;
        private global::System.Windows.Forms.ListView binListView;
        private global::System.Windows.Forms.ColumnHeader columnHeader1;
        private global::System.Windows.Forms.ColumnHeader columnHeader2;
    }
}

#pragma warning restore 1591
