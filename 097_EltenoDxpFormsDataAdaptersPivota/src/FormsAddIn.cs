/*
 * Extends the add-in's registrations. After the base registrations run, it maps the
 * PivotalHdAdapterBuilder view model to PivotalHdConnectionDialog under the Form type, and adds
 * the MruPivotalHd preference.
 */
using System.Windows.Forms;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data.Adapters.PostgreSqlBase;
using Elteno.Dxp.Data.Adapters.PivotalHd;

namespace Elteno.Dxp.Forms.Data.Adapters.PivotalHd
{
    internal class FormsAddIn : AddIn
    {
        protected override void RegisterViews(ViewRegistrar registrar)
        {
            base.RegisterViews(registrar);

            registrar.Register(typeof(Form),
                               typeof(PostgreSqlBaseAdapterViewModel<PivotalHdAdapterBuilder>),
                               typeof(PivotalHdConnectionDialog));
        }

        protected override void RegisterPreferences(PreferenceRegistrar registrar)
        {
            base.RegisterPreferences(registrar);

            registrar.Register<MruPivotalHd>();
        }
    }
}
