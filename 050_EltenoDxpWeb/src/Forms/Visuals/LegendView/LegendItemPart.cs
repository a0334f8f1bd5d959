/*
 * Turns model legend items into JSON bundles for the web client. The static Create factory picks a
 * concrete part by the item's runtime type and then injects the author-mode check. Populate writes
 * the common fields and dispatches to a PopulateCore overload, depending on whether a view context
 * was given. The generic subclass adds typed item access and helpers that build axis tray settings
 * through the injected GetAxisTrayWebView lookup.
 */
namespace Elteno.Dxp.Web.Forms.Visuals.LegendView
{
	using System;
	using System.Drawing;
	using System.Linq;

	using Elteno.Dxp.Application;
	using Elteno.Dxp.Application.Layout;
	using Elteno.Dxp.Application.Mods;
	using Elteno.Dxp.Application.Visuals;
	using static Elteno.Dxp.Application.Visuals.Axis;
	using Elteno.Dxp.Application.Visuals.Components;
	using Elteno.Dxp.Application.Visuals.Maps;
	using Elteno.Dxp.Application.Visuals.Styles;
	using Elteno.Dxp.Application.WebView;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.Preferences;
	using Elteno.Dxp.Framework.Styles;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Json;
	using Elteno.Dxp.Web.Mods;

	[DoNotUseOutsideAssembly]
	abstract class LegendItemPart
	{
		private readonly SequenceContainerBox box;
		private readonly LegendItem item;
		private readonly bool renderImage;
		private readonly bool showTitle;

		protected LegendItemPart(LegendItem item, bool renderImage, Orientation legendOrientation, bool showTitle, SequenceContainerBox box)
		{
			this.box = box;
			this.renderImage = renderImage;
			this.LegendOrientation = legendOrientation;
			this.item = item;
			this.showTitle = showTitle;
		}

		public SequenceContainerBox Box
		{
			get { return this.box; }
		}

		/// <summary>
		/// The lookup must be set before any axis tray helper runs; invoking it while null throws.
		/// </summary>
		public Func<Guid, AxisTrayWebView> GetAxisTrayWebView { protected get; set; }

		public virtual bool HasContent
		{
			get { return this.item.HasContent; }
		}

		/// <summary>
		/// Required whenever renderImage is true, because Populate calls it directly to build the
		/// image URL.
		/// </summary>
		public UrlGenerator ImageUrlGenerator { get; set; }

		public LegendItem Item
		{
			get { return this.item; }
		}

		public Orientation LegendOrientation { get; }

		public bool RenderImage
		{
			get { return this.renderImage; }
		}

		/// <summary>
		/// Set by Create only after construction, so constructors must not call it.
		/// </summary>
		protected Func<bool> IsInAuthorMode { get; set; }

		public static LegendItemPart Create(SequenceContainerBox box, LegendItem item, Orientation legendOrientation, Func<bool> isInAuthorMode)
		{
			// Most axis-like item types share LegendAxisItemPart, and every part is built with
			// image rendering off. Order matters where item types derive from one another, since
			// the first matching case wins.
			LegendItemPart Create()
			{
				switch (item)
				{
					case LegendColorItem item1:
						return new LegendAxisItemPart(item1, box, legendOrientation, false);
					case LegendCombinationChartSeriesItem item2:
						return new LegendAxisItemPart(item2, box, legendOrientation, false);
					case LegendGroupByItem item3:
						return new LegendAxisItemPart(item3, box, legendOrientation, false);
					case LegendMarkerShapeItem item4:
						return new LegendAxisItemPart(item4, box, legendOrientation, false);
					case LegendSectorSizeItem item5:
						return new LegendAxisItemPart(item5, box, legendOrientation, false);
					case LegendShape3DItem item6:
						return new LegendAxisItemPart(item6, box, legendOrientation, false);
					case LegendSizeItem item7:
						return new LegendAxisItemPart(item7, box, legendOrientation, false);
					case LegendMarkerRotationItem item8:
						return new LegendAxisItemPart(item8, box, legendOrientation, false);
					case LegendTreemapHierarchyItem item9:
						return new LegendAxisItemPart(item9, box, legendOrientation, false);
					case LegendTreemapSizeItem item10:
						return new LegendAxisItemPart(item10, box, legendOrientation, false);
					case LegendLineConnectionItem item11:
						return new LegendLineConnectionItemPart(item11, box, legendOrientation);
					case LegendDataTableItem item12:
						return new LegendDataTableItemPart(item12, box, legendOrientation);
					case LegendBoxPlotReferencePointsItem item13:
						return new LegendBoxPlotReferencePointsItemPart(item13, box, legendOrientation, false, true);
					case LegendFilteringsItem item14:
						return new LegendFilteringsItemPart(item14, box, legendOrientation);
					case LegendFilterRuleItem item15:
						return new LegendFilterRuleItemPart(item15, box, legendOrientation, false, true);
					case LegendFittingModelCollectionItem item16:
						return new LegendFittingModelCollectionItemPart(item16, box, legendOrientation, false, true);
					case LegendMarkingItem item17:
						return new LegendMarkingItemPart(item17, box, legendOrientation);
					case LegendTextItem item18:
						return new LegendTextItemPart(item18, box, legendOrientation);
					case ModLegendAxisItem item19:
						return new LegendAxisItemPart(item19, box, legendOrientation, false);
					case LegendWmsStyleItem item20:
						return new LegendWmsStyleItemPart(item20, box, legendOrientation, false);
					case LegendTrellisItem item21:
						return new LegendTrellisItemPart(item21, box, legendOrientation);
					default:
						{
							// Any legend item type without a case here fails loudly instead of
							// being dropped from the legend.
							throw ExceptionHelper.InvalidOperation("Unrecognized legend item.");
						}
				}
			}
			var part = Create();
			part.IsInAuthorMode = isInAuthorMode;
			return part;
		}

