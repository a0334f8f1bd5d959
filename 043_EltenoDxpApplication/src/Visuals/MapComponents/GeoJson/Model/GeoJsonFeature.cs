/*
 * Holds one GeoJSON Feature: a geometry read through the geometry converter, a properties
 * dictionary and an optional id.
 */
using System.Collections.Generic;

using Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Types;
using Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Interfaces;
using Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Converters;

using Newtonsoft.Json;

namespace Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Model
{
    internal class GeoJsonFeature : GeoJsonObject
    {
        public override GeoJsonType Type => GeoJsonType.Feature;

        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        public string Id { get; }

        /// <summary>
        /// AllowNull means the geometry member must be present but may be null, in which case the
        /// converter returns null.
        /// </summary>
        [JsonProperty("geometry", Required = Required.AllowNull)]
        [JsonConverter(typeof(GeoJsonConverter))]
        public IGeoJsonGeometryObject<object> Geometry { get; }

        [JsonProperty("properties")]
        public Dictionary<string, object> Properties { get; }

        /// <summary>
        /// Newtonsoft binds JSON members to these parameters by name, which is the only way to fill
        /// these get-only properties.
        /// </summary>
        [JsonConstructor]
        public GeoJsonFeature(IGeoJsonGeometryObject<object> geometry
            , Dictionary<string, object> properties
            , string id = null)
        {
            Geometry = geometry;
            Properties = properties;
            Id = id;
        }
        
    }
}
