using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Specifies the mapping between layers and geographic markers.
	/// </summary>
	/// <example>
	/// The following example shows how to position of a <see cref="MarkerLayer"/> by its identifiers:
	/// <code region="Elteno.Dxp.Application.Visuals.Maps" lang="CS" title="Positioning a marker layer by its identifiers">
	/// <![CDATA[
    /// MapChart mapChart = MapChart.Create(doc);
    /// MarkerLayer identifierPositionedLayer = MarkerLayer.Create(doc);
    /// // the data has a column that matches the identifiers of
    /// // the FeaturesLayer named "Countries"
    /// identifierPositionedLayer.SetSpatialReferenceColumn(
    /// 	doc.Data.Tables[0].Columns.Events.WaitForColumn("continent"),
    /// 	mapChart.Layers["Countries"]);
    ///
    /// mapChart.Layers.Add(identifierPositionedLayer);
    /// ]]></code>
	/// </example>
	/// <example>
	/// Alternatively, the following example shows how to position a <see cref="MarkerLayer"/> by longitude and latitude.
	/// <code region="Elteno.Dxp.Application.Visuals.Maps" lang="CS" title="Positioning a marker layer by longitude and latitude">
	/// <![CDATA[
    /// MapChart mapChart = MapChart.Create(doc);
    /// MarkerLayer coordinatePositionedLayer = MarkerLayer.Create(doc);
    /// // We need to set the "position axis" of the marker layer,
    /// // i.e. where the latitude and longitude information is found.
    /// coordinatePositionedLayer.SetCoordinates(
    /// 	doc.Data.Tables[0].Columns.Events.WaitForColumn("lon"),
    /// 	doc.Data.Tables[0].Columns.Events.WaitForColumn("lat"));
    /// 
    /// mapChart.Layers.Add(coordinatePositionedLayer);
    /// ]]></code>
	/// </example>
	[ApiVersion("2.0")]
	[PersistenceVersion(2, 0)]
	public enum PositioningMethod
	{
		/// <summary>
		/// The layer is positioned by longitude and latitude.
		/// </summary>
		[ApiVersion("2.0")]
		LongitudeLatitude,
		/// <summary>
		/// The layer is positioned by referring to a shape layer component name.
		/// </summary>
		[ApiVersion("2.0")]
		Identifier
	}
}
