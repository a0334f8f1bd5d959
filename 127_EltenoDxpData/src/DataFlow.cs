/*
 * Chains a data source with an ordered list of transformations and runs them as one data source.
 * Connecting is lazy: ConnectCore returns a DataFlowConnection whose prompt models come from an
 * iterator, and only enumerating that iterator connects the wrapped source and stores the
 * connection in the flow. Execute then needs that connection; it reads from it, feeds each
 * transformation's output reader into the next, and collects every reader in a DataFlowResult. An
 * initial result can be reused once to skip steps already run. The flow also merges load reports,
 * data history and library dependencies from its parts, and persists its source, title and
 * transformations.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using log4net;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Data.DataOverview;

namespace Elteno.Dxp.Data
{
    /// <summary>
    /// Represents a step-by-step flow for loading data. 
    /// Every data flow has a <see cref="DataSource"/>,
    /// and a possibly empty collection of <see cref="DataTransformation"/> objects
    /// to transform or filter the result in one or more steps.
    /// </summary>
    [Serializable]
    [ApiVersion("2.1.0")]
    [Framework.Persistence.PersistenceVersion(29)]
    [Framework.Persistence.PersistenceCompatibilityFieldRemoved(29, 0, "Transformations", typeof(List<DataTransformation>))]
    [Framework.Persistence.PersistenceCompatibilityFieldAdded(29, 0, "Transformations", typeof(ImmutableList<DataTransformation>))]
    public sealed class DataFlow : DataSource, IEquatable<DataFlow>
    {
        /// <summary>
        /// Retrieves the original data source.
        /// </summary>
         [DoNotUseOutsideAssembly]
        internal DataSource OriginalDataSource
        {
            get
            {
                return dataSource;
            }
        }

        /// <summary>
        /// Transformations are stored in an ImmutableList built from the sequence. When
        /// initialResult is null, Execute always runs the whole flow.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal DataFlow(DataSource dataSource, IEnumerable<DataTransformation> transformations, String documentTitle, DataFlowResult initialResult)
        {
            this.dataSource = dataSource;
            this.transformations = new ImmutableList<DataTransformation>(transformations);
            this.documentTitle = documentTitle;
            this.initialResult = initialResult;
        }
        internal DataFlow(DataSource dataSource, IEnumerable<DataTransformation> transformations, String documentTitle)
            : this(dataSource, transformations, documentTitle, null)
        {
        }

        /// <summary>
        /// Creates a flow with no transformations that takes its title from the source.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal DataFlow(DataSource dataSource)
            : this(dataSource, new List<DataTransformation>(), dataSource.DocumentTitle)
        {
        }

        /// <summary>
        /// Makes the next execution use the initial result once;
        /// later executions run the whole flow again.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal void UseInitialReaderOnce()
        {
            // Takes effect only when an initial result was given to the constructor; Execute
            // clears both this flag and the result after using them.
            useInitialResult = true;
        }

        /// <summary>
        /// The prompt models are passed as an unstarted iterator, so the wrapped source is not
        /// connected here; that happens when DataFlowConnection.GetPromptModelsCore enumerates
        /// them.
        /// </summary>
        internal override DataSourceConnection ConnectCore(IServiceProvider serviceProvider, DataSourcePromptMode promptMode, DataLoadSettings loadSettings)
        {
            return new DataFlowConnection(this, serviceProvider, ConnectAndGetPromptModels(serviceProvider, promptMode, loadSettings));
        }


        private IEnumerable<object> ConnectAndGetPromptModels(IServiceProvider serviceProvider, DataSourcePromptMode promptMode, DataLoadSettings loadSettings)
        {
            // Runs on first enumeration and sets the connection field that Execute and
            // DataFlowConnection read afterwards. The stored source is then replaced with the
            // connection's source, so later clones, equality checks and persistence use that
            // instance.
            connection = dataSource.ConnectWithoutPrompting(serviceProvider, promptMode, true, loadSettings);
            dataSource = connection.DataSource;
            foreach (var model in connection.GetPromptModels())
            {
                yield return model;
            }
        }

        /// <summary>
        /// Connecting has to go through the overload that takes DataLoadSettings; this one always
        /// throws.
        /// </summary>
        protected override DataSourceConnection ConnectCore(IServiceProvider serviceProvider, DataSourcePromptMode promptMode)
        {
            throw new InvalidOperationException("The overload with loadsettings should always be called instead");
        }

        /// <summary>
        /// A flow has no origin of its own, and callers must ask its source and transformations
        /// instead.
        /// </summary>
        internal override DataOrigin CreateOrigin()
        {
            throw ExceptionHelper.InvalidOperation("Origins should be handled separately in the datasources and transformations");
        }

        /// <summary>
        /// The transformations come from the Transformations getter, which clones each one. The
        /// same initial result and its one-shot flag are passed to the copy.
        /// </summary>
        internal override DataSource Clone()
        {
            DataSource mDataSource = dataSource.Clone();
            IList<DataTransformation> transformations = this.Transformations;
            var ret = new DataFlow(mDataSource, transformations, documentTitle, initialResult);
            ret.useInitialResult = useInitialResult;
            ret.IsPromptingAllowed = IsPromptingAllowed;
            ret.ReuseSettingsWithoutPrompting = ReuseSettingsWithoutPrompting;
            return ret;
        }
        /// <summary>
        /// Like Clone, but the source and each transformation are copied together with their load
        /// reports.
        /// </summary>
        internal override DataSource CloneWithLoadReports()
        {
            DataSource mDataSource = dataSource.CloneWithLoadReports();
            IEnumerable<DataTransformation> transformations = ImmutableTransformations.Select(t => t.CloneWithLoadReport());
            var ret = new DataFlow(mDataSource, transformations, documentTitle, initialResult);
            ret.useInitialResult = useInitialResult;
            ret.IsPromptingAllowed = IsPromptingAllowed;
            ret.ReuseSettingsWithoutPrompting = ReuseSettingsWithoutPrompting;
            return ret;
        }

        [Protected]
        internal override bool LoadOutOfProcess
        {
            get { return dataSource.LoadOutOfProcess; }
        }

        /// <summary>
        /// On-demand loading is offered only when the flow adds nothing to its source, that is,
        /// when there are no transformations.
        /// </summary>
        internal override bool IsOnDemandLoadable
        {
            get
            {
                return this.dataSource.IsOnDemandLoadable && this.ImmutableTransformations.Count == 0;
            }
        }

        public override string DocumentTitle
        {
            get
            {
                return documentTitle;
            }
        }

        public override bool IsLinkable
        {
            get { return dataSource.IsLinkable; }
        }

        internal override Import.DataCachingBehavior GetDefaultCachingBehavior(IServiceProvider serviceProvider)
        {
            return dataSource.GetDefaultCachingBehavior(serviceProvider);
        }

        /// <summary>
        /// Concatenates the report items of the source and then those of each transformation in
        /// order, skipping parts without a report. A new report is built on every read.
        /// </summary>
        internal override PartialDataLoadReport LoadReportCore
        {
            get
            {
                PartialDataLoadReport report = new PartialDataLoadReport();
                PartialDataLoadReport dataSourceLoadReport = dataSource.LoadReport;
                if (dataSourceLoadReport != null)
                    report.AddItems(dataSourceLoadReport.Items);

                foreach (DataTransformation transformation in this.ImmutableTransformations)
                {
                    PartialDataLoadReport transformationLoadReport = transformation.LoadReport;
                    if (transformationLoadReport != null)
                        report.AddItems(transformationLoadReport.Items);
                }

                return report;
            }
        }

        /// <summary>
        /// Maps each transformation's Id to its load report and leaves out transformations without
        /// one. If two transformations share an Id, the later one wins through the indexer.
        /// </summary>
        internal override Dictionary<Guid, PartialDataLoadReport> TransformationLoadReports 
        {
            get 
            {
                Dictionary<Guid, PartialDataLoadReport> transformationLoadReports = new Dictionary<Guid, PartialDataLoadReport>();
                foreach (DataTransformation transformation in this.ImmutableTransformations)
                {
                    if (transformation.LoadReport != null)
                        transformationLoadReports[transformation.Id] = transformation.LoadReport;
                }
                return transformationLoadReports;
            }
        }

        internal override bool TryGetMruListItem(out MRUListItem mruListItem)
        {
            return dataSource.TryGetMruListItem(out mruListItem);
        }

        internal override bool TryGetSourceInfo(out string sourceInfo)
        {
            return dataSource.TryGetSourceInfo(out sourceInfo);
        }

        /// <summary>
        /// Set only by ConnectAndGetPromptModels and neither persisted nor cloned, so a
        /// deserialized or cloned flow must be connected again before Execute.
        /// </summary>
        [NonSerialized]
        DataSourceConnection connection;

        /// <summary>
        /// Not readonly because connecting replaces it with the connection's source.
        /// </summary>
        private DataSource dataSource;

        /// <summary>
        /// Returns a clone, so callers cannot change the flow's source; code in this class uses the
        /// field or OriginalDataSource instead.
        /// </summary>
        public DataSource DataSource
        {
            [ApiVersion("2.1.0")]
            get { return dataSource.Clone(); }
        }

        private readonly ImmutableList<DataTransformation> transformations;

        /// <summary>
        /// Each read builds a read-only list of fresh clones; ImmutableTransformations gives the
        /// stored instances.
        /// </summary>
        public IList<DataTransformation> Transformations
        {
            [ApiVersion("2.1.0")]
            get
            {
                return transformations.Select(transformation => transformation.Clone()).ToList().AsReadOnly();
            }
        }

        internal ImmutableList<DataTransformation> ImmutableTransformations
        {
            get { return transformations; }
        }

        private static readonly ILog Logger = LogManager.GetLogger(typeof(DataFlow));

        /// <summary>
        /// The initial result and its flag are not persisted, so after deserialization Execute runs
        /// the whole flow.
        /// </summary>
        [NonSerialized]
        private DataFlowResult initialResult;
        private readonly string documentTitle;

        [NonSerialized]
        private bool useInitialResult;

        internal override DataSourceNode GetDataOverviewDataSourceNode()
        {
            return OriginalDataSource.GetDataOverviewDataSourceNode();
        }

        [DoNotUseOutsideAssembly]
        internal DataFlowResult Execute()
        {
            if (connection == null)
            {
                throw new NotSupportedException("Need to connect to the DataFlow before calling execute");
            }
            using (Timing.BeginBlock("DataFlow.Execute"))
            {
                Logger.Debug("Executing data flow.");
                DataFlowResult result;
                
                // DataFlowResult holds the source reader followed by one reader per applied
                // transformation, so Count - 1 is the number of transformations already run. For
                // example, with Count 3 and four transformations, the loop resumes at index 2 and
                // runs indexes 2 and 3. It appends their readers to the same result.
                if (useInitialResult && initialResult != null)
                {
                    Logger.Debug("Using initial result.");
                    result = initialResult;
                    DataRowReader current = result.Result;
                    for (int i = result.Count - 1; i < ImmutableTransformations.Count; i++)
                    {
                        current = ExecuteWithProgress(ImmutableTransformations[i], current,result);
                    }
                    // Cleared so the initial result is used only once; the next call runs the full
                    // flow.
                    initialResult = null;
                    useInitialResult = false;
                }
                else
                {
                    result = new DataFlowResult();
                    if (Logger.IsDebugEnabled)
                        Logger.DebugFormat("Connecting to data source of type {0}.", connection.DataSource.GetType().Name);
                    DataRowReader current = connection.ExecuteQuery2();
                    if (Logger.IsDebugEnabled)
                        Logger.DebugFormat("Finished connecting to data source of type {0}.", connection.DataSource.GetType().Name);
                    // The source reader is added first, so it sits before the transformation
                    // readers in the result.
                    result.Add(current);
                    foreach (DataTransformation transformation in ImmutableTransformations)
                    {
                        current = ExecuteWithProgress(transformation, current, result);
                    }
                }
               return result;
            }
        }

        /// <summary>
        /// Runs one transformation as a progress subtask named after it. The lambda reassigns the
        /// captured currentReader to the transformation's output and appends it to result. The
        /// returned reader is therefore that output, and it becomes the input of the next step.
        /// </summary>
        private DataRowReader ExecuteWithProgress(DataTransformation transformation, DataRowReader currentReader, DataFlowResult result)
        {
            ProgressService.CurrentProgress.ExecuteSubtask(
                Localization.Format(Properties.Resources.ProgressForTheTransformation, transformation.Name),
                () =>
                {
                    Logger.Debug("Connecting to transformation.");
                    // Each transformation connects with the ImportContext from the services of the
                    // flow's connection and reads the previous step's reader.
                    DataTransformationConnection transformationConnection = transformation.Connect(connection.ServiceProvider.GetService<ImportContext>(), currentReader);
                    Logger.Debug("Finished connecting to transformation.");
                    currentReader = transformationConnection.ExecuteTransformation();
                    Logger.Debug("Finished executing transformation.");
                    result.Add(currentReader);
                });
            return currentReader;
        }

        /// <summary>
        /// Starts from the history built by the source and appends the transformations, passing
        /// along the notifications keyed by Guid.
        /// </summary>
        internal override DataHistoryBuilder GenerateDataHistory(IDictionary<Guid, DataExecutionInfo> transformationNotifications)
        {
            var builder = dataSource.GenerateDataHistory(transformationNotifications);
            builder.AddTransformations(ImmutableTransformations, transformationNotifications);
            return builder;
        }

        /// <summary>
        /// Not used for flows, since GenerateDataHistory builds the history from the parts.
        /// </summary>
        protected override void GenerateDataHistoryCore(DataHistoryBuilder builder)
        {
            throw new InvalidOperationException("The data history of a data flow is generated by GenerateDataHistory");
        }
        /// <summary>
        /// Collects the dependencies of the source and of every transformation into one set, so a
        /// Guid shared by several parts appears once. The public getters used here hand out clones.
        /// </summary>
        internal override Set<Guid> GetLibraryDependencies()
        {
            Set<Guid> dependencies = new Set<Guid>();
            dependencies.AddRange(DataSource.GetLibraryDependencies());
            foreach (DataTransformation  transformation in Transformations)
            {
                dependencies.AddRange(transformation.GetLibraryDependencies());
            }
            return dependencies;
        }

        /// <summary>
        /// Clears the flow's own cached information through the base, then that of the wrapped
        /// source; transformations are not cleared here.
        /// </summary>
        internal override void ClearCachedInformation()
        {
            base.ClearCachedInformation();
            OriginalDataSource.ClearCachedInformation();
        }
        [DoNotUseOutsideAssembly]
        internal void ResolveTypeIds(GlobalDataSourceRegistry dataSourceRegistry, GlobalDataTransformationRegistry transformationRegistry)
        {
            if (dataSourceRegistry != null)
            {
                dataSource.ResolveTypeId(dataSourceRegistry);
            }
            if (transformationRegistry != null)
            {
                foreach (var t in ImmutableTransformations)
                {
                    t.ResolveTypeId(transformationRegistry);
                }
            }
        }
#region Equality

        [ApiVersion("2.1.0")]
        public override bool Equals(object obj)
        {
            return this.Equals(obj as DataFlow);
        }

        [ApiVersion("2.1.0")]
        public bool Equals(DataFlow other)
        {
            if (other == null)
            {
                return false;
            }
            if ((object)this == (object)other)
            {
                return true;
            }
            if (this.Transformations.Count > 0 || other.Transformations.Count > 0)
            {
                return false;
            }
            if (this.documentTitle != other.documentTitle)
            {
                return false;
            }
            if (!(dataSource is IEquatable<DataSource> && other.dataSource is IEquatable<DataSource> &&
                dataSource.Equals(other.dataSource)))
            {
                return false;
            }
            return true;
        }

        [ApiVersion("2.1.0")]
        public override int GetHashCode()
        {
            // Combines title, source and each transformation's hash, starting at 23 and
            // multiplying by 37 before each addition.
            int hashCode = 23;
            hashCode = (hashCode * 37) + documentTitle.GetHashCode();
            hashCode = (hashCode * 37) + dataSource.GetHashCode();
            foreach (DataTransformation t in this.ImmutableTransformations)
            {
                hashCode = (hashCode * 37) + t.GetHashCode();
            }
            return hashCode;
        }

#endregion

#region Serialization

        /// <summary>
        /// This constructor is required by the Serializable interface and protected for non-sealed classes.
        /// It should be implemented (protected if the class is not sealed) if the class contains members 
        /// which should participate in serialization but which do not have [Persistence.Persistable].
        /// Please make sure that all ancestors implements ISerializable. Otherwise, use [Persistence.Persistable] 
        /// on all members which should participate in serialization instead.
        /// </summary>
        private DataFlow(SerializationInfo info, StreamingContext context) :
            base(info, context)
        {

            // Reads the fields written by GetObjectData. Transformations were stored as a List
            // before persistence version 29 and as an ImmutableList from then on.
            this.dataSource = (DataSource)info.GetValue("DataSource", typeof(DataSource));
            this.documentTitle = info.GetString("DocumentTitle");

            if (context.GetPersistedVersion(info, typeof(DataFlow)).IsLessThan(29))
            {
                var list = info.GetValue<List<DataTransformation>>("Transformations");
                this.transformations = new ImmutableList<DataTransformation>(list);
            }
            else
            {
                this.transformations = info.GetValue<ImmutableList<DataTransformation>>("Transformations");
            }
        }

        /// <summary>
        /// This method is required by the Serializable interface and should be implemented by all classes
        /// that contain members which should participate in serialization but which do not have [Persistence.Persistable].
        /// Please make sure that all [Persistence.Persistable] members are added within this method, if it is implemented.
        /// </summary>
        [ApiVersion("2.1.0")]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("DataSource", dataSource, typeof(DataSource));
            info.AddValue("DocumentTitle", documentTitle);

            // For targets older than version 29, the transformations are written as a List copy,
            // the type that older reader expects.
            if (context.GetPersistingVersion().IsGreaterThanOrEqual(29))
            {
                info.AddValue("Transformations", transformations, typeof(ImmutableList<DataTransformation>));
            }
            else
            {
                info.AddValue("Transformations", new List<DataTransformation>(transformations), typeof(List<DataTransformation>));
            }
        }
#endregion

        /// <summary>
        /// The connection handed out by ConnectCore; it forwards prompting to the wrapped source's
        /// connection and runs the whole flow when queried.
        /// </summary>
        class DataFlowConnection : DataSourceConnection
        {
            private readonly DataFlow dataFlow;
            private readonly IEnumerable<object> promptModels;

            /// <summary>
            /// Kept so Dispose can release the readers the flow produced.
            /// </summary>
            private DataFlowResult result;

            public DataFlowConnection(DataFlow dataFlow, IServiceProvider serviceProvider, IEnumerable<object> promptModels) : base(dataFlow, serviceProvider)
            {
                this.promptModels = promptModels;
                this.dataFlow = dataFlow;
            }

            /// <summary>
            /// Enumerating the models first is what connects the wrapped source, so the flags
            /// copied afterwards come from dataFlow.connection once it exists. A caller that stops
            /// enumerating early skips that copy.
            /// </summary>
            protected override IEnumerable<object> GetPromptModelsCore()
            {
                foreach (object promptModel in promptModels)
                    yield return promptModel;

                HasUserDependentData = dataFlow.connection.HasUserDependentData;
                if (dataFlow.connection.HasConnectedUserName)
                {
                    ConnectedUserName = dataFlow.connection.ConnectedUserName;
                }
                HasUsedParameters = dataFlow.connection.HasUsedParameters;
            }

            /// <summary>
            /// Reports on the flow's current source, which may be the one swapped in at connect
            /// time.
            /// </summary>
            internal override bool HasCustomDataSource
            {
                get
                {
                    return dataFlow.dataSource.IsCustomDataSource;
                }
            }

            /// <summary>
            /// Keeps the whole DataFlowResult and returns its Result, the reader each later step
            /// builds on.
            /// </summary>
            protected override DataRowReader ExecuteQueryCore2()
            {
                result = dataFlow.Execute();
                return result.Result;
            }

            /// <summary>
            /// The wrapped source's connection is disposed whether or not disposing is true. The
            /// flow result and its readers are disposed only when disposing is true.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);

                if (dataFlow != null && dataFlow.connection != null)
                {
                    dataFlow.connection.Dispose();
                }
                if (disposing && result != null)
                    result.Dispose();
            }
        }
    }
}
