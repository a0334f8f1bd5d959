using Elteno.Dxp.Application.Extension;

namespace Elteno.Dxp.Forms.Data.Adapters.Hortonworks
{
    /// <summary>
    /// Add-in that ties the Hortonworks connection settings and login prompt to their dialog forms,
    /// and registers the recent-connections list as a preference.
    /// </summary>
    internal class HortonworksAddIn : AddIn
    {
        protected override void RegisterViews(ViewRegistrar registrar)
        {
            // Always call the base method first.
            base.RegisterViews(registrar);

            // Register the dialog views of the data connection, so they can be resolved by DI.
            registrar.Register(typeof(System.Windows.Forms.Form), typeof(Elteno.Dxp.Data.Adapters.Hortonworks.HortonworksAdapterViewModel), typeof(HortonworksConnectionDialog));
            // Each registration maps a view-model type to the Form that shows it, so a new model
            // needs its own line here.
            registrar.Register(typeof(System.Windows.Forms.Form), typeof(Elteno.Dxp.Data.Adapters.Hortonworks.HortonworksCredentialsPromptModel), typeof(HortonworksCredentialsDialog));
        }

        protected override void RegisterPreferences(PreferenceRegistrar registrar)
        {
            base.RegisterPreferences(registrar);
            // MruHortonworks holds the stored list of recently used connections.
            registrar.Register<MruHortonworks>();
        }
    }
}
