using System;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// This class is no longer used.
	/// Represents details of the map chart marker layer.
	/// </summary>
    [ApiVersion("2.0")]
    [PersistenceVersion(2, 0)]
    [Serializable]
    [System.Obsolete("Use Elteno.Dxp.Application.Visuals.Maps.MarkerLayerVisualizationDetails instead.")]
    public sealed class MarkerLayerDetails : Details
	{
		[DoNotUseOutsideAssembly]
        internal MarkerLayerDetails()
            : base()
        {
        }

		/// <summary>
		/// This property is no longer used.
		/// Gets the color details item.
		/// </summary>
        public NamedDetailItem Color
        {
            // Items are looked up by name, so these strings must match the names stored in saved
            // documents. A missing item, or an item of another type, gives null.
            [ApiVersion("2.0")]
            get { return GetDetailItem("Color") as NamedDetailItem; }
        }

		/// <summary>
		/// This property is no longer used.
		/// Gets the marker details item.
		/// </summary>
		public NamedDetailItem Marker
		{
            [ApiVersion("2.0")]
            get { return GetDetailItem("Marker") as NamedDetailItem; }
		}

		/// <summary>
		/// This property is no longer used.
		/// Gets the shape details item.
		/// </summary>
		public NamedDetailItem Shape
		{
            [ApiVersion("2.0")]
            get { return GetDetailItem("Shape") as NamedDetailItem; }
		}

		/// <summary>
		/// This property is no longer used.
		/// Gets the size details item.
		/// </summary>
		public NamedDetailItem Size
		{
            [ApiVersion("2.0")]
            get { return GetDetailItem("Size") as NamedDetailItem; }
		}

		/// <summary>
		/// Kept so that saved documents containing these details can still be loaded.
		/// </summary>
		private MarkerLayerDetails(SerializationInfo info, StreamingContext context) 
            : base(info, context)
        {
        }
	}
}
