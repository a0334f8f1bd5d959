/*
 * Rewrites typechecked function calls that have exactly one Over expression, pruning Intersect
 * calls that end up without arguments. Replace rebuilds each such call around the pruned Over
 * expression. If the whole Over expression vanishes, the call gets an empty Over list.
 * RemoveEmptyIntersections does the pruning, working from the innermost Intersect calls outward.
 * Every rebuilt node gets the creator's PreprocessorOrigin as its column origin, and GetNewCreator
 * hands that same origin to any creator it spawns.
 */
using System;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.Visitors.Typechecked
{
    /// <summary>
    /// Removes empty Intersect calls from a function call with a single Over expression.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class EmptyOverIntersectionsRemover : TypecheckedCreator
    {
        /// <summary>
        /// The used preprocessor variables are turned into a column origin once, here, and that
        /// origin is shared by everything this creator builds.
        /// </summary>
        public EmptyOverIntersectionsRemover(UsedPreprocessorVariables usedPreprocessorVariables)
            : this(CreatePreprocessorPropertiesColumnOrigin(usedPreprocessorVariables))
        {
        }

        private EmptyOverIntersectionsRemover(ColumnOrigin.PossiblyUsedPreprocessorPropertiesOrigin preprocessorOrigin)
            : base(preprocessorOrigin)
        {
        }

        /// <summary>
        /// The new creator carries the same PreprocessorOrigin, so nodes built through it get the
        /// same origin.
        /// </summary>
        public override TypecheckedCreator GetNewCreator()
        {
            return new EmptyOverIntersectionsRemover(PreprocessorOrigin);
        }

        protected override TypecheckedSqlAst Replace(TypecheckedFunctionCall old)
        {
            // Calls with zero Over expressions, or with more than one, are returned as the same
            // instance.
            if (old.OverExpressions.Count != 1)
            {
                return old;
            }

            TypecheckedColumnExpression newOver = RemoveEmptyIntersections(
                old.OverExpressions[0],
                PreprocessorOrigin);

            // The list starts empty, so a pruned-away Over expression leaves the call with no Over
            // expressions at all.
            var builder =
                new ImmutableListBuilder<TypecheckedColumnExpression>(Array.Empty<TypecheckedColumnExpression>());
            if (newOver != null)
            {
                builder.Add(newOver);
            }

            // The call is rebuilt even when nothing was pruned. Parsed and Properties are kept
            // from the old node, while the origin is replaced by PreprocessorOrigin.
            return new TypecheckedFunctionCall(
                old.Parsed, old.Arguments, builder.Build(), old.Alias,
                old.ImplementationMethod,
                old.ReturnType, old.IsAggregating, old.IsAggregatingOrConstant, old.Properties,
                old.MetaDataId, PreprocessorOrigin);
        }

        /// <summary>
        /// Returns null when an Intersect has nothing left. Any expression that is not an Intersect
        /// call comes back unchanged. Otherwise it returns a new Intersect holding only the
        /// surviving arguments.
        /// </summary>
        private static TypecheckedColumnExpression RemoveEmptyIntersections(
            TypecheckedColumnExpression arg,
            ColumnOrigin.PossiblyUsedPreprocessorPropertiesOrigin preprocessorOrigin)
        {
            var intersection = arg as TypecheckedFunctionCall;
            if (intersection == null)
            {
                return arg;
            }

            // The method name is compared exactly and is case-sensitive.
            if (intersection.ImplementationMethod.Name != "Intersect")
            {
                return arg;
            }

            if (intersection.Arguments.Count == 0)
            {
                return null;
            }

            var newArgs =
                new ParsedExpressionListBuilder<ParsedSelectItem>();
            var builder2 =
                new ImmutableListBuilder<TypecheckedColumnExpression>(Array.Empty<TypecheckedColumnExpression>());
            // Each argument is pruned recursively. A survivor is added to both the typechecked
            // list and the parsed list, keeping the two lists aligned index by index.
            foreach (TypecheckedColumnExpression typecheckedColumnExpression in intersection.Arguments)
            {
                TypecheckedColumnExpression tmpArg = RemoveEmptyIntersections(typecheckedColumnExpression,
                                                                              preprocessorOrigin);
                if (tmpArg != null)
                {
                    builder2.Add(tmpArg);
                    newArgs.Add(tmpArg.Parsed);
                }
            }

            // For example, Intersect(Intersect(), Intersect()) loses both children and becomes
            // null, while Intersect(Intersect(), A) becomes Intersect(A).
            if (builder2.Count == 0)
            {
                return null;
            }

            // The parsed form of the Intersect is cast to ParsedFunctionCall. Every layout and
            // cache field is copied and only its argument list is replaced, so the parsed node
            // matches the pruned typechecked arguments.
            var arg2 = (ParsedFunctionCall)arg.Parsed;
            return new TypecheckedFunctionCall(
                new ParsedFunctionCall(
                    arg2.Namespace, arg2.FunctionName, arg2.LeftParenLayout, arg2.DistinctLayout,
                    newArgs.Build(),
                    arg2.RightParenLayout, arg2.OverExpressions, arg2.OverLayout, arg2.Alias, arg2.LayoutInformation,
                    arg2.Cache, arg2.DisableOverOptimizations),
                builder2.Build(), intersection.OverExpressions, intersection.Alias,
                intersection.ImplementationMethod,
                intersection.ReturnType, intersection.IsAggregating, intersection.IsAggregatingOrConstant,
                intersection.Properties, intersection.MetaDataId, preprocessorOrigin);
        }
    }
}
