/*
 * Holds the non-persisted view state of the data functions canvas: the active data function, the
 * current tab, the upper pane height, and for each data function the node last selected, stored as
 * a node type plus string id under the function's document node id. Property setters wrap changes
 * in invisible transactions. The TryGetSelected methods read the stored selection and resolve its
 * id against the function's definition: parameter nodes use ids of the form name_NodeType, while
 * input sources and output targets use their DocumentNodeId as a string.
 * GetSelectedDataFunctionNodeId and CanShowPreviewForSelected build on these lookups, and the two
 * trigger overrides feed the base class's event relays.
 */
using System;
using System.Runtime.Serialization;

using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;


namespace Elteno.Dxp.Data.Canvas
{
    /// <summary>
    /// The view model used to display information in the <see cref="DataFunctionsCanvas"/>
    /// </summary>
    [Serializable, NotPersisted]
    internal sealed class DataFunctionsCanvas : DataCanvasView
    {
        public abstract class PropertyNames : DataCanvasView.PropertyNames
        {
            protected PropertyNames() { }

            public static readonly PropertyName ActiveDataFunction = CreatePropertyName("ActiveDataFunction");
            public static readonly PropertyName CurrentTab = CreatePropertyName("CurrentTab");
            public static readonly PropertyName DataFunctionToSelectedNode = CreatePropertyName("DataFunctionToSelectedNode");
        }

        /// <summary>
        /// UpperPaneHeightPercentage is named here rather than in the public PropertyNames, so code
        /// outside this class cannot refer to its property name.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames() { }
            public static readonly PropertyName UpperPaneHeightPercentage = CreatePropertyName("UpperPaneHeightPercentage");
        }
        /// <summary>
        /// Member names become part of stored ids, because parameter ids append the member's name,
        /// so renaming InputParameter or OutputParameter changes the ids this class produces and
        /// matches.
        /// </summary>
        internal enum DataFunctionNodeType
        {
            InputSource,
            InputParameter,
            Edit,
            DataFunction,
            OutputParameter,
            OutputTarget,
        }

        private readonly UndoableCrossReferenceProperty<DataFunction> activeDataFunction;
        private readonly UndoableProperty<TabMode> currentTab;
        /// <summary>
        /// Maps a data function's DocumentNodeId to its last selected node; entries for other
        /// functions are kept, so returning to a function restores its selection.
        /// </summary>
        private readonly UndoableDictionary<Guid, Tuple<DataFunctionNodeType, string>> dataFunctionToSelectedNode;
        private readonly UndoableViewProperty<double> upperPaneHeightPercentage;

        /// <summary>
        /// Creates a new <see cref="DataFunctionsCanvas"/> instance.
        /// </summary>
        public DataFunctionsCanvas()
        {
            // Defaults are the Data tab, no active function, an empty selection map and an upper
            // pane taking 0.6 of the height.
            CreateProperty(PropertyNames.CurrentTab, out currentTab, TabMode.Data);
            CreateProperty(PropertyNames.ActiveDataFunction, out activeDataFunction, null);
            CreateProperty(PropertyNames.DataFunctionToSelectedNode, out dataFunctionToSelectedNode);

            CreateProperty(PrivatePropertyNames.UpperPaneHeightPercentage, out upperPaneHeightPercentage, 0.6);
        }

        private DataFunctionsCanvas(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Reads the same four properties that GetObjectData writes; a property added to one
            // must be added to the other.
            DeserializeProperty(info, context, PropertyNames.CurrentTab, out currentTab);
            DeserializeProperty(info, context, PropertyNames.ActiveDataFunction, out activeDataFunction);
            DeserializeProperty(info, context, PropertyNames.DataFunctionToSelectedNode, out dataFunctionToSelectedNode);
            DeserializeProperty(info, context, PrivatePropertyNames.UpperPaneHeightPercentage, out upperPaneHeightPercentage);
        }

        /// <summary>
        /// Gets or sets the selected data function
        /// </summary>
        public DataFunction ActiveDataFunction
        {
            get { return activeDataFunction.Value; }
            set
            {
                // Like the other setters here, the write goes through
                // Transactions.ExecuteInvisibleTransaction.
                Transactions.ExecuteInvisibleTransaction(() => { activeDataFunction.Value = value; });
            }
        }

        public double UpperPaneHeightPercentage
        {
            get { return upperPaneHeightPercentage.Value; }
            set { Transactions.ExecuteInvisibleTransaction(() => { upperPaneHeightPercentage.Value = value; }); }
        }

