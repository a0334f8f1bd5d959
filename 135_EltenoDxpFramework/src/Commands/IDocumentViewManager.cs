/*
 * Gives access to document views: the current or default view used when a property is read or
 * written, the raw default view, and a way to run an action once per view.
 */
using System;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Commands
{
    [DoNotUseOutsideAssembly]
    internal interface IDocumentViewManager
    {
        DocumentView GetCurrentDocumentViewOrDefaultForPropertyGetOrSet();

        DocumentView GetRawDefaultDocumentView();

        void ForEachDocumentView(Action action);
    }
}
