/*
 * Represents a reference to a hierarchy as a column expression whose type is always the hierarchy
 * calculation type. It keeps the column objects for the hierarchy's levels and index columns, and
 * it combines their origins to form its own origin. Visitors reach it through Accept.
 */
namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked
{
    using System;

    using Elteno.Dxp.Data.Computations;
    using Elteno.Dxp.Data.Cxx;
    using Elteno.Dxp.Data.DataProperties;
    using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
    using Elteno.Dxp.Framework.ImmutableCollections;
    using Elteno.Dxp.Framework.Persistence;
    using Elteno.Dxp.Internal;

    [NotPersistedAttribute]
    [Serializable]
    [DoNotUseOutsideAssemblyAttribute]
    internal sealed class TypecheckedHierarchyObject : TypecheckedColumnExpression
    {
        /// <summary>
        /// Passes false for both isAggregating and isAggregatingOrConstant, so a hierarchy
        /// reference never counts as an aggregate or a constant. Its origin is the combination of
        /// every level and index column.
        /// </summary>
        public TypecheckedHierarchyObject(ParsedHierarchyObject parsedHierarchyObject, TypecheckedAlias alias, ImmutableDataColumnProperties properties, CxxMetaDataId metaDataId, ImmutableList<TypecheckedColumnObject> levelsAndIndexColumns) :
            base(parsedHierarchyObject, alias, CalculationType.CreateHierarchyType(), false, false, properties, metaDataId, ColumnOrigin.Combine(levelsAndIndexColumns))
        {
            this.LevelsAndIndexColumns = levelsAndIndexColumns;
        }

        /// <summary>
        /// The private setter is only used in the constructor, so the list is fixed after
        /// construction.
        /// </summary>
        public ImmutableList<TypecheckedColumnObject> LevelsAndIndexColumns { get; private set; }

        public new ParsedHierarchyObject Parsed
        {
            get { return (ParsedHierarchyObject) base.Parsed; }
        }

        public override T Accept<T>(ITypecheckedSqlAstVisitor<T> typecheckedSqlAstVisitor)
        {
            // Dispatches to Visit(TypecheckedHierarchyObject).
            return typecheckedSqlAstVisitor.Visit(this);
        }

        public override void Accept(ITypecheckedSqlAstVisitor typecheckedSqlAstVisitor)
        {
            typecheckedSqlAstVisitor.Visit(this);
        }
    }
}
