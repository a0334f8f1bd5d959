/*
 * Adds a TaskRegistry as a global service and shows UnknownTask items with UnknownTaskControl as
 * their UserControl view, after the base registrations.
 */
using System.Windows.Forms;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Automation.Framework
{
	[DoNotUseOutsideAssembly]
	internal class FrameworkAddIn : AddIn
	{
		protected override void RegisterGlobalServices(AddIn.ServiceRegistrar registrar)
		{
			base.RegisterGlobalServices(registrar);
			// Job serialization gets this registry from the service provider and throws if it is
			// missing.
			registrar.Register(new TaskRegistry());
		}

		protected override void RegisterViews(AddIn.ViewRegistrar registrar)
		{
			base.RegisterViews(registrar);
			registrar.Register(typeof(UserControl), typeof(UnknownTask), typeof(UnknownTaskControl));
		}
	}
}
