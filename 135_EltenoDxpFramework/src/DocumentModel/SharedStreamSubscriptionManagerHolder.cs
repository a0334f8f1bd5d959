using System;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel 
{
	/// <summary>
	/// A wrapper (syntax quirk for a) <see cref="StreamSubscriptionManagerHolder{T,TNode}"/> that holds shared state, useful when the shared state should not be published.
	/// </summary>
	/// <typeparam name="T">The type of the managed value.</typeparam>
	/// <typeparam name="TNode">Document node type in which the settings object belongs.</typeparam>
	[DoNotUseOutsideAssembly]
	internal class SharedStreamSubscriptionManagerHolder<T, TNode> : StreamSubscriptionManagerHolder<T, TNode> where TNode : DocumentNode
    {
		/// <summary>
		/// Initializes a new instance of the <see cref="StreamSubscriptionManagerHolder{T,TNode}"/> class.
		/// </summary>
		/// <param name="owner">Document node in which the value manager belongs.</param>
		/// <param name="propertyName">Name of the runtime property that is managed.</param>
		/// <param name="initialValue">Initial value, before any subscription has been made.</param>
		/// <param name="initializeStreamingQueryDelegate">A delegate that is initialized using <see cref="InitializeStreamingQueryExecutorDelegateGenerator"/>.</param>
		/// <param name="createStreamerDependencyDeclarer">A declarer that gets declared while the stream subscription is created.</param>
		/// <param name="subscriptionGracePeriod">The grace period between subscription requests to the stream provider, must stay the same for entire lifetime of current object.</param>
		/// <param name="valueManager">Value manager that wraps the listener.</param>
		public SharedStreamSubscriptionManagerHolder(TNode owner, PropertyName propertyName, T initialValue,
					InitializeStreamingQueryDelegate<T, TNode> initializeStreamingQueryDelegate, StatelessDependencyDeclarer createStreamerDependencyDeclarer, TimeSpan subscriptionGracePeriod,
					AssignableRuntimePropertyValueManager<T> valueManager)
			: base(owner, propertyName, initialValue, initializeStreamingQueryDelegate, createStreamerDependencyDeclarer, subscriptionGracePeriod, valueManager) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="StreamSubscriptionManagerHolder{T,TNode}"/> class using existing instance.
		/// </summary>
		/// <param name="other">The object being copied.</param>
		/// <param name="sharedComponentFactory">The factory to be used when creating shared components.</param>
		public SharedStreamSubscriptionManagerHolder(StreamSubscriptionManagerHolder<T, TNode> other, SharedComponentFactory sharedComponentFactory) : base(other, sharedComponentFactory) { }

		/// <summary>
		/// Creates a copy of this shared stream subscription manager holder.
		/// </summary>
		/// <param name="sharedComponentFactory">The factory to be used when creating nested shared components.</param>
		/// <returns>A copy of this shared value manager.</returns>
		public override ISharedComponent FromSharedCore(SharedComponentFactory sharedComponentFactory)
		{
			// Unsharing yields a non-shared holder copied from this one.
			return new NonSharedStreamSubscriptionManagerHolder<T, TNode>(this, sharedComponentFactory);
		}

		/// <summary>
		/// Throws an invalid operation exception.
		/// </summary>
		/// <param name="sharedComponentFactory">The factory to be used when creating shared components.</param>
		/// <returns>Never returns.</returns>
		public override ISharedComponent ToSharedCore(SharedComponentFactory sharedComponentFactory)
		{
			// A holder that is already shared cannot be shared again.
			throw new System.InvalidOperationException("Attempt to share a StreamSubscriptionManagerHolder that is already shared.");
		}

		/// <summary>
		/// Gets or creates override subscription manager by document node called by node view.
		/// </summary>
		/// <returns></returns>
		protected override StreamSubscriptionManager<T, TNode> GetOrCreateSubscriptionManager()
		{
			// There is one subscription manager per session for each shared holder. GetOrAdd
			// creates it on first use, and later calls in the same session return the stored one.
			// The as cast gives null if the stored manager has a different type.
			return SessionOverrides.CurrentOverrides.StreamSubscriptionManagerHolderMapping.GetOrAdd(this, CreateOverride) as StreamSubscriptionManager<T, TNode>;
		}

		/// <summary>
		/// Creates the session specific subscription manager of a shared holder.
		/// </summary>
		/// <param name="streamSubscriptionManagerHolder">The shared holder.</param>
		/// <returns>The created subscription manager.</returns>
		private static StreamSubscriptionManager<T, TNode> CreateOverride(IStreamSubscriptionManagerHolder streamSubscriptionManagerHolder)
		{
			// The cast holds because the mapping key is always this holder, which is passed to
			// GetOrAdd above.
			return ((SharedStreamSubscriptionManagerHolder<T, TNode>)streamSubscriptionManagerHolder).CreateSubscriptionManager();
		}
	}
}
