/*
 * Wraps an AnalysisApplication for the duration of a plugin call and refuses access once disposed.
 * Disposal nulls the application reference, which is the only disposed marker, so afterwards the
 * AnalysisApplication property throws ObjectDisposedException through CheckDisposed.
 */
using System;
using Utility = Elteno.Dxp.Internal.Utilities.ExceptionHelper;
using System.Runtime.InteropServices;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data;

namespace Elteno.Dxp.Application.Interop
{
    /// <summary>
    /// An instance of this class is passed as the first parameter to the FormattableObject plugin methods.
    /// It gives access to the AnalysisApplicationObject.
    /// </summary>
    [EltenoInternal]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("8b9a5dea-deb8-11db-97f1-0011d8b1a5f4")]
    public class AnalysisApplicationContext : IDisposable
    {
        private AnalysisApplication application;
        private DisposeTracker disposeTracker = DisposeTrackerLog<AnalysisApplicationContext>.CreateDisposeTracker();

        internal AnalysisApplicationContext(AnalysisApplication application)
        {
            this.application = application;
        }

        #region IDisposable Members

        /// <summary>
        /// Clearing the application after the tracker is released is what makes every later access
        /// fail.
        /// </summary>
        void IDisposable.Dispose()
        {
            DisposeTracker.DisposeAndClear(ref disposeTracker);
            this.application = null;

            GC.SuppressFinalize(this);
        }
        #endregion

        [Protected]
        internal AnalysisApplication AnalysisApplication
        {
            get
            {
                CheckDisposed();
                return this.application;
            }
        }

        [Protected]
        internal void CheckDisposed()
        {
            // The constructor does not reject null, so a context built with a null application
            // reports itself as disposed from the start.
            if (this.application == null)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
        }
    }
}
