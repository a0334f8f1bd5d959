using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Data.Exceptions;

using Elteno.Dxp.Forms.Data.InformationDesigner.Cache;
using Elteno.Dxp.Forms.Framework.Utilities;

namespace Elteno.Dxp.Forms.Data.InformationDesigner
{
	/// <summary>
	/// Panel for extracting multiple IS columns.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed partial class MultipleColumnsPanelControl : DesignerPanelControl
	{
		#region Fields

		/// <summary>
		/// Shared by all instances and never reset, so each new panel gets the next number in its
		/// default display name. The designer-only constructor advances it too.
		/// </summary>
		private static int panelNameIndex = 1;
		private CachedItemCollection<CachedDataSourceColumn> dataSourceColumns;
		private List<CachedColumnElement> elements;

		#endregion

		#region Windows Form Designer generated code
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TableLayoutPanel colsPanel;
		private System.Windows.Forms.Button addColButton;
		private System.Windows.Forms.DataGridView sourceColumnsGrid;
		private System.Windows.Forms.FlowLayoutPanel actionsPanel;
		private System.Windows.Forms.Button saveAsButton;
		private System.Windows.Forms.TextBox descriptionTextBox;
		private System.Windows.Forms.Button removeAllButton;
		private System.Windows.Forms.Button removeColButton;
		private System.Windows.Forms.DataGridViewImageColumn imageColumn;
		private System.Windows.Forms.DataGridViewTextBoxColumn elemNameColumn;
		private System.Windows.Forms.DataGridViewTextBoxColumn sourceNameColumn;
		private System.Windows.Forms.DataGridViewTextBoxColumn dataTypeColumn;
		private System.Windows.Forms.DataGridViewTextBoxColumn pathColumn;
		#endregion

		#region Constructors

		/// <summary>
		/// This constructor is only used for the designer. Shouldn't be used.
		/// </summary>
		private MultipleColumnsPanelControl()
		{
			Initialize();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MultipleColumnsPanelControl"/> class.
		/// </summary>
		/// <param name="controller">The controller.</param>
		/// <param name="columns">The columns used in this panel.</param>
		public MultipleColumnsPanelControl(DesignerForm controller, IEnumerable<CachedDataSourceColumn> columns)
			: base(controller)
		{
			Initialize();

			controller.SelectedNodesChanged += model_SelectedNodeChanged;

			Add(columns);
		}

		/// <summary>
		/// Initializes this instance.
		/// </summary>
		private void Initialize()
		{
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();

			// Default display name
			DisplayName = Localization.Format(Elteno.Dxp.Forms.Properties.Resources.IsMultipleColumnsName, panelNameIndex++);

			// Element collection
			elements = new List<CachedColumnElement>();

			// Set data source column collection
			dataSourceColumns = new CachedItemCollection<CachedDataSourceColumn>(RegisterTriggers, DeRegisterTriggers);
			// Whole-collection changes rebuild every row. Single-item Refreshed or PathChanged
			// events only rewrite the read-only source cells.
			dataSourceColumns.ItemsChanged += dataSourceColumns_ItemsChanged;
			dataSourceColumns.ItemChanged += dataSourceColumns_ItemChanged;

			sourceColumnsGrid.AutoGenerateColumns = false;

			UpdateSourceColumnCountDependentEnabling();
			sourceColumnsGrid.SelectionChanged += new EventHandler(sourceColumnsGrid_SelectionChanged);
		}

		#endregion

		#region Dispose

		/// <summary>
		/// Releases the unmanaged resources used by the
		/// System.Windows.Forms.UserControl and its child controls and optionally releases
		/// the managed resources.
		/// </summary>
		/// <param name="disposing">True to release both managed and unmanaged resources; false to release
		/// only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
					components.Dispose();
				// Registered EventHandler
				dataSourceColumns.ItemChanged -= dataSourceColumns_ItemChanged;
				dataSourceColumns.ItemsChanged -= dataSourceColumns_ItemsChanged;

				dataSourceColumns.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Trigger handlers

		/// <summary>
		/// Dataset CachedColumnElement changed event handler.
		/// </summary>
		private void dataSourceColumns_ItemsChanged(object sender, EventArgs e)
		{
			sourceColumnsGrid.SuspendLayout();

			// Selection and error text live on grid rows that are about to be cleared. They are
			// captured by element and restored after the rows are rebuilt.
			Set<CachedColumnElement> selectedElements = new Set<CachedColumnElement>();
			Dictionary<CachedColumnElement, string> errors = new Dictionary<CachedColumnElement, string>();
			foreach (DataGridViewRow row in sourceColumnsGrid.Rows)
			{
				CachedColumnElement kElem = (CachedColumnElement) row.Tag;
				if (row.Selected)
					selectedElements.Add(kElem);
				if (!(string.IsNullOrEmpty(row.ErrorText)))
					errors.Add(kElem, row.ErrorText);
			}

			Dictionary<CachedDataSourceColumn, CachedColumnElement> map = new Dictionary<CachedDataSourceColumn, CachedColumnElement>();
			// Each element is keyed by its first source column, so an element keeps its edited
			// name and description through a rebuild. This assumes every element has at least one
			// column and no two elements share a first column. A duplicate would make Add throw.
			foreach (CachedColumnElement elem in elements)
			{
				map.Add(elem.ColumnsExpression.Columns[0], elem);
			}

			elements.Clear();
			// Unhook the handler while the rows are cleared and re-added, so it does not fire for
			// each intermediate state. It is run once by hand after the rebuild.
			sourceColumnsGrid.SelectionChanged -= sourceColumnsGrid_SelectionChanged;
			sourceColumnsGrid.Rows.Clear();

			foreach (CachedDataSourceColumn dsc in dataSourceColumns)
			{
				CachedColumnElement element = null;
				if (!(map.TryGetValue(dsc, out element)))
					element = new CachedColumnElement(Controller.Cache, dsc);

				elements.Add(element);
				int rowIndex = sourceColumnsGrid.Rows.Add(dsc.Icon, element.Name, dsc.Name, dsc.DataType, dsc.Path);
				DataGridViewRow newRow = sourceColumnsGrid.Rows[rowIndex];
				newRow.Tag = element;
				newRow.Selected = selectedElements.Contains(element);
				string sErr = null;
				if (errors.TryGetValue(element, out sErr))
					newRow.ErrorText = sErr;
			}

			sourceColumnsGrid.SelectionChanged += sourceColumnsGrid_SelectionChanged;
			sourceColumnsGrid_SelectionChanged(this, EventArgs.Empty);

			UpdateSourceColumnCountDependentEnabling();
			UpdateAddButtonEnabled();

			sourceColumnsGrid.ResumeLayout();
		}

		/// <summary>
		/// CachedDataSourceColumn changed event handler.
		/// </summary>
		private void dataSourceColumns_ItemChanged(object sender, EventArgs e)
		{
			// Row order is assumed to match the collection's order. Rows are only rebuilt in
			// ItemsChanged, which enumerates the same collection.
			int rowIndex = 0;
			foreach (CachedDataSourceColumn dsc in dataSourceColumns)
			{
				sourceColumnsGrid[imageColumn.Index, rowIndex].Value = dsc.Icon;
				sourceColumnsGrid[sourceNameColumn.Index, rowIndex].Value = dsc.Name;
				sourceColumnsGrid[dataTypeColumn.Index, rowIndex].Value = dsc.DataType;
				sourceColumnsGrid[pathColumn.Index, rowIndex].Value = dsc.Path;

				rowIndex++;
			}
		}

		/// <summary>
		/// Used by the collection to hook and unhook each column's events as it is added or
		/// removed.
		/// </summary>
		private static void RegisterTriggers(CachedDataSourceColumn c, EventHandler handler)
		{
			c.Refreshed += handler;
			c.PathChanged += handler;
		}

		private static void DeRegisterTriggers(CachedDataSourceColumn c, EventHandler handler)
		{
			c.Refreshed -= handler;
			c.PathChanged -= handler;
		}

		#endregion

		#region Overridden methods

		/// <summary>
		/// Called when panel is closing.
		/// </summary>
		protected override void OnPanelClosing(CancelEventArgs e)
		{
			// The prompt only comes up when the panel holds at least one element. Cancel, or Yes
			// followed by a failed or cancelled save, keeps the panel open.
			if (elements.Count > 0)
			{
				Controller.ActivateInfoPanel(this);

				DialogResult result = MessageBoxUtilities.ShowLocalizedWarning(this, MessageBoxButtons.YesNoCancel,
					MessageBoxDefaultButton.Button1, Elteno.Dxp.Forms.Properties.Resources.SaveChangesQuestion, DisplayName);
				if (result == DialogResult.Cancel)
					e.Cancel = true;
				else if (result == DialogResult.Yes)
					e.Cancel = !Save();
			}

			// The handler is removed even when closing is cancelled, and it is not re-added. A
			// panel that stays open after a cancelled close no longer refreshes its Add button on
			// node selection.
			Controller.SelectedNodesChanged -= model_SelectedNodeChanged;
		}

		#endregion Overridden methods

		#region Private implemetation part

		/// <summary>
		/// Update element count dependent controls.
		/// </summary>
		private void UpdateSourceColumnCountDependentEnabling()
		{
			bool hasElements = dataSourceColumns.Count > 0;

			saveAsButton.Enabled = hasElements;
			removeAllButton.Enabled = hasElements;
			// The panel counts as modified exactly when it holds source columns, even if nothing
			// was edited.
			IsModified = hasElements;
		}

		/// <summary>
		/// Set Controls enabling according to Selection state.
		/// </summary>
		private void sourceColumnsGrid_SelectionChanged(object sender, EventArgs e)
		{
			// A description can only be edited with a single selected row. The TextChanged handler
			// relies on this to read SelectedRows[0].
			descriptionTextBox.Enabled = sourceColumnsGrid.SelectedRows.Count == 1;
			if (descriptionTextBox.Enabled)
				descriptionTextBox.Text = ((CachedColumnElement)sourceColumnsGrid.SelectedRows[0].Tag).Description;

			removeColButton.Enabled = sourceColumnsGrid.SelectedRows.Count > 0;
		}

		/// <summary>
		/// Update 'Add' button availability when the window selection is changed.
		/// </summary>
		void model_SelectedNodeChanged(object sender, EventArgs e)
		{
			UpdateAddButtonEnabled();
		}

		/// <summary>
		/// Update the availability of the 'Add' button.
		/// </summary>
		private void UpdateAddButtonEnabled()
		{
			addColButton.Enabled = Controller.IsAtLeastOneColumnSelected(IsAcceptableColumn);
		}

		/// <summary>
		/// Test if the column is acceptable, i.e. can be dragged to this panel.
		/// </summary>
		private bool IsAcceptableColumn(CachedDataSourceColumn c)
		{
			// Columns already in the panel are rejected, so Add never brings in a duplicate source
			// column.
			return !(dataSourceColumns.Contains(c));
		}

		/// <summary>
		/// The behavior when addColButton clicked.
		/// </summary>
		private void addColButton_Click(object sender, EventArgs e)
		{
			// Automatically filtered to be columns.
			Add(Controller.GetSelectedColumns(IsAcceptableColumn));
		}

        /// <summary>
		/// Add a source column to this panel.
		/// </summary>
		private void Add(IEnumerable<CachedDataSourceColumn> columns)
		{
			dataSourceColumns.AddRange(columns);
		}

		/// <summary>
		/// The behavior when removeColButton clicked.
		/// </summary>
		private void removeColButton_Click(object sender, EventArgs e)
		{
			RemoveRows();
		}

		/// <summary>
		/// Removes selected rows from grid.
		/// </summary>
		private void RemoveRows()
		{
			Set<CachedDataSourceColumn> remove = new Set<CachedDataSourceColumn>();
			foreach (DataGridViewRow row in sourceColumnsGrid.SelectedRows)
			{
				remove.Add(((CachedColumnElement)row.Tag).ColumnsExpression.Columns[0]);
			}

			dataSourceColumns.RemoveAll(c => remove.Contains(c));
		}

		/// <summary>
		/// The behavior when saveAsButton clicked.
		/// </summary>
		private void saveAsButton_Click(object sender, System.EventArgs e)
		{
			if (Save())
				Close();
		}

		/// <summary>
		/// Save the column elements in this panel to a folder in the remote InformationModel.
		/// </summary>
		///
		/// <remarks>
		/// Show SaveMultipleElementsDialog to choose the folder and save the elements on this panel.
		/// If the folder already has an element with the same name, it will ask whether to replace the existing one.
		/// The save operation will be interrupted on unexpected errors.
		/// </remarks>
		///
		/// <returns>True if save succeeds.</returns>
		private bool Save()
		{
			// The dialog is disposed before the folder is used, so the folder is read while the
			// dialog still exists.
			DialogResult dr = DialogResult.None;
			CachedFolderElement folder = null;
			using (SaveMultipleElementsDialog dlg = new SaveMultipleElementsDialog(Controller))
			{
				dr = dlg.ShowDialog(this);
				folder = dlg.Folder;
			}

			if (dr == DialogResult.OK)
			{
				using (Controller.NotifyWork())
				{
					Set<CachedDataSourceColumn> successList = new Set<CachedDataSourceColumn>();

					int rowIndex = 0;
					bool exceptionOccurred = false;

					// Build map of items in folder
					Dictionary<string, CachedColumnElement> nameMap = new Dictionary<string, CachedColumnElement>();
					// Only column elements in the target folder can clash. Other item kinds with
					// the same name are not checked here and may surface as a save exception. A
					// folder holding two column elements with the same name would make Add throw.
					foreach (CachedItem elem in folder.Children)
					{
						CachedColumnElement kElem = elem as CachedColumnElement;
						if (kElem != null)
							nameMap.Add(kElem.Name, kElem);
					}

					// Save each element
					sourceColumnsGrid.SuspendLayout();
					// Rows are removed as they save, so rowIndex always points at the row of the
					// current element. It advances only when a row stays (a declined replace or a
					// shown error). For example, with three elements where the first saves and the
					// second fails, the second is still at row 0 after the first row's removal,
					// and it stays there with its error text.
					foreach (CachedColumnElement elem in elements)
					{
						try
						{
							CachedColumnElement existingNewParent = null;

							// Make sure there is no white-space padding in element name
							elem.SetName(InternalInformationModelManager.FixName(elem.Name.Trim()));

							// Check if the element already exists in the folder.
							if (nameMap.TryGetValue(elem.Name, out existingNewParent))
							{
								// Ask if we want to replace
								if (MessageBoxUtilities.ShowLocalizedQuestionYesNo(this, Properties.Resources.ReplaceQuestion, existingNewParent.Path) == DialogResult.Yes)
								{
									// Do the replace.
									elem.SaveAs(existingNewParent);
									// Record the source column rather than the element. The
									// removal at the end matches on columns.
									successList.Add(elem.ColumnsExpression.Columns[0]);

									// Remove row from grid
									sourceColumnsGrid.Rows.RemoveAt(rowIndex);
								}
								else
								{
									// Skip this entry if we didn't want to replace
									rowIndex++;
								}
							}
							else
							{
								// Save it in a new location.
								CachedModelElement newElement = null;
								elem.SaveTo(folder, out newElement);
								successList.Add(elem.ColumnsExpression.Columns[0]);

								// Remove row from grid
								sourceColumnsGrid.Rows.RemoveAt(rowIndex);
							}
						}
						catch (InformationModelException ex)
						{
							// Validation and name-clash faults mark the row and continue with the
							// next element.
							if (ex.FaultCode == InformationModelExceptionFaultCode.InformationModelItemInvalidDescription)
							{
								sourceColumnsGrid[elemNameColumn.Index, rowIndex].ErrorText = ex.BuildValidationMessage(Localization.Format(Properties.Resources.IsSaveFailure, elem.Name));
							}
							else if (ex.FaultCode == InformationModelExceptionFaultCode.ConflictingName)
							{
								StringBuilder msg = new StringBuilder(Localization.Format(Properties.Resources.IsSaveFailure, elem.Name));
								msg.AppendLine();
								msg.AppendLine();
								msg.AppendLine(Localization.Format(Properties.Resources.IsExConflictingNameError, elem.Name));
								sourceColumnsGrid[elemNameColumn.Index, rowIndex].ErrorText = msg.ToString();
							}
							else if (ex.FaultCode == InformationModelExceptionFaultCode.ClientOffline)
							{
								// Special case, connection lost, show this message.
								DesignerForm.ShowConnectionLostMessage(ex);
							}
							else
							{
								// General saving exception, show this message and stop.
								DesignerForm.ShowRecoverableExceptionMessage(ex, elem, true, Properties.Resources.IsSaveFailure, elem.Name);
								exceptionOccurred = true;
								// Any other fault stops the whole loop. Elements after this one
								// stay in the panel unsaved, and the "not all saved" message is
								// not shown, since the error dialog has already been shown.
								break;
							}
							rowIndex++;
						}
					}
					sourceColumnsGrid.ResumeLayout();

					// Remove items that have been saved from the dataset.
					dataSourceColumns.RemoveAll(e => successList.Contains(e));
					// True only when every element saved, which lets the caller close the panel.
					if (dataSourceColumns.Count == 0)
						return true;

					if (!exceptionOccurred)
					{
						// Show message if there are some items remaining
						MessageBoxUtilities.ShowLocalized(this, MessageBoxIcon.Exclamation, Elteno.Dxp.Forms.Properties.Resources.IsNotAllMultipleColumnsSaved);
					}
				}
			}
			return false;
		}

		/// <summary>
		/// The behavior when removeAllButton clicked.
		/// </summary>
		private void removeAllButton_Click(object sender, EventArgs e)
		{
			dataSourceColumns.Clear();
		}

		/// <summary>
		/// The behavior when descriptionTextBox changed.
		/// </summary>
		private void descriptionTextBox_TextChanged(object sender, EventArgs e)
		{
			((CachedColumnElement)sourceColumnsGrid.SelectedRows[0].Tag).Description = descriptionTextBox.Text;
		}

		/// <summary>
		/// Rename an element if its name is changed.
		/// </summary>
		private void sourceColumnsGrid_CellEndEdit(object sender, DataGridViewCellEventArgs e)
		{
			((CachedColumnElement)sourceColumnsGrid.Rows[e.RowIndex].Tag).SetName((string)sourceColumnsGrid[e.ColumnIndex, e.RowIndex].Value);
		}

		/// <summary>
		/// Handle press on the delete key.
		/// </summary>
		private void sourceColumnsGrid_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Delete)
				RemoveRows();
		}

		/// <summary>
		/// Special cell parsing and event is needed to make sure that
		/// the name is never empty since this can crash i.e. a the
		/// validating.
		/// </summary>
		private void sourceColumnsGrid_CellParsing(object sender, DataGridViewCellParsingEventArgs e)
		{
			// An empty or whitespace name is swapped for the element's current name, so SetName in
			// CellEndEdit never gets a blank value.
			if ((e.ColumnIndex == elemNameColumn.Index) && (String.IsNullOrEmpty(((string)e.Value).Trim())))
			{
				e.Value = ((CachedColumnElement)sourceColumnsGrid.Rows[e.RowIndex].Tag).Name;
				e.ParsingApplied = true;
			}
		}
		#endregion
	}
}