		public void Populate(JsonBundle bundle, long token, Func<CategoryKey, long> categoryKeyMapper, LegendViewContext viewContext = null)
		{
			bundle["Id"] = this.item.DocumentNodeId.ToString();

			if (FeatureToggles.IsInternalBuild)
			{
				// The client type tag is added only in internal builds.
				bundle["DesktopClientTypeTag"] = this.item.GetType().Name;
			}

			// The title needs the part's own flag, the item's flag and a vertical legend;
			// horizontal legends never get it.
			if (this.showTitle && this.Item.ShowTitle && this.LegendOrientation == Orientation.Vertical)
			{
				bundle["Title"] = this.item.Title;
			}

			if (this.renderImage)
			{
				// The URL key joins node id and token with a comma, for example id 7 and token 42
				// give "7,42".
				bundle["Image"] = this.ImageUrlGenerator(this.item.DocumentNodeId + "," + token);
			}

			bundle["canBeHorizontal"] = this.item.CanBeHorizontal;
			bundle["showSubItemsInHorizontalLegend"] = this.item.ShowSubItemsInHorizontalLegend;

			// The overload that gets a view context decides which subclass work runs; the base
			// overloads both fall back to the one-argument PopulateCore.
			if (viewContext == null)
			{
				this.PopulateCore(bundle, categoryKeyMapper);
			}
			else
			{
				this.PopulateCore(bundle, categoryKeyMapper, viewContext);
			}
		}

		protected void PopulateClientRenderedItem(JsonBundle bundle, Func<CategoryKey, long> categoryKeyMapper, Action<DocumentNode, SequenceContainerBox> createAxisTray, LegendViewContext viewContext = null)
		{
			// Items that are not client rendered get none of the sub-item fields; the method
			// simply returns.
			if (!(this.Item is IClientRenderedLegendItem legendItem))
			{
				return;
			}

			var modelLegend = this.Item.Context.GetAncestor<Visualization>().Legend;
			// The nearest legend box supplies the padding, border and margin used in the width
			// calculation below.
			IBoxStyle modelLegendItemsBoxStyle = this.Box.GetAncestor(ContainmentModel.Legend);

			var subItemSection = new VerticalSequenceContainerBox(ContainmentModel.SubItemSection, this.Box);
			this.Box.AddChild(subItemSection);

			var isVerticalLegend = this.LegendOrientation != Orientation.Horizontal;
			// Horizontal flow is wanted when the item's flag agrees with a horizontal legend, or
			// disagrees with a vertical one. For example, a vertical legend with
			// ShowSubItemsInHorizontalLegend false gives true.
			var hasSubItemsThatShouldFlowHorizontal = this.LegendOrientation == Orientation.Horizontal && this.Item.ShowSubItemsInHorizontalLegend || this.LegendOrientation == Orientation.Vertical && !this.Item.ShowSubItemsInHorizontalLegend;
			foreach (var subItemGroup in legendItem.GetSubItemGroups(subItemSection, categoryKeyMapper, hasSubItemsThatShouldFlowHorizontal, isVerticalLegend, createAxisTray, viewContext))
			{
				subItemSection.AddChild(subItemGroup);
			}

			// Available width is the legend width minus both boxes' padding, border and margin
			// widths, clamped at zero. A legend of 200 with 20 and 10 of chrome gives 170, and a
			// legend of 25 gives 0.
			var widthSubItemMustUseAtMost = Math.Max(0, modelLegend.Width - modelLegendItemsBoxStyle.GetPaddingBorderMargin().Width - this.Box.GetPaddingBorderMargin().Width);
			subItemSection.PerformLayout(widthSubItemMustUseAtMost, 500);

			bundle["legendId"] = modelLegend.DocumentNodeId.ToString();
			bundle["subItemSection"] = subItemSection.ToBundle(false);
		}

