/*
 * Base for controllers that fill a DropTargetArea for a document node; the default
 * PopulateDropTargetArea adds nothing.
 */
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.DragDrop {
    internal abstract class DropTargetAreaController {
        protected DropTargetAreaController() {
        }


        public virtual void PopulateDropTargetArea(DocumentNode model, JsonBundle dragEventArgs, DropTargetArea area, IWebAnalysis webAnalysis) {
        }
    }
}
