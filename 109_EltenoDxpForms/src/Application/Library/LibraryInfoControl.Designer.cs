using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Application.Library
{
    internal partial class LibraryInfoControl
    {
        private IContainer components;
        private Panel panel3;
        private TextBox nameTextBox;
        private Panel panel4;
        private Label label13;
        private Panel panel2;
        private TextBox urlTextBox;
        private Label label14;
        private Label label12;
        private Label label8;
        private Label label7;
        private LinkLabel itemEditButton;
        private Label label1;
        private TextBox descriptionTextBox;
        private TextBox keywordsTextBox;
        private PermissionsInfoControl permissionsInfoControl;
        private Label webPlayerLabel;
        private TextBox webPlayerTextBox;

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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(LibraryInfoControl));
            this.panel3 = new Panel();
            this.descriptionTextBox = new MultilineTextbox();
            this.webPlayerTextBox = new TextBox();
            this.webPlayerLabel = new Label();
            this.nameTextBox = new TextBox();
            this.panel4 = new Panel();
            this.label13 = new Label();
            this.panel2 = new Panel();
            this.urlTextBox = new TextBox();
            this.label14 = new Label();
            this.label12 = new Label();
            this.label8 = new Label();
            this.label7 = new Label();
            this.itemEditButton = new LinkLabel();
            this.label1 = new Label();
            this.keywordsTextBox = new TextBox();
            this.permissionsInfoControl = new PermissionsInfoControl();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.descriptionTextBox);
            this.panel3.Controls.Add(this.webPlayerTextBox);
            this.panel3.Controls.Add(this.webPlayerLabel);
            this.panel3.Controls.Add(this.nameTextBox);
            this.panel3.Controls.Add(this.panel4);
            this.panel3.Controls.Add(this.label13);
            this.panel3.Controls.Add(this.panel2);
            this.panel3.Controls.Add(this.urlTextBox);
            this.panel3.Controls.Add(this.label14);
            this.panel3.Controls.Add(this.label12);
            this.panel3.Controls.Add(this.label8);
            this.panel3.Controls.Add(this.label7);
            this.panel3.Controls.Add(this.itemEditButton);
            this.panel3.Controls.Add(this.label1);
            this.panel3.Controls.Add(this.keywordsTextBox);
            resources.ApplyResources(this.panel3, "panel3");
            this.panel3.Name = "panel3";
            // 
            // descriptionTextBox
            // 
            resources.ApplyResources(this.descriptionTextBox, "descriptionTextBox");
            this.descriptionTextBox.BackColor = SystemColors.Control;
            this.descriptionTextBox.BorderStyle = BorderStyle.None;
            this.descriptionTextBox.Name = "descriptionTextBox";
            this.descriptionTextBox.ReadOnly = true;
            // 
            // webPlayerTextBox
            // 
            resources.ApplyResources(this.webPlayerTextBox, "webPlayerTextBox");
            this.webPlayerTextBox.BackColor = SystemColors.Control;
            this.webPlayerTextBox.BorderStyle = BorderStyle.None;
            this.webPlayerTextBox.Name = "webPlayerTextBox";
            this.webPlayerTextBox.ReadOnly = true;
            // 
            // webPlayerLabel
            // 
            resources.ApplyResources(this.webPlayerLabel, "webPlayerLabel");
            this.webPlayerLabel.Name = "webPlayerLabel";
            // 
            // nameTextBox
            // 
            resources.ApplyResources(this.nameTextBox, "nameTextBox");
            this.nameTextBox.BackColor = SystemColors.Control;
            this.nameTextBox.BorderStyle = BorderStyle.None;
            this.nameTextBox.Name = "nameTextBox";
            this.nameTextBox.ReadOnly = true;
            // 
            // panel4
            // 
            resources.ApplyResources(this.panel4, "panel4");
            this.panel4.BackColor = SystemColors.ActiveBorder;
            this.panel4.Name = "panel4";
            // 
            // label13
            // 
            resources.ApplyResources(this.label13, "label13");
            this.label13.Name = "label13";
            // 
            // panel2
            // 
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.BackColor = SystemColors.ActiveBorder;
            this.panel2.Name = "panel2";
            // 
            // urlTextBox
            // 
            resources.ApplyResources(this.urlTextBox, "urlTextBox");
            this.urlTextBox.BackColor = SystemColors.Control;
            this.urlTextBox.BorderStyle = BorderStyle.None;
            this.urlTextBox.Name = "urlTextBox";
            this.urlTextBox.ReadOnly = true;
            // 
            // label14
            // 
            resources.ApplyResources(this.label14, "label14");
            this.label14.Name = "label14";
            // 
            // label12
            // 
            resources.ApplyResources(this.label12, "label12");
            this.label12.Name = "label12";
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // itemEditButton
            // 
            resources.ApplyResources(this.itemEditButton, "itemEditButton");
            this.itemEditButton.Name = "itemEditButton";
            this.itemEditButton.TabStop = true;
            this.itemEditButton.LinkClicked += new LinkLabelLinkClickedEventHandler(this.itemEditButton_LinkClicked);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // keywordsTextBox
            // 
            resources.ApplyResources(this.keywordsTextBox, "keywordsTextBox");
            this.keywordsTextBox.BackColor = SystemColors.Control;
            this.keywordsTextBox.BorderStyle = BorderStyle.None;
            this.keywordsTextBox.Name = "keywordsTextBox";
            this.keywordsTextBox.ReadOnly = true;
            // 
            // permissionsInfoControl
            // 
            resources.ApplyResources(this.permissionsInfoControl, "permissionsInfoControl");
            this.permissionsInfoControl.Name = "permissionsInfoControl";
            // 
            // LibraryInfoControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.permissionsInfoControl);
            this.Name = "LibraryInfoControl";
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
