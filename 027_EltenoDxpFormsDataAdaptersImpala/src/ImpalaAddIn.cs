using System.Windows.Forms;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data.Adapters.Impala;

namespace Elteno.Dxp.Forms.Data.Adapters.Impala
{
    /// <summary>
    /// This class registers views to be used by the the <see cref="Elteno.Dxp.Application.IUserInterfaceService"/> instance to show dialogs 
    /// corresponding to data adapter and data source settings models.
    /// </summary>
    internal class ImpalaAddIn : AddIn
    {
        protected override void RegisterViews(AddIn.ViewRegistrar registrar)
        {
            base.RegisterViews(registrar);
            // Each Register call pairs a settings model type with the Windows Forms dialog shown
            // for it, so a dialog is found by the model's type; adding a new model needs its own
            // line here.
            registrar.Register(typeof(System.Windows.Forms.Form), typeof(ImpalaAdapterViewModel), typeof(ImpalaConnectionDialog));
            registrar.Register(typeof(System.Windows.Forms.Form), typeof(ImpalaCredentialsPromptModel), typeof(ImpalaCredentialsDialog));
        }

        protected override void RegisterPreferences(AddIn.PreferenceRegistrar registrar)
        {
            base.RegisterPreferences(registrar);
            // Registers the stored list of recently used connections as a preference.
            registrar.Register<MruImpala>();
        }
    }
}
