using System;
using System.Diagnostics;

namespace Elteno.Dxp.Internal.Diagnostics
{
	/// <summary>
	/// Storage of performance counters for streams.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class StreamPerformance : PerformanceObject
	{
		#region Constants

		private const string ChunkedMemoryStreamCachedBlocks = "# blocks in the cache for ChunkedMemoryStream";

		#endregion

		#region Private Data Members

		private PerformanceCounterValueProducer chunkedMemoryStreamCachedBlocks;

		#endregion

		#region Constructors

		/// <summary>
		/// Creates the stream performance object for the given category.
		/// </summary>
		[DoNotUseOutsideAssembly]
		public StreamPerformance(string categoryName)
			: base(categoryName, GetCounterCreationData(AvailabilityLevel.All))
		{
		}

		#endregion


		#region GetCounterCreationData

		/// <summary>
		/// Returns a collection of CounterCreationData that are derived based on the availability level.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static CounterCreationDataCollectionWrapper GetCounterCreationData(AvailabilityLevel availability)
		{
			CounterCreationDataCollectionWrapper collection = new CounterCreationDataCollectionWrapper();
			if (availability >= AvailabilityLevel.DevelopmentOnly)
			{
				collection.Add(new EltenoCounterCreationData(ChunkedMemoryStreamCachedBlocks, EltenoPerformanceCounterType.Count));
			}

			return collection;
		}

		[DoNotUseOutsideAssembly]
		internal void CreateCounters()
		{
			// This passes the CategoryExists value already held by this object and does not probe
			// the category itself.
			chunkedMemoryStreamCachedBlocks = CreatePerformanceCounter(ChunkedMemoryStreamCachedBlocks, CategoryExists);
		}

		#endregion

		public void UpdateCacheSize(int size)
		{
			// Sizes reported before CreateCounters are dropped.
			if (chunkedMemoryStreamCachedBlocks != null)
				chunkedMemoryStreamCachedBlocks.RawValue = size;
		}

	}
}
