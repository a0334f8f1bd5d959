/*
 * An immutable GeoJSON position with an optional altitude.
 */
using Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Interfaces;

namespace Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Model
{
    internal class GeoJsonPosition : IGeoJsonPosition
    {
        public double Longitude { get; }

        public double Latitude { get; }

        public double? Altitude { get; }

        /// <summary>
        /// Latitude comes first here, so a call that passes longitude first would swap the axes.
        /// </summary>
        public GeoJsonPosition(double latitude, double longitude, double? altitude = null)
        {
            Latitude = latitude;
            Longitude = longitude;
            Altitude = altitude;
        }
    }
}
