/*
 * Models a GeoJSON MultiPolygon as a list of polygons, each a list of rings, and each ring an
 * array of number pairs.
 */
using Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Interfaces;
using Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Types;

using System;
using System.Collections.Generic;

using Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Converters;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Model.Geometries
{
    using Newtonsoft.Json;

    internal class GeoJsonMultiPolygonObject : GeoJsonObject, IGeoJsonGeometryObject<IList<List<Pair<double, double>[]>>>
    {
        public override GeoJsonType Type => GeoJsonType.MultiPolygon;

        /// <summary>
        /// Read by the MultiPolygon converter on direct deserialization; Required.Always makes a
        /// missing member throw.
        /// </summary>
        [JsonProperty("coordinates", Required = Required.Always)]
        [JsonConverter(typeof(GeoJsonMultiPolygonCoordinatesConverter))]
        public IList<List<Pair<double, double>[]>> Coordinates { get; }

        public GeoJsonMultiPolygonObject(IList<List<Pair<double, double>[]>> coordinates)
        {
            // Null is rejected, but an empty list is accepted.
            Coordinates = coordinates ?? throw new ArgumentNullException(nameof(coordinates));
        }
    }
}
