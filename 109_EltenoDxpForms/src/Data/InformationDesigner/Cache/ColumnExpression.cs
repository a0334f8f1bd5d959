/*
 * Keeps a source column expression together with the cached columns it uses, where %1, %2 and so
 * on stand for the columns in order. When the column set changes, an empty expression is seeded
 * with %1 and the expression is cleared once no columns remain. Build turns the pair back into a
 * SourceColumnExpression.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Data.InformationDesigner.Cache
{
	/// <summary>
	/// A column expression for the Information Designer cache.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ColumnExpression : IDisposable
	{
		private readonly CachedItemCollection<CachedDataSourceColumn> columns;
		private string expression;

		internal ColumnExpression(InformationModelCache cache, SourceColumnExpression element)
		{
			expression = element.Expression;
			cache.GetCachedItems(element.SourceColumns, out columns);

			columns.ItemsChanged += ColumnsItemsChanged;
		}

		internal ColumnExpression(IEnumerable<CachedDataSourceColumn> initialColumns)
		{
			// Starts as "%1", the prefix plus 1, so a new expression refers to the first column.
			expression = ExpressionUtilities.ServerColumnAliasPrefix +1;
			columns = new CachedItemCollection<CachedDataSourceColumn>(initialColumns);

			columns.ItemsChanged += ColumnsItemsChanged;
		}

		internal ColumnExpression()
		{
			expression = string.Empty;
			columns = new CachedItemCollection<CachedDataSourceColumn>();

			columns.ItemsChanged += ColumnsItemsChanged;
		}

		public event EventHandler ExpressionChanged;

		public string Expression
		{
			get
			{
				return expression;
			}
			set
			{
				if (expression != value)
				{
					expression = value;

					if (ExpressionChanged != null) ExpressionChanged(this, new EventArgs());
				}
			}
		}

		public CachedItemCollection<CachedDataSourceColumn> Columns
		{
			get
			{
				return columns;
			}
		}

		public SourceColumnExpression Build()
		{
			return new SourceColumnExpression(expression, CachedDataSourceItem<DataSourceColumn>.GetItems<CachedDataSourceColumn, DataSourceColumn>(columns));
		}

		public void Dispose()
		{
			columns.ItemsChanged -= ColumnsItemsChanged;
			((IDisposable)columns).Dispose();
		}

		internal void Reinitiate(InformationModelCache cache, SourceColumnExpression element)
		{
			columns.SuppressEvents();
			// Columns are swapped with events suppressed and the expression is then assigned to
			// the field, which raises no ExpressionChanged, so loading is not reported as an edit.
			columns.Replace(cache.GetCachedItems<CachedDataSourceColumn, DataSourceColumn>(element.SourceColumns));
			columns.ResumeEvents();

			expression = element.Expression;
		}

		private void ColumnsItemsChanged(object sender, EventArgs e)
		{
			// Example: adding a first column to an empty expression sets it to "%1" and removing
			// the last column empties it; both go through the setter, so ExpressionChanged fires.
			// A non-empty expression with columns is left alone.
			if (string.IsNullOrEmpty(Expression) && Columns.Count > 0)
			{
				Expression = ExpressionUtilities.ServerColumnAliasPrefix + 1;
			}
			else if (Columns.Count == 0)
			{
				Expression = string.Empty;
			}
		}
	}
}
