/*
 * Wraps a native LAPACK dgelsy call, which solves a linear least-squares problem using a complete
 * orthogonal factorization with column pivoting. Calls are serialized through one lock, the array
 * arguments are pinned for the duration of the native call, and the pins are released afterwards.
 */
using System;
using System.Runtime.InteropServices;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations
{
    [Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
    internal static class Lapack
    {
        public static int Dgelsy(Int32 m, Int32 n, Int32 nrhs, double[] a, Int32 lda, double[] b, Int32 ldb, Int32[] jvpt, double rcond, out Int32 rank, double[] work, Int32 lwork, out Int32 info)
        {
            // Every caller in the process shares one static lock, so only one dgelsy call runs at
            // a time.
            lock (lockObject)
            {
                using (Elteno.Dxp.Internal.Utilities.Timing.BeginBlock("Lapack.Dgelsy"))
                {
                    // Pinning keeps the arrays at fixed addresses while native code reads them and
                    // writes results back into a, b, work and jvpt.
                    GCHandle hA = GCHandle.Alloc(a, GCHandleType.Pinned);
                    GCHandle hB = GCHandle.Alloc(b, GCHandleType.Pinned);
                    GCHandle hWork = GCHandle.Alloc(work, GCHandleType.Pinned);
                    GCHandle hJvpt = GCHandle.Alloc(jvpt, GCHandleType.Pinned);
                    try
                    {
                        return NativeMethods.dgelsy64(m, n, nrhs, a, lda, b, ldb, jvpt, rcond, out rank, work, lwork, out info);
                    }
                    finally
                    {
                        hA.Free();
                        hB.Free();
                        hWork.Free();
                        hJvpt.Free();
                    }
                }
            }
        }

        private static readonly object lockObject = new object();

        private static class NativeMethods
        {
            private const string NATIVE64_DLL = "Elteno.Dxp.Data.LapackMinimized64.dll";
            private const string LINUX64_SO = "Elteno.Dxp.Data.LapackMinimized64.so";

            [DllImport(NATIVE64_DLL, EntryPoint = "dgelsy")]
            public static extern int dgelsy64(Int32 m, Int32 n, Int32 nrhs, double[] a, Int32 lda, double[] b, Int32 ldb, Int32[] jvpt, double rcond, out Int32 rank, double[] work, Int32 lwork, out Int32 info);

            [DllImport(LINUX64_SO, EntryPoint = "dgelsy")]
            public static extern int dgelsy64linux(Int32 m, Int32 n, Int32 nrhs, double[] a, Int32 lda, double[] b, Int32 ldb, Int32[] jvpt, double rcond, out Int32 rank, double[] work, Int32 lwork, out Int32 info);
        }
    }
}
