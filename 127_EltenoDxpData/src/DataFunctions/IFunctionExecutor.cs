using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Import;
using System.Runtime.CompilerServices;

namespace Elteno.Dxp.Data.DataFunctions
{
    /// <summary>
    /// Each executor covers one execution back end; the name handling and the IsCustom flag both
    /// feed into how its functions are run.
    /// </summary>
    internal interface IFunctionExecutor
    {
        /// <summary>
        /// Should this function definition keep its hard-to-resolve names or should
        /// they be escaped to work better on the infrastructure side?
        /// </summary>
        /// <remarks>
        /// The escaped version is needed when the executor is the interface to some infrastructure that
        /// has restrictions on allowed characters and where it's impossible to use hard-to-resolve
        /// names after passing them through the interface with those restrictions.
        /// 
        /// There are a bunch of these, coming from various systems and writing their matching name escaping functions
        /// where developers can relatively easily use the editors provided by Elteno.Dxp.Framework itself would
        /// be a bit tough to maintain and extend - the executors know both their own escaping functions and the
        /// information needed here, keeping information nearer what it belongs to. It also fits better into the
        /// current API level.
        /// </remarks>
        DataFunctionNameHandling NameHandling { get; }

        /// <summary>
        /// Is the function executor executing custom code, such as embedded script text, making the results
        /// in need of certification/manual execution.
        /// </summary>
        bool IsCustom { get; }

        /// <summary>
        /// Executes the data function.
        /// </summary>
        /// <param name="invocation">Information about the function to execute.</param>
        /// <exception cref="TimeoutException">If execution takes longer than the timeout,
        /// which can be set via <see cref="DataFunctionsService.Timeout"/></exception>
        /// <exception cref="DataFunctionException">If the execution failed with an error</exception>
        /// <exception cref="AggregateException">If execution fails due to more than one parameter being invalid.
        /// Each inner exception is represented as a <see cref="ParameterValidationException"/>
        /// </exception>
        IEnumerable<Framework.ApplicationModel.PromptRequest> ExecuteFunction(DataFunctionInvocation invocation);

        /// <summary>
        /// Get the prompt requests that has to be completed before use.
        /// </summary>
        /// <param name="functionDefinition">Function definition in question, typically not the one
        /// executed.</param>
        IEnumerable<Framework.ApplicationModel.PromptRequest> GetPromptRequests(ImportContext importContext, DataFunctionDefinition functionDefinition);

        /// <summary>
        /// Determines whether or not the executor service is available
        /// for communication at the given moment.
        /// </summary>
        /// <param name="serviceProvider">A service provider that can optionally be used
        /// to retrieve information needed to determine if execution is possible.</param>
        /// <returns>True if the executor service is available for communication, false if
        /// attempts at communication will fail.</returns>
        bool IsEnabled(IServiceProvider serviceProvider);
    }

    /// <summary>
    /// For those function executors whose function definitions can hold sets of external producer references.
    /// </summary>
    /// <remarks>
    /// Important for those functions with backend services - but who can also technically exist without being
    /// a backend service. They can know if they themselves refer to external producers when executed, but only
    /// when the external producers of the document has been resolved against them aren't. So, for tracking
    /// references (the obect which holds remnant information about external producers when it is saved, deleted
    /// when they are resolved so that Elteno can match items dependent on them with the correct external
    /// producer) they need to get into this and tell the reference holder what they have resolved to.
    /// </remarks>
    internal interface IHasExternalProducerReference
    {
        /// <summary>
        /// Called once the producer is resolved, so the stored reference can be replaced by the
        /// live producer.
        /// </summary>
        void SetProducerReference(Elteno.Dxp.Data.Producers.ExternalColumnProducer producer);
        /// <summary>
        /// Holds the reference state left over from saving, which resolution then clears.
        /// </summary>
        Data.NameMappers.ExternalProducerReference ProducerReference { get; }
    }
}
