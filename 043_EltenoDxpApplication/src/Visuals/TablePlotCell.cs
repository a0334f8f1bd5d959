using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// A value cell of a table plot: the value of one table column in one row of the plot view,
	/// with the row it stands for in the data table and whether that row is marked.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class TablePlotCell
	{
		private readonly DataValue value;

		internal TablePlotCell(int rowIndex, int colIndex, TableColumn column, int baseDataRowIndex, bool marked, DataValue value)
		{
			this.RowIndex = rowIndex;
			this.ColIndex = colIndex;
			this.TablePlotColumn = column;
			this.BaseDataRowIndex = baseDataRowIndex;
			this.Marked = marked;
			this.value = value;
			this.BackgroundColor = ColorInfo.Transparent;
		}

		/// <summary>
		/// Gets the layout row of the cell; row 0 is the header row, so the first value row is 1.
		/// </summary>
		public int RowIndex { get; private set; }

		/// <summary>
		/// Gets the column of the cell.
		/// </summary>
		public int ColIndex { get; private set; }

		/// <summary>
		/// Gets the table column the cell belongs to.
		/// </summary>
		public TableColumn TablePlotColumn { get; private set; }

		/// <summary>
		/// Gets the row of the data table the cell shows, or -1 when it is not known.
		/// </summary>
		public int BaseDataRowIndex { get; private set; }

		/// <summary>
		/// Gets whether the row of the cell is marked.
		/// </summary>
		public bool Marked { get; private set; }

		/// <summary>
		/// Gets the data type of the column.
		/// </summary>
		public DataType DataType
		{
			get { return TablePlotColumn.DataType; }
		}

		/// <summary>
		/// Gets the renderer settings of the column.
		/// </summary>
		public ValueRendererSettings RendererSettings
		{
			get { return TablePlotColumn.ValueRendererSettings; }
		}

		/// <summary>
		/// Gets the properties of the column that renderers read along with the value.
		/// </summary>
		public DataValueProperties DataValueProperties
		{
			get
			{
				var properties = TablePlotColumn.Properties;
				return properties == null ? null : new DataValueProperties(properties);
			}
		}

		/// <summary>
		/// Gets the formatter of the column: its own, or that of its data type.
		/// </summary>
		public IDataFormatter Formatter
		{
			get
			{
				var properties = TablePlotColumn.Properties;
				return (properties == null ? null : properties.Formatter) ?? DataType.Formatter;
			}
		}

		/// <summary>
		/// Gets the background color set for the cell; transparent when none is.
		/// </summary>
		public ColorInfo BackgroundColor { get; internal set; }

		/// <summary>
		/// Gets the text color set for the cell, or null when none is.
		/// </summary>
		public ColorInfo? TextColor { get; internal set; }

		/// <summary>
		/// Gets the value of the cell.
		/// </summary>
		public virtual DataValue GetDataValue()
		{
			return value;
		}

		/// <summary>
		/// Gets the value formatted by the column's formatter; empty for a missing value and the
		/// formatter's invalid text for an error.
		/// </summary>
		public string GetFormattedValue()
		{
			DataValue dataValue = GetDataValue();
			if (dataValue == null || dataValue.IsNullValue)
			{
				return string.Empty;
			}

			IDataFormatter formatter = Formatter;
			if (dataValue.HasValidValue)
			{
				return formatter.Format(dataValue.ValidValue);
			}

			return formatter.FormatInvalid(dataValue.IsError ? dataValue.ErrorValue.ToString() : null);
		}
	}
}
