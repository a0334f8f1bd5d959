/*
 * Publishes data-layer diagnostic counters. These cover execution totals for calculations, data
 * functions, transformations, data sources, hierarchies, tags and similar steps, current counts of
 * adapter and streaming connections, and event totals and per-second rates for the DraraNor driver
 * and connector. GetCounterCreationData defines the counters for an availability level, and the
 * constructor passes the definitions for AvailabilityLevel.All to the PerformanceObject base.
 * CreateCounters must run before updates take effect, since every update method reaches its
 * producer through a null-conditional call and does nothing while the field is null. Execution
 * counters are only ever incremented, while the "Current #" counters come with increment and
 * decrement pairs.
 */
namespace Elteno.Dxp.Internal.Diagnostics
{
    internal class DataPerformance : PerformanceObject
    {
        /// <summary>
        /// Each string is a counter name used both in GetCounterCreationData and in CreateCounters.
        /// Editing the text changes the name under which the counter is both defined and created.
        /// </summary>
        private const string CalculationExecutionCount = "# calculation executions";
        private const string DataFunctionExecutionCount = "# data function executions";
        private const string IsTableExecutionCount = "# internal ist executions";
        private const string CustomDataFunctionExecutionCount = "# custom data function executions";
        private const string OnDemandExecutionCount = "# On-demand executions";
        private const string CalculatedColumnExecutionCount = "# calculated column executions";
        private const string ConnectorImportExecutionCount = "# connector import executions";
        private const string RemoveColumnsExecutionCount = "# rmove columns executions";
        private const string AddColumnsExecutionCount = "# add columns executions";
        private const string AddRowsExecutionCount = "# add rows executions";
        private const string TransformationExecutionCount = "# transformation executions";
        private const string TransformationConnectionCount = "# transformation connections";
        private const string DataSourceExecutionCount = "# data source executions";
        private const string DataSourceConnectionCount = "# data source connections";
        private const string RemoveRowsExecutionCount = "# remove rows executions";
        private const string ExternalQueryCount = "# external queries";
        private const string DataFunctionCacheHitCount = "# data function cache hit";
        /// <summary>
        /// Counters whose names begin with "Current" are moved in both directions by matching
        /// Increment and Decrement methods below.
        /// </summary>
        private const string DataAdapterConnectionCount = "Current # data adapter connections";
        private const string StreamingDataConnectionCount = "Current # streaming data connections";
        private const string StreamingDataAdapterQueryCount = "Current # external streaming queries";
        private const string SharedStreamingDataConnectionRefCount = "Current # references to shared streaming data connections";
        private const string StreamingDataThrottleIgnoreCount = "# ignored streaming updates due to throttling";
        /// <summary>
        /// Most DraraNor events come as a pair of a total and a per-second rate, and each increment
        /// method below updates both members of its pair. Reconnect attempts have only a total.
        /// </summary>
        private const string DraraNorLdmEndAggMarkCount = "# DraraNor driver aggregation events";
        private const string DraraNorLdmEndAggMarkRate = "# DraraNor driver aggregation events/sec";
        private const string DraraNorLdmTupleEventCount = "# DraraNor driver tuple events";
        private const string DraraNorLdmTupleEventRate = "# DraraNor driver tuple events/sec";
        private const string DraraNorConnectorUpdateCount = "# DraraNor connector update";
        private const string DraraNorConnectorUpdateRate = "# DraraNor connector updates/sec";
        private const string DraraNorReconnectCount = "# DraraNor automatic reconnect attempts";
        private const string HierarchyExecutionCount = "# hierarchy executions";
        private const string TagExecutionCount = "# tag executions";

        /// <summary>
        /// Aliases for the two counter types used here. Rate is used only for the three per-second
        /// DraraNor counters.
        /// </summary>
        private const EltenoPerformanceCounterType Count = EltenoPerformanceCounterType.Count;
        private const EltenoPerformanceCounterType Rate = EltenoPerformanceCounterType.RatePerSecond;

