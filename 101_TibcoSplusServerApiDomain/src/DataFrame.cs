using System;
using System.Xml.Serialization;

namespace Tibco.SplusServer.Api.Domain
{
	public class DataFrame : AbstractRectangularDataStructure
	{
		private string _name;

		public DataFrame()
		{
		}

		public DataFrame(String[] rowNames, String[] colNames, params Array[] columnObjects)
			: this(null, rowNames, colNames, columnObjects)
		{
		}

		public DataFrame(String name, String[] rowNames, String[] colNames, params Array[] columnObjects)
		{
			_name = name;
			ConstructColumns(columnObjects, colNames);
			// The row count comes from the first column's length and the column count from the array count.
			AddDimAttribute(columnObjects.Length == 0 ? 0 : columnObjects[0].Length, columnObjects.Length);
			AddDimnamesAttribute(rowNames, colNames);

			if (rowNames != null)
			{
				RowNames = new RowNames(rowNames);
			}
		}

		[XmlAttribute("name")]
		public override string Name
		{
			get
			{
				return _name;
			}

			set
			{
				_name = value;
			}
		}

		protected void ConstructColumns(Array[] columnObjects, String[] colNames)
		{
			int columnSize = 0;
			for (int i = 0; i < columnObjects.Length; ++i)
			{
				// Unnamed columns are named by their index as text, e.g. "0", "1". A short
				// colNames array throws IndexOutOfRangeException.
				var column = new Column(columnObjects[i], colNames == null ? ("" + i) : colNames[i]);

				// A zero-length first column leaves columnSize at 0, so the next column sets the
				// length instead.
				if (columnSize == 0)
				{
					//First time through - initialise the column size				
					columnSize = column.Length;
				}
				else if (column.Length != columnSize)
				{
					//If every column in not the same length then throw an error - these columns are bogus!
					throw new ArgumentException("Column lengths are different!");
				}

				Columns.Add(column);
			}
		}
	}
}
