/*
 * Owns a native array of qualified cube names and its element count. ToArray copies the elements
 * into managed structs without releasing the native memory. Dispose or the finalizer frees the
 * array once through NativeMethods, guarded by the disposed flag.
 */
using System;
using System.Runtime.InteropServices;

using Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Log;

namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Cxx
{
    internal sealed class QualifiedCubeNamesHandle : IDisposable
    {
        private readonly IntPtr arrayPointer;
        private readonly uint size;
        private bool disposed;

        internal QualifiedCubeNamesHandle(IntPtr arrayPointer, uint size)
        {
            this.arrayPointer = arrayPointer;
            this.size = size;
        }

        ~QualifiedCubeNamesHandle()
        {
            Dispose(false);
        }

        internal IntPtr Pointer => arrayPointer;

        internal uint Size => size;

        public void Dispose()
        {
            Dispose(true);
            // The native array is already released here, so the finalizer need not run.
            GC.SuppressFinalize(this);
        }

        internal QualifiedCubeName[] ToArray()
        {
            // A zero pointer yields an empty array whatever size was given.
            uint length = Pointer == IntPtr.Zero ? 0 : size;

            var qualifiedCubeNames = new QualifiedCubeName[length];

            for (int i = 0; i < length; i++)
            {
                // Elements are contiguous, so with a 16-byte marshalled struct, element 2 is read
                // at offset 32.
                var qualifiedCubeName = (QualifiedCubeName)Marshal.PtrToStructure<QualifiedCubeName>(
                    IntPtr.Add(arrayPointer, i * Marshal.SizeOf(typeof(QualifiedCubeName))));
                qualifiedCubeNames[i] = qualifiedCubeName;
            }

            return qualifiedCubeNames;
        }

        private void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            // A failed free is only logged, and the handle is still marked disposed, so it is
            // never retried.
            try
            {
                NativeMethods.Instance.FreeQualifiedSapBwCubeNames(this);
            }
            catch (Exception e)
            {
                Logger.Warn("An exception was thrown when disposing qualified cube names", e);
            }

            disposed = true;
        }
    }
}