        /// <summary>
        /// Producers filled by CreateCounters. Each is null before then, so every update method
        /// uses a null-conditional call and is a no-op until creation.
        /// </summary>
        private PerformanceCounterValueProducer isTableExecutionCount;
        private PerformanceCounterValueProducer calculationExecutionCount;
        private PerformanceCounterValueProducer dataFunctionExecutionCount;
        private PerformanceCounterValueProducer customDataFunctionExecutionCount;
        private PerformanceCounterValueProducer onDemandExecutionCount;
        private PerformanceCounterValueProducer calculatedColumnExecutionCount;
        private PerformanceCounterValueProducer connectorImportExecutionCount;
        private PerformanceCounterValueProducer removeColumnsExecutionCount;
        private PerformanceCounterValueProducer addColumnsExecutionCount;
        private PerformanceCounterValueProducer addRowsExecutionCount;
        private PerformanceCounterValueProducer transformationExecutionCount;
        private PerformanceCounterValueProducer transformationConnectionCount;
        private PerformanceCounterValueProducer dataSourceExecutionCount;
        private PerformanceCounterValueProducer dataSourceConnectionCount;
        private PerformanceCounterValueProducer removeRowsExecutionCount;
        private PerformanceCounterValueProducer externalQueryCount;
        private PerformanceCounterValueProducer dataFunctionCacheHitCount;
        private PerformanceCounterValueProducer dataAdapterConnectionCount;
        /// <summary>
        /// The field name differs from its constant. It is created from
        /// StreamingDataConnectionCount and fed by IncrementStreamingDataConnectionCount and
        /// DecrementStreamingDataAdapterConnectionCount.
        /// </summary>
        private PerformanceCounterValueProducer streamingDataAdapterConnectionCount;
        private PerformanceCounterValueProducer streamingDataAdapterQueryCount;
        private PerformanceCounterValueProducer sharedStreamingDataConnectionRefCount;
        private PerformanceCounterValueProducer streamingDataThrottleIgnoreCount;
        private PerformanceCounterValueProducer draraNorEndAggMarkCount;
        private PerformanceCounterValueProducer draraNorEndAggMarkRate;
        private PerformanceCounterValueProducer draraNorTupleEventCount;
        private PerformanceCounterValueProducer draraNorTupleEventRate;
        private PerformanceCounterValueProducer draraNorConnectorUpdateCount;
        private PerformanceCounterValueProducer draraNorConnectorUpdateRate;
        private PerformanceCounterValueProducer draraNorReconnectCount;
        private PerformanceCounterValueProducer hierarchyExecutionCount;
        private PerformanceCounterValueProducer tagsExecutionCount;

        /// <summary>
        /// Passes the definitions for AvailabilityLevel.All to the base. Producers are not created
        /// here, so CreateCounters has to be called afterwards.
        /// </summary>
        [DoNotUseOutsideAssembly]
        public DataPerformance(string categoryName) : base(categoryName,
            GetCounterCreationData(AvailabilityLevel.All))
        { }

