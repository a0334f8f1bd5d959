/*
 * Owns a native array of QualifiedCubeName structures together with its element count. ToArray
 * copies the elements into managed structs, and Dispose or the finalizer returns the array to the
 * native library through FreeQualifiedEssbaseCubeNames.
 */
using System;
using System.Runtime.InteropServices;
using Elteno.Dxp.Data.Adapters.Essbase.Client.Log;

#pragma warning disable 1591

namespace Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx
{
    internal sealed class QualifiedCubeNamesHandle : IDisposable
    {
        readonly IntPtr arrayPointer;
        readonly ushort size;
        bool disposed;

         internal QualifiedCubeNamesHandle(IntPtr arrayPointer,ushort size)
        {
            this.arrayPointer = arrayPointer;
            this.size = size;
        }

        ~QualifiedCubeNamesHandle()
        {
            Dispose(false);
        }

        internal IntPtr Pointer { get { return arrayPointer; } }
        
        internal ushort Size { get { return size; } }
        
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        internal QualifiedCubeName[] ToArray()
        {
            var array = new QualifiedCubeName[size];
            for (var ordinal = 0; ordinal < size; ordinal++)
            {
                // Elements are read at fixed strides of the marshalled struct size; for example,
                // with a 16-byte struct, element 2 starts 32 bytes past the array start.
                var structIntPointer = IntPtr.Add(arrayPointer, ordinal * Marshal.SizeOf(typeof(QualifiedCubeName)));
                var qualifiedCubeName = (QualifiedCubeName) Marshal.PtrToStructure(structIntPointer, typeof(QualifiedCubeName));
                array[ordinal] = qualifiedCubeName;
            }
            return array;
        }
        
        /// <summary>
        /// The disposed flag makes freeing happen at most once. A failure is only logged, and the
        /// flag is still set, so there is no retry.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (disposed) return;
            try
            {
                NativeMethods.Instance.FreeQualifiedEssbaseCubeNames(this);
            }
            catch (Exception e)
            {
                Logger.Warn("An exception was thrown when disposing qualified cube names", e);
            }
            disposed = true;
        }
    }
}
