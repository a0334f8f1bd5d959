/*
 * Splits a type-checked relation expression into the column expressions that belong to this table
 * and those that belong to another named table. A finder visitor walks the type-checked tree once
 * and fills two lists. Each column found is then turned into a ColumnExpressionTypeChecked in the
 * same way. Its parsed form is rewritten by a cache-annotation visitor, and the pretty-printed
 * text of the result serves as the expression text, with no preprocessor variables recorded.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Data.Expressions.Visitors.Parsed;

namespace Elteno.Dxp.Data.Expressions
{
	[Serializable]
	internal sealed class RelationExpressionTypeChecked : TypecheckedExpression<TypecheckedColumnExpression>
	{
		internal RelationExpressionTypeChecked(TypecheckedColumnExpression typechecked, Func<string> originalExpressionGenerator, UsedPreprocessorVariables usedPreprocessorVariables)
			: base(typechecked, originalExpressionGenerator, usedPreprocessorVariables)
		{
		}

		public void GetExpressionParts(string otherTableName, out List<ColumnExpressionTypeChecked> thisExpressions, out List<ColumnExpressionTypeChecked> otherExpressions)
		{
			var thisTypechecked = new List<TypecheckedColumnExpression>();
			var otherTypechecked = new List<TypecheckedColumnExpression>();
			// The finder receives otherTableName and both lists; which list each column lands in
			// is decided during the Accept traversal below.
			var finder = new RelationPartialTypecheckedExpressionFinder(otherTableName, thisTypechecked, otherTypechecked);
			this.TypecheckedSyntaxTree.Accept(finder);

			thisExpressions = new List<ColumnExpressionTypeChecked>(thisTypechecked.Count);
			foreach (var column in thisTypechecked)
			{
				var parsedExpression = column.Parsed;
				var visitor = new AddCacheAnnotationVisitor();
				parsedExpression.Accept(visitor);
				// The cast assumes the visitor's rewritten tree is still a ParsedSelectItem; any
				// other node type makes it throw InvalidCastException.
				parsedExpression = (ParsedSelectItem)visitor.Result;

				// PrettyPrint is passed as a method group, so the text is produced from the
				// annotated tree only when the generator is invoked.
				thisExpressions.Add(new ColumnExpressionTypeChecked(column, parsedExpression.PrettyPrint, UsedPreprocessorVariables.None));
			}
			otherExpressions = new List<ColumnExpressionTypeChecked>(otherTypechecked.Count);
			foreach (var column in otherTypechecked)
			{
				var parsedExpression = column.Parsed;
				var visitor = new AddCacheAnnotationVisitor();
				parsedExpression.Accept(visitor);
				parsedExpression = (ParsedSelectItem)visitor.Result;

				otherExpressions.Add(new ColumnExpressionTypeChecked(column, parsedExpression.PrettyPrint, UsedPreprocessorVariables.None));
			}
		}
	}
}
