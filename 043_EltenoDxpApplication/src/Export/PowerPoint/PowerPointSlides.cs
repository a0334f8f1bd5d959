/*
 * Wraps a COM Slides collection. AddSlide appends a slide with the given layout and returns a new
 * wrapper the caller must dispose; Dispose releases only the collection.
 */
using System;
using System.Runtime.InteropServices;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.PowerPoint {
    [DoNotUseOutsideAssembly]
    internal class PowerPointSlides : IDisposable, IPowerPointSlides {
        private object ppSlides;

        internal PowerPointSlides(object slides) {
            ppSlides = slides;
        }

        #region Properties
        private int Count {
            get {
                return (int)PPComHelper.GetProperty(ppSlides, "Count");
            }
        }

        #endregion

        #region Public Members
        public IPowerPointSlide AddSlide(PowerPointSlideLayout slideLayout) {
            // Count is read fresh, and Count + 1 inserts at the end: with 3 slides the new slide
            // goes to position 4.
            object[] arguments = {Count + 1,slideLayout};
            object ppSlide = PPComHelper.InvokeMethod(ppSlides, "Add", arguments);
            var slide = new PowerPointSlide(ppSlide);
            return slide;
        }
        #endregion

        #region IDisposable Members

        public void Dispose() {
            if (ppSlides == null) {
                return;
            }

            if (ppSlides.GetType().IsCOMObject) {
                Marshal.ReleaseComObject(ppSlides);
            }
        }

        #endregion


    }
}
