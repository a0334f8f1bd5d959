/*
 * Names the pie chart sector ratio detail with the fixed internal name Ratio and a title from
 * resources. It stores no state of its own, so both constructors only call the base and nothing
 * extra is serialized.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Details for a pie chart sector ratio.
    /// </summary>
    [Serializable]
    [PersistenceVersion(2, 0)]
    [DoNotUseOutsideAssembly]
    internal sealed class PieChartSectorRatioDetailItem : NamedDetailItem
    {
        [DoNotUseOutsideAssembly]
        internal PieChartSectorRatioDetailItem()
            : base("Ratio")
        {
        }

        /// <summary>
        /// Needed for deserialization even though only the base has state to read.
        /// </summary>
        private PieChartSectorRatioDetailItem(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Gets the display name of the detail.
        /// </summary>
        public override string DisplayName
        {
            get { return Resources.DetailsToolTipPieRatio; }
        }
    }
}
