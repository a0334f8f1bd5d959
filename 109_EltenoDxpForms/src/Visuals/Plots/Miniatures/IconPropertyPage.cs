/*
 * Supplies the property dialog content for icon miniatures. IconPropertyDialogPopulator adds an
 * icon-style page and maps page titles to help topic ids, deferring to the base class for other
 * titles. IconPropertyPage binds a tray and a rules control to the icon axis, a trackbar to
 * IconSize and a combo box to TextAlignment. A trigger on IconSize and Alignment reruns
 * UpdateControls, which pushes model values into the controls. User edits write straight back to
 * the model.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots.Miniatures
{
    [DoNotUseOutsideAssembly]
    internal class IconPropertyDialogPopulator : MiniatureVisualizationPropertyDialogPopulator<IconMiniatureVisualization>
    {
        public IconPropertyDialogPopulator(IconMiniatureVisualization model)
            : base(model)
        {
        }

        public override void AddVisualizationSpecificPages(PropertyDialog dialog)
        {
            // The page is created through a factory passed to the dialog rather than built here.
            dialog.AddPage(Forms.Properties.Resources.IconStylePropertyDialogTitle,
                            context => new IconPropertyPage(this.Model, "118033"));
        }

        public override string GetHelpTopic(string propertyDialogTitle)
        {
            // Matches page titles by string equality. Titles not listed here are resolved by the
            // base class.
            if (propertyDialogTitle == Forms.Properties.Resources.GeneralPropertyDialogTitle)
                return "118002";
            if (propertyDialogTitle == Forms.Properties.Resources.DataPropertyDialogTitle)
                return "118024";
            if (propertyDialogTitle == Forms.Properties.Resources.ActionsPropertyDialogTitle)
                return "118034";
            if (propertyDialogTitle == Forms.Properties.Resources.ToolTipsPropertyDialogTitle)
                return "118016";
            return base.GetHelpTopic(propertyDialogTitle);
        }
    }

	internal class IconPropertyPage : PropertyPage
	{
		private readonly IconMiniatureVisualization model;
		/// <summary>
		/// Transaction id shared by trackbar scroll steps. It is Empty after Init and renewed each
		/// time the pointer enters the trackbar.
		/// </summary>
		private Guid stickyGuid;
		private System.ComponentModel.IContainer components = null;
		private Elteno.Dxp.Forms.Visuals.AxisTrayControl styleAxisTrayControl;
		private System.Windows.Forms.Label styleAxisLabel;
        private System.Windows.Forms.TrackBar markerSizeTrackBar;
        private System.Windows.Forms.Label iconSizeLabel;
        private StyleRulesControl styleRulesControl;
		private System.Windows.Forms.Label rulesLabel;
		private System.Windows.Forms.Label alignmentLabel;
		private System.Windows.Forms.ComboBox alignmentComboBox;

        public IconPropertyPage(IconMiniatureVisualization model, string topicId) : base(topicId)
		{
			this.model = model;
			this.Init();
		}

		private IconPropertyPage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Makes the control update itself.
		/// </summary>
		protected override void OnUpdateControls()
		{
			// Converts the relative IconSize to a trackbar position within Minimum..Maximum. The
			// designer sets Maximum to 1000 and leaves Minimum at its default.
			this.markerSizeTrackBar.Value = SizeUtilities.RelativeSizeToTrackBarValue(this.model.IconSize, this.markerSizeTrackBar.Minimum, this.markerSizeTrackBar.Maximum);

            // Combo indices 0, 1 and 2 correspond to Left, Center and Right. Any other value
            // leaves the current selection unchanged.
            switch (this.model.TextAlignment)
            {
                case TextAlign.Left:
                    this.alignmentComboBox.SelectedIndex = 0;
                    break;
                case TextAlign.Center:
                    this.alignmentComboBox.SelectedIndex = 1;
                    break;
                case TextAlign.Right:
                    this.alignmentComboBox.SelectedIndex = 2;
                    break;
            }
			base.OnUpdateControls();
		}


		private void Init()
		{
			this.InitializeComponent();

            this.styleRulesControl.Initialize(this.model.IconAxis.Rules, true, true, false, "118030");

            this.styleAxisTrayControl.AutoSize = false;
            this.styleAxisTrayControl.Init(this.model.IconAxis);

            stickyGuid = Guid.Empty;
            // Model changes to either property refresh the controls, including changes not made
            // through this page.
            var trigger = Trigger.CreatePropertyTrigger(this.model, IconMiniatureVisualization.PropertyNames.IconSize, IconMiniatureVisualization.PropertyNames.Alignment);
            this.EventManager.AddEventHandler(this.UpdateControls, trigger);

            // Fills the controls from the model once after construction.
            this.UpdateControls();
		}

        #region user interface event handling

        private void MarkerSizeTrackBar_Enter(object sender, EventArgs e)
        {
            if (this.IsUpdating) return;
            // Create sticky guid for when the user drags the trackbar thumb
            stickyGuid = Guid.NewGuid();
        }

        private void MarkerSizeTrackBar_Scroll(object sender, EventArgs e)
        {
            if (this.IsUpdating) return;
            // Each Scroll step passes the same stickyGuid, so a whole drag goes through
            // ExecuteStickyTransaction under one id.
            this.model.Transactions.ExecuteStickyTransaction(stickyGuid, () =>
            {
                this.model.IconSize = (float)SizeUtilities.TrackBarValueToRelativeSize(this.markerSizeTrackBar.Minimum, this.markerSizeTrackBar.Maximum, this.markerSizeTrackBar.Value);
            });
        }

        private void AlignmentComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The inverse of the mapping in OnUpdateControls. An index outside 0 to 2 leaves the
            // model unchanged.
            switch (this.alignmentComboBox.SelectedIndex)
            {
                case 0:
                    this.model.TextAlignment = TextAlign.Left;
                    break;
                case 1:
                    this.model.TextAlignment = TextAlign.Center;
                    break;
                case 2:
                    this.model.TextAlignment = TextAlign.Right;
                    break;
            }
        }
        #endregion

		/// <summary>
		/// Cleans up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// InitializeComponent in this class never assigns components, so it stays null unless
			// set elsewhere.
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

        #region Windows Forms Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(IconPropertyPage));
        	this.alignmentComboBox = new System.Windows.Forms.ComboBox();
        	this.alignmentLabel = new System.Windows.Forms.Label();
            this.rulesLabel = new System.Windows.Forms.Label();
            this.styleRulesControl = new StyleRulesControl();
            this.markerSizeTrackBar = new System.Windows.Forms.TrackBar();
            this.iconSizeLabel = new System.Windows.Forms.Label();
            this.styleAxisTrayControl = new Elteno.Dxp.Forms.Visuals.AxisTrayControl();
            this.styleAxisLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.markerSizeTrackBar)).BeginInit();
            this.SuspendLayout();
            // 
            // alignmentComboBox
            // 
            resources.ApplyResources(this.alignmentComboBox, "alignmentComboBox");
            this.alignmentComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.alignmentComboBox.FormattingEnabled = true;
            this.alignmentComboBox.Items.AddRange(new object[] {
            resources.GetString("alignmentComboBox.Items"),
            resources.GetString("alignmentComboBox.Items1"),
            resources.GetString("alignmentComboBox.Items2")});
            this.alignmentComboBox.Name = "alignmentComboBox";
            this.alignmentComboBox.SelectedIndexChanged += new System.EventHandler(this.AlignmentComboBox_SelectedIndexChanged);
            // 
            // alignmentLabel
            // 
            resources.ApplyResources(this.alignmentLabel, "alignmentLabel");
            this.alignmentLabel.Name = "alignmentLabel";
            // 
            // rulesLabel
            // 
            resources.ApplyResources(this.rulesLabel, "rulesLabel");
            this.rulesLabel.Name = "rulesLabel";
            // 
            // styleRulesControl
            // 
            resources.ApplyResources(this.styleRulesControl, "styleRulesControl");
            this.styleRulesControl.Name = "styleRulesControl";
            // 
            // markerSizeTrackBar
            // 
            resources.ApplyResources(this.markerSizeTrackBar, "markerSizeTrackBar");
            this.markerSizeTrackBar.Maximum = 1000;
            this.markerSizeTrackBar.Name = "markerSizeTrackBar";
            this.markerSizeTrackBar.TickFrequency = 1000;
            this.markerSizeTrackBar.TickStyle = System.Windows.Forms.TickStyle.None;
            this.markerSizeTrackBar.Scroll += new System.EventHandler(this.MarkerSizeTrackBar_Scroll);
            this.markerSizeTrackBar.MouseEnter += new System.EventHandler(this.MarkerSizeTrackBar_Enter);
            // 
            // iconSizeLabel
            // 
            resources.ApplyResources(this.iconSizeLabel, "iconSizeLabel");
            this.iconSizeLabel.Name = "iconSizeLabel";
            // 
            // styleAxisTrayControl
            // 
            this.styleAxisTrayControl.AllowDrop = true;
            resources.ApplyResources(this.styleAxisTrayControl, "styleAxisTrayControl");
            this.styleAxisTrayControl.BackColor = System.Drawing.Color.White;
            this.styleAxisTrayControl.BorderColor = System.Drawing.SystemColors.ActiveBorder;
            this.styleAxisTrayControl.Centered = false;
            this.styleAxisTrayControl.ExcludeExpressionAlias = false;
            this.styleAxisTrayControl.Name = "styleAxisTrayControl";
            this.styleAxisTrayControl.ShowBorder = true;
            this.styleAxisTrayControl.ShowCumulativeSum = false;
            this.styleAxisTrayControl.Vertical = false;
            // 
            // styleAxisLabel
            // 
            resources.ApplyResources(this.styleAxisLabel, "styleAxisLabel");
            this.styleAxisLabel.Name = "styleAxisLabel";
            // 
            // IconPropertyPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.alignmentComboBox);
            this.Controls.Add(this.alignmentLabel);
            this.Controls.Add(this.rulesLabel);
            this.Controls.Add(this.styleRulesControl);
            this.Controls.Add(this.markerSizeTrackBar);
            this.Controls.Add(this.iconSizeLabel);
            this.Controls.Add(this.styleAxisTrayControl);
            this.Controls.Add(this.styleAxisLabel);
            this.Name = "IconPropertyPage";
            ((System.ComponentModel.ISupportInitialize)(this.markerSizeTrackBar)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

        #endregion
    }
}
