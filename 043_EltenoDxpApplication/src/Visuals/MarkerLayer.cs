using System;
using Elteno.Dxp.Framework.Persistence;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Represents a MarkerLayer. This class is no longer used.
	/// </summary>
	[Serializable]
    [ApiVersion("2.0")]
    [PersistenceVersion(2, 0)]
    [System.Obsolete("Use Elteno.Dxp.Application.Visuals.Maps.MapChartDataLayer and Elteno.Dxp.Application.Visuals.Maps.MarkerLayerVisualization instead.")]
    public sealed class MarkerLayer : SymbolLayer
	{
	    /// <summary>
	    /// Internal, so outside code cannot create new instances. Existing documents still load
	    /// through the serialization constructor.
	    /// </summary>
	    internal MarkerLayer() : base()
	    {
	    }

	    /// <summary>
		/// Gets the MarkerLayerDetails for the MarkerLayer. This property is no longer used.
		/// </summary>
		[ApiVersion("2.0")]
        public MarkerLayerDetails Details
        {
            // Forwards to the chart's shared details. It holds no state of its own, which is why
            // nothing beyond the base class is serialized.
            [ApiVersion("2.0")]
            get { return MapChart.MarkerLayerDetails; }
        }

        /// <summary>
		/// Gets the name of the layer. This property is no longer used.
		/// </summary>
		[ApiVersion("2.0")]
        public override string Name
        {
            [ApiVersion("2.0")]
            get { return "MarkerLayer"; }
        }

        /// <summary>
		/// Gets a reference to the line connection for this layer. This property is no longer used.
		/// </summary>
		[ApiVersion("2.0")]
        public LineConnection LineConnection
        {
            // The line connection, color axis and shape axis are borrowed from the scatter layer.
            // Changing them here changes the scatter layer's settings too.
            [ApiVersion("2.0")]
            get { return MapChart.ScatterLayer.LineConnection; }
        }

        /// <summary>
		/// Gets a reference to the color axis for this layer. This property is no longer used.
		/// </summary>
		[ApiVersion("2.0")]
        public ColorAxis ColorAxis
        {
            [ApiVersion("2.0")]
            get { return MapChart.ScatterLayer.ColorAxis; }
        }

        /// <summary>
		/// Gets the ShapeAxis for the MarkerLayer. This property is no longer used.
		/// </summary>
		[ApiVersion("2.0")]
        public ShapeAxis MarkerShapeAxis
        {
            [ApiVersion("2.0")]
            get { return MapChart.ScatterLayer.ShapeAxis; }
        }
        
        /// <summary>
        /// Required for the Serializable attribute, so that documents saved with this layer still
        /// deserialize. All state comes from SymbolLayer.
        /// </summary>
        private MarkerLayer(SerializationInfo info, StreamingContext context) 
            : base(info, context)
        {
        }
        
        /// <inheritdoc /> 
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)  
        {
            // Adds nothing beyond the base data, matching the serialization constructor, which
            // reads only the base data.
            base.GetObjectData(info, context);
        }
	}
}
