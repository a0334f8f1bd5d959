/*
 * A component that carries one settable flag marking whether a drop target is internal.
 */
using System.ComponentModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Portfolio.Controls
{
    [DoNotUseOutsideAssembly]
    internal class DragDropState : Component
    {
        internal bool IsInternalDropTarget
        {
            get;
            set;
        }
    }
}
