/*
 * Runs the save-to-library flow for the web client, which covers saving the analysis, publishing a
 * mod, or exporting a data table as SBDF. The client drives it through InvokeModifyCore with
 * "BeginSaveFlow", "Save" and "CancelSaveFlow". BeginSaveFlow enters modal state, records the undo
 * stack size and a fresh sticky transaction id, stores the request bundle and sends a script that
 * opens the matching dialog. "Save" dispatches on the posted action, and when the chosen save
 * method returns true it leaves modal state and commits the sticky transaction, or rolls it back
 * for SaveCopy. The preview rendering handle and the child views are replaced on each begin and
 * released on cancel, on document closing or on Dispose.
 */
using Elteno.Dxp.Shared;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;

using log4net;

using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.UserSettings;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Persistence.FileFormat;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Data;
using Elteno.Dxp.Web.Mods;

namespace Elteno.Dxp.Web {
	/// <summary>
	/// Web control for the Save As functionality.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class SaveWebView : NonDocumentWebView {

		/// <summary>
		/// Keys of the JSON bundles this view sends to client scripts and reads back from the
		/// "Save" arguments, so each must match the name the client posts.
		/// </summary>
		private const string DataTableNameProperty = "dataTableName";
		private const string DataSelectionNameProperty = "dataSelectionName";
		private const string ActionProperty = "action";
		private const string ConfirmmessageProperty = "confirmMessage";
		private const string ConfirmTitleProperty = "confirmTitle";
		private const string DataaccesssettingsviewIdProperty = "dataAccessSettingsViewId";
		private const string DatacachingbehaviorProperty = "dataCachingBehavior";
		private const string DatacachingbehaviorDescriptionProperty = "dataCachingBehaviorDescription";
		private const string DeleteBookmarksProperty = "deleteBookmarks";
		private const string DescriptionProperty = "description";
		private const string FolderIdProperty = "folderId";
		private const string ItemTypeProperty = "itemType";
		private const string KeywordsProperty = "keywords";
		private const string ModIdProperty = "modId";
		private const string SuggestedtitleProperty = "suggestedTitle";
		private const string TitleProperty = "title";

		private static readonly ILog Log = LogManager.GetLogger(typeof(SaveWebView));

		private readonly AnalysisApplication analysisApplication;
		private readonly IAnalysisWebView analysisWebView;
		private readonly InstalledMods installedMods;

		/// <summary>
		/// Put into modal state when a flow begins and taken out of it when the flow ends by a
		/// completed save or a cancel.
		/// </summary>
		private readonly Elteno.Dxp.Data.Access.AddData.IAddDataViewHandler viewHandler;
		/// <summary>
		/// Bundle posted by BeginSaveFlow; non-null while a flow is open. InitializeCore replays
		/// it, and it is cleared on a completed save or on cancel.
		/// </summary>
		private JsonBundle currentSaveOperation;
		/// <summary>
		/// Child view created for analysis saves; its id goes to the client, and its
		/// CachingBehaviorChanged event drives bottom bar updates.
		/// </summary>
		private DataAccessSettingsWebView dataAccessSettingWebView;

		/// <summary>
		/// Child view used by the publish-mod dialog; a new one replaces and disposes the previous
		/// one on each mod flow.
		/// </summary>
		private OverwriteLibraryEntryWebView overwriteWebView;
		/// <summary>
		/// Handle from LibraryPreview.StartPreviewGeneration; disposed before a new one is started
		/// and whenever a flow ends, so at most one is held.
		/// </summary>
		private IDisposable previewRendering;

		/// <summary>
		/// int.MaxValue means no flow is open, so the "stack grew" test in
		/// RollbackStickyTransaction can never pass and nothing is undone.
		/// </summary>
		private int initialUndoStackSizeWhenStartingStickyTransaction = int.MaxValue;
		/// <summary>
		/// Guid.Empty outside a flow; during a flow it is handed to DataAccessSettingsWebView and
		/// ExecuteStickyTransaction so their edits use one shared sticky transaction.
		/// </summary>
		private Guid stickyTransactionGuid = Guid.Empty;

		public SaveWebView(AnalysisApplication analysisApplication, IAnalysisWebView analysisWebView, Elteno.Dxp.Data.Access.AddData.IAddDataViewHandler viewHandler) : base(analysisApplication) {
			this.analysisApplication = analysisApplication;
			this.viewHandler = viewHandler;
			this.analysisWebView = analysisWebView;
			this.installedMods = analysisApplication.RequireService<InstalledMods>();
			// Lets a closing document tear down the data access settings child; Dispose removes
			// this handler again.
			this.analysisApplication.DocumentClosing += this.DisposeDataAccessSettingsWebView;
		}

