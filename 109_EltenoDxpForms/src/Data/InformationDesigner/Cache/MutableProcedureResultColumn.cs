/*
 * Wraps a procedure result column so that its display name and data type can be edited locally,
 * while source name, icon and path stay tied to a cached data source procedure column. Setters
 * raise change events only when the value actually changes. Events of the cached column are
 * re-raised with this object as sender. Build turns the edited values, plus the original
 * description, back into a ProcedureResultColumn.
 */
using System;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.InformationDesigner.Cache
{
	[DoNotUseOutsideAssembly]
	internal sealed class MutableProcedureResultColumn : IDisposable, IPivotableColumn
	{
		private readonly string description;
		private readonly CachedItemReference<CachedDataSourceProcedureColumn> column;

		private string displayName;
		private ColumnElementDataType dataType;

		public MutableProcedureResultColumn(ProcedureResultColumn procedureResultColumn, DataSourceProcedure dataSourceProcedure, InformationModelCache cache)
			: this(procedureResultColumn, GetColumn(cache, procedureResultColumn, dataSourceProcedure))
		{
		}

		public MutableProcedureResultColumn(ProcedureResultColumn procedureResultColumn, CachedDataSourceProcedureColumn cachedDataSourceProcedureColumn)
		{
			column = new CachedItemReference<CachedDataSourceProcedureColumn>(cachedDataSourceProcedureColumn);
			displayName = procedureResultColumn.Name;
			dataType = procedureResultColumn.DataType;
			description = procedureResultColumn.Description;
			column.Value.PathChanged += Column_PathChanged;
			// Both subscriptions go to the same cached column, read once through column.Value and
			// once through the property.
			CachedDataSourceProcedureColumn.Refreshed += CachedDataSourceProcedureColumn_Refreshed;
		}

		public event EventHandler DataTypeChanged;
		public event EventHandler Refreshed;
		public event EventHandler DisplayNameChanged;
		public event EventHandler PathChanged;

		public string DisplayName
		{
			get { return displayName; }
			set
			{
				if (displayName != value)
				{
					displayName = value;
					if (DisplayNameChanged != null)
					{
						DisplayNameChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public ColumnElementDataType DataType
		{
			get { return dataType; }
			set
			{
				if (dataType != value)
				{
					dataType = value;
					if (DataTypeChanged != null)
					{
						DataTypeChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public string SourceName
		{
			get { return CachedDataSourceProcedureColumn.SourceName; }
		}

		public System.Drawing.Bitmap Icon
		{
			get { return CachedDataSourceProcedureColumn.Icon; }
		}

		public string Path
		{
			get { return CachedDataSourceProcedureColumn.Path; }
		}

		/// <summary>
		/// The pivot id is the display name, so renaming the column changes its id; the pivot name
		/// gives the source name instead.
		/// </summary>
		string IPivotableColumn.Id { get { return DisplayName; } }

		System.Drawing.Bitmap IPivotableColumn.Icon { get { return Icon; } }

		ColumnElementDataType IPivotableColumn.DataType { get { return DataType; } }

		string IPivotableColumn.Name { get { return SourceName; } }

		internal CachedDataSourceProcedureColumn CachedDataSourceProcedureColumn
		{
			get { return column.Value; }
		}

		public void Dispose()
		{
			// Handlers are detached before the reference is disposed, since the property reads
			// through that reference.
			CachedDataSourceProcedureColumn.Refreshed -= CachedDataSourceProcedureColumn_Refreshed;
			CachedDataSourceProcedureColumn.PathChanged -= Column_PathChanged;
			((IDisposable)column).Dispose();
		}

		public ProcedureResultColumn Build()
		{
			// The description is the one read at construction and cannot be edited here.
			return new ProcedureResultColumn(DisplayName, description, DataType, SourceName);
		}

		private static CachedDataSourceProcedureColumn GetColumn(InformationModelCache cache, ProcedureResultColumn procedureResultColumn, DataSourceProcedure dataSourceProcedure)
		{
			return cache.GetCachedItem<CachedDataSourceProcedureColumn, DataSourceProcedureColumn>(new DataSourceProcedureColumn(dataSourceProcedure,procedureResultColumn));
		}

		private void CachedDataSourceProcedureColumn_Refreshed(object sender, EventArgs e)
		{
			if (Refreshed != null)
			{
				Refreshed(this, EventArgs.Empty);
			}
		}
		
		private void Column_PathChanged(object sender, EventArgs e)
		{
			if (PathChanged != null)
			{
				PathChanged(this, EventArgs.Empty);
			}
		}
	}
}
