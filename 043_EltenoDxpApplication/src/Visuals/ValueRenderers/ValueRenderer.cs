using System;
using System.Linq;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;

namespace Elteno.Dxp.Application.Visuals.ValueRenderers
{
    /// <summary>
    /// Base class for value renderers used in rendering values in a <see cref="TableVisual"/>
    /// </summary>
    /// <remarks>
    /// Since 7.12, value renderer instances may be reused.
    /// It is the responsiblity of a custom renderer + settings implementation
    /// to make sure that no information is stored from provided args causing
    /// a renderer to operate the provided values differently
    /// </remarks>
    [ApiVersion("2.2.0")]
    public abstract class ValueRenderer : IDisposable
    {
        [ApiVersion("2.2.0")]
        protected abstract void RenderCore(ValueRendererSettings rendererSettings, ValueRendererArgs args, ValueRendererResult renderingResult);

        internal ValueRenderer()
        {
        }

        internal ValueRendererResult RenderValue(ValueRendererSettings rendererSettings, ValueRendererArgs args)
        {
            // A disposed renderer yields an empty result instead of throwing.
            if(isDisposed)
            {
                return new ValueRendererResult();
            }

            var res = new ValueRendererResult();

            // Counted before RenderCore, so a render that throws is still counted.
            CorePerformanceCounters.Visualization.IncreaseValueRenderingCount();

            // Each call gets its own result, so a reused renderer keeps no output from earlier
            // values.
            RenderCore(rendererSettings, args, res);

            return res;
        }

        private bool isDisposed = false;
        [ApiVersion("2.2.0")]
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        [ApiVersion("2.2.0")]
        protected virtual void Dispose(bool disposing)
        {
            // Only marks the renderer; later RenderValue calls return empty results.
            isDisposed = true;
        }
    }
}
