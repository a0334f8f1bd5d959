/*
 * Type-checks three kinds of parsed function calls into typechecked function-call nodes, which are
 * stored in the visitor's result field: multi-aggregation calls resolved against registered
 * aggregation overloads, table property lookups and column property lookups. FindMultiMethod
 * narrows the overloads by argument count and accepts an exact type match. Failing that, it picks
 * the first overload reachable by lossless casts in a fixed data-type preference order, rewriting
 * the caller's argument lists with cast nodes. The two property methods are static and take the
 * TypeCheck instance explicitly; they validate argument shape and consult the context's property
 * registry before building a node whose column origin records the property.
 */
namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Elteno.Dxp.Data.Computations;
    using Elteno.Dxp.Data.Computations.CalculationMethods;
    using Elteno.Dxp.Data.Exceptions;
    using Elteno.Dxp.Data.Expressions.Parser;
    using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
    using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
    using Elteno.Dxp.Data.DataProperties;
    using Elteno.Dxp.Data.Methods;
    using Elteno.Dxp.Data.Methods.AggregationMethods;
    using Elteno.Dxp.Internal.Utilities;
    using Elteno.Dxp.Internal.Utilities.Collections;
    using Elteno.Dxp.Framework.ImmutableCollections;
    using Elteno.Dxp.Data.Cxx;
    using Elteno.Dxp.Data.Properties;

    /// <summary>
    /// Performs typechecking, types check resulting in an Abstract Syntax Tree.
    /// </summary>
    internal sealed partial class TypeCheck : IParsedSqlAstVisitor
    {
        /// <summary>
        /// Resolves a multi-aggregation call and sets this.result rather than returning a value.
        /// argumentTypes holds the call's types in signature order: index 0 stands for the unpivot
        /// position and index i above 0 matches additionalArguments[i - 1]. It must have at least 1
        /// + additionalTypes.Count entries. additionalArguments and unpivotArguments are modified
        /// in place when casts are inserted, so the caller's lists change.
        /// </summary>
        private void FindMultiMethod(ParsedFunctionCall functionCall, TypecheckedConstant<string> realFunctionName, TypecheckedConstant<int> numAdditionalArguments, List<TypecheckedColumnExpression> additionalArguments, List<CalculationType> additionalTypes, List<TypecheckedColumnExpression> unpivotArguments, DataType unpivotType, List<CalculationType> argumentTypes)
        {
            // Only aggregation-method overloads are considered; GetAllMethods also reports,
            // through reg, the registry whose nested-aggregation support is checked further down.
            var allowedCategories = new Set<DataMethodCategory>();
            allowedCategories.Add(DataMethodCategory.AggregationMethod);
            ITypeCheckMethodRegistry reg;
            IList<IDataMethodSignature> overloads = GetAllMethods(realFunctionName.Parsed.Value, allowedCategories, out reg);
            if (overloads.Count == 0)
            {
                // The invariant message becomes the exception text, while the localized one is
                // attached as the user-facing message.
                var exception = new ExpressionTypeException(Localization.FormatInvariant("Could not find method '{0}'.", realFunctionName.Parsed.Value));
                ExceptionHelper.SetUserMessage<ExpressionTypeException>(exception, Localization.Format(Resources.Expression_CouldNotFindFunction, realFunctionName.Parsed.Value), true);
                throw exception;
            }

            int numberOfArguments = 1 + additionalTypes.Count; // 1 arg for table, additional 'x' arguments

            // Each entry pairs the overload's argument types, as adapted to the call's argument
            // count, with the overload itself; later steps use the adapted list, not
            // o.ArgumentTypes.
            var correctArgCount = new List<Pair<IList<CalculationType>, IDataMethodSignature>>();

            foreach (var o in overloads)
            {
                IList<CalculationType> argTypes = o.ArgumentTypes;
                // AdaptToArguments may reshape a signature to the requested count; overloads whose
                // adapted list still has another length are dropped.
                argTypes = AdaptToArguments(argTypes, numberOfArguments);
                if (argTypes.Count == numberOfArguments)
                {
                    var pair = new Pair<IList<CalculationType>, IDataMethodSignature>(argTypes, o);
                    correctArgCount.Add(pair);
                }
            }

            // Overloads exist under the name, but none accepts this many arguments after
            // adaptation; unlike the missing-method case, this error carries no localized user
            // message.
            if (correctArgCount.Count == 0)
            {
                throw new ExpressionTypeException(Localization.FormatInvariant("The method call '{0}' does not have the right number of arguments.", realFunctionName.Parsed.Value));
            }

            IDataMethodSignature method = null;
            var potentialOverloads = new List<Pair<IList<CalculationType>, IDataMethodSignature>>();
            // First pass over the candidates in registry order. An exact match ends the search at
            // once. Any candidate whose only mismatches are between two column-typed positions is
            // kept in potentialOverloads for the casting pass.
            foreach (var potentialOverload in correctArgCount)
            {
                IList<CalculationType> argTypes = potentialOverload.First;

                bool isExactMatch = true;
                // Stays true only while every mismatch seen so far could be repaired by casting
                // one column to another.
                bool willStillBreakCasting = true;
                for (int i = 0; i < argTypes.Count; i++)
                {
                    CalculationType option = argTypes[i];
                    CalculationType definition = argumentTypes[i];

                    bool opiscolopt = option.ObjectType == CalculationObjectType.Column;
                    bool opiscoldef = definition.ObjectType == CalculationObjectType.Column;

                    // A column slot with Undefined data type in the signature accepts any column
                    // argument without breaking exactness, e.g. signature (Column<Undefined>,
                    // Column<Real>) matches call (Column<Integer>, Column<Real>) exactly; a
                    // non-column argument in that slot rules the overload out entirely.
                    if (opiscolopt && option.DataType == DataType.Undefined)
                    {
                        if (opiscoldef)
                        {
                            continue;
                        }
                        isExactMatch = false;
                        willStillBreakCasting = false;
                        break;
                    }

                    if (!option.Equals(definition))
                    {
                        isExactMatch = false;

                        // A mismatch involving a non-column side cannot be fixed by a cast, so the
                        // overload is left out of both the exact and the castable candidates.
                        if (!(opiscoldef && opiscolopt))
                        {
                            willStillBreakCasting = false;
                            break;
                        }
                    }
                }

                if (willStillBreakCasting)
                {
                    potentialOverloads.Add(potentialOverload);
                }
                // An exact match was also added to potentialOverloads just above, but setting
                // method here skips the casting pass.
                if (isExactMatch)
                {
                    // Even on an exact match, the unpivot columns must share one type: each whose
                    // data type differs from unpivotType is wrapped in a cast to it, and the cast
                    // is typechecked through VisitChild.
                    for (int i = 0; i < unpivotArguments.Count; i++)
                    {
                        if (!unpivotArguments[i].ReturnType.DataType.Equals(unpivotType))
                        {
                            ParsedCast cast = new ParsedCast(unpivotArguments[i].Parsed, unpivotType, null, null, null);
                            unpivotArguments[i] = VisitChild<TypecheckedCast>(cast);
                        }
                    }

                    method = potentialOverload.Second;
                    break;
                }
            }

            // Casting pass, reached only when no candidate matched exactly.
            if (method == null)
            {
                // Order in which target data types become acceptable. The allowed set grows by one
                // type per outer iteration, so an overload whose casts need only Integer wins over
                // one needing Real even if it is listed later.
                var operatorPreferenceReal = new List<DataType>(12)
                {
                    DataType.Integer,
                    DataType.LongInteger,
                    DataType.Real,
                    DataType.Currency,
                    DataType.String,
                    DataType.DateTime,
                    DataType.Date,
                    DataType.Time,
                    DataType.Boolean,
                    DataType.Binary,
                    DataType.TimeSpan,
                    DataType.SingleReal
                };


                var datatypepreference = new Set<DataType>();

                bool casted = false;
                foreach (DataType preferenceOption in operatorPreferenceReal)
                {
                    // Stops the outer loop once an overload was chosen during the previous
                    // iteration.
                    if (casted)
                    {
                        break;
                    }

                    datatypepreference.Add(preferenceOption);

                    foreach (Pair<IList<CalculationType>, IDataMethodSignature> potentialOverload in potentialOverloads)
                    {
                        IList<CalculationType> argTypes = potentialOverload.First;

                        bool willWork = true;

                        for (int i = 0; i < argTypes.Count; i++)
                        {
                            CalculationType potDef = argTypes[i];
                            CalculationType func = argumentTypes[i];
                            // A differing position needs a lossless cast from the call's type to
                            // the signature's type, and that target must already be in the
                            // preference set; an Undefined signature type passes without a check.
                            // Example: with the set {Integer, LongInteger}, call type Integer
                            // against signature LongInteger passes if Integer lists LongInteger
                            // among its lossless casts, while a Real signature fails until Real
                            // joins on the third iteration.
                            if (!potDef.Equals(func))
                            {
                                DataType potDefdataType = potDef.DataType;
                                if (!potDefdataType.Equals(DataType.Undefined))
                                {
                                    if (!func.DataType.CastsWithoutPrecisionLossExceptSelf.Contains(potDefdataType))
                                    {
                                        willWork = false;
                                        break;
                                    }

                                    DataType potDefDataType = potDef.DataType;
                                    if (!potDefDataType.Equals(DataType.Undefined))
                                    {
                                        if (!datatypepreference.Contains(potDefDataType))
                                        {
                                            willWork = false;
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        // Applies the casts for the chosen overload position by position, then
                        // records it and stops both loops.
                        if (willWork)
                        {
                            for (int i = 0; i < argTypes.Count; i++)
                            {
                                CalculationType potDef = argTypes[i];
                                CalculationType func = argumentTypes[i];

                                if (potDef.Equals(func))
                                {
                                    // Position 0 stands for the unpivot columns: even when its
                                    // type already matches, those columns are cast to unpivotType
                                    // so they share one type.
                                    if (i == 0)
                                    {
                                        for (int j = 0; j < unpivotArguments.Count; j++)
                                        {
                                            if (!unpivotType.Equals(unpivotArguments[j].ReturnType.DataType))
                                            {
                                                ParsedCast cast = new ParsedCast(unpivotArguments[j].Parsed, unpivotType, null, null, null);
                                                unpivotArguments[j] = VisitChild<TypecheckedCast>(cast);
                                            }
                                        }
                                    }
                                    continue;
                                }

                                DataType potDefDataType = potDef.DataType;
                                // An Undefined signature type at position 0 also keeps unpivotType
                                // as the common target for the unpivot columns.
                                if (potDefDataType.Equals(DataType.Undefined) && i == 0)
                                {
                                    for (int j = 0; j < unpivotArguments.Count; j++)
                                    {
                                        if (!unpivotType.Equals(unpivotArguments[j].ReturnType.DataType))
                                        {
                                            ParsedCast cast = new ParsedCast(unpivotArguments[j].Parsed, unpivotType, null, null, null);
                                            unpivotArguments[j] = VisitChild<TypecheckedCast>(cast);
                                        }
                                    }
                                    continue;
                                }

                                // Otherwise the unpivot columns are cast to the signature's data
                                // type at position 0, not to unpivotType.
                                if (i == 0)
                                {
                                    for (int j = 0; j < unpivotArguments.Count; j++)
                                    {
                                        if (!potDefDataType.Equals(unpivotArguments[j].ReturnType.DataType))
                                        {
                                            ParsedCast cast = new ParsedCast(unpivotArguments[j].Parsed, potDefDataType, null, null, null);
                                            unpivotArguments[j] = VisitChild<TypecheckedCast>(cast);
                                        }
                                    }
                                }
                                else if (!potDefDataType.Equals(DataType.Undefined))
                                {
                                    // Positions after 0 map to additionalArguments shifted down by
                                    // one; an Undefined target leaves the argument unchanged.
                                    ParsedCast pc = new ParsedCast(additionalArguments[i - 1].Parsed, potDefDataType, null, null, null);
                                    additionalArguments[i - 1] = VisitChild<TypecheckedCast>(pc);
                                }
                            }

                            method = potentialOverload.Second;
                            casted = true;
                            break;
                        }
                    }
                }
            }

            // Neither an exact match nor any overload reachable through the preference list was
            // found.
            if (method == null)
            {
                throw new ExpressionTypeException(Localization.FormatInvariant("Invalid type for function call '{0}'.", realFunctionName.Parsed.Value));
            }

            // Final argument order is fixed: the method's query operator name as a string
            // constant, the count of additional arguments, the additional arguments, then the
            // unpivot columns. The 2 in the capacity counts the first two.
            var allArguments = new ImmutableListBuilder<TypecheckedColumnExpression>(2 + additionalArguments.Count + unpivotArguments.Count);

            var name = ParsedSelectItem.Constant(method.QueryOperatorName, DataType.String);
            var textConstantColumnOrigin = ColumnOrigin.ValidConstant(name.DataType, name.Value);

            allArguments.Add(new TypecheckedConstant<string>(name, null, name.DataType.CalculationType, new CxxMetaDataId(), textConstantColumnOrigin));
            allArguments.Add(numAdditionalArguments);
            allArguments.AddRange(additionalArguments);
            allArguments.AddRange(unpivotArguments);

            bool isaggregating = false;
            // Any aggregating argument means the call nests aggregations, which is allowed only
            // when the registry returned with the overloads supports it.
            foreach (TypecheckedColumnExpression colexpr in allArguments)
            {
                if (colexpr.IsAggregating)
                {
                    isaggregating = true;
                    break;
                }
            }

            if (isaggregating && !reg.SupportsNestedAggregations)
            {
                throw ExpressionTypeException.NestedAggregationMethods();
            }

            // OVER expressions are typechecked as given and passed on in their original order.
            var overexprs = new ImmutableListBuilder<TypecheckedColumnExpression>();
            foreach (var overExpression in functionCall.OverExpressions)
            {
                overexprs.Add(VisitChild<TypecheckedColumnExpression>(overExpression));
            }

            // The node always reports itself as aggregating and takes the chosen overload's result
            // type as its return type. Its origin comes from the visitor's
            // preprocessorPropertiesColumnOrigin.
            MultiAggregation m = new MultiAggregation(method.ResultType);
            this.result = new TypecheckedFunctionCall(parsedFunctionCall: functionCall,
                arguments: allArguments.Build(),
                overExpressions: overexprs.Build(),
                alias: VisitChild<TypecheckedAlias>(functionCall.Alias),
                implementationMethod: new DataMethodInformation(m),
                method: m,
                returnType: method.ResultType.CalculationType,
                isAggregating: true,
                isAggregatingOrConstant: true,
                metaDataId: new CxxMetaDataId(),
                preprocessorOrigin: this.preprocessorPropertiesColumnOrigin
                );
        }

        /// <summary>
        /// Typechecks a call that reads one table property by name and sets typeCheck.result.
        /// Argument-shape problems raise the generic invalid-type exception before the property
        /// registry is consulted.
        /// </summary>
        private static void TypeCheckTablePropertyFunctionCall(TypeCheck typeCheck, ParsedFunctionCall functionCall)
        {
            if (functionCall.Arguments.Count != 1)
            {
                throw CreateInvalidTypeException(functionCall);
            }

            if (functionCall.OverExpressions.Count != 0)
            {
                throw CreateInvalidTypeException(functionCall);
            }

            // Checked on the parsed node before visiting, so only a literal string is accepted,
            // not an expression that yields a string.
            if (!(functionCall.Arguments[0] is ParsedConstant<string>))
            {
                throw CreateInvalidTypeException(functionCall);
            }

            TypecheckedConstant<string> propertyName = typeCheck.VisitChild<TypecheckedConstant<string>>(functionCall.Arguments[0]);
            // An empty name is rejected as a shape error, not reported as a missing property.
            if (propertyName == null || string.IsNullOrEmpty(propertyName.Parsed.Value))
            {
                throw CreateInvalidTypeException(functionCall);
            }

            string tablePropertyName = propertyName.Parsed.Value;

            // A null registry means the context offers no properties at all, which is reported
            // separately from an unknown name.
            if (typeCheck.typeCheckContext.PropertyRegistry == null)
            {
                var exception = new ExpressionTypeException(Localization.FormatInvariant("Table properties cannot be referenced in the current context."));
                ExceptionHelper.SetUserMessage<ExpressionTypeException>(exception, Resources.Expression_NoTableProperties, true);
                throw exception;
            }

            if (!typeCheck.typeCheckContext.PropertyRegistry.ContainsProperty(DataPropertyClass.Table, tablePropertyName))
            {
                var exception = new ExpressionTypeException(string.Format(CultureInfo.InvariantCulture, "The table property '{0}' does not exist.", tablePropertyName));
                ExceptionHelper.SetUserMessage<ExpressionTypeException>(exception, Localization.Format(Resources.Expression_TablePropertyDoesNotExist, tablePropertyName), true);
                throw exception;
            }

            IDataProperty property = typeCheck.typeCheckContext.PropertyRegistry.GetProperty(DataPropertyClass.Table, tablePropertyName);
            DataType propertydatatype = property.DataType;
            // List-valued properties and properties without a data type cannot become a
            // single-valued result.
            if (property.IsListValued || propertydatatype == null)
            {
                var exception = new ExpressionTypeException(string.Format(CultureInfo.InvariantCulture, "The type of analysis property '{0}' is a list or not supported data type.", tablePropertyName));
                ExceptionHelper.SetUserMessage(exception, Localization.Format(Resources.Expression_NonSimpleTablePropertyType, tablePropertyName), true);
                throw exception;
            }
            // The only argument passed on is the typechecked name constant.
            IList<TypecheckedColumnExpression> arguments = new ImmutableListBuilder<TypecheckedColumnExpression>(1)
            {
                propertyName
            }.Build();

            // The property is read against the first table in the current scope, falling back to
            // the main table when the scope is empty. This table name goes both into the
            // TableOverride metadata of the method information and into the column origin.
            string tableOverride = typeCheck.tableScope.TablesInScope.FirstOrDefault() ?? typeCheck.mainTableName;
            var signatureMetaData = new Dictionary<string, string>();
            signatureMetaData["TableOverride"] = tableOverride;

            TablePropertyMethod m = new TablePropertyMethod(propertydatatype);
            // Flagged as non-aggregating but aggregating-or-constant, the same flags the column
            // property call sets.
            typeCheck.result = TypecheckedFunctionCall.CreateWithSpecificOrigin(
                parsedFunctionCall: functionCall,
                arguments: new ImmutableList<TypecheckedColumnExpression>(arguments),
                overExpressions: ImmutableList<TypecheckedColumnExpression>.Empty,
                alias: typeCheck.VisitChild<TypecheckedAlias>(functionCall.Alias),
                implementationMethod: new DataMethodInformation(m, signatureMetaData),
                method: m,
                returnType: propertydatatype.CalculationType,
                isAggregating: false,
                isAggregatingOrConstant: true,
                metaDataId: new CxxMetaDataId(),
                columnOrigin: ColumnOrigin.Combine(ColumnOrigin.DataTableProperty(property, tableOverride), arguments[0].ColumnOrigin)
            );
        }

        /// <summary>
        /// Typechecks a call that reads a named property of a column and sets typeCheck.result. The
        /// first argument must typecheck to a column object, and the second must be a non-empty
        /// string literal.
        /// </summary>
        private static void TypeCheckColumnPropertyFunctionCall(TypeCheck typeCheck, ParsedFunctionCall functionCall)
        {
            if (functionCall.Arguments.Count != 2)
            {
                throw CreateInvalidTypeException(functionCall);
            }

            if (functionCall.OverExpressions.Count != 0)
            {
                throw CreateInvalidTypeException(functionCall);
            }

            // The column is visited before the property name is checked, so errors inside the
            // column expression surface first.
            TypecheckedColumnExpression column = typeCheck.VisitChild<TypecheckedColumnExpression>(functionCall.Arguments[0]);

            // A non-column expression is rejected here, whatever its data type.
            if (column.ReturnType.ObjectType != CalculationObjectType.Column)
            {
                throw CreateInvalidTypeException(functionCall);
            }

            if (!(functionCall.Arguments[1] is ParsedConstant<string>))
            {
                throw CreateInvalidTypeException(functionCall);
            }

            TypecheckedConstant<string> propertyName = typeCheck.VisitChild<TypecheckedConstant<string>>(functionCall.Arguments[1]);
            if (propertyName == null || string.IsNullOrEmpty(propertyName.Parsed.Value))
            {
                throw CreateInvalidTypeException(functionCall);
            }

            string columnPropertyName = propertyName.Parsed.Value;

            if (typeCheck.typeCheckContext.PropertyRegistry == null)
            {
                var exception = new ExpressionTypeException(Localization.FormatInvariant("Column properties cannot be referenced in the current context."));
                ExceptionHelper.SetUserMessage<ExpressionTypeException>(exception, Resources.Expression_NoColumnProperties, true);
                throw exception;
            }

            if (!typeCheck.typeCheckContext.PropertyRegistry.ContainsProperty(DataPropertyClass.Column, columnPropertyName))
            {
                var exception = new ExpressionTypeException(string.Format(CultureInfo.InvariantCulture, "The column property '{0}' does not exist.", columnPropertyName));
                ExceptionHelper.SetUserMessage<ExpressionTypeException>(exception, Localization.Format(Resources.Expression_ColumnPropertyDoesNotExist, columnPropertyName), true);
                throw exception;
            }

            IDataProperty property = typeCheck.typeCheckContext.PropertyRegistry.GetProperty(DataPropertyClass.Column, columnPropertyName);
            // Properties with an inherited type take the column's own data type, e.g. such a
            // property read from a Real column yields Real. Other properties use their declared
            // type, which may be null and is rejected next.
            DataType propertyDataType = property.HasInheritedType ? column.ReturnType.DataType : property.DataType;

            if (property.IsListValued || propertyDataType == null)
            {
                var exception = new ExpressionTypeException(string.Format(CultureInfo.InvariantCulture, "The type of column property '{0}' is a list or not supported data type.", columnPropertyName));
                ExceptionHelper.SetUserMessage<ExpressionTypeException>(exception, Localization.Format(Resources.Expression_NonSimpleColumnPropertyType, columnPropertyName), true);
                throw exception;
            }

            IList<TypecheckedColumnExpression> arguments = new ImmutableListBuilder<TypecheckedColumnExpression>(2)
            {
                column,
                propertyName
            }.Build();


            // When the first argument is a plain column reference, its qualified name is recorded
            // in the origin; any other column expression gets an origin without a column name.
            // Both forms are combined with the origins of the two arguments.
            TypecheckedColumnObject exportedExpression = arguments[0] as TypecheckedColumnObject;
            ColumnOrigin origin;
            if (exportedExpression != null)
            {
                origin = ColumnOrigin.Combine(new ColumnOrigin[]
                {
                    ColumnOrigin.ColumnProperty(property, exportedExpression.Parsed.QualifiedColumnName),
                    arguments[0].ColumnOrigin,
                    arguments[1].ColumnOrigin
                });
            }
            else
            {
                origin = ColumnOrigin.Combine(new ColumnOrigin[]
                {
                    ColumnOrigin.ColumnPropertyUnknownColumn(property),
                    arguments[0].ColumnOrigin,
                    arguments[1].ColumnOrigin
                });
            }

            // The method receives both the result type and the column's data type, which are the
            // same when the property inherits its type.
            ColumnPropertyMethod m = new ColumnPropertyMethod(propertyDataType, column.ReturnType.DataType);
            typeCheck.result = TypecheckedFunctionCall.CreateWithSpecificOrigin(
                parsedFunctionCall: functionCall,
                arguments: new ImmutableList<TypecheckedColumnExpression>(arguments),
                overExpressions: ImmutableList<TypecheckedColumnExpression>.Empty,
                alias: typeCheck.VisitChild<TypecheckedAlias>(functionCall.Alias),
                implementationMethod: new DataMethodInformation(m),
                method: m,
                returnType: propertyDataType.CalculationType,
                isAggregating: false,
                isAggregatingOrConstant: true,
                metaDataId: new CxxMetaDataId(),
                columnOrigin: origin
            );
        }
    }
}