		/// <summary>
		/// Resolved on every access, so it always reflects the document manager's current history
		/// rather than one captured at construction.
		/// </summary>
		private CommandHistory CommandHistory => this.analysisApplication.DocumentManager.CommandHistory;

		/// <summary>
		/// Also disposes the preview handle and detaches the DocumentClosing handler, which covers
		/// a view that is disposed in the middle of a flow.
		/// </summary>
		protected override void Dispose(bool disposing) {
			base.Dispose(disposing);

			// Dispose of the preview rendering in case we haven't completed a save
			this.previewRendering?.Dispose();
			this.previewRendering = null;
			this.analysisApplication.DocumentClosing -= this.DisposeDataAccessSettingsWebView;
		}

		protected override void InitializeCore(StringBuilder scriptBuilder) {
			// When the view is re-initialized while a flow is open, the client flow is restarted
			// from the stored bundle so the dialog state survives.
			if (this.currentSaveOperation != null) {
				//Setup saveas flow as per current save operation
				scriptBuilder.Append(@"Elteno.Application.ContentBrowser.beginSaveFlow({0});".FormatInvariant(this.currentSaveOperation.ToJson()));
			}
		}

		protected override void InvokeModifyCore(string method, string args) {
			// Modal state and the undo baseline are taken before the bundle is parsed or the
			// dialog is shown, so any client-side edits made during the flow fall inside the
			// recorded range.
			if (method.EqualsOrdinal("BeginSaveFlow")) {
				// Start the save flow

				// We hide the ContentBrowser when doing the save flow.
				// This will make sure the dropping and subsequent adding of data do
				// not trigger full Undo scopes in the client
				this.viewHandler.EnterModalState();

				// Must come before any command the flow adds, because RollbackStickyTransaction
				// compares against the stack size captured here.
				this.BeginStickyTransaction();

				JsonBundle saveBundle = JsonBundle.Deserialize(args);
				this.currentSaveOperation = saveBundle;

				// GetSaveFlowScript can return an empty string, for example when a mod cannot be
				// found, and the view then stays modal until a cancel.
				this.Update(this.GetSaveFlowScript());
			}

			if (method.EqualsOrdinal("Save")) {
				// We perform the actual save, which will exit the save flow
				SaveAction action = JsonBundle.Deserialize(args).GetEnumValue(ActionProperty, SaveAction.Save);

				// Actions outside the switch leave ok false, and SaveAnalysis returns false while
				// the bookmark prompt is open. In both cases the flow, modal state and transaction
				// stay open for a later "Save" or "CancelSaveFlow".
				var ok = false;
				switch (action) {
					case SaveAction.PublishMod:
						ok = this.SaveMod(args);
						break;
					case SaveAction.SaveData:
						ok = this.SaveData(args);
						break;
					case SaveAction.Save:
					case SaveAction.SaveCopy:
					case SaveAction.Close:
					case SaveAction.Logout:
					case SaveAction.Unknown:
						ok = this.SaveAnalysis(args);
						break;
				}

				if (ok) {
					this.viewHandler.ExitModalState(false);

					this.currentSaveOperation = null;

					// SaveCopy undoes the sticky transaction, so the keyword and description edits
					// written for the copy do not stay on the open document. Every other action
					// keeps them.
					if (action == SaveAction.SaveCopy) {
						this.RollbackStickyTransaction();
					} else {
						this.CommitStickyTransaction();
					}

					this.previewRendering?.Dispose();
					this.previewRendering = null;
				}
				return;
			}

			// Cancel also disposes the settings child and rolls back, undoing anything added to
			// the undo stack since BeginSaveFlow.
			if (method.EqualsOrdinal("CancelSaveFlow")) {
				this.viewHandler.ExitModalState(false);
				this.DisposeDataAccessSettingsWebView();

				this.currentSaveOperation = null;
				this.RollbackStickyTransaction();

				this.previewRendering?.Dispose();
				this.previewRendering = null;
			}
		}

		/// <summary>
		/// Gets the aggregated caching behavior
		/// </summary>
		/// <returns> The aggregated caching behavior </returns>
		private static string GetAggregatedCachingBehaviourDescription(DataCachingBehavior cachingBehavior) {
			// Maps Linked to the "needs access" text and Embedded to the "no access needed" text.
			// Every other value falls to the all-data-embedded text.
			switch (cachingBehavior) {
				case DataCachingBehavior.Linked:
					return WebControlResources.DataAccessSettings_NeedsAccessTrue;
				case DataCachingBehavior.Embedded:
					return WebControlResources.DataAccessSettings_NeedsAccessFalse;
				default:
					return WebControlResources.DataAccessSettings_AllDataEmbedded;
			}
		}

