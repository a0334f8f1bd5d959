/*
 * Answers each capability query of the DataAdapterCapabilities base using values fixed at
 * construction. Some answers are constants, mostly true, with null values in filters fixed at
 * false. Others return a stored constructor argument unchanged. The import, on-demand and
 * in-database answers are each read from one bit of a single SourceMode flags value. The method
 * registry that is passed in gives the base its Registry and stays reachable through
 * OdbcMethodRegistry, which OdbcDatabaseAdapter reads when it builds a connection.
 */
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;

#nullable enable

namespace Elteno.Dxp.Data.Adapters.Odbc
{
    /// <summary>
    /// ODBC capabilities.
    /// </summary>
    internal sealed class OdbcDataAdapterCapabilities : DataAdapterCapabilities
    {
        private readonly SqlQueryCapabilities sqlQueryCapabilities;
        private readonly NativeQueryLanguage nativeQueryLanguage;
        private readonly DataTypeMapping dataTypeMapping;
        private readonly TypecastCapabilities typecastCapabilities;
        /// <summary>
        /// A flags value: its Import, OnDemand and External bits each decide one of the three
        /// source-mode answers below.
        /// </summary>
        private readonly SourceMode sourceMode;
        /// <summary>
        /// This is the caller's array reference, returned as-is, so later changes to that array
        /// show up in GetSupportedJoinTypesCore.
        /// </summary>
        private readonly DataRelationJoinType[] dataRelationJoinTypes;
        private readonly bool supportsNativeRelations;
        private readonly bool supportsPrompting;
        private readonly bool supportsCustomQueries;
        private readonly bool supportsCustomQueryValidation;

        /// <summary>
        /// Stores every argument without checks. The base call dereferences methodRegistry first,
        /// so a null registry throws a NullReferenceException before any field is assigned.
        /// </summary>
        internal OdbcDataAdapterCapabilities(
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

        /// <summary>
        /// Constant answers like this one ignore the constructor arguments, so they are identical
        /// for every instance.
        /// </summary>
        protected override bool? GetSupportsIterativeSchemaLoadingCore() => true;

        protected override bool? GetSupportsModelingCore() => true;

        protected override SqlQueryCapabilities GetSqlQueryCapabilitiesCore() => this.sqlQueryCapabilities;

        protected override DataRelationJoinType[] GetSupportedJoinTypesCore() => this.dataRelationJoinTypes;

        protected override bool? HasCustomQueryTrackerCore() => true;

        /// <summary>
        /// Overrides only to call the base, so the result is whatever DataAdapterCapabilities
        /// computes.
        /// </summary>
        protected override bool? ComputeMarkingAsSeparateQueryCore() => base.ComputeMarkingAsSeparateQueryCore();

        protected override bool? GetIncludeNullValuesInFilterCore() => false;

        protected override bool? GetSupportsCustomQueriesCore() => this.supportsCustomQueries;

        protected override bool? GetSupportsCustomQueryValidationCore() => this.supportsCustomQueryValidation;

        protected override bool? GetSupportsCustomRelationsCore() => true;

        protected override bool? GetSupportsNativeRelationsCore() => this.supportsNativeRelations;

        protected override bool? GetSupportsCalculatedColumnsCore() => true;

        protected override bool? GetSupportsAggregationsInCalculatedColumnsCore() => true;

        protected override TypecastCapabilities GetTypecastCapabilitiesCore() => this.typecastCapabilities;

        /// <summary>
        /// HasFlag tests a single bit. For example, SourceMode.Import | SourceMode.External gives
        /// true here and for in-database support, but false for on-demand.
        /// </summary>
        protected override bool? GetSupportsImportCore() => this.sourceMode.HasFlag(SourceMode.Import);

        protected override bool? GetSupportsOnDemandCore() => this.sourceMode.HasFlag(SourceMode.OnDemand);

        protected override bool? GetSupportsPromptingCore() => this.supportsPrompting;

        /// <summary>
        /// In-database support is read from the External bit.
        /// </summary>
        protected override bool? GetSupportsInDbCore() => this.sourceMode.HasFlag(SourceMode.External);

        protected override bool? GetSupportsConnectionCapabilitiesCore() => true;

        protected override NativeQueryLanguage GetNativeQueryLanguageCore() => this.nativeQueryLanguage;

        protected override DataTypeMapping GetDataTypeMappingCore() => this.dataTypeMapping;
    }
}
