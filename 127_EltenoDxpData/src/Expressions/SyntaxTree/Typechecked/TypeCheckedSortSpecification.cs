/*
 * Holds only the parsed sort specification, with no checked children, and passes itself to the
 * visitors; Parsed casts the stored node back to its parsed type.
 */
using System;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked
{
	[Serializable]
	[DoNotUseOutsideAssembly]
	[NotPersisted]
	internal sealed class TypeCheckedSortSpecification : TypecheckedSqlAst
	{
		public TypeCheckedSortSpecification(ParsedSortSpecification parsedSortSpecification)
			: base(parsedSortSpecification)
		{
		}

		/// <summary>
		/// The cast succeeds because the constructor accepts only a ParsedSortSpecification.
		/// </summary>
		public new ParsedSortSpecification Parsed
		{
			get { return (ParsedSortSpecification)base.Parsed; }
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
