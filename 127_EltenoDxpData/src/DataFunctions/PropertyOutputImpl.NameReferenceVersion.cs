/*
 * Stores a data function's property output target as a single undoable PropertyReference kept
 * under the NameReference property name. The constructor validates the name and container and
 * builds that reference, and the deserialization constructor reads it back. The name, class and
 * reference getters all read from it, and setting the name builds a new reference on the same
 * container.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

using log4net;

using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.NameMappers;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataFunctions
{
    /// <summary>
    /// Represents <see cref="PropertyOutput"/>.
    /// </summary>
    [Serializable]
    [PersistenceVersion(6, 0)]
    internal sealed partial class PropertyOutputImpl : DataFunctionOutputImpl
    {
        #region Construction

        /// <summary>
        /// Passes null transformations and no input parameter to adapt selections from.
        /// </summary>
        internal PropertyOutputImpl(string propertyName, DataPropertyContainer propertyContainer)
            : this(propertyName, propertyContainer, null, null)
        {
        }

        internal PropertyOutputImpl(string propertyName, DataPropertyContainer propertyContainer,
            IEnumerable<DataTransformation> transformations, InputParameter inputParameterToAdaptSelectionsFrom)
            : base(transformations, inputParameterToAdaptSelectionsFrom)
        {
            Robustness.ValidateArgumentNotNull("propertyContainer", propertyContainer);
            Robustness.ValidateArgumentNotNullOrEmptyString("propertyName", propertyName);

            // Name and container are kept together in one reference, so later reads of
            // PropertyName and PropertyClass depend on this single value.
            CreateProperty(PropertyNames.NameReference, out nameReference, new PropertyReference(propertyName, propertyContainer));
        }

        [SuppressMessage("Microsoft.Design", "CA1032:ImplementStandardExceptionConstructors",
            Justification = "Wrong version of install mismatch will result in unhandled exceptions if we can't add this constructor.")]
        private PropertyOutputImpl(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeProperty(info, context, PropertyNames.NameReference, out nameReference);
        }

        #endregion

        /// <returns>The name of the property used to as input for the data function.</returns>
        public string PropertyName
        {
            get
            {
                // Yields null rather than throwing when no reference is stored.
                if (nameReference.Value == null)
                {
                    return null;
                }
                return nameReference.Value.PropertyName;
            }
            set
            {
                // Builds a new reference that keeps the current container and swaps only the name;
                // this reads the existing reference's Container.
                nameReference.Value = new PropertyReference(value, nameReference.Value.Container);
            }
        }

        /// <returns>The <see cref="DataPropertyClass"/> of the property used to as input for the data function.</returns>
        public DataPropertyClass PropertyClass
        {
            get
            {
                // The class comes from the container rather than from the property itself, so it
                // is available even before the property exists.
                return nameReference.Value.Container.PropertyClass;
            }
        }

        internal PropertyReference PropertyReference
        {
            get
            {
                return nameReference.Value;
            }
        }
    }
}
