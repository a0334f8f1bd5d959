using Elteno.Dxp.Automation.Extension;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Automation.Framework
{
	/// <summary>
	/// The result of <see cref="Task.Execute"/>.
	/// </summary>
	[ApiVersion("1.0")]
	public sealed class TaskExecutionStatus
	{
		private bool ok;
		private string errorMessage;

		/// <summary>
		/// Creates a new instance of the <see cref="TaskExecutionStatus"/> class.
		/// </summary>
		[ApiVersion("1.0")]
		public TaskExecutionStatus()
		{
			// Defaults to success with an empty message, not null.
			Ok = true;
			ErrorMessage = string.Empty;
		}

		/// <summary>
		/// Creates a new instance of the <see cref="TaskExecutionStatus"/> class with status based on the specified <see cref="T:System.Exception"/>.
		/// </summary>
		/// <param name="exception">Exception causing the status of this task to be <see cref="Ok"/> as false.</param>
		[ApiVersion("1.0")]
		public TaskExecutionStatus(System.Exception exception)
		{
			Robustness.ValidateArgumentNotNull("exception", exception);
			Ok = false;
			// Keeps the full exception text, including type, stack trace and inner exceptions, not
			// just Message.
			ErrorMessage = exception.ToString();
		}

		/// <summary>
		/// Creates a new instance of the <see cref="TaskExecutionStatus"/> class.
		/// </summary>
		/// <param name="ok">If set to false, the execution will be reported as failed.</param>
		[ApiVersion("1.0")]
		public TaskExecutionStatus(bool ok)
		{
			Ok = ok;
			ErrorMessage = string.Empty;
		}

		/// <summary>
		/// Creates a new instance of the <see cref="TaskExecutionStatus"/> class.
		/// </summary>
		/// <param name="ok">If set to false, the execution will be reported as failed.</param>
		/// <param name="errorMessage">Any error message associated with the execution result.</param>
		[ApiVersion("1.0")]
		public TaskExecutionStatus(bool ok, string errorMessage)
		{
			this.Ok = ok;
			// The message is stored as given and may be null, unlike the other constructors, which
			// store an empty string.
			this.ErrorMessage = errorMessage;
		}

		/// <summary>
		/// The success/fail state of a task execution.
		/// </summary>
		public bool Ok
		{
			// Both values stay settable after construction, so a status can be changed before it
			// is reported.
			[ApiVersion("1.0")]
			get { return ok; }
			[ApiVersion("1.0")]
			set { ok = value; }
		}

		/// <summary>
		/// Any message associated with the execution result. 
		/// </summary>
		public string ErrorMessage
		{
			[ApiVersion("1.0")]
			get { return errorMessage; }
			[ApiVersion("1.0")]
			set { errorMessage = value; }
		}
	}
}