		/// <summary>
		/// Title and text are JavaScript-encoded because they sit inside single quotes. The two
		/// scripts are inserted unchanged as function bodies. With a null cancel script the output
		/// is showYesNoDialog('T','Q', function() {a}, function() {}).
		/// </summary>
		private static string GetPromptScript(string title, string text, string confirmScript, string noCancelScript = null) {
			var functionName = @"Elteno.ConfirmDialog.showYesNoDialog";
			return @"{0}('{1}','{2}', function() {{{3}}}, function() {{{4}}});".FormatInvariant(functionName, HttpUtility.JavaScriptStringEncode(title), HttpUtility.JavaScriptStringEncode(text), confirmScript, noCancelScript ?? string.Empty);
		}

		/// <summary>
		/// Builds the dialog parameters for saving the analysis itself: a suggested title, a start
		/// folder based on the document's save location, the current keywords and description, and
		/// the caching behavior reported by a new settings child.
		/// </summary>
		private string BeginSaveAnalysisToLibraryScript(SaveAction saveAction) {
			this.previewRendering?.Dispose();
			// Any earlier preview handle is disposed first, so a repeated begin does not leave a
			// second generation running.
			this.previewRendering = this.analysisApplication.LibraryPreview.StartPreviewGeneration();
			DocumentManager<Document> documentManager = this.analysisApplication.DocumentManager;
			TcsLibraryManager tcsLibraryManager = this.analysisApplication.RequireService<TcsLibraryManager>();
			InternalLibraryManager libraryManager = this.analysisApplication.RequireService<InternalLibraryManager>();
			PreferenceManager preferenceManager = this.analysisApplication.RequireService<PreferenceManager>();
			LibraryEntry startFolder = LibraryUtils.GetStartFolder(libraryManager, documentManager.DocumentSaveLocation, preferenceManager, tcsLibraryManager);

			var suggestedTitle = LibraryUtils.GetValidAnalysisTitle(documentManager);

			var saveParameters = new JsonBundle();
			saveParameters[SuggestedtitleProperty] = suggestedTitle;
			saveParameters[FolderIdProperty] = startFolder.Id;
			saveParameters[ActionProperty] = saveAction.ToString();

			var dataManager = this.RequireService<DataManager>();
			DataProperty descriptionProperty = dataManager.Properties.GetProperty(DataPropertyClass.Document, "Description");
			DataProperty keywordsProperty = dataManager.Properties.GetProperty(DataPropertyClass.Document, "Keywords");
			// A keywords value that is not an IEnumerable<string>, including null, becomes an
			// empty array.
			saveParameters[KeywordsProperty] = new List<string>(keywordsProperty.Value as IEnumerable<string> ?? Enumerable.Empty<string>()).ToArray();
			saveParameters[DescriptionProperty] = descriptionProperty.Value.ToString();

			// Drops any previous settings child and its event subscription before creating a new
			// one, so updates come from only one child.
			this.DisposeDataAccessSettingsWebView();
			// The sticky transaction id is passed so changes made in the settings view join the
			// same transaction that Save commits or rolls back.
			this.dataAccessSettingWebView = this.AddChild(new DataAccessSettingsWebView(dataManager, false, false, (_) => { }, this.stickyTransactionGuid));
			this.dataAccessSettingWebView.CachingBehaviorChanged += this.DataAccessSettingWebViewOnCachingBehaviorChanged;
			// These fields seed the bottom bar; later changes arrive through
			// DataAccessSettingWebViewOnCachingBehaviorChanged.
			saveParameters[DatacachingbehaviorDescriptionProperty] = GetAggregatedCachingBehaviourDescription(this.dataAccessSettingWebView.AggregatedCachingBehavior);
			saveParameters[DatacachingbehaviorProperty] = this.dataAccessSettingWebView.AggregatedCachingBehavior.ToString();
			saveParameters[DataaccesssettingsviewIdProperty] = this.dataAccessSettingWebView.Id;

			FileMetadata fileMetadata = this.analysisApplication.DocumentManager.DxpFileMetadata;

			// The confirmation text is added only when the file metadata reports an unknown
			// compatibility version, and that version number is formatted into the message.
			if (fileMetadata != null && fileMetadata.ContainsUnknownCompatibilityVersion(out var unsupportedCompatibilityVersionNumber)) {
				saveParameters[ConfirmmessageProperty] = Resources.CompatibilityInformationOverwriteNewerVersion.FormatInvariant(unsupportedCompatibilityVersionNumber);
				saveParameters[ConfirmTitleProperty] = WebControlResources.SaveWebControl_SaveDocumentToLibrary;
			}

			saveParameters[ItemTypeProperty] = InternalLibraryItemType.KnownType.Dxp;
			return @"Elteno.Application.ContentBrowser.showSaveToLibrary({0});".FormatInvariant(saveParameters.ToJson());
		}