        /// <summary>
        /// Gets a <see cref="Trigger"/> instance for monitoring changes to
        /// instances of the <see cref="DataFunctionCollection"/> type.
        /// </summary>
        public Trigger DataFunctionsTrigger
        {
            get
            {
                // The DataManager ancestor is looked up on each read, and a new composite trigger
                // is built every time.
                DataManager dataManager = Context.GetAncestor<DataManager>();

                Trigger collectionTrigger = Trigger.CreatePropertyTrigger(
                    dataManager.DataFunctions,
                    DataFunctionCollection.PropertyNames.Items);

                Trigger itemTrigger = Trigger.CreateSubTreeTrigger(
                    dataManager.DataFunctions,
                    typeof(DataFunction),
                    DataFunction.PropertyNames.Name,
                    DataFunction.PropertyNames.DataFunctionDefinition);

                // Fires when functions are added to or removed from the collection, or when any
                // DataFunction under it changes Name or DataFunctionDefinition.
                return Trigger.CreateCompositeTrigger(collectionTrigger, itemTrigger);
            }
        }

        public TabMode CurrentTab
        {
            get { return currentTab.Value; }
            set { Transactions.ExecuteInvisibleTransaction(() => { currentTab.Value = value; }); }
        }

        public override DataCanvasItemType CanvasType
        {
            get { return DataCanvasItemType.DataFunction; }
        }

        public bool CanShowPreviewForSelected(out string noPreviewReason, out int rowCount, out int columnCount)
        {
            DataFunction dataFunction = ActiveDataFunction;
            // Without an active function there is no reason text and both counts are -1.
            if (dataFunction == null)
            {
                rowCount = -1;
                columnCount = -1;
                noPreviewReason = string.Empty;
                return false;
            }
            DataFunctionOutput output;
            DataFunctionInput input;
            InputParameter inputParameter;
            // Output targets are checked before input sources; a stored selection has one node
            // type, so at most one of the two branches can match.
            if (TryGetSelectedDataFunctionOutputTarget(dataFunction, out output))
            {
                CxxSession cxxSession = dataFunction.Context.GetService<CxxSession>();
                GlobalMethodRegistry globalMethodRegistry = dataFunction.Context.GetService<GlobalMethodRegistry>();

                // Objects created while the output is read are collected here and disposed when
                // the method returns, after the results have been copied out.
                using var objectsToDispose = new Elteno.Dxp.Internal.Utilities.Collections.DisposableCollection();
                // The getter is built with shouldGetView false; after it visits the output, its
                // DisabledReason, RowCount, ColumnCount and CanShowData become the results.
                var getter = new DataFunctionOutputDataGetter(
                    shouldGetView: false,
                    cxxSession,
                    globalMethodRegistry,
                    objectsToDispose);
                output.Accept(getter);
                noPreviewReason = getter.DisabledReason;
                rowCount = getter.RowCount;
                columnCount = getter.ColumnCount;
                return getter.CanShowData;
            }

            if (TryGetSelectedDataFunctionInputSource(dataFunction, out input, out inputParameter))
            {
                // Input previews report no counts; only the validation result decides.
                columnCount = -1;
                rowCount = -1;
                // Validation uses the function's column name mangling setting and the DataManager
                // ancestor; an invalid status supplies the user-facing reason.
                var status = input.Validate(inputParameter, dataFunction.ImplementationFunction.MangleColumnNames, DataFunctionInput.GetExecutionStatus, Context.GetAncestor<DataManager>());
                if (!status.IsValid)
                {
                    noPreviewReason = status.UserMessage;
                    return false;
                }

                noPreviewReason = "";
                return true;
            }

            // Any other selection, such as a parameter, the edit node or the function node itself,
            // has no preview and gets the not-applicable message.
            noPreviewReason = Resources.DataFunctionPreviewNotApplicable;
            columnCount = -1;
            rowCount = -1;
            return false;
        }

        /// <summary>
        /// Reads the selection stored for ActiveDataFunction. With no stored entry, id falls back
        /// to the function's own id with type DataFunction, but the result is still false, which
        /// the TryGetSelected lookups treat as nothing selected.
        /// </summary>
        private bool TryGetSelectedDataFunctionNodeId(out string id, out DataFunctionNodeType nodeType)
        {
            DataFunction dataFunction = ActiveDataFunction;
            if (dataFunction == null)
            {
                id = string.Empty;
                nodeType = DataFunctionNodeType.DataFunction;
                return false;
            }

            Tuple<DataFunctionNodeType, string> tuple;
            if (!dataFunctionToSelectedNode.TryGetValue(dataFunction.DocumentNodeId, out tuple))
            {
                id = dataFunction.DocumentNodeId.ToString();
                nodeType = DataFunctionNodeType.DataFunction;
                return false;
            }

            id = tuple.Item2;
            nodeType = tuple.Item1;
            return true;
        }

