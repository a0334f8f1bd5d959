/*
 * Represents a subsets column in the type-checked tree, with no child expressions. Its type
 * information is fixed, so only the parse node and alias vary between instances.
 */
using System;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked
{
	[Serializable]
	[DoNotUseOutsideAssembly]
	[NotPersisted]
	internal sealed class TypeCheckedSubsets : TypecheckedColumnExpression
	{
		public ParsedSubsets Parsed => (ParsedSubsets)base.Parsed;

		/// <summary>
		/// Every instance gets the same base values: the UnpivotMarker calculation type, not
		/// aggregating and not constant, default string properties, a newly constructed
		/// CxxMetaDataId, and the Subsets column origin.
		/// </summary>
		public TypeCheckedSubsets(ParsedSubsets parsed, TypecheckedAlias alias)
			: base(parsed, alias, CalculationType.UnpivotMarker, isAggregating: false, isAggregatingOrConstant: false, DataType.String.DefaultProperties, new CxxMetaDataId(), Data.ColumnOrigin.Subsets)
		{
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
