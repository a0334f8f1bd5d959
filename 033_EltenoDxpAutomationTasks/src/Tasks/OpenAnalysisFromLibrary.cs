/*
 * Opens an analysis stored in the library as the application's current document, found by a
 * tag-expanded path or by the obsolete id. ExecuteCore prepares open settings from the optional
 * configuration block, looks up the item and closes any open document. It then opens the item
 * inside an HttpOperationContext scope. Audit entries are written before and after the open, and a
 * failed-open entry is written when a LibraryException is caught. Failed checks return a failed
 * status with a message.
 */
using System;
using System.IO;
using log4net;
using Elteno.Dxp.Application;
using Elteno.Dxp.Automation.Framework;
using Elteno.Dxp.Automation.Tasks.Properties;
using Elteno.Dxp.Automation.Extension;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Services.Http;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal.Xml;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Automation.Tasks.Tasks
{
    /// <summary>
    /// Opens the specified analysis from the Elteno Library.
    /// </summary>
    [System.Xml.Serialization.XmlRoot(Namespace = "urn:tibco:elteno.dxp.automation.tasks")]
    [EltenoInternalAttribute]
    public sealed class OpenAnalysisFromLibrary : TaskBase
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(OpenAnalysisFromLibrary));

        /// <summary>
        /// Opens an analysis from the library using the specified path and configuration block.
        /// </summary>
        /// <param name="analysisPath">Path to the analysis in the Elteno library.</param>
        /// <param name="configurationBlock">Configuration block to use with the Analysis.</param>
        public OpenAnalysisFromLibrary(string analysisPath, string configurationBlock)
            : this()
        {
            // The parameterless constructor runs first, so title and description are set before
            // these properties.
            AnalysisPath = analysisPath;
            ConfigurationBlock = configurationBlock;
        }

        /// <summary>
        /// Creates an empty OpenAnalysisFromLibrary task.
        /// </summary>
        public OpenAnalysisFromLibrary()
            : base(Resources.OpenAnalysisFromLibraryTitle, Resources.OpenAnalysisFromLibraryDescription, false)
        {
        }

        /// <summary>
        /// The path to the analysis to Download from the library.
        /// </summary>
        public string AnalysisPath { get; set; }

        /// <summary>
        /// The id of the Analysis to Download from the library.
        /// </summary>
        [Obsolete("Use a path to specify an analysis in the library instead of an Id")]
        public string AnalysisId { get; set; }

        /// <summary>
        /// The Configuration block used when opening the Analysis.
        /// </summary>
        public string ConfigurationBlock { get; set; }

        /// <inheritdoc/>
        protected override TaskExecutionStatus ExecuteCore(TaskExecutionContext context)
        {
            var documentOpenSettings = new DocumentOpenSettings();
            
            if (!string.IsNullOrEmpty(ConfigurationBlock))
            {
                try
                {
                    // Tags are expanded before the text becomes the configuration block; an
                    // ArgumentException while expanding or assigning it fails the task, and the
                    // message quotes the unexpanded block.
                    string expandedConfigurationBlock = ConfigurationBlock;
                    expandedConfigurationBlock = context.ExpandTags(expandedConfigurationBlock);
                    documentOpenSettings.ConfigurationBlockText = expandedConfigurationBlock;
                }
                catch (ArgumentException)
                {
                    return new TaskExecutionStatus(false, Localization.Format(Resources.InformationBlockInvalid, AnalysisPath, Environment.NewLine, ConfigurationBlock));
                }
            }

            LibraryItem libraryItem;
            string name;
            // A non-empty AnalysisPath takes precedence; AnalysisId is read only when the path is
            // null or empty, and name keeps whichever identifier was used for the messages below.
            if (!string.IsNullOrEmpty(AnalysisPath))
            {
                var expandedAnalysisPath = context.ExpandTags(AnalysisPath);
                Log.DebugFormat("Download library item from path '{0}'.", expandedAnalysisPath);
                libraryItem = Common.GetLibraryItemFromPath(context.Application, expandedAnalysisPath, LibraryItemType.Analysis);
                name = expandedAnalysisPath;
            }
            else if (!string.IsNullOrEmpty(AnalysisId))
            {
                Log.DebugFormat("Download library item from id '{0}'.", AnalysisId);
                Guid id;
                string errorMessage;
                // Text that does not convert and the empty Guid both end the task, returning
                // whatever message the converter set.
                if (!Common.TryConvertToGuid(AnalysisId, out id, out errorMessage) || id == Guid.Empty)
                {
                    return new TaskExecutionStatus(false, errorMessage);
                }

                libraryItem = Common.GetLibraryItemFromId(context.Application, id, LibraryItemType.Analysis);
                name = AnalysisId;
            }
            else
            {
                Log.Error("No id or path set on task.");
                return new TaskExecutionStatus(false, Localization.Format(Resources.NoAnalysisId, Title));
            }

            if (libraryItem == null)
            {
                Log.ErrorFormat("Libray item with id/path '{0}' could not be found in library.", name);
                return new TaskExecutionStatus(false, Localization.Format(Resources.FileNotFoundInLibrary, name));
            }

            try
            {
                Log.Debug("Close old current document if needed.");
                // The current document is closed before opening, so a refused close leaves it open
                // and nothing new is loaded.
                if (!ClosePreviousDocument(context))
                {
                    Log.Error("Could not close old document.");
                    return new TaskExecutionStatus(false, Resources.CannotCloseDocument);
                }

                Log.Debug("Open new document " + name);
                using (HttpOperationContext.Create())
                {
                    // The start entry is written before Open and the success entry only after it
                    // returns; if Open throws a LibraryException, the catch writes a failed
                    // LibraryAnalysisOpen entry instead, and other exceptions leave only the start
                    // entry.
                    AuditLog(context, ServerLoggerManager.AuditAction.LibraryAnalysisStartOpen, libraryItem, true);
                    // The settings carry the expanded configuration block when one was given,
                    // otherwise their defaults.
                    context.Application.Open(libraryItem, documentOpenSettings);
                    AuditLog(context, ServerLoggerManager.AuditAction.LibraryAnalysisOpen, libraryItem, true);
                }

                return new TaskExecutionStatus(true);
            }
            catch (LibraryException ex)
            {
                Log.Error("Could not open document from library.", ex);
                AuditLog(context, ServerLoggerManager.AuditAction.LibraryAnalysisOpen, libraryItem, false);
                return new TaskExecutionStatus(ex);
            }
        }

        /// <summary>
        /// Records an audit action for the item, passing its id converted by GuidConverter, its
        /// library path and its entry type name as the single-element detail array.
        /// </summary>
        private static void AuditLog(TaskExecutionContext context, ServerLoggerManager.AuditAction action, LibraryItem libraryItem, bool success)
        {
            context.Application.GetService<ServerLoggerManager>().AuditLog(action, success, GuidConverter.Convert(libraryItem.Id), libraryItem.Path,
            new[] { libraryItem.ItemType.LibraryEntryType.ToString() }, true, false);
        }

        /// <summary>
        /// Returns false only when a document is open and Close returns false; with no document it
        /// returns true without calling Close.
        /// </summary>
        private static bool ClosePreviousDocument(TaskExecutionContext context)
        {
            if (context.Application.Document != null && !context.Application.Close())
            {
                return false;
            }

            return true;
        }
    }
}
