/*
 * Backs the web dialog that adds a property to a property class, edits a property's description
 * and value, or edits the value of one property on a table or column. The static factories build
 * an initial IState and pass it to the constructor, which adds a child
 * DataPropertyValueControlWebView; the child owns the value and its checkbox, while this view owns
 * the name, description and data type. Client commands come in through InvokeModifyImpl, change
 * currentState, and are then pushed back with an "update" event. On OK the name and value errors
 * are checked first, then the property is created or edited under the progress service, and the
 * dialog closes on success.
 */
using System;
using System.Text;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Exceptions;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Data.AddEditDataPropertyDialog;
using DataType = Elteno.Dxp.Web.Data.DataType;

namespace Elteno.Dxp.Web.Forms.Data
{
    /// <summary>
    /// Dialog view for adding/editing data properties.
    /// </summary>
    internal sealed class DataPropertyDialogWebView : DialogWebView<DataManager>
    {
        /// <summary>
        /// Property class the dialog works on; used for the title, the name uniqueness check,
        /// creation and global edits.
        /// </summary>
        private readonly DataPropertyClass propertyClass;
        /// <summary>
        /// State sent to the client as JSON; the reference never changes, but command handlers
        /// change its fields in place.
        /// </summary>
        private readonly IState currentState;

        /// <summary>
        /// Child view holding the value input and checkbox; its ErrorMessage, UseExplicitValue and
        /// ValidValue are read when OK is handled.
        /// </summary>
        private readonly DataPropertyValueControlWebView explicitValueWebView;
        /// <summary>
        /// Set after a successful commit so that any further OK command returns without committing
        /// a second time.
        /// </summary>
        private bool propertyUpdated;

        /// <summary>
        /// Class used for converting data types to web data types.
        /// </summary>
        public sealed class WebDataTypeGetter : IDataTypeVisitor<DataType>
        {
            /// <inheritdoc cref="IDataTypeVisitor{TResult}.VisitUndefined"/>
            public DataType VisitUndefined()
            {
                // Undefined has no web counterpart, so the factories throw here for a property
                // whose type is Undefined.
                throw new NotSupportedException();
            }

            /// <inheritdoc cref="IDataTypeVisitor{TResult}.VisitString"/>
            public DataType VisitString() { return DataType.String; }

            /// <inheritdoc cref="IDataTypeVisitor{TResult}.VisitInteger"/>
            public DataType VisitInteger() { return DataType.Integer; }

            /// <inheritdoc cref="IDataTypeVisitor{TResult}.VisitReal"/>
            public DataType VisitReal() { return DataType.Real; }

            /// <inheritdoc cref="IDataTypeVisitor{TResult}.VisitDate"/>
            public DataType VisitDate() { return DataType.Date; }

            /// <inheritdoc cref="IDataTypeVisitor{TResult}.VisitDateTime"/>
            public DataType VisitDateTime() { return DataType.DateTime; }

            /// <inheritdoc cref="IDataTypeVisitor{TResult}.VisitTime"/>
            public DataType VisitTime() { return DataType.Time; }

            /// <inheritdoc cref="IDataTypeVisitor{TResult}.VisitCurrency"/>
            public DataType VisitCurrency() { return DataType.Currency; }

            /// <inheritdoc cref="IDataTypeVisitor{TResult}.VisitBinary"/>
            public DataType VisitBinary() { return DataType.Binary; }

            /// <inheritdoc cref="IDataTypeVisitor{TResult}.VisitBoolean"/>
            public DataType VisitBoolean() { return DataType.Boolean; }

            /// <inheritdoc cref="IDataTypeVisitor{TResult}.VisitLongInteger"/>
            public DataType VisitLongInteger() { return DataType.LongInteger; }

            /// <inheritdoc cref="IDataTypeVisitor{TResult}.VisitTimeSpan"/>
            public DataType VisitTimeSpan() { return DataType.TimeSpan; }

            /// <inheritdoc cref="IDataTypeVisitor{TResult}.VisitSingleReal"/>
            public DataType VisitSingleReal() { return DataType.SingleReal; }
        }

