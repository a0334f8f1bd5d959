/*
 * A dialog for editing an ordered list of automation tasks, showing the settings view of the
 * selected task and running or scheduling the job. Task list changes and settings views call
 * editingContext.NotifyChange; its HasChangedChanged event refreshes the title's '*' marker.
 * GetJobFromDialog builds a Job from the list order, and InstallJob does the reverse and clears
 * the change flag. Loading, saving and the recent-file list go through the nested FileHandler. The
 * parameterless constructor runs first, while editingContext and the services are still null, and
 * the code it reaches tolerates that.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;

using log4net;

using Elteno.Dxp.Application;
using Elteno.Dxp.Automation;
using Elteno.Dxp.Automation.Extension;
using Elteno.Dxp.Automation.Framework;
using Elteno.Dxp.Automation.JobBuilder.Properties;
using Elteno.Dxp.Automation.Tasks;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Forms.Application.Library.LibraryOpenSave;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;
using Elteno.Dxp.Web.Worker.Automation;

namespace Elteno.Dxp.Automation.JobBuilder
{
	/// <summary>
	/// JobBuilderForm - Contains all elements needed to edit and run jobs
	/// </summary>
	internal partial class JobBuilderForm : Form
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(JobBuilderForm));

		/// <summary>
		/// {0} receives the converted library id; the result is resolved against the server's
		/// public base address in TryCreateScheduleLink.
		/// </summary>
		private const string RelativeServerUriManageSchedule = "/elteno/#/automationServices?viewId=schedules&action=manage&libItemId={0}";
		private const string RelativeServerUriViewExecutionHistory = "/elteno/#/automationServices?viewId=activity&libItemId={0}";
		/// <summary>
		/// True only with a signed-in principal holding one of the two roles; checked on each read,
		/// not cached.
		/// </summary>
		private static bool UserAllowedToScheduleJobs =>
			EltenoPrincipal.Current != null &&
			(EltenoPrincipal.Current.IsInRole(Role.Administrator) ||
				EltenoPrincipal.Current.IsInRole(Role.SchedulingAndRoutingAdministrator));

		/// <summary>
		/// Shared change tracker: handed to every settings view, notified by list edits and cleared
		/// after loading or saving.
		/// </summary>
		private readonly TaskEditingContext editingContext;
		private readonly FileHandler fileHandler;
		private readonly AnalysisApplication application;
		private readonly InternalLibraryManager libraryManager;
		private readonly InternalInformationModelManager informationModelManager;
		private readonly PreferenceManager preferenceManager;

		/// <summary>
		/// Read once at construction; a missing server or manifest counts as not supported.
		/// </summary>
		private readonly bool supportsServerScheduler;

		/// <summary>
		/// Set while tasks are moved so that the selection changes during the move do not rebuild
		/// the settings view.
		/// </summary>
		private bool disableListSelectionUpdateHandling;
		private bool HasTasks => TasksList.Items.Count > 0;

		/// <summary>
		/// JobBuilderForm - Contains all elements needed to edit and run jobs
		/// </summary>
		public JobBuilderForm(AnalysisApplication application) : this()
		{
			Robustness.ValidateArgumentNotNull(nameof(application), application);

			this.application = application;
			this.libraryManager = application.GetService<InternalLibraryManager>();
			this.informationModelManager = application.GetService<InternalInformationModelManager>();
			this.preferenceManager = application.GetService<PreferenceManager>();
			// The null-conditional chain yields null when there is no server or manifest, and
			// comparing with true turns that into false.
			this.supportsServerScheduler = this.application.GetService<ConnectivityService>().Server?.InnerManifest?.ScheduleJobsAutomationServicesEnabled == true;
			this.MoveDownButton.Enabled = false;
			this.MoveUpButton.Enabled = false;
			this.DeleteButton.Enabled = false;

			this.editingContext = TaskEditingContext.CreateContext(this.application);
			// Assigning Title to itself strips any '*' in the getter and lets the setter add it
			// back according to the new change state.
			editingContext.HasChangedChanged += (sender, args) => Title = Title;

			// Install task registry
			TaskRegistry taskRegistry = application.GetService<TaskRegistry>();

			var contextItems = this.addButtonContextMenu.Items;
			contextItems.Clear();

			// Note, "deprecated" gets really bad sorting here,
			// since the tasks that don't have the base class TaskBase gets sorted as if deprecated = false.
			var sortedTasks = new List<Task>(taskRegistry.Tasks);
			// Deprecated tasks sort after all others; inside each group titles compare
			// case-insensitively in the current culture.
			sortedTasks.Sort((a, b) =>
			{
				// Get a for example "1B Deprecated". Tag further back if deprecated
				string textToSortHelpA = "0";
				string textToSortHelpB = "0";

				if (a is TaskBase taskA && taskA.Deprecated)
				{
					textToSortHelpA = "1";
				}

				if (b is TaskBase taskB && taskB.Deprecated)
				{
					textToSortHelpB = "1";
				}

				// Example: a deprecated task "Alpha" compares as "1Alpha" and a normal task "Copy"
				// as "0Copy", so "Copy" is listed first.
				return string.Compare(textToSortHelpA + a.Title, textToSortHelpB + b.Title, true, CultureInfo.CurrentCulture);
			});
			foreach (var availableTask in sortedTasks)
			{
				if (availableTask != null)
				{
					// Each menu item keeps the registry task in its Tag as the template for new
					// tasks.
					AddMenuItemToStrip(contextItems, availableTask.Title, this.AddTaskContextItemClick, availableTask, availableTask.Description);
				}
			}

			// With no installed tasks the menu shows one disabled placeholder item instead of
			// being empty.
			if (contextItems.Count == 0)
			{
				contextItems.Add(Resources.NoInstalledTasks).Enabled = false;
			}

			// fileHandler was created by the chained parameterless constructor, and
			// preferenceManager is set by now, so the MRU can be read.
			this.fileHandler.LoadMruFromPreference();
		}

		/// <summary>
		/// Remote jobs register themselves here through RemoteJobHandler; closing the form and the
		/// close-all command check this list.
		/// </summary>
		private readonly List<RemoteJobHandler> runningJobs = new List<RemoteJobHandler>();

		/// <summary>
		/// Runs before the public constructor's body, so editingContext and the services are still
		/// null here.
		/// </summary>
		JobBuilderForm()
		{
			this.InitializeComponent();
			this.fileHandler = new FileHandler(this);
			// A null task only resets the settings area, so the missing services are not touched.
			this.DisplayTaskInView(null);
			// Returns without a prompt because there is no editing context yet, and InstallJob
			// skips clearing the flag for the same reason.
			this.fileHandler.NewEmptyDocument();
		}

		string Title
		{
			// Strips the change marker, so "Untitled*" reads as "Untitled" and callers always work
			// with the plain title.
			get { return this.Text.TrimEnd('*'); }
			set
			{
				Robustness.ValidateArgumentNotNull(nameof(value), value);
				string newTitle = value;
				// The marker is appended only after the editing context exists and reports
				// changes.
				if (editingContext is not null && editingContext.HasChanged)
					newTitle += '*';
				this.Text = newTitle;
			}
		}

		private void JobBuilderFormDragDrop(object sender, DragEventArgs e)
		{
			string foundFile;
			// Opening goes through the normal path, including the prompt to save pending changes.
			if (AcceptsDropData(e.Data, out foundFile))
			{
				this.fileHandler.OpenJobFromDisk(foundFile);
			}
		}

		private void JobBuilderFormDragEnter(object sender, DragEventArgs e)
		{
			string foundFile;
			// Shows the copy cursor only for drops that AcceptsDropData would open.
			e.Effect = AcceptsDropData(e.Data, out foundFile) ? DragDropEffects.Copy : DragDropEffects.None;
		}

		/// <summary>
		/// Accepts exactly one existing file whose extension matches the job file filter; several
		/// files, folders or other data are rejected.
		/// </summary>
		private static bool AcceptsDropData(IDataObject data, out string foundFile)
		{
			bool result = false;
			foundFile = null;

			if (data is DataObject dataObject && dataObject.ContainsFileDropList())
			{
				var droppedFiles = dataObject.GetFileDropList();
				if (droppedFiles.Count == 1)
				{
					var droppedFile = droppedFiles[0];
					if (File.Exists(droppedFile))
					{
						var extension = Path.GetExtension(droppedFile);
						// In a file dialog filter "description|pattern" the pattern is at index 1;
						// for a pattern such as "*.ext" GetExtension yields ".ext".
						var acceptedExtension = Path.GetExtension(Resources.JobFileFilter.Split('|')[1]);

						if (extension != null && extension.Equals(acceptedExtension, StringComparison.OrdinalIgnoreCase))
						{
							foundFile = droppedFile;
							result = true;
						}
					}
				}
			}

			return result;
		}

		private void AddButtonClick(object sender, EventArgs e)
		{
			// Shows the task menu directly below the button's lower edge.
			this.addButtonContextMenu.Show(this.AddButton, new Point(0, this.AddButton.Height));
			addButtonContextMenu.Focus();
		}

		private void AddTaskContextItemClick(object sender, EventArgs e)
		{
			// A new task is built from the registry task kept in the item's Tag, so each added
			// task gets its own instance.
			Task task = Automation.Extension.Task.CreateFromTemplate((Task) ((ToolStripItem) sender).Tag);
			this.AddTaskToListView(task, true);
			this.editingContext.NotifyChange();
		}

		private void DeleteButtonClick(object sender, EventArgs e)
		{
			// Acts only on a single selection; removing the item and then calling UpdateUi
			// refreshes the button states.
			if (TasksList.SelectedItems.Count == 1)
			{
				TasksList.Items.RemoveAt(TasksList.SelectedIndices[0]);
				editingContext.NotifyChange();
				this.UpdateUi();
			}
		}

		/// <summary>
		/// Duplicates a task the selected task and list it after itself
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void DuplicateButtonClick(object sender, EventArgs e)
		{
			if (TasksList.SelectedItems.Count != 1)
			{
				Log.Warn("Not one selected when duplicate: " + TasksList.SelectedItems.Count);
				return;
			}

			var original = TasksList.SelectedItem as Task;
			if (original == null)
			{
				Log.Warn("Selected item to duplicate was not a task: " + TasksList.SelectedItem);
				return;
			}

			// The clone is inserted directly after the original and selected, and the selection
			// change shows its settings view.
			var duplicate = original.Clone();
			TasksList.Items.Insert(TasksList.SelectedIndex + 1, duplicate);
			TasksList.SelectedItem = duplicate;

			editingContext.NotifyChange();
		}

		/// <summary>
		/// Adds a new task to the list in the dialog.
		/// Selects the new task at the same time
		/// </summary>
		private void AddTaskToListView(Task task, bool select)
		{
			// Appends at the end; select is false while InstallJob fills the list so that only the
			// first task gets selected afterwards.
			TasksList.Items.Add(task);
			if (select)
			{
				TasksList.SelectedItem = task;
			}
			this.UpdateUi();
		}

		private void FileNewClick(object sender, EventArgs e)
		{
			this.fileHandler.NewEmptyDocument();
		}

		private void FileMenuOpening(object sender, EventArgs e)
		{
			// Without the automation job library type both library items are hidden for good;
			// otherwise they are enabled only when online.
			if (InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.AutomationServicesJob) == null)
			{
				tsmiOpenLibraryItem.Visible = false;
				tsmiSaveAsLibraryItem.Visible = false;
				Log.Warn("The library type for Automation Services Jobs was not found in the library. The Elteno server needs to be updated.");
			}
			tsmiOpenLibraryItem.Enabled = application.GetService<ConnectivityService>().IsOnline;
			tsmiSaveAsLibraryItem.Enabled = application.GetService<ConnectivityService>().IsOnline && this.HasTasks;
			tsmiSaveAsFile.Enabled = this.HasTasks;
			// Save needs both unsaved changes and at least one task, because an empty job cannot
			// be saved.
			tsmiSave.Enabled = editingContext.HasChanged && this.HasTasks;

			// The MRU entries live between sepBeforeClose and Close and are rebuilt on each
			// opening. Example: sepBeforeClose at 7 and Close at 11 means three old items are
			// removed at index 8.
			var lastBeforeMru = sepBeforeClose;
			var items = tsmiFile.DropDownItems;
			var start = items.IndexOf(lastBeforeMru);
			var end = items.IndexOf(tsmiClose);

			for (var i = start + 1; i < end; i++)
			{
				items.RemoveAt(start + 1);
			}

			if (this.fileHandler.Mru.Count > 0)
			{
				// Each file item is inserted in front of this separator, which therefore ends up
				// between the MRU entries and Close.
				items.Insert(start + 1, new ToolStripSeparator());
				int index = 0;
				foreach (FileHandler.FileInformation file in this.fileHandler.Mru)
				{
					index++;
					// Only the first nine entries are shown, matching the single-digit mnemonics
					// &1 to &9.
					if (index > 9)
					{
						return;
					}

					var item = new ToolStripMenuItem(Localization.FormatInvariant("&{0} {1}", index, file.Name));
					item.ToolTipText = file.FullPath;
					item.Tag = file;
					items.Insert(++start, item);
					// Each item's handler captures its own file, so clicking opens that entry
					// through the save prompt and MRU update.
					item.Click += (o, args) => this.fileHandler.OpenJobFromFile(file);
				}
			}
		}

		private void FileOpenClick(object sender, EventArgs e)
		{
			this.fileHandler.BrowsAndOpenJobFromDisk();
		}

		private void FileOpenLibraryClick(object sender, EventArgs e)
		{
			this.fileHandler.BrowsAndOpenJobFromLibrary();
		}

		private void FileSaveClick(object sender, EventArgs e)
		{
			this.fileHandler.SaveJob(this.GetJobFromDialog());
		}

		private void SaveAsButtonClick(object sender, EventArgs e)
		{
			this.fileHandler.SaveJobToDiskWithPrompt(this.GetJobFromDialog());
		}

		private void FileSaveAsLibraryItemClick(object sender, EventArgs e)
		{
			// Saving must succeed first, because the schedule link needs the library id of the
			// saved entry.
			if (!this.fileHandler.SaveJobToLibraryWithPrompt(this.GetJobFromDialog()))
			{
				return;
			}

			// Need to create the schedule link after the file is saved to get a library file path
			if (!TryCreateScheduleLink(RelativeServerUriManageSchedule, out Uri scheduleUri))
			{
				// Offer no schedule dialog.
				return;
			}

			using (var dialog = new CreateScheduleDialog(scheduleUri, () => ExecuteScheduleLink(scheduleUri)))
			{
				dialog.ShowDialog(this);
			}
		}

		private void FileCloseClick(object sender, EventArgs e)
		{
			// Activates the owner first so focus returns to it after this window closes.
			if (this.Owner != null)
			{
				this.Owner.Activate();
			}
			this.Close();
		}

		/// <summary>
		/// The save prompt and the running-jobs check both run; either one can cancel the close.
		/// </summary>
		private void JobBuilderFormFormClosing(object sender, FormClosingEventArgs e)
		{
			if (!this.fileHandler.AskAndSaveChangesIfNeeded())
			{
				e.Cancel = true;
			}

			if (!RemoteJobHandler.AskIfOkToCloseRunningJobs(this, this.runningJobs))
			{
				e.Cancel = true;
			}
		}

		private void ToolsMenuOpening(object sender, EventArgs e)
		{
			// Insert is offered only while an editable text box has focus, and its field code list
			// is rebuilt for that case.
			tsmiInsert.Enabled = GetFocusedEditableTextBox() != null;
			if (tsmiInsert.Enabled)
				PopulateFieldCodes();

			// Copy path needs a saved document; copy library id also needs a library document and
			// is hidden when the library type is missing.
			tsmiToolsCopyPath.Enabled = !this.fileHandler.CurrentFile.IsNewFile;
			tsmiToolsCopyLibraryId.Enabled = !this.fileHandler.CurrentFile.IsNewFile && this.fileHandler.CurrentFile.IsLibraryFile;
			tsmiToolsCopyLibraryId.Visible = InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.AutomationServicesJob) != null;

			// TSAS has availability to true even though not internet connected, thus making all internet/security tests here
			tsmiRunLocal.Enabled = this.HasTasks;
			tsmiRunRemote.Enabled = this.HasTasks && EltenoPrincipal.Current != null && EltenoPrincipal.Current.IsInRole(Role.TsasUsersExecutor) && application.GetService<ConnectivityService>().IsOnline;
			bool showJobScheduleControls = this.supportsServerScheduler && UserAllowedToScheduleJobs;
			this.tsmiManageJobSchedule.Visible = showJobScheduleControls;
			this.tsmiViewJobActivity.Visible = showJobScheduleControls;
			this.jobSchedulerSeparator.Visible = showJobScheduleControls;
			// Schedule items show only with server support and a permitted role, and are enabled
			// only for library documents.
			this.tsmiManageJobSchedule.Enabled = this.fileHandler.CurrentFile.IsLibraryFile;
			this.tsmiViewJobActivity.Enabled = this.tsmiManageJobSchedule.Enabled;
		}

		private void ToolsCopyPathClick(object sender, EventArgs e)
		{
			if (!this.fileHandler.CurrentFile.IsNewFile)
			{
				ClipboardHelper.TrySetText(this.fileHandler.CurrentFile.FullPath, true);
			}
		}

		private void ToolsCopyLibraryIdClick(object sender, EventArgs e)
		{
			if (!this.fileHandler.CurrentFile.IsNewFile && this.fileHandler.CurrentFile.IsLibraryFile &&
				InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.AutomationServicesJob) != null)
			{
				ClipboardHelper.TrySetText(Elteno.Dxp.Services.GuidConverter.Convert(this.fileHandler.CurrentFile.LibraryId), true);
			}
		}

		private void FieldCodesMenuOpening(object sender, CancelEventArgs e)
		{
			PopulateFieldCodes();
		}

		/// <summary>
		/// Replaces the selected text with the field code stored in the menu item's Tag. Example:
		/// "abcdef" with start 2 and length 2 becomes "abef", and inserting "X" at 2 gives "abXef".
		/// </summary>
		private void AddFieldCodeToActiveTextBox(object sender, EventArgs e)
		{
			// A text control is having focus, insert the Field Code from the menu at the selection point
			TextBox textBox = GetFocusedEditableTextBox();
            if (textBox != null)
            {
                string text = textBox.Text;
                if (textBox.SelectionLength > 0)
                    text = text.Remove(textBox.SelectionStart, textBox.SelectionLength);

                text = text.Insert(textBox.SelectionStart, (string)((ToolStripMenuItem)sender).Tag);
                textBox.Text = text;
                textBox.SelectionLength = 0;
                textBox.SelectionStart += text.Length;
            }
		}

		/// <summary>
		/// Rebuilt each time the menu opens; each item inserts one tag, and its tooltip shows the
		/// tag with a sample value.
		/// </summary>
		private void PopulateFieldCodes()
		{
			ToolStripItemCollection contextItems = ctxFieldCodes.Items;
			contextItems.Clear();
			if (GetFocusedEditableTextBox() != null)
			{
				// Use a new fake JobId as "guid" in fake tag replacer, or the first menu item will get a job ID that may exist (empty GUID)
				Guid fakeGuid = Guid.NewGuid();
				foreach (TagReplacement.Tag tagDescription in TagReplacement.CreateWithFrozenTime(fakeGuid.ToString("N"), null).Tags)
				{
					ToolStripItem toolStripItem = AddMenuItemToStrip(contextItems, tagDescription.Description, AddFieldCodeToActiveTextBox, tagDescription.TagText);
					toolStripItem.ToolTipText = Localization.Format(Resources.ToolStripToolTip, tagDescription.TagText, tagDescription.GetValue(application, null));
					toolStripItem.AutoToolTip = false;
				}
			}
		}

		/// <summary>
		/// Walks down from ActiveControl through the child that contains focus until it reaches the
		/// focused control, so text boxes nested in panels or group boxes are found. Returns null
		/// unless that control is a focused, writable TextBox.
		/// </summary>
		private TextBox GetFocusedEditableTextBox()
		{
			// 'Deep' search attempt to find active textbox, supporting Field code button etc on panel or groupbox or similar
			// after first level (i.e. controls on form).
			TextBox candidate = null;
			Control parent = this.ActiveControl;
			while (parent.ContainsFocus && !parent.Focused)
			{
				foreach (Control child in parent.Controls)
				{
					if (child.ContainsFocus)
					{
						parent = child;
						break;
					}
				}
			}

			if (parent is TextBox t && t.Focused && !t.ReadOnly)
			{
				candidate = t;
			}

			return candidate;
		}

		private void ToolsRunLocalClick(object sender, EventArgs e)
		{
            // The report window is opened before the run so status messages can be appended while
            // it runs.
            MessageForm outputForm = MessageForm.Show(this,
                Localization.Format(Resources.JobExecutionReport, fileHandler.CurrentFile.Name),
                Resources.JobExecutionDetails,
                Localization.Format(Resources.StatusStartingJob, fileHandler.CurrentFile.Name),
                false);
            // The form is disabled for the whole run and re-enabled after success, cancellation or
            // any caught exception.
            Enabled = false;
			try
			{
				JobExecuterLocal.RunJob(application, this.GetJobFromDialog(), this.fileHandler.CurrentFile.FullPath,
					feedback =>
					{
						// InProgress messages pass false; Finished, Failed, Missing and Canceled
						// pass true; any other status is reported by its value.
						switch (feedback.Status)
						{
							case ExecutionStatusCode.InProgress:
								outputForm.AppendStatusText(feedback.Message, false);
								break;

							case ExecutionStatusCode.Finished:
								outputForm.AppendStatusText(feedback.Message, true);
								break;

							case ExecutionStatusCode.Failed:
								outputForm.AppendStatusText(feedback.Message, true);
								break;

							case ExecutionStatusCode.Missing:
								outputForm.AppendStatusText(feedback.Message, true);
								break;

							case ExecutionStatusCode.Canceled:
								outputForm.AppendStatusText(feedback.Message, true);
								break;

							default:
								outputForm.AppendStatusText(Localization.Format(Resources.TaskStatusUnknown, feedback.Status), true);
								break;
						}
					});
			}
			catch (ProgressCanceledException)
			{
				outputForm.AppendStatusText(Resources.UserCancelExecution, true);
			}
			catch (Exception exception)
			{
				outputForm.AppendStatusText(Resources.ErrorExecutingLocalJob + Environment.NewLine + exception, true);
            }

            Enabled = true;
        }

		private void ToolsRunRemoteClick(object sender, EventArgs e)
		{
			// TSAS has availability to true even though not internet connected, thus making all internet/security tests here and in menu opening
			if (EltenoPrincipal.Current == null || !EltenoPrincipal.Current.IsInRole(Role.TsasUsersExecutor) || !this.application.GetService<ConnectivityService>().IsOnline)
			{
				return;
			}

			var connectivityService = this.application.GetService<ConnectivityService>();
			// The report names the server's public address, or "---" when none is known.
			var details = Localization.Format(Resources.JobExecutingOnServer, this.fileHandler.CurrentFile.Name, connectivityService.Server?.PublicEndpointUriOrNull != null ? connectivityService.Server.PublicEndpointUriOrNull.AbsoluteUri : "---");

			MessageForm outputForm = MessageForm.Show(this,
			                                          Localization.Format(Resources.JobExecutionReport, this.fileHandler.CurrentFile.Name),
			                                          Resources.JobExecutionDetails,
			                                          details, true);
			var executor = new JobExecuterRemote();
			// The handler joins runningJobs and the running-jobs menu and receives progress
			// through OnProgress; the call below only starts the run.
			var jobHandler = new RemoteJobHandler(this.runningJobs, executor, outputForm, this.runningJobsToolStripMenuItem, this.fileHandler.CurrentFile.Name);
			executor.RunJob(this.application, this.GetJobFromDialog(), jobHandler.OnProgress, this.fileHandler.CurrentFile.FullPath);
		}

		private void RunningServerJobsCloseAllJobsClick(object sender, EventArgs e)
		{
			// Closes all remote jobs only after the user confirms.
			if (RemoteJobHandler.AskIfOkToCloseRunningJobs(this, this.runningJobs))
			{
				RemoteJobHandler.CloseAllJobs(this.runningJobs);
			}
		}
		
		private void ToolsManageJobScheduleClick(object sender, EventArgs e)
		{
			if (!TryCreateScheduleLink(RelativeServerUriManageSchedule, out Uri scheduleUri))
			{
				return;
			}

			ExecuteScheduleLink(scheduleUri);
		}

		private void ToolsViewJobActivityClick(object sender, EventArgs e)
		{
			if (!TryCreateScheduleLink(RelativeServerUriViewExecutionHistory, out Uri scheduleUri))
			{
				return;
			}

			ExecuteScheduleLink(scheduleUri);
		}

		/// <summary>
		/// Opening failures are logged and shown; they never escape the click handler.
		/// </summary>
		private void ExecuteScheduleLink(Uri scheduleUri)
		{
			try
			{
				WebLink.Open(scheduleUri);
			}
			catch (Exception httpEx)
			{
				Log.Error("Failed to open scheduling in server.", httpEx);
				ErrorDialog.ShowDialog(this.Title, Resources.ErrorOpeningSchedulingUrl, httpEx);
			}
		}

		/// <summary>
		/// Returns false and logs the reason unless scheduling is supported, the user holds a
		/// permitted role, the document is a library entry and a server base address is known.
		/// Because the relative template starts with '/', Uri(base, relative) replaces any path in
		/// the base address.
		/// </summary>
		private bool TryCreateScheduleLink(string relativeUriForLibraryItem, out Uri uri)
		{
			uri = null;
			if (!this.supportsServerScheduler)
			{
				Log.Error("Ran ExecuteScheduleLink without having a enabled functionality.");
				return false;
			}

			if (!UserAllowedToScheduleJobs)
			{
				Log.Error("Ran ExecuteScheduleLink without being in role.");
				return false;
			}

			if (!this.fileHandler.CurrentFile.IsLibraryFile)
			{
				Log.Error("Ran ExecuteScheduleLink without having a library file.");
				return false;
			}

			var relativeUri = Localization.FormatInvariant(relativeUriForLibraryItem, Elteno.Dxp.Services.GuidConverter.Convert(this.fileHandler.CurrentFile.LibraryId));
			var baseUri = MelbeNoLink.GetEltenoServerPublicUri(this.application.GetService<ConnectivityService>());
			if (baseUri == null)
			{
				Log.Error("Ran ExecuteScheduleLink without having a server uri.");
				return false;
			}

			uri = new Uri(baseUri, relativeUri);
			return true;
		}

		/// <summary>
		/// Replaces the list contents with the job's tasks, skipping null entries, then selects the
		/// first task or clears the view, and finally marks the document unchanged.
		/// </summary>
		private void InstallJob(Job job)
		{
			Robustness.ValidateArgumentNotNull(nameof(job), job);

			ListBox list = this.TasksList;
			list.BeginUpdate();
			list.Items.Clear();
			foreach (Automation.Extension.Task task in job.Tasks)
			{
				if (task != null)
				{
					this.AddTaskToListView(task, false);
				}
			}
			list.EndUpdate();
			if (list.Items.Count > 0)
			{
				// The selection change raises SelectedValueChanged, which shows the first task's
				// settings view.
				list.SelectedItem = list.Items[0];
			}
			else
			{
				this.DisplayTaskInView(null);
			}
			UpdateUi();

			if (this.editingContext != null)
			{
				// Done last so filling the list never counts as an edit; skipped during
				// construction while the context is still null.
				this.editingContext.ClearChangeFlag();
			}
		}

		/// <summary>
		/// Builds a new Job on each call from the current list order; the tasks themselves are
		/// placed in it, not copies.
		/// </summary>
		private Job GetJobFromDialog()
		{
			var newJob = new Job();
			foreach (var task in this.TasksList.Items)
			{
				newJob.Tasks.Add(task as Automation.Extension.Task);
			}
			return newJob;
		}

		private void TasksListSelectedValueChanged(object sender, EventArgs e)
		{
			// Skipped while tasks are moved; MoveSelectedTaskListItem updates the buttons itself
			// afterwards.
			if (this.disableListSelectionUpdateHandling)
				return;

			using (new WaitCursor(this))
			{
				UpdateUi();

				var list = (ListBox) sender;
				var task = (Automation.Extension.Task) list.SelectedItem;

				this.DisplayTaskInView(task);
			}
		}

		/// <summary>
		/// Hides the settings panel, removes and disposes the previous view, then shows a view for
		/// the task. The view comes from the view registry, else UnknownTaskControl for unknown
		/// tasks, else DefaultJobSettingsControl. With a null task the panel stays hidden.
		/// </summary>
		private void DisplayTaskInView(Automation.Extension.Task? task)
		{
			this.SettingsGroupBox.Text = Localization.Format(Resources.TaskSettingsFrameHeader, task != null ? task.Title : Resources.SelectedTask);
			this.SettingsPanel.Visible = false;

			// Try to dispose all active task views controls
			var toBeRemoved = this.SettingsPanel.Controls.Cast<Control>().ToList();
			this.SettingsPanel.Controls.Clear();

			try
			{
				toBeRemoved.ForEach(control =>
				                    {
					                    control.Dispose();
				                    });
			}
			catch (Exception disposeEx)
			{
				// A failing Dispose is only logged, so the new view is still installed.
				Log.Error("Failed to dispose controls.", disposeEx);
			}

			if (task != null)
			{
				try
				{
					BaseTasksControl? view = null;

					ViewRegistry viewRegistry = application.GetService<ViewRegistry>();

					try
					{
						view = viewRegistry.CreateView<BaseTasksControl>(task, task.GetType());
					}
					catch (ArgumentException taskViewException)
					{
						Log.Error("Failed to create view for task " + task.GetType(), taskViewException);
					}

					UnknownTask? unknownTask = task as UnknownTask;

					// Default: The view/control is unknown to this JobBuilder.
					// Users can fix this by adding the GUI assembly to the extensions folder.
					if (view == null && unknownTask != null)
					{
						view = new UnknownTaskControl(unknownTask);
					}

					// In this context, null means that the view type is unknown to both the view registry and JobBuilder, but the task itself is probably known.
					// Use DefaultJobSettingsControl instead.
					if (view == null)
					{
						view = new DefaultJobSettingsControl(task);
					}

					// Setting the editing context before UpdateControls lets the view report its
					// edits as document changes.
					view.EditingContext = editingContext;
					view.UpdateControls();
					view.Dock = DockStyle.Fill;

					this.SettingsPanel.Controls.Add(view);
					// The panel scrolls when it becomes smaller than the view's minimum size.
					this.SettingsPanel.AutoScrollMinSize = view.MinimumSize;

					this.SettingsPanel.Visible = true;
				}
				catch (Exception ex)
				{
					// After a failure the panel is shown again, with whatever it holds, before the
					// error dialog.
					this.SettingsPanel.Visible = true;
					ErrorDialog.ShowDialog(Title, Localization.Format(Resources.FailedToInstallTask, task.Title), ex);
				}
			}
		}

		private void MoveDownButtonClick(object sender, EventArgs e)
		{
			MoveSelectedTaskListItem(false);
		}

		private void MoveUpButtonClick(object sender, EventArgs e)
		{
			MoveSelectedTaskListItem(true);
		}

		/// <summary>
		/// Moves every selected task one place up or down; a task already at the edge stays where
		/// it is. Upward moves go through the indices in ascending order. Example: [A,B,C] with B
		/// and C selected gives [B,A,C], then [B,C,A].
		/// </summary>
		private void MoveSelectedTaskListItem(bool upwards)
		{
			ListBox list = this.TasksList;
			int itemsCount = list.Items.Count;
			int selectedTaskCount = list.SelectedItems.Count;

			if (itemsCount <= 0 || selectedTaskCount <= 0)
			{
				return;
			}

			// Suppresses the selection handler during remove and insert so the settings view is
			// not rebuilt.
			this.disableListSelectionUpdateHandling = true;
			list.BeginUpdate();
			var selectedIndices = new int[selectedTaskCount];
			list.SelectedIndices.CopyTo(selectedIndices, 0);
			Automation.Extension.Task? newSelectedItem = null;

			if (upwards)
			{
				foreach (int selectedIndex in selectedIndices)
				{
					int newIndex = selectedIndex - 1;
					if (newIndex >= 0)
					{
						// Move a task up
						newSelectedItem = (Automation.Extension.Task)list.Items[selectedIndex];
						list.Items.RemoveAt(selectedIndex);
						list.Items.Insert(newIndex, newSelectedItem);
					}
				}
			}
			else
			{
				// We need to move the items down in reverse order in order to avoid
				// collision when moving an item to an index that may contain another item.
				// Example: Moving item 1 and 2 with items [1,2,3] would result in [?,1,2] => [?,?,1] => [?,2,1]
				//          As we can see, only the task from index 1 would be moved.
				for (int i = selectedIndices.Length - 1; i >= 0; i--)
				{
					int selectedIndex = selectedIndices[i];
					int newIndex = selectedIndex + 1;
					if (newIndex < itemsCount)
					{
						// Move a task down
						newSelectedItem = (Automation.Extension.Task)list.Items[selectedIndex];
						list.Items.RemoveAt(selectedIndex);
						list.Items.Insert(newIndex, newSelectedItem);
					}
				}
			}

			list.EndUpdate();

			// Only the last moved task is selected again afterwards.
			this.TasksList.SelectedItem = newSelectedItem;

			// Cleared after the selection is set, so the open settings view belongs to the moved
			// task and is kept.
			this.disableListSelectionUpdateHandling = false;

			// Every completed move marks the document as changed.
			this.editingContext.NotifyChange();

			this.UpdateUi();
		}

		private void TasksListMouseMove(object sender, MouseEventArgs e)
		{
			// IndexFromPoint returns a negative value when the pointer is not over an item, so the
			// tooltip is cleared then.
			var mouseIndex = this.TasksList.IndexFromPoint(e.Location);

			if (mouseIndex >= 0 && mouseIndex < this.TasksList.Items.Count)
			{
				Automation.Extension.Task task = (Automation.Extension.Task)this.TasksList.Items[mouseIndex];
				// The tooltip is set only when the title differs, so it is not reset on every
				// mouse move.
				if (this.toolTip.GetToolTip(this.TasksList) != task.Title)
				{
					this.toolTip.SetToolTip(this.TasksList, task.Title);
				}
			}
			else if (!string.IsNullOrWhiteSpace(this.toolTip.GetToolTip(this.TasksList)))
			{
				this.toolTip.SetToolTip(this.TasksList, null);
			}
		}

		private void DebugSetWorkerUrlToolStripMenuItemClick(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Enables delete and duplicate only with a selection; move buttons follow the first
		/// selected index. Example: with three tasks, index 2 disables Move down and index 0
		/// disables Move up.
		/// </summary>
		private void UpdateUi()
		{
			this.DeleteButton.Enabled = this.TasksList.SelectedItem != null;
			this.duplicateButton.Enabled = this.TasksList.SelectedItem != null;

			if (this.TasksList.SelectedItem == null)
			{
				this.MoveDownButton.Enabled = false;
				this.MoveUpButton.Enabled = false;
			}
			else
			{
				this.MoveDownButton.Enabled = this.TasksList.SelectedIndices[0] + 1 != this.TasksList.Items.Count;
				this.MoveUpButton.Enabled = this.TasksList.SelectedIndices[0] != 0;
			}

			// The no-tasks label replaces the list, which is disabled while empty.
			this.lblNoTasks.Visible = !HasTasks;
			this.TasksList.Enabled = HasTasks;
		}

		/// <summary>
		/// Adds an item that calls eventHandler on click and keeps tag for it; a blank or
		/// whitespace tooltip is not set.
		/// </summary>
		private static ToolStripItem AddMenuItemToStrip(ToolStripItemCollection itemsToAddTo, string name, EventHandler eventHandler, object tag, string? toolTipText = null)
		{
			ToolStripItem result = itemsToAddTo.Add(name, null, eventHandler);
			result.Tag = tag;
			if (!string.IsNullOrWhiteSpace(toolTipText))
			{
				result.ToolTipText = toolTipText;
			}

			return result;
		}
	}
}
