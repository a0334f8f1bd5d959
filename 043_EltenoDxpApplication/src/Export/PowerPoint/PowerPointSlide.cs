/*
 * Wraps a COM slide object. The shapes collection is fetched on first access, wrapped and cached,
 * and Dispose releases the slide and then disposes that cached wrapper.
 */
using System;
using System.Runtime.InteropServices;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.PowerPoint {
        
    [DoNotUseOutsideAssembly]
    internal class PowerPointSlide : IDisposable, IPowerPointSlide {
        private object ppSlide;
        private PowerPointSlideShapes ppshapes;
        internal PowerPointSlide(object slide) {
            ppSlide = slide;
        }

        #region Public Members

        public IPowerPointSlideShapes Shapes {
            get {
                // The shapes are fetched from COM only once; later calls return the cached
                // wrapper.
                if (ppshapes == null) {
                    ppshapes = new PowerPointSlideShapes(GetShapes());

                }
                return ppshapes;
            }
        }

        #endregion

        private object GetShapes() {
            return PPComHelper.GetProperty(ppSlide, "Shapes");
        }
        #region IDisposable Members

        public void Dispose() {
            if (ppSlide == null && ppshapes == null) {
                return;
            }

            // Plain managed objects are skipped; only real COM objects are released.
            if (ppSlide != null && ppSlide.GetType().IsCOMObject) {
                Marshal.ReleaseComObject(ppSlide);
            }

            if (ppshapes!=null) {
                ppshapes.Dispose();
            }
        }
        #endregion
    }
}
