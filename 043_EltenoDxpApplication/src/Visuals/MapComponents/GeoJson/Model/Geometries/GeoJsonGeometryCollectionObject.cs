/*
 * Models a GeoJSON GeometryCollection, the one geometry without coordinates. Coordinates simply
 * returns the Geometries list, so the collection fits the shared geometry interface.
 */
using Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Interfaces;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Types;
using Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Converters;

using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Model.Geometries
{
    using Newtonsoft.Json;

    internal class GeoJsonGeometryCollectionObject : GeoJsonObject, IGeoJsonGeometryObject<List<IGeoJsonGeometryObject<object>>>
    {
        public override GeoJsonType Type => GeoJsonType.GeometryCollection;

        public List<IGeoJsonGeometryObject<object>> Coordinates
        {
            get { return Geometries; }
        }

        /// <summary>
        /// The member is required, and each element is read through the array branch of
        /// GeoJsonConverter, so nested collections recurse.
        /// </summary>
        [JsonProperty("geometries", Required = Required.Always)]
        [JsonConverter(typeof(GeoJsonConverter))]
        public List<IGeoJsonGeometryObject<object>> Geometries { get; private set; }
        
        /// <summary>
        /// Newtonsoft binds the geometries member to this parameter when ToObject builds the
        /// collection; null is rejected.
        /// </summary>
        public GeoJsonGeometryCollectionObject(List<IGeoJsonGeometryObject<object>> geometries)
        {
            Geometries = geometries ?? throw new ArgumentNullException(nameof(geometries));
        }
    }
}
