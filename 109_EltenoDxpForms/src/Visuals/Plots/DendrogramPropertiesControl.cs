/*
 * Binds a property panel to one dendrogram of a heat map, either the column or the row dendrogram,
 * and keeps the two in step in both directions. Init must run first, because every other method
 * reads the plot and dendrogram fields it sets. UpdateControls copies the dendrogram's state into
 * the widgets while isUpdating is raised. Each change handler returns early while that flag is
 * set; otherwise it writes its widget's value straight back to the dendrogram. The two buttons
 * open modal dialogs whose results are applied only on OK.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// Control to be used in dendrograms.
	/// </summary>
	[DesignTimeVisible(false), DoNotUseOutsideAssemblyAttribute]
	internal class DendrogramPropertiesControl : UserControl
	{
		#region Private Variables

		/// <summary>
		/// Designer container; Dispose disposes it and sets it to null.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label pruneColorBLabel;
		private System.Windows.Forms.Label pruneColorALabel;
		private System.Windows.Forms.Label pruneLineColorLabel;
		private System.Windows.Forms.CheckBox logScaleCheckBox;
		private System.Windows.Forms.CheckBox showDendrogramCheckBox;
        private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.Button settingsButton;
		private System.Windows.Forms.CheckBox showPruneLineCheckBox;
        private System.Windows.Forms.Button exportButton;
        private System.Windows.Forms.RadioButton posRightRadioButton;
        private System.Windows.Forms.RadioButton posLeftRadioButton;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.RadioButton importedRadioButton;
        private System.Windows.Forms.RadioButton calculatedRadioButton;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox updateGroupBox;
        private System.Windows.Forms.RadioButton updateManualRadioButton;
        private System.Windows.Forms.RadioButton updateAutoRadioButton;
        /// <summary>
        /// Receives the same dendrogram in Init and is enabled only when the dendrogram uses an
        /// imported data table.
        /// </summary>
        private DendrogramDataTableTrayControl dendrogramDataTableTrayControl;
        private ColorComboBox pruneLineColorComboBox;
        private ColorComboBox pruneColorAComboBox;
        private ColorComboBox pruneColorBComboBox;
        /// <summary>
        /// True when the column dendrogram is edited; it reverses how the two position radio
        /// buttons map to ScaleDock values.
        /// </summary>
        private bool horizontal = false;
        /// <summary>
        /// The dendrogram every handler writes to; null until Init and again after Dispose.
        /// </summary>
        private Dendrogram dendrogram = null;
        private HeatMap plot = null;
        /// <summary>
        /// Raised for the whole of UpdateControls so that setting Checked and Color there does not
        /// feed back into the dendrogram through the handlers.
        /// </summary>
        private bool isUpdating = false;
		#endregion

		#region Constructor

		/// <summary>
		/// Default contstructor.
		/// </summary>
		public DendrogramPropertiesControl()
		{
			// Creates the widgets and wires their events; plot and dendrogram stay null until Init
			// is called.
			InitializeComponent();
		}

        /// <summary>
        /// Initilize the dendrogram page
        /// </summary>
        /// <param name="heatMap">The heatmap with the dendrogram</param>
        /// <param name="horizontal">If the dendrogram is horizontal</param>
        public void Init(HeatMap heatMap, bool horizontal)
        {
            // heatMap is checked for null before any field is assigned.
            Robustness.ValidateArgumentNotNull("heatMap", heatMap);
            this.plot = heatMap;

            // One pair of radio buttons serves both orientations; only their texts change, to
            // Top/Bottom for columns and Left/Right for rows.
            if (horizontal)
            {
                this.dendrogram = heatMap.ColumnDendrogram;
                this.horizontal = true;

                this.showDendrogramCheckBox.Text = Properties.Resources.ShowColumnDendrogram;
                this.posLeftRadioButton.Text = Properties.Resources.PositionTop;
                this.posRightRadioButton.Text = Properties.Resources.PositionBottom;
            }
            else
            {
                this.dendrogram = heatMap.RowDendrogram;
                this.horizontal = false;

                this.showDendrogramCheckBox.Text = Properties.Resources.ShowRowDendrogram;
                this.posLeftRadioButton.Text = Properties.Resources.PositionLeft;
                this.posRightRadioButton.Text = Properties.Resources.PositionRight;
            }

            // AutoSize is switched off after the tray control has been initialised with the
            // dendrogram.
            this.dendrogramDataTableTrayControl.Init(this.dendrogram);
            this.dendrogramDataTableTrayControl.AutoSize = false;
        }
		#endregion

		#region Public Methods

		/// <summary>
		/// Update the controls according to the heatmap.
		/// </summary>
		internal void UpdateControls()
		{
            // The flag is raised before the first widget is touched, because each Checked or Color
            // assignment below raises a change event.
            this.isUpdating = true;
            bool dendrogramVisible = this.dendrogram.Visible;
            bool manualUpdate = this.dendrogram.ManualUpdate;
            bool useImported = this.dendrogram.UseDataTable;
            // posFirst is true when the dendrogram is docked Near; the position buttons are
            // derived from it further down.
            bool posFirst = this.dendrogram.Dock == ScaleDock.Near;

            // Under trellising all option widgets are disabled. Otherwise they follow visibility.
            // In neither branch is the show checkbox or any colour combo box enabled or disabled
            // here.
            if (!plot.Trellis.IsTrellising)
            {
                this.calculatedRadioButton.Enabled = dendrogramVisible;
                this.settingsButton.Enabled = dendrogramVisible;
                this.exportButton.Enabled = dendrogramVisible;
                this.calculatedRadioButton.Enabled = dendrogramVisible;
                this.importedRadioButton.Enabled = dendrogramVisible;
                // The net rule for a visible dendrogram: settings and the update mode apply only
                // to a calculated dendrogram, export also needs DendrogramIsComputed, and the data
                // table tray applies only to an imported table.
                this.settingsButton.Enabled = dendrogramVisible && !useImported;
                this.exportButton.Enabled = dendrogramVisible && !useImported && this.dendrogram.DendrogramIsComputed;
                this.dendrogramDataTableTrayControl.Enabled = dendrogramVisible && useImported;
                this.updateManualRadioButton.Enabled = dendrogramVisible && !useImported;
                this.updateAutoRadioButton.Enabled = dendrogramVisible && !useImported;
                this.logScaleCheckBox.Enabled = dendrogramVisible;
                this.showPruneLineCheckBox.Enabled = dendrogramVisible;
                this.posLeftRadioButton.Enabled = dendrogramVisible;
                this.posRightRadioButton.Enabled = dendrogramVisible;
            }
            else
            {
                this.calculatedRadioButton.Enabled = false;
                this.settingsButton.Enabled = false;
                this.exportButton.Enabled = false;
                this.calculatedRadioButton.Enabled = false;
                this.importedRadioButton.Enabled = false;
                this.settingsButton.Enabled = false;
                this.exportButton.Enabled = false;
                this.dendrogramDataTableTrayControl.Enabled = false;
                this.updateManualRadioButton.Enabled = false;
                this.updateAutoRadioButton.Enabled = false;
                this.logScaleCheckBox.Enabled = false;
                this.showPruneLineCheckBox.Enabled = false;
                this.posLeftRadioButton.Enabled = false;
                this.posRightRadioButton.Enabled = false;
            }

            // Values are copied whether or not a widget is enabled, so disabled widgets still show
            // the current state.
            this.showDendrogramCheckBox.Checked = dendrogramVisible;
            this.calculatedRadioButton.Checked = !useImported;
            this.importedRadioButton.Checked = useImported;
            this.updateManualRadioButton.Checked = manualUpdate;
            this.updateAutoRadioButton.Checked = !manualUpdate;
            this.logScaleCheckBox.Checked = this.dendrogram.LogScale;
            this.showPruneLineCheckBox.Checked = this.dendrogram.ShowPruningLine;
            // Example: for the column dendrogram docked Near, posFirst is true, so the left button
            // (Top) is cleared and the right button (Bottom) is checked. For the row dendrogram
            // Near checks the left button. This matches the mapping in the two position handlers.
            this.posLeftRadioButton.Checked = horizontal ? !posFirst : posFirst;
            this.posRightRadioButton.Checked = horizontal ? posFirst : !posFirst;
            // Each colour box gets its palette before its colour is set.
            this.pruneLineColorComboBox.Palette = ColorPalette.PaletteColors;
            this.pruneLineColorComboBox.Color = this.dendrogram.PruningLineColor;
            this.pruneColorAComboBox.Palette = ColorPalette.PaletteColors;
            this.pruneColorAComboBox.Color = this.dendrogram.PruningColorA;
            this.pruneColorBComboBox.Palette = ColorPalette.PaletteColors;
            this.pruneColorBComboBox.Color = this.dendrogram.PruningColorB;

            // Lowered only after the last widget is set; from here on, user edits reach the
            // dendrogram.
            this.isUpdating = false;
		}
        #endregion

        #region Private Methods

        /// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// When managed disposal is requested, the designer components are released and the
			// references to the heat map and dendrogram are dropped.
			if( disposing )
			{
				if( components != null )
				{
					components.Dispose();
                    components = null;
				}
                this.plot = null;
                this.dendrogram = null;
			}
			base.Dispose( disposing );
		}

		#region Checkbox Methods
		/// <summary>
		/// Called when the check status of the showDendrogramCheckBox is changed.
		/// </summary>
		private void ShowDendrogramCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			// Every handler below starts with the same guard, so refreshes made by UpdateControls
			// are ignored.
			if (this.isUpdating)
				return;

            this.dendrogram.Visible = this.showDendrogramCheckBox.Checked;
		}

		/// <summary>
		/// Called when the check status of the logScaleCheckBox is changed.
		/// </summary>
		private void LogScaleCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			// Wired to CheckStateChanged; the checkbox value is copied to LogScale.
			if (this.isUpdating)
				return;

			this.dendrogram.LogScale = this.logScaleCheckBox.Checked;
		}

		/// <summary>
		/// Update the manual update variabel.
		/// </summary>
		private void UpdateManualRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			if (this.isUpdating)
				return;

            // Switching a radio pair raises CheckedChanged on both buttons. Acting only on the
            // newly checked one gives one write per switch.
            if (this.updateManualRadioButton.Checked)
                this.dendrogram.ManualUpdate = true;
		}

		/// <summary>
		/// Update the automatic update variabel.
		/// </summary>
		private void UpdateAutoRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			// This handler is wired to Click rather than CheckedChanged; it still writes only when
			// the button ends up checked.
			if (this.isUpdating)
				return;

			if (this.updateAutoRadioButton.Checked)
			    this.dendrogram.ManualUpdate = false;
		}
        /// <summary>
        /// Change if a imported server data table should be used.
        /// </summary>
        private void ImportRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (this.isUpdating)
                return;

            // Dependent widgets such as the settings button and the tray are not re-enabled here;
            // that happens only when UpdateControls runs again.
            if (this.importedRadioButton.Checked)
                this.dendrogram.UseDataTable = true;
        }

        /// <summary>
        /// Change the if the prun line should be shown.
        /// </summary>
        private void ShowPruneLineCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (this.isUpdating)
                return;

            // Wired to CheckStateChanged; the checkbox value is copied to ShowPruningLine.
            this.dendrogram.ShowPruningLine = this.showPruneLineCheckBox.Checked;
        }

        /// <summary>
        /// Change the position of the dendrogram.
        /// </summary>
        private void PosLeftRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (this.isUpdating)
                return;

            // For the column dendrogram the left button is labelled Top and sets Far; for the row
            // dendrogram it sets Near.
            if (this.posLeftRadioButton.Checked)
                this.dendrogram.Dock = horizontal ? ScaleDock.Far : ScaleDock.Near;
        }

        /// <summary>
        /// Change the position of the dendrogram.
        /// </summary>
        private void PosRightRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (this.isUpdating)
                return;

            // This is the mirror of the left button: Near for the column dendrogram (Bottom), Far
            // for the row dendrogram (Right).
            if (this.posRightRadioButton.Checked)
                this.dendrogram.Dock = horizontal ? ScaleDock.Near : ScaleDock.Far;
        }

        /// <summary>
        /// Change if the heatmaps dendrogram should be used.
        /// </summary>
        private void CalculatedRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (this.isUpdating)
                return;

            // Clearing UseDataTable makes the dendrogram use its own clustering instead of an
            // imported table.
            if (this.calculatedRadioButton.Checked)
                this.dendrogram.UseDataTable = false;
        }
		#endregion

		#region ComboBox Methods

        /// <summary>
        /// Called when a new color has been selected from the pruning line color combo box.
        /// </summary>
        private void PruneLineColorComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // The three colour handlers are wired to ColorChanged and copy the box's Color into
            // the matching pruning colour.
            if (isUpdating)
                return;

            this.dendrogram.PruningLineColor = this.pruneLineColorComboBox.Color;
        }

        /// <summary>
        /// Called when a new color has been selected from the color A pruning color combo box.
        /// </summary>
        private void PruneColorAComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (isUpdating)
                return;

            // This is pruning colour A, the second of the three colour settings.
            this.dendrogram.PruningColorA = this.pruneColorAComboBox.Color;
        }
        /// <summary>
        /// Called when a new color has been selected from the color B pruning color combo box.
        /// </summary>
        private void PruneColorBComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (isUpdating)
                return;

            // This is pruning colour B, the third colour setting.
            this.dendrogram.PruningColorB = this.pruneColorBComboBox.Color;
        }
		#endregion

		#region Buttons Methods
		/// <summary>
		/// Opens a settings dialog.
		/// </summary>
		private void SettingsButton_Click(object sender, System.EventArgs e)
		{
            // The dialog starts from the current clustering settings and is then given the
            // empty-value replacement and normalization.
            using (EditClusteringSettingsForm settingsDialog = new EditClusteringSettingsForm(this.dendrogram.ClusteringSettings))
            {
                settingsDialog.Init(this.dendrogram.EmptyValueReplacement, this.dendrogram.Normalization);
                // All three values are written back together only on OK. Any other result leaves
                // the dendrogram unchanged, and the using block disposes the dialog either way.
                if (settingsDialog.ShowDialog(this) == DialogResult.OK)
                {
                    this.dendrogram.ClusteringSettings = settingsDialog.Settings;
                    this.dendrogram.EmptyValueReplacement = settingsDialog.EmptyValueReplacement;
                    this.dendrogram.Normalization = settingsDialog.Normalization;
                }
            }
		}

        /// <summary>
        /// Export the dendrogram clustering as a new data table
        /// </summary>
        private void ExportButton_Click(object sender, EventArgs e)
        {
            // The dialog receives the dendrogram; the export runs only on OK, with the table name
            // the user entered.
            using (HeatMapExportDendrogramDialog dialog = new HeatMapExportDendrogramDialog(this.dendrogram))
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    this.dendrogram.ExportClusteringAsDataTable(dialog.TableName);
                }
            }
        }

		#endregion

        #region Windows Form Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DendrogramPropertiesControl));
            this.showDendrogramCheckBox = new System.Windows.Forms.CheckBox();
            this.pruneColorBLabel = new System.Windows.Forms.Label();
            this.pruneColorALabel = new System.Windows.Forms.Label();
            this.pruneLineColorLabel = new System.Windows.Forms.Label();
            this.logScaleCheckBox = new System.Windows.Forms.CheckBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.showPruneLineCheckBox = new System.Windows.Forms.CheckBox();
            this.pruneColorBComboBox = new Elteno.Dxp.Forms.Visuals.ColorComboBox();
            this.pruneColorAComboBox = new Elteno.Dxp.Forms.Visuals.ColorComboBox();
            this.pruneLineColorComboBox = new Elteno.Dxp.Forms.Visuals.ColorComboBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.dendrogramDataTableTrayControl = new Elteno.Dxp.Forms.Visuals.Plots.DendrogramDataTableTrayControl();
            this.exportButton = new System.Windows.Forms.Button();
            this.settingsButton = new System.Windows.Forms.Button();
            this.importedRadioButton = new System.Windows.Forms.RadioButton();
            this.calculatedRadioButton = new System.Windows.Forms.RadioButton();
            this.updateGroupBox = new System.Windows.Forms.GroupBox();
            this.updateAutoRadioButton = new System.Windows.Forms.RadioButton();
            this.updateManualRadioButton = new System.Windows.Forms.RadioButton();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.posRightRadioButton = new System.Windows.Forms.RadioButton();
            this.posLeftRadioButton = new System.Windows.Forms.RadioButton();
            this.groupBox3.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.updateGroupBox.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.SuspendLayout();
            // 
            // showDendrogramCheckBox
            // 
            resources.ApplyResources(this.showDendrogramCheckBox, "showDendrogramCheckBox");
            this.showDendrogramCheckBox.Name = "showDendrogramCheckBox";
            this.showDendrogramCheckBox.UseVisualStyleBackColor = true;
            this.showDendrogramCheckBox.CheckedChanged += new System.EventHandler(this.ShowDendrogramCheckBox_CheckedChanged);
            // 
            // pruneColorBLabel
            // 
            resources.ApplyResources(this.pruneColorBLabel, "pruneColorBLabel");
            this.pruneColorBLabel.Name = "pruneColorBLabel";
            // 
            // pruneColorALabel
            // 
            resources.ApplyResources(this.pruneColorALabel, "pruneColorALabel");
            this.pruneColorALabel.Name = "pruneColorALabel";
            // 
            // pruneLineColorLabel
            // 
            resources.ApplyResources(this.pruneLineColorLabel, "pruneLineColorLabel");
            this.pruneLineColorLabel.Name = "pruneLineColorLabel";
            // 
            // logScaleCheckBox
            // 
            resources.ApplyResources(this.logScaleCheckBox, "logScaleCheckBox");
            this.logScaleCheckBox.Name = "logScaleCheckBox";
            this.logScaleCheckBox.UseVisualStyleBackColor = true;
            this.logScaleCheckBox.CheckStateChanged += new System.EventHandler(this.LogScaleCheckBox_CheckedChanged);
            // 
            // groupBox3
            // 
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.Controls.Add(this.pruneColorBLabel);
            this.groupBox3.Controls.Add(this.pruneColorALabel);
            this.groupBox3.Controls.Add(this.pruneLineColorLabel);
            this.groupBox3.Controls.Add(this.pruneColorBComboBox);
            this.groupBox3.Controls.Add(this.pruneColorAComboBox);
            this.groupBox3.Controls.Add(this.pruneLineColorComboBox);
            this.groupBox3.Controls.Add(this.showPruneLineCheckBox);
            this.groupBox3.Controls.Add(this.logScaleCheckBox);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;
            // 
            // showPruneLineCheckBox
            // 
            resources.ApplyResources(this.showPruneLineCheckBox, "showPruneLineCheckBox");
            this.showPruneLineCheckBox.Name = "showPruneLineCheckBox";
            this.showPruneLineCheckBox.UseVisualStyleBackColor = true;
            this.showPruneLineCheckBox.CheckStateChanged += new System.EventHandler(this.ShowPruneLineCheckBox_CheckedChanged);
            // 
            // pruneColorBComboBox
            // 
            this.pruneColorBComboBox.Color = System.Drawing.Color.Empty;
            this.pruneColorBComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.pruneColorBComboBox.DropDownHeight = 1;
            this.pruneColorBComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.pruneColorBComboBox.DropDownWidth = 1;
            this.pruneColorBComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.pruneColorBComboBox, "pruneColorBComboBox");
            this.pruneColorBComboBox.Name = "pruneColorBComboBox";
            this.pruneColorBComboBox.ColorChanged += new System.EventHandler(this.PruneColorBComboBox_SelectedIndexChanged);
            // 
            // pruneColorAComboBox
            // 
            this.pruneColorAComboBox.Color = System.Drawing.Color.Empty;
            this.pruneColorAComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.pruneColorAComboBox.DropDownHeight = 1;
            this.pruneColorAComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.pruneColorAComboBox.DropDownWidth = 1;
            this.pruneColorAComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.pruneColorAComboBox, "pruneColorAComboBox");
            this.pruneColorAComboBox.Name = "pruneColorAComboBox";
            this.pruneColorAComboBox.ColorChanged += new System.EventHandler(this.PruneColorAComboBox_SelectedIndexChanged);
            // 
            // pruneLineColorComboBox
            // 
            this.pruneLineColorComboBox.Color = System.Drawing.Color.Empty;
            this.pruneLineColorComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.pruneLineColorComboBox.DropDownHeight = 1;
            this.pruneLineColorComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.pruneLineColorComboBox.DropDownWidth = 1;
            this.pruneLineColorComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.pruneLineColorComboBox, "pruneLineColorComboBox");
            this.pruneLineColorComboBox.Name = "pruneLineColorComboBox";
            this.pruneLineColorComboBox.ColorChanged += new System.EventHandler(this.PruneLineColorComboBox_SelectedIndexChanged);
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.dendrogramDataTableTrayControl);
            this.groupBox1.Controls.Add(this.exportButton);
            this.groupBox1.Controls.Add(this.settingsButton);
            this.groupBox1.Controls.Add(this.importedRadioButton);
            this.groupBox1.Controls.Add(this.calculatedRadioButton);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // dendrogramDataTableTrayControl
            // 
            this.dendrogramDataTableTrayControl.AllowDrop = true;
            resources.ApplyResources(this.dendrogramDataTableTrayControl, "dendrogramDataTableTrayControl");
            this.dendrogramDataTableTrayControl.BackColor = System.Drawing.Color.White;
            this.dendrogramDataTableTrayControl.BorderColor = System.Drawing.SystemColors.ActiveBorder;
            this.dendrogramDataTableTrayControl.Centered = false;
            this.dendrogramDataTableTrayControl.Name = "dendrogramDataTableTrayControl";
            this.dendrogramDataTableTrayControl.ShowBorder = true;
            this.dendrogramDataTableTrayControl.Vertical = false;
            // 
            // exportButton
            // 
            resources.ApplyResources(this.exportButton, "exportButton");
            this.exportButton.Name = "exportButton";
            this.exportButton.UseVisualStyleBackColor = true;
            this.exportButton.Click += new System.EventHandler(this.ExportButton_Click);
            // 
            // settingsButton
            // 
            resources.ApplyResources(this.settingsButton, "settingsButton");
            this.settingsButton.Name = "settingsButton";
            this.settingsButton.UseVisualStyleBackColor = true;
            this.settingsButton.Click += new System.EventHandler(this.SettingsButton_Click);
            // 
            // importedRadioButton
            // 
            resources.ApplyResources(this.importedRadioButton, "importedRadioButton");
            this.importedRadioButton.Name = "importedRadioButton";
            this.importedRadioButton.TabStop = true;
            this.importedRadioButton.UseVisualStyleBackColor = true;
            this.importedRadioButton.CheckedChanged += new System.EventHandler(this.ImportRadioButton_CheckedChanged);
            // 
            // calculatedRadioButton
            // 
            resources.ApplyResources(this.calculatedRadioButton, "calculatedRadioButton");
            this.calculatedRadioButton.Name = "calculatedRadioButton";
            this.calculatedRadioButton.TabStop = true;
            this.calculatedRadioButton.UseVisualStyleBackColor = true;
            this.calculatedRadioButton.CheckedChanged += new System.EventHandler(this.CalculatedRadioButton_CheckedChanged);
            // 
            // updateGroupBox
            // 
            resources.ApplyResources(this.updateGroupBox, "updateGroupBox");
            this.updateGroupBox.Controls.Add(this.updateAutoRadioButton);
            this.updateGroupBox.Controls.Add(this.updateManualRadioButton);
            this.updateGroupBox.Name = "updateGroupBox";
            this.updateGroupBox.TabStop = false;
            // 
            // updateAutoRadioButton
            // 
            resources.ApplyResources(this.updateAutoRadioButton, "updateAutoRadioButton");
            this.updateAutoRadioButton.Name = "updateAutoRadioButton";
            this.updateAutoRadioButton.TabStop = true;
            this.updateAutoRadioButton.UseVisualStyleBackColor = true;
            this.updateAutoRadioButton.Click += new System.EventHandler(this.UpdateAutoRadioButton_CheckedChanged);
            // 
            // updateManualRadioButton
            // 
            resources.ApplyResources(this.updateManualRadioButton, "updateManualRadioButton");
            this.updateManualRadioButton.Name = "updateManualRadioButton";
            this.updateManualRadioButton.TabStop = true;
            this.updateManualRadioButton.UseVisualStyleBackColor = true;
            this.updateManualRadioButton.CheckedChanged += new System.EventHandler(this.UpdateManualRadioButton_CheckedChanged);
            // 
            // groupBox4
            // 
            resources.ApplyResources(this.groupBox4, "groupBox4");
            this.groupBox4.Controls.Add(this.posRightRadioButton);
            this.groupBox4.Controls.Add(this.posLeftRadioButton);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.TabStop = false;
            // 
            // posRightRadioButton
            // 
            resources.ApplyResources(this.posRightRadioButton, "posRightRadioButton");
            this.posRightRadioButton.Name = "posRightRadioButton";
            this.posRightRadioButton.TabStop = true;
            this.posRightRadioButton.UseVisualStyleBackColor = true;
            this.posRightRadioButton.CheckedChanged += new System.EventHandler(this.PosRightRadioButton_CheckedChanged);
            // 
            // posLeftRadioButton
            // 
            resources.ApplyResources(this.posLeftRadioButton, "posLeftRadioButton");
            this.posLeftRadioButton.Name = "posLeftRadioButton";
            this.posLeftRadioButton.TabStop = true;
            this.posLeftRadioButton.UseVisualStyleBackColor = true;
            this.posLeftRadioButton.CheckedChanged += new System.EventHandler(this.PosLeftRadioButton_CheckedChanged);
            // 
            // DendrogramPropertiesControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.updateGroupBox);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.showDendrogramCheckBox);
            this.Name = "DendrogramPropertiesControl";
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.updateGroupBox.ResumeLayout(false);
            this.updateGroupBox.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
        #endregion
        
		#endregion
	}
}
