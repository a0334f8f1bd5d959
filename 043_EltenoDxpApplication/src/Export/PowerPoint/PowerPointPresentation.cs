/*
 * Wraps a late-bound PowerPoint presentation COM object and reads its properties by name through
 * PPComHelper. The Slides wrapper is built on first access and cached, while Width and Height are
 * read from the slide master, whose reference is released after each read. Dispose clears the
 * dispose tracker, then releases the presentation object and disposes the cached slides wrapper,
 * so the wrapper owns the object passed to its constructor.
 */
using System;
using System.Runtime.InteropServices;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.PowerPoint {
    [DoNotUseOutsideAssembly]
    internal class PowerPointPresentation : IDisposable, IPowerPointPresentation {
        private readonly object ppPresentation;

        private PowerPointSlides ppslides;
        /// <summary>
        /// Created per instance in the constructor and cleared first in Dispose.
        /// </summary>
        private DisposeTracker disposeTracker;


        internal PowerPointPresentation(object presentation) {
            disposeTracker = DisposeTrackerLog<PowerPointPresentation>.CreateDisposeTracker();
            ppPresentation = presentation;
        }

        #region IPowerPointPresentation Members

        public IPowerPointSlides Slides {
            get {
                // Built once; later calls return the same wrapper, which is disposed together with
                // the presentation.
                if (ppslides == null) {
                    object slidesObject = PPComHelper.GetProperty(ppPresentation, "Slides");
                    ppslides = new PowerPointSlides(slidesObject);
                    return ppslides;
                }
                return ppslides;
            }
        }

        public string FullName {
            get {
                return (string)PPComHelper.GetProperty(ppPresentation, "FullName");
            }
        }

        public float Height {
            get {
                // Each read fetches a fresh SlideMaster reference and releases it after the value
                // has been taken, so repeated calls don't leave references behind.
                object slideMaster = PPComHelper.GetProperty(ppPresentation, "SlideMaster");
                float result = (float)PPComHelper.GetProperty(slideMaster, "Height");
                if (slideMaster.GetType().IsCOMObject) {
                    Marshal.ReleaseComObject(slideMaster);
                }
                return result;
            }
        }

        public float Width {
            get {
                object slideMaster = PPComHelper.GetProperty(ppPresentation, "SlideMaster");
                float result = (float)PPComHelper.GetProperty(slideMaster, "Width");
                if (slideMaster.GetType().IsCOMObject) {
                    Marshal.ReleaseComObject(slideMaster);
                }
                return result;
            }
        }

        #endregion

        #region IDisposable Members

        public void Dispose() {
            DisposeTracker.DisposeAndClear(ref disposeTracker);

            if (ppPresentation == null && ppslides == null) {
                return;
            }

            // The IsCOMObject check lets a plain managed object pass through without a release
            // call.
            if (ppPresentation != null && ppPresentation.GetType().IsCOMObject) {
                Marshal.ReleaseComObject(ppPresentation);
            }

            if (ppslides != null) {
                ppslides.Dispose();
            }
        }

        #endregion
    }
}
