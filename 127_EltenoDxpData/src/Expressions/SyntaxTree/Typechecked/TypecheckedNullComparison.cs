/*
 * Represents a null test on a single operand expression, together with the data method that
 * implements the test. The node copies the operand's aggregation flags and column origin, so it
 * behaves like its operand in aggregation checks and origin tracking. One constructor derives
 * properties from the return type and operand. The other accepts them ready-made. Visitors reach
 * the node through Accept.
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
    internal sealed class TypecheckedNullComparison : TypecheckedColumnExpression
    {
        private readonly TypecheckedColumnExpression expression;
        /// <summary>
        /// Stored only for consumers to read; the constructors do not use it to derive properties
        /// or origin.
        /// </summary>
        private readonly DataMethodInformation implementationMethod;

        /// <summary>
        /// Properties come from the return data type and a one-element argument array that holds
        /// the operand, and then this chains to the full constructor.
        /// </summary>
        public TypecheckedNullComparison(ParsedNullComparison parsedNullComparison, TypecheckedColumnExpression expression, DataMethodInformation implementationMethod, TypecheckedAlias alias, CalculationType returnType, CxxMetaDataId metaDataId)
            :
            this(parsedNullComparison, expression, implementationMethod, alias, returnType, CreateProperties(returnType.DataType, new[] { expression }), metaDataId)
        {
        }

        /// <summary>
        /// Aggregation flags and origin are taken as-is from the operand: testing an aggregated
        /// expression for null yields an aggregated result.
        /// </summary>
        public TypecheckedNullComparison(ParsedNullComparison parsedNullComparison, TypecheckedColumnExpression expression, DataMethodInformation implementationMethod, TypecheckedAlias alias, CalculationType returnType, ImmutableDataColumnProperties properties, CxxMetaDataId metaDataId)
            :
            base(parsedNullComparison, alias, returnType, expression.IsAggregating, expression.IsAggregatingOrConstant, properties, metaDataId, expression.ColumnOrigin)
        {
            this.expression = expression;
            this.implementationMethod = implementationMethod;
        }

        public new ParsedNullComparison Parsed
        {
            get { return (ParsedNullComparison)base.Parsed; }
        }

        /// <summary>
        /// The single operand being tested.
        /// </summary>
        public TypecheckedColumnExpression Expression
        {
            get { return this.expression; }
        }

        public DataMethodInformation ImplementationMethod
        {
            get { return this.implementationMethod; }
        }

        public override T Accept<T>(ITypecheckedSqlAstVisitor<T> typecheckedSqlAstVisitor)
        {
            // Dispatches to Visit(TypeCheckedNullConstant's sibling type), that is,
            // Visit(TypecheckedNullComparison).
            return typecheckedSqlAstVisitor.Visit(this);
        }

        public override void Accept(ITypecheckedSqlAstVisitor typecheckedSqlAstVisitor)
        {
            typecheckedSqlAstVisitor.Visit(this);
        }
    }
}
