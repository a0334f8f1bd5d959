using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using static System.Runtime.InteropServices.RuntimeInformation;

namespace Elteno.Dxp.Data.Cxx
{
	/// <summary>
	/// Provides the performance collectors that are exposed via PlatformService.
	/// </summary>
	internal class DataEnginePerformance : PerformanceObject
	{
		#region Constructor
		[DoNotUseOutsideAssembly]
		internal DataEnginePerformance(string categoryName)
		  : base(categoryName, DataEnginePerformance.GetCounterCreationData(AvailabilityLevel.Uninstall))
		{
		}
		#endregion

		#region Properties
		/// <summary>
		/// True if data engine counters have been created
		/// </summary>
		internal bool CountersCreated
		{ get { return countersCreated; } }
		#endregion

		#region Methods
		/// <summary>
		/// Returns the correct counters according to the provided availability.
		/// </summary>
		/// <param name="availability">The availability.</param>
		/// <returns></returns>
		[DoNotUseOutsideAssembly]
		internal static CounterCreationDataCollectionWrapper GetCounterCreationData(AvailabilityLevel availability)
		{
			CounterCreationDataCollectionWrapper collectionList = new CounterCreationDataCollectionWrapper();

			// Counters are listed at every availability that installs them (Minimal or above); below that
			// the collection stays empty.
			if (availability >= AvailabilityLevel.Minimal)
			{
				int numPerformanceCounters = CxxSession.PerformanceCounterGetCount();
				for (int i = 0; i < numPerformanceCounters; ++i)
				{
					collectionList.Add(new EltenoCounterCreationData(CxxSession.PerformanceCounterGetKey(i),
					                                                   CxxSession.PerformanceCounterGetDescription(i),
					                                                   EltenoPerformanceCounterType.Count));
				}
			}

			return collectionList;
		}

		/// <summary>
		/// Creates the data engine performance counters.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal int CreateCounters()
		{
			int numPerformanceCounters = CxxSession.PerformanceCounterGetCount();
			for (int i = 0; i < numPerformanceCounters; ++i)
			{
				string key = CxxSession.PerformanceCounterGetKey(i);
				// The first counter decides CategoryExists, and every later counter reuses that
				// result.
				if (i == 0)
				{
					// It is best to explicitly control the creation of the first counter. After that, the others in the set
					//  will be valid. It is an unneeded optimization to check the status of the other counters.
					PerformanceCounterValueProducer cnt = base.CreatePerformanceCounter(key);
					this.counters.Add(cnt);
					this.CategoryExists = cnt.CategoryExists;
				}
				else
				{
					this.counters.Add(this.CreatePerformanceCounter(key, CategoryExists));
				}
			}

			if (this.counters.Count > 0)
			{
				// The background thread copies every native counter value into the matching
				// managed counter once per second; the loop has no exit condition.
				updater = new Thread(delegate ()
				                     {
				                     	// Index i of valueBuffer lines up with counters[i] because
				                     	// both follow the engine's counter order.
				                     	long[] valueBuffer = new long[numPerformanceCounters];
				                     	while (true)
				                     	{
					                     	// get value
					                     	CxxSession.PerformanceCounterGetValues(valueBuffer);
					                     	// update counter
					                     	for (int i = 0; i < numPerformanceCounters; ++i)
					                     	{
						                     	counters[i].RawValue = valueBuffer[i];
					                     	}

					                     	// wait
					                     	Thread.Sleep(1000);
				                     	}
				                     });
				// Registered as a background thread, so the loop does not keep the process alive.
				Elteno.Dxp.Internal.Threading.BackgroundThread.SetupBackgroundThread("DataEngine PerformanceCounter Updater", updater, ApartmentState.Unknown, true);
			}

			countersCreated = true;

			return this.counters.Count;
		}

