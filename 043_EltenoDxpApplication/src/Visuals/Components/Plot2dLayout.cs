/*
 * Lays out one page of a 2D plot as a grid of trellis panels, with page areas such as trellis
 * headers around the grid and panel areas attached to every panel. Layout must run before any
 * rendering or hit testing. It builds a PageLayout, which turns the page size, margins and area
 * spans into a panel size. A PositionedPage then places each panel and the draw areas of its panel
 * areas, and AddPanel gives each panel its rows, mappers and layer layout. The panels list,
 * pageLayout, bounds and renderedPlotAreas are shared state that the render and interaction code
 * in the other parts of this class read afterwards.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Application.Visuals.Labels;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Application.Visuals.MapComponents;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;

namespace Elteno.Dxp.Application.Visuals.Components
{
	using MapChart = Elteno.Dxp.Application.Visuals.Maps.MapChart;

	internal sealed partial class Plot2dLayout
	{
		/// <summary>
		/// Supplies the PlotIssues that receive layout errors and plot messages, and the container
		/// box that every panel box and area box hangs under.
		/// </summary>
		private readonly Plot2dViewContext viewContext;
		/// <summary>
		/// Default is the model passed to the constructor; Layout and RenderHighlight stop early if
		/// it or any per-layer model has an empty view.
		/// </summary>
		private readonly LayerItemCollection<PlotDataModel, PlotDataModel> layerPlotDataModels; // sets the pdms for this plot
		/// <summary>
		/// Rebuilt from scratch by every Layout call, in row-major grid order, so an index here is
		/// the panel's position on the page.
		/// </summary>
		private readonly IList<Plot2dPanel> panels = new List<Plot2dPanel>();

		/// <summary>
		/// Cleared by Layout and refilled while rendering; Pick, Mark, Activate and ZoomAroundPoint
		/// search it when a point misses every panel.
		/// </summary>
		private readonly List<RenderedPlotArea> renderedPlotAreas = new List<RenderedPlotArea>();
		private readonly List<ILayer> layers = new List<ILayer>(); // Not cleared, add as needed

		/// <summary>
		/// Seeded in the constructor with the three trellis headers; AddPageArea appends further
		/// areas but ignores duplicates.
		/// </summary>
		private readonly IList<IPlot2dPageArea> pageAreas;
		private readonly IList<IPlot2dPanelArea> panelAreas;
		/// <summary>
		/// Recreated at the start of each render; RenderHeader adds one tooltip label per drawn
		/// header, and LabelFromPoint searches it.
		/// </summary>
		private IList<RenderedLabel> renderedLabels;
		/// <summary>
		/// Stays null until rendering calls CreateLayerManager, so every use is guarded by a null
		/// check.
		/// </summary>
		private Plot2dLayerManager layerManager;
		/// <summary>
		/// Holds the most recently added IMapLayer; AddPanel hands it to each panel only while it
		/// is active.
		/// </summary>
		private IMapLayer mapLayer;
		/// <summary>
		/// The X and Y providers, when set, give each new panel device mappers sized to its inner
		/// bounds and draw its gridlines.
		/// </summary>
		private IPlot2dPanelMapperProvider primaryXMapperProvider;
		private IPlot2dPanelMapperProvider primaryYMapperProvider;
		/// <summary>
		/// When set, AddPanel lets this provider set the panel's Y mappers, and RenderCore draws
		/// area backgrounds inside each panel.
		/// </summary>
		private IPlot2dPanelMultiMapperProvider primaryYMultiMapperProvider;

		/// <summary>
		/// Null until a Layout call gets past its early checks; RenderHighlight and
		/// RemainingSizeUntilAutoHide test for null before using it.
		/// </summary>
		private PageLayout pageLayout;
		private readonly Trellis trellis;
	
		private RectangleF bounds; // The bounds of the drawn page.
		private int pageIndex; // Index of the current plot page.
		/// <summary>
		/// Set by Activate to the hit panel; CurrentPanel clamps it, so a stale index after a new
		/// layout still resolves to some panel.
		/// </summary>
		private int currentPanelIndex;

		/// <summary>
		/// Creates a new instance of the Plot2dLayout class.
		/// </summary>
		public Plot2dLayout(Plot2dViewContext viewContext, PlotDataModel plotDataModel, Trellis trellis)
		{
			// All three arguments are required; Layout reads the trellis and the default model
			// without further null checks.
			Robustness.ValidateArgumentNotNull("viewContext", viewContext);
			Robustness.ValidateArgumentNotNull("plotDataModel", plotDataModel);
			Robustness.ValidateArgumentNotNull("trellis", trellis);

			// A fresh collection per layout, whose Default is the model given here.
			this.layerPlotDataModels = new LayerItemCollection<PlotDataModel, PlotDataModel>();
			this.layerPlotDataModels.Default = plotDataModel;
			this.viewContext = viewContext;
			this.trellis = trellis;
			this.pageAreas = new List<IPlot2dPageArea>();
			this.panelAreas = new List<IPlot2dPanelArea>();

			// The page and column headers both align to the top and the row header to the right;
			// PageLayout stacks page areas that share a side by their order in its span
			// dictionary.
			this.AddPageArea(new TrellisHeader(this, TrellisHeaderType.Page));
			this.AddPageArea(new TrellisHeader(this, TrellisHeaderType.Column));
			this.AddPageArea(new TrellisHeader(this, TrellisHeaderType.Row));
			// The panel header returns a span only in Panels mode, so in rows/columns mode it
			// takes no room above the panels.
			this.AddPanelArea(new TrellisPanelHeader(this));
			// The union of all panel bounds is computed on first read, and then cached.
			// Each Layout call starts a new cache. With no panels it is RectangleF.Empty.
			this.panelsBounds = new Lazy<RectangleF>(() => this.Panels.Count > 0 ? this.Panels.Select(p => p.OuterBounds).Aggregate(RectangleF.Union) : RectangleF.Empty);
		}

		/// <summary>
		/// Exposes the per-layer models so callers can assign models beyond the default one.
		/// </summary>
		internal LayerItemCollection<PlotDataModel, PlotDataModel> LayerPlotDataModels
		{
			get { return this.layerPlotDataModels; }
		}

		#region Layout

		/// <summary>
		/// Used as the same page margin on all four sides when Layout builds the PageLayout.
		/// </summary>
		private const int plotMargin = 4;
		/// <summary>
		/// When the whole panel grid is narrower or shorter than this many pixels, PageLayout
		/// zeroes the spans of areas that allow auto-hide until the grid reaches it or none are
		/// left.
		/// </summary>
		private const int minimumTrellisPanelSpan = 50;

		/// <summary>
		/// Sets mapper providers used by the Plot2dLayout when creating panels.
		/// </summary>
		public void SetPanelDeviceMapperProviders(IPlot2dPanelMapperProvider xProvider, IPlot2dPanelMapperProvider yProvider)
		{
			// A null argument keeps the provider already set, so one axis can be replaced without
			// touching the other.
			if (xProvider != null)
			{
				this.primaryXMapperProvider = xProvider;
			}

			if (yProvider != null)
			{
				this.primaryYMapperProvider = yProvider;
			}
		}

		/// <summary>
		/// Sets mapper providers used by the Plot2dLayout when creating panels.
		/// </summary>
		public void SetPanelDeviceMapperProviders(IPlot2dPanelMapperProvider xProvider, IPlot2dPanelMultiMapperProvider yProvider)
		{
			// This overload assigns both values unconditionally, so a null clears them; it leaves
			// primaryYMapperProvider as it was.
			this.primaryXMapperProvider = xProvider;
			this.primaryYMultiMapperProvider = yProvider;
		}

		/// <summary>
		/// Adds an area, i.e. something that can be rendered outside of a specific panel.
		/// </summary>
		/// <param name="pageArea"></param>
		public void AddPageArea(IPlot2dPageArea pageArea)
		{
			Robustness.ValidateArgumentNotNull("pageArea", pageArea);

			// Duplicates are skipped because PageLayout adds each area as a dictionary key, and a
			// second Add of the same key would throw.
			if (!this.pageAreas.Contains(pageArea))
			{
				this.pageAreas.Add(pageArea);
			}
		}

		/// <summary>
		/// Adds a panel area, i.e. something that can be rendered in the panel.
		/// </summary>
		/// <param name="panelArea"></param>
		public void AddPanelArea(IPlot2dPanelArea panelArea)
		{
			Robustness.ValidateArgumentNotNull("panelArea", panelArea);

			// Skipped for the same reason as page areas: PageLayout keys its span dictionary by
			// area.
			if (!this.panelAreas.Contains(panelArea))
			{
				this.panelAreas.Add(panelArea);
			}
		}

		/// <summary>
		/// Adds a layer to the Plot2dLayout. The layers are rendered in the same order as they are added
		/// to the Plot2dLayout.
		/// </summary>
		/// <param name="layer">The layer to add.</param>
		public void AddLayer(ILayer layer)
		{
			// There is no duplicate check here, so a layer added twice is laid out and rendered
			// twice per panel.
			this.layers.Add(layer);

			if (layer is IMapLayer)
			{
				// Only one map layer is tracked; adding another map layer replaces the stored one.
				this.mapLayer = (IMapLayer)layer;
			}
		}

		/// <summary>
		/// Removes a layer from the Plot2dLayout if the layer is in the collection.
		/// </summary>
		/// <param name="layer">The layer to remove.</param>
		public void RemoveLayer(ILayer layer)
		{
			// Removal is by equality and does nothing if the layer is absent.
			this.layers.Remove(layer);

			if (layer is IMapLayer)
			{
				// The stored map layer is cleared for any removed IMapLayer, whether or not it is
				// the one currently stored.
				this.mapLayer = null;
			}
		}

		/// <summary>
		/// Determines whether the layout contains a particular layer in its collection.
		/// </summary>
		/// <param name="layer">The layer to check for.</param>
		/// <returns></returns>
		public bool ContainsLayer(ILayer layer)
		{
			return this.layers.Contains(layer);
		}

		internal bool IsTransposed
		{
			get
			{
				// Read from the trellis context on every access; a missing IScaleAxisHost service
				// counts as not transposed.
				IScaleAxisHost host = this.trellis.Context.GetService<IScaleAxisHost>();
				return host != null && host.IsTransposed;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the layout's trellis settings are set to something
		/// other than None.
		/// </summary>
		public bool IsTrellising
		{
			get { return this.trellis.IsTrellising; }
		}

		/// <summary>
		/// Gets the <see cref="viewContext"/>
		/// </summary>
		public Plot2dViewContext ViewContext
		{
			get { return viewContext; }
		}

		private Plot2dPanel CurrentPanel
		{
			// The stored index is clamped to the valid range, e.g. index 7 with 3 panels gives
			// panels[2], and the property is null when there are no panels.
			get { return this.panels.Count > 0 ? this.panels[Math.Max(0, Math.Min(this.currentPanelIndex, this.panels.Count - 1))] : null; }
		}

		/// <summary>
		/// Gets the bounds of the page.
		/// </summary>
		public RectangleF Bounds
		{
			get { return this.bounds; }
		}

		/// <summary>
		/// Replaced with a new Lazy at the start of each Layout call, so PanelsBounds never returns
		/// a union from an earlier layout.
		/// </summary>
		Lazy<RectangleF> panelsBounds;
		/// <summary>
		/// Gets the bounds of the panels.
		/// </summary>
		public RectangleF PanelsBounds
		{
			get { return this.panelsBounds.Value; }
		}

		/// <summary>
		/// Gets the index of the current plot page.
		/// </summary>
		public int PageIndex
		{
			get { return this.pageIndex; }
		}

		/// <summary>
		/// Gets the <see cref="PlotErrorReason" /> of the plot.
		/// </summary>
		public string PlotErrorReason
		{
			get { return this.viewContext.PlotIssues.LayoutErrorReason; }
		}

		public IList<PlotMessage> PlotMessages
		{
			get { return viewContext.PlotIssues.PlotMessages; }
		}
		/// <summary>
		/// Gets the panels laid out in the Plot2dLayout.
		/// </summary>
		public IList<Plot2dPanel> Panels
		{
			get { return this.panels; }
		}

		public IEnumerable<Plot2dPanel> VisiblePanels
		{
			// The filter runs each time the sequence is enumerated, so it always uses the current
			// page bounds; panels that only partly overlap the page count as visible.
			get { return panels.Where(panel => IsVisible(panel.OuterBounds)); }
		}

		/// <summary>
		/// Contains the layouted sizes from the last time Layout() was called.
		/// </summary>
		public PageLayout Sizes
		{
			get { return pageLayout; }
		}

		private Plot2dLayerManager LayerManager
		{
			get { return this.layerManager; }
		}

		/// <summary>
		/// Lays out a page of the plot. This page can consist of one or more panels.
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="bounds"></param>
		/// <param name="pageIndex"></param>
		/// <param name="layoutPanelCallback"></param>
		public void Layout(RenderContext ctx, RectangleF bounds, int pageIndex, LayoutPanelCallback layoutPanelCallback)
		{
			Robustness.ValidateArgumentNotNull("ctx", ctx);

			// Bounds and page index are stored before the early returns, so IsVisible and
			// PageIndex reflect the requested page even when no panels are built.
			this.bounds = bounds;
			this.pageIndex = pageIndex;

			// Any early return below leaves the panel list empty, which makes RenderCore draw the
			// plot messages instead of panels.
			this.panels.Clear();
			this.renderedPlotAreas.Clear();
			this.panelsBounds = new Lazy<RectangleF>(() => this.Panels.Count > 0 ? this.Panels.Select(p => p.OuterBounds).Aggregate(RectangleF.Union) : RectangleF.Empty);

			
			// An empty view in the default model or in any layer model means no panels are created
			// for this page.
			if(this.layerPlotDataModels.Default.HasEmptyView || layerPlotDataModels.Values.Any(pdm => pdm.HasEmptyView))
			{
				return;
			}

			Visualization vis = layerPlotDataModels.Default.Context.GetAncestor<Visualization>();

			// No layout is done while the owning visualization reports altered rendering.
			if(vis != null && vis.HasAlteredRendering())
			{
				return;
			}


			// Bounds.Width and Bounds.Height can be fractional, but these
			// sizes are used to lay out panels that must never overlap,
			// (start at previous panel's end-of-area-1f) therefore we
			// must truncate the fractional parts.
			Size totalOuterMargins = new Size((int)bounds.Size.Width, (int)bounds.Size.Height);
			// Four pixels of margin on every side, taken from plotMargin.
			Margins pageMargins = new Margins(plotMargin);

			// Trellis constants for shorter code
			int columns = this.trellis.GetColumnCount();
			// The column and row counts are the grid size per page, in both trellis modes.
			int rows = this.trellis.GetRowCount();

            // Zero columns or rows, or no pages, is reported as a layout error; PageLayout divides
            // the page size by these counts, so stopping here also keeps it from dividing by zero.
            if (columns == 0 || rows == 0 || !this.trellis.GetHasPages())
            {
				this.ViewContext.PlotIssues.ReportLayoutErrror(Properties.Resources.TrellisPlotNoPanels);
                return;
            }

            // Computes all sizes from the truncated page size and the current page and panel
            // areas, hiding auto-hide areas if the grid is too small.
            this.pageLayout = new PageLayout(ctx, this.trellis, totalOuterMargins, pageMargins, pageAreas, panelAreas);

			// Two distinct messages: this first check is against the whole panel grid and the next
			// one against a single panel, both against the 5 by 5 minimum.
			if (this.pageLayout.TrellisPanelsSize.Width < Plot2dLayout.PageLayout.MinimumPanelSize.Width || this.pageLayout.TrellisPanelsSize.Height < Plot2dLayout.PageLayout.MinimumPanelSize.Height)
			{
				this.ViewContext.PlotIssues.ReportLayoutErrror(Properties.Resources.PanelTooSmallHelpText);
				return;
			}
			if (this.pageLayout.PanelSize.Width < Plot2dLayout.PageLayout.MinimumPanelSize.Width || this.pageLayout.PanelSize.Height < Plot2dLayout.PageLayout.MinimumPanelSize.Height)
			{
				this.ViewContext.PlotIssues.ReportLayoutErrror(Properties.Resources.TrellisPlotHelpText);
				return;
			}

			// The callback may set the margins of the panel layout; the panel size is adjusted to
			// them below.
			if (layoutPanelCallback != null)
			{
				layoutPanelCallback(this.viewContext, ctx, this.pageLayout.PanelLayout);
			}

			// Update page sizes. Only tweaking layoutPlotMargins above will affect the panel size at this point.
			MarginsF margins = this.pageLayout.PanelLayout.Margins;
			// Margins are rounded up to whole pixels, e.g. 12.3 becomes 13, before the minimum
			// panel size is derived from them.
			margins.Top = (float)Math.Ceiling(margins.Top);
			margins.Bottom = (float)Math.Ceiling(margins.Bottom);
			margins.Left = (float)Math.Ceiling(margins.Left);
			margins.Right = (float)Math.Ceiling(margins.Right);

			// A panel must hold its margins plus 5 pixels; e.g. top 20 and bottom 30 with a panel
			// height of 40 gives 55 > 40, so the height grows to 55.
			bool changedPageSize = false;
			Size newPanelSize = new Size(this.pageLayout.PanelSize.Width, this.pageLayout.PanelSize.Height);
			if (margins.Top + margins.Bottom + 5 > newPanelSize.Height)
			{
				changedPageSize = true;
				newPanelSize.Height = (int)(margins.Top + margins.Bottom + 5);
			}
			if (margins.Left + margins.Right + 5 > newPanelSize.Width)
			{
				changedPageSize = true;
				newPanelSize.Width = (int)(margins.Left + margins.Right + 5);
			}
			if (changedPageSize)
			{
				// The PanelSize setter recomputes the grid and page sizes, so the grown panel can
				// make the page larger than the given bounds.
				this.pageLayout.PanelSize = newPanelSize;
			}
			// From here on the PanelSize setter throws, so the panel size resize above must come
			// before this call.
			this.pageLayout.LayoutIsFinalized();

			FeatureMap panelsFeatureMap;
			// If the view has no such feature map, the out parameter leaves panelsFeatureMap null
			// and no panel gets a trellis feature.
			layerPlotDataModels.Default.View.TryGetFeatureMap("TRELLIS_FEATURE_MAP", out panelsFeatureMap);
			// A panel counts as trellising only when trellis settings are on and the feature map
			// exists; Mark uses this flag to clip marking polygons per panel.
			bool isTrellising = this.trellis.IsTrellising && panelsFeatureMap != null;

			// Create a panel for each trellis position
			if (this.trellis.TrellisMode == TrellisMode.RowsColumns)
			{
				// One multiplot per page
				CategoryMapper pageMapper = this.trellis.GetPageMapper();
				// In rows/columns mode each axis has its own category mapper: columns along the
				// grid width, rows down it, pages across calls.
				CategoryMapper rowMapper = this.trellis.GetRowMapper();
				CategoryMapper colMapper = this.trellis.GetColumnMapper();

				// The grid is anchored at the page's top-left corner, truncated to whole pixels.
				Plot2dLayout.PositionedPage currentPage = new PositionedPage(pageLayout, new Point((int)this.bounds.Left, (int)this.bounds.Top));

				// The page index is clamped to [0, pageCount-1]; e.g. 9 with 4 pages gives 3, and
				// with no page categories Min gives -1 and Max lifts it to 0. Only the parameter
				// is clamped; the stored pageIndex field keeps the requested value.
				pageIndex = Math.Min(pageIndex, pageMapper.CategoryCount - 1);
				pageIndex = Math.Max(pageIndex, 0);
				// The page leaf selects which rows belong to this page; without a page hierarchy
				// every row of the default view does.
				int pageLeaf = pageMapper.MapCategoryToLeaf(pageIndex);
				IndexSet rowSelection = pageMapper.Hierarchy != null ?
					pageMapper.Hierarchy.GetRowsForLeafNodeWithoutCaching(pageLeaf).SetReadOnly() :
					new IndexSet(layerPlotDataModels.Default.View.GetRowCount(), true).SetReadOnly();
				// One grid row per row category and one grid column per column category, so the
				// panel count is rows times columns.
				int numPanels = rows;
				int numPerRow = columns;
				int totalPanelCount = numPerRow * numPanels;

				// Row sets per column category and per row category are fetched once and then
				// combined per panel.
				IList<IndexSet> allColumnSelection = colMapper.GetCategoryRows();
				IList<IndexSet> allRowSelection = rowMapper.GetCategoryRows();

				for (int j = 0; j < numPanels; j++)
				{
					// Create panels in rows
					IndexSet rowsSelectedInPanel = rowSelection.IsFull ? allRowSelection[j] : IndexSet.And(allRowSelection[j], rowSelection).SetReadOnly();
					// Inner loop over columns; rowsSelectedInPanel already holds the rows of this
					// grid row on this page.
					for (int k = 0; k < numPerRow; k++)
					{
						// Row-major index: with 3 columns, row 1 column 2 is panel 5.
						int panel = j * numPerRow + k;
						Plot2dPanel panelToAdd = currentPage.GetPanel(panel, totalPanelCount, numPerRow, numPanels, viewContext);
						// Panel rows are the column category rows intersected with the row and
						// page rows; a full set skips the intersection.
						panelToAdd.Rows = rowsSelectedInPanel.IsFull ? allColumnSelection[k] : IndexSet.And(allColumnSelection[k], rowsSelectedInPanel);
						// Leaf slots are fixed: 0 for the column, 1 for the row and 2 for the
						// page; SetTrellisValues reads them with the same axis indexes.
						panelToAdd.TrellisLeafNodes[0] = colMapper.MapCategoryToLeaf(k);
						panelToAdd.TrellisLeafNodes[1] = rowMapper.MapCategoryToLeaf(j);
						panelToAdd.TrellisLeafNodes[2] = pageLeaf;
						// AddPanel attaches mappers, the trellis feature and layer layouts before
						// storing the panel.
						this.AddPanel(ctx, panelToAdd, panelsFeatureMap, isTrellising);
					}
				}
			}
			else
			{
				// Every category is a unique panel, now we just need to split the rows based on this
				CategoryMapper panelMapper = this.trellis.GetPanelMapper();

				// In Panels mode every panel category is one panel, and each page holds rows times
				// columns of them.
				Plot2dLayout.PositionedPage currentPage = new PositionedPage(pageLayout, new Point((int)this.bounds.Left, (int)this.bounds.Top));
				// Here the row and column counts only describe the grid shape per page, not
				// separate categories.
				int numPanels = rows;
				int panelsPerLine = columns;

				CxxDataHierarchy hierarchy = panelMapper.Hierarchy;

				Dictionary<int, IndexSet> levelValues;
				// Only the leaves shown on this page are collected, so the row sets are fetched in
				// one call for those leaves alone.
				if (hierarchy != null)
				{
					IndexSet activeLeaves = new IndexSet(hierarchy.NodeCount, false);
					for (int j = 0; j < numPanels; ++j)
						for (int k = 0; k < panelsPerLine; ++k)
						{
							// Category index of grid slot (j, k) on this page; e.g. page 1 of a 2
							// by 3 grid starts at 1*2*3 = 6.
							int categoryIndex = pageIndex * numPanels * panelsPerLine + j * panelsPerLine + k;
							if (categoryIndex >= panelMapper.CategoryCount)
							{
								// The break leaves only the inner loop; later outer iterations
								// break at once, because their indexes are larger still.
								break;
							}

							int leaf = panelMapper.MapCategoryToLeaf(categoryIndex);
							activeLeaves[leaf] = true;
						}
					levelValues = hierarchy.GetRowsForSelectedLeavesWithoutCaching(activeLeaves);
				}
				else
				{
					// Without a hierarchy there is a single entry, key 0, holding every row of the
					// default view.
					levelValues = new Dictionary<int, IndexSet>();
					PlotDataModel pdm = layerPlotDataModels.Default;
					levelValues.Add(0, new IndexSet(pdm.View.GetRowCount(), true).SetReadOnly());
				}

				// Make sure that we only create Plot2dPanel for the correct categories.
				int firstIndex = pageIndex* numPanels* panelsPerLine;
				// The last page may hold fewer panels; e.g. 8 categories in a 2 by 3 grid give
				// page 1 the range 6 to 8, so 2 panels.
				int lastIndex = Math.Min((pageIndex + 1)* numPanels* panelsPerLine, panelMapper.CategoryCount);
				for (int i = firstIndex; i < lastIndex; i++)
				{
					// The two firstIndex terms cancel, so j equals i, and j - firstIndex is the
					// panel's position on this page.
					int j = i - firstIndex + firstIndex;
					// Panel is in category j
					Plot2dPanel panelToAdd = currentPage.GetPanel(j - firstIndex, lastIndex - firstIndex, panelsPerLine, numPanels, viewContext);

					// The leaf of the category selects both the panel's rows and its header
					// labels.
					int leaf = panelMapper.MapCategoryToLeaf(i);
					panelToAdd.Rows = levelValues[leaf];
					string[] levelLabels = panelMapper.GetFormattedLeafValues(leaf).ToArray();
					// Each level label gets the delimiter appended except the last, and the panel
					// header draws one line per level.
					panelToAdd.PanelHeaderRows = FormatTrellisHeaderRows(levelLabels);
					// Only slot 0 is used in Panels mode; the row and page slots are set to 0.
					panelToAdd.TrellisLeafNodes[0] = leaf;
					panelToAdd.TrellisLeafNodes[1] = 0;
					panelToAdd.TrellisLeafNodes[2] = 0;
					this.AddPanel(ctx, panelToAdd, panelsFeatureMap, isTrellising);
				}
			}

			// Must run after every panel exists, because it gathers the leaf nodes of all panels
			// at once.
			this.UpdateTrellisValues();
		}

		/// <summary>
		/// Appends the level delimiter resource to every label but the last, e.g. ["A","B","C"]
		/// gives ["A"+delimiter, "B"+delimiter, "C"]; an empty array stays empty.
		/// </summary>
		internal static string[] FormatTrellisHeaderRows(string[] levelValues)
		{
			return levelValues.Select((label, index) => index < levelValues.Length - 1 ? label + Properties.Resources.LevelDelimiterEndoflineDisplayString : label).ToArray();
		}
	
		private void UpdateTrellisValues()
		{
			MapChart mapChart = this.trellis.Context.GetAncestor<MapChart>();
			// Only map charts with multi-layer trellising need trellis values on panels; otherwise
			// nothing is set.
			if (mapChart == null || !mapChart.HasMultiLayerTrellising) return;

			// The null-conditional gives false when there is no trellis layer reference or no data
			// table reference.
			bool isExternalCube = mapChart.TrellisLayerReference?.Visualization.Data.DataTableReference != null && mapChart.TrellisLayerReference.Visualization.Data.DataTableReference.IsExternalCube;
			
			// Axis indexes match the TrellisLeafNodes slots that Layout filled for each mode.
			if (this.trellis.TrellisMode == TrellisMode.Panels)
			{
				SetTrellisValues(mapper: this.trellis.GetPanelMapper(), axisIndex: 0, isExternalCube);
			}
			else
			{
				SetTrellisValues(mapper: this.trellis.GetColumnMapper(), axisIndex: 0, isExternalCube);
				SetTrellisValues(mapper: this.trellis.GetRowMapper(), axisIndex: 1, isExternalCube);
				SetTrellisValues(mapper: this.trellis.GetPageMapper(), axisIndex: 2, isExternalCube);
			}
		}

		/// <summary>
		/// Determines whether the rectangle intersects the bounds of the page.
		/// </summary>
		public bool IsVisible(RectangleF rect)
		{
			// Any overlap counts, so a panel cut by the page edge is still visible.
			return this.Bounds.IntersectsWith(rect);
		}

		/// <summary>
		/// Determines whether the point lies within the bounds of the page.
		/// </summary>
		public bool IsVisible(PointF point)
		{
			// Used for single points such as pick and activate positions.
			return this.Bounds.Contains(point);
		}

		private void AddPanel(RenderContext ctx, Plot2dPanel panel, FeatureMap panelsFeatureMap, bool isTrellising)
		{
			// The panel copies the current transpose and trellising state; it keeps it until the
			// next Layout.
			panel.IsTransposed = this.IsTransposed;
			panel.IsTrellising = isTrellising;

			// Panel rows are resolved against the default view, so the feature below comes from
			// that view.
			IndexSet panelRows = panel.GetRowsAsSelection(this.layerPlotDataModels.Default.View);
			if (panelsFeatureMap != null && !panelRows.IsEmpty)
			{
				// The trellis feature comes from the first row of the panel; an empty panel or a
				// missing map gives null.
				panel.TrellisFeature = panelsFeatureMap.GetFeatureForFirstRow(panelRows.First);
			}
			else
			{
				panel.TrellisFeature = null;
			}

			if (this.primaryXMapperProvider != null)
			{
				// The X device range runs from the panel's inner left to its inner right; when
				// transposed, X maps onto the vertical extent, bottom first.
				RangeF xRange = new RangeF(panel.InnerBounds.Left, panel.InnerBounds.Right);
				if (panel.IsTransposed)
				{
					xRange = new RangeF(panel.InnerBounds.Bottom, panel.InnerBounds.Top);
				}
				panel.SetXMapping(this.primaryXMapperProvider.RowMapper, this.primaryXMapperProvider.CreateDeviceMapper(ctx, xRange));
			}

			if (this.primaryYMapperProvider != null)
			{
				// The Y range runs from inner bottom to inner top, so larger values sit higher on
				// screen; when transposed it runs left to right.
				RangeF yRange = new RangeF(panel.InnerBounds.Bottom, panel.InnerBounds.Top);
				if (panel.IsTransposed)
				{
					yRange = new RangeF(panel.InnerBounds.Left, panel.InnerBounds.Right);
				}
				panel.SetYMapping(this.primaryYMapperProvider.RowMapper, this.primaryYMapperProvider.CreateDeviceMapper(ctx, yRange));
			}

			if (this.primaryYMultiMapperProvider != null)
			{
				// Runs after the single Y provider, so when both providers are set the multi
				// provider's mappers are applied last.
				this.SetPanelYMappers(panel);
			}

			// An inactive map layer is not attached to the panel.
			panel.MapLayer = this.mapLayer != null && this.mapLayer.IsActive ? this.mapLayer : null;

			foreach (ILayer layer in this.layers)
			{
				// Each active layer is laid out once per panel and receives only the panel's inner
				// size, not the panel itself.
				if (layer.IsActive)
				{
					layer.Layout(this.viewContext, ctx, panel.InnerBounds.Size);
				}
			}

			// The panel is added only after it is fully set up, so the list never holds a
			// half-configured panel.
			this.panels.Add(panel);
		}

		/// <summary>
		/// Pairs the n-th tuple returned by valueGetter with the n-th index of the set, in the
		/// set's enumeration order; e.g. leaves {2,5} with tuples [a,b] give {2:a, 5:b}. If fewer
		/// tuples come back than indexes, the list indexer throws.
		/// </summary>
		internal static Dictionary<int, object[]> GetTrellisAxisValues(IndexSet leafNodeIndexes, Func<IndexSet, IEnumerable<object[]>> valueGetter)
		{
			List<object[]> valueTuples = valueGetter(leafNodeIndexes).ToList();
			Dictionary<int, object[]> result = new Dictionary<int, object[]>();
			int index = 0;
			foreach(int groupId in leafNodeIndexes)
			{
				result[groupId] = valueTuples[index];
				index++;
			}
			return result;
		}


		private void SetTrellisValues(CategoryMapper mapper, int axisIndex, bool isExternalCube)
		{
			// A missing mapper or hierarchy leaves the panels' trellis values untouched.
			CxxDataHierarchy cxxDataHierarchy = mapper?.Hierarchy;
			if (cxxDataHierarchy == null) return;
			// Panels sharing a leaf add the same index, so each leaf's values are fetched once.
			IndexSet trellisLeafNodes = new IndexSet(cxxDataHierarchy.NodeCount, false);
			foreach (Plot2dPanel panel in this.Panels)
			{
				trellisLeafNodes.AddIndex(panel.TrellisLeafNodes[axisIndex]);
			}
			Dictionary<int, object[]> data = GetTrellisAxisValues(trellisLeafNodes, cxxDataHierarchy.GetNodePathValues);
			// Keys are fetched only for external cubes; for other data the panels' trellis keys
			// are not set.
			Dictionary<int, object[]> keys = isExternalCube 
				? GetTrellisAxisValues(trellisLeafNodes, cxxDataHierarchy.GetNodePathKeys) 
				: null;

			// Level types are read once up front, instead of once per panel.
			DataType[] dataTypes = new DataType[cxxDataHierarchy.LevelCount];
			DataType[] keyTypes = new DataType[cxxDataHierarchy.LevelCount];
			int levelCount = cxxDataHierarchy.LevelCount;
			for (int t = 0; t < levelCount; t++)
			{
				dataTypes[t] = cxxDataHierarchy.GetLevelDataType(t);
				if (isExternalCube)
					keyTypes[t] = cxxDataHierarchy.GetLevelKeyDataType(t);
			}

			foreach (Plot2dPanel panel in this.panels)
			{
				int groupId = panel.TrellisLeafNodes[axisIndex];
				// Every panel's leaf was added to the set above, so this lookup finds an entry for
				// each panel.
				object[] values = data[groupId];
				DataValue[] trellisValues = new DataValue[levelCount];
				for (int t = 0; t < cxxDataHierarchy.LevelCount; t++)
				{
					trellisValues[t] = DataValue.Create(dataTypes[t], values[t]);
				}
				// Each panel gets one typed value per hierarchy level, stored in the slot of this
				// axis.
				panel.TrellisValues[axisIndex] = trellisValues;

				if (keys != null)
				{
					// Keys use the key data type of each level, which can differ from the value
					// type.
					object[] keyValues = keys[groupId];
					DataValue[] trellisKeys = new DataValue[levelCount];
					for (int t = 0; t < cxxDataHierarchy.LevelCount; t++)
					{
						trellisKeys[t] = DataValue.Create(keyTypes[t], keyValues[t]);
					}
					panel.TrellisKeys[axisIndex] = trellisKeys;
				}

			}
		}

		#endregion

		/// <summary>
		/// Records an area together with the rectangles it covered while rendering, so later hit
		/// tests can route a point or mark to it; bounds[0] is always the main rectangle.
		/// </summary>
		private class RenderedPlotArea
		{
			public readonly IPlot2dArea area;
			public readonly RectangleF[] bounds;

			public RenderedPlotArea(IPlot2dArea area, RectangleF bounds)
			{
				this.area = area;
				// A page area covers exactly one rectangle.
				this.bounds = new RectangleF[] { bounds };
			}

			public RenderedPlotArea(IPlot2dArea area, Plot2dPanelDrawArea panelDrawArea)
			{
				this.area = area;
				
				// The main rectangle goes first, then the corner extensions, then the outside
				// extensions, so a lookup tries the main area before its extensions.
				List<RectangleF> rects = new List<RectangleF>();
				rects.Add(panelDrawArea.DrawArea.OuterBounds);
				foreach (Plot2dPanelDrawArea.Extension panelExtension in panelDrawArea.Corners.Values)
				{
					rects.Add(panelExtension.Area);
				}
				foreach (Plot2dPanelDrawArea.Extension panelExtension in panelDrawArea.OutpanelExtensions)
				{
					rects.Add(panelExtension.Area);
				}
				bounds = rects.ToArray();
			}

			public bool Contains(PointF pt)
			{
				// True when the point lies in any of the rectangles.
				return ContainingRectangle(pt) != null;
			}

			public bool Contains(RectangleF rect)
			{
				// Any overlap counts here, not full containment.
				return ContainingRectangle(rect) != null;
			}

			public void Mark(Plot2dMarkInfo markInfo, Plot2dViewContext viewContext)
			{
				area.Mark(markInfo, viewContext);
			}

			public void ZoomAroundPoint(IPlot2dZoomAroundPointResult zoomResult, RenderContext ctx, PointF p, double zoomFactor)
			{
				// Value throws if no rectangle contains the point, so callers check Contains
				// first, as ZoomAroundPoint does.
				area.ZoomAroundPoint(zoomResult, ctx, ContainingRectangle(p).Value, p, zoomFactor);
			}

			public void Pick(Plot2dLayout layout, RenderContext ctx, Plot2dPickInfo pickInfo, DataView2 plotView, Plot2dViewContext viewContext)
			{
				// Same precondition as ZoomAroundPoint: the pick position must lie in one of the
				// rectangles.
				area.Pick(layout, ctx, pickInfo, ContainingRectangle(pickInfo.Position).Value, plotView, viewContext);
			}

			public void Activate(RenderContext ctx, PointF point)
			{
				this.area.Activate(ctx, point);
			}	

			private RectangleF? ContainingRectangle(PointF pt)
			{
				// Returns the first match in stored order, so the main rectangle wins over an
				// extension that also contains the point.
				foreach (RectangleF bounds in this.bounds)
				{
					if (bounds.Contains(pt))
					{
						return bounds;
					}
				}
				return null;
			}

			private RectangleF? ContainingRectangle(RectangleF rectToCheck)
			{
				foreach (RectangleF bounds in this.bounds)
				{
					if (bounds.IntersectsWith(rectToCheck))
					{
						return bounds;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Computes panel, grid and page sizes from the available page size, the trellis grid and
		/// the spans of page and panel areas. The sizes form a chain: panel size, then plus panel
		/// area spans, then times the grid counts, then plus page margins and page area spans.
		/// </summary>
		internal class PageLayout
		{
			private Size trellisPanelsSize; // Total size of the panels in the trellis view.
			private Size panelSize; // Size of the panels (including margins, excluding sizes of panel areas).
			private Size panelSizeIncludingAttachedAreas; // Size of the panels plus size of panel areas.
			private Size pageSize; // Size of the page (in other words, the whole view area, including page areas).
			private Margins pageMargins; // Page margins (invariant).

			private readonly Trellis trellis;

			/// <summary>
			/// Span per page area in pixels; HideAreas sets entries to 0 to hide an area.
			/// </summary>
			private readonly Dictionary<IPlot2dPageArea, int> assignedPageAreaSpans; // Areas that can be rendered on a page
			private readonly Dictionary<IPlot2dPanelArea, int> assignedPanelAreaSpans; // Areas that can be rendered on a panel
			/// <summary>
			/// One entry per panel area per alignment value, holding the extension it wants outside
			/// the panel grid; GetFullPageSpans uses the largest for each side.
			/// </summary>
			private readonly List<KeyValuePair<Alignment, int>> assignedPanelExtensions;

			// Contains layout information regarding the size and margins of the panels
			// in the layout.
			private readonly Plot2dPanelLayoutInfo panelLayout;

			/// <summary>
			/// Floor for the computed panel width and height, and the edge of MinimumPanelSize.
			/// </summary>
			private const int MinimumPanelSpan = 5;

			private bool layoutHasBeenFinalized; // If layout is final, or more areas/panels might be added.

			/// <summary>
			/// Calculates panel sizes and margin sizes.
			/// </summary>
			/// <param name="ctx">The rendering context.</param>
			/// <param name="trellis">The trellis object.</param>
			/// <param name="pageSize">The size of the outer bounds including the outer margins.</param>
			/// <param name="pageMargins">The margins outside of the area used for panels.</param>
			/// <param name="pageAreas">The areas attached to the page.</param>
			/// <param name="panelAreas">The areas attached to each panel.</param>
			public PageLayout(RenderContext ctx, Trellis trellis, Size pageSize, Margins pageMargins, IList<IPlot2dPageArea> pageAreas, IList<IPlot2dPanelArea> panelAreas)
			{
				this.pageMargins = pageMargins;
				this.trellis = trellis;
				assignedPageAreaSpans = new Dictionary<IPlot2dPageArea, int>();
				// Invisible areas get a span of 0 but are still recorded, so they keep a key and
				// an offset.
				foreach (IPlot2dPageArea pageArea in pageAreas)
				{
					assignedPageAreaSpans.Add(pageArea, Get2dAreaSpan(ctx, pageArea));
				}

				assignedPanelAreaSpans = new Dictionary<IPlot2dPanelArea, int>();
				assignedPanelExtensions = new List<KeyValuePair<Alignment, int>>();
				foreach (IPlot2dPanelArea panelArea in panelAreas)
				{
					assignedPanelAreaSpans.Add(panelArea, Get2dAreaSpan(ctx, panelArea));

					// What extensions does this panel area want?
					foreach (Alignment alignment in Enum.GetValues(typeof(Alignment)))
					{
						// Extensions are rounded up to whole pixels, e.g. 3.2 becomes 4.
						float extensionSpan = panelArea.GetPreferredOutsideExtensionSpan(ctx, alignment);
						this.assignedPanelExtensions.Add(new KeyValuePair<Alignment, int>(alignment, (int)Math.Ceiling(extensionSpan)));
					}
				}

				// First pass: panel size from the page size, then the derived sizes from the panel
				// size.
				this.SetPanelSize(pageSize);
				this.SetSizesBasedOnPanelSize();

				// HideAreas recomputes after each area it hides; this second pass repeats the
				// computation with the final spans.
				if (HidePlotAreasBasedOnSize(pageSize))
				{
					// Calculate layout again, to take page-level hidden areas into consideration.
					this.SetPanelSize(pageSize);
					this.SetSizesBasedOnPanelSize();
				}

				// Update layoutPanelMargin
				float margin = 1f / 30;
				// The default margin of 1/30 is kept when there is no Visualization ancestor;
				// otherwise its PlotMargin is used.
				Visualization vis = this.trellis.Context.GetAncestor<Visualization>();
				if (vis != null)
				{
					margin = vis.PlotMargin;
				}

				// Layout container box
				this.panelLayout = new Plot2dPanelLayoutInfo((SizeF)this.panelSize, margin);
			}

			public Margins PageMargins
			{
				get { return pageMargins; }
			}

			public Size PanelSize
			{
				get { return this.panelSize; }
				// The setter throws once LayoutIsFinalized has been called, and otherwise
				// recomputes the grid and page sizes from the new panel size.
				set
				{
					if (this.layoutHasBeenFinalized)
					{
						throw new InvalidOperationException("Layout is final. Unable to change layout.");
					}
					this.panelSize = value;
					this.SetSizesBasedOnPanelSize();
				}
			}

			/// <summary>
			/// Layout and margin sizes for the individual panels on the page.
			/// </summary>
			public Plot2dPanelLayoutInfo PanelLayout
			{
				get { return panelLayout; }
			}

			/// <summary>
			/// The total size of the area where the panels are being rendered.
			/// </summary>
			public Size TrellisPanelsSize
			{
				get { return this.trellisPanelsSize; }
			}

			/// <summary>
			/// Gets the size of the panels including sizes for page
			/// areas that attach to panels.
			/// </summary>
			public Size PanelSizeIncludingAttachedAreas
			{
				get { return this.panelSizeIncludingAttachedAreas; }
			}

			/// <summary>
			/// Gets the size of the outer bounds of the page (including page margins and page areas, if any).
			/// </summary>
			public Size PageSize
			{
				get { return this.pageSize; }
			}

			/// <summary>
			/// Areas that can be rendered on a page.
			/// </summary>
			public ICollection<IPlot2dPageArea> PageAreas
			{
				get { return this.assignedPageAreaSpans.Keys; }
			}

			/// <summary>
			/// Areas that can be rendered in each panel.
			/// </summary>
			public ICollection<IPlot2dPanelArea> PanelAreas
			{
				get { return this.assignedPanelAreaSpans.Keys; }
			}

			/// <summary>
			/// A new 5 by 5 size on each read, built from MinimumPanelSpan.
			/// </summary>
			public static Size MinimumPanelSize
			{
				get { return new Size(MinimumPanelSpan, MinimumPanelSpan); }
			}

			public int GetPageAreaSpan(IPlot2dPageArea area)
			{
				// Throws for an area that was not given to the constructor.
				return (int)this.assignedPageAreaSpans[area];
			}

			public int GetPanelAreaSpan(IPlot2dPanelArea area)
			{
				return this.assignedPanelAreaSpans[area];
			}

			/// <summary>
			/// The room a side needs is the larger of the summed page area spans on that side and
			/// the largest extension any panel area asks for there; e.g. page areas of 12 and 8
			/// with an extension of 25 give 25.
			/// </summary>
			public int GetFullPageSpans(Alignment alignment)
			{
				int pageAreaSpans = this.GetSumOfAllPageSpans(alignment);
				foreach (KeyValuePair<Alignment, int> extensions in this.assignedPanelExtensions)
				{
					if (extensions.Key == alignment)
					{
						pageAreaSpans = Math.Max(pageAreaSpans, extensions.Value);
					}
				}
				return pageAreaSpans;
			}

			/// <summary>
			/// Sums only the page areas aligned to the given side; with none it returns 0.
			/// </summary>
			public int GetSumOfAllPageSpans(Alignment alignment)
			{
				int pageAreaSpans = 0;

				foreach (IPlot2dPageArea pageArea in this.assignedPageAreaSpans.Keys)
				{
					if (pageArea.Alignment == alignment)
					{
						pageAreaSpans += this.assignedPageAreaSpans[pageArea];
					}
				}

				return pageAreaSpans;
			}

			/// <summary>
			/// Summed per panel, so each panel carries this much extra room on that side.
			/// </summary>
			public int GetTotalPanelAreaSpans(Alignment alignment)
			{
				int panelAreaSpans = 0;

				foreach (IPlot2dPanelArea panelArea in this.assignedPanelAreaSpans.Keys)
				{
					if (panelArea.Alignment == alignment)
					{
						panelAreaSpans += this.assignedPanelAreaSpans[panelArea];
					}
				}

				return panelAreaSpans;
			}

			/// <summary>
			/// This signals that the layout is finalized and cannot be changed.
			/// </summary>
			public void LayoutIsFinalized()
			{
				layoutHasBeenFinalized = true;
			}

			/// <summary>
			/// Invisible areas take 0; a Span of -1 asks the area for its preferred span, and any
			/// other value is used as a fixed span. Either way the result is rounded up, e.g. 14.2
			/// becomes 15.
			/// </summary>
			private static int Get2dAreaSpan(RenderContext ctx, IPlot2dArea area)
			{
				if (!area.Visible)
				{
					return 0;
				}

				float preferredSpanValue = area.Span;
				if (preferredSpanValue == -1)
				{
					preferredSpanValue = area.GetPreferredSpan(ctx);
				}
				return (int)Math.Ceiling(preferredSpanValue);
			}

			private void SetPanelSize(Size pageSize)
			{
				// Panel width = (page width - margins - full left and right spans) / columns -
				// left and right panel area spans, floored at 5 with integer division; e.g. width
				// 600, margins 8, side spans 20, 3 columns and 10 of left panel areas give 572 / 3
				// = 190, minus 10 = 180.
				int trellisPanelsWidth = Math.Max(MinimumPanelSpan, (pageSize.Width - pageMargins.Horizontal - GetFullPageSpans(Alignment.Left) - GetFullPageSpans(Alignment.Right)) / trellis.GetColumnCount() - GetTotalPanelAreaSpans(Alignment.Left) - GetTotalPanelAreaSpans(Alignment.Right));
				int trellisPanelsHeight = Math.Max(MinimumPanelSpan, (pageSize.Height - pageMargins.Vertical - GetFullPageSpans(Alignment.Top) - GetFullPageSpans(Alignment.Bottom)) / trellis.GetRowCount() - GetTotalPanelAreaSpans(Alignment.Top) - GetTotalPanelAreaSpans(Alignment.Bottom));
				this.panelSize = new Size(trellisPanelsWidth, trellisPanelsHeight);
			}

			private void SetSizesBasedOnPanelSize()
			{
				// Continuing the example, 180 + 10 = 190 per panel, times 3 gives a grid of 570,
				// and the page becomes 570 + 8 + 20 = 598, 2 less than given because of
				// truncation.
				this.panelSizeIncludingAttachedAreas = new Size((int)(this.panelSize.Width + GetTotalPanelAreaSpans(Alignment.Left) + GetTotalPanelAreaSpans(Alignment.Right)),
																(int)(this.panelSize.Height + GetTotalPanelAreaSpans(Alignment.Top) + GetTotalPanelAreaSpans(Alignment.Bottom)));

				this.trellisPanelsSize = new Size(this.panelSizeIncludingAttachedAreas.Width * this.trellis.GetColumnCount(),
												  this.panelSizeIncludingAttachedAreas.Height * this.trellis.GetRowCount());

				this.pageSize = new Size(this.trellisPanelsSize.Width + this.pageMargins.Horizontal + this.GetFullPageSpans(Alignment.Left) + this.GetFullPageSpans(Alignment.Right),
				   						 this.trellisPanelsSize.Height + this.pageMargins.Vertical + this.GetFullPageSpans(Alignment.Top) + this.GetFullPageSpans(Alignment.Bottom));
			}

			/// <summary>
			/// Sets the page areas that are allowed to hide themselves based on page size.
			/// </summary>
			/// <returns>True if anything was hidden.</returns>
			private bool HidePlotAreasBasedOnSize(Size originalPageSize)
			{
				// Width and height are checked independently, so only the sides that are short
				// lose areas.
				bool anythingHidden = false;

				// Horiziontal
				if (this.trellisPanelsSize.Width < minimumTrellisPanelSpan)
				{
					HideAreas(true, originalPageSize);
					anythingHidden = true;
				}

				// Vertical
				if (this.trellisPanelsSize.Height < minimumTrellisPanelSpan)
				{
					HideAreas(false, originalPageSize);
					anythingHidden = true;
				}

				return anythingHidden;
			}

			private void HideAreas(bool horizontal, Size originalPageSize)
			{
				// Only areas on the two sides of the short direction are candidates, and only
				// those with AutoHidePriority of 0 or more; negative priorities, such as the
				// trellis headers' -1, are never hidden.
				List<IPlot2dArea> hideableAreas = new List<IPlot2dArea>();
				Alignment firstAlignment = horizontal ? Alignment.Left : Alignment.Top;
				Alignment secondAlignment = horizontal ? Alignment.Right : Alignment.Bottom;

				foreach (IPlot2dPageArea pageArea in this.assignedPageAreaSpans.Keys)
				{
					if (pageArea.Alignment == firstAlignment || pageArea.Alignment == secondAlignment)
					{
						if (pageArea.AutoHidePriority >= 0)
						{
							hideableAreas.Add(pageArea);
						}
					}
				}

				foreach (IPlot2dPanelArea panelArea in this.assignedPanelAreaSpans.Keys)
				{
					if (panelArea.Alignment == firstAlignment || panelArea.Alignment == secondAlignment)
					{
						if (panelArea.AutoHidePriority >= 0)
						{
							hideableAreas.Add(panelArea);
						}
					}
				}

				// Sort areas that can be hidden
				hideableAreas.Sort(new HideableComparer());

				// Hide areas until space is sufficient
				while (hideableAreas.Count > 0 && (horizontal ? this.trellisPanelsSize.Width : this.trellisPanelsSize.Height) < minimumTrellisPanelSpan)
				{
					// Hide the first
					if (hideableAreas[0] is IPlot2dPageArea)
					{
						// Hiding sets the area's span to 0; its Visible flag is not changed. The
						// loop ends when the grid meets the minimum or no candidates remain, so
						// the grid can still stay below it.
						this.assignedPageAreaSpans[(IPlot2dPageArea)hideableAreas[0]] = 0;
					}
					else
					{
						this.assignedPanelAreaSpans[(IPlot2dPanelArea)hideableAreas[0]] = 0;
					}
					// The size is recomputed from the original page size after each area, so
					// hiding stops as soon as enough room exists.
					hideableAreas.RemoveAt(0);

					this.SetPanelSize(originalPageSize);
					this.SetSizesBasedOnPanelSize();
				}
			}

			/// <summary>
			/// Orders them by AutoHidePriority, descending.
			/// </summary>
			private class HideableComparer : IComparer<IPlot2dArea>
			{
				/// <summary>
				/// Descending order: Compare(3, 1) returns -2, so the area with priority 3 sorts
				/// first and is hidden first.
				/// </summary>
				public int Compare(IPlot2dArea x, IPlot2dArea y)
				{
					return (int)(y.AutoHidePriority - x.AutoHidePriority);
				}
			}
		}

		/// <summary>
		/// Collects zoom requests from panels and areas during hit testing and applies them later
		/// to the live document. The axes, points and zoomFactors lists are parallel and share one
		/// index.
		/// </summary>
		internal class Plot2dZoomAroundPointResult : IPlot2dZoomAroundPointResult
		{
			private readonly List<DocumentNodeHandle<ScaleAxis>> axes;
			private readonly List<double> points;
			private readonly List<double> zoomFactors;

			public Plot2dZoomAroundPointResult()
			{
				this.axes = new List<DocumentNodeHandle<ScaleAxis>>();
				this.points = new List<double>();
				this.zoomFactors = new List<double>();
			}

			public void Add(ScaleAxis scaleAxis, double p, double zoomFactor)
			{
				// A handle is stored instead of the axis itself, so the live node can be resolved
				// later, when the result is applied.
				this.axes.Add(new DocumentNodeHandle<ScaleAxis>(scaleAxis));
				this.points.Add(p);
				this.zoomFactors.Add(zoomFactor);
			}

			public void HandleZoomAroundPointResult<TVisualization>(Snapshot<TVisualization> snapshot) where TVisualization : Visualization
			{
				// The index advances for every axis, including ones whose live node is gone, so
				// the three lists stay aligned.
				int i = 0;
				foreach (DocumentNodeHandle<ScaleAxis> axis in this.axes)
				{
					ScaleAxis liveAxis = axis.LiveNode;
					if (liveAxis != null)
					{
						AxisRange zoomRange = AxisRange.DefaultRange;
						bool zoomRangeCalculationSucceeded = false;
						snapshot.Read((x) =>
							{
								// The zoom range is computed while reading the snapshot, then
								// assigned to the live axis only if the calculation reports
								// success.
								zoomRangeCalculationSucceeded = axis.Node.CalculateZoomRange(this.points[i], this.zoomFactors[i], out zoomRange);
							});
						if (zoomRangeCalculationSucceeded)
						{
							liveAxis.ZoomRange = zoomRange;
						}
					}

					i++;
				}
			}
		}

		/// <summary>
		/// This class is used by Plot2dLayout when creating all panels for each page.
		/// </summary>
		private class PositionedPage
		{
			private readonly PageLayout pageLayout; // Page size, area and panel sizes.

			private System.Drawing.Point upperLeft; // upperLeft of the page...

			// The zero point for panelArea offsets.
			private System.Drawing.Point upperLeftInsideMargins; // Top left inner corner, inside page margins.
			private System.Drawing.Point trellisPanelsUpperLeft; // Top left of the collection of trellis panels.
			private Dictionary<IPlot2dPageArea, int> pageAreaOffsets; // Offsets for all page areas. Contains an offset for all areas, since they are always rendered in a line ending with the margins.
			private Dictionary<IPlot2dPanelArea, int> panelAreaOffsets; // Offsets for all panel areas. They are instead rendered attached to panels.
			/// <summary>
			/// The room on each page side, computed with GetFullPageSpans, so extensions that are
			/// wider than the page areas are included.
			/// </summary>
			private readonly Margins totalPageAreaSpans;
			/// <summary>
			/// Per-panel room on each side for panel areas; every panel in the grid is offset by
			/// these.
			/// </summary>
			private Margins totalPanelAreaSpans;

			// The Rectangles are positioned in accordance to total size of the page. They are used when
			// the page and/or panel areas are rendered at the end of RenderPageAndPanelAreas, but only if 
			// the corners include those areas.
			private readonly RectangleF topLeftCorner;
			/// <summary>
			/// Corner rectangles sit where the page margins' inner edge meets two page area strips,
			/// and are handed to RenderFullAttachment as extension room.
			/// </summary>
			private readonly RectangleF topRightCorner;
			private readonly RectangleF bottomLeftCorner;
			private readonly RectangleF bottomRightCorner;
			/// <summary>
			/// One strip per side, as long as the panel grid and as thick as that side's full page
			/// span.
			/// </summary>
			private readonly Dictionary<Alignment, RectangleF> pageAreas; // Page areas, positioned in relation to page size.

			public PositionedPage(PageLayout pageLayout, Point upperLeft)
			{
				this.pageLayout = pageLayout;
				this.totalPageAreaSpans = new Margins(pageLayout.GetFullPageSpans(Alignment.Top),
				   									  pageLayout.GetFullPageSpans(Alignment.Bottom),
				   									  pageLayout.GetFullPageSpans(Alignment.Left),
				   									  pageLayout.GetFullPageSpans(Alignment.Right));

				this.totalPanelAreaSpans = new Margins(pageLayout.GetTotalPanelAreaSpans(Alignment.Top),
				   									   pageLayout.GetTotalPanelAreaSpans(Alignment.Bottom),
				   									   pageLayout.GetTotalPanelAreaSpans(Alignment.Left),
				   									   pageLayout.GetTotalPanelAreaSpans(Alignment.Right));

				this.upperLeft = upperLeft;
				// Origin chain: page corner, plus page margins, plus the left and top page spans
				// gives the grid's top-left.
				this.upperLeftInsideMargins = Point.Add(upperLeft, new Size(pageLayout.PageMargins.Left, pageLayout.PageMargins.Top));
				this.trellisPanelsUpperLeft = Point.Add(upperLeftInsideMargins, new Size(this.totalPageAreaSpans.Left, this.totalPageAreaSpans.Top));

				Size trellisPanelsSize = pageLayout.TrellisPanelsSize;
				pageAreas = new Dictionary<Alignment, RectangleF>();
				// The bottom strip lies directly below the grid and the right strip directly right
				// of it.
				pageAreas.Add(Alignment.Bottom, new RectangleF(new PointF(this.trellisPanelsUpperLeft.X, this.trellisPanelsUpperLeft.Y + trellisPanelsSize.Height), new SizeF(trellisPanelsSize.Width, this.totalPageAreaSpans.Bottom)));
				pageAreas.Add(Alignment.Left, new RectangleF(new PointF(this.upperLeftInsideMargins.X, this.trellisPanelsUpperLeft.Y), new SizeF(this.totalPageAreaSpans.Left, trellisPanelsSize.Height)));
				pageAreas.Add(Alignment.Top, new RectangleF(new PointF(this.trellisPanelsUpperLeft.X, this.upperLeftInsideMargins.Y), new SizeF(trellisPanelsSize.Width, this.totalPageAreaSpans.Top)));
				pageAreas.Add(Alignment.Right, new RectangleF(new PointF(this.trellisPanelsUpperLeft.X + trellisPanelsSize.Width, this.trellisPanelsUpperLeft.Y), new SizeF(this.totalPageAreaSpans.Right, trellisPanelsSize.Height)));

				// Each corner has the width of the left or right span and the height of the top or
				// bottom span.
				this.topLeftCorner = new RectangleF(this.upperLeftInsideMargins, new SizeF(this.totalPageAreaSpans.Left, this.totalPageAreaSpans.Top));
				this.topRightCorner = new RectangleF(new PointF(this.topLeftCorner.Right + trellisPanelsSize.Width, this.upperLeftInsideMargins.Y), new SizeF(this.totalPageAreaSpans.Right, this.totalPageAreaSpans.Top));
				this.bottomLeftCorner = new RectangleF(new PointF(this.upperLeftInsideMargins.X, this.trellisPanelsUpperLeft.Y + trellisPanelsSize.Height), new SizeF(this.totalPageAreaSpans.Left, this.totalPageAreaSpans.Bottom));
				this.bottomRightCorner = new RectangleF(new PointF(this.topRightCorner.Left, this.bottomLeftCorner.Top), new SizeF(this.totalPageAreaSpans.Right, this.totalPageAreaSpans.Bottom));

				// Both offset tables must exist before GetPanel and
				// CreatePageDrawAreaForRowOrColumn are called, since both index into them.
				this.SetPageOffsets();
				this.SetPanelOffsets();
			}

			/// <summary>
			/// Gets the first and second rectangle of a panel.
			/// </summary>
			/// <param name="alignment"></param>
			/// <param name="first">Gets the left side rectangle in a vertical alignment and the top rectangle in a horizontal alignment. Note: This always points to the top examples.</param>
			/// <param name="second">Gets the right side rectangle in a vertical alignment and the bottom rectangle in a horizontal alignment. Note: This always points to the bottom examples.</param>
			public void GetPageCorners(Alignment alignment, out RectangleF first, out RectangleF second)
			{
				// Returns the two corners at the ends of the strip on the given side, e.g. Left
				// gives top-left and bottom-left.
				switch (alignment)
				{
					case Alignment.Bottom:
						first = bottomLeftCorner;
						second = bottomRightCorner;
						break;
					case Alignment.Left:
						first = topLeftCorner;
						second = bottomLeftCorner;
						break;
					case Alignment.Top:
						first = topLeftCorner;
						second = topRightCorner;
						break;
					case Alignment.Right:
						first = topRightCorner;
						second = bottomRightCorner;
						break;
					default:
						// Any alignment outside the four sides throws.
						throw new EnumNotImplementedException<Alignment>(alignment);
				}
			}

			/// <summary>
			/// Gets a panel from a row and column.
			/// </summary>
			public Plot2dPanel GetPanel(int panelIndex, int panelCount, int columnCount, int rowCount, Plot2dViewContext viewContext)
			{
				// Get Row and Column
				int column = panelIndex % columnCount;
				// Row-major: index 5 with 3 columns gives column 2, row 1.
				int row = panelIndex / columnCount;

				// Position panel
				Point panelPosition = new Point(trellisPanelsUpperLeft.X + column * (this.pageLayout.PanelSize.Width + this.totalPanelAreaSpans.Left + this.totalPanelAreaSpans.Right),
												trellisPanelsUpperLeft.Y + row * (this.pageLayout.PanelSize.Height + this.totalPanelAreaSpans.Top + this.totalPanelAreaSpans.Bottom));
				// The panel bounds are inset from the slot by the left and top panel area spans;
				// the slot pitch adds the spans on both sides.
				RectangleF bounds = new RectangleF(panelPosition.X + this.totalPanelAreaSpans.Left,
					panelPosition.Y + this.totalPanelAreaSpans.Top,
					this.pageLayout.PanelSize.Width,
					this.pageLayout.PanelSize.Height);
				// create panel areas
				Dictionary<IPlot2dPanelArea, Plot2dPanelDrawArea> currentPanelAreas = new Dictionary<IPlot2dPanelArea, Plot2dPanelDrawArea>(this.panelAreaOffsets.Count);
				// Panel areas reuse the panel's margins along their long edge, so their contents
				// line up with the plot inside the panel.
				MarginsF panelMargin = this.pageLayout.PanelLayout.Margins;

				//corners around areas part for adjacent areas to occupy with their extensions 
				RectangleF topLeftCorner = new RectangleF(panelPosition, new SizeF(this.totalPanelAreaSpans.Left, this.totalPanelAreaSpans.Top));
				// These corners fill the gaps between a panel's side areas so neighbouring areas
				// can extend into them.
				RectangleF topRightCorner = new RectangleF(new PointF(bounds.Right, panelPosition.Y), new SizeF(this.totalPanelAreaSpans.Right, this.totalPanelAreaSpans.Top));
				RectangleF bottomRightCorner = new RectangleF(new PointF(bounds.Right, bounds.Bottom), new SizeF(this.totalPanelAreaSpans.Right, this.totalPanelAreaSpans.Bottom));
				RectangleF bottomLeftCorner = new RectangleF(new PointF(panelPosition.X, bounds.Bottom), new SizeF(this.totalPanelAreaSpans.Left, this.totalPanelAreaSpans.Bottom));

				// Every panel gets its own box under the container box, and every panel area's box
				// is created under it.
				Box panelAreaBox = new Box(ContainmentModel.TrellisPanel, viewContext.ContainerBox);
				// The panel's draw area is its bounds with the shared panel margins.
				Plot2dPanel plot2dPanel = new Plot2dPanel(new DrawArea(bounds, this.pageLayout.PanelLayout.Margins), viewContext, panelIndex,
															  panelCount, columnCount, rowCount);
				plot2dPanel.Box = panelAreaBox;
				// Each panel area gets its own draw area per panel, placed by its alignment and
				// its stacking offset.
				foreach (IPlot2dPanelArea panelArea in this.panelAreaOffsets.Keys)
				{
					Box areaNode = panelArea.CreateBox(panelAreaBox);
					int spanSize = this.pageLayout.GetPanelAreaSpan(panelArea);
					Plot2dPanelDrawArea panelDrawArea;
					switch (panelArea.Alignment)
					{
						case Alignment.Bottom:
							// Bottom offsets are measured down from the panel's bottom edge, so
							// the first bottom area sits next to the panel.
							panelDrawArea = new Plot2dPanelDrawArea(new DrawArea(new RectangleF(bounds.Left, bounds.Bottom + this.panelAreaOffsets[panelArea], bounds.Width, spanSize), new MarginsF(0, 0, panelMargin.Left, panelMargin.Right), null, areaNode));
							// extend areas on corresponding sides to fill pageArea
							panelDrawArea.Corners.Add(Alignment.Left, GetExtension(Alignment.Left, panelDrawArea.DrawArea.OuterBounds, bottomLeftCorner));
							// Corner extensions let a bottom area reach into the gap under the
							// panel's left and right panel areas.
							panelDrawArea.Corners.Add(Alignment.Right, GetExtension(Alignment.Right, panelDrawArea.DrawArea.OuterBounds, bottomRightCorner));
							// extend outer edges if they are first/last row OR if area is of growable type
							if (column == 0)
							{
								// Only outer columns extend into the page strips: the first column
								// to the left, the last one to the right.
								panelDrawArea.AddOutsideExtension(GetExtension(Alignment.Left, panelDrawArea.DrawArea.OuterBounds, this.pageAreas[Alignment.Left]));
							}
							if (column == columnCount - 1)
							{
								panelDrawArea.AddOutsideExtension(GetExtension(Alignment.Right, panelDrawArea.DrawArea.OuterBounds, this.pageAreas[Alignment.Right]));
							}
							break;
						case Alignment.Left:
							// Left offsets are measured from the outer left of the slot, so the
							// first left area sits farthest from the panel.
							panelDrawArea = new Plot2dPanelDrawArea(new DrawArea(new RectangleF(panelPosition.X + this.panelAreaOffsets[panelArea], bounds.Top, spanSize, bounds.Height),
								new MarginsF(panelMargin.Top, panelMargin.Bottom, 0, 0), null, areaNode));
							panelDrawArea.Corners.Add(Alignment.Top, GetExtension(Alignment.Top, panelDrawArea.DrawArea.OuterBounds, topLeftCorner));
							panelDrawArea.Corners.Add(Alignment.Bottom, GetExtension(Alignment.Bottom, panelDrawArea.DrawArea.OuterBounds, bottomLeftCorner));
							// Only the first and last rows extend into the top and bottom page
							// strips.
							if (row == 0)
							{
								panelDrawArea.AddOutsideExtension(GetExtension(Alignment.Top, panelDrawArea.DrawArea.OuterBounds, this.pageAreas[Alignment.Top]));
							}
							if (row == rowCount - 1)
							{
								panelDrawArea.AddOutsideExtension(GetExtension(Alignment.Bottom, panelDrawArea.DrawArea.OuterBounds, this.pageAreas[Alignment.Bottom]));
							}
							break;
						case Alignment.Top:
							// Top offsets are measured from the top of the slot, so the first top
							// area sits highest, farthest from the panel.
							panelDrawArea = new Plot2dPanelDrawArea(new DrawArea(new RectangleF(bounds.Left, panelPosition.Y + this.panelAreaOffsets[panelArea], bounds.Width, spanSize),
								new MarginsF(0, 0, panelMargin.Left, panelMargin.Top), null, areaNode));
							panelDrawArea.Corners.Add(Alignment.Left, GetExtension(Alignment.Left, panelDrawArea.DrawArea.OuterBounds, topLeftCorner));
							panelDrawArea.Corners.Add(Alignment.Right, GetExtension(Alignment.Right, panelDrawArea.DrawArea.OuterBounds, topRightCorner));
							if (column == 0)
							{
								panelDrawArea.AddOutsideExtension(GetExtension(Alignment.Left, panelDrawArea.DrawArea.OuterBounds, this.pageAreas[Alignment.Left]));
							}
							if (column == columnCount - 1)
							{
								panelDrawArea.AddOutsideExtension(GetExtension(Alignment.Right, panelDrawArea.DrawArea.OuterBounds, this.pageAreas[Alignment.Right]));
							}
							break;
						case Alignment.Right:
							// Right offsets are measured from the panel's right edge, so the first
							// right area sits next to the panel.
							panelDrawArea = new Plot2dPanelDrawArea(new DrawArea(new RectangleF(bounds.Right + this.panelAreaOffsets[panelArea], bounds.Top, spanSize, bounds.Height),
								new MarginsF(panelMargin.Top, panelMargin.Bottom, 0, 0), null, areaNode));
							panelDrawArea.Corners.Add(Alignment.Top, GetExtension(Alignment.Top, panelDrawArea.DrawArea.OuterBounds, topRightCorner));
							panelDrawArea.Corners.Add(Alignment.Bottom, GetExtension(Alignment.Bottom, panelDrawArea.DrawArea.OuterBounds, bottomRightCorner));
							if (row == 0)
							{
								panelDrawArea.AddOutsideExtension(GetExtension(Alignment.Top, panelDrawArea.DrawArea.OuterBounds, this.pageAreas[Alignment.Top]));
							}
							if (row == rowCount - 1)
							{
								panelDrawArea.AddOutsideExtension(GetExtension(Alignment.Bottom, panelDrawArea.DrawArea.OuterBounds, this.pageAreas[Alignment.Bottom]));
							}
							break;
						default:
							// Any other alignment throws.
							throw new EnumNotImplementedException<Alignment>(panelArea.Alignment);
					}

					currentPanelAreas.Add(panelArea, panelDrawArea);
				}

				// Every panel area has an entry, which RenderCore and RenderHighlight look up for
				// each panel.
				plot2dPanel.PanelAreas = currentPanelAreas;
				return plot2dPanel;
			}

			/// <summary>
			/// A top or bottom extension keeps the area's x range and takes the corner's y range;
			/// left and right do the reverse. E.g. area (10,100,80,20) with a top corner
			/// (0,80,10,20) gives (10,80,80,20).
			/// </summary>
			private static Plot2dPanelDrawArea.Extension GetExtension(Alignment alignment, RectangleF area, RectangleF fullCorner)
			{
				switch (alignment)
				{
					case Alignment.Bottom:
					case Alignment.Top:
						return new Plot2dPanelDrawArea.Extension(alignment, new RectangleF(area.Left, fullCorner.Top, area.Width, fullCorner.Height));
					case Alignment.Left:
					case Alignment.Right:
						return new Plot2dPanelDrawArea.Extension(alignment, new RectangleF(fullCorner.Left, area.Top, fullCorner.Width, area.Height));
					default:
						throw new EnumNotImplementedException<Alignment>(alignment);
				}
			}

			public DrawArea CreatePageDrawAreaForRowOrColumn(IPlot2dPageArea area, Box parent, int rowOrColumnIndex,
				int rowOrColumnCount, bool isTrellising)
			{
				// Despite the names, panelSize is the slot pitch including attached panel areas,
				// and panelsAreasSize is the bare panel size.
				Size panelSize = this.pageLayout.PanelSizeIncludingAttachedAreas;
				Size panelsAreasSize = this.pageLayout.PanelSize;
				int spanSize = this.pageLayout.GetPageAreaSpan(area);
				// The offset stacks this area after the areas before it on the same side.
				int offset = this.pageAreaOffsets[area];
				MarginsF panelLayoutMargin = this.pageLayout.PanelLayout.Margins;
				Alignment areaAlignment = area.Alignment;

				float positionOnFirstPanel; // Position of area on first panel

				Box box = area.CreateBox(parent);
				// Pseudo classes mark the position in the row or column sequence so styles can
				// target first or last elements.
				box.AddPseudoClasses(PseudoClasses.ForSequenceElement(rowOrColumnIndex, rowOrColumnCount));
				switch (areaAlignment)
				{
					case Alignment.Bottom:
						box.AddPseudoClass("bottom");
						// Left aligned with parents
						float xRelativeToPage = this.trellisPanelsUpperLeft.X + panelSize.Width * rowOrColumnIndex + this.pageLayout.GetTotalPanelAreaSpans(Alignment.Left);
						// Bottom page areas are placed up from the page's bottom edge, so the
						// first sits lowest; e.g. top 0, height 400, margin 4, offset 0 and span
						// 20 give 376.
						positionOnFirstPanel = this.upperLeft.Y + this.pageLayout.PageSize.Height - this.pageLayout.PageMargins.Bottom - offset - spanSize;

						// Black magic areas to extend IScales beyond panel bounds
						bool isIScale = area is IScale;
						// Scale areas outside trellising get up to 10 extra pixels on each side,
						// limited to 75% of the grid's left x or of the bottom-right corner width;
						// e.g. a grid starting at x = 8 gives min(10, 6) = 6.
						bool renderScale = !isTrellising && isIScale;
						float preExtensionWidth = renderScale ? Math.Min(10f, trellisPanelsUpperLeft.X * 0.75f) : 0;
						float postExtensionWidth = renderScale ? Math.Min(10f, this.bottomRightCorner.Width * 0.75f) : 0;

						// Panel size equals x layout information
						return new DrawArea(new RectangleF(xRelativeToPage - preExtensionWidth, positionOnFirstPanel, panelsAreasSize.Width + preExtensionWidth + postExtensionWidth, spanSize),
												   new MarginsF(0, 0, panelLayoutMargin.Left, panelLayoutMargin.Right), new MarginsF(0, 0, preExtensionWidth, postExtensionWidth),box);
					case Alignment.Left:
						box.AddPseudoClass("left");
						// Left page areas stack from the left margin outward by offset; each row's
						// area starts at its row slot plus the top panel area spans.
						return new DrawArea(new RectangleF(this.upperLeftInsideMargins.X + offset, this.trellisPanelsUpperLeft.Y + panelSize.Height * rowOrColumnIndex + this.pageLayout.GetTotalPanelAreaSpans(Alignment.Top),
							spanSize, panelsAreasSize.Height),
							new MarginsF(panelLayoutMargin.Top, panelLayoutMargin.Bottom, 0, 0), null, box);
					case Alignment.Top:
						box.AddPseudoClass("top");
						// Top areas start after the left panel area spans and stop at the end of
						// the slot, so they sit above the panel and its right-side areas.
						int leftOffset = this.pageLayout.GetTotalPanelAreaSpans(Alignment.Left);
						float xPos = this.trellisPanelsUpperLeft.X + panelSize.Width * rowOrColumnIndex + leftOffset;
						positionOnFirstPanel = this.upperLeftInsideMargins.Y + offset;
						float width = panelSize.Width - leftOffset;
						return new DrawArea(new RectangleF(xPos, positionOnFirstPanel, width, spanSize),
								   new MarginsF(0, 0, panelLayoutMargin.Left, panelLayoutMargin.Right), null, box);
					case Alignment.Right:
						box.AddPseudoClass("right");
						// Right page areas are placed in from the page's right edge, so the first
						// sits outermost.
						return new DrawArea(new RectangleF(this.upperLeft.X + this.pageLayout.PageSize.Width - this.pageLayout.PageMargins.Right - offset - spanSize,
														   this.trellisPanelsUpperLeft.Y + panelSize.Height * rowOrColumnIndex + this.pageLayout.GetTotalPanelAreaSpans(Alignment.Top),
														   spanSize, panelSize.Height),
												   new MarginsF(panelLayoutMargin.Top, panelLayoutMargin.Bottom, 0, 0), null, box);
					default:
						// Any other alignment throws.
						throw new EnumNotImplementedException<Alignment>(area.Alignment);
				}
			}

		#region Private methods

			/// <summary>
			/// Sets the offsets from the edge of the page to a page area.
			/// </summary>
			private void SetPageOffsets()
			{
				Dictionary<Alignment, int> offsets = new Dictionary<Alignment, int>();
				foreach (Alignment alignment in Enum.GetValues(typeof(Alignment)))
				{
					// Each side starts at the extra room an extension needs beyond the page areas;
					// e.g. page areas of 20 and an extension of 25 give a start offset of 5.
					int offset = this.pageLayout.GetFullPageSpans(alignment) - this.pageLayout.GetSumOfAllPageSpans(alignment);
					offsets.Add(alignment, offset);
				}

				this.pageAreaOffsets = new Dictionary<IPlot2dPageArea, int>();
				foreach (IPlot2dPageArea pageArea in this.pageLayout.PageAreas)
				{
					Alignment alignment = pageArea.Alignment;
					this.pageAreaOffsets.Add(pageArea, offsets[alignment]);
					// Each area on a side starts where the previous one on that side ended.
					offsets[alignment] += this.pageLayout.GetPageAreaSpan(pageArea);
				}
			}

			/// <summary>
			/// Sets the offsets from the edge of the panel to a panel area.
			/// </summary>
			private void SetPanelOffsets()
			{
				Dictionary<Alignment, int> offsets = new Dictionary<Alignment, int>();
				foreach (Alignment alignment in Enum.GetValues(typeof(Alignment)))
				{
					// Panel area offsets on every side start at the panel slot edge.
					offsets.Add(alignment, 0);
				}

				this.panelAreaOffsets = new Dictionary<IPlot2dPanelArea, int>();
				foreach (IPlot2dPanelArea panelArea in this.pageLayout.PanelAreas)
				{
					Alignment alignment = panelArea.Alignment;
					this.panelAreaOffsets.Add(panelArea, offsets[alignment]);
					// Panel areas stack per side in the order of PageLayout.PanelAreas.
					offsets[alignment] += this.pageLayout.GetPanelAreaSpan(panelArea);
				}
			}

		#endregion
		}

		/// <summary>
		/// Top-aligned panel area that draws each panel's own category labels in Panels mode, one
		/// line per hierarchy level; its interaction members do nothing.
		/// </summary>
		private class TrellisPanelHeader : IPlot2dPanelArea
		{
			private readonly Plot2dLayout plot2dLayout;
			private bool visible;
			private float span;

			public TrellisPanelHeader(Plot2dLayout plot2dLayout)
			{
				this.plot2dLayout = plot2dLayout;
				this.visible = true;
				// A span of -1 makes Get2dAreaSpan ask GetPreferredSpan.
				this.span = -1;
			}

			public float GetPreferredOutsideExtensionSpan(RenderContext ctx, Alignment alignment)
			{
				// The header never asks for room outside the panel grid.
				return 0;
			}

			public void BeginRender(int pageIndex, Plot2dViewContext viewContext)
			{
			}

			public Box CreateBox(Box parent)
			{
				// The header box overrides the font with the trellis header font.
				return new FontOverrideBox(ContainmentModel.TrellisPanelHeader, parent, null,
									 this.plot2dLayout.trellis.HeaderFontInfo);
			}

			public void RenderPanelBackground(RenderContext ctx, Plot2dPanel panel)
			{
			}

			public void Render(RenderContext ctx, Plot2dPanel panel, Plot2dPanelDrawArea drawArea, DataView2 plotView, Plot2dViewContext viewContext)
			{
				// In rows/columns mode the page-level trellis headers draw the labels instead.
				if (this.plot2dLayout.trellis.TrellisMode != TrellisMode.Panels)
				{
					return;
				}
				// Draws the labels that Layout stored on the panel, in horizontal rows.
				plot2dLayout.RenderHeader(ctx, drawArea.DrawArea.Box, drawArea.DrawArea.OuterBounds, panel.PanelHeaderRows, true);
			}
		
			public void EndRender()
			{
			}

			public void RenderHighlight(RenderContext ctx, Plot2dPanel panel, Plot2dPanelDrawArea panelDrawArea, DeviceMapper deviceMapper)
			{
			}

			#region IPlot2dArea Members

			bool IPlot2dArea.SupportsPlotInteraction
			{
				// Opts out of plot interaction and axis marking.
				get { return false; }
			}

			bool IPlot2dArea.SupportsAxisMarking
			{
				get { return false; }
			}

			#endregion

			#region IPlot2dPanelArea Members

			public bool Visible
			{
				get { return this.visible; }
				set { this.visible = value; }
			}

			public Alignment Alignment
			{
				get { return Alignment.Top; }
			}

			public float AutoHidePriority
			{
				// A negative priority keeps HideAreas from ever hiding the panel header.
				get { return -1; }
			}

			public float Span
			{
				get { return this.span; }
				set { this.span = value; }
			}

			public float GetPreferredSpan(RenderContext ctx)
			{
				if (this.plot2dLayout.trellis.TrellisMode != TrellisMode.Panels) return 0;
				// Font height truncated, times the level count; e.g. 14.6 gives 14, times 2 levels
				// is 28. Outside Panels mode the span is 0.
				return (int)ctx.HeightOfFont(plot2dLayout.trellis.HeaderFontInternal) * HeaderLevelCount(this.plot2dLayout.trellis.PanelAxis);
			}

			#endregion

			public void Mark(Plot2dMarkInfo markInfo, Plot2dViewContext viewContext)
			{
			}

			public void ZoomAroundPoint(IPlot2dZoomAroundPointResult zoomResult, RenderContext ctx, RectangleF area, PointF p, double zoomFactor)
			{
			}

			public void Pick(Plot2dLayout layout, RenderContext ctx, Plot2dPickInfo pickInfo, RectangleF area, DataView2 plotView, Plot2dViewContext viewContext)
			{
			}

			public void Activate(RenderContext ctx, PointF point)
			{
			}
		}

		/// <summary>
		/// Page-level area that draws the page, column or row trellis headers in rows/columns mode;
		/// when labels repeat across neighbouring columns or rows, their headers are joined into
		/// one.
		/// </summary>
		private class TrellisHeader : IPlot2dPageArea
		{
			private readonly Plot2dLayout plot2dLayout;
			private readonly TrellisHeaderType type;
			private bool visible;
			private float span;
			private int pageIndex;

			/// <summary>
			/// Supply a type so we have access to the correct data in the panel.
			/// </summary>
			public TrellisHeader(Plot2dLayout plot2dLayout, TrellisHeaderType type)
			{
				this.plot2dLayout = plot2dLayout;
				this.type = type;
				this.visible = true;
				this.span = -1;
				// -1 until BeginRender supplies the page being drawn.
				this.pageIndex = -1; // No page
			}

			#region IPlot2dPageArea Members

			public bool Visible
			{
				get { return this.visible; }
				set { this.visible = value; }
			}

			public Alignment Alignment
			{
				get
				{
					// Row headers sit to the right of the grid; page and column headers sit above
					// it.
					if (this.type == TrellisHeaderType.Row)
					{
						return Alignment.Right;
					}
					else
					{
						return Alignment.Top;
					}
				}
			}

			public float AutoHidePriority
			{
				// Never hidden by HideAreas.
				get { return -1; }
			}

			bool IPlot2dArea.SupportsPlotInteraction
			{
				get { return false; }
			}

			bool IPlot2dArea.SupportsAxisMarking
			{
				get { return false; }
			}

			public float Span
			{
				get { return this.span; }
				set { this.span = value; }
			}

			public float GetPreferredSpan(RenderContext ctx)
			{
				// In Panels mode these headers take no room; there the panel header shows the
				// labels.
				if (this.plot2dLayout.trellis.TrellisMode != TrellisMode.RowsColumns) return 0;
				int minHeight = (int)ctx.HeightOfFont(this.plot2dLayout.trellis.HeaderFontInternal);
				switch (this.type)
				{
					case TrellisHeaderType.Page:
						return minHeight * HeaderLevelCount(this.plot2dLayout.trellis.PageAxis);
					case TrellisHeaderType.Column:
						return minHeight * HeaderLevelCount(this.plot2dLayout.trellis.ColumnAxis);
					case TrellisHeaderType.Row:
						return minHeight * HeaderLevelCount(this.plot2dLayout.trellis.RowAxis);
					default:
						throw new EnumNotImplementedException<TrellisHeaderType>(this.type);
				}
			}

			public void BeginRender(int pageIndex, Plot2dViewContext viewContext)
			{
				// The page index from BeginRender selects the label drawn by the page header.
				this.pageIndex = pageIndex;
			}

			public Box CreateBox(Box grandParent)
			{
				// An extra TrellisPanel box sits between the parent and the header box.
				Box panel = new Box(ContainmentModel.TrellisPanel, grandParent);
				return new FontOverrideBox(ContainmentModel.TrellisPanelHeader, panel, null, this.plot2dLayout.trellis.HeaderFontInfo);
			}

			public void RenderPanelAttachment(RenderContext ctx, IList<Plot2dPanel> panelList, DrawArea drawArea, DeviceMapper deviceMapper, DataView2 plotView, Plot2dViewContext viewContext)
			{
			}

			public void RenderPanelBackground(RenderContext ctx, Plot2dPanel panel)
			{
			}

			void IPlot2dPageArea.RenderHighlight(RenderContext ctx, IList<Plot2dPanel> panelList, DrawArea drawArea, DeviceMapper deviceMapper, Plot2dViewContext viewContext)
			{
			}

			/// <summary>
			/// Renders the page, column or row headers above and beside the panels.
			/// </summary>
			void IPlot2dPageArea.RenderFullAttachment(RenderContext ctx, DrawArea[] panelDrawAreas, RectangleF firstExtension, RectangleF secondExtension)
			{
				// Only rows/columns mode draws these headers.
				if (this.plot2dLayout.trellis.TrellisMode != TrellisMode.RowsColumns)
				{
					return;
				}
				switch (type)
				{
					case TrellisHeaderType.Page:
						// The page header spans from the first column's draw area to the last
						// column's right edge, with the first column's height.
						RectangleF headerRect = new RectangleF(panelDrawAreas[0].OuterBounds.Location, new SizeF(panelDrawAreas[panelDrawAreas.Length - 1].OuterBounds.Right - panelDrawAreas[0].OuterBounds.Left, panelDrawAreas[0].OuterBounds.Height));
						CategoryMapper pageMapper = this.plot2dLayout.trellis.GetPageMapper();
						// Labels for the page leaf, formatted with the level delimiter.
						string[] levelValues = FormatTrellisHeaderRows(pageMapper.GetFormattedLeafValues(pageMapper.MapCategoryToLeaf(pageIndex)));
						this.plot2dLayout.RenderHeader(ctx, panelDrawAreas[0].Box, headerRect, levelValues, true);
						break;
					case TrellisHeaderType.Column:
						int columnHeaderLevelCount = HeaderLevelCount(this.plot2dLayout.trellis.ColumnAxis);
						// One running header per level: it grows while neighbouring columns share
						// labels and is drawn when they differ.
						JoinedHeader[] currentHeaders = new JoinedHeader[columnHeaderLevelCount]; // holds accumulated header entries in each row
						for (int level = 0; level < columnHeaderLevelCount; level++)
						{
							currentHeaders[level] = new JoinedHeader(string.Empty, RectangleF.Empty);
						}
						int panelColumnCount = this.plot2dLayout.trellis.GetColumnCount();
						string[] headerLabels = new string[columnHeaderLevelCount];

						// panelDrawAreas holds one entry per column, in column order, because
						// RenderPageAreaAttachedToPanel records a draw area for every column.
						for (int panelIndex = 0; panelIndex < panelColumnCount; panelIndex++)
						{
							RectangleF panelRect = panelDrawAreas[panelIndex].OuterBounds;
							if (!this.plot2dLayout.IsVisible(panelRect))
							{
								continue;
							}

							CategoryMapper columnMapper = this.plot2dLayout.trellis.GetColumnMapper();
							// Each level takes an equal share of the header height, e.g. 30 pixels
							// with 2 levels gives 15.
							float levelHeight = columnHeaderLevelCount == 0 ? panelRect.Height : panelRect.Height / columnHeaderLevelCount;
							string[] panelHeaderLabels = columnMapper.GetFormattedLeafValues(columnMapper.MapCategoryToLeaf(panelIndex));
							for (int level = 0; level < columnHeaderLevelCount; level++)
							{
								bool match = true;
								// A level matches only if it and every level above it have the
								// same labels, so a lower level is never joined across a split in
								// a higher one.
								for (int i = level; match && i >= 0; i--)
								{
									match = panelHeaderLabels[i] == headerLabels[i];
								}
								if (match)
								{
									RectangleF currentRect = currentHeaders[level].Rectangle;
									// The gap between the running header's right edge and this
									// column is included, so a joined header also covers the space
									// between columns.
									float gap = panelRect.Left - currentRect.X - currentRect.Width;
									RectangleF joinedRect = new RectangleF(currentRect.X, currentRect.Y, currentRect.Width + panelRect.Width + gap, currentRect.Height);
									currentHeaders[level].Rectangle = joinedRect;
								}
								else
								{
									// The finished header is drawn before a new one starts; the
									// initial placeholder has an empty rectangle, which
									// RenderHeader skips.
									plot2dLayout.RenderHeader(ctx, panelDrawAreas[panelIndex].Box, currentHeaders[level].Rectangle, currentHeaders[level].Text, true);
									// Level n sits n level-heights below the top of the area.
									RectangleF headerRect2 = new RectangleF(panelRect.Left, panelRect.Top + level * levelHeight, panelRect.Width, levelHeight);
									currentHeaders[level] = new JoinedHeader(panelHeaderLabels[level], headerRect2);
								}
							}
							// The labels of the last visible column are what the next column is
							// compared against.
							headerLabels = panelHeaderLabels;
						}
						// Render last headers
						for (int i = 0; i < columnHeaderLevelCount; i++)
						{
							// Headers still open after the last column are drawn here if they are
							// visible.
							if (this.plot2dLayout.IsVisible(currentHeaders[i].Rectangle))
							{
								plot2dLayout.RenderHeader(ctx,
														  panelDrawAreas.Last().Box,
														  currentHeaders[i].Rectangle,
														  currentHeaders[i].Text,
														  true);
							}
						}

						break;
					case TrellisHeaderType.Row:
						int rowHeaderLevelCount = HeaderLevelCount(this.plot2dLayout.trellis.RowAxis);
						JoinedHeader[] currentHeadersHorizontal = new JoinedHeader[rowHeaderLevelCount]; // holds accumulated header entries in each row
						for (int level = 0; level < rowHeaderLevelCount; level++)
						{
							currentHeadersHorizontal[level] = new JoinedHeader(string.Empty, RectangleF.Empty);
						}
						// Row headers walk the rows top to bottom, the same way column headers
						// walk columns left to right.
						int panelRowCount = this.plot2dLayout.trellis.GetRowCount();
						string[] headerLabelsHorizontal = new string[rowHeaderLevelCount];

						for (int panelIndex = 0; panelIndex < panelRowCount; panelIndex++)
						{
							RectangleF panelRect = panelDrawAreas[panelIndex].OuterBounds;
							if (!this.plot2dLayout.IsVisible(panelRect))
							{
								continue;
							}


							CategoryMapper rowMapper = this.plot2dLayout.trellis.GetRowMapper();
							// For rows this value is the width of each level column: e.g. 60
							// pixels with 3 levels gives 20.
							float levelHeight = rowHeaderLevelCount == 0 ? panelRect.Width : panelRect.Width / rowHeaderLevelCount;
							string[] panelHeaderLabels = rowMapper.GetFormattedLeafValues(rowMapper.MapCategoryToLeaf(panelIndex));
							for (int level = 0; level < rowHeaderLevelCount; level++)
							{
								bool match = true;
								for (int i = level; match && i >= 0; i--)
								{
									match = panelHeaderLabels[i] == headerLabelsHorizontal[i];
								}
								if (match)
								{
									RectangleF currentRect = currentHeadersHorizontal[level].Rectangle;
									// Joined row headers grow by the panel height; no gap is added
									// between rows.
									currentHeadersHorizontal[level].Rectangle = new RectangleF(currentRect.X, currentRect.Y, currentRect.Width, currentRect.Height + panelRect.Height);
								}
								else
								{
									// Row headers are drawn with vertical text.
									plot2dLayout.RenderHeader(ctx, panelDrawAreas[panelIndex].Box, currentHeadersHorizontal[level].Rectangle, currentHeadersHorizontal[level].Text, false);
									// Levels are laid out right to left: with 3 levels of 20
									// pixels, level 0 starts at left + 40.
									RectangleF headerRect2 = new RectangleF(panelRect.Left + levelHeight * (rowHeaderLevelCount - level - 1), panelRect.Top, levelHeight, panelRect.Height);
									currentHeadersHorizontal[level] = new JoinedHeader(panelHeaderLabels[level], headerRect2);
								}
							}
							headerLabelsHorizontal = panelHeaderLabels;
						}
						// Render last headers
						for (int i = 0; i < rowHeaderLevelCount; i++)
						{
							if (this.plot2dLayout.IsVisible(currentHeadersHorizontal[i].Rectangle))
							{
								plot2dLayout.RenderHeader(ctx,
														  panelDrawAreas.Last().Box,
														  currentHeadersHorizontal[i].Rectangle,
														  currentHeadersHorizontal[i].Text,
														  false);
							}
						}
						break;
				}
			}

			public void EndRender()
			{
			}

			public void Mark(Plot2dMarkInfo markInfo, Plot2dViewContext viewContext)
			{
			}

			public void ZoomAroundPoint(IPlot2dZoomAroundPointResult zoomResult, RenderContext ctx, RectangleF area, PointF p, double zoomFactor)
			{
			}

			public void Pick(Plot2dLayout layout, RenderContext ctx, Plot2dPickInfo pickInfo, RectangleF area, DataView2 plotView, Plot2dViewContext viewContext)
			{
			}

			public void Activate(RenderContext ctx, PointF point)
			{
			}

			/// <summary>
			/// A header whose text is fixed but whose rectangle grows as matching columns or rows
			/// are joined.
			/// </summary>
			private class JoinedHeader
			{
				private readonly string headerText;
				private RectangleF rectangle;
				public JoinedHeader(string headerText, RectangleF rectangle)
				{
					this.headerText = headerText;
					this.rectangle = rectangle;
				}

				public string Text
				{
					get { return this.headerText; }
				}

				public RectangleF Rectangle
				{
					get { return this.rectangle; }
					set { this.rectangle = value; }
				}
			}

			#endregion
		}

		/// <summary>
		/// Chooses which trellis axis a TrellisHeader shows and so which side it aligns to.
		/// </summary>
		private enum TrellisHeaderType
		{
			Page,
			Column,
			Row
		}
	}
}
