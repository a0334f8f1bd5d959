/*
 * A typed list of BoxPlotReferencePoint nodes that adds no behavior of its own and leaves list
 * handling and serialization to DocumentNodeListBase.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
    /// Represents a collection of <see cref="BoxPlotReferencePoint"/> objects
    /// </summary>
    /// <seealso cref="BoxPlotReferencePoint"/>
    [Serializable]
    [ApiVersion("2.0")]
    [PersistenceVersion(2, 10)]
    public sealed class BoxPlotReferencePointCollection : DocumentNodeListBase<BoxPlotReferencePoint>
    {
        /// <summary>
        /// Internal, so only code in this assembly can create a collection.
        /// </summary>
        internal BoxPlotReferencePointCollection()
        {
        }

        /// <summary>
        /// Deserialization constructor; it defers entirely to the base class.
        /// </summary>
        private BoxPlotReferencePointCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        
        /// <summary>
        /// The property names for the BoxPlotReferencePointCollection class.
        /// </summary>
        [ApiVersion("2.0")]
        public new abstract class PropertyNames : DocumentNodeListBase<BoxPlotReferencePoint>.PropertyNames
        {
        }
    }
}
