using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.Computations.Clustering
{
	[DoNotUseOutsideAssembly]
	internal static class NativeMethods
	{
		/// <summary>
		/// Always returns the 64-bit binding, so the process must load the 64-bit native library.
		/// </summary>
		private static INativeMethods CreateInstance()
		{
			return new NativeMethods64();
		}

		/// <summary>
		/// Numbering starts at 1, not 0, and the native side receives these values, so the first
		/// member must not be renumbered. The same applies to the other 1-based enums below.
		/// </summary>
		public enum DendrogramType
		{
			RowDendrogram = 1,
			ColumnDendrogram,
		};
		
		public enum MergeIndex
		{
			First = 1,
			Second,
		};

		public enum ClusteringMethod
		{
			UPGMA = 1,
			WPGMA,
			WardsMethod,
			SingleLinkage,
			CompleteLinkage,
			CentroidDistanceMethod,
		};

		public enum SimilarityDistanceMeasure
		{
			CorrelationSimilarity = 1,
			UnsignedCorrelationSimilarity,
			CosineCorrelationSimilarity,
			TanimotoSimilarity,
			EuclideanDistance,
			CityBlockDistance,
			SquareEuclideanDistance,
			HalfSquareEuclideanDistance,
			SlopeEuclideanDistance
		};

		public enum OrderingWeight
		{
			InputAverageRank = 1,
			AverageValue,
		}

		/// <summary>
		/// Values are passed to the native engine, so explicit numbers matter. SparsePCA is pinned
		/// to 5, which leaves 3 and 4 unassigned, and a member added after ExhaustiveSearch or
		/// TriangularSingleLink must not reuse 5.
		/// </summary>
		public enum HCSparseAlgorithm
		{
			// Use standard algorithm
			DefaultSparseAlgorithm = 0,
			// Force sparse with exhaustive search
			ExhaustiveSearch,
			// Force sparse with triangular matrix for single-link
			TriangularSingleLink,
			// Force sparse with PCA (Principal Component Analysis)
			SparsePCA = 5
		};

		public enum HCAlgorithm
		{
			DefaultAlgorithm = 0,
			ForceDistanceMatrix,
			ForceKNN,	// K Nearest Neighbours
			ForceSwitchMethod,
			ForceCacheMethod
		};

		/// <summary>
		/// The numeric values are the indexes into ProgressStateText and ProgressCountFormat. They
		/// must match the states the native engine reports through ProgressCallback.
		/// </summary>
		public enum ProgressState
		{
			No_Progress = 0,

			PROGRESS_1_2_DM = 1,
			PROGRESS_2_2_DM = 2,

			PROGRESS_1_2_NN = 3,
			PROGRESS_2_2_NN = 4,

			PROGRESS_1_4 = 5,
			PROGRESS_2_4 = 6,
			PROGRESS_3_4 = 7,
			PROGRESS_4_4 = 8,

			PROGRESS_PCA = 9,
		};

		internal enum ProgressStepValues
		{
			/// <summary>
			/// Negative values cannot collide with real step indices, which are non-negative. They
			/// can therefore be passed in the step argument of ProgressCallback to mark the start
			/// and end of a state.
			/// </summary>
			STEP_VALUE_PROGRESS_STATE_START = -1,
			STEP_VALUE_PROGRESS_STATE_END = -2,
		};

		/// <summary>
		/// Passed to native code, which calls it back while ExecuteWithProgress runs. The caller
		/// must keep the delegate instance alive for the whole call, or the garbage collector may
		/// reclaim it while native code still holds the pointer.
		/// </summary>
		public delegate int ProgressCallback(ProgressState state, int step, int stateTotalSteps);

		/// <summary>
		/// Values are returned directly from the native library, so the numbers must stay identical
		/// to the native definitions. Zero means success, and every failure is negative.
		/// </summary>
		public enum ResultCode
		{
			HC_OK = 0,
			HC_NO_HANDLE = -1,
			HC_INVALID_ARGUMENT = -2,
			HC_WRONG_INPUT_ORIENTATION = -3,
			HC_MATRIX_VALUE_ASSIGNED_TWICE = -4,
			HC_UNASSIGNED_MATRIX_VALUE = -5,
			HC_MEMORY_LIMIT = -6,
			HC_NO_FREE_MEMORY = -7,
			/// <summary>
			/// Returned when the run is stopped through the progress callback rather than by a
			/// computation error.
			/// </summary>
			HC_PROGRESS_EXIT	= -8,
			HC_ERROR_NOT_ALLOCATED		= -9,
			HC_ERROR_UNEXPECTED_INTERNAL_DATA	= -10,
			HC_NOT_IMPLEMENTED = -11,
			HC_INFINITE_VALUE_DETECTED = -12,
		}

		public interface INativeMethods
		{
			IntPtr CreateHCHandle();
			/// <summary>
			/// Takes the handle by reference so the native side can clear it after disposal.
			/// </summary>
			void DisposeHCHandle(ref IntPtr pObj);
			ResultCode SetMemoryHint(IntPtr pObj, double dMemoryLimitHint);
			ResultCode SetThreadCount(IntPtr pObj, int threadCount);
			ResultCode SetClusteringConfig(IntPtr pObj, DendrogramType nDendrogramType, SimilarityDistanceMeasure nDistanceMeasure, ClusteringMethod nClusteringMethod, OrderingWeight nOrderMethod);
			ResultCode SetMatrixColumnCount(IntPtr pObj, int nColCount);
			/// <summary>
			/// Adds values starting at column nColStart. The array must hold at least nValueCount
			/// doubles, because native code reads that many without a managed bounds check.
			/// </summary>
			ResultCode AddMatrixRow(IntPtr pObj, int nColStart, int nValueCount, double[] pdValues);
			ResultCode ExecuteWithProgress(IntPtr pObj, ProgressCallback pFunc);
			/// <summary>
			/// Native code writes nCount values starting at merge row nRow into piValues. The array
			/// must be allocated by the caller with at least nCount elements. The same contract
			/// applies to GetHeightData and GetOrderData.
			/// </summary>
			ResultCode GetMergeData(IntPtr pObj, DendrogramType nDendrogramType, MergeIndex nIndex, int nRow, int nCount, int[] piValues);
			ResultCode GetHeightData(IntPtr pObj, DendrogramType nDendrogramType, int nRow, int nCount, double[] dpValues);
			ResultCode GetOrderData(IntPtr pObj, DendrogramType nDendrogramType, int nRow, int nCount, int[] piValues);
			/// <summary>
			/// The array must hold at least nCount hints.
			/// </summary>
			ResultCode SetClusteringMethodHints(IntPtr pObj, int nCount, int[] pnHints);
		}

		private sealed class NativeMethods64 : INativeMethods
		{
			public IntPtr CreateHCHandle()
			{
				return NativeMethods.CreateHCHandle();
			}

			public void DisposeHCHandle(ref IntPtr pObj)
			{
				NativeMethods.DisposeHCHandle(ref pObj);
			}

			public ResultCode SetMemoryHint(IntPtr pObj, double dMemoryLimitHint)
			{
				return NativeMethods.SetMemoryHint(pObj, dMemoryLimitHint);
			}

			public ResultCode SetThreadCount(IntPtr pObj, int threadCount)
			{
				return NativeMethods.SetThreadCount(pObj, threadCount);
			}

			public ResultCode SetClusteringConfig(IntPtr pObj, DendrogramType nDendrogramType, SimilarityDistanceMeasure nDistanceMeasure, ClusteringMethod nClusteringMethod, OrderingWeight nOrderMethod)
			{
				return NativeMethods.SetClusteringConfig(pObj, nDendrogramType, nDistanceMeasure, nClusteringMethod, nOrderMethod);
			}

			public ResultCode SetMatrixColumnCount(IntPtr pObj, int nColCount)
			{
				return NativeMethods.SetMatrixColumnCount(pObj, nColCount);
			}

			public ResultCode AddMatrixRow(IntPtr pObj, int nColStart, int nValueCount, double[] pdValues)
			{
				return NativeMethods.AddMatrixRow(pObj, nColStart, nValueCount, pdValues);
			}

			public ResultCode ExecuteWithProgress(IntPtr pObj, ProgressCallback pFunc)
			{
				return NativeMethods.ExecuteWithProgress(pObj, pFunc);
			}

			public ResultCode GetMergeData(IntPtr pObj, DendrogramType nDendrogramType, MergeIndex nIndex, int nRow, int nCount, int[] piValues)
			{
				return NativeMethods.GetMergeData(pObj, nDendrogramType, nIndex, nRow, nCount, piValues);
			}

			public ResultCode GetHeightData(IntPtr pObj, DendrogramType nDendrogramType, int nRow, int nCount, double[] dpValues)
			{
				return NativeMethods.GetHeightData(pObj, nDendrogramType, nRow, nCount, dpValues);
			}

			public ResultCode GetOrderData(IntPtr pObj, DendrogramType nDendrogramType, int nRow, int nCount, int[] piValues)
			{
				return NativeMethods.GetOrderData(pObj, nDendrogramType, nRow, nCount, piValues);
			}

			public ResultCode SetClusteringMethodHints(IntPtr pObj, int nCount, int[] pnHints)
			{
				return NativeMethods.SetClusteringMethodHints(pObj, nCount, pnHints);
			}

			/// <summary>
			/// Nested declarations named NativeMethods keep the raw P/Invoke entry points private
			/// to the 64-bit binding. Calls in the wrapper methods above resolve to this class, not
			/// to the outer one.
			/// </summary>
			private static class NativeMethods
			{
				private const string NATIVE_DLL = "Elteno.Dxp.Data.HierarchicalClustering64.dll";

				#region Native Methods
				/// <summary>
				/// Cdecl must match how the native exports are declared. A mismatch corrupts the
				/// stack on return.
				/// </summary>
				[DllImport(NATIVE_DLL, CallingConvention = CallingConvention.Cdecl)]
				public static extern IntPtr CreateHCHandle();

				[DllImport(NATIVE_DLL, CallingConvention = CallingConvention.Cdecl)]
				public static extern void DisposeHCHandle(ref IntPtr pObj);

				[DllImport(NATIVE_DLL, CallingConvention = CallingConvention.Cdecl)]
				public static extern ResultCode SetMemoryHint(IntPtr pObj, double dMemoryLimitHint);

				[DllImport(NATIVE_DLL, CallingConvention = CallingConvention.Cdecl)]
				public static extern ResultCode SetThreadCount(IntPtr pObj, int threadCount);

				[DllImport(NATIVE_DLL, CallingConvention = CallingConvention.Cdecl)]
				public static extern ResultCode SetClusteringConfig(IntPtr pObj, DendrogramType nDendrogramType, SimilarityDistanceMeasure nDistanceMeasure, ClusteringMethod nClusteringMethod, OrderingWeight nOrderMethod);

				[DllImport(NATIVE_DLL, CallingConvention = CallingConvention.Cdecl)]
				public static extern ResultCode SetMatrixColumnCount(IntPtr pObj, int nColCount);
	
				[DllImport(NATIVE_DLL, CallingConvention = CallingConvention.Cdecl)]
				public static extern ResultCode AddMatrixRow(IntPtr pObj, int nColStart, int nValueCount, double[] pdValues);
				
				[DllImport(NATIVE_DLL, CallingConvention = CallingConvention.Cdecl)]
				public static extern ResultCode ExecuteWithProgress(IntPtr pObj, ProgressCallback pFunc);
		
				[DllImport(NATIVE_DLL, CallingConvention = CallingConvention.Cdecl)]
				public static extern ResultCode GetMergeData(IntPtr pObj, DendrogramType nDendrogramType, MergeIndex nIndex, int nRow, int nCount, int[] piValues);

				[DllImport(NATIVE_DLL, CallingConvention = CallingConvention.Cdecl)]
				public static extern ResultCode GetHeightData(IntPtr pObj, DendrogramType nDendrogramType, int nRow, int nCount, double[] dpValues);

				[DllImport(NATIVE_DLL, CallingConvention = CallingConvention.Cdecl)]
				public static extern ResultCode GetOrderData(IntPtr pObj, DendrogramType nDendrogramType, int nRow, int nCount, int[] piValues);

				[DllImport(NATIVE_DLL, CallingConvention = CallingConvention.Cdecl)]
				public static extern ResultCode SetClusteringMethodHints(IntPtr pObj, int nCount, int[] pnHints);
				#endregion
			}
		};

		/// <summary>
		/// Initialized once when the class is first used, and shared by all callers.
		/// </summary>
		public static readonly INativeMethods Instance = CreateInstance();
		#region Progress Text
		/// <summary>
		/// Indexed by the integer value of ProgressState, so entry N must describe state N. Adding,
		/// removing or reordering a ProgressState member without updating this array shifts every
		/// later label and can index past the end.
		/// </summary>
		public static string[] ProgressStateText =
		{	// HierarchicalClustering.cpp, Do remember to update this if native DLL is updated.
			"",//No_Progress = 0,
			Elteno.Dxp.Data.Properties.Resources.HierarchicalClustering_Progress_1_2_ComputingDistanceMatrix,//PROGRESS_1_2_DM = 1,
			Elteno.Dxp.Data.Properties.Resources.HierarchicalClustering_Progress_2_2_BuildingTree,//PROGRESS_2_2_DM = 2,
			Elteno.Dxp.Data.Properties.Resources.HierarchicalClustering_Progress_1_2_FindingNearestNeighbors,//PROGRESS_1_2_NN = 3,
			Elteno.Dxp.Data.Properties.Resources.HierarchicalClustering_Progress_2_2_BuildingTree,//PROGRESS_2_2_NN = 4,
			Elteno.Dxp.Data.Properties.Resources.HierarchicalClustering_Progress_1_4_FindingNearestNeighbors,//PROGRESS_1_4 = 5,
			Elteno.Dxp.Data.Properties.Resources.HierarchicalClustering_Progress_2_4_BuildingTree,//PROGRESS_2_4 = 6,
			Elteno.Dxp.Data.Properties.Resources.HierarchicalClustering_Progress_3_4_ComputingDistanceMatrix,//PROGRESS_3_4 = 7,
			Elteno.Dxp.Data.Properties.Resources.HierarchicalClustering_Progress_4_4_BuildingTree,//PROGRESS_4_4 = 8,
			"",//PROGRESS_PCA = 9,
		};
		/// <summary>
		/// Parallel to ProgressStateText and indexed the same way by ProgressState. Both arrays
		/// must keep one entry per state in enum order, and empty strings mark states with no count
		/// text.
		/// </summary>
		public static string[] ProgressCountFormat =
		{	// HierarchicalClustering.cpp, Do remember to update this if native DLL is updated.
			"",//No_Progress = 0,
			Elteno.Dxp.Data.Properties.Resources.HierarchicalClustering_ProgressCountFormat_DistanceMatrixRow,//PROGRESS_1_2_DM = 1,
			Elteno.Dxp.Data.Properties.Resources.HierarchicalClustering_ProgressCountFormat_ClusterNode,//PROGRESS_2_2_DM = 2,
			Elteno.Dxp.Data.Properties.Resources.HierarchicalClustering_ProgressCountFormat_RowOfNeighbors,//PROGRESS_1_2_NN = 3,
			Elteno.Dxp.Data.Properties.Resources.HierarchicalClustering_ProgressCountFormat_ClusterNode,//PROGRESS_2_2_NN = 4,
			Elteno.Dxp.Data.Properties.Resources.HierarchicalClustering_ProgressCountFormat_RowOfNeighbors,//PROGRESS_1_4 = 5,
			Elteno.Dxp.Data.Properties.Resources.HierarchicalClustering_ProgressCountFormat_ClusterNode,//PROGRESS_2_4 = 6,
			Elteno.Dxp.Data.Properties.Resources.HierarchicalClustering_ProgressCountFormat_DistanceMatrixRow,//PROGRESS_3_4 = 7,
			Elteno.Dxp.Data.Properties.Resources.HierarchicalClustering_ProgressCountFormat_ClusterNode,//PROGRESS_4_4 = 8,
			"",//PROGRESS_PCA = 9,
		};
		#endregion
	}

	/// <summary>
	/// Class representing the output of hierarchical clustering on rows and/or columns.
	/// </summary>
	[Serializable]
	[ApiVersion("3.0.0")]
	[Immutable]
	[PersistenceVersion(6, 0)]
	public sealed class HierarchicalClusteringOutput : ISerializable
	{		
		private readonly HierarchicalClusteringResult rowResult;
		private readonly HierarchicalClusteringResult columnResult;
		private readonly HierarchicalClusteringStatus status;

		/// <summary>
		/// Creates a <see cref="HierarchicalClusteringOutput"/> object
		/// </summary>
		/// <param name="rowResult"> Result of hierarchical clustering on rows</param>
		/// <param name="columnResult"> Result of hierarchical clustering on columns</param>
		/// <param name="status"> Status of hierarchical clustering computation</param>
		[DoNotUseOutsideAssembly]
		internal HierarchicalClusteringOutput(HierarchicalClusteringResult rowResult, HierarchicalClusteringResult columnResult, HierarchicalClusteringStatus status)
		{
			this.rowResult = rowResult;
			this.columnResult = columnResult;
			this.status = status;			
		}

		/// <summary>
		/// Creates a <see cref="HierarchicalClusteringOutput"/> object
		/// </summary>
		/// <param name="status"> Status of hierarchical clustering computation</param>
		[DoNotUseOutsideAssembly]
		internal HierarchicalClusteringOutput(HierarchicalClusteringStatus status)
		{
            // This constructor is used when only a status exists, so both results are null.
            // Readers must check for null before use.
            this.rowResult = null;
            this.columnResult = null;
            this.status = status;
		}

		/// <summary>
		/// Reads back the keys written by GetObjectData. Renaming a key on either side breaks
		/// deserialization of saved data.
		/// </summary>
		private HierarchicalClusteringOutput(SerializationInfo info, StreamingContext context)
		{
			this.rowResult = (HierarchicalClusteringResult)info.GetValue("RowResult", typeof(HierarchicalClusteringResult));
			this.columnResult = (HierarchicalClusteringResult)info.GetValue("ColumnResult", typeof(HierarchicalClusteringResult));
			this.status = (HierarchicalClusteringStatus)info.GetValue("Status", typeof(HierarchicalClusteringStatus));
		}
		
		/// <summary>
        /// Result of hierarchical clustering on rows
        /// </summary>
        public HierarchicalClusteringResult RowResult
        {
            [ApiVersion("3.0.0")]
            get
            {
                return this.rowResult;
            }
        }

        /// <summary>
		/// Result of hierarchical clustering on columns
		/// </summary>
        public HierarchicalClusteringResult ColumnResult
		{
			[ApiVersion("3.0.0")]
			get 
			{
				return this.columnResult;
			}
		}

		/// <summary>
		/// Status of hierarchical clustering computation
		/// </summary>
        public HierarchicalClusteringStatus Status
		{
			[ApiVersion("3.0.0")]
			get
			{
				return this.status;
			}
		}
		
		/// <summary>
		/// These key names form the persisted format, together with PersistenceVersion. They must
		/// stay in step with the deserializing constructor.
		/// </summary>
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("RowResult", this.rowResult);
			info.AddValue("ColumnResult", this.columnResult);
			info.AddValue("Status", this.status);
		}
	}

    /// <summary>
    /// Class representing the output of hierarchical clustering on rows and/or columns.
    /// This class is identical to HierarchicalClusteringOutput
    /// But there is 1 crucial difference between this class and the others
    /// This class does not use Elteno.Dxp.Framework.IDataCacheValueType
    /// This means that this class does not use application memory which is critical 
    /// for very large matrices (eg 200000 columns x 5000 rows)
    /// </summary>
    [Serializable]
    [Immutable]
    [NotPersisted]
    internal sealed class HierarchicalClusteringOutput2 : ISerializable
    {		
		private readonly HierarchicalClusteringResult2 rowResult;
		private readonly HierarchicalClusteringResult2 columnResult;
		private readonly HierarchicalClusteringStatus status;
		
		/// <summary>
		/// Creates a <see cref="HierarchicalClusteringOutput2"/> object
		/// </summary>
		/// <param name="rowResult"> Result of hierarchical clustering on rows</param>
		/// <param name="columnResult"> Result of hierarchical clustering on columns</param>
		/// <param name="status"> Status of hierarchical clustering computation</param>
		[DoNotUseOutsideAssembly]
		internal HierarchicalClusteringOutput2(HierarchicalClusteringResult2 rowResult, HierarchicalClusteringResult2 columnResult, HierarchicalClusteringStatus status)
		{
			this.rowResult = rowResult;
			this.columnResult = columnResult;
			this.status = status;			
		}

		/// <summary>
		/// Creates a <see cref="HierarchicalClusteringOutput2"/> object
		/// </summary>
		/// <param name="status"> Status of hierarchical clustering computation</param>
		[DoNotUseOutsideAssembly]
		internal HierarchicalClusteringOutput2(HierarchicalClusteringStatus status)
		{
            // Status-only form. Both results are null here.
            this.rowResult = null;
            this.columnResult = null;
            this.status = status;
		}

		/// <summary>
		/// Must read the same keys that GetObjectData writes.
		/// </summary>
		private HierarchicalClusteringOutput2(SerializationInfo info, StreamingContext context)
		{
			this.rowResult = (HierarchicalClusteringResult2)info.GetValue("RowResult", typeof(HierarchicalClusteringResult2));
			this.columnResult = (HierarchicalClusteringResult2)info.GetValue("ColumnResult", typeof(HierarchicalClusteringResult2));
			this.status = (HierarchicalClusteringStatus)info.GetValue("Status", typeof(HierarchicalClusteringStatus));
		}
		
		/// <summary>
        /// Result of hierarchical clustering on rows
        /// </summary>
        public HierarchicalClusteringResult2 RowResult
        {
            get
            {
                return this.rowResult;
            }
        }

        /// <summary>
		/// Result of hierarchical clustering on columns
		/// </summary>
        public HierarchicalClusteringResult2 ColumnResult
		{
			get 
			{
				return this.columnResult;
			}
		}

		/// <summary>
		/// Status of hierarchical clustering computation
		/// </summary>
        public HierarchicalClusteringStatus Status
		{
			get
			{
				return this.status;
			}
		}
		
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("RowResult", this.rowResult);
			info.AddValue("ColumnResult", this.columnResult);
			info.AddValue("Status", this.status);
		}
    }

    /// <summary>
    /// Options for hierarchical clustering.
    /// </summary>
    [ApiVersion("3.0.0")]
    public sealed class HierarchicalClusteringOptions
    {
        /// <summary>
        /// Gets default clustering options.
        /// </summary>
        [ApiVersion("3.0.0")]
        public static readonly HierarchicalClusteringOptions Default =
            new HierarchicalClusteringOptions(int.MaxValue,
                Elteno.Dxp.Data.Properties.Settings.Default.HierarchicalClustering_MemoryHint_MB,
                true);

        /// <summary>
        /// Default uses int.MaxValue here, which means no explicit cap.
        /// </summary>
        private readonly int maximumThreadCount;
        private readonly int physicalMemoryLimitHintMegabytes;
        private readonly bool useSubProcess;

        /// <summary>
        /// Create a new instance of HierarchicalClusteringOptions.
        /// </summary>
        /// <param name="maximumThreadCount">The maximum number of threads.</param>
        /// <param name="physicalMemoryLimitHintMegabytes">The hint for physical memory limit.</param>
        [ApiVersion("3.0.0")]
        [Obsolete("Use: HierarchicalClusteringOptions(int maximumThreadCount, int physicalMemoryLimitHintMegabytes, bool useSubProcess, IServiceProvider serviceProvider) to run Hierarchical clustering in a subprocess.")]
        public HierarchicalClusteringOptions(int maximumThreadCount, int physicalMemoryLimitHintMegabytes)
        {
            // Both limits must be at least 1. The same checks are repeated in the newer
            // constructor.
            if (maximumThreadCount < 1)
                throw ExceptionHelper.Argument("Invalid MaximumNumberOfThreads.");
            if (physicalMemoryLimitHintMegabytes < 1)
                throw ExceptionHelper.Argument("Invalid PhysicalMemoryLimitHintMegabytes.");

            this.maximumThreadCount = maximumThreadCount;
            this.physicalMemoryLimitHintMegabytes = physicalMemoryLimitHintMegabytes;
            // This older overload never enables the subprocess.
            this.useSubProcess = false;
        }

        /// <summary>
        /// Create a new instance of HierarchicalClusteringOptions.
        /// </summary>
        /// <param name="maximumThreadCount">The maximum number of threads.</param>
        /// <param name="physicalMemoryLimitHintMegabytes">The hint for physical memory limit.</param>
        /// <param name="useSubProcess">Whether or not to start the computation in a subprocess.</param>
        [ApiVersion("3.1.0")]
        public HierarchicalClusteringOptions(int maximumThreadCount, int physicalMemoryLimitHintMegabytes, bool useSubProcess)
        {
            // Rejects zero and negative values before any native call can receive them.
            if (maximumThreadCount < 1)
                throw ExceptionHelper.Argument("Invalid MaximumNumberOfThreads.");
            if (physicalMemoryLimitHintMegabytes < 1)
                throw ExceptionHelper.Argument("Invalid PhysicalMemoryLimitHintMegabytes.");

            this.maximumThreadCount = maximumThreadCount;
            this.physicalMemoryLimitHintMegabytes = physicalMemoryLimitHintMegabytes;
            this.useSubProcess = useSubProcess;
        }

        /// <summary>
        /// Gets the maximum number of threads.
        /// </summary>
        public int MaximumThreadCount
        {
            [ApiVersion("3.0.0")]
            get { return this.maximumThreadCount; }
        }

        /// <summary>
        /// Gets hint for physical memory limit.
        /// </summary>
        public int PhysicalMemoryLimitHintMegabytes
        {
            [ApiVersion("3.0.0")]
            get { return this.physicalMemoryLimitHintMegabytes; }
        }

        /// <summary>
        /// Gets a value indicating whether computations should be run in a separate application process.
        /// If true, hierarchical clustering computations are offloaded to a separate application process.
        /// This feature is currently experimental and has limited restrictions on some supported functions.
        /// The following are currently unsupported in subprocesses: Coloring of rows and columns, Live selection in the heat map.
        /// Corresponding features in the UI will be disabled and a warning message will be logged.
        /// </summary>
        public bool UseSubProcess
        {
            [ApiVersion("3.1.0")]
            get { return this.useSubProcess; }
        }
    }

    /// <summary>
    /// Class representing the output of hierarchical clustering on rows and/or columns
    /// </summary>
    [Serializable]
    [PersistenceVersion(6, 0)]
    [Immutable]
    internal sealed class HierarchicalClusteringQueueOutput : ISerializable, IDataCacheValueType
    {	   
        private readonly HierarchicalClusteringOutput hierarchicalClusteringOutput;
        private readonly HierarchicalClusteringQueueStatus queueStatus;	
		
		/// <summary>
		/// Creates a <see cref="HierarchicalClusteringQueueOutput"/> object
		/// </summary>
		/// <param name="hierarchicalClusteringOutput"> Output of hierarchical clustering on rows or columns or both</param>
		/// <param name="queueStatus"> Status of hierarchical clustering computation for the current request</param>
		[DoNotUseOutsideAssembly]
		internal HierarchicalClusteringQueueOutput(HierarchicalClusteringOutput hierarchicalClusteringOutput, HierarchicalClusteringQueueStatus queueStatus)
		{
			this.hierarchicalClusteringOutput = hierarchicalClusteringOutput;
			this.queueStatus = queueStatus;
		}
        		
		/// <summary>
		/// Key names must match those written in GetObjectData.
		/// </summary>
		private HierarchicalClusteringQueueOutput(SerializationInfo info, StreamingContext context)
		{
			this.hierarchicalClusteringOutput = (HierarchicalClusteringOutput)info.GetValue("HierarchicalClusteringOutput", typeof(HierarchicalClusteringOutput));
			this.queueStatus = (HierarchicalClusteringQueueStatus)info.GetValue("HierarchicalClusteringQueueStatus", typeof(HierarchicalClusteringQueueStatus));
		}

        /// <summary>
        /// Output of hierarchical clustering on rows or columns or both
        /// </summary>
        public HierarchicalClusteringOutput HierarchicalClusteringOutput
        {
            get
            {
                return this.hierarchicalClusteringOutput;
            }
        }
        
        /// <summary>
		/// Status of hierarchical clustering computation for the current request
		/// </summary>
        public HierarchicalClusteringQueueStatus QueueStatus
		{
			get
			{
				return this.queueStatus;
			}
		}

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("HierarchicalClusteringOutput", this.hierarchicalClusteringOutput);
            info.AddValue("HierarchicalClusteringQueueStatus", this.queueStatus);
        }

        /// <summary>
        /// Counts only this wrapper's own footprint. The nested results are added separately in
        /// SizeWithChildren, so raising this value without adjusting that sum would double count.
        /// </summary>
        int IDataCacheValueType.ByteSize
        {
            get { return 8; }
        }

        /// <summary>
        /// Always reports immutable, which matches the readonly fields that are set only in
        /// constructors.
        /// </summary>
        bool IDataCacheValueType.Immutable
        {
            get { return true; }
        }

        /// <summary>
        /// Total cache size is the wrapper's ByteSize, plus each non-null row and column result's
        /// own SizeWithChildren, plus one int. For example, with a column result of 1000 and no row
        /// result, the total is 8 + 1000 + 4 = 1012. A null output, or output built from status
        /// alone, reports 12.
        /// </summary>
        int IDataCacheValueType.SizeWithChildren
        {
            get
            {
                var size = ((IDataCacheValueType)this).ByteSize;

                // Outputs built with the status-only constructor have null row and column results,
                // so each must be checked before casting and summing.
                if (this.hierarchicalClusteringOutput != null)
                {
                    if (this.hierarchicalClusteringOutput.ColumnResult != null)
                    {
                        size += ((IDataCacheValueType)this.hierarchicalClusteringOutput.ColumnResult).SizeWithChildren;
                    }

                    if (this.hierarchicalClusteringOutput.RowResult != null)
                    {
                        size += ((IDataCacheValueType)this.hierarchicalClusteringOutput.RowResult).SizeWithChildren;
                    }
                }
                // Adds the size of an int on top of the child sizes, and it is always added, even
                // when there are no results.
                size += sizeof(int);
                return size;
            }
        }
    }
}
