/*
 * Treats work as cancelled when the given CancellationToken, the parent progress or the base
 * class's own state reports cancellation, so cancelling any of the three stops this progress.
 */
using System.Threading;

namespace Elteno.Dxp.Framework.ApplicationModel
{
	/// <inheritdoc/>
	[Elteno.Dxp.Internal.FriendVisibleAttribute(true)]
	internal sealed class CancellationTokenProgress : MonitorableProgress
	{
		/// <summary>Constructor</summary>
		public CancellationTokenProgress(string title, string description, Progress parentProgress, CancellationToken token) : base(title, description)
		{
			this.token = token;
			this.parentProgress = parentProgress;
		}

		/// <inheritdoc/>
		public override void CheckCancel()
		{
			// Checks the token, then the parent, then the base; the first cancelled source ends
			// the check with an exception.
			if (token.IsCancellationRequested)
				throw new ProgressCanceledException();
			parentProgress.CheckCancel();
			base.CheckCancel();
		}

		/// <inheritdoc/>
		internal override bool IsCanceled()
		{
			// Same three sources as CheckCancel, but reports without throwing.
			return token.IsCancellationRequested || parentProgress.IsCanceled() || base.IsCanceled();
		}

		private readonly CancellationToken token;
		private readonly Progress parentProgress;
	}
}
