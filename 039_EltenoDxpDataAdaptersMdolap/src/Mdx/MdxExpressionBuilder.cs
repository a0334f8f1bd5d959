using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx
{
    /// <summary>
    /// Translates query expressions to MDX.
    /// </summary>
    internal class MdxExpressionBuilder : QueryVisitor
    {
        private const string TrueStatement = "1 = 1";
        private readonly Stack<string> stack = new Stack<string>();
        #region Additional properties for assisting specific member inclusion.

        /// <summary>
        /// Gets the non-empty measure names list.
        /// </summary>
        /// <value>The non-empty measure names list.</value>
        protected IList<string> MeasureNamesForNonEmpty { get; private set; }

        /// <summary>
        /// Gets the group by hierarchy names list.
        /// </summary>
        /// <value>The group by hierarchy unique name list.</value>
        protected IList<string> GroupByHierarchyNames { get; private set; }

        /// <summary>
        /// Gets the filter expressions list.
        /// </summary>
        /// <value>The filter expressions list.</value>
        protected IList<Expression> FilterExpressions { get; private set; }

        /// <summary />
        protected virtual string CurrentMemberNameSuffix
        {
            get { return string.Empty; }
        }
        #endregion

        #region MdExpressionBuilder methods

        /// <summary>
        /// Translates the specified expression to MDX and returns the result.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <param name="measureNamesForNonEmptyList">The measure names for non empty list.</param>
        /// <param name="groupByHierarchyNamesList">The hierarchy unique names.</param>
        /// <param name="filterExpressions">The filter expressions.</param>
        /// <returns>The result of the translation.</returns>
        public virtual string Translate(
            Expression expression,
            IList<string> measureNamesForNonEmptyList = null,
            IList<string> groupByHierarchyNamesList = null,
            IList<Expression> filterExpressions = null)
        {
            // The stack is reset so any leftovers from an earlier failed translation cannot leak
            // into this result.
            this.stack.Clear();
            // Null lists are replaced with empty ones so the helpers can call Contains and Any
            // without null checks.
            this.MeasureNamesForNonEmpty = measureNamesForNonEmptyList ?? new List<string>();
            this.GroupByHierarchyNames = groupByHierarchyNamesList ?? new List<string>();
            this.FilterExpressions = filterExpressions ?? new List<Expression>();

            // Every visitor pushes exactly one string, so popping once after the root visit yields
            // the complete translation.
            return AcceptAndPop(expression);
        }

        /// <summary>
        /// Visits the specified node.
        /// </summary>
        /// <param name="node">The node.</param>
        public override void Visit(Flag node)
        {
            this.stack.Push(node.Value);
        }

        #region Expressions

        public override void Visit(SetDefinitionExpression node)
        {
            // The aliased set is emitted as "(expr) AS alias".
            PushFormattedInvariant("({0}) AS {1}", AcceptAndPop(node.Expression), node.AliasName);
        }

        public override void Visit(IsExpression node)
        {
            AppendBinaryExpression(node);
        }

        public override void Visit(IsNullExpression node)
        {
            PushFormattedInvariant("{0} IS NULL", AcceptAndPop(node.Left));
        }

        public override void Visit(InHierarchyLevelMembersExpression node)
        {
            // The filter can only be tested against CURRENTMEMBER on an axis that is grouped by
            // this hierarchy. Otherwise, or when no members are listed, the neutral "1 = 1" is
            // pushed, and AppendBinaryExpression then drops it.
            if (!IsGroupingBy(node.Left.HierarchyUniqueName) || !node.Right.Any())
            {
                this.stack.Push(TrueStatement);
                return;
            }

            var level = node.Right.First().OwnerLevel.Level;
            // A member matches when it is the current member's ancestor or descendant at the level
            // of the listed members. The doubled braces are escapes that produce literal MDX set
            // braces. Only the first listed member's level is used, so all members are assumed to
            // share one level.
            const string Clause = @"{0}COUNT(INTERSECT({{ANCESTOR({1}.CURRENTMEMBER, {2}), DESCENDANTS({1}.CURRENTMEMBER, {2})}}, {{{3}}})) > 0";
            PushFormattedInvariant(
                Clause,
                node.Negated ? "NOT " : string.Empty,
                level.ParentHierarchy.UniqueIdentifier,
                level.MdxGroupByLevelName,
                string.Join(", ", AcceptAndPop(node.Right)));
        }

        public override void Visit(IsHierarchyLevelMemberExpression node)
        {
            if (!IsGroupingBy(node.Right.Hierarchy.UniqueName))
            {
                this.stack.Push(TrueStatement);
                return;
            }

            var level = node.Right.OwnerLevel.Level;
            // A multi-level hierarchy needs the ancestor/descendant test to compare across levels.
            // A single-level hierarchy can compare the current member directly with IS.
            if (level.ParentHierarchy.Levels.Count > 1)
            {
                const string Clause = @"{0}COUNT(INTERSECT({{ANCESTOR({1}.CURRENTMEMBER, {2}), DESCENDANTS({1}.CURRENTMEMBER, {2})}}, {3})) > 0";
                PushFormattedInvariant(
                    Clause,
                    node.Negated ? "NOT " : string.Empty,
                    level.ParentHierarchy.UniqueIdentifier,
                    level.UniqueIdentifier,
                    node.Right.UniqueName);
            }
            else
            {
                // Format arguments are used out of order. {3} is the name suffix, applied to both
                // the current member and the target member, so subclasses can compare on a member
                // property instead.
                PushFormattedInvariant("{0}{1}.CURRENTMEMBER{3} IS {2}{3}", node.Negated ? "NOT " : string.Empty, level.ParentHierarchy.UniqueIdentifier, node.Right.UniqueName, this.CurrentMemberNameSuffix);
            }
        }

        public override void Visit(AndExpression node)
        {
            AppendBinaryExpression(node);
        }

        public override void Visit(OrExpression node)
        {
            AppendBinaryExpression(node);
        }

        public override void Visit(XorExpression node)
        {
            AppendBinaryExpression(node);
        }

        public override void Visit(NotExpression node)
        {
            AppendUnaryExpression(node);
        }

        public override void Visit(LessThanExpression node)
        {
            AppendBinaryExpression(node);
        }

        public override void Visit(LessThanOrEqualToExpression node)
        {
            AppendBinaryExpression(node);
        }

        public override void Visit(GreaterThanExpression node)
        {
            AppendBinaryExpression(node);
        }

        public override void Visit(GreaterThanOrEqualToExpression node)
        {
            AppendBinaryExpression(node);
        }

        public override void Visit(EqualsExpression node)
        {
            AppendBinaryExpression(node);
        }

        public override void Visit(NotEqualsExpression node)
        {
            AppendBinaryExpression(node);
        }

        public override void Visit(MemberRangeExpression node)
        {
            AppendBinaryExpression(node);
        }

        public override void Visit(ConcatenationExpression node)
        {
            AppendBinaryExpression(node);
        }

        public override void Visit(AddExpression node)
        {
            // Addition goes through the n-ary operator path, which parenthesizes every operand. It
            // is not subject to the true-statement pruning that binary expressions get.
            this.AppendOperatorExpression(node);
        }

        public override void Visit(SubtractExpression node)
        {
            AppendBinaryExpression(node);
        }

        public override void Visit(MultiplyExpression node)
        {
            AppendBinaryExpression(node);
        }

        public override void Visit(DivideExpression node)
        {
            AppendBinaryExpression(node);
        }

        public override void Visit(PowerExpression node)
        {
            AppendBinaryExpression(node);
        }

        public override void Visit(UnaryMinusExpression node)
        {
            AppendUnaryExpression(node);
        }

        public override void Visit(CoalesceExpression node)
        {
            const string Clause = @"COALESCEEMPTY({0})";
            // A null parameter becomes an empty argument in the list, because AcceptAndPop maps
            // null elements to an empty string.
            PushFormattedInvariant(Clause, string.Join(", ", AcceptAndPop(node.Parameters)));
        }

        public override void Visit(SimpleCaseExpression node)
        {
            this.AppendCaseStatement(node.WhenClauses, node.ElseClause, node.Condition);
        }

        public override void Visit(SearchedCaseExpression node)
        {
            this.AppendCaseStatement(node.WhenClauses, node.ElseClause, null);
        }

        /// <summary>
        /// Nothing is done here. WHEN clauses are emitted by AppendCaseStatement, which reads their
        /// condition and result directly. Visiting a WhenClause pushes nothing, so it must not be
        /// passed to AcceptAndPop.
        /// </summary>
        public override void Visit(WhenClause node)
        {
        }

        public override void Visit(Property node)
        {
            this.stack.Push(node.Name);
        }

        public override void Visit(AggregationFunctionCall node)
        {
            // Aggregation names are matched case-insensitively, and only the first parameter is
            // ever used.
            if (node.Name.Equals("UniqueConcatenate", StringComparison.OrdinalIgnoreCase))
            {
                PushUniqueConcatenate(node.Parameters[0]);
            }
            else if (node.Name.Equals("Count", StringComparison.OrdinalIgnoreCase))
            {
                PushCount(node.Parameters[0]);
            }
            else
            {
                PushDefaultAggregation(node.Parameters[0]);
            }
        }

        public override void Visit(FunctionCall node)
        {
            AppendFunctionCall(node.Name, node.Parameters.ToList());
        }

        public override void Visit(Null node)
        {
            this.stack.Push("NULL");
        }
        #endregion

        #region Literals
        public override void Visit(SetLiteral node)
        {
            PushFormattedInvariant("{{{0}}}", string.Join(", ", AcceptAndPop(node.Elements)));
        }

        public override void Visit(TruthValue node)
        {
            this.stack.Push(node.Image);
        }

        public override void Visit(StringValue node)
        {
            // Embedded double quotes are doubled so the value stays inside one MDX string literal.
            // For example, a"b becomes "a""b".
            PushFormattedInvariant("\"{0}\"", node.Value.ReplaceOrdinal("\"", "\"\""));
        }

        public override void Visit(IntegerValue node)
        {
            this.stack.Push(node.Image);
        }

        public override void Visit(DecimalValue node)
        {
            this.stack.Push(node.Image);
        }

        public override void Visit(FloatingPointValue node)
        {
            this.stack.Push(node.Image);
        }

        public override void Visit(DateTimeValue node)
        {
            this.stack.Push(node.Image);
        }
        #endregion

        #region References

        public override void Visit(SetReference node)
        {
            this.stack.Push(node.UniqueName);
        }

        public override void Visit(MeasureReference node)
        {
            this.stack.Push(node.UniqueName);
        }

        public override void Visit(HierarchyReference node)
        {
            this.stack.Push(node.UniqueName);
        }

        public override void Visit(LevelReference node)
        {
            this.stack.Push(node.UniqueName);
        }

        public override void Visit(HierarchyMemberNameReference node)
        {
            this.stack.Push(node.UniqueName);
        }

        public override void Visit(HierarchyMemberKeyReference node)
        {
            // A blank key becomes the MDX NULL literal, so no empty identifier is emitted.
            this.stack.Push(string.IsNullOrWhiteSpace(node.UniqueName) ? "NULL" : node.UniqueName);
        }
        #endregion

        #region Etc.

        public override void Visit(ColumnKeyExpression node)
        {
            var level = node.ColumnReference as LevelReference;
            if (level != null)
            {
                var levelDefinition = level.Level;
                const string KeyClause = @"{0}.CURRENTMEMBER.PROPERTIES('{1}')";
                const string AncestorKeyClause = @"{{ANCESTOR({0}.CURRENTMEMBER, {1}), DESCENDANTS({0}.CURRENTMEMBER, {1})}}.ITEM(0).PROPERTIES('{2}')";
                // A single-level hierarchy reads the key from its current member. Otherwise the
                // member at the grouped level is located first. ITEM(0) takes the first member of
                // the ancestor/descendant set.
                if (levelDefinition.ParentHierarchy.Levels.Count == 1)
                {
                    PushFormattedInvariant(KeyClause, levelDefinition.ParentHierarchy.UniqueIdentifier, "MEMBER_UNIQUE_NAME");
                }
                else
                {
                    PushFormattedInvariant(AncestorKeyClause, levelDefinition.ParentHierarchy.UniqueIdentifier, levelDefinition.MdxGroupByLevelName, "MEMBER_UNIQUE_NAME");
                }
            }
            else
            {
                PushFormattedInvariant("{0}.PROPERTIES('{1}')", AcceptAndPop(node.ColumnReference), "MEMBER_UNIQUE_NAME");
            }
        }

        public override void Visit(DotExpression node)
        {
            this.stack.Push(string.Join(".", AcceptAndPop(node.Components)));
        }

        /// <summary>
        /// Conversions are dropped, and the operand is emitted as is.
        /// </summary>
        public override void Visit(ConvertExpression node)
        {
            node.Operand.Accept(this);
        }
        #endregion

        #endregion

        #region Helper methods

        /// <summary>
        /// Appends the operator expression.
        /// </summary>
        /// <param name="operatorExpression">The operator expression.</param>
        protected void AppendOperatorExpression(OperatorExpression operatorExpression)
        {
            var separator = string.Format(CultureInfo.InvariantCulture, " {0} ", operatorExpression.OperatorImage);
            // Select is lazy, so each operand is only visited while string.Join enumerates it
            // below. Each AcceptAndPop still pairs its own push and pop, so the deferral keeps the
            // stack balanced. The result is deliberately not materialized.
            var operands = operatorExpression.Operands.Select(o => string.Format(CultureInfo.InvariantCulture, "({0})", AcceptAndPop(o)));
            this.stack.Push(string.Join(separator, operands));
        }

        /// <summary>
        /// Appends the binary expression using the supplied string representations.
        /// </summary>
        /// <param name="left">The binary expression left.</param>
        /// <param name="operatorImage">The operator image.</param>
        /// <param name="right">The binary expression right.</param>
        protected void AppendBinaryExpression(Expression left, string operatorImage, Expression right)
        {
            // Both operands are translated before either is tested, so each subtree pushes and
            // pops its own string and the stack is never left unbalanced. This holds even when one
            // side is later dropped.
            var leftExpression = AcceptAndPop(left);
            var rightExpression = AcceptAndPop(right);
            // An empty string or "1 = 1" counts as an always-true operand. An empty string is what
            // AcceptAndPop on a sequence yields for a null element, and "1 = 1" is what the
            // hierarchy membership visitors push when the query is not grouped by that hierarchy.
            var leftIsTrue = leftExpression.Length == 0 || leftExpression == TrueStatement;
            var rightIsTrue = rightExpression.Length == 0 || rightExpression == TrueStatement;
            // Operands are joined only when both carry a real condition and differ. Two identical
            // sides collapse to one, e.g. "A AND A" becomes "A". This collapse applies only to AND
            // and OR, while the true-statement pruning runs for every operator routed here.
            if (!(leftIsTrue || rightIsTrue) && (leftExpression != rightExpression
                || !(string.Equals(operatorImage, "AND", StringComparison.OrdinalIgnoreCase) || string.Equals(operatorImage, "OR", StringComparison.OrdinalIgnoreCase))))
            {
                PushFormattedInvariant("({0}) {1} ({2})", leftExpression, operatorImage, rightExpression);
            }
            else if (!leftIsTrue)
            {
                this.stack.Push(leftExpression);
            }
            else if (!rightIsTrue)
            {
                this.stack.Push(rightExpression);
            }
            else
            {
                // When both sides are neutral, the neutral marker is passed upward so an enclosing
                // binary expression can prune it again.
                this.stack.Push(TrueStatement);
            }
        }

        /// <summary>
        /// Appends the binary expression.
        /// </summary>
        /// <param name="binaryExpression">The binary expression.</param>
        protected void AppendBinaryExpression(BinaryExpression binaryExpression)
        {
            this.AppendBinaryExpression(binaryExpression.Left, binaryExpression.OperatorImage, binaryExpression.Right);
        }

        /// <summary>
        /// Appends the unary expression.
        /// </summary>
        /// <param name="unaryExpression">The unary expression.</param>
        protected void AppendUnaryExpression(UnaryExpression unaryExpression)
        {
            this.AppendUnaryExpression(unaryExpression.OperatorImage, unaryExpression.Expression);
        }

        /// <summary>
        /// Appends the unary expression using the supplied string as an operator.
        /// </summary>
        /// <param name="operatorImage">The operator.</param>
        /// <param name="expression">The expression on which the operation is applied.</param>
        protected void AppendUnaryExpression(string operatorImage, Expression expression)
        {
            PushFormattedInvariant("{0} ({1})", operatorImage, AcceptAndPop(expression));
        }

        /// <summary>
        /// Appends the function call.
        /// </summary>
        /// <param name="functionName">Name of the function.</param>
        /// <param name="parameters">The parameters.</param>
        protected void AppendFunctionCall(string functionName, List<Expression> parameters)
        {
            PushFormattedInvariant("{0}({1})", functionName, string.Join(", ", AcceptAndPop(parameters)));
        }

        /// <summary>
        /// Determines whether the query is grouping by the specified hierarchy.
        /// </summary>
        /// <param name="hierarchyName">Unique name of the hierarchy.</param>
        /// <returns>
        /// <c>true</c> if the query is grouping by the specified hierarchy; otherwise, <c>false</c>.
        /// </returns>
        protected bool IsGroupingBy(string hierarchyName)
        {
            return this.GroupByHierarchyNames.Contains(hierarchyName);
        }

        /// <summary>
        /// Pushes the formatted string representation to the top of the stack.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The arguments.</param>
        protected void PushFormattedInvariant(string format, params object[] args)
        {
            this.stack.Push(string.Format(CultureInfo.InvariantCulture, format, args));
        }

        /// <summary>
        /// Performs an accept-and-pop operation on the expressions.
        /// </summary>
        /// <param name="expressions">The expressions.</param>
        /// <returns>An iterable sequence.</returns>
        protected IEnumerable<string> AcceptAndPop(IEnumerable<Expression> expressions)
        {
            // The sequence is lazy as well. Callers must enumerate it exactly once, inside a
            // single string.Join. Enumerating it twice would visit every node twice.
            return expressions.Select(
                expression => expression == null ? string.Empty : AcceptAndPop(expression));
        }

        /// <summary>
        /// Performs the accept-and-pop operation on the node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>The result of the accept-and-pop operation.</returns>
        protected string AcceptAndPop(AbstractSyntaxTreeNode node)
        {
            node.Accept(this);
            return this.stack.Pop();
        }

        /// <summary>
        /// Pushes the default aggregation onto the stack.
        /// </summary>
        /// <param name="expression">The expression to aggregate.</param>
        protected virtual void PushDefaultAggregation(Expression expression)
        {
            // A level reference cannot be aggregated numerically, so by default it is turned into
            // a concatenated list of member names. Any other expression is emitted unchanged, and
            // the server applies its own aggregation.
            if (expression is LevelReference)
            {
                PushUniqueConcatenate(expression);
            }
            else
            {
                expression.Accept(this);
            }
        }

        /// <summary>
        /// Pushes the unique concatenate aggregation onto the stack.
        /// </summary>
        /// <param name="expression">The expression to aggregate.</param>
        protected virtual void PushUniqueConcatenate(Expression expression)
        {
            var e = expression as LevelReference;
            if (e != null)
            {
                var level = e.Level;
                var definition = level;
                // The GENERATE source starts as a crossjoin of the current member of every grouped
                // hierarchy. Concatenation therefore runs once per result cell of the grouping.
                var nonUsedHierarchies = this.GroupByHierarchyNames.Select(h => string.Format(CultureInfo.InvariantCulture, "{{{0}.CURRENTMEMBER}}", h)).ToList();
                // When the level's own hierarchy is not grouped, its members are added to the
                // crossjoin so the names come from that level. With filters, they are restricted
                // with EXISTS.
                if (!IsGroupingBy(definition.ParentHierarchy.UniqueIdentifier))
                {
                    if (this.FilterExpressions.Any())
                    {
                        // Each filter is translated by a nested Translate call, which clears the
                        // shared stack and reassigns the state properties. This is only safe
                        // because nothing is left pending on the stack at this point. null is
                        // passed for filters so the nested translations do not recurse back into
                        // the filter list, which is restored afterwards. The filters are crossjoined with " * ".
                        var filters = this.FilterExpressions;
                        var filterExpressions = string.Join(" * ", filters.Select(x => this.Translate(x, this.MeasureNamesForNonEmpty, this.GroupByHierarchyNames, null)));
                        this.FilterExpressions = filters;
                        const string FilterCondition = @"EXISTS({0}, {1})";
                        // A named set is already a set. A level needs ".MEMBERS" to become one.
                        var setName = definition is MdolapNamedSetMetadata ? definition.UniqueIdentifier : definition.UniqueIdentifier + ".MEMBERS";
                        nonUsedHierarchies.Add(string.Format(CultureInfo.InvariantCulture, FilterCondition, setName, filterExpressions));
                    }
                    else
                    {
                        nonUsedHierarchies.Add(definition.UniqueIdentifier);
                    }
                }

                // GENERATE with a string expression returns the names of the hierarchy's current
                // member joined with ", ".
                var exclusionCrosstab = "GENERATE({0}, {1}.CURRENTMEMBER.NAME, ', ')";
                var crossjoin = string.Join(" * ", nonUsedHierarchies);
                // When measures are given, tuples with no values for those measures are removed,
                // so empty members do not show up in the concatenated names.
                if (this.MeasureNamesForNonEmpty.Any())
                {
                    crossjoin = string.Format(CultureInfo.InvariantCulture, "NONEMPTY({0}, {{{1}}})", crossjoin, string.Join(", ", this.MeasureNamesForNonEmpty));
                }

                PushFormattedInvariant(exclusionCrosstab, crossjoin, definition.ParentHierarchy.UniqueIdentifier);
            }
            else if (expression is MeasureReference)
            {
                throw ExceptionHelper.NotSupported("UniqueConcatenate is not supported for measures.");
            }
            else
            {
                throw ExceptionHelper.NotSupported("UniqueConcatenate is not supported for custom expressions.");
            }
        }

        /// <summary>
        /// Pushes the count aggregation onto the stack.
        /// </summary>
        /// <param name="expression">The expression to aggregate.</param>
        /// <exception cref="System.NotSupportedException">Count is not supported for measures.</exception>
        protected virtual void PushCount(Expression expression)
        {
            var e = expression as LevelReference;
            if (e != null)
            {
                // EXCLUDEEMPTY counts only the level's members that are non-empty in the current
                // context.
                PushFormattedInvariant("COUNT({0}.MEMBERS, EXCLUDEEMPTY)", e.Level.UniqueIdentifier);
            }
            else if (expression is MeasureReference)
            {
                throw new NotSupportedException("Count is not supported for measures.");
            }
            else
            {
                throw new NotSupportedException("Count is not supported for custom expressions.");
            }
        }

        #endregion

        #region Support for Case statements

        /// <summary>
        /// Appends the statement for expressions of type simple case or searched case.
        /// </summary>
        /// <param name="whenClauses">The when clauses of the case statement.</param>
        /// <param name="elseClause">The optional else clause.</param>
        /// <param name="expressionToEvaluate">The condition to evaluate if it's a simple case, otherwise null.</param>
        private void AppendCaseStatement(IList<WhenClause> whenClauses, Expression elseClause, Expression expressionToEvaluate)
        {
            var result = new StringBuilder();
            // When no expression is given, this is a searched case and each WHEN condition is a
            // full boolean expression.
            if (expressionToEvaluate == null)
            {
                    // Searched Case, e.g. "IIF(--condition--, --result1--, IIF(--condition2--, --result2--, IIF( ... , NULL)))"
                foreach (var when in whenClauses)
                {
                    // Condition and result are evaluated as arguments in order, so the condition
                    // is visited and popped before the result.
                    result.AppendFormat(CultureInfo.InvariantCulture, "IIF({0}, {1}, ", AcceptAndPop(when.Condition), AcceptAndPop(when.Result));
                }
            }
            else
            {
                // Simple Case, e.g. "IIF(VALUE = --condition1--, --result1--, IIF(value = --condition2--, --result2--, IIF( ... , NULL)))"
                var valueToEvaluate = AcceptAndPop(expressionToEvaluate);

                foreach (var when in whenClauses)
                {
                    result.AppendFormat(CultureInfo.InvariantCulture, "IIF({0} = {1}, {2}, ", valueToEvaluate, AcceptAndPop(when.Condition), AcceptAndPop(when.Result));
                }
            }

            // Close all the IIF and else.
            result.Append(elseClause == null ? "NULL" : AcceptAndPop(elseClause)).Append(new string(')', whenClauses.Count));
            
            this.stack.Push(result.ToString());
        }
        #endregion
    }
}
