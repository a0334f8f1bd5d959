namespace Elteno.Dxp.Data.Adapters.Internals.TypeMapping
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Elteno.Dxp.Data.Access;

    /// <summary>
    /// Base of an adapter's type mapping definitions: a subclass registers its mappings from
    /// external types to schema types and its value converters in <see cref="RegisterMappings"/>,
    /// and <see cref="Build"/> turns them into an immutable <see cref="TypeMappings"/>.
    /// </summary>
    internal abstract class TypeMappingsBuilder
    {
        private readonly List<TypeMappingBuilder> mappings = new List<TypeMappingBuilder>();
        private readonly List<(ValueConverterKey, ValueConverter)> rowValueConverters = new List<(ValueConverterKey, ValueConverter)>();
        private readonly List<(ParameterValueConverterKey, ParameterValueConverter)> parameterValueConverters = new List<(ParameterValueConverterKey, ParameterValueConverter)>();

        // Scopes opened by To(DataValueType) and When(SchemaContext); mappings made inside them
        // start with the innermost scope's value.
        private readonly Stack<DataValueType> dataValueTypeScopes = new Stack<DataValueType>();
        private readonly Stack<SchemaContext> contextScopes = new Stack<SchemaContext>();

        /// <summary>
        /// Registers the type mappings and value converters.
        /// </summary>
        public abstract void RegisterMappings();

        /// <summary>
        /// Builds the type mappings from everything registered.
        /// </summary>
        /// <returns>The type mappings.</returns>
        public TypeMappings Build()
        {
            var typeMappings = new List<TypeMapping>();
            var typesWithDefault = new HashSet<DataValueType>();
            foreach (var mapping in mappings)
            {
                Robustness.Validate(mapping.DataValueType != null, "No data value type given for the mapping of '" + string.Join(", ", mapping.ExternalTypeNames) + "'.");
                foreach (var externalTypeName in mapping.ExternalTypeNames)
                {
                    // The first external type registered for a data value type is its default.
                    bool isDefault = typesWithDefault.Add(mapping.DataValueType);
                    typeMappings.Add(mapping.Build(externalTypeName, isDefault));
                }
            }

            return new TypeMappings(typeMappings, rowValueConverters, parameterValueConverters);
        }

        /// <summary>
        /// Maps one or more external types.
        /// </summary>
        /// <param name="externalTypeNames">The names of the external types.</param>
        /// <returns>The builder of the mapping.</returns>
        public TypeMappingBuilder Map(params string[] externalTypeNames)
        {
            var mapping = new TypeMappingBuilder(
                externalTypeNames,
                dataValueTypeScopes.Count > 0 ? dataValueTypeScopes.Peek() : null,
                contextScopes.Count > 0 ? contextScopes.Peek() : SchemaContext.All);
            mappings.Add(mapping);
            return mapping;
        }

        /// <summary>
        /// Opens a scope in which mappings map to the given data value type.
        /// </summary>
        /// <param name="dataValueType">The data value type.</param>
        /// <returns>An object that closes the scope upon disposing.</returns>
        public IDisposable To(DataValueType dataValueType)
        {
            dataValueTypeScopes.Push(dataValueType);
            return new Scope(() => dataValueTypeScopes.Pop());
        }

        /// <summary>
        /// Opens a scope in which mappings apply in the given context only.
        /// </summary>
        /// <param name="context">The schema context.</param>
        /// <returns>An object that closes the scope upon disposing.</returns>
        public IDisposable When(SchemaContext context)
        {
            contextScopes.Push(context);
            return new Scope(() => contextScopes.Pop());
        }

        /// <summary>
        /// Starts a row value converter from values read as <typeparamref name="TValue"/>.
        /// </summary>
        public ReadBuilder<TValue> Read<TValue>()
        {
            return new ReadBuilder<TValue>(this);
        }

        /// <summary>
        /// Starts row value converters to the schema type of <typeparamref name="TResult"/>.
        /// </summary>
        public AsBuilder<TResult> As<TResult>()
        {
            return new AsBuilder<TResult>(this);
        }

        /// <summary>
        /// Starts a parameter value converter for parameters of the given schema type and external types.
        /// </summary>
        /// <param name="schemaType">The schema type of the parameter.</param>
        /// <param name="externalTypeNames">The external type names of the parameter.</param>
        public ParameterConverterBuilder ConvertParameter(DataValueType schemaType, params string[] externalTypeNames)
        {
            return new ParameterConverterBuilder(this, schemaType, externalTypeNames);
        }

        /// <summary>
        /// Loads the mappings that the adapter's data provider adds to the ones registered before.
        /// The base builder has none; a builder whose provider declares mappings overrides this.
        /// </summary>
        protected virtual void LoadProviderMappings()
        {
        }

        protected void AddRowValueConverter(ValueConverterKey key, ValueConverter converter)
        {
            rowValueConverters.Add((key, converter));
        }

        private void AddParameterValueConverter(ParameterValueConverterKey key, ParameterValueConverter converter)
        {
            parameterValueConverters.Add((key, converter));
        }

        private sealed class Scope : IDisposable
        {
            private Action close;

            public Scope(Action close)
            {
                this.close = close;
            }

            public void Dispose()
            {
                close?.Invoke();
                close = null;
            }
        }

        /// <summary>
        /// Builds the mapping of one or more external types.
        /// </summary>
        public sealed class TypeMappingBuilder
        {
            private SchemaContext context;
            private int? providerType;
            private object defaultValue;
            private Predicate<TypeInfo> predicate;
            private TypeMappingColumnsFactory columnFactory;
            private TypeMappingColumnAttributesFactory columnAttributesFactory;
            private TypeMappingParametersFactory parameterFactory;

            internal TypeMappingBuilder(IReadOnlyList<string> externalTypeNames, DataValueType dataValueType, SchemaContext context)
            {
                ExternalTypeNames = externalTypeNames;
                DataValueType = dataValueType;
                this.context = context;
            }

            internal IReadOnlyList<string> ExternalTypeNames { get; }

            internal DataValueType DataValueType { get; private set; }

            /// <summary>
            /// Maps to the given data value type.
            /// </summary>
            public TypeMappingBuilder To(DataValueType dataValueType)
            {
                DataValueType = dataValueType;
                return this;
            }

            /// <summary>
            /// Applies the mapping only to type infos that match the predicate (and any given before).
            /// </summary>
            public TypeMappingBuilder When(Predicate<TypeInfo> condition)
            {
                var previous = predicate;
                predicate = previous == null ? condition : info => previous(info) && condition(info);
                return this;
            }

            /// <summary>
            /// Applies the mapping only in the given context.
            /// </summary>
            public TypeMappingBuilder When(SchemaContext schemaContext)
            {
                context = schemaContext;
                return this;
            }

            /// <summary>
            /// Sets the provider type (a value of the provider's type enumeration).
            /// </summary>
            public TypeMappingBuilder ProviderType<T>(T type)
                where T : struct
            {
                providerType = Convert.ToInt32(type, System.Globalization.CultureInfo.InvariantCulture);
                return this;
            }

            /// <summary>
            /// Sets the default value of the type.
            /// </summary>
            public TypeMappingBuilder DefaultValue(object value)
            {
                defaultValue = value;
                return this;
            }

            /// <summary>
            /// Sets a new <typeparamref name="T"/> as the default value of the type.
            /// </summary>
            public TypeMappingBuilder DefaultValue<T>()
                where T : new()
            {
                defaultValue = new T();
                return this;
            }

            /// <summary>
            /// Sets a callback that adds attributes to each column of the mapping.
            /// </summary>
            public TypeMappingBuilder WithCustomColumnAttributes(TypeMappingColumnAttributesFactory factory)
            {
                columnAttributesFactory = factory;
                return this;
            }

            /// <summary>
            /// Sets the factory that creates the columns of the mapping.
            /// </summary>
            public TypeMappingBuilder WithCustomColumnFactory(TypeMappingColumnsFactory factory)
            {
                columnFactory = factory;
                return this;
            }

            /// <summary>
            /// Sets the factory that creates the parameters of the mapping.
            /// </summary>
            public TypeMappingBuilder WithCustomParameterFactory(TypeMappingParametersFactory factory)
            {
                parameterFactory = factory;
                return this;
            }

            internal TypeMapping Build(string externalTypeName, bool isDefault)
            {
                return new TypeMapping(externalTypeName, DataValueType, isDefault, context, providerType, defaultValue, predicate, columnFactory, columnAttributesFactory, parameterFactory);
            }
        }

        /// <summary>
        /// Row value converters from values read as <typeparamref name="TValue"/>.
        /// </summary>
        public sealed class ReadBuilder<TValue>
        {
            private readonly TypeMappingsBuilder owner;

            internal ReadBuilder(TypeMappingsBuilder owner)
            {
                this.owner = owner;
            }

            /// <summary>
            /// Converts to the schema type of <typeparamref name="TResult"/>.
            /// </summary>
            public ConverterBuilder<TValue, TResult> As<TResult>()
            {
                return new ConverterBuilder<TValue, TResult>(owner, new AsBuilder<TResult>(owner));
            }
        }

        /// <summary>
        /// Row value converters to the schema type of <typeparamref name="TResult"/>.
        /// </summary>
        public sealed class AsBuilder<TResult>
        {
            private readonly TypeMappingsBuilder owner;

            internal AsBuilder(TypeMappingsBuilder owner)
            {
                this.owner = owner;
            }

            /// <summary>
            /// Converts from values read as <typeparamref name="TValue"/>.
            /// </summary>
            public ConverterBuilder<TValue, TResult> Read<TValue>()
            {
                return new ConverterBuilder<TValue, TResult>(owner, this);
            }
        }

        /// <summary>
        /// A row value converter from <typeparamref name="TValue"/> to <typeparamref name="TResult"/>.
        /// </summary>
        public sealed class ConverterBuilder<TValue, TResult>
        {
            private readonly TypeMappingsBuilder owner;
            private readonly AsBuilder<TResult> asBuilder;

            internal ConverterBuilder(TypeMappingsBuilder owner, AsBuilder<TResult> asBuilder)
            {
                this.owner = owner;
                this.asBuilder = asBuilder;
            }

            /// <summary>
            /// Registers the conversion; returns the builder of further conversions to the same type.
            /// </summary>
            public AsBuilder<TResult> With(ValueConverter<TValue, TResult> converter)
            {
                var key = new ValueConverterKey(DataValueType.FromType(typeof(TResult)), typeof(TValue));
                owner.AddRowValueConverter(key, value => converter((TValue)value));
                return asBuilder;
            }
        }

        /// <summary>
        /// A parameter value converter for a schema type and external types.
        /// </summary>
        public sealed class ParameterConverterBuilder
        {
            private readonly TypeMappingsBuilder owner;
            private readonly DataValueType schemaType;
            private readonly IReadOnlyList<string> externalTypeNames;

            internal ParameterConverterBuilder(TypeMappingsBuilder owner, DataValueType schemaType, IReadOnlyList<string> externalTypeNames)
            {
                this.owner = owner;
                this.schemaType = schemaType;
                this.externalTypeNames = externalTypeNames;
            }

            /// <summary>
            /// Registers the conversion for each of the external types.
            /// </summary>
            public TypeMappingsBuilder With(ParameterValueConverter converter)
            {
                foreach (var externalTypeName in externalTypeNames)
                {
                    owner.AddParameterValueConverter(new ParameterValueConverterKey(schemaType, externalTypeName), converter);
                }

                return owner;
            }
        }
    }
}
