/*
 * Persisted, undoable text-area visualization that holds the settings of a predictive model
 * summary: the input table and data function it refers to, which action buttons are shown, a help
 * context and whether setup is complete. The default constructor creates every property with a
 * default value. The deserialization constructor reads the properties that the persisted class
 * version contains, creates defaults for the others and records legacy names as compatibility
 * items. ResolveCompatibility then turns those names into references. GetObjectData writes the
 * current properties, and drawing produces output only for export.
 */
using System;
using System.Drawing;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Drawing;

namespace Elteno.Dxp.Application.Predictives
{
    /// <summary>
    /// Visualization that displays a summary of the use of a predictive model.
    /// </summary>
    [Serializable]
    [PersistenceVersion(14, 0)]
    [ToolContext]
    internal sealed class PredictiveModelSummaryArea : HtmlTextArea
    {
        #region MemberData

        /// <summary>
        /// Holds a table name read from data persisted before version 11.30, which
        /// ResolveCompatibility looks up to set modelInputDataTable; GetObjectData does not write
        /// it.
        /// </summary>
        private readonly UndoableProperty<string> modelInputDataTableName;
        private readonly UndoableCrossReferenceProperty<DataTable> modelInputDataTable;
        private readonly UndoableCrossReferenceProperty<DataFunction> modelDataFunctionReference;
        private readonly UndoableProperty<string> helpContextId;
        private readonly UndoableProperty<bool> hasRefitButton;
        private readonly UndoableProperty<bool> hasEditButton;
        private readonly UndoableProperty<bool> hasEvalButton;
        private readonly UndoableProperty<bool> hasPredictButton;
        private readonly UndoableProperty<bool> hasExportButton;
        private readonly UndoableProperty<bool> hasDuplicateButton;
        private readonly UndoableProperty<bool> hasHelpButton;
        private readonly UndoableProperty<bool> modelSetupIsComplete;

        #endregion MemberData

        #region Constructors

        /// <summary>
        /// In a new instance, every button flag starts true, both references start null, the
        /// strings start empty and setup is marked incomplete.
        /// </summary>
        public PredictiveModelSummaryArea()
            : base()
        {
            CreateProperty(PrivatePropertyNames.ModelInputDataTableName, out modelInputDataTableName, string.Empty);
            CreateProperty(PropertyNames.ModelInputDataTableReference, out modelInputDataTable, null);
            CreateProperty(PropertyNames.ModelDataFunctionReference, out modelDataFunctionReference, null);
            CreateProperty(PrivatePropertyNames.HelpContextId, out helpContextId, string.Empty);
            CreateProperty(PrivatePropertyNames.HasRefitButton, out hasRefitButton, true);
            CreateProperty(PrivatePropertyNames.HasEditButton, out hasEditButton, true);
            CreateProperty(PrivatePropertyNames.HasEvalButton, out hasEvalButton, true);
            CreateProperty(PrivatePropertyNames.HasPredictButton, out hasPredictButton, true);
            CreateProperty(PrivatePropertyNames.HasExportButton, out hasExportButton, true);
            CreateProperty(PrivatePropertyNames.HasDuplicateButton, out hasDuplicateButton, true);
            CreateProperty(PrivatePropertyNames.HasHelpButton, out hasHelpButton, true);
            CreateProperty(PropertyNames.ModelSetupIsComplete, out modelSetupIsComplete, false);
        }

