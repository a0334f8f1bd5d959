using System;
using System.Text;

using antlr.collections;

using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
    /// <summary>
    /// An expression containing all subsets in an analysis
    /// </summary>
    [Serializable]
    [DoNotUseOutsideAssembly]
    [NotPersisted]
    sealed class ParsedSubsets : ParsedSelectItem
    {
        /// <summary>
        /// Initializes an expression containing all subsets in an analysis
        /// </summary>
        /// <param name="alias">The alias of this expression</param>
        /// <param name="layout">Positional information for this expression</param>
        public ParsedSubsets(ParsedAlias alias, ASTLayoutInformation layout)
            : base(alias, layout, 1)
        {

        }

        /// <summary>
        /// Prints as a single identifier, so ParsedUnaryOperator does not wrap it in parentheses.
        /// </summary>
        public override bool Composite
        {
            get
            {
                return false;
            }
        }

        public override T Accept<T>(IParsedSelectItemVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        /// <summary>
        /// This always prints the same escaped name, whatever the alias, and the alias is not
        /// appended here.
        /// </summary>
        protected override void PrettyPrintCore(PrettyPrintContext context, StringBuilder resultStringBuilder)
        {
            resultStringBuilder.Append(ExpressionUtilities.EscapeIdentifier("Axis.Subsets.Names"));
        }

        protected override void AcceptCore(IParsedSqlAstVisitor visitor)
        {
            visitor.Visit(this);
        }

        protected override T AcceptCore<T>(IParsedSqlAstVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }
    }
}
