/*
 * Connects the Cloudera Hive adapter to the host's forms layer by overriding two registration
 * hooks, each calling its base version first so inherited registrations are kept.
 */
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data.Adapters.ClouderaHive;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Data.Adapters.ClouderaHive
{
    internal class ClouderaHiveAddIn : AddIn
    {
        protected override void RegisterViews(AddIn.ViewRegistrar registrar)
        {
            base.RegisterViews(registrar);
            // Each call binds a view model type to the Form dialog class registered for it.
            registrar.Register(typeof(Form), typeof(ClouderaHiveAdapterViewModel), typeof(ClouderaHiveConnectionDialog));
            registrar.Register(typeof(Form), typeof(ClouderaHiveCredentialsPromptModel), typeof(ClouderaHiveCredentialsDialog));
        }

        protected override void RegisterPreferences(AddIn.PreferenceRegistrar registrar)
        {
            base.RegisterPreferences(registrar);
            registrar.Register<MruClouderaHive>();
        }
    }
}
