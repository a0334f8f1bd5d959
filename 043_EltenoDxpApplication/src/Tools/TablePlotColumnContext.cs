using Elteno.Dxp.Application.Visuals;

namespace Elteno.Dxp.Application.Tools {
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;

	/// <summary>
	/// Context for a tool that is run on a column of a table plot.
	/// </summary>
	[ApiVersion("2.2.0")]
	[ToolContext]
	public sealed class TablePlotColumnContext {
		private readonly DocumentNodeHandle<TablePlot> tablePlot;
		private readonly TableColumn tableColumn;

		/// <summary>
		/// Initializes a new instance of the <see cref="TablePlotColumnContext"/> class.
		/// </summary>
		/// <param name="plot">The table plot containing the column.</param>
		/// <param name="tableColumn">The table plot column.</param>
		internal TablePlotColumnContext(TablePlot plot, TableColumn tableColumn) {
			// Both arguments must not be null.
			Robustness.ValidateArgumentNotNull("plot", plot);
			Robustness.ValidateArgumentNotNull("tableColumn", tableColumn);

			this.tablePlot = new DocumentNodeHandle<TablePlot>(plot);
			this.tableColumn = tableColumn;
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
	}
}
