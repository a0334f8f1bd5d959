/*
 * Serves as the base for document nodes that build virtual columns from chosen input columns. A
 * derived class declares input identifiers and picks column signatures for them in
 * ConfigureColumnsCore. The signatures of all input collections are merged into one runtime set.
 * An invariant keeper turns that set into a list of wrapped row-value providers through
 * IVirtualColumnInputProvider, and a name mapper indexes the wrappers by signature. GetInputValues
 * reads one row's values per identifier through that index and fills gaps with empty values of the
 * signature's type. Event relays carry value changes from the inputs through the wrappers to the
 * producer's RowValues, which also drives the model cache key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Threading;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;


namespace Elteno.Dxp.Data.VirtualColumns
{
    /// <summary>
    /// Base class which can be inherited to create new virtual IDataColumn types.
    /// </summary>
    [Serializable]
    [PersistenceVersion(4, 30)]
    [ExtensionBase(typeof(VirtualColumnProducerStandIn))]
    [ApiVersion("2.2.0")]
    public abstract class VirtualColumnProducer : DocumentNode
    {
        /// <summary>
        /// Set once through the TypeId setter or restored by deserialization; ResolveTypeId may
        /// later replace it with the identifier of the matching registered factory.
        /// </summary>
        private TypeIdentifier typeId;
        private readonly VirtualColumnCollection columns;
        /// <summary>
        /// Holds wrappers around the resolved input providers and is rebuilt by
        /// ResolveSelectedColumns; the position of a wrapper in this list is the index NameMapper
        /// stores for its signature.
        /// </summary>
        private readonly UndoableList<ColumnWrapper> selectedInputColumns;
        private readonly VirtualColumnAvailableInputCollection availableColumns;
        /// <summary>
        /// Persisted identity of the producer, created in the default constructor and restored on
        /// deserialization, unlike dispatcherGuid.
        /// </summary>
        private readonly Guid id;
        [NonSerialized]
        private readonly RuntimeProperty<Dictionary<DataColumnSignature, int>> nameMapper;
        [NonSerialized]
        private readonly RuntimeProperty<VirtualValueRequestCacheKey> modelCacheKey;
        [NonSerialized]
        private readonly RuntimeProperty<ImmutableSet<DataColumnSignature>> allSelectedInputSignatures;
        /// <summary>
        /// Maps each input identifier declared through CreateInputs to the signatures chosen for
        /// it; the union of these collections decides which inputs get resolved.
        /// </summary>
        private readonly UndoableDictionary<VirtualColumnInputIdentifier, VirtualColumnInputCollection> inputIdToInputs;
        /// <summary>
        /// Comes from Guid.NewGuid in InitRuntimeProperties and is not written by GetObjectData, so
        /// unlike Id it is not carried across a save and load.
        /// </summary>
        private readonly RuntimeConstant<Guid> dispatcherGuid;

        /// <summary>
        /// Override to return the threading model used by the workers of this producer.
        /// </summary>
        /// <returns></returns>
        [ApiVersion("3.0.0")]
        protected virtual ThreadingModel GetThreadingModelCore()
        {
            return ThreadingModel.CreateDedicatedThreadingModel(1);
        }

        /// <summary>
        /// Property names for the VirtualColumnProducer class.
        /// </summary>
        [ApiVersion("2.2.0")]
        public abstract new class PropertyNames : DocumentNode.PropertyNames
        {
            protected PropertyNames() { }

            /// <summary>
            /// Relays changes of the row values produced by this producer.
            /// </summary>
            internal static readonly PropertyName RowValues = CreatePropertyName("RowValues");
        }

        // This are so the scripting does not see them.
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames() { }

            /// <summary>
            /// These names identify the properties in the serialize and deserialize calls below, so
            /// renaming one changes how stored documents are read; some strings differ from the
            /// field names they belong to.
            /// </summary>
            public static readonly PropertyName TypeId = CreatePropertyName("TypeId");
            /// <summary>
            /// Names the invariant kept by ResolveSelectedColumns; the SelectedInputColumns getter
            /// ensures it before returning the wrapper list.
            /// </summary>
            public static readonly PropertyName ResolveSelectedColumns = CreatePropertyName("ResolveSelectedColumns");
            public static readonly PropertyName SelectedInputColumns = CreatePropertyName("ChosenInputColumns");
            public static readonly PropertyName NameMapper = CreatePropertyName("NameMapper");
            public static readonly PropertyName Columns = CreatePropertyName("Columns");
            public static readonly PropertyName Id = CreatePropertyName("Id");
            public static readonly PropertyName ModelCacheKey = CreatePropertyName("ModelCacheKey");
            public static readonly PropertyName AllSelectedInputSignatures = CreatePropertyName("AllSelectedInputSignatures");

            public static readonly PropertyName AvailableSignatures = CreatePropertyName("AvailableSignatures");
            public static readonly PropertyName InputIdentifiersToInputs = CreatePropertyName("InputIdentifiersToInput");
        }
        /// <summary>
        ///  General methods for VirtualColumns, use static factory method in derived classes to construct identifiers;
        /// </summary>
        [ApiVersion("2.2.0")]
        [ApiExtendable]
        public abstract class VirtualColumnInputIdentifiers
        {
            internal VirtualColumnInputIdentifiers()
            {
                // Any constructor call throws, so derived nested classes are used only through
                // static members that call CreateIdentifier.
                throw new InvalidOperationException("This class should never be instantiated.");
            }

            /// <summary>
            /// For implementing a VirtualColumnProducer you can override this
            /// method to create methods for constructing identifiers with specific
            /// strings and data types.
            /// </summary>
            /// <param name="identifier">The identifier.</param>
            /// <returns>A VirtualColumnInputIdentifier for the producer this class is a nested class of.</returns>
            [ApiVersion("2.2.0")]
            protected static VirtualColumnInputIdentifier CreateIdentifier(string identifier)
            {
                // Null or empty strings are rejected before the identifier is built.
                Robustness.ValidateArgumentNotNullOrEmptyString(nameof(identifier), identifier);
                return new VirtualColumnInputIdentifier(identifier);
            }
        }
        #region WrappingClasses
        /// <summary>
        /// Common base for the two wrapper kinds kept in selectedInputColumns; each relays its
        /// provider's value changes as RowValues, so the producer can watch all of them through one
        /// subtree trigger.
        /// </summary>
        [Serializable]
        [PersistenceVersion(4, 0)]
        private abstract class ColumnWrapper : DocumentNode
        {
            public new abstract class PropertyNames : DocumentNode.PropertyNames
            {
                protected PropertyNames() { }

                /// <summary>
                /// The producer's RowValuesTrigger subscribes to this name on every ColumnWrapper
                /// in its subtree.
                /// </summary>
                public static readonly PropertyName RowValues = CreatePropertyName("RowValues");
            }
            /// <summary>
            /// Provides the values seen by virtual column instances.
            /// </summary>
            public abstract IRowValueProvider ValueProducer { get; }

            protected ColumnWrapper() { }

            protected ColumnWrapper(SerializationInfo info, StreamingContext context) : base(info, context)
            {
            }

            protected override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                base.GetObjectData(info, context);
            }
        }

        /// <summary>
        /// Represents a <see cref="T:Elteno.Dxp.Data.DataColumn"/>.
        /// </summary>
        [Serializable]
        [PersistenceVersion(9, 0)]
        private class DataViewColumnWrapper : ColumnWrapper
        {
            /// <summary>
            /// Property names for the DataViewColumnWrapper class.
            /// </summary>
            public new abstract class PropertyNames : ColumnWrapper.PropertyNames
            {
                protected PropertyNames() { }

                public static readonly PropertyName Column = CreatePropertyName("Column");
                public static readonly PropertyName ColumnPresent = CreatePropertyName("ColumnPresent");
                public static readonly PropertyName Signature = CreatePropertyName("Signature");
            }

            /// <summary>
            /// Cross-reference to the DataColumn. It can be null after a serialization that skips
            /// it, and the invariant keeper below then fills it in again from the stored signature.
            /// </summary>
            private readonly UndoableCrossReferenceProperty<DocumentNode> column;

            /// <summary>
            /// Signature of the column, written in every serialization and used to find the column
            /// again when the reference is empty.
            /// </summary>
            private readonly UndoableProperty<DataColumnSignature> signature;


            /// <summary>
            /// Provides the data value seen by specific column instance.
            /// </summary>
            public override IRowValueProvider ValueProducer
            {
                get
                {
                    // The ColumnPresent invariant runs first, so a wrapper whose reference was
                    // dropped can look its column up again before the cast.
                    EnsureInvariantHolds(PropertyNames.ColumnPresent);
                    return (IRowValueProvider)column.Value;
                }
            }

            /// <summary>
            /// Creates a new <see cref="DataViewColumnWrapper"/>
            /// with the specified column.
            /// </summary>
            /// <param name="value"></param>
            public DataViewColumnWrapper(DataColumn value)
            {
                this.CreateProperty(PropertyNames.Column, out this.column, value);
                // The signature is taken from the column at construction, and later lookups use
                // the signature as it was then.
                this.CreateProperty(PropertyNames.Signature, out this.signature, new DataColumnSignature(value));
                // Runtime relays are not serialized, so both constructors set them up.
                this.InitRuntimeProperties();
            }

            private void InitRuntimeProperties()
            {
                // Raises RowValues on this wrapper whenever RowValuesTrigger fires, with events
                // propagated in affected views.
                CreateEventRelay(PropertyNames.RowValues, RowValuesTrigger, EventRelayMode.PropagateEventsInAffectedViews);
            }

            private static readonly StatelessDependencyDeclarer RowValuesTrigger = new StatelessDependencyDeclarer(RowValuesTrigger_);
            private static Trigger RowValuesTrigger_(DocumentNode node)
            {
                // The trigger fires when the Column property is set to another node, and it also
                // follows the current node's own values-changed trigger, so either kind of change
                // reaches the producer.
                return Trigger.CreateMutablePropertyTrigger<DocumentNode>(node, PropertyNames.Column,
                    column => ((IRowValueProvider)column).GetValuesChangedTrigger());
            }

            protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
            {
                base.DeclareInternalEventHandlers(eventManager);
                // Keeps the ColumnPresent invariant. With NeverTrigger as its dependency, the
                // EnsureInvariantHolds call in ValueProducer is the place shown here that asks for
                // it.
                eventManager.AddInvariantKeeper(() =>
                {
                    var v = column.Value;
                    // A reference that is already present is left as is; only an empty one is
                    // resolved.
                    if (v is null)
                    {
                        var virtcol =
                           Context.GetAncestor<VirtualColumnProducer>();
                        // Asks the input provider for the single stored signature on behalf of the
                        // enclosing producer.
                        var setC = new Set<DataColumnSignature> { signature.Value };
                        foreach (IRowValueProvider provider in Context
                            .GetService<IVirtualColumnInputProvider>().GetSelectedProviders(virtcol, setC))
                        {
                            var node = provider as DocumentNode;
                            if (node != null)
                            {
                                // Each returned provider is assigned in turn, so when several come
                                // back the last one stays; when none come back the reference
                                // remains null.
                                column.Value = node;
                            }
                            else
                            {
                                // Only document nodes fit the cross-reference property, so any
                                // other provider type ends the invariant with an exception.
                                throw ExceptionHelper.Argument("VirtualColumnProducer does not currently support" +
                                    "IIndexedValueProviders that are not documentnodes.");
                            }
                        }
                    }

                }, PropertyNames.ColumnPresent, Trigger.NeverTrigger);
            }

            #region PersistenceCtor

            protected DataViewColumnWrapper(SerializationInfo info, StreamingContext context)
                      : base(info, context)
            {
                // When IsPersistenceOrCloneSerialization is true, only the signature was written,
                // so the reference starts null and the invariant keeper resolves it later;
                // otherwise the column reference is read back as well.
                bool documentPersistence = !context.IsPersistenceOrCloneSerialization();
                // The signature is read in both cases, matching GetObjectData.
                DeserializeProperty(info, context, PropertyNames.Signature, out signature);
                if (documentPersistence)
                {
                    DeserializeProperty(info, context, PropertyNames.Column, out column);
                }
                else
                {
                    this.CreateProperty(PropertyNames.Column, out this.column, null);
                }
                this.InitRuntimeProperties();
            }

            protected override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                base.GetObjectData(info, context);
                // Mirrors the constructor above: the column reference is written only when
                // IsPersistenceOrCloneSerialization is false.
                bool documentPersistence = !context.IsPersistenceOrCloneSerialization();
                SerializeProperty(info, context, this.signature);
                if (documentPersistence)
                {
                    SerializeProperty(info, context, this.column);
                }

            }
            #endregion
        }

        /// <summary>
        /// Represents a document node that provides row values.
        /// </summary>
        [Serializable]
        [PersistenceVersion(4, 0)]
        private class DocumentNodeColumnWrapper : ColumnWrapper
        {
            /// <summary>
            /// Property names for the DocumentNodeColumnWrapper class.
            /// </summary>
            public new abstract class PropertyNames : ColumnWrapper.PropertyNames
            {
                protected PropertyNames() { }

                public static readonly PropertyName Column = CreatePropertyName("Column");
            }

            private readonly UndoableCrossReferenceProperty<DocumentNode> column;


            /// <summary>
            /// Provides the data value seen by specific column instance.
            /// </summary>
            public override IRowValueProvider ValueProducer => (IRowValueProvider)column.Value;

            /// <summary>
            /// Creates a new <see cref="DocumentNodeColumnWrapper"/>
            /// with the specified column.
            /// </summary>
            /// <param name="value"></param>
            public DocumentNodeColumnWrapper(DocumentNode value)
            {
                // Checked up front so that the casts to IRowValueProvider in ValueProducer and in
                // the trigger hold for the node given here.
                if (!(value is IRowValueProvider))
                {
                    throw ExceptionHelper.Argument("The node needs to be an IIndexedValueProvider");
                }
                CreateProperty(PropertyNames.Column, out this.column, value);
                this.InitRuntimeProperties();
            }

            private void InitRuntimeProperties()
            {
                CreateEventRelay(PropertyNames.RowValues, RowValuesTrigger, EventRelayMode.PropagateEventsInAffectedViews);
            }

            private static readonly StatelessDependencyDeclarer RowValuesTrigger = new StatelessDependencyDeclarer(RowValuesTrigger_);
            private static Trigger RowValuesTrigger_(DocumentNode node)
            {
                return Trigger.CreateMutablePropertyTrigger<DocumentNode>(node, PropertyNames.Column,
                    column => ((IRowValueProvider)column).GetValuesChangedTrigger());
            }
            #region PersistenceCtor

            protected DocumentNodeColumnWrapper(SerializationInfo info, StreamingContext context)
                      : base(info, context)
            {
                // Unlike DataViewColumnWrapper, this wrapper always reads the reference back,
                // since it stores no signature to find the node again.
                DeserializeProperty(info, context, PropertyNames.Column, out column);
                this.InitRuntimeProperties();
            }

            protected override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                base.GetObjectData(info, context);

                SerializeProperty(info, context, this.column);
            }
            #endregion
        }

        #endregion WrappingClasses

        #region Ctor
        /// <summary>
        /// Creates a new <see cref="VirtualColumnProducer"/>
        /// </summary>
        internal VirtualColumnProducer()
        {
            // Columns, Id and AvailableSignatures are created as read-only properties; the input
            // list and the identifier dictionary are undoable properties that can change later.
            CreateReadOnlyProperty(PrivatePropertyNames.Columns, new VirtualColumnCollection(), out this.columns);
            CreateProperty(PrivatePropertyNames.SelectedInputColumns, out this.selectedInputColumns);
            // Each new producer gets a fresh Id; the deserialization constructor restores the
            // stored one instead.
            CreateReadOnlyProperty(PrivatePropertyNames.Id, Guid.NewGuid(), out this.id);
            CreateReadOnlyProperty(PrivatePropertyNames.AvailableSignatures, new VirtualColumnAvailableInputCollection(), out this.availableColumns);
            CreateProperty<VirtualColumnInputIdentifier, VirtualColumnInputCollection>(PrivatePropertyNames.InputIdentifiersToInputs, out this.inputIdToInputs);
            // Runtime properties are not persisted, so the deserialization constructor ends with
            // this same call.
            InitRuntimeProperties(out nameMapper, out modelCacheKey, out allSelectedInputSignatures, out dispatcherGuid);
        }

        /// <summary>
        /// Enumerates only the identifiers declared through CreateInputs.
        /// </summary>
        internal IEnumerable<VirtualColumnInputIdentifier> InputIdentifiers => inputIdToInputs.Keys;

        internal Guid DispatcherGuid => dispatcherGuid.Value;

        /// <summary>
        /// This are runtime properties only.
        /// </summary>
        private void InitRuntimeProperties(
            out RuntimeProperty<Dictionary<DataColumnSignature, int>> nameMapper,
            out RuntimeProperty<VirtualValueRequestCacheKey> modelKey,
            out RuntimeProperty<ImmutableSet<DataColumnSignature>> set,
            out RuntimeConstant<Guid> dispatcherGuid)
        {
            // The fields are readonly and can only be assigned in constructors, which is why both
            // constructors pass them in as out parameters.
            CreateRuntimeProperty(PrivatePropertyNames.AllSelectedInputSignatures, out set, AllSelectedInputSignaturesTrigger, AllSelectedInputSignaturesCompute);

            // The producer's RowValues relay raises its event whenever RowValuesTrigger fires,
            // which covers input changes and the derived class's cache key trigger.
            CreateEventRelay(PropertyNames.RowValues, RowValuesTrigger, EventRelayMode.PropagateEventsInAffectedViews);
            CreateRuntimeProperty(PrivatePropertyNames.NameMapper, out nameMapper, NameMapperTrigger, NameMapperCompute);
            // The model cache key shares RowValuesTrigger, so it is recomputed whenever the row
            // values may have changed.
            CreateRuntimeProperty(PrivatePropertyNames.ModelCacheKey, out modelKey, RowValuesTrigger, ModelCacheKeyCompute);
            CreateRuntimeConstant(out dispatcherGuid, () => Guid.NewGuid());

        }


        private static readonly StatelessDependencyDeclarer AllSelectedInputSignaturesTrigger = new StatelessDependencyDeclarer(AllSelectedInputSignaturesTrigger_);
        private static Trigger AllSelectedInputSignaturesTrigger_(DocumentNode node)
        {
            // Fires when the identifier dictionary property changes, or when Items of any
            // VirtualColumnInputCollection below this node changes, that is, when a chosen
            // signature is added or removed.
            return Trigger.CreateCompositeTrigger(Trigger.CreatePropertyTrigger(node, PrivatePropertyNames.InputIdentifiersToInputs),
                Trigger.CreateSubTreeTrigger(node, typeof(VirtualColumnInputCollection),
                VirtualColumnInputCollection.PropertyNames.Items));
        }

        private static readonly StatelessPropertyComputer<ImmutableSet<DataColumnSignature>> AllSelectedInputSignaturesCompute = new StatelessPropertyComputer<ImmutableSet<DataColumnSignature>>(node =>
        {
            var producer = (VirtualColumnProducer)node;
            var builder = new ImmutableSetBuilder<DataColumnSignature>();
            // Merges every input collection, so a signature chosen under two identifiers appears
            // once; for example, X → {A, B} and Y → {B, C} give {A, B, C}.
            foreach (VirtualColumnInputCollection r in producer.inputIdToInputs.Values)
            {
                builder.AddRange(r);
            }
            return builder.Build();
        });

        private static readonly StatelessDependencyDeclarer NameMapperTrigger = new StatelessDependencyDeclarer(NameMapperTrigger_);
        private static Trigger NameMapperTrigger_(DocumentNode node)
        {
            // Only a change of the SelectedInputColumns property recomputes the map.
            return Trigger.CreatePropertyTrigger(node, PrivatePropertyNames.SelectedInputColumns);
        }
        private static readonly StatelessPropertyComputer<Dictionary<DataColumnSignature, int>> NameMapperCompute = new StatelessPropertyComputer<Dictionary<DataColumnSignature, int>>(node =>
        {
            var producer = (VirtualColumnProducer)node;
            var ret = new Dictionary<DataColumnSignature, int>();
            var index = 0;
            // Reading SelectedInputColumns ensures the ResolveSelectedColumns invariant, so the
            // map is built from an up-to-date wrapper list.
            foreach (var wrapper in producer.SelectedInputColumns)
            {
                // Each wrapper's signature maps to its list position; for example, wrappers for A,
                // B and C give {A: 0, B: 1, C: 2}. Dictionary.Add throws if two wrappers report
                // the same signature.
                ret.Add(wrapper.ValueProducer.DataColumnSignature, index);
                index++;
            }
            return ret;
        });

        private static readonly StatelessDependencyDeclarer RowValuesTrigger = new StatelessDependencyDeclarer(RowValuesTrigger_);
        [DoNotUseOutsideAssembly]
        internal static Trigger RowValuesTrigger_(DocumentNode node)
        {
            // Combines three sources: the selected input list itself, RowValues relayed by any
            // ColumnWrapper in the subtree, and the derived class's cache key trigger, which is
            // reached through a cast so that the override is used.
            return Trigger.CreateCompositeTrigger(Trigger.CreatePropertyTrigger(node, PrivatePropertyNames.SelectedInputColumns),
                Trigger.CreateSubTreeTrigger(node, typeof(ColumnWrapper), ColumnWrapper.PropertyNames.RowValues),
                ((VirtualColumnProducer)node).GetCacheKeyTriggerCore());
        }

        /// <summary>
        /// Wraps whatever GetCacheKeyCore returns in an ObjectCacheKey; the cached value is
        /// recomputed when RowValuesTrigger fires.
        /// </summary>
        private static readonly StatelessPropertyComputer<VirtualValueRequestCacheKey> ModelCacheKeyCompute =
           new StatelessPropertyComputer<VirtualValueRequestCacheKey>((node) => new ObjectCacheKey(
                  ((VirtualColumnProducer)node).GetCacheKeyCore()));
        /// <summary>
        /// Must be deterministic.
        /// </summary>
        /// <returns>An object uniquely identifying the current state. </returns>
        [ApiVersion("2.2.0")]
        protected virtual object GetCacheKeyCore()
        {
            // The default returns the shared IgnoreCacheKey value, which ModelCacheKeyCompute
            // still wraps in an ObjectCacheKey.
            return VirtualValueRequestCacheKey.IgnoreCacheKey;
        }
        #endregion
        #region Internals
        internal VirtualValueRequestCacheKey ModelCacheKey => modelCacheKey.Value;

        /// <summary>
        /// Gets the unique identifier for this <see cref="VirtualColumnProducer"/>.
        /// </summary>
        internal Guid Id => id;

        /// <summary>
        /// Gets/sets the type identifier of this <see cref="VirtualColumnProducer"/>.
        /// </summary>
        public TypeIdentifier TypeId
        {
            [ApiVersion("2.2.0")]
            get
            {
                // Reading TypeId before a value is set is an error; it does not return null.
                if (this.typeId is null)
                {
                    throw ExceptionHelper.InvalidOperation("The TypeId property has not yet been set.");
                }
                return this.typeId;
            }

            internal set
            {
                // Null is rejected first and a second assignment is refused, so the setter
                // succeeds at most once; ResolveTypeId writes the field directly and is not bound
                // by this check.
                Robustness.ValidateArgumentNotNull(nameof(TypeId), value);

                if (this.typeId != null)
                {
                    throw ExceptionHelper.InvalidOperation("The TypeId property can only be set once.");
                }
                this.typeId = value;
            }
        }

        /// <summary>
        /// Gets the collection of columns that this <see cref="VirtualColumnProducer"/> produces.
        /// </summary>
        public VirtualColumnCollection Columns
        {
            [ApiVersion("2.2.0")]
            get { return this.columns; }
        }

        /// <summary>
        /// Gets the collection of available columns for this <see cref="VirtualColumnProducer"/>.
        /// </summary>
        protected VirtualColumnAvailableInputCollection AvailableInputs
        {
            [ApiVersion("2.2.0")]
            get { return this.availableColumns; }
        }

        /// <summary>
        /// if not in canidate set throws
        /// </summary>
        /// <param name="signatures"></param>
        internal void ValidateSignaturesInAvailableInputs(IEnumerable<DataColumnSignature> signatures)
        {
            // The available inputs are copied into a set so that Contains can test each signature
            // against it, either exactly or through a match with the same name.
            Set<DataColumnSignature> set = new Set<DataColumnSignature>();
            set.AddRange(AvailableInputs);
            foreach (var signature in signatures)
            {
                // The first signature not found stops validation with an exception; this method
                // changes nothing.
                Robustness.Validate(Contains(set, signature), $"The selected input {signature.Name} is not a valid input for this producer.");
            }
        }

        /// <summary>
        /// Reading this may compute the runtime property from the current wrapper list.
        /// </summary>
        private Dictionary<DataColumnSignature, int> NameMapper
            => nameMapper.Value;

        /// <summary>
        /// Gets the input values requested by a <see cref="VirtualColumn"/>.
        /// </summary>
        internal IList<DataValue> GetInputValues(VirtualColumn vc, int dataRowIndex)
        {
            var ret = new List<DataValue>();
            // An identifier that was never declared for this producer yields an empty list rather
            // than an error.
            if (inputIdToInputs.TryGetValue(vc.InputIdentifier, out VirtualColumnInputCollection set))
            {
                // One value is returned per signature, in the order of the identifier's input
                // collection, so callers can read the values by position.
                foreach (DataColumnSignature signature in set)
                {
                    // The index points into selectedInputColumns because NameMapper was built from
                    // that list.
                    if (TryGetWrapperIndex(signature, out int index))
                    {
                        ColumnWrapper chosenColumn = selectedInputColumns[index];
                        // A wrapper without a provider still adds one entry, an empty value of the
                        // signature's data type, so the list length stays equal to the signature
                        // count.
                        if (chosenColumn.ValueProducer != null)
                        {
                            ret.Add(chosenColumn.ValueProducer.GetValue(dataRowIndex));
                        }
                        else
                        {
                            DataValue val = DataValue.Create(signature.DataType);
                            ret.Add(val);
                        }
                    }
                    else
                    {
                        // A signature with no matching wrapper is padded the same way; for
                        // example, inputs {A, B} with only A resolved give [value of A, empty
                        // value of B's type].
                        DataValue val = DataValue.Create(signature.DataType);
                        ret.Add(val);
                    }
                }
            }
            return ret;
        }
        #endregion
        #region Plumbing
        /// <summary>
        /// Creates a dedicated workers and a dispatcher to handle computation in the column.
        /// </summary>
        internal Elteno.Dxp.Framework.Threading.WorkerFactory CreateWorkerFactory()
        {
            VirtualColumnProducerFactory factory;
            if (Context.GetService<VirtualColumnRegistry>().TryGetFactory(this.TypeId, out factory))
            {
                if (GetType().Equals(typeof(VirtualColumnProducerStandIn)))
                {
                    return new VirtualValueWorkerStandInFactory();
                }
                else
                {
                    var threadingModel = GetThreadingModelCore();
                    // TypeId.Name is passed to the factory together with the threading model from
                    // GetThreadingModelCore.
                    var prefix = TypeId.Name;

                    return factory.CreateWorkerFactory(threadingModel, prefix);
                }
            }
            else
            {
                return new VirtualValueWorkerStandInFactory();
            }


        }
        #endregion
        /// <summary>
        /// Prompts the user for configuration options for this VirtualColumnProducer.
        /// </summary>
        /// <param name="promptMode">The mode when prompting the user.</param>
        [ApiVersion("2.2.0")]
        public void Prompt(PromptMode promptMode)
        {
            // NotAllowed skips the prompt. Allowed skips it unless the derived class asks for it.
            // Any other mode always prompts. A cancel is raised as an exception so the caller's
            // operation aborts.
            if (promptMode == PromptMode.NotAllowed || promptMode == PromptMode.Allowed && !GetNeedsPrompting())
            {
                return;
            }

            // The prompt service receives this node itself; any result other than Cancel returns
            // normally.
            PromptService service = Context.GetService<PromptService>();
            PromptResult result = service.Prompt(this);
            if (result == PromptResult.Cancel)
            {
                throw new PromptCanceledException();
            }
        }

        /// <summary>
        /// Prompts the user for configuration options but only for credential-related information.
        /// </summary>
        /// <param name="promptMode">The mode when prompting the user.</param>
        internal void PromptCredentials(PromptMode promptMode)
        {
            // Follows the same mode rules as Prompt, but the Allowed case depends on
            // NeedsCredentialsPrompting, which is false when no credentials model exists.
            if (promptMode == PromptMode.NotAllowed || promptMode == PromptMode.Allowed && !NeedsCredentialsPrompting)
            {
                return;
            }

            // The prompt service is shown only the credentials model, not the producer.
            CredentialsModel model = GetCredentialsModel();
            PromptService service = Context.GetService<PromptService>();
            PromptResult result = service.Prompt(model);
            if (result == PromptResult.Cancel)
            {
                // A cancel aborts the caller's operation through PromptCanceledException, as in
                // Prompt.
                throw new PromptCanceledException();
            }
        }


        private Trigger GetConfigureColumnsTrigger()
        {
            // Uses the same dictionary and Items triggers as AllSelectedInputSignaturesTrigger_,
            // combined with the derived class's own trigger, to decide when ResolveColumns runs
            // ConfigureColumnsCore again.
            return Trigger.CreateCompositeTrigger(Trigger.CreatePropertyTrigger(this, PrivatePropertyNames.InputIdentifiersToInputs),
                Trigger.CreateSubTreeTrigger(this, typeof(VirtualColumnInputCollection),
                VirtualColumnInputCollection.PropertyNames.Items), GetConfigureColumnsTriggerCore());
        }

        /// <summary>
        /// Gets a trigger that is part of the row values trigger of this producer, so that
        /// the cached row values are invalidated when it fires.
        /// 
        /// Result should be deterministic. Default = NeverTrigger.
        /// </summary>
        [ApiVersion("2.2.0")]
        protected virtual Trigger GetCacheKeyTriggerCore()
        {
            // NeverTrigger adds nothing to RowValuesTrigger, so by default only input changes
            // invalidate cached row values.
            return Trigger.NeverTrigger;
        }
        #region CoreMembers
        /// <summary>
        /// Override this method to specify how this <see cref="VirtualColumnProducer"/> produces its columns.
        /// </summary>
        [ApiVersion("2.2.0")]
        protected abstract void ConfigureColumnsCore(VirtualColumnsConfigurator configurator);

        /// <summary>
        /// Gets a trigger that will be inspected after each change in the application, and the <see cref="ConfigureColumnsCore"/>
        /// method will be called when this trigger fires true.
        /// </summary>
        /// <returns>A <see cref="Trigger"/>.</returns>
        [ApiVersion("2.2.0")]
        protected abstract Trigger GetConfigureColumnsTriggerCore();

        /// <summary>
        /// Override to tell whether the <see cref="VirtualColumnProducer"/> needs any configuration
        /// from the user before it can produce virtual columns.
        /// </summary>
        [ApiVersion("2.2.0")]
        protected abstract bool GetNeedsPromptingCore();

        /// <summary>
        /// Gets a value indicating whether the <see cref="VirtualColumnProducer"/> needs any configuration
        /// from the user before it can produce virtual columns.
        /// </summary>
        internal bool GetNeedsPrompting()
        {
            // Prompt uses this to decide the Allowed case.
            return GetNeedsPromptingCore();
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="VirtualColumnProducer"/> needs specific credentials
        /// from the user before it can produce virtual columns.
        /// </summary>
        internal bool NeedsCredentialsPrompting
        {
            get
            {
                // Each read builds the model through GetCredentialsModel, which also attaches the
                // credentials service.
                CredentialsModel model = GetCredentialsModel();
                // No model means no credentials prompt; a model asks for a prompt only while it
                // has no credentials.
                return model != null && !model.HasCredentials();
            }
        }

        internal ICollection<VirtualColumnProducer> GetDependencies()
        {

            // Reference equality keeps each producer once by identity, whatever value equality
            // VirtualColumnProducer may define.
            Set<VirtualColumnProducer> ret
                = new Set<VirtualColumnProducer>(ReferenceEqualityComparer<VirtualColumnProducer>.Default);
            // The virtual columns of the ancestor collection are copied into a list before the
            // scan.
            var vcs = new List<VirtualColumn>(Context.GetAncestor<VirtualColumnProducerCollection>().GetVirtualColums());
            foreach (VirtualColumn column in vcs)
            {
                // A producer counts as a dependency when one of its columns matches a signature
                // this producer has chosen as input, either exactly or through signature matching
                // with the same name.
                if (Contains(this.AllSelectedInputSignatures, new DataColumnSignature(column.Properties)))
                {
                    ret.Add(column.Producer);
                }
            }
            return ret;
        }

        private ImmutableSet<DataColumnSignature> AllSelectedInputSignatures
        {
            get
            {
                return allSelectedInputSignatures.Value;
            }
        }
        /// <summary>
        /// Lets the producer configure its columns and applies the result.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="name"></param>
        private void ResolveColumns(DocumentNode node, PropertyName name)
        {
            VirtualColumnsConfigurator configurator =
                new VirtualColumnsConfigurator();

            // The configurator collects what ConfigureColumnsCore declares, and Apply then writes
            // it onto this producer; the node and name parameters only satisfy the event handler
            // signature.
            this.ConfigureColumnsCore(configurator);
            configurator.Apply(this);
        }

        /// <summary>
        /// Declares event handlers.
        /// </summary>
        protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
        {
            base.DeclareInternalEventHandlers(eventManager);

            // Runs ResolveTypeId when a transaction completes, in addition to the call in
            // OnConfigure.
            AddTransactionCompletingCallback(ResolveTypeId);

            // Runs column configuration again whenever the configure trigger fires.
            eventManager.AddEventHandler(ResolveColumns, GetConfigureColumnsTrigger());
            // Watches the Items of Columns so that a producer left with no columns removes itself.
            eventManager.AddEventHandler(RemoveIfNoColumns, Trigger.CreatePropertyTrigger(Columns, VirtualColumnCollection.PropertyNames.Items));

            // Declares the invariant that SelectedInputColumns ensures; it goes stale when the
            // chosen signatures change or when the input provider's available-columns trigger
            // fires.
            eventManager.AddInvariantKeeper(ResolveSelectedColumns, PrivatePropertyNames.ResolveSelectedColumns,
                AllSelectedInputSignaturesTrigger_(this),
                Context.GetService<IVirtualColumnInputProvider>().AvailableColumnsTrigger());

        }

        private void RemoveIfNoColumns(DocumentNode n, PropertyName pn)
        {
            // Removal happens only when the column collection is empty; a producer outside any
            // VirtualColumnProducerCollection is left as is.
            if (Columns.Count == 0)
            {
                var prodcol = Context.GetAncestor<VirtualColumnProducerCollection>();
                if (prodcol != null)
                {
                    prodcol.Remove(this);
                }
            }
        }

        private void ResolveSelectedColumns()
        {
            // The list is cleared and rebuilt inside one internal transaction, so the change is
            // applied as a unit.
            InternalTransaction(() =>
             {
                 this.selectedInputColumns.Clear();

                 // Providers are fetched for the union of all chosen signatures; the loop variable
                 // holds a provider, not a signature.
                 foreach (var signature in Context.GetService<IVirtualColumnInputProvider>().
                     GetSelectedProviders(this, AllSelectedInputSignatures))
                 {
                     DocumentNode node = signature as DocumentNode;
                     if (node != null)
                     {
                         DataColumn col = node as DataColumn;
                         // A DataColumn inside a DataView gets the wrapper that stores its
                         // signature and can find the column again; any other document node is
                         // wrapped by reference only.
                         if (col != null && col.Context.GetAncestor<DataView>() != null)
                         {
                             this.selectedInputColumns.Add(new DataViewColumnWrapper(col));
                         }
                         else
                         {
                             this.selectedInputColumns.Add(new DocumentNodeColumnWrapper(node));
                         }
                     }
                     else
                     {
                         // As in DataViewColumnWrapper, a provider that is not a document node
                         // cannot be wrapped, and it aborts the rebuild.
                         throw ExceptionHelper.Argument("VirtualColumnProducer does not currently support" +
                             "IIndexedValueProviders that are not documentnodes.");
                     }
                 }
             });
        }

        private IList<ColumnWrapper> SelectedInputColumns
        {
            get
            {
                // Reading through this property forces the ResolveSelectedColumns invariant;
                // reading the private field directly skips that step.
                EnsureInvariantHolds(PrivatePropertyNames.ResolveSelectedColumns);
                return this.selectedInputColumns;
            }
        }

        /// <summary>
        /// Call this method in an implementation for
        /// ConfigureColumnsCore to declare that a VirtualColumnInputIdentifier
        /// will be used to select values when creating columns. This will give
        /// the identifier an empty input collection, so that GetInputs
        /// returns a non-null result.
        /// </summary>
        /// <param name="inputIdentifier">The identifier that is declared in this methode.</param>
        [ApiVersion("2.2.0")]
        protected void CreateInputs(VirtualColumnInputIdentifier inputIdentifier)
        {
            // Declaring an identifier that already exists keeps its current input collection,
            // so ConfigureColumnsCore may run again.
            if (!inputIdToInputs.TryGetValue(inputIdentifier, out VirtualColumnInputCollection existing))
            {
                inputIdToInputs.Add(inputIdentifier, new VirtualColumnInputCollection());
            }
        }

        /// <summary>
        /// Get the collection of currently selected signatures for
        /// this input identifier.
        /// </summary>
        [ApiVersion("2.2.0")]
        protected VirtualColumnInputCollection GetInputs(VirtualColumnInputIdentifier inputIdentifier)
        {
            // GetInputs and SetInputs both require CreateInputs to have declared the identifier
            // first.
            if (inputIdToInputs.TryGetValue(inputIdentifier, out VirtualColumnInputCollection set))
            {
                return set;
            }
            else
            {
                throw ExceptionHelper.InvalidOperation("CreateInputs needs to be called with this identifier" +
                    " before calling GetInputs for it.");
            }
        }

        /// <summary>
        /// Replce the selected signatures for this input identifier
        /// based on a colleciton of signatures available in AvaialbleInputs.
        /// Each signature in this collection will represent a column returned from
        /// GetSelectedProviders.
        /// </summary>
        /// <param name="inputIdentifier"></param>
        /// <param name="signatures"></param>
        [ApiVersion("2.2.0")]
        protected void SetInputs(VirtualColumnInputIdentifier inputIdentifier, IEnumerable<DataColumnSignature> signatures)
        {
            // Validation runs before the identifier lookup, so an unavailable signature is
            // reported even for an undeclared identifier.
            ValidateSignaturesInAvailableInputs(signatures);
            if (inputIdToInputs.TryGetValue(inputIdentifier, out VirtualColumnInputCollection set))
            {
                // ReplaceAll changes the collection's contents, and the Items subtree triggers
                // above watch for exactly that change.
                set.ReplaceAll(signatures);
            }
            else
            {
                throw ExceptionHelper.InvalidOperation("CreateInputs needs to be called with this identifier" +
                    " before calling SetInputs for it.");
            }
        }

        /// <summary>
        /// Called after document load or when the producer is configured; resolves the type identifier
        /// against the registered factories.
        /// </summary>
        protected override void OnConfigure()
        {
            base.OnConfigure();
            // Base configuration runs first, then the type identifier is resolved.
            ResolveTypeId();
        }

        private void ResolveTypeId()
        {
            // Without a registry service or a matching factory, the current typeId is kept
            // unchanged.
            VirtualColumnRegistry registry = Context.GetService<VirtualColumnRegistry>();
            if (registry != null)
            {
                VirtualColumnProducerFactory factory = registry.FindFactory(this.typeId);
                if (factory != null)
                {
                    // Writes the field directly and replaces the stored identifier with the
                    // factory's identifier, a change the once-only setter would refuse.
                    this.typeId = factory.TypeIdentifier;
                }
            }


        }
        #endregion

        #region Serialization

        internal IEnumerable<string> ColumnNames
        {
            get
            {
                // The names come from the input provider service, which is given this producer.
                var ret = Context
        .GetService<IVirtualColumnInputProvider>().GetColumnNames(this);

                return ret;
            }
        }

        internal VirtualColumn First
        {
            get
            {
                // Returns the first column in enumeration order, or null when Columns is empty.
                foreach (VirtualColumn column in this.Columns)
                {
                    return column;
                }
                return null;
            }
        }

        /// <summary>
        /// Serialization constructor
        /// </summary>
        protected VirtualColumnProducer(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Reads back the six properties that GetObjectData writes; each is read by its
            // property name.
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.TypeId, out this.typeId);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Columns, out this.columns);
            DeserializeProperty(info, context, PrivatePropertyNames.SelectedInputColumns, out this.selectedInputColumns);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.AvailableSignatures, out this.availableColumns);
            DeserializeProperty(info, context, PrivatePropertyNames.InputIdentifiersToInputs, out this.inputIdToInputs);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Id, out this.id);

            // Runtime properties and the dispatcher Guid are created fresh, as in the default
            // constructor.
            InitRuntimeProperties(out nameMapper, out modelCacheKey, out allSelectedInputSignatures, out dispatcherGuid);
        }

        /// <summary>
        /// Serializes the object.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The runtime caches and dispatcherGuid are not written; they are rebuilt on load.
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.TypeId, this.typeId);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Columns, this.columns);
            SerializeProperty(info, context, this.selectedInputColumns);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Id, this.id);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.AvailableSignatures, this.availableColumns);
            SerializeProperty(info, context, this.inputIdToInputs);
        }
        #endregion

        internal static bool Contains(IImmutableSet<DataColumnSignature> signatures, DataColumnSignature dataColumnSignature)
        {
            // An exact hit answers at once; signature matching is tried only otherwise.
            if (signatures.Contains(dataColumnSignature))
            {
                return true;
            }
            else
            {
                Dictionary<DataColumnSignature, DataColumnSignature> matches;
                // DataColumnSignature.Match with default behaviour may pair the signature with a
                // different one from the set.
                DataColumnSignature.Match(new[] { dataColumnSignature }, signatures, DataColumnSignature.MatchBehavior.Default, out matches);
                if (matches.TryGetValue(dataColumnSignature, out DataColumnSignature match))
                {
                    // A match counts only if its name equals the requested name under string
                    // Equals, which is case-sensitive and ordinal; otherwise the result is false.
                    return match.Name.Equals(dataColumnSignature.Name);
                }
                else
                {
                    return false;
                }
            }
        }

        internal void ReplaceInputsIds(VirtualColumnInputIdentifier inputIdentifier, IEnumerable<DataColumnSignature> signatures)
        {
            // Unlike SetInputs, this makes no availability check and does nothing for an
            // undeclared identifier.
            if (inputIdToInputs.TryGetValue(inputIdentifier, out VirtualColumnInputCollection set))
            {
                set.ReplaceAll(signatures);
            }
        }

        private bool TryGetWrapperIndex(DataColumnSignature signature, out int wrapperIndex)
        {
            // Exact signature lookup comes first; for example, with NameMapper {A: 0, B: 1},
            // asking for B gives index 1.
            if (NameMapper.TryGetValue(signature, out wrapperIndex))
            {
                return true;
            }
            else
            {
                // Otherwise the signature is matched against the mapped keys in the same way as in
                // Contains.
                DataColumnSignature.Match(new[] { signature }, NameMapper.Keys, DataColumnSignature.MatchBehavior.Default, out Dictionary<DataColumnSignature, DataColumnSignature> matches);
                if (matches.TryGetValue(signature, out DataColumnSignature match))
                {
                    // A matched signature with a different name is rejected with -1, and
                    // GetInputValues then pads the value.
                    if (!match.Name.Equals(signature.Name))
                    {
                        wrapperIndex = -1;
                        return false;
                    }

                    // Returns the index of the matched key.
                    return NameMapper.TryGetValue(match, out wrapperIndex);
                }
                // When nothing matches, the index is also set to -1 and the result is false.
                wrapperIndex = -1;
                return false;
            }
        }

        /// <summary>
        /// Gets the credentials model used by this <see cref="VirtualColumnProducer"/> to authenticate
        /// against external servers.
        /// </summary>
        internal CredentialsModel GetCredentialsModel()
        {
            CredentialsModel model = GetCredentialsModelCore();
            if (model == null)
            {
                return null;
            }

            // Each call attaches the current CredentialsService to the model returned by the
            // override before handing the model out.
            model.CredentialsService = Context.GetService<CredentialsService>();
            return model;
        }

        /// <summary>
        /// Gets the credentials model used by this <see cref="VirtualColumnProducer"/> to authenticate
        /// against external servers.
        /// </summary>
        /// <returns>A class that implements the CredentialsModel base class or null.</returns>
        [ApiVersion("2.2.0")]
        protected virtual CredentialsModel GetCredentialsModelCore()
        {
            // The default returns null, so NeedsCredentialsPrompting is false and
            // PromptCredentials returns at once in Allowed mode.
            return null;
        }
    }
}
