using System;
using System.Threading;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Data.Access.Libraries {

	/// <summary>Holds the execution context for the current operation.</summary>
	[DataAccessApi]
	public sealed class AdapterLibraryExecutionContext : IDisposable {
		private readonly IDisposable toDispose;

		/// <summary>
		/// Only this assembly creates contexts. The context owns toDispose and releases it when the
		/// operation's context is disposed.
		/// </summary>
		internal AdapterLibraryExecutionContext(AdapterCredentialsValue credentials, IDisposable toDispose, CancellationToken cancellationToken) {
			Credentials = credentials;
			this.toDispose = toDispose;
			CancellationToken = cancellationToken;
		}

		/// <summary>Gets the credentials to use for the current operation.</summary>
		public AdapterCredentialsValue Credentials { get; }

		/// <summary>Gets the cancellation token that may have signalled cancel to the operation.</summary>
		public CancellationToken CancellationToken { get; }

		/// <summary>Disposes the execution context object of the current operation.</summary>
		public void Dispose() {
			// A null toDispose is allowed, and disposing the context then does nothing.
			toDispose?.Dispose();
		}
	}
}
