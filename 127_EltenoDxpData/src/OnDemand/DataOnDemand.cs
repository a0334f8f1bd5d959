using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Access.Modeling;

namespace Elteno.Dxp.Data.OnDemand
{
    /// <summary>
    /// Represents a persistent on-demand data import that can be executed on command.
    /// </summary>
    [PersistenceVersion(13)]
    [Serializable]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1724:TypeNamesShouldNotMatchNamespaces", Justification = "OnDemand is a qualifier namespace here")]
    sealed class DataOnDemand : DocumentNode
    {
        /// <summary>
        /// Identifiers for the properties in this document node.
        /// </summary>
        public new abstract class PropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// Refresh mode.
            /// </summary>
            public static readonly PropertyName RefreshMode = DocumentNode.PropertyNames.CreatePropertyName("RefreshMode");
        }

        private new abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            public static readonly PropertyName Implementation = DocumentNode.PropertyNames.CreatePropertyName("Implementation");
        }

        /// <summary>
        /// This declarer ties the RefreshMode property to the implementation's UpdateBehavior
        /// property, so a change to the update behavior is raised as a RefreshMode change on this
        /// node.
        /// </summary>
        private static readonly StatelessDependencyDeclarer RefreshModeTrigger = RefreshModeTrigger_;
        private static Trigger RefreshModeTrigger_(DocumentNode node)
        {
            var importer = (DataOnDemand)node;
            return Trigger.CreatePropertyTrigger(importer.impl, DataFunctionImpl.PropertyNames.UpdateBehavior);
        }

        private readonly BaseDataOnDemandImpl impl;

        public DataOnDemand(BaseDataOnDemandImpl impl)
        {
            // The implementation is a read-only property, set once. Both the constructor and
            // deserialization must set it before the event relay is created.
            CreateReadOnlyProperty(PrivatePropertyNames.Implementation, impl, out this.impl);
            InitializeRuntimeProperties();
        }

        private DataOnDemand(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Implementation, out this.impl);
            // The event relay is not persisted, so it has to be rebuilt after deserialization just
            // as in the normal constructor.
            InitializeRuntimeProperties();
        }

        public DataOnDemandSettings Settings => impl.Settings;

        public DataTableRefreshMode RefreshMode
        {
            get
            {
                // Only Automatic counts as Automatic. Every other update behavior is reported as
                // Manual.
                return impl.UpdateBehavior == DataFunctionUpdateBehavior.Automatic ? DataTableRefreshMode.Automatic : DataTableRefreshMode.Manual;
            }

            set
            {
                impl.UpdateBehavior = value == DataTableRefreshMode.Automatic ? DataFunctionUpdateBehavior.Automatic : DataFunctionUpdateBehavior.Manual;
            }
        }

        public DataTable ResultTable => impl.ResultTable;

        internal BaseDataOnDemandImpl Implementation => impl;

        /// <summary>
        /// Sets the refresh mode of the on-demand loader without ending in an inconsistent state if the on-demand loads a table that is about to disappear.
        /// </summary>
        /// <param name="refreshMode">The refresh mode.</param>
        public void SetRefreshModeWithoutExecuting(DataTableRefreshMode refreshMode)
        {
            var updateBehavior = refreshMode == DataTableRefreshMode.Automatic ? DataFunctionUpdateBehavior.Automatic : DataFunctionUpdateBehavior.Manual;
            // This changes the behavior without triggering a load, unlike the RefreshMode setter,
            // which goes through the implementation's UpdateBehavior.
            impl.SetUpdateBehaviorWithoutExecution(updateBehavior);
        }

        /// <summary>
        /// Configures the on-demand loader with the settings provided.
        /// </summary>
        /// <param name="settings">The on demand settings to use.</param>
        /// <param name="allowCaching">Indicates whether caching is desired.</param>
        public void SetSettings(DataOnDemandSettings settings, bool allowCaching)
        {
            Robustness.ValidateArgumentNotNull("settings", settings);
            impl.SetSettings(settings, allowCaching);
        }

        /// <summary>
        /// Triggers loading the on-demand data asynchronously after a <see cref="CreateProducer()"/> have been called.
        /// </summary>
        public void Execute()
        {
            // Loading needs a result producer, so CreateProducer must have been called first.
            // Otherwise this throws InvalidOperation.
            if (!impl.HasResultProducer)
            {
                throw ExceptionHelper.InvalidOperation("CreateProducer() must be called before Execute()");
            }

            impl.Execute();
        }

        /// <summary>
        /// Loads the on-demand data synchronously on the calling thread.
        /// </summary>
        /// <remarks>
        /// <see cref="CreateProducer()"/> must be called before this method is called. The UI thread must <b>not</b> call it. In case the on-demand source is a service, you must not be within an authentication context.
        /// </remarks>
        /// <exception cref="ExternalException">
        /// An exception is thrown if an error custom error was encountered while loading data.
        /// </exception>
        public void ExecuteSynchronously()
        {
            // The same precondition as Execute: without a result producer this throws before any
            // loading starts.
            if (!impl.HasResultProducer)
            {
                throw ExceptionHelper.InvalidOperation("CreateProducer() must be called before ExecuteSynchronously()");
            }

            impl.ExecuteSynchronously(false);
        }

        /// <summary>
        /// Gets a set of prompt requests that will be needed to load the value of this data on demand once the query is ready to load.
        /// Those prompt requests may be used to create prompt values through <see cref="PromptValuesBuilder"/>.
        /// </summary>
        public IEnumerable<PromptRequest> GetPromptRequests()
        {
            return impl.GetPromptRequests();
        }

        /// <summary>
        /// Builds a calculated column producer that can be authorized on proper action while execution.
        /// </summary>
        /// <returns>An unauthorized column producer.</returns>
        public DataColumnProducer CreateProducer()
        {
            return CreateProducer(null);
        }

        /// <summary>
        /// Builds a calculated column producer that can be authorized on proper action while execution.
        /// </summary>
        /// <param name="transformations">Transformations to depend on. If not null, they will also be added to the end.</param>
        /// <returns>An unauthorized column producer.</returns>
        public DataColumnProducer CreateProducer(IList<DataTransformation> transformations)
        {
            return impl.CreateProducer(transformations);
        }

        public void Validate()
        {
            Implementation.Validate();
        }

        internal bool TryGetMruListItem(out MRUListItem mruListItem)
        {
            return Implementation.TryGetMruListItem(out mruListItem);
        }

        internal HashSet<Guid> GetLibraryDependencies()
        {
            return Implementation.GetLibraryDependencies();
        }

        #region Serialization/deserialization
        /// <summary>
        /// Used for serialization purpose
        /// </summary>
        /// <param name="info">Serialization info</param>
        /// <param name="context">Streaming context</param>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Implementation, impl);
        }
        #endregion

        private void InitializeRuntimeProperties()
        {
            // ReflectOwn relays changes from the trigger as this node's own RefreshMode property
            // change.
            this.CreateEventRelay(PropertyNames.RefreshMode, RefreshModeTrigger, EventRelayMode.DoNotPropagateViewEvents);
        }
    }

    [Serializable]
    [PersistenceVersion(6)]
    [ExcludeSubtreeFromState]
    sealed class DataOnDemandCollection : DocumentNode, IEnumerable<DataOnDemand>
    {
        /// <summary>
        /// Identifiers for the properties in this document node.
        /// </summary>
        public new abstract class PropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// Items.
            /// </summary>
            public static readonly PropertyName Items = CreatePropertyName("Items");
        }

        private readonly UndoableList<DataOnDemand> items;

        public DataOnDemandCollection()
        {
            CreateProperty(PropertyNames.Items, out items);
        }

        #region Serialization
        /// <summary>
        /// Deserialization constructor used by the framework.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Streaming context.</param>
        private DataOnDemandCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeProperty(info, context, PropertyNames.Items, out items);
        }

        #endregion

        public int Count => items.Count;

        /// <summary>
        /// Adds a DataOnDemand to the collection.
        /// <seealso cref="DataOnDemand"/>.
        /// </summary>
        public DataOnDemand AddInformationLink(DataOnDemandMetadata metaData, InformationLinkElement informationLink, DataOnDemandSettings settings, bool allowCaching)
        {
            // Building the definition, filling the inputs and adding the item happen in one
            // internal transaction. If anything throws before FlagForCommit, none of it is
            // committed.
            using (TransactionHandle transaction = BeginInternalTransaction())
            {
                DataOnDemandFunctionDefinitionBuilder builder =
                    DataOnDemandFunctionDefinitionBuilder.CreateFromInformationLink(
                    Context.GetService<DataManager>(), settings, metaData, informationLink,
                        allowCaching && !informationLink.IsUserDependent());
                builder.Build();

                BaseDataOnDemandImpl impl = new InformationLinkDataOnDemandImpl(metaData, informationLink, builder.InputReferences, builder.FunctionDefinition);
                // The builder's arguments are copied into the inputs by parameter name, so a later
                // argument with the same name overwrites an earlier one.
                foreach (KeyValuePair<InputParameter, DataFunctionInputImpl> pair in builder.Arguments)
                {
                    impl.InputsImpl[pair.Key.Name] = pair.Value;
                }

                DataOnDemand dataOnDemand = new DataOnDemand(impl);

                items.Add(dataOnDemand);

                transaction.FlagForCommit();

                return dataOnDemand;
            }
        }

        /// <summary>
        /// Adds a <see cref="DataOnDemand"/> to the collection. 
        /// A <see cref="DataOnDemand"/> contain a source definition and supports loading of on-demand.
        /// </summary>
        /// <remarks>
        /// This is a specialized method to support re-imports of data from connector imports. 
        /// It requires the predefined vjv type file dictionary to be in place in order to compile and cannot be used without it.
        /// </remarks>
        /// <param name="metaData">Metadata for on-demand.</param>
        /// <param name="dataConnection">The data connection for the import.</param>
        /// <param name="virtualJoinViewId">The source definition for the data to be imported.</param>
        /// <param name="settings">The on-demand settings associated with it. These cannot be changed for this API class.</param>
        /// <param name="allowCaching">Whether to allow caching of the values on demand.</param>
        /// <returns>The added instance of <see cref="DataOnDemand"/>.</returns>
        public DataOnDemand AddConnectorImportVirtualJoinView(DataOnDemandMetadata metaData, ManagedDataConnection dataConnection, Guid virtualJoinViewId, DataOnDemandSettings settings, bool allowCaching)
        {
            return AddConnectorImportVirtualJoinView(metaData, dataConnection, virtualJoinViewId, settings, allowCaching, Guid.NewGuid());
        }

        /// <summary>
        /// Adds a <see cref="DataOnDemand"/> to the collection. 
        /// A <see cref="DataOnDemand"/> contain a source definition and supports loading of on-demand.
        /// </summary>
        /// <remarks>
        /// This is a specialized method to support re-imports of data from connector imports. 
        /// It requires the predefined vjv type file dictionary to be in place in order to compile and cannot be used without it.
        /// </remarks>
        /// <param name="metaData">Metadata for on-demand.</param>
        /// <param name="dataConnection">The data connection for the import.</param>
        /// <param name="virtualJoinViewId">The source definition for the data to be imported.</param>
        /// <param name="settings">The on-demand settings associated with it. These cannot be changed for this API class.</param>
        /// <param name="allowCaching">Whether to allow caching of the values on demand.</param>
        /// <param name="promptCollectionId">The id of the collection of prompt requests associated with this on-demand operation.</param>
        /// <returns>The added instance of <see cref="DataOnDemand"/>.</returns>
        public DataOnDemand AddConnectorImportVirtualJoinView(DataOnDemandMetadata metaData, ManagedDataConnection dataConnection, Guid virtualJoinViewId, DataOnDemandSettings settings, bool allowCaching, Guid promptCollectionId)
        {
            // An empty prompt collection id is rejected. The shorter overload always passes a new,
            // non-empty id.
            Robustness.ValidateArgumentNotEmptyGuid("promptCollectionId", promptCollectionId);

            using (TransactionHandle transaction = BeginInternalTransaction())
            {
                DataOnDemandFunctionDefinitionBuilder builder =
                    DataOnDemandFunctionDefinitionBuilder.CreateFromConnectorImport(
                    Context.GetService<DataManager>(), settings, metaData, dataConnection, virtualJoinViewId, promptCollectionId, allowCaching);
                builder.Build();

                BaseDataOnDemandImpl impl = new ConnectorImportDataOnDemandImpl(metaData, dataConnection, virtualJoinViewId, builder.InputReferences, builder.FunctionDefinition, promptCollectionId);
                foreach (KeyValuePair<InputParameter, DataFunctionInputImpl> pair in builder.Arguments)
                {
                    impl.InputsImpl[pair.Key.Name] = pair.Value;
                }

                DataOnDemand dataOnDemand = new DataOnDemand(impl);

                items.Add(dataOnDemand);

                transaction.FlagForCommit();

                return dataOnDemand;
            }
        }

        /// <summary>
        /// Adds a <see cref="DataOnDemand"/> to the collection. A <see cref="DataOnDemand"/> contain a source definition and supports loading of on-demand.
        /// </summary>
        /// <remarks>
        /// This is a specialized method to support main-DXP in-db streaming from connector imports. 
        /// It requires the predefined vjv type file dictionary to be in place in order to compile and cannot be used without it.
        /// </remarks>
        /// <param name="metaData">Metadata for the added on-demand data.</param>
        /// <param name="dataConnection">The data connection for the import.</param>
        /// <param name="virtualJoinViewId">The source definition for the data to be imported.</param>
        /// <param name="settings">The on-demand settings associated with it. These cannot be changed for this API class.</param>
        /// <param name="allowCaching">Whether to allow caching of the values on demand.</param>
        /// <returns>The added instance of <see cref="DataOnDemand"/>.</returns>
        public DataOnDemand AddConnectorInDbVirtualJoinView(DataOnDemandMetadata metaData, ManagedDataConnection dataConnection, Guid virtualJoinViewId, DataOnDemandSettings settings, bool allowCaching)
        {
            using (TransactionHandle transaction = BeginInternalTransaction())
            {
                // In-db loaders always get a new prompt collection id, since the caller cannot
                // supply one.
                Guid promptCollectionId = Guid.NewGuid();

                DataOnDemandFunctionDefinitionBuilder builder =
                    DataOnDemandFunctionDefinitionBuilder.CreateFromConnectorInDb(
                    Context.GetService<DataManager>(), settings, metaData, dataConnection, virtualJoinViewId, promptCollectionId, allowCaching);
                builder.Build();

                BaseDataOnDemandImpl impl = new ConnectorInDbDataOnDemandImpl(metaData, dataConnection, virtualJoinViewId, builder.InputReferences, builder.FunctionDefinition, promptCollectionId);
                foreach (KeyValuePair<InputParameter, DataFunctionInputImpl> pair in builder.Arguments)
                {
                    impl.InputsImpl[pair.Key.Name] = pair.Value;
                }

                DataOnDemand dataOnDemand = new DataOnDemand(impl);

                items.Add(dataOnDemand);

                transaction.FlagForCommit();

                return dataOnDemand;
            }
        }

        public bool Remove(DataOnDemand dataOnDemand)
        {
            return items.Remove(dataOnDemand);
        }

        public void Clear()
        {
            items.Clear();
        }

        #region IEnumerable<DataOnDemand> Members

        public IEnumerator<DataOnDemand> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }

        #endregion

        #region Serialization/Deserialization
        /// <summary>
        /// Used for serialization purpose
        /// </summary>
        /// <param name="info">Serialization info</param>
        /// <param name="context">Streaming context</param>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Only the items list is saved. The constructor reads it back under
            // PropertyNames.Items.
            SerializeProperty(info, context, items);
        }
        #endregion
    }

    [Serializable]
    [PersistenceVersion(29)]
    [PersistenceCompatibilityFieldRemoved(29, 0, "Transformations", typeof(Framework.ImmutableCollections.ImmutableList<DataTransformation>))]
    [Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
    sealed class DataOnDemandColumnProducer : ExternalColumnProducer
    {
        /// <summary>
        /// Creates an instance of a calculated column producer. 
        /// </summary>
        public DataOnDemandColumnProducer(Data.Persistence.CxxViewResult producerResult, BaseDataOnDemandImpl dataOnDemand)
            : base(producerResult, dataOnDemand, null)
        {

        }

        /// <summary>
        /// Deserialization constructor used by the framework.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Streaming context.</param>
        private DataOnDemandColumnProducer(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public override bool IsLeafProducer => true;

        public override Guid PromptCollectionId
        {
            get
            {
                // Only connector-import loaders carry their own prompt collection id. Every other
                // implementation falls back to the base value.
                if (NeedsRefreshComputer is ConnectorImportDataOnDemandImpl cImp)
                {
                    return cImp.PromptCollectionId;
                }
                else
                {
                    return base.PromptCollectionId;
                }
            }
        }

        public override bool LoadsDataOnDemand => true;

        public override ManagedDataConnection DataConnectionReference
        {
            get
            {
                // Only connector-import loaders report their data connection here.
                // Information-link loaders and any other implementation use the base value.
                if (NeedsRefreshComputer is ConnectorImportDataOnDemandImpl cImp)
                {
                    return cImp.DataConnection;
                }
                else
                {
                    return base.DataConnectionReference;
                }
            }
        }

        public ConnectorImportDataOnDemandImpl ConnectorImportDataOnDemand => NeedsRefreshComputer as ConnectorImportDataOnDemandImpl;


        internal override T Accept<T>(IDataColumnProducerVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        internal override void Accept(IDataColumnProducerVisitor visitor)
        {
            visitor.Visit(this);
        }

        internal override void UpdateConnectionDependent(ManagedDataConnection dataConnection, Dictionary<Guid, Guid> virtualJoinViewsIdsToUpdate, HashSet<DataColumnProducer> affectedLeafProducers, List<Action> actionsToPerformBeforeLoadingOnDemand)
        {
            // The producer is marked as affected only when the loader actually changed its virtual
            // join view id. Unaffected producers are left out of the set.
            if (NeedsRefreshComputer is BaseDataOnDemandImpl dOD)
            {
                if (dOD.TryUpdateVirtualJoinViewId(dataConnection, virtualJoinViewsIdsToUpdate, actionsToPerformBeforeLoadingOnDemand))
                {
                    // After the view id is replaced, prompt values that no longer apply are
                    // dropped from connector imports.
                    if (dOD is ConnectorImportDataOnDemandImpl cIODD)
                    {
                        cIODD.RemoveUnusedPromptValues();
                    }

                    affectedLeafProducers.Add(this);
                }
            }
        }

        internal override bool DependsOnAnyVirtualJoinViewId(HashSet<Guid> virtualJoinViewsIds)
        {
            if (NeedsRefreshComputer is BaseDataOnDemandImpl dOD)
            {
                return dOD.DependsOnAnyVirtualJoinViewId(virtualJoinViewsIds);
            }
            return false;
        }

        internal override bool DependsOnDataConnection(ManagedDataConnection dataConnection)
        {
            if (NeedsRefreshComputer is BaseDataOnDemandImpl dOD)
            {
                return dOD.DependsOnDataConnection(dataConnection);
            }

            return false;
        }

        internal override HashSet<string> RemoveErroneusExternalIdsPre50()
        {
            // Erroneous external ids are repaired only when there is exactly one output. With zero
            // or several outputs, an empty set is returned.
            if (NeedsRefreshComputer is BaseDataOnDemandImpl dOD && dOD.OutputsImpl.Count == 1)
            {
                return dOD.OutputsImpl.First().RemoveErroneusExternalIdsPre50(
                    RemoveErroneusExternalIds,
                    FilteredColumnProducer.GetApproximateSetOfCalculatedColumnsWithWrongExternalIdPre50);
            }
            return new HashSet<string>();
        }

        internal override LoadingView CreateLoadingView()
        {
            // The refresh computer must be a BaseDataOnDemandImpl; any other value is an invalid
            // state and throws.
            var impl = NeedsRefreshComputer as BaseDataOnDemandImpl;
            if (impl == null)
                throw ExceptionHelper.InvalidOperation("Trying to create loading view when there is no BaseDataOnDemandImpl");

            // In-db loaders are refused a loading view, so this path is only for loaders that
            // import data.
            if (impl is ConnectorInDbDataOnDemandImpl)
                throw ExceptionHelper.InvalidOperation("Attempting to create loading view for in-db on-demand");

            return DataOnDemandLoadingView.CreateWithAutomaticStart(impl, GetDataOverviewDataSourceNode().DisplayName);
        }

        protected override void OnConfigure()
        {
            base.OnConfigure();
            // The type id is resolved both on configure and after compatibility resolution, so it
            // is set however the producer was created or loaded.
            ResolveTypeId();
        }

        internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
        {
            base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);
            ResolveTypeId();
        }

        #region Serialization
        /// <summary>
        /// Used for serialization purpose
        /// </summary>
        /// <param name="info">Serialization info</param>
        /// <param name="context">Streaming context</param>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
        #endregion

        public override void AddPersistentData(Persistence.PersistentDataContainerBuilder container, bool topEmbedded, bool isFrozenChild)
        {
            // Saving the full data happens only when the document options allow saving on-demand
            // data, or when this producer is the top embedded producer of its own table. Every
            // other case falls through and stores, at most, an empty copy of the table.
            if (Context.GetService<DataOptimizationSettings>().AllowSavingOnDemandData
                || (topEmbedded && this == Context.GetAncestor<DataTable>().Producer))
            {
                base.AddPersistentData(container, topEmbedded, isFrozenChild);
                return;
            }

            // Nothing is written when the data pool holds no cached data for this producer, so the
            // loader comes back with no stored rows at all.
            if (Context.GetService<Persistence.DataPool>().ContainedCachedDataIgnoringContext(this))
            {
                //AddPersistentData is supposed to follow by Dispose
                //Dispose call frees unmanaged memory that XmlWriter<XmlCxxWriter> accesses while SBDFWriter doesn't
                //Hence an additional copy is needed here so the underlying data does not get disposed.

                Dictionary<Guid, ProducerResult> results =
                    (Dictionary<Guid, ProducerResult>)container.GetSerializationContextProperty("EmptyOnDemandData");
                // One dictionary per serialization pass is shared under the "EmptyOnDemandData"
                // key. It lets every producer with the same node id reuse a single empty result
                // instead of building a new one each time.
                if (results == null)
                {
                    results = new Dictionary<Guid, ProducerResult>();
                    container.SetSerializationContextProperty("EmptyOnDemandData", results);
                }

                ProducerResult cachedResult;
                // The empty copy is built only the first time a node id is seen in this pass.
                // Later calls reuse the stored result.
                if (!results.TryGetValue(this.DocumentNodeId, out cachedResult))
                {
                    Cxx.CxxSession session = Context.GetService<Cxx.CxxSession>();
                    Computations.GlobalMethodRegistry registry = Context.GetService<Computations.GlobalMethodRegistry>();
                    Data.Persistence.CxxViewResult viewResult = GetViewResult();

                    // Make a copy of the empty view result so it can be disposed later.
                    cachedResult =
                       new Persistence.CxxViewResult(
                       CxxCreateViewResult.CreateEmptyTable(
                       session,
                       new Framework.ImmutableCollections.ImmutableList<Data.DataProperties.ImmutableDataColumnProperties>(
                               viewResult.Columns.Select(c => c.Properties)),
                           new Framework.ImmutableCollections.ImmutableList<ColumnOrigin>(
                               viewResult.Columns.Select(c => c.ColumnOrigin))),
                           viewResult.ResultProperties,
                           session,
                           registry, false, null, null);

                    // The result is both stored in the shared dictionary and scheduled for
                    // disposal through the container. The container then owns its lifetime, so
                    // nothing here disposes it.
                    results.Add(this.DocumentNodeId, cachedResult);
                    container.ScheduleDispose(cachedResult);
                }

                container.AddData(this, cachedResult);
            }
        }
    }

    /// <summary>
    /// Column filter on demand parameter.
    /// </summary>
    [Serializable]
    [PersistenceVersion(13)]
    sealed class DataOnDemandFilterParameter : DataOnDemandParameter
    {
        private readonly string columnId;
        private readonly DataColumnSignature columnSignature;
        private readonly bool required;

        /// <summary>
        /// Creates an instance of an on-demand parameter carrying a filter on a column.
        /// </summary>
        /// <param name="signature">Column signature of the column to filter.</param>
        /// <param name="required">Whether the parameter is required.</param>
        /// <param name="hasDefinedPrompt">Whether this parameter has its values predefined.</param>
        [Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
        internal DataOnDemandFilterParameter(DataColumnSignature signature, bool required, bool hasDefinedPrompt)
            : base(signature.DataType, hasDefinedPrompt)
        {
            // The signature must have a non-empty external identifier and a name. The external
            // identifier becomes the column id.
            Robustness.ValidateArgumentNotNull("signature", signature);
            Robustness.ValidateArgumentNotNullOrEmptyString("signature.ExternalIdentifier", signature.ExternalIdentifier);
            Robustness.ValidateArgumentNotNullOrEmptyString("signature.Name", signature.Name);

            columnId = signature.ExternalIdentifier;
            columnSignature = signature;
            this.required = required;
        }

        /// <summary>
        /// Creates a deserialization version of a <see cref="DataOnDemandFilterParameter"/>.
        /// </summary>
        [Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
        internal DataOnDemandFilterParameter(string columnId)
            : base(null, false)
        {
            // The column id is stored exactly as given, with no redirection. Only the
            // serialization constructor redirects.
            this.columnId = columnId;
            this.columnSignature = null;
            this.required = false;
        }

        #region Serialization/Deserialization

        private DataOnDemandFilterParameter(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // A stored column id may point at a library entry that has been moved. The redirector
            // maps it to the current id before use.
            LibraryEntryRedirector redirector = LibraryEntryRedirector.GetRedirector(context);

            string colId = info.GetString("ColumnId");
            columnId = redirector.Redirect(colId);

            // The signature can be null when the object was built with the column-id-only
            // constructor and then saved.
            columnSignature = (DataColumnSignature)info.GetValue("Signature", typeof(DataColumnSignature));
            required = info.GetBoolean("Required");
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("ColumnId", columnId);
            info.AddValue("Signature", columnSignature);
            info.AddValue("Required", required);
        }
        #endregion

        /// <summary>
        /// Id of the column to filter.
        /// </summary>
        public string ColumnId => columnId;

        /// <summary>
        /// Name of the column to filter.
        /// </summary>
        public string ColumnName => columnSignature?.Name;

        /// <summary>
        /// Column signature of the column to filter.
        /// </summary>
        public DataColumnSignature ColumnSignature => columnSignature;

        public override bool AllowsMultipleValues => true;

        public override bool AllowsRange => true;

        public override bool Required => required;

        public override void Accept(IDataOnDemandParameterVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
