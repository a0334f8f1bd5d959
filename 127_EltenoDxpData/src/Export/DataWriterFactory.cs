using System;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Export {
	/// <summary>
	/// A data writer factory base class used to create factories of a specific type.
	/// </summary>
	/// <typeparam name="T">The type to create compatible factories for</typeparam>
	[ApiVersion("2.0")]
	public abstract class DataWriterFactory<T> : DataWriterFactory where T : DataWriter {

		/// <summary>
		/// Create a data writer
		/// </summary>
		/// <returns>T</returns>
		[Protected]
		internal abstract T CreateCore();

		/// <summary>
		/// typeof(T) is passed as the writer type, so DataWriterType always matches the type
		/// CreateCore returns.
		/// </summary>
		internal DataWriterFactory(TypeIdentifier typeId, SupportedFileExtension supportedFileExtension, params ILicensedFeature[] requiredLicenses)
			: base(typeId, typeof(T), supportedFileExtension, requiredLicenses) {
		}

		/// <summary>
		/// serviceProvider is ignored, so writers built through this class receive no services.
		/// </summary>
		internal override DataWriter Create(IServiceProvider serviceProvider) {
			return CreateCore();
		}
	}

	/// <summary>
	/// A data writer factory base class
	/// </summary>
	[ApiVersion("2.0")]
	public abstract class DataWriterFactory {
		/// <summary>
		/// typeId, dataWriterType and supportedFileExtension are validated non-null in the
		/// constructor and never change afterwards.
		/// </summary>
		private readonly TypeIdentifier typeId;
		private readonly Type dataWriterType;
		private readonly ILicensedFeature[] requiredLicenses;
		private readonly SupportedFileExtension supportedFileExtension;

		internal abstract DataWriter Create(IServiceProvider serviceProvider);

		/// <summary>
		/// requiredLicenses may contain null entries but must not itself be null, because
		/// IsLicensed hands it to Array.TrueForAll. Passing no licences gives an empty array.
		/// </summary>
		[Protected]
		internal DataWriterFactory(TypeIdentifier typeId, Type dataWriterType, SupportedFileExtension supportedFileExtension, params ILicensedFeature[] requiredLicenses) {
			Robustness.ValidateArgumentNotNull("typeId", typeId);
			Robustness.ValidateArgumentNotNull("dataWriterType", dataWriterType);
			Robustness.ValidateArgumentNotNull("supportedFileExtension", supportedFileExtension);

			this.typeId = typeId;
			this.dataWriterType = dataWriterType;
			this.requiredLicenses = requiredLicenses;
			this.supportedFileExtension = supportedFileExtension;
		}

		internal bool IsLicensed(LicenseManager licenseManager) {
			// Every listed feature must be enabled, and null entries are skipped. With an empty
			// list the factory is always licensed. For example, { ExportData, null } checks only
			// ExportData. licenseManager is only dereferenced when a non-null feature is listed.
			return Array.TrueForAll(requiredLicenses, licensedFunction => (licensedFunction == null) || licenseManager.IsEnabled(licensedFunction));
		}

		/// <summary>
		/// Virtual so a factory can stay creatable while being left out of the save-dialog filter
		/// string.
		/// </summary>
		internal virtual bool IsUiVisible() {
			return true;
		}

		internal TypeIdentifier TypeId { get { return typeId; } }

		internal Type DataWriterType { get { return dataWriterType; } }

		/// <summary>
		/// Display name and description come from TypeId. The xls and xlsx identifiers share both,
		/// so only the id and the file extension tell them apart.
		/// </summary>
		internal string DisplayName { get { return TypeId.DisplayName; } }

		internal string Description { get { return TypeId.Description; } }

		internal SupportedFileExtension SupportedFileExtension { get { return supportedFileExtension; } }
	}

	/// <summary>
	/// A collection of data writer factories for the current runtime.
	/// </summary>
	[ApiVersion("2.0")]
	public class DataWriterTypeIdentifiers : TypeIdentifiers {
		/// <summary>
		/// Not meant to be instantiated from outside; the class only holds static identifiers.
		/// </summary>
		internal DataWriterTypeIdentifiers() {
		}

		/// <summary>
		/// Data writer implemented for the STDF tabular format.
		/// </summary>
		[ApiVersion("2.0")]
		public static readonly TypeIdentifier StdfDataWriter = TypeIdentifiers.CreateEltenoTypeIdentifier(
			"Elteno.StdfDataWriter",
				"STDF data writer",
				"Data writer for writing data to the STDF format, current version."
			);

		/// <summary>
		/// Data writer implemented for the STDF tabular format version 1.0 only.
		/// </summary>
		[ApiVersion("3.1.0")]
		public static readonly TypeIdentifier StdfOneDataWriter = TypeIdentifiers.CreateEltenoTypeIdentifier(
			"Elteno.StdfOneDataWriter",
			"STDF 1.0 data writer",
			"Data writer for writing data to the STDF format, version 1.0."
		);

		/// <summary>
		/// Data writer implemented for the spreadsheet tabular format.
		/// </summary>
		[ApiVersion("2.0")]
		public static readonly TypeIdentifier SpreadsheetDataWriter = TypeIdentifiers.CreateEltenoTypeIdentifier(
			"Elteno.SpreadsheetDataWriter",
				"Spreadsheet data writer",
				"Data writer for writing data to spreadsheet format."
			);

		/// <summary>
		/// Data writer implemented for the Excel tabular format.
		/// </summary>
		[ApiVersion("2.1.0")]
		public static readonly TypeIdentifier ExcelXlsDataWriter = TypeIdentifiers.CreateEltenoTypeIdentifier("Elteno.ExcelXlsDataWriter", "Excel data writer", "Data writer for writing data as Excel workbooks.");

		/// <summary>
		/// Data writer implemented for the Excel tabular format.
		/// </summary>
		[ApiVersion("2.1.0")]
		public static readonly TypeIdentifier ExcelXlsxDataWriter = TypeIdentifiers.CreateEltenoTypeIdentifier("Elteno.ExcelXlsxDataWriter", "Excel data writer", "Data writer for writing data as Excel workbooks.");

		/// <summary>
		/// Data writer implemented for the Sbdf tabular format.
		/// </summary>
		[ApiVersion("3.1.0")]
		public static readonly TypeIdentifier SbdfDataWriter = TypeIdentifiers.CreateEltenoTypeIdentifier(
			"Elteno.SbdfDataWriter",
				"Sbdf data writer",
				"Data writer for writing data to the Sbdf format."
			);

		/// <summary>
		/// Data writer implemented for the spreadsheet tabular format.
		/// </summary>
		[ApiVersion("3.2.0")]
		public static readonly TypeIdentifier SpreadsheetUtf8DataWriter = TypeIdentifiers.CreateEltenoTypeIdentifier(
			"Elteno.SpreadsheetUtf8DataWriter",
				"Spreadsheet UTF 8 data writer",
				"Data writer for writing data to spreadsheet format with UTF8 encoding."
			);

		/// <summary>
		/// Data writer for the spreadsheet csv tabular format (using Comma as list separator).
		/// </summary>
		[ApiVersion("10.2.0")]
		public static readonly TypeIdentifier SpreadsheetDataCsvWriter = TypeIdentifiers.CreateEltenoTypeIdentifier(
			"Elteno.SpreadsheetDataCsvWriter",
				"Spreadsheet CSV data writer",
				"Data writer for writing data to spreadsheet csv format."
			);

		/// <summary>
		/// Data writer for the spreadsheet csv tabular format (using Comma as list separator) with UTF8 encoding.
		/// </summary>
		[ApiVersion("10.2.0")]
		public static readonly TypeIdentifier SpreadsheetDataCsvUtf8Writer = TypeIdentifiers.CreateEltenoTypeIdentifier(
			"Elteno.SpreadsheetDataCsvUtf8Writer",
				"Spreadsheet CSV UTF8 data writer",
				"Data writer for writing data to spreadsheet csv format with UTF8 encoding."
			);

		/// <summary>
		/// Data writer for the spreadsheet csv tabular format (using Semicolon as list separator).
		/// </summary>
		[ApiVersion("10.2.0")]
		public static readonly TypeIdentifier SpreadsheetDataSemicolonWriter = TypeIdentifiers.CreateEltenoTypeIdentifier(
			"Elteno.SpreadsheetDataSemicolonWriter",
				"Spreadsheet semicolon data writer",
				"Data writer for writing data to spreadsheet semicolon format."
			);

		/// <summary>
		/// Data writer for the spreadsheet csv tabular format (using Semicolon as list separator) with UTF8 encoding.
		/// </summary>
		[ApiVersion("10.2.0")]
		public static readonly TypeIdentifier SpreadsheetDataSemicolonUtf8Writer = TypeIdentifiers.CreateEltenoTypeIdentifier(
			"Elteno.SpreadsheetDataSemicolonUtf8Writer",
				"Spreadsheet Semicolon UTF8 data writer",
				"Data writer for writing data to spreadsheet semicolon format with UTF8 encoding."
			);
	}
}
