/*
 * Owns a native array of AliasTableInfo structures, given as a start address and an element count.
 * It copies that array into managed structures on request. It passes itself to
 * NativeMethods.Instance.FreeEssbaseAliasTables on Dispose or, if it is never disposed, on
 * finalization.
 */
using System;
using System.Runtime.InteropServices;
using Elteno.Dxp.Data.Adapters.Essbase.Client.Log;

namespace Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx
{
    internal sealed class AliasTableInfoHandle : IDisposable
    {
        private readonly IntPtr arrayPointer;
        private readonly ushort size;

        private bool disposed;

        internal AliasTableInfoHandle(IntPtr arrayPointer, ushort size)
        {
            this.arrayPointer = arrayPointer;
            this.size = size;
        }

        ~AliasTableInfoHandle()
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

        internal ushort Size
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

        /// <summary>
        /// The elements lie back to back, so element i is read at arrayPointer plus i times the
        /// marshalled struct size; with a 16-byte layout, element 3 sits at offset 48. A size of 0
        /// returns an empty array without reading from the pointer.
        /// </summary>
        internal AliasTableInfo[] ToArray()
        {
            AliasTableInfo[] aliasTableInfos = new AliasTableInfo[size];
            for (int i = 0; i < size; ++i)
            {
                AliasTableInfo aliasTableInfo = (AliasTableInfo)Marshal.PtrToStructure(IntPtr.Add(arrayPointer, i * Marshal.SizeOf(typeof(AliasTableInfo))), typeof(AliasTableInfo));
                aliasTableInfos[i] = aliasTableInfo;
            }
            return aliasTableInfos;
        }

        private void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }
            try
            {
                NativeMethods.Instance.FreeEssbaseAliasTables(this);
            }
            catch (Exception e)
            {
                Logger.Warn("An exception was thrown when disposing alias table information", e);
            }
            disposed = true;
        }
    }
}
