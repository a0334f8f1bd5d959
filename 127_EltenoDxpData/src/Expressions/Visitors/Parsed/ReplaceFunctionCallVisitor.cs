/*
 * Renames function calls whose name matches oldFunctionName, leaving every other part of the call
 * as it was.
 */
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
    /// <summary>
    /// Replaces function names of function calls.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class ReplaceFunctionCallVisitor : ParsedCreator
    {
        private readonly string oldFunctionName;
        private readonly string newFunctionName;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReplaceFunctionCallVisitor"/> class.
        /// </summary>
        public ReplaceFunctionCallVisitor(string functionName, string newFunctionName)
        {
            this.oldFunctionName = functionName;
            this.newFunctionName = newFunctionName;
        }

        /// <inheritdoc />
        public override ParsedCreator GetNewCreator()
        {
            return new ReplaceFunctionCallVisitor(this.oldFunctionName, this.newFunctionName);
        }

        protected override ParsedSqlAst Replace(ParsedFunctionCall old)
        {
            // The comparison is ordinal and case-sensitive, and the namespace plays no part in it,
            // so calls with that name are renamed in any namespace.
            if (old.FunctionName != this.oldFunctionName)
            {
                return old;
            }

            // Arguments, OVER expressions, alias, layout and cache are passed through unchanged,
            // so only the name differs.
            return new ParsedFunctionCall(old.Namespace, this.newFunctionName, old.LeftParenLayout, old.DistinctLayout, old.Arguments, old.RightParenLayout,
                old.OverExpressions, old.OverLayout, old.Alias, old.LayoutInformation, old.Cache, old.DisableOverOptimizations);
        }
    }
}
