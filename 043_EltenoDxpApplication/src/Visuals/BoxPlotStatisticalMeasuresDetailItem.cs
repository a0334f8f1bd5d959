/*
 * Names the box plot summary statistics detail. The fixed internal name StatisticalMeasures goes
 * to the base, and the shown title comes from a resource. No property of its own is stored, so the
 * serialization constructor only passes through to the base and no GetObjectData override is
 * needed.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Details for summary statistics for a box plot.
    /// </summary>
    [Serializable]
    [PersistenceVersion(2, 0)]
    [DoNotUseOutsideAssembly]
    internal sealed class BoxPlotStatisticalMeasuresDetailItem : NamedDetailItem
    {
        [DoNotUseOutsideAssembly]
        internal BoxPlotStatisticalMeasuresDetailItem()
            : base("StatisticalMeasures")
        {
        }

        /// <summary>
        /// Required for deserialization even though there is no state of its own to read.
        /// </summary>
        private BoxPlotStatisticalMeasuresDetailItem(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Gets the display name of the detail.
        /// </summary>
        public override string DisplayName
        {
            get { return Properties.Resources.DetailsToolTipStatisticalMeasures; }
        }
    }
}
