/*
 * Rebuilds an adapter's capabilities from an exported JSON bundle. Deserialize reads the bundle
 * twice. The first read builds a SerializedBaseCapabilities for the properties shared with
 * connection capabilities, and the private constructor then reads nine adapter-only flags. The
 * shared part's registry goes to the base class constructor, and every Core override returns a
 * value stored during construction, so nothing is computed later. A key absent from the bundle
 * comes back as null from the matching override.
 */
using System.Linq;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.Access.Adapters;

/// <summary>
/// A DataAdapterCapabilities instance which is constructed from a JSON bundle.
/// The serialized bundle is typically obtained by calling adapter.Capabilities.AsToken().AsJsonBundle() in a script
/// (for an adapter that is already implemented and deployed). The serialized bundle can then be embedded in a new
/// adapter version in case capabilities intended for the legacy clients needs to be included in the new adapter
/// version.
/// </summary>
[System.ComponentModel.ImmutableObject(true)]
internal sealed class SerializedDataAdapterCapabilities : DataAdapterCapabilities
{
    /// <summary>
    /// Adapter-only flags, set once in the constructor and each null when its key was absent.
    /// </summary>
    private readonly bool? performsImplicitAggregation;
    private readonly bool? supportsModeling;
    private readonly bool? supportsIterativeSchemaLoading;
    private readonly bool? supportsCustomModeling;
    private readonly bool? supportsMultipleTablesPerConnection;
    private readonly bool? supportsContinuousQueries;
    private readonly bool? supportsDirectQueryExecution;
    private readonly bool? hasCustomQueryTracker;
    private readonly bool? supportsConnectionCapabilities;

    private readonly SerializedBaseCapabilities baseCapabilities;

    /// <summary>
    /// The shared part must be parsed first because its MethodRegistry is passed to the base
    /// constructor before this class's fields are set.
    /// </summary>
    public static SerializedDataAdapterCapabilities Deserialize(JsonBundle bundle)
    {
        var baseCapabilities = new SerializedBaseCapabilities(bundle);
        return new SerializedDataAdapterCapabilities(baseCapabilities, bundle);
    }

    /// <summary>
    /// Being private, this constructor leaves Deserialize as the only way to create an instance.
    /// </summary>
    private SerializedDataAdapterCapabilities(SerializedBaseCapabilities baseCapabilities, JsonBundle bundle) :
        base(baseCapabilities.MethodRegistry)
    {
        this.baseCapabilities = baseCapabilities;

        // These keys are string literals, not nameof as in SerializedBaseCapabilities, so each
        // must match the bundle's key exactly. A misspelled key gives null with no error.
        this.performsImplicitAggregation = SerializedBaseCapabilities.GetBool(bundle, "PerformsImplicitAggregation");
        this.supportsModeling = SerializedBaseCapabilities.GetBool(bundle, "SupportsModeling");
        this.supportsIterativeSchemaLoading = SerializedBaseCapabilities.GetBool(bundle, "SupportsIterativeSchemaLoading");
        this.supportsCustomModeling = SerializedBaseCapabilities.GetBool(bundle, "SupportsCustomModeling");
        this.supportsMultipleTablesPerConnection = SerializedBaseCapabilities.GetBool(bundle, "SupportsMultipleTablesPerConnection");
        this.supportsContinuousQueries = SerializedBaseCapabilities.GetBool(bundle, "SupportsContinuousQueries");
        this.supportsDirectQueryExecution = SerializedBaseCapabilities.GetBool(bundle, "SupportsDirectQueryExecution");
        this.supportsConnectionCapabilities = SerializedBaseCapabilities.GetBool(bundle, "SupportsConnectionCapabilities");
        this.hasCustomQueryTracker = SerializedBaseCapabilities.GetBool(bundle, "HasCustomQueryTracker");
    }

    /// <summary>
    /// These overrides forward the shared parsed values. NativeQueryLanguage, DataTypeMapping,
    /// SupportedJoinTypes, SqlQueryCapabilities and TypecastCapabilities come back null when their
    /// key was absent from the bundle.
    /// </summary>
    protected internal override NativeQueryLanguage GetNativeQueryLanguageCore() => this.baseCapabilities.NativeQueryLanguage;
    protected internal override DataTypeMapping GetDataTypeMappingCore() => this.baseCapabilities.DataTypeMapping;
    protected internal override bool? GetSupportsImportCore() => this.baseCapabilities.SupportsImport;
    protected internal override bool? GetSupportsInDbCore() => this.baseCapabilities.SupportsInDb;
    protected internal override bool? GetSupportsOnDemandCore() => this.baseCapabilities.SupportsOnDemand;
    protected internal override bool? GetSupportsPromptingCore() => this.baseCapabilities.SupportsPrompting;
    protected internal override bool? ComputeMarkingAsSeparateQueryCore() => this.baseCapabilities.ComputeMarkingAsSeparateQuery;
    protected internal override bool? GetSupportsCustomQueriesCore() => this.baseCapabilities.SupportsCustomQueries;
    protected internal override bool? GetSupportsCustomQueryValidationCore() => this.baseCapabilities.SupportsCustomQueryValidation;
    protected internal override double? GetPositiveFilteringThresholdCore() => this.baseCapabilities.PositiveFilteringThreshold;
    protected internal override bool? GetIncludeNullValuesInFilterCore() => this.baseCapabilities.IncludeNullValuesInHierarchyFilter;
    protected internal override bool? GetSupportsCustomRelationsCore() => this.baseCapabilities.SupportsCustomRelations;
    protected internal override bool? GetSupportsNativeRelationsCore() => this.baseCapabilities.SupportsNativeRelations;
    protected internal override bool? GetSupportsCalculatedColumnsCore() => this.baseCapabilities.SupportsCalculatedColumns;
    protected internal override bool? GetSupportsAggregationsInCalculatedColumnsCore() => this.baseCapabilities.SupportsAggregationsInCalculatedColumns;
    protected internal override DataRelationJoinType[] GetSupportedJoinTypesCore() => this.baseCapabilities.SupportedJoinTypes;
    protected internal override SqlQueryCapabilities GetSqlQueryCapabilitiesCore() => this.baseCapabilities.SqlQueryCapabilities;
    protected internal override TypecastCapabilities GetTypecastCapabilitiesCore() => this.baseCapabilities.TypecastCapabilities;
    /// <summary>
    /// From here on, the overrides return the adapter-only fields that the constructor read, with
    /// null meaning the key was missing.
    /// </summary>
    protected internal override bool? GetSupportsDirectQueryExecutionCore() => this.supportsDirectQueryExecution;
    protected internal override bool? GetPerformsImplicitAggregationCore() => this.performsImplicitAggregation;
    protected internal override bool? GetSupportsModelingCore() => this.supportsModeling;
    protected internal override bool? GetSupportsIterativeSchemaLoadingCore() => this.supportsIterativeSchemaLoading;
    protected internal override bool? GetSupportsCustomModelingCore() => this.supportsCustomModeling;
    protected internal override bool? GetSupportsMultipleTablesPerConnectionCore() => this.supportsMultipleTablesPerConnection;
    protected internal override bool? GetSupportsContinuousQueriesCore() => this.supportsContinuousQueries;
    protected internal override bool? GetSupportsConnectionCapabilitiesCore() => this.supportsConnectionCapabilities;
    protected internal override bool? HasCustomQueryTrackerCore() => this.hasCustomQueryTracker;
}
