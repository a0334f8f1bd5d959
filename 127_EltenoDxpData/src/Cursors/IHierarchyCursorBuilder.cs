/*
 * Declares the parts used to build hierarchy cursors. Node cursors expose a typed or object value
 * together with a validity flag. A builder creates the formatted and key node cursors as well as
 * the hierarchy cursor itself.
 */
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Cursors
{
    internal interface IHierarchyNodeCursorBase
    {
        bool IsCurrentValueValid { get; }
        object CurrentValueAsObject { get; }
    }

    internal interface IHierarchyNodeCursor<T> : IHierarchyNodeCursorBase
    {
        T CurrentValue{ get;}   
    }

    internal interface ILateInitializingCursor
    {
        /// <summary>
        /// Gets its DataValueCursor through Init rather than through construction.
        /// </summary>
        void Init(DataValueCursor cursor);
    }

    internal interface IHierarchyCursorBuilder
    {
        /// <summary>
        /// The formatted cursor is the string instance of the typed node cursor.
        /// </summary>
        IHierarchyNodeCursor<string> CreateFormatted();
        IHierarchyNodeCursorBase CreateKeys();

        IHierarchyCursor Build();
    }

    [DoNotUseOutsideAssembly]
    internal interface IPropagateOrInvalidate
    {
        void PropagateValue();
        void SetToInvalid();
    }
}