		/// <summary>
		/// Parameterless form used by the flow code. The two-argument form is the DocumentClosing
		/// handler, so dummy event arguments are passed.
		/// </summary>
		private void DisposeDataAccessSettingsWebView() {
			this.DisposeDataAccessSettingsWebView(null, new ClosingEventArgs<Document>());
		}

		private void DisposeDataAccessSettingsWebView(object sender, ClosingEventArgs<Document> closingEventArgs) {
			// The null check lets this run repeatedly, for example on both cancel and document
			// closing, without error.
			if (this.dataAccessSettingWebView != null) {
				this.RemoveChild(this.dataAccessSettingWebView);
				this.dataAccessSettingWebView.CachingBehaviorChanged -= this.DataAccessSettingWebViewOnCachingBehaviorChanged;
				this.dataAccessSettingWebView.Dispose();
				this.dataAccessSettingWebView = null;
			}
		}

		/// <summary>
		/// Returns an empty script when there is no document, the mod is not found, or its
		/// definition is null, so no dialog is opened.
		/// </summary>
		private string BeginSaveModToLibraryScript(string modId, ModLocation source) {
			Document document = this.analysisApplication.Document;
			if (document == null) {
				return string.Empty;
			}

			ModManager liveModManager = document.ModManager;

			if (!this.TryGetModDefinition(modId, source, liveModManager, out ModDefinition modDefinition, out ManagedModDefinition _)) {
				return string.Empty;
			}

			if (modDefinition == null) {
				return string.Empty;
			}

			InternalLibraryManager libraryManager = this.RequireService<InternalLibraryManager>();
			PreferenceManager preferenceManager = this.RequireService<PreferenceManager>();
			TcsLibraryManager tcsLibraryManager = this.RequireService<TcsLibraryManager>();

			LibraryEntry startFolder;
			// When no live mod manager exists, the start folder is picked without a document save
			// location.
			if (liveModManager != null) {
				IDocumentManager documentManager = liveModManager.RequireService<IDocumentManager>();
				startFolder = LibraryUtils.GetStartFolder(libraryManager, documentManager.DocumentSaveLocation, preferenceManager, tcsLibraryManager);
			} else {
				startFolder = LibraryUtils.GetStartFolder(libraryManager, preferenceManager, tcsLibraryManager);
			}

			this.overwriteWebView?.Dispose();
			this.overwriteWebView = new OverwriteLibraryEntryWebView(this, modDefinition);
			// The overwrite view is registered as a child, and its id is the first argument of the
			// client dialog call so the dialog can talk to it.
			this.AddChild(this.overwriteWebView);

			var saveParameters = new JsonBundle();
			saveParameters[SuggestedtitleProperty] = modDefinition.Name;
			saveParameters[FolderIdProperty] = startFolder.Id;
			saveParameters[ModIdProperty] = modDefinition.Id;
			saveParameters[ActionProperty] = SaveAction.PublishMod.ToString();
			saveParameters[ItemTypeProperty] = InternalLibraryItemType.KnownType.Mod;
			return @"Elteno.Mods.OverwriteLibraryEntryDialog.showSaveModAs('{0}',{1});".FormatInvariant(this.overwriteWebView.Id, saveParameters.ToJson());
		}

		/// <summary>
		/// The table name serves as both the suggested title and the lookup key. The selection name
		/// is passed through so SaveData can export the same subset.
		/// </summary>
		private string BeginSaveDataToLibraryScript(string dataTableName, string dataSelectionName) {
			this.previewRendering?.Dispose();
			this.previewRendering = this.analysisApplication.LibraryPreview.StartPreviewGeneration();
			DocumentManager<Document> documentManager = this.analysisApplication.DocumentManager;
			TcsLibraryManager tcsLibraryManager = this.analysisApplication.RequireService<TcsLibraryManager>();
			InternalLibraryManager libraryManager = this.analysisApplication.RequireService<InternalLibraryManager>();
			PreferenceManager preferenceManager = this.analysisApplication.RequireService<PreferenceManager>();
			LibraryEntry startFolder = LibraryUtils.GetStartFolder(libraryManager, documentManager.DocumentSaveLocation, preferenceManager, tcsLibraryManager);


			var saveParameters = new JsonBundle();
			saveParameters[SuggestedtitleProperty] = dataTableName;
			saveParameters[FolderIdProperty] = startFolder.Id;
			saveParameters[ActionProperty] = SaveAction.SaveData.ToString();
			saveParameters[DataSelectionNameProperty] = dataSelectionName;
			saveParameters[DataTableNameProperty] = dataTableName;
			// Keywords and description are filled only when a document is open; without one the
			// client gets just the title, folder and names.
			if (this.analysisApplication.Document != null) {
				DataTable dataTable = this.analysisApplication.Document.Data.Tables[dataTableName];
				saveParameters[KeywordsProperty] = new List<string>(dataTable.Properties.Keywords ?? Enumerable.Empty<string>()).ToArray();
				saveParameters[DescriptionProperty] = dataTable.Properties.Description;
			}

			saveParameters[ItemTypeProperty] = InternalLibraryItemType.KnownType.Sbdf;
			return @"Elteno.Application.ContentBrowser.showSaveToLibrary({0});".FormatInvariant(saveParameters.ToJson());
		}