        internal string GetSelectedDataFunctionNodeId(out DataFunctionNodeType nodeType)
        {
            // The return value is ignored because both out values are filled even when no
            // selection is stored.
            string selectedNodeId;
            TryGetSelectedDataFunctionNodeId(out selectedNodeId, out nodeType);

            DataFunction selectedDataFunction = ActiveDataFunction;
            if (selectedDataFunction == null)
                throw new InvalidOperationException("ActiveDataFunction is null and can therefore not have a selected node.");

            // A stored node can go stale, for example when an output parameter is removed from the
            // definition, and then the function node itself is returned. For the entry
            // (OutputParameter, "result_OutputParameter") with no parameter named result, the
            // caller gets the function's id and type DataFunction.
            if (!VerifySelectedNodeExists(selectedDataFunction, nodeType))
            {
                nodeType = DataFunctionNodeType.DataFunction;
                return selectedDataFunction.DocumentNodeId.ToString();
            }
            else
            {
                return selectedNodeId;
            }
        }

        /// <summary>
        /// Edit and DataFunction nodes need no lookup and always count as existing; each other type
        /// is checked by its TryGetSelected method, which reads the stored selection rather than a
        /// given id.
        /// </summary>
        internal bool VerifySelectedNodeExists(DataFunction dataFunction, DataFunctionNodeType nodeType)
        {
            switch (nodeType)
            {
                case DataFunctionNodeType.InputSource:
                    DataFunctionInput dataFunctionInput;
                    InputParameter inputParam;
                    if (!TryGetSelectedDataFunctionInputSource(dataFunction, out dataFunctionInput, out inputParam))
                        return false;
                    break;

                case DataFunctionNodeType.InputParameter:
                    if (!TryGetSelectedDataFunctionInputParameter(dataFunction, out inputParam))
                        return false;
                    break;

                case DataFunctionNodeType.Edit:
                case DataFunctionNodeType.DataFunction:
                    break;

                case DataFunctionNodeType.OutputParameter:
                    OutputParameter outputParameter;
                    if (!TryGetSelectedDataFunctionOutputParameter(dataFunction, out outputParameter))
                        return false;
                    break;

                case DataFunctionNodeType.OutputTarget:
                    DataFunctionOutput dataFunctionOutput;
                    if (!TryGetSelectedDataFunctionOutputTarget(dataFunction, out dataFunctionOutput))
                        return false;
                    break;

                default:
                    // Reached only for a value outside the enum.
                    throw new ArgumentOutOfRangeException("nodeType", nodeType, null);
            }
            return true;
        }

        internal bool TryGetSelectedDataFunctionOutputTarget(DataFunction dataFunction, out DataFunctionOutput outputTarget)
        {
            outputTarget = null;
            string id;
            DataFunctionNodeType nodeType;
            // The selection is read for ActiveDataFunction; the dataFunction argument supplies
            // only the definition and outputs that are searched.
            if (!TryGetSelectedDataFunctionNodeId(out id, out nodeType))
                return false;

            if (nodeType != DataFunctionNodeType.OutputTarget)
                return false;

            // Only outputs bound to a parameter of the current definition are candidates, and the
            // id is compared with the output's DocumentNodeId in string form.
            foreach (OutputParameter outParameter in dataFunction.DataFunctionDefinition.OutputParameters)
            {
                DataFunctionOutput output;
                if (dataFunction.Outputs.TryGetValue(outParameter, out output))
                {
                    if (output.DocumentNodeId.ToString() == id)
                    {
                        outputTarget = output;
                        return true;
                    }
                }
            }

            return false;
        }

