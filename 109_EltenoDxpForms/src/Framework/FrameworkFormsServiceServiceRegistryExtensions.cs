using System;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Login;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Framework
{
	/// <summary>
	/// ServiceRegistry extensions of the framework dialogs for Desktop builds: the error,
	/// server credentials and client certificate prompts are shown by their Windows Forms dialogs.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class FrameworkFormsServiceServiceRegistryExtensions
	{
		/// <summary>
		/// Register services to run Desktop Global API. The framework dialogs add no global
		/// service; their views are registered by <see cref="UseGlobalServices"/>.
		/// </summary>
		public void RegisterGlobalServices(ServiceRegistry serviceRegistry)
		{
		}

		/// <summary>
		/// Register services to run Desktop User API. The framework dialogs add no user service.
		/// </summary>
		public void RegisterUserServices(ServiceRegistry serviceRegistry)
		{
		}

		/// <summary>
		/// Register services to run Desktop Analysis API. The framework dialogs add no analysis
		/// service.
		/// </summary>
		public void RegisterAnalysisServices(ServiceRegistry serviceRegistry)
		{
		}

		/// <summary>
		/// Registers the dialogs that prompt the user for the framework's prompt models.
		/// </summary>
		public static void UseGlobalServices(IServiceProvider serviceProvider)
		{
			ViewRegistry viewRegistry = serviceProvider.GetService<ViewRegistry>();
			viewRegistry.RegisterViewType(typeof(Form), typeof(ErrorDialogPromptModel), typeof(ErrorDialog));
			viewRegistry.RegisterViewType(typeof(Form), typeof(EltenoServerCredentialsPromptModel), typeof(EltenoServerCredentialsDialog));
			viewRegistry.RegisterViewType(typeof(Form), typeof(ClientCertificatePromptModel), typeof(ClientCertificatePromptDialog));
		}
	}
}
