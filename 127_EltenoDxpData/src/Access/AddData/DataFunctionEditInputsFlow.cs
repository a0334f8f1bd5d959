/*
 * Reconfigures a data function that already exists, reusing the function it is given instead of
 * creating one. The single step yields the function's prompt requests and then a configuration
 * prompt, and it records the chosen update behavior. Commit stores that behavior, executes the
 * function once with the log context, and yields no inputs.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.DataRecommendations;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.AddData {
    internal sealed class DataFunctionEditInputsFlow : AddDataFlow {

        private readonly DataFunction dataFunction;
        private readonly DataFunctionActionLogContext logContext;

        public DataFunctionEditInputsFlow(DataFunction dataFunction, DataFunctionActionLogContext logContext) {
            this.dataFunction = dataFunction;
            this.logContext = logContext;
        }

        protected override IEnumerable<AddDataStep> StartCore() {
            yield return new DataFunctionEditInputsStep(dataFunction, logContext);
        }

        /// <summary>
        /// The cast throws InvalidCastException if the last step is not this flow's step.
        /// </summary>
        public override IEnumerable<AddDataInput> Commit(AddDataStep lastStep) {
            var step = (DataFunctionEditInputsStep)lastStep;
            SetExpectsNoInputs();
            // The behavior is stored without a run, so the Execute call below is the run that
            // applies the new inputs.
            dataFunction.SetUpdateBehaviorWithoutExecution(step.UpdateAutomatically ? DataFunctionUpdateBehavior.Automatic : DataFunctionUpdateBehavior.Manual);
            dataFunction.Execute(logContext);
            // yield break makes Commit an iterator, so none of the statements above run until the
            // result is enumerated.
            yield break;
        }

        private sealed class DataFunctionEditInputsStep : AddDataStep {
            private readonly DataFunction dataFunction;
            private readonly DataFunctionActionLogContext logContext;
            /// <summary>
            /// Stays false unless EnumerateModels resumes after the prompt, in which case Commit
            /// sets Manual.
            /// </summary>
            private bool updateAutomatically;

            public DataFunctionEditInputsStep(DataFunction dataFunction, DataFunctionActionLogContext logContext) {
                this.dataFunction = dataFunction;
                this.logContext = logContext;
            }

            public bool UpdateAutomatically {
                get { return updateAutomatically; }
            }

            public override void Init(AddDataStep previousStep) {
            }

            public override IEnumerable<PromptRequest> EnumerateModels(DataManager dataManager, AddDataFlowContext context) {
                
                foreach (var promptRequest in GetPromptRequests(dataFunction)) {
                    yield return promptRequest;
                }

                // False is passed for the no-tables argument, even when the data manager is empty.
                var promptModel = DataFunctionInputPromptModel.CreateForFullConfiguration(dataFunction, false, dataManager.Tables.All(t => t.IsExternal), logContext);
                // The function is switched to Manual before the prompt is shown. If enumeration is
                // abandoned at the prompt, it stays Manual.
                dataFunction.SetUpdateBehaviorWithoutExecution(DataFunctionUpdateBehavior.Manual);
                yield return new PromptRequest(promptModel);
                // Read after the caller resumes, once the prompt has been answered.
                updateAutomatically = promptModel.UpdateAutomatically;
            }

            /// <summary>
            /// Gets the prompt requests for a data function. Throws <see cref="ImportException"/> on errors.
            /// </summary>
            private static IEnumerable<PromptRequest> GetPromptRequests(DataFunction dataFunction) {
                // An executor failure is rethrown as ImportException carrying the executor
                // exception's inner exception.
                var promptRequests = dataFunction.GetPromptRequests().EnumerateWithExceptionHandling((DataFunctionExecutorException ex) =>  {
                    throw new ImportException("Unable to get prompt requests.", ex.InnerException);
                });
                foreach (var promptRequest in promptRequests) {
                    yield return promptRequest;
                }
            }
        }
    }
}