        /// <summary>
        /// Gets a dialog for creating a property of the given property class.
        /// </summary>
        public static DataPropertyDialogWebView CreateAddDialog(DataManager dataManager, DataPropertyClass propertyClass)
        {
            // A new property starts as Integer with an empty name.
            var dataType = Elteno.Dxp.Data.DataType.Integer;
            // The empty-name error is set from the start so OkEnabled is false until the user
            // types a valid name.
            var nameError = Elteno.Dxp.Internal.Utilities.ExceptionHelper.GetUserMessageOrMessage(
                Elteno.Dxp.Internal.Exceptions.NameArgumentException.CreateEmpty("Name", string.Empty));
            // Edit mode is off and there are no table or column ids, so OK goes to CreateProperty
            // and the title uses the add text.
            var initialState = new IState(string.Empty, dataType.Accept(new WebDataTypeGetter()), string.Empty, nameError, false, false, null, null);
            // No explicit value and not list valued, so the value control starts with its checkbox
            // unchecked and the type's default text.
            return new DataPropertyDialogWebView(dataManager, propertyClass, dataType, false, null, initialState, false);
        }

        /// <summary>
        /// Gets a dialog initialized to edit a pre-existing property.
        /// </summary>
        public static DataPropertyDialogWebView CreateEditDialog(DataManager dataManager, DataProperty property, DataPropertyClass propertyClass)
        {
            // The property counts as having an explicit value exactly when its Value is not null.
            var hasExplicitValue = property.Value != null;
            // The name error starts empty, so OK is enabled at once; with no table id,
            // EditProperty goes to EditGlobalProperty.
            var initialState = new IState(property.Name, property.DataType.Accept(new WebDataTypeGetter()), property.Description,
                string.Empty, false, true, null, null);
            return new DataPropertyDialogWebView(dataManager, propertyClass, property.DataType, hasExplicitValue, property.Value, initialState, property.IsListValued);
        }

        /// <summary>
        /// Gets a dialog to edit contextual properties associated with data columns.
        /// </summary>
        public static DataPropertyDialogWebView CreateEditDialog(DataManager dataManager, DataColumn dataColumn, string propertyName)
        {
            // The column's table is found through its document context, because the table id is
            // needed later to look the column up again.
            var dataTable = ((DocumentNode)dataColumn).Context.GetAncestor<DataTable>();
            return EditContextualPropertyDialogHelperFunction(dataManager, propertyName, dataTable, dataColumn);
        }

        /// <summary>
        /// Gets a dialog to edit contextual properties associated with a data table.
        /// </summary>
        public static DataPropertyDialogWebView CreateEditDialog(DataManager dataManager, DataTable dataTable, string propertyName)
        {
            return EditContextualPropertyDialogHelperFunction(dataManager, propertyName, dataTable, null);
        }

        /// <summary>
        /// Shared by both contextual factories: resolves the property definition in the Column or
        /// Table class, reads the current value, rejects properties that cannot be edited, and
        /// stores the table id (and the column id for columns) in the state.
        /// </summary>
        private static DataPropertyDialogWebView EditContextualPropertyDialogHelperFunction(DataManager dataManager, string propertyName, DataTable dataTable, DataColumn dataColumn)
        {
            bool isColumnProperty = dataColumn != null;
            var dataPropertyClass = isColumnProperty ? DataPropertyClass.Column : DataPropertyClass.Table;
            var property = dataManager.Properties.GetProperty(dataPropertyClass, propertyName);
            object propertyValue;
            // hasExplicitValue is true only when the container has an assigned value; for columns
            // the container is reached through dataColumn.Source.
            var hasExplicitValue = isColumnProperty ?
                ((DataPropertyContainer)dataColumn.Source.DataPropertyContainer).TryGetAssignedPropertyValue(propertyName, out propertyValue) :
                dataTable.DataPropertyContainer.TryGetAssignedPropertyValue(propertyName, out propertyValue);
            // When no assigned value was found, the value read from the table or column properties
            // is used instead, so the input shows that value while the checkbox still reflects
            // hasExplicitValue.
            if (propertyValue == null)
            {
                propertyValue = isColumnProperty ? dataColumn.Properties.GetProperty(propertyName) : dataTable.Properties.GetProperty(propertyName);
            }

            // List-valued, Binary and non-user-editable properties throw, so the isListValued
            // passed on below is false on this path.
            if (property.IsListValued || property.DataType == Elteno.Dxp.Data.DataType.Binary || !property.IsUserEditable)
            {
                throw new InvalidOperationException("Property is not editable.");
            }
            // A table id in the state gives the fixed edit-value title and sends EditProperty to
            // the table or column branch.
            var initialState = new IState(property.Name, property.DataType.Accept(new WebDataTypeGetter()), property.Description,
                string.Empty, false, true, dataTable.Id, dataColumn == null ? null : (Guid?)dataColumn.Id);
            return new DataPropertyDialogWebView(dataManager, dataPropertyClass, property.DataType, hasExplicitValue, propertyValue, initialState, property.IsListValued);
        }

