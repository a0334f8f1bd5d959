/*
 * Runs data functions by finding the executor registered for a definition's service type and
 * streaming the prompt requests that executor yields. Execute drives that stream and answers each
 * prompt on the application thread before the executor is advanced again. The internal
 * ExecuteFunction and GetPromptRequests are iterators, so the disable hook, the trust check and
 * the executor lookup only run when enumeration starts. Any exception from starting or advancing
 * an executor's enumeration reaches callers wrapped in DataFunctionExecutorException.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.DataFunctions.Executors;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.OnDemand;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataFunctions
{
	/// <summary>
	/// Support for executing data functions. Execution of data functions are performed in background worker
	/// thread to make the UI responsive and being able to cancel the execution. When setting up a call to a data 
	/// function the call will be in-progress until the data function call has been completed. All calls to 
	/// data functions are serialized in each application.
	/// </summary>
	[ApiVersion("3.1.0")]
	public sealed class DataFunctionExecutorService
	{
		//Hook for unit test
		internal static bool GlobalDataFunctionDisable { get; set; }

		private readonly FunctionExecutorRegistry registry;

		internal DataFunctionExecutorService(FunctionExecutorRegistry registry)
		{
			Robustness.ValidateArgumentNotNull("registry", registry);
			this.registry = registry;
		}

		/// <summary>
		/// Execute a data function
		/// </summary>
		[ApiVersion("3.1.0")]
		public void Execute(DataFunctionInvocation invocation)
		{
			PromptService promptService = invocation.ImportContext.PromptService;
			ApplicationThread applicationThread = invocation.ImportContext.GetServiceInternal<ApplicationThread>();

			// Each request gets its PromptResult before the loop advances the enumerator, so the
			// executor can read the answer when it resumes.
			foreach (var promptRequest in ExecuteFunction(invocation))
			{
				// When prompting is not allowed, execution stops with PromptCanceledException, and
				// foreach disposes the executor's enumerator.
				if (!promptService.IsPromptingAllowed)
					throw new PromptCanceledException();

				applicationThread.Invoke(new ApplicationInvocation(() => { promptRequest.PromptResult = promptService.Prompt(promptRequest.PromptModel); }));
			}
		}

		internal IEnumerable<PromptRequest> ExecuteFunction(DataFunctionInvocation invocation)
		{
			return ExecuteFunction(invocation, null);
		}

		internal IEnumerable<PromptRequest> ExecuteFunction(DataFunctionInvocation invocation, Dictionary<OutputParameter, PendingViewRequestsManager> pendingViewRequestsManagers)
		{
			if (GlobalDataFunctionDisable)
				throw new DataFunctionExecutorException("Not allowed to run data functions.");

			DataFunctionDefinition functionDefinition = invocation.DataFunctionDefinition;

			// Only definitions that require trust are checked, and approval is accepted in place
			// of trust.
			if (functionDefinition.RequiresTrustToExecute && !functionDefinition.IsApprovedOrTrusted())
				throw DataFunctionExecutionError.CreateDataFunctionNotTrustedException(invocation);

			IFunctionExecutor scriptEngine = GetFunctionExecutor(functionDefinition.ServiceType);

			IEnumerator<PromptRequest> promptRequestEnumerator;
			try
			{
				// The connector executor is called through its static overload so that it can also
				// receive a pending view requests manager.
				if (scriptEngine is ConnectorImportFunctionExecutor)
				{
					PendingViewRequestsManager pendingViewRequestsManager = null;
					if (pendingViewRequestsManagers != null)
					{
						// A supplied dictionary must hold exactly one entry, and only its value is
						// used.
						Robustness.Validate(pendingViewRequestsManagers.Count == 1, "Expected one pending view requests manager.");
						pendingViewRequestsManager = pendingViewRequestsManagers.First().Value;
					}
					promptRequestEnumerator = ConnectorImportFunctionExecutor.ExecuteFunction(invocation, pendingViewRequestsManager).GetEnumerator();
				}
				else
					promptRequestEnumerator = scriptEngine.ExecuteFunction(invocation).GetEnumerator();
			}
			catch (System.Exception ex)
			{
				throw new DataFunctionExecutorException(ex);
			}

			// Disposing here runs the executor's cleanup on normal completion, on a wrapped
			// failure, or when the caller stops enumerating early.
			using(promptRequestEnumerator)
			{
				while (true)
				{
					PromptRequest currentItem;
					// C# does not allow yield return inside a try that has a catch, so only
					// MoveNext and Current are wrapped and the item is yielded outside.
					try
					{
						if (!promptRequestEnumerator.MoveNext())
							break;

						currentItem = promptRequestEnumerator.Current;
					}
					catch (System.Exception ex)
					{
						throw new DataFunctionExecutorException(ex);
					}

					yield return currentItem;
				}
			}
		}

		/// <summary>
		/// Collects an executor's prompt requests without running the function and without the
		/// disable or trust checks, using the same wrapping as ExecuteFunction.
		/// </summary>
		internal IEnumerable<PromptRequest> GetPromptRequests(ImportContext importContext, DataFunctionDefinition functionDefinition)
		{
			IFunctionExecutor scriptEngine = GetFunctionExecutor(functionDefinition.ServiceType);

			IEnumerator<PromptRequest> promptRequestEnumerator;
			try
			{
				promptRequestEnumerator = scriptEngine.GetPromptRequests(importContext, functionDefinition).GetEnumerator();
			}
			catch (System.Exception ex)
			{
				throw new DataFunctionExecutorException(ex);
			}

			using(promptRequestEnumerator)
			{
				while (true)
				{
					PromptRequest currentItem;
					try
					{
						if (!promptRequestEnumerator.MoveNext())
							break;

						currentItem = promptRequestEnumerator.Current;
					}
					catch (System.Exception ex)
					{
						throw new DataFunctionExecutorException(ex);
					}

					yield return currentItem;
				}
			}
		}

		/// <summary>
		/// For an unregistered type this returns None instead of throwing.
		/// </summary>
		internal DataFunctionNameHandling GetNameHandlingSettings(TypeIdentifier typeIdentifier)
		{
			IFunctionExecutor provider;
			if (!registry.TryGetFunctionProvider(typeIdentifier, out provider))
				return DataFunctionNameHandling.None;

			return provider.NameHandling;
		}

		internal bool HasFunctionExecutor(TypeIdentifier type)
		{
			IFunctionExecutor dummy;
			return registry.TryGetFunctionProvider(type, out dummy);
		}

		/// <summary>
		/// Only an ArgumentException from the registry indexer is rewrapped, and any other
		/// exception propagates unchanged.
		/// </summary>
		internal IFunctionExecutor GetFunctionExecutor(TypeIdentifier type)
		{
			try
			{
				return registry[type];
			}
			catch (System.ArgumentException ex)
			{
				throw new DataFunctionExecutorException(ex);
			}
		}
	}
}
