/*
 * Error-severity geocoding issue whose description is the fixed localized text reporting that no
 * geocoding tables were specified.
 */
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Geocoding
{
	internal class NoGeocodingTablesGeocodingIssue : GeocodingIssue
	{
		public NoGeocodingTablesGeocodingIssue() : base(SeverityRank.Error)
		{
		}

		public override string Description => Resources.WebMapChart_GeocodingBuildIssue_NoGeocodingTablesSpecified;
	}
}
