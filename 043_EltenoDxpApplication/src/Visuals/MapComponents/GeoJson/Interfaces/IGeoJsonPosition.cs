namespace Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Interfaces
{
    /// <summary>
    /// Represent a geographical position on a Map. Consists of a longitude and a latitude.
    /// </summary>
    internal interface IGeoJsonPosition
    {
        /// <summary>
        /// Negative values are West.
        /// </summary>
        double Longitude { get; }

        /// <summary>
        /// Negative values are South.
        /// </summary>
        double Latitude { get; }

        /// <summary>
        /// Height above the geoid.
        /// </summary>
        double? Altitude { get; }
    }
}
