/*
 * Exports the open analysis as a .dxp result part named after the document title. It saves a copy
 * to a temporary file with markings, tags and bookmarks kept, then copies that file's bytes into
 * the part.
 */
using System.Collections.Generic;
using System.IO;
using System.Net.Mime;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence.FileFormat;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Web.Export.Tools
{
    /// <summary>
    ///     Same as the SaveDxp export tool except that we keep markings. Needed for things like exporting and importing
    ///     documents.
    /// </summary>
    internal sealed class SaveDxpTool : ExportTool<Document>
    {
        public SaveDxpTool(Framework.License.ILicensedFeature requiredLicense) : base(requiredLicense)
        {
        }

        internal override bool UseLightTheme => false;

        /// <summary>
        /// An iterator that yields nothing, so the save runs only when the caller enumerates the
        /// result and is finished once enumeration ends.
        /// </summary>
        protected override IEnumerable<object> ExecuteCore(Document context, ExportResult result)
        {
            var application = ((DocumentNode)context).Context.GetService<AnalysisApplication>();

            // suppress preview updating to avoid GUI glitches
            using (application.LibraryPreview.StartPreviewGeneration())
            {
                var filename = application.DocumentManager.Title + ".dxp";
                var contentType = new ContentType("application/vnd.elteno.dxp");
                var part = result.AddPart(filename, contentType);

                var dataManager = context.Data;

                // The settings are read, changed and assigned back to SaveSettings; this method
                // does not restore the previous value afterwards.
                var dataSaveSettings = dataManager.SaveSettings;
                dataSaveSettings.KeepMarkingsTagsAndBookmarks = true;
                dataManager.SaveSettings = dataSaveSettings;

                var saveSettings = new DocumentSaveSettings(Framework.Persistence.SaveMode.SaveCopy, Internal.DocumentLocationType.Export, application.GetService<PreferenceManager>());

                var persistenceManager = application.GetService<Framework.Persistence.PersistenceManager>();
                var fileMetadata = default(FileMetadata);
                // The temp file is opened and copied inside this block, before disposables is
                // disposed.
                using (var disposables = new Internal.Disposables())
                {
                    var tempFilePath = persistenceManager.SaveToTempFile(Framework.Persistence.DocumentTypes.Analysis, context, saveSettings, disposables, out fileMetadata);
                    using (var partStream = part.GetStream())
                    using (var tempFileStream = File.OpenRead(tempFilePath))
                    {
                        tempFileStream.CopyContentTo(partStream);
                    }
                }
            }
            yield break;
        }
    }
}
