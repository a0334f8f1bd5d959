/*
 * Walks a data table's producer tree as a visitor and turns each producer into a JSON node bundle
 * for a structural overview, with display name, icon, flags, a list of groups and, in each group,
 * a list of steps. Source producers start a fresh node, producers that merge two inputs build a
 * node whose children are their inputs' bundles, and producers that wrap one input reuse that
 * input's bundle and append another group to it. Each nested visit runs on a child generator that
 * shares the selection box but starts its own step counter. Pass-through visits copy the child's
 * counter and frozen flag back, so step numbering continues across the chain. Caching, refresh and
 * load-time details are left out below a frozen producer or when the top is embedded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access.Configuration;
using Elteno.Dxp.Data.Canvas;
using Elteno.Dxp.Data.DataOverview;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.OnDemand;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Data.Producers.Visitors
{
	/// <summary>
	/// Each Visit returns the bundle for the node that represents the visited producer. For
	/// wrapping producers, that is the bundle of the producer they wrap.
	/// </summary>
	internal sealed class DataTableStructuralOverviewGenerator : IDataColumnProducerVisitor<JsonBundle>
	{
		/// <summary>
		/// True in generators created below a frozen producer. It suppresses caching choices,
		/// loading description, load timestamp, refresh, reload-for-each-user and replaceable
		/// output, and makes topFrozen false.
		/// </summary>
		private readonly bool beforeFrozenNode;
		/// <summary>
		/// When true, edit, remove, insert, caching, refresh, credentials and
		/// error/warning/information output is left out, so the tree is shown read-only.
		/// </summary>
		private readonly bool isTopEmbedded;
		/// <summary>
		/// Compared with each producer's node id in SetNodeInformation to mark the selected node.
		/// </summary>
		private readonly Guid selectedNode;
		/// <summary>
		/// Compared with each producer's node id in AddNewGroup to mark the selected group.
		/// </summary>
		private readonly Guid selectedGroup;
		private readonly LicenseManager licenseManager;
		/// <summary>
		/// One box shared by this generator and every child generator it creates, so a match found
		/// deep in the tree is visible through the root's AnyNodeSelected.
		/// </summary>
		private readonly Ref<bool> anyNodeSelected;

		/// <summary>
		/// Starts at 0 in every new generator. The step added at 0 gets no number prefix, so
		/// badgeCount, set to nextStepNumber - 1, counts only the numbered steps.
		/// </summary>
		private int nextStepNumber;
		/// <summary>
		/// Set by the frozen visit and copied upward by pass-through visits. This lets an enclosing
		/// frozen visit tell whether its base already resolved to a frozen node.
		/// </summary>
		private bool isFrozenNode;

		/// <summary>
		/// One entry in the caching-behavior choice list sent with a source node.
		/// </summary>
		private struct DataCachingBehaviorInfo
		{
			private string name;
			private bool linkable;
			private bool selected;
			private bool enabled;

			/// <summary>
			/// Linkable is passed by the caller, while Cached is always linkable.
			/// </summary>
			public static DataCachingBehaviorInfo Linked(DataColumnProducer producer, bool isLinkable) => Create(producer, DataCachingBehavior.Linked, isLinkable);
			public static DataCachingBehaviorInfo Cached(DataColumnProducer producer) => Create(producer, DataCachingBehavior.Cached, true);
			public static DataCachingBehaviorInfo Embedded(DataColumnProducer producer, bool isLinkable) => Create(producer, DataCachingBehavior.Embedded, isLinkable);

			/// <summary>
			/// Serializes the entry under the keys the overview reads.
			/// </summary>
			public JsonBundle GetBundle() => new JsonBundle
			{
				["name"] = name,
				["linkable"] = linkable,
				["selected"] = selected,
				["enabled"] = enabled
			};

			/// <summary>
			/// Selected is true only for the behavior the producer currently uses. Enabled asks the
			/// producer whether it can switch to this behavior.
			/// </summary>
			private static DataCachingBehaviorInfo Create(DataColumnProducer producer, DataCachingBehavior cachingBehavior, bool linkable) => new DataCachingBehaviorInfo
			{
				name = cachingBehavior.ToString(),
				linkable = linkable,
				selected = producer.CachingBehavior == cachingBehavior,
				enabled = producer.CanSetCachingBehavior(cachingBehavior)
			};
		}

		/// <summary>
		/// Entry point for the root visit. It creates a fresh selection box that all child
		/// generators will share.
		/// </summary>
		public DataTableStructuralOverviewGenerator(Guid selectedNode, Guid selectedGroup, bool beforeFrozenNode, bool isTopEmbedded, LicenseManager licenseManager) : this(selectedNode, selectedGroup, beforeFrozenNode, isTopEmbedded, licenseManager, new Ref<bool>()) { }

		/// <summary>
		/// Used by CreateNewOverviewGenerator to pass the parent's shared selection box down the
		/// tree.
		/// </summary>
		private DataTableStructuralOverviewGenerator(Guid selectedNode, Guid selectedGroup, bool beforeFrozenNode, bool isTopEmbedded, LicenseManager licenseManager, Ref<bool> anyNodeSelected)
		{
			this.selectedGroup = selectedGroup;
			this.selectedNode = selectedNode;
			this.beforeFrozenNode = beforeFrozenNode;
			this.isTopEmbedded = isTopEmbedded;
			this.licenseManager = licenseManager;
			this.anyNodeSelected = anyNodeSelected;
		}

		/// <summary>
		/// Read after the root visit returns. It is true if any node id in the whole tree equalled
		/// selectedNode.
		/// </summary>
		public bool AnyNodeSelected => anyNodeSelected.Value;

		/// <summary>
		/// Builds a new node whose two children are the original and added inputs, each visited by
		/// its own child generator. This node's step counter therefore starts at 0 regardless of
		/// the inputs.
		/// </summary>
		public JsonBundle Visit(AddColumnsColumnProducer producer)
		{
			var bundle = new JsonBundle();
			// Editing this merge node requires both the editability check and the MergeData
			// license.
			var hasEditableSettings = HasEditableSettings(producer, StructuralOverviewEditType.Node) && licenseManager.IsEnabled(LicensedFeatures.MergeData);
			SetNodeInformation(bundle, "Images/Data/EditTable/AddColumns.svg", Resources.DataTableStructuralOverview_AddColumns, producer.DocumentNodeId, hasEditableSettings);
			SetProducerRemovable(bundle, producer);
			var childBundles = new List<JsonBundle>
			{
				producer.OriginalData.Accept(CreateNewOverviewGenerator()),
				producer.AddedData.Accept(CreateNewOverviewGenerator()),
			};
			// Ties this node and the added-data child together for removal, before the children
			// are attached.
			SetAdditionalNodesAffectedOnRemove(bundle, childBundles[0], childBundles[1]);
			bundle["children"] = childBundles;

			var groupBundle = AddNewGroup(bundle, producer.DocumentNodeId);
			SetCanInsertProducer(bundle, groupBundle, producer);

			// The Result step is the first step of this node and so has no number prefix. The
			// producer's execution info then flags it with errors, warnings or information.
			var resultBundle = AddNewStep(groupBundle, Resources.DataTableStructuralOverview_Result, ref nextStepNumber);
			SetStepAndNodeIndications(producer.DataExecutionInfo, resultBundle, bundle);

			// A Remove columns step is added only if the producer has removed any columns.
			if (producer.RemovedColumns.Any())
			{
				AddNewStep(groupBundle, Resources.DataTableStructuralOverview_RemoveColumns, ref nextStepNumber);
			}

			// Example: with removed columns, the steps are Result (0) and "1. Remove columns", the
			// counter ends at 2, and the badge shows 1.
			bundle["badgeCount"] = (nextStepNumber - 1);

			return bundle;
		}

		/// <summary>
		/// Same layout as the add-columns visit, with the rows icon and title: two child inputs, a
		/// removal link, a Result step and an optional Remove columns step.
		/// </summary>
		public JsonBundle Visit(AddRowsColumnProducer producer)
		{
			var bundle = new JsonBundle();
			var hasEditableSettings = HasEditableSettings(producer, StructuralOverviewEditType.Node) && licenseManager.IsEnabled(LicensedFeatures.MergeData);
			SetNodeInformation(bundle, "Images/Data/EditTable/AddRows.svg", Resources.DataTableStructuralOverview_AddRows, producer.DocumentNodeId, hasEditableSettings);
			SetProducerRemovable(bundle, producer);
			var childBundles = new List<JsonBundle>
			{
				producer.OriginalData.Accept(CreateNewOverviewGenerator()),
				producer.AddedData.Accept(CreateNewOverviewGenerator()),
			};
			SetAdditionalNodesAffectedOnRemove(bundle, childBundles[0], childBundles[1]);
			bundle["children"] = childBundles;

			var groupBundle = AddNewGroup(bundle, producer.DocumentNodeId);
			SetCanInsertProducer(bundle, groupBundle, producer);

			var resultBundle = AddNewStep(groupBundle, Resources.DataTableStructuralOverview_Result, ref nextStepNumber);
			SetStepAndNodeIndications(producer.DataExecutionInfo, resultBundle, bundle);

			if (producer.RemovedColumns.Any())
			{
				AddNewStep(groupBundle, Resources.DataTableStructuralOverview_RemoveColumns, ref nextStepNumber);
			}

			bundle["badgeCount"] = (nextStepNumber - 1);

			return bundle;
		}

		/// <summary>
		/// Producers of this kind are rejected because a table overview should never reach them.
		/// </summary>
		public JsonBundle Visit(CalculatedColumnProducer producer) => throw new InvalidOperationException($"{nameof(CalculatedColumnProducer)} is not part of a table.");

		/// <summary>
		/// Source node for a calculation. It shows a loading description instead of caching choices
		/// and has no transformation steps.
		/// </summary>
		public JsonBundle Visit(CalculationColumnProducer producer)
		{
			var bundle = new JsonBundle();
			var dataSourceNode = producer.GetDataOverviewDataSourceNode();
			SetNodeInformation(bundle, dataSourceNode, producer.DocumentNodeId, HasEditableSettings(producer, StructuralOverviewEditType.Node));
			SetDataLoadingDescription(bundle, Resources.DataTableStructuralOverview_DataLoadingDescription_Calculation);
			SetProducerRemovable(bundle, producer);

			var groupBundle = AddNewGroup(bundle, producer.DocumentNodeId);
			// The data step is added at counter 0, so it is unnumbered. Any Remove columns step
			// after it becomes "1.".
			AddNewStep(groupBundle, Localization.Format(Resources.DataTableStructuralOverview_CalculationData, dataSourceNode.DisplayName), ref nextStepNumber);
			SetCanInsertProducer(bundle, groupBundle, producer);
			SetCommonImportedSourceProperties(groupBundle, producer);

			if (producer.RemovedColumns.Any())
			{
				AddNewStep(groupBundle, Resources.DataTableStructuralOverview_RemoveColumns, ref nextStepNumber);
			}

			bundle["badgeCount"] = (nextStepNumber - 1);

			return bundle;
		}

		/// <summary>
		/// Source node for a connector import. It offers all three caching behaviors, shows load
		/// time, refresh and reload options, and lists the connector's transformations as steps.
		/// </summary>
		public JsonBundle Visit(ConnectorImportColumnProducer producer)
		{
			var bundle = new JsonBundle();
			var dataSourceNode = producer.GetDataOverviewDataSourceNode();
			SetNodeInformation(bundle, dataSourceNode, producer.DocumentNodeId, HasEditableSettings(producer, StructuralOverviewEditType.Node));
			var dataCachingBehaviorInfos = new List<DataCachingBehaviorInfo>
			{
				DataCachingBehaviorInfo.Linked(producer, true),
				DataCachingBehaviorInfo.Cached(producer),
				DataCachingBehaviorInfo.Embedded(producer, true)
			};
			SetDataCachingInfo(bundle, dataCachingBehaviorInfos);
			SetDataLoadTimestamp(bundle, producer);
			// Refresh also requires that the connection can refresh the view identified by
			// VirtualJoinViewId.
			SetRefreshEnabled(bundle, producer, () => producer.DataConnectionReference.IsViewRefreshable(producer.VirtualJoinViewId));
			SetReloadForEachUser(bundle, producer);
			SetProducerRemovable(bundle, producer);

			var groupBundle = AddNewGroup(bundle, producer.DocumentNodeId);
			AddNewStep(groupBundle, Localization.Format(Resources.DataTableStructuralOverview_Data, dataSourceNode.DisplayName), ref nextStepNumber);
			SetCanInsertProducer(bundle, groupBundle, producer);
			SetCommonImportedSourceProperties(groupBundle, producer);
			SetEditOnDemandEnabled(groupBundle, producer);
			SetTextForCredentialsProfile(groupBundle, producer);

			var transformations = producer.ImmutableTransformations;
			// Both "has transformations" and "can remove all" follow from whether the list is
			// non-empty.
			if (HasEditableSettings(producer, StructuralOverviewEditType.Transformations))
			{
				EnableEditTransformations(groupBundle, transformations.Any(), transformations.Any());
			}

			// Transformations are numbered from 1 because the data step already took number 0.
			// Their execution info may flag this node.
			AddTransformationSteps(producer, transformations, bundle, groupBundle);
			bundle["badgeCount"] = (nextStepNumber - 1);

			return bundle;
		}

		/// <summary>
		/// External on-demand source node. It is not removable and has no transformations or
		/// removed-columns step. Its single data step is added last and is still unnumbered, so the
		/// badge shows 0.
		/// </summary>
		public JsonBundle Visit(ConnectorInDbDataOnDemandColumnProducer producer)
		{
			var bundle = new JsonBundle();
			var dataSourceNode = producer.GetDataOverviewDataSourceNode();
			SetNodeInformation(bundle, dataSourceNode, producer.DocumentNodeId, HasEditableSettings(producer, StructuralOverviewEditType.Node));
			SetDataLoadingDescription(bundle, Resources.DataTableStructuralOverview_DataLoadingDescription_ExternalOnDemand);
			SetRefreshEnabled(bundle, producer, () => producer.DataConnectionReference.IsViewRefreshable(producer.VirtualJoinViewId));

			var groupBundle = AddNewGroup(bundle, producer.DocumentNodeId);
			SetCanInsertProducer(bundle, groupBundle, producer);
			SetEditOnDemandEnabled(groupBundle, producer);
			SetTextForCredentialsProfile(groupBundle, producer);

			AddNewStep(groupBundle, Localization.Format(Resources.DataTableStructuralOverview_ExternalOnDemandData, dataSourceNode.DisplayName), ref nextStepNumber);
			bundle["badgeCount"] = (nextStepNumber - 1);

			return bundle;
		}

		public JsonBundle Visit(DataAccessColumnProducer producer)
		{
			var bundle = new JsonBundle();
			var dataSourceNode = producer.GetDataOverviewDataSourceNode();
			SetNodeInformation(bundle, dataSourceNode, producer.DocumentNodeId, HasEditableSettings(producer, StructuralOverviewEditType.Node));

			// The description depends on whether the enclosing data table is continuously
			// streaming.
			var description = producer.Context.GetAncestor<DataTable>().IsContinuousStreaming ? Resources.DataTableStructuralOverview_DataLoadingDescription_Streaming : Resources.DataTableStructuralOverview_DataLoadingDescription_External;
			SetDataLoadingDescription(bundle, description);
			SetRefreshEnabled(bundle, producer, () => producer.DataConnectionReference.IsViewRefreshable(producer.VirtualJoinViewId));

			var groupBundle = AddNewGroup(bundle, producer.DocumentNodeId);
			SetCanInsertProducer(bundle, groupBundle, producer);
			SetEditOnDemandEnabled(groupBundle, producer);
			SetTextForCredentialsProfile(groupBundle, producer);

			AddNewStep(groupBundle, Localization.Format(Resources.DataTableStructuralOverview_ExternalData, dataSourceNode.DisplayName), ref nextStepNumber);
			bundle["badgeCount"] = (nextStepNumber - 1);

			return bundle;
		}

		/// <summary>
		/// Import on-demand source node. It combines the on-demand description with load time,
		/// transformations and an optional Remove columns step.
		/// </summary>
		public JsonBundle Visit(Data.OnDemand.DataOnDemandColumnProducer producer)
		{
			var bundle = new JsonBundle();
			var dataSourceNode = producer.GetDataOverviewDataSourceNode();
			SetNodeInformation(bundle, dataSourceNode, producer.DocumentNodeId, HasEditableSettings(producer, StructuralOverviewEditType.Node));
			SetDataLoadingDescription(bundle, Resources.DataTableStructuralOverview_DataLoadingDescription_ImportOnDemand);
			SetDataLoadTimestamp(bundle, producer);
			SetProducerRemovable(bundle, producer);

			// The refresh flag is written only when the producer has a refresh computer. Otherwise
			// the bundle has no refreshEnabled key.
			if (producer.NeedsRefreshComputer != null)
			{
				SetRefreshEnabled(bundle, producer, () =>
				{
					var importOnDemand = producer.ConnectorImportDataOnDemand;
					// Refresh is allowed when there is no connector import. Otherwise it needs a
					// data connection that can refresh the import's view.
					return importOnDemand == null || (importOnDemand.DataConnection != null && importOnDemand.DataConnection.IsViewRefreshable(importOnDemand.VirtualJoinViewId));
				});
			}

			var groupBundle = AddNewGroup(bundle, producer.DocumentNodeId);
			AddNewStep(groupBundle, Localization.Format(Resources.DataTableStructuralOverview_OnDemandData, dataSourceNode.DisplayName), ref nextStepNumber);
			SetCanInsertProducer(bundle, groupBundle, producer);
			SetCommonImportedSourceProperties(groupBundle, producer);
			SetEditOnDemandEnabled(groupBundle, producer);
			SetTextForCredentialsProfile(groupBundle, producer);

			var transformations = producer.ImmutableTransformations;
			if (HasEditableSettings(producer, StructuralOverviewEditType.Transformations))
			{
				EnableEditTransformations(groupBundle, transformations.Any(), transformations.Any());
			}

			AddTransformationSteps(producer, transformations, bundle, groupBundle);

			if (producer.RemovedColumns.Any())
			{
				AddNewStep(groupBundle, Resources.DataTableStructuralOverview_RemoveColumns, ref nextStepNumber);
			}

			bundle["badgeCount"] = (nextStepNumber - 1);

			return bundle;
		}

		/// <summary>
		/// Source node for data taken from another data table. Its caching choices never include
		/// Cached.
		/// </summary>
		public JsonBundle Visit(DataTableDataSourceColumnProducer producer)
		{
			var bundle = new JsonBundle();
			var dataSourceNode = producer.GetDataOverviewDataSourceNode();
			SetNodeInformation(bundle, dataSourceNode, producer.DocumentNodeId, HasEditableSettings(producer, StructuralOverviewEditType.Node));

			var dataCachingBehaviorInfos = new List<DataCachingBehaviorInfo>();
			// A linkable flow offers Linked and Embedded. Otherwise only Embedded is offered,
			// marked not linkable.
			if (producer.DataFlow.IsLinkable)
			{
				dataCachingBehaviorInfos.Add(DataCachingBehaviorInfo.Linked(producer, true));
				dataCachingBehaviorInfos.Add(DataCachingBehaviorInfo.Embedded(producer, true));
			}
			else
			{
				dataCachingBehaviorInfos.Add(DataCachingBehaviorInfo.Embedded(producer, false));
			}
			SetDataCachingInfo(bundle, dataCachingBehaviorInfos);

			// The predicate is always true, so refresh depends only on the producer and its table.
			SetRefreshEnabled(bundle, producer, () => true);
			SetReloadForEachUser(bundle, producer);
			SetProducerRemovable(bundle, producer);
			SetDataLoadTimestamp(bundle, producer);

			var groupBundle = AddNewGroup(bundle, producer.DocumentNodeId);
			AddNewStep(groupBundle, Localization.Format(Resources.DataTableStructuralOverview_DataTableData, dataSourceNode.DisplayName), ref nextStepNumber);
			// Both the node and its group get navigation to the source table when one is present.
			if (producer.SourceTable != null)
			{
				DataCanvasNavigation.SetFinalTableNavigation(bundle, producer.SourceTable);
				DataCanvasNavigation.SetFinalTableNavigation(groupBundle, producer.SourceTable);
			}
			SetCanInsertProducer(bundle, groupBundle, producer);
			SetCommonImportedSourceProperties(groupBundle, producer);

			if (HasEditableSettings(producer, StructuralOverviewEditType.DataSource))
			{
				groupBundle["editDataSourceSettingsAllowed"] = true;
				groupBundle["dataSourceSettingsEditType"] = StructuralOverviewEditType.DataSource.ToString();
			}

			var transformations = producer.DataFlow.ImmutableTransformations;
			if (HasEditableSettings(producer, StructuralOverviewEditType.Transformations))
			{
				EnableEditTransformations(groupBundle, transformations.Any(), transformations.Any());
			}

			AddTransformationSteps(producer, transformations, bundle, groupBundle);

			if (producer.RemovedColumns.Any())
			{
				AddNewStep(groupBundle, Resources.DataTableStructuralOverview_RemoveColumns, ref nextStepNumber);
			}

			bundle["badgeCount"] = (nextStepNumber - 1);

			return bundle;
		}

		/// <summary>
		/// Wraps one input and adds no node of its own. It reuses the input's bundle and continues
		/// the input's step numbering.
		/// </summary>
		public JsonBundle Visit(DataTransformationColumnProducer producer)
		{
			var overviewGenerator = CreateNewOverviewGenerator();
			var childBundle = producer.OriginalData.Accept(overviewGenerator);
			// Copying the counter back makes this producer's steps follow the input's steps.
			// Copying isFrozenNode lets an enclosing frozen visit see a frozen node beneath this
			// one.
			nextStepNumber = overviewGenerator.nextStepNumber;
			isFrozenNode = overviewGenerator.isFrozenNode;

			var groupBundle = AddNewGroup(childBundle, producer.DocumentNodeId);
			var transformations = producer.ImmutableTransformations;
			if(HasEditableSettings(producer, StructuralOverviewEditType.Transformations))
			{
				// Removing all transformations is never offered for this producer.
				EnableEditTransformations(groupBundle, transformations.Any(), false);
			}

			SetCanInsertProducer(childBundle, groupBundle, producer);
			// The remove flags go on this producer's group, not on the shared node, because the
			// node belongs to the input.
			SetProducerRemovable(groupBundle, producer);
			AddTransformationSteps(producer, transformations, childBundle, groupBundle);

			if (producer.RemovedColumns.Any())
			{
				AddNewStep(groupBundle, Resources.DataTableStructuralOverview_RemoveColumns, ref nextStepNumber);
			}

			childBundle["badgeCount"] = (nextStepNumber - 1);

			return childBundle;
		}

		/// <summary>
		/// Marks a step with the most severe category present and sets the matching flag on the
		/// node: errors win over warnings, and warnings win over information. All messages still go
		/// into one tooltip. Does nothing when the top is embedded.
		/// </summary>
		private void SetStepAndNodeIndications(DataExecutionInfo executionInfo, JsonBundle stepBundle, JsonBundle nodeBundle)
		{
			if (isTopEmbedded)
			{
				return;
			}

			var hasErrors = executionInfo.Errors.Count > 0;
			var hasWarnings = executionInfo.Warnings.Count > 0;
			var hasInformation = executionInfo.Informations.Count > 0;
			var tooltip = string.Join(Environment.NewLine, executionInfo.Errors.Concat(executionInfo.Warnings).Concat(executionInfo.Informations));

			// Tooltips longer than 2000 characters are cut to 2000 and get "..." appended, for
			// example 2500 characters become 2003.
			if (!string.IsNullOrEmpty(tooltip) && tooltip.Length > 2000)
			{
				tooltip = $"{tooltip.Substring(0, 2000)}...";
			}

			if (hasErrors)
			{
				SetStepError(stepBundle, tooltip);
				nodeBundle["hasErrors"] = true;
				return;
			}

			if (hasWarnings)
			{
				SetStepWarning(stepBundle, tooltip);
				nodeBundle["hasWarnings"] = true;
				return;
			}

			if (hasInformation)
			{
				SetStepInformation(stepBundle, tooltip);
				nodeBundle["hasInformations"] = true;
			}
		}

		/// <summary>
		/// Adds one step per transformation, in list order, using the shared counter. A
		/// transformation with no execution info gets a plain step.
		/// </summary>
		private void AddTransformationSteps(DataColumnProducer producer, IList<DataTransformation> transformations, JsonBundle nodeBundle, JsonBundle groupBundle)
		{
			foreach (var transformation in transformations)
			{
				var currentFlowBundle = AddNewStep(groupBundle, transformation.Name, ref nextStepNumber);
				if (DataExecutionInfoFinder.TryGetTransformationExecutionInfo(producer, transformation.Id, out var executionInfo))
				{
					SetStepAndNodeIndications(executionInfo, currentFlowBundle, nodeBundle);
				}
			}
		}

		public JsonBundle Visit(DataViewColumnProducer producer) => throw new InvalidOperationException($"{nameof(DataViewColumnProducer)} is not part of a table.");

		/// <summary>
		/// Data function source node. It also points both the node and its group at the function's
		/// output target.
		/// </summary>
		public JsonBundle Visit(ExternalColumnProducer producer)
		{
			var bundle = new JsonBundle();
			var dataSourceNode = producer.GetDataOverviewDataSourceNode();
			SetNodeInformation(bundle, dataSourceNode, producer.DocumentNodeId, HasEditableSettings(producer, StructuralOverviewEditType.Node));
			SetDataLoadingDescription(bundle, Resources.DataTableStructuralOverview_DataLoadingDescription_DataFunction);
			SetDataLoadTimestamp(bundle, producer);
			SetProducerRemovable(bundle, producer);
			DataCanvasNavigation.SetDataFunctionOutputTarget(bundle, producer);

			var groupBundle = AddNewGroup(bundle, producer.DocumentNodeId);
			AddNewStep(groupBundle, Localization.Format(Resources.DataTableStructuralOverview_DataFunctionData, dataSourceNode.DisplayName), ref nextStepNumber);
			SetCanInsertProducer(bundle, groupBundle, producer);
			SetCommonImportedSourceProperties(groupBundle, producer);
			DataCanvasNavigation.SetDataFunctionOutputTarget(groupBundle, producer);

			var transformations = producer.ImmutableTransformations;
			if (HasEditableSettings(producer, StructuralOverviewEditType.Transformations))
			{
				EnableEditTransformations(groupBundle, transformations.Any(), transformations.Any());
			}

			AddTransformationSteps(producer, transformations, bundle, groupBundle);

			if (producer.RemovedColumns.Any())
			{
				AddNewStep(groupBundle, Resources.DataTableStructuralOverview_RemoveColumns, ref nextStepNumber);
			}

			bundle["badgeCount"] = (nextStepNumber - 1);

			return bundle;
		}

		/// <summary>
		/// Visits the base with a frozen child generator, so everything beneath is built with
		/// beforeFrozenNode set.
		/// </summary>
		public JsonBundle Visit(FrozenColumnProducer producer)
		{
			var bundle = new JsonBundle();
			var overviewGenerator = CreateNewOverviewGenerator(true);
			var childBundle = producer.BaseProducer.Accept(overviewGenerator);
			// If the base already resolved to a frozen node, its bundle is reused and numbering
			// continues. Example: if the base ended at counter 3, this producer's step becomes "3.
			// Frozen". Otherwise a new Frozen node wraps the base, and its counter stays at 0.
			if(overviewGenerator.isFrozenNode)
			{
				bundle = childBundle;
				nextStepNumber = overviewGenerator.nextStepNumber;
			}
			else
			{
				SetNodeInformation(bundle, "Images/Data/EditTable/Frozen.svg", Resources.DataTableStructuralOverview_FrozenNodeTitle, producer.DocumentNodeId, false);
				bundle["children"] = new List<JsonBundle> { childBundle };
			}
			//Is frozen true and is not embedded and we should show embedded data.
			bundle["topFrozen"] = !beforeFrozenNode && !isTopEmbedded;
			// Tells any enclosing frozen or pass-through visit that this node is frozen.
			isFrozenNode = true;

			var groupBundle = AddNewGroup(bundle, producer.DocumentNodeId);
			SetCanInsertProducer(bundle, groupBundle, producer);
			AddNewStep(groupBundle, Resources.DataTableStructuralOverview_Frozen, ref nextStepNumber);

			if (producer.RemovedColumns.Any())
			{
				AddNewStep(groupBundle, Resources.DataTableStructuralOverview_RemoveColumns, ref nextStepNumber);
			}

			bundle["badgeCount"] = (nextStepNumber - 1);

			return bundle;
		}

		public JsonBundle Visit(HierarchyColumnProducer producer) => throw new InvalidOperationException($"{nameof(HierarchyColumnProducer)} is not part of a table.");

		/// <summary>
		/// Wraps one input like the transformation visit. It appends a Remove columns step that
		/// continues the input's numbering and puts the remove flags on its own group.
		/// </summary>
		public JsonBundle Visit(RemoveColumnsColumnProducer producer)
		{
			var overviewGenerator = CreateNewOverviewGenerator();
			var childBundle = producer.Producer.Accept(overviewGenerator);
			nextStepNumber = overviewGenerator.nextStepNumber;
			isFrozenNode = overviewGenerator.isFrozenNode;

			var groupBundle = AddNewGroup(childBundle, producer.DocumentNodeId);
			AddNewStep(groupBundle, Resources.DataTableStructuralOverview_RemoveColumns, ref nextStepNumber);
			SetCanInsertProducer(childBundle, groupBundle, producer);
			SetProducerRemovable(groupBundle, producer);

			childBundle["badgeCount"] = (nextStepNumber - 1);

			return childBundle;
		}

		/// <summary>
		/// Wraps one input. When the row removal was skipped, the Remove rows step gets an
		/// information message and the node gets hasInformations, unless the top is embedded.
		/// </summary>
		public JsonBundle Visit(RemoveRowsColumnProducer producer)
		{
			var overviewGenerator = CreateNewOverviewGenerator();
			var childBundle = producer.OriginalData.Accept(overviewGenerator);
			nextStepNumber = overviewGenerator.nextStepNumber;
			isFrozenNode = overviewGenerator.isFrozenNode;

			var groupBundle = AddNewGroup(childBundle, producer.DocumentNodeId);
			var resultBundle = AddNewStep(groupBundle, Resources.DataTableStructuralOverview_RemoveRows, ref nextStepNumber);
			if(producer.RemoveOperationWasSkipped)
			{
				SetStepAndNodeIndications(DataExecutionInfo.CreateInfo(Resources.DataTableStructuralOverview_RemovedRowsNotRemoved), resultBundle, childBundle);
			}

			if (producer.RemovedColumns.Any())
			{
				AddNewStep(groupBundle, Resources.DataTableStructuralOverview_RemoveColumns, ref nextStepNumber);
			}
			SetCanInsertProducer(childBundle, groupBundle, producer);
			SetProducerRemovable(groupBundle, producer);

			childBundle["badgeCount"] = (nextStepNumber - 1);

			return childBundle;
		}

		/// <summary>
		/// Source node for a data flow. A linkable flow offers all three caching behaviors,
		/// including Cached.
		/// </summary>
		public JsonBundle Visit(SourceColumnProducer producer)
		{
			var bundle = new JsonBundle();
			var dataSourceNode = producer.GetDataOverviewDataSourceNode();
			SetNodeInformation(bundle, dataSourceNode, producer.DocumentNodeId, HasEditableSettings(producer, StructuralOverviewEditType.Node));

			var dataCachingBehaviorInfos = new List<DataCachingBehaviorInfo>();
			if (producer.DataFlow.IsLinkable)
			{
				dataCachingBehaviorInfos.Add(DataCachingBehaviorInfo.Linked(producer, true));
				dataCachingBehaviorInfos.Add(DataCachingBehaviorInfo.Cached(producer));
				dataCachingBehaviorInfos.Add(DataCachingBehaviorInfo.Embedded(producer, true));
			}
			else
			{
				dataCachingBehaviorInfos.Add(DataCachingBehaviorInfo.Embedded(producer, false));
			}
			SetDataCachingInfo(bundle, dataCachingBehaviorInfos);

			SetDataLoadTimestamp(bundle, producer);
			SetRefreshEnabled(bundle, producer, () => true);
			SetReloadForEachUser(bundle, producer);
			SetProducerRemovable(bundle, producer);

			var groupBundle = AddNewGroup(bundle, producer.DocumentNodeId);
			AddNewStep(groupBundle, Localization.Format(Resources.DataTableStructuralOverview_Data, dataSourceNode.DisplayName), ref nextStepNumber);
			SetCommonImportedSourceProperties(groupBundle, producer);
			SetCanInsertProducer(bundle, groupBundle, producer);
			SetEditOnDemandEnabled(groupBundle, producer);

			var transformations = producer.DataFlow.ImmutableTransformations;
			if (HasEditableSettings(producer, StructuralOverviewEditType.Transformations))
			{
				EnableEditTransformations(groupBundle, transformations.Any(), transformations.Any());
			}

			AddTransformationSteps(producer, transformations, bundle, groupBundle);

			if (producer.RemovedColumns.Any())
			{
				AddNewStep(groupBundle, Resources.DataTableStructuralOverview_RemoveColumns, ref nextStepNumber);
			}

			bundle["badgeCount"] = (nextStepNumber - 1);

			return bundle;
		}

		/// <summary>
		/// Appends a step to the group's "steps" list and advances the caller's counter. A step at
		/// counter 0 gets no prefix, and later steps get "N. ". Example: counters 0, 1 and 2 give
		/// "Data", "1. Filter" and "2. Sort", and the counter ends at 3.
		/// </summary>
		internal static JsonBundle AddNewStep(JsonBundle group, string displayName, ref int stepNumber)
		{
			// Existing steps are copied into a new list that replaces the old value. A group
			// without steps starts an empty list.
			var steps = group.GetBundles("steps")?.ToList() ?? new List<JsonBundle>();
			var step = new JsonBundle
			{
				["displayName"] = (stepNumber > 0 ? stepNumber + ". " : string.Empty) + displayName
			};
			steps.Add(step);
			group["steps"] = steps;

			stepNumber++;

			return step;
		}

		/// <summary>
		/// Also used outside this class to mark a step as failed.
		/// </summary>
		internal static void SetStepError(JsonBundle stepBundle, string errorMessage = "")
		{
			stepBundle["hasErrors"] = true;
			stepBundle["errorMessage"] = errorMessage;
		}

		private static void SetStepWarning(JsonBundle stepBundle, string warningMessage = "")
		{
			stepBundle["hasWarnings"] = true;
			stepBundle["warningMessage"] = warningMessage;
		}

		private static void SetStepInformation(JsonBundle stepBundle, string informationMessage = "")
		{
			stepBundle["hasInformations"] = true;
			stepBundle["informationMessage"] = informationMessage;
		}

		/// <summary>
		/// Turns on transformation editing for a group and records whether there are
		/// transformations and whether all of them may be removed.
		/// </summary>
		private static void EnableEditTransformations(JsonBundle groupBundle, bool hasTransformations, bool canRemove)
		{
			groupBundle["editTransformationsAllowed"] = true;
			groupBundle["canRemoveAllTransformations"] = canRemove;
			groupBundle["hasTransformations"] = hasTransformations;
			groupBundle["transformationsEditType"] = StructuralOverviewEditType.Transformations.ToString();
		}

		/// <summary>
		/// Links the merge node with its added-data child by id, so removing one affects the other
		/// as well. The original-data child is linked back to the merge node only when it has no
		/// children of its own.
		/// </summary>
		private static void SetAdditionalNodesAffectedOnRemove(JsonBundle parentNode, JsonBundle originalChildNode, JsonBundle addedChildNode)
		{
			parentNode["additionalRemoveId"] = addedChildNode["id"];
			addedChildNode["additionalRemoveId"] = parentNode["id"];
			if (!originalChildNode.ContainsKey("children"))
			{
				originalChildNode["additionalRemoveId"] = parentNode["id"];
			}
		}

		/// <summary>
		/// Marks a node or group as removable only when the top is not embedded, the removal
		/// investigator returns null and the ManageDataTables license is on. The delete dialog
		/// message comes from a second visitor.
		/// </summary>
		private void SetProducerRemovable(JsonBundle bundle, DataColumnProducer producer)
		{
			if (!isTopEmbedded)
			{
				var supportsRemovalInvestigator = new SupportsRemovalInvestigator();
				if (producer.Accept(supportsRemovalInvestigator) == null)
				{
					if(!licenseManager.IsEnabled(LicensedFeatures.ManageDataTables))
					{
						return;
					}

					bundle["isRemovable"] = true;
					var deleteDialogResources = producer.Accept(new StructuralOverviewRemoveProducerResourcesFinder());
					bundle["deleteDialogMessage"] = deleteDialogResources.DeleteDialogMessage;
				}
			}
		}

		/// <summary>
		/// When the top is not embedded and MergeData is licensed, both the node and the group say
		/// whether rows or columns, and whether transformations, may be inserted after this
		/// producer. The node also records this producer's id as the insert target.
		/// </summary>
		private void SetCanInsertProducer(JsonBundle nodeBundle, JsonBundle groupBundle, DataColumnProducer producer)
		{
			if(!isTopEmbedded && licenseManager.IsEnabled(LicensedFeatures.MergeData))
			{
				var insertAfterInvestigator = SupportsInsertAfterInvestigator.Investigate(producer);
				nodeBundle["canInsertRowsOrColumns"] = insertAfterInvestigator.SupportsInsertRowsOrColumns;
				nodeBundle["canInsertTransformations"] = insertAfterInvestigator.SupportsInsertTransformations;
				nodeBundle["insertTargetId"] = producer.DocumentNodeId.ToString();

				groupBundle["canInsertRowsOrColumns"] = insertAfterInvestigator.SupportsInsertRowsOrColumns;
				groupBundle["canInsertTransformations"] = insertAfterInvestigator.SupportsInsertTransformations;
			}
		}

		/// <summary>
		/// False when the top is embedded. Otherwise a visitor on the producer decides for the
		/// given edit type.
		/// </summary>
		private bool HasEditableSettings(DataColumnProducer producer, StructuralOverviewEditType type) => !isTopEmbedded && producer.Accept(new StructuralOverviewIsEditableVisitor(type));

		/// <summary>
		/// Appends a group for the producer to the bundle's "groups" list and returns it so steps
		/// can be added. A node reused by wrapping producers gains one group per producer.
		/// </summary>
		private JsonBundle AddNewGroup(JsonBundle bundle, Guid producerNodeId)
		{
			var groupBundle = new JsonBundle
			{
				["id"] = producerNodeId.ToString(),
				["type"] = "producer",
			};
			if (producerNodeId == selectedGroup)
			{
				groupBundle["selected"] = true;
			}

			var groups = bundle.GetBundles("groups")?.ToList() ?? new List<JsonBundle>();
			groups.Add(groupBundle);
			bundle["groups"] = groups;
			return groupBundle;
		}

		/// <summary>
		/// Fills the common node fields for nodes with a fixed icon, resets badgeCount to 0 and
		/// records selection. A match also sets the shared selection box.
		/// </summary>
		private void SetNodeInformation(JsonBundle bundle, string iconName, string displayName, Guid producerNodeId, bool isEditable)
		{
			bundle["displayName"] = displayName;
			bundle["iconPath"] = iconName;
			bundle["isEditable"] = isEditable;
			bundle["nodeEditType"] = StructuralOverviewEditType.Node.ToString();
			bundle["type"] = "producer";
			bundle["id"] = producerNodeId;
			bundle["badgeCount"] = 0;
			if(selectedNode == producerNodeId)
			{
				anyNodeSelected.Value = true;
				bundle["selected"] = true;
			}
			else
			{
				bundle["selected"] = false;
			}
		}

		/// <summary>
		/// Same fields as the other overload, taken from a data source node. A missing display name
		/// falls back to an unknown-source text, and raw icon data is sent as Base64, or null when
		/// absent.
		/// </summary>
		private void SetNodeInformation(JsonBundle bundle, DataSourceNode dataSourceNode, Guid producerNodeId, bool isEditable)
		{
			bundle["displayName"] = dataSourceNode.DisplayName ?? Resources.DataSource_UnknownSourceDisplayName;
			bundle["iconPath"] = dataSourceNode.IconPath;
			bundle["iconData"] = dataSourceNode.IconData != null ? Convert.ToBase64String(dataSourceNode.IconData) : null;
			bundle["isEditable"] = isEditable;
			bundle["nodeEditType"] = StructuralOverviewEditType.Node.ToString();
			bundle["type"] = "producer";
			bundle["id"] = producerNodeId;
			bundle["badgeCount"] = 0;
			if(selectedNode == producerNodeId)
			{
				anyNodeSelected.Value = true;
				bundle["selected"] = true;
			}
			else
			{
				bundle["selected"] = false;
			}
		}

		/// <summary>
		/// The caching choices are written only for nodes outside frozen sections when the top is
		/// not embedded.
		/// </summary>
		private void SetDataCachingInfo(JsonBundle bundle, List<DataCachingBehaviorInfo> dataCachingBehaviorInfos)
		{
			if (!beforeFrozenNode && !isTopEmbedded)
			{
				bundle["dataCachingBehaviors"] = dataCachingBehaviorInfos.Select(info => info.GetBundle()).ToList();
			}
		}

		private void SetDataLoadingDescription(JsonBundle bundle, string description)
		{
			if (!beforeFrozenNode && !isTopEmbedded)
			{
				bundle["dataLoadingDescription"] = description;
			}
		}

		/// <summary>
		/// A timestamp with zero ticks, such as the default DateTime, is shown as unknown. Other
		/// timestamps use the culture's short date and time pattern.
		/// </summary>
		private void SetDataLoadTimestamp(JsonBundle bundle, ISourceDataProducer producer)
		{
			if (!beforeFrozenNode && !isTopEmbedded)
			{
				var ts = producer.DataLoadTimeStamp;
				if (ts.Ticks > 0)
				{
					bundle["dataLoadTimeStamp"] = ts.ToString("g", Localization.CurrentCulture);
				}
				else
				{
					bundle["dataLoadTimeStamp"] = Resources.DataLoadTimestamp_Unknown;
				}
			}
		}

		/// <summary>
		/// The enable predicate runs only after the producer and its enclosing table both allow
		/// refresh, because the &amp;&amp; operator stops evaluating once a check fails.
		/// </summary>
		private void SetRefreshEnabled(JsonBundle bundle, DataColumnProducer producer, Func<bool> enablePredicate)
		{
			if (!beforeFrozenNode && !isTopEmbedded)
			{
				bundle["refreshEnabled"] = producer.IsRefreshable(true) && producer.Context.GetAncestor<DataTable>().Producer.CanProducerBeRefreshed(producer) && enablePredicate();
			}
		}

		/// <summary>
		/// Writes the reload-for-each-user setting only for producers that allow it, outside frozen
		/// sections when the top is not embedded, and never in serverless mode.
		/// </summary>
		private void SetReloadForEachUser(JsonBundle bundle, DataColumnProducer producer)
		{
			var connectivity = producer.Context.GetService<ConnectivityService>();
			if (!beforeFrozenNode && !isTopEmbedded && producer.GetProducersThatAllowsReloadForEachUser().Contains(producer))
			{
				if(connectivity != null && connectivity.Serverless)
				{
					return;
				}

				bundle["scheduledUpdatesReloadForEachUser"] = producer.ReloadDataForEachUser;
				// The description includes a scheduling link only for users in either
				// administrator role when a server is connected. Everyone else gets the plain
				// description.
				var admin = EltenoPrincipal.Current != null && (EltenoPrincipal.Current.IsInRole(Role.Administrator) || EltenoPrincipal.Current.IsInRole(Role.SchedulingAndRoutingAdministrator));
				Uri schedulingLink = null;
				if (connectivity != null && connectivity.Server != null)
				{
					schedulingLink = new Uri(connectivity.ServerPublicUri, "/elteno/#/schedulingRouting?tabId=overview");
				}
				if (admin && schedulingLink != null)
				{
					bundle["scheduledUpdatesLink"] = Localization.Format(Resources.DataOverview_ScheduledUpdatesReloadForEachUser_DescriptionWithHref, schedulingLink.AbsoluteUri);
				}
				else
				{
					bundle["scheduledUpdatesLink"] = Resources.DataOverview_ScheduledUpdatesReloadForEachUser_Description;
				}
			}
		}

		/// <summary>
		/// Every group that calls this is marked as a source. It is marked replaceable only when
		/// the enclosing table can refresh the producer, outside frozen sections and when the top
		/// is not embedded.
		/// </summary>
		private void SetCommonImportedSourceProperties(JsonBundle bundle, DataColumnProducer producer)
		{
			bundle["isSource"] = true;

			if (!beforeFrozenNode && !isTopEmbedded && producer.Context.GetAncestor<DataTable>().Producer.CanProducerBeRefreshed(producer))
			{
				bundle["isReplaceable"] = true;
			}
		}

		/// <summary>
		/// Allows editing on-demand settings on the group when the producer's data source settings
		/// are editable.
		/// </summary>
		private void SetEditOnDemandEnabled(JsonBundle bundle, DataColumnProducer producer)
		{
			if (HasEditableSettings(producer, StructuralOverviewEditType.DataSource))
			{
				bundle["editOnDemandSettingsAllowed"] = true;
				bundle["dataSourceSettingsEditType"] = StructuralOverviewEditType.DataSource.ToString();
			}
		}

		/// <summary>
		/// Adds a credentials profile only when the producer has a connection reference that
		/// exports credentials.
		/// </summary>
		private void SetTextForCredentialsProfile(JsonBundle bundle, DataColumnProducer producer)
		{
			if (!isTopEmbedded && producer.DataConnectionReference != null && producer.DataConnectionReference.TryExportCredentials(out var info))
			{
				bundle["credentialsProfile"] = CredentialProfilesConfiguration.GenerateCredentialsProfileXml(info);
			}
		}

		/// <summary>
		/// The child shares the selection box and inherits beforeFrozenNode, which becomes true
		/// once any frozen producer is above. The child starts with a fresh step counter and frozen
		/// flag.
		/// </summary>
		private DataTableStructuralOverviewGenerator CreateNewOverviewGenerator(bool freeze = false) => new DataTableStructuralOverviewGenerator(selectedNode, selectedGroup, beforeFrozenNode | freeze, isTopEmbedded, licenseManager, anyNodeSelected);

		/// <summary>
		/// A mutable box passed by reference, so child generators can report a selection back to
		/// the root generator.
		/// </summary>
		private class Ref<T>
		{
			public T Value { get; set; }
		}
	}
}
