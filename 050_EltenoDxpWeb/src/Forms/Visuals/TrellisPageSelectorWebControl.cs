/*
 * Renders a vertical page selector beside a trellis and keeps it in step with the trellis's page
 * count and active page. The constructor tracks the page count through an async property and the
 * active page index through an event trigger. A count change rebuilds the HTML, while an index
 * change only queues a script that moves the client-side cursor. GetContent builds either a
 * desktop scroll div whose inner box is one client height tall per page, or a touch layout of
 * up/down buttons, a center rail and a thumb. The initialization scripts hand the mapped element
 * ids to the matching client-side selector, and the client reports a chosen page back through the
 * "PageChange" callback.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Text;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Threading;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Math = System.Math;

// ReSharper disable once CheckNamespace
namespace Elteno.Dxp.Web.Forms.Visuals
{
	/// <summary>
	/// A web control that presents some 'rails' where it's possible to step along the pages of a
	/// trellis by grabbing a 'cursor' and moving to a position.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class TrellisPageSelectorWebControl : WebControlBase
	{
		/// <summary>
		/// Maps logical names such as "scrollThumb" to HTML ids; names set on elements in
		/// GetScrollContent are looked up again in GetContentInitializationScripts, so both places
		/// must use the same strings.
		/// </summary>
		private readonly HtmlTagControlIdMapper idMapper = new HtmlTagControlIdMapper();

		/// <summary>
		/// Height of each touch arrow button; the literal 40 used for the rail and thumb sizing
		/// equals two of these.
		/// </summary>
		private const int MobileTouchButtonHeight = 20;
		/// <summary>
		/// Width requested in touch mode; GetPreferredInnerSize asks for 19 pixels otherwise.
		/// </summary>
		private const int MobileTouchWidth = 29;
		/// <summary>
		/// Width of the desktop scrollable inner box and of the touch thumb.
		/// </summary>
		private const int ScrollbarWidth = 18;
		private readonly Trellis trellis;
		/// <summary>
		/// Size of the desktop scrollable inner box, set in GetContent before GetScrollContent
		/// reads it.
		/// </summary>
		private Rectangle scrollBounds;
		/// <summary>
		/// Page count read asynchronously from the trellis; Visible and NumberOfPages both read its
		/// current Value, and it is disposed with the control.
		/// </summary>
		private readonly AsyncProperty<int> pageCount;
		/// <summary>
		/// Visibility as of the last FixLayoutCache call, compared with Visible to detect a show or
		/// hide.
		/// </summary>
		private bool visibleInLayout;

		public TrellisPageSelectorWebControl(Trellis trellis)
		{
			this.trellis = trellis;
			// Page count changes are routed through the async property below rather than a direct
			// handler.
			Trigger propertyTrigger = Trigger.CreatePropertyTrigger(this.trellis, Elteno.Dxp.Application.Visuals.Trellis.PropertyNames.PageCount);
			// ActivePageChanged runs each time the trellis's ActivePageIndex property changes.
			EventManager.AddEventHandler(ActivePageChanged, Trigger.CreatePropertyTrigger(this.trellis, Elteno.Dxp.Application.Visuals.Trellis.PropertyNames.ActivePageIndex));

			// PageCountChanged runs when the async value updates.
			pageCount = AsyncProperty<int>.Create(trellis, propertyTrigger, tr => tr.PageCount, PageCountChanged);
		}

		/// <summary>
		/// Blanking the parent's bounds when this selector's visibility has changed makes its
		/// cached layout size unequal, so the next layout pass runs again and shows or hides this
		/// selector. A page step leaves the visibility, and so the parent, as it is.
		/// </summary>
		private void FixLayoutCache()
		{
			// The Trellis Page Selector does not get updated when lastLayoutSize is still valid
			// (by equality) in StackWebControl. Forcefully invalidate the parent to tell it to
			// redo layout next time.
			if (Parent != null && Visible != visibleInLayout)
				Parent.Bounds = Rectangle.Empty;
			// Recorded after the check so the parent is blanked once per visibility change, not on
			// every later event.
			visibleInLayout = Visible;
		}

		/// <summary>
		/// A new count can change both visibility and the scroll height, so the whole content is
		/// rebuilt.
		/// </summary>
		private void PageCountChanged()
		{
			FixLayoutCache();
			InvalidateContent();
		}

		/// <summary>
		/// Only the cursor position changes here, so a client script is queued instead of
		/// re-rendering the HTML.
		/// </summary>
		private void ActivePageChanged()
		{
			FixLayoutCache();
			EnqueueScript("ActivePageChanged", SetCurrentPage);
		}

		/// <summary>
		/// Shown only with two or more pages; with one page the selector is hidden.
		/// </summary>
		public override bool Visible
		{
			get
			{
				return pageCount.Value > 1;
			}
		}

		/// <summary>
		/// Reads ActivePageIndexRuntime but writes ActivePageIndex.
		/// </summary>
		private int CurrentPageIndex
		{
			get
			{
				return trellis.ActivePageIndexRuntime;
			}
			set
			{
				// Negative values are rejected through Robustness; values at or beyond the page
				// count are silently dropped, e.g. with 5 pages a value of 5 leaves the active
				// page unchanged.
				Robustness.ValidateArgumentNotNegative("value", value);
				if (value < NumberOfPages)
					trellis.ActivePageIndex = value;
			}
		}

		private int NumberOfPages
		{
			get
			{
				return pageCount.Value;
			}
		}

		private Rectangle ScrollBounds
		{
			set
			{
				// GetContent assigns this on every build; the equality check means a rebuild at an
				// unchanged size does not request yet another rebuild.
				if (scrollBounds == value) return;
				scrollBounds = value;
				InvalidateContent();
			}
		}

		internal override Size GetPreferredInnerSize(Size proposedInnerSize)
		{
			int extraWidth = IsMobileTouch ? MobileTouchWidth : 19;
			return new Size(extraWidth, proposedInnerSize.Height);
		}

		protected override bool ApplyActionCore(string callbackIdentifier, string arguments)
		{
			// Ordinal match; any other identifier falls through to the base class.
			if ("PageChange".Equals(callbackIdentifier, StringComparison.Ordinal))
			{
				PageChange(arguments);
				return true;
			}

			return base.ApplyActionCore(callbackIdentifier, arguments);
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing)
			{
				// Stops the async page count from calling back into this control after disposal.
				pageCount.Dispose();
			}
		}

		protected override HtmlControls.HtmlDiv GetContent()
		{
			HtmlControls.HtmlDiv contentArea = base.GetContent();
			// One client height per page, e.g. height 300 with 4 pages gives an 18×1200 box, so
			// the native scrollbar travels four page lengths.
			ScrollBounds = new Rectangle(0, 0, ScrollbarWidth, ClientSize.Height * NumberOfPages);

			contentArea.Controls.Add(GetScrollContent());

			return contentArea;
		}

		protected override void GetContentInitializationScripts(StringBuilder sb)
		{
			base.GetContentInitializationScripts(sb);

			if (IsMobileTouch)
			{
				// The wrapper keeps the pageSelector variable local to this script.
				sb.Append("(function() {");
				// Rail height divided by page count, with a 20 pixel minimum, e.g. height 200 with
				// 4 pages gives (200-40)/4 = 40, while 20 pages gives 8, raised to 20.
				int thumbHeight = Math.Max((ClientSize.Height - 40) / NumberOfPages, MobileTouchButtonHeight);

				// create touch page selector
				sb.AppendFormat(CultureInfo.InvariantCulture,
					"var pageSelector = new TouchPageSelector('{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}');",
					Id,
					idMapper.GetIdentifier("buttonUp"),
					idMapper.GetIdentifier("buttonDown"),
					idMapper.GetIdentifier("centerArea"),
					idMapper.GetIdentifier("scrollThumb"),
					thumbHeight,
					NumberOfPages);
				sb.Append("})();");
			}
			else
			{
				// The desktop selector gets the control id, the scroll div id and the page count.
				sb.AppendFormat(CultureInfo.InvariantCulture, "Elteno.Visuals.Trellis.PageSelector.initialize('{0}','{1}',{2});", Id, idMapper.GetIdentifier("scrollBarDiv"), NumberOfPages);
			}
			// Both branches finish by placing the cursor at the current page.
			SetCurrentPage(sb);
		}

		protected override void OnResize(Rectangle availableArea)
		{
			base.OnResize(availableArea);
			InvalidateContent();
		}

		private void SetCurrentPage(StringBuilder sb)
		{
			// The client selector is fetched from jQuery data stored under 'pageSelector' on the
			// control's element and given the zero-based runtime index.
			sb.AppendFormat(CultureInfo.InvariantCulture, "$('#{0}').data('pageSelector').setCurrentPage({1});", Id, CurrentPageIndex);
		}

		private HtmlControls.HtmlDiv GetScrollContent()
		{
			// we need to use the height from the ClientSize otherwise we end up with smaller heights than
			// we should, this creates a scrollbar that we don't want.
			Size csize = ClientSize;

			int csizeHeight = csize.Height;
			HtmlControls.HtmlDiv scrollContent = new HtmlControls.HtmlDiv();
			// The div is mapped in both modes, though only the desktop script looks it up.
			idMapper.SetIdentifier(scrollContent, "scrollBarDiv");

			if (!IsMobileTouch)
			{
				scrollContent.Style[HtmlControls.HtmlTextWriterStyle.OverflowX] = "hidden";
				scrollContent.Style[HtmlControls.HtmlTextWriterStyle.OverflowY] = "scroll";
				scrollContent.Style[HtmlControls.HtmlTextWriterStyle.Position] = "absolute";
				scrollContent.Style[HtmlControls.HtmlTextWriterStyle.Top] = "0px";
				scrollContent.Style[HtmlControls.HtmlTextWriterStyle.Width] = Localization.FormatInvariant("{0}px", csize.Width);
				scrollContent.Style[HtmlControls.HtmlTextWriterStyle.Height] = Localization.FormatInvariant("{0}px", csizeHeight);

				// This 'box' will be the scrollable area corresponding to the total number of pages.
				HtmlControls.HtmlDiv totalAreaDiv = new HtmlControls.HtmlDiv();
				// This id is fixed and does not go through idMapper.
				totalAreaDiv.Id = "totalAreaDiv";
				scrollContent.Controls.Add(totalAreaDiv);
				// Uses the size GetContent stored just before this call; the box's height is what
				// makes the outer div scroll.
				int totalAreaDivWidth = scrollBounds.Width;
				int totalAreaDivHeight = scrollBounds.Height;
				totalAreaDiv.Style[HtmlControls.HtmlTextWriterStyle.Position] = "absolute";
				totalAreaDiv.Style[HtmlControls.HtmlTextWriterStyle.Width] = Localization.FormatInvariant("{0}px", totalAreaDivWidth);
				totalAreaDiv.Style[HtmlControls.HtmlTextWriterStyle.Height] = Localization.FormatInvariant("{0}px", totalAreaDivHeight);
			}
			else
			{
				// mobile touch scroll content
				HtmlControls.HtmlDiv scrollBtnUp = new HtmlControls.HtmlDiv();
				HtmlControls.HtmlDiv scrollBtnDown = new HtmlControls.HtmlDiv();
				HtmlControls.HtmlDiv scrollCenterArea = new HtmlControls.HtmlDiv();
				HtmlControls.HtmlDiv scrollDivider = new HtmlControls.HtmlDiv();
				HtmlControls.HtmlDiv scrollThumb = new HtmlControls.HtmlDiv();

				// create scroll button up
				idMapper.SetIdentifier(scrollBtnUp, "buttonUp");
				scrollBtnUp.Style[HtmlControls.HtmlTextWriterStyle.Position] = "absolute";
				scrollBtnUp.Style[HtmlControls.HtmlTextWriterStyle.Top] = "0px";
				scrollBtnUp.Style[HtmlControls.HtmlTextWriterStyle.Width] = Localization.FormatInvariant("{0}px", csize.Width);
				scrollBtnUp.Style[HtmlControls.HtmlTextWriterStyle.Height] = Localization.FormatInvariant("{0}px", MobileTouchButtonHeight);

				// create img for icon in scroll up
				HtmlControls.HtmlImage upIcon = new HtmlControls.HtmlImage { ImageUrl = "Images/Visualizations/trellisScrollArrowUp.png" };
				upIcon.Style[HtmlControls.HtmlTextWriterStyle.Position] = "absolute";
				upIcon.Style[HtmlControls.HtmlTextWriterStyle.Top] = Localization.FormatInvariant("{0}px", 7);
				upIcon.Style[HtmlControls.HtmlTextWriterStyle.Left] = Localization.FormatInvariant("{0}px", 10);
				scrollBtnUp.Controls.Add(upIcon);

				// create scroll button down
				idMapper.SetIdentifier(scrollBtnDown, "buttonDown");
				scrollBtnDown.Style[HtmlControls.HtmlTextWriterStyle.Position] = "absolute";
				// Placed flush with the bottom, e.g. height 200 puts it at 180.
				scrollBtnDown.Style[HtmlControls.HtmlTextWriterStyle.Top] = Localization.FormatInvariant("{0}px", csizeHeight - MobileTouchButtonHeight);
				scrollBtnDown.Style[HtmlControls.HtmlTextWriterStyle.Width] = Localization.FormatInvariant("{0}px", csize.Width);
				scrollBtnDown.Style[HtmlControls.HtmlTextWriterStyle.Height] = Localization.FormatInvariant("{0}px", MobileTouchButtonHeight);

				// create img for icon in scroll down
				HtmlControls.HtmlImage downIcon = new HtmlControls.HtmlImage { ImageUrl = "Images/Visualizations/trellisScrollArrowDown.png" };
				downIcon.Style[HtmlControls.HtmlTextWriterStyle.Position] = "absolute";
				downIcon.Style[HtmlControls.HtmlTextWriterStyle.Top] = Localization.FormatInvariant("{0}px", 7);
				downIcon.Style[HtmlControls.HtmlTextWriterStyle.Left] = Localization.FormatInvariant("{0}px", 10);
				scrollBtnDown.Controls.Add(downIcon);

				// create center area where the rails ar
				idMapper.SetIdentifier(scrollCenterArea, "centerArea");
				scrollCenterArea.Style[HtmlControls.HtmlTextWriterStyle.Position] = "absolute";
				// The rail starts directly below the up button.
				scrollCenterArea.Style[HtmlControls.HtmlTextWriterStyle.Top] = Localization.FormatInvariant("{0}px", MobileTouchButtonHeight);
				scrollCenterArea.Style[HtmlControls.HtmlTextWriterStyle.Width] = Localization.FormatInvariant("{0}px", csize.Width);
				scrollCenterArea.Style[HtmlControls.HtmlTextWriterStyle.Height] = Localization.FormatInvariant("{0}px", csizeHeight - 40); // 40 = combined height of the up an down btn

				// create slider thumb
				idMapper.SetIdentifier(scrollThumb, "scrollThumb");
				scrollThumb.Style[HtmlControls.HtmlTextWriterStyle.BackgroundImage] = "url(Images/Visualizations/trellisScrollThumbBackground.png)";
				scrollThumb.Style[HtmlControls.HtmlTextWriterStyle.Position] = "absolute";
				scrollThumb.Style[HtmlControls.HtmlTextWriterStyle.Top] = "0px";
				scrollThumb.Style[HtmlControls.HtmlTextWriterStyle.Left] = Localization.FormatInvariant("{0}px", 6);
				scrollThumb.Style[HtmlControls.HtmlTextWriterStyle.Width] = Localization.FormatInvariant("{0}px", ScrollbarWidth);
				scrollThumb.Style[HtmlControls.HtmlTextWriterStyle.BorderStyle] = "solid";
				scrollThumb.Style[HtmlControls.HtmlTextWriterStyle.BorderColor] = "#cccccc";
				scrollThumb.Style[HtmlControls.HtmlTextWriterStyle.BorderWidth] = "1px";

				// UI clearification divider
				scrollDivider.BackColor = Color.FromArgb(204, 204, 204);
				scrollDivider.Style[HtmlControls.HtmlTextWriterStyle.Position] = "absolute";
				scrollDivider.Style[HtmlControls.HtmlTextWriterStyle.Top] = "0px";
				// A 1 pixel line along the right edge, full height.
				scrollDivider.Style[HtmlControls.HtmlTextWriterStyle.Left] = Localization.FormatInvariant("{0}px", csize.Width - 1);
				scrollDivider.Style[HtmlControls.HtmlTextWriterStyle.Width] = Localization.FormatInvariant("{0}px", 1);
				scrollDivider.Style[HtmlControls.HtmlTextWriterStyle.Height] = Localization.FormatInvariant("{0}px", csizeHeight);

				scrollContent.Controls.Add(scrollBtnUp);
				scrollContent.Controls.Add(scrollCenterArea);
				scrollContent.Controls.Add(scrollBtnDown);
				scrollContent.Controls.Add(scrollDivider);

				// The thumb sits inside the rail, so its top is measured from the rail, not from
				// the control.
				scrollCenterArea.Controls.Add(scrollThumb);
			}

			return scrollContent;
		}

		private void PageChange(string arguments)
		{
			int i;
			// Arguments that are not invariant-culture integers are ignored.
			if (!int.TryParse(arguments, NumberStyles.Integer, Localization.InvariantCulture, out i))
				return;
			// Goes through the setter's range checks before reaching the trellis.
			CurrentPageIndex = i;
		}
	}
}
