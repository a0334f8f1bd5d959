/*
 * Wraps a type-checked column expression tree and answers questions about it, or derives new
 * column expressions from it. The constructor rejects hierarchy references, so every instance
 * holds a plain column expression. Alias, return type and data properties are read directly from
 * the tree. The boolean queries each send a fresh visitor over the tree and read its result.
 * AddGroupByOver and AddFilterToColumns rewrite the tree through a one-element replacer list and
 * wrap the result in a new instance that keeps the same preprocessor variables.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Data.Expressions.Visitors.Typechecked;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.Expressions.Visitors.Parsed;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions.Parser;
using static Elteno.Dxp.Data.Expressions.Visitors.Parsed.TypeCheck;

namespace Elteno.Dxp.Data.Expressions
{
    [Serializable]
    [NotPersisted]
    [DebuggerDisplay("Expression: {Expression}")]
    internal sealed class ColumnExpressionTypeChecked : TypecheckedExpression<TypecheckedColumnExpression>
    {
        [DoNotUseOutsideAssembly]
        internal ColumnExpressionTypeChecked(TypecheckedColumnExpression typecheckedColumnExpression, Func<string> originalExpressionGenerator, UsedPreprocessorVariables usedPreprocessorVariables)
            : base(typecheckedColumnExpression, originalExpressionGenerator, usedPreprocessorVariables)
        {
            // Every instance is built through this constructor, including the results of
            // AddGroupByOver and AddFilterToColumns, so a rewrite that yields a hierarchy object
            // also throws here.
            if (typecheckedColumnExpression is TypecheckedHierarchyObject)
            {
                throw new ExpressionTypeException("A hierarchy reference is not valid as a column expression");
            }
        }

        #region Internal properties

        internal string Alias
        {
            get
            {
                // An expression without an alias reports null instead of throwing.
                if (TypecheckedSyntaxTree.Alias == null)
                {
                    return null;
                }
                return TypecheckedSyntaxTree.Alias.Parsed.Name;
            }
        }

        internal CalculationType ReturnType => TypecheckedSyntaxTree.ReturnType;

        /// <summary>
        /// Return the parsed version of this expression.
        /// </summary>
        internal ColumnExpressionParsed Parsed
        {
            // Each read builds a new parsed object that reuses the same input string generator and
            // preprocessor variables; the final null means layout information is not carried over.
            get
            {
                // do not pass layout information
                return new ColumnExpressionParsed(InputStringGenerator, TypecheckedSyntaxTree.Parsed, UsedPreprocessorVariables, null);
            }
        }

        internal ImmutableDataColumnProperties Properties => TypecheckedSyntaxTree.Properties;

        #endregion


        #region Internal methods
        /// <summary>
        /// Test if expresison contains only methods in Rows category
        /// </summary>
        /// <param name="exceptions">Exceptions to the rule. Methods that are in Rows category but should still be considered to not contain only methods in Rows category.</param>
        internal bool ContainsOnlyRowMethods(params string[] exceptions)
        {
            // Because of params, a call with no arguments passes an empty array, so no Rows
            // methods are exempt.
            ContainsOnlyRowMethodsVisitor containsOnlyRowMethodsVisitor = new ContainsOnlyRowMethodsVisitor(exceptions);
            TypecheckedSyntaxTree.Accept(containsOnlyRowMethodsVisitor);
            return containsOnlyRowMethodsVisitor.ContainsOnlyRowMethods;
        }

        internal ColumnExpressionTypeChecked AddGroupByOver(IEnumerable<TypecheckedColumnObject> columns)
        {
            List<TypecheckedCreator> replacer = new List<TypecheckedCreator>();
            // Only one replacer is applied; the new instance gets a null generator, so its
            // original text cannot be regenerated from it.
            replacer.Add(new AddGroupByOver(columns, UsedPreprocessorVariables));

            // The generator will not be used so pass null
            return new ColumnExpressionTypeChecked(TypecheckedCreator.ApplyReplacers(TypecheckedSyntaxTree, replacer), null, UsedPreprocessorVariables);

        }

        internal ColumnExpressionTypeChecked AddFilterToColumns(ColumnExpressionTypeChecked filterCondition)
        {
            List<TypecheckedCreator> replacer = new List<TypecheckedCreator>();

            // The filter is passed as a whole type-checked expression, and the result keeps this
            // expression's preprocessor variables rather than the filter's.
            replacer.Add(new AddFilterToColumns(filterCondition, UsedPreprocessorVariables));

            // The generator will not be used so pass null
            return new ColumnExpressionTypeChecked(TypecheckedCreator.ApplyReplacers(TypecheckedSyntaxTree, replacer), null, UsedPreprocessorVariables);
        }

        internal bool ContainsAggregationMethod()
        {
            // The OVER check and the post-aggregate check run first and return early; only when
            // both fail is the tree walked. Reading Parsed builds a new parsed object on each
            // call.
            if (this.HasOverMethod)
            {
                return true;
            }
            if (this.Parsed.HasPostAggregateExpressionWithoutInitialExpression)
            {
                return true;
            }
            // This walk runs last and decides the result only when neither earlier check matched.
            ContainsAggregationMethodFinder visitor = new ContainsAggregationMethodFinder();
            TypecheckedSyntaxTree.Accept(visitor);
            return visitor.ContainsAggregationMethod;
        }

        internal bool ContainsNestedAggregationMethods()
        {
            // The answer comes entirely from the visitor's flag after one walk over the tree.
            ContainsNestedAggregationMethods visitor = new ContainsNestedAggregationMethods();
            TypecheckedSyntaxTree.Accept(visitor);
            return visitor.ContainsNestedAggregations;
        }

        internal bool AllColumnsInsideAggregationMethods()
        {
            // The finder collects columns that sit outside any aggregation method.
            ColumnsNotInsideAggregationMethodFinder visitor = new ColumnsNotInsideAggregationMethodFinder(false);
            TypecheckedSyntaxTree.Accept(visitor);
            // True when nothing was collected, so an expression with no column references at all
            // also counts as having all its columns inside aggregations.
            return visitor.Columns.Count == 0;
        }
        #endregion
    }
}
