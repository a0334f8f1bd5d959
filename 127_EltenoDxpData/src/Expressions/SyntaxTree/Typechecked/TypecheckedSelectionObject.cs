/*
 * Represents a reference to a selection as a column expression whose origin is always
 * ColumnOrigin.Selection. The caller supplies its calculation type, properties and metadata id.
 * The node is never marked aggregating or aggregating-or-constant.
 */
using System;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked
{
	[Serializable]
	[DoNotUseOutsideAssembly]
	[NotPersisted]
	internal sealed class TypecheckedSelectionObject : TypecheckedColumnExpression
	{
		/// <summary>
		/// Nothing is kept beyond what the base class stores, so two selection objects differ only
		/// in parsed node, alias, type, properties and metadata id.
		/// </summary>
		public TypecheckedSelectionObject(ParsedSelectionObject parsedSelectionObject, TypecheckedAlias alias, CalculationType calculationType, ImmutableDataColumnProperties properties, CxxMetaDataId metaDataId)
			: base(parsedSelectionObject, alias, calculationType, false, false, properties, metaDataId, ColumnOrigin.Selection)
		{
		}

		public new ParsedSelectionObject Parsed
		{
			get { return (ParsedSelectionObject)base.Parsed; }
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
