/*
 * Converts a visualization's data-limiting state (markings, filters, where and when clauses,
 * empty-result behavior, column matching and the selected data table) into a DataSettings object,
 * and writes edited settings back. Get works on the snapshot it is given, and each static helper
 * looks up the data manager and the visualization's Data model on its own. Set writes through the
 * fields captured in the constructor, which are bound to Node. Column matches come from the
 * visualization's used relation matches, sorted so that rows sharing a main expression sit under
 * one header entry. GetOnChangeTrigger lists the document properties whose changes require the
 * settings to be read again.
 */
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Data.SPlus;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Configuration.Axes;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Elteno.Dxp.Application.Visuals.Configuration.Data
{
	internal sealed class DataConfiguration : ConfigurableProperty<Visualization, DataSettings>
	{
		/// <summary>
		/// Bound to the visualization given at construction; Set and the trigger use these fields,
		/// not the snapshot passed to Get.
		/// </summary>
		private readonly DataManager dataManager;
		private readonly IDataLimitingModel model;
		private readonly DataTableChangeHandler dataTableHandler;

		private DataConfiguration(Visualization visualization)
			: base(visualization)
		{
			dataManager = GetDataManager(visualization);
			model = GetModel(visualization);
			dataTableHandler = new DataTableChangeHandler(visualization);
		}

		public static DataConfiguration Create(Visualization visualization)
		{
			return new DataConfiguration(visualization);
		}

		public override PropertyInvariantName InvariantName => PropertyInvariantName.Data;

		/// <summary>
		/// Markings are built first because the markings relation depends on how many markings
		/// limit the visualization.
		/// </summary>
		public override DataSettings Get(Visualization modelSnapshot)
		{
			DataLimitationsContainer markingsItems = CreateMarkings(modelSnapshot);
			// This is null unless at least two markings limit the visualization.
			MarkingsRelations? markingsRelation = GetMarkingsRelation(markingsItems.Items, modelSnapshot);
			DataLimitationsContainer filtersItems = CreateFilters(modelSnapshot);
			DataLimitationItem whereClauseItem = CreateWhereClause(modelSnapshot);
			WhenClauseItem whenClauseItem = CreateWhenClause(modelSnapshot);
			// A fresh handler over the snapshot supplies the current table name and the table
			// list, while the change-selector flag below comes from the field bound to Node.
			DataTableChangeHandler dataTableChangeHandler = new DataTableChangeHandler(modelSnapshot);
			var selectedDataTableName = dataTableChangeHandler.CurrentTableName;

			DataLimitations dataLimitations = new DataLimitations(markingsItems,
				filtersItems,
				markingsRelation,
				whereClauseItem,
					whenClauseItem);

			EmptyAfterFilteringSettings emptyAfterFilteringSettings =
				new EmptyAfterFilteringSettings(modelSnapshot.Data.LimitingMarkingsEmptyBehavior, modelSnapshot.Data.LimitingMarkingsEmptyMessage);

			DataTableMatchingSettings dataTableMatchingSettings =
				new DataTableMatchingSettings(GetColumnMatches(modelSnapshot), modelSnapshot.ShowMultipleTablesMismatchWarnings);
			DataTableTray dataTableTray =
				new DataTableTray(GetTableItems(dataTableChangeHandler, selectedDataTableName),
				dataTableHandler.IsChangeSelectorAvailable,
				string.IsNullOrEmpty(selectedDataTableName) ? Resources.DataTableTray_None : selectedDataTableName,
				FeatureToggles.InteractiveDataFunctionTuning);

			return new DataSettings(dataLimitations, emptyAfterFilteringSettings, dataTableMatchingSettings, dataTableTray);
		}

		/// <summary>
		/// Always returns the incoming settings unchanged, paired with false. Marking and filter
		/// limitations are applied with the same operation value.
		/// </summary>
		public override (DataSettings, bool) Set(DataSettings settings)
		{
			VisualizationData visData = Node.Data;
			DataLimitations dataLimitations = settings.DataLimitations;
			SetMarkingLimitations(dataLimitations.Markings.Items, dataLimitations.Operation);
			SetFilterLimitations(dataLimitations.Filters.Items, dataLimitations.Operation);
			if (dataLimitations.WhereClause != null)
			{
				HandleWhereClauseExpressionLimitation(dataLimitations.WhereClause);
			}

			if (dataLimitations.WhenClause != null)
			{
				HandleWhenClauseExpressionLimitation(dataLimitations.WhenClause);
			}
			if (dataLimitations.MarkingsRelation != null)
			{
				// AND maps to Intersection and any other relation maps to Union. A null relation,
				// sent when fewer than two markings are listed, leaves the current method alone.
				model.MarkingCombinationMethod = dataLimitations.MarkingsRelation == MarkingsRelations.AND
					? DataSelectionCombinationMethod.Intersection
					: DataSelectionCombinationMethod.Union;
			}
			if (settings.EmptyAfterFilteringSettings.EmptyBehavior != visData.LimitingMarkingsEmptyBehavior)
			{
				visData.LimitingMarkingsEmptyBehavior = settings.EmptyAfterFilteringSettings.EmptyBehavior;
			}
			// A null message keeps the stored one, but an empty string overwrites it.
			if (settings.EmptyAfterFilteringSettings.Message != null)
			{
				visData.LimitingMarkingsEmptyMessage = settings.EmptyAfterFilteringSettings.Message;
			}

			Node.ShowMultipleTablesMismatchWarnings = settings.DataTableMatching.ShowMismatchWarnings;

			// The tray text is matched against table names, so an unknown name or the "none" text
			// leaves the current table in place.
			var tableToSet = dataManager.Tables.FirstOrDefault(table => table.Name == settings.TableTraySettings.Text);
			if (tableToSet != null)
			{
				dataTableHandler.ChangeDataTable(tableToSet);
			}

			var columnMatches = settings.DataTableMatching.ColumnMatches;
			foreach (var columnMatch in columnMatches)
			{
				foreach (OtherMatch otherColumnMatch in columnMatch.OtherMatchings)
				{
					// A null IsSelected counts as not selected.
					if (otherColumnMatch.IsSelected != null && otherColumnMatch.IsSelected.Value)
					{
						// The column match's Id ties the UI row back to the used match it was
						// built from in GetColumnMatches.
						var expression = visData.Relations.GetUsedMatches().FirstOrDefault(x => x.Id == columnMatch.Id);
						if (expression == null)
							continue;

							foreach (var match in GetMatches(expression, Node))
							{
								var matchingField = match.First.MatchedExpression;
								// Display text is computed the same way as in GetColumnMatches, so
								// the chosen alternative can be found by string equality. Every
								// relation whose text matches is passed to SetPreferred.
								var foundExpression = matchingField.IsSimpleColumn ? matchingField.FirstColumnName : matchingField.Unqualify().Expression;
								if (foundExpression == otherColumnMatch.Value)
								{
									visData.Relations.SetPreferred(match.Second);
								}
							}
					}
				}
			}

			return (settings, false);
		}

		/// <summary>
		/// Returns null when the model has no when-clause support. If support exists but no
		/// expression is set, it returns a placeholder item marked as fake, so the UI still has a
		/// slot to fill.
		/// </summary>
		private static WhenClauseItem CreateWhenClause(Visualization visualization)
		{
			var model = GetModel(visualization);

			WhenClauseItem whenClauseItem = null;
			if (model.SupportsWhenClause)
			{
				WhenClause whenClause = model.WhenClause;
				if (!string.IsNullOrEmpty(whenClause.Expression))
				{
					DataLimitationIcon icon = new DataLimitationIcon("when clause expression icon");
					var whenClauseText = WhenClauseDisplayText();
					var relTimeRange = whenClause.RelativeTimeRange;
					// The merge key is "merge_" plus the raw expression, and the column Id lets
					// HandleWhenClauseExpressionLimitation find the column again.
					whenClauseItem = new WhenClauseItem(
						relTimeRange.Start.Expression,
						relTimeRange.End.Expression,
						whenClause.DataColumn.Id,
						whenClauseText,
						"merge_" + model.WhenClause.Expression,
						icon,
						LimitationTypes.Expression,
						null,
						isSelected: true);
				}
				else
				{
					whenClauseItem = new WhenClauseItem(
					string.Empty,
					string.Empty,
					Guid.Empty,
					string.Empty,
					string.Empty,
					new DataLimitationIcon("when clause expression icon"),
					LimitationTypes.Expression,
					isSelected: true,
					isFakeItem: true);
				}
			}

			return whenClauseItem;

			// Expects at least one label. With exactly two labels they are joined by CRLF, so
			// ["Last 7 days", "Order Date"] becomes "Last 7 days\r\nOrder Date". With more than
			// two labels only the first is shown.
			string WhenClauseDisplayText()
			{
				var info = model.WhenClause.GetDisplayInfo();
				var text = info.Labels[0];
				if (info.Labels.Count == 2)
				{
					text += "\r\n";
					text += info.Labels[1];
				}


				return text;
			}
		}

		/// <summary>
		/// Returns null without where-clause support, a fake placeholder when the expression is
		/// empty, and otherwise a selected item.
		/// </summary>
		private static DataLimitationItem CreateWhereClause(Visualization visualization)
		{
			var model = GetModel(visualization);
			var dataManager = GetDataManager(visualization);

			DataLimitationItem whereClauseItem = null;
			if (model.SupportsWhereClauseExpression)
			{
				if (!string.IsNullOrEmpty(model.WhereClauseExpression))
				{
					// The stored expression is parsed with the data manager's preprocessor
					// context. The resulting text becomes the item title, which Set later writes
					// back verbatim.
					var expression = ExpressionParser.ParseColumnExpression(model.WhereClauseExpression, PreprocessorContext.From(dataManager));
					DataLimitationIcon icon = new DataLimitationIcon("where clause expression icon");
					whereClauseItem = new DataLimitationItem(
						expression.Expression,
						"merge_" + expression.Expression,
						icon,
						LimitationTypes.Expression,
						isSelected:true);
				}
				else
				{
					whereClauseItem = new DataLimitationItem(
					string.Empty,
					string.Empty,
					new DataLimitationIcon("where clause expression icon"),
					LimitationTypes.Expression,
					isSelected: true,
					isFakeItem: true);
				}

				
			}

			return whereClauseItem;
		}

		/// <summary>
		/// The container's merge key is the concatenation of its items' merge keys in order. For
		/// example, filters A and B with default filtering off give "merge_Amerge_B".
		/// </summary>
		private static DataLimitationsContainer CreateFilters(Visualization visualization)
		{
			var model = GetModel(visualization);
			var dataManager = GetDataManager(visualization);
			var items = new List<DataLimitationItem>();
			string mergeKey = string.Empty;
			// The default-filtering item uses Guid.Empty as its id, which is how
			// SetDefaultFiltering recognizes it on the way back. Its isSelected argument is always
			// true inside this branch.
			if (model.UseActiveFiltering)
			{
				DataLimitationIcon icon = new DataLimitationIcon("filter icon");
				DataLimitationItem activeFilteringItem =
					new DataLimitationItem(Resources.VisualizationPropertiesPanel_Use_Default_Filtering, $"merge_{Resources.VisualizationPropertiesPanel_Use_Default_Filtering}", icon, LimitationTypes.Filter, Guid.Empty,
						isSelected: model.UseActiveFiltering);
				items.Add(activeFilteringItem);
				mergeKey += activeFilteringItem.MergeKey;
			}

			foreach (var filter in dataManager.Filterings)
			{
				// Only filterings that currently limit the visualization are listed. Each one is
				// keyed by its document node id, so SetLimitation can match it to its selection.
				if (model.IsLimitedBy(filter))
				{
					DataLimitationIcon icon = new DataLimitationIcon("filter icon");
					DataLimitationItem item =
						new DataLimitationItem(filter.Name, "merge_" + filter.Name, icon, LimitationTypes.Filter, ((DocumentNode)filter).DocumentNodeId,
							isSelected: true);
					items.Add(item);
					mergeKey += item.MergeKey;
				}
			}

			return new DataLimitationsContainer(mergeKey, items.ToArray());
		}

		/// <summary>
		/// Returns null for zero or one marking. Otherwise it returns AND for Intersection and OR
		/// for any other combination method.
		/// </summary>
		private static MarkingsRelations? GetMarkingsRelation(DataLimitationItem[] markings, Visualization visualization)
		{
			var model = GetModel(visualization);
			if (markings.Length > 1)
			{
				return model.MarkingCombinationMethod == DataSelectionCombinationMethod.Intersection
					? MarkingsRelations.AND
					: MarkingsRelations.OR;
			}
			return null;
		}

		private static DataLimitationsContainer CreateMarkings(Visualization visualization)
		{
			var dataManager = GetDataManager(visualization);
			var model = GetModel(visualization);

			var items = new List<DataLimitationItem>();
			string mergeKey = string.Empty;
			foreach (var marking in dataManager.Markings)
			{
				if (model.IsLimitedBy(marking))
				{
					// The icon carries the marking's color as an HTML color string.
					DataLimitationIcon icon = new DataLimitationIcon("marking icon", ColorTranslator.ToHtml(marking.Color));
					DataLimitationItem item =
						new DataLimitationItem(marking.Name, "merge_" + marking.Name, icon, LimitationTypes.Marking, ((DocumentNode)marking).DocumentNodeId,
							isSelected: true);
					items.Add(item);
					mergeKey += item.MergeKey;
				}
			}

			return new DataLimitationsContainer(mergeKey, items.ToArray());
		}

		private static DataManager GetDataManager(Visualization visualization)
		{
			return visualization.Context.GetService<DataManager>();
		}

		private static IDataLimitingModel GetModel(Visualization visualizationSnapshot)
		{
			return visualizationSnapshot.Data;
		}

		/// <summary>
		/// Lists only tables with IncludeInAxisControls. Each item is flagged as current by
		/// comparing names, and it carries the table's data functions, using each function's name
		/// as both of its fields.
		/// </summary>
		internal static DataTableTrayItem[] GetTableItems(DataTableChangeHandler dataTableChangeHandler, string currentTableName)
		{
			return dataTableChangeHandler.Tables.Where(t => t.IncludeInAxisControls).Select(table =>
			{
				var dataFunctions = GetDataFunctions(table)
					.Select(df => new DataFunction(df.Name, df.Name)).ToArray();

				return new DataTableTrayItem(table.Name, true, table.Name == currentTableName, table.Id, dataFunctions);
			}).ToArray();
		}

		/// <summary>
		/// Returns an empty list unless the feature toggle is on, the settings show the fx icon and
		/// the license enables data function execution. Otherwise it visits the table's producer
		/// with a DataFunctionFinder.
		/// </summary>
		private static List<Elteno.Dxp.Data.DataFunctions.DataFunction> GetDataFunctions(DataTable table)
		{
			bool IsFxEnabled(DataFunctionSettings settings, LicenseManager licenseManager) =>
				settings.ShowFxIconInVisualizationsPrefset
				&& licenseManager.IsEnabled(LicensedFeatures.ExecuteDataFunctions);

			List<Elteno.Dxp.Data.DataFunctions.DataFunction> GetNoDataFunctions() => new List<Elteno.Dxp.Data.DataFunctions.DataFunction>();

			if (!FeatureToggles.InteractiveDataFunctionTuning || !IsFxEnabled(table.Context.GetService<DataFunctionSettings>(), table.Context.GetService<LicenseManager>()))
				return GetNoDataFunctions();

			var finder = new DataFunctionFinder();
			table.Producer.Accept(finder);

			return finder.FoundDataFunctions;
		}

		/// <summary>
		/// Nulls sort first. Otherwise items are ordered by main expression, then by secondary
		/// expression, both culture-sensitive. This ordering keeps equal main expressions adjacent,
		/// which the grouping in GetColumnMatches depends on.
		/// </summary>
		private static int CompareMatchedExpression(MatchedExpression first, MatchedExpression second)
		{
			if (first == null && second == null)
			{
				return 0;
			}

			if (first == null || second == null)
			{
				if (first == null)
				{
					return -1;
				}
				return 1;
			}

			int result = string.Compare(first.MainExpression, second.MainExpression, StringComparison.CurrentCulture);
			if (result != 0)
				return result;

			return string.Compare(first.SecondaryExpression, second.SecondaryExpression, StringComparison.CurrentCulture);
		}

		private IEnumerable<Pair<MatchedColumnRelation, ColumnRelation>> GetMatches(
			MatchedExpression matchedExpression, Visualization visualization)
		{
			var dataManager = visualization.Context.GetService<DataManager>();
			// The secondary table is fetched by name through the collection's indexer, and the
			// main expression is parsed against the data manager.
			var secondTable = dataManager.Tables[matchedExpression.SecondaryTableName];
			var columnExpression = ColumnExpressionParsed.Create(matchedExpression.MainExpression, dataManager);

			return visualization.Data.Relations.GetMatchingRelations(columnExpression, secondTable);
		}

		/// <summary>
		/// Stops enumerating at the second match, so true means at least two matching relations
		/// exist.
		/// </summary>
		private bool HasOtherMatchings(MatchedExpression matchedExpression, Visualization vis)
		{
			var matches = GetMatches(matchedExpression, vis);
			var count = 0;
			foreach (var match in matches)
			{
				count++;
				if (count > 1)
					return true;
			}
			return false;
		}

		private ColumnMatch[] GetColumnMatches(Visualization vis)
		{
			var columnMatches = new List<ColumnMatch>();
			// Tracks the current group. A new header row is emitted only when the main expression
			// or main table differs from the previous match.
			MatchedExpression lastMatchedExpression = null;
			var sortedMatchedExpressions = vis.Data.Relations.GetUsedMatches().ToList();
			sortedMatchedExpressions.Sort(CompareMatchedExpression);

			foreach (var matchedExpression in sortedMatchedExpressions)
			{
				bool exists = true;

				// A match without a secondary expression is checked to see whether its main
				// expression type-checks on the table named by MainTableName and uses only row
				// methods. A failure, or an expression that throws ExpressionException, marks it
				// as not matchable. If the table is not found, it still counts as existing.
				if (matchedExpression.SecondaryExpression == null)
				{
					try
					{
						var secondaryTableName = matchedExpression.MainTableName;
						if (vis.Context.GetService<DataManager>().Tables.TryGetValue(secondaryTableName, out DataTable table))
						{
							if (!matchedExpression.GetMainExpression()
								.CreateTypecheckedExpression(new QualifiedTypeCheckContext(table, null), matchedExpression.MainTableName)
								.ContainsOnlyRowMethods())
							{
								exists = false;
							}
						}
					}
					catch (ExpressionException)
					{
						exists = false;
					}
				}

				var type = ColumnMatchingType.Default;
				var hasOtherMatching = HasOtherMatchings(matchedExpression, vis);
				var otherMatchings = new List<OtherMatch>();

				if (lastMatchedExpression == null || lastMatchedExpression.MainExpression != matchedExpression.MainExpression
					|| lastMatchedExpression.MainTableName != matchedExpression.MainTableName)
				{
					lastMatchedExpression = matchedExpression;
					// The header row is created while type is still Default and the alternatives
					// list is still empty.
					var mainExpression = new ColumnMatch($"merge_{matchedExpression.MainExpression}", true,
						matchedExpression.MainExpression,
						type, hasOtherMatchings: hasOtherMatching, matchedExpression.Id, otherMatchings.ToArray());
					columnMatches.Add(mainExpression);
				}

				string displayExpression;
				// Three cases follow. A blank secondary expression that can be matched gets
				// AddMatching with a "no match in table" text. A blank one that cannot be matched
				// gets ExpressionCanNotBeMatched. A present secondary expression with two or more
				// relations gets SelectMatching plus alternatives.
				if (string.IsNullOrWhiteSpace(matchedExpression.SecondaryExpression))
				{
					if (exists)
					{
						displayExpression =
							Elteno.Dxp.Internal.Utilities.Localization.Format(Resources.VisualizationPropertiesPanel_Data_No_Match_In_Table,
							matchedExpression.SecondaryTableName);
						type = ColumnMatchingType.AddMatching;
					}
					else
					{
						displayExpression = Resources.VisualizationPropertiesPanel_Data_Expression_Cannot_Be_Marched;
						type = ColumnMatchingType.ExpressionCanNotBeMatched;
					}
				}
				else
				{
					displayExpression = matchedExpression.SecondaryExpression;
					if (hasOtherMatching)
					{
						type = ColumnMatchingType.SelectMatching;
						// All relations except the first become alternatives, so three matching
						// relations produce two OtherMatch entries.
						var matches = GetMatches(matchedExpression, vis);
						var count = 0;
						foreach (var match in matches)
						{
							//the first match is selected, no need to display it
							if (count > 0)
							{
								var matchingField = match.First.MatchedExpression;
								var text = matchingField.IsSimpleColumn ? matchingField.FirstColumnName : matchingField.Unqualify().Expression;

								otherMatchings.Add(new OtherMatch(text, text));
							}
							count++;
						}
					}
				}

				// A null secondary expression gets a new GUID in its merge key, so such rows get a
				// different key every time the settings are built.
				var secondaryExpression = new ColumnMatch($"merge_{matchedExpression.SecondaryExpression ?? Guid.NewGuid().ToString()}", false,
					displayExpression,
					type, hasOtherMatchings: hasOtherMatching, matchedExpression.Id, otherMatchings.ToArray());
				columnMatches.Add(secondaryExpression);
			}
			return columnMatches.ToArray();
		}

		public override Trigger GetOnChangeTrigger()
		{
			// Besides direct property changes, the subtree triggers catch renames and marking
			// color changes, so item titles and icons refresh. Deleted column relations are
			// watched as well.
			return Trigger.CreateCompositeTrigger(Trigger.CreatePropertyTrigger(dataManager.Markings, DataMarkingSelectionCollection.PropertyNames.Items),
				Trigger.CreatePropertyTrigger(Node.Data, VisualizationData.PropertyNames.LimitingMarkingsEmptyBehavior,
					VisualizationData.PropertyNames.LimitingMarkingsEmptyMessage,
					VisualizationData.PropertyNames.WhereClauseExpression,
					VisualizationData.PropertyNames.DataTableReference,
					VisualizationData.PropertyNames.UseActiveFiltering,
					VisualizationData.PropertyNames.MarkingCombinationMethod),
				Trigger.CreatePropertyTrigger(Node.Data.WhenClause, WhenClause.PublicPropertyNames.Expression),
						Trigger.CreatePropertyTrigger(Node.Data.Filterings, VisualizationFilteringCollection.PropertyNames.Items),
				Trigger.CreatePropertyTrigger(dataManager.ColumnRelations, ColumnRelationCollection.PropertyNames.Items,
						ColumnRelationCollection.PropertyNames.DeletedColumnRelations),
				Trigger.CreatePropertyTrigger(Node.Data.Relations, VisualizationRelations.PropertyNames.Items),
				Trigger.CreatePropertyTrigger(dataManager.Tables, DataTableCollection.PropertyNames.Items),
				Trigger.CreatePropertyTrigger(this.Node, Visualization.PropertyNames.ShowMultipleTablesMismatchWarnings),
				this.Node.GetMultipleTableMatchesTrigger(),
				Trigger.CreateSubTreeTrigger(dataManager.Markings, typeof(DataMarkingSelection), DataSelection.PropertyNames.Name, DataMarkingSelection.PropertyNames.Color),
				Trigger.CreateSubTreeTrigger(dataManager.Filterings, typeof(DataFilteringSelection), DataSelection.PropertyNames.Name),
				Trigger.CreateSubTreeTrigger(dataManager.Tables, typeof(DataTable), DataTable.PropertyNames.Name));
		}

		public override IEnumerable<string> GetSearchStrings(Visualization modelSnapshot)
		{
			yield return Resources.VisualizationPropertiesPanel_Data_Header;
			yield return (Resources.VisualizationPropertiesPanel_Data_DataLimitations_Label);
			yield return Resources.VisualizationPropertiesPanel_Data_Limiting_Markings_Settings;
			yield return Resources.VisualizationPropertiesPanel_Data_Table_Matching_Label;
			yield return Resources.VisualizationPropertiesPanel_Tab_Configuration;
			// Yields null when the visualization has no data table reference.
			yield return modelSnapshot.Data.DataTableReference?.Name;
		}

		/// <summary>
		/// Visits every marking in the document, not only the listed ones, so how an unlisted
		/// marking is treated depends on the operation rules in SetLimitation.
		/// </summary>
		private void SetMarkingLimitations(DataLimitationItem[] markingLimitations, DataLimitationsOperation? operation)
		{
			foreach (var marking in dataManager.Markings)
			{
				SetLimitation(markingLimitations, marking, operation);
			}
		}

		private void SetFilterLimitations(DataLimitationItem[] filteringLimitations, DataLimitationsOperation? operation)
		{
			SetDefaultFiltering();
			foreach (var ft in dataManager.Filterings)
			{
				SetLimitation(filteringLimitations, ft, operation);
			}

			// Uses the same rules as SetLimitation, with the Guid.Empty item standing for default
			// filtering and UseActiveFiltering as the target.
			void SetDefaultFiltering()
			{
				var defaultFilter = filteringLimitations.FirstOrDefault(x => x.Id == Guid.Empty);
				if (defaultFilter == null && operation == DataLimitationsOperation.RemoveLimitation)
				{
					return;
				}
				var useDefault = defaultFilter?.IsSelected == true;
				if (!useDefault && operation == DataLimitationsOperation.AddLimitation)
				{
					return;
				}
				model.UseActiveFiltering = useDefault;
			}
		}

		/// <summary>
		/// With a null operation, every selection is set to whether it is listed and selected.
		/// AddLimitation only turns on listed, selected items. RemoveLimitation only touches listed
		/// items and sets each one to its selected state. For example, under AddLimitation an
		/// unselected item is skipped rather than removed.
		/// </summary>
		private void SetLimitation(DataLimitationItem[] limitations, DataSelection selection, DataLimitationsOperation? operation)
		{
			var item = limitations.FirstOrDefault(x => x.Id == selection.DocumentNodeId);

			if (item == null && operation == DataLimitationsOperation.RemoveLimitation)
			{
				return;
			}

			var liminting = item?.IsSelected == true;
			if (!liminting && operation == DataLimitationsOperation.AddLimitation)
			{
				return;
			}
			model.LimitBy(selection, liminting);
		}

		/// <summary>
		/// A selected item writes its title as the expression, and anything else clears it with an
		/// empty string.
		/// </summary>
		private void HandleWhereClauseExpressionLimitation(DataLimitationItem item)
		{
			model.WhereClauseExpression = item.IsSelected.HasValue && item.IsSelected.Value
					? item.Title
					: string.Empty;
		}

		/// <summary>
		/// The clause is cleared when the item is unselected, or when it is the selected fake
		/// placeholder. Otherwise the column is found by id in the current table, and if it is
		/// absent nothing changes.
		/// </summary>
		private void HandleWhenClauseExpressionLimitation(WhenClauseItem item)
		{
			if (item.IsSelected.Value && item.IsFakeItem == true ||
				item.IsSelected.Value == false)
			{
				model.WhenClause.Clear();
				return;
			}
			var col = model.DataTableReference.Columns.FirstOrDefault(x => x.Id == item.ColumnId);
			if (col != null)
			{
				model.WhenClause.DataColumn = col;
				model.WhenClause.Start.SetExpression(item.FromExpression);
				model.WhenClause.End.SetExpression(item.ToExpression);
			}
		}
	}
}
