/*
 * Pairs one selector with an ordered list of declarations, the way a CSS rule applies its
 * properties to the elements it matches.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Framework.Styles
{
    [ImmutableObject(true)]
    internal class RuleStatement : StyleStatement
    {
        readonly ImmutableList<StyleDeclaration> declarations;
        readonly Selector selector;

        public RuleStatement(Selector selector, IEnumerable<StyleDeclaration> delcarations)
        {
            this.selector = selector;
            this.declarations = new ImmutableList<StyleDeclaration>(delcarations);
        }

        public ImmutableList<StyleDeclaration> Declarations
        {
            get { return declarations; }
        }

        public Selector Selector
        {
            get { return selector; }
        }

        /// <summary>
        /// Builds one statement per selector, all given the same declarations. The result is a lazy
        /// LINQ sequence, so each enumeration creates new statement objects.
        /// </summary>
        public static IEnumerable<RuleStatement> Create(IList<Selector> selectors, IList<StyleDeclaration> declarations)
        {
            return selectors.Select(selector => new RuleStatement(selector, declarations));
        }

        public bool Match(IStyledElement element)
        {
            return selector.Match(element);
        }

        public bool TryGetDeclaration(string propertyName, out StyleDeclaration declaration)
        {
            // Searched from the end so that, as in CSS, the last declaration of a property wins;
            // property names compare ignoring case.
            for (var i = Declarations.Count - 1; i >= 0; i--)
            {
                var candidate = Declarations[i];
                if (candidate.PropertyName.Equals(propertyName, StringComparison.OrdinalIgnoreCase))
                {
                    declaration = candidate;
                    return true;
                }
            }

            declaration = null;
            return false;
        }

        public bool TryGetDeclaredValue<T>(StyleExpressionEnvironment environment, string propertyName, out T value)
        {
            // Only that last declaration is evaluated. If its expression is null or cannot produce
            // T, false is returned without trying earlier declarations.
            if (TryGetDeclaration(propertyName, out var declaration))
            {
                var expr = declaration.Expr;
                if (expr != null && expr.TryGetValue(environment, out value))
                {
                    return true;
                }
            }

            value = default(T);
            return false;
        }
    }
}
