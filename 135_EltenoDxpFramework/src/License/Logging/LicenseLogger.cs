/*
 * Collects licensed-function usage in memory and uploads it as JSON to a server endpoint, keeping
 * per-user files on disk when an upload cannot happen. LogPrimaryUsage and LogSupplementaryUsage
 * add entries to a dictionary guarded by a lock. Flush, run by a timer or called directly, drains
 * that dictionary into a bundle grouped by parent license. It then either sends the bundle along
 * with earlier cached files or writes it to the cache folder. Cache files older than thirty days
 * are deleted on each flush that gets past the offline check.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using log4net;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Recommendation;
using Elteno.Dxp.Framework.Scripting;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Threading;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.Http;

namespace Elteno.Dxp.Framework.License.Logging
{
	internal class LicenseLogger : IDisposableService
	{
		private const string Endpoint = "/elteno/rest/usage/v3/log";
		private const string FolderName = "FeatureUsageLogs";
		private static readonly ILog log = LogManager.GetLogger(typeof(LicenseLogger));

		private readonly ConnectivityService connectivityService;
		private readonly Timer flushTimer;

		/// <summary>
		/// Holds one entry per function; both log methods and CreateLicenseBundle touch it only
		/// while holding licensesLock.
		/// </summary>
		private readonly Dictionary<LicensedFunction, LicenseUsages> licenses = new Dictionary<LicensedFunction, LicenseUsages>();
		private readonly object licensesLock = new object();

		private DateTime lastFlush = DateTime.Now;

		internal LicenseLogger(ConnectivityService connectivityService)
		{
			this.connectivityService = connectivityService;
			// The first flush is scheduled one day after construction and then repeats daily;
			// LogPrimaryUsage can shorten this when a feature toggle is set.
			flushTimer = SerializedTimer.Create(_ =>
				Flush(), null, TimeSpan.FromDays(1), TimeSpan.FromDays(1));
		}

		internal static string OperationId => "operation";

		private static string FolderPath =>
			Path.Combine(ProductConstants.GetLocalApplicationSettingsDirectory(), FolderName);

		private static string UserName => EltenoPrincipal.Current?.Identity.Name;

		/// <summary>
		/// Cache files start with the host and user name, so FlushCachedUsages only resends files
		/// written for the current server and user.
		/// </summary>
		private string FileNamePrefix => $"{ServerHostName}_{UserName}";

		private string ServerHostName => connectivityService.ServerHost;

		/// <summary>
		/// True in serverless mode or when no server host is known; Logger uses the same check.
		/// </summary>
		public static bool IsWorkingOffline(ConnectivityService connectivityService) =>
			connectivityService.Serverless || connectivityService.ServerHost == null;

		public void Dispose()
		{
			flushTimer.Dispose();
		}

		public void Flush()
		{
			// Returning here leaves the usages in memory, so a later flush sends them once a
			// server is known.
			if (IsWorkingOffline(connectivityService))
				return;

			// Building the bundle empties the in-memory dictionary, so from here on the data
			// exists only in usageAsJson.
			var licenseBundle = CreateLicenseBundle();

			// JsonSerializer is not thread-safe at all.
			// We get the string here to prevent concurrent access to the serializer.
			var usageAsJson = licenseBundle.ToJson();

			ClearOutdatedCache();
			// When online, earlier cached files are sent before the current bundle; when offline,
			// the current bundle goes to a new cache file instead.
			if (connectivityService.IsOnline)
			{
				FlushCachedUsages();
				SendLicenseUsage(usageAsJson);
			}
			else
			{
				WriteCache(usageAsJson);
			}
		}

		internal void LogPrimaryUsage(LicensedFunction function)
		{
			// With this toggle, every call reschedules the timer to fire after ten seconds and
			// then every ten seconds.
			if (FeatureToggles.FlushTimer10S)
			{
				flushTimer.Change(TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(10));
			}
			if (ShouldNotLog(function))
				return;

			lock (licensesLock)
			{
				// A function that is already present, for example through a supplementary usage,
				// only gets its primary flag set.
				if (licenses.TryGetValue(function, out var license))
				{
					license.IsLogged = true;
					return;
				}
				license = new LicenseUsages {IsLogged = true};
				licenses.Add(function, license);
			}
		}

		internal void LogSupplementaryUsage(LicensedFunction function, SupplementaryInfo[] infos)
		{
			if (ShouldNotLog(function))
				return;
			// infos must not be null; an empty array adds no entry at all.
			if (infos.Length == 0)
				return;

			lock (licensesLock)
			{
				if (licenses.TryGetValue(function, out var license))
				{
					license.AddSupplementaryUsage(infos);
					return;
				}

				license = new LicenseUsages();
				license.AddSupplementaryUsage(infos);
				licenses.Add(function, license);
			}
		}

		private static void ClearOutdatedCache()
		{
			static bool IsOlderThanAMonth(string filePath)
			{
				// A file counts as outdated when its creation time is earlier than thirty days
				// before now.
				var creationTime = DateTime.Now.Subtract(TimeSpan.FromDays(30));
				return File.GetCreationTime(filePath) < creationTime;
			}

			if (!Directory.Exists(FolderPath))
				return;

			try
			{
				// Every file in the folder is checked, whatever its server or user prefix; any
				// failure stops the deletion and is logged.
				Directory.GetFiles(FolderPath)
					.Where(IsOlderThanAMonth)
					.ForEach(File.Delete);
			}
			catch (Exception e)
			{
				log.Error("Unable to clear outdated cache.", e);
			}
		}

		/// <summary>
		/// Usage inside a script or recommendation context is skipped, as are the two built-in
		/// always-enabled and always-disabled functions.
		/// </summary>
		private static bool ShouldNotLog(ILicensedFeature licensedFeature) =>
			ScriptExecutionContext.CurrentContext != null ||
			RecommendationContext.CurrentContext != null ||

			// While these are implemented as ILicensedFeatures in ZALVINIA,
			// they are so low-level enough to be defined as "outside"
			licensedFeature.Equals(License.Functions.AlwaysDisabled) ||
			licensedFeature.Equals(License.Functions.AlwaysEnabled);

		/// <summary>
		/// Returns the prefix, an underscore, then the first four bytes of the SHA-256 hash of the
		/// UTF-8 name as eight uppercase hex digits; for example, prefix "t" gives "t_" followed by
		/// eight hex characters. A null name yields null.
		/// </summary>
		internal static string GetAnonymousIdentifier(string name, string prefix)
		{
			if (name == null) return null;
			using (var sha = SHA256.Create())
			{
				var inputBytes = Encoding.UTF8.GetBytes(name);
				var hash = sha.ComputeHash(inputBytes);
				return $"{prefix}_{BitConverter.ToString(hash, 0, 4).Replace("-", string.Empty)}";
			}
		}

		/// <summary>
		/// Uses the full type name and falls back to the short name when FullName is null; a null
		/// type yields null.
		/// </summary>
		internal static string GetAnonymousIdentifier(Type type, string prefix) =>
			GetAnonymousIdentifier(type?.FullName ?? type?.Name, prefix);

		private JsonBundle CreateLicenseBundle()
		{
			var licensesBundle = new JsonBundle();
			lock (licensesLock)
			{
				// The resulting licenses object maps each parent license id to an object that maps
				// function ids to arrays of usage entries.
				licenses
					.GroupBy(kvp => kvp.Key.ParentId)
					.ForEach(licenseGroup =>
				{
					var payload = CreatePayload(licenseGroup);
					var parentId = licenseGroup.Key;
					licensesBundle.Add(parentId, payload);
				});
				// Clearing happens under the same lock as the grouping, so usage logged meanwhile
				// waits and lands in the emptied dictionary rather than being lost.
				licenses.Clear();
			}

			var metadata = new JsonBundle()
				.Add("start", lastFlush.ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture))
				.Add("end", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture));

			var licenseBundle = new JsonBundle()
				.Add("metadata", metadata)
				.Add("licenses", licensesBundle);
			// The reporting window runs from the previous flush to now, so the next window starts
			// here.
			lastFlush = DateTime.Now;

			return licenseBundle;
		}

		private void FlushCachedUsages()
		{
			if (!Directory.Exists(FolderPath)) return;

			try
			{
				var cachedLicenseUsages = Directory.GetFiles(FolderPath, $"{FileNamePrefix}*");
				foreach (var cachedLicenseUsage in cachedLicenseUsages)
				{
					var cachedContent = File.ReadAllText(cachedLicenseUsage);
					SendLicenseUsage(cachedContent);
					// SendLicenseUsage handles HTTP failures itself, so the file is deleted even
					// when its upload failed; on a 503 its content has already been rewritten to a
					// new cache file.
					File.Delete(cachedLicenseUsage);
				}
			}
			catch (Exception e)
			{
				log.Error("Unable to flush cached license usage.", e);
			}
		}

		private void SendLicenseUsage(string usagesAsJson)
		{
			try
			{
				EltenoHttpClient.ExecuteRequestOnAnyEltenoServerWithRetry(
					new Uri(Endpoint, UriKind.Relative),
					EltenoPrincipal.CurrentNotNull,
					RetryOptions.NoDuplicates,
					RequestOptions.Post(),
					request =>
					{
						request.ContentType = "application/json; charset=utf-8";
						request.SetBody(usagesAsJson);
					},
					_ => true);
			}
			catch (EltenoHttpClientException e)
			{
				// Only a 503 response keeps the payload, by caching it; other HTTP failures are
				// logged and the payload is dropped.
				if (e.HttpStatus == HttpStatusCode.ServiceUnavailable)
				{
					WriteCache(usagesAsJson);
				}

				log.Error("Unable to upload license usage. " +
						  "ZALVINIA HTTP call to URI '/elteno/rest/usage/v3/log' failed.", e);
			}
		}

		private void WriteCache(string usagesAsJson)
		{
			// The timestamp suffix separates successive cache files written for the same server
			// and user.
			var timestamp = DateTime.Now.ToString("yyyyMMddhhmmssfff", CultureInfo.InvariantCulture);

			var fileName = $"{FileNamePrefix}_{timestamp}.json";
			try
			{
				Directory.CreateDirectory(FolderPath);
				File.WriteAllText(Path.Combine(FolderPath, fileName), usagesAsJson);
			}
			catch (Exception e)
			{
				log.Error("Unable to write license usage to cache.", e);
			}
		}

		private static JsonBundle CreatePayload(IGrouping<string, KeyValuePair<LicensedFunction, LicenseUsages>> licenseGroup)
		{
			var functionsBundle = new JsonBundle();
			licenseGroup.ForEach(kvp =>
			{
				var functionName = kvp.Key.Id;
				var payload = kvp.Value.GeneratePayload();
				functionsBundle.Add(functionName, payload);
			});
			return functionsBundle;
		}

		/// <summary>
		/// Records the usage of one function since the last flush: a set of distinct supplementary
		/// entries, deduplicated through SupplementaryInfo equality, plus a flag for primary use.
		/// </summary>
		private class LicenseUsages
		{
			private readonly HashSet<SupplementaryInfo> supplementaryUsages = new HashSet<SupplementaryInfo>();
			private bool isPrimaryUsed;

			internal bool IsLogged
			{
				set
				{
					// The setter can only switch primary use on; assigning false has no effect.
					if (value)
					{
						isPrimaryUsed = true;
					}
				}
			}

			internal void AddSupplementaryUsage(SupplementaryInfo[] info)
			{
				supplementaryUsages.AddRange(info);
			}

			/// <summary>
			/// Yields one entry per supplementary usage, followed by an entry whose operation is
			/// "primary" when primary use was logged.
			/// </summary>
			internal IEnumerable<JsonBundle> GeneratePayload()
			{
				var bundle = supplementaryUsages.Select(s => s.ToBundle());
				if (isPrimaryUsed)
				{
					bundle = bundle.Append(
						new JsonBundle()
							.Add(OperationId, "primary"));
				}
				return bundle;
			}
		}
	}
}
