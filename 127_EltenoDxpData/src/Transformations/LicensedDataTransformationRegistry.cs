/*
 * Exposes the globally registered data transformations, filtered through the license manager
 * passed in at construction.
 */
using System.Collections.Generic;

using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Transformations
{
    internal class LicensedDataTransformationRegistry
    {
        private readonly GlobalDataTransformationRegistry dataTransformationRegistry;
        private readonly LicenseManager licenseManager;

        public LicensedDataTransformationRegistry(GlobalDataTransformationRegistry dataTransformationRegistry, LicenseManager licenseManager)
        {
            this.dataTransformationRegistry = dataTransformationRegistry;
            this.licenseManager = licenseManager;
        }

        /// <summary>
        /// Calls the global registry on every read instead of caching the filtered list.
        /// </summary>
        public IEnumerable<DataTransformationFactory> DataTransformations => dataTransformationRegistry.GetLicensedDataTransformations(licenseManager);
    }
}
