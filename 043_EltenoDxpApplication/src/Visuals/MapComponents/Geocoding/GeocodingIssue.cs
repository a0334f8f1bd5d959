/*
 * Base for geocoding problems: a severity fixed at construction plus a description each concrete
 * issue supplies.
 */
using Elteno.Dxp.Application.Visuals.Components;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Geocoding
{
	internal abstract class GeocodingIssue
	{
		private readonly SeverityRank severity;
		
		protected GeocodingIssue(SeverityRank severity)
		{
			this.severity = severity;
		}

		public abstract string Description { get; }
		
		public SeverityRank Severity => severity;
	}
}
