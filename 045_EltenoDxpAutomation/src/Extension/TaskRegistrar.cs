using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Automation.Framework;

namespace Elteno.Dxp.Automation.Extension
{
	/// <summary>
	/// Enables registration of new tasks to Elteno Automation Services. To get an instance of
	/// TaskRegistrar you need to get add-in class for your task and its controller. The add-in is 
	/// a separate class, which is initialized when Elteno starts.
	/// </summary>
	[ApiVersion("1.0")]
	public class TaskRegistrar
	{
		private readonly TaskRegistry registry;

		/// <summary>
		/// Please use the Add-in class to get a TaskRegistrar!
		/// </summary>
		/// <param name="registry">TaskRegistry to add to</param>
		internal TaskRegistrar(TaskRegistry registry)
		{
			// A null registry is rejected here, so Register never has to check it.
			Robustness.ValidateArgumentNotNull("registry", registry);
			this.registry = registry;
		}

		/// <summary>
		/// Registers Task in list.
		/// </summary>
		/// <param name="task">New task type to register.</param>
		[ApiVersion("1.0")]
		public void Register(Task task)
		{
			// Only forwards to the registry; duplicates and null tasks follow the registry's own
			// rules.
			registry.Register(task);
		}

	}
}
