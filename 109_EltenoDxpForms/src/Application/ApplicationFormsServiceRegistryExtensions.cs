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
		/// the file menu and the save paths read and add to.
		/// </summary>
		public void RegisterGlobalServices(ServiceRegistry serviceRegistry)
		{
			serviceRegistry.Register<MRUListService>(new FormsMRUListService());
		}
	}
}
