using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Framework.License;

namespace Elteno.Dxp.Data.Adapters.GA4 {
	/// <summary>
	/// The AddIn class is the entry point of a Elteno AddIn. An instance of the AddIn class will
	/// be created by Elteno at startup if it is installed.
	/// </summary>
	internal class GA4AddIn : AddIn {
        /// <summary>
        /// This method is called when Elteno is registering the data adapters.
        /// </summary>
        /// <param name="registrar">The data adapter registrar.</param>
        protected override void RegisterDataAdapters(AddIn.DataAdapterRegistrar registrar)
        {
            // The base registration runs first, before this adapter is added.
            base.RegisterDataAdapters(registrar);
            // The adapter is only usable when the GA4Connector licensed function is granted.
            registrar.Register(new GA4Factory(), GA4LicensedFunction.Functions.GA4Connector);
        }

		protected override void RegisterPreferences(PreferenceRegistrar registrar)
		{
			base.RegisterPreferences(registrar);
			// Registers the connector's preference page alongside the adapter.
			registrar.Register<GA4Preferences>();
		}
	}
}