		private void BeginStickyTransaction() {
			this.stickyTransactionGuid = Guid.NewGuid();

			// Baseline for rollback; for example, a count of 5 here means an undo happens later
			// only if the stack holds 6 or more.
			this.initialUndoStackSizeWhenStartingStickyTransaction = this.CommandHistory.UndoStack.Count;
		}

		private void CommitStickyTransaction() {
			// Commit only forgets the flow id and baseline; the changes stay on the undo stack as
			// ordinary history.
			this.stickyTransactionGuid = Guid.Empty;
			this.initialUndoStackSizeWhenStartingStickyTransaction = int.MaxValue;
		}

		private void DataAccessSettingWebViewOnCachingBehaviorChanged(object sender, EventArgs e) {
			// Pushes the new caching behavior to the bottom bar while the dialog is open.
			DataCachingBehavior cachingBehavior = this.dataAccessSettingWebView.AggregatedCachingBehavior;
			var description = GetAggregatedCachingBehaviourDescription(cachingBehavior);

			// The description is placed inside a single-quoted JavaScript literal, so any
			// apostrophe must be escaped first.
			if (description.ContainsOrdinal(@"'")) {
				description = description.AddEscapeCharacterToSingleQuote();
			}

			// The enum value is written by name, so the client receives text such as "Linked"
			// rather than a number.
			this.Update(string.Format("Elteno.Application.ContentBrowser.updateBottomBar('{0}', '{1}');", description, cachingBehavior));
		}

		private string GetSaveFlowScript() {
			// Setup saveas flow as per current save operation
			if (this.currentSaveOperation == null) {
				return string.Empty;
			}

			SaveAction action = this.currentSaveOperation.GetEnumValue(ActionProperty, SaveAction.Save);

			if (action == SaveAction.PublishMod) {
				var modId = this.currentSaveOperation.GetString(ModIdProperty, null);
				// The "source" key picks where the mod is looked up; when it is absent the
				// installed mods are used.
				ModLocation source = this.currentSaveOperation.GetEnumValue("source", ModLocation.Installed);
				return this.BeginSaveModToLibraryScript(modId, source);
			}

			if (action == SaveAction.SaveData) {
				var dataTableName = this.currentSaveOperation.GetString(DataTableNameProperty, null);
				var dataSelectionName = this.currentSaveOperation.GetString(DataSelectionNameProperty, null);
				return this.BeginSaveDataToLibraryScript(dataTableName, dataSelectionName);
			}

			// Every action other than PublishMod and SaveData, including Unknown, opens the
			// analysis save dialog.
			return this.BeginSaveAnalysisToLibraryScript(action);
		}

		private void HandleLibraryException(LibraryException exception) {
			// The library exception message is sent to the client as the dialog's details.
			Log.Error(@"Error saving analysis to library", exception);
			var dialogTitle = WebControlResources.SaveWebControl_SaveErrorDialogTitle;
			var dialogMessage = WebControlResources.SaveWebControl_SaveErrorDialogMessage;
			var args = new JsonBundle()
				.Add(@"Message", dialogMessage)
				.Add(@"Details", exception.Message);
			this.Update(@"Elteno.Framework.ErrorDialog.show('{0}',{1});".FormatInvariant(dialogTitle, args.ToJson()));
		}

		private void HandleException(Exception exception) {
			Log.Error(@"Error saving analysis to library", exception);
			var dialogTitle = WebControlResources.SaveWebControl_SaveErrorDialogTitle;
			var dialogMessage = WebControlResources.SaveWebControl_SaveDataErrorDialogMessage;
			// Full error details are included when no IWebAnalysis service exists or its
			// configuration allows them; otherwise only the exception message is shown.
			var includeDetails = this.GetService<IWebAnalysis>() == null || this.GetService<IWebAnalysis>().Configuration.IncludeDetailedErrorInformation;
			string descriptionDetails = null;
			var args = new JsonBundle {
				[@"Message"] = dialogMessage,
				[@"Details"] = includeDetails ? ErrorDialogPromptModel.GetDescriptionText(exception.Message, exception, out descriptionDetails) : exception.Message
			};
			this.Update(@"Elteno.Framework.ErrorDialog.show('{0}',{1});".FormatInvariant(dialogTitle, args.ToJson()));
		}

