/*
 * Base for add-data steps whose prompt is a single view model: enumeration yields one prompt
 * request wrapping Model, and the same Model is returned as the single view model.
 */
using System.Collections.Generic;

using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.AddData
{
    internal abstract class ViewModelAddDataStep<T> : AddDataStep
    {
        protected T Model { get; set; }

        public sealed override IEnumerable<PromptRequest> EnumerateModels(Elteno.Dxp.Data.DataManager dataManager, AddDataFlowContext context)
        {
            // Because the iterator body runs lazily, this check happens only when enumeration
            // starts, not when the method is called.
            Elteno.Dxp.Internal.Utilities.Robustness.Validate(this.Model != null, "Model must be set in the constructor or in Init.");
            yield return new PromptRequest(this.Model);
        }

        protected sealed override object GetSingleViewModelCore()
        {
            return this.Model;
        }
    }
}
