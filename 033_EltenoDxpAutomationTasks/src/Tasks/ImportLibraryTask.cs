/*
 * Imports library items from an exported archive file into a library folder and waits for the
 * import job to finish. ExecuteCore checks the required properties and resolves LibraryFolder to a
 * folder id. It maps TypeOfItems to an import operation key, reads an optional timeout preference,
 * and normalizes the file name before starting the import. The import runs with replace conflict
 * resolution inside an HttpOperationContext scope, and the wait ends either in completion with a
 * success flag or in a timeout. Failed checks and the exception types caught here are logged and
 * returned as a failed status.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using log4net;
using Elteno.Dxp.Automation.Extension;
using Elteno.Dxp.Automation.Framework;
using Elteno.Dxp.Automation.Tasks.Properties;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services.Http;

namespace Elteno.Dxp.Automation.Tasks.Tasks
{
    /// <summary>
    /// Imports items from a file to the library.
    /// </summary>
    [XmlRoot(Namespace = "urn:tibco:elteno.dxp.automation.tasks")]
    [EltenoInternalAttribute]
    public sealed class ImportLibraryTask : TaskBase
    {
        /// <summary>
        /// Appended to the expanded file name unless it already ends with it, compared ordinally:
        /// "exports/lib" becomes "exports/lib.part0.zip", while "a.PART0.ZIP" does not match and
        /// becomes "a.PART0.ZIP.part0.zip".
        /// </summary>
        private const string ExportFileExtension = ".part0.zip";

        /// <summary>
        /// Used when the timeout preference is absent, empty or unparseable; it is multiplied by
        /// 1000 before the wait, so 300 seconds becomes 300000 milliseconds.
        /// </summary>
        private const long DefaultTimeoutSeconds = 300;

        /// <summary>
        /// Create a new ImportLibraryTask.
        /// </summary>
        public ImportLibraryTask()
            : base(Resources.ImportLibraryTitle, Resources.ImportLibraryDescription, true)
        {
        }

        /// <summary>
        /// The name of the import file.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// The library folder to import the items to.
        /// </summary>
        public string LibraryFolder { get; set; }

        /// <summary>
        /// The type of items to import.
        /// </summary>
        public string TypeOfItems { get; set; }

        /// <summary>
        /// Whether permissions should be imported.
        /// </summary>
        public bool IncludePermissions { get; set; }

        /// <summary>
        /// Whether empty folders should be ignored.
        /// </summary>
        public bool IgnoreEmptyFolders { get; set; }

        /// <inheritdoc/>
        protected override TaskExecutionStatus ExecuteCore(TaskExecutionContext context)
        {
            ILog log = LogManager.GetLogger(typeof(ImportLibraryTask));
            // LibraryFolder may be null and is not checked here; a null folder becomes an empty
            // path below.
            if (string.IsNullOrEmpty(FileName) || string.IsNullOrEmpty(TypeOfItems))
            {
                var errorMessage = Localization.Format(Resources.ImportLibraryEmptyParameter);
                log.Error(errorMessage);
                return new TaskExecutionStatus(false, errorMessage);
            }

            Guid folderId;
            try
            {
                // Backslashes are turned into forward slashes, so "\Team\Reports" is looked up as
                // "/Team/Reports".
                var path = LibraryFolder == null ? string.Empty : LibraryFolder.Replace('\\', '/');
                folderId = Common.GetIdForLibraryPath(context.Application, path, InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Folder));
            }
            catch (ArgumentNullException error)
            {
                log.Error(error);
                return new TaskExecutionStatus(error);
            }
            catch (LibraryException error)
            {
                log.Error(error);
                return new TaskExecutionStatus(error);
            }

            // An empty Guid from the lookup is treated as an unknown folder and ends the task
            // before any import starts.
            if (folderId == Guid.Empty)
            {
                var errorMessage = Localization.Format(Resources.IllegalLibraryFolder, LibraryFolder);
                log.Error(errorMessage);
                return new TaskExecutionStatus(false, errorMessage);
            }

            string typesOfItemsString;
            // Keywords are matched exactly and case-sensitively, so "All" or "analysisFiles" fall
            // to the default branch and fail the task.
            switch (TypeOfItems)
            {
                case ("all"):
                    {
                        typesOfItemsString = "client.import.all_items";
                        break;
                    }
                case ("analysisfiles"):
                    {
                        typesOfItemsString = "client.import.analysis_files";
                        break;
                    }
                case ("im"):
                    {
                        typesOfItemsString = "client.import.information_model";
                        break;
                    }
                case ("datafunctions"):
                    {
                        typesOfItemsString = "client.import.datafunctions";
                        break;
                    }
                case ("colorschemes"):
                {
                    typesOfItemsString = "client.import.colorschemes";
                    break;
                }
                default:
                    {
                        var errorMessage = Localization.Format(Resources.IllegalTypeOfItemsImport, TypeOfItems);
                        log.Error(errorMessage);
                        return new TaskExecutionStatus(false, errorMessage);
                    }
            }

            var timeoutPrefName = "Elteno.Automation.LibraryImport.TimeoutInSeconds";
            long timeoutInSeconds;
            try
            {
                var timeoutStr = context.GetPreference(timeoutPrefName, null);
                // A missing or empty preference gives the default directly; text that is not an
                // integer, such as "5m", or one outside the long range makes the parse throw, and
                // the catch blocks fall back to the default with a warning.
                timeoutInSeconds = string.IsNullOrEmpty(timeoutStr) ? DefaultTimeoutSeconds : long.Parse(timeoutStr, CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                timeoutInSeconds = DefaultTimeoutSeconds;
                log.Warn("The preference " + timeoutPrefName + " is missing, empty, or illegal.");
            }
            catch (OverflowException)
            {
                timeoutInSeconds = DefaultTimeoutSeconds;
                log.Warn("The preference " + timeoutPrefName + " is missing, empty, or illegal.");
            }

            var fullFileName = context.ExpandTags(FileName);
            if (!fullFileName.EndsWith(ExportFileExtension, StringComparison.Ordinal))
            {
                fullFileName += ExportFileExtension;
            }

            try
            {
                log.Debug("Get library manager.");
                InternalLibraryManager libraryManager = Common.GetInternalLibraryManager(context.Application);
                // Without a library manager there is nothing to import into, so this is reported
                // as a server problem in the import.
                if (libraryManager == null)
                {
                    log.Error("No library manager available.");
                    return new TaskExecutionStatus(false, Resources.ServerProblemsInLibraryImport);
                }

                bool ok;
                // The import call and the wait both run inside this scope, which is disposed
                // before the result flag is checked.
                using (HttpOperationContext.Create())
                {
                    log.Debug("Import item.");
                    var jobId = libraryManager.ImportItem(fullFileName, folderId, libraryManager.GetTypesForOperation(typesOfItemsString), IncludePermissions,
                        LibraryImportExportManager.ConflictResolution.Replace, IgnoreEmptyFolders);
                    // A false return means the wait ended by timeout; ok is only acted on when it
                    // returns true, and is checked after the scope ends.
                    if (!Common.WaitForLibraryImportExportToComplete(context.Application, jobId, "Import done", "Problem importing", timeoutInSeconds * 1000, out ok))
                    {
                        var errorMessage = Localization.Format(Resources.TaskTimedOut, Title);
                        log.Error(errorMessage);
                        return new TaskExecutionStatus(false, errorMessage);
                    }
                }

                if (!ok)
                {
                    var errorMessage = Resources.ServerProblemsInLibraryImport;
                    log.Error(errorMessage);
                    return new TaskExecutionStatus(false, errorMessage);
                }
            }
            catch (ArgumentNullException error)
            {
                log.Error(error);
                return new TaskExecutionStatus(error);
            }
            catch (FileNotFoundException)
            {
                // The message names FileName as set on the task, before tag expansion and before
                // the extension is added.
                var errorMessage = Localization.Format(Resources.LibraryExportFileCannotBeOpened, FileName);
                log.Error(errorMessage);
                return new TaskExecutionStatus(false, errorMessage);
            }
            catch (LibraryException error)
            {
                log.Error(error);
                return new TaskExecutionStatus(error);
            }

            // Reached only when the job completed within the timeout and reported success.
            return new TaskExecutionStatus(true);
        }
    }
}
