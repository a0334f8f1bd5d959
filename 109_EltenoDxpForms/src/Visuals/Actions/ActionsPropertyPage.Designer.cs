using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application.Actions;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Actions {
	partial class ActionsPropertyPage {

		private IContainer components = null;
		private AlwaysShowSelectionListView triggersListView;
		private ColumnHeader actionColumnHeader;
		private ColumnHeader accessPointColumnHeader;
		private Button addButton;
		private Button removeButton;
		private Button moveUpButton;
		private Button moveDownButton;
		private GroupBox settingsGroupBox;
		private ComboBox triggerTypeComboBox;
		private Label selectTriggerLabel;
		private ComboBox actionComboBox;
		private Label actionLabel;
		private LabelWithDivider triggersInVisualizationLabel;
		private LabelWithDivider availableActionsLabel;
		private AvailableActionsControl availableActionsControl;

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ActionsPropertyPage));
			this.triggersListView = new Elteno.Dxp.Forms.Visuals.Actions.AlwaysShowSelectionListView();
			this.accessPointColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.actionColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.addButton = new System.Windows.Forms.Button();
			this.removeButton = new System.Windows.Forms.Button();
			this.moveUpButton = new System.Windows.Forms.Button();
			this.moveDownButton = new System.Windows.Forms.Button();
			this.settingsGroupBox = new System.Windows.Forms.GroupBox();
			this.actionComboBox = new System.Windows.Forms.ComboBox();
			this.actionLabel = new System.Windows.Forms.Label();
			this.triggerTypeComboBox = new System.Windows.Forms.ComboBox();
			this.selectTriggerLabel = new System.Windows.Forms.Label();
			this.triggersInVisualizationLabel = new Elteno.Dxp.Forms.Visuals.LabelWithDivider();
			this.availableActionsLabel = new Elteno.Dxp.Forms.Visuals.LabelWithDivider();
			this.availableActionsControl = new Elteno.Dxp.Forms.Visuals.Actions.AvailableActionsControl();
			this.settingsGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// triggersListView
			// 
			resources.ApplyResources(this.triggersListView, "triggersListView");
			this.triggersListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.accessPointColumnHeader,
            this.actionColumnHeader});
			this.triggersListView.FullRowSelect = true;
			this.triggersListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.triggersListView.HideSelection = false;
			this.triggersListView.MultiSelect = false;
			this.triggersListView.Name = "triggersListView";
			this.triggersListView.OwnerDraw = true;
			this.triggersListView.UseCompatibleStateImageBehavior = false;
			this.triggersListView.View = System.Windows.Forms.View.Details;
			this.triggersListView.SelectedIndexChanged += new System.EventHandler(this.TriggersListViewSelectedIndexChanged);
			// 
			// accessPointColumnHeader
			// 
			resources.ApplyResources(this.accessPointColumnHeader, "accessPointColumnHeader");
			// 
			// actionColumnHeader
			// 
			resources.ApplyResources(this.actionColumnHeader, "actionColumnHeader");
			// 
			// addButton
			// 
			resources.ApplyResources(this.addButton, "addButton");
			this.addButton.Name = "addButton";
			this.addButton.UseVisualStyleBackColor = true;
			this.addButton.Click += new System.EventHandler(this.AddButtonClick);
			// 
			// removeButton
			// 
			resources.ApplyResources(this.removeButton, "removeButton");
			this.removeButton.Name = "removeButton";
			this.removeButton.UseVisualStyleBackColor = true;
			this.removeButton.Click += new System.EventHandler(this.RemoveButtonClick);
			// 
			// moveUpButton
			// 
			resources.ApplyResources(this.moveUpButton, "moveUpButton");
			this.moveUpButton.Name = "moveUpButton";
			this.moveUpButton.UseVisualStyleBackColor = true;
			this.moveUpButton.Click += new System.EventHandler(this.MoveUpButtonClick);
			// 
			// moveDownButton
			// 
			resources.ApplyResources(this.moveDownButton, "moveDownButton");
			this.moveDownButton.Name = "moveDownButton";
			this.moveDownButton.UseVisualStyleBackColor = true;
			this.moveDownButton.Click += new System.EventHandler(this.MoveDownButtonClick);
			// 
			// settingsGroupBox
			// 
			resources.ApplyResources(this.settingsGroupBox, "settingsGroupBox");
			this.settingsGroupBox.Controls.Add(this.actionComboBox);
			this.settingsGroupBox.Controls.Add(this.actionLabel);
			this.settingsGroupBox.Controls.Add(this.triggerTypeComboBox);
			this.settingsGroupBox.Controls.Add(this.selectTriggerLabel);
			this.settingsGroupBox.Name = "settingsGroupBox";
			this.settingsGroupBox.TabStop = false;
			// 
			// actionComboBox
			// 
			resources.ApplyResources(this.actionComboBox, "actionComboBox");
			this.actionComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.actionComboBox.FormattingEnabled = true;
			this.actionComboBox.Name = "actionComboBox";
			this.actionComboBox.SelectedIndexChanged += new System.EventHandler(this.ActionComboBoxSelectedIndexChanged);
			// 
			// actionLabel
			// 
			resources.ApplyResources(this.actionLabel, "actionLabel");
			this.actionLabel.Name = "actionLabel";
			// 
			// triggerTypeComboBox
			// 
			this.triggerTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.triggerTypeComboBox.FormattingEnabled = true;
			resources.ApplyResources(this.triggerTypeComboBox, "triggerTypeComboBox");
			this.triggerTypeComboBox.Name = "triggerTypeComboBox";
			this.triggerTypeComboBox.SelectedIndexChanged += new System.EventHandler(this.TriggerTypeComboBoxSelectedIndexChanged);
			// 
			// selectTriggerLabel
			// 
			resources.ApplyResources(this.selectTriggerLabel, "selectTriggerLabel");
			this.selectTriggerLabel.Name = "selectTriggerLabel";
			// 
			// triggersInVisualizationLabel
			// 
			resources.ApplyResources(this.triggersInVisualizationLabel, "triggersInVisualizationLabel");
			this.triggersInVisualizationLabel.Name = "triggersInVisualizationLabel";
			// 
			// availableActionsLabel
			// 
			resources.ApplyResources(this.availableActionsLabel, "availableActionsLabel");
			this.availableActionsLabel.Name = "availableActionsLabel";
			// 
			// availableActionsControl
			// 
			resources.ApplyResources(this.availableActionsControl, "availableActionsControl");
			this.availableActionsControl.Name = "availableActionsControl";
			// 
			// ActionsPropertyPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.availableActionsControl);
			this.Controls.Add(this.availableActionsLabel);
			this.Controls.Add(this.triggersInVisualizationLabel);
			this.Controls.Add(this.settingsGroupBox);
			this.Controls.Add(this.moveDownButton);
			this.Controls.Add(this.moveUpButton);
			this.Controls.Add(this.removeButton);
			this.Controls.Add(this.addButton);
			this.Controls.Add(this.triggersListView);
			this.Name = "ActionsPropertyPage";
			this.settingsGroupBox.ResumeLayout(false);
			this.settingsGroupBox.PerformLayout();
			this.ResumeLayout(false);

		}
	}

	internal sealed class AlwaysShowSelectionListView : ListView {

        public AlwaysShowSelectionListView() {
            DoubleBuffered = true;
            FullRowSelect = true;
            OwnerDraw = true;
            MultiSelect = false;
            HideSelection = false;
            View = View.Details;
        }

        protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e) {
            e.DrawDefault = true;
        }

        protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e) {
            if (e.Header == null || e.Item == null || e.SubItem == null) {
                e.DrawDefault = true;
                return;
            }

            e.SubItem.ForeColor = e.Item.Selected ? SystemColors.HighlightText : ForeColor;
            e.SubItem.BackColor = e.Item.Selected ? SystemColors.Highlight : BackColor;
            e.DrawBackground();

			TextFormatFlags flags = e.Header.TextAlign switch {
				HorizontalAlignment.Center => TextFormatFlags.HorizontalCenter,
				HorizontalAlignment.Right => TextFormatFlags.Right,
				_ => TextFormatFlags.Default
			};
            flags |= TextFormatFlags.WordEllipsis;
            flags |= TextFormatFlags.VerticalCenter;
            TextRenderer.DrawText(e.Graphics, e.SubItem.Text, e.SubItem.Font, e.Bounds, e.SubItem.ForeColor, flags);
        }
    }
}
