/*
 * Holds the invalidation triggers of one live document node and fires them when one of its
 * properties changes. When IsShared is false, registrations replace the
 * threadSafeInvalidationTriggers field under a lock on this instance. When it is true, adds and
 * removes go to a collection the current session keeps for this instance, while counting and
 * firing use that collection if it exists and the field otherwise. Share and UnShare queue the
 * instance so PostProcess can clone the field.
 */
using System;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.RuntimeProperties;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
	[DoNotUseOutsideAssembly]
	internal class DocumentNodeSnapshotMultiplexor : SnapshotMultiplexor, IPostProcessedSharedComponent
	{
		/// <summary>
		/// Starts as null and is never edited in place here: it is replaced by the value each
		/// static ThreadSafeInvalidationTriggers helper returns.
		/// </summary>
		private ThreadSafeInvalidationTriggers threadSafeInvalidationTriggers;

		internal DocumentNodeSnapshotMultiplexor(Node liveNode) : base(liveNode)
		{
		}

		internal ThreadSafeInvalidationTriggerCollection CreateThreadSafeInvalidationTriggerCollectionOverride()
		{
			// Seeds a new override collection from the triggers currently held in the field.
			return new ThreadSafeInvalidationTriggerCollection(threadSafeInvalidationTriggers);
		}

		internal int GetTriggerCount()
		{
			if (IsShared)
			{
				ThreadSafeInvalidationTriggerCollection threadSafeInvalidationTriggerCollection;
				// Once this session has an override collection for the node, that collection is
				// counted instead of the field.
				if (SessionOverrides.CurrentOverrides.ThreadSafeInvalidationTriggerCollectionMapping.TryGetValue(this, out threadSafeInvalidationTriggerCollection))
					return threadSafeInvalidationTriggerCollection.GetTriggerCount();

				return ThreadSafeInvalidationTriggers.GetTriggerCount(threadSafeInvalidationTriggers);
			}

			return ThreadSafeInvalidationTriggers.GetTriggerCount(threadSafeInvalidationTriggers);
		}

		internal void AddRuntimeInvalidationPropertyTrigger(IThreadSafeInvalidationTarget dependant, PropertyName propertyName)
		{
			if (IsShared)
			{
				// GetOrAdd creates the session's override on the first add or remove, so later
				// changes stay in this session and leave the field untouched.
				var threadSafeInvalidationTriggerCollection = SessionOverrides.CurrentOverrides.ThreadSafeInvalidationTriggerCollectionMapping.GetOrAdd(this, ThreadSafeInvalidationTriggerCollection.CreateOverride);
				threadSafeInvalidationTriggerCollection.AddPropertyTrigger(dependant, propertyName);
				return;
			}

			// Writers are serialized by locking this instance; the helper's returned value
			// replaces the field, and firing reads the field without taking this lock.
			lock (this)
				threadSafeInvalidationTriggers = ThreadSafeInvalidationTriggers.AddPropertyTrigger(threadSafeInvalidationTriggers, dependant, propertyName);
		}

		internal void RemoveRuntimeInvalidationPropertyTrigger(IThreadSafeInvalidationTarget dependant, PropertyName propertyName)
		{
			if (IsShared)
			{
				var threadSafeInvalidationTriggerCollection = SessionOverrides.CurrentOverrides.ThreadSafeInvalidationTriggerCollectionMapping.GetOrAdd(this, ThreadSafeInvalidationTriggerCollection.CreateOverride);
				threadSafeInvalidationTriggerCollection.RemoveRuntimeInvalidationPropertyTrigger(dependant, propertyName);
				return;
			}

			lock (this)
				threadSafeInvalidationTriggers = ThreadSafeInvalidationTriggers.RemovePropertyTrigger(threadSafeInvalidationTriggers, dependant, propertyName);
		}

		internal void AddRuntimeInvalidationSubTreePropertyTrigger(IThreadSafeInvalidationTarget dependant, Type nodeType, PropertyName propertyName)
		{
			if (IsShared)
			{
				var threadSafeInvalidationTriggerCollection = SessionOverrides.CurrentOverrides.ThreadSafeInvalidationTriggerCollectionMapping.GetOrAdd(this, ThreadSafeInvalidationTriggerCollection.CreateOverride);
				threadSafeInvalidationTriggerCollection.AddSubTreeTrigger(dependant, nodeType, propertyName);
				return;
			}

			lock (this)
				threadSafeInvalidationTriggers = ThreadSafeInvalidationTriggers.AddSubTreeTrigger(threadSafeInvalidationTriggers, dependant, nodeType, propertyName);
		}

		internal void RemoveRuntimeInvalidationSubTreePropertyTrigger(IThreadSafeInvalidationTarget target, Type nodeType, PropertyName propertyName)
		{
			if (IsShared)
			{
				var threadSafeInvalidationTriggerCollection = SessionOverrides.CurrentOverrides.ThreadSafeInvalidationTriggerCollectionMapping.GetOrAdd(this, ThreadSafeInvalidationTriggerCollection.CreateOverride);
				threadSafeInvalidationTriggerCollection.RemoveSubTreeTrigger(target, nodeType, propertyName);
				return;
			}

			lock (this)
				threadSafeInvalidationTriggers = ThreadSafeInvalidationTriggers.RemoveSubTreeTrigger(threadSafeInvalidationTriggers, target, nodeType, propertyName);
		}

		private void FireRuntimeInvalidationPropertyTriggers(PropertyName propertyName, Action<IThreadSafeInvalidationTarget> action)
		{
			if (IsShared)
			{
				ThreadSafeInvalidationTriggerCollection threadSafeInvalidationTriggerCollection;
				// Firing makes the same choice as counting: the session override if one exists,
				// otherwise the field.
				if (SessionOverrides.CurrentOverrides.ThreadSafeInvalidationTriggerCollectionMapping.TryGetValue(this, out threadSafeInvalidationTriggerCollection))
					threadSafeInvalidationTriggerCollection.FirePropertyTriggers(propertyName, action);
				else
					ThreadSafeInvalidationTriggers.FirePropertyTriggers(threadSafeInvalidationTriggers, propertyName, action);
				return;
			}

			ThreadSafeInvalidationTriggers.FirePropertyTriggers(threadSafeInvalidationTriggers, propertyName, action);
		}

		private void FireRuntimeInvalidationSubTreePropertyTriggers(DocumentNode changedNode, PropertyName propertyName, Action<IThreadSafeInvalidationTarget> action)
		{
			if (IsShared)
			{
				ThreadSafeInvalidationTriggerCollection threadSafeInvalidationTriggerCollection;
				if (SessionOverrides.CurrentOverrides.ThreadSafeInvalidationTriggerCollectionMapping.TryGetValue(this, out threadSafeInvalidationTriggerCollection))
					threadSafeInvalidationTriggerCollection.FireSubTreeTriggers(changedNode, propertyName, action);
				else
					ThreadSafeInvalidationTriggers.FireSubTreePropertyTriggers(threadSafeInvalidationTriggers, changedNode, propertyName, action);
				return;
			}

			ThreadSafeInvalidationTriggers.FireSubTreePropertyTriggers(threadSafeInvalidationTriggers, changedNode, propertyName, action);
		}

		/// <summary>
		/// Property triggers of this node fire first, then the subtree triggers of this node and
		/// its owners, all given one ChangedProperty built from the live node.
		/// </summary>
		internal void FireRuntimePropertyValueInvalidationTriggers(PropertyName propertyName, DocumentViewKey documentViewKey, InvalidationLevel invalidationLevel, InvalidationReason invalidationReason, bool isUndoableProperty, StreamingTriggerTrace streamingTriggerTrace)
		{
			var liveNode = (DocumentNode)LiveNode;
			// Without a live node nothing fires.
			if (liveNode == null)
				return;

			var changedProperty = new ChangedProperty(liveNode, propertyName, documentViewKey, streamingTriggerTrace);

			FireRuntimeInvalidationPropertyTriggers(propertyName, invalidationTarget => invalidationTarget.OnInvalidationTriggerFired(invalidationLevel, invalidationReason, changedProperty));

			var stopEarly = false;
			var isSubTreeInvalidationOverridden = true;
			// The walk starts at the live node itself, so its own subtree triggers fire before
			// those of each owner above it.
			for (IDocumentNodeOwner parent = liveNode; parent != null; parent = parent.Owner)
			{
				// Once a configuring node has been passed, the walk stops at the next owner that
				// is an IRuntimePropertyValue or a DocumentNode that is not configuring. Example:
				// A (not configuring) owned by B (configuring) owned by C (configuring) owned by D
				// (not configuring): A, B and C fire, and D ends the loop.
				if (parent is IRuntimePropertyValue && stopEarly)
					break;
				if (parent is DocumentNode parentNode)
				{
					if ((parentNode.InternalNodeState & InternalNodeStateInvariants.IsConfiguring) != 0)
					{
						stopEarly = true;
					}
					else if (stopEarly)
					{
						break;
					}

					// The obsolete hook is called on each node until one returns false; higher
					// nodes are then not asked, but their subtree triggers still fire.
					if (isSubTreeInvalidationOverridden)
					{
						isSubTreeInvalidationOverridden = parentNode.OnFiringInvalidationTriggersInSubTree_OBSOLETE_DO_NOT_USE(invalidationLevel, invalidationReason, changedProperty, isUndoableProperty);
					}

					// Each owner's own multiplexor is used, and the live node is passed as the
					// changed node.
					parentNode.DocumentNodeInternals.DocumentNodeSnapshotMultiplexor.FireRuntimeInvalidationSubTreePropertyTriggers(liveNode, propertyName, runtimePropertyValue => runtimePropertyValue.OnInvalidationTriggerFired(invalidationLevel, invalidationReason, changedProperty));
				}
			}
		}

		#region IPostProcessedSharedComponent Members

		public override void Share(SharedComponentFactory sharedComponentFactory)
		{
			base.Share(sharedComponentFactory);
			// Both Share and UnShare register this instance with the factory for post-processing.
			sharedComponentFactory.AddComponentForPostProcessing(this);
		}

		public override void UnShare(SharedComponentFactory sharedComponentFactory)
		{
			base.UnShare(sharedComponentFactory);
			sharedComponentFactory.AddComponentForPostProcessing(this);
		}

		public void PostProcess(SharedComponentFactory sharedComponentFactory)
		{
			if (threadSafeInvalidationTriggers == null)
				return;

			// Replaces the field with a copy made for the factory; with no triggers there is
			// nothing to copy.
			threadSafeInvalidationTriggers = threadSafeInvalidationTriggers.CloneForSharing(sharedComponentFactory);
		}

		#endregion
	}
}
