/*
 * Reads data properties by name, with each query in two forms: one without a registry and one that
 * takes an IDataPropertyRegistry to resolve against.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.DataProperties
{
    internal interface IDataPropertiesAccessor
    {
        IEnumerable<string> PropertyNames { get; }
        /// <summary>
        /// Returns object, so callers cast the result to the property's type.
        /// </summary>
        object GetProperty(string name);
        bool PropertyExists(string name);
        bool HasPropertyValue(string name);

        IEnumerable<string> GetPropertyNames(IDataPropertyRegistry propertyRegistry);
        object GetProperty(IDataPropertyRegistry propertyRegistry, string name);
        bool PropertyExists(IDataPropertyRegistry propertyRegistry, string name);
        bool HasPropertyValue(IDataPropertyRegistry propertyRegistry, string name);
    }
}
