/*
 * Implements IDataUserActions for a web analysis by forwarding calls to a child
 * DataUserActionsWebView that is rebuilt whenever the application's document changes. The
 * constructor subscribes to the document-changed and document-closing events and builds the first
 * child at once. Each rebuild tears down, removes and disposes the previous child. It then creates
 * a new one from the view-specific factory, using the document's data manager and the add-data
 * engine, and sends that child's initialization scripts. While no document is open the child field
 * is null, so the forwarding members depend on an open document. Dispose removes both handlers and
 * releases the child.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.FormattingControl;
using Elteno.Dxp.Data.SortOrderDialog;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Data
{
    /// <summary>
    /// DataUserActions API on web analyses.
    /// </summary>
    [Internal.DoNotUseOutsideAssembly]
    internal sealed class DataUserActions : NonDocumentWebView, IDataUserActions
    {
       
        private readonly IWebAnalysis webAnalysis;
        private readonly IAnalysisWebView implSpecificView;
        /// <summary>
        /// Current child for the open document. It is null when no document is open, after the
        /// document closes, and after disposal.
        /// </summary>
        private DataUserActionsWebView dataUserActionsImpl;
        /// <summary>
        /// Handed to every child created in OnDocumentChanged, so all documents share this one
        /// engine instance.
        /// </summary>
        private readonly AddDataEngine addDataEngine;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="webAnalysis">Model web analysis.</param>
        /// <param name="implSpecificView">Model web view.</param>
        /// <param name="addDataEngine">Model data engine.</param>
        public DataUserActions(IWebAnalysis webAnalysis, IAnalysisWebView implSpecificView, AddDataEngine addDataEngine ): base(webAnalysis)
        {
            this.webAnalysis = webAnalysis;
            this.implSpecificView = implSpecificView;
            this.addDataEngine = addDataEngine;

            // Both handlers are removed again in Dispose.
            AnalysisApplication.DocumentChangedViewAware += AnalysisApplicationDocumentChanged;
            AnalysisApplication.DocumentClosing += AnalysisApplicationDocumentClosing;

            // Builds a child for any document that is already open when this object is
            // constructed.
            OnDocumentChanged();
        }

        /// <summary>
        /// Read through webAnalysis on each access rather than cached in a field.
        /// </summary>
        private AnalysisApplication AnalysisApplication
        {
            get { return webAnalysis.AnalysisApplication; }
        }

        void IDataUserActions.AddCalculatedColumn()
        {
            dataUserActionsImpl.AddCalculatedColumn();
        }

        void IDataUserActions.AddHierarchy()
        {
            dataUserActionsImpl.AddHierarchy();
        }

        void IDataUserActions.AddHierarchy(DataTable dataTable, string[] hierarchyParts)
        {
            dataUserActionsImpl.AddHierarchy(dataTable, hierarchyParts);
        }

        void IDataUserActions.EditHierarchy(DataColumn hierarchyColumn)
        {
            dataUserActionsImpl.EditHierarchy(hierarchyColumn);
        }

        void IDataUserActions.AddDataProperty(DataPropertyClass propertyClass)
        {
            dataUserActionsImpl.AddDataProperty(propertyClass);
        }

        void IDataUserActions.EditDataProperty(DataProperty property, DataPropertyClass propertyClass)
        {
            dataUserActionsImpl.EditDataProperty(property, propertyClass);
        }

        void IDataUserActions.AddCalculatedColumn(DataTable table)
        {
            dataUserActionsImpl.AddCalculatedColumn(table);
        }

        void IDataUserActions.DeleteColumns(IList<DataColumn> columns)
        {
            dataUserActionsImpl.DeleteColumns(columns);
        }

        void IDataUserActions.SetSortOrder(DataColumn column, SortChoice? initialSortChoice, Action onClose)
        {
            dataUserActionsImpl.SetSortOrder(column, initialSortChoice, onClose);
        }

        void Dxp.Web.IDataUserActions.EditDisplayValuesSettings(DataColumn column)
        {
            dataUserActionsImpl.EditDisplayValuesSettings(column);
        }

        void IDataUserActions.EditColumnFormattingSettings(DataColumn column, FormatterKey? initialFormatterType, Action onClose)
        {
            dataUserActionsImpl.EditColumnFormattingSettings(column, initialFormatterType, onClose);
        }

        /// <summary>
        /// Called statically on DataUserActionsWebView, so unlike the other members it does not use
        /// the current child.
        /// </summary>
        void IDataUserActions.UnhideColumn(DataColumn column)
        {
            DataUserActionsWebView.UnhideColumn(column);
        }

        void IDataUserActions.ShowFxTuningPopout(DataFunction dataFunction, Rectangle anchor)
        {
            dataUserActionsImpl.ShowFxTuningPopout(dataFunction, anchor);
        }

        void IDataUserActions.EditDataFunctionInputs(DataFunction dataFunction)
        {
            dataUserActionsImpl.EditDataFunctionInputs(dataFunction);
        }

        void IDataUserActions.EditDataFunctionOutput(DataFunction dataFunction, OutputParameter outputParameter)
        {
            dataUserActionsImpl.EditDataFunctionOutput(dataFunction, outputParameter);
        }

        void IDataUserActions.ShowInformationFlow(ColumnOrigin origin)
        {
            dataUserActionsImpl.ShowInformationFlow(origin);
        }

        void IDataUserActions.SelectPrimaryKey(DataTable dataTable)
        {
            dataUserActionsImpl.SelectPrimaryKey(dataTable);
        }

        void IDataUserActions.ReloadAllData(IEnumerable<DataTable> dataTables)
        {
            dataUserActionsImpl.ReloadAllData(dataTables);
        }

        void IDataUserActions.ReloadLinkedData(IEnumerable<DataTable> dataTables)
        {
            dataUserActionsImpl.ReloadLinkedData(dataTables);
        }

        /// <summary>
        /// Sends no script of its own; the child's initialization scripts are sent from
        /// OnDocumentChanged instead.
        /// </summary>
        protected override void InitializeCore(StringBuilder scriptBuilder)
        {
            
        }

        /// <summary>
        /// Handles no page commands itself.
        /// </summary>
        protected override void InvokeModifyCore(string method, string args)
        {
           
        }

        private void AnalysisApplicationDocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            OnDocumentChanged();
        }

        private void OnDocumentChanged()
        {
            // The old child is released before a new one is made, so at most one child is attached
            // at a time. If the new document is null, the method returns with the field left null.
            DisposeDataUserActionsImpl();
            var document = AnalysisApplication.Document;
            if (document == null) return;

            // AddChild returns the child it registers, so the field and the registered child are
            // the same instance.
            dataUserActionsImpl = AddChild(implSpecificView.CreateDataUserActionsImpl(document.Data, addDataEngine));

            Update(dataUserActionsImpl.GetInitializationScripts());
        }

        private void AnalysisApplicationDocumentClosing(object sender, ClosingEventArgs<Document> e)
        {
            // Disposal is queued as a close action rather than done inside the event handler.
            e.AddCloseAction(DisposeDataUserActionsImpl);
        }

        private void DisposeDataUserActionsImpl()
        {
            // The null check makes repeated calls harmless, for example a close action followed by
            // Dispose.
            if (dataUserActionsImpl == null) return;

            // Order is TearDown, RemoveChild, Dispose, then clearing the field, so nothing can
            // reach a disposed child through this object.
            dataUserActionsImpl.TearDown();
            RemoveChild(dataUserActionsImpl);
            dataUserActionsImpl.Dispose();
            dataUserActionsImpl = null;
        }

        protected override void Dispose(bool disposing)
        {
            // Handlers are removed and the child released only on explicit disposal, not from a
            // finalizer path.
            if (disposing)
            {
                AnalysisApplication.DocumentChangedViewAware -= AnalysisApplicationDocumentChanged;
                AnalysisApplication.DocumentClosing -= AnalysisApplicationDocumentClosing;

                DisposeDataUserActionsImpl();
                
            }
            base.Dispose(disposing);
        }
    }
}
