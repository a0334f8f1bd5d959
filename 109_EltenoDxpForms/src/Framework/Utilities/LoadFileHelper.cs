using log4net;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Forms.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Security;
using System.Text;
using System.Windows.Forms;


namespace Elteno.Dxp.Forms.Framework.Utilities
{
    /// <summary>
    /// Provides methods that help loading files.
    /// </summary>
    internal static class LoadFileHelper
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(LoadFileHelper));

        #region Loading files

        internal class LoadCallbackParameters
        {
            private string filename;
            public string Filename
            {
                get { return filename; }
                set { filename = value; }
            }

            private int filterIndex;
            public int FilterIndex
            {
                get { return filterIndex; }
                set { filterIndex = value; }
            }

            private bool success;
            public bool Success
            {
                get { return success; }
                set { success = value; }
            }

            private LoadCallbackParameters()
            {
                success = true;
            }

            public LoadCallbackParameters(string filename, int filterIndex = -1)
                : this()
            {
                this.filename = filename;
                this.filterIndex = filterIndex;
            }
        }

        internal delegate void LoadCallback(LoadCallbackParameters parameters);

        /// <summary>
        /// Provides generic code for loading files.
        /// </summary>
        /// <param name="filename">The filename of the file to open.</param>
        /// <param name="callback">The callback for loading the file.</param>
        /// <param name="owningForm">The owning form.</param>
        /// <returns><b>true</b> if loading succeeded; else <b>false</b>.</returns>
        internal static bool LoadFile(string filename, LoadCallback callback, Form owningForm = null)
        {
            // Wraps the name with the default filter index of -1, which marks that no dialog
            // filter was chosen.
            LoadCallbackParameters parameters = new LoadCallbackParameters(filename);
            return LoadFile(callback, parameters, owningForm);
        }

        /// <summary>
        /// Validates the path first and shows the user any problem, then runs the callback. Returns
        /// true only when the callback finishes and leaves Success set to true.
        /// </summary>
        private static bool LoadFile(LoadCallback callback, LoadCallbackParameters parameters, Form owningForm = null)
        {
            // The file name is read through a delegate so the same check can be reused by the
            // dialog's FileOk handler, where the name is only known at that point.
            if (!IsFilenameValidForLoad(delegate { return parameters.Filename; }, true, owningForm))
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug(Localization.FormatInvariant("File '{0}' is not valid for load operation.", parameters.Filename));
                }

                return false;
            }

            try
            {
                // The callback reports a failure it has already handled by setting Success to
                // false rather than throwing.
                callback(parameters);
                return parameters.Success;
            }
            catch (CanceledException)
            {
                return false;
            }
            catch (Exception e)
            {
                // Check if an inner call has thrown a cancel operation exception
                if (ExceptionHelper.IsOfType(typeof(CanceledException), e))
                {
                    return false;
                }
                if (ExceptionHelper.IsOfType(typeof(PromptCanceledException), e))
                {
                    return false;
                }

                // Shows the inner exception when there is one, so the dialog gives the underlying
                // cause rather than the wrapper.
                if (ExceptionHelper.IsOfType(typeof(InvalidOperationException), e))
                {
                    ErrorDialog.ShowDialog(ProductConstants.ProductCaption, string.Empty, e.InnerException ?? e, owningForm);
                    return false;
                }

                // Only the bare file name is passed on for the message text, not the full path.
                string fileName = Path.GetFileName(parameters.Filename);
                // Exceptions that produce no user message are rethrown with their original stack,
                // so unknown failures still reach the caller.
                if (!TryHandleFileOpenException(e, fileName, owningForm))
                {
                    // No special handling; rethrow.
                    throw;
                }
            }

            // Reached only after an exception has been handled and shown, so the load counts as
            // failed.
            return false;
        }

        /// <summary>
        /// Tries to handle an exception that will be thrown when trying to open the specified document.
        /// </summary>
        /// <param name="e">The exception to handle.</param>
        /// <param name="fileName">The filename of the document that was to be opened.</param>
        /// <param name="owningForm">The owning form.</param>
        internal static bool TryHandleFileOpenException(Exception e, string fileName, Form owningForm = null)
        {
            // The original exception is kept so the error dialog can show the full chain, while
            // the unwrapped one is used to choose the message.
            Exception origE = e;
            e = ExceptionHelper.Unwrap(e);

            if (log.IsDebugEnabled)
            {
                log.Debug(Localization.FormatInvariant("{0} while loading file.", e.GetType()), e);
            }

            int faultCode;
            // The framework-level message comes first, and the local mapping is used only when it
            // gives nothing.
            string message = FrameworkExceptionHelper.GetMessage(e, fileName, out faultCode);
            if (string.IsNullOrEmpty(message))
            {
                message = GetMessage(e);
            }
            // Returns true only when a message was shown. A false result tells the caller to
            // rethrow.
            if (!String.IsNullOrEmpty(message))
            {
                InformUserAboutError(message, Resources.LoadFileMessageTitle, origE, owningForm);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Maps the exceptions this helper knows to a user message. Returns null when no message
        /// should be shown, which leads the caller to rethrow.
        /// </summary>
        private static string GetMessage(Exception e)
        {
            // Gives no message, so TryHandleFileOpenException returns false for this type.
            if (ExceptionHelper.IsOfType(typeof(FileLoadException), e))
            {
                return null;
            }
            else if (ExceptionHelper.IsOfType(typeof(Elteno.Dxp.Data.Exceptions.ImportException), e))
            {
                // We get a more specific exception here, when loading IMs. Dig in to get it.
                InformationModelException imeException = e.InnerException as InformationModelException;
                // A validation failure on the inner exception gives the detailed validation text
                // instead of a generic message.
                if (null != imeException && imeException.FaultCode == InformationModelExceptionFaultCode.ValidationError)
                {
                    return imeException.BuildValidationMessage(Resources.ValidateIMDisplayName);
                }
                else if (null != imeException && imeException.FaultCode == InformationModelExceptionFaultCode.Unauthorized)
                {
                    return Resources.IsExUnauthorizedError;
                }
                else
                {
                    // In this generic error message, no info is given since we don't have any good info to show.
                    string errorMessage = ExceptionHelper.GetUserMessage(e);
                    // Falls back to a fixed text so an import failure always shows some message.
                    if (string.IsNullOrEmpty(errorMessage))
                    {
                        errorMessage = Resources.OpenFailureDataSourceUnknown;
                    }
                    return errorMessage;
                }
            }
            return null;

        }

        /// <summary>
        /// Provides generic code for loading files using File Browser dialog.
        /// </summary>
        /// <param name="dialogTitle">The title of the kind of file to open (e.g. Analysis file).</param>
        /// <param name="filter">The filter to use in the File Browser dialog.</param>
        /// <param name="defaultExtension">The default extension to use (if any).</param>
        /// <param name="initialDirectory">The initial directory that the File Browser dialog should show.</param>
        /// <param name="initialFileName">The initial file name to use in the File Browser dialog.</param>
        /// <param name="callback">The callback for loading the file.</param>
        /// <param name="owningForm">The owning form.</param>
        /// <returns><b>true</b> if loading succeeded; else <b>false</b>.</returns>
        internal static bool LoadFile(string dialogTitle, string filter, string defaultExtension, string initialDirectory, string initialFileName, LoadCallback callback, Form owningForm = null)
        {
            return LoadFile(dialogTitle, filter, defaultExtension, initialDirectory, initialFileName, callback, string.Empty, owningForm);
        }

        /// <summary>
        /// Provides generic code for loading files using File Browser dialog.
        /// </summary>
        /// <param name="dialogTitle">The title of the kind of file to open (e.g. Analysis file).</param>
        /// <param name="filter">The filter to use in the File Browser dialog.</param>
        /// <param name="defaultExtension">The default extension to use (if any).</param>
        /// <param name="initialDirectory">The initial directory that the File Browser dialog should show.</param>
        /// <param name="initialFileName">The initial file name to use in the File Browser dialog.</param>
        /// <param name="callback">The callback for loading the file.</param>
        /// <param name="helpKeyword">The Help Keyword to use when invoking F1 help over the File Browser dialog.</param>
        /// <param name="owningForm">The owning form.</param>
        /// <returns><b>true</b> if loading succeeded; else <b>false</b>.</returns>
        internal static bool LoadFile(string dialogTitle, string filter, string defaultExtension, string initialDirectory, string initialFileName, LoadCallback callback, string helpKeyword, Form owningForm = null)
        {
            // Checked before the dialog opens, so a missing callback fails before the user picks a
            // file.
            Robustness.ValidateArgumentNotNull("callback", callback);

            bool success = true;
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = filter;
            dlg.DefaultExt = defaultExtension;
            dlg.Title = dialogTitle;
            dlg.InitialDirectory = initialDirectory;
            dlg.FileName = initialFileName;
            dlg.AddExtension = true;
            // Puts the process working directory back after the dialog closes, so browsing does
            // not change relative path resolution.
            dlg.RestoreDirectory = true;
            dlg.DereferenceLinks = true;
            dlg.ValidateNames = true;
            dlg.CheckPathExists = true;

            // Checks the chosen file while the dialog is still open, so the user can correct an
            // invalid choice without the dialog closing.
            dlg.FileOk += dlg_FileOk;

            if (ShowDialog(dlg, helpKeyword) == DialogResult.OK)
            {
                // The filter index is passed on so the callback can tell which file type the user
                // selected.
                LoadCallbackParameters parameters = new LoadCallbackParameters(dlg.FileName, dlg.FilterIndex);
                success = LoadFile(callback, parameters, owningForm);
            }
            else
            {
                // A dialog closed without OK counts as a failed load.
                success = false;
            }

            // Removes the handler so the dialog keeps no reference to it.
            dlg.FileOk -= dlg_FileOk;

            return success;
        }

        /// <summary>
        /// Shows the dialog with F1 help pointed at the given keyword, then puts back the main
        /// form's earlier help settings. The restore runs only when ShowDialog returns normally.
        /// </summary>
        private static DialogResult ShowDialog(CommonDialog dialog, string helpKeyword)
        {
            MainForm mainForm = MainForm.Current;
            HelpProvider help = mainForm.HelpProvider;
            HelpNavigator prevNavigator = help.GetHelpNavigator(mainForm);
            string prevKeyword = help.GetHelpKeyword(mainForm);
            // The keyword is read as a topic id while the dialog is open.
            help.SetHelpNavigator(mainForm, HelpNavigator.TopicId);
            help.SetHelpKeyword(mainForm, helpKeyword);
            DialogResult result = dialog.ShowDialog(mainForm);
            help.SetHelpNavigator(mainForm, prevNavigator);
            help.SetHelpKeyword(mainForm, prevKeyword);

            return result;
        }

        private static void dlg_FileOk(object sender, CancelEventArgs e)
        {
            OpenFileDialog dlg = sender as OpenFileDialog;


            // Setting Cancel keeps the dialog open. The prompt has no owning form here, because
            // the dialog itself is on screen.
            e.Cancel = !IsFilenameValidForLoad(delegate { return dlg.FileName; }, true);
        }

        /// <summary>
        /// Check if the specifed filename is valid for the operation.
        /// </summary>
        /// <param name="callback">Callback to retrieve the file name.</param>
        /// <param name="promptUser">True if a message box should be shown if there is a problem.</param>
        /// <param name="owningForm">Form owning all possible dialogs.</param>
        /// <returns>True if the file name is valid.</returns>
        public static bool IsFilenameValidForLoad(RetrieveFileNameCallback callback, bool promptUser, Form owningForm = null)
        {
            bool valid = true;
            DirectoryInfo dInfo = null;
            string filename = null;

            try
            {
                filename = callback();
                if (string.IsNullOrEmpty(filename))
                {
                    if (promptUser)
                    {
                        InformUserAboutError(Resources.LoadFileInvalidPath, Resources.LoadFileMessageTitle, owningForm);
                    }

                    return false;
                }

                // DirectoryInfo is used only to parse the path into its root and parent. It throws
                // on malformed or over-long paths, and the handlers below map those to messages.
                dInfo = new DirectoryInfo(filename);
            }
            catch (PathTooLongException)
            {
                if (promptUser)
                {
                    InformUserAboutError(Resources.LoadFilePathTooLong, Resources.LoadFileMessageTitle, owningForm);
                }

                return false;
            }
            catch (NotSupportedException)
            {
                if (promptUser)
                {
                    InformUserAboutError(Resources.LoadFileInvalidPath, Resources.LoadFileMessageTitle, owningForm);
                }

                return false;
            }
            catch (ArgumentException)
            {
                // Old class can throw ArgumentException from DirectoryInfo, newer produce NotSupportedException.
                if (promptUser)
                {
                    InformUserAboutError(Resources.LoadFileInvalidPath, Resources.LoadFileMessageTitle, owningForm);
                }

                return false;
            }
            catch (SecurityException)
            {
                if (promptUser)
                {
                    InformUserAboutError(FrameworkExceptionHelper.LoadFileNoPermissions, Resources.LoadFileMessageTitle, owningForm);
                }

                return false;
            }

            // The drive is checked before the folder so a missing drive gets its own message
            // rather than a missing-folder message.
            if (!dInfo.Root.Exists)
            {
                if (promptUser)
                {
                    InformUserAboutError(Localization.Format(Resources.LoadFileInvalidDrive, dInfo.Root), Resources.LoadFileMessageTitle, owningForm);
                }

                valid = false;
            }
            else if (filename.Length > 255)
            {
                if (promptUser)
                {
                    InformUserAboutError(Resources.LoadFilePathTooLong, Resources.LoadFileMessageTitle, owningForm);
                }

                valid = false;
            }
            else if (dInfo.Parent == null || !dInfo.Parent.Exists)
            {
                if (promptUser)
                {
                    InformUserAboutError(Localization.Format(Resources.LoadFileDirecoryMissing, filename), Resources.LoadFileMessageTitle, owningForm);
                }

                valid = false;
            }
            else if (!File.Exists(filename))
            {
                if (promptUser)
                {
                    InformUserAboutError(Localization.Format(Resources.LoadFileFileMissing, filename), Resources.LoadFileMessageTitle, owningForm);
                }

                valid = false;
            }

            return valid;
        }

        /// <summary>
        /// Delegate for callbacks to retrieve a file path.
        /// </summary>
        /// <returns>The file path to retrieve.</returns>
        public delegate string RetrieveFileNameCallback();

        #endregion

        #region Prompt helpers

        /// <summary>
        /// Prompt the user will a question and asks for a input of yes or no.
        /// </summary>
        /// <param name="question"></param>
        /// <returns>The answer given by the user.</returns>
        private static DialogResult AskUserYesNo(string question, string messageBoxTitle)
        {
            return MessageBox.Show(question, messageBoxTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
        }

        /// <summary>
        /// The owningForm parameter is not passed on, so the prompt service chooses the owner.
        /// </summary>
        private static void InformUserAboutError(string errorMessage, string messageBoxTitle, Form owningForm)
        {
            MessageBoxPromptModel model = new MessageBoxPromptModel(errorMessage, messageBoxTitle, MessageBoxPromptModel.MessageBoxButtons.OK, MessageBoxPromptModel.MessageBoxIcon.Error, MessageBoxPromptModel.MessageBoxDefaultButton.Button1);
            AnalysisServices.GetService<PromptService>().Prompt(model);
        }

        /// <summary>
        /// Uses the error dialog model so the exception details are shown along with the message.
        /// </summary>
        private static void InformUserAboutError(string errorMessage, string messageBoxTitle, Exception ex, Form owningForm)
        {
            ErrorDialogPromptModel model = new ErrorDialogPromptModel(messageBoxTitle, errorMessage, ex);
            AnalysisServices.GetService<PromptService>().Prompt(model);
        }

        #endregion

        #region File types

        /// <summary>
        /// Returns the file extension filter for the specified file extensions
        /// </summary>
        /// <param name="types">The file types to get filter for</param>
        /// <param name="includeAll"><b>true</b> to include an all entry; otherwise <b>false</b>.</param>
        /// <param name="pm">The persistence manager to use</param>
        /// <returns>A string containing the file filter.</returns>
        internal static string GetFileExtensionFilter(DocumentTypes types, bool includeAll, UserLevelPersistenceManager pm)
        {
            StringBuilder sb = new StringBuilder();

            Dictionary<string, int> descriptions = new Dictionary<string, int>();
            List<string> descriptionsOrdered = new List<string>();
            List<List<string>> extensions = new List<List<string>>();

            // Dictionary used only as a set, because the value is ignored. The ordered list keeps
            // the first-seen order.
            Dictionary<string, int> allExtensions = new Dictionary<string, int>();
            List<string> allExtensionsOrdered = new List<string>();

            foreach (SupportedFileExtension sfe in pm.GetSupportedExtensions(types))
            {
                int index = 0;
                if (!descriptions.TryGetValue(sfe.Description, out index))
                {
                    index = descriptionsOrdered.Count;
                    descriptions.Add(sfe.Description, index);
                    descriptionsOrdered.Add(sfe.Description);
                    extensions.Add(new List<string>());
                }
                foreach (string ext in sfe.GetExtensions())
                {
                    if (!extensions[index].Contains(ext))
                    {
                        extensions[index].Add(ext);
                    }
                    if (!allExtensions.ContainsKey(ext))
                    {
                        allExtensions.Add(ext, 0);
                        allExtensionsOrdered.Add(ext);
                    }
                }
            }

            for (int i = 0; i < descriptionsOrdered.Count; i++)
            {
                StringBuilder curExtensions = new StringBuilder();
                foreach (string ext in extensions[i])
                {
                    if (curExtensions.Length > 0)
                    {
                        curExtensions.Append(";");
                    }
                    curExtensions.AppendFormat("*.{0}", ext);
                }
                if (sb.Length > 0)
                {
                    sb.Append("|");
                }
                sb.AppendFormat("{0} ({1})|{1}", descriptionsOrdered[i], curExtensions.ToString());
            }

            // The all-files entry is put first, so a default filter index of 1 selects it. It is
            // left out when there are no extensions, so no empty pattern is produced.
            if (includeAll)
            {
                StringBuilder allExtList = new StringBuilder();
                foreach (string ext in allExtensionsOrdered)
                {
                    if (allExtList.Length > 0)
                    {
                        allExtList.Append(";");
                    }
                    allExtList.AppendFormat("*.{0}", ext);
                }
                if (allExtList.Length > 0)
                {
                    allExtList.Insert(0, Resources.AllSupportedFilesFilterDescription + "|");
                    // The trailing separator joins the all-files entry to the entries that follow.
                    // If sb is empty, the result ends with "|".
                    allExtList.Append("|");
                    sb.Insert(0, allExtList.ToString());
                }
            }
            return sb.ToString();
        }

        #endregion
    }
}
