/*
 * Wraps PowerPoint's COM Presentations collection. Callers can count its entries, add a new
 * presentation, fetch one by zero-based index, or find one by full name. Every returned
 * PowerPointPresentation is a new wrapper that owns its COM reference, so the caller must dispose
 * it; this class's Dispose releases only the collection.
 */
using System;
using System.Runtime.InteropServices;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.PowerPoint {
    [DoNotUseOutsideAssembly]
    internal class PowerPointPresentations : IDisposable {
        private object ppPresentations;

        internal PowerPointPresentations(object presentation) {
            ppPresentations = presentation;
        }

        #region Public Members

        public int Count {
            get {
                return (int)PPComHelper.GetProperty(ppPresentations, "Count");
            }
        }

        public PowerPointPresentation AddPresentation() {
            // Add is invoked without arguments; the caller owns the returned wrapper.
            object ppPresentation = PPComHelper.InvokeMethod(ppPresentations, "Add", null);
            var result = new PowerPointPresentation(ppPresentation);
            return result;
        }

        public PowerPointPresentation GetPresentation(int index) {
            // The COM collection is 1-based, so index 0 maps to Item(1).
            object ppPresentation = PPComHelper.GetIndexedPropertyValue(ppPresentations, "Item", index + 1);
            var result = new PowerPointPresentation(ppPresentation);
            return result;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases only the collection reference; presentations already handed out must be
        /// disposed by their callers.
        /// </summary>
        public void Dispose() {
            if (ppPresentations == null) {
                return;
            }

            if (ppPresentations.GetType().IsCOMObject) {
                Marshal.ReleaseComObject(ppPresentations);
            }
        }

        #endregion

        /// <summary>
        /// A linear scan that rereads Count through COM on every pass. Wrappers that don't match
        /// are disposed to release their reference, and a null item ends the search with null. The
        /// caller owns a returned match.
        /// </summary>
        public PowerPointPresentation GetPresentationByFullName(string fullName) {
            for (var i = 0; i < Count; i++) {
                object ppPresentation = PPComHelper.GetIndexedPropertyValue(ppPresentations, "Item", i + 1);
                if (ppPresentation == null) {
                    return null;
                }
                var presentation = new PowerPointPresentation(ppPresentation);
                if (presentation.FullName == fullName) {
                    return presentation;
                }
                presentation.Dispose();
            }
            return null;
        }
    }
}
