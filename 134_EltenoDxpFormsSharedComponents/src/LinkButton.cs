/*
 * Presets CustomPaintButton to look like a hyperlink. Line and fill colors are transparent in
 * every state, so only the text color changes between the enabled, disabled, hover and pressed
 * states. The button has a white background, square corners, left-aligned text and a hand cursor,
 * and it draws its focus rectangle over the full height.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.SharedComponents
{
	internal sealed class LinkButton : CustomPaintButton
	{
		/// <summary>
		/// With all eight line and fill defaults transparent, FillRoundRectangle draws nothing over
		/// the BackColor background.
		/// </summary>
		private static readonly Color DefaultEnabledLineColor = Color.Transparent;
		private static readonly Color DefaultDisabledLineColor = Color.Transparent;
		private static readonly Color DefaultHoverLineColor = Color.Transparent;
		private static readonly Color DefaultPressedLineColor = Color.Transparent;
		private static readonly Color DefaultEnabledFillColor = Color.Transparent;
		private static readonly Color DefaultDisabledFillColor = Color.Transparent;
		private static readonly Color DefaultHoverFillColor = Color.Transparent;
		private static readonly Color DefaultPressedFillColor = Color.Transparent;
		private static readonly Color DefaultEnabledTextColor = ColorTranslator.FromHtml("#7289f9");
		private static readonly Color DefaultDisabledTextColor = ColorTranslator.FromHtml("#c7d0fd");
		/// <summary>
		/// Hover and pressed share one text color, so pressing shows no change from hovering.
		/// </summary>
		private static readonly Color DefaultHoverTextColor = ColorTranslator.FromHtml("#3333ff");
		private static readonly Color DefaultPressedTextColor = ColorTranslator.FromHtml("#3333ff");

		public LinkButton()
		{
			EnabledLineColor = DefaultEnabledLineColor;
			DisabledLineColor = DefaultDisabledLineColor;
			HoverLineColor = DefaultHoverLineColor;
			PressedLineColor = DefaultPressedLineColor;

			EnabledFillColor = DefaultEnabledFillColor;
			DisabledFillColor = DefaultDisabledFillColor;
			HoverFillColor = DefaultHoverFillColor;
			PressedFillColor = DefaultPressedFillColor;

			EnabledTextColor = DefaultEnabledTextColor;
			DisabledTextColor = DefaultDisabledTextColor;
			HoverTextColor = DefaultHoverTextColor;
			PressedTextColor = DefaultPressedTextColor;

			BackColor = DefaultCustomBackColor;
			// A radius of 0 sends CreateRoundRectangle down its straight-line branch.
			CornerRadius = 0;
			TextAlign = ContentAlignment.MiddleLeft;
			Cursor = Cursors.Hand;

			// This insets the fill by FocusRectangleThickness (2) on each side; for example, a
			// 100x30 button gets a fill rectangle at (2,2) sized 96x26.
			FocusRectangleOutside = true; //no spaces between borders in here
		}

		/// <summary>
		/// Unlike the base version, this ignores Padding.Top and Padding.Bottom, so the rectangle
		/// spans the full client height while still inset horizontally by the padding.
		/// </summary>
		protected override void DrawFocusRectangle(Graphics graphics)
		{
			ControlPaint.DrawFocusRectangle(graphics, new Rectangle(Padding.Left, 0, ClientRectangle.Width - Padding.Left - Padding.Right, ClientRectangle.Height), CurrentTextColor, CurrentFillColor);
		}
	}
}
