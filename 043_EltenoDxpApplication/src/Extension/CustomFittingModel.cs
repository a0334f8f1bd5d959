using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.FittingModels;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Extension
{
    /// <summary>
    /// This class can be used as base class for custom fitting models.
    /// </summary>
    [Serializable]
    [ApiExtendable]
    [ApiVersion("2.1.0")]
    [PersistenceVersion(3, 0)]
    public abstract class CustomFittingModel : FittingModel
    {
        /// <summary>
        /// Properties for extensions.
        /// </summary>
        [ApiVersion("2.1.0")]
        public new abstract class PropertyNames : FittingModel.PropertyNames
        {
            /// <summary>
            /// Constructor.
            /// </summary>
            protected PropertyNames()
            {
            }
        }
        /// <summary>
        /// Constructor.
        /// </summary>
        [ApiVersion("2.1.0")]
        protected CustomFittingModel()
        {
        }

        /// <summary>
        /// Deserialization constructor
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        protected CustomFittingModel(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Add the object state of this object to the info parameter, which must be non-null.
        /// This should be overridden in extension sub-classes to add additional data.
        /// The overriding method must call this base method to add the data provided by this class.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Subclasses must chain to this method. Otherwise the FittingModel state is not
            // written and is lost on save.
            base.GetObjectData(info, context);
        }
    }
}
