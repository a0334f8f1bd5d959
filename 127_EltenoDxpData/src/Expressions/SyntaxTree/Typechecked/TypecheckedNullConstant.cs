/*
 * Represents a typed null literal. The caller chooses the calculation type, properties and origin.
 * The node is always marked as not aggregating but as aggregating-or-constant, which lets it sit
 * beside aggregates. Visitors reach it through Accept.
 */
namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked
{
    using System;
    using Elteno.Dxp.Data.Computations;
    using Elteno.Dxp.Data.Cxx;
    using Elteno.Dxp.Data.DataProperties;
    using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
    using Elteno.Dxp.Framework.Persistence;
    using Elteno.Dxp.Internal;

    [NotPersistedAttribute]
    [Serializable]
    [DoNotUseOutsideAssemblyAttribute]
    internal sealed class TypeCheckedNullConstant : TypecheckedColumnExpression
    {
        /// <summary>
        /// The fixed flags false and true record that a constant never aggregates yet counts as
        /// constant in aggregation checks.
        /// </summary>
        public TypeCheckedNullConstant(ParsedNullConstant parsedConstant, TypecheckedAlias alias, CalculationType resultType, ImmutableDataColumnProperties properties, CxxMetaDataId metaDataId, ColumnOrigin columnOrigin)
            : base(parsedConstant, alias, resultType, false, true, properties, metaDataId, columnOrigin)
        {
        }

        public new ParsedNullConstant Parsed
        {
            // Throws InvalidCastException if the stored node is not a null constant.
            get { return (ParsedNullConstant)base.Parsed; }
        }

        public override T2 Accept<T2>(ITypecheckedSqlAstVisitor<T2> typecheckedSqlAstVisitor)
        {
            // The type parameter is named T2 here but plays the same role as T in the other nodes;
            // this dispatches to Visit(TypeCheckedNullConstant).
            return typecheckedSqlAstVisitor.Visit(this);
        }

        public override void Accept(ITypecheckedSqlAstVisitor typecheckedSqlAstVisitor)
        {
            typecheckedSqlAstVisitor.Visit(this);
        }
    }
}