        /// <summary>
        /// For each property, this constructor either reads it or creates it with a default,
        /// depending on how the persisted class version compares with the version that introduced
        /// it.
        /// </summary>
        private PredictiveModelSummaryArea(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            PersistenceVersionAttribute classVersion = GetPersistedVersion(info, context, typeof(PredictiveModelSummaryArea));

            // Before 11.30 the input table was stored by name. The name is read, the reference
            // starts null, and the "IsPre11.30" item tells ResolveCompatibility to look the name
            // up.
            if (classVersion.IsLessThan(11, 30))
            {
                DeserializeProperty(info, context, PrivatePropertyNames.ModelInputDataTableName, out modelInputDataTableName);

                CreateProperty(PropertyNames.ModelInputDataTableReference, out modelInputDataTable, null);

                AddCompatibilityItem(context, "IsPre11.30", true);
            }

            // Before 12.0 the data function was stored under the plain key
            // "ModelDataFunctionName". Its value is passed on as the "Pre12FunctionName" item for
            // ResolveCompatibility, and setup completeness, which had no stored value, starts
            // false.
            if (classVersion.IsLessThan(12, 0))
            {
                CreateProperty(PropertyNames.ModelDataFunctionReference, out modelDataFunctionReference, null);

                string modelDataFunctionName = info.GetString("ModelDataFunctionName");
                AddCompatibilityItem(context, "Pre12FunctionName", modelDataFunctionName);

                CreateProperty(PropertyNames.ModelSetupIsComplete, out modelSetupIsComplete, false);
            }

            // These five button flags are read for every persisted version; help settings and the
            // export flag follow under their own version checks.
            DeserializeProperty(info, context, PrivatePropertyNames.HasRefitButton, out hasRefitButton);
            DeserializeProperty(info, context, PrivatePropertyNames.HasEditButton, out hasEditButton);
            DeserializeProperty(info, context, PrivatePropertyNames.HasEvalButton, out hasEvalButton);
            DeserializeProperty(info, context, PrivatePropertyNames.HasPredictButton, out hasPredictButton);
            DeserializeProperty(info, context, PrivatePropertyNames.HasDuplicateButton, out hasDuplicateButton);

            // Example: data saved at 11.25 passes this check, so the help settings are read. It
            // fails the 11.30 and 12.0 checks below, so its table and function references come
            // from the legacy branches above.
            if (classVersion.GreaterThanOrEqual(11, 20))
            {
                DeserializeProperty(info, context, PrivatePropertyNames.HelpContextId, out helpContextId);
                DeserializeProperty(info, context, PrivatePropertyNames.HasHelpButton, out hasHelpButton);
            }
            else
            {
                CreateProperty(PrivatePropertyNames.HelpContextId, out helpContextId, string.Empty);
                CreateProperty(PrivatePropertyNames.HasHelpButton, out hasHelpButton, true);
            }

            // Counterpart of the pre-11.30 branch: from 11.30 on, the table reference itself was
            // persisted.
            if (classVersion.GreaterThanOrEqual(11, 30))
            {
                DeserializeProperty(info, context, PropertyNames.ModelInputDataTableReference, out modelInputDataTable);
            }

            // Counterpart of the pre-12.0 branch: from 12.0 on, the function reference and setup
            // flag were persisted.
            if (classVersion.GreaterThanOrEqual(12, 0))
            {
                DeserializeProperty(info, context, PropertyNames.ModelDataFunctionReference, out modelDataFunctionReference);
                DeserializeProperty(info, context, PropertyNames.ModelSetupIsComplete, out modelSetupIsComplete);
            }

            // The export flag is absent before 14.0 and defaults to false there, so such data
            // loads with the export button off, while new instances have it on.
            if (classVersion.IsLessThan(14, 0))
            {
                CreateProperty(PrivatePropertyNames.HasExportButton, out hasExportButton, false);
            }
            else
            {
                DeserializeProperty(info, context, PrivatePropertyNames.HasExportButton, out hasExportButton);
            }
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// Name of the input data table whose name was being used in old persisted data. 
        /// </summary>
        public string ModelInputDataTableName
        {
            get { return modelInputDataTableName.Value; }
            set { modelInputDataTableName.Value = value; }
        }

        public DataTable ModelInputDataTableReference
        {
            get { return modelInputDataTable.Value; }
            set { modelInputDataTable.Value = value; }
        }

        public DataFunction ModelDataFunctionReference
        {
            get { return modelDataFunctionReference.Value; }
            set { modelDataFunctionReference.Value = value; }
        }

        public string HelpContextId
        {
            get { return helpContextId.Value; }
            set { helpContextId.Value = value; }
        }

        public bool HasRefitButton
        {
            get { return hasRefitButton.Value; }
            set { hasRefitButton.Value = value; }
        }

        public bool HasEditButton
        {
            get { return hasEditButton.Value; }
            set { hasEditButton.Value = value; }
        }

        public bool HasEvalButton
        {
            get { return hasEvalButton.Value; }
            set { hasEvalButton.Value = value; }
        }

        public bool HasPredictButton
        {
            get { return hasPredictButton.Value; }
            set { hasPredictButton.Value = value; }
        }

        public bool HasExportButton
        {
            get { return hasExportButton.Value; }
            set { hasExportButton.Value = value; }
        }

        public bool HasDuplicateButton
        {
            get { return hasDuplicateButton.Value; }
            set { hasDuplicateButton.Value = value; }
        }

        public bool HasHelpButton
        {
            get { return hasHelpButton.Value; }
            set { hasHelpButton.Value = value; }
        }

        public bool ModelSetupIsComplete
        {
            get { return modelSetupIsComplete.Value; }
            set { modelSetupIsComplete.Value = value; }
        }

        #endregion Public Properties

        #region PropertyNames

        /// <summary>
        /// Derives from HtmlTextArea.PropertyNames so these public names sit alongside the
        /// inherited ones.
        /// </summary>
        public new abstract class PropertyNames : HtmlTextArea.PropertyNames
        {
            protected PropertyNames() { }

            public static readonly PropertyName ModelInputDataTableReference = CreatePropertyName("ModelInputDataTableReference");
            public static readonly PropertyName ModelDataFunctionReference = CreatePropertyName("ModelDataFunctionReference");
            public static readonly PropertyName ModelSetupIsComplete = CreatePropertyName("ModelSetupIsComplete");
        }

        /// <summary>
        /// Names for the button flags, the help context and the legacy table name; as a private
        /// nested class, only this class can refer to them.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames() { }

            public static readonly PropertyName ModelInputDataTableName = CreatePropertyName("ModelInputDataTableName");
            public static readonly PropertyName HasRefitButton = CreatePropertyName("HasRefitButton");
            public static readonly PropertyName HasEditButton = CreatePropertyName("HasEditButton");
            public static readonly PropertyName HasEvalButton = CreatePropertyName("HasEvalButton");
            public static readonly PropertyName HasPredictButton = CreatePropertyName("HasPredictButton");
            public static readonly PropertyName HasExportButton = CreatePropertyName("HasExportButton");
            public static readonly PropertyName HasDuplicateButton = CreatePropertyName("HasDuplicateButton");
            public static readonly PropertyName HelpContextId = CreatePropertyName("HelpContextId");
            public static readonly PropertyName HasHelpButton = CreatePropertyName("HasHelpButton");
        }

