/*
 * Holds the value part of the property dialog: a checkbox that decides whether an explicit value
 * is used, and a text input for that value, both kept in an IState sent to the client. The
 * constructor formats the initial value and derives the checkbox and input states from it. The
 * ValueChanged and CheckBoxChanged commands change the state, validate it again, raise Changed and
 * push "update". The parent dialog reads ErrorMessage, UseExplicitValue and ValidValue when
 * committing and calls ChangeDataType when the type changes. A column's Name property in a table
 * context is handled apart: its checkbox is forced checked and disabled, and typed names are made
 * unique among the table's columns.
 */
using System;
using System.Text;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Data.DataPropertyValueControl;

namespace Elteno.Dxp.Web.Forms.Data
{
    /// <summary>
    /// Writes no initialization script of its own, because the parent dialog's script is given this
    /// view's id.
    /// </summary>
    internal sealed class DataPropertyValueControlWebView : DialogWebView<DataManager>
    {
        private readonly IState currentState;
        private readonly DataPropertyClass dataPropertyClass;
        private readonly string propertyName;
        private readonly Guid? dataTableId;
        /// <summary>
        /// Current API type; ChangeDataType replaces it, and it picks the formatter used for all
        /// parsing and formatting.
        /// </summary>
        private DataType dataType;

        /// <summary>
        /// Event raised when the property changes.
        /// </summary>
        public event EventHandler Changed;

        public DataPropertyValueControlWebView(string propertyName, DataManager dataManager, DataPropertyClass dataPropertyClass, DataType dataType,
            bool hasExplicitValue, object value, bool isListValued, Guid? dataTableId, Guid? columnId) : base(dataManager)
        {
            this.propertyName = propertyName;
            this.dataPropertyClass = dataPropertyClass;
            this.dataTableId = dataTableId;
            this.dataType = dataType;

            // List-valued properties keep empty text.
            var valueText = string.Empty;
            if (!isListValued)
            {
                if (value == null)
                {
                    // A null value shows the type's default text.
                    valueText = DataPropertyUtility.GetDefaultValue(dataType);
                }
                else
                {
                    valueText = PropertiesFormatterFactory.CreateFormatter(dataType).Format(value);
                }
            }

            var inputFieldState = GetInputFieldState(valueText, hasExplicitValue, isListValued, dataType);
            var checkBoxState = GetCheckBoxState(propertyName, hasExplicitValue, isListValued, columnId != null, dataType);
            currentState = new IState(inputFieldState, checkBoxState, dataTableId, columnId);
        }
        private static IInputFieldState GetInputFieldState(string value, bool hasExplicitValue, bool isListValued, DataType dataType)
        {
            // The input is disabled when there is no explicit value or the property is list
            // valued, and it is multi-line only for String.
            return new IInputFieldState(value, string.Empty, false, !hasExplicitValue || isListValued, dataType == DataType.String);
        }

        /// <summary>
        /// True only for the Name property in a column-context dialog, that is, one with a column
        /// id.
        /// </summary>
        private static bool DisableDueToNameProperty(string propertyName, bool isContextualColumn)
        {
            return (propertyName == "Name") && isContextualColumn;
        }
        private static bool CheckBoxIsDisabled(bool disableDueToNameProperty, bool isListValued, DataType dataType)
        {
            // The checkbox is locked for list-valued properties, the column Name property and
            // Binary.
            return isListValued || disableDueToNameProperty || dataType == DataType.Binary;
        }
        private static ICheckBoxState GetCheckBoxState(string propertyName, bool hasExplicitValue, bool isListValued, bool isContextualColumn, DataType dataType)
        {
            var disableDueToNameProperty = DisableDueToNameProperty(propertyName, isContextualColumn);
            // The column Name property is always checked, so its value is always explicit.
            var isChecked = hasExplicitValue || disableDueToNameProperty;
            var disabled = CheckBoxIsDisabled(disableDueToNameProperty, isListValued, dataType);
            return new ICheckBoxState(isChecked, disabled);
        }

        /// <inheritdoc cref="WebView{T}.GetInitializationScriptCore" />
        protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, DataManager snapshotNode)
        {
        }

        /// <summary>
        /// An empty string means the input is valid; the parent checks it to decide whether OK may
        /// commit.
        /// </summary>
        public string ErrorMessage { get { return currentState.InputFieldState.ErrorMessage; } }

        public object ValidValue
        {
            get
            {
                // Parses the input again on each read with the formatter for the current type.
                return PropertiesFormatterFactory.CreateFormatter(dataType).Parse(currentState.InputFieldState.Value);
            }
        }

        public bool UseExplicitValue
        {
            get
            {
                return currentState.CheckBoxState.IsChecked;
            }
        }

        private void Update()
        {
            TriggerEvent("update", currentState);
        }

        /// <inheritdoc cref="WebView{TSource}.InvokeModifyImpl" />
        protected override void InvokeModifyImpl(string method, string args)
        {
            CommandId commandId;
            // Unknown method names are ignored without an update.
            if (!Enum.TryParse(method, out commandId))
            {
                return;
            }
            switch (commandId)
            {
                case CommandId.ValueChanged:
                    ValueChanged(args);
                    break;
                case CommandId.CheckBoxChanged:
                    // bool.Parse accepts only "True" or "False" in any letter case and throws for
                    // other text.
                    CheckBoxChanged(bool.Parse(args));
                    break;
                // Initialize only triggers the state push below.
                case CommandId.Initialize:
                    break;
                default:
                    throw new EnumNotImplementedException<CommandId>(commandId);
            }

            Update();
            base.InvokeModifyImpl(method, args);
        }

