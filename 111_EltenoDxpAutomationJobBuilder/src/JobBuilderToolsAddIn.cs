/*
 * Hooks the job builder into the host application. Once global services are registered, it adds
 * the tool to the tool registry, binds the preference prompt model to the form that displays it,
 * and registers the preference class. Each override calls its base first.
 */
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Extension;

namespace Elteno.Dxp.Automation.JobBuilder
{
    /// <summary>
    /// AddIn to be used for automation job builder tool. This adds the tool to the elteno application.
    /// </summary>
    internal sealed class JobBuilderToolsAddIn : AddIn
    {
        protected override void OnGlobalServicesRegistered(ServiceProvider serviceProvider)
        {
            base.OnGlobalServicesRegistered(serviceProvider);

            ToolRegistry toolRegistry = serviceProvider.GetService<ToolRegistry>();
            toolRegistry.Register(new JobBuilderTool());
        }

        protected override void RegisterViews(ViewRegistrar registrar)
        {
            base.RegisterViews(registrar);

            // This mapping lets a PreferencePromptModel, which JobExecuterLocal raises through
            // PromptService, be shown as a PreferencePromptForm.
            registrar.Register(typeof(System.Windows.Forms.Form), typeof(JobExecuterLocal.PreferencePromptModel), typeof(PreferencePromptForm));
        }

        protected override void RegisterPreferences(PreferenceRegistrar registrar)
        {
            base.RegisterPreferences(registrar);

            registrar.Register<JobBuilderPreferences>();
        }
    }
}
