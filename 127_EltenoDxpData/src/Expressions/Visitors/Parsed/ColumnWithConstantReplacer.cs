/*
 * Substitutes a constant for one column. Each column reference whose qualified name equals
 * columnToReplace becomes a ParsedConstant<T> that holds newValue with the given data type and
 * keeps the reference's alias; other column references are returned unchanged.
 */
using System;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
	[DoNotUseOutsideAssemblyAttribute]
	internal sealed class ColumnWithConstantReplacer<T> : ParsedCreator
	{
		private readonly T newValue;
		private readonly DataType dataType;
		private readonly QualifiedName columnToReplace;
    
		public ColumnWithConstantReplacer(QualifiedName columnToReplace, T newValue, DataType dataType)
		{
			this.columnToReplace = columnToReplace;
			this.newValue = newValue;
			this.dataType = dataType;
		}

		public override ParsedCreator GetNewCreator()
		{
			return new ColumnWithConstantReplacer<T>(columnToReplace, newValue, dataType);
		}
        
		protected override ParsedSqlAst Replace(ParsedColumnObject old)
		{
			// Layout information, when present, is carried over with its text removed through
			// WithoutText.
			if (old.QualifiedColumnName.Equals(columnToReplace))
				return new ParsedConstant<T>(newValue, dataType, old.Alias, old.LayoutInformation == null ? null : old.LayoutInformation.WithoutText());
			return old;
		}
	}
}
