/*
 * Gives the pen set a dictionary keyed by color. A new dictionary is created lazily for each
 * thread.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Drawing.Internal;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.SystemDrawing
{
    /// <summary>
    /// A cache of <see cref="System.Drawing.Pen"/>, based on <see cref="System.Drawing.Color"/>.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class SystemDrawingPens : PensImpl
    {
        /// <summary>
        /// ThreadStatic means each thread has its own field, starting out null. A field initializer
        /// would run for only one thread, which is why the getter creates the dictionary on first
        /// use.
        /// </summary>
        [ThreadStatic]
        private static ConcurrentDictionary<Color, SfPen> brushes;

        protected override ConcurrentDictionary<Color, SfPen> Dictionary
        {
            get
            {
                // The first read on each thread creates that thread's dictionary. Later reads on
                // the same thread return it.
                return brushes ?? (brushes = new ConcurrentDictionary<Color, SfPen>());
            }
        }
    }
}
