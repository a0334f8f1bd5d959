using Elteno.Dxp.Data;

namespace Elteno.Dxp.Application.Tools {
	using Elteno.Dxp.Internal;

	/// <summary>
	/// Context for a tool that copies the value of a table cell: the value, its data type and the
	/// content type of its column.
	/// </summary>
	[ToolContext]
	public sealed class CopyCellValueContext {
		private readonly DataValue dataValue;
		private readonly DataType dataType;
		private readonly string contentType;

		/// <summary>
		/// Initializes a new instance of the <see cref="CopyCellValueContext"/> class.
		/// </summary>
		/// <param name="dataValue">The value of the cell; may be null.</param>
		/// <param name="dataType">The data type of the cell's column.</param>
		/// <param name="contentType">The content type of the cell's column, such as "text/plain".</param>
		internal CopyCellValueContext(DataValue dataValue, DataType dataType, string contentType) {
			this.dataValue = dataValue;
			this.dataType = dataType;
			this.contentType = contentType;
		}

		/// <summary>
		/// Gets the value of the cell.
		/// </summary>
		public DataValue DataValue {
			get { return dataValue; }
		}

		/// <summary>
		/// Gets the data type of the cell's column.
		/// </summary>
		public DataType DataType {
			get { return dataType; }
		}

		/// <summary>
		/// Gets the content type of the cell's column.
		/// </summary>
		public string ContentType {
			get { return contentType; }
		}
	}
}
