/*
 * Serves as the abstract base for the part of a property package that caches a value. Derived
 * classes compute the value in GetValue, report whether it is evaluated, register and unregister
 * internal, external and invalidation trigger targets, and react when an ancestor is detached or
 * invalidated. The ISharedComponent members are implemented explicitly and forward to virtual
 * methods whose base versions throw. As a result, sharing, unsharing and removing session
 * overrides work only in subclasses that override them.
 */
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.RuntimeProperties
{
	/// <summary>
	/// The value manager is the part of the property package that holds on to the cached
	/// value, generates notifications, etc. It is an abstract class.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal abstract class ValueManager<T> : IMutablePropertyTriggerHost<T>, ISharedComponent
	{
		#region Abstract Interface

		public abstract void OnAncestorDetachedOrInvalidated(bool isStreaming);

		public abstract void OnAncestorDetachedOrInvalidatedDuringConfigureForRuntimeAttach();

		public abstract void PropagateDeterminedLastGenerationInSubTreeToBePublished(int lastGeneration);

		public abstract bool IsEvaluated { get; }

		public abstract T GetValue(StatelessPropertyComputer<T> propertyComputer, StatelessDependencyDeclarer dependencyDeclarer, DocumentNode ownerNode);

		protected abstract bool IsValidInLive { get; }

		/// <summary>
		/// Combines both abstract checks, and IsValidInLive is not consulted when IsEvaluated is
		/// false.
		/// </summary>
		public bool IsEvaluatedAndValidInLive { get { return IsEvaluated && IsValidInLive; } }

		public abstract void AddInternal(InternalEventHandlerConnection target, ReferenceTriggerDeclarer<T> declarer);

		public abstract void RemoveInternal(InternalEventHandlerConnection target, ReferenceTriggerDeclarer<T> declarer);

		public abstract void AddExternal(ExternalEventHandlerConnection target, ReferenceTriggerDeclarer<T> declarer);

		public abstract void RemoveExternal(ExternalEventHandlerConnection target, ReferenceTriggerDeclarer<T> declarer);

		public abstract void AddInvalidation(IThreadSafeInvalidationTarget target, ReferenceTriggerDeclarer<T> declarer);

		public abstract void RemoveInvalidation(IThreadSafeInvalidationTarget target, ReferenceTriggerDeclarer<T> declarer);

		#endregion

		#region Sharing

		ISharedComponent ISharedComponent.ToShared(SharedComponentFactory sharedComponentFactory)
		{
			// Sharing goes through CreateShared, whose base version throws an invalid-operation
			// exception naming the runtime type.
			return this.CreateShared(sharedComponentFactory);
		}

		ISharedComponent ISharedComponent.FromShared(SharedComponentFactory sharedComponentFactory)
		{
			return this.FromSharedCore(sharedComponentFactory);
		}

		/// <summary>
		/// The base version throws, so FromShared fails on any subclass that does not override this
		/// method.
		/// </summary>
		protected virtual ISharedComponent FromSharedCore(SharedComponentFactory sharedComponentFactory)
		{
			throw ExceptionHelper.InvalidOperation("Attempt to unshare a non-shared {0}", GetType());
		}


		void ISharedComponent.RemoveSessionOverrides()
		{
			this.RemoveSessionOverrides();
		}

		/// <summary>
		/// Reachable both directly and through ISharedComponent. The base version throws for any
		/// type that does not override it.
		/// </summary>
		public virtual void RemoveSessionOverrides()
		{
			throw ExceptionHelper.InvalidOperation("Attempt to remove overrides on a {0}", GetType());
		}


		protected virtual ValueManager<T> CreateShared(SharedComponentFactory sharedComponentFactory)
		{
			throw ExceptionHelper.InvalidOperation("Attempt to create a shared {0}", GetType());
		}

		#endregion
	}

}
