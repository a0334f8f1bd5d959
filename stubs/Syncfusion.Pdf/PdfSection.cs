// A stand-in for Syncfusion.Pdf's PdfSection, PdfPageSettings, PdfSectionTemplate and the section's
// page collection, written from their callers (Elteno.Dxp.Application's SyncfusionPdfDocument and
// SyncfusionPdfPage).
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using Syncfusion.Pdf.Graphics;

namespace Syncfusion.Pdf
{
	/// <summary>The orientation of the pages of a section.</summary>
	public enum PdfPageOrientation
	{
		Portrait,
		Landscape
	}

	/// <summary>A run of pages that share page settings and header and footer templates.</summary>
	public class PdfSection
	{
		internal PdfSection()
		{
			PageSettings = new PdfPageSettings();
			Template = new PdfSectionTemplate();
			Pages = new PdfSectionPageCollection(this);
		}

		/// <summary>Size, orientation and margins of the section's pages.</summary>
		public PdfPageSettings PageSettings { get; }

		/// <summary>The header (Top) and footer (Bottom) drawn on every page of the section.</summary>
		public PdfSectionTemplate Template { get; }

		/// <summary>The pages of the section.</summary>
		public PdfSectionPageCollection Pages { get; }
	}

	/// <summary>Page size (in points), orientation and margins.</summary>
	public class PdfPageSettings
	{
		public PdfPageSettings()
		{
			Size = PdfPageSize.A4;
			Orientation = PdfPageOrientation.Portrait;
			Margins = new PdfMargins { Left = 40, Top = 40, Right = 40, Bottom = 40 };
		}

		/// <summary>The paper size; the orientation decides which side is the width.</summary>
		public SizeF Size { get; set; }

		public PdfPageOrientation Orientation { get; set; }

		public PdfMargins Margins { get; set; }

		/// <summary>The page width in points: the shorter side in portrait, the longer in landscape.</summary>
		public float Width => Orientation == PdfPageOrientation.Landscape
			? System.Math.Max(Size.Width, Size.Height)
			: System.Math.Min(Size.Width, Size.Height);

		/// <summary>The page height in points.</summary>
		public float Height => Orientation == PdfPageOrientation.Landscape
			? System.Math.Min(Size.Width, Size.Height)
			: System.Math.Max(Size.Width, Size.Height);
	}

	/// <summary>The header and footer templates of a section; null where none is set.</summary>
	public class PdfSectionTemplate
	{
		/// <summary>Drawn in the top margin, just above the page's content area.</summary>
		public PdfPageTemplateElement Top { get; set; }

		/// <summary>Drawn in the bottom margin, just below the page's content area.</summary>
		public PdfPageTemplateElement Bottom { get; set; }
	}

	/// <summary>The pages of one section.</summary>
	public class PdfSectionPageCollection : IEnumerable<PdfPage>
	{
		private readonly PdfSection section;
		private readonly List<PdfPage> pages = new List<PdfPage>();

		internal PdfSectionPageCollection(PdfSection section)
		{
			this.section = section;
		}

		/// <summary>Adds a new, empty page at the end of the section and returns it.</summary>
		public PdfPage Add()
		{
			var page = new PdfPage(section);
			pages.Add(page);
			return page;
		}

		public int Count => pages.Count;

		public IEnumerator<PdfPage> GetEnumerator() => pages.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
