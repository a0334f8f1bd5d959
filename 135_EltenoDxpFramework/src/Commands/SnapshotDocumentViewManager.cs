/*
 * Serves document views for a snapshot from a fixed array and a stored default view, while
 * resolving the current view through the live manager. For a property get or set, the current view
 * of the live manager is used. If there is none, an issue is reported and the default is used
 * instead. The public getter then requires that the view belongs to the live manager.
 */
using System;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Commands
{
  [DoNotUseOutsideAssemblyAttribute]
  internal class SnapshotDocumentViewManager : IDocumentViewManager
  {
    private readonly DocumentView defaultDocumentView;
    private readonly DocumentView[] documentViews;
    private readonly DocumentViewManager liveDocumentViewManager;

    public SnapshotDocumentViewManager(DocumentView defaultDocumentView, DocumentView[] documentViews, DocumentViewManager liveDocumentViewManager)
    {
      this.defaultDocumentView = defaultDocumentView;
      this.documentViews = documentViews;
      this.liveDocumentViewManager = liveDocumentViewManager;
    }

    public void ForEachDocumentView(Action action)
    {
      // Each array entry is made current for one run of the action, in array order.
      foreach (DocumentView documentView in this.documentViews)
      {
        DocumentView.Use(documentView, action);
      }
    }

    public DocumentView GetCurrentDocumentViewOrDefaultForPropertyGetOrSet()
    {
      DocumentView documentView = InternalGetCurrentDocumentViewOrDefaultForPropertyGetOrSet();

      // Rejects a view from another manager. The fallback default view also goes through this
      // check.
      if (documentView.DocumentViewManager != liveDocumentViewManager)
      {
        throw new InvalidOperationException("The current document view is not from the current document");
      }
      return documentView;

    }

    public DocumentView GetRawDefaultDocumentView()
    {
      return defaultDocumentView;
    }

    [DoNotUseOutsideAssemblyAttribute]
    private DocumentView InternalGetCurrentDocumentViewOrDefaultForPropertyGetOrSet()
    {
        DocumentView documentView = DocumentView.GetCurrent(liveDocumentViewManager);

        if (documentView != null)
        {
          return documentView;
        }

        // The issue is reported before the null check, so it is logged even when the exception
        // below follows.
        liveDocumentViewManager.ReportIssue(
          "Attempt to get or set view property when no document view is set. Using default document view instead.");

        if (defaultDocumentView == null)
        {
          throw new InvalidOperationException("Attempt to get or set view property when no document view is set.");
        }

        return defaultDocumentView;
    }
  }
}
