/*
 * Provides the row-limiting part shared by the column input controls. It holds which data
 * selections, by name, restrict the rows, whether active filtering applies, and an optional row
 * count limit. Init must run before SelectionNames is set, because names are resolved through the
 * stored DataManager. A row count limit of 0 means no limit.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Data.ExternalFunctions;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.OnDemand
{
	[DoNotUseOutsideAssembly]
	internal class OnDemandInputLimitationControl : UserControl
	{
		private DataManager dataManager;

		private System.ComponentModel.IContainer components;
		private CheckBox rowCountLimitCheckBox;
		private RowsSelectorControl rowsSelector;
		private TableLayoutPanel tableLayoutPanel1;
		private Panel panel1;
		private NumericUpDown rowCountLimitUpDown;

		public OnDemandInputLimitationControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The getter returns a new list of selected names. The setter resolves each name with
		/// TryGetSelection, drops unknown names, and clears the selection on null.
		/// </summary>
		internal IList<string> SelectionNames
		{
			get
			{
				List<string> list = new List<string>();
				foreach (DataSelection dataSelection in this.rowsSelector.RowsDataSelection)
				{
					list.Add(dataSelection.Name);
				}
				return list;
			}
			set
			{
				List<DataSelection> selections = new List<DataSelection>();
				DataSelection selection;
				if (value != null)
				{
					foreach (string selectionName in value)
					{
						if (this.dataManager.TryGetSelection(selectionName, out selection))
						{
							selections.Add(selection);
						}
					}
				}
				this.rowsSelector.RowsDataSelection = selections;
			}
		}

		internal bool UseActiveFilteringScheme
		{
			get
			{
				return this.rowsSelector.IncludeActiveFiltering;
			}
			set
			{
				this.rowsSelector.IncludeActiveFiltering = value;
			}
		}

		/// <summary>
		/// Returns 0 when the checkbox is off, otherwise the up-down value (1 to 1000000). A
		/// positive value checks the box and copies it; zero or less unchecks the box and leaves
		/// the up-down untouched.
		/// </summary>
		internal int RowCountLimit
		{
			get
			{
				if (!this.rowCountLimitCheckBox.Checked)
				{
					return 0;
				}
				return (int)this.rowCountLimitUpDown.Value;
			}
			set
			{
				// NOTE: This is OK also for DataOnDemand parameter value ranges since they
				// will always have the same row count limit for both ends.
				this.rowCountLimitCheckBox.Checked = value > 0;
				if (value > 0)
				{
					this.rowCountLimitUpDown.Value = value;
				}
			}
		}

		/// <summary>
		/// Only enables or disables the checkbox and leaves its checked state as it is.
		/// </summary>
		internal bool AllowRowCountLimit
		{
			set
			{
				this.rowCountLimitCheckBox.Enabled = value;
			}
		}

		internal bool RowCountLimitVisible
		{
			set
			{
				this.rowCountLimitCheckBox.Visible = value;
				this.rowCountLimitUpDown.Visible = value;
			}
		}

		/// <summary>
		/// Rebinds the rows selector to the given table.
		/// </summary>
		internal DataTable DataTable
		{
			set
			{
				this.rowsSelector.UpDateRowsSelection(value);
			}
		}

		public void Init(DataManager dataManager)
		{
			this.dataManager = dataManager;
			// Passes the application service from the DataManager's context to the rows selector.
			this.rowsSelector.Initialize(dataManager.Context.GetService<Elteno.Dxp.Application.AnalysisApplication>(), null, false);
		}

		/// <summary>
		/// The count can be edited only while the limit is switched on.
		/// </summary>
		private void RowCountLimitCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			this.rowCountLimitUpDown.Enabled = this.rowCountLimitCheckBox.Checked;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OnDemandInputLimitationControl));
			this.rowCountLimitCheckBox = new CheckBox();
			this.tableLayoutPanel1 = new TableLayoutPanel();
			this.panel1 = new Panel();
			this.rowCountLimitUpDown = new NumericUpDown();
			this.rowsSelector = new RowsSelectorControl();
			this.tableLayoutPanel1.SuspendLayout();
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.rowCountLimitUpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// rowCountLimitCheckBox
			// 
			resources.ApplyResources(this.rowCountLimitCheckBox, "rowCountLimitCheckBox");
			this.rowCountLimitCheckBox.Name = "rowCountLimitCheckBox";
			this.rowCountLimitCheckBox.UseVisualStyleBackColor = true;
			this.rowCountLimitCheckBox.CheckedChanged += new EventHandler(this.RowCountLimitCheckBox_CheckedChanged);
			// 
			// tableLayoutPanel1
			// 
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.rowsSelector, 0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.rowCountLimitCheckBox);
			this.panel1.Controls.Add(this.rowCountLimitUpDown);
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Name = "panel1";
			// 
			// rowCountLimitUpDown
			// 
			resources.ApplyResources(this.rowCountLimitUpDown, "rowCountLimitUpDown");
			this.rowCountLimitUpDown.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
			this.rowCountLimitUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this.rowCountLimitUpDown.Name = "rowCountLimitUpDown";
			this.rowCountLimitUpDown.Value = new decimal(new int[] { 1, 0, 0, 0 });
			// 
			// rowsSelector
			// 
			resources.ApplyResources(this.rowsSelector, "rowsSelector");
			this.rowsSelector.MinimumSize = new System.Drawing.Size(100, 165);
			this.rowsSelector.Name = "rowsSelector";
			// 
			// OnDemandInputLimitationControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.tableLayoutPanel1);
			this.MinimumSize = new System.Drawing.Size(200, 213);
			this.Name = "OnDemandInputLimitationControl";
			this.tableLayoutPanel1.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.rowCountLimitUpDown)).EndInit();
			this.ResumeLayout(false);
		}
	}
}
