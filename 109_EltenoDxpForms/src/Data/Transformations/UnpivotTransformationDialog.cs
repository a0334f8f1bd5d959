/*
 * Drives a Windows Forms dialog where the user picks pass-through and unpivoted columns from the
 * input, names and types the category and value result columns, and chooses whether null values
 * are kept. Each picked column is held twice: as an item in one of the two list boxes and as a
 * signature in the transformation's IdentityColumns or ValueColumns, and the move, remove and
 * remove-all helpers keep both in step. A shared set of picked column names feeds the source
 * selector's filter, so a column shows in the source selector only while it is in neither list.
 * Each edit ends in ValidateDialog, which writes the dialog's values into the prompt model,
 * refreshes a preview of up to 100 rows and enables OK.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Data.Transformations
{
	using global::Elteno.Dxp.Application.Visuals;
	using global::Elteno.Dxp.Application.WebView.Plots;
	using global::Elteno.Dxp.Data;
	using global::Elteno.Dxp.Data.AsyncImport;
	using global::Elteno.Dxp.Data.Computations;
	using global::Elteno.Dxp.Data.Cxx;
	using global::Elteno.Dxp.Data.DataProperties;
	using global::Elteno.Dxp.Data.Persistence;
	using global::Elteno.Dxp.Data.Transformations;
	using global::Elteno.Dxp.Forms.Data.Transformations.Common;
	using global::Elteno.Dxp.Forms.Properties;
	using global::Elteno.Dxp.Framework.Preferences;
	using global::Elteno.Dxp.Internal;
	using global::Elteno.Dxp.Internal.Utilities.Collections;

	/// <summary>
	/// Implements the dialog prompting the user for column settings for unpivot.
	/// </summary>
	[DoNotUseOutsideAssembly]
	partial class UnpivotTransformationDialog : Form
	{
		/// <summary>
		/// Shared prompt state; the constructor seeds controls from its Transformation and every
		/// later edit writes back into that same object.
		/// </summary>
		readonly TransformationPromptModel<UnpivotTransformation> promptModel;
		readonly ReaderPreviewGridControl previewControl;

		/// <summary>
		/// Column metadata of the transformation input, used to resolve saved signatures to real
		/// input columns by index.
		/// </summary>
		readonly CxxViewResult inputMeta;

		/// <summary>
		/// Lookup cache handed by reference to DataRowReaderColumnCollection.TryGetColumn, so it
		/// can be filled and reused across both list box setups.
		/// </summary>
		Dictionary<DataColumnSignature, int> signatureToIndex;
		/// <summary>
		/// Names of columns already in either list box; the source selector's include predicate
		/// hides every name held here.
		/// </summary>
		readonly Set<string> listOfColumnsToHideInSourceSelector = new Set<string>();
		readonly UnpivotDefaultSettings unpivotDefaultSettings;

		/// <summary>
		/// Input view wrapped as a data table so the source selector can list its columns and
		/// columns can be looked up by name for their data type.
		/// </summary>
		readonly IDataTable proxyInputTable;
		/// <summary>
		/// Suppresses validation and preview while the constructor is still filling controls, since
		/// their change events fire ValidateDialog.
		/// </summary>
		readonly bool initializationOngoing = true;
		/// <summary>
		/// True once the user has chosen a value type, so rebuilding the type list tries to keep
		/// that choice.
		/// </summary>
		bool userSetValueType;
		/// <summary>
		/// Set while SetupValueTypeComboBox changes the combo box in code, so those changes are not
		/// mistaken for a user choice.
		/// </summary>
		bool isSettingValueType;
		/// <summary>
		/// Number of listed columns that are missing from the input; OK stays disabled while it is
		/// above zero.
		/// </summary>
		int errorCount;

		UnpivotTransformationDialog()
		{
			InitializeComponent();
		}

		public UnpivotTransformationDialog(TransformationPromptModel<UnpivotTransformation> promptModel)
			: this()
		{
			this.promptModel = promptModel;
			// The preview grid is sized for 100 rows, the same count the preview requests from the
			// transformation view.
			ReaderPreviewGridView gridView = ReaderPreviewGridView.CreateInitiallyEmpty(promptModel.ImportContext, 100, false, false);
			this.previewControl = new ReaderPreviewGridControl(gridView);
			this.previewControl.Dock = DockStyle.Fill;
			this.previewControl.TabStop = false;
			this.previewPanel.Controls.Add(previewControl);

			this.errorCount = 0;

			this.inputMeta = promptModel.InputMeta;
			var importContext = promptModel.ImportContext;
			var cxxSession = importContext.GetService<CxxSession>();
			var globalMethodRegistry = importContext.GetService<GlobalMethodRegistry>();
			this.proxyInputTable = new LoadingViewTable(
				promptModel.TransformationView.Input,
				inputMeta,
				globalMethodRegistry,
				importContext.GetService<IDataPropertyRegistry>(),
				importContext.GetService<LicensedMethodRegistry>(),
				cxxSession,
				importContext.PromptService);

			valueTypeComboBox.DisplayMember = "Name";
			categoryTypeComboBox.DisplayMember = "Name";

			this.sourceColumnSelector.DataTable = this.proxyInputTable;

			this.categoryColumnNameTextBox.Text = this.promptModel.Transformation.CategoryName;
			this.valueColumnNameTextBox.Text = this.promptModel.Transformation.ResultName;

			// The saved column lists are replaced by the resolved lists, so signatures that
			// matched are swapped for ones built from the current input columns.
			this.promptModel.Transformation.IdentityColumns = SetupSelectedColumnsListBox(
				this.promptModel.Transformation.IdentityColumns,
				this.passThroughColumnsListBox,
				this.sourceColumnSelector);

			this.promptModel.Transformation.ValueColumns = SetupSelectedColumnsListBox(
				this.promptModel.Transformation.ValueColumns,
				this.transformColumnsListBox,
				this.sourceColumnSelector);

			this.SetupValueTypeComboBox();
			this.valueTypeComboBox.SelectedItem = this.promptModel.Transformation.ResultType;

			this.SetupCategoryTypeComboBox();
			this.categoryTypeComboBox.SelectedItem = this.promptModel.Transformation.CategoryType;

			PreferenceManager pm = this.promptModel.ImportContext.GetServiceInternal<PreferenceManager>();
			this.unpivotDefaultSettings = pm.GetPreference<UnpivotDefaultSettings>();

			// Uses the value stored on the transformation when there is one, otherwise the saved
			// user default; the checkbox is the inverse, checked meaning nulls are kept.
			bool remNul = ((bool?)this.promptModel.Transformation.RemoveNull) ?? this.unpivotDefaultSettings.RemoveNull;
			this.removeNullCheckBox.Checked = !remNul;
			this.transformAllRemoveButton.Enabled = this.IsRemoveAllButtonEnabled(this.transformColumnsListBox);
			this.passThroughAllRemoveButton.Enabled = this.IsRemoveAllButtonEnabled(this.passThroughColumnsListBox);
			// From here on control events may run validation; the explicit ValidateDialog call
			// then gives the first preview and OK state.
			this.initializationOngoing = false;
			this.ValidateDialog();
		}

		void EmptyTransformationPreview()
		{
			this.previewControl.UpdateWithEmptyCellMap();
		}

		/// <summary>
		/// Pushes the current settings into the model, which also resets the view, then blocks on
		/// AsyncExecutor until at least the first 100 rows of the unpivoted view are loaded.
		/// </summary>
		void UnpivotTransformationPreview()
		{
			this.EnterDialogInfoIntoPromptModel();
			var inputResult = AsyncExecutor.Execute(
				this.promptModel.ImportContext.PromptService,
				asyncTree => this.promptModel.TransformationView.GetAtLeastFirstNRowsView(asyncTree, 100, Elteno.Dxp.Data.AsyncImport.LoadingViewRequestOptions.None));

			var tableCellMap = CxxViewResultTableCellMap.CreateValues(inputResult, new TableCellMapStyling(), false);
			this.previewControl.UpdateCellMap(tableCellMap);
		}

		/// <summary>
		/// Commits the dialog values and stores the null option as the new default before closing
		/// with OK.
		/// </summary>
		void okButton_Click(object sender, System.EventArgs e)
		{
			this.EnterDialogInfoIntoPromptModel();
			this.unpivotDefaultSettings.RemoveNull = !this.removeNullCheckBox.Checked;
			this.unpivotDefaultSettings.Save();
			this.DialogResult = DialogResult.OK;
		}

		void cancelButton_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		void passThroughAddButton_Click(object sender, System.EventArgs e)
		{
			this.MoveFromSourceColumnSelectorToListBox(this.sourceColumnSelector, this.passThroughColumnsListBox, this.promptModel.Transformation.IdentityColumns);
			this.passThroughAllRemoveButton.Enabled = this.IsRemoveAllButtonEnabled(this.passThroughColumnsListBox);
			this.ValidateDialog();
		}

		void passThroughRemoveButton_Click(object sender, System.EventArgs e)
		{
			this.ReturnFromListBoxToSourceColumnSelector(
				this.passThroughColumnsListBox,
				this.sourceColumnSelector,
				this.promptModel.Transformation.IdentityColumns,
				passThroughColumnsListBox_DrawItem);

			this.passThroughAllRemoveButton.Enabled = this.IsRemoveAllButtonEnabled(this.passThroughColumnsListBox);
			this.ValidateDialog();
		}

		void passThroughAllRemoveButton_Click(object sender, System.EventArgs e)
		{
			this.RemoveAllFromListBox(this.passThroughColumnsListBox, this.sourceColumnSelector, this.promptModel.Transformation.IdentityColumns);
			this.passThroughAllRemoveButton.Enabled = false;
			this.ValidateDialog();
		}

		void transformAddButton_Click(object sender, System.EventArgs e)
		{
			this.MoveFromSourceColumnSelectorToListBox(this.sourceColumnSelector, this.transformColumnsListBox, this.promptModel.Transformation.ValueColumns);
			this.transformAllRemoveButton.Enabled = this.IsRemoveAllButtonEnabled(this.transformColumnsListBox);
			// Adding value columns can change which result types are possible, so the value type
			// list is rebuilt after every change to the value columns.
			this.SetupValueTypeComboBox();
			this.ValidateDialog();
		}

		void transformRemoveButton_Click(object sender, System.EventArgs e)
		{
			this.ReturnFromListBoxToSourceColumnSelector(
				this.transformColumnsListBox,
				this.sourceColumnSelector,
				this.promptModel.Transformation.ValueColumns,
				transformColumnsListBox_DrawItem);

			this.transformAllRemoveButton.Enabled = this.IsRemoveAllButtonEnabled(this.transformColumnsListBox);
			this.SetupValueTypeComboBox();
			this.ValidateDialog();
		}

		void transformAllRemoveButton_Click(object sender, System.EventArgs e)
		{
			this.RemoveAllFromListBox(this.transformColumnsListBox, this.sourceColumnSelector, this.promptModel.Transformation.ValueColumns);
			this.transformAllRemoveButton.Enabled = false;
			this.SetupValueTypeComboBox();
			this.ValidateDialog();
		}

		void passThroughColumnsListBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			this.passThroughRemoveButton.Enabled = this.passThroughColumnsListBox.SelectedIndices.Count > 0;
		}

		void transformColumnsListBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			this.transformRemoveButton.Enabled = this.transformColumnsListBox.SelectedIndices.Count > 0;
		}

		void sourceColumnSelector_ColumnSelectionChanged(object sender, EventArgs e)
		{
			// Any selection may go to the pass-through list, but the transform list accepts it
			// only when every selected column has a simple data type.
			if (this.sourceColumnSelector.HasSelection) {
				this.passThroughAddButton.Enabled = true;
				this.transformAddButton.Enabled = this.CheckAllSimple();
			}
			else {
				this.passThroughAddButton.Enabled = false;
				this.transformAddButton.Enabled = false;
			}
		}

		bool CheckAllSimple()
		{
			foreach (string columnName in this.sourceColumnSelector.GetColumnSelection()) {
				if (!this.proxyInputTable[columnName].Properties.DataType.IsSimple) {
					return false;
				}
			}

			return true;
		}

		void categoryColumnNameTextBox_TextChanged(object sender, System.EventArgs e)
		{
			this.ValidateDialog();
		}

		void valueColumnNameTextBox_TextChanged(object sender, System.EventArgs e)
		{
			this.ValidateDialog();
		}

		void categoryTypeComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			this.ValidateDialog();
		}

		void sourceColumnSelector_ColumnSelectionClick(object sender, System.EventArgs e)
		{
			this.ValidateDialog();
		}

		void valueTypeComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Events raised while SetupValueTypeComboBox fills the list are ignored here, so only
			// a real user pick sets the flag.
			if (!isSettingValueType) {
				userSetValueType = true;
			}

			this.ValidateDialog();
		}

		void removeNullCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			this.ValidateDialog();
		}

		void helpButton_Click(object sender, EventArgs e)
		{
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
		}

		/// <summary>
		/// OK needs at least one value column, non-blank names for both new columns and no missing
		/// columns; without the first two the preview is cleared instead of run.
		/// </summary>
		void ValidateDialog()
		{
			if (!this.initializationOngoing) {
				if (this.promptModel.Transformation.ValueColumns.Count > 0 &&
					!string.IsNullOrEmpty(this.valueColumnNameTextBox.Text.Trim()) &&
					!string.IsNullOrEmpty(this.categoryColumnNameTextBox.Text.Trim())) {
					UnpivotTransformationPreview();
					this.okButton.Enabled = this.errorCount == 0;
				}
				else {
					EmptyTransformationPreview();
					this.okButton.Enabled = false;
				}
			}
		}

		/// <summary>
		/// True when the list has at least one item; an empty list gives false.
		/// </summary>
		bool IsRemoveAllButtonEnabled(ListBox boxToCheck)
		{
			if (boxToCheck.Items.Count > 0) {
				return true;
			}

			return false;
		}

		/// <summary>
		/// Names are trimmed before storing, so " Value " becomes "Value". The view is reset
		/// afterwards so the next preview is computed from these settings.
		/// </summary>
		void EnterDialogInfoIntoPromptModel()
		{
			this.promptModel.Transformation.CategoryName = this.categoryColumnNameTextBox.Text.Trim();
			this.promptModel.Transformation.ResultName = this.valueColumnNameTextBox.Text.Trim();
			this.promptModel.Transformation.ResultType = (DataType)this.valueTypeComboBox.SelectedItem;
			this.promptModel.Transformation.CategoryType = (DataType)this.categoryTypeComboBox.SelectedItem;
			this.promptModel.Transformation.RemoveNull = !this.removeNullCheckBox.Checked;
			((LoadingViewWithInputs)this.promptModel.TransformationView).Reset();
		}

		/// <summary>
		/// Rebuilds the value type choices from the distinct data types of the value columns.
		/// String is always first, followed by each non-String type from GetResultingType.
		/// </summary>
		void SetupValueTypeComboBox()
		{
			this.isSettingValueType = true;

			// The earlier choice is kept only if the user made it; a type set in code is not
			// carried over.
			DataType selectedType = null;
			if (this.userSetValueType) {
				selectedType = this.valueTypeComboBox.SelectedItem as DataType;
			}

			// Clearing the items raises selection events, which the isSettingValueType flag keeps
			// from counting as user choices.
			this.valueTypeComboBox.Items.Clear();

			if (this.transformColumnsListBox.Items.Count > 0) {
				// Only the keys are used, as the set of distinct input types; the count stays at
				// 1.
				var typesCounter = new Dictionary<DataType, int>();
				foreach (var sig in this.promptModel.Transformation.ValueColumns) {
					if (!typesCounter.ContainsKey(sig.DataType)) {
						typesCounter.Add(sig.DataType, 1);
					}
				}

				IList<DataType> possibleTypes;
				UnpivotTransformation.GetResultingType(typesCounter.Keys, out possibleTypes);

				this.valueTypeComboBox.Items.Add(DataType.String);

				int indexOfSelectedType = -1;
				if (possibleTypes.Count > 0) {
					foreach (var tp in possibleTypes) {
						if (tp != DataType.String) {
							this.valueTypeComboBox.Items.Add(tp);

							if (selectedType != null && selectedType.Equals(tp)) {
								indexOfSelectedType = this.valueTypeComboBox.Items.Count - 1;
							}
						}
					}
				}

				// With no earlier choice to restore, the scan from the end picks the last listed
				// type that is the type of some value column. For items [String, A, B] where only
				// A is such a type, it stops at index 1.
				if (indexOfSelectedType == -1) {
					for (int i = this.valueTypeComboBox.Items.Count - 1; i >= 0; i--) {
						if (typesCounter.ContainsKey((DataType)this.valueTypeComboBox.Items[i])) {
							indexOfSelectedType = i;
							break;
						}
					}

					// If no listed type matches an input type, String at index 0 is selected and
					// the earlier user choice is dropped.
					if (indexOfSelectedType == -1) {
						this.userSetValueType = false;
						indexOfSelectedType = 0;
					}
				}

				this.valueTypeComboBox.SelectedIndex = indexOfSelectedType;
			}
			else {
				this.valueTypeComboBox.Items.Add(DataType.String);
				this.valueTypeComboBox.SelectedIndex = 0;
			}

			this.isSettingValueType = false;
		}

		/// <summary>
		/// Lists every available data type once and defaults the category column to String.
		/// </summary>
		void SetupCategoryTypeComboBox()
		{
			foreach (DataType dataType in DataType.AvailableDataTypes) {
				this.categoryTypeComboBox.Items.Add(dataType);
			}

			this.categoryTypeComboBox.SelectedItem = DataType.String;
		}

		/// <summary>
		/// Builds signatures for the input columns in their order, so the index TryGetColumn finds
		/// also indexes inputMeta.Columns.
		/// </summary>
		IEnumerable<DataColumnSignature> SigsGenerator()
		{
			foreach (CxxDataColumn inputColumn in inputMeta.Columns) {
				yield return new DataColumnSignature(inputColumn);
			}
		}

		/// <summary>
		/// Resolves saved signatures against the current input. A match is replaced by a signature
		/// built from the real column and hidden in the source selector; no match is kept as a
		/// missing item, drawn in red and counted in errorCount. Returns the new list in the
		/// original order.
		/// </summary>
		IList<DataColumnSignature> SetupSelectedColumnsListBox(
			IEnumerable<DataColumnSignature> columns,
			ListBox boxToSetup,
			SimpleColumnSelector sourceSelector)
		{
			var listofColumns = new List<DataColumnSignature>();
			foreach (DataColumnSignature signum in columns) {
				int colIndex;
				if (DataRowReaderColumnCollection.TryGetColumn(
					signum,
					DataColumnSignature.MatchBehavior.Default,
					ref this.signatureToIndex,
					this.SigsGenerator,
					out colIndex)) {
					var newSignum = new DataColumnSignature(inputMeta.Columns[colIndex]);
					boxToSetup.Items.Add(new InfoItemForListBox(newSignum, false));
					this.listOfColumnsToHideInSourceSelector.Add(newSignum.Name);
					listofColumns.Add(newSignum);
				}
				else {
					this.errorCount++;
					boxToSetup.Items.Add(new InfoItemForListBox(signum, true));
					listofColumns.Add(signum);
				}
			}

			// The predicate reads the shared set when it runs; assigning it again also lets the
			// selector refresh its column list.
			sourceSelector.ColumnIncludePredicate = column => {
				return !this.listOfColumnsToHideInSourceSelector.Contains(column.Properties.Name);
			};

			return listofColumns;
		}

		/// <summary>
		/// Each selected column gets a signature built from the proxy table's column, is added to
		/// the list box and the signature list, and is hidden from the source selector.
		/// </summary>
		void MoveFromSourceColumnSelectorToListBox(
			SimpleColumnSelector sourceSelector,
			ListBox boxToMoveTo,
			IList<DataColumnSignature> listOfColumnSignums)
		{
			boxToMoveTo.SuspendLayout();
			foreach (var selection in sourceSelector.GetSelection()) {
				var columnName = selection.Column.Properties.Name;
				var signature = new DataColumnSignature(this.proxyInputTable[columnName]);
				boxToMoveTo.Items.Add(new InfoItemForListBox(signature, false));
				this.listOfColumnsToHideInSourceSelector.Add(columnName);
				listOfColumnSignums.Add(signature);
			}

			boxToMoveTo.ResumeLayout();

			sourceSelector.ColumnIncludePredicate = column => {
				return !this.listOfColumnsToHideInSourceSelector.Contains(column.Properties.Name);
			};
		}

		/// <summary>
		/// Returns the selected items to the source selector and drops their signatures; each
		/// missing item removed lowers errorCount by one.
		/// </summary>
		void ReturnFromListBoxToSourceColumnSelector(
			ListBox boxToMoveFrom,
			SimpleColumnSelector sourceSelector,
			IList<DataColumnSignature> listOfColumnSignums,
			DrawItemEventHandler drawHandler)
		{
			boxToMoveFrom.BeginUpdate();
			// The owner-draw handler is detached while the items are rebuilt, and attached again
			// before EndUpdate.
			boxToMoveFrom.DrawItem -= drawHandler;

			// Reference equality tells apart items whose content may compare equal, so only the
			// selected objects are dropped.
			HashSet<InfoItemForListBox> boxItemsToBeRemoved = new HashSet<InfoItemForListBox>(ReferenceEqualityComparer<InfoItemForListBox>.Default);

			foreach (InfoItemForListBox infoItem in boxToMoveFrom.SelectedItems) {
				this.listOfColumnsToHideInSourceSelector.Remove(infoItem.Name);
				boxItemsToBeRemoved.Add(infoItem);
				listOfColumnSignums.Remove(infoItem.ColumnSignum);
				if (infoItem.IsMissing) {
					this.errorCount--;
				}
			}

			sourceSelector.ColumnIncludePredicate = column => {
				return !this.listOfColumnsToHideInSourceSelector.Contains(column.Properties.Name);
			};

			// Keeps the items that were not selected, in their order, then replaces the list
			// contents with them.
			var iis = new List<object>();
			foreach (InfoItemForListBox item in boxToMoveFrom.Items) {
				if (!boxItemsToBeRemoved.Contains(item)) {
					iis.Add(item);
				}
			}

			boxToMoveFrom.Items.Clear();
			boxToMoveFrom.Items.AddRange(iis.ToArray());
			boxToMoveFrom.DrawItem += drawHandler;
			boxToMoveFrom.EndUpdate();
		}

		/// <summary>
		/// Removes every item in the list, unhides each one in the source selector, drops its
		/// signature and lowers errorCount for each missing item.
		/// </summary>
		void RemoveAllFromListBox(
			ListBox boxToMoveFrom,
			SimpleColumnSelector sourceSelector,
			IList<DataColumnSignature> listOfColumnSignums)
		{
			HashSet<InfoItemForListBox> boxItemsToBeRemoved = new HashSet<InfoItemForListBox>(ReferenceEqualityComparer<InfoItemForListBox>.Default);
			foreach (InfoItemForListBox infoItem in boxToMoveFrom.Items) {
				this.listOfColumnsToHideInSourceSelector.Remove(infoItem.Name);
				boxItemsToBeRemoved.Add(infoItem);
				listOfColumnSignums.Remove(infoItem.ColumnSignum);
				if (infoItem.IsMissing) {
					this.errorCount--;
				}
			}

			sourceSelector.ColumnIncludePredicate = column => {
				return !this.listOfColumnsToHideInSourceSelector.Contains(column.Properties.Name);
			};

			boxToMoveFrom.BeginUpdate();
			var iis = new List<object>();
			foreach (InfoItemForListBox item in boxToMoveFrom.Items) {
				if (!boxItemsToBeRemoved.Contains(item)) {
					iis.Add(item);
				}
			}

			boxToMoveFrom.Items.Clear();
			boxToMoveFrom.Items.AddRange(iis.ToArray());
			boxToMoveFrom.EndUpdate();
		}

		void passThroughColumnsListBox_DrawItem(object sender, DrawItemEventArgs e)
		{
			DrawItem(this.passThroughColumnsListBox, e);
		}

		/// <summary>
		/// Index is negative when there is no item to draw. The column name is drawn instead of
		/// ToString, so a missing column still shows its name, in red.
		/// </summary>
		private static void DrawItem(ListBox listBox, DrawItemEventArgs e)
		{
			if (e.Index < 0) {
				return;
			}

			e.DrawBackground();
			InfoItemForListBox item = (InfoItemForListBox)listBox.Items[e.Index];
			Point point = new Point(e.Bounds.X, e.Bounds.Y);
			TextRenderer.DrawText(e.Graphics, item.Name, listBox.Font, point, item.IsMissing ? Color.Red : Color.Black, TextFormatFlags.SingleLine);
		}

		void transformColumnsListBox_DrawItem(object sender, DrawItemEventArgs e)
		{
			DrawItem(this.transformColumnsListBox, e);
		}

		/// <summary>
		/// One list box entry: a column signature plus whether that column was not found in the
		/// input.
		/// </summary>
		sealed class InfoItemForListBox
		{
			private readonly DataColumnSignature columnSignum;
			private readonly bool isMissing;

			public InfoItemForListBox(DataColumnSignature colSignum, bool isMissing)
			{
				this.columnSignum = colSignum;
				this.isMissing = isMissing;
			}

			public string Name
			{
				get
				{
					return this.ColumnSignum.Name;
				}
			}

			public DataColumnSignature ColumnSignum
			{
				get
				{
					return this.columnSignum;
				}
			}

			public bool IsMissing
			{
				get
				{
					return this.isMissing;
				}
			}

			/// <summary>
			/// A missing column's text is the resource message, not its name; the owner-draw
			/// handlers draw the name instead.
			/// </summary>
			public override string ToString()
			{
				if (this.isMissing) {
					return Resources.Unpivot_ColumnNotFound;
				}

				return this.Name;
			}
		}
	}
}
