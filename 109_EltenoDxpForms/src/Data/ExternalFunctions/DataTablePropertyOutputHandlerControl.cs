/*
 * Lets the user map a data function output to a table property on a chosen data table. The
 * constructor lays out a table combo box and a property list, keeps the property name of an
 * existing table property output, fills the combo box with the document's non-external tables
 * (preferring the active one), and lists the document's table properties. Changes of table or
 * property update the stored names and call NotifyChange.
 * TryCreateOrReplaceDataFunctionOutputMapping then writes a table property output for the selected
 * table and the stored property name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.ExternalFunctions
{
	/// <summary>
	/// Output handler that writes the result of a data function into a property of a data table:
	/// the user picks the table and the property.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DataTablePropertyOutputHandlerControl : BaseOutputHandlerControl
	{
		/// <summary>
		/// Gives access to the document whose tables and properties fill both lists. A null
		/// Document leaves both lists empty.
		/// </summary>
		private readonly Elteno.Dxp.Application.AnalysisApplication context;
		private readonly Label dataTableLabel = new Label();
		private readonly ComboBox dataTableComboBox = new ComboBox();
		private readonly Label propertyLabel = new Label();
		private readonly AddSimplePropertyListControl simplePropertyListControl = new AddSimplePropertyListControl();
		/// <summary>
		/// Name of the target property. It is seeded from an existing output or set from the list,
		/// and an empty list selection never resets it.
		/// </summary>
		private string propertyName;
		/// <summary>
		/// Name of the selected table, kept only to tell real table changes apart from repeated
		/// selection events.
		/// </summary>
		private string dataTableName;

		/// <summary>
		/// Creates the control; an earlier table property output of the parameter is shown.
		/// </summary>
		internal DataTablePropertyOutputHandlerControl(Elteno.Dxp.Application.AnalysisApplication context, OutputParameter outputResult, DataFunctionOutput dataFunctionOutput, DataFunctionActionLogContext logContext)
			: base(DataFunctionOutputType.None, outputResult, logContext)
		{
			this.context = context;
			dataTableLabel.Text = "Data table:";
			dataTableLabel.Location = new Point(0, 0);
			dataTableLabel.AutoSize = true;
			dataTableComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			dataTableComboBox.DisplayMember = "Name";
			dataTableComboBox.Location = new Point(0, 18);
			dataTableComboBox.Size = new Size(209, 21);
			dataTableComboBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			propertyLabel.Text = "Property:";
			propertyLabel.Location = new Point(0, 46);
			propertyLabel.AutoSize = true;
			simplePropertyListControl.Location = new Point(0, 64);
			simplePropertyListControl.MinimumSize = new Size(182, 116);
			simplePropertyListControl.Size = new Size(209, 153);
			simplePropertyListControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			MinimumSize = new Size(209, 217);
			Controls.AddRange(new Control[] { dataTableLabel, dataTableComboBox, propertyLabel, simplePropertyListControl });

			// Only a PropertyOutput of class Table seeds the property name. Any other output
			// leaves it null, so no property is preselected.
			var propertyOutput = dataFunctionOutput as PropertyOutput;
			if (propertyOutput != null && propertyOutput.PropertyClass == DataPropertyClass.Table)
			{
				this.propertyName = propertyOutput.PropertyName;
			}

			// Both lists are filled before the change handlers are attached, so the initial
			// selections do not call NotifyChange.
			PopulateDataTableComboBox();
			if (context.Document != null)
			{
				List<DataProperty> propertyList = GetAvailableProperties(context.Document.Data.Properties, DataPropertyClass.Table);
				simplePropertyListControl.Initialize(propertyList, this.propertyName);
			}

			dataTableComboBox.SelectedIndexChanged += DataTableComboBoxSelectedIndexChanged;
			simplePropertyListControl.SelectedPropertyChanged += SimplePropertyListControlSelectedPropertyChanged;
		}

		/// <summary>
		/// Returns false and writes nothing when no table is selected or no property name is known.
		/// </summary>
		internal override bool TryCreateOrReplaceDataFunctionOutputMapping(DataFunctionOutputCollection outputCollection)
		{
			// On success the mapping for OutputParameter is set or replaced in the collection and
			// true is returned.
			var table = dataTableComboBox.SelectedItem as DataTable;
			if (table == null || string.IsNullOrEmpty(this.propertyName))
			{
				return false;
			}

			outputCollection.SetPropertyOutput(OutputParameter, PropertyOutputBuilder.CreateDataTablePropertyOutput(this.propertyName, table), this.LogContext);
			return true;
		}

		internal override void DisableUI()
		{
			dataTableComboBox.Enabled = false;
			dataTableLabel.Enabled = false;
			propertyLabel.Enabled = false;
			simplePropertyListControl.DisableUI();
		}

		private void PopulateDataTableComboBox()
		{
			dataTableComboBox.Items.Clear();
			if (context.Document == null)
			{
				return;
			}

			// External tables are excluded from the target list.
			foreach (DataTable dataTable in context.Document.Data.Tables.Where(t => !t.IsExternal))
			{
				dataTableComboBox.Items.Add(dataTable);
			}

			if (dataTableComboBox.Items.Count > 0)
			{
				// The active table is preselected only if it is in the list, so an external active
				// table falls back to the first entry.
				DataTable active = context.Document.ActiveDataTableReference;
				if (active != null && dataTableComboBox.Items.Contains(active))
				{
					dataTableComboBox.SelectedItem = active;
				}
				else
				{
					dataTableComboBox.SelectedIndex = 0;
				}

				// Records the first table's name, so a later change event for that same table is
				// not reported as a change.
				this.dataTableName = ((DataTable)dataTableComboBox.SelectedItem).Name;
			}
		}

		private void DataTableComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			var dataTable = dataTableComboBox.SelectedItem as DataTable;
			// For example, with dataTableName "A", selecting "A" again does nothing, while
			// selecting "B" stores "B" and notifies once.
			if (dataTable != null && dataTable.Name != this.dataTableName)
			{
				this.dataTableName = dataTable.Name;
				this.NotifyChange();
			}
		}

		private void SimplePropertyListControlSelectedPropertyChanged(object sender, EventArgs e)
		{
			string selectedName = simplePropertyListControl.SelectedPropertyName;
			// An empty selection is ignored, so the previous property name stays in effect.
			if (!string.IsNullOrEmpty(selectedName))
			{
				this.propertyName = selectedName;
				this.NotifyChange();
			}
		}
	}
}
