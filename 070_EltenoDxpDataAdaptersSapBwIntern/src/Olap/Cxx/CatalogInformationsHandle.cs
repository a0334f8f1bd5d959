/*
 * Owns a native block of CatalogInformation records plus its item count. ToArray copies the
 * records into a managed array, and Dispose or the finalizer hands the handle back to the native
 * library for release. ToArray reads straight from the block, so it has to run while that block is
 * still allocated.
 */
using System;
using System.Runtime.InteropServices;

using Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Log;

namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Cxx
{
    internal sealed class CatalogInformationsHandle : IDisposable
    {
        private readonly IntPtr arrayPointer;
        private readonly uint size;
        private bool disposed;

        internal CatalogInformationsHandle(IntPtr arrayPointer, UInt32 size)
        {
            this.arrayPointer = arrayPointer;
            this.size = size;
        }

        ~CatalogInformationsHandle()
        {
            Dispose(false);
        }

        internal IntPtr Pointer
        {
            get { return this.arrayPointer; }
        }

        internal UInt32 Size
        {
            get { return this.size; }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        internal CatalogInformation[] ToArray()
        {
            // A zero pointer counts as an empty block whatever size says, so the method returns an
            // empty array without touching native memory.
            var arraySize = Pointer == IntPtr.Zero ? 0 : this.size;

            var nativeCatalogsPointers = new CatalogInformation[arraySize];

            // Actually reading the items in the array.
            for (int i = 0; i < arraySize; ++i)
            {
                // Records sit inline one after another, not behind a pointer table: if a record
                // marshals to 24 bytes, item 2 is copied from offset 48.
                var catalogInformation =
                    (CatalogInformation)Marshal.PtrToStructure(
                        IntPtr.Add(this.arrayPointer, i * Marshal.SizeOf(typeof(CatalogInformation))),
                        typeof(CatalogInformation));
                nativeCatalogsPointers[i] = catalogInformation;
            }
            return nativeCatalogsPointers;
        }

        private void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }

            try
            {
                NativeMethods.Instance.FreeSapBwCatalogInformations(this);
            }
            catch (Exception exception)
            {
                Logger.Warn("An exception was thrown when disposing catalog information", exception);
            }

            // Set even when the free call threw, so a failed release is logged once and not
            // retried by a later Dispose.
            this.disposed = true;
        }
    }
}
