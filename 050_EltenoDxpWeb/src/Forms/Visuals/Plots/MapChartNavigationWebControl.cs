/*
 * Renders a narrow column of seven image buttons next to a map chart, and turns their mouse events
 * into zoom, pan and reset actions on that chart. GetContent builds the buttons and keeps them in
 * fields. SetUpButton wires each button's mousedown, mouseover and mouseout to server calls that
 * pass the button's name. ApplyActionCore routes each call by its identifier to the click, enter
 * or exit handler, and each handler switches on that same name. The hover handlers use the fields
 * that GetContent fills, so GetContent must run before any EnterImage or ExitImage callback, or
 * those fields are still null.
 */
using System;
using System.Drawing;
using Elteno.Dxp.Application.Visuals.MapComponents;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Web.HtmlControls;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;
using System.Web;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots {
	/// <summary>
	/// Implements the map chart navigation.
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute]
	internal class MapChartNavigationWebControl : WebControlBase {

		/// <summary>Initializes a new instance of the MapChartNavigationWebControl class.
		/// </summary>
		public MapChartNavigationWebControl(MapChart mapChart) {
			// Every click handler reads and changes this chart's zoom, so the control acts only on
			// the chart given here.
			this.mapChart = mapChart;
		}

		/// <summary>
		/// Creates the html for this control.
		/// </summary>
		/// <returns>The html div element that stores the contents of this control.</returns>
		protected override HtmlDiv GetContent() {
			var result = base.GetContent();
			var navControlDiv = new HtmlDiv();

			// Base top padding for each button: 16px on touch devices, 6px otherwise. That is 10px
			// more per button on touch, 70px more for seven buttons, which matches the div height
			// rising from 173px to 243px.
			var mobileNavExtra = IsMobileTouch ? 16 : 6;

			navControlDiv.Style[HtmlTextWriterStyle.Position] = "relative";
			navControlDiv.Style[HtmlTextWriterStyle.Width] = "18px";
			navControlDiv.Style[HtmlTextWriterStyle.Height] = IsMobileTouch ? "243px" : "173px";

			navControlDiv.Style[HtmlTextWriterStyle.BorderWidth] = "1px";
			navControlDiv.Style[HtmlTextWriterStyle.BorderColor] = "#CCCCCC";
			navControlDiv.Style[HtmlTextWriterStyle.BorderStyle] = "Solid";
			navControlDiv.Style[HtmlTextWriterStyle.BackgroundImage] = "url(Images/Navigation2DControl/navigationBackground.gif)";
			// A zero font size stops whitespace text between the inline images from adding gaps to
			// the fixed-height layout.
			navControlDiv.Style[HtmlTextWriterStyle.FontSize] = "0px";

			// Each button is kept in a field so that later hover callbacks can swap its image.
			// Each call to GetContent replaces these fields with new instances.
			zoomInButton = new HtmlImage();
			SetUpButton(zoomInButton, "ZoomIn", Localization.FormatInvariant("{0}px", mobileNavExtra));
			zoomInButton.Alt = HttpUtility.HtmlEncode(WebControlResources.NavigationZoomIn);

			zoomOutButton = new HtmlImage();
			SetUpButton(zoomOutButton, "ZoomOut", Localization.FormatInvariant("{0}px", mobileNavExtra));
			zoomOutButton.Alt = HttpUtility.HtmlEncode(WebControlResources.NavigationZoomOut);

			panRightButton = new HtmlImage();
			// Right, Up and Reset get 3px more than the base padding, for example 9px on desktop
			// or 19px on touch.
			SetUpButton(panRightButton, "Right", Localization.FormatInvariant("{0}px", mobileNavExtra + 3));
			panRightButton.Alt = HttpUtility.HtmlEncode(WebControlResources.NavigationPanRight);

			panLeftButton = new HtmlImage();
			SetUpButton(panLeftButton, "Left", Localization.FormatInvariant("{0}px", mobileNavExtra));
			panLeftButton.Alt = HttpUtility.HtmlEncode(WebControlResources.NavigationPanLeft);

			panUpButton = new HtmlImage();
			SetUpButton(panUpButton, "Up", Localization.FormatInvariant("{0}px", mobileNavExtra + 3));
			panUpButton.Alt = HttpUtility.HtmlEncode(WebControlResources.NavigationPanUp);

			panDownButton = new HtmlImage();
			SetUpButton(panDownButton, "Down", Localization.FormatInvariant("{0}px", mobileNavExtra));
			panDownButton.Alt = HttpUtility.HtmlEncode(WebControlResources.NavigationPanDown);

			resetButton = new HtmlImage();
			SetUpButton(resetButton, "Reset", Localization.FormatInvariant("{0}px", mobileNavExtra + 3));
			resetButton.Alt = HttpUtility.HtmlEncode(WebControlResources.NavigationReset);

			// The order in which buttons are added is the order in which they appear in the
			// column.
			navControlDiv.Controls.Add(zoomInButton);
			navControlDiv.Controls.Add(zoomOutButton);
			navControlDiv.Controls.Add(panRightButton);
			navControlDiv.Controls.Add(panLeftButton);
			navControlDiv.Controls.Add(panUpButton);
			navControlDiv.Controls.Add(panDownButton);
			navControlDiv.Controls.Add(resetButton);

			var bottomPadding = new HtmlDiv();
			bottomPadding.Style[HtmlTextWriterStyle.Height] = "6px";

			// The 6px spacer is added before the navigation div, so the column starts 6px below
			// the top of the content.
			result.Controls.Add(bottomPadding);
			result.Controls.Add(navControlDiv);
			return result;
		}

		/// <summary>
		/// Handles the action identified by the callback identifier.
		/// </summary>
		protected override bool ApplyActionCore(string callbackIdentifier, string arguments) {

			// Identifiers are matched by exact ordinal comparison. Any other identifier goes to
			// the base class, and its result is returned.
			if ("ClickImage".Equals(callbackIdentifier, StringComparison.Ordinal)) {
				ClickImageHandler(arguments);
				return true;
			} else if ("EnterImage".Equals(callbackIdentifier, StringComparison.Ordinal)) {
				EnterImageHandler(arguments);
				return true;
			} else if ("ExitImage".Equals(callbackIdentifier, StringComparison.Ordinal)) {
				ExitImageHandler(arguments);
				return true;
			} else {
				return base.ApplyActionCore(callbackIdentifier, arguments);
			}
		}

		/// <summary>
		/// The name becomes both the image file and the callback argument, so it must match the
		/// case labels in all three handlers. For example, "ZoomIn" gives ZoomIn.gif and the
		/// argument "ZoomIn".
		/// </summary>
		private void SetUpButton(HtmlImage button, string name, string paddingTop) {
			button.ImageUrl = "Images/Navigation2DControl/" + name + ".gif";
			button.Style[HtmlTextWriterStyle.PaddingTop] = paddingTop;
			button.Style[HtmlTextWriterStyle.PaddingLeft] = "1px";
			button.Style[HtmlTextWriterStyle.PaddingRight] = "1px";
			button.Attributes["onmousedown"] = GenerateScriptForServerCall("ClickImage", name);
			button.Attributes["onmouseover"] = GenerateScriptForServerCall("EnterImage", name);
			button.Attributes["onmouseout"] = GenerateScriptForServerCall("ExitImage", name);
		}

		private void ClickImageHandler(string arguments) {
			// An unknown argument falls through and does nothing. The zoom factors 1.25 and 0.8
			// are reciprocals, so zooming in and then out returns to the original scale (1.25 ×
			// 0.8 = 1).
			switch (arguments) {
				case "ZoomIn":
					MapZoomUtilities.Zoom(mapChart, 1.25, true);
					break;
				case "ZoomOut":
					MapZoomUtilities.Zoom(mapChart, 0.8, true);
					break;
				case "Left":
					// Pans pass a quarter of the current zoom width, negated for Left and Down.
					// With an XZoom width of 40, Left passes -10 and Right passes 10.
					MapZoomUtilities.SetXZoomCenter(mapChart, -mapChart.XZoom.Width * 0.25, true);
					break;
				case "Right":
					MapZoomUtilities.SetXZoomCenter(mapChart, mapChart.XZoom.Width * 0.25, true);
					break;
				case "Up":
					MapZoomUtilities.SetYZoomCenter(mapChart, mapChart.YZoom.Width * 0.25, true);
					break;
				case "Down":
					MapZoomUtilities.SetYZoomCenter(mapChart, -mapChart.YZoom.Width * 0.25, true);
					break;
				case "Reset":
					// Reset goes through MapZoomUtilities and needs no button-specific value.
					MapZoomUtilities.ResetZoom(mapChart);
					break;
			}
		}

		private void EnterImageHandler(string arguments) {
			switch (arguments) {
				case "ZoomIn":
					// The hover image name is built from the argument, so "ZoomIn" becomes
					// ZoomIn_hover.gif. Only the matching button's field changes.
					zoomInButton.ImageUrl = "Images/Navigation2DControl/" + arguments + "_hover.gif";
					break;
				case "ZoomOut":
					zoomOutButton.ImageUrl = "Images/Navigation2DControl/" + arguments + "_hover.gif";
					break;
				case "Left":
					panLeftButton.ImageUrl = "Images/Navigation2DControl/" + arguments + "_hover.gif";
					break;
				case "Right":
					panRightButton.ImageUrl = "Images/Navigation2DControl/" + arguments + "_hover.gif";
					break;
				case "Up":
					panUpButton.ImageUrl = "Images/Navigation2DControl/" + arguments + "_hover.gif";
					break;
				case "Down":
					panDownButton.ImageUrl = "Images/Navigation2DControl/" + arguments + "_hover.gif";
					break;
				case "Reset":
					resetButton.ImageUrl = "Images/Navigation2DControl/" + arguments + "_hover.gif";
					break;
			}
		}

		private void ExitImageHandler(string arguments) {
			switch (arguments) {
				case "ZoomIn":
					// Restores the plain image that SetUpButton first assigned, ending the hover
					// state for that one button.
					zoomInButton.ImageUrl = "Images/Navigation2DControl/" + arguments + ".gif";
					break;
				case "ZoomOut":
					zoomOutButton.ImageUrl = "Images/Navigation2DControl/" + arguments + ".gif";
					break;
				case "Left":
					panLeftButton.ImageUrl = "Images/Navigation2DControl/" + arguments + ".gif";
					break;
				case "Right":
					panRightButton.ImageUrl = "Images/Navigation2DControl/" + arguments + ".gif";
					break;
				case "Up":
					panUpButton.ImageUrl = "Images/Navigation2DControl/" + arguments + ".gif";
					break;
				case "Down":
					panDownButton.ImageUrl = "Images/Navigation2DControl/" + arguments + ".gif";
					break;
				case "Reset":
					resetButton.ImageUrl = "Images/Navigation2DControl/" + arguments + ".gif";
					break;
			}
		}

		internal override Size GetPreferredInnerSize(Size proposedInnerSize) {
			// The width is fixed at 26 whatever width is proposed, and the proposed height passes
			// through unchanged.
			return new Size(26, proposedInnerSize.Height);
		}

		Elteno.Dxp.Application.Visuals.MapChart mapChart;

		/// <summary>
		/// These are null until GetContent runs, and then refer to the images last rendered.
		/// </summary>
		HtmlImage zoomInButton;
		HtmlImage zoomOutButton;
		HtmlImage panLeftButton;
		HtmlImage panRightButton;
		HtmlImage panUpButton;
		HtmlImage panDownButton;
		HtmlImage resetButton;
	}
}
