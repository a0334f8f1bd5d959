/*
 * Holds the serializable details for a 3D scatter plot and exposes named detail items for X, Y, Z,
 * color, marker, shape and size. Each getter looks its item up by a fixed string name through
 * GetDetailItem and casts it with as. It therefore returns null when the item is absent or is not
 * a NamedDetailItem. Instances come only from the internal constructor or from deserialization.
 */
using System;
using System.Runtime.CompilerServices;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Application.Visuals
{
    [Serializable]
    [ApiVersion("2.2.0")]
    [PersistenceVersion(4, 0)]
    public sealed class ScatterPlot3DDetails : Details
    {
        [DoNotUseOutsideAssembly]
        internal ScatterPlot3DDetails() { }

        public NamedDetailItem X
        {
            [ApiVersion("2.2.0")]
            get { return GetDetailItem("X") as NamedDetailItem; }
        }

        public NamedDetailItem Y
        {
            [ApiVersion("2.2.0")]
            get { return GetDetailItem("Y") as NamedDetailItem; }
        }

        public NamedDetailItem Z
        {
            [ApiVersion("2.2.0")]
            get { return GetDetailItem("Z") as NamedDetailItem; }
        }

        public NamedDetailItem Color
        {
            [ApiVersion("2.2.0")]
            get { return GetDetailItem("Color") as NamedDetailItem; }
        }

        public NamedDetailItem Marker
        {
            [ApiVersion("2.2.0")]
            get { return GetDetailItem("Marker") as NamedDetailItem; }
        }

        public NamedDetailItem Shape
        {
            [ApiVersion("2.2.0")]
            get { return GetDetailItem("Shape") as NamedDetailItem; }
        }

        public NamedDetailItem Size
        {
            [ApiVersion("2.2.0")]
            get { return GetDetailItem("Size") as NamedDetailItem; }
        }
        /// <summary>
        /// Deserialization passes everything to the base class; this type keeps no state of its
        /// own.
        /// </summary>
        private ScatterPlot3DDetails(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
