using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security;
using System.Windows.Forms;
using log4net;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Framework.Utilities
{
    /// <summary>
    /// Helper class for standard save dialogs to encapsulate common boiler plate code
    /// </summary>
    internal static class SaveFileHelper
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SaveFileHelper));

        /// <summary>
        /// Saves a file with a callback.
        /// </summary>
        /// <param name="filename">The filename to save to.</param>
        /// <param name="saveDelegate">The save delegate.</param>
        /// <param name="deleteFileOnFailure">A flag indicating whether the file should be deleted or not.</param>
        /// <returns><code>true</code> if the file was saved successfully, <code>false</code> otherwise.</returns>
        internal static bool SaveFile(string filename, SaveCallback saveDelegate, bool deleteFileOnFailure)
        {
            var parameters = new SaveCallbackParameters(filename);
            return SaveFile(saveDelegate, parameters, deleteFileOnFailure);
        }

        /// <summary>
        /// Saves a file with a callback.
        /// </summary>
        /// <param name="filename">The filename to save to.</param>
        /// <param name="saveDelegate">The save delegate.</param>
        /// <returns><code>true</code> if the file was saved successfully, <code>false</code> otherwise.</returns>
        internal static bool SaveFile(string filename, SaveCallback saveDelegate)
        {
            var parameters = new SaveCallbackParameters(filename);
            return SaveFile(saveDelegate, parameters, true);
        }

        /// <summary>
        /// Saves a file with a supplied <see cref="SaveFileHelper.SaveCallback"/> callback function.
        /// </summary>
        /// <param name="callback">The callback method to use for saving the file.</param>
        /// <param name="parameters">The SaveCallbackParameters that tell which filename was used.</param>
        /// <param name="deleteFileOnFailure">A flag indicating whether the file should be deleted or not.</param>
        /// <returns><code>true</code> if the file was saved successfully, <code>false</code> otherwise.</returns>
        private static bool SaveFile(SaveCallback callback, SaveCallbackParameters parameters, bool deleteFileOnFailure)
        {
            // Starts as true so that a callback which leaves Success untouched counts as a saved
            // file; the catch block is the only place that sets it to false.
            bool fileIsSaved = true;
            // Checking whether we can save the file to selected path
            if (!IsFilenameValidForSave(parameters.Filename, true))
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("File " + parameters.Filename + " is not valid for save operation.");
                }
                return false;
            }

            // Tracks whether the Hidden bit was cleared here, so that the finally block puts it
            // back only in that case and never hides a file that was visible before the save.
            bool changedAttributes = false;
            var attrib = FileAttributes.Normal;
            try
            {
                if (File.Exists(parameters.Filename))
                {
                    attrib = File.GetAttributes(parameters.Filename);
                    if ((attrib & FileAttributes.ReadOnly) != 0)
                    {
                        InformUserAboutError(Localization.Format(Resources.SaveFileReadOnly, Path.GetFileName(parameters.Filename)), Resources.SaveFileMessageTitle);
                        return false;
                    }
                    // The hidden attribute is cleared before the callback runs because opening a
                    // hidden file for overwrite can fail; the finally block adds it back whatever
                    // the outcome.
                    if ((attrib & FileAttributes.Hidden) != 0)
                    {
                        // Remove the hidden attribute to write the file.
                        attrib = attrib & ~FileAttributes.Hidden;
                        File.SetAttributes(parameters.Filename, attrib);
                        changedAttributes = true;
                    }
                }

                #region Do the save

                try
                {
                    callback(parameters);
                    fileIsSaved = parameters.Success;
                }
                catch (Exception ex)
                {
                    fileIsSaved = false;
                    // Unwrapping lets exceptions wrapped by reflection or other layers be
                    // classified by their inner type rather than by the wrapper.
                    var exception = ExceptionHelper.Unwrap(ex);
                    if (exception is FileLoadException)
                    {
                        log.Debug("FileLoadException while saving.", exception);
                        // FileLoadException derives from IOException, so it has to be tested first
                        // or the IOException branch would swallow it; it is rethrown to the caller
                        // unchanged.
                        throw;
                    }
                    else if (exception is IOException || exception is SerializationException)
                    {
                        log.Debug("IOException while saving.", exception);
                        // The HRESULT tells sharing and lock violations and a full disk apart from
                        // other IO failures, which all share the IOException type.
                        int errorCode = Marshal.GetHRForException(exception);
                        string userMessage;
                        switch (errorCode)
                        {
                            case -2147024864:
                            // Only in this locked-file case is the partly written file kept even
                            // when deleteFileOnFailure is set.
                            case -2147024863:
                                {
                                    // The file is already in use
                                    userMessage = Localization.Format(Resources.SaveFileLocked, Path.GetFileName(parameters.Filename));
                                    break;
                                }
                            // A full disk is rethrown without a message box and without deleting
                            // the file, so the caller decides how to report it.
                            case -2147024738:
                                {
                                    // Not enough space on device
                                    throw;
                                }
                            default:
                                {
                                    // Partial output is deleted only for IO errors that reach the
                                    // default case; the other handled exception types keep
                                    // whatever the callback wrote.
                                    if (deleteFileOnFailure)
                                    {
                                        InternalIOUtilities.TryDeleteFile(parameters.Filename);
                                    }
                                    userMessage = Localization.Format(Resources.SaveFileUnknownError, Path.GetFileName(parameters.Filename));
                                    break;
                                }
                        }
                        InformUserAboutError(userMessage, Resources.SaveFileMessageTitle, exception);
                    }
                    else if (exception is UnauthorizedAccessException)
                    {
                        log.Debug("UnauthorizedAccessException while saving.", exception);
                        InformUserAboutError(Resources.SaveFileNoPermissions, Resources.SaveFileMessageTitle);
                    }
                    else if (exception is InvalidOperationException)
                    {
                        log.Debug("InvalidOperationException while saving.", exception);
                        InformUserAboutError(Localization.Format(Resources.SaveFileUnknownError, Path.GetFileName(parameters.Filename)), Resources.SaveFileMessageTitle, exception);
                    }
                    else if (exception is OutOfMemoryException)
                    {
                        log.Debug("OutOfMemoryException while saving.", exception);
                        InformUserAboutError(Resources.SaveFileOutOfMemory, Resources.SaveFileMessageTitle);
                    }
                    else
                    {
                        // Exception types not listed above propagate, and the finally block still
                        // restores the hidden attribute.
                        throw;
                    }
                }

                #endregion
            }
            finally
            {
                if (changedAttributes)
                {
                    // Restore the attributes
                    attrib = attrib | FileAttributes.Hidden;
                    try
                    {
                        File.SetAttributes(parameters.Filename, attrib);
                    }
                    catch (IOException e)
                    {
                        // Failing to restore the attribute is logged only, so it cannot replace
                        // the save result or an exception already in flight.
                        log.Debug("Could not restore file attributes.", e);
                    }
                }
            }


            return fileIsSaved;
        }

        /// <summary>
        /// The signature of the callback function used by the <see cref="SaveFileHelper.SaveFile(SaveFileHelper.SaveCallback, SaveFileHelper.SaveCallbackParameters, bool)"/> method.
        /// </summary>
        internal delegate void SaveCallback(SaveCallbackParameters parameters);

        /// <summary>
        /// Helper Class for passing necessary parameters to a <see cref="SaveFileHelper.SaveCallback"/> function.
        /// </summary>
        internal class SaveCallbackParameters
        {
            private string filename;
            private int filterIndex;
            private bool success;

            /// <summary>
            /// Gets or sets the filename.
            /// </summary>
            /// <value>The filename.</value>
            public string Filename { get { return filename; } set { filename = value; } }

            /// <summary>
            /// Gets the selected filter index.
            /// </summary>
            /// <value>The filter index.</value>
            public int FilterIndex { get { return filterIndex; } set { filterIndex = value; } }

            /// <summary>
            /// Gets or sets a value indicating whether the operation was successful or not.
            /// </summary>
            /// <value>
            /// <c>true</c> if the operation was successful; otherwise, <c>false</c>.
            /// </value>
            public bool Success { get { return success; } set { success = value; } }

            private SaveCallbackParameters()
            {
                // Success defaults to true, so callbacks report failure by clearing it.
                success = true;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="SaveCallbackParameters"/> class.
            /// </summary>
            /// <param name="filename">The filename.</param>
            /// <param name="filterIndex">The filter index.</param>
            public SaveCallbackParameters(string filename, int filterIndex)
                : this()
            {
                this.filename = filename;
                this.filterIndex = filterIndex;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="SaveCallbackParameters"/> class.
            /// </summary>
            /// <param name="filename">The filename.</param>
            public SaveCallbackParameters(string filename)
                : this()
            {
                this.filename = filename;
                // -1 marks parameters that did not come from a dialog; dialog filter indices start
                // at 1.
                this.filterIndex = -1;
            }
        }

        /// <summary>
        /// Cleans the file name.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>The cleaned file name, possibly empty.</returns>
        internal static string CleanFileName(string fileName)
        {
            if (fileName == null)
                return string.Empty;

            string cleanedName = fileName;
            // The name is cut to 255 characters before replacing and trimming, so the result can
            // be shorter than 255 once trailing spaces are removed.
            if (cleanedName.Length > 255)
                cleanedName = cleanedName.Substring(0, 255);
            string charsUnsafeOnUnix = "\\/:*?\"<>|";
            for (int i = 0; i < charsUnsafeOnUnix.Length; i++)
            {
                char invalidFilenameChar = charsUnsafeOnUnix[i];
                // Each forbidden character becomes a space instead of being dropped, so "a/b"
                // becomes "a b" and does not merge into "ab".
                cleanedName = cleanedName.Replace(invalidFilenameChar, ' ');
            }
            // A name made only of forbidden characters and spaces ends up empty here.
            cleanedName = cleanedName.Trim();
            // Return the possibly empty string if the name was not legal after all.
            return cleanedName;
        }

        /// <summary>
        /// Performs a standard Save-File-Dialog handling.
        /// </summary>
        /// <param name="dialogTitle"><see cref="FileDialog.Title"/>.</param>
        /// <param name="filter"><see cref="SaveFileDialog.Filter"/>.</param>
        /// <param name="defaultExtension"><see cref="SaveFileDialog.DefaultExt"/>.</param>
        /// <param name="initialDirectory"><see cref="SaveFileDialog.InitialDirectory"/>.</param>
        /// <param name="initialFileName"><see cref="SaveFileDialog.FileName"/>.</param>
        /// <param name="appendMissingExtension">A flag indicating whether the file extension should be appended if missing.</param>
        /// <param name="callback">A delegate that will be called when the file will be actually saved.</param>
        /// <returns><c>true</c> if the file was saved, <c>false</c> otherwise.</returns>
        internal static bool SaveFileAs(string dialogTitle, string filter, string defaultExtension, string initialDirectory, string initialFileName, bool appendMissingExtension, SaveCallback callback)
        {
            Robustness.ValidateArgumentNotNull("callback", callback);

            var fileIsSaved = true;
            using (var dlg = new SaveFileDialog())
            {
                dlg.Filter = filter;
                dlg.DefaultExt = defaultExtension;
                dlg.Title = dialogTitle;
                dlg.InitialDirectory = initialDirectory;
                dlg.FileName = CleanFileName(initialFileName);
                // The Tag carries appendMissingExtension into the static FileOk handler, which has
                // no other access to it.
                dlg.Tag = appendMissingExtension;
                // The built-in overwrite prompt is turned off because SaveDialog_FileOk asks its
                // own question, with separate wording for hidden and read-only files.
                dlg.OverwritePrompt = false;
                dlg.AddExtension = true;
                dlg.RestoreDirectory = true;
                dlg.DereferenceLinks = true;
                dlg.ValidateNames = true;
                dlg.CheckPathExists = true;
                dlg.FileOk += SaveDialog_FileOk;

                if (dlg.ShowDialog(MainForm.Current) == DialogResult.OK)
                {
                    var parameters = new SaveCallbackParameters(dlg.FileName, dlg.FilterIndex);
                    // The dialog has already checked and confirmed this path, but SaveFile checks
                    // it again and also refuses read-only files, since the file can change before
                    // the save runs.
                    fileIsSaved = SaveFile(callback, parameters, true);                    
                }
                else
                {
                    fileIsSaved = false;
                }
                // The handler is static, so it is detached explicitly before the dialog is
                // disposed.
                dlg.FileOk -= SaveDialog_FileOk;
            }
            return fileIsSaved;
        }

        /// <summary>
        /// Handles the FileOk event of the save dialog.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
        private static void SaveDialog_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            SaveFileDialog saveDlg = sender as SaveFileDialog;
            e.Cancel = !IsFilenameValidForSave(saveDlg);
            if (e.Cancel)
            {
                return;
            }

            var fileName = saveDlg.FileName;
            // The Tag is set only by SaveFileAs; a dialog without a Tag never has an extension
            // appended.
            if ((saveDlg.Tag != null) && (bool)saveDlg.Tag)
            {
                string userSpecifiedExtension = Path.GetExtension(fileName);
                var selectedExtensions = GetDialogSelectedExtensions(saveDlg);
                // A filter with no extension, or the "*" wildcard, gives nothing to append.
                if ((selectedExtensions.Count > 0) && (!string.IsNullOrEmpty(selectedExtensions[0]))
                    && (!"*".Equals(selectedExtensions[0], StringComparison.OrdinalIgnoreCase)))
                {
                    int i = userSpecifiedExtension.LastIndexOf('.');
                    if (i >= 0)
                    {
                        // Leaves the extension without its dot, for example ".csv" becomes "csv",
                        // to match the filter entries.
                        userSpecifiedExtension = userSpecifiedExtension.Substring(i + 1, userSpecifiedExtension.Length - (i + 1));
                    }

                    if (!selectedExtensions[0].Equals(userSpecifiedExtension, StringComparison.OrdinalIgnoreCase))
                    {
                        // Only the first pattern of the selected filter is used, in lower case:
                        // "report" with the filter "*.TXT;*.LOG" becomes "report.txt".
                        fileName += "." + selectedExtensions[0].ToLowerInvariant();
                        saveDlg.FileName = fileName;
                    }
                }
            }

            // The existence check uses the name after any extension was appended, so the replace
            // prompt refers to the file that will actually be written.
            if (File.Exists(fileName))
            {
                FileAttributes attributes = File.GetAttributes(fileName);
                if ((attributes & FileAttributes.ReadOnly) != 0)
                {
                    InformUserAboutError(Localization.Format(Resources.SaveFileReadOnly, Path.GetFileName(fileName)), saveDlg.Title);
                    e.Cancel = true;
                    return;
                }
                
                else if ((attributes & FileAttributes.Hidden) != 0)
                {
                    // Hidden files get their own confirmation, and the default button is No.
                    if (AskUserYesNo(Resources.SaveFileHiddenReplace, saveDlg.Title) != DialogResult.Yes)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
                else
                {
                    if (AskUserYesNo(Localization.Format(Resources.SaveFileReplace, Path.GetFileName(fileName)), saveDlg.Title) != DialogResult.Yes)
                    {
                        e.Cancel = true;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the dialog selected extensions.
        /// </summary>
        /// <param name="dlg">The save file dialog.</param>
        /// <returns>The extensions of the selected filter.</returns>
        private static List<String> GetDialogSelectedExtensions(SaveFileDialog dlg)
        {
            List<string> selectedExtensions = new List<string>();
            // Filter strings alternate description and pattern, so the patterns of the 1-based
            // FilterIndex n are at index 2n-1: with "Text|*.txt|All|*.*" and index 2, that gives
            // "*.*".
            var temp = dlg.Filter.Split('|');
            if (dlg.FilterIndex > 0)
            {
                foreach (var s in temp[dlg.FilterIndex * 2 - 1].Split(';'))
                {
                    // With multi-dotted extensions, "*.tar.gz" yields "tar.gz"; otherwise it
                    // yields "gz".
                    int i = dlg.SupportMultiDottedExtensions ? s.IndexOf('.') : s.LastIndexOf('.');
                    if (i >= 0)
                    {
                        selectedExtensions.Add(s.Substring(i + 1, s.Length - (i + 1)));
                    }
                }
            }
            return selectedExtensions;
        }

        /// <summary>
        /// Determines whether the file with the specified file name is valid for save.
        /// </summary>
        /// <param name="filename">The file name</param>
        /// <param name="promptUser">Determines whether or not to prompt the user upon errors.</param>
        /// <returns>
        ///   <c>true</c> if the file with the specified name is valid for save; otherwise, <c>false</c>.
        /// </returns>
        internal static bool IsFilenameValidForSave(string filename, bool promptUser)
        {
            // The file name is passed through a callback so that exceptions thrown while reading
            // it are caught and turned into messages along with the path checks.
            var result = IsFilenameValidForSave(() => filename);
            if ((result != null) && promptUser)
            {
                InformUserAboutError(result, Resources.SaveFileMessageTitle);
            }
            return (result == null);
        }

        /// <summary>
        /// Determines whether the SaveFileDialog text is valid for save.
        /// If not, an error message is displayed.
        /// </summary>
        /// <param name="dialog">The <see cref="System.Windows.Forms.SaveFileDialog"/> object.</param>
        /// <returns><c>true</c> if the file name is valid for save, <c>false</c> otherwise.</returns>
        private static bool IsFilenameValidForSave(SaveFileDialog dialog)
        {
            var result = IsFilenameValidForSave(() => dialog.FileName);
            if (result != null)
            {
                InformUserAboutError(result, Resources.SaveFileMessageTitle);
            }
            return (result == null);
        }

        private delegate string RetrieveFileNameCallback();

        /// <summary>
        /// Determines whether the supplied <paramref name="callback"/> returns a file name that is valid to save on.
        /// </summary>
        /// <param name="callback">The <see cref="SaveFileHelper.RetrieveFileNameCallback"/> callback method that returns the file name to check.</param>
        /// <returns><c>null</c> if the file name is valid for save, otherwise an error message.</returns>
        private static string IsFilenameValidForSave(RetrieveFileNameCallback callback)
        {
            // Returns null when the name is valid and a user-facing message when it is not; it
            // never throws for the path errors caught below.
            DirectoryInfo dirInfo = null;
            string fullPath = null;

            try
            {
                fullPath = callback();
                if (string.IsNullOrEmpty(fullPath))
                {
                    return Resources.SaveFileInvalidPath;
                }

                // The DirectoryInfo constructor is what checks the path syntax, length and
                // permissions, which is why the exceptions below are caught here.
                dirInfo = new DirectoryInfo(fullPath);
            }
            catch (PathTooLongException)
            {
                return Resources.SaveFilePathTooLong;
            }
            catch (NotSupportedException)
            {
                return Resources.SaveFileInvalidPath;
            }
            catch (ArgumentException)
            {
                return Resources.SaveFileInvalidPath;
            }
            catch (SecurityException)
            {
                return Resources.SaveFileNoPermissions;
            }

            // The drive is checked before the length, so a missing drive is reported even for an
            // over-long path.
            if (!dirInfo.Root.Exists)
            {
                return Localization.Format(Resources.SaveFileInvalidDrive, dirInfo.Root);
            }

            // This limit applies to the whole path and is separate from the PathTooLongException
            // caught above.
            if (fullPath.Length > 255)
            {
                return Resources.SaveFilePathTooLong;
            }

            // Parent is null for a bare root such as "C:\", so a drive root on its own is rejected
            // as a file name.
            if ((dirInfo.Parent == null) || !dirInfo.Parent.Exists)
            {
                return Localization.Format(Resources.SaveFileDirecoryMissing, fullPath);
            }

            return null;
        }

        /// <summary>
        /// Asks the user a yes no question.
        /// </summary>
        /// <param name="question">The question to ask.</param>
        /// <param name="messageBoxTitle">The title to use for the message box.</param>
        /// <returns>The dialog result.</returns>
        private static DialogResult AskUserYesNo(string question, string messageBoxTitle)
        {
            // No is the default button, so pressing Enter never confirms a replacement by
            // accident.
            return
                MessageBox.Show(question,
                                messageBoxTitle,
                                MessageBoxButtons.YesNo,
                                MessageBoxIcon.Question,
                                MessageBoxDefaultButton.Button2,
                                0);
        }

        /// <summary>
        /// Informs the user about an error.
        /// </summary>
        /// <param name="errorMessage">The error message to display.</param>
        /// <param name="messageBoxTitle">The title to use for the message box.</param>
        private static void InformUserAboutError(string errorMessage, string messageBoxTitle)
        {
            MessageBox.Show(errorMessage, messageBoxTitle,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error,
                            MessageBoxDefaultButton.Button1,
                            0);
        }
        
        /// <summary>
        /// Informs the user about an error.
        /// </summary>
        /// <param name="errorMessage">The error message to display.</param>
        /// <param name="messageBoxTitle">The title to use for the message box.</param>
        /// <param name="ex">The Exception that caused the error.</param>
        private static void InformUserAboutError(string errorMessage, string messageBoxTitle, Exception ex)
        {
            // This overload uses ErrorDialog so that the exception goes with the message, unlike
            // the plain message box overload.
            ErrorDialog.ShowDialog(messageBoxTitle, errorMessage, ex);
        }
        
    }
}
