/*
 * Reports an Error-severity geocoding problem with a fixed, localized description and no further
 * data attached.
 */
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Geocoding
{
	internal class ExternalTableGeocodingIssue : GeocodingIssue
	{
		public ExternalTableGeocodingIssue() : base(SeverityRank.Error)
		{
		}

		public override string Description
			=> Resources.GeocodingIssue_ExternalTable_Description;
	}
}
