/*
 * Builds the add-data inputs for editing one output of a data function, with no interactive steps.
 * The function is switched to manual updating and then executed to get a loading view for each
 * output. The edited output gets a full input, and every other output gets one that only updates.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.DataRecommendations;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.AddData
{
	internal sealed class EditDataFunctionOutputFlow : AddDataFlow
	{
		private readonly DataFunction dataFunction;
		private readonly OutputParameter outputParameter;
		private readonly DataFunctionActionLogContext logContext;

		public EditDataFunctionOutputFlow(DataFunction dataFunction, OutputParameter outputParameter, DataFunctionActionLogContext logContext)
		{
			this.dataFunction = dataFunction;
			this.outputParameter = outputParameter;
			this.logContext = logContext;
		}

		protected override IEnumerable<AddDataStep> StartCore()
		{
			yield break;
		}

		public override IEnumerable<AddDataInput> Commit(AddDataStep lastStep)
		{
			foreach (var addDataInput in CreateInputs(DataManager, dataFunction, outputParameter, logContext))
			{
				yield return addDataInput;
			}
		}

		/// <summary>
		/// This runs as an iterator, so the behaviour change and the execution happen only once
		/// enumeration starts. The update behaviour is read before Manual is forced, so each input
		/// still learns whether the function was automatic: Automatic passes true and Manual passes
		/// false. Every input gets its own reference-counted no-op disposable.
		/// </summary>
		public static IEnumerable<DataFunctionAddDataInput> CreateInputs(DataManager dataManager, DataFunction dataFunction, OutputParameter outputParameterToEdit, DataFunctionActionLogContext logContext)
		{
			var originalUpdateBehavior = dataFunction.UpdateBehavior;
			dataFunction.SetUpdateBehaviorWithoutExecution(DataFunctionUpdateBehavior.Manual);
			var loadingViews = DataFunctionLoader.CreateLoadingViewsAndExecuteFunction(dataFunction);
			foreach (var pair in loadingViews)
			{
				if (pair.Key == outputParameterToEdit)
				{
					yield return DataFunctionAddDataInput.CreateFromDataFunction(outputParameterToEdit.DisplayName, pair.Value.DisplayName, dataFunction,
						originalUpdateBehavior == DataFunctionUpdateBehavior.Automatic, pair.Value,
						pair.Key, dataManager,
						new ReferenceCounted<DisposableAction>(new DisposableAction(() => { })),
						true, logContext);
				}
				else
				{
					yield return DataFunctionAddDataInput.CreateForUpdatingOnly(dataFunction,
						originalUpdateBehavior == DataFunctionUpdateBehavior.Automatic, pair.Value,
						pair.Key, dataManager, new ReferenceCounted<DisposableAction>(new DisposableAction(() => { })), logContext);
				}
			}
		}
	}
}
