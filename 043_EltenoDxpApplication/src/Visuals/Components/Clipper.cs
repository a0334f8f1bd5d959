using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;
using System;

namespace Elteno.Dxp.Application.Visuals.Components
{
    /// <summary>
    /// Simple helper class to do set and restore of SfGraphics clip region in using-pattern.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class Clipper : IDisposable
    {
        /// <summary>
        /// Instantiates a new instance of the <b>Clipper</b> class.
        /// </summary>
        /// <param name="graphics">The <see cref="SfGraphics"/> instance whose clip is to be modified.</param>
        /// <param name="oldClip">The current clip.</param>
        /// <param name="clip">The new clip. This will replace the current clip, or be intersected with it if cumulative.</param>
        /// <param name="cumulative">Set to <b>false</b> if the new clip should replace the old clip.</param>
        internal Clipper(SfGraphics graphics, SfRegion oldClip, SfRegion clip, bool cumulative = false)
        {
            this.graphics = graphics;
            this.oldClip = oldClip;

            // With no old clip there is nothing to intersect with, so the new clip is applied
            // unchanged even when cumulative.
            if (cumulative && this.oldClip != null)
            {
                // The passed clip region is modified in place, so the caller's region object
                // changes.
                clip.Intersect(this.oldClip);
            }

            graphics.Clip = clip;
        }

        private DisposeTracker disposeTracker = DisposeTrackerLog<Clipper>.CreateDisposeTracker();

        /// <inheritdoc/>
        public void Dispose()
        {
            DisposeTracker.DisposeAndClear(ref disposeTracker);
            // The saved clip is restored on dispose whatever was set on the graphics in between,
            // so nested Clippers must be disposed in reverse order.
            graphics.Clip = oldClip;
        }

        private readonly SfGraphics graphics;
        private readonly SfRegion oldClip;
    }
}
