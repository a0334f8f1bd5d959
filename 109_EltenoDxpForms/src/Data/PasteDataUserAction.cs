/*
 * The paste command. A page or visual bookmark on the clipboard takes precedence and is handled by
 * PastePageBookmark. Otherwise the clipboard object is read under a progress dialog and dispatched
 * by type: data sources start an add-data flow, files are opened, library links open an analysis
 * or a library search, and anything else produces a "nothing to paste" message. Failures arrive
 * wrapped in TargetInvocationException; they are unwrapped and mapped to error dialogs by
 * exception type.
 */
using Elteno.Dxp.Forms.Framework.Menu;
using System;
using System.Runtime.InteropServices;
using Elteno.Dxp.Application;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Forms.Application;
using Elteno.Dxp.Forms.Data.Import;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Exceptions;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data
{
    [DoNotUseOutsideAssembly]
    internal sealed class PasteDataUserAction : UserActionHandlerBase
    {
        private readonly string errorDialogTitle;
        private readonly IServiceProvider serviceProvider;
        /// <summary>
        /// Built once here and queried on every enablement check and action, so bookmark handling
        /// shares this handler's service provider.
        /// </summary>
        private readonly PastePageBookmark pastePageBookmark;

        public PasteDataUserAction(IServiceProvider serviceProvider, string errorDialogTitle)
        {
            this.serviceProvider = serviceProvider;
            this.errorDialogTitle = errorDialogTitle;
            pastePageBookmark = new PastePageBookmark(serviceProvider);
        }

        #region UserActionHandlerBase overrides

        protected override bool IsEnabledImpl
        {
            get
            {
                // Pasting needs either a bookmark or valid importable clipboard data. It is also
                // limited to the case where no document is open or the main form is in author
                // mode.
                return
                    (pastePageBookmark.IsEnabled || ClipboardImportManager.ValidDataExists()) &&
                     (serviceProvider.RequireService<AnalysisApplication>().Document == null || MainForm.Current.IsInAuthorMode);
            }
        }

        protected override void HandleActionImpl(object sender, EventArgs e)
        {
            // Bookmarks win over other clipboard content; after handling a bookmark, no data
            // import is attempted.
            if (pastePageBookmark.IsEnabled)
            {
                pastePageBookmark.HandleAction();
                return;
            }

            try
            {
                GetService<ProgressService>().ExecuteWithProgress(
                Resources.ProgressTitle_OpenClipboard,
                Resources.ProgressDescription_OpeningClipboard,
                PasteDataUserActionDelegate);
            }
            catch (CanceledException)
            {
                // Cancellation is also checked below in unwrapped form, because it can arrive
                // either directly or wrapped.
                return;
            }
            catch (System.Reflection.TargetInvocationException ex)
            {
                // Unwraps the exception thrown by PasteDataUserActionDelegate so it can be
                // classified by type.
                Exception innerException = ExceptionHelper.Unwrap(ex);
                if (innerException is CanceledException)
                {
                    return;
                }

                if (innerException is ExternalException)
                {
                    // Clipboard access failures show the generic paste error with no exception
                    // details attached.
                    ErrorDialog.ShowDialog(
                        errorDialogTitle,
                        Resources.Clipboard_UnableToPerformPaste,
                        (Exception)null);
                }
                else if (innerException is ImportException)
                {
                    ErrorDialog.ShowDialog(
                        errorDialogTitle,
                        Resources.Clipboard_UnableToPerformPaste,
                        innerException);
                }
                else if (innerException is FormatException)
                {
                    // A format error is reported as the clipboard having no usable data, not as a
                    // failed paste.
                    ErrorDialog.ShowDialog(
                        errorDialogTitle,
                        Resources.Clipboard_NoData,
                        innerException);
                }
                else if (innerException is UnauthorizedAccessException)
                {
                    ErrorDialog.ShowDialog(
                        errorDialogTitle,
                        Resources.Clipboard_UnauthorizedFailure,
                        innerException);
                }
                else if (innerException is NameArgumentException)
                {
                    // Only names that are too long get their own message; other name errors use
                    // the generic paste error.
                    if ((innerException as NameArgumentException).TooLongName)
                    {
                        ErrorDialog.ShowDialog(
                            errorDialogTitle,
                            Resources.TooLongColumnName,
                            innerException);
                    }
                    else
                    {
                        ErrorDialog.ShowDialog(
                            errorDialogTitle,
                            Resources.Clipboard_UnableToPerformPaste,
                            innerException);
                    }
                }
                else
                {
                    // Any other exception type also ends with the generic paste error and shows
                    // the exception details.
                    ErrorDialog.ShowDialog(
                        errorDialogTitle,
                        Resources.Clipboard_UnableToPerformPaste,
                        innerException);
                }
            }
        }

        #endregion

        private T GetService<T>() where T : class
        {
            return serviceProvider.GetService<T>();
        }

        private void PasteDataUserActionDelegate()
        {
            var mainForm = MainForm.Current;
            AnalysisApplication app = GetService<AnalysisApplication>();
            // The file types passed in limit which clipboard files are recognized to those that
            // add-data supports in the current context.
            var clipboardObject = ClipboardImportManager.GetClipboardObject(false, mainForm.AddDataEngine.FileTypesSupportedInCurrentContext, serviceProvider);

            if (clipboardObject is DataSource dataSource)
            {
                var flow = DataSourceAddDataFlow.FromDataSources(new[] { dataSource });
                mainForm.AddDataEngine.StartFlow(flow, null);
            }
            else if (clipboardObject is IDocumentFile file)
            {
                // A file on the clipboard goes through the same local-file path as opening a file
                // for adding data.
                mainForm.AddDataEngine.OpenLocalFile(file.FileHandle);
            }
            else if (clipboardObject is MelbeNoLink eltenoRessource)
            {
                // Link objects that are invalid, or that have another link type, fall through
                // without any action or message.
                if (eltenoRessource.IsValid && eltenoRessource.Type == MelbeNoLink.LinkType.Analysis)
                {
                    var settings = new DocumentOpenSettings(eltenoRessource);
                    var id = Guid.Empty;
                    // An explicit id is preferred; otherwise a path is converted to an id by
                    // looking it up as an analysis library item.
                    if (eltenoRessource.HasId)
                    {
                        id = eltenoRessource.Id;
                    }
                    else if (eltenoRessource.HasPath)
                    {
                        id = app.GetService<InternalLibraryManager>().PathToId(eltenoRessource.Path, InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.AnalysisDxp));
                    }

                    app.OpenFromLibraryCore(id, settings);
                    // After the analysis is opened from the library, the document is marked dirty.
                    app.DocumentManager.SetDirty();

                }
                else if (eltenoRessource.IsValid && eltenoRessource.Type == MelbeNoLink.LinkType.Search)
                {
                    // Search links need the open-from-library feature. When it is unavailable, a
                    // licensing error is shown and nothing is opened.
                    var fileUserAction = new FileUserActions(app, false);

                    if (!fileUserAction.IsOpenFromLibraryAvailable())
                    {
                        var mainTitle = ProductConstants.ProductCaption;
                        ErrorDialog.ShowDialog(mainTitle, Resources.Library_Search_NotLicensed, (Exception)null);
                        return;
                    }

                    fileUserAction.OpenFromLibraryWithPrompt(eltenoRessource.Search, false, "Pasted library search link");
                }

            }
            else
            {
                // Reached when the clipboard object is none of the handled types, including when
                // no object could be read.
                MessageBoxUtilities.ShowLocalized(mainForm, Resources.OtherData_CouldNotPasteTitle,
                    System.Windows.Forms.MessageBoxIcon.Asterisk, Resources.OtherData_NothingToPasteDescription);
            }
        }
    }
}
