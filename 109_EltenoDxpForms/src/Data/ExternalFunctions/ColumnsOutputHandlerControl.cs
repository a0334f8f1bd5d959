/*
 * Configures where a data function's columns output goes: the target table, whether existing
 * columns are replaced, and which input's row selections, if any, are adapted. The constructor
 * detaches the three change handlers while it restores state from the existing output, so setup
 * raises no NotifyChange, and reattaches them at the end. UpdateSelection runs once at
 * construction and again whenever the data function's input items change.
 * TryCreateOrReplaceDataFunctionOutputMapping turns the current control values into a
 * ColumnsOutputBuilder and writes it into the output collection.
 */
using System;
using System.Linq;
using Elteno.Dxp.Application;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.ExternalFunctions
{
	[DoNotUseOutsideAssembly]
	internal partial class ColumnsOutputHandlerControl : BaseOutputHandlerControl
	{
		readonly AnalysisApplication context;
		readonly OutputParameter outputParameter;
		readonly DataFunction dataFunction;
		/// <summary>
		/// Holds the trigger that reruns UpdateSelection when the inputs change.
		/// </summary>
		readonly ExternalEventManager externalEventManager;

		/// <summary>
		/// Name of the chosen table; changes are reported only when this name differs.
		/// </summary>
		string dataTableName;
		/// <summary>
		/// True while UpdateSelection rebuilds the selection combo, so the index changes that the
		/// rebuild causes are not reported.
		/// </summary>
		bool updating;

		#region Constructors

		internal ColumnsOutputHandlerControl(AnalysisApplication context, OutputParameter outputResult, DataFunction dataFunction, DataFunctionOutput dataFunctionOutput, DataFunctionActionLogContext logContext)
			: base(DataFunctionOutputType.Columns, outputResult, logContext)
		{
			InitializeComponent();
			this.context = context;
			this.dataFunction = dataFunction;
			outputParameter = outputResult;
			// InitializeComponent leaves components null, and the event manager below needs a
			// container; Dispose disposes that container.
			if (components == null)
			{
				components = new System.ComponentModel.Container();
			}

			DataTableComboBox.SelectedIndexChanged -= DataTableComboBoxSelectedIndexChanged;
			ReplaceColumnsCheckBox.CheckedChanged -= ReplaceColumnsCheckBoxCheckedChanged;
			SelectionComboBox.SelectedIndexChanged -= SelectionComboBoxSelectedIndexChanged;

			externalEventManager = new ExternalEventManager(components);
			dataTableName = string.Empty;
			if (this.dataFunction != null)
			{
				// Inputs with selections can change after construction, so the selection list is
				// rebuilt on each change of the inputs' items.
				externalEventManager.AddEventHandler(UpdateSelection, Trigger.CreatePropertyTrigger(this.dataFunction.Inputs, DataFunctionInputCollection.PropertyNames.Items));
				UpdateSelection();
			}

			InitControl(dataFunctionOutput);

			DataTableComboBox.SelectedIndexChanged += DataTableComboBoxSelectedIndexChanged;
			ReplaceColumnsCheckBox.CheckedChanged += ReplaceColumnsCheckBoxCheckedChanged;
			SelectionComboBox.SelectedIndexChanged += SelectionComboBoxSelectedIndexChanged;
		}

		ColumnsOutputHandlerControl()
		{
			InitializeComponent();
		}

		#endregion

		/// <summary>
		/// Looked up on every access, so it reflects the outputs collection as it is now.
		/// </summary>
		DataFunctionOutput DataFunctionOutput
		{
			get
			{
				DataFunctionOutput dataFunctionOutput;
				dataFunction.Outputs.TryGetValue(outputParameter, out dataFunctionOutput);
				return dataFunctionOutput;
			}
		}

		internal override bool TryCreateOrReplaceDataFunctionOutputMapping(DataFunctionOutputCollection outputCollection)
		{
			DataTable table = (DataTable)DataTableComboBox.SelectedItem;
			if (table == null)
			{
				// With no table chosen, for example when no document is open, no mapping is
				// written.
				return false;
			}

			ColumnsOutputBuilder builder = new ColumnsOutputBuilder(table);
			// The checkbox means replace, so the builder flag is its opposite: checked gives
			// AddNewColumnsWhenUpdating false.
			builder.AddNewColumnsWhenUpdating = ReplaceColumnsCheckBox.Checked == false;
			// Item 0 is the localized no-adapt string, so only a real input parameter is handed to
			// the builder.
			if (SelectionComboBox.SelectedItem is InputParameter)
			{
				builder.InputToAdaptSelectionsFrom = (InputParameter)SelectionComboBox.SelectedItem;
			}

			DataFunctionOutput dataFunctionOutput;
			if (outputCollection.TryGetValue(OutputParameter, out dataFunctionOutput))
			{
				ColumnsOutput columnsOutput = dataFunctionOutput as ColumnsOutput;
				// An existing output with the same flag, adapt input and table is left as it is
				// and reported as success without calling SetColumnsOutput.
				if (columnsOutput != null &&
					columnsOutput.AddNewColumnsWhenUpdating == builder.AddNewColumnsWhenUpdating &&
					columnsOutput.InputToAdaptSelectionFrom == builder.InputToAdaptSelectionsFrom &&
					columnsOutput.DataTableReference == table)
				{
					return true;
				}
			}
			outputCollection.SetColumnsOutput(OutputParameter, builder, LogContext);
			return true;
		}

		/// <summary>
		/// The table name and replace flag are restored before the combo is filled, so that the
		/// combo can preselect that table.
		/// </summary>
		void InitControl(DataFunctionOutput dataFunctionOutput)
		{
			ColumnsOutput columnsOutput = dataFunctionOutput as ColumnsOutput;
			if (columnsOutput != null)
			{
				DataTable dataTable = columnsOutput.DataTableReference;
				dataTableName = dataTable == null ? string.Empty : dataTable.Name;
				ReplaceColumnsCheckBox.Checked = (columnsOutput.AddNewColumnsWhenUpdating == false);
			}
			PopulateDataTableComboBox();
		}

		void PopulateDataTableComboBox()
		{
			if (context.Document == null)
			{
				return;
			}
			DataTableComboBox.BeginUpdate();
			DataTableComboBox.Items.Clear();
			// External tables are left out. A table matching dataTableName is preselected;
			// otherwise the active table if it is listed, else the first one.
			foreach (DataTable table in context.Document.Data.Tables.Where(t => t.IsExternal == false))
			{
				DataTableComboBox.Items.Add(table);
				if (dataTableName == table.Name)
				{
					DataTableComboBox.SelectedItem = table;
				}
			}
			if (DataTableComboBox.Items.Count > 0 && DataTableComboBox.SelectedIndex == -1)
			{
				DataTable activeTable = context.Document.ActiveDataTableReference;
				if (activeTable != null && DataTableComboBox.Items.Contains(activeTable))
				{
					DataTableComboBox.SelectedItem = activeTable;
				}
				else
				{
					DataTableComboBox.SelectedIndex = 0;
				}
			}
			DataTableComboBox.EndUpdate();
		}

		void DataTableComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			DataTable table = (DataTable)DataTableComboBox.SelectedItem;
			if (table != null)
			{
				// A change is reported only when the name differs; losing the selection always
				// reports one.
				if (dataTableName != table.Name)
				{
					dataTableName = table.Name;
					NotifyChange();
				}
			}
			else
			{
				dataTableName = String.Empty;
				NotifyChange();
			}
		}

		void ReplaceColumnsCheckBoxCheckedChanged(object sender, EventArgs e)
		{
			NotifyChange();
		}

		void SelectionComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			if (!updating)
			{
				NotifyChange();
			}
		}

		void UpdateSelection()
		{
			updating = true;
			SelectionComboBox.BeginUpdate();

			InputParameter selectedInput = SelectionComboBox.SelectedItem as InputParameter;
			// Item 0 is a string, so a string selection means no adapting was chosen; this and the
			// previous input are captured before the items are cleared.
			bool doNotAdapt = (SelectionComboBox.SelectedItem is string);

			SelectionComboBox.Items.Clear();
			SelectionComboBox.Items.Add(Resources.ColumnsOutputAdaptNodeItem);
			foreach (InputParameter inputParameter in dataFunction.Inputs.InputParametersWithSelections)
			{
				SelectionComboBox.Items.Add(inputParameter);
			}

			// Priority: the existing output's adapt input, or item 0 if it has none or it is no
			// longer listed; then an earlier no-adapt choice; then the earlier input if still
			// listed; else item 0 when no input has selections, or the first input. Example: no
			// output, nothing selected before and two inputs with selections gives index 1.
			if (DataFunctionOutput != null)
			{
				int index = (DataFunctionOutput.InputToAdaptSelectionFrom != null) ? SelectionComboBox.Items.IndexOf(DataFunctionOutput.InputToAdaptSelectionFrom) : 0;
				if (index == -1)
				{
					index = 0;
				}
				SelectionComboBox.SelectedIndex = index;
			}
			else if (doNotAdapt)
			{
				SelectionComboBox.SelectedIndex = 0;
			}
			else if (selectedInput != null && SelectionComboBox.Items.Contains(selectedInput))
			{
				SelectionComboBox.SelectedIndex = SelectionComboBox.Items.IndexOf(selectedInput);
			}
			else if (SelectionComboBox.Items.Count == 1)
			{
				SelectionComboBox.SelectedIndex = 0;
			}
			else if (SelectionComboBox.Items.Count > 1)
			{
				SelectionComboBox.SelectedIndex = 1;
			}
			SelectionComboBox.EndUpdate();
			updating = false;
		}
	}
}
