namespace Tibco.SplusServer.Api.Domain.Monitor
{
    /// <summary>
    ///  Data holder for monitoring information. Reported from aegisserver node.
    /// </summary>
    public class EngineMonitoringInfo
    {
        /// <summary>
        /// array index to column name mapping. The column name will be equal to the key, value will be according array index
        /// </summary>
        public enum Columns
        {
            /// <summary>
            /// time is millis, parsed to long value
            /// </summary>
            TIMESTAMP = 0,
            /// <summary>
            /// process ID
            /// </summary>
            PROCESS_ID = 1,
            /// <summary>
            /// CPU time accumulation, 100 nanos in win, value/100 = millis
            /// </summary>
            PROCESS_CPU_TIME = 2,
            /// <summary>
            /// FREE_MEMORY_SIZE
            /// </summary>
            FREE_MEMORY_SIZE = 3,
            /// <summary>
            /// committed virtual memory size
            /// </summary>
            COMMITTED_VIRTUAL_MEMORY_SIZE = 4,
            /// <summary>
            /// HEAP_MEMORY_USED
            /// </summary>
            HEAP_MEMORY_USED = 5,
            /// <summary>
            /// HEAP_MEMORY_COMMITTED
            /// </summary>
            HEAP_MEMORY_COMMITTED = 6,
            /// <summary>
            /// HEAP_MEMORY_MAX
            /// </summary>
            HEAP_MEMORY_MAX = 7,
            /// <summary>
            /// nonheap memory that is used
            /// </summary>
            NON_HEAP_MEMORY_USED = 8
        }

        // Constant for number of data columns.
        private const int COLUMN_LENGTH = 9;
        /// <summary>
        /// Holds the nine values indexed by the Columns enum, so each enum value must stay within 0
        /// to COLUMN_LENGTH - 1 and the length must match the number of columns.
        /// </summary>
        private long[] rawData = new long[COLUMN_LENGTH];

        /// <summary>
        /// httpEndpoint receives using REST endpoint.
        /// </summary>
        /// <param name="timestamp">about when this data was collected</param>
        /// <param name="processId">the operating system process id (pid) of the engine</param>
        /// <param name="processCpuTime"> does not equal the "cpu usage" shown in top view on unix systems.
        ///                              This is a total used since the process started.</param>
        /// <param name="freePhysicalMemorySize">Free physical availalbe memory</param>
        /// <param name="committedVirtualMemorySize">Total amount of comitted virtual memory to the OS. Use this as the measure for memory used by the application.</param>
        /// <param name="heapMemoryUsed">Heap space used by the jvm</param>
        /// <param name="heapMemoryCommitted">Committed heap space</param>
        /// <param name="heapMemoryMax">Maximum heap space allowed by the JVM</param>
        /// <param name="nonHeapMemoryUsed">memory outside of java heap that is used</param>
        public EngineMonitoringInfo(long timestamp, long processId, long processCpuTime, long freePhysicalMemorySize,
            long committedVirtualMemorySize, long heapMemoryUsed, long heapMemoryCommitted, long heapMemoryMax,
            long nonHeapMemoryUsed)
        {
            // Each argument is stored at its Columns index, which need not match the argument
            // order; FREE_MEMORY_SIZE comes before COMMITTED_VIRTUAL_MEMORY_SIZE in the array.
            rawData[(int) Columns.TIMESTAMP] = timestamp;
            rawData[(int) Columns.PROCESS_ID] = processId;
            rawData[(int) Columns.PROCESS_CPU_TIME] = processCpuTime;
            rawData[(int) Columns.FREE_MEMORY_SIZE] = freePhysicalMemorySize;
            rawData[(int) Columns.COMMITTED_VIRTUAL_MEMORY_SIZE] = committedVirtualMemorySize;
            rawData[(int) Columns.HEAP_MEMORY_USED] = heapMemoryUsed;
            rawData[(int) Columns.HEAP_MEMORY_COMMITTED] = heapMemoryCommitted;
            rawData[(int) Columns.HEAP_MEMORY_MAX] = heapMemoryMax;
            rawData[(int) Columns.NON_HEAP_MEMORY_USED] = nonHeapMemoryUsed;
        }

        /// <summary>
        /// Takes the layout that GetAsLongArray returns, so a sample can be rebuilt from its array
        /// form.
        /// </summary>
        public EngineMonitoringInfo(long[] rawData)
        {
            // Only null and the length are checked. The values are accepted as given, with no
            // range or ordering checks.
            if (rawData == null || rawData.Length != COLUMN_LENGTH)
            {
                throw new System.ArgumentException("Invalid monitoring data array length");
            }

            // The caller's array is kept rather than copied, so later writes to it change this
            // sample.
            this.rawData = rawData;
        }