		private void PromptRemoveBookmarks(JsonBundle saveResumeArgs) {
			// The bundle is serialized when the lambda is called, so each call captures whatever
			// deleteBookmarks value is set just before it.
			Func<string> createSaveAsScript = () => {
				return @"Elteno.WebView.create('{0}').modify('Save',{1});".FormatInvariant(this.Id, saveResumeArgs.ToJson());
			};

			// "Yes" resumes Save with deleteBookmarks false and keeps the bookmarks; the cancel
			// branch resumes with true and removes them. Because the flag is now present, the
			// resumed SaveAnalysis skips the search and does not prompt again.
			saveResumeArgs[DeleteBookmarksProperty] = false;
			var createKeepBookmarks = createSaveAsScript();

			saveResumeArgs[DeleteBookmarksProperty] = true;
			var createRemoveBookmarks = createSaveAsScript();

			var script = GetPromptScript(WebControlResources.SaveWebControl_PromptRemoveBookmarks_KeepBookmarksTitle, WebControlResources.SaveWebControl_PromptRemoveBookmarks_KeepBookmarksQuestion, createKeepBookmarks, createRemoveBookmarks);
			this.Update(script);
		}

		private void RollbackStickyTransaction() {
			CommandHistory history = this.CommandHistory;

			this.stickyTransactionGuid = Guid.Empty;
			// Issues at most one UndoCommand, and only when the stack grew past the baseline. The
			// flow's edits are reverted only if they sit in the top entry.
			if (history.UndoStack.Count > this.initialUndoStackSizeWhenStartingStickyTransaction) {
				if (this.CommandHistory.CanUndo()) {
					history.UndoCommand();
				}
			}

			this.initialUndoStackSizeWhenStartingStickyTransaction = int.MaxValue;
		}

		/// <summary>
		/// Returns false only while the bookmark prompt is shown; every other path, including a
		/// missing document, cancellation or a library error, returns true and ends the flow.
		/// </summary>
		private bool SaveAnalysis(string args) {
			JsonBundle saveAsArgs = JsonBundle.Deserialize(args);

			Document document = this.analysisApplication.Document;
			if (document == null) {
				return true;
			}

			// Guid.Parse throws when the folder id is missing or malformed, before anything is
			// changed.
			Guid folderId = Guid.Parse(saveAsArgs.GetString(FolderIdProperty, null));
			string title = saveAsArgs.GetString(TitleProperty, null);
			string description = saveAsArgs.GetString(DescriptionProperty, null);
			var keyWords = saveAsArgs.GetStringArray(KeywordsProperty) ?? new string[] { };
			SaveAction action = saveAsArgs.GetEnumValue(ActionProperty, SaveAction.Unknown);
			// TryGet tells the first pass, where the flag is absent, apart from a resumed call
			// that carries the user's answer.
			bool deleteBookmarksSpecified = saveAsArgs.TryGet(DeleteBookmarksProperty, out bool deleteBookmarks);

			InternalLibraryManager libraryManager = document.Context.GetService<InternalLibraryManager>();
			PreferenceManager preferenceManager = this.GetService<PreferenceManager>();

			LibraryEntry folder = libraryManager.GetEntry(folderId, LibraryEntry.Fields.Path);
			string folderPath = folder.Path;

			// Only the Save action saves in place; SaveCopy, Close, Logout and Unknown use SaveAs.
			var documentSaveSettings = new DocumentSaveSettings(action == SaveAction.Save ? SaveMode.Save : SaveMode.SaveAs, DocumentLocationType.Library, preferenceManager);

			document.Transactions.ExecuteStickyTransaction(this.stickyTransactionGuid, () => {
				DataProperty keywordsProperty = document.Data.Properties.GetProperty(DataPropertyClass.Document, "Keywords");
				// The current keywords joined by MakeKeywordString are compared with the posted
				// keywords joined by ';', and the property is written only when they differ.
				if (LibraryPropertyCollection.MakeKeywordString(keywordsProperty.Value as IList<string>).EqualsOrdinal(string.Join(@";", keyWords)) == false) {
					keywordsProperty.Value = keyWords;
				}

				DataProperty descriptionProperty = document.Data.Properties.GetProperty(DataPropertyClass.Document, "Description");
				descriptionProperty.Value = description;
			});

			DataManager dataManager = document.Data;

			// The manager gets a fresh copy of its settings, and oldSettings copies that copy so
			// it can be restored after a cancel or a SaveCopy.
			DataSaveSettings newSettings = dataManager.SaveSettings = new DataSaveSettings(dataManager, dataManager.SaveSettings);
			DataSaveSettings oldSettings = new DataSaveSettings(dataManager, newSettings);

			LibraryPreferences libraryPreferences = preferenceManager.GetPreference<LibraryPreferences>();
			if (libraryPreferences.EmbedAllDataWhenSavingToLibrary || libraryPreferences.ForceEmbedAllDataWhenSavingToLibrary) {
				// Even if we know the force setting is on at this point we set it here
				// since the user might be unaware of it and its subsequent consequences,
				// and we want to be permissive about what the user is allowed to save.
				// (The Save settings should be locked in the user interface.)
				newSettings.InternalEmbedAllSourceData = true;
			}

			string fullPath = LibraryEntry.CombinePath(folderPath, title);

			// Guid.Empty means no analysis exists at this path, so a new unsaved entry is created;
			// otherwise the existing entry is overwritten.
			Guid id = libraryManager.PathToId(fullPath, InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Dxp));

