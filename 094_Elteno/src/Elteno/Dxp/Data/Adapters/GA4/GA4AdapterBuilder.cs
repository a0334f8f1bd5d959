/*
 * Builds GA4 adapters for the builder pipeline: BuildCore returns a default-constructed adapter,
 * and LoadCore adds nothing.
 */
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.GA4
{
    internal class GA4AdapterBuilder : DataAdapterBuilder
    {
        protected override DataAdapter BuildCore()
        {
            return new GA4Adapter();
        }

        protected override void LoadCore(DataAdapter adapter)
        {
            
        }
    }
}
