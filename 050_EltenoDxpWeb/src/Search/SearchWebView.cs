/*
 * Runs an in-app search box against the document. A "Search" read carrying a new generation
 * cancels running work, resets the buffered results and the command cache, and starts background
 * tasks over a document snapshot: one for menu, visualization and mod commands, one for library
 * entries, and in author mode one that matches data columns and may request visualization
 * recommendations. The tasks push found commands into the shared SearchResults buffer and
 * commandCache. The client polls with the same generation, and each poll drains whatever has been
 * buffered. "InvokeCommand" runs a cached command by id, and recommendation batches, images and
 * updates arrive through RecommendationManager callbacks that push script through Update on the
 * application thread. The searchTasks list also serves as the lock guarding currentGeneration,
 * progresses and commandCache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Drawing;

using Elteno.Dxp.Application;
using Elteno.Dxp.Application.AnalyticItems;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Insights;
using Elteno.Dxp.Application.Insights.DataCorrelation;
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Application.PlotHeuristics;
using Elteno.Dxp.Application.Recommendations;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Search;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Threading;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Export;
using DataColumn = Elteno.Dxp.Data.DataColumn;
using DataTable = Elteno.Dxp.Data.DataTable;

namespace Elteno.Dxp.Web.Search {
	[DoNotUseOutsideAssemblyAttribute]
	internal sealed class SearchWebView : NestingWebView<Document> {
		/// <summary>
		/// Number of recommendations asked for per request, passed as the page size of the empty
		/// drill-down in RequestRecommendations.
		/// </summary>
		private const int PageSize = 6;

		private readonly Size previewSize = new Size(384, 352);
		/// <summary>
		/// Progress objects of running search tasks, added and removed under lock(searchTasks).
		/// Clear and every new generation cancel each one.
		/// </summary>
		private readonly List<MonitorableProgress> progresses = new List<MonitorableProgress>();
		/// <summary>
		/// Buffer that the tasks fill incrementally and that every Search poll drains into its
		/// response.
		/// </summary>
		private readonly SearchResults results = new SearchResults();
		private readonly List<Task> searchTasks = new List<Task>();

		/// <summary>
		/// Sent to the client in the initialization script; compared ordinally.
		/// </summary>
		private readonly HashSet<string> categories;
		private readonly AnalysisApplication analysisApplication;
		private readonly BookmarkManager bookmarkManager;
		private readonly ApplicationWebView applicationWebView;
		private readonly ProgressService progressService;
		private readonly ILibraryEntryOpener libraryEntryOpener;
		private readonly InsightService insightService;
		private readonly InstalledMods installedMods;
		/// <summary>
		/// Captured only when the constructor runs on an application thread; StartTask runs every
		/// background task under these settings.
		/// </summary>
		private readonly ApplicationThreadSettings threadSettings;

		/// <summary>
		/// Key of the column sets that last triggered recommendations; reset by Clear so that
		/// repeating the same search requests them again.
		/// </summary>
		private string lastColumnSearchResult = string.Empty;

		/// <summary>
		/// Maps command ids of the current generation to their commands. It is replaced for every
		/// new generation and read and written under lock(searchTasks).
		/// </summary>
		private Dictionary<Guid, SearchableCommand> commandCache;
		/// <summary>
		/// Starts at 0, so a query carrying generation 0 never starts any tasks.
		/// </summary>
		private int currentGeneration;
		/// <summary>
		/// Incremented for each recommendation request; batches tagged with a lower value are
		/// disposed unread.
		/// </summary>
		private int recommendationGeneration;
		private RecommendationManager recommendationManager;
		private readonly RecommendationsCache recommendationCache;
		private readonly Func<IEnumerable<VisualFactory>> getLicensedVisualFactories;
		private readonly InternalLibraryManager internalLibraryManager;
		private readonly ConnectivityService connectivityService;

		private readonly object libraryLock = new object();
		/// <summary>
		/// One token per library search that is running or waiting. Only the search whose token is
		/// last in the list may proceed once it wakes.
		/// </summary>
		private readonly List<object> librarySearchTokens = new List<object>();

		public SearchWebView(ApplicationWebView applicationWebView, AnalysisApplication analysisApplication,
			ILibraryEntryOpener libraryEntryOpener, Func<IEnumerable<VisualFactory>> getLicensedVisualFactories)
			: base(Robustness.ValidateNotNull(analysisApplication.Document))
		{
			this.getLicensedVisualFactories = getLicensedVisualFactories;
			this.libraryEntryOpener = libraryEntryOpener;
			this.applicationWebView = applicationWebView;
			this.analysisApplication = analysisApplication;
			progressService = this.analysisApplication.RequireService<ProgressService>();
			internalLibraryManager = this.analysisApplication.RequireService<InternalLibraryManager>();
			connectivityService = this.analysisApplication.RequireService<ConnectivityService>();
			insightService = this.analysisApplication.GetService<InsightService>();
			installedMods = this.analysisApplication.GetService<InstalledMods>();
			bookmarkManager = this.analysisApplication.RequireService<BookmarkManager>();
			recommendationCache = this.analysisApplication.RequireService<RecommendationsCache>();
			Document document = this.analysisApplication.Document;
            // Images, result updates and finished batches come back through these three callbacks,
            // on whatever thread the manager uses, so each callback marshals to the application
            // thread itself.
            recommendationManager = new RecommendationManager(document, AddResultImage,
                UpdateRecommendationResult,
                ReturnRecommendations, ExportRenderer.GetInstanceCount());
			recommendationManager.SetPreviewSize(previewSize);
			if (Framework.ApplicationModel.ApplicationThread.ApplicationThreadOfCurrentThread != null) {
				threadSettings = Framework.ApplicationModel.ApplicationThread.ApplicationThreadOfCurrentThread.ApplicationThreadSettings;
			}

			categories = new HashSet<string>(StringComparer.Ordinal) {
				SearchableCommandCategory.Pages, SearchableCommandCategory.Visualization,
				SearchableCommandCategory.Tags, SearchableCommandCategory.Actions,
				WebControlResources.MainFormFileMenu, WebControlResources.MainFormEditMenu,
				WebControlResources.MainFormDataMenu, WebControlResources.MainFormVisualizationsMenu,
				WebControlResources.MainFormViewMenu, WebControlResources.MainFormToolsMenu,
				WebControlResources.MainFormHelpMenu, WebControlResources.MainFormUserMenu,
				WebControlResources.MainFormAddVisualization,
				SearchableCommandCategory.Values,
				SearchableCommandCategory.Files,
				SearchableCommandCategory.LibraryFile,
				SearchableCommandCategory.InformationLink,
				SearchableCommandCategory.DataConnection,
				SearchableCommandCategory.DataFunction,
				SearchableCommandCategory.ConnectionDataSource,
                SearchableCommandCategory.AddVisualization
			};

			// Any change to the active table or page, the table list, pages, page titles or
			// visibility, visuals and their titles, or column lists, names or row values
			// invalidates the view.
			Trigger refresh = Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(document,
					Document.PropertyNames.ActiveDataTableReference),
				Trigger.CreatePropertyTrigger(document.Data.Tables,
					DataTableCollection.PropertyNames.Items),
				Trigger.CreatePropertyTrigger(document,
					Document.PropertyNames.ActivePageReference),
				Trigger.CreateSubTreeTrigger(document.Pages, typeof(PageCollection),
					DocumentNodeList<Page>.PropertyNames.Items),
				Trigger.CreateSubTreeTrigger(document.Pages, typeof(Page),
					Page.PropertyNames.Title),
				Trigger.CreateSubTreeTrigger(document.Pages, typeof(Page),
					Page.PropertyNames.Visible),
				Trigger.CreateSubTreeTrigger(document.Pages, typeof(VisualCollection),
					VisualCollection.PropertyNames.Items),
				Trigger.CreateSubTreeTrigger(document.Pages, typeof(Visual),
					Visual.PropertyNames.Title),
				Trigger.CreateSubTreeTrigger(document.Data.Tables, typeof(DataColumnCollection),
					DataColumnCollection.PropertyNames.Items),
				Trigger.CreateSubTreeTrigger(document.Data.Tables, typeof(DataColumn),
					DataColumn.PropertyNames.Name, DataColumn.PropertyNames.RowValues));
			AddEventHandler(Invalidate, refresh);
		}

		#region WebView

		protected override void Dispose(bool disposing) {
			if (disposing) {
				// Drops the recommendations cached under this view's Id. The manager is set to
				// null so the null-conditional Cancel in Clear becomes a no-op afterwards.
				recommendationCache.Clear(Id);
				if (recommendationManager != null) {
					recommendationManager.Dispose();
					recommendationManager = null;
				}
			}

			base.Dispose(disposing);
		}

		protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, Document snapshotNode) {
			// Unlike categories, this set also contains EltenoBinaryDataFormat and leaves out
			// Pages, Visualization, Tags and Values.
			HashSet<string> reverseLookupCategories = new HashSet<string> {
				SearchableCommandCategory.Actions,
				WebControlResources.MainFormFileMenu, WebControlResources.MainFormEditMenu,
				WebControlResources.MainFormDataMenu, WebControlResources.MainFormVisualizationsMenu,
				WebControlResources.MainFormViewMenu, WebControlResources.MainFormToolsMenu,
				WebControlResources.MainFormHelpMenu, WebControlResources.MainFormUserMenu,
                WebControlResources.MainFormAddVisualization,
				SearchableCommandCategory.Files,
				SearchableCommandCategory.LibraryFile,
				SearchableCommandCategory.EltenoBinaryDataFormat,
				SearchableCommandCategory.InformationLink,
				SearchableCommandCategory.DataConnection,
				SearchableCommandCategory.DataFunction,
				SearchableCommandCategory.ConnectionDataSource,
                SearchableCommandCategory.AddVisualization
			};

			// Emits Elteno.Application.Search.initialize('<view id>', [categories], [reverse
			// lookup categories]); with both sets serialized as JSON arrays.
			scriptBuilder.AppendFormat(
				"Elteno.Application.Search.initialize('{0}', {1}, {2});",
				Id,
				JsonSerializer.Serialize(categories),
				JsonSerializer.Serialize(reverseLookupCategories));
		}

		protected override void InvokeModifyImpl(string method, string args) {
			switch (method) {
				case "Add": {
						JsonBundle searchArgs = JsonBundle.Deserialize(args);
						string recommendationId = searchArgs.GetString("id");
						// Builds a visual from a recommendation that an earlier
						// ReturnRecommendations call cached under its id.
						recommendationManager.CreateVisualFromRecommendationId(recommendationId, "Find");
						return;
					}
				case "InvokeCommand": {
						JsonBundle searchArgs = JsonBundle.Deserialize(args);
						string commandId = searchArgs.GetString("id");
						searchArgs.GetString("origin");
						SearchableCommand command;
						bool found;
						// Ids that are unknown in the current generation are ignored. A malformed
						// id makes Guid.Parse throw. The search tasks still write the cache.
						lock (searchTasks) {
							found = commandCache.TryGetValue(Guid.Parse(commandId), out command);
						}
						if (found) {
							// Runs outside the lock so that the command's own work never holds
							// searchTasks.
							command.Invoke(analysisApplication);
						}
						return;
					}
				default:
					break;
			}
			// Any other method falls through to the base class.
			base.InvokeModifyImpl(method, args);
		}

		protected override IReadResult InvokeReadImpl(string method, string args, Document snapshotNode,
		                                              ReadContext readContext) {
			// Clear cancels the progress of every running task but leaves currentGeneration
			// unchanged. A poll that repeats the current generation therefore does not restart the
			// search.
			if ("Clear".Equals(method, StringComparison.Ordinal)) {
				lock (searchTasks) {
					foreach (MonitorableProgress progress in progresses) {
						progress.Cancel();
					}
				}
				recommendationCache.Clear(Id);
				recommendationManager?.Cancel();
				lastColumnSearchResult = string.Empty;
				return null;
			}

			if ("Search".Equals(method, StringComparison.Ordinal)) {
				// The limit applies to the raw JSON argument, not only to the expression. Longer
				// requests get no response and start no work.
				if (args.Length > 400) {
					return null;
				}
				JsonBundle query = JsonBundle.Deserialize(args);
				int generation = query.GetInt("generation", 0);
				string expression = query.GetString("expression", null);
				bool matchValues = query.GetBool("matchValues", false);
				bool authorMode = query.GetBool("authorMode", false);
				Task[] pendingTasks;
				lock (searchTasks) {
					// Only a new generation with an expression restarts the search. For example,
					// generation 3 with "sales" starts the tasks, and later polls with generation
					// 3 just wait and collect. A null expression never starts tasks.
					if ((generation != currentGeneration) && (expression != null)) {
						ApplicationThread.InvokeAsynchronously(() =>
						{
							AnalysisApplication.LogAction(AnalysisAction.Search, true, expression);
						});
						foreach (MonitorableProgress progress in progresses) {
							progress.Cancel();
						}
						currentGeneration = generation;
						searchTasks.Clear();
						this.results.Clear();
						// A fresh dictionary each generation means ids from earlier searches no
						// longer resolve in InvokeCommand.
						commandCache = new Dictionary<Guid, SearchableCommand>();
						if (authorMode) {
							// The return handler reads recommendationGeneration after
							// DataColumnSearch has run, so it reports the generation that search
							// just requested. If the columns were unchanged, it reports the
							// previous one.
							Task columnSearchTask = StartTask(snapshotNode,
								document => DataColumnSearch(expression, document, matchValues),
								results => {
									this.results.RecommendationGeneration = recommendationGeneration;
									this.results.MatchedColumns = results;
								}, generation, WebControlResources.Search_Task_Column_search);
							searchTasks.Add(columnSearchTask);
						}
						// The document and library searches pass no return handler. Their results
						// reach the client only through the incremental callbacks in
						// HandleSearchResults, and their returned dictionaries are discarded.
						Task applicationSearchTask = StartTask(snapshotNode,
							document => ApplicationSearch(expression, document, authorMode), null,
							generation, WebControlResources.Search_Task_Document_search);
						searchTasks.Add(applicationSearchTask);
						// The library search ignores the snapshot document and works from the
						// expression alone.
						Task librarySearchTask = StartTask(snapshotNode,
							document => LibrarySearch(expression, generation), null, generation,
							WebControlResources.Search_Task_Library_search);
						searchTasks.Add(librarySearchTask);
					}
					// The array is copied under the lock so the wait below does not hold it.
					pendingTasks = searchTasks.ToArray();
				}
				// Returns once all tasks finish or after 50 ms, whichever comes first. The
				// response then carries whatever is buffered, and the client polls again while
				// "finished" is false.
				Task.WaitAll(pendingTasks, 50);
				JsonBundle response = new JsonBundle();
				lock (searchTasks) {
					// Check if we have stopped searching
					if (generation != currentGeneration) {
						return null;
					}
					// Drains the buffer into the response, so every result is sent exactly once.
					this.results.AddResults(response);
					response.Add("finished", searchTasks.All(t => t.IsCompleted));
					response.Add("searchGeneration", generation);
				}
				return response.AsReadResult();
			}
			return null;
		}

		/// <summary>
		/// Results are pulled by polling and pushed through the recommendation callbacks, so
		/// invalidation triggers no update here.
		/// </summary>
		protected override void OnUpdateRequired(bool isStreaming) {
			// Do nothing.
		}

		#endregion

		/// <summary>
		/// Null image bytes are ignored. Encoding happens on the caller's thread, and only the
		/// Update call runs on the application thread, sending {"Id", "Image"} as JSON.
		/// </summary>
		private void AddResultImage(string key, byte[] imagebytes) {
			if (imagebytes == null) {
				return;
			}
			string base64Image = Convert.ToBase64String(imagebytes);
			ApplicationThread.Invoke(() => {
				var json = new JsonBundle()
					.Add("Id", key)
					.Add("Image", base64Image);
				Update("Elteno.Controls.Recommendation.updateImage({0});", json.ToJson());
			});
		}

		#region Search implementation

		/// <summary>
		/// Wraps a search in a started task that owns its snapshot and disposes it when done. The
		/// task registers its progress so Clear or a new generation can cancel it, and runs the
		/// action inside a snapshot read. It hands the result to returnHandler only if its
		/// generation is still current. Cancellation is swallowed, and the task always ends with
		/// true.
		/// </summary>
		private Task StartTask<T>(Document snapshot, Func<Document, T> action, Action<T> returnHandler,
		                          int generation, string progressTitle) {
			// The snapshot is created on the calling thread, before the task runs, from the node
			// the read was given.
			Snapshot<Document> s = Snapshot<Document>.CreateFromSnapshotNode(snapshot);
			Task<bool> task = new Task<bool>(()=> {
				return threadSettings.Impersonate(() => {
					using (s) {
						MonitorableProgress progress = null;

						try {
							progressService.ExecuteWithAsynchronousProgress(progressTitle, string.Empty,
								null, () => {
									lock (searchTasks) {
										// The progress created by
										// ExecutionWithAsynchronousProgress is recorded so that
										// other threads can cancel it.
										progress = (MonitorableProgress) ProgressService.CurrentProgress;
										progresses.Add(progress);
									}
									s.Read(doc => {
										T result = action(doc);
										lock (searchTasks) {
											// Checked under the same lock that changes the
											// generation, so a superseded search never stores
											// stale results.
											if (generation != currentGeneration) {
												return;
											}
											returnHandler?.Invoke(result);
										}
									});
								});
						} catch (ProgressCanceledException) {
						} finally {
							lock (searchTasks) {
								// Runs even after cancellation or failure, so progresses holds
								// only live work.
								progresses.Remove(progress);
							}
						}
						return true;
					}
				});
            });
			// The continuation is attached before Start so it cannot miss the task's completion.
			task.ContinueWith(ApplicationThread.ExecutionHandle<bool>());
			task.Start();
			return task;
		}

		/// <summary>
		/// Skips external and hidden geocoding tables. Each table with at least one matching column
		/// adds a ColumnMatch for the client and a recommendation input. Recommendations are
		/// requested only when the matched column sets differ from the last request.
		/// </summary>
		private List<ColumnMatch> DataColumnSearch(string args, Document document, bool matchValues) {
			List<ColumnMatch> results = new List<ColumnMatch>();
			List<IRecommendationInput> tableMatches = new List<IRecommendationInput>();
			foreach (DataTable table in document.Data.Tables.Where(t => !t.IsExternal && !t.IsHiddenGeocodingTable)) {
				List<DataColumn> columns = ColumnSearch.FindColumns(table, args, matchValues);
				if (columns.Count > 0) {
					ColumnMatch columnMatch =
						new ColumnMatch(table.Name, columns.Select(c => c.Name).ToList());
					results.Add(columnMatch);
					tableMatches.Add(new RecommendationInput(columns));
				}
			}

			if (!ShouldRequestNewRecommendations(tableMatches)) {
				return results;
			}

			// With exactly one matching table and an insight service, correlation insights for
			// those columns join the inputs. Without the service, the single table goes through
			// the else branch alone.
			if (tableMatches.Count == 1 && insightService != null) {
				var inputs = new List<IRecommendationInput> { tableMatches[0] };
				inputs.AddRange(insightService.GetInsights<DataCorrelationInsight>(new InsightInput(tableMatches[0].GetColumns())));
				RequestRecommendations(inputs);
			} else {
				if (tableMatches.Count > 0) {
					// Send recommendations with the biggest table input first so that we select the correct table
					tableMatches.Sort((a, b) => b.GetColumns().Count - a.GetColumns().Count);
					RequestRecommendations(tableMatches);
				}
			}
			return results;
		}

		private bool ShouldRequestNewRecommendations(List<IRecommendationInput> columnSets) {
			// Concatenates column node ids within each set and joins the sets with "-". For
			// example, sets {a, b} and {c} give "ab-c". Zero matches give an empty string, which
			// equals the value after Clear.
			string columnSearchResult = string.Join("-",
				columnSets.Select(
					recommendationInput => string.Join(string.Empty, recommendationInput.GetColumns().Select(handle => handle.Node.Id))));
			if (lastColumnSearchResult == columnSearchResult) {
				// No need to trigger new recommendations because the search found the same columns as last time.
				return false;
			}
			lastColumnSearchResult = columnSearchResult;
			return true;
		}

		private Dictionary<string, List<JsonBundle>> LibrarySearch(string args, int generation) {
			Dictionary<string, List<JsonBundle>> results = new Dictionary<string, List<JsonBundle>>();
			// Expressions shorter than 3 characters search nothing and return an empty result.
			if (args.Length < 3) {
				return results;
			}

			var token = new object();
			lock (libraryLock) {
				librarySearchTokens.Add(token);
				// Example: search A is running and B arrives. B adds its token, pulses and waits,
				// which releases the lock. When A's finally block pulses, B wakes, finds its token
				// last and proceeds. If C had arrived meanwhile, B finds C's token last and gives
				// up.
				if (librarySearchTokens.Count > 1) {
					// Wait for the more recent task
					try {
						Monitor.PulseAll(libraryLock);
						Monitor.Wait(libraryLock);
					} catch {
						librarySearchTokens.Remove(token);
						return results;
					}

					if (librarySearchTokens.LastOrDefault() != token) {
						librarySearchTokens.Remove(token);
						return results;
					}
				}
			}
			try {
				// The library is searched only while the connectivity service reports online and a
				// manager is present.
				if (IsOnline() && internalLibraryManager != null) {
					var searchableCommands = CommandSearcher.FindMatchesInLibrary(args, internalLibraryManager,
						libraryEntryOpener.SupportedLibraryItemTypes,
						(LibraryEntry libraryEntry) =>
								OpenLibraryEntryCommand.Create(libraryEntry, analysisApplication, libraryEntryOpener),
						true);
					foreach (var command in searchableCommands) {
						// Matches from a superseded generation are not reported, although
						// enumeration continues to the end.
						if (currentGeneration == generation) {
							HandleSearchResults(command, results, this.results.AddIncrementalLibraryCommandResult);
						}
					}
				}
			} finally {
				// Removing the token and pulsing wakes any waiting search so it can re-check
				// whether it is the newest.
				lock (libraryLock) {
					librarySearchTokens.Remove(token);
					Monitor.PulseAll(libraryLock);
				}
			}
			return results;
		}

		private Dictionary<string, List<JsonBundle>> ApplicationSearch(string args, Document document, bool authorMode) {
			string searchExpression = args;
			try {
				// An expression the parser rejects yields null, meaning no document results.
				searchExpression = ExpressionParser.FixSearchExpression(searchExpression);
			} catch (ExpressionException) {
				return null;
			}

            System.Collections.Generic.IEnumerable<SearchableCommand> commands = SearchableAction.GetMenuItemActions(applicationWebView.MenuStateJson);
			string header;
			string summary = string.Empty;
			// Evaluated lazily, once, by ToList below. The tooltip summary becomes each
			// visualization's searchable description.
			IEnumerable<VisualizationAction> licensedVisualizations = getLicensedVisualFactories().Select(factory => {
				VisualizationsWebView.GetTooltip(factory, out header, out summary);
				return new VisualizationAction(factory.DisplayName, factory.TypeId.Name, summary);
			});
			IEnumerable<ModVisualizationAction> installedModVisualizations = new List<ModVisualizationAction>();
			if (installedMods != null) {
				installedModVisualizations = installedMods.GetInstalledMods(false)
							.Select(installedMod => new ModVisualizationAction(installedMod.Name, installedMod.Id));
			}
			// Outside author mode, only menu actions are searched. In author mode, licensed
			// visualizations come first and installed mods last.
			IEnumerable<SearchableCommand> mergedCommands = authorMode
				? licensedVisualizations.Concat(commands).Concat(installedModVisualizations)
				: commands;
			var mergedCommandsList = mergedCommands.ToList();
			var processedResults = new Dictionary<string, List<JsonBundle>>();
			foreach (var command in CommandSearcher.FindMatches(searchExpression, mergedCommandsList, document, bookmarkManager,
						authorMode, applicationWebView.AddDataEngine)) {
				HandleSearchResults(command, processedResults, results.AddIncrementalSearchCommandResult);
				// Checking after each match lets a cancelled generation stop early. The resulting
				// ProgressCanceledException is swallowed in StartTask.
				ProgressService.CurrentProgress.CheckCancel();
			}
			return processedResults;
		}

		/// <summary>
		/// Groups the command's bundle under its category in the caller's dictionary, registers the
		/// command so InvokeCommand can find it, and forwards the same bundle to the incremental
		/// buffer. A command id already in the cache makes Dictionary.Add throw.
		/// </summary>
		private void HandleSearchResults(SearchableCommand command, Dictionary<string, List<JsonBundle>> results,
									Action<string, JsonBundle> incrementalResultHandler) {
			List<JsonBundle> bucket;
			if (results.ContainsKey(command.Category)) {
				bucket = results[command.Category];
			} else {
				bucket = new List<JsonBundle>();
				results.Add(command.Category, bucket);
			}
			lock (searchTasks) {
				commandCache.Add(command.Id, command);
			}
			var bundle = command.ToBundle();
			bucket.Add(bundle);
			incrementalResultHandler(command.Category, bundle);
		}

		/// <summary>
		/// Thread-safe buffer under its own lock. Tasks add to it, and each poll takes everything
		/// accumulated since the previous poll.
		/// </summary>
		private class SearchResults {
			private Dictionary<string, List<JsonBundle>> incrementalLibraryCommandsResults =
						new Dictionary<string, List<JsonBundle>>();
			private Dictionary<string, List<JsonBundle>> incrementalSearchCommandsResults =
						new Dictionary<string, List<JsonBundle>>();

			/// <summary>
			/// Set by the column search handler, sent once by AddResults, then reset to null.
			/// </summary>
			public List<ColumnMatch> MatchedColumns { private get; set; }
			public int RecommendationGeneration { get; set; }

			/// <summary>
			/// The dictionaries are replaced rather than cleared because the response keeps
			/// references to the ones just added.
			/// </summary>
			public void AddResults(JsonBundle bundle) {
				lock (this) {
					if (MatchedColumns != null) {
						bundle.Add("matchedColumns", MatchedColumns.Select(c => c.ToBundle()));
						bundle.Add("reommendationGeneration", RecommendationGeneration);
						MatchedColumns = null;
					}
					if (incrementalSearchCommandsResults.Count > 0) {
						bundle.Add("search", incrementalSearchCommandsResults);
						incrementalSearchCommandsResults = new Dictionary<string, List<JsonBundle>>();
					}
					if (incrementalLibraryCommandsResults.Count > 0) {
						bundle.Add("library", incrementalLibraryCommandsResults);
						incrementalLibraryCommandsResults = new Dictionary<string, List<JsonBundle>>();
					}
				}
			}

			private static void AddIncrementalResult(string category, JsonBundle commandBundle, Dictionary<string, List<JsonBundle>> results) {
				List<JsonBundle> bucket;
				if (!results.TryGetValue(category, out bucket)) {
					bucket = new List<JsonBundle>();
					results[category] = bucket;
				}
				bucket.Add(commandBundle);
			}

			public void AddIncrementalSearchCommandResult(string category, JsonBundle commandBundle) {
				lock (this) {
					AddIncrementalResult(category, commandBundle, incrementalSearchCommandsResults);
				}
			}

			public void AddIncrementalLibraryCommandResult(string category, JsonBundle commandBundle) {
				lock (this) {
					AddIncrementalResult(category, commandBundle, incrementalLibraryCommandsResults);
				}
			}

			/// <summary>
			/// Empties both command buffers but leaves MatchedColumns in place.
			/// </summary>
			public void Clear() {
				lock (this) {
					incrementalSearchCommandsResults.Clear();
					incrementalLibraryCommandsResults.Clear();
				}
			}
		}

		private class ColumnMatch {
			private readonly string tableName;
			private readonly IEnumerable<string> columns;

			public ColumnMatch(string tableName, IEnumerable<string> columns) {
				this.tableName = tableName;
				this.columns = columns;
			}

			/// <summary>
			/// Serializes as {"table": name, "columns": [names]}.
			/// </summary>
			public JsonBundle ToBundle() {
				return new JsonBundle {
					{ "table", tableName },
					{ "columns", columns }
				};
			}
		}

		private bool IsOnline() {
			return connectivityService.IsOnline;
		}

		#endregion Search implementation

		/// <summary>
		/// Clears this view's cached recommendations and asks for the first page under the next
		/// generation number.
		/// </summary>
		private void RequestRecommendations(IEnumerable<IRecommendationInput> tableMatches) {
			recommendationCache.Clear(Id);
			recommendationManager.Generate(tableMatches.ToList(), DrillDown.CreateEmpty(0, PageSize),
				++recommendationGeneration);
			// We are only showing 6 elements so only request 6
		}

		private void ReturnRecommendations(IRecommendationResult[] results, int generation, bool hasMore, RecommendationErrorStatus recommendationErrorStatus) {
			// A batch from an older request is disposed without being cached or sent.
			if (generation < recommendationGeneration) {
				// This is not the latest generation, discard results to save memory usage..
				foreach (IRecommendationResult result in results) {
					result.Dispose();
				}
				return;
			}
			// Each result's recommendation is cached under its id and this view's Id before the
			// result is disposed. The client receives the current recommendationGeneration, not
			// the batch's generation argument.
			ApplicationThread.Invoke(() => {
				JsonBundle updateBundle = new JsonBundle();
				List<JsonBundle> recommendations = new List<JsonBundle>();
				updateBundle.Add("recommendations", recommendations);
				foreach (IRecommendationResult result in results) {
					recommendationCache.Add(result.Id, Id, result.Recommendation);
					recommendations.Add(result.CreateJsonBundle(false));
					result.Dispose();
				}
				Update("Elteno.Application.Search.addRecommendations({0}, {1});", recommendationGeneration, JsonSerializer.Serialize(updateBundle));
			});
		}

		/// <summary>
		/// The result is serialized and disposed on the application thread, after the client update
		/// has been sent.
		/// </summary>
		private void UpdateRecommendationResult(IRecommendationResult updatedResult) {
			ApplicationThread.Invoke(() => {
				Update("Elteno.Controls.Recommendation.updateResult({0});", updatedResult.CreateJsonBundle(false).ToJson());
				updatedResult.Dispose();
			});
		}
	}
}
