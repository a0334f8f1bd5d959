/*
 * Carries every option of a PDF export: scope, paper size and orientation, margins, header and
 * footer, content toggles, per-id graphics modes, bookmarks, an optional filter-based export and
 * the output file name. An instance is built with defaults, converted from an older
 * PdfExportSettings, or overwritten from another instance through ApplySettings. Static helpers
 * report which content options a scope allows and which data tables a scope touches.
 * HasTransparency checks the graphics modes against a document, and Equals compares most options
 * field by field.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Export.Pdf.EltenoWrappers;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;

namespace Elteno.Dxp.Application.Export.Pdf.Settings
{
	/// <summary>
	/// This class saves the settings that the user chooses when exporting a document to pdf. 
	/// </summary>
	internal sealed class PdfExportSettings2
	{
		#region constants

		/// <summary>
		/// The filter value limit ranges from 0 to 500. DistinctFilterValueLimit stores any value
		/// it is given, so these bounds hold only where callers apply them.
		/// </summary>
		public static int FILTERLIMIT_MINVALUE
		{
			get { return 0; }
		}
		public static int FILTERLIMIT_MAXVALUE
		{
			get { return 500; }
		}

        /// <summary>
        /// The resolution multiplier range starts at 1.
        /// </summary>
        public static decimal ResolutionMultiplierMinValue
        {
            get { return decimal.One; }
        }

        /// <summary>
        /// The decimal built from 50 with scale 1 is 5.0. The default below is the same value, so a
        /// new instance starts at the top of the range.
        /// </summary>
        public static decimal ResolutionMultiplierMaxValue
        {
            get { return new decimal(50, 0, 0, false, 1); }
        }

        public static decimal ResolutionMultiplierDefaultValue
        {
            get { return new decimal(50, 0, 0, false, 1); }
        }

		#endregion

		#region private fields

		/// <summary>
		/// Bookmark ids, kept in order; CheckBookMarkEquality compares them position by position.
		/// </summary>
		private List<Guid> bookmarkSettings;
		private ExportScope exportScope;
		/// <summary>
		/// Graphics mode per id. HasTransparency looks up each key both as a visual id and as a
		/// page id of the document.
		/// </summary>
		private XmlSerializableDictionary<Guid, GraphicsMode> graphicsModes;
		/// <summary>
		/// Stays null unless a filter-based export is set, and IsDefault requires it to be null.
		/// </summary>
		private FilterBasedExportSettings filterBasedExportSettings;
		private PaperSize paperSize;
		private PageOrientation pageOrientation;
		private bool useEntirePage;
		private bool includeDescription;
		private bool includeVisualizationtitle;
		private bool includeFilterSettings;
		private bool includePageTitle;
		private bool includeAnnotations;
		private bool includeNonVisibleContent;
		private bool openPdfAfterExport;
		private bool useHeader;
		private bool useFooter;
		private PdfHeaderFooter header;
		private PdfHeaderFooter footer;
		private decimal resolutionMultiplier;
		private string pdfFileName;
		private Margins margins;

		#endregion

		#region ctors

		/// <summary>
		/// These are the defaults IsDefault checks for: active page, A4 portrait, with
		/// visualization titles, filter settings, page titles, annotations and open-after-export
		/// turned on. Margins start at 20 and the multiplier at its maximum, while header, footer
		/// and file name stay null until set.
		/// </summary>
		public PdfExportSettings2()
		{
			exportScope = ExportScope.ActivePage;
			bookmarkSettings = new List<Guid>();
			graphicsModes = new XmlSerializableDictionary<Guid, GraphicsMode>();
			paperSize = PaperSize.A4;
			pageOrientation = PageOrientation.Portrait;
			includeVisualizationtitle = true;
			includeFilterSettings = true;
			includePageTitle = true;
			openPdfAfterExport = true;
			resolutionMultiplier = ResolutionMultiplierDefaultValue;
			includeAnnotations = true;
			margins = new Margins(20);
		}

        /// <summary>
        /// Calls the default constructor first, so the margins, the resolution multiplier and the
        /// empty bookmark and graphics collections keep their defaults, because the older settings
        /// supply no values for them.
        /// </summary>
        public PdfExportSettings2(PdfExportSettings settings) : this()
		{
			PdfFileName = settings.FileName;
			IncludeFilterSettings = settings.IncludeFilterSettings;
			IncludeNonVisibleContent = settings.IncludeNonVisibleContent;
			IncludeVisualizationTitle = settings.IncludeVisualizationTitles;
			IncludeDescription = settings.IncludeVisualizationDescriptions;
			IncludePageTitle = settings.IncludePageTitles;
			OpenPdfAfterExport = settings.OpenInPdfReader;
			UseEntirePage = settings.UseEntirePage;
			UseFooter = settings.IncludePageFooter;
			// The older settings have only one footer text, and it goes into the middle section.
			// The left and right sections stay as the text sections that PdfHeaderFooter's
			// constructor creates without text.
			Footer = new PdfHeaderFooter { Middle = new HeaderFooterSection(settings.PageFooter) };
			PaperSize = settings.PaperSize;
			ExportScope = settings.Scope;
			PageOrientation = settings.PageOrientation;
			IncludeAnnotations = settings.IncludeAnnotations;
		}

		#endregion

		#region methods

		public bool IsDefault
		{
			get
			{
				// Uses the non-short-circuit & operator, so every comparison runs, but the result
				// is the same as with &&. Margins, header and footer content, file name, bookmarks
				// and graphics modes are not checked, so a fresh instance with added bookmarks
				// still reports true.
				return ExportScope == ExportScope.ActivePage
					& FilterBasedExportSettings == null
					& PaperSize == PaperSize.A4
					& PageOrientation == PageOrientation.Portrait
					& UseEntirePage == false
					& IncludeDescription == false
					& IncludeVisualizationTitle == true
					& IncludeAnnotations == true
					& IncludeFilterSettings == true
					& IncludePageTitle == true
					& IncludeNonVisibleContent == false
					& OpenPdfAfterExport == true
					& UseHeader == false
					& UseFooter == false
					& ResolutionMultiplier == ResolutionMultiplierDefaultValue;
			}
		}

		#endregion

		#region properties

		public ExportScope ExportScope
		{
			get { return exportScope; }
			set { exportScope = value; }
		}

		public List<Guid> BookmarkSettings
		{
			get { return bookmarkSettings; }
		}

		public XmlSerializableDictionary<Guid, GraphicsMode> GraphicsModes
		{
			get { return graphicsModes; }
		}

		public FilterBasedExportSettings FilterBasedExportSettings
		{
			get { return filterBasedExportSettings; }
			set { filterBasedExportSettings = value; }
		}

		public bool UseEntirePage
		{
			get { return useEntirePage; }
			set { useEntirePage = value; }
		}

		public bool IncludeDescription
		{
			get { return includeDescription; }
			set { includeDescription = value; }
		}

		public bool IncludeVisualizationTitle
		{
			get { return includeVisualizationtitle; }
			set { includeVisualizationtitle = value; }
		}

		public bool IncludeFilterSettings
		{
			get { return includeFilterSettings; }
			set { includeFilterSettings = value; }
		}

		public bool IncludePageTitle
		{
			get { return includePageTitle; }
			set { includePageTitle = value; }
		}

		public bool IncludeAnnotations
		{
			get { return includeAnnotations; }
			set { includeAnnotations = value; }
		}

		public bool IncludeNonVisibleContent
		{
			get { return includeNonVisibleContent; }
			set { includeNonVisibleContent = value; }
		}

		public bool OpenPdfAfterExport
		{
			get { return openPdfAfterExport; }
			set { openPdfAfterExport = value; }
		}

		public Margins Margins
		{
			get { return margins; }
			set { margins = value; }
		}

		public bool UseHeader
		{
			get { return useHeader; }
			set { useHeader = value; }
		}

		public bool UseFooter
		{
			get { return useFooter; }
			set { useFooter = value; }
		}

		public PdfHeaderFooter Header
		{
			get { return header; }
			set { header = value; }
		}

		public PdfHeaderFooter Footer
		{
			get { return footer; }
			set { footer = value; }
		}

		public PaperSize PaperSize
		{
			get { return paperSize; }
			set { paperSize = value; }
		}

		public PageOrientation PageOrientation
		{
			get { return pageOrientation; }
			set { pageOrientation = value; }
		}

		public decimal ResolutionMultiplier
		{
			get { return resolutionMultiplier; }
			set { resolutionMultiplier = value; }
		}

		public string PdfFileName
		{
			get { return pdfFileName; }
			set { pdfFileName = value; }
		}

		#endregion

		/// <summary>
		/// Returns the Enabled options given a Scope
		/// </summary>
		/// <param name="scope"></param>
		/// <returns></returns>
		public static EExportOptions GetEnabledFeatures(ExportScope scope)
		{
			// Unknown scopes give None. For example, ActivePage and AllPages allow only filter
			// settings, page titles and annotations. The one-page-per-visualization scopes also
			// allow titles, descriptions and non-visible content, and DetailsOnDemand allows all
			// of these except descriptions.
			switch (scope)
			{
				case (ExportScope.ActiveVisualization):
				case (ExportScope.ActivePageOnePagePerVisualization):
				case (ExportScope.AllPagesOnePagePerVisualization):
					return EExportOptions.IncludeVisualizationTitles
						| EExportOptions.IncludeDescriptions
						| EExportOptions.IncludeFilterSettings
						| EExportOptions.IncludePageTitles
						| EExportOptions.IncludeNonVisibleContent
						| EExportOptions.IncludeAnnotations;
				case (ExportScope.ActivePage):
				case (ExportScope.AllPages):
					return EExportOptions.IncludeFilterSettings
						| EExportOptions.IncludePageTitles
						| EExportOptions.IncludeAnnotations;
				case (ExportScope.DetailsOnDemand):
					return EExportOptions.IncludeVisualizationTitles
						| EExportOptions.IncludeFilterSettings
						| EExportOptions.IncludePageTitles
						| EExportOptions.IncludeNonVisibleContent
						| EExportOptions.IncludeAnnotations;
				default:
					return EExportOptions.None;
			}
		}

		/// <summary>
		/// Collects the distinct, non-empty data table names of the visualizations a scope covers,
		/// in order of first appearance. Visuals that are not visualizations are skipped, and an
		/// unrecognised scope returns an empty collection.
		/// </summary>
		public static Collection<string> GetDataTableNamesForExportScope(IEltenoDocument document, ExportScope scope)
		{
			Collection<string> dataTableNames = new Collection<string>();
			IEltenoVisualization eltenoVisualization;
			switch (scope)
			{
				case (ExportScope.ActiveVisualization):
				case (ExportScope.DetailsOnDemand):
					
					// Both of these scopes look only at the active visual, so the result holds at
					// most one name.
					eltenoVisualization = document.ActiveVisualReference.As<IEltenoVisualization>();
					if (eltenoVisualization != null
						&& !String.IsNullOrEmpty(eltenoVisualization.DataTableName)
						&& !dataTableNames.Contains(eltenoVisualization.DataTableName))
					{
						dataTableNames.Add(eltenoVisualization.DataTableName);
					}
					break;
				case (ExportScope.ActivePage):
				case (ExportScope.ActivePageOnePagePerVisualization):

					foreach (IEltenoVisual visual in document.ActivePageReference.Visuals)
					{
						eltenoVisualization = visual.As<IEltenoVisualization>();
						if (eltenoVisualization != null
							&& !String.IsNullOrEmpty(eltenoVisualization.DataTableName)
							&& !dataTableNames.Contains(eltenoVisualization.DataTableName))
						{
							dataTableNames.Add(eltenoVisualization.DataTableName);
						}
					}
					break;
				case (ExportScope.AllPages):
				case (ExportScope.AllPagesOnePagePerVisualization):

					foreach (IEltenoPage page in document.Pages)
					{
						foreach (IEltenoVisual visual in page.Visuals)
						{
							eltenoVisualization = visual.As<IEltenoVisualization>();
							if (eltenoVisualization != null
								&& !String.IsNullOrEmpty(eltenoVisualization.DataTableName)
								&& !dataTableNames.Contains(eltenoVisualization.DataTableName))
							{
								dataTableNames.Add(eltenoVisualization.DataTableName);
							}
						}
					}
					break;
                default:
			        break;
			}
			return dataTableNames;
		}

		public void ApplySettings(PdfExportSettings2 other)
		{
			ExportScope = other.ExportScope;
			// Bookmarks get a new list, so later edits on either instance stay separate. The
			// graphics dictionary, the filter-based settings, the header and the footer are
			// assigned by reference, so both instances share those objects afterwards.
			bookmarkSettings = new List<Guid>(other.BookmarkSettings);
			graphicsModes = other.graphicsModes;
			FilterBasedExportSettings = other.FilterBasedExportSettings;
			PaperSize = other.PaperSize;
			PageOrientation = other.PageOrientation;
			Margins = other.Margins;
			UseEntirePage = other.UseEntirePage;
			IncludeDescription = other.IncludeDescription;
			IncludeVisualizationTitle = other.IncludeVisualizationTitle;
			IncludeFilterSettings = other.IncludeFilterSettings;
			IncludePageTitle = other.IncludePageTitle;
			IncludeNonVisibleContent = other.IncludeNonVisibleContent;
			OpenPdfAfterExport = other.OpenPdfAfterExport;
			UseHeader = other.UseHeader;
			UseFooter = other.UseFooter;
			Header = other.Header;
			Footer = other.Footer;
			ResolutionMultiplier = other.ResolutionMultiplier;
			PdfFileName = other.PdfFileName;
			IncludeAnnotations = other.IncludeAnnotations;
		}

		/// <summary>
		/// Returns true if any id set to vector graphics leads to a visualization whose
		/// transparency is above zero. Entries with other modes are skipped.
		/// </summary>
		public bool HasTransparency(Document document)
		{
			Dictionary<Guid, IVisual> idVisualMap = new Dictionary<Guid, IVisual>();
			Dictionary<Guid, Page> idPageMap = new Dictionary<Guid, Page>();
			
			// Maps the ids of all pages and their visuals for lookup. Dictionary.Add throws
			// ArgumentException if an id appears twice.
			foreach (Page page in document.Pages)
			{
				idPageMap.Add(page.Id, page);
				foreach (Visual visual in page.Visuals)
				{
					idVisualMap.Add(visual.Id, visual);
				}
			}

			// Loop through the settings to see if any of the ones with vector graphics mode has a visualization that has transparency.
			foreach (KeyValuePair<Guid, GraphicsMode> kvp in GraphicsModes)
			{
				if (kvp.Value == GraphicsMode.Vector)
				{
					Guid key = kvp.Key;
					// A key that names a visual checks only that visual's own visualization, not
					// any layers inside it.
					if (idVisualMap.ContainsKey(key))
					{
						var visual = idVisualMap[key].Visualization;
						if (visual != null && visual.Transparency > 0)
						{
							// Found a visual with transparency.
							return true;
						}
					}
					// A key that names a page checks every visual on that page, including each
					// layer of a layered visualization. Null layers are skipped.
					if (idPageMap.ContainsKey(key))
					{
						foreach (IVisual visual in idPageMap[key].Visuals)
						{
							var vis = visual.Visualization;
							if (vis != null && vis.Transparency > 0.0)
							{
								return true;
							}

							var layeredVis = vis as ILayeredVisualization;
							if (layeredVis != null)
							{
								if (layeredVis.GetVisualizations()
									.Any(layerVisualization => layerVisualization != null && layerVisualization.Transparency > 0))
								{
									return true;
								}
							}
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Builds a multi-line text listing the scope, page size and orientation, the flags that
		/// are set, the resolution multiplier, the bookmark count and each graphics mode entry.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendFormat("ExportScope: '{0}'", exportScope).AppendLine();
			sb.AppendFormat("PageSize: '{0}', PageOrientation: '{1}'", paperSize, pageOrientation).AppendLine();
			List<string> flags = new List<string>();
			// Only these five options appear, and only when they are true. The Flags line is left
			// out entirely when none of them is set.
			if (includeVisualizationtitle)
			{
				flags.Add("IncludeVisualizationTitle");
			}
			if (includeFilterSettings)
			{
				flags.Add("IncludeFilterSettings");
			}
			if (includePageTitle)
			{
				flags.Add("IncludePageTitle");
			}
			if (openPdfAfterExport)
			{
				flags.Add("OpenPdfAfterExport");
			}
			if (includeAnnotations)
			{
				flags.Add("IncludeAnnotations");
			}
			if (flags.Count > 0)
			{
				sb.Append("Flags: ").AppendLine(String.Join(", ", flags));
			}
			sb.AppendFormat("ResolutionMultiplier: '{0}'", resolutionMultiplier).AppendLine();
			sb.AppendLine("BookmarkSettings count: " + bookmarkSettings.Count);
			List<string> graphics = new List<string>();
			foreach (KeyValuePair<Guid, GraphicsMode> graphicsSetting in graphicsModes)
			{
				// Each entry is formatted with the current thread's culture.
				graphics.Add(String.Format(Thread.CurrentThread.CurrentCulture, "[ID: '{0}' Value: '{1}']", graphicsSetting.Key, graphicsSetting.Value));
			}
			sb.Append("Graphics modes: ").AppendLine(String.Join(", ", graphics.ToArray()));
			return sb.ToString();
		}

		/// <summary>
		/// This method uses the <code>CheckEquality</code> method to resolve if two instances of the <code>PdfExportSettings2</code>
		/// are identical.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns>If the object passed to the method can be cast to <code>PdfExportSettings2</code> it returns true if the <code>CheckEquality</code> method confirms its equality - false otherwise.</returns>
		public override bool Equals(object obj)
		{
			// Any object that is not a PdfExportSettings2, including null, gives false.
			return obj is PdfExportSettings2 && CheckEquality(this, ((PdfExportSettings2)obj));
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// Checks the equality between two instances of <code>PdfExportSettings2</code>.
		/// </summary>
		/// <param name="pdfExportSettings1"></param>
		/// <param name="pdfExportSettings2"></param>
		/// <returns></returns>
		private static bool CheckEquality(PdfExportSettings2 pdfExportSettings1, PdfExportSettings2 pdfExportSettings2)
		{
			// Header, Footer and FilterBasedExportSettings are compared with ==, which for these
			// classes compares references. Instances that share them after ApplySettings match,
			// but separately built objects with equal content do not. PdfFileName and Margins are
			// not compared.
			return CheckBookMarkEquality(pdfExportSettings1.BookmarkSettings, pdfExportSettings2.BookmarkSettings)
				&& pdfExportSettings1.ExportScope == pdfExportSettings2.ExportScope
				&& pdfExportSettings1.FilterBasedExportSettings == pdfExportSettings2.FilterBasedExportSettings
				&& pdfExportSettings1.Footer == pdfExportSettings2.Footer
				&& CheckGraphicsDictionaryEquality(pdfExportSettings1.GraphicsModes, pdfExportSettings2.GraphicsModes)
				&& pdfExportSettings1.Header == pdfExportSettings2.Header
				&& pdfExportSettings1.IncludeDescription == pdfExportSettings2.IncludeDescription
				&& pdfExportSettings1.IncludeFilterSettings == pdfExportSettings2.IncludeFilterSettings
				&& pdfExportSettings1.IncludePageTitle == pdfExportSettings2.IncludePageTitle
				&& pdfExportSettings1.IncludeNonVisibleContent == pdfExportSettings2.IncludeNonVisibleContent
				&& pdfExportSettings1.IncludeVisualizationTitle == pdfExportSettings2.IncludeVisualizationTitle
				&& pdfExportSettings1.IncludeAnnotations == pdfExportSettings2.IncludeAnnotations
				&& pdfExportSettings1.OpenPdfAfterExport == pdfExportSettings2.OpenPdfAfterExport
				&& pdfExportSettings1.PageOrientation == pdfExportSettings2.PageOrientation
				&& pdfExportSettings1.PaperSize == pdfExportSettings2.PaperSize
				&& pdfExportSettings1.ResolutionMultiplier == pdfExportSettings2.ResolutionMultiplier
				&& pdfExportSettings1.UseEntirePage == pdfExportSettings2.UseEntirePage
				&& pdfExportSettings1.UseFooter == pdfExportSettings2.UseFooter
				&& pdfExportSettings1.UseHeader == pdfExportSettings2.UseHeader;
		}

		/// <summary>
		/// Order does not matter here. Two nulls are equal; otherwise the counts must match and
		/// each key of the first must be in the second with the same mode, which together means the
		/// key sets are the same.
		/// </summary>
		private static bool CheckGraphicsDictionaryEquality(XmlSerializableDictionary<Guid, GraphicsMode> dictionary1, XmlSerializableDictionary<Guid, GraphicsMode> dictionary2)
		{
			if (dictionary1 == null && dictionary2 == null)
			{
				return true;
			}
			if (dictionary1 == null || dictionary2 == null)
			{
				return false;
			}
			if (dictionary1.Count != dictionary2.Count)
			{
				return false;
			}
			foreach (var pair in dictionary1)
			{
				if (dictionary2.ContainsKey(pair.Key))
				{
					if (pair.Value == dictionary2[pair.Key])
					{
						continue;
					}
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Order matters here: the same ids in a different order count as different. Two null lists
		/// count as equal.
		/// </summary>
		private static bool CheckBookMarkEquality(List<Guid> bookmarks1, List<Guid> bookmarks2)
		{
			if (bookmarks1 == null && bookmarks2 == null)
			{
				return true;
			}
			if (bookmarks1 == null || bookmarks2 == null || bookmarks1.Count != bookmarks2.Count)
			{
				return false;
			}
			for (int i = 0; i < bookmarks1.Count; i++)
			{
				if (bookmarks1[i] != bookmarks2[i])
				{
					return false;
				}
			}
			return true;
		}
	}
}
