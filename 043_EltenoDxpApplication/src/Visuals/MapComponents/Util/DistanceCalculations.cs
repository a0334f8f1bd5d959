using System;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Util {
    using System;

    using Elteno.Dxp.Internal;

    /// <summary>
    /// A helper class containing functions related to distance calculations
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal static class DistanceCalculations {
        
        /// <summary>
        /// Degrees per radian constant
        /// </summary>
        public const double DegreesPerRadian = 57.29577951308232;

        /// <summary>
        /// Radians per degree constant
        /// </summary>
        public const double RadiansPerDegree = 0.017453292519943295;

        /// <summary>
        /// Miles per kilometer constant
        /// </summary>
        private const double MilesPerKilometer = 0.621371;

        /// <summary>
        /// Equatorial radius in km for the World Geodetic System 1984 (WGS-84)
        /// as defined in https://en.wikipedia.org/wiki/World_Geodetic_System#A_new_World_Geodetic_System:_WGS_84
        /// </summary>
        private const double EquatorialRadiusKm = 6378.137;

        /// <summary>
        /// Polar radius in km for the World Geodetic System 1984 (WGS-84)
        /// as defined in https://en.wikipedia.org/wiki/World_Geodetic_System#A_new_World_Geodetic_System:_WGS_84
        /// </summary>
        private const double PolarRadiusKm = 6356.7523;

        /// <summary>
        /// Returns the value halfway between the two given values.
        /// </summary>
        /// <param name="lola1">First latitude or longitude</param>
        /// <param name="lola2">Second latitude or longitude</param>
        /// <returns>The value halfway between the two given values</returns>
        internal static double CenterOf(double lola1, double lola2) {
            // Plain arithmetic midpoint with no wrap at ±180: CenterOf(170, -170) gives 0, not
            // 180.
            return lola1 + (lola2 - lola1) / 2;
        }
        
        /// <summary>
        /// Returns the horizontal distance in km between the given longitudes at the
        /// given latitude. This is calculated by taking the distance in radians between the longitudes,
        /// and the earth's radius at the latitude in question
        /// </summary>
        /// <param name="fromLongitude">Start longitude in degrees</param>
        /// <param name="toLongitude">End longitude in degrees</param>
        /// <param name="latitude">Latitude in degrees</param>
        /// <returns>The distance in km</returns>
        internal static double HorizontalDistanceInKm(double fromLongitude, double toLongitude, double latitude) {
            // compute the earth's radius at this latitude (since the earth is an oblate sphere)
            double radius = EarthRadiusInKmFromDeg(latitude);

            // compute the angle in radians
            double radians = EarthCentralAngleFromDeg(fromLongitude, toLongitude, latitude);

            // return the distance in km
            return radians * radius;
        }

        /// <summary>
        /// Returns the horizontal distance in miles between the given longitudes at the
        /// given latitude. This is calculated by taking the distance in radians between the longitudes,
        /// and the earth's radius at the latitude in question
        /// </summary>
        /// <param name="fromLongitude">Start longitude in degrees</param>
        /// <param name="toLongitude">End longitude in degrees</param>
        /// <param name="latitude">Latitude in degrees</param>
        /// <returns>The distance in miles</returns>
        internal static double HorizontalDistanceInMiles(double fromLongitude, double toLongitude, double latitude) {
            return HorizontalDistanceInKm(fromLongitude, toLongitude, latitude) * MilesPerKilometer;
        }
        
        /// <summary>
        /// Converts an angle in degrees to radians
        /// </summary>
        /// <param name="degrees">Angle in degrees</param>
        /// <returns>The angle converted to radians</returns>
        internal static double DegreesToRadians(double degrees) {
            return degrees * RadiansPerDegree;
        }

        /// <summary>
        /// Converts an angle in radians to degrees
        /// </summary>
        /// <param name="radians">Angle in radians</param>
        /// <returns>The angle converted to degrees</returns>
        internal static double RadiansToDegrees(double radians) {
            return radians * DegreesPerRadian;
        }
        
        /// <summary>
        /// Calculates the earth radius at the given latitude in degrees
        /// </summary>
        /// <param name="latitudeDeg">Latitude in degrees</param>
        /// <returns>Earth radius in km at latitude</returns>
        private static double EarthRadiusInKmFromDeg(double latitudeDeg) {
            // Dividing by DegreesPerRadian is the same conversion as DegreesToRadians; either form
            // gives the same radians.
            return EarthRadiusInKmFromRad(latitudeDeg / DegreesPerRadian);
        }

        /// <summary>
        /// Calculates the earth radius at the given latitude in radians
        /// </summary>
        /// <param name="latitudeRad">Latitude in radians</param>
        /// <returns>Earth Radius in km at latitude</returns>
        private static double EarthRadiusInKmFromRad(double latitudeRad) {
            return EarthRadius(EquatorialRadiusKm, PolarRadiusKm, latitudeRad);
        }

        /// <summary>
        /// Calculates the earth radius at the given latitude as defined by the equation at
        /// https://en.wikipedia.org/wiki/Earth_radius#Location-dependent_radii
        /// </summary>
        /// <param name="equatorialRadius">The earth's equatorial radius</param>
        /// <param name="polarRadius">The earth's polar radius</param>
        /// <param name="latitudeRad">The latitude</param>
        /// <returns>The earth radius at the given latitude</returns>
        private static double EarthRadius(
            double equatorialRadius,
            double polarRadius,
            double latitudeRad) {
            // Geocentric radius of an ellipse at this latitude. At 0° it reduces to the equatorial
            // radius 6378.137 km and at 90° to the polar radius 6356.7523 km; values in between
            // lie between the two.
            double numerator = Math.Pow(Math.Pow(equatorialRadius, 2) * Math.Cos(latitudeRad), 2) +
                               Math.Pow(Math.Pow(polarRadius, 2) * Math.Sin(latitudeRad), 2);

            // Never zero, since cos and sin cannot both be zero and both radii are positive, so
            // the division is always defined.
            double denominator = Math.Pow(equatorialRadius * Math.Cos(latitudeRad), 2) +
                                 Math.Pow(polarRadius * Math.Sin(latitudeRad), 2);

            return Math.Sqrt(numerator / denominator);
        }
        
        /// <summary>
        /// Gives the angle in radians between the given longitudes at the given latitude with respect to the center of the earth.
        /// </summary>
        /// <param name="lowLongitudeDeg">One of the longitudes</param>
        /// <param name="highLongitudeDeg">Another longitude</param>
        /// <param name="latitudeDeg">The latitude</param>
        /// <returns>The angle in radians</returns>
        private static double EarthCentralAngleFromDeg(
            double lowLongitudeDeg,
            double highLongitudeDeg,
            double latitudeDeg) {
            // Argument order does not matter, since only the absolute longitude difference is used
            // further on.
            var lowLongitudeRad = lowLongitudeDeg / DegreesPerRadian;
            var highLongitudeRad = highLongitudeDeg / DegreesPerRadian;
            var latitudeRad = latitudeDeg / DegreesPerRadian;

            return EarthCentralAngleFromRad(lowLongitudeRad, highLongitudeRad, latitudeRad);
        }

        /// <summary>
        /// Calculates the central angle from two positions specified in lat/long.
        /// </summary>
        /// <param name="lowLongitudeRad">1st longitude in radians</param>
        /// <param name="highLongitudeRad">2nd longitude in radians</param>
        /// <param name="latitudeRad">Latitude in radians</param>
        /// <returns>Distance between the two in radians</returns>
        private static double EarthCentralAngleFromRad(
            double lowLongitudeRad,
            double highLongitudeRad,
            double latitudeRad) {
            // get the absolute difference in longitude in radians
            double deltaLongitudeRad = Math.Abs(highLongitudeRad - lowLongitudeRad);

            // make into a value between 0 and 2 pi
            double deltaLongitudeRadMod2Pi = deltaLongitudeRad % (2 * Math.PI);

            // get the quotient (to be multiplied with our final answer)
            double quotient = (deltaLongitudeRad - deltaLongitudeRadMod2Pi) / (2 * Math.PI);

            // A delta of a whole number of turns is kept rather than folded away: a delta of 2π +
            // 1 rad gives EarthCentralAngle(1 rad) + 2π. Long spans that wrap the globe therefore
            // give proportionally longer distances.
            return Math.Abs(EarthCentralAngle(deltaLongitudeRadMod2Pi, latitudeRad) + quotient * Math.PI * 2);
        }

        /// <summary>
        /// Calculates the earth central angle apporoximation from the haversine formula.
        /// See https://en.wikipedia.org/wiki/Haversine_formula#The_haversine_formula
        /// </summary>
        /// <param name="deltaLongitudeRad">The absolute difference in longitude specified in 0 to 2 pi radians</param>
        /// <param name="latitudeRad">The latitude in radians</param>
        /// <returns>The central angle in radians</returns>
        private static double EarthCentralAngle(double deltaLongitudeRad, double latitudeRad) {
            // With both points on the same latitude the haversine term reduces to
            // cos²(lat)·sin²(Δlon/2). For Δlon = π at the equator a = 1 and the angle is π.
            double a = Math.Pow(Math.Cos(latitudeRad), 2) * Math.Pow(Math.Sin(deltaLongitudeRad / 2), 2);
            // Atan2 of √a and √(1−a) stays in 0..π, so each remainder of less than a full turn
            // contributes at most half a circle.
            return 2 * Math.Atan2(Math.Pow(a, 0.5), Math.Pow(1 - a, 0.5));
        }
    }
}
