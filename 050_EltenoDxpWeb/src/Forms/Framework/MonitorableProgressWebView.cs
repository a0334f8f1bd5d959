/*
 * Shows a progress tree in a web view by sending script calls to the page. SetProgress stores the
 * root progress and the callbacks, then sends a full initialize script. Update(bool) sends
 * incremental update scripts, but only after the page has called back "Initialized". Display lines
 * are built by walking visible children depth-first before each progress itself. Per-progress
 * state records which subtasks were already emitted, so each update carries only new lines. The
 * clipboard history is a separate table built from the same tree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using Newtonsoft.Json.Linq;

using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data.Formats.Stdf;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web;

namespace Elteno.Dxp.Web.Forms.Framework {
	/// <summary>
	/// Shows the progress of a monitorable progress.
	/// </summary>
	internal class MonitorableProgressWebView : NonDocumentWebView {

		/// <summary>
		/// Guards only the initialized flag, which InvokeReadOnBackgroundThreadCore sets off the UI
		/// thread and Update(bool) reads.
		/// </summary>
		private readonly object lockObject = new object();

		/// <summary>
		/// Keyed by ActualProgress, so children that resolve to the same underlying progress share
		/// one cursor and one set of duplicate filters. It is cleared on every initialize, which
		/// makes a re-initialization emit all lines again.
		/// </summary>
		private readonly Dictionary<MonitorableProgress, TextProgressInformation> textProgressInformationForProgresses =
			new Dictionary<MonitorableProgress, TextProgressInformation>();

		/// <summary>
		/// Passed to WebProgress.CreateForForms on every initialize and update, and cleared
		/// together with the text state.
		/// </summary>
		private readonly WebProgress.LengthOfSubtaskForms lengthOfSubTask = new WebProgress.LengthOfSubtaskForms();

		private MonitorableProgress mainProgress;

		/// <summary>
		/// Stays false from SetProgress until the page reports "Initialized"; while false,
		/// Update(bool) sends nothing.
		/// </summary>
		private bool initialized;
		private Action onCloseOrCancel;
		private bool closeDialogWhenFinished;
		private bool showDetails;
		private Action<bool> closeDialogWhenFinishedCheckboxCallback;
		private Action<bool> showDetailsCallback;

		public MonitorableProgressWebView(IServiceProvider serviceProvider)
			: base(serviceProvider) {

		}

		/// <summary>
		/// Do not call from background, suspend or BeginInvoke!
		/// </summary>
		/// <param name="mainProgress"></param>
		/// <param name="onCloseOrCancel"></param>
		/// <param name="closeDialogWhenFinished"></param>
		/// <param name="showDetails"></param>
		/// <param name="closeDialogWhenFinishedCheckboxCallback"></param>
		/// <param name="showDetailsCallback"></param>
		public void SetProgress(MonitorableProgress mainProgress, Action onCloseOrCancel, bool closeDialogWhenFinished, bool showDetails, Action<bool> closeDialogWhenFinishedCheckboxCallback, Action<bool> showDetailsCallback) {
			this.closeDialogWhenFinishedCheckboxCallback = closeDialogWhenFinishedCheckboxCallback;
			this.showDetailsCallback = showDetailsCallback;

			this.closeDialogWhenFinished = closeDialogWhenFinished;
			this.showDetails = showDetails;

			this.mainProgress = mainProgress;
			this.onCloseOrCancel = onCloseOrCancel;
			// Reset under the lock so that no update is sent until the newly initialized page
			// calls back.
			lock (this.lockObject) {
				initialized = false;
			}

			ClearAll();

			// The initialize script rebuilds every line from scratch and also sends the current
			// checkbox states.
			Update(GetInitializingUpdateScript());
		}

		internal void ClearAll() {
			textProgressInformationForProgresses.Clear();
			lengthOfSubTask.Clear();
		}

		internal void EmptyContent() {
			this.Update("Elteno.Framework.MonitorableProgress.closeForms('{0}');", this.Id);
		}

		/// <summary>
		/// Emits nothing when no progress has been set yet; otherwise it embeds the same initialize
		/// script that SetProgress sends.
		/// </summary>
		protected override void InitializeCore(StringBuilder scriptBuilder) {
			var script = string.Empty;

			if (this.mainProgress != null) {
				script = this.GetInitializingUpdateScript();
			}

			scriptBuilder.Append(script);
		}

		/// <summary>
		/// Gets the details text (like <code>initial: Api.Application.UpdateAsync - Starting</code>).
		/// </summary>
		/// <param name="progress"></param>
		/// <param name="textProgressInformation"></param>
		/// <param name="prependProgressTitle"></param>
		/// <returns></returns>
		private IEnumerable<string> GetSubtaskDetailsTexts(MonitorableProgress progress, TextProgressInformation textProgressInformation, bool prependProgressTitle) {
			// NextSubtaskIndex is a cursor into Subtasks, so only subtasks added since the last
			// call are visited. For example, with a cursor of 3 and 5 subtasks, indexes 3 and 4
			// are processed and the cursor ends at 5. The cursor advances even when a subtask
			// yields no text.
			List<Subtask> subTasks = progress.Subtasks;
			List<string> entries = new List<string>();
			if (subTasks.Count > textProgressInformation.NextSubtaskIndex) {
				while (textProgressInformation.NextSubtaskIndex < subTasks.Count) {
					Subtask subTask = subTasks[textProgressInformation.NextSubtaskIndex];
					string detailText;
					if (prependProgressTitle) {
						detailText = GetSubtaskDetailsText(subTask, textProgressInformation, progress);
					} else {
						detailText = GetSubtaskDetailsText(subTask, textProgressInformation);
					}
					if (detailText != null) {
						entries.Add(detailText);
					}
					textProgressInformation.NextSubtaskIndex++;
				}
			}
			// Only the root call passes false, so only the main progress gets a completion line.
			// StringEntries suppresses the line only when the identical timestamped text was
			// already recorded.
			if (!prependProgressTitle && progress.GetStatus() == MonitorableProgress.Status.Completed) {
				string message = DateTime.Now.ToLongTimeString() + " : " + WebControlResources.ProgressDone;
				if (textProgressInformation.StringEntries.Add(message)) {
					entries.Add(message);
				}
			}
			return entries;
		}

		/// <summary>
		/// Builds "time : title", or "time : progress title : title" for child progresses, and
		/// trims trailing spaces. Returns null for a null subtask or for text that was already
		/// shown.
		/// </summary>
		private string GetSubtaskDetailsText(Subtask subtask, TextProgressInformation textProgressInformation, MonitorableProgress progress = null) {
			if (subtask == null)
				return null;

			var startTimeString = subtask.StartTimeLocal.ToLongTimeString();

			string fullText;

			if (progress == null) {
				fullText = (startTimeString + " : " + subtask.Title).TrimEnd();
			} else {
				fullText = (startTimeString + " : " + progress.Title + " : " + subtask.Title).TrimEnd();
			}

			// A suppressed subtask is not added to TaskEntries, so its children indent relative to
			// the nearest ancestor that was shown.
			if (!textProgressInformation.StringEntries.Add(fullText)) {
				return null;
			}
			textProgressInformation.TaskEntries.Add(subtask);
			// Three spaces per level, capped by GetSpaces. For example, level 2 gives 6 spaces,
			// and level 10 gives 30, which is capped to 24.
			return GetSpaces(GetIndentation(subtask, textProgressInformation) * 3) + fullText;
		}

		/// <summary>
		/// Gets the main and detail texts of a progress.
		/// </summary>
		/// <param name="progress"></param>
		/// <param name="prependProgressTitle"></param>
		/// <returns></returns>
		private List<string> GetProgressTexts(MonitorableProgress progress, bool prependProgressTitle = false) {
			// Children are processed first and recursively, each with its progress title prefixed,
			// so child lines come before the parent's own lines.
			var entries = new List<string>();
			foreach (var child in progress.VisibleChildren) {
				entries.AddRange(GetProgressTexts(child, true));
			}
			var actualProgress = progress.ActualProgress;
			TextProgressInformation textProgressInformation;
			if (!this.textProgressInformationForProgresses.TryGetValue(actualProgress, out textProgressInformation)) {
				textProgressInformation = new TextProgressInformation();
				this.textProgressInformationForProgresses[actualProgress] = textProgressInformation;
			}
			entries.AddRange(GetSubtaskDetailsTexts(actualProgress, textProgressInformation, prependProgressTitle));
			return entries;
		}

		/// <summary>
		/// ClearAll resets every cursor, so the entries list holds the complete history, and
		/// userCancelling is always false here.
		/// </summary>
		private string GetInitializingUpdateScript() {
			ClearAll();
			List<string> entries = GetProgressTexts(this.mainProgress, false);
			WebProgress webProgress = WebProgress.CreateForForms(this.mainProgress, entries, lengthOfSubTask, false);

			return
				Localization.FormatInvariant(
					"Elteno.Framework.MonitorableProgress.initializeForms('{0}',{1},{2},{3});", Id,
					JsonSerializer.Serialize(webProgress.ToBundle()), JsonSerializer.Serialize(this.closeDialogWhenFinished),
					JsonSerializer.Serialize(this.showDetails));
		}

		/// <summary>
		/// Unlike the initialize script, this keeps the cursors, so entries holds only the lines
		/// added since the previous script.
		/// </summary>
		private string GetUpdateScript(bool userCancelling) {
			List<string> entries = GetProgressTexts(this.mainProgress, false);
			WebProgress webProgress = WebProgress.CreateForForms(this.mainProgress, entries, this.lengthOfSubTask, userCancelling);

			return
				Localization.FormatInvariant("Elteno.Framework.MonitorableProgress.updateForms('{0}',{1});", Id,
					JsonSerializer.Serialize(webProgress.ToBundle()));
		}

		/// <summary>
		/// Twenty-four spaces equals eight levels; any deeper level gets the same 24.
		/// </summary>
		private static string GetSpaces(int spaces) {
			// If progress is deep the progress texts gets truncated. This way it's still readable.
			return new string(' ', Math.Min(24, spaces));
		}

		/// <summary>
		/// Gets the indentation of a Subtask in a Progress
		/// </summary>
		/// <param name="task"></param>
		/// <param name="textProgressInformation"></param>
		/// <returns></returns>
		private int GetIndentation(Subtask task, TextProgressInformation textProgressInformation) {
			// Walks the ParentScope chain, and only ancestors that were shown add a level. The
			// result is memoized per subtask. For example, A is shown at 0; its child B is shown
			// at 1; C, a child of B, is suppressed; D, a child of C, is shown at 2, because C adds
			// no level. The first value computed is kept even if an ancestor is shown later.
			int indentation;
			if (!textProgressInformation.Indentation.TryGetValue(task, out indentation)) {
				Subtask parentScope = task.ParentScope;
				if (parentScope != null) {
					if (textProgressInformation.TaskEntries.Contains(parentScope)) {
						indentation = GetIndentation(parentScope, textProgressInformation) + 1;
					} else {
						indentation = GetIndentation(parentScope, textProgressInformation);
					}
				} else {
					indentation = 0;
				}
				textProgressInformation.Indentation.Add(task, indentation);
			}
			return indentation;
		}

		/// <summary>
		/// Holds the per-progress display state: the subtask cursor, the indent cache, the shown
		/// texts and the subtasks that were actually shown.
		/// </summary>
		private class TextProgressInformation {
			public TextProgressInformation() {
			}

			/// <summary>
			/// Keeps track of the next Subtask that is to be displayed in the Progress window.
			/// </summary>
			internal int NextSubtaskIndex { get; set; }

			/// <summary>
			/// Stores the Indentation for each Subtask.
			/// </summary>
			public Dictionary<Subtask, int> Indentation { get; } = new Dictionary<Subtask, int>();

			/// <summary>
			/// Stores all unique subtask texts to ensure no duplicates are shown.
			/// </summary>
			public HashSet<string> StringEntries { get; } = new HashSet<string>();

			/// <summary>
			/// Stores all unique subtask entries, to ensure the ones not shown can call it's parents, and they call their parents etc.
			/// </summary>
			public HashSet<Subtask> TaskEntries { get; } = new HashSet<Subtask>();
		}

		/// <summary>
		/// Only "Initialized" is accepted; it enables updates and returns the view size to the
		/// page. Any other method throws.
		/// </summary>
		protected override IReadResult InvokeReadOnBackgroundThreadCore(string method, string args) {
			if (method == "Initialized") {
				lock (this.lockObject) {
					this.initialized = true;
				}

				return new JsonBundle { ["width"] = Size.Width, ["height"] = Size.Height }.AsReadResult();
			}
			throw new InvalidOperationException();
		}

		/// <summary>
		/// Handles actions sent from the page; an unknown action name throws.
		/// </summary>
		protected override void InvokeModifyCore(string method, string args) {
			switch (method) {
				case "CloseOrCancel":
					this.onCloseOrCancel();
					break;
				case "SetCloseDialogWhenFinished":
					// A missing "newValue" is read as false.
					bool newValue = JsonBundle.Deserialize(args).GetBool("newValue", false);
					// The value is stored so that a later initialize script sends back the user's
					// choice.
					this.closeDialogWhenFinished = newValue;
					this.closeDialogWhenFinishedCheckboxCallback(newValue);
					break;
				case "SetShowDetails":
					newValue = JsonBundle.Deserialize(args).GetBool("newValue", false);
					this.showDetails = newValue;
					this.showDetailsCallback(newValue);
					break;
				case "CopyToClipboard":
					string progressHistory = CreateProgressHistory();
					this.RequireService<IClipboard>().SetText(progressHistory);
					break;
				default:
					throw ExceptionHelper.Argument("Unknown action '{0}'.", method);
			}
		}

		/// <summary>
		/// Writes a four-column table of time, progress path, task and elapsed time, visiting
		/// children before the main progress as the display does. alreadyReported is shared across
		/// the walk, so a progress reached through more than one path is written once. The stream
		/// is then rewound and read back as text.
		/// </summary>
		private string CreateProgressHistory() {
			StdfTableMetadataBuilder b = new StdfTableMetadataBuilder();
			b.AddColumn(new StdfColumnMetadata(WebControlResources.CopyToClipboard_Time, StdfValueType.DateTime));
			b.AddColumn(new StdfColumnMetadata(WebControlResources.CopyToClipboard_Progress, StdfValueType.String));
			b.AddColumn(new StdfColumnMetadata(WebControlResources.CopyToClipboard_Task, StdfValueType.String));
			b.AddColumn(new StdfColumnMetadata(WebControlResources.CopyToClipboard_ElapsedTime, StdfValueType.TimeSpan));
			StdfTableMetadata r = b.Build();

			using (var stream = new ChunkedMemoryStream()) {
				using (StdfTableWriter writer = new StdfTableWriter(stream, r)) {
					var alreadyReported = new HashSet<MonitorableProgress>();
					GetProgressHistoryForChildren(this.mainProgress.VisibleChildren, string.Empty, writer, alreadyReported);
					GetProgressHistoryForProgress(this.mainProgress, string.Empty, writer, alreadyReported);
					writer.Flush();
					stream.Seek(0L, SeekOrigin.Begin);
					return new StreamReader(stream).ReadToEnd();
				}
			}
		}

		/// <summary>
		/// Visits grandchildren before their parent, so the deepest progresses are written first,
		/// and titles accumulate along the path.
		/// </summary>
		private static void GetProgressHistoryForChildren(IEnumerable<MonitorableProgress> children, string parentTitle, StdfTableWriter writer, HashSet<MonitorableProgress> progressesReported) {
			foreach (var child in children) {
				string newParentTitle = GetNewParentTitle(child, parentTitle);
				GetProgressHistoryForChildren(child.VisibleChildren, newParentTitle, writer, progressesReported);
				GetProgressHistoryForProgress(child, newParentTitle, writer, progressesReported);
			}
		}

		/// <summary>
		/// For example, " Load " under "Import" becomes "Import =&gt; Load", and a top-level child
		/// gets only its own trimmed title.
		/// </summary>
		private static string GetNewParentTitle(MonitorableProgress progress, string parentTitle) {
			if (!string.IsNullOrEmpty(parentTitle)) {
				return parentTitle + " => " + progress.Title.Trim();
			}
			return progress.Title.Trim();
		}

		/// <summary>
		/// Writes one row per distinct combination of start time, path and subtask title, leaving
		/// elapsed time empty. A completed progress adds a Done row with FinishTime and Elapsed. A
		/// progress with no subtasks writes no rows, not even Done, but it is still marked as
		/// reported.
		/// </summary>
		private static void GetProgressHistoryForProgress(MonitorableProgress progress, string progressTitle, StdfTableWriter writer, ISet<MonitorableProgress> progressesReported) {
			var actualProgress = progress.ActualProgress;
			if (progressesReported.Add(actualProgress)) {
				var subtasks = actualProgress.Subtasks;
				var uniqueEntries = new HashSet<string>();
				if (!subtasks.Any()) {
					return;
				}
				foreach (var subtask in subtasks) {
					string entry = string.Format("{0},{1},{2}", subtask.StartTimeLocal, progressTitle, subtask.Title).Trim();
					if (uniqueEntries.Add(entry)) {
						writer.WriteValue(subtask.StartTimeLocal);
						writer.WriteValue(progressTitle);
						writer.WriteValue(subtask.Title.Trim());
						writer.WriteValue(null);
						writer.WriteLine();
					}
				}
				if (actualProgress.GetStatus() == MonitorableProgress.Status.Completed) {
					writer.WriteValue(actualProgress.FinishTime);
					writer.WriteValue(progressTitle);
					writer.WriteValue(WebControlResources.ProgressDone);
					writer.WriteValue(actualProgress.Elapsed);
					writer.WriteLine();
				}
			}
		}

		/// <summary>
		/// Returns false and sends nothing until the page has reported "Initialized". The lock
		/// covers only this check, and the script is built outside it.
		/// </summary>
		internal bool Update(bool userCancelling) {
			lock (this.lockObject) {
				if (!this.initialized) {
					// Don't do anything unless we have processed the full HTML code.
					return false;
				}
			}
			Update(GetUpdateScript(userCancelling));
			return true;
		}
	}
}
