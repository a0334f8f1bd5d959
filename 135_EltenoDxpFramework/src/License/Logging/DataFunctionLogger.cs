using System.Collections.Generic;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using log4net;

namespace Elteno.Dxp.Framework.License.Logging {
	/// <summary>
	/// Gathers usage data for data functions of all kinds.
	/// </summary>
	internal class DataFunctionLogger : Logger {
		#region Declarations

		private static readonly ILog log = LogManager.GetLogger(typeof(DataFunctionLogger));

		protected override string Endpoint => "/elteno/rest/usage/v1/datafunctions";
		protected override string PayloadKey => "counts";

		#endregion

		#region Properties and Indexers

		/// <summary>
		/// Keyed by data function type. Guarded by licensesLock together with the counters it
		/// holds.
		/// </summary>
		private readonly Dictionary<string, FunctionCounter> functions = new Dictionary<string, FunctionCounter>();
		private readonly object licensesLock = new object();

		#endregion

		public DataFunctionLogger(ConnectivityService connectivityService) : base(connectivityService) {}

		/// <summary>
		/// Adds one to the internal execution counter for the given data function.
		/// </summary>
		/// <param name="dataFunctionType">The name of the data function</param>
		public void IncreaseLocalCounter(string dataFunctionType) {
			lock (licensesLock) {
				GetCounter(dataFunctionType).IncreaseLocal();
			}
		}

		/// <summary>
		/// Adds one to the internal execution counter for the given data function.
		/// </summary>
		/// <param name="dataFunctionType">The name of the data function</param>
		public void IncreaseRemoteCounter(string dataFunctionType) {
			lock (licensesLock) {
				GetCounter(dataFunctionType).IncreaseRemote();
			}
		}

		/// <summary>
		/// Adds one to the internal execution counter for the given data function.
		/// </summary>
		/// <param name="dataFunctionType">The name of the data function</param>
		public void IncreaseCustomCounter(string dataFunctionType) {
			lock (licensesLock) {
				GetCounter(dataFunctionType).IncreaseCustom();
			}
		}

		/// <summary>
		/// Not locked itself; callers must hold licensesLock. A counter is created on first use, so
		/// every stored counter has at least one nonzero count.
		/// </summary>
		private FunctionCounter GetCounter(string dataFunctionType) {
			if (functions.TryGetValue(dataFunctionType, out var counter)) {
				return counter;
			} else {
				var newCounter = new FunctionCounter();
				functions.Add(dataFunctionType, newCounter);
				return newCounter;
			}
		}

		/// <summary>
		/// Calls are compiled away unless UNIT_TEST is defined, so the arguments are not evaluated
		/// in other builds.
		/// </summary>
		[System.Diagnostics.Conditional("UNIT_TEST")]
		private void Log(string dataFunctionType, string origin, int count) {
			log.Debug(string.Format("Logging execution on data function of type '{0}' '{1}', new value is '{2}'", dataFunctionType, origin, count));
		}

		class FunctionCounter {
			internal int LocalExecutions { get; private set; }
			internal int RemoteExecutions { get; private set; }
			internal int CustomExecutions { get; private set; }

			internal void IncreaseLocal() {
				LocalExecutions++;
			}

			internal void IncreaseRemote() {
				RemoteExecutions++;
			}

			internal void IncreaseCustom() {
				CustomExecutions++;
			}

			internal JsonBundle ToBundle() {
				JsonBundle bundle = new JsonBundle();

				// Only include data where execution counts were greater than zero since we don't want to cause error on the receiving side when no executions have been made.
				void AddExecutionCountToBundle(string key, int count) {
					if (count > 0) {
						bundle.Add(key, count);
					}
				}

				AddExecutionCountToBundle("local", LocalExecutions);
				AddExecutionCountToBundle("remote", RemoteExecutions);
				AddExecutionCountToBundle("custom", CustomExecutions);

				return bundle;
			}
		}

		protected override JsonBundle GetPayload() {
			var tasksBundle = new JsonBundle();

			// Reading and clearing happen under one lock, so an increment lands either in this
			// payload or in the next one. It is never lost or reported twice.
			lock (licensesLock) {
				functions.ForEach(kvp => {
					string dataFunctionType = kvp.Key;
					JsonBundle functionResults = kvp.Value.ToBundle();
					tasksBundle.Add(dataFunctionType, functionResults);
				});

				// Clearing resets all counts. Each payload carries only the executions since the
				// previous one.
				functions.Clear();
			}

			return tasksBundle;
		}

	}

}
