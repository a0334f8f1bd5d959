namespace Elteno.Dxp.Application.Visuals
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Linq;
	using System.Runtime.Serialization;
	using Elteno.Dxp.Application.Visuals.Components;
	using Elteno.Dxp.Application.Visuals.Styles;
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Drawing;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Framework.Styles;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;

	/// <summary>
	/// Holds information about which legend items are displayed
	/// in a visualization, and in which order.
	/// </summary>
	/// <example>
	/// <para>
	/// You can use the legend object to control which legend items are displayed
	/// in the visualization, as well as the visibility state of the visualization
	/// legend.
	/// </para>
	/// <para>
	/// The first example shows how you can look at the order of legend items in
	/// a visualization, and hide some of the items:
	/// </para>
	/// <code language="C#">
	/// <![CDATA[
	/// {
	///      foreach (LegendItem item in scatterPlot.Legend.Items)
	///      {
	///           // Hide marker size items
	///           if (item is MarkerSizeLegendItem) item.Visible = false;
	///      }
	/// }
	/// ]]>
	/// </code>
	/// </example>
	[ApiVersion("2.0")]
	[PersistenceVersion(56, 0)]
	[PersistenceCompatibilityFieldAdded(56, 0, "MaxValuesPerLegendItem", typeof(int))]
	[Serializable]
	public sealed partial class Legend : DocumentNode
	{
		/// <summary>
		/// Encapsulates metadata for Legend properties.
		/// </summary>
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// The internal protected constructor because this class should not be instantiated.
			/// </summary>
			protected PropertyNames()
			{
			}

			/// <summary>
			/// Specifies whether the Legend is visible or not.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName Visible = DocumentNode.PropertyNames.CreatePropertyName("Visible");

			/// <summary>
			/// Specifies the Legend width.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName Width = DocumentNode.PropertyNames.CreatePropertyName("Width");

			/// <summary>
			/// Determines the font of the label. Note that it is advisable to use the FontMetadata-property instead,
			/// because accessing this property will fail on Linux.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName Font = new FontPropertyName("Font", FontCategory.LegendLabel);

			/// <summary>
			/// Specifies where the legend will be placed within the visualization
			/// </summary>
			[ApiVersion("4.0.0")]
			public static readonly PropertyName Dock = CreatePropertyName("Dock");

			/// <summary>
			/// The maximum number of legend items to list in a legend item and adjust the size of the legend accordingly. Listing all the items in the legend can result in a very large legend. 
			/// </summary>
			[ApiVersion("12.0.0")]
			public static readonly PropertyName MaxValuesPerLegendItem = CreatePropertyName("MaxValuesPerLegendItem");
		}

		/// <summary>
		/// Names of the properties that are not part of the public API.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			protected PrivatePropertyNames()
			{
			}

			public static readonly PropertyName Items = DocumentNode.PropertyNames.CreatePropertyName("Items");
		}

		/// <summary>
		/// Backing fields are created in the constructor and again in the deserializing
		/// constructor; a field added here needs both, or it stays null after load.
		/// </summary>
		private readonly UndoableProperty<bool> visible;
		private readonly UndoableProperty<int> width;
		private readonly LegendItemCollection items;
		private readonly UndoableProperty<LegendDock> dock;
		private readonly UndoableProperty<int> maxValuesPerLegendItem;

		[DoNotUseOutsideAssembly]
		internal Legend()
		{
			// Defaults for new legends are visible, 150 wide, docked right and 50 values per item.
			CreateProperty(PropertyNames.Visible, out visible, true);
			CreateProperty(PropertyNames.Width, out width, 150);
			CreateReadOnlyProperty(PrivatePropertyNames.Items, new LegendItemCollection(), out items);
			CreateProperty(PropertyNames.Dock, out dock, LegendDock.Right);
			CreateProperty(PropertyNames.MaxValuesPerLegendItem, out maxValuesPerLegendItem, 50);
		}

		/// <summary>
		/// Gets or sets the visibility state of a visualization legend.
		/// </summary>
		/// <example>
		/// The example shows how you can disable a visualization legend in a scatter plot:
		/// <code language="C#">
		/// <![CDATA[
		/// {
		///      scatterPlot.Legend.Visible = false;
		/// }
		/// ]]>
		/// </code>
		/// </example>
		[ApiVersion("2.0")]
		public bool Visible
		{
			get
			{
				// The legend is always hidden if the visualization doesn't support legends at all.
				bool supportsVisibleLegend = true;
				// With no owning visualization the stored flag alone decides visibility.
				Visualization visualization = this.Context.GetAncestor<Visualization>();
				if (visualization != null)
				{
					supportsVisibleLegend = visualization.SupportsVisibleLegend;
				}

				return supportsVisibleLegend && visible.Value;
			}
			[ApiVersion("2.0")]
			set
			{
				visible.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets the width of the legend.
		/// </summary>
		/// <example>
		/// The example shows how to set the legend width:
		/// <code language="C#">
		/// <![CDATA[
		/// {
		///      scatterPlot.Legend.Width = 100;
		/// }
		/// ]]>
		/// </code>
		/// </example>
		[ApiVersion("2.0")]
		public int Width
		{
			get
			{
				// Width is read from the outermost visualization's legend, so nested
				// visualizations share one width.
				return GetLegendOfOwningVisualization().width.Value;
			}
			[ApiVersion("2.0")]
			set
			{
				// Zero is accepted; only negative widths are rejected.
				Robustness.ValidateArgumentNotNegative("value", value);
				GetLegendOfOwningVisualization().width.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets the maximum number of values per legend item. Listing all the items in the legend can result in a very large legend.
		/// </summary>
		[ApiVersion("12.0.0")]
		public int MaxValuesPerLegendItem
		{
		    get
			{
				return GetLegendOfOwningVisualization().maxValuesPerLegendItem.Value;
			}
			[ApiVersion("12.0.0")]
			set
			{
			    // Accepted range is 1 to 250 inclusive; the setter writes to the outermost
			    // visualization's legend, like Width.
			    Robustness.ValidateArgumentRange("value", 1d, 250d, (double)value);
				GetLegendOfOwningVisualization().maxValuesPerLegendItem.Value = value;
			}
		}

		/// <summary>
		/// Gets the collection of legend items that describe what is rendered in the visualization.
		/// </summary>
		[ApiVersion("2.0")]
		public LegendItemCollection Items
		{
			get
			{
				return items;
			}
		}

		/// <summary>
		/// Font. Note that it is advisable to not use this property because it will fail on Linux. The FontMetadata-property can be used instead.
		/// </summary>
		[Obsolete("This API will not work on Linux. Please use FontMetadata instead.")]
		[ApiVersion("2.0")]
		public System.Drawing.Font Font
		{
			get
			{
				return this.FontInternal.ConvertToSystemDrawing();
			}
			[ApiVersion("2.0")]
			set
			{
				this.FontInternal = value.ConvertToSfFont();
			}
		}

		/// <summary>
		/// Gets and sets the font metadata of this legend.
		/// </summary>
		[ApiVersion("12.5.0")]
		public FontMetadata FontMetadata
		{
			get
			{
				return this.GetFontInfo(PropertyNames.Font, ContainmentModel.Legend).ToMetadata();
			}

			[ApiVersion("12.5.0")]
			set
			{
				Robustness.ValidateArgumentNotNull("value", value);
				this.FontInfo = value.ToFontInfo();
			}
		}

		internal Elteno.Dxp.Drawing.SfFont FontInternal
		{
			get
			{
				// Goes through FontMetadata, so the font used is the resolved style font when no
				// font is stored on this legend.
				return FontMetadata.ToFontInfo().ToCachedFont();
			}

			set
			{
				Robustness.ValidateArgumentNotNull("value", value);
				this.FontInfo = new FontInfo(value);
			}
		}

		internal FontInfo? FontInfo
		{
			get
			{
				// Null means no font is set on this legend and the style sheet font applies.
				return this.GetNullableProperty<FontInfo>((FontPropertyName)Legend.PropertyNames.Font);
			}

			set
			{
				this.SetNullableProperty<FontInfo>((FontPropertyName)Legend.PropertyNames.Font, value);
			}
		}

		/// <summary>
		/// Gets or sets which dock position the legend has inside a plot
		/// </summary>
		[ApiVersion("4.0.0")]
		public LegendDock Dock
		{
			get
			{
				return dock.Value;
			}
			[ApiVersion("4.0.0")]
			set
			{
				Robustness.ValidateArgumentNotNull("value", value);
				dock.Value = value;
			}
		}

		/// <summary>
		/// Adds a legend item to the Items collection. This is an
		/// internal operation that is used when the visualization
		/// automatically sets up the legend.
		/// </summary>
		/// <param name="item">The item.</param>
		[DoNotUseOutsideAssembly]
		internal void AddItem(LegendItem item)
		{
			Robustness.ValidateArgumentNotNull("item", item);
			this.items.AddItem(item);
		}

		private Legend(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Each field added after the first persisted version is read only when the file is new
			// enough, else it gets a default.
			PersistenceVersionAttribute persistedVersion = GetPersistedVersion(info, context, typeof(Legend));
			DeserializeProperty(info, context, PropertyNames.Visible, out visible);
			DeserializeProperty(info, context, PropertyNames.Width, out width);
			DeserializeProperty<FontInfo>(info, context, (FontPropertyName)PropertyNames.Font);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Items, out items);
			if (persistedVersion.MajorVersion >= 9)
			{
				DeserializeProperty(info, context, PropertyNames.Dock, out dock);
			}
			else
			{
				// Files older than major version 9 have no dock, so they open docked right.
				CreateProperty(PropertyNames.Dock, out dock, LegendDock.Right);
			}
			if (persistedVersion.MajorVersion >= 56)
			{
				DeserializeProperty(info, context, PropertyNames.MaxValuesPerLegendItem, out maxValuesPerLegendItem);
			}
			else
			{
				// Files older than version 56 get 29 here, not the 50 given to new legends, so
				// older documents keep a different limit.
				CreateProperty(PropertyNames.MaxValuesPerLegendItem, out maxValuesPerLegendItem, 29);
			}
		}

		/// <inheritdoc />
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, this.visible);
			// Write order is not read order; fields are matched by property name, not position.
			SerializeProperty(info, context, this.dock);
			SerializeProperty(info, context, this.width);
			SerializeProperty<FontInfo>(info, context, (FontPropertyName)PropertyNames.Font);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Items, this.items);
			// Older target versions do not know this field, so it is left out when saving to them.
			if (context.GetPersistingVersion().IsGreaterThanOrEqual(56, 0))
			{
				SerializeProperty(info, context, maxValuesPerLegendItem);
			}
		}

		/// <summary>
		/// Merges a legend item list previously used and consolidates the items from this list given a more 
		/// recent current item list. This method should be used when restoring a legend structure.
		/// </summary>
		/// <param name="currentVersionItems">The current version items.</param>
		[DoNotUseOutsideAssembly]
		internal void MergeLegendItems(IList<LegendItem> currentVersionItems)
		{
			// Items of this legend that are still in the given list replace the matching slots,
			// new entries are hidden, and the list then becomes this legend's item list; the
			// caller's list is not changed.
			var oldItems = new List<LegendItem>(currentVersionItems);

			// There could be duplicates in the legendItems collection that ended up there due to an old, erroneous Undo implementation.
			// These duplicates will not end up being persisted, so there are dangling nodes that lack a parent, but that are referenced in the 
			// Legend. The duplicates show up here, and are merged to one single item. (ZALVINIA 22 beta 2, Undo in scatter plot with color and marker size settings)
			MergeLegendItems(items, oldItems);

			// Update with the new list (capture Visible state should be discarded)
			items.SetItems(oldItems);
		}

		internal Trigger GetLegendItemsChangedTrigger()
		{
			return Trigger.CreateSubTreeTrigger(this, typeof(LegendItemCollection), LegendItemCollection.PropertyNames.Items);
		}

		/// <summary>
		/// Merges the legend items from collection referenceLegend into legend currentLegend.
		/// </summary>
		/// <param name="oldItems">The old items.</param>
		/// <param name="currentItems">The current items list.</param>
		[DoNotUseOutsideAssembly]
		internal static void MergeLegendItems(IEnumerable<LegendItem> oldItems, IList<LegendItem> currentItems)
		{
			// Only old items that also appear in the current list are kept; old items no longer
			// present are dropped.
			List<LegendItem> references = new List<LegendItem>();

			foreach (LegendItem referenceItem in oldItems)
			{
				if (currentItems.Contains(referenceItem))
				{
					references.Add(referenceItem);
				}
			}

			// Keep track of slots we are going to replace in the new item list.
			IndexSet indexesSet = new IndexSet(currentItems.Count, false);
			foreach (LegendItem legendItem in references)
			{
				indexesSet[currentItems.IndexOf(legendItem)] = true;
			}

			// Replace with items from previous version
			int index = 0;
			// Marked slots are filled in ascending slot order with the references in old-list
			// order. For example, current [A, B, C] and old [C, A] mark slots 0 and 2, which then
			// receive C and A, and B is hidden.
			for (int newListIndex = 0; newListIndex < currentItems.Count; newListIndex++)
			{
				// Keep track of the slots where in the new items list we are going to place the old ones
				if (indexesSet[newListIndex])
				{
					// Use reference in the old list to avoid using 'stale' references to the new list
					currentItems[newListIndex] = references[index];
					index++;
				}
				else
				{
					// Make sure any new list item is hidden by default
					currentItems[newListIndex].Visible = false;
				}
			}
		}

		/// <summary>
		/// Climbs the Visualization ancestor chain and returns the legend of the topmost
		/// visualization; with no ancestor, or only one, it returns this legend.
		/// </summary>
		private Legend GetLegendOfOwningVisualization()
		{
			Legend result = this;
			Visualization visualization = this.Context.GetAncestor<Visualization>();
			while (visualization != null)
			{
				visualization = visualization.Context.GetAncestor<Visualization>();
				if (visualization == null)
				{
					break;
				}

				// The loop keeps the last visualization found, so nested levels take the outermost
				// one's legend.
				result = visualization.Legend;
			}

			return result;
		}

		/// <summary>
		/// The internal Render method.
		/// </summary>
		/// <param name="graphics">The graphics object.</param>
		/// <param name="bounds">The client area to draw within.</param>
		/// <param name="renderPurpose">Used to distinguish whether the render is done for drawing purpose or image export.</param>
		internal void Render(SfGraphics graphics, System.Drawing.RectangleF bounds, RenderPurpose renderPurpose)
		{
			StyleSheet styleSheet = this.Context.GetService<StyleManager>().StyleSheet;
			// Locks a fresh VisualContent style box so it can back a temporary plot view context,
			// which is disposed once drawing ends.
			Box visualContent = Box.CreatePath(ContainmentModel.VisualContent, styleSheet);
			visualContent.Lock();
			using (DisposeHandle<VisualViewContext> plotViewContextHandle = DisposeHandle<VisualViewContext>.Create(new Plot2dViewContext(visualContent)))
			{
				this.Render(graphics, plotViewContextHandle, bounds, renderPurpose);
			}
		}

		internal void Render(SfGraphics graphics, DisposeHandle<VisualViewContext> plotViewContextHandle, System.Drawing.RectangleF bounds, RenderPurpose renderPurpose)
		{
			Robustness.ValidateArgumentNotNull("graphics", graphics);
			Robustness.ValidateArgumentNotNull("plotViewContextHandle", plotViewContextHandle);

			// Compute clip bounds
			System.Drawing.Rectangle clippingBounds = new System.Drawing.Rectangle(
				(int)Math.Round(bounds.X, 0),
				(int)Math.Round(bounds.Y, 0),
				(int)Math.Round(bounds.Width, 0),
				(int)Math.Round(bounds.Height, 0));

			StyleSheet styleSheet = this.Context.GetService<StyleManager>().StyleSheet;

			// Get global style applicable to all legend items
			Box globalLegendItemStyle = Box.CreatePath(ContainmentModel.Legend.Parent, styleSheet);

			// Applies this legend's own font, if set, over the style sheet font for the legend
			// area.
			FontOverrideBox globalLegendStyle = new FontOverrideBox(ContainmentModel.Legend, globalLegendItemStyle, null, this.FontInfo);
			globalLegendStyle.Lock();

			// Draw legend background
			using (SfBrush fillBrush = globalLegendStyle.CreateFillBrush(clippingBounds))
			{
				if (fillBrush != null)
				{
					graphics.FillRectangle(fillBrush, clippingBounds);
				}
			}

			// Draw individual legend items
			var legendItems = this.Context
				.GetAncestor<Visualization>()
				.GetLegendItems(plotViewContextHandle.Value.GetMarkerSizeState())
				.Where(item => item.Visible && item.HasContent)
				.ToList();

			// Graphics.Clip returns a copy that must be disposed, which the finally block does;
			// each item clips against it.
			var originalClipBounds = graphics.Clip;
			try
			{
				for (int i = 0; i < legendItems.Count; i++)
				{
					// Get components
					IRenderLegendItem legendItemRender = legendItems[i].Context.GetService<IRenderLegendItem>();
					LegendViewContext legendItemViewContext = legendItemRender.CreateLegendViewContext(plotViewContextHandle.Value.GetMarkerSizeState());
					Box legendItemBox = new Box(ContainmentModel.LegendItem, globalLegendStyle, null);
					// Gives the item its position among drawn items, such as first or last, for
					// styling.
					legendItemBox.AddPseudoClasses(PseudoClasses.ForSequenceElement(i, legendItems.Count));

					// Skip this item?
					SizeF legendItemRequestedSize = legendItemRender.GetPreferredSize(legendItemViewContext, graphics, legendItemBox, new System.Drawing.Size((int)Math.Round(bounds.Width), 0), renderPurpose);
					// Items that need no height are skipped without using space.
					if (legendItemRequestedSize.Height <= 0)
					{
						continue;
					}

					// Determine the bounds
					var clipping = clippingBounds;
					// When the item does not fit in the remaining space, its clip is cut to what
					// is left rather than skipping it.
					if (clippingBounds.Y + legendItemRequestedSize.Height > bounds.Y + bounds.Height)
					{
						clipping.Height = (int)(Math.Round(bounds.Height, 0) - (clippingBounds.Y - bounds.Y));
						// If no height remains, nothing more can be drawn.
						if (clippingBounds.Height <= 0)
						{
							// If the plot bounds is zero in height it isn't possible to
							// draw the legends. And should therefore not attempt to do so
							// as it may introduce problems further down.
							return;
						}
					}
					else
					{
						clipping.Height = (int)legendItemRequestedSize.Height;
					}

					// Perform the rendering
					using (var legendItemBounds = new SfRegion(clipping))
					using (new Clipper(graphics, originalClipBounds, legendItemBounds, true))
					{
						// Draw
						legendItemRender.Render(legendItemViewContext, graphics, clipping, legendItemBox, renderPurpose);
					}

					// Update clipping bounds
					clippingBounds.Y += (int)legendItemRequestedSize.Height + 6;
					clippingBounds.Height -= (int)legendItemRequestedSize.Height + 6;
					// Stops once the legend area is used up.
					if (clippingBounds.Height <= 0)
					{
						return;
					}
				}
			}
			finally
			{
				if (originalClipBounds != null)
				{
					originalClipBounds.Dispose();
				}
			}
		}	

		internal void InitFrom(Legend sourceLegend)
		{
			// A null source leaves this legend unchanged.
			if (sourceLegend == null)
			{
				return;
			}

			// Goes through the public setters, so a MaxValuesPerLegendItem outside 1 to 250 in the
			// source throws here.
			this.Width = sourceLegend.Width;
			this.FontInfo = sourceLegend.FontInfo;
			// Copies the getter value, so a source whose visualization does not support legends
			// copies as hidden.
			this.Visible = sourceLegend.Visible;
			this.Dock = sourceLegend.Dock;
            this.MaxValuesPerLegendItem = sourceLegend.MaxValuesPerLegendItem;

			// Carry over visible from previous legends.
			foreach (LegendItem item in this.Items)
			{
				Type itemType = item.GetType();
				// Items are matched by type only, so with several items of one type each takes the
				// settings of the first source item of that type.
				LegendItem itemToCopy = sourceLegend.Items.FirstOrDefault(sourceItem => sourceItem.GetType() == itemType);
				if (itemToCopy != null)
				{
					item.Visible = itemToCopy.Visible;
					// The horizontal sub item setting is copied only when the source item supports
					// horizontal layout.
					if (itemToCopy.CanBeHorizontal) 
					{
						item.ShowSubItemsInHorizontalLegend = itemToCopy.ShowSubItemsInHorizontalLegend;
					}
				}
			}
		}
	}
}
