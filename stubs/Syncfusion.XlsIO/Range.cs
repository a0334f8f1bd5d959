// A stand-in for Syncfusion.XlsIO's IRange and RangeImpl, written from their callers (Excel2Helper
// reads single cells, ExcelDataWriter writes cells and sets number formats on areas). A range is a
// rectangle of a worksheet's cells, rows and columns 1-based.
using System;
using System.Globalization;
using Syncfusion.XlsIO;

namespace Syncfusion.XlsIO
{
	/// <summary>A cell or an area of cells.</summary>
	public interface IRange
	{
		/// <summary>The cell at that row and column of the worksheet.</summary>
		IRange this[int row, int column] { get; }
		/// <summary>The area from (row, column) to (lastRow, lastColumn) of the worksheet.</summary>
		IRange this[int row, int column, int lastRow, int lastColumn] { get; }
		string Text { get; set; }
		double Number { get; set; }
		bool Boolean { get; set; }
		DateTime DateTime { get; set; }
		string NumberFormat { get; set; }
		/// <summary>True when no cell of the range holds a value or formula.</summary>
		bool IsBlank { get; }
	}

}

namespace Syncfusion.XlsIO.Implementation
{
	/// <summary>The range class behind <see cref="IRange"/>; it tells what a cell holds.</summary>
	public class RangeImpl : IRange
	{
		readonly WorksheetImpl sheet;
		readonly int row, column, lastRow, lastColumn;

		internal RangeImpl(WorksheetImpl sheet, int row, int column, int lastRow, int lastColumn)
		{
			if (row < 1 || column < 1 || lastRow < row || lastColumn < column)
			{
				throw new ArgumentOutOfRangeException(nameof(row), "Rows and columns start at 1.");
			}
			this.sheet = sheet;
			this.row = row;
			this.column = column;
			this.lastRow = lastRow;
			this.lastColumn = lastColumn;
		}

		public IRange this[int row, int column] => new RangeImpl(this.sheet, row, column, row, column);

		public IRange this[int row, int column, int lastRow, int lastColumn] => new RangeImpl(this.sheet, row, column, lastRow, lastColumn);

		CellData Cell => this.sheet.Get(this.row, this.column);

		object PlainValue { get { var c = this.Cell; return c == null || c.Formula != null ? null : c.Value; } }

		object FormulaValue { get { var c = this.Cell; return c == null || c.Formula == null ? null : c.Value; } }

		void Set(object value)
		{
			var cell = this.sheet.GetOrAdd(this.row, this.column);
			cell.Value = value;
			cell.Error = null;
			cell.Formula = null;
		}

		public string Text
		{
			get
			{
				object value = this.Cell?.Value;
				switch (value)
				{
					case null: return this.Cell?.Error ?? string.Empty;
					case string s: return s;
					case bool b: return b ? "TRUE" : "FALSE";
					case double d: return d.ToString(CultureInfo.CurrentCulture);
					case DateTime dt: return dt.ToString(CultureInfo.CurrentCulture);
					default: return Convert.ToString(value, CultureInfo.CurrentCulture);
				}
			}
			set { this.Set(value); }
		}

		public double Number
		{
			get { return this.PlainValue is double d ? d : double.NaN; }
			set { this.Set(value); }
		}

		public bool Boolean
		{
			get { return this.PlainValue is bool b && b; }
			set { this.Set(value); }
		}

		public DateTime DateTime
		{
			get { return this.PlainValue is DateTime dt ? dt : DateTime.MinValue; }
			set
			{
				this.Set(value);
				var cell = this.sheet.GetOrAdd(this.row, this.column);
				if (cell.NumberFormat == null)
				{
					cell.NumberFormat = "m/d/yyyy h:mm";
				}
			}
		}

		public string NumberFormat
		{
			get { return this.Cell?.NumberFormat ?? "General"; }
			set
			{
				for (int r = this.row; r <= this.lastRow; r++)
				{
					for (int c = this.column; c <= this.lastColumn; c++)
					{
						this.sheet.GetOrAdd(r, c).NumberFormat = value;
					}
				}
			}
		}

		public bool IsBlank
		{
			get
			{
				foreach (var entry in this.sheet.Cells)
				{
					int r = WorksheetImpl.Row(entry.Key), c = WorksheetImpl.Column(entry.Key);
					if (r >= this.row && r <= this.lastRow && c >= this.column && c <= this.lastColumn && !entry.Value.IsEmpty)
					{
						return false;
					}
				}
				return true;
			}
		}

		/// <summary>True when the cell holds an error value (not a formula).</summary>
		public bool IsError { get { var c = this.Cell; return c != null && c.Formula == null && c.Error != null; } }

		/// <summary>The error text of the cell, like "#DIV/0!".</summary>
		public string Error => this.Cell?.Error;

		public bool IsBoolean => this.PlainValue is bool;

		public bool HasDateTime => this.PlainValue is DateTime;

		/// <summary>True when the cell holds a plain number (dates excluded).</summary>
		public bool TibHasNumber => this.PlainValue is double;

		public bool HasString => this.PlainValue is string;

		public bool HasFormula => this.Cell?.Formula != null;

		public bool HasFormulaErrorValue { get { var c = this.Cell; return c != null && c.Formula != null && c.Error != null; } }

		public string FormulaErrorValue => this.HasFormulaErrorValue ? this.Cell.Error : null;

		public bool HasFormulaBoolValue => this.FormulaValue is bool;

		public bool FormulaBoolValue => this.FormulaValue is bool b && b;

		public bool HasFormulaDateTime => this.FormulaValue is DateTime;

		public DateTime FormulaDateTime => this.FormulaValue is DateTime dt ? dt : DateTime.MinValue;

		public string FormulaStringValue => this.FormulaValue as string;

		public double FormulaNumberValue => this.FormulaValue is double d ? d : double.NaN;
	}
}