        /// <summary>
        /// Returns an empty collection for any level below Detailed. At Detailed or above it
        /// defines every counter named by this class's constants, 31 in all. The check depends on
        /// the enum's numeric order.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal static CounterCreationDataCollectionWrapper GetCounterCreationData(AvailabilityLevel availability)
        {
            CounterCreationDataCollectionWrapper data = new CounterCreationDataCollectionWrapper();

            if (availability >= AvailabilityLevel.Detailed)
            {
                data.Add(new EltenoCounterCreationData(HierarchyExecutionCount, Count));
                data.Add(new EltenoCounterCreationData(TagExecutionCount, Count));
                data.Add(new EltenoCounterCreationData(CalculationExecutionCount, Count));
                data.Add(new EltenoCounterCreationData(IsTableExecutionCount, Count));
                data.Add(new EltenoCounterCreationData(DataFunctionExecutionCount, Count));
                data.Add(new EltenoCounterCreationData(CustomDataFunctionExecutionCount, Count));
                data.Add(new EltenoCounterCreationData(OnDemandExecutionCount, Count));
                data.Add(new EltenoCounterCreationData(CalculatedColumnExecutionCount, Count));
                data.Add(new EltenoCounterCreationData(ConnectorImportExecutionCount, Count));
                data.Add(new EltenoCounterCreationData(RemoveColumnsExecutionCount, Count));
                data.Add(new EltenoCounterCreationData(AddColumnsExecutionCount, Count));
                data.Add(new EltenoCounterCreationData(AddRowsExecutionCount, Count));
                data.Add(new EltenoCounterCreationData(TransformationExecutionCount, Count));
                data.Add(new EltenoCounterCreationData(DataSourceExecutionCount, Count));
                data.Add(new EltenoCounterCreationData(RemoveRowsExecutionCount, Count));
                data.Add(new EltenoCounterCreationData(TransformationConnectionCount, Count));
                data.Add(new EltenoCounterCreationData(DataSourceConnectionCount, Count));
                data.Add(new EltenoCounterCreationData(ExternalQueryCount, Count));
                data.Add(new EltenoCounterCreationData(DataFunctionCacheHitCount, Count));
                data.Add(new EltenoCounterCreationData(DataAdapterConnectionCount, Count));
                data.Add(new EltenoCounterCreationData(StreamingDataConnectionCount, Count));
                data.Add(new EltenoCounterCreationData(StreamingDataAdapterQueryCount, Count));
                data.Add(new EltenoCounterCreationData(SharedStreamingDataConnectionRefCount, Count));
                data.Add(new EltenoCounterCreationData(StreamingDataThrottleIgnoreCount, Count));
                // These DraraNor counters carry explicit help text. The others are registered by
                // name only.
                data.Add(new EltenoCounterCreationData(DraraNorLdmEndAggMarkCount,
                    "Total number of aggregation end events received from the DraraNor driver", Count));
                data.Add(new EltenoCounterCreationData(DraraNorLdmTupleEventCount,
                    "Total number of tuple events received from the DraraNor driver (add/remove/update)", Count));
                // The rate entries use the Rate alias (RatePerSecond), while their totals above
                // use Count. Both members of each pair receive the same increments from the update
                // methods.
                data.Add(new EltenoCounterCreationData(DraraNorLdmEndAggMarkRate,
                    "Number of aggregation end events received from the DraraNor driver/sec", Rate));
                data.Add(new EltenoCounterCreationData(DraraNorLdmTupleEventRate,
                    "Number of tuple events received from the DraraNor driver (add/remove/update)/sec", Rate));
                data.Add(new EltenoCounterCreationData(DraraNorConnectorUpdateCount, Count));
                data.Add(new EltenoCounterCreationData(DraraNorConnectorUpdateRate, Rate));
                data.Add(new EltenoCounterCreationData(DraraNorReconnectCount, Count));
            }

            return data;
        }

