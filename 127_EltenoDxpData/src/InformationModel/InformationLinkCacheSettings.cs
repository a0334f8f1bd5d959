/*
 * Stores whether an information link's results may be cached, the cache timeout, and the
 * validation queries tied to the cache. Both this class and its nested query type persist
 * themselves through ISerializable using fixed key names. On reading, each query's data source id
 * is passed through the LibraryEntryRedirector taken from the streaming context.
 * AddLibraryDependencies collects those ids into a set the caller supplies.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Services;
using STSS = Elteno.Dxp.Services.ZalviniaSoapServices;

namespace Elteno.Dxp.Data.InformationModel {
	[Serializable]
	[PersistenceVersion(12, 0)]
	internal class InformationLinkCacheSettings : ISerializable {
		[Serializable]
		[PersistenceVersion(12, 0)]
		internal class ValidationQuery : ISerializable {
			private readonly Guid dataSourceId;
			private readonly string sqlQuery;

			public ValidationQuery(Guid dataSourceId, string sqlQuery) {
				this.dataSourceId = dataSourceId;
				this.sqlQuery = sqlQuery;
			}

			/// <summary>
			/// Deserialization constructor: the stored data source id is mapped through the
			/// context's redirector, so the id kept may differ from the one that was written.
			/// </summary>
			private ValidationQuery(SerializationInfo info, StreamingContext context) {
				LibraryEntryRedirector redirector = LibraryEntryRedirector.GetRedirector(context);
				dataSourceId = redirector.Redirect((Guid)info.GetValue("DataSourceId", typeof(Guid)));
				sqlQuery = info.GetString("SqlQuery");
			}

			public Guid DataSourceId {
				get { return dataSourceId; }
			}

			public string SqlQuery {
				get { return sqlQuery; }
			}

			public void GetObjectData(SerializationInfo info, StreamingContext context) {
				info.AddValue("DataSourceId", dataSourceId);
				info.AddValue("SqlQuery", sqlQuery);
			}

			public void AddLibraryDependencies(HashSet<Guid> dependencies) {
				dependencies.Add(dataSourceId);
			}
		}

		private readonly bool cacheable;
		private readonly int cacheTimeout;
		private readonly List<ValidationQuery> cacheValidationQueries;

		public InformationLinkCacheSettings(bool cacheable, int cacheTimeout, IEnumerable<ValidationQuery> cacheValidationQueries) {
			this.cacheable = cacheable;
			this.cacheTimeout = cacheTimeout;
			// A null sequence becomes an empty list, so AddLibraryDependencies and GetObjectData
			// can iterate without a null check.
			this.cacheValidationQueries = cacheValidationQueries != null ? new List<ValidationQuery>(cacheValidationQueries) : new List<ValidationQuery>();
		}

		private InformationLinkCacheSettings(SerializationInfo info, StreamingContext context) {
			cacheable = info.GetBoolean("Cacheable");
			cacheTimeout = info.GetInt32("CacheTimeout");
			// These key names must match the ones written in GetObjectData.
			cacheValidationQueries = (List<ValidationQuery>)info.GetValue("CacheValidationQueries", typeof(List<ValidationQuery>));
		}

		public bool Cacheable {
			get { return cacheable; }
		}

		public int CacheTimeout {
			get { return cacheTimeout; }
		}

		/// <summary>
		/// Returns the live list, so callers can change its contents even though the field is
		/// readonly.
		/// </summary>
		public List<ValidationQuery> CacheValidationQueries {
			get { return cacheValidationQueries; }
		}

		public void AddLibraryDependencies(HashSet<Guid> dependencies) {
			foreach (ValidationQuery query in cacheValidationQueries) {
				query.AddLibraryDependencies(dependencies);
			}
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context) {
			info.AddValue("Cacheable", cacheable);
			info.AddValue("CacheTimeout", cacheTimeout);
			// Writes a copy of the list rather than the field itself.
			info.AddValue("CacheValidationQueries", new List<ValidationQuery>(cacheValidationQueries));
		}
	}
}
