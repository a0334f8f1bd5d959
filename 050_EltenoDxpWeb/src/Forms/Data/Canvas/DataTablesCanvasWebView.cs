/*
 * Connects the browser side of the data tables canvas to its DataTablesCanvas model. Modify
 * commands arrive as a method name plus a JSON string and go to handlers that either change the
 * model directly or hand off to the shared DataCanvasWebViewImpl. Read commands build JSON bundles
 * from a snapshot node: the table list, the structural layout tree of the active table, and
 * producer history info. Model triggers and save-setting events schedule updates; each update
 * refills the child preview grid and then runs the client update script. A streaming-data
 * subscription on the active table is kept only while the view is Visible.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Application.WebView.Plots;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Canvas;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.ConversionExpressions;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataOverview;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Data.Producers.Visitors;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Data;
using Elteno.Dxp.Web.Menus;

namespace Elteno.Dxp.Web.Forms.Data.Canvas
{
	/// <summary>
	/// Nested web view whose model is the DataTables canvas of the impl's data manager. It owns
	/// three children: a preview grid, a table settings popout and a properties editor.
	/// </summary>
	internal sealed class DataTablesCanvasWebView : NestingWebView<DataTablesCanvas>
	{
		/// <summary>
		/// Used only to log modify commands that no case handles.
		/// </summary>
		private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof (DataTablesCanvasWebView));

		/// <summary>
		/// Shared with the parent canvas view. It supplies the DataManager and the handlers that
		/// perform producer edits, removals and refreshes.
		/// </summary>
		private readonly DataCanvasWebViewImpl impl;

		/// <summary>
		/// Last streaming-wait state seen by UpdateAwaitingData. An update is scheduled only when
		/// this changes. It is reset to false whenever the view is hidden.
		/// </summary>
		private bool                                      currentlyAwaitingData;
		/// <summary>
		/// Child grid that shows the preview data. Dispose sets it to null, and the preview
		/// commands check for null before using it.
		/// </summary>
		private ReaderPreviewGridView                     editTableModeProducerTableWebView;
		private readonly DataTableSettingsPopoutWebView   dataTableSettingsPopout;
		private readonly EditPropertiesWebView            editProperties;
		/// <summary>
		/// Handle for the active table's streaming subscription. UpdateSubscription replaces it,
		/// and Dispose releases it.
		/// </summary>
		private VisibilityAwareStreamingSubscriptionHandle subscription;
		/// <summary>
		/// Backing field for Visible. It gates both the subscription and the awaiting-data checks.
		/// </summary>
		private bool                                      visible;

		/// <summary>
		/// Registration order matters. The triggers are wired first, then the children are added,
		/// and only then is UpdatePreview called, because UpdatePreview writes into the child grid
		/// created here.
		/// </summary>
		public DataTablesCanvasWebView(DataCanvasWebViewImpl impl) : base(impl.DataManager.Canvas.DataTables)
		{
			this.impl = impl;


			// Follows whichever table is active. It fires when ActiveTable changes and also on any
			// trigger that ActiveTableReferenceTrigger_ builds for the current table.
			var activeTableTrigger   = Trigger.CreateMutablePropertyTrigger<DataTable>(Model, DataTablesCanvas.PropertyNames.ActiveTable, ActiveTableReferenceTrigger_);
			var dataCanvasViewTrigger = Trigger.CreatePropertyTrigger(Model, DataCanvasView.PropertyNames.Settings);
			// Any change to the active table, the table collection or the canvas settings only
			// schedules an update. The rebuild itself happens in OnUpdateRequired.
			AddEventHandler(() =>
			{
				ScheduleUpdate();
			}, activeTableTrigger, base.Model.TablesTrigger, dataCanvasViewTrigger);
			// The subscription is rebuilt only when a different table becomes active. Changes
			// inside the same table do not rebuild it.
			AddEventHandler(UpdateSubscription, Trigger.CreatePropertyTrigger(Model, DataTablesCanvas.PropertyNames.ActiveTable));

			// The active table's streaming trigger re-checks the awaiting-data state so the client
			// flag can flip.
			AddEventHandler(UpdateAwaitingData, Trigger.CreateMutablePropertyTrigger<DataTable>(Model, DataTablesCanvas.PropertyNames.ActiveTable, dt => dt.GetStreamingDataTrigger()));

			// The grid starts empty. UpdatePreview fills it immediately below.
			editTableModeProducerTableWebView = AddChild(ReaderPreviewGridView.CreateInitiallyEmpty((IServiceProvider) Model, 100, false, false));
			dataTableSettingsPopout = AddChild(new DataTableSettingsPopoutWebView(impl.DataManager));
			editProperties = AddChild(new EditPropertiesWebView(Model));

			UpdatePreview();

			// Save-setting changes reschedule an update. The handler is removed again in Dispose.
			this.GetService<AnalysisApplication>().DocumentManager.SaveSettingsChanged += SaveSettingsChanged;
		}

		/// <summary>
		/// Set by the owner of the view. Every assignment rebuilds or drops the streaming
		/// subscription, even if the value has not changed.
		/// </summary>
		public bool Visible
		{
			get
			{
				return this.visible;
			}
			set
			{
				this.visible = value;
				this.UpdateSubscription();
			}
		}

		/// <summary>
		/// Detaches the save-settings handler first, so the document manager no longer calls into
		/// this view. It then releases the subscription.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.GetService<AnalysisApplication>().DocumentManager.SaveSettingsChanged -= SaveSettingsChanged;

				this.editTableModeProducerTableWebView = null;
				this.subscription?.Dispose();
				this.subscription = null;
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Reads the "itemId" GUID from the arguments. Returns false if the key is missing or no
		/// table in the given data manager has that id. It is static so read handlers can pass the
		/// snapshot's data manager.
		/// </summary>
		private static bool TryGetTable(JsonBundle args, DataManager dataManager, out DataTable table)
		{
			Guid itemId;
			if (!args.TryGetGuid("itemId", out itemId))
			{
				table = null;
				return false;
			}

			return dataManager.Tables.TryGetValue(itemId, out table);
		}

		private bool TryGetTable(JsonBundle args, out DataTable table)
		{
			return TryGetTable(args, impl.DataManager, out table);
		}

		/// <summary>
		/// Both outputs are set to null first. It needs the producer id under "id" and the table id
		/// under "itemId". The producer is matched on DocumentNodeId. On failure the table may
		/// still be set while the producer is null.
		/// </summary>
		private static bool TryGetProducer(JsonBundle args, DataManager dataManager, out DataTable table, out DataColumnProducer producer)
		{
			Guid producerId;
			table = null;
			producer = null;
			if (!args.TryGetGuid("id", out producerId))
			{
				return false;
			}

			if (!TryGetTable(args, dataManager, out table))
			{
				return false;
			}

			producer = table.Producers.FirstOrDefault(p => p.DocumentNodeId == producerId);

			return producer != null;
		}

		private bool TryGetProducer(JsonBundle args, out DataTable table, out DataColumnProducer producer)
		{
			return TryGetProducer(args, impl.DataManager, out table, out producer);
		}

		/// <summary>
		/// The JSON is parsed once, before key handling. HandleKeyDown still receives the raw
		/// string and can consume the command before the switch runs. Unmatched methods are logged
		/// and passed to the base class.
		/// </summary>
		protected override void InvokeModifyImpl(string method, string args)
		{
			var jsonArguments = JsonBundle.Deserialize(args);

			if (HandleKeyDown(method, args))
			{
				return;
			}

			switch (method)
			{
				case Commands.SetSelectedNode:
					SetSelectedDataTableNode(Model, jsonArguments, impl.DataManager);
					break;
				case Commands.SetSelectedGroup:
					SetSelectedDataTableGroup(Model, jsonArguments);
					break;
				case Commands.SetDataCachingBehavior:
					SetDataCachingBehavior(jsonArguments);
					break;
				case Commands.RefreshProducer:
					RefreshProducer(jsonArguments);
					break;
				case Commands.ToggleReloadForEachUser:
					ToggleReloadForEachUser(jsonArguments);
					break;
				case Commands.SetUpperPaneHeightPercentage:
					// A missing value resets the pane height percentage to 0.
					Model.UpperPaneHeightPercentage = jsonArguments.GetDouble("upperPaneHeightPercentage", 0d);
					break;
				case Commands.SetTabMode:
					// A missing or unparsable mode falls back to the Data tab.
					Model.CurrentTab = jsonArguments.GetEnumValue<TabMode>("tabMode", TabMode.Data);
					break;
				case Commands.GetPreviewTable:
					if (editTableModeProducerTableWebView != null)
					{
						// Resizes the grid from the request, then pushes its initialization script
						// and content to the client.
						Update(GetPreviewTableInitScript(editTableModeProducerTableWebView, jsonArguments));
					}
					break;
				case Commands.ResizePreviewTable:
					if (editTableModeProducerTableWebView != null)
					{
						// Missing width or height becomes 0.
						editTableModeProducerTableWebView.Size = new Size(jsonArguments.GetInt("width", 0), jsonArguments.GetInt("height", 0));
					}
					break;
				case Commands.EditProducer:
					EditProducer(jsonArguments);
					break;
				case Commands.RemoveProducer:
					RemoveProducer(jsonArguments);
					break;
				case Commands.RemoveAllTransformations:
					RemoveAllTransformations(jsonArguments);
					break;
				case Commands.InsertTransformations:
					InsertTransformations(jsonArguments);
					break;
				case Commands.RenameItem:
					HandleRename(jsonArguments);
					break;
				case Commands.DeleteItem:
					HandleDelete(jsonArguments);
					break;
				case Commands.InsertCalculatedColumn:
					InsertCalculatedColumn(jsonArguments);
					break;
				case Commands.InsertHierarchy:
					InsertHierarchy(jsonArguments);
					break;
				case Commands.ShowDataTableSettings:
					HandleShowDataTableSettings(jsonArguments);
					break;
				case Commands.Navigate:
					// Navigation is handed to the canvas view together with the enclosing
					// DataCanvas found through the model's context.
					DataCanvasWebView.Navigate(Model.Context.GetAncestor<DataCanvas>(), jsonArguments, impl.DataManager);
					break;
				case Commands.SetActiveItem:
					HandleSetActiveItem(jsonArguments);
					break;
				default:
					Logger.DebugFormat("InvokeModify (unhandled). args = {0}", args);
					base.InvokeModifyImpl(method, args);
					break;
			}
		}

		/// <summary>
		/// Does nothing unless both the table and the producer resolve.
		/// </summary>
		private void RefreshProducer(JsonBundle objArgs)
		{
			if (this.TryGetProducer(objArgs, out var dt, out var producer))
			{
				impl.HandleRefreshProducer(dt, producer);
			}
		}

		/// <summary>
		/// Flips ReloadDataForEachUser on the producer whose DocumentNodeId matches "id". A missing
		/// table, id or producer returns silently without any change.
		/// </summary>
		private void ToggleReloadForEachUser(JsonBundle args)
		{
			Guid producerNodeId;

			if (!this.TryGetTable(args, out var dataTable))
			{
				return;
			}

			if (!args.TryGetGuid("id", out producerNodeId))
			{
				return;
			}

			var producer = dataTable.Producers.FirstOrDefault(p => p.DocumentNodeId == producerNodeId);

			if (producer == null)
				return;

			producer.ReloadDataForEachUser = !producer.ReloadDataForEachUser;
		}

		/// <summary>
		/// Runs only when the producer resolves and "type" parses by name into a
		/// StructuralOverviewEditType. "previousGroupId" is optional: its TryGetGuid result is
		/// ignored, and whatever value it leaves is passed on.
		/// </summary>
		private void EditProducer(JsonBundle objArgs)
		{
			if (this.TryGetProducer(objArgs, out var targetTable, out var producer) &&
				objArgs.TryGet("type", out string editType) &&
				Enum.TryParse(editType, out StructuralOverviewEditType editTypeEnum))
			{
				objArgs.TryGetGuid("previousGroupId", out var targetGroupForEdit);
				impl.HandleEditProducer(targetTable, producer, editTypeEnum, targetGroupForEdit);
			}
		}

		/// <summary>
		/// As with editing, the previous group id is optional and is forwarded without checking
		/// whether it was found.
		/// </summary>
		private void RemoveProducer(JsonBundle objArgs)
		{
			if (this.TryGetProducer(objArgs, out var dataTable, out var producer))
			{
				objArgs.TryGetGuid("previousGroupId", out var groupIdForProducer);
				impl.HandleRemoveProducer(dataTable, producer, groupIdForProducer);
			}
		}

		private void RemoveAllTransformations(JsonBundle objArgs)
		{
			if (this.TryGetProducer(objArgs, out var dataTable, out var producer))
			{
				impl.HandleRemoveAllTransformations(dataTable, producer);
			}
		}

		private void InsertTransformations(JsonBundle objArgs)
		{
			if (this.TryGetProducer(objArgs, out var dataTable, out var producer))
			{
				impl.HandleInsertTransformationsProducer(dataTable, producer);
			}
		}

		/// <summary>
		/// The table's own user-action flow adds the column. This view only resolves which table it
		/// applies to.
		/// </summary>
		private void InsertCalculatedColumn(JsonBundle objArgs)
		{
			if (this.TryGetTable(objArgs, out var dataTable))
			{
				impl.DataUserActions.AddCalculatedColumn(dataTable);
			}
		}

		private void InsertHierarchy(JsonBundle objArgs)
		{
			if (this.TryGetTable(objArgs, out var dataTable))
			{
				// The second argument is passed as null.
				impl.DataUserActions.AddHierarchy(dataTable, null);
			}
		}

		/// <summary>
		/// Runs as a read. It resolves the data manager from the snapshot node's context rather
		/// than from impl. An unknown table reports false.
		/// </summary>
		private static bool HandleEvaluatePrimaryKey(JsonBundle args, DataTablesCanvas snapshotNode)
		{
			var dataManager = snapshotNode.Context.GetService<DataManager>();
			if (!TryGetTable(args, dataManager, out var dataTable))
				return false;

			return dataTable.HasValidPrimaryKey;
		}

		/// <summary>
		/// Setting ActiveTable fires the triggers registered in the constructor, which schedule the
		/// refresh.
		/// </summary>
		private void HandleSetActiveItem(JsonBundle objArgs)
		{
			if (this.TryGetTable(objArgs, out var table))
			{
				Model.ActiveTable = table;
			}
		}

		/// <summary>
		/// Reads are served from the snapshot node passed in. Arguments are parsed only by the
		/// cases that need them. Unknown methods return null.
		/// </summary>
		protected override IReadResult InvokeReadImpl(string method, string args, DataTablesCanvas snapshotNode, ReadContext context)
		{
			switch (method)
			{
				case Commands.GetSettings:
					return GetSettingsBundle(snapshotNode).AsReadResult();
				case Commands.GetProducerInformationAndSettings:
					var jsonArguments = JsonBundle.Deserialize(args);
					return GetProducerInformationAndSettings(snapshotNode, jsonArguments).AsReadResult();
				case Commands.EvaluatePrimaryKey:
					return HandleEvaluatePrimaryKey(JsonBundle.Deserialize(args), snapshotNode).AsReadResult();
				default:
					return null;
			}
		}

		/// <summary>
		/// Refreshes the preview grid first and then tells the client to update. The isStreaming
		/// flag does not change this path.
		/// </summary>
		protected override void OnUpdateRequired(bool isStreaming)
		{
			UpdatePreview();
			Update("Elteno.Data.Canvas.MainView.update();");
		}

		/// <summary>
		/// Combines every table change that should redraw the canvas: row count, the set of
		/// columns, column Properties or Visible changes anywhere in the column subtree, table data
		/// properties, the primary key, producer settings and structure changes.
		/// </summary>
		private static Trigger ActiveTableReferenceTrigger_(DataTable table)
		{
			var resultTrigger = Trigger.CreatePropertyTrigger(table,
				DataTable.PropertyNames.RowCount);
			var columnsTrigger = Trigger.CreatePropertyTrigger(table.Columns,
				DataColumnCollection.PropertyNames.Items);
			var primaryKeyTrigger = Trigger.CreatePropertyTrigger(table, DataTable.PropertyNames.PrimaryKey);
			var columnChangeTrigger = Trigger.CreateSubTreeTrigger(table.Columns, typeof(DataColumn),
				DataColumn.PropertyNames.Properties, DataColumn.PropertyNames.Visible);
			var tablePropertyTrigger =
				Trigger.CreatePropertyTrigger(table.DataPropertyContainer, DataPropertyContainer.PropertyNames.Properties);

			return Trigger.CreateCompositeTrigger(
				resultTrigger,
				table.ProducerSettingsTrigger,
				table.StructureChangedTrigger,
				columnsTrigger,
				columnChangeTrigger,
				tablePropertyTrigger,
				primaryKeyTrigger);
		}

		/// <summary>
		/// For each info item it re-reads the existing "infoItems" list (or starts an empty one),
		/// appends the item and writes the list back. Items already in the result are kept, in
		/// order. For example, two history entries produce a list of two bundles.
		/// </summary>
		private static void AddDataHistoryInfoItems(DataHistoryBuilder builder, JsonBundle result)
		{
			foreach (var infoItem in InfoItem.FromDataHistoryEntry(builder.BuildDataHistoryTree()))
			{
				var infoItems = result.GetBundles("infoItems")?.ToList() ?? new List<JsonBundle>();
				infoItems.Add(infoItem.GenerateBundle());
				result["infoItems"] = infoItems;
			}
		}

		/// <summary>
		/// Builds the layout tree for the active table. It expects ActiveTable to be non-null;
		/// GetSettingsBundle calls it only after TryGetActiveTableBundle succeeds. The root node
		/// holds the producer tree from the structural visitor, the licensed final-table actions
		/// and a "groups" list of per-column transformations.
		/// </summary>
		private static JsonBundle GetEditTableLayout(DataTablesCanvas model)
		{
			var table = model.ActiveTable;

			var isTableEmbedded = table.EmbedAllSourceData();

			var itemId = model.GetSelectedNodeId();
			var groupId = model.GetSelectedGroupId();

			//Create a source view that removes all presentational objects from the table
			//so that the structural overview doesn't include irrelevant objects
			var sourceView = table.GenerateSourceView();

			// "selected" is computed here but overwritten once the visitor has run.
			var jsonEditableTable = new JsonBundle
			{
				{ "id", table.Id },
				{ "type", "table" },
				{ "itemType", DataCanvasItemType.DataTable.ToString() },
				{ "selected", itemId == table.Id },
				{ "displayName", table.Name },
				{ "iconPath", "Images/Data/EditTable/DataTable.svg" },
				{ "topEmbed", isTableEmbedded },
				{ "canSetLinked", table.CanUseLinkedData }
			};

			var licenseManager = table.Context.GetService<LicenseManager>();
			var structureVisitor = new DataTableStructuralOverviewGenerator(itemId, groupId, false, isTableEmbedded, licenseManager);
			var monad = table.Producer.Accept(structureVisitor);

			// The root table node is selected exactly when the visitor found no selected node
			// inside the producer tree.
			jsonEditableTable["selected"] = !structureVisitor.AnyNodeSelected;

			//We need to wrap the "monad" in a list
			jsonEditableTable["children"] = new List<JsonBundle> { monad };

			var menuItemRegistry = table.RequireService<MenuItemRegistry>();

			var calculatedColumnAllowed = menuItemRegistry.IsItemLicensed(MenuItemIdentifiers.InsertCalculatedColumn);
			var hierarchyAllowed = menuItemRegistry.IsItemLicensed(MenuItemIdentifiers.InsertHierarchy);

			var actions = new List<JsonBundle>();
			jsonEditableTable["finalTableActions"] = actions;

			// Adding a calculated column needs both the license and the table's capability. The
			// hierarchy action below only needs the license.
			if (calculatedColumnAllowed && table.Capabilites.SupportsCalculatedColumns)
			{
				actions.Add(new JsonBundle
				{
					{ "text", WebControlResources.DataCanvas_AddCalculatedColumn },
					{ "command", Commands.InsertCalculatedColumn },
					{ "icon", "Images/Data/EditTable/InsertCalculatedColumn16x16.svg" }
				});
			}

			if (hierarchyAllowed)
			{
				actions.Add(new JsonBundle
				{
					{ "text", WebControlResources.DataCanvas_AddHierarchy },
					{ "command", Commands.InsertHierarchy },
					{ "icon", "Images/Data/EditTable/InsertHierarchy16x16.svg" }
				});
			}

			var jsonTransformations = new List<JsonBundle>();

			// One badge per conversion expression on a modified source column, one per added
			// column and one per hidden column. For example, a column with two conversions, one
			// added column and one hidden column gives 4.
			int bagdeCount = 0;

			//Transformations that were applied to source columns
			foreach (var column in sourceView.Internals.ModifiedDataColumns)
			{
				var jsonColumn = new JsonBundle();

				jsonColumn["id"] = column.Id;
				jsonColumn["type"] = "column";
				jsonColumn["selected"] = (model.GetSelectedGroupId() == column.Id);

				// Each conversion expression becomes its own step on the column entry. Expression
				// types other than the two handled here throw.
				foreach (var cx in column.ConversionExpressions)
				{
					string displayString;
					switch (cx.ExpressionType)
					{
						case ConversionExpressionType.ChangeDataType:
							displayString = WebControlResources.DataOverview_DataTableDetails_ChangeDataType;
							break;
						case ConversionExpressionType.ReplaceNullValues:
							displayString = WebControlResources.DataOverview_DataTableDetails_ReplaceNullValues;
							break;
						default:
							throw new EnumNotImplementedException<ConversionExpressionType>(cx.ExpressionType);
					}

					// AddNewStep advances this id by reference, but modified columns do not use
					// it.
					int newStepIdIgnored = 0;
					DataTableStructuralOverviewGenerator.AddNewStep(jsonColumn, Localization.Format(displayString, column.Name), ref newStepIdIgnored);
					bagdeCount++;
				}

				jsonTransformations.Add(jsonColumn);
			}

			//Columns that were added in the data function
			foreach (var column in sourceView.AdditionalDataColumns)
			{
				var jsonColumn = new JsonBundle();

				jsonColumn["id"] = column.Id;
				jsonColumn["type"] = "column";
				jsonColumn["selected"] = model.GetSelectedGroupId() == column.Id;
				// Only added columns are marked removable; modified and hidden entries never carry
				// this flag.
				jsonColumn["isRemovable"] = true;

				string displayString;
				bool isHierarchy = false;
				switch (column.Properties.ColumnType)
				{
					case DataColumnType.None:
						// None and Frozen are never expected among the added columns; they
						// throw here instead of producing a list entry.
						throw ExceptionHelper.InvalidOperation("None is an unexpected columntype");
					case DataColumnType.Imported:
						displayString = WebControlResources.DataOverview_DataTableDetails_AddedColumn;
						break;
					case DataColumnType.Calculated:
						displayString = WebControlResources.DataOverview_DataTableDetails_AddedCalculatedColumn;
						// Editability of calculated and binned columns follows the
						// calculated-column license.
						jsonColumn["isEditableCalculatedColumn"] = calculatedColumnAllowed;
						break;
					case DataColumnType.Binned:
						displayString = WebControlResources.DataOverview_DataTableDetails_AddedBinnedColumn;
						jsonColumn["isEditableCalculatedColumn"] = calculatedColumnAllowed;
						jsonColumn["isBinned"] = true;
						break;
					case DataColumnType.Frozen:
						throw ExceptionHelper.InvalidOperation("There are no derived frozen columns");
					case DataColumnType.Result:
						displayString = WebControlResources.DataOverview_DataTableDetails_AddedColumn;

						// A result column made by an external producer gets a navigation target
						// pointing at the output of its data function.
						if (column.Source.Producer is ExternalColumnProducer external)
						{
							DataCanvasNavigation.SetDataFunctionOutputTarget(jsonColumn, external);
						}

						break;
					case DataColumnType.Tags:
						displayString = WebControlResources.DataOverview_DataTableDetails_AddedTagsColumn;
						break;
					case DataColumnType.Mask:
						displayString = WebControlResources.DataOverview_DataTableDetails_AddedMaskedColumn;
						break;
					case DataColumnType.Hierarchy:
						displayString = WebControlResources.DataOverview_DataTableDetails_AddedHierarchy;
						jsonColumn["isEditableHierarchy"] = hierarchyAllowed;
						isHierarchy = true;
						break;
					default:
						throw new EnumNotImplementedException<DataColumnType>(column.Properties.ColumnType);
				}

				// The step id restarts at 0 for each added column.
				int newStepId = 0;
				var step = DataTableStructuralOverviewGenerator.AddNewStep(jsonColumn, Localization.Format(displayString, column.Name), ref newStepId);

				// An invalid added column marks its own step with an error and flags the whole
				// table. When no column is invalid, the "hasErrors" key is simply absent.
				if (!column.IsValid)
				{
					string errorMessage = isHierarchy ? WebControlResources.DataOverview_DataTableDetails_AddedHierarchyInvalid : WebControlResources.DataOverview_DataTableDetails_AddedColumnInvalid;
					DataTableStructuralOverviewGenerator.SetStepError(step, errorMessage);
					jsonEditableTable["hasErrors"] = true;
				}

				bagdeCount++;

				jsonTransformations.Add(jsonColumn);
			}

			//Columns that were hid in the data function
			foreach (var column in sourceView.Internals.HiddenColumns)
			{
				var jsonColumn = new JsonBundle();

				jsonColumn["id"] = column.Id;
				jsonColumn["type"] = "column";
				jsonColumn["selected"] = (model.GetSelectedGroupId() == column.Id);
				jsonColumn["isHidden"] = true;

				string displayString;
				switch (column.Properties.ColumnType)
				{
					case DataColumnType.Hierarchy:
						displayString = WebControlResources.DataOverview_DataTableDetails_HideHierarchy;
						break;
					default:
						displayString = WebControlResources.DataOverview_DataTableDetails_HideColumn;
						break;
				}

				int newStepIdIgnored = 0;
				DataTableStructuralOverviewGenerator.AddNewStep(jsonColumn, Localization.Format(displayString, column.Name), ref newStepIdIgnored);
				bagdeCount++;

				jsonTransformations.Add(jsonColumn);
			}

			jsonEditableTable["badgeCount"] = bagdeCount;
			jsonEditableTable["groups"] = jsonTransformations;

			return jsonEditableTable;
		}

		/// <summary>
		/// Sizes the grid before asking it for scripts and content. Width and height default to 0.
		/// The content is JSON-serialized so it reaches the script as a quoted string, while the
		/// grid id is placed inside single quotes.
		/// </summary>
		private static string GetPreviewTableInitScript(ReaderPreviewGridView previewTable, JsonBundle args)
		{
			previewTable.Size = new Size(args.GetInt("width", 0), args.GetInt("height", 0));
			string contentScripts = previewTable.GetInitializationScripts();
			string content = previewTable.GetContent();

			return Localization.FormatInvariant(
				"Elteno.Data.Canvas.MainView.initPreview('{0}', {1}); {2}",
				previewTable.Id,
				JsonSerializer.Serialize(content),
				contentScripts);
		}

		/// <summary>
		/// A selected column takes precedence over a selected producer. For a source column with no
		/// conversion expressions it returns an empty bundle with no "message". When no table or
		/// selection resolves, it returns only "message" set to an empty string.
		/// </summary>
		private static JsonBundle GetProducerInformationAndSettings(DataTablesCanvas model, JsonBundle args)
		{
			var dataManager = model.Context.GetService<DataManager>();
			var result = new JsonBundle();
			if (TryGetTable(args, dataManager, out var dataTable))
			{
				if (model.TryGetSelectedColumn(dataTable, out var column))
				{
					var implementationColumn = column.Source;

					DataHistoryBuilder builder;

					// For a source column the history starts at its first conversion expression.
					// For a derived column it starts at the column's own history, and every
					// conversion expression is appended after it.
					if (implementationColumn.IsSourceColumn)
					{
						if (implementationColumn.ConversionExpressions.Count == 0)
						{
							return result;
						}

						builder = implementationColumn.ConversionExpressions[0].GenerateDataHistory();

						for (int i = 1; i < implementationColumn.ConversionExpressions.Count; i++)
						{
							builder.AddNextEntry(implementationColumn.ConversionExpressions[i].GenerateDataHistory());
						}
					}
					else
					{
						builder = implementationColumn.GenerateDataHistory(false);
						foreach (var ce in implementationColumn.ConversionExpressions)
						{
							builder.AddNextEntry(ce.GenerateDataHistory());
						}
					}

					AddDataHistoryInfoItems(builder, result);
					return result;
				}

				if (model.TryGetSelectedProducer(dataTable, out var producer))
				{
					AddDataHistoryInfoItems(producer.GenerateDataHistory(false), result);
					return result;
				}
			}

			result["message"] = string.Empty;

			return result;
		}

		/// <summary>
		/// Primary-key details appear only when configured key columns exist. They report validity
		/// if it has already been evaluated; otherwise they set "evaluatePrimaryKey", and the
		/// EvaluatePrimaryKey read later returns HasValidPrimaryKey.
		/// </summary>
		private static JsonBundle GetTableBundle(DataTable table)
		{
			// The configured key columns are counted once, and the count is reused for both the
			// bundle and the check below.
			var primaryKeyColumnsCount = table.ConfiguredPrimaryKeyColumns.Count();

			var bundle = new JsonBundle
			{
				{ "itemId", table.Id },
				{ "name", table.Name },
				{ "type", DataCanvasItemType.DataTable.ToString() },
				{ "isExternal", table.IsExternal },
				{ "numPrimaryKeyColumns", primaryKeyColumnsCount },
				{ "canReloadLinkedData", table.CanReloadLinkedData() },
				{ "canReloadAllData", table.CanReloadAllData() }
			};

			if (primaryKeyColumnsCount > 0)
			{
				if (table.IsPrimaryKeyValidityEvaluated)
					bundle["hasValidPrimaryKey"] = table.HasValidPrimaryKey;
				else
					bundle["evaluatePrimaryKey"] = true;
			}

			return bundle;
		}

		/// <summary>
		/// When there is no active table it returns false with an empty bundle rather than null.
		/// </summary>
		private static bool TryGetActiveTableBundle(DataTablesCanvas model, out JsonBundle selectedItem)
		{
			if (model.ActiveTable != null)
			{
				selectedItem = GetTableBundle(model.ActiveTable);
				return true;
			}
			else
			{
				selectedItem = new JsonBundle();
				return false;
			}
		}

		/// <summary>
		/// The info bundle lists every table in the data manager. "selectedTable" and "layoutNode"
		/// are added only when a table is active. "infoSettings" carries the tab state, whether a
		/// preview is possible (with the reason, row count and column count) and the properties
		/// editor's view id.
		/// </summary>
		private JsonBundle GetSettingsBundle(DataTablesCanvas model)
		{
			var dataManager = model.Context.GetAncestor<DataManager>();

			var info = new JsonBundle();

			info["upperPaneHeightPercentage"] = model.UpperPaneHeightPercentage;
			// Reports false when there is no active table.
			info["isAwaitingStreamingData"] = model.ActiveTable?.IsAwaitingStreamingData() ?? false;

			var dataTables = dataManager.Tables
										.Select(GetTableBundle)
										.ToArray();
			info["tables"] = dataTables;

			if (TryGetActiveTableBundle(model, out var selectedItem))
			{
				info["selectedTable"] = selectedItem;
				info["layoutNode"] = GetEditTableLayout(model);
			}

			var jsonInfoSettings = new JsonBundle();
			jsonInfoSettings["tabMode"] = model.CurrentTab;
			// The client is always offered these four tabs, in this order.
			jsonInfoSettings["availableTabModes"] = new List<TabMode> { TabMode.Info, TabMode.Data, TabMode.ColumnProperties, TabMode.TableProperties };

			jsonInfoSettings["canShowPreview"] = model.CanShowPreviewForSelected(out var noPreviewReason, out var rowCount, out var columnCount);
			jsonInfoSettings["noPreviewReason"] = noPreviewReason;
			jsonInfoSettings["rowCount"] = rowCount;
			jsonInfoSettings["columnCount"] = columnCount;
			jsonInfoSettings["editPropertiesViewId"] = editProperties.Id;
			// The plot and info area is hidden only when properties-edit mode is on and the
			// selected node is the final data table node.
			jsonInfoSettings["showPlotAndInfoContainer"] = !model.IsInEditPropertiesMode || !model.SelectedNodeIsFinalDataTableNode();

			info["infoSettings"] = jsonInfoSettings;

			return info;
		}

		/// <summary>
		/// The count check runs before the lookup, so with a single table nothing is removed, even
		/// if the id is valid.
		/// </summary>
		private void HandleDelete(JsonBundle objArgs)
		{
			//Don't allow deleting the last remaining table
			if (impl.DataManager.Tables.Count > 1 && this.TryGetTable(objArgs, out var table))
			{
				impl.DataManager.Tables.Remove(table);
			}
		}

		/// <summary>
		/// A missing "newName" reads as null. The table is renamed only if the name actually
		/// differs, and the collection turns the requested name into a unique one.
		/// </summary>
		private void HandleRename(JsonBundle objArgs)
		{
			var newName = objArgs.GetString("newName", null);

			if (this.TryGetTable(objArgs, out var table) && (table.Name != newName))
			{
				table.Name = impl.DataManager.Tables.CreateUniqueName(newName);
			}
		}

		private void HandleShowDataTableSettings(JsonBundle objArgs)
		{
			if (!this.TryGetTable(objArgs, out var table))
			{
				return;
			}

			// A true "dialog" flag opens the settings modally. Otherwise the "anchor" value is
			// serialized back to JSON and parsed as a popout anchor.
			if (objArgs.TryGet("dialog", out bool dialog) && dialog)
			{
				dataTableSettingsPopout.ShowDialog(table);
			}
			else
			{
				var anchorJson = JsonSerializer.Serialize(objArgs["anchor"]);
				var anchor = DataTableSettingsPopout.Anchor.FromJson(anchorJson);

				dataTableSettingsPopout.Show(table, anchor);
			}
		}

		private void SaveSettingsChanged(object sender, EventArgs args)
		{
			ScheduleUpdate();
		}

		/// <summary>
		/// Every check returns silently on failure: table, producer id, behavior string, enum parse
		/// by name, producer lookup, and whether the producer accepts that behavior. Only a
		/// behavior the producer allows is ever assigned.
		/// </summary>
		private void SetDataCachingBehavior(JsonBundle args)
		{
			if (!TryGetTable(args, out var dataTable))
				return;

			Guid producerNodeId;
			if (!args.TryGetGuid("id", out producerNodeId))
				return;

			if (!args.TryGet("dataCachingBehavior", out string dataCachingBehaviorStr))
				return;

			if (!Enum.TryParse(dataCachingBehaviorStr, out DataCachingBehavior dataCachingBehavior))
				return;

			var producer = dataTable.Producers.FirstOrDefault(p => p.DocumentNodeId == producerNodeId);

			if (producer == null)
				return;

			if (!producer.CanSetCachingBehavior(dataCachingBehavior))
				return;

			producer.CachingBehavior = dataCachingBehavior;
		}

		/// <summary>
		/// Requires both "id" and "type" to be present before selecting the group on the table.
		/// </summary>
		private void SetSelectedDataTableGroup(DataTablesCanvas tablesCanvas, JsonBundle args)
		{
			if (!TryGetTable(args, out var dataTable))
				return;

			if (!args.TryGetGuid("id", out Guid groupId)
				|| !args.TryGet("type", out string groupType))
				return;

			tablesCanvas.SetSelectedDataTableGroup(dataTable, groupId);
		}

		/// <summary>
		/// Public and static so it can run with any canvas and data manager. An empty node id is
		/// rejected. A missing "groupId" is allowed only for "table" nodes, which is asserted, and
		/// the group id is then passed on as TryGetGuid left it.
		/// </summary>
		public static void SetSelectedDataTableNode(DataTablesCanvas tablesCanvas, JsonBundle args, DataManager dataManager)
		{
			if (!TryGetTable(args, dataManager, out var dataTable))
				return;

			if (!args.TryGetGuid("id", out Guid nodeId) ||
				!args.TryGet("type", out string nodeType) ||
				nodeId == Guid.Empty)
				return;

			if (!args.TryGetGuid("groupId", out Guid groupId))
				ConsistencyChecker.Assert(nodeType == "table", "Only table allowed to not have a group id.");

			tablesCanvas.SetSelectedDataTableNode(dataTable, nodeId, groupId);
		}

		/// <summary>
		/// Only acts while Visible. An update is scheduled only when the active table's awaiting
		/// state differs from the last stored value.
		/// </summary>
		private void UpdateAwaitingData()
		{
			if (this.Visible)
			{
				var isAwaitingStreamingData = base.Model.ActiveTable?.IsAwaitingStreamingData() ?? false;

				if (this.currentlyAwaitingData != isAwaitingStreamingData)
				{
					this.currentlyAwaitingData = isAwaitingStreamingData;
					ScheduleUpdate();
				}
			}
		}

		/// <summary>
		/// The Info tab, or a selection that cannot be previewed, clears the grid. Otherwise the
		/// grid pulls its data from GetSourceViewPreviewData, and disposables are handed over
		/// through the callback.
		/// </summary>
		private void UpdatePreview()
		{
			if (Model.CurrentTab == TabMode.Info || !Model.CanShowPreviewForSelected(out _, out _, out _))
			{
				editTableModeProducerTableWebView.UpdateWithEmptyData();
			}
			else
			{
				editTableModeProducerTableWebView.UpdateData(Model, (myModel, columnsToDispose) => GetSourceViewPreviewData(myModel, columnsToDispose));
			}
		}

		/// <summary>
		/// There are three paths. A selected producer gives its data or property view; for external
		/// tables only the property tabs are expected. With no producer, the property tabs list the
		/// table's columns. Otherwise the final table is rebuilt column by column, with the changed
		/// columns styled.
		/// </summary>
		private static CxxViewResultTableCellMap GetSourceViewPreviewData(DataTablesCanvas model, DisposableCollection toDispose)
		{
			var session = model.Context.GetService<CxxSession>();
			var globalMethodRegistry = model.Context.GetService<GlobalMethodRegistry>();
			var propertyRegistry = model.Context.GetService<IDataPropertyRegistry>();

			var columnsSearchString = model.ColumnsSearchString;
			var tablePropertySearchString = model.TablePropertySearchString;

			var table = model.ActiveTable;
			// The first colour highlights the cells of a selected changed column; the last colour
			// styles changed headers.
			var rowColors = new List<ColorInfo> { new ColorInfo(215, 237, 250), new ColorInfo(236, 239, 253) };

			Robustness.Validate(table != null, "table must be non-null");

			CxxViewResult cxxViewResult;
			if (model.TryGetSelectedProducer(table, out var producer))
			{
				// For external tables the producer must be a connector producer, and it shows the
				// cached columns with filtered table properties.
				if (table.IsExternal)
				{
					Robustness.Validate(model.CurrentTab == TabMode.ColumnProperties || model.CurrentTab == TabMode.TableProperties, "Expected properties view");
					var connectorProducer = (IConnectorInDbColumnProducer) producer;
					cxxViewResult = CreateEmptyCxxViewResult(
						connectorProducer.Table.CachedColumns,
						GetDataPropertiesForContainer(connectorProducer.Table.Properties, propertyRegistry, tablePropertySearchString),
						columnsSearchString, session, globalMethodRegistry, toDispose);
				}
				else
				{
					switch (model.CurrentTab)
					{
						case TabMode.Data:
							cxxViewResult = producer.GetViewResult();
							break;
						case TabMode.ColumnProperties: // Intentional fall-through
						case TabMode.TableProperties:
							cxxViewResult = CreateEmptyCxxViewResult(
								producer,
								GetDataPropertiesForContainer(producer.ResultProperties, propertyRegistry, tablePropertySearchString),
								columnsSearchString, session, globalMethodRegistry, toDispose);
							break;
						default:
							throw new EnumNotImplementedException<TabMode>(model.CurrentTab);
					}
				}

				// The second switch turns the view result into a cell map. Only the Data tab runs
				// the styling visitor over the producer.
				switch (model.CurrentTab)
				{
					case TabMode.Data:
						var tableCellMapStyling = new TableCellMapStyling();
						var stylingVisitor = new DataCanvasColumnProducerStylingVisitor(tableCellMapStyling, rowColors);
						producer.Accept(stylingVisitor);
						return CxxViewResultTableCellMap.CreateValues(cxxViewResult, tableCellMapStyling, false);
					case TabMode.ColumnProperties:
						return CxxViewResultTableCellMap.CreateColumnProperties(cxxViewResult, propertyRegistry);
					case TabMode.TableProperties:
						return CxxViewResultTableCellMap.CreateResultProperties(cxxViewResult, propertyRegistry);
					default:
						throw new EnumNotImplementedException<TabMode>(model.CurrentTab);
				}
			}
			else if (model.CurrentTab == TabMode.ColumnProperties || model.CurrentTab == TabMode.TableProperties)
			{
				// The column-properties tab starts from empty table properties. Only the
				// table-properties tab fills them, using the search filter.
				var resultProps = new ResultProperties();
				if (model.CurrentTab == TabMode.TableProperties)
				{
					resultProps = GetDataPropertiesForContainer(table.Properties, propertyRegistry, tablePropertySearchString);
				}

				var columns = CreateEmptyCxxViewResult(table.Columns, resultProps, columnsSearchString, session, globalMethodRegistry, toDispose);
				if (model.CurrentTab == TabMode.ColumnProperties)
				{
					return CxxViewResultTableCellMap.CreateColumnProperties(columns, propertyRegistry);
				}
				else
				{
					return CxxViewResultTableCellMap.CreateResultProperties(columns, propertyRegistry);
				}
			}
			else
			{
				// This path covers the Data tab with no producer selected. The builder lives only
				// inside this block; the view result built from it is returned to the caller
				// through toDispose.
				using (var tableBuilder = new CxxTableBuilder(session))
				{
					var sourceView = table.GenerateSourceView();

					// Collects the ids of every column the source view touched: modified, added or
					// hidden.
					var modifiedSourceColumns = new HashSet<Guid>();
					foreach (DataColumn modifiedSourceColumn in sourceView.Internals.ModifiedDataColumns)
					{
						modifiedSourceColumns.Add(modifiedSourceColumn.Id);
					}

					foreach (DataColumn additionalColumns in sourceView.AdditionalDataColumns)
					{
						modifiedSourceColumns.Add(additionalColumns.Id);
					}

					foreach (DataColumn hiddenColumns in sourceView.Internals.HiddenColumns)
					{
						modifiedSourceColumns.Add(hiddenColumns.Id);
					}

					var columnNames = new ImmutableListBuilder<string>(table.Columns.Count);
					var columnProperties = new ImmutableListBuilder<ImmutableDataColumnProperties>(table.Columns.Count);
					var stylingBuilder = new TableCellMapStyling();
					var editTabColumnPropertyId = model.GetSelectedGroupId();
					var columnOrigins = new ImmutableListBuilder<ColumnOrigin>(Array.Empty<ColumnOrigin>());

					var highlightedColumnNames = new HashSet<string>();

					// First pass. If the selected group is a changed hierarchy column, it gathers
					// the column names its levels reference, keeping names that are unqualified or
					// qualified with this table's name.
					foreach (DataColumn dxpColumn in table.Columns)
					{
						if ((editTabColumnPropertyId == dxpColumn.Id) && modifiedSourceColumns.Contains(editTabColumnPropertyId))
						{
							if (dxpColumn.Source is HierarchyColumnImpl)
							{
								var hierarchy = dxpColumn.Source as HierarchyColumnImpl;
								var parsedHierarchy = HierarchyExpressionParsed.Create(hierarchy.Expression);

								foreach (var hierarchyLevel in parsedHierarchy.LevelExpressions)
								{
									foreach (var qname in hierarchyLevel.ColumnNamesQualified)
									{
										if (qname.HasTableName == false || qname.TableName == table.Name)
										{
											highlightedColumnNames.Add(qname.Name);
										}
									}
								}
							}
						}
					}

					var columnCount = 0;
					foreach (DataColumn dxpColumn in table.Columns)
					{
						// Checks for cancellation once every 500 columns.
						if (++columnCount % 500 == 0) ProgressService.CurrentProgress.CheckCancel();

						// Columns without an implementation column are skipped entirely. As a
						// result, columnNames.Count - 1 is always the index of the column just
						// added to the builder.
						if (dxpColumn.ImplementationColumn != null)
						{
							columnNames.Add(dxpColumn.Name);
							columnProperties.Add(new ImmutableDataColumnProperties(dxpColumn.Properties));
							tableBuilder.AddColumn(dxpColumn.ImplementationColumn.Id);
							columnOrigins.Add(dxpColumn.ImplementationColumn.ColumnOrigin);

							// For non-derived columns, a rename styles header range 0..0 with a
							// tooltip, and a data type change styles header range 1..1.
							if (!dxpColumn.IsDerivedColumn)
							{
								if (!string.IsNullOrWhiteSpace(dxpColumn.Source.ColumnProducerColumnName) && dxpColumn.Name != dxpColumn.Source.ColumnProducerColumnName)
								{
									string tooltip = Localization.Format(WebControlResources.DataColumnNameChangedTooltip, dxpColumn.Name,
										dxpColumn.Source.ColumnProducerColumnName);
									stylingBuilder.AddHeaderStyling(columnNames.Count - 1, new Range<int>(0, 0),
										rowColors.Last(), null, tooltip);
								}

								if (dxpColumn.DataType != dxpColumn.OriginalDataType)
								{
									string tooltip = Localization.Format(WebControlResources.DataColumnDataTypeChangedTooltip, dxpColumn.DataType,
										dxpColumn.OriginalDataType);
									stylingBuilder.AddHeaderStyling(columnNames.Count - 1, new Range<int>(1, 1),
										rowColors.Last(), null, tooltip);
								}
							}

							// The selected changed column, and every column its hierarchy
							// references, are highlighted across all rows, and the grid is told to
							// scroll horizontally.
							if ((editTabColumnPropertyId == dxpColumn.Id && modifiedSourceColumns.Contains(editTabColumnPropertyId)) ||
								highlightedColumnNames.Contains(dxpColumn.Name))
							{
								stylingBuilder.AddStyling(columnNames.Count - 1, new Range<int>(0, Int32.MaxValue), rowColors.First(), null, true);
								stylingBuilder.ScrollHorizontally = true;
							}
						}
					}

					var cxxTable = tableBuilder.BuildTable();
					// The view's column ids come from the session's column manager for the table
					// just built.
					var allColumnId = new ImmutableList<CxxColumnId>(session.ColumnManager.Tables.GetAllCurrentColumnIds(cxxTable));

					cxxViewResult = new CxxViewResult(new CxxCreateViewResult(
						table.Name,
						cxxTable,
						columnNames.Build(),
						allColumnId,
						columnProperties.Build(),
						columnOrigins.Build(),
						CxxQueryExecutionInfoCodes.None,
						CxxQueryExecutionErrorCodes.None),
						new ResultProperties(),
						session,
						globalMethodRegistry,
						false, null, null);
					// The view result is registered in toDispose, so it is released together with
					// the grid's data.
					toDispose.Add(cxxViewResult);
					return CxxViewResultTableCellMap.CreateValues(cxxViewResult, stylingBuilder, false);
				}
			}
		}

		/// <summary>
		/// Filters the container's property names by a case-insensitive substring match; an empty
		/// search keeps all of them. A matching name is kept if it is not registered as a Table
		/// property, or if it is registered as user-visible with a data type. For example, the
		/// search "own" keeps "Owner".
		/// </summary>
		private static ResultProperties GetDataPropertiesForContainer(IDataPropertyContainer dataPropertyContainer, IDataPropertyRegistry propertyRegistry, string tablePropertySearchString)
		{
			var resultProperties = new ResultProperties();
			IDataProperty dataProperty = null;
			foreach (var propName in dataPropertyContainer.PropertyNames)
			{
				if (String.IsNullOrEmpty(tablePropertySearchString) ||
					propName.ToLower().Contains(tablePropertySearchString.ToLower()))
				{
					if (!propertyRegistry.TryGetProperty(DataPropertyClass.Table, propName, out dataProperty) ||
					    (dataProperty.IsUserVisible && dataProperty.DataType != null))
					{
						resultProperties.SetProperty(propName, dataPropertyContainer.GetProperty(propName));
					}
				}
			}

			return resultProperties;
		}

		/// <summary>
		/// Builds a column list with no rows. It keeps only the columns whose names match the
		/// search, marks every origin Temporary and attaches the given result properties. The view
		/// result is registered in toDispose.
		/// </summary>
		private static CxxViewResult CreateEmptyCxxViewResult(IEnumerable<IDataColumn> columns, ResultProperties resultProperties, string columnsSearchString, CxxSession session, GlobalMethodRegistry globalMethodRegistry, DisposableCollection toDispose)
		{
			var columnProperties = new ImmutableListBuilder<ImmutableDataColumnProperties>(Array.Empty<ImmutableDataColumnProperties>());
			var columnOrigins = new ImmutableListBuilder<ColumnOrigin>(Array.Empty<ColumnOrigin>());

			// Create names and properties for each column.
			foreach (var column in SearchableCollection.FindAll(columnsSearchString, columns.Select(c => new NamableColumn(c))))
			{
				columnProperties.Add(new ImmutableDataColumnProperties((column.Properties)));
				columnOrigins.Add(ColumnOrigin.Temporary);
			}

			var cxxViewResult = new CxxViewResult(CxxCreateViewResult.CreateEmptyTable(session, columnProperties.Build(), columnOrigins.Build()),
				resultProperties, session, globalMethodRegistry, false, null, null);
			toDispose.Add(cxxViewResult);
			return cxxViewResult;
		}

		/// <summary>
		/// Simple wrapper for comparing columns by name in a searchable collection.
		/// </summary>
		class NamableColumn : INamable, ISearchablePropertyContainer
		{
			private readonly IDataColumn dataColumn;

			internal NamableColumn(IDataColumn dataColumn)
			{
				this.dataColumn = dataColumn;
			}

			/// <summary>
			/// Name and property lookups read through to the wrapped column's current Properties.
			/// </summary>
			public string Name => this.Properties.Name;
			public DataColumnProperties Properties => this.dataColumn.Properties;

			public object GetPropertyValue(string propertyName)
			{
				return this.Properties.GetProperty(propertyName);
			}

			public bool HasPropertyValue(string propertyName)
			{
				// Reports true only when the property both exists and holds a value.
				return this.Properties.PropertyExists(propertyName) && this.Properties.HasPropertyValue(propertyName);
			}
		}

		/// <summary>
		/// The using block captures the old handle on entry and disposes it when the block ends,
		/// after the new handle has been assigned. A null old handle is allowed. While visible, the
		/// new handle subscribes to whichever table is active; when hidden, the awaiting flag is
		/// cleared.
		/// </summary>
		private void UpdateSubscription()
		{
			using (this.subscription)
			{
				if (this.Visible)
				{
					this.subscription = new VisibilityAwareStreamingSubscriptionHandle(() => base.Model.ActiveTable?.SubscribeToStreamingData(), DocumentView);
					UpdateAwaitingData();
				}
				else
				{
					this.subscription = null;
					this.currentlyAwaitingData = false;
				}
			}
		}

		/// <summary>
		/// Method names shared with the client script. GetSettings,
		/// GetProducerInformationAndSettings and EvaluatePrimaryKey are handled as reads; the
		/// others are modify commands.
		/// </summary>
		private static class Commands
		{
			internal const string DeleteItem = "DeleteItem";
			internal const string EditProducer = "EditProducer";
			internal const string ToggleReloadForEachUser = "ToggleReloadForEachUser";
			internal const string GetPreviewTable = "GetPreviewTable";
			internal const string GetProducerInformationAndSettings = "GetProducerInformationAndSettings";
			internal const string GetSettings = "GetSettings";
			internal const string InsertCalculatedColumn = "InsertCalculatedColumn";
			internal const string InsertHierarchy = "InsertHierarchy";
			internal const string InsertTransformations = "InsertTransformations";
			internal const string RefreshProducer = "RefreshProducer";
			internal const string RemoveAllTransformations = "RemoveAllTransformations";
			internal const string RemoveProducer = "RemoveProducer";
			internal const string RenameItem = "RenameItem";
			internal const string ResizePreviewTable = "ResizePreviewTable";
			internal const string SetDataCachingBehavior = "SetDataCachingBehavior";
			internal const string SetSelectedGroup = "SetSelectedGroup";
			internal const string SetSelectedNode = "SetSelectedNode";
			internal const string SetTabMode = "SetTabMode";
			internal const string SetUpperPaneHeightPercentage = "SetUpperPaneHeightPercentage";
			internal const string Navigate = "Navigate";
			internal const string ShowDataTableSettings = "ShowDataTableSettings";
			internal const string EvaluatePrimaryKey = "EvaluatePrimaryKey";
			internal const string SetActiveItem = "SetActiveItem";
		}
	}
}
