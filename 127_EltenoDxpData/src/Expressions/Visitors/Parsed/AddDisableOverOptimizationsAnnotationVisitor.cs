/*
 * Decides, for each function call with an OVER part, what to put in its DisableOverOptimizations
 * flag, judged against a set of grouping column names. Visit walks the call's arguments with a
 * fresh visitor in aggregation mode, visits the OVER expressions normally, then rebuilds the call
 * and passes it to Replace. Replace uses OverArgumentsFinder to collect the columns and non-axis
 * hierarchies the OVER expressions mention. It sets the flag when any such hierarchy is found or
 * any column falls outside the grouping set. Calls inside the arguments of an OVER call are left
 * as they are.
 */
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
    [DoNotUseOutsideAssembly]
    internal class AddDisableOverOptimizationsAnnotationVisitor : ParsedCreator
    {
        private readonly HashSet<string> groupingColumns;
        /// <summary>
        /// True only for visitors created for the arguments of an OVER call; in that mode Replace
        /// returns every call unchanged.
        /// </summary>
        private readonly bool insideAggregation;

        public AddDisableOverOptimizationsAnnotationVisitor(HashSet<string> groupingColumns)
        {
            this.groupingColumns = groupingColumns;
            insideAggregation = false;
        }

        /// <summary>
        /// The grouping set is empty here because Replace returns before consulting it when
        /// insideAggregation is true.
        /// </summary>
        private AddDisableOverOptimizationsAnnotationVisitor(bool inside)
        {
            groupingColumns = new HashSet<string>();
            insideAggregation = inside;
        }

        public override ParsedCreator GetNewCreator()
        {
            // Outside aggregation mode, child creators share the same grouping set instance.
            return insideAggregation ? new AddDisableOverOptimizationsAnnotationVisitor(true) : new AddDisableOverOptimizationsAnnotationVisitor(groupingColumns);
        }

        public override void Visit(ParsedFunctionCall fc)
        {
            // With no OVER part there is nothing to decide, so the default traversal is used.
            if (fc.OverExpressions.Count == 0)
            {
                base.Visit(fc);
                return;
            }

            ParsedAlias alias = VisitChild(fc.Alias);
            ParsedExpressionListBuilder<ParsedSelectItem> builder = new ParsedExpressionListBuilder<ParsedSelectItem>();
            foreach (ParsedSelectItem p in fc.Arguments)
            {
                // A new visitor for each argument, rather than VisitChild, puts every call inside
                // the argument into aggregation mode.
                AddDisableOverOptimizationsAnnotationVisitor visitor = new AddDisableOverOptimizationsAnnotationVisitor(true);
                p.Accept(visitor);
                builder.Add((ParsedSelectItem)visitor.Result);
            }
            builder.AddSeparators(fc.Arguments.Separators);

            ImmutableListBuilder<ParsedSelectItem> overListBuilder = new ImmutableListBuilder<ParsedSelectItem>();
            foreach (ParsedSelectItem overExpression in fc.OverExpressions)
            {
                overListBuilder.Add(VisitChild(overExpression));
            }

            ParsedFunctionCall visit = new ParsedFunctionCall(fc.Namespace, fc.FunctionName, fc.LeftParenLayout, fc.DistinctLayout, builder.Build(), fc.RightParenLayout, overListBuilder.Build(), fc.OverLayout, alias, fc.LayoutInformation, fc.Cache, fc.DisableOverOptimizations);

            Result = Replace(visit, fc);
        }

        protected override ParsedSqlAst Replace(ParsedFunctionCall old)
        {
            if (old.OverExpressions.Count == 0 || insideAggregation)
            {
                return old;
            }

            OverArgumentsFinder overArgumentsFinder = new OverArgumentsFinder();
            foreach (ParsedSelectItem over in old.OverExpressions)
            {
                over.Accept(overArgumentsFinder);
            }

            // A flag already set on the call stays set, and any non-axis hierarchy in the OVER
            // part also sets it.
            bool useOptimizations = old.DisableOverOptimizations || overArgumentsFinder.Hierarchies.Any();
            if (!useOptimizations)
            {
                foreach (QualifiedName columnName in overArgumentsFinder.Columns)
                {
                    // Only the Name part is compared, so the table part is ignored. Example: with
                    // grouping set {"Region"} and an OVER over [Region] and [Year], Year is
                    // missing and the flag becomes true; with an OVER over [Region] alone it stays
                    // false.
                    if (!groupingColumns.Contains(columnName.Name))
                    {
                        useOptimizations = true;
                        break;
                    }
                }
            }

            return new ParsedFunctionCall(old.Namespace, old.FunctionName, old.LeftParenLayout, old.DistinctLayout, old.Arguments, old.RightParenLayout, old.OverExpressions, old.OverLayout, old.Alias, old.LayoutInformation, old.Cache, useOptimizations);
        }

        private class OverArgumentsFinder : ParsedSqlAstVisitor
        {
            private readonly HashSet<QualifiedName> columns = new HashSet<QualifiedName>();
            private readonly HashSet<QualifiedName> hierarchies = new HashSet<QualifiedName>();

            public HashSet<QualifiedName> Columns
            {
                get
                {
                    return columns;
                }
            }

            public HashSet<QualifiedName> Hierarchies
            {
                get
                {
                    return hierarchies;
                }
            }

            public override void Visit(ParsedColumnObject columnObject)
            {
                Columns.Add(columnObject.QualifiedColumnName);
            }

            public override void Visit(ParsedHierarchyObject hierarchyObject)
            {
                // Axis hierarchies are skipped, so they never force the flag on.
                if (!hierarchyObject.IsAxisHierarchy)
                {
                    Hierarchies.Add(hierarchyObject.Name);
                }
            }
        }
    }
}
