using System;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked
{
	/// <summary>
	/// An alias
	/// </summary>
	[Serializable]
	[DoNotUseOutsideAssembly]
	[NotPersisted]
	internal sealed class TypecheckedAlias : TypecheckedSqlAst
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="parsedAlias">The parsed alias</param>
		public TypecheckedAlias(ParsedAlias parsedAlias) : base(parsedAlias)
		{
			
		}

		/// <summary>
		/// Gets the parsed alias
		/// </summary>
		public new ParsedAlias Parsed
		{
			// The cast only succeeds because the constructor accepts nothing but a ParsedAlias, so
			// the base node always holds one.
			get { return (ParsedAlias) base.Parsed; }
		}

		/// <summary>
		/// Accepts a visitor
		/// </summary>
		/// <typeparam name="T">The return type of the visitor</typeparam>
		/// <param name="typecheckedSqlAstVisitor">The visitor</param>
		/// <returns>The resulting type of the visitor</returns>
		public override T Accept<T>(ITypecheckedSqlAstVisitor<T> typecheckedSqlAstVisitor)
		{
			// Overload resolution picks the Visit overload for TypecheckedAlias, which is why each
			// sealed node repeats this body instead of inheriting it.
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
