/*
 * Gathers the parts of a function call read by the parser and hands them to a ParsedFunctionCall
 * in Build. The constructor turns each token into layout information, replaces a missing argument
 * list with an empty one and wraps the over expressions in an immutable list. Attribute names set
 * the cache and over-optimization flags. NavigationMethod is a shortcut for a call with exactly
 * one argument and no parentheses, distinct keyword, over clause or attributes.
 */
using System;
using System.Collections.Generic;
using antlr.collections;
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
    /// <summary>
    /// Builds function calls in a parsed expression object model.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class ParsedFunctionCallBuilder : ParsedSelectItemBuilder
    {
        private readonly ParsedExpressionList<ParsedSelectItem> arguments;
        private readonly string namespaceName;
        private readonly ImmutableList<ParsedSelectItem> overExpressions;
        private readonly string functionName;
        private readonly ASTLayoutInformation lpLayout;
        private readonly ASTLayoutInformation rpLayout;
        private readonly ASTLayoutInformation overToken;
        private readonly bool cache;
        /// <summary>
        /// ParsedFunctionCall treats the call as distinct exactly when this layout is non-null.
        /// </summary>
        private readonly ASTLayoutInformation distinctLayout;
        private readonly bool disableOverOptimizations;
        /// <summary>
        /// Initializes a new instance of the <see cref="ParsedFunctionCallBuilder"/> class.
        /// </summary>
        /// <param name="namespaceName">The namespace name.</param>
        /// <param name="functionName">Name of the function.</param>
        /// <param name="lpAst">The left paren.</param>
        /// <param name="distinctAst">The distinct.</param>
        /// <param name="arguments">The arguments.</param>
        /// <param name="rpAst">The right paren.</param>
        /// <param name="overExpressions">The over expressions.</param>
        ///  <param name="attributes">The function's attributes</param>
        /// <param name="overLayout">Optional* over layout information</param>
        /// <param name="ast">layout information.</param>
        public ParsedFunctionCallBuilder(string namespaceName, string functionName, AST lpAst, AST distinctAst, ParsedExpressionList<ParsedSelectItem> arguments,
                AST rpAst, IEnumerable<ParsedSelectItem> overExpressions, IList<string> attributes, AST overLayout, AST ast)
            : base(ast)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString("functionName", functionName);

            this.namespaceName = namespaceName;
            this.functionName = functionName;
            this.lpLayout = ASTLayoutInformation.Create(lpAst);
            this.rpLayout = ASTLayoutInformation.Create(rpAst);
            this.distinctLayout = ASTLayoutInformation.Create(distinctAst);
            // A null argument list becomes Empty, so ParsedFunctionCall's not-null check and its
            // height calculation, which concatenates arguments and over expressions, both succeed.
            this.arguments = arguments ?? ParsedExpressionList<ParsedSelectItem>.Empty;
            this.overExpressions = new ImmutableList<ParsedSelectItem>(overExpressions);
            this.overToken = ASTLayoutInformation.Create(overLayout);

            // Names are compared with ordinal, case-insensitive matching, so "CACHE" also sets the
            // cache flag. Unknown names are ignored, and repeating a name changes nothing.
            if (attributes != null)
            {
                foreach (var attribute in attributes)
                {
                    if (String.Equals("cache", attribute, StringComparison.OrdinalIgnoreCase))
                    {
                        cache = true;
                    }
                    else if (String.Equals("disableoveroptimizations", attribute, StringComparison.OrdinalIgnoreCase))
                    {
                        disableOverOptimizations = true;
                    }
                }
            }
        }

        /// <summary>
        /// The empty namespace prints like a null one because ParsedFunctionCall checks it with
        /// IsNullOrEmpty, so no "::" prefix appears. The separator list is empty because a single
        /// argument needs no comma, and the null attributes leave both flags false.
        /// </summary>
        public static ParsedFunctionCallBuilder NavigationMethod(string methodName, ParsedSelectItem argument, AST ast)
        {
            return new ParsedFunctionCallBuilder(string.Empty, methodName, null, null,
                new ParsedExpressionList<ParsedSelectItem>(new ImmutableList<ParsedSelectItem>(argument),
                    ImmutableList<ASTLayoutInformation>.Empty), null, new List<ParsedSelectItem>(), null, null, ast);
        }

        /// <summary>
        /// Builds a new object with current defined values.
        /// </summary>
        /// <returns></returns>
        public override ParsedSelectItem Build()
        {
            // Alias and Layout come from the base builder, so an alias set on it after
            // construction is still carried into the result.
            return new ParsedFunctionCall(namespaceName, functionName, lpLayout, distinctLayout, arguments, rpLayout, overExpressions, overToken, Alias, Layout, cache, disableOverOptimizations);
        }
    }
}
