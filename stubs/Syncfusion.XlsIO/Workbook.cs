// A stand-in for Syncfusion.XlsIO's IWorkbook, IWorksheets and IWorksheet, written from their callers
// (Elteno.Dxp.Data's Excel import and export). A worksheet keeps its cells in memory; SaveAs writes
// the workbook as .xlsx through DocumentFormat.OpenXml.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Syncfusion.XlsIO.Implementation;

namespace Syncfusion.XlsIO
{
	/// <summary>A workbook: its worksheets, saving and closing.</summary>
	public interface IWorkbook
	{
		IWorksheets Worksheets { get; }
		void SaveAs(Stream stream);
		void Close();
	}

	/// <summary>The worksheets of a workbook, by position (0-based) or by name.</summary>
	public interface IWorksheets : IEnumerable
	{
		IWorksheet this[int index] { get; }
		/// <summary>The sheet of that name, or null when there is none.</summary>
		IWorksheet this[string name] { get; }
	}

	/// <summary>A worksheet; rows and columns are 1-based.</summary>
	public interface IWorksheet
	{
		string Name { get; }
		/// <summary>The cell at that row and column.</summary>
		IRange this[int row, int column] { get; }
		/// <summary>Gives cells and areas by their row and column numbers.</summary>
		IRange Range { get; }
		/// <summary>The smallest area that holds every cell with a value.</summary>
		IRange UsedRange { get; }
	}

	sealed class WorkbookImpl : IWorkbook, IWorksheets
	{
		readonly List<WorksheetImpl> sheets = new List<WorksheetImpl>();

		internal WorkbookImpl(ApplicationImpl application, ExcelVersion version)
		{
			this.Application = application;
			this.Version = version;
		}

		internal ApplicationImpl Application { get; }
		internal ExcelVersion Version { get; }
		internal IList<WorksheetImpl> Sheets => this.sheets;

		public IWorksheets Worksheets => this;

		public IWorksheet this[int index] => this.sheets[index];

		public IWorksheet this[string name] => this.sheets.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));

		internal WorksheetImpl AddSheet(string name)
		{
			var sheet = new WorksheetImpl(name);
			this.sheets.Add(sheet);
			return sheet;
		}

		public void SaveAs(Stream stream)
		{
			if (this.Version != ExcelVersion.Excel2007)
			{
				throw new NotSupportedException("This stand-in for Syncfusion.XlsIO writes only the Excel 2007 (.xlsx) format.");
			}
			XlsxWriter.Write(stream, this);
		}

		public void Close()
		{
			this.sheets.Clear();
		}

		public IEnumerator GetEnumerator() => this.sheets.GetEnumerator();
	}

	sealed class WorksheetImpl : IWorksheet
	{
		internal readonly Dictionary<long, CellData> Cells = new Dictionary<long, CellData>();

		internal WorksheetImpl(string name)
		{
			this.Name = name;
		}

		public string Name { get; }

		public IRange this[int row, int column] => new RangeImpl(this, row, column, row, column);

		public IRange Range => new RangeImpl(this, 1, 1, 1, 1);

		public IRange UsedRange
		{
			get
			{
				var used = this.Cells.Where(c => !c.Value.IsEmpty).Select(c => c.Key).ToList();
				if (used.Count == 0)
				{
					return new RangeImpl(this, 1, 1, 1, 1);
				}
				int firstRow = used.Min(k => Row(k)), lastRow = used.Max(k => Row(k));
				int firstColumn = used.Min(k => Column(k)), lastColumn = used.Max(k => Column(k));
				return new RangeImpl(this, firstRow, firstColumn, lastRow, lastColumn);
			}
		}

		internal static long Key(int row, int column) => ((long)row << 20) | (uint)column;
		internal static int Row(long key) => (int)(key >> 20);
		internal static int Column(long key) => (int)(key & 0xFFFFF);

		internal CellData Get(int row, int column)
		{
			this.Cells.TryGetValue(Key(row, column), out var cell);
			return cell;
		}

		internal CellData GetOrAdd(int row, int column)
		{
			long key = Key(row, column);
			if (!this.Cells.TryGetValue(key, out var cell))
			{
				cell = new CellData();
				this.Cells.Add(key, cell);
			}
			return cell;
		}
	}

	/// <summary>One cell's content: a value (string, double, bool or DateTime), or an error, or a formula with its cached result.</summary>
	sealed class CellData
	{
		public object Value;
		public string Error;
		public string Formula;
		public string NumberFormat;

		public bool IsEmpty => this.Value == null && this.Error == null && this.Formula == null;
	}
}
