/*
 * Connects a data function's input-parameter editor, shown either in a full editor or a tuning
 * popout, to the document model by turning client calls into model changes and model changes into
 * client script calls. Write requests arrive through InvokeModifyImpl and read requests through
 * InvokeReadImpl, and each dispatches on a method name to a handler that reads a JSON bundle of
 * arguments. Handlers change inputs through Model.Inputs, and the triggers registered in the
 * constructor then push targeted updates back to the client. The handler type chosen in the UI for
 * each parameter is kept in a name-keyed dictionary that can differ from the stored input's type
 * until an expression is written. Static helpers validate values, expressions and column picks,
 * and find which visible data functions produced given columns or tables.
 */
using Elteno.Dxp.Framework.Services;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using Elteno.Dxp.Application;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.NameMappers;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Data;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Data.SPlus;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Web.Utilities;
using DataResources = Elteno.Dxp.Data.Properties.Resources;

namespace Elteno.Dxp.Web
{
    /// <summary>
    /// Base for the input-parameter editor; subclasses supply the dialogs for custom expressions,
    /// column selection and document properties, and report whether property inputs are supported
    /// at all.
    /// </summary>
    internal abstract class DataFunctionInputWebView : NestingWebView<DataFunction>, IFlyoutWebView
    {
        /// <summary>
        /// Handler type the UI currently shows for each input parameter, keyed by parameter name
        /// rather than by parameter object. It is filled by GetInputState, SetInputType and
        /// SetExpression, and can hold a type that no stored input has yet, for example when the
        /// user picks Value before typing anything.
        /// </summary>
        private readonly ConcurrentDictionary<string, DataFunctionInputType> currentInputHandlerType = new ConcurrentDictionary<string, DataFunctionInputType>();
        private readonly DataFunctionInputPromptModel promptModel;

        /// <summary>
        /// Copied from the preferences on construction, changed by the SetGroupOptional call and
        /// only written back by UpdatePreference, so a change made in the dialog persists only when
        /// that method runs.
        /// </summary>
        private bool groupOptionalInputParameters;

        protected abstract bool SupportsProperties { get; }

        /// <summary>
        /// Subclass hook that opens a custom-expression editor; the source table and current
        /// expression passed in are already resolved by EditCustomExpression, and limiting is the
        /// client's raw bundle, which may be null.
        /// </summary>
        protected abstract void EditCustomExpressionCore(InputParameter input, DataTable sourceTable, string expression, JsonBundle limiting);

        /// <summary>
        /// Subclass hook for picking columns of one table; currentColumns holds only names already
        /// chosen from that same table, never names from another table.
        /// </summary>
        protected abstract void SelectColumnsCore(InputParameter input, DataTable sourceTable, IList<string> currentColumns, JsonBundle limiting);

        protected abstract void SelectDocumentPropertyCore(InputParameter input, string propertyName);

        /// <summary>
        /// The editor is built around the prompt model's data function, which becomes Model. The
        /// grouping preference is read here, before any handler can change it.
        /// </summary>
        protected DataFunctionInputWebView(DataFunctionInputPromptModel model) : base(model.DataFunction)
        {
            promptModel = model;
            var preferences = Model.Context.GetService<PreferenceManager>().GetPreference<DataFunctionPreferences>();
            groupOptionalInputParameters = preferences.GroupOptionalInputParameters;

            // The inputs collection trigger is registered in both modes, because both the editor
            // and the popout must refresh when inputs are added or removed.
            AddEventHandler(InputsChanged, Trigger.CreatePropertyTrigger(Model.Inputs, DataFunctionInputCollection.PropertyNames.Items));

            // Every trigger below exists only in tuning popout mode; the full editor relies on the
            // input trigger above and on its own explicit updates.
            if (!TuningPopoutMode)
                return;

            var dManager = promptModel.DataFunction.Context.GetService<DataManager>();

            // Column additions, removals, renames and type changes in any table make Column and
            // Columns inputs redraw, since their column lists or type errors may change.
            AddEventHandler(ColumnsChanged,
                Trigger.CreateSubTreeTrigger(dManager.Tables, typeof(DataColumnCollection), DataColumnCollection.PropertyNames.Items),
                Trigger.CreateSubTreeTrigger(dManager.Tables, typeof(DataColumn), DataColumn.PropertyNames.DataType, DataColumn.PropertyNames.Name));

            // Table additions and removals, and changes to a table's name, external flag or
            // axis-control flag, make Table inputs redraw.
            AddEventHandler(TablesChanged,
                Trigger.CreatePropertyTrigger(dManager.Tables, DataTableCollection.PropertyNames.Items),
                Trigger.CreateSubTreeTrigger(dManager.Tables, typeof(DataTable), DataTable.PropertyNames.IncludeInAxisControls, DataTable.PropertyNames.IsExternal, DataTable.PropertyNames.Name));

            // Fires when any mapper reference inside the implementation's inputs changes its
            // reference, which is how inputs pointing at vanished items are refreshed.
            AddEventHandler(ReferencesMissing,
                Trigger.CreateSubTreeTrigger(Model.ImplementationFunction.InputsImpl, typeof(MapperReference), MapperReference.PropertyNames.Reference));

            AddEventHandler(ColumnDataTypeChanged,
                Trigger.CreateSubTreeTrigger(Model.ImplementationFunction.InputsImpl, typeof(DataColumnReference), DataColumnReference.PropertyNames.DataType));

            // Value changes on data or document property references redraw only property-based
            // inputs, whose editors display the current property value.
            AddEventHandler(PropertyValueChanged,
                Trigger.CreateSubTreeTrigger(Model.ImplementationFunction.InputsImpl, typeof(DataPropertyReference), MapperReference.PropertyNames.Values),
                Trigger.CreateSubTreeTrigger(Model.ImplementationFunction.InputsImpl, typeof(PropertyReference), MapperReference.PropertyNames.Values));

            AddEventHandler(UpdateBehaviorChanged,
                Trigger.CreatePropertyTrigger(Model, DataFunction.PropertyNames.UpdateBehavior));

            AddEventHandler(InstanceNameChanged,
                Trigger.CreatePropertyTrigger(Model, DataFunction.PropertyNames.Name));

            // Both removal from the collection and a change of visibility route to the same
            // handler, which closes the popout only when the function is detached or hidden.
            AddEventHandler(DatafunctionNoLongerAvailable,
                Trigger.CreatePropertyTrigger(dManager.DataFunctions, DataFunctionCollection.PropertyNames.Items),
                Trigger.CreatePropertyTrigger(Model, DataFunction.PropertyNames.Visible));

            // A new definition can change the whole parameter list, so the popout is closed rather
            // than rebuilt.
            AddEventHandler(DatafunctionDefinitionChanged,
                Trigger.CreatePropertyTrigger(Model, DataFunction.PropertyNames.DataFunctionDefinition));
        }

        /// <summary>
        /// Chooses between the two client controls and changes behaviour in many handlers; it is
        /// fixed by the prompt model and not changed by this class.
        /// </summary>
        protected bool TuningPopoutMode => promptModel.TuningPopoutMode;

        /// <summary>
        /// Creates a full method name for calling the correct js method (so that it works both for the editor and the popout)
        /// </summary>
        /// <param name="method">The template for the method to be called.</param>
        /// <returns>The full name of the method.</returns>
        private string GetFullMethodName(string method)
        {
            // For example "update('{0}')" becomes
            // "Elteno.Application.DataFunctionInputControl.update('{0}');" in the editor and
            // "Elteno.Controls.FxPopout.update('{0}');" in the popout; the placeholders are kept
            // so the caller can fill them.
            return TuningPopoutMode ? "Elteno.Controls.FxPopout." + method + ";" : "Elteno.Application.DataFunctionInputControl." + method + ";";
        }

        protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, DataFunction snapshotNode)
        {
            // The whole settings bundle, including the function definition, tables, filterings and
            // markings, is sent once at initialization; later updates only send deltas or ask the
            // client to re-read.
            var settingsBundle = GetSettingsBundle(snapshotNode, promptModel.IsNewDocument, promptModel.OnlyExternalTables, SupportsProperties, snapshotNode.DataFunctionDefinition, snapshotNode.Name, promptModel.UpdateAutomatically, promptModel.TuningPopoutMode, groupOptionalInputParameters);
            scriptBuilder.AppendFormat(GetFullMethodName("initialize('{0}', {1})"), Id, JsonSerializer.Serialize(settingsBundle));
        }

        protected override void OnUpdateRequired(bool isStreaming)
        {
            // Sends only the view id; the client is expected to request fresh state through the
            // read methods such as GetUiState.
            Update(GetFullMethodName("update('{0}')"), Id);
        }

        /// <summary>
        /// In the editor this only asks for preview refresh. In the popout it sends one entry per
        /// definition parameter, in definition order, with the stored input's node id or an empty
        /// GUID for parameters that have no input, so the client can tell which parameters gained
        /// or lost inputs.
        /// </summary>
        private void InputsChanged()
        {
            if (!TuningPopoutMode)
            {
                Update(GetFullMethodName("updatePreviews()"));
            }
            else
            {
                var inputIds = new List<JsonBundle>();
                foreach (var p in Model.DataFunctionDefinition.InputParameters)
                {
                    var info = new JsonBundle();
                    inputIds.Add(info);
                    info["inputParameterName"] = p.Name;
                    if (Model.Inputs.TryGetValue(p, out var input))
                    {
                        info["id"] = input.DocumentNodeId;
                    }
                    else
                    {
                        info["id"] = Guid.Empty.ToString();
                    }
                }
                Update(GetFullMethodName("inputsChanged('{0}',{1})"), Id, JsonSerializer.Serialize(inputIds));
            }
        }

        private void ColumnsChanged()
        {
            // The set lists the input types that a column change can affect;
            // RedrawEvenIfSameParameters sends an empty GUID for every other parameter so only
            // these redraw.
            var affectedParameters = new HashSet<DataFunctionInputType>
            {
                DataFunctionInputType.Column,
                DataFunctionInputType.Columns
            };
            RedrawEvenIfSameParameters(i => affectedParameters.Contains(i.InputType));
        }

