/*
 * Implements Progress as a no-op: it never reports cancellation, ignores progress amounts and runs
 * the given work directly on the calling thread.
 */
using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Framework.ApplicationModel
{
	internal sealed class IgnoringReportsProgress : Progress
	{
		public IgnoringReportsProgress() { }

		internal override bool IsCanceled()
		{
			return false;
		}

		public override void CheckCancel() { }

		public override void TryReportProgress(long amount) { }

		internal override IDisposable BeginSubtask(Subtask subtask)
		{
			return new IgnoringReportsSubTaskHandle();
		}

		internal override IDisposable RegisterCancelCallback(Action action)
		{
			// No handle is returned, so callers get null; a C# using block over that result is
			// still valid because disposal of null is skipped.
			return null;
		}

		internal override TResult Start<TResult>(Func<TResult> action)
		{
			return action();
		}

		internal override IEnumerable<TYield> Start<TYield>(Func<IEnumerable<TYield>> action)
		{
			foreach (var item in action())
				yield return item;
		}
	}
}
