using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Application
{
	/// <summary>
	/// ServiceRegistry extensions that register the application services of the Windows Forms
	/// client.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ApplicationFormsServiceRegistryExtensions
	{
		/// <summary>
		/// Registers the list of most recently used files and library items, which the start page,
		/// the file menu and the save paths read and add to, and the web socket server.
		/// </summary>
		public void RegisterGlobalServices(ServiceRegistry serviceRegistry)
		{
			serviceRegistry.Register<MRUListService>(new FormsMRUListService());
			// The main window's web analysis talks to its web views through the web socket server,
			// which the core services register only for another client type.
			if (serviceRegistry.GetService<Elteno.Dxp.Application.WebView.WebSocketServer>() == null)
			{
				serviceRegistry.Register(new Elteno.Dxp.Application.WebView.WebSocketServer());
			}
		}
	}
}
