/*
 * Shows a KPI visualization's sparkline and empty-tile settings as WinForms controls and writes
 * user changes back to it. A composite trigger on the plot calls UpdateControls, and the
 * OnUpdateControls override copies the plot's state into the controls. Each control handler writes
 * to the plot only when IsUpdating is false. Edits typed into the empty-tile text box are grouped
 * into a sticky transaction, keyed by a Guid that is renewed each time the box gains focus.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// Provides support for user interaction with the Appearance tab of a <see cref="KpiVisualization"/>.
	/// </summary>
	[DesignTimeVisible(false)]
	[DoNotUseOutsideAssembly]
	class KpiVisualizationAppearancePropertyPage : PropertyPage
	{
		#region Fields
		private readonly KpiVisualization plot;
		/// <summary>
		/// Key for ExecuteStickyTransaction. It is Guid.Empty until the empty-tile text box is
		/// first entered.
		/// </summary>
		private Guid stickyGuid;
		private IContainer components;
		private TimeSeriesOptionsControl timeSeriesOptionsControl;
		private CheckBox includeOrigin;
		private CheckBox showSparkline;
		private CheckBox showScale;
		private RadioButton oneScaleRadioButton;
		private RadioButton multipleScalesRadioButton;
		private Panel emptyCellsPanel;
		private Label emptyTilesTextLabel;
		private TextBox emptyTileText;
		private RadioButton blankTextOption;
		private RadioButton customTextOption;
		private ColorComboBox emptyTileColor;
		private Label emptyTilesColorLabel;
		private LabelWithDivider emptyTilesLabelDivider;
		#endregion

		#region Constructors

		/// <summary>
		/// Builds the controls only; plot stays null.
		/// </summary>
		private KpiVisualizationAppearancePropertyPage()
		{
			this.InitializeComponent();
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="KpiVisualizationAppearancePropertyPage"/> class.
        /// </summary>
        /// <param name="plot">The <see cref="KpiVisualization"/> to configure.</param>
        /// <param name="topicId">The help topic identifier for this page.</param>
        public KpiVisualizationAppearancePropertyPage(KpiVisualization plot, string topicId) : base(topicId)
		{
			this.plot = plot;
			// Throws before any control is built if plot is null.
			Robustness.ValidateArgumentNotNull("plot", plot);
			this.InitializeComponent();
			// The time-series options control is handed the plot itself and manages its own part
			// of the page.
			this.timeSeriesOptionsControl.Initialize(plot);

			// Fires on a change to IndividualScaling on any SparklineYAxisBase in the plot's
			// subtree, or to any of the five listed plot properties.
			var trigger = Trigger.CreateCompositeTrigger(
				Trigger.CreateSubTreeTrigger(plot, typeof(SparklineYAxisBase),
					new[] { SparklineYAxisBase.PropertyNames.IndividualScaling }),
				Trigger.CreatePropertyTrigger(plot, new[]
				{
					// Plot
					KpiVisualization.PropertyNames.IncludeOrigin,
					KpiVisualization.PropertyNames.ShowSparkline,
					KpiVisualization.PropertyNames.ShowSparklineScale,
					KpiVisualization.PropertyNames.EmptyTileText,
					KpiVisualization.PropertyNames.EmptyTileColorInfo
				})
				);
			EventManager.AddEventHandler(this.UpdateControls, trigger);
			// Set after InitializeComponent, so these values override the designer's
			// ShowResetButton = false.
			this.emptyTileColor.ShowResetButton = true;
			this.emptyTileColor.Palette = ColorPalette.PaletteColors;
			this.stickyGuid = Guid.Empty;
			// Initial sync so the controls reflect the plot before any trigger fires.
			this.UpdateControls();
		}
		#endregion
		
		#region Event management
		/// <summary>
		/// Performs initialization during the processing of the <c>UpdateControls</c> event.
		/// </summary>
		protected override void OnUpdateControls()
		{
			base.OnUpdateControls();
            var showSparkline = plot.ShowSparkline;
			// YAxis must be a SparklineYAxisBase, or the cast throws. Both radio buttons are
			// driven from the same flag, so exactly one ends up checked.
			this.oneScaleRadioButton.Checked = !((SparklineYAxisBase) this.plot.YAxis).IndividualScaling;
            // The scale and origin options are usable only while the sparkline is shown. The
            // showSparkline box itself stays enabled so the user can turn the sparkline back on.
            this.oneScaleRadioButton.Enabled = showSparkline;
			this.multipleScalesRadioButton.Checked = ((SparklineYAxisBase) this.plot.YAxis).IndividualScaling;
            this.multipleScalesRadioButton.Enabled = showSparkline;
            this.includeOrigin.Checked = this.plot.IncludeOrigin;
            this.includeOrigin.Enabled = showSparkline;
            this.showScale.Checked = this.plot.ShowSparklineScale;
            this.showScale.Enabled = showSparkline;
            this.showSparkline.Checked = showSparkline;
			// Null means blank. Any non-null text, including an empty string, selects custom mode.
			// When the text is null, the text box keeps its previous contents.
			if (plot.EmptyTileText == null)
				this.blankTextOption.Checked = true;
			else
			{
				this.customTextOption.Checked = true;
				this.emptyTileText.Text = plot.EmptyTileText;
			}
			this.emptyTileText.Enabled = this.customTextOption.Checked;
			this.emptyTileColor.ColorInfo = this.plot.EmptyTileColorSetting;
		}

		private void IncludeOrigin_CheckedChanged(object sender, EventArgs e)
        {
			if (!this.IsUpdating)
				this.plot.IncludeOrigin = this.includeOrigin.Checked;
        }

		private void ShowSparkline_CheckedChanged(object sender, EventArgs e)
		{
			if (!this.IsUpdating)
				this.plot.ShowSparkline = this.showSparkline.Checked;
		}

        private void ShowScale_CheckedChanged(object sender, EventArgs e)
        {
			if (!this.IsUpdating)
				this.plot.ShowSparklineScale = this.showScale.Checked;
		}

        private void MultipleScalesRadioButton_CheckedChanged(object sender, EventArgs e)
        {
			// A radio button raises CheckedChanged both when it is checked and when it is
			// unchecked. The Checked test lets only the newly selected button write the flag.
			if ((!this.IsUpdating) && this.multipleScalesRadioButton.Checked)
				((SparklineYAxisBase) this.plot.YAxis).IndividualScaling = true;
		}

        private void OneScaleRadioButton_CheckedChanged(object sender, EventArgs e)
        {
			if ((!this.IsUpdating) && this.oneScaleRadioButton.Checked)
				((SparklineYAxisBase) this.plot.YAxis).IndividualScaling = false;
		}

		private void EmptyTileTextChanged(object sender, EventArgs e)
		{
			if(this.IsUpdating)
				return;

			// Every keystroke in one focus session reuses the same Guid, so the edits share one
			// sticky transaction.
			this.plot.Transactions.ExecuteStickyTransaction(this.stickyGuid, () =>
				{
					this.plot.EmptyTileText = this.emptyTileText.Text;
				});
		}

		private void EmptyTileColorChanged(object sender, EventArgs e)
		{
			if(this.IsUpdating)
				return;
			plot.EmptyTileColorSetting = emptyTileColor.ColorInfo;
		}

		/// <summary>
		/// Only clearing is done here. Switching to custom text is handled by
		/// CustomTextOptionCheckedChanged.
		/// </summary>
		private void BlankTextOptionCheckedChanged(object sender, EventArgs e)
		{
			if(this.IsUpdating)
				return;
			if (this.blankTextOption.Checked)
				this.plot.EmptyTileText = null;
		}

		/// <summary>
		/// Copies the text box back to the plot. For example, with "N/A" in the box, choosing Blank
		/// sets EmptyTileText to null while the box keeps "N/A"; choosing Custom then restores
		/// "N/A".
		/// </summary>
		private void CustomTextOptionCheckedChanged(object sender, EventArgs e)
		{
			if(this.IsUpdating)
				return;
			this.emptyTileText.Enabled = customTextOption.Checked;
			if (this.emptyTileText.Enabled)
				this.plot.EmptyTileText = this.emptyTileText.Text;
		}

		private void EmptyTileTextEnter(object sender, EventArgs e)
		{
			// A new key per focus entry starts a separate transaction for the next editing
			// session.
			this.stickyGuid = Guid.NewGuid();
		}
		#endregion

		#region Component Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			// components may be null when the designer created no container-owned components.
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(KpiVisualizationAppearancePropertyPage));
			this.timeSeriesOptionsControl = new TimeSeriesOptionsControl();
			this.includeOrigin = new CheckBox();
			this.showSparkline = new CheckBox();
			this.showScale = new CheckBox();
			this.oneScaleRadioButton = new RadioButton();
			this.multipleScalesRadioButton = new RadioButton();
			this.emptyCellsPanel = new Panel();
			this.emptyTilesLabelDivider = new LabelWithDivider();
			this.emptyTilesColorLabel = new Label();
			this.emptyTileColor = new ColorComboBox();
			this.emptyTilesTextLabel = new Label();
			this.emptyTileText = new TextBox();
			this.blankTextOption = new RadioButton();
			this.customTextOption = new RadioButton();
			this.emptyCellsPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// timeSeriesOptionsControl
			// 
			resources.ApplyResources(this.timeSeriesOptionsControl, "timeSeriesOptionsControl");
			this.timeSeriesOptionsControl.Name = "timeSeriesOptionsControl";
			// 
			// includeOrigin
			// 
			resources.ApplyResources(this.includeOrigin, "includeOrigin");
			this.includeOrigin.Name = "includeOrigin";
			this.includeOrigin.UseVisualStyleBackColor = true;
			this.includeOrigin.CheckedChanged += new EventHandler(this.IncludeOrigin_CheckedChanged);
			// 
			// showSparkline
			// 
			resources.ApplyResources(this.showSparkline, "showSparkline");
			this.showSparkline.Name = "showSparkline";
			this.showSparkline.UseVisualStyleBackColor = true;
			this.showSparkline.CheckedChanged += new EventHandler(this.ShowSparkline_CheckedChanged);
			// 
			// showScale
			// 
			resources.ApplyResources(this.showScale, "showScale");
			this.showScale.Name = "showScale";
			this.showScale.UseVisualStyleBackColor = true;
			this.showScale.CheckedChanged += new EventHandler(this.ShowScale_CheckedChanged);
			// 
			// oneScaleRadioButton
			// 
			resources.ApplyResources(this.oneScaleRadioButton, "oneScaleRadioButton");
			this.oneScaleRadioButton.Name = "oneScaleRadioButton";
			this.oneScaleRadioButton.TabStop = true;
			this.oneScaleRadioButton.UseVisualStyleBackColor = true;
			this.oneScaleRadioButton.CheckedChanged += new EventHandler(this.OneScaleRadioButton_CheckedChanged);
			// 
			// multipleScalesRadioButton
			// 
			resources.ApplyResources(this.multipleScalesRadioButton, "multipleScalesRadioButton");
			this.multipleScalesRadioButton.Name = "multipleScalesRadioButton";
			this.multipleScalesRadioButton.TabStop = true;
			this.multipleScalesRadioButton.UseVisualStyleBackColor = true;
			this.multipleScalesRadioButton.CheckedChanged += new EventHandler(this.MultipleScalesRadioButton_CheckedChanged);
			// 
			// emptyCellsPanel
			// 
			resources.ApplyResources(this.emptyCellsPanel, "emptyCellsPanel");
			this.emptyCellsPanel.Controls.Add(this.emptyTilesLabelDivider);
			this.emptyCellsPanel.Controls.Add(this.emptyTilesColorLabel);
			this.emptyCellsPanel.Controls.Add(this.emptyTileColor);
			this.emptyCellsPanel.Controls.Add(this.emptyTilesTextLabel);
			this.emptyCellsPanel.Controls.Add(this.emptyTileText);
			this.emptyCellsPanel.Controls.Add(this.blankTextOption);
			this.emptyCellsPanel.Controls.Add(this.customTextOption);
			this.emptyCellsPanel.Name = "emptyCellsPanel";
			// 
			// emptyTilesLabelDivider
			// 
			resources.ApplyResources(this.emptyTilesLabelDivider, "emptyTilesLabelDivider");
			this.emptyTilesLabelDivider.Name = "emptyTilesLabelDivider";
			// 
			// emptyTilesColorLabel
			// 
			resources.ApplyResources(this.emptyTilesColorLabel, "emptyTilesColorLabel");
			this.emptyTilesColorLabel.Name = "emptyTilesColorLabel";
			// 
			// emptyTileColor
			// 
			this.emptyTileColor.Color = System.Drawing.Color.Empty;
			this.emptyTileColor.ColorInfo = null;
			this.emptyTileColor.DropDownHeight = 1;
			this.emptyTileColor.DropDownStyle = ComboBoxStyle.DropDownList;
			this.emptyTileColor.DropDownWidth = 1;
			this.emptyTileColor.FormattingEnabled = true;
			resources.ApplyResources(this.emptyTileColor, "emptyTileColor");
			this.emptyTileColor.Items.AddRange(new object[] { resources.GetString("emptyTileColor.Items") });
			this.emptyTileColor.Name = "emptyTileColor";
			this.emptyTileColor.ShowResetButton = false;
			this.emptyTileColor.ColorChanged += new EventHandler(this.EmptyTileColorChanged);
			// 
			// emptyTilesTextLabel
			// 
			resources.ApplyResources(this.emptyTilesTextLabel, "emptyTilesTextLabel");
			this.emptyTilesTextLabel.Name = "emptyTilesTextLabel";
			// 
			// emptyTileText
			// 
			resources.ApplyResources(this.emptyTileText, "emptyTileText");
			this.emptyTileText.Name = "emptyTileText";
			this.emptyTileText.TextChanged += new EventHandler(this.EmptyTileTextChanged);
			this.emptyTileText.Enter += new EventHandler(this.EmptyTileTextEnter);
			// 
			// blankTextOption
			// 
			resources.ApplyResources(this.blankTextOption, "blankTextOption");
			this.blankTextOption.Name = "blankTextOption";
			this.blankTextOption.TabStop = true;
			this.blankTextOption.UseVisualStyleBackColor = true;
			this.blankTextOption.CheckedChanged += new EventHandler(this.BlankTextOptionCheckedChanged);
			// 
			// customTextOption
			// 
			resources.ApplyResources(this.customTextOption, "customTextOption");
			this.customTextOption.Name = "customTextOption";
			this.customTextOption.TabStop = true;
			this.customTextOption.UseVisualStyleBackColor = true;
			this.customTextOption.CheckedChanged += new EventHandler(this.CustomTextOptionCheckedChanged);
			// 
			// KpiVisualizationAppearancePropertyPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.emptyCellsPanel);
			this.Controls.Add(this.multipleScalesRadioButton);
			this.Controls.Add(this.oneScaleRadioButton);
			this.Controls.Add(this.showScale);
			this.Controls.Add(this.showSparkline);
			this.Controls.Add(this.includeOrigin);
			this.Controls.Add(this.timeSeriesOptionsControl);
			this.Name = "KpiVisualizationAppearancePropertyPage";
			this.emptyCellsPanel.ResumeLayout(false);
			this.emptyCellsPanel.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
