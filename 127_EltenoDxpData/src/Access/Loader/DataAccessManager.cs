/*
 * Owns the data access cache for one service registry and builds the hash keys under which loaded
 * or streamed data is cached, shared or grouped. The cache is created from the registry's
 * CxxSession when the manager is built and is released by Dispose. GetDataAccessCacheKey and
 * GetStreamingQuerySharingKey both pass schema, adapter, query and, for user-dependent data,
 * credentials into a HashValueBuilder through AddHashValues. GetQueryGroupKey and CreateUniqueKey
 * build their hashes on their own. Reading a data access plan is handed to
 * DataArchiveReaderWriter.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using log4net;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Loader
{
	internal sealed class DataAccessManager : IDisposableService
	{
		private readonly ServiceRegistry serviceRegistry;

		private DataAccessManager(ServiceRegistry serviceRegistry)
		{
			Robustness.ValidateArgumentNotNull("serviceRegistry", serviceRegistry);
			this.serviceRegistry = serviceRegistry;
			cache = new DataAccessCache(this.serviceRegistry.GetService<CxxSession>());
		}

		private DataAccessCache cache;
		internal DataAccessCache Cache => cache;

		public static DataAccessManager Create(ServiceRegistry serviceRegistry)
		{
			return new DataAccessManager(serviceRegistry);
		}

		public DataAccessPlan ReadDataAccessPlan(ZipReader zipReader, LibraryEntryRedirector libraryEntryRedirector, DataAccessClient dataAccessClient)
		{
			return DataArchiveReaderWriter.Read(serviceRegistry, zipReader, libraryEntryRedirector, dataAccessClient);
		}

		public void ClearCache()
		{
			cache.Clear();
		}

		public void Dispose()
		{
			// A second Dispose finds the cache null and does nothing.
			if (cache != null)
			{
				cache.Dispose();
				cache = null;
			}
		}

		internal static DataAccessCacheKey GetDataAccessCacheKey(CacheSettingsForDataAccessSource cacheSettings, DataImportSettings importSettings, AdapterDataSchema schema, DataAdapterTypeIdentifier typeId, DataAdapter dataAdapter, SqlQuery query, DataAdapterAuthenticationMethod authenticationMethod, CredentialsCacheKey databaseCredentials, DateTime timestamp)
		{
			var hashValueBuilder = HashValueBuilder.CreateHashValueBuilder();
			var displayStringBuilder = new StringBuilder();
			// Whether the data may be shared across users decides whether credentials go into the
			// hash; see IsDataUserDependent.
			AddHashValues(hashValueBuilder, displayStringBuilder, schema, typeId, dataAdapter, query, authenticationMethod, databaseCredentials, IsDataUserDependent(importSettings, cacheSettings.IsDataUserDependent));
			// The timestamp is normalized to the current version of the update schedule and
			// hashed. Requests whose timestamps normalize to the same version get equal keys, and
			// a later version yields a new key. The key expires at the next version after the
			// normalized one.
			DateTime updateSchedule = cacheSettings.UpdateSchedule.GetNormalizedVersion(timestamp);
			DateTime newTimeToLive = cacheSettings.UpdateSchedule.GetNextVersion(updateSchedule);
			hashValueBuilder.Add(updateSchedule);
			return new DataAccessCacheKey(hashValueBuilder.Build(), newTimeToLive, displayStringBuilder.ToString());
		}

		internal static DataAccessCacheKey GetStreamingQuerySharingKey(StreamingDataSettings streamingDataSettings, DataImportSettings importSettings, AdapterDataSchema schema, DataAdapterTypeIdentifier typeId, DataAdapter dataAdapter, SqlQuery query, DataAdapterAuthenticationMethod authenticationMethod, CredentialsCacheKey databaseCredentials)
		{
			var hashValueBuilder = HashValueBuilder.CreateHashValueBuilder();
			var displayStringBuilder = new StringBuilder();
			AddHashValues(hashValueBuilder, displayStringBuilder, schema, typeId, dataAdapter, query, authenticationMethod, databaseCredentials, IsDataUserDependent(importSettings, streamingDataSettings.IsDataUserDependent));
			// No schedule version is hashed and the key never expires, so it depends only on the
			// query inputs and on user dependence.
			return new DataAccessCacheKey(hashValueBuilder.Build(), DateTime.MaxValue, displayStringBuilder.ToString());
		}

		private static bool IsDataUserDependent(DataImportSettings importSettings, bool isDataUserDependentSetting)
		{
			// Example: with sharing between users disallowed and a source setting of false, the
			// result is still true. The authentication method and credentials are then hashed, so
			// each user gets their own key.
			if (!importSettings.AllowSharingOfCachedDataBetweenUsers)
			{
				return true;
			}
			else
			{
				return isDataUserDependentSetting;
			}
		}

		internal static DataAccessCacheKey GetQueryGroupKey(StreamingDataSettings streamingDataSettings, AdapterDataSchema schema, DataAdapterTypeIdentifier typeId, DataAdapter dataAdapter, SqlQuery query, string userId, Guid analysisId)
		{
			var hashValueBuilder = HashValueBuilder.CreateHashValueBuilder();
			var displayStringBuilder = new TableReferenceFinder();
			// The finder collects the names of the tables the query references. These names, not
			// the full query, go into the group key, so queries over the same tables can share a
			// group.
			displayStringBuilder.Visit(query);

			foreach (string tableName in displayStringBuilder.TableNames)
			{
				hashValueBuilder.Add(tableName);
			}

			// A null user ID is left out of the hash, so such keys differ only by the remaining
			// inputs.
			if (userId != null)
			{
				hashValueBuilder.Add(userId);
			}

			// The analysis ID is always hashed, so queries from different analyses fall into
			// different groups.
			hashValueBuilder.Add(analysisId);
			hashValueBuilder.Add(streamingDataSettings.IsThrottlingEnabled);
			hashValueBuilder.Add(streamingDataSettings.ThrottleMilliseconds);
			hashValueBuilder.Add(typeId.Name);
			hashValueBuilder.Add(dataAdapter.GetHashBytes());
			hashValueBuilder.Add(schema.GetHashBytes());

			string tableNames = string.Join(", ", displayStringBuilder.TableNames);
			string displayString = Localization.FormatInvariant("Queries for '{0}' (analysis ID: '{1}')", tableNames,
			    analysisId);

			return new DataAccessCacheKey(hashValueBuilder.Build(), DateTime.MaxValue, displayString);
		}

		/// <summary>
		/// A fresh GUID is the only hash input, so this key matches no other key built here.
		/// </summary>
		internal static DataAccessCacheKey CreateUniqueKey()
		{
			var hashValueBuilder = HashValueBuilder.CreateHashValueBuilder();
			hashValueBuilder.Add(Guid.NewGuid());
			return new DataAccessCacheKey(hashValueBuilder.Build());
		}

		private static void AddHashValues(HashValueBuilder hvb, StringBuilder displayBuilder, AdapterDataSchema schema,
		    DataAdapterTypeIdentifier typeId, DataAdapter dataAdapter, SqlQuery query, DataAdapterAuthenticationMethod authenticationMethod, CredentialsCacheKey databaseCredentials, bool isDataUserDependent)
		{
			// If any table the query references uses users and groups, a new GUID is hashed. Every
			// key built for such a query then differs from every other, so its data is not shared.
			bool useUsersAndGroups = false;
			var tableFinder = new TableReferenceFinder();
			tableFinder.Visit(query);

			foreach (DataTableSchema tableSchema in schema.DataSchema.Tables)
			{
				if (tableFinder.TableNames.Contains(tableSchema.Name))
				{
					if (tableSchema.UseUsersAndGroups)
					{
						useUsersAndGroups = true;
						break;
					}
				}
			}

			if (useUsersAndGroups)
			{
				hvb.Add(Guid.NewGuid().ToString());
			}

			// Credentials are hashed only for user-dependent data; otherwise users running the
			// same query get the same key.
			if (isDataUserDependent)
			{
				hvb.Add(authenticationMethod.Name);
				databaseCredentials.AddTo(hvb);
			}

			hvb.Add(typeId.Name);
			hvb.Add(dataAdapter.GetHashBytes());
			hvb.Add(schema.GetHashBytes());

			// Each hash key component of the query is hashed and also joined into the display
			// string. For components "a" and "b" the display string is "a,b".
			string separator = string.Empty;
			foreach (string key in query.GetHashKeyComponents())
			{
				displayBuilder.Append(separator);
				separator = ",";
				displayBuilder.Append(key);
				hvb.Add(key);
			}
		}
	}
}
