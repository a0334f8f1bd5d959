/*
 * Lets the user pick a fitted model and a data table, map each of the model's predictor columns to
 * a column of that table, and write those choices into the prompt model on OK. Load fills both
 * combo boxes, picks defaults from the prompt model or the document, and builds the grid. Each
 * selection change rebuilds the grid and revalidates. Validation accumulates into IsValid across
 * the model, table and grid checks, and error icons appear only after initialization has finished.
 * Ok refuses while IsValid is false; otherwise it copies the model, response and predictor names,
 * table name and grid matches into the prompt model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using log4net;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Predictives;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Predictives
{
	/// <summary>
	/// Prompt for inserting a predicted column, computed by applying a fitted model
	/// to a data table whose columns are matched against the model's predictor columns.
	/// </summary>
	[DoNotUseOutsideAssembly]
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Class is a generated one, so not clear how to refactor.")]
	internal class InsertPredictedColumnDialog : PromptControl
	{
		/// <summary>
		/// Used only to log failures of importing a model from a file.
		/// </summary>
		private static readonly ILog Logger = LogManager.GetLogger(typeof(PredictiveModelingTool));

		private readonly Document document;
		private readonly InsertPredictedColumnPromptModel promptModel;
		/// <summary>
		/// True from construction until the end of Load, so selection changes made while setting
		/// defaults validate without showing error icons.
		/// </summary>
		private bool isInitializingDialog;

		private IContainer components;
		private HelpProvider helpProvider1;
		private ErrorProvider errorProvider1;
		private Label matchPredictorColumnsLabel;
		private Button modelCommentHelpButton;
		private Label selectDataTableLabel;
		private DataGridView matchPredictorColumnsGridView;
		private Label selectModelLabel;
		private ComboBox dataTableComboBox;
		private ComboBox modelComboBox;
		private DataGridViewTextBoxColumn columnModelInputFields;
		private DataGridViewComboBoxColumn columnTableColumns;

		/// <summary>
		/// For UI Designer purposes only.
		/// </summary>
		public InsertPredictedColumnDialog()
		{
			isInitializingDialog = true;

			InitializeComponent();
		}

		#region Public Methods

		/// <summary>
		/// PromptControl constructor
		/// </summary>
		public InsertPredictedColumnDialog(InsertPredictedColumnPromptModel thePromptModel) : this()
		{
			// Load, the populate methods and UpdateSettings read document and promptModel, and
			// only this constructor sets them.
			promptModel = thePromptModel;
			this.document = promptModel.Document;

			this.Title = Resources.PredictiveInsertPredictedColumnDialog_Title;

			//Help
			this.TopicId = GetDialogHelpContext();
		}

		/// <summary>
		/// This method is called when the user presses the OK or the Finish button.
		/// The dialog state is valid. Update the prompt model.
		/// </summary>
		/// <returns>True if all information is valid, otherwise false.</returns>
		public override bool Ok()
		{
			// IsValid holds the result of the last validation pass; nothing is written to the
			// prompt model while it is false.
			if (!this.IsValid) return false;

			UpdateSettings(this.promptModel);

			return true;
		}
		#endregion

		#region Private Methods

		private static string GetDialogHelpContext()
		{
			// Note: this topic ID must match the corresponding entry in the help project (Insert Predicted Column topic)
			return "315008";
		}

		private static bool CheckMatchedPredictorColumnName(string matchedPredictorColumnName)
		{
			// A match counts only when it is non-empty and differs ordinally from the placeholder
			// select-column text, so the empty first entry of the grid's drop-down always fails.
			return ((!string.IsNullOrEmpty(matchedPredictorColumnName)) && (!string.Equals(matchedPredictorColumnName, Resources.PredictiveInsertPredictedColumnDialog_PredictorColumn_SelectColumn, StringComparison.Ordinal)));
		}

		/// <summary>
		/// Update the prompt model with the user choices
		/// </summary>
		/// <param name="promptModel">prompt model to update</param>
		private void UpdateSettings(InsertPredictedColumnPromptModel promptModel)
		{
			if (promptModel == null) return;

			//Grid 
			promptModel.Model = this.GetSelectedModel();
			// With no model selected the response name comes back null and is stored as an empty
			// string, as a missing table name is below; OriginalPredictorColumnNames stays null in
			// that case.
			promptModel.OriginalResponseColumnName = this.GetResponseColumnName();
			if (promptModel.OriginalResponseColumnName == null)
			{
				promptModel.OriginalResponseColumnName = string.Empty;
			}
			promptModel.OriginalPredictorColumnNames = this.GetPredictorColumnNames();
			promptModel.MatchedDataTableName = this.dataTableComboBox.SelectedItem as string;
			if (promptModel.MatchedDataTableName == null)
			{
				promptModel.MatchedDataTableName = string.Empty;
			}

			// Get the current matched predictor columns aka predictor columns in results
			int numPredictorColumns = this.matchPredictorColumnsGridView.Rows.Count;
			string[] columnNames = new string[numPredictorColumns];

			for (int ii = 0; ii < numPredictorColumns; ii++)
			{
				columnNames[ii] = this.matchPredictorColumnsGridView.Rows[ii].Cells[1].Value as string;
			}
			promptModel.MatchedPredictorColumnNames = columnNames;
		}

		/// <summary>
		/// Shows the icon and narrows the control by the icon width only when no error is shown
		/// yet; later calls just replace the text, so the control loses at most one icon width.
		/// </summary>
		private void SetErrorForControl(Control control, string errorMessage)
		{
			// This check is necessary to prevent shrinkage of controls each time the method is called
			if (string.IsNullOrEmpty(this.errorProvider1.GetError(control)))
			{
				this.errorProvider1.SetError(control, errorMessage);
				control.Width = control.Width - this.errorProvider1.Icon.Width;
			}
			else
			{
				this.errorProvider1.SetError(control, errorMessage);
			}

		}

		/// <summary>
		/// Widens the control only if an error is currently shown, undoing the single narrowing
		/// made by SetErrorForControl.
		/// </summary>
		private void ClearErrorForControl(Control control)
		{
			// This check is necessary to prevent stretching of controls each time the method is called
			if ((!string.IsNullOrEmpty(this.errorProvider1.GetError(control))))
			{
				this.errorProvider1.SetError(control, string.Empty);
				control.Width = control.Width + this.errorProvider1.Icon.Width;
			}

		}

		/// <summary>
		/// Invalid when nothing is selected or the import-from-file entry is selected. Each
		/// Validate method ANDs its result into IsValid, so callers must reset IsValid to true
		/// first; errors are set only when showErrors is true, but a passing check always clears
		/// them.
		/// </summary>
		private void ValidateModelComboBox(bool showErrors)
		{
			string selectedItem = this.modelComboBox.SelectedItem as string;
			var isInvalidSelectedModel = string.IsNullOrEmpty(selectedItem) ? true : selectedItem.EqualsOrdinal(Resources.ImportModel_FromFile);

			if (isInvalidSelectedModel)
			{
				if (showErrors) SetErrorForControl(this.modelComboBox, Resources.PredictiveInsertPredictedColumnDialog_Model_ComboBox_ValidationError_Empty);
			}
			else
			{
				ClearErrorForControl(modelComboBox);
			}

			this.IsValid = this.IsValid & (!isInvalidSelectedModel);
		}

		private void ValidateMatchedDataTableComboBox(bool showErrors)
		{
			// Invalid only when no table name is selected.
			bool isInvalidSelectedDataTable = (string.IsNullOrEmpty(this.dataTableComboBox.SelectedItem as string)) ? true : false;

			if (isInvalidSelectedDataTable)
			{
				if (showErrors) SetErrorForControl(this.dataTableComboBox, Resources.PredictiveInsertPredictedColumnDialog_DataTable_ComboBox_ValidationError_Empty);
			}
			else
			{
				ClearErrorForControl(dataTableComboBox);
			}

			this.IsValid = this.IsValid & (!isInvalidSelectedDataTable);
		}

		/// <summary>
		/// Used while a grid combo is being edited: the edited row is checked against
		/// selectedPredictorColumn because its cell does not hold the new value yet, and other rows
		/// against their cell values. An empty grid counts as invalid here.
		/// </summary>
		private void ValidateMatchedPredictorColumns(string selectedPredictorColumn, int selectedRowIndex, bool showErrors)
		{
			bool areValidPredictorColumns = true;

			int numPredictorColumns = this.matchPredictorColumnsGridView.Rows.Count;
			if (numPredictorColumns <= 0)
			{
				areValidPredictorColumns = false;
			}
			else
			{
				for (int ii = 0; ii < numPredictorColumns; ii++)
				{
					if (ii == selectedRowIndex)
					{
						// This is selected predictor column in the current grid editing control/cell. So we need to retrieve
						// the value before it is written to the data grid view
						areValidPredictorColumns &= CheckMatchedPredictorColumnName(selectedPredictorColumn);
					}
					else
					{
						string columnName = this.matchPredictorColumnsGridView.Rows[ii].Cells[1].Value as string;
						areValidPredictorColumns &= CheckMatchedPredictorColumnName(columnName);
					}
				}
			}

			if (!areValidPredictorColumns)
			{
				if (showErrors) SetErrorForControl(this.matchPredictorColumnsGridView, Resources.PredictiveInsertPredictedColumnDialog_PredictorColumnList_ValidationError_Invalid);
			}
			else
			{
				ClearErrorForControl(matchPredictorColumnsGridView);
			}

			this.IsValid = this.IsValid && (areValidPredictorColumns);
		}

		private void ValidateMatchedPredictorColumns(bool showErrors)
		{
			// Checks each row's committed cell value; with no rows the loop does not run and the
			// grid passes.
			bool areValidPredictorColumns = true;

			int numPredictorColumns = this.matchPredictorColumnsGridView.Rows.Count;
			for (int ii = 0; ii < numPredictorColumns; ii++)
			{
				string columnName = this.matchPredictorColumnsGridView.Rows[ii].Cells[1].Value as string;
				areValidPredictorColumns &= CheckMatchedPredictorColumnName(columnName);
			}

			if (!areValidPredictorColumns)
			{
				if (showErrors) SetErrorForControl(this.matchPredictorColumnsGridView, Resources.PredictiveInsertPredictedColumnDialog_PredictorColumnList_ValidationError_Invalid);
			}
			else
			{
				ClearErrorForControl(matchPredictorColumnsGridView);
			}

			this.IsValid = this.IsValid && (areValidPredictorColumns);
		}

		private void ValidateControls(bool showErrors = false)
		{
			// Reset first because each check can only clear IsValid. The default of false keeps
			// error icons hidden; the handlers pass true once initialization is over.
			IsValid = true;

			ValidateModelComboBox(showErrors);
			ValidateMatchedDataTableComboBox(showErrors);
			ValidateMatchedPredictorColumns(showErrors);
		}

		/// <summary>
		/// Populates the model combobox list with "fit model" data functions
		/// </summary>
		private void PopulateModelList()
		{
			// Fit-model data function names come first and the import-from-file entry last, so
			// index 0 is a real model whenever one exists.
			this.modelComboBox.Items.Clear();

			foreach (DataFunction dataFunction in this.document.Data.DataFunctions)
			{
				if (PredictiveModelingUtilities.IsFitModelDataFunction(dataFunction))
				{
					this.modelComboBox.Items.Add(dataFunction.Name);
				}
			}

			this.modelComboBox.Items.Add(Resources.ImportModel_FromFile);
		}

		/// <summary>
		/// Gets the selected "fit model" data function from the combobox
		/// </summary>
		/// <returns></returns>
		private DataFunction GetSelectedModel()
		{
			// Null when nothing is selected; otherwise the model is looked up in the document by
			// its displayed name.
			DataFunction model = null;
			string modelName = this.modelComboBox.SelectedItem as string;
			if (!string.IsNullOrEmpty(modelName))
			{
				model = PredictiveModelingUtilities.GetDataFunctionInDocumentByName(document, modelName);
			}

			return model;
		}

		/// <summary>
		/// Gets the response column name of the selected "fit model" data function
		/// </summary>
		/// <returns></returns>
		private string GetResponseColumnName()
		{
			string responseColumnName = null;
			DataFunction dataFunction = GetSelectedModel();
			if (dataFunction != null)
			{
				responseColumnName = PredictiveModelingUtilities.GetModelResponseColumnName(dataFunction);
			}

			return responseColumnName;
		}

		/// <summary>
		/// Gets the predictor column names of the selected "fit model" data function
		/// </summary>
		/// <returns></returns>
		private string[] GetPredictorColumnNames()
		{
			// Null when no model is selected; PopulateDataGridView and UpdateSettings both handle
			// that case.
			string[] columnNames = null;
			DataFunction dataFunction = GetSelectedModel();
			if (dataFunction == null)
			{
				return columnNames;
			}

			columnNames = PredictiveModelingUtilities.GetModelPredictorColumnNames(dataFunction);
			return columnNames;
		}

		/// <summary>
		/// Populates the data table combobox with the available data tables
		/// </summary>
		private void PopulateDataTableList()
		{
			this.dataTableComboBox.Items.Clear();
			string[] tableNames = PredictiveModelingUtilities.GetDataTableNamesForDropList(this.document);

			foreach (string tableName in tableNames)
			{
				this.dataTableComboBox.Items.Add(tableName);
			}
		}

		/// <summary>
		/// Gets the selected data table from the combobox
		/// </summary>
		/// <returns></returns>
		private DataTable GetSelectedDataTable()
		{
			// Null when no table is selected; otherwise the table is looked up by name in the
			// document's tables.
			DataTable dataTable = null;
			string tableName = this.dataTableComboBox.SelectedItem as string;
			if (!string.IsNullOrEmpty(tableName))
			{
				dataTable = document.Data.Tables[tableName];
			}

			return dataTable;
		}

		/// <summary>
		/// Populates the predictor column data grid values
		/// </summary>
		private void PopulateDataGridView()
		{
			// Clearing first means a missing table, no selected model or a model with no
			// predictors all leave the grid empty.
			this.matchPredictorColumnsGridView.Rows.Clear();
			DataTable dataTable = GetSelectedDataTable();
			if (dataTable == null)
			{
				return;
			}

			string[] predictorColumnNames = GetPredictorColumnNames();
			if (predictorColumnNames == null)
			{
				return;
			}

			int numPredictorColumns = predictorColumnNames.Length;
			if (numPredictorColumns <= 0)
			{
				return;
			}

			// One row per predictor: column 0 shows the predictor name and is read-only, and
			// column 1 is the table-column drop-down.
			this.matchPredictorColumnsGridView.Rows.Add(numPredictorColumns);

			// Now set the first column to the predictor columns model (aka model for analytic)

			// Then set the second column to the user choice
			// by default set this to the matching columns name or select column
			for (int ii = 0; ii < numPredictorColumns; ii++)
			{
				this.matchPredictorColumnsGridView.Rows[ii].Cells[0].Value = predictorColumnNames[ii];
			}

			var theComboColumn = this.matchPredictorColumnsGridView.Columns[1] as DataGridViewComboBoxColumn;

			// to get the numeric columns, we need to get the original column from the data table
			var allMatchedPredictorColumns = PredictivesUISupport.GetColumnDropListNames(dataTable, false, true, true, false);

			// set the combobox list data
			var updatedDataSource = new string[allMatchedPredictorColumns.Length + 1];
			// Slot 0 holds an empty string so a row can show no match; numDataSourceItems tracks
			// the next free slot.
			int numDataSourceItems = 1;
			updatedDataSource[0] = string.Empty;

			foreach (string dataSourceItemValue in allMatchedPredictorColumns)
			{
				updatedDataSource[numDataSourceItems] = dataSourceItemValue;
				numDataSourceItems++;
			}

			// rebind the new datasource
			theComboColumn.DataSource = updatedDataSource;

			// now set the cell values to matched row values
			for (int ii = 0; ii < numPredictorColumns; ii++)
			{
				// Each row defaults to the table column whose name equals the predictor name
				// ordinally, else to the empty entry. Example: predictors Age and Income with
				// table columns Age and Height give the choices '', Age, Height and rows set to
				// Age and ''; the second row fails validation until the user picks a column.
				string matchedColumnName = updatedDataSource[0];
				string originalColumnName = predictorColumnNames[ii]; // we are using the same index, ie same row
				foreach (string dataSourceItemValue in updatedDataSource)
				{
					if (string.Equals(dataSourceItemValue, originalColumnName, StringComparison.Ordinal))
					{
						matchedColumnName = dataSourceItemValue;
						break;
					}
				}
				this.matchPredictorColumnsGridView.Rows[ii].Cells[1].Value = matchedColumnName;
			}
		}
		#endregion

		#region Event Handlers

		private void DataTableComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Rebuilds the grid for the new table, then revalidates; errors stay hidden while Load
			// is still setting defaults.
			if (GetSelectedDataTable() != null)
			{
				PopulateDataGridView();
			}

			ValidateControls(!this.isInitializingDialog);
		}

		private void ModelComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			string selectedItem = ((ComboBox)sender).SelectedItem.ToString();
			// Choosing the import entry opens a file prompt; after a successful import the list is
			// rebuilt and the imported model is selected by name. A cancelled or unsuccessful
			// import leaves the import entry selected, and ValidateModelComboBox reports that as
			// invalid.
			if (!string.IsNullOrEmpty(selectedItem) && selectedItem == Resources.ImportModel_FromFile)
			{
				try
				{
					string rdsFilter = Resources.AnalyticModel_BrowseRDSFileFilter;
					LoadFileHelper.LoadFile(null, rdsFilter, null, null, null, parameters =>
					{
						if (!parameters.Success)
							return;

						var imported = PredictiveModelingTool.ImportModel(document, parameters.Filename);
						if (imported == null)
							return;

						this.PopulateModelList();
						this.modelComboBox.SelectedItem = imported.Name;
					}, ParentForm);
				}
				catch (Exception ex)
				{
					// An exception from the prompt or the import is logged and reported through
					// the document's NotificationService when one exists, and the method returns
					// without rebuilding the grid or revalidating.
					Logger.Error("Importing Analytic Model failed.", ex.InnerException ?? ex);
					NotificationService service = document.Context.GetService<NotificationService>();
					if (service != null)
					{
						service.AddErrorNotification(Resources.ImportModelMessageTitle, ex.InnerException ?? ex);
					}

					return;
				}
			}

			if (GetSelectedDataTable() != null)
			{
				PopulateDataGridView();
			}

			ValidateControls(!this.isInitializingDialog);
		}

		private void MatchedPredictorColumnsDataGridViewCellValueChanged(object sender, DataGridViewCellEventArgs e)
		{
			// Detaches the live-validation handler from the grid's editing combo once a cell value
			// is committed, pairing with the attach in the EditingControlShowing handler so
			// repeated edits do not stack the handler.
			var grid = sender as DataGridView;
			if (grid != null && grid.EditingControl is ComboBox combo)
			{
				combo.SelectedIndexChanged -= LastColumnComboSelectionChanged;
			}
		}

		private void LastColumnComboSelectionChanged(object sender, EventArgs e)
		{
			// Revalidates while the user is still choosing in a grid combo and always shows
			// errors; the current row is checked against the combo's formatted text because its
			// cell does not hold that value yet.
			var combo = sender as DataGridViewComboBoxEditingControl;
			if (combo != null)
			{
				IsValid = true;
				ValidateModelComboBox(true);
				ValidateMatchedDataTableComboBox(true);
				string currentlySelectedValue = combo.EditingControlFormattedValue.ToString();
				ValidateMatchedPredictorColumns(currentlySelectedValue, this.matchPredictorColumnsGridView.CurrentCell.RowIndex, true);
			}
		}

		private void MatchPredictorColumnsDataGridViewEditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
		{
			// Only column 1 holds combo cells; the handler attached here is removed again in the
			// CellValueChanged handler.
			if (this.matchPredictorColumnsGridView.CurrentCell.ColumnIndex == 1)
			{
				ComboBox cb = e.Control as ComboBox;
				if (cb != null)
				{
					cb.SelectedIndexChanged += new EventHandler(LastColumnComboSelectionChanged);
				}
			}
		}

		private void ModelCommentHelpButton_Click(object sender, EventArgs e)
		{
			// Does nothing without a selected model; otherwise it shows the model's
			// modeling-comment input in a modal window.
			DataFunction model = GetSelectedModel();
			if (model == null)
			{
				return;
			}

			ModelCommentForm modelCommentForm = new ModelCommentForm
			{
				Message = PredictiveModelingUtilities.GetInputValueByName(model, PredictiveModelingInputParameterNames.ModelingComment) as string
			};
			modelCommentForm.DisplayModal();
		}

		private void InsertPredictedColumnDialog_Load(object sender, EventArgs e)
		{
			// The model is chosen first because the grid depends on it. The default is the prompt
			// model's model if it is a fit model and listed, else the first entry unless that is
			// the import entry.
			PopulateModelList();

			// set default values
			if (promptModel.Model != null && PredictiveModelingUtilities.IsFitModelDataFunction(promptModel.Model))
			{
				int index = modelComboBox.FindStringExact(promptModel.Model.Name);
				if (index >= 0)
				{
					modelComboBox.SelectedIndex = index;
				}
			}
			else if (modelComboBox.Items.Count > 0 && modelComboBox.Items[0].ToString() != Resources.ImportModel_FromFile)
			{
				modelComboBox.SelectedIndex = 0;
			}

			PopulateDataTableList();
			// The table default is the prompt model's table name if listed; when that name is
			// empty it is the active table, else the first table.
			if (!string.IsNullOrEmpty(promptModel.MatchedDataTableName))
			{
				int index = dataTableComboBox.FindStringExact(promptModel.MatchedDataTableName);
				if (index >= 0)
				{
					dataTableComboBox.SelectedIndex = index;
				}
			}
			else
			{
				// if no default value for data table, then choose the active table as default
				if (document.ActiveDataTableReference != null)
				{
					int index = dataTableComboBox.FindStringExact(document.ActiveDataTableReference.Name);
					if (index >= 0)
					{
						dataTableComboBox.SelectedIndex = index;
					}
				}
				if (dataTableComboBox.SelectedIndex < 0 && dataTableComboBox.Items.Count > 0)
				{
					dataTableComboBox.SelectedIndex = 0;
				}
			}

			// Rebuilds the grid for the final defaults, since the selection handlers do not fire
			// when a combo's index is left unchanged.
			PopulateDataGridView();

			// Cleared before the final validation, which still passes false so a freshly opened
			// dialog shows no error icons.
			this.isInitializingDialog = false;

			ValidateControls();
		}
		#endregion

		#region Component Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Both combos are drop-down lists, so their values come only from their items; the grid
		/// edits on enter and has its CellValueChanged and EditingControlShowing handlers wired
		/// here, as are both combos' selection handlers.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Windows.Forms.DataGridViewCellStyle headerCellStyle = new System.Windows.Forms.DataGridViewCellStyle();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InsertPredictedColumnDialog));
			this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
			this.matchPredictorColumnsLabel = new System.Windows.Forms.Label();
			this.modelCommentHelpButton = new System.Windows.Forms.Button();
			this.selectDataTableLabel = new System.Windows.Forms.Label();
			this.matchPredictorColumnsGridView = new System.Windows.Forms.DataGridView();
			this.columnModelInputFields = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.columnTableColumns = new System.Windows.Forms.DataGridViewComboBoxColumn();
			this.helpProvider1 = new System.Windows.Forms.HelpProvider();
			this.selectModelLabel = new System.Windows.Forms.Label();
			this.dataTableComboBox = new System.Windows.Forms.ComboBox();
			this.modelComboBox = new System.Windows.Forms.ComboBox();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.matchPredictorColumnsGridView)).BeginInit();
			this.SuspendLayout();
			// 
			// errorProvider1
			// 
			this.errorProvider1.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
			this.errorProvider1.ContainerControl = this;
			// 
			// matchPredictorColumnsLabel
			// 
			resources.ApplyResources(this.matchPredictorColumnsLabel, "matchPredictorColumnsLabel");
			this.matchPredictorColumnsLabel.Name = "matchPredictorColumnsLabel";
			this.helpProvider1.SetShowHelp(this.matchPredictorColumnsLabel, ((bool)(resources.GetObject("matchPredictorColumnsLabel.ShowHelp"))));
			// 
			// modelCommentHelpButton
			// 
			this.modelCommentHelpButton.Image = Resources.predictives_dialog_help_button;
			resources.ApplyResources(this.modelCommentHelpButton, "modelCommentHelpButton");
			this.modelCommentHelpButton.Name = "modelCommentHelpButton";
			this.helpProvider1.SetShowHelp(this.modelCommentHelpButton, ((bool)(resources.GetObject("modelCommentHelpButton.ShowHelp"))));
			this.modelCommentHelpButton.UseVisualStyleBackColor = true;
			this.modelCommentHelpButton.Click += new System.EventHandler(this.ModelCommentHelpButton_Click);
			// 
			// selectDataTableLabel
			// 
			resources.ApplyResources(this.selectDataTableLabel, "selectDataTableLabel");
			this.selectDataTableLabel.Name = "selectDataTableLabel";
			this.helpProvider1.SetShowHelp(this.selectDataTableLabel, ((bool)(resources.GetObject("selectDataTableLabel.ShowHelp"))));
			// 
			// matchPredictorColumnsGridView
			// 
			this.matchPredictorColumnsGridView.AllowUserToAddRows = false;
			this.matchPredictorColumnsGridView.AllowUserToDeleteRows = false;
			this.matchPredictorColumnsGridView.AllowUserToResizeColumns = false;
			this.matchPredictorColumnsGridView.AllowUserToResizeRows = false;
			this.matchPredictorColumnsGridView.BackgroundColor = System.Drawing.SystemColors.Window;
			this.matchPredictorColumnsGridView.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
			headerCellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			headerCellStyle.BackColor = System.Drawing.SystemColors.Control;
			headerCellStyle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			headerCellStyle.ForeColor = System.Drawing.SystemColors.WindowText;
			headerCellStyle.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			headerCellStyle.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			headerCellStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
			this.matchPredictorColumnsGridView.ColumnHeadersDefaultCellStyle = headerCellStyle;
			this.matchPredictorColumnsGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.matchPredictorColumnsGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
			this.columnModelInputFields,
			this.columnTableColumns});
			this.matchPredictorColumnsGridView.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
			resources.ApplyResources(this.matchPredictorColumnsGridView, "matchPredictorColumnsGridView");
			this.matchPredictorColumnsGridView.MultiSelect = false;
			this.matchPredictorColumnsGridView.Name = "matchPredictorColumnsGridView";
			this.matchPredictorColumnsGridView.RowHeadersVisible = false;
			this.matchPredictorColumnsGridView.RowTemplate.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			this.matchPredictorColumnsGridView.ShowCellErrors = false;
			this.helpProvider1.SetShowHelp(this.matchPredictorColumnsGridView, ((bool)(resources.GetObject("matchPredictorColumnsGridView.ShowHelp"))));
			this.matchPredictorColumnsGridView.ShowRowErrors = false;
			this.matchPredictorColumnsGridView.StandardTab = true;
			this.matchPredictorColumnsGridView.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.MatchedPredictorColumnsDataGridViewCellValueChanged);
			this.matchPredictorColumnsGridView.EditingControlShowing += new System.Windows.Forms.DataGridViewEditingControlShowingEventHandler(this.MatchPredictorColumnsDataGridViewEditingControlShowing);
			// 
			// columnModelInputFields
			// 
			this.columnModelInputFields.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.columnModelInputFields.DividerWidth = 2;
			this.columnModelInputFields.FillWeight = 50F;
			resources.ApplyResources(this.columnModelInputFields, "columnModelInputFields");
			this.columnModelInputFields.Name = "columnModelInputFields";
			this.columnModelInputFields.ReadOnly = true;
			this.columnModelInputFields.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// columnTableColumns
			// 
			this.columnTableColumns.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.columnTableColumns.DisplayStyle = System.Windows.Forms.DataGridViewComboBoxDisplayStyle.ComboBox;
			this.columnTableColumns.DividerWidth = 2;
			this.columnTableColumns.FillWeight = 50F;
			resources.ApplyResources(this.columnTableColumns, "columnTableColumns");
			this.columnTableColumns.Name = "columnTableColumns";
			// 
			// helpProvider1
			// 
			resources.ApplyResources(this.helpProvider1, "helpProvider1");
			// 
			// selectModelLabel
			// 
			resources.ApplyResources(this.selectModelLabel, "selectModelLabel");
			this.selectModelLabel.Name = "selectModelLabel";
			this.helpProvider1.SetShowHelp(this.selectModelLabel, ((bool)(resources.GetObject("selectModelLabel.ShowHelp"))));
			// 
			// dataTableComboBox
			// 
			this.dataTableComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.dataTableComboBox.FormattingEnabled = true;
			resources.ApplyResources(this.dataTableComboBox, "dataTableComboBox");
			this.dataTableComboBox.Name = "dataTableComboBox";
			this.helpProvider1.SetShowHelp(this.dataTableComboBox, ((bool)(resources.GetObject("dataTableComboBox.ShowHelp"))));
			this.dataTableComboBox.SelectedIndexChanged += new System.EventHandler(this.DataTableComboBox_SelectedIndexChanged);
			// 
			// modelComboBox
			// 
			this.modelComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.modelComboBox.FormattingEnabled = true;
			resources.ApplyResources(this.modelComboBox, "modelComboBox");
			this.modelComboBox.Name = "modelComboBox";
			this.helpProvider1.SetShowHelp(this.modelComboBox, ((bool)(resources.GetObject("modelComboBox.ShowHelp"))));
			this.modelComboBox.SelectedIndexChanged += new System.EventHandler(this.ModelComboBox_SelectedIndexChanged);
			// 
			// InsertPredictedColumnDialog
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.matchPredictorColumnsLabel);
			this.Controls.Add(this.modelCommentHelpButton);
			this.Controls.Add(this.selectDataTableLabel);
			this.Controls.Add(this.matchPredictorColumnsGridView);
			this.Controls.Add(this.selectModelLabel);
			this.Controls.Add(this.modelComboBox);
			this.Controls.Add(this.dataTableComboBox);
			this.MinimumSize = new System.Drawing.Size(560, 485);
			this.Name = "InsertPredictedColumnDialog";
			this.Load += new System.EventHandler(this.InsertPredictedColumnDialog_Load);
			((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.matchPredictorColumnsGridView)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
