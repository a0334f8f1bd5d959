/*
 * Lets the user pick a non-external data table and whether earlier rows are replaced, and turns
 * that into a rows output mapping for one output parameter. The constructor loads state from an
 * existing output while both change handlers are detached, so only user edits raise NotifyChange.
 * The stored table name carries the chosen table across rebuilds of the list.
 * TryCreateOrReplaceDataFunctionOutputMapping reads the combo box and check box when the mapping
 * is written.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.ExternalFunctions
{
	/// <summary>
	/// A control for setting up outputs whose rows are added to a selected data table, optionally replacing the previous rows.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class RowsOutputHandlerControl : BaseOutputHandlerControl
	{
		private readonly AnalysisApplication context;
		private string dataTableName;

		private IContainer components;
		private ComboBox DataTableComboBox;
		private Label label1;
		private CheckBox ReplaceRowsCheckBox;

		/// <summary>
		/// Initializes a new instance of the <see cref="RowsOutputHandlerControl"/> class.
		/// </summary>
		internal RowsOutputHandlerControl(AnalysisApplication context, OutputParameter outputResult, DataFunctionOutput dataFunctionOutput, DataFunctionActionLogContext logContext)
			: base(DataFunctionOutputType.Rows, outputResult, logContext)
		{
			InitializeComponent();
			this.context = context;

			// The designer code already subscribed both handlers, so they are removed while
			// InitControl sets the check box and selection, and re-added afterwards.
			ReplaceRowsCheckBox.CheckedChanged -= ReplaceRowsCheckBoxCheckedChanged;
			DataTableComboBox.SelectedIndexChanged -= DataTableComboBoxSelectedIndexChanged;
			InitControl(dataFunctionOutput);
			ReplaceRowsCheckBox.CheckedChanged += ReplaceRowsCheckBoxCheckedChanged;
			DataTableComboBox.SelectedIndexChanged += DataTableComboBoxSelectedIndexChanged;
		}

		private RowsOutputHandlerControl()
		{
			InitializeComponent();
		}

		internal override bool TryCreateOrReplaceDataFunctionOutputMapping(DataFunctionOutputCollection outputCollection)
		{
			// Null when there is no document or no non-external table; the collection is then left
			// untouched and false is returned.
			var dataTable = (DataTable)DataTableComboBox.SelectedItem;
			if (dataTable == null)
			{
				return false;
			}
			var builder = new RowsOutputBuilder(dataTable) { ReplaceRowsWhenUpdating = ReplaceRowsCheckBox.Checked };
			DataFunctionOutput outputResult;
			if (outputCollection.TryGetValue(OutputParameter, out outputResult))
			{
				var existingOutput = outputResult as RowsOutput;
				// An equal mapping is kept without calling SetRowsOutput. It must be a RowsOutput
				// with the same replace flag and must hold the same table and input objects by
				// reference; any difference replaces it.
				if (existingOutput != null && existingOutput.ReplaceRowsWhenUpdating == builder.ReplaceRowsWhenUpdating && ReferenceEquals(existingOutput.InputToAdaptSelectionFrom, builder.InputToAdaptSelectionsFrom) && ReferenceEquals(existingOutput.DataTableReference, dataTable))
				{
					return true;
				}
			}
			outputCollection.SetRowsOutput(OutputParameter, builder, LogContext);
			return true;
		}

		private void InitControl(DataFunctionOutput dataFunctionOutput)
		{
			// For a null or non-rows output the name stays unset and the check box keeps its
			// designer default of checked.
			RowsOutput rowsOutput = dataFunctionOutput as RowsOutput;
			if (rowsOutput != null)
			{
				DataTable dataTableReference = rowsOutput.DataTableReference;
				dataTableName = (dataTableReference == null) ? "" : dataTableReference.Name;
				ReplaceRowsCheckBox.Checked = rowsOutput.ReplaceRowsWhenUpdating;
			}
			PopulateDataTableComboBox();
		}

		private void PopulateDataTableComboBox()
		{
			// With no document the list stays empty, so a later mapping attempt returns false.
			if (context.Document == null) return;
			DataTableComboBox.BeginUpdate();
			DataTableComboBox.Items.Clear();
			IEnumerable<DataTable> sortedTables = context.Document.Data.Tables.Where(t => !t.IsExternal);
			foreach (DataTable table in sortedTables)
			{
				DataTableComboBox.Items.Add(table);
				// Tables are matched by name; if several share a name, the last one stays
				// selected.
				if (dataTableName == table.Name)
				{
					DataTableComboBox.SelectedItem = table;
				}
			}
			// Fallback order is stored name, then the active table if it is listed, then the first
			// item. For example, with tables A and B, no stored match and B active, B is selected.
			if (DataTableComboBox.Items.Count > 0 && DataTableComboBox.SelectedIndex == -1)
			{
				var activeDataTable = context.Document.ActiveDataTableReference;
				if (activeDataTable != null && DataTableComboBox.Items.Contains(activeDataTable))
				{
					DataTableComboBox.SelectedItem = activeDataTable;
				}
				else
				{
					DataTableComboBox.SelectedIndex = 0;
				}
			}
			DataTableComboBox.EndUpdate();
		}

		private void DataTableComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			var selected = (DataTable)DataTableComboBox.SelectedItem;
			if (selected != null)
			{
				// Keeping the name lets a later repopulation restore this choice.
				dataTableName = selected.Name;
				NotifyChange();
			}
		}

		private void ReplaceRowsCheckBoxCheckedChanged(object sender, EventArgs e)
		{
			NotifyChange();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			var resources = new ComponentResourceManager(typeof(RowsOutputHandlerControl));
			DataTableComboBox = new ComboBox();
			label1 = new Label();
			ReplaceRowsCheckBox = new CheckBox();
			SuspendLayout();
			// 
			// DataTableComboBox
			// 
			resources.ApplyResources(DataTableComboBox, "DataTableComboBox");
			DataTableComboBox.DisplayMember = "Name";
			DataTableComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			DataTableComboBox.FormattingEnabled = true;
			DataTableComboBox.Name = "DataTableComboBox";
			DataTableComboBox.SelectedIndexChanged += DataTableComboBoxSelectedIndexChanged;
			// 
			// label1
			// 
			resources.ApplyResources(label1, "label1");
			label1.Name = "label1";
			// 
			// ReplaceRowsCheckBox
			// 
			resources.ApplyResources(ReplaceRowsCheckBox, "ReplaceRowsCheckBox");
			ReplaceRowsCheckBox.Checked = true;
			ReplaceRowsCheckBox.CheckState = CheckState.Checked;
			ReplaceRowsCheckBox.Name = "ReplaceRowsCheckBox";
			ReplaceRowsCheckBox.UseVisualStyleBackColor = true;
			ReplaceRowsCheckBox.CheckedChanged += ReplaceRowsCheckBoxCheckedChanged;
			// 
			// RowsOutputHandlerControl
			// 
			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(ReplaceRowsCheckBox);
			Controls.Add(DataTableComboBox);
			Controls.Add(label1);
			MinimumSize = new Size(180, 77);
			Name = "RowsOutputHandlerControl";
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
