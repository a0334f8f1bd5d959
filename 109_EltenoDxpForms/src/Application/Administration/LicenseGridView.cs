/*
 * Shows licenses and their functions as a collapsible, flattened tree in a virtual-mode
 * DataGridView. SetContent turns each license into a license row followed by its function rows.
 * SetUpInternalStructures then builds per-row index sets and parent/child maps keyed by row
 * position, which the grid event handlers consult for formatting, tooltips, collapsing and
 * painting. In editable mode, checkbox edits live only in enabledRows: HandleStateChange
 * propagates them between a license and its functions, and GetContent writes them back to the row
 * objects. SetEditable must precede the first SetContent; later SetContent calls on a read-only
 * grid refresh the rows in place.
 */
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Framework.License.Administration;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Application.Administration
{
	/// <summary>
	/// Internal UserControl showing licenses and their functions.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class LicenseGridView : UserControl
	{
		/// <summary>
		/// Inclusive range of row indices holding one license's function rows; a First of -1 marks
		/// a license without functions, for which RowIndices yields nothing. Example: a license at
		/// row 3 with 2 functions gets the span 4..5.
		/// </summary>
		private class ChildRowSpan
		{
			private readonly int First;
			private readonly int Last;

			public ChildRowSpan(int firstRowIndex, int lastRowIndex)
			{
				First = firstRowIndex;
				Last = lastRowIndex;
			}

			public IEnumerable<int> RowIndices
			{
				get
				{
					if (First == -1)
					{
						yield break;
					}

					for (int i = First; i <= Last; i++)
					{
						yield return i;
					}
				}
			}
		}

		/// <summary>
		/// Set at the end of the first SetContent; it makes SetEditable throw and routes later
		/// SetContent calls to RefreshContent.
		/// </summary>
		private bool loadedOnce;
		private bool editable;

		private LicenseAdministration licenseAdministration;
		private List<LicenseRowBase> licenseRows;
		private readonly Padding indentedCellPadding;
		/// <summary>
		/// Maps each tri-state value to the image shown in the read-only enabled column.
		/// </summary>
		private Dictionary<LicenseEnabled, Image> enabledToImage;

		/// <summary>
		/// Indexed by flattened row position: parentRows marks license rows, collapsedRows starts
		/// all true so every license starts collapsed, and readOnlyRows is only filled when
		/// editable.
		/// </summary>
		private IndexSet parentRows;
		private IndexSet collapsedRows;
		private IndexSet readOnlyRows;

		/// <summary>
		/// enabledRows holds the current state per row and receives checkbox pushes;
		/// enabledRowsInitial is the snapshot taken at setup that IsEdited compares against.
		/// </summary>
		private List<LicenseEnabled> enabledRows;
		private List<LicenseEnabled> enabledRowsInitial;
		/// <summary>
		/// Only filled in editable mode, where HandleStateChange uses them to move between a
		/// license row and its function rows.
		/// </summary>
		private Dictionary<int, ChildRowSpan> parentToChildren;
		private Dictionary<int, int> childToParent;

		private const int collapseIndex = 0;
		private const int nameIndex = 1;

		/// <summary>
		/// Matches the column order added in InitializeComponent: collapse, name, read-only image,
		/// read-write checkbox, inherited.
		/// </summary>
		private int enabledIndex = 2; // index for editable columns is increased to 3
		private const int inheritedIndex = 4;

		private IContainer components;
		private DataGridView dataGridView;
		private DataGridViewImageColumn collapseColumn;
		private DataGridViewTextBoxColumn nameColumn;
		private DataGridViewImageColumn enabledReadOnlyColumn;
		private DataGridViewCheckBoxColumn enabledReadWriteColumn;
		private DataGridViewTextBoxColumn inheritedColumn;

		/// <summary>
		/// Initializes a new instance of the <see cref="LicenseGridView"/> class.
		/// </summary>
		public LicenseGridView()
		{
			// Left padding of 25 pixels, applied to function rows' name and enabled cells to show
			// nesting under their license.
			indentedCellPadding = new Padding(25, 0, 0, 0);
			enabledToImage = new Dictionary<LicenseEnabled, Image>(3);
			enabledToImage.Add(LicenseEnabled.All, Resources.FunctionEnabled);
			enabledToImage.Add(LicenseEnabled.None, Resources.FunctionDisabled);
			enabledToImage.Add(LicenseEnabled.Some, Resources.FunctionPartlyDisabled);
			InitializeComponent();

			// The checkbox column has no DataPropertyName, so in virtual mode its values come from
			// CellValueNeeded and are stored through CellValuePushed instead of the bound row
			// objects.
			dataGridView.VirtualMode = true;
			dataGridView.AutoGenerateColumns = false;
		}

		/// <summary>
		/// True if the content has been edited
		/// </summary>
		public bool IsEdited
		{
			get
			{
				// Read-only grids, and grids without content yet, never report edits.
				if (!editable || enabledRows == null)
				{
					return false;
				}

				// Compares the two lists position by position; SetUpInternalStructures fills both
				// from the same rows, so they have equal length.
				int index = 0;

				foreach (LicenseEnabled value in enabledRows)
				{
					if (value != enabledRowsInitial[index++])
					{
						return true;
					}
				}

				return false;
			}
		}

		/// <summary>
		/// Set the control to be editable (read-write), otherwise it will be read-only.
		/// May only be called before SetContent().
		/// </summary>
		public void SetEditable()
		{
			if (loadedOnce)
			{
				throw new InvalidOperationException("SetEditable() may only be called before SetContent().");
			}

			editable = true;
		}

		/// <summary>
		/// Sets the content of the licenses grid. Should only be done once after instantiating.
		/// </summary>
		public void SetContent(LicenseAdministration licenseAdministration)
		{
			Robustness.ValidateArgumentNotNull("licenseAdministration", licenseAdministration);

			if (loadedOnce)
			{
				// A second call on a read-only grid replaces the row objects in place; on an
				// editable grid it throws.
				if (editable)
				{
					throw new InvalidOperationException("SetContent() may only be called several times if not editable.");
				}
				
				RefreshContent(licenseAdministration);
				return;
			}

			this.licenseAdministration = licenseAdministration;
			licenseRows = new List<LicenseRowBase>();

			foreach (CustomizedLicense license in this.licenseAdministration.CustomizedLicenses)
			{
				licenseRows.AddRange(Flatten(license));
			}
			
			// Must run before DataSource is assigned, because binding raises RowsAdded, whose
			// handler reads parentRows.
			SetUpInternalStructures();

			if (editable)
			{
				enabledReadOnlyColumn.Visible = false;
				enabledReadWriteColumn.Visible = true;
				// Switches to the checkbox column; typing it as LicenseEnabled with
				// True/False/Indeterminate mapped to All/None/Some makes CellValuePushed receive
				// LicenseEnabled values.
				enabledIndex = 3;

				var column = (DataGridViewCheckBoxColumn)dataGridView.Columns[enabledIndex];
				column.ValueType = typeof(LicenseEnabled);
				column.TrueValue = LicenseEnabled.All;
				column.FalseValue = LicenseEnabled.None;
				column.IndeterminateValue = LicenseEnabled.Some;

				// These four handlers serve only the editable checkbox column.
				dataGridView.CellValueNeeded += dataGridView_CellValueNeeded;
				dataGridView.CurrentCellDirtyStateChanged += dataGridView_CurrentCellDirtyStateChanged;
				dataGridView.CellValuePushed += dataGridView_CellValuePushed;
				dataGridView.CellPainting += dataGridView_CellPainting;
			}

			dataGridView.RowsAdded += dataGridView_RowsAdded;
			dataGridView.CellFormatting += dataGridView_CellFormatting;
			dataGridView.CellToolTipTextNeeded += dataGridView_CellToolTipTextNeeded;
			dataGridView.CellClick += dataGridView_CellClick;
			dataGridView.CellDoubleClick += dataGridView_CellClick;

			dataGridView.DataSource = licenseRows;
			loadedOnce = true;
		}

		/// <summary>
		/// Gets the licenses as last set using this class.
		/// </summary>
		public LicenseAdministration GetContent()
		{
			// Copies each edited state into its row's Enabled setter; for a license row that sets
			// the license enabled for All or Some. It needs a prior SetContent, since licenseRows
			// is built there.
			int index = 0;

			foreach (LicenseRowBase license in licenseRows)
			{
				license.Enabled = enabledRows[index++];
			}

			return licenseAdministration;
		}

		/// <summary>
		/// Sets up the internal structures based on the users license rows.
		/// </summary>
		private void SetUpInternalStructures()
		{
			var count = licenseRows.Count;

			// Refresh only happens on read-only grids, where the parent/child maps stay empty, so
			// only the enabled lists need clearing; parentRows is rewritten row by row.
			if (loadedOnce)
			{
				enabledRows.Clear();
				enabledRowsInitial.Clear();
			}
			else
			{
				parentRows = new IndexSet(count, false);
				collapsedRows = new IndexSet(count, true);
				readOnlyRows = new IndexSet(count, false);
				enabledRows = new List<LicenseEnabled>(count);
				enabledRowsInitial = new List<LicenseEnabled>(count);
				parentToChildren = new Dictionary<int, ChildRowSpan>(count);
				childToParent = new Dictionary<int, int>(count);
			}

			// Function rows always follow their license, so the last license row seen is the
			// parent of each following function row.
			int latestLicenseRow = 0;

			for (int i = 0; i < count; i++)
			{
				LicenseRowBase row = licenseRows[i];

				parentRows[i] = row.IsLicense;
				enabledRows.Add(row.Enabled);

				if (editable)
				{
					readOnlyRows[i] = row.IsReadOnlyOrInherited;

					if (row.IsLicense)
					{
						latestLicenseRow = i;

						if (row.FunctionCount > 0)
						{
							// Example: a license at row 0 with 3 functions gets span 1..3, and the
							// next license sits at row 4.
							parentToChildren.Add(i, new ChildRowSpan(i + 1, i + row.FunctionCount));
						}
						else
						{
							parentToChildren.Add(i, new ChildRowSpan(-1, -1));
						}
					}
					else
					{
						childToParent.Add(i, latestLicenseRow);
					}
				}
			}

			enabledRowsInitial.AddRange(enabledRows);
		}

		/// <summary>
		/// Resets the grid with new content
		/// </summary>
		private void RefreshContent(LicenseAdministration licenseAdministration)
		{
			try
			{
				// Overwrites rows by position; new content with more rows than the first load
				// makes the list indexer throw ArgumentOutOfRangeException, which propagates to
				// the caller.
				int index = 0;

				foreach (CustomizedLicense license in licenseAdministration.CustomizedLicenses)
				{
					licenseRows[index++] = new LicenseRow(license);

					foreach (LicensedFunctionAdministration function in license.Functions)
					{
						licenseRows[index++] = new LicenseFunctionRow(function);
					}
				}
			}
			catch (ArgumentOutOfRangeException)
			{
				throw;
			}

			SetUpInternalStructures();

			// Virtual cells are redrawn by invalidating the columns whose values may have changed,
			// then forcing an immediate paint.
			dataGridView.InvalidateColumn(enabledIndex);
			dataGridView.InvalidateColumn(inheritedIndex);
			dataGridView.Update();
		}

		/// <summary>
		/// Flattens the structure of a license and its funtions.
		/// </summary>
		private static IEnumerable<LicenseRowBase> Flatten(CustomizedLicense license)
		{
			// Yields the license row first and then its functions in order, the layout that
			// SetUpInternalStructures and ChildRowSpan depend on.
			yield return new LicenseRow(license);

			foreach (LicensedFunctionAdministration function in license.Functions)
			{
				yield return new LicenseFunctionRow(function);
			}
		}

		/// <summary>
		/// Drops references to the grid and all per-row state; it does nothing if content was never
		/// loaded.
		/// </summary>
		private void ClearInternalStructures()
		{
			if (loadedOnce)
			{
				dataGridView = null;
				licenseRows.Clear();
				licenseRows = null;
				licenseAdministration = null;
				enabledToImage.Clear();
				enabledToImage = null;
				parentRows.Clear();
				parentRows = null;
				collapsedRows.Clear();
				collapsedRows = null;
				readOnlyRows.Clear();
				readOnlyRows = null;
				enabledRows.Clear();
				enabledRows = null;
				enabledRowsInitial.Clear();
				enabledRowsInitial = null;
				parentToChildren.Clear();
				parentToChildren = null;
				childToParent.Clear();
				childToParent = null;
			}
		}

		/// <summary>
		/// Indents and hides the function rows as they are added.
		/// </summary>
		private void dataGridView_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
		{
			DataGridViewRowCollection rows = dataGridView.Rows;

			// Covers the newly added rows e.RowIndex through e.RowIndex + e.RowCount - 1.
			for (int i = e.RowIndex; i < e.RowCount + e.RowIndex; i++)
			{
				// Function rows are indented and hidden, matching collapsedRows, which starts true
				// for every license.
				if (!parentRows[i])
				{
					DataGridViewRow row = rows[i];
					DataGridViewCell nameCell = row.Cells[nameIndex];
					DataGridViewCell enabledCell = row.Cells[enabledIndex];

					nameCell.Style.Padding = indentedCellPadding;
					enabledCell.Style.Padding = indentedCellPadding;
					row.Visible = false;
				}
			}
		}

		/// <summary>
		/// Sets the tree images and, when read-only, the enabled images.
		/// </summary>
		private void dataGridView_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
		{
			if (e.RowIndex < 0 || e.ColumnIndex < 0)
			{
				return;
			}

			if (e.ColumnIndex == 0) //Tree
			{
				// Clearing NullValue keeps the tree cell of function rows blank instead of showing
				// the column's default image.
				e.CellStyle.NullValue = null;

				if (parentRows[e.RowIndex])
				{
					// A collapsed license shows Plus, an expanded one Minus.
					e.Value = collapsedRows[e.RowIndex] ? Resources.Plus : Resources.Minus;
					return;
				}
			}
			else if (e.ColumnIndex == enabledIndex && !editable)
			{
				// In read-only mode, the image for the row's tri-state replaces the cell value.
				e.Value = enabledToImage[enabledRows[e.RowIndex]];
			}
		}
		
		/// <summary>
		/// Setting tooltip for row name cells.
		/// </summary>
		private void dataGridView_CellToolTipTextNeeded(object sender, DataGridViewCellToolTipTextNeededEventArgs e)
		{
			if (e.RowIndex < 0 || e.ColumnIndex < 0)
			{
				return;
			}

			// DataBoundItem is the LicenseRowBase bound from licenseRows.
			LicenseRowBase row = dataGridView.Rows[e.RowIndex].DataBoundItem as LicenseRowBase;

			if (row != null)
			{
				if (e.ColumnIndex == nameIndex)
				{
					e.ToolTipText = row.Description;
				}
				else if (e.ColumnIndex == inheritedIndex)
				{
					e.ToolTipText = row.InheritedFrom;
				}
			}
		}

		private void dataGridView_CellClick(object sender, DataGridViewCellEventArgs e)
		{
			// Only clicks in the tree column toggle; double-clicks go through the same handler.
			if (e.RowIndex >= 0 && e.ColumnIndex == collapseIndex)
			{
				DoCollapseExpand(e.RowIndex);
			}
		}

		/// <summary>
		/// Paints all enabled cells in case they are read-only (i.e. inherited) and the grid is editable.
		/// </summary>
		private void dataGridView_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
		{
			if (e.ColumnIndex == enabledIndex && editable && e.RowIndex >= 0)
			{
				if (readOnlyRows[e.RowIndex])
				{
					// For locked rows, the background and border are painted without the normal
					// checkbox content, then a disabled checkbox is drawn at the cell's content
					// bounds and the default painting is suppressed.
					DataGridViewPaintParts parts = e.PaintParts & ~DataGridViewPaintParts.ContentBackground & ~DataGridViewPaintParts.ContentForeground;
					e.Paint(e.ClipBounds, parts);

					Rectangle rect = dataGridView[e.ColumnIndex, e.RowIndex].GetContentBounds(e.RowIndex);
					Rectangle pos = new Rectangle(e.CellBounds.X + rect.X, e.CellBounds.Y + rect.Y, rect.Width, rect.Height);
					if (e.RowIndex == dataGridView.FirstDisplayedScrollingRowIndex)
					{
						pos.X -= 1;
					}
					
					CheckBoxState state;
					// e.Value here is the LicenseEnabled value supplied by CellValueNeeded.
					LicenseEnabled enabled = (LicenseEnabled)e.Value;

					if (enabled == LicenseEnabled.All)
					{
						state = CheckBoxState.CheckedDisabled;
					}
					else if (enabled == LicenseEnabled.Some)
					{
						state = CheckBoxState.MixedDisabled;
					}
					else
					{
						state = CheckBoxState.UncheckedDisabled;
					}

					CheckBoxRenderer.DrawCheckBox(e.Graphics, pos.Location, state);

					e.Handled = true;
				}
			}
		}

		private void dataGridView_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
		{
			if (e.ColumnIndex == enabledIndex)
			{
				// The cell converts this value to a checkbox state through the TrueValue,
				// FalseValue and IndeterminateValue set in SetContent.
				e.Value = enabledRows[e.RowIndex];
			}
		}

		private void dataGridView_CurrentCellDirtyStateChanged(object sender, EventArgs e)
		{
			if (dataGridView.CurrentCell.ColumnIndex == enabledIndex)
			{
				// Commits the checkbox at once on click, so CellValuePushed fires without the user
				// leaving the cell.
				dataGridView.EndEdit(DataGridViewDataErrorContexts.Commit);
			}
		}

		private void dataGridView_CellValuePushed(object sender, DataGridViewCellValueEventArgs e)
		{
			if (e.ColumnIndex == enabledIndex)
			{
				int rowIndex = e.RowIndex;

				// Pushes to locked rows are dropped, so enabledRows keeps the old value and the
				// cell shows it again.
				if (readOnlyRows[rowIndex])
				{
					return;
				}

				LicenseEnabled enabled = (LicenseEnabled)e.Value;

				// Unchecking a row that carries a confirmation message asks first; Cancel leaves
				// the state unchanged. License rows return null here, so they never ask.
				if (enabled == LicenseEnabled.None)
				{
					string message = licenseRows[rowIndex].ConfirmationMessage;
					
					if (message != null)
					{
						if (MessageBoxUtilities.ShowLocalizedQuestionOkCancel(this, message) == DialogResult.Cancel)
						{
							return;
						}
					}
				}

				// Toggle some variable "don't care" to "don't"
				if (enabled == LicenseEnabled.Some)
				{
					// A click therefore never stores Some; Some only arises as a license's
					// composite of its functions.
					enabledRows[rowIndex] = LicenseEnabled.None;
				}
				else
				{
					enabledRows[rowIndex] = enabled;
				}

				HandleStateChange(rowIndex);
			}
		}

		private void DoCollapseExpand(int rowIndex)
		{
			// Function rows are ignored; a collapsed license (true) has its functions shown, then
			// the flag flips.
			if (parentRows[rowIndex])
			{
				SetSubItemsVisible(rowIndex, collapsedRows[rowIndex]);
				collapsedRows[rowIndex] = !collapsedRows[rowIndex];
			}
		}

		/// <summary>
		/// Sets the visibility of all sub items to a top level row.
		/// </summary>
		private void SetSubItemsVisible(int topLevelRow, bool visibleValue)
		{
			DataGridViewRowCollection rows = dataGridView.Rows;

			// Stops at the next license row or at the last row.
			for (int i = topLevelRow + 1; i < licenseRows.Count; i++)
			{
				if (parentRows[i])
				{
					break; // reached the next license.
				}

				rows[i].Visible = visibleValue;
			}
		}

		/// <summary>
		/// Handles the consequences of a changed state.
		/// </summary>
		private void HandleStateChange(int changedRow)
		{
			// A license change is pushed to its functions, skipping those whose IsReadOnly is true
			// and, when clearing, those needing confirmation. The license is then recomputed from
			// its functions. Example: unchecking a license with 3 functions, one with a message,
			// leaves that one All, so the license shows Some.
			if (parentRows[changedRow])
			{
				LicenseEnabled compositeState = enabledRows[changedRow];

				foreach (int rowIndex in parentToChildren[changedRow].RowIndices)
				{
					if (licenseRows[rowIndex].IsReadOnly)
						continue;

					if (compositeState == LicenseEnabled.None && licenseRows[rowIndex].ConfirmationMessage != null)
						continue;

					enabledRows[rowIndex] = compositeState;
					dataGridView.UpdateCellValue(enabledIndex, rowIndex);
				}

				enabledRows[changedRow] = GetCompositeState(parentToChildren[changedRow]);
				dataGridView.UpdateCellValue(enabledIndex, changedRow);
			}
			else
			{
				// A function change only recomputes and redraws its parent license.
				enabledRows[childToParent[changedRow]] = GetCompositeState(parentToChildren[childToParent[changedRow]]);
				dataGridView.UpdateCellValue(enabledIndex, childToParent[changedRow]);
			}
		}

		/// <summary>
		/// If no child is enabled, returns None; if all are enabled, returns All; otherwise Some.
		/// </summary>
		private LicenseEnabled GetCompositeState(ChildRowSpan childRowSpan)
		{
			// A license without functions has an empty span, so checking it snaps back to None.
			if (IsEmpty(childRowSpan))
			{
				return LicenseEnabled.None;
			}

			if (IsFull(childRowSpan))
			{
				return LicenseEnabled.All;
			}

			return LicenseEnabled.Some;
		}

		/// <summary>
		/// True when no function in the span is enabled; an empty span counts as empty.
		/// </summary>
		private bool IsEmpty(ChildRowSpan childRowSpan)
		{
			bool result = true;

			foreach (int rowIndex in childRowSpan.RowIndices)
			{
				if (ThreeToTwo(enabledRows[rowIndex]))
				{
					result = false;
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// True when every function in the span is enabled, with Some counting as enabled.
		/// </summary>
		private bool IsFull(ChildRowSpan childRowSpan)
		{
			bool result = true;

			foreach (int rowIndex in childRowSpan.RowIndices)
			{
				if (!ThreeToTwo(enabledRows[rowIndex]))
				{
					result = false;
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// Collapses the tri-state to a flag: All and Some are true, only None is false.
		/// </summary>
		private static bool ThreeToTwo(object value)
		{
			return (LicenseEnabled)value != LicenseEnabled.None;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Drops the per-row state and the grid reference before the designer components
				// are disposed.
				ClearInternalStructures();

				if (components != null)
				{
					components.Dispose();
				}
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// The column order added here fixes the collapseIndex, nameIndex, enabledIndex and
		/// inheritedIndex values used throughout the control.
		/// </summary>
		private void InitializeComponent()
		{
			DataGridViewCellStyle defaultCellStyle = new DataGridViewCellStyle();
			DataGridViewCellStyle collapseCellStyle = new DataGridViewCellStyle();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(LicenseGridView));
			DataGridViewCellStyle nameCellStyle = new DataGridViewCellStyle();
			DataGridViewCellStyle enabledReadOnlyCellStyle = new DataGridViewCellStyle();
			DataGridViewCellStyle enabledReadWriteCellStyle = new DataGridViewCellStyle();
			DataGridViewCellStyle inheritedCellStyle = new DataGridViewCellStyle();
			dataGridView = new DataGridView();
			collapseColumn = new DataGridViewImageColumn();
			nameColumn = new DataGridViewTextBoxColumn();
			enabledReadOnlyColumn = new DataGridViewImageColumn();
			enabledReadWriteColumn = new DataGridViewCheckBoxColumn();
			inheritedColumn = new DataGridViewTextBoxColumn();
			((ISupportInitialize)dataGridView).BeginInit();
			SuspendLayout();
			//
			// dataGridView
			//
			dataGridView.AllowUserToAddRows = false;
			dataGridView.AllowUserToDeleteRows = false;
			dataGridView.AllowUserToResizeRows = false;
			dataGridView.BorderStyle = BorderStyle.None;
			dataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			dataGridView.Columns.AddRange(new DataGridViewColumn[] { collapseColumn, nameColumn, enabledReadOnlyColumn, enabledReadWriteColumn, inheritedColumn });
			defaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
			defaultCellStyle.BackColor = SystemColors.Window;
			defaultCellStyle.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
			defaultCellStyle.ForeColor = SystemColors.ControlText;
			defaultCellStyle.SelectionBackColor = SystemColors.Window;
			defaultCellStyle.SelectionForeColor = SystemColors.ControlText;
			defaultCellStyle.WrapMode = DataGridViewTriState.False;
			dataGridView.DefaultCellStyle = defaultCellStyle;
			resources.ApplyResources(dataGridView, "dataGridView");
			dataGridView.MultiSelect = false;
			dataGridView.Name = "dataGridView";
			dataGridView.RowHeadersVisible = false;
			dataGridView.ShowEditingIcon = false;
			dataGridView.StandardTab = true;
			//
			// collapseColumn
			//
			collapseColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
			collapseCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
			collapseCellStyle.NullValue = "System.Drawing.Bitmap";
			collapseColumn.DefaultCellStyle = collapseCellStyle;
			resources.ApplyResources(collapseColumn, "collapseColumn");
			collapseColumn.Name = "collapseColumn";
			collapseColumn.ReadOnly = true;
			//
			// nameColumn
			//
			nameColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			nameColumn.DataPropertyName = "Name";
			nameCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
			nameColumn.DefaultCellStyle = nameCellStyle;
			nameColumn.FillWeight = 50f;
			resources.ApplyResources(nameColumn, "nameColumn");
			nameColumn.Name = "nameColumn";
			nameColumn.ReadOnly = true;
			//
			// enabledReadOnlyColumn
			//
			enabledReadOnlyColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
			enabledReadOnlyCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
			enabledReadOnlyCellStyle.NullValue = resources.GetObject("dataGridViewCellStyle3.NullValue");
			enabledReadOnlyColumn.DefaultCellStyle = enabledReadOnlyCellStyle;
			enabledReadOnlyColumn.FillWeight = 8.5f;
			resources.ApplyResources(enabledReadOnlyColumn, "enabledReadOnlyColumn");
			enabledReadOnlyColumn.Name = "enabledReadOnlyColumn";
			enabledReadOnlyColumn.ReadOnly = true;
			//
			// enabledReadWriteColumn
			//
			enabledReadWriteColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
			enabledReadWriteCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
			enabledReadWriteCellStyle.NullValue = CheckState.Indeterminate;
			enabledReadWriteColumn.DefaultCellStyle = enabledReadWriteCellStyle;
			enabledReadWriteColumn.FillWeight = 8.5f;
			resources.ApplyResources(enabledReadWriteColumn, "enabledReadWriteColumn");
			enabledReadWriteColumn.Name = "enabledReadWriteColumn";
			enabledReadWriteColumn.ThreeState = true;
			//
			// inheritedColumn
			//
			inheritedColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			inheritedColumn.DataPropertyName = "InheritedFrom";
			inheritedCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
			inheritedColumn.DefaultCellStyle = inheritedCellStyle;
			inheritedColumn.FillWeight = 50f;
			resources.ApplyResources(inheritedColumn, "inheritedColumn");
			inheritedColumn.Name = "inheritedColumn";
			inheritedColumn.ReadOnly = true;
			//
			// LicenseGridView
			//
			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(dataGridView);
			Name = "LicenseGridView";
			((ISupportInitialize)dataGridView).EndInit();
			ResumeLayout(false);
		}
	}
}
