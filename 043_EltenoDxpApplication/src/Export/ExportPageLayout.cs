/*
 * Computes where each part of an exported page is drawn: the page title, the footer, the filter
 * list, each visual's content and title, optional descriptions, and a drawing scale. All of this
 * is done in the constructor. CalculateBounds first takes the header, footer and filters out of
 * pageBounds and leaves the rest in visualBounds; CalculateVisualBounds then places the visuals
 * inside that area. In WYSIWYG mode each visual gets its position from the page layout and one
 * shared scale is used. Otherwise each visual is given the whole area, with its own description
 * and scale. After construction the getters only read the stored rectangles, and Dispose releases
 * the four text styles passed in.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Math = System.Math;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Export
{
	internal class ExportPageLayout : IDisposable
	{
		/// <summary>
		/// The filter list may take at most this fraction of the page height. CalculateBounds
		/// writes 0.3 as a literal, so changing this constant alone does not change the layout.
		/// </summary>
		public const double MaxFilterPercent = 0.3;

		private readonly TextStyle bodyTextStyle;

		private readonly TextStyle heading1;

		private readonly TextStyle heading2;

		private readonly TextStyle heading3;

		private readonly Rectangle pageBounds;

		/// <summary>
		/// Filled only outside WYSIWYG mode; when empty, GetScale returns the shared scale field.
		/// </summary>
		private readonly Dictionary<Visual, float> scalePerVisual;

		/// <summary>
		/// Content rectangle of each visual, with its title strip and description excluded.
		/// </summary>
		private readonly Dictionary<Visual, Rectangle> singleVisualBounds;

		/// <summary>
		/// Filled only outside WYSIWYG mode, for visualizations with a non-empty description when
		/// descriptions are included.
		/// </summary>
		private readonly Dictionary<Visual, Rectangle> singleVisualDescriptionBounds;

		private readonly Dictionary<Visual, Rectangle> singleVisualDescriptionHeaderBounds;

		/// <summary>
		/// Filled only in WYSIWYG mode, for visuals whose ShowTitle is set; other visuals fall back
		/// to the default header bounds.
		/// </summary>
		private readonly Dictionary<Visual, Rectangle> singleVisualHeaderBounds;

		/// <summary>
		/// Not readonly, because UpdateFilterPositions replaces the whole dictionary each time a
		/// filter is added.
		/// </summary>
		private Dictionary<FilterPrintSetting, Rectangle> filterBounds;

		private Rectangle filterHeaderBounds;

		private Rectangle pageFooterBounds;

		private Rectangle pageHeaderBounds;

		/// <summary>
		/// Changed only in WYSIWYG mode with scaling, where GetScaledVisualBounds writes it through
		/// its out parameter.
		/// </summary>
		private float scale = 1f;

		/// <summary>
		/// Set only outside WYSIWYG mode, where every visual starts from this full-area rectangle.
		/// </summary>
		private Rectangle singleVisualDefaultBounds;

		private Rectangle singleVisualDefaultHeaderBounds;

		private Rectangle visualBounds;

		private DisposeTracker disposeTracker;

		public TextStyle DescriptionHeadingTextStyle
		{
			get
			{
				return heading3;
			}
		}

		public TextStyle PageFooterTextStyle
		{
			get
			{
				return heading2;
			}
		}

		public TextStyle DescriptionTextStyle
		{
			get
			{
				return bodyTextStyle;
			}
		}

		/// <summary>
		/// True if at least one visual got a description; each visual still has to be checked
		/// before calling GetDescriptionBounds.
		/// </summary>
		public bool DrawDescription
		{
			get
			{
				return singleVisualDescriptionBounds.Count > 0;
			}
		}

		public bool DrawFilterSettings
		{
			get
			{
				return filterBounds.Count > 0;
			}
		}

		/// <summary>
		/// The header stays empty unless page titles are included, and its zero height then adds
		/// nothing to the offsets in CalculateBounds.
		/// </summary>
		public bool DrawPageHeader
		{
			get
			{
				return !pageHeaderBounds.IsEmpty;
			}
		}

		public bool DrawPageFooter
		{
			get
			{
				return !pageFooterBounds.IsEmpty;
			}
		}

		public Rectangle FilterHeaderBounds
		{
			get
			{
				return filterHeaderBounds;
			}
		}

		public Rectangle PageFooterBounds
		{
			get
			{
				return pageFooterBounds;
			}
		}

		public TextStyle FilterHeadingTextStyle
		{
			get
			{
				return heading3;
			}
		}

		public TextStyle FilterTextStyle
		{
			get
			{
				return bodyTextStyle;
			}
		}

		public Rectangle PageBounds
		{
			get
			{
				return pageBounds;
			}
		}

		public Rectangle PageHeaderBounds
		{
			get
			{
				return pageHeaderBounds;
			}
		}

		public TextStyle PageHeadingTextStyle
		{
			get
			{
				return heading1;
			}
		}

		public float Scale
		{
			get
			{
				return scale;
			}
		}

		public TextStyle VisualHeadingTextStyle
		{
			get
			{
				return heading2;
			}
		}

		public Rectangle VisualizationAreaBounds
		{
			get
			{
				return visualBounds;
			}
		}

		/// <summary>
		/// The order matters: CalculateBounds must run first, because CalculateVisualBounds reads
		/// the visualBounds it leaves. The text styles become owned by this object and are disposed
		/// with it.
		/// </summary>
		public ExportPageLayout(Page page, Rectangle pageBounds, ExportSettings settings, IList<FilterPrintSetting> filterSettings, bool showFilters, bool useScaling, TextStyle heading1, TextStyle heading2, TextStyle heading3, TextStyle body)
		{
			disposeTracker = DisposeTrackerLog<ExportPageLayout>.CreateDisposeTracker();
			this.heading1 = heading1;
			this.heading2 = heading2;
			this.heading3 = heading3;
			bodyTextStyle = body;
			this.pageBounds = pageBounds;
			filterBounds = new Dictionary<FilterPrintSetting, Rectangle>();
			singleVisualBounds = new Dictionary<Visual, Rectangle>();
			singleVisualHeaderBounds = new Dictionary<Visual, Rectangle>();
			singleVisualDescriptionHeaderBounds = new Dictionary<Visual, Rectangle>();
			singleVisualDescriptionBounds = new Dictionary<Visual, Rectangle>();
			scalePerVisual = new Dictionary<Visual, float>();
			singleVisualDefaultBounds = Rectangle.Empty;
			singleVisualDefaultHeaderBounds = Rectangle.Empty;
			CalculateBounds(settings, filterSettings, showFilters);
			CalculateVisualBounds(settings, page, useScaling);
		}

		/// <summary>
		/// Divides by the scale, so a scale below 1 enlarges the rectangle: scale 0.5 turns (10,
		/// 20, 100, 50) into (20, 40, 200, 100).
		/// </summary>
		public static Rectangle GetScaledBounds(float scale, Rectangle bounds)
		{
			return new Rectangle((int)(bounds.X / scale), (int)(bounds.Y / scale), (int)(bounds.Width / scale), (int)(bounds.Height / scale));
		}

		/// <summary>
		/// The dictionary indexer throws KeyNotFoundException for a visual that was given no
		/// description.
		/// </summary>
		public Rectangle GetDescriptionBounds(Visual visual)
		{
			return singleVisualDescriptionBounds[visual];
		}

		public Rectangle GetDescriptionHeaderBounds(Visual visual)
		{
			return singleVisualDescriptionHeaderBounds[visual];
		}

		public Rectangle GetFilterBounds(FilterPrintSetting filter)
		{
			if (filterBounds.ContainsKey(filter))
			{
				return filterBounds[filter];
			}
			return Rectangle.Empty;
		}

		/// <summary>
		/// An empty dictionary means WYSIWYG mode, which uses one shared scale; otherwise a visual
		/// that was not laid out throws KeyNotFoundException.
		/// </summary>
		public float GetScale(Visual visual)
		{
			if (scalePerVisual.Count == 0)
			{
				return scale;
			}
			return scalePerVisual[visual];
		}

		/// <summary>
		/// The default bounds are returned only when no visual was placed at all.
		/// </summary>
		public Rectangle GetVisualBounds(Visual visual)
		{
			if (singleVisualBounds.Count == 0)
			{
				return singleVisualDefaultBounds;
			}
			return singleVisualBounds[visual];
		}

		public Rectangle GetVisualBounds()
		{
			return singleVisualDefaultBounds;
		}

		/// <summary>
		/// Falls back to the default header, which is empty in WYSIWYG mode and when visualization
		/// titles are not included.
		/// </summary>
		public Rectangle GetVisualHeaderBounds(Visual visual)
		{
			Rectangle value;
			if (!singleVisualHeaderBounds.TryGetValue(visual, out value))
			{
				value = singleVisualDefaultHeaderBounds;
			}
			return value;
		}

		public Rectangle GetVisualHeaderBounds()
		{
			return singleVisualDefaultHeaderBounds;
		}

		/// <summary>
		/// Combines the header and content into one rectangle that runs from the header's top to
		/// the content's bottom, using the content's horizontal extent. With scaleHeader, the
		/// header is first divided by the visual's scale to match scaled content: header Y 40 at
		/// scale 0.5 becomes 80.
		/// </summary>
		public Rectangle GetVisualBoundsIncludingTitle(Visual visual, bool scaleHeader)
		{
			Rectangle visualBounds = GetVisualBounds(visual);
			Rectangle visualHeaderBounds = GetVisualHeaderBounds(visual);
			float scale = GetScale(visual);
			Rectangle rectangle = visualHeaderBounds;
			if (scaleHeader)
			{
				rectangle = GetScaledBounds(scale, visualHeaderBounds);
			}
			return new Rectangle(visualBounds.X, rectangle.Y, visualBounds.Width, visualBounds.Bottom - rectangle.Top);
		}

		/// <summary>
		/// The text styles given to the constructor are disposed here, so callers must not use them
		/// after this.
		/// </summary>
		public void Dispose()
		{
			DisposeTracker.DisposeAndClear(ref disposeTracker);
			heading1?.Dispose();
			heading2?.Dispose();
			heading3?.Dispose();
			bodyTextStyle?.Dispose();
		}

		/// <summary>
		/// Without UseEntirePage, the area is fitted to the page's aspect ratio, and the scale is
		/// the fitted width divided by the page width, capped at 1. Fitted width 400 and page width
		/// 800 give scale 0.5, and the bounds are doubled. With UseEntirePage, the page is widened
		/// or heightened to match the paper's ratio instead: paper 1000x500 and page 800x600 give a
		/// page width of floor(600 × 2) = 1200 and a scale of 1000/1200 ≈ 0.83. The origin is then
		/// divided by that scale, and the size becomes the adjusted page size.
		/// </summary>
		private static Rectangle GetScaledVisualBounds(ExportSettings settings, Size pageSize, Rectangle paperBounds, out float scaleForThisVisual)
		{
			Rectangle result;
			if (!settings.UseEntirePage)
			{
				paperBounds = PrintAndExportHelper.GetBoundsWithPreservedAspectRatio(paperBounds, pageSize);
				scaleForThisVisual = Math.Min(1f, (float)paperBounds.Width / (float)pageSize.Width);
				result = GetScaledBounds(scaleForThisVisual, paperBounds);
			}
			else
			{
				double paperAspectRatio = (double)paperBounds.Width / (double)paperBounds.Height;
				double pageAspectRatio = (double)pageSize.Width / (double)pageSize.Height;
				if (paperAspectRatio > pageAspectRatio)
				{
					pageSize.Width = (int)Math.Floor((double)pageSize.Height * paperAspectRatio);
				}
				else
				{
					pageSize.Height = (int)Math.Floor((double)pageSize.Width / paperAspectRatio);
				}
				scaleForThisVisual = Math.Min(1f, (float)paperBounds.Width / (float)pageSize.Width);
				result = new Rectangle((int)((float)paperBounds.X / scaleForThisVisual), (int)((float)paperBounds.Y / scaleForThisVisual), pageSize.Width, pageSize.Height);
			}
			return result;
		}

		/// <summary>
		/// Y always moves down by the full height, while Height stops at zero instead of going
		/// negative.
		/// </summary>
		private static Rectangle RemoveFromTop(Rectangle rectangle, int height)
		{
			return new Rectangle(rectangle.X, rectangle.Y + height, rectangle.Width, Math.Max(0, rectangle.Height - height));
		}

		private void CalculateBounds(ExportSettings settings, IList<FilterPrintSetting> filterSettings, bool showFilters)
		{
			// The header starts 2 pixels below the page top and is the heading text height plus 4
			// tall.
			if (settings.IncludePageTitles)
			{
				pageHeaderBounds = new Rectangle(pageBounds.Left, pageBounds.Top + 2, pageBounds.Width - pageBounds.Left, PageHeadingTextStyle.Height + 4);
			}
			// Holds the lowest Y coordinate still free for visuals; the footer and filters each
			// move it up.
			int availableBottom = pageBounds.Bottom;
			if (settings.IncludePageFooter)
			{
				// The footer is a 30-pixel strip at the bottom, narrowed to the measured text
				// width plus 5% and centred. A 600-wide strip with 200-wide text becomes 210 wide,
				// shifted right by 195.
				pageFooterBounds = new Rectangle(pageBounds.Left, pageBounds.Bottom - 30, pageBounds.Width - pageBounds.Left, 30);
				int width = Math.Min(PageFooterBounds.Width, (int)(Math.Ceiling(MeasureString(settings.PageFooter, PageFooterTextStyle.Font, pageFooterBounds).Width) * 1.05));
				pageFooterBounds.Offset((pageFooterBounds.Width - width) / 2, 0);
				pageFooterBounds.Width = width;
				availableBottom -= 30;
			}
			// Filters are stacked upward from the bottom within a budget of 30% of the page
			// height, and the loop stops at the first filter that does not fit. Each new filter
			// moves the earlier ones up by its own height, so the list order is kept from top to
			// bottom and the last filter placed sits lowest.
			if (settings.IncludeFilterSettings && showFilters)
			{
				int filtersHeight = 0;
				Rectangle rect = new Rectangle(0, 0, pageBounds.Width, (int)Math.Ceiling((double)pageBounds.Height * 0.3));
				Rectangle bounds = rect;
				for (int i = 0; i < filterSettings.Count; i++)
				{
					// Measuring against only the space left in the budget lets LineLimit drop
					// lines that would not fit.
					bounds.Height = rect.Height - filtersHeight;
					int height = Size.Ceiling(MeasureString(filterSettings[i].Text, FilterTextStyle.Font, bounds)).Height;
					if (filtersHeight + height > rect.Height)
					{
						break;
					}
					UpdateFilterPositions(height);
					availableBottom -= height;
					filterBounds.Add(filterSettings[i], new Rectangle(pageBounds.Left, availableBottom + filtersHeight, pageBounds.Width - pageBounds.Left, height));
					filtersHeight += height;
				}
				// The filter heading sits just above the topmost filter and is placed even when no
				// filter fitted.
				filterHeaderBounds = new Rectangle(pageBounds.Left, availableBottom - FilterHeadingTextStyle.Height, pageBounds.Width - pageBounds.Left, FilterTextStyle.Height);
				availableBottom = filterHeaderBounds.Y;
			}
			// The visual area is inset 2 pixels on the left and is 4 pixels narrower. It starts
			// below the page header and ends 10 pixels above the space used by the footer and
			// filters.
			visualBounds = new Rectangle(pageBounds.Left + 2, pageBounds.Top + PageHeaderBounds.Height, pageBounds.Width - 4, availableBottom - pageBounds.Top - PageHeaderBounds.Height - 10);
		}

		/// <summary>
		/// Text longer than 10000 characters is cut before measuring. A 1x1 bitmap only provides a
		/// graphics context. LineLimit with word trimming counts only whole lines that fit in
		/// bounds.
		/// </summary>
		private static SizeF MeasureString(string text, SfFont font, Rectangle bounds)
		{
			if (text.Length > 10000)
			{
				text = text.Substring(0, 10000);
			}
			using (SfBitmap SfBitmap = new SfBitmap(1, 1))
			{
				using (SfGraphics SfGraphics = SfGraphics.FromImage(SfBitmap))
				{
					using (SfStringFormat SfStringFormat = new SfStringFormat())
					{
						SfStringFormat.FormatFlags = SfStringFormatFlags.LineLimit;
						SfStringFormat.Trimming = SfStringTrimming.Word;
						return SfGraphics.MeasureString(text, font, bounds.Size, SfStringFormat);
					}
				}
			}
		}

		private void CalculateVisualBounds(ExportSettings settings, Page page, bool useScaling)
		{
			List<Visual> visualsToExportFromPage = PrintAndExportHelper.GetVisualsToExportFromPage(page, settings.Scope);
			// In WYSIWYG mode the page's own arrangement is reproduced inside the visual area. If
			// the page reports no size, the area's size is used instead.
			if (settings.IsWysiwyg)
			{
				Size originalPageSize = GetOriginalPageSize(page);
				if (originalPageSize.IsEmpty)
				{
					originalPageSize = visualBounds.Size;
				}
				Rectangle rectangle;
				if (useScaling)
				{
					rectangle = GetScaledVisualBounds(settings, originalPageSize, visualBounds, out scale);
				}
				else
				{
					rectangle = visualBounds;
					if (!settings.UseEntirePage)
					{
						originalPageSize = GetOriginalPageSizeWithPreservedAspectRatio(page);
						if (originalPageSize.IsEmpty)
						{
							originalPageSize = visualBounds.Size;
						}
						rectangle = PrintAndExportHelper.GetBoundsWithPreservedAspectRatio(rectangle, originalPageSize);
					}
				}
				foreach (Visual item in visualsToExportFromPage)
				{
					// Each visual's content loses 14 pixels of height: a 4-pixel gap and a
					// 10-pixel bottom margin. A visual with a title also gives up a strip at its
					// top for that title.
					Rectangle visualBounds = page.GetVisualBounds(item, rectangle);
					Rectangle bounds = new Rectangle(visualBounds.Left, visualBounds.Top, visualBounds.Width, Math.Max(0, visualBounds.Height - 4 - 10));
					if (item.ShowTitle)
					{
						Rectangle titleBounds = new Rectangle(visualBounds.Left, visualBounds.Top, visualBounds.Width, VisualHeadingTextStyle.Height);
						singleVisualHeaderBounds.Add(item, titleBounds);
						bounds.Y = titleBounds.Bottom + 4;
						bounds.Height = Math.Max(0, bounds.Height - titleBounds.Height);
					}
					singleVisualBounds.Add(item, bounds);
				}
			}
			else
			{
				// Outside WYSIWYG mode every visual is offered the same full area, starting 4
				// pixels lower and 14 pixels shorter.
				singleVisualDefaultBounds = new Rectangle(visualBounds.Left, visualBounds.Top + 4, visualBounds.Width, visualBounds.Height - 4 - 10);
				if (settings.IncludeVisualizationTitles)
				{
					singleVisualDefaultHeaderBounds = new Rectangle(visualBounds.Left, visualBounds.Top, visualBounds.Width, VisualHeadingTextStyle.Height);
				}
				foreach (Visual visual in visualsToExportFromPage)
				{
					// The title height is subtracted here, and it is 0 when visualization titles
					// are not included.
					Rectangle visualArea = RemoveFromTop(singleVisualDefaultBounds, singleVisualDefaultHeaderBounds.Height);
					if (settings.IncludeVisualizationDescriptions)
					{
						Visualization visualization = visual.As<Visualization>();
						if (visualization != null && visualization.Description.Length > 0)
						{
							// The description is measured within a quarter of the visual's height
							// and taken from its bottom. With a height of 400, a 40-pixel
							// description and a 20-pixel heading, the height becomes 400 − 3 − 20
							// − 40 = 337, and the heading is placed 10 pixels below that.
							Rectangle rect = new Rectangle(0, 0, visualArea.Width, (int)Math.Ceiling((double)visualArea.Height * 0.25));
							SizeF sizeF = MeasureString(visualization.Description, DescriptionTextStyle.Font, rect);
							int descriptionHeight = (int)Math.Ceiling(sizeF.Height);
							int height = DescriptionHeadingTextStyle.Height;
							visualArea.Height = visualArea.Height - 3 - height - descriptionHeight;
							Rectangle descriptionHeaderBounds = new Rectangle(visualArea.Left, visualArea.Bottom + 10, visualArea.Width, height);
							singleVisualDescriptionHeaderBounds.Add(visual, descriptionHeaderBounds);
							Rectangle descriptionBounds = new Rectangle(visualArea.Left, descriptionHeaderBounds.Y + descriptionHeaderBounds.Height + 3, visualArea.Width, descriptionHeight);
							singleVisualDescriptionBounds.Add(visual, descriptionBounds);
						}
					}
					Rectangle paperBounds = Rectangle.Empty;
					Size originalVisualSize = GetOriginalVisualSize(page, visual, visualArea.Size, settings);
					// The aspect ratio is not preserved with UseEntirePage or for
					// details-on-demand, and an empty fitted result falls back to the whole area.
					if (!settings.UseEntirePage && settings.Scope != ExportScope.DetailsOnDemand)
					{
						paperBounds = PrintAndExportHelper.GetBoundsWithPreservedAspectRatio(visualArea, originalVisualSize);
					}
					if (paperBounds.IsEmpty)
					{
						paperBounds = visualArea;
					}
					float scaleForThisVisual = 1f;
					// Details-on-demand is never scaled and keeps scale 1.
					if (useScaling && settings.Scope != ExportScope.DetailsOnDemand)
					{
						paperBounds = GetScaledVisualBounds(settings, originalVisualSize, paperBounds, out scaleForThisVisual);
					}
					scalePerVisual.Add(visual, scaleForThisVisual);
					singleVisualBounds.Add(visual, paperBounds);
				}
			}
		}

		private static Size GetOriginalPageSize(Page page)
		{
			// The page is asked for its visualization area size relative to a fixed 800x600
			// reference size.
			return page.ComputeVisualizationAreaSizeForExport(new Size(800, 600));
		}

		private Size GetOriginalPageSizeWithPreservedAspectRatio(Page page)
		{
			Size originalPageSize = GetOriginalPageSize(page);
			// Fits the page's original size into visualBounds while keeping its aspect ratio, and
			// keeps only the fitted size.
			originalPageSize = PrintAndExportHelper.GetBoundsWithPreservedAspectRatio(visualBounds, originalPageSize).Size;
			return originalPageSize;
		}

		/// <summary>
		/// Returns the size of the visual on the unscaled page, reduced on both sides by the panel
		/// margin minus the canvas margin and by the title bar height when a title is shown, never
		/// below 0. With margins 10 and 4, a width of 300 becomes 288. Details-on-demand uses the
		/// fallback size instead.
		/// </summary>
		private static Size GetOriginalVisualSize(Page page, Visual visual, Size fallbackPageSize, ExportSettings settings)
		{
			if (settings.Scope == ExportScope.DetailsOnDemand)
			{
				return fallbackPageSize;
			}
			Size originalPageSize = GetOriginalPageSize(page);
			if (originalPageSize.IsEmpty)
			{
				originalPageSize = fallbackPageSize;
			}
			Size size = page.GetVisualBounds(visual, new Rectangle(Point.Empty, originalPageSize)).Size;
			int plotPanelMargin = StyleManager.GetPlotPanelMargin();
			int plotCanvasMargin = StyleManager.GetPlotCanvasMargin();
			int sideMargin = plotPanelMargin - plotCanvasMargin;
			size.Height = Math.Max(0, size.Height - 2 * sideMargin);
			size.Width = Math.Max(0, size.Width - 2 * sideMargin);
			if (visual.ShowTitle)
			{
				int visualizationTitleBarHeight = StyleManager.GetVisualizationTitleBarHeight();
				size.Height = Math.Max(0, size.Height - visualizationTitleBarHeight);
			}
			return size;
		}

		/// <summary>
		/// Builds a new dictionary with every placed filter moved up by filterHeight, which leaves
		/// room below them for the filter being added.
		/// </summary>
		private void UpdateFilterPositions(int filterHeight)
		{
			Dictionary<FilterPrintSetting, Rectangle> dictionary = new Dictionary<FilterPrintSetting, Rectangle>();
			foreach (KeyValuePair<FilterPrintSetting, Rectangle> item in filterBounds)
			{
				dictionary.Add(item.Key, new Rectangle(item.Value.X, item.Value.Y - filterHeight, item.Value.Width, item.Value.Height));
			}
			filterBounds = dictionary;
		}
	}
}
