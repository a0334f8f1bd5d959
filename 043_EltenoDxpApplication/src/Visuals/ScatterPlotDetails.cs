/*
 * Holds the serializable details for a 2D scatter plot and exposes named detail items for X, Y,
 * color, marker, shape, size and rotation. Each getter looks its item up by a fixed string name
 * through GetDetailItem and casts it with as. It therefore yields null when the item is missing or
 * has another type. Construction is limited to the internal constructor and deserialization.
 */
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Application.Visuals
{
    [System.Serializable]
    [ApiVersion("2.0")]
    [PersistenceVersion(2, 0)]
    public sealed class ScatterPlotDetails : Details
    {
        [DoNotUseOutsideAssembly]
        internal ScatterPlotDetails() { }

        public NamedDetailItem X
        {
            [ApiVersion("2.0")]
            get { return GetDetailItem("X") as NamedDetailItem; }
        }

        public NamedDetailItem Y
        {
            [ApiVersion("2.0")]
            get { return GetDetailItem("Y") as NamedDetailItem; }
        }

        public NamedDetailItem Color
        {
            [ApiVersion("2.0")]
            get { return GetDetailItem("Color") as NamedDetailItem; }
        }

        public NamedDetailItem Marker
        {
            [ApiVersion("2.0")]
            get { return GetDetailItem("Marker") as NamedDetailItem; }
        }

        public NamedDetailItem Shape
        {
            [ApiVersion("2.0")]
            get { return GetDetailItem("Shape") as NamedDetailItem; }
        }

        public NamedDetailItem Size
        {
            [ApiVersion("2.0")]
            get { return GetDetailItem("Size") as NamedDetailItem; }
        }

        /// <summary>
        /// Rotation is read by the same name lookup as the other items.
        /// </summary>
        public NamedDetailItem Rotation
        {
            [ApiVersion("7.10.0")]
            get { return GetDetailItem("Rotation") as NamedDetailItem; }
        }
        /// <summary>
        /// All stored state is restored by the base class.
        /// </summary>
        private ScatterPlotDetails(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
