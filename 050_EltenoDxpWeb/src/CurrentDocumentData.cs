/*
 * Keeps data derived from the application's current document up to date and raises
 * DataInDocumentUpdated after each refresh. The constructor, when a document is open, and every
 * DocumentChanged event call the subclass's OnChangedCore. Then a thread-safe handler built from
 * the subclass's trigger is registered on the document, so edits that match the trigger refresh
 * the data again.
 */
using System;
using Elteno.Dxp.Application;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web {
	internal abstract class CurrentDocumentData : IDisposable {

		private ExternalEventManager eventManager = new ExternalEventManager();

		protected CurrentDocumentData(AnalysisApplication analysisApplication) {
			this.AnalysisApplication = analysisApplication;
			analysisApplication.DocumentChanged += DocumentChanged;
			// With no document open, no refresh runs here and the data keeps the subclass's
			// initial value until DocumentChanged fires.
			if (analysisApplication.Document != null) {
				OnChanged();
				RegisterOnChangeHandler();
			}
		}

		public event EventHandler DataInDocumentUpdated;

		protected AnalysisApplication AnalysisApplication {
			get;
		}

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected abstract Trigger CreateTrigger(Document analysisDocument);
		protected abstract void OnChangedCore();

		protected virtual void Dispose(bool disposing) {
			if (disposing) {
				AnalysisApplication.DocumentChanged -= DocumentChanged;
				eventManager?.Dispose();
			}
		}

		private void OnChanged() {
			OnChangedCore();
			DataInDocumentUpdated?.Invoke(this, EventArgs.Empty);
		}

		private void DocumentChanged(object sender, DocumentChangedEventArgs args) {
			UpdateCurrentDocument();
		}

		private void UpdateCurrentDocument() {
			OnChanged();
			// Handlers on the previous document are dropped before any are added, so edits to the
			// old document stop triggering refreshes.
			eventManager.Dispose();
			if (AnalysisApplication.Document != null) {
				eventManager = new ExternalEventManager();
				RegisterOnChangeHandler();
			}
		}

		private void RegisterOnChangeHandler() {
			eventManager.AddThreadSafeEventHandler(AnalysisApplication.Document, OnChanged, CreateTrigger(AnalysisApplication.Document));
		}
	}
}
