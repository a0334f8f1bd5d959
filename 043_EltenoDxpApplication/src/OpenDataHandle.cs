using System;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application
{
    /// <summary>
    /// Handle for opening data. 
    /// Used by DataManager to share common code between different API's and GUI actions for opening data.
    /// </summary>
    internal sealed class OpenDataHandle : IOpenDataHandle
    {
        /// <summary>
        /// The application whose Document is either created or extended by this handle.
        /// </summary>
        private readonly AnalysisApplication application;

        /// <summary>
        /// Either the partial-document transaction for a new document or an aggregated transaction
        /// on the existing one; it is always rolled back or committed, then disposed, in Dispose.
        /// </summary>
        private readonly AggregatedTransactionHandle handle;

        private readonly bool newDocument;

        private readonly Visualization activeVisualizationBefore;

        private bool isCommitted;

        /// <summary>Create an OpenDataHandle which either opens a new document, or adds data to the existing document.</summary>
        public OpenDataHandle(AnalysisApplication application)
        {
            this.application = application;
            // With no open document, an empty partial document is created and auto-configured;
            // otherwise the changes join one aggregated transaction on the current document.
            if (this.application.Document == null)
            {
                DocumentOpenSettings settings = new DocumentOpenSettings { AutoConfigure = true };
                this.handle = this.application.CreateEmptyPartialDocument(settings);
                this.newDocument = true;
            }
            else
            {
                this.handle = this.application.Document.Transactions.BeginAggregatedTransaction();
                this.newDocument = false;
            }

            // Captured after the transaction starts so Dispose can tell whether the open operation
            // changed the active visualization.
            this.activeVisualizationBefore = this.application.Document.ActiveVisualization;
            this.isCommitted = false;
        }

        public Document Document
        {
            get { return this.application.Document; }
        }

        public DataManager DataManager
        {
            get { return this.Document.Data; }
        }

        public bool NewDocument
        {
            get { return this.newDocument; }
        }

        /// <summary>
        /// Called when a data manager has performed all operations.
        /// If this method is not called when the handle is disposed, the operations are rolled back instead.
        /// </summary>
        public void Commit()
        {
            this.isCommitted = true;
        }

        /// <summary>
        /// Rolls back unless Commit was called. A committed handle with zero tables is still rolled
        /// back and then throws, unless the feature toggle allows zero tables.
        /// </summary>
        public void Dispose()
        {
            if (!this.isCommitted)
            {
                this.handle.Rollback();
                this.handle.Dispose();
                return;
            }

            if (!FeatureToggles.AllowZeroDataTables && this.application.Document.Data.Tables.Count == 0)
            {
                this.handle.Rollback();
                this.handle.Dispose();
                throw ExceptionHelper.InvalidOperation("The document must have at least one table.");
            }

            // The title and dirty flag are set before the commit so they are part of the same
            // transaction.
            if (this.newDocument)
            {
                DataTable defaultTable = this.application.Document.Data.Tables.DefaultTableReference;
                // With no default table the title becomes an empty string.
                this.application.DocumentManager.Title = (defaultTable == null) ? String.Empty : defaultTable.Name;
                this.application.DocumentManager.SetDirty();
            }

            this.handle.Commit();
            this.handle.Dispose();

            // Runs after the transaction is committed and disposed, so auto-configuration is not
            // part of the rolled-back scope. It only runs when the open operation produced a
            // different active visualization.
            var visualization = this.application.Document.ActiveVisualization;
            if (visualization != null && !ReferenceEquals(visualization, this.activeVisualizationBefore))
            {
                visualization.AutoConfigureWithProgress();
            }
        }
    }
}
