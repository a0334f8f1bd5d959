/*
 * Rectangular S-PLUS structure built from a flat array that is laid out column by column. The
 * constructor checks the element count and records the element type name. It then splits the items
 * into columns of rowCount items each and adds the .Dim attribute, the dimnames and the row names.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Tibco.SplusServer.Api.Domain
{
	public class Matrix : AbstractRectangularDataStructure
	{
		public Matrix()
		{
		}

		public Matrix(Array items, int rowCount, int colCount, String[] rowNames, String[] colNames)
		{
			// For example, 6 items with 2 rows and 3 columns pass this check, while 5 items throw.
			if (colCount * rowCount != items.Length)
			{
				throw new ArgumentException("Invalid matrix - number of elements is not equal that rows*columns.");
			}

			// Type must be set before createColumns runs, because ConstructNewColumn parses it
			// back into a DataType.
			Type = DataTypeConversion.DetermineDataTypeFromSystemType(items.GetType()).ToString();
			createColumns(items, rowCount, colNames);

			Attrs = new List<Attr>();
			Attrs.Add(new Attr(".Dim", new Vector(rowCount, colCount)));
			AddDimnamesAttribute(rowNames, colNames);
			if (rowNames != null)
			{
				RowNames = new RowNames(rowNames);
			}
		}

		private void createColumns(Array items, int rowCount, string[] colNames)
		{
			Columns = new List<Column>();
			Column column = null;
			var colIndex = 0;
			for (var i = 0; i < items.Length; i++)
			{
				// A new column starts every rowCount items: with rowCount 2, indexes 0, 2 and 4
				// open columns 0, 1 and 2.
				if (i % rowCount == 0)
				{
					column = ConstructNewColumn(rowCount, (colNames != null && colNames[colIndex] != null) ? colNames[colIndex] : null);
					colIndex++;
				}
				// Every element is stored as its ToString text, whatever its original type.
				column.Items.Add(new Item(items.GetValue(i).ToString()));
			}
		}

		private Column ConstructNewColumn(int rowCount, string name)
		{
			var column = new Column();
			column.Type = (DataType)Enum.Parse(typeof(DataType), Type);
			column.Length = rowCount;
			column.Name = name;
			Columns.Add(column);
			return column;
		}

		[XmlAttribute("type")]
		public string Type
		{
			get;
			set;
		}
	}
}
