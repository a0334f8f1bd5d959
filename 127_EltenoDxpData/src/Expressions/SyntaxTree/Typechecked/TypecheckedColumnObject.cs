using System;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked
{
	/// <summary>
	/// A typechecked column object
	/// </summary>
	[Serializable]
	[DoNotUseOutsideAssembly]
	[NotPersisted]
	internal sealed class TypecheckedColumnObject : TypecheckedColumnExpression
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="parsedColumnObject">The parsed column object</param>
		/// <param name="alias">The alias</param>
		/// <param name="returnType">The return type</param>
		/// <param name="properties">The properties</param>
		/// <param name="metaDataId">The metadata id</param>
		/// <param name="columnOrigin">The variablesource</param>
		public TypecheckedColumnObject(ParsedColumnObject parsedColumnObject, TypecheckedAlias alias, CalculationType returnType, Data.DataProperties.ImmutableDataColumnProperties properties, Data.Cxx.CxxMetaDataId metaDataId, ColumnOrigin columnOrigin)
			: base(parsedColumnObject, alias, returnType, false, false, properties, metaDataId, columnOrigin)
		{
		}

		/// <summary>
		/// The parsed column object
		/// </summary>
		public new ParsedColumnObject Parsed
		{
			// The cast holds because the constructor takes a ParsedColumnObject.
			get { return (ParsedColumnObject) base.Parsed; }
		}

		/// <summary>
		/// Accepts a visitor
		/// </summary>
		/// <typeparam name="T">The return type of the visitor</typeparam>
		/// <param name="typecheckedSqlAstVisitor">The visitor</param>
		/// <returns>The resulting type of the visitor</returns>
		public override T Accept<T>(ITypecheckedSqlAstVisitor<T> typecheckedSqlAstVisitor)
		{
			// Dispatches to the Visit overload for TypecheckedColumnObject.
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
