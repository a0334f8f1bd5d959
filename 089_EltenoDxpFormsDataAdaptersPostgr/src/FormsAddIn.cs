/*
 * Adds PostgreSQL support to the Windows Forms host by pairing the PostgreSQL adapter view model
 * with its connection dialog and registering the recent-servers preference, each after the base
 * registrations.
 */
using System.Windows.Forms;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.PostgreSql;
using Elteno.Dxp.Data.Adapters.PostgreSqlBase;

namespace Elteno.Dxp.Forms.Data.Adapters.PostgreSql
{
    internal class FormsAddIn : AddIn
    {
        protected override void RegisterViews(ViewRegistrar registrar)
        {
            base.RegisterViews(registrar);
            // Any Form requested for this view model type is shown as the PostgreSQL connection
            // dialog.
            registrar.Register(typeof(Form), typeof(PostgreSqlBaseAdapterViewModel<PostgreSqlAdapterBuilder>), typeof(PostgreSqlConnectionDialog));
        }

        protected override void RegisterPreferences(PreferenceRegistrar registrar)
        {
            base.RegisterPreferences(registrar);
            registrar.Register<MruPostgreSql>();
        }
    }
}
