/*
 * Streaming subscription handle that ends its subscription when disposed.
 */
namespace Elteno.Dxp.Framework.DocumentModel {
	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	internal class PropertyStreamingSubscriptionHandle : StreamingSubscriptionHandle{
		private IStreamSubscriptionManager subscriptionManager;

		public PropertyStreamingSubscriptionHandle(IStreamSubscriptionManager subscriptionManager) {
			this.subscriptionManager = subscriptionManager;
		}

		/// <summary>
		/// Explicit disposable which detaches the property streaming manager.
		/// </summary>
		protected override void Dispose(bool disposing) {
			base.Dispose(disposing);
			if(disposing) {
				// Unsubscribes only on explicit disposal and only once; clearing the reference
				// makes repeated Dispose calls do nothing further here.
				if (subscriptionManager != null) {
					subscriptionManager.UnSubscribe();
					subscriptionManager = null;
				}
			}
		}

	}
}
