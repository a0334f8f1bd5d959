using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.DataProperties
{
    /// <summary>
    /// Properties are keyed by class and name together, so the same name can exist in several
    /// classes.
    /// </summary>
    internal interface IDataPropertyRegistry
    {
        bool ContainsProperty(DataPropertyClass propertyClass, string propertyName);
        /// <summary>
        /// Throws on a missing property, unlike TryGetProperty; use ContainsProperty or
        /// TryGetProperty when the name may be unknown.
        /// </summary>
        IDataProperty GetProperty(DataPropertyClass propertyClass, string propertyName);
        bool TryGetProperty(DataPropertyClass propertyClass, string propertyName, out IDataProperty property);
        /// <summary>
        /// Only the standard properties, which cannot be redefined or deleted.
        /// </summary>
        IDataPropertyContainer GetStandardProperties();
        /// <summary>
        /// Lists only the properties registered for the given class.
        /// </summary>
        IEnumerable<IDataProperty> GetProperties(DataPropertyClass propertyClass);

        /// <summary>
        /// Creates a snapshot of the current state of the registry. The state of the snapshot
        /// will not change even if the original registry changes due to registration of additional
        /// properties.
        /// </summary>
        IDataPropertyRegistry CreateSnapshotSafe();

        /// <summary>
        /// Returns all properties for the provided class filtered by the provided predicate function.
        /// </summary>
        /// <param name="propertyClass">The property class containing the properties.</param>
        /// <param name="propertyNames">The names of properties to filter</param>
        /// <param name="predicate">The predicate to filter on</param>
        /// <returns>A collection of property names</returns>
        IEnumerable<string> FilterProperties(DataPropertyClass propertyClass, IEnumerable<string> propertyNames, Predicate<IDataProperty> predicate);
    }
}
