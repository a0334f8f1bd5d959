/*
 * Keeps one work dispatcher for each data function implementation in the document, covering both
 * on-demand data and ordinary data functions. The constructor syncs the dictionary with the
 * current collections, then subscribes so that a change to either collection's Items reruns the
 * same sync. The sync adds a wrapper for each new function and disposes and removes wrappers whose
 * function is gone. GetWorkDispatcher can also add a wrapper for a function not yet seen.
 * Disposing the manager disposes the event subscription and every wrapper's dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using Elteno.Dxp.Data.OnDemand;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Threading;

using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataFunctions {
    internal sealed class DataFunctionManager : IDisposable {
        private readonly DataManager dataManager;
        private ExternalEventManager externalEventManager;
        private bool disposed;
        /// <summary>
        /// Owns one WorkDispatcher created by the function itself and is the only thing that
        /// disposes it.
        /// </summary>
        private sealed class InternalDataFunctionManager : IDisposable {
            private bool disposed;
            private WorkDispatcher<DataFunctionImpl.DataFunctionWorkItem> workDispatcher;

            public InternalDataFunctionManager(DataFunctionImpl function) {
                this.disposed = false;
                this.workDispatcher = function.CreateWorkDispatcher();
            }

            public WorkDispatcher<DataFunctionImpl.DataFunctionWorkItem> WorkDispatcher {
                get {
                    return this.workDispatcher;
                }
            }

            public void Dispose() {
                this.Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// The flag is set whether or not disposal happened, so calls after the first do
            /// nothing.
            /// </summary>
            private void Dispose(bool disposing) {
                if (!this.disposed) {
                    if (disposing && this.workDispatcher != null) {
                        this.workDispatcher.Dispose();
                        this.workDispatcher = null;
                    }
                }
                this.disposed = true;
            }
        }
        /// <summary>
        /// Entries are added by OnFunctionsChange and GetWorkDispatcher, and removed only by
        /// OnFunctionsChange or by disposal.
        /// </summary>
        private IDictionary<DocumentNodeHandle<DataFunctionImpl>, InternalDataFunctionManager> functionManagers;

        public DataFunctionManager(DataManager dataManager) {
            this.dataManager = dataManager;
            this.functionManagers = new Dictionary<DocumentNodeHandle<DataFunctionImpl>, InternalDataFunctionManager>();
            // The dictionary must already exist here, because the sync reads and fills it. The
            // subscription comes after, so the first sync runs directly rather than through an
            // event.
            this.OnFunctionsChange();
            this.SetUpExternalEvents();
        }

        public WorkDispatcher<DataFunctionImpl.DataFunctionWorkItem> GetWorkDispatcher(DataFunctionImpl function) {
            // A function missing from both collections still gets a dispatcher here. Its entry is
            // disposed and removed at the next collection change that does not include it.
            DocumentNodeHandle<DataFunctionImpl> functionHandle = new DocumentNodeHandle<DataFunctionImpl>(function);
            if (!functionManagers.ContainsKey(functionHandle)) {
                functionManagers.Add(functionHandle, new InternalDataFunctionManager(function));
            }
            return functionManagers[functionHandle].WorkDispatcher;
        }

        public void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing) {
            if (!this.disposed) {
                if (disposing) {
                    if (this.externalEventManager != null) {
                        this.externalEventManager.Dispose();
                        this.externalEventManager = null;
                    }

                    if (this.functionManagers != null) {
                        foreach (InternalDataFunctionManager function in this.functionManagers.Values) {
                            if (function != null) {
                                function.Dispose();
                            }
                        }
                        // Every wrapper is disposed before the dictionary is dropped.
                        this.functionManagers = null;
                    }
                }
            }
            this.disposed = true;
        }

        /// <summary>
        /// One handler covers both triggers: a change to the Items of either DataOnDemand or
        /// DataFunctions reruns OnFunctionsChange.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        private void SetUpExternalEvents() {
            this.externalEventManager = new ExternalEventManager();
            this.externalEventManager.AddEventHandlerWithoutView(
                this.OnFunctionsChange,
                Trigger.CreatePropertyTrigger(this.dataManager.DataOnDemand, DataOnDemandCollection.PropertyNames.Items),
                Trigger.CreatePropertyTrigger(this.dataManager.DataFunctions, DataFunctionCollection.PropertyNames.Items)
            );
        }

        private void OnFunctionsChange() {
            HashSet<DocumentNodeHandle<DataFunctionImpl>> currentFunctions = new HashSet<DocumentNodeHandle<DataFunctionImpl>>();
            List<DataFunctionImpl> currentFunctionList = new List<DataFunctionImpl>();

            foreach (DataOnDemand odf in this.dataManager.DataOnDemand) {
                // The cast requires every on-demand implementation to be a DataFunctionImpl; any
                // other type throws InvalidCastException.
                currentFunctionList.Add((DataFunctionImpl)odf.Implementation);
            }

            foreach (DataFunction fx in this.dataManager.DataFunctions) {
                currentFunctionList.Add(fx.ImplementationFunction);
            }

            // The full set of current handles is built first, so the second pass can find stale
            // entries. For example, with wrappers for A and B and current functions A and C, C is
            // added here, and B is disposed and removed below.
            foreach (DataFunctionImpl df in currentFunctionList) {
                DocumentNodeHandle<DataFunctionImpl> dataFunction = new DocumentNodeHandle<DataFunctionImpl>(df);
                currentFunctions.Add(dataFunction);
                if (!functionManagers.ContainsKey(dataFunction)) {
                    functionManagers.Add(dataFunction, new InternalDataFunctionManager(df));
                }
            }

            // Loops over a copy of the keys because entries are removed inside the loop, which
            // would invalidate an enumerator over the dictionary itself.
            foreach (DocumentNodeHandle<DataFunctionImpl> functionHandle in new List<DocumentNodeHandle<DataFunctionImpl>>(functionManagers.Keys)) {
                if (!currentFunctions.Contains(functionHandle)) {
                    functionManagers[functionHandle].Dispose();
                    functionManagers.Remove(functionHandle);
                }
            }
        }
    }
}
