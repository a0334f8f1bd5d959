namespace Elteno.Dxp.Forms.Visuals.Plots
{
	using System;
	using Elteno.Dxp.Framework.License;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Application.Visuals;
	using Elteno.Dxp.Framework.Licenses;

	[System.ComponentModel.DesignTimeVisible(false)]
	[DoNotUseOutsideAssembly]
	internal class TableAppearancePropertyPage : PropertyPage
	{
		private TablePlotBase plot;

		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				if ( components != null )
				{
					components.Dispose();
				}
				plot = null;
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.Windows.Forms.CheckBox ShowGridlines;
        private System.Windows.Forms.NumericUpDown frozenCountUpDown;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label RowHeightLabel;
        private System.Windows.Forms.NumericUpDown RowHeightUpDown;
        private System.Windows.Forms.NumericUpDown HeaderHeightUpDown;
        private System.Windows.Forms.Label HeaderHeightLabel;
        private System.Windows.Forms.GroupBox OrientationGroupBox;
        private System.Windows.Forms.RadioButton OrientationHorizontal;
        private System.Windows.Forms.RadioButton OrientationVertical;
        private System.Windows.Forms.RadioButton OrientationAutomatic;
        private System.Windows.Forms.CheckBox AllowTableDataExportCheckBox;
        private System.Windows.Forms.CheckBox useSeparateColorForMarkedItems;

        /// <summary>
        /// Parameterless constructors are created to facilitate testing and designer support
        /// but are not intended to be used by user code.
        /// </summary>
        private TableAppearancePropertyPage()
        {
            this.InitializeComponent();
        }

        /// <summary>
		/// Initializes a new instance of the <see cref="TableAppearancePropertyPage"/> class.
        /// </summary>
        /// <param name="plot">The plot.</param>
        /// <param name="topicId">The topic id.</param>
        public TableAppearancePropertyPage(TablePlotBase plot, string topicId)
            : base(topicId)
        {
            this.InitializeComponent();
            this.HeaderHeightUpDown.Maximum = 100;
            this.HeaderHeightUpDown.Minimum = 1;
            this.RowHeightUpDown.Maximum = 100;
            this.RowHeightUpDown.Minimum = 1;
            this.plot = plot;
            this.frozenCountUpDown.ValueChanged += new EventHandler(this.FrozenCountUpDown_ValueChanged);
            Elteno.Dxp.Framework.DocumentModel.Trigger[] triggers = new Elteno.Dxp.Framework.DocumentModel.Trigger[]
            {
                Elteno.Dxp.Framework.DocumentModel.Trigger.CreatePropertyTrigger(this.plot, TablePlotBase.PropertyNames.FrozenCount,
                    TablePlotBase.PropertyNames.CellBorderStyle,
                    TablePlotBase.PropertyNames.RowHeight,
                    TablePlotBase.PropertyNames.HeaderHeight,
                    TablePlotBase.PropertyNames.WrapHeaderText,
                    TablePlotBase.PropertyNames.WrapCellText,
                    Elteno.Dxp.Application.Visuals.Visualization.PropertyNames.UseSeparateColorForMarkedItems)
            };
            this.EventManager.AddEventHandler(new Elteno.Dxp.Framework.DocumentModel.ExternalEventHandler(this.UpdateControls), triggers);
            this.UpdateControls();
        }

        #region Overrides

        /// <summary>
        /// Updates controls
        /// </summary>
        protected override void OnUpdateControls()
        {
            base.OnUpdateControls();
            this.frozenCountUpDown.Maximum = plot.TableColumns.Count;
            this.frozenCountUpDown.Value = Math.Min(plot.FrozenCount, plot.TableColumns.Count);
            this.ShowGridlines.Checked = (this.plot.CellBorderStyle == TablePlotBase.BorderStyle.Solid);
            this.RowHeightUpDown.Value = this.plot.RowHeight;
            this.HeaderHeightUpDown.Value = this.plot.HeaderHeight;

            LicenseManager licenseManager = plot.Context.GetService<LicenseManager>();
            this.AllowTableDataExportCheckBox.Enabled = licenseManager.IsEnabled(LicensedFeatures.Exportability);
            this.AllowTableDataExportCheckBox.Checked = plot.ExportDataEnabledInternal;

            DetailsOnDemandTablePlot doTable = plot as DetailsOnDemandTablePlot;

            if (doTable != null)
            {
                useSeparateColorForMarkedItems.Enabled = false;
                this.OrientationGroupBox.Visible = true;
                switch (doTable.DisplayOrientationMode)
                {
                    case DetailsOnDemandTablePlot.DisplayOrientation.Automatic:
                        this.OrientationAutomatic.Checked = true;
                        this.OrientationVertical.Checked = false;
                        this.OrientationHorizontal.Checked = false;
                        break;
                    case DetailsOnDemandTablePlot.DisplayOrientation.VerticalHeaders:
                        this.OrientationAutomatic.Checked = false;
                        this.OrientationVertical.Checked = true;
                        this.OrientationHorizontal.Checked = false;
                        break;
                    case DetailsOnDemandTablePlot.DisplayOrientation.HorizontalHeaders:
                        this.OrientationAutomatic.Checked = false;
                        this.OrientationVertical.Checked = false;
                        this.OrientationHorizontal.Checked = true;
                        break;
                }
            }
            else
            {
                this.OrientationGroupBox.Visible = false;
            }

            useSeparateColorForMarkedItems.Checked = plot.UseSeparateColorForMarkedItems;
        }

        #region NavigateTo

        /// <summary>
        /// NavigateTo(PropertyPath)
        /// </summary>
        /// <param name="context">The property context</param>
        protected override void NavigateToCore(PropertyContext context)
        {
				if (context.PropertyName != null && context.PropertyName.Equals(TablePlotBase.PropertyNames.RowHeight))
                {
                    this.RowHeightUpDown.Focus();
                    this.RowHeightUpDown.Select(0, this.RowHeightUpDown.Text.Length);
                    return;
                }
            base.NavigateToCore( context );
        }

        #endregion

        #endregion

        #region Event handlers

        /// <summary>
        /// Called when the value in the frozen column count control changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FrozenCountUpDown_ValueChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
            {
                return;
            }
            this.plot.FrozenCount = (int)this.frozenCountUpDown.Value;
        }

		private void ShowGridLines_CheckedChanged(object sender, System.EventArgs e)
		{
			if ( IsUpdating )
			{
				return;
			}

            this.plot.CellBorderStyle = ShowGridlines.Checked ? TablePlotBase.BorderStyle.Solid : TablePlotBase.BorderStyle.None;
		}

        private void HeaderHeightUpDown_ValueChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
                return;
            this.plot.HeaderHeight = (int)this.HeaderHeightUpDown.Value;
        }

        private void RowHeightUpDown_ValueChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
                return;
            this.plot.RowHeight = (int)this.RowHeightUpDown.Value;
        }

        private void OrientationAutomatic_CheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
                return;
            SetColumnOrientation();
        }

        private void OrientationHorizontally_CheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
                return;
            SetColumnOrientation();
        }

        private void OrientationVertically_CheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
                return;
            SetColumnOrientation();
        }

        /// <summary>
		/// Enables or disables the data export functionality in the table plot.
		/// </summary>
		/// <param name="sender">The sender object.</param>
		/// <param name="e">The event arguments.</param>
        private void AllowDataExportCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
                return;

            this.plot.ExportDataEnabledInternal = AllowTableDataExportCheckBox.Checked;
		}

        private void SetColumnOrientation()
        {
            if (!(this.plot is DetailsOnDemandTablePlot))
                return;

            DetailsOnDemandTablePlot plot = (DetailsOnDemandTablePlot)this.plot;
            DetailsOnDemandTablePlot.DisplayOrientation currentState = DetailsOnDemandTablePlot.DisplayOrientation.Automatic;

            if (OrientationAutomatic.Checked)
                currentState = DetailsOnDemandTablePlot.DisplayOrientation.Automatic;
            else if (OrientationVertical.Checked)
                currentState = DetailsOnDemandTablePlot.DisplayOrientation.VerticalHeaders;
            else if (OrientationHorizontal.Checked)
                currentState = DetailsOnDemandTablePlot.DisplayOrientation.HorizontalHeaders;

            if (currentState != plot.DisplayOrientationMode)
                plot.DisplayOrientationMode = currentState;
        }

        private void UseSeparateColorForMarkedItemsdCheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
                return;
            this.plot.UseSeparateColorForMarkedItems = useSeparateColorForMarkedItems.Checked;
        }

        #endregion
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
	        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TableAppearancePropertyPage));
            this.ShowGridlines = new System.Windows.Forms.CheckBox();
            this.frozenCountUpDown = new System.Windows.Forms.NumericUpDown();
            this.label4 = new System.Windows.Forms.Label();
            this.RowHeightLabel = new System.Windows.Forms.Label();
            this.RowHeightUpDown = new System.Windows.Forms.NumericUpDown();
            this.HeaderHeightUpDown = new System.Windows.Forms.NumericUpDown();
            this.HeaderHeightLabel = new System.Windows.Forms.Label();
            this.OrientationGroupBox = new System.Windows.Forms.GroupBox();
            this.OrientationHorizontal = new System.Windows.Forms.RadioButton();
            this.OrientationVertical = new System.Windows.Forms.RadioButton();
            this.OrientationAutomatic = new System.Windows.Forms.RadioButton();
            this.AllowTableDataExportCheckBox = new System.Windows.Forms.CheckBox();
            this.useSeparateColorForMarkedItems = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.frozenCountUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.RowHeightUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.HeaderHeightUpDown)).BeginInit();
            this.OrientationGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // ShowGridlines
            // 
            resources.ApplyResources(this.ShowGridlines, "ShowGridlines");
            this.ShowGridlines.Name = "ShowGridlines";
            this.ShowGridlines.UseVisualStyleBackColor = true;
            this.ShowGridlines.CheckedChanged += new System.EventHandler(this.ShowGridLines_CheckedChanged);
            // 
            // frozenCountUpDown
            // 
            resources.ApplyResources(this.frozenCountUpDown, "frozenCountUpDown");
            this.frozenCountUpDown.Name = "frozenCountUpDown";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // RowHeightLabel
            // 
            resources.ApplyResources(this.RowHeightLabel, "RowHeightLabel");
            this.RowHeightLabel.Name = "RowHeightLabel";
            // 
            // RowHeightUpDown
            // 
            resources.ApplyResources(this.RowHeightUpDown, "RowHeightUpDown");
            this.RowHeightUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.RowHeightUpDown.Name = "RowHeightUpDown";
            this.RowHeightUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.RowHeightUpDown.ValueChanged += new System.EventHandler(this.RowHeightUpDown_ValueChanged);
            // 
            // HeaderHeightUpDown
            // 
            resources.ApplyResources(this.HeaderHeightUpDown, "HeaderHeightUpDown");
            this.HeaderHeightUpDown.Maximum = new decimal(new int[] {
            20,
            0,
            0,
            0});
            this.HeaderHeightUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.HeaderHeightUpDown.Name = "HeaderHeightUpDown";
            this.HeaderHeightUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.HeaderHeightUpDown.ValueChanged += new System.EventHandler(this.HeaderHeightUpDown_ValueChanged);
            // 
            // HeaderHeightLabel
            // 
            resources.ApplyResources(this.HeaderHeightLabel, "HeaderHeightLabel");
            this.HeaderHeightLabel.Name = "HeaderHeightLabel";
            // 
            // OrientationGroupBox
            // 
            this.OrientationGroupBox.Controls.Add(this.OrientationHorizontal);
            this.OrientationGroupBox.Controls.Add(this.OrientationVertical);
            this.OrientationGroupBox.Controls.Add(this.OrientationAutomatic);
            resources.ApplyResources(this.OrientationGroupBox, "OrientationGroupBox");
            this.OrientationGroupBox.Name = "OrientationGroupBox";
            this.OrientationGroupBox.TabStop = false;
            // 
            // OrientationHorizontal
            // 
            resources.ApplyResources(this.OrientationHorizontal, "OrientationHorizontal");
            this.OrientationHorizontal.Name = "OrientationHorizontal";
            this.OrientationHorizontal.TabStop = true;
            this.OrientationHorizontal.UseVisualStyleBackColor = true;
            this.OrientationHorizontal.CheckedChanged += new System.EventHandler(this.OrientationVertically_CheckedChanged);
            // 
            // OrientationVertical
            // 
            resources.ApplyResources(this.OrientationVertical, "OrientationVertical");
            this.OrientationVertical.Name = "OrientationVertical";
            this.OrientationVertical.TabStop = true;
            this.OrientationVertical.UseVisualStyleBackColor = true;
            this.OrientationVertical.CheckedChanged += new System.EventHandler(this.OrientationHorizontally_CheckedChanged);
            // 
            // OrientationAutomatic
            // 
            resources.ApplyResources(this.OrientationAutomatic, "OrientationAutomatic");
            this.OrientationAutomatic.Name = "OrientationAutomatic";
            this.OrientationAutomatic.TabStop = true;
            this.OrientationAutomatic.UseVisualStyleBackColor = true;
            this.OrientationAutomatic.CheckedChanged += new System.EventHandler(this.OrientationAutomatic_CheckedChanged);
            // 
            // AllowTableDataExportCheckBox
            // 
            resources.ApplyResources(this.AllowTableDataExportCheckBox, "AllowTableDataExportCheckBox");
            this.AllowTableDataExportCheckBox.Name = "AllowTableDataExportCheckBox";
            this.AllowTableDataExportCheckBox.UseVisualStyleBackColor = true;
            this.AllowTableDataExportCheckBox.CheckedChanged += new System.EventHandler(this.AllowDataExportCheckBox_CheckedChanged);
            // 
            // useSeparateColorForMarkedItems
            // 
            resources.ApplyResources(this.useSeparateColorForMarkedItems, "useSeparateColorForMarkedItems");
            this.useSeparateColorForMarkedItems.Name = "useSeparateColorForMarkedItems";
            this.useSeparateColorForMarkedItems.UseVisualStyleBackColor = true;
            this.useSeparateColorForMarkedItems.CheckedChanged += new System.EventHandler(this.UseSeparateColorForMarkedItemsdCheckedChanged);
            // 
            // TableAppearancePropertyPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.useSeparateColorForMarkedItems);
            this.Controls.Add(this.AllowTableDataExportCheckBox);
            this.Controls.Add(this.OrientationGroupBox);
            this.Controls.Add(this.RowHeightUpDown);
            this.Controls.Add(this.RowHeightLabel);
            this.Controls.Add(this.HeaderHeightUpDown);
            this.Controls.Add(this.HeaderHeightLabel);
            this.Controls.Add(this.frozenCountUpDown);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.ShowGridlines);
            this.Name = "TableAppearancePropertyPage";
            ((System.ComponentModel.ISupportInitialize)(this.frozenCountUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.RowHeightUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.HeaderHeightUpDown)).EndInit();
            this.OrientationGroupBox.ResumeLayout(false);
            this.OrientationGroupBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

    }
}
