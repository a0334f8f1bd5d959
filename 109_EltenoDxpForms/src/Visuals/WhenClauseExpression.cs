using System.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Forms.Data.Ncfe;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

// ReSharper disable once CheckNamespace
namespace Elteno.Dxp.Forms.Visuals
{
	/// <summary>
	/// A WHEN clause expression.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class WhenClauseExpression : ExpressionBase
	{
		/// <summary>
		/// Create a new WHEN clause expression
		/// </summary>
		/// <param name="sourceTable"></param>
		public WhenClauseExpression(DataTable sourceTable)
			: base(sourceTable, false, string.Empty)
		{
			// Unlike a WHERE clause, an empty WHEN expression is rejected, since it must always
			// produce a date.
			AllowEmptyExpression = false;
			AllowColumnName = false;
		}

		/// <summary>
		/// Should the aggregations be removed from the expression.
		/// </summary>
		protected override bool ShouldRemoveAggregations => true;

		internal override bool IsPreprocessorEntitiesUsed()
		{
			// The expression is parsed untrimmed here, as in Validate.
			var whenExpr = ColumnExpressionParsed.Create(Expression, Elteno.Dxp.Data.Expressions.Preprocessing.PreprocessorContext.FromTable(SourceTable));
			return whenExpr.IsPreprocessorEntitiesUsed;
		}

		/// <summary>
		/// Check if the specified column name is a valid column name to use. In the case of a WHEN clause, any result name can be used.
		/// </summary>
		/// <param name="testName"></param>
		/// <returns></returns>
		public override bool IsValidResultName(string testName)
		{
			return true; // normally only applies to new columns and WHENS don't create a result
		}

		/// <summary>
		/// Validate the expression.
		/// </summary>
		protected override void Validate()
		{
			var whenExpr = ColumnExpressionParsed.Create(Expression, Elteno.Dxp.Data.Expressions.Preprocessing.PreprocessorContext.FromTable(SourceTable));
			if (!whenExpr.IsValid)
			{
				throw whenExpr.ParseException;
			}

			// We are creating a DateTime property and the property can't have an alias so return an error from here if:
			// - the user typed in an expression with an alias.
			if (whenExpr.Alias != null)
			{
				throw ExceptionHelper.SetUserMessage(new ExpressionException("Aliases are not allowed in WHEN clause expressions."),
													 Dxp.Data.Properties.Resources.ExpressionAliasNotAllowed
													 );
			}

			whenExpr.ValidateNoPlotExpressionParts();

			// Any column reference is rejected, so the expression cannot refer to row values.
			if (whenExpr.ColumnNamesQualified.Any())
			{
				throw ExceptionHelper.SetUserMessage(new ExpressionException("Columns are not allowed in WHEN clause expressions."),
													 Forms.Properties.Resources.WhenClauseExpression_ColumnsNotSupported);
			}

			// Type checking runs only after the syntax, alias and column checks, so those errors
			// are reported first. Names are qualified with the source table before checking.
			var typedWhenExpr = whenExpr.QualifyNames(SourceTable.Name).CreateTypecheckedExpression(TypeCheckContext, SourceTable.Name);
			if (typedWhenExpr.ReturnType.DataType != DataType.DateTime)
			{
				var exception = new ExpressionException("Expression must be DateTime.");
				string message = Localization.Format(Forms.Properties.Resources.WhenClauseExpression_UnsupportedDataType, typedWhenExpr.ReturnType.DataType);

				throw ExceptionHelper.SetUserMessage(exception, message);
			}
			// The base checks run only once every WHEN-specific check has passed.
			base.Validate();
		}

		/// <summary>
		/// Execute the expression.
		/// </summary>
		protected override void Execute()
		{
		}
	}
}
