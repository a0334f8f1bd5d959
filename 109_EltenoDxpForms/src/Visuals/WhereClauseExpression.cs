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
	/// A WHERE clause expression
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class WhereClauseExpression : ExpressionBase
	{
		/// <summary>
		/// Create a new WHERE clause expression.
		/// </summary>
		/// <param name="sourceTable"></param>
		public WhereClauseExpression(DataTable sourceTable)
			: base(sourceTable, false, string.Empty)
		{
			AllowEmptyExpression = true;
			AllowColumnName = false;
		}

		/// <summary>
		/// Check if the specified column name is a valid column name to use.  In the case of a WHERE clause, any column name can be used
		/// </summary>
		/// <param name="testName"></param>
		/// <returns></returns>
		public override bool IsValidResultName(string testName)
		{
			return true;
		}

		/// <summary>
		/// Validates the WHERE clause.
		/// </summary>
		protected override void Validate()
		{
			// A blank or whitespace-only clause means no filter. It is accepted without parsing,
			// and the base checks are skipped.
			string expressionTrimmed = Expression.Trim();
			if (string.IsNullOrEmpty(expressionTrimmed))
			{
				return;
			}

			var whereExpr = ColumnExpressionParsed.Create(expressionTrimmed, Elteno.Dxp.Data.Expressions.Preprocessing.PreprocessorContext.FromTable(SourceTable));
			if (!whereExpr.IsValid)
			{
				throw whereExpr.ParseException;
			}

			// We are creating a Bool property and the property can't have an alias so return an error from here if:
			// - the user typed in an expression with an alias.
			if (whereExpr.Alias != null)
			{
				var exception = new ExpressionException("Where clause expressions cannot have an alias.");
				ExceptionHelper.SetUserMessage(exception, Dxp.Data.Properties.Resources.ExpressionAliasNotAllowed);
				throw exception;
			}

			whereExpr.ValidateNoPlotExpressionParts();

			// Names are qualified with the source table before type checking. The result must be
			// Boolean, and the message reports both the type found and the type required.
			var typedWhereExpr = whereExpr.QualifyNames(SourceTable.Name).CreateTypecheckedExpression(TypeCheckContext, SourceTable.Name);
			if (typedWhereExpr.ReturnType.DataType != DataType.Boolean)
			{
				var exception = new ExpressionException("Expression must be boolean.");
				string message = Localization.FormatInvariant(Dxp.Data.Properties.Resources.WrongExpressionTypeOneTypeAllowed, typedWhereExpr.ReturnType.DataType, DataType.Boolean);
				ExceptionHelper.SetUserMessage(exception, message);
				throw exception;
			}

			base.Validate();
		}

		/// <summary>
		/// Execute the expression.
		/// </summary>
		protected override void Execute()
		{
			// The stored text is trimmed so it matches what Validate parsed.
			Expression = Expression.Trim();
		}

		internal override bool IsPreprocessorEntitiesUsed()
		{
			// Trimmed as in Validate, so surrounding whitespace does not change the result.
			var whereClause = ColumnExpressionParsed.Create(Expression.Trim(), Elteno.Dxp.Data.Expressions.Preprocessing.PreprocessorContext.FromTable(SourceTable));
			return whereClause.IsPreprocessorEntitiesUsed;
		}

		internal override string GetSuggestedNewColumnName()
		{
			ColumnExpressionParsed whereClause = ColumnExpressionParsed.Create(Expression, Elteno.Dxp.Data.Expressions.Preprocessing.PreprocessorContext.FromTable(SourceTable));
			// Only a valid clause without preprocessor entities becomes a name; otherwise the base
			// suggestion is used. Parsing here uses the untrimmed text, but the printed name is
			// trimmed.
			if ((whereClause.IsValid) && (!whereClause.IsPreprocessorEntitiesUsed))
			{
				// The invariant pretty print get rids of DataTable.Something and replaces it with
				// the invariant name alone
				return whereClause.PrettyPrint(PrettyPrintContext.Invariant).Trim();
			}
			return base.GetSuggestedNewColumnName();
		}
	}
}
