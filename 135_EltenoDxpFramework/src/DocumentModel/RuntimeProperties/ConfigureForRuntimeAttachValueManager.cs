using System;

using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.DocumentModel.ThreadContext;
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Framework.DocumentModel.RuntimeProperties {
    /// <summary>
    /// class that manages the value of a configure-for-runtime-attach property owned by a document node
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [global::Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute]
    internal class ConfigureForRuntimeAttachValueManager<T> : ValueManager<T>, IDocumentNodeOwner, IConfigureForRuntimeAttachValueManager, IThreadSafeInvalidationTarget {
        /// <summary>
        /// indicates whether this configure-for-runtime-attach property has been published
        /// </summary>
        private Boolean hasBeenPublished;

        /// <summary>
        /// indicates whether the value of this configure-for-runtime-attach property has been read in live
        /// </summary>
        private Boolean hasValueBeenReadInLive;

        /// <summary>
        /// indicates whether this configure-for-runtime-attach property is evaluated
        /// </summary>
        private Boolean hasValue;

        /// <summary>
        /// value of this configure-for-runtime-attach property;
        /// defined iff hasValue is true;
        /// transient, hence it must not be specialized
        /// </summary>
        private T value;

        private readonly PropertyName propertyName;

        /// <summary>
        /// configure-for-runtime-attach property owner;
        /// </summary>
        private readonly IDocumentNode owner;

        /// <summary>
        /// trigger that is tied to dependencies of the configure-for-runtime-attach property value;
        /// transient, hence it must not be specialized
        /// </summary>
        private Trigger trigger;

        /// <summary>
        /// manager that maintains a collection of reference trigger declarers that are unfolded on
        /// nodes in the configure-for-runtime-attach property value;
        /// not sharable since it owns references to functions and tuples;
        /// but it must be associated with the document node snapshot until the configure-for-runtime-attach property
        /// is made published by ConfigureAndRuntimeAttach; hence, specialization should not be allowed until then
        /// </summary>
        private UnfoldManager<IThreadSafeInvalidationTarget, T> unfoldManager;

        /// <summary>
        /// manager that maintains a collection of internal event connection declarers that are unfolded on
        /// nodes in the configure-for-runtime-attach property value;
        /// not sharable since it owns references to functions and tuples;
        /// but it must be associated with the document node snapshot until the configure-for-runtime-attach property
        /// is published by ConfigureAndRuntimeAttach; hence, specialization should not be allowed until then
        /// </summary>
        private UnfoldManager<InternalEventHandlerConnection, T> internalUnfoldManager;

        /// <summary>
        /// manager that maintains a collection of external event connection declarers that are unfolded on
        /// nodes in the configure-for-runtime-attach property value;
        /// not sharable since it owns references to functions and tuples;
        /// but it must be associated with the document node snapshot until the configure-for-runtime-attach property
        /// is published by ConfigureAndRuntimeAttach; hence, specialization should not be allowed until then
        /// </summary>
        private UnfoldManager<ExternalEventHandlerConnection, T> externalUnfoldManager;


        /// <summary>
        /// initializes the configure for runtime attach property
        /// 
        /// the owner's IThreadSafeRuntimePropertyChecker interface is asked to check on behalf of this property
        /// </summary>
        /// <param name="owner">property owner</param>
        public ConfigureForRuntimeAttachValueManager(IDocumentNode owner, PropertyName propertyName) {
            // Starts unevaluated and unpublished; GetValue computes the value lazily on first
            // read.
            this.owner = owner;

            this.value = default(T);
            this.hasValue = false;
            this.trigger = null;
            this.propertyName = propertyName;
            this.unfoldManager = null;
            this.internalUnfoldManager = null;
            this.externalUnfoldManager = null;
            this.hasBeenPublished = false;
            this.hasValueBeenReadInLive = false;
        }


        /// <summary>
        /// Valid only after publishing, and a published manager must hold a value; both other
        /// states throw.
        /// </summary>
        public override void OnAncestorDetachedOrInvalidated(Boolean isStreaming) {
            if (!hasBeenPublished) {
                throw new InvalidOperationException("A value which has not been published is notified that an ancestor has been detached or invalidated.");
            }
            else if (hasValue) {
                DocumentNode documentNode = value as DocumentNode;

                if (documentNode != null) {
                    ((IDocumentNode)documentNode).ForEachNotPersistedPropertyInSubTree(notPersistedProperty => notPersistedProperty.OnAncestorDetachedOrInvalidated(isStreaming));
                }
            }
            else {
                throw new InvalidOperationException("An attached ancestor node was detached or invalidated but there is no value in this instance.");
            }
        }

        /// <summary>
        /// The opposite of OnAncestorDetachedOrInvalidated: valid only before publishing. The
        /// triggers are torn down before recursing so this node stops reacting to invalidations.
        /// </summary>
        public override void OnAncestorDetachedOrInvalidatedDuringConfigureForRuntimeAttach() {
            if (hasBeenPublished) {
                throw new InvalidOperationException("A value which has been published is notified that an ancestor has been detached or invalidated during configuration for runtime attach.");
            }
            else {
                if (hasValue) {
                    TearDownTriggers();

                    DocumentNode documentNode = value as DocumentNode;

                    if (documentNode != null) {
                        ((IDocumentNode)documentNode).ForEachNotPersistedPropertyInSubTree(notPersistedProperty => notPersistedProperty.OnAncestorDetachedOrInvalidatedDuringConfigureForRuntimeAttach());
                    }
                }
            }
        }

        public override void PropagateDeterminedLastGenerationInSubTreeToBePublished(Int32 lastGeneration) {
            if (hasValue) {
                DocumentNode documentNode = value as DocumentNode;

                if (documentNode != null) {
                    ((IDocumentNode)documentNode).ForEachRuntimePropertyInSubTree(runtimeProperty => runtimeProperty.PropagateDeterminedLastGenerationInSubTreeToBePublished(lastGeneration));
                }
            }
            else {
                throw new InvalidOperationException("Attempt to limit the last generation of a configure for runtime attach value manager which must not be empty but is empty.");
            }
        }

        /// <summary>
        /// With a value, the manager publishes itself and returns false, and the subtree creates
        /// its own multiplexors. With no value, it returns true and hands its pending declarers to
        /// the caller.
        /// </summary>
        public bool CreateMultiplexorForInvalidRuntimeProperty(Int32 firstGeneration, Int32 firstGenerationIgnoringStreaming, ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext, out UnfoldManager<IThreadSafeInvalidationTarget, T> unfoldManager) {
            if (hasValue) {
                // Trigger teardown comes before publishing; once published the value is no longer
                // reset by configure-time modifications.
                TearDownTriggers();

                IDocumentNode documentNode = value as IDocumentNode;

                if (documentNode != null) {
                    documentNode.ForEachRuntimePropertyInSubTree(runtimeProperty => runtimeProperty.CreateMultiplexorForInvalidRuntimeProperty(firstGeneration, firstGenerationIgnoringStreaming, threadSafeTransientTransactionContext));
                }

                hasBeenPublished = true;

                unfoldManager = null;

                return false;
            }
            else {
                unfoldManager = this.unfoldManager;

                return true;
            }
        }

        public override Boolean IsEvaluated {
            get { return hasValue; }
        }

        protected override Boolean IsValidInLive {
            get { return IsEvaluated; }
        }

        /// <summary>
        /// get the value of this configure for runtime attach property
        /// </summary>
        /// <param name="propertyComputer">computer of property value if it is not yet computed</param>
        /// <param name="dependencyDeclarer">declarer of trigger</param>
        /// <returns>property value</returns>
        public override T GetValue(StatelessPropertyComputer<T> propertyComputer, StatelessDependencyDeclarer dependencyDeclarer, DocumentNode ownerNode) {
            // Once published the value is fixed; it must exist, and the first read in live unfolds
            // the event connections collected so far.
            if (hasBeenPublished) {
                if (hasValue) {
                    // register invalidation dependency
                    if (ThreadTransactionInfo.CurrentInfo.OperatesOnLive && !hasValueBeenReadInLive) {
                        hasValueBeenReadInLive = true;

                        if (value is IDocumentNode) {
                            if (externalUnfoldManager != null) {
                                externalUnfoldManager.GetDeclarersToUnfold().Unfold((trigger, target) => trigger.AddExternal(target), value);
                            }

                            if (internalUnfoldManager != null) {
                                internalUnfoldManager.GetDeclarersToUnfold().Unfold((trigger, target) => trigger.AddInternal(target), value);
                            }
                        }
                    }

                    return value;
                }
                else {
                    throw new InvalidOperationException("A published value manager has no value.");
                }
            }
            else if (hasValue) {
                return value;
            }
            else {
                // The trigger is created and registered before computing, so a change that happens
                // during evaluation still invalidates the result.
                Trigger newTrigger = dependencyDeclarer(ownerNode);

                EvaluatingRuntimeProperty evaluatingRuntimeProperty = ThreadTransactionInfo.CurrentInfo.CurrentRuntimePropertyValue;

                if (evaluatingRuntimeProperty == null) {
                    throw new InvalidOperationException("Expected nested runtime property not found.");
                }

                // Enclosing configure-for-runtime-attach managers also depend on this trigger,
                // since their values contain this one.
                evaluatingRuntimeProperty.SetUpTriggersOnNestedRuntimeProperties(newTrigger);

                T newValue = default(T);

                try {
                    SetUpTrigger(newTrigger);

                    evaluatingRuntimeProperty.EvaluateRuntimePropertyDuringConfigureForRuntimeAttach(this, () => {
                        // compute property value
                        newValue = propertyComputer(ownerNode);

                        IDocumentNode documentNode = newValue as IDocumentNode;

                        if (documentNode != null) {
                            documentNode.NodeState.AddOwner(this);

                            documentNode.ConfigureAndRuntimeAttach();
                        }
                    });
                }
                catch (Exception) {
                    // If evaluation fails, the triggers are removed so no invalidation refers to a
                    // value that was never stored.
                    TearDownTriggers();

                    throw;
                }

                // Reference declarers added before evaluation are unfolded on the new node;
                // ValidateIsEmpty expects no leftovers from the insert.
                if (newValue is IDocumentNode && unfoldManager != null) {
                    // unfold the configure-for-runtime-attach property value if it is a node
                    unfoldManager.GetDeclarersToUnfold().Unfold((t, target) => t.AddRuntimePropertyValueDependencies(target), newValue).Insert().ValidateIsEmpty();
                }

                // The value is stored only after a successful computation and unfold, so an
                // exception leaves the manager unevaluated.
                this.value = newValue;

                hasValue = true;

                return newValue;
            }
        }

        /// <summary>
        /// Once published, readers may run on other threads, so changes to unfoldManager are
        /// locked. The trigger is built outside the lock.
        /// </summary>
        public override void AddInvalidation(IThreadSafeInvalidationTarget target, ReferenceTriggerDeclarer<T> declarer) {
            if (hasBeenPublished) {
                if (hasValue) {
                    // unfolder is thread safe and not only thread safe
                    UnfoldEntry unfoldEntry = null;

                    lock (this) {
                        if (unfoldManager == null) {
                            unfoldManager = new UnfoldManager<IThreadSafeInvalidationTarget, T>();
                        }

                        unfoldEntry = unfoldManager.Add(target, declarer);
                    }

                    // A null entry means the target and declarer pair is already registered, so
                    // nothing is unfolded twice.
                    if (unfoldEntry != null) {
                        // unfold if entry created and value exists and it is a node
                        if (value is IDocumentNode) {
                            Trigger newTrigger = declarer(value);

                            newTrigger.AddRuntimePropertyValueDependencies(target);

                            if (!unfoldEntry.SetTrigger(newTrigger)) {
                                throw new InvalidOperationException("Attempt to set trigger failed.");
                            }
                        }
                    }
                }
                else {
                    throw new InvalidOperationException("A published value manager has no value.");
                }
            }
            else {
                if (hasValue) {
                    if (unfoldManager == null) {
                        unfoldManager = new UnfoldManager<IThreadSafeInvalidationTarget, T>();
                    }

                    UnfoldEntry unfoldEntry = unfoldManager.Add(target, declarer);

                    if (unfoldEntry != null) {
                        // unfold if entry created and value exists and it is a node
                        if (value is IDocumentNode) {
                            Trigger newTrigger = declarer(value);

                            newTrigger.AddRuntimePropertyValueDependencies(target);

                            if (!unfoldEntry.SetTrigger(newTrigger)) {
                                throw new InvalidOperationException("Failed to set trigger in unfold entry.");
                            }
                        }
                    }
                }
                else {
                    // Without a value the declarer is only recorded; GetValue unfolds it once the
                    // value exists.
                    if (unfoldManager == null) {
                        unfoldManager = new UnfoldManager<IThreadSafeInvalidationTarget, T>();
                    }

                    unfoldManager.Add(target, declarer);
                }
            }
        }

        /// <summary>
        /// Removing a declarer that was never added throws only when no unfold manager exists yet.
        /// </summary>
        public override void RemoveInvalidation(IThreadSafeInvalidationTarget target, ReferenceTriggerDeclarer<T> declarer) {
            if (hasBeenPublished) {
                if (hasValue) {
                    // unfolder is thread safe and not only thread safe

                    Trigger oldTrigger = null;

                    lock (this) {
                        if (unfoldManager == null) {
                            throw new InvalidOperationException("Attempt to remove a declarer which does not exist.");
                        }

                        oldTrigger = unfoldManager.Remove(target, declarer);
                    }

                    if (oldTrigger != null) {
                        oldTrigger.RemoveRuntimePropertyValueDependencies(target);
                    }
                }
                else {
                    throw new InvalidOperationException("A published value manager has no value.");
                }
            }
            else {
                if (unfoldManager == null) {
                    throw new InvalidOperationException("Attempt to remove a declarer which does not exist.");
                }

                Trigger oldTrigger = unfoldManager.Remove(target, declarer);

                if (oldTrigger != null) {
                    oldTrigger.RemoveRuntimePropertyValueDependencies(target);
                }
            }
        }

        public override void AddExternal(ExternalEventHandlerConnection target, ReferenceTriggerDeclarer<T> declarer) {
            if (externalUnfoldManager == null) {
                externalUnfoldManager = new UnfoldManager<ExternalEventHandlerConnection, T>();
            }

            UnfoldEntry unfoldEntry = externalUnfoldManager.Add(target, declarer);

            // Before the first read in live, only the declarer is recorded, and it is unfolded in
            // GetValue.
            if (hasValueBeenReadInLive && value is IDocumentNode) {
                Trigger newTrigger = declarer(value);
                newTrigger.AddExternal(target);
                unfoldEntry.SetTrigger(newTrigger);
            }
        }

        public override void RemoveExternal(ExternalEventHandlerConnection target, ReferenceTriggerDeclarer<T> declarer) {
            if (externalUnfoldManager == null) {
                throw new InvalidOperationException("Attempt to remove an external declarer which does no exist");
            }

            Trigger oldTrigger = externalUnfoldManager.Remove(target, declarer);

            if (oldTrigger != null) {
                oldTrigger.RemoveExternal(target);
            }
        }

        public override void AddInternal(InternalEventHandlerConnection target, ReferenceTriggerDeclarer<T> declarer) {
            if (internalUnfoldManager == null) {
                internalUnfoldManager = new UnfoldManager<InternalEventHandlerConnection, T>();
            }

            UnfoldEntry unfoldEntry = internalUnfoldManager.Add(target, declarer);

            if (hasValueBeenReadInLive && value is IDocumentNode) {
                Trigger newTrigger = declarer(value);
                newTrigger.AddInternal(target);
                unfoldEntry.SetTrigger(newTrigger);
            }
        }

        public override void RemoveInternal(InternalEventHandlerConnection target, ReferenceTriggerDeclarer<T> declarer) {
            if (internalUnfoldManager == null) {
                throw new InvalidOperationException("Attempt to remove an external declarer which does no exist");
            }

            Trigger oldTrigger = internalUnfoldManager.Remove(target, declarer);

            if (oldTrigger != null) {
                oldTrigger.RemoveInternal(target);
            }
        }


        /// <summary>
        /// set up trigger for this configure for runtime attached property
        /// </summary>
        /// <param name="trigger">trigger to be set up</param>
        public void SetUpTrigger(Trigger trigger) {
            // The dependency on this manager is registered before the trigger is stored, and a
            // second trigger is combined with the first rather than replacing it.
            trigger.AddRuntimePropertyValueDependencies(this);

            if (this.trigger == null) {
                this.trigger = trigger;
            }
            else {
                this.trigger = Trigger.CreateCompositeTrigger(this.trigger, trigger);
            }
        }

        /// <summary>
        /// tear down trigger for this configure for runtime attached property
        /// </summary>
        private void TearDownTriggers() {
            // tear down trigger previously set up
            if (trigger != null) {
                trigger.RemoveRuntimePropertyValueDependencies(this);
                trigger = null;
            }
        }

        CommandHistory IDocumentNodeOwner.GetCommandHistory() {
            return owner.CommandHistory;
        }

        int IDocumentNodeOwner.Generation {
            get {
                return owner.Generation;
            }
        }

        IDocumentNodeOwner IDocumentNodeOwner.Owner {
            get {
                return owner;
            }
        }

        /// <summary>
        /// from IServiceProvider
        /// </summary>
        /// <param name="serviceType">requested service</param>
        /// <returns>service</returns>
        public object GetService(Type serviceType) {
            return owner.GetService(serviceType);
        }

        /// <summary>
        /// Only ModificationOfConfiguringForRuntimeAttach discards the value; initial events and
        /// queries are ignored.
        /// </summary>
        public void OnInvalidationTriggerFired(InvalidationLevel invalidationLevel, InvalidationReason invalidationReason, ChangedProperty changedProperty) {
            switch (invalidationReason) {
                case InvalidationReason.InitialEvent:
                case InvalidationReason.Query:
                    break;
                case InvalidationReason.ModificationOfConfiguringForRuntimeAttach:
                    if (hasValue) {
                        if (unfoldManager != null) {
                            // Unfolded reference triggers are removed before the value is cleared,
                            // so the targets no longer depend on the discarded node.
                            TriggersToTearDown<IThreadSafeInvalidationTarget> triggers = unfoldManager.FetchAndClearTriggers();

                            if (triggers != null) {
                                triggers.TearDown((trigger, target) => trigger.RemoveRuntimePropertyValueDependencies(target));
                            }
                        }

                        IDocumentNode documentNode = value as IDocumentNode;

                        if (documentNode != null) {
                            documentNode.ForEachNotPersistedPropertyInSubTree(notPersistedProperty => notPersistedProperty.OnAncestorDetachedOrInvalidatedDuringConfigureForRuntimeAttach());
                        }

                        value = default(T);
                        hasValue = false;

                        TearDownTriggers();

                        // Dependents are notified only after the state is reset, so a re-read
                        // computes a fresh value.
                        owner.DocumentNodeSnapshotMultiplexor.FireRuntimePropertyValueInvalidationTriggers(propertyName, changedProperty.DocumentViewKey, invalidationLevel, invalidationReason, false, changedProperty.Trace);
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
