/*
 * Adds the Snowflake adapter to the ODBC add-in's registrations. It builds the adapter's metadata
 * and registers a SnowflakeAdapterFactory made from that metadata's id, name and driver name.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data.Adapters.Odbc;

namespace Elteno.Dxp.Data.Adapters.Snowflake
{
    /// <summary>
    /// Class that registers the Snowflake Adapter.
    /// </summary>
    internal class SnowflakeAdapterAddIn : OdbcAddIn
    {
        #region Override methods
        /// <summary>
        /// Registers the Snowflake Adapter when the process is 64-bit.
        /// </summary>
        /// <param name="registrar">The DataAdapter registrar.</param>
        protected override void RegisterDataAdapters(DataAdapterRegistrar registrar)
        {
            // The base ODBC registrations run first and are kept even when the Snowflake adapter
            // is skipped.
            base.RegisterDataAdapters(registrar);

            // A pointer size of 8 bytes means a 64-bit process; in a 32-bit process only the base
            // registrations remain.
            if (System.IntPtr.Size != 8)
            {
                return;
            }

            var metadataCollection = new List<AdapterMetadata>();
            var snowflakeAdapter = new AdapterMetadata.Builder
            {
                DataAdapterTypeIdentifier = "Elteno.SnowflakeAdapter",
                AdapterName = Properties.Resources.AdapterName,
                LicenseId = "SnowflakeConnector",
                DriverName = "SnowflakeDSIIDriver"
            };

            metadataCollection.Add(snowflakeAdapter.Build());

            foreach (var adapterMetadata in metadataCollection)
            {
                // Each factory is registered together with the licensed function taken from its
                // metadata.
                registrar.Register(
                    new SnowflakeAdapterFactory(adapterMetadata.Id, adapterMetadata.AdapterName, adapterMetadata.DriverName),
                    new[] { adapterMetadata.LicensedFunction });
            }
        }
        #endregion
    }
}
