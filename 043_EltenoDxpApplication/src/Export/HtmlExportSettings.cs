using System.Drawing;

namespace Elteno.Dxp.Application.Export
{
    /// <summary>
    /// Contains settings related to HTML export.
    /// </summary>
    internal sealed class HtmlExportSettings : ExportSettings
    {
        #region Variable Declarations
        
        private string suggestedFileName;
        /// <summary>
        /// Default entry page name when no other path is applied.
        /// </summary>
        private string indexFilePath = "index.html";
        private PaperSize paperSize = PaperSize.Letter;
        private PageOrientation pageOrientation = PageOrientation.Landscape;
        private bool openInWebBrowser;
        #endregion

        #region HtmlSettings

        /// <summary>
        /// Gets or sets the paper size to use when printing. Default is Letter.
        /// </summary>
        public PaperSize PaperSize
        {
            get { return paperSize; }
            set { paperSize = value; }
        }

        /// <summary>
        /// Gets or sets the orientation to use when printing. Default is Landscape.
        /// </summary>
        public PageOrientation PageOrientation
        {
            get { return pageOrientation; }
            set { pageOrientation = value; }
        }

        /// <summary>
        /// Gets the page width in pixels, calculated from PaperSize and PageOrientation.
        /// </summary>
        public Size PageSize
        {
            // Recomputed on every read, so it always follows the current PaperSize and
            // PageOrientation.
            get { return CalculatePageSize(); }
        }

        /// <summary>
        /// Gets or sets the path to the page to be shown on export.
        /// </summary>
        public string IndexFilePath
        {
            get { return indexFilePath; }
            set { indexFilePath = value; }
        }
        /// <summary>
        /// Gets or sets the suggested name of the file to export to.
        /// </summary>
        public string SuggestedFileName
        {
            get { return suggestedFileName; }
            set { suggestedFileName = value; }
        }

        /// <summary>
        /// Gets or sets whether the exported file should be opened in a web browser after export.
        /// </summary>
        public bool OpenInWebBrowser
        {
            get { return openInWebBrowser; }
            set { openInWebBrowser = value; }
        }
        #endregion

        #region Methods

        #region ExportSettings

        internal override void ApplySettings(ExportSettings otherSettings)
        {
            // Html-specific fields are copied only when the source is also Html settings. The
            // common base fields are copied in every case.
            HtmlExportSettings htmlSettings = otherSettings as HtmlExportSettings;
            if (htmlSettings != null)
            {
                // SuggestedFileName is not copied, so it keeps its own value and is never taken
                // from cached settings.
                this.IndexFilePath = htmlSettings.IndexFilePath;
                this.PaperSize = htmlSettings.PaperSize;
                this.PageOrientation = htmlSettings.PageOrientation;
                this.OpenInWebBrowser = htmlSettings.OpenInWebBrowser;
            }

            base.ApplySettings(otherSettings);
        }
        #endregion

        private Size CalculatePageSize()
        {
            switch (this.PaperSize)
            {
                case PaperSize.A4:
                    if (this.PageOrientation == PageOrientation.Portrait)
                    {
                        // Fixed pixel sizes for each paper and orientation pair. Portrait widths
                        // are the same for A4 and Letter; only the heights differ.
                        return new Size(710, 1070);
                    }
                    else
                    {
                        // Landscape A4 is 100 pixels wider than Letter, and both are 650 pixels
                        // high.
                        return new Size(1000, 650);
                    }
                case PaperSize.Letter:
                    if (this.PageOrientation == PageOrientation.Portrait)
                    {
                        return new Size(710, 950);
                    }
                    else
                    {
                        return new Size(900, 650);
                    }
                default:
                    // A PaperSize value with no case here throws instead of returning a default
                    // size.
                    throw new Internal.Utilities.EnumNotImplementedException<PaperSize>(this.PaperSize);
            }
        }
        #endregion
    }
}