        internal bool TryGetSelectedDataFunctionOutputParameter(DataFunction dataFunction, out OutputParameter outputParameter)
        {
            outputParameter = null;
            string id;
            DataFunctionNodeType nodeType;
            if (!TryGetSelectedDataFunctionNodeId(out id, out nodeType))
                return false;

            if (nodeType != DataFunctionNodeType.OutputParameter)
                return false;

            foreach (OutputParameter outParameter in dataFunction.DataFunctionDefinition.OutputParameters)
            {
                // For example, a parameter named result matches the id "result_OutputParameter".
                if (GetOutputParameterId(outParameter) == id)
                {
                    outputParameter = outParameter;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Unlike the TryGetSelected methods, this matches an id given by the caller against the
        /// active function's output parameters, independent of the stored selection.
        /// </summary>
        internal bool TryGetDataFunctionOutputParameter(string outputParamId, out OutputParameter outputParameter)
        {
            outputParameter = null;
            DataFunction selectedDataFunction = ActiveDataFunction;
            if (selectedDataFunction == null)
            {
                return false;
            }

            foreach (OutputParameter outParameter in selectedDataFunction.DataFunctionDefinition.OutputParameters)
            {
                if (outputParamId == GetOutputParameterId(outParameter))
                {
                    outputParameter = outParameter;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds the id format shared by the output parameter lookups; input parameters use the
        /// same format with InputParameter.
        /// </summary>
        private static string GetOutputParameterId(OutputParameter outputParam)
        {
            return outputParam.Name + "_" + DataFunctionNodeType.OutputParameter.ToString();
        }

        internal bool TryGetSelectedDataFunctionInputParameter(DataFunction dataFunction, out InputParameter inputParameter)
        {
            inputParameter = null;
            string id;
            DataFunctionNodeType nodeType;
            if (!TryGetSelectedDataFunctionNodeId(out id, out nodeType))
                return false;

            if (nodeType != DataFunctionNodeType.InputParameter)
                return false;

            foreach (InputParameter inParameter in dataFunction.DataFunctionDefinition.InputParameters)
            {
                // Concatenating the enum appends its name, so a parameter named table gives
                // "table_InputParameter"; the string comparison is exact and case-sensitive.
                if (inParameter.Name + "_" + DataFunctionNodeType.InputParameter != id)
                {
                    continue;
                }
                inputParameter = inParameter;
                return true;
            }

            return false;
        }

        internal bool TryGetSelectedDataFunctionInputSource(DataFunction dataFunction, out DataFunctionInput inputSource, out InputParameter inputParameter)
        {
            inputSource = null;
            inputParameter = null;
            string id;
            DataFunctionNodeType nodeType;
            if (!TryGetSelectedDataFunctionNodeId(out id, out nodeType))
                return false;

            if (nodeType != DataFunctionNodeType.InputSource)
                return false;

            foreach (InputParameter inParameter in dataFunction.DataFunctionDefinition.InputParameters)
            {
                DataFunctionInput input;
                // Inputs are looked up by parameter, so an input whose parameter is not in the
                // current definition is never found; a match returns both the input and its
                // parameter.
                if (dataFunction.Inputs.TryGetValue(inParameter, out input))
                {
                    if (input.DocumentNodeId.ToString() == id)
                    {
                        inputSource = input;
                        inputParameter = inParameter;
                        return true;
                    }
                }
            }

            return false;
        }

        internal void SetSelectedDataFunctionNode(DataFunction dataFunction, DataFunctionNodeType nodeType, string id)
        {
            // The active function is assigned only when it differs, so an unchanged value is not
            // written again; that setter runs its own transaction, separate from the one below.
            if (ActiveDataFunction != dataFunction)
            {
                ActiveDataFunction = dataFunction;
            }

            Transactions.ExecuteInvisibleTransaction(() =>
            {
                // Replaces any earlier selection for this function; the id is stored as given and
                // is checked only later by the TryGetSelected lookups.
                dataFunctionToSelectedNode[dataFunction.DocumentNodeId] = new Tuple<DataFunctionNodeType, string>(nodeType, id);
            });
        }

        /// <summary>
        /// Writes the same four properties that the deserialization constructor reads back.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeProperty(info, context, currentTab);
            SerializeProperty(info, context, activeDataFunction);
            SerializeProperty(info, context, dataFunctionToSelectedNode);
            SerializeProperty(info, context, upperPaneHeightPercentage);
        }

        protected override Trigger GetSideNavItemsTrigger()
        {
            // Side navigation refreshes when the function collection or its items change and when
            // the active function changes.
            return Trigger.CreateCompositeTrigger(
                DataFunctionsTrigger,
                Trigger.CreatePropertyTrigger(this, PropertyNames.ActiveDataFunction));
        }

        protected override Trigger GetSettingsTrigger()
        {
            // Settings refresh when the tab or any stored selection changes.
            return Trigger.CreatePropertyTrigger(
                this,
                PropertyNames.CurrentTab,
                PropertyNames.DataFunctionToSelectedNode);
        }
    }
}
