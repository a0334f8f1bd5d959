/*
 * Answers the capability queries of the DataAdapterConnectionCapabilities base from values fixed
 * at construction. It takes the same constructor arguments and keeps the same fields as
 * OdbcDataAdapterCapabilities, but overrides a smaller set of queries; those not overridden here
 * keep the base behaviour. Custom relations, calculated columns and aggregations in calculated
 * columns are fixed at true. Import, on-demand and in-database support are read from bits of a
 * single SourceMode value. The method registry gives the base its Registry and remains available
 * through OdbcMethodRegistry.
 */
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;

#nullable enable

namespace Elteno.Dxp.Data.Adapters.Odbc
{
    /// <summary>
    /// ODBC connection capabilities.
    /// </summary>
    internal sealed class OdbcDataConnectionCapabilities : DataAdapterConnectionCapabilities
    {
        private readonly SqlQueryCapabilities sqlQueryCapabilities;
        private readonly NativeQueryLanguage nativeQueryLanguage;
        private readonly DataTypeMapping dataTypeMapping;
        private readonly TypecastCapabilities typecastCapabilities;
        /// <summary>
        /// Holds the flags that the import, on-demand and in-database answers each test one bit of.
        /// </summary>
        private readonly SourceMode sourceMode;
        /// <summary>
        /// Stored and returned as the same array reference, so the caller's later changes to that
        /// array are visible.
        /// </summary>
        private readonly DataRelationJoinType[] dataRelationJoinTypes;
        private readonly bool supportsNativeRelations;
        private readonly bool supportsPrompting;
        private readonly bool supportsCustomQueries;
        private readonly bool supportsCustomQueryValidation;

        /// <summary>
        /// Assigns every argument without checks. Because the base call dereferences
        /// methodRegistry, a null registry throws before any field is set.
        /// </summary>
        internal OdbcDataConnectionCapabilities(
            SqlQueryCapabilities sqlQueryCapabilities,
            NativeQueryLanguage nativeQueryLanguage,
            DataTypeMapping dataTypeMapping,
            TypecastCapabilities typecastCapabilities,
            SourceMode sourceMode,
            DataRelationJoinType[] dataRelationJoinTypes,
            bool supportsNativeRelations,
            bool supportsPrompting,
            bool supportsCustomQueries,
            bool supportsCustomQueryValidation,
            OdbcDataAdapterMethodRegistry methodRegistry)
            : base(methodRegistry.Registry)
        {
            this.sqlQueryCapabilities = sqlQueryCapabilities;
            this.nativeQueryLanguage = nativeQueryLanguage;
            this.dataTypeMapping = dataTypeMapping;
            this.typecastCapabilities = typecastCapabilities;
            this.sourceMode = sourceMode;
            this.dataRelationJoinTypes = dataRelationJoinTypes;
            this.supportsNativeRelations = supportsNativeRelations;
            this.supportsPrompting = supportsPrompting;
            this.supportsCustomQueries = supportsCustomQueries;
            this.supportsCustomQueryValidation = supportsCustomQueryValidation;
            this.OdbcMethodRegistry = methodRegistry;
        }

        /// <inheritdoc cref="OdbcDataAdapterMethodRegistry"/>
        public OdbcDataAdapterMethodRegistry OdbcMethodRegistry { get; }

        protected override SqlQueryCapabilities GetSqlQueryCapabilitiesCore() => this.sqlQueryCapabilities;

        protected override DataRelationJoinType[] GetSupportedJoinTypesCore() => this.dataRelationJoinTypes;

        /// <summary>
        /// Defers entirely to the base implementation.
        /// </summary>
        protected override bool? ComputeMarkingAsSeparateQueryCore() => base.ComputeMarkingAsSeparateQueryCore();

        protected override bool? GetSupportsCustomQueriesCore() => this.supportsCustomQueries;

        protected override bool? GetSupportsCustomQueryValidationCore() => this.supportsCustomQueryValidation;

        protected override bool? GetSupportsCustomRelationsCore() => true;

        protected override bool? GetSupportsNativeRelationsCore() => this.supportsNativeRelations;

        protected override bool? GetSupportsCalculatedColumnsCore() => true;

        protected override bool? GetSupportsAggregationsInCalculatedColumnsCore() => true;

        protected override TypecastCapabilities GetTypecastCapabilitiesCore() => this.typecastCapabilities;

        /// <summary>
        /// Example: with SourceMode.OnDemand alone, import is false, on-demand is true and
        /// in-database is false.
        /// </summary>
        protected override bool? GetSupportsImportCore() => this.sourceMode.HasFlag(SourceMode.Import);

        protected override bool? GetSupportsOnDemandCore() => this.sourceMode.HasFlag(SourceMode.OnDemand);

        protected override bool? GetSupportsPromptingCore() => this.supportsPrompting;

        /// <summary>
        /// In-database support follows the External bit.
        /// </summary>
        protected override bool? GetSupportsInDbCore() => this.sourceMode.HasFlag(SourceMode.External);

        protected override NativeQueryLanguage GetNativeQueryLanguageCore() => this.nativeQueryLanguage;

        protected override DataTypeMapping GetDataTypeMappingCore() => this.dataTypeMapping;
    }
}