        /// <summary>
        /// Creates a producer for each defined counter. The first, for IsTableExecutionCount, is
        /// created without an existence flag. Its CategoryExists result is stored and passed to
        /// each later call, so all remaining producers share that one answer. The creation order
        /// differs from the definition order in GetCounterCreationData; the two lists use the same
        /// constants.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal void CreateCounters()
        {
            isTableExecutionCount = CreatePerformanceCounter(IsTableExecutionCount);
            this.CategoryExists = isTableExecutionCount.CategoryExists;

            calculationExecutionCount = CreatePerformanceCounter(CalculationExecutionCount, this.CategoryExists);
            customDataFunctionExecutionCount =
                CreatePerformanceCounter(CustomDataFunctionExecutionCount, this.CategoryExists);
            dataFunctionExecutionCount = CreatePerformanceCounter(DataFunctionExecutionCount, this.CategoryExists);
            onDemandExecutionCount = CreatePerformanceCounter(OnDemandExecutionCount, this.CategoryExists);
            calculatedColumnExecutionCount =
                CreatePerformanceCounter(CalculatedColumnExecutionCount, this.CategoryExists);
            connectorImportExecutionCount =
                CreatePerformanceCounter(ConnectorImportExecutionCount, this.CategoryExists);
            removeColumnsExecutionCount = CreatePerformanceCounter(RemoveColumnsExecutionCount, this.CategoryExists);
            addColumnsExecutionCount = CreatePerformanceCounter(AddColumnsExecutionCount, this.CategoryExists);
            addRowsExecutionCount = CreatePerformanceCounter(AddRowsExecutionCount, this.CategoryExists);
            transformationExecutionCount =
                CreatePerformanceCounter(TransformationExecutionCount, this.CategoryExists);
            transformationConnectionCount =
                CreatePerformanceCounter(TransformationConnectionCount, this.CategoryExists);
            dataSourceExecutionCount = CreatePerformanceCounter(DataSourceExecutionCount, this.CategoryExists);
            dataSourceConnectionCount = CreatePerformanceCounter(DataSourceConnectionCount, this.CategoryExists);
            removeRowsExecutionCount = CreatePerformanceCounter(RemoveRowsExecutionCount, this.CategoryExists);
            externalQueryCount = CreatePerformanceCounter(ExternalQueryCount, this.CategoryExists);
            dataFunctionCacheHitCount = CreatePerformanceCounter(DataFunctionCacheHitCount, this.CategoryExists);
            dataAdapterConnectionCount = CreatePerformanceCounter(DataAdapterConnectionCount, this.CategoryExists);
            streamingDataAdapterConnectionCount =
                CreatePerformanceCounter(StreamingDataConnectionCount, this.CategoryExists);
            streamingDataAdapterQueryCount =
                CreatePerformanceCounter(StreamingDataAdapterQueryCount, this.CategoryExists);
            sharedStreamingDataConnectionRefCount =
                CreatePerformanceCounter(SharedStreamingDataConnectionRefCount, this.CategoryExists);
            streamingDataThrottleIgnoreCount =
                CreatePerformanceCounter(StreamingDataThrottleIgnoreCount, this.CategoryExists);
            // The DraraNor totals and rates are created from separate constants, so each member of
            // a pair gets its own producer and can be null independently.
            draraNorEndAggMarkCount = CreatePerformanceCounter(DraraNorLdmEndAggMarkCount, this.CategoryExists);
            draraNorTupleEventCount = CreatePerformanceCounter(DraraNorLdmTupleEventCount, this.CategoryExists);
            draraNorEndAggMarkRate = CreatePerformanceCounter(DraraNorLdmEndAggMarkRate, this.CategoryExists);
            draraNorTupleEventRate = CreatePerformanceCounter(DraraNorLdmTupleEventRate, this.CategoryExists);
            draraNorConnectorUpdateCount =
                CreatePerformanceCounter(DraraNorConnectorUpdateCount, this.CategoryExists);
            draraNorConnectorUpdateRate = CreatePerformanceCounter(DraraNorConnectorUpdateRate, this.CategoryExists);
            draraNorReconnectCount = CreatePerformanceCounter(DraraNorReconnectCount, this.CategoryExists);
            hierarchyExecutionCount = CreatePerformanceCounter(HierarchyExecutionCount, this.CategoryExists);
            tagsExecutionCount = CreatePerformanceCounter(TagExecutionCount, this.CategoryExists);
        }

        /// <summary>
        /// Execution counters such as this one have no decrement, so they only accumulate.
        /// </summary>
        public void IncrementTagsExecutionCount()
        {
            tagsExecutionCount?.Increment();
        }

        public void IncrementHierarchyExecutionCount()
        {
            hierarchyExecutionCount?.Increment();
        }

        /// <summary>
        /// The adapter connection counter moves both ways. It reads as a current count only if
        /// every increment is matched by DecrementDataAdapterConnectionCount.
        /// </summary>
        public void IncrementDataAdapterConnectionCount()
        {
            dataAdapterConnectionCount?.Increment();
        }

        public void DecrementDataAdapterConnectionCount()
        {
            dataAdapterConnectionCount?.Decrement();
        }

        /// <summary>
        /// Both methods of this pair touch streamingDataAdapterConnectionCount, despite their
        /// differing names.
        /// </summary>
        public void IncrementStreamingDataConnectionCount()
        {
            streamingDataAdapterConnectionCount?.Increment();
        }

        public void DecrementStreamingDataAdapterConnectionCount()
        {
            streamingDataAdapterConnectionCount?.Decrement();
        }

        /// <summary>
        /// The streaming query count is another balanced pair. An unmatched increment leaves the
        /// current figure permanently one too high.
        /// </summary>
        public void IncrementStreamingDataAdapterQueryCount()
        {
            streamingDataAdapterQueryCount?.Increment();
        }

        public void DecrementStreamingDataAdapterQueryCount()
        {
            streamingDataAdapterQueryCount?.Decrement();
        }

        /// <summary>
        /// The shared connection reference count goes up per reference taken. Each one must be
        /// released through DecrementSharedStreamingDataConnectionRefCount to keep the current
        /// count accurate.
        /// </summary>
        public void IncrementSharedStreamingDataConnectionRefCount()
        {
            sharedStreamingDataConnectionRefCount?.Increment();
        }

