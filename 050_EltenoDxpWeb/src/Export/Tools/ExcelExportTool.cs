using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Mime;
using System.Runtime.InteropServices;
using System.Security;
using log4net;
using Microsoft.Win32;
using Elteno.Dxp.Application.Export.Excel;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Web.Export.Tools
{
    /// <summary>
    /// Tool for exporting table visualizations to Excel
    /// </summary>
    internal sealed class ExcelExportTool : ExportTool<VisualContent>
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ExcelExportTool));

        /// <summary>
        /// Indicates whether initialization ignores the export permission of the table.
        /// True disables the permission check.
        /// </summary>
        private readonly bool alwaysAllowExport;

        public ExcelExportTool(bool alwaysAllowExport) : base(LicensedFeatures.ExportData)
        {
            this.alwaysAllowExport = alwaysAllowExport;
        }

        internal override string MenuText => WebControlResources.ExcelExportTableToolMenuText;

        internal override bool SupportsPrompting => true;

        internal override bool UseLightTheme => false;

        protected override IEnumerable<object> ExecuteCore(VisualContent context, ExportResult result)
        {
            if (context is TablePlot table) return Export(table, result);
            if (context is CrossTablePlot crossTable) return Export(crossTable, result);
            if (context is GraphicalTable graphicalTable) return Export(graphicalTable, result);
            if (context is SummaryTable summaryTable) return Export(summaryTable, result);
            return Enumerable.Empty<object>();
        }

        /// <summary>
        /// Returns true if the visual supports exporting and either alwaysAllowExport is enabled or <see cref="IExportableTabularVisualization.EnableDataExport"/> returns true
        /// </summary>
        protected override bool IsEnabledCore(VisualContent context)
        {
            var visual = context as IExportableTabularVisualization;
            return visual != null && (alwaysAllowExport || visual.EnableDataExport);
        }

        protected override bool IsVisibleCore(VisualContent context)
        {
            // Always show the menu item on the right-click menu.  If we don't support export, we will
            // show a disabled menu item.
            return context is IExportableTabularVisualization;
        }

        /// <summary>
        /// Runs as an iterator: each yielded prompt is shown by the caller, and execution resumes
        /// only after the user answers it, so prompt results are read right after each yield.
        /// </summary>
        private static IEnumerable<object> Export<TTabularVisualization>(TTabularVisualization table, ExportResult result)
            where TTabularVisualization : Visualization, IExportableTabularVisualization
        {
            ExcelExportReport report = null;
            string filePath = null;
            Stream outputStream = null;

            // A blank or whitespace title falls back to "workbook.xlsx"; the name is sanitized to
            // at most 100 characters before the suffix is ensured.
            string defaultFileName = InternalIOUtilities.SanitizeFileName(string.IsNullOrWhiteSpace(table.Title) ? "workbook.xlsx" : table.Title, 100);
            defaultFileName = InternalIOUtilities.EnsureFileSuffix(defaultFileName, "xlsx");

            // If the result can't be handled by the framework then display a save-as dialog.
            if (result.CanFrameworkHandleResult)
            {
                // When the framework handles the result, the workbook is written into an export
                // part instead of a local file, so filePath stays null and no later step touches
                // the disk.
                ExportResultPart part = result.AddPart(
                    defaultFileName,
                    new ContentType(@"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet"));
                outputStream = part.GetStream();
            }
            else
            {
                // Remarks: while we'd like to use the savedialog prompt model we don't understand the file extensions and
                // does not allow adding new filters, so we need to do some workarounds, weird

                /// We need the path before we can export the result, and we can't get the path from the save dialog
                /// so we need to handle it directly.

                var saveFilePrompt = new SaveAsDialogPromptModel
                {
                    FileName = defaultFileName,
                    Filter = WebControlResources.ExcelExportTableToolFilter
                };
                // The dialog result is only available after the caller resumes this iterator.
                yield return saveFilePrompt;

                if (saveFilePrompt.Cancelled)
                    yield break;

                filePath = saveFilePrompt.FileName;

                // No file name given, or any other error while opening the file, abort
                Exception exception = null;
                try
                {
                    // An empty name is turned into an IOException subclass so it takes the same
                    // error-dialog path as a failed open.
                    if (string.IsNullOrEmpty(filePath)) throw new FileNotFoundException("Must specify a file name");
                    // FileMode.Create truncates an existing file with the same name.
                    outputStream = File.Open(filePath, FileMode.Create, FileAccess.ReadWrite);
                }
                catch (IOException ex)
                {
                    exception = ex;
                }
                catch (UnauthorizedAccessException ex)
                {
                    exception = ex;
                }
                // The error dialog is yielded outside the try block because C# does not allow
                // yield return inside a try that has catch clauses.
                if (exception != null)
                {               
                    yield return new ErrorDialogPromptModel(WebControlResources.CouldNotSaveFile, exception.GetUserMessage() ?? exception.Message, exception, ErrorDialogPromptModel.Severity.Warning);
                    yield break;
                }
            }

            // Reached with a null stream only if the framework part gave none; nothing is exported
            // then.
            if (outputStream == null)
                yield break;

            // Run the exporting while showing the progress dialog
            var progressService = Elteno.Dxp.Framework.Services.Extensions.RequireService<ProgressService>(table);
            // The stream is disposed before the result is inspected, so the file is complete and
            // closed when it is later unzipped or opened in Excel.
            using (outputStream)
            {
                // If a progress operation is already running, the export runs inside it directly
                // rather than starting a nested progress dialog.
                if (progressService.InProgress)
                {
                    report = ExcelExporter.ExportToExcel(table, outputStream);
                }
                else
                {
                    progressService.ExecuteWithProgress(
                            WebControlResources.ExcelExportTableToolMenuText,
                            WebControlResources.ExcelExportToolProgressDescription,
                            () => report = ExcelExporter.ExportToExcel(table, outputStream));
                }
            }
                
            // Both branches assign report synchronously, so null here means the exporter returned
            // nothing.
            if (report == null)
                throw ExceptionHelper.InvalidOperation("Expected excel report to be created");

            switch (report.Result)
            {
                case ExcelExportReport.Status.Success:
                    // Only Framework can open the result in the browser
                    // so no need to unzip and open
                    if (result.CanFrameworkHandleResult || !RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                        break;

                    if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
                        throw new FileNotFoundException("Excel export result not found", filePath);

                    if (FeatureToggles.ExcelExportAskForUnzip)
                    {
                        // ForcePromptResultNone is set on this debug prompt, so the unzip step
                        // runs only when the prompt reports Yes.
                        var askUnzipPrompt = new MessageBoxPromptModel(
                            "Do you want to unzip " + Path.GetFileName(filePath) + "?",
                            "Unzip Excel file",
                            MessageBoxPromptModel.MessageBoxButtons.YesNo)
                        {
                            ForcePromptResultNone = true
                        };
                        yield return askUnzipPrompt;
                        if (askUnzipPrompt.Result == MessageBoxPromptModel.DialogResult.Yes)
                        {
                            string unzipPath = ExcelDebug.Unzip(filePath);
                            if (!string.IsNullOrEmpty(unzipPath))
                            {
                                Process.Start(unzipPath);
                            }
                        }
                    }

                    // Excel is launched only for .xlsx files, since the user may have typed
                    // another extension in the save dialog.
                    if (string.Equals(Path.GetExtension(filePath), ".xlsx", StringComparison.OrdinalIgnoreCase) && IsExcelInstalled())
                    {
                        try
                        {
                            Process.Start(filePath);
                        } 
                        catch (Win32Exception ex)
                        {
                            log.Warn("Failed to launch Microsoft Excel", ex);
                        }
                    }
                    break;
                case ExcelExportReport.Status.Aborted:
                    // A cancelled export leaves a partial file, which is removed before the
                    // cancellation propagates.
                    if (!string.IsNullOrEmpty(filePath))
                        InternalIOUtilities.TryDeleteFile(filePath, true);
                    throw new ProgressCanceledException();
                case ExcelExportReport.Status.Exception:
                    // report.Exception is expected to be set whenever the status is Exception.
                    yield return new ErrorDialogPromptModel(WebControlResources.ExcelExportToolErrorDialogTitle, report.Exception.GetUserMessage(), report.Exception);
                    yield break;
                default:
                    yield break;
            }

            // Notification happens only on success; every other status exits earlier.
            report.Notify(Elteno.Dxp.Framework.Services.Extensions.RequireService<NotificationService>(table));
        }

        /// <summary>
        /// Returns true if the local machine has Microsoft Excel associated with Excel file types (.xlsx)
        /// </summary>
        private static bool IsExcelInstalled()
        {
            // Returns true only when the .xlsx ProgId opens through excel.exe and the per-user
            // choice, if any, names the same ProgId; any registry access denial yields false.
            try
            {
                // Reference https://technet.microsoft.com/en-us/library/cc179104.aspx

                // The below is just sort of sanity to string verify that Excel is installed in the first place.  Under the assumption that Excel
                // is the program that is opened with .xlsx files, we check the registry for the ProgId associated with .xlsx files.  Then we check
                // that the user has associated .xlsx files with that ProgId using UserChoice and that the ProgId is actually Excel.  If someone
                // has overridden the ProgId, then it won't be Excel.
                using (RegistryKey xlsxKey = OpenRegistryPath(@"HKEY_CLASSES_ROOT\.xlsx"))
                {
                    string xlsxProgId = xlsxKey?.GetValue(string.Empty)?.ToString();
                    if (string.IsNullOrEmpty(xlsxProgId)) return false; //unlikely

                    using (RegistryKey xlsxUserChoice = OpenRegistryPath($@"HKEY_CLASSES_ROOT\{xlsxProgId}\shell\open\command"))
                    {
                        if (xlsxUserChoice == null) return false;
                        string xlsxDefaultOpen = xlsxUserChoice.GetValue(string.Empty)?.ToString() ?? string.Empty;
                        // A plain substring test, so any open command that contains "excel.exe"
                        // anywhere passes.
                        if (xlsxDefaultOpen.IndexOf("excel.exe", StringComparison.OrdinalIgnoreCase) <= -1) return false;
                        log.Info($"Excel is installed with ProgId: {xlsxProgId} and launched using command '{xlsxDefaultOpen}'");
                    }

                    // Check that the user has overridden the system default that some other program is opened, although it should be unlikely
                    // that the user has another app capable of opening .xlsx.
                    using (RegistryKey xlsxUserChoice = OpenRegistryPath(@"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\FileExts\.xlsx\UserChoice"))
                    {
                        // No per-user override means the system association checked above applies.
                        if (xlsxUserChoice == null) return true;

                        string userChoiceProgId = xlsxUserChoice.GetValue("ProgId")?.ToString();
                        log.Info($"The user has associated .xlsx files with ProgId: {userChoiceProgId}");
                        return string.Equals(xlsxProgId, userChoiceProgId, StringComparison.OrdinalIgnoreCase);
                    }
                }
            }
            catch (SecurityException)
            {
                // Intentionally left empty.  It's not possible to check the registry
            }

            return false;
        }

        /// <summary>
        /// Only HKEY_CURRENT_USER and HKEY_CLASSES_ROOT are recognized; any other root leaves key
        /// null and the method returns null. Intermediate subkeys opened along the path are not
        /// disposed; only the returned key is owned by the caller.
        /// </summary>
        private static RegistryKey OpenRegistryPath(string registryPath)
        {
            string[] pathPart = registryPath.Split('\\');
            if (pathPart.Length == 0) return null;

            RegistryKey key = null;
            string root = pathPart[0].ToUpperInvariant();
            switch (root)
            {
                case "HKEY_CURRENT_USER":
                    key = Registry.CurrentUser;
                    break;
                case "HKEY_CLASSES_ROOT":
                    key = Registry.ClassesRoot;
                    break;
            }
            foreach (string subKey in pathPart.Skip(1))
            {
                // A missing subkey yields null, and the null-conditional keeps every later step
                // null.
                key = key?.OpenSubKey(subKey);
            }
            return key;
        }
    }
}
