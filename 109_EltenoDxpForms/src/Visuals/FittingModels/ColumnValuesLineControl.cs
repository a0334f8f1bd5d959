/*
 * Edits a ColumnValuesLine through a table combo, X and Y column combos, a sorting combo and two
 * radio buttons for empty values. The internal constructor fills the table combo from the model.
 * Each table selection then refills the three dependent combos from that table and from the
 * model's stored references. Validity depends on whether the chosen table has any numeric, time or
 * TimeSpan column, and it is reported through SettingsValidChanged. The model changes only when
 * ApplyChanges copies the current selections back to it.
 */
namespace Elteno.Dxp.Forms.Visuals.FittingModels
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Linq;
	using System.Windows.Forms;

	using Elteno.Dxp.Application.Visuals.FittingModels;
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;

	/// <summary>
	/// Control for configuring Column Values Lines.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ColumnValuesLineControl : UserControl, ISettingsControl, IDxpHelpProvider
	{
		/// <summary>
		/// Set only by the internal constructor; the public constructor leaves it null, while
		/// ApplyChanges and the table selection handler read it.
		/// </summary>
		private ColumnValuesLine model;

		/// <summary>
		/// Overwritten by each InitializeColumnsCombo call, so after a table change it holds the
		/// result of the Y combo, which is filled last.
		/// </summary>
		private bool settingsValid = true;

		/// <summary>
		/// Instantiates a new ColumnValuesLineControl.
		/// </summary>
		public ColumnValuesLineControl()
		{
			this.InitializeComponent();
		}

		internal ColumnValuesLineControl(ColumnValuesLine model) : this()
		{
			this.model = model;
			// The model must be set before this call, because selecting a table raises
			// SelectedIndexChanged, whose handler reads the model's column and sort references.
			this.InitializeDataTableCombo();
			// Only the split button is set; when BreakOnEmpty is false, the ignore button keeps
			// its designer default of checked.
			this.splitAtEmptyValuesRadioButton.Checked = this.model.BreakOnEmpty;
		}

		/// <summary>
		/// Is called whenever the SettingsValid property changes.
		/// </summary>
		public event EventHandler SettingsValidChanged;

		/// <summary>
		/// Gets a value indicating whether the settings are valid or not.
		/// </summary>
		public bool SettingsValid
		{
			get { return this.settingsValid; }
		}

		/// <summary>
		/// Applies the new settings to the fitting model instance.
		/// </summary>
		public void ApplyChanges()
		{
			this.model.DataTableReference = (DataTable)this.dataTableComboBox.SelectedItem;
			this.model.XColumnReference = (DataColumn)this.xColumnComboBox.SelectedItem;
			this.model.YColumnReference = (DataColumn)this.yColumnComboBox.SelectedItem;
			// Sorting combo slots follow InitializeSortingColumnCombo: 0 is the X values entry, 1
			// is the none entry and 2 onward are table columns. For 0 the X column is copied as
			// the sort column, and index 1 or -1 falls to the else branch and clears it.
			if (this.sortingColumComboBox.SelectedIndex == 0)
			{
				this.model.SortColumnReference = (DataColumn)this.xColumnComboBox.SelectedItem;
				this.model.SortByXValuesSelected = true;
			}
			else if (this.sortingColumComboBox.SelectedIndex > 1)
			{
				this.model.SortColumnReference = (DataColumn)this.sortingColumComboBox.SelectedItem;
				this.model.SortByXValuesSelected = false;
			}
			else
			{
				this.model.SortColumnReference = null;
				this.model.SortByXValuesSelected = false;
			}
			this.model.BreakOnEmpty = this.splitAtEmptyValuesRadioButton.Checked;
		}

		/// <summary>
		/// Gets the help keyword associated with the control.
		/// </summary>
		/// <returns>The help keyword.</returns>
		public string GetHelpKeyword()
		{
			return this.helpProvider.GetHelpKeyword(this);
		}

		/// <summary>
		/// Selects the model's table when an equal one is listed. Otherwise it falls back to the
		/// second table when there are two or more, else the first; with three tables and no match,
		/// index 1 is chosen.
		/// </summary>
		private void InitializeDataTableCombo()
		{
			// BeginUpdate only defers painting, so each selection change below still raises
			// SelectedIndexChanged and refills the dependent combos.
			this.dataTableComboBox.BeginUpdate();
			try
			{
				this.dataTableComboBox.Items.Clear();

				// External tables are left out, so the list can be empty; the fallback below then
				// selects nothing.
				foreach (DataTable dataTable in this.model.Context.GetService<DataManager>().Tables.Where(t => !t.IsExternal))
				{
					this.dataTableComboBox.Items.Add(dataTable);
					if (dataTable.Equals(this.model.DataTableReference))
					{
						this.dataTableComboBox.SelectedItem = dataTable;
					}
				}

				if (this.dataTableComboBox.SelectedIndex < 0)
				{
					if (this.dataTableComboBox.Items.Count > 1)
					{
						this.dataTableComboBox.SelectedIndex = 1;
					}
					else if (this.dataTableComboBox.Items.Count > 0)
					{
						this.dataTableComboBox.SelectedIndex = 0;
					}
				}
			}
			finally
			{
				this.dataTableComboBox.EndUpdate();
			}
		}

		/// <summary>
		/// Lists the table's numeric, time and TimeSpan columns and keeps oldColumn selected when
		/// it is listed. Otherwise it avoids otherColumn when that column is first: with [A, B] and
		/// otherColumn A, B is chosen, but if otherColumn is at index 1 or later, index 0 is
		/// chosen. An empty list disables the combo and marks the settings invalid.
		/// </summary>
		private void InitializeColumnsCombo(ComboBox columnComboBox, DataTable dataTable, DataColumn oldColumn, DataColumn otherColumn)
		{
			columnComboBox.BeginUpdate();
			try
			{
				columnComboBox.Items.Clear();

				int indexOfOld = -1;
				int indexOfOther = -1;
				int nextIndex = 0;
				foreach (DataColumn c in dataTable.Columns.FindAll(column => column.Properties.DataType.IsTime || column.Properties.DataType.IsNumeric || column.Properties.DataType == DataType.TimeSpan))
				{
					columnComboBox.Items.Add(c);
					if (c == oldColumn)
					{
						indexOfOld = nextIndex;
					}
					if (c == otherColumn)
					{
						indexOfOther = nextIndex;
					}
					nextIndex++;
				}

				if (columnComboBox.Items.Count > 0)
				{
					if (indexOfOld >= 0)
					{
						columnComboBox.SelectedIndex = indexOfOld;
					}
					else if (indexOfOther < 0)
					{
						columnComboBox.SelectedIndex = 0;
					}
					else
					{
						columnComboBox.SelectedIndex = columnComboBox.Items.Count > 1 && indexOfOther == 0 ? 1 : 0;
					}

					columnComboBox.Enabled = true;
					this.SetValidity(true);
				}
				else
				{
					columnComboBox.Enabled = false;
					this.SetValidity(false);
				}
			}
			finally
			{
				columnComboBox.EndUpdate();
			}
		}

		/// <summary>
		/// Adds two fixed entries at 0 and 1, then every column without filtering, so column
		/// positions start at 2. The X values entry is selected whenever useXValuesColumn is true;
		/// otherwise the stored sort column is selected, or the none entry if that column is not in
		/// this table.
		/// </summary>
		private static void InitializeSortingColumnCombo(ComboBox columnComboBox, DataTable dataTable, DataColumn sortingColumn, bool useXValuesColumn)
		{
			columnComboBox.BeginUpdate();
			try
			{
				columnComboBox.Items.Clear();
				columnComboBox.Items.Add(Properties.Resources.ColumnValuesLineSetSortingColumnToXValues);
				columnComboBox.Items.Add(Properties.Resources.ColumnValuesLineSetSortingColumnToNone);

				int indexOfOld = -1;
				int nextIndex = 2;
				foreach (DataColumn c in dataTable.Columns)
				{
					columnComboBox.Items.Add(c);
					if (c == sortingColumn)
					{
						indexOfOld = nextIndex;
					}
					nextIndex++;
				}

				if (useXValuesColumn)
				{
					columnComboBox.SelectedIndex = 0;
				}
				else
				{
					if (indexOfOld > 1)
					{
						columnComboBox.SelectedIndex = indexOfOld;
					}
					else
					{
						columnComboBox.SelectedIndex = 1;
					}
				}

				columnComboBox.Enabled = true;
			}
			finally
			{
				columnComboBox.EndUpdate();
			}
		}

		/// <summary>
		/// The X combo is filled first because the Y call uses the X combo's selection as the
		/// column to avoid when the model has no X reference.
		/// </summary>
		private void DataTableComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.InitializeColumnsCombo(this.xColumnComboBox, (DataTable) this.dataTableComboBox.SelectedItem, this.model.XColumnReference, this.model.YColumnReference);
			this.InitializeColumnsCombo(this.yColumnComboBox, (DataTable) this.dataTableComboBox.SelectedItem, this.model.YColumnReference, this.model.XColumnReference ?? (DataColumn) this.xColumnComboBox.SelectedItem);
			InitializeSortingColumnCombo(this.sortingColumComboBox, (DataTable) this.dataTableComboBox.SelectedItem, this.model.SortColumnReference, this.model.SortByXValuesSelected);
		}

		private void ColumnValuesLineControl_HelpRequested(object sender, HelpEventArgs hlpevent)
		{
			Help.ShowHelp(this, this.helpProvider.HelpNamespace, HelpNavigator.TopicId, this.helpProvider.GetHelpKeyword(this));
		}

		/// <summary>
		/// Raises SettingsValidChanged on every call, even when the value is unchanged.
		/// </summary>
		private void SetValidity(bool valid)
		{
			this.settingsValid = valid;
			if (this.SettingsValidChanged != null)
			{
				this.SettingsValidChanged(this, EventArgs.Empty);
			}
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ColumnValuesLineControl));
			this.sortingColumnLabel = new System.Windows.Forms.Label();
			this.sortingColumComboBox = new System.Windows.Forms.ComboBox();
			this.ignoreEmptyValuesRadioButton = new System.Windows.Forms.RadioButton();
			this.splitAtEmptyValuesRadioButton = new System.Windows.Forms.RadioButton();
			this.yvaluesColumnLabel = new System.Windows.Forms.Label();
			this.yColumnComboBox = new System.Windows.Forms.ComboBox();
			this.dataTableLabel = new System.Windows.Forms.Label();
			this.dataTableComboBox = new System.Windows.Forms.ComboBox();
			this.xvaluesColumnLabel = new System.Windows.Forms.Label();
			this.xColumnComboBox = new System.Windows.Forms.ComboBox();
			this.emptyValuesLabel = new System.Windows.Forms.Label();
			this.helpProvider = new DxpHelpProvider();
			this.SuspendLayout();
			// 
			// sortingColumnLabel
			// 
			resources.ApplyResources(this.sortingColumnLabel, "sortingColumnLabel");
			this.sortingColumnLabel.Name = "sortingColumnLabel";
			this.helpProvider.SetShowHelp(this.sortingColumnLabel, ((bool)(resources.GetObject("sortingColumnLabel.ShowHelp"))));
			// 
			// sortingColumComboBox
			// 
			this.sortingColumComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.sortingColumComboBox.FormattingEnabled = true;
			resources.ApplyResources(this.sortingColumComboBox, "sortingColumComboBox");
			this.sortingColumComboBox.Name = "sortingColumComboBox";
			this.helpProvider.SetShowHelp(this.sortingColumComboBox, ((bool)(resources.GetObject("sortingColumComboBox.ShowHelp"))));
			// 
			// ignoreEmptyValuesRadioButton
			// 
			resources.ApplyResources(this.ignoreEmptyValuesRadioButton, "ignoreEmptyValuesRadioButton");
			this.ignoreEmptyValuesRadioButton.Checked = true;
			this.ignoreEmptyValuesRadioButton.Name = "ignoreEmptyValuesRadioButton";
			this.helpProvider.SetShowHelp(this.ignoreEmptyValuesRadioButton, ((bool)(resources.GetObject("ignoreEmptyValuesRadioButton.ShowHelp"))));
			this.ignoreEmptyValuesRadioButton.TabStop = true;
			this.ignoreEmptyValuesRadioButton.UseVisualStyleBackColor = true;
			// 
			// splitAtEmptyValuesRadioButton
			// 
			resources.ApplyResources(this.splitAtEmptyValuesRadioButton, "splitAtEmptyValuesRadioButton");
			this.splitAtEmptyValuesRadioButton.Name = "splitAtEmptyValuesRadioButton";
			this.helpProvider.SetShowHelp(this.splitAtEmptyValuesRadioButton, ((bool)(resources.GetObject("splitAtEmptyValuesRadioButton.ShowHelp"))));
			this.splitAtEmptyValuesRadioButton.UseVisualStyleBackColor = true;
			// 
			// yvaluesColumnLabel
			// 
			resources.ApplyResources(this.yvaluesColumnLabel, "yvaluesColumnLabel");
			this.yvaluesColumnLabel.Name = "yvaluesColumnLabel";
			this.helpProvider.SetShowHelp(this.yvaluesColumnLabel, ((bool)(resources.GetObject("yvaluesColumnLabel.ShowHelp"))));
			// 
			// yColumnComboBox
			// 
			this.yColumnComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.yColumnComboBox.FormattingEnabled = true;
			resources.ApplyResources(this.yColumnComboBox, "yColumnComboBox");
			this.yColumnComboBox.Name = "yColumnComboBox";
			this.helpProvider.SetShowHelp(this.yColumnComboBox, ((bool)(resources.GetObject("yColumnComboBox.ShowHelp"))));
			// 
			// dataTableLabel
			// 
			resources.ApplyResources(this.dataTableLabel, "dataTableLabel");
			this.dataTableLabel.Name = "dataTableLabel";
			this.helpProvider.SetShowHelp(this.dataTableLabel, ((bool)(resources.GetObject("dataTableLabel.ShowHelp"))));
			// 
			// dataTableComboBox
			// 
			this.dataTableComboBox.DisplayMember = "Name";
			this.dataTableComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.dataTableComboBox.FormattingEnabled = true;
			resources.ApplyResources(this.dataTableComboBox, "dataTableComboBox");
			this.dataTableComboBox.Name = "dataTableComboBox";
			this.helpProvider.SetShowHelp(this.dataTableComboBox, ((bool)(resources.GetObject("dataTableComboBox.ShowHelp"))));
			this.dataTableComboBox.SelectedIndexChanged += new System.EventHandler(this.DataTableComboBox_SelectedIndexChanged);
			// 
			// xvaluesColumnLabel
			// 
			resources.ApplyResources(this.xvaluesColumnLabel, "xvaluesColumnLabel");
			this.xvaluesColumnLabel.Name = "xvaluesColumnLabel";
			this.helpProvider.SetShowHelp(this.xvaluesColumnLabel, ((bool)(resources.GetObject("xvaluesColumnLabel.ShowHelp"))));
			// 
			// xColumnComboBox
			// 
			this.xColumnComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.xColumnComboBox.FormattingEnabled = true;
			resources.ApplyResources(this.xColumnComboBox, "xColumnComboBox");
			this.xColumnComboBox.Name = "xColumnComboBox";
			this.helpProvider.SetShowHelp(this.xColumnComboBox, ((bool)(resources.GetObject("xColumnComboBox.ShowHelp"))));
			// 
			// emptyValuesLabel
			// 
			resources.ApplyResources(this.emptyValuesLabel, "emptyValuesLabel");
			this.emptyValuesLabel.Name = "emptyValuesLabel";
			this.helpProvider.SetShowHelp(this.emptyValuesLabel, ((bool)(resources.GetObject("emptyValuesLabel.ShowHelp"))));
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// ColumnValuesLineControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.emptyValuesLabel);
			this.Controls.Add(this.sortingColumnLabel);
			this.Controls.Add(this.sortingColumComboBox);
			this.Controls.Add(this.ignoreEmptyValuesRadioButton);
			this.Controls.Add(this.splitAtEmptyValuesRadioButton);
			this.Controls.Add(this.yvaluesColumnLabel);
			this.Controls.Add(this.yColumnComboBox);
			this.Controls.Add(this.dataTableLabel);
			this.Controls.Add(this.dataTableComboBox);
			this.Controls.Add(this.xvaluesColumnLabel);
			this.Controls.Add(this.xColumnComboBox);
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.Name = "ColumnValuesLineControl";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.ColumnValuesLineControl_HelpRequested);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private IContainer components;
		private Label sortingColumnLabel;
		private ComboBox sortingColumComboBox;
		private RadioButton ignoreEmptyValuesRadioButton;
		private RadioButton splitAtEmptyValuesRadioButton;
		private Label yvaluesColumnLabel;
		private ComboBox yColumnComboBox;
		private Label dataTableLabel;
		private ComboBox dataTableComboBox;
		private Label xvaluesColumnLabel;
		private ComboBox xColumnComboBox;
		private DxpHelpProvider helpProvider;
		private Label emptyValuesLabel;
	}
}
