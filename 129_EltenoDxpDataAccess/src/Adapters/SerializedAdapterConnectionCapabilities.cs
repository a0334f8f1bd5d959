using System.Linq;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.Access.Adapters;

/// <summary>
/// A DataAdapterConnectionCapabilities instance which is constructed from a JSON bundle.
/// The serialized bundle is typically obtained by calling adapter.ConnectionCapabilities.AsToken().AsJsonBundle()
/// in a script (for an adapter that is already implemented and deployed). The serialized bundle can then be embedded
/// in a new adapter version in case connection capabilities intended for the legacy clients needs to be included in
/// the new adapter version.
/// </summary>
[System.ComponentModel.ImmutableObject(true)]
internal sealed class SerializedAdapterConnectionCapabilities : DataAdapterConnectionCapabilities
{
    /// <summary>
    /// Shared deserialized values; every Core override below just forwards to it.
    /// </summary>
    private readonly SerializedBaseCapabilities baseCapabilities;

    /// <summary>
    /// Missing entries in the bundle become null (or an empty method registry), so the base class
    /// sees "not specified" rather than false.
    /// </summary>
    public static SerializedAdapterConnectionCapabilities Deserialize(JsonBundle bundle)
    {
        var baseCapabilities = new SerializedBaseCapabilities(bundle);
        return new SerializedAdapterConnectionCapabilities(baseCapabilities);
    }

    /// <summary>
    /// The method registry has to reach the base constructor, which is why the shared values are
    /// built first in Deserialize and passed in.
    /// </summary>
    private SerializedAdapterConnectionCapabilities(SerializedBaseCapabilities baseCapabilities) :
        base(baseCapabilities.MethodRegistry)
    {
        this.baseCapabilities = baseCapabilities;
    }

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
    /// <summary>
    /// The base hook is named for filters in general, but the bundle key read is
    /// IncludeNullValuesInHierarchyFilter.
    /// </summary>
    protected internal override bool? GetIncludeNullValuesInFilterCore() => this.baseCapabilities.IncludeNullValuesInHierarchyFilter;
    protected internal override bool? GetSupportsCustomRelationsCore() => this.baseCapabilities.SupportsCustomRelations;
    protected internal override bool? GetSupportsNativeRelationsCore() => this.baseCapabilities.SupportsNativeRelations;
    protected internal override bool? GetSupportsCalculatedColumnsCore() => this.baseCapabilities.SupportsCalculatedColumns;
    protected internal override bool? GetSupportsAggregationsInCalculatedColumnsCore() => this.baseCapabilities.SupportsAggregationsInCalculatedColumns;
    protected internal override DataRelationJoinType[] GetSupportedJoinTypesCore() => this.baseCapabilities.SupportedJoinTypes;
    protected internal override SqlQueryCapabilities GetSqlQueryCapabilitiesCore() => this.baseCapabilities.SqlQueryCapabilities;
    protected internal override TypecastCapabilities GetTypecastCapabilitiesCore() => this.baseCapabilities.TypecastCapabilities;
}
