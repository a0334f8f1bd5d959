/*
 * Executes an on-demand connector function by passing each input through as the output at the same
 * index. For each pair, it wraps the input row reader in a view result, using session and registry
 * services from the import context, and sets that as the output. Neither method yields any prompt
 * requests.
 */
using System.Collections.Generic;
using log4net;

using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataFunctions;

using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;

using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Import;

namespace Elteno.Dxp.Data.OnDemand
{
	[DoNotUseOutsideAssembly]
	internal sealed class ConnectorInDbFunctionExecutor : DataOnDemandFunctionExecutor
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(ConnectorInDbFunctionExecutor));
		
		/// <summary>
		/// This is an iterator, so the counter, the checks and every SetOutput call run only when
		/// the caller enumerates the result.
		/// </summary>
		public override IEnumerable<PromptRequest> ExecuteFunction(DataFunctionInvocation invocation)
		{
			CorePerformanceCounters.Data.IncrementOnDemandExecutionCount();

			var def = invocation.DataFunctionDefinition;
			// Input i feeds output i, so the counts must be equal; for example, 2 inputs and 3
			// outputs throw before any output is set.
			if (def.InputParameters.Count != def.OutputParameters.Count)
			{
				if (Log.IsDebugEnabled)
					Log.DebugFormat("Parameters do not match, got {0} input parameters and {1} output parameters.", def.InputParameters.Count, def.OutputParameters.Count);

				throw ExceptionHelper.InvalidOperation("Unexpected number of input and output parameters.");
			}

			for (var i = 0; i < def.InputParameters.Count; i++)
			{
				var componentParameter = def.InputParameters[i];
				var expectedParameter = def.OutputParameters[i];

				DataRowReader rowReader;
				// A missing input throws, but outputs already set for earlier indices stay set.
				if (!invocation.TryGetInput(componentParameter.Name, out rowReader))
				{
					if (Log.IsDebugEnabled)
						Log.DebugFormat("Required argument {0} is missing.", componentParameter.Name);
					throw ExceptionHelper.InvalidOperation("Required argument missing.");
				}

				var session = invocation.ImportContext.GetService<CxxSession>();
				var propertyRegistry = invocation.ImportContext.GetService<IDataPropertyRegistry>();
				var methodRegistry = invocation.ImportContext.GetService<GlobalMethodRegistry>();

				// The view is named after the input parameter, and its result properties come from
				// that parameter's settings.
				var result = CxxCreateViewResult.Create(rowReader, session, propertyRegistry, componentParameter.Name);

				var inputSettings = new InputParameterSettings(componentParameter);
				var resultProps = inputSettings.CreateResultProperties();

				// The reader owns the new view result and is given an empty disposable collection.
				invocation.SetOutput(expectedParameter.Name, CxxViewReader.CreateOwningReader(new CxxViewResult(result, resultProps, session, methodRegistry, false), new DisposableCollection()));
			}
			yield break;
		}

		public override IEnumerable<PromptRequest> GetPromptRequests(ImportContext importContext, 
			DataFunctionDefinition functionDefinition)
		{
			yield break;
		}
	}
}
