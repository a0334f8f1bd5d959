/*
 * Plugs OData connection support into the forms host by mapping two view models to the WinForms
 * dialogs that show them and registering the recent-servers preference.
 */
using System.Windows.Forms;

using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data.Adapters.OData;

namespace Elteno.Dxp.Forms.Data.Adapters.OData {
    class FormsAddIn : AddIn {

        /// <summary>
        /// Overrides the base RegisterViews method.
        /// </summary>
        protected override void RegisterViews(ViewRegistrar registrar) {

            base.RegisterViews(registrar);
            // The base registrations run first, and each mapping pairs the Form view type with a
            // view model and its dialog.
            registrar.Register(typeof(Form), typeof(ODataAdapterViewModel), typeof(ODataConnectionDialog));
            registrar.Register(typeof(Form), typeof(ODataCredentialsPromptModel), typeof(ODataCredentialsDialog));
        }

        /// <summary>
        /// Overrides the base RegisterPreferences method.
        /// </summary>
        protected override void RegisterPreferences(PreferenceRegistrar registrar) {
            base.RegisterPreferences(registrar);
            registrar.Register<MruOData>();
        }
    }
}
