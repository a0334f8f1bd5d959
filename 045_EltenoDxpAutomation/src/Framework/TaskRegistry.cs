using System;
using System.Collections.Generic;

using Elteno.Dxp.Automation.Extension;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Automation.Framework
{
	/// <summary>
	/// The primary manager of the tasks known to the automation framework.
	/// </summary>
	/// <remarks>
	/// @since 1.0
	/// </remarks>
	[ApiVersion("1.0")]
	public class TaskRegistry
	{
		/// <summary>
		/// Keyed by runtime type, so at most one instance is kept per task type.
		/// </summary>
		private readonly Dictionary<Type, Task> taskDictionary = new Dictionary<Type, Task>();

		internal TaskRegistry() { }

		/// <summary>
		/// All registered tasks.
		/// </summary>
		/// <remarks>
		/// @since 1.0
		/// </remarks>
		public IList<Task> Tasks
		{
			// Returns a copy, so changing the list does not change the registry.
			[ApiVersion("1.0")]
			get { return new List<Task>(taskDictionary.Values); }
		}

		/// <summary>
		/// Registeres an implementation of a task
		/// </summary>
		/// <param name="task">Instance of the task.</param>
		/// <remarks>
		/// @since 1.0
		/// </remarks>
		[ApiVersion("1.0")]
		public void Register(Task task)
		{
			Robustness.ValidateArgumentNotNull("task", task);
			// Registering another instance of a type already present is ignored, and the first one
			// stays.
			if(taskDictionary.ContainsKey(task.GetType()) == false)
			{
				taskDictionary.Add(task.GetType(), task);
			}
		}

		/// <summary>
		/// Returns an instance of the task with type <paramref name="taskType"/>.
		/// </summary>
		/// <remarks>
		/// If the task isn't registered an instance of <see cref="UnknownTask"/> is returned.
		/// </remarks>
		/// <param name="taskType">Type of task to find instance for.</param>
		/// <returns>An instance of the task with type <paramref name="taskType"/>.</returns>
		internal Task GetTaskInstance(Type taskType)
		{
			Robustness.ValidateArgumentNotNull("taskType", taskType);
			if (taskDictionary.TryGetValue(taskType, out Task task))
			{
				return task;
			}

			// An unregistered type gives a new UnknownTask on each call, never null. Its element
			// name and namespace are left unset.
			return new UnknownTask();
		}
	}
}
