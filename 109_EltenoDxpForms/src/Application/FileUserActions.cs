/*
 * Runs the user's file and library commands for the open analysis document: saving in place, Save
 * As, Save Copy, saving to a library entry, asking whether to save unsaved changes, and opening
 * local files or library entries. The constructor fetches every service once from the service
 * provider, and all commands share those references. Each save path first checks for unknown newer
 * format versions in PromptAllowOverwriteNewerVersion. SaveFileHelper then calls back into
 * PerformSave, which writes through application.SaveAs and records the path in the MRU list.
 * CloseDocument, OpenNewDocumentFromFile and, unless told not to, OpenFromLibraryWithPrompt call
 * SaveFileIfDirty first and stop when it returns false. Open failures are turned into error
 * dialogs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using Elteno.Dxp.Application;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Persistence.FileFormat;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Forms.Application.Administration;
using Elteno.Dxp.Forms.Application.Library;
using Elteno.Dxp.Forms.Application.Library.LibraryOpenSave;
using Elteno.Dxp.Forms.Data;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

using ErrorDialog = Elteno.Dxp.Forms.Framework.ErrorDialog;
using System.Linq;

namespace Elteno.Dxp.Forms.Application
{
	internal sealed class FileUserActions
	{
		private readonly InternalLibraryManager libraryManager;
		private readonly InternalInformationModelManager informationModelManager;
		private readonly PreferenceManager preferenceManager;
		private readonly UserLevelPersistenceManager userLevelPersistenceManager;
		private readonly ConnectivityService connectivityService;
		private readonly AnalysisApplication application;
		private readonly MRUListService mruListService;
		private readonly LicenseManager licenseManager;

		private readonly PromptService promptService;
		private readonly ProgressService progressService;

		/// <summary>
		/// When true, OpenLibraryFile runs the library open inside
		/// progressService.ExecuteWithProgress with a title and description. When false, it calls
		/// OpenFromLibraryCore directly.
		/// </summary>
		private readonly bool startTopLevelProgress;

		public FileUserActions([JetBrains.Annotations.NotNull] IServiceProvider serviceProvider, bool startTopLevelProgress)
		{
			Robustness.ValidateArgumentNotNull(nameof(serviceProvider), serviceProvider);

			preferenceManager = serviceProvider.GetService<PreferenceManager>();
			libraryManager = serviceProvider.GetService<InternalLibraryManager>();
			informationModelManager = serviceProvider.GetService<InternalInformationModelManager>();
			userLevelPersistenceManager = serviceProvider.GetService<UserLevelPersistenceManager>();
			connectivityService = serviceProvider.GetService<ConnectivityService>();
			application = serviceProvider.GetService<AnalysisApplication>();
			mruListService = serviceProvider.RequireService<MRUListService>();
			licenseManager = serviceProvider.GetService<LicenseManager>();
			promptService = serviceProvider.GetService<PromptService>();
			progressService = serviceProvider.GetService<ProgressService>();

			this.startTopLevelProgress = startTopLevelProgress;
		}

		/// <summary>
		/// Defaults startTopLevelProgress to true, so library opens made through this instance show
		/// progress.
		/// </summary>
		public FileUserActions([JetBrains.Annotations.NotNull] IServiceProvider serviceProvider)
			: this(serviceProvider, true)
		{
			
		}

		private static MainForm MainWindow
		{
			get { return MainForm.Current; }
		}

		private Document Analysis
		{
			get { return application.Document; }
		}

		private DocumentManager<Document> AnalysisMetadata
		{
			get { return application.DocumentManager; }
		}

		/// <summary>
		/// Returns an empty string when there is no document manager. GetInitialFileName then
		/// treats that case like a document that was never saved to a file.
		/// </summary>
		private string CurrentFileName
		{
			get
			{
				if (AnalysisMetadata != null)
				{
					return AnalysisMetadata.CurrentFileName;
				}

				return string.Empty;
			}
		}

		private DataManager DataManager
		{
			get { return Analysis.Data; }
		}

		private string FileExtensionFilter
		{
			get { return LoadFileHelper.GetFileExtensionFilter(DocumentTypes.Analysis, false, userLevelPersistenceManager); }
		}

		/// <summary>
		/// The `as` cast gives null when no settings exist or they are another type. SaveFile reads
		/// null as "not yet saved with data settings".
		/// </summary>
		private DataSaveSettings SaveSettings
		{
			get { return AnalysisMetadata.SaveSettings as DataSaveSettings; }
		}

		/// <summary>
		/// Returns true only when a save completed. An in-place save needs a usable current file
		/// name and existing DataSaveSettings. Otherwise it falls back to Save As, so the user
		/// picks a path.
		/// </summary>
		public bool SaveFile()
		{
			using (application.LibraryPreview.StartPreviewGeneration())
			{
				bool fileNameIsValidForSave = false;

				string currentFileName = AnalysisMetadata.CurrentFileName;
				// A name that is invalid for saving, a file that no longer exists, or a read-only
				// file all leave the flag false, which routes to SaveFileAs at the end.
				if (SaveFileHelper.IsFilenameValidForSave(currentFileName, false)
					&& File.Exists(currentFileName)
					&& (File.GetAttributes(AnalysisMetadata.CurrentFileName) & FileAttributes.ReadOnly) == 0)
				{
					fileNameIsValidForSave = true;
				}

				// The newer-version check comes before both branches, so answering No cancels the
				// in-place save and the Save As fallback alike.
				if (!PromptAllowOverwriteNewerVersion())
				{
					return false;
				}

				if (fileNameIsValidForSave)
				{
					// When settings are missing, fresh ones are created but no return follows.
					// Control reaches SaveFileAs, so even a valid existing file goes through the
					// Save As dialog on this first save.
					if (SaveSettings == null)
					{
						AnalysisMetadata.SaveSettings = new DataSaveSettings(DataManager);
					}
					else
					{
						// Cancelling the compact data-access dialog aborts the save and returns
						// false without writing anything.
						if (DataManager.ShowDialogWhenSaving)
						{
							using (var dialog = DataAccessSettingsDialog.CreateCompact(DataManager))
							{
								if (dialog.ShowDialog(MainWindow) != DialogResult.OK)
								{
									return false;
								}
							}
						}
						// New settings are built from the data manager plus the previous settings.
						// SaveFileHelper then invokes SaveFileCallback for the current path, and
						// its result becomes this method's result.
						AnalysisMetadata.SaveSettings = new DataSaveSettings(DataManager, SaveSettings);
						return SaveFileHelper.SaveFile(AnalysisMetadata.CurrentFileName, SaveFileCallback, false);
					}
				}
				return SaveFileAs(SaveMode.Save);
			}
		}

		/// <summary>
		/// Runs in this order: the newer-version check, the compact data-access dialog (always
		/// shown here, unlike SaveFile), then the save dialog with "dxp" as the default extension.
		/// Save and SaveCopy differ only in the dialog title and in the callback, which passes the
		/// matching SaveMode to PerformSave.
		/// </summary>
		public bool SaveFileAs(SaveMode saveMode)
		{
			using (application.LibraryPreview.StartPreviewGeneration())
			{
				bool result;
				if (!PromptAllowOverwriteNewerVersion())
				{
					return false;
				}
				using (var dataAccessSettingsDialog = DataAccessSettingsDialog.CreateCompact(DataManager))
				{
					if (dataAccessSettingsDialog.ShowDialog(MainWindow) != DialogResult.OK)
					{
						return false;
					}
				}
				if (saveMode == SaveMode.SaveCopy)
				{
					result = SaveFileHelper.SaveFileAs(Forms.Properties.Resources.FileSaveCopyTitle, FileExtensionFilter, "dxp", null, GetInitialFileName(), true,
													   SaveFileCopyCallback);
				}
				else
				{
					result = SaveFileHelper.SaveFileAs(Forms.Properties.Resources.FileSaveAsTitle, FileExtensionFilter, "dxp", null, GetInitialFileName(), true,
													   SaveFileAsCallback);
				}
				return result;
			}
		}

		/// <summary>
		/// A true result means the caller may go on, because changes were saved, discarded or could
		/// not be saved under the license. False means the caller must stop. Pending add-data work
		/// is cancelled on every path except when the user picks Cancel.
		/// </summary>
		public bool SaveFileIfDirty()
		{
			if (AnalysisMetadata == null || !AnalysisMetadata.IsDirty)
			{
				CancelAddData();
				return true;
			}

			bool saveToLibraryEnabled = licenseManager.IsEnabled(LicensedFeatures.SaveToLibrary);
			bool saveFileEnabled = licenseManager.IsEnabled(LicensedFeatures.SaveDxpFile);

			bool isSavedToLibrary = AnalysisMetadata.DocumentSaveLocation.OriginType == DocumentLocationType.Library;

			// Unsaved changes are dropped without a prompt when no save is licensed for the
			// document's origin. A file-origin document needs SaveDxpFile. A library-origin
			// document needs SaveToLibrary or SaveDxpFile, because the latter still allows Save As
			// to a file further down.
			if (!isSavedToLibrary && !saveFileEnabled ||
				isSavedToLibrary && !saveToLibraryEnabled && !saveFileEnabled)
			{
				CancelAddData();
				return true;
			}

			// Picks the name shown in the question. A library document shows its title. A file
			// document shows its save location path. When that document has no current file name,
			// the extension is forced to .dxp, so "C:\data\sales.csv" is shown as
			// "C:\data\sales.dxp".
			string filename;
			if (isSavedToLibrary)
			{
				filename = AnalysisMetadata.Title;
			}
			else
			{
				filename = AnalysisMetadata.DocumentSaveLocation.Path;
				if (!string.IsNullOrEmpty(filename) && string.IsNullOrEmpty(AnalysisMetadata.CurrentFileName))
				{
					filename = Path.ChangeExtension(filename, ".dxp");
				}
			}

			// Fallbacks when no name was found: the title "Report" becomes "Report.dxp", and
			// "Report.dxp" is kept as is. With no title, the untitled text plus ".dxp" is used.
			// The EndsWith check is ordinal and case-sensitive, so "Report.DXP" becomes
			// "Report.DXP.dxp".
			if (string.IsNullOrEmpty(filename))
			{
				string title = AnalysisMetadata.Title;
				if (string.IsNullOrEmpty(title))
				{
					filename = Forms.Properties.Resources.FileUntitledText + ".dxp";
				}
				else
				{
					filename = title.EndsWith(".dxp", StringComparison.Ordinal) ? title : title + ".dxp";
				}
			}

			var question = new MessageBoxPromptModel(Localization.Format(Forms.Properties.Resources.SaveChangesQuestion, filename),
				ProductConstants.ProductCaption, MessageBoxPromptModel.MessageBoxButtons.YesNoCancel, MessageBoxPromptModel.MessageBoxIcon.Question,
				MessageBoxPromptModel.MessageBoxDefaultButton.Button1);

			using (application.LibraryPreview.StartPreviewGeneration())
			{
				promptService.Prompt(question);

				if (question.Result == MessageBoxPromptModel.DialogResult.Cancel)
				{
					return false;
				}

				CancelAddData();

				if (question.Result == MessageBoxPromptModel.DialogResult.No)
				{
					return true;
				}

				// Library documents are saved back to the library when licensed, and otherwise
				// saved as a file. File documents save in place when the current name is valid,
				// else through Save As. A CanceledException from any of these counts as "stop".
				try
				{
					if (isSavedToLibrary)
					{
						if (saveToLibraryEnabled)
						{
							return SaveLibrary();
						}
						else
						{
							return SaveFileAs(SaveMode.Save);
						}
					}
					if (SaveFileHelper.IsFilenameValidForSave(AnalysisMetadata.CurrentFileName, false))
					{
						return SaveFile();
					}
					return SaveFileAs(SaveMode.Save);
				}
				catch (CanceledException)
				{
					return false;
				}
			}
		}

		/// <summary>
		/// The document stays open when the user cancels the save question or the save fails.
		/// </summary>
		internal void CloseDocument()
		{
			if (!SaveFileIfDirty())
			{
				return;
			}
			application.CloseDocument();
		}

		internal bool IsCloseDocumentEnabled()
		{
			return Analysis != null;
		}

		internal bool IsOpenFromLibraryAvailable()
		{
			return licenseManager.IsEnabled(LicensedFeatures.OpenFromLibrary);
		}

		internal bool IsSaveAsFileDocumentEnabled()
		{
			return Analysis != null;
		}

		/// <summary>
		/// Saving to the library needs both an open document and an online connection.
		/// </summary>
		internal bool IsSaveAsLibraryEnabled()
		{
			return Analysis != null && connectivityService.IsOnline;
		}

		internal bool IsSaveCopyLibraryEnabled()
		{
			return Analysis != null && connectivityService.IsOnline;
		}

		/// <summary>
		/// Enabled only when the document is dirty and its origin's save feature is licensed. For a
		/// library-origin document only SaveToLibrary is consulted here, whereas SaveFileIfDirty
		/// also accepts SaveDxpFile.
		/// </summary>
		internal bool IsSaveDocumentEnabled()
		{
			var analysisMetadata = AnalysisMetadata;

			if (analysisMetadata == null || !analysisMetadata.IsDirty)
			{
				return false;
			}

			if (analysisMetadata.DocumentSaveLocation.OriginType == DocumentLocationType.Library)
			{
				return licenseManager.IsEnabled(LicensedFeatures.SaveToLibrary);
			}

			return licenseManager.IsEnabled(LicensedFeatures.SaveDxpFile);
		}

		internal bool IsSaveDocumentLicensed()
		{
			return licenseManager.IsEnabled(LicensedFeatures.SaveDxpFile) ||
				licenseManager.IsEnabled(LicensedFeatures.SaveToLibrary);
		}

		/// <summary>
		/// Hands the path straight to the main window's add-data engine, without asking about
		/// unsaved changes.
		/// </summary>
		internal static void OpenFileFromPath(string filePath)
		{
			MainWindow.AddDataEngine.OpenLocalFiles(new[] {filePath});
		}

		internal static void OpenFromLibrary(LibraryEntry libraryEntry, string actionLogOrigin)
		{
			MainWindow.AddDataEngine.OpenLibraryEntry(libraryEntry, actionLogOrigin);
		}

		internal void OpenFromLibraryWithPrompt(SearchParameters initialSearch, string actionLogOrigin)
		{
			OpenFromLibraryWithPrompt(initialSearch, true, actionLogOrigin);
		}

		/// <summary>
		/// Builds the list of item types the library dialog may offer. Analyses are always
		/// included. Information links and data folders are added when licensed. Mindset folders
		/// are added when that type resolves to a non-null value.
		/// </summary>
		internal void OpenFromLibraryWithPrompt(SearchParameters initialSearch, bool promptUserForSavingDirtyFile, string actionLogOrigin)
		{
			string entryPath;

			LibraryEntry entry;
			try
			{
				if (promptUserForSavingDirtyFile)
				{
					if (!SaveFileIfDirty())
					{
						return;
					}
				}
				entryPath = string.Empty;
				IList<InternalLibraryItemType> itemTypes = new List<InternalLibraryItemType>();
				itemTypes.Add(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Analysis));

				if (licenseManager.IsEnabled(LicensedFeatures.OpenInformationLinks))
				{
					itemTypes.Add(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.InformationLink));
				}

				if (licenseManager.IsEnabled(LicensedFeatures.OpenLibraryData))
				{
					InternalLibraryItemType libraryDataFolderType = InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.DataFolder);
					if (libraryDataFolderType != null)
					{
						itemTypes.Add(libraryDataFolderType);
					}
				}

				InternalLibraryItemType mindsetFolderType = InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.MindsetFolder);
				if (mindsetFolderType != null)
				{
					itemTypes.Add(mindsetFolderType);
				}

				var prompt = new LibraryOpenDialogPromptModel(itemTypes, initialSearch, libraryManager, informationModelManager, preferenceManager);

				try
				{
					// Leaves silently when the dialog is not confirmed, when no entry is selected,
					// or when prompting throws InvalidOperationException.
					if (!(promptService.Prompt(prompt) == PromptResult.Ok && prompt.NotLoadedDocumentEntry != null))
					{
						return;
					}
				}
				catch (InvalidOperationException)
				{
					return;
				}
				entry = prompt.NotLoadedDocumentEntry;
				string helpNamespace = prompt.HelpNamespace;
				string helpKeyword = prompt.HelpKeyword;
				// Information links, mindset folders and data folders open through the add-data
				// engine. Analyses need a library path, read from the entry when the field was
				// loaded or resolved from the id otherwise. A failed lookup stops the open. Any
				// other item type does nothing.
				var type = entry.ItemType.Type;
				if (type == InternalLibraryItemType.KnownType.InformationLink || type == InternalLibraryItemType.KnownType.MindsetFolder ||
					type == InternalLibraryItemType.KnownType.DataFolder)
				{
					OpenFromLibrary(entry, actionLogOrigin);
				}
				else if (type == InternalLibraryItemType.KnownType.Analysis)
				{
					bool succeeded;
					if (entry.HasField(LibraryEntry.Fields.Path))
					{
						entryPath = entry.Path;
					}
					else
					{
						LibraryException ex;
						succeeded = LibraryUtilities.ExecuteLibraryOperationHandleNotExist(
							() => { entryPath = libraryManager.IdToPath(entry.Id); },
							entry.Title, MainWindow, out ex);
						if (!succeeded)
						{
							return;
						}
					}
					OpenLibraryFile(entry, entryPath, helpNamespace, helpKeyword);
				}
			}
			catch (LibraryException ex)
			{
				// Catches a LibraryException thrown anywhere in this flow, including during the
				// save question. It is logged, and a client-offline fault replaces the message
				// text. An InvalidOperationException while showing the error dialog is swallowed,
				// so reporting the error does not throw out of the command.
				string operationError = Localization.Format(Forms.Properties.Resources.AdminFailedActionStartForm, Forms.Properties.Resources.LibraryTitle);
				string errorMessage = ex.Message;
				if (ex.FaultCode == LibraryExceptionFaultCode.ClientIsOffline)
				{
					errorMessage = Forms.Properties.Resources.LibraryClientOfflineMessage;
				}
				AdministrationHandler.Log.Error(errorMessage, ex);
				try
				{
					var errorDialog = new ErrorDialogPromptModel(operationError, errorMessage, ex, ErrorDialogPromptModel.Severity.Error, null, null);
					promptService.Prompt(errorDialog);
				}
				catch (InvalidOperationException)
				{
				}
			}
		}

		internal void SaveAsFileDocument()
		{
			SaveFileAs(SaveMode.Save);
		}

		/// <summary>
		/// Does nothing without a document. The copy is written inside an aggregated transaction
		/// that is then rolled back, so changes recorded in it during the copy save are undone on
		/// the open document.
		/// </summary>
		internal void SaveCopyFileDocument()
		{
			var analysis = application.Document;
			if (analysis == null)
			{
				return;
			}
			using (var transaction = analysis.BeginAggregatedTransaction("SaveCopy"))
			{
				SaveFileAs(SaveMode.SaveCopy);
				transaction.Rollback();
			}
		}

		/// <summary>
		/// A library document goes to SaveLibrary only while online. Offline, it falls to SaveFile,
		/// which without a valid local file ends in Save As. The result is discarded.
		/// </summary>
		internal void SaveDocument()
		{
			if (AnalysisMetadata.DocumentSaveLocation.OriginType == DocumentLocationType.Library && IsSaveAsLibraryEnabled())
			{
				SaveLibrary();
			}
			else
			{
				SaveFile();
			}
		}

		private bool PromptAllowOverwriteOlderVersion(string fileVersion, params object[] args)
		{
			if (string.IsNullOrEmpty(fileVersion))
			{
				return true;
			}
			// Only the part before the first ';' is compared. For example, "A;B" is checked as
			// "A". An empty or null version has nothing to compare, so the save is allowed
			// without a prompt.
			string analysisVersion = ((System.Collections.IList)fileVersion.Split(';')).Cast<string>().First();

			// The accepted list holds the current file format version. When the
			// SaveCompatibilityVersion preference is on, it also holds every compatibility version
			// key. Any other version triggers a Yes/No warning that defaults to No. The args fill
			// the caption, and only Yes allows the overwrite.
			bool saveCompatibilityVersion =
				preferenceManager.GetPreference<ApplicationPreferences>().SaveCompatibilityVersion;
			var allVersions = new List<string>(new[] {FileMetadata.CurrentFileFormatVersion});
			if (saveCompatibilityVersion)
			{
				allVersions.AddRange(PersistenceVersionAttribute.CompatibilityVersions.Select(kvp => kvp.Key));
			}
			if (!allVersions.Contains(analysisVersion))
			{
				string caption = Localization.Format(Forms.Properties.Resources.SaveFileTitle, args);
				if (MessageBox.Show(Forms.Properties.Resources.SaveFileOverwriteEarlierVersion, caption, MessageBoxButtons.YesNo,
					MessageBoxIcon.Warning,
					MessageBoxDefaultButton.Button2) != DialogResult.Yes)
				{
					return false;
				}
			}
			return true;
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes"), SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
		private static void HandleImportException(LibraryEntry entry, string helpNamespace, string helpKeyword, Exception innerException,
			ImportException importException)
		{
			// The inner exception of the ImportException decides the message. For information
			// model faults, validation errors show the built validation text, unauthorized faults
			// get their own message, and the rest show a data-source failure. Any other inner
			// exception shows the generic failed-load message with innerException, the wrapping
			// exception passed by the caller.
			var dataException = importException.InnerException as InformationModelException;

			if (dataException != null)
			{
				if (dataException.FaultCode == InformationModelExceptionFaultCode.ValidationError)
				{
					ErrorDialog.ShowErrorDialog(Forms.Properties.Resources.LibraryTitle,
												Forms.Properties.Resources.OpenFailureDataSourceFromInformationLink,
												dataException.BuildValidationMessage(Forms.Properties.Resources.ValidateIMDisplayName));
				}
				else if (dataException.FaultCode == InformationModelExceptionFaultCode.Unauthorized)
				{
					ErrorDialog.ShowDialog(Forms.Properties.Resources.LibraryTitle, Forms.Properties.Resources.IsExUnauthorizedError, dataException);
				}
				else
				{
					ErrorDialog.ShowDialog(Forms.Properties.Resources.LibraryTitle, Forms.Properties.Resources.OpenFailureDataSourceFromInformationLink,
										   dataException);
				}
			}
			else
			{
				ErrorDialog.ShowDialog(Forms.Properties.Resources.LibraryTitle, FrameworkExceptionHelper.LibraryFailedLoad(entry.Title), innerException,
									   helpNamespace, helpKeyword);
			}
		}

		private static void ShowPublishErrorMessage(string entryTitle, Exception exception, string helpNamespace, string helpKeyword)
		{
			var libraryException = exception as LibraryException;
			// Every publish failure uses the "could not publish" text, including ones that are not
			// library exceptions. The one exception is an InvalidParent library fault, which
			// reports the removed parent folder instead.
			string errorMessage = Localization.Format(Forms.Properties.Resources.LibraryCouldNotPublish, entryTitle);

			if (libraryException != null && libraryException.FaultCode == LibraryExceptionFaultCode.InvalidParent)
			{
				errorMessage = Localization.Format(Forms.Properties.Resources.PublishLibraryRemovedParentFolder, entryTitle);
			}

			ErrorDialog.ShowDialog(Forms.Properties.Resources.LibraryTitle, errorMessage, exception, helpNamespace, helpKeyword);
		}

		/// <summary>
		/// Returns true when there is no file metadata or no unknown compatibility version.
		/// Otherwise it asks the user, naming the unrecognised version, and returns true only on
		/// Yes. It reads AnalysisMetadata without a null check, so a document manager must exist.
		/// </summary>
		private bool PromptAllowOverwriteNewerVersion()
		{
			var _ = AnalysisMetadata;
			string incompatibleVersion;
			var fileMetadata = AnalysisMetadata.DxpFileMetadata;
			return fileMetadata == null || !fileMetadata.ContainsUnknownCompatibilityVersion(out incompatibleVersion)
				   || MessageBoxUtilities.ShowLocalizedQuestionYesNo(MainWindow,
					   Elteno.Dxp.Application.Properties.Resources.CompatibilityInformationOverwriteNewerVersion, incompatibleVersion) == DialogResult.Yes;
		}

		private string GetInitialFileName()
		{
			// The title is checked first. An empty title, or one with a character invalid in file
			// names (for example "Q3/Q4"), gives the untitled name even when a current file
			// exists.
			if (string.IsNullOrEmpty(AnalysisMetadata.Title) ||
				AnalysisMetadata.Title.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
			{
				return Forms.Properties.Resources.FileUntitledText + ".dxp";
			}
			// An unsaved document with the title "Q3 Sales" proposes "Q3 Sales.dxp". A saved one
			// proposes its existing file name without the folder.
			if (string.IsNullOrEmpty(CurrentFileName))
			{
				return AnalysisMetadata.Title + ".dxp";
			}
			return Path.GetFileName(CurrentFileName);
		}

		/// <summary>
		/// Runs only after SaveFileIfDirty allows it. A path that no longer exists is removed from
		/// the MRU list, but loading is still attempted. An empty path shows the open dialog,
		/// filtered to analysis and data file types.
		/// </summary>
		public void OpenNewDocumentFromFile(string filePath)
		{
			if (SaveFileIfDirty())
			{
				if (!string.IsNullOrEmpty(filePath))
				{
					if (!File.Exists(filePath))
					{
						mruListService.RemoveFilePath(filePath);
					}
					LoadFileHelper.LoadFile(filePath, LoadFileCallback, MainWindow);
				}
				else
				{
					LoadFileHelper.LoadFile(Forms.Properties.Resources.FileOpenTextTitle, LoadFileHelper.GetFileExtensionFilter(DocumentTypes.Analysis | DocumentTypes.Data, true, userLevelPersistenceManager), null, null, null, LoadFileCallback, "211000", MainWindow);
				}
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes"), SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
		private void LoadFileCallback(LoadFileHelper.LoadCallbackParameters parameters)
		{
			// Files the persistence manager cannot open only get an information message, and
			// Success is left unset.
			if (!userLevelPersistenceManager.CanOpen(parameters.Filename, DocumentTypes.All))
			{
				MessageBoxUtilities.ShowLocalizedInformation(MainWindow, Forms.Properties.Resources.FileOpenFailed, parameters.Filename);
			}
			else
			{
				// The MRU block flag is read once and used both for the open settings and for the
				// explicit MRU add. That add happens only after a successful open.
				bool addToMru = !mruListService.IsBlocked;
				var openSettings = new DocumentOpenSettings();
				openSettings.AutoConfigure = true;
				openSettings.AutoCreateFilters = preferenceManager.GetPreference<ApplicationPreferences>().AutoCreateFilters;
				openSettings.ShowInMru = addToMru;
				parameters.Success = application.Open(parameters.Filename, openSettings);
				if (parameters.Success && addToMru)
				{
					mruListService.AddFilePath(parameters.Filename);
				}
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes"), SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
		private void OpenLibraryFile(LibraryEntry entry, string entryPath, string helpNamespace, string helpKeyword)
		{
			try
			{
				// An analysis entry that fails ValidateEntry raises an incompatible-version format
				// exception. It is caught by the general handler below and passed to
				// TryHandleFileOpenException.
				if (entry.ItemType.Type == InternalLibraryItemType.KnownType.Analysis
					&& !InternalLibraryManager.ValidateEntry(entry))
				{
					throw new DxpFileFormatException(DxpFileFormatException.FailureType.IncompatibleVersion, entry.FormatVersion);
				}

				if (startTopLevelProgress)
				{
					string description = Forms.Properties.Resources.ProgressDescription_OpeningDocumentFromLibrary;
					if (!string.IsNullOrEmpty(entry.DisplayName))
					{
						description = Localization.Format(Forms.Properties.Resources.ProgressDescription_OpeningNamedDocumentFromLibrary, entry.DisplayName);
					}
					progressService.ExecuteWithProgress(Forms.Properties.Resources.ProgressTitle_OpenLibrary, description, () => application.OpenFromLibraryCore(entry.Id, new DocumentOpenSettings()));
				}
				else
				{
					application.OpenFromLibraryCore(entry.Id, new DocumentOpenSettings());
				}
				// The MRU list is updated only when the open returned without throwing.
				mruListService.AddLibraryEntry(entry);
			}
			catch (CanceledException)
			{
			}
			catch (TargetInvocationException ex)
			{
				// The inner exception picks the dialog: file-load failures, library faults by
				// code, import errors and data or argument errors each get a message. Cancellation
				// is silent. Anything else goes to TryHandleFileOpenException, and `throw;`
				// rethrows the original TargetInvocationException when it is not handled.
				Exception innerException = ex.InnerException;
				if (innerException is FileLoadException)
				{
					string errorMessage = FrameworkExceptionHelper.LibraryFailedLoad(entry.Title);
					ErrorDialog.ShowDialog(Forms.Properties.Resources.LibraryTitle, errorMessage, innerException, helpNamespace, helpKeyword);
				}
				else if (!(innerException is CanceledException))
				{
					if (innerException is LibraryException)
					{
						var libraryException = (LibraryException) innerException;
						if (libraryException.FaultCode == LibraryExceptionFaultCode.InvalidParent)
						{
							ErrorDialog.ShowDialog(Forms.Properties.Resources.LibraryTitle, string.Format(CultureInfo.InvariantCulture, Forms.Properties.Resources.LibraryMissingItemMessage, entry.Title), libraryException.InnerException, helpNamespace, helpKeyword);
						}
						else if (libraryException.FaultCode == LibraryExceptionFaultCode.ClientIsOffline)
						{
							ErrorDialog.ShowDialog(Forms.Properties.Resources.LibraryTitle, string.Format(CultureInfo.InvariantCulture, Forms.Properties.Resources.LibraryClientOfflineMessage), libraryException.InnerException, helpNamespace, helpKeyword);
						}
						else if (innerException.InnerException is ImportException)
						{
							HandleImportException(entry, helpNamespace, helpKeyword, innerException, (ImportException) innerException.InnerException);
						}
						else
						{
							ErrorDialog.ShowDialog(Forms.Properties.Resources.LibraryTitle, libraryException.Message, libraryException.InnerException, helpNamespace, helpKeyword);
						}
					}
					else if (innerException is ImportException)
					{
						HandleImportException(entry, helpNamespace, helpKeyword, innerException, innerException as ImportException);
					}
					else if (innerException is DataException || innerException is InvalidOperationException || innerException is ArgumentException)
					{
						string errorMessage = FrameworkExceptionHelper.LibraryFailedLoad(entry.Title);
						ErrorDialog.ShowDialog(Forms.Properties.Resources.LibraryTitle, errorMessage, innerException, helpNamespace, helpKeyword);
					}
					else if (!LoadFileHelper.TryHandleFileOpenException(innerException, entryPath, null))
					{
						throw;
					}
				}
			}
			catch (Exception ex)
			{
				// Exceptions rethrown by the catch blocks above are not caught here, because a
				// catch clause does not handle exceptions thrown from a sibling catch of the same
				// try.
				if (!LoadFileHelper.TryHandleFileOpenException(ex, entryPath, null))
				{
					throw;
				}
			}
		}

		private void PerformSave(string filename, SaveMode saveMode)
		{
			// Both Save and SaveCopy add the path to the MRU list. The add happens after
			// application.SaveAs returns, so a save that throws is not recorded.
			var documentSaveSettings = new DocumentSaveSettings(saveMode, DocumentLocationType.File, preferenceManager);

			application.SaveAs(filename, documentSaveSettings);
			mruListService.AddFilePath(filename);
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
		private void SaveFileAsCallback(SaveFileHelper.SaveCallbackParameters parameters)
		{
			PerformSave(parameters.Filename, SaveMode.Save);
		}

		/// <summary>
		/// Only the in-place save checks for overwriting an older format version. It uses the
		/// file's compatibility version, and with no metadata the version stays null and the save
		/// is allowed. Refusing sets Success to false so SaveFileHelper reports failure.
		/// </summary>
		private void SaveFileCallback(SaveFileHelper.SaveCallbackParameters parameters)
		{
			string version = null;
			if (AnalysisMetadata.DxpFileMetadata != null)
			{
				version = AnalysisMetadata.DxpFileMetadata.CompatibilityVersion;
			}
			string name = Path.GetFileName(parameters.Filename);
			Robustness.ValidateArgumentNotNull("filePath", name);

			if (!PromptAllowOverwriteOlderVersion(version, name))
			{
				parameters.Success = false;
				return;
			}
			PerformSave(parameters.Filename, SaveMode.Save);
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
		private void SaveFileCopyCallback(SaveFileHelper.SaveCallbackParameters parameters)
		{
			PerformSave(parameters.Filename, SaveMode.SaveCopy);
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes"), SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
		private bool SaveLibrary()
		{
			LibraryEntry publishedEntry;
			LibraryEntry entryToSave;
			DocumentSaveSettings saveSettings;

			using (application.LibraryPreview.StartPreviewGeneration())
			{
				if (!PromptAllowOverwriteNewerVersion())
				{
					return false;
				}

				if (AnalysisMetadata.DocumentSaveLocation.OriginType != DocumentLocationType.Library)
				{
					return false;
				}

				entryToSave = AnalysisMetadata.DocumentSaveLocation.LibraryEntry;
				publishedEntry = null;

				var documentManager = application.DocumentManager;

				var dataManager = documentManager.Document.Data;
				// A copy of the current save settings is kept so they can be restored when nothing
				// gets published. The early returns below all happen before any settings are
				// changed.
				var backupDataSettings = new DataSaveSettings(dataManager, (DataSaveSettings) documentManager.SaveSettings);

				// Only the id, modification date and modifier name are fetched, which is what the
				// concurrency check needs. The final true argument is passed to TryGetEntry.
				const LibraryEntry.Fields fields = LibraryEntry.Fields.Id | LibraryEntry.Fields.ModifiedDate | LibraryEntry.Fields.ModifiedByName;
				try
				{
					LibraryEntry libraryEntry = libraryManager.TryGetEntry(entryToSave.Id, fields, true);

					// A missing entry hands over to the content browser's save flow script instead
					// of saving here.
					if (libraryEntry == null)
					{
						MainWindow.InvokeScript("Elteno.Application.ContentBrowser.beginSaveFlow();");
						return true;
					}
					bool promptUserOverwriteLibraryEntry = false;
					// Asks about a concurrent save when the server copy is newer and was modified
					// by someone else. For example, a local date of 10:00 against a server date of
					// 10:05 by another user prompts. A newer save under the same user name does
					// not. Answering No stops without saving, and Yes skips the later
					// confirmation.
					if (entryToSave.ModifiedDate < libraryEntry.ModifiedDate && !entryToSave.ModifiedByName.EqualsOrdinal(libraryEntry.ModifiedByName))
					{
						if (ShowMessageBoxSaveLibrary(Forms.Properties.Resources.OverWriteConcurrentSave, ProductConstants.ProductCaption))
						{
							return true;
						}
						promptUserOverwriteLibraryEntry = true;
					}

					if (entryToSave != null && !PromptAllowOverwriteOlderVersion(entryToSave.FormatVersion, entryToSave.Title))
					{
						return false;
					}

					// Without write permission the content browser save flow is started instead.
					if (entryToSave == null || (entryToSave.Permissions & Permissions.Write) == 0)
					{
						MainWindow.InvokeScript("Elteno.Application.ContentBrowser.beginSaveFlow();");
						return true;
					}

					if (!promptUserOverwriteLibraryEntry && (ShowMessageBoxSaveLibrary(Forms.Properties.Resources.SaveChangesToLibraryQuestion, ProductConstants.ProductCaption)))
					{
						return true;
					}

					saveSettings = new DocumentSaveSettings(SaveMode.Save, DocumentLocationType.Library, preferenceManager);

					var libraryPreferences = preferenceManager.GetPreference<LibraryPreferences>();
					var dataSaveSettings = dataManager.SaveSettings = new DataSaveSettings(dataManager, dataManager.SaveSettings);
					// All source data is embedded when either the normal or the forced library
					// embedding preference is set.
					if (libraryPreferences.EmbedAllDataWhenSavingToLibrary || libraryPreferences.ForceEmbedAllDataWhenSavingToLibrary)
					{
						dataSaveSettings.InternalEmbedAllSourceData = true;
					}

					string description = Forms.Properties.Resources.ProgressDescription_SavingDocumentToLibrary;
					if (!string.IsNullOrEmpty(entryToSave.DisplayName))
					{
						description = Localization.Format(Forms.Properties.Resources.ProgressDescription_SavingNamedDocumentToLibrary, entryToSave.DisplayName);
					}
					// publishedEntry is set inside the lambda. It stays null when the progress run
					// throws or is cancelled, which triggers the settings restore and the false
					// result.
					progressService.ExecuteWithProgress(Forms.Properties.Resources.ProgressTitle_SaveToLibrary, description,
									() => publishedEntry = application.SaveAs(entryToSave, new LibraryItemMetadataSettings(), saveSettings));
				}
				catch (TargetInvocationException ex)
				{
					// A cancellation wrapped in the invocation exception is silent. Any other
					// inner exception gets the publish error dialog.
					if (!(ex.InnerException is CanceledException))
					{
						ShowPublishErrorMessage(entryToSave.Title, ex.InnerException, null, null);
					}
				}
				catch (LibraryException ex)
				{
					ShowPublishErrorMessage(entryToSave.Title, ex, null, null);
				}
				catch (CanceledException)
				{
				}

				if (publishedEntry == null)
				{
					documentManager.SaveSettings = backupDataSettings;
				}
				return publishedEntry != null;
			}
		}

		/// <summary>
		/// Returns true when the user answered No, so a true result means "do not save". Yes, or
		/// any other result, returns false.
		/// </summary>
		private bool ShowMessageBoxSaveLibrary(String question, String caption)
		{
			var modelIsOpen = new MessageBoxPromptModel(question, caption,
				MessageBoxPromptModel.MessageBoxButtons.YesNo, MessageBoxPromptModel.MessageBoxIcon.Question,
				MessageBoxPromptModel.MessageBoxDefaultButton.Button1);

			promptService.Prompt(modelIsOpen);

			if (modelIsOpen.Result == MessageBoxPromptModel.DialogResult.No) return true;
			return false;
		}

		private void CancelAddData()
		{
			// Cancels only when an add-data operation is actually running on the main window.
			if (MainWindow.AddDataEngine.IsInProgress)
			{
				MainWindow.AddDataEngine.Cancel();
			}
		}
	}
}