        public override string ToString()
        {
            // The fields appear in a different order here than in the array, so this text cannot
            // be read as the array layout.
            return "EngineMonitoringInfo [Timestamp=" + Timestamp + ", ProcessId=" + ProcessId +
                   ", ProcessCpuTime=" + ProcessCpuTime + ", FreePhysicalMemorySize=" + FreePhysicalMemorySize +
                   ", HeapMemoryUsed=" + HeapMemoryUsed + ", NonHeapMemoryUsed=" + NonHeapMemoryUsed +
                   ", HeapMemoryCommitted=" + HeapMemoryCommitted + ", HeapMemoryMax=" + HeapMemoryMax +
                   ", CommittedVirtualMemorySize=" + CommittedVirtualMemorySize + "]";
        }

        /// <summary>
        /// time the data was collected. long representation of milliseconds.
        /// </summary>
        /// <returns>time when the data was captured</returns>
        public long Timestamp
        {
            get
            {
                return rawData[(int) Columns.TIMESTAMP];
            }
        }

        /// <summary>
        /// process id of the underlying aegisserver JVM
        /// </summary>
        /// <returns>process id</returns>
        public long ProcessId
        {
            get
            {
                return rawData[(int) Columns.PROCESS_ID];
            }
        }

        /// <summary>
        /// CPU time accumulation, 100 nanos in win, value/100 = millis
        /// </summary>
        /// <returns>The CPU time accumulation </returns>
        public long ProcessCpuTime
        {
            get
            {
                return rawData[(int) Columns.PROCESS_CPU_TIME];
            }
        }

        /// <summary>
        /// The amount of free physical memory to the underlying aegisserver
        /// </summary>
        /// <returns>Free memory for the aegisserver process</returns>
        public long FreePhysicalMemorySize
        {
            get
            {
                return rawData[(int) Columns.FREE_MEMORY_SIZE];
            }
        }

        /// <summary>
        /// The amount of heap memory used by the underlying aegisserver
        /// </summary>
        /// <returns>The amount of heap memory used by aegisserver process</returns>
        public long HeapMemoryUsed
        {
            get
            {
                return rawData[(int) Columns.HEAP_MEMORY_USED];
            }
        }

        /// <summary>
        /// Gets the amount of nonheap, jvm internal memory used
        /// </summary>
        /// <returns>Amount of nonheap memory used the by aegisserver process</returns>
        public long NonHeapMemoryUsed
        {
            get
            {
                return rawData[(int) Columns.NON_HEAP_MEMORY_USED];
            }
        }

        /// <summary>
        /// Gets the amount of committed heap memory for the underlying aegisserver
        /// </summary>
        /// <returns>the amount of committed heap memory for the underlying aegisserver</returns>
        public long HeapMemoryCommitted
        {
            get
            {
                return rawData[(int) Columns.HEAP_MEMORY_COMMITTED];
            }
        }

        /// <summary>
        /// Gets the amount of maximum allowed heap memory for the underlying aegisserver
        /// </summary>
        /// <returns>the amount of maximum allowed heap memory for the underlying aegisserver</returns>
        public long HeapMemoryMax
        {
            get
            {
                return rawData[(int) Columns.HEAP_MEMORY_MAX];
            }
        }

        /// <summary>
        /// Gets the amount of memory that used by aegisserver. Use this instead of heap memory used
        /// or committed heap memory to determine the amount of memory an engine is using.
        /// </summary>
        /// <returns>current to the OS memory usage</returns>
        public long CommittedVirtualMemorySize
        {
            get
            {
                return rawData[(int) Columns.COMMITTED_VIRTUAL_MEMORY_SIZE];
            }
        }

        /// <summary>
        /// Returns the internal array itself, so writing to it changes this object and any other
        /// instance built from the same array.
        /// </summary>
        public long[] GetAsLongArray()
        {
            return rawData;
        }

        /// <summary>
        /// previous must not be null. For a meaningful value it should be the earlier sample of the
        /// same process.
        /// </summary>
        public double ComputeCpuUtilizationFrom(EngineMonitoringInfo previous)
        {
            // The CPU-time delta is multiplied by 100 in long arithmetic before the double
            // division. For example, deltas of 500 and 1000 give 50.0. Equal timestamps give a
            // zero divisor, which yields Infinity or NaN instead of throwing.
            return ((ProcessCpuTime - previous.ProcessCpuTime) * 100) / (double) (Timestamp - previous.Timestamp);
        }
    }
}
