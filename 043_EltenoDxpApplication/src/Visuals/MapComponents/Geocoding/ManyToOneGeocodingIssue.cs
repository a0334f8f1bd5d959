/*
 * Warning-severity geocoding issue with a fixed localized many-to-one description and no state of
 * its own.
 */
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Geocoding
{
	internal class ManyToOneGeocodingIssue : GeocodingIssue
	{
		public ManyToOneGeocodingIssue() : base(SeverityRank.Warning)
		{
		}

		public override string Description => Resources.GeocodingIssue_ManyToOne_Description;
	}
}
