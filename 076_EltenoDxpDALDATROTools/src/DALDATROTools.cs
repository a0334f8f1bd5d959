using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.DALDATROTools.Properties;
using Microsoft.Win32;
using TIBCO.DALDATRO;

namespace Elteno.Dxp.DALDATROTools {
    /// <summary>
    /// Custom tools are accessible in the Tools menu and can be executed on demand.
    /// </summary>
    public sealed class DALDATROTools : CustomTool<AnalysisApplication> {
        public DALDATROTools() : base(Resources.DALDATROTools_MenuItemName) { }

        internal override ushort MenuPriority {
            get { return 249; }
        }

        /// <summary>
        /// The menu item is enabled only when the application provides the engine service, which
        /// the dialog constructor requires.
        /// </summary>
        protected override bool IsEnabledCore(AnalysisApplication context) {
            return context.GetService<DALDATROManager>() != null;
        }

        protected override void ExecuteCore(AnalysisApplication context) {
            var daldatro = context.GetService<DALDATROManager>();

            string rStudioPath = null;
            // The RStudio path comes from the machine-wide App Paths default value. When the key
            // is absent the path stays null, and the dialog then disables the RStudio button.
            var rStudioRegKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\rstudio.exe");
            if (rStudioRegKey != null) {
                rStudioPath = rStudioRegKey.GetValue("").ToString();
            }

            var helpNamespace = context.GetService<ModulesService>().GetResourcePath("elteno.help.client.chm");
            var promptModel = new DALDATROToolsPromptModel(daldatro, rStudioPath ,helpNamespace);
            var promptService = context.GetService<PromptService>();
            promptService.Prompt(promptModel);
        }
    }

    /// <summary>
    /// If the file is located in the Extensions folder, or in a subfolder of it,
    /// it is automatically discovered and recognized by Elteno. 
    /// </summary>
    public sealed class DALDATROToolsAddIn : AddIn {
        protected override void RegisterTools(ToolRegistrar registrar) {
            base.RegisterTools(registrar);
            registrar.Register(new DALDATROTools());
        }

        protected override void RegisterViews(ViewRegistrar registrar) {
            base.RegisterViews(registrar);
            // Maps the prompt model to the dialog, so PromptService.Prompt in ExecuteCore opens
            // DALDATROToolsPromptDialog with that model.
            registrar.Register(typeof(Form), typeof(DALDATROToolsPromptModel), typeof(DALDATROToolsPromptDialog));
        }
    }
}
