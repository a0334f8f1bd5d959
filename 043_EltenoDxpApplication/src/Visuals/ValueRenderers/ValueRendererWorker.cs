using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Threading;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.ValueRenderers
{
    #region worker

    /// <summary>
    /// Represents a worker that helps executes a <see cref="ValueRenderer"/> on a <see cref="ValueRendererNode"/>.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class ValueRendererWorker
        : Worker<ValueRendererSettings, ValueRendererWorkItem>
    {
        private readonly ValueRenderer valueRenderer;

        /// <summary>
        /// Creates an instance of <see cref="ValueRendererWorker"/>.
        /// </summary>
        /// <param name="valueRenderer">Contains the value renderer.</param>
        public ValueRendererWorker(ValueRenderer valueRenderer)
        {
            // The worker owns this renderer and disposes it together with itself.
            this.valueRenderer = valueRenderer;
        }

        /// <summary>
        /// Implements execution of the work item.
        /// </summary>
        /// <param name="rendererModel">Contains the value renderer settings.</param>
        /// <param name="workItem">Contains the work item to be executed.</param>
        protected override void DoWorkCore(ValueRendererSettings rendererModel, ValueRendererWorkItem workItem)
        {
            // A null model fails validation before the renderer is called.
            Robustness.Validate(rendererModel != null, "No renderer settings.".FormatInvariant());
            var result = valueRenderer.RenderValue(rendererModel, workItem.ValueRendererArgs);

            // A result with no link, image, text or tooltip is treated as not rendered.
            if (!(result.HasHref || result.HasImage || result.HasText || result.HasToolTip))
            {
                result.SetTooltip(Elteno.Dxp.Application.Properties.Resources.ValueCouldNotBeRendered);
                
                // Since nothing was rendered, we set this to transient. It is very common that the data needed
                // to render is not yet known (e.g. "&lt;Loading&gt;"), so we wait for a little while to
                // retry rather than getting the max age result.
                workItem.SetServiceTemporarilyUnavailable(result, WorkerFactory.TransientErrorMaxAge);
            }
            else
            {
                // A result with content is cached as final and is not retried.
                workItem.SetImmutableResult(result);
            }
        }

        /// <summary>
        /// Handles Dispose(...) of this <see cref="Worker"/>.
        /// </summary>
        /// <param name="disposing">True if called from Dispose, False if called from Finalize.</param>
        protected override void Dispose(bool disposing)
        {
            // The finally block makes sure the base disposal runs even if disposing the renderer
            // throws.
            try
            {
                if (disposing)
                {
                    // Null-conditional, so a worker built without a renderer can still be
                    // disposed.
                    valueRenderer?.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
    #endregion
}