			LibraryEntry libraryEntry;
			if (id != Guid.Empty) {
				libraryEntry = libraryManager.GetEntry(id, LibraryEntry.Fields.All);

				if (!deleteBookmarksSpecified) {
					// We need to check if there exists any bookmarks
					SearchParameters searchParameters = new SearchParameters();
					searchParameters.AddEntryId(libraryEntry.Id);
					searchParameters.IncludeHiddenItems = true;
					searchParameters.AddItemType(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Bookmarks));
					var bookmarkEntries = libraryManager.Search(searchParameters, LibraryEntry.Fields.Default);

					// Returning false keeps the flow, modal state and sticky transaction open
					// until the prompt resumes "Save".
					if (bookmarkEntries.Count > 0) {
						// we need to prompt the user
						this.PromptRemoveBookmarks(saveAsArgs);
						return false;
					}
				} else {
					//User has explicitly chosed option so call from action
					documentSaveSettings.DeleteExistingBookmarks = deleteBookmarks;
				}
			} else {
				libraryEntry = LibraryEntry.CreateUnsavedEntry(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Dxp), folderId, title, description);
			}

			LibraryEntry savedEntry = null;

			ProgressService progressService = document.Context.GetService<ProgressService>();
			LibraryException libraryException = null;
			try {
				// A LibraryException is caught inside the progress callback and reported after
				// progress ends; other exceptions are not caught here.
				progressService.ExecuteWithProgress(WebControlResources.SaveWebControl_SaveDocumentToLibrary, Localization.Format(WebControlResources.SaveWebControl_SavingDocumentToLibrary, folder.Path + @"/" + libraryEntry.Title), () => {
					try {
						savedEntry = this.analysisApplication.SaveAs(libraryEntry, new LibraryItemMetadataSettings(), documentSaveSettings);
						LibraryUserSettings.AddItemToMruList(document.Context.GetService<InternalPreferenceManager>(), savedEntry.Id);
						document.Context.GetService<MRUListService>().AddLibraryEntry(savedEntry);
					} catch (LibraryException e) {
						libraryException = e;
					}
				});
			} catch (ProgressCanceledException) {
				// A cancel restores the earlier save settings and still returns true, which ends
				// the flow.
				dataManager.SaveSettings = oldSettings;
				return true;
			}

			if (savedEntry != null) {
				// The action is passed along so the analysis view can perform what was requested
				// with the save, such as Close or Logout.
				this.analysisWebView.PerformActionAfterSave(savedEntry, action, true);
			}

			if (libraryException != null) {
				this.HandleLibraryException(libraryException);
			}

			if (action == SaveAction.SaveCopy) {
				// For a copy, the embed setting forced above is restored so the open document
				// keeps its previous save settings.
				dataManager.SaveSettings = oldSettings;
			}
			return true;
		}

		private bool SaveMod(string args) {
			JsonBundle saveAsArgs = JsonBundle.Deserialize(args);

			Document document = this.analysisApplication.Document;
			if (document == null) {
				return true;
			}

			string modId = saveAsArgs.GetString(ModIdProperty, null);
			// The live mod manager is searched first; only if the mod is not found there are the
			// installed mods tried. If neither has it, the flow ends without saving.
			if (!this.TryGetModDefinition(modId, ModLocation.Live, document.ModManager, out ModDefinition modDefinition, out ManagedModDefinition managedMod)
			    && !this.TryGetModDefinition(modId, ModLocation.Installed, document.ModManager, out modDefinition, out managedMod)) {
				return true;
			}

			InternalLibraryManager libraryManager = this.RequireService<InternalLibraryManager>();
			var title = saveAsArgs.GetString(TitleProperty, null);
			var folderid = Guid.Parse(saveAsArgs.GetString(FolderIdProperty, null));

			LibraryEntry folderEntry = libraryManager.GetEntry(folderid, LibraryEntry.Fields.Path);
			string fullPath = LibraryEntry.CombinePath(folderEntry.Path, title);
			Guid existingLibaryEntryId = libraryManager.PathToId(fullPath, InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Mod));
			LibraryEntry newLibraryEntry;

			// A mod already at the target path is overwritten; otherwise a new unsaved entry is
			// created with an empty description.
			if (existingLibaryEntryId != Guid.Empty) {
				newLibraryEntry = libraryManager.GetEntry(existingLibaryEntryId, LibraryEntry.Fields.All);
			} else {
				newLibraryEntry = LibraryEntry.CreateUnsavedEntry(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Mod), folderEntry.Id, title, string.Empty);
			}

			LibraryEntry savedModEntry = modDefinition.SaveToLibrary(libraryManager, newLibraryEntry);

			// Update origin of managed mod so that it matches new library for Mods that live (do not live on) in the library (i.e. exist in the live mod manager)
			if (managedMod != null && managedMod.ModDefinition.Hash.EqualsOrdinal(modDefinition.Hash) && savedModEntry != null) {
				// managedMod is set only by a live lookup. Its origin is switched to the saved
				// entry only when the hashes match and the save returned an entry.
				managedMod.ModOrigin = ModOrigin.CreateLibrary(libraryManager, savedModEntry);
			}

			return true;
		}

		private bool SaveData(string args) {
			JsonBundle saveAsArgs = JsonBundle.Deserialize(args);

			Document document = this.analysisApplication.Document;
			if (document == null) {
				return true;
			}

			Guid folderid = Guid.Parse(saveAsArgs.GetString(FolderIdProperty, null));

			// The table is looked up by the posted name, which BeginSaveDataToLibraryScript filled
			// from the table it was given.
			DataTable table = document.Data.Tables[saveAsArgs.GetString(DataTableNameProperty, null)];

			var libraryEntryTitle = saveAsArgs.GetString(TitleProperty, null);
			// A null keyword string from MakeKeywordString becomes an empty string.
			var libraryEntryKeywords = LibraryPropertyCollection.MakeKeywordString(saveAsArgs.GetStringArray(KeywordsProperty)) ?? string.Empty;
			var libraryEntryDescription = saveAsArgs.GetString(DescriptionProperty, null);

			ProgressService progressService = document.Context.GetService<ProgressService>();

			LibraryEntry folderEntry = document.Context.GetService<InternalLibraryManager>()
			                                    .GetEntry(folderid, LibraryEntry.Fields.Path);
			string folderPath = folderEntry.Path;
			var message = Localization.Format(WebControlResources.SaveWebControl_SavingDataToLibrary, saveAsArgs.GetString(TitleProperty, null));
			Exception exception = null;
			try {
				progressService.ExecuteWithProgress(WebControlResources.SaveWebControl_SavingDataToLibraryTitle, message, () => {
					try {
						ExportHandler.ExportDataTableAsSbdfToLibrary(table, saveAsArgs.GetString(DataSelectionNameProperty, null), LibraryEntry.CombinePath(folderPath, libraryEntryTitle),
						                                             libraryEntryDescription, libraryEntryKeywords, this.analysisApplication);
					} catch (Exception e) {
						// Cancellation thrown from inside the export is ignored; any other
						// exception is kept and shown after the progress dialog closes.
						if (!ExceptionHelper.IsOfType(typeof(CanceledException), e)) {
							exception = e;
						}
					}
				});
			} catch (ProgressCanceledException) {
				// A cancel through the progress service ends the flow with nothing reported.
				return true; // user canceled
			}

			if (exception != null) {
				this.HandleException(exception);
			}

			return true;
		}

		private bool TryGetModDefinition(string modId, ModLocation source, ModManager liveModManager, out ModDefinition modDefinition, out ManagedModDefinition managedMod) {
			// Live looks the mod up in the given manager and also returns its managed wrapper.
			// Installed uses the installed mods and leaves managedMod null. Any other location, or
			// a null live manager, returns false.
			modDefinition = null;
			managedMod = null;

			if (source == ModLocation.Live) {
				if (liveModManager != null && liveModManager.TryGet(modId, out managedMod)) {
					modDefinition = managedMod.ModDefinition;
					return true;
				}
			} else if (source == ModLocation.Installed) {
				if (this.installedMods.TryGet(modId, out InstalledMod installedMod)) {
					modDefinition = installedMod.Definition;
					return true;
				}
			}

			return false;
		}
	}
}
