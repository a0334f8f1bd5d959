using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
    /// <summary>
    /// Represents a function call in a parsed expression object model.
    /// </summary>
    [Serializable]
    [NotPersisted]
    internal sealed class ParsedFunctionCall : ParsedSelectItem
    {
        private readonly ParsedExpressionList<ParsedSelectItem> arguments;
        private readonly ASTLayoutInformation rpLayout;
        private readonly string namespaceName;
        private readonly ImmutableList<ParsedSelectItem> overExpressions;
        private readonly string functionName;
        private readonly ASTLayoutInformation lpLayout;
        private readonly ASTLayoutInformation overLayout;
        private readonly bool cache;
        private readonly bool distinct;
        private readonly ASTLayoutInformation distinctLayout;
        private readonly bool disableOverOptimizations;

        /// <summary>
        /// Initializes a new instance of the <see cref="ParsedFunctionCall"/> class.
        /// </summary>
        /// <param name="namespaceName">The namespace name.</param>
        /// <param name="functionName">Name of the function.</param>
        /// <param name="lpLayout">Layout information of left parenthesis.</param>
        /// <param name="distinctLayout">Layout information of distinct keyword.</param>
        /// <param name="arguments">The arguments.</param>
        /// <param name="rpLayout">Layout information of right parenthesis.</param>
        /// <param name="overExpressions">The over expressions.</param>
        /// <param name="overLayout">Optional layout information for the 'over' function.</param>
        /// <param name="alias">Optional alias.</param>
        /// <param name="astLayout">Layout information.</param>
        /// <param name="cache">Cache expression.</param>
        /// <param name="disableOverOptimizations">Disable over optimizations.</param>
        public ParsedFunctionCall(string namespaceName, string functionName, ASTLayoutInformation lpLayout, 
            ASTLayoutInformation distinctLayout, ParsedExpressionList<ParsedSelectItem> arguments, 
            ASTLayoutInformation rpLayout, ImmutableList<ParsedSelectItem> overExpressions, 
            ASTLayoutInformation overLayout, ParsedAlias alias, ASTLayoutInformation astLayout,
            bool cache, bool disableOverOptimizations)
            : base(alias, astLayout, 1 + ParsedSqlAst.MaxHeight<ParsedSelectItem>(arguments.Concat(overExpressions)))
        {
            // The function name must be non-empty and the argument list non-null; the base
            // constructor has already read arguments and overExpressions to compute the height, so
            // a null list fails there first.
            Robustness.ValidateArgumentNotNullOrEmptyString("functionName", functionName);
            Robustness.ValidateArgumentNotNull("arguments", arguments);

            this.namespaceName = namespaceName;
            this.functionName = functionName;
            this.lpLayout = lpLayout;
            // Distinct is derived from the presence of the keyword's layout, so a caller cannot
            // set distinct without also supplying where the keyword sat.
            this.distinct = distinctLayout != null;
            this.distinctLayout = distinctLayout;
            this.arguments = arguments;
            this.rpLayout = rpLayout;
            this.overExpressions = overExpressions;
            this.overLayout = overLayout;
            this.cache = cache;
            this.disableOverOptimizations = disableOverOptimizations;
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="ParsedFunctionCall"/> is distinct.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if distinct; otherwise, <c>false</c>.
        /// </value>
        public bool Distinct { get { return distinct; } }

        /// <summary>
        /// Get a value indicating whether this expression should be cached
        /// </summary>
        public bool Cache { get { return cache; } }
        public bool DisableOverOptimizations { get { return disableOverOptimizations; } }

        /// <summary>
        /// Gets a list of 'over' components.
        /// </summary>
        /// <value>The over expressions.</value>
        public ImmutableList<ParsedSelectItem> OverExpressions { get { return overExpressions; } }

        /// <summary>
        /// Gets whether this <see cref="ParsedFunctionCall"/> has an OverNavigationExpression
        /// </summary>
        public bool HasOverNavigationExpression
        {
            // True only for exactly one over item that is itself a function call; two items, or
            // one column reference, do not count as navigation.
            get { return (OverExpressions.Count == 1 && OverExpressions[0] is ParsedFunctionCall); }
        }

        /// <summary>
        /// Gets the arguments.
        /// </summary>
        /// <value>The arguments.</value>
        public ParsedExpressionList<ParsedSelectItem> Arguments { get { return arguments; } }

        /// <summary>
        /// Gets the namespace of the function call.
        /// </summary>
        public string Namespace { get { return namespaceName; } }

        /// <summary>
        /// Gets the name of the function.
        /// </summary>
        /// <value>The name of the function.</value>
        public string FunctionName { get { return functionName; } }

        /// <summary>
        /// Gets the over layout information.
        /// </summary>
        /// <value>The over layout information.</value>
        public ASTLayoutInformation OverLayout { get { return overLayout; } }

        /// <summary>
        /// Gets the distinct layout information.
        /// </summary>
        /// <value>The distinct layout information.</value>
        public ASTLayoutInformation DistinctLayout { get { return distinctLayout; } }

        /// <summary>
        /// Gets the left paren layout information.
        /// </summary>
        /// <value>The left paren layout information.</value>
        public ASTLayoutInformation LeftParenLayout { get { return lpLayout; } }

        /// <summary>
        /// Gets the right paren layout information.
        /// </summary>
        /// <value>The right paren layout information.</value>
        public ASTLayoutInformation RightParenLayout { get { return rpLayout; } }

        /// <summary>
        /// Gets a value indicating whether this SELECT item is composite 
        /// and should be surrounded by parenthesis if used as an argument.
        /// </summary>
        /// <value>Always false.</value>
        public override bool Composite { get { return false; } }

        /// <summary>
        /// Calls the visitor's Visit method corresponding to this item specific type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="visitor"></param>
        /// <returns></returns>
        public override T Accept<T>(IParsedSelectItemVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        /// <summary>
        /// Determines whether the specified <see cref="ParsedFunctionCall" /> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="ParsedFunctionCall" /> to compare with this instance.</param>
        /// <returns>
        /// <c>true</c> if the specified <see cref="ParsedFunctionCall" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            var other = obj as ParsedFunctionCall;
            if (other == null) { return false; }
            // Layout fields are deliberately not compared, so the same call written with different
            // spacing or keyword casing compares equal.
            if (this.distinct != other.distinct) { return false; }
            if (this.cache != other.cache) { return false; }
            if (this.disableOverOptimizations != other.disableOverOptimizations) { return false; }
            // A null namespace on the other side is accepted only when this side is also null,
            // which the next check enforces; together they make null match only null.
            if (other.namespaceName != null && !other.namespaceName.EqualsOrdinal(this.namespaceName)) { return false; }
            if (this.namespaceName != null && other.namespaceName == null) { return false; }
            // Names are compared ordinally, so "Sum" and "SUM" are different calls here even
            // though printing of "If" ignores case.
            if (!other.functionName.EqualsOrdinal(this.functionName)) { return false; }

            if (other.arguments.Count != this.arguments.Count) { return false; }
            for (int i = 0; i < this.arguments.Count; ++i)
            {
                // Arguments and over items are compared in order, so swapping two arguments makes
                // the calls unequal.
                if (!other.arguments[i].Equals(this.arguments[i])) { return false; }
            }

            if (other.overExpressions.Count != this.overExpressions.Count) { return false; }
            for (int i = 0; i < this.overExpressions.Count; ++i)
            {
                if (!other.overExpressions[i].Equals(this.overExpressions[i])) { return false; }
            }
            return true;
        }

        /// <summary>
        /// Serves as a hash function for a particular type. 
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            // Hashes the same fields Equals compares and skips layout, keeping equal instances on
            // equal hashes; arithmetic may overflow and wrap, which is harmless for a hash.
            int hash = 23;
            hash = hash * 37 + this.functionName.GetHashCodeOrdinal();
            if (this.namespaceName != null) { hash = (hash * 37) + this.namespaceName.GetHashCodeOrdinal(); }
            for (int i = 0; i < arguments.Count; ++i)
            {
                hash = (hash * 37) + arguments[i].GetHashCode();
            }
            for (int i = 0; i < overExpressions.Count; ++i)
            {
                hash = (hash * 37) + overExpressions[i].GetHashCode();
            }
            hash = (hash * 37) + distinct.GetHashCode();
            hash = (hash * 37) + cache.GetHashCode();
            hash = (hash * 37) + disableOverOptimizations.GetHashCode();
            return hash;
        }

        /// <summary>
        /// Prints this instance to the specified context.
        /// </summary>
        /// <param name="context">The context to print this instance to.</param>
        /// <param name="resultStringBuilder">ResultStringBuilder to append to.</param>
        protected override void PrettyPrintCore(PrettyPrintContext context, StringBuilder resultStringBuilder)
        {
            AddLineBreaks(context, resultStringBuilder);

            // An If with more than three arguments prints as a case expression; with three or
            // fewer it falls through to the ordinary call form.
            if (FunctionName.Equals("If", StringComparison.OrdinalIgnoreCase) && Arguments.Count > 3)
            {
                resultStringBuilder.Append(' ');
                resultStringBuilder.Append("case");
                resultStringBuilder.Append(' ');
                // Pairs arguments as condition and result; for five arguments this yields two
                // when/then pairs from indexes 0-1 and 2-3.
                for (int i = 0; i < Arguments.Count - 1; i += 2)
                {
                    resultStringBuilder.Append(' ');
                    resultStringBuilder.Append("when");
                    resultStringBuilder.Append(' ');
                    arguments[i].PrettyPrint(context, resultStringBuilder);
                    resultStringBuilder.Append(' ');
                    resultStringBuilder.Append("then");
                    resultStringBuilder.Append(' ');
                    arguments[i + 1].PrettyPrint(context, resultStringBuilder);
                }
                // An odd count leaves a trailing argument, printed as the else branch; for five
                // arguments that is index 4.
                if (arguments.Count % 2 != 0)
                {
                    resultStringBuilder.Append(' ');
                    resultStringBuilder.Append("else");
                    resultStringBuilder.Append(' ');
                    arguments[arguments.Count - 1].PrettyPrint(context, resultStringBuilder);
                }
                resultStringBuilder.Append(' ');
                resultStringBuilder.Append("end");
                resultStringBuilder.Append(' ');
            }
            else
            {
                if (!String.IsNullOrEmpty(namespaceName))
                {
                    resultStringBuilder.Append(Namespace);
                    resultStringBuilder.Append("::");
                }
                resultStringBuilder.Append(FunctionName);

                // Attributes print between the name and the parenthesis as
                // #Cache,DisableOverOptimizations#, with the comma only when both are set.
                if (Cache || DisableOverOptimizations)
                {
                    resultStringBuilder.Append('#');
                    string delimiter = string.Empty;

                    if (Cache)
                    {
                        resultStringBuilder.Append("Cache");
                        delimiter = ",";
                    }

                    if (DisableOverOptimizations)
                    {
                        resultStringBuilder.Append(delimiter);
                        resultStringBuilder.Append("DisableOverOptimizations");
                    }

                    resultStringBuilder.Append('#');
                }

                context.AddNewLines(lpLayout, resultStringBuilder);
                resultStringBuilder.Append('(');
                if (Distinct)
                {
                    resultStringBuilder.Append(GetKeyword(DistinctLayout, "distinct"));
                    resultStringBuilder.Append(' ');
                }
                bool first = true;
                // Separator layouts are consumed one per comma; if fewer separators than commas
                // were recorded, the comma is still printed without extra newlines.
                using (IEnumerator<ASTLayoutInformation> separatorEnumerator = arguments.Separators.GetEnumerator())
                {
                    foreach (ParsedSelectItem argument in arguments)
                    {
                        if (first) { first = false; }
                        else
                        {
                            if (separatorEnumerator.MoveNext())
                            {
                                context.AddNewLines(separatorEnumerator.Current, resultStringBuilder);
                            }
                            resultStringBuilder.Append(',');
                        }
                        argument.PrettyPrint(context, resultStringBuilder);
                    }
                }
                context.AddNewLines(rpLayout, resultStringBuilder);
                resultStringBuilder.Append(')');
                if (overExpressions.Count > 0)
                {
                    // A space is only needed when the over layout did not already add a line
                    // break.
                    if (!context.AddNewLines(OverLayout, resultStringBuilder))
                    {
                        resultStringBuilder.Append(' ');
                    }
                    resultStringBuilder.Append(GetKeyword(overLayout, "OVER"));
                    resultStringBuilder.Append(" (");
                    first = true;
                    // Each over item goes on its own indented line, and the indent is restored
                    // before the closing parenthesis.
                    context.IncreaseIndent();
                    foreach (ParsedSelectItem over in overExpressions)
                    {
                        if (first) { first = false; }
                        else
                        {
                            resultStringBuilder.Append(',');
                        }
                        context.NewLineAndIndent(resultStringBuilder);
                        over.PrettyPrint(context, resultStringBuilder);
                    }
                    context.DecreaseIndent();
                    resultStringBuilder.Append(')');
                }
            }
        }

        /// <summary>
        /// Calls the visitor's visit method corresponding to this item.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        protected override void AcceptCore(IParsedSqlAstVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <summary>
        /// Calls the visitor's visit method corresponding to this item.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        /// <typeparam name="T"></typeparam>
        protected override T AcceptCore<T>(IParsedSqlAstVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }
    }
}
