/*
 * Holds one COM shape reference; Dispose releases it when it is a COM object and does nothing for
 * null.
 */
using System;
using System.Runtime.InteropServices;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.PowerPoint {
    [DoNotUseOutsideAssembly]
    internal class PowerPointSlideShape : IDisposable, IPowerPointSlideShape {

        private object ppshape;
        internal PowerPointSlideShape(object shape) {
            ppshape = shape;
        }

        #region IDisposable Members

        public void Dispose() {
            if (ppshape == null) {
                return;
            }

            if (ppshape.GetType().IsCOMObject)
            {
                Marshal.ReleaseComObject(ppshape);
            }
        }

        #endregion
    }
}
