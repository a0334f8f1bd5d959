using System.Collections.Generic;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;

namespace Elteno.Dxp.Application.Extension
{
    /// <summary>
    /// Function executor that defines how user-provided Data Functions implemented by extensions are executed. Derive from this class to create your own Data Functions extension.
    /// </summary>
    [ApiVersion(ApiVersions.Version310)]
    [ApiExtendable]
    public abstract class CustomDataFunctionExecutor : IFunctionExecutor
    {
        /// <summary>
        /// Initializes a new instance of CustomDataFunctionExecutor.
        /// </summary>
        [ApiVersion(ApiVersions.Version310)]
        protected CustomDataFunctionExecutor() { }

        /// <summary>
        /// Gets the <see cref="T:Elteno.Dxp.Data.DataFunctions.DataFunctionNameHandling" /> value used when setting a display name for data function added to the Data Functions User Interface. Default is the Default value.
        /// </summary>
        DataFunctionNameHandling IFunctionExecutor.NameHandling 
        {
            // Exposed only through the interface; subclasses change it by overriding
            // GetNameHandlingCore.
            get { return GetNameHandlingCore(); }
        }

        /// <inheritdoc/>
        bool IFunctionExecutor.IsCustom 
        {
            get { return true;  }
        }

        IEnumerable<PromptRequest> IFunctionExecutor.ExecuteFunction(DataFunctionInvocation invocation)
        {
            // Counted once per invocation, before any step runs, even if the subclass later
            // throws.
            CorePerformanceCounters.Data.IncrementCustomDataFunctionExecutionCount();
            foreach(object step in ExecuteFunctionCore(invocation))
            {
                // Each object yielded by the subclass is wrapped as a prompt request and handed to
                // the caller.
                PromptRequest request = new PromptRequest(step);
                yield return request;
                // Runs only after the caller resumes the enumeration, so the validation sees
                // whatever input the prompt collected; a failure stops execution before the next
                // step.
                request.ValidateAndThrowExceptionIfNecessary();
            }
            // Reached only when the enumeration is read to the end; a caller that stops early
            // skips creating the column origins.
            invocation.CreateCustomDataFunctionExecutorColumnOrigins();
        }

        IEnumerable<PromptRequest> IFunctionExecutor.GetPromptRequests(ImportContext importContext, DataFunctionDefinition functionDefinition)
        {
            foreach (object step in GetPromptRequestsCore(importContext, functionDefinition))
            {
                PromptRequest request = new PromptRequest(step);
                yield return request;
                // Validated only after the caller resumes, so the check runs on the answered
                // prompt.
                request.ValidateAndThrowExceptionIfNecessary();
            }
        }

        /// <inheritdoc/>
        bool IFunctionExecutor.IsEnabled(System.IServiceProvider serviceProvider)
        {
            // Custom executors are always enabled; licensing is not checked here.
            return true;
        }

        /// <summary>
        /// Gets an enumeration of prompt requests which object that needs user input before being executed can override.
        /// </summary>
        /// <param name="importContext">The import context to use.</param>
        /// <param name="functionDefinition">The function definition to use.</param>
        /// <returns>An enumeration of function definition prompt requests.</returns>
        [ApiVersion(ApiVersions.Version320)]
        protected virtual IEnumerable<object> GetPromptRequestsCore(ImportContext importContext, DataFunctionDefinition functionDefinition)
        {
            // By default there are no prompts, so the function runs without asking the user for
            // input.
            yield break;
        }

        /// <summary>
        /// Specifies the <see cref="T:Elteno.Dxp.Data.DataFunctions.DataFunctionNameHandling" /> value used when setting a display name for data function added to the Data Functions User Interface.
        /// The default is the Default value. Override this method if you want other values.
        /// </summary>
        /// <returns>The name handling value for the implemented Data Functions.</returns>
        [ApiVersion(ApiVersions.Version320)]
        protected virtual DataFunctionNameHandling GetNameHandlingCore()
        {
            return DataFunctionNameHandling.EscapeNonAlphanumericCharacters;
        }

        /// <summary>
        /// Implement this method to define the action of the custom data function extensions.
        /// </summary>
        /// <remarks>
        /// Implementor is expected to call AddResult method when adding results.
        /// </remarks>
        /// <param name="invocation">The <see cref="DataFunctionInvocation"/> with input and output references.</param>
        /// <exception cref="ValidationFailedException">Thrown when validation fails.</exception>
        [ApiVersion(ApiVersions.Version310)]
        protected abstract IEnumerable<object> ExecuteFunctionCore(DataFunctionInvocation invocation);

    }
}
