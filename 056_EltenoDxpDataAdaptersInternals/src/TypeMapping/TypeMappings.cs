/*
 * Maps back-end native types to engine data value types and back again, and supplies converters
 * for row values and parameter values. A builder fills in the mappings and converters, and the
 * constructor indexes them three ways: by external type name, by data value type and by provider
 * type code. Schema code resolves a TypeInfo to the first matching mapping, and that mapping then
 * adds columns or named parameters to a mutable table schema. All state is read-only after
 * construction, so every lookup reads the same fixed indexes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;

namespace Elteno.Dxp.Data.Adapters.Internals.TypeMapping
{
    /// <summary>
    /// This class defines all available mappings from external types (the native types of the back
    /// end) and data types used by the Elteno analytic engine (and Elteno Server, for schema
    /// generation).
    /// </summary>
    /// <remarks>
    /// <para>This class is marked as <see cref="ImmutableObjectAttribute"/> and thread-safe on the
    /// assumption that all registered equality comparers, value converters, and parameter value
    /// converters are stateless or at least thread-safe.</para>
    /// <para>If any of the methods in this class are changed or added, the corresponding methods in
    /// the DataTypeMapping class may require changes.</para>
    /// </remarks>
    [ImmutableObject(true)]
    internal sealed class TypeMappings
    {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(TypeMappings));

        /// <summary>
        /// Keyed case-insensitively, so "INT" and "int" find the same mappings; each group keeps
        /// registration order, which decides which mapping wins in GetMapping.
        /// </summary>
        private readonly ILookup<string, TypeMapping> fromExternalTypeName;
        private readonly ILookup<DataValueType, TypeMapping> fromDataValueType;
        /// <summary>
        /// When several mappings share a provider type code, the one registered last wins, because
        /// the constructor overwrites earlier entries.
        /// </summary>
        private readonly IReadOnlyDictionary<int, string> fromProviderTypeToExternalName;
        private readonly IReadOnlyDictionary<ValueConverterKey, ValueConverter> rowValueConverters;
        private readonly IReadOnlyDictionary<ParameterValueConverterKey, ParameterValueConverter> parameterValueConverters;

        public TypeMappings
        (
            IEnumerable<TypeMapping> typeMappings,
            IEnumerable<(ValueConverterKey, ValueConverter)> rowValueConverters,
            IEnumerable<(ParameterValueConverterKey, ParameterValueConverter)> parameterValueConverters
        )
        {
            // The input is materialized once so that both lookups and the provider-type loop see
            // the same sequence, even if it is lazy.
            var typeMappingList = typeMappings.ToList();
            this.fromExternalTypeName = typeMappingList.ToLookup(m => m.ExternalTypeName, StringComparer.OrdinalIgnoreCase);
            this.fromDataValueType = typeMappingList.ToLookup(m => m.DataValueType);

            var fromProviderTypeToExternalName = new Dictionary<int, string>();
            foreach (var m in typeMappingList)
            {
                if (m.ProviderType.HasValue)
                    fromProviderTypeToExternalName[m.ProviderType.Value] = m.ExternalTypeName;
            }
            var rowConverters = new Dictionary<ValueConverterKey, ValueConverter>();
            // Duplicate converter keys do not throw; the converter supplied last replaces earlier
            // ones.
            foreach (var (key, converter) in rowValueConverters) rowConverters[key] = converter;
            var parameterConverters = new Dictionary<ParameterValueConverterKey, ParameterValueConverter>();
            foreach (var (key, converter) in parameterValueConverters) parameterConverters[key] = converter;

            this.fromProviderTypeToExternalName = fromProviderTypeToExternalName;
            this.rowValueConverters = rowConverters;
            this.parameterValueConverters = parameterConverters;
        }

        public static TypeMappings Create<T>()
            where T : TypeMappingsBuilder, new()
        {
            // RegisterMappings must run before Build, or the builder would produce an instance
            // with nothing registered.
            var builder = new T();
            builder.RegisterMappings();
            return builder.Build();
        }

        /// <summary>
        /// Creates a new data type mapping of all schema mappings defined on this type mapping.
        /// </summary>
        /// <returns>a data type mapping containing all schema mappings defined on this type mapping</returns>
        public DataTypeMapping ToDataTypeMapping()
        {
            var results = new Dictionary<DataValueType, ExternalTypeInfoCollection>();
            foreach (var dataMappings in this.fromDataValueType)
            {
                ExternalTypeInfo defaultExternalTypeInfo = null;
                var externalTypeInfos = new List<ExternalTypeInfo>();
                var externalTypeNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                // HasFlag with the combined value only passes mappings that carry both CustomQuery
                // and NamedParameter; mappings with just one of the two are left out of the
                // result.
                foreach (var typeMapping in dataMappings.Where(t => t.SchemaContext.HasFlag(SchemaContext.CustomQuery | SchemaContext.NamedParameter)))
                {
                    // Names are compared case-insensitively, and only the first mapping per name
                    // is kept, so a later duplicate cannot replace an earlier entry or become the
                    // default.
                    if (!externalTypeNames.Add(typeMapping.ExternalTypeName))
                        continue;
                    var externalTypeInfo = new ExternalTypeInfo(typeMapping.ExternalTypeName);
                    // Only the first IsDefault mapping becomes the default; the default can stay
                    // null if none is marked.
                    if (typeMapping.IsDefault && defaultExternalTypeInfo == null)
                        defaultExternalTypeInfo = externalTypeInfo;
                    externalTypeInfos.Add(externalTypeInfo);
                }
                // Data value types with no qualifying mapping are left out of the resulting
                // dictionary entirely.
                if (!externalTypeInfos.Any())
                    continue;
                // Sorting happens after the default is chosen; the default is held by reference,
                // so its position in the sorted list does not matter.
                externalTypeInfos.Sort((a, b) => a.StructuralCompareTo(b));
                results[dataMappings.Key] = new ExternalTypeInfoCollection(externalTypeInfos, defaultExternalTypeInfo);
            }
            return new DataTypeMapping(results);
        }

        public bool TryGetProviderType<T>(DataValueType dataType, string externalName, out T providerType)
            where T : struct
        {
            // Defaults come first because true sorts above false, and OrderByDescending is stable,
            // so non-defaults keep registration order; a data type with no mappings yields an
            // empty sequence and the method returns false.
            foreach (var typeMapping in this.fromDataValueType[dataType].OrderByDescending(t => t.IsDefault))
            {
                // Mappings that have no provider type of type T are skipped, so a non-default
                // mapping can still answer when the default cannot.
                if (!typeMapping.TryGetProviderType(out providerType))
                    continue;
                // A null externalName accepts any mapping; otherwise the name must match, ignoring
                // case.
                if (externalName != null && !typeMapping.ExternalTypeName.Equals(externalName, StringComparison.OrdinalIgnoreCase))
                    continue;

                return true;
            }
            // The out value may have been written by a rejected mapping, so it is reset before
            // reporting failure.
            providerType = default;
            return false;
        }

        public bool TryGetExternalName(int providerType, out string externalName)
        {
            return this.fromProviderTypeToExternalName.TryGetValue(providerType, out externalName);
        }

        public bool TryGetValueConverter(ValueConverterKey key, out ValueConverter converter)
        {
            var hasConverter = this.rowValueConverters.TryGetValue(key, out converter);
            // If nothing is registered but the schema type's runtime type already equals the
            // requested runtime type, a pass-through converter is supplied; a registered converter
            // always takes precedence over this fallback.
            if (!hasConverter && DataValueTypeConverter.ToRuntimeType(key.SchemaType) == key.RuntimeType)
            {
                converter = new ValueConverter(v => v);
                return true;
            }

            return hasConverter;
        }

        public bool TryGetParameterValueConverter(ParameterValueConverterKey key, out ParameterValueConverter converter)
        {
            return this.parameterValueConverters.TryGetValue(key, out converter);
        }

        public MutableDataColumnSchema AddColumn(MutableDataTableSchema tableSchema, string columnName, TypeInfo info)
        {
            var schemas = AddColumns(tableSchema, columnName, info);
            // Null means the column was discarded, either as a duplicate name or because no type
            // mapping matched.
            if (schemas.Count == 0)
                return null;
            // A mapping that expands into several columns is treated as an error by this
            // single-column helper.
            Robustness.Validate(schemas.Count == 1, "Expected no more than one column.");
            return schemas[0];
        }

        public MutableDataTableNamedParameter AddParameter(MutableDataTableSchema tableSchema, string parameterName, TypeInfo info)
        {
            var parameters = AddParameters(tableSchema, parameterName, info);
            if (parameters.Count == 0)
                return null;
            Robustness.Validate(parameters.Count == 1, "Expected no more than one parameter.");
            return parameters[0];
        }

        public IReadOnlyList<MutableDataColumnSchema> AddColumns(MutableDataTableSchema tableSchema, string columnName, TypeInfo info)
        {
            // Columns are added on a first-wins basis: a repeated name is logged and ignored
            // rather than replacing the existing column.
            if (tableSchema.Columns.Contains(columnName))
            {
                Logger.WarnFormat("A column with the name '{0}' already exists in table '{1}'. Discarding this column.", columnName, tableSchema.Name);
                return Array.Empty<MutableDataColumnSchema>();
            }

            // Disambiguate type info
            var newInfo = info.WithAdditionalContext(SchemaContext.Column);
            // If only a provider type code is known, it is turned into an external name here,
            // because GetMappings can only filter by name.
            if (info.ExternalName == null && info.ProviderType.HasValue && TryGetExternalName(info.ProviderType.Value, out var externalName))
                newInfo = newInfo.WithExternalName(externalName);

            var mapping = GetMapping(newInfo);
            if (mapping == null)
            {
                Logger.WarnFormat(CultureInfo.InvariantCulture,
                    "No mapping from external type name '{0}' exists (precision={1}, scale={2}, providerType={3}, tableName={4}, columnName={5}, context={6}). Discarding this column.",
                    newInfo.ExternalName, newInfo.Precision, newInfo.Scale, newInfo.ProviderType, tableSchema.Name, columnName, newInfo.SchemaContext);
                return Array.Empty<MutableDataColumnSchema>();
            }
            // The column context added above lets IsMatch pick mappings meant for columns rather
            // than for parameters.
            return mapping.AddColumns(tableSchema, columnName, newInfo);
        }

        public IReadOnlyList<MutableDataTableNamedParameter> AddParameters(MutableDataTableSchema tableSchema, string parameterName, TypeInfo info)
        {
            // Unlike columns, parameters get no duplicate-name check and no provider-type name
            // resolution; the TypeInfo must already carry the external name needed to match.
            var newInfo = info.WithAdditionalContext(SchemaContext.NamedParameter);
            var mapping = GetMapping(newInfo);
            if (mapping == null)
            {
                Logger.WarnFormat(CultureInfo.InvariantCulture,
                    "No mapping from external type name '{0}' exists (precision={1}, scale={2}, tableName={3}, parameterName={4}, context={5}). Discarding this parameter.",
                    newInfo.ExternalName, newInfo.Precision, newInfo.Scale, tableSchema.Name, parameterName, newInfo.SchemaContext);
                return Array.Empty<MutableDataTableNamedParameter>();
            }
            return mapping.AddParameters(tableSchema, parameterName, newInfo);
        }

        /// <summary>
        /// Returns the expected type for the provided external type based on known mappings.
        /// </summary>
        /// <param name="info">the external type information</param>
        /// <returns>the expected type, or null if there are no mappings from the external type</returns>
        public DataValueType GetDataValueType(TypeInfo info)
        {
            // A null result means no mapping matched, so callers must check for null.
            return GetMapping(info)?.DataValueType;
        }

        public TypeMapping GetMapping(TypeInfo info)
        {
            // The first match in registration order is used, so registration order decides between
            // overlapping mappings.
            return GetMappings(info).FirstOrDefault();
        }

        public IEnumerable<TypeMapping> GetMappings(TypeInfo info)
        {
            // Use lookup with O(1) cost on number of mappings rather than O(n)
            if (info.ExternalName != null && !this.fromExternalTypeName.Contains(info.ExternalName))
                return Array.Empty<TypeMapping>();

            return this.fromExternalTypeName[info.ExternalName].Where(m => m.IsMatch(info));
        }
    }
}
