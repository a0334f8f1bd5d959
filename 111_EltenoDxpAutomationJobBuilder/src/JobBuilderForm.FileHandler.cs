/*
 * Tracks which job document the form is editing and moves jobs between the task list and either
 * disk files or library entries. Each open path first runs AskAndSaveChangesIfNeeded, then
 * deserializes into the parent through InstallJob, and only after that records the document as
 * CurrentFile and at the front of the MRU list. Saving serializes the parent's job, clears the
 * shared change flag and updates the same state. Library entries are read through a temporary file
 * and written through the library manager's stream callback. Setting CurrentFile also rewrites the
 * parent's title, and the MRU list is copied into preferences after each change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;

using Elteno.Dxp.Automation.Framework;
using Elteno.Dxp.Automation.JobBuilder.Properties;
using Elteno.Dxp.Forms.Application.Library.LibraryOpenSave;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal.Utilities;

using static System.String;

namespace Elteno.Dxp.Automation.JobBuilder
{
	partial class JobBuilderForm
    {
        /// <summary>
        /// Nested helper owned by one JobBuilderForm; it reads the form's private services and
        /// editing context directly and calls back into InstallJob, GetJobFromDialog and the Title
        /// property.
        /// </summary>
        private class FileHandler
		{
			private readonly JobBuilderForm parent;

            /// <summary>
            /// Never null after construction; the setter rejects null and keeps the window title in
            /// step with the document name.
            /// </summary>
            private FileHandler.FileInformation currentFile;
            /// <summary>
            /// Most recent first, capped at 20 entries, with no two entries that are equal under
            /// FileInformation.Equals.
            /// </summary>
            private readonly List<FileHandler.FileInformation> mru = new List<FileHandler.FileInformation>();

			public FileHandler(JobBuilderForm parent)
			{
				this.parent = parent;
				// Runs while the parent form is still being built, so the title is first set
				// before the editing context exists.
				this.CurrentFile = FileInformation.CreateNew();
			}

			public FileInformation CurrentFile
			{
				get { return this.currentFile; }
				private set
				{
                    Robustness.ValidateArgumentNotNull(nameof(value), value);
					this.currentFile = value;
					// The parent's Title setter adds the '*' marker itself when the editing
					// context reports changes.
					this.parent.Title = Localization.Format(Resources.JobBuilderTitleBase, this.currentFile.Name);
				}
			}

			public IReadOnlyCollection<FileInformation> Mru => this.mru;

			/// <summary>
			/// Replaces the task list with an empty job and resets CurrentFile to the untitled,
			/// unsaved state.
			/// </summary>
			public void NewEmptyDocument()
			{
				// Stop when canceled
				if (!this.AskAndSaveChangesIfNeeded())
				{
					// Cancel in the save prompt, or a failed save, leaves the current job
					// untouched.
					return;
				}

				this.parent.InstallJob(new Job());
				this.CurrentFile = FileInformation.CreateNew();
			}

			public void BrowsAndOpenJobFromDisk()
			{
				// Stop when canceled
				if (!this.AskAndSaveChangesIfNeeded())
				{
					return;
				}

				// Opens the dialog only after any pending changes were handled, so cancelling it
				// leaves the current job and file unchanged.
				using (var dialog = new OpenFileDialog())
				{
					dialog.Filter = Resources.JobFileFilter;
					dialog.RestoreDirectory = true;
					dialog.Title = Resources.OpenJobCaption;

					if (dialog.ShowDialog(this.parent) == DialogResult.OK)
					{
						var filePath = dialog.FileName;

						try
						{
							// The MRU record is built from the chosen path, which
							// CreateFromFilePath normalizes to a full path.
							this.LoadInstallAndSetJobFromFile(filePath, FileInformation.CreateFromFilePath(filePath));
						}
						catch (Exception ex)
						{
							this.ShowOpenError(filePath, ex);
						}
					}
				}
			}

			/// <summary>
			/// Lets the user pick one library entry of the automation job type and loads it.
			/// </summary>
			public void BrowsAndOpenJobFromLibrary()
			{
				// Ask for save first, if interruption return
				if (!this.AskAndSaveChangesIfNeeded())
				{
					return;
				}

				// Stays empty until an entry is chosen, so errors raised before the selection show
				// no path.
				var filePath = string.Empty;

				try
				{
					var types = new List<InternalLibraryItemType>
					{
						InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.AutomationServicesJob)
					};
					Robustness.Validate(types != null, "The library type for Automation Services Jobs was not found in the library. The Elteno server needs to be updated.");
					using (var dlg = new LibraryOpenDialog(this.parent.libraryManager, this.parent.informationModelManager, this.parent.preferenceManager, types))
					{
						if (dlg.ShowDialog(this.parent) == DialogResult.OK)
						{
							// Only the first selected entry is opened.
							var libraryEntry = dlg.SelectedEntries[0];
							filePath = libraryEntry.Path;
							this.LoadInstallAndSetJobFromLibrary(libraryEntry);
						}
					}
				}
				catch (Exception ex)
				{
					this.ShowOpenError(filePath, ex);
				}
			}

			/// <summary>
			/// Opens an MRU entry, which is either a library path or a disk path.
			/// </summary>
			public void OpenJobFromFile(FileInformation file)
			{
				// Stop when canceled
				if (!this.AskAndSaveChangesIfNeeded())
				{
					return;
				}

				try
				{
                    Robustness.ValidateArgumentNotNull(nameof(file), file);
                    if (file.IsLibraryFile)
					{
						// Library entries cannot be resolved while offline; the exception text is
						// shown through ShowOpenError.
						if (!this.parent.application.GetService<ConnectivityService>().IsOnline)
						{
							throw new InvalidOperationException(Resources.ErrorLibraryReasonOffline);
						}

						InternalLibraryManager mgr = this.parent.libraryManager;
						var itemType = InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.AutomationServicesJob);
						Robustness.Validate(itemType != null, "The library type for Automation Services Jobs was not found in the library. The Elteno server needs to be updated.");
						// MRU library entries store only a path, so the id is looked up again on
						// every open.
						Guid libraryId = mgr.PathToId(file.FullPath, itemType);
						if (libraryId == Guid.Empty)
						{
							// A library path that no longer resolves is dropped from the MRU list
							// and preferences at once, since no later MRU update follows in this
							// case.
							this.RemoveFromMru(file, true);
							throw new LibraryException(LibraryExceptionFaultCode.EntryDoesNotExist, Resources.ErrorLibraryFileNotFound);
						}

						// Requests the item type, properties and path so that the type check and
						// CreateFromLibraryEntry have the fields they read.
						LibraryEntry libraryEntry = mgr.GetEntry(libraryId, LibraryEntry.Fields.ItemType | LibraryEntry.Fields.Properties | LibraryEntry.Fields.Path);
						this.LoadInstallAndSetJobFromLibrary(libraryEntry);
					}
					else
					{
						this.LoadInstallAndSetJobFromFile(file.FullPath, file);
					}
				}
				catch (Exception ex)
				{
					this.ShowOpenError(file.FullPath, ex);
				}
			}

			public void OpenJobFromDisk(string fullPath)
			{
                Robustness.ValidateArgumentNotNull(nameof(fullPath), fullPath);
                this.OpenJobFromFile(FileInformation.CreateFromFilePath(fullPath));
			}

			/// <summary>
			/// Downloads the entry's content to a temporary file, loads it like a disk file and
			/// records the library entry, not the temporary path, as CurrentFile.
			/// </summary>
			private void LoadInstallAndSetJobFromLibrary(LibraryEntry entry)
			{
				string? tempFile = null;
				try
				{
                    Robustness.ValidateArgumentNotNull(nameof(entry), entry);
                    Robustness.Validate(entry.ItemType.Type == InternalLibraryItemType.KnownType.AutomationServicesJob, "The selected library file is not a job file, but : " + entry.ItemType.Type);

					using (new WaitCursor(this.parent))
					{
						tempFile = this.parent.libraryManager.LoadContent(entry);
						this.LoadInstallAndSetJobFromFile(tempFile, FileInformation.CreateFromLibraryEntry(entry));
					}
				}
				finally
				{
					// tempFile stays null when LoadContent threw, so nothing is deleted in that
					// case.
					if (tempFile != null)
					{
						// Runs on success and on failure, so the downloaded copy is removed in
						// both cases.
						InternalIOUtilities.TryDeleteFile(tempFile);
					}
				}
			}

			/// <summary>
			/// filePath is what gets read; fileForMru is what gets recorded, which lets the library
			/// path record an entry while reading a temporary copy.
			/// </summary>
			private void LoadInstallAndSetJobFromFile(string filePath, FileInformation fileForMru)
			{
                Robustness.ValidateArgumentNotNull(nameof(filePath), filePath);
                Robustness.ValidateArgumentNotNull(nameof(fileForMru), fileForMru);
				using (new WaitCursor(this.parent))
				{
					using (var file = new FileStream(filePath, FileMode.Open, FileAccess.Read))
					{
						// InstallJob also clears the change flag, so the loaded job starts
						// unmodified.
						this.parent.InstallJob(Job.Deserialize(file, this.parent.application));
						// Reached only after deserialization and install succeeded, so a broken
						// file never becomes CurrentFile or enters the MRU list.
						this.AddToMruAndSetCurrentFile(fileForMru);
					}
				}
			}

			/// <summary>
			/// Picks the message by exception type: a missing file, malformed XML, or any other
			/// error with a reason line.
			/// </summary>
			private void ShowOpenError(string filePath, Exception e)
			{
				string errorText;
				if (e is FileNotFoundException)
				{
					errorText = Resources.ErrorOpenFileNotFound + Environment.NewLine + filePath;
				}
				else if (e is XmlException)
				{
					// The resource text gets the path as argument 0, and the appended line
					// receives the XML error message as argument 1.
					errorText = Localization.Format(Resources.JobFileWrongFormat + Environment.NewLine + "{1}", filePath, e.Message);
				}
				else
				{
					string errorReason = e.Message;
					if (e is LibraryException lex)
					{
						// Library failures are turned into a readable reason plus their fault
						// code.
						errorReason = GetLibraryError(lex);
					}

					errorText = Resources.ErrorOpenJobFile + Environment.NewLine + filePath + Environment.NewLine + Resources.ErrorReason + errorReason;
				}

				ErrorDialog.ShowDialog(this.parent.Title, errorText, e);
			}

			/// <summary>
			/// Chooses the save target from CurrentFile: an unsaved document prompts for a disk
			/// file, a library document is written back to its entry, and a disk document is
			/// overwritten in place. Returns whether the save succeeded.
			/// </summary>
			public bool SaveJob(Job job)
			{
				if (this.CurrentFile.IsNewFile)
				{
					return this.SaveJobToDiskWithPrompt(job);
				}
				if (this.CurrentFile.IsLibraryFile)
				{
					return this.SaveToLibrary(job);
				}

				return this.SaveJobToDiskAndAddToMru(job, this.CurrentFile.FullPath);
			}

			public bool SaveJobToDiskWithPrompt(Job job)
			{
				try
				{
					// Library and unsaved documents have no disk folder to start in; a disk path
					// is cut to 240 characters before its directory is taken.
					var initialDir = CurrentFile.IsNewFile || CurrentFile.IsLibraryFile ? null : Path.GetDirectoryName(Strings.Truncate(this.CurrentFile.FullPath, 240));

					// Directory.Exists returns false for null, so a null folder stays null and a
					// folder that no longer exists becomes null too.
					if (!Directory.Exists(initialDir))
					{
						initialDir = null;
					}
					// Set only by the callback below; the value is read as soon as SaveFileAs
					// returns, so only a callback that ran by then counts.
					var success = false;
					SaveFileHelper.SaveFileAs(
					                          Resources.SaveJobCaption,
					                          Resources.JobFileFilter,
					                          "xml",
					                          initialDir,
					                          SaveFileHelper.CleanFileName(this.CurrentFile.Name),
					                          true,
					                          param =>
					                          {
						                          if (param.Success)
						                          {
							                          success = this.SaveJobToDiskAndAddToMru(job, param.Filename);
						                          }
					                          });
					return success;
				}
				catch (Exception ex)
				{
					this.ShowSaveError(ex.Message, ex);
				}
				return false;
			}

			/// <summary>
			/// Asks for a library folder, title and keywords, then writes the job as a new or
			/// replaced library entry. Returns false on cancel or error.
			/// </summary>
			public bool SaveJobToLibraryWithPrompt(Job job)
			{
				// An existing library document seeds the dialog with its own path; anything else
				// starts with an empty path.
				var pathToSaveFrom = this.CurrentFile.IsLibraryFile && !this.CurrentFile.IsNewFile ? this.CurrentFile.FullPath : Empty;
				// Used only for the error message, so it holds the target path once the dialog has
				// supplied one.
				var fileToSave = Empty;
				try
				{
					LibraryEntry? entry;
					var itemType = InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.AutomationServicesJob);
					Robustness.Validate(itemType != null, "The library type for Automation Services Jobs was not found in the library. The Elteno server needs to be updated.");
					// show save library dialog with same type as entry to save
					using (var dlg = new SaveLibraryEntryDialog(this.parent.application, itemType, pathToSaveFrom))
					{
						// init: a) filename/title, b) description
						dlg.LibraryEntryTitle = this.CurrentFile.NameWithoutExtension;
						// Keywords are stored as one string on FileInformation and converted back
						// to a list below.
						dlg.Keywords = this.CurrentFile.LibraryKeywords;

						if (dlg.ShowDialog(this.parent) != DialogResult.OK)
						{
							return false;                                         // save canceled!
						}

						// The folder path is combined with the title only when the folder actually
						// carries a path field; otherwise the bare title is reported.
						fileToSave = dlg.CurrentFolder.ValidFields.HasFlag(LibraryEntry.Fields.Path)
								? LibraryEntry.CombinePath(dlg.CurrentFolder.Path, dlg.LibraryEntryTitle)
								: dlg.LibraryEntryTitle;

						// apply properties and create/load entry to seed the save operation
						entry = dlg.SelectedLibraryEntry;
						// An empty id means the dialog picked a title with no existing entry, so
						// an unsaved entry of the job type is created under the chosen parent
						// folder.
						if (entry.Id == Guid.Empty)
						{
							entry = LibraryEntry.CreateUnsavedEntry(itemType, entry.ParentId, entry.Title, Empty);
						}

						entry.Properties.Keywords = LibraryPropertyCollection.MakeKeywordList(dlg.Keywords);
					}

					// save the job to library
					this.SaveJobToLibraryAndAddMru(job, entry);
					return true;
				}
				catch (Exception ex)
				{
					this.ShowSaveError(fileToSave, ex);
				}

				return false;
			}

			/// <summary>
			/// Writes over the entry behind the current library document; it requires an already
			/// saved library file and resolves its id from the stored path.
			/// </summary>
			private bool SaveToLibrary(Job job)
			{
				try
				{
					InternalLibraryManager mgr = this.parent.application.GetService<InternalLibraryManager>();
					var itemType = InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.AutomationServicesJob);
					Robustness.Validate(itemType != null, "The library type for Automation Services Jobs was not found in the library. The Elteno server needs to be updated.");

					Robustness.Validate(this.CurrentFile.IsLibraryFile, "Current file is not a library file.");
					Robustness.Validate(!this.CurrentFile.IsNewFile, "Current file is not an aready saved library file.");

					// An entry moved or deleted since opening yields an empty id and is reported
					// as missing.
					Guid libraryId = mgr.PathToId(this.CurrentFile.FullPath, itemType);
					if (libraryId == Guid.Empty)
					{
						throw new LibraryException(LibraryExceptionFaultCode.EntryDoesNotExist, Resources.ErrorLibraryFileNotFound);
					}

					// save the job to library
					this.SaveJobToLibraryAndAddMru(job, mgr.GetEntry(libraryId, LibraryEntry.Fields.Properties | LibraryEntry.Fields.Path));
					return true;
				}
				catch (Exception ex)
				{
					this.ShowSaveError(this.CurrentFile.FullPath, ex);
					return false;
				}
			}

			/// <summary>
			/// Overwrites or creates the file, then records it as CurrentFile and first MRU entry;
			/// any failure is shown and returns false.
			/// </summary>
			private bool SaveJobToDiskAndAddToMru(Job job, string filePath)
			{
				try
				{
					using (Stream fs = File.Open(filePath, FileMode.Create, FileAccess.Write))
					{
						// The file is closed before the MRU update, so a failing write never
						// records the path.
						this.SaveJobToStreamAndClearModifiedFlag(job, fs);
					}
					// then set MRU
					this.AddToMruAndSetCurrentFile(FileInformation.CreateFromFilePath(filePath));
					return true;
				}
				catch (Exception e)
				{
					this.ShowSaveError(filePath, e);
				}
				return false;
			}

			/// <summary>
			/// The library manager hands a stream to the callback to fill; the entry it returns,
			/// with its final path and properties, becomes CurrentFile.
			/// </summary>
			private void SaveJobToLibraryAndAddMru(Job job, LibraryEntry entryToSave)
			{
				InternalLibraryManager mgr = this.parent.application.GetService<InternalLibraryManager>();
				LibraryEntry entryResult = mgr.Save(entryToSave, stream => this.SaveJobToStreamAndClearModifiedFlag(job, stream), LibraryEntry.Fields.Properties | LibraryEntry.Fields.Path, false);
				this.AddToMruAndSetCurrentFile(FileInformation.CreateFromLibraryEntry(entryResult));
			}

			/// <summary>
			/// Writes the job as indented XML and clears the editing context's change flag, which
			/// also removes the '*' from the title.
			/// </summary>
			private void SaveJobToStreamAndClearModifiedFlag(Job job, Stream fs)
			{
                XmlWriterSettings settings = new XmlWriterSettings()
                {
                    Indent = true,
                };
				// Disposing the writer flushes the XML into the stream before the caller closes
				// it.
				using (XmlWriter w = XmlWriter.Create(fs, settings))
				{
					Job.Serialize(job, w, this.parent.application);
				}

				// Reached only when serialization did not throw, so a failed save keeps the
				// document marked as changed.
				this.parent.editingContext.ClearChangeFlag();
			}

			/// <summary>
			/// Builds the save error text from the path, adding a library reason line only for
			/// library exceptions.
			/// </summary>
			private void ShowSaveError(string filePathToSave, Exception ex)
			{
				var errorReason = string.Empty;
				if (ex is LibraryException lex)
				{
					// show detailed library error if applicable
					errorReason = Environment.NewLine + Resources.ErrorReason + GetLibraryError(lex);
				}

				ErrorDialog.ShowDialog(this.parent.Title, Resources.ErrorSaveJobFile + Environment.NewLine + filePathToSave + errorReason, ex);
			}

			/// <summary>
			/// Returns true when the caller may go on and replace or close the document, false when
			/// it must stop. Without changes, or before the editing context exists during
			/// construction, it returns true without asking.
			/// </summary>
			public bool AskAndSaveChangesIfNeeded()
			{
				if (this.parent.editingContext == null || !this.parent.editingContext.HasChanged)
				{
					return true;
				}

				var dr = MessageBoxUtilities.ShowLocalized(
				                                           this.parent,
				                                           this.parent.Title,
				                                           MessageBoxButtons.YesNoCancel,
				                                           MessageBoxDefaultButton.Button1,
				                                           MessageBoxIcon.Question,
				                                           Resources.SaveChangesBeforeContinue,
				                                           this.CurrentFile.Name);
				switch (dr)
				{
					case DialogResult.Yes:
						// An empty job cannot be saved; the second prompt decides whether to
						// proceed anyway, discarding the changes, or to stop.
						if (!this.parent.HasTasks)
						{
							return MessageBoxUtilities.ShowLocalized(
							                                         this.parent,
							                                         this.parent.Title,
							                                         MessageBoxButtons.YesNo,
							                                         MessageBoxDefaultButton.Button1,
							                                         MessageBoxIcon.Question,
							                                         Resources.CannotSaveJobEmpty,
							                                         this.CurrentFile.Name) == DialogResult.Yes;
						}
						// A canceled or failed save returns false, so the caller keeps the current
						// document.
						return this.SaveJob(this.parent.GetJobFromDialog());

					case DialogResult.Cancel:
						return false;

					case DialogResult.No:
						return true;

					default:
						throw new EnumNotImplementedException<DialogResult>(dr);
				}
			}

			/// <summary>
			/// Maps a fault code to a localized reason and always appends the code itself, for
			/// example the unauthorized text followed by " (UserUnauthorized) "; unlisted codes
			/// give only the code part.
			/// </summary>
			private static string GetLibraryError(LibraryException lex)
			{
				string errorText;
				switch (lex.FaultCode)
				{
					case LibraryExceptionFaultCode.EntryTitleInvalid:
						errorText = Resources.ErrorLibraryReasonTitleInvalid;
						break;
					case LibraryExceptionFaultCode.EntryExist:
						errorText = Resources.ErrorLibraryReasonAlreadyExist;
						break;
					case LibraryExceptionFaultCode.EntryDoesNotExist:
						errorText = Resources.ErrorLibraryReasonNotExist;
						break;
					case LibraryExceptionFaultCode.ClientIsOffline:
						errorText = Resources.ErrorLibraryReasonOffline;
						break;
					case LibraryExceptionFaultCode.UserUnauthorized:
					case LibraryExceptionFaultCode.InsufficientPermissions:
						errorText = Resources.ErrorLibraryReasonUnauthorized;
						break;
					default:
						errorText = string.Empty;
						break;
				}
				errorText = errorText + " (" + lex.FaultCode + ") ";
				return errorText;
			}

            /// <summary>
            /// Rebuilds the in-memory list from preferences; each stored pair's flag tells whether
            /// the path is a library path or a disk path.
            /// </summary>
            public void LoadMruFromPreference()
			{
				this.mru.Clear();

				var preferences = JobExecuter.GetPreferences(this.parent.preferenceManager);
				if (preferences != null)
				{
					foreach (Tuple<bool, string> pair in preferences.GetMru())
					{
						this.mru.Add(pair.Item1 ? FileInformation.CreateFromLibraryPath(pair.Item2) : FileInformation.CreateFromFilePath(pair.Item2));
					}
				}
			}

            /// <summary>
            /// Makes the file current and moves it to the top of the MRU list: an equal older entry
            /// is removed first, so reopening the fifth entry moves it to position one rather than
            /// duplicating it.
            /// </summary>
            private void AddToMruAndSetCurrentFile(FileInformation file)
			{
				this.CurrentFile = file;
                this.RemoveFromMru(file, false);
				this.mru.Insert(0, file);

				// Keeps at most 20 entries by dropping the oldest ones from the end.
				while (this.mru.Count > 20)
				{
					this.mru.RemoveAt(this.mru.Count - 1);
				}

				this.StoreMru();
			}

            private void RemoveFromMru(FileInformation file, bool store)
            {
                // Removes every entry equal to the file, meaning the same kind and the same path
                // ignoring case.
                this.mru.RemoveAll(file.Equals);

                if (store) 
                {
                    this.StoreMru();
                }
            }

			/// <summary>
			/// Writes the whole list back as (is library, path) pairs in MRU order; nothing is
			/// stored when no preferences object is available.
			/// </summary>
			private void StoreMru()
			{
				var preferences = JobExecuter.GetPreferences(this.parent.preferenceManager);
				if (preferences != null)
				{
					var mruList = new List<Tuple<bool, string>>();

					foreach (var file in this.mru)
					{
						mruList.Add(new Tuple<bool, string>(file.IsLibraryFile, file.FullPath));
					}
					preferences.SetMru(mruList);
				}
			}

            /// <summary>
            /// Immutable description of the edited document: a disk file, a library entry, or an
            /// unsaved new document.
            /// </summary>
            public class FileInformation
            {
                private readonly string fullPath;

                /// <summary>
                /// Disk-file form; library fields stay at their empty values.
                /// </summary>
                private FileInformation(string fileName, string fullFilePath)
                {
                    this.fullPath = fullFilePath;
                    this.Name = fileName;
                    this.IsLibraryFile = false;
                    this.LibraryKeywords = Empty;
                    this.LibraryId = Guid.Empty;
                }

                /// <summary>
                /// Library form; null keywords become an empty string.
                /// </summary>
                private FileInformation(string libraryItemName, string fullLibraryPath, Guid libraryId, string? libraryKeywords)
                {
                    this.fullPath = fullLibraryPath;
                    this.Name = libraryItemName;
                    this.LibraryId = libraryId;
                    this.IsLibraryFile = true;
                    this.LibraryKeywords = libraryKeywords ?? Empty;
                }

                public string FullPath        => this.fullPath;
                public string Name            { get; private set; }
                public bool   IsLibraryFile   { get; private set; }
                public Guid   LibraryId       { get; private set; }
                /// <summary>
                /// Only CreateNew produces an empty path, so this is what marks an unsaved
                /// document.
                /// </summary>
                public bool   IsNewFile       => IsNullOrEmpty(this.FullPath);
                public string LibraryKeywords { get; private set; }
                public string NameWithoutExtension => Path.GetFileNameWithoutExtension(this.Name);

                /// <summary>
                /// GetFullPath resolves relative paths against the current directory, so equal
                /// files compare equal in the MRU list.
                /// </summary>
                public static FileInformation CreateFromFilePath(string path)
                {
                    Robustness.ValidateArgumentNotNull(nameof(path), path);
                    return new FileInformation(Path.GetFileName(Path.GetFullPath(path)), Path.GetFullPath(path));
                }

                /// <summary>
                /// The only factory that records a real library id and keywords, which are later
                /// used to copy the id and build schedule links.
                /// </summary>
                public static FileInformation CreateFromLibraryEntry(LibraryEntry libraryEntry)
                {
                    Robustness.ValidateArgumentNotNull(nameof(libraryEntry), libraryEntry);
                    return new FileInformation(libraryEntry.Title, libraryEntry.Path, libraryEntry.Id, LibraryPropertyCollection.MakeKeywordString(libraryEntry.Properties.Keywords));
                }

                /// <summary>
                /// Used for MRU entries read from preferences; id and keywords stay empty until the
                /// entry is opened again.
                /// </summary>
                public static FileInformation CreateFromLibraryPath(string path)
                {
                    Robustness.ValidateArgumentNotNull(nameof(path), path);
                    return new FileInformation(LibraryEntry.GetTitleFromPath(path), LibraryEntry.NormalizePath(path), Guid.Empty, Empty);
                }

                /// <summary>
                /// Builds the untitled document with an empty path, which makes IsNewFile true.
                /// </summary>
                public static FileInformation CreateNew()
                {
                    return new FileInformation(SaveFileHelper.CleanFileName(Resources.UntitledBaseName), Empty);
                }

                public override bool Equals(object obj)
                {
                    if (obj == null)
                    {
                        return false;
                    }

                    if (ReferenceEquals(this, obj))
                    {
                        return true;
                    }

                    if (!(obj is FileInformation that))
                    {
                        return false;
                    }

                    // A disk file and a library entry with the same path text are not equal.
                    return that.IsLibraryFile == this.IsLibraryFile && string.Equals(this.FullPath, that.FullPath, StringComparison.OrdinalIgnoreCase);
                }

                public override int GetHashCode()
                {
                    return this.FullPath.GetHashCode();
                }
            }
        }
    }
}
