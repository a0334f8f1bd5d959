/*
 * Registers the composite adapter's connection dialog as a Form-typed view for its view model, and
 * adds MruCompositeServers as a preference, through the add-in's registrars.
 */
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data.Adapters.Composite;

namespace Elteno.Dxp.Forms.Data.Adapters.Composite {
    class CompositeAddIn : AddIn {
        protected override void RegisterViews(AddIn.ViewRegistrar registrar) {
            base.RegisterViews(registrar);
            // Ties CompositeAdapterViewModel to CompositeConnectionDialog under the Form view
            // type, after the base registrations above.
            registrar.Register(typeof(System.Windows.Forms.Form),
                typeof(CompositeAdapterViewModel),
                typeof(CompositeConnectionDialog));
        }

        protected override void RegisterPreferences(AddIn.PreferenceRegistrar registrar) {
            base.RegisterPreferences(registrar);
            registrar.Register<MruCompositeServers>();
        }
    }
}
