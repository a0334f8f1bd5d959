/*
 * Drops KeyOf wrappers, matched case-insensitively, by returning the call's first argument in its
 * place.
 */
using System;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
    /// <summary>
    /// Replaces KeyOf function calls with their first argument.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class ReplaceKeyOfFunctionCallVisitor : ParsedCreator
    {
        /// <inheritdoc />
        public override ParsedCreator GetNewCreator()
        {
            return new ReplaceKeyOfFunctionCallVisitor();
        }

        protected override ParsedSqlAst Replace(ParsedFunctionCall old)
        {
            if (!old.FunctionName.Equals("KeyOf", StringComparison.OrdinalIgnoreCase))
            {
                return old;
            }

            // The argument is returned as it is, so the call's alias and OVER expressions are not
            // kept.
            return old.Arguments[0];
        }
    }
}
