using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.DocumentModel.Triggers;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// A node's triggers are event listeners on the node's properties or nodes in the subtree spanned by the node.
    /// <para>
    /// Property triggers listen for property changes to a certain <see cref="PropertyName"/>. To create a property trigger,
    /// first use the <see cref="CreatePropertyTrigger(DocumentNode, PropertyName[])"/> method. Next choose from the following property
    /// trigger variations (read the description of each variation to understand when to use which variation) using static methods on <see cref="Trigger"/>:
    /// <ul>
    /// <li>Mutable reference trigger. Use <see cref="CreateMutablePropertyTrigger{T}(DocumentNode, PropertyName, PropertyName[])"/>.</li>
    /// <li>Complex mutable reference trigger. Use <see cref="O:CreateMutablePropertyTrigger{T}(DocumentNode, PropertyName, ReferenceTriggerDeclarer{T})"/>.</li>
    /// </ul>
    /// </para>
    /// <para>
    /// SubTree property triggers listens for property changes to nodes within the subtree spanned by the node - the node listens to changes on its
    /// own map. To hook up a subtree property trigger, use <see cref="CreateSubTreeTrigger(DocumentNode, Type, PropertyName[])"/>.
    /// </para>
    /// <para>
    /// If more than one trigger is needed, use <see cref="CreateCompositeTrigger(Trigger[])"/>. This method takes a collection of triggers and returns
    /// one composite trigger firing if any the original triggers are fired.
    /// </para>
    /// </summary>
    /// <example>
    /// The example below creates a <see cref="RowCountNode"/> which reacts on changes to a <see cref="DataTable"/> and returns the row count.
    /// <code source="Examples/CSharp/Framework/StateManagement.cs" region="Example_StateManagement_Triggers_RowCountNodeExample" lang="cs" title="Using Triggers" />
    /// </example>
    [ApiVersion("2.0")]
    public abstract class Trigger : ISharedComponent
    {
        /// <summary>
        /// A trigger that never fires.
        /// </summary>
        [ApiVersion("2.0")]
        public static readonly Trigger NeverTrigger =
            CreateCompositeTrigger();

        [DoNotUseOutsideAssembly]
        internal abstract void AddExternal(ExternalEventHandlerConnection externalEventHandlerConnection);

        [DoNotUseOutsideAssembly]
        internal abstract void RemoveExternal(ExternalEventHandlerConnection externalEventHandlerConnection);

        [DoNotUseOutsideAssembly]
        internal abstract void AddRuntimePropertyValueDependencies(IThreadSafeInvalidationTarget runtimePropertyValue);

        [DoNotUseOutsideAssembly]
        internal abstract void RemoveRuntimePropertyValueDependencies(IThreadSafeInvalidationTarget runtimePropertyValue);

        [DoNotUseOutsideAssembly]
        internal abstract void AddInternal(InternalEventHandlerConnection internalEventHandlerConnection);

        [DoNotUseOutsideAssembly]
        internal abstract void RemoveInternal(InternalEventHandlerConnection internalEventHandlerConnection);

        [DoNotUseOutsideAssembly]
        internal abstract void ApplyToNode(Action<Node> action);

        internal static void ValidateTriggersMayBeSetUp(DocumentNode node)
        {
            // Only these states allow triggers to be set up. Any other state throws.
            switch (node.InternalNodeState)
            {
                case InternalNodeState.Configuring:
                case InternalNodeState.Attached:
                case InternalNodeState.RuntimeAttached:
                case InternalNodeState.Reconfiguring:
                case InternalNodeState.ConfiguringForRuntimeAttach:
                case InternalNodeState.Snapshot:
                case InternalNodeState.Shared:
                case InternalNodeState.SharedRuntimeAttached:
                case InternalNodeState.SharedSnapshot:
                    break;
                default:
                    throw new InvalidOperationException(Localization.Format(
                        "Attempt to setup an event trigger on a node '{0}' that is in state '{1}'.",
                        node.GetType().FullName, node.InternalNodeState));
            }
        }

        /// <summary>
        /// Declarer that ignores the node and always yields NeverTrigger.
        /// </summary>
        internal static StatelessDependencyDeclarer StatelessNeverTrigger =
            new StatelessDependencyDeclarer(StatelessNeverTrigger_);

        private static Trigger StatelessNeverTrigger_(DocumentNode node)
        {
            return NeverTrigger;
        }

        #region External API

        /// <summary>
        /// Property trigger that listens on changes to the given node's property with the given property names.
        /// Properties - whose names are specified in the correct parameter - belong to the given node. 
        /// </summary>
        /// <param name="node">The node on which the changes are listened.</param>
        /// <param name="propertyNames">The names of the properties to listen on.</param>
        /// <returns>A property trigger that the given node listens on.</returns>
        [ApiVersion("2.0")]
        public static Trigger CreatePropertyTrigger(DocumentNode node, params PropertyName[] propertyNames)
        {
            // A single name takes the specialised single-property path. A null or multi-name array
            // is passed unchanged to the general PropertyTrigger.
            if (propertyNames != null && propertyNames.Length == 1)
                return SinglePropertyTrigger.InternalCreate(node, propertyNames[0]);
            return PropertyTrigger.InternalCreate(node, propertyNames);
        }

        /// <summary>
        /// Trigger that listens on changes within the subtree spanned by the given node.
        /// Changes to nodes of the given type are tracked by the node where the trigger is attached.
        /// Changes to other node types are not.
        /// </summary>
        /// <param name="node">The node on which the changes are listened.</param>
        /// <param name="nodeType">The type of the nodes whose changes are listened.</param>
        /// <param name="propertyNames">The names of the properties to listen on.</param>
        /// <returns>A property trigger that the given node listens on.</returns>
        [ApiVersion("2.0")]
        public static Trigger CreateSubTreeTrigger(DocumentNode node, Type nodeType, params PropertyName[] propertyNames)
        {
            // Same single-name shortcut as for property triggers.
            if (propertyNames != null && propertyNames.Length == 1)
                return new SingleSubTreeTrigger(node, nodeType, propertyNames[0]);
            return SubTreeTrigger.InternalCreate(node, nodeType, propertyNames);
        }

        /// <summary>
        /// Composite trigger fires when any of the triggers in the given array of triggers fires.
        /// </summary>
        /// <param name="triggers">The list of triggers where the node will listen for changes.</param>
        /// <returns>A new Trigger object representing the composite trigger.</returns>
        [ApiVersion("2.0")]
        public static Trigger CreateCompositeTrigger(params Trigger[] triggers)
        {
            // A null array yields the shared never-firing trigger rather than an empty composite.
            if (triggers == null)
                return NeverTrigger;
            // A lone non-null trigger is returned as is, with no wrapper. A lone null element
            // still goes to CompositeTrigger.
            if (triggers.Length == 1 && triggers[0] != null)
                return triggers[0];
            return CompositeTrigger.InternalCreate(triggers);
        }

        /// <summary>
        /// Mutable reference trigger. Listens on changes on the value of a node's RuntimePropertyValue and its deeply dependant 
        /// RuntimePropertyValues for runtime property values of, primarily, <see cref="DataTable"/>, <see cref="Marking"/>, 
        /// <see cref="DataTableProperty"/>, <see cref="Column"/>, <see cref="DataSourceEntity"/>, and <see cref="CVariable"/>.
        /// </summary>
        /// <typeparam name="T">The type of the RuntimePropertyValue which the node should hook up to.</typeparam>
        /// <param name="node">The node hooking up to a RuntimePropertyValue, and having the trigger.</param>
        /// <param name="propertyName">The name of the property on the node containing the RuntimePropertyValue which this node should hook up to.</param>
        /// <param name="declarer">
        /// The declarer of a trigger. It is invoked if the value of the hooked up RuntimePropertyValue changes.
        /// Use any of the methods that create triggers as the return value in the declarer delegate.
        /// </param>
        /// <returns>A mutable reference trigger.</returns>
        [ApiVersion("2.0")]
        public static Trigger CreateMutablePropertyTrigger<T>(DocumentNode node, PropertyName propertyName, ReferenceTriggerDeclarer<T> declarer)
        {
            return MutablePropertyTrigger<T>.InternalCreate(node, propertyName, declarer);
        }

        // NOTE: This method only exists for backwards compatibility - DO NOT USE.
        internal static MutablePropertyTrigger<T> CreateMutablePropertyTrigger_OLD_DO_NOT_USE<T>(
            DocumentNode node, PropertyName propertyName, ReferenceTriggerDeclarer<T> declarer)
        {
            return MutablePropertyTrigger<T>.InternalCreate(node, propertyName, declarer);
        }

        /// <summary>
        /// Mutable reference trigger. Listens on changes on the value of a node's RuntimePropertyValue and its deeply dependant 
        /// RuntimePropertyValues for runtime property values of, primarily, <see cref="DataTable"/>, <see cref="Marking"/>, 
        /// <see cref="DataTableProperty"/>, <see cref="Column"/>, <see cref="DataSourceEntity"/>, and <see cref="CVariable"/>.
        /// The method <see cref="Node.ChangeRuntimeValue{T}(PropertyName, System.Func{T,T}, System.Func{T}, System.Func{T, bool})"/> can 
        /// be used to execute the action that causes the triggering of the trigger.
        /// </summary>
        /// <typeparam name="T">The type of the RuntimePropertyValue which this node should hook up to.</typeparam>
        /// <param name="node">The node hooking up to a RuntimePropertyValue, and having the trigger.</param>
        /// <param name="propertyName">The name of the property on the node containing the RuntimePropertyValue which this node should hook up to.</param>
        /// <param name="triggeringPropertyNames">The names of the properties of the referenced node which triggers this trigger.</param>
        /// <returns>A mutable reference trigger.</returns>
        [ApiVersion("2.0")]
        public static Trigger CreateMutablePropertyTrigger<T>(DocumentNode node, PropertyName propertyName, params PropertyName[] triggeringPropertyNames)
            where T : DocumentNode
        {
            // Each time the referenced value changes, listen on the referenced node's named
            // properties.
            return
                CreateMutablePropertyTrigger<T>(
                    node,
                    propertyName,
                    referencedNode => CreatePropertyTrigger(
                        referencedNode,
                        triggeringPropertyNames));
        }

        #endregion

        /// <summary>
        /// Every trigger instance is counted in the performance counters when it is created.
        /// </summary>
        internal Trigger()
        {
            CorePerformanceCounters.DocumentModelFramework.TriggerCreated();
        }

        internal static void AddInternal(
            Trigger trigger, InternalEventHandlerConnection internalEventHandlerConnection)
        {
            trigger.AddInternal(internalEventHandlerConnection);
        }

        internal static void RemoveInternal(
            Trigger trigger, InternalEventHandlerConnection internalEventHandlerConnection)
        {
            trigger.RemoveInternal(internalEventHandlerConnection);
        }

        internal static void AddExternal(
            Trigger trigger, ExternalEventHandlerConnection externalEventHandlerConnection)
        {
            trigger.AddExternal(externalEventHandlerConnection);
        }

        internal static void RemoveExternal(
            Trigger trigger, ExternalEventHandlerConnection externalEventHandlerConnection)
        {
            trigger.RemoveExternal(externalEventHandlerConnection);
        }

        internal static void AddInvalidation(
            Trigger trigger, IThreadSafeInvalidationTarget invalidationTarget)
        {
            trigger.AddRuntimePropertyValueDependencies(invalidationTarget);
        }

        internal static void RemoveInvalidation(
            Trigger trigger, IThreadSafeInvalidationTarget invalidationTarget)
        {
            trigger.RemoveRuntimePropertyValueDependencies(invalidationTarget);
        }

        /// <summary>
        /// The base type has no per-instance state to adapt. Subclasses override this to move their
        /// parts into shared form.
        /// </summary>
        internal virtual void AdaptForSharing(SharedComponentFactory sharedComponentFactory)
        { }

        /// <summary>
        /// Sharing adapts this instance in place and returns the same object, not a copy.
        /// </summary>
        ISharedComponent ISharedComponent.ToShared(SharedComponentFactory sharedComponentFactory)
        {
            AdaptForSharing(sharedComponentFactory);
            return (ISharedComponent)this;
        }

        ISharedComponent ISharedComponent.FromShared(SharedComponentFactory sharedComponentFactory)
        {
            // Unsharing reuses the ToShared path, so both directions run the same AdaptForSharing.
            return ((ISharedComponent)this).ToShared(sharedComponentFactory);
        }

        void ISharedComponent.RemoveSessionOverrides()
        { }
    }

    [DoNotUseOutsideAssembly]
    internal class Triggers<T> : ISharedComponent
        where T : class, ISharedComponent
    {
        private IDictionary<PropertyName, IBag<T>> propertyTriggers;
        private IDictionary<KeyValuePair<Type, PropertyName>, IBag<T>> subTreePropertyTriggers;

        internal Triggers()
        { }

        internal Triggers(SharedTriggers<T> sharedTriggers, SharedComponentFactory sharedComponentFactory)
            : this((Triggers<T>)sharedTriggers, sharedComponentFactory)
        { }

        /// <summary>
        /// Copies both dictionaries. When going to shared form, each bag is wrapped in a SharedBag
        /// inside a SharedDictionary. When coming back, each bag is rebuilt through the factory
        /// inside a LinearSearchDictionary. A null dictionary stays null, so Has*Triggers keeps its
        /// value.
        /// </summary>
        protected Triggers(Triggers<T> triggers, SharedComponentFactory sharedComponentFactory)
        {
            if (triggers.propertyTriggers != null)
            {
                Dictionary<PropertyName, IBag<T>> dictionary = new Dictionary<PropertyName, IBag<T>>();
                foreach (KeyValuePair<PropertyName, IBag<T>> entry in triggers.propertyTriggers)
                {
                    if (sharedComponentFactory.IsToShared)
                        dictionary.Add(entry.Key, new SharedBag<T>(entry.Value, sharedComponentFactory));
                    else
                        dictionary.Add(entry.Key, CreateBag(entry.Value, sharedComponentFactory));
                }

                if (sharedComponentFactory.IsToShared)
                    propertyTriggers = new SharedDictionary<PropertyName, IBag<T>>(dictionary);
                else
                    propertyTriggers = new LinearSearchDictionary<PropertyName, IBag<T>>(dictionary, EqualityComparer<PropertyName>.Default);
            }
            else
                propertyTriggers = null;

            if (triggers.subTreePropertyTriggers != null)
            {
                // The subtree keys need the pair comparer, so lookups by (type, name) match on
                // contents.
                Dictionary<KeyValuePair<Type, PropertyName>, IBag<T>> dictionary =
                    new Dictionary<KeyValuePair<Type, PropertyName>, IBag<T>>(
                        KeyValuePairEqualityComparer<Type, PropertyName>.Instance);
                foreach (KeyValuePair<KeyValuePair<Type, PropertyName>, IBag<T>> dictionaryEntry in triggers.subTreePropertyTriggers)
                {
                    if (sharedComponentFactory.IsToShared)
                        dictionary.Add(dictionaryEntry.Key, new SharedBag<T>(dictionaryEntry.Value, sharedComponentFactory));
                    else
                        dictionary.Add(dictionaryEntry.Key, CreateBag(dictionaryEntry.Value, sharedComponentFactory));
                }

                if (sharedComponentFactory.IsToShared)
                    subTreePropertyTriggers = new SharedDictionary<KeyValuePair<Type, PropertyName>, IBag<T>>(dictionary);
                else
                    subTreePropertyTriggers = new LinearSearchDictionary<KeyValuePair<Type, PropertyName>, IBag<T>>(
                        dictionary,
                        KeyValuePairEqualityComparer<Type, PropertyName>.Instance);
            }
            else
                subTreePropertyTriggers = null;
        }

        /// <summary>
        /// True when a dictionary is missing or present but empty. Checking goes through the Has*
        /// properties first so the lazy getters do not allocate.
        /// </summary>
        internal bool IsEmpty
        {
            get { return PropertyTriggersIsEmpty && SubTreePropertyTriggersIsEmpty; }
        }

        /// <summary>
        /// Virtual so the shared subclass can answer from its own storage.
        /// </summary>
        internal virtual bool HasPropertyTriggers
        {
            get { return propertyTriggers != null; }
        }

        internal int NoOfTriggers
        {
            get
            {
                int noOfTriggers = 0;

                if ( HasPropertyTriggers )
                {
                    foreach ( IBag<T> entries in PropertyTriggers.Values )
                    {
                        // Count by multiplicity, so one dependant added three times to the same
                        // property counts as 3.
                        foreach ( T dependant in entries )
                            noOfTriggers += entries.GetMultiplicity( dependant );
                    }
                }

                if ( HasSubTreePropertyTriggers )
                {
                    foreach ( IBag<T> entries in SubTreePropertyTriggers.Values )
                    {
                        foreach ( T dependant in entries )
                            noOfTriggers += entries.GetMultiplicity( dependant );
                    }
                }

                return noOfTriggers;
            }
        }

        internal virtual bool HasSubTreePropertyTriggers
        {
            get { return subTreePropertyTriggers != null; }
        }

        /// <summary>
        /// Created lazily on first access, so merely reading this property makes
        /// HasPropertyTriggers true. Test HasPropertyTriggers first when only reading.
        /// </summary>
        protected virtual IDictionary<PropertyName, IBag<T>> PropertyTriggers
        {
            get
            {
                if (propertyTriggers == null)
                    propertyTriggers = new LinearSearchDictionary<PropertyName, IBag<T>>();
                return propertyTriggers;
            }
        }

        /// <summary>
        /// Same lazy creation as PropertyTriggers.
        /// </summary>
        protected virtual IDictionary<KeyValuePair<Type, PropertyName>, IBag<T>> SubTreePropertyTriggers
        {
            get
            {
                if (subTreePropertyTriggers == null)
                    subTreePropertyTriggers = new LinearSearchDictionary<KeyValuePair<Type, PropertyName>, IBag<T>>(KeyValuePairEqualityComparer<Type, PropertyName>.Instance);
                return subTreePropertyTriggers;
            }
        }

        private bool SubTreePropertyTriggersIsEmpty
        {
            get { return (!HasSubTreePropertyTriggers || SubTreePropertyTriggers.Count == 0); }
        }

        private bool PropertyTriggersIsEmpty
        {
            get { return (!HasPropertyTriggers || PropertyTriggers.Count == 0); }
        }

        #region ISharedComponent Members

        /// <summary>
        /// Shares by copying into a new SharedTriggers and leaves this instance unchanged.
        /// </summary>
        public ISharedComponent ToShared(SharedComponentFactory sharedComponentFactory)
        {
            return new SharedTriggers<T>(this, sharedComponentFactory);
        }

        ISharedComponent ISharedComponent.FromShared(SharedComponentFactory sharedComponentFactory)
        {
            return FromSharedCore(sharedComponentFactory);
        }

        /// <summary>
        /// Shared dictionaries drop their own overrides. Otherwise the overrides are held per
        /// session and cleared there.
        /// </summary>
        void ISharedComponent.RemoveSessionOverrides()
        {

            SharedDictionary<PropertyName, IBag<T>> propertyTriggersDictionary = propertyTriggers as SharedDictionary<PropertyName, IBag<T>>;
            if (propertyTriggersDictionary != null)
                propertyTriggersDictionary.RemoveSessionOverrides();
            else
                SessionOverrides.CurrentOverrides.RemovePropertyTriggers(this);


            SharedDictionary<KeyValuePair<Type, PropertyName>, IBag<T>> subTreePropertyTriggersDictionary = subTreePropertyTriggers as SharedDictionary<KeyValuePair<Type, PropertyName>, IBag<T>>;
            if (subTreePropertyTriggersDictionary != null)
                subTreePropertyTriggersDictionary.RemoveSessionOverrides();
            else
                SessionOverrides.CurrentOverrides.RemoveSubTreePropertyTriggers(this);
        }
        #endregion

        #region Property triggers

        internal void AddPropertyTrigger(T dependant, PropertyName propertyName)
        {
            IDictionary<PropertyName, IBag<T>> dictionary = PropertyTriggers;
            IBag<T> dependants;
            if (!dictionary.TryGetValue(propertyName, out dependants))
            {
                // Property listeners are compared by reference, so two listeners that are equal
                // but distinct are counted separately. Adding the same instance twice raises its
                // multiplicity instead of adding a second entry.
                dependants = new Bag<T>(1, ReferenceEqualityComparer<T>.Default);
                dictionary.Add(propertyName, dependants);
            }
            dependants.Add(dependant);
        }

        internal void RemovePropertyTrigger(T dependant, PropertyName propertyName)
        {
            IDictionary<PropertyName, IBag<T>> dictionary = PropertyTriggers;
            IBag<T> dependants;
            if (dictionary.TryGetValue(propertyName, out dependants))
            {
                dependants.Remove(dependant);
                // Drop the empty bag, so IsEmpty and ValidateNoEventTriggers see only properties
                // that still have listeners.
                if (dependants.Count == 0)
                    dictionary.Remove(propertyName);
            }
            else
                throw ExceptionHelper.InvalidOperation("Attempt to tear down non-existing PropertyTrigger on property '{0}'.", propertyName.Internals.Name);
        }

        #endregion

        #region SubTree property triggers

        internal void AddSubTreePropertyTrigger(T dependant, Type nodeType, PropertyName propertyName)
        {
            // Nulls are rejected here, while AddPropertyTrigger does not check its arguments.
            Robustness.ValidateArgumentNotNull("dependant", dependant);
            Robustness.ValidateArgumentNotNull("nodeType", nodeType);
            Robustness.ValidateArgumentNotNull("propertyName", propertyName);

            IDictionary<KeyValuePair<Type, PropertyName>, IBag<T>> dictionary = SubTreePropertyTriggers;
            IBag<T> dependants;
            KeyValuePair<Type, PropertyName> key = new KeyValuePair<Type, PropertyName>(nodeType, propertyName);
            if (!dictionary.TryGetValue(key, out dependants))
            {
                // Unlike property triggers, subtree bags use the default Bag comparer rather than
                // reference equality.
                dependants = new Bag<T>();
                dictionary.Add(key, dependants);
            }
            dependants.Add(dependant);
        }

        internal void RemoveSubTreePropertyTrigger(T dependant, Type nodeType, PropertyName propertyName)
        {
            Robustness.ValidateArgumentNotNull("dependant", dependant);
            Robustness.ValidateArgumentNotNull("nodeType", nodeType);
            Robustness.ValidateArgumentNotNull("propertyName", propertyName);

            IDictionary<KeyValuePair<Type, PropertyName>, IBag<T>> dictionary = SubTreePropertyTriggers;
            IBag<T> dependants;
            KeyValuePair<Type, PropertyName> key = new KeyValuePair<Type, PropertyName>(nodeType, propertyName);
            // Tearing down a key that was never set up is an error. It usually means Add and
            // Remove calls are unbalanced.
            if (!dictionary.TryGetValue(key, out dependants))
                throw ExceptionHelper.InvalidOperation("Attempt to tear down non-existing SubTreePropertyTrigger on property '{0}'.", propertyName.Internals.Name);

            dependants.Remove(dependant);
            // Same rule as for property triggers: an emptied key is removed, so the dictionary
            // never keeps an empty bag.
            if (dependants.Count == 0)
                dictionary.Remove(key);
        }

        #endregion

        internal void FirePropertyTriggers(PropertyName propertyName, Action<T> action)
        {
            IBag<T> dependants;
            if (HasPropertyTriggers && PropertyTriggers.TryGetValue(propertyName, out dependants))
            {
                // Copy the listeners into an array before invoking them, so an action that adds or
                // removes triggers on this same bag cannot change the set being iterated.
                // Listeners added during firing are not called in this round.
                T[] usedForTriggerExecution = new T[dependants.Count];
                dependants.CopyTo(usedForTriggerExecution, 0);
                for (int i = 0; i < usedForTriggerExecution.Length; i++)
                    action(usedForTriggerExecution[i]);
                CorePerformanceCounters.DocumentModelFramework.TriggersFired(usedForTriggerExecution.Length);
            }
        }

        internal void FireSubTreeAndCategoryTriggers(DocumentNode changedNode, PropertyName propertyName, Action<T> action)
        {
            if (HasSubTreePropertyTriggers)
            {
                IDictionary<KeyValuePair<Type, PropertyName>, IBag<T>> dictionary = SubTreePropertyTriggers;

                // Walk from the changed node's runtime type up through every base type, so a
                // subtree trigger registered for a base class also fires for changes on derived
                // nodes. A node of type C deriving from B deriving from A checks the keys (C, p),
                // (B, p), (A, p) and then object.
                for (Type nodeType = changedNode.GetType(); nodeType != null; nodeType = nodeType.BaseType)
                {
                    IBag<T> dependants;
                    if (dictionary.TryGetValue(new KeyValuePair<Type, PropertyName>(nodeType, propertyName), out dependants))
                    {
                        T[] usedForTriggerExecution = new T[dependants.Count];
                        dependants.CopyTo(usedForTriggerExecution, 0);
                        for (int i = 0; i < usedForTriggerExecution.Length; i++)
                            action(usedForTriggerExecution[i]);
                        CorePerformanceCounters.DocumentModelFramework.TriggersFired(usedForTriggerExecution.Length);
                    }
                }
            }
        }

        internal void ValidateNoEventTriggers(DocumentNode node, EventListenerToString<T> eventListenerToString)
        {
            // Every listener must have been removed before this point. Any entry left in either
            // dictionary is reported as a listener that was not torn down.
            if (HasPropertyTriggers)
            {
                foreach (KeyValuePair<PropertyName, IBag<T>> pair in PropertyTriggers)
                {
                    var propertyName = pair.Key;
                    IBag<T> dependants = pair.Value;

                    // Throws on the first remaining entry, so the message describes only one
                    // leftover property even when several are left.
                    throw ExceptionHelper.InvalidOperation(Localization.Format("There are {0} event handlers that triggers on property '{1}' on node of type '{2}' which has not been torn down:",
                        dependants.Count, propertyName.Internals.Name, node.GetType()) + Environment.NewLine +
                        EventHandlerNotTornDownErrorMessageGenerator<T>.CreateMessage(dependants, eventListenerToString));
                }
            }
            if (HasSubTreePropertyTriggers)
            {
                foreach (KeyValuePair<KeyValuePair<Type, PropertyName>, IBag<T>> pair in SubTreePropertyTriggers)
                {
                    var nodeType = pair.Key.Key;
                    var propertyName = pair.Key.Value;
                    IBag<T> dependants = pair.Value;

                    throw ExceptionHelper.InvalidOperation(Localization.Format("There are {0} event handlers that triggers on property '{1}' on nodes of type '{2}' in a subtree spanned by a node of type '{3}' which has not been torn down.",
                        dependants.Count, propertyName.Internals.Name, nodeType.FullName, node.GetType().FullName) + Environment.NewLine +
                        EventHandlerNotTornDownErrorMessageGenerator<T>.CreateMessage(dependants, eventListenerToString));
                }
            }
        }

        /// <summary>
        /// Only shared subclasses can be unshared. The base type always throws.
        /// </summary>
        protected virtual ISharedComponent FromSharedCore(SharedComponentFactory sharedComponentFactory)
        {
            throw ExceptionHelper.InvalidOperation("Attempt to unshare a non-shared {0}", GetType());
        }

        /// <summary>
        /// Rebuilds the bag with each dependant mapped through the factory while keeping its
        /// multiplicity. The factory may add the item later through the callback, so the bag can
        /// fill after this returns.
        /// </summary>
        private static Bag<T> CreateBag(IBag<T> bag, SharedComponentFactory sharedComponentFactory)
        {
            Bag<T> entries = new Bag<T>();

            foreach (T dependant in bag)
            {
                int multiplicity = bag.GetMultiplicity(dependant);
                sharedComponentFactory.Get(dependant, sharedItem => entries.Add(new KeyValuePair<T, int>(sharedItem, multiplicity)));
            }
            return entries;
        }
    }
}
