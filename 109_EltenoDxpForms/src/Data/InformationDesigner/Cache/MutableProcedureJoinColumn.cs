/*
 * Represents one side of a procedure join as a column that is either a cached data source column
 * or a mutable procedure result column, behind one abstract type with a Create overload for each.
 * Each variant forwards name, path, type and Build to the wrapped column. Each also re-raises the
 * wrapped column's events with itself as sender, so subscribers deal only with the join column.
 * Dispose detaches those handlers before releasing the wrapped object.
 */
using System;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.InformationDesigner.Cache
{
	[DoNotUseOutsideAssembly]
	internal abstract class MutableProcedureJoinColumn : IDisposable
	{
		public static MutableProcedureJoinColumn Create(CachedDataSourceColumn dataSourceColumn)
		{
			return new MutableDataSourceJoinColumn(dataSourceColumn);
		}

		public static MutableProcedureJoinColumn Create(MutableProcedureResultColumn resultColumn)
		{
			return new MutableResultJoinColumn(resultColumn);
		}

		/// <summary>
		/// Only the result-column variant raises DataTypeChanged; the data source variant forwards
		/// PathChanged and Refreshed only.
		/// </summary>
		public event EventHandler DataTypeChanged;
		public event EventHandler PathChanged;
		public event EventHandler Refreshed;

		public abstract string SourceName { get; }
		public abstract ExternalDataType DataType { get; }
		public abstract string Path { get; }
		public abstract DataSourceIColumn Build();

		/// <summary>
		/// Contains and TryGetResultColumn let callers tell the two variants apart without casting.
		/// </summary>
		public abstract bool Contains(CachedDataSourceColumn column);
		public abstract bool TryGetResultColumn(out MutableProcedureResultColumn resultColumn);

		public void Dispose()
		{
			DisposeCore();
		}

		protected abstract void DisposeCore();

		private sealed class MutableDataSourceJoinColumn : MutableProcedureJoinColumn
		{
			private readonly CachedItemReference<CachedDataSourceColumn> dataSourceColumn;

			public MutableDataSourceJoinColumn(CachedDataSourceColumn dataSourceColumn)
			{
				// The column is held through a CachedItemReference, and Column reads its current
				// value on each access.
				this.dataSourceColumn = new CachedItemReference<CachedDataSourceColumn>(dataSourceColumn);
				Column.PathChanged += MutableDataSourceJoinColumn_PathChanged;
				Column.Refreshed += Column_Refreshed;
			}

			public override ExternalDataType DataType
			{
				get { return Column.DataType; }
			}

			public override string SourceName
			{
				get { return Column.Name; }
			}

			public override string Path
			{
				get { return Column.Path; }
			}


			private CachedDataSourceColumn Column
			{
				get { return dataSourceColumn.Value; }
			}

			public override DataSourceIColumn Build()
			{
				return Column.Build();
			}

			public override bool TryGetResultColumn(out MutableProcedureResultColumn resultColumn)
			{
				resultColumn = null;
				return false;
			}

			public override bool Contains(CachedDataSourceColumn column)
			{
				// Reference equality is used, so a different instance with the same path does not
				// count.
				return ReferenceEquals(Column, column);
			}

			protected override void DisposeCore()
			{
				// Handlers are detached before the reference is disposed, because Column reads
				// through that reference.
				Column.PathChanged -= MutableDataSourceJoinColumn_PathChanged;
				Column.Refreshed -= Column_Refreshed;
				((IDisposable)dataSourceColumn).Dispose();
			}

			private void Column_Refreshed(object sender, EventArgs e)
			{
				if (Refreshed != null)
				{
					Refreshed(this, EventArgs.Empty);
				}
			}

			private void MutableDataSourceJoinColumn_PathChanged(object sender, EventArgs e)
			{
				if (PathChanged != null)
				{
					PathChanged(this, EventArgs.Empty);
				}
			}
		}

		private sealed class MutableResultJoinColumn : MutableProcedureJoinColumn
		{
			private readonly MutableProcedureResultColumn resultColumn;

			public MutableResultJoinColumn(MutableProcedureResultColumn resultColumn)
			{
				this.resultColumn = resultColumn;
				this.resultColumn.PathChanged += ResultColumn_PathChanged;
				this.resultColumn.Refreshed += ResultColumn_Refreshed;
				this.resultColumn.DataTypeChanged += ResultColumn_DataTypeChanged;
			}

			public override ExternalDataType DataType
			{
				// The result column stores a ColumnElementDataType, so it is converted to the
				// ExternalDataType this type exposes.
				get { return DataTypes.ConvertToDataSourceDataType(resultColumn.DataType); }
			}

			public override string SourceName
			{
				get { return resultColumn.SourceName; }
			}

			public override string Path
			{
				get { return resultColumn.Path; }
			}

			public override DataSourceIColumn Build()
			{
				// Builds from the underlying cached procedure column, not from the result column's
				// own Build, which returns a ProcedureResultColumn.
				return resultColumn.CachedDataSourceProcedureColumn.Build();
			}

			public override bool Contains(CachedDataSourceColumn column)
			{
				return false;
			}

			public override bool TryGetResultColumn(out MutableProcedureResultColumn resultColumn)
			{
				resultColumn = this.resultColumn;
				return true;
			}

			/// <summary>
			/// Disposing this join column also disposes the result column passed to Create, so that
			/// column must not be used afterwards.
			/// </summary>
			protected override void DisposeCore()
			{
				resultColumn.Refreshed -= ResultColumn_Refreshed;
				resultColumn.PathChanged -= ResultColumn_PathChanged;
				resultColumn.DataTypeChanged -= ResultColumn_DataTypeChanged;
				((IDisposable)resultColumn).Dispose();
			}

			private void ResultColumn_PathChanged(object sender, EventArgs e)
			{
				if (PathChanged != null)
				{
					PathChanged(this, EventArgs.Empty);
				}
			}

			private void ResultColumn_Refreshed(object sender, EventArgs e)
			{
				if (Refreshed != null)
				{
					Refreshed(this, EventArgs.Empty);
				}
			}

			private void ResultColumn_DataTypeChanged(object sender, EventArgs e)
			{
				if (DataTypeChanged != null)
				{
					DataTypeChanged(this, EventArgs.Empty);
				}
			}
		}
	}
}
