/*
 * Turns a JSON bundle of exported adapter capabilities into nullable values that both serialized
 * capability classes share. The constructor builds the method registry. It then reads each flag
 * and the threshold through GetBool and GetDouble, then the join types, then four nested bundles,
 * each built only when its key is present. Every JSON key is the nameof of the matching property,
 * so renaming a property changes which key is read. Anything absent stays null, and the derived
 * classes hand these values out unchanged from their Core overrides.
 */
using System;
using System.Linq;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.Access.Adapters;

/// <summary>
/// A base class for the classes SerializedDataAdapterCapabilities and SerializedAdapterConnectionCapabilities.
/// It deserializes JSON bundles containing tokens obtained from the capabilities of deployed and implemented data
/// adapters. This serialized capabilities can then be embedded in an updated adapter DLL.
/// </summary>
[System.ComponentModel.ImmutableObject(true)]
internal sealed class SerializedBaseCapabilities
{
    public SerializedBaseCapabilities(JsonBundle bundle)
    {
        // Always gets a registry: with no MethodRegistry key, the registrar is built with nothing
        // registered.
        this.MethodRegistry = DeserializeMethodRegistry(bundle);

        this.SupportsImport = GetBool(bundle, nameof(this.SupportsImport));
        this.SupportsInDb = GetBool(bundle, nameof(this.SupportsInDb));
        this.SupportsOnDemand = GetBool(bundle, nameof(this.SupportsOnDemand));
        this.ComputeMarkingAsSeparateQuery = GetBool(bundle, nameof(this.ComputeMarkingAsSeparateQuery));
        this.PositiveFilteringThreshold = GetDouble(bundle, nameof(this.PositiveFilteringThreshold));
        this.SupportsCustomQueries = GetBool(bundle, nameof(this.SupportsCustomQueries));
        this.SupportsCustomQueryValidation = GetBool(bundle, nameof(this.SupportsCustomQueryValidation));
        this.IncludeNullValuesInHierarchyFilter = GetBool(bundle, nameof(this.IncludeNullValuesInHierarchyFilter));
        this.SupportsCustomRelations = GetBool(bundle, nameof(this.SupportsCustomRelations));
        this.SupportsNativeRelations = GetBool(bundle, nameof(this.SupportsNativeRelations));
        this.SupportsCalculatedColumns = GetBool(bundle, nameof(this.SupportsCalculatedColumns));
        this.SupportsAggregationsInCalculatedColumns = GetBool(bundle, nameof(this.SupportsAggregationsInCalculatedColumns));
        this.SupportsPrompting = GetBool(bundle, nameof(this.SupportsPrompting));

        // Without this key the property stays null rather than becoming an empty array.
        var stringJoinTypes = bundle.GetStringArray(nameof(this.SupportedJoinTypes), true);
        if (stringJoinTypes != null)
        {
            // Each string must be a DataRelationJoinType member name with exact case, or
            // Enum.Parse throws, and one bad entry fails the whole deserialization. For example,
            // two valid names give a two-element array in the same order.
            this.SupportedJoinTypes = stringJoinTypes.Select(j => (DataRelationJoinType)Enum.Parse(typeof(DataRelationJoinType), j)).ToArray();
        }

        // When the key is missing, DataTypeMapping stays null, and the same holds for the three
        // nested bundles below.
        var dataTypeMappingBundle = bundle.GetBundle(nameof(this.DataTypeMapping));
        if (dataTypeMappingBundle != null)
        {
            this.DataTypeMapping = new DataTypeMapping(dataTypeMappingBundle);
        }

        var nativeQueryLanguageBundle = bundle.GetBundle(nameof(this.NativeQueryLanguage));
        if (nativeQueryLanguageBundle != null)
        {
            this.NativeQueryLanguage = new NativeQueryLanguage(nativeQueryLanguageBundle);
        }

        var sqlQueryCapabilitiesBundle = bundle.GetBundle(nameof(this.SqlQueryCapabilities));
        if (sqlQueryCapabilitiesBundle != null)
        {
            this.SqlQueryCapabilities = new SqlQueryCapabilities(sqlQueryCapabilitiesBundle);
        }

        var typecastCapabilitiesBundle = bundle.GetBundle(nameof(this.TypecastCapabilities));
        if (typecastCapabilitiesBundle != null)
        {
            this.TypecastCapabilities = new TypecastCapabilities(typecastCapabilitiesBundle);
        }
    }

    public DataAdapterMethodRegistry? MethodRegistry { get; }
    public NativeQueryLanguage? NativeQueryLanguage { get; }
    public DataTypeMapping? DataTypeMapping { get; }

    public bool? SupportsImport { get; }
    public bool? SupportsInDb { get; }
    public bool? SupportsOnDemand { get; }
    public bool? SupportsPrompting { get; }

    public bool? ComputeMarkingAsSeparateQuery { get; }

    public bool? SupportsCustomQueries { get; }
    public bool? SupportsCustomQueryValidation { get; }
    public double? PositiveFilteringThreshold { get; }
    public bool? IncludeNullValuesInHierarchyFilter { get; }

    public bool? SupportsCustomRelations { get; }
    public bool? SupportsNativeRelations { get; }
    public bool? SupportsCalculatedColumns { get; }
    public bool? SupportsAggregationsInCalculatedColumns { get; }
    public DataRelationJoinType[]? SupportedJoinTypes { get; }
    public SqlQueryCapabilities? SqlQueryCapabilities { get; }

    public TypecastCapabilities? TypecastCapabilities { get; }

    /// <summary>
    /// Private by default. Each bundle under the MethodRegistry key becomes one DataAdapterMethod
    /// before the registry is built.
    /// </summary>
    static DataAdapterMethodRegistry DeserializeMethodRegistry(JsonBundle bundle)
    {
        var methodRegistrar = new DataAdapterMethodRegistrar();
        var bundles = bundle.GetBundles(nameof(MethodRegistry));

        if (bundles != null)
        {
            methodRegistrar.Register(bundles.Select(b => new DataAdapterMethod(b)));
        }

        return methodRegistrar.Build();
    }

    /// <summary>
    /// Whenever TryGet fails, for instance when the key is missing, the result is null rather than
    /// false, so an unexported flag can be told apart from an exported false.
    /// </summary>
    public static bool? GetBool(JsonBundle bundle, string propertyName) => bundle.TryGet<bool>(propertyName, out var value) ? value : null;

    public static double? GetDouble(JsonBundle bundle, string propertyName) => bundle.TryGet<double>(propertyName, out var value) ? value : null;
}