        private DataPropertyDialogWebView(DataManager dataManager, DataPropertyClass propertyClass, Elteno.Dxp.Data.DataType dataType, bool hasExplicitValue,
            object propertyValue, IState initialState, bool isListValued) : base(dataManager)
        {
            this.propertyClass = propertyClass;
            // The child gets the table and column ids so it can treat a column's Name property
            // specially.
            explicitValueWebView = this.AddChild(new DataPropertyValueControlWebView(initialState.PropertyName, dataManager,
                propertyClass, dataType, hasExplicitValue, propertyValue, isListValued, initialState.DataTableId, initialState.ColumnId));

            currentState = initialState;
        }

        /// <summary>
        /// OK may commit only when both the name error and the child's value error are empty.
        /// </summary>
        private bool OkEnabled()
        {
            return string.IsNullOrEmpty(currentState.PropertyNameError) && string.IsNullOrEmpty(explicitValueWebView.ErrorMessage);
        }

        /// <inheritdoc cref="WebView{T}.GetInitializationScriptCore" />
        protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, DataManager snapshotNode)
        {
            // Contextual dialogs (table id present) use the fixed edit-value title; otherwise the
            // add or edit title is formatted with the class display name.
            var dialogTitle = !currentState.DataTableId.HasValue
                ? Localization.Format(currentState.IsEditMode ? WebControlResources.EditDataPropertyTitle : WebControlResources.AddDataPropertyTitle,
                    DataPropertyUtility.DataPropertyClassDisplayName(propertyClass))
                : WebControlResources.EditPropertyValue;
            // The two view ids are written as quoted strings, while the title and the state are
            // written as JSON.
            scriptBuilder.AppendFormat("Elteno.Data.AddEditDataPropertyDialog.showDialog('{0}', '{1}', {2}, {3});", Id, explicitValueWebView.Id
                                                                                                        , JsonSerializer.Serialize(dialogTitle)
                                                                                                        , JsonSerializer.Serialize(currentState));
        }

        private void Update()
        {
            TriggerEvent("update", currentState);
        }

        /// <inheritdoc cref="WebView{TSource}.InvokeModifyImpl" />
        protected override void InvokeModifyImpl(string method, string args)
        {
            CommandId commandId;
            // Method names that are not CommandId values are ignored, with no update pushed.
            if (!Enum.TryParse(method, out commandId))
            {
                return;
            }
            switch (commandId)
            {
                case CommandId.PropertyNameChanged:
                    PropertyNameChanged(args);
                    break;
                case CommandId.DescriptionChanged:
                    DescriptionChanged(args);
                    break;
                case CommandId.DataTypeChanged:
                    // When the "dataType" key is missing, Integer is used.
                    DataTypeChanged(JsonBundle.Deserialize(args).GetEnumValue("dataType", DataType.Integer));
                    break;
                case CommandId.OK:
                    // Pressing OK reveals the name error even if the name field was never touched,
                    // because that error is only shown once this flag is set.
                    currentState.ShowPropertyNameError = true;
                    // A commit has already succeeded, so the command returns without another
                    // commit or update.
                    if (propertyUpdated)
                    {
                        return;
                    }
                    if (OkEnabled())
                    {
                        // If the commit is canceled, the method returns false and control falls
                        // through to the update, so the dialog stays open.
                        if (currentState.IsEditMode ? EditProperty() : CreateProperty())
                        {
                            propertyUpdated = true;
                            // Closing returns before Update, so no further state is pushed.
                            TriggerEvent("closeDialog", (Elteno.Dxp.Internal.IJsonable)null);
                            return;
                        }
                    }
                    break;
                case CommandId.Close:
                    // Close returns without pushing an update and without calling the base
                    // handler.
                    OnDialogClosed();
                    return;
                default:
                    throw new EnumNotImplementedException<CommandId>(commandId);
            }
            // Each handled command, and an OK that did not commit, pushes the full state back
            // before the base handler runs.
            Update();
            base.InvokeModifyImpl(method, args);
        }

