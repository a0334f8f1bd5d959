/*
 * Abstract base for the values one export sheet context supplies by key. GetValue returns the
 * MethodNotDefined sentinel unless a subclass answers the key. Dispose runs the virtual
 * Dispose(true) hook and then releases the tracker.
 */
using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.PreparedExportReport
{
    internal abstract class ExportSheetContext : IDisposable
    {
        /// <summary>
        /// The sentinel is compared by reference, so a null or empty answer still counts as a real
        /// value.
        /// </summary>
        internal static readonly object MethodNotDefined = new object();
        private DisposeTracker disposeTracker;

        internal ExportSheetContext()
        {
            this.disposeTracker = DisposeTrackerLog<ExportSheetContext>.CreateDisposeTracker();
        }

        public void Dispose()
        {
            Dispose(true);
            DisposeTracker.DisposeAndClear(ref disposeTracker);
        }

        internal abstract ExportSheetContext Clone();

        protected virtual void Dispose(bool disposing)
        {
        }

        [DoNotUseOutsideAssembly]
        internal virtual object GetValue(string method)
        {
            return MethodNotDefined;
        }
    }
}
