/*
 * Represents an inline table in the type-checked query tree: a list of columns, each holding its
 * own type-checked value expressions and an alias. The parsed node, table alias and scope go to
 * the TypeCheckedTableDefinition base. The column list is kept only for reading by visitors.
 * Visitors reach the node through the two Accept overloads, which call back the Visit overload for
 * this exact type.
 */
namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked
{
    using System;

    using Elteno.Dxp.Data.Computations;
    using Elteno.Dxp.Data.Cxx;
    using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
    using Elteno.Dxp.Framework.ImmutableCollections;
    using Elteno.Dxp.Framework.Persistence;
    using Elteno.Dxp.Internal;

    [NotPersistedAttribute]
    [Serializable]
    [DoNotUseOutsideAssemblyAttribute]
    internal sealed class TypeCheckedInlineTableDefinition : TypeCheckedTableDefinition
    {
        /// <summary>
        /// Set once in the constructor and never replaced, so the node is read-only after it is
        /// built.
        /// </summary>
        private readonly ImmutableList<Column> columns;

        /// <summary>
        /// The columns are stored as given. This constructor does no null or count checks on them.
        /// </summary>
        public TypeCheckedInlineTableDefinition(ParsedInlineTableDefinition parsed, ImmutableList<Column> columns, TypecheckedAlias alias, TableScope scope)
            : base(parsed, alias, scope)
        {
            this.columns = columns;
        }

        public new ParsedInlineTableDefinition Parsed
        {
            // Narrows the base Parsed to the inline-table node type; the cast throws
            // InvalidCastException if the base holds any other node type.
            get { return (ParsedInlineTableDefinition)base.Parsed; }
        }

        public ImmutableList<Column> Columns
        {
            get { return this.columns; }
        }

        public override T Accept<T>(ITypecheckedSqlAstVisitor<T> typecheckedSqlAstVisitor)
        {
            // Double dispatch: the static type of this picks the
            // Visit(TypeCheckedInlineTableDefinition) overload, so a visitor needs no type tests.
            return typecheckedSqlAstVisitor.Visit(this);
        }

        public override void Accept(ITypecheckedSqlAstVisitor typecheckedSqlAstVisitor)
        {
            typecheckedSqlAstVisitor.Visit(this);
        }

        /// <summary>
        /// One column of the inline table, pairing its value expressions with the alias under which
        /// the column is exposed.
        /// </summary>
        [NotPersistedAttribute]
        [Serializable]
        [DoNotUseOutsideAssemblyAttribute]
        internal sealed class Column
        {
            private readonly ImmutableList<TypecheckedColumnExpression> values;
            private readonly TypecheckedAlias alias;

            /// <summary>
            /// Both values are stored as given and cannot change afterwards.
            /// </summary>
            public Column(ImmutableList<TypecheckedColumnExpression> values, TypecheckedAlias alias)
            {
                this.values = values;
                this.alias = alias;
            }

            public ImmutableList<TypecheckedColumnExpression> Values
            {
                get { return this.values; }
            }

            public TypecheckedAlias Alias
            {
                get { return this.alias; }
            }
        }
    }
}
