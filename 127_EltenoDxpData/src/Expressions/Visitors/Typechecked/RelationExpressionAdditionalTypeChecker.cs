/*
 * Rejects search comparisons that have a non-simple data type on either side, throwing an
 * ExpressionTypeException with a localized user message naming that type.
 */
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Resources = Elteno.Dxp.Data.Properties.Resources;

namespace Elteno.Dxp.Data.Expressions.Visitors.Typechecked 
{
	/// <summary>
	/// Additional type checker for relation expressions.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class RelationExpressionAdditionalTypeChecker : TypecheckedSqlAstVisitor
	{
		/// <inheritdoc/>
		public override void Visit(TypecheckedSearchComparisonOperator searchComparisonOperator)
		{
			// First is checked before Second, so when both are non-simple the error names First's
			// type.
			Validate(searchComparisonOperator.First.ReturnType.DataType);
			Validate(searchComparisonOperator.Second.ReturnType.DataType);
		}

		private static void Validate(DataType dataType)
		{
			if (!dataType.IsSimple)
			{
				var ex = new ExpressionTypeException("Non simple data types are not allowed to form relations.");
				// The localized message includes the offending data type.
				ExceptionHelper.SetUserMessage(ex, Localization.Format(Resources.RelationExpressionInvalidDataType, dataType), true);
				throw ex;
			}
		}
	}
}
