/*
 * Type-checks object-level and comparison nodes of a parsed SQL tree: inline tables, subqueries,
 * unpivots, constants, column, hierarchy and selection references, function calls, casts, IN
 * comparisons and tuple comparisons. Each Visit method type-checks its children through
 * VisitChild, builds the matching type-checked node and stores it in the shared result field,
 * which the caller reads after the visit. Column references resolve against the current
 * tableScope, while tables, hierarchies and selections are looked up in typeCheckContext.
 * Mismatches throw ExpressionTypeException, usually with a localized user message attached through
 * ExceptionHelper.SetUserMessage. IN comparisons reconcile differing operand types by inserting
 * casts or rebuilding constant right-hand sides in another type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Data.Expressions.Visitors.Typechecked;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Cxx;
using System.Globalization;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.Properties;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed {
    sealed partial class TypeCheck : IParsedSqlAstVisitor {

        /// <summary>
        /// Checks an inline table one column at a time: the first value fixes the column's type,
        /// and each later value must have that same DataType instance or be a null constant. The
        /// aliases and their properties then form a TableScope, so later column references can
        /// resolve against the inline table's alias.
        /// </summary>
        public void Visit(ParsedInlineTableDefinition inlineTableDefinition) {
            var typecheckedColumnAliases = new Dictionary<string, Pair<ImmutableDataColumnProperties, ColumnOrigin>>();
            var typecheckedColumns = new ImmutableListBuilder<TypeCheckedInlineTableDefinition.Column>(inlineTableDefinition.Columns.Count);
            foreach (var column in inlineTableDefinition.Columns) {
                var columnValues = new ImmutableListBuilder<TypecheckedColumnExpression>();
                var typecheckedColumnValue = VisitChild<TypecheckedColumnExpression>(column.Values[0]);
                var expectedColumnType = typecheckedColumnValue.ReturnType;

                columnValues.Add(typecheckedColumnValue);
                for (int i = 1; i < column.Values.Count; i++) {
                    var typecheckedValue = VisitChild<TypecheckedColumnExpression>(column.Values[i]);
                    // Types are compared by reference, so two values count as matching only when
                    // they share the same DataType instance.
                    if (!Object.ReferenceEquals(expectedColumnType.DataType, typecheckedValue.ReturnType.DataType)) {
                        var nullConstant = typecheckedValue as TypeCheckedNullConstant; //Nulls should not be type-checked other then as part of other expressions. Type to Null when possible.
                        if (nullConstant == null) {
                            throw new ExpressionTypeException(Localization.FormatInvariant("Column {0} in InlineTable contains values with different types", column.Alias.Name));
                        }
                        // The null is rebuilt with the column's type and that type's default
                        // properties, keeping its parsed node, alias, metadata id and origin, so
                        // every value in the column ends up with one type.
                        typecheckedValue = new TypeCheckedNullConstant(nullConstant.Parsed, nullConstant.Alias, expectedColumnType, expectedColumnType.DataType.DefaultProperties, nullConstant.MetaDataId, nullConstant.ColumnOrigin);
                    }
                    columnValues.Add(typecheckedValue);
                }
                var alias = VisitChild<TypecheckedAlias>(column.Alias);
                var finalColumnValues = columnValues.Build();
                // Column properties come from the type's defaults rather than from any value, and
                // only the first value's origin is recorded for the alias.
                var columnProperties = expectedColumnType.DataType.DefaultProperties;
                // Two columns with the same alias name make Dictionary.Add throw
                // ArgumentException, since keys must be unique.
                typecheckedColumnAliases.Add(column.Alias.Name, new Pair<ImmutableDataColumnProperties, ColumnOrigin>(columnProperties, typecheckedColumnValue.ColumnOrigin));
                typecheckedColumns.Add(new TypeCheckedInlineTableDefinition.Column(finalColumnValues, alias));
            }
            var tableScope = TableScope.FromInlineTable(inlineTableDefinition.Alias.Name, typecheckedColumnAliases, typeCheckContext.GlobalMethodRegistry);
            result = new TypeCheckedInlineTableDefinition(inlineTableDefinition, typecheckedColumns.Build(), VisitChild<TypecheckedAlias>(inlineTableDefinition.Alias), tableScope);
        }
        public void Visit(ParsedSubQuery subQuery) {
            // The inner select is checked with the unconstrained-scope variant, and its TableScope
            // is republished under the subquery alias so outer references to its columns go
            // through that alias.
            var typedSelect = VisitChildWithUnconstrainedScope<TypecheckedSelectStatement>(subQuery.Query);
            var typedAlias = VisitChild<TypecheckedAlias>(subQuery.Alias);
            TypeCheckedSubQuery typecheckedSubQuery = new TypeCheckedSubQuery(subQuery, typedSelect, typedAlias, TableScope.FromSubQuery(typedSelect.TableScope, typedAlias.Parsed.Name));
            result = typecheckedSubQuery;
        }
        /// <summary>
        /// Unpivot yields two new columns: a pivot column, always typed String, and a value column
        /// whose type is derived from the types of all unpivoted columns. Both carry the combined
        /// origin of those columns.
        /// </summary>
        public void Visit(ParsedUnpivotExpression unpivot) {
            var typecheckedSelectItems = new ImmutableListBuilder<TypecheckedColumnObject>(unpivot.Columns.Count);
            var dataTypes = new List<DataType>(unpivot.Columns.Count);
            var propertyAccessors = new List<IDataPropertiesAccessor>(unpivot.Columns.Count);
            var columnOrigins = new ImmutableListBuilder<ColumnOrigin>();
            foreach (ParsedColumnObject column in unpivot.Columns) {
                var selectColumn = VisitChild<TypecheckedColumnObject>(column);
                dataTypes.Add(selectColumn.ReturnType.DataType);
                propertyAccessors.Add(selectColumn.Properties);
                typecheckedSelectItems.Add(selectColumn);
                columnOrigins.Add(selectColumn.ColumnOrigin);
            }
            // Origins are gathered in column order and combined once, then shared by the pivot and
            // value columns.
            var combined = ColumnOrigin.Combine(columnOrigins.Build());
            var typecheckedPivotColumn = new TypecheckedColumnObject(unpivot.PivotColumn, VisitChild<TypecheckedAlias>(unpivot.PivotColumn.Alias), DataType.String.CalculationType, ImmutableDataColumnProperties.Create(DataType.String), new CxxMetaDataId(), combined);
            var type = DataType.GetUnpivotResultType(dataTypes);
            var wrappedContainer = new WrappedPropertyContainer(type.DefaultProperties);
            // The value column's properties merge those of every unpivoted column on top of the
            // result type's defaults; an empty case-insensitive name set is passed in.
            var properties = DataColumnProperties.CombineProperties(type, wrappedContainer, propertyAccessors, new HashSet<string>(StringComparer.OrdinalIgnoreCase));
            var typecheckedValueColumn = new TypecheckedColumnObject(unpivot.ValueColumn, VisitChild<TypecheckedAlias>(unpivot.ValueColumn.Alias), type.CalculationType, properties, new CxxMetaDataId(), combined);
            result = new TypecheckedUnpivotExpression(unpivot, typecheckedValueColumn, typecheckedPivotColumn, typecheckedSelectItems.Build());
        }
        public void Visit(ParsedNullConstant nullConstant) {
            // A bare null has no type of its own, so it is typed Integer with an invalid-constant
            // origin; contexts such as inline tables or IN lists retype it when they need another
            // type.
            result = new TypeCheckedNullConstant(nullConstant, VisitChild<TypecheckedAlias>(nullConstant.Alias), DataType.Integer.CalculationType, ImmutableDataColumnProperties.Create(DataType.Integer), new CxxMetaDataId(), CombineWithPreprocessorProperties(ColumnOrigin.InvalidConstant(DataType.Integer)));
        }
        public void Visit(ParsedColumnObject columnObject) {
            // Two failures are told apart: a table known to the context but not visible in the
            // current scope, and a table that does not exist at all.
            if (!tableScope.Contains(columnObject.QualifiedColumnName.TableName))
            {
                if (typeCheckContext.ContainsTable(columnObject.QualifiedColumnName.TableName))
                {
                    throw ExceptionHelper
                          .SetUserMessage(new ExpressionTypeException(Localization.FormatInvariant("Column '{0}' refers to a table that is not in scope.", columnObject.QualifiedColumnName)),
                                          Localization.Format(Resources.Expression_TableNotInScope, columnObject.QualifiedColumnName));
                }

                throw ExceptionHelper
                      .SetUserMessage(new ExpressionTypeException(Localization.FormatInvariant("Column '{0}' refers to a non existing table.", columnObject.QualifiedColumnName)),
                                      Localization.Format(Resources.Expression_TableNotFound, columnObject.QualifiedColumnName.TableName));
            }

            ImmutableDataColumnProperties properties;
            ColumnOrigin columnOrigin;
            if (!tableScope.TryGetColumnAliasReference(columnObject.QualifiedColumnName, out properties, out columnOrigin)) {
                // For this one fixed table name the user message is the generic "expression is not
                // valid" text, while the technical message still names the missing column.
                if (columnObject.QualifiedColumnName.TableName.Equals("PostAgg{2CA662FF-5314-477B-8FC0-C6C0728C90CF}")) {
                    throw ExceptionHelper.SetUserMessage(new ExpressionTypeException(string.Format(CultureInfo.InvariantCulture, "The expression is not valid. Could not find column '{0}'.", columnObject.QualifiedColumnName)), Resources.Expression_ExpressionIsNotValid);
                }
                // When the setting is on and the column belongs to the main table, the user
                // message shows the bare column name; otherwise the fully qualified name is used.
                // The technical message always uses the qualified name.
                string columnName = settings.DoNotOutputMainTableNameInUserMessages && columnObject.QualifiedColumnName.TableName.Equals(mainTableName) ? columnObject.QualifiedColumnName.Name : columnObject.QualifiedColumnName.ToString();
                throw ExceptionHelper.SetUserMessage(new ExpressionTypeException(string.Format(CultureInfo.InvariantCulture, "Could not find column '{0}'.", columnObject.QualifiedColumnName)), Localization.Format(Resources.Expression_CouldNotFindColumn, columnName));
            }
            // The return type is the calculation type of the resolved column's data type, and the
            // origin is merged with preprocessor properties before being stored.
            result = new TypecheckedColumnObject(columnObject, VisitChild<TypecheckedAlias>(columnObject.Alias), properties.DataType.CalculationType, properties, new CxxMetaDataId(), CombineWithPreprocessorProperties(columnOrigin));
        }

        public void Visit(ParsedHierarchyObject hierarchyObject) {
            // Only axis hierarchies may be referenced without a table name; a data table hierarchy
            // must be qualified.
            if (!hierarchyObject.Name.HasTableName && !hierarchyObject.IsAxisHierarchy) {
                throw ExceptionHelper.SetUserMessage(new ExpressionTypeException("References to datatable hierarchies should be qualified"), "References to datatable hierarchies should be qualified");
            }
            // Axis hierarchies are looked up by bare name, data table hierarchies by the full
            // qualified name.
            bool containsHierarchy = hierarchyObject.IsAxisHierarchy
                                         ? typeCheckContext.ContainsAxisHierarchy(hierarchyObject.Name.Name)
                                         : typeCheckContext.ContainsValidDataTableHierarchy(hierarchyObject.Name);

            if (!containsHierarchy) {
                throw ExpressionTypeException.CouldNotFindHierarchy(hierarchyObject);
            }
            // A hierarchy reference is always typed String and carries an empty column list.
            result = new TypecheckedHierarchyObject(hierarchyObject, VisitChild<TypecheckedAlias>(hierarchyObject.Alias), ImmutableDataColumnProperties.Create(DataType.String), new CxxMetaDataId(), ImmutableList<TypecheckedColumnObject>.Empty);
        }

        /// <summary>
        /// Dispatch order matters: a special checker registered for the function name wins, then
        /// the multiple-tables setting selects the permissive path, and only otherwise is the
        /// standard check used.
        /// </summary>
        public void Visit(ParsedFunctionCall functionCall) {
            Action<TypeCheck, ParsedFunctionCall> typeChecker;
            if (specialTypeCheckers.TryGetValue(functionCall.FunctionName, out typeChecker)) {
                typeChecker(this, functionCall);
                return;
            }

            if(settings.AllowMultipleTablesInColumnExpression) {
                TypeCheckFunctionCallAllowingMultipleTables(functionCall);
                return;
            }

            TypeCheckFunctionCall(functionCall);
        }

        public void Visit(ParsedCast cast) {
            var expression = VisitChild<TypecheckedColumnExpression>(cast.Expression);
            // The result type is the cast's target type, while the aggregating flags are taken
            // over from the inner expression, so casting does not change whether an expression
            // aggregates.
            result = new TypecheckedCast(cast, expression, VisitChild<TypecheckedAlias>(cast.Alias), cast.ResultingDataType.CalculationType, expression.IsAggregating, expression.IsAggregatingOrConstant, new CxxMetaDataId());
        }
        public void Visit<T>(ParsedConstant<T> ct) {
            // The constant's origin records both its type and its value, marked as a valid
            // constant.
            result = new TypecheckedConstant<T>(ct, VisitChild<TypecheckedAlias>(ct.Alias), ct.DataType.CalculationType, new CxxMetaDataId(), CombineWithPreprocessorProperties(ColumnOrigin.ValidConstant(ct.DataType, ct.Value)));
        }
        public void Visit(ParsedSelectionObject selectionObject) {
            if (!typeCheckContext.ContainsSelection(selectionObject.Name)) {
                throw new ExpressionTypeException(string.Format(CultureInfo.InvariantCulture, "Could not find selection {0}.", selectionObject.Name));
            }
            // A selection reference is always a Boolean expression.
            result = new TypecheckedSelectionObject(selectionObject, VisitChild<TypecheckedAlias>(selectionObject.Alias), DataType.Boolean.CalculationType, ImmutableDataColumnProperties.Create(DataType.Boolean), 
                new CxxMetaDataId());
        }

        public void Visit(ParsedScalarSubQuery subQuery) {
            // Unlike a table subquery, the scalar subquery's select is visited with the current
            // typeCheckContext passed explicitly.
            var select = VisitChild<TypecheckedSelectStatement>(subQuery.Query, typeCheckContext);
            var alias = VisitChild<TypecheckedAlias>(subQuery.Alias);
            result = new TypecheckedScalarSubQuery(subQuery, select, alias);
        }
        /// <summary>
        /// Checks an IN comparison. All right-hand expressions must share one DataType instance; if
        /// that type differs from the left side's, a common type is chosen, and the left side is
        /// wrapped in a cast or the right-hand constants are rebuilt in the new type.
        /// </summary>
        public void Visit(ParsedInComparison inComparison) {
            var lhs = VisitChild<TypecheckedColumnExpression>(inComparison.LeftHandSide);
            var rhs = new ImmutableListBuilder<TypecheckedColumnExpression>(inComparison.RightHandSide.Count);
            var lhsDataType = lhs.ReturnType.DataType;
            // Undefined marks that no right-hand type has been seen yet; the first expression sets
            // it and every later one must match it.
            var rhsDataType = DataType.Undefined;
            // Tracks whether every right-hand item is a parsed constant, because only constants
            // can be recast to a different type.
            var constantExpression = true;
            foreach (var pexp in inComparison.RightHandSide) {
                if (!(pexp is IParsedConstant))
                    constantExpression = false;
                var texp = VisitChild<TypecheckedColumnExpression>(pexp);
                if (Object.ReferenceEquals(rhsDataType, DataType.Undefined))
                    rhsDataType = texp.ReturnType.DataType;
                else if (!Object.ReferenceEquals(rhsDataType, texp.ReturnType.DataType)) {
                    throw ExceptionHelper.SetUserMessage(new ExpressionTypeException("All right-hand-side expressions in an IN expression need to have the same type."), Resources.Expression_InComparisonRhsNeedSameType);
                }
                rhs.Add(texp);
            }
            if (!Object.ReferenceEquals(lhsDataType,rhsDataType)) {
                var rhsCastedType = rhsDataType;
                var lhsCastedType = lhsDataType;
                // Cast choices are tried in order: convert the constants to the left type, then
                // cast the left side to the right type, then find a shared target. For instance,
                // if the constants' type lists the left type among its lossless casts, only the
                // constants are converted and the left side stays as it is.
                if (constantExpression && rhsDataType.CastsWithoutPrecisionLossExceptSelf.Contains(lhsDataType)) {
                    rhsCastedType = lhsDataType;
                } else if(lhsDataType.CastsWithoutPrecisionLossExceptSelf.Contains(rhsDataType)) {
                    lhsCastedType = rhsDataType;
                } else {
                    bool found = false;
                    // The first entry in orderedCasts that both sides can reach without precision
                    // loss becomes the common type, so the list's order decides the result.
                    foreach (var orderedCast in orderedCasts) {
                        if (lhsDataType.CastsWithoutPrecisionLossExceptSelf.Contains(orderedCast) && rhsDataType.CastsWithoutPrecisionLossExceptSelf.Contains(orderedCast)) {
                            rhsCastedType = orderedCast;
                            lhsCastedType = orderedCast;
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                        throw ExceptionHelper.SetUserMessage(new ExpressionTypeException("The left-hand-side expression is not compatible with the right-hand-side."), Resources.Expression_InComparisonLhsNotCompatibleWithRhs);
                }
                if (!Object.ReferenceEquals(lhsDataType,lhsCastedType)) {
                    // A synthetic ParsedCast with no alias or other optional parts is built around
                    // the already parsed left side and visited, producing a TypecheckedCast.
                    var newParsed = new ParsedCast(lhs.Parsed, lhsCastedType, null, null, null);
                    lhs = VisitChild<TypecheckedCast>(newParsed);
                }
                if (!Object.ReferenceEquals(rhsDataType,rhsCastedType)) {
                    // Reached when the right side must change type; non-constant expressions
                    // cannot be rebuilt, so the comparison is rejected.
                    if (!constantExpression)
                        throw ExceptionHelper.SetUserMessage(new ExpressionTypeException("The left-hand-side expression is not compatible with the right-hand-side."), Resources.Expression_InComparisonLhsNotCompatibleWithRhs);
                    // The builder is replaced, discarding the expressions checked earlier; each
                    // constant is recast at parse level and checked again.
                    rhs = new ImmutableListBuilder<TypecheckedColumnExpression>(inComparison.RightHandSide.Count);
                    foreach (var pexp in inComparison.RightHandSide)
                    {
                        var newParsed = ((IParsedConstant) pexp).Cast(rhsCastedType);
                        // A constant whose cast produces a null constant is treated as
                        // incompatible rather than silently compared as null.
                        if(newParsed is ParsedNullConstant)
                            throw ExceptionHelper.SetUserMessage(new ExpressionTypeException("The left-hand-side expression is not compatible with the right-hand-side."), Resources.Expression_InComparisonLhsNotCompatibleWithRhs);
                        var texp = VisitChild<TypecheckedColumnExpression>(newParsed);
                        rhs.Add(texp);
                    }
                }

            }
            result = new TypecheckedInComparison(inComparison, lhs, rhs.Build(), VisitChild<TypecheckedAlias>(inComparison.Alias), new CxxMetaDataId());
        }
        /// <summary>
        /// Checks a tuple comparison against a subquery: the select is checked first, then each
        /// left expression is matched by position with the select's column of the same index. The
        /// DataType instances must be identical, because no casts are inserted here.
        /// </summary>
        public void Visit(ParsedSelectTupleComparison comparison) {
            var expressions = new ImmutableListBuilder<TypecheckedColumnExpression>(comparison.Lhs.Count);
            var i = 0;
            var tRhs = VisitChild<TypecheckedSelectStatement>(comparison.Rhs);
            foreach (var pexp in comparison.Lhs) {
                var texp = VisitChild<TypecheckedColumnExpression>(pexp);
                if (!Object.ReferenceEquals(texp.ReturnType.DataType, tRhs.Select.Columns[i].ReturnType.DataType))
                    throw new ExpressionTypeException(Localization.FormatInvariant("Datatypes {0} and {1} in tuple comparison does not match", texp.ReturnType.DataType.Name, tRhs.Select.Columns[i].ReturnType.DataType.Name));
                expressions.Add(texp);
                i++;
            }
            result = new TypeCheckedSelectTupleComparison(comparison, expressions.Build(), tRhs, VisitChild<TypecheckedAlias>(comparison.Alias), new CxxMetaDataId());
        }
    }
}
