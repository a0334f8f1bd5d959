/*
 * Holds an immutable snapshot of a geocoding setup: whether it is valid, whether geocoding is
 * configured, which data table it uses and the issues found. The table is held through a document
 * node handle and read back through UsedGeocodingTable. WithIssues returns a new instance with the
 * extra issues appended and leaves this one unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Visuals.MapComponents.Geocoding;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.MapComponents
{
	/// <summary>
	/// Validates and stores the configuration for geocoding required to geolocate features in the
	/// map data
	/// </summary>
	[Immutable]
	internal class GeocodingConfiguration
	{
		/// <summary>
		/// Shared instance for the failed case: both flags are false, the table is null and the
		/// issue list is empty.
		/// </summary>
		public static readonly GeocodingConfiguration Invalid = new GeocodingConfiguration(false, false, (DataTable)null, new GeocodingIssue[0]);
		private readonly bool isValid;
		private readonly bool isConfiguredForGeocoding;
		private readonly DocumentNodeHandle<DataTable> usedGeocodingTable;
		private readonly List<GeocodingIssue> issues;

		public GeocodingConfiguration(bool isValid, bool isConfiguredGeocoding, DataTable usedGeocodingTable, IEnumerable<GeocodingIssue> issues) : this(isValid, isConfiguredGeocoding, new DocumentNodeHandle<DataTable>(usedGeocodingTable), issues) { }

		private GeocodingConfiguration(bool isValid, bool isConfiguredGeocoding, DocumentNodeHandle<DataTable> usedGeocodingTable, IEnumerable<GeocodingIssue> issues)
		{
			this.isValid = isValid;
			isConfiguredForGeocoding = isConfiguredGeocoding;
			this.usedGeocodingTable = usedGeocodingTable;
			// Copies the sequence into a new list, so later changes to the caller's collection do
			// not reach this instance.
			this.issues = new List<GeocodingIssue>(issues);
		}

		public bool IsValid { get { return isValid; } }
		public bool IsConfiguredForGeocoding { get { return isConfiguredForGeocoding; } }

		public DataTable UsedGeocodingTable
		{
			get { return usedGeocodingTable.Node; }
		}

		public IEnumerable<GeocodingIssue> Issues
		{
			get { return issues; }
		}

		public GeocodingConfiguration WithIssues(IEnumerable<GeocodingIssue> newIssues)
		{
			// Concat is lazy, but the private constructor materialises it into a new list, so the
			// result is fixed at this call and the handle is reused as is.
			return new GeocodingConfiguration(isValid, isConfiguredForGeocoding, usedGeocodingTable, issues.Concat(newIssues));
		}
	}
}
