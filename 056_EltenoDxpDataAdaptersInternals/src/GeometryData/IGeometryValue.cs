using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Adapters.Internals.GeometryData
{
    /// <summary>
    /// Base class for geometry values. This class holds both a geometry type and a value in the form of a <see cref="IReadOnlyDictionary{String,Object}"/>. When converting to string form we
    /// get a GeoJSON. This interface is covariant in its value.
    /// </summary>
    /// <typeparam name="T">The type of object contained in this instance. Always <see cref="IReadOnlyDictionary{String,Object}"/> in practice but provided to be able to keep sample/serialization code.</typeparam>
    internal interface IGeometryValue<out T>
    {
        /// <summary>
        /// Gets the geometry type associated with this value.
        /// </summary>
        GeometryType GeometryType { get; }

        /// <summary>
        /// Gets the metadata. In GeoJSON, this maps to the Properties property.
        /// </summary>
        /// <remarks>A geometry is always associated witha metadata, if no data is available the connector should return an empty dictionary instead.</remarks>
        IReadOnlyDictionary<string, object> Metadata { get; }

        /// <summary>
        /// Gets the geometry value.
        /// </summary>
        /// <remarks>A geometry is always associated witha geometry, if no data is available the connector should return an empty dictionary instead.</remarks>
        T Value { get; }
    }
}
