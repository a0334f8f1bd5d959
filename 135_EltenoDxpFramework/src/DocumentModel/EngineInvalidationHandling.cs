/*
 * Keeps a registry of invalidation targets keyed either by property name or by node type plus
 * property name, and calls a caller-supplied action for each target registered under a changed
 * property. ThreadSafeInvalidationTriggers never changes its fields after construction: each add
 * or remove returns a new instance, and null stands for a registry with no triggers.
 * ThreadSafeInvalidationTriggerCollection holds the current instance in one field. Its add and
 * remove methods compute a replacement under a lock on the collection and assign it, while its
 * fire, count and emptiness methods read the field without locking. Sub-tree triggers match a
 * changed node whose runtime class, or any of its base classes, equals the registered node type.
 */
using System;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.ThreadContext;
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using System.Collections.Generic;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// Mutable holder around an immutable trigger registry; the held registry may be null, and
    /// every static helper it calls treats null as empty.
    /// </summary>
    internal class ThreadSafeInvalidationTriggerCollection
    {
        /// <summary>
        /// Replaced as a whole on each add or remove; null means no triggers of either kind.
        /// </summary>
        private ThreadSafeInvalidationTriggers threadSafeInvalidationTriggers;

        /// <summary>
        /// The initial registry may be null for a collection that starts empty.
        /// </summary>
        public ThreadSafeInvalidationTriggerCollection(ThreadSafeInvalidationTriggers threadSafeInvalidationTriggers)
        {
            this.threadSafeInvalidationTriggers = threadSafeInvalidationTriggers;
        }

        public int GetTriggerCount()
        {
            // Goes through the static overload so that a null registry counts as 0.
            return ThreadSafeInvalidationTriggers.GetTriggerCount(threadSafeInvalidationTriggers);
        }

        public static ThreadSafeInvalidationTriggerCollection CreateOverride(DocumentNodeSnapshotMultiplexor snapshotMultiplexor)
        {
            return snapshotMultiplexor.CreateThreadSafeInvalidationTriggerCollectionOverride();
        }

        /// <summary>
        /// Adds a thread safe property trigger to the invalidation trigger list.
        /// </summary>
        /// <param name="target">The target to which the invalidation trigger shall be added.</param>
        /// <param name="propertyName">The name of the property that triggers invalidation.</param>
        public void AddPropertyTrigger(IThreadSafeInvalidationTarget target, PropertyName propertyName)
        {
            // The lock covers the read of the field, the computation of the new registry and the
            // assignment, so two concurrent adds cannot both start from the same instance and lose
            // one of the triggers.
            lock (this)
            {
                threadSafeInvalidationTriggers = ThreadSafeInvalidationTriggers.AddPropertyTrigger(threadSafeInvalidationTriggers, target, propertyName);
            }
        }

        /// <summary>
        /// Tears down a thread safe property trigger.
        /// </summary>
        public void RemoveRuntimeInvalidationPropertyTrigger(IThreadSafeInvalidationTarget dependant, PropertyName propertyName)
        {
            // Uses the same locking as the add methods; a missing trigger raises
            // InvalidOperationException from the static helper, and the field keeps its old value
            // because the assignment never runs.
            lock (this)
            {
                threadSafeInvalidationTriggers = ThreadSafeInvalidationTriggers.RemovePropertyTrigger(threadSafeInvalidationTriggers, dependant, propertyName);
            }
        }

        /// <summary>
        /// Adds a sub-tree trigger to the invalidation trigger list.
        /// </summary>
        public void AddSubTreeTrigger(IThreadSafeInvalidationTarget dependant, Type nodeType, PropertyName propertyName)
        {
            lock (this)
            {
                threadSafeInvalidationTriggers = ThreadSafeInvalidationTriggers.AddSubTreeTrigger(threadSafeInvalidationTriggers, dependant, nodeType, propertyName);
            }
        }

        /// <summary>
        /// Tears down a sub-tree trigger.
        /// </summary>
        public void RemoveSubTreeTrigger(IThreadSafeInvalidationTarget dependant, Type nodeType, PropertyName propertyName)
        {
            lock (this)
            {
                threadSafeInvalidationTriggers = ThreadSafeInvalidationTriggers.RemoveSubTreeTrigger(threadSafeInvalidationTriggers, dependant, nodeType, propertyName);
            }
        }

        /// <summary>
        /// Fires the property triggers for the given property.
        /// </summary>
        public void FirePropertyTriggers(PropertyName propertyName, Action<IThreadSafeInvalidationTarget> action)
        {
            // Runs without the lock: the field is read once and the helper walks that instance, so
            // a concurrent add or remove swaps the field to another instance without changing
            // which instance this call walks.
            ThreadSafeInvalidationTriggers.FirePropertyTriggers(threadSafeInvalidationTriggers, propertyName, action);
        }

        /// <summary>
        /// Fires the sub-tree triggers for the given node and property.
        /// </summary>
        public void FireSubTreeTriggers(DocumentNode changedNode, PropertyName propertyName, Action<IThreadSafeInvalidationTarget> action)
        {
            ThreadSafeInvalidationTriggers.FireSubTreePropertyTriggers(threadSafeInvalidationTriggers, changedNode, propertyName, action);
        }

        public bool IsEmpty()
        {
            // Emptiness here is purely a null check on the field, so any non-null registry is
            // reported as non-empty.
            return ThreadSafeInvalidationTriggers.IsEmpty(threadSafeInvalidationTriggers);
        }
    }

    /// <summary>
    /// Immutable pair of trigger arrays; each entry maps a key to an immutable dictionary whose
    /// keys are the targets to notify. Instance methods build new instances, and the static
    /// wrappers handle the null registry.
    /// </summary>
    internal class ThreadSafeInvalidationTriggers
    {
        /// <summary>
        /// Either array may be null when no trigger of that kind exists.
        /// </summary>
        private readonly KeyValuePair<PropertyName, System.Collections.Immutable.ImmutableDictionary<IThreadSafeInvalidationTarget, int>>[] propertyTriggers;
        private readonly KeyValuePair<SubTreeTriggerKey, System.Collections.Immutable.ImmutableDictionary<IThreadSafeInvalidationTarget, int>>[] subTreeTriggers;

        /// <summary>
        /// Initializes the triggers with the given property and sub-tree trigger arrays.
        /// </summary>
        private ThreadSafeInvalidationTriggers(KeyValuePair<PropertyName, System.Collections.Immutable.ImmutableDictionary<IThreadSafeInvalidationTarget, int>>[] propertyTriggers, KeyValuePair<SubTreeTriggerKey, System.Collections.Immutable.ImmutableDictionary<IThreadSafeInvalidationTarget, int>>[] subTreeTriggers)
        {
            this.propertyTriggers = propertyTriggers;
            this.subTreeTriggers = subTreeTriggers;
        }

        public static int GetTriggerCount(ThreadSafeInvalidationTriggers threadSafeInvalidationTriggers)
        {
            if (threadSafeInvalidationTriggers == null)
                return 0;

            return threadSafeInvalidationTriggers.GetTriggerCount();
        }

        private int GetTriggerCount()
        {
            int count = 0;
            // The registry's count is the sum over both arrays; the counting itself is done by
            // InvalidationTriggerArray.
            count += InvalidationTriggerArray<PropertyName>.GetTriggerCount(propertyTriggers);
            count += InvalidationTriggerArray<SubTreeTriggerKey>.GetTriggerCount(subTreeTriggers);

            return count;
        }

        /// <summary>
        /// Optimized as it's called both with and without locking on a non-immutable trigger.
        /// </summary>
		public static ThreadSafeInvalidationTriggers AddPropertyTrigger(ThreadSafeInvalidationTriggers threadSafeInvalidationTriggers, IThreadSafeInvalidationTarget target, PropertyName propertyName)
        {
            if (threadSafeInvalidationTriggers == null)
                return new ThreadSafeInvalidationTriggers(InvalidationTriggerArray<PropertyName>.CreateSingletonArray(propertyName, target), null);

            return threadSafeInvalidationTriggers.AddPropertyTrigger(target, propertyName);
        }

        private ThreadSafeInvalidationTriggers AddPropertyTrigger(IThreadSafeInvalidationTarget target, PropertyName propertyName)
        {
            // The sub-tree array is handed unchanged to the new instance, which works because
            // neither instance ever reassigns its fields.
            return new ThreadSafeInvalidationTriggers(InvalidationTriggerArray<PropertyName>.Add(propertyTriggers, target, propertyName), subTreeTriggers);
        }

        private static InvalidOperationException PropertyTriggerDoesNotExist(PropertyName propertyName)
        {
            // The property's name goes into the message so that the failing teardown can be
            // identified.
            return Elteno.Dxp.Internal.Utilities.ExceptionHelper.InvalidOperation("Attempt to tear down non-existing thread safe invalidation property trigger on property '" + propertyName.Internals.Name + "'.");
        }

        /// <summary>
        /// Optimized as it's called both with and without locking on a non-immutable trigger.
        /// </summary>
		public static ThreadSafeInvalidationTriggers RemovePropertyTrigger(ThreadSafeInvalidationTriggers threadSafeInvalidationTriggers, IThreadSafeInvalidationTarget target, PropertyName propertyName)
        {
            if (threadSafeInvalidationTriggers == null)
            {
                // Removing from an empty registry is always an error, never a no-op.
                throw PropertyTriggerDoesNotExist(propertyName);
            }

            return threadSafeInvalidationTriggers.RemovePropertyTrigger(target, propertyName);
        }

        private ThreadSafeInvalidationTriggers RemovePropertyTrigger(IThreadSafeInvalidationTarget target, PropertyName propertyName)
        {
            var newTriggerList = InvalidationTriggerArray<PropertyName>.Remove(propertyTriggers, target, propertyName, PropertyTriggerDoesNotExist);

            // Collapsing to null when both kinds are gone keeps IsEmpty, which only checks for
            // null, accurate. For example, if removing the last property trigger returns a null
            // array and there is no sub-tree array, the whole registry becomes null.
            if (newTriggerList == null && subTreeTriggers == null)
                return null;

            return new ThreadSafeInvalidationTriggers(newTriggerList, subTreeTriggers);
        }

        /// <summary>
        /// Optimized as it's called both with and without locking on a non-immutable trigger.
        /// </summary>
		public static void FirePropertyTriggers(ThreadSafeInvalidationTriggers threadSafeInvalidationTriggers, PropertyName propertyName, Action<IThreadSafeInvalidationTarget> action)
        {
            if (threadSafeInvalidationTriggers == null)
                return;

            threadSafeInvalidationTriggers.FirePropertyTriggers(propertyName, action);
        }

        private void FirePropertyTriggers(PropertyName propertyName, Action<IThreadSafeInvalidationTarget> action)
        {
            if (propertyTriggers == null)
                return;
            
            for (int i = 0; i < propertyTriggers.Length; i++)
            {
                var trigger = propertyTriggers[i];
                // Every entry whose key equals the property fires, and the action runs once for
                // each target key in that entry's dictionary; the int values are not read.
                if (trigger.Key == propertyName)
                {
                    foreach (var it in trigger.Value.Keys)
                    {
                        action(it);
                    }
                }
            }
        }

        internal static ThreadSafeInvalidationTriggers AddSubTreeTrigger(ThreadSafeInvalidationTriggers threadSafeInvalidationTriggers, IThreadSafeInvalidationTarget target, Type nodeType, PropertyName propertyName)
        {
            // The key is built before the null check so that both paths use the same value.
            SubTreeTriggerKey subTreeTriggerKey = new SubTreeTriggerKey(nodeType, propertyName);
            if (threadSafeInvalidationTriggers == null)
            {
                var trigger = InvalidationTriggerArray<SubTreeTriggerKey>.CreateSingletonArray(subTreeTriggerKey, target);
                // The property side stays null here; only the sub-tree side is populated.
                return new ThreadSafeInvalidationTriggers(null, trigger);
            }
            return threadSafeInvalidationTriggers.AddSubTreeTrigger(target, subTreeTriggerKey);
        }

        private ThreadSafeInvalidationTriggers AddSubTreeTrigger(IThreadSafeInvalidationTarget target, SubTreeTriggerKey key)
        {
            var newTriggerList = InvalidationTriggerArray<SubTreeTriggerKey>.Add(subTreeTriggers, target, key);
            // The property array is shared unchanged with the new instance.
            return new ThreadSafeInvalidationTriggers(propertyTriggers, newTriggerList);
        }

        
        private static InvalidOperationException SubTreeTriggerDoesNotExist(SubTreeTriggerKey key)
        {
            PropertyName propertyName = key.PropertyName;
            // Only the property name goes into the message; the node type is not reported.
            return Elteno.Dxp.Internal.Utilities.ExceptionHelper.InvalidOperation("Attempt to tear down non-existing thread safe invalidation sub tree trigger on property '" + propertyName.Internals.Name + "'.");
        }

        internal static ThreadSafeInvalidationTriggers RemoveSubTreeTrigger(ThreadSafeInvalidationTriggers threadSafeInvalidationTriggers, IThreadSafeInvalidationTarget target, Type nodeType, PropertyName propertyName)
        {

            SubTreeTriggerKey key = new SubTreeTriggerKey(nodeType, propertyName);
            if (threadSafeInvalidationTriggers == null)
            {
                throw SubTreeTriggerDoesNotExist(key);
            }
            return threadSafeInvalidationTriggers.RemoveSubTreeTrigger(target, key);
        }

        private ThreadSafeInvalidationTriggers RemoveSubTreeTrigger(IThreadSafeInvalidationTarget target, SubTreeTriggerKey key)
        {
            var newTriggerList = InvalidationTriggerArray<SubTreeTriggerKey>.Remove(subTreeTriggers, target, key, SubTreeTriggerDoesNotExist);
            
            // Mirrors property removal: the registry becomes null only when neither kind of
            // trigger is left.
            if (newTriggerList == null && propertyTriggers == null)
                return null;

            return new ThreadSafeInvalidationTriggers(propertyTriggers, newTriggerList);
        }

        /// <summary>
        /// Optimized as it's called both with and without locking on a non-immutable trigger.
        /// </summary>
		public static void FireSubTreePropertyTriggers(ThreadSafeInvalidationTriggers threadSafeInvalidationTriggers, DocumentNode changedNode, PropertyName propertyName, Action<IThreadSafeInvalidationTarget> action)
		{
            if (threadSafeInvalidationTriggers == null)
                return;

            threadSafeInvalidationTriggers.FireSubTreePropertyTriggers(changedNode, propertyName, action);
        }

        private void FireSubTreePropertyTriggers(DocumentNode changedNode, PropertyName propertyName, Action<IThreadSafeInvalidationTarget> action)
        {
            if (subTreeTriggers == null)
                return;
            
            for (int i = 0; i < subTreeTriggers.Length; i++)
            {
                var triggerList = subTreeTriggers[i];
                var key = triggerList.Key;
                var triggers = triggerList.Value;
                // The property must match first; only then is the node's class chain checked.
                if (key.PropertyName == propertyName)
                {
                    // Walks from the node's runtime class up through BaseType until it reaches
                    // null, so a trigger registered for a base class fires for nodes of every
                    // derived class. For example, a key for class B fires when a node of class D,
                    // which derives from B, changes, but a key for D does not fire for a plain B
                    // node. Interfaces never appear in this chain, so a key whose type is an
                    // interface never matches.
                    for (Type type = changedNode.GetType(); type != null; type = type.BaseType)
                    {
                        // Each class appears once in the chain, so a single entry fires its
                        // targets at most once per call.
                        if (key.NodeType == type)
                        {
                            foreach (var it in triggers.Keys)
                            {
                                action(it);
                            }
                        }
                    }
                }
            }
        }

        public static bool IsEmpty(ThreadSafeInvalidationTriggers threadSafeInvalidationTriggers)
        {
            // Because emptiness is only a null check, the remove paths return null rather than an
            // instance with two null arrays.
            return threadSafeInvalidationTriggers == null;
        }

        public ThreadSafeInvalidationTriggers CloneForSharing(Elteno.Dxp.Framework.DocumentModel.State.SharedComponentFactory sharedComponentFactory)
        {
            var clonedPropertyTriggers = InvalidationTriggerArray<PropertyName>.CloneForSharing(propertyTriggers, sharedComponentFactory);
            var clonedSubTreeTriggers = InvalidationTriggerArray<SubTreeTriggerKey>.CloneForSharing(subTreeTriggers, sharedComponentFactory);
            // The result is always a new non-null instance, so IsEmpty never reports a clone as
            // empty.
            return new ThreadSafeInvalidationTriggers(clonedPropertyTriggers, clonedSubTreeTriggers);
        }
        
        /// <summary>
        /// Value key for sub-tree triggers; two keys are equal only when both the node type and the
        /// property name are equal, and the hash combines the same two fields through a value tuple
        /// so that equal keys hash alike.
        /// </summary>
        private struct SubTreeTriggerKey : IEquatable<SubTreeTriggerKey>
        {
            private readonly Type nodeType;
            private readonly PropertyName propertyName;

            public SubTreeTriggerKey(Type nodeType, PropertyName propertyName)
            {
                this.nodeType = nodeType;
                this.propertyName = propertyName;
            }

            public override bool Equals(object obj)
            {
                return obj is SubTreeTriggerKey && Equals((SubTreeTriggerKey)obj);
            }

            public bool Equals(SubTreeTriggerKey other)
            {
                return propertyName == other.propertyName && nodeType == other.nodeType;
            }

            public override int GetHashCode()
            {
                return (propertyName, nodeType).GetHashCode();
            }

            public Type NodeType => nodeType;

            public PropertyName PropertyName => propertyName;
        }
    }
}
