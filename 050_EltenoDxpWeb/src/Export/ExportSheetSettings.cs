/*
 * Describes how one export sheet is laid out as a page: paper, orientation, pixel size, inner
 * margins and header/footer texts, all fixed at construction. Outer margins and content sizes are
 * not stored but worked out from the pixel size and margins on each read. ToBundle flattens the
 * whole set into one JSON bundle.
 */
using System;
using System.Drawing;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Json;


namespace Elteno.Dxp.Web.Export
{
	/// <summary>
	/// Holds settings data about how a computer sheet should be "printed".
	/// </summary>
	internal sealed class ExportSheetSettings
	{
		readonly ExportSheetHeaderFooterSettings	headerFooterSettings;
		readonly PaperSize							paper;
		readonly Size								sheetSizeInPixels;
		/// <summary>
		/// These defaults hold for any constructor that does not overwrite them. The Size-based and
		/// parameterless forms therefore always have zero margins and landscape orientation.
		/// </summary>
		readonly Margins							innerMargins	= new Margins(0);
		readonly bool								useLandscapeOrientation = true;


		public ExportSheetSettings()
		{
			// Every constructor chains here, so the header/footer settings are always the empty
			// set and never null.
			this.headerFooterSettings	= new ExportSheetHeaderFooterSettings();
		}


		public ExportSheetSettings(PaperSize paper, bool useLandscapeOrientation, Margins innerMargins)
			: this()
		{
			this.paper						= paper;
			this.useLandscapeOrientation	= useLandscapeOrientation;
			this.innerMargins				= innerMargins;
			// The pixel size is looked up from the paper and orientation. The Size-based
			// constructor takes its size as given, and the parameterless one keeps the default
			// Size.
			this.sheetSizeInPixels			= ExportSettings.GetPixelSizeForPaper(paper, useLandscapeOrientation);
		}


		public ExportSheetSettings(Size sheetSize) : this()
		{
			this.sheetSizeInPixels = sheetSize;
		}


		public ExportSheetHeaderFooterSettings	HeaderFooterSettings
		{
			get { return headerFooterSettings; }
		}


		public Margins							InnerMargins
		{
			get { return innerMargins; }
		}


		public Margins							OuterMargins
		{
			get
			{
				// Each side is the inner margin capped at 20. For example, an inner top of 35
				// gives an outer top of 20, while an inner left of 10 stays 10.
				const int maximumOuterMargin = 20;
				return new Margins
				(
					Math.Min(maximumOuterMargin, InnerMargins.Top),
					Math.Min(maximumOuterMargin, InnerMargins.Bottom),
					Math.Min(maximumOuterMargin, InnerMargins.Left),
					Math.Min(maximumOuterMargin, InnerMargins.Right)
				);
			}
		}


		public PaperSize						Paper
		{
			get { return paper; }
		}


		public Size								SheetContentSizeInPixels
		{
			// Subtracts the inner margins' horizontal and vertical totals from the sheet size. For
			// example, a 1000x800 sheet with totals of 60 and 40 leaves 940x760.
			get { return this.SheetSizeInPixels.SafeSubtract(new Size(this.innerMargins.Horizontal, this.innerMargins.Vertical)); }
		}


		public Size								SheetOuterMarginSizeInPixels
		{
			get { return this.SheetSizeInPixels.SafeSubtract(new Size(this.OuterMargins.Horizontal, this.OuterMargins.Vertical)); }
		}


		public Size								SheetSizeInPixels
		{
			get { return sheetSizeInPixels; }
		}


		public bool								UseLandscapeOrientation
		{
			get { return useLandscapeOrientation; }
		}


		public JsonBundle						ToBundle()
		{
			JsonBundle bundle = new JsonBundle();
			// Paper is written as its ToString text. The header/footer texts are flattened into
			// six top-level keys rather than placed in a nested bundle.
			bundle["paper"] = this.Paper.ToString();
			bundle["useLandscapeOrientation"] = this.UseLandscapeOrientation;
			bundle["sheetSizeInPixels"] = this.SheetSizeInPixels.ToBundle();
			bundle["innerMargins"] = this.InnerMargins.ToBundle();

			var headerFooter = this.HeaderFooterSettings;
			bundle["headerTextLeft"] = headerFooter.HeaderTextLeft;
			bundle["headerTextCenter"] = headerFooter.HeaderTextCenter;
			bundle["headerTextRight"] = headerFooter.HeaderTextRight;
			bundle["footerTextLeft"] = headerFooter.FooterTextLeft;
			bundle["footerTextCenter"] = headerFooter.FooterTextCenter;
			bundle["footerTextRight"] = headerFooter.FooterTextRight;

			return bundle;
		}
	}
}
