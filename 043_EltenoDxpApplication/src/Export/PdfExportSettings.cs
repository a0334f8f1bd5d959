using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export
{
	/// <summary>
	/// Settings for exporting to PDF.
	/// </summary>
	[ApiVersion( "3.2.0" )]
	[System.Obsolete(
	    "Use Report.Export() to export a PDF from the analysis. Enumerate reports using the Document.GetReports() method.")]
	public sealed class PdfExportSettings : ExportSettings
	{
		/// <summary>
		/// Null until a caller assigns it; no default is set here.
		/// </summary>
		private string suggestedFileName;
		private PaperSize paperSize = PaperSize.Letter;
		private PageOrientation pageOrientation = PageOrientation.Landscape;
		private string fileName = "analysis.pdf";
		private bool openInPdfReader = true;
		/// <summary>
		/// Resolution in pixels per inch; 96 means 1 px is 1/96 inch, so a 960 px wide visual spans
		/// 10 inches.
		/// </summary>
		private float screenResolution = 96; // px / inch

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfExportSettings"/> class.
		/// </summary>
		[ApiVersion( "3.2.0" )]
		public PdfExportSettings()
		{
		}

		/// <summary>
		/// Gets or sets the size of the paper to export to.
		/// </summary>
		public PaperSize PaperSize
		{
			[ApiVersion( "3.2.0" )]
			get
			{
				return paperSize;
			}
			[ApiVersion( "3.2.0" )]
			set
			{
				paperSize = value;
			}
		}

		/// <summary>
		/// Gets or sets the orientation of the export.
		/// </summary>
		public PageOrientation PageOrientation
		{
			[ApiVersion( "3.2.0" )]
			get
			{
				return pageOrientation;
			}
			[ApiVersion( "3.2.0" )]
			set
			{
				pageOrientation = value;
			}
		}

		/// <summary>
		/// Gets or sets the name of the file to export to.
		/// </summary>
		internal string FileName
		{
			get { return fileName; }
			set { fileName = value; }
		}

		internal string SuggestedFileName
		{
			get { return suggestedFileName; }
			set { suggestedFileName = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the resulting PDF document should be displayed in
		/// the default PDF reader.
		/// </summary>
		internal bool OpenInPdfReader
		{
			get { return openInPdfReader; }
			set { openInPdfReader = value; }
		}

		internal float ScreenResolution
		{
			get { return screenResolution; }
			set { screenResolution = value; }
		}

		/// <summary>
		/// Copies the PDF-specific values when the source is also a PdfExportSettings, then always
		/// lets the base class copy the shared settings.
		/// </summary>
		internal override void ApplySettings(ExportSettings otherSettings)
		{
			// A source of any other ExportSettings type, or null, gives null here and skips the
			// PDF-specific copy.
			var pdfExportSettings = otherSettings as PdfExportSettings;
			if (pdfExportSettings != null)
			{
				// The copy goes through the properties, so any logic added to their setters also
				// runs when settings are applied.
				FileName = pdfExportSettings.FileName;
				PaperSize = pdfExportSettings.PaperSize;
				PageOrientation = pdfExportSettings.PageOrientation;
				OpenInPdfReader = pdfExportSettings.OpenInPdfReader;
			}

			base.ApplySettings(otherSettings);
		}
	}
}
