using System;
using System.Collections.Generic;
using System.Text;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataFunctions
{
	/// <summary>
	/// Represents the status of a prepared data function execution.
	/// </summary>
	internal sealed class CompositeExecutionStatus : ExecutionStatus
	{
		private readonly IList<ExecutionStatus> executionStatuses;

		public CompositeExecutionStatus(IEnumerable<ExecutionStatus> executionStatuses)
		{
			Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("executionStatuses", executionStatuses);
			// Copies the input into a read-only list, so later changes to the caller's sequence do
			// not affect this status.
			this.executionStatuses = new List<ExecutionStatus>(executionStatuses).AsReadOnly();
		}

		/// <inheritDoc/>
		public override NotificationType Severity
		{
			get
			{
				// An empty composite reports Information, as a success status does, and is valid, with empty messages and a count
				// of zero.
				NotificationType severity = NotificationType.Information;
				foreach (ExecutionStatus status in this.executionStatuses)
				{
					severity = MostSevere(severity, status.Severity);
				}
				return severity;
			}
		}

		/// <inheritDoc/>
		public override string Message
		{
			get {
				StringBuilder builder = new StringBuilder();
				foreach (ExecutionStatus status in this.executionStatuses)
				{
					if (!status.IsValid)
					{
						builder.AppendLine(status.Message);
					}
				}
				return builder.ToString();
			}
		}

		/// <inheritDoc/>
		public override string UserMessage
		{
			get
			{
				StringBuilder builder = new StringBuilder();
				foreach (ExecutionStatus status in this.executionStatuses)
				{
					if (!status.IsValid)
					{
						builder.AppendLine(status.UserMessage);
					}
				}
				return builder.ToString();
			}
		}

		/// <inheritDoc/>
		public override bool IsValid
		{
			get {
				foreach (ExecutionStatus status in this.executionStatuses)
				{
					if (!status.IsValid)
					{
						return false;
					}
				}
				return true;
			}
		}

		/// <inheritDoc/>
		public override uint MissingSelectionsCount {
			get {
				uint count = 0;
				foreach (ExecutionStatus status in this.executionStatuses)
				{
					// Unsigned addition, so a sum above uint.MaxValue wraps around in an unchecked
					// context.
					count += status.MissingSelectionsCount;
				}
				return count;
			}
		}

		/// <summary>
		/// Returns a new composite execution status where this status is complimented with a given status.
		/// </summary>
		/// <param name="status">the given status</param>
		/// <returns>a new composite execution status</returns>
		public ExecutionStatus Combine(ExecutionStatus status)
		{
			List<ExecutionStatus> list = new List<ExecutionStatus>();
			list.AddRange(this.executionStatuses);
			list.Add(status);
			// Returns a new instance; this status is left unchanged.
			return new CompositeExecutionStatus(list);
		}

		private static NotificationType MostSevere(NotificationType a, NotificationType b)
		{
			// Relies on the enum values increasing with severity, so the larger numeric value is
			// the more severe one.
			return (NotificationType)Math.Max((int)a, (int)b);
		}
	}
}
