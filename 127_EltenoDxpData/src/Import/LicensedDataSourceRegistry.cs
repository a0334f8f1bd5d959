using Elteno.Dxp.Data.Access;
using System.Collections.Generic;
using Elteno.Dxp.Framework.License;


namespace Elteno.Dxp.Data.Import
{
    /// <summary>
    /// A data source registry.
    /// </summary>
    internal class LicensedDataSourceRegistry
	{
        /// <summary>
        /// Only the license filter is added here; the registry itself does the lookup.
        /// </summary>
        private readonly GlobalDataSourceRegistry dataSourceRegistry;
        private readonly LicenseManager licenseManager;


        /// <remarks>
        /// The internal instance can be accessed via <see cref="DataManager.LicensedDataSourceRegistry"/>.
        /// </remarks>
        public LicensedDataSourceRegistry(GlobalDataSourceRegistry dataSourceRegistry, LicenseManager licenseManager)
        {
            this.dataSourceRegistry = dataSourceRegistry;
            this.licenseManager = licenseManager;
        }


        /// <summary>
        /// Gets all the registered data source factories.
        /// </summary>
		public IEnumerable<DataSourceFactory> DataSources
		{
			// Asks the registry on every read with the current license manager, so the result can
			// change if licensing changes. Callers that need a stable list should copy it.
			get { return dataSourceRegistry.GetLicensedDataSources(licenseManager); }
		}
    }
}
