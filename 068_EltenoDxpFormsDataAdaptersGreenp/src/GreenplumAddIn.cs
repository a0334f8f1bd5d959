using System;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Data.Adapters.PostgreSqlBase;
using Elteno.Dxp.Data.Adapters.Greenplum;


namespace Elteno.Dxp.Forms.Data.Adapters.Greenplum
{
    /// <summary>
    /// The entry point class for the Add-In.
    /// </summary>
    internal class GreenplumAddIn : AddIn
    {
        /// <summary>
        /// Register GreenplumConnectionDialog for the PostgreSqlBaseAdapterViewModel with GreenplumAdapterBuilder as General Type
        /// </summary>
        protected override void RegisterViews(AddIn.ViewRegistrar registrar)
        {
            // The base registrations run first, and this add-in's view is added after them.
            base.RegisterViews(registrar);
            // The dialog is keyed to the shared PostgreSqlBase view model closed over
            // GreenplumAdapterBuilder, so connections built with that builder open
            // GreenplumConnectionDialog as a Form instead of another PostgreSQL-based dialog.
            registrar.Register(typeof(Form), typeof(PostgreSqlBaseAdapterViewModel<GreenplumAdapterBuilder>), typeof(GreenplumConnectionDialog));
        }

        /// <summary>
        /// Register the Most Recently Used Preference
        /// </summary>
        protected override void RegisterPreferences(AddIn.PreferenceRegistrar registrar)
        {
            base.RegisterPreferences(registrar);
            // MruGreenplum is registered as a preference so the connections used most recently are
            // kept for this connector.
            registrar.Register<MruGreenplum>();         
        }

    }

}
