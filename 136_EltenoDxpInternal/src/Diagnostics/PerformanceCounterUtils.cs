using Elteno.Dxp.Shared;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Elteno.Dxp.Internal.Threading;
using log4net;
using Microsoft.Win32;
using Elteno.Dxp.Internal.Properties;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Internal.Diagnostics
{
	/// <summary>
	/// Utility methods to handle performance counters.
	/// </summary>
	internal static class PerformanceCounterUtils
	{
		private const int MinIntervalVerifyPerformanceCounterInstances = 900; /* seconds */

		private static readonly ILog Log = LogManager.GetLogger(typeof(PerformanceCounterUtils));

		private static Dictionary<string, PerformanceCounter> staticCounters = null;
		private static readonly object StaticCountersLock = new object();

		private static DateTime performanceCounterInstanceVerified = DateTime.MinValue;
		private static readonly object performanceCounterInstanceLockObject = new object();

		//In the beginning, these strings are empty but get populated quickly.
		//When populated, they might be cleared again but not changed.
		//They reflect the currently valid instance name for the performance counters
		//"Process: ID Process" and ".NET CLR Memory: Process ID" respectively.
		private static string performanceCounterProcessInstance = string.Empty;
		private static string performanceCounterNetClrInstance = string.Empty;

		private static string siteManagerLongId = string.Empty;

		private static bool assumeSingleInstanceOnMachine;
		private static bool runningInsideContainer;

		/// <summary>
		/// When this method completes, it guarantees that a performance counter has been looked up after all writes from a previous thread completed.
		/// </summary>
		/// <param name="category"> See <see cref="PerformanceCounter.PerformanceCounter(string,string,bool)"/></param>
		/// <param name="name"> See <see cref="PerformanceCounter.PerformanceCounter(string,string,bool)"/></param>
		/// <param name="instance">"See <see cref="PerformanceCounter.PerformanceCounter(string,string,string,bool)"/></param>
		/// <param name="readOnly"> See <see cref="PerformanceCounter.PerformanceCounter(string,string,string,bool)"/></param>
		/// <returns> See <see cref="PerformanceCounter.PerformanceCounter(string,string,bool)"/> and
		/// <see cref="PerformanceCounter.PerformanceCounter(string,string,string,bool)"/></returns>
		internal static PerformanceCounter GetPerformanceCounter(string category, string name, string instance = "", bool readOnly = false)
		{
			if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				return null;
			}

			// The key joins all four arguments, so a null instance and an empty instance map to
			// the same entry, while differing readOnly values get separate counters.
			string key = string.Format("{0};{1};{2};{3}", category, name, instance, readOnly);
			lock (StaticCountersLock)
			{
				if (staticCounters == null)
				{
					staticCounters = new Dictionary<string, PerformanceCounter>();
				}

				if (staticCounters.ContainsKey(key))
				{
					return staticCounters[key];
				}

				// A null instance selects the instance-less constructor; any other value, even
				// empty, uses the instance overload.
				PerformanceCounter counter = instance == null ? new PerformanceCounter(category, name, readOnly) : new PerformanceCounter(category, name, instance, readOnly);
				// Cached counters are shared by every caller, so disposing one leaves a disposed
				// object in the cache for later lookups.
				staticCounters[key] = counter;
				return counter;
			}
		}

		/// <summary>
		/// Checks whether the .NET performance counters are disabled in the registry and tries to enable them again.
		/// </summary>
		internal static void VerifyPerformanceCounterRegistryStuff()
		{
			if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				return;
			}

			var localMachineRoot64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);

			// The empty array of accepted values means this reports on the presence of the value
			// under the Performance key, whatever it holds.
			var isPerformanceCountersDisabledForNet = RegistrySettings.HasRegistryValue(
				"Disable Performance Counters",
				localMachineRoot64,
				@"SYSTEM\CurrentControlSet\services\.NETFramework\",
				"Performance",
				new int[0],
				true);

			// The name says disabled, but this is true when the value is 0 or 2, which is treated
			// as enabled and ends the check early.
			var isPerformanceCountersDisabled64Bit = RegistrySettings.HasRegistryValue(
				"Disable Performance Counters",
				localMachineRoot64,
				@"SYSTEM\CurrentControlSet\services\.NETFramework\",
				"Performance",
				new int[] { 0, 2 },
				true);

			if (isPerformanceCountersDisabled64Bit)
			{
				Log.Debug("Performance counters enabled for 64 bit.");
				return;
			}

			if (isPerformanceCountersDisabledForNet)
			{
				bool fixed64Bit = false;
				try
				{
					// Only the 64-bit registry view is rewritten, setting the value to 0.
					fixed64Bit = RegistrySettings.TryModifyRegistry(
						new[] {
							RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64) },
						"Disable Performance Counters",
						@"SYSTEM\CurrentControlSet\services\.NETFramework\",
						"Performance",
						0);
				}
				finally
				{
					// Built in finally so something is logged even if the registry write throws;
					// in that case fixed64Bit stays false and the warning is logged before the
					// exception propagates.
					string logMessage = ".NET Performance counters seem to be disabled (SYSTEM\\CurrentControlSet\\services\\.NETFramework\\Performance: Disable Performance Counters).";
					if (fixed64Bit)
					{
						Log.Info(logMessage + " We have tried to enable them again. A restart of the Web Player process will be needed.");
					}
					else
					{
						Log.Warn(logMessage + " Enable them in the registry again. A restart of the Web Player process will be needed.");
					}
				}
			}
		}

		internal static void SetStaticConfig(bool assumeSingleInstanceOnMachineTemp, bool runningInsideContainerTemp)
		{
			runningInsideContainer = runningInsideContainerTemp;
			assumeSingleInstanceOnMachine = assumeSingleInstanceOnMachineTemp;
		}

		/// <summary>
		/// Translate various units got from the OS into bytes and utilization.
		/// </summary>
		/// <param name="raw"></param>
		/// <param name="counterName"></param>
		/// <returns></returns>
		internal static float ScaleCoreCounters(float raw, string counterName)
		{
			switch (counterName)
			{
				case "gc-committed":
					// These three counters arrive in megabytes and are turned into bytes, e.g. 2.5
					// becomes 2,621,440.
					raw = raw * 1024 * 1024;
					break;
				case "working-set":
					raw = raw * 1024 * 1024;
					break;
				case "gc-heap-size":
					raw = raw * 1024 * 1024;
					break;
			}

			return raw;
		}

		/// <summary>
		/// Translate a comma separated string into list and keep only counters that contain exactly two ';' separators
		/// </summary>
		/// <returns></returns>
		internal static IList<string> CountersToList(string countersRaw)
		{
			IList<string> counterList = new List<string>();
			foreach (var counterName in countersRaw.Split(','))
			{
				var name = counterName.Trim();
				// The separator count is the length lost by removing ';', e.g. "Process;ID
				// Process;x" loses 2 characters and is kept, while "a;b" loses 1 and is dropped.
				var nameWithoutSeparators = name.Replace(";", string.Empty);
				// Entries are trimmed before comparison, so " a;b;c" and "a;b;c" count as
				// duplicates and only the first is kept.
				if ((!string.IsNullOrEmpty(name)) && (name.Length - nameWithoutSeparators.Length == 2) && (!counterList.Contains(name)))
				{
					counterList.Add(name);
				}
			}

			return counterList;
		}

		/// <summary>
		/// If clientType is ClientType.DesktopClient we do not need to verify the performance counter for the desktop client as we know this instance is only running one counter.
		///
		/// Called from multiple threads.
		/// </summary>
		internal static bool UpdateInstanceNameIfChanged(ClientType clientType)
		{
			if (clientType == ClientType.DesktopClient)
			{
				// Set without the lock and without a timestamp, so desktop clients always report a
				// change and never probe.
				performanceCounterProcessInstance = performanceCounterNetClrInstance = "Elteno.Dxp";
				return true;
			}

			if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				return false;
			}

			//Note that there can have been a race between threads which has determined the instance name
			//before we enter this method here.
			if ((assumeSingleInstanceOnMachine || runningInsideContainer) && !string.IsNullOrEmpty(performanceCounterProcessInstance)
				&& !string.IsNullOrEmpty(performanceCounterNetClrInstance))
			{
				return false;
			}

			lock (performanceCounterInstanceLockObject)
			{
				DateTime now = DateTime.UtcNow;
				// Probing is limited to once every 900 seconds across all threads; the first call
				// passes because the timestamp starts at DateTime.MinValue.
				if ((now.Subtract(performanceCounterInstanceVerified).TotalSeconds) < MinIntervalVerifyPerformanceCounterInstances)
				{
					return false;
				}
				DateTime start = DateTime.UtcNow;

				// Stamped before probing, so a slow or failing probe still blocks retries for the
				// full interval.
				performanceCounterInstanceVerified = now;

				string instanceProcess = FindProcessInstance();
				string instanceClr = FindNetClrInstance();

				// The first successful probe always differs from the initial empty strings, so it
				// is always logged and reported as a change.
				if (instanceProcess != performanceCounterProcessInstance || instanceClr != performanceCounterNetClrInstance)
				{
					// Something in the performance counter instances have changed.
					double duration = Math.Round(DateTime.UtcNow.Subtract(start).TotalMilliseconds);
					Log.Info($"Instance id {siteManagerLongId} (process {ProductConstants.GetProcessId()}) has performance counter instances {instanceClr} for .NET CLR and {instanceProcess} for Process now (old ones were {performanceCounterNetClrInstance} for .NET CLR and {performanceCounterProcessInstance} for Process). Probing took {duration} ms");

					// Both fields are written inside the lock, but readers of the public
					// properties do not lock and may briefly see one old and one new value.
					performanceCounterProcessInstance = instanceProcess;
					performanceCounterNetClrInstance = instanceClr;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Deletes the category, but only when we are running in an environment in of windows.
		/// This method will never throw.
		/// </summary>
		/// <param name="categoryName"></param>
		internal static void TryDeleteCategory(string categoryName)
		{
			if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				return;
			}
			// When counters are disabled by settings nothing is deleted, even if the category
			// exists.
			if (!Settings.Default.DisablePerformanceCounters)
			{
				try
				{
					if (PerformanceCounterCategory.Exists(categoryName))
					{
						PerformanceCounterCategory.Delete(categoryName);
					}
				}
				catch (Exception)
				{
					/* Ignore. */
				}
			}
		}

		/// <summary>
		/// Delete the category, does nothing in docker, Linux or Mac.
		/// This method will always throw an exception in case of failures.
		/// </summary>
		/// <param name="categoryName"></param>
		internal static void DeleteCategory(string categoryName)
		{
			// Unlike TryDeleteCategory, errors from Exists or Delete are not caught.
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) && !Settings.Default.DisablePerformanceCounters && PerformanceCounterCategory.Exists(categoryName))
			{
				PerformanceCounterCategory.Delete(categoryName);
			}
		}

		internal static void EnsureToDisposeCounters(List<PerformanceCounterReader> readers)
		{
			if (readers != null)
			{
				foreach (var reader in readers)
				{
					reader.DisposeCounter();
				}
			}
		}

		internal static void EnsureToDisposeCounters(Dictionary<PerformanceCounterReader, int> readers)
		{
			if (readers != null)
			{
				foreach (var keyValuePair in readers)
				{
					keyValuePair.Key.DisposeCounter();
				}
			}
		}

		/// <summary>
		/// Category and counter name of the process id counter of a process.
		/// </summary>
		private static Pair<string, string> CounterProcessId => new Pair<string, string>("Process", "ID Process");

		/// <summary>
		/// Category and counter name of the process id counter of the .NET CLR memory.
		/// </summary>
		private static Pair<string, string> CounterNetClrId => new Pair<string, string>(".NET CLR Memory", "Process ID");

		/// <summary>
		/// Required that we call this method since the instance names are dependent on how many
		/// elteno sessions are currently running.
		/// </summary>
		internal static string FindNetClrInstance()
		{
			// In single-instance or container mode no lookup happens; the fixed name is assumed to
			// be the only instance.
			if (assumeSingleInstanceOnMachine || runningInsideContainer)
			{
				return "Elteno.Dxp.Worker.Host";
			}

			return FindInstance(CounterNetClrId);
		}

		/// <summary>
		/// Required that we call this method since the instance names are dependent on how many
		/// elteno sessions are currently running.
		/// </summary>
		internal static string FindProcessInstance()
		{
			if (assumeSingleInstanceOnMachine || runningInsideContainer)
			{
				return "Elteno.Dxp.Worker.Host";
			}

			return FindInstance(CounterProcessId);
		}

		#region Classes to access to performance counters

		/// <summary>
		/// This method will never throw, it will fallback without any exceptions
		/// </summary>
		/// <returns></returns>
		private static string FindInstance(Pair<string, string> counterId)
		{
			const string FallbackInstance = "Elteno.Dxp.Worker.Host";
			string instanceCandidate = string.Empty;
			int matches = 0;
			var category = counterId.First;

			if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				return FallbackInstance;
			}

			if (Log.IsDebugEnabled)
			{
				Log.Debug($"Trying to find instance name for category {category}");
			}

			try
			{
				var counterCategory = new PerformanceCounterCategory(category);
				string[] instanceNames;

				try
				{
					instanceNames = counterCategory.GetInstanceNames();
				}
				catch
				{
					Log.Info($"System call GetInstanceNames call failed for category {category}");
					// Rethrown after logging so the outer handlers choose the log level and may
					// run the registry check.
					throw;
				}

				if (Log.IsDebugEnabled)
				{
					Log.Debug($"Found {instanceNames.Length} instances");
				}

				foreach (var inst in instanceNames)
				{
					// Windows appends a suffix such as "#1" to instance names when several
					// processes share a name, so this is a substring match rather than equality.
					if ((inst).ContainsOrdinal(FallbackInstance))
					{
						try
						{
							// The using block disposes a counter that GetPerformanceCounter keeps
							// in its cache, so a later call with the same arguments gets the
							// disposed object.
							using (var perfCounter = GetPerformanceCounter(category, counterId.Second, inst, readOnly: true))
							{
								matches++;
								instanceCandidate = inst;
								var processId = ProductConstants.GetProcessId();
								if (Log.IsDebugEnabled)
								{
									Log.Debug($"Found matching process name {inst} with Process ID={(int)perfCounter.RawValue}, pid={processId}");
								}

								// The counter holds the owning process id; a match proves this
								// instance belongs to the running process.
								if ((int)perfCounter.RawValue == processId)
								{
									return inst;
								}
							}
						}
						catch (Exception e)
						{
							Log.Info("Got an exception while setting up performance counter logging for instance=" + inst + ".", e);
						}
					}
				}
			}
			catch (UnauthorizedAccessException unauthEx)
			{
				Log.Warn("Failed to retrieve performance counter information. It may help to add the local IIS App Pool user to the \"Performance Monitor Users\" group.", unauthEx);
			}
			catch (Exception e)
			{
				Log.Info("Got an exception while setting up performance counter logging.", e);
				// Generic failures may come from counters disabled in the registry, so the
				// registry is checked and repaired if possible.
				VerifyPerformanceCounterRegistryStuff();
			}

			//Depending on whether a matching instance was found or not, return either that one or the fallback.
			//If more than one matching instance was found, we consider neither as a good idea.
			if (matches == 1)
			{
				Log.Info($"Could not find instance for {category}, pattern {FallbackInstance}. Use the only matching instance name {instanceCandidate}.");
				return instanceCandidate;
			}

			Log.Info($"Could not find instance for {category}, pattern {FallbackInstance}. Use the fallback {FallbackInstance}.");
			return FallbackInstance;
		}

		/// <summary>
		/// Translate a raw value to string depending on the type only use when the rawValue is valid (not in errorValues).
		/// </summary>
		/// <param name="raw"></param>
		/// <param name="type"></param>
		/// <returns></returns>
		internal static string Raw2String(float raw, string type)
		{
			switch (type)
			{
				case "LongInteger":
				{
					return string.Format(CultureInfo.InvariantCulture, "{0}", raw);
				}

				case "Integer":
				{
					return string.Format(CultureInfo.InvariantCulture, "{0}", raw);
				}

				default:
				{
					return string.Format(CultureInfo.InvariantCulture, "{0}", raw);
				}
			}
		}

		internal static float ErrorValue
		{
			// A sentinel that real readings are not expected to reach; IsErrorValue matches it
			// within 1, so -99999.5 also counts as an error.
			get { return -99999f; }
		}

		public static string PerformanceCounterProcessInstance
		{
			get { return performanceCounterProcessInstance; }
		}

		public static string PerformanceCounterNetClrInstance
		{
			get { return performanceCounterNetClrInstance; }
		}

		public static string SiteManagerInstanceId
		{
			get { return siteManagerLongId; }
			set { siteManagerLongId = value; }
		}

		internal static bool IsErrorValue(float value)
		{
			return Math.Abs(ErrorValue - value) < 1f;
		}

		#endregion Classes to access to performance counters

		/// <summary>
		/// Performance counters are a Windows thing. This call will never throw on other platforms.
		/// </summary>
		/// <param name="categoryName"></param>
		internal static bool TryExistsCategory(string categoryName)
		{
			if (!Settings.Default.DisablePerformanceCounters && RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				try
				{
					var exists = PerformanceCounterCategory.Exists(categoryName);
					return exists;
				}
				catch (Exception)
				{
					/* Ignore. */
				}
			}

			return false;
		}

		/// <summary>
		/// Logs an exception that occurred while working with performance counters.
		/// </summary>
		internal static void HandleException(Exception e, string currentTask, string categoryName = null, string counterName = null)
		{
			var counterDescription = (categoryName == null && counterName == null) ? "no particular counter" : "counter " + (categoryName ?? string.Empty) + ";" + (counterName ?? string.Empty);
			var msg = Localization.FormatInvariant(e is UnauthorizedAccessException ? "Unauthorized access exception in {0} ({1})." : "Exception in {0} ({1}).", currentTask, counterDescription);
			// These exception types are logged at Info as expected environmental failures;
			// anything else is logged at Error.
			if (e is FormatException || e is Win32Exception || e is UnauthorizedAccessException || e is InvalidOperationException || e is IOException || e is ArgumentException)
			{
				Log.Info(msg, e);
			}
			else
			{
				Log.Error(msg, e);
			}
		}

		/// <summary>
		/// Only creating categories on Windows.
		/// </summary>
		/// <param name="categoryName"></param>
		/// <param name="categoryHelp"></param>
		/// <param name="dataCollectionWrapper"></param>
		internal static void CreateCountersToInstall(string categoryName, string categoryHelp, CounterCreationDataCollectionWrapper dataCollectionWrapper)
		{
			// An empty collection creates no category, because a category with no counters is
			// skipped entirely.
			if (dataCollectionWrapper.Count > 0)
			{
				var creationDataCollection = new CounterCreationDataCollection();

				// Create the counters in the category according to specification.
				foreach (var eltenoCounterCreationData in dataCollectionWrapper.CounterCreationDataCollection)
				{
					PerformanceCounterType type;
					switch (eltenoCounterCreationData.Type)
					{
						case EltenoPerformanceCounterType.Count:
							type = PerformanceCounterType.NumberOfItems64;
							break;
						case EltenoPerformanceCounterType.RatePerSecond:
							type = PerformanceCounterType.RateOfCountsPerSecond64;
							break;
						// Unknown types fall back to a plain 64-bit count.
						default:
							type = PerformanceCounterType.NumberOfItems64;
							break;
					}

					var creationData = new CounterCreationData(eltenoCounterCreationData.Name, eltenoCounterCreationData.Help, type);
					creationDataCollection.Add(creationData);
				}

				// SingleInstance means counters in this category carry no instance name.
				PerformanceCounterCategory.Create(categoryName, categoryHelp, PerformanceCounterCategoryType.SingleInstance, creationDataCollection);
			}
		}

		/// <summary>
		/// Call this from when the system is started where we always do a verification.
		/// </summary>
		internal static void SetupSystemCounterInstancesInBackground(ClientType clientType)
		{
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				// Run on a separate thread so the first probe, which can be slow, does not block
				// startup; the interval check still applies.
				var thread = new Thread(state =>
				{
					UpdateInstanceNameIfChanged(clientType);
				});
				BackgroundThread.SetupBackgroundThread("SetupSystemCounterInstancesInBackground", thread, ApartmentState.Unknown, true);
			}
		}
	}
}
