using System;

using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Specifies over what grouping the waterfall chart shows the total aggregated values.
    /// </summary>
    [Flags()]
    [PersistenceCompatibilityTypeAdded(24, 0)]
    [PersistenceVersion(24, 0)]
    [ApiVersion("7.6.0")]
    public enum WaterfallOver
    {
        /// <summary>
        /// No grouping: one total for the whole chart.
        /// </summary>
        None = 0,

        /// <summary>
        /// The total value is specified by each split over Color.
        /// </summary>
        [ApiVersion("7.6.0")]
        Color = 1,

        /// <summary>
        /// The total value is specified by each split over X.
        /// </summary>
        [ApiVersion("7.6.0")]
        X = 2,

        /// <summary>
        /// The total value is specified by each split over Pages.
        /// </summary>
        [ApiVersion("7.6.0")]
        Pages = 4,

        /// <summary>
        /// The total value is specified by each split over Rows.
        /// </summary>
        [ApiVersion("7.6.0")]
        Rows = 8,

        /// <summary>
        /// The total value is specified by each split over Columns.
        /// </summary>
        [ApiVersion("7.6.0")]
        Columns = 16,

        /// <summary>
        /// The total value is specified by each split over Panels.
        /// </summary>
        [ApiVersion("7.6.0")]
        Panels = 32,

        /// <summary>
        /// The total value is specified by each split over Pages, Rows, Columns or Panels.
        /// </summary>
        [ApiVersion("7.6.0")]
        Trellis = Pages | Rows | Columns | Panels
    }
}
