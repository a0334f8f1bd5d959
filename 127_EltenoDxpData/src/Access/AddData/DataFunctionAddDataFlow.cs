/*
 * Adds a data function to the document as a one-step flow: a license check, then one input step
 * that creates the function, shows its prompt requests and a configuration prompt, and remembers
 * the chosen update behavior. Commit then either runs the function directly, when its definition
 * has no output parameters, or yields one input per output parameter. All of those inputs share
 * one remover. The step's EnumerateModels must be enumerated to the end before Commit, because the
 * function is read through a handle that is set only as the last action there.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.DataRecommendations;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.AddData {
    /// <summary>
    /// The library entry or file path given at construction is used only for the recent-items entry
    /// written by AddMruEntries.
    /// </summary>
    internal sealed class DataFunctionAddDataFlow : AddDataFlow {
        private readonly DataFunctionDefinition definition;
        private readonly LibraryEntry           libraryEntry;
        private readonly DataFunctionActionLogContext logContext;
        /// <summary>
        /// Each constructor sets exactly one of libraryEntry and filePath and leaves the other
        /// null.
        /// </summary>
        private readonly string                 filePath;

        public DataFunctionAddDataFlow(DataFunctionDefinition dataFunctionDefinition, LibraryEntry libraryEntry, DataFunctionActionLogContext logContext) {
            definition       = dataFunctionDefinition;
            this.libraryEntry = libraryEntry;
            this.logContext = logContext;
        }

        public DataFunctionAddDataFlow(DataFunctionDefinition dataFunctionDefinition, string filePath, DataFunctionActionLogContext logContext) {
            definition       = dataFunctionDefinition;
            this.filePath = filePath;
            this.logContext = logContext;
        }

        protected override IEnumerable<AddDataStep> StartCore() {
            // StartCore is an iterator, so this license check runs only when the caller starts
            // enumerating the steps, not when StartCore is called.
            ValidateHasLicenses(LicensedFeatures.ExecuteDataFunctions);
            yield return new DataFunctionInputStep(definition, logContext);
        }

        public override IEnumerable<AddDataInput> Commit(AddDataStep lastStep) {
            // The cast throws InvalidCastException if the flow ended on any other kind of step.
            var             step = (DataFunctionInputStep)lastStep;
            DataFunction function = step.DataFunction;
            // Functions without output parameters don't need to be added to the data manager
            if (function.DataFunctionDefinition.OutputParameters.Count == 0) {
                SetExpectsNoInputs();
                // The behavior is stored without triggering a run, so the explicit Execute call
                // below performs the only run here, using this flow's log context.
                function.SetUpdateBehaviorWithoutExecution(step.UpdateAutomatically ? DataFunctionUpdateBehavior.Automatic : DataFunctionUpdateBehavior.Manual);
                function.Execute(logContext);
            } else {
                // Commit is an iterator, so neither branch, including the Execute call above, runs
                // until the caller enumerates the result.
                foreach (AddDataInput input in CreateInputs(function, DataManager, step.UpdateAutomatically, logContext)) {
                    yield return input;
                }
            }
        }

        /// <summary>
        /// Runs the function through the loader, which gives one loading view per output parameter,
        /// and wraps each view in an input. For example, a definition with two outputs yields two
        /// inputs that share the same reference-counted remover and both pass true for replacing an
        /// existing table.
        /// </summary>
        internal static IEnumerable<AddDataInput> CreateInputs(DataFunction dataFunction, DataManager dataManager, bool updateAutomatically, DataFunctionActionLogContext logContext) {
            ImmutableDictionary<OutputParameter, DataFunctionOutputLoadingView> loadingViews = DataFunctionLoader.CreateLoadingViewsAndExecuteFunction(dataFunction);
            ReferenceCounted<DisposableAction> dataFunctionRemover = DataFunctionAddDataInput.CreateDataFunctionRemover(dataManager, dataFunction, logContext);
            var overrideReplaceExistingDataTable = true;
            foreach (OutputParameter output in dataFunction.DataFunctionDefinition.OutputParameters) {
                // The dictionary indexer throws KeyNotFoundException if the loader returned no
                // view for an output.
                var loadingView = loadingViews[output];
                yield return DataFunctionAddDataInput.CreateFromDataFunction(output.DisplayName, loadingView.DisplayName, dataFunction, updateAutomatically, loadingView, output, dataManager, dataFunctionRemover, overrideReplaceExistingDataTable, logContext);
            }
        }

        /// <summary>
        /// A library entry takes precedence over a file path. When both are null, nothing is
        /// recorded.
        /// </summary>
        protected override void AddMruEntries(MRUListService mruListService) {
            if (libraryEntry != null) {
                mruListService.AddLibraryEntry(libraryEntry);
            } else if (filePath != null) {
                mruListService.AddFilePath(filePath);
            }
        }

        private sealed class DataFunctionInputStep : AddDataStep {

            private readonly DataFunctionDefinition functionDefinition;
            private readonly DataFunctionActionLogContext logContext;
            /// <summary>
            /// Null until EnumerateModels has finished, so reading DataFunction earlier throws
            /// NullReferenceException.
            /// </summary>
            private DocumentNodeHandle<DataFunction> dataFunctionHandle;
            private bool          updateAutomatically;

            public DataFunctionInputStep(DataFunctionDefinition dataFunctionDefinition, DataFunctionActionLogContext logContext) {
                functionDefinition = dataFunctionDefinition;
                this.logContext = logContext;
                dataFunctionHandle = null;
                updateAutomatically = false;
            }

            public DataFunction DataFunction {
                get { return dataFunctionHandle.Node; }
            }

            public bool UpdateAutomatically {
                get { return updateAutomatically; }
            }

            public override void Init(AddDataStep previousStep) {
            }

            public override IEnumerable<PromptRequest> EnumerateModels(DataManager dataManager, AddDataFlowContext context) {
                // Each enumeration adds another new function to the data manager, so enumerating
                // again creates a second function.
                DataFunction dataFunction = dataManager.DataFunctions.AddNew(functionDefinition.DisplayName, functionDefinition, logContext);
                updateAutomatically = false;

                foreach (var promptRequest in GetPromptRequests(dataFunction)) {
                    yield return promptRequest;
                }

                // The second argument is true only when the data manager has no tables. The third
                // is true when every table is external, which also holds when there are none,
                // because All returns true on an empty sequence.
                var promptModel = DataFunctionInputPromptModel.CreateForFullConfiguration(dataFunction, dataManager.Tables.Count == 0, dataManager.Tables.All(t => t.IsExternal), logContext);
                yield return new PromptRequest(promptModel);
                // This line runs only after the caller resumes the iterator, that is, after the
                // prompt has been handled.
                updateAutomatically = promptModel.UpdateAutomatically;
                // The handle is set last. If enumeration stops at the prompt, the handle stays
                // null.
                dataFunctionHandle = new DocumentNodeHandle<DataFunction>(dataFunction);
            }

            /// <summary>
            /// Gets the prompt requests for a data function. Throws <see cref="ImportException"/> on errors.
            /// </summary>
            private static IEnumerable<PromptRequest> GetPromptRequests(DataFunction dataFunction) {
                // A DataFunctionExecutorException is turned into an ImportException that carries
                // the executor exception's inner exception, not the executor exception itself.
                var promptRequests = dataFunction.GetPromptRequests().EnumerateWithExceptionHandling((DataFunctionExecutorException ex) =>  {
                    throw new ImportException("Unable to get prompt requests.", ex.InnerException);
                });
                // Because this is an iterator, the exception wrapping only takes effect as the
                // caller pulls each request.
                foreach (var promptRequest in promptRequests) {
                    yield return promptRequest;
                }
            }
        }
    }
}
