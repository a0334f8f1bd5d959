/*
 * Shows a fixed dialog where the user picks the horizontal position, vertical position and repeat
 * mode of an HtmlTextArea's background image. The public constructor fills each drop-down list
 * with one localized label per enum value, in the order Enum.GetValues returns them. It then
 * selects the entry whose index equals the model's current value cast to int. On OK, the selected
 * indexes are cast back to the enum types and written to the model inside one transaction; Cancel
 * leaves the model untouched. The index-to-value mapping holds only while each enum's values run
 * 0, 1, 2… in their listed order.
 */
using System;
using System.Linq;
using System.Windows.Forms;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

using Properties = Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Visuals
{
    // Dialog to specify background image settings.
    [DoNotUseOutsideAssembly]
    internal class HtmlTextAreaBackgroundImageSettingsDialog : Form
    {
        /// <summary>
        /// Model read when the dialog opens and written when OK is clicked; it stays null when the
        /// parameterless constructor is used.
        /// </summary>
        private readonly HtmlTextArea model;
        /// <summary>
        /// Builds the controls only, leaving the model unset and the drop-down lists empty.
        /// </summary>
        private HtmlTextAreaBackgroundImageSettingsDialog()
        {
            this.InitializeComponent();
        }

        public HtmlTextAreaBackgroundImageSettingsDialog(HtmlTextArea model)
        {
            // Controls must exist before InitComboBoxes adds items to them, and the model must be
            // assigned before InitComboBoxes reads its current values.
            this.InitializeComponent();
            this.model = model;
            this.InitComboBoxes();
        }

        /// <summary>
        /// Maps a horizontal position to its localized label. Any value without a case throws, and
        /// InitHorizontalPositionComboBox visits every enum value, so an enum member added without
        /// a case here makes the constructor throw.
        /// </summary>
        private static string LookUpDisplayResource(HtmlTextAreaBackgroundImageHorizontalPosition value)
        {
            switch (value)
            {
                case HtmlTextAreaBackgroundImageHorizontalPosition.Left:
                    return Properties.Resources.HtmlTextAreaBackgroundImageHorizontalPosition_Left;
                case HtmlTextAreaBackgroundImageHorizontalPosition.Center:
                    return Properties.Resources.HtmlTextAreaBackgroundImageHorizontalPosition_Center;
                case HtmlTextAreaBackgroundImageHorizontalPosition.Right:
                    return Properties.Resources.HtmlTextAreaBackgroundImageHorizontalPosition_Right;
                default:
                    throw ExceptionHelper.InvalidOperation("Enum {0} is not implemented.", value);
            }
        }

        /// <summary>
        /// Same mapping for vertical positions, with the same throwing default.
        /// </summary>
        private static string LookUpDisplayResource(HtmlTextAreaBackgroundImageVerticalPosition value)
        {
            switch (value)
            {
                case HtmlTextAreaBackgroundImageVerticalPosition.Top:
                    return Properties.Resources.HtmlTextAreaBackgroundImageVerticalPosition_Top;
                case HtmlTextAreaBackgroundImageVerticalPosition.Center:
                    return Properties.Resources.HtmlTextAreaBackgroundImageVerticalPosition_Center;
                case HtmlTextAreaBackgroundImageVerticalPosition.Bottom:
                    return Properties.Resources.HtmlTextAreaBackgroundImageVerticalPosition_Bottom;
                default:
                    throw ExceptionHelper.InvalidOperation("Enum {0} is not implemented.", value);
            }
        }

        /// <summary>
        /// Same mapping for the four repeat modes; the list order follows Enum.GetValues, not the
        /// order of these cases.
        /// </summary>
        private static string LookUpDisplayResource(HtmlTextAreaBackgroundImageRepeatMode value)
        {
            switch (value)
            {
                case HtmlTextAreaBackgroundImageRepeatMode.Repeat:
                    return Properties.Resources.HtmlTextAreaBackgroundImageRepeatMode_Repeat;
                case HtmlTextAreaBackgroundImageRepeatMode.RepeatX:
                    return Properties.Resources.HtmlTextAreaBackgroundImageRepeatMode_RepeatX;
                case HtmlTextAreaBackgroundImageRepeatMode.RepeatY:
                    return Properties.Resources.HtmlTextAreaBackgroundImageRepeatMode_RepeatY;
                case HtmlTextAreaBackgroundImageRepeatMode.NoRepeat:
                    return Properties.Resources.HtmlTextAreaBackgroundImageRepeatMode_NoRepeat;
                default:
                    throw ExceptionHelper.InvalidOperation("Enum {0} is not implemented.", value);
            }
        }

        /// <summary>
        /// Each list is filled before its SelectedIndex is set, because an index on an empty list
        /// is out of range. Example: a repeat mode whose underlying value is 2 selects the third
        /// item, which is the label of the enum value that sorted third.
        /// </summary>
        private void InitComboBoxes()
        {
            this.InitHorizontalPositionComboBox();
            this.horizontalPositionComboBox.SelectedIndex = (int)this.model.BackgroundImageHorizontalPosition;

            this.InitVerticalPositionComboBox();
            this.verticalPositionComboBox.SelectedIndex = (int)this.model.BackgroundImageVerticalPosition;

            this.InitRepeatModeComboBox();
            this.repeatModeComboBox.SelectedIndex = (int)this.model.BackgroundImageRepeatMode;
        }

        /// <summary>
        /// Runs before the dialog closes, since okButton's DialogResult is OK. All three values go
        /// through one transaction, so they are applied together, and they are written even when
        /// unchanged.
        /// </summary>
        private void OkButtonClick(object sender, EventArgs e)
        {
            this.model.Transactions.ExecuteTransaction(
                () =>
                {
                    // The lists are DropDownList style and preselected in the constructor, so the
                    // index is a position in the enum-ordered list and is cast straight back to
                    // the enum.
                    int i = this.horizontalPositionComboBox.SelectedIndex;
                    this.model.BackgroundImageHorizontalPosition =
                        (HtmlTextAreaBackgroundImageHorizontalPosition)i;

                    i = this.verticalPositionComboBox.SelectedIndex;
                    this.model.BackgroundImageVerticalPosition =
                        (HtmlTextAreaBackgroundImageVerticalPosition)i;

                    i = this.repeatModeComboBox.SelectedIndex;
                    this.model.BackgroundImageRepeatMode = (HtmlTextAreaBackgroundImageRepeatMode)i;
                });
        }

        private void InitRepeatModeComboBox()
        {
            // Adds one label per enum value in Enum.GetValues order, which InitComboBoxes and
            // OkButtonClick rely on when they treat the list index as the enum value.
            foreach (HtmlTextAreaBackgroundImageRepeatMode mode in
                Enum.GetValues(typeof(HtmlTextAreaBackgroundImageRepeatMode)).Cast<HtmlTextAreaBackgroundImageRepeatMode>())
            {
                this.repeatModeComboBox.Items.Add(LookUpDisplayResource(mode));
            }
        }

        private void InitVerticalPositionComboBox()
        {
            // Same filling pattern as the repeat mode list, for vertical positions.
            foreach (HtmlTextAreaBackgroundImageVerticalPosition direction in
                Enum.GetValues(typeof(HtmlTextAreaBackgroundImageVerticalPosition)).Cast<HtmlTextAreaBackgroundImageVerticalPosition>())
            {
                this.verticalPositionComboBox.Items.Add(LookUpDisplayResource(direction));
            }
        }

        private void InitHorizontalPositionComboBox()
        {
            // Same filling pattern, for horizontal positions.
            foreach (HtmlTextAreaBackgroundImageHorizontalPosition value in
                Enum.GetValues(typeof(HtmlTextAreaBackgroundImageHorizontalPosition)).Cast<HtmlTextAreaBackgroundImageHorizontalPosition>())
            {
                this.horizontalPositionComboBox.Items.Add(LookUpDisplayResource(value));
            }
        }

        private void HelpButtonClick(object sender, EventArgs e)
        {
            // Opens help with the namespace, navigator and keyword that InitializeComponent loaded
            // into helpProvider from the form's resources.
            Help.ShowHelp(this, this.helpProvider.HelpNamespace, this.helpProvider.GetHelpNavigator(this), this.helpProvider.GetHelpKeyword(this));
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The component container is released only on explicit disposal; the base call then
            // disposes the form and its child controls.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HtmlTextAreaBackgroundImageSettingsDialog));
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.horizontalPositionComboBox = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.verticalPositionComboBox = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.repeatModeComboBox = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.helpButton = new System.Windows.Forms.Button();
            this.helpProvider = new DxpHelpProvider();
            this.SuspendLayout();
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.OkButtonClick);
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // horizontalPositionComboBox
            // 
            resources.ApplyResources(this.horizontalPositionComboBox, "horizontalPositionComboBox");
            this.horizontalPositionComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.horizontalPositionComboBox.FormattingEnabled = true;
            this.horizontalPositionComboBox.Name = "horizontalPositionComboBox";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // verticalPositionComboBox
            // 
            resources.ApplyResources(this.verticalPositionComboBox, "verticalPositionComboBox");
            this.verticalPositionComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.verticalPositionComboBox.FormattingEnabled = true;
            this.verticalPositionComboBox.Name = "verticalPositionComboBox";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // repeatModeComboBox
            // 
            resources.ApplyResources(this.repeatModeComboBox, "repeatModeComboBox");
            this.repeatModeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.repeatModeComboBox.FormattingEnabled = true;
            this.repeatModeComboBox.Name = "repeatModeComboBox";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new System.EventHandler(this.HelpButtonClick);
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // HtmlTextAreaBackgroundImageSettingsDialog
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.repeatModeComboBox);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.verticalPositionComboBox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.horizontalPositionComboBox);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.helpProvider.SetHelpString(this, resources.GetString("$this.HelpString"));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "HtmlTextAreaBackgroundImageSettingsDialog";
            this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        // Required designer variable.
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        /// <summary>
        /// Set to DropDownList in InitializeComponent, so the user can only pick listed entries and
        /// never type free text.
        /// </summary>
        private System.Windows.Forms.ComboBox horizontalPositionComboBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox verticalPositionComboBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox repeatModeComboBox;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button helpButton;
        private DxpHelpProvider helpProvider;
    }
}
