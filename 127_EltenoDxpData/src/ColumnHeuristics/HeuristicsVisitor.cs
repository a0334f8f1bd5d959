/*
 * Visitor over heuristic kinds; MultipleCategoryMatcherHeuristic.Accept calls the overload for its
 * own type and returns its TResult.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.ColumnHeuristics
{
    [DoNotUseOutsideAssemblyAttribute]
    internal abstract class HeuristicsVisitor<TResult>
    {
        public abstract TResult Visit<T>(MultipleCategoryMatcherHeuristic<T> heuristic);

        public abstract TResult Visit<T>(SingleResultExpressionMatcherHeuristic<T> heuristic);
    }
}
