using System.Diagnostics.CodeAnalysis;
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.LiveApps
{
    /// <summary>
    /// This view model class provides the base for the view model used when creating and editing the Live apps adapter in the Information Designer.
    /// </summary>
    internal sealed class LiveAppsAdapterViewModel : DataAdapterViewModel
    {
        /// <summary>
        /// A typed copy of the builder is kept so callers get LiveAppsAdapterBuilder without
        /// casting the base class's reference.
        /// </summary>
        private readonly LiveAppsAdapterBuilder builder;

        /// <inheritdoc />
        // ReSharper disable once RedundantArgumentDefaultValue Intentional
        [SuppressMessage("ReSharper", "ParameterHidesMember", Justification = "API")]
        public LiveAppsAdapterViewModel(IDataAdapterExecutionContext executionContext, CredentialsViewModel dataAdapterCredentialSettings, LiveAppsAdapterBuilder builder)
            : base(executionContext, dataAdapterCredentialSettings, builder)
        {
            this.builder = builder;
        }

        /// <summary>
        /// Gets the adapter builder
        /// </summary>
        public LiveAppsAdapterBuilder Builder => builder;
    }
}
