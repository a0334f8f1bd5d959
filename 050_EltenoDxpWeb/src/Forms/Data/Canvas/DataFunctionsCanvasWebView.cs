/*
 * Serves the web client of the data functions canvas. It turns client commands into changes on the
 * DataFunctionsCanvas model and its DataManager, and it answers read requests with JSON bundles.
 * These bundles describe the data functions, the selected function's inputs and outputs, and the
 * history of the selected node. Modify commands arrive in InvokeModifyImpl as a method name plus
 * JSON text and act on the live Model, while InvokeReadImpl builds its bundles from the snapshot
 * node it is given. Changes to the active data function, the data function collection or the view
 * settings schedule an update, and OnUpdateRequired then refreshes the nested preview grid before
 * asking the client script to redraw. Selection travels as string ids: document node ids for the
 * function and its mapped inputs and outputs, and ids built from parameter names for input
 * parameters and output targets.
 */
using log4net;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Application.WebView.Plots;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Canvas;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.DataOverview;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.NameMappers;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Elteno.Dxp.Web.Forms.Data.Canvas
{
    /// <summary>
    /// The model is the canvas node for data functions. impl supplies the DataManager, the user
    /// actions and the editing entry points that the command handlers use, and serverLoggerManager
    /// feeds the action log contexts created for delete and refresh.
    /// </summary>
    internal sealed class DataFunctionsCanvasWebView : NestingWebView<Elteno.Dxp.Data.Canvas.DataFunctionsCanvas>
    {
        private readonly DataCanvasWebViewImpl impl;
        private readonly ServerLoggerManager serverLoggerManager;
        /// <summary>
        /// Null once the view is disposed, and every reader checks for null before using it.
        /// </summary>
        private ReaderPreviewGridView? dataPreviewWebView;

        private static readonly ILog Logger = LogManager.GetLogger(typeof(DataFunctionsCanvasWebView));

        /// <summary>
        /// Upper bound for each display string sent to the client; names, labels and additional
        /// info are cut to this length with Strings.Truncate.
        /// </summary>
        private const int MaxLength = 500;

        /// <summary>
        /// Registers the update triggers, creates the nested preview grid and fills it once, so the
        /// first render already matches the current selection. The grid must exist before
        /// UpdatePreview runs, because UpdatePreview only writes into the grid it finds in the
        /// field.
        /// </summary>
        public DataFunctionsCanvasWebView(DataCanvasWebViewImpl impl)
            : base(impl.DataManager.Canvas.DataFunctions)
        {
            this.impl = impl;

            // The callback receives the currently active function and returns the trigger to
            // listen to for it, so the view follows the outputs, tables and settings of whichever
            // function is active.
            var activeDataFunctionTrigger = Trigger.CreateMutablePropertyTrigger<DataFunction>(Model, DataFunctionsCanvas.PropertyNames.ActiveDataFunction,
                ActiveDataFunctionReferenceTrigger_);
            var settingsTrigger = Trigger.CreatePropertyTrigger(Model, DataCanvasView.PropertyNames.Settings);

            // All three sources only schedule an update; the refresh itself happens in
            // OnUpdateRequired.
            AddEventHandler(() => { ScheduleUpdate(); }, activeDataFunctionTrigger, Model.DataFunctionsTrigger, settingsTrigger);

            // The grid returned by AddChild is kept, so commands and UpdatePreview can resize and
            // refill it.
            dataPreviewWebView = AddChild(ReaderPreviewGridView.CreateInitiallyEmpty(Model, 100, false, false));

            // Looked up once here; the delete and refresh handlers pass it into their action log
            // contexts.
            serverLoggerManager = this.RequireService<ServerLoggerManager>();

            UpdatePreview();
        }

        /// <summary>
        /// Clearing the field makes later GetPreviewTable and ResizePreviewTable commands, and any
        /// later UpdatePreview, skip the grid instead of using it after disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                dataPreviewWebView = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Resolves the data function named by the "itemId" guid in args. It returns false with a
        /// null result when the key is missing or is not a guid. Otherwise it returns whatever the
        /// DataFunctions lookup of the given DataManager returns, so the id of a removed function
        /// also yields false.
        /// </summary>
        public static bool TryGetDataFunction(JsonBundle args, DataManager dataManager, out DataFunction? dataFunction)
        {
            if (!args.TryGetGuid("itemId", out Guid guid))
            {
                dataFunction = null;
                return false;
            }
            return dataManager.DataFunctions.TryGetValue(guid, out dataFunction);
        }

        /// <summary>
        /// Instance shortcut bound to the live DataManager of impl, used by the modify handlers.
        /// </summary>
        private bool TryGetDataFunction(JsonBundle args, out DataFunction? dataFunction)
        {
            return TryGetDataFunction(args, impl.DataManager, out dataFunction);
        }

        /// <summary>
        /// Dispatches a client command by method name. args is JSON text. It is parsed once up
        /// front, even for commands that ignore it, and the raw text is offered to HandleKeyDown
        /// first; a command consumed there never reaches the switch. Unknown methods are logged at
        /// debug level and passed to the base view.
        /// </summary>
        protected override void InvokeModifyImpl(string method, string args)
        {
            JsonBundle objArgs = JsonBundle.Deserialize(args);

            if (HandleKeyDown(method, args)) { return; }

            switch (method)
            {
                case Commands.SetSelectedDataFunctionNode:
                    SetSelectedDataFunctionNode(Model, objArgs, impl.DataManager);
                    break;
                case Commands.SetUpperPaneHeightPercentage:
                    // A missing value sets the pane height to 0, and no range is checked here.
                    Model.UpperPaneHeightPercentage = objArgs.GetDouble("upperPaneHeightPercentage", 0);
                    break;
                case Commands.SetTabMode:
                    // A missing tab mode falls back to Data.
                    Model.CurrentTab = objArgs.GetEnumValue("tabMode", TabMode.Data);
                    break;
                case Commands.GetPreviewTable:
                    if (dataPreviewWebView is null)
                    {
                        break;
                    }
                    // Resizes the grid to the client's width and height and sends back a script
                    // that initialises the preview on the client.
                    Update(GetPreviewTableInitScript(dataPreviewWebView, objArgs));
                    break;
                case Commands.ResizePreviewTable:
                    if (dataPreviewWebView is null)
                    {
                        break;
                    }
                    // Missing dimensions become 0.
                    dataPreviewWebView.Size = new Size(objArgs.GetInt("width", 0), objArgs.GetInt("height", 0));
                    break;
                case Commands.EditDataFunctionOutput:
                    // The output is looked up by this id on the canvas model, and an unknown id
                    // ends the command without editing anything. The edit applies to the active
                    // data function, so one must be set when this command arrives.
                    string outputId = objArgs.GetString("id", null!);
                    if (!Model.TryGetDataFunctionOutputParameter(outputId, out OutputParameter? output))
                    {
                        break;
                    }
                    impl.DataUserActions.EditDataFunctionOutput(Model.ActiveDataFunction!, output);
                    break;
                case Commands.OpenEditDataFunctionDefinition:
                    impl.OpenEditDataFunctionDefinition(Model.ActiveDataFunction!);
                    break;
                case Commands.RenameItem:
                    HandleRename(objArgs);
                    break;
                case Commands.DeleteItem:
                    HandleDelete(objArgs);
                    break;
                case Commands.RefreshDataFunction:
                    HandleRefreshDataFunction(objArgs);
                    break;
                case Commands.Navigate:
                    // Navigation works against the enclosing DataCanvas, found by walking up the
                    // model's context.
                    DataCanvasWebView.Navigate(Model.Context.GetAncestor<DataCanvas>(), objArgs, impl.DataManager);
                    break;
                case Commands.SetActiveItem:
                    HandleSetActiveItem(objArgs);
                    break;
                default:
                    Logger.DebugFormat("InvokeModify (unhandled). args = {0}", args);
                    base.InvokeModifyImpl(method, args);
                    break;
            }
        }

        /// <summary>
        /// Read commands work on snapshotNode, not on Model, so the bundles describe the state
        /// captured for this read. Unknown methods return null.
        /// </summary>
        protected override IReadResult? InvokeReadImpl(string method, string args, Elteno.Dxp.Data.Canvas.DataFunctionsCanvas snapshotNode,
            ReadContext context)
        {
            switch (method)
            {
                case Commands.GetSettings:
                    return GetSettingsBundle(snapshotNode).AsReadResult();
                case Commands.GetProducerInformationAndSettings:
                    // Only this read uses its arguments, so only this read parses them.
                    JsonBundle argsBundle = JsonBundle.Deserialize(args);
                    return GetDataFunctionInformation(snapshotNode, argsBundle).AsReadResult();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Builds the Info tab content for the data function given by "itemId": the history of the
        /// currently selected node, flattened into info items. Returns null when the function
        /// cannot be found. Here the DataManager comes from the model's context services, whereas
        /// GetSettingsBundle walks up to an ancestor.
        /// </summary>
        private static JsonBundle? GetDataFunctionInformation(Elteno.Dxp.Data.Canvas.DataFunctionsCanvas model, JsonBundle argsBundle)
        {
            DataManager dataManager = model.Context.GetService<DataManager>();
            if (TryGetDataFunction(argsBundle, dataManager, out DataFunction? dataFunction))
            {
                string nodeId = model.GetSelectedDataFunctionNodeId(out var _)!;

                DataHistoryBuilder builder = GetDataHistory(model, nodeId, dataFunction!);

                JsonBundle result = new JsonBundle();
                AddDataHistoryInfoItems(builder, result);

                return result;
            }
            return null;
        }

        /// <summary>
        /// Picks what to describe by testing node kinds in a fixed order and stopping at the first
        /// match: the function itself, then a mapped input, an input parameter, an output parameter
        /// and a mapped output. The function case is decided by comparing the text of the
        /// function's document node id with nodeId, and the model resolves the other cases. If
        /// nothing matches, the builder comes back with no group added.
        /// </summary>
        private static DataHistoryBuilder GetDataHistory(Elteno.Dxp.Data.Canvas.DataFunctionsCanvas model, string nodeId, DataFunction dataFunction)
        {
            DataHistoryBuilder builder = DataHistoryBuilder.CreateMenuPath(string.Empty);

            if (dataFunction.DocumentNodeId.ToString() == nodeId)
            {
                // The builder returned by AddDetailGroup replaces the one held, and the details
                // below are written through it.
                builder = builder.AddDetailGroup(Resources.DataTableHistory_DataFunctionInstance);
                dataFunction.DataFunctionDefinition.GenerateDataHistory(builder, false);
                // The update behavior shows as Automatic only for
                // DataFunctionUpdateBehavior.Automatic; any other value shows as Manual.
                builder.AddDetail(Resources.DataTableHistory_UpdateBehavior, dataFunction.UpdateBehavior == DataFunctionUpdateBehavior.Automatic ? Resources.DataTableHistory_Automatic : Resources.DataTableHistory_Manual);
            }
            else if (model.TryGetSelectedDataFunctionInputSource(dataFunction, out DataFunctionInput? input, out InputParameter? _))
            {
                builder = builder.AddDetailGroup(Resources.DataTableHistory_MappedInput);
                input!.AddDataHistory(builder);
            }
            else if (model.TryGetSelectedDataFunctionInputParameter(dataFunction, out InputParameter? inputParameter))
            {
                builder = builder.AddDetailGroup(Resources.DataTableHistory_InputParameter);
                inputParameter!.AddDataHistoryInformation(builder);
            }
            else if (model.TryGetSelectedDataFunctionOutputParameter(dataFunction, out OutputParameter? outputParameter))
            {
                builder = builder.AddDetailGroup(Resources.DataTableHistory_OutputParameter);
                outputParameter!.AddDataHistoryInformation(builder);
            }
            else if (model.TryGetSelectedDataFunctionOutputTarget(dataFunction, out DataFunctionOutput? dataFunctionOutput))
            {
                builder = builder.AddDetailGroup(Resources.DataTableHistory_MappedOutput);
                dataFunctionOutput!.OutputMappingImpl.AddDataHistory(builder);
            }

            return builder;
        }

        /// <summary>
        /// The grid is refreshed first, and then the client's MainView.update script is called.
        /// isStreaming does not change what happens.
        /// </summary>
        protected override void OnUpdateRequired(bool isStreaming)
        {
            UpdatePreview();
            Update("Elteno.Data.Canvas.MainView.update();");
        }

        /// <summary>
        /// Builds the composite trigger for one active data function. It fires when a property
        /// reference value under the function's implementation outputs changes, or when the column
        /// list of any table in the DataManager changes. It also fires when row values of any
        /// column in those tables change, or when the implementation's own settings change. The
        /// table triggers cover every table, not only those the function uses.
        /// </summary>
        private static Trigger ActiveDataFunctionReferenceTrigger_(DataFunction dataFunction)
        {
            Trigger outputValueTrigger = Trigger.CreateSubTreeTrigger(dataFunction.ImplementationFunction.OutputsImpl,
                typeof(PropertyReference), MapperReference.PropertyNames.Values);
            Trigger tableColumnCollectionTrigger = Trigger.CreateSubTreeTrigger(dataFunction.Context.GetAncestor<DataManager>().Tables,
                typeof(DataColumnCollection), DataColumnCollection.PropertyNames.Items);
            Trigger tableRowValuesTrigger = Trigger.CreateSubTreeTrigger(dataFunction.Context.GetAncestor<DataManager>().Tables,
                typeof(DataColumn), DataColumn.PropertyNames.RowValues);
            Trigger implementationSettingsTrigger = dataFunction.ImplementationFunction.GetSettingsTrigger();
            return Trigger.CreateCompositeTrigger(outputValueTrigger, tableColumnCollectionTrigger, tableRowValuesTrigger,
                implementationSettingsTrigger);
        }

        /// <summary>
        /// Flattens the built history tree into info items under "infoItems". Each pass reads the
        /// list stored so far, appends one bundle and writes the list back, so the items keep the
        /// tree's order. When there are no items, the "infoItems" key is never written.
        /// </summary>
        private static void AddDataHistoryInfoItems(DataHistoryBuilder builder, JsonBundle result)
        {
            foreach (InfoItem infoItem in InfoItem.FromDataHistoryEntry(builder.BuildDataHistoryTree()))
            {
                var infoItemBundles = result.GetBundles("infoItems")?.ToList() ?? new List<JsonBundle>();
                infoItemBundles.Add(infoItem.GenerateBundle());
                result["infoItems"] = infoItemBundles;
            }
        }

        /// <summary>
        /// Info is always offered, and Data is added only when the selected node is not the data
        /// function itself. For example, selecting a mapped input gives [Info, Data], while
        /// selecting the function node gives [Info].
        /// </summary>
        private static List<TabMode> GetAvailableTabModes(Elteno.Dxp.Data.Canvas.DataFunctionsCanvas model)
        {
            model.GetSelectedDataFunctionNodeId(out Elteno.Dxp.Data.Canvas.DataFunctionsCanvas.DataFunctionNodeType nodeType);

            List<TabMode> modes = new List<TabMode>();

            modes.Add(TabMode.Info);

            if (nodeType != Elteno.Dxp.Data.Canvas.DataFunctionsCanvas.DataFunctionNodeType.DataFunction)
            {
                modes.Add(TabMode.Data);
            }
            return modes;
        }

        /// <summary>
        /// Builds the layout tree for the active data function: one root entry for the function,
        /// then one entry for each input parameter and each output parameter of its definition, in
        /// the definition's order. Each input carries a "source" bundle and each output a "target"
        /// bundle, and both stay empty when the parameter is not mapped. Every entry has an id, a
        /// nodeType and a "selected" flag computed against the selected node id. Returns null when
        /// no function is active.
        /// </summary>
        private static JsonBundle? GetDataFunctionSettingsBundle(Elteno.Dxp.Data.Canvas.DataFunctionsCanvas model)
        {
            // Same mapping as GetParameterTypeLabel, used here for output labels. Any other
            // parameter type gives an empty label.
            string ParameterTypeAsLocalizedString(ParameterType parameterType)
            {
                switch (parameterType)
                {
                    case ParameterType.Column:
                        return WebControlResources.DataFunctionCanvasDetails_Column;
                    case ParameterType.Table:
                        return WebControlResources.DataFunctionCanvasDetails_Table;
                    case ParameterType.Value:
                        return WebControlResources.DataFunctionCanvasDetails_Value;
                    default:
                        return string.Empty;
                }
            }

            DataFunction? dataFunction = model.ActiveDataFunction;

            if (dataFunction is null)
            {
                return null;
            }

            string nodeId = model.GetSelectedDataFunctionNodeId(out Elteno.Dxp.Data.Canvas.DataFunctionsCanvas.DataFunctionNodeType _)!;
            JsonBundle result = new JsonBundle();
            result["id"] = dataFunction.DocumentNodeId;
            result["displayName"] = Strings.Truncate(dataFunction.Name, MaxLength);
            // Uses the literal 500, which equals MaxLength.
            result["detailsStepName"] = Strings.Truncate(Localization.Format(WebControlResources.DataFunctionCanvasDetails_DataFunction, dataFunction.Name), 500);
            // The function node counts as selected when the selected id is the text of its
            // document node id.
            result["selected"] = (dataFunction.DocumentNodeId.ToString() == nodeId);
            result["itemType"] = DataCanvasItemType.DataFunction.ToString();
            result["nodeType"] = DataFunctionsCanvas.DataFunctionNodeType.DataFunction;
            result["iconPath"] = dataFunction.DataFunctionDefinition?.Category.IconPathRelative;
            // A custom icon is sent inline as Base64; without one, iconData is null.
            result["iconData"] = dataFunction.DataFunctionDefinition?.CustomIcon is byte[] customIcon ? Convert.ToBase64String(customIcon) : null;

            List<JsonBundle> inputs = new List<JsonBundle>();
            foreach (InputParameter input in dataFunction.DataFunctionDefinition.InputParameters)
            {
                JsonBundle source = new JsonBundle();
                // Only a mapped input gets a filled source, and GetInputDisplayValue supplies its
                // display text, label and additional info.
                if (dataFunction.Inputs.TryGetValue(input, out DataFunctionInput? dataFunctionInput))
                {
                    string value = GetInputDisplayValue(dataFunctionInput!, out string detailsStepLabel, out string additionalInfo);
                    source
                        .Add("id", dataFunctionInput!.DocumentNodeId)
                        .Add("inputType", dataFunctionInput.InputType)
                        .Add("displayName", Strings.Truncate(value, MaxLength))
                        .Add("detailsStepName", Strings.Truncate(detailsStepLabel, MaxLength))
                        .Add("additionalInfo", Strings.Truncate(additionalInfo, MaxLength))
                        .Add("selected", (dataFunctionInput.DocumentNodeId.ToString() == nodeId))
                        .Add("nodeType", DataFunctionsCanvas.DataFunctionNodeType.InputSource);
                }

                // This id does not come from a document node: it joins the parameter name with the
                // enum name, so a parameter "x" gives "x_InputParameter". SetSelectedDataFunctionNode
                // receives it back as a plain string, and the "selected" flag compares against it.
                string id = input.Name + "_" + DataFunctionsCanvas.DataFunctionNodeType.InputParameter;
                inputs.Add(new JsonBundle()
                    .Add("id", id)
                    .Add("displayName", Strings.Truncate(input.DisplayName, MaxLength))
                    .Add("detailsStepName", Strings.Truncate(Localization.Format(GetParameterTypeLabel(input.ParameterType), input.DisplayName), MaxLength))
                    .Add("selected", (id == nodeId))
                    .Add("nodeType", DataFunctionsCanvas.DataFunctionNodeType.InputParameter)
                    .Add("parameterType", input.ParameterType)
                    .Add("source", source));
            }

            List<JsonBundle> outputs = new List<JsonBundle>();
            foreach (OutputParameter output in dataFunction.DataFunctionDefinition.OutputParameters)
            {
                JsonBundle dataTarget = new JsonBundle();
                if (dataFunction.Outputs.TryGetValue(output, out DataFunctionOutput? dataFunctionOutput))
                {
                    // The visitor picks the bundle layout for the concrete output kind and marks
                    // the bundle selected when its document node id matches nodeId.
                    dataTarget = dataFunctionOutput!.Accept(new OutputTargetBundleCreator(nodeId));
                }

                // Built the same way as the input parameter id: an output "y" gives
                // "y_OutputTarget", and SetSelectedDataFunctionNode takes it back as a plain
                // string.
                string id = output.Name + "_" + DataFunctionsCanvas.DataFunctionNodeType.OutputTarget;
                outputs.Add(new JsonBundle()
                    .Add("id", id)
                    .Add("displayName", Strings.Truncate(output.DisplayName, MaxLength))
                    .Add("detailsStepName", Strings.Truncate(Localization.Format(ParameterTypeAsLocalizedString(output.ParameterType), output.DisplayName), MaxLength))
                    .Add("selected", (id == nodeId))
                    .Add("parameterType", output.ParameterType)
                    .Add("nodeType", DataFunctionsCanvas.DataFunctionNodeType.OutputTarget)
                    .Add("target", dataTarget));
            }

            result["inputs"] = inputs;
            result["outputs"] = outputs;

            return result;
        }

        /// <summary>
        /// Sets the grid size from the client's width and height before reading the scripts and
        /// content, so both are generated after the resize. The content is serialized as JSON, so
        /// it arrives in the script as a quoted string literal. The grid's own setup scripts run
        /// after initPreview.
        /// </summary>
        private static string GetPreviewTableInitScript(ReaderPreviewGridView previewTable, JsonBundle args)
        {
            previewTable.Size = new Size(args.GetInt("width", 0), args.GetInt("height", 0));

            string setUp = previewTable.GetInitializationScripts();
            string content = previewTable.GetContent();
            return Localization.FormatInvariant("Elteno.Data.Canvas.MainView.initPreview('{0}', {1}); {2}", previewTable.Id,
                JsonSerializer.Serialize(content), setUp);
        }

        /// <summary>
        /// Always hands back a bundle. When no function is active, the bundle is empty and the
        /// result is false; otherwise it holds the active function's id text, name and item type.
        /// </summary>
        private static bool TryGetActiveItemBundle(Elteno.Dxp.Data.Canvas.DataFunctionsCanvas model, out JsonBundle selectedItem)
        {
            selectedItem = new JsonBundle();

            if (model.ActiveDataFunction is not null)
            {
                selectedItem["itemId"] = model.ActiveDataFunction.DocumentNodeId.ToString();
                selectedItem["name"] = model.ActiveDataFunction.Name;
                selectedItem["type"] = DataCanvasItemType.DataFunction.ToString();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Collects what the client needs for a full render: the pane split, a short entry for each
        /// data function in the DataManager, the active function and its layout tree when one is
        /// active, and info tab settings, which are always present. The canShowPreview call also
        /// yields the row count, column count and reason text stored next to it.
        /// </summary>
        private static JsonBundle GetSettingsBundle(Elteno.Dxp.Data.Canvas.DataFunctionsCanvas model)
        {
            DataManager dataManager = model.Context.GetAncestor<DataManager>();

            JsonBundle settings = new JsonBundle();
            settings["upperPaneHeightPercentage"] = model.UpperPaneHeightPercentage;
            // Entries follow the enumeration order of the DataManager's collection.
            settings["dataFunctions"] = dataManager.DataFunctions.Select(GetDataFunctionBundle).ToArray();

            if (TryGetActiveItemBundle(model, out JsonBundle? selectedItem))
            {
                settings["selectedFunction"] = selectedItem;
                settings["layoutNode"] = GetDataFunctionSettingsBundle(model);
            }

            var infoSettings = new JsonBundle();
            infoSettings["tabMode"] = model.CurrentTab;
            infoSettings["availableTabModes"] = GetAvailableTabModes(model);
            infoSettings["canShowPreview"] = model.CanShowPreviewForSelected(out string reason, out int rowCount, out int columnCount);
            infoSettings["rowCount"] = rowCount;
            infoSettings["columnCount"] = columnCount;
            infoSettings["noPreviewReason"] = reason;
            // Always true in this view.
            infoSettings["showPlotAndInfoContainer"] = true;

            settings["infoSettings"] = infoSettings;

            return settings;
        }

        /// <summary>
        /// Short list entry for a function: its document node id, its name and its item type.
        /// </summary>
        private static JsonBundle GetDataFunctionBundle(DataFunction dataFunction)
        {
            var bundle = new JsonBundle()
            {
                { "itemId", dataFunction.DocumentNodeId },
                { "name", dataFunction.Name },
                { "type", DataCanvasItemType.DataFunction.ToString() }
            };

            return bundle;
        }

        /// <summary>
        /// Removes the function given by "itemId" through the collection. The action log is tagged
        /// with this view's action name and the current session and analysis instance. An unknown
        /// id does nothing.
        /// </summary>
        private void HandleDelete(JsonBundle objArgs)
        {
            if (TryGetDataFunction(objArgs, out DataFunction? selectedDataFunction))
            {
                ApplicationThread mainThread = this.RequireService<ApplicationThread>();
                DataFunctionActionLogContext actionLogContext =
                    new DataFunctionActionLogContext(serverLoggerManager, "Data canvas data function view - Delete", mainThread.SessionId, mainThread.AnalysisInstanceId);
                impl.DataManager.DataFunctions.Remove(selectedDataFunction, actionLogContext);
            }
        }

        /// <summary>
        /// Runs the given function again, logged under its own action name; an unknown id does
        /// nothing.
        /// </summary>
        private void HandleRefreshDataFunction(JsonBundle objArgs)
        {
            if (TryGetDataFunction(objArgs, out DataFunction? selectedDataFunction))
            {
                ApplicationThread mainThread = this.RequireService<ApplicationThread>();
                DataFunctionActionLogContext actionLogContext = new DataFunctionActionLogContext(serverLoggerManager,
                    "Data canvas data function view - Refresh", mainThread.SessionId, mainThread.AnalysisInstanceId);
                selectedDataFunction!.Execute(actionLogContext);
            }
        }

        /// <summary>
        /// Renames only when the function is found and the requested name differs from the current
        /// one. The stored name is whatever CreateUniqueName returns for it, so it can differ from
        /// what the client sent. A missing "newName" reads as null.
        /// </summary>
        private void HandleRename(JsonBundle objArgs)
        {
            string newName = objArgs.GetString("newName", null!);

            if (TryGetDataFunction(objArgs, out DataFunction? selectedDataFunction) && selectedDataFunction!.Name != newName)
            {
                selectedDataFunction.Name = impl.DataManager.DataFunctions.CreateUniqueName(newName, selectedDataFunction);
            }
        }

        private void HandleSetActiveItem(JsonBundle objArgs)
        {
            if (TryGetDataFunction(objArgs, out DataFunction? selectedDataFunction))
            {
                // Setting ActiveDataFunction fires the active function trigger registered in the
                // constructor, which schedules an update.
                Model.ActiveDataFunction = selectedDataFunction!;
            }
        }

        /// <summary>
        /// Moves the selection within one data function, and nothing happens unless both "itemId"
        /// and "nodeType" are present. The function and its mapped inputs and outputs are addressed
        /// by the guid in "id". Input parameters and output targets use the composed string ids
        /// built in GetDataFunctionSettingsBundle.
        /// </summary>
        public static void SetSelectedDataFunctionNode(Elteno.Dxp.Data.Canvas.DataFunctionsCanvas model, JsonBundle args, DataManager dataManager)
        {
            if (!TryGetDataFunction(args, dataManager, out DataFunction? dataFunction))
            {
                return;
            }

            if (!args.ContainsKey("nodeType"))
            {
                return;
            }

            Elteno.Dxp.Data.Canvas.DataFunctionsCanvas.DataFunctionNodeType nodeType =
                args.GetEnumValue("nodeType", Elteno.Dxp.Data.Canvas.DataFunctionsCanvas.DataFunctionNodeType.DataFunction);

            switch (nodeType)
            {
                case Elteno.Dxp.Data.Canvas.DataFunctionsCanvas.DataFunctionNodeType.DataFunction:
                case Elteno.Dxp.Data.Canvas.DataFunctionsCanvas.DataFunctionNodeType.InputSource:
                case Elteno.Dxp.Data.Canvas.DataFunctionsCanvas.DataFunctionNodeType.OutputParameter:
                    // When "id" is missing or is not a guid, guid keeps whatever TryGetGuid leaves
                    // in it, and that text is passed on as the node id.
                    args.TryGetGuid("id", out Guid guid);
                    model.SetSelectedDataFunctionNode(dataFunction!, nodeType, guid.ToString());
                    break;
                case Elteno.Dxp.Data.Canvas.DataFunctionsCanvas.DataFunctionNodeType.InputParameter:
                case Elteno.Dxp.Data.Canvas.DataFunctionsCanvas.DataFunctionNodeType.OutputTarget:
                    string id = args.GetString("id", null!);
                    model.SetSelectedDataFunctionNode(dataFunction!, nodeType, id);
                    break;
                // Edit is a known node type that this view never selects, so it is ignored
                // rather than rejected.
                case DataFunctionsCanvas.DataFunctionNodeType.Edit:
                    break;
                default:
                    // Any node type not listed above is rejected.
                    throw new ArgumentOutOfRangeException(nameof(nodeType), "Invalid value");
            }
        }

        /// <summary>
        /// Fills the preview grid for the selected node, or clears it when the Info tab is showing
        /// or the model reports that the selection cannot be previewed. UpdateData receives a
        /// callback rather than data. The callback gets a snapshot and a disposable collection and
        /// resolves the CxxSession and method registry from the snapshot's context.
        /// </summary>
        private void UpdatePreview()
        {
            if (Model.CurrentTab == TabMode.Info || !Model.CanShowPreviewForSelected(out _, out _, out _))
            {
                dataPreviewWebView?.UpdateWithEmptyData();
                return;
            }
            dataPreviewWebView?.UpdateData(Model, (snapshot, toDispose) =>
            {
                return GetDataFunctionData(snapshot, snapshot.Context.GetService<CxxSession>(), snapshot.Context.GetService<Elteno.Dxp.Data.Computations.GlobalMethodRegistry>(), toDispose);
            });
        }

        /// <summary>
        /// Produces the preview table for the selected node of the active function. A mapped output
        /// is checked first, then a mapped input, and anything else gives null. The input view is
        /// added to toDispose, and the output getter is given toDispose too, so neither is disposed
        /// in this method.
        /// </summary>
        private static CxxViewResultTableCellMap? GetDataFunctionData(Elteno.Dxp.Data.Canvas.DataFunctionsCanvas model, CxxSession session,
            Elteno.Dxp.Data.Computations.GlobalMethodRegistry globalMethodRegistry, DisposableCollection toDispose)
        {
            if (model.TryGetSelectedDataFunctionOutputTarget(model.ActiveDataFunction!, out DataFunctionOutput? outputParameter))
            {
                var outputDataGetter = new DataFunctionOutputDataGetter(true, session, globalMethodRegistry, toDispose);

                var view = outputParameter!.Accept(outputDataGetter);
                return CxxViewResultTableCellMap.CreateValues(view!, new TableCellMapStyling(), false);
            }
            else if (model.TryGetSelectedDataFunctionInputSource(model.ActiveDataFunction!, out DataFunctionInput? input, out InputParameter? inputParameter))
            {
                // Column names are mangled according to the implementation's MangleColumnNames
                // setting.
                CxxViewResult cxxViewResult = input!.CreateView(inputParameter!, model.ActiveDataFunction!.ImplementationFunction.MangleColumnNames);
                toDispose.Add(cxxViewResult);

                return CxxViewResultTableCellMap.CreateValues(cxxViewResult, new TableCellMapStyling(), false);
            }
            return null;
        }

        /// <summary>
        /// Label format for a parameter type, used for input entries. Types other than Column,
        /// Table and Value give an empty string.
        /// </summary>
        internal static string GetParameterTypeLabel(ParameterType parameterType)
        {
            switch (parameterType)
            {
                case ParameterType.Column:
                    return WebControlResources.DataFunctionCanvasDetails_Column;
                case ParameterType.Table:
                    return WebControlResources.DataFunctionCanvasDetails_Table;
                case ParameterType.Value:
                    return WebControlResources.DataFunctionCanvasDetails_Value;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Turns a mapped input into the display value it returns, plus a label formatted from the
        /// type's resource with that value and an extra line of context. For Columns with names a
        /// and b from table T, value is "a, b" and additionalInfo is "T". Value inputs show text
        /// only for a valid value of a simple data type and otherwise stay empty. Unknown input
        /// types throw.
        /// </summary>
        internal static string GetInputDisplayValue(DataFunctionInput input, out string detailsStepLabel, out string additionalInfo)
        {
            DataFunctionInputType type = input.InputType;

            string value = string.Empty;
            additionalInfo = string.Empty;
            string detailsStepLabelKey;
            switch (type)
            {
                case DataFunctionInputType.ColumnSearch:
                    detailsStepLabelKey = WebControlResources.DataFunctionCanvasDetails_SearchExpressionInput;
                    // For a search expression, the table-side text goes to additionalInfo and the
                    // expression goes to value. That is the reverse of the argument order used for
                    // Table.
                    input.TryGetColumnSearchExpression(out additionalInfo, out value);
                    break;
                case DataFunctionInputType.Table:
                    detailsStepLabelKey = WebControlResources.DataFunctionCanvasDetails_Table;
                    // The table text goes to value, and the second output is discarded.
                    input.TryGetColumnSearchExpression(out value, out string _);
                    additionalInfo = string.Empty;
                    break;
                case DataFunctionInputType.Column:
                    detailsStepLabelKey = WebControlResources.DataFunctionCanvasDetails_Column;
                    if (input.TryGetSimpleColumnNames(out IList<QualifiedName>? namesC))
                    {
                        // Only the first name is shown, even when more are present.
                        QualifiedName? name = namesC.FirstOrDefault();
                        value = name?.Name;
                        additionalInfo = name?.TableName;
                    }
                    break;
                case DataFunctionInputType.Columns:
                    detailsStepLabelKey = WebControlResources.DataFunctionCanvasDetails_Columns;
                    if (input.TryGetSimpleColumnNames(out IList<QualifiedName>? names))
                    {
                        // All names are joined, but the table comes from the first name only.
                        value = string.Join(", ", names.Select(name => name.Name));
                        QualifiedName? name = names.FirstOrDefault();
                        additionalInfo = name?.TableName;
                    }
                    break;
                case DataFunctionInputType.Value:
                    detailsStepLabelKey = WebControlResources.DataFunctionCanvasDetails_ManualValueInput;
                    if (input.TryGetValue(out DataValue inputValue))
                    {
                        DataValue manualValue = inputValue;
                        if (manualValue.HasValidValue && manualValue.DataType.IsSimple)
                        {
                            value = manualValue.DataType.Formatter.Format(manualValue.ValidValue!);
                        }
                    }
                    additionalInfo = string.Empty;
                    break;
                case DataFunctionInputType.DocumentProperty:
                    detailsStepLabelKey = WebControlResources.DataFunctionCanvasDetails_DocumentProperty;
                    input.TryGetSimpleDocumentPropertyName(out value);

                    additionalInfo = string.Empty;
                    break;
                case DataFunctionInputType.DataTableProperty:
                    detailsStepLabelKey = WebControlResources.DataFunctionCanvasDetails_DataTableProperty;
                    input.TryGetSingleTablePropertyNameWithoutValidCheck(out additionalInfo, out value);
                    break;
                case DataFunctionInputType.ColumnProperty:
                    detailsStepLabelKey = WebControlResources.DataFunctionCanvasDetails_ColumnProperty;
                    if (input.TryGetSimpleColumnPropertyName(out QualifiedName tableProperty, out value))
                    {
                        // A property "p" with table "T" gives "p, T"; without a table name, it
                        // gives just "p".
                        additionalInfo = tableProperty.Name + (tableProperty.HasTableName ? ", " + tableProperty.TableName : string.Empty);
                    }
                    break;
                case DataFunctionInputType.Expression:
                    detailsStepLabelKey = WebControlResources.DataFunctionCanvasDetails_CustomExpressionInput;
                    value = input.Expression;
                    // An expression without a table reference gets empty additional info.
                    additionalInfo = input.DataTableReference?.Name ?? string.Empty;
                    break;
                case DataFunctionInputType.None:
                    detailsStepLabelKey = string.Empty;
                    value = string.Empty;
                    additionalInfo = string.Empty;
                    break;
                default:
                    throw new EnumNotImplementedException<DataFunctionInputType>(type);
            }
            // None has no label key, so its label is empty instead of a format of an
            // empty string.
            if (!string.IsNullOrEmpty(detailsStepLabelKey))
            {
                detailsStepLabel = Localization.Format(detailsStepLabelKey, value);
            }
            else
            {
                detailsStepLabel = string.Empty;
            }
            return value;
        }

        /// <summary>
        /// Visitor that turns one mapped output into the "target" bundle of an output entry. Every
        /// kind starts from CreateCommon, which marks the bundle selected when the text of the
        /// output's document node id equals the selected node id given at construction. Each Visit
        /// then adds a display name, a label and, where it can, navigation data.
        /// </summary>
        private class OutputTargetBundleCreator : IDataFunctionOutputVisitor<JsonBundle>
        {
            private readonly string selectedNodeId;
            public OutputTargetBundleCreator(string selectedNodeId)
            {
                this.selectedNodeId = selectedNodeId;
            }
            /// <summary>
            /// Shows None when no table is bound or no result columns exist. Otherwise it shows the
            /// column names joined with commas, such as "a, b", and sets navigation to the first
            /// column. The table name goes into additionalInfo whenever a table is bound, even when
            /// there are no columns.
            /// </summary>
            public JsonBundle Visit(ColumnsOutput output)
            {
                JsonBundle dataBundle = CreateCommon(output);

                string displayName;

                if (output.DataTableReference is null)
                {
                    displayName = Resources.None;
                }
                else
                {
                    IList<DataColumn> dataColumns = output.ResultColumns;

                    if (dataColumns.Count == 0)
                    {
                        displayName = Resources.None;
                    }
                    else
                    {
                        displayName = string.Join(", ", dataColumns.Select(c => c.Name));

                        DataCanvasNavigation.SetDataColumn(dataBundle, dataColumns.First());
                    }
                    dataBundle["additionalInfo"] = Strings.Truncate(output.DataTableReference.Name, MaxLength);
                }

                dataBundle["displayName"] = Strings.Truncate(displayName, MaxLength);
                dataBundle["detailsStepName"] = Strings.Truncate(Localization.Format(WebControlResources.DataFunctionCanvasDetails_CalculatedColumn, displayName), MaxLength);
                return dataBundle;
            }

            /// <summary>
            /// The name comes from GetTableDefiningProducerDataTableName with the bound table name,
            /// which may be null, and the producer reference. Navigation to the producer is added
            /// only when a producer is present.
            /// </summary>
            public JsonBundle Visit(JoinOutput output)
            {
                JsonBundle dataBundle = CreateCommon(output);

                string displayName = DataFunctionOutputImpl.GetTableDefiningProducerDataTableName(output.DataTableReference?.Name, output.ProducerReference);

                dataBundle["displayName"] = Strings.Truncate(displayName, MaxLength);
                dataBundle["detailsStepName"] = Strings.Truncate(Localization.Format(WebControlResources.DataFunctionCanvasDetails_Table, displayName), MaxLength);

                if (output.ProducerReference is not null && output.ProducerReference.Producer is not null)
                {
                    DataCanvasNavigation.SetLeafDataColumnProducer(dataBundle, output.ProducerReference.Producer);
                }

                return dataBundle;
            }

            /// <summary>
            /// Shows None only when a property reference exists but has no reference; a null
            /// reference falls through to the property name. additionalInfo is set only when a
            /// resulting property exists: the table name for a table property, or column and table
            /// for a column property. The label depends on the output type, and any type other than
            /// the three property kinds throws.
            /// </summary>
            public JsonBundle Visit(PropertyOutput output)
            {
                JsonBundle dataBundle = CreateCommon(output);

                string displayName;
                if (output.PropertyReference is not null && !output.PropertyReference.HasReference)
                {
                    displayName = Resources.None;
                }
                else
                {
                    displayName = output.PropertyName;

                    if (output.ResultingProperty is not null && output.OutputType == DataFunctionOutputType.DataTableProperty)
                    {
                        // A missing table stores null rather than an empty string.
                        dataBundle["additionalInfo"] = output.DataTable is null ? null : Strings.Truncate(output.DataTable.Name, MaxLength);
                    }

                    if (output.ResultingProperty is not null && output.OutputType == DataFunctionOutputType.ColumnProperty)
                    {
                        string? columnName = output.DataColumn?.Name;
                        string? tableName = output.DataTable?.Name;
                        // The separator appears only when both parts are non-empty: column "c" in
                        // table "T" gives "c, T", while "c" alone gives "c".
                        string partSeparator = string.IsNullOrEmpty(columnName) || string.IsNullOrEmpty(tableName) ? string.Empty : ", ";
                        dataBundle["additionalInfo"] = Strings.Truncate($"{columnName}{partSeparator}{tableName}", MaxLength);
                    }
                }

                dataBundle["displayName"] = Strings.Truncate(displayName, MaxLength);

                string detailsStepDataFunctionDisplayName;
                switch (output.OutputType)
                {
                    case DataFunctionOutputType.DocumentProperty:
                        detailsStepDataFunctionDisplayName = Localization.Format(Resources.PropertyOutput_DocumentProperty, displayName);
                        break;
                    case DataFunctionOutputType.ColumnProperty:
                        detailsStepDataFunctionDisplayName = Localization.Format(Resources.PropertyOutput_ColumnProperty, displayName);
                        break;
                    case DataFunctionOutputType.DataTableProperty:
                        detailsStepDataFunctionDisplayName = Localization.Format(Resources.PropertyOutput_TableProperty, displayName);
                        break;
                    default:
                        throw ExceptionHelper.InvalidOperation("Unknown data property class.");
                }
                dataBundle["detailsStepName"] = Strings.Truncate(detailsStepDataFunctionDisplayName, MaxLength);
                return dataBundle;
            }

            /// <summary>
            /// Same layout as the join output.
            /// </summary>
            public JsonBundle Visit(ReplaceDataOutput output)
            {
                JsonBundle dataBundle = CreateCommon(output);

                string displayName = DataFunctionOutputImpl.GetTableDefiningProducerDataTableName(output.DataTableReference?.Name, output.ProducerReference);

                dataBundle["displayName"] = Strings.Truncate(displayName, MaxLength);
                dataBundle["detailsStepName"] = Strings.Truncate(Localization.Format(WebControlResources.DataFunctionCanvasDetails_Table, displayName), MaxLength);

                if (output.ProducerReference is not null && output.ProducerReference.Producer is not null)
                {
                    DataCanvasNavigation.SetLeafDataColumnProducer(dataBundle, output.ProducerReference.Producer);
                }

                return dataBundle;
            }

            /// <summary>
            /// Same layout as the join output.
            /// </summary>
            public JsonBundle Visit(RowsOutput output)
            {
                JsonBundle dataBundle = CreateCommon(output);

                string displayName = DataFunctionOutputImpl.GetTableDefiningProducerDataTableName(output.DataTableReference?.Name, output.ProducerReference);

                dataBundle["displayName"] = Strings.Truncate(displayName, MaxLength);
                dataBundle["detailsStepName"] = Strings.Truncate(Localization.Format(WebControlResources.DataFunctionCanvasDetails_Table, displayName), MaxLength);

                if (output.ProducerReference is not null && output.ProducerReference.Producer is not null)
                {
                    DataCanvasNavigation.SetLeafDataColumnProducer(dataBundle, output.ProducerReference.Producer);
                }

                return dataBundle;
            }

            /// <summary>
            /// Like the join output, except that an unbound table falls back to SuggestedName
            /// before the name lookup.
            /// </summary>
            public JsonBundle Visit(TableOutput output)
            {
                JsonBundle dataBundle = CreateCommon(output);

                string displayName = DataFunctionOutputImpl.GetTableDefiningProducerDataTableName(output.DataTableReference?.Name ?? output.SuggestedName,
                    output.ProducerReference);

                dataBundle["displayName"] = Strings.Truncate(displayName, MaxLength);
                dataBundle["detailsStepName"] = Strings.Truncate(Localization.Format(WebControlResources.DataFunctionCanvasDetails_Table, displayName), MaxLength);

                if (output.ProducerReference is not null && output.ProducerReference.Producer is not null)
                {
                    DataCanvasNavigation.SetLeafDataColumnProducer(dataBundle, output.ProducerReference.Producer);
                }
                return dataBundle;
            }

            /// <summary>
            /// Fields shared by every output bundle. nodeType is always OutputParameter, which
            /// SetSelectedDataFunctionNode resolves by guid.
            /// </summary>
            private JsonBundle CreateCommon(DataFunctionOutput output)
            {
                var dataBundle = new JsonBundle()
                {
                    ["id"] = output.DocumentNodeId,
                    ["selected"] = (output.DocumentNodeId.ToString() == selectedNodeId),
                    ["outputType"] = output.OutputType,
                    ["nodeType"] = DataFunctionsCanvas.DataFunctionNodeType.OutputParameter
                };
                return dataBundle;
            }
        }

        /// <summary>
        /// Method names exchanged with the client. nameof makes each value equal to its constant's
        /// name, so renaming a constant changes the name the client must send.
        /// </summary>
        private static class Commands
        {
            internal const string EditDataFunctionOutput = nameof(EditDataFunctionOutput);

            internal const string DeleteItem = nameof(DeleteItem);

            internal const string GetPreviewTable = nameof(GetPreviewTable);

            internal const string GetProducerInformationAndSettings = nameof(GetProducerInformationAndSettings);

            internal const string GetSettings = nameof(GetSettings);

            internal const string RefreshDataFunction = nameof(RefreshDataFunction);

            internal const string RenameItem = nameof(RenameItem);

            internal const string ResizePreviewTable = nameof(ResizePreviewTable);

            internal const string SetTabMode = nameof(SetTabMode);

            internal const string SetUpperPaneHeightPercentage = nameof(SetUpperPaneHeightPercentage);

            internal const string SetSelectedDataFunctionNode = nameof(SetSelectedDataFunctionNode);

            internal const string OpenEditDataFunctionDefinition = nameof(OpenEditDataFunctionDefinition);

            internal const string Navigate = nameof(Navigate);

            internal const string SetActiveItem = nameof(SetActiveItem);
        }
    }
}
