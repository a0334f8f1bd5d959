/*
 * A user action that writes the active page's bookmark into a byte array and puts it on the
 * clipboard under a custom format name. The copyActiveVisualization flag changes only the format
 * name, Elteno.Visual instead of Elteno.Page, and adds an extra enablement check; the written
 * bytes come from the whole page either way.
 */
using Elteno.Dxp.Forms.Framework.Menu;
using Elteno.Dxp.Application;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Web;
using System;
using System.Windows.Forms.VisualStyles;
using System.ComponentModel;
using System.Windows.Forms;
using LicenseManager = Elteno.Dxp.Framework.License.LicenseManager;

namespace Elteno.Dxp.Forms.Data
{
    [DoNotUseOutsideAssembly]
    internal sealed class CopyPageBookmark : UserActionHandlerBase
    {
        private readonly AnalysisApplication analysisApplication;
        private readonly ApplicationPredicates applicationPredicates;
        private readonly bool copyActiveVisualization;

        public CopyPageBookmark(AnalysisApplication analysisApplication, ApplicationPredicates applicationPredicates, bool copyActiveVisualization)
        {
            this.analysisApplication = analysisApplication;
            this.applicationPredicates = applicationPredicates;
            this.copyActiveVisualization = copyActiveVisualization;
        }

        /// <summary>
        /// Disabled while the data canvas is visible or when there is no document or active page.
        /// In visual mode an active visual is also needed, and
        /// LicenseUtilities.IsClosePanelAvailable decides based on that visual's content.
        /// </summary>
        protected override bool IsEnabledImpl
        {
            get
            {
                if (applicationPredicates.IsDataCanvasVisible())
                {
                    return false;
                }

                Document document = analysisApplication.Document;
                if (document == null)
                {
                    return false;
                }
                Page page = document.ActivePageReference;
                if (page == null)
                {
                    return false;
                }
                if (copyActiveVisualization)
                {
                    if (page.ActiveVisualReference == null)
                    {
                        return false;
                    }
                    return LicenseUtilities.IsClosePanelAvailable(page.ActiveVisualReference.InternalContent, analysisApplication.GetService<LicenseManager>());
                }
                return true;
            }
        }

        protected override void HandleActionImpl(object sender, EventArgs e)
        {
            // The document may be null here, in which case nothing is copied.
            Page page = (this.analysisApplication.Document)?.ActivePageReference;
            if (page != null)
            {
                string clipboardFormat = copyActiveVisualization ? "Elteno.Visual" : "Elteno.Page";
                CopyPageToClipBoard(page, clipboardFormat);
            }
        }

        /// <summary>
        /// The bookmark is written to an in-memory stream, whose bytes go into a new DataObject
        /// before the stream is disposed. The result of ClipboardHelper.TrySetDataObject is not
        /// checked.
        /// </summary>
        public static void CopyPageToClipBoard(Page page, string clipboardFormat)
        {
            using (ChunkedMemoryStream stream = new ChunkedMemoryStream())
            {
                page.WriteBookmark(stream);
                DataObject dataObject = new DataObject();
                dataObject.SetData(clipboardFormat, stream.ToArray());
                ClipboardHelper.TrySetDataObject(dataObject, true);
            }
        }
    }
}
