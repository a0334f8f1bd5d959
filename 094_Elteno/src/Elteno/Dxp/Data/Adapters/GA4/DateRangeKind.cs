/*
 * Date range choices for GA4 tables; member names round-trip as text through Enum.Parse.
 */
namespace Elteno.Dxp.Data.Adapters.GA4
{
    internal enum DateRangeKind
    {
        Prompt,
        Today,
        Yesterday,
        LastWeek,
        LastMonth,
        Last7Days,
        Last30Days,
        FixedInterval,
        FixedStartDate,
    }
}
