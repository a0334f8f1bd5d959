/*
 * Reports the OData adapter's capabilities to the data access framework: custom queries, their
 * validation and in-database mode are off, while on-demand loading and a custom query tracker are
 * on. Left outer is the only join type offered.
 */
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.OData
{
    /// <summary>
    /// Describes the capabilities of the OData adapter
    /// </summary>
    internal sealed class ODataCapabilities : DataAdapterCapabilities
    {
        protected override bool? GetSupportsCustomQueriesCore()
        {
            return false;
        }

        protected override bool? GetSupportsCustomQueryValidationCore()
        {
            return false;
        }

        protected override bool? GetSupportsInDbCore()
        {
            return false;
        }

        protected override bool? GetSupportsOnDemandCore()
        {
            return true;
        }

        /// <summary>
        /// A new array is built on each call, so a caller that changes the returned array does not
        /// affect later results.
        /// </summary>
        protected override DataRelationJoinType[] GetSupportedJoinTypesCore()
        {
            // Currently only support the left join
            return new DataRelationJoinType[] { DataRelationJoinType.LeftOuter };
        }

        protected override bool? HasCustomQueryTrackerCore()
        {
            return true;
        }
    }
}
