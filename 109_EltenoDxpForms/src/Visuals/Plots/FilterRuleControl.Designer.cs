namespace Elteno.Dxp.Forms.Visuals.Plots {
	partial class FilterRuleControl {
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FilterRuleControl));
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.ruleContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.toolStripMenuItemEdit = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItemDelete = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItemReset = new System.Windows.Forms.ToolStripMenuItem();
			this.removeLabel = new System.Windows.Forms.Label();
			this.ruleLabel = new System.Windows.Forms.Label();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.editLabel = new System.Windows.Forms.Label();
			this.ruleEnabledCheckBox = new System.Windows.Forms.CheckBox();
			this.panel = new System.Windows.Forms.Panel();
			this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
			this.ruleContextMenuStrip.SuspendLayout();
			this.panel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
			this.SuspendLayout();
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
			// 
			// ruleContextMenuStrip
			// 
			this.ruleContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemEdit,
            this.toolStripMenuItemDelete,
            this.toolStripSeparator1,
            this.toolStripMenuItemReset});
			this.ruleContextMenuStrip.Name = "ruleContextMenuStrip";
			resources.ApplyResources(this.ruleContextMenuStrip, "ruleContextMenuStrip");
			// 
			// toolStripMenuItemEdit
			// 
			this.toolStripMenuItemEdit.Name = "toolStripMenuItemEdit";
			resources.ApplyResources(this.toolStripMenuItemEdit, "toolStripMenuItemEdit");
			this.toolStripMenuItemEdit.Click += new System.EventHandler(this.OnEdit);
			// 
			// toolStripMenuItemDelete
			// 
			this.toolStripMenuItemDelete.Name = "toolStripMenuItemDelete";
			resources.ApplyResources(this.toolStripMenuItemDelete, "toolStripMenuItemDelete");
			this.toolStripMenuItemDelete.Click += new System.EventHandler(this.OnRemove);
			// 
			// toolStripMenuItemReset
			// 
			this.toolStripMenuItemReset.Name = "toolStripMenuItemReset";
			resources.ApplyResources(this.toolStripMenuItemReset, "toolStripMenuItemReset");
			this.toolStripMenuItemReset.Click += new System.EventHandler(this.ToolStripMenuItemReset_Click);
			// 
			// removeLabel
			// 
			resources.ApplyResources(this.removeLabel, "removeLabel");
			this.removeLabel.BackColor = System.Drawing.Color.Transparent;
			this.removeLabel.Image = Elteno.Dxp.Forms.Properties.Resources.ColorRemoveRule;
			this.removeLabel.Name = "removeLabel";
			this.removeLabel.Click += new System.EventHandler(this.OnRemove);
			this.removeLabel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Rule_MouseDown);
			// 
			// ruleLabel
			// 
			resources.ApplyResources(this.ruleLabel, "ruleLabel");
			this.ruleLabel.AutoEllipsis = true;
			this.ruleLabel.BackColor = System.Drawing.Color.Transparent;
			this.ruleLabel.Name = "ruleLabel";
			this.ruleLabel.DoubleClick += new System.EventHandler(this.OnEdit);
			this.ruleLabel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Rule_MouseDown);
			this.ruleLabel.MouseLeave += new System.EventHandler(this.Rule_MouseLeave);
			this.ruleLabel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Rule_MouseMove);
			this.ruleLabel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Rule_MouseUp);
			// 
			// editLabel
			// 
			resources.ApplyResources(this.editLabel, "editLabel");
			this.editLabel.BackColor = System.Drawing.Color.Transparent;
			this.editLabel.Image = Elteno.Dxp.Forms.Properties.Resources.ColorEditRule;
			this.editLabel.Name = "editLabel";
			this.editLabel.Click += new System.EventHandler(this.OnEdit);
			this.editLabel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Rule_MouseDown);
			// 
			// ruleEnabledCheckBox
			// 
			resources.ApplyResources(this.ruleEnabledCheckBox, "ruleEnabledCheckBox");
			this.ruleEnabledCheckBox.Name = "ruleEnabledCheckBox";
			this.ruleEnabledCheckBox.TabStop = false;
			this.ruleEnabledCheckBox.UseVisualStyleBackColor = true;
			// 
			// panel
			// 
			resources.ApplyResources(this.panel, "panel");
			this.panel.Controls.Add(this.ruleEnabledCheckBox);
			this.panel.Controls.Add(this.ruleLabel);
			this.panel.Controls.Add(this.editLabel);
			this.panel.Controls.Add(this.removeLabel);
			this.panel.Name = "panel";
			this.panel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Rule_MouseDown);
			// 
			// errorProvider1
			// 
			this.errorProvider1.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
			this.errorProvider1.ContainerControl = this;
			// 
			// FilterRuleControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.ContextMenuStrip = this.ruleContextMenuStrip;
			this.Controls.Add(this.panel);
			this.Name = "FilterRuleControl";
			this.DoubleClick += new System.EventHandler(this.OnEdit);
			this.Enter += new System.EventHandler(this.Rule_Enter);
			this.Leave += new System.EventHandler(this.Rule_Leave);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Rule_MouseDown);
			this.MouseLeave += new System.EventHandler(this.Rule_MouseLeave);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Rule_MouseMove);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Rule_MouseUp);
			this.ruleContextMenuStrip.ResumeLayout(false);
			this.panel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.ContextMenuStrip ruleContextMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemEdit;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemDelete;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemReset;
		private System.Windows.Forms.Label removeLabel;
		private System.Windows.Forms.Label ruleLabel;
		private System.Windows.Forms.ToolTip toolTip;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.Label editLabel;
		private System.Windows.Forms.CheckBox ruleEnabledCheckBox;
		private System.Windows.Forms.Panel panel;
		private System.Windows.Forms.ErrorProvider errorProvider1;
	}
}
