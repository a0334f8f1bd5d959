/*
 * Abstract base for style selectors. Its public properties forward to protected Core members that
 * each subclass supplies. Match starts matching through CanMatch with no list of matching type
 * selectors.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Styles
{
    [ImmutableObject(true)]
    [DebuggerDisplay("{HtmlCssSelector}")]
    internal abstract class Selector
    {
        public int CountClassesOrPseudoClasses
        {
            get { return this.CountClassesOrPseudoClassesCore(); }
        }

        public string HtmlCssSelector
        {
            get
            {
                // The subclass fills a new builder on every read; nothing is cached.
                var builder = new StringBuilder();
                this.AppendHtmlCssSelectorCore(builder);
                return builder.ToString();
            }
        }

        public int PathLength
        {
            get { return this.PathLengthCore(); }
        }

        public bool UsesClassesOrPseudoClasses
        {
            get { return this.CountClassesOrPseudoClasses > 0; }
        }
        public string MatchedElementName
        {
            get { return this.GetMatchedElementNameCore(); }
        }
        public string FirstElementName
        {
            get { return this.GetFirstElementNameCore(); }
        }

        public static Selector Combine(Selector s1, string combinator, Selector s2)
        {
            // Only the descendant combinator, a single space, is supported; any other combinator,
            // such as >, throws a NotSupported exception.
            if (combinator == " ")
                return new DescendantSelector(s1, s2);
            else
                throw ExceptionHelper.NotSupported("Selector combinator '{0}' is not supported.", combinator);
        }

        public bool Match(IStyledElement element)
        {
            // Passes null for the list of matching type selectors.
            return CanMatch(element, null);
        }

        public abstract void AppendHtmlCssSelectorCore(StringBuilder builder);

        public abstract bool CanMatch(IStyledElement element, List<KeyValuePair<IStyledElement, TypeSelector>> matchingTypeSelectors);

        protected abstract int CountClassesOrPseudoClassesCore();
        protected abstract string GetMatchedElementNameCore();
        protected abstract string GetFirstElementNameCore();

        /// <summary>
        /// The default path length is 1; subclasses can override it.
        /// </summary>
        protected virtual int PathLengthCore()
        {
            return 1;
        }
    }
}
