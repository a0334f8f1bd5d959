using Elteno.Dxp.Framework.Persistence;
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Maps
{
    /// <summary>
    /// This class is used to either compute a new zoom extent for <see cref="MapChart"/> and keep it, or to use
    /// an already computed zoom extent if there is one.
    /// </summary>
    [PersistenceVersion(43, 0)]
    [PersistenceCompatibilityTypeAdded(43, 0)]
    [Serializable]
    internal class RememberedAutoZoomExtent : StatefulRuntimeProperty<GeographicExtent>
    {
        public RememberedAutoZoomExtent()
            : base(null)
        {
        }

        public RememberedAutoZoomExtent(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// A still valid earlier extent is kept so that later renders do not move the zoom;
        /// otherwise the chart's current automatic extent is taken.
        /// </summary>
        internal override GeographicExtent ComputeNextValue(GeographicExtent oldValue)
        {
            if (oldValue?.IsValid == true)
            {
                return oldValue;
            }

            return Context.GetAncestor<MapChart>().AutoZoomExtent;
        }

        /// <summary>
        /// Recomputed on each render of the owning map chart.
        /// </summary>
        internal override Trigger CreateTrigger()
        {
            return Context.GetAncestor<MapChart>().GetRenderTrigger();
        }
    }
}