		protected virtual void PopulateCore(JsonBundle bundle)
		{
		}

		protected virtual void PopulateCore(JsonBundle bundle, Func<CategoryKey, long> categoryKeyMapper)
		{
			this.PopulateCore(bundle);
		}

		protected virtual void PopulateCore(JsonBundle bundle, Func<CategoryKey, long> categoryKeyMapper, LegendViewContext viewContext)
		{
			this.PopulateCore(bundle);
		}
	}

	[DoNotUseOutsideAssembly]
	class LegendItemPart<T> : LegendItemPart where T : LegendItem
	{
		public LegendItemPart(T item, SequenceContainerBox box, Orientation legendOrientation, bool renderImage, bool showTitle = true)
			: base(item, renderImage, legendOrientation, showTitle, box)
		{
		}

		/// <summary>
		/// Hides the base property with a typed view; the cast always succeeds because the
		/// constructor only accepts a T.
		/// </summary>
		protected T Item
		{
			get { return (T)base.Item; }
		}

		protected void CreateAxisTrayForSubItemGroup(DocumentNode model, SequenceContainerBox parent)
		{
			// Used as the sub-item tray callback. A missing web view skips the tray silently, and
			// the settings are stored on the tray box's Tag.
			var webView = this.GetAxisTrayWebView(model.DocumentNodeId);
			if (webView == null)
			{
				return;
			}

			CreateAxisTraySettings(model, webView, parent, true);
		}

		protected JsonBundle CreateAxisTraySettings(DocumentNode model)
		{
			// Unlike the callback above, a missing web view here is an error, because the caller
			// needs the settings returned.
			var webView = this.GetAxisTrayWebView(model.DocumentNodeId);
			if (webView == null)
			{
				throw ExceptionHelper.InvalidOperation("Could not find a registered web view for the '{0}' axis.", model.GetType().FullName);
			}

			return CreateAxisTraySettings(model, webView, this.Box, false);
		}

		static JsonBundle CreateAxisTraySettings(DocumentNode model, AxisTrayWebView axisTrayWebView, SequenceContainerBox parent, bool addSettingsToBox)
		{
			var adapter = AxisTrayWebView.CreateExpressionAdapter(model, null);

			var settings = new JsonBundle
			{
				{ "viewId", axisTrayWebView.Id },
			};
			// CreateSettings creates the tray box, which must be added to parent before it is
			// measured and serialized.
			settings["settings"] = AxisTrayWebView.CreateSettings(parent, out Box box, adapter, axisTrayWebView.IsInAuthorMode, null);
			parent.AddChild(box);

			settings["Box"] = box.ToBundle(true);
			settings["PaddingBorderMargin"] = box.GetPaddingBorderMargin().ToBundle();
			// Measured against an empty size, so the height is the box's unconstrained preferred
			// outer height.
			var axisTraySize = box.GetPreferredOuterSize(Size.Empty);
			settings["AxisTrayHeight"] = axisTraySize.Height;

			if (addSettingsToBox)
			{
				box.Tag = settings;
			}

			return settings;
		}

		/// <summary>
		/// Empty so that typed parts without client-side content write only the common fields;
		/// subclasses override it when needed.
		/// </summary>
		protected override void PopulateCore(JsonBundle bundle)
		{
		}
	}
}
