/*
 * Collects data source factories: Register hands file-backed factories to the persistence manager
 * as document file readers and keeps every other factory in a private list, which callers only see
 * as copies, either whole or filtered by license.
 */
using Elteno.Dxp.Data.Access;
using System.Collections.Generic;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Import {
	internal class GlobalDataSourceRegistry : ReadOnlyService {
		private readonly List<DataSourceFactory> dataSourceFactories;

		internal GlobalDataSourceRegistry() {
			this.dataSourceFactories = new List<DataSourceFactory>();
		}

		/// <summary>
		/// Each call builds a new list, so changing what it returns never alters the registry.
		/// </summary>
		internal IList<DataSourceFactory> DataSourceFactories { get { return new List<DataSourceFactory>(this.dataSourceFactories); } }

		internal void Register(DataSourceFactory dataSourceFactory, PersistenceManager persistenceManager) {
			Robustness.ValidateArgumentNotNull("dataSourceFactory", dataSourceFactory);

			ValidateModificationAllowed();
			// File factories are never added to dataSourceFactories, so neither
			// DataSourceFactories nor GetLicensedDataSources will ever return them.
			if (dataSourceFactory is FileDataSourceFactory) {
				persistenceManager.RegisterDocumentFileReader(new FileDataSourceDocumentFileReader((FileDataSourceFactory)dataSourceFactory));
			}
			else {
				this.dataSourceFactories.Add(dataSourceFactory);
			}
		}

		[DoNotUseOutsideAssembly]
		internal IList<DataSourceFactory> GetLicensedDataSources(LicenseManager licenseManager) {
			ValidateReadingAllowed();

			List<DataSourceFactory> result = new List<DataSourceFactory>();
			foreach (DataSourceFactory dataSourceFactory in this.dataSourceFactories) {
				if (dataSourceFactory.IsLicensed(licenseManager)) {
					result.Add(dataSourceFactory);
				}
			}

			// Keeps registration order, and the caller gets a read-only view of a list built for
			// this call.
			return result.AsReadOnly();
		}
	}
}
