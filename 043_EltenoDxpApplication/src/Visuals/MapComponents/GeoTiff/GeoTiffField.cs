/*
 * Immutable pair of a GeoTIFF field type name and its string values; the values list is kept as
 * passed, not copied.
 */
namespace Elteno.Dxp.Application.Visuals.MapComponents.GeoTiff
{
	using System.Collections.Generic;

	/// <summary>
	/// GeoTIFF Field
	/// </summary>
	internal class GeoTiffField
	{
		public GeoTiffField(string type, List<string> values)
		{
			this.Type = type;
			this.Values = values;
		}

		#region Properties
		public string Type { get; }
		public List<string> Values { get; }
		#endregion
	}
}
