/*
 * Holds the checked column expressions of a select list. The constructor precomputes two parallel
 * lists, one of each column's properties and one of each column's origin. These lists keep the
 * order and count of the columns, so index i in either list refers to column i. They are built
 * once, at construction, from the values the columns report at that moment.
 */
using System;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked
{
	[Serializable]
	[DoNotUseOutsideAssembly]
	[NotPersisted]
	internal sealed class TypecheckedSelectClause : TypecheckedSqlAst
	{
		private readonly ImmutableList<TypecheckedColumnExpression> columns;
		private readonly ImmutableList<ImmutableDataColumnProperties> properties;
		private readonly ImmutableList<ColumnOrigin> columnOrigins;

		public TypecheckedSelectClause(ParsedSelectClause parsedSelectClause, ImmutableList<TypecheckedColumnExpression> columns)
			: base(parsedSelectClause)
		{
			this.columns = columns;

			// Both builders are sized to the column count, and one loop fills them together, so
			// the two lists always have the same length as columns.
			var propertiesBuilder = new ImmutableListBuilder<ImmutableDataColumnProperties>(this.columns.Count);
			var columnOriginsBuilder = new ImmutableListBuilder<ColumnOrigin>(this.columns.Count);
			foreach (var expression in columns)
			{
				propertiesBuilder.Add(expression.Properties);
				columnOriginsBuilder.Add(expression.ColumnOrigin);
			}
			properties = propertiesBuilder.Build();
			columnOrigins = columnOriginsBuilder.Build();
		}

		public new ParsedSelectClause Parsed
		{
			get { return (ParsedSelectClause)base.Parsed; }
		}

		public ImmutableList<ImmutableDataColumnProperties> Properties
		{
			get
			{
				return properties;
			}
		}

		public ImmutableList<TypecheckedColumnExpression> Columns
		{
			get { return columns; }
		}

		public ImmutableList<ColumnOrigin> ColumnOrigins
		{
			get { return columnOrigins; }
		}

		public override T Accept<T>(ITypecheckedSqlAstVisitor<T> typecheckedSqlAstVisitor)
		{
			return typecheckedSqlAstVisitor.Visit(this);
		}

		public override void Accept(ITypecheckedSqlAstVisitor typecheckedSqlAstVisitor)
		{
			typecheckedSqlAstVisitor.Visit(this);
		}
	}
}
