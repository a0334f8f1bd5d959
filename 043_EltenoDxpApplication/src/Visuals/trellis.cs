using System;
using System.Drawing;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.Components;

using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.DocumentModel.RuntimeProperties;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Application.Visuals.Styles;




/// <summary>
/// Namespace for the Elteno visualizations.
/// </summary>
namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Holds information about trellising (splitting up the visualization into smaller visualizations).
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[PersistenceVersion(18, 0)]
	public class Trellis : DocumentNode, IAxisConfigureService
    {
		private readonly TrellisAxis columnAxis;
		private readonly TrellisAxis rowAxis;
		private readonly TrellisAxis pageAxis;
		private readonly TrellisAxis panelAxis;
		private readonly LegendTrellisItem legendItem;
		private readonly UndoableProperty<TrellisMode> trellisMode;
		private readonly UndoableProperty<int> manualRowCount;
		private readonly UndoableProperty<int> manualColumnCount;
		private readonly UndoableProperty<int> activePageIndex;
		private readonly UndoableProperty<bool> manualLayout;

		[NonSerialized]
		private readonly RuntimeProperty<int> activePageIndexRuntime;

		[NonSerialized]
		private readonly RuntimeProperty<int> pageCountRuntime;

		
		
		internal Trellis()
		{
			CreateReadOnlyProperty<TrellisAxis>(PrivatePropertyNames.ColumnAxis, new TrellisAxis("Columns"), out columnAxis);
			CreateReadOnlyProperty<TrellisAxis>(PrivatePropertyNames.RowAxis, new TrellisAxis("Rows"), out rowAxis);
			CreateReadOnlyProperty<TrellisAxis>(PrivatePropertyNames.PageAxis, new TrellisAxis("Pages"), out pageAxis);
			CreateReadOnlyProperty<TrellisAxis>(PrivatePropertyNames.PanelAxis, new TrellisAxis("Panels"), out panelAxis);
			CreateReadOnlyProperty<LegendTrellisItem>(PrivatePropertyNames.LegendItem, new LegendTrellisItem(true), out legendItem);
			CreateProperty(PropertyNames.TrellisMode, out trellisMode, TrellisMode.RowsColumns);
			CreateProperty(PropertyNames.ManualLayout, out manualLayout, false);
			CreateProperty(PropertyNames.ManualRowCount, out manualRowCount, 2);
			CreateProperty(PropertyNames.ManualColumnCount, out manualColumnCount, 2);
			CreateProperty(PropertyNames.ActivePageIndex, out activePageIndex, 0);
			// The computed page count and clamped index are created last, after the properties
			// they read exist.
			InitRuntimeProperties(out pageCountRuntime, out activePageIndexRuntime);
		}

		
		
		private void InitRuntimeProperties(out RuntimeProperty<int> pageCountRuntime, out RuntimeProperty<int> activePageIndexRuntime)
		{
			CreateRuntimeProperty(PropertyNames.PageCount, out pageCountRuntime, PageCountTrigger, PageCountCompute);
			CreateRuntimeProperty(PropertyNames.ActivePageIndexRuntime, out activePageIndexRuntime, ActivePageIndexRuntimeTrigger, ActivePageIndexRuntimeCompute);
		}
		
		
		private static readonly StatelessDependencyDeclarer PageCountTrigger = PageCountTrigger_;
		
		
		/// <summary>
		/// Inside a layered visualization the trigger is rebuilt whenever the trellis visualization
		/// changes, so it always watches the trellis that currently controls paging.
		/// </summary>
		private static Trigger PageCountTrigger_(DocumentNode node)
		{
			ILayeredVisualization layeredVisualization = node.Context.GetAncestor<TrellisVisualization>() as ILayeredVisualization;
			if (layeredVisualization != null)
			{
				return layeredVisualization.CreateTrellisVisualizationChangedTrigger(vis => CreatePageCountTrigger(vis.Trellis));
			}
			return CreatePageCountTrigger((Trellis)node);
		}
		
		
		/// <summary>
		/// In a layered visualization the trellis of the trellis visualization governs paging.
		/// Returns null when that visualization has none, and the computers then fall back to 1
		/// page and index 0.
		/// </summary>
		private static Trellis GetActualTrellisControllingNode(DocumentNode node)
		{
			ILayeredVisualization layeredVisualization = node.Context.GetAncestor<TrellisVisualization>() as ILayeredVisualization;
			if (layeredVisualization != null)
			{
				return layeredVisualization.GetTrellisVisualization()?.Trellis;
			}
			return (Trellis)node;
		}
		
		
		/// <summary>
		/// Always returns at least 1. It reads the controlling trellis, so a layered visualization
		/// reports the page count of its trellis visualization rather than its own settings.
		/// </summary>
		private static readonly StatelessPropertyComputer<int> PageCountCompute = node =>
		{
			Trellis trellisController = GetActualTrellisControllingNode(node);
			if (trellisController == null)
			    return 1;

			if (trellisController.TrellisMode == TrellisMode.RowsColumns)
			{
				// In RowsColumns mode pages come only from the page axis. With no page expression
				// there is exactly one page, even if the page mapper still holds categories.
				if (trellisController.PageAxis.PlotExpression.IsEmpty)
					return 1;

				// Never fewer than one page, even when the page axis has no categories.
				return Math.Max(1, trellisController.PageAxis.Categorical.RowMapper.CategoryCount);
			}
			int panelCount = trellisController.PanelAxis.Categorical.RowMapper.CategoryCount;
			int visiblePanelCount = trellisController.GetRowCount() * trellisController.GetColumnCount();
			// An empty grid would divide by zero, so a single page is reported instead.
			if (visiblePanelCount > 0)
			{
				// Ceiling division of panels by cells per page. For example, 23 panels on a 3 × 3
				// grid give 23 / 9 = 2 with remainder 5, so 3 pages.
				int pageCount = panelCount / visiblePanelCount;
				if (panelCount % visiblePanelCount != 0)
					pageCount++;
				return Math.Max(1, pageCount);
			}
			return 1;
		};
		
		
		private static readonly StatelessDependencyDeclarer ActivePageIndexRuntimeTrigger = ActivePageIndexRuntimeTrigger_;
		
		
		private static Trigger ActivePageIndexRuntimeTrigger_(DocumentNode node)
		{
			ILayeredVisualization layeredVisualization = node.Context.GetAncestor<TrellisVisualization>() as ILayeredVisualization;
			if (layeredVisualization != null)
			{
				return layeredVisualization.CreateTrellisVisualizationChangedTrigger(vis => CreateActivePageIndexTrigger(vis.Trellis));
			}
			return CreateActivePageIndexTrigger((Trellis)node);
		}
		
		
		/// <summary>
		/// Clamps the stored index into 0..PageCount-1 without changing it. For example, a stored
		/// index of 5 with 3 pages gives 2, and if the page count grows again, page 5 comes back.
		/// </summary>
		private static readonly StatelessPropertyComputer<int> ActivePageIndexRuntimeCompute = node =>
		{
			Trellis trellisController = GetActualTrellisControllingNode(node);
			if (trellisController == null)
				return 0;

			// The stored value is clamped at zero as well, because the stored value is not
			// validated when it is restored from a document.
			int value = Math.Max(0, trellisController.activePageIndex.Value);
			int maxPageIndex = Math.Max(0, trellisController.PageCount - 1);
			return Math.Min(value, maxPageIndex);
		};
		
		
		/// <summary>
		/// Obsolete.
		/// </summary>
		/// <value>The header font.</value>
		[Obsolete("This API will not work on Linux. Please use HeaderFontMetadata instead.")]
		public Font HeaderFont
		{
			[ApiVersion("2.0")]
			get { return Drawing.ConversionExtensions.ConvertToSystemDrawing(HeaderFontInternal); }
			[ApiVersion("2.0")]
			set { HeaderFontInternal = Drawing.ConversionExtensions.ConvertToSfFont(value); }
		}

		/// <summary>
		/// Controls the font for the header of the trellis.
		/// </summary>
		public FontMetadata HeaderFontMetadata
		{
			[ApiVersion("12.5.0")]
			get { return this.GetFontInfo(PropertyNames.HeaderFont, ContainmentModel.TrellisPanelHeader).ToMetadata(); }
			[ApiVersion("12.5.0")]
			set { Robustness.ValidateArgumentNotNull(nameof(value), value); this.SetFont(PropertyNames.HeaderFont, value.ToFontInfo()); }
		}

		internal Drawing.SfFont HeaderFontInternal
		{
			get { return HeaderFontMetadata.ToFontInfo().ToCachedFont(); }
			set { Robustness.ValidateArgumentNotNull(nameof(value), value); HeaderFontMetadata = new FontInfo(value).ToMetadata(); }
		}

		/// <summary>
		/// Returns whether any of the axis is assigned or expression.
		/// </summary>
		public bool IsTrellising
		{
			[ApiVersion("2.0")]
			get
			{
				if (TrellisMode == TrellisMode.RowsColumns)
				{
					// In RowsColumns mode the panel axis is ignored, and in Panels mode only the
					// panel axis counts.
					return !rowAxis.PlotExpression.IsEmpty || !columnAxis.PlotExpression.IsEmpty || !pageAxis.PlotExpression.IsEmpty;
				}
				return !panelAxis.PlotExpression.IsEmpty;
			}
		}

		/// <summary>
		/// Gets or sets the fixed grid number of rows when using manual layout.
		/// </summary>
		public int ManualRowCount
		{
			[ApiVersion("2.0")]
			get { return manualRowCount.Value; }
			[ApiVersion("2.0")]
			set
			{
				// Setting a count also turns manual layout on, in one transaction. The
				// ManualLayout setter runs first and may fill the other count from the current
				// grid.
				Robustness.ValidateArgumentNotNegative("RowCount", value);
				Transactions.ExecuteTransaction(() =>
				{
					ManualLayout = true;
					manualRowCount.Value = value;
				});
			}
		}

		/// <summary>
		/// Gets or sets the fixed grid number of columns when using manual layout.
		/// </summary>
		public int ManualColumnCount
		{
			[ApiVersion("2.0")]
			get { return manualColumnCount.Value; }
			[ApiVersion("2.0")]
			set
			{
				Robustness.ValidateArgumentNotNegative("ColumnCount", value);
				Transactions.ExecuteTransaction(() =>
				{
					ManualLayout = true;
					manualColumnCount.Value = value;
				});
			}
		}

		/// <summary>
		/// Returns the number of pages after trellising the visualization. If no trellising is done, PageCount has the value 1.
		/// </summary>
		public int PageCount
		{
			[ApiVersion("2.0")]
			get { return pageCountRuntime.Value; }
		}

		/// <summary>
		/// Gets or sets the page index to show when the trellis has more than one page.
		/// Note: Normally the active trellis page index cannot be entirely determined here since the value is clamped to the available (available meaning PageCount - 1) page range at compute time. This behavior can be "observed" by reading
		/// ActivePageIndexRuntime.
		/// </summary>
		public int ActivePageIndex
		{
			[ApiVersion("2.0")]
			get { return activePageIndex.Value; }
			[ApiVersion("2.0")]
			set
			{
				// Only the lower bound is checked here. The upper bound is applied when
				// ActivePageIndexRuntime is computed.
				Robustness.ValidateArgumentNotNegative("ActivePageIndex", value);
				activePageIndex.Value = value;
			}
		}

		/// <summary>
		/// Returns the active page index.
		/// </summary>
		public int ActivePageIndexRuntime
		{
			[ApiVersion("2.0")]
			get { return activePageIndexRuntime.Value; }
		}

		/// <summary>
		/// Returns the row axis.
		/// </summary>
		public TrellisAxis RowAxis
		{
			[ApiVersion("2.0")]
			get { return rowAxis; }
		}

		/// <summary>
		/// Returns the column axis.
		/// </summary>
		public TrellisAxis ColumnAxis
		{
			[ApiVersion("2.0")]
			get { return columnAxis; }
		}

		/// <summary>
		/// Returns the page axis.
		/// </summary>
		public TrellisAxis PageAxis
		{
			[ApiVersion("2.0")]
			get { return pageAxis; }
		}

		/// <summary>
		/// Gets the axis for the trellis panels.
		/// </summary>
		public TrellisAxis PanelAxis
		{
			[ApiVersion("2.0")]
			get { return panelAxis; }
		}

		/// <summary>
		/// Gets or sets the trellis mode.
		/// </summary>
		public TrellisMode TrellisMode
		{
			[ApiVersion("2.0")]
			get { return trellisMode.Value; }
			[ApiVersion("2.0")]
			set { trellisMode.Value = value; }
		}

		/// <summary>
		/// Gets or sets whether the trellis manual layout is used. If set to false, the layout is calculated based on the available space.
		/// Note: Accessing this property, returns the value determined by the underlying property that backs it.
		/// However, the underlying property setter is private (and replaced by this property's setter), that instead of just set the value also performs "shifting" between
		/// non-fixed and fixed layout. In other words use this property to set the value.
		/// </summary>
		public bool ManualLayout
		{
			[ApiVersion("2.0")]
			get { return manualLayout.Value; }
			[ApiVersion("2.0")]
			set
			{
				// Setting the same value does nothing, so a manual grid already in place is never
				// reseeded.
				if (manualLayout.Value != value)
				{
					Transactions.ExecuteTransaction(() =>
					{
						if (value)
						{
							// Fills only counts that are zero, using the grid currently on screen.
							// Computation is suppressed here, and 2 × 2 is used when no computed
							// size is available. The whole switch is one transaction, so it is
							// undone as one step.
							Size currentLayout = RuntimePropertyComputation.DoNotCompute(GetCurrentPageSize, new Size(2, 2));
							if (manualRowCount.Value == 0) manualRowCount.Value = currentLayout.Height;
							if (manualColumnCount.Value == 0) manualColumnCount.Value = currentLayout.Width;
						}
						manualLayout.Value = value;
					});
				}
			}
		}

		
		/// <summary>
		/// Writes the backing values directly, so the other counts are not filled from the current
		/// grid as the ManualLayout setter would do.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal void SetManualLayout(int rowCount, int columnCount)
		{
			Transactions.ExecuteTransaction(() =>
			{
				manualLayout.Value = true;
				manualRowCount.Value = rowCount;
				manualColumnCount.Value = columnCount;
			});
		}
		

		internal static Trigger CreatePageCountTrigger(Trellis trellis)
		{
			// Page count depends on the page axis expression and categories, the panel categories,
			// the mode and the manual grid. A new input to PageCountCompute must be added here
			// too, or the value goes stale.
			return Trigger.CreateCompositeTrigger(Trigger.CreatePropertyTrigger(trellis.PageAxis, Axis.PropertyNames.PlotExpression, Axis.PropertyNames.RowMapper), Trigger.CreatePropertyTrigger(trellis.PanelAxis, Axis.PropertyNames.RowMapper), Trigger.CreatePropertyTrigger(trellis, PropertyNames.TrellisMode, PropertyNames.ManualLayout, PropertyNames.ManualColumnCount, PropertyNames.ManualRowCount));
		}

		
		internal static Trigger CreateActivePageIndexTrigger(Trellis trellis)
		{
			// Depends on PageCount itself, so the clamped index follows when pages appear or
			// disappear.
			return Trigger.CreatePropertyTrigger(trellis, PropertyNames.TrellisMode, PropertyNames.PageCount, PropertyNames.ActivePageIndex);
		}


		[DoNotUseOutsideAssembly]
		internal FontInfo? HeaderFontInfo
		{
			get
			{
				return GetNullableProperty((FontPropertyName)PropertyNames.HeaderFont);
            }
			set
			{
				SetNullableProperty((FontPropertyName)PropertyNames.HeaderFont, value);
			}
		}

		/// <summary>
		/// Returns the configuration for the trellis legend.
		/// </summary>
		public LegendTrellisItem LegendItem { [ApiVersion("7.0.0")] get { return legendItem; } }

		internal CategoryMapper GetPageMapper()
		{
			return pageAxis.Categorical.RowMapper;
		}

		internal CategoryMapper GetRowMapper()
        {
            return rowAxis.Categorical.RowMapper;
        }

		internal CategoryMapper GetColumnMapper()
        {
            return columnAxis.Categorical.RowMapper;
        }

		internal CategoryMapper GetPanelMapper()
		{
			return panelAxis.Categorical.RowMapper;
		}

		internal bool GetHasPages()
		{
			// Panels mode always has pages. RowsColumns mode has pages only when the page axis has
			// categories.
			return trellisMode.Value != TrellisMode.RowsColumns || GetPageMapper().CategoryCount > 0;
		}

		internal int GetRowCount()
		{
			if (trellisMode.Value == TrellisMode.RowsColumns)
			{
				return GetRowMapper().CategoryCount;
			}

			return GetCurrentPageSize().Height;
		}

		internal int GetColumnCount()
		{
			if (trellisMode.Value == TrellisMode.RowsColumns)
			{
				return GetColumnMapper().CategoryCount;
			}

			return GetCurrentPageSize().Width;
		}

		
		[DoNotUseOutsideAssembly]
		internal void ClearDataReferences()
		{
			PageAxis.ClearDataReferences();
			ColumnAxis.ClearDataReferences();
			RowAxis.ClearDataReferences();
			PanelAxis.ClearDataReferences();
		}
		

		/// <summary>
		/// Computes the grid for one page in Panels mode. With manual layout the manual counts are
		/// the upper bounds; otherwise the grid is capped at 10 × 10.
		/// </summary>
		private Size GetCurrentPageSize()
		{
			// When fixed rows and/or columns are set, we just use that.
			// Otherwise try to create a layout as short and wide as possible.

			int rowsAvailable = manualLayout.Value ? manualRowCount.Value : 10;
			int colsAvailable = manualLayout.Value ? manualColumnCount.Value : 10;
			int numItems = GetPanelMapper().CategoryCount;
			// When there are more panels than grid cells, the full grid is used and the extra
			// panels go to later pages. For example, a manual 2 × 2 grid with 5 panels returns 2 ×
			// 2, and PageCount becomes 2.
			if (numItems > rowsAvailable * colsAvailable)
			{
				return new Size(colsAvailable, rowsAvailable);
			}

			// Worked example for automatic layout with 7 panels: the ratio is sqrt(7 / 100) ≈
			// 0.265, so rows = ceil(10 × 0.265) = 3 and columns = ceil(7 / 3) = 3. Neither trim
			// below applies, because 3 × 2 = 6 is less than 7, so the result is 3 columns by 3
			// rows. Scaling the row count by the square root of the fill ratio keeps the grid
			// close to the proportions of the available grid.
			double aspectRatio = Math.Sqrt((double)numItems / (rowsAvailable * colsAvailable));
			int calculatedRowCount = Math.Min(rowsAvailable, (int)Math.Ceiling(rowsAvailable * aspectRatio));
			int calculatedColCount = (int)Math.Ceiling(numItems / (float)calculatedRowCount);

			// Drops a column when the remaining columns still hold every panel, so no column is
			// left empty. The column is trimmed before the row, so the row check sees the final
			// column count.
			if (calculatedRowCount * (calculatedColCount - 1) >= numItems)
			{
				calculatedColCount--;
			}

			// Drops a row when the remaining rows still hold every panel, after any column trim
			// above.
			if ((calculatedRowCount - 1) * calculatedColCount >= numItems)
			{
				calculatedRowCount--;
			}

			// Size width is the column count and height is the row count. GetRowCount and
			// GetColumnCount read Height and Width in that order.
			return new Size(calculatedColCount, calculatedRowCount);
		}

		/// <summary>
        /// Returns the <see cref="T:Elteno.Dxp.Application.Visuals.Trellis" /> configuration service.   
        /// </summary>
		protected override object GetService(Type serviceType)
		{
			// Exposes this node as the axis configuration service used by ConfigureAxis.
			if (serviceType == typeof(IAxisConfigureService))
			{
				return this;
			}

			return base.GetService(serviceType);
		}

#pragma warning disable 1591

		#region ISerializable Members

		protected Trellis(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ColumnAxis, out columnAxis);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.RowAxis, out rowAxis);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.PageAxis, out pageAxis);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.PanelAxis, out panelAxis);
			DeserializeProperty(info, context, PropertyNames.TrellisMode, out trellisMode);
			DeserializeProperty(info, context, PropertyNames.ManualLayout, out manualLayout);
			DeserializeProperty(info, context, PropertyNames.ManualRowCount, out manualRowCount);
			DeserializeProperty(info, context, PropertyNames.ManualColumnCount, out manualColumnCount);
			DeserializeProperty(info, context, PropertyNames.ActivePageIndex, out activePageIndex);
			DeserializeProperty(info, context, (FontPropertyName) PropertyNames.HeaderFont);
			// Documents saved before version 18 have no legend item, so a default one is created,
			// matching the one the constructor creates.
			if (context.GetPersistedVersion(info, typeof(Trellis)).IsLessThan(18, 0))
			{
				CreateReadOnlyProperty(PrivatePropertyNames.LegendItem, new LegendTrellisItem(true), out legendItem);
			}
			else
			{
				DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.LegendItem, out legendItem);
			}
			// Runtime properties are not serialized, so they must be recreated after every stored
			// property is restored.
			InitRuntimeProperties(out pageCountRuntime, out activePageIndexRuntime);
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ColumnAxis, columnAxis);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.RowAxis, rowAxis);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.PageAxis, pageAxis);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.PanelAxis, panelAxis);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.LegendItem, legendItem);
			SerializeProperty(info, context, trellisMode);
			SerializeProperty(info, context, manualLayout);
			SerializeProperty(info, context, manualRowCount);
			SerializeProperty(info, context, manualColumnCount);
			SerializeProperty(info, context, activePageIndex);
			SerializeProperty(info, context, (FontPropertyName)PropertyNames.HeaderFont);
		}

		#endregion

		/// <summary>
		/// Keeps the mode in line with the axis being configured: a panel axis selects Panels, and
		/// a row, column or page axis selects RowsColumns. Returns false, so configuration
		/// continues beyond this service.
		/// </summary>
		bool IAxisConfigureService.ConfigureAxis(Visualization plot, PlotHeuristics heuristics)
		{
			
			var axis = heuristics.GetProperty("Axis") as IDataAxis;
			
			if (axis == panelAxis && TrellisMode == TrellisMode.RowsColumns)
			{
				TrellisMode = TrellisMode.Panels;
			}
			
			if (axis == rowAxis || axis == columnAxis || axis == pageAxis)
			{
				if (TrellisMode == TrellisMode.Panels)
				  TrellisMode = TrellisMode.RowsColumns;
			}
			
			return false;

		}

		
		[ApiVersion("2.0")]
		public abstract class PropertyNames : DocumentNode.PropertyNames
		{
			[ApiVersion("2.0")]
			public static readonly PropertyName HeaderFont = new FontPropertyName("HeaderFont", FontCategory.TrellisHeaders);

			/// <summary>
			/// The number of rows in the fixed grid when using manual layout.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName ManualRowCount = CreatePropertyName("ManualRowCount");
			
			/// <summary>
			/// The number of columns in the fixed grid when using manual layout.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName ManualColumnCount = CreatePropertyName("ManualColumnCount");

			/// <summary>
			/// Backing field for property. Do not use outside the API.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName PageCount = CreatePropertyName("PageCount");

			/// <summary>
			/// Backing field for property. Do not use outside the API.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName ActivePageIndex = CreatePropertyName("ActivePageIndex");

			
			internal static readonly PropertyName ActivePageIndexRuntime = CreatePropertyName("ActivePageIndexRuntime");
			

			/// <summary>
			/// Backing field for property. Do not use outside the API.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName TrellisMode = CreatePropertyName("TrellisMode");
			
			/// <summary>
			/// Sets the trellis to manual layout.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName ManualLayout = CreatePropertyName("ManualLayout");

			internal static readonly PropertyName FullTrigger = CreatePropertyName("FullTrigger");
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Backing field for property. Do not use outside the API.
			/// </summary>
			public static readonly PropertyName ColumnAxis = CreatePropertyName("Columns");
			/// <summary>
			/// Backing field for property. Do not use outside the API.
			/// </summary>
			public static readonly PropertyName RowAxis = CreatePropertyName("Rows");
			/// <summary>
			/// Backing field for property. Do not use outside the API.
			/// </summary>
			public static readonly PropertyName PageAxis = CreatePropertyName("Pages");
			/// <summary>
			/// Backing field for property. Do not use outside the API.
			/// </summary>
			public static readonly PropertyName PanelAxis = CreatePropertyName("Panels");
			/// <summary>
			/// Backing field for property. Do not use outside the API.
			/// </summary>
			public static readonly PropertyName LegendItem = CreatePropertyName("LegendItem");
		}

		/// <summary>
		/// Turns every undoable change in the subtree into one FullTrigger event on this node.
		/// Returning early on the FullTrigger change itself stops the event from requeueing itself.
		/// </summary>
		internal override bool OnFiringInvalidationTriggersInSubTree_OBSOLETE_DO_NOT_USE(InvalidationLevel invalidationLevel, InvalidationReason invalidationReason, ChangedProperty changedProperty, bool isUndoableProperty)
		{
			if (!isUndoableProperty ||
				((ReferenceEquals(changedProperty.Node, this)) &&
				(ReferenceEquals(changedProperty.PropertyName, PropertyNames.FullTrigger))))
			{
				return true;
			}
			
			EnqueueEventAndFireInvalidationTriggers_OBSOLETE_DO_NOT_USE(PropertyNames.FullTrigger, invalidationLevel, invalidationReason, changedProperty);
			return true;
			
		}

		/// <summary>
		/// The manual grid values are copied directly, so the ManualLayout setter does not reseed
		/// the counts from this trellis's current grid. ActivePageIndex goes through its setter and
		/// keeps the non-negative check.
		/// </summary>
		internal void InitFrom(Trellis sourceTrellis, bool allowHeuristics = true)
		{
			PanelAxis.InitFrom(sourceTrellis.PanelAxis, allowHeuristics);
			PageAxis.InitFrom(sourceTrellis.PageAxis, allowHeuristics);
			RowAxis.InitFrom(sourceTrellis.RowAxis, allowHeuristics);
			ColumnAxis.InitFrom(sourceTrellis.ColumnAxis, allowHeuristics);
			TrellisMode = sourceTrellis.TrellisMode;
			ActivePageIndex = sourceTrellis.ActivePageIndex;
			manualColumnCount.Value = sourceTrellis.manualColumnCount.Value;
			manualRowCount.Value = sourceTrellis.manualRowCount.Value;
			manualLayout.Value = sourceTrellis.manualLayout.Value;
        }

#pragma warning restore 1591
    }
}
