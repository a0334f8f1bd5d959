/*
 * Holds the registered data writer factories and looks them up by type identifier and license.
 * Register needs modification to be allowed, and every lookup needs reading to be allowed. A
 * factory is usable only when each of its required licenses is null or enabled in the given
 * license manager. CreateDataWriter returns null when no licensed factory matches.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Export {
	internal class GlobalDataWriterRegistry : ReadOnlyService {
		readonly List<DataWriterFactory> dataWriterFactories;

		[DoNotUseOutsideAssembly]
		internal GlobalDataWriterRegistry() {
			dataWriterFactories = new List<DataWriterFactory>();
		}

		[DoNotUseOutsideAssembly]
		internal DataWriter CreateDataWriter(TypeIdentifier typeId, LicenseManager licenseManager, IServiceProvider serviceProvider) {
			Robustness.ValidateArgumentNotNull("typeId", typeId);

			DataWriterFactory factory = GetDataWriterFactory(typeId, licenseManager);
			return factory == null ? null : factory.Create(serviceProvider);
		}

		[DoNotUseOutsideAssembly]
		internal DataWriterFactory GetDataWriterFactory(TypeIdentifier typeId, LicenseManager licenseManager) {
			Robustness.ValidateArgumentNotNull("typeId", typeId);

			ValidateReadingAllowed();

			// When several factories share an identifier, the first licensed one in registration
			// order wins; unlicensed ones are skipped.
			return
				dataWriterFactories.Where(
					dataWriterFactory => dataWriterFactory.TypeId.Equals(typeId) && dataWriterFactory.IsLicensed(licenseManager)).
					FirstOrDefault();
		}

		internal void Register(DataWriterFactory dataWriterFactory) {
			Robustness.ValidateArgumentNotNull("dataWriterFactory", dataWriterFactory);

			ValidateModificationAllowed();

			// A factory already in the list, by equality, is not added twice.
			if (!dataWriterFactories.Contains(dataWriterFactory)) {
				dataWriterFactories.Add(dataWriterFactory);
			}
		}

		[DoNotUseOutsideAssembly]
		internal IList<DataWriterFactory> GetLicensedDataWriters(LicenseManager licenseManager) {
			ValidateReadingAllowed();

			// Returns a read-only copy, so later registrations do not change the result.
			return dataWriterFactories.Where(factory => factory.IsLicensed(licenseManager)).ToList().AsReadOnly();
		}

		/// <summary>
		/// Builds a file-dialog filter, skipping factories hidden from the UI. Extensions are
		/// joined with ";" and entries with "|". For example, xls and xlsx factories with
		/// description D give "D (*.xls)|*.xls|D (*.xlsx)|*.xlsx". An empty list gives an empty
		/// string.
		/// </summary>
		internal static string GetSupportedFileExtensionsFilter(IList<DataWriterFactory> dataWriterFactories) {
			var filter = new StringBuilder();
			foreach (DataWriterFactory dataWriterFactory in dataWriterFactories) {
				if (!dataWriterFactory.IsUiVisible())
					continue;

				var extensions = dataWriterFactory.SupportedFileExtension;
				var extensionList = new StringBuilder();

				foreach (string extension in extensions.GetExtensions()) {
					if (extensionList.Length > 0)
						extensionList.Append(";");

					extensionList.AppendFormat("*.{0}", extension);
				}

				if (filter.Length > 0)
					filter.Append("|");

				filter.AppendFormat("{0} ({1})|{1}", extensions.Description, extensionList);
			}

			return filter.ToString();
		}
	}
}
