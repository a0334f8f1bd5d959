/*
 * Declares what the Google Analytics adapter supports: no in-database or on-demand loading and one
 * table per connection, but iterative schema loading, custom modeling and its own query tracker.
 */
namespace Elteno.Dxp.Data.Adapters.GoogleAnalytics
{
    using Elteno.Dxp.Data.Access.Adapters;

    /// <summary>
    /// Each override returns a fixed value, so these capabilities do not change between adapter
    /// instances.
    /// </summary>
    internal class GoogleAnalyticsCapabilities : DataAdapterCapabilities
    {
        protected override bool? GetSupportsInDbCore()
        {
            return false;
        }

        protected override bool? GetSupportsOnDemandCore()
        {
            return false;
        }

        protected override bool? GetSupportsIterativeSchemaLoadingCore()
        {
            return true;
        }

        protected override bool? GetSupportsCustomModelingCore()
        {
            return true;
        }

        protected override bool? GetSupportsMultipleTablesPerConnectionCore()
        {
            return false;
        }

        protected override bool? HasCustomQueryTrackerCore()
        {
            return true;
        }
    }
}
