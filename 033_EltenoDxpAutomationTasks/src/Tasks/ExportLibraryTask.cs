/*
 * Exports items from a library folder to a file by starting a server-side export job and waiting
 * for it to finish. ExecuteCore runs a fixed sequence and stops at the first failing step, logging
 * it and returning a failed status. The steps are: check the required settings, resolve the folder
 * path to an id, map TypeOfItems to an export operation name, read the timeout preference, then
 * start the job and poll it. Only when every step passes does it return success.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using log4net;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Automation.Extension;
using Elteno.Dxp.Automation.Framework;
using Elteno.Dxp.Automation.Tasks.Properties;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services.Http;
using CommonTasks = Elteno.Dxp.Automation.Tasks.Common;

namespace Elteno.Dxp.Automation.Tasks.Tasks
{
    /// <summary>
    /// Task for exporting objects from the Library to a file.
    /// </summary>
    [EltenoInternal]
    [XmlRoot(Namespace = "urn:tibco:elteno.dxp.automation.tasks")]
    public sealed class ExportLibraryTask : TaskBase
    {
        /// <summary>
        /// Fallback used when the timeout preference is absent or cannot be parsed; it is later
        /// multiplied by 1000, so 300 becomes a 300000 ms wait.
        /// </summary>
        private const long DefaultTimeoutSeconds = 300; //5 minutes

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportLibraryTask"/> class.
        /// </summary>
        public ExportLibraryTask()
            : base(Resources.ExportLibraryTitle, Resources.ExportLibraryDescription)
        {
            // Permissions stay out of the export unless the task definition sets this to true.
            this.IncludePermissions = false;
        }

        /// <summary>
        /// Gets or sets FileName.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets LibraryFolder.
        /// </summary>
        public string LibraryFolder { get; set; }

        /// <summary>
        /// Gets or sets TypeOfItems.
        /// </summary>
        public string TypeOfItems { get; set; }

        /// <summary>
        /// Gets or sets IncludePermissions.
        /// </summary>
        public bool IncludePermissions { get; set; }

        /// <summary>
        /// Executes the task with the specified context.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns>If the task succeeded or not.</returns>
        protected override TaskExecutionStatus ExecuteCore(TaskExecutionContext context)
        {
            ILog logger = LogManager.GetLogger(typeof(ExportLibraryTask));

            // FileName and TypeOfItems are required; LibraryFolder may be null and is normalised
            // below instead of being rejected.
            if (string.IsNullOrEmpty(this.FileName) || string.IsNullOrEmpty(this.TypeOfItems))
            {
                string message = Localization.Format(Resources.ExportLibraryEmptyParameter);
                logger.Error(message);
                return new TaskExecutionStatus(false, message);
            }

            Guid libraryFolder;
            try
            {
                // Null becomes an empty string, and backslashes become forward slashes, so
                // "\Reports\Q1" is looked up as "/Reports/Q1".
                string lf = this.LibraryFolder == null ? string.Empty : this.LibraryFolder.Replace('\\', '/');
                // The lookup is restricted to folder items, so a path naming a non-folder item
                // cannot resolve to a usable id.
                libraryFolder = CommonTasks.GetIdForLibraryPath(context.Application, lf, InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Folder));
            }
            catch (ArgumentNullException ex)
            {
                logger.Error(ex);
                return new TaskExecutionStatus(ex);
            }
            catch (LibraryException ex)
            {
                logger.Error(ex);
                return new TaskExecutionStatus(ex);
            }

            // An empty Guid from the lookup means no folder matched; the message shows the path as
            // the user typed it, not the normalised one.
            if (libraryFolder == Guid.Empty)
            {
                string message = Localization.Format(Resources.IllegalLibraryFolder, this.LibraryFolder);
                logger.Error(message);
                return new TaskExecutionStatus(false, message);
            }

            string operation;
            // String switch matching is exact and case-sensitive, so "All" or "IM" fall through to
            // the default error.
            switch (this.TypeOfItems)
            {
                case "all":
                    operation = "client.export.all_items";
                    break;
                case "analysisfiles":
                    operation = "client.export.analysis_files";
                    break;
                case "im":
                    operation = "client.export.information_model";
                    break;
                case "datafunctions":
                    operation = "client.export.datafunctions";
                    break;
                case "colorschemes":
                    operation = "client.export.colorschemes";
                    break;
                default:
                    string message = Localization.Format(Resources.IllegalTypeOfItemsExport, this.TypeOfItems);
                    logger.Error(message);
                    return new TaskExecutionStatus(false, message);
            }

            const string TimeoutPreferenceName = "Elteno.Automation.LibraryExport.TimeoutInSeconds";
            long timeoutInSeconds;
            try
            {
                // A null default lets an unset preference be told apart from a set one; both null
                // and empty select the default timeout.
                string preference = context.GetPreference(TimeoutPreferenceName, null);
                // Parsed with the invariant culture, so "600" always means 600 seconds whatever
                // the machine locale.
                timeoutInSeconds = string.IsNullOrEmpty(preference) ? DefaultTimeoutSeconds : long.Parse(preference, CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                timeoutInSeconds = DefaultTimeoutSeconds;
                logger.Warn("The preference " + TimeoutPreferenceName + " is missing, empty, or illegal.");
            }
            catch (OverflowException)
            {
                timeoutInSeconds = DefaultTimeoutSeconds;
                logger.Warn("The preference " + TimeoutPreferenceName + " is missing, empty, or illegal.");
            }

            // Tags are expanded once here, and the same expanded name is used for the export and
            // for the file-creation error message.
            string fileName = context.ExpandTags(this.FileName);
            try
            {
                logger.Debug("Get library manager.");
                InternalLibraryManager manager = CommonTasks.GetInternalLibraryManager(context.Application);
                if (manager == null)
                {
                    const string message = "No library manager available.";
                    logger.Error(message);

                    // The logged text is the internal detail, while the returned status carries
                    // the user-facing server-problem message.
                    return new TaskExecutionStatus(false, Resources.ServerProblemsInLibraryExport);
                }

                bool successful;

                // Starting the job and waiting for it both happen inside this HTTP operation
                // scope, which is disposed before the job result is checked.
                using (HttpOperationContext.Create())
                {
                    logger.Debug("Export item.");
                    // The returned job id is the handle the wait call uses to poll for completion.
                    Guid jobId = manager.ExportItem(
                        fileName,
                        libraryFolder,
                        manager.GetTypesForOperation(operation),
                        this.IncludePermissions);

                    // The timeout is converted to milliseconds here; a false return means the wait
                    // ended without completion and is reported as a timeout.
                    bool success = CommonTasks.WaitForLibraryImportExportToComplete(
                        context.Application,
                        jobId,
                        "Export done",
                        "Problem exporting",
                        timeoutInSeconds * 1000,
                        out successful);
                    if (!success)
                    {
                        string message = Localization.Format(Resources.TaskTimedOut, this.Title);
                        logger.Error(message);
                        return new TaskExecutionStatus(false, message);
                    }
                }

                // The job finished in time but reported a failure through the out value, which is
                // a different outcome from a timeout.
                if (!successful)
                {
                    string message = Resources.ServerProblemsInLibraryExport;
                    logger.Error(message);
                    return new TaskExecutionStatus(false, message);
                }
            }
            catch (ArgumentNullException ex)
            {
                logger.Error(ex);
                return new TaskExecutionStatus(ex);
            }
            catch (FileNotFoundException)
            {
                // A missing-file exception from the export is reported as the target file being
                // impossible to create.
                string message = Localization.Format(Resources.LibraryExportFileCannotBeCreated, fileName);
                logger.Error(message);
                return new TaskExecutionStatus(false, message);
            }
            catch (LibraryException ex)
            {
                logger.Error(ex);
                return new TaskExecutionStatus(ex);
            }

            return new TaskExecutionStatus(true);
        }
    }
}
