/*
 * Non-shared holder that lazily creates its streaming subscription manager and can be turned into
 * a shared holder only while no manager exists yet.
 */
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Internal;
using System;

namespace Elteno.Dxp.Framework.DocumentModel {
	[DoNotUseOutsideAssembly]
	internal class NonSharedStreamSubscriptionManagerHolder<T, TNode> : StreamSubscriptionManagerHolder<T, TNode> where TNode : DocumentNode {
		private StreamSubscriptionManager<T, TNode> streamSubscriptionManager;

		public NonSharedStreamSubscriptionManagerHolder(TNode owner, PropertyName propertyName, T initialValue, InitializeStreamingQueryDelegate<T, TNode> initializeStreamingQueryDelegate, StatelessDependencyDeclarer createStreamerDependencyDeclarer, TimeSpan subscriptionGracePeriod, AssignableRuntimePropertyValueManager<T> valueManager)
			: base(owner, propertyName, initialValue, initializeStreamingQueryDelegate, createStreamerDependencyDeclarer, subscriptionGracePeriod, valueManager) {

		}

		public NonSharedStreamSubscriptionManagerHolder(StreamSubscriptionManagerHolder<T, TNode> other, SharedComponentFactory sharedComponentFactory)
			: base(other, sharedComponentFactory) {
			this.streamSubscriptionManager = null;
		}

		protected override StreamSubscriptionManager<T, TNode> GetOrCreateSubscriptionManager() {
			// Double-checked locking on this instance: the unlocked test skips the lock once the
			// manager exists, and the second test inside the lock keeps two racing threads from
			// each creating one.
			if(streamSubscriptionManager == null) {
				lock (this) {
					if(streamSubscriptionManager == null) {
						streamSubscriptionManager = CreateSubscriptionManager();
					}
				}
			}
			return streamSubscriptionManager;
		}

		public override ISharedComponent ToSharedCore(SharedComponentFactory sharedComponentFactory) {
			// Once a subscription manager has been created, sharing is refused; otherwise a shared
			// holder is built from this one.
			if(streamSubscriptionManager != null) { throw new InvalidOperationException("Attempt to share a streaming property "); }
			return new SharedStreamSubscriptionManagerHolder<T, TNode>(this, sharedComponentFactory);
		}


		public override ISharedComponent FromSharedCore(SharedComponentFactory sharedComponentFactory) {
			// This holder is already unshared, so unsharing it always fails.
			throw new InvalidOperationException("Attempt to unshare a StreamSubscriptionManagerHolder that is not shared");
		}
	}
}
