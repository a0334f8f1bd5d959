/*
 * Holds an immutable set of export options and converts them between a JsonBundle and typed
 * values. Every With method and Resize copy the current state into a bundle through ToBundle,
 * replace one key and build a new instance through the bundle constructor, so the keys ToBundle
 * writes and the keys that constructor reads must stay identical. Static helpers turn paper sizes,
 * margins and raster quality into pixel and DPI values at 96 pixels per inch.
 * GetVisualizationAreaSize fits the visualization area onto a sheet according to the chosen
 * proportions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Export
{
	/// <summary>
	/// All fields are readonly and no member reassigns them after construction, so changing a
	/// setting yields a new ExportSettings while this one stays as it was.
	/// </summary>
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "This class is refactored at later stages.")]
	internal sealed class ExportSettings
	{
		/// <summary>
		/// Only the two visualization settings and the paper are assigned here; every other field
		/// keeps its initializer, for example landscape orientation, a visible title, the Normal
		/// margin, Good raster quality and both reset flags on.
		/// </summary>
		public ExportSettings()
		{
			this.visualizationSettings = VisualizationExportSettings.CreateDefault();
			this.detailsOnDemandSettings = VisualizationExportSettings.CreateDefault();
			this.paper = ExportSettings.defaultPaper;
		}

		/// <summary>
		/// Fixes WholeAnalysis and turns title, page numbers and date off; aspect ratio and scale
		/// keep their initial 1.0, and margin, raster quality, page indexes and the reset and
		/// annotation flags keep their field initializers.
		/// </summary>
		public ExportSettings(
			PaperSize paper, 
			bool useLandscapeOrientation, 
			Size visualizationAreaSizeUI, 
			VisualizationExportSettings visualizationExportSettings, 
			VisualizationExportSettings detailsOnDemandSettings)
		{
			this.whatToExport = WhatToExport.WholeAnalysis;
			this.showTitle = false;
			this.showPageNumbers = false;
			this.showDate = false;
			this.paper = paper;
			this.visualizationAreaSizeUI = visualizationAreaSizeUI;
			this.useLandscapeOrientation = useLandscapeOrientation;
			this.visualizationSettings = visualizationExportSettings;
			this.detailsOnDemandSettings = detailsOnDemandSettings;
		}

		/// <summary>
		/// Same as the previous constructor, but also takes the aspect ratio and scale that the
		/// FitToSheet and Custom proportions use in GetVisualizationAreaSize.
		/// </summary>
		public ExportSettings(
			PaperSize paper,
			bool useLandscapeOrientation,
			float visualizationAreaScale,
			float visualizationAreaAspectRatio,
			Size visualizationAreaSizeUI,
			VisualizationExportSettings visualizationExportSettings,
			VisualizationExportSettings detailsOnDemandSettings)
		{
			this.whatToExport = WhatToExport.WholeAnalysis;
			this.showTitle = false;
			this.showPageNumbers = false;
			this.showDate = false;
			this.paper = paper;
			this.visualizationAreaSizeUI = visualizationAreaSizeUI;
			this.useLandscapeOrientation = useLandscapeOrientation;
			this.visualizationSettings = visualizationExportSettings;
			this.detailsOnDemandSettings = detailsOnDemandSettings;
			this.visualizationAreaAspectRatio = visualizationAreaAspectRatio;
			this.visualizationAreaScale = visualizationAreaScale;
		}

		/// <summary>
		/// Reads each setting under the key ToBundle writes. A missing key yields the default given
		/// in each call, which is not always the field initializer: absent showTitle, resetMarking,
		/// resetFiltering, showAnnotations and useLandscapeOrientation all become false, and absent
		/// aspect ratio and scale become 0.
		/// </summary>
		public ExportSettings(JsonBundle bundle)
		{
			this.margin = bundle.GetEnumValue("margin", SheetMargin.Normal);
			this.unfoldPages = bundle.GetBool("unfoldPages", false);
			this.paper = bundle.GetEnumValue("paper", PaperSize.A4);
			this.whatToExport = bundle.GetEnumValue("whatToExport", WhatToExport.WholeAnalysis);
			this.useLandscapeOrientation = bundle.GetBool("useLandscapeOrientation", false);
			this.rasterQuality = bundle.GetEnumValue("rasterQuality", RasterQuality.Good);
			this.pageIndexes = bundle.GetIntegerArray("pageIndexes");
			this.proportions = bundle.GetEnumValue("proportions", Proportions.AsOnScreen);

			// Bundles hold these as double; they are narrowed back to float to match the fields
			// ToBundle writes.
			this.visualizationAreaAspectRatio = (float)bundle.GetDouble("visualizationAreaAspectRatio", 0.0);
			this.visualizationAreaScale = (float)bundle.GetDouble("visualizationAreaScale", 0.0);
			this.visualizationAreaSizeUI = bundle.GetBundle("visualizationAreaSizeUI").ToSize();

			this.showTitle = bundle.GetBool("showTitle", false);
			this.showPageNumbers = bundle.GetBool("showPageNumbers", false);
			this.showDate = bundle.GetBool("showDate", false);
			this.visualizationSettings = new VisualizationExportSettings(bundle.GetBundle("activeVisualization"));
			this.detailsOnDemandSettings = new VisualizationExportSettings(bundle.GetBundle("detailsOnDemand"));
			this.showAnnotations = bundle.GetBool("showAnnotations", false);
			this.showAnnotationsThreeState = bundle.GetEnumValue("showAnnotationsThreeState", default(Visibility));
			this.resetMarking = bundle.GetBool("resetMarking", false);
			this.resetFiltering = bundle.GetBool("resetFiltering", false);

			// The result of TryGetGuid is not checked, so whatever it leaves in id is stored, also
			// when the key is absent.
			Guid id;
			bundle.TryGetGuid("activePreparedExportReportId", out id);
			this.activePreparedExportReportId = id;
		}

		/// <summary>
		/// Pixel density used for every millimetre-to-pixel conversion and as the DPI of Low raster
		/// quality.
		/// </summary>
		private const int Dpi = 96;
		private const double MillimetersPerInch = 25.4;

		private readonly Guid activePreparedExportReportId;
		private readonly VisualizationExportSettings detailsOnDemandSettings;
		private readonly SheetMargin margin = SheetMargin.Normal;
		private readonly int[] pageIndexes = new int[0];
		private readonly PaperSize paper;
		private readonly Proportions proportions;
		private readonly RasterQuality rasterQuality = RasterQuality.Good;
		private readonly bool resetFiltering = true;
		private readonly bool resetMarking = true;
		private readonly bool showAnnotations = true;
		private readonly Visibility showAnnotationsThreeState;
		private readonly bool showDate;
		private readonly bool showPageNumbers;
		private readonly bool showTitle = true;
		private readonly bool unfoldPages;
		private readonly bool useLandscapeOrientation = true;
		private readonly VisualizationExportSettings visualizationSettings;
		private readonly WhatToExport whatToExport = WhatToExport.WholeAnalysis;
		private readonly float visualizationAreaAspectRatio = 1.0f;
		private readonly float visualizationAreaScale = 1.0f;
		private readonly Size visualizationAreaSizeUI = new Size(1024, 768);

		/// <summary>
		/// Paper dimensions in millimetres, width by height in portrait; GetPixelSizeForPaper swaps
		/// them for landscape and uses the A4 entry for any paper not listed.
		/// </summary>
		private static readonly Dictionary<PaperSize, Size> PaperSizes = new Dictionary<PaperSize, Size>
		{
			{ PaperSize.A0, new Size(841, 1189) },
			{ PaperSize.A1, new Size(594, 841) },
			{ PaperSize.A2, new Size(420, 594) },
			{ PaperSize.A3, new Size(297, 420) },
			{ PaperSize.A4, new Size(210, 297) },
			{ PaperSize.A5, new Size(148, 210) },
			{ PaperSize.Letter, new Size(216, 279) },
			{ PaperSize.Legal, new Size(216, 355) },
		};

		/// <summary>
		/// Paper used by the parameterless constructor.
		/// </summary>
		private static PaperSize defaultPaper = PaperSize.A4;

		/// <summary>The paper sizes an export can use, in the order they are offered.</summary>
		public static IEnumerable<PaperSize> AvailablePaperSizes { get { return PaperSizes.Keys; } }

		public Guid ActivePreparedExportReportId { get { return this.activePreparedExportReportId; } }
		public VisualizationExportSettings ActiveVisualizationSettings { get { return this.visualizationSettings; } }
		public VisualizationExportSettings DetailsOnDemandSettings { get { return this.detailsOnDemandSettings; } }
		public WhatToExport Exported { get { return this.whatToExport; } }
		public SheetMargin Margin { get { return this.margin; } }
		/// <summary>
		/// Normal, the initial margin, gives 38 pixels through GetMarginWidthInPixels.
		/// </summary>
		public int MarginInPixels { get { return GetMarginWidthInPixels(this.Margin); } }
		public int[] PageIndexes { get { return this.pageIndexes; } }
		public PaperSize Paper { get { return this.paper; } }
		public Proportions Proportions { get { return this.proportions; } }
		/// <summary>
		/// Good, the initial quality, maps to 192.
		/// </summary>
		public int RasterDpi { get { return GetRasterDpi(this.rasterQuality); } }
		public bool ResetFiltering { get { return this.resetFiltering; } }
		public bool ResetMarking { get { return this.resetMarking; } }
		/// <summary>
		/// Width and height are swapped when UseLandscapeOrientation is set.
		/// </summary>
		public Size SheetSizeInPixels { get { return GetPixelSizeForPaper(this.paper, this.UseLandscapeOrientation); } }
		public bool ShowAnnotations { get { return this.showAnnotations; } }
		public Visibility ShowAnnotationsThreeState { get { return this.showAnnotationsThreeState; } }
		public bool ShowDate { get { return this.showDate; } }
		public bool ShowPageNumbers { get { return this.showPageNumbers; } }
		public bool ShowTitle { get { return this.showTitle; } }
		public bool UnfoldPages { get { return this.unfoldPages; } }
		public bool UseLandscapeOrientation { get { return this.useLandscapeOrientation; } }
		public float VisualizationAreaAspectRatio { get { return this.visualizationAreaAspectRatio; } }
		public float VisualizationAreaScale { get { return this.visualizationAreaScale; } }
		public Size VisualizationAreaSizeUI { get { return this.visualizationAreaSizeUI; } }

		/// <summary>
		/// This overload and the next three map each named value to its resource string; any other
		/// value throws ArgumentOutOfRangeException.
		/// </summary>
		public static string GetLocalizedDisplayName(SheetMargin sheetMargin)
		{
			switch (sheetMargin)
			{
				case SheetMargin.None:
					return WebControlResources.SheetMarginDisplayNameNone;
				case SheetMargin.Narrow:
					return WebControlResources.SheetMarginDisplayNameNarrow;
				case SheetMargin.Normal:
					return WebControlResources.SheetMarginDisplayNameNormal;
				case SheetMargin.Wide:
					return WebControlResources.SheetMarginDisplayNameWide;
			}

			throw new ArgumentOutOfRangeException("sheetMargin", sheetMargin, null);
		}

		public static string GetLocalizedDisplayName(PaperSize paperSize)
		{
			switch (paperSize)
			{
				case PaperSize.A4:
					return WebControlResources.PaperSizeDisplayNameA4;
				case PaperSize.Letter:
					return WebControlResources.PaperSizeDisplayNameLetter;
				case PaperSize.Legal:
					return WebControlResources.PaperSizeDisplayNameLegal;
				case PaperSize.A0:
					return WebControlResources.PaperSizeDisplayNameA0;
				case PaperSize.A1:
					return WebControlResources.PaperSizeDisplayNameA1;
				case PaperSize.A2:
					return WebControlResources.PaperSizeDisplayNameA2;
				case PaperSize.A3:
					return WebControlResources.PaperSizeDisplayNameA3;
				case PaperSize.A5:
					return WebControlResources.PaperSizeDisplayNameA5;
			}

			throw new ArgumentOutOfRangeException("paperSize", paperSize, null);
		}

		public static string GetLocalizedDisplayName(RasterQuality rasterQuality)
		{
			switch (rasterQuality)
			{
				case RasterQuality.Low:
					return WebControlResources.RasterQualityDisplayNameLow;
				case RasterQuality.Good:
					return WebControlResources.RasterQualityDisplayNameGood;
				case RasterQuality.Excellent:
					return WebControlResources.RasterQualityDisplayNameExcellent;
				case RasterQuality.Extraordinary:
					return WebControlResources.RasterQualityDisplayNameExtraordinary;
				default:
					throw new ArgumentOutOfRangeException("rasterQuality", rasterQuality, null);
			}
		}

		public static string GetLocalizedDisplayName(ScaleToFitOption option)
		{
			switch (option)
			{
				case ScaleToFitOption.NoScaling:
					return WebControlResources.ScaleToFitOptionDisplayNameNoScaling;
				case ScaleToFitOption.FitColumns:
					return WebControlResources.ScaleToFitOptionDisplayNameFitColumns;
				case ScaleToFitOption.FitRows:
					return WebControlResources.ScaleToFitOptionDisplayNameFitRows;
				case ScaleToFitOption.FitPage:
					return WebControlResources.ScaleToFitOptionDisplayNameFitPage;
			}

			throw new ArgumentOutOfRangeException("option", option, null);
		}

		/// <summary>
		/// Named margins go through MmToPixels, which rounds: Narrow 5 mm is 18.9 and becomes 19
		/// pixels, Normal 10 mm gives 38 and Wide 20 mm gives 76. None and any unlisted value give
		/// 0 instead of throwing.
		/// </summary>
		public static int GetMarginWidthInPixels(SheetMargin margin)
		{
			switch (margin)
			{
				case SheetMargin.None:
					return 0;
				case SheetMargin.Narrow:
					return MmToPixels(5);
				case SheetMargin.Normal:
					return MmToPixels(10);
				case SheetMargin.Wide:
					return MmToPixels(20);
			}

			return 0;
		}

		/// <summary>
		/// Unlisted papers fall back to A4. Each side is mm × 96 / 25.4 truncated by the int cast:
		/// A4 width 210 gives 793.7, so 793, and height 297 gives 1122.5, so 1122; landscape
		/// returns 1122 by 793.
		/// </summary>
		public static Size GetPixelSizeForPaper(PaperSize paperSize, bool landscape = false)
		{
			var measureInMm = PaperSizes.ContainsKey(paperSize) ? PaperSizes[paperSize] : PaperSizes[PaperSize.A4];
			Size sizeInPixels = new Size(
				(int)(measureInMm.Width * Dpi / MillimetersPerInch),
				(int)(measureInMm.Height * Dpi / MillimetersPerInch));
			if (landscape == false)
			{
				return sizeInPixels;
			}
			return new Size(sizeInPixels.Height, sizeInPixels.Width);
		}

		/// <summary>
		/// GetRasterDpi and GetRasterQuality are inverses over the four qualities; any other value
		/// in either direction throws the exception built by ExceptionHelper.InvalidOperation.
		/// </summary>
		public static int GetRasterDpi(RasterQuality rasterQuality)
		{
			switch (rasterQuality)
			{
				case RasterQuality.Low:
					return ExportSettings.Dpi;
				case RasterQuality.Good:
					return 192;
				case RasterQuality.Excellent:
					return 300;
				case RasterQuality.Extraordinary:
					return 600;
				default:
					throw Internal.Utilities.ExceptionHelper.InvalidOperation("Attempt to read Raster DPI with unknown rasterQuality value: '{0}'", rasterQuality);
			}
		}

		/// <summary>
		/// Only the four exact DPI values are accepted, so 200 throws rather than mapping to the
		/// nearest quality.
		/// </summary>
		public static RasterQuality GetRasterQuality(int rasterDpi)
		{
			switch (rasterDpi)
			{
				case ExportSettings.Dpi:
					return RasterQuality.Low;
				case 192:
					return RasterQuality.Good;
				case 300:
					return RasterQuality.Excellent;
				case 600:
					return RasterQuality.Extraordinary;
				default:
					throw Internal.Utilities.ExceptionHelper.InvalidOperation("Attempt to read Raster Quality with unknown rasterDpi value: '{0}'", rasterDpi);
			}
		}

		/// <summary>
		/// Each With method returns a new instance through With. Enums are written by name so that
		/// GetEnumValue in the bundle constructor reads them back, and nested settings and sizes
		/// are written as their own bundles.
		/// </summary>
		public ExportSettings WithActivePreparedExportReport(Guid id)
		{
			// The Guid is stored as text, the same form ToBundle writes and TryGetGuid reads.
			return this.With("activePreparedExportReportId", id.ToString());
		}

		public ExportSettings WithDetailsOnDemandSetting(VisualizationExportSettings visualizationSettings)
		{
			return this.With("detailsOnDemand", visualizationSettings.ToBundle());
		}

		public ExportSettings WithLandscapeOrientation(bool useLandscapeOrientation)
		{
			return this.With("useLandscapeOrientation", useLandscapeOrientation);
		}

		public ExportSettings WithMargin(SheetMargin sheetMargin)
		{
			return this.With("margin", sheetMargin.ToString());
		}

		/// <summary>
		/// The indexes go in as an ArrayList, which the bundle constructor reads back with
		/// GetIntegerArray.
		/// </summary>
		public ExportSettings WithPageIndexes(params int[] pageIndexes)
		{
			return this.With("pageIndexes", new System.Collections.ArrayList(pageIndexes));
		}

		public ExportSettings WithPaperSize(PaperSize paperSize)
		{
			return this.With("paper", paperSize.ToString());
		}

		public ExportSettings WithProportions(Proportions proportions)
		{
			return this.With("proportions", proportions.ToString());
		}

		public ExportSettings WithRasterQuality(RasterQuality rasterQuality)
		{
			return this.With("rasterQuality", rasterQuality.ToString());
		}

		public ExportSettings WithResetFiltering(bool resetFiltering)
		{
			return this.With("resetFiltering", resetFiltering);
		}

		public ExportSettings WithResetMarking(bool resetMarking)
		{
			return this.With("resetMarking", resetMarking);
		}

		public ExportSettings WithShowAnnotations(bool showAnnotations)
		{
			return this.With("showAnnotations", showAnnotations);
		}

		public ExportSettings WithShowAnnotationsThreeState(Visibility showAnnotationsThreeState)
		{
			return this.With("showAnnotationsThreeState", showAnnotationsThreeState);
		}

		public ExportSettings WithShowDate(bool showDate)
		{
			return this.With("showDate", showDate);
		}

		public ExportSettings WithShowPageNumbers(bool showPageNumber)
		{
			return this.With("showPageNumbers", showPageNumber);
		}

		public ExportSettings WithShowTitle(bool showTitle)
		{
			return this.With("showTitle", showTitle);
		}

		public ExportSettings WithUnfoldPages(bool unfoldPages)
		{
			return this.With("unfoldPages", unfoldPages);
		}

		public ExportSettings WithWhatToExport(WhatToExport whatToExport)
		{
			return this.With("whatToExport", whatToExport.ToString());
		}

		public ExportSettings WithVisualizationAreaSizeUI(Size visualizationAreaSizeUI)
		{
			return this.With("visualizationAreaSizeUI", visualizationAreaSizeUI.ToBundle());
		}

		public ExportSettings WithVisualizationSettings(VisualizationExportSettings visualizationSettings)
		{
			return this.With("activeVisualization", visualizationSettings.ToBundle());
		}

		/// <summary>
		/// Returns the size of the visualization area inside the sheet content area and, through
		/// scale, the factor to apply to it. Both sides of sheetContentSize are divided by, so they
		/// are expected to be non-zero.
		/// </summary>
		[Internal.DoNotUseOutsideAssembly]
		internal Size GetVisualizationAreaSize(Size sheetContentSize, out float scale)
		{
			scale = 1.0f;
			var sheetAspectRatio = (float)sheetContentSize.Width / sheetContentSize.Height;
			switch (this.proportions)
			{
				case Proportions.AsOnScreen:
					var aspectRatio = (float)visualizationAreaSizeUI.Width / visualizationAreaSizeUI.Height;

					// AsOnScreen keeps the on-screen aspect ratio and fills the sheet in the
					// limiting direction. With content 1000×800 (ratio 1.25) and UI 1024×768
					// (ratio 1.333) the width limits: scale is 1024/1000 = 1.024 and the area is
					// 1000×750.
					if (aspectRatio > sheetAspectRatio)
					{
						scale = (float)visualizationAreaSizeUI.Width / sheetContentSize.Width;
						return Size.Round(new SizeF(sheetContentSize.Width, sheetContentSize.Width / aspectRatio));
					}

					// Otherwise the height limits, also when the ratios are equal: UI 800×800 on
					// content 1000×800 gives scale 800/800 = 1 and an area of 800×800.
					scale = (float)visualizationAreaSizeUI.Height / sheetContentSize.Height;
					return Size.Round(new SizeF(sheetContentSize.Height * aspectRatio, sheetContentSize.Height));
				// FitToSheet uses the whole content area with the stored scale and ignores the
				// on-screen size.
				case Proportions.FitToSheet:
					scale = this.visualizationAreaScale;
					return sheetContentSize;
				// Custom fits the stored aspect ratio the same way AsOnScreen fits the screen
				// ratio, but takes scale from the settings: ratio 2 on 1000×800 gives 1000×500.
				case Proportions.Custom:
					scale = this.visualizationAreaScale;
					if (visualizationAreaAspectRatio > sheetAspectRatio)
					{
						return Size.Round(new SizeF(sheetContentSize.Width, sheetContentSize.Width / visualizationAreaAspectRatio));
					}

					return Size.Round(new SizeF(sheetContentSize.Height * visualizationAreaAspectRatio, sheetContentSize.Height));
			}

			// Reached only for a proportions value that none of the cases names.
			throw Internal.Utilities.ExceptionHelper.Argument("Unexpected proportions.");
		}

		/// <summary>
		/// Does the same as With on the visualizationAreaSizeUI key: a new instance whose only
		/// change is the on-screen area size.
		/// </summary>
		[Internal.DoNotUseOutsideAssembly]
		internal ExportSettings Resize(Size vizAreaSizeUI)
		{
			var bundle = this.ToBundle();
			bundle["visualizationAreaSizeUI"] = vizAreaSizeUI.ToBundle();
			return new ExportSettings(bundle);
		}

		/// <summary>
		/// Writes every field under the key the bundle constructor reads; enums and the Guid go out
		/// as strings, nested settings and sizes as nested bundles. A field written here without a
		/// matching read in that constructor is dropped by the next With.
		/// </summary>
		[Internal.DoNotUseOutsideAssembly]
		internal JsonBundle ToBundle()
		{
			return new JsonBundle
			{
				["useLandscapeOrientation"] = this.useLandscapeOrientation,
				["paper"] = this.paper.ToString(),
				["pageIndexes"] = this.pageIndexes,
				["whatToExport"] = this.whatToExport.ToString(),
				["margin"] = this.margin.ToString(),
				["rasterQuality"] = this.rasterQuality.ToString(),
				["proportions"] = this.Proportions.ToString(),
				["visualizationAreaAspectRatio"] = this.visualizationAreaAspectRatio,
				["visualizationAreaScale"] = this.visualizationAreaScale,
				["visualizationAreaSizeUI"] = this.visualizationAreaSizeUI.ToBundle(),
				["unfoldPages"] = this.unfoldPages,
				["showTitle"] = this.showTitle,
				["activeVisualization"] = this.visualizationSettings.ToBundle(),
				["detailsOnDemand"] = this.detailsOnDemandSettings.ToBundle(),
				["showPageNumbers"] = this.showPageNumbers,
				["showDate"] = this.showDate,
				["showAnnotations"] = this.showAnnotations,
				["showAnnotationsThreeState"] = this.showAnnotationsThreeState.ToString(),
				["resetMarking"] = this.resetMarking,
				["resetFiltering"] = this.resetFiltering,
				["activePreparedExportReportId"] = this.activePreparedExportReportId.ToString()
			};
		}

		/// <summary>
		/// Convert.ToInt32 rounds to the nearest integer, with halves going to the even one, unlike
		/// the truncating cast in GetPixelSizeForPaper.
		/// </summary>
		private static int MmToPixels(double mm)
		{
			return Convert.ToInt32(mm * ExportSettings.Dpi / ExportSettings.MillimetersPerInch);
		}

		/// <summary>
		/// The returned instance re-reads every field from the bundle and differs from this one
		/// only at key.
		/// </summary>
		private ExportSettings With(string key, object value)
		{
			var bundle = this.ToBundle();
			bundle[key] = value;
			return new ExportSettings(bundle);
		}

		/// <summary>
		/// Scope of an export, stored in bundles by member name.
		/// </summary>
		public enum WhatToExport
		{
			ActiveVisualization,
			ActivePage,
			WholeAnalysis,
			SelectedPages,
			DetailsOnDemand,
			PreparedExportReport,
		}
	}
}
