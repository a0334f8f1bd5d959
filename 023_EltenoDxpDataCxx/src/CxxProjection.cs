/*
 * Wraps a native projection created from a text definition and converts coordinate arrays between
 * two projections. Project checks the array lengths, passes x, y, an optional z and a point count
 * to the native layer, and returns its boolean result. Dispose frees the native projection once.
 */
using System;
using Elteno.Dxp.Data.Cxx.Internal;

namespace Elteno.Dxp.Data.Cxx
{
    internal sealed class CxxProjection : IDisposable
    {
        private readonly string definition;
        private readonly ProjectionHandle projectionHandle;
        private bool disposed;

        internal CxxProjection(string definition)
        {
            // A definition that is null, empty or only whitespace is rejected before any native
            // call.
            if (string.IsNullOrWhiteSpace(definition))
            {
                throw new InvalidOperationException("Invalid definition argument: null, empty or only whitespace.");
            }

            this.definition = definition;
            this.projectionHandle = NativeMethods.Instance.ProjectionCreate(this.definition);
        }

        public string Definition
        {
            get { return this.definition; }
        }

        internal ProjectionHandle Handle
        {
            get { return this.projectionHandle; }
        }

        public static bool Project(CxxProjection fromProjection, CxxProjection toProjection, double[] x, double[] y, double[] z, ulong count)
        {
            // z may be null; x and y must always match in length, and z must match y when given.
            // For example, x and y of length 10 pass with z null, but a z of length 9 is rejected.
            if ((x.Length != y.Length) || (z != null && y.Length != z.Length))
            {
                throw new InvalidOperationException("All arrays should be of equal length.");
            }

            // count may be smaller than the arrays but not larger: with arrays of length 10, count
            // 12 throws.
            if ((ulong)x.Length < count)
            {
                throw new InvalidOperationException("The arrays should be at least as long as the count argument.");
            }

            return NativeMethods.Instance.ProjectionProject(fromProjection.Handle, toProjection.Handle, x, y, z, count);
        }

        public void Dispose()
        {
            if (!this.disposed)
            {
                NativeMethods.Instance.ProjectionFree(this.projectionHandle);
                this.disposed = true;
            }
        }
    }
}
