/*
 * Shows a tool tip for a control after the pointer has rested on it: each real mouse move restarts
 * a half-second timer, and when it fires the ProvideToolTip handlers supply text for the last
 * pointer position. The text is then optionally word-wrapped and shown just below the pointer for
 * five seconds. Leaving the control or turning the wheel cancels a pending tip and hides a visible
 * one.
 */
using Elteno.Dxp.Shared;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Components
{
    [DoNotUseOutsideAssemblyAttribute]
    internal class ToolTipWithProvider : Component
    {
        /// <summary>
        /// Milliseconds a shown tool tip stays visible, passed to ToolTip.Show.
        /// </summary>
        const int Duration = 5000;

        /// <summary>
        /// Offset that will be added to the mouse position so that the tool tip will be shown at the
        /// mouse position which will avoid Outlook and other applications to minimize a JIT tool tip
        /// window when it appears. Set the value to zero to turn off the the offset. 
        /// </summary>
        const int VerticalOffset = 20;

        Control control;
        Point mousePosition;
        IContainer components;
        System.Windows.Forms.ToolTip toolTip;
        Timer showToolTipTimer;

        /// <summary>
        /// Read by ShowToolTipTimerTick; when true, text is wrapped at 80 characters.
        /// </summary>
        bool wrapLongToolTips = true;

        public ToolTipWithProvider()
        {
            InitializeComponent();
        }

        public ToolTipWithProvider(IContainer container)
        {
            Robustness.ValidateArgumentNotNull("container", container);
            container.Add(this);
            InitializeComponent();
        }

        public event EventHandler<ProvideToolTipEventArgs> ProvideToolTip;

        public Control Control
        {
            get { return control; }
            set
            {
                // Handlers are removed from the old control before the new one is hooked, so
                // switching controls leaves no stale subscriptions; setting null just detaches.
                if (control != null)
                {
                    control.MouseMove -= ControlOnMouseMove;
                    control.MouseLeave -= ControlOnMouseResetAction;
                    control.MouseWheel -= ControlOnMouseResetAction;
                }

                control = value;

                if (control != null)
                {
                    control.MouseMove += ControlOnMouseMove;
                    control.MouseLeave += ControlOnMouseResetAction;
                    control.MouseWheel += ControlOnMouseResetAction;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the tooltip control should word-wrap long tool tips.
        /// </summary>
        [Description("Indicates whether the tool tip control should word-wrap long tool tips.")]
        [DefaultValue(true)]
        public bool WrapLongToolTips
        {
            get { return wrapLongToolTips; }
            set { wrapLongToolTips = value; }
        }

        protected virtual void OnProvideTooltip(ProvideToolTipEventArgs e)
        {
            if (ProvideToolTip != null)
                ProvideToolTip(this, e);
        }

        /// <summary>
        /// Carriage returns are dropped so both "\r\n" and "\n" split into lines, and each line is
        /// wrapped on its own while existing breaks are kept.
        /// </summary>
        private static string WordWrap(string text, int maxWidth)
        {
            var lines = new List<string>();
            foreach (var originalLine in text.ReplaceOrdinal("\r", string.Empty).Split('\n'))
                lines.AddRange(WordWrapSingleLine(originalLine, maxWidth));
            return string.Join(Environment.NewLine, lines);
        }

        private static IEnumerable<string> WordWrapSingleLine(string text, int maxWidth)
        {
            var separators = new[] { ' ', '/' };
            while (text.Length > maxWidth)
            {
                // Breaks after the last space or slash within the first maxWidth characters; a
                // slash stays at the end of its line. With maxWidth 10, "alpha beta gamma" gives
                // "alpha" and "beta gamma".
                int breakAfter = text.Substring(0, maxWidth).LastIndexOfAny(separators);
                if (breakAfter == -1)
                {
                    // With no separator in range, the line is broken at the first separator past
                    // maxWidth; if there is none, the rest is returned whole, longer than
                    // maxWidth.
                    breakAfter = text.IndexOfAny(separators, maxWidth);
                    if (breakAfter == -1)
                        break;
                }

                yield return text.Substring(0, breakAfter + 1).TrimEnd(' ');
                text = text.Substring(breakAfter + 1).TrimStart(' ');
            }
            yield return text;
        }

        private void ControlOnMouseMove(object sender, MouseEventArgs mouseEventArgs)
        {
            // An event at the position already recorded does not restart the timer.
            if (mouseEventArgs.Location == mousePosition)
                return;

            mousePosition = mouseEventArgs.Location;
            // Stop then Start resets the countdown, so the tip is requested only after 500 ms
            // without movement.
            showToolTipTimer.Stop();
            showToolTipTimer.Start();
        }

        private void ControlOnMouseResetAction(object sender, EventArgs e)
        {
            showToolTipTimer.Stop();
            toolTip.Hide(control);
        }

        void ShowToolTipTimerTick(object sender, EventArgs e)
        {
            // Stopping first makes each tick fire once per pause.
            showToolTipTimer.Stop();
            // No tip is requested while any mouse button is held.
            if (Control.MouseButtons == MouseButtons.None)
            {
                var args = new ProvideToolTipEventArgs(mousePosition);
                OnProvideTooltip(args);
                if (string.IsNullOrEmpty(args.Tooltip))
                {
                    toolTip.Hide(control);
                    return;
                }
                var toolTipText = args.Tooltip;

                if (WrapLongToolTips)
                    toolTipText = WordWrap(toolTipText, 80);

                var offsetPosition = mousePosition;
                offsetPosition.Offset(0, VerticalOffset);
                toolTip.Show(toolTipText, control, offsetPosition, Duration);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The container owns the tool tip and timer, so disposing it releases both.
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            toolTip = new System.Windows.Forms.ToolTip(components);
            showToolTipTimer = new System.Windows.Forms.Timer(components);
            showToolTipTimer.Interval = 500;
            showToolTipTimer.Tick += ShowToolTipTimerTick;
        }
    }
}
