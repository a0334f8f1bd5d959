/*
 * Abstract base for type-checked plot expressions; it only forwards the parsed plot node to
 * TypecheckedSqlAst.
 */
namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked
{
    using System;
    using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
    using Elteno.Dxp.Framework.Persistence;
    using Elteno.Dxp.Internal;

    [NotPersistedAttribute]
    [Serializable]
    [DoNotUseOutsideAssemblyAttribute]
    internal abstract class TypeCheckedPlotExpression : TypecheckedSqlAst
    {
        /// <summary>
        /// Protected, so instances exist only through subclasses.
        /// </summary>
        protected TypeCheckedPlotExpression(ParsedPlotExpression parsed) : base(parsed)
        {
        }
    }
}
