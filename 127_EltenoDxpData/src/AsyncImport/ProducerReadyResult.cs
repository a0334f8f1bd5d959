/*
 * Holds a finished view result together with the transformations applied to it and the execution
 * notifications gathered while loading. The static factories build instances. The
 * registered-properties variants walk the loading view's transformation chain, rebuild every
 * column's properties through the property registry on the application thread, and assemble the
 * notifications. The no-properties variants wrap the view as it is. Callers then read the view
 * directly, take a cloned view, or register a cloned view in the data pool under a fresh id. Two
 * static helpers keep an undoable map from transformation id to notification in step with a
 * transformation list.
 */
namespace Elteno.Dxp.Data.AsyncImport
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Framework.ApplicationModel;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.ImmutableCollections;
	using Elteno.Dxp.Data.Collections;
	using Elteno.Dxp.Data.Computations;
	using Elteno.Dxp.Data.Cxx;
	using Elteno.Dxp.Data.DataProperties;
	using Elteno.Dxp.Data.Persistence;
	using Elteno.Dxp.Internal.JetBrainsAnnotations;
	using Elteno.Dxp.Internal.Utilities;
	using ColumnFactory = Elteno.Dxp.Data.ColumnFactory;

	internal class ProducerReadyResult
	{
		private readonly CxxViewResult resultView;
		private readonly List<DataTransformation> transformations;
		private readonly DataManager dataManager;

		public List<DataExecutionInfo> TransformationExecutionInfo { get; }
		public DataExecutionInfo MainExecutionInfo { get; }

		public List<DataExecutionInfo> NotificationServiceInformation { get; }

		private ProducerReadyResult(
			CxxViewResult resultView,
			DataExecutionInfo mainExecutionInfo,
			List<DataTransformation> transformations,
			List<DataExecutionInfo> transformationExecutionInfo,
			List<DataExecutionInfo> notificationServiceInformation,
			DataManager dataManager)
		{
			this.resultView = resultView;
			this.MainExecutionInfo = mainExecutionInfo;

			// Stores the Clone() result of each transformation in a new list, so later additions
			// to or removals from the caller's list do not affect this instance.
			this.transformations = transformations.Select(t => t.Clone()).ToList();
			this.TransformationExecutionInfo = transformationExecutionInfo;
			this.NotificationServiceInformation = notificationServiceInformation;
			this.dataManager = dataManager;
		}

		public List<DataTransformation> GetClonedTransformations()
		{
			// Clones again on every call and returns a new list, so the stored list is never
			// handed out.
			return this.transformations.Select(t => t.Clone()).ToList();
		}

		public bool HasTransformations => this.transformations.Any();

		internal string AddClonedViewToDataPool()
		{
			// A fresh GUID string becomes the producer item's id and is returned so the caller can
			// refer to the item. The pool receives a clone, while resultView stays for GetView and
			// GetClonedView.
			String viewId = Guid.NewGuid().ToString();
			DataItem dataItem = new DataItem(this.resultView.CloneUnderlyingView(), new UniqueProducerContext());
			ProducerItem producerItem = new ProducerItem(viewId, dataItem);
			this.dataManager.Context.GetService<DataPool>().RestoreProducerItem(producerItem, dataManager.WritableDataSectionKey);
			return viewId;
		}

		internal CxxViewResult GetClonedView()
		{
			return this.resultView.CloneUnderlyingView();
		}

		internal CxxViewResult GetView()
		{
			return this.resultView;
		}

		internal static void UpdateTransformationNotifications(
			UndoableDictionary<Guid, DataExecutionInfo> transformationToNotifications,
			IList<DataExecutionInfo> transformationNotifications,
			IList<DataTransformation> immutableTransformations)
		{
			// The two lists are paired by position, so they must have equal length. For example,
			// transformations [A, B] with notifications [n1, n2] give {A.Id: n1, B.Id: n2}.
			// Dictionary.Add throws if two transformations share an Id.
			Robustness.Validate(transformationNotifications.Count == immutableTransformations.Count, "Transformation notifications out of sync");

			Dictionary<Guid, DataExecutionInfo> map = new Dictionary<Guid, DataExecutionInfo>();

			for (int i = 0; i < transformationNotifications.Count; i++)
			{
				map.Add(immutableTransformations[i].Id, transformationNotifications[i]);
			}

			transformationToNotifications.ReplaceAll(map);
		}

		internal static void CopyTransformationNotifications(
			UndoableDictionary<Guid, DataExecutionInfo> transformationToNotifications,
			IList<DataTransformation> oldTransformations,
			IList<DataTransformation> updatedTransformations)
		{
			if (oldTransformations.Count != updatedTransformations.Count)
			{
				//We are no longer able to match the transformations to the notifications, so we just end discard the notifications
				return;
			}

			if (oldTransformations.Count != transformationToNotifications.Count)
			{
				//Notification are out of sync
				return;
			}

			// Collects the old notifications in old-transformation order; if any old Id has no
			// entry, the method returns and the map stays unchanged. The list is then re-keyed by
			// position onto the updated transformations. For example, old [A, B] mapped to [n1,
			// n2] with updated [A', B'] yields {A'.Id: n1, B'.Id: n2}.
			List<DataExecutionInfo> transformationNotifications = new List<DataExecutionInfo>();
			foreach (DataTransformation dataTransformation in oldTransformations)
			{
				if (!transformationToNotifications.TryGetValue(dataTransformation.Id, out DataExecutionInfo? dataTransformationNotification))
				{
					return;
				}

				transformationNotifications.Add(dataTransformationNotification);
			}

			UpdateTransformationNotifications(transformationToNotifications, transformationNotifications, updatedTransformations);
		}

		internal static ProducerReadyResult CreateWithRegisteredProperties(
			CxxViewResult view,
			LoadingView loadingView,
			DataManager dataManager)
		{
			// The title creator returns null, so columns get no document title and the title
			// output is discarded.
			return CreateWithRegisteredPropertiesCore(view, loadingView, dataManager, _ => null, out _);
		}

		internal static ProducerReadyResult CreateWithNoProperties(
			CxxViewResult view,
			DataManager dataManager)
		{
			// The main info is empty and there are no transformations or notifications.
			return new ProducerReadyResult(view, DataExecutionInfo.CreateEmpty(), new List<DataTransformation>(), new List<DataExecutionInfo>(),
				new List<DataExecutionInfo>(), dataManager);
		}

		internal static ProducerReadyResult CreateWithNoProperties(
			CxxViewResult view,
			LoadingView loadingView,
			DataManager dataManager)
		{
			// The loading view's execution info serves as both the main info and the single
			// notification.
			return new ProducerReadyResult(view, loadingView.DataExecutionInfo, new List<DataTransformation>(),
					new List<DataExecutionInfo>(),
					new List<DataExecutionInfo>() { loadingView.DataExecutionInfo }, dataManager);
		}

		internal static ProducerReadyResult CreateForDataFunctionWithRegisteredProperties(
			DataFunctions.DataFunctionImpl dataFunctionImpl,
			CxxViewResult view,
			LoadingView loadingView,
			DataManager dataManager)
		{
			return CreateWithRegisteredPropertiesCore(view, loadingView, dataManager, _ => dataFunctionImpl.Name, out _);
		}

		internal static ProducerReadyResult CreateForDataSourceWithRegisteredProperties(DataSource input, CxxViewResult view,
			LoadingView loadingView, DataManager dataManager, out string? documentTitle)
		{
			// Only this variant passes the computed title back to the caller through
			// documentTitle.
			return CreateWithRegisteredPropertiesCore(view, loadingView, dataManager,
				transformations => DataFlowBuilder.CreateDocumentTitle(input, transformations),
				out documentTitle);
		}

		private static ProducerReadyResult CreateWithRegisteredPropertiesCore(
			CxxViewResult view,
			LoadingView loadingView,
			DataManager dataManager,
			[InstantHandle] Func<List<DataTransformation>, string?> documentTitleCreator,
			out string? documentTitle)
		{
			// Must run on the application thread; the registry, session and method registry all
			// come from the data manager's context.
			ApplicationThread.ValidateCurrentThreadIsApplicationThread();

			DataPropertyRegistry registry = dataManager.Properties;
			CxxSession session = dataManager.Context.GetService<CxxSession>();
			GlobalMethodRegistry globalMethodRegistry = dataManager.Context.GetService<GlobalMethodRegistry>();

			List<DataTransformation> transformations = new List<DataTransformation>();
			List<DataExecutionInfo> transformationNotifications = new List<DataExecutionInfo>();

			List<TransformationLoadingView> transformationLoadingViews = loadingView.GetTransformations();
			LoadingView sourceLoadingView = loadingView;

			// Collects transformations and their notifications in the order GetTransformations
			// returns them. sourceLoadingView becomes the Input of the first element; when the
			// list is empty it stays the passed loadingView.
			foreach (TransformationLoadingView transformationLoadingView in transformationLoadingViews)
			{
				transformations.Add(transformationLoadingView.Transformation);
				transformationNotifications.Add(transformationLoadingView.DataExecutionInfo);
				if (ReferenceEquals(transformationLoadingView, transformationLoadingViews[0]))
				{
					sourceLoadingView = transformationLoadingView.Input;
				}
			}

			// The title is computed only once the full transformation list is known, and it is fed
			// into every column's properties below.
			documentTitle = documentTitleCreator(transformations);

			// One report is shared by every column property construction and by the result
			// property registration, then turned into a notification.
			PartialDataLoadReport report = new PartialDataLoadReport();

			List<string> columnNames = new List<string>();
			List<ImmutableDataColumnProperties> columnProperties = new List<ImmutableDataColumnProperties>();
			IDataPropertyContainer? standardProperties = registry.GetStandardProperties();

			ImmutableListBuilder<ColumnOrigin> newColumnOriginsHandlerBuilder = new ImmutableListBuilder<ColumnOrigin>(Array.Empty<ColumnOrigin>());

			foreach (CxxDataColumn cxxDataColumn in view.Columns)
			{
				// Column names are trimmed and Unicode-normalized to the default form C, so "
				// Sales " becomes "Sales".
				columnNames.Add(cxxDataColumn.Properties.Name.Trim().Normalize());

				WrappedPropertyContainer newContainer = ColumnFactory.ConstructProperties(cxxDataColumn.Properties, standardProperties,
					documentTitle,
					registry, true, report);
				columnProperties.Add(new ImmutableDataColumnProperties(newContainer));

				newColumnOriginsHandlerBuilder.Add(cxxDataColumn.ColumnOrigin);
			}

			// Rebuilds the view with the original view name, table id and column ids but with the
			// new names, properties and origins, and with no info or error codes.
			CxxCreateViewResult newView = new CxxCreateViewResult(view.View.ViewName, view.TableId, new ImmutableList<string>(columnNames),
				view.View.ColumnIds, new ImmutableList<ImmutableDataColumnProperties>(columnProperties), newColumnOriginsHandlerBuilder.Build(),
				CxxQueryExecutionInfoCodes.None, CxxQueryExecutionErrorCodes.None);

			// Copies the input's result properties, then registers them with the same report,
			// converting values where needed.
			ResultProperties newResultProperties = new ResultProperties(view.ResultProperties, false);
			registry.ConvertValuesAndRegisterResultPropertiesIfNecessary(newResultProperties, true, true, report);

			CxxViewResult registeredView = new CxxViewResult(newView, newResultProperties, session,
				globalMethodRegistry, false, view.JoinMappingColumnId, view.JoinMappingOrigin);

			// Notification order is fixed: the source view's info, then the property report, then
			// one entry per transformation. With two transformations the list holds four entries.
			DataExecutionInfo mainExecutionInfo = sourceLoadingView.DataExecutionInfo;
			List<DataExecutionInfo> notificationServiceInformation = new List<DataExecutionInfo>();
			notificationServiceInformation.Add(mainExecutionInfo);
			notificationServiceInformation.Add(DataExecutionInfo.Create(report));
			notificationServiceInformation.AddRange(transformationNotifications);

			return new ProducerReadyResult(registeredView, mainExecutionInfo,
				transformations,
				transformationNotifications, notificationServiceInformation, dataManager);
		}
	}
}
