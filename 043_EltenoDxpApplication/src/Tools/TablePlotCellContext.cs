using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;

namespace Elteno.Dxp.Application.Tools {
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;

	/// <summary>
	/// Context for a tool that is executed on a cell in a table plot.
	/// </summary>
	[ApiVersion("2.2.0")]
	[ToolContext]
	public sealed class TablePlotCellContext {
		/// <summary>
		/// The plot is held through a document node handle, while the column and the value are
		/// stored directly.
		/// </summary>
		private readonly DocumentNodeHandle<TablePlot> tablePlot;
		private readonly TableColumn tableColumn;
		private readonly DataValue dataValue;

		/// <summary>
		/// Initializes a new instance of the <see cref="TablePlotCellContext"/> class.
		/// </summary>
		/// <param name="plot">The table plot that the cell is in.</param>
		/// <param name="tableColumn">The table plot column that the cell value is in.</param>
		/// <param name="dataValue">The data value for the cell.</param>
		internal TablePlotCellContext(TablePlot plot, TableColumn tableColumn, DataValue dataValue) {
			// Plot and column must not be null. The data value is not checked and may be null.
			Robustness.ValidateArgumentNotNull("plot", plot);
			Robustness.ValidateArgumentNotNull("tableColumn", tableColumn);

			this.tablePlot = new DocumentNodeHandle<TablePlot>(plot);
			this.tableColumn = tableColumn;
			this.dataValue = dataValue;
		}

		/// <summary>
		/// Gets the <see cref="TablePlot"/> instance that the tool is executed on.
		/// </summary>
		public TablePlot TablePlot {
			[ApiVersion("2.2.0")]
			get { return tablePlot.Node; }
		}

		/// <summary>
		/// Gets the <see cref="TableColumn"/> instance that the tool is executed on.
		/// </summary>
		public TableColumn TableColumn {
			[ApiVersion("2.2.0")]
			get { return tableColumn; }
		}

		/// <summary>
		/// Gets the <see cref="DataValue"/> instance that the tool is executed on.
		/// </summary>
		public DataValue DataValue {
			[ApiVersion("2.2.0")]
			get { return dataValue; }
		}
	}
}
