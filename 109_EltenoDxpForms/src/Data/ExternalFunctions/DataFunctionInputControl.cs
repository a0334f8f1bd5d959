/*
 * Hosts the input parameters of a data function in a list, next to a combo box of input kinds and
 * a panel that holds one input handler control. Init stores the function, subscribes to changes of
 * its input collection, fills the parameter list and selects the first parameter, which runs
 * ShowParameter. ShowParameter fills the combo box with the kinds allowed for that parameter type
 * and selects the kind currently mapped. ShowHandler then replaces the panel's handler with one
 * built for that kind. Changes to the items of the function's Inputs are relayed through
 * InputChanged. Init must run before a parameter is selected, because ShowParameter reads the
 * stored function.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.ExternalFunctions
{
	/// <summary>
	/// Lets the user map each input parameter of a data function: the parameters are listed,
	/// and for the selected one the user picks how it gets its value, which shows the input
	/// handler control of that kind.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DataFunctionInputControl : UserControl
	{
		private readonly ListBox parameterListBox = new ListBox();
		private readonly ComboBox inputTypeComboBox = new ComboBox();
		private readonly Panel handlerPanel = new Panel();
		/// <summary>
		/// Holds the subscription to the input collection. It is replaced on every Init and
		/// disposed with the control.
		/// </summary>
		private ExternalEventManager eventManager = new ExternalEventManager();
		private DataFunction dataFunction;
		private DataFunctionActionLogContext logContext;
		/// <summary>
		/// When true, GetInputTypes offers only None, plus Value for value parameters.
		/// </summary>
		private bool noValidInputTables;
		/// <summary>
		/// Set while ShowParameter rebuilds the combo box, so ShowHandler, which runs on every
		/// combo selection change, does nothing until the rebuild ends.
		/// </summary>
		private bool isUpdating;

		/// <summary>
		/// Raised when the inputs of the data function change.
		/// </summary>
		public event EventHandler InputChanged;

		/// <summary>
		/// Creates the control.
		/// </summary>
		public DataFunctionInputControl()
		{
			var parameterLabel = new Label { Text = "Input parameters:", Location = new Point(0, 0), AutoSize = true };
			parameterListBox.Location = new Point(0, 18);
			parameterListBox.Size = new Size(160, 260);
			parameterListBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
			// The list shows each parameter through its DisplayName property.
			parameterListBox.DisplayMember = "DisplayName";
			var typeLabel = new Label { Text = "Input handler:", Location = new Point(170, 0), AutoSize = true };
			inputTypeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			inputTypeComboBox.Location = new Point(170, 18);
			inputTypeComboBox.Size = new Size(200, 21);
			handlerPanel.Location = new Point(170, 46);
			handlerPanel.Size = new Size(300, 232);
			handlerPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			Size = new Size(470, 280);
			Controls.AddRange(new Control[] { parameterLabel, parameterListBox, typeLabel, inputTypeComboBox, handlerPanel });

			parameterListBox.SelectedIndexChanged += delegate { ShowParameter(); };
			inputTypeComboBox.SelectedIndexChanged += delegate { ShowHandler(); };
		}

		/// <summary>
		/// Fills the control with the input parameters of the data function.
		/// </summary>
		/// <param name="dataFunction">The data function whose inputs are edited.</param>
		/// <param name="isNewDocument">True if the function is added to a new document.</param>
		/// <param name="noValidInputTables">True if there are no tables to take columns from; only value inputs are then offered.</param>
		/// <param name="logContext">The action log context.</param>
		public void Init(DataFunction dataFunction, bool isNewDocument, bool noValidInputTables, DataFunctionActionLogContext logContext)
		{
			this.dataFunction = dataFunction;
			this.logContext = logContext;
			this.noValidInputTables = noValidInputTables;

			// The previous manager is disposed before a new one is made, so calling Init again
			// stops relaying changes from the earlier function.
			eventManager.Dispose();
			eventManager = new ExternalEventManager();
			eventManager.AddEventHandler(OnInputsChanged, Trigger.CreatePropertyTrigger(dataFunction.Inputs, DataFunctionInputCollection.PropertyNames.Items));

			parameterListBox.Items.Clear();
			foreach (InputParameter parameter in dataFunction.DataFunctionDefinition.InputParameters)
			{
				parameterListBox.Items.Add(parameter);
			}

			// Selecting index 0 raises SelectedIndexChanged and so runs ShowParameter for the
			// first parameter. With no parameters, no selection is made here.
			if (parameterListBox.Items.Count > 0)
			{
				parameterListBox.SelectedIndex = 0;
			}
		}

		private InputParameter SelectedParameter => parameterListBox.SelectedItem as InputParameter;

		private void OnInputsChanged()
		{
			InputChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Rebuilds the combo box for the selected parameter with ShowHandler suppressed, then
		/// calls ShowHandler once, so only one handler is created per parameter change.
		/// </summary>
		private void ShowParameter()
		{
			InputParameter parameter = SelectedParameter;
			isUpdating = true;
			try
			{
				inputTypeComboBox.Items.Clear();
				if (parameter == null)
				{
					// The finally block still clears the flag, but ShowHandler is not reached on
					// this path.
					return;
				}

				foreach (DataFunctionInputType type in GetInputTypes(parameter.ParameterType))
				{
					inputTypeComboBox.Items.Add(new InputTypeItem(type));
				}

				// A parameter with no mapped input counts as None, which is always the first kind
				// offered.
				DataFunctionInputType current = DataFunctionInputType.None;
				if (dataFunction.Inputs.TryGetValue(parameter, out DataFunctionInput input))
				{
					current = input.InputType;
				}

				// Falls back to the first kind, None, when the current kind is not offered. For
				// example, a Column input is not offered once noValidInputTables is true.
				inputTypeComboBox.SelectedIndex = 0;
				// GetInputTypes yields each kind at most once, so at most one item matches.
				for (int i = 0; i < inputTypeComboBox.Items.Count; i++)
				{
					if (((InputTypeItem)inputTypeComboBox.Items[i]).Type == current)
					{
						inputTypeComboBox.SelectedIndex = i;
					}
				}
			}
			finally
			{
				isUpdating = false;
			}

			ShowHandler();
		}

		/// <summary>
		/// Always yields None first, then the kinds that fit the parameter type. For example, a
		/// Column parameter with noValidInputTables gets only None, while a Table parameter without
		/// it gets None and then Columns.
		/// </summary>
		private IEnumerable<DataFunctionInputType> GetInputTypes(ParameterType parameterType)
		{
			yield return DataFunctionInputType.None;
			switch (parameterType)
			{
				case ParameterType.Value:
					yield return DataFunctionInputType.Value;
					if (!noValidInputTables)
					{
						yield return DataFunctionInputType.ColumnProperty;
						yield return DataFunctionInputType.Expression;
					}
					break;
				case ParameterType.Column:
					if (!noValidInputTables)
					{
						yield return DataFunctionInputType.Column;
						yield return DataFunctionInputType.Expression;
					}
					break;
				case ParameterType.Table:
					if (!noValidInputTables)
					{
						yield return DataFunctionInputType.Columns;
					}
					break;
			}
		}

		private void ShowHandler()
		{
			if (isUpdating)
			{
				return;
			}

			// The old handler controls are disposed before the collection is cleared, because
			// Clear only removes them from the panel.
			foreach (Control control in handlerPanel.Controls)
			{
				control.Dispose();
			}

			handlerPanel.Controls.Clear();
			InputParameter parameter = SelectedParameter;
			var item = inputTypeComboBox.SelectedItem as InputTypeItem;
			if (parameter == null || item == null)
			{
				return;
			}

			// The new handler fills the panel and is added before SetInput is called on it.
			BaseInputHandlerControl handler = CreateHandler(item.Type, parameter);
			handler.Dock = DockStyle.Fill;
			handlerPanel.Controls.Add(handler);
			handler.SetInput();
		}

		private BaseInputHandlerControl CreateHandler(DataFunctionInputType type, InputParameter parameter)
		{
			switch (type)
			{
				case DataFunctionInputType.Value:
					return new ValueInputHandlerControl(dataFunction, parameter, logContext);
				case DataFunctionInputType.ColumnProperty:
					return new ColumnPropertyInputHandlerControl(dataFunction, parameter, logContext);
				case DataFunctionInputType.Expression:
					return new ExpressionInputHandlerControl(dataFunction, parameter, logContext);
				case DataFunctionInputType.Column:
					return new ColumnInputHandlerControl(dataFunction, parameter, logContext);
				case DataFunctionInputType.Columns:
					return new ColumnsInputHandlerControl(dataFunction, parameter, logContext);
				// Any kind without its own handler, including None, gets the no-input handler.
				default:
					return new NoInputHandlerControl(dataFunction, parameter, logContext);
			}
		}

		/// <inheritdoc />
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				eventManager.Dispose();
			}

			base.Dispose(disposing);
		}

		private sealed class InputTypeItem
		{
			public InputTypeItem(DataFunctionInputType type)
			{
				Type = type;
			}

			public DataFunctionInputType Type { get; }

			/// <summary>
			/// The combo box shows each kind through the label from
			/// DataFunctionInput.GetInputTypeLabel.
			/// </summary>
			public override string ToString() => DataFunctionInput.GetInputTypeLabel(Type);
		}
	}
}
