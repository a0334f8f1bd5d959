namespace Elteno.Dxp.Data
{
    using System;
    using System.Collections.Generic;
    using Internal.Utilities;
    using Computations;
    using Data.Access.Adapters;
    using Data.Access.Modeling;
    using DataProperties;
    using Exceptions;
    using Expressions;
    using Producers;
    using Selections;
    using Transformations;
    using Visuals;

    /// <summary>
    /// Represents the capabilities of a data table that has been fetched from an external service.
    /// </summary>
    internal sealed class ExternalDataTableCapabilities : DataTableCapabilites
    {
        private readonly DataAdapterCapabilities capabilities;

        public ExternalDataTableCapabilities(DataTable dataTable)
            : base(dataTable)
        {
            ManagedDataConnection connection = DataTable.GetDataConnection();
            DataAccessDataSourceLink dsLink = connection.ManagedDataConnectionLink.ManagedDataSource.DataSourceLink;
            GlobalMethodRegistry globalRegistry = DataTable.Context.GetService<GlobalMethodRegistry>();
            StandInDataAdapter standin = dsLink.DataAdapter as StandInDataAdapter;

            if (standin != null)
            {
                MethodRegistry = DataAdapterMethodRegistryWrapper.CreateStandIn(standin, globalRegistry);
                capabilities = standin.Capabilities;
            }
            else
            {
                capabilities = connection.ConsolidatedCapabilities;
                MethodRegistry = new DataAdapterMethodRegistryWrapper(capabilities, globalRegistry);
            }
        }

        /// <summary>
        /// Helper property to get hold of the SQL query capabilities.
        /// </summary>
        private SqlQueryCapabilities SqlQueryCapabilities
        {
            get { return capabilities.SqlQueryCapabilities; }
        }

        /// <summary>
        /// Gets a value indicating whether markings needs to be computed in a separate query when doing continuous queries,
        /// i.e. if false, the query will be an aggregated <c>expr1, expr2, sum(1)</c> and if it is true, the query will
        /// be <c>expr1, expr2</c> for the main query and <c>marking</c> for the marking query.
        /// </summary>
        public override bool ComputeMarkingAsSeparateQuery
        {
            get { return capabilities.ComputeMarkingAsSeparateQuery; }
        }

        /// <summary>
        /// Gets the maximum number of parameters in the where clause when marking items.
        /// </summary>
        public override int MarkingWhereClauseLimit
        {
            get
            {
                // A negative value from the adapter means it sets no limit of its own, so the
                // application-wide optimization setting is used instead; zero is a real limit and
                // is returned as is.
                int limit = SqlQueryCapabilities.MaximumMarkingWhereClauseSize;

                if (limit >= 0)
                {
                    return limit;
                }

                return DataTable.Context.GetService<DataOptimizationSettings>().MarkingWhereClauseLimit;
            }
        }

        /// <summary>
        /// Gets whether string comparisons are done in a case insensitive fashion.
        /// </summary>
        public override bool HasCaseInsensitiveCollation
        {
            get
            {
                // An implicitly aggregating source always reports case-sensitive collation,
                // whatever the table schema says.
                if (PerformsImplicitAggregation)
                {
                    // denotes a stored procedure data source
                    return false;
                }

                IConnectorInDbColumnProducer producer = DataTable.Producer as IConnectorInDbColumnProducer;

                // Only producers that expose a database table schema can report case-insensitive
                // collation; any other producer yields false.
                return producer != null && producer.TableSchema.HasCaseInsensitiveCollation;
            }
        }

        /// <summary>
        /// Gets the maximum number of items to push to a database in a query when marking items. 
        /// </summary>
        public override int MarkingInQueryLimit
        {
            get
            {
                // Same fallback rule as the where-clause limit: a negative adapter value defers to
                // the optimization settings, and zero or more is used directly.
                int limit = SqlQueryCapabilities.MaximumMarkingInQuerySize;

                if (limit >= 0)
                {
                    return limit;
                }

                return DataTable.Context.GetService<DataOptimizationSettings>().MarkingInQueryLimit;
            }
        }

        /// <summary>
        /// Gets the method registry.
        /// </summary>
        public override IMethodRegistry MethodRegistry { get; }

        /// <summary>
        /// Gets a value whether the data source performs a implicit aggregation, such as a stored procedure.
        /// </summary>
        public override bool PerformsImplicitAggregation
        {
            get { return capabilities.PerformsImplicitAggregation; }
        }

        /// <summary>
        /// Gets a value indicating whether to use the non-graphic query engine when querying the data. 
        /// Supporting query in a back-end data source should render true and most other should render false.
        /// </summary>
        public override bool SupportsContinuousQueries
        {
            get { return capabilities.SupportsContinuousQueries; }
        }

        /// <summary>
        /// Gets a value indicating whether to include NULLs in hierarchy filters or not.
        /// External data sources store NULLs in the database, therefore they should be included.
        /// </summary>
        public override bool IncludeNullValuesInHierarchyFilter
        {
            get { return capabilities.IncludeNullValuesInHierarchyFilter; }
        }

        /// <summary>
        /// Gets a value indicating whether the KeyOf method is supported.
        /// </summary>
        public override bool SupportsKeyMethod
        {
            get { return SqlQueryCapabilities.SupportsKeyOfMethod; }
        }

        /// <summary>
        /// Gets a value indicating whether Binning is supported.
        /// </summary>
        public override bool SupportsBinning
        {
            get { return SqlQueryCapabilities.SupportsBinning; }
        }

        /// <summary>
        /// Gets a value indicating whether over-expressions are supported or not.
        /// </summary>
        public override bool SupportsOverExpressions
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether unaggregated queries are supported or if
        /// queries have to contain some aggregated columns.
        /// </summary>
        public override bool SupportsUnaggregatedQueries
        {
            // This is the inverse of PerformsImplicitAggregation, so a source that aggregates
            // implicitly always forces queries with aggregated columns.
            get { return !capabilities.PerformsImplicitAggregation; }
        }

        /// <summary>
        /// Gets a value indicating whether the statement contains "top" clause or not.
        /// </summary>
        public override bool SupportsTopClause
        {
            get { return SqlQueryCapabilities.SupportsTopClause; }
        }

        /// <summary>
        /// Gets a value indicating whether smeared aggregations are supported or not.
        /// Smeared aggregations can be for example sum(aggregate(sum([Column 1])) over [All Rows]).
        /// </summary>
        public override bool SupportsSmearedAggregations
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether tuple in expressions are supported or not.
        /// See <see cref="M:Elteno.Dxp.Data.TupleInExpression.ToMarkingExpression(Elteno.Dxp.Data.DataTableMetadata)"/> for an example
        /// of a tuple in expression.
        /// </summary>
        public override bool SupportsTupleIn
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the value indicating whether or not the data base supports calculated columns.
        /// </summary>
        public override bool SupportsCalculatedColumns
        {
            get { return capabilities.SupportsCalculatedColumns; }
        }

        /// <summary>
        /// Gets a value indicating whether DISTINCT in SELECT statements are supported.
        /// </summary>
        public override bool SupportsSelectDistinct
        {
            get { return SqlQueryCapabilities.SupportsSelectDistinct; }
        }

        /// <summary>
        /// Gets a value indicating whether queries can contain aggregations in the select columns when
        /// performing a continuous query, for instance "SELECT sum([x]) GROUP BY sum([y])".
        /// </summary>
        public override bool SupportsAggregationsInCalculatedColumns
        {
            get { return capabilities.SupportsAggregationsInCalculatedColumns; }
        }

        /// <inheritdoc/>
        public override double PositiveFilteringThreshold
        {
            get { return capabilities.PositiveFilteringThreshold; }
        }

        /// <summary>
        /// Gets a value indicating whether filtered by other is enabled or not.
        /// </summary>
        public override bool FilteredByOthersEnabled
        {
            get
            {
                // Both the adapter capability and the connection's performance setting must allow
                // it; either one alone can turn the feature off.
                return capabilities.FilteredByOthersEnabled && DataTable.GetDataConnection().ManagedDataConnectionLink.PerformanceSettings.IsFilteredByOthersEnabled;
            }
        }

        /// <summary>
        /// Gets the name of the split method or null if the split method is not supported.
        /// </summary>
        public override string SplitMethodName
        {
            get { return SqlQueryCapabilities.SplitMethodName; }
        }

        /// <summary>
        /// Gets the name of the substring method or null if the substring method is not supported.
        /// </summary>
        public override string SubstringMethodName
        {
            get { return SqlQueryCapabilities.SubstringMethodName; }
        }

        /// <summary>
        /// Gets the name of the WhenBetween method or null if the WhenBetween method is not supported.
        /// </summary>
        public override string WhenBetweenMethodName
        {
            get { return SqlQueryCapabilities.WhenBetweenMethodName; }
        }

        /// <summary>
        /// Gets the relative time capabilities.
        /// </summary>
        public override RelativeTimeCapabilities RelativeTimeCapabilities
        {
            get
            {
                // Relative time support depends on the WhenBetween method, so a source without one
                // reports no relative time capabilities at all.
                if (SqlQueryCapabilities.WhenBetweenMethodName == null)
                {
                    return null;
                }
                return new InDbRelativeTimeCapabilities();
            }
        }

        /// <inheritdoc/>
        public override bool SupportsOrderedAggregatedQueries
        {
            get { return SqlQueryCapabilities.SupportsOrderedAggregated; }
        }

        /// <inheritdoc/>
        public override bool SupportsMatchTextFunction(DataColumn dataColumn)
        {
            // Only string columns can take the match text function, whatever the source supports.
            if (dataColumn.DataType != DataType.String)
            {
                return false;
            }

            return SqlQueryCapabilities.SupportsMatchTextFunction;
        }

        /// <inheritdoc/>
        public override bool SupportsMarkingExpression(Selection expression, out string errorMessage)
        {
            try
            {
                // Type checking runs before conversion so that a badly typed selection comes back
                // as an error message through the catch below rather than reaching the adapter.
                var result = SelectionValidator.TypeCheckSelection(DataTable, expression);

                var sqlExpression = Access.QueryExecution.ExternalQueryConverter.Convert(result.TypecheckedSyntaxTree);

                return capabilities.SupportsMarkingExpression(sqlExpression, out errorMessage);
            }
            catch (ExpressionTypeException e)
            {
                errorMessage = e.GetUserMessageOrMessage();
                return false;
            }
        }

        /// <summary>
        /// Determines availability of the data adapter.
        /// </summary>
        /// <param name="errors">A collection to put the error messages in.</param>
        public override bool TryGetAvailabilityErrors(Dictionary<string, string> errors)
        {
            ManagedDataConnection connection = DataTable.GetDataConnection();

            DataAdapterNotAvailableError noAvail = connection.ManagedDataConnectionLink.ManagedDataSource.DataSourceLink.CheckIfAdapterIsAvailable();

            if (noAvail != null)
            {
                // The error is keyed by the data source type name, so Dictionary.Add throws if the
                // same key is already in the collection.
                errors.Add(connection.ManagedDataConnectionLink.ManagedDataSource.DataSourceLink.TypeId.Name, noAvail.GetShortDisplayMessage());
                // True means an availability error was found and added, not that the adapter is
                // available.
                return true;
            }
            return false;
        }

        /// <inheritdoc/>
        public override bool TryGetCorrespondingMethod(string methodName, out string correspondingMethodName)
        {
            return capabilities.TryGetCorrespondingMethod(methodName, out correspondingMethodName);
        }
    }
}