        private void HandleNameColumnPropertyChange(string name)
        {
            Robustness.Validate(dataPropertyClass == DataPropertyClass.Column, "Property class should be Column");
            try
            {
                // Trim makes a whitespace-only name count as empty.
                if (!string.IsNullOrEmpty(name.Trim()))
                {
                    DataTable table;
                    Model.Tables.TryGetValue(dataTableId.Value, out table);
                    // The typed name is replaced by the table's unique-name result, and the error
                    // is cleared.
                    currentState.InputFieldState.Value = table.Columns.CreateUniqueName(name);
                    currentState.InputFieldState.ErrorMessage = string.Empty;
                    if (currentState.InputFieldState.Value != name)
                    {
                        // If the unique name differs from the typed text, the adjusted text is
                        // pushed at once; InvokeModifyImpl pushes again afterwards.
                        Update();
                    }
                }
                else
                {
                    // An empty name is kept as typed and shown with the empty-name error.
                    currentState.InputFieldState.Value = name;
                    currentState.InputFieldState.ShowErrorIcons = true;
                    currentState.InputFieldState.ErrorMessage = WebControlResources.AddEditDataPropertyDialog_EmptyNameErrorMessage;
                }
            }
            catch (ArgumentException exception)
            {
                // An ArgumentException is only written to the console, and the state keeps
                // whatever was set before it was thrown.
                Console.WriteLine(exception);
            }
        }

        /// <summary>
        /// A disabled input is always valid; otherwise the text must parse with the current
        /// formatter, and the error names both the text and the type.
        /// </summary>
        private void ValueErrorCheck()
        {
            currentState.InputFieldState.ShowErrorIcons = true;
            object valueParsed;
            if (currentState.InputFieldState.Disabled ||
                PropertiesFormatterFactory.CreateFormatter(dataType).TryParse(currentState.InputFieldState.Value, out valueParsed))
            {
                currentState.InputFieldState.ErrorMessage = string.Empty;
            }
            else
            {
                currentState.InputFieldState.ErrorMessage = Localization.Format(WebControlResources.InvalidPropertyValue, currentState.InputFieldState.Value, dataType.Name);
            }
        }

        private void CheckBoxChanged(bool isChecked)
        {
            currentState.CheckBoxState.IsChecked = isChecked;
            // Unchecking disables the input; validation then runs again, because enabling the
            // input can expose text that does not parse.
            currentState.InputFieldState.Disabled = !isChecked;
            ValueErrorCheck();
            Changed?.Invoke(this, EventArgs.Empty);
        }

        private void ValueChanged(string newExplicitValue)
        {
            // The Name property in a column context takes the renaming path instead of the plain
            // assignment.
            if (dataTableId.HasValue && dataPropertyClass == DataPropertyClass.Column && propertyName == "Name")
            {
                HandleNameColumnPropertyChange(newExplicitValue);
            }
            else
            {
                currentState.InputFieldState.Value = newExplicitValue;
                ValueErrorCheck();
            }

            Changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Used to change data types of a property.
        /// </summary>
        public void ChangeDataType(DataType dataType)
        {
            var newFormatter = PropertiesFormatterFactory.CreateFormatter(dataType);
            var oldDataType = this.dataType;
            // Conversion is skipped whenever either the old or the new type is Binary.
            var noBinaryTypes = dataType != DataType.Binary && oldDataType != DataType.Binary;
            var oldFormatter = PropertiesFormatterFactory.CreateFormatter(oldDataType);
            object validValue;
            string valueString;
            // The old value is carried over only when the input is enabled and its text parses
            // with the old type; otherwise the new type's default text is used.
            if (!currentState.InputFieldState.Disabled && noBinaryTypes && oldFormatter.TryParse(currentState.InputFieldState.Value, out validValue))
            {
                var convertedValue = dataType.Converter.ConvertValue(validValue, oldFormatter, newFormatter, oldDataType, dataType);
                // A null conversion result falls back to the default text.
                valueString = convertedValue != null ? newFormatter.Format(convertedValue) : DataPropertyUtility.GetDefaultValue(dataType);
            }
            else
            {
                valueString = DataPropertyUtility.GetDefaultValue(dataType);
            }

            this.dataType = dataType;
            currentState.InputFieldState.Value = valueString;
            currentState.InputFieldState.ErrorMessage = string.Empty;
            currentState.InputFieldState.MultipleLines = dataType == DataType.String;

            if (dataType == DataType.Binary)
            {
                // Binary forces the checkbox off and locks both controls, so UseExplicitValue is
                // false.
                currentState.CheckBoxState.IsChecked = false;
                currentState.CheckBoxState.Disabled = true;
                currentState.InputFieldState.Disabled = true;
            }
            else
            {
                currentState.CheckBoxState.Disabled = false;
                // Unlocks the checkbox and runs CheckBoxChanged again to match the input's enabled
                // state and validate the new text; that call also raises Changed before the one
                // below.
                CheckBoxChanged(currentState.CheckBoxState.IsChecked);
            }

            Changed?.Invoke(this, EventArgs.Empty);
            // Pushed here because the parent calls this method directly, outside this view's own
            // command handling.
            Update();
        }

        /// <inheritdoc cref="WebView{TSource}.OnUpdateRequired" />
        protected override void OnUpdateRequired(bool isStreaming)
        {
            // Pushes the whole current state whenever the framework asks for an update.
            Update();
        }
    }
}
