using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Represents a legend item.
	/// </summary>
	[PersistenceVersion(56, 0)]
	[PersistenceCompatibilityFieldAdded(56, 0, "ShowSubItemsInHorizontalLegend", typeof(bool))]
	[Serializable]
	[ExtensionBase(typeof(LegendItemStandIn))]
	[ApiVersion("2.0")]
	public abstract class LegendItem : DocumentNode, IRenderLegendItem
	{
		private readonly UndoableProperty<bool> visible;
		private readonly UndoableProperty<bool> showTitle;
		private readonly UndoableProperty<bool> showSubItemsInHorizontalLegend;
		private readonly RuntimeProperty<bool> hasContent;

		internal const int MinSubItemsPerLegendItem = 1;
		internal const int MaxSubItemsPerLegendItem = 250;
		internal const int DefaultSubItemsPerLegendItem = 50;
		internal const int LegacyDefaultSubItemsPerLegendItem = 29;

		/// <summary>
		/// Names of properties specific to the LegendItem type.
		/// </summary>
		/// <seealso cref="DocumentNode.PropertyNames"/>
		/// <seealso cref="PropertyName"/>
		[ApiVersion("2.0")]
		public abstract new class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Property name for the Visible property.
			/// The default name is "Visible". Override for other names, and add to PropertyChanged Trigger.<br/>
			/// Tags: trigger/init
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName Visible = CreatePropertyName("Visible");

			/// <summary>
			/// Property name for the ShowTitle property.
			/// The default name is "ShowTitle". Override for other names, and add to PropertyChanged Trigger.<br/>
			/// Tags: trigger/init
			/// </summary>
			[ApiVersion("4.0.0")]
			public static readonly PropertyName ShowTitle = CreatePropertyName("ShowTitle");

			/// <summary>
			/// Property name for the ShowSubItemsInHorizontalLegend property.
			/// The default name is "ShowSubItemsInHorizontalLegend".
			/// </summary>
			[ApiVersion("12.0.0")]
			public static readonly PropertyName ShowSubItemsInHorizontalLegend = CreatePropertyName("ShowSubItemsInHorizontalLegend");

            internal static PropertyName HasContent = CreatePropertyName("HasContent");
		}

        /// <summary>
        /// Static delegates cast the node back to LegendItem so that one instance serves every
        /// item; they must only be attached to LegendItem nodes.
        /// </summary>
        private static readonly StatelessPropertyComputer<bool> HasContentComputer = node => ((LegendItem)node).GetHasContentCore();
        private static readonly StatelessDependencyDeclarer HasContentTriggerDeclarer = node => ((LegendItem)node).GetHasContentTriggerCore();
		/// <summary>
		/// Title of the legend item.<br/>
		/// Used by clients that need to display the legend item.
		/// </summary>
		[ApiVersion("2.0")]
		public abstract string Title { get; }

		/// <summary>
		/// Returns the preferred size of this legend item.
		/// </summary>
		/// <param name="viewContext">The view context of the legend item.</param>
		/// <param name="graphics"></param>
		/// <param name="proposedSize">The maximum preferred size of this item.</param>
		/// <param name="purpose"></param>
		/// <param name="itemBox">View information about the item, in view coordinates.</param>
		[Protected]
		internal abstract Size OnGetPreferredSize(LegendViewContext viewContext, SfGraphics graphics, Size proposedSize, RenderPurpose purpose, Box itemBox);

		/// <summary>
		/// Renders the legend item.
		/// The legend item is responsible for rendering anything that belongs to it, but not the background or anything outside its border.
		/// </summary>
		/// <param name="viewContext">The view context of the legend item.</param>
		/// <param name="graphics"></param>
		/// <param name="bounds"></param>
		/// <param name="purpose"></param>
		/// <param name="itemBox">View information about the item, in view coordinates.</param>
		internal abstract void OnRender(LegendViewContext viewContext, SfGraphics graphics, Rectangle bounds, RenderPurpose purpose, Box itemBox);

		/// <summary>
		/// Constructs a new instance of <see cref="LegendItem"/>. This constructor is only called from derived classes.
		/// </summary>
		/// <param name="visible">The Visible property.</param>
		[Protected]
		internal LegendItem(bool visible)
		{
			// Properties
			CreateProperty(PropertyNames.Visible, out this.visible, visible);
			// A newly created item shows its title by default, matching the default given to
			// documents saved before version 9.
			CreateProperty(PropertyNames.ShowTitle, out this.showTitle, true);
			// Defaults to false, matching the value given to documents saved before version 56 and
			// the fact that the base class never allows horizontal sub items.
			CreateProperty(PropertyNames.ShowSubItemsInHorizontalLegend, out this.showSubItemsInHorizontalLegend, false);
			// HasContent is computed on demand from GetHasContentCore and recomputed when the
			// trigger from GetHasContentTriggerCore fires; it is not persisted.
			CreateRuntimeProperty(PropertyNames.HasContent, out this.hasContent, HasContentTriggerDeclarer, HasContentComputer);
		}

		/// <summary>
		/// Determines whether the item is visible or hidden.
		/// </summary>
		[ApiVersion("2.0")]
		public bool Visible
		{
			get { return this.visible.Value; }
			set { this.visible.Value = value; }
		}

		/// <summary>
		/// Determines if the title should be shown in the legend for this item.
		/// </summary>
		[ApiVersion("4.0.0")]
		public bool ShowTitle
		{
			get { return this.showTitle.Value; }
			set { this.showTitle.Value = value; }
		}

		/// <summary>
		/// Determines if the sub items should be shown in the horizontal legend for this item, see <see cref="CanBeHorizontal"/>.
		/// </summary>
		[ApiVersion("12.0.0")]
		public bool ShowSubItemsInHorizontalLegend
		{
			get { return this.showSubItemsInHorizontalLegend.Value; }
			set
			{
				// The flag may only be set when the item supports a horizontal layout; the base
				// class returns false here, so setting it throws unless a subclass overrides
				// CanBeHorizontal.
				if (this.CanBeHorizontal)
				{
					this.showSubItemsInHorizontalLegend.Value = value;
					return;
				}

				throw new ArgumentException("Sub items for this legend item can't be displayed in the horizontal legend");
			}
		}

		/// <summary>
		/// Determines if the sub items for this see this legend item can be displayed in a horizontal legend or not.
		/// </summary>
		[ApiVersion("12.0.0")]
		public virtual bool CanBeHorizontal
		{
			get
			{
				return false;
			}
		}

		internal SfFont Font
		{
			get { return GetFontInternal(); }
		}

		internal bool HasContent { get { return this.hasContent.Value; } }

		/// <summary>
		/// Creates a new box for grouping sub items.
		/// This method is intended to be used by code that generates sub items.
		/// </summary>
		/// <param name="itemBox">Item box (container) for the new section.</param>
		/// <returns>A new instance of a Style.Box. Caller owns this instance.</returns>
		internal static Box CreateSubItemGroupBox(Box itemBox)
		{
			// Sub items are nested two levels deep, with a section box inside the item box and a
			// group box inside the section. The caller receives only the inner group box.
			Box sectionBox = new Box(ContainmentModel.SubItemSection, itemBox);
			return new Box(ContainmentModel.SubItemGroup, sectionBox);
		}

		/// <summary>
		/// Creates a new box for the "Ellipsis" sub item that is appended when the set of sub items was truncated for display in the map legend.
		/// This method is intended to be used by code that generates sub items.
		/// </summary>
		/// <param name="subItemsGroupBox">Sub items box to contain the new item.</param>
		/// <returns>A new instance of a Style.Box. Caller owns this instance.</returns>
		[DoNotUseOutsideAssembly]
		internal static Box CreateEllipsisSubItemBox(Box subItemsGroupBox)
		{
			return new TextValueBox(ContainmentModel.SubItem, subItemsGroupBox, "...");
		}

		/// <summary>
		/// Truncates a set of sub items and optionally appends an "Ellipsis" sub item.
		/// This method is intended to be used by code that generates sub items at runtime only.
		/// It should not be called for serialization.
		/// </summary>
		/// <param name="subItemsGroupBox">Parent box of the generated sub items and the new "Ellipsis" item.</param>
		/// <param name="subItems">Generated sub items.</param>
		/// <param name="maxSubItems">Maximum number of allowed sub items in the legend.</param>
		/// <returns>A list of generated sub items, truncated as necessary by removing the last sub items and appending an "Ellipsis" item.</returns>
		[DoNotUseOutsideAssembly]
		internal static IList<Box> TruncateSubItems(Box subItemsGroupBox, IList<Box> subItems,
			int maxSubItems)
		{
			// Trailing sub items are removed until maxSubItems remain, then the ellipsis is
			// appended. For example, with 52 items and a limit of 50, the result has 51 entries:
			// 50 real items and the ellipsis. The list passed in is changed in place and then
			// returned.
			if (subItems.Count > maxSubItems)
			{
				while (subItems.Count > maxSubItems)
				{
					subItems.RemoveAt(subItems.Count - 1);
				}
				subItems.Add(CreateEllipsisSubItemBox(subItemsGroupBox));
			}

			return subItems;
		}

		#region Service members

		/// <summary>
		/// Returns an object that implements the requested service, or <code>null</code> if
		/// this document node does not implement the requested service.
		/// </summary>
		/// <param name="serviceType">The service requested.</param>
		/// <returns>
		/// An object that implements the requested service, or <code>null</code> if
		/// this document node does not implement the requested service.
		/// </returns>
		protected override object GetService(Type serviceType)
		{
			if (serviceType == typeof(IRenderLegendItem))
			{
				return this;
			}

			return base.GetService(serviceType);
		}
		#endregion

		#region IRenderLegendItem Members

		LegendViewContext IRenderLegendItem.CreateLegendViewContext(MarkerSizeState markerSizeState)
		{
			return OnCreateLegendViewContext(markerSizeState);
		}

		Size IRenderLegendItem.GetPreferredSize(LegendViewContext viewContext, SfGraphics graphics, Box itemBox, Size proposedSize, RenderPurpose purpose)
		{
			return OnGetPreferredSize(viewContext, graphics, proposedSize, purpose, itemBox);
		}

		void IRenderLegendItem.Render(LegendViewContext viewContext, SfGraphics graphics, Rectangle bounds, Box itemBox, RenderPurpose purpose)
		{
			OnRender(viewContext, graphics, bounds, purpose, itemBox);
		}

		object IRenderLegendItem.Pick(LegendViewContext viewContext, Point point)
		{
			return OnPick(viewContext, point);
		}
		#endregion

		/// <summary>
		/// Constructs a new instance of <see cref="LegendItem"/> from .xml (deserialization).
		/// </summary>
		/// <param name="info">SerializationInfo object holding the serialized data.</param>
		/// <param name="context">Context for the deserialization.</param>
		protected LegendItem(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			PersistenceVersionAttribute persistedVersion = GetPersistedVersion(info, context, typeof(LegendItem));
			DeserializeProperty(info, context, PropertyNames.Visible, out this.visible);

			// Documents saved before version 9 have no ShowTitle field. Reading it would fail, so
			// these documents get the constructor default of true.
			if (persistedVersion.MajorVersion >= 9)
			{
				DeserializeProperty(info, context, PropertyNames.ShowTitle, out this.showTitle);
			}
			else
			{
				CreateProperty(PropertyNames.ShowTitle, out this.showTitle, true);
			}

			// Documents saved before version 56 have no ShowSubItemsInHorizontalLegend field, so
			// they get false, which is the value named in the compatibility attribute on the
			// class.
			if (persistedVersion.MajorVersion >= 56)
			{
				DeserializeProperty(info, context, PropertyNames.ShowSubItemsInHorizontalLegend, out this.showSubItemsInHorizontalLegend);
			}
			else
			{
				CreateProperty(PropertyNames.ShowSubItemsInHorizontalLegend, out this.showSubItemsInHorizontalLegend, false);
			}

			// The runtime property is created again here because deserialization does not run the
			// other constructor.
			CreateRuntimeProperty(PropertyNames.HasContent, out this.hasContent, HasContentTriggerDeclarer, HasContentComputer);
		}

		/// <summary>
		/// Used to preserve a legend item definition in a .xml file (serialization).
		/// </summary>
		/// <param name="info">SerializationInfo to populate with data.</param>
		/// <param name="context">Context for the serialization.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, this.visible);
			SerializeProperty(info, context, this.showTitle);

			// Older target formats cannot hold this field, so it is left out when saving to a
			// version below 56.
			if (context.GetPersistingVersion().MajorVersion >= 56)
			{
				SerializeProperty(info, context, this.showSubItemsInHorizontalLegend);
			}
		}

		[DoNotUseOutsideAssembly]
		internal static bool TryGetClearedLabels(LegendViewContext viewContext, out List<RenderedLabel> labels)
		{
            // Only view contexts that collect RenderedLabel details supply labels. For any other
            // context the caller gets null and false.
            if (!(viewContext is LegendViewContext<RenderedLabel> detailCollectingViewContext))
			{
				labels = null;
				return false;
			}

			labels = detailCollectingViewContext.Details;
			// The list is cleared in place and it is the context's own list, so any earlier labels
			// are lost and new ones are written back into the context.
			labels.Clear();
			return true;
		}

		/// <summary>
		/// Returns the approximate height for the rendered font to the nearest unit point.
		/// </summary>
		/// <param name="graphics"></param>
		/// <returns></returns>
		[Protected]
		internal int GetFontHeight(SfGraphics graphics)
		{
			// The height of a single "A" is measured and rounded up. For example, 13.2 becomes 14.
			return Size.Ceiling(graphics.MeasureString("A", this.GetFontInternal())).Height;
		}

		[Protected]
		internal virtual bool GetHasContentCore()
		{
			return true;
		}

		[Protected]
		internal virtual Trigger GetHasContentTriggerCore()
		{
			return Trigger.NeverTrigger;
		}

		[Protected]
		internal virtual LegendViewContext OnCreateLegendViewContext(MarkerSizeState markerSizeState)
		{
			return new LegendViewContext(markerSizeState);
		}

		[Protected]
		internal virtual object OnPick(LegendViewContext viewContext, Point point)
		{
			return viewContext.Pick(point);
		}

		[Protected]
		internal virtual bool IsNewSection
		{
			get
			{
				return false;
			}
		}

		internal SfFont GetFontInternal()
		{
			return this.Legend.FontInternal;
		}

		[Protected]
		internal virtual Trigger GetAppearanceTrigger()
		{
			return null;
		}

		private Legend Legend
		{
			get
			{
				// This assumes the item sits under a Visualization; it throws if there is no such
				// ancestor.
				return Context.GetAncestor<Visualization>().Legend;
			}
		}


		/// <summary>
		/// Renders an axis using a specified font, brush, caption and starting y-coordinate i pixels.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static int RenderAxis(Axis axis, DataTable dataTable, String caption, SfGraphics graphics, SfFont font, SfBrush textBrush, Rectangle bounds, int yOffset)
		{
			SizeF axisCaptionSize;
			string text;
			SizeF textSize;
			// A null or empty caption skips the caption line, so only the axis expression line is
			// drawn and added to the offset.
			if (!String.IsNullOrEmpty(caption))
			{
				axisCaptionSize = graphics.MeasureString(caption, font);
				graphics.DrawString(caption, font, textBrush, new RectangleF(bounds.Left, yOffset, bounds.Width, axisCaptionSize.Height));
				// The height is rounded to the nearest pixel by adding 0.5 before truncating. For
				// example, 13.4 becomes 13 and 13.6 becomes 14.
				yOffset += ((int)(axisCaptionSize.Height + 0.5f));
			}

			text = axis.PlotExpression.GetDisplayString(dataTable);
			textSize = graphics.MeasureString(text, font);
			graphics.DrawString(text, font, textBrush, new RectangleF(bounds.Left, yOffset, bounds.Width, textSize.Height));
			yOffset += ((int)(textSize.Height + 0.5f));

			return yOffset;
		}

		/// <summary>
		/// Returns the height of the rendered Title.
		/// </summary>
		/// <param name="graphics"></param>
		/// <returns></returns>
		internal int GetTitleHeight(SfGraphics graphics)
		{
			int height = 0;
			height += ((int)(graphics.MeasureString(this.Title, this.GetFontInternal()).Height + 0.5f));
			return height;
		}

		/// <summary>
		/// Returns the height of axis expression, slider and caption in an RenderPurpose.Export environment, if possible.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal int GetAxisHeight(IDataAxis axis, SfGraphics graphics)
		{
			int height = 0;

			Visualization visualization = axis.GetAncestor<Visualization>();
			IDictionary<string, string> options = null;
			if (visualization != null)
			{
				options = visualization.GetAxisNameMap();
			}
			// Axis name options are passed only when the axis has a Visualization ancestor;
			// otherwise null is passed.
			var parsedDisplayString = axis.PlotExpressionParsed.GetTruncatedDisplayString(Context.GetService<VisualizationData>().DataTableReference, 0, false, options);
			SizeF textSize = graphics.MeasureString(parsedDisplayString, GetFontInternal());

			// A zero-height measurement leaves the height at 0. Otherwise the height is rounded
			// up, so 13.2 becomes 14.
			if (textSize.Height > 0.0f)
			{
				height = (int)Math.Ceiling(textSize.Height);
			}

			var axisItem = axis as Axis;
			if (axisItem != null)
			{
				bool hasSlider = false;
				// Sliders are only looked for on non-empty scale axes with at most three axis
				// expressions. Any other axis never gets the slider space.
				if (!axisItem.PlotExpression.IsEmpty && axisItem is ScaleAxis && axisItem.PlotExpression.AxisExpressions.Count <= 3)
				{
					for (int i = 0; i < axisItem.PlotExpression.AxisExpressions.Count; i++)
					{
						LegendAxisItem.AxisItemType axisType = LegendAxisItem.DetermineAxisItemType(axisItem, i);
						if (axisType.Equals(LegendAxisItem.AxisItemType.BinSlider) || axisType.Equals(LegendAxisItem.AxisItemType.HierarchySlider) || axisType.Equals(LegendAxisItem.AxisItemType.TimeSlider))
						{
							hasSlider = true;
						}
					}
				}

				// A fixed 12 units of space is added once if any expression uses a bin, hierarchy
				// or time slider.
				if (hasSlider)
				{
					height += 12;
				}
			}

			return height;
		}

		/// <summary>
		/// Renders the Title.
		/// </summary>
		/// <param name="graphics"></param>
		/// <param name="bounds"></param>
		/// <param name="font"></param>
		/// <param name="textBrush"></param>
		/// <param name="yOffset"></param>
		/// <returns>The y-position of the next item to render.</returns>
		internal int RenderTitle(SfGraphics graphics, Rectangle bounds, SfFont font, SfBrush textBrush, int yOffset)
		{
			string title = Title.StripAccessKeys();
			SizeF titleSize = graphics.MeasureString(title, font);
			// The title is drawn one pixel in from the left edge, and the width is reduced by the
			// same amount.
			graphics.DrawString(title, font, textBrush, new RectangleF(bounds.Left + 1, yOffset, bounds.Width - 1, titleSize.Height));
			yOffset += ((int)(titleSize.Height + 0.5f));
			return yOffset;
		}
	}
}
