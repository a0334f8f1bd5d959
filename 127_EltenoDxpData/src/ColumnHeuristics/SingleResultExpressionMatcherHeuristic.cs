using System;
using System.Collections.Generic;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.Visitors.Parsed;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.ColumnHeuristics
{
    /// <summary>
    /// Implements a ColumnHeuristic that matches the input to a template, and extracts a single value from the
    /// result of the matching expression.
    /// </summary>
    /// <typeparam name="TResult">Result type of the expression.</typeparam>
    [DoNotUseOutsideAssembly]
    internal sealed class SingleResultExpressionMatcherHeuristic<TResult> : ColumnHeuristic
    {
        /// <summary>
        /// Template holding ColumnPlaceHolder, which is swapped for the real column each time an
        /// expression is requested.
        /// </summary>
        private readonly ParsedSelectItem matchingExpressionTemplate;
        private readonly Func<ImmutableDataColumnProperties, TResult, ImmutableDataColumnProperties> propertiesUpdater;
        private readonly Predicate<ImmutableDataColumnProperties> isApplicable;
        private readonly ReaderMethodGetter<TResult> readerMethodGetter;

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="name">The name of the heuristic.</param>
        /// <param name="matchDataType">The type of the column for which the heuristic is applicable.</param>
        /// <param name="resultDataType">The result type of the matching expression.</param>
        /// <param name="matchingExpression">The expression for which the heuristic should match. Must have one
        /// ColumnPlaceHolder with matchDataType as its data type.</param>
        /// <param name="propertiesUpdater">Function for updating properties based on the matching expression's
        /// result.</param>
        /// <param name="isApplicable">A function that checks whether the heuristic can be applied based on the
        /// input properties.</param>
        public SingleResultExpressionMatcherHeuristic(string name,
                                                      DataType matchDataType,
                                                      DataType resultDataType,
                                                      ParsedSelectItem matchingExpression,
                                                      Func<ImmutableDataColumnProperties, TResult, ImmutableDataColumnProperties> propertiesUpdater,
                                                      Predicate<ImmutableDataColumnProperties> isApplicable)
            : base(name, matchDataType)
        {
            matchingExpressionTemplate = matchingExpression;
            this.propertiesUpdater = propertiesUpdater;
            this.isApplicable = isApplicable;

            // The reader method getter is resolved once from the result data type, so each later
            // read only binds it to a reader.
            readerMethodGetter = CxxReaderUtilities.GetReaderMethodGetter<TResult>(resultDataType);
        }

        /// <inheritdoc />
        public override TVisitorResult Accept<TVisitorResult>(HeuristicsVisitor<TVisitorResult> visitor)
        {
            return visitor.Visit(this);
        }

        /// <see cref="ColumnHeuristic.TryGetExpression"/>
        public override bool TryGetExpression(string tableName, ImmutableDataColumnProperties inputProperties,
            QualifiedTypeCheckContext tcc, IDictionary<string, TableMetadata> tablesInScope, out ParsedSelectItem matchingExpression)
        {
            // First test whether the heuristic is appicable for the input properties
            if (!isApplicable(inputProperties))
            {
                // When the predicate rejects the properties, the out value is null and no
                // expression is built.
                matchingExpression = null;
                return false;
            }

            // To replace ColumnPlaceHolder with the input column
            var renameColumnVisitor =
                new RenameColumnVisitor(ColumnPlaceHolder, new QualifiedName(inputProperties.Name, tableName));
            // The stored template is only visited, never replaced, so the same heuristic can build
            // expressions for many columns and tables.
            matchingExpressionTemplate.Accept(renameColumnVisitor);
            // The visitor result is cast back to ParsedSelectItem; the caller receives a new
            // expression bound to this table and column name.
            matchingExpression = (ParsedSelectItem) renameColumnVisitor.Result;
            return true;
        }

        /// <see cref="ColumnHeuristic.GetResult"/>
        public override ImmutableDataColumnProperties GetResult(
            CxxReader reader, ulong index, ImmutableDataColumnProperties inputProperties)
        {
            // Get the value from the matching expression
            var readerMethod = readerMethodGetter(reader);
            // Exactly one row is read at the given index, so buffers of length one are enough and
            // the count passed to the reader is 1.
            var values = new TResult[1];
            var valid = new bool[1];
            readerMethod(index, values, valid, 1);

            // An invalid slot means there is no usable value; the input properties are returned
            // unchanged instead of calling the updater with a default value.
            if (!valid[0])
            {
                // This can happen due to migration bugs, when the stored value exists, but is of an unexpected type
                // in that case, return nothing
                return inputProperties;
            }

            var value = values[0];

            // The updater decides the new properties; it is only reached when the read value is
            // valid.
            return propertiesUpdater(inputProperties, value);
        }

        /// <see cref="ColumnHeuristic.Dispose"/>
        public override void Dispose()
        {
        }
    }
}
