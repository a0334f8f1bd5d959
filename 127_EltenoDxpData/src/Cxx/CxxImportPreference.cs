/*
 * Holds two import preferences under the Cxx category and Import subcategory, both stored at
 * server scope and set per user group. One switches caching of query results (off by default); the
 * other is the cache size limit (default 20). Each property reads and writes through a
 * PreferenceProperty registered in the constructor.
 */
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Cxx {
	[PersistenceVersion(10, 0)]
	[DoNotUseOutsideAssembly]
	internal sealed class CxxImportPreference : PreferenceBase {
		private readonly PreferenceProperty<bool> cacheQueryResults;
		private readonly PreferenceProperty<int> queryCacheSizeLimit;

		public CxxImportPreference() {
			cacheQueryResults = AddPreference(new PreferenceProperty<bool>("CacheQueryResults", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, false));
			queryCacheSizeLimit = AddPreference(new PreferenceProperty<int>("QueryCacheSizeLimit", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, 20));
		}

		public override string SubCategory {
			get { return "Import"; }
		}

		public override string Category {
			get { return "Cxx"; }
		}

		public bool CacheQueryResults {
			get { return cacheQueryResults.Value; }
			set { cacheQueryResults.Value = value; }
		}

		public int QueryCacheSizeLimit {
			get { return queryCacheSizeLimit.Value; }
			set { queryCacheSizeLimit.Value = value; }
		}
	}
}
