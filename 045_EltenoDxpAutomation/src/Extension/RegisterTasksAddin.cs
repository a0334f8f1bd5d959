using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Automation.Extension {
	/// <summary>
	/// An add-in that registers tasks for the Elteno Automation Services
	/// </summary>
	[ApiExtendable]
	[ApiVersion("1.0")]
	public abstract class RegisterTasksAddIn : AddIn {
		/// <summary>
		/// This method may be called concurrently, but for each different task registry.
		/// </summary>
		/// <param name="registrar">The registrar which may be used to register the tasks</param>
		[ApiVersion("1.0")]
		public abstract void RegisterTasks(TaskRegistrar registrar);

		/// <summary>
		/// Creates an instance of <c>RegisterTasksAddIn</c>.
		/// </summary>
		[ApiVersion("1.0")]
		protected RegisterTasksAddIn() { }

		/// <summary>
		/// Start by getting the task registry service.
		/// </summary>
		/// <param name="serviceProvider">The <see cref="ServiceProvider"/> for the client side.</param>
		protected override void OnGlobalServicesRegistered(ServiceProvider serviceProvider) {
			// Validated before the base call so a null provider fails here first.
			Robustness.ValidateArgumentNotNull("serviceProvider", serviceProvider);
			base.OnGlobalServicesRegistered(serviceProvider);
			// Each call wraps the TaskRegistry service in a new TaskRegistrar, so overridden
			// RegisterTasks calls never share a registrar.
			RegisterTasks(new TaskRegistrar(serviceProvider.GetService<global::Elteno.Dxp.Automation.Framework.TaskRegistry>()));
		}

	}
}
