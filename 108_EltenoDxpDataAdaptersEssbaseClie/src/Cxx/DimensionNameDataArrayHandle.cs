/*
 * Owns a native array of pointers to DimensionNameData structures, together with its element
 * count. It copies the pointed-to structures into a managed array on request. It passes itself to
 * NativeMethods.Instance.FreeDimensionNameDataArray on Dispose or finalization.
 */
using System;
using System.Runtime.InteropServices;
using Elteno.Dxp.Data.Adapters.Essbase.Client.Log;

namespace Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx
{
    internal sealed class DimensionNameDataArrayHandle : IDisposable
    {
        private readonly IntPtr arrayPointer;
        private readonly uint size;

        private bool disposed;

        internal DimensionNameDataArrayHandle(IntPtr arrayPointer, uint size)
        {
            this.arrayPointer = arrayPointer;
            this.size = size;
        }

        ~DimensionNameDataArrayHandle()
        {
            Dispose(false);
        }

        internal IntPtr Pointer
        {
            get
            {
                return arrayPointer;
            }
        }

        internal uint Size
        {
            get
            {
                return size;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        internal DimensionNameData[] ToArray()
        {
            // A zero count or a null array address yields an empty array, so no native memory is
            // read in either case.
            if (size == 0 || Pointer == IntPtr.Zero)
            {
                return new DimensionNameData[] { };
            }
            // The copy runs in two passes. The first collects the element addresses, reading each
            // pointer-sized slot at i times the IntPtr size; in a 64-bit process slot 2 is at byte
            // 16. The second pass marshals the structure each address points to.
            IntPtr[] pointers = new IntPtr[size];
            for (int i = 0; i < size; ++i)
            {
                pointers[i] = Marshal.ReadIntPtr(arrayPointer, i * Marshal.SizeOf(typeof(IntPtr)));
            }
            DimensionNameData[] dimensionNameData = new DimensionNameData[pointers.Length];
            for (int i = 0; i < pointers.Length; ++i)
            {
                DimensionNameData data = (DimensionNameData)Marshal.PtrToStructure(pointers[i], typeof(DimensionNameData));
                dimensionNameData[i] = data;
            }
            return dimensionNameData;
        }

        private void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }
            try
            {
                NativeMethods.Instance.FreeDimensionNameDataArray(this);
            }
            catch (Exception e)
            {
                Logger.Warn("An exception was thrown when disposing dimension name data array", e);
            }
            disposed = true;
        }
    }
}
