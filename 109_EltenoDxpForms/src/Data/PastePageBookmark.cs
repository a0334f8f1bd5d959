/*
 * Pastes a page or a visual that was copied to the clipboard as bookmark bytes under the custom
 * formats "Elteno.Page" and "Elteno.Visual". Enablement checks only whether those formats are
 * available, through NativeClipboard, without reading the data. The action then reads the data
 * object and hands the bytes to the document's page collection or to the active page's visuals.
 * The paste runs under a progress dialog while a DeactivationBlocker is held on the main form.
 */
using Elteno.Dxp.Forms.Framework.Menu;
using System;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application;
using IServiceProvider = System.IServiceProvider;

namespace Elteno.Dxp.Forms.Data
{
    [DoNotUseOutsideAssembly]
    internal class PastePageBookmark : UserActionHandlerBase
    {
        private readonly IServiceProvider serviceProvider;

        public PastePageBookmark(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
        }

        #region UserActionHandlerBase overrides

        protected override bool IsEnabledImpl
        {
            get
            {
                var app = serviceProvider.GetService<AnalysisApplication>();
                var doc = app.Document;

                if (doc == null)
                {
                    return false;
                }

                // A page can be pasted whenever a document is open, but a visual also needs an
                // active page to receive it.
                return
                    NativeClipboard.ContainsData("Elteno.Page") ||
                    (
                        NativeClipboard.ContainsData("Elteno.Visual") &&
                        doc.Pages.ActivePage != null
                    );
            }
        }

        protected override void HandleActionImpl(object sender, EventArgs e)
        {
            // Rechecked here so the code below can rely on an open document, because this handler
            // is also invoked directly from PasteDataUserAction.
            if (!IsEnabledImpl)
            {
                return;
            }

            var doc = serviceProvider.GetService<AnalysisApplication>().Document;
            var progressService = doc.GetService<ProgressService>();

            using (new DeactivationBlocker(MainForm.Current))
            {
                progressService.ExecuteWithProgress(
                    Resources.PastePageOrVisualProgressTitle,
                    Resources.PastePageOrVisualProgressDescription,
                    () =>
                    {
                        if (ClipboardHelper.TryGetDataObject(out var tmp))
                        {
                            // If both formats are present, the visual is pasted and the page is
                            // ignored.
                            if (tmp.GetDataPresent("Elteno.Visual"))
                            {
                                var visualType = (tmp.GetData("Elteno.Visual") as byte[]);
                                doc.Pages.ActivePage.Visuals.PasteVisualBookmarkBytes(visualType);
                            }
                            else if (tmp.GetDataPresent("Elteno.Page"))
                            {
                                // Inserts the page directly after the active page. For example,
                                // with the active page at index 2, the pasted page goes to index
                                // 3.
                                int idx = doc.Pages.IndexOf(doc.Pages.ActivePage) + 1;
                                doc.Pages.PastePageBookmarkBytes(tmp.GetData("Elteno.Page") as byte[], idx);
                            }
                        }
                    });
            }
        }
        #endregion
    }
}
