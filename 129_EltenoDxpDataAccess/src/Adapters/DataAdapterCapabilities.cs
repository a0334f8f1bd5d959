using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Elteno.Dxp.Data.Access.Properties;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// The immutable capabilities of a data adapter. 
    /// </summary>
    [DataAccessApi]
    [ImmutableObject(true)]
    public abstract class DataAdapterCapabilitiesBase
    {
        /// <summary>
        /// A registry passed in here takes priority, and the obsolete RegisterMethodsCore path is
        /// never called.
        /// </summary>
        internal DataAdapterCapabilitiesBase(DataAdapterMethodRegistry methodRegistry)
        {
            MethodRegistry = methodRegistry;
        }

        internal DataAdapterCapabilitiesBase()
        {
            // Makes a virtual call from the constructor, so an override of RegisterMethodsCore
            // runs before the derived class's constructor body and cannot depend on fields set
            // there.
            MethodRegistry = CreateMethodRegistry();
        }

        /// <summary>
        /// Gets the backend methods that this adapter supports.
        /// </summary>
        public DataAdapterMethodRegistry MethodRegistry { get; }

        /// <summary>
        /// Gets a value that specifies whether the data adapter requires that the marked rows should be calculated in a separate query to the backend or not.
        /// </summary>
        public bool ComputeMarkingAsSeparateQuery =>  ComputeMarkingAsSeparateQueryCore() ?? true;
 
        /// <summary>
        /// Gets a value that specifies whether null values should be included when using <c>DataTableFilters</c>. Defaults to true.
        /// </summary>
        public bool IncludeNullValuesInHierarchyFilter => GetIncludeNullValuesInFilterCore() ?? true;

        /// <summary>
        /// Gets a value indicating if the data adapter supports importing the result of queries. Defaults to true.
        /// </summary>
        public bool SupportsImport => GetSupportsImportCore() ?? true;

        /// <summary>
        /// Gets a value indicating if the data adapter supports using queries to fetch data from the back-end. Defaults to true.
        /// </summary>
        public bool SupportsInDb => GetSupportsInDbCore() ?? true;

        /// <summary>
        /// Gets a value indicating if the data adapter supports on demand aggregation and pagination operations. Defaults to true.
        /// </summary>
        public bool SupportsOnDemand => GetSupportsOnDemandCore() ?? true;

        /// <summary>
        /// Gets a value that indicates whether the back-end supports the execution of custom queries. Defaults to false.
        /// This value is read-only and can only be controlled by overriding <see cref="DataAdapterCapabilities.GetSupportsCustomQueriesCore"/> in a custom data adapter implementation.
        /// </summary>
        public bool SupportsCustomQueries => GetSupportsCustomQueriesCore() ?? false;

        /// <summary>
        /// Gets a value that indicates whether the back-end supports the validation of custom queries. Defaults to false.
        /// This value is read-only and can only be controlled by overriding <see cref="DataAdapterCapabilities.GetSupportsCustomQueryValidationCore"/> in a custom data adapter implementation.
        /// </summary>
        public bool SupportsCustomQueryValidation => GetSupportsCustomQueryValidationCore() ?? false;

        /// <summary>
        /// Gets a value that indicates whether the back-end supports custom relations. Defaults to true.
        /// This value is read-only and can only be controlled by overriding <see cref="DataAdapterCapabilities.GetSupportsCustomRelationsCore"/> in a custom data adapter implementation.
        /// </summary>
        public bool SupportsCustomRelations => GetSupportsCustomRelationsCore() ?? true;

        /// <summary>
        /// Gets a value that indicates whether the back-end supports native relations. Defaults to true.
        /// This value is read-only and can only be controlled by overriding <see cref="DataAdapterCapabilities.GetSupportsNativeRelationsCore"/> in a custom data adapter implementation.
        /// </summary>
        public bool SupportsNativeRelations => GetSupportsNativeRelationsCore() ?? true;

        /// <summary>
        /// Gets a value that indicates whether the back-end supports queries with calculated columns defined by a SQL expression. 
        /// Defaults to false.
        /// This value is read-only and can only be controlled by overriding <see cref="DataAdapterCapabilities.GetSupportsCalculatedColumnsCore"/> in a custom data adapter implementation.
        /// </summary>
        public bool SupportsCalculatedColumns => Properties.Settings.Default.AllowCalculatedColumns && GetSupportsCalculatedColumnsCore() == true;

        /// <summary>
        /// Gets a value that indicates whether the back-end supports aggregations in calculated columns with a SQL expression. 
        /// Defaults to true.
        /// If <see cref="SupportsCalculatedColumns"/> is false, this value is false.
        /// This value is read-only and can only be controlled by overriding <see cref="DataAdapterCapabilities.GetSupportsAggregationsInCalculatedColumnsCore"/> in a custom data adapter implementation.
        /// </summary>
        public bool SupportsAggregationsInCalculatedColumns => SupportsCalculatedColumns && (GetSupportsAggregationsInCalculatedColumnsCore() ?? true);

        /// <summary>
        /// Gets an object defining a natural mapping from the native data types of the back-end system to native Elteno data types. Defaults to null.
        /// This value is read-only and can only be controlled by overriding <see cref="DataAdapterCapabilities.GetDataTypeMappingCore"/> in a custom data adapter implementation.
        /// </summary>
        public DataTypeMapping DataTypeMapping => GetDataTypeMappingCore();

        /// <summary>
        /// Gets a value that indicates the data types that this data source can cast to. These will be the available options for the
        /// TypecastColumns transformation. Defaults to no support for typecasting.
        /// This value is read-only and can only be controlled by overriding <see cref="DataAdapterCapabilities.GetTypecastCapabilitiesCore"/> in a custom data adapter implementation.
        /// </summary>
        public TypecastCapabilities TypecastCapabilities => GetTypecastCapabilitiesCore() ?? new TypecastCapabilitiesBuilder().Build();

        /// <summary>
        /// Gets a value indicating if the data adapter supports prompting in data procedure queries. Defaults to true.
        /// This value is read-only and can only be controlled by overriding <see cref="DataAdapterCapabilities.GetSupportsPromptingCore"/> in a custom data adapter implementation.
        /// </summary>
        public bool SupportsPrompting => GetSupportsPromptingCore() ?? true;

        /// <summary>
        /// Serializes through getters, so each virtual Core method is called again and the output
        /// reflects overrides as they stand at call time.
        /// </summary>
        internal Elteno.Dxp.Json.JsonBundle ToJsonBundle()
        {
            var bundle = new Elteno.Dxp.Json.JsonBundle();
            var registry = MethodRegistry.GetMethods();
            // Assigns a lazy Select. If the bundle defers enumeration, the methods are serialized
            // when the bundle is written, not at this call.
            bundle["MethodRegistry"] = registry.Select(m => m.ToJsonBundle());
            bundle["NativeQueryLanguage"] = NativeQueryLanguage.ToJsonBundle();
            bundle["SqlQueryCapabilities"] = SqlQueryCapabilities.ToJsonBundle();
            bundle["SupportedJoinTypes"] = SupportedJoinTypes.Select(j => j.ToString());
            bundle["TypecastCapabilities"] = TypecastCapabilities.ToJsonBundle();
            // The key is left out entirely when there is no mapping, so readers have to treat a
            // missing key as null.
            if (DataTypeMapping != null)
            {
                bundle["DataTypeMapping"] = DataTypeMapping.ToJsonBundle();
            }

            // Reflects over the runtime type, so public value-typed properties added by derived
            // capability classes are included automatically.
            foreach (PropertyInfo p in GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                // Skips class-typed properties, which were either written explicitly above or
                // cannot be stored directly. Strings are exempt because they are stored as plain
                // values.
                var isReferenceType = p.PropertyType.IsClass && p.PropertyType != typeof(string);
                // Skips IReadOnlyList properties such as SupportedJoinTypes, because that type is
                // an interface and IsClass is false for it. SupportedJoinTypes is already written
                // above as strings.
                var isIReadOnlyList = p.PropertyType.IsGenericType &&
                                      p.PropertyType.GetGenericTypeDefinition() == typeof(IReadOnlyList<>);
                if (isReferenceType || isIReadOnlyList)
                {
                    continue;
                }

                // Value types, such as the bool flags and the double threshold, end up here under
                // their property names. This includes flags from DataAdapterCapabilities.
                bundle[p.Name] = p.GetValue(this);
            }
            return bundle;
        }

        /// <summary>
        /// The positive filtering threshold for the adapter. The threshold is specified as a factor which controls the selection between optimized and
        /// non-optimized where-clauses for filtering when limit size of supplied values is exceeded.
        /// Defaults to 0.
        /// This value is read-only and can only be controlled by overriding <see cref="DataAdapterCapabilities.GetPositiveFilteringThresholdCore"/> in a custom data adapter implementation.
        /// </summary>
        public double PositiveFilteringThreshold => GetPositiveFilteringThresholdCore() ?? 0.0;

        /// <summary>
        /// Gets the / a native query language which is explicitly supported by the data adapter. The adapter must provide a native query formatter
        /// in <see cref="DataAdapter.GetNativeQueryFormatter"/> that matches the value returned from <see cref="DataAdapterCapabilities.GetNativeQueryLanguageCore" />.
        /// This value is read-only and can only be controlled by overriding <see cref="DataAdapterCapabilities.GetNativeQueryLanguageCore"/> in a custom data adapter implementation.
        /// </summary>
        public NativeQueryLanguage NativeQueryLanguage => GetNativeQueryLanguageCore() ?? new MutableNativeQueryLanguage().AsImmutable();

        /// <summary>
        /// Gets the SQL query capabilities of the given data source.
        /// This value is read-only and can only be controlled by overriding <see cref="DataAdapterCapabilities.GetSqlQueryCapabilitiesCore" /> in a custom data adapter implementation.
        /// This value is only relevant for data sources that provide SQL as a native query language.
        /// </summary>
        public SqlQueryCapabilities SqlQueryCapabilities => GetSqlQueryCapabilitiesCore() ?? new MutableSqlQueryCapabilities().AsImmutable();

        /// <summary>
        /// Gets the supported join types for the given data source.
        /// </summary>
        /// <remarks>
        /// This value is read-only and can only be controlled when overriding <see cref="DataAdapterCapabilities.GetSupportedJoinTypesCore"/> in a custom data adapter implementation.
        /// This value is only relevant for data sources that provide SQL as a native query language.</remarks>
        public System.Collections.Generic.IReadOnlyList<DataRelationJoinType> SupportedJoinTypes
            => GetSupportedJoinTypesCore()
               ?? new[]
               {
                   DataRelationJoinType.LeftOuter,
                   DataRelationJoinType.RightOuter,
                   DataRelationJoinType.Inner,
                   DataRelationJoinType.FullOuter
               };

        /// <summary>
        /// Gets the name of the method in the method registry that corresponds to the given method name.
        /// If the method is registered, its own name is returned; otherwise <see cref="TryGetCorrespondingMethodCore"/> is consulted.
        /// </summary>
        /// <returns>Returns whether the method was found or not while outputting the correct legacy method name.</returns>
        public bool TryGetCorrespondingMethod(string methodName, out string correspondingMethodName)
        {
            // A method that is registered directly always maps to itself, so the override is only
            // consulted for unregistered names.
            if (MethodRegistry.TryGetMethod(methodName, out DataAdapterMethod _))
            {
                correspondingMethodName = methodName;
                return true;
            }
            // A null result from the override counts as not found, even if the override set an
            // output name.
            return TryGetCorrespondingMethodCore(methodName, out correspondingMethodName) == true;
        }

        /// <summary>
        /// Indicates whether this data source supports the provided expression.
        /// </summary>
        /// <param name="expression">The <c>SqlExpression</c> to be validated</param>
        /// <param name="errorMessage">A message describing why the expression is not supported.</param>
        /// <returns>True if the expression is supported; defaults to true.</returns>
        public bool SupportsMarkingExpression(SqlExpression expression, out string errorMessage)
        {
            // A null result from the override means the expression is supported, and errorMessage
            // then stays as the override left it.
            return SupportsMarkingExpressionCore(expression, out errorMessage) ?? true;
        }

        /// <summary>
        /// If the capabilities has a method mapping for the given method, return the name of the legacy method.
        /// Used to ensure that no data adapter methods are missing from the configuration object in order to support older Elteno libraries.
        /// </summary>
        protected internal virtual bool? TryGetCorrespondingMethodCore(string methodName, out string correspondingMethodName)
        {
            correspondingMethodName = null;
            return null;
        }

        /// <summary>
        /// Gets the / a native query language which is explicitly supported by the data adapter. The adapter must provide a native query formatter
        /// in <see cref="DataAdapter.GetNativeQueryFormatter"/> that matches the value returned from this method. Defaults to null.
        /// </summary>
        protected internal virtual NativeQueryLanguage GetNativeQueryLanguageCore()
        {
            return null;
        }

        /// <summary>
        /// Gets the SQL query capabilities of the given data source. Details can be found in <see cref="SqlQueryCapabilities"/>.
        /// This value is only relevant for data sources that provide SQL as a native query language.
        /// </summary>
        protected internal virtual SqlQueryCapabilities GetSqlQueryCapabilitiesCore()
        {
            return null;
        }

        /// <summary>
        /// Gets the supported join types for the given data source.
        /// This value is only relevant for data sources that provide SQL as a native query language.
        /// </summary>
        protected internal virtual DataRelationJoinType[] GetSupportedJoinTypesCore()
        {
            return null;
        }

        /// <summary>
        /// A data adapter can override this method to return whether the marked rows should be calculated in a separate query or not. Defaults to null.
        /// </summary>
        protected internal virtual bool? ComputeMarkingAsSeparateQueryCore() => null;

        /// <summary>
        /// Registers supported methods and their fallbacks. The fallback methods will be used if any of the methods with a higher
        /// preference is missing.
        /// </summary>
        /// <param name="methodRegistrar">The method registrar to use for this capabilities object.</param>
        [Obsolete("Use the DataAdapterCapabilitiesBase constructor that accepts a method registry instead.")]
        protected internal virtual void RegisterMethodsCore(DataAdapterMethodRegistrar methodRegistrar) { }

        /// <summary>
        /// Override this to let the hierarchy filters include rows with null values. Defaults to true.
        /// </summary>
        protected internal virtual bool? GetIncludeNullValuesInFilterCore() => null;
        
        /// <summary>
        /// Can be overridden by derived classes to override their <see cref="DataAdapterCapabilities.SupportsCustomQueries"/> setting.
        /// Defaults to null.
        /// </summary>
        protected internal virtual bool? GetSupportsCustomQueriesCore() => null;

        /// <summary>
        /// Can be overridden by derived classes to override their <see cref="DataAdapterCapabilities.SupportsCustomQueryValidation"/> setting.
        /// Defaults to null.
        /// </summary>
        protected internal virtual bool? GetSupportsCustomQueryValidationCore() => null;

        /// <summary>
        /// Can be overridden by derived classes to override their <see cref="DataAdapterCapabilities.SupportsCustomRelations"/> setting.
        /// Defaults to null.
        /// </summary>
        protected internal virtual bool? GetSupportsCustomRelationsCore() => null;

        /// <summary>
        /// Can be overridden by derived classes to override their <see cref="DataAdapterCapabilities.SupportsNativeRelations"/> setting.
        /// Defaults to null.
        /// </summary>
        protected internal virtual bool? GetSupportsNativeRelationsCore() => null;

        /// <summary>
        /// Can be overridden by derived classes to override their <see cref="DataAdapterCapabilities.SupportsCalculatedColumns"/> setting.
        /// Defaults to null.
        /// </summary>
        protected internal virtual bool? GetSupportsCalculatedColumnsCore() => null;

        /// <summary>
        /// Can be overridden by derived classes to override their <see cref="DataAdapterCapabilities.SupportsAggregationsInCalculatedColumns"/> setting.
        /// Defaults to null.
        /// </summary>
        protected internal virtual bool? GetSupportsAggregationsInCalculatedColumnsCore() => null;

        /// <summary>
        /// Can be overridden by derived classes to override their <see cref="DataAdapterCapabilities.DataTypeMapping"/> setting.
        /// Defaults to null.
        /// </summary>
        protected internal virtual DataTypeMapping GetDataTypeMappingCore() => null;

        /// <summary>
        /// Describes what data types the data source can cast to. See <see cref="DataAdapterCapabilities.TypecastCapabilities"/> for more details.
        /// Defaults to null.
        /// </summary>
        protected internal virtual TypecastCapabilities GetTypecastCapabilitiesCore() => null;

        /// <summary>
        /// Can be overridden by derived classes to override their <see cref="DataAdapterCapabilities.SupportsImport"/> setting.
        /// Defaults to null.
        /// </summary>
        protected internal virtual bool? GetSupportsImportCore() => null;

        /// <summary>
        /// Can be overridden by derived classes to override their <see cref="DataAdapterCapabilities.SupportsInDb"/> setting.
        /// Defaults to null.
        /// </summary>
        protected internal virtual bool? GetSupportsInDbCore() => null;

        /// <summary>
        /// Can be overridden by derived classes to override their <see cref="DataAdapterCapabilities.SupportsOnDemand"/> setting.
        /// Defaults to null.
        /// </summary>
        protected internal virtual bool? GetSupportsOnDemandCore() => null;

        /// <summary>
        /// Can be overridden by derived classes to override their <see cref="DataAdapterCapabilities.SupportsPrompting"/> setting.
        /// Defaults to null.
        /// </summary>
        protected internal virtual bool? GetSupportsPromptingCore() => null;

        /// <summary>
        /// Can be overridden by derived classes to override their <see cref="DataAdapterCapabilities.PositiveFilteringThreshold"/> setting.
        /// Defaults to null.
        /// </summary>
        protected internal virtual double? GetPositiveFilteringThresholdCore() => null;

        /// <summary>
        /// Used to validate the exact <c>SqlExpression</c> when posting a custom query for validation.
        /// Defaults to null.
        /// </summary>
        /// <param name="expression">The <c>SqlExpression</c> to be validated.</param>
        /// <param name="errorMessage">The message describing why the expression is not supported.</param>
        protected internal virtual bool? SupportsMarkingExpressionCore(SqlExpression expression, out string errorMessage)
        {
            errorMessage = null;
            return null;
        }

        /// <summary>
        /// Builds the registry once, during construction, so the registered methods are fixed for
        /// the lifetime of the instance.
        /// </summary>
        private DataAdapterMethodRegistry CreateMethodRegistry()
        {
            var methodRegistrar = new DataAdapterMethodRegistrar();
            RegisterMethodsCore(methodRegistrar);
            return methodRegistrar.Build();
        }
    }

    /// <summary>
    /// The immutable capabilities of a data adapter. 
    /// </summary>
    [DataAccessApi]
    public abstract class DataAdapterCapabilities : DataAdapterCapabilitiesBase
    {
        /// <summary>
        /// Shared instance where every Core method returns null, so every property reports its
        /// documented default.
        /// </summary>
        internal static readonly DataAdapterCapabilities Default = new EmptyCapabilities();

        /// <summary>
        /// Constructs a new instance of <c>DataAdapterCapabilities</c>.
        /// </summary>
        /// <param name="methodRegistry">The method registry to use to check for supported features for external functionality.</param>
        protected DataAdapterCapabilities(DataAdapterMethodRegistry methodRegistry) : base(methodRegistry)
        {
        }

        /// <summary>
        /// Constructs a new instance of <c>DataAdapterCapabilities</c>.
        /// </summary>
        protected DataAdapterCapabilities()
        {
        }

        /// <summary>
        /// Specifies if the data adapter has a custom query tracker. Defaults to false.
        /// </summary>
        public bool HasCustomQueryTracker => HasCustomQueryTrackerCore() ?? false;

        /// <summary>
        /// Gets a value indicating whether the data adapter supports modeling (i.e. OneToOne or native relations). Defaults to true.
        /// </summary>
        public bool SupportsModeling => GetSupportsModelingCore() ?? true;

        /// <summary>
        /// Gets a value indicating whether the data adapter supports building a custom relation model (such as many to one etc.) Defaults to false.
        /// </summary>
        public bool SupportsCustomModeling => GetSupportsCustomModelingCore() ?? false;

        /// <summary>
        /// Specifies whether the data adapter supports "filtered by others" for custom queries.
        /// </summary>
        /// <remarks>
        /// By default this value is only true for data adapters that support in-database queries without implicit aggregation.
        /// It is always false when the feature toggle for "filtered by others" is disabled.
        /// </remarks>
        public bool FilteredByOthersEnabled => 
            FeatureToggles.EnableFilteredByOthersExternal
                ? GetFilteredByOthersEnabledCore() ?? (SupportsInDb && !PerformsImplicitAggregation)
                : false;

        /// <summary>
        /// Gets a value indicating if the data adapter supports multiple tables or if all tables must reside on the same connection. Defaults to true.
        /// </summary>
        /// <remarks>If <see cref="SupportsCustomModeling"/> is false, this value is true unless the data adapter performs implicit aggregation, and cannot be overridden.</remarks>

        public bool SupportsMultipleTablesPerConnection
        {
            get
            {
                // The override is honoured only when custom modeling is enabled. Otherwise the
                // value follows PerformsImplicitAggregation alone.
                if(SupportsCustomModeling)
                {
                    return GetSupportsMultipleTablesPerConnectionCore() ?? true;
                }
                
                return !PerformsImplicitAggregation;
            }
        }

        /// <summary>
        /// Specifies if the data adapter performs implicit property aggregation in queries. Defaults to false.
        /// </summary>
        public bool PerformsImplicitAggregation => GetPerformsImplicitAggregationCore() ?? false;

        /// <summary>
        /// Gets a value indicating if the data adapter supports queries to be registered and updated. Defaults to false.
        /// </summary>
        public bool SupportsContinuousQueries => GetSupportsContinuousQueriesCore() ?? false;

        /// <summary>
        /// Gets a value that indicates whether the data adapter of a continuous query allows for sharing the query with other continuous queries over the same shared data set.
        /// Defaults to the value of <see cref="SupportsContinuousQueries"/>.
        /// </summary>
        public bool SupportsContinuousQuerySharing => GetSupportsContinuousQuerySharingCore() ?? SupportsContinuousQueries;

        /// <summary>
        /// Gets a value indicating if the data adapter supports iterative loading of a schemas. Defaults to false.
        /// </summary>
        public bool SupportsIterativeSchemaLoading => GetSupportsIterativeSchemaLoadingCore() ?? false;

        /// <summary>
        /// Gets a value indicating if the data adapter supports for querying for individual elements in embedded schemas. Defaults to false.
        /// </summary>
        public bool SupportsDirectQueryExecution => GetSupportsDirectQueryExecutionCore() ?? false;

        /// <summary>
        /// Gets a value indicating if the data adapter supports retrieving the connection capabilities. Defaults to false.
        /// </summary>
        public bool SupportsConnectionCapabilities => GetSupportsConnectionCapabilitiesCore() ?? false;

        /// <summary>
        /// Can be overridden by derived classes to indicate if a custom query tracker should be created. Defaults to false
        /// </summary>
        protected internal virtual bool? HasCustomQueryTrackerCore() => null;

        /// <summary>
        /// Can be overridden by derived classes to override their <see cref="SupportsModeling"/> setting. Defaults to true.
        /// </summary>
        protected internal virtual bool? GetSupportsModelingCore() => null;

        /// <summary>
        /// Can be overridden by derived classes to override their <see cref="SupportsCustomModeling"/> setting. Defaults to false.
        /// </summary>
        protected internal virtual bool? GetSupportsCustomModelingCore() => null;

        /// <summary>
        /// Can be overridden by derived classes to override their <see cref="FilteredByOthersEnabled"/> setting.
        /// </summary>
        protected internal virtual bool? GetFilteredByOthersEnabledCore() => null;

        /// <summary>
        /// Can be overridden by derived classes to override their <see cref="SupportsMultipleTablesPerConnection"/> setting.
        /// </summary>
        protected internal virtual bool? GetSupportsMultipleTablesPerConnectionCore() => null;
        
        /// <summary>
        /// Can be overridden by derived classes to override their <see cref="PerformsImplicitAggregation"/> setting.
        /// Defaults to false.
        /// </summary>
        protected internal virtual bool? GetPerformsImplicitAggregationCore() => null;
        
        /// <summary>
        /// Can be overridden by derived classes to override their <see cref="SupportsContinuousQueries"/> setting.
        /// Defaults to false.
        /// </summary>
        protected internal virtual bool? GetSupportsContinuousQueriesCore() => null;

        /// <summary>
        /// Can be overridden by derived classes to override their <see cref="SupportsContinuousQuerySharing"/> setting.
        /// Defaults to null.
        /// </summary>
        protected internal virtual bool? GetSupportsContinuousQuerySharingCore() => null;

        /// <summary>
        /// Used to determine if querying for individual elements in embedded schemas is enabled in Elteno. Defaults to null.
        /// </summary>
        protected internal virtual bool? GetSupportsDirectQueryExecutionCore() => null;

        /// <summary>
        /// Can be overridden by derived classes to override their <see cref="SupportsConnectionCapabilities"/> setting.
        /// Defaults to null.
        /// </summary>
        protected internal virtual bool? GetSupportsConnectionCapabilitiesCore() => null;

        /// <summary>
        /// Can be overridden by derived classes to override their <see cref="SupportsIterativeSchemaLoading"/> setting.
        /// Defaults to false.
        /// </summary>
        protected internal virtual bool? GetSupportsIterativeSchemaLoadingCore() => null;

        /// <summary>
        /// Overrides nothing, so it exists only to make a concrete instance that holds all the
        /// defaults.
        /// </summary>
        private sealed class EmptyCapabilities : DataAdapterCapabilities
        {
        }
    }
}
