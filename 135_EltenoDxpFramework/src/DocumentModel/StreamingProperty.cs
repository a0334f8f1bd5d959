/*
 * Streaming property owned by a document node, whose value comes from a value manager and a
 * subscription holder created together on Activate. Until activation, Value returns the initial
 * value; after it, reads run in a read transaction on the owner and pass the initial value to the
 * manager. Once a manager exists, reactivation and ancestor invalidation act only when the current
 * session's transient transaction context is the one recorded at activation. Snapshots reuse the
 * subscription holder and take a manager derived from the source's. Sharing swaps both objects for
 * the factory's instances.
 */
using System;
using System.Diagnostics.Contracts;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.RuntimeProperties;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel
{
	internal class StreamingProperty<T, TNode> : IStreamingProperty
		where TNode : DocumentNode
	{
		private readonly TNode owner;
		private readonly PropertyName propertyName;
		private readonly T initialValue;
		private IAssignableRuntimePropertyValueManager<T> valueManager;
		private readonly InitializeStreamingQueryDelegate<T, TNode> initializeStreamingQueryDelegate;
		private readonly StatelessDependencyDeclarer createStreamerDependencyDeclarer;
		private readonly TimeSpan subscriptionGracePeriod;
		private StreamSubscriptionManagerHolder<T, TNode> streamSubscriptionManagerHolder;
		private TransientTransactionContext transientTransactionContext;

		public StreamingProperty(TNode owner, PropertyName propertyName, T initialValue, InitializeStreamingQueryDelegate<T, TNode> initializeStreamingQueryDelegate, StatelessDependencyDeclarer createStreamerDependencyDeclarer, TimeSpan subscriptionGracePeriod)
		{
			this.owner = owner;
			this.propertyName = propertyName;
			this.initialValue = initialValue;
			this.initializeStreamingQueryDelegate = initializeStreamingQueryDelegate;
			this.createStreamerDependencyDeclarer = createStreamerDependencyDeclarer;
			this.subscriptionGracePeriod = subscriptionGracePeriod;
			this.valueManager = null;
			this.streamSubscriptionManagerHolder = null;
			transientTransactionContext = null;
		}

		public T Value
		{
			get
			{
				// The field is copied into a local and the lambda captures that local, so the read
				// uses one manager even if Activate replaces the field in the meantime.
				var theValueManager = valueManager;
				if(theValueManager == null)
				{
					return initialValue;
				}
				return owner.ReadTransaction(() => theValueManager.GetStreamingPropertyValue(initialValue));
			}
		}

		PropertyName INotPersistedProperty.PropertyName
		{
			get { return propertyName; }
		}

		void IStreamingProperty.TransferStateToSnapshot(IStreamingProperty streamingProperty)
		{
			var castStreamingProperty = (StreamingProperty<T, TNode>)streamingProperty;
			// The snapshot gets a manager derived from the source's through
			// GetSnapshotValueManager, but the same subscription holder object. The source must
			// already be activated, because its manager is dereferenced here.
			valueManager = castStreamingProperty.valueManager.GetSnapshotValueManager();
			streamSubscriptionManagerHolder = castStreamingProperty.streamSubscriptionManagerHolder;
		}

		void INotPersistedProperty.Activate(int firstGeneration)
		{
			TransientTransactionContext currentTransientTransactionContext = SessionOverrides.CurrentOverrides.CommandHistory.TransientTransactionContext;
			// A property that already has a manager is reactivated only in the transient
			// transaction context it was activated in; from any other context the call returns and
			// the existing manager and holder stay.
			if(valueManager != null)
			{
				if (transientTransactionContext != currentTransientTransactionContext)
				{
					return;
				}
			}
			transientTransactionContext = SessionOverrides.CurrentOverrides.CommandHistory.TransientTransactionContext;
			// A fresh manager starts at the initial value with firstGeneration as both generation
			// bounds, and the subscription holder is given this same manager.
			var manager = new NonSharedAssignableRuntimePropertyValueManager<T>(propertyName, owner, new NonSharedAssignableRuntimePropertyValue<T>(initialValue, firstGeneration, firstGeneration));
			valueManager = manager;
			streamSubscriptionManagerHolder = new NonSharedStreamSubscriptionManagerHolder<T, TNode>(owner, propertyName, initialValue, initializeStreamingQueryDelegate, createStreamerDependencyDeclarer, subscriptionGracePeriod, manager);
		}

		void INotPersistedProperty.ActivateForConfigureForRuntimeAttach()
		{
		}

		void INotPersistedProperty.ReleaseValueManager()
		{
		}

		void INotPersistedProperty.OnAncestorDetachedOrInvalidated(bool isStreaming)
		{
			TransientTransactionContext currentTransientTransactionContext = SessionOverrides.CurrentOverrides.CommandHistory.TransientTransactionContext;
			// Only the context that activated the property forwards the notification to its
			// manager and subscription holder; other contexts leave them untouched.
			if (transientTransactionContext == currentTransientTransactionContext)
			{
				valueManager.OnAncestorDetachedOrInvalidated();
				streamSubscriptionManagerHolder.OnAncestorDetachedOrInvalidated();
			}
		}

		void INotPersistedProperty.OnAncestorDetachedOrInvalidatedDuringConfigureForRuntimeAttach()
		{
		}

		/// <inheritdoc />
		ISharedComponent ISharedComponent.FromShared(SharedComponentFactory sharedComponentFactory)
		{
			sharedComponentFactory.Get(valueManager, manager => valueManager = manager);
			sharedComponentFactory.Get(streamSubscriptionManagerHolder, a => streamSubscriptionManagerHolder = a);
			return this;
		}

		/// <inheritdoc />
		void ISharedComponent.RemoveSessionOverrides()
		{
		}

		/// <inheritdoc />
		ISharedComponent ISharedComponent.ToShared(SharedComponentFactory sharedComponentFactory)
		{
			sharedComponentFactory.Get(valueManager, manager => valueManager = manager);
			sharedComponentFactory.Get(streamSubscriptionManagerHolder, a => streamSubscriptionManagerHolder = a);
			return this;
		}

		public StreamingSubscriptionHandle Subscribe()
		{
			// The holder is null until Activate or TransferStateToSnapshot has run, so subscribing
			// requires one of them first.
			return streamSubscriptionManagerHolder.Subscribe();
		}
	}
}
