/*
 * Keeps a regularly refreshed snapshot of cloud regions and tenants, read from a JSON registry
 * endpoint. A long-running background task calls Refresh every fifteen minutes, and each Refresh
 * replaces the snapshot under dataLock only when parsing succeeds. Readers go through the Data
 * property, which blocks until the first refresh attempt has finished and then returns the latest
 * snapshot or an empty one. GetEndpoint combines the detected current region with a tenant's
 * endpoints, and Dispose cancels the background task and waits for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.JetBrainsAnnotations;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Access.Cloud
{
	/// <summary>
	/// Provides cloud tenant information.
	/// </summary>
	internal sealed class CloudTenantRegistry : IDisposableService
	{
		/// <summary>
		/// 15 * 60 * 1000 = 900000 ms, which is fifteen minutes between refreshes.
		/// </summary>
		const int RefreshIntervalMs = 15 * 60 * 1000;
		static readonly ILog Logger = LogManager.GetLogger(typeof(CloudTenantRegistry));

		readonly Uri registryEndpoint;
		readonly CancellationTokenSource cts = new CancellationTokenSource();
		readonly object dataLock = new object();
		readonly Task runner;

		/// <summary>
		/// Stays null until a refresh succeeds; until then readers get RegistryData.Empty.
		/// </summary>
		RegistryData data = null;
		/// <summary>
		/// Set once the first refresh attempt ends, whether or not it produced data; Data waits on
		/// dataLock until this is set.
		/// </summary>
		bool isInitialized = false;
		bool isDisposed = false;

		CloudTenantRegistry(Uri registryEndpoint)
		{
			this.registryEndpoint = registryEndpoint;
			// Without an endpoint no task is started, runner stays null and IsConnected is false.
			if (registryEndpoint == null)
			{
				Logger.Debug("No cloud service registry endpoint available. Information about cloud tenants will not be loaded.");
				return;
			}

			var cancellationToken = cts.Token;
			runner = Task.Factory.StartNew(_ => Run(), cancellationToken, TaskCreationOptions.LongRunning);
		}

		public static CloudTenantRegistry Create(Uri registryEndpoint)
		{
			return new CloudTenantRegistry(registryEndpoint);
		}

		/// <summary>
		/// When offline, or when the server has no registry endpoint, the registry is created
		/// unconnected.
		/// </summary>
		public static CloudTenantRegistry Create(ConnectivityService connectivityService)
		{
			if (!connectivityService.IsOnline)
			{
				Logger.Debug("Not online. Information about cloud tenants will not be loaded.");
				return new CloudTenantRegistry(null);
			}

			var registryEndpoint = connectivityService.Server?.CloudServiceRegistryEndpoint;
			return new CloudTenantRegistry(registryEndpoint);
		}

		public bool IsConnected => registryEndpoint != null;

		public CloudRegion CurrentRegion => Data.CurrentRegion;

		public IReadOnlyList<CloudRegion> Regions => Data.Regions;

		public IReadOnlyDictionary<string, CloudTenant> Tenants => Data.Tenants;

		RegistryData Data
		{
			get
			{
				Robustness.Validate(IsConnected, "Can only access the registry data when connected to cloud.");

				lock (dataLock)
				{
					// Wait releases dataLock while blocked and takes it back afterwards, and the
					// loop checks the flag again after every PulseAll.
					while (!isInitialized)
					{
						Monitor.Wait(dataLock);
					}

					return data ?? RegistryData.Empty;
				}
			}
		}

		public void Dispose()
		{
			if (isDisposed)
			{
				return;
			}

			cts.Cancel();
			// runner is null for an unconnected registry, hence the null-conditional wait.
			runner?.Wait();
			cts.Dispose();
			isDisposed = true;
		}

		public Uri GetEndpoint(string tenantName)
		{
			var data = Data;
			// Returns null when no current region was found, the tenant name is unknown, or the
			// tenant has no endpoint in the current region. For example, with current region "eu"
			// and tenant endpoints for "us" and "eu", the "eu" URL is returned.
			if (data.CurrentRegion == null || !data.Tenants.TryGetValue(tenantName, out CloudTenant tenant))
			{
				return null;
			}

			return tenant.Endpoints
				.FirstOrDefault(e => e.RegionName == data.CurrentRegion.Name)
				?.Url;
		}

		void Run()
		{
			var cancellationToken = cts.Token;

			while (!cancellationToken.IsCancellationRequested)
			{
				Refresh(cancellationToken);
				try
				{
					// Waiting with the token lets Dispose end the delay early; the resulting
					// OperationCanceledException ends the loop.
					Task.Delay(RefreshIntervalMs, cancellationToken).Wait(cancellationToken);
				}
				catch (OperationCanceledException)
				{
					// Stop running.
					break;
				}
			}
		}

		void Refresh(CancellationToken cancellationToken)
		{
			RegistryData newData = null;
			try
			{
				Logger.Debug("Refreshing tenant registry.");

				var uri = registryEndpoint;
				var jsonReader = new JsonWebServiceReader(null);
				var response = jsonReader.ExecuteHttpWebRequest<CloudTenantsResponse>(uri, cancellationToken);
				// A failed request returns early, but the finally block below still marks the
				// registry initialized.
				if (response.IsRight)
				{
					Logger.Error("Failed to read cloud tenants.");
					return;
				}

				var currentRegion = DetermineCurrentRegion(response.Left, uri);
				var regions = ReadRegions(response.Left);
				// These are lazy sequences. They are enumerated inside the RegistryData
				// constructor, still within this try, so a malformed domain URI is caught and
				// logged there.
				var tenants = ReadTenants(response.Left);
				
				newData = new RegistryData(currentRegion, regions, tenants);
			}
			catch (Exception ex) when (!(ex is OperationCanceledException))
			{
				Logger.Error("An exception occurred when parsing the cloud tenant response.", ex);
			}
			finally
			{
				lock (dataLock)
				{
					// Once initialized, even if we don't get any new data, we must
					// still consider the current data as "initialized". (For example,
					// it doesn't necessarily mean that the rest api does not function
					// if the registry is throwing errors).
					if (newData != null)
						data = newData;
					isInitialized = true;
					Monitor.PulseAll(dataLock);
				}
			}
		}

		/// <summary>
		/// The current region is the one whose domain, for the tenant named by
		/// KnownCloudTenants.TscName, is a base URI of the registry endpoint. Its display name
		/// comes from the response's region table.
		/// </summary>
		static CloudRegion DetermineCurrentRegion(CloudTenantsResponse response, Uri serviceUrl)
		{
			const string tscName = KnownCloudTenants.TscName;

			if (!response.Tenants.TryGetValue(tscName, out Tenant tscTenant))
			{
				Logger.ErrorFormat("Could not determine region. Did not find tenant '{0}'.", tscName);
				return null;
			}

			foreach (var r in tscTenant.Regions)
			{
				var regionId = r.Key;
				var tenantDomain = r.Value;
				if (new Uri(tenantDomain.Domain).IsBaseOf(serviceUrl))
				{
					if (!response.Regions.TryGetValue(regionId, out Region region))
					{
						Logger.ErrorFormat("Invalid response. {0} uses non-existing region '{1}'.", tscName, regionId);
						return null;
					}

					var currentRegion = new CloudRegion(regionId, region.Name);
					Logger.InfoFormat("Current region: '{0}'.", currentRegion);
					return currentRegion;
				}
			}

			Logger.Error("Could not determine region.");
			return null;
		}

		static IEnumerable<CloudRegion> ReadRegions(CloudTenantsResponse response)
		{
			foreach (var r in response.Regions)
			{
				yield return new CloudRegion(r.Key, r.Value.Name);
			}
		}

		static IEnumerable<CloudTenant> ReadTenants(CloudTenantsResponse response)
		{
			foreach (var t in response.Tenants)
			{
				yield return new CloudTenant(
					t.Key,
					t.Value.Regions.Select(r => new CloudTenantEndpoint(r.Key, new Uri(r.Value.Domain))));
			}
		}

		/// <summary>
		/// JSON shape: Regions maps a region id to its name, and Tenants maps a tenant name to a
		/// map from region id to domain.
		/// </summary>
		class CloudTenantsResponse
		{
			[UsedImplicitly]
			public IDictionary<string, Region> Regions { get; set; }

			[UsedImplicitly]
			public IDictionary<string, Tenant> Tenants { get; set; }
		}

		class Region
		{
			[UsedImplicitly]
			public string Name { get; set; }
		}

		class Tenant
		{
			[UsedImplicitly]
			public IDictionary<string, TenantDomain> Regions { get; set; }
		}

		class TenantDomain
		{
			[UsedImplicitly]
			public string Domain { get; set; }
		}

		class RegistryData
		{
			public CloudRegion CurrentRegion { get; }

			public IReadOnlyList<CloudRegion> Regions { get; }

			public IReadOnlyDictionary<string, CloudTenant> Tenants { get; }

			public RegistryData(CloudRegion currentRegion, IEnumerable<CloudRegion> regions, IEnumerable<CloudTenant> tenants)
			{
				CurrentRegion = currentRegion;
				Regions = regions.ToList();
				// Keys come from the response's tenant dictionary, so names are already distinct
				// here.
				Tenants = tenants.ToDictionary(t => t.Name, t => t);

				if (TraceLogger.IsTraceEnabled(Logger))
				{
					TraceLogger.TraceFormat(Logger, "Found {0} region(s) in total. (Current region: '{1}'.)", Regions.Count, CurrentRegion?.Name);
					TraceLogger.TraceFormat(Logger, "Found {0} tenant(s) in total.", Tenants.Count);

					foreach (var tenant in Tenants.Values)
					{
						TraceLogger.TraceFormat(Logger, 
							"Tenant '{0}' is available in the following regions: {1}.",
							tenant.Name,
							string.Join(", ", tenant.Endpoints.Select(e => $"'{e.RegionName} ({e.Url})'")));
					}
				}
			}

			public static readonly RegistryData Empty =
				new RegistryData(null, Array.Empty<CloudRegion>(), Array.Empty<CloudTenant>());
		}
	}
}
