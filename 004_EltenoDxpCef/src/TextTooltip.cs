/*
 * Borderless, non-activating window that shows themed tooltip text near the mouse after a delay.
 * Setting Text truncates long text, hides any visible tip and, for non-empty text, restarts a
 * timer. When the timer ticks, the tip is sized to its wrapped text, placed beside the cursor
 * through user32 and faded in. Mouse movement over the tip, Hide or a new Text fades it out.
 * Drawing and showing need visual styles: without them OnTick and OnPaint return early and no tip
 * appears.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace Elteno.Dxp.Cef;

/// <summary>
/// Represents a tooltip that is created anew for every mouse-over action
/// </summary>
internal sealed class TextTooltip : Form
{
#region Constructors

    /// <summary>
    /// Creates a new instance of the <see cref="TextTooltip"/> class.
    /// </summary>
    /// <param name="parent">Parent control.</param>
    public TextTooltip(Control parent) : this()
    {
        // Owned by the parent's form, so the tip stays in front of that form.
        Owner = parent.FindForm();
    }

    private TextTooltip()
    {
        // Not selectable and shown without activation, so the tip never takes focus from the
        // control under the mouse.
        SetStyle(ControlStyles.Selectable, false);
        FormBorderStyle = FormBorderStyle.None;
        ControlBox = false;
        ShowInTaskbar = false;
        DoubleBuffered = true;

        // Padding scales with the font: at a FontHeight of 16 it is 8 pixels left and right and 4
        // top and bottom.
        int horizontalPadding = FontHeight / 2;
        int verticalPadding = FontHeight / 4;

        Padding = new Padding(horizontalPadding, verticalPadding, horizontalPadding, verticalPadding);

        // A temporary ToolTip is created only to read its default initial delay, then disposed.
        using var toolTip = new ToolTip();

        timer = new Timer
        {
            Interval = toolTip.InitialDelay
        };
        timer.Tick += OnTick;
    }

#endregion

#region Instance Properties

    /// <summary>
    /// Gets or sets the current content of the tooltip
    /// </summary>
    public override string Text
    {
        get => base.Text;
        set
        {
            // Texts over 1024 characters are cut to 1021 plus three dots, so the result is exactly
            // 1024 long.
            if (value != null && value.Length > 1024)
                value = value.Substring(0, 1021) + "...";

            // Compared after truncation, so setting the same text again leaves the tip and its
            // timer untouched.
            if (value == Text)
                return;

            base.Text = value;
            // Any visible tip fades out first; empty or null text leaves it hidden.
            HidePopup();
            if (!string.IsNullOrEmpty(value))
                ShowPopup();
        }
    }

    protected override bool ShowWithoutActivation => true;

    private TextFormatFlags TextFormatFlags => TextFormatFlags.WordBreak | TextFormatFlags.WordEllipsis;

#endregion

#region Overrides

    /// <summary>
    /// Determines what size is desired by this tooltip popup for the specified size argument
    /// </summary>
    /// <param name="proposedSize">
    /// Specific width and height to use when constructing a new <see cref="System.Drawing.Size" />
    /// returned as the preferred size
    /// </param>
    /// <returns>
    /// A <see cref="System.Drawing.Size" /> representing the size of this tooltip popup
    /// </returns>
    public override Size GetPreferredSize(Size proposedSize)
    {
        var renderer = CreateTooltipRenderer();
        if (renderer == null)
            return Size.Empty;
        using var graphics = CreateGraphics();
        var padding = Padding;
        // Padding is removed before measuring and added back after: a proposed 640 by 1080 with
        // padding 8 and 4 measures text in 624 by 1072, then returns the text extent plus 16 by 8.
        proposedSize.Width -= padding.Horizontal;
        proposedSize.Height -= padding.Vertical;
        var bounds = renderer.GetTextExtent(graphics, new Rectangle(new Point(0, 0), proposedSize), Text,
            TextFormatFlags);
        return Size.Round(bounds.Size) + padding.Size;
    }

    /// <summary>
    /// Forces the tooltip to hide.
    /// </summary>
    public void Hide()
    {
        HidePopup();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
        }

        base.Dispose(disposing);
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        HidePopup();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        var renderer = CreateTooltipRenderer();
        if (renderer == null)
            return;
        var bounds = ClientRectangle;
        var textBounds = new Rectangle(bounds.X + Padding.Left, bounds.Y + Padding.Top, bounds.Width - Padding.Horizontal,
            bounds.Height - Padding.Vertical);
        // The background fills the whole client area, while the text is drawn inside the padding
        // with the same wrap and ellipsis flags used for measuring.
        renderer.DrawBackground(e.Graphics, ClientRectangle);
        renderer.DrawText(e.Graphics, textBounds, Text, false, TextFormatFlags);
    }

#endregion

    private VisualStyleRenderer CreateTooltipRenderer()
    {
        if (!VisualStyleRenderer.IsSupported)
            return null;
        return new VisualStyleRenderer(VisualStyleElement.ToolTip.Standard.Normal);
    }

    private Rectangle GetPopupBoundsAdjustedForScreen(Point suggestedLocation, Size size)
    {
        // Area the tip must not cover, a 32-pixel square starting 10 pixels above and left of the
        // anchor; with the mouse at 100,100 it spans 90 to 122 on both axes.
        var excludeRect = new Rectangle(suggestedLocation.X - 10, suggestedLocation.Y - 10, 32, 32);
        var bounds = new Rectangle(NativeMethods.CalculatePopupWindowPosition(suggestedLocation, size, excludeRect),
            size);
        return bounds;
    }

    private void HidePopup()
    {
        // Stopping the timer cancels a pending show; reading Handle creates the window if needed
        // before the 100 ms fade-out.
        timer.Stop();
        NativeMethods.AnimateWindow(Handle, 100, NativeMethods.AnimateWindowFlags.AW_HIDE | NativeMethods.AnimateWindowFlags.AW_BLEND);
    }

    private void OnTick(object sender, EventArgs e)
    {
        timer.Stop();
        var renderer = CreateTooltipRenderer();
        if (renderer == null)
            return;
        // Width is limited to a third of the working area of the screen under the mouse, with full
        // height allowed, so long text wraps into a tall, narrow tip.
        var screen = Screen.FromPoint(MousePosition);
        var bounds = screen.WorkingArea;
        var size = GetPreferredSize(new Size(bounds.Width / 3, bounds.Height));
        var position = GetPopupBoundsAdjustedForScreen(MousePosition, size);
        // Bounds are set before Region, so ClientRectangle already has the new size when the
        // themed background shape clips the window.
        Bounds = position;
        using (var graphics = CreateGraphics())
        {
            Region = renderer.GetBackgroundRegion(graphics, ClientRectangle);
        }
        // Fades in over 300 ms without activating the window.
        NativeMethods.AnimateWindow(Handle, 300, NativeMethods.AnimateWindowFlags.AW_BLEND);
    }

    private void ShowPopup()
    {
        // Stopping first makes the full delay count again from now, even if a show was already
        // pending.
        timer.Stop();
        timer.Start();
    }

    /// <summary>
    /// A WinForms timer, so OnTick runs on the UI thread; disposed and cleared in Dispose.
    /// </summary>
    private Timer timer;

    private static class NativeMethods
    {
        [DllImport("user32", EntryPoint = "AnimateWindow")]
        public static extern bool AnimateWindow(IntPtr hwnd, int time, AnimateWindowFlags flags);

        [DllImport("User32.dll", EntryPoint = "CalculatePopupWindowPosition", SetLastError = true)]
        private static extern bool CalculatePopupWindowPosition(ref Point anchorPoint, ref Size windowSize, uint flags,
            ref RECT excludeRect, out RECT popupWindowPosition);

        public static Point CalculatePopupWindowPosition(Point anchorPoint, Size windowSize, Rectangle excludeRect)
        {
            var exclude = new RECT { Left = excludeRect.Left, Top = excludeRect.Top, Right = excludeRect.Right, Bottom = excludeRect.Bottom };
            try
            {
                CalculatePopupWindowPosition(ref anchorPoint,
                    ref windowSize,
                    64u,
                    ref exclude,
                    out var result);
                // The top-left corner of the computed popup rectangle becomes the tip's location.
                return new Point(result.Left, result.Top);
            }
            catch (EntryPointNotFoundException)
            {
                // If user32 lacks this function, the tip is placed at the current mouse position
                // instead.
                return MousePosition;
            }
        }

        [Flags]
        public enum AnimateWindowFlags
        {
            AW_HIDE = 0x00010000,
            AW_BLEND = 0x00080000
        }

        #region Nested type: RECT

        /// <summary>
        /// Field order Left, Top, Right, Bottom follows the Win32 RECT layout the call expects.
        /// </summary>
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        #endregion
    }
}
