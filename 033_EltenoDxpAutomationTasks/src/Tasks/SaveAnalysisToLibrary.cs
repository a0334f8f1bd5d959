using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Automation.Extension;
using Elteno.Dxp.Automation.Framework;
using Elteno.Dxp.Automation.Tasks.Properties;
using Elteno.Dxp.Application;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Automation.Tasks.Tasks
{
    /// <summary>
    /// Represents a task for saving an analysis to library.
    /// </summary>
    [XmlRoot(Namespace = "urn:tibco:elteno.dxp.automation.tasks"), EltenoInternal]
    public sealed class SaveAnalysisToLibrary : TaskBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SaveAnalysisToLibrary"/> class.
        /// </summary>
        /// <param name="libraryPath">The path of the library.</param>
        /// <param name="embedData">Whether data should be embedded or not.</param>
        public SaveAnalysisToLibrary(string libraryPath, bool embedData)
            : this()
        {
            // This constructor turns description and keywords into empty strings; the
            // parameterless one leaves them null.
            this.LibraryPath = libraryPath;
            this.EmbedData = embedData;
            this.AnalysisDescription = string.Empty;
            this.Keywords = string.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SaveAnalysisToLibrary"/> class.
        /// </summary>
        public SaveAnalysisToLibrary()
            : base(Resources.SaveAnalysisToLibraryTitle, Resources.SaveAnalysisToLibraryDescription, false)
        {
        }

        /// <summary>
        /// Gets or sets the library path.
        /// </summary>
        /// <remarks>May contain tags.</remarks>
        public string LibraryPath { get; set; }

        /// <summary>
        /// Gets or sets whether data should be embedded or not.
        /// </summary>
        public bool EmbedData { get; set; }

        /// <summary>
        /// Gets or sets whether to delete existing bookmarks prior to saving the analysis.
        /// </summary>
        public bool DeleteExistingBookmarks { get; set; }

        /// <summary>
        /// Gets or sets analysis description for Information Services.
        /// </summary>
        /// <remarks>May contain tags.</remarks>
        public string AnalysisDescription { get; set; }

        /// <summary>
        /// Gets or sets Keywords for Information Services.
        /// </summary>
        /// <remarks>May contain tags.</remarks>
        public string Keywords { get; set; }

        /// <summary>
        /// Executes the task and returns the task execution status.
        /// </summary>
        /// <param name="context">The task execution context.</param>
        /// <returns>Task execution status.</returns>
        protected override TaskExecutionStatus ExecuteCore(TaskExecutionContext context)
        {
            // Without a loaded document there is nothing to save.
            AnalysisApplication application = context.Application;
            if (application.Document == null)
            {
                return new TaskExecutionStatus(false, Resources.NoAnalysisLoaded);
            }

            // Turn on preview generation for the save operation
            using (var _ = application.LibraryPreview.StartPreviewGeneration())
            {
                // Embedding turns off linked data for every table before saving, so the saved file
                // holds the data itself.
                if (this.EmbedData)
                {
                    foreach (DataTableSaveSettings tableSettings in application.Document.Data.SaveSettings.DataTableSettings)
                    {
                        tableSettings.UseLinkedData = false;
                    }

                    // With no SaveAnalysisSettings configured, the data sources are embedded like
                    // data functions by default.
                    if (TaskConfigurationGroup.Instance.SaveAnalysisSettings == null || TaskConfigurationGroup.Instance.SaveAnalysisSettings.ForceUpdateBehaviorManualWhenEmbeddingData)
                    {
                        application.Document.Data.EmbedDataSourceLikeDataFunctions();
                    }
                }

                // Tags are expanded first so the folder and file name come from the resolved path.
                string fileWithTags = context.ExpandTags(this.LibraryPath);

                string folder;
                string file;
                Common.SplitPathIntoFolderAndFile(fileWithTags, out folder, out file);

                bool result;
                try
                {
                    // The target folder must already exist; it is not created.
                    LibraryItem folderItem = Common.GetLibraryItemFromPath(application, folder, LibraryItemType.Folder);
                    if (folderItem == null)
                    {
                        return new TaskExecutionStatus(false, Resources.FolderNotFoundInLibrary.Format(folder));
                    }

                    var libraryMetadataSettings = new LibraryItemMetadataSettings();
                    // Keywords are split on ';' and empty entries are dropped, so "a;;b;" gives
                    // "a" and "b".
                    var keywords = new List<string>(context.ExpandTags(this.Keywords).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                    // Every saved analysis also carries the SavedByASKeyword keyword, whatever was
                    // configured.
                    keywords.Add(Resources.SavedByASKeyword);
                    libraryMetadataSettings.SetKeywords(keywords.ToArray());
                    
                    libraryMetadataSettings.Description = context.ExpandTags(this.AnalysisDescription);
                    DocumentSaveSettings saveSettings = new DocumentSaveSettings(SaveMode.Save, DocumentLocationType.Library, context.Application.GetService<PreferenceManager>()) { DeleteExistingBookmarks = this.DeleteExistingBookmarks };

                    // A null result from SaveAs means the save failed and is reported below with
                    // the expanded path.
                    result = application.SaveAs(folderItem, file, libraryMetadataSettings, saveSettings) != null;
                }
                catch (LibraryException e)
                {
                    // Library and argument errors turn into a failed status; other exceptions pass
                    // to the caller.
                    return new TaskExecutionStatus(e);
                }
                catch (ArgumentException e)
                {
                    return new TaskExecutionStatus(e);
                }

                if (!result)
                {
                    return new TaskExecutionStatus(false, Resources.CannotSaveToLibrary.Format(fileWithTags));
                }

                return new TaskExecutionStatus(true);
            }
        }
    }
}
