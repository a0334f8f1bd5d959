/*
 * Gives the calculated-value miniature its details-panel entries and exposes its one Value item,
 * found by name through the base class lookup.
 */
using System;
using System.Runtime.Serialization;

using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Miniatures
{
    /// <summary>
    /// Represents the details of a <see cref="CalculatedValueMiniatureVisualization"/>.
    /// </summary>
    [Serializable]
	[PersistenceVersion(9, 0)]
	[ApiVersion("4.0.0")]
    public sealed class CalculatedValueMiniatureVisualizationDetails : MiniatureVisualizationDetails
    {
        #region Construction and Serialization
        
        /// <summary>
        /// Only the owning visualization creates this, and it then adds a detail item for its value
        /// axis.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal CalculatedValueMiniatureVisualizationDetails()
        { 
        }

		/// <summary>
		/// Called during deserialization; this type declares no fields, so the base constructor
		/// restores all persisted state.
		/// </summary>
		private CalculatedValueMiniatureVisualizationDetails(SerializationInfo info,
			StreamingContext context) : base(info, context)
		{
		}

        #endregion

        #region Properties

        /// <summary>
        /// Returns the Value detail item.
        /// </summary>
	    public NamedDetailItem Value
        {
            // The as cast yields null when no item is named "Value" or the item found is not a
            // NamedDetailItem.
            [ApiVersion("4.0.0")]
            get { return GetDetailItem("Value") as NamedDetailItem; }
        }

        #endregion

        #region PropertyNames class

        /// <summary>
        /// The property name list for this type.
        /// </summary>
	    [ApiVersion("4.0.0")]
	    public new abstract class PropertyNames : MiniatureVisualizationDetails.PropertyNames
        {
            #region Construction

            protected PropertyNames() { }
            #endregion
        }
        #endregion
    }
}