        private void TablesChanged()
        {
            var affectedParameters = new HashSet<DataFunctionInputType>
            {
                DataFunctionInputType.Table
            };
            RedrawEvenIfSameParameters(i => affectedParameters.Contains(i.InputType));
        }

        private void ReferencesMissing()
        {
            // Missing references can affect property inputs, search inputs and expressions, all of
            // which hold names that may no longer resolve.
            var affectedParameters = new HashSet<DataFunctionInputType>
            {
                DataFunctionInputType.ColumnProperty,
                DataFunctionInputType.ColumnSearch,
                DataFunctionInputType.DataTableProperty,
                DataFunctionInputType.DocumentProperty,
                DataFunctionInputType.Expression
            };
            RedrawEvenIfSameParameters(i => affectedParameters.Contains(i.InputType));
        }

        private void ColumnDataTypeChanged()
        {
            // Only search and expression inputs show type-dependent results, so a column type
            // change is limited to those two types.
            var affectedParameters = new HashSet<DataFunctionInputType>
            {
                DataFunctionInputType.ColumnSearch,
                DataFunctionInputType.Expression
            };
            RedrawEvenIfSameParameters(i => affectedParameters.Contains(i.InputType));
        }

        private void PropertyValueChanged()
        {
            // Property value changes matter only to the three property input types, whose editors
            // display the value.
            var affectedParameters = new HashSet<DataFunctionInputType>
            {
                DataFunctionInputType.ColumnProperty,
                DataFunctionInputType.DataTableProperty,
                DataFunctionInputType.DocumentProperty
            };
            RedrawEvenIfSameParameters(i => affectedParameters.Contains(i.InputType));
        }

        /// <summary>
        /// Builds the same per-parameter list as InputsChanged, but a parameter gets its real node
        /// id only when it has an input and the predicate accepts that input. For example with
        /// inputs A (Column) and B (Value) and a column-type predicate, A sends its id and B sends
        /// an empty GUID, so the client redraws only A even though the parameter set is unchanged.
        /// </summary>
        private void RedrawEvenIfSameParameters(Predicate<DataFunctionInput> redrawInput)
        {
            var inputIds = new List<JsonBundle>();
            foreach (var p in Model.DataFunctionDefinition.InputParameters)
            {
                var info = new JsonBundle();
                inputIds.Add(info);
                info["inputParameterName"] = p.Name;
                if (Model.Inputs.TryGetValue(p, out var input) && redrawInput(input))
                {
                    info["id"] = input.DocumentNodeId;
                }
                else
                {
                    info["id"] = Guid.Empty.ToString();
                }
            }
            Update(GetFullMethodName("inputChangedEvenIfSameParameter('{0}',{1})"), Id, JsonSerializer.Serialize(inputIds));
        }

        private void UpdateBehaviorChanged()
        {
            // Sends true only for Automatic; every other update behaviour is reported to the
            // client as false.
            Update(GetFullMethodName("updateBehaviorChanged('{0}',{1})"), Id, JsonSerializer.Serialize(Model.UpdateBehavior == DataFunctionUpdateBehavior.Automatic));
        }

        private void InstanceNameChanged()
        {
            Update(GetFullMethodName("instanceNameChanged('{0}',{1})"), Id, JsonSerializer.Serialize(Model.Name));
        }

        private void DatafunctionDefinitionChanged()
        {
            Update(GetFullMethodName("close('{0}')"), Id);
        }

        private void DatafunctionNoLongerAvailable()
        {
            // Reached for any change to the data function collection, so the check keeps the
            // popout open when some other function was added or removed.
            if (!Model.IsAttached || !Model.Visible)
            {
                Update(GetFullMethodName("close('{0}')"), Id);
            }
        }

        private void UpdatePreference()
        {
            // Writes the dialog's current grouping choice into the shared preferences; called on
            // Cancel and on a non-cyclic OK.
            var preferences = Model.Context.GetService<PreferenceManager>().GetPreference<DataFunctionPreferences>();
            preferences.GroupOptionalInputParameters = groupOptionalInputParameters;
        }

        protected override void InvokeModifyImpl(string method, string args)
        {
            // Cancel saves the grouping preference before raising Canceled, so the setting
            // survives even when the edit is abandoned.
            if (method.EqualsOrdinal("Cancel"))
            {
                UpdatePreference();
                Cancel();
            }
            else if (method.EqualsOrdinal("OK"))
            {
                // The cycle check runs only in the full editor. When a cycle is found the dialog
                // is not closed; instead the client is asked to show the cycles along with the
                // current auto-update choice.
                if (!TuningPopoutMode && Model.IsCyclic(out string cyclicDependencies))
                {
                    // The cycle description is one cycle per line; for example 20 lines become the
                    // first 15 followed by a line holding "...", keeping the message bounded.
                    var cycles = cyclicDependencies.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                    if (cycles.Length > 15)
                    {
                        cyclicDependencies = string.Join(Environment.NewLine, cycles.Take(15).Concat(new[] { "..." }));
                    }

                    Update(GetFullMethodName("handleCyclicDependencies({0},{1})"),
                        JsonSerializer.Serialize(cyclicDependencies),
                        JsonSerializer.Serialize(promptModel.UpdateAutomatically));
                }
                else
                {
                    // Without a cycle the preference is saved and Succeeded raised, which lets the
                    // owner of this view finish the dialog.
                    UpdatePreference();
                    Succeeded?.Invoke(this, EventArgs.Empty);
                }
            }
            else if (method.EqualsOrdinal("ValidatedOK"))
            {
                // Raised after the client has handled the cyclic-dependency prompt; unlike OK it
                // neither checks cycles again nor writes the grouping preference.
                Succeeded?.Invoke(this, EventArgs.Empty);
            }
            else if (method.EqualsOrdinal("Back"))
            {
                Back?.Invoke(this, EventArgs.Empty);
            }
            else if (method.EqualsOrdinal("RemoveInput"))
            {
                RemoveInput(JsonBundle.Deserialize(args));
            }
            else if (method.EqualsOrdinal("SetInputType"))
            {
                SetInputType(JsonBundle.Deserialize(args));
            }
            else if (method.EqualsOrdinal("SetExpression"))
            {
                SetExpression(JsonBundle.Deserialize(args));
            }
            else if (method.EqualsOrdinal("RemoveAllMissingSelections"))
            {
                RemoveAllMissingSelections(JsonBundle.Deserialize(args));
            }
            else if (method.EqualsOrdinal("SetPropertyValue"))
            {
                SetPropertyValue(JsonBundle.Deserialize(args));
            }
            else if (method.EqualsOrdinal("SetRefreshAutomatically"))
            {
                // The prompt model always records the choice; only in the popout does it also
                // change the function's live update behaviour, since in the editor that is applied
                // elsewhere.
                var refreshAutomatically = JsonBundle.Deserialize(args).GetBool("autoRefresh");
                promptModel.UpdateAutomatically = refreshAutomatically;
                if (TuningPopoutMode)
                {
                    Model.UpdateBehavior = refreshAutomatically ? DataFunctionUpdateBehavior.Automatic : DataFunctionUpdateBehavior.Manual;
                }
            }
            else if (method.EqualsOrdinal("SetGroupOptional"))
            {
                // Only the field changes here; UpdatePreference later persists it.
                groupOptionalInputParameters = JsonBundle.Deserialize(args).GetBool("groupOptional");
            }
            else if (method.EqualsOrdinal("EditCustomExpression"))
            {
                EditCustomExpression(JsonBundle.Deserialize(args));
            }
            else if (method.EqualsOrdinal("SelectColumns"))
            {
                SelectColumns(JsonBundle.Deserialize(args));
            }
            else if (method.EqualsOrdinal("SelectProperty"))
            {
                SelectDocumentProperty(JsonBundle.Deserialize(args));
            }
            else if (method.EqualsOrdinal("SetInstanceName"))
            {
                SetInstanceName(JsonBundle.Deserialize(args));
            }
            else if (method.EqualsOrdinal("ReplaceColumn"))
            {
                ReplaceColumn(JsonBundle.Deserialize(args));
            }
            else if (method.EqualsOrdinal("AddColumn"))
            {
                AddColumn(JsonBundle.Deserialize(args));
            }
            else if (method.EqualsOrdinal("RemoveColumn"))
            {
                RemoveColumn(JsonBundle.Deserialize(args));
            }
            else if (method.EqualsOrdinal("Refresh"))
            {
                // Runs the data function immediately with the prompt model's log context,
                // independent of its update behaviour.
                Model.Execute(promptModel.LogContext);
            }
            else
            {
                // Unknown method names fall through to the base view, so new names must be added
                // above to take effect.
                base.InvokeModifyImpl(method, args);
            }
        }

        /// <summary>
        /// Read requests run against the snapshot node passed in, not Model, so they see a
        /// consistent state of the function while answering.
        /// </summary>
        protected override IReadResult InvokeReadImpl(string method, string args, DataFunction snapshotNode, ReadContext readContext)
        {
            if (method.EqualsOrdinal("ValidateValue"))
            {
                return ValidateValue(JsonBundle.Deserialize(args)).AsReadResult();
            }
            if (method.EqualsOrdinal("ValidateAndFormatColumnName"))
            {
                return ValidateAndFormatColumnName(snapshotNode, JsonBundle.Deserialize(args)).AsReadResult();
            }
            if (method.EqualsOrdinal("ValidateAndFormatSearchExpression"))
            {
                return ValidateAndFormatSearchExpression(snapshotNode, JsonBundle.Deserialize(args)).AsReadResult();
            }
            if (method.EqualsOrdinal("ValidateCustomExpression"))
            {
                return ValidateCustomExpression(snapshotNode, JsonBundle.Deserialize(args)).AsReadResult();
            }
            if (method.EqualsOrdinal("GetColumnDropdownSettings"))
            {
                return GetColumnDropdownSettings(snapshotNode, JsonBundle.Deserialize(args)).AsReadResult();
            }
            if (method.EqualsOrdinal("GetVisibleColumns"))
            {
                return GetVisibleColumns(snapshotNode, JsonBundle.Deserialize(args)).AsReadResult();
            }
            if (method.EqualsOrdinal("GetColumnCount"))
            {
                return GetColumnCount(snapshotNode, JsonBundle.Deserialize(args)).AsReadResult();
            }
            if (method.EqualsOrdinal("GetSelectedColumns"))
            {
                return GetSelectedColumns(snapshotNode, JsonBundle.Deserialize(args)).AsReadResult();
            }
            if (method.EqualsOrdinal("ProvideIntellisense"))
            {
                return ProvideIntellisense(snapshotNode.Context.GetService<DataManager>(), JsonBundle.Deserialize(args)).AsReadResult();
            }
            if (method.EqualsOrdinal("GetUiState"))
            {
                return GetUiState(snapshotNode).AsReadResult();
            }
            if (method.EqualsOrdinal("GetInputState"))
            {
                // Unlike the other reads, the raw args string is used directly as the input
                // parameter name without JSON deserialization.
                return GetInputState(snapshotNode, args).AsReadResult();
            }
            return base.InvokeReadImpl(method, args, snapshotNode, readContext);
        }

