using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application
{
    /// <summary>
    /// A panel that show the details on demand window.
    /// </summary>
    [Serializable]
    [ApiVersion("2.0")]
    [PersistenceVersion(2, 0)]
    public sealed class DetailsOnDemandPanel : Panel
    {
        /// <summary>
        /// Declares property names for properties declared in this class.
        /// </summary>
        [ApiVersion("2.0")]
        public abstract class PropertyNames : Panel.PropertyNames
        {
            protected PropertyNames()
            {
            }
            internal static readonly PropertyName ActivePlotReference = DocumentNode.PropertyNames.CreatePropertyName("ActivePlot");
        }

        private readonly UndoableCrossReferenceProperty<Visual> activePlot;

        internal DetailsOnDemandPanel()
        {
            // Created with no active plot; UpdateActiveTable fills it once the layout is
            // configured.
            CreateProperty(PropertyNames.ActivePlotReference, out this.activePlot, (Visual)null);

            InitRuntimeProperties();
        }
        
        private static void InitRuntimeProperties()
        {
        }

        /// <summary>
        /// This method is called when the layout configuration has finished. Overridden to update the active table
        /// after the application has been launched.
        /// </summary>
        protected override void OnConfigure()
        {
            base.OnConfigure();
            UpdateActiveTable();
        }

        /// <summary>
        /// Sets the visibility of the panel from the source panel or from the user preferences.
        /// </summary>
        protected override void AutoConfigureCore(Panel source)
        {
            base.AutoConfigureCore(source);

            var licenseManager = this.Context.GetService<LicenseManager>();
            // Visibility is only decided when details-on-demand is licensed; otherwise the base
            // result stands.
            if (licenseManager.IsEnabled(LicensedFeatures.ShowDoD))
            {
                var preferenceManager = Context.GetService<PreferenceManager>();
                var visPrefs = preferenceManager.GetPreference<VisualizationPreferences>();
                // Visible if the source panel was visible or the user preference asks for it.
                Visible = (source != null && source.Visible) || visPrefs.DetailsOnDemandVisible;
            }
        }

        /// <summary>
        /// When the start event is fired; add the event handlers for this panel.
        /// </summary>
        protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
        {
            base.DeclareInternalEventHandlers(eventManager);

            var activePlotCollection = Context.GetService<DetailsOnDemandPlotCollection>();
            // Check whether to recalculate what plot should be shown when "current time user data" has changed
            // for any of the properties we depend on. 

            // we need to listen for updates on the document's current data table, data selection and page in order
            // to update the details on demand table correctly
            IPropertyMonitor<DataTable> dataTableMon = GetAmbientProperty<DataTable>(VisualsAmbientPropertyNames.AmbientDataTable);
            // The data table handler is only added when the plot collection service exists, since
            // UpdateActiveTable needs it to do anything.
            if (dataTableMon != null && activePlotCollection != null)
            {
                eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInAffectedViews, (sender, pName) => UpdateActiveTable(), dataTableMon.PropertyTrigger);
            }

            IPropertyMonitor<DataMarkingSelection> markingMon = GetAmbientProperty<DataMarkingSelection>(VisualsAmbientPropertyNames.AmbientMarking);
            if (markingMon != null)
            {
                eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInAffectedViews, (sender, pName) => UpdateActiveTable(), markingMon.PropertyTrigger);
            }

            IPropertyMonitor<Page> pageMon = GetAmbientProperty<Page>(VisualsAmbientPropertyNames.AmbientPage);
            if (pageMon != null)
            {
                eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInAffectedViews, (sender, pName) => UpdateActiveTable(), pageMon.PropertyTrigger);
            }
        }

        internal Visualization ActivePlotReference
        {
            get 
            {
                var plot = this.activePlot.Value;
                if (plot == null)
                {
                    return null;
                }
                return plot.As<Visualization>();
            }
            // Stored as the underlying Visual so the cross-reference and undo work on the document
            // node.
            set { this.activePlot.Value = (value != null) ? value.Visual : null; }
        }

        internal DetailsOnDemandTablePlot ActiveTablePlot
        {
            get { return this.ActivePlotReference as DetailsOnDemandTablePlot; }
        }

        /// <summary>
        /// Without an ambient page monitor the panel is treated as not on the active page.
        /// </summary>
        private bool IsOnActivePage()
        {
            // check if current page is the active page
            IPropertyMonitor<Page> activePageMon = GetAmbientProperty<Page>(VisualsAmbientPropertyNames.AmbientPage);
            if (activePageMon == null)
            {
                return false;
            }

            return activePageMon.PropertyValue == this.Context.GetAncestor<Page>();
        }

        /// <summary>
        /// Panels on inactive pages are skipped so that only the visible page follows marking
        /// changes.
        /// </summary>
        private void UpdateActiveTable()
        {
            if (!IsOnActivePage())
            {
                return;
            }

            IPropertyMonitor<DataTable> dataTableMon = GetAmbientProperty<DataTable>(VisualsAmbientPropertyNames.AmbientDataTable);
            // Only reached on the active page, where the ambient data table and marking monitors
            // are expected to exist.
            if (dataTableMon == null)
            {
                throw new InvalidOperationException("Supposed to find the IPropertyMonitor<DataTable> \"VisualsAmbientPropertyNames.AmbientDataTable\".");
            }

            IPropertyMonitor<DataMarkingSelection> markingMon = GetAmbientProperty<DataMarkingSelection>(VisualsAmbientPropertyNames.AmbientMarking);
            if (markingMon == null)
            {
                throw new InvalidOperationException("Supposed to find the IPropertyMonitor<DataSelection> \"VisualsAmbientPropertyNames.AmbientMarking\".");
            }

            DataTable dataTable = dataTableMon.PropertyValue;
            DataMarkingSelection markSel = markingMon.PropertyValue;
            var doDCollection = this.Context.GetService<DetailsOnDemandPlotCollection>();

            if (doDCollection != null && dataTable != null && markSel != null)
            {
                //query from which table and what current mark should a visualization reference
                Visual newActivePlot = doDCollection.Lookup(dataTable, markSel);
                // No match leaves the previous active plot in place rather than clearing it.
                if (newActivePlot != null)
                {
                    //set the visualization, it wil trigger the property trigger
                    this.ActivePlotReference = newActivePlot.As<Visualization>();
                }
            }
        }

        /// <summary>
        /// Deserialization constructor; it must read the same property that GetObjectData writes.
        /// </summary>
        private DetailsOnDemandPanel(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            base.DeserializeProperty(info, context, PropertyNames.ActivePlotReference, out this.activePlot);
            InitRuntimeProperties();
        }

        /// <summary>
        /// Gets the object data for serialization.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            base.SerializeProperty(info, context, this.activePlot);
        }
    }
}