        #endregion PropertyNames

        #region Internal Methods

        /// <summary>
        /// Draws only when rendering for export, handing the area to the offscreen web view
        /// renderer to paint into the layout rectangle; for any other purpose this override draws
        /// nothing.
        /// </summary>
        internal override void DrawVisualizationCore(SfGraphics graphics, RectangleF layoutRectangle, RenderPurpose renderPurpose)
        {
            if (renderPurpose == RenderPurpose.Export)
            {
                WebViewOffscreenRenderer.RenderVisualContent(this, graphics, layoutRectangle);
            }
        }

        /// <summary>
        /// Runs the base resolution first, then turns the legacy names recorded during
        /// deserialization into references.
        /// </summary>
        internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
        {
            base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);

            // The item exists only for pre-11.30 data. An empty name, or a name with no matching
            // table in the DataManager, leaves the reference as created, which is null.
            if (compatibilityItems.Get(this, "IsPre11.30") != null)
            {
                if (!String.IsNullOrEmpty(ModelInputDataTableName))
                {
                    if (Context.GetService<DataManager>().Tables.TryGetValue(ModelInputDataTableName, out DataTable dataTableFromName))
                    {
                        ModelInputDataTableReference = dataTableFromName;
                    }
                }
            }

            // Present only for pre-12.0 data. Whatever the lookup by name returns is assigned
            // without a check.
            string functionName = (string)compatibilityItems.Get(this, "Pre12FunctionName");
            if (functionName != null)
            {
                DataFunction dataFunctionFromName = PredictiveModelingUtilities.GetDataFunctionInDocumentByName(Context.GetService<Document>(), functionName);
                ModelDataFunctionReference = dataFunctionFromName;
            }
        }

        #endregion Internal Methods

        #region Protected Methods

        /// <summary>
        /// Writes every property except the legacy table name, so only the table reference is
        /// persisted.
        /// </summary>
        protected override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);

            SerializeProperty(info, context, modelInputDataTable);
            SerializeProperty(info, context, hasRefitButton);
            SerializeProperty(info, context, hasEditButton);
            SerializeProperty(info, context, hasEvalButton);
            SerializeProperty(info, context, hasPredictButton);
            SerializeProperty(info, context, hasExportButton);
            SerializeProperty(info, context, hasDuplicateButton);
            SerializeProperty(info, context, helpContextId);
            SerializeProperty(info, context, hasHelpButton);
            SerializeProperty(info, context, modelDataFunctionReference);
            SerializeProperty(info, context, modelSetupIsComplete);
        }

        #endregion Protected Methods
    }
}