		/// <summary>
		/// Prepares the infrastructure for reading performance counters on demand. 
		/// This should only be used for integration tests.
		/// </summary>
		internal void ExplictlyCreateInternalCounters()
		{
			//Create the mapping between the counter name and index
			if (counterIndexFromName == null)
			{
				counterIndexFromName = new Dictionary<string, int>();

				int numPerformanceCounters = CxxSession.PerformanceCounterGetCount();
				for (int i = 0; i < numPerformanceCounters; ++i)
				{
					// Keys are stored in upper case so that name lookups ignore case.
					string key = CxxSession.PerformanceCounterGetKey(i).ToUpperInvariant();
					counterIndexFromName.Add(key, i);
				}
			}
		}

		/// <summary>
		/// This is a test-only function to support reading counter values without integrating with the Windows PerformanceCounter class
		/// We can't reuse the same code as the Performance Counter System because we define the associated category as being disabled, 
		/// therefore the counters are not initialized! 
		/// </summary>
		internal long[] GetValuesFromString(string[] counterNames)
		{
			if (counterIndexFromName == null)
			{
				throw new InvalidOperationException("Attempt to explicitly read DataEngine counters without initialization");
			}

			// The buffer is sized from the current engine counter count, so indexes recorded
			// earlier stay within range.
			long[] valueBuffer = new long[CxxSession.PerformanceCounterGetCount()];
			long[] rvalue = new long[counterNames.Length];
			CxxSession.PerformanceCounterGetValues(valueBuffer);

			for (int i = 0; i < counterNames.Length; ++i)
			{
				int idx;
				if (counterIndexFromName.TryGetValue(counterNames[i].ToUpperInvariant(), out idx))
				{
					rvalue[i] = valueBuffer[idx];
				}
				else
				{
					// One unknown name fails the entire request rather than yielding a partial
					// result.
					throw new ArgumentException("Attempt to read a DataEngine counter that doesn't exist");
				}
			}

			return rvalue;
		}
		#endregion

		#region Private Members
		readonly List<PerformanceCounterValueProducer> counters = new List<PerformanceCounterValueProducer>();
		Thread updater = null;
		bool countersCreated = false;
		private Dictionary<string, int> counterIndexFromName;
		#endregion
	}

	/// <summary>
	/// Exposes the .NET counters for the DataEngine via PerformanceCounters so that they are viewable from Perfmon.msc.
	/// </summary>
	internal static class DataEnginePerformanceCounters
	{
		#region Private Members
		private const string CategoryDesc = "Runtime statistics on the data engine functionality in Elteno.";

		private static readonly DataEnginePerformance dataEnginePerformance = new DataEnginePerformance("Elteno Data Engine");
		#endregion

		#region Properties

		internal static DataEnginePerformance DataEngine
		{ get { return dataEnginePerformance; } }

		#endregion
		#region Installation methods
		/// <summary>
		/// Installs all the performance counters. 
		/// </summary>
		internal static Dictionary<string, CounterCreationDataCollectionWrapper> InstallCounters(AvailabilityLevel availability)
		{
			Dictionary<string, CounterCreationDataCollectionWrapper> catNCounters = new Dictionary<string, CounterCreationDataCollectionWrapper>();

			// Counters are installed only on Windows; on other platforms the returned dictionary
			// is empty.
			if (IsOSPlatform(OSPlatform.Windows))
			{

				// Always remove existing performance counters.
				PerformanceCounterUtils.DeleteCategory(dataEnginePerformance.CategoryName);

				if (availability != AvailabilityLevel.Uninstall)
				{
					// Install the counters to the OS.
					var list = DataEnginePerformance.GetCounterCreationData(availability);
					PerformanceCounterUtils.CreateCountersToInstall(dataEnginePerformance.CategoryName, CategoryDesc, list);
					catNCounters.Add(dataEnginePerformance.CategoryName, list);
				}
			}
			// else this will list no counters to install
			
			return catNCounters;
		}
		#endregion

		/// <summary>
		/// Creates the performance counters that can be utilized on the system.
		/// 
		/// If there are issues creating the counter objects, no exception will be raised as there is no real recovery if the counters
		/// cannot be created.  These exceptions will be eaten.
		/// </summary>
		/// <returns>The number of counters created.</returns>
		internal static int CreateCounters()
		{
			return dataEnginePerformance.CreateCounters();
		}
	}
}
