using System;
using System.Linq;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.Expressions
{
	/// <summary>
	/// An expression type representing a query expression on the form "select ..."
	/// </summary>
	[NotPersisted]
	[Serializable]
	internal sealed class QueryExpressionTypeChecked : TypeCheckedAndExecutableExpression<TypecheckedSelectStatement>
	{
		internal QueryExpressionTypeChecked(TypecheckedSelectStatement typecheckedSelectStatement, Func<string> originalExpressionGenerator, UsedPreprocessorVariables usedPreprocessorVariables)
			: base(typecheckedSelectStatement, originalExpressionGenerator, usedPreprocessorVariables)
		{
		}

		/// <summary>
		/// The data properties that will exist on the resulting columns.
		/// </summary>
		public ImmutableList<ImmutableDataColumnProperties> ResultColumnProperties
		{
			// Holds one entry per result column, in the same order as the select columns.
			get { return TypecheckedSyntaxTree.Select.Properties; }
		}

		public ImmutableList<ColumnOrigin> ResultColumnOrigins
		{
			get { return TypecheckedSyntaxTree.Select.ColumnOrigins; }
		}

		/// <summary>
		/// All column names, the explicitly defined names for those that have any, inferred otherwise.
		/// </summary>
		public System.Collections.Generic.IEnumerable<string> ResultColumnNames
		{
			// Every column gets its implicit alias, so an unnamed expression still gets an
			// inferred name here.
			get { return TypecheckedSyntaxTree.Select.Columns.Select(expr => expr.Parsed.ImplicitAlias); }
		}

		private new TypecheckedSelectStatement TypecheckedSyntaxTree
		{
			get { return base.TypecheckedSyntaxTree; }
		}

		/// <summary>
		/// Returns the string representation of the expression.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return TypecheckedSyntaxTree.ToString();
		}
	}
}
