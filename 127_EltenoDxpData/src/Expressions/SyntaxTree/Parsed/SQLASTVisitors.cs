namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
    /// <summary>
    /// One method per select item node; the generic constant Visit lets implementations handle the
    /// value type without boxing.
    /// </summary>
    [Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
    internal interface IParsedSelectItemVisitor<T>
    {
        /// <summary>
        /// Generic over the constant's value type.
        /// </summary>
        T Visit<T2>(ParsedConstant<T2> constant);
        /// <summary>
        /// Operators, function calls and comparisons each have their own overload, so adding a node
        /// type means adding an overload here.
        /// </summary>
        T Visit(ParsedBinaryOperator binaryOperator);
        T Visit(ParsedUnaryOperator unaryOperator);
        T Visit(ParsedFunctionCall functionCall);
        T Visit(ParsedSearchComparisonOperator searchComparisonOperator);
        T Visit(ParsedNullComparison nullComparison);
        T Visit(ParsedCast cast);
        T Visit(ParsedSimpleCase simpleCase);
        T Visit(ParsedSearchedCase searchedCase);
        T Visit(ParsedColumnObject columnObject);
        /// <summary>
        /// Hierarchy objects are visited apart from column objects, as the type check categories
        /// keep hierarchies from combining with columns.
        /// </summary>
        T Visit(ParsedHierarchyObject hierachyObject);
        T Visit(ParsedSelectionObject selectionObject);
        T Visit(ParsedNullConstant nullConstant);
        /// <summary>
        /// Scalar subqueries are select items, so they appear here too.
        /// </summary>
        T Visit(ParsedScalarSubQuery subQuery);
        T Visit(ParsedInComparison inComparison);
        T Visit(ParsedSelectTupleComparison inComparison);
        T Visit(ParsedTuplesComparison inComparison);
        /// <summary>
        /// Low level column expressions bypass the parsed column model.
        /// </summary>
        T Visit(ParsedLowLevelColumnExpression expression);
        /// <summary>
        /// Applied after aggregation.
        /// </summary>
        T Visit(ParsedPostAggregatingExpression postAggregatingExpression);
        /// <summary>
        /// Definition columns are column identifiers used to tell areas in definition queries are unique. They do not
        /// need to be included in visit statements in order to be retrieved - the use only comes from serialization
        /// and analysis.
        /// </summary>
        T Visit(ParsedColumnNames columnNames);
        /// <summary>
        /// Subsets are similarly like column names, meta-instrumentation that are either unparsed at all, serialized
        /// or otherwise interpreted differently.
        /// 
        /// Subsets in particular are a part of early Data FLAT Query implementations, but doesn't affect how
        /// Evaluation of the query is done. They are however important when creating the Data FLAT Query templates
        /// to be able to serialize and restore just about every possible subset of a query.
        /// </summary>
        T Visit(ParsedSubsets subsets);
    }

    /// <summary>
    /// Void visitor for walking the whole parsed tree, statements and clauses included, not just
    /// select items.
    /// </summary>
    internal interface IParsedSqlAstVisitor
    {
        /// <summary>
        /// Statement-level nodes are visited here, unlike in the select item visitor.
        /// </summary>
        void Visit(ParsedSelectStatement selectStatement);
        void Visit(ParsedGroupByClause groupByClause);
        /// <summary>
        /// Generic over the constant's value type.
        /// </summary>
        void Visit<T>(ParsedConstant<T> constant);
        void Visit(ParsedFromClause fromClause);
        void Visit(ParsedBinaryOperator op);
        void Visit(ParsedUnaryOperator op);
        void Visit(ParsedFunctionCall fc);
        void Visit(ParsedSelectClause selectClause);
        void Visit(ParsedSearchComparisonOperator comparisonOperator);
        void Visit(ParsedWhereClause whereClause);
        void Visit(ParsedNullComparison comp);
        void Visit(ParsedCast cast);
        void Visit(ParsedWhenClause whenClause);
        void Visit(ParsedSimpleCase sc);
        void Visit(ParsedSearchedCase sc);
        void Visit(ParsedColumnObject columnObject);
        /// <summary>
        /// hierachyObject is spelled as in the other visitors.
        /// </summary>
        void Visit(ParsedHierarchyObject hierachyObject);
        /// <summary>
        /// View objects appear only in the full tree visitors.
        /// </summary>
        void Visit(ParsedViewObject viewObject);
        void Visit(ParsedHierarchyStatement hierarchy);
        void Visit(ParsedSelectionObject selectionObject);
        /// <summary>
        /// Aliases wrap select items in the select clause.
        /// </summary>
        void Visit(ParsedAlias alias);
        /// <summary>
        /// Unpivot and the plot expressions are specialised statement forms.
        /// </summary>
        void Visit(ParsedUnpivotExpression unpivot);
        void Visit(ParsedContinuousPlotExpression continuousPlotExpression);
        void Visit(ParsedCategoricalPlotExpression categoricalPlotExpression);
        void Visit(ParsedOrderByClause orderByClause);
        void Visit(ParsedSortSpecification sortSpecification);
        void Visit(ParsedNullConstant nullConstant);
        /// <summary>
        /// Join, union and inline table definitions make up the from-clause sources.
        /// </summary>
        void Visit(ParsedJoinDefinition joinDefinition);
        void Visit(ParsedUnionDefinition unionDefinition);
        void Visit(ParsedInlineTableDefinition inlineTableDefinition);
        void Visit(ParsedSubQuery subQuery);
        /// <summary>
        /// The create view expression is visited like any other node.
        /// </summary>
        void Visit(ParsedCreateViewExpression createViewExpression);
        void Visit(ParsedScalarSubQuery subQuery);
        void Visit(ParsedInComparison inComparison);
        void Visit(ParsedSelectTupleComparison comparison);
        void Visit(ParsedTuplesComparison comparison);
        /// <summary>
        /// Low level expression nodes.
        /// </summary>
        void Visit(ParsedLowLevelColumnExpression lowLevelExpression);
        /// <summary>
        /// Visited after aggregation.
        /// </summary>
        void Visit(ParsedPostAggregatingExpression postAggregatingExpression);

        /// <see cref="IParsedSelectItemVisitor{T}.Visit(ParsedColumnNames)"/>
        void Visit(ParsedColumnNames columnNames);
        /// <see cref="IParsedSelectItemVisitor{T}.Visit(ParsedSubsets)"/>
        void Visit(ParsedSubsets subsets);
    }

    /* Query visitors needed to implement a visitor pattern interface needed to
     * modify the ASTNode and thus used to edit the typechecked tree into an
     * evaluation-ready tree.
     */
    [Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
    internal interface IParsedSqlAstVisitor<T>
    {
        /// <summary>
        /// Value-returning form of the full tree visitor, used to rebuild the tree.
        /// </summary>
        T Visit(ParsedSelectStatement selectStatement);
        T Visit(ParsedGroupByClause groupByClause);
        /// <summary>
        /// Generic over the constant's value type.
        /// </summary>
        T Visit<T2>(ParsedConstant<T2> constant);
        T Visit(ParsedFromClause fromClause);
        T Visit(ParsedBinaryOperator binaryOperator);
        T Visit(ParsedUnaryOperator unaryOperator);
        T Visit(ParsedFunctionCall functionCall);
        T Visit(ParsedSelectClause selectClause);
        T Visit(ParsedSearchComparisonOperator searchComparisonOperator);
        T Visit(ParsedWhereClause whereClause);
        T Visit(ParsedNullComparison nullComparison);
        T Visit(ParsedCast cast);
        T Visit(ParsedWhenClause whenClause);
        T Visit(ParsedSimpleCase simpleCase);
        T Visit(ParsedSearchedCase searchedCase);
        /// <summary>
        /// Column objects.
        /// </summary>
        T Visit(ParsedColumnObject columnObject);
        /// <summary>
        /// Hierarchy objects.
        /// </summary>
        T Visit(ParsedHierarchyObject hierachyObject);
        /// <summary>
        /// View objects.
        /// </summary>
        T Visit(ParsedViewObject viewObject);
        T Visit(ParsedHierarchyStatement hierarchyStatement);
        T Visit(ParsedSelectionObject selectionObject);
        /// <summary>
        /// Aliases.
        /// </summary>
        T Visit(ParsedAlias alias);
        T Visit(ParsedUnpivotExpression unpivotExpression);
        T Visit(ParsedContinuousPlotExpression continuousPlotExpression);
        T Visit(ParsedCategoricalPlotExpression categoricalPlotExpression);
        T Visit(ParsedOrderByClause orderByClause);
        T Visit(ParsedSortSpecification sortSpecification);
        /// <summary>
        /// The null constant has its own node, separate from the generic constants.
        /// </summary>
        T Visit(ParsedNullConstant nullConstant);
        T Visit(ParsedJoinDefinition joinDefinition);
        T Visit(ParsedUnionDefinition unionDefinition);
        T Visit(ParsedInlineTableDefinition inlineTableDefinition);
        /// <summary>
        /// Subqueries in the from clause.
        /// </summary>
        T Visit(ParsedSubQuery subQuery);
        T Visit(ParsedCreateViewExpression createViewExpression);
        /// <summary>
        /// Scalar subqueries in expressions.
        /// </summary>
        T Visit(ParsedScalarSubQuery subQuery);
        /// <summary>
        /// Comparison variants.
        /// </summary>
        T Visit(ParsedInComparison inComparison);
        T Visit(ParsedSelectTupleComparison inComparison);
        T Visit(ParsedTuplesComparison inComparison);
        /// <summary>
        /// Low level column expressions.
        /// </summary>
        T Visit(ParsedLowLevelColumnExpression expression);
        /// <summary>
        /// Visited after aggregation.
        /// </summary>
        T Visit(ParsedPostAggregatingExpression postAggregatingExpression);

        /// <see cref="IParsedSelectItemVisitor{T}.Visit(ParsedColumnNames)"/>
        T Visit(ParsedColumnNames columnNames);
        /// <see cref="IParsedSelectItemVisitor{T}.Visit(ParsedSubsets)"/>
        T Visit(ParsedSubsets subsets);
    }
}
