/*
 * Reports whether a data function's inputs allow execution through a severity, a message, a
 * user-facing message and a count of missing selections. The static factories build single
 * statuses in which a null message means valid, and Combine merges two statuses into a composite.
 */
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataFunctions
{
	/// <summary>
	/// Represents the current execution status.
	/// </summary>
	internal abstract class ExecutionStatus
	{
		public abstract NotificationType Severity { get; }
		public abstract string Message { get; }
		public abstract uint MissingSelectionsCount { get; }
		public abstract string UserMessage { get; }

		/// <summary>
		/// Gets a value indicating whether this status has valid inputs.
		/// </summary>
		public abstract bool IsValid { get; }

		#region Static methods

		/// <summary>
		/// Creates a new execution status with the valid input.
		/// </summary>
		public static ExecutionStatus ValidInput()
		{
			// The null message makes IsValid true, and the severity is only informational.
			return new SingleExecutionStatus(NotificationType.Information, null, null, 0);
		}

		/// <summary>
		/// Creates a new execution status with the invalid input.
		/// </summary>
		public static ExecutionStatus InvalidInput(NotificationType severity, string message, string userMessage)
		{
			Robustness.ValidateArgumentNotNull("message", message);
			// Because message must be non-null, the result is always invalid, and the user message
			// falls back to the technical one when it is absent.
			return new SingleExecutionStatus(severity, message, userMessage ?? message, 0);
		}

		/// <summary>
		/// Works like InvalidInput but records how many marking or filtering selections are
		/// missing, so passing 2 yields MissingSelectionsCount 2 with IsValid false.
		/// </summary>
		public static ExecutionStatus MissingMarkingOrFilteringInput(NotificationType severity, string message, string userMessage, uint missingSelectionsCount)
		{
			Robustness.ValidateArgumentNotNull("message", message);
			return new SingleExecutionStatus(severity, message, userMessage ?? message, missingSelectionsCount);
		}
		/// <summary>
		/// If either argument is already composite, that composite is asked to absorb the other
		/// one. When only the second is composite, the first argument is passed to the second's
		/// Combine.
		/// </summary>
		public static ExecutionStatus Combine(ExecutionStatus first, ExecutionStatus second)
		{
			if (first is CompositeExecutionStatus composite)
				return composite.Combine(second);
			if (second is CompositeExecutionStatus composite2)
				return composite2.Combine(first);
			return new CompositeExecutionStatus(new[] { first, second });
		}

		#endregion

		[DoNotUseOutsideAssembly]
		private sealed class SingleExecutionStatus : ExecutionStatus
		{
			private readonly NotificationType severity;
			private readonly string message;
			private readonly string userMessage;
			private readonly uint missingSelectionCount;
			public SingleExecutionStatus(NotificationType severity, string message, string userMessage, uint missingSelectionCount)
			{
				this.severity = severity;
				this.message = message;
				this.userMessage = userMessage;
				this.missingSelectionCount = missingSelectionCount;
			}

			public override uint MissingSelectionsCount
			{
				get { return this.missingSelectionCount; }
			}

			public override NotificationType Severity
			{
				get { return this.severity; }
			}

			public override string Message
			{
				get { return this.message; }
			}

			public override string UserMessage
			{
				get { return this.userMessage; }
			}

			public override bool IsValid
			{
				// Validity depends only on the message, so the severity does not affect it.
				get { return this.message == null; }
			}
		}
	}
}
