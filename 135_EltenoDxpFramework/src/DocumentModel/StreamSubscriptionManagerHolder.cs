/*
 * Keeps the settings needed to build a StreamSubscriptionManager for one property of an owner
 * node. Subscribe and detach calls go to whichever manager the subclass returns from
 * GetOrCreateSubscriptionManager. Subclasses decide whether that manager is cached or rebuilt, and
 * they supply the shared-component conversions that FromShared and ToShared forward to. The copy
 * constructor carries every setting over as is, except the value manager, which it resolves
 * through the SharedComponentFactory.
 */
using System;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
	[DoNotUseOutsideAssembly]
	internal abstract class StreamSubscriptionManagerHolder<T, TNode> : ISharedComponent,
		IStreamSubscriptionManagerHolder
		where TNode : DocumentNode
	{
		private readonly TNode owner;
		private readonly PropertyName propertyName;
		private readonly T initialValue;
		private readonly InitializeStreamingQueryDelegate<T, TNode> initializeStreamingQueryDelegate;
		private readonly StatelessDependencyDeclarer createStreamerDependencyDeclarer;
		private readonly TimeSpan subscriptionGracePeriod;
		private AssignableRuntimePropertyValueManager<T> valueManager;

		protected abstract StreamSubscriptionManager<T, TNode> GetOrCreateSubscriptionManager();

		public abstract ISharedComponent FromSharedCore(
			SharedComponentFactory sharedComponentFactory);

		public abstract ISharedComponent ToSharedCore(
			SharedComponentFactory sharedComponentFactory);

		protected StreamSubscriptionManagerHolder(TNode owner,
			PropertyName propertyName,
			T initialValue,
			InitializeStreamingQueryDelegate<T, TNode> initializeStreamingQueryDelegate,
			StatelessDependencyDeclarer createStreamerDependencyDeclarer,
			TimeSpan subscriptionGracePeriod,
			AssignableRuntimePropertyValueManager<T> valueManager)
		{
			this.owner = owner;
			this.propertyName = propertyName;
			this.initialValue = initialValue;
			this.initializeStreamingQueryDelegate = initializeStreamingQueryDelegate;
			this.createStreamerDependencyDeclarer = createStreamerDependencyDeclarer;
			this.subscriptionGracePeriod = subscriptionGracePeriod;
			this.valueManager = valueManager;
		}

		protected StreamSubscriptionManagerHolder(StreamSubscriptionManagerHolder<T, TNode> other,
			SharedComponentFactory sharedComponentFactory)
		{
			owner = other.owner;
			propertyName = other.propertyName;
			initialValue = other.initialValue;
			initializeStreamingQueryDelegate = other.initializeStreamingQueryDelegate;
			createStreamerDependencyDeclarer = other.createStreamerDependencyDeclarer;
			subscriptionGracePeriod = other.subscriptionGracePeriod;
			// The field is assigned by the factory callback with whatever Get hands back for the
			// other holder's value manager, not copied directly.
			sharedComponentFactory.Get(other.valueManager, vm => valueManager = vm);
		}

		public ISharedComponent FromShared(SharedComponentFactory sharedComponentFactory)
		{
			return FromSharedCore(sharedComponentFactory);
		}

		public void RemoveSessionOverrides()
		{
		}

		public ISharedComponent ToShared(SharedComponentFactory sharedComponentFactory)
		{
			return ToSharedCore(sharedComponentFactory);
		}

		/// <summary>
		/// Each call builds a separate manager with its own subscription count, so counting is
		/// shared only among callers that receive the same instance.
		/// </summary>
		protected StreamSubscriptionManager<T, TNode> CreateSubscriptionManager()
		{
			return new StreamSubscriptionManager<T, TNode>(initializeStreamingQueryDelegate,
				createStreamerDependencyDeclarer,
				initialValue, owner, propertyName, subscriptionGracePeriod, valueManager);
		}

		public StreamingSubscriptionHandle Subscribe()
		{
			return GetOrCreateSubscriptionManager().Subscribe();
		}

		/// <summary>
		/// This goes through GetOrCreate, so if no manager exists yet, one may be created only to
		/// be shut down immediately.
		/// </summary>
		public void OnAncestorDetachedOrInvalidated()
		{
			GetOrCreateSubscriptionManager().OnAncestorDetachedOrInvalidated();
		}
	}
}
