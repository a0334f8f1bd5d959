/*
 * Drives the add-data content browser, which lets the user browse and search libraries and
 * connectors and add data from them, by pushing script calls to the client through Update. The
 * constructor builds one AddDataEngine and hands it to a set of child web views. It also
 * subscribes to pinned-function, installed-mod and document changes; Dispose removes those
 * subscriptions. Client requests arrive through InvokeModifyCore for actions and through
 * InvokeReadOnBackgroundThreadCore for reads. Search fans out into parallel tasks tagged with a
 * generation number, and clients poll with that number for partial results. The list searchTasks
 * doubles as the lock for the generation, the shared results and the running progresses.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Threading;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Mods;

namespace Elteno.Dxp.Web {
	/// <summary>
	/// This WebView represents the Content Browser that is shown to the user when they attempt
	/// to add data to the Analysis. It allows for the user to browse libraries for resources
	/// and connect to those resources.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ContentBrowserWebView: NonDocumentWebView, IAddDataViewHandler, ILibraryEntryOpener {
		/// <summary>
		/// The AddDataEngine is built before any child view because each child receives it.
		/// libraryContentWebView is built before the recommended and data-access views because both
		/// take it as an argument.
		/// </summary>
		public ContentBrowserWebView(AnalysisApplication analysisApplication, IAnalysisWebView analysisWebView, ModManagementWebView modManagementWebView, Func<bool> isDataCanvasVisiblePredicate, bool isFavoritesEnabled, Func<DataTable, bool> hasInitialVisualizationPredicate, Action<string, string> addModFromUploadedFile, Action<string, string> addModVisualizationToActivePageUsingModFile, ContentBrowserPreferences contentBrowserPreferences): base(analysisApplication) {
			this.contentBrowserPreferences = contentBrowserPreferences;
			this.addModFromUploadedFile = addModFromUploadedFile;
			this.isFavoritesEnabled = isFavoritesEnabled;
			// This is a snapshot of whether a document is open; OnDocumentChanged keeps it
			// current, and InitializeCore sends it to the client.
			documentOpen = analysisApplication.Document != null;
			addDataController = analysisWebView.AddDataController;
			AddDataEngine = new AddDataEngine(analysisApplication, addModVisualizationToActivePageUsingModFile, analysisApplication.BeginOpenData, analysisWebView.AddDataController, this, isDataCanvasVisiblePredicate, hasInitialVisualizationPredicate);
			this.libraryContentWebView = this.AddChild(new LibraryContentWebView(analysisApplication, AddDataEngine, modManagementWebView, isFavoritesEnabled));
			this.recommendedContentWebView = this.AddChild(new RecommendedContentWebView(analysisApplication, AddDataEngine, libraryContentWebView, contentBrowserPreferences, isFavoritesEnabled));
			this.favoritesContentWebView = this.AddChild(new FavoritesContentWebView(analysisApplication, AddDataEngine, modManagementWebView));
			this.dataAccessContentWebView = this.AddChild(new DataAccessContentWebView(analysisApplication, AddDataEngine, libraryContentWebView));
			otherDataContentWebView = this.AddChild(new OtherDataContentWebView(analysisApplication, AddDataEngine, addDataController));
			this.externalLibraryWebView = this.AddChild(new ExternalLibraryWebView(analysisApplication, AddDataEngine, addDataController));
			this.saveWebView = this.AddChild(new SaveWebView(analysisApplication, analysisWebView, this));

			// These settings are captured from the constructing application thread so that
			// StartTask can run search tasks under them. The field stays null when the view is
			// constructed off an application thread.
			if (Framework.ApplicationModel.ApplicationThread.ApplicationThreadOfCurrentThread != null) {
				threadSettings = Framework.ApplicationModel.ApplicationThread.ApplicationThreadOfCurrentThread.ApplicationThreadSettings;
			}

			this.progressService = analysisApplication.RequireService<ProgressService>();
			this.tcsLibraryManager = analysisApplication.RequireService<TcsLibraryManager>();
			this.pinnedFunctions = analysisApplication.RequireService<PinnedFunctionDefinitions>();
			// The handlers are detached again in Dispose(bool).
			pinnedFunctions.Changed += PinnedFunctionsChanged;
			this.installedMods = analysisApplication.RequireService<InstalledMods>();
			installedMods.Changed += InstalledModsOnChanged;

			this.analysisApplication = analysisApplication;
			this.analysisApplication.DocumentChanged += OnDocumentChanged;
			this.libraryManager = analysisApplication.RequireService<IInternalLibraryManager>();
			// Every add-data completion is reported to the client-side engine, whatever its
			// result.
			OnAddDataEnded += (_, _) => Update("Elteno.Data.Access.Engine.onAddDataEndedOnServer();");
		}

		/// <summary>
		/// The recomputed flag goes to both client components, the content browser and the
		/// data-access engine, as a JSON boolean.
		/// </summary>
		private void OnDocumentChanged(object sender, DocumentChangedEventArgs documentChangedEventArgs) {
			documentOpen = analysisApplication.Document != null;
			Update("Elteno.Application.ContentBrowser.documentState({0});", JsonSerializer.Serialize(documentOpen));
			Update("Elteno.Data.Access.Engine.setDocumentOpenState({0});", JsonSerializer.Serialize(documentOpen));
		}

		public AddDataEngine AddDataEngine { get; }

		/// <summary>
		/// This is true only while a flyout created by ShowView is attached and not yet cleaned up.
		/// </summary>
		public bool HasCurrentView {
			get {
				ApplicationThread.ValidateOnApplicationThread();
				return currentView != null;
			}
		}

		public EventHandler<EventArgs<Tuple<AddDataEngine.AddDataResult, bool>>> OnAddDataEnded { get; set; }

		public ImmutableSet<InternalLibraryItemType> SupportedLibraryItemTypes {
			get { return AddDataEngineExtensions.GetSupportedLibraryItemTypes(AddDataEngine); }
		}

		public void CancelCurrentView() {
			ApplicationThread.ValidateOnApplicationThread();
			// When no flyout is shown, this does nothing.
			if (currentView != null) {
				currentView.Cancel();
			}
		}

		public void EnterModalState() {
			Update("Elteno.Application.ContentBrowser.enterModal();");
		}

		public void ExitModalState(bool showDataPanel) {
			Update("Elteno.Application.ContentBrowser.exitModal({0});", JsonSerializer.Serialize(showDataPanel));
		}

		public void OnAddDataFlowStarted() {
			Update("Elteno.Data.Access.Engine.onAddDataFlowStarted();");
		}

		public void OnAddDataStarted(AddDataInfo addDataInfo) {
			Update("Elteno.Data.Access.Engine.addDataStartedOnServer({0});", JsonSerializer.Serialize(addDataInfo.ToJson()));
		}

		public void OpenLibraryEntry(LibraryEntry libraryEntry) {
			libraryContentWebView.OpenLibraryEntry(libraryEntry);
		}

		public void OpenLocalFiles(IReadOnlyCollection<string> files) {
			AddDataEngine.OpenLocalFiles(files);
		}

		public void OpenUploadedFiles(IReadOnlyCollection<IFileHandle> fileHandles) {
			AddDataEngine.OpenUploadedFiles(fileHandles);
		}

		public void SetEnabled(bool enabled) {
			Update("Elteno.Application.ContentBrowser.setEnabled({0});", JsonSerializer.Serialize(enabled));
		}

		public void OnAddDataFlowEnded(bool resetContentBrowser) {
			Update("Elteno.Data.Access.Engine.onAddDataFlowEnded({0});", JsonSerializer.Serialize(resetContentBrowser));
		}

		/// <summary>
		/// This method is returned as part of the <see cref="AddDataContinuation"/> of an <see cref="AddDataCustomStep"/> to open a view for prompt the user with.
		/// It should behave just like a <see cref="Dxp.Application.Client.IClientPageFormWindow"/> or any other WPF based window that prompts the user.
		/// onException is called with null if the prompt is aborted
		/// </summary>
		public void ShowView(PromptRequest promptRequest, AddDataStep previousStep, Action success, Action back, Action<Exception> onException, Action beforeShowView) {
			// The registry decides whether the prompt is shown inside the content browser as a
			// flyout or through the controller's generic prompting.
			var viewRegistry = this.RequireService<ViewRegistry>();

			// A model can be shown in-browser only when an IFlyoutWebView type is registered for
			// its runtime type.
			bool CanHandle(object model) {
				return viewRegistry.LookupViewType(typeof(IFlyoutWebView), model.GetType()) != null;
			}

			if (!CanHandle(promptRequest.PromptModel)) {
				// The iterator yields the request once and calls success only when the controller
				// resumes the enumeration after that prompt.
				IEnumerable<PromptRequest> PromptingOperation() {
					yield return promptRequest;
					success();
				}

				addDataController.InvokePromptingOperation(WebControlResources.GenericPromptingProgressTitle, WebControlResources.GenericPromptingProgressDescription, PromptingOperation, e => {
					// A null argument is not forwarded, so onException is only called here for a
					// real error.
					if (e != null) {
						onException(e);
					}
				});
			} else {
				// The steps run in this order: the caller's hook, then enabling the browser, then
				// creating the view that becomes currentView.
				beforeShowView();
				SetEnabled(true);
				this.currentView = viewRegistry.CreateView<IFlyoutWebView>(promptRequest.PromptModel);

				// The returned handler detaches, disposes and unsubscribes the flyout, then clears
				// currentView so HasCurrentView turns false. The null check makes repeated calls
				// harmless.
				EventHandler Dispose() {
					return (_, _) => {
						if (currentView != null) {
							RemoveChild(currentView);
							currentView.Dispose();
							currentView.Succeeded -= OnSucceeded;
							currentView.Canceled -= OnCanceled;
							currentView.Back -= OnBack;
							currentView = null;
						}
					};
				}

				// Each outcome cleans up first, then records PromptResult, then continues. Success
				// maps to Ok, while cancel and back both map to Cancel but call different
				// continuations.
				void OnSucceeded(object sender, EventArgs e) {
					Dispose()(sender, e);
					promptRequest.PromptResult = PromptResult.Ok;
					success();
				}

				void OnCanceled(object sender, EventArgs e) {
					Dispose()(sender, e);
					promptRequest.PromptResult = PromptResult.Cancel;
					// Passing null signals that the prompt was aborted, as the summary above
					// describes.
					onException(null);
				}

				void OnBack(object sender, EventArgs e) {
					Dispose()(sender, e);
					promptRequest.PromptResult = PromptResult.Cancel;
					back();
				}

				currentView.Succeeded += OnSucceeded;
				currentView.Canceled += OnCanceled;
				currentView.Back += OnBack;
				// Going back is offered only when the previous step has a single view model that
				// could itself be shown as a flyout. With no previous step, or with a model
				// lacking a registered flyout type, it is false.
				currentView.CanGoBack = previousStep != null && previousStep.SingleViewModel is { } stepViewModel && CanHandle(stepViewModel);
				// The view is attached as a child before its initialization scripts are sent to
				// the client.
				AddChild(currentView);

				Update(currentView.GetInitializationScripts());
			}
		}

		public void OnMenuItemRegistryInitialized() {
			otherDataContentWebView.UpdateMenuItems();
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				pinnedFunctions.Changed -= PinnedFunctionsChanged;
				installedMods.Changed -= InstalledModsOnChanged;
				analysisApplication.DocumentChanged -= OnDocumentChanged;
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Drag-and-drop is initialized only when at least one file extension is supported. The
		/// same argument bundle is passed to both client initializers.
		/// </summary>
		protected override void InitializeCore(StringBuilder scriptBuilder) {
			FileOpenSettings fileOpenSettings = addDataController.GetFileOpenSettings(AddDataEngine);
			JsonBundle fileOpenSettingsJson = fileOpenSettings.ToJson();
			if (fileOpenSettings.SupportedFileExtensions.Any())
				scriptBuilder.AppendFormat("Elteno.DragDropFiles.init('{0}', {1});", Id, JsonSerializer.Serialize(fileOpenSettingsJson));

			JsonBundle arguments = new JsonBundle {
				["documentState"] = documentOpen,
				["fileOpenSettings"] = fileOpenSettingsJson,
				["isOnline"] = libraryContentWebView.IsOnline(),
				["hasAddDataFlow"] = AddDataEngine.HasStartedFlow,
				["saveWebViewId"] = saveWebView.Id,
				["isFavoritesEnabled"] = isFavoritesEnabled,
			};
			// While an add is running, the client also gets the current add info. It gets
			// showFlyout true only if the engine's flow has not started.
			if (AddDataEngine.IsInProgress) {
				arguments["currentAddDataInfo"] = AddDataEngine.CurrentAddDataInfo.ToJson();
				arguments["showFlyout"] = !AddDataEngine.HasStartedFlow;
			}

			scriptBuilder.AppendFormat("Elteno.Data.Access.Engine.initialize('{0}', '{1}', {2});", Id, dataAccessContentWebView.Id, JsonSerializer.Serialize(arguments));
			scriptBuilder.AppendFormat("Elteno.Application.ContentBrowser.initialize('{0}', {1});", Id, JsonSerializer.Serialize(arguments));
		}

		/// <summary>
		/// Method names are compared ordinally, and each check is independent. A name that matches
		/// none of them is ignored.
		/// </summary>
		protected override void InvokeModifyCore(string method, string args) {
			if (method.EqualsOrdinal("BeginAddData")) {
				var addDataInfo = AddDataInfo.FromJson(JsonBundle.Deserialize(args));
				AddDataEngine.BeginAddData(addDataInfo);
			}

			if (method.EqualsOrdinal("CancelAddData")) {
				AddDataEngine.Cancel();
			}

			if (method.EqualsOrdinal("BrowseLocalFiles")) {
				AddDataEngine.BrowseLocalFiles();
			}

			if (method.EqualsOrdinal("AddDataFromUploadedFiles")) {
				// args must be a JSON array of objects with a FileUploadId. After forwarding, the
				// drop zone is reset and the light box hidden.
				var fileUploadIds = JsonSerializer.Deserialize<JsonBundle[]>(args).Select(d => d.GetString("FileUploadId")).ToList();
				AddDataEngine.AddDataFromUploadedFiles(fileUploadIds);
				Update("Elteno.DragDropFiles.reset();Elteno.LightBox.hide();");
			}

			if (method.EqualsOrdinal("AddModFromUploadedFile")) {
				// Only the first upload id is used, so an empty array passes null on to the
				// delegate.
				var fileUploadId = JsonSerializer.Deserialize<JsonBundle[]>(args).Select(d => d.GetString("FileUploadId")).FirstOrDefault();
				addModFromUploadedFile(fileUploadId, "dragDrop");
			}

			if (method.EqualsOrdinal("SetState")) {
				// The raw args string is stored unparsed as the flyout state; GetState
				// deserializes it when read back.
				contentBrowserPreferences.FlyoutState = args;
				contentBrowserPreferences.Save();
			}
		}

		/// <summary>
		/// Each read is matched by ordinal name, and any unmatched name returns null.
		/// </summary>
		protected override IReadResult InvokeReadOnBackgroundThreadCore(string method, string args) {
			// SidebarItems must contain exactly the items that exist in lbarray.Categories on the server.
			if ("SidebarItems".Equals(method, StringComparison.Ordinal)) {
				var sidebarItems = tcsLibraryManager.GetItems();
				List<JsonBundle> result = new List<JsonBundle>();
				foreach (var category in sidebarItems) {
					foreach (var item in category.Items) {
						if (item.LibraryId == Guid.Empty && item.Id != "sharedByMe" && item.Id != "sharedWithMe") {
							// Items not created by LBArray (non-ADDL compliant client implementations) will have an empty guid.
							// Exclude such items to avoid 404 errors when opening the Library tab.
							continue;
						}

						JsonBundle jsonBundle = new JsonBundle {
							["id"] = item.Id,
							["tooltip"] = item.Description,
							["title"] = item.Name
						};

						// sharedWithMe and sharedByMe can pass the filter above with an empty
						// guid. They are then sent without a libraryId.
						if (item.LibraryId != Guid.Empty)
							jsonBundle["libraryId"] = item.LibraryId;
						result.Add(jsonBundle);
					}
				}

				return result.AsReadResult();
			}

			if ("SharedWithMe".Equals(method, StringComparison.Ordinal)) {
				// Both shared lists map each entry through the library view's ToBundle with the
				// flag set to true.
				return tcsLibraryManager.SharedWithMe(LibraryContentWebView.FieldsToGet).Select(libraryEntry => libraryContentWebView.ToBundle(libraryEntry, true)).AsReadResult();
			}

			if ("SharedByMe".Equals(method, StringComparison.Ordinal)) {
				return tcsLibraryManager.SharedByMe(LibraryContentWebView.FieldsToGet).Select(libraryEntry => libraryContentWebView.ToBundle(libraryEntry, true)).AsReadResult();
			}

			// The client sends a generation and an expression, then polls again with the same
			// generation. For example, a call with generation 1 and "sales" when the current
			// generation is 0 cancels running searches, makes 1 current and starts new tasks.
			// Repeat calls with 1 start nothing and just collect results.
			if ("Search".Equals(method, StringComparison.Ordinal)) {
				var jsonBundle = JsonBundle.Deserialize(args);
				var generation = jsonBundle.GetInt("generation", 0);
				var expression = jsonBundle.GetString("expression");

				// The same dictionary is shared by the library search and the recommended search
				// of one generation.
				var acceptedResults = new ConcurrentDictionary<Guid, bool>();

				Task[] allTasks;
				lock (searchTasks) {
					if (generation != currentGeneration) {
						// A new generation without an expression starts nothing and leaves
						// currentGeneration unchanged. The check further down then returns null
						// for that call.
						if (expression != null) {
							foreach (var progress in progresses) {
								progress.Cancel();
							}

							currentGeneration = generation;
							searchTasks.Clear();

							StartTask(() => {
								var libraryResults = libraryContentWebView.Search(expression, acceptedResults);
								lock (searchTasks) {
									// A task whose generation has been superseded drops its
									// results instead of overwriting the newer generation's slot.
									if (generation == currentGeneration) {
										results.LibraryResults = libraryResults;
									}
								}
							});
							StartTask(() => {
								var recommendedResults = recommendedContentWebView.Search(expression, acceptedResults).ToList();
								lock (searchTasks) {
									if (generation == currentGeneration) {
										results.RecommendedResults = recommendedResults;
									}
								}
							});
							// Without an add-data license, the data-access slot is filled with an
							// empty list at once rather than by a task.
							if (AddDataEngine.HasAddDataLicense) {
								StartTask(() => {
									var dataAccessResults = dataAccessContentWebView.SearchConnectors(expression).ToList();
									lock (searchTasks) {
										if (generation == currentGeneration) {
											results.DataAccessResults = dataAccessResults;
										}
									}
								});
							} else {
								lock (searchTasks) {
									results.DataAccessResults = new List<JsonBundle>();
								}
							}
							if (externalLibraryWebView.HasLibraries) {
								StartTask(() => {
									// This local list shadows the field, which is why the
									// assignment below uses this.results.
									List<JsonBundle> results = [.. externalLibraryWebView.Search(expression)];
									lock (searchTasks) {
										if (generation == currentGeneration) {
											this.results.ExternalLibraryResults = results;
										}
									}
								});
							} else {
								lock (searchTasks) {
									results.ExternalLibraryResults = new List<JsonBundle>();
								}
							}
						}
					}

					// The task array is copied under the lock so that waiting happens outside it
					// and running tasks can still take the lock to store results.
					allTasks = searchTasks.ToArray();
				}

				// The call waits at most 50 ms. Tasks still running are reported through finished
				// false, and the client polls again.
				Task.WaitAll(allTasks, 50);

				var result = new JsonBundle();
				lock (searchTasks) {
					// A newer generation started during the wait, so this stale response is
					// discarded.
					if (generation != currentGeneration) {
						return null;
					}
					// Each of the library, recommended and data-access values is reported in one
					// response only. AddResults clears them, so later polls of the same generation
					// carry null for those three.
					results.AddResults(result);
					// finished is true when every task of the current generation has completed;
					// this includes the case with no tasks.
					result.Add("finished", searchTasks.All(t => t.IsCompleted));
					result.Add("generation", generation);
				}

				return result.AsReadResult();
			}

			if ("GetState".Equals(method, StringComparison.Ordinal)) {
				return JsonBundle.Deserialize(contentBrowserPreferences.FlyoutState).AsReadResult();
			}

			if ("UpdateFavorites".Equals(method, StringComparison.Ordinal)) {
				// The call returns null when offline, when itemId is missing or empty, or when
				// setting the favorite throws. In the last case an error notification is shown
				// first.
				if (!libraryManager.IsOnline())
					return null;
				var id = JsonBundle.Deserialize(args).GetString("itemId");
				var isFavorite = JsonBundle.Deserialize(args).GetBool("isFavorite", false);

				if (String.IsNullOrEmpty(id))
					return null;

				LibraryEntry favorite;
				try {
					favorite = libraryManager.SetFavoritedItem(id, isFavorite);
				}
				catch(Exception _) { 
					this.RequireService<NotificationService>().AddErrorNotification(WebControlResources.NotificationPopout_UpdateFavoriteError_Title, new LibraryException(LibraryExceptionFaultCode.Other, WebControlResources.NotificationPopout_UpdateFavoriteError_Summary.Format()));
					return null;
				}

				// The client gets the library view's details for the entry returned by the library
				// manager.
				var result = libraryContentWebView.GetDetails(favorite);

				return result.AsReadResult();
			}
			return null;
		}

		/// <summary>
		/// Calls to this method are compiled only when UNIT_TEST is defined. It adds four mock
		/// sidebar items, with ids mockItem-0 through mockItem-3, and only to an empty list.
		/// </summary>
		[Conditional("UNIT_TEST")]
		private static void AddMockTcsItemsForDebugging(List<JsonBundle> items) {
			void AddMockItem(string title) =>
				items.Add(new JsonBundle {
					["id"] = "mockItem-" + items.Count,
					["tooltip"] = "These are Mock items to remind you that items show up here in TCS (they do not appear official builds)",
					["title"] = title + " (Mock)"
				});

			if (items.Count > 0) {
				// TCS-library sidebar categories exists, don´t add mock categories.
				return;
			}

			AddMockItem("TIBCO");
			AddMockItem("Team");
			AddMockItem("Shared With Me");
			AddMockItem("Shared By Me");
		}

		// When mods are added or removed, these will be included in our Mods category
		private void InstalledModsOnChanged() {
			// The client refresh is posted asynchronously to the application thread rather than
			// run inside the event handler.
			ApplicationThread.InvokeAsynchronously(() => Update("Elteno.Application.ContentBrowser.update();"));
		}

		private void PinnedFunctionsChanged() {
			ApplicationThread.InvokeAsynchronously(() => Update("Elteno.Application.ContentBrowser.update();"));
		}

		/// <summary>
		/// Callers in Search hold the searchTasks lock, which also covers the append below. The
		/// task runs under the captured thread settings and inside an asynchronous "Searching"
		/// progress. That progress is registered in progresses so a newer generation can cancel it.
		/// Cancellation is swallowed, and the finally block unregisters the progress, which is
		/// still null if it was never set.
		/// </summary>
		private void StartTask(Action action) {
			var task = new Task(() => {
				threadSettings.Impersonate(() => {
					MonitorableProgress progress = null;
					try {
						progressService.ExecuteWithAsynchronousProgress("Searching", string.Empty, null, () => {
							lock (searchTasks) {
								progress = (MonitorableProgress)ProgressService.CurrentProgress;
								progresses.Add(progress);
							}
							action();
						});
					} catch (ProgressCanceledException) {
					} finally {
						lock (searchTasks) {
							progresses.Remove(progress);
						}
					}
				});
			});
			task.Start();
			searchTasks.Add(task);
		}

		/// <summary>
		/// This holds one slot per search source, written by the search tasks and read only through
		/// AddResults. All access happens under the searchTasks lock.
		/// </summary>
		private class SearchResults {
			public List<JsonBundle> DataAccessResults { private get; set; }

			public List<JsonBundle> ExternalLibraryResults { private get; set; }

			public JsonBundle LibraryResults { private get; set; }

			public List<JsonBundle> RecommendedResults { private get; set; }

			public void AddResults(JsonBundle bundle) {
				bundle.Add("library", LibraryResults);
				bundle.Add("recommended", RecommendedResults);
				bundle.Add("dataAccess", DataAccessResults);
				bundle.Add("externalLibraries", ExternalLibraryResults);

				LibraryResults = null;
				RecommendedResults = null;
				DataAccessResults = null;
			}
		}

		private readonly AddDataController addDataController;
		private readonly DataAccessContentWebView dataAccessContentWebView;
		private readonly ExternalLibraryWebView externalLibraryWebView;
		private readonly InstalledMods installedMods;
		private readonly LibraryContentWebView libraryContentWebView;
		private readonly SaveWebView saveWebView;
		private readonly PinnedFunctionDefinitions pinnedFunctions;
		/// <summary>
		/// These are the progresses of running search tasks, guarded by the searchTasks lock and
		/// cancelled when a new generation starts.
		/// </summary>
		private readonly List<MonitorableProgress> progresses = new List<MonitorableProgress>();
		private readonly ProgressService progressService;
		private readonly RecommendedContentWebView recommendedContentWebView;
		private readonly FavoritesContentWebView favoritesContentWebView;
		private readonly SearchResults results = new SearchResults();
		/// <summary>
		/// This is the current generation's tasks. The list is also the monitor that guards
		/// currentGeneration, results and progresses.
		/// </summary>
		private readonly List<Task> searchTasks = new List<Task>();
		private readonly TcsLibraryManager tcsLibraryManager;
		private readonly ApplicationThreadSettings threadSettings;
		private readonly Action<string, string> addModFromUploadedFile;
		private readonly bool isFavoritesEnabled;
		private readonly ContentBrowserPreferences contentBrowserPreferences;
		private readonly OtherDataContentWebView otherDataContentWebView;
		/// <summary>
		/// The generation starts at 0, so a first search sent with generation 0 starts no tasks. It
		/// then reports finished true with whatever the slots hold.
		/// </summary>
		private int currentGeneration;
		/// <summary>
		/// This is set by ShowView and cleared by the flyout's cleanup handler; it is read on the
		/// application thread.
		/// </summary>
		private IFlyoutWebView currentView;
		private bool documentOpen;
		private readonly AnalysisApplication analysisApplication;
		private readonly IInternalLibraryManager libraryManager;
	}
}
