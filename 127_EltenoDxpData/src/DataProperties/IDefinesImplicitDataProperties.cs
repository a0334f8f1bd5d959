using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataProperties
{
    /// <summary>
    /// Properties are defined implicitly, simply by being used, and are kept in the order they were
    /// defined.
    /// </summary>
    internal interface IDefinesImplicitDataProperties
    {
        /// <summary>
        /// Retrieve a sequence of defined property names till this instance, in the order or definition
        /// </summary>
        IEnumerable<string> GetPropertyNames();
        /// <summary>
        /// Retrieve a sequence of defined properties till this instance, in the order or definition
        /// </summary>
        IEnumerable<ImplicitlyDefinedDataProperty> GetProperties();

        /// <summary>
        /// Retrieve a property by it's name. This never returns null - instead a default property is returned. This can only be removed
        /// by calling RemoveProperty.
        /// </summary>
        ImplicitlyDefinedDataProperty GetProperty(string propertyName);

        /// <summary>
        /// Gets a trigger object, that can be used for IInvalidatingNode and similar classes
        /// </summary>
        Trigger GetTrigger(string propertyName);
    }
}
