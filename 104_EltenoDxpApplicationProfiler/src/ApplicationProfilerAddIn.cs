using System;
using System.Windows;

using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Tools;

using Elteno.Dxp.ApplicationProfiler.Properties;

namespace Elteno.Dxp.ApplicationProfiler
{
	/// <summary>
	/// Defines an add in that registers a configuration-time tool.
	/// </summary>
	internal sealed class ApplicationProfilerAddIn : AddIn
	{
		/// <summary>
		/// Called when all global services have been registered.
		/// Used to register configuration-time tools.
		/// </summary>
		protected override void OnGlobalServicesRegistered(AddIn.ServiceProvider serviceProvider)
		{
			// The base handler runs before this add-in registers anything.
			base.OnGlobalServicesRegistered(serviceProvider);

			// Register a Configuration-Time Tool.
		    var menuGroup =
		    new ToolGroup(Guid.NewGuid().ToString(), // Use a unique id.
		    Resources.MenuGroupName, // Get the name of the menu group from a localizable string resource.
		    Tool.GetNextPriority()); // Submenu priority (used for sorting).

		    // Registration needs the tool registry from the service provider, so it can only
		    // happen here, after global services are registered. The group gets a fresh id on
		    // every load, so it is never matched to an earlier group.
		    serviceProvider.GetService<ToolRegistry>().Register(new ApplicationProfilerTool(), menuGroup);
		}
	}
}
