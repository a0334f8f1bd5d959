/*
 * Error-severity geocoding issue with a fixed localized no-data-table description and no state of
 * its own.
 */
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Geocoding
{
	internal class NoDataTableGeocodingIssue : GeocodingIssue
	{
		public NoDataTableGeocodingIssue() : base(SeverityRank.Error)
		{
		}

		public override string Description => Resources.GeocodingIssue_NoDataTable_Description;
	}
}
