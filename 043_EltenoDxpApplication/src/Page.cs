/*
 * Models a page as a document node owning panels, visuals and a splitter layout that holds one
 * VisualPanel per visual, all placed in a relative space of PageBaseSize units. Event handlers
 * route Visuals changes to SyncPanelsWithVisuals. It drops panels without a visual and places each
 * new visual by splitting a chosen panel or by squeezing in a top band, while RemovePanel closes
 * gaps by expanding a neighbouring splitter. ComputeAbsoluteBounds and ComputeAbsoluteBounds2 map
 * the relative layout to pixels, and ComputeVisualizationCanvasSize derives the canvas size and
 * scroll bars. Other handlers keep the active references current, and the constructors and
 * GetObjectData persist state across format versions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;

using Elteno.Dxp.Application.AnalyticItems;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Exceptions;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application
{
	/// <summary>
	/// A node containing a configuration of panels and visualizations.
	/// </summary>
	[ToolContext]
    [ApiVersion("2.0")]
    [PersistenceCompatibilityFieldAdded(26, 0, "MinimumWidth", typeof(int))]
    [PersistenceCompatibilityFieldAdded(26, 0, "MinimumHeight", typeof(int))]
    [PersistenceCompatibilityFieldAdded(26, 0, "HasMinimumWidth", typeof(int))]
    [PersistenceCompatibilityFieldAdded(26, 0, "HasMinimumHeight", typeof(int))]
    [PersistenceCompatibilityFieldAdded(33, 0, "ShowActiveVisualMaximized", typeof(bool))]
    [PersistenceCompatibilityFieldAdded(34, 0, "HasDynamicLayout", typeof(bool))]
    [PersistenceCompatibilityFieldAdded(34, 0, "DynamicLayoutWidth", typeof(int))]
    [PersistenceCompatibilityFieldAdded(43, 0, "Visible", typeof(bool))]
    [PersistenceVersion(43, 0)]
    [Serializable]
	public sealed class Page : DocumentNode, IDropVisualizationMemoryTriggerProvider, IPlotDataModelUndoHackTriggerProvider
	{
		/// <summary>
		/// Page property names. These may be used with <see cref="PropertyMonitor"/> properties.
		/// </summary>
		[ApiVersion("2.0")]
		public abstract new class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Gets the property name for monitoring the ActiveFilteringSelectionReference property.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName ActiveFilteringSelectionReference = CreatePropertyName("ActiveFilteringSelectionReference");

			/// <summary>
			/// Gets the property name for monitoring what visual is active.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName ActiveVisualReference = CreatePropertyName("ActiveVisualReference");

			/// <summary>
			/// Gets the property name for monitoring the active marking selection.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName ActiveMarkingSelectionReference = CreatePropertyName("ActiveMarkingSelectionReference");

            /// <summary>
            /// Gets the property name for monitoring the active data table.
            /// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName ActiveDataTableReference = CreatePropertyName("ActiveDataTableReference");

			/// <summary>
			/// Gets the property name for monitoring the title.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName Title = CreatePropertyName("Title");
            /// <summary>
            /// Gets the property name for monitoring the ShowActiveVisualMaximized property.
            /// </summary>
            [ApiVersion("7.12.0")]
            public static readonly PropertyName ShowActiveVisualMaximized = CreatePropertyName("ShowActiveVisualMaximized");
			/// <summary>
			/// Internal names for the side panel spans, the title expression, the activation
			/// counter and the dynamic layout settings. Both constructors create undoable
			/// properties under these names, and the serializer stores values keyed by them, so
			/// renaming one changes how saved pages are read.
			/// </summary>
			internal static readonly PropertyName PanelRegionSpanBottom = CreatePropertyName("PanelRegionSpanBottom");
			internal static readonly PropertyName PanelRegionSpanLeft = CreatePropertyName("PanelRegionSpanLeft");
			internal static readonly PropertyName PanelRegionSpanRight = CreatePropertyName("PanelRegionSpanRight");
			internal static readonly PropertyName TitleExpression = CreatePropertyName("TitleExpression");
			internal static readonly PropertyName PageNotActiveWhenPageChangedCounter = CreatePropertyName("PageNotActiveWhenPageChangedCounter");
			internal static readonly PropertyName DynamicLayoutWidth = CreatePropertyName("DynamicLayoutWidth");
			internal static readonly PropertyName HasDynamicLayout = CreatePropertyName("HasDynamicLayout");

            /// <summary>
            /// Gets the property name for monitoring the HasMinimumHeight property.
            /// </summary>
            [ApiVersion("7.7.0")]
            public static readonly PropertyName HasMinimumHeight = CreatePropertyName("HasMinimumHeight");
            /// <summary>
            /// Gets the property name for monitoring the HasMinimumWidth property.
            /// </summary>
            [ApiVersion("7.7.0")]
            public static readonly PropertyName HasMinimumWidth = CreatePropertyName("HasMinimumWidth");
            /// <summary>
            /// Gets the property name for monitoring the MinimumHeight property.
            /// </summary>
            [ApiVersion("7.7.0")]
            public static readonly PropertyName MinimumHeight = CreatePropertyName("MinimumHeight");
            /// <summary>
            /// Gets the property name for monitoring the MinimumWidth property.
            /// </summary>
            [ApiVersion("7.7.0")]
            public static readonly PropertyName MinimumWidth = CreatePropertyName("MinimumWidth");

			/// <summary>
            /// Gets the property name for monitoring the Visible property.
            /// </summary>
            [ApiVersion("10.7.0")]
            public static readonly PropertyName Visible = CreatePropertyName("Visible");
		}

        /// <summary>
        /// Names for the structural read-only members: the id, the four layout collections, the
        /// visuals and the custom nodes. They are created with CreateReadOnlyProperty and written
        /// by GetObjectData under these names, so the names also act as persistence keys.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            internal static readonly PropertyName Id = CreatePropertyName("Id");
            internal static readonly PropertyName Panels = CreatePropertyName("Panels");
            internal static readonly PropertyName VisualPanels = CreatePropertyName("VisualPanels");
            internal static readonly PropertyName Splitters = CreatePropertyName("Splitters");
            internal static readonly PropertyName Crosses = CreatePropertyName("Crosses");
            internal static readonly PropertyName Visuals = CreatePropertyName("Visuals");
            internal static readonly PropertyName CustomNodes = CreatePropertyName("CustomNodes");
        }



		/// <summary>
		/// Assigned through an out parameter in both constructors. When a deserialization context
		/// does not carry node IDs, the deserializing constructor generates a fresh Guid instead of
		/// reading one.
		/// </summary>
		private readonly Guid id;
		/// <summary>
		/// Holds both the input expression (TitleExpression) and its preprocessed result (Title),
		/// so the displayed title can differ from what the user typed.
		/// </summary>
		private readonly PreprocessorNode title;
		private readonly PanelCollection panels;
		private readonly VisualCollection visuals;
		/// <summary>
		/// Each VisualPanel wraps one visual and carries its relative bounds. Splitters list the
		/// panels and other splitters they border in ControlsOne (above or left) and ControlsTwo
		/// (below or right). Crosses record where a splitter is cut by one of the other
		/// orientation.
		/// </summary>
		private readonly VisualPanelCollection visualPanels;
		private readonly SplitterCollection splitters;
		private readonly CrossCollection crosses;
		/// <summary>
		/// Set only during a cross-page MovePanel and reset to null at the end of it. While it is
		/// set, OnContentAdded returns early for that visual, so the move does not create a second
		/// panel for it.
		/// </summary>
		[NonSerialized]
		private Visual cachedVisual;
		/// <summary>
		/// True only after the creation constructor. The deserializing constructor leaves it false,
		/// so OnConfigure applies the dynamic layout preference to new pages once, and older files
		/// get it through ResolveCompatibility instead.
		/// </summary>
		[NonSerialized]
		private bool applyDynamicLayoutPreferences;
		private readonly CustomNodes customNodes;
		/// <summary>
		/// Span values for the bottom, left and right panel regions. New pages and pages older than
		/// format 9 default to 150, 200 and 200, and the setters reject negative values.
		/// </summary>
		private readonly UndoableProperty<int> panelRegionSpanBottom;
		private readonly UndoableProperty<int> panelRegionSpanLeft;
		private readonly UndoableProperty<int> panelRegionSpanRight;
		/// <summary>
		/// Serves as the source of the drop-visualization-memory trigger. It is left out of
		/// persistence serialization and recreated as 0 when a page is read from a file.
		/// </summary>
		private readonly UndoableProperty<int> pageNotActiveWhenPageChangedCounter;
		/// <summary>
		/// The filtering reference is a plain undoable property. The other three active references
		/// are view properties and are written from DocumentView.ForEach blocks or from handlers
		/// that run in affected views.
		/// </summary>
		private readonly UndoableCrossReferenceProperty<DataFilteringSelection> activeFilteringSelectionReference;
		private readonly UndoableCrossReferenceViewProperty<Visual> activeVisualReference;
		private readonly UndoableCrossReferenceViewProperty<DataMarkingSelection> activeMarkingSelectionReference;
		private readonly UndoableCrossReferenceViewProperty<DataTable> activeDataTableReference;
		private readonly UndoableViewProperty<bool> showActiveVisualMaximized;
        private readonly UndoableProperty<bool> hasMinimumHeight;
        private readonly UndoableProperty<bool> hasMinimumWidth;
        private readonly UndoableProperty<int> minimumHeight;
        private readonly UndoableProperty<int> minimumWidth;
		private readonly UndoableProperty<bool> hasDynamicLayout;
		private readonly UndoableProperty<int> dynamicLayoutWidth;
		private readonly UndoableProperty<bool> visible;

		/// <summary>
		/// The relative coordinate space for panels and splitters. GetVisualBounds scales from it
		/// to pixels; for example, an area 1000 pixels wide gives a scale of 0.01, so relative X
		/// 50000 becomes pixel 500.
		/// </summary>
		internal static readonly Size PageBaseSize = new Size(100000, 100000);

		/// <summary>
		/// Returns Size.Empty when no layout service is registered. Otherwise it returns the
		/// current layout size, or computes a size from the available area when no layout exists
		/// yet.
		/// </summary>
		internal Size CanvasSize
		{
			get
			{
				VisualizationAreaLayoutService vizAreaLayoutService = Context.GetService<VisualizationAreaLayoutService>();
				if (vizAreaLayoutService == null)
					return Size.Empty;

				VisualizationAreaLayout layout = vizAreaLayoutService.CurrentLayout; // this may be null if called from within the page collection size change transaction
				if (layout == null)
				{
					Size size = vizAreaLayoutService.AvailableVisualizationAreaSize;
					bool tmp1, tmp2;
					// Without a layout there are no measured scroll bars, so 17 is assumed for
					// both thicknesses, the same fallback as the export path. The two scroll bar
					// flags are discarded.
					return ComputeVisualizationCanvasSize(size, 17, 17, out tmp1, out tmp2);
				}
      
				return layout.Size;
			}
		}

		/// <summary>
		/// Works in two modes chosen by the page collection's FitToWindow flag. The fixed mode
		/// returns the configured size and only decides scroll bars. The fit mode starts from the
		/// available area, applies the dynamic layout or minimum sizes, and then gives up the space
		/// of a lone scroll bar in the other dimension.
		/// </summary>
		internal Size ComputeVisualizationCanvasSize(Size availableVisualizationAreaSize, int horizontalScrollBarHeight, int verticalScrollBarWidth, out bool needsHorizontalScrollBar, out bool needsVerticalScrollBar)
		{
			needsVerticalScrollBar = false;
			needsHorizontalScrollBar = false;

			// Requires the page to sit inside a PageCollection. The size mode and the fixed size
			// come from there, not from the page itself.
			VisualizationAreaSize vizAreaSize = Context.GetAncestor<PageCollection>().VisualizationAreaSize;

			Size resultSize;
			if (!vizAreaSize.FitToWindow)
			{
				// use the size from the PageCollection
				Size size = vizAreaSize.Size;

				// Initially assume that the size should be used.
				// The size may be larger that area in which it is placed which can mean that
				// a horizontal or vertical scroll bar is needed.
				if (size.Height > availableVisualizationAreaSize.Height)
					needsVerticalScrollBar = true;
				// A flag is set only on a strict overflow, so a configured size exactly equal to
				// the available size needs no bar.
				if (size.Width > availableVisualizationAreaSize.Width)
					needsHorizontalScrollBar = true;

				// Example: available 800x600, fixed size 900x590. The width overflows, so a
				// horizontal bar is needed; 590 is greater than 600-17=583, so a vertical bar is
				// needed as well. The result stays 900x590.
				if (needsHorizontalScrollBar && !needsVerticalScrollBar)
				{
					// A horizontal scroll bar is needed but a vertical one is not.
					// Still, the space taken up by the horizontal scroll bar may
					// impair the fit of the visualization and another vertical bar
					// could be needed.
					if (size.Height > availableVisualizationAreaSize.Height - horizontalScrollBarHeight)
						needsVerticalScrollBar = true; // a horizontal scroll bar removes space enough to cause vertical scrollbars
				}
				else if (needsVerticalScrollBar && !needsHorizontalScrollBar)
				{
					// A vertical scroll bar is needed but a horizontal one is not.
					// Still, the space taken up by the vertical scroll bar may
					// impair the fit of the visualization and another horizontal bar
					// could be needed.
					if (size.Width > availableVisualizationAreaSize.Width - verticalScrollBarWidth)
						needsHorizontalScrollBar = true; // a vertical scroll bar removes space enough to cause horizontal scrollbars. 
				}
				// In fixed mode the configured size is returned unchanged; only the flags depend
				// on the available area.
				resultSize = size;
			}
			else
			{
				// fit to window
				resultSize = availableVisualizationAreaSize;

				// A maximized active visual ignores the dynamic layout and minimum sizes. Both
				// flags stay false, so the result is exactly the available area.
				if (!ShowActiveVisualMaximized)
				{
					// Dynamic layout applies only when the feature toggle is on, the page has it
					// enabled, and its width exceeds the available width. Example:
					// DynamicLayoutWidth 1200 and an area 1000 wide return the area size
					// unchanged, with only a vertical bar. The early return also skips the minimum
					// size checks.
					if (FeatureToggles.DynamicPageLayout && HasDynamicLayout && DynamicLayoutWidth > resultSize.Width)
					{
						// The size should be fitted into a heigher available area that would be necessary for normal view.
						needsHorizontalScrollBar = false;
						needsVerticalScrollBar = true;
						return resultSize;
					}

					// Example: an available area of 800x400 with MinimumHeight 600 gives a result
					// of 800x600 and a vertical bar. The minimum is used only when
					// HasMinimumHeight is set.
					if (HasMinimumHeight && MinimumHeight > resultSize.Height)
					{
						// fit to window, but use a minimum size.
						resultSize.Height = MinimumHeight;
						needsVerticalScrollBar = true;
					}
					// The width check is independent of the height check, so both minimums can
					// apply together and set both bars. In that case neither single-bar adjustment
					// below runs.
					if (HasMinimumWidth && MinimumWidth > resultSize.Width)
					{
						// fit to window, but use a minimum size.
						resultSize.Width = MinimumWidth;
						needsHorizontalScrollBar = true;
					}
				}

				// Example: an area of 800x600 with MinimumWidth 1000 gives a width of 1000 and a
				// horizontal bar. The height becomes 600-17=583, and with no minimum height the
				// vertical flag stays false.
				if (needsHorizontalScrollBar && !needsVerticalScrollBar)
				{
					// A horizontal scroll bar is needed but a vertical one is not.
					// Still, the space taken up by the horizontal scroll bar may
					// impair the fit of the visualization and another vertical bar
					// could be needed.
					// The result size is correct in width, we are interested in the height now:
					resultSize.Height = availableVisualizationAreaSize.Height - horizontalScrollBarHeight;
					int minHeight = HasMinimumHeight ? MinimumHeight : 0;
					if (minHeight > resultSize.Height)
					{
						// fit to window, but use a minimum height for the page.
						resultSize.Height = minHeight;
						// With a minimum height the vertical bar follows it. Without one,
						// minHeight is 0, which can exceed the height only when the area is
						// shorter than the bar; then the height becomes 0 and no vertical bar is
						// requested.
						needsVerticalScrollBar = HasMinimumHeight;
					}
				}
				else if (needsVerticalScrollBar && !needsHorizontalScrollBar)
				{
					// A vertical scroll bar is needed but a horizontal one is not.
					// Still, the space taken up by the vertical scroll bar may
					// impair the fit of the visualization and another horizontal bar
					// could be needed 
					// The result size is correct in height, we are interested in the width now:
					resultSize.Width = availableVisualizationAreaSize.Width - verticalScrollBarWidth;
					int minWidth = HasMinimumWidth ? MinimumWidth : 0;
					if (minWidth > resultSize.Width)
					{
						// fit to window, but use a minimum width for the page.
						resultSize.Width = minWidth;
						// This mirrors the height case: the horizontal bar is requested only when
						// a minimum width forces the width back up.
						needsHorizontalScrollBar = HasMinimumWidth;
					}
				}
			}
			return resultSize;
		}

		/// <summary>
		/// Returns Size.Empty when the layout service is missing, so callers must handle a zero
		/// size.
		/// </summary>
		internal Size GetAvailableVisualizationAreaSize()
		{
			VisualizationAreaLayoutService service = Context.GetService<VisualizationAreaLayoutService>();
			if (service != null)
				return service.AvailableVisualizationAreaSize;
			return Size.Empty;
		}
		/// <summary>
		/// Exports are performed outside the app window. In this case the VisualizationAreaSize may be empty. 
		/// In that case we compute the visualization size for size preset fitToWindow from a supplied size value.
		/// </summary>
		/// <param name="defaultAvailableVisualizationAreaSize">The size to use if the normal value does not work.</param>
		/// <returns>The size to use.</returns>
		internal Size ComputeVisualizationAreaSizeForExport(Size defaultAvailableVisualizationAreaSize)
		{
			// During export the service may be absent or report a zero-sized area. If either
			// dimension is 0, the caller's default size is used instead.
			VisualizationAreaLayoutService service = Context.GetService<VisualizationAreaLayoutService>();
			Size availableSize = service == null ? Size.Empty : service.AvailableVisualizationAreaSize;

			if (availableSize.Width == 0 || availableSize.Height == 0)
				availableSize = defaultAvailableVisualizationAreaSize;
			VisualizationAreaLayout layout = service != null ? service.CurrentLayout : null;
			// Scroll bar thickness comes from the current layout when there is one, and otherwise
			// falls back to 17, matching CanvasSize.
			int hBarHeight = layout != null ? layout.HorizontalScrollBarHeight : 17;
			int vBarWidth = layout != null ? layout.VerticalScrollBarWidth : 17;

			bool tmp1, tmp2;
			return ComputeVisualizationCanvasSize(availableSize, hBarHeight, vBarWidth, out tmp1, out tmp2);
		}

		/// <summary>
		/// Builds a new page by creating every property before adding the default panels. It then
		/// sets the flag that lets OnConfigure apply the dynamic layout preference, and finally
		/// wires the title relay.
		/// </summary>
		internal Page(string title, bool createDataPanel)
			: base()
		{
			CreateReadOnlyProperty(PropertyNames.TitleExpression, new PreprocessorNode(title, string.Empty), out this.title);
			CreateReadOnlyProperty(PrivatePropertyNames.Id, Guid.NewGuid(), out id);
			CreateReadOnlyProperty(PrivatePropertyNames.Panels, new PanelCollection(), out panels);
			CreateReadOnlyProperty(PrivatePropertyNames.Visuals, new VisualCollection(), out visuals);
			CreateReadOnlyProperty(PrivatePropertyNames.VisualPanels, new VisualPanelCollection(), out visualPanels);
			CreateReadOnlyProperty(PrivatePropertyNames.Splitters, new SplitterCollection(), out splitters);
			CreateReadOnlyProperty(PrivatePropertyNames.Crosses, new CrossCollection(), out crosses);
			CreateReadOnlyProperty(PrivatePropertyNames.CustomNodes, new CustomNodes(), out customNodes);
			// Initial active references are null; OnConfigure fills them through
			// UpdateActiveReferences once the page is in a context.
			CreateProperty(PropertyNames.PageNotActiveWhenPageChangedCounter, out pageNotActiveWhenPageChangedCounter, 0);
			CreateProperty(PropertyNames.ActiveFilteringSelectionReference, out activeFilteringSelectionReference, (DataFilteringSelection)null);
			CreateProperty(PropertyNames.ActiveVisualReference, out activeVisualReference, (Visual)null);
			CreateProperty(PropertyNames.ActiveMarkingSelectionReference, out activeMarkingSelectionReference, (DataMarkingSelection)null);
			CreateProperty(PropertyNames.ActiveDataTableReference, out activeDataTableReference, (DataTable)null);
            CreateProperty(PropertyNames.PanelRegionSpanBottom, out panelRegionSpanBottom, 150);
            CreateProperty(PropertyNames.PanelRegionSpanLeft, out panelRegionSpanLeft, 200);
            CreateProperty(PropertyNames.PanelRegionSpanRight, out panelRegionSpanRight, 200);

			// The filter panel and the details-on-demand panel are always added; a DataPanel is
			// added only when createDataPanel is true. FilterPanel and DetailsOnDemandPanel look
			// these up by type later.
			panels.InternalAdd(new FilterPanel());
			panels.InternalAdd(new DetailsOnDemandPanel());
			if (createDataPanel)
				panels.InternalAdd(new DataPanel());

			CreateReadOnlyProperty(PrivatePropertyNames.CustomNodes, new CustomNodes(), out customNodes);
            CreateProperty(PropertyNames.HasMinimumHeight, out hasMinimumHeight, false);
            CreateProperty(PropertyNames.HasMinimumWidth, out hasMinimumWidth, false);
            CreateProperty(PropertyNames.MinimumHeight, out minimumHeight, 0);
            CreateProperty(PropertyNames.MinimumWidth, out minimumWidth, 0);
			CreateProperty(PropertyNames.ShowActiveVisualMaximized, out showActiveVisualMaximized, false);
			CreateProperty(PropertyNames.HasDynamicLayout, out hasDynamicLayout, false);
			CreateProperty(PropertyNames.DynamicLayoutWidth, out dynamicLayoutWidth, 0);
			CreateProperty(PropertyNames.Visible, out visible, true);
			// Consumed and cleared on the first OnConfigure call, so the preference is applied at
			// most once per created page.
			applyDynamicLayoutPreferences = true;
			InitRuntimeNodes();
		}

		/// <summary>
		/// Called from both constructors. It relays the Title property name to the title node's
		/// PreProcessedExpression, so monitors on Title fire when the preprocessed text changes.
		/// </summary>
		private void InitRuntimeNodes()
		{
			CreateEventRelay(PropertyNames.Title, delegate { return Trigger.CreatePropertyTrigger(title, PreprocessorNode.PropertyNames.PreProcessedExpression); });
		}

		/// <inheritdoc/>
		protected override void OnConfigure()
		{
			// The base class configures first. Active references are initialized only when no
			// active visual is set yet, so existing values survive reconfiguration.
			base.OnConfigure();
			if (ActiveVisualReference == null)
				UpdateActiveReferences();

			DetailsOnDemandPanel detailsOnDemandPanel;
			// The details-on-demand panel is hidden only when its factory reports no license and
			// the panel exists on this page; a licensed panel keeps its stored visibility.
			if (!Context.GetService<Elteno.Dxp.Application.Extension.PanelRegistry>().FindFactory(PanelTypeIdentifiers.DetailsOnDemandPanel).IsLicensed(Context.GetService<LicenseManager>()) &&
			Panels.TryGetPanel(out detailsOnDemandPanel))
				detailsOnDemandPanel.Visible = false;

			// Only newly created pages take the preference here. Older saved pages get it
			// through ResolveCompatibility.
			if (applyDynamicLayoutPreferences)
			{
				// Cleared before applying the preference so that a later OnConfigure does not
				// reapply it over a user's change.
				applyDynamicLayoutPreferences = false;
				SetDynamicLayoutFromPreferences();
			}
		}

		/// <summary>
		/// Reached from OnConfigure for new pages and from ResolveCompatibility for files older
		/// than format 34. A positive DefaultDynamicLayoutWidth turns dynamic layout on with that
		/// width. Zero or less leaves the settings alone, and a missing preference manager or
		/// preference returns early.
		/// </summary>
		private void SetDynamicLayoutFromPreferences()
		{
			var visualizationPreferences = Context.GetService<PreferenceManager>()?.GetPreference<VisualizationPreferences>();
			if (visualizationPreferences == null)
				return;

			int preferenceValue = visualizationPreferences.DefaultDynamicLayoutWidth;
			if (preferenceValue > 0)
			{
				HasDynamicLayout = true;
				DynamicLayoutWidth = preferenceValue;
			}
		}

		/// <summary>
		/// See <see cref="IServiceProvider.GetService"/>.
		/// </summary>
		/// <remarks>
		/// The resulting page cannot be modified and is only guaranteed to be valid during the execution of the method that calls GetService. You cannot store the page in a local variable.
		/// </remarks>
		protected override object GetService(Type serviceType)
		{
			// The page serves itself both as Page and as IDropVisualizationMemoryTriggerProvider.
			// Every other type, including IPlotDataModelUndoHackTriggerProvider, goes to the base
			// class.
			if (serviceType == typeof(Page))
			{
				return this;
			}
			if (serviceType == typeof(IDropVisualizationMemoryTriggerProvider))
			{
				return this;
			}
			return base.GetService(serviceType);
		}

		/// <summary>
		/// Maps the three ambient names to monitors on the page's active references, so nodes that
		/// ask for ambient filtering, marking or data table follow the page's current choice. Any
		/// other name falls through to the base class.
		/// </summary>
		internal override IPropertyMonitor<T> GetAmbientProperty<T>(AmbientPropertyName ambientPropertyName)
		{
			if (ambientPropertyName == VisualsAmbientPropertyNames.AmbientFiltering)
			{
				return PropertyMonitor.CreatePropertyMonitor<T>(this, PropertyNames.ActiveFilteringSelectionReference);
			}
			else if (ambientPropertyName == VisualsAmbientPropertyNames.AmbientMarking)
			{
				return PropertyMonitor.CreatePropertyMonitor<T>(this, PropertyNames.ActiveMarkingSelectionReference);
			}
			else if (ambientPropertyName == VisualsAmbientPropertyNames.AmbientDataTable)
			{
				return PropertyMonitor.CreatePropertyMonitor<T>(this, PropertyNames.ActiveDataTableReference);
			}
			return base.GetAmbientProperty<T>(ambientPropertyName);
		}

		/// <exclude/>
		/// <remarks>
		/// Temporary variable used to tell the PlotDataModel what kind of plot it is.
		/// </remarks>
		internal TypeIdentifier InnerVisualizationType
		{
			get
			{
                TypeIdentifier innerVisualizationType;
                // Kept as transaction info keyed by this page, not as a field, so GetObjectData
                // never writes it. The getter returns null when nothing has been set.
                if (TransactionContext.TryGetInfo(this, "InnerVisualizationType", out innerVisualizationType))
                    return innerVisualizationType;

                return null;
            }
			set
			{
                TransactionContext.SetInfo(this, "InnerVisualizationType", value);
            }
		}

		#region Event handlers

		/// <inheritdoc/>
		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			// Registers four handlers. Two follow the filter panel and the visuals and update the
			// active references, one clears maximization when the visual set changes, and one
			// resyncs panels with visuals.
			base.DeclareInternalEventHandlers(eventManager);

			// Runs without a view because the filtering reference is not a view property; it
			// follows the filter panel's filtering scheme.
			eventManager.AddEventHandler(
				InternalEventExecutionMode.ExecuteWithoutView,
				UpdateActiveFilteringSelectionReference,
				Trigger.CreatePropertyTrigger(FilterPanel, FilterPanel.PropertyNames.FilteringSchemeReference));

			// Recomputed in each affected view whenever anything that decides the active table or
			// marking changes: the table collection, the current visual, visual content, or the
			// data table and marking references of the supported visual kinds.
			eventManager.AddEventHandler(
				InternalEventExecutionMode.ExecuteInAffectedViews,
				UpdateActiveVisualReferences,
				Trigger.CreatePropertyTrigger(Context.GetService<DataManager>().Tables, DataTableCollection.PropertyNames.Items),
				Trigger.CreatePropertyTrigger(Visuals, VisualCollection.PropertyNames.CurrentVisual),
				Trigger.CreateSubTreeTrigger(Visuals, typeof(Visual), Visual.PropertyNames.InternalContent),
				Trigger.CreateSubTreeTrigger(Visuals, typeof(VisualizationData), VisualizationData.PropertyNames.DataTableReference, VisualizationData.PropertyNames.MarkingReference),
				Trigger.CreateSubTreeTrigger(Visuals, typeof(Visuals.Maps.MapChart), Elteno.Dxp.Application.Visuals.Maps.MapChart.PropertyNames.InteractiveLayerReference),
				Trigger.CreateSubTreeTrigger(Visuals, typeof(CustomVisualization), CustomVisualization.PropertyNames.ActiveDataTableReference, CustomVisualization.PropertyNames.ActiveMarkingReference));

			// When visuals are added or removed, the current view leaves maximized mode.
			eventManager.AddEventHandler(
				InternalEventExecutionMode.ExecuteInCurrentView,
				delegate { ShowActiveVisualMaximized = false; },
				Trigger.CreatePropertyTrigger(Visuals, VisualCollection.PropertyNames.Items));

			eventManager.AddEventHandler(
				InternalEventExecutionMode.ExecuteWithoutView,
				delegate
				{
                    // Every view that is maximized without an active visual drops maximized mode
                    // before the panel layout is synced, so no view is left maximized on nothing.
                    DocumentView.ForEach(this, delegate
                        {
                            if (ShowActiveVisualMaximized && ActiveVisualReference == null)
                                ShowActiveVisualMaximized = false;
                        });
					
					SyncPanelsWithVisuals();
				},
				Trigger.CreatePropertyTrigger(Visuals, VisualCollection.PropertyNames.Items));
		}

		/// <summary>
		/// Copies the filter panel's filtering selection into the active reference, or clears it
		/// when the panel has no scheme.
		/// </summary>
		private void UpdateActiveFilteringSelectionReference(DocumentNode changedNode, PropertyName propertyName)
		{
			if (FilterPanel.FilteringSchemeReference != null)
				activeFilteringSelectionReference.Value = FilterPanel.FilteringSchemeReference.FilteringSelectionReference;
			else
				activeFilteringSelectionReference.Value = null;
		}

		/// <summary>
		/// Sets the active visual to the current visual and derives the table and marking from it.
		/// With no current visual, the defaults are used only when exactly one table or marking
		/// exists; for example, two tables give a null table reference.
		/// </summary>
		private void UpdateActiveVisualReferences(DocumentNode changedNode, PropertyName propertyName)
		{
			InternalTransaction(delegate
			{
				Visual visual = Visuals.CurrentVisual;
				activeVisualReference.Value = visual;

				if (visual != null)
				{
					// The kinds are tested in order: layered, then plain Visualization, then
					// custom. A visual matching none of them leaves the previous table and marking
					// values untouched.
					ILayeredVisualization layeredVisualization = visual.As<ILayeredVisualization>();
					Visualization plot = visual.As<Visualization>();
					CustomVisualization customVisualization = visual.As<CustomVisualization>();
					if (layeredVisualization != null)
					{
						activeDataTableReference.Value = layeredVisualization.ActiveDataTableReference;
						activeMarkingSelectionReference.Value = layeredVisualization.ActiveMarkingReference;
					}
					else if (plot != null)
					{
						activeDataTableReference.Value = plot.Data.DataTableReference;
						activeMarkingSelectionReference.Value = plot.Data.MarkingReference;
					}
					else if (customVisualization != null)
					{
						activeDataTableReference.Value = customVisualization.ActiveDataTableReference;
						activeMarkingSelectionReference.Value = customVisualization.ActiveMarkingReference;
					}
				}
				else
				{
					DataManager dataManager = Context.GetService<DataManager>();
					activeDataTableReference.Value = (dataManager.Tables.Count == 1) ? dataManager.Tables.DefaultTableReference : null;
					activeMarkingSelectionReference.Value = (dataManager.Markings.Count == 1) ? dataManager.Markings.DefaultMarkingReference : null;
				}
			});
		}

		/// <summary>
		/// Reconciles panels with visuals. Example: visuals [A,B,C] with panels for A and for a
		/// null visual. The null panel is removed, B and C remain new, B becomes active in every
		/// view, and panels are added for B and then C.
		/// </summary>
		internal void SyncPanelsWithVisuals()
		{
			InternalTransaction(delegate
			{
				// Remove visualPanels without visuals and create list with newVisuals
				List<Visual> newVisuals = new List<Visual>();
				newVisuals.AddRange(Visuals);

                // A snapshot is iterated because RemovePanel changes visualPanels.
                foreach (VisualPanel visualPanel in visualPanels.ToArray())
				{
					if (visualPanel.Visual == null)
					{
						RemovePanel(visualPanel);
					}
					else
					{
						// List.Remove drops one occurrence, so each visual that already has a
						// panel is excluded from the new list once.
						newVisuals.Remove(visualPanel.Visual);
					}
				}

				if (newVisuals.Count > 0)
				{
					DocumentView.ForEach(this, delegate
					{
						// The first new visual becomes the active visual:
						ActiveVisualReference = newVisuals[0];
					});
				}

				// Add new visuals
				foreach (Visual newVisual in newVisuals)
				{
					// OnContentAdded returns early for cachedVisual, which lets MovePanel place a
					// moved visual itself.
					OnContentAdded(newVisual);
				}
			});
		}
		#endregion

		/// <summary>
		/// Exposes the internal transaction mechanism for tool use, preferably without marking panels dirty.
		/// </summary>
		/// <param name="executor">The method to be executed in the transaction.</param>
		internal void ExecuteInternalTransaction(Executor executor)
		{
			// Gives tools access to the protected InternalTransaction without exposing it
			// publicly.
			InternalTransaction(executor);
		}

		/// <summary>
		/// Automatically configures settings such as displayed panels, panel states, zoom tab visibility etc
		/// based on the configuration of the visualization, i.e. the types of visualizations and data tables involved.
		/// </summary>
        [ApiVersion("2.0")]
        public void AutoConfigure()
        {
            // Passing null makes the panel collection configure itself without a source, and the
            // panel region spans keep their values.
            AutoConfigure(null);
        }

		/// <summary>
		/// Automatically configures settings such as displayed panels, panel states, zoom tab visibility etc.
		/// based on a source page, i.e. the types of visualizations and data tables involved. Should be used if
		/// the visualizations have been restructured, for example if visualizations have been removed. It can also
		/// be used to mimic a source page.
		/// </summary>
		/// <param name="source">The page used as a source for the configuration. May be <c>null</c>.</param>
        [ApiVersion("2.0")]
        public void AutoConfigure(Page source)
        {
            // The panel region spans are copied only from a non-null source; the setters reject
            // negative values.
            Panels.AutoConfigure(source != null ? source.Panels : null);
			if (source != null)
			{
				PanelRegionSpanBottom = source.PanelRegionSpanBottom;
				PanelRegionSpanLeft = source.PanelRegionSpanLeft;
				PanelRegionSpanRight = source.PanelRegionSpanRight;
			}
        }

		internal void RemoveVisualContent(VisualContent visualContent)
		{
			// Matches by reference on InternalContent and takes the first visual that holds the
			// content. The exception reports the content's Title.
			Robustness.ValidateArgumentNotNull("visualContent", visualContent);

			Visual parentVisual = null;
			foreach (Visual visual in Visuals)
			{
				if (visual.InternalContent == visualContent)
				{
					parentVisual = visual;
					break;
				}
			}

			if (parentVisual == null)
			{
				throw ExceptionHelper.Argument("The page does not contain the visual content {0}.", visualContent.Title);
			}

			// Removing the visual raises the Visuals Items trigger declared above, which clears
			// maximization and resyncs the panels.
			Transactions.ExecuteTransaction(delegate { Visuals.Remove(parentVisual); });
		}

		/// <summary>
		/// Moves VisualPanel <paramref name="movingPanel"/> to VisualPanel <paramref name="targetPanel"/>
		/// with side <paramref name="side"/>.
		/// </summary>
		/// <param name="movingPanel">The panel to move.</param>
		/// <param name="targetPanel">The panel to move to.</param>
		/// <param name="side">The side to target.</param>
		internal void MovePanel(VisualPanel movingPanel, VisualPanel targetPanel, VisualPanel.PanelSide side)
		{
			// Moving a panel onto itself does nothing.
			if (movingPanel == targetPanel)
				return;

			InternalTransaction(delegate
			{
				Visual visual = movingPanel.Visual;
				// IsOnSamePage returns false when either panel is null, so a null target takes the
				// second branch. AddPanel then squeezes the new panel in.
				if (IsOnSamePage(movingPanel, targetPanel))
				{
					// Within a page the old panel is removed, and its splitter gap closed, before
					// a fresh panel for the same visual splits the target.
					RemovePanel(movingPanel);
					AddPanel(new VisualPanel(visual), targetPanel, side);
				}
				else
				{
					// Set before the visual is added here and cleared afterwards, so any
					// OnContentAdded call for it during this transaction returns without creating
					// a second panel.
					cachedVisual = visual;

					movingPanel.Page.Visuals.Remove(visual);

					// The visual moves from the source page into this page's collection and
					// becomes current, so it is the active visual after the move.
					Visuals.InternalAdd(cachedVisual);
					Visuals.CurrentVisual = cachedVisual;

					AddPanel(new VisualPanel(cachedVisual), targetPanel, side);

					// do not reinsert the visual on the page again
					cachedVisual = null;
				}
			});
		}

		/// <summary>
		/// Swaps two VisualPanels <paramref name="panelA"/> and <paramref name="panelB"/>.
		/// </summary>
		/// <param name="panelA">The first panel</param>
		/// <param name="panelB">The second panel</param>
		internal void SwapPanels(VisualPanel panelA, VisualPanel panelB)
		{
			// Only the visuals are exchanged; both panels keep their bounds and splitter links, so
			// the layout geometry is unchanged.
			Transactions.ExecuteTransaction(delegate
			{
				Visual tempVisual = panelA.Visual;
				panelA.Visual = panelB.Visual;
				panelB.Visual = tempVisual;
			});
		}

		/// <summary>
		/// Duplicates this node and all its sub nodes.
		/// </summary>
		/// <returns>A duplicated instance of this node.</returns>
		[ApiVersion("2.0")]
		[Obsolete("Use PageCollection.AddDuplicate(Page) instead.")]
		public new Page Duplicate()
		{
			// Both duplicate methods copy the whole subtree, collections and layout included.
			return DuplicateSubtree<Page>();
		}

		/// <exclude/>
		/// <summary>
		/// Duplicates this node and all its sub nodes.
		/// </summary>
		/// <returns>A duplicated instance of this node.</returns>
        [DoNotUseOutsideAssembly]
		internal Page InternalDuplicate()
		{
			return DuplicateSubtree<Page>();
		}

		#region Document properties

		/// <summary>
		/// Gets the FilterPanel of this page.
		/// </summary>
		[ApiVersion("2.0")]
		public FilterPanel FilterPanel
		{
			// Looked up in Panels on each read rather than cached, so a removed panel is not
			// returned.
			get
			{
				FilterPanel filterPanel;
				Panels.TryGetPanel(out filterPanel);
				return filterPanel;
			}
		}

		/// <summary>
		/// Gets the DetailsOnDemandPanel of this page.
		/// </summary>
		[ApiVersion("2.0")]
		public DetailsOnDemandPanel DetailsOnDemandPanel
		{
			get
			{
				DetailsOnDemandPanel detailsOnDemandPanel;
				Panels.TryGetPanel(out detailsOnDemandPanel);
				return detailsOnDemandPanel;
			}
		}

		#endregion

		/// <summary>
		/// Called when content is added for the Visuals collection.
		/// </summary>
		/// <param name="content">The visual content added.</param>
		private void OnContentAdded(Visual content)
		{
			// The duplicate visual we just made should not get a panel of its own since it will copy its
			// position from the visual we just cached
			if (content == cachedVisual)
				return;

			// Chooses where a newly added visual goes. A details visual goes below the first panel
			// whose visual is a master visualization. Any other visual splits the largest panel
			// without a fixed width or height, or is squeezed in when there is none.
			VisualPanel panel = new VisualPanel(content);
			VisualPanel areaMaster = null;
			// Both the details flag and the master flag are cleared, so the pairing is used once
			// and a later details visual will not stack under the same master.
			if (content.DetailsVisualization)
			{
				// Remove existing detail
				content.DetailsVisualization = false;

				// Find the master visualization
				foreach (VisualPanel panel2 in visualPanels)
				{
					// Only the first master found is used, because the loop breaks right after it.
					if (panel2.Visual.MasterVisualization)
					{
						// Remove existing master
						panel2.Visual.MasterVisualization = false;

						// Add below master
						areaMaster = panel2;
						break;
					}
				}
			}
			if (areaMaster != null)
			{
				AddPanel(panel, areaMaster, VisualPanel.PanelSide.Bottom);
			}
			else
			{
				VisualizationAreaLayoutService vizAreaLayoutService = Context.GetService<VisualizationAreaLayoutService>();

				// this is null when we are restoring bookmarks, since the page is then hidden and the size 0 (0,0)
				VisualizationAreaLayout layout = vizAreaLayoutService.CurrentLayout;

				Func<VisualPanel, double> areaFunc;
				// The two area measures only rank candidates. Relative area is divided by 100000,
				// so 50000x100000 gives 50000; pixel area is divided by 10000, so 400x300 gives
				// 12. Rounding makes nearly equal panels tie, and the tie-breakers below then
				// decide.
				if (layout == null)
				{
					areaFunc = (VisualPanel p) => { return Math.Round((double)p.RelativeWidth * (double)p.RelativeHeight / (100000.0)); };
				}
				else
				{
					areaFunc = (VisualPanel p) => { return Math.Round(p.GetAbsoluteWidth(layout) * (double)p.GetAbsoluteHeight(layout)/(10000.0)); };
				}

				// Panels with a fixed width or height are never split here, and ties go to the
				// panel nearest the top and then nearest the left.
				Func<VisualPanel, bool> filter = p => (p.HasFixedWidth == false) && (p.HasFixedHeight == false);
				VisualPanel naturalChoice = VisualPanels.Where(filter).OrderByDescending(areaFunc)
					.ThenBy(p => p.RelativeTop)
					.ThenBy(p => p.RelativeLeft).FirstOrDefault();
				VisualPanel.PanelSide naturalSide = VisualPanel.PanelSide.None;
				if (naturalChoice != null)
				{
                    if (layout == null)
                    {
                        // A panel wider than it is tall is split to the right; otherwise it is
                        // split at the bottom, so a square panel gets Bottom.
                        naturalSide = naturalChoice.RelativeWidth > naturalChoice.RelativeHeight ? VisualPanel.PanelSide.Right : VisualPanel.PanelSide.Bottom;
                    }
                    else
                    {
                        naturalSide = naturalChoice.GetAbsoluteWidth(layout) > naturalChoice.GetAbsoluteHeight(layout) ? VisualPanel.PanelSide.Right : VisualPanel.PanelSide.Bottom;
                    }
				}
				// naturalChoice is null when no panel qualifies, and the side stays None. AddPanel
				// then places the panel alone or squeezes it in, and never splits a panel with
				// side None.
				AddPanel(panel, naturalChoice, naturalSide);
			}
		}

		#region Document node collections

		/// <summary>
		/// Returns the visual collection of this page.
		/// </summary>
		[ApiVersion("2.0")]
		public VisualCollection Visuals
		{
			get { return visuals; }
		}

		#endregion

		#region Document properties

		/// <summary>
		/// Gets or sets the title of the page.
		/// </summary>
        [ApiVersion("2.0")]
		public string Title
		{
			// Returns the preprocessed expression, while the setter takes the raw input through
			// TitleExpression.
			get
			{
				return title.PreProcessedExpression;
			}
			set
			{
				TitleExpression = value;
			}
		}

		/// <summary>
		/// Holds the raw input behind the title. The setter rejects null, empty and whitespace-only
		/// values with exceptions.
		/// </summary>
		internal string TitleExpression
		{
			get
			{
				return title.InputExpression;
			}
			set
			{
				Robustness.ValidateArgumentNotNullOrEmptyString("Title", value);
				if (value.Trim().Length == 0)
				{
					throw new ArgumentException("The title of a page cannot contain only whitespaces.");
				}
				// The input is compared ordinally with the preprocessed Title, not with the
				// current input expression. An unchanged title skips renaming, and any other value
				// goes through GenerateNewTitle.
				if (!string.Equals(Title, value, StringComparison.Ordinal))
				{
					// Generate a new title if there is already a page with the new title.
					title.SetExpression(GenerateNewTitle(value));
				}
			}
		}

		/// <summary>
		/// Shows/hides the page.
		/// </summary>
		[ApiVersion("10.7.0")]
		public bool Visible
		{
			// Defaults to true for new pages and for files older than format 43.
			get { return visible.Value; }
			set { visible.Value = value; }
		}

		[ProtectedAttribute]
        internal string GenerateNewTitle(string suggestedTitle)
        {
            // Asks the document's IUniqueNameGenerator to rename from the current title to the
            // suggestion, so a clash with another page yields a different unique title.
            return Context.GetService<IUniqueNameGenerator>().RenameUniqueName(Title, suggestedTitle);
        }

        #endregion

        /// <summary>
		/// Gets the unique ID of this page.
		/// </summary>
		[ApiVersion("2.0")]
		public Guid Id
		{
			get { return id; }
		}

		/// <summary>
		/// Gets the collection of custom nodes for this document node.
		/// </summary>
		[ApiVersion("2.1.0")]
		public CustomNodes CustomNodes
		{
			get { return customNodes; }
		}

		/// <summary>
		/// Gets or sets the currently displayed visual.
		/// </summary>
		[ApiVersion("2.0")]
		public Visual ActiveVisualReference
		{
			// The setter does not write activeVisualReference directly. It sets
			// Visuals.CurrentVisual, and the CurrentVisual trigger then updates the references.
			// Null and visuals from other pages are rejected.
			get { return activeVisualReference.Value; }
			set
			{
				Robustness.ValidateArgumentNotNull("ActiveVisualReference", value);
				if (!Visuals.Contains(value))
				{
					throw new ArgumentException("The visual must be part of the collection.", "ActiveVisualReference");
				}
				Visuals.CurrentVisual = value;
			}
		}

        /// <summary>
        /// Gets or sets whether the active <see cref="Visual"/> should be seen without other visualizations.
        /// </summary>
        [ApiVersion("7.12.0")]
        public bool ShowActiveVisualMaximized
        {
            get { return showActiveVisualMaximized.Value; }
            set
            {
                // Every write goes through an invisible transaction, including the writes made
                // from the event handlers and from ApplyLayout.
                Transactions.ExecuteInvisibleTransaction(delegate
                {
                    showActiveVisualMaximized.Value = value;
                });
            }
        }

        /// <summary>
		/// Gets or sets the active filtering selection.
		/// </summary>
		[ApiVersion("2.0")]
		public Data.DataFilteringSelection ActiveFilteringSelectionReference
		{
			get { return activeFilteringSelectionReference.Value; }
			// Only internal code may set this directly; otherwise it follows the filter panel
			// through UpdateActiveFilteringSelectionReference.
			internal set { activeFilteringSelectionReference.Value = value; }
		}

		/// <summary>
		/// Gets the active marking selection.
		/// </summary>
		[ApiVersion("2.0")]
		public Data.DataMarkingSelection ActiveMarkingSelectionReference
		{
			get { return activeMarkingSelectionReference.Value; }
		}

		/// <summary>
		/// Gets the active data table.
		/// </summary>
		[ApiVersion("2.0")]
		public Data.DataTable ActiveDataTableReference
		{
			get { return activeDataTableReference.Value; }
		}

		/// <summary>
		/// Gets the panel collection of this page.
		/// </summary>
		[ApiVersion("2.0")]
		public PanelCollection Panels
		{
			get { return panels; }
		}

		internal VisualPanelCollection VisualPanels
		{
			get { return visualPanels; }
		}

		internal SplitterCollection Splitters
		{
			get { return splitters; }
		}

		internal CrossCollection Crosses
		{
			get { return crosses; }
		}

		internal int PanelRegionSpanBottom
		{
			get { return panelRegionSpanBottom.Value; }
			set
			{
				// Negative spans are rejected before storing, and AutoConfigure relies on these
				// checks when it copies the spans from a source page.
				Robustness.ValidateArgumentNotNegative("PanelRegionSpanBottom", value);
				panelRegionSpanBottom.Value = value;
			}
		}

		internal int PanelRegionSpanLeft
		{
			get { return panelRegionSpanLeft.Value; }
			set
			{
				Robustness.ValidateArgumentNotNegative("PanelRegionSpanLeft", value);
				panelRegionSpanLeft.Value = value;
			}
		}

		internal int PanelRegionSpanRight
		{
			get { return panelRegionSpanRight.Value; }
			set
			{
				Robustness.ValidateArgumentNotNegative("PanelRegionSpanRight", value);
				panelRegionSpanRight.Value = value;
			}
		}

		internal int PageNotActiveWhenPageChangedCounter
		{
			get { return pageNotActiveWhenPageChangedCounter.Value; }
			// Changing this value fires the drop-visualization-memory trigger returned further
			// down.
			set { pageNotActiveWhenPageChangedCounter.Value = value; }
		}

		#region API

		/// <summary>
		/// Returns the current size of the visualization area on this page. This is an area where
		/// the visualizations will be shown e.g. in the visual layout editor.
		/// </summary>
		/// <returns>A size that represents the area where visualizations are normally shown.</returns>
		[ApiVersion("2.0.3")]
		public Size GetVisualizationAreaSize()
		{
			// Reports the service's VisualizationAreaSize, which is a different value from the
			// AvailableVisualizationAreaSize used for canvas computations. It returns Size.Empty
			// without the service.
			VisualizationAreaLayoutService service = Context.GetService<VisualizationAreaLayoutService>();
			if (service == null)
				return Size.Empty;
			return service.VisualizationAreaSize;
		}

		/// <summary>
		/// Returns the bounds of the specified <paramref name="visual"/> uses pixels and relative to the visualization area regardless of zoom.
		/// </summary>
		/// <param name="visual">The visual.</param>
		/// <returns>The bounds of the visual.</returns>
		[ApiVersion("2.0.3")]
		public Rectangle GetVisualBounds(Visual visual)
		{
			Robustness.ValidateArgumentNotNull("visual", visual);
			if (!Visuals.Contains(visual))
			{
				throw new ArgumentException("The given visual is not part of the Visuals collection on this page.");
			}

			// An empty canvas means no layout service, so Rectangle.Empty is returned instead of
			// scaling by zero.
			Size size = CanvasSize;
			if (size.IsEmpty) // no canvas
				return Rectangle.Empty;

            // A maximized active visual fills the whole canvas; every other visual is scaled from
            // its relative bounds.
            if (ActiveVisualReference == visual && ShowActiveVisualMaximized)
            {
                return new Rectangle(new Point(0,0), size);
            }
            else
            {
                Rectangle bounds = new Rectangle(new Point(0,0), size);
                return GetVisualBounds(visual, bounds);
            }
		}

		/// <summary>
		/// Returns the bounds of the specified <paramref name="visual"/> uses pixels and relative to the visualization area that has been applied with zoom.
		/// </summary>
		/// <param name="visual">The visual to calculate the bounds for.</param>
		/// <param name="visualizationAreaBounds">The bounds of the visualization area.</param>
		/// <returns>The bounds of the visualization.</returns>
		[ApiVersion("2.0.3")]
		public Rectangle GetVisualBounds(Visual visual, Rectangle visualizationAreaBounds)
		{
			Robustness.ValidateArgumentNotNull("visual", visual);
			if (!Visuals.Contains(visual))
			{
				throw new ArgumentException("The given visual is not part of the Visuals collection on this page.");
			}
			// A non-positive width or height is rejected, so the scale factors below are positive.
			if (visualizationAreaBounds.Width <= 0 || visualizationAreaBounds.Height <= 0)
			{
				throw new ArgumentException("Rectangle must have positive width and height.");
			}

			// Throws when the visual has no panel, and normalizes that panel's relative bounds as
			// a side effect.
			Rectangle rBounds = GetRelativeBounds(visual);

			SizeF scaledPageBaseSize = PageBaseSize;

			// The divisor is a float, so this is floating-point division. Example: an area of
			// 1000x500 gives scales of 0.01 and 0.005, and relative bounds (50000,0,50000,100000)
			// become a width of 500 and a height of 500, offset by the area origin.
			float scaleX = visualizationAreaBounds.Width / scaledPageBaseSize.Width;
			float scaleY = visualizationAreaBounds.Height / scaledPageBaseSize.Height;

			RectangleF rect = new RectangleF(
				visualizationAreaBounds.X + rBounds.X * scaleX,
				visualizationAreaBounds.Y + rBounds.Y * scaleY,
				rBounds.Size.Width * scaleX,
				rBounds.Size.Height * scaleY);
			// Rectangle.Round rounds each float coordinate to the nearest integer.
			return Rectangle.Round(rect);
		}

		/// <summary>
		/// Render a report asynchronously 
		/// </summary>
		/// <param name="resultSettings">result settings</param>
		/// <param name="pageSettings">page settings</param>
		/// <param name="cancellationToken">cancellation token</param>
		/// <returns>Rendered report</returns>
		[ApiVersion("7.12.0")]
		public Task<RenderResult> RenderAsync(RenderResultSettings resultSettings, PageRenderSettings pageSettings, CancellationToken cancellationToken)
		{
			// Rendering is handed to the IReportExporter service; without one an
			// InvalidOperationException is thrown before any work starts.
			IReportExporter exporter = Context.GetService<IReportExporter>();
			if (exporter == null)
				throw ExceptionHelper.InvalidOperation("Attempt to export with no exporter available.");

			return exporter.Render(this, resultSettings, pageSettings, cancellationToken);
		}

		internal static int GetMinPixels(int panelCount)
		{
			Robustness.ValidateArgumentRange("panelCount", 1, int.MaxValue, panelCount);

			// Allows 50 pixels per panel plus 3 per splitter between panels. Example: 3 panels
			// need 150 + 6 = 156 pixels. A count below 1 is rejected.
			return (panelCount * 50) + ((panelCount - 1) * 3);
		}

		internal bool HasAnnotations
		{
			// True as soon as any visual has at least one annotation, whether or not it is shown.
			get { return Visuals.Any(visual => visual.Annotations.Count > 0); }
		}

        /// <summary>
        /// Gets or sets whether the page has a minimum height.
        /// </summary>
        [ApiVersion("7.7.0")]
        public bool HasMinimumHeight
        {
            get { return hasMinimumHeight.Value; }
            set { hasMinimumHeight.Value = value; }
        }

        /// <summary>
        /// Gets or sets whether the page has a minimum width.
        /// </summary>
        [ApiVersion("7.7.0")]
        public bool HasMinimumWidth
        {
            get { return hasMinimumWidth.Value; }
            set { hasMinimumWidth.Value = value; }
        }

        /// <summary>
        /// Gets or sets the minimum height of the page.
        /// </summary>
        [ApiVersion("7.7.0")]
        public int MinimumHeight
        {
            get { return minimumHeight.Value; }
            set { minimumHeight.Value = value; }
        }

        /// <summary>
        /// Gets or sets the minimum width of the page.
        /// </summary>
        [ApiVersion("7.7.0")]
        public int MinimumWidth
        {
            get { return minimumWidth.Value; }
            set { minimumWidth.Value = value; }
        }

		internal bool HasDynamicLayout
		{
			get { return hasDynamicLayout.Value; }
			set { hasDynamicLayout.Value = value; }
		}

		internal int DynamicLayoutWidth
		{
			get { return dynamicLayoutWidth.Value; }
			set { dynamicLayoutWidth.Value = value; }
		}

		internal Trigger GetVisualizationCanvasSizeTrigger()
		{
			// Combines the page collection's area size trigger with the page's minimum size and
			// dynamic layout properties.
			return Trigger.CreateCompositeTrigger(
				Context.GetAncestor<PageCollection>().VisualizationAreaSize.GetVisualizationAreaSizeTrigger(),
				GetMinimumPageSizeTrigger());
		}

		internal Trigger GetMinimumPageSizeTrigger()
		{
			return Trigger.CreatePropertyTrigger(this,
				PropertyNames.HasMinimumHeight,
				PropertyNames.HasMinimumWidth,
				PropertyNames.MinimumHeight,
				PropertyNames.MinimumWidth,
				PropertyNames.HasDynamicLayout,
				PropertyNames.DynamicLayoutWidth);
		}

		#endregion

        internal void ForEachAnnotation(Action<Visual, Annotation> action)
        {
            // Includes only visuals with ShowAnnotations set. Annotations from all visuals are
            // merged and sorted oldest LastModified first, so callers see them in modification
            // order across visuals rather than grouped by visual.
            List<Pair<Visual, Annotation>> annotations =
                Visuals.Where(visual => visual.ShowAnnotations).SelectMany(visual => visual.Annotations, (visual, annotation) => new Pair<Visual, Annotation>(visual, annotation)).ToList();
            // List.Sort is not stable, so annotations with equal LastModified may come in any
            // order.
            annotations.Sort((pair, pair1) => pair.Second.LastModified.CompareTo(pair1.Second.LastModified));
            foreach (Pair<Visual, Annotation> pair in annotations)
            {
                action(pair.First, pair.Second);
            }
        }

		/// <summary>
		/// There are three cases. The first panel fills the whole PageBaseSize; a valid target is
		/// split; and a null target leads to a squeeze that adds the panel itself.
		/// </summary>
		internal void AddPanel(VisualPanel newPanel, VisualPanel targetPanel, VisualPanel.PanelSide side)
		{
			if (visualPanels.Count == 0) // We are alone on the page
			{
				newPanel.RelativeSize = PageBaseSize;
				visualPanels.Add(newPanel);
				return;
			}

			// SplitPanel only rearranges geometry and splitters; the new panel is added to
			// visualPanels after the split.
			if (targetPanel != null) // ...it is valid
			{
				SplitPanel(newPanel, targetPanel, side);
				visualPanels.Add(newPanel);
			}
			else // ...not valid or cachedOnlyVisual was added
			{
				SqueezeInPanel(newPanel);
			}
		}

		/// <summary>
		/// Inserts the new panel as a band across the top and compresses the existing layout below
		/// it. The band takes 50%, 33% or 25% of the height when one, two or more panels already
		/// exist.
		/// </summary>
		private void SqueezeInPanel(VisualPanel newPanel)
		{
			float oldSuperPanelSpan;

			switch (VisualPanels.Count)
			{
				case 1:
					oldSuperPanelSpan = 0.50f; // 1 -> 2
					break;
				case 2:
					oldSuperPanelSpan = 0.33f; // 2 -> 3
					break;
				default:
					oldSuperPanelSpan = 0.25f; // (n-1) -> n, where n > 3
					break;
			}

			float newSuperPanelSpan = 1.0f - oldSuperPanelSpan;

			// Splitters are first scaled vertically into the lower part. Example with one panel: a
			// horizontal splitter at 60000 moves to 30000, and the shift below adds 50000, giving
			// 80000.
			ScaleSplittersRelative(1.0, newSuperPanelSpan, PageBaseSize);

			Size pageSize = PageBaseSize;

			// Example: with one existing panel the band is 50000 relative units high, so every
			// horizontal splitter moves down by that amount.
			int spanPixels = (int)(pageSize.Height * oldSuperPanelSpan);
			foreach (SplitterModel splitter in splitters.FindAll(IsSplitterHorizontal))
			{
				splitter.RelativeTop += spanPixels;
			}

			// Collected before the new splitter exists, so the new splitter cannot list itself
			// among the controls below it.
			List<SplitterChildNode> topmostControls = GetTopmostControls();

			// Placed at the band boundary, about 33000 for two existing panels, with the new panel
			// above it in ControlsOne and the previous top row below it in ControlsTwo.
			SplitterModel splitterNew = CreateSplitter(Orientation.Horizontal, oldSuperPanelSpan);
			splitterNew.ControlsTwo.AddRange(topmostControls);
			splitterNew.ControlsOne.Add(newPanel);

			visualPanels.Add(newPanel);

			// A ratio of 1.0 moves nothing; the call reapplies the wanted positions and the bounds
			// adjustment inside a transaction now that the new splitter exists.
			ScaleSplittersRelative(1.0, 1.0, PageBaseSize);

			foreach (VisualPanel vp in VisualPanels)
			{
				vp.AdjustRelativeBounds(PageBaseSize);
			}

			// Crosses are detected for horizontal splitters first and then for vertical ones.
			foreach (SplitterModel splitter in GetSplittersWithOrientation(Orientation.Horizontal))
			{
				SplitterModel.DetectCrosses(splitter);
			}
			foreach (SplitterModel splitter in GetSplittersWithOrientation(Orientation.Vertical))
			{
				SplitterModel.DetectCrosses(splitter);
			}
		}

		/// <summary>
		/// Scales by the ratio between the new size and the current absolute extent of the
		/// splitters. Example: an extent of 1100 pixels fitted into 1000 gives a ratio of about
		/// 0.909.
		/// </summary>
		private void ScaleSplitters(VisualizationAreaLayout visualizationAreaLayout, Size oldSize, Size newSize)
		{
			Size oldAbsoluteSize = GetTotalSize(visualizationAreaLayout, oldSize);
			double ratioX = DoubleDivision(newSize.Width, oldAbsoluteSize.Width);
			double ratioY = DoubleDivision(newSize.Height, oldAbsoluteSize.Height);
			ScaleSplittersAbsolute(visualizationAreaLayout, ratioX, ratioY, newSize);
		}

		/// <summary>
		/// Multiplies each splitter's relative position by its axis ratio and rounds down, applied
		/// in ascending position order. It then readjusts every splitter to the worksheet size
		/// inside one internal transaction.
		/// </summary>
		internal void ScaleSplittersRelative(double ratioX, double ratioY, Size worksheetSize)
		{
			InternalTransaction(delegate
			{
				List<SplitterModel> horizontalSplitters = GetSplittersWithOrientation(Orientation.Horizontal);
				List<SplitterModel> verticalSplitters = GetSplittersWithOrientation(Orientation.Vertical);

				horizontalSplitters.Sort(CompareHorizontalSplitters);
				verticalSplitters.Sort(CompareVerticalSplitters);

				foreach (SplitterModel horizonalSplitter in horizontalSplitters)
				{
					// Example: a top at 60000 with ratioY 0.5 gives a wanted top of 30000;
					// Math.Floor keeps fractional results from rounding past a neighbour.
					int y = (int)Math.Floor(DoubleMultiplication(horizonalSplitter.RelativeTop, ratioY));
					horizonalSplitter.SetWantedRelativeTopOrLeft(y);
				}

				foreach (SplitterModel verticalSplitter in verticalSplitters)
				{
					int x = (int)Math.Floor(DoubleMultiplication(verticalSplitter.RelativeLeft, ratioX));
					verticalSplitter.SetWantedRelativeTopOrLeft(x);
				}
				AdjustRelativeSplitterBounds(worksheetSize);
			});
		}

		internal void AdjustRelativeSplitterBounds(Size worksheetSize)
		{
			foreach (SplitterModel sm in splitters)
			{
				sm.AdjustRelativeBounds(worksheetSize);
			}
		}

		/// <summary>
		/// The pixel counterpart of ScaleSplittersRelative. It scales the absolute top or left on
		/// the given layout, then adjusts every splitter to worksheetSize, without opening a
		/// transaction of its own.
		/// </summary>
		private void ScaleSplittersAbsolute(VisualizationAreaLayout visualizationAreaLayout, double ratioX, double ratioY, Size worksheetSize)
		{
			List<SplitterModel> horizontalSplitters = GetSplittersWithOrientation(Orientation.Horizontal);
			List<SplitterModel> verticalSplitters = GetSplittersWithOrientation(Orientation.Vertical);

			horizontalSplitters.Sort(CompareHorizontalSplitters);
			verticalSplitters.Sort(CompareVerticalSplitters);

			foreach (SplitterModel horizonalSplitter in horizontalSplitters)
			{
				int y = (int)Math.Floor(DoubleMultiplication(horizonalSplitter.GetAbsoluteBounds(visualizationAreaLayout).Top, ratioY));
				horizonalSplitter.SetWantedAbsoluteTopOrLeft(visualizationAreaLayout, y);
			}

			foreach (SplitterModel verticalSplitter in verticalSplitters)
			{
				int x = (int)Math.Floor(DoubleMultiplication(verticalSplitter.GetAbsoluteBounds(visualizationAreaLayout).Left, ratioX));
				verticalSplitter.SetWantedAbsoluteTopOrLeft(visualizationAreaLayout, x);
			}

			foreach (SplitterModel sm in splitters)
			{
				sm.AdjustAbsoluteBounds(visualizationAreaLayout, worksheetSize);
			}
		}

		private SplitterModel CreateNewSplitter(Rectangle bounds, Orientation orientation)
		{
			SplitterModel splitterNew = new SplitterModel(bounds, orientation);

			// Every splitter created through here is registered in the page's collection before it
			// is positioned.
			splitters.Add(splitterNew);
			return splitterNew;
		}

		/// <summary>
		/// Splits the target in two with a new splitter 3 units thick. For Bottom and Right the
		/// target keeps the first half; for Top and Left the new panel takes it. ControlsOne always
		/// lists the part above or left of the splitter.
		/// </summary>
		private void SplitPanel(VisualPanel newPanel, VisualPanel targetPanel, VisualPanel.PanelSide side)
		{
			SplitterModel splitterNew;
			switch (side)
			{
				case VisualPanel.PanelSide.Bottom:
					{
						splitterNew = CreateNewSplitter(targetPanel.RelativeBounds, Orientation.Horizontal);

						// Example: a target height of 100000 gives an upper part of (100000-3)/2 =
						// 49998 and a remainder of 1. The lower panel gets 49999 at offset 50001,
						// so 49998 + 3 + 49999 fill the original height.
						int initialUpperTopPanelHeight = (targetPanel.RelativeHeight - 3) / 2;
						int initialBottomTopPanelHeight = targetPanel.RelativeHeight - 2 * initialUpperTopPanelHeight - 3;

						// Place splitter new
						splitterNew.RelativeLocation = new Point(targetPanel.RelativeLeft, targetPanel.RelativeTop + initialUpperTopPanelHeight);

						// Place panel new
						newPanel.RelativeLocation = new Point(targetPanel.RelativeLeft, splitterNew.RelativeTop + 3);
						newPanel.RelativeSize = new Size(targetPanel.RelativeWidth, initialUpperTopPanelHeight + initialBottomTopPanelHeight);

						// Contract target panel
						targetPanel.RelativeHeight = initialUpperTopPanelHeight;

						splitterNew.ControlsOne.Add(targetPanel);
						splitterNew.ControlsTwo.Add(newPanel);
						break;
					}
				case VisualPanel.PanelSide.Top:
					{
						splitterNew = CreateNewSplitter(targetPanel.RelativeBounds, Orientation.Horizontal);

						// The same split as Bottom, but the new panel takes the upper part and the
						// target moves below the splitter with the larger share.
						int initialUpperTopPanelHeight = (targetPanel.RelativeHeight - 3) / 2;
						int initialBottomTopPanelHeight = targetPanel.RelativeHeight - 2 * initialUpperTopPanelHeight - 3;

						// Place splitter new
						splitterNew.RelativeLocation = new Point(targetPanel.RelativeLeft, targetPanel.RelativeTop + initialUpperTopPanelHeight);


						// Place panel new
						newPanel.RelativeLocation = targetPanel.RelativeLocation;
						newPanel.RelativeSize = new Size(targetPanel.RelativeWidth, initialUpperTopPanelHeight);

						// Place target panel
						targetPanel.RelativeHeight = initialUpperTopPanelHeight + initialBottomTopPanelHeight;
						targetPanel.RelativeLocation = new Point(newPanel.RelativeLeft, splitterNew.RelativeTop + 3);

						splitterNew.ControlsTwo.Add(targetPanel);
						splitterNew.ControlsOne.Add(newPanel);
						break;
					}
				case VisualPanel.PanelSide.Right:
					{
						splitterNew = CreateNewSplitter(targetPanel.RelativeBounds, Orientation.Vertical);

						// The horizontal counterpart of Bottom. The target keeps the left share
						// and the new panel starts 3 units right of the splitter.
						int initalLeftWidth = (targetPanel.RelativeWidth - 3) / 2;
						int initialRightWidth = targetPanel.RelativeWidth - 2 * initalLeftWidth - 3;
						// Place splitter new
						splitterNew.RelativeLocation = new Point(targetPanel.RelativeLeft + initalLeftWidth, targetPanel.RelativeTop);

						// Place panel new
						newPanel.RelativeLocation = new Point(splitterNew.RelativeLeft + 3, targetPanel.RelativeTop);
						newPanel.RelativeSize = new Size(initalLeftWidth + initialRightWidth, targetPanel.RelativeHeight);

						// Contract target panel
						targetPanel.RelativeWidth = initalLeftWidth;

						splitterNew.ControlsOne.Add(targetPanel);
						splitterNew.ControlsTwo.Add(newPanel);
						break;
					}
				case VisualPanel.PanelSide.Left:
					{
						splitterNew = CreateNewSplitter(targetPanel.RelativeBounds, Orientation.Vertical);

						int initalLeftWidth = (targetPanel.RelativeWidth - 3) / 2;
						int initialRightWidth = targetPanel.RelativeWidth - 2 * initalLeftWidth - 3;

						// Place splitter new
						splitterNew.RelativeLocation = new Point(targetPanel.RelativeLeft + initalLeftWidth, targetPanel.RelativeTop);

						// Place panel new
						newPanel.RelativeLocation = targetPanel.RelativeLocation;
						newPanel.RelativeSize = new Size(initalLeftWidth, targetPanel.RelativeHeight);

						// Place old panel
						targetPanel.RelativeWidth = initalLeftWidth + initialRightWidth;
						// After the new panel is sized, its RelativeRight equals the splitter's
						// left, so the target starts just past the 3-unit splitter.
						targetPanel.RelativeLocation = new Point(newPanel.RelativeRight + 3, newPanel.RelativeTop);

						splitterNew.ControlsTwo.Add(targetPanel);
						splitterNew.ControlsOne.Add(newPanel);
						break;
					}
				default:
					{
						splitterNew = null; // Nothing, this will not be reached
						break;
					}
			}

			// Every splitter, the new one included, receives the split details, so any splitter
			// that bordered the target can update its child lists before crosses are detected.
			foreach (SplitterModel sm in splitters)
			{
				sm.UpdateChildrenAfterPanelAddition(targetPanel, newPanel, splitterNew, side);
			}
			splitterNew.DetectCrosses();
		}

		/// <summary>
		/// Closes the gap left by a panel. A lone panel is simply removed. Otherwise a neighbouring
		/// splitter that CanFill the panel is expanded over the gap; if none can, the panel is
		/// removed and the page is retiled evenly.
		/// </summary>
		private void RemovePanel(VisualPanel removePanel)
		{
			if (visualPanels.Count == 1)
			{
				ReleaseAndRemove(removePanel);

				return;
			}

			int index = -1;
			VisualPanel.PanelSide pPS = VisualPanel.PanelSide.None;
			foreach (SplitterModel sm in splitters)
			{
				VisualPanel.PanelSide vPS;
				if (sm.CanFill(removePanel, out vPS))
				{
					// A side is accepted only when its numeric value is below the current best,
					// starting from None, so the smallest-valued side wins and ties keep the
					// earlier splitter.
					if ((int)vPS < (int)pPS)
					{
						pPS = vPS;
						index = splitters.IndexOf(sm);
					}
				}
			}
			if (index == -1)
			{
				ReleaseAndRemove(removePanel);
                LayoutArranger arranger = new LayoutArranger(this, PageBaseSize);
                arranger.ApplyLayout( TileMode.Evenly );
				return;
			}

			SplitterModel pSM = splitters[index];

			// Crosses on the chosen splitter are removed before it expands, and crosses are
			// detected again afterwards on the splitters that took over its controls.
			pSM.RemoveCrosses();

			// The span covers the panel plus the splitter thickness. Example: a removed panel
			// 49999 high gives 50002 for a horizontal splitter.
			int span = (pSM.Horizontal ? removePanel.RelativeHeight : removePanel.RelativeWidth) + 3;

			SplitterModel.Expand(span, pSM, pPS);
			List<SplitterModel> modifiedSplitters = new List<SplitterModel>();
			foreach (SplitterModel sm in splitters)
			{
				if (sm.HasThisPanelOnThisSide(removePanel, pPS))
				{
					// Every splitter that had the removed panel on the chosen side takes over the
					// chosen splitter's controls, so no child loses its neighbour when that
					// splitter goes away.
					sm.TransferControls(pSM, pPS);
					modifiedSplitters.Add(sm);
				}
			}

			// The chosen splitter is removed before the panel. Each removal also releases the node
			// from every remaining splitter's child lists.
			ReleaseAndRemove(pSM);
			ReleaseAndRemove(removePanel);

			foreach (SplitterModel sm in modifiedSplitters)
			{
				SplitterModel.DetectCrosses(sm);
			}
		}

		/// <summary>
		/// Finds the panel by reference to its visual and throws when there is none. It normalizes
		/// the panel's bounds to PageBaseSize before returning them, so reading bounds can change
		/// the stored values.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal Rectangle GetRelativeBounds(Visual visual)
		{
			Robustness.ValidateArgumentNotNull("visual", visual);

			VisualPanel vm = visualPanels.Find(pm => pm.Visual == visual);

			if (vm == null)
			{
				throw new ArgumentException("Visual not found.");
			}

			vm.AdjustRelativeBounds(PageBaseSize);
			return vm.RelativeBounds;
		}

		[DoNotUseOutsideAssembly]
		internal Size GetRelativeSize(Visual visual)
		{
			Robustness.ValidateArgumentNotNull("visual", visual);

			return GetRelativeBounds(visual).Size;
		}

		internal void RemoveAllSplitters()
		{
			InternalTransaction(delegate
			{
				// A snapshot is iterated because ReleaseAndRemove removes each splitter from the
				// collection. Crosses are cleared as well, since they refer only to splitters.
				foreach (SplitterModel sm in splitters.ToArray())
				{
					ReleaseAndRemove(sm);
				}
				splitters.Clear();
				crosses.Clear();
			});
		}

		internal void RemoveCross(CrossModel c)
		{
			crosses.Remove(c);
		}

		internal SplitterModel CreateSplitter(Orientation orientation, float relativeLocation)
		{
			// X and Y are both taken from the same fraction, and the 100x100 size is provisional.
			// Example: 0.5 gives (50000, 50000, 100, 100), which later scaling and adjustment
			// correct.
			Rectangle bounds = new Rectangle((int)(relativeLocation * PageBaseSize.Width), (int)(relativeLocation * PageBaseSize.Height), 100, 100);
			return CreateNewSplitter(bounds, orientation);
		}

		/// <summary>
		/// Returns the first splitter listing s on its upper or left side, or null. GetOwnerTwo
		/// does the same for the lower or right side.
		/// </summary>
		internal SplitterModel GetOwnerOne(SplitterModel s)
		{
			foreach (SplitterModel sm in splitters)
			{
				if (sm.ControlsOne.Contains(s))
				{
					return sm;
				}
			}
			return null;
		}

		internal SplitterModel GetOwnerTwo(SplitterModel s)
		{
			foreach (SplitterModel sm in splitters)
			{
				if (sm.ControlsTwo.Contains(s))
				{
					return sm;
				}
			}
			return null;
		}

		/// <summary>
		/// Cuts the splitter that lies between a and b at a's position, so a and b join it in a new
		/// cross. Nothing happens when a, b or the shared splitter has a fixed position, or when a
		/// and b share no splitter.
		/// </summary>
		internal void MakeCross(SplitterModel a, SplitterModel b)
		{
			if (a.HasFixedPosition || b.HasFixedPosition)
			{
				return;
			}

			InternalTransaction(
				delegate
				{
					SplitterModel sharedSplitter = FindSharedSplitter(a, b);

					if (sharedSplitter == null)
					{
						return;
					}

					if (sharedSplitter.HasFixedPosition)
					{
						return;
					}

					Rectangle childBounds = new Rectangle();
					if (sharedSplitter.Horizontal)
					{
						// Horizontal is splitter between visual panels in a vertical composition
						// Change bounds for shared splitter
						int spanOld = sharedSplitter.RelativeWidth;
						// Example: a shared splitter at left 0 and 100000 wide, with a spanning
						// 40000 to 40003. The shared splitter shrinks to 40000, and the child
						// starts at 40003 with a width of 100000 - 40000 - 3 = 59997.
						sharedSplitter.RelativeWidth = a.RelativeLeft - sharedSplitter.RelativeLeft;
						childBounds.X = a.RelativeRight;
						childBounds.Y = sharedSplitter.RelativeTop;
						childBounds.Width = spanOld - sharedSplitter.RelativeWidth - 3;
						childBounds.Height = 3;
					}
					else
					{
						// Vertical is splitter between visual panels in a horisontal composition
						// Change bounds for shared splitter
						int spanOld = sharedSplitter.RelativeHeight;
						sharedSplitter.RelativeHeight = a.RelativeTop - sharedSplitter.RelativeTop;
						childBounds.X = sharedSplitter.RelativeLeft;
						childBounds.Y = a.RelativeBottom;
						childBounds.Width = 3;
						childBounds.Height = spanOld - sharedSplitter.RelativeHeight - 3;
					}

					// The child keeps the shared splitter's orientation and covers the part beyond
					// a; Divide receives it together with the cut coordinate.
					SplitterModel childSplitter = CreateNewSplitter(childBounds, sharedSplitter.Orientation);

					if (sharedSplitter.Horizontal)
					{
						sharedSplitter.Divide(childSplitter, a.RelativeLeft);
					}
					else
					{
						sharedSplitter.Divide(childSplitter, a.RelativeTop);
					}

					sharedSplitter.Release(a);
					sharedSplitter.Release(b);

					// Links that pointed to the shared splitter from its owner and from its second
					// cross are moved to the child, because the child now holds that end of the
					// line.
					SplitterModel ownerOne = GetOwnerOne(sharedSplitter);
					if (ownerOne != null)
					{
						ownerOne.Replace(sharedSplitter, childSplitter); // the shared splitter may in fact be controlled by the owner one splitter as splitter two
					}

					if (sharedSplitter.CrossTwo != null)
					{
						sharedSplitter.CrossTwo.Replace(sharedSplitter, childSplitter); // the shared splitter may in fact control the splitter
					}

					// Created after all splitter links are updated; Init receives the two crossing
					// splitters and the two pieces of the cut one.
					CrossModel crossNew = new CrossModel();
					crosses.Add(crossNew);
					crossNew.Init(a, b, sharedSplitter, childSplitter);

				});
		}

		/// <summary>
		/// Collects every splitter that has the panel above or left of it. The ControlsTwo version
		/// returns at most one per orientation, the first found.
		/// </summary>
		internal List<SplitterModel> FindSplittersWithPanelInOne(VisualPanel p)
		{
			List<SplitterModel> sms = new List<SplitterModel>();

			foreach (SplitterModel sm in splitters)
			{
				if (sm.ControlsOne.Contains(p))
				{
					sms.Add(sm);
				}
			}
			return sms;
		}

		internal List<SplitterModel> FindSplittersWithPanelInTwo(VisualPanel p)
		{
			List<SplitterModel> sms = new List<SplitterModel>();
			SplitterModel sm1 = FindSplittersWithPanelInTwo(p, Orientation.Horizontal);

			if (sm1 != null)
			{
				sms.Add(sm1);
			}

			SplitterModel sm2 = FindSplittersWithPanelInTwo(p, Orientation.Vertical);

			if (sm2 != null)
			{
				sms.Add(sm2);
			}
			return sms;
		}

		internal SplitterModel FindSplittersWithPanelInTwo(VisualPanel p, Orientation orientation)
		{
			foreach (SplitterModel sm in splitters)
			{
				if (sm.Orientation == orientation)
				{
					if (sm.ControlsTwo.Contains(p))
					{
						return sm;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Lists a chain of collinear splitter pieces linked through crosses. The result holds the
		/// initial splitter, then pieces toward the top or left, nearest first, then pieces toward
		/// the bottom or right. Each direction adds at most 100 pieces, which bounds the walk if
		/// links form a loop.
		/// </summary>
		internal static List<SplitterModel> GetSplitterChain(SplitterModel initialSplitter)
		{
			List<SplitterModel> splitterChain = new List<SplitterModel>();

			splitterChain.Add(initialSplitter);

			int count = 0;
			SplitterModel currentSplitter = initialSplitter;

			// Add splitters to the left or the top of the initial splitter.
			while (true)
			{
				count++;
				currentSplitter = GetSplitterOnLeftOrTop(currentSplitter);
				if (currentSplitter == null || count > 100)
				{
					break;
				}
				splitterChain.Add(currentSplitter);
			}

			currentSplitter = initialSplitter;
			count = 0;

			// Add splitters to the right or the bottom of the initial splitter.
			while (true)
			{
				count++;
				currentSplitter = GetSplitterOnRightOrBottom(currentSplitter);
				if (currentSplitter == null || count > 100)
				{
					break;
				}
				splitterChain.Add(currentSplitter);
			}

			// No more splitters can be added to the splitter chain.
			return splitterChain;
		}

		/// <summary>
		/// A page without visual panels cannot be laid out. Otherwise the decision is left to
		/// LayoutArranger for the given size.
		/// </summary>
		internal bool LayoutPossible(Size visualizationAreaSize, TileMode tileMode)
		{
			if (visualPanels.Count == 0)
			{
				return false;
			}

			LayoutArranger arranger = new LayoutArranger(this, visualizationAreaSize);
			return arranger.CanFit(tileMode);
		}

		internal bool LayoutPossible(TileMode tileMode)
		{
			return LayoutPossible(CanvasSize, tileMode);
		}

		internal void ApplyLayout(Size visualizationAreaSize, TileMode tileMode)
		{
			// An impossible layout returns silently without changing anything, so callers cannot
			// tell it from success.
			if (!LayoutPossible(visualizationAreaSize, tileMode))
			{
				return;
			}

			Transactions.ExecuteTransaction(delegate
				{
					// Maximized mode is cleared in the same transaction as the new arrangement, so
					// the tiled result is visible and can be undone together with it.
					ShowActiveVisualMaximized = false;
					LayoutArranger arranger = new LayoutArranger(this, visualizationAreaSize);
					arranger.ApplyLayout(tileMode);
				});
		}

		/// <summary>
		/// Applies the specified tile mode automatically placing the visualizations on the page.
		/// </summary>
		/// <remarks>
		/// Note that the resulting page layout may be affected by things like page and visualization zoom and the current page tool
		/// used.
		/// </remarks>
		/// <param name="tileMode">The layout mode.</param>
		[ApiVersion("2.0")]
		public void ApplyLayout(TileMode tileMode)
		{
			// Rejects undefined TileMode values before using the current canvas size.
			Robustness.ValidateEnum("tileMode", typeof(TileMode), tileMode);
			ApplyLayout(CanvasSize, tileMode);
		}

		/// <summary>
		/// Applies the specified tile mode automatically placing the visualizations on the page.
		/// </summary>
		/// <remarks>
		/// Note that the resulting page layout may be affected by things like page and visualization zoom and the current page tool
		/// used.
		/// </remarks>
		/// <param name="layoutDefinition">The layout definition of the new layout.</param>
		[ApiVersion("2.0")]
		public void ApplyLayout(LayoutDefinition layoutDefinition)
		{
			Transactions.ExecuteTransaction(delegate
			{
					LayoutBuilder.ApplyLayout(this, layoutDefinition);
				});
		}

		internal void WriteBookmark(Stream stream)
		{
			// Captures every bookmark component with visuals forced in, for the whole document but
			// created with this page. The bookmark is then written as a zip to the stream.
			AnalyticItems.Bookmark.Properties properties = AnalyticItems.Bookmark.Properties.Create(Title, BookmarkComponentFlags.All);
			properties.ForceCaptureOfVisuals = true;
			AnalyticItems.Bookmark bookmark =
				AnalyticItems.Bookmark.Create(Context.GetAncestor<Document>(), properties, this);
			bookmark.SaveZip(stream);
		}

		internal byte[] CopyBookmarkBytes()
		{
			// The zip is written into a memory stream and copied out as an array; the stream is
			// disposed afterwards.
			using (ChunkedMemoryStream s = new ChunkedMemoryStream())
			{
				WriteBookmark(s);
				return s.ToArray();
			}
		}

		internal Stream CopyBookmarkStream()
		{
			ChunkedMemoryStream s = new ChunkedMemoryStream();
			WriteBookmark(s);
			// Rewound so the caller can read from the start; the caller owns and disposes the
			// returned stream.
			s.Position = 0;
			return s;
		}

		Trigger IDropVisualizationMemoryTriggerProvider.GetDropVisualizationMemoryTrigger()
		{
			// Fires when PageNotActiveWhenPageChangedCounter changes.
			return Trigger.CreatePropertyTrigger(this, PropertyNames.PageNotActiveWhenPageChangedCounter);
		}

		Trigger IPlotDataModelUndoHackTriggerProvider.GetPlotDataModelUndoHackTrigger()
		{
			// Fires when visuals are added to or removed from the page.
			return Trigger.CreatePropertyTrigger(Visuals, VisualCollection.PropertyNames.Items);
		}

        /// <summary>   Removes all standins from custom nodes. </summary>
        [DoNotUseOutsideAssembly]
        internal void RemoveStandIns()
        {
            // Cleans up in three phases: the page's custom nodes, visuals with VisualStandIn
            // content (other visuals only lose their own custom nodes of that kind), and panels of
            // type PanelStandIn. Matches are collected first so that no collection is modified
            // while it is enumerated.
            CustomNodes.RemoveStandIns();
			
			List<Visual> standInVisuals = new List<Visual>();
			foreach (Visual visual in Visuals)
			{
				if (visual.InternalContent is VisualStandIn)
				{
					standInVisuals.Add(visual);
				}
				else
				{
					visual.CustomNodes.RemoveStandIns();
				}
			}
			foreach (Visual visual in standInVisuals)
			{
				Visuals.Remove(visual);
			}

			List<Panel> standInPanels = new List<Panel>();
			foreach (Panel panel in Panels)
			{
				var standInpanel = panel as PanelStandIn;
				if (standInpanel != null)
				{
					standInPanels.Add(panel);
				}
			}
			foreach (Panel panel in standInPanels)
			{
				Panels.Remove(panel);
			}
        }

		/// <summary>
		/// A checking helper that reads the page's private splitter and cross collections and
		/// reports whether the layout is consistent, without changing it.
		/// </summary>
		internal class PageLayoutChecker
		{
			private enum Side
			{
				One,
				Two
			};

			private readonly Page page;

			public PageLayoutChecker(Page page)
			{
				this.page = page;
			}

			/// <summary>
			/// Checks whether the layout is positioned to the following specification:
			/// <para>No panel is outside the relative bounds of <c>PageBaseSize</c> and
			/// no panel intersects with any other panel.</para>
			/// <para>All horizontal splitters with positive size has panels immediately above them, and no
			/// panels intersects with these splitters. The same applies to vertical splitters and left panels.</para>
			/// <para>Failing to pass this test means that something has gone wrong with a layout routine.</para>
			/// </summary>
			/// <returns>True if the page is positioned to the specified specification.</returns>
			internal bool VerifyLayoutPositions()
			{
				// Check panel bounds
				List<Rectangle> rectangles = new List<Rectangle>();
				// Shared by the two splitter loops below.
				int actual;
				foreach (VisualPanel panel in page.VisualPanels)
				{
					Rectangle rect = panel.RelativeBounds;
					rectangles.Add(rect);
					// Every panel must lie inside the relative page space, including its far
					// edges.
					if (rect.Left < 0 || rect.Right > PageBaseSize.Width || rect.Top < 0 || rect.Bottom > PageBaseSize.Height)
					{
						return false;
					}
				}

				// Check intersections between panels
				for (int ii = 0; ii < rectangles.Count; ii++)
				{
					// Compares each pair once. Rectangle.IntersectsWith uses strict inequalities,
					// so panels that only share an edge pass.
					for (int jj = ii + 1; jj < rectangles.Count; jj++)
					{
						Rectangle r1 = rectangles[ii];
						if (r1.IntersectsWith(rectangles[jj]))
						{
							return false;
						}
					}
				}

				// Check position of horizontal splitters
				foreach (SplitterModel ss in page.splitters.FindAll(Page.IsSplitterHorizontal))
				{
					// For a horizontal splitter, each upper neighbour's bottom must equal the
					// splitter's top, and each lower neighbour's top must equal its bottom. No gap
					// or overlap is allowed.
					actual = ss.RelativeTop;
					foreach (SplitterChildNode scn in ss.ControlsOne)
					{
						if (actual != scn.RelativeBottom)
						{
							return false;
						}
					}

					actual = ss.RelativeBottom;
					foreach (SplitterChildNode scn in ss.ControlsTwo)
					{
						if (actual != scn.RelativeTop)
						{
							return false;
						}
					}
				}

				// Check position of vertical splitters
				foreach (SplitterModel ss in page.splitters.FindAll(Page.IsSplitterVertical))
				{
					actual = ss.RelativeLeft;
					foreach (SplitterChildNode scn in ss.ControlsOne)
					{
						if (actual != scn.RelativeRight)
						{
							return false;
						}
					}

					actual = ss.RelativeRight;
					foreach (SplitterChildNode scn in ss.ControlsTwo)
					{
						if (actual != scn.RelativeLeft)
						{
							return false;
						}
					}
				}
				return true;
			}

			/// <summary>
			/// Checks whether the layout is intergrous to the following specification:
			/// <para>No nulls in crosses and splitter collections.</para>
			/// <para>Also for all crosses and splitters:</para>
			/// <para>No downward references that are unpaired, for example if splitter A references splitter B
			/// in the ControlsTwo collection then B must have a reference to A in its CrossOne property.</para>
			/// <para>No upwards references that are unpaired, for example if splitter B has A reference in its
			/// CrosssOne property, then B references A in its ControlsOne collection.</para>
			/// </summary>
			/// <returns>True if the layout is integrous.</returns>
			internal bool VerifyLayoutIntegrity()
			{
				// Position checks come first. Then each cross must name all four splitters, V1 and
				// H1 must point back through CrossTwo, and V2 and H2 through CrossOne. Every
				// splitter needs children on both sides and consistent back links.
				if (!VerifyLayoutPositions())
					return false;

				// Check for nulls
				foreach (CrossModel cm in page.crosses)
				{
					if (cm.V1 == null ||
						cm.V2 == null ||
						cm.H1 == null ||
						cm.H2 == null)
						return false;
				}

				// Check for unpaired references
				foreach (CrossModel cm in page.crosses)
				{
					if (!VerifyConnection(cm, cm.V1, Orientation.Vertical, Side.Two))
					{
						return false;
					}
					if (!VerifyConnection(cm, cm.V2, Orientation.Vertical, Side.One))
					{
						return false;
					}
					if (!VerifyConnection(cm, cm.H1, Orientation.Horizontal, Side.Two))
					{
						return false;
					}
					if (!VerifyConnection(cm, cm.H2, Orientation.Horizontal, Side.One))
					{
						return false;
					}
				}

				// Check for nulls in splitter collections and down-up connections
				foreach (SplitterModel ss in page.Splitters)
				{
					// A splitter with an empty side divides nothing and fails the check.
					if (ss.ControlsOne.Count == 0 || ss.ControlsTwo.Count == 0)
					{
						return false;
					}
					if (!VerifyConnection(ss, ss.CrossOne, Side.Two))
					{
						return false;
					}
					if (!VerifyConnection(ss, ss.CrossTwo, Side.One))
					{
						return false;
					}
				}
				return true;
			}

			private static bool VerifyConnection(CrossModel cross, SplitterModel splitter, Orientation expectedSplitterOrientation, Side expectedSplitterSideReferringTheCross)
			{
				// The splitter must have the expected orientation and refer to the cross on the
				// expected side.
				return expectedSplitterOrientation == splitter.Orientation && ((expectedSplitterSideReferringTheCross == Side.One && cross == splitter.CrossOne) || ((expectedSplitterSideReferringTheCross == Side.Two && cross == splitter.CrossTwo)));
			}

			private static bool VerifyConnection(SplitterModel splitter, CrossModel cross, Side expectedCrossSideReferringTheSplitter)
			{
				if (cross == null)
				{
					return true; // no connection is always valid
				}
				// A splitter's CrossOne must name it as V2 or H2, and its CrossTwo as V1 or H1,
				// which matches the cross-to-splitter check above.
				bool linkOneVertical = expectedCrossSideReferringTheSplitter == Side.One && splitter == cross.V1;
				bool linkTwoVertical = expectedCrossSideReferringTheSplitter == Side.Two && splitter == cross.V2;
				bool linkOneHorizontal = expectedCrossSideReferringTheSplitter == Side.One && splitter == cross.H1;
				bool linkTwoHorizontal = expectedCrossSideReferringTheSplitter == Side.Two && splitter == cross.H2;

				return linkOneVertical || linkTwoVertical || linkOneHorizontal || linkTwoHorizontal;
			}
		}

		/// <summary>
		/// Follows CrossOne links to the H1 or V1 piece until a piece has no CrossOne, returning
		/// the first piece of the collinear chain. Unlike GetSplitterChain, it has no step limit.
		/// </summary>
		internal static SplitterModel GetChainStartSplitter(SplitterModel s)
		{
			SplitterModel t;
			for (; s.CrossOne != null; s = t) { t = s.Horizontal ? s.CrossOne.H1 : s.CrossOne.V1; }
			return s;
		}

		/// <summary>
		/// Lays out pixels with a constraint graph. Each collinear chain is one node 3 units thick,
		/// and the four page edges are boundary nodes. Each panel adds a 50-unit edge per axis
		/// between the nodes before and after it, locked to any fixed width or height. Node
		/// positions then give splitter and panel rectangles.
		/// </summary>
		internal void ComputeAbsoluteBounds2(VisualizationAreaLayout layout)
		{
			Dictionary<SplitterModel, LayoutGraph.Node> nodes =
				Splitters.Select(GetChainStartSplitter).Distinct().ToDictionary(s => s, (s) => new LayoutGraph.Node(s.RelativeTopOrLeft, 3));
			LayoutGraph.Node topMostNode = new LayoutGraph.Node(0, 0);
			LayoutGraph.Node leftMostNode = new LayoutGraph.Node(0, 0);
			LayoutGraph.Node bottomMostNode = new LayoutGraph.Node(PageBaseSize.Height, 0);
			LayoutGraph.Node rightMostNode = new LayoutGraph.Node(PageBaseSize.Width, 0);

			// Finds the node before a panel: the splitter having it in ControlsTwo, or the top or
			// left page edge when none does. endTwo does the same for the node after it.
			Func<VisualPanel, bool, LayoutGraph.Node> endOne = (panel, horizontal) =>
			{
				SplitterModel splitter = Splitters.Where(s => s.Horizontal == horizontal).FirstOrDefault(s => s.ControlsTwo.Contains(panel));
				if (splitter == null)
				{
					if (horizontal == false)
						return leftMostNode;
					return topMostNode;
				}
				return nodes[GetChainStartSplitter(splitter)];
			};
			Func<VisualPanel, bool, LayoutGraph.Node> endTwo = (panel, horizontal) =>
			{
				SplitterModel splitter = Splitters.Where(s => s.Horizontal == horizontal).FirstOrDefault(s => s.ControlsOne.Contains(panel));
				if (splitter == null)
				{
					if (horizontal == false)
						return rightMostNode;
					return bottomMostNode;
				}

				return nodes[GetChainStartSplitter(splitter)];
			};
			foreach (VisualPanel panel in VisualPanels)
			{

				LayoutGraph.Edge verticalEdge = endOne(panel, true).Connect(endTwo(panel, true), 50);
				LayoutGraph.Edge horizontalEdge = endOne(panel, false).Connect(endTwo(panel, false), 50);

				// Fixed sizes lock the edge for their axis: the width on the left-right edge, the
				// height on the top-bottom edge.
				if (panel.HasFixedWidth)
				{
					horizontalEdge.Lock(panel.FixedWidth);
				}
				if (panel.HasFixedHeight)
				{
					verticalEdge.Lock(panel.FixedHeight);
				}
			}

			// The layout grows when the content needs more than the area. Example: an
			// 800-pixel-wide layout whose longest left-to-right minimum span is 1100 is laid out
			// 1100 wide.
			int layoutWidth = (int)Math.Round(Math.Max((double)layout.Size.Width, leftMostNode.GetLongestPath().MinSpan));
			int layoutHeight = (int)Math.Round(Math.Max((double)layout.Size.Height, topMostNode.GetLongestPath().MinSpan));
			topMostNode.Lock(0);
			leftMostNode.Lock(0);
			rightMostNode.Lock(layoutWidth);
			bottomMostNode.Lock(layoutHeight);

			// Node positions are settled starting from the top and left edges, after the four
			// boundaries are locked.
			LayoutGraph.LockGraph(topMostNode);
			LayoutGraph.LockGraph(leftMostNode);
            
            foreach (SplitterModel s in Splitters)
			{
				int n = nodes[GetChainStartSplitter(s)].Position;
				// Only the position and thickness are set here; the length stays 0 until the
				// passes below fill it in.
				Rectangle r = s.Horizontal ? new Rectangle(0, n, 0, 3) : new Rectangle(n, 0, 3, 0);
				layout.SetBounds(s, r);
			}

			foreach (SplitterModel splitter in Splitters)
			{
				Rectangle bounds = layout.GetBounds(splitter);
                splitter.ControlsTwo.OfType<SplitterModel>().ForEach((oppositeOrientedSplitter) =>
				{
					Rectangle r = layout.GetBounds(oppositeOrientedSplitter);
					// Splitters listed on the lower or right side of another start just past its
					// 3-unit thickness.
					if (splitter.Horizontal)
						r.Y = bounds.Top + 3;
					else
						r.X = bounds.Left + 3;
					layout.SetBounds(oppositeOrientedSplitter, r);
				});
			}

			foreach (SplitterModel splitter in Splitters)
			{
				// Splitters not listed below or right of any other start at the page edge.
				if (Splitters.Any(s => s.ControlsTwo.Contains(splitter)) == false)
				{
					Rectangle r = layout.GetBounds(splitter);
					if (splitter.Horizontal)
						r.X = 0;
					else
						r.Y = 0;
					layout.SetBounds(splitter, r);
				}
			}

			foreach (SplitterModel splitter in Splitters)
			{
				Rectangle bounds = layout.GetBounds(splitter);
                splitter.ControlsOne.OfType<SplitterModel>().ForEach((oppositeOrientedSplitter) =>
				{
					Rectangle r = layout.GetBounds(oppositeOrientedSplitter);
					// Splitters listed on the upper or left side end where the bordering splitter
					// begins.
					if (splitter.Horizontal)
						r.Height = bounds.Top - r.Top;
					else
						r.Width = bounds.Left - r.Left;
					layout.SetBounds(oppositeOrientedSplitter, r);
				});
			}

			foreach (SplitterModel splitter in Splitters)
			{
				// Splitters not listed above or left of any other run to the far edge of the
				// layout.
				if (Splitters.Any(s => s.ControlsOne.Contains(splitter)) == false)
				{
					Rectangle r = layout.GetBounds(splitter);
					if (splitter.Horizontal)
						r.Width = layoutWidth - r.X;
					else
						r.Height = layoutHeight - r.Y;
					layout.SetBounds(splitter, r);
				}
			}

			foreach (CrossModel cross in Crosses)
			{
				// At each cross, H1 and V1 end at the crossing splitter, and H2 and V2 start 3
				// units past it while keeping their far ends.
				int h = layout.GetBounds(cross.H1).Top;
				int v = layout.GetBounds(cross.V1).Left;
				Rectangle r = layout.GetBounds(cross.H1);
				r.Width = v - r.Left;
				layout.SetBounds(cross.H1, r);

				r = layout.GetBounds(cross.V1);
				r.Height = h - r.Top;
				layout.SetBounds(cross.V1, r);


				r = layout.GetBounds(cross.H2);
				int x = r.Right;
				r.X = v + 3;
				r.Width = x - r.X;
				layout.SetBounds(cross.H2, r);

				r = layout.GetBounds(cross.V2);
				int y = r.Bottom;
				r.Y = h + 3;
				r.Height = y - r.Y;
				layout.SetBounds(cross.V2, r);
			}

			foreach (VisualPanel visualPanel in VisualPanels)
			{
				// Each panel fills the space between its bordering splitters, or the page edges
				// where it has none, using the local functions below.
				int top = topOfPanel(visualPanel);
				int left = leftOfPanel(visualPanel);
				int right = rightOfPanel(visualPanel);
				int bottom = bottomOfPanel(visualPanel);
				layout.SetBounds(visualPanel, new Rectangle(left, top, right - left, bottom - top));
			}


			// These helpers find a panel's bordering splitter on one side and fall back to 0 or to
			// the layout width or height when it has no splitter there.
			int topOfPanel(VisualPanel visualPanel)
			{
				SplitterModel splitter = Splitters.Where(s => s.Horizontal && s.ControlsTwo.Contains(visualPanel)).FirstOrDefault();
				if (splitter == null)
					return 0;
				return layout.GetBounds(splitter).Bottom;
			}

			int leftOfPanel(VisualPanel visualPanel)
			{
				SplitterModel splitter = Splitters.Where(s => s.Horizontal == false && s.ControlsTwo.Contains(visualPanel)).FirstOrDefault();
				if (splitter == null)
					return 0;
				return layout.GetBounds(splitter).Right;
			}

			int rightOfPanel(VisualPanel visualPanel)
			{
				SplitterModel splitter = Splitters.Where(s => s.Horizontal == false && s.ControlsOne.Contains(visualPanel)).FirstOrDefault();
				if (splitter == null)
					return layoutWidth;
				return layout.GetBounds(splitter).Left;
			}

			int bottomOfPanel(VisualPanel visualPanel)
			{
				SplitterModel splitter = Splitters.Where(s => s.Horizontal && s.ControlsOne.Contains(visualPanel)).FirstOrDefault();
				if (splitter == null)
					return layoutHeight;
				return layout.GetBounds(splitter).Top;
			}
		}

		/// <summary>
		/// Maps relative splitter positions to pixels, one axis at a time, measuring relative to
		/// any fixed splitters that can be reached. It then rescales until the splitters fit and
		/// adjusts the bounds of splitters and panels.
		/// </summary>
		internal void ComputeAbsoluteBounds(VisualizationAreaLayout visualizationAreaLayout)
		{
			List<SplitterModel> horizontalSplitters = GetSplittersWithOrientation(Orientation.Horizontal);
			List<SplitterModel> verticalSplitters = GetSplittersWithOrientation(Orientation.Vertical);

			horizontalSplitters.Sort(CompareHorizontalSplitters);
			verticalSplitters.Sort(CompareVerticalSplitters);

			int absoluteOffset, relativeOffset, spanConsumedByFixedSplittersAbsolute, spanConsumedByFixedSplittersRelative;
			foreach (SplitterModel splitter in horizontalSplitters)
			{
				absoluteOffset = 0;
				relativeOffset = 0;
				spanConsumedByFixedSplittersAbsolute = 0;
				spanConsumedByFixedSplittersRelative = 0;

				if (!splitter.HasFixedPosition)
				{
					ComputeSplitterPositioningParameters(splitter, horizontalSplitters, out absoluteOffset, out relativeOffset, out spanConsumedByFixedSplittersAbsolute, out spanConsumedByFixedSplittersRelative);
				}
				// Example without fixed splitters: a height of 600 gives a ratio of 600/100000 =
				// 0.006, so relative top 50000 becomes 300. With a top fixed splitter at 100
				// pixels and relative 20000, a splitter at 60000 gets 100 + floor(40000 ×
				// 500/80000) = 350.
				double ratio = DoubleDivision(visualizationAreaLayout.Size.Height - spanConsumedByFixedSplittersAbsolute, PageBaseSize.Height - spanConsumedByFixedSplittersRelative);
				int shouldBe = absoluteOffset + (int)Math.Floor(DoubleMultiplication(splitter.RelativeTop - relativeOffset, ratio));
				splitter.SetWantedAbsoluteTopOrLeft(visualizationAreaLayout, shouldBe);
				// Splitters are 3 pixels thick, the same unit the relative code uses.
				splitter.SetAbsoluteHeight(visualizationAreaLayout, 3);
			}

			foreach (SplitterModel splitter in verticalSplitters)
			{
				absoluteOffset = 0;
				relativeOffset = 0;
				spanConsumedByFixedSplittersAbsolute = 0;
				spanConsumedByFixedSplittersRelative = 0;

				if (!splitter.HasFixedPosition)
				{
					ComputeSplitterPositioningParameters(splitter, verticalSplitters, out absoluteOffset, out relativeOffset, out spanConsumedByFixedSplittersAbsolute, out spanConsumedByFixedSplittersRelative);
				}
				double ratio = DoubleDivision(visualizationAreaLayout.Size.Width - spanConsumedByFixedSplittersAbsolute, PageBaseSize.Width - spanConsumedByFixedSplittersRelative);
				int shouldBe = absoluteOffset + (int)Math.Floor(DoubleMultiplication(splitter.RelativeLeft - relativeOffset, ratio));
				splitter.SetWantedAbsoluteTopOrLeft(visualizationAreaLayout, shouldBe);
				splitter.SetAbsoluteWidth(visualizationAreaLayout, 3);
			}

			// GetTotalSize equals the layout size once the furthest splitter leaves 50 pixels
			// before the edge. Example: a width of 1000 with a splitter ending at 980 gives 1030,
			// so the splitters are rescaled by 1000/1030. The loop stops after 20 passes.
			for (int ii = 0; ii < 20; ii++)
			{
				if (GetTotalSize(visualizationAreaLayout, visualizationAreaLayout.Size) == visualizationAreaLayout.Size)
				{
					break;
				}
				ScaleSplitters(visualizationAreaLayout, visualizationAreaLayout.Size, visualizationAreaLayout.Size);
			}

			foreach (SplitterModel sm in splitters)
			{
				sm.AdjustAbsoluteBounds(visualizationAreaLayout, visualizationAreaLayout.Size);
			}

			// Panels are fitted to the measured total size, which may still exceed the layout if
			// the passes did not converge.
			Size totalSize = GetTotalSize(visualizationAreaLayout, visualizationAreaLayout.Size);
			foreach (VisualPanel visualPanel in visualPanels)
			{
				visualPanel.AdjustAbsoluteBounds(visualizationAreaLayout, totalSize);
			}
		}

		/// <summary>
		/// Returns zeros when no fixed splitters are reachable. Top or left fixed splitters set the
		/// offsets to the average of their pixel and relative positions. Bottom or right ones add
		/// the average magnitude of their FixedPosition and their average relative distance from
		/// the far edge. Averages cover several reachable fixed splitters.
		/// </summary>
		internal static void ComputeSplitterPositioningParameters(
			SplitterModel s,
			List<SplitterModel> relevantSplitters,
			out int absoluteOffset, out int relativeOffset,
			out int absoluteSpanConsumedByFixedSplitters, out int relativeSpanConsumedByFixedSplitters)
		{
			absoluteOffset = 0;
			relativeOffset = 0;
			absoluteSpanConsumedByFixedSplitters = 0;
			relativeSpanConsumedByFixedSplitters = 0;

			SplitterModel[] fixedSplittersAtTopOrLeft = GetFixedSplittersAtTopOrLeftReachableFrom(s, relevantSplitters).ToArray();
			if (fixedSplittersAtTopOrLeft.Length > 0)
			{
				// copy the absolute and the relative positions to the offsets
				absoluteOffset = (int)fixedSplittersAtTopOrLeft.Average(fs => fs.FixedPosition);
				absoluteSpanConsumedByFixedSplitters = absoluteOffset;
				relativeOffset = (int)fixedSplittersAtTopOrLeft.Average(fs => fs.RelativeTopOrLeft);
				relativeSpanConsumedByFixedSplitters = relativeOffset;
			}
			SplitterModel[] fixedSplittersAtBottomOrRight = GetFixedSplittersAtBottomOrRightReachableFrom(s, relevantSplitters).ToArray();
			if (fixedSplittersAtBottomOrRight.Length > 0)
			{
				int pageBaseSpan = s.Horizontal ? PageBaseSize.Height : PageBaseSize.Width;
				absoluteSpanConsumedByFixedSplitters += (int)fixedSplittersAtBottomOrRight.Average(fs => Math.Abs( fs.FixedPosition));
				relativeSpanConsumedByFixedSplitters += (int)fixedSplittersAtBottomOrRight.Average(fs => (pageBaseSpan - fs.RelativeTopOrLeft));
			}
		}

		private static IEnumerable<SplitterModel> GetFixedSplittersAtTopOrLeftReachableFrom(SplitterModel splitter, List<SplitterModel> relevantSplitters)
		{
			return GetFixedSplittersAtTopOrLeftReachableFrom(splitter, relevantSplitters, new HashSet<SplitterChildNode>());
		}

		/// <summary>
		/// Walks from a splitter across each node on its upper or left side to the splitters beyond
		/// that node, stopping at splitters fixed toward the top or left. The visited set ensures
		/// each splitter is examined once even where paths merge.
		/// </summary>
		private static IEnumerable<SplitterModel> GetFixedSplittersAtTopOrLeftReachableFrom(SplitterModel splitter, List<SplitterModel> relevantSplitters, HashSet<SplitterChildNode> visited)
		{
			if (visited.Contains(splitter))
				yield break;
			visited.Add(splitter);
			if (splitter.HasFixedPositionRelativeToTopOrLeft)
			{
				yield return splitter;
			}
			else
				foreach (SplitterChildNode node in splitter.ControlsOne)
					foreach (SplitterModel s in relevantSplitters.Where(s => s.ControlsTwo.Contains(node)))
						foreach (SplitterModel ss in GetFixedSplittersAtTopOrLeftReachableFrom(s, relevantSplitters, visited))
							yield return ss;
		}



		private static IEnumerable<SplitterModel> GetFixedSplittersAtBottomOrRightReachableFrom(SplitterModel splitter, List<SplitterModel> relevantSplitters)
		{
			return GetFixedSplittersAtBottomOrRightReachableFrom(splitter, relevantSplitters, new HashSet<SplitterChildNode>());
		}
		
		/// <summary>
		/// The mirror of the walk above, going across lower or right nodes toward splitters fixed
		/// to the bottom or right.
		/// </summary>
		private static IEnumerable<SplitterModel> GetFixedSplittersAtBottomOrRightReachableFrom(SplitterModel splitter, List<SplitterModel> relevantSplitters, HashSet<SplitterChildNode> visited)
		{
			if (visited.Contains(splitter))
				yield break;
			visited.Add(splitter);
			if (splitter.HasFixedPositionRelativeToBottomOrRight)
			{
				yield return splitter;
			}
			else
				foreach (SplitterChildNode node in splitter.ControlsTwo)
					foreach (SplitterModel s in relevantSplitters.Where(s => s.ControlsOne.Contains(node)))
						foreach (SplitterModel ss in GetFixedSplittersAtBottomOrRightReachableFrom(s, relevantSplitters, visited))
							yield return ss;
		}

		internal VisualPanel FindPanelWithContent(Visual content)
		{
			// Returns the first panel whose Holds accepts the visual, or null.
			foreach (VisualPanel vPanel in visualPanels)
			{
				if (vPanel.Holds(content))
				{
					return vPanel;
				}
			}

			return null;
		}

		internal void ReleaseAndRemove(SplitterModel s)
		{
			// The splitter drops its own children, leaves the collection, and is then released
			// from every remaining splitter's child lists.
			s.ReleaseAll();

			splitters.Remove(s);
			ReleaseAndRemoveCommon(s);
		}

		private void ReleaseAndRemove(VisualPanel p)
		{
			visualPanels.Remove(p);
			ReleaseAndRemoveCommon(p);
		}

		/// <summary>
		/// Removes the node from every splitter's children, so no splitter keeps pointing at a
		/// removed node.
		/// </summary>
		private void ReleaseAndRemoveCommon(SplitterChildNode c)
		{
			foreach (SplitterModel sm in splitters)
			{
				sm.Release(c);
			}
		}

		/// <summary>
		/// Returns the first splitter with a and b on opposite sides, in either order, or null.
		/// </summary>
		private SplitterModel FindSharedSplitter(SplitterModel a, SplitterModel b)
		{
			foreach (SplitterModel s in splitters)
			{
				if ((s.ControlsOne.Contains(a) && s.ControlsTwo.Contains(b))
				|| (s.ControlsTwo.Contains(a) && s.ControlsOne.Contains(b)))
				{
					return s;
				}
			}
			return null;
		}

		/// <summary>
		/// Ascending by relative top, used so scaling visits splitters from the top down; the
		/// vertical comparer does the same by left.
		/// </summary>
		private static int CompareHorizontalSplitters(SplitterModel a, SplitterModel b)
		{
			if (a.RelativeTop > b.RelativeTop)
				return 1;
			if (a.RelativeTop < b.RelativeTop)
				return -1;
			return 0;
		}

		private static int CompareVerticalSplitters(SplitterModel a, SplitterModel b)
		{
			if (a.RelativeLeft > b.RelativeLeft)
				return 1;
			if (a.RelativeLeft < b.RelativeLeft)
				return -1;
			return 0;
		}

		internal List<SplitterModel> GetSplittersWithOrientation(Orientation orientation)
		{
			List<SplitterModel> sms = new List<SplitterModel>();

			foreach (SplitterModel s in splitters)
			{
				if (s.Orientation == orientation)
				{
					sms.Add(s);
				}
			}
			return sms;
		}

		/// <summary>
		/// Dividing in double means a zero divisor gives infinity or NaN instead of throwing
		/// DivideByZeroException.
		/// </summary>
		private static double DoubleDivision(int a, int b)
		{
			return a / (double)b;
		}

		private static double DoubleMultiplication(int a, double b)
		{
			return a * b;
		}

		/// <summary>
		/// Takes the furthest right edge of vertical splitters and the lowest bottom edge of
		/// horizontal ones, adds 50 for the last panel, and never returns less than minimumSize.
		/// With no splitters the result is at least 50 by 50.
		/// </summary>
		private Size GetTotalSize(VisualizationAreaLayout visualizationAreaLayout, Size minimumSize)
		{
			Size size = new Size();
			foreach (SplitterModel s in splitters.FindAll(IsSplitterVertical))
			{
				size.Width = Math.Max(size.Width, s.GetAbsoluteBounds(visualizationAreaLayout).Right);
			}

			size.Width = Math.Max(size.Width + 50, minimumSize.Width);

			foreach (SplitterModel s in splitters.FindAll(IsSplitterHorizontal))
			{
				size.Height = Math.Max(size.Height, s.GetAbsoluteBounds(visualizationAreaLayout).Bottom);
			}

			size.Height = Math.Max(size.Height + 50, minimumSize.Height);

			return size;
		}

		private static SplitterModel GetSplitterOnLeftOrTop(SplitterModel baseSplitter)
		{
			// Returns the next piece toward the top or left through the CrossOne cross, or null at
			// the start of a chain.
			if (baseSplitter.CrossOne == null)
				return null;
			else
				return baseSplitter.CrossOne.GetOppositePart(baseSplitter);
		}

		private static SplitterModel GetSplitterOnRightOrBottom(SplitterModel baseSplitter)
		{
			if (baseSplitter.CrossTwo == null)
				return null;
			else
				return baseSplitter.CrossTwo.GetOppositePart(baseSplitter);
		}

		private static bool IsOnSamePage(VisualPanel a, VisualPanel b)
		{
			// Treats null panels as being on different pages.
			if (a == null || b == null)
				return false;
			return a.Page == b.Page;
		}
		/// <summary>
		/// Will return all <see cref="SplitterModel"/>s that are part of <see cref="Orientation.Vertical"/>
		/// that aren't controlled by any <see cref="SplitterModel"/> of <see cref="Orientation.Horizontal"/>.
		/// </summary>
		/// <returns>List of controlling splitters.</returns>
		private List<SplitterChildNode> GetTopmostControls()
		{
			// Starts from every vertical splitter and every panel, removes anything lying below a
			// horizontal splitter, and then removes vertical splitters that continue a chain
			// through CrossOne. What remains touches the page top and goes under SqueezeInPanel's
			// new splitter.
			List<SplitterChildNode> controls = new List<SplitterChildNode>(splitters.Count + visualPanels.Count);
			foreach (SplitterModel s in splitters.FindAll(IsSplitterVertical))
			{
				controls.Add(s);
			}

			controls.AddRange(visualPanels.ToArray());

			foreach (SplitterModel s in splitters.FindAll(IsSplitterHorizontal))
			{
				foreach (SplitterChildNode scn in s.ControlsTwo)
				{
					controls.Remove(scn);
				}
			}
            // A copy is iterated so that items can be removed from controls during the loop.
            List<SplitterChildNode> clone = new List<SplitterChildNode>();
            clone.AddRange(controls);
            foreach (SplitterChildNode scn in clone)
            {
                SplitterModel sm = scn as SplitterModel;
				if (sm != null && sm.CrossOne != null)
				{
					controls.Remove(sm);
				}
            }

			return controls;
		}

		/// <summary>
		/// Method-group predicates for List.FindAll over the splitters.
		/// </summary>
		private static bool IsSplitterHorizontal(SplitterModel s)
		{
			return s.Horizontal;
		}

		private static bool IsSplitterVertical(SplitterModel s)
		{
			return !s.Horizontal;
		}

		/// <summary>
		/// Reads a saved page and fills in defaults for fields that older formats lack.
		/// applyDynamicLayoutPreferences stays false, so OnConfigure does not reapply preferences
		/// to loaded pages.
		/// </summary>
		private Page(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			PersistenceVersionAttribute version = GetPersistedVersion(info, context, typeof(Page));

			// When the context carries no node IDs, the page gets a new Guid.
			if (context.AreDocumentNodeIDsDeserialized(info))
			{
				DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Id, out id);
			}
			else
			{

				CreateReadOnlyProperty(PrivatePropertyNames.Id, Guid.NewGuid(), out id);
			}

			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Panels, out panels);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Visuals, out visuals);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.VisualPanels, out visualPanels);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Splitters, out splitters);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Crosses, out crosses);

			// Formats before 12 stored the title as a plain string under the Title name; it is
			// wrapped in a PreprocessorNode with an empty second argument.
			if (version.IsLessThan(12, 0))
			{
				string titleOld = info.GetString(PropertyNames.Title.Internals.Name);
				CreateReadOnlyProperty(PropertyNames.TitleExpression, new PreprocessorNode(titleOld, string.Empty), out title);
			}
			else
			{
				DeserializeReadOnlyProperty(info, context, PropertyNames.TitleExpression, out title);
			}

			DeserializeProperty(info, context, PropertyNames.ActiveFilteringSelectionReference, out activeFilteringSelectionReference);
			DeserializeProperty(info, context, PropertyNames.ActiveVisualReference, out activeVisualReference);
			DeserializeProperty(info, context, PropertyNames.ActiveMarkingSelectionReference, out activeMarkingSelectionReference);
			DeserializeProperty(info, context, PropertyNames.ActiveDataTableReference, out activeDataTableReference);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.CustomNodes, out customNodes);

			// Pages older than format 9 get the same span defaults as the creation constructor.
			if (version.IsLessThan(9, 0))
			{
				CreateProperty(PropertyNames.PanelRegionSpanBottom, out panelRegionSpanBottom, 150);
				CreateProperty(PropertyNames.PanelRegionSpanLeft, out panelRegionSpanLeft, 200);
				CreateProperty(PropertyNames.PanelRegionSpanRight, out panelRegionSpanRight, 200);
			}
			else
			{
				DeserializeProperty(info, context, PropertyNames.PanelRegionSpanBottom, out panelRegionSpanBottom);
				DeserializeProperty(info, context, PropertyNames.PanelRegionSpanLeft, out panelRegionSpanLeft);
				DeserializeProperty(info, context, PropertyNames.PanelRegionSpanRight, out panelRegionSpanRight);
			}

			if (version.IsLessThan(26, 0))
			{
				CreateProperty(PropertyNames.HasMinimumHeight, out hasMinimumHeight, false);
				CreateProperty(PropertyNames.HasMinimumWidth, out hasMinimumWidth, false);
				CreateProperty(PropertyNames.MinimumHeight, out minimumHeight, 0);
				CreateProperty(PropertyNames.MinimumWidth, out minimumWidth, 0);
			}
			else
			{
				DeserializeProperty(info, context, PropertyNames.HasMinimumHeight, out hasMinimumHeight);
				DeserializeProperty(info, context, PropertyNames.HasMinimumWidth, out hasMinimumWidth);
				DeserializeProperty(info, context, PropertyNames.MinimumHeight, out minimumHeight);
				DeserializeProperty(info, context, PropertyNames.MinimumWidth, out minimumWidth);
			}
			if (version.IsLessThan(33, 0))
			{
				CreateProperty(PropertyNames.ShowActiveVisualMaximized, out showActiveVisualMaximized, false);
			}
			else
			{
				DeserializeProperty(info, context, PropertyNames.ShowActiveVisualMaximized, out showActiveVisualMaximized);
			}
			// Matches GetObjectData, which writes the counter only for non-persistence
			// serialization. A page read from a file starts at 0.
			if (context.IsPersistenceSerialization())
			{
				//when we read a page from a file we want pagenotactivewhenpagechangedcounter to be 0
				CreateProperty(PropertyNames.PageNotActiveWhenPageChangedCounter, out pageNotActiveWhenPageChangedCounter, 0);
			}
			else
			{
				DeserializeProperty(info, context, PropertyNames.PageNotActiveWhenPageChangedCounter, out pageNotActiveWhenPageChangedCounter);
			}

			if (version.IsLessThan(34, 0))
			{
				CreateProperty(PropertyNames.HasDynamicLayout, out hasDynamicLayout, false);
				CreateProperty(PropertyNames.DynamicLayoutWidth, out dynamicLayoutWidth, 0);
				// Pages older than format 34 have no dynamic layout settings; the compatibility
				// item makes ResolveCompatibility apply the preference to them.
				AddCompatibilityItem(context, "InitializeDynamicLayoutFromPreferences", true);
			}
			else
			{
				DeserializeProperty(info, context, PropertyNames.HasDynamicLayout, out hasDynamicLayout);
				DeserializeProperty(info, context, PropertyNames.DynamicLayoutWidth, out dynamicLayoutWidth);
			}

			if (version.IsLessThan(43, 0))
			{
				CreateProperty(PropertyNames.Visible, out visible, true);
			}
			else
			{
				DeserializeProperty(info, context, PropertyNames.Visible, out visible);
			}

			// Init runtime nodes.
			InitRuntimeNodes();
		}

		/// <summary>
		/// See <see cref="DocumentNode.GetObjectData"/>
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Writes the structural members and most properties unconditionally. Properties added
			// in formats 33, 34 and 43 are written only when the persisting format is at least
			// that new, so saves in an older format leave them out.
			base.GetObjectData(info, context);

			SerializeReadOnlyProperty(info, context, PropertyNames.TitleExpression, title);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Id, id);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Panels, panels);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Visuals, visuals);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.VisualPanels, visualPanels);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Splitters, splitters);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Crosses, crosses);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.CustomNodes, customNodes);

			SerializeProperty(info, context, activeFilteringSelectionReference);
			SerializeProperty(info, context, activeVisualReference);
			SerializeProperty(info, context, activeMarkingSelectionReference);
			SerializeProperty(info, context, activeDataTableReference);
			SerializeProperty(info, context, panelRegionSpanBottom);
			SerializeProperty(info, context, panelRegionSpanLeft);
			SerializeProperty(info, context, panelRegionSpanRight);
            SerializeProperty(info, context, hasMinimumHeight);
            SerializeProperty(info, context, hasMinimumWidth);
            SerializeProperty(info, context, minimumWidth);
            SerializeProperty(info, context, minimumHeight);
			// The counter is left out of persistence output, which is why the reading constructor
			// recreates it as 0 for files.
			if (!context.IsPersistenceSerialization())
			{
				SerializeProperty(info, context, pageNotActiveWhenPageChangedCounter);
			}

			PersistenceVersionAttribute version = context.GetPersistingVersion();
            if (version.IsGreaterThanOrEqual(33, 0))
            {
				SerializeProperty(info, context, showActiveVisualMaximized);
            }
			
			if (version.IsGreaterThanOrEqual(34, 0))
			{
				SerializeProperty(info, context, hasDynamicLayout);
				SerializeProperty(info, context, dynamicLayoutWidth);
			}

			if (version.IsGreaterThanOrEqual(43, 0))
			{
				SerializeProperty(info, context, visible);
			}
		}

		/// <inheritdoc/>
		internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
		{
			// After the base class resolves its items, pages marked by the deserializing
			// constructor take the dynamic layout preference.
			base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);
			if (compatibilityItems.Get(this, "InitializeDynamicLayoutFromPreferences") != null)
			{
				SetDynamicLayoutFromPreferences();
			}
		}

		/// <summary>
		/// Called from OnConfigure when no active visual is set. It sets the filtering reference
		/// from the filter panel. Then, in each view, it makes the first visual current if none is
		/// and sets the data table and marking defaults only when exactly one of each exists.
		/// </summary>
		private void UpdateActiveReferences()
		{
	
			DataManager dataManager = Context.GetService<DataManager>();
			if (FilterPanel.FilteringSchemeReference != null)
				activeFilteringSelectionReference.Value = FilterPanel.FilteringSchemeReference.FilteringSelectionReference;
			else
				activeFilteringSelectionReference.Value = null;

            DocumentView.ForEach(this, delegate
                {
                    // An empty Visuals collection leaves CurrentVisual null, so the active visual
                    // reference stays null.
                    if (Visuals.CurrentVisual == null && Visuals.Count > 0)
                    {
                        Visuals.CurrentVisual = Visuals[0];
                    }

                    activeVisualReference.Value = Visuals.CurrentVisual;

                    // Unlike UpdateActiveVisualReferences, this ignores the current visual's own
                    // table and marking and uses the document defaults only.
                    if (dataManager.Tables.Count == 1)
                        activeDataTableReference.Value = dataManager.Tables.DefaultTableReference;
                    else
                        activeDataTableReference.Value = null;

                    if (dataManager.Markings.Count == 1)
                        activeMarkingSelectionReference.Value = dataManager.Markings.DefaultMarkingReference;
                    else
                        activeMarkingSelectionReference.Value = null;
                });
		}
	}
}
