/*
 * Base of every GeoJSON object model class. Each subclass fixes Type by overriding it, and the
 * optional bounding box is left out of the output when null.
 */
using Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Types;
using Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Model
{
    [JsonObject]
    internal abstract class GeoJsonObject : IGeoJsonObject
    {
        protected GeoJsonObject()
        { }

        [JsonProperty("bbox", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public double[] BoundingBox { get; set; }

        /// <summary>
        /// Written as the enum name, such as "Point", because of StringEnumConverter.
        /// </summary>
        [JsonProperty("type", Required = Required.Always, DefaultValueHandling = DefaultValueHandling.Include)]
        [JsonConverter(typeof(StringEnumConverter))]
        public abstract GeoJsonType Type { get; }
    }
}
