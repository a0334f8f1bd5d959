using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Query
{
    /// <summary>
    /// Represents a instance of a value
    /// </summary>
    [DataAccessApi]
    public sealed class SqlParameterValue
    {
        /// <summary>
        /// The values are copied into a read-only list. Values is therefore never null when built
        /// through this constructor, and the caller's sequence can change later without effect.
        /// </summary>
        internal SqlParameterValue(DataValueType valueType, ExternalTypeInfo externalTypeInfo, IEnumerable<object> values)
        {
            ValueType = valueType;
            ExternalType = externalTypeInfo;
            Values = new List<object>(values).AsReadOnly();
        }

        /// <summary>
        /// A parameter of the single <paramref name="value"/>.
        /// </summary>
        internal SqlParameterValue(DataValueType valueType, ExternalTypeInfo externalTypeInfo, object value)
            : this(valueType, externalTypeInfo, new[] { value })
        {
        }

		/// <summary>
		/// Gets the data value type of this parameter.
		/// </summary>
		public DataValueType ValueType { get; }

        /// <summary>
        /// Gets the external type of this value.
        /// </summary>
        public ExternalTypeInfo ExternalType { get; }

		/// <summary>
        /// Gets the parameter values. Returns multiple values if the parameter is used in an in-list expression.
		/// </summary>
		public IList<object> Values { get; }

        /// <summary>
        /// Shortcut for creating constant values from the values of this parameter.
        /// </summary>
        public IEnumerable<SqlConstantValue> AsSqlConstantValues()
        {
            // This is lazy: each enumeration creates new constant nodes, one for each value, all
            // with this parameter's type and external type.
            return Values.Select(value => SqlQueryFactory.CreateConstantValue(value, ValueType, ExternalType));
        }

        /// <summary>
        /// Compares the structure of this parameter value with another one.
        /// </summary>
        public int StructuralCompareTo(SqlParameterValue right)
        {
            if (ValueType == null && right.ValueType != null)
                return -1;

            if (right.ValueType == null)
                return 1;

            // Ordering is by type id, then by the number of values, then value by value. Values
            // are compared through their ToString text with ordinal rules, so the order is
            // textual: 10 sorts before 9, because "10" < "9".
            int compareResult = ValueType.TypeId.CompareTo(right.ValueType.TypeId);

            if (compareResult != 0)
                return compareResult;

            if (Values == null)
            {
                if (right.Values != null)
                    return -1;
                return 0;
            }
            if (right.Values == null)
                return 1;

            // An in-list with fewer values sorts first. For example, 2 values come before 3,
            // whatever the values are.
            compareResult = Values.Count - right.Values.Count;
            if (compareResult != 0)
                return compareResult;

            using (IEnumerator<object> thisEnumerator = Values.GetEnumerator())
            using (IEnumerator<object> thatEnumerator = right.Values.GetEnumerator())
            {
                while (thisEnumerator.MoveNext())
                {
                    // The counts are equal, so both enumerators advance together.
                    thatEnumerator.MoveNext();

                    compareResult = StringComparer.Ordinal.Compare(thisEnumerator.Current.ToString(), thatEnumerator.Current.ToString());

                    if (compareResult != 0)
                        return compareResult;
                }
            }
            
            return 0;
        }
    }

    /// <summary>
    /// This class represents a SQL query.
    /// </summary>
    [DataAccessApi]
    public class SqlQuery : SqlTreeNode
    {
        internal SqlQuery(SqlSelectClause selectClause, SqlFromClause fromClause, SqlWhereClause whereClause, SqlGroupByClause groupByClause, SqlHavingClause havingClause, SqlOrderByClause orderByClause, SqlParameterCollection parameters)
        {
            // Select and from are required. Every other clause may be null, and the comparison
            // below handles that.
            Robustness.ValidateArgumentNotNull("selectClause", selectClause);
            Robustness.ValidateArgumentNotNull("fromClause", fromClause);

            SelectClause = selectClause;
            FromClause = fromClause;
            WhereClause = whereClause;
            GroupByClause = groupByClause;
            HavingClause = havingClause;
            OrderByClause = orderByClause;
            // Null parameters become an empty collection. Comparison and GetHashKeyComponents
            // iterate Parameters without a null check.
            Parameters = parameters ?? new SqlParameterCollection();
        }
        
        /// <summary>
        /// Gets the select clause.
        /// </summary>
        public SqlSelectClause SelectClause { get; }

        /// <summary>
        /// Gets the from clause.
        /// </summary>
        public SqlFromClause FromClause { get; }

        /// <summary>
        /// Gets the where clause.
        /// </summary>
        public SqlWhereClause WhereClause { get; }

        /// <summary>
        /// Gets the group by clause.
        /// </summary>
        public SqlGroupByClause GroupByClause { get; }

        /// <summary>
        /// Gets the having clause.
        /// </summary>
        public SqlHavingClause HavingClause { get; }

        /// <summary>
        /// Gets the order by clause.
        /// </summary>
        public SqlOrderByClause OrderByClause { get; }

        /// <summary>
        /// The parameters to the query.
        /// </summary>
        public SqlParameterCollection Parameters { get; }

        /// <summary>
        /// Returns the query formatted as text.
        /// </summary>
        /// <returns>The SQL query congruent with this object.</returns>
        public override string ToString()
        {
            // A new formatter is built on every call, and the text is not cached, so repeated
            // calls format the tree again.
            return new SqlQueryFormatter().FormatQuery(this);
        }

        /// <summary>
        /// Shortcut to get the strings with a common representation.
        /// </summary>
        public IEnumerable<string> GetHashKeyComponents()
        {
            // The formatted text comes first, then for each parameter its name, its type name and
            // the image of each value. For example, parameter "p" with values 1 and 2 gives: the
            // text, "p", the type name, image of 1, image of 2. The values must be included
            // because the text alone may not contain them.
            yield return ToString();
            foreach(KeyValuePair<string,SqlParameterValue> parameter in Parameters)
            {
                yield return parameter.Key;
                // ValueType must be non-null for every parameter that reaches this point.
                yield return parameter.Value.ValueType.TypeName;
                foreach(SqlConstantValue c in parameter.Value.AsSqlConstantValues())
                    yield return c.Image;
            }
        }

        #region SqlTreeNode Overrides

        /// <inheritdoc/>
        protected override void AcceptCore(SqlQueryVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <inheritdoc/>
        protected override T AcceptCore<T>(SqlQueryVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        /// <inheritdoc/>
        protected override int StructuralCompareToCore(SqlTreeNode right)
        {
            int compareResult = LexicalCompareTypeWith(right);
            if (compareResult != 0)
                return compareResult;

            return StructuralCompareToImpl((SqlQuery)right);
        }

        /// <summary>
        /// Clauses are compared in SQL order: select, from, where, group by, having, order by. For
        /// each optional clause, a missing clause sorts before a present one.
        /// </summary>
        int StructuralCompareToImpl(SqlQuery right)
        {
            int compareResult = SelectClause.StructuralCompareTo(right.SelectClause);
            if (compareResult != 0)
                return compareResult;

            compareResult = FromClause.StructuralCompareTo(right.FromClause);
            if (compareResult != 0)
                return compareResult;

            if (WhereClause == null)
            {
                if (right.WhereClause != null)
                    return -1;
            }
            else
            {
                if (right.WhereClause == null)
                    return 1;
                compareResult = WhereClause.StructuralCompareTo(right.WhereClause);
                if (compareResult != 0)
                    return compareResult;
            }

            if (GroupByClause == null)
            {
                if (right.GroupByClause != null)
                    return -1;
            }
            else
            {
                if (right.GroupByClause == null)
                    return 1;
                compareResult = GroupByClause.StructuralCompareTo(right.GroupByClause);
                if (compareResult != 0)
                    return compareResult;
            }

            if (HavingClause == null)
            {
                if (right.HavingClause != null)
                    return -1;
            }
            else
            {
                if (right.HavingClause == null)
                    return 1;
                compareResult = HavingClause.StructuralCompareTo(right.HavingClause);
                if (compareResult != 0)
                    return compareResult;
            }

            if (OrderByClause == null)
            {
                if (right.OrderByClause != null)
                    return -1;
            }
            else
            {
                if (right.OrderByClause == null)
                    return 1;
                compareResult = OrderByClause.StructuralCompareTo(right.OrderByClause);
                if (compareResult != 0)
                    return compareResult;
            }

            // Parameters are compared last, so two queries with the same shape but different
            // parameter values still come out unequal.
            return Parameters.StructuralCompareTo(right.Parameters);
        }
        #endregion
    }

    /// <summary>
    /// This class represents a right outer JOIN operation in a SQL query.
    /// </summary>
    [DataAccessApi]
    public class SqlRightOuterJoinOperation : SqlJoinOperation
    {
        /// <summary>
        /// All state and comparison come from SqlJoinOperation. This type only routes visitors to
        /// their right outer join overload.
        /// </summary>
        internal SqlRightOuterJoinOperation(SqlTableReference left, SqlTableReference right, SqlExpression condition) : base(left, right, condition)
        {
        }

        #region SqlTreeNode Overrides

        /// <inheritdoc/>
        protected override void AcceptCore(SqlQueryVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <inheritdoc/>
        protected override T AcceptCore<T>(SqlQueryVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }
        #endregion
    } 

    /// <summary>
    /// Class representing a row value expression.
    /// </summary>
    [DataAccessApi]
    public class SqlRowValueExpression : SqlExpression
    {
        /// <summary>
        /// A row value has no single expected type, so null is passed to the base.
        /// </summary>
        internal SqlRowValueExpression(IList<SqlExpression> valueExpressions) : base(null)
        {
            // The list is stored as given, not copied, and every comparison below reads
            // Components.
            Components = valueExpressions;
        }

        /// <summary>
        /// Gets the components of the row value expression.
        /// </summary>
        public IList<SqlExpression> Components { get; }

        #region SqlTreeNode Overrides

        /// <inheritdoc/>
        protected override void AcceptCore(SqlQueryVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <inheritdoc/>
        protected override T AcceptCore<T>(SqlQueryVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        /// <inheritdoc/>
        protected override int StructuralCompareToCore(SqlTreeNode right)
        {
            int compareResult = LexicalCompareTypeWith(right);
            if(compareResult != 0)
                return compareResult;
            
            return StructuralCompareToImpl((SqlRowValueExpression) right);
        }

        int StructuralCompareToImpl(SqlRowValueExpression right)
        {
            // Shared expression data such as the expected type is compared before the components.
            int compareResult = BaseStructuralCompareExpressions(right);
            if (compareResult != 0)
                return compareResult;

            compareResult = Components.Count - right.Components.Count;
            if (compareResult != 0)
                return compareResult;

            // The counts are already equal here, so the right iterator keeps pace with the left
            // one.
            IEnumerator<SqlExpression> thisIterator = Components.GetEnumerator();
            IEnumerator<SqlExpression> rightIterator = right.Components.GetEnumerator();

            while (thisIterator.MoveNext())
            {
                rightIterator.MoveNext();
                compareResult = thisIterator.Current.StructuralCompareTo(rightIterator.Current);
                if (compareResult != 0)
                    return compareResult;
            }

            return 0;
        }
        #endregion
    }

    /// <summary>
    /// This class represents the SQL92 searched case expression.
    /// </summary>
    [DataAccessApi]
    public class SqlSearchedCaseExpression : SqlExpression
    {
        /// <summary>
        /// The expected type is the type of the whole case result.
        /// </summary>
        internal SqlSearchedCaseExpression(IList<SqlWhenClause> whenClauses, SqlExpression elseClause, DataValueType expectedType) : base(expectedType)
        {
            // The when list is kept as given. ElseClause may be null when there is no ELSE.
            WhenClauses = whenClauses;
            ElseClause = elseClause;
        }

        /// <summary>
        /// Gets the when clause(s).
        /// </summary>
        public IList<SqlWhenClause> WhenClauses { get; }

        /// <summary>
        /// Gets the else clause.
        /// </summary>
        public SqlExpression ElseClause { get; }

        #region SqlTreeNode Overrides

        /// <inheritdoc/>
        protected override void AcceptCore(SqlQueryVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <inheritdoc/>
        protected override T AcceptCore<T>(SqlQueryVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        /// <inheritdoc/>
        protected override int StructuralCompareToCore(SqlTreeNode right)
        {
            int compareResult = LexicalCompareTypeWith(right);
            if (compareResult != 0)
                return compareResult;

            return StructuralCompareToImpl((SqlSearchedCaseExpression) right);
        }

        int StructuralCompareToImpl(SqlSearchedCaseExpression right)
        {
            int compareResult = BaseStructuralCompareExpressions(right);
            if(compareResult != 0)
                return compareResult;

            // With equal prefixes, fewer WHEN branches sort first. The branches are then compared
            // one by one in order.
            compareResult = WhenClauses.Count - right.WhenClauses.Count;
            if(compareResult != 0)
                return compareResult;

            IEnumerator<SqlWhenClause> thisIterator = WhenClauses.GetEnumerator();
            IEnumerator<SqlWhenClause> rightIterator = right.WhenClauses.GetEnumerator();
            
            while(thisIterator.MoveNext())
            {
                rightIterator.MoveNext();
                compareResult = thisIterator.Current.StructuralCompareTo(rightIterator.Current);
                if(compareResult != 0)
                    return compareResult;
            }

            // A case with no ELSE sorts before one that has an ELSE. Two cases with no ELSE and
            // matching branches are equal.
            if(ElseClause == null)
            {
                if(right.ElseClause == null)
                    return 0;
                return -1;
            }

            if(right.ElseClause == null)
                return 1;

            return ElseClause.StructuralCompareTo(right.ElseClause);
        }
        #endregion
    }

    /// <summary>
    /// This class represents a SQL query select clause.
    /// </summary>
    [DataAccessApi]
    public sealed class SqlSelectClause : SqlTreeNode
    {
        /// <summary>
        /// A select clause with no columns, no DISTINCT and no TOP.
        /// </summary>
        internal SqlSelectClause() : this(Array.Empty<SqlColumnReference>(), false, null)
        {
        }

        internal SqlSelectClause(IList<SqlColumnReference> columns, bool distinct, int? topClause = null)
        {
            // The columns are copied into a read-only list, and null becomes empty, so Columns is
            // never null.
            Columns = new List<SqlColumnReference>(columns ?? Array.Empty<SqlColumnReference>()).AsReadOnly();
            Distinct = distinct;
            TopClause = topClause;
        }

        /// <summary>
        /// Gets the columns (or named expressions) to be retrieved by the query.
        /// </summary>
        public IList<SqlColumnReference> Columns { get; }

        /// <summary>
        /// Gets whether the DISTINCT values should be used.
        /// </summary>
        public bool Distinct { get; }

        /// <summary>
        /// Gets the TOP clause.
        /// </summary>
        public int? TopClause { get; }

        #region SqlTreeNode Overrides

        /// <inheritdoc/>
        protected override void AcceptCore(SqlQueryVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <inheritdoc/>
        protected override T AcceptCore<T>(SqlQueryVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        /// <inheritdoc/>
        protected override int StructuralCompareToCore(SqlTreeNode right)
        {
            int compareResult = LexicalCompareTypeWith(right);
            if(compareResult != 0)
                return compareResult;
            
            return StructuralCompareToImpl((SqlSelectClause) right);
        }

        int StructuralCompareToImpl(SqlSelectClause right)
        {
            // A non-DISTINCT clause sorts before a DISTINCT one, because false orders before true.
            int compareResult = Distinct.CompareTo(right.Distinct);
            if (compareResult != 0)
                return compareResult;

            // A clause without TOP sorts before any clause with TOP. Two TOP values are ordered by
            // their difference, so TOP 5 sorts before TOP 10.
            if (TopClause.HasValue)
            {
                if (right.TopClause.HasValue)
                {
                    compareResult = TopClause.Value - right.TopClause.Value;
                    if (compareResult != 0)
                        return compareResult;
                }
                else
                    return 1;
            }
            else
                if (right.TopClause.HasValue)
                    return -1;

            // The column lists are compared last: by count first, then column by column in select
            // order.
            compareResult = Columns.Count - right.Columns.Count;
            if(compareResult != 0)
                return compareResult;

            IEnumerator<SqlColumnReference> thisIterator = Columns.GetEnumerator();
            IEnumerator<SqlColumnReference> rightIterator = right.Columns.GetEnumerator();

            while (thisIterator.MoveNext())
            {
                rightIterator.MoveNext();
                compareResult = thisIterator.Current.StructuralCompareTo(rightIterator.Current);
                if (compareResult != 0)
                    return compareResult;
            }

            return 0;
        }
        #endregion
    }

    /// <summary>
    /// Class representing a select table reference.
    /// </summary>
    [DataAccessApi]
    public class SqlSelectTableReference : SqlTableReference
    {
        internal SqlSelectTableReference(SqlQuery query)
        {
            // A derived table needs a query. Comparison calls Query without a null check.
            Robustness.ValidateArgumentNotNull("query", query);
            Query = query;
        }

        /// <summary>
        /// Gets the query that represents the derived table.
        /// </summary>
        public SqlQuery Query { get; }

        #region SqlTreeNode Overrides

        /// <inheritdoc/>
        protected override void AcceptCore(SqlQueryVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <inheritdoc/>
        protected override T AcceptCore<T>(SqlQueryVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        /// <inheritdoc/>
        protected override int StructuralCompareToCore(SqlTreeNode right)
        {
            int compareResult = LexicalCompareTypeWith(right);
            if(compareResult != 0)
                return compareResult;
            
            return StructuralCompareToImpl((SqlSelectTableReference) right);
        }

        int StructuralCompareToImpl(SqlSelectTableReference right)
        {
            // Two derived tables are equal exactly when their queries are structurally equal.
            return Query.StructuralCompareTo(right.Query);
        }

        #endregion
    }

    /// <summary>
    /// This class represents a set function call.
    /// </summary>
    [DataAccessApi]
    public class SqlSetFunctionCall : SqlExpression
    {
        /// <summary>
        /// Value and first must match how the algorithm names are defined in DataPropertyAlgorithm and DataPropertyClass.
        /// </summary>
        public const string First = "FIRST";

        /// <summary>
        /// Value and last must match how the algorithm names are defined in DataPropertyAlgorithm and DataPropertyClass.
        /// </summary>
        public const string Last = "LAST";

        /// <summary>
        /// Value and default must match how the algorithm names are defined in DataPropertyAlgorithm and DataPropertyClass.
        /// </summary>
        public const string Default = "DEFAULT";

        /// <summary>
        /// Value and min must match how the algorithm names are defined in DataPropertyAlgorithm and DataPropertyClass.
        /// </summary>
        public const string Min = "MIN";

        /// <summary>
        /// Value and max must match how the algorithm names are defined in DataPropertyAlgorithm and DataPropertyClass.
        /// </summary>
        public const string Max = "MAX";

        /// <summary>
        /// Value and UniqueConcatenate must match how the algorithm names are defined in DataPropertyAlgorithm and DataPropertyClass.
        /// </summary>
        public const string UniqueConcatenate = "UNIQUECONCATENATE";

        /// <summary>
        /// Value and Count must match how the algorithm names are defined in DataPropertyAlgorithm and DataPropertyClass.
        /// </summary>
        public const string Count = "COUNT";

        /// <summary>
        /// The name is stored as given. It is compared ordinally, so "COUNT" and "count" are
        /// different functions.
        /// </summary>
        internal SqlSetFunctionCall(string name, IList<SqlExpression> parameters, bool distinct, DataValueType expectedType)
            : base(expectedType)
        {
            Name = name;
            Parameters = parameters;
            Distinct = distinct;
        }

        /// <summary>
        /// Gets the first parameter. Will be null if <see cref="Parameters"/> is empty.
        /// </summary>
        public SqlExpression Parameter
        {
            get
            {
                if (Parameters.Count == 0)
                    return null;

                // Parameter is only meant for calls with zero or one argument. With two or more
                // arguments, validation fails here instead of returning the first one.
                Robustness.Validate(Parameters.Count == 1, "Only supported for 0 or 1 parameter.");
                return Parameters[0];
            }
        }

        /// <summary>
        /// Gets the parameters.
        /// </summary>
        public IList<SqlExpression> Parameters { get; }

        /// <summary>
        /// Gets whether the distinct parameter is set.
        /// </summary>
        public bool Distinct { get; }

        /// <summary>
        /// Gets the name of this set function.
        /// </summary>
        public string Name { get; }

        #region SqlTreeNode Overrides

        /// <inheritdoc/>
        protected override void AcceptCore(SqlQueryVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <inheritdoc/>
        protected override T AcceptCore<T>(SqlQueryVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        /// <inheritdoc/>
        protected override int StructuralCompareToCore(SqlTreeNode right)
        {
            int compareResult = LexicalCompareTypeWith(right);
            if(compareResult != 0)
                return compareResult;
            
            return StructuralCompareToImpl((SqlSetFunctionCall) right);
        }

        int StructuralCompareToImpl(SqlSetFunctionCall right)
        {
            int compareResult = BaseStructuralCompareExpressions(right);
            if (compareResult != 0)
                return compareResult;

            // The order is: shared expression data, then the function name, then DISTINCT, then
            // the arguments.
            compareResult = StringComparer.Ordinal.Compare(Name, right.Name);
            if (compareResult != 0)
                return compareResult;

            compareResult = Distinct.CompareTo(right.Distinct);
            if (compareResult != 0)
                return compareResult;

            // Fewer arguments sort first. Equal counts are then compared argument by argument by
            // index.
            if (Parameters.Count < right.Parameters.Count)
                return -1;
            if (Parameters.Count > right.Parameters.Count)
                return 1;

            for (int i = 0; i < Parameters.Count; i++)
            {
                compareResult = Parameters[i].StructuralCompareTo(right.Parameters[i]);
                if (compareResult != 0)
                    return compareResult;
            }
            return 0;
        }
        #endregion
    }

    /// <summary>
    /// This class represents a simple case expression in a SQL query.
    /// </summary>
    [DataAccessApi]
    public class SqlSimpleCaseExpression : SqlExpression
    {
        /// <summary>
        /// The expression being tested is stored as Condition. Each WHEN value is matched against
        /// it.
        /// </summary>
        internal SqlSimpleCaseExpression(SqlExpression expression, IList<SqlWhenClause> whenClauses, SqlExpression elseClause, DataValueType expectedType) : base(expectedType)
        {
            Condition = expression;
            WhenClauses = whenClauses;
            ElseClause = elseClause;
        }

        /// <summary>
        /// Gets the condition.
        /// </summary>
        public SqlExpression Condition { get; }
        
        /// <summary>
        /// Gets the when clause(s).
        /// </summary>
        public IList<SqlWhenClause> WhenClauses { get; }

        /// <summary>
        /// Gets the else clause.
        /// </summary>
        public SqlExpression ElseClause { get; }

        #region SqlTreeNode Overrides

        /// <inheritdoc/>
        protected override void AcceptCore(SqlQueryVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <inheritdoc/>
        protected override T AcceptCore<T>(SqlQueryVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        /// <inheritdoc/>
        protected override int StructuralCompareToCore(SqlTreeNode right)
        {
            int compareResult = LexicalCompareTypeWith(right);
            if(compareResult != 0)
                return compareResult;

            return StructuralCompareToImpl((SqlSimpleCaseExpression) right);
        }

        int StructuralCompareToImpl(SqlSimpleCaseExpression right)
        {
            int compareResult = BaseStructuralCompareExpressions(right);
            if(compareResult != 0)
                return compareResult;

            // Condition is compared without a null check, so it must be present whenever two
            // simple cases are compared.
            compareResult = Condition.StructuralCompareTo(right.Condition);
            if(compareResult != 0)
                return compareResult;

            compareResult = WhenClauses.Count - right.WhenClauses.Count;
            if(compareResult != 0)
                return compareResult;

            IEnumerator<SqlWhenClause> thisIterator = WhenClauses.GetEnumerator();
            IEnumerator<SqlWhenClause> rightIterator = right.WhenClauses.GetEnumerator();
            
            while(thisIterator.MoveNext())
            {
                rightIterator.MoveNext();
                compareResult = thisIterator.Current.StructuralCompareTo(rightIterator.Current);
                if(compareResult != 0)
                    return compareResult;
            }

            // A case with no ELSE sorts before one that has an ELSE.
            if(ElseClause == null)
            {
                if(right.ElseClause == null)
                    return 0;
                return -1;
            }

            if(right.ElseClause == null)
                return 1;

            return ElseClause.StructuralCompareTo(right.ElseClause);
        }
        #endregion
    }

    /// <summary>
    /// Class representing a string value, as derived from typed string.
    /// </summary>
    [DataAccessApi]
    public sealed class SqlStringValue : SqlConstantValue
    {
        internal SqlStringValue(string value, DataValueType expectedType, ExternalTypeInfo expectedExternalType) : base(expectedType, expectedExternalType)
        {
            // Null becomes the empty string, so null and "" give the same node. Value, BoxedValue
            // and Image are never null.
            Value = value ?? string.Empty;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        public string Value { get; }

        /// <inheritdoc/>
        public override object BoxedValue
        {
            get
            {
                return Value;
            }
        }

        /// <inheritdoc/>
        public override string Image
        {
            get
            {
                // The image is the raw text, with no quoting or escaping added here.
                return Value;
            }
        }

        /// <inheritdoc/>
        public override SqlConstantValue CopyWith(ExternalTypeInfo expectedExternalType)
        {
            // Only the external type changes. The value and the expected type carry over.
            return new SqlStringValue(Value, ExpectedType, expectedExternalType);
        }

        #region SqlTreeNode Overrides

        /// <inheritdoc/>
        protected override void AcceptCore(SqlQueryVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <inheritdoc/>
        protected override T AcceptCore<T>(SqlQueryVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        /// <inheritdoc/>
        protected override int StructuralCompareToCore(SqlTreeNode right)
        {
            int compareResult = LexicalCompareTypeWith(right);
            if (compareResult != 0)
                return compareResult;

            return StructuralCompareToImpl((SqlStringValue) right);
        }

        private int StructuralCompareToImpl(SqlStringValue right)
        {
            int compareResult = BaseStructuralCompareConstantValues(right);
            if (compareResult != 0)
                return compareResult;

            // Two strings that match in type data compare ordinally, so "B" sorts before "a".
            return StringComparer.Ordinal.Compare(Value, right.Value);
        }
        #endregion
    }

    /// <summary>
    /// This class represents a SQL subquery.
    /// </summary>
    [DataAccessApi]
    public class SqlSubquery : SqlExpression
    {
        /// <summary>
        /// The expected type is taken from the query itself. See ExtractExpectedType.
        /// </summary>
        internal SqlSubquery(SqlQuery query)
            : this(query, ExtractExpectedType(query))
        {
        }

        internal SqlSubquery(SqlQuery query, DataValueType expectedType)
            : base(expectedType)
        {
            Query = query;
        }

        /// <summary>
        /// Gets the query.
        /// </summary>
        public SqlQuery Query { get; }

        #region SqlTreeNode Overrides

        /// <inheritdoc/>
        protected override void AcceptCore(SqlQueryVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <inheritdoc/>
        protected override T AcceptCore<T>(SqlQueryVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        /// <inheritdoc/>
        protected override int StructuralCompareToCore(SqlTreeNode right)
        {
            int compareResult = LexicalCompareTypeWith(right);
            if(compareResult != 0)
                return compareResult;
            
            return StructuralCompareToImpl((SqlSubquery) right);
        }
        #endregion

        /// <summary>
        /// A type is inferred only from a select with exactly one column, whose expression's type
        /// becomes the subquery's type. Any other column count, or a null query, gives null.
        /// </summary>
        static DataValueType ExtractExpectedType(SqlQuery query)
        {
            if (query == null || query.SelectClause.Columns.Count != 1)
                return null;

            return query.SelectClause.Columns[0].Expression.ExpectedType;
        }

        int StructuralCompareToImpl(SqlSubquery right)
        {
            int compareResult = BaseStructuralCompareExpressions(right);
            if(compareResult != 0)
                return compareResult;

            // Query is compared without a null check. Only the inferring constructor checks for a
            // null query.
            return Query.StructuralCompareTo(right.Query);
        }
    }

    /// <summary>
    /// Class representing a subquery table reference.
    /// </summary>
    [DataAccessApi]
    public class SqlSubqueryTableReference : SqlTableReference
    {
        internal SqlSubqueryTableReference(SqlTableReference subquery, string alias)
        {
            // The inner reference is required. The alias defaults to empty, so a missing alias and
            // "" compare equal.
            Robustness.ValidateArgumentNotNull("subquery", subquery);
            Subquery = subquery;
            Alias = alias ?? string.Empty;
        }

		/// <summary>
        /// Gets the query that represents the derived table.
		/// </summary>
        public SqlTableReference Subquery { get; }

        /// <summary>
        /// Gets the alias for the derived table.
        /// </summary>
        public string Alias { get; }

        #region SqlTreeNode Overrides

        /// <inheritdoc/>
        protected override void AcceptCore(SqlQueryVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <inheritdoc/>
        protected override T AcceptCore<T>(SqlQueryVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        /// <inheritdoc/>
        protected override int StructuralCompareToCore(SqlTreeNode right)
        {
            int compareResult = LexicalCompareTypeWith(right);
            if(compareResult != 0)
                return compareResult;
            
            return StructuralCompareToImpl((SqlSubqueryTableReference) right);
        }

        private int StructuralCompareToImpl(SqlSubqueryTableReference right)
        {
            int compareResult = Subquery.StructuralCompareTo(right.Subquery);
            if(compareResult != 0)
                return compareResult;

            // The alias is compared only when the inner references are equal, and ordinally, so
            // case matters.
            return StringComparer.Ordinal.Compare(Alias, right.Alias);
        }

        #endregion
    }

    /// <summary>
    /// This class represents a system specific CAST operation in a SQL query.
    /// </summary>
    [DataAccessApi]
    public class SqlSystemSpecificCastExpression : SqlExpression
    {        
        /// <summary>
        /// DataType is the target type written as text for the database system. ExpectedType is the
        /// type this layer gives the result.
        /// </summary>
        internal SqlSystemSpecificCastExpression(SqlExpression expression, string dataType, DataValueType expectedType) : base(expectedType)
        {
            Expression = expression;
            DataType = dataType;
        }

        /// <summary>
        /// Gets the expression to convert.
        /// </summary>
        public SqlExpression Expression { get; }

        /// <summary>
        /// Gets the data type to convert the expression to.
        /// </summary>
        public string DataType { get; }

        #region SqlTreeNode Overrides

        /// <inheritdoc/>
        protected override void AcceptCore(SqlQueryVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <inheritdoc/>
        protected override T AcceptCore<T>(SqlQueryVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        /// <inheritdoc/>
        protected override int StructuralCompareToCore(SqlTreeNode right)
        {
            int compareResult = LexicalCompareTypeWith(right);
            if (compareResult != 0)
                return compareResult;

            return StructuralCompareToImpl((SqlSystemSpecificCastExpression) right);
        }

        private int StructuralCompareToImpl(SqlSystemSpecificCastExpression right)
        {
            int compareResult = BaseStructuralCompareExpressions(right);
            if (compareResult != 0)
                return compareResult;

            compareResult = Expression.StructuralCompareTo(right.Expression);
            if (compareResult != 0)
                return compareResult;

            // Target type names are compared ordinally, so spellings that differ only in case
            // count as different casts.
            return StringComparer.Ordinal.Compare(DataType, right.DataType);
        }
        #endregion
    }

    /// <summary>
    /// This class represents a table name in a SQL query.
    /// </summary>
    [DataAccessApi]
    public class SqlTableName : SqlTreeNode
    {
        internal SqlTableName(string name)
        {
            // A null name is rejected here, and comparison relies on Name being present.
            Robustness.ValidateArgumentNotNull("name", name);
            Name = name;
        }

        /// <summary>
        /// Gets the table name.
        /// </summary>
        public string Name { get; }

        #region SqlTreeNode Overrides

        /// <inheritdoc/>
        protected override void AcceptCore(SqlQueryVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <inheritdoc/>
        protected override T AcceptCore<T>(SqlQueryVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        /// <inheritdoc/>
        protected override int StructuralCompareToCore(SqlTreeNode right)
        {
            int compareResult = LexicalCompareTypeWith(right);
            if(compareResult != 0)
                return compareResult;

            return StructuralCompareToImpl((SqlTableName) right);
        }

        private int StructuralCompareToImpl(SqlTableName right)
        {
            // Table names are compared ordinally and case-sensitively.
            return StringComparer.Ordinal.Compare(Name, right.Name);
        }
        #endregion
    }

    /// <summary>
    /// This class represents a table reference in a SQL query.
    /// </summary>
    [DataAccessApi]
    public class SqlTableNameReference : SqlTableReference
    {
        internal SqlTableNameReference(SqlTableName tableName, string alias)
        {
            Robustness.ValidateArgumentNotNull("tableName", tableName);
            TableName = tableName;
            // A null alias becomes empty, so Alias is never null when it is compared or formatted.
            Alias = alias ?? string.Empty;
        }

        /// <summary>
        /// Gets the table name.
        /// </summary>
        public SqlTableName TableName { get; }

        /// <summary>
        /// Gets the alias name, defaults to empty string.
        /// </summary>
        public string Alias { get; }

        #region SqlTreeNode Overrides

        /// <inheritdoc/>
        protected override void AcceptCore(SqlQueryVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <inheritdoc/>
        protected override T AcceptCore<T>(SqlQueryVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        /// <inheritdoc/>
        protected override int StructuralCompareToCore(SqlTreeNode right)
        {
            int compareResult = LexicalCompareTypeWith(right);
            if(compareResult != 0)
                return compareResult;

            return StructuralCompareToImpl((SqlTableNameReference) right);
        }

        private int StructuralCompareToImpl(SqlTableNameReference right)
        {
            // The table name is compared first, then the alias. The same table under two aliases
            // gives two different references.
            int compareResult = TableName.StructuralCompareTo(right.TableName);
            if(compareResult != 0)
                return compareResult;
            return StringComparer.Ordinal.Compare(Alias, right.Alias);
        }
        #endregion
    }

    /// <summary>
    /// This abstract class represents a table reference in a SQL query.
    /// </summary>
    [DataAccessApi]
    public abstract class SqlTableReference : SqlTreeNode
    {
        /// <summary>
        /// Constructor used by derived classes.
        /// </summary>
        protected SqlTableReference()
        {
        }
    }

    /// <summary>
    /// Base class for time related constant values.
    /// </summary>
    [DataAccessApi]
    public abstract class SqlTimeRelatedConstantValue : SqlConstantValue
    {
        /// <inheritdoc/>
        protected SqlTimeRelatedConstantValue(DateTime value, DataValueType expectedType, ExternalTypeInfo expectedExternalType) : base(expectedType, expectedExternalType)
        {
            // The DateTime is stored as given, and its Kind is kept unchanged.
            Value = value;
        }

        /// <summary>
        /// Gets the value of the instance.
        /// </summary>
        public DateTime Value { get; }

        /// <inheritdoc/>
        public override object BoxedValue
        {
            get
            {
                return Value;
            }
        }
    }

    /// <summary>
    /// This class represents a timespan type.
    /// </summary>
    [DataAccessApi]
    public class SqlTimeSpanType : SqlDataType
    {
        internal SqlTimeSpanType()
        {
        }
            
        /// <summary>
        /// Gets the name of the SQL data type.
        /// </summary>
        public override string TypeName { get { return "TIMESPAN"; } }

        #region SqlTreeNode Overrides

        /// <inheritdoc/>
        protected override void AcceptCore(SqlQueryVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <inheritdoc/>
        protected override T AcceptCore<T>(SqlQueryVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }
        #endregion
    }
}
