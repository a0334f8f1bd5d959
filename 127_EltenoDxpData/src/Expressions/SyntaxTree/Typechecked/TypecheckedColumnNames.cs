using System;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked
{
	/// <summary>
	/// A typechecked column names expression
	/// </summary>
	[Serializable]
	[DoNotUseOutsideAssembly]
	[NotPersisted]
	internal sealed class TypeCheckedColumnNames : TypecheckedColumnExpression
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="parsed">The parsed column names</param>
		/// <param name="alias">The alias</param>
		public TypeCheckedColumnNames(ParsedColumnNames parsed, TypecheckedAlias alias) : base(parsed, alias, CalculationType.UnpivotMarker, false, false, DataType.String.DefaultProperties, new Data.Cxx.CxxMetaDataId(), ColumnOrigin.ColumnNames)
		{
		}

		/// <summary>
		/// The parsed column names
		/// </summary>
		public new ParsedColumnNames Parsed
		{
			// The cast holds because the constructor takes a ParsedColumnNames.
			get { return (ParsedColumnNames) base.Parsed; }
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
