/*
 * Backend brush wrappers for System.Drawing. SystemDrawingBrush holds a Brush and disposes it when
 * it is disposed. The generic subclass keeps that same object typed as its concrete brush.
 * SystemDrawingBrushes supplies the per-colour brush dictionary that BrushesImpl works with.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Drawing.Internal;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.SystemDrawing
{
    [DoNotUseOutsideAssembly]
    internal abstract class SystemDrawingBrush : IBrushImpl, IImplOwner<Brush>
    {
        protected SystemDrawingBrush(Brush impl)
        {
            Impl = impl;
        }

        protected Brush Impl { get; }

        Brush IImplOwner<Brush>.Impl
        {
            get { return Impl; }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Impl.Dispose();
            }
        }
    }

    [DoNotUseOutsideAssembly]
    internal class SystemDrawingBrushes : BrushesImpl
    {
        /// <summary>
        /// ThreadStatic gives each thread its own field, starting as null, so the getter creates
        /// one dictionary per thread on first use.
        /// </summary>
        [ThreadStatic]
        private static ConcurrentDictionary<Color, SfBrush> brushes;

        protected override ConcurrentDictionary<Color, SfBrush> Dictionary
        {
            get { return brushes ?? (brushes = new ConcurrentDictionary<Color, SfBrush>()); }
        }
    }

    [DoNotUseOutsideAssembly]
    internal abstract class SystemDrawingBrush<TBrush> : SystemDrawingBrush, IImplOwner<TBrush>
        where TBrush : Brush
    {
        internal SystemDrawingBrush(TBrush impl) : base(impl)
        {
            Impl = impl;
        }

        /// <summary>
        /// Hides the base Impl with the same object typed as TBrush, so subclasses need no casts.
        /// </summary>
        protected new TBrush Impl { get; }

        TBrush IImplOwner<TBrush>.Impl
        {
            get { return Impl; }
        }
    }
}
