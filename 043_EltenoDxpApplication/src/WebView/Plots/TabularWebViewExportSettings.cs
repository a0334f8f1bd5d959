/*
 * Immutable holder for export options: a viewport size, a scroll position, and whether column and
 * row headers repeat, both true unless the caller passes false. Every value is fixed in the
 * constructor and exposed only through read-only properties, so one instance can be shared without
 * its settings changing.
 */
using System.Drawing;
using Elteno.Dxp.Application.Visuals.Components;

namespace Elteno.Dxp.Application.WebView.Plots
{
    /// <summary>
    /// Settings for the export <see cref="TabularWebViewExporter"/>
    /// </summary>
    internal sealed class TabularWebViewExportSettings
    {
        readonly Size viewportSize;
        readonly bool repeatColumnHeaders;
        readonly bool repeatRowHeaders;
        readonly PixelPoint scrollPosition;

        public TabularWebViewExportSettings(Size viewportSize, PixelPoint scrollPosition, bool repeatColumnHeaders=true, bool repeatRowHeaders=true)
        {
            this.viewportSize = viewportSize;
            this.scrollPosition = scrollPosition;
            this.repeatRowHeaders = repeatRowHeaders;
            this.repeatColumnHeaders = repeatColumnHeaders;
        }

        public Size ViewportSize { get => viewportSize; }
        public bool RepeatColumnHeaders { get => repeatColumnHeaders; }
        public bool RepeatRowHeaders { get => repeatRowHeaders; }
        public PixelPoint ScrollPosition { get => scrollPosition; }
    }
}
