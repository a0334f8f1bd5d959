using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Forms.Data.Formatter
{
	/// <summary>
	/// User control for formatting of columns.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class FormattingControl : UserControl
	{
		private readonly List<IFormatterSettingsControl> allFormattingControls;

		private DataType resultType;

		private IFormatterSettingsControl activeFormatterControl;
		private IDataFormatter formatter;
		private IDataFormatter defaultAxisFormatter;

		private IDataTable dataTableSelected;

		private bool updatingFormattingCategoriesListBox;
		private List<IFormatterSettingsControl> currentFormattingControls;
		private List<IFormatterSettingsControl> oldFormattingControls;

		private bool showApplyFormattingFromColumn = true;
		private bool datePartFormattingEnabled;
		private bool applyTableComboBoxAdapted;

		#region Windows Form Designer generated code

		/// <summary>
		///	 Initialize the designer
		/// </summary>
		public FormattingControl()
		{
			applyTableComboBoxAdapted = false;
			InitializeComponent();

			if (LicenseManager.UsageMode != LicenseUsageMode.Designtime)
			{
				allFormattingControls = new List<IFormatterSettingsControl>
				{
					new GeneralSettingsControl(),
					new CurrencySettingsControl(),
					new PercentageSettingsControl(),
					new ScientificSettingsControl(),
					new NumberSettingsControl(),
					new DatePartSettingsControl(),
					new CustomSettingsControl(new NumberSettings(NumberFormatCategory.Custom)),
					new DateSettingsControl(FormattingTypes.Date),
					new CustomSettingsControl(new DateSettings(FormattingTypes.Date, true, System.Globalization.CultureInfo.CurrentCulture)),
					new DateSettingsControl(FormattingTypes.Time),
					new CustomSettingsControl(new DateSettings(FormattingTypes.Time, true, System.Globalization.CultureInfo.CurrentCulture)),
					new DateSettingsControl(FormattingTypes.DateTime),
					new CustomSettingsControl(new DateSettings(FormattingTypes.DateTime, true, System.Globalization.CultureInfo.CurrentCulture)),
					new TextSettingsControl(),
					new TimeSpanSettingsControl(),
					new CustomSettingsControl(new TimeSpanSettings(true)),
					new BooleanSettingsControl(),
				};
			}
			columnsComboBox.SelectedColumnChanged += columnsComboBox_SelectedColumnChanged;
            this.DataTables = new List<IDataTable>();

			// Layout of the "Apply formattings from column" part.
			columnsComboBox.Width = applyButton.Left - columnsComboBox.Left - 6;
		}

		/// <summary>
		/// Indicates if the date part category should be shown in the list of available formatting categories
		/// </summary>
		public bool DatePartFormattingEnabled
		{
			get { return datePartFormattingEnabled; }
			set
			{
				datePartFormattingEnabled = value;
				// Rebuilds the category list, because the date part category depends on this flag.
				UpdateUI(true);
			}
		}

		/// <summary>
		/// Gets or sets which if the "Apply formatting from column" should be shown.
		/// </summary>
		public bool ShowApplyFormattingFromColumn
		{
			get { return showApplyFormattingFromColumn; }
			set
			{
				showApplyFormattingFromColumn = value;
				columnFormattingPanel.Visible = value;
			}
		}

		/// <summary>
		/// Sets the currently edited table.
		/// </summary>
		public IDataTable DataTable
		{
			set
			{
				dataTableSelected = value;
				columnsComboBox.DataTable = value;
			}
		}

        public List<IDataTable> DataTables { get; }

		/// <summary>
		/// Based on the incoming formatter, the possible formatter selections are shown.
		/// If the incoming formatter is null, use the default formatter based on the incoming result type.
		/// </summary>
		/// <param name="formatter"></param>
		/// <param name="resultType"></param>
		public void UpdateControl(IDataFormatter formatter, DataType resultType)
		{
			UpdateControl(formatter, resultType, null);
		}

		/// <summary>
		/// Based on the incoming formatter, the possible formatter selections are shown.
		/// If the incoming formatter is null, use the default formatter based on the incoming result type.
		/// </summary>
		/// <param name="formatter"></param>
		/// <param name="resultType"></param>
		/// <param name="defaultAxisFormatter"></param>
		public void UpdateControl(IDataFormatter formatter, DataType resultType, IDataFormatter defaultAxisFormatter)
		{
			// Skip the rebuild when nothing changed. A null currentFormattingControls means the
			// list was never built or DisableControl reset it, so the next call always rebuilds.
			if (currentFormattingControls != null && Equals(this.resultType, resultType) && Equals(this.formatter, formatter) &&
				Equals(this.defaultAxisFormatter, defaultAxisFormatter))
			{
				return;
			}

			this.defaultAxisFormatter = defaultAxisFormatter;
			this.resultType = resultType;
			// Only simple data types can be formatted, so the whole control is disabled for any
			// other type.
			Enabled = resultType.IsSimple;

			if (formatter == null)
			{
				if (defaultAxisFormatter == null)
				{
					// When both formatters are null, a default is built from the result type.
					// this.formatter stays null, and the controls and the sample are seeded from
					// this default.
					this.defaultAxisFormatter = this.resultType.CreateLocalizedFormatter();
				}
			}
			else
			{
				var cloner = formatter as DataFormatterBase;
				if (cloner != null)
				{
					// The incoming formatter is cloned so that edits in the settings controls
					// never touch the caller's instance. Any formatter that is not a
					// DataFormatterBase is rejected because it cannot be cloned.
					formatter = (IDataFormatter)cloner.Clone();
				}
				else
				{
                    throw ExceptionHelper.InvalidOperation("The IDataFormatter needs to be cloneable. Currently only DataFormatterBase is supported.");
				}
			}
			this.formatter = formatter;

			UpdateUI(true);
		}

		public void DisableControl()
		{
			UpdateUI(false);
			// Resetting the list makes sure the next UpdateControl call rebuilds the list instead
			// of returning early.
			currentFormattingControls = null;
		}

		/// <summary>
		/// A clone of the current formatter.
		/// </summary>
		public IDataFormatter Formatter
		{
			get
			{
				if (formatter == null)
				{
					return null;
				}
				var cloner = formatter as DataFormatterBase;
				if (cloner != null)
				{
					// Returns a clone, so callers cannot change the formatter that the control is
					// editing.
					return (IDataFormatter)cloner.Clone();
				}
				return formatter;
			}
		}

		/// <summary>
		/// Triggered when the formatter changes.
		/// </summary>
		public event EventHandler<EventArgs> FormatterChanged;

		/// <summary>
		/// Cleans up the UI
		/// </summary>
		public void CleanUp()
		{
			if (activeFormatterControl != null)
			{
				activeFormatterControl.SettingsChanged -= SettingsChanged;
			}
			settingsPanel.Controls.Clear();
		}

		/// <summary>
		/// Updates the UI based on the specified enabled state.
		/// </summary>
		/// <param name="enableTheControl">
		/// <see langword="true"/> if the UI should be enabled; otherwise, <see langword="false"/>.
		/// </param>
		public void UpdateUI(bool enableTheControl)
		{
			UpdateApplyFormattingDropDown(enableTheControl);
			UpdateAvailableFormattingCategories(enableTheControl);
			// Must run after UpdateApplyFormattingDropDown, because the table combo box follows
			// the enabled state that step has just set on the column combo box.
			UpdateDataTableComboBox(this.columnsComboBox.Enabled);
			UpdateApplyButton();
		}

		private void columnsComboBox_SelectedColumnChanged(object sender, EventArgs e)
		{
			this.UpdateApplyButton();
		}

		private void UpdateApplyButton()
		{
			var columnToApplyFormattingFrom = columnsComboBox.SelectedColumn;
			if (columnToApplyFormattingFrom == null)
			{
				applyButton.Enabled = false;
				return;
			}
			if (dataTableSelected == null)
			{
				applyButton.Enabled = false;
				return;
			}
			// Copying is only allowed when the edited table has a column with the same name as the
			// chosen column.
			applyButton.Enabled = dataTableSelected.Contains(columnToApplyFormattingFrom.Properties.Name) &&
				this.columnsComboBox.Enabled;
		}

		/// <summary>
		/// Updates the visible panels in the formatter dialog according to the selection.
		/// </summary>
		/// <param name="sender">The caller of the event.</param>
		/// <param name="e"></param>
		private void formattingCategoriesListBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (columnCategoriesListBox.SelectedIndex >= 0)
			{
				if (activeFormatterControl != null)
				{
					// Unsubscribe from the previous control before switching. Otherwise its
					// changes would keep updating the sample after it is replaced.
					activeFormatterControl.SettingsChanged -= SettingsChanged;
				}
				activeFormatterControl = (IFormatterSettingsControl)columnCategoriesListBox.SelectedItem;

				AddSettingsControl(activeFormatterControl);
				// While the list is being rebuilt in code, selection changes must not raise
				// FormatterChanged.
				if (!updatingFormattingCategoriesListBox)
				{
					OnFormatterChanged();
				}
				var sampleString = activeFormatterControl.Settings.GetSampleString(true);
				sampleTextBox.Text = sampleString;
			}
			else
			{
				settingsPanel.Controls.Clear();
				sampleTextBox.Text = string.Empty;
			}
		}

		private void SettingsChanged(object sender, EventArgs e)
		{
			if (activeFormatterControl.Settings != null)
			{
				sampleTextBox.Text = activeFormatterControl.Settings.GetSampleString(true);
				// Same guard: changes to the settings caused by the rebuild itself are not
				// reported.
				if (!updatingFormattingCategoriesListBox)
				{
					OnFormatterChanged();
				}
			}
		}

		private void tableComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			SetSelectedTable((IDataTable)tableComboBox.SelectedItem);
		}

		private void SetSelectedTable(IDataTable dataTable)
		{
			// Only concrete DataTable instances are taken. Any other IDataTable leaves the
			// previous selection in place.
			var table = dataTable as DataTable;
			if (table != null)
			{
				dataTableSelected = table;
				columnsComboBox.DataTable = table;
			}
		}

		private void applyFormattingButton_Click(object sender, EventArgs e)
		{
			var selectedColumn = columnsComboBox.SelectedColumn;
			if (selectedColumn == null)
			{
				return;
			}
			// The copied formatter is cloned so that later edits do not change the source column.
			// UpdateUI then selects the category that matches it.
			formatter = (IDataFormatter)((DataFormatterBase)selectedColumn.Properties.Formatter).Clone();
			UpdateUI(true);

			// Notify that the formatting has changed
			FormatterChanged?.Invoke(this, EventArgs.Empty);
		}

		private void formattingCategoriesListBox_Leave(object sender, EventArgs e)
		{
			OnFormatterChanged();
		}

		/// <summary>
		/// Notifies that the formatting has been changed.
		/// </summary>
		private void OnFormatterChanged()
		{
			if (DesignMode)
			{
				return;
			}
			if (columnCategoriesListBox.SelectedItem != null)
			{
				// When a settings control yields no formatter, the default axis formatter is used
				// instead.
				var newFormatter = ((IFormatterSettingsControl)columnCategoriesListBox.SelectedItem).GetFormatter() ??
					(DataFormatterBase)defaultAxisFormatter;

				// FormatterChanged is raised only when the result differs from the stored
				// formatter. A clone is stored so that further edits in the control do not change
				// it silently.
				if (!newFormatter.Equals(formatter))
				{
					formatter = (DataFormatterBase)newFormatter.Clone();
					FormatterChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		private void AddSettingsControl(IFormatterSettingsControl control)
		{
			// Paired with the unsubscribe in formattingCategoriesListBox_SelectedIndexChanged and
			// in CleanUp.
			control.SettingsChanged += SettingsChanged;
			settingsPanel.Controls.Clear();
			activeFormatterControl = control;
			var nCtrl = (Control)control;
			nCtrl.Dock = DockStyle.Fill;
			nCtrl.Name = "Settings";
			nCtrl.TabIndex = 0;
			settingsPanel.Controls.Add(nCtrl);

			settingsPanel.Refresh();
		}
		#endregion

		#region UI methods

		private void PerformUpdateAvailableFormattingCategories(bool dialogIsEnabled)
		{
			if (!dialogIsEnabled)
			{
				// Update whether the control is enabled or disabled.
				columnCategoriesListBox.DataSource = null;
				columnCategoriesListBox.Enabled = false;
				return;
			}

			// Snapshot taken before UpdateDataSourceList clears and refills the same list
			// instance. Without it, SameContent would compare the list with itself.
			oldFormattingControls = currentFormattingControls != null ? new List<IFormatterSettingsControl>(currentFormattingControls) : null;

			bool hasRetrievedFormatters;

			if (resultType == null)
			{
				hasRetrievedFormatters = false;
			}
			else
			{
				#region Retrieving of formatters
				// There is not IsDate, IsTime or IsDateTime properties on DataType.
				if (resultType == DataType.Date)
				{
					hasRetrievedFormatters = RetrieveFormatterControlsFromType(resultType, FormattingTypes.Date);
				}
				else if (resultType == DataType.Time)
				{
					hasRetrievedFormatters = RetrieveFormatterControlsFromType(resultType, FormattingTypes.Time);
				}
				else if (resultType == DataType.DateTime)
				{
					hasRetrievedFormatters = RetrieveFormatterControlsFromType(resultType, FormattingTypes.DateTime);
				}
				else if (resultType == DataType.String)
				{
					hasRetrievedFormatters = RetrieveFormatterControlsFromType(resultType, FormattingTypes.Text);
				}
				else if (resultType.IsNumeric)
				{
					hasRetrievedFormatters = RetrieveFormatterControlsFromType(resultType, FormattingTypes.Number);
				}
				else if (resultType == DataType.TimeSpan)
				{
					hasRetrievedFormatters = RetrieveFormatterControlsFromType(resultType, FormattingTypes.TimeSpan);
				}
				else if (resultType == DataType.Boolean)
				{
					hasRetrievedFormatters = RetrieveFormatterControlsFromType(resultType, FormattingTypes.Boolean);
				}
				else if (resultType.IsSimple)
				{
					// A simple type without a matching category is an error. Non-simple types just
					// disable the list.
					throw new ArgumentException(Localization.Format("Unknown formatter: '{0}'.", formatter));
				}
				else
				{
					hasRetrievedFormatters = false;
				}
				#endregion
			}

			if (!hasRetrievedFormatters)
			{
				// Update whether the control is enabled or disabled.
				columnCategoriesListBox.DataSource = null;
				columnCategoriesListBox.Enabled = false;
				return;
			}


			#region Update the control's ACTIVE state
			// Reset the display member.
			columnCategoriesListBox.DisplayMember = "DisplayName";

			// Automatically active proper formatter /  formatter control.
			// Update the dialog based on the built-in data source changes.
			SetSelectedFormatterCategory();

			columnCategoriesListBox.Enabled = true;
			#endregion
		}

		/// <summary>
		/// Retrieves all available <see cref="IFormatterSettingsControl">formatters</see>
		/// and updates the formatters dialog.
		/// </summary>
		/// <param name="dataType">Represents the type of the column the formatter is called for.</param>
		/// <param name="formatterType">Represents the type of formatter control needed.</param>
		private bool RetrieveFormatterControlsFromType(DataType dataType, FormattingTypes formatterType)
		{
			UpdateDataSourceList(dataType, formatterType);
			var specificFormatter = (formatter == null)
				? defaultAxisFormatter as DataFormatterBase
				: formatter as DataFormatterBase;
			if (specificFormatter != null)
			{
				// Update the formatter settings for both active formatters.
				bool isDatePart = specificFormatter is DatePartFormatter;
				foreach (var formatterSetting in currentFormattingControls)
				{
					// A bit ugly, but since the interface is public there's no room to add an overload or another interface
					if (isDatePart && !(formatterSetting is DatePartSettingsControl))
					{
						// A date part formatter only applies to integer columns. The other
						// categories then get a default integer number formatter instead of the
						// date part one.
						Robustness.Validate(dataType == DataType.Integer,
							"Invalid DataType: " + dataType);
						formatterSetting.SetFormatter((NumberFormatter)DataType.Integer.CreateLocalizedFormatter());
					}
					else
					{
						formatterSetting.SetFormatter(specificFormatter);
					}
					((Control)formatterSetting).Refresh();
				}
			}
			return true;
		}

		/// <summary>
		/// Sets the selected (active) formatter category corresponding to the formatter.
		/// </summary>
		private void SetSelectedFormatterCategory()
		{
			if (formatter == null)
			{
				columnCategoriesListBox.ClearSelected();
				return;
			}

			// Search through the formatters for a match and update dialog to the best possible match.
			bool formatterItemFound = false;
			foreach (var formatterSetting in currentFormattingControls)
			{
				if (formatterSetting.GetFormatter().Equals(formatter))
				{
					columnCategoriesListBox.SelectedItem = formatterSetting;
					formatterItemFound = true;
					break;
				}
			}

			// Fallback - always available at least (General = index 0)
			if (!formatterItemFound && columnCategoriesListBox.SelectedIndex == -1)
			{
				columnCategoriesListBox.SelectedIndex = 0;
			}
		}

		private void UpdateApplyFormattingDropDown(bool enableUI)
		{
			if (!showApplyFormattingFromColumn)
			{
				return;
			}

			if (enableUI)
			{
                // Only columns of the same data type whose formatting is not date part can be
                // picked as a source.
                columnsComboBox.ColumnIncludePredicate = column =>
					column.Properties.DataType == resultType && !(column.Properties.Formatter is DatePartFormatter);
				if (formatter is DatePartFormatter)
				{
					// Copying from another column is disabled while a date part formatter is being
					// edited.
					columnsComboBox.Enabled = false;
					return;
				}
			}
			this.columnsComboBox.Enabled = enableUI;
		}

		private void UpdateAvailableFormattingCategories(bool enableTheControl)
		{
			updatingFormattingCategoriesListBox = true;
			PerformUpdateAvailableFormattingCategories(enableTheControl);

			if (columnCategoriesListBox.SelectedItems.Count > 0)
			{
				// The selection implies activeFormatterControl was set by the SelectedIndexChanged
				// handler during the rebuild.
				var settingString = activeFormatterControl.Settings.GetSampleString(true);
				sampleTextBox.Text = settingString;
			}
			else
			{
				sampleTextBox.Text = string.Empty;
			}

			updatingFormattingCategoriesListBox = false;
		}

		private void UpdateDataTableComboBox(bool enableTheControl)
		{
			if (!showApplyFormattingFromColumn)
			{
				return;
			}

			if (enableTheControl)
			{
				if (DataTables.Count == 1)
				{
					// The layout is adapted only once. Moving the controls again on every update
					// would shift them further each time.
					if (applyTableComboBoxAdapted) return;

					// Hide the table combo box and use the only available table.
					tableComboBox.Enabled = false;
					tableComboBox.Visible = false;
					tableLabel.Enabled = false;
					tableLabel.Visible = false;
					SetSelectedTable(DataTables[0]);

					// This is the vertical space freed by hiding the table row. For example,
					// tableLabel.Top 10 and columnLabel.Top 40 give 30, and each control below
					// moves up 30 pixels.
					int freeHeight = columnLabel.Top - tableLabel.Top;

					void MoveUp(Control ctrl)
					{
						ctrl.Location = new System.Drawing.Point(ctrl.Location.X, ctrl.Location.Y - freeHeight);
					}

					MoveUp(columnLabel);
					MoveUp(columnsComboBox);
					MoveUp(applyButton);

					this.Height -= freeHeight;

					applyTableComboBoxAdapted = true;
				}
				else
				{
					// Clear the current items.
					tableComboBox.Items.Clear();

					// Populate list.
					foreach (var dataTable in DataTables)
					{
						tableComboBox.Items.Add(dataTable);
						tableComboBox.DisplayMember = "Name";
					}


					// Make sure there is always one selected.
					tableComboBox.SelectedItem = this.dataTableSelected;

					// Enable the entryTable combo box to select the starting entryTable and
					// for the possibility to select which entryTable to get expressions from.
					tableComboBox.Enabled = true;
					tableLabel.Enabled = true;
				}
			}
			else
			{
				// When copying is disabled, the list is emptied so that no stale table can be
				// picked.
				tableComboBox.Items.Clear();
				tableComboBox.Enabled = false;
				tableLabel.Enabled = false;
			}
		}

		/// <summary>
		/// Retrieves all applicable <see cref="IFormatterSettingsControl">formatters</see> and
		/// their setting controls based on the incoming parameters.
		/// </summary>
		/// <param name="dataType">
		/// Dictates which <see cref="IFormatterSettingsControl"/>s that are shown in the formatting dialog.
		/// </param>
		/// <param name="controlType">Represents the type of formatter control needed.</param>
		private void UpdateDataSourceList(DataType dataType, FormattingTypes controlType)
		{
			if (currentFormattingControls != null)
			{
				currentFormattingControls.Clear();
			}
			else
			{
				currentFormattingControls = new List<IFormatterSettingsControl>();
			}

			foreach (var formatterControl in allFormattingControls)
			{
				if (formatterControl.Type.Equals(controlType))
				{
					if (formatterControl is DatePartSettingsControl)
					{
						// The date part category is offered only for integer columns, and only
						// when DatePartFormattingEnabled is set.
						if (dataType == DataType.Integer && DatePartFormattingEnabled)
							currentFormattingControls.Add(formatterControl);
					}
					else
					{
						if (formatter == null)
						{
							// With no formatter to edit, each control starts from the default axis
							// formatter.
							formatterControl.Settings.SetFormatter((DataFormatterBase)defaultAxisFormatter);
						}
						currentFormattingControls.Add(formatterControl);
					}
				}
			}

			// The list is rebound only when its content changed, so an unchanged list keeps its
			// selection.
			if (!SameContent(oldFormattingControls, currentFormattingControls))
			{
				// Resetting the source to null first forces the ListBox to rebind, because the
				// same list instance is assigned again.
				columnCategoriesListBox.DataSource = null;  // Mega hack to get the ListBox to respect the DataSource change
				// An array binds by its element type, so the list box reads DisplayName through the
				// interface on every category control (a list binds by the type of its first item).
				columnCategoriesListBox.DataSource = currentFormattingControls.ToArray();
			}
		}

		/// <summary>
		/// Compares item by item using reference equality. A null list on either side counts as
		/// different, which forces a rebind.
		/// </summary>
		private bool SameContent(List<IFormatterSettingsControl> a, List<IFormatterSettingsControl> b)
		{
			if (a == null || b == null)
			{
				return false;
			}

			if (a.Count != b.Count)
			{
				return false;
			}

			for (int index = 0; index < a.Count; ++index)
			{
				if (a[index] != b[index])
				{
					return false;
				}
			}

			return true;
		}


		#endregion

		#region Clean up and GUI Designer code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private System.ComponentModel.IContainer components;
		private TextBox sampleTextBox;
		private Panel settingsPanel;
		private Button applyButton;
		private Transformations.Common.ToolTipListBox columnCategoriesListBox;
		private Label columnCategoriesLabel;
		private Label sampleLabel;
		private LabelWithDivider dividerLabel;
		private Label columnLabel;
		private Label tableLabel;
		private ComboBox tableComboBox;
		private ColumnSelectorComboBox columnsComboBox;
		private Panel columnFormattingPanel;
		private Panel formattingPanel;
		private TableLayoutPanel tableLayoutPanel1;

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormattingControl));
			this.sampleTextBox = new System.Windows.Forms.TextBox();
			this.settingsPanel = new System.Windows.Forms.Panel();
			this.applyButton = new System.Windows.Forms.Button();
			this.columnCategoriesListBox = new Elteno.Dxp.Forms.Data.Transformations.Common.ToolTipListBox();
			this.columnCategoriesLabel = new System.Windows.Forms.Label();
			this.sampleLabel = new System.Windows.Forms.Label();
			this.columnLabel = new System.Windows.Forms.Label();
			this.tableLabel = new System.Windows.Forms.Label();
			this.tableComboBox = new System.Windows.Forms.ComboBox();
			this.columnFormattingPanel = new System.Windows.Forms.Panel();
			this.dividerLabel = new Elteno.Dxp.Forms.Visuals.LabelWithDivider();
			this.columnsComboBox = new Elteno.Dxp.Forms.Data.ColumnSelectorComboBox();
			this.formattingPanel = new System.Windows.Forms.Panel();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.columnFormattingPanel.SuspendLayout();
			this.formattingPanel.SuspendLayout();
			this.tableLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// sampleTextBox
			// 
			resources.ApplyResources(this.sampleTextBox, "sampleTextBox");
			this.sampleTextBox.Name = "sampleTextBox";
			this.sampleTextBox.ReadOnly = true;
			this.sampleTextBox.TabStop = false;
			// 
			// settingsPanel
			// 
			resources.ApplyResources(this.settingsPanel, "settingsPanel");
			this.settingsPanel.Name = "settingsPanel";
			// 
			// applyButton
			// 
			resources.ApplyResources(this.applyButton, "applyButton");
			this.applyButton.Name = "applyButton";
			this.applyButton.UseVisualStyleBackColor = true;
			this.applyButton.Click += new System.EventHandler(this.applyFormattingButton_Click);
			// 
			// columnCategoriesListBox
			// 
			resources.ApplyResources(this.columnCategoriesListBox, "columnCategoriesListBox");
			this.columnCategoriesListBox.FormattingEnabled = true;
			this.columnCategoriesListBox.Name = "columnCategoriesListBox";
			this.columnCategoriesListBox.SelectedIndexChanged += new System.EventHandler(this.formattingCategoriesListBox_SelectedIndexChanged);
			this.columnCategoriesListBox.Leave += new System.EventHandler(this.formattingCategoriesListBox_Leave);
			// 
			// columnCategoriesLabel
			// 
			resources.ApplyResources(this.columnCategoriesLabel, "columnCategoriesLabel");
			this.columnCategoriesLabel.Name = "columnCategoriesLabel";
			// 
			// sampleLabel
			// 
			resources.ApplyResources(this.sampleLabel, "sampleLabel");
			this.sampleLabel.Name = "sampleLabel";
			// 
			// columnLabel
			// 
			resources.ApplyResources(this.columnLabel, "columnLabel");
			this.columnLabel.Name = "columnLabel";
			// 
			// tableLabel
			// 
			resources.ApplyResources(this.tableLabel, "tableLabel");
			this.tableLabel.Name = "tableLabel";
			// 
			// tableComboBox
			// 
			resources.ApplyResources(this.tableComboBox, "tableComboBox");
			this.tableComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.tableComboBox.FormattingEnabled = true;
			this.tableComboBox.Name = "tableComboBox";
			this.tableComboBox.SelectedIndexChanged += new System.EventHandler(this.tableComboBox_SelectedIndexChanged);
			// 
			// columnFormattingPanel
			// 
			this.columnFormattingPanel.Controls.Add(this.dividerLabel);
			this.columnFormattingPanel.Controls.Add(this.columnsComboBox);
			this.columnFormattingPanel.Controls.Add(this.applyButton);
			this.columnFormattingPanel.Controls.Add(this.tableComboBox);
			this.columnFormattingPanel.Controls.Add(this.columnLabel);
			this.columnFormattingPanel.Controls.Add(this.tableLabel);
			resources.ApplyResources(this.columnFormattingPanel, "columnFormattingPanel");
			this.columnFormattingPanel.Name = "columnFormattingPanel";
			// 
			// dividerLabel
			// 
			resources.ApplyResources(this.dividerLabel, "dividerLabel");
			this.dividerLabel.Name = "dividerLabel";
			// 
			// columnsComboBox
			// 
			this.columnsComboBox.AllowExpression = false;
			this.columnsComboBox.AllowNoneSelection = false;
			resources.ApplyResources(this.columnsComboBox, "columnsComboBox");
			this.columnsComboBox.ColumnIncludePredicate = null;
			this.columnsComboBox.Expression = null;
			this.columnsComboBox.Name = "columnsComboBox";
			this.columnsComboBox.SelectedColumnSelectorItem = null;
			// 
			// formattingPanel
			// 
			this.formattingPanel.Controls.Add(this.settingsPanel);
			this.formattingPanel.Controls.Add(this.sampleLabel);
			this.formattingPanel.Controls.Add(this.sampleTextBox);
			this.formattingPanel.Controls.Add(this.columnCategoriesLabel);
			this.formattingPanel.Controls.Add(this.columnCategoriesListBox);
			resources.ApplyResources(this.formattingPanel, "formattingPanel");
			this.formattingPanel.Name = "formattingPanel";
			// 
			// tableLayoutPanel1
			// 
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add(this.formattingPanel, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.columnFormattingPanel, 0, 1);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			// 
			// FormattingControl
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.Controls.Add(this.tableLayoutPanel1);
			resources.ApplyResources(this, "$this");
			this.Name = "FormattingControl";
			this.columnFormattingPanel.ResumeLayout(false);
			this.columnFormattingPanel.PerformLayout();
			this.formattingPanel.ResumeLayout(false);
			this.formattingPanel.PerformLayout();
			this.tableLayoutPanel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion
	}
}
