/*
 * Turns on-demand input arguments into SQL filter predicates and named-parameter values for a
 * table read through a managed data connection. The protected overrides answer column and
 * named-parameter lookups against the table schema and wrap each argument. Filters become
 * ConnectorWhereParameter objects holding an SqlExpression, and named parameters become
 * ConnectorNamedParamter objects holding an SqlParameterValue. After a successful build, PostBuild
 * sorts the wrappers into FilterExpressions and Parameters, and BuildWhereExpression ANDs the
 * filters into one predicate. Tuple filters go through ConnectorTupleParameterBuilder, which emits
 * a single row-value IN predicate unless its total component count passes the marking where-clause
 * limit.
 */
namespace Elteno.Dxp.Data.OnDemand
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    using Elteno.Dxp.Data.Access.Adapters;
    using Elteno.Dxp.Data.Access.Modeling;
    using Elteno.Dxp.Data.Access.Query;
    using Elteno.Dxp.Data.Import;
    using Elteno.Dxp.Framework.ApplicationModel;
    using Elteno.Dxp.Framework.Services;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Internal.Utilities;
    using Elteno.Dxp.Internal.Utilities.Collections;

    using log4net;
    using Elteno.Dxp.Data.Access;

    /// <summary>
    /// Connector-specific where builder whose schema lookups, wrapper creation and post-build
    /// collection all work against one DataTableSchema and one connection.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class ConnectorWhereQueryParametersBuilder : DataOnDemandWhereQueryParametersBuilder
    {
        private static readonly ILog Log =
            LogManager.GetLogger(typeof(ConnectorWhereQueryParametersBuilder));

        /// <summary>
        /// Source of every column and named-parameter lookup; its Name qualifies each column
        /// reference in generated predicates.
        /// </summary>
        private readonly DataTableSchema schema;
        private readonly ManagedDataConnection dataConnection;

        /// <summary>
        /// Upper bound on the total number of tuple components a tuple filter may contain before it
        /// is dropped with a warning.
        /// </summary>
        private readonly int markingWhereClauseLimit;

        /// <summary>
        /// Filled only by PostBuild after a successful build, so it stays empty if the build failed
        /// or has not run.
        /// </summary>
        private readonly List<SqlExpression> filterExpressions = new List<SqlExpression>();
        /// <summary>
        /// Null until PostBuild runs with success; after that it is never null, even when no named
        /// parameters were supplied.
        /// </summary>
        private SqlParameterCollection parameters;

        /// <summary>
        /// The limit comes from the connection's SQL capabilities when that value is zero or more,
        /// otherwise from DataOptimizationSettings. For example, a capability of -1 falls back to
        /// the settings value, while a capability of 0 is used as is and makes every non-empty
        /// tuple filter exceed the limit.
        /// </summary>
        public ConnectorWhereQueryParametersBuilder(List<Pair<InputParameterSettings, DataRowReader>> inputArguments, DataOnDemandMetadata metadata, ManagedDataConnection dataConnection, DataTableSchema schema, ImportContext importContext)
            : base(inputArguments, metadata, dataConnection.Name, importContext)
        {
            this.dataConnection = dataConnection;
            this.schema = schema;
            var schemaLimit = dataConnection.ConsolidatedCapabilities.SqlQueryCapabilities
                .MaximumMarkingWhereClauseSize;
            markingWhereClauseLimit = schemaLimit >= 0 ? schemaLimit : importContext.RequireService<DataOptimizationSettings>()
                .MarkingWhereClauseLimit;
        }

        /// <summary>
        /// Exposes the live list, not a copy, so anything a caller adds here is included by
        /// BuildWhereExpression.
        /// </summary>
        public IList<SqlExpression> FilterExpressions
        {
            get
            {
                return filterExpressions;
            }
        }

        /// <summary>
        /// Read only after a successful build; before that it returns null.
        /// </summary>
        public SqlParameterCollection Parameters
        {
            get
            {
                return parameters;
            }
        }

        /// <summary>
        /// Folds the filters left to right into one AND chain typed Bool, so A, B, C gives
        /// AND(AND(A, B), C). A single filter is returned unwrapped, and an empty list yields null,
        /// meaning no where clause.
        /// </summary>
        public SqlExpression BuildWhereExpression()
        {
            if (FilterExpressions.Count == 1)
            {
                return FilterExpressions[0];
            }

            if (FilterExpressions.Count > 1)
            {
                SqlExpression last = FilterExpressions[0];
                for (int i = 1; i < FilterExpressions.Count; i++)
                {
                    last = SqlQueryFactory.CreateAndExpression(last, FilterExpressions[i], DataValueType.Bool);
                }

                return last;
            }

            return null;
        }

        /// <summary>
        /// Runs once the build ends; on failure nothing is collected and Parameters stays null.
        /// Each wrapper matches at most one of the two types, and wrappers of any other type are
        /// ignored.
        /// </summary>
        protected override void PostBuild(bool success)
        {
            if (success)
            {
                Dictionary<string, SqlParameterValue> paramValues = new Dictionary<string, SqlParameterValue>();
                foreach (WhereParameterWrapper parameter in WrappedParameters)
                {
                    var namedParameter = parameter as ConnectorNamedParamter;
                    var wherePredicate = parameter as ConnectorWhereParameter;
                    if (namedParameter != null)
                    {
                        // Dictionary.Add throws on a repeated name, so a named parameter may
                        // appear only once among the wrapped parameters.
                        paramValues.Add(namedParameter.Name, namedParameter.Value);
                    }
                    else if (wherePredicate != null)
                    {
                        filterExpressions.Add(wherePredicate.Expression);
                    }
                }

                // Created even from an empty dictionary, so a successful build always leaves
                // Parameters set.
                this.parameters = SqlQueryFactory.CreateParameterCollection(paramValues);
            }
        }

        #region Column lookup and escaping
        /// <summary>
        /// Matches on column id only; the column's schema object is not used.
        /// </summary>
        protected override bool ContainsColumn(string columnId)
        {
            DataColumnSchema dataColumnSchema;
            return schema.Columns.TryGet(columnId, out dataColumnSchema);
        }

        /// <summary>
        /// Returns the input untouched; filter values here are turned into typed constant
        /// expressions by GetConstants rather than escaped text.
        /// </summary>
        protected override string EscapeString(string value)
        {
            return value;
        }
        #endregion

        #region Columns
        /// <summary>
        /// The columnName argument is ignored; the id must exist in the schema or an
        /// ArgumentException is thrown. The returned wrapper carries the column's DataValueType,
        /// which later drives constant creation.
        /// </summary>
        protected override ExternalDataTypeWrapper GetColumnDataType(string columnId, string columnName)
        {
            DataColumnSchema dataColumnSchema;
            if (!schema.Columns.TryGet(columnId, out dataColumnSchema))
            {
                throw ExceptionHelper.Argument("{0} is not a valid column", columnId);
            }

            return new ConnectorExternalDataType(dataColumnSchema.ValueType);
        }
        #endregion

        #region Parameters

        /// <summary>
        /// Same lookup pattern as columns, but against the schema's named parameters; unknown names
        /// throw ArgumentException.
        /// </summary>
        protected override ExternalDataTypeWrapper GetNamedParameterDataType(string paramName)
        {
            DataTableNamedParameter namedParameter;
            if (!schema.NamedParameters.TryGet(paramName, out namedParameter))
            {
                throw ExceptionHelper.Argument("{0} is not a valid parameter", paramName);
            }

            return new ConnectorExternalDataType(namedParameter.ValueType);
        }

        protected override bool ContainsNamedParameter(string paramName)
        {
            DataTableNamedParameter namedParameter;
            return schema.NamedParameters.TryGet(paramName, out namedParameter);
        }

        /// <summary>
        /// Throws for an unknown name instead of returning false, so callers are expected to check
        /// ContainsNamedParameter first.
        /// </summary>
        protected override bool NamedParameterAllowsMultipleValues(string paramName)
        {
            DataTableNamedParameter namedParameter;
            if (!schema.NamedParameters.TryGet(paramName, out namedParameter))
            {
                throw ExceptionHelper.Argument("{0} is not a valid parameter", paramName);
            }

            return namedParameter.AllowsMultipleValues;
        }

        protected override bool ContainsProcedure(string procedureId)
        {
            throw ExceptionHelper.NotImplemented("Procedure parameters are not implemented (yet) for connectors");
        }

        protected override ExternalDataTypeWrapper GetProcedureParameterDataType(string procedureId, string procedureName, string paramName)
        {
            throw ExceptionHelper.NotImplemented("Procedure parameters are not implemented (yet) for connectors");
        }

        protected override bool ProcedureParameterAllowsNull(string procedureId, string procedureName, string paramName)
        {
            throw ExceptionHelper.NotImplemented("Procedure parameters are not implemented (yet) for connectors");
        }

        /// <summary>
        /// The cast requires the wrapper to be a ConnectorExternalDataType, as produced by this
        /// class's type lookups. The external type info is passed as null, so only the
        /// DataValueType describes the value.
        /// </summary>
        protected override WhereParameterWrapper CreateNamedParameter(string paramName, object[] valuesArray, ExternalDataTypeWrapper externalColumnExternalType)
        {
            DataValueType dataValueType = ((ConnectorExternalDataType)externalColumnExternalType).ExternalType;
            return new ConnectorNamedParamter(paramName, dataValueType, null, valuesArray);
        }

        protected override WhereParameterWrapper CreateReferencedParameter(string procedureId, string paramName, object[] valuesArray, ExternalDataTypeWrapper externalColumnExternalType)
        {
            throw ExceptionHelper.NotImplemented("Procedure parameters are not implemented for connectors");
        }
        #endregion

        #region Filters

        /// <summary>
        /// Builds one predicate on a schema column. Both set relations become an IN over every
        /// value, for example SetElement on column Qty with values 1, 2, 3 gives Qty IN (1, 2, 3).
        /// The two comparison relations need exactly one value, and any other relation throws
        /// NotImplemented.
        /// </summary>
        protected override WhereParameterWrapper CreateFilterParameter(ColumnFilterRelation relation, string columnId, object[] valuesArray, ExternalDataTypeWrapper externalColumnExternalType)
        {
            DataColumnSchema dataColumnSchema;
            if (!schema.Columns.TryGet(columnId, out dataColumnSchema))
            {
                throw ExceptionHelper.Argument("{0} is not a valid column", columnId);
            }

            // Qualified with the table name and given no value type, unlike the tuple builder,
            // which passes the column's ValueType.
            SqlColumnName leftExpression = SqlQueryFactory.CreateQualifiedColumnName(schema.Name, columnId, null);

            // Kept only for the error messages below.
            int length = valuesArray.Length;
            // The internal DataType decides which ConstantCreator visit method, and therefore
            // which cast, is applied to each raw value.
            DataType dataType = externalColumnExternalType.ToInternalDataType();
            SqlExpression expression;
            switch (relation)
            {
                case ColumnFilterRelation.SetElement:
                case ColumnFilterRelation.SetSingleElement:
                    expression = SqlQueryFactory.CreateInExpression(leftExpression, GetConstants(valuesArray, dataType), false, null);
                    break;

                case ColumnFilterRelation.LessThanOrEqualToExpression:
                {
                        if (valuesArray.Length != 1)
                        {
                            throw ExceptionHelper.InvalidOperation("Wrong number of arguments ({0}) for relation {1}.", length, relation);
                        }

                        // Index 0 is the only element, since the length was checked just above.
                        expression = SqlQueryFactory.CreateLessThanOrEqualExpression(leftExpression, GetConstants(valuesArray, dataType)[0], null);
                    }
                    break;

                case ColumnFilterRelation.GreaterThanOrEqualToExpression:
                {
                        if (valuesArray.Length != 1)
                        {
                            throw ExceptionHelper.InvalidOperation("Wrong number of arguments ({0}) for relation {1}.", length, relation);
                        }

                        expression = SqlQueryFactory.CreateGreaterThanOrEqualExpression(leftExpression, GetConstants(valuesArray, dataType)[0], null);
                    }
                    break;

                default:
                    throw ExceptionHelper.NotImplemented("Relation {0} not implemented.", relation);
            }

            return new ConnectorWhereParameter(expression);
        }

        /// <summary>
        /// Validates the column like the other filters, then produces a qualified IS NULL predicate
        /// with no value list.
        /// </summary>
        protected override WhereParameterWrapper CreateFilterParameterIsNull(string columnId)
        {
            DataColumnSchema dataColumnSchema;
            if (!schema.Columns.TryGet(columnId, out dataColumnSchema))
            {
                throw ExceptionHelper.Argument("{0} is not a valid column", columnId);
            }

            SqlColumnName leftExpression = SqlQueryFactory.CreateQualifiedColumnName(schema.Name, columnId, null);

            return new ConnectorWhereParameter(SqlQueryFactory.CreateIsNullExpression(leftExpression, null));
        }

        /// <summary>
        /// Folds the children left to right with one operator, so Or over A, B, C gives OR(OR(A,
        /// B), C). Every child must be a ConnectorWhereParameter or the cast throws, and an empty
        /// list fails on parameters[0]. Unlike BuildWhereExpression, these nodes get no value type.
        /// </summary>
        protected override WhereParameterWrapper CreateCompositeParameter(AndOrExpression expression, IList<WhereParameterWrapper> parameters)
        {
            SqlExpression last = ((ConnectorWhereParameter)parameters[0]).Expression;
            for (int i = 1; i < parameters.Count; i++)
            {
                if (expression == AndOrExpression.And)
                {
                    last = SqlQueryFactory.CreateAndExpression(last, ((ConnectorWhereParameter)parameters[i]).Expression, null);
                }
                else
                {
                    last = SqlQueryFactory.CreateOrExpression(last, ((ConnectorWhereParameter)parameters[i]).Expression, null);
                }
            }

            return new ConnectorWhereParameter(last);
        }

        /// <summary>
        /// GetService may return null, which is why the tuple builder calls the notification
        /// service with a null check.
        /// </summary>
        protected override ITupleFilterParameterBuilder CreateTupleBuilder(ImportContext importContext, IEnumerable<string> columnIds)
        {
            NotificationService notificationService = importContext.GetService<NotificationService>();
            return new ConnectorTupleParameterBuilder(schema, columnIds, markingWhereClauseLimit, notificationService);
        }
        #endregion

        #region Private types

        /// <summary>
        /// Carries a finished predicate; PostBuild routes it into the filter list.
        /// </summary>
        private sealed class ConnectorWhereParameter : WhereParameterWrapper
        {
            private readonly SqlExpression expression;
            public ConnectorWhereParameter(SqlExpression expression)
            {
                this.expression = expression;
            }

            public SqlExpression Expression
            {
                get
                {
                    return expression;
                }
            }
        }

        /// <summary>
        /// Carries a parameter name and its SqlParameterValue; PostBuild adds it to the parameter
        /// collection under Name.
        /// </summary>
        private sealed class ConnectorNamedParamter : WhereParameterWrapper
        {
            private readonly string name;
            private readonly SqlParameterValue value;

            public ConnectorNamedParamter(string name, DataValueType valueType, ExternalTypeInfo externalType, IEnumerable<object> values)
            {
                this.name = name;
                // For binary parameters each BinaryLargeObject becomes its byte array, and any
                // other value, including null, becomes a null entry, so blob, null, blob gives
                // bytes, null, bytes in the same order.
                if (valueType.TypeId == DataValueType.DataValueTypeId.BinaryType)
                {
                    List<byte[]> bytes = new List<byte[]>();
                    foreach (object value in values)
                    {
                        BinaryLargeObject blob = value as BinaryLargeObject;
                        if (blob == null)
                        {
                            bytes.Add(null);
                        }
                        else
                        {
                            bytes.Add(blob.GetBytes());
                        }
                    }

                    this.value = SqlQueryFactory.CreateParameterValue(valueType, externalType, bytes);
                }
                else
                {
                    this.value = SqlQueryFactory.CreateParameterValue(valueType, externalType, values);
                }
            }

            public string Name
            {
                get
                {
                    return this.name;
                }
            }

            public SqlParameterValue Value
            {
                get
                {
                    return this.value;
                }
            }
        }
        #endregion

        #region External type helpers

        /// <summary>
        /// Wraps the connector's DataValueType so the base class can ask for the internal type and
        /// whether values are strings.
        /// </summary>
        private sealed class ConnectorExternalDataType : ExternalDataTypeWrapper
        {
            private readonly DataValueType externalType;

            public ConnectorExternalDataType(DataValueType externalType)
            {
                this.externalType = externalType;
            }

            public DataValueType ExternalType
            {
                get
                {
                    return this.externalType;
                }
            }

            public override DataType ToInternalDataType()
            {
                return DataType.ToDataType(this.externalType);
            }

            /// <summary>
            /// True only for values equal to DataValueType.String.
            /// </summary>
            public override bool IsString()
            {
                return externalType.Equals(DataValueType.String);
            }
        }

        /// <summary>
        /// Converts each raw value to a constant expression by visiting the column's DataType,
        /// keeping input order and count.
        /// </summary>
        private static IList<SqlExpression> GetConstants(IEnumerable<object> valuesArray, DataType type)
        {
            List<SqlExpression> result = new List<SqlExpression>();
            foreach (object value in valuesArray)
            {
                result.Add(type.Accept(new ConstantCreator(value)));
            }

            return result;
        }

        /// <summary>
        /// Visitor that picks a typed constant factory from the data type. Each visit unboxes with
        /// a direct cast, so the boxed value must be exactly the matching CLR type: a boxed int
        /// visited as Real throws InvalidCastException, and a null for a value type throws.
        /// Undefined and binary types always throw.
        /// </summary>
        private sealed class ConstantCreator : IDataTypeVisitor<SqlExpression>
        {
            private readonly object constant;

            public ConstantCreator(object constant)
            {
                this.constant = constant;
            }

            public SqlExpression VisitUndefined()
            {
                throw new InvalidOperationException();
            }

            public SqlExpression VisitString()
            {
                return SqlQueryFactory.CreateValue((string)constant, DataValueType.String);
            }

            public SqlExpression VisitInteger()
            {
                return SqlQueryFactory.CreateValue((int)constant, DataValueType.Int);
            }

            public SqlExpression VisitReal()
            {
                return SqlQueryFactory.CreateValue((double)constant, DataValueType.Double);
            }

            public SqlExpression VisitDate()
            {
                // Date, DateTime and Time all expect a DateTime value and differ only in the
                // factory and value type used.
                return SqlQueryFactory.CreateDateValue((DateTime)constant, DataValueType.Date);
            }

            public SqlExpression VisitDateTime()
            {
                return SqlQueryFactory.CreateDateTimeValue((DateTime)constant, DataValueType.DateTime);
            }

            public SqlExpression VisitTime()
            {
                return SqlQueryFactory.CreateTimeValue((DateTime)constant, DataValueType.Time);
            }

            public SqlExpression VisitCurrency()
            {
                // Currency values are expected as decimal and produce a Decimal-typed constant.
                return SqlQueryFactory.CreateValue((decimal)constant, DataValueType.Decimal);
            }

            public SqlExpression VisitBinary()
            {
                throw this.NotSupported();
            }

            public SqlExpression VisitBoolean()
            {
                return SqlQueryFactory.CreateTruthValue((bool)constant, DataValueType.Bool);
            }

            public SqlExpression VisitLongInteger()
            {
                return SqlQueryFactory.CreateValue((long)constant, DataValueType.Long);
            }

            public SqlExpression VisitTimeSpan()
            {
                return SqlQueryFactory.CreateTimeSpanValue((TimeSpan)constant, DataValueType.TimeSpan);
            }

            public SqlExpression VisitSingleReal()
            {
                return SqlQueryFactory.CreateValue((float)constant, DataValueType.Float);
            }
            private InvalidOperationException NotSupported()
            {
                return new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Const value '{0}' not supported", constant.GetType()));
            }
        }
        #endregion

        #region Tuple parameters
        /// <summary>
        /// Collects one row-value tuple per BeginTuple/AddTupleComponent/FinishTuple sequence, then
        /// GetDisjuncts turns all of them into a single IN predicate. Robustness.Validate enforces
        /// the call order: a tuple must be finished before the next begins, and components may only
        /// be added inside an open tuple.
        /// </summary>
        private class ConnectorTupleParameterBuilder : ITupleFilterParameterBuilder
        {
            private readonly List<SqlExpression> tuples = new List<SqlExpression>();
            private readonly int tupleComponentLimit;
            private readonly NotificationService notificationService;
            private IList<SqlExpression> tupleComponents;
            /// <summary>
            /// Qualified column references built once from columnIds, in that order; they form the
            /// left-hand row of the IN predicate.
            /// </summary>
            private readonly IList<SqlExpression> leftExpressions;
            /// <summary>
            /// Counts components across all tuples and is never reset, so it measures the size of
            /// the whole IN list rather than one tuple.
            /// </summary>
            private int tupleComponentCount;

            public ConnectorTupleParameterBuilder(DataTableSchema schema, IEnumerable<string> columnIds, int tupleComponentLimit, NotificationService notificationService)
            {
                this.tupleComponentLimit = tupleComponentLimit;
                this.notificationService = notificationService;
                leftExpressions = new List<SqlExpression>();
                // An unknown column id throws ArgumentException here, before any tuple is added.
                foreach (var columnId in columnIds)
                {
                    DataColumnSchema dataColumnSchema;
                    if (!schema.Columns.TryGet(columnId, out dataColumnSchema))
                    {
                        throw ExceptionHelper.Argument("{0} is not a valid column", columnId);
                    }

                    SqlColumnName leftColumnName = SqlQueryFactory.CreateQualifiedColumnName(schema.Name, columnId, dataColumnSchema.ValueType);
                    leftExpressions.Add(leftColumnName);
                }
            }

            public void BeginTuple()
            {
                Robustness.Validate(tupleComponents == null, "FinishTuple has not been called.");
                this.tupleComponents = new List<SqlExpression>();
            }

            /// <summary>
            /// The columnId argument is not used; components are matched to columns only by the
            /// order in which they are added.
            /// </summary>
            public void AddTupleComponent(string columnId, object value, ExternalDataTypeWrapper externalType)
            {
                Robustness.Validate(tupleComponents != null, "BeginTuple has not been called.");
                var internalType = externalType.ToInternalDataType();
                // A null value becomes a NULL of the column's internal value type instead of going
                // through ConstantCreator, whose casts would fail on null for value types.
                if (value == null)
                {
                    tupleComponents.Add(SqlQueryFactory.CreateNull(internalType.DataValueType));
                }
                else
                {
                    tupleComponents.Add(ConnectorWhereQueryParametersBuilder.GetConstants(new[] { value }, internalType)[0]);
                }

                tupleComponentCount++;
            }

            public void FinishTuple()
            {
                Robustness.Validate(tupleComponents != null, "BeginTuple has not been called.");
                SqlRowValueExpression tuple = SqlQueryFactory.CreateRowValueExpression(tupleComponents);
                tuples.Add(tuple);
                // Resetting to null lets the next BeginTuple pass its validation.
                tupleComponents = null;
            }

            /// <summary>
            /// Returns at most one disjunct. If the total component count is above the limit, it
            /// logs, warns and returns an empty array. For example, with a limit of 1000, 400
            /// tuples of 3 columns give 1200 and are dropped, while 300 tuples give 900 and pass. A
            /// count equal to the limit passes.
            /// </summary>
            public IList<WhereParameterWrapper> GetDisjuncts()
            {
                if (tupleComponentCount > tupleComponentLimit)
                {
                    Log.DebugFormat(CultureInfo.InvariantCulture, "Failed processing {0} unique tuples (total component count: {1}, limit: {2}).", tuples.Count, tupleComponentCount, tupleComponentLimit);
                    notificationService?.AddWarningNotification(Properties.Resources.DataOnDemandNotLoadedTitle, Properties.Resources.DataOnDemandWhereQueryParametersBuilder_TooLargeWhereClause, null);
                    return Array.Empty<WhereParameterWrapper>();
                }

                Log.DebugFormat(CultureInfo.InvariantCulture, "{0} unique tuples. {1} total components.", tuples.Count, tupleComponentCount);
                // Compares the row of qualified columns against every collected tuple, so each
                // tuple must list its components in the same order as columnIds.
                SqlInOperator where = SqlQueryFactory.CreateInExpression(SqlQueryFactory.CreateRowValueExpression(leftExpressions), tuples, false, DataValueType.Bool);
                return new WhereParameterWrapper[] { new ConnectorWhereParameter(where) };
            }
        }
        #endregion
    }
}
