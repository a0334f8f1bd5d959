namespace Elteno.Dxp.Data.Adapters.GoogleAnalytics {
    /// <summary>
    /// Different kinds of date range the data connection supports.
    /// </summary>
    enum DateRangeKind {
        /// <summary>
        /// Values follow declaration order, so Prompt is 0 and the default; reordering renumbers
        /// members.
        /// </summary>
        Prompt,
        Today,
        Yesterday,
        LastWeek,
        LastMonth,
        Last7Days,
        Last30Days,
        FixedInterval,
        FixedStartDate
    }
}
