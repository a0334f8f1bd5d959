namespace Elteno.Dxp.Data.Adapters.Internals.TypeMapping
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using Elteno.Dxp.Data.Access;
    using Elteno.Dxp.Data.Access.Query;

    /// <summary>
    /// Immutable object describing a type mapping from an external type to a schema type.
    /// </summary>
    [ImmutableObject(true)]
    internal sealed class TypeMapping
    {
        private readonly Predicate<TypeInfo>? predicate;
        private readonly TypeMappingColumnsFactory? columnFactory;
        private readonly TypeMappingColumnAttributesFactory? columnAttributesFactory;
        private readonly TypeMappingParametersFactory? parameterFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="TypeMapping" /> class.
        /// </summary>
        /// <param name="externalTypeName">Name of the external type.</param>
        /// <param name="dataValueType">Type of the data value.</param>
        /// <param name="isDefault">Indicates whether this is the default schema.</param>
        /// <param name="context">Context in which the schema mapping is used.</param>
        /// <param name="providerType">DB type associated with the type.</param>
        /// <param name="defaultValue">The default value of the type.</param>
        /// <param name="predicate">Optional predicate for whether type info is a match or not. Can be null.</param>
        /// <param name="columnFactory">The factory method for creating columns. Can be null.</param>
        /// <param name="columnAttributesFactory">The factory method for creating column attributes. Can be null.</param>
        /// <param name="parameterFactory">The factory method for creating parameters. Can be null.</param>
        public TypeMapping(string externalTypeName, DataValueType dataValueType, bool isDefault, SchemaContext context, int? providerType, object? defaultValue, Predicate<TypeInfo>? predicate, TypeMappingColumnsFactory? columnFactory, TypeMappingColumnAttributesFactory? columnAttributesFactory, TypeMappingParametersFactory? parameterFactory)
        {
            ExternalTypeName = externalTypeName;
            DataValueType = dataValueType;
            ProviderType = providerType;
            DefaultValue = defaultValue;
            IsDefault = isDefault;
            SchemaContext = context;
            this.predicate = predicate;
            this.columnFactory = columnFactory;
            this.columnAttributesFactory = columnAttributesFactory;
            this.parameterFactory = parameterFactory;
        }

        /// <summary>
        /// Gets the external type name.
        /// </summary>
        public string ExternalTypeName { get; }

        /// <summary>
        /// Gets the elteno type name.
        /// </summary>
        public DataValueType DataValueType { get; }

        /// <summary>
        /// Gets the underlying provider type.
        /// </summary>
        public int? ProviderType { get; }

        /// <summary>
        /// Gets a default value.
        /// </summary>
        public object? DefaultValue { get; }

        /// <summary>
        /// Indicates whether this is a default schema or not.
        /// </summary>
        public bool IsDefault { get; }

        /// <summary>
        /// Gets the context in which the mapping is used.
        /// </summary>
        public SchemaContext SchemaContext { get; }

        /// <summary>
        /// Tries to get the ProvderType of a specific type. If the underlying ProviderType is not an enum, this method returns false.
        /// </summary>
        /// <typeparam name="T">The type of the enum to get the ProviderType for.</typeparam>
        /// <param name="providerType">The target ProviderType, if any.</param>
        /// <returns>true if a valid ProviderType is set; otherwise false.</returns>
        public bool TryGetProviderType<T>(out T providerType)
            where T : struct
        {
            if (!ProviderType.HasValue)
            {
                providerType = default;
                return false;
            }

            // Boxing the int and unboxing to T throws InvalidCastException unless T is an enum
            // with an int underlying type, or int itself; otherwise no false is returned.
            providerType = (T)(object)ProviderType.Value;
            return true;
        }

        /// <summary>
        /// Checks whether or not this <paramref name="info">type info</paramref> matches a certain type mapping.
        /// It looks at the following conditions: ExternalName, SchemaContext and an optional predicate.
        /// </summary>
        /// <param name="info">Info about the type to match.</param>
        /// <returns>True if the type mapping matches the type info; false otherwise.</returns>
        public bool IsMatch(TypeInfo info)
        {
            // The type name comparison ignores case, as ParameterValueConverterKey does.
            if (!ExternalTypeName.Equals(info.ExternalName, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            // Every flag in the info's context must be set in this mapping's context; an info
            // context with no flags always passes. For example, a mapping for Read|Write accepts
            // Read, but a Read mapping rejects Read|Write.
            if (!SchemaContext.HasFlag(info.SchemaContext))
            {
                return false;
            }

            // The predicate runs last, only for infos that already match on name and context.
            if (predicate != null && !predicate(info))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates a column in <paramref name="table"/> with the name <paramref name="columnName"/>, attributes based on <paramref name="info"/>,
        /// and with this type mapping.
        /// </summary>
        /// <param name="table">The table in which to add the columns.</param>
        /// <param name="columnName">The column name.</param>
        /// <param name="info">Additional schema info.</param>
        /// <returns>A column based on <paramref name="columnName"/>, <paramref name="info"/> and encapsulating this type mapping.</returns>
        public IReadOnlyList<MutableDataColumnSchema> AddColumns(MutableDataTableSchema table, string columnName, TypeInfo info)
        {
            // With a custom factory, info.AddAttributes is not called; the factory is responsible
            // for the external type attributes.
            if (columnFactory != null)
            {
                var columns = columnFactory(table, columnName, info);

                // call the attribute callback for all columns.
                if (columnAttributesFactory != null)
                {
                    foreach (var column in columns)
                    {
                        // The attribute callback runs on every column the factory returns, which
                        // may be more than one.
                        columnAttributesFactory(column);
                    }
                }

                return columns;
            }
            else
            {
                var column = table.AddColumn(columnName, DataValueType);
                info.AddAttributes(column);
                // Runs after the info attributes are written, so it can overwrite them.
                columnAttributesFactory?.Invoke(column);

                return new[] { column };
            }
        }

        /// <summary>
        /// Creates a column in <paramref name="table"/> with the name <paramref name="parameterName"/>, attributes based on <paramref name="info"/>,
        /// and with this type mapping.
        /// </summary>
        /// <param name="table">The table in which to add the parameters.</param>
        /// <param name="parameterName">The parameter name.</param>
        /// <param name="info">Additional schema info.</param>
        /// <returns>Parameters based on <paramref name="parameterName"/>, <paramref name="info"/> and encapsulating this type mapping.</returns>
        public IReadOnlyList<MutableDataTableNamedParameter> AddParameters(MutableDataTableSchema table, string parameterName, TypeInfo info)
        {
            if (parameterFactory != null)
            {
                return parameterFactory(table, parameterName, info);
            }
            else
            {
                // Negative precision or scale is passed on as null, meaning not specified.
                int? precision = info.Precision >= 0 ? (int?)info.Precision : null;
                int? scale = info.Scale >= 0 ? (int?)info.Scale : null;
                var parameter = table.AddNamedParameter(parameterName, DataValueType, new ExternalTypeInfo(ExternalTypeName, precision, scale));
                return new[] { parameter };
            }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return $"{ExternalTypeName}({ProviderType}) => {DataValueType} (target: {SchemaContext})";
        }
    }
}
