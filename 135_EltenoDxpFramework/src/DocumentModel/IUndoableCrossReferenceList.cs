/*
 * An undoable cross-reference list exposing its target document nodes as a list.
 */
using System.Collections.Generic;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    [DoNotUseOutsideAssembly]
    internal interface IUndoableCrossReferenceList
    {
        IList<DocumentNode> Targets { get; }
    }
}
