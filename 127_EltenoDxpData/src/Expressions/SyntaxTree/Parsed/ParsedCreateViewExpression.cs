/*
 * Represents a CREATE VIEW statement: a view name and the select statement that defines it. The
 * constructor derives the view's column names from the select items' aliases, in select-list
 * order. Pretty printing writes the header and then delegates to the query.
 */
using System;
using System.Text;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
	[Serializable]
	[NotPersisted]
	[DoNotUseOutsideAssembly]
	internal sealed class ParsedCreateViewExpression : ParsedSqlAst
	{
		private readonly string viewName;

		private readonly ParsedSelectStatement query;

		private readonly ImmutableList<string> viewColumnNames;

		public string ViewName => viewName;

		public ParsedSelectStatement Query => query;

		public ImmutableList<string> ViewColumnNames => viewColumnNames;

		public override int Height => 1 + query.Height;

		public ParsedCreateViewExpression(string viewName, ParsedSelectStatement query)
		{
			this.viewName = viewName;
			this.query = query;
			// Every select item must carry a non-empty alias, which becomes its view column name.
			// The first item without one aborts construction with an ExpressionParseException.
			// query must be non-null, since its select clause is read here.
			ImmutableListBuilder<string> immutableListBuilder = new ImmutableListBuilder<string>(query.SelectClause.Columns.Count);
			foreach (ParsedSelectItem column in query.SelectClause.Columns)
			{
				if (column.Alias == null || string.IsNullOrEmpty(column.Alias.Name))
				{
					throw new ExpressionParseException(Localization.FormatInvariant("All select items in a create view expression needs an alias. {0} does not have one", column));
				}
				immutableListBuilder.Add(column.Alias.Name);
			}
			viewColumnNames = immutableListBuilder.Build();
		}

		public override void PrettyPrint(PrettyPrintContext context, StringBuilder resultStringBuilder)
		{
			// Prints as CREATE VIEW <name> as <query>; the view name is appended exactly as
			// stored.
			resultStringBuilder.Append("CREATE");
			resultStringBuilder.Append(' ');
			resultStringBuilder.Append("VIEW");
			resultStringBuilder.Append(' ');
			resultStringBuilder.Append(ViewName);
			resultStringBuilder.Append(' ');
			resultStringBuilder.Append("as");
			resultStringBuilder.Append(' ');
			Query.PrettyPrint(context, resultStringBuilder);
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
