using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Application.Extension;

namespace Elteno.Dxp.Forms.Data.Adapters.LiveApps
{
    /// <summary>
    /// Add-in registering the LiveApps connection views and preferences.
    /// </summary>
    internal class LiveAppsAddIn : AddIn
    {
        /// <summary>
        ///     Register view and view model pairs by using passed registrar object.
        /// </summary>
        /// <param name="registrar">The object used to register view and model pairs.</param>
        /// <inheritdoc />
        protected override void RegisterViews(AddIn.ViewRegistrar registrar)
        {
            base.RegisterViews(registrar);
            // A Form requested for the adapter view model is built as the connection dialog. A
            // Form for the credentials prompt model is built as its own dialog.
            registrar.Register(typeof(System.Windows.Forms.Form), typeof(Elteno.Dxp.Data.Adapters.LiveApps.LiveAppsAdapterViewModel), typeof(LiveAppsConnectionDialog));
            registrar.Register(typeof(System.Windows.Forms.Form), typeof(Elteno.Dxp.Data.Adapters.LiveApps.LiveAppsCredentialsPromptModel), typeof(LiveAppsCredentialsDialog));
        }

        /// <summary>
        /// Register custom settings.
        /// </summary>
        /// <param name="registrar">The preference object used to register settings.</param>
        /// <inheritdoc />
        protected override void RegisterPreferences(AddIn.PreferenceRegistrar registrar)
        {
            base.RegisterPreferences(registrar);
            // The connection dialog fetches MruLiveApps from the PreferenceManager, so it must be
            // registered here first.
            registrar.Register<MruLiveApps>();
        }
    }
}
