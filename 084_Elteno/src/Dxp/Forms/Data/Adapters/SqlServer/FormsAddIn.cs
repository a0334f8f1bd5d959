/*
 * Hooks SQL Server connection support into the add-in's registration points by adding the
 * recent-servers preference and binding the adapter view model to its connection dialog.
 */
namespace Elteno.Dxp.Forms.Data.Adapters.SqlServer
{
    using System.Windows.Forms;
    using Elteno.Dxp.Application.Extension;
    using Elteno.Dxp.Data.Adapters.SqlServer;

    internal class FormsAddIn : AddIn
    {
        protected override void RegisterPreferences(AddIn.PreferenceRegistrar registrar)
        {
            base.RegisterPreferences(registrar);
            registrar.Register<MostRecentSqlServers>();
        }

        protected override void RegisterViews(ViewRegistrar registrar)
        {
            base.RegisterViews(registrar);
            // Binds the view model to the dialog for Windows Forms views.
            registrar.Register(typeof(Form), typeof(SqlServerAdapterViewModel), typeof(SqlServerConnectionDialog));
        }
    }
}
