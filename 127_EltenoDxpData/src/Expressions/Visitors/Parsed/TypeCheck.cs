/*
 * Type-checks a parsed SQL-like query tree and builds the matching type-checked tree, one visitor
 * instance per subtree. Each Visit method checks its node's children through VisitChild, usually
 * with a narrower or wider TableScope, then stores the new node in result, which the caller reads
 * through Result. In a select statement the from clause is checked first, because its scope is
 * what the select, where and group by clauses resolve names against. Select aliases are then added
 * to the scope used for order by. Copy constructors carry the settings, the main table name, the
 * preprocessor origin and the context flags into child visitors, while letting the scope and
 * context change.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Data.Expressions.Visitors.Typechecked;
using ExpessionTypeException = Elteno.Dxp.Data.Exceptions.ExpressionTypeException;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
    using System.Diagnostics.CodeAnalysis;
    using Elteno.Dxp.Data.Columns;
    using Elteno.Dxp.Data.DataOperations;
    using Elteno.Dxp.Data.Exceptions;
    using Elteno.Dxp.Data.Expressions.Visitors.Typechecked;
    using Elteno.Dxp.Framework.DocumentModel;
    using Elteno.Dxp.Framework.ImmutableCollections;
    using Elteno.Dxp.Internal.Utilities;
    using Elteno.Dxp.Internal.Utilities.Collections;
    using PairColumnOrigin = Elteno.Dxp.Internal.Utilities.Collections.Pair<Elteno.Dxp.Data.DataProperties.ImmutableDataColumnProperties, ColumnOrigin>;

    /// <summary>
    /// Visitor that converts ParsedSqlAst trees into TypecheckedSqlAst trees.
    /// </summary>
    internal sealed partial class TypeCheck : IParsedSqlAstVisitor
    {
        /// <summary>
        /// Builds a lookup from fiscal date-part function names to an extra static check on the
        /// parsed call. The lookup ignores case, so "fiscalyear" and "FISCALYEAR" find the same
        /// entry.
        /// </summary>
        private static Dictionary<string, Action<ParsedFunctionCall>> CreateAdditionalMethodTypeChecking()
        {
            return new Dictionary<string, Action<ParsedFunctionCall>>(StringComparer.OrdinalIgnoreCase)
            {
                { "FiscalYear", AdditionalFiscalDatePartTypeChecking },
                { "FiscalQuarter", AdditionalFiscalDatePartTypeChecking },
                { "FiscalMonth", AdditionalFiscalDatePartTypeChecking }
            };
        }

        /// <summary>
        /// Builds a case-insensitive lookup from function names to handlers that need the visitor
        /// instance as well as the call. Some names share one handler, such as DocumentProperty and
        /// AnalysisProperty. The three fiscal names also have entries in the additional-check
        /// lookup above.
        /// </summary>
        private static Dictionary<string, Action<TypeCheck, ParsedFunctionCall>> CreateSpecialTypeCheckers()
        {
            return new Dictionary<string, Action<TypeCheck, ParsedFunctionCall>>(StringComparer.OrdinalIgnoreCase)
            {
                { "ColumnProperty", TypeCheckColumnPropertyFunctionCall },
                { "DocumentProperty", TypeCheckDocumentPropertyFunctionCall },
                { "AnalysisProperty", TypeCheckDocumentPropertyFunctionCall },
                { "DataTableProperty", TypeCheckTablePropertyFunctionCall },
                { "Multi550BC684", TypeCheckMultiAggregationFunctionCall },
                { "Hierarchy550BC684", TypeCheckHierarchyMarker },
                { "ThenExpressionHierarchy550BC684", TypeCheckHierarchyMarker },
                { "FiscalYear", TypeCheckFiscalFunctionCall },
                { "FiscalQuarter", TypeCheckFiscalFunctionCall },
                { "FiscalMonth", TypeCheckFiscalFunctionCall },
                { "_InternalOverrideProperties", TypeCheckPropertiesMarker },
                { "_InternalAllIn", TypeCheckAllInFunctionCall },
            };
        }

        /// <summary>
        /// Supplies the tables that view objects may reference; a child visitor may get a different
        /// context through the second copy constructor.
        /// </summary>
        private readonly QualifiedTypeCheckContext typeCheckContext;
        /// <summary>
        /// Scope that column names resolve against in this visitor; VisitChild overloads pass other
        /// scopes to child visitors.
        /// </summary>
        private readonly TableScope tableScope;
        private readonly Settings settings;
        /// <summary>
        /// Written by each Visit method as its last step and read through Result once Accept
        /// returns.
        /// </summary>
        private TypecheckedSqlAst result;
        /// <summary>
        /// Set only through the first copy constructor; every other construction path starts it as
        /// false or copies the parent's value.
        /// </summary>
        private readonly bool insideMultipleTablesColumnExpression;
        private readonly string mainTableName;
        /// <summary>
        /// Never assigned in these constructors except when copied from a parent, so a root visitor
        /// starts with null.
        /// </summary>
        private string currentReferencedTable;
        /// <summary>
        /// Nullable, but every constructor leaves it as false or the parent's value.
        /// </summary>
        private bool? isAggregationMethodOrInside;
        /// <summary>
        /// May be null; CombineWithPreprocessorProperties then leaves column origins unchanged.
        /// </summary>
        private readonly ColumnOrigin.PossiblyUsedPreprocessorPropertiesOrigin preprocessorPropertiesColumnOrigin;

        /// <summary>
        /// Root constructor: turns the used preprocessor variables into a column origin once, so
        /// child visitors share that origin instead of rebuilding it.
        /// </summary>
        public TypeCheck(QualifiedTypeCheckContext typeCheckContext, TableScope scope, Settings settings, string mainTableName,
            UsedPreprocessorVariables usedPreprocessorVariables)
            : this(typeCheckContext, scope, settings, mainTableName, TypecheckedCreator.CreatePreprocessorPropertiesColumnOrigin(usedPreprocessorVariables))
        {
        }

        /// <summary>
        /// Shared initializer that every other constructor reaches; it resets both context flags to
        /// false, and callers that inherit state restore it afterwards.
        /// </summary>
        TypeCheck(QualifiedTypeCheckContext typeCheckContext, TableScope scope, Settings settings, string mainTableName,
            ColumnOrigin.PossiblyUsedPreprocessorPropertiesOrigin preprocessorPropertiesColumnOrigin)
        {
            this.typeCheckContext = typeCheckContext;
            this.tableScope = scope;
            this.settings = settings;
            this.insideMultipleTablesColumnExpression = false;
            this.isAggregationMethodOrInside = false;
            this.mainTableName = mainTableName;
            this.preprocessorPropertiesColumnOrigin = preprocessorPropertiesColumnOrigin;
        }

        /// <summary>
        /// Copy ctor
        /// </summary>
        private TypeCheck(TypeCheck parent, TableScope newScope, bool insideMultipleTablesExpression)
            : this(parent, parent.typeCheckContext, newScope)
        {
            // Runs after the chained constructor has copied the parent's flag, so the explicit
            // argument wins over the inherited value.
            this.insideMultipleTablesColumnExpression = insideMultipleTablesExpression;
        }

        /// <summary>
        /// Copy ctor
        /// </summary>
        private TypeCheck(TypeCheck parent, QualifiedTypeCheckContext typeCheckContext, TableScope newScope)
            : this(typeCheckContext, newScope, parent.settings, parent.mainTableName, parent.preprocessorPropertiesColumnOrigin)
        {
            // Re-applies the parent's state after the base initializer has reset it, so nested
            // visitors keep the multi-table, referenced-table and aggregation context.
            this.insideMultipleTablesColumnExpression = parent.insideMultipleTablesColumnExpression;
            this.currentReferencedTable = parent.currentReferencedTable;
            this.isAggregationMethodOrInside = parent.isAggregationMethodOrInside;
        }

        /// <summary>
        /// Joins a column's origin with the preprocessor origin, so a result records that it may
        /// depend on preprocessor properties; with no such origin the input is returned as is.
        /// </summary>
        private ColumnOrigin CombineWithPreprocessorProperties(ColumnOrigin columnOrigin)
        {
            return this.preprocessorPropertiesColumnOrigin != null
                ? ColumnOrigin.Combine(columnOrigin, this.preprocessorPropertiesColumnOrigin)
                : columnOrigin;
        }

        /// <summary>
        /// Holds null until a Visit method has run on this instance.
        /// </summary>
        public TypecheckedSqlAst Result
        {
            get { return this.result; }
        }

        public void Visit(ParsedSelectStatement selectStatement)
        {
            // The from clause is checked before the other clauses because it decides the scope
            // they resolve against.
            TypecheckedFromClause fromClause = this.VisitChild<TypecheckedFromClause>(selectStatement.FromClause);

            TableScope currentScope = this.tableScope;
            // The code handles a null from clause, in which case the visitor's own scope stays in
            // use.
            if (fromClause != null)
            {
                currentScope = fromClause.TableScope;
            }

            TypecheckedSelectClause selectClause =
                this.VisitChild<TypecheckedSelectClause>(selectStatement.SelectClause, currentScope);

            TypecheckedWhereClause whereClause =
                this.VisitChild<TypecheckedWhereClause>(selectStatement.WhereClause, currentScope);

            TypecheckedGroupByClause groupByClause =
                this.VisitChild<TypecheckedGroupByClause>(selectStatement.GroupByClause, currentScope);

            // If we have a group by clause then we must check that group by does not contradict the select.
            if (groupByClause != null)
            {
                // Collects the names that the finder reports for every group-by expression into
                // one set, which each select column is checked against below.
                var groupByColumns = new Set<string>();
                foreach (TypecheckedColumnExpression expr in groupByClause.GroupByColumns)
                {
                    var visitor = new ColumnsNotInsideAggregationMethodFinder(false);
                    expr.Accept(visitor);

                    groupByColumns.AddRange(visitor.Columns);
                }

                // Each name the finder reports for a select column must be in the group-by set.
                // For example, if a select column yields "C" and no group-by expression yields
                // "C", ColumnNotInGroupByClause is thrown for "C".
                foreach (TypecheckedColumnExpression expr in selectClause.Columns)
                {
                    var visitor = new ColumnsNotInsideAggregationMethodFinder(false);
                    expr.Accept(visitor);


                    foreach (var columnString in visitor.Columns)
                    {
                        if (!groupByColumns.Contains(columnString))
                        {
                            throw ExpressionTypeException.ColumnNotInGroupByClause(columnString);
                        }
                    }
                }
            }

            // Add names from select clause to the table scope so they can be accessed in e.g. order by
            Dictionary<string, PairColumnOrigin> dictionary = new Dictionary<string, PairColumnOrigin>();
            // Explicit aliases go in first. Dictionary.Add throws if two select columns share an
            // explicit alias, which makes repeated explicit names fail.
            foreach (TypecheckedColumnExpression column in selectClause.Columns)
            {
                if (column.Parsed.Alias != null)
                {
                    var data = column.Properties;

                    dictionary.Add(column.Parsed.Alias.Name, new PairColumnOrigin(data, column.ColumnOrigin));
                }
            }
            // Implicit aliases are added only for columns without an explicit alias, only when the
            // name is non-empty, and only when it is not taken yet. So an explicit "X" beats an
            // implicit "X", and the first of two equal implicit names wins.
            foreach (TypecheckedColumnExpression column in selectClause.Columns)
            {
                if (column.Parsed.Alias == null && !string.IsNullOrEmpty(column.Parsed.ImplicitAlias) && !dictionary.ContainsKey(column.Parsed.ImplicitAlias))
                {
                    var data = column.Properties;

                    dictionary.Add(column.Parsed.ImplicitAlias, new PairColumnOrigin(data, column.ColumnOrigin));
                }
            }
            // The select names are added on top of the from scope, and only the order by clause
            // sees them. The where and group by clauses have already been checked against the
            // scope without them.
            currentScope = TableScope.FromSelectClause(dictionary, currentScope);

            // The order by clause is checked last so its sort specifications can refer to select
            // aliases.
            TypeCheckedOrderByClause orderByClause =
                this.VisitChild<TypeCheckedOrderByClause>(selectStatement.OrderByClause, currentScope);

            this.result = new TypecheckedSelectStatement(selectStatement, selectClause, fromClause, whereClause,
                groupByClause, orderByClause, currentScope);
        }

        public void Visit(ParsedSelectClause selectClause)
        {
            // Columns are checked in select order against this visitor's scope, and their order is
            // kept in the immutable list.
            ImmutableListBuilder<TypecheckedColumnExpression> columns = new ImmutableListBuilder<TypecheckedColumnExpression>(selectClause.Columns.Count);
            foreach (ParsedSelectItem parsedSelectItem in selectClause.Columns)
            {
                columns.Add(this.VisitChild<TypecheckedColumnExpression>(parsedSelectItem));
            }

            this.result = new TypecheckedSelectClause(selectClause, columns.Build());
        }

        public void Visit(ParsedFromClause fromClause)
        {
            // Source tables come first because their scope is the one every unpivot expression is
            // checked against.
            TypeCheckedTableDefinition typecheckedDefinition = this.VisitChild<TypeCheckedTableDefinition>(fromClause.SourceTables);
            List<TypecheckedUnpivotExpression> typecheckedUnpivots = new List<TypecheckedUnpivotExpression>(fromClause.UnpivotExpressions.Count);
            foreach (ParsedUnpivotExpression unpivot in fromClause.UnpivotExpressions)
            {
                // Every unpivot is checked against the source-table scope, not against the output
                // of an earlier unpivot.
                typecheckedUnpivots.Add(this.VisitChild<TypecheckedUnpivotExpression>(unpivot, typecheckedDefinition.TableScope));
            }

            this.result = new TypecheckedFromClause(fromClause, typecheckedDefinition, typecheckedUnpivots);
        }

        public void Visit(ParsedWhereClause whereClause)
        {
            TypecheckedColumnExpression expression = this.VisitChild<TypecheckedColumnExpression>(whereClause.Statement);
            // Rejects any non-Boolean filter, for example a numeric expression used as a where
            // condition.
            if (expression.ReturnType.DataType != DataType.Boolean)
            {
                throw new ExpressionTypeException("Where clause expression must be boolean.");
            }

            this.result = new TypecheckedWhereClause(whereClause, expression);
        }

        public void Visit(ParsedGroupByClause groupByClause)
        {
            ImmutableListBuilder<TypecheckedColumnExpression> groupByColumns = new ImmutableListBuilder<TypecheckedColumnExpression>(groupByClause.GroupByColumns.Count);
            foreach (ParsedSelectItem parsedColumn in groupByClause.GroupByColumns)
            {
                // Group-by items are checked like select items, so the same column expression
                // rules apply to them.
                groupByColumns.Add(this.VisitChild<TypecheckedColumnExpression>(parsedColumn));
            }

            this.result = new TypecheckedGroupByClause(groupByClause, groupByColumns.Build());
        }

        public void Visit(ParsedOrderByClause orderByClause)
        {
            ImmutableListBuilder<TypeCheckedSortSpecification> sortSpecifications = new ImmutableListBuilder<TypeCheckedSortSpecification>(orderByClause.SortSpecifications.Count);
            foreach (ParsedSortSpecification sortSpecification in orderByClause.SortSpecifications)
            {
                sortSpecifications.Add(this.VisitChild<TypeCheckedSortSpecification>(sortSpecification));
            }

            this.result = new TypeCheckedOrderByClause(orderByClause, sortSpecifications.Build());
        }

        public void Visit(ParsedSortSpecification sortSpecification)
        {
            // Wraps the parsed node directly; no child expression is type-checked here.
            this.result = new TypeCheckedSortSpecification(sortSpecification);
        }

        public void Visit(ParsedViewObject viewObject)
        {
            // A table unknown to the context fails before any scope is built. The exception
            // carries a localized user message naming the table.
            if (!this.typeCheckContext.ContainsTable(viewObject.MainTableName))
            {
                throw ExceptionHelper.SetUserMessage(new ExpressionTypeException(string.Format(
                    CultureInfo.InvariantCulture,
                    "Table {0} is not valid to use in this expression", viewObject.MainTableName)),
                    Localization.Format(Elteno.Dxp.Data.Properties.Resources.Expression_TableNotFound, viewObject.MainTableName),
                    true);
            }

            // With an alias, the scope is built from both the table name and the alias name;
            // otherwise only the table name is passed.
            TableScope scope = viewObject.Alias != null
                ? TableScope.FromTableReference(viewObject.MainTableName, viewObject.Alias.Name, this.typeCheckContext)
                : TableScope.FromTableReference(viewObject.MainTableName, this.typeCheckContext);

            this.result = new TypecheckedViewObject(viewObject,
                this.VisitChild<TypecheckedAlias>(viewObject.Alias), scope);
        }

        public void Visit(ParsedJoinDefinition joinDefinition)
        {
            // Both sides are checked with an unconstrained scope, so each side resolves its own
            // tables independently of the enclosing scope.
            TypeCheckedTableDefinition typecheckedLeft = this.VisitChildWithUnconstrainedScope<TypeCheckedTableDefinition>(joinDefinition.Left);
            TypeCheckedTableDefinition typecheckedRight = this.VisitChildWithUnconstrainedScope<TypeCheckedTableDefinition>(joinDefinition.Right);

            TableScope joinedTableScope = TableScope.FromJoin(typecheckedLeft.TableScope, typecheckedRight.TableScope);
            // The join condition is checked against the combined scope of both sides, so it can
            // reference columns from either one; a missing condition stays null.
            TypecheckedColumnExpression condition = joinDefinition.Condition != null
                ? this.VisitChild<TypecheckedColumnExpression>(joinDefinition.Condition, joinedTableScope)
                : null;

            this.result = new TypeCheckedJoinDefinition
                              (joinDefinition, typecheckedLeft, typecheckedRight, condition,
                              this.VisitChild<TypecheckedAlias>(joinDefinition.Alias), joinedTableScope);
        }

        public void Visit(ParsedUnionDefinition unionDefinition)
        {
            TypeCheckedTableDefinition typecheckedLeft = this.VisitChildWithUnconstrainedScope<TypeCheckedTableDefinition>(unionDefinition.Left);
            TypeCheckedTableDefinition typecheckedRight = this.VisitChildWithUnconstrainedScope<TypeCheckedTableDefinition>(unionDefinition.Right);

            Dictionary<string, PairColumnOrigin> resultDictionary = new Dictionary<string, PairColumnOrigin>();

            ImmutableListBuilder<TypecheckedColumnExpression> leftMatches = new ImmutableListBuilder<TypecheckedColumnExpression>(unionDefinition.LeftMatches.Count);
            // RightMatches and Aliases are indexed with the LeftMatches bounds, so they need at
            // least as many entries as LeftMatches.
            ImmutableListBuilder<TypecheckedColumnExpression> rightMatches = new ImmutableListBuilder<TypecheckedColumnExpression>(unionDefinition.LeftMatches.Count);

            ImmutableListBuilder<TypecheckedAlias> typecheckedAliases = new ImmutableListBuilder<TypecheckedAlias>(unionDefinition.LeftMatches.Count);

            for (int i = 0; i < unionDefinition.LeftMatches.Count; i++)
            {
                // Each match expression is first checked against its own side's scope only; the
                // typechecked nodes kept below come from the equality check.
                this.VisitChild<TypecheckedColumnExpression>(unionDefinition.LeftMatches[i], typecheckedLeft.TableScope);
                this.VisitChild<TypecheckedColumnExpression>(unionDefinition.RightMatches[i], typecheckedRight.TableScope);

                // An "=" comparison of the pair is type-checked in the joined scope, so both sides
                // have to be types the equality operator accepts together.
                ParsedBinaryOperator parsedBinaryOperator = new ParsedBinaryOperator("=", unionDefinition.LeftMatches[i], unionDefinition.RightMatches[i]);
                TableScope joinScope = TableScope.FromJoin(typecheckedLeft.TableScope, typecheckedRight.TableScope);

                TypecheckedBinaryOperator typecheckedBinaryOperator =
                    this.VisitChild<TypecheckedBinaryOperator>(parsedBinaryOperator, joinScope);

                TypecheckedColumnExpression lhs = typecheckedBinaryOperator.LeftHandSide;
                TypecheckedColumnExpression rhs = typecheckedBinaryOperator.RightHandSide;

                TypecheckedAlias resultAlias = this.VisitChild<TypecheckedAlias>(unionDefinition.Aliases[i]);
                // The result column takes the left side's data type, while its properties are
                // built from both the left and the right expression.
                var resultProperties = TypecheckedColumnExpression.CreateProperties(lhs.ReturnType.DataType, new[] { lhs, rhs });

                // Each union output alias must be unique, for example two output columns both
                // named "Id" throw here.
                if (resultDictionary.ContainsKey(resultAlias.Parsed.Name))
                {
                    throw new ExpressionTypeException("Duplicate alias found.");
                }

                resultDictionary.Add(resultAlias.Parsed.Name, new PairColumnOrigin(resultProperties, ColumnOrigin.Combine(lhs, rhs)));
                leftMatches.Add(lhs);
                rightMatches.Add(rhs);
                typecheckedAliases.Add(resultAlias);
            }

            string resultName;
            // The result scope is named by the union's own alias first, then the left side's
            // alias, then the left view object's table name. For example, an unaliased union whose
            // left side is table "Sales" is named "Sales".
            if (unionDefinition.Alias != null)
            {
                resultName = unionDefinition.Alias.Name;
            }
            else if (unionDefinition.Left.Alias != null)
            {
                resultName = unionDefinition.Left.Alias.Name;
            }
            else if (unionDefinition.Left is ParsedViewObject)
            {
                resultName = ((ParsedViewObject)unionDefinition.Left).MainTableName;
            }
            else
            {
                throw new ExpressionTypeException("Found no table alias to use for union's resulting table scope.");
            }

            // This is a bit weird, the union needs a method registry to function. Perhaps we should add "AllMethods" instead?
            ITypeCheckMethodRegistry registry = typecheckedLeft.TableScope.GetSingleMethodRegistryOrThrow();
            TableScope resultingScope =
                TableScope.FromUnion(resultName, resultDictionary, registry);

            // The union alias is checked last, after the result scope has been built from the
            // output columns.
            this.result = new TypeCheckedUnionDefinition(
                unionDefinition, typecheckedLeft, typecheckedRight,
                leftMatches.Build(), rightMatches.Build(), typecheckedAliases.Build(),
                this.VisitChild<TypecheckedAlias>(unionDefinition.Alias),
                resultingScope);
        }
    }
}
