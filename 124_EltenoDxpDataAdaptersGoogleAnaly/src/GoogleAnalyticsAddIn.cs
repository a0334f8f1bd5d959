/*
 * Registers the Google Analytics data adapter factory, tied to a licensed connector function, and
 * its preferences type with the host.
 */
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data.Adapters.GoogleAnalytics.Properties;
using Elteno.Dxp.Framework.License;

namespace Elteno.Dxp.Data.Adapters.GoogleAnalytics
{
    internal class GoogleAnalyticsAddIn: AddIn
    {
        protected override void RegisterDataAdapters(DataAdapterRegistrar registrar)
        {
            base.RegisterDataAdapters(registrar);
            
            // The licensed function passed here ties this adapter to the Google Analytics
            // connector license feature.
            registrar.Register(new GoogleAnalyticsFactory(), GoogleAnalyticsLicensedFunction.Functions.GoogleAnalyticsConnector);
        }
        
        protected override void RegisterPreferences(PreferenceRegistrar registrar)
		{
			base.RegisterPreferences(registrar);

			registrar.Register<GoogleAnalyticsPreferences>();
		}
    }
}
