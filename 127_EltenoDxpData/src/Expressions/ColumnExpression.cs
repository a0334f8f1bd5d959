using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using static Elteno.Dxp.Data.Expressions.Visitors.Parsed.TypeCheck;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Expressions
{
	/// <summary>
	/// A column expression.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[NotPersisted]
	public sealed class ColumnExpression : AbstractExpression
	{
		/// <summary>
		/// Null when the input did not parse. Every member that reads it checks IsValid first,
		/// except the rename methods.
		/// </summary>
		private AxisExpressionParsed expression;
		private readonly bool isValid;
		private readonly string errorMessage;
		private readonly string errorDisplayMessage;
		private string inputExpression;

		private ColumnExpression(AxisExpressionParsed expression, bool isValid, string errorMessage, string errorDisplayMessage, string inputExpression)
		{
			this.expression = expression;
			this.isValid = isValid;
			this.errorMessage = errorMessage;
			this.errorDisplayMessage = errorDisplayMessage;
			this.inputExpression = inputExpression;
		}

		/// <summary>
		/// Qualify this column expression with the specific table name. Use this method when you have created a simple column expression based on column name and
		/// it is not clear which table it belongs to. A simple column expression that is not qualified will throw an exception when calling GetValues or GetRows
		/// on the Data.
		/// </summary>
		/// <param name="tableName">The name of the table this is column expression is for.</param>
		[ApiVersion("3.1.0")]
		public void QualifyNames(string tableName)
		{
			// An invalid expression is left as it is. Otherwise the display text is reprinted so
			// ToString and ErrorExpression match the qualified form.
			if (this.IsValid)
			{
				this.expression = expression.QualifyNames(tableName);
				this.inputExpression = this.expression.PrettyPrint();
			}
		}

		/// <summary>
		/// Creates a new instance of ColumnExpression based on the expression provided.
		/// </summary>
		/// <param name="expression">Expression to translate</param>
		/// <returns>A column expressions object</returns>
		[ApiVersion("2.0")]
		public static ColumnExpression Create(string expression)
		{
			ColumnExpressionParsed expr = ExpressionParser.ParseColumnExpression(expression, PreprocessorContext.Default);

			// The raw input string is kept even when it is valid, so a failed parse can still show
			// what the user typed.
			return new ColumnExpression(expr.IsValid ? expr.AsAxisExpression() : null, expr.IsValid, expr.ErrorMessage, expr.ErrorDisplayMessage, expr.InputString);
		}

		/// <summary>
		/// Creates new instances of ColumnExpression based on the expression provided.
		/// </summary>
		/// <param name="expression">Expression to translate</param>
		/// <param name="dataManager">The datamanager that the expression should be created from</param>
		/// <returns>A column expressions object</returns>
		[ApiVersion("3.2.0")]
		public static IList<ColumnExpression> CreateFromPlotExpression(string expression, DataManager dataManager)
		{
			Robustness.ValidateArgumentNotNull("dataManager", dataManager);

			var result = new List<ColumnExpression>();
			PlotExpressionParsed plotExpr = ExpressionParser.ParsePlotExpression(expression, dataManager);

			if (!plotExpr.IsValid)
			{
				// A plot expression that fails to parse yields an empty list, with no error
				// information.
				return new List<ColumnExpression>();
			}

			foreach (var axisExpression in plotExpr.AxisExpressions)
			{
				// Each axis becomes its own valid expression with printed text, so a plot string
				// with several axes gives several results.
				result.Add(new ColumnExpression(axisExpression, true, null, null, axisExpression.PrettyPrint()));
			}

			return result;
		}

		/// <summary>
		/// Creates a copy of this ColumnExpression.
		/// </summary>
		/// <returns>A copy of this ColumnExpression.</returns>
		[ApiVersion("2.0")]
		public ColumnExpression Clone()
		{
			// A shallow copy that shares the parsed expression. This is safe only because rename
			// and qualify replace the field instead of changing it.
			return new ColumnExpression(this.expression, this.isValid, this.errorMessage, this.errorDisplayMessage, this.inputExpression);
		}

		/// <summary>
		/// Returns <code>true</code> if the expression is valid.
		/// </summary>
		/// <seealso cref="ErrorMessage"/>
		public bool IsValid
		{
			[ApiVersion("2.0")]
			get { return this.isValid; }
		}

		/// <summary>
		/// Returns the error message if the expression is not valid (returns <code>false</code>), or
		/// <code>null</code> if it is valid (returns <code>true</code>).
		/// </summary>
		/// <seealso cref="IsValid"/>
		public string ErrorMessage
		{
			[ApiVersion("2.0")]
			get { return this.errorMessage; }
		}

		/// <summary>
		/// Returns the display error message if the expression is not valid (returns <code>false</code>), or
		/// <code>null</code> if it is valid (returns <code>true</code>).
		/// </summary>
		/// <seealso cref="IsValid"/>
		public string ErrorDisplayMessage
		{
			[ApiVersion("2.0")]
			get { return this.errorDisplayMessage; }
		}

		/// <summary>
		/// Returns the error expression if the expression has errors.
		/// </summary>
		public string ErrorExpression
		{
			[ApiVersion("2.0")]
			get
			{
				return this.IsValid ? null : this.inputExpression;
			}
		}

		/// <summary>
		/// Returns a collection containing all columns referenced in this expression.
		/// </summary>
		[ApiVersion("2.0")]
		public ICollection<string> ColumnNames
		{
			[ApiVersion("2.0")]
			get
			{
				if (this.IsValid)
				{
					// Only bare column names are returned, so the same name from two tables
					// appears once.
					return new Set<string>(expression.ColumnNamesQualified.Select(column => column.Name));
				}

				return new Set<string>();
			}
		}

		/// <summary>
		/// Returns a collection containing all hierarchies used in the expression.
		/// </summary>
		[ApiVersion("2.0")]
		public ICollection<string> HierarchyNames
		{
			[ApiVersion("2.0")]
			get
			{
				if (this.IsValid)
				{
					return new Set<string>(expression.DataTableAndAxisHierarchyNames.Select(hierarchy => hierarchy.Name));
				}

				return new Set<string>();
			}
		}

		/// <summary>
		/// Returns the alias, if any, used in this expression.
		/// </summary>
		[ApiVersion("2.0")]
		public string Alias
		{
			[ApiVersion("2.0")]
			get
			{
				if (!IsValid)
				{
					return null;
				}

				return this.expression.Alias;
			}
		}

		/// <summary>
		/// Returns a pretty printed version of the expression. Not including any axis scaling expressions.
		/// </summary>
		/// <remarks>For internal and back-storage purposes. Not for human reading. Use toString instead for human reading.</remarks>
		[ApiVersion("2.0")]
		public string Expression
		{
			[ApiVersion("2.0")]
			get
			{
				if (this.IsValid)
				{
					// Such an expression has no part before the post-aggregation, so its printable
					// form is empty.
					if (this.expression.HasPostAggregateExpressionWithoutInitialExpression)
					{
						return string.Empty;
					}

					return expression.WithoutPostAggregations().WithoutAlias().PrettyPrint();
				}

				return this.inputExpression;
			}
		}

		/// <summary>
		/// Returns all method names (e.g., <code>Avg</code> or <code>Sum</code>) used in this expression.
		/// </summary>
		/// <returns>Method names</returns>
		[ApiVersion("2.0")]
		public ICollection<string> MethodNames
		{
			[ApiVersion("2.0")]
			get
			{
				if (!IsValid)
				{
					return new Set<string>();
				}

				return new Set<string>(this.expression.MethodNames);
			}
		}

		/// <summary>
		/// Determines whether this column expression can be type checked for the table. This is a very quick way of doing the actual check that does not provide the
		/// same level of details on why it failed.
		/// </summary>
		/// <remarks>Enable DETAIL logging for the expressions namespace for more details on why a check fails.</remarks>
		/// <param name="table">The table for which to typecheck</param>
		/// <returns>True if type checks, false otherwise</returns>
		[ApiVersion("2.0")]
		public bool Validate(DataTable table)
		{
			Robustness.ValidateArgumentNotNull("table", table);

			if (!this.IsValid)
			{
				return false;
			}

			try
			{
				// Over expressions are type-checked here. The two exception types caught are the
				// failures this method turns into false; any other exception propagates.
				this.TypeCheck(table, true);
				return true;
			}
			catch (ExpressionTypeException)
			{
				return false;
			}
			catch (InvalidOperationException)
			{
				return false;
			}
		}

		/// <summary>
		/// Renames a column in the column expression. This method is for internal use only and should not be called directly by user code.
		/// </summary>
		/// <param name="oldName">Old column name</param>
		/// <param name="newName">New column name</param>
		[ApiVersion("2.0")]
		public void RenameColumn(string oldName, string newName)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("oldName", oldName);
			Robustness.ValidateArgumentNotNullOrEmptyString("newName", newName);

			// Names are built with a null table, so a match is by column name whatever the table.
			// The method runs without an IsValid check.
			this.expression = this.expression.RenameColumn(new QualifiedName(oldName, null), new QualifiedName(newName, null));
			this.inputExpression = this.expression.PrettyPrint();
		}

		/// <summary>
		/// Renames a hierarchy in the column expression. This method is for internal use only and should not be called directly by user code.
		/// </summary>
		/// <param name="oldName">Old hierarchy name</param>
		/// <param name="newName">New hierarchy name</param>
		[ApiVersion("2.0")]
		public void RenameHierarchy(string oldName, string newName)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("oldName", oldName);
			Robustness.ValidateArgumentNotNullOrEmptyString("newName", newName);

			this.expression = this.expression.RenameHierarchy(oldName, newName);
			this.inputExpression = this.expression.PrettyPrint();
		}

		/// <summary>
		/// This method is for internal use only and should not be called directly by user code.
		/// </summary>
		/// <param name="table"></param>
		/// <returns>True if the expression contains an aggregation method.</returns>
		[ApiVersion("2.0")]
		public bool ContainsAggregationMethod(DataTable table)
		{
			if (!IsValid)
			{
				return false;
			}

			// A bare column can never aggregate, so type checking is skipped.
			if (this.expression.IsSimpleColumn)
			{
				return false;
			}

			if (this.expression.HasOverMethod)
			{
				return true;
			}

			// Over expressions are not type-checked here because HasOverMethod has already
			// answered that case.
			return TypeCheck(table, false).ContainsAggregationMethod();
		}

		private AxisExpressionTypeChecked TypeCheck(DataTable table, bool typecheckOverExpressions)
		{
			var typeCheckContext = new QualifiedTypeCheckContext(table, null);

			// Qualification always uses the table that was passed in, even when a referenced table
			// found below later replaces it.
			AxisExpressionParsed qualifiedColumnExpression = expression.QualifyNames(table.Name);

			var manager = table.Context.GetService<DataManager>();

			DataTable foundTable = null;
			// Every table the expression names and the data manager knows is added to the context;
			// the first one found becomes the table to type-check against.
			foreach (string tableName in this.expression.TableNames)
			{
				if (manager.Tables.TryGetValue(tableName, out DataTable foundDataTable))
				{
					if (!typeCheckContext.ContainsTable(foundDataTable.Name))
					{
						typeCheckContext.Add(foundDataTable);
					}

					if (foundTable == null)
					{
						foundTable = foundDataTable;
					}
				}
			}

			if (foundTable != null)
			{
				table = foundTable;
			}

			var settings = new Settings(typecheckOverExpressions, true, true, false);
			PlotExpressionTypeChecked axisPlotTypeChecked = qualifiedColumnExpression
				.AsPlotExpressionWithoutPreprocessor()
				.CreateTypecheckedExpression(typeCheckContext, table.Name, settings);
			// A plot built from one axis expression gives exactly one typed axis, so index 0 is
			// the only entry.
			return axisPlotTypeChecked.AxisExpressions[0];
		}

		/// <summary>
		/// This method is for internal use only and should not be called directly by user code.
		/// </summary>
		/// <param name="table"></param>
		/// <returns>The data type of this expression.</returns>
		[ApiVersion("2.0")]
		public DataType GetExpressionReturnType(DataTable table)
		{
			if (!IsValid)
			{
				throw new ExpressionTypeException(this.ErrorMessage);
			}

			return TypeCheck(table, false).DataType;
		}

		/// <summary>
		/// Prints the expression in a formatted string.
		/// </summary>
		/// <returns>The expression in a string.</returns>
		[ApiVersion("2.0")]
		public override string ToString()
		{
			if (!this.IsValid)
			{
				return this.inputExpression;
			}

			return this.expression.PrettyPrint();
		}
	}
}
