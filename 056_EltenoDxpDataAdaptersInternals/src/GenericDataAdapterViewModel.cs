/*
 * Typed view model that passes its builder to the base DataAdapterViewModel and exposes it again
 * through Builder, cast to TBuilder.
 */
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.Internals
{
    internal class GenericDataAdapterViewModel<TAdapter, TBuilder> : DataAdapterViewModel 
        where TAdapter : DataAdapter
        where TBuilder : DataAdapterBuilder<TAdapter>
    {

        public GenericDataAdapterViewModel(IDataAdapterExecutionContext executionContext, CredentialsViewModel credentialSettings, TBuilder builder) : base(executionContext, credentialSettings, builder)
        {
        }

        /// <summary>
        /// The as cast returns null when the stored DataAdapterBuilder value is not a TBuilder.
        /// </summary>
        public TBuilder Builder => DataAdapterBuilder as TBuilder;
    }
}
