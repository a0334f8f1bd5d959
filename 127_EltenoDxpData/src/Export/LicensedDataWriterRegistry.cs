/*
 * Builds the list of export data writers the current license allows, ordered for display. The
 * global registry does the license filtering whenever `DataWriters` is read, using the stored
 * license manager. `GetOrderDataWriters` then puts the CSV UTF8 writer first and the CSV writer
 * second, and places each UTF8 writer next to a plain twin that sits directly before or after it.
 * `CreateDataWriter` and `GetDataWriterFactory` pass the same license manager to the global
 * registry.
 */
using System;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Data.Export
{
	/// <summary>
	/// Similar to <see cref="GlobalDataWriterRegistry"/>, but limited to <see cref="DataWriterFactory"/> instances that are licensed in the current environment.
	/// </summary>
	internal class LicensedDataWriterRegistry
	{
		/// <summary>
		/// The three dependencies are stored as given and are shared by every call; the service
		/// provider is used only when writer instances are created.
		/// </summary>
		private readonly GlobalDataWriterRegistry dataWriterRegistry;

		private readonly LicenseManager licenseManager;

		private readonly IServiceProvider serviceProvider;

		public LicensedDataWriterRegistry(GlobalDataWriterRegistry dataWriterRegistry, LicenseManager licenseManager, IServiceProvider serviceProvider)
		{
			this.dataWriterRegistry = dataWriterRegistry;
			this.licenseManager = licenseManager;
			this.serviceProvider = serviceProvider;
		}

		/// <summary>
		/// Gets all licensed <see cref="DataWriterFactory"/> instances.
		/// </summary>
		public IEnumerable<DataWriterFactory> DataWriters
		{
			// The license manager is passed on each read, so the sequence is rebuilt every time
			// and is not cached.
			get { return this.dataWriterRegistry.GetLicensedDataWriters(this.licenseManager); }
		}

		/// <summary>
		/// Adjacent formats whose names differ only by "UTF8" are paired, with the UTF8 one placed
		/// first. For example "Excel UTF8" followed by "Excel" gives "ExcelUTF8" and "Excel";
		/// removing "UTF8" makes them equal, so both are added in that order.
		/// </summary>
		public IList<DataWriterFactory> GetOrderDataWriters(bool validateCanWriteFromReader = false)
		{
			
			DataWriterFactory csvFormat = null;
			DataWriterFactory csvUtf8Format = null;
            DataWriterFactory prevUtf8Format = null;

			List<DataWriterFactory> newFormatOrder = new List<DataWriterFactory>();

            // Only formats that are visible in the UI take part; hidden ones are dropped from the
            // result.
            foreach (var format in DataWriters.Where(df => df.IsUiVisible()))
			{
				// Checking this creates a writer instance for each visible format.
				if (validateCanWriteFromReader && !format.Create(this.serviceProvider).CanWriteFromReader)
					continue;

				// If several factories share a CSV type id, the last one seen wins.
				if (DataWriterTypeIdentifiers.SpreadsheetDataCsvWriter.Equals(format.TypeId))
				{
					csvFormat = format;
				}
				else if (DataWriterTypeIdentifiers.SpreadsheetDataCsvUtf8Writer.Equals(format.TypeId))
				{
					csvUtf8Format = format;
				}
				else
				{
                    // A format with no pending partner waits here so it can be compared with the
                    // next one.
                    if (prevUtf8Format == null)
                    {
                        prevUtf8Format = format;
                        continue;
                    }

                    // Spaces are removed so that "UTF 8" style spacing differences do not matter.
                    // The "UTF8" search is case-sensitive, but the final equality check ignores
                    // case.
                    var prev = prevUtf8Format.DisplayName.Replace(" ", string.Empty);
                    var current = format.DisplayName.Replace(" ", string.Empty);

                    if (prev.Contains("UTF8") && prev.Replace("UTF8",string.Empty).Equals(current,StringComparison.OrdinalIgnoreCase))
                    {
                       newFormatOrder.Add(prevUtf8Format);
                       newFormatOrder.Add(format);
                       prevUtf8Format = null;
                       continue;
                    }

                    // This is the mirror case, where the UTF8 variant comes after its plain
                    // partner; the UTF8 one is still added first.
                    if (current.Contains("UTF8") && current.Replace("UTF8", string.Empty).Equals(prev, StringComparison.OrdinalIgnoreCase))
                    {
                        newFormatOrder.Add(format);
                        newFormatOrder.Add(prevUtf8Format);
                        prevUtf8Format = null;
                        continue;
                    }

                    // There is no match, so the pending format is emitted unpaired and the current
                    // one becomes pending. Only neighbouring formats can ever be paired.
                    newFormatOrder.Add(prevUtf8Format);
                    prevUtf8Format = format;
				}
			}
            
            // Flushes a format that was still waiting when the loop ended.
            if (prevUtf8Format!= null) newFormatOrder.Add(prevUtf8Format);

            // CSV is inserted at the front before CSV UTF8, so the final order starts with CSV
            // UTF8, then CSV.
            if (csvFormat != null)
				newFormatOrder.Insert(0, csvFormat);

			if (csvUtf8Format != null)
				newFormatOrder.Insert(0, csvUtf8Format);
			
			return newFormatOrder;
		}

		/// <summary>
		/// Instantiates a <see cref="DataWriter"/> from the registry for the given <paramref name="typeId"/>.
		/// </summary>
		/// <param name="typeId">Unique identifier of the registered data writer.</param>
		public DataWriter CreateDataWriter(TypeIdentifier typeId)
		{
			return this.dataWriterRegistry.CreateDataWriter(typeId, this.licenseManager, this.serviceProvider);
		}

		public DataWriterFactory GetDataWriterFactory(TypeIdentifier typeId)
		{
			return this.dataWriterRegistry.GetDataWriterFactory(typeId, this.licenseManager);
		}
	}
}
