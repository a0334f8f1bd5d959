/*
 * Wraps a parsed low-level column expression as a type-checked node. Its calculation type comes
 * from the parsed expression's return type. Its properties are derived from that type with no
 * arguments, and its origin is marked as a low-level expression. Visitors reach it through Accept.
 */
namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked
{
    using System;
    using Elteno.Dxp.Data.Cxx;
    using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
    using Elteno.Dxp.Framework.Persistence;
    using Elteno.Dxp.Internal;

    [NotPersistedAttribute]
    [Serializable]
    [DoNotUseOutsideAssemblyAttribute]
    internal class TypecheckedLowLevelColumnExpression : TypecheckedColumnExpression
    {
        /// <summary>
        /// The caller decides isAggregating; isAggregatingOrConstant is always false. An empty
        /// argument array is passed to CreateProperties, so properties depend only on the return
        /// type.
        /// </summary>
        public TypecheckedLowLevelColumnExpression(ParsedLowLevelColumnExpression expression, TypecheckedAlias alias, bool isAggregating, CxxMetaDataId metaDataId)
            :
            base(expression, alias, expression.ReturnType.CalculationType, isAggregating, false, CreateProperties(expression.ReturnType, Array.Empty<TypecheckedColumnExpression>()), metaDataId, ColumnOrigin.LowLevelExpression(expression))
        {
        }

        public new ParsedLowLevelColumnExpression Parsed
        {
            // Throws InvalidCastException if the stored node is of another type.
            get { return (ParsedLowLevelColumnExpression)base.Parsed; }
        }

        public override T Accept<T>(ITypecheckedSqlAstVisitor<T> typecheckedSqlAstVisitor)
        {
            // Dispatches to Visit(TypecheckedLowLevelColumnExpression).
            return typecheckedSqlAstVisitor.Visit(this);
        }

        public override void Accept(ITypecheckedSqlAstVisitor typecheckedSqlAstVisitor)
        {
            typecheckedSqlAstVisitor.Visit(this);
        }
    }
}
