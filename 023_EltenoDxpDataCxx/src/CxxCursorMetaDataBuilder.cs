/*
 * Sets a formatter, a comparer or a properties callback on a native cursor metadata builder
 * handle. The formatter and the callback are first passed to the parent builder's KeepAlive; the
 * comparer is handed over directly.
 */
using System;
using Elteno.Dxp.Data.Cxx.Internal;

namespace Elteno.Dxp.Data.Cxx
{
    internal sealed class CxxCursorMetaDataBuilder
    {
        private readonly CxxMetaDataCallbacksBuilder parentBuilder;
        private readonly CursorMetaDataBuilderHandle handle;

        public CxxCursorMetaDataBuilder(CursorMetaDataBuilderHandle handle, CxxMetaDataCallbacksBuilder parentBuilder)
        {
            this.handle = handle;
            this.parentBuilder = parentBuilder;
        }

        public void Set(CxxFormatter formatter)
        {
            this.parentBuilder.KeepAlive(formatter);
            NativeMethods.Instance.CursorMetaDataBuilderSet(this.handle, formatter.Handle);
        }

        public void Set(CxxComparer comparer)
        {
            NativeMethods.Instance.CursorMetaDataBuilderSet(this.handle, comparer.Handle);
        }

        public void SetPropertiesCallback(PropertiesWorker worker)
        {
            // The cast to Delegate selects the KeepAlive overload that takes a delegate before the
            // callback goes to the native side.
            this.parentBuilder.KeepAlive((Delegate)worker);
            NativeMethods.Instance.CursorMetaDataBuilderSet(this.handle, worker);
        }
    }
}
