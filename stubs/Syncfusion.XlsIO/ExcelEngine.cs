// A stand-in for Syncfusion.XlsIO's ExcelEngine, IApplication and IWorkbooks, written from their
// callers (Elteno.Dxp.Data's Excel import and export). Workbooks are read from and saved to .xlsx
// through DocumentFormat.OpenXml (see XlsxReader and XlsxWriter).
using System;
using System.IO;

namespace Syncfusion.XlsIO
{
	/// <summary>The entry point: owns one <see cref="IApplication"/>.</summary>
	public class ExcelEngine : IDisposable
	{
		readonly ApplicationImpl application = new ApplicationImpl();

		/// <summary>The application that creates and opens workbooks.</summary>
		public IApplication Excel => this.application;

		/// <summary>Releases the engine.</summary>
		public void Dispose()
		{
		}
	}

	/// <summary>Settings for new workbooks and the collection of workbooks.</summary>
	public interface IApplication
	{
		int SheetsInNewWorkbook { get; set; }
		string StandardFont { get; set; }
		double StandardFontSize { get; set; }
		double StandardWidth { get; set; }
		ExcelVersion DefaultVersion { get; set; }
		IWorkbooks Workbooks { get; }
		/// <summary>Raised when an opened workbook is protected and needs a password.</summary>
		event PasswordRequiredEventHandler OnPasswordRequired;
		/// <summary>Raised when the password given for an opened workbook is wrong.</summary>
		event PasswordRequiredEventHandler OnWrongPassword;
	}

	/// <summary>Creates and opens workbooks.</summary>
	public interface IWorkbooks
	{
		IWorkbook Create();
		IWorkbook Open(Stream stream, ExcelOpenType openType);
	}

	sealed class ApplicationImpl : IApplication, IWorkbooks
	{
		public int SheetsInNewWorkbook { get; set; } = 3;
		public string StandardFont { get; set; } = "Calibri";
		public double StandardFontSize { get; set; } = 11;
		public double StandardWidth { get; set; } = 8.43;
		public ExcelVersion DefaultVersion { get; set; } = ExcelVersion.Excel2007;
		public IWorkbooks Workbooks => this;

		// The stand-in can't decrypt protected workbooks, so these are never raised.
#pragma warning disable 67
		public event PasswordRequiredEventHandler OnPasswordRequired;
		public event PasswordRequiredEventHandler OnWrongPassword;
#pragma warning restore 67

		public IWorkbook Create()
		{
			var workbook = new WorkbookImpl(this, this.DefaultVersion);
			for (int i = 1; i <= Math.Max(1, this.SheetsInNewWorkbook); i++)
			{
				workbook.AddSheet("Sheet" + i);
			}
			return workbook;
		}

		public IWorkbook Open(Stream stream, ExcelOpenType openType)
		{
			if (stream == null)
			{
				throw new ArgumentNullException(nameof(stream));
			}
			var buffer = new MemoryStream();
			stream.CopyTo(buffer);
			buffer.Position = 0;
			if (BiffSignature.IsCompoundFile(buffer))
			{
				// A compound file is an .xls workbook or an encrypted .xlsx: neither can be read here.
				throw new NotSupportedException("The binary or encrypted Excel format can't be read by this stand-in for Syncfusion.XlsIO.");
			}
			var workbook = new WorkbookImpl(this, ExcelVersion.Excel2007);
			XlsxReader.Read(buffer, workbook);
			return workbook;
		}
	}
}