        /// <summary>
        /// Table and column property inputs are always edited as expressions, and document property
        /// inputs are too when the subclass does not support properties. For example a
        /// ColumnProperty input shows the Expression editor, and because of this mapping those two
        /// types never reach the switch statements that follow its calls.
        /// </summary>
        private DataFunctionInputType FixInputTypeForEdit(DataFunctionInputType inputType)
        {
            if (inputType == DataFunctionInputType.DataTableProperty || inputType == DataFunctionInputType.ColumnProperty)
            {
                return DataFunctionInputType.Expression;
            }

            if (!SupportsProperties && inputType == DataFunctionInputType.DocumentProperty)
            {
                return DataFunctionInputType.Expression;
            }

            return inputType;
        }

        /// <summary>
        /// Builds one bundle per definition parameter with its name; a "value" bundle holding the
        /// preview text and any validation error is added only when the parameter has an input, so
        /// the client can tell unset parameters apart.
        /// </summary>
        private JsonBundle[] GetPreviews(DataFunction snapshotNode)
        {
            var result = new List<JsonBundle>();
            foreach (InputParameter p in snapshotNode.DataFunctionDefinition.InputParameters)
            {
                JsonBundle bundle = new JsonBundle() { { "inputName", p.Name } };

                if (snapshotNode.Inputs.TryGetValue(p, out DataFunctionInput input))
                {
                    var currentValue = new JsonBundle();
                    bundle["value"] = currentValue;

                    // The handler type chosen in the UI wins over the stored input type; the
                    // stored type is used only when nothing is remembered for this parameter name.
                    if (!currentInputHandlerType.TryGetValue(p.Name, out DataFunctionInputType currentHandler))
                    {
                        currentHandler = input.InputType;
                    }

                    currentHandler = FixInputTypeForEdit(currentHandler);

                    // Validation runs for every input regardless of handler, so an error message
                    // can appear next to a valid-looking preview.
                    var isValid = input.Validate(p, snapshotNode.ImplementationFunction.MangleColumnNames, DataFunctionInput.GetExecutionStatus, snapshotNode.Context.GetAncestor<DataManager>());
                    if (!isValid.IsValid)
                    {
                        currentValue.Add("errorMessage", isValid.UserMessage);
                    }

                    string preview = string.Empty;
                    switch (currentHandler)
                    {
                        case DataFunctionInputType.ColumnSearch:
                        {
                            // Only the column part of the search expression is shown here, while
                            // the Table case below shows only the table part.
                            if (input.TryGetColumnSearchExpression(out _, out string col))
                            {
                                preview = Localization.Format(WebControlResources.DataFunctionInputControl_SearchPreview, col);
                            }
                            break;
                        }
                        case DataFunctionInputType.Table:
                        {
                            if (input.TryGetColumnSearchExpression(out string table, out _))
                            {
                                preview = Localization.Format(WebControlResources.DataFunctionInputControl_TablePreview, table);
                            }
                            break;
                        }
                        case DataFunctionInputType.Column:
                        case DataFunctionInputType.Columns:
                        {
                            // For one column the preview names it; for several it gives the count
                            // and the first column's table, e.g. three columns from table T
                            // produce the Columns preview with 3 and T. An empty list leaves the
                            // preview empty.
                            if (input.TryGetSimpleColumnNames(out IList<QualifiedName> columns))
                            {
                                if (columns.Count == 1)
                                {
                                    preview = Localization.Format(WebControlResources.DataFunctionInputControl_ColumnPreview, columns[0].Name);
                                }
                                else if (columns.Count > 0)
                                {
                                    preview = Localization.Format(WebControlResources.DataFunctionInputControl_ColumnsPreview, columns.Count, columns[0].TableName);
                                }
                            }
                            break;
                        }
                        case DataFunctionInputType.Value:
                        {
                            // A value is previewed only when it parses, is valid and is of a
                            // simple type, and is then formatted with that type's formatter;
                            // anything else leaves the preview empty.
                            if (input.TryGetValue(out DataValue value) && value.HasValidValue && value.DataType.IsSimple)
                            {
                                preview = Localization.Format(WebControlResources.DataFunctionInputControl_ValuePreview, value.DataType.Formatter.Format(value.ValidValue));
                            }
                            break;
                        }
                        case DataFunctionInputType.DocumentProperty:
                        {
                            if (input.TryGetSimpleDocumentPropertyName(out string propName))
                            {
                                preview = Localization.Format(WebControlResources.DataFunctionInputControl_PropertyPreview, propName);
                            }
                            break;
                        }
                        case DataFunctionInputType.Expression:
                        {
                            // The raw expression is shown as-is, which also covers property inputs
                            // mapped to Expression by FixInputTypeForEdit.
                            preview = Localization.Format(WebControlResources.DataFunctionInputControl_ExpressionPreview, input.Expression);
                            break;
                        }
                        case DataFunctionInputType.None:
                        {
                            preview = string.Empty;
                            break;
                        }
                        default:
                            // Any input type not handled above throws, so adding a new input type
                            // requires a new case here.
                            throw new EnumNotImplementedException<DataFunctionInputType>(currentHandler);
                    }
                    currentValue["preview"] = preview;
                }
                result.Add(bundle);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Required parameters are combined with AND and optional ones counted. For example two
        /// required parameters with one set give allRequiredParametersPresent false, and three
        /// optional parameters with two set give numOptionalConfigured 2.
        /// </summary>
        private JsonBundle GetUiState(DataFunction snapshotNode)
        {
            bool allRequired = true;
            int numOptionalConfigured = 0;
            foreach (var p in snapshotNode.DataFunctionDefinition.InputParameters)
            {
                bool run = snapshotNode.Inputs.TryGetValue(p, out _);
                if (p.IsOptional)
                    numOptionalConfigured += run ? 1 : 0;
                else
                    allRequired &= run;
            }

            return new JsonBundle()
            {
                { "previews", GetPreviews(snapshotNode) },
                { "instanceName", snapshotNode.Name },
                { "allRequiredParametersPresent", allRequired },
                { "numOptionalConfigured", numOptionalConfigured }
            };
        }

        /// <summary>
        /// Builds the full editing state for one parameter. Parameters excluded by IncludeParameter
        /// return only the include flag. A parameter with an input gets its id, expression,
        /// validation, limiting, handler type and a type-specific section. A parameter without an
        /// input gets an empty id and the remembered or default handler type.
        /// </summary>
        private JsonBundle GetInputState(DataFunction snapshotNode, string inputName)
        {
            InputParameter inputParameter = GetInputParameter(snapshotNode, inputName);
            var include = IncludeParameter(snapshotNode, inputParameter, promptModel.TuningPopoutMode);

            var bundleResult = new DataFunctionInputStateBundle(include);

            if (!include)
            {
                return bundleResult.ToBundle();
            }

            if (snapshotNode.Inputs.TryGetValue(inputParameter, out DataFunctionInput input))
            {
                var dataManager = snapshotNode.Context.GetService<DataManager>();

                bundleResult.SetId(input.DocumentNodeId);
                bundleResult.SetExpression(input.Expression);
                var isValid = input.Validate(inputParameter, snapshotNode.ImplementationFunction.MangleColumnNames, DataFunctionInput.GetExecutionStatus, dataManager);
                if (!isValid.IsValid)
                {
                    // The second argument reports whether the error involves missing filterings or
                    // markings, so the client can offer to remove them.
                    bundleResult.SetError(isValid.UserMessage, isValid.MissingSelectionsCount != 0);
                }
                bundleResult.SetLimiting(input.IncludeActiveFiltering, input.Selections, isValid);

                var inputType = input.InputType;
                // The popout shows the stored input type unchanged; only the editor applies the
                // remembered handler choice and the property-to-expression mapping.
                if (!promptModel.TuningPopoutMode)
                {
                    if (currentInputHandlerType.TryGetValue(inputParameter.Name, out DataFunctionInputType currentHandler))
                    {
                        inputType = currentHandler;
                    }
                    inputType = FixInputTypeForEdit(inputType);
                }
                bundleResult.SetInputType(inputType);
                // The resolved type is remembered, so later previews and SetExpression calls use
                // the same handler this state reported.
                currentInputHandlerType[inputName] = inputType;

                // The data table is reported only when no selections are missing.
                if (isValid.MissingSelectionsCount == 0)
                {
                    bundleResult.SetDataTable(input.DataTableReference);
                }

                switch (inputType)
                {
                    case DataFunctionInputType.None:
                    case DataFunctionInputType.Expression:
                        break;
                    case DataFunctionInputType.ColumnSearch:
                    case DataFunctionInputType.Table:
                        // Both search and table inputs are stored as a table name plus search
                        // expression, so one parse serves both types.
                        if (input.TryGetColumnSearchExpression(out string table, out string searchExpression))
                        {
                            bundleResult.SetColumnSearch(dataManager, table, searchExpression);
                        }
                        break;
                    case DataFunctionInputType.Column:
                    case DataFunctionInputType.Columns:
                        if (input.TryGetSimpleColumnNames(out IList<QualifiedName> columns))
                        {
                            bundleResult.SetColumnNames(columns);

                            // In the popout the dropdown choices come from the columns of the
                            // first selected column's table that are allowed for this parameter.
                            if (TuningPopoutMode)
                            {
                                var cols = GetValidColumns(snapshotNode, new JsonBundle() { { "inputName", inputName }, { "tableName", columns[0].TableName } }).ToList();
                                var columnNames = cols.Select(dc => dc.Name).ToList();

                                bundleResult.SetColumnDropdownInfo(columns, columnNames);
                            }
                        }
                        break;
                    case DataFunctionInputType.Value:
                        if (input.TryGetValue(out DataValue value) && value.HasValidValue && value.DataType.IsSimple)
                        {
                            bundleResult.SetValidValue(value);
                        }
                        else
                        {
                            // When the stored value is unusable the editor starts from the first
                            // simple allowed data type; First throws if the parameter allows no
                            // simple type.
                            bundleResult.SetInvalidValue(inputParameter.AllowedDataTypes.First(dt => dt.IsSimple));
                        }
                        break;
                    case DataFunctionInputType.DocumentProperty:
                        {
                            if (input.TryGetSimpleDocumentPropertyName(out string propertyName))
                            {
                                string tooltip = Localization.Format(WebControlResources.DataFunctionInputControl_DocumentPropertyTooltip, propertyName);
                                // Document properties are always looked up in the document
                                // provider's container, unlike table and column properties, which
                                // need their table or column to exist.
                                var container = snapshotNode.Context.GetService<IDocumentPropertiesProvider>().DataPropertyContainer;
                                bundleResult.SetProperty(container, propertyName, tooltip, snapshotNode.Context);
                            }
                            else
                            {
                                bundleResult.SetPropertNotFound();
                            }
                        }
                        break;
                    case DataFunctionInputType.DataTableProperty:
                        {
                            if (input.TryGetSimpleTablePropertyName(out string tableName, out string propertyName))
                            {
                                string tooltip = Localization.Format(WebControlResources.DataFunctionInputControl_DataTablePropertyTooltip, propertyName, tableName);
                                // Stays null when the table no longer exists; SetProperty still
                                // receives the name and tooltip.
                                DataPropertyContainer container = null;
                                if (dataManager.Tables.TryGetValue(tableName, out DataTable tbl))
                                {
                                    container = tbl.DataPropertyContainer;
                                }
                                bundleResult.SetProperty(container, propertyName, tooltip, snapshotNode.Context);
                            }
                            else
                            {
                                bundleResult.SetPropertNotFound();
                            }
                        }
                        break;
                    case DataFunctionInputType.ColumnProperty:
                        {
                            if (input.TryGetSimpleColumnPropertyName(out var col, out string propertyName))
                            {
                                string tooltip = Localization.Format(WebControlResources.DataFunctionInputControl_ColumnPropertyTooltip, propertyName, col.Name, col.TableName);
                                // Stays null unless both the table and the column are found, so a
                                // renamed or removed column leaves only the name and tooltip.
                                DataPropertyContainer container = null;
                                if (dataManager.Tables.TryGetValue(col.TableName, out var tab) && tab.Columns.TryGetValue(col.Name, out var column))
                                {
                                    container = column.DataPropertyContainer;
                                }
                                bundleResult.SetProperty(container, propertyName, tooltip, snapshotNode.Context);
                            }
                            else
                            {
                                bundleResult.SetPropertNotFound();
                            }
                        }
                        break;
                    default:
                        throw new EnumNotImplementedException<DataFunctionInputType>(inputType);
                }
            }
            else
            {
                // With no input the id is an empty GUID, matching the convention used by
                // InputsChanged and RedrawEvenIfSameParameters.
                bundleResult.SetId(Guid.Empty);
                if (currentInputHandlerType.TryGetValue(inputName, out DataFunctionInputType currentHandler))
                {
                    bundleResult.SetInputType(currentHandler);
                }
                else
                {
                    // Defaults to the first allowed handler type for the current document, table
                    // and property settings, and remembers it so the next read reports the same
                    // type; First requires at least one allowed type.
                    var defaultHandler = inputParameter.GetAllowedInputHandlerTypes(promptModel.IsNewDocument, promptModel.OnlyExternalTables, SupportsProperties).First();
                    bundleResult.SetInputType(defaultHandler);
                    currentInputHandlerType[inputName] = defaultHandler;
                }
            }
            return bundleResult.ToBundle();
        }

        private void EditCustomExpression(JsonBundle args)
        {
            var inputName = args.GetString("inputName");
            var inputParam = GetInputParameter(inputName);
            if (inputParam != null)
            {
                // Starts from the first non-external table, which may be null; an existing input's
                // own table replaces it when the input has one.
                DataTable sourceTable = Model.Context.GetService<DataManager>().Tables.FirstOrDefault(dt => !dt.IsExternal);
                string expression = string.Empty;
                if (Model.Inputs.TryGetValue(inputParam, out var input))
                {
                    sourceTable = input.DataTableReference ?? sourceTable;
                    expression = input.Expression ?? string.Empty;
                }

                EditCustomExpressionCore(inputParam, sourceTable, expression, args.GetBundle("limiting"));
            }
        }

        private void SelectColumns(JsonBundle args)
        {
            var inputName = args.GetString("inputName");
            var inputParam = GetInputParameter(inputName);
            string tableName = args.GetString("tableName");
            if (inputParam != null &&
                Model.Context.GetService<DataManager>().Tables.TryGetValue(tableName, out var dataTable))
            {
                var toPreselect = new List<string>();

                // Preselect should only be for the same table, since we are switching tables we should not preselect anything on another table.
                if (Model.Inputs.TryGetValue(inputParam, out var input)
                    && input.TryGetSimpleColumnNames(out IList<QualifiedName> columns))
                {
                    // Only names from the target table are preselected; e.g. existing columns T.a
                    // and U.b with tableName T preselect just "a".
                    toPreselect.AddRange(columns.Where(qn => qn.TableName == tableName).Select(qn => qn.Name));
                }

                SelectColumnsCore(inputParam, dataTable, toPreselect, args.GetBundle("limiting"));
            }
        }

        private void ReplaceColumn(JsonBundle args)
        {
            string inputName = args.GetString("inputName");
            string tableName = args.GetString("tableName");

            // Replaces one entry of the input's current column list with the column picked from
            // the allowed columns of the named table.
            SetNewColumns(inputName, tableName, columns =>
            {
                // The args carry two indexes: columnIndex selects among the allowed columns of the
                // table, while indexToChange is the position in the input's current list.
                var currentColumn = GetColumnAtIndex(Model, args);
                if (currentColumn != null)
                {
                    int indexToChange = args.GetInt("indexToChange", 0);
                    columns[indexToChange] = currentColumn.QualifiedName;
                }
            });
        }

        private void AddColumn(JsonBundle args)
        {
            string inputName = args.GetString("inputName");
            string tableName = args.GetString("tableName");

            // Appends the picked column to the input's current list; an invalid or negative
            // columnIndex appends nothing but the expression is still rewritten.
            SetNewColumns(inputName, tableName, columns =>
            {
                var currentColumn = GetColumnAtIndex(Model, args);
                if (currentColumn != null)
                {
                    columns.Add(currentColumn.QualifiedName);
                }
            });
        }

        private void RemoveColumn(JsonBundle args)
        {
            string inputName = args.GetString("inputName");
            string tableName = args.GetString("tableName");

            SetNewColumns(inputName, tableName, columns =>
            {
                // Removes by position in the input's current column list, defaulting to the first
                // entry when no index is sent.
                int indexToRemove = args.GetInt("indexToRemove", 0);
                columns.RemoveAt(indexToRemove);
            });
        }

        /// <summary>
        /// Works only when the parameter exists, the named table exists and the input currently
        /// holds simple column names. The callback edits that list in place, and the list is then
        /// written back as one escaped, comma-separated expression.
        /// </summary>
        private void SetNewColumns(string inputName, string tableName, Action<IList<QualifiedName>> updateColumns)
        {
            var inputParam = GetInputParameter(inputName);
            if (inputParam != null &&
                Model.Context.GetService<DataManager>().Tables.TryGetValue(tableName, out _) &&
                Model.Inputs.TryGetValue(inputParam, out var input) &&
                input.TryGetSimpleColumnNames(out IList<QualifiedName> columns))
            {
                updateColumns(columns);

                var newExpression = string.Join(", ", columns.Select(ExpressionUtilities.EscapeQualifiedName));
                // Null limiting makes GetLimiting reuse the existing input's filtering flag and
                // selections, and false keeps the current handler type instead of switching to
                // Expression.
                SetExpression(inputParam, newExpression, null, false);
            }
        }

        private void SelectDocumentProperty(JsonBundle args)
        {
            var inputName = args.GetString("inputName");
            var inputParam = GetInputParameter(inputName);

            string propertyName = args.GetString("propertyName");

            SelectDocumentPropertyCore(inputParam, propertyName);
        }

        private void SetInstanceName(JsonBundle args)
        {
            // Surrounding spaces are removed first, so "  " is ignored like an empty name and " Fx
            // " is treated as "Fx".
            var name = args.GetString("name").Trim();
            if (string.IsNullOrEmpty(name) || name == Model.Name)
            {
                return;
            }
            // The collection makes the name unique, so the name stored can differ from the one
            // typed; the update then sends the actual name back.
            Model.Name = Model.Context.GetAncestor<DataFunctionCollection>().CreateUniqueName(name, Model);
            ScheduleUpdate();
        }

        internal static JsonBundle ProvideIntellisense(DataManager dataManager, JsonBundle args)
        {
            string tableName = args.GetString("tableName");
            // An unknown table yields only valid false, and no completion is attempted.
            if (!dataManager.Tables.TryGetValue(tableName, out var table))
            {
                return new JsonBundle { { "valid", false } };
            }

            // Completion itself is shared with the calculated column view, using the resolved
            // table.
            return CalculatedColumnWebView.ProvideIntellisense(table, args);
        }

        /// <summary>
        /// Parses a typed value for a given data type and returns it formatted as an expression
        /// literal, or a null expression with the type's parse error.
        /// </summary>
        private static JsonBundle ValidateValue(JsonBundle args)
        {
            var allowEmpty = args.GetBool("allowEmptyOrWhitespace");

            string valueAsString = args.GetString("value");
            // Trimming happens only when empty input is not allowed, so with allowEmpty a value of
            // "  " is passed to the parser as it is.
            if (!allowEmpty)
            {
                valueAsString = valueAsString?.Trim();
            }
            // An empty value without allowEmpty is reported as an empty expression with no error,
            // which the client can treat as clearing the input.
            if (string.IsNullOrEmpty(valueAsString) && !allowEmpty)
            {
                return new JsonBundle { { "expression", string.Empty } };
            }

            var dataType = DataType.FromName(args.GetString("dataType"));

            if (TryGetValue(valueAsString, dataType, out var val, out string errorMessage))
            {
                return new JsonBundle
                {
                    {"expression", ExpressionUtilities.FormatObjectValue(val)},
                    {"allowEmpty", allowEmpty}
                };
            }
            return new JsonBundle { { "expression", null }, { "error", errorMessage } };
        }

        /// <summary>
        /// The formatter is cloned before ExactParse is set, so the data type's shared formatter
        /// keeps its own parse mode. A successful parse is wrapped in a DataValue of the given type
        /// and its valid value returned; a failed parse returns null with the type's parse error
        /// message.
        /// </summary>
        internal static bool TryGetValue(string valueAsString, DataType dataType, out object parsedValue, out string errorMessage)
        {
            errorMessage = string.Empty;
            var formatter = (DataFormatterBase)((ICloneable)dataType.Formatter).Clone();
            formatter.ExactParse = true;
            if (formatter.TryParse(valueAsString, out object parsedVal))
            {
                var val = DataValue.Create(dataType, parsedVal);
                parsedValue = val.ValidValue;
                return true;
            }
            errorMessage = dataType.GetParseErrorMessage();
            parsedValue = null;
            return false;
        }

        /// <summary>
        /// Resolves the parameter from the snapshot and passes its type and allowed data types to
        /// the shared validator; the parameter name is expected to exist.
        /// </summary>
        private static JsonBundle ValidateCustomExpression(DataFunction snapshotNode, JsonBundle args)
        {
            var inputName = args.GetString("inputName");
            var inputParam = GetInputParameter(snapshotNode, inputName);
            return ValidateCustomExpression(args,
                snapshotNode.Context.GetService<DataManager>(),
                inputParam.ParameterType,
                inputParam.IsAllowedDataType,
                inputParam.AllowedDataTypes);
        }

        /// <summary>
        /// Validates an expression against a table. Each failure returns the expression with an
        /// error, and success returns it alone; the returned expression may be rewritten with
        /// qualified names.
        /// </summary>
        internal static JsonBundle ValidateCustomExpression(
            JsonBundle args,
            DataManager dataManager,
            ParameterType parameterType,
            Func<DataType, bool> isAllowedDataType,
            IList<DataType> allowedDataTypes)
        {
            string tableName = args.GetString("tableName");
            string expression = args.GetString("expression");
            if (dataManager.Tables.TryGetValue(tableName, out var table))
            {
                // Qualify all names such that we can use a "flat" table dependency
                var parsedExpressions = ColumnExpressionList.CreateWithEmptyAsNoExpressions(expression, table);
                // A list may hold several comma-separated expressions; the first invalid one
                // supplies the error message.
                var expressionParsed = parsedExpressions.FirstOrDefault(e => !e.IsValid);
                if (expressionParsed != null)
                {
                    return
                        new JsonBundle
                        {
                            { "expression", expression },
                            { "error", expressionParsed.ErrorDisplayMessage }
                        };
                }
                // Only Table parameters accept several expressions; e.g. "[a], [b]" for a Column
                // or Value parameter is rejected.
                if (parameterType != ParameterType.Table && parsedExpressions.Count > 1)
                {
                    return
                        new JsonBundle
                        {
                            { "expression", expression },
                            { "error", DataResources.OnlySingleExpressionAllowed }
                        };
                }
                // Names are qualified with the table and the text re-printed with comments only
                // when no preprocessor entities are used; otherwise the expression is returned as
                // the user wrote it.
                if (!parsedExpressions.IsPreprocessorEntitiesUsed)
                {
                    parsedExpressions = parsedExpressions.QualifyNames(table.Name);
                    expression = parsedExpressions.PrettyPrint(PrettyPrintContext.DefaultWithComments);
                }

                // The type check context is built from the same table, so every parsed expression
                // is checked in that table's scope.
                var checkContext = new QualifiedTypeCheckContext(table);

                try
                {
                    foreach (var parsedExpression in parsedExpressions)
                    {
                        var typecheked = parsedExpression.CreateTypecheckedExpression(checkContext, table.Name);
                        var type = typecheked.ReturnType.DataType;

                        // The first expression whose result type is not allowed stops validation;
                        // the message lists the single allowed type or all allowed types joined
                        // with "', '".
                        if (!isAllowedDataType(type))
                        {
                            string error;
                            if (allowedDataTypes.Count == 1)
                            {
                                error = Localization.Format(
                                    DataResources.WrongExpressionTypeOneTypeAllowed,
                                    type.Name,
                                    allowedDataTypes[0]);
                            }
                            else
                            {
                                error = Localization.Format(
                                    DataResources.WrongExpressionTypeManyTypesAllowed,
                                    type.Name,
                                    string.Join("', '", allowedDataTypes));
                            }

                            return
                                new JsonBundle
                                {
                                    { "expression", expression },
                                    { "error", error }
                                };
                        }

                        // Value parameters need a single result, so every column must sit inside
                        // an aggregation; e.g. "Sum([x])" passes and "[x]" fails.
                        if (parameterType == ParameterType.Value && !typecheked.AllColumnsInsideAggregationMethods())
                        {
                            return
                                new JsonBundle
                                {
                                    { "expression", expression },
                                    { "error", DataResources.ExpressionMustBeAggregated }
                                };
                        }
                    }
                }
                catch (ExpressionTypeException e)
                {
                    return
                        new JsonBundle
                        {
                            { "expression", expression },
                            { "error", e.GetUserMessageOrMessage() }
                        };
                }

                return
                    new JsonBundle
                    {
                        { "expression", expression }
                    };
            }
            

            // Reached only when the table name does not resolve; no parsing is attempted in that
            // case.
            return
                new JsonBundle
                {
                    { "expression", expression },
                    { "error",  Localization.Format(DataResources.Expression_TableNotFound, tableName)}
                };
        }

        /// <summary>
        /// Maps a column index chosen in the dropdown to the column's escaped qualified name for
        /// the expression and its plain name for display; an index that does not resolve gives an
        /// empty expression.
        /// </summary>
        private static JsonBundle ValidateAndFormatColumnName(DataFunction snapshotNode, JsonBundle args)
        {
            var column = GetColumnAtIndex(snapshotNode, args);

            return column != null
                ? new JsonBundle
                {
                    { "expression", column.EscapedQualifiedName },
                    { "columnName", column.Name }
                }
                : new JsonBundle
                {
                    { "expression", string.Empty }
                };
        }

        private static JsonBundle ValidateAndFormatSearchExpression(DataFunction snapshotNode, JsonBundle args)
        {
            string tableName = args.GetString("tableName");
            string searchExpression = args.GetString("searchExpression");
            string escapedSearchExpression = string.Empty;
            string errorMessage = string.Empty;
            int columnCount = 0;
            
            // Blank or whitespace-only searches return an empty expression, a count of 0 and no
            // error.
            if (!string.IsNullOrWhiteSpace(searchExpression))
            {
                // The search expression is built even when the table does not exist, so the client
                // gets both the expression and the table-not-found error.
                escapedSearchExpression = DataFunctionInput.CreateColumnSearchExpression(tableName, searchExpression);
                if (snapshotNode.Context.GetService<DataManager>().Tables.TryGetValue(tableName, out var table))
                {
                    // The count is the number of columns the search matches in the table, with no
                    // filtering by allowed data type.
                    columnCount = table.Columns.FindAll(searchExpression).Count();
                }
                else
                {
                    errorMessage = Localization.Format(DataResources.Expression_TableNotFound, tableName);
                }
            }
            return new JsonBundle
                {
                    { "expression", escapedSearchExpression},
                    { "columnCount", columnCount },
                    { "error", errorMessage }
                };
        }

        /// <summary>
        /// Same as the overload below, with the resolved table discarded.
        /// </summary>
        private static IEnumerable<DataColumn> GetValidColumns(DataFunction snapshotNode, JsonBundle arg)
        {
            return GetValidColumns(snapshotNode, arg, out var _);
        }

        /// <summary>
        /// Returns the named table's columns narrowed to those the parameter allows. An unknown
        /// table gives an empty sequence and a null table, while an unknown parameter gives every
        /// column of the table unfiltered.
        /// </summary>
        private static IEnumerable<DataColumn> GetValidColumns(DataFunction snapshotNode, JsonBundle args, out DataTable table)
        {
            string tableName = args.GetString("tableName");
            table = snapshotNode.Context.GetService<DataManager>().Tables.FirstOrDefault(t => t.Name == tableName);

            if (table == null)
            {
                return Enumerable.Empty<DataColumn>();
            }

            string inputName = args.GetString("inputName");
            var inputParam = GetInputParameter(snapshotNode, inputName);
            return inputParam?.GetAllowedDataColumns(table.Columns) ?? table.Columns;
        }

        /// <summary>
        /// Positions of the dropdown match the order of GetValidColumns, so initialColumnIx is an
        /// index into the allowed columns and can be used later as columnIndex.
        /// </summary>
        private static JsonBundle GetColumnDropdownSettings(DataFunction snapshotNode, JsonBundle args)
        {
            var columnNames = GetValidColumns(snapshotNode, args).Select(dc => dc.Name).ToList();

            string columnName = args.GetString("columnName");
            bool hasColumnError = args.GetBool("hasColumnError");

            int initialColumnIx;
            if (columnName != null)
            {
                initialColumnIx = columnNames.IndexOf(columnName);
                // When the named column is not among the allowed columns and no error was flagged,
                // the first allowed column is used instead. With hasColumnError set, the index
                // stays -1 so the client keeps showing the broken name.
                if (initialColumnIx < 0 && !hasColumnError)
                {
                    // This should not happen. A column(index) has been selected which we can not find in the table we are listing the columns from.
                    columnName = columnNames.FirstOrDefault();
                    initialColumnIx = 0;
                }
            }
            else
            {
                // No current column selects the first allowed one; an empty column list gives a
                // null name with index 0.
                columnName = columnNames.FirstOrDefault();
                initialColumnIx = 0;
            }

            // The longest name is found by length, with the earlier one kept on ties; the client
            // can use it to size the dropdown.
            string longestName = columnNames.Aggregate(string.Empty, (longest, c) => c.Length > longest.Length ? c : longest);

            return new JsonBundle
            {
                { "columnCount", columnNames.Count},
                { "initialColumnName", columnName },
                { "initialColumnIx", initialColumnIx },
                { "longestName", longestName }
            };
        }

        /// <summary>
        /// Returns one page of the allowed columns, optionally narrowed by a search. Each entry's
        /// index is its position among all allowed columns, not among the search results, so it can
        /// be passed back as columnIndex.
        /// </summary>
        private static JsonBundle[] GetVisibleColumns(DataFunction snapshotNode, JsonBundle args)
        {
            int low = args.GetInt("low");
            int high = args.GetInt("high");
            string searchExpression = args.GetString("searchExpression");

            var columns = GetValidColumns(snapshotNode, args, out var _).ToList();
            IEnumerable<DataColumn> cols = columns;

            if (!string.IsNullOrEmpty(searchExpression))
            {
                cols = SearchableCollection.FindAll(searchExpression, columns);
            }

            // The range is inclusive; e.g. low 10 and high 19 return up to ten columns starting at
            // the eleventh.
            return cols.Skip(low).Take(high - low + 1).Select(c =>
                new JsonBundle
                {
                    { "name", c.Name },
                    { "index", columns.IndexOf(c) }
                }).ToArray();
        }

        /// <summary>
        /// Counts the allowed columns of the table, after the search when one is given; an unknown
        /// table counts 0.
        /// </summary>
        private static int GetColumnCount(DataFunction snapshotNode, JsonBundle args)
        {
            string searchExpression = args.GetString("searchExpression");

            IEnumerable<DataColumn> cols = GetValidColumns(snapshotNode, args);

            if (!string.IsNullOrEmpty(searchExpression))
            {
                cols = SearchableCollection.FindAll(searchExpression, cols);
            }

            return cols.Count();
        }

        /// <summary>
        /// Returns one inclusive page of the columns currently held by the input, marking any that
        /// are missing or of a disallowed type. A column search input is expanded against its
        /// table; otherwise simple column names are used. Other inputs, unknown parameters and
        /// absent inputs return an empty array.
        /// </summary>
        private static JsonBundle[] GetSelectedColumns(DataFunction snapshotNode, JsonBundle args)
        {
            int low = args.GetInt("low");
            int high = args.GetInt("high");

            var inputName = args.GetString("inputName");

            var inputParam = GetInputParameter(snapshotNode, inputName);
            if (inputParam is null)
            {
                return Array.Empty<JsonBundle>();
            }

            DataManager dataManager;
            if (snapshotNode.Inputs.TryGetValue(inputParam, out DataFunctionInput input))
            {
                // The data manager is assigned before any call to the local Columns function,
                // which reads it.
                dataManager = snapshotNode.Context.GetService<DataManager>();

                if (input.TryGetColumnSearchExpression(out string tableName, out string searchExpression) &&
                    dataManager.Tables.TryGetValue(tableName, out var table))
                {
                    return Columns(
                            table.Columns.FindAll(searchExpression).Skip(low).Take(high - low + 1).Select(col => col.QualifiedName).ToArray())
                        .ToArray();
                }

                if (input.TryGetSimpleColumnNames(out var simpleColumns))
                {
                    return Columns(
                            simpleColumns.Skip(low).Take(high - low + 1).ToArray())
                        .ToArray();
                }
            }

            return Array.Empty<JsonBundle>();

            // Treats every name as belonging to the first name's table. If that table is missing,
            // every entry is marked as an error.
            IEnumerable<JsonBundle> Columns(QualifiedName[] columns)
            {
                if (columns.Length == 0)
                {
                    yield break;
                }

                if (dataManager.Tables.TryGetValue(columns[0].TableName, out var dataTable))
                {
                    foreach (var qn in columns)
                    {
                        var bundle = new JsonBundle { { "name", qn.Name } };
                        // An entry is an error when its column no longer exists in the table or
                        // its data type is not allowed for the parameter.
                        if (!(dataTable.Columns.TryGetValue(qn.Name, out var column) && inputParam.IsAllowedDataType(column.DataType)))
                        {
                            bundle["error"] = true;
                            yield return bundle;
                        }
                        else
                        {
                            yield return bundle;
                        }

                    }
                }
                else
                {
                    foreach (var item in columns.Select(qn => new JsonBundle { { "name", qn.Name }, { "error", true } }))
                    {
                        yield return item;
                    }
                }
            }
        }

        private static DataColumn GetColumnAtIndex(DataFunction snapshotNode, JsonBundle args)
        {
            int columnIndex = args.GetInt("columnIndex");
            // Negative indexes give null, and an index past the end of the allowed columns also
            // gives null through FirstOrDefault.
            return columnIndex < 0 ? null : GetValidColumns(snapshotNode, args).Skip(columnIndex).FirstOrDefault();
        }

        /// <summary>
        /// Records the chosen handler type before anything else, so the UI keeps it even when no
        /// input exists. An existing input of another type is converted when its expression fits
        /// the new type, and removed when it does not. An update is always scheduled, including
        /// when nothing changed.
        /// </summary>
        private void SetInputType(JsonBundle args)
        {
            var inputName = args.GetString("inputName");
            // A missing or unrecognised type falls back to None.
            var inputType = args.GetEnumValue<DataFunctionInputType>("inputType", DataFunctionInputType.None);
            currentInputHandlerType[inputName] = inputType;
            var inputParam = GetInputParameter(inputName);

            if (inputParam != null
                && Model.Inputs.TryGetValue(inputParam, out var input)
                && inputType != input.InputType)
            {
                switch (inputType)
                {
                    case DataFunctionInputType.Value:
                        // Each case keeps the current expression under the new type only if it
                        // already has the shape that type needs, e.g. a single column reference
                        // for Column; otherwise the input is removed.
                        if (input.TryGetValue(out _))
                        {
                            ChangeInputType();
                        }
                        else
                        {
                            RemoveInput();
                        }
                        break;
                    case DataFunctionInputType.DocumentProperty:
                        if (input.TryGetSimpleDocumentPropertyName(out _))
                        {
                            ChangeInputType();
                        }
                        else
                        {
                            RemoveInput();
                        }
                        break;
                    case DataFunctionInputType.Column:
                        if (input.TryGetSimpleColumnName(out _))
                        {
                            ChangeInputType();
                        }
                        else
                        {
                            RemoveInput();
                        }
                        break;
                    case DataFunctionInputType.Columns:
                        if (input.TryGetSimpleColumnNames(out _))
                        {
                            ChangeInputType();
                        }
                        else
                        {
                            RemoveInput();
                        }
                        break;
                    case DataFunctionInputType.None:
                        // Choosing None always removes the input.
                        Model.Inputs.Remove(inputParam);
                        break;
                    case DataFunctionInputType.ColumnSearch:
                        // An existing search is kept. Without one, the input's table is used to
                        // build a "*" search over all its columns, keeping the filtering flag and
                        // selections; with no table the input is removed.
                        if (input.TryGetColumnSearchExpression(out _, out _))
                        {
                            ChangeInputType();
                        }
                        else if (input.DataTableReference != null)
                        {
                            Model.Inputs.SetInput(
                                inputParam,
                                DataFunctionInput.CreateColumnSearchExpression(input.DataTableReference.Name, "*"),
                                input.IncludeActiveFiltering,
                                DataFunctionInputType.ColumnSearch,
                                promptModel.LogContext,
                                input.Selections.ToArray());
                        }
                        else
                        {
                            RemoveInput();
                        }
                        break;
                    case DataFunctionInputType.Table:
                        // A Table input is always rebuilt as a "*" search over the input's table,
                        // even when the input already holds a search.
                        if (input.DataTableReference != null)
                        {
                            var columnSearch = DataFunctionInput.CreateColumnSearchExpression(input.DataTableReference.Name, "*");
                            Model.Inputs.SetInput(
                                inputParam,
                                columnSearch,
                                input.IncludeActiveFiltering,
                                DataFunctionInputType.Table,
                                promptModel.LogContext,
                                input.Selections.ToArray());
                        }
                        else
                        {
                            Model.Inputs.Remove(inputParam);
                        }
                        break;
                    case DataFunctionInputType.Expression:
                        {
                            // Any expression is acceptable as an Expression input, so no shape
                            // check is needed.
                            ChangeInputType();
                            break;
                        }
                    default:
                        throw new EnumNotImplementedException<DataFunctionInputType>(inputType);
                }
            }

            ScheduleUpdate();

            void ChangeInputType()
            {
                 // Keeps the expression, filtering flag and selections and changes only the stored
                 // input type.
                 Model.Inputs.SetInput(
                    inputParam,
                    input.Expression,
                    input.IncludeActiveFiltering,
                    inputType,
                    promptModel.LogContext,
                    input.Selections.ToArray());
            }

            void RemoveInput()
            {
                Model.Inputs.Remove(inputParam);
            }
        }

        /// <summary>
        /// Removes the input by parameter name; an update is scheduled only if something was
        /// removed and the client asked for it.
        /// </summary>
        private void RemoveInput(JsonBundle args)
        {
            var inputName = args.GetString("inputName");
            bool doUpdate = args.GetBool("forceUpdate");

            if (Model.Inputs.Remove(inputName, promptModel.LogContext) && doUpdate)
            {
                ScheduleUpdate();
            }
        }

        /// <summary>
        /// Resolves the limiting to apply. A limiting bundle from the client wins; its filtering
        /// and marking names are looked up in the data manager, unknown names are dropped, and
        /// filterings come before markings. Without a bundle the existing input's flag and
        /// selections are copied; with neither, filtering is off and selections empty.
        /// </summary>
        private static void GetLimiting(DataFunction snapshotNode, InputParameter inputParam, JsonBundle limiting, out bool includeActiveFiltering, out List<DataSelection> selections)
        {
            includeActiveFiltering = false;
            selections = new List<DataSelection>();
            var dataManager = snapshotNode.Context.GetService<DataManager>();

            if (limiting != null)
            {
                includeActiveFiltering = limiting.GetBool("includeActiveFiltering");

                var filterings = limiting.GetStringArray("filterings") ?? Array.Empty<string>();
                for (int i = 0; i < filterings.Length; i++)
                {
                    string fName = filterings[i];
                    // The first filtering with the name is used, so duplicate names resolve to one
                    // selection.
                    var filtering = dataManager.Filterings.FirstOrDefault(f => f.Name == fName);
                    if (filtering != null)
                    {
                        selections.Add(filtering);
                    }
                }

                var markings = limiting.GetStringArray("markings") ?? Array.Empty<string>();
                for (int i = 0; i < markings.Length; i++)
                {
                    string mName = markings[i];
                    var marking = dataManager.Markings.FirstOrDefault(m => m.Name == mName);
                    if (marking != null)
                    {
                        selections.Add(marking);
                    }
                }
            }
            else if (snapshotNode.Inputs.TryGetValue(inputParam, out DataFunctionInput input))
            {
                includeActiveFiltering = input.IncludeActiveFiltering;
                selections.AddRange(input.Selections);
            }
        }

        /// <summary>
        /// Writes a literal value into the property an input refers to. The property container
        /// depends on whether the input names a document, table or column property; any other
        /// input, or a value that is not a simple literal, leaves everything unchanged.
        /// </summary>
        private void SetPropertyValue(JsonBundle args)
        {
            string validValue = args.GetString("validValue");
            var inputName = args.GetString("inputName");
            var inputParam = GetInputParameter(inputName);
            if (!Model.Inputs.TryGetValue(inputParam, out DataFunctionInput input))
            {
                return;
            }

            var dataManager = Model.Context.GetService<DataManager>();

            DataPropertyContainer container;
            string propertyName;

            if (input.TryGetSimpleDocumentPropertyName(out propertyName))
            {
                container = Model.Context.GetService<IDocumentPropertiesProvider>().DataPropertyContainer;
            }
            else if (input.TryGetSimpleTablePropertyName(out string tableName, out propertyName))
            {
                // The table and column indexers are used here without existence checks, unlike
                // GetInputState, which tolerates missing tables and columns.
                container = dataManager.Tables[tableName].DataPropertyContainer;
            }
            else if (input.TryGetSimpleColumnPropertyName(out var column, out propertyName))
            {
                container = dataManager.Tables[column.TableName].Columns[column.Name].DataPropertyContainer;
            }
            else
            {
                return;
            }

            if (!ExpressionUtilities.TryGetSimpleLiteral(validValue, dataManager, out var value))
            {
                return;
            }
            // The property is set in its container using the data manager's property registry,
            // which is what fires PropertyValueChanged in the popout.
            container.SetProperty(dataManager.Properties, propertyName, value);
        }

        /// <summary>
        /// Client entry for writing an expression. A blank expression is handled as a removal with
        /// the same args, so inputName and forceUpdate act as in RemoveInput.
        /// </summary>
        private void SetExpression(JsonBundle args)
        {
            var expression = args.GetString("expression");
            bool doUpdate = args.GetBool("forceUpdate");
            if (string.IsNullOrWhiteSpace(expression))
            {
                RemoveInput(args);
                return;
            }
            var inputName = args.GetString("inputName");
            var inputParam = GetInputParameter(inputName);
            if (inputParam != null)
            {
                // The setExpressionType flag makes the input's handler type become Expression.
                SetExpression(inputParam, expression, args.GetBundle("limiting"), args.GetBool("setExpressionType"));
            }

            if (doUpdate)
            {
                ScheduleUpdate();
            }
        }

        /// <summary>
        /// Writes the input back through SetInput with its own expression, filtering flag, type and
        /// selections, then always schedules an update so the client re-reads the state.
        /// </summary>
        private void RemoveAllMissingSelections(JsonBundle args)
        {
            var inputName = args.GetString("inputName");
            var inputParam = GetInputParameter(inputName);
            if (inputParam != null && Model.Inputs.TryGetValue(inputParam, out var input))
            {
                Model.Inputs.SetInput(
                    inputParam,
                    input.Expression,
                    input.IncludeActiveFiltering,
                    input.InputType,
                    promptModel.LogContext,
                    input.Selections.ToArray());
            }

            ScheduleUpdate();
        }

        // Only change the expression on focus lost if it's necessary.
        // If not, the updates will flicker.
        protected void SetExpression(InputParameter inputParam, string expression, JsonBundle limiting, bool setExpressionInputHandlerType)
        {
            // Skips the write when nothing would change: same expression, no type switch requested
            // or already Expression, same table, same filtering flag and the same set of
            // selections compared by reference in any order. Any difference, e.g. one extra
            // marking, causes a full SetInput.
            var dataManager = Model.Context.GetService<DataManager>();
            GetLimiting(Model, inputParam, limiting, out bool includeActiveFiltering, out List<DataSelection> selections);
            if (Model.Inputs.TryGetValue(inputParam, out var input) &&
                input.Expression == expression)
            {
                if (!setExpressionInputHandlerType || input.InputType == DataFunctionInputType.Expression)
                {
                    if (input.DataTableReference == DataFunctionInput.GetTable(dataManager, expression)
                        && input.IncludeActiveFiltering == includeActiveFiltering)
                    {
                        // Reference sets make the comparison order-insensitive and ignore
                        // duplicates, so [F, M] and [M, F] count as equal.
                        var originalSelections = new HashSet<DataSelection>(input.Selections, ReferenceEqualityComparer<DataSelection>.Default);
                        var newSelections = new HashSet<DataSelection>(selections, ReferenceEqualityComparer<DataSelection>.Default);
                        if (originalSelections.Count == newSelections.Count)
                        {
                            bool equals = true;
                            foreach (var selection in newSelections)
                            {
                                if (!originalSelections.Contains(selection))
                                {
                                    equals = false;
                                    break;
                                }
                            }
                            if (equals) return;
                        }
                    }
                }
            }
            // When the type switch is requested the remembered handler becomes Expression before
            // the write, so the input is stored with that type.
            if (setExpressionInputHandlerType)
            {
                currentInputHandlerType[inputParam.Name] = DataFunctionInputType.Expression;
            }
            // The stored type comes from the remembered handler, so an entry for this parameter
            // name must already exist from GetInputState, SetInputType or the step above.
            Model.Inputs.SetInput(
                inputParam,
                expression,
                includeActiveFiltering,
                currentInputHandlerType[inputParam.Name],
                promptModel.LogContext,
                selections.ToArray());
        }

        /// <summary>
        /// Stores a document property reference as the input with active filtering off and no
        /// selections, typed as DocumentProperty.
        /// </summary>
        protected void SetDocumentProperty(InputParameter inputParam, string propertyName)
        {
            var qualifiedDocumentProperty = ExpressionUtilities.CreateQualifiedDocumentPropertyExpressionWithoutPreprocessor(propertyName);

            Model.Inputs.SetInput(
                inputParam,
                qualifiedDocumentProperty,
                false,
                DataFunctionInputType.DocumentProperty,
                promptModel.LogContext);
        }

        /// <summary>
        /// The first parameter with a matching name, or null when none matches.
        /// </summary>
        private static InputParameter GetInputParameter(DataFunction snapshotNode, string inputName)
        {
            return snapshotNode.DataFunctionDefinition.InputParameters.FirstOrDefault(input => input.Name == inputName);
        }

        private InputParameter GetInputParameter(string inputName)
        {
            // Looks the name up in the live Model, not a snapshot, for use by write handlers.
            return GetInputParameter(Model, inputName);
        }

        public event EventHandler Succeeded;
        public event EventHandler Canceled;
        public event EventHandler Back;

        /// <summary>
        /// Settable by the owner of this view; nothing in this class reads it.
        /// </summary>
        public bool CanGoBack { get; set; }

        public void Cancel()
        {
            Canceled?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Decides whether a parameter appears in the editor. Outside the popout every parameter is
        /// included. In the popout, unset parameters are left out; property inputs appear only when
        /// the property is unknown or is user-editable, not calculated, not list-valued and of a
        /// simple type; every other input appears.
        /// </summary>
        private static bool IncludeParameter(DataFunction dataFunction, InputParameter parameter, bool tuningPopoutMode)
        {
            if (tuningPopoutMode)
            {
                if (!dataFunction.Inputs.TryGetValue(parameter, out var input))
                {
                    return false;
                }
                var propertyRegistry = dataFunction.Context.GetService<DataManager>().Properties;

                bool IncludePropertyParameter(DataPropertyClass propertyClass, string propName)
                {
                    if (!propertyRegistry.TryGetProperty(propertyClass, propName, out var property))
                    {
                        // An unknown property is included, so the user can still see and fix the
                        // input.
                        return true;
                    }
                    return property.IsUserEditable && !property.IsCalculated && !property.IsListValued && property.DataType.IsSimple;
                }

                if (input.TryGetSimpleDocumentPropertyName(out var propertyNameDocument))
                {
                    return IncludePropertyParameter(DataPropertyClass.Document, propertyNameDocument);
                }

                if (input.TryGetSimpleTablePropertyName(out _, out var propertyNameTable))
                {
                    return IncludePropertyParameter(DataPropertyClass.Table, propertyNameTable);
                }

                if (input.TryGetSimpleColumnPropertyName(out _, out var propertyNameColumn))
                {
                    return IncludePropertyParameter(DataPropertyClass.Column, propertyNameColumn);
                }
            }

            return true;
        }

        /// <summary>
        /// The selection name serves as both the identifier and the display text.
        /// </summary>
        private static JsonBundle SelectionToBundle(DataSelection selection)
        {
            return new JsonBundle { { "name", selection.Name }, { "text", selection.Name } };
        }

        internal static JsonBundle FilteringToBundle(DataFilteringSelection filtering)
        {
            var bundle = SelectionToBundle(filtering);
            bundle.Add("type", "Filtering");
            return bundle;
        }

        internal static JsonBundle MarkingToBundle(DataMarkingSelection marking)
        {
            var bundle = SelectionToBundle(marking);
            bundle.Add("type", "Marking");
            // Markings also carry their colour converted for the client.
            bundle.Add("color", Utilities.ColorTranslator.ConvertToJavaScriptColor(marking.Color));
            return bundle;
        }

        /// <summary>
        /// Collects everything the client needs at startup: document flags, the non-external table
        /// names, all filterings and markings, update and grouping settings, and the function
        /// definition.
        /// </summary>
        private static JsonBundle GetSettingsBundle(DataFunction dataFunction, bool isNewDocument, bool onlyExternalTables, bool supportsProperties, DataFunctionDefinition functionDefinition, string instanceName, bool updateAutomatically, bool tuningPopoutMode, bool groupOptionalInputParameters)
        {
            var dataManager = dataFunction.Context.GetAncestor<DataManager>();

            return new JsonBundle
            {
                { "isNewDocument", isNewDocument },
                { "onlyExternalTables", onlyExternalTables },
                { "supportsProperties", supportsProperties },
                { "tables", dataManager.Tables.Where(dt => !dt.IsExternal).Select(dt => dt.Name).ToArray() },
                { "filterings", dataManager.Filterings.Select(FilteringToBundle).ToArray() },
                { "markings", dataManager.Markings.Select(MarkingToBundle).ToArray() },
                { "updateAutomatically", updateAutomatically },
                { "functionDefinition", GetFunctionDefinitionBundle(dataFunction, functionDefinition, instanceName, isNewDocument, onlyExternalTables, supportsProperties, tuningPopoutMode) },
                { "groupOptional", groupOptionalInputParameters },
                { "groupOptionalEnabled", FeatureToggles.GroupOptionalInputParameters }
            };
        }

        /// <summary>
        /// Describes the function and each of its parameters; the allowed input types depend on the
        /// same document, table and property flags used for default handler types in GetInputState.
        /// </summary>
        private static JsonBundle GetFunctionDefinitionBundle(DataFunction dataFunction, DataFunctionDefinition functionDefinition, string instanceName, bool isNewDocument, bool onlyExternalTables, bool supportsProperties, bool tuningPopoutMode)
        {
            return new JsonBundle
            {
                { "displayName", functionDefinition.DisplayName },
                { "instanceName", instanceName },
                { "description", functionDefinition.Description },
                {
                    "inputParameters", functionDefinition.InputParameters.Select(
                        parameter =>
                        {
                            // The first non-blank line of the description is the short text; e.g.
                            // "Sums values\r\nNulls ignored" gives "Sums values". A null
                            // description gives a null short text.
                            var shortDesc = parameter.Description?.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault(s => !string.IsNullOrWhiteSpace(s));

                            JsonBundle bundle = new JsonBundle
                            {
                                { "name", parameter.Name },
                                { "displayName", parameter.DisplayName },
                                { "shortDescription", shortDesc },
                                { "fullDescription", parameter.Description != shortDesc ? parameter.Description : null },
                                { "type", parameter.ParameterType.ToString() },
                                { "optional", parameter.IsOptional },
                                { "anySimpleDataTypeAllowed", parameter.AllowedDataTypes.Any(dt => dt.IsSimple) },
                                { "allowedDataTypes", parameter.AllowedDataTypes.Select(dt => dt.Name).ToArray() },
                                { "allowedInputTypes", parameter.GetAllowedInputHandlerTypes(isNewDocument, onlyExternalTables, supportsProperties).Select(t => t.ToString()).ToArray() }
                            };
                            // Only the popout reports whether each parameter currently has an
                            // input, matching IncludeParameter's exclusion of unset parameters.
                            if (tuningPopoutMode)
                            {
                                bundle["included"] = dataFunction.Inputs.ContainsKey(parameter);
                            }
                            return bundle;
                        }).ToArray()
                }
            };
        }

        internal static bool CanShowTuningPopout(DataManager dataManager, AxisExpressionParsed qualifiedExpression)
        {
            // True when at least one visible data function produced a column used by the
            // expression.
            return TryGetDataFunctions(dataManager, qualifiedExpression, out _);
        }

        internal void ShowTuningPopout(Rectangle anchor)
        {
            // Rebuilds the settings from the current Model so the popout shows the latest inputs,
            // then sends them with the anchor rectangle at which it is shown.
            var settingsBundle = GetSettingsBundle(Model, promptModel.IsNewDocument, promptModel.OnlyExternalTables, SupportsProperties, Model.DataFunctionDefinition, Model.Name, promptModel.UpdateAutomatically, promptModel.TuningPopoutMode, groupOptionalInputParameters);

            Update(GetFullMethodName("show('{0}',{1},{2})"), Id, JsonSerializer.Serialize(anchor.ToBundle()), JsonSerializer.Serialize(settingsBundle));
        }

        /// <summary>
        /// Gathers every qualified column name used by the expressions, including the columns
        /// behind each hierarchy column's expression, and maps them to the data functions that
        /// produced them.
        /// </summary>
        internal static bool TryGetDataFunctions(DataManager dataManager, IEnumerable<AxisExpressionParsed> qualifiedExpressions, out Dictionary<DataFunction, HashSet<DataColumn>> dataFunctions)
        {
            var columNames = new HashSet<QualifiedName>();
            foreach (var item in qualifiedExpressions)
            {
                columNames.AddRange(item.ColumnNamesQualified);
                foreach (var hName in item.DataTableHierarchyNames)
                {
                    // Hierarchy names are resolved to a real column; hierarchies whose table or
                    // column is missing, or whose expression does not parse, add nothing.
                    if (dataManager.Tables.TryGetValue(hName.TableName, out var tab)
                        && tab.Columns.TryGetValue(hName.Name, out var column))
                    {
                        var hierarchy = column.GetMetadataHierarchy();
                        if (hierarchy != null)
                        {
                            var expression = HierarchyExpressionParsed.Create(hierarchy.Expression);
                            if (expression.IsValid)
                            {
                                // Hierarchy expressions are qualified with the hierarchy's own
                                // table so their column names can be looked up directly.
                                var qualified = expression.QualifyNames(hName.TableName);
                                columNames.AddRange(qualified.ColumnNamesQualified);
                            }
                        }
                    }
                }
            }
            return TryGetDataFunctions(dataManager, columNames, out dataFunctions);
        }

        internal static bool TryGetDataFunctions(DataManager dataManager, AxisExpressionParsed qualifiedExpression, out Dictionary<DataFunction, HashSet<DataColumn>> dataFunctions)
        {
            return TryGetDataFunctions(dataManager,
                new[]
                {
                    qualifiedExpression
                },
                out dataFunctions);
        }

        /// <summary>
        /// Returns a map from each visible data function to the columns it computed, among the
        /// given names. The feature toggle, the settings flag and the license must all allow it;
        /// otherwise, or when no function is found, the map is null and false is returned.
        /// </summary>
        private static bool TryGetDataFunctions(DataManager dataManager, HashSet<QualifiedName> columnNames, out Dictionary<DataFunction, HashSet<DataColumn>> dataFunctions)
        {
            if (!FeatureToggles.InteractiveDataFunctionTuning ||
                !IsFxEnabled(
                    dataManager.Context.GetService<DataFunctionSettings>(),
                    dataManager.Context.GetService<LicenseManager>()))
            {
                dataFunctions = null;
                return false;
            }

            // Functions and columns are keyed by reference, so distinct objects that compare equal
            // are kept apart.
            dataFunctions = new Dictionary<DataFunction, HashSet<DataColumn>>(ReferenceEqualityComparer<DataFunction>.Default);

            foreach (var columnName in columnNames)
            {
                // Only computed columns are considered; source columns, and names whose table or
                // column does not resolve, are skipped.
                if (dataManager.Tables.TryGetValue(columnName.TableName, out var table) &&
                    table.Columns.TryGetValue(columnName.Name, out var column) &&
                    !column.Source.IsSourceColumn)
                {
                    // Find data function
                    ExternalColumnProducer producer = column.Source.Producer as ExternalColumnProducer;

                    // A column counts as produced by a data function when its producer is an
                    // external column producer whose refresh computer is a data function
                    // implementation; the owning function is its DataFunction ancestor.
                    if (producer?.NeedsRefreshComputer is DataFunctionImpl dfImpl)
                    {
                        DataFunction dataFunction = dfImpl.GetAncestor<DataFunction>();
                        if (dataFunction != null && dataFunction.Visible)
                        {
                            if (!dataFunctions.TryGetValue(dataFunction, out var coll))
                            {
                                coll = new HashSet<DataColumn>(ReferenceEqualityComparer<DataColumn>.Default);
                                dataFunctions[dataFunction] = coll;
                            }
                            coll.Add(column);
                        }
                    }
                }
            }

            if (dataFunctions.Count > 0)
            {
                return true;
            }

            // The out value is reset to null, so callers never receive an empty map.
            dataFunctions = null;
            return false;
        }

        private static bool IsFxEnabled(DataFunctionSettings settings, LicenseManager licenseManager)
        {
            // Both the settings flag for the fx icon and the data function license must be on.
            return settings.ShowFxIconInVisualizationsPrefset && licenseManager.IsEnabled(LicensedFeatures.ExecuteDataFunctions);
        }

        /// <summary>
        /// Same gating as above, then visits the table's producer with a finder and returns the
        /// data functions it collected; true only when at least one is found.
        /// </summary>
        internal static bool TryGetDataFunctions(DataTable table, out List<DataFunction> dataFunctions)
        {
            if (!FeatureToggles.InteractiveDataFunctionTuning ||
                !IsFxEnabled(
                    table.Context.GetService<DataFunctionSettings>(),
                    table.Context.GetService<LicenseManager>()))
            {
                dataFunctions = null;
                return false;
            }

            var finder = new DataFunctionFinder();
            table.Producer.Accept(finder);

            dataFunctions = finder.FoundDataFunctions;

            return dataFunctions.Count > 0;
        }
    }
}