        /// <inheritdoc cref="WebView{TSource}.InvokeReadImpl" />
        protected override IReadResult InvokeReadImpl(string method, string args, DataManager snapshotNode, ReadContext readContext)
        {
            CommandId commandId;
            if (!Enum.TryParse(method, out commandId))
            {
                return null;
            }
            switch (commandId)
            {
                case CommandId.Initialize:
                    // The client reads the initial state through the Initialize command.
                    return currentState.AsReadResult();
                default:
                    throw new EnumNotImplementedException<CommandId>(commandId);
            }
        }

        /// <summary>
        /// Returns true when the property was added and false when the progress operation was
        /// canceled.
        /// </summary>
        private bool CreateProperty()
        {
            try
            {
                ((DocumentNode)Model).Context.GetService<ProgressService>().ExecuteWithProgress(
                    Localization.Format(WebControlResources.PropertyCreationProgressTitle, currentState.PropertyName),
                    Localization.Format(WebControlResources.PropertyCreationProgressDescription, currentState.PropertyName),
                    () =>
                    {
                        // Cancellation is checked before anything changes, so a cancel throws
                        // CanceledException and leaves the model untouched.
                        ProgressService.CurrentProgress.CheckCancel();
                        var dataType = ToDataType(currentState.DataType);
                        // An unchecked box creates the property with a null value.
                        var explicitValue = explicitValueWebView.UseExplicitValue ? explicitValueWebView.ValidValue : null;
                        // The prototype gets the default attributes plus IsPropagated.
                        Model.Properties.AddProperty(propertyClass, DataProperty.CreateCustomPrototype(currentState.PropertyName, currentState.Description, explicitValue,
                            dataType, DataProperty.DefaultAttributes | DataPropertyAttributes.IsPropagated));
                    });
            }
            catch (CanceledException)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Looks the table up through the out parameter, then returns null when the checkbox is
        /// unchecked and otherwise the value parsed by the child.
        /// </summary>
        private object GetNewValue(Guid dataTableId, out DataTable table)
        {
            Model.Tables.TryGetValue(dataTableId, out table);
            if (!explicitValueWebView.UseExplicitValue)
            {
                return null;
            }
            return explicitValueWebView.ValidValue;
        }

        private void EditDataTableProperty(Guid dataTableId)
        {
            DataTable table;
            var newValue = GetNewValue(dataTableId, out table);
            // The table property is set by name to the new value.
            table.Properties.SetProperty(currentState.PropertyName, newValue);
        }

        private void EditColumnProperty(Guid dataTableId, Guid columnId)
        {
            DataTable table;
            var newValue = GetNewValue(dataTableId, out table);
            DataColumn column;
            // The column is looked up by id inside the same table.
            table.Columns.TryGetValue(columnId, out column);
            column.Properties.SetProperty(currentState.PropertyName, newValue);
        }

        /// <summary>
        /// Updates the description and value on the property definition of this class, found by the
        /// name held in the state.
        /// </summary>
        private void EditGlobalProperty()
        {
            var property = Model.Properties.GetProperty(propertyClass, currentState.PropertyName);
            property.Description = currentState.Description;
            var newValue = explicitValueWebView.UseExplicitValue ? explicitValueWebView.ValidValue : null;
            property.Value = newValue;
        }

        /// <summary>
        /// Routing rule: table id and column id give a column edit, a table id alone gives a table
        /// edit, and no table id gives a global edit; it returns false only when CanceledException
        /// is thrown.
        /// </summary>
        private bool EditProperty()
        {
            try
            {
                ((DocumentNode)Model).Context.GetService<ProgressService>().ExecuteWithProgress(
                    Localization.Format(WebControlResources.EditPropertyProgressTitle, currentState.PropertyName),
                    Localization.Format(WebControlResources.EditPropertyProgressDescription, currentState.PropertyName),
                    () =>
                    {
                        if (currentState.DataTableId.HasValue)
                        {
                            if (currentState.ColumnId.HasValue)
                            {
                                EditColumnProperty(currentState.DataTableId.Value, currentState.ColumnId.Value);
                            }
                            else
                            {
                                EditDataTableProperty(currentState.DataTableId.Value);
                            }
                        }
                        else
                        {
                            EditGlobalProperty();
                        }
                    });
            }
            catch (CanceledException)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Converts a dialog data type to the API data type.
        /// </summary>
        public static Elteno.Dxp.Data.DataType ToDataType(DataType webDataType)
        {
            // The inverse of WebDataTypeGetter; any web type without a case throws.
            switch (webDataType)
            {
                case DataType.String:
                    return Elteno.Dxp.Data.DataType.String;
                case DataType.Integer:
                    return Elteno.Dxp.Data.DataType.Integer;
                case DataType.LongInteger:
                    return Elteno.Dxp.Data.DataType.LongInteger;
                case DataType.Real:
                    return Elteno.Dxp.Data.DataType.Real;
                case DataType.SingleReal:
                    return Elteno.Dxp.Data.DataType.SingleReal;
                case DataType.Currency:
                    return Elteno.Dxp.Data.DataType.Currency;
                case DataType.Boolean:
                    return Elteno.Dxp.Data.DataType.Boolean;
                case DataType.Date:
                    return Elteno.Dxp.Data.DataType.Date;
                case DataType.DateTime:
                    return Elteno.Dxp.Data.DataType.DateTime;
                case DataType.Time:
                    return Elteno.Dxp.Data.DataType.Time;
                case DataType.TimeSpan:
                    return Elteno.Dxp.Data.DataType.TimeSpan;
                case DataType.Binary:
                    return Elteno.Dxp.Data.DataType.Binary;
                default:
                    throw new EnumNotImplementedException<DataType>(webDataType);
            }
        }

        /// <summary>
        /// The state keeps the web type while the child converts its current text to the new API
        /// type.
        /// </summary>
        private void DataTypeChanged(DataType webDataType)
        {
            currentState.DataType = webDataType;
            var dataType = ToDataType(webDataType);
            explicitValueWebView.ChangeDataType(dataType);
        }

        private void DescriptionChanged(string newDescription)
        {
            currentState.Description = newDescription;
        }

        /// <summary>
        /// Validates the name, then checks uniqueness within the property class, so a name already
        /// in that class gets the must-be-unique error and an invalid name gets the exception's
        /// message; the last check performed wins.
        /// </summary>
        private void PropertyNameChanged(string newName)
        {
            var nameError = string.Empty;
            try
            {
                NameString.ValidateCustomPropertyName(newName);

                if (Model.Properties.ContainsProperty(propertyClass, newName))
                {
                    nameError = Localization.Format(WebControlResources.PropertyNameMustBeUnique, newName);
                }
            }
            catch (NameArgumentException exception)
            {
                nameError = ExceptionHelper.GetUserMessageOrMessage(exception);
            }

            // After any name change the error is shown, and it is an empty string when the name is
            // valid.
            currentState.ShowPropertyNameError = true;
            currentState.PropertyName = newName;
            currentState.PropertyNameError = nameError;
        }

        /// <inheritdoc cref="WebView{TSource}.OnUpdateRequired" />
        protected override void OnUpdateRequired(bool isStreaming)
        {
            // Pushes the whole current state whenever the framework asks for an update.
            Update();
        }
    }
}
