using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Framework.Threading
{
	#region Delegates
	/// <summary>
	/// A handler that will execute a task on the WorkDispatchers dedicated thread.
	/// </summary>
	/// <typeparam name="TItem">A WorkItem subclass used for the task.</typeparam>
	/// <param name="workItem">The instance of the WorkItem that should be acted on.</param>
	[ApiVersion("2.2.0")]
	[ActionModsApiAttribute("2.0", ActionModsApproval.NotApproved, ActionModCapability.Never, "Threading is not allowed.")]
	public delegate void WorkItemHandler<TItem>(TItem workItem) where TItem : WorkItem;
	/// <summary>
	/// A handler that will be raised when the model of a Worker is replaced.
	/// </summary>
	/// <typeparam name="TItem">A WorkItem subclass used for the task.</typeparam>
	/// <param name="workDispatcher">The WorkDispatcher for which the Worker changed model.</param>
	/// <param name="workerModel">The new model.</param>
	[ApiVersion("2.2.0")]
	[ActionModsApiAttribute("2.0", ActionModsApproval.NotApproved, ActionModCapability.Never, "Threading is not allowed.")]
	public delegate void WorkerModelChangedHandler<TItem>(WorkDispatcher<TItem> workDispatcher, DocumentNode workerModel) where TItem: WorkItem;
	#endregion Delegates

	#region Misc
	/// <summary>
	/// The state of the thread.
	/// </summary>
	enum ThreadState
	{
		/// <summary>
		/// Waiting for input, or a method was called before the thread was active.
		/// </summary>
		Waiting,
		/// <summary>
		/// Running a method.
		/// </summary>
		Running,
		/// <summary>
		/// Aborted; the thread keeps this state when it goes idle.
		/// </summary>
		Aborted,
	}
	#endregion Misc
}
