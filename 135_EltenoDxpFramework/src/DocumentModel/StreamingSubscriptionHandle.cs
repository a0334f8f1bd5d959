using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
	/// <summary>
	/// A handle to a subscription on a streaming property. Disposing the handle ends the
	/// subscription; subclasses do their unsubscribing in <see cref="Dispose(bool)"/>.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal abstract class StreamingSubscriptionHandle : IDisposable
	{
		/// <summary>
		/// Ends the subscription.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Ends the subscription. Subclasses call the base first and release what they hold when
		/// <paramref name="disposing"/> is true.
		/// </summary>
		/// <param name="disposing">True when called from <see cref="Dispose()"/>.</param>
		protected virtual void Dispose(bool disposing)
		{
			// Nothing is held here; the subclasses release their subscriptions.
		}
	}
}
