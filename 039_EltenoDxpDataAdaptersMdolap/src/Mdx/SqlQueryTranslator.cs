/*
 * Translates a SQL expression tree into an MDX expression tree by walking it as a visitor and
 * building the result on a private stack. Most Visit methods translate their children, pop the
 * resulting MDX nodes and push one node of their own, and Translate pops the last one. Column
 * names are resolved against the environment's metadata into level, measure or hierarchy
 * references, and comparisons or IN lists that test a level against string constants become member
 * tests on that level. While the tree is built, the static handlers simplify the logic: constant
 * TRUE/FALSE is folded through AND, OR, NOT, = and CASE, integer constant comparisons are folded,
 * NOT is pushed inward, and conjunctions or disjunctions of member tests on one level are merged
 * into a single IN or NOT IN set. SQL constructs with no MDX form throw NotSupported or
 * NotImplemented exceptions, and the query, clause, table and join nodes are accepted without
 * producing anything.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx
{
    using HierarchyDefinition = Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment.HierarchyDefinition;
    /// <summary>
    /// Visitor that turns one SQL expression at a time into MDX nodes; call Translate rather than
    /// Accept directly, since Translate sets the environment and collects the result.
    /// </summary>
    internal class SqlQueryTranslator : SqlQueryVisitor
    {
        /// <summary>
        /// Set by each Translate call and read by column lookups and member creation, so one
        /// instance translates with one environment at a time.
        /// </summary>
        private MdxTranslationEnvironment environment;
        /// <summary>
        /// Working stack of translated nodes; a child is visited with Accept and its result is
        /// popped right after, so the stack depth follows the recursion depth.
        /// </summary>
        private readonly Stack<AbstractSyntaxTreeNode> stack = new Stack<AbstractSyntaxTreeNode>();

        /// <summary>
        /// Stores the environment, visits the whole tree and pops the single node left on top; the
        /// as-cast yields null if that node is not an Expression.
        /// </summary>
        public Expression Translate(SqlExpression expression, MdxTranslationEnvironment theEnvironment)
        {
            environment = theEnvironment;
            expression.Accept(this);
            return stack.Pop() as Expression;
        }

        #region Mandatory one-to-one match

        /// <summary>
        /// The overrides in this region are sealed and empty: they push nothing onto the stack, so
        /// a subclass cannot make query, clause, table, join, union or unpivot nodes produce a
        /// translation.
        /// </summary>
        public sealed override void Visit(SqlQuery query)
        {
        }

        public sealed override void Visit(SqlSelectClause selectClause)
        {
        }

        public sealed override void Visit(SqlFromClause fromClause)
        {
        }

        public sealed override void Visit(SqlWhereClause whereClause)
        {
        }

        public sealed override void Visit(SqlGroupByClause groupByClause)
        {
        }

        public sealed override void Visit(SqlOrderByClause orderByClause)
        {
        }

        public sealed override void Visit(SqlOrderBySpecification orderBySpecification)
        {
        }

        public sealed override void Visit(SqlHavingClause havingClause)
        {
        }

        public sealed override void Visit(SqlTableName tableName)
        {
        }

        public sealed override void Visit(SqlColumnReference columnReference)
        {
        }

        public sealed override void Visit(SqlInnerJoinOperation innerJoinOperation)
        {
        }

        public sealed override void Visit(SqlLeftOuterJoinOperation leftOuterJoinOperation)
        {
        }

        public sealed override void Visit(SqlRightOuterJoinOperation rightOuterJoinOperation)
        {
        }

        public sealed override void Visit(SqlFullOuterJoinOperation fullOuterJoinOperation)
        {
        }

        public sealed override void Visit(SqlCrossJoinOperation crossJoinOperation)
        {
        }

        public sealed override void Visit(SqlUnionOperation sqlUnionOperation)
        {
        }

        public sealed override void Visit(SqlCorrespondingOnSpecification sqlCorrespondingOnSpecification)
        {
        }

        public sealed override void Visit(SqlCorrespondingColumnSpecification sqlCorrespondingColumnSpecification)
        {
        }

        public sealed override void Visit(SqlUnpivotExpression unpivotExpression)
        {
        }

        #endregion

        #region Mandatory one-to-one match but not implemented

        /// <summary>
        /// Pushes nothing, just like the sealed empty overrides above, but stays overridable.
        /// </summary>
        public override void Visit(SqlLikeExpression sqlLikeExpression)
        {
        }

        #endregion

        #region Not one-to-one match

        /// <summary>
        /// Translates the operand first, then negates it through HandleNot so constants flip and
        /// AND/OR/member tests are rewritten instead of being wrapped.
        /// </summary>
        public override void Visit(SqlNotExpression notExpression)
        {
            notExpression.Expression.Accept(this);
            Expression operand = (Expression)stack.Pop();
            // A NOT applied to an IsNullExpression result is replaced by the constant TRUE rather
            // than negated.
            if (operand is IsNullExpression)
            {
                stack.Push(new TruthValue(true));
            }
            else
            {
                stack.Push(HandleNot(operand));
            }
        }


        /// <summary>
        /// Both operands are translated and popped before the operator is examined; arithmetic and
        /// concatenation wrap them directly, while AND and OR go through the simplifying handlers.
        /// </summary>
        public override void Visit(SqlBinaryExpression binaryOperatorExpression)
        {
            binaryOperatorExpression.Left.Accept(this);
            Expression leftOperand = (Expression)stack.Pop();

            binaryOperatorExpression.Right.Accept(this);
            Expression rightOperand = (Expression)stack.Pop();

            switch (binaryOperatorExpression.OperatorName)
            {
                #region Arithmetic

                case "+":
                    stack.Push(new AddExpression(leftOperand, rightOperand));
                    break;
                case "-":
                    stack.Push(new SubtractExpression(leftOperand, rightOperand));
                    break;
                case "*":
                    stack.Push(new MultiplyExpression(leftOperand, rightOperand));
                    break;
                case "/":
                    stack.Push(new DivideExpression(leftOperand, rightOperand));
                    break;
                case "^":
                    stack.Push(new PowerExpression(leftOperand, rightOperand));
                    break;

                #endregion

                #region String

                case "||":
                    stack.Push(new ConcatenationExpression(leftOperand, rightOperand));
                    break;

                #endregion

                #region Boolean

                // An IsNullExpression operand is dropped from AND, leaving only the other side; if
                // both are IsNullExpression the right one is pushed.
                case "AND":
                    if (leftOperand is IsNullExpression)
                    {
                        stack.Push(rightOperand);
                    }
                    else if (rightOperand is IsNullExpression)
                    {
                        stack.Push(leftOperand);
                    }
                    else
                    {
                        stack.Push(HandleAnd(leftOperand, rightOperand));
                    }
                    break;
                // OR drops an IsNullExpression operand the same way as AND does.
                case "OR":
                    if (leftOperand is IsNullExpression)
                    {
                        stack.Push(rightOperand);
                    }
                    else if (rightOperand is IsNullExpression)
                    {
                        stack.Push(leftOperand);
                    }
                    else
                    {
                        stack.Push(HandleOr(leftOperand, rightOperand));
                    }
                    break;

                #endregion

                #region Relational

                // The relational cases hand the SQL node to helpers that translate the operands
                // themselves and push exactly one result node.
                case "=":
                    HandleEqualsExpression(binaryOperatorExpression);
                    break;
                case "<>":
                    HandleNotEqualsExpression(binaryOperatorExpression);
                    break;
                case ">":
                    HandleGreaterThanExpression(binaryOperatorExpression);
                    break;
                case ">=":
                    HandleGreaterThanOrEqualExpression(binaryOperatorExpression);
                    break;
                case "<":
                    HandleLessThanExpression(binaryOperatorExpression);
                    break;
                case "<=":
                    HandleLessThanOrEqualExpression(binaryOperatorExpression);
                    break;

                #endregion
                // Any operator outside this list, such as '%', fails the whole translation with a
                // NotSupported exception.
                default:
                    throw Internals.ExceptionHelper.NotSupported(string.Format(CultureInfo.CurrentCulture, "Binary operator '{0}' is not supported.", binaryOperatorExpression.OperatorName));
            }
        }

        /// <summary>
        /// Wraps the translated operand; constants are not negated in place, so -5 becomes a unary
        /// minus over IntegerValue 5.
        /// </summary>
        public override void Visit(SqlUnaryMinusExpression unaryMinusExpression)
        {
            unaryMinusExpression.Expression.Accept(this);
            Expression operandExpression = (Expression)stack.Pop();

            stack.Push(new UnaryMinusExpression(operandExpression));
        }

        /// <summary>
        /// IS TRUE and IS FALSE have no translation and abort the whole expression.
        /// </summary>
        public override void Visit(SqlIsExpression sqlIsExpression)
        {
            throw Internals.ExceptionHelper.NotSupported("... IS TRUE or ... IS FALSE is not supported.");
        }

        public override void Visit(SqlIsNotExpression sqlIsNotExpression)
        {
            throw Internals.ExceptionHelper.NotSupported("... IS NOT TRUE or ... IS NOT FALSE is not supported.");
        }

        /// <summary>
        /// IS NULL is translated to the constant FALSE, so AND/OR handlers later drop or
        /// short-circuit it like any other FALSE.
        /// </summary>
        public override void Visit(SqlIsNullExpression sqlIsNullExpression)
        {
            stack.Push(new TruthValue(false));
        }

        /// <summary>
        /// IS NOT NULL is translated to the constant TRUE, so for example "x IS NOT NULL AND y = 1"
        /// reduces to the translation of "y = 1".
        /// </summary>
        public override void Visit(SqlIsNotNullExpression sqlIsNotNullExpression)
        {
            stack.Push(new TruthValue(true));
        }


        /// <summary>
        /// Only literal value lists are supported after IN; a subquery list throws.
        /// </summary>
        public override void Visit(SqlInQueryExpression sqlInQueryExpression)
        {
            throw Internals.ExceptionHelper.NotSupported("... IN (SELECT ....) is not supported.");
        }

        /// <summary>
        /// Translates "left IN (v1, v2, ...)"; a level on the left becomes a member-set test,
        /// anything else becomes a boolean CASE.
        /// </summary>
        public override void Visit(SqlInValuesExpression sqlInValuesExpression)
        {
            sqlInValuesExpression.Left.Accept(this);
            Expression left = (Expression)stack.Pop();

            // KEYOF([col]) on the left means the values are member keys, so the wrapper is
            // unwrapped to its column reference and the key flag is remembered.
            ColumnKeyExpression columnKeyExpression = left as ColumnKeyExpression;
            bool isColumnKeyExpression = columnKeyExpression != null;

            if (isColumnKeyExpression)
            {
                left = columnKeyExpression.ColumnReference;
            }

            LevelReference levelReference = left as LevelReference;
            // For a level, each string in the list becomes a member reference and the Negated flag
            // of NOT IN is carried into the set expression.
            if (levelReference != null)
            {
                IEnumerable<HierarchyMemberReference> hierarchyMemberReferences = GetHierarchyMemberReferences(sqlInValuesExpression, levelReference.UniqueName, isColumnKeyExpression);
                stack.Push(new InHierarchyLevelMembersExpression(levelReference, hierarchyMemberReferences, sqlInValuesExpression.Negated));
                return;
            }

            // Non-level left sides become CASE left WHEN v1 THEN TRUE ... ELSE FALSE END; for NOT
            // IN the truth values are swapped because the flag passed is the inverse of Negated.
            stack.Push(CreateBooleanSimpleCaseExpression(left, sqlInValuesExpression.Right, !sqlInValuesExpression.Negated));
        }


        /// <summary>
        /// BETWEEN has no translation and throws.
        /// </summary>
        public override void Visit(SqlBetweenExpression sqlBetweenExpression)
        {
            throw new NotImplementedException("Not yet implemented");
        }

        /// <summary>
        /// Translates every COALESCE argument in order and keeps that order in the resulting node;
        /// an empty parameter list yields a COALESCE with no operands.
        /// </summary>
        public override void Visit(SqlCoalesceExpression sqlCoalesceExpression)
        {
            List<Expression> operands = new List<Expression>(sqlCoalesceExpression.Parameters.Count);

            foreach (SqlExpression sqlExpression in sqlCoalesceExpression.Parameters)
            {
                sqlExpression.Accept(this);
                operands.Add((Expression)stack.Pop());
            }

            stack.Push(new CoalesceExpression(operands));
        }


        /// <summary>
        /// Only a cast to a bit type produces a node, a boolean conversion; the target data type
        /// node is read here and never visited.
        /// </summary>
        public override void Visit(SqlCastExpression sqlCastExpression)
        {
            if (sqlCastExpression.DataType is SqlBitType)
            {
                sqlCastExpression.Expression.Accept(this);
                Expression castedExpression = (Expression)stack.Pop();
                stack.Push(new ConvertExpression(castedExpression, Elteno.Dxp.Data.Formats.Stdf.StdfValueType.Bool));
            }
            else
            {
                // In all other cases, just accept the sqlCastExpression. Mondrian doesn't
                // seem bothered
                sqlCastExpression.Expression.Accept(this);
            }
        }

        /// <summary>
        /// System-specific casts are dropped entirely: only the inner expression's translation is
        /// left on the stack.
        /// </summary>
        public override void Visit(SqlSystemSpecificCastExpression sqlSystemSpecificCastExpression)
        {
            sqlSystemSpecificCastExpression.Expression.Accept(this);
        }


        /// <summary>
        /// Translates CASE value WHEN ... THEN ... ELSE ... END, removing WHEN clauses whose
        /// condition translated to a constant.
        /// </summary>
        public override void Visit(SqlSimpleCaseExpression sqlSimpleCaseExpression)
        {
            sqlSimpleCaseExpression.Condition.Accept(this);
            Expression condition = (Expression)stack.Pop();

            List<WhenClause> whenClauses = new List<WhenClause>(sqlSimpleCaseExpression.WhenClauses.Count);
            foreach (SqlWhenClause whenClause in sqlSimpleCaseExpression.WhenClauses)
            {
                whenClause.Accept(this);
                WhenClause mdxWhenClause = (WhenClause)stack.Pop();
                // A constant TRUE condition makes its result the whole CASE value, pushed at once
                // without building the CASE node or visiting the ELSE; a constant FALSE clause is
                // skipped.
                TruthValue truthValue = mdxWhenClause.Condition as TruthValue;
                if (truthValue != null)
                {
                    if (truthValue.Value)
                    {
                        stack.Push(mdxWhenClause.Result);
                        return;
                    }
                    continue;
                }

                whenClauses.Add(mdxWhenClause);
            }
           
            // A missing ELSE is kept as null so the CASE node is built without one.
            Expression elseExpression;
            if (sqlSimpleCaseExpression.ElseClause != null)
            {
                sqlSimpleCaseExpression.ElseClause.Accept(this);
                elseExpression = (Expression)stack.Pop();
            }
            else
            {
                elseExpression = null;
            }
            
            // When every clause was dropped, the CASE collapses to its ELSE, or to Null if there
            // is none; for example CASE x WHEN ... (all FALSE) ELSE 0 END becomes IntegerValue 0.
            if (whenClauses.Count == 0)
            {
                stack.Push(elseExpression ?? new Null());
                return;
            }
            stack.Push(new SimpleCaseExpression(condition, whenClauses, elseExpression));
        }

        /// <summary>
        /// Same constant pruning as the simple CASE, but the clause conditions are boolean tests
        /// and there is no operand to compare against.
        /// </summary>
        public override void Visit(SqlSearchedCaseExpression sqlSearchedCaseExpression)
        {
            List<WhenClause> whenClauses = new List<WhenClause>();
            foreach (SqlWhenClause whenClause in sqlSearchedCaseExpression.WhenClauses)
            {
                whenClause.Accept(this);
                WhenClause mdxWhenClause = (WhenClause)stack.Pop();
                TruthValue truthValue = mdxWhenClause.Condition as TruthValue;
                if (truthValue != null)
                {
                    if (truthValue.Value)
                    {
                        stack.Push(mdxWhenClause.Result);
                        return;
                    }
                    continue;
                }

                whenClauses.Add(mdxWhenClause);
            }

            Expression elseExpression;
            if (sqlSearchedCaseExpression.ElseClause != null)
            {
                sqlSearchedCaseExpression.ElseClause.Accept(this);
                elseExpression = (Expression)stack.Pop();
            }
            else
            {
                elseExpression = null;
            }

            if (whenClauses.Count == 0)
            {
                stack.Push(elseExpression ?? new Null());
                return;
            }
            stack.Push(new SearchedCaseExpression(whenClauses, elseExpression));
        }

        /// <summary>
        /// Pushes a WhenClause node, not an Expression; callers cast the popped node to WhenClause.
        /// </summary>
        public override void Visit(SqlWhenClause sqlWhenClause)
        {
            sqlWhenClause.Condition.Accept(this);
            Expression condition = (Expression)stack.Pop();

            sqlWhenClause.Result.Accept(this);
            Expression result = (Expression)stack.Pop();

            stack.Push(new WhenClause(condition, result));
        }

        /// <summary>
        /// Row value constructors have no translation and throw.
        /// </summary>
        public override void Visit(SqlRowValueExpression sqlRowValueExpression)
        {
            throw new NotImplementedException("Not yet implemented");
        }


        /// <summary>
        /// SQL NULL becomes an MDX Null node, which TryConstantFolding propagates through
        /// comparisons.
        /// </summary>
        public override void Visit(SqlNull sqlNull)
        {
            stack.Push(new Null());
        }

        /// <summary>
        /// Literal values map one-to-one onto MDX constants carrying the same value.
        /// </summary>
        public override void Visit(SqlStringValue value)
        {
            stack.Push(new StringValue(value.Value));
        }

        public override void Visit(SqlIntegerValue value)
        {
            stack.Push(new IntegerValue(value.Value));
        }

        public override void Visit(SqlDecimalValue value)
        {
            stack.Push(new DecimalValue(value.Value));
        }

        public override void Visit(SqlFloatingPointValue value)
        {
            stack.Push(new FloatingPointValue(value.Value));
        }

        /// <summary>
        /// A SQL truth value can be unknown, represented by a null Value, which becomes an MDX Null
        /// rather than a TruthValue.
        /// </summary>
        public override void Visit(SqlTruthValue value)
        {
            Expression truthValue;
            if (value.Value != null)
            {
                truthValue = new TruthValue((bool)value.Value);
            }
            else
            {
                truthValue = new Null();
            }
            stack.Push(truthValue);
        }

        /// <summary>
        /// The generic literal base type is never expected here; only its concrete subclasses have
        /// translations.
        /// </summary>
        public override void Visit(SqlLiteralValue value)
        {
            throw Internals.ExceptionHelper.InvalidOperation("Unexpected SqlLiteralValue instance found");
        }

        /// <summary>
        /// Date, time span and date-time literals are not translated and throw; only time values
        /// are.
        /// </summary>
        public override void Visit(SqlDateValue value)
        {
            throw new NotImplementedException();
        }

        public override void Visit(SqlTimeValue value)
        {
            // The value is read through the time-related base class and stored as a date-time
            // constant.
            stack.Push(new DateTimeValue(((SqlTimeRelatedConstantValue)value).Value));
        }

        public override void Visit(SqlTimeSpanValue value)
        {
            throw new NotImplementedException();
        }

        public override void Visit(SqlDateTimeValue value)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Resolves a column name through the environment metadata; the lookup result's type
        /// decides which reference node is pushed, tried in the order level, measure, hierarchy.
        /// </summary>
        public override void Visit(SqlColumnName columnName)
        {
            MdxEntity entity = environment.Metadata.LookUp(columnName.ColumnName);
            HierarchyLevelDefinition level = entity as HierarchyLevelDefinition;
            if (level != null)
            {
                stack.Push(new LevelReference(level));
                return;
            }

            MeasureDefinition measure = entity as MeasureDefinition;
            if (measure != null)
            {
                stack.Push(new MeasureReference(measure));
                return;
            }

            HierarchyDefinition hierarchy = entity as HierarchyDefinition;
            if (hierarchy != null)
            {
                stack.Push(new HierarchyReference(hierarchy));
                return;
            }

            // Anything else the metadata returns, or nothing found, makes the column unsupported.
            throw Internals.ExceptionHelper.NotSupported(columnName.ColumnName + " is not a measure, named set, or a hierarchy level.");
        }

        /// <summary>
        /// All arguments are translated first, in order, and their results collected before the
        /// function name is examined.
        /// </summary>
        public override void Visit(SqlFunctionCall sqlFunctionCall)
        {
            List<Expression> parameters = new List<Expression>(sqlFunctionCall.Parameters.Count);

            foreach (SqlExpression expression in sqlFunctionCall.Parameters)
            {
                expression.Accept(this);
                parameters.Add((Expression)stack.Pop());
            }

            // KEYOF, matched case-insensitively, does not become a function call: its first
            // argument must be a column identifier, which is wrapped in a ColumnKeyExpression so
            // comparisons and IN lists treat values as member keys.
            if (sqlFunctionCall.Name.ToUpperInvariant() == "KEYOF")
            {
                stack.Push(new ColumnKeyExpression(GetColumnReferenceFromParameter(sqlFunctionCall.Name, parameters[0])));
                return;
            }

            stack.Push(new FunctionCall(sqlFunctionCall.Name, parameters));
        }

        /// <summary>
        /// Translates aggregate calls such as SUM(x); the parameter is translated here before the
        /// name is checked.
        /// </summary>
        public override void Visit(SqlSetFunctionCall sqlSetFunctionCall)
        {
            sqlSetFunctionCall.Parameter.Accept(this);
            Expression parameter = (Expression)stack.Pop();
            if (sqlSetFunctionCall.Name.ToUpperInvariant() == "DEFAULT")
            {
                // "default" is returned if a delayed-aggregation cross table value is
                // not within the range of the query
                stack.Push(parameter);
                return;
            }

            // Non-DEFAULT set functions become aggregation calls built by
            // CreateAggregationFunctionCall, which translates the parameter on its own.
            stack.Push(CreateAggregationFunctionCall(sqlSetFunctionCall.Name, sqlSetFunctionCall));
        }


        /// <summary>
        /// All four subquery and table reference forms throw; only scalar expressions can be
        /// translated.
        /// </summary>
        public override void Visit(SqlSubquery selectSubquery)
        {
            throw Internals.ExceptionHelper.NotSupported("sub queries are not supported.");
        }

        public override void Visit(SqlSubqueryTableReference subqueryTableReference)
        {
            throw Internals.ExceptionHelper.NotSupported("sub queries are not supported.");
        }

        public override void Visit(SqlSelectTableReference selectSubquery)
        {
            throw Internals.ExceptionHelper.NotSupported("sub queries are not supported.");
        }

        public override void Visit(SqlTableNameReference tableNameReference)
        {
            throw Internals.ExceptionHelper.NotSupported("sub queries are not supported.");
        }

        /// <summary>
        /// A data type node only appears under a CAST, and the cast visitor reads the type without
        /// visiting it, so these overrides fire only when a type node is visited directly.
        /// </summary>
        public override void Visit(SqlBitType type)
        {
            throw Internals.ExceptionHelper.NotSupported("Data types can only be referenced from CAST (CAST e AS data_type) which is not supported.");
        }

        public override void Visit(SqlCharType type)
        {
            throw Internals.ExceptionHelper.NotSupported("Data types can only be referenced from CAST (CAST e AS data_type) which is not supported.");
        }

        public override void Visit(SqlVarcharType type)
        {
            throw Internals.ExceptionHelper.NotSupported("Data types can only be referenced from CAST (CAST e AS data_type) which is not supported.");
        }

        public override void Visit(SqlIntegerType type)
        {
            throw Internals.ExceptionHelper.NotSupported("Data types can only be referenced from CAST (CAST e AS data_type) which is not supported.");
        }

        public override void Visit(SqlLongType type)
        {
            throw Internals.ExceptionHelper.NotSupported("Data types can only be referenced from CAST (CAST e AS data_type) which is not supported.");
        }

        public override void Visit(SqlFloatType type)
        {
            throw Internals.ExceptionHelper.NotSupported("Data types can only be referenced from CAST (CAST e AS data_type) which is not supported.");
        }

        public override void Visit(SqlDoubleType type)
        {
            throw Internals.ExceptionHelper.NotSupported("Data types can only be referenced from CAST (CAST e AS data_type) which is not supported.");
        }

        public override void Visit(SqlNumericType type)
        {
            throw Internals.ExceptionHelper.NotSupported("Data types can only be referenced from CAST (CAST e AS data_type) which is not supported.");
        }

        public override void Visit(SqlDecimalType type)
        {
            throw Internals.ExceptionHelper.NotSupported("Data types can only be referenced from CAST (CAST e AS data_type) which is not supported.");
        }

        public override void Visit(SqlDateTimeType type)
        {
            throw Internals.ExceptionHelper.NotSupported("Data types can only be referenced from CAST (CAST e AS data_type) which is not supported.");
        }

        /// <summary>
        /// Binary literals share the data type message and are rejected in the same way.
        /// </summary>
        public override void Visit(SqlBinaryValue value)
        {
            throw Internals.ExceptionHelper.NotSupported("Data types can only be referenced from CAST (CAST e AS data_type) which is not supported.");
        }

        public override void Visit(SqlDateType type)
        {
            throw Internals.ExceptionHelper.NotSupported("Data types can only be referenced from CAST (CAST e AS data_type) which is not supported.");
        }

        public override void Visit(SqlTimeType type)
        {
            throw Internals.ExceptionHelper.NotSupported("Data types can only be referenced from CAST (CAST e AS data_type) which is not supported.");
        }

        public override void Visit(SqlTimeSpanType type)
        {
            throw Internals.ExceptionHelper.NotSupported("Data types can only be referenced from CAST (CAST e AS data_type) which is not supported.");
        }
        #endregion

        #region Expression handlers
        /// <summary>
        /// Tries to evaluate a comparison between two constants at translation time; returns true
        /// with the simplified node in the out parameter, or false with null when the expression
        /// must stay.
        /// </summary>
        protected static bool TryConstantFolding(Expression left, String binaryOperator, Expression right, out Expression simplifiedExpression)
        {
            // A Null on either side makes the whole comparison Null, checked before constness, so
            // "x < NULL" folds to Null even when x is not constant.
            if (left is Null)
            {
                simplifiedExpression = left;
                return true;
            }

            if (right is Null)
            {
                simplifiedExpression = right;
                return true;
            }

            // Both sides must be constants; otherwise the caller builds the comparison node.
            if (!(left is ConstantValue && right is ConstantValue))
            {
                simplifiedExpression = null;
                return false;
            }

            // Only integer-with-integer pairs are folded, for example 3 < 5 becomes TruthValue
            // true and 2 = 3 becomes TruthValue false; string, decimal or mixed constants fall
            // through to return false.
            IntegerValue leftIntegerValue = left as IntegerValue;
            if (leftIntegerValue != null)
            {
                IntegerValue rightIntegerValue = right as IntegerValue;
                if (rightIntegerValue != null)
                {
                    switch (binaryOperator)
                    {
                        case "=":
                            simplifiedExpression = new TruthValue(leftIntegerValue.Value == rightIntegerValue.Value);
                            return true;
                        case "<>":
                            simplifiedExpression = new TruthValue(leftIntegerValue.Value != rightIntegerValue.Value);
                            return true;
                        case "<":
                            simplifiedExpression = new TruthValue(leftIntegerValue.Value < rightIntegerValue.Value);
                            return true;
                        case "<=":
                            simplifiedExpression = new TruthValue(leftIntegerValue.Value <= rightIntegerValue.Value);
                            return true;
                        case ">":
                            simplifiedExpression = new TruthValue(leftIntegerValue.Value > rightIntegerValue.Value);
                            return true;
                        case ">=":
                            simplifiedExpression = new TruthValue(leftIntegerValue.Value >= rightIntegerValue.Value);
                            return true;
                        case "+":
                            simplifiedExpression = new IntegerValue(leftIntegerValue.Value + rightIntegerValue.Value);
                            return true;
                        case "-":
                            simplifiedExpression = new IntegerValue(leftIntegerValue.Value - rightIntegerValue.Value);
                            return true;
                        case "*":
                            simplifiedExpression = new IntegerValue(leftIntegerValue.Value * rightIntegerValue.Value);
                            return true;
                        case "/":
                            simplifiedExpression = new IntegerValue(leftIntegerValue.Value / rightIntegerValue.Value);
                            return true;
                    }
                }
            }

            simplifiedExpression = null;
            return false;


        }

        /// <summary>
        /// Simplifies OR: FALSE OR x gives x and TRUE OR x gives TRUE, checked left first;
        /// otherwise member tests on one level are merged before falling back to an OrExpression.
        /// </summary>
        protected static Expression HandleOr(Expression left, Expression right)
        {
            TruthValue leftAsTruth = left as TruthValue;
            if (leftAsTruth != null)
            {
                if (!leftAsTruth.Value)
                {
                    return right;
                }
                return left;
            }

            TruthValue rightAsTruth = right as TruthValue;
            if (rightAsTruth != null)
            {
                if (!rightAsTruth.Value)
                {
                    return left;
                }
                return right;
            }
            
            Expression transformedExpression;
            if (TryTransformHierarchyLevelMembersDisjunction(left, right, out transformedExpression))
            {
                return transformedExpression;
            }

            return new OrExpression(left, right);
        }

        /// <summary>
        /// Simplifies AND: constants short-circuit, then member tests on the same hierarchy are
        /// merged along parent-child paths and by set intersection, then AND over an OR of member
        /// tests is distributed, and only if nothing applies is a plain AndExpression returned.
        /// </summary>
        protected static Expression HandleAnd(Expression left, Expression right)
        {
            // FALSE AND x gives FALSE and TRUE AND x gives x; the left side is checked first.
            TruthValue leftAsTruth = left as TruthValue;
            if (leftAsTruth != null)
            {
                if (!leftAsTruth.Value)
                {
                    return left;
                }
                return right;
            }

            TruthValue rightAsTruth = right as TruthValue;
            if (rightAsTruth != null)
            {
                if (!rightAsTruth.Value)
                {
                    return right;
                }
                return left;
            }

            Expression transformedExpression;
            // Two single-member tests: first try to merge them along a parent-child level path,
            // then as tests on one level; if neither applies they are kept as an AND without
            // trying the deeper steps below.
            IsHierarchyLevelMemberExpression leftAsIsHierarchyMember = left as IsHierarchyLevelMemberExpression;
            IsHierarchyLevelMemberExpression rightAsIsHierarchyMember = right as IsHierarchyLevelMemberExpression;
            if (leftAsIsHierarchyMember != null && rightAsIsHierarchyMember != null)
            {
                AbstractHierarchyLevelMembersExpression transformed = TryTransformHierarchyMemberTests(leftAsIsHierarchyMember, rightAsIsHierarchyMember);
                if (transformed != null)
                {
                    return transformed;
                }

                if (TryTransformHierarchyLevelMembersConjunction(leftAsIsHierarchyMember, rightAsIsHierarchyMember, out transformedExpression))
                {
                    return transformedExpression;
                }

                return new AndExpression(left, right);
            }

            // TryCollect succeeds only when a side is one member-set test or a tree of ANDs made
            // only of them, so each list then holds every leaf of that side.
            List<AbstractHierarchyLevelMembersExpression> leftCollected = new List<AbstractHierarchyLevelMembersExpression>();
            List<AbstractHierarchyLevelMembersExpression> rightCollected = new List<AbstractHierarchyLevelMembersExpression>();
            if (TryCollect(left, leftCollected) && TryCollect(right, rightCollected)) //if both subtrees only contained ands and in/is-expressions
            {
                // TryTransform folds leaves that lie on adjacent levels of one hierarchy into each
                // other; a single survivor is the whole result.
                List<AbstractHierarchyLevelMembersExpression> transformed = TryTransform(leftCollected, rightCollected);
                if (transformed.Count == 1)
                {
                    return transformed[0];
                }

                //Try to simplify more deeply by checking all combinations of elements
                List<Expression> resultList = new List<Expression>();
                // Each remaining expression is merged with an earlier kept one whenever a
                // same-level conjunction applies, repeating until no merge happens; kept
                // expressions are then chained left to right into nested AndExpressions, so [a, b,
                // c] becomes (a AND b) AND c.
                foreach (AbstractHierarchyLevelMembersExpression e in transformed)
                {
                    if (resultList.Count == 0)
                    {
                        resultList.Add(e);
                        continue;
                    }

                    Expression tmp = e;
                    bool changed;
                    do
                    {
                        changed = false;
                        foreach (Expression e2 in resultList)
                        {
                            if (TryTransformHierarchyLevelMembersConjunction(tmp, e2, out transformedExpression))
                            {
                                TruthValue truthValue = transformedExpression as TruthValue;
                                // A merge that yields FALSE makes the entire conjunction FALSE, so
                                // it is returned at once.
                                if (truthValue != null && !truthValue.Value)
                                {
                                    return transformedExpression;
                                }
                                changed = true;
                                tmp = transformedExpression;
                                
                                // The merged partner is taken out of the list and the scan
                                // restarts, since the merged result may now combine with another
                                // kept entry.
                                resultList.Remove(e2);
                                break;
                            }
                        }
                    } while (changed);
                    resultList.Add(tmp);
                }

                //Create resulting AND-tree
                return resultList.Aggregate(null, (Func<Expression, Expression, Expression>)
                                                  ((result, current) =>
                                                   (result != null ? new AndExpression(result, current) : current)));
            }

            // Looks for one side being a member-set test and the other an OR; either order is
            // accepted by swapping the roles when the left side is not a member-set test.
            AbstractHierarchyLevelMembersExpression leftCollection = left as AbstractHierarchyLevelMembersExpression;
            OrExpression rightDisjunction;
            if (leftCollection != null)
            {
                rightDisjunction = right as OrExpression;
            }
            else
            {
                rightDisjunction = left as OrExpression;
                leftCollection = right as AbstractHierarchyLevelMembersExpression;
            }
            // Distributes A AND (B OR C) into (A AND B) OR (A AND C) when the OR contains only
            // member-set tests, so each branch can merge into a single set.
            if (rightDisjunction != null && leftCollection != null)
            {
                List<AbstractHierarchyLevelMembersExpression> rightCollectedInDisjunciton = new List<AbstractHierarchyLevelMembersExpression>();
                if (TryCollectInOr(rightDisjunction, rightCollectedInDisjunciton))
                {
                    Expression resultExpression = null;
                    foreach (AbstractHierarchyLevelMembersExpression condition in rightCollectedInDisjunciton)
                    {
                        // Each branch combines its own DeepCopy of the shared side, and the
                        // recursive HandleAnd may collapse a branch to a constant.
                        Expression handledAnd = HandleAnd(leftCollection.DeepCopy(), condition);
                        TruthValue handledAndTruthValue = handledAnd as TruthValue;
                        if (handledAndTruthValue != null)
                        {
                            // FALSE branches are dropped from the OR and a TRUE branch makes the
                            // whole result TRUE.
                            if (!handledAndTruthValue.Value)
                            continue;

                            return handledAndTruthValue;
                        }
                        resultExpression = resultExpression == null ? handledAnd : new OrExpression(resultExpression, handledAnd);
                    }
                    // When every branch was FALSE, nothing was accumulated and the result is
                    // FALSE.
                    return resultExpression ?? new TruthValue(false);
                }
            }

            // Last attempt: merge two tests on the same level, for example IN {a,b} AND IN {b,c}
            // into IN {b}.
            if (TryTransformHierarchyLevelMembersConjunction(left, right, out transformedExpression))
            {
                return transformedExpression;
            }

            return new AndExpression(left, right);
        }

        /// <summary>
        /// Negates an expression by rewriting rather than wrapping where possible, so member tests
        /// stay mergeable.
        /// </summary>
        protected static Expression HandleNot(Expression operand)
        {
            TruthValue truthValue = operand as TruthValue;
            if (truthValue != null)
            {
                return new TruthValue(!truthValue.Value);
            }

            // De Morgan: NOT (a AND b) becomes NOT a OR NOT b, and NOT (a OR b) becomes NOT a AND
            // NOT b, each side negated recursively and then simplified.
            AndExpression andExpression = operand as AndExpression;
            if (andExpression != null)
            {
                return HandleOr(HandleNot(andExpression.Left), HandleNot(andExpression.Right));
            }

            OrExpression orExpression = operand as OrExpression;
            if (orExpression != null)
            {
                return HandleAnd(HandleNot(orExpression.Left), HandleNot(orExpression.Right));
            }

            // Member tests are negated by flipping their Negated flag, keeping the level, naming
            // level and members.
            InHierarchyLevelMembersExpression inHierarchyLevelMembersExpression = operand as InHierarchyLevelMembersExpression;
            if (inHierarchyLevelMembersExpression != null)
            {
                return new InHierarchyLevelMembersExpression(inHierarchyLevelMembersExpression.Left, inHierarchyLevelMembersExpression.NamingLevel, inHierarchyLevelMembersExpression.Right, !inHierarchyLevelMembersExpression.Negated);
            }

            IsHierarchyLevelMemberExpression isHierarchyLevelMemberExpression = operand as IsHierarchyLevelMemberExpression;
            if (isHierarchyLevelMemberExpression != null)
            {
                return new IsHierarchyLevelMemberExpression(isHierarchyLevelMemberExpression.Left, isHierarchyLevelMemberExpression.NamingLevel,
                    isHierarchyLevelMemberExpression.Right, !isHierarchyLevelMemberExpression.Negated);
            }

            // Double negation cancels: NOT NOT x returns x.
            NotExpression notExpression = operand as NotExpression;
            if (notExpression != null)
            {
                return notExpression.Expression;
            }

            return new NotExpression(operand);
        }

        /// <summary>
        /// Builds the translation of "=" (or "&lt;&gt;" when negated) for operands already known
        /// not to be constants that fold; a level compared to a string constant becomes a member
        /// test, everything else a plain equality.
        /// </summary>
        protected static Expression TransformEquals(Expression leftOperand, Expression rightOperand, bool negated, MdxTranslationEnvironment environment)
        {
            bool isColumnKeyExpression = false;
            LevelReference levelReference = null;
            ConstantValue constantValue = null;

            // Records a KEYOF operand and the constant on the other side; it returns true whenever
            // a ColumnKeyExpression is found, even if the wrapped column is not a level or the
            // other side is not a constant.
            Func<Expression, Expression, bool> tryFindlevelReferenceAndConstantValue = 
                (columnKeyOperand, constantValueOperand) =>
                {
                    ColumnKeyExpression columnKeyExpression = columnKeyOperand as ColumnKeyExpression;
                    if (columnKeyExpression != null)
                    {
                        isColumnKeyExpression = true;
                        levelReference = columnKeyExpression.ColumnReference as LevelReference;
                        constantValue = constantValueOperand as ConstantValue;
                        return true;
                    }
                    return false;
                };

            // Tries KEYOF on the left, then on the right, so "'k' = KEYOF([lvl])" works like
            // "KEYOF([lvl]) = 'k'".
            var status = tryFindlevelReferenceAndConstantValue(leftOperand, rightOperand);
            if(!status)
                status = tryFindlevelReferenceAndConstantValue(rightOperand, leftOperand);

            // Without KEYOF, a bare level reference on either side is paired with the constant on
            // the opposite side, and the value is treated as a member name.
            if (!status)
            {
                isColumnKeyExpression = false;
                levelReference = leftOperand as LevelReference ?? rightOperand as LevelReference;
                constantValue = levelReference == leftOperand ? rightOperand as ConstantValue : leftOperand as ConstantValue;
                   

            }

            
            // Only string constants name members; comparing a level with a number falls through to
            // a plain EqualsExpression.
            if (levelReference != null && constantValue != null && constantValue is StringValue)
            {
                HierarchyLevelDefinition level = levelReference.Level;
                if (level == null)
                {
                    throw new InvalidOperationException(levelReference.UniqueName +
                                                        " is a level but cannot be found in the environment!!??");
                }

                // The level reference serves both as the tested level and as the naming level, and
                // the member is built as a key or name reference according to whether KEYOF was
                // used.
                return new IsHierarchyLevelMemberExpression(levelReference, levelReference,
                                                            CreateHierarchyMember(environment, level.ParentHierarchy,
                                                                                  level, constantValue.Image,
                                                                                  isColumnKeyExpression), negated);
            }

            // A negated equality that is not a member test is wrapped as NOT (a = b).
            if (negated)
            {
                return new NotExpression(new EqualsExpression(leftOperand, rightOperand));
            }
            return new EqualsExpression(leftOperand, rightOperand);
        }

        /// <summary>
        /// Merges two positive member tests on adjacent levels of one hierarchy into one path test,
        /// or returns null when they do not qualify.
        /// </summary>
        protected static AbstractHierarchyLevelMembersExpression TryTransformHierarchyMemberTests(AbstractHierarchyLevelMembersExpression left,
                                                                                                  AbstractHierarchyLevelMembersExpression right)
        {
            //Not handling the negated cases, because different members on the same level
            //is the best optimization

            if (left == null || right == null)
            {
                return null;
            }

            // Negated tests are never merged along a path.
            if (left.Negated || right.Negated)
            {
                return null;
            }

            // Hierarchies are compared case-insensitively; tests on different hierarchies are
            // independent and cannot merge.
            if (!left.Left.HierarchyUniqueName.Equals(right.Left.HierarchyUniqueName, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            AbstractHierarchyLevelMembersExpression higher;
            AbstractHierarchyLevelMembersExpression lower;
            // The expression with the smaller level number is treated as the higher level; equal
            // numbers make the left one the lower.
            if (left.Left.LevelNumber < right.Left.LevelNumber)
            {
                higher = left;
                lower = right;
            }
            else
            {
                higher = right;
                lower = left;
            }

            // The lower test's naming level must sit exactly one below the higher test's level,
            // for example levels 1 and 2 qualify but 1 and 3 do not.
            if (lower.NamingLevel.LevelNumber - higher.Left.LevelNumber != 1)
            {
                return null;
            }

            // The actual merge is delegated to OptimizePath on the higher test, whose null result
            // means no merge.
            return higher.OptimizePath(lower);
        }


        /// <summary>
        /// Appends every member-set leaf of an AND-only tree to the list; returns false as soon as
        /// any other node is met, leaving the list partly filled.
        /// </summary>
        protected static bool TryCollect(Expression node, List<AbstractHierarchyLevelMembersExpression> collectedIsHierarchyMemberExpression)
        {
            AbstractHierarchyLevelMembersExpression asIsHierarchyMember = node as AbstractHierarchyLevelMembersExpression;
            if (asIsHierarchyMember != null)
            {
                collectedIsHierarchyMemberExpression.Add(asIsHierarchyMember);
                return true;
            }

            AndExpression asAnd = node as AndExpression;
            return asAnd != null && TryCollect(asAnd.Left, collectedIsHierarchyMemberExpression) &&
                   TryCollect(asAnd.Right, collectedIsHierarchyMemberExpression);
        }

        /// <summary>
        /// Same as TryCollect but walks OR nodes instead of AND nodes.
        /// </summary>
        protected static bool TryCollectInOr(Expression node, List<AbstractHierarchyLevelMembersExpression> collectedIsHierarchyMemberExpression)
        {
            AbstractHierarchyLevelMembersExpression asIsHierarchyMember = node as AbstractHierarchyLevelMembersExpression;
            if (asIsHierarchyMember != null)
            {
                collectedIsHierarchyMemberExpression.Add(asIsHierarchyMember);
                return true;
            }

            OrExpression asAnd = node as OrExpression;
            return asAnd != null && TryCollectInOr(asAnd.Left, collectedIsHierarchyMemberExpression) &&
                   TryCollectInOr(asAnd.Right, collectedIsHierarchyMemberExpression);
        }

        /// <summary>
        /// Merges each element of one list into the other by repeated path merging; the returned
        /// list is the inner list, modified in place.
        /// </summary>
        protected static List<AbstractHierarchyLevelMembersExpression> TryTransform(List<AbstractHierarchyLevelMembersExpression> left,
                                                                                    List<AbstractHierarchyLevelMembersExpression> right)
        {
            List<AbstractHierarchyLevelMembersExpression> outer;
            List<AbstractHierarchyLevelMembersExpression> inner;
            if (left.Count < right.Count)
            {
                outer = right;
                inner = left;
            }
            else
            {
                inner = left;
                outer = right;
            }

            // Each outer element absorbs matching inner elements one at a time until no more
            // match, and the combined element is then added to the inner list.
            foreach (AbstractHierarchyLevelMembersExpression outerElement in outer)
            {
                AbstractHierarchyLevelMembersExpression tmp = outerElement;
                bool intercept;
                do
                {
                    intercept = false;
                    foreach (AbstractHierarchyLevelMembersExpression innerElement in inner)
                    {
                        AbstractHierarchyLevelMembersExpression newTmp = TryTransformHierarchyMemberTests(tmp, innerElement);
                        if (newTmp != null)
                        {
                            intercept = true;
                            tmp = newTmp;

                            // Removing from the list being enumerated is safe only because the
                            // loop breaks immediately afterwards and restarts.
                            inner.Remove(innerElement);
                            break;
                        }
                    }
                }
                while (intercept);

                inner.Add(tmp);
            }
            return inner;
        }

        /// <summary>
        /// Tries to rewrite "left AND right" when both test members of the same level; returns true
        /// with a merged test or FALSE, or false when the pair does not qualify.
        /// </summary>
        protected static bool TryTransformHierarchyLevelMembersConjunction(Expression left, Expression right, out Expression result)
        {

            InHierarchyLevelMembersExpression leftIn = left as InHierarchyLevelMembersExpression;
            InHierarchyLevelMembersExpression rightIn = right as InHierarchyLevelMembersExpression;
            if (leftIn == null && rightIn == null)
            {//Standard optimization including IsHierarchyLevelMemberExpression (=-expressions)

                IsHierarchyLevelMemberExpression leftIs = left as IsHierarchyLevelMemberExpression;
                IsHierarchyLevelMemberExpression rightIs = right as IsHierarchyLevelMemberExpression;
                // Two single-member tests must name the same level by exact ordinal comparison.
                if (leftIs != null && rightIs != null && leftIs.Left.UniqueName.Equals(rightIs.Left.UniqueName, StringComparison.Ordinal))
                {
                    if (leftIs.Negated == rightIs.Negated)
                    {
                        // x <> a AND x <> b becomes NOT IN {a, b}; the sorted set drops b when it
                        // equals a under the lexical sorter.
                        if (leftIs.Negated)
                        {
                            SortedSet<HierarchyMemberReference> hierarchyMemberReferences = new SortedSet<HierarchyMemberReference>(new HierarchyMembersLexicalSorter()) { leftIs.Right, rightIs.Right };
                            result = new InHierarchyLevelMembersExpression(leftIs.Left, hierarchyMemberReferences, leftIs.Negated);
                            return true;
                        }
                        //Both are not negated

                        if (leftIs.Right.UniqueName.Equals(rightIs.Right.UniqueName, StringComparison.OrdinalIgnoreCase))
                        {
                            result = leftIs; //They are the same, take the first
                            return true;
                        }
                        result = new TruthValue(false);
                        return true;
                    }

                    //Both are NOT of the same negated, meaning that they intercept
                    if (leftIs.Right.UniqueName.Equals(rightIs.Right.UniqueName, StringComparison.Ordinal))
                    {
                        result = new TruthValue(false);
                        return true;
                    }

                    // x = a AND x <> b, with a and b different, reduces to x = a, the positive
                    // test; when the members match the result is FALSE as above.
                    result = leftIs.Negated ? rightIs : leftIs;
                    return true;
                }
                result = null;
                return false;
            }

            // Two set tests on the same level combine their member sets.
            if (leftIn != null && rightIn != null)
            {
                if (leftIn.Left.UniqueName.Equals(rightIn.Left.UniqueName, StringComparison.Ordinal))
                {
                    if (leftIn.Negated == rightIn.Negated)
                    {
                        // Both positive: intersection, so IN {a,b} AND IN {b,c} gives IN {b}; both
                        // negated: union, so NOT IN {a} AND NOT IN {b} gives NOT IN {a,b}. An
                        // empty result set yields FALSE.
                        SortedSet<HierarchyMemberReference> hierarchyMemberReferences = new SortedSet<HierarchyMemberReference>(leftIn.Right, new HierarchyMembersLexicalSorter());
                        if (leftIn.Negated)
                        {
                            hierarchyMemberReferences.UnionWith(rightIn.Right);
                        }
                        else
                        {
                            hierarchyMemberReferences.IntersectWith(rightIn.Right);
                        }

                        if (hierarchyMemberReferences.Count == 0)
                        {
                            result = new TruthValue(false);
                            return true;
                        }

                        result = new InHierarchyLevelMembersExpression(leftIn.Left, hierarchyMemberReferences, leftIn.Negated);
                        return true;
                    }

                    //Both are NOT of the same negated
                    SortedSet<HierarchyMemberReference> inSet1;
                    SortedSet<HierarchyMemberReference> inSet2;
                    // Mixed negation: the positive set is copied and the negated set subtracted,
                    // so IN {a,b} AND NOT IN {b} gives IN {a}, and an empty difference gives
                    // FALSE.
                    if (leftIn.Negated)
                    {
                        inSet1 = leftIn.Right;
                        inSet2 = new SortedSet<HierarchyMemberReference>(rightIn.Right, new HierarchyMembersLexicalSorter());
                    }
                    else
                    {
                        inSet1 = rightIn.Right;
                        inSet2 = new SortedSet<HierarchyMemberReference>(leftIn.Right, new HierarchyMembersLexicalSorter());
                    }

                    inSet2.ExceptWith(inSet1);

                    if (inSet2.Count == 0)
                    {
                        result = new TruthValue(false);
                        return true;
                    }

                    result = new InHierarchyLevelMembersExpression(leftIn.Left, inSet2, false);
                    return true;
                }

                result = null;
                return false;
            }
            //Different orderd instance of the above
            if (leftIn != null)
            {
                // With exactly one set test present, it is moved into rightIn so the code below
                // handles either operand order.
                rightIn = leftIn;
                leftIn = null;
            }

            // The other operand must be a single-member test on the same level, or no rewrite is
            // made.
            IsHierarchyLevelMemberExpression isHierarchyLevelMemberExpression = left as IsHierarchyLevelMemberExpression ?? right as IsHierarchyLevelMemberExpression;
            if (isHierarchyLevelMemberExpression == null)
            {
                result = null;
                return false;
            }

            if (!rightIn.Left.UniqueName.Equals(isHierarchyLevelMemberExpression.Left.UniqueName, StringComparison.Ordinal))
            {
                result = null;
                return false;
            }

            // Same negation: the single member is wrapped as a one-member set test and combined
            // like two sets, so x = a AND IN {a,b} gives IN {a} and x <> a AND NOT IN {b} gives
            // NOT IN {a,b}.
            if (isHierarchyLevelMemberExpression.Negated == rightIn.Negated)
            {
                SortedSet<HierarchyMemberReference> hierarchyMemberReferences = new SortedSet<HierarchyMemberReference>(rightIn.Right, new HierarchyMembersLexicalSorter());
                InHierarchyLevelMembersExpression inClone = new InHierarchyLevelMembersExpression(isHierarchyLevelMemberExpression.Left,
                    isHierarchyLevelMemberExpression.Right, isHierarchyLevelMemberExpression.Negated);
                if (rightIn.Negated)
                {
                    hierarchyMemberReferences.UnionWith(inClone.Right);
                }
                else
                {
                    hierarchyMemberReferences.IntersectWith(inClone.Right);
                }

                if (hierarchyMemberReferences.Count == 0)
                {
                    result = new TruthValue(false);
                    return true;
                }

                result = new InHierarchyLevelMembersExpression(rightIn.Left, hierarchyMemberReferences, rightIn.Negated);
                return true;
            }

            // Mixed negation: the positive members minus the excluded ones form the result, for
            // example x <> a AND IN {a,b} gives IN {b}, and x = a AND NOT IN {a} gives FALSE.
            SortedSet<HierarchyMemberReference> set1;
            SortedSet<HierarchyMemberReference> set2;
            if (isHierarchyLevelMemberExpression.Negated)
            {
                set1 = new SortedSet<HierarchyMemberReference>(new HierarchyMembersLexicalSorter()) { isHierarchyLevelMemberExpression.Right };
                set2 = new SortedSet<HierarchyMemberReference>(rightIn.Right, new HierarchyMembersLexicalSorter());
            }
            else
            {
                set1 = rightIn.Right;
                set2 = new SortedSet<HierarchyMemberReference>(new HierarchyMembersLexicalSorter()) { isHierarchyLevelMemberExpression.Right };
            }

            set2.ExceptWith(set1);

            if (set2.Count == 0)
            {
                result = new TruthValue(false);
                return true;
            }

            result = new InHierarchyLevelMembersExpression(rightIn.Left, set2, false);
            return true;
        }

        /// <summary>
        /// Mirror of the conjunction rewrite for "left OR right", with union and intersection
        /// swapped and TRUE taking the place of FALSE.
        /// </summary>
        protected static bool TryTransformHierarchyLevelMembersDisjunction(Expression left, Expression right, out Expression result)
        {
            InHierarchyLevelMembersExpression leftIn = left as InHierarchyLevelMembersExpression;
            InHierarchyLevelMembersExpression rightIn = right as InHierarchyLevelMembersExpression;
            if (leftIn == null && rightIn == null)
            {//Standard optimization including IsHierarchyLevelMemberExpression (=-expressions)

                IsHierarchyLevelMemberExpression leftIs = left as IsHierarchyLevelMemberExpression;
                IsHierarchyLevelMemberExpression rightIs = right as IsHierarchyLevelMemberExpression;
                // Two single-member tests must be on the same level, compared ordinally.
                if (leftIs != null && rightIs != null && leftIs.Left.UniqueName.Equals(rightIs.Left.UniqueName, StringComparison.Ordinal))
                {
                    if (leftIs.Negated == rightIs.Negated)
                    {
                        // x = a OR x = b becomes IN {a, b}, which collapses to one member when a
                        // equals b.
                        if (!leftIs.Negated)
                        {
                            SortedSet<HierarchyMemberReference> hierarchyMemberReferences = new SortedSet<HierarchyMemberReference>(new HierarchyMembersLexicalSorter()) { leftIs.Right, rightIs.Right };
                            result = new InHierarchyLevelMembersExpression(leftIs.Left, hierarchyMemberReferences, leftIs.Negated);
                            return true;
                        }
                        //Both are negated

                        if (leftIs.Right.UniqueName.Equals(rightIs.Right.UniqueName, StringComparison.OrdinalIgnoreCase))
                        {
                            result = leftIs; //They are the same, take the first
                            return true;
                        }
                        result = new TruthValue(true);
                        return true;
                    }

                    //Both are NOT of the same negated, meaning that they intercept
                    if (leftIs.Right.UniqueName.Equals(rightIs.Right.UniqueName, StringComparison.Ordinal))
                    {
                        result = new TruthValue(true);
                        return true;
                    }

                    // x <> a OR x = b, with different members, reduces to x <> a, the negated
                    // test; the same member on both sides gives TRUE.
                    result = leftIs.Negated ? leftIs : rightIs;
                    return true;
                }
                result = null;
                return false;
            }

            if (leftIn != null && rightIn != null)
            {
                if (leftIn.Left.UniqueName.Equals(rightIn.Left.UniqueName, StringComparison.Ordinal))
                {
                    if (leftIn.Negated == rightIn.Negated)
                    {
                        // Both negated: intersection, so NOT IN {a,b} OR NOT IN {b,c} gives NOT IN
                        // {b}, and an empty intersection gives TRUE; both positive: union of the
                        // members.
                        SortedSet<HierarchyMemberReference> hierarchyMemberReferences = new SortedSet<HierarchyMemberReference>(leftIn.Right, new HierarchyMembersLexicalSorter());
                        if (leftIn.Negated)
                        {
                            hierarchyMemberReferences.IntersectWith(rightIn.Right);
                        }
                        else
                        {
                            hierarchyMemberReferences.UnionWith(rightIn.Right);
                        }

                        if (hierarchyMemberReferences.Count == 0)
                        {
                            result = new TruthValue(true);
                            return true;
                        }

                        result = new InHierarchyLevelMembersExpression(leftIn.Left, hierarchyMemberReferences, leftIn.Negated);
                        return true;
                    }

                    //Both are NOT of the same negated
                    SortedSet<HierarchyMemberReference> inSet1;
                    SortedSet<HierarchyMemberReference> inSet2;
                    // Mixed negation: the excluded members are copied and the allowed ones
                    // subtracted, so NOT IN {a,b} OR IN {b} gives NOT IN {a}.
                    if (leftIn.Negated)
                    {
                        inSet1 = new SortedSet<HierarchyMemberReference>(leftIn.Right, new HierarchyMembersLexicalSorter());
                        inSet2 = rightIn.Right;
                    }
                    else
                    {
                        inSet1 = new SortedSet<HierarchyMemberReference>(rightIn.Right, new HierarchyMembersLexicalSorter());
                        inSet2 = leftIn.Right;
                    }

                    inSet1.ExceptWith(inSet2);

                    if (inSet1.Count == 0) //intercepted all of the negated
                    {
                        // When the subtraction leaves nothing, the disjunction is always true.
                        result = new TruthValue(true);
                        return true;
                    }

                    result = new InHierarchyLevelMembersExpression(leftIn.Left, inSet1, true);
                    return true;
                }

                result = null;
                return false;
            }
            //Different orderd instance of the above
            if (leftIn != null)
            {
                // With one set test present, it is moved into rightIn so either operand order is
                // handled.
                rightIn = leftIn;
                leftIn = null;
            }

            IsHierarchyLevelMemberExpression isHierarchyLevelMemberExpression = left as IsHierarchyLevelMemberExpression ?? right as IsHierarchyLevelMemberExpression;
            if (isHierarchyLevelMemberExpression == null)
            {
                result = null;
                return false;
            }

            if (!rightIn.Left.UniqueName.Equals(isHierarchyLevelMemberExpression.Left.UniqueName, StringComparison.Ordinal))
            {
                result = null;
                return false;
            }

            // Same negation: the single member joins the set by union for positive tests or by
            // intersection for negated ones, so x = c OR IN {a,b} gives IN {a,b,c}.
            if (isHierarchyLevelMemberExpression.Negated == rightIn.Negated)
            {
                SortedSet<HierarchyMemberReference> hierarchyMemberReferences = new SortedSet<HierarchyMemberReference>(rightIn.Right, new HierarchyMembersLexicalSorter());
                InHierarchyLevelMembersExpression inClone = new InHierarchyLevelMembersExpression(isHierarchyLevelMemberExpression.Left,
                    isHierarchyLevelMemberExpression.Right, isHierarchyLevelMemberExpression.Negated);
                if (rightIn.Negated)
                {
                    hierarchyMemberReferences.IntersectWith(inClone.Right);
                }
                else
                {
                    hierarchyMemberReferences.UnionWith(inClone.Right);
                }

                if (hierarchyMemberReferences.Count == 0)
                {
                    result = new TruthValue(true);
                    return true;
                }

                result = new InHierarchyLevelMembersExpression(rightIn.Left, hierarchyMemberReferences, rightIn.Negated);
                return true;
            }

            // Mixed negation: the excluded members minus the allowed ones stay excluded, for
            // example x <> a OR IN {a,b} gives TRUE and x = a OR NOT IN {a,b} gives NOT IN {b}.
            SortedSet<HierarchyMemberReference> set1;
            SortedSet<HierarchyMemberReference> set2;
            if (isHierarchyLevelMemberExpression.Negated)
            {
                set1 = new SortedSet<HierarchyMemberReference>(new HierarchyMembersLexicalSorter()) { isHierarchyLevelMemberExpression.Right };
                set2 = rightIn.Right;
            }
            else
            {
                set1 = new SortedSet<HierarchyMemberReference>(rightIn.Right, new HierarchyMembersLexicalSorter());
                set2 = new SortedSet<HierarchyMemberReference>(new HierarchyMembersLexicalSorter()) { isHierarchyLevelMemberExpression.Right };
            }

            set1.ExceptWith(set2);

            // When the subtraction leaves nothing, the disjunction is always true.
            if (set1.Count == 0)
            {
                result = new TruthValue(true);
                return true;
            }

            result = new InHierarchyLevelMembersExpression(rightIn.Left, set1, true);
            return true;
        }

        /// <summary>
        /// Builds a reference to one member of a level in its hierarchy, either by key or by name;
        /// the level reference pairs the level looked up by its group-by level name with the level
        /// itself.
        /// </summary>
        private static HierarchyMemberReference CreateHierarchyMember(MdxTranslationEnvironment environment,
            HierarchyDefinition hierarchy, HierarchyLevelDefinition level, string member, bool isMemberKey)
        {
            HierarchyReference hierarchyReference = new HierarchyReference(hierarchy);
            LevelReference levelReference = new LevelReference(environment.Metadata.LookUpLevel(level.MdxGroupByLevelName), level);

            if (isMemberKey)
            {
                // Keys are passed through unchanged.
                return new HierarchyMemberKeyReference(hierarchyReference, levelReference, member);
            }
            else
            {
                // Names are passed through MakeMdxSafeName before being embedded, and the same
                // level reference is given for both level roles.
                return new HierarchyMemberNameReference(hierarchyReference, levelReference, levelReference,
                    MdolapUtilityMethods.MakeMdxSafeName(member));
            }
        }

        /// <summary>
        /// KEYOF accepts only a translated column identifier; any other argument, such as a
        /// literal, throws NotSupported.
        /// </summary>
        private static DxpColumnIdentifier GetColumnReferenceFromParameter(string functionName, Expression parameter)
        {
            DxpColumnIdentifier columnReference = parameter as DxpColumnIdentifier;
            if (columnReference == null)
            {
                throw Internals.ExceptionHelper.NotSupported(functionName + " only supports a [column] as parameter.");
            }
            return columnReference;
        }
        #endregion
        #region Expression visitor helpers

        /// <summary>
        /// The four ordering comparisons share one pattern: translate both operands, fold integer
        /// constants or a Null operand, otherwise build the comparison node.
        /// </summary>
        private void HandleLessThanExpression(SqlBinaryExpression lessThanExpression)
        {
            Expression left, right;
            VisitOperands(lessThanExpression, out left, out right);

            Expression simplifiedExpression;
            if (TryConstantFolding(left, "<", right, out simplifiedExpression))
            {
                stack.Push(simplifiedExpression);
                return;
            }

            stack.Push(new LessThanExpression(left, right));
        }

        /// <summary>
        /// Folds, for example, 4 &lt;= 4 to TRUE; non-constant operands keep a
        /// LessThanOrEqualToExpression.
        /// </summary>
        private void HandleLessThanOrEqualExpression(SqlBinaryExpression lessThanOrEqualExpression)
        {
            Expression left, right;
            VisitOperands(lessThanOrEqualExpression, out left, out right);

            Expression simplifiedExpression;
            if (TryConstantFolding(left, "<=", right, out simplifiedExpression))
            {
                stack.Push(simplifiedExpression);
                return;
            }

            stack.Push(new LessThanOrEqualToExpression(left, right));
        }

        /// <summary>
        /// Folds, for example, 2 &gt; 3 to FALSE; a Null operand makes the result Null.
        /// </summary>
        private void HandleGreaterThanExpression(SqlBinaryExpression greaterThanExpression)
        {
            Expression left, right;
            VisitOperands(greaterThanExpression, out left, out right);

            Expression simplifiedExpression;
            if (TryConstantFolding(left, ">", right, out simplifiedExpression))
            {
                stack.Push(simplifiedExpression);
                return;
            }

            stack.Push(new GreaterThanExpression(left, right));
        }

        /// <summary>
        /// Folds, for example, 5 &gt;= 1 to TRUE; otherwise builds a
        /// GreaterThanOrEqualToExpression.
        /// </summary>
        private void HandleGreaterThanOrEqualExpression(SqlBinaryExpression greaterThanOrEqualExpression)
        {
            Expression left, right;
            VisitOperands(greaterThanOrEqualExpression, out left, out right);

            Expression simplifiedExpression;
            if (TryConstantFolding(left, ">=", right, out simplifiedExpression))
            {
                stack.Push(simplifiedExpression);
                return;
            }

            stack.Push(new GreaterThanOrEqualToExpression(left, right));
        }

        /// <summary>
        /// Translates "=": comparing with a boolean constant is simplified first, then constants
        /// are folded, and only then is the level or equality rewrite attempted.
        /// </summary>
        private void HandleEqualsExpression(SqlBinaryExpression equalsExpression)
        {
            equalsExpression.Left.Accept(this);
            Expression left = (Expression)stack.Pop();

            equalsExpression.Right.Accept(this);
            Expression right = (Expression)stack.Pop();

            TruthValue leftAsTruth = left as TruthValue;
            if (leftAsTruth != null)
            {
                // x = TRUE becomes x and x = FALSE becomes NOT x; the same holds with the constant
                // on the right.
                stack.Push(leftAsTruth.Value ? right : new NotExpression(right));
                return;
            }
            
            TruthValue rightAsTruth = right as TruthValue;
            if (rightAsTruth != null)
            {
                stack.Push(rightAsTruth.Value ? left : new NotExpression(left));
                return;
            }

            Expression simplifiedExpression;
            if (TryConstantFolding(left, "=", right, out simplifiedExpression))
            {
                stack.Push(simplifiedExpression);
                return;
            }

            // TransformEquals is only reached when neither side is a TruthValue and the pair did
            // not fold.
            stack.Push(TransformEquals(left, right, false, environment));
        }

        /// <summary>
        /// Translates "&lt;&gt;" with the same order of checks as "=", passing negated so level
        /// tests come out with their Negated flag set.
        /// </summary>
        private void HandleNotEqualsExpression(SqlBinaryExpression notEqualsExpression)
        {
            notEqualsExpression.Left.Accept(this);
            Expression left = (Expression)stack.Pop();

            notEqualsExpression.Right.Accept(this);
            Expression right = (Expression)stack.Pop();

            TruthValue leftAsTruth = left as TruthValue;
            if (leftAsTruth != null)
            {
                // x <> TRUE becomes NOT x and x <> FALSE becomes x.
                stack.Push(leftAsTruth.Value ? new NotExpression(right) : right);
                return;
            }

            TruthValue rightAsTruth = right as TruthValue;
            if (rightAsTruth != null)
            {
                stack.Push(rightAsTruth.Value ? new NotExpression(left) : left);
                return;
            }

            Expression simplifiedExpression;
            if (TryConstantFolding(left, "<>", right, out simplifiedExpression))
            {
                stack.Push(simplifiedExpression);
                return;
            }

            Expression result = TransformEquals(left, right, true, environment);

            stack.Push(result);
        }
        #endregion


        /// <summary>
        /// Translates the left operand before the right, each popped immediately, so the stack is
        /// back to its starting depth on return.
        /// </summary>
        private void VisitOperands(SqlBinaryExpression binaryExpression, out Expression leftOperand, out Expression rightOperand)
        {
            binaryExpression.Left.Accept(this);
            leftOperand = (Expression)stack.Pop();

            binaryExpression.Right.Accept(this);
            rightOperand = (Expression)stack.Pop();
        }

        /// <summary>
        /// Translates the aggregation argument and builds a single-argument aggregation call with
        /// the SQL function name.
        /// </summary>
        private AggregationFunctionCall CreateAggregationFunctionCall(string name, SqlSetFunctionCall setFunctionCall)
        {
            setFunctionCall.Parameter.Accept(this);

            Expression parameter = (Expression)stack.Pop();
            // With DISTINCT, the argument is wrapped as DISTINCT(argument) inside the call, for
            // example COUNT(DISTINCT x) becomes COUNT(DISTINCT(x)).
            if (setFunctionCall.Distinct)
            {
                List<Expression> parameters = new List<Expression> { parameter };
                parameter = new FunctionCall("DISTINCT", parameters);
            }

            return new AggregationFunctionCall(name, new List<Expression> { parameter });
        }

        /// <summary>
        /// Converts the IN value list for a level into member references; the identifier is the
        /// level's unique name and must resolve in the metadata.
        /// </summary>
        private IEnumerable<HierarchyMemberReference> GetHierarchyMemberReferences(SqlInValuesExpression sqlInValuesExpression, string identifier, bool isMemberKeys)
        {
            HierarchyLevelDefinition level = environment.Metadata.LookUpLevel(identifier);
            if (level == null)
            {
                throw new InvalidOperationException(identifier + " is a level but cannot be found in the environment!!??");
            }
            
            List<HierarchyMemberReference> keyReferenceList = new List<HierarchyMemberReference>(sqlInValuesExpression.Right.Count);
            foreach (SqlExpression expression in sqlInValuesExpression.Right)
            {
                // Each list entry must be a string literal; a number or a column reference throws
                // before any translation happens.
                if (!(expression is SqlStringValue))
                {
                    throw new NotImplementedException("The elements in the value list after IN must be string constants (for a hierarchy column)");
                }

                expression.Accept(this);
                StringValue val = (StringValue)stack.Pop();
                // Each string's image becomes a key or name reference according to the KEYOF flag,
                // keeping the list order, so IN ('A','B') yields two references.
                keyReferenceList.Add(CreateHierarchyMember(environment, level.ParentHierarchy, level, val.Image,
                                                           isMemberKeys));
            }
            return keyReferenceList;
        }

        /// <summary>
        /// Expresses "value IN list" for non-level values as a CASE over the list entries.
        /// </summary>
        private SimpleCaseExpression CreateBooleanSimpleCaseExpression(
            Expression evaluatedExpression,
            IList<SqlExpression> whenSqlExpressions,
            bool valueIfFound)
        {
            // Every WHEN clause shares this one TruthValue instance as its result.
            TruthValue result = new TruthValue(valueIfFound);

            List<WhenClause> whenClauses = new List<WhenClause>(whenSqlExpressions.Count);
            foreach (SqlExpression sqlExpression in whenSqlExpressions)
            {
                sqlExpression.Accept(this);
                whenClauses.Add(new WhenClause((Expression)stack.Pop(), result));
            }

            // The ELSE value is the opposite truth value, so an unmatched value yields FALSE for
            // IN and TRUE for NOT IN.
            return new SimpleCaseExpression(evaluatedExpression, whenClauses, new TruthValue(!valueIfFound));
        }
    }
}
