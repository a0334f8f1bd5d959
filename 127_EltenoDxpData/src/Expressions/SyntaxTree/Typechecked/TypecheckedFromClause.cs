using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked
{
	/// <summary>
	/// A typechecked from clause
	/// </summary>
	[Serializable]
	[DoNotUseOutsideAssembly]
	[NotPersisted]
	internal sealed class TypecheckedFromClause : TypecheckedSqlAst
	{
		private readonly TypeCheckedTableDefinition tableDefinition;
		private readonly List<TypecheckedUnpivotExpression> unpivotExpressions;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="parsedFromClause">The input, parsed from clause</param>
		/// <param name="tableDefinition">The resulting type of the inputstatement</param>
		/// <param name="unpivotExpressions">Any unpivot expressions</param>
		public TypecheckedFromClause(ParsedFromClause parsedFromClause, TypeCheckedTableDefinition tableDefinition, IEnumerable<TypecheckedUnpivotExpression> unpivotExpressions) : base(parsedFromClause)
		{
			this.tableDefinition = tableDefinition;
			// A new list is always created, so a null argument gives an empty list and the
			// caller's sequence is not kept.
			this.unpivotExpressions = new List<TypecheckedUnpivotExpression>();
			if (unpivotExpressions != null)
			{
				this.unpivotExpressions.AddRange(unpivotExpressions);
			}
		}

		/// <summary>
		/// The parsed input
		/// </summary>
		public new ParsedFromClause Parsed
		{
			get { return (ParsedFromClause) base.Parsed; }
		}

		/// <summary>
		/// The table definition
		/// </summary>
		public TypeCheckedTableDefinition TableDefinition
		{
			get { return tableDefinition; }
		}

		/// <summary>
		/// The unpivot expressions
		/// </summary>
		public IList<TypecheckedUnpivotExpression> UnpivotExpressions
		{
			// The mutable list is returned itself, so changes made through it affect TableScope.
			get { return unpivotExpressions; }
		}

		/// <summary>
		/// The table scope
		/// </summary>
		public TableScope TableScope
		{
			get
			{
				// Each unpivot is applied in list order on top of the previous scope, so
				// reordering the expressions changes the resulting scope.
				TableScope tableScope = tableDefinition.TableScope;
				foreach (TypecheckedUnpivotExpression unpivotExpression in UnpivotExpressions)
				{
					tableScope = TableScope.FromUnpivot(tableScope, unpivotExpression.ValueColumn, unpivotExpression.PivotColumn);
				}
				// The scope is rebuilt on every call rather than cached.
				return tableScope;
			}
		}

		/// <summary>
		/// Accepts a visitor
		/// </summary>
		/// <typeparam name="T">The return type of the visitor</typeparam>
		/// <param name="typecheckedSqlAstVisitor">The visitor</param>
		/// <returns>The resulting type of the visitor</returns>
		public override T Accept<T>(ITypecheckedSqlAstVisitor<T> typecheckedSqlAstVisitor)
		{
			return typecheckedSqlAstVisitor.Visit(this);
		}

		/// <summary>
		/// Accepts a visitor
		/// </summary>
		/// <param name="typecheckedSqlAstVisitor">The visitor</param>
		public override void Accept(ITypecheckedSqlAstVisitor typecheckedSqlAstVisitor)
		{
			typecheckedSqlAstVisitor.Visit(this);
		}
	}
}
