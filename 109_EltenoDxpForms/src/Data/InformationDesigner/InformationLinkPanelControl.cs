/*
 * Edits one information link in the designer through a WinForms panel: an elements grid, grids for
 * static filters and prompts, transformation radio buttons, and join, caching, parameter and data
 * property sections. InitializeControlCore wires the controls and rebuilds the prompt grid's
 * columns. InitializeFromNodeCore then fills every grid from the link and subscribes to its
 * collection and property events, and DeregisterNodeEventHandlersCore must undo each of those
 * subscriptions. Grid edits are written into the model objects held in row tags or cell values.
 * Model change events rebuild or refresh the grids and keep the selection by reference. An
 * information bar shows the link's highest-priority issue; it is updated on the UI thread and not
 * before Load has run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Data.InformationModel.Prompts;
using Elteno.Dxp.Forms.Data.InformationDesigner.Cache;
using Elteno.Dxp.Forms.Framework.Components;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using log4net;
using Elteno.Dxp.Forms.Data.DataProperties;

namespace Elteno.Dxp.Forms.Data.InformationDesigner
{
    [DoNotUseOutsideAssembly]
    internal class InformationLinkPanelControl : NodeDesignerPanelControlBase
    {
        #region Designer Constructor

        /// <summary>
        /// This parameterless constructor calls InitializeComponent itself. The public constructor
        /// below only hands its arguments to the base and makes no such call in this class.
        /// </summary>
        internal InformationLinkPanelControl()
        {
            InitializeComponent();
        }

        #endregion

        /// <summary>
        /// Binds the panel to a designer controller and a cached information link element.
        /// InformationLink later reads the element back through Node.
        /// </summary>
        public InformationLinkPanelControl(DesignerForm controller, CachedInformationLinkElement element)
            : base(controller, element)
        {
        }

		/// <summary>
		/// Runs InitializeComponent and then adds what the designer code does not set: checkbox
		/// true/false values, localized radio texts, event handlers and a column set for the
		/// prompts grid built at runtime.
		/// </summary>
		protected override void InitializeControlCore()
		{
			InitializeComponent();
			// Columns are fixed by the designer or built below, so the grids must not create
			// columns from bound data.
			elementsGrid.AutoGenerateColumns = false;

			// Pins the Retrieve column's checked and unchecked values to booleans.
			// UpdateElementsGrid fills the rows themselves with CheckState values.
			retrieveColumn.TrueValue = true;
			retrieveColumn.FalseValue = false;

			noneRadio.Text = Resources.IsTransformationTypeNone;
			distinctRadio.Text = Resources.IsTranformationTypeDistinct;
			pivotRadio.Text = Resources.IsTransformationTypePivot;

			// These CheckedChanged handlers write the chosen transformation into the link. They
			// also fire when InitializeFromNodeCore checks a radio that was not already checked.
			pivotRadio.CheckedChanged += pivotRadio_CheckedChanged;
			noneRadio.CheckedChanged += noneRadio_CheckedChanged;
			distinctRadio.CheckedChanged += distinctRadio_CheckedChanged;

			elementsGrid.SelectionChanged += elementsGrid_SelectionChanged;

			filtersGrid.CellEnter += filtersGrid_CellEnter;
			filtersGrid.EditingControlShowing += filtersGrid_EditingControlShowing;
			filtersGrid.CellParsing += filtersGrid_CellParsing;
			filtersGrid.CellEndEdit += filtersGrid_CellEndEdit;

            // Prompts Grid
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InformationLinkPanelControl));
            promptsGrid.SuspendLayout();
            // Removes the two columns added by InitializeComponent and replaces them with four
            // columns. Each column's resources are looked up under its name plus the "Designer"
            // suffix, e.g. "promptsGridColumnType" becomes "promptsGridColumnTypeDesigner".
            promptsGrid.Columns.Clear();

            //
            // promptsGridColumnColumn
            //
            promptsGridColumnColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            resources.ApplyResources(this.promptsGridColumnColumn, ResourceName(PromptsGridColumnColumnName));
            promptsGridColumnColumn.Name = PromptsGridColumnColumnName;
            // UpdatePromptsGrid fills the rows by hand. This column's cell holds the
            // PromptableFilter object itself, and every other prompt handler reads the row's
            // filter back from it.
            promptsGridColumnColumn.DataPropertyName = "Column";
            promptsGridColumnColumn.ReadOnly = true;
            promptsGridColumnColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            promptsGridColumnColumn.Width = 403;
            promptsGridColumnColumn.SortMode = DataGridViewColumnSortMode.NotSortable;

            this.promptsGrid.Columns.Add(promptsGridColumnColumn);

            //
            // promptsGridColumnType
            //
            promptsGridColumnType = new System.Windows.Forms.DataGridViewComboBoxColumn();
            // The combo column's item list is set per cell in UpdatePromptsGrid, because the
            // applicable prompt devices depend on each filter's column.
            resources.ApplyResources(this.promptsGridColumnType, ResourceName(PromptsGridColumnTypeName));
            promptsGridColumnType.Name = PromptsGridColumnTypeName;
            promptsGridColumnType.DataPropertyName = "PromptType";
            promptsGridColumnType.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.NotSet;
            promptsGridColumnType.Width = 120;
            promptsGridColumnType.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.promptsGrid.Columns.Add(promptsGridColumnType);

            //
            // promptsGridColumnMandatory
            //
            promptsGridColumnMandatory = new CustomDataGridViewCheckBoxColumn();
            // Custom checkbox and textbox columns let each cell be switched on or off through
            // EnabledAndEditable, following what the row's prompt type supports.
            resources.ApplyResources(this.promptsGridColumnMandatory, ResourceName(PromptsGridColumnMandatoryName));
            promptsGridColumnMandatory.Name = PromptsGridColumnMandatoryName;
            promptsGridColumnMandatory.DataPropertyName = "IsMandatory";
            promptsGridColumnMandatory.AutoSizeMode = DataGridViewAutoSizeColumnMode.ColumnHeader;
            promptsGridColumnMandatory.Width = 63;
            promptsGridColumnMandatory.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.promptsGrid.Columns.Add(promptsGridColumnMandatory);

            //
            // promptsGridColumnMaxSelections
            //
            promptsGridColumnMaxSelections = new CustomDataGridViewTextBoxColumn();
            resources.ApplyResources(this.promptsGridColumnMaxSelections, ResourceName(PromptsGridColumnMaxSelectionsName));
            promptsGridColumnMaxSelections.Name = PromptsGridColumnMaxSelectionsName;
            promptsGridColumnMaxSelections.DataPropertyName = "MaxSelections";
            promptsGridColumnMaxSelections.AutoSizeMode = DataGridViewAutoSizeColumnMode.ColumnHeader;
            promptsGridColumnMaxSelections.Width = 83;
            promptsGridColumnMaxSelections.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.promptsGrid.Columns.Add(promptsGridColumnMaxSelections);

            promptsGrid.ResumeLayout();

            // InitializeComponent already wires CellEndEdit, CellEnter, CellFormatting,
            // CellParsing and SelectionChanged of the prompts grid, so only these two are added
            // here.
            promptsGrid.EditingControlShowing += promptsGrid_EditingControlShowing;
            promptsGrid.CurrentCellDirtyStateChanged += promptsGrid_CurrentCellDirtyStateChanged;

            this.elementsGrid.RowsAdded += new DataGridViewRowsAddedEventHandler(elementsGrid_RowsAdded);
            this.elementsGrid.RowsRemoved += new DataGridViewRowsRemovedEventHandler(elementsGrid_RowsRemoved);
			descriptionTextBox.TextChanged += descriptionTextBox_TextChanged;
			// Sizes the expand panel to its content; expandPanel_Layout repeats this whenever a
			// child's visibility changes.
			expandPanel.Height = expandPanel.PreferredSize.Height;
		}

        #region Static Filters

        /// <summary>
        /// Filter type strings compared against StaticFilter.FilterType. They decide which value
        /// cells show text, which are editable and which validation runs.
        /// </summary>
        private static class FilterType
        {
            public static string Range = "RangeFilter";
            public static string Values = "ValuesFilter";
        }

        /// <summary>
        /// Entering a filter-type cell opens its drop-down at once, and entering an enabled value
        /// cell starts editing, so a single click is enough to change a row.
        /// </summary>
        private void filtersGrid_CellEnter(object sender, DataGridViewCellEventArgs e)
        {
            // Header cells report a negative row or column index.
            if (e.RowIndex < 0 || e.ColumnIndex < 0)
                return;

            DataGridView grid = (DataGridView) sender;
            DataGridViewCell cell = grid[e.ColumnIndex, e.RowIndex];
            // Skipping a cell already in edit mode keeps BeginEdit from restarting an edit that is
            // in progress.
            if (cell.IsInEditMode)
                return;

            if (e.ColumnIndex == filtersGridColumnFilterType.Index)
            {
                grid.BeginEdit(false);
                ((ComboBox)grid.EditingControl).DroppedDown = true;
            }
            else if (e.ColumnIndex == filtersGridColumnValues.Index ||
                     e.ColumnIndex == filtersGridColumnMinValue.Index ||
                     e.ColumnIndex == filtersGridColumnMaxValue.Index)
            {
                // Value cells disabled for the current filter type never enter edit; e.g. the
                // Values cell of a Range filter stays closed.
                if (((CustomDataGridViewTextBoxCell)cell).EnabledAndEditable)
                    grid.BeginEdit(false);
            }
        }

        /// <summary>
        /// DataGridView reuses one editing ComboBox for all cells of a column, so the handler is
        /// removed before being added again, which keeps exactly one subscription.
        /// </summary>
        private void filtersGrid_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            if (filtersGrid.CurrentCell.ColumnIndex == filtersGridColumnFilterType.Index)
            {
                ComboBox comboBox = (ComboBox)e.Control;
                comboBox.DropDownClosed -= filterTypeControl_FilterTypeChanged; // Just to be safe
                comboBox.DropDownClosed += filterTypeControl_FilterTypeChanged;
            }
        }

        /// <summary>
        /// Fires when the drop-down closes. It copies the chosen device's PromptType string into
        /// the StaticFilter stored in the current row's Tag.
        /// </summary>
        private void filterTypeControl_FilterTypeChanged(object sender, EventArgs e)
        {
            ComboBox comboBox = (ComboBox) sender;
            StaticFilter filter = (StaticFilter) filtersGrid.CurrentRow.Tag;
            filter.FilterType = ((PromptDeviceFactoryBase)comboBox.SelectedItem).PromptType;
        }

        /// <summary>
        /// Marks the typed text in value cells as already parsed, so the cell keeps the raw string
        /// that CellEndEdit then copies into the filter.
        /// </summary>
        private void filtersGrid_CellParsing(object sender, DataGridViewCellParsingEventArgs e)
        {
            int columnIndex = filtersGrid.CurrentCell.ColumnIndex;
            if (columnIndex == filtersGridColumnValues.Index ||
                columnIndex == filtersGridColumnMinValue.Index ||
                columnIndex == filtersGridColumnMaxValue.Index)
            {
                e.ParsingApplied = true;
            }
        }

        /// <summary>
        /// Writes the edited string to the filter in the row's Tag. The column decides the target
        /// property: Values, LowValue or HighValue.
        /// </summary>
        private void filtersGrid_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            StaticFilter filter = (StaticFilter) filtersGrid.CurrentRow.Tag;
            if (filtersGrid.CurrentCell.ColumnIndex == filtersGridColumnValues.Index)
                filter.Values = (string) filtersGrid.CurrentCell.Value;
            else if (filtersGrid.CurrentCell.ColumnIndex == filtersGridColumnMinValue.Index)
                filter.LowValue = (string) filtersGrid.CurrentCell.Value;
            else if (filtersGrid.CurrentCell.ColumnIndex == filtersGridColumnMaxValue.Index)
                filter.HighValue = (string) filtersGrid.CurrentCell.Value;
        }

        #endregion

        #region Prompts

        /// <summary>
        /// Each name serves as the runtime column Name and, with the "Designer" suffix added, as
        /// its resource key.
        /// </summary>
        private const String PromptsGridColumnColumnName = "promptsGridColumnColumn";
        private const String PromptsGridColumnTypeName = "promptsGridColumnType";
        private const String PromptsGridColumnMandatoryName = "promptsGridColumnMandatory";
        private const String PromptsGridColumnMaxSelectionsName = "promptsGridColumnMaxSelections";

        private DataGridViewTextBoxColumn promptsGridColumnColumn;
        private DataGridViewComboBoxColumn promptsGridColumnType;
        private CustomDataGridViewCheckBoxColumn promptsGridColumnMandatory;
        private CustomDataGridViewTextBoxColumn promptsGridColumnMaxSelections;

        /// <summary>
        /// Commits a checkbox click at once instead of waiting for the cell to lose focus. It then
        /// copies the new value into IsMandatory of the filter held in the row's first column.
        /// </summary>
        void promptsGrid_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            if (promptsGrid.CurrentCell.ColumnIndex == promptsGridColumnMandatory.Index)
            {
                int currentRow = promptsGrid.CurrentCell.RowIndex;
                // Without this commit, the cell value read below would still hold the value from
                // before the click.
                promptsGrid.CommitEdit(DataGridViewDataErrorContexts.Commit);

                ((PromptableFilter)promptsGrid[promptsGridColumnColumn.Index, promptsGrid.CurrentCell.RowIndex].Value).IsMandatory =
                    (bool) promptsGrid[promptsGridColumnMandatory.Index, currentRow].Value;
            }
        }

        /// <summary>
        /// Uses the same guard as the filters grid: one DropDownClosed subscription on the shared
        /// editing ComboBox of the type column.
        /// </summary>
        void promptsGrid_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            if (promptsGrid.CurrentCell.ColumnIndex == promptsGridColumnType.Index)
            {
                ComboBox comboBox = (ComboBox)promptsGrid.EditingControl;
                comboBox.DropDownClosed -= promptTypeControl_PromptTypeChanged; // Just to be safe
                comboBox.DropDownClosed += promptTypeControl_PromptTypeChanged;
            }
        }

        /// <summary>
        /// Copies the int from the max-selections cell into the row's filter.
        /// promptsGrid_CellParsing ensures the cell holds an int rather than the typed string.
        /// </summary>
        private void promptsGrid_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            if (promptsGrid.CurrentCell.ColumnIndex == promptsGridColumnMaxSelections.Index)
            {
                ((PromptableFilter)promptsGrid[promptsGridColumnColumn.Index, promptsGrid.CurrentCell.RowIndex].Value).MaxSelections =
                    (int) promptsGrid[e.ColumnIndex, e.RowIndex].Value;
            }
        }

        /// <summary>
        /// Stores the chosen prompt device object itself on the current row's filter, not a type
        /// string as the static filters do.
        /// </summary>
        private void promptTypeControl_PromptTypeChanged(object sender, EventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;

            ((PromptableFilter)promptsGrid[promptsGridColumnColumn.Index, promptsGrid.CurrentCell.RowIndex].Value).PromptType =
                ((PromptDeviceFactoryBase)comboBox.SelectedItem);
        }

        /// <summary>
        /// Works like filtersGrid_CellEnter: it opens the type drop-down on entry and starts
        /// editing a max-selections cell only when that cell is enabled.
        /// </summary>
        private void promptsGrid_CellEnter(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex < 0)
                return;

            DataGridView grid = sender as DataGridView;
            if (e.ColumnIndex == promptsGridColumnType.Index)
            {
                DataGridViewComboBoxCell comboBoxCell = grid.Rows[e.RowIndex].Cells[e.ColumnIndex] as DataGridViewComboBoxCell;
                if (comboBoxCell != null && !comboBoxCell.IsInEditMode)
                {
                    grid.BeginEdit(false);
                    ((ComboBox)grid.EditingControl).DroppedDown = true;
                }
            }
            else if (e.ColumnIndex == promptsGridColumnMaxSelections.Index)
            {
                CustomDataGridViewTextBoxCell textBoxCell = (CustomDataGridViewTextBoxCell)grid.Rows[e.RowIndex].Cells[e.ColumnIndex];
                if (textBoxCell.Enabled && !textBoxCell.IsInEditMode)
                    grid.BeginEdit(false);
            }
        }

        /// <summary>
        /// Shows the filter's column name in the first column instead of the PromptableFilter
        /// object. A MaxSelections of zero or less is shown as an empty cell; e.g. 0 displays as ""
        /// while 3 displays as 3.
        /// </summary>
        private void promptsGrid_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (e.ColumnIndex == promptsGridColumnMaxSelections.Index)
            {
                PromptableFilter filter = (PromptableFilter)promptsGrid.Rows[e.RowIndex].Cells[promptsGridColumnColumn.Index].Value;
                if (filter.MaxSelections <= 0)
                {
                    e.Value = string.Empty;
                    e.FormattingApplied = true;
                }
            }
            else if (e.ColumnIndex == promptsGridColumnColumn.Index)
            {
                PromptableFilter filter = (PromptableFilter)e.Value;
                e.Value = filter.Column.Name;
            }
        }

        /// <summary>
        /// Turns the typed max-selections text into an int. Empty text becomes 0, text that is not
        /// an integer keeps the filter's current value, and anything else is stored as parsed. E.g.
        /// "" gives 0, "abc" with a current value of 4 gives 4, and "7" gives 7.
        /// </summary>
        private void promptsGrid_CellParsing(object sender, DataGridViewCellParsingEventArgs e)
        {
            if (e.ColumnIndex == promptsGridColumnMaxSelections.Index)
            {
                int maxSelections = 0;
                // Empty text parses to 0, which CellFormatting shows as empty again, so clearing a
                // cell round-trips.
                if (string.IsNullOrEmpty((string)e.Value))
                {
                    e.Value = 0;
                    e.ParsingApplied = true;
                    return;
                }
                if (!int.TryParse((string)e.Value, out maxSelections))
                {
                    e.Value = ((PromptableFilter)promptsGrid.Rows[e.RowIndex].Cells[promptsGridColumnColumn.Index].Value).MaxSelections;
                    e.ParsingApplied = true;
                    return;
                }
                e.Value = maxSelections;
                e.ParsingApplied = true;
            }
        }

        private void promptsGrid_SelectionChanged(object sender, EventArgs e)
        {
            this.UpdatePromptGridSelectionDependentEnablings();
        }

        /// <summary>
        /// Asks for one of the columns the link can still prompt on; SelectColumn skips the dialog
        /// when only one is left. It then adds a prompt filter for that column and refreshes the
        /// add and groups buttons.
        /// </summary>
        private void promptAddButton_Click(object sender, EventArgs e)
        {
            CachedColumnElement column = SelectColumn(this, this.InformationLink.GetPossiblePromptableFilterColumns());
            if (column == null)
                return;
            PromptableFilter filter = this.InformationLink.CreatePromptableFilter(column);
            this.InformationLink.PromptableFilters.Add(filter);
            // The candidate list is fetched again after adding, so the add button turns off once
            // the last eligible column is used.
            this.promptAddButton.Enabled = this.InformationLink.GetPossiblePromptableFilterColumns().Count > 0;
            this.promptGroupsButton.Enabled = true;
        }

        /// <summary>
        /// Collects the filters of all selected rows and passes them to the model in one Remove
        /// call. The button states are recomputed even when no row was selected.
        /// </summary>
        private void promptRemoveButton_Click(object sender, EventArgs e)
        {
            if (this.promptsGrid.SelectedRows.Count > 0)
            {
                List<PromptableFilter> selected = new List<PromptableFilter>();
                foreach (DataGridViewRow row in this.promptsGrid.SelectedRows)
                {
                    selected.Add((PromptableFilter)row.Cells[promptsGridColumnColumn.Index].Value);
                }
                this.InformationLink.PromptableFilters.Remove(selected);
            }
            this.promptAddButton.Enabled = this.InformationLink.GetPossiblePromptableFilterColumns().Count > 0;
            this.promptGroupsButton.Enabled = this.promptsGrid.RowCount > 0;
        }

        /// <summary>
        /// Reorders through FormsUtilities.MoveUp, with a getter that maps each row to the
        /// PromptableFilter held in its first column.
        /// </summary>
        private void promptMoveUpButton_Click(object sender, EventArgs e)
        {
            FormsUtilities.DataGridViewItemGetter<PromptableFilter> getter =
                row => (PromptableFilter)row.Cells[promptsGridColumnColumn.Index].Value;
            FormsUtilities.MoveUp(this.promptsGrid, getter, this.InformationLink.PromptableFilters);
        }

        private void promptMoveDownButton_Click(object sender, EventArgs e)
        {
            FormsUtilities.DataGridViewItemGetter<PromptableFilter> getter =
                row => (PromptableFilter)row.Cells[promptsGridColumnColumn.Index].Value;
            FormsUtilities.MoveDown(this.promptsGrid, getter, this.InformationLink.PromptableFilters);
        }

        /// <summary>
        /// Opens the prompt groups dialog modally for this link; the using block disposes the
        /// dialog after it closes.
        /// </summary>
        private void promptGroupsButton_Click(object sender, EventArgs e)
        {
            using (PromptGroupsDialog dialog = new PromptGroupsDialog())
            {
                dialog.InformationLink = this.InformationLink;
                dialog.ShowDialog(this);
            }
        }

        #endregion

        /// <summary>
        /// Description is synced both ways: model changes set the text box, and text box edits set
        /// the model.
        /// </summary>
        private void InformationLink_DescriptionChanged(object sender, EventArgs e)
        {
            descriptionTextBox.Text = InformationLink.Description;
        }

        private void descriptionTextBox_TextChanged(object sender, EventArgs e)
        {
            InformationLink.Description = descriptionTextBox.Text;
        }

        /// <summary>
        /// Only the radio that became checked acts; the radio being unchecked also raises
        /// CheckedChanged and is ignored.
        /// </summary>
        private void pivotRadio_CheckedChanged(object sender, EventArgs e)
        {
            if (pivotRadio.Checked)
                SetTransformationType(TransformationType.Pivot);
        }
		/// <summary>
		/// Resource key for a runtime prompt column: the name with "Designer" appended, e.g.
		/// "promptsGridColumnMandatory" becomes "promptsGridColumnMandatoryDesigner".
		/// </summary>
		private string ResourceName(string name)
		{
			return name + "Designer";
		}

		/// <summary>
		/// Builds a new array on every get. This set holds the save, save-as and open buttons,
		/// while DirtyDisabledControls below holds only save.
		/// </summary>
		protected override IList<Control> ErrorDisabledControls
		{
			get { return new Control[] { saveAsButton, saveButton, openButton }; }
		}

		protected override IList<Control> DirtyDisabledControls
		{
			get { return new Control[] { saveButton }; }
		}

		/// <summary>
		/// A change of the designer's selected nodes only affects whether the add button can act on
		/// the new selection.
		/// </summary>
		protected override void OnSelectedNodeChangedCore()
		{
			UpdateAddButtonEnabled();
		}

		/// <summary>
		/// Scans items depth-first and returns true at the first column, filter or procedure not
		/// yet in the link, descending into folders. Other element types and non-model items are
		/// skipped. If loading a folder's children throws InformationModelException, the error is
		/// shown and the scan ends with false.
		/// </summary>
		private bool ContainsAcceptableElement(IEnumerable<CachedItem> items)
		{
			bool failedToGetChildren = false;
			foreach (CachedItem item in items)
			{
				CachedModelElement element = item as CachedModelElement;
				if (element == null) continue;
				if (element.ElementType == ElementType.Column ||
				    element.ElementType == ElementType.Filter ||
				    element.ElementType == ElementType.Procedure)
				{
					// Elements already in the link do not count, so a selection made up only of
					// existing elements disables the add button.
					if (InformationLink.Elements.ContainsKey(element.Id))
						continue;
					return true;
				}
				if (element.ElementType == ElementType.Folder)
				{
					try
					{
						if (ContainsAcceptableElement(element.Children))
							return true;
					}
					catch (InformationModelException exception)
					{
						if (!failedToGetChildren)
						{
							// A client-offline fault gets the connection-lost message; any other
							// fault gets a recoverable-error message naming this node.
							if (exception.FaultCode == InformationModelExceptionFaultCode.ClientOffline)
							{
								DesignerForm.ShowConnectionLostMessage(exception);
							}
							else
							{
								DesignerForm.ShowRecoverableExceptionMessage(exception, Node, true, Resources.IsFailedToGetChildren);
							}
							failedToGetChildren = true;
						}
						return false;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Enabled when the controller's selected nodes contain at least one element that could
		/// still be added.
		/// </summary>
		private void UpdateAddButtonEnabled()
		{
			addColButton.Enabled = ContainsAcceptableElement(Controller.SelectedNodes);
		}

		/// <summary>
		/// The base Node cast with as, so it is null when the node is not an information link.
		/// </summary>
		public CachedInformationLinkElement InformationLink
		{
			get { return Node as CachedInformationLinkElement; }
		}

        #region Event Handlers and Related

        private void elementsGrid_RowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
        {
            UpdateRowCountDependentButtonEnabled();
        }

        private void elementsGrid_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            UpdateRowCountDependentButtonEnabled();
        }

        /// <summary>
        /// Open, remove and prompt groups depend only on the elements grid having rows; edit SQL
        /// also needs the information modeler license.
        /// </summary>
        private void UpdateRowCountDependentButtonEnabled()
        {
            this.openButton.Enabled = this.promptGroupsButton.Enabled = this.removeColButton.Enabled = this.elementsGrid.RowCount > 0;
            this.editSqlButton.Enabled = this.elementsGrid.RowCount > 0 && Controller.HasInformationModelerLicense;
        }

        /// <summary>
        /// Expands each section that already has content. It never collapses a section, so sections
        /// the user opened stay open.
        /// </summary>
        private void expandExpanders()
        {
            if (this.InformationLink != null)
            {
                if(this.InformationLink.StaticFilters.Count > 0)
                    this.expandableFiltersPanel.Expanded = true;
                if (this.InformationLink.PromptableFilters.Count > 0)
                    this.expandablePromptSettings.Expanded = true;
                if (this.InformationLink.Joins.Count > 0)
                    this.joinExpander.Expanded = true;
                if (!string.IsNullOrEmpty(this.InformationLink.Description))
                    this.descriptionExpander.Expanded = true;
                if (this.InformationLink.Transformation != null)
                    this.conditionExpander.Expanded = true;
                if (this.InformationLink.Properties.Count > 0)
                    this.dataPropertiesExpander.Expanded = true;
                if (this.InformationLink.NamedParameterDefinitions.Count > 0)
                    this.parametersExpander.Expanded = true;
            }
        }

        /// <summary>
        /// Issue changes raised before Load are ignored; InformationLinkPanelControl_Load calls
        /// UpdateIssues once the control exists.
        /// </summary>
        private void Element_IssuesChanged(object sender, EventArgs e)
        {
            if (_controlCreated)
                UpdateIssues();
        }

        /// <summary>
        /// Shows at most one issue on the information bar, tested in this order: invalid pivot,
        /// missing elements, missing prompt column or device, missing filter column or device,
        /// missing join, then modified SQL. With no issue the bar is hidden. E.g. a link with an
        /// invalid pivot and two missing elements shows only the pivot message.
        /// </summary>
        private void UpdateIssues()
        {
            ILog log = LogManager.GetLogger(this.GetType());
            if (log.IsDebugEnabled)
                log.Debug("UpdateIssues on thread " + Thread.CurrentThread.ManagedThreadId);

            // When called off the UI thread, the call is re-posted to the UI thread with
            // BeginInvoke and returns; the re-posted call then passes this check.
            if (this.InvokeRequired)
            {
                if (log.IsDebugEnabled)
                    log.Debug("UpdateIssues Invoke is required - switching from thread " + Thread.CurrentThread.ManagedThreadId);
                this.BeginInvoke(new UpdateIssuesDelegate(UpdateIssues));
                return;
            }

            if (log.IsDebugEnabled)
                log.Debug("UpdateIssues running on thread " + Thread.CurrentThread.ManagedThreadId);

            if (InformationLink.Issues.IsPivotTransformationInvalid)
            {
                informationBar.TipText = Localization.Format(Resources.IsInfoBarTipInvalidConfig, Resources.IsTransformationTypePivot);
                informationBar.ClickHintText = Localization.Format(Resources.IsInfoBarActionClickToEdit, Resources.IsTransformationTypePivot);
                // Clicking the bar opens the pivot dialog.
                informationBar.UniqueClick = (sender, args) => ShowEditPivotDialog();
                informationBar.Visible = true;
                return;
            }

            if (InformationLink.Issues.MissingElements.Count > 0)
            {
                informationBar.TipText = Localization.Format(
                    Resources.IsInfoBarTipMissingLinkElements,
                    Resources.IsElementType,
                    Resources.IsPromptType,
                    ResourceMapperService.GetDisplayName(ElementType.InformationLink),
                    InformationLink.Issues.MissingElements.Count,
                    addColButton.Text);
                // This branch has no click action: the hint text is empty and AutoResetClick is
                // cleared.
                informationBar.ClickHintText = "";
                informationBar.AutoResetClick = null;
                informationBar.Visible = true;
                return;
            }

            if (InformationLink.Issues.IsPromptedColumnMissing || InformationLink.Issues.IsPromptDeviceMissing)
            {
                informationBar.TipText = Localization.Format(
                    Resources.IsInfoBarTipMissingColumns,
                    ResourceMapperService.GetDisplayName(ElementType.Column),
                    Resources.IsPromptType,
                    ResourceMapperService.GetDisplayName(ElementType.InformationLink));
                informationBar.ClickHintText = Localization.Format(Resources.IsInfoBarActionClickToEdit, Resources.IsPromptType);
                // Clicking expands the prompt section, scrolls it into view and hides the bar; the
                // filter branch below does the same for its section.
                informationBar.AutoResetClick = (sender, args) =>
                {
                    expandablePromptSettings.Expanded = true;
                    contentPanel.ScrollControlIntoView(expandablePromptSettings.ControlToExpand);
                    informationBar.Visible = false;
                };
                informationBar.Visible = true;
                return;
            }

            if (InformationLink.Issues.IsFilteredColumnMissing || InformationLink.Issues.IsFilterDeviceMissing)
            {
                informationBar.TipText = Localization.Format(
                    Resources.IsInfoBarTipMissingColumns,
                    ResourceMapperService.GetDisplayName(ElementType.Column),
                    ResourceMapperService.GetDisplayName(ElementType.Filter),
                    ResourceMapperService.GetDisplayName(ElementType.InformationLink));
                informationBar.ClickHintText = Localization.Format(Resources.IsInfoBarActionClickToEdit, ResourceMapperService.GetDisplayName(ElementType.Filter));
                informationBar.AutoResetClick = (sender, args) =>
                {
                    expandableFiltersPanel.Expanded = true;
                    contentPanel.ScrollControlIntoView(expandableFiltersPanel.ControlToExpand);
                    informationBar.Visible = false;
                };
                informationBar.Visible = true;
                return;
            }

            if (InformationLink.Issues.IsJoinMissing)
            {
                informationBar.TipText = Localization.Format(
                    Resources.IsInfoBarTipMissingJoins,
                    ResourceMapperService.GetDisplayName(ElementType.Column),
                    ResourceMapperService.GetDisplayName(DataSourceItemType.DataSourceTable, true));
                // The click action creates a join element through the controller and hides the
                // bar.
                informationBar.ClickHintText = Localization.Format(Resources.IsInfoBarActionClickToCreate, ResourceMapperService.GetDisplayName(ElementType.Join));
                informationBar.AutoResetClick = (sender, args) =>
                {
                    Controller.CreateElement(ElementType.Join);
                    informationBar.Visible = false;
                };
                informationBar.Visible = true;
                return;
            }

            // Lowest priority: the SQL was edited by hand, and clicking reopens the SQL dialog.
            if (InformationLink.SqlModified)
            {
                informationBar.TipText = Localization.Format(Resources.IsInfoBarTipSomethingEdited, Resources.IsSqlType);
                informationBar.ClickHintText = Localization.Format(Resources.IsInfoBarActionClickToEdit, Resources.IsSqlType);
                informationBar.UniqueClick = OnShowEditSqlDialog;
                informationBar.Visible = true;
                return;
            }

            informationBar.Visible = false;
        }

        /// <summary>
        /// Each check tests SelectedRows first, so the first and last rows are read only when the
        /// grid has rows. Move up is disabled when the first row is selected, move down when the
        /// last one is.
        /// </summary>
        private void UpdateElementsGridSelectionDependentEnablings()
        {
            this.editButton.Enabled = this.elementsGrid.SelectedRows.Count > 0 && Controller.HasInformationModelerLicense;
            this.moveUpButton.Enabled = this.elementsGrid.SelectedRows.Count > 0 && !this.elementsGrid.Rows[0].Selected;
            this.moveDownButton.Enabled = this.elementsGrid.SelectedRows.Count > 0 && !this.elementsGrid.Rows[this.elementsGrid.Rows.Count - 1].Selected;
        }

        private void UpdatePromptGridSelectionDependentEnablings()
        {
            this.promptRemoveButton.Enabled = this.promptsGrid.SelectedRows.Count > 0;
            this.promptMoveUpButton.Enabled = this.promptsGrid.SelectedRows.Count > 0 && !this.promptsGrid.Rows[0].Selected;
            this.promptMoveDownButton.Enabled = this.promptsGrid.SelectedRows.Count > 0 && !this.promptsGrid.Rows[this.promptsGrid.Rows.Count - 1].Selected;
        }

        /// <summary>
        /// Rebuilds the elements grid from InformationLink.Elements and keeps the selection
        /// (matched by reference, not equality) and the scroll position. SelectionChanged is
        /// detached during the rebuild, so clearing and re-adding rows does not update the buttons
        /// row by row; they are updated once at the end.
        /// </summary>
        private void UpdateElementsGrid()
        {
            this.elementsGrid.SuspendLayout();
            this.elementsGrid.SelectionChanged -= new EventHandler(elementsGrid_SelectionChanged);

            // Saved before Rows.Clear resets it, and restored below only if the index still
            // exists; e.g. a saved index of 12 with 8 rows left is dropped.
            Int32 firstDisplayedScrollingRowIndex = this.elementsGrid.FirstDisplayedScrollingRowIndex;

            Set<MutableElementReference> selected = new Set<MutableElementReference>(ReferenceEqualityComparer<MutableElementReference>.Default);
            foreach (DataGridViewRow row in this.elementsGrid.SelectedRows)
            {
                selected.Add(((ElementGridViewItem)row.Cells[nameColumn.Index].Value).Value);
            }
            this.elementsGrid.Rows.Clear();

            foreach (MutableElementReference reference in this.InformationLink.Elements)
            {
                // Only columns can be hidden. The Retrieve cell is therefore Indeterminate for
                // filters and procedures, and Checked or Unchecked from Hidden for columns.
                CheckState retrieveState = CheckState.Indeterminate;
                if (reference.Element.ElementType == ElementType.Column)
                {
                    if (reference.Hidden)
                        retrieveState = CheckState.Unchecked;
                    else
                        retrieveState = CheckState.Checked;
                }
                // Rows are added in Elements order, so a grid row index equals the element index.
                // elementsGrid_CellClick, removeColButton_Click and editButton_Click rely on this.
                this.elementsGrid.Rows.Add(reference.Element.Icon, new ElementGridViewItem(reference), reference.Element.Path, retrieveState);
                this.elementsGrid.Rows[this.elementsGrid.Rows.Count - 1].Selected = selected.Contains(reference);
            }
            // If no earlier selection survives, the first row is selected.
            EnsureSelectedRow(this.elementsGrid);

            if (firstDisplayedScrollingRowIndex < this.elementsGrid.Rows.Count && firstDisplayedScrollingRowIndex >= 0)
            {
                this.elementsGrid.FirstDisplayedScrollingRowIndex = firstDisplayedScrollingRowIndex;
            }

            this.elementsGrid.SelectionChanged += new EventHandler(elementsGrid_SelectionChanged);

            this.UpdateElementsGridSelectionDependentEnablings();

            this.elementsGrid.ResumeLayout();
        }

        /// <summary>
        /// A change to the element list affects the grid, the add button and the candidate columns
        /// for prompts and static filters, so all of them are refreshed.
        /// </summary>
        private void Elements_ListChanged(object sender, EventArgs e)
        {
            UpdateElementsGrid();
            UpdateRowCountDependentButtonEnabled();
            UpdateAddButtonEnabled();
            this.promptAddButton.Enabled = InformationLink.GetPossiblePromptableFilterColumns().Count > 0;
            this.filterAddColumn.Enabled = InformationLink.GetPossibleStaticFilterColumns().Count > 0;
        }

        /// <summary>
        /// The Retrieve column is read-only, so the toggle is done here on click. It flips Hidden
        /// on a column reference and sets the cell to match; for other element types the click does
        /// nothing.
        /// </summary>
        private void elementsGrid_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0)
                return;

            if (e.ColumnIndex == retrieveColumn.Index)
            {
                MutableElementReference reference = InformationLink.Elements[e.RowIndex];
                DataGridViewCheckBoxCell cell = elementsGrid.Rows[e.RowIndex].Cells[e.ColumnIndex] as DataGridViewCheckBoxCell;
                if (cell != null && reference.Element.ElementType == ElementType.Column)
                {
                    reference.Hidden = !reference.Hidden;
                    cell.Value = reference.Hidden ? CheckState.Unchecked : CheckState.Checked;
                }
            }
        }

        private void addColButton_Click(object sender, EventArgs e)
        {
            AddElements(GetSelectedElements(Controller.SelectedNodes, new Set<CachedItem>()));
        }

        /// <summary>
        /// Collects addable elements from the given items and expands folders recursively. The
        /// alreadySelected set is shared through the recursion, so an element reached twice (e.g. a
        /// column selected both directly and through its folder) is returned once. Elements already
        /// in the link are skipped. A folder whose children fail to load is reported and skipped,
        /// and the remaining items are still collected.
        /// </summary>
        private IEnumerable<CachedModelElement> GetSelectedElements(IEnumerable<CachedItem> items, Set<CachedItem> alreadySelected)
        {
            bool failedToGetChildren = false;
            List<CachedModelElement> result = new List<CachedModelElement>();
            foreach (CachedItem item in items)
            {
                CachedModelElement element = item as CachedModelElement;
                if (element == null || alreadySelected.Contains(element))
                    continue;
                if (element.ElementType == ElementType.Column ||
                    element.ElementType == ElementType.Filter ||
                    element.ElementType == ElementType.Procedure)
                {
                    if (!InformationLink.Elements.ContainsKey(element.Id))
                    {
                        result.Add(element);
                        alreadySelected.Add(element);
                    }
                }
                else if (element.ElementType == ElementType.Folder)
                {
                    try
                    {
                        IEnumerable<CachedModelElement> children = GetSelectedElements(element.Children, alreadySelected);
                        result.AddRange(children);
                    }
                    catch (InformationModelException exception)
                    {
                        // The flag is local to this call, so only the first failing folder at each
                        // level of recursion shows a message.
                        if (!failedToGetChildren)
                        {
                            if (exception.FaultCode == InformationModelExceptionFaultCode.ClientOffline)
                            {
                                DesignerForm.ShowConnectionLostMessage(exception);
                            }
                            else
                            {
                                DesignerForm.ShowRecoverableExceptionMessage(exception, Node, true, Resources.IsFailedToGetChildren);
                            }
                            failedToGetChildren = true;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Wraps each element in a MutableElementReference tied to the link's ElementRemoved
        /// callback and adds them all in one AddRange.
        /// </summary>
        internal void AddElements(IEnumerable<CachedModelElement> elements)
        {
            List<MutableElementReference> references = new List<MutableElementReference>();
            foreach (CachedModelElement element in elements)
            {
                references.Add(new MutableElementReference(element, InformationLink.ElementRemoved));
            }
            InformationLink.Elements.AddRange(references);
        }

        /// <summary>
        /// Maps selected rows to elements by row index, which works because UpdateElementsGrid adds
        /// rows in Elements order.
        /// </summary>
        private void removeColButton_Click(object sender, EventArgs e)
        {
            List<MutableElementReference> selected = new List<MutableElementReference>();
            foreach (DataGridViewRow row in elementsGrid.SelectedRows)
            {
                selected.Add(InformationLink.Elements[row.Index]);
            }
            InformationLink.Elements.Remove(selected);
        }

        private void saveButton_Click(object sender, EventArgs e)
        {
            Save();
        }

        private void saveAsButton_Click(object sender, EventArgs e)
        {
            SaveAs();
        }

        private void openButton_Click(object sender, EventArgs e)
        {
            Controller.ExecuteInformationLink(InformationLink);
        }

        /// <summary>
        /// Opens an editor through the controller for each selected element, one call per row.
        /// </summary>
        private void editButton_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in elementsGrid.SelectedRows)
            {
                MutableElementReference reference = InformationLink.Elements[row.Index];
                Controller.EditNode(reference.Element);
            }
        }

        /// <summary>
        /// Reorders through FormsUtilities.MoveUp, with a getter that reads the reference back from
        /// the name cell's ElementGridViewItem.
        /// </summary>
        private void moveUpButton_Click(object sender, EventArgs e)
        {
            FormsUtilities.DataGridViewItemGetter<MutableElementReference> getter =
                row => ((ElementGridViewItem)row.Cells[nameColumn.Index].Value).Value;
            FormsUtilities.MoveUp(elementsGrid, getter, InformationLink.Elements);
        }

        private void moveDownButton_Click(object sender, EventArgs e)
        {
            FormsUtilities.DataGridViewItemGetter<MutableElementReference> getter =
                row => ((ElementGridViewItem)row.Cells[nameColumn.Index].Value).Value;
            FormsUtilities.MoveDown(elementsGrid, getter, InformationLink.Elements);
        }

        private void editPivotButton_Click(object sender, EventArgs e)
        {
            ShowEditPivotDialog();
        }

        /// <summary>
        /// Starts from the link's pivot, or from a new PivotTransformation when the link has none
        /// or a distinct one. OK stores the dialog's result in the link. On cancel the radios are
        /// reset to the link's state: none when there is no transformation, distinct for a distinct
        /// one; an existing pivot leaves the radios as they are.
        /// </summary>
        private void ShowEditPivotDialog()
        {
            PivotTransformation transformation = InformationLink.Transformation as PivotTransformation ?? new PivotTransformation();
            using (PivotDialog dialog = new PivotDialog(transformation, InformationLink.GetPossiblePivotColumns()))
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    InformationLink.Transformation = dialog.ResultingTransformation;
                    return;
                }
                if (InformationLink.Transformation == null)
                {
                    noneRadio.Checked = true;
                    return;
                }
                if (InformationLink.Transformation.TransformationType == TransformationType.Distinct)
                    distinctRadio.Checked = true;
            }
        }

        /// <summary>
        /// Gets the link's SQL before opening the editor. On InformationModelException the fault
        /// code chooses the message (invalid data source, validation error, client offline,
        /// anything else) and no dialog opens. After OK the new SQL is stored and the information
        /// bar is refreshed, since modified SQL is one of the issues the bar shows.
        /// </summary>
        private void OnShowEditSqlDialog(object sender, EventArgs e)
        {
            Sql sql;
            try
            {
                sql = InformationLink.GetSql();
            }
            catch (InformationModelException exception)
            {
                if (exception.FaultCode == InformationModelExceptionFaultCode.InvalidDataSourceId)
                {
                    MessageBoxUtilities.ShowLocalizedError(this, Resources.IsHasInvalidDataSource);
                }
                else if (exception.FaultCode == InformationModelExceptionFaultCode.ValidationError)
                {
                    DesignerForm.ShowValidationErrorMessage(Resources.IsFailedToValidate, exception);
                }
                else if (exception.FaultCode == InformationModelExceptionFaultCode.ClientOffline)
                {
                    DesignerForm.ShowConnectionLostMessage(exception);
                }
                else
                {
                    DesignerForm.ShowRecoverableExceptionMessage(exception, InformationLink, true, Resources.IsUnableToShowSqlForIL);
                }
                return;
            }

            using (EditSqlDialog dialog = new EditSqlDialog(sql, Controller.Cache))
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    InformationLink.SetSql(dialog.Sql);
                    UpdateIssues();
                }
            }
        }
        
        #endregion

		/// <summary>
		/// Fills every section from the link and subscribes to the link's events; each subscription
		/// here has a matching removal in DeregisterNodeEventHandlersCore. Grids are filled before
		/// their change events are hooked. The join and caching controls are set up now only if
		/// their sections are open, otherwise on first expand.
		/// </summary>
		protected override void InitializeFromNodeCore()
		{
			UpdateElementsGrid();
			InformationLink.PromptableFilters.ItemsChanged += PromptableFilters_ItemsChanged;
			InformationLink.PromptableFilters.ItemChanged += PromptableFilters_ItemChanged;
			UpdateRowCountDependentButtonEnabled();
            UpdateElementsGridSelectionDependentEnablings();
            elementsGrid.SelectionChanged += elementsGrid_SelectionChanged;

		    UpdatePromptsGrid();
            UpdatePromptGridSelectionDependentEnablings();

			InformationLink.Elements.ItemsChanged += Elements_ListChanged;
			InformationLink.Elements.ItemChanged += Elements_ListChanged;
			// Called directly once to fill the filters grid before the handler is attached.
			StaticFilters_ItemsChanged();
			InformationLink.StaticFilters.ItemsChanged += StaticFilters_ItemsChanged;
			InformationLink.StaticFilters.ItemChanged += StaticFilters_ItemChanged;
			InformationLink.IssuesChanged += Element_IssuesChanged;

			descriptionTextBox.Text = InformationLink.Description;
			InformationLink.DescriptionChanged += InformationLink_DescriptionChanged;

			UpdateTransformationDependencies();
			InformationLink.TransformationChanged += InformationLink_TransformationChanged;

			// Checking a radio raises its CheckedChanged handler. For a pivot link,
			// SetTransformationType finds a pivot already present and opens no dialog.
			if (InformationLink.Transformation == null)
			{
				noneRadio.Checked = true;
			}
			else
			{
				switch (InformationLink.Transformation.TransformationType)
				{
					case TransformationType.Distinct:
						distinctRadio.Checked = true;
						break;
					case TransformationType.Pivot:
						pivotRadio.Checked = true;
						break;
					default:
						// Any other transformation type is reported as not supported.
						ExceptionHelper.NotSupported("{0} is not a supported TransformationType", InformationLink.Transformation.TransformationType);
						break;
				}
			}

			// The join path control is set up now only if its section is open; otherwise the flag
			// defers this to joinExpander_ExpandedChanged.
			if (joinExpander.Expanded)
			{
				joinPathControl.Initialize(Controller, InformationLink);
				_needToInitializeJoinPathControl = false;
			}
			else
			{
				_needToInitializeJoinPathControl = true;
			}

            if (cachingExpander.Expanded)
            {
                cachingControl.Initialize(Controller, InformationLink);
                _needToInitializeCachingControl = false;
            }
            else
            {
                _needToInitializeCachingControl = true;
            }

			parameterDefinitionsPanel.InformationLink = InformationLink;
			dataPropertiesControl.Element = InformationLink;

			// Before Load, InformationLinkPanelControl_Load shows the issues instead.
			if(_controlCreated)
				UpdateIssues();

			UpdateAddButtonEnabled();

            this.promptAddButton.Enabled = InformationLink.GetPossiblePromptableFilterColumns().Count > 0;
            this.promptGroupsButton.Enabled = this.promptsGrid.RowCount > 0;

			expandExpanders();

		}

		/// <summary>
		/// Sets up the join path control on the first expansion change only; later toggles find the
		/// flag cleared. cachingExpander_ExpandedChanged does the same for the caching control.
		/// </summary>
		private void joinExpander_ExpandedChanged(object sender, EventArgs e)
		{
			if (_needToInitializeJoinPathControl)
			{
				joinPathControl.Initialize(Controller, InformationLink);
				_needToInitializeJoinPathControl = false;
			}
		}

        private void cachingExpander_ExpandedChanged(object sender, EventArgs e)
        {
            if (_needToInitializeCachingControl)
            {
                cachingControl.Initialize(Controller, InformationLink);
                _needToInitializeCachingControl = false;
            }
        }

		private void InformationLink_TransformationChanged(object sender, EventArgs e)
		{
			UpdateTransformationDependencies();
		}

		/// <summary>
		/// The edit pivot button is usable only while the link holds a PivotTransformation.
		/// </summary>
		private void UpdateTransformationDependencies()
		{
			editPivotButton.Enabled = (InformationLink.Transformation is PivotTransformation);
		}

		/// <summary>
		/// Distinct always replaces the transformation with a new DistinctTransformation. Pivot
		/// opens the pivot dialog only when the link does not already hold a pivot, so selecting
		/// pivot again keeps its settings. None is handled by noneRadio_CheckedChanged and is not a
		/// case here.
		/// </summary>
		private void SetTransformationType(TransformationType type)
		{
			switch (type)
			{
				case TransformationType.Distinct:
					InformationLink.Transformation = new DistinctTransformation();
					break;
				case TransformationType.Pivot:
					if (InformationLink.Transformation == null || InformationLink.Transformation.TransformationType != TransformationType.Pivot)
						ShowEditPivotDialog();
					break;
				default:
					throw ExceptionHelper.NotSupported("{0} is not a supported transformation type.", type);
			}
		}

		/// <summary>
		/// Undoes every subscription made on the link in InitializeFromNodeCore. It works on the
		/// element passed in, not on InformationLink.
		/// </summary>
		protected override void DeregisterNodeEventHandlersCore(CachedModelElement element)
		{
			CachedInformationLinkElement informationLink = (CachedInformationLinkElement)element;
			informationLink.PromptableFilters.ItemsChanged -= PromptableFilters_ItemsChanged;
			informationLink.PromptableFilters.ItemChanged -= PromptableFilters_ItemChanged;
			informationLink.Elements.ItemsChanged -= Elements_ListChanged;
			informationLink.Elements.ItemChanged -= Elements_ListChanged;
			informationLink.StaticFilters.ItemsChanged -= StaticFilters_ItemsChanged;
			informationLink.StaticFilters.ItemChanged -= StaticFilters_ItemChanged;
			informationLink.IssuesChanged -= Element_IssuesChanged;
			informationLink.DescriptionChanged -= InformationLink_DescriptionChanged;
			informationLink.TransformationChanged -= InformationLink_TransformationChanged;
		}

		/// <summary>
		/// Event handler for updating the static filter in this UI when the filters in the model changes.
		/// </summary>
		/// <param name="sender">The information link.</param>
		/// <param name="e">Not used.</param>
		private void StaticFilters_ItemsChanged(object sender, EventArgs e)
		{
			StaticFilters_ItemsChanged();
		}

		/// <summary>
		/// Central method for updating the UI when the link's static filters changes.
		/// </summary>
		/// <remarks>
		/// This is called both from the event handler above and when intializing from the information link.
		/// </remarks>
		private void StaticFilters_ItemsChanged()
		{
			// Rebuilds all filter rows. Each row's Tag holds its StaticFilter, the type cell lists
			// the cache's applicable filter devices, and only the value cells matching the filter
			// type carry text. Selection is kept by reference, and then button states and
			// validation errors are refreshed.
			filtersGrid.SuspendLayout();

			Set<StaticFilter> selected = new Set<StaticFilter>(ReferenceEqualityComparer<StaticFilter>.Default);
			foreach (DataGridViewRow row in filtersGrid.SelectedRows)
			{
				selected.Add((StaticFilter)row.Tag);
			}
			filtersGrid.Rows.Clear();

			foreach (StaticFilter filter in InformationLink.StaticFilters)
			{
				DataGridViewTextBoxCell columnCell = new DataGridViewTextBoxCell();
				columnCell.Value = filter.Column;

				DataGridViewComboBoxCell filterTypeCell = new DataGridViewComboBoxCell();
				foreach (PromptDeviceFactoryBase promptDevice in Controller.Cache.ApplicableFilters)
				{
					filterTypeCell.Items.Add(promptDevice);
					if (filter.FilterType == promptDevice.PromptType)
						filterTypeCell.Value = promptDevice;
				}
				filterTypeCell.DisplayMember = "PromptTypeTitle";
				
				CustomDataGridViewTextBoxCell valuesCell = new CustomDataGridViewTextBoxCell();
				// A Values filter shows Values and blanks the range cells. A Range filter shows
				// LowValue and HighValue and blanks Values. Any other type blanks all three.
				valuesCell.Value = filter.FilterType == FilterType.Values ? filter.Values : string.Empty;

				CustomDataGridViewTextBoxCell minValueCell = new CustomDataGridViewTextBoxCell();
				minValueCell.Value = filter.FilterType == FilterType.Range ? filter.LowValue : string.Empty;

				CustomDataGridViewTextBoxCell maxValueCell = new CustomDataGridViewTextBoxCell();
				maxValueCell.Value = filter.FilterType == FilterType.Range ? filter.HighValue : string.Empty;

				DataGridViewRow row = new DataGridViewRow();

				row.Tag = filter;
				row.Cells.Add(columnCell);
				row.Cells.Add(filterTypeCell);
				row.Cells.Add(valuesCell);
				row.Cells.Add(minValueCell);
				row.Cells.Add(maxValueCell);
				filtersGrid.Rows.Add(row);

				// Enabled state is set once the row is in the grid, using the same type rule as
				// the values above.
				valuesCell.EnabledAndEditable = filter.FilterType == FilterType.Values;
				minValueCell.EnabledAndEditable = filter.FilterType == FilterType.Range;
				maxValueCell.EnabledAndEditable = filter.FilterType == FilterType.Range;

				row.Selected = selected.Contains(filter);
			}
			EnsureSelectedRow(filtersGrid);
			filtersGrid.ResumeLayout();
			HandleStaticFilterButtons();
			HandleStaticFilterErrors();
		}

		/// <summary>
		/// Event handler for updating the UI when a static filter is changed in the model.
		/// </summary>
		/// <param name="sender">The static filter.</param>
		/// <param name="e">Not used.</param>
		private void StaticFilters_ItemChanged(object sender, EventArgs e)
		{
			// We suspend layout while we've updated all the cells
			filtersGrid.SuspendLayout();

			// Updates the cells of existing rows in place without rebuilding, so rows and
			// selection stay as they are. Button states are not recalculated here.
			foreach (DataGridViewRow row in filtersGrid.Rows)
			{
				StaticFilter filter = (StaticFilter) row.Tag;
				
				DataGridViewComboBoxCell filterTypeCell = (DataGridViewComboBoxCell)row.Cells[filtersGridColumnFilterType.Index];
				// Picks the device whose PromptType equals the filter's type; if none matches, the
				// cell keeps its previous value.
				foreach (PromptDeviceFactoryBase device in filterTypeCell.Items)
				{
					if (device.PromptType == filter.FilterType)
					{
						filterTypeCell.Value = device;
						break;
					}
				}

				CustomDataGridViewTextBoxCell valuesCell = (CustomDataGridViewTextBoxCell)row.Cells[filtersGridColumnValues.Index];
				valuesCell.Value = filter.FilterType == FilterType.Values ? filter.Values : string.Empty;
				valuesCell.EnabledAndEditable = filter.FilterType == FilterType.Values;

				CustomDataGridViewTextBoxCell minValueCell = (CustomDataGridViewTextBoxCell)row.Cells[filtersGridColumnMinValue.Index];
				minValueCell.Value = filter.FilterType == FilterType.Range ? filter.LowValue : string.Empty;
				minValueCell.EnabledAndEditable = filter.FilterType == FilterType.Range;

				CustomDataGridViewTextBoxCell maxValueCell = (CustomDataGridViewTextBoxCell)row.Cells[filtersGridColumnMaxValue.Index];
				maxValueCell.Value = filter.FilterType == FilterType.Range ? filter.HighValue : string.Empty;
				maxValueCell.EnabledAndEditable = filter.FilterType == FilterType.Range;
			}

			filtersGrid.ResumeLayout();

			HandleStaticFilterErrors();
		}

        private void PromptableFilters_ItemsChanged(object sender, EventArgs e)
        {
            this.UpdatePromptsGrid();
        }

        /// <summary>
        /// Refreshes the type, mandatory and max-selections cells of every row in place. Each row's
        /// enabled state follows what its prompt type supports.
        /// </summary>
        private void PromptableFilters_ItemChanged(object sender, EventArgs e)
        {
            this.promptsGrid.SuspendLayout();
            foreach (DataGridViewRow row in this.promptsGrid.Rows)
            {
                PromptableFilter promptableFilter = (PromptableFilter)row.Cells[promptsGridColumnColumn.Index].Value;
                row.Cells[promptsGridColumnType.Index].Value = promptableFilter.PromptType;

                CustomDataGridViewCheckBoxCell mandatoryCell = (CustomDataGridViewCheckBoxCell)row.Cells[promptsGridColumnMandatory.Index];
                mandatoryCell.Value = promptableFilter.IsMandatory;
                mandatoryCell.EnabledAndEditable = promptableFilter.PromptType.SupportsMandatory;

                CustomDataGridViewTextBoxCell maxSelectionsCell = (CustomDataGridViewTextBoxCell)row.Cells[promptsGridColumnMaxSelections.Index];
                maxSelectionsCell.Value = promptableFilter.MaxSelections;
                maxSelectionsCell.EnabledAndEditable = promptableFilter.PromptType.SupportsMaxSelections;
            }
            this.promptsGrid.ResumeLayout();
        }

        /// <summary>
        /// Follows the same rebuild pattern as UpdateElementsGrid: selection kept by reference,
        /// scroll position restored if still in range, and SelectionChanged detached until the rows
        /// are in. Each row's type combo lists only the prompts applicable to that filter's column.
        /// </summary>
        private void UpdatePromptsGrid()
        {
            this.promptsGrid.SuspendLayout();
            this.promptsGrid.SelectionChanged -= new EventHandler(promptsGrid_SelectionChanged);

            Int32 firstDisplayedScrollingRowIndex = this.promptsGrid.FirstDisplayedScrollingRowIndex;

            Set<PromptableFilter> selected = new Set<PromptableFilter>(ReferenceEqualityComparer<PromptableFilter>.Default);
            foreach (DataGridViewRow row in this.promptsGrid.SelectedRows)
            {
                selected.Add(((PromptableFilter)row.Cells[promptsGridColumnColumn.Index].Value));
            }
            this.promptsGrid.Rows.Clear();

            foreach (PromptableFilter filter in this.InformationLink.PromptableFilters)
            {
                DataGridViewTextBoxCell columnCell = new DataGridViewTextBoxCell();
                columnCell.Value = filter;

                DataGridViewComboBoxCell filterTypeCell = new DataGridViewComboBoxCell();
                foreach (PromptDeviceFactoryBase prompt in this.InformationLink.GetApplicablePrompts(filter.Column))
                {
                    filterTypeCell.Items.Add(prompt);
                    // Matched by reference against the filter's prompt device object.
                    if (filter.PromptType == prompt)
                        filterTypeCell.Value = prompt;
                }
                filterTypeCell.DisplayMember = "PromptTypeTitle";

                CustomDataGridViewCheckBoxCell mandatoryCell = new CustomDataGridViewCheckBoxCell();
                mandatoryCell.Value = filter.IsMandatory;

                CustomDataGridViewTextBoxCell maxSelectionsCell = new CustomDataGridViewTextBoxCell();
                maxSelectionsCell.Value = filter.MaxSelections;

                DataGridViewRow row = new DataGridViewRow();
                row.Cells.Add(columnCell);
                row.Cells.Add(filterTypeCell);
                row.Cells.Add(mandatoryCell);
                row.Cells.Add(maxSelectionsCell);
                this.promptsGrid.Rows.Add(row);

                
                mandatoryCell.EnabledAndEditable = filter.PromptType.SupportsMandatory;
                maxSelectionsCell.EnabledAndEditable = filter.PromptType.SupportsMaxSelections;

                row.Selected = selected.Contains(filter);
            }
            EnsureSelectedRow(this.promptsGrid);

            if (firstDisplayedScrollingRowIndex < this.promptsGrid.Rows.Count && firstDisplayedScrollingRowIndex >= 0)
            {
                this.promptsGrid.FirstDisplayedScrollingRowIndex = firstDisplayedScrollingRowIndex;
            }

            this.promptsGrid.SelectionChanged += new EventHandler(promptsGrid_SelectionChanged);

            this.UpdatePromptGridSelectionDependentEnablings();

            this.promptsGrid.ResumeLayout();
        }

		private void distinctRadio_CheckedChanged(object sender, EventArgs e)
		{
			if (distinctRadio.Checked)
				SetTransformationType(TransformationType.Distinct);
		}

		/// <summary>
		/// None removes the transformation from the link entirely.
		/// </summary>
		private void noneRadio_CheckedChanged(object sender, EventArgs e)
		{
			if (noneRadio.Checked)
			{
				InformationLink.Transformation = null;
			}
		}
		/// <summary>
		/// Disposes the designer's component container before the base disposal.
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
		/// Clears the grid's error, then validates each row: Range filters check the low and high
		/// values, other types check the whole filter. Empty values are never flagged. The grid's
		/// error shows the first error found in row order, while a row's ErrorText keeps that row's
		/// last error; e.g. a Range row with both bounds invalid shows the high value message.
		/// </summary>
		private void HandleStaticFilterErrors()
		{
			SetError(filtersGrid, string.Empty);
			foreach (DataGridViewRow row in filtersGrid.Rows)
			{
				StaticFilter filter = (StaticFilter) row.Tag;
				string errorString = string.Empty;
				if (filter.FilterType == FilterType.Range)
				{
					if (!filter.IsLowValueValid && !string.IsNullOrEmpty(filter.LowValue))
					{
						SetErrorIfFirst(filtersGrid, Resources.IsErrorInvalidLowValue);
						errorString = Resources.IsErrorInvalidLowValue;
					}

					if (!filter.IsHighValueValid && !string.IsNullOrEmpty(filter.HighValue))
					{
						SetErrorIfFirst(filtersGrid, Resources.IsErrorInvalidHighValue);
						errorString = Resources.IsErrorInvalidHighValue;
					}
                }
				// Validation for value parsing
				else if (!filter.IsValidFilter && !string.IsNullOrEmpty(filter.Values))
				{
					SetErrorIfFirst(filtersGrid, Resources.IsErrorInvalidFilter);
					errorString = Resources.IsErrorInvalidFilter;
                }
                // Forward error to cell handler
                row.ErrorText = errorString;
			}
		}

		/// <summary>
		/// Keeps the first error set on the control, so later rows do not overwrite it.
		/// </summary>
		private void SetErrorIfFirst(Control control, string errorText)
		{
			if (!HasError(control))
				SetError(control, errorText);
		}

        /// <summary>
        /// Add needs a column still free for a static filter; remove needs a selected row.
        /// </summary>
        private void HandleStaticFilterButtons()
		{
            filterAddColumn.Enabled = this.InformationLink.GetPossibleStaticFilterColumns().Count > 0;
			filterRemoveButton.Enabled = filtersGrid.SelectedRows.Count > 0;
		}

		/// <summary>
		/// Follows the same flow as adding a prompt: pick one free column (no dialog if only one),
		/// create a static filter for it and add it to the link's collection. The grid itself is
		/// not touched here.
		/// </summary>
		private void filterAddColumn_Click(object sender, EventArgs e)
		{
			CachedColumnElement column = SelectColumn(this, this.InformationLink.GetPossibleStaticFilterColumns());
			if (column == null)
				return;
			// Create a new static filter object
			StaticFilter filter = this.InformationLink.CreateStaticFilter(column);
            // Add the new filter to the collection
            this.InformationLink.StaticFilters.Add(filter);
		}

		/// <summary>
		/// Filters are taken from the row tags and removed from the link in one call.
		/// </summary>
		private void filterRemoveButton_Click(object sender, EventArgs e)
		{
			if (filtersGrid.SelectedRows.Count == 0)
				return;
			Set<StaticFilter> selected = new Set<StaticFilter>();
			foreach (DataGridViewRow row in filtersGrid.SelectedRows)
			{
				selected.Add((StaticFilter)row.Tag);
			}
			InformationLink.StaticFilters.Remove(selected);
		}

        void elementsGrid_SelectionChanged(object sender, EventArgs e)
        {
            this.UpdateElementsGridSelectionDependentEnablings();
        }

        /// <summary>
        /// In the first column, columns show their data type as the tooltip and other elements show
        /// their element type.
        /// </summary>
        void elementsGrid_CellToolTipTextNeeded(object sender, DataGridViewCellToolTipTextNeededEventArgs e)
        {
            if (e.RowIndex < 0)
                return;

            if (e.ColumnIndex == 0)
            {
                CachedModelElement element = ((ElementGridViewItem)elementsGrid.Rows[e.RowIndex].Cells[nameColumn.Index].Value).Value.Element;
                if (element.ElementType == ElementType.Column)
                    e.ToolTipText = ((CachedColumnElement)element).DataType.ToString();
                else
                    e.ToolTipText = element.ElementType.ToString();
            }
        }

        /// <summary>
        /// Marks the control as created so later issue events update the bar, and shows the current
        /// issues once.
        /// </summary>
        private void InformationLinkPanelControl_Load(object sender, EventArgs e)
        {
            _controlCreated = true;

            if (InformationLink != null)
                UpdateIssues();
        }

        /// <summary>
        /// Accepts a drop only of a CachedItemCollection holding at least one addable element;
        /// DragDrop then adds the elements the same way the add button does.
        /// </summary>
        private void elementsGrid_DragOver(object sender, DragEventArgs e)
        {
            CachedItemCollection<CachedItem> items = e.Data.GetData(typeof(CachedItemCollection<CachedItem>)) as CachedItemCollection<CachedItem>;
            if (items != null && ContainsAcceptableElement(items))
                e.Effect = DragDropEffects.Move;
            else
                e.Effect = DragDropEffects.None;
        }

        private void elementsGrid_DragDrop(object sender, DragEventArgs e)
        {
            CachedItemCollection<CachedItem> items = (CachedItemCollection<CachedItem>) e.Data.GetData(typeof(CachedItemCollection<CachedItem>));
            AddElements(GetSelectedElements(items, new Set<CachedItem>()));
        }

        /// <summary>
        /// A child's Visible change alters the height the panel needs, so the panel is resized to
        /// its preferred height; other layout events are ignored.
        /// </summary>
        private void expandPanel_Layout(object sender, LayoutEventArgs e)
		{
			if (e.AffectedProperty == "Visible" && expandPanel.Controls.Contains(e.AffectedControl))
			{
				expandPanel.Height = expandPanel.PreferredSize.Height;
			}
		}

		/// <summary>
		/// Selects the first row when rows exist and none is selected; an empty grid is left as is.
		/// </summary>
		private static void EnsureSelectedRow(DataGridView grid)
		{
			if (grid.SelectedRows.Count == 0 && grid.Rows.Count > 0)
				grid.Rows[0].Selected = true;
		}

		/// <summary>
		/// No candidates give null, and a single candidate is returned without a dialog. Two or
		/// more open a selection dialog, and cancelling it also gives null.
		/// </summary>
		private static CachedColumnElement SelectColumn(Control owner, IList<CachedColumnElement> columnCandidates)
		{
			// Return null if there are no applicable columns or the single possible column,
			if (columnCandidates.Count == 0)
				return null;
			if (columnCandidates.Count == 1)
				return columnCandidates[0];
			// otherwise show a select column dialog, with the possible candidate columns listed,
			SelectColumn selectColumn = new SelectColumn(columnCandidates);
			// returning null if the dialog is cancelled.
			if (selectColumn.ShowDialog(owner) == DialogResult.OK)
				return (CachedColumnElement)selectColumn.ResultingColumn;
			return null;
		}

		#region Component Designer generated code

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private IContainer components = null;

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Windows.Forms.Label colsLabel;
			System.Windows.Forms.Panel joinPanel;
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InformationLinkPanelControl));
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle7 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle8 = new System.Windows.Forms.DataGridViewCellStyle();
			this.joinPathControl = new Elteno.Dxp.Forms.Data.InformationDesigner.JoinPathControl();
			this.actionsPanel = new System.Windows.Forms.FlowLayoutPanel();
			this.openButton = new System.Windows.Forms.Button();
			this.saveButton = new System.Windows.Forms.Button();
			this.saveAsButton = new System.Windows.Forms.Button();
			this.editSqlButton = new System.Windows.Forms.Button();
			this.expandPanel = new System.Windows.Forms.TableLayoutPanel();
			this.joinExpander = new Elteno.Dxp.Forms.Data.ExpandableHeadingControl();
			this.descriptionExpander = new Elteno.Dxp.Forms.Data.ExpandableHeadingControl();
			this.descriptionTextBox = new Elteno.Dxp.Forms.Application.MultilineTextbox();
			this.expandableFiltersPanel = new Elteno.Dxp.Forms.Data.ExpandableHeadingControl();
			this.wrappingFilterPanel = new System.Windows.Forms.Panel();
			this.filtersPanel = new System.Windows.Forms.TableLayoutPanel();
			this.filterAddColumn = new System.Windows.Forms.Button();
			this.filterRemoveButton = new System.Windows.Forms.Button();
			this.filtersGrid = new System.Windows.Forms.DataGridView();
			this.filtersGridColumnColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.filtersGridColumnFilterType = new System.Windows.Forms.DataGridViewComboBoxColumn();
			this.filtersGridColumnValues = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.filtersGridColumnMinValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.filtersGridColumnMaxValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.expandablePromptSettings = new Elteno.Dxp.Forms.Data.ExpandableHeadingControl();
			this.wrappingPromptsPanel = new System.Windows.Forms.Panel();
			this.promptsPanel = new System.Windows.Forms.TableLayoutPanel();
			this.promptGroupsButton = new System.Windows.Forms.Button();
			this.promptsGrid = new System.Windows.Forms.DataGridView();
			this.promptsGridColumnMandatoryDesigner = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.promptsGridColumnMaxSelectionsDesigner = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.promptAddButton = new System.Windows.Forms.Button();
			this.promptRemoveButton = new System.Windows.Forms.Button();
			this.promptMoveUpButton = new System.Windows.Forms.Button();
			this.promptMoveDownButton = new System.Windows.Forms.Button();
			this.conditionExpander = new Elteno.Dxp.Forms.Data.ExpandableHeadingControl();
			this.conditioningPanel = new System.Windows.Forms.Panel();
			this.editPivotButton = new System.Windows.Forms.Button();
			this.pivotRadio = new System.Windows.Forms.RadioButton();
			this.distinctRadio = new System.Windows.Forms.RadioButton();
			this.noneRadio = new System.Windows.Forms.RadioButton();
			this.parametersExpander = new Elteno.Dxp.Forms.Data.ExpandableHeadingControl();
			this.parametersExpanderPanel = new System.Windows.Forms.Panel();
			this.parameterDefinitionsPanel = new Elteno.Dxp.Forms.Data.InformationDesigner.ParameterDefinitionsPanel();
			this.dataPropertiesExpander = new Elteno.Dxp.Forms.Data.ExpandableHeadingControl();
			this.dataPropertiesExpanderPanel = new System.Windows.Forms.Panel();
			this.dataPropertiesControl = new Elteno.Dxp.Forms.Data.DataProperties.DataPropertiesControl();
			this.cachingExpander = new Elteno.Dxp.Forms.Data.ExpandableHeadingControl();
			this.cachingExpanderPanel = new System.Windows.Forms.Panel();
			this.cachingControl = new Elteno.Dxp.Forms.Data.InformationDesigner.CachingControl();
			this.colsPanel = new System.Windows.Forms.TableLayoutPanel();
			this.elementsGrid = new System.Windows.Forms.DataGridView();
			this.imageColumn = new System.Windows.Forms.DataGridViewImageColumn();
			this.nameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.pathColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.retrieveColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.removeColButton = new System.Windows.Forms.Button();
			this.addColButton = new System.Windows.Forms.Button();
			this.moveUpButton = new System.Windows.Forms.Button();
			this.moveDownButton = new System.Windows.Forms.Button();
			this.editButton = new System.Windows.Forms.Button();
			this.informationBar = new Elteno.Dxp.Forms.Data.TipLinkControl();
			this.contentPanel = new System.Windows.Forms.Panel();
			colsLabel = new System.Windows.Forms.Label();
			joinPanel = new System.Windows.Forms.Panel();
			((System.ComponentModel.ISupportInitialize)(this.generalErrorProvider)).BeginInit();
			joinPanel.SuspendLayout();
			this.actionsPanel.SuspendLayout();
			this.expandPanel.SuspendLayout();
			this.wrappingFilterPanel.SuspendLayout();
			this.filtersPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.filtersGrid)).BeginInit();
			this.wrappingPromptsPanel.SuspendLayout();
			this.promptsPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.promptsGrid)).BeginInit();
			this.conditioningPanel.SuspendLayout();
			this.parametersExpanderPanel.SuspendLayout();
			this.dataPropertiesExpanderPanel.SuspendLayout();
			this.cachingExpanderPanel.SuspendLayout();
			this.colsPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.elementsGrid)).BeginInit();
			this.contentPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// colsLabel
			// 
			resources.ApplyResources(colsLabel, "colsLabel");
			colsLabel.Name = "colsLabel";
			// 
			// joinPanel
			// 
			joinPanel.BackColor = System.Drawing.Color.Transparent;
			joinPanel.Controls.Add(this.joinPathControl);
			resources.ApplyResources(joinPanel, "joinPanel");
			joinPanel.Name = "joinPanel";
			// 
			// joinPathControl
			// 
			this.joinPathControl.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.joinPathControl, "joinPathControl");
			this.joinPathControl.Name = "joinPathControl";
			// 
			// actionsPanel
			// 
			this.actionsPanel.Controls.Add(this.openButton);
			this.actionsPanel.Controls.Add(this.saveButton);
			this.actionsPanel.Controls.Add(this.saveAsButton);
			this.actionsPanel.Controls.Add(this.editSqlButton);
			resources.ApplyResources(this.actionsPanel, "actionsPanel");
			this.actionsPanel.Name = "actionsPanel";
			// 
			// openButton
			// 
			resources.ApplyResources(this.openButton, "openButton");
			this.openButton.Name = "openButton";
			this.openButton.UseVisualStyleBackColor = true;
			this.openButton.Click += new System.EventHandler(this.openButton_Click);
			// 
			// saveButton
			// 
			resources.ApplyResources(this.saveButton, "saveButton");
			this.saveButton.Name = "saveButton";
			this.saveButton.UseVisualStyleBackColor = true;
			this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
			// 
			// saveAsButton
			// 
			resources.ApplyResources(this.saveAsButton, "saveAsButton");
			this.saveAsButton.Name = "saveAsButton";
			this.saveAsButton.UseVisualStyleBackColor = true;
			this.saveAsButton.Click += new System.EventHandler(this.saveAsButton_Click);
			// 
			// editSqlButton
			// 
			resources.ApplyResources(this.editSqlButton, "editSqlButton");
			this.editSqlButton.Name = "editSqlButton";
			this.editSqlButton.UseVisualStyleBackColor = true;
			this.editSqlButton.Click += new System.EventHandler(this.OnShowEditSqlDialog);
			// 
			// expandPanel
			// 
			resources.ApplyResources(this.expandPanel, "expandPanel");
			this.expandPanel.Controls.Add(this.joinExpander, 0, 0);
			this.expandPanel.Controls.Add(joinPanel, 0, 1);
			this.expandPanel.Controls.Add(this.descriptionExpander, 0, 2);
			this.expandPanel.Controls.Add(this.descriptionTextBox, 0, 3);
			this.expandPanel.Controls.Add(this.expandableFiltersPanel, 0, 4);
			this.expandPanel.Controls.Add(this.wrappingFilterPanel, 0, 5);
			this.expandPanel.Controls.Add(this.expandablePromptSettings, 0, 6);
			this.expandPanel.Controls.Add(this.wrappingPromptsPanel, 0, 7);
			this.expandPanel.Controls.Add(this.conditionExpander, 0, 8);
			this.expandPanel.Controls.Add(this.conditioningPanel, 0, 9);
			this.expandPanel.Controls.Add(this.parametersExpander, 0, 10);
			this.expandPanel.Controls.Add(this.parametersExpanderPanel, 0, 11);
			this.expandPanel.Controls.Add(this.dataPropertiesExpander, 0, 12);
			this.expandPanel.Controls.Add(this.dataPropertiesExpanderPanel, 0, 13);
			this.expandPanel.Controls.Add(this.cachingExpander, 0, 14);
			this.expandPanel.Controls.Add(this.cachingExpanderPanel, 0, 15);
			this.expandPanel.Name = "expandPanel";
			this.expandPanel.Layout += new System.Windows.Forms.LayoutEventHandler(this.expandPanel_Layout);
			// 
			// joinExpander
			// 
			resources.ApplyResources(this.joinExpander, "joinExpander");
			this.joinExpander.ControlToExpand = joinPanel;
			this.joinExpander.DesignExperience = Elteno.Dxp.Forms.Data.ExpandableHeadingControlDesignExperience.ShowCollapsedControls;
			this.joinExpander.HeadingFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.joinExpander.Name = "joinExpander";
			this.joinExpander.ToolTip = "";
			this.joinExpander.ExpandedChanged += new System.EventHandler(this.joinExpander_ExpandedChanged);
			// 
			// descriptionExpander
			// 
			resources.ApplyResources(this.descriptionExpander, "descriptionExpander");
			this.descriptionExpander.ControlToExpand = this.descriptionTextBox;
			this.descriptionExpander.DesignExperience = Elteno.Dxp.Forms.Data.ExpandableHeadingControlDesignExperience.ShowCollapsedControls;
			this.descriptionExpander.HeadingFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.descriptionExpander.Name = "descriptionExpander";
			this.descriptionExpander.Tag = "Description";
			this.descriptionExpander.ToolTip = "";
			// 
			// descriptionTextBox
			// 
			resources.ApplyResources(this.descriptionTextBox, "descriptionTextBox");
			this.descriptionTextBox.Name = "descriptionTextBox";
			// 
			// expandableFiltersPanel
			// 
			resources.ApplyResources(this.expandableFiltersPanel, "expandableFiltersPanel");
			this.expandableFiltersPanel.ControlToExpand = this.wrappingFilterPanel;
			this.expandableFiltersPanel.DesignExperience = Elteno.Dxp.Forms.Data.ExpandableHeadingControlDesignExperience.ShowCollapsedControls;
			this.expandableFiltersPanel.HeadingFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.expandableFiltersPanel.Name = "expandableFiltersPanel";
			this.expandableFiltersPanel.ToolTip = "";
			// 
			// wrappingFilterPanel
			// 
			resources.ApplyResources(this.wrappingFilterPanel, "wrappingFilterPanel");
			this.wrappingFilterPanel.BackColor = System.Drawing.Color.Transparent;
			this.wrappingFilterPanel.Controls.Add(this.filtersPanel);
			this.wrappingFilterPanel.Name = "wrappingFilterPanel";
			// 
			// filtersPanel
			// 
			resources.ApplyResources(this.filtersPanel, "filtersPanel");
			this.filtersPanel.Controls.Add(this.filterAddColumn, 1, 0);
			this.filtersPanel.Controls.Add(this.filterRemoveButton, 1, 1);
			this.filtersPanel.Controls.Add(this.filtersGrid, 0, 0);
			this.filtersPanel.Name = "filtersPanel";
			this.filtersPanel.TabStop = true;
			// 
			// filterAddColumn
			// 
			resources.ApplyResources(this.filterAddColumn, "filterAddColumn");
			this.filterAddColumn.Name = "filterAddColumn";
			this.filterAddColumn.UseVisualStyleBackColor = true;
			this.filterAddColumn.Click += new System.EventHandler(this.filterAddColumn_Click);
			// 
			// filterRemoveButton
			// 
			resources.ApplyResources(this.filterRemoveButton, "filterRemoveButton");
			this.filterRemoveButton.Name = "filterRemoveButton";
			this.filterRemoveButton.UseVisualStyleBackColor = true;
			this.filterRemoveButton.Click += new System.EventHandler(this.filterRemoveButton_Click);
			// 
			// filtersGrid
			// 
			this.filtersGrid.AllowUserToAddRows = false;
			this.filtersGrid.AllowUserToDeleteRows = false;
			this.filtersGrid.AllowUserToResizeRows = false;
			this.filtersGrid.BackgroundColor = System.Drawing.SystemColors.Window;
			this.filtersGrid.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.filtersGrid.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
			dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
			this.filtersGrid.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
			this.filtersGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.filtersGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.filtersGridColumnColumn,
            this.filtersGridColumnFilterType,
            this.filtersGridColumnValues,
            this.filtersGridColumnMinValue,
            this.filtersGridColumnMaxValue});
			resources.ApplyResources(this.filtersGrid, "filtersGrid");
			this.filtersGrid.Name = "filtersGrid";
			this.filtersGrid.RowHeadersVisible = false;
			this.filtersPanel.SetRowSpan(this.filtersGrid, 4);
			this.filtersGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.filtersGrid.StandardTab = true;
			// 
			// filtersGridColumnColumn
			// 
			this.filtersGridColumnColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			resources.ApplyResources(this.filtersGridColumnColumn, "filtersGridColumnColumn");
			this.filtersGridColumnColumn.Name = "filtersGridColumnColumn";
			this.filtersGridColumnColumn.ReadOnly = true;
			this.filtersGridColumnColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// filtersGridColumnFilterType
			// 
			this.filtersGridColumnFilterType.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			resources.ApplyResources(this.filtersGridColumnFilterType, "filtersGridColumnFilterType");
			this.filtersGridColumnFilterType.Name = "filtersGridColumnFilterType";
			// 
			// filtersGridColumnValues
			// 
			this.filtersGridColumnValues.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.filtersGridColumnValues.FillWeight = 50F;
			resources.ApplyResources(this.filtersGridColumnValues, "filtersGridColumnValues");
			this.filtersGridColumnValues.Name = "filtersGridColumnValues";
			this.filtersGridColumnValues.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// filtersGridColumnMinValue
			// 
			this.filtersGridColumnMinValue.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
			this.filtersGridColumnMinValue.FillWeight = 25F;
			resources.ApplyResources(this.filtersGridColumnMinValue, "filtersGridColumnMinValue");
			this.filtersGridColumnMinValue.Name = "filtersGridColumnMinValue";
			this.filtersGridColumnMinValue.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// filtersGridColumnMaxValue
			// 
			this.filtersGridColumnMaxValue.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
			this.filtersGridColumnMaxValue.FillWeight = 25F;
			resources.ApplyResources(this.filtersGridColumnMaxValue, "filtersGridColumnMaxValue");
			this.filtersGridColumnMaxValue.Name = "filtersGridColumnMaxValue";
			this.filtersGridColumnMaxValue.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// expandablePromptSettings
			// 
			resources.ApplyResources(this.expandablePromptSettings, "expandablePromptSettings");
			this.expandablePromptSettings.ControlToExpand = this.wrappingPromptsPanel;
			this.expandablePromptSettings.DesignExperience = Elteno.Dxp.Forms.Data.ExpandableHeadingControlDesignExperience.ShowCollapsedControls;
			this.expandablePromptSettings.HeadingFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.expandablePromptSettings.Name = "expandablePromptSettings";
			this.expandablePromptSettings.ToolTip = "";
			// 
			// wrappingPromptsPanel
			// 
			resources.ApplyResources(this.wrappingPromptsPanel, "wrappingPromptsPanel");
			this.wrappingPromptsPanel.BackColor = System.Drawing.Color.Transparent;
			this.wrappingPromptsPanel.Controls.Add(this.promptsPanel);
			this.wrappingPromptsPanel.Name = "wrappingPromptsPanel";
			this.wrappingPromptsPanel.TabStop = true;
			// 
			// promptsPanel
			// 
			resources.ApplyResources(this.promptsPanel, "promptsPanel");
			this.promptsPanel.Controls.Add(this.promptGroupsButton, 0, 4);
			this.promptsPanel.Controls.Add(this.promptsGrid, 0, 0);
			this.promptsPanel.Controls.Add(this.promptAddButton, 1, 0);
			this.promptsPanel.Controls.Add(this.promptRemoveButton, 1, 1);
			this.promptsPanel.Controls.Add(this.promptMoveUpButton, 1, 2);
			this.promptsPanel.Controls.Add(this.promptMoveDownButton, 1, 3);
			this.promptsPanel.Name = "promptsPanel";
			// 
			// promptGroupsButton
			// 
			resources.ApplyResources(this.promptGroupsButton, "promptGroupsButton");
			this.promptGroupsButton.Name = "promptGroupsButton";
			this.promptGroupsButton.UseVisualStyleBackColor = true;
			this.promptGroupsButton.Click += new System.EventHandler(this.promptGroupsButton_Click);
			// 
			// promptsGrid
			// 
			this.promptsGrid.AllowUserToAddRows = false;
			this.promptsGrid.AllowUserToDeleteRows = false;
			this.promptsGrid.AllowUserToResizeRows = false;
			this.promptsGrid.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
			this.promptsGrid.BackgroundColor = System.Drawing.SystemColors.Window;
			this.promptsGrid.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.promptsGrid.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
			dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
			this.promptsGrid.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle2;
			this.promptsGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.promptsGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.promptsGridColumnMandatoryDesigner,
            this.promptsGridColumnMaxSelectionsDesigner});
			dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Window;
			dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.ControlText;
			dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
			this.promptsGrid.DefaultCellStyle = dataGridViewCellStyle3;
			resources.ApplyResources(this.promptsGrid, "promptsGrid");
			this.promptsGrid.Name = "promptsGrid";
			dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle4.BackColor = System.Drawing.SystemColors.Control;
			dataGridViewCellStyle4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			dataGridViewCellStyle4.ForeColor = System.Drawing.SystemColors.WindowText;
			dataGridViewCellStyle4.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle4.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle4.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
			this.promptsGrid.RowHeadersDefaultCellStyle = dataGridViewCellStyle4;
			this.promptsGrid.RowHeadersVisible = false;
			this.promptsPanel.SetRowSpan(this.promptsGrid, 5);
			this.promptsGrid.RowTemplate.Height = 18;
			this.promptsGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.promptsGrid.StandardTab = true;
			this.promptsGrid.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.promptsGrid_CellEndEdit);
			this.promptsGrid.CellEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.promptsGrid_CellEnter);
			this.promptsGrid.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.promptsGrid_CellFormatting);
			this.promptsGrid.CellParsing += new System.Windows.Forms.DataGridViewCellParsingEventHandler(this.promptsGrid_CellParsing);
			this.promptsGrid.SelectionChanged += new System.EventHandler(this.promptsGrid_SelectionChanged);
			// 
			// promptsGridColumnMandatoryDesigner
			// 
			this.promptsGridColumnMandatoryDesigner.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
			this.promptsGridColumnMandatoryDesigner.DataPropertyName = "IsMandatory";
			resources.ApplyResources(this.promptsGridColumnMandatoryDesigner, "promptsGridColumnMandatoryDesigner");
			this.promptsGridColumnMandatoryDesigner.Name = "promptsGridColumnMandatoryDesigner";
			// 
			// promptsGridColumnMaxSelectionsDesigner
			// 
			this.promptsGridColumnMaxSelectionsDesigner.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
			this.promptsGridColumnMaxSelectionsDesigner.DataPropertyName = "MaxSelections";
			resources.ApplyResources(this.promptsGridColumnMaxSelectionsDesigner, "promptsGridColumnMaxSelectionsDesigner");
			this.promptsGridColumnMaxSelectionsDesigner.Name = "promptsGridColumnMaxSelectionsDesigner";
			this.promptsGridColumnMaxSelectionsDesigner.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// promptAddButton
			// 
			resources.ApplyResources(this.promptAddButton, "promptAddButton");
			this.promptAddButton.Name = "promptAddButton";
			this.promptAddButton.UseVisualStyleBackColor = true;
			this.promptAddButton.Click += new System.EventHandler(this.promptAddButton_Click);
			// 
			// promptRemoveButton
			// 
			resources.ApplyResources(this.promptRemoveButton, "promptRemoveButton");
			this.promptRemoveButton.Name = "promptRemoveButton";
			this.promptRemoveButton.UseVisualStyleBackColor = true;
			this.promptRemoveButton.Click += new System.EventHandler(this.promptRemoveButton_Click);
			// 
			// promptMoveUpButton
			// 
			resources.ApplyResources(this.promptMoveUpButton, "promptMoveUpButton");
			this.promptMoveUpButton.Name = "promptMoveUpButton";
			this.promptMoveUpButton.UseVisualStyleBackColor = true;
			this.promptMoveUpButton.Click += new System.EventHandler(this.promptMoveUpButton_Click);
			// 
			// promptMoveDownButton
			// 
			resources.ApplyResources(this.promptMoveDownButton, "promptMoveDownButton");
			this.promptMoveDownButton.Name = "promptMoveDownButton";
			this.promptMoveDownButton.UseVisualStyleBackColor = true;
			this.promptMoveDownButton.Click += new System.EventHandler(this.promptMoveDownButton_Click);
			// 
			// conditionExpander
			// 
			resources.ApplyResources(this.conditionExpander, "conditionExpander");
			this.conditionExpander.ControlToExpand = this.conditioningPanel;
			this.conditionExpander.DesignExperience = Elteno.Dxp.Forms.Data.ExpandableHeadingControlDesignExperience.ShowCollapsedControls;
			this.conditionExpander.HeadingFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.conditionExpander.Name = "conditionExpander";
			this.conditionExpander.Tag = "Description";
			this.conditionExpander.ToolTip = "";
			// 
			// conditioningPanel
			// 
			this.conditioningPanel.Controls.Add(this.editPivotButton);
			this.conditioningPanel.Controls.Add(this.pivotRadio);
			this.conditioningPanel.Controls.Add(this.distinctRadio);
			this.conditioningPanel.Controls.Add(this.noneRadio);
			resources.ApplyResources(this.conditioningPanel, "conditioningPanel");
			this.conditioningPanel.Name = "conditioningPanel";
			this.conditioningPanel.TabStop = true;
			// 
			// editPivotButton
			// 
			resources.ApplyResources(this.editPivotButton, "editPivotButton");
			this.editPivotButton.Name = "editPivotButton";
			this.editPivotButton.UseVisualStyleBackColor = true;
			this.editPivotButton.Click += new System.EventHandler(this.editPivotButton_Click);
			// 
			// pivotRadio
			// 
			resources.ApplyResources(this.pivotRadio, "pivotRadio");
			this.pivotRadio.Name = "pivotRadio";
			this.pivotRadio.UseVisualStyleBackColor = true;
			// 
			// distinctRadio
			// 
			resources.ApplyResources(this.distinctRadio, "distinctRadio");
			this.distinctRadio.Name = "distinctRadio";
			this.distinctRadio.UseVisualStyleBackColor = true;
			// 
			// noneRadio
			// 
			resources.ApplyResources(this.noneRadio, "noneRadio");
			this.noneRadio.Checked = true;
			this.noneRadio.Name = "noneRadio";
			this.noneRadio.TabStop = true;
			this.noneRadio.UseVisualStyleBackColor = true;
			// 
			// parametersExpander
			// 
			resources.ApplyResources(this.parametersExpander, "parametersExpander");
			this.parametersExpander.ControlToExpand = this.parametersExpanderPanel;
			this.parametersExpander.DesignExperience = Elteno.Dxp.Forms.Data.ExpandableHeadingControlDesignExperience.ShowCollapsedControls;
			this.parametersExpander.HeadingFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.parametersExpander.Name = "parametersExpander";
			this.parametersExpander.ToolTip = "";
			// 
			// parametersExpanderPanel
			// 
			this.parametersExpanderPanel.BackColor = System.Drawing.Color.Transparent;
			this.parametersExpanderPanel.Controls.Add(this.parameterDefinitionsPanel);
			resources.ApplyResources(this.parametersExpanderPanel, "parametersExpanderPanel");
			this.parametersExpanderPanel.Name = "parametersExpanderPanel";
			// 
			// parameterDefinitionsPanel
			// 
			resources.ApplyResources(this.parameterDefinitionsPanel, "parameterDefinitionsPanel");
			this.parameterDefinitionsPanel.Name = "parameterDefinitionsPanel";
			// 
			// dataPropertiesExpander
			// 
			resources.ApplyResources(this.dataPropertiesExpander, "dataPropertiesExpander");
			this.dataPropertiesExpander.ControlToExpand = this.dataPropertiesExpanderPanel;
			this.dataPropertiesExpander.DesignExperience = Elteno.Dxp.Forms.Data.ExpandableHeadingControlDesignExperience.ShowCollapsedControls;
			this.dataPropertiesExpander.HeadingFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.dataPropertiesExpander.Name = "dataPropertiesExpander";
			this.dataPropertiesExpander.ToolTip = "";
			// 
			// dataPropertiesExpanderPanel
			// 
			this.dataPropertiesExpanderPanel.BackColor = System.Drawing.Color.Transparent;
			this.dataPropertiesExpanderPanel.Controls.Add(this.dataPropertiesControl);
			resources.ApplyResources(this.dataPropertiesExpanderPanel, "dataPropertiesExpanderPanel");
			this.dataPropertiesExpanderPanel.Name = "dataPropertiesExpanderPanel";
			// 
			// dataPropertiesControl
			// 
			this.dataPropertiesControl.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.dataPropertiesControl, "dataPropertiesControl");
			this.dataPropertiesControl.Element = null;
			this.dataPropertiesControl.Name = "dataPropertiesControl";
			// 
			// cachingExpander
			// 
			resources.ApplyResources(this.cachingExpander, "cachingExpander");
			this.cachingExpander.ControlToExpand = this.cachingExpanderPanel;
			this.cachingExpander.DesignExperience = Elteno.Dxp.Forms.Data.ExpandableHeadingControlDesignExperience.ShowCollapsedControls;
			this.cachingExpander.HeadingFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.cachingExpander.Name = "cachingExpander";
			this.cachingExpander.ToolTip = "";
			this.cachingExpander.ExpandedChanged += new System.EventHandler(this.cachingExpander_ExpandedChanged);
			// 
			// cachingExpanderPanel
			// 
			this.cachingExpanderPanel.Controls.Add(this.cachingControl);
			resources.ApplyResources(this.cachingExpanderPanel, "cachingExpanderPanel");
			this.cachingExpanderPanel.Name = "cachingExpanderPanel";
			// 
			// cachingControl
			// 
			resources.ApplyResources(this.cachingControl, "cachingControl");
			this.cachingControl.Name = "cachingControl";
			// 
			// colsPanel
			// 
			resources.ApplyResources(this.colsPanel, "colsPanel");
			this.colsPanel.Controls.Add(this.elementsGrid, 1, 1);
			this.colsPanel.Controls.Add(this.removeColButton, 0, 2);
			this.colsPanel.Controls.Add(colsLabel, 1, 0);
			this.colsPanel.Controls.Add(this.addColButton, 0, 1);
			this.colsPanel.Controls.Add(this.moveUpButton, 2, 1);
			this.colsPanel.Controls.Add(this.moveDownButton, 2, 2);
			this.colsPanel.Controls.Add(this.editButton, 2, 3);
			this.colsPanel.Controls.Add(this.informationBar, 1, 4);
			this.colsPanel.Name = "colsPanel";
			// 
			// elementsGrid
			// 
			this.elementsGrid.AllowDrop = true;
			this.elementsGrid.AllowUserToAddRows = false;
			this.elementsGrid.AllowUserToDeleteRows = false;
			this.elementsGrid.AllowUserToResizeRows = false;
			this.elementsGrid.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
			this.elementsGrid.BackgroundColor = System.Drawing.SystemColors.Window;
			this.elementsGrid.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.elementsGrid.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
			dataGridViewCellStyle5.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle5.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
			this.elementsGrid.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle5;
			this.elementsGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.elementsGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.imageColumn,
            this.nameColumn,
            this.pathColumn,
            this.retrieveColumn});
			dataGridViewCellStyle6.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle6.BackColor = System.Drawing.SystemColors.Window;
			dataGridViewCellStyle6.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			dataGridViewCellStyle6.ForeColor = System.Drawing.SystemColors.ControlText;
			dataGridViewCellStyle6.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle6.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle6.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
			this.elementsGrid.DefaultCellStyle = dataGridViewCellStyle6;
			resources.ApplyResources(this.elementsGrid, "elementsGrid");
			this.elementsGrid.Name = "elementsGrid";
			this.elementsGrid.ReadOnly = true;
			dataGridViewCellStyle7.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle7.BackColor = System.Drawing.SystemColors.Control;
			dataGridViewCellStyle7.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			dataGridViewCellStyle7.ForeColor = System.Drawing.SystemColors.WindowText;
			dataGridViewCellStyle7.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle7.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle7.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
			this.elementsGrid.RowHeadersDefaultCellStyle = dataGridViewCellStyle7;
			this.elementsGrid.RowHeadersVisible = false;
			this.colsPanel.SetRowSpan(this.elementsGrid, 3);
			this.elementsGrid.RowTemplate.Height = 17;
			this.elementsGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.elementsGrid.StandardTab = true;
			this.elementsGrid.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.elementsGrid_CellClick);
			this.elementsGrid.CellToolTipTextNeeded += new System.Windows.Forms.DataGridViewCellToolTipTextNeededEventHandler(this.elementsGrid_CellToolTipTextNeeded);
			this.elementsGrid.DragDrop += new System.Windows.Forms.DragEventHandler(this.elementsGrid_DragDrop);
			this.elementsGrid.DragOver += new System.Windows.Forms.DragEventHandler(this.elementsGrid_DragOver);
			// 
			// imageColumn
			// 
			this.imageColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCellsExceptHeader;
			dataGridViewCellStyle8.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
			dataGridViewCellStyle8.BackColor = System.Drawing.Color.White;
			dataGridViewCellStyle8.ForeColor = System.Drawing.Color.Black;
			dataGridViewCellStyle8.NullValue = null;
			dataGridViewCellStyle8.SelectionBackColor = System.Drawing.Color.White;
			dataGridViewCellStyle8.SelectionForeColor = System.Drawing.Color.Black;
			this.imageColumn.DefaultCellStyle = dataGridViewCellStyle8;
			resources.ApplyResources(this.imageColumn, "imageColumn");
			this.imageColumn.Name = "imageColumn";
			this.imageColumn.ReadOnly = true;
			this.imageColumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			// 
			// nameColumn
			// 
			this.nameColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.nameColumn.FillWeight = 50F;
			resources.ApplyResources(this.nameColumn, "nameColumn");
			this.nameColumn.Name = "nameColumn";
			this.nameColumn.ReadOnly = true;
			this.nameColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// pathColumn
			// 
			this.pathColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.pathColumn.FillWeight = 82.08122F;
			resources.ApplyResources(this.pathColumn, "pathColumn");
			this.pathColumn.Name = "pathColumn";
			this.pathColumn.ReadOnly = true;
			this.pathColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// retrieveColumn
			// 
			this.retrieveColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
			resources.ApplyResources(this.retrieveColumn, "retrieveColumn");
			this.retrieveColumn.Name = "retrieveColumn";
			this.retrieveColumn.ReadOnly = true;
			this.retrieveColumn.ThreeState = true;
			// 
			// removeColButton
			// 
			resources.ApplyResources(this.removeColButton, "removeColButton");
			this.removeColButton.Name = "removeColButton";
			this.removeColButton.UseVisualStyleBackColor = true;
			this.removeColButton.Click += new System.EventHandler(this.removeColButton_Click);
			// 
			// addColButton
			// 
			resources.ApplyResources(this.addColButton, "addColButton");
			this.addColButton.Name = "addColButton";
			this.addColButton.UseVisualStyleBackColor = true;
			this.addColButton.Click += new System.EventHandler(this.addColButton_Click);
			// 
			// moveUpButton
			// 
			resources.ApplyResources(this.moveUpButton, "moveUpButton");
			this.moveUpButton.Name = "moveUpButton";
			this.moveUpButton.UseVisualStyleBackColor = true;
			this.moveUpButton.Click += new System.EventHandler(this.moveUpButton_Click);
			// 
			// moveDownButton
			// 
			resources.ApplyResources(this.moveDownButton, "moveDownButton");
			this.moveDownButton.Name = "moveDownButton";
			this.moveDownButton.UseVisualStyleBackColor = true;
			this.moveDownButton.Click += new System.EventHandler(this.moveDownButton_Click);
			// 
			// editButton
			// 
			resources.ApplyResources(this.editButton, "editButton");
			this.editButton.Name = "editButton";
			this.editButton.UseVisualStyleBackColor = true;
			this.editButton.Click += new System.EventHandler(this.editButton_Click);
			// 
			// informationBar
			// 
			this.informationBar.AutoResetClick = null;
			resources.ApplyResources(this.informationBar, "informationBar");
			this.informationBar.BackColor = System.Drawing.SystemColors.Info;
			this.informationBar.ClickHintText = "To use information or tip - click here...";
			this.informationBar.ForeColor = System.Drawing.SystemColors.InfoText;
			this.informationBar.Name = "informationBar";
			this.informationBar.TipText = "Information or tip.";
			this.informationBar.UniqueClick = null;
			// 
			// contentPanel
			// 
			resources.ApplyResources(this.contentPanel, "contentPanel");
			this.contentPanel.Controls.Add(this.expandPanel);
			this.contentPanel.Controls.Add(this.colsPanel);
			this.contentPanel.Name = "contentPanel";
			// 
			// InformationLinkPanelControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.contentPanel);
			this.Controls.Add(this.actionsPanel);
			this.Name = "InformationLinkPanelControl";
			this.Load += new System.EventHandler(this.InformationLinkPanelControl_Load);
			this.Controls.SetChildIndex(this.actionsPanel, 0);
			this.Controls.SetChildIndex(this.contentPanel, 0);
			((System.ComponentModel.ISupportInitialize)(this.generalErrorProvider)).EndInit();
			joinPanel.ResumeLayout(false);
			this.actionsPanel.ResumeLayout(false);
			this.actionsPanel.PerformLayout();
			this.expandPanel.ResumeLayout(false);
			this.expandPanel.PerformLayout();
			this.wrappingFilterPanel.ResumeLayout(false);
			this.filtersPanel.ResumeLayout(false);
			this.filtersPanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.filtersGrid)).EndInit();
			this.wrappingPromptsPanel.ResumeLayout(false);
			this.promptsPanel.ResumeLayout(false);
			this.promptsPanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.promptsGrid)).EndInit();
			this.conditioningPanel.ResumeLayout(false);
			this.conditioningPanel.PerformLayout();
			this.parametersExpanderPanel.ResumeLayout(false);
			this.parametersExpanderPanel.PerformLayout();
			this.dataPropertiesExpanderPanel.ResumeLayout(false);
			this.cachingExpanderPanel.ResumeLayout(false);
			this.colsPanel.ResumeLayout(false);
			this.colsPanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.elementsGrid)).EndInit();
			this.contentPanel.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
        }

		#endregion

		/// <summary>
		/// Wraps an element reference as the name cell's value. The grid shows ToString, which is
		/// the element's name, or empty text when the reference has no element. Handlers read the
		/// reference back through Value.
		/// </summary>
		private sealed class ElementGridViewItem
		{
			private readonly MutableElementReference r;

			public ElementGridViewItem(MutableElementReference r)
			{
				this.r = r;
			}

			public override string ToString()
			{
				if (r.Element == null)
					return string.Empty;
				return r.Element.Name;
			}

			public MutableElementReference Value
			{
				get { return r; }
			}
		}

		/// <summary>
		/// Used with BeginInvoke to run UpdateIssues again on the UI thread.
		/// </summary>
		private delegate void UpdateIssuesDelegate();
		/// <summary>
		/// True when the section was collapsed during InitializeFromNodeCore; cleared once the
		/// control is set up on expansion. The caching flag below works the same way.
		/// </summary>
		private bool _needToInitializeJoinPathControl;
		private bool _needToInitializeCachingControl;
		/// <summary>
		/// False until Load; issue updates wait on it.
		/// </summary>
		private bool _controlCreated;
		private DataGridViewImageColumn imageColumn;
		private DataGridViewTextBoxColumn nameColumn;
		private DataGridViewTextBoxColumn pathColumn;
		/// <summary>
		/// Three-state, read-only checkbox column; elementsGrid_CellClick toggles it.
		/// </summary>
		private DataGridViewCheckBoxColumn retrieveColumn;
		private FlowLayoutPanel actionsPanel;
		private Button saveButton;
		private Button saveAsButton;
		private TableLayoutPanel expandPanel;
		private Panel parametersExpanderPanel;
		private ExpandableHeadingControl parametersExpander;
		private TextBox descriptionTextBox;
		private ExpandableHeadingControl descriptionExpander;
		private TableLayoutPanel colsPanel;
		private DataGridView elementsGrid;
		private Button removeColButton;
		private Button addColButton;
		private Button openButton;
		private Button editSqlButton;
		private Button moveUpButton;
		private Button moveDownButton;
		private Button editButton;
		private TipLinkControl informationBar;
        private Panel contentPanel;
		private ExpandableHeadingControl conditionExpander;
		private Panel conditioningPanel;
		private RadioButton noneRadio;
		private RadioButton pivotRadio;
		private RadioButton distinctRadio;
		private Button editPivotButton;
		private ExpandableHeadingControl joinExpander;
		private JoinPathControl joinPathControl;
		private ExpandableHeadingControl expandablePromptSettings;
		private Panel wrappingPromptsPanel;
		private TableLayoutPanel promptsPanel;
		private DataGridView promptsGrid;
		private Button promptMoveDownButton;
		private Button promptAddButton;
		private Button promptRemoveButton;
		private Button promptMoveUpButton;
		private Panel wrappingFilterPanel;
		private TableLayoutPanel filtersPanel;
		private Button filterAddColumn;
		private Button filterRemoveButton;
		private ExpandableHeadingControl expandableFiltersPanel;
		private Button promptGroupsButton;
        private ParameterDefinitionsPanel parameterDefinitionsPanel;
        private ExpandableHeadingControl dataPropertiesExpander;
        private Panel dataPropertiesExpanderPanel;
        private DataPropertiesControl dataPropertiesControl;
        /// <summary>
        /// Prompt columns from the designer; InitializeControlCore clears them from the grid and
        /// adds the runtime columns instead.
        /// </summary>
        private DataGridViewCheckBoxColumn promptsGridColumnMandatoryDesigner;
        private DataGridViewTextBoxColumn promptsGridColumnMaxSelectionsDesigner;
        private DataGridView filtersGrid;
        private DataGridViewTextBoxColumn filtersGridColumnColumn;
        private DataGridViewComboBoxColumn filtersGridColumnFilterType;
        private DataGridViewTextBoxColumn filtersGridColumnValues;
        private DataGridViewTextBoxColumn filtersGridColumnMinValue;
        private DataGridViewTextBoxColumn filtersGridColumnMaxValue;

        private ExpandableHeadingControl cachingExpander;
        private Panel cachingExpanderPanel;
        private CachingControl cachingControl;
    }
}
