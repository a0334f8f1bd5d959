/*
 * Base for subtasks that count completed steps, with every read and update of the count done under
 * a lock on the instance so increments from several threads all add up.
 */
using System.Diagnostics.CodeAnalysis;

namespace Elteno.Dxp.Framework.ApplicationModel
{
	[SuppressMessage("Microsoft.Design", "CA1063",
		Justification = "This is an implementation base class for subtasks.")]
	internal abstract class IncrementalSubtask : Subtask
	{
		private long completedSteps;
		
		protected IncrementalSubtask(string title) : base(title)
		{
		}

		protected internal long CompletedSteps
		{
			get
			{
				lock (this) return completedSteps;
			}
		}
		
		internal void ReportProgress()
		{
			ReportProgress(1);
		}

		/// <summary>
		/// Any increment is added as given, including zero or negative values.
		/// </summary>
		internal virtual void ReportProgress(long progressIncrement)
		{
			lock (this) completedSteps += progressIncrement;
		}
	}
}
