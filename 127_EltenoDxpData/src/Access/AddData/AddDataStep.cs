/*
 * One page of an add-data wizard. AddDataFlow calls Complete when leaving a step and Init on the
 * next one, and EnumerateModels yields that step's prompts.
 */
using System.Collections.Generic;
using Elteno.Dxp.Framework.ApplicationModel;

namespace Elteno.Dxp.Data.Access.AddData
{
	internal abstract class AddDataStep
	{
		public object SingleViewModel => GetSingleViewModelCore();

		public abstract IEnumerable<PromptRequest> EnumerateModels(DataManager dataManager, AddDataFlowContext context);
		public abstract void Init(AddDataStep previousStep);

		public virtual void Complete()
		{
		}

		protected virtual object GetSingleViewModelCore()
		{
			return null;
		}
	}
}
