/*
 * Rewrites function calls whose single OVER expression is itself a function call, a navigation
 * expression, so that every grouping hierarchy is covered. Replace asks a HierarchiesFinder for
 * all hierarchies the navigation expression mentions. Grouping hierarchies missing from that
 * result are added as Axis hierarchy objects, and the OVER part becomes an Intersect of the
 * original expression and those additions. Calls without such an OVER part, or whose navigation
 * already mentions every grouping hierarchy, are returned unchanged.
 */
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;
using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
    [DoNotUseOutsideAssembly]
    internal sealed class AddImplicitIntersections : ParsedCreator
    {
        private readonly HashSet<QualifiedName> groupByHierarchies;

        /// <summary>
        /// Each hierarchy name becomes a QualifiedName with null as its second part, so matching
        /// against the finder's results depends on QualifiedName equality with that null part.
        /// </summary>
        internal AddImplicitIntersections(HashSet<string> hierarchies)
        {
            groupByHierarchies = new HashSet<QualifiedName>();
            foreach (string hierarchy in hierarchies)
            {
                groupByHierarchies.Add(new QualifiedName(hierarchy, null));
            }
        }

        private AddImplicitIntersections(HashSet<QualifiedName> hierarchiesQualified)
        {
            groupByHierarchies = hierarchiesQualified;
        }

        public override ParsedCreator GetNewCreator()
        {
            // Children share the already qualified set instead of rebuilding it.
            return new AddImplicitIntersections(groupByHierarchies);
        }

        protected override ParsedSqlAst Replace(ParsedFunctionCall old)
        {
            if (HasNavigationExpression(old))
            {
                return AddImplicitIntersectionsToFunctionCall(old);
            }
            return old;
        }

        private static bool HasNavigationExpression(ParsedFunctionCall functionCall)
        {
            // Exactly one OVER expression is required; with two or more, or with one that is not a
            // function call, no intersection is added.
            return functionCall.OverExpressions.Count == 1 && functionCall.OverExpressions[0] is ParsedFunctionCall;
        }

        private ParsedFunctionCall AddImplicitIntersectionsToFunctionCall(ParsedFunctionCall functionCall)
        {
            var allHierarchyFinder = new HierarchiesFinder(HierarchiesFinder.FindFlag.All);
            functionCall.OverExpressions[0].Accept(allHierarchyFinder);
            Set<QualifiedName> usedHierarchies = new Set<QualifiedName>(allHierarchyFinder.QualifiedNames);
            // Collected in the order the grouping set enumerates, which sets the order of the Axis
            // arguments.
            List<QualifiedName> unUsedIntersects = new List<QualifiedName>();
            foreach (QualifiedName hierarchy in groupByHierarchies)
            {
                if (!usedHierarchies.Contains(hierarchy))
                {
                    unUsedIntersects.Add(hierarchy);
                }
            }

            if (unUsedIntersects.Count == 0)
            {
                return functionCall;
            }
            else
            {
                ImmutableListBuilder<ParsedSelectItem> intersectionArgumentBuilder = new ImmutableListBuilder<ParsedSelectItem>();
                // The original navigation expression stays first. Example: grouping {A, B} with a
                // navigation that mentions only A gives OVER Intersect(original, Axis B).
                intersectionArgumentBuilder.Add(functionCall.OverExpressions[0]);

                foreach (QualifiedName hierarchy in unUsedIntersects)
                {
                    intersectionArgumentBuilder.Add(new ParsedHierarchyObject("Axis", hierarchy));
                }
                ParsedFunctionCall intersect = ParsedSelectItem.FunctionCall("Intersect", intersectionArgumentBuilder.Build());

                // Only the OVER list is replaced; the arguments, alias, cache and
                // DisableOverOptimizations values carry over.
                return new ParsedFunctionCall(functionCall.Namespace, functionCall.FunctionName, functionCall.LeftParenLayout, functionCall.DistinctLayout, functionCall.Arguments, functionCall.RightParenLayout, new ImmutableList<ParsedSelectItem>(new ParsedSelectItem[] { intersect }), functionCall.OverLayout, functionCall.Alias, functionCall.LayoutInformation, functionCall.Cache, functionCall.DisableOverOptimizations);
            }
        }
    }
}
