/*
 * Error-severity geocoding issue that holds a data table through a DocumentNodeHandle and reports
 * it with a localized description containing the table's name.
 */
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Geocoding
{
	internal class InvalidGeocodingTableGeocodingIssue : GeocodingIssue
	{
		readonly DocumentNodeHandle<DataTable> geocodingTable;

		public InvalidGeocodingTableGeocodingIssue(DataTable geocodingTable) : base(SeverityRank.Error)
		{
			this.geocodingTable = new DocumentNodeHandle<DataTable>(geocodingTable);
		}

		public override string Description
		{
			get
			{
				var communicationString = Resources.GeocodingIssue_InvalidGeocodingTable_Description;

				// If the handle yields no table, the name placeholder is filled with an empty
				// string so that formatting still succeeds.
				if (InvalidTable != null)
				{
					return Localization.Format(communicationString, InvalidTable.Name);
				}

				return Localization.Format(communicationString, string.Empty);
			}
		}

		public DataTable InvalidTable => geocodingTable.Node;
	}
}
