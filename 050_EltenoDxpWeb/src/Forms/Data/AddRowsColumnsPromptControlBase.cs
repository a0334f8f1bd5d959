/*
 * Runs the server side of a web dialog where the user pairs each original column with an added
 * column, chooses which extra added columns to include, and watches a preview of the result.
 * Client requests come in two kinds: ReadCore answers queries (the initial load, pages of list
 * items, building a preview view), and ModifyCore applies changes (matches, ignores, search
 * filters, row count, OK). Each change produces a new T snapshot, through the With* methods or the
 * subclass's SetNewSettings; the snapshot is stored with SetState and rendered back to the client
 * by CreateJsonSettings. A preview is built by GetPreview under a client key, kept in a
 * dictionary, and later consumed by UpdatePreview with the same key. The cloned views are
 * reference counted: each call takes its own temporary counts, and Dispose, under the shared lock,
 * drops the base counts so that later calls stop early.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Application.WebView.Plots;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.DataRecommendations;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Search;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;
using MatchConfiguration = Elteno.Dxp.Data.Producers.ConfigurationResult.MatchConfiguration;
using AdditionalColumnConfiguration = Elteno.Dxp.Data.Producers.ConfigurationResult.AdditionalColumnConfiguration;
using Column = Elteno.Dxp.Data.Producers.ConfigurationResult.Column;

namespace Elteno.Dxp.Web.Forms.Data
{
	/// <summary>
	/// Base class for prompt controls where the columns of added data are matched against the original columns.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal abstract class AddRowsColumnsPromptControlBase<T> : PromptControl2WithState<T> where T : AddRowsColumnsPromptControlBase<T>.ModelState
	{
		/// <summary>
		/// Snapshot of the dialog state: the column pairing, the ignored added columns, one search
		/// filter per list, the input row count, and the ConfigurationResult that the lists and the
		/// client's item indices are read from.
		/// </summary>
		internal abstract class ModelState
		{
			/// <summary>
			/// Keys are original column signatures and values are added column signatures; SetMatch
			/// and EditMatch add entries as original ActualSignature to added ActualSignature.
			/// </summary>
			internal abstract IDictionary<DataColumnSignature, DataColumnSignature> Map { get; }
			/// <summary>
			/// Added columns left out of the result; the toggle and bulk commands edit this list by
			/// MapSignature and ActualSignature.
			/// </summary>
			internal abstract IReadOnlyList<DataColumnSignature> IgnoredColumns { get; }

			internal ModelState(int inputRowCount, SearchExpression matchSearchExpression, SearchExpression includeSearchExpression, SearchExpression unmatchedOriginalColumnsSearchExpression, SearchExpression unmatchedAddedColumnsSearchExpression, ConfigurationResult configurationResult)
			{
				InputRowCount = inputRowCount;
				MatchSearchExpression = matchSearchExpression;
				IncludeSearchExpression = includeSearchExpression;
				UnmatchedOriginalColumnsSearchExpression = unmatchedOriginalColumnsSearchExpression;
				UnmatchedAddedColumnsSearchExpression = unmatchedAddedColumnsSearchExpression;
				ConfigurationResult = configurationResult;
			}
			/// <summary>
			/// Set by setInputRowCount, which accepts only values above zero.
			/// </summary>
			internal int InputRowCount { get; private set; }
			/// <summary>
			/// A null search expression means no filtering, because IsFilteredOutColumn skips the
			/// match test when the expression is null.
			/// </summary>
			internal SearchExpression MatchSearchExpression { get; private set; }
			internal SearchExpression IncludeSearchExpression { get; private set; }
			internal SearchExpression UnmatchedOriginalColumnsSearchExpression { get; private set; }
			internal SearchExpression UnmatchedAddedColumnsSearchExpression { get; private set; }
			/// <summary>
			/// When true, the match list hides unmatched entries and CreateJsonSettings also sends
			/// the unmatched original column list and its count; the base default is false.
			/// </summary>
			internal virtual bool ShowOnlyMatchedColumns { get { return false; } }
			/// <summary>
			/// MatchConfigurations and AdditionalColumnConfigurations here are the lists that the
			/// client's "index", "additionalIndex" and "editingMatchIndex" arguments point into.
			/// </summary>
			internal ConfigurationResult ConfigurationResult { get; private set; }

			/// <summary>
			/// Each With* returns a state that differs in one value; ModifyCore chains two of them
			/// when it clears or sets both unmatched filters at once.
			/// </summary>
			internal abstract T WithInputRowCount(int rowCount);
			internal abstract T WithMatchSearchExpression(SearchExpression matchSearchExpression);
			internal abstract T WithIncludeSearchExpression(SearchExpression includeSearchExpression);
			internal abstract T WithUnmatchedAddedColumnsSearchExpression(SearchExpression searchExpression);
			internal abstract T WithUnmatchedOriginalColumnsSearchExpression(SearchExpression searchExpression);
		}

		#region Fields

		/// <summary>
		/// Lists with fewer visible items than this are sent in full inside the settings response;
		/// longer lists are left out, and the client pages them through the get*Items reads.
		/// </summary>
		private const int ListBoxItemCount = 50;

		/// <summary>
		/// Keyed by the string the client sends to GetPreview; the view in each pair belongs to
		/// this dictionary until UpdatePreview takes it out and disposes it, or Dispose clears it.
		/// </summary>
		private readonly Dictionary<string, Pair<CxxViewResult, TableCellMapStyling>> previews = new Dictionary<string, Pair<CxxViewResult, TableCellMapStyling>>();

		/// <summary>
		/// These three counters start with the base count that Dispose removes;
		/// TakeTemporaryOwnershipOfViews adds one more for each running call.
		/// </summary>
		private readonly ReferenceCounted<CxxViewResult> addedViewResult;
		private readonly ReferenceCounted<CxxViewResult> originalViewResult;
		private readonly ReferenceCounted<ReaderPreviewGridView> previewTable;
		/// <summary>
		/// Read and written only under lockObject; once set, TakeTemporaryOwnershipOfViews returns
		/// null and GetPreview disposes the views it builds instead of storing them.
		/// </summary>
		private bool disposed;
		/// <summary>
		/// Progress objects of GetPreview calls that are still running; ModifyCore cancels them
		/// when a change makes their preview stale.
		/// </summary>
		private readonly HashSet<Progress> cellMapProgresses = new HashSet<Progress>();
		/// <summary>
		/// Guards disposed, previews, cellMapProgresses and the reference count changes made in
		/// TakeTemporaryOwnershipOfViews and Dispose.
		/// </summary>
		private readonly object lockObject = new object();
		private readonly DataRecommendationPromptModel promptModel;
		/// <summary>
		/// Sample values per column signature, computed once by GetSampleValues;
		/// ConcurrentDictionary allows lookups and TryAdd without taking lockObject.
		/// </summary>
		private readonly ConcurrentDictionary<DataColumnSignature, List<string>> originalCachedSampleValues = new ConcurrentDictionary<DataColumnSignature, List<string>>();
		private readonly ConcurrentDictionary<DataColumnSignature, List<string>> addedCachedSampleValues = new ConcurrentDictionary<DataColumnSignature, List<string>>();
		private readonly string dialogTitle;
		private readonly string controlName;

		#endregion

		#region Constructors

		/// <summary>
		/// The controlName selects the client script namespace used in InitializeCore, and
		/// dialogTitle is returned unchanged by Title.
		/// </summary>
		protected AddRowsColumnsPromptControlBase(DataRecommendationPromptModel promptModel, string controlName, string dialogTitle)
		{
			this.promptModel = promptModel;
			this.dialogTitle = dialogTitle;
			this.controlName = controlName;

			// A placeholder until InitializeCore replaces it with the id that the client uses to
			// route commands.
			this.ViewId = Guid.NewGuid();

			// Retrieve the source views.
			this.originalViewResult = new ReferenceCounted<CxxViewResult>(promptModel.OriginalViewResult.CloneUnderlyingView());
			this.addedViewResult = new ReferenceCounted<CxxViewResult>(promptModel.AddedViewResult.CloneUnderlyingView());

			// The preview grid starts empty and is filled only when UpdatePreview pushes data into
			// it.
			this.previewTable = new ReferenceCounted<ReaderPreviewGridView>(ReaderPreviewGridView.CreateInitiallyEmpty(promptModel.DataManager, 100, false, true));
			// Every update of the grid is forwarded to the client through Update, whichever thread
			// raises it.
			this.previewTable.Value.Updated += (sender, arg) => { this.Update(arg.Value); }; // This handler can come from an unspecified thread.
			// Registering the grid lets the client address it by PreviewTable.Id, which the
			// CreatePreview command passes on.
			promptModel.DataManager.Context.GetService<WebViewRegistry>().Register(this.previewTable.Value);
		}

		#endregion
		#region Properties

		protected CxxViewResult OriginalViewResult
		{
			get { return this.originalViewResult.Value; }
		}

		/// <summary>
		/// Returns the same cloned added view that the constructor created.
		/// </summary>
		protected CxxViewResult AddedViewWithLimitedRows
		{
			get
			{
				return this.addedViewResult.Value;
			}
		}

		private ReaderPreviewGridView PreviewTable
		{
			get { return this.previewTable.Value; }
		}

		/// <summary>
		/// Gets the minimal size of the dialog in the client. This is used as a lower limit when resizing the dialog in the client.
		/// </summary>
		public override Size? MinSize
		{
			get { return new Size(800, 580); }
		}

		/// <summary>
		/// Gets the initial size of the dialog in the client. This is the size of the dialog when it is first created.
		/// </summary>
		public override Size? InitialSize
		{
			get { return new Size(1280, 755); }
		}

		public override string Title
		{
			get
			{
				return this.dialogTitle;
			}
		}

		private Guid ViewId { get; set; }
		#endregion

		#region Methods

		/// <summary>
		/// Only the preview grid needs the application thread proxy; it receives a copy of it.
		/// </summary>
		public override void SetApplicationThread(ApplicationThreadProxy proxy)
		{
			this.PreviewTable.ApplicationThread.CopyFrom(proxy);
		}

		/// <summary>
		/// Stores the client's view id for later commands, then emits one script call on the
		/// namespace named by controlName, passing the blocker color and the subclass legend as
		/// description and CSS color pairs.
		/// </summary>
		protected override void InitializeCore(Guid viewId, StringBuilder scriptBuilder)
		{
			this.ViewId = viewId;
			JsonBundle args = new JsonBundle();
			args["progressBlockerColor"] = this.GetStylesheetVariableValue("add-rows-progress-blocker-color", new ColorInfo(255, 255, 255)).ToCssColor();
			args["legendItems"] = (from p in this.GetLegendItems() select new JsonBundle { { "description", p.First }, { "color", p.Second.ToCssColor() } }).ToList();

			scriptBuilder.AppendFormat("Elteno.Controls.{0}.initializePromptControl('{1}', {2});", this.controlName, viewId, args.ToJson());
		}

		/// <summary>
		/// Falls back to black when the stylesheet does not define the variable; the same holds for
		/// GetNewDataColor.
		/// </summary>
		protected ColorInfo GetOriginalDataColor()
		{
			return this.GetStylesheetVariableValue("accent1", new ColorInfo(0, 0, 0));
		}

		protected ColorInfo GetNewDataColor()
		{
			return this.GetStylesheetVariableValue("accent2", new ColorInfo(0, 0, 0));
		}

		/// <summary>
		/// Sent once, under "style", in the loadPromptControl response; the list and icon colors
		/// fall back to the given defaults when the stylesheet variables are missing.
		/// </summary>
		private JsonBundle GetStyleBundle()
		{
			var listItemColor = this.GetStylesheetVariableValue("accent3", new ColorInfo(38, 162, 237));
			var removeIconColor = this.GetStylesheetVariableValue("data-panel-icon-color", new ColorInfo(122, 122, 122));
			var removeIconHoverColor = this.GetStylesheetVariableValue("data-panel-icon-hover-color", new ColorInfo(109, 109, 109));
			return new JsonBundle
			{
				{"addIconColor", listItemColor.ToCssColor()},
				{"removeIconColor", removeIconColor.ToCssColor()},
				{"removeIconHoverColor", removeIconHoverColor.ToCssColor()},
				{"alternateListItemColor", this.GetStylesheetVariableValue("add-rows-columns-alternate-list-item-color", new ColorInfo(255, 255, 255)).ToCssColor()},
				{"originRadioContentColor", this.GetStylesheetVariableValue("add-rows-origin-radio-content-color", new ColorInfo(255, 255, 255)).ToCssColor()},
				{"progressBlockerColor", this.GetStylesheetVariableValue("add-rows-progress-blocker-color", new ColorInfo(255, 255, 255)).ToCssColor()}
			};
		}

		/// <summary>
		/// Entry point for every state-changing client call; snapshotState is the state current
		/// when the call arrived, and every branch builds from it.
		/// </summary>
		protected override void ModifyCore(string method, string bundle, T snapshotState)
		{
			// The temporary counts keep the cloned views alive for this whole call, even if
			// Dispose runs on another thread meanwhile.
			using (var viewsOwnership = this.TakeTemporaryOwnershipOfViews())
			{
				if (viewsOwnership == null)
				{
					// The object has been disposed.
					return;
				}
				// okSettings is handled before the bundle is parsed, so it needs no arguments; the
				// subclass commits the settings and then the client is told to close the prompt.
				if (method.Equals("okSettings", StringComparison.Ordinal))
				{
					this.OkSettings(snapshotState);
					this.Update("Elteno.Controls.AddRowsColumnsPromptControlBase.confirmPrompt('{0}');", this.ViewId);
					return;
				}
				try
				{
					JsonBundle args = JsonBundle.Deserialize(bundle);
					// Modify the actual state in web client, and update the dialog with the modification.
					if ("CreatePreview".Equals(method, StringComparison.Ordinal))
					{
						int width = args.GetInt("width", 0);
						int height = args.GetInt("height", 0);
						// The size is set before the content is fetched, so the first rendering
						// matches the client's area; missing width or height fall back to 0.
						this.PreviewTable.Size = new Size(width, height);
						string json = this.PreviewTable.GetContent();
						string scripts = this.PreviewTable.GetInitializationScripts();
						// The grid content is serialized a second time so it can be embedded in
						// the script as a string literal, and the grid's own initialization
						// scripts run after initPreview.
						string command = Localization.FormatInvariant("Elteno.Controls.AddRowsColumnsPromptControlBase.initPreview('{0}', '{1}', {2}); {3}", this.ViewId, this.PreviewTable.Id, JsonSerializer.Serialize(json), scripts);

						this.Update(command);
					}
					else if ("UpdatePreview".Equals(method, StringComparison.Ordinal))
					{
						// The key must come from an earlier GetPreview read; isUpToDate tells
						// whether that preview still matches the current state.
						this.UpdatePreview(GetString(args, "key"), GetBool(args, "isUpToDate"), snapshotState);
					}
					else if ("ResizePreview".Equals(method, StringComparison.Ordinal))
					{
						// Resizing changes no state and sends no reply; the grid's own Updated
						// event carries any redraw.
						this.PreviewTable.Size = new Size(args.GetInt("width", 0), args.GetInt("height", 0));
					}
					else
					{
						T newSnapshotState;
						// Stays true for commands that change the pairing, the ignore set or the
						// row count; commands that only change a list filter set it to false,
						// since the preview data does not depend on filters.
						bool updatePreview = true;
						// When set, CreateJsonSettings and the list builders count this match's
						// added column as available again, so the client can show it while the
						// match is being edited.
						MatchConfiguration editingMatchConfiguration = null;

						if (method.Equals("setMatch", StringComparison.Ordinal))
						{
							// While the state is violated, we must remove these, since there can't be a checks that uses unmatched columns, since there might not be any.
							var adjustedSnapshot = snapshotState.WithUnmatchedOriginalColumnsSearchExpression(null).WithUnmatchedAddedColumnsSearchExpression(null);
							newSnapshotState = this.SetMatch(GetInt(args, "index"), GetInt(args, "additionalIndex"), adjustedSnapshot);
						}
						else if (method.Equals("editMatch", StringComparison.Ordinal))
						{
							int editMatchIndex = GetInt(args, "editMatchIndex");
							int newMatchIndex = GetInt(args, "newMatchIndex");
							int additionalIndex = GetInt(args, "additionalIndex");
							// While the state is violated, we must remove these, since there can't be a checks that uses unmatched columns, since there might not be any.
							var adjustedSnapshot = snapshotState.WithUnmatchedOriginalColumnsSearchExpression(null).WithUnmatchedAddedColumnsSearchExpression(null);
							newSnapshotState = this.EditMatch(editMatchIndex, newMatchIndex, additionalIndex, adjustedSnapshot);
						}
						else if (method.Equals("removeMatch", StringComparison.Ordinal))
						{
							// While the state is violated, we must remove these, since there can't be a checks that uses unmatched columns, since there might not be any.
							var adjustedSnapshot = snapshotState.WithUnmatchedOriginalColumnsSearchExpression(null).WithUnmatchedAddedColumnsSearchExpression(null);
							newSnapshotState = this.RemoveMatch(GetInt(args, "index"), adjustedSnapshot);
						}
						else if (method.Equals("toggleAdditionalIgnore", StringComparison.Ordinal))
						{
							// Toggling works on the snapshot as received; it keeps the unmatched
							// filters, unlike the three match commands above.
							newSnapshotState = this.ToggleAdditionalIgnore(GetInt(args, "index"), snapshotState);
						}
						else if (method.Equals("ignoreAllAdditional", StringComparison.Ordinal))
						{
							newSnapshotState = this.IgnoreAllAdditional(snapshotState);
						}
						else if (method.Equals("includeAllAdditional", StringComparison.Ordinal))
						{
							newSnapshotState = this.IncludeAllAdditional(snapshotState);
						}
						else if (method.Equals("setMatchListSearchExpression", StringComparison.Ordinal))
						{
							// An expression that fails to parse becomes null, which clears the
							// filter rather than raising an error.
							newSnapshotState = SetMatchListSearchExpression(GetString(args, "expression"), snapshotState);
							updatePreview = false;
						}
						else if (method.Equals("setIncludeListSearchExpression", StringComparison.Ordinal))
						{
							newSnapshotState = SetIncludeListSearchExpression(GetString(args, "expression"), snapshotState);
							updatePreview = false;
						}
						else if (method.Equals("setUnmatchedOriginalColumnsSearchExpression", StringComparison.Ordinal))
						{
							newSnapshotState = SetUnmatchedOriginalColumnsSearchExpression(GetString(args, "expression"), snapshotState);

							if (args.ContainsKey("editingMatchIndex"))
							{
								int editingMatchIndex = GetInt(args, "editingMatchIndex");
								// editingMatchIndex points into the MatchConfigurations of the
								// state the call arrived with; an index outside that list throws.
								editingMatchConfiguration = snapshotState.ConfigurationResult.MatchConfigurations[editingMatchIndex];
							}
							updatePreview = false;
						}
						else if (method.Equals("setUnmatchedAddedColumnsSearchExpression", StringComparison.Ordinal))
						{
							newSnapshotState = SetUnmatchedAddedColumnsSearchExpression(GetString(args, "expression"), snapshotState);

							if (args.ContainsKey("editingMatchIndex"))
							{
								int editingMatchIndex = GetInt(args, "editingMatchIndex");
								editingMatchConfiguration = snapshotState.ConfigurationResult.MatchConfigurations[editingMatchIndex];
							}
							updatePreview = false;
						}
						else if (method.Equals("setUnmatchedOriginalAndAddedColumnsSearchExpression", StringComparison.Ordinal))
						{
							// One parsed expression is applied to both unmatched lists, so they
							// are always filtered alike after this command.
							var expression = GetSearchExpression(GetString(args, "expression"));
							newSnapshotState = snapshotState.WithUnmatchedOriginalColumnsSearchExpression(expression).WithUnmatchedAddedColumnsSearchExpression(expression);

							if (args.ContainsKey("editingMatchIndex"))
							{
								int editingMatchIndex = GetInt(args, "editingMatchIndex");
								editingMatchConfiguration = snapshotState.ConfigurationResult.MatchConfigurations[editingMatchIndex];
							}
							updatePreview = false;
						}
						else if (method.Equals("clearUnmatchedColumnsSearchExpressions", StringComparison.Ordinal))
						{
							newSnapshotState = snapshotState.WithUnmatchedOriginalColumnsSearchExpression(null).WithUnmatchedAddedColumnsSearchExpression(null);
							updatePreview = false;
						}
						else if (method.Equals("setInputRowCount", StringComparison.Ordinal))
						{
							int newRowCount = args.GetInt("rowCount", 0);
							// A missing "rowCount" reads as 0 and is rejected here too.
							if (newRowCount <= 0)
								throw ExceptionHelper.InvalidOperation("The rowcount should be a positive integer.");
							newSnapshotState = snapshotState.WithInputRowCount(newRowCount);
						}
						else
							// Method name was not known, so try passing to subclasses.
							newSnapshotState = this.HandleModify(method, args, snapshotState, out updatePreview);

						// The reply is built from the new state, while editingMatchConfiguration
						// comes from the old one, so the two must describe the same matches.
						var response = this.CreateJsonSettings(newSnapshotState, editingMatchConfiguration);
						response["updatePreview"] = updatePreview;

						string command = Localization.FormatInvariant("Elteno.Controls.AddRowsColumnsPromptControlBase.update('{0}', {1});", this.ViewId, response.ToJson());

						// A preview built for the old state would be stale, so every GetPreview
						// still running is cancelled before the new state is stored.
						if (updatePreview)
						{
							// The preview is processing. cancel it.
							lock (this.lockObject)
							{
								foreach (var p in this.cellMapProgresses)
								{
									var monitorable = p as MonitorableProgress;
									if (monitorable != null)
										monitorable.Cancel(); //Cancel returns immediately, so that dialog does not wait for all operations to abort before continuing.
								}
							}
						}

						// The new state becomes current before the client receives the reply
						// describing it.
						this.SetState(newSnapshotState);
						this.Update(command);
					}
				}
				catch (CanceledException)
				{
					// A cancellation ends the call without a reply; if it occurs before SetState,
					// the previous state stays in place.
					return;
				}
			}
		}

		/// <summary>
		/// Builds the first state from the subclass, renders it together with the style bundle and
		/// stores it; on cancellation it returns null and no state is stored.
		/// </summary>
		private JsonBundle LoadPromptControl(DataManager dataManager)
		{
			try
			{
				T snapshotState = this.CreateInitialState(dataManager);
				var response = this.CreateJsonSettings(snapshotState, null);
				response["style"] = this.GetStyleBundle();

				this.SetState(snapshotState);

				return response;
			}
			catch (CanceledException)
			{
			}
			return null;
		}

		/// <summary>
		/// All reads run inside a DataManager snapshot, so the data is the same for the whole call;
		/// the result is captured from inside the read callback.
		/// </summary>
		protected override object ReadCore(string method, string bundle, T snapshotState)
		{
			object result = null;
			JsonBundle args = JsonBundle.Deserialize(bundle);

			using (var dataManagerSnapshot = Snapshot<DataManager>.Create(this.promptModel.DataManager))
			{
				dataManagerSnapshot.Read(dataManager =>
				{
					// Ownership is taken inside the snapshot read, so the views stay counted for
					// as long as the data manager snapshot is in use.
					using (var viewsOwnership = this.TakeTemporaryOwnershipOfViews())
					{
						if (viewsOwnership == null)
						{
							// The object has been disposed.
							return;
						}

						if (method.Equals("loadPromptControl", StringComparison.Ordinal))
							result = this.LoadPromptControl(dataManager);
						else if ("GetPreview".Equals(method, StringComparison.Ordinal))
						{
							result = this.GetPreview(GetString(args, "key"), dataManager, snapshotState);
						}
						else if ("getMatchItems".Equals(method, StringComparison.Ordinal))
						{
							// low and high are positions among the visible (filtered) items,
							// inclusive; gen is returned unchanged as GetValuesGeneration so the
							// client can pair each reply with its request.
							int low = GetInt(args, "low");
							int high = GetInt(args, "high");
							int gen = GetInt(args, "GetValuesGeneration");

							result = this.GetMatchItems(low, high, gen, snapshotState);
						}
						else if ("getIncludeItems".Equals(method, StringComparison.Ordinal))
						{
							int low = GetInt(args, "low");
							int high = GetInt(args, "high");
							int gen = GetInt(args, "GetValuesGeneration");

							// The include list shows every additional column that passes its
							// filter, including non-simple data types, and never the editing
							// match's column.
							result = this.GetAdditionalItems(low, high, gen, snapshotState.IncludeSearchExpression, snapshotState, null, false);
						}
						else if ("getVisibleUnmatchedAddedColumns".Equals(method, StringComparison.Ordinal))
						{
							int low = GetInt(args, "low");
							int high = GetInt(args, "high");
							int gen = GetInt(args, "GetValuesGeneration");

							MatchConfiguration editingMatchConfiguration = null;
							if (args.ContainsKey("editingMatchIndex"))
							{
								int editingMatchIndex = GetInt(args, "editingMatchIndex");
								editingMatchConfiguration = snapshotState.ConfigurationResult.MatchConfigurations[editingMatchIndex];
							}

							// Non-simple data types are hidden here unless the subclass allows
							// matching them, mirroring the count CreateJsonSettings reports for
							// this list.
							result = this.GetAdditionalItems(low, high, gen, snapshotState.UnmatchedAddedColumnsSearchExpression, snapshotState, editingMatchConfiguration, !this.AllowMatchOnNonSimpleDataTypes);
						}
						else if ("getVisibleUnmatchedOriginalColumns".Equals(method, StringComparison.Ordinal))
						{
							int low = GetInt(args, "low");
							int high = GetInt(args, "high");
							int gen = GetInt(args, "GetValuesGeneration");

							MatchConfiguration editingMatchConfiguration = null;
							if (args.ContainsKey("editingMatchIndex"))
							{
								int editingMatchIndex = GetInt(args, "editingMatchIndex");
								editingMatchConfiguration = snapshotState.ConfigurationResult.MatchConfigurations[editingMatchIndex];
							}

							result = this.GetVisibleUnmatchedOriginalColumns(low, high, gen, snapshotState, editingMatchConfiguration);
						}
					}
				});
			}

			return result;
		}

		/// <summary>
		/// Makes one pass over the matches and one over the additional columns to collect counts
		/// and flags for the client, then adds the first page of each list that is short enough;
		/// the subclass extends the result last.
		/// </summary>
		private JsonBundle CreateJsonSettings(T state, MatchConfiguration editingMatch)
		{
			var result = new JsonBundle();
			int numberOfOriginalColumns = 0;
			int numberOfAddedColumns = 0;
			int numberOfVisibleUnmatchedOriginalColumns = 0;
			// Starts at the full count and loses one for each match the match filter hides, so it
			// ends as the number of visible match list items.
			int numberOfVisibleMatches = state.ConfigurationResult.MatchConfigurations.Count;
			int numberOfDefinedMatches = 0;
			bool hasMatchError = false;
			bool hasUnmatchedOriginalColumns = false;
			foreach (var match in state.ConfigurationResult.MatchConfigurations)
			{
				var originalColumn = match.OriginalColumn;
				// A match whose original column is invalid counts only as an error; it is never
				// counted as an original column or a visible unmatched one.
				if (originalColumn.IsValid)
				{
					numberOfOriginalColumns++;
					if (match.IsMatched)
					{
						// A matched entry with an invalid added column sets hasMatchError instead
						// of being counted as a matched added column.
						if (match.AddedColumn.IsValid)
							numberOfAddedColumns++;
						else
							hasMatchError = true;
					}
					else
					{
						// An unmatched original column counts only if it could be matched at all:
						// it has a simple data type, or the subclass allows other types.
						hasUnmatchedOriginalColumns |= match.OriginalColumn.HasSimpleDataType || this.AllowMatchOnNonSimpleDataTypes;
					}
					// Uses the same rule as GetVisibleUnmatchedOriginalColumns (unmatched or being
					// edited, and passing the filter), so the count sent and the items later paged
					// agree.
					if (state.ShowOnlyMatchedColumns && (!match.IsMatched || match == editingMatch) && !IsFilteredOutColumn(originalColumn, state.UnmatchedOriginalColumnsSearchExpression, !this.AllowMatchOnNonSimpleDataTypes))
						numberOfVisibleUnmatchedOriginalColumns++;
				}
				else
					hasMatchError = true;

				if (IsFilteredOutMatchConfiguration(match, state.MatchSearchExpression, state.ShowOnlyMatchedColumns, !this.AllowMatchOnNonSimpleDataTypes))
					numberOfVisibleMatches--;

				if (match.IsMatched)
					numberOfDefinedMatches++;
			}

			result["showOnlyMatchedColumns"] = state.ShowOnlyMatchedColumns;
			result["numberOfDefinedMatches"] = numberOfDefinedMatches;
			result["numberOfVisibleMatchListItems"] = numberOfVisibleMatches;
			// Show-only-matched mode reports the number of defined matches; otherwise it reports
			// matched added columns against valid original columns.
			if (state.ShowOnlyMatchedColumns)
				result["matchDescription"] = Localization.Format(WebControlResources.AddColumnsMatchDescription, numberOfDefinedMatches);
			else
				result["matchDescription"] = Localization.Format(WebControlResources.AddRowsMatchDescription, numberOfAddedColumns, numberOfOriginalColumns);

			// Handle the additional columns.
			int numberOfIncludedAdditionalColumns = 0;
			int numberOfVisibleAdditionalColumns = state.ConfigurationResult.AdditionalColumnConfigurations.Count;
			bool hasIncludedColumns = false;
			bool hasIgnoredColumns = false;
			bool hasUnmatchedAddedColumns = false;
			foreach (var c in state.ConfigurationResult.AdditionalColumnConfigurations)
			{
				// The included count covers all additional columns whatever the filter, while the
				// has-included and has-ignored flags only look at columns the include filter
				// leaves visible.
				numberOfIncludedAdditionalColumns += !c.IsIgnored ? 1 : 0;
				if (IsFilteredOutAdditionalColumnConfiguration(c, state.IncludeSearchExpression, false))
					numberOfVisibleAdditionalColumns--;
				else
				{
					hasIncludedColumns |= !c.IsIgnored;
					hasIgnoredColumns |= c.IsIgnored;
				}
				// Set when any additional column could be matched, regardless of the unmatched
				// filter.
				if (c.Column.HasSimpleDataType || this.AllowMatchOnNonSimpleDataTypes)
					hasUnmatchedAddedColumns = true;
			}
			result["numberOfVisibleIncludeListItems"] = numberOfVisibleAdditionalColumns;
			result["hasIncludedAdditionalColumns"] = hasIncludedColumns;
			result["hasIgnoredAdditionalColumns"] = hasIgnoredColumns;

			result["includeDescription"] = this.GetIncludeAdditionalColumnsDescription(numberOfIncludedAdditionalColumns, state.ConfigurationResult.AdditionalColumnConfigurations.Count);

			result["hasUnmatchedAddedColumns"] = hasUnmatchedAddedColumns;
			result["hasUnmatchedOriginalColumns"] = hasUnmatchedOriginalColumns;

			// With an editing match, its added column may be put at the front of this list, so
			// counts and indices here include it.
			var additionalColumsIncludingEditingMatch = GetAdditionalColumnsIncludingEditingMatch(state, editingMatch);
			var numberOfVisibleUnmatchedAddedColumns = additionalColumsIncludingEditingMatch.Count;
			foreach (var c in additionalColumsIncludingEditingMatch)
			{
				if (IsFilteredOutAdditionalColumnConfiguration(c, state.UnmatchedAddedColumnsSearchExpression, !this.AllowMatchOnNonSimpleDataTypes))
					numberOfVisibleUnmatchedAddedColumns--;
			}
			result["numberOfVisibleUnmatchedAddedColumns"] = numberOfVisibleUnmatchedAddedColumns;
			result["hasMatchError"] = hasMatchError;
			// For example, 12 visible items give GetAdditionalItems(0, 11, ...) and all of them
			// are sent; with no visible items high is -1 and an empty Items list is sent; with 50
			// or more the key is left out.
			if (numberOfVisibleAdditionalColumns < ListBoxItemCount)
			{
				result["includeListItems"] = this.GetAdditionalItems(0, numberOfVisibleAdditionalColumns - 1, 0, state.IncludeSearchExpression, state, null, false);
			}

			if (numberOfVisibleMatches < ListBoxItemCount)
			{
				result["matchListItems"] = this.GetMatchItems(0, numberOfVisibleMatches - 1, 0, state);
			}

			if (state.ShowOnlyMatchedColumns)
			{
				result["numberOfVisibleUnmatchedOriginalColumns"] = numberOfVisibleUnmatchedOriginalColumns;
				if (numberOfVisibleUnmatchedOriginalColumns < ListBoxItemCount)
				{
					result["visibleUnmatchedOriginalColumns"] = this.GetVisibleUnmatchedOriginalColumns(0, numberOfVisibleUnmatchedOriginalColumns - 1, 0, state, editingMatch);
				}
			}
			if (numberOfVisibleUnmatchedAddedColumns < ListBoxItemCount)
			{
				result["visibleUnmatchedAddedColumns"] = this.GetAdditionalItems(0, numberOfVisibleUnmatchedAddedColumns - 1, 0, state.UnmatchedAddedColumnsSearchExpression, state, editingMatch, !this.AllowMatchOnNonSimpleDataTypes);
			}

			result["inputRowCount"] = state.InputRowCount;

			// CreateJsonSettingsCore runs after this, so the subclass can add keys or overwrite
			// any set here, isValid included.
			result["isValid"] = true;
			this.CreateJsonSettingsCore(result, state);
			return result;
		}

		/// <summary>
		/// When TryGet fails for the name, the value goes through Robustness.Validate with a
		/// message that names the missing key; GetInt and GetString work the same way.
		/// </summary>
		protected static bool GetBool(JsonBundle args, string name)
		{
			bool result;
			Robustness.Validate(args.TryGet(name, out result), "Trying to get non-existing Boolean: " + name);
			return result;
		}

		protected static int GetInt(JsonBundle args, string name)
		{
			int result;
			Robustness.Validate(args.TryGet(name, out result), "Trying to get non-existing Int32: " + name);
			return result;
		}

		protected static string GetString(JsonBundle args, string name)
		{
			string result;
			Robustness.Validate(args.TryGet(name, out result), "Trying to get non-existing String: " + name);
			return result;
		}

		/// <summary>
		/// Pairs one original column with one additional column, both chosen by index in the
		/// snapshot's lists; the result goes through the subclass as a new map and ignore list.
		/// </summary>
		private T SetMatch(int matchIndex, int additionalIndex, T snapshotState)
		{
			var match = snapshotState.ConfigurationResult.MatchConfigurations[matchIndex];
			var additionalConf = snapshotState.ConfigurationResult.AdditionalColumnConfigurations[additionalIndex];

			var map = new Dictionary<DataColumnSignature, DataColumnSignature>(snapshotState.Map);
			// The chosen added column is taken off the ignore list, compared by its MapSignature.
			var ignored = snapshotState.IgnoredColumns.Where(oldIgnored => !oldIgnored.Equals(additionalConf.Column.MapSignature)).ToList();

			if(match.OriginalColumn.ActualSignature == null || additionalConf.Column.ActualSignature == null)
				throw ExceptionHelper.InvalidOperation("Should not be able to set match if there are no columns.");

			// The original column's old entry is removed by MapSignature before the new one is
			// added by ActualSignature, so rematching a column replaces its pairing.
			map.Remove(match.OriginalColumn.MapSignature);
			map.Add(match.OriginalColumn.ActualSignature, additionalConf.Column.ActualSignature);

			return SetNewSettings(map, ignored, snapshotState);
		}

		/// <summary>
		/// Drops the original column's entry from a copy of the map and keeps the ignore list
		/// unchanged.
		/// </summary>
		private T RemoveMatch(int index, T snapshotState)
		{
			var match = snapshotState.ConfigurationResult.MatchConfigurations[index];

			var map = new Dictionary<DataColumnSignature, DataColumnSignature>(snapshotState.Map);
			map.Remove(match.OriginalColumn.MapSignature);

			return SetNewSettings(map, snapshotState.IgnoredColumns, snapshotState);
		}

		/// <summary>
		/// Moves a match: removes the edited match's entry, then pairs the original column at
		/// newMatchIndex with an added column picked from the list that includes the edited match's
		/// own added column.
		/// </summary>
		private T EditMatch(int editMatchIndex, int newMatchIndex, int additionalIndex, T snapshotState)
		{
			var map = new Dictionary<DataColumnSignature, DataColumnSignature>(snapshotState.Map);
			var matchToEdit = snapshotState.ConfigurationResult.MatchConfigurations[editMatchIndex];
			map.Remove(matchToEdit.OriginalColumn.MapSignature);

			var newMatch = snapshotState.ConfigurationResult.MatchConfigurations[newMatchIndex];

			// additionalIndex must point into the same list the client was shown for
			// getVisibleUnmatchedAddedColumns with this editing match, where that column may sit
			// at position 0.
			var additionalConf = GetAdditionalColumnsIncludingEditingMatch(snapshotState, matchToEdit)[additionalIndex];
			var ignored = snapshotState.IgnoredColumns.Where(oldIgnored => !oldIgnored.Equals(additionalConf.Column.MapSignature)).ToList();

			// The target original column must not already have a pairing after the edited one has
			// been removed; otherwise the call throws.
			if (newMatch.OriginalColumn.ActualSignature == null || additionalConf.Column.ActualSignature == null || map.ContainsKey(newMatch.OriginalColumn.MapSignature))
				throw ExceptionHelper.InvalidOperation("Should not be able to set match if there are no columns, or alter an existing match");

			map.Add(newMatch.OriginalColumn.ActualSignature, additionalConf.Column.ActualSignature);

			return SetNewSettings(map, ignored, snapshotState);
		}

		/// <summary>
		/// Un-ignoring removes the column's MapSignature from the set, while ignoring adds its
		/// ActualSignature.
		/// </summary>
		private T ToggleAdditionalIgnore(int index, T snapshotState)
		{
			var conf = snapshotState.ConfigurationResult.AdditionalColumnConfigurations[index];

			var ignoredCols = new HashSet<DataColumnSignature>(snapshotState.IgnoredColumns);

			if (conf.IsIgnored)
				ignoredCols.Remove(conf.Column.MapSignature);
			else
				ignoredCols.Add(conf.Column.ActualSignature);

			return SetNewSettings(snapshotState.Map, ignoredCols, snapshotState);
		}

		/// <summary>
		/// Only columns the include filter shows are ignored; each one's MapSignature is dropped
		/// first so the set never holds both of its signatures.
		/// </summary>
		private T IgnoreAllAdditional(T snapshotState)
		{
			var ignoredColumns = new HashSet<DataColumnSignature>(snapshotState.IgnoredColumns);

			foreach (AdditionalColumnConfiguration additionalConf in snapshotState.ConfigurationResult.AdditionalColumnConfigurations)
			{
				if (!IsFilteredOutAdditionalColumnConfiguration(additionalConf, snapshotState.IncludeSearchExpression, false))
				{
					// remove the old signature if it existed
					ignoredColumns.Remove(additionalConf.Column.MapSignature);
					ignoredColumns.Add(additionalConf.Column.ActualSignature);
				}
			}
			return SetNewSettings(snapshotState.Map, ignoredColumns, snapshotState);
		}

		/// <summary>
		/// With no include filter every column is included again by passing an empty set; with a
		/// filter only the visible columns are taken off the list.
		/// </summary>
		private T IncludeAllAdditional(T snapshotState)
		{
			if (snapshotState.IncludeSearchExpression == null)
			{
				return SetNewSettings(snapshotState.Map, new HashSet<DataColumnSignature>(), snapshotState);
			}

			// Remove all the columns that satisfy the filter from the ignored list.
			var ignored = new HashSet<DataColumnSignature>(snapshotState.IgnoredColumns);

			foreach (AdditionalColumnConfiguration conf in snapshotState.ConfigurationResult.AdditionalColumnConfigurations)
			{
				if (!IsFilteredOutAdditionalColumnConfiguration(conf, snapshotState.IncludeSearchExpression, false))
				{
					// remove the old signature if it existed
					ignored.Remove(conf.Column.MapSignature);
				}
			}
			return SetNewSettings(snapshotState.Map, ignored, snapshotState);
		}

		/// <summary>
		/// A parse error gives null, which every filter check treats as matching all columns.
		/// </summary>
		private static SearchExpression GetSearchExpression(string expression)
		{
			try
			{
				return ExpressionParser.ParseColumnSearchExpression(expression);
			}
			catch (ExpressionParseException)
			{
				return null;
			}
		}

		private static T SetMatchListSearchExpression(string expression, T snapshotState)
		{
			var se = GetSearchExpression(expression);
			return snapshotState.WithMatchSearchExpression(se);
		}

		private static T SetIncludeListSearchExpression(string expression, T snapshotState)
		{
			var se = GetSearchExpression(expression);
			return snapshotState.WithIncludeSearchExpression(se);
		}

		private static T SetUnmatchedOriginalColumnsSearchExpression(string expression, T snapshotState)
		{
			var se = GetSearchExpression(expression);
			return snapshotState.WithUnmatchedOriginalColumnsSearchExpression(se);
		}

		private static T SetUnmatchedAddedColumnsSearchExpression(string expression, T snapshotState)
		{
			var se = GetSearchExpression(expression);
			return snapshotState.WithUnmatchedAddedColumnsSearchExpression(se);
		}

		/// <summary>
		/// Builds a preview view for the current snapshot under the client's key; the result
		/// carries the key only if the build finished, and is an empty bundle when it was
		/// cancelled.
		/// </summary>
		private JsonBundle GetPreview(string key, DataManager dataManagerSnapshot, T snapshotState)
		{
			var result = new JsonBundle();
			lock (this.lockObject)
			{
				// Registering the current progress lets a concurrent ModifyCore cancel this build
				// when the state changes.
				this.cellMapProgresses.Add(ProgressService.CurrentProgress);
			}
			try
			{
				TableCellMapStyling styling;
				CxxViewResult unmatchedOriginalAndMatchedAddedData = this.CreatePreviewDataView(snapshotState, dataManagerSnapshot, out styling);

				lock (lockObject)
				{
					// If Dispose ran during the build, the new view is disposed at once, because
					// nothing would release it later.
					if (this.disposed)
					{
						unmatchedOriginalAndMatchedAddedData.Dispose();
					}
					else
					{
						// Dictionary.Add throws on a key that is already stored, so each
						// GetPreview call needs a fresh key.
						this.previews.Add(key, new Pair<CxxViewResult, TableCellMapStyling>(unmatchedOriginalAndMatchedAddedData, styling));
					}
				}
				result["key"] = key;
			}
			catch (CanceledException)
			{
			}
			finally
			{
				lock (this.lockObject)
				{
					// Runs on success, cancellation or error, so finished builds are never
					// cancelled later.
					this.cellMapProgresses.Remove(ProgressService.CurrentProgress);
				}
			}
			return result;
		}

		/// <summary>
		/// Takes the stored preview out of the dictionary and disposes it after use; the grid is
		/// only refreshed when the client says the preview is still current, and an unknown key
		/// does nothing.
		/// </summary>
		private void UpdatePreview(string key, bool isUpToDate, T snapshotState)
		{
			lock (this.lockObject)
			{
				Pair<CxxViewResult, TableCellMapStyling> viewStylingPair;
				if (this.previews.TryGetValue(key, out viewStylingPair))
				{
					this.previews.Remove(key);
					using (CxxViewResult viewResult = viewStylingPair.First)
					{
						if (isUpToDate)
						{
							this.UpdatePreviewTableData(this.PreviewTable, viewResult, viewStylingPair.Second, snapshotState);
						}
					}
				}
			}
		}

		/// <summary>
		/// Preview table add/replace rows(background) and columns(color scheme) with default data and styling scheme. Specific logic will be overridden in subclasses.
		/// </summary>
		protected virtual void UpdatePreviewTableData(ReaderPreviewGridView previewTable, CxxViewResult viewResult,
			TableCellMapStyling styling, T snapshotState)
		{
			previewTable.UpdateData(CxxViewResultTableCellMap.CreateValues(viewResult, styling, false), null);
		}

		/// <summary>
		/// Each item carries its index in the full match list, its original column, and for matched
		/// entries the added column, whether the match is invalid and why.
		/// </summary>
		private JsonBundle GetMatchItems(int low, int high, int gen, ModelState snapshotState)
		{
			// Build a dictionary with added columns and the corresponding index in the 'right' list. This is used
			// to highlight the additional column connected to the match.
			var addedColumnSignatureToAdditionalIndex = new Dictionary<DataColumnSignature, int>();
			// Dictionary.Add throws if two additional columns share an ActualSignature, so those
			// signatures must be unique.
			for (int i = 0; i < snapshotState.ConfigurationResult.AdditionalColumnConfigurations.Count; i++)
				addedColumnSignatureToAdditionalIndex.Add(snapshotState.ConfigurationResult.AdditionalColumnConfigurations[i].Column.ActualSignature, i);

			Func<MatchConfiguration, int, JsonBundle> listItemCreator = (conf, index) =>
			{
				JsonBundle columnBundle = new JsonBundle();
				columnBundle["isMatched"] = conf.IsMatched;
				columnBundle["index"] = index;
				columnBundle["originalColumn"] = CreateJson(conf.OriginalColumn, this.originalCachedSampleValues);
				if (conf.IsMatched)
				{
					bool invalidOriginal = !conf.OriginalColumn.IsValid;
					bool invalidAdded = !conf.AddedColumn.IsValid;
					bool matchInvalid = (invalidOriginal || invalidAdded);

					columnBundle["invalid"] = matchInvalid;
					if (matchInvalid)
					{
						string invalidMatchReason;
						if (invalidOriginal && invalidAdded)
							invalidMatchReason = WebControlResources.AddRowsMatchInvalidMatch_OriginalAndAddedMissing;
						else if (invalidOriginal)
							invalidMatchReason = WebControlResources.AddRowsMatchInvalidMatch_OriginalMissing;
						else
							invalidMatchReason = WebControlResources.AddRowsMatchInvalidMatch_AddedMissing;
						columnBundle["invalidReason"] = invalidMatchReason;
					}
					var addedBundle = CreateJson(conf.AddedColumn, this.addedCachedSampleValues);
					if (conf.AddedColumn.ActualSignature != null)
					{
						int addedIndex;
						// The index is only set when the matched added column also appears among
						// the additional columns.
						if (addedColumnSignatureToAdditionalIndex.TryGetValue(conf.AddedColumn.ActualSignature, out addedIndex))
							addedBundle["additionalColumnsIndex"] = addedIndex;
					}

					columnBundle["addedColumn"] = addedBundle;

				}
				return columnBundle;
			};
			// The filter hides unmatched entries in show-only-matched mode and keeps a matched
			// pair if either of its columns passes the search.
			return GetListItems(low, high, gen, snapshotState.ConfigurationResult.MatchConfigurations, snapshotState.MatchSearchExpression,
				(MatchConfiguration conf, SearchExpression searchExpression) => IsFilteredOutMatchConfiguration(conf, searchExpression, snapshotState.ShowOnlyMatchedColumns,
					!this.AllowMatchOnNonSimpleDataTypes), listItemCreator);
		}

		/// <summary>
		/// The editing match's added column is put into the list before paging, so indices match
		/// those used by EditMatch.
		/// </summary>
		private JsonBundle GetAdditionalItems(int low, int high, int gen, SearchExpression searchExpression, ModelState snapshotState, MatchConfiguration editingMatch, bool filterOutNonSimpleDataTypes)
		{
			Func<AdditionalColumnConfiguration, int, JsonBundle> listItemCreator = (conf, index) =>
			{
				var columnBundle = CreateJson(conf.Column, this.addedCachedSampleValues);
				columnBundle["ignored"] = conf.IsIgnored;
				columnBundle["index"] = index;
				return columnBundle;
			};
			var colsIncludingEditingMatch = GetAdditionalColumnsIncludingEditingMatch(snapshotState, editingMatch);
			return GetListItems(low, high, gen, colsIncludingEditingMatch, searchExpression,
				(AdditionalColumnConfiguration conf, SearchExpression se) => IsFilteredOutAdditionalColumnConfiguration(conf, se, filterOutNonSimpleDataTypes), listItemCreator);
		}

		/// <summary>
		/// Lists the original columns still open for matching: valid ones that are unmatched, plus
		/// the one being edited, each passing the unmatched-original filter.
		/// </summary>
		private JsonBundle GetVisibleUnmatchedOriginalColumns(int low, int high, int gen, ModelState snapshotState, MatchConfiguration editingMatch)
		{
			Func<MatchConfiguration, SearchExpression, bool> isFilteredOut =
				(conf, searchExpression) =>
				{
					if (!conf.OriginalColumn.IsValid)
						return true;

					return conf.IsMatched && conf != editingMatch ? true :
						IsFilteredOutColumn(conf.OriginalColumn, searchExpression, !this.AllowMatchOnNonSimpleDataTypes);
				};

			Func<MatchConfiguration, int, JsonBundle> listItemCreator = (conf, index) =>
			{
				var columnBundle = CreateJson(conf.OriginalColumn, this.originalCachedSampleValues);
				columnBundle["index"] = index;
				return columnBundle;
			};
			return GetListItems(low, high, gen, snapshotState.ConfigurationResult.MatchConfigurations,
				snapshotState.UnmatchedOriginalColumnsSearchExpression, isFilteredOut, listItemCreator);
		}

		/// <summary>
		/// When the editing match has a valid added column that is not yet in the list, returns a
		/// copy with it inserted at the front; otherwise returns the snapshot's own list, so
		/// callers must not change the result. Example: additional [A, B] and editing column X give
		/// [X, A, B].
		/// </summary>
		private static List<AdditionalColumnConfiguration> GetAdditionalColumnsIncludingEditingMatch(ModelState snapshotState, MatchConfiguration editingMatch)
		{
			List<AdditionalColumnConfiguration> additionalColumns = snapshotState.ConfigurationResult.AdditionalColumnConfigurations;
			if (editingMatch != null)
			{
				var addedColumn = editingMatch.AddedColumn;
				if (addedColumn.IsValid)
				{
					bool firstColumnIsEditingMatch = false;
					additionalColumns = new List<AdditionalColumnConfiguration>(additionalColumns);
					// While editing a match (either changing match column or the added column), the additional columns for that match must be added to the list.
					// First check if the Added column is already in the additional list.
					Column currentAddedColumn = addedColumn;
					for (int i = 0; i < additionalColumns.Count; i++)
					{
						var col = additionalColumns[i];
						if (currentAddedColumn.ActualSignature.Equals(col.Column.ActualSignature))
						{
							firstColumnIsEditingMatch = true;
							break;
						}
					}
					if (!firstColumnIsEditingMatch)
						additionalColumns.Insert(0, new AdditionalColumnConfiguration(currentAddedColumn, false));
				}
			}
			return additionalColumns;
		}

		/// <summary>
		/// Turns a range of visible positions into positions in the full list and builds items for
		/// that range, skipping the ones that are filtered out.
		/// </summary>
		private static JsonBundle GetListItems<TItemType>(int low, int high, int gen, List<TItemType> items,
			SearchExpression searchExpression, Func<TItemType, SearchExpression, bool> isFilteredOut, Func<TItemType, int, JsonBundle> listItemCreator)
		{
			var result = new JsonBundle();
			result["TopIndex"] = low;
			result["GetValuesGeneration"] = gen;
			var jsonCols = new List<JsonBundle>();

			//First correct the indices to represent indices of all items rather than of those matching the filter.
			for (int i = 0; i < items.Count && i < low; i++)
			{
				if (isFilteredOut(items[i], searchExpression))
				{
					++low;
					++high;
				}
			}
			//Correct the interval to not include non-matches
			for (int i = low; i < items.Count && i <= high; i++)
			{
				var item = items[i];
				if (isFilteredOut(item, searchExpression))
				{
					++high;
				}
				else
				{
					var listItem = listItemCreator(item, i);
					jsonCols.Add(listItem);
				}

			}
			result["Items"] = jsonCols;

			return result;
		}

		/// <summary>
		/// Name and type come from the display signature; sample values are read only for valid
		/// columns, since an invalid one has no data to read.
		/// </summary>
		private static JsonBundle CreateJson(Column column, ConcurrentDictionary<DataColumnSignature, List<string>> cachedSampleValues)
		{
			var node = new JsonBundle();
			node["name"] = column.DisplaySignature.Name;
			node["dataTypeName"] = column.DisplaySignature.DataType.Name;
			node["invalid"] = !column.IsValid;
			if (column.IsValid)
			{
				node["sampleValues"] = GetSampleValues(cachedSampleValues, column.ActualSignature, column.CxxDataColumn);
			}

			return node;
		}

		/// <summary>
		/// Returns up to three distinct formatted values taken from the first
		/// RowCountToComputeSampleValuesOn rows, and caches them per signature.
		/// </summary>
		private static List<string> GetSampleValues(ConcurrentDictionary<DataColumnSignature, List<string>> cachedSampleValues, DataColumnSignature columnSignature, CxxDataColumn column)
		{
			List<string> cached;
			if (cachedSampleValues.TryGetValue(columnSignature, out cached))
			{
				return cached;
			}

			const int maxSampleStringLength = 100;
			DataRowCursorBuilder cursorBuilder = new DataRowCursorBuilder(column.CursorContext);
			ExpressionCursor<string> stringCursor = cursorBuilder.CreateFormatted(column, true);
			cursorBuilder.WhereFirstN((int)DataRecommendationPromptModel.RowCountToComputeSampleValuesOn);
			List<string> sampleValues = new List<string>();
			foreach (CursorRow row in cursorBuilder.Build())
			{
				string value = stringCursor.CurrentValue;
				// Values are cut to 100 characters plus "..." before the duplicate check, so two
				// values that differ only after that point count as one.
				if (!string.IsNullOrEmpty(value) && value.Length > maxSampleStringLength)
				{
					value = value.Substring(0, maxSampleStringLength) + "...";
				}
				if (!sampleValues.Contains(value))
				{
					sampleValues.Add(value);
					// The loop stops once a third distinct value is added, so at most three
					// samples are kept.
					if (sampleValues.Count > 2)
						break;
				}
			}

			// If another call stored a list for this signature first, TryAdd keeps that one and
			// this call still returns its own list.
			cachedSampleValues.TryAdd(columnSignature, sampleValues);

			return sampleValues;
		}

		// This is called from a different thread.
		protected override void Dispose(bool disposing)
		{
			// The flag and all releases are changed under the lock, so
			// TakeTemporaryOwnershipOfViews either adds its counts first or sees disposed; a
			// second call returns at once.
			lock (this.lockObject)
			{
				if (this.disposed)
					return;

				this.disposed = true;

				if (disposing)
				{
					// It is critical that all locations that call DecreaseReferenceCount are not fired after DocumentNode.Dispose() is called, or you can potentially hit a CxxProcess lock.
					// WebView_Disposed is fired after DocumentNode.Dispose() is called so guarantee loading of locks.
					this.originalViewResult.DecreaseReferenceCount();
					this.addedViewResult.DecreaseReferenceCount();
					this.previewTable.DecreaseReferenceCount();

					// Previews built but not yet consumed by UpdatePreview belong to this control
					// and are disposed here.
					foreach (Pair<CxxViewResult, TableCellMapStyling> p in this.previews.Values)
					{
						p.First.Dispose();
					}
					this.previews.Clear();
				}
			}
			// The base dispose runs outside the lock, and also on a repeated call being skipped
			// only for this class's own cleanup.
			base.Dispose(disposing);
		}

		/// <summary>
		/// Rule for hiding a match list item: unmatched entries are hidden when
		/// exludeUnmatchedColumns is set; otherwise an item is hidden only when its original column
		/// fails and, for a matched pair, its added column fails too. Example: original "Id" and
		/// added "Key" with filter Key stay visible.
		/// </summary>
		private static bool IsFilteredOutMatchConfiguration(MatchConfiguration conf, SearchExpression searchExpression, bool exludeUnmatchedColumns, bool filterOutNonSimpleDataTypes)
		{
			if (!conf.IsMatched && exludeUnmatchedColumns)
				return true;

			if (IsFilteredOutColumn(conf.OriginalColumn, searchExpression, filterOutNonSimpleDataTypes))
			{
				if (!conf.IsMatched || IsFilteredOutColumn(conf.AddedColumn, searchExpression, filterOutNonSimpleDataTypes))
					return true;
			}

			return false;
		}

		private static bool IsFilteredOutAdditionalColumnConfiguration(AdditionalColumnConfiguration conf, SearchExpression searchExpression, bool filterOutNonSimpleDataTypes)
		{
			return IsFilteredOutColumn(conf.Column, searchExpression, filterOutNonSimpleDataTypes);
		}

		/// <summary>
		/// The data type check comes first and skips the search; with no expression, any column
		/// with an allowed type is kept.
		/// </summary>
		private static bool IsFilteredOutColumn(Column column, SearchExpression searchExpression,
			bool filterOutNonSimpleDataTypes)
		{
			if (filterOutNonSimpleDataTypes && !column.HasSimpleDataType)
				return true;

			if (searchExpression != null)
			{
				// The expression is evaluated against the display signature, with property values
				// supplied by TryGetProperty.
				if (!searchExpression.Match(column.DisplaySignature, TryGetProperty))
					return true;
			}

			return false;
		}

		/// <summary>
		/// Resolves the property names a column search may use, ignoring case, to fields of the
		/// signature; any other name reports false with a null value.
		/// </summary>
		private static bool TryGetProperty(DataColumnSignature item, string propertyName, out object value)
		{
			if (propertyName.Equals("Name", StringComparison.OrdinalIgnoreCase))
			{
				value = item.Name;
				return true;
			}
			if (propertyName.Equals("DataType", StringComparison.OrdinalIgnoreCase))
			{
				value = item.DataType;
				return true;
			}
			if (propertyName.Equals("ExternalId", StringComparison.OrdinalIgnoreCase))
			{
				value = item.ExternalIdentifier;
				return true;
			}
			if (propertyName.Equals("ExternalName", StringComparison.OrdinalIgnoreCase))
			{
				value = item.ExternalName;
				return true;
			}
			if (propertyName.Equals("ContentType", StringComparison.OrdinalIgnoreCase))
			{
				value = item.ContentType;
				return true;
			}

			value = null;
			return false;
		}

		/// <summary>
		/// Returns null once the control is disposed, and callers must stop in that case; otherwise
		/// it adds one count to each of the three counters and returns an action that removes them
		/// again.
		/// </summary>
		private IDisposable TakeTemporaryOwnershipOfViews()
		{
			lock (this.lockObject)
			{
				// It is critical that all locations that call DecreaseReferenceCount are not fired after DocumentNode.Dispose() is called, or you can potentially hit a CxxProcess lock.
				// WebView_Disposed is fired after DocumentNode.Dispose() is called so guaranteeing loading of locks.
				if (this.disposed)
					return null;
				this.originalViewResult.IncreaseReferenceCount();
				this.addedViewResult.IncreaseReferenceCount();
				this.previewTable.IncreaseReferenceCount();

				return new DisposableAction(() =>
				{
					this.originalViewResult.DecreaseReferenceCount();
					this.addedViewResult.DecreaseReferenceCount();
					this.previewTable.DecreaseReferenceCount();
				});
			}
		}
		#endregion
		#region Abstract members

		/// <summary>
		/// When false, non-simple data types are hidden from the unmatched lists and left out of
		/// the has-unmatched flags.
		/// </summary>
		protected abstract bool AllowMatchOnNonSimpleDataTypes { get; }

		/// <summary>
		/// Receives every ModifyCore method not handled here, with parsed arguments; it must set
		/// updatePreview, and its returned state is stored and rendered like the built-in ones.
		/// </summary>
		protected abstract T HandleModify(string method, JsonBundle args, T snapshotState, out bool updatePreview);

		/// <summary>
		/// Called for okSettings with the current snapshot, before the client is told to close the
		/// prompt.
		/// </summary>
		protected abstract void OkSettings(T snapshotState);

		/// <summary>
		/// Runs last in CreateJsonSettings, so it sees and may overwrite every key the base has
		/// written.
		/// </summary>
		protected abstract void CreateJsonSettingsCore(JsonBundle settings, T snapshotState);

		/// <summary>
		/// numberOfIncluded counts non-ignored additional columns and totalAvailable all of them,
		/// both without filtering.
		/// </summary>
		protected abstract string GetIncludeAdditionalColumnsDescription(int numberOfIncluded, int totalAvailable);

		/// <summary>
		/// Each pair becomes one legend entry (description and CSS color) in the initialization
		/// arguments.
		/// </summary>
		protected abstract List<Pair<string, ColorInfo>> GetLegendItems();
		/// <summary>
		/// Called inside a DataManager snapshot read when the client loads the prompt; a
		/// CanceledException from here leaves no state stored.
		/// </summary>
		protected abstract T CreateInitialState(DataManager snapshotDataManager);
		/// <summary>
		/// Receives either a new copied map and ignore set, or the snapshot's own Map when only the
		/// ignores change, so it must not modify what it is given.
		/// </summary>
		protected abstract T SetNewSettings(IDictionary<DataColumnSignature, DataColumnSignature> map, IEnumerable<DataColumnSignature> ignoredColumns, T snapshotState);

		/// <summary>
		/// Runs in GetPreview while that call's progress is registered, so it can be cancelled by
		/// ModifyCore; the returned view is then owned by the preview dictionary.
		/// </summary>
		protected abstract CxxViewResult CreatePreviewDataView(T snapshotState, DataManager dataManager, out TableCellMapStyling styling);

		#endregion
	}
}
