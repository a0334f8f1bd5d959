using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Elteno.Dxp.Automation.Framework;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Automation.Extension {
	/// <summary>
	/// Represents a task that can be executed by the automation services.
	/// </summary>
	[XmlRoot(Namespace = "urn:tibco:elteno.dxp.automation")]
	[ApiExtendable]
	[ApiVersion("1.0")]
	public abstract class Task : ICloneable {
		string title;
		string description;

		/// <summary>
		/// When overridden does the real execution.
		/// </summary>
		[ApiVersion("1.0")]
		protected abstract TaskExecutionStatus ExecuteCore(TaskExecutionContext context);

		/// <summary>
		/// Initializes a new instance of <see cref="Task"/>.
		/// </summary>
		/// <param name="title">TaskTitle for the new task</param>
		/// <param name="description">TaskDescription of the new task</param>
		[ApiVersion("1.0")]
		protected Task(string title, string description) {
			// Description is set only here and is XmlIgnore'd, so its value comes from the
			// constructor, not from serialized XML.
			Title = title;
			Description = description;
		}

		/// <summary>
		/// For UI use to identify a task.
		/// </summary>
		[Browsable(false)]
		public string Title { 
			[ApiVersion("1.0")]
			get { return title; } 
			[ApiVersion("1.0")]
			set { title = value; } 
		}

		/// <summary>
		/// The description of the task, what it does.
		/// </summary>
		[XmlIgnore]
		public string Description { 
			[ApiVersion("1.0")]
			get { return description; } 
			private set { description = value; } 
		}

		/// <summary>
		/// Creates the task from a template.
		/// </summary>
		/// <remarks>This creates a copy of the template.</remarks>
		/// <param name="template">Any concrete task. Will not be modified.</param>
		/// <returns>A new task.</returns>
		[ApiVersion("1.0")]
		public static Task CreateFromTemplate(Task template) {
			Robustness.ValidateArgumentNotNull("template", template);
			// Returns a copy, never the template itself, so changes to the result leave the
			// template alone.
			return template.Clone();
		}

		/// <summary>
		/// Executes the task.
		/// </summary>
		/// <returns>The status of the execution</returns>
		[ApiVersion("1.0")]
		public TaskExecutionStatus Execute(TaskExecutionContext context) {
			Robustness.ValidateArgumentNotNull("context", context);

			// Without an application, this returns a failed status naming the task and never calls
			// ExecuteCore.
			if(context.Application == null) {
				return new TaskExecutionStatus(false, string.Format(System.Globalization.CultureInfo.InvariantCulture, "Tried to execute {0} without AnalysisApplication in context", Title));
			}

			try {
				return ExecuteCore(context);
			}
			catch(ProgressCanceledException) {
				throw;
			}
			catch(Exception ex) {
				return new TaskExecutionStatus(ex);
			}
		}

		/// <summary>
		/// Does memberwise clone and calls a virtual CloneFieldsToCore on the clone for sub classes to override.
		/// </summary>
		/// <returns>A nonnull clone object</returns>
		internal Task Clone() {
			// MemberwiseClone is shallow, so reference-type fields stay shared with the original
			// until CloneFieldsToCore replaces them.
			Task clone = (Task)MemberwiseClone();
			// Called on the original with the clone as its argument, so overrides can read their
			// own fields and write copies into the clone.
			CloneFieldsToCore(clone);
			return clone;
		}

		/// <summary>
		/// Gets alternative names used for serialization.
		/// </summary>
		/// <returns>An empty array.</returns>
		[Protected]
		internal virtual string[] AlternativeSerializationNames() {
			// Returns a new empty array on each call, never null.
			return new string[0];
		}

		/// <summary>
		/// Copies fields of this to the clone. At least direct fields of classes derived from <see cref="Task"/>.
		/// </summary>
		/// <param name="memberWiseClone">A clone done with MemberwiseClone.</param>
		[ApiVersion("1.0")]
		protected virtual void CloneFieldsToCore(Task memberWiseClone) { }

		/// <summary>
		/// Attempts to cast <c>this</c> to a <c>T</c>.
		/// </summary>
		/// <typeparam name="T">A <see cref="Task"/> subclass</typeparam>
		/// <returns>The instance cast to T if possible, null if not.</returns>
		[ApiVersion("1.0")]
		public T As<T>() where T : Task {
			// Returns null when this task is not a T.
			return this as T;
		}
		/// <summary>
		/// Use the typed overload Clone() instead.
		/// </summary>
		/// <returns></returns>
		[Obsolete("Do not use Clone, override CloneFieldsToCore instead."), ApiVersion("1.0")]
		object ICloneable.Clone() { return Clone(); }
	}
}
