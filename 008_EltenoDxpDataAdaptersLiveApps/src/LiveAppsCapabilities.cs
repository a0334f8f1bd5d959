/*
 * Gives the Live Apps adapter fixed capability answers: each query it overrides returns a
 * constant, so nothing here depends on settings or runtime state.
 */
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.LiveApps
{
    /// <summary>
    /// The defining characteristics of the Live Apps adapter.
    /// </summary>
    internal sealed class LiveAppsCapabilities : DataAdapterCapabilities
    {
        protected override bool? GetSupportsOnDemandCore() => false;
        protected override bool? GetSupportsIterativeSchemaLoadingCore() => true;
        protected override bool? GetSupportsCustomRelationsCore() => false;
        protected override bool? GetSupportsCustomQueriesCore() => false;
        protected override bool? GetSupportsCustomQueryValidationCore() => true;
        protected override bool? GetSupportsPromptingCore() => false;

        /// <summary>
        /// Only inner and left outer joins are reported, and each call builds a new array, so a
        /// caller cannot change a shared list.
        /// </summary>
        protected override DataRelationJoinType[] GetSupportedJoinTypesCore() =>
            new[] { DataRelationJoinType.Inner, DataRelationJoinType.LeftOuter };

        protected override bool? GetSupportsInDbCore() => false;

        protected override bool? HasCustomQueryTrackerCore() => true;
    }
}
