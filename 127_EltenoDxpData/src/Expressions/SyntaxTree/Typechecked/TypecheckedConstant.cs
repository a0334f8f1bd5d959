using System;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked
{
	/// <summary>
	/// A typechecked constant
	/// </summary>
	/// <typeparam name="T">The type of the constant</typeparam>
	[Serializable]
	[DoNotUseOutsideAssembly]
	[NotPersisted]
	internal sealed class TypecheckedConstant<T> : TypecheckedColumnExpression
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="parsedConstant">The parsed constant</param>
		/// <param name="alias">The alias</param>
		/// <param name="resultType">The result type</param>
		/// <param name="metaDataId">The metadataid to use</param>
		/// <param name="columnOrigin">The variable source</param>
		public TypecheckedConstant(ParsedConstant<T> parsedConstant,
			TypecheckedAlias alias,
			CalculationType resultType,
			Data.Cxx.CxxMetaDataId metaDataId,
			ColumnOrigin columnOrigin) : this(parsedConstant, alias, resultType, Data.DataProperties.ImmutableDataColumnProperties.Create(parsedConstant.DataType), metaDataId, columnOrigin)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="parsedConstant">The parsed constant</param>
		/// <param name="alias">The alias</param>
		/// <param name="resultType">The result type</param>
		/// <param name="properties">The properties</param>
		/// <param name="metaDataId">The metadataid to use</param>
		/// <param name="columnOrigin">The variable source</param>
		public TypecheckedConstant(ParsedConstant<T> parsedConstant,
			TypecheckedAlias alias,
			CalculationType resultType,
			Data.DataProperties.ImmutableDataColumnProperties properties,
			Data.Cxx.CxxMetaDataId metaDataId,
			ColumnOrigin columnOrigin) :
			base(parsedConstant, alias, resultType, false, true, properties, metaDataId, columnOrigin)
		{
		}

		/// <summary>
		/// The parsed constant
		/// </summary>
		public new ParsedConstant<T> Parsed
		{
			// The cast holds because both constructors take a ParsedConstant<T> with the same T.
			get { return (ParsedConstant<T>) base.Parsed; }
		}

		/// <summary>
		/// Accepts a visitor
		/// </summary>
		/// <typeparam name="T2">The return type of the visitor</typeparam>
		/// <param name="typecheckedSqlAstVisitor">The visitor</param>
		/// <returns>The resulting type of the visitor</returns>
		public override T2 Accept<T2>(ITypecheckedSqlAstVisitor<T2> typecheckedSqlAstVisitor)
		{
			// T2 is used here because T is already the type parameter of the class.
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
