using System;

namespace Elteno.Dxp.Application
{
    ///<summary>
    /// Holds a page count and the time the counter was created.
    ///</summary>
    class ExportSheetCounter
    {
        int pageCount = 0;
        /// <summary>
        /// The start time is local time taken when the counter is created.
        /// </summary>
        readonly DateTime startTime = DateTime.Now;

        internal int PageCount { get { return pageCount; } }
        internal DateTime StartDateTime { get { return startTime; } }
        /// <summary>
        /// Returns the count after incrementing, so the first call returns 1.
        /// </summary>
        internal int Inc() { return ++pageCount; }
    }

}