        public void DecrementSharedStreamingDataConnectionRefCount()
        {
            sharedStreamingDataConnectionRefCount?.Decrement();
        }

        /// <summary>
        /// Cache hits and external queries are only incremented, so they report totals since the
        /// producer was created.
        /// </summary>
        public void IncrementDataFunctionCacheHitCount()
        {
            dataFunctionCacheHitCount?.Increment();
        }

        public void IncrementExternalQueryCount()
        {
            externalQueryCount?.Increment();
        }

        /// <summary>
        /// Feeds the counter whose CategoryExists result CreateCounters copies for all the others.
        /// Like the other execution counters, it is only incremented.
        /// </summary>
        public void IncrementInformationServicesTableExecutionCount()
        {
            isTableExecutionCount?.Increment();
        }

        public void IncrementCalculationExecutionCount()
        {
            calculationExecutionCount?.Increment();
        }

        public void IncrementDataFunctionExecutionCount()
        {
            dataFunctionExecutionCount?.Increment();
        }

        public void IncrementCustomDataFunctionExecutionCount()
        {
            customDataFunctionExecutionCount?.Increment();
        }

        public void IncrementOnDemandExecutionCount()
        {
            onDemandExecutionCount?.Increment();
        }

        public void IncrementCalculatedColumnExecutionCount()
        {
            calculatedColumnExecutionCount?.Increment();
        }

        /// <summary>
        /// Connector import and the column and row operations below each have their own total. None
        /// is ever decremented.
        /// </summary>
        public void IncrementConnectorImportExecutionCount()
        {
            connectorImportExecutionCount?.Increment();
        }

        public void IncrementRemoveColumnsExecutionCount()
        {
            removeColumnsExecutionCount?.Increment();
        }

        public void IncrementAddColumnsExecutionCount()
        {
            addColumnsExecutionCount?.Increment();
        }

        public void IncrementAddRowsExecutionCount()
        {
            addRowsExecutionCount?.Increment();
        }

        public void IncrementTransformationExecutionCount()
        {
            transformationExecutionCount?.Increment();
        }

        /// <summary>
        /// Connection counters for transformations and data sources have no decrement. Unlike the
        /// "Current" counters, they accumulate totals.
        /// </summary>
        public void IncrementTransformationConnectionCount()
        {
            transformationConnectionCount?.Increment();
        }

        public void IncrementDataSourceExecutionCount()
        {
            dataSourceExecutionCount?.Increment();
        }

        public void IncrementDataSourceConnectionCount()
        {
            dataSourceConnectionCount?.Increment();
        }

        public void IncrementRemoveRowsExecutionCount()
        {
            removeRowsExecutionCount?.Increment();
        }

        /// <summary>
        /// Each call adds one to the running total and one to the per-second rate counter. A
        /// separate null-conditional on each lets either producer be absent independently.
        /// </summary>
        public void IncrementDraraNorEndAggMarkCount()
        {
            draraNorEndAggMarkCount?.Increment();
            draraNorEndAggMarkRate?.Increment();
        }

        /// <summary>
        /// Tuple events follow the same total-plus-rate pairing as the aggregation end events
        /// above.
        /// </summary>
        public void IncrementDraraNorTupleEventCount()
        {
            draraNorTupleEventCount?.Increment();
            draraNorTupleEventRate?.Increment();
        }

        /// <summary>
        /// Connector updates use the same pairing: one call raises both the update total and the
        /// per-second update rate.
        /// </summary>
        public void IncrementDraraNorConnectorUpdateCount()
        {
            draraNorConnectorUpdateCount?.Increment();
            draraNorConnectorUpdateRate?.Increment();
        }

        /// <summary>
        /// Reconnect attempts have only a total, with no rate partner.
        /// </summary>
        public void IncrementDraraNorTryReconnectCount()
        {
            draraNorReconnectCount?.Increment();
        }

        /// <summary>
        /// Counts streaming updates dropped by throttling. It is only ever incremented.
        /// </summary>
        public void IncrementStreamingDataThrottleIgnoreCount()
        {
            streamingDataThrottleIgnoreCount?.Increment();
        }
    }
}
