using System;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.WebView
{
	/// <summary>
	/// Class that represents the rendering result.
	/// </summary>
	/// <typeparam name="T">The type of the model snapshot.</typeparam>
	[Immutable]
	internal class RenderResultBase<T> : IDisposable where T : DocumentNode
	{
		/// <summary>
		/// Dispose tracker for <see cref="RenderResultBase{T}"/>.
		/// </summary>
		private DisposeTracker disposeTracker;

		/// <summary>
		/// The snapshot on which the rendering is based.
		/// </summary>
		private Snapshot<T> snapshot;

		/// <summary>
		/// The token.
		/// </summary>
		private readonly long token;

		/// <summary>
		/// Initializes a new instance of the <see cref="RenderResultBase{T}"/> class.
		/// </summary>
		/// <param name="snapshot">The snapshot, will be cloned by the constructor.</param>
		/// <param name="token">The token. Optional.</param>
		public RenderResultBase(Snapshot<T> snapshot, long token = 0)
		{
			// The snapshot is cloned, so the caller may dispose its own snapshot while this result
			// stays valid until it is disposed.
			this.snapshot = snapshot.Clone();
			this.token = token;
			// The tracker records construction, so results that are never disposed can be
			// detected. It is cleared on disposal.
			this.disposeTracker = DisposeTrackerLog<RenderResultBase<T>>.CreateDisposeTracker();
		}

		/// <summary>
		/// Gets the snapshot.
		/// </summary>
		public Snapshot<T> Snapshot
		{
			get { return this.snapshot; }
		}

		/// <summary>
		/// Gets the token.
		/// </summary>
		public long Token
		{
			get { return this.token; }
		}

		#region IDisposable Members

		/// <summary>
		/// Releases the unmanaged resources used by this instance, and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		public virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Setting the snapshot to null makes a second Dispose harmless, but Snapshot
				// returns null once the result has been disposed.
				this.snapshot.DisposeIfNotNull();
				this.snapshot = null;

				DisposeTracker.DisposeAndClear(ref this.disposeTracker);
			}
		}

		/// <summary>
		/// Releases the unmanaged resources used by this instance, and optionally releases the managed resources.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
