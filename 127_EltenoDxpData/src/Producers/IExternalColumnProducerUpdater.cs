using Elteno.Dxp.Data.DataOverview;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Producers {
	/// <summary>
	/// Updates a column produced by an ExternalColumnProducer.
	/// </summary>
	internal interface IExternalColumnProducerUpdater :
		IDependentComponent, IDocumentNode {
		/// <summary>
		/// Whether Edit may be offered for this updater.
		/// </summary>
		bool IsEditable { get; }

		/// <summary>
		/// Indicates that the updater should be updated as soon as possible
		/// </summary>
		bool NeedsRefresh { get; }
		/// <summary>
		/// If this update is related to a data pool reference then the reason
		/// is specified.
		/// </summary>
		DataPoolReferenceType DataPoolReferenceType { get; }

		/// <summary>
		/// Indicates that the updater can be updated, but does not need to be updated.
		/// </summary>
		bool IsRefreshableByNeed { get; }

		/// <summary>
		/// Indicates if the updater contains all the information
		/// needed to update. If this is false calling ensureValidMethod()
		/// will rename this updater but can also might rename
		/// transformationHistory references.
		/// </summary>
		bool CanUpdate { get; }

		/// <summary>
		/// The tokens that currently will have columns produced.
		/// </summary>
		ColumnProducerContext Context { get; }


		/// <summary>
		/// Whether <see cref="DescendantCollection.IsCanonical"/> holds in the parent document node list.
		/// </summary>
		bool IsValid { get; }

		/// <summary>
		/// Indicates whether the input data should be reloaded for the purpose of rolling back transformations.
		/// </summary>
		bool RemoveOutputWhenUpdaterIsRemoved { get; }

		/// <summary>
		/// True when the updater holds transformations that GetImmutableTransformations returns.
		/// </summary>
		bool HasImmutableTransformations { get; }

		/// <summary>
		/// Get the input data additional data included into the data transformation.
		/// </summary>
		ColumnsChangedBehavior ColumnsChangedBehavior { get; }

		/// <summary>
		/// Returns the transformations for the given output producer as an immutable list, so
		/// callers cannot change them in place.
		/// </summary>
		ImmutableList<DataTransformation> GetImmutableTransformations(ExternalColumnProducer outputProducer);

		/// <summary>
		/// Returns a collection of <see cref="DataTransformationNotification"/>s, i.e. warnings and errors and
		/// information about the most recent attempt to execute the input data transformations.
		/// If no transformations has been executed, i.e. no notifications have been created or a call to this method
		/// has been done before anything has been executed, this method will return an empty dictionary.
		/// If the execution was successful, the collection will contain one item with <see cref="DataTransformationStatus.Success"/>.
		/// Throws <see cref="ArgumentException"/> if supplied property is not supported.
		/// </summary>
		/// <param name="outputProducer">The ExternalColumnProducer to get notifications for.</param>
		/// <returns>A collection of <see cref="DataTransformationNotification"/>s.</returns>
		System.Collections.Generic.IDictionary<System.Guid, DataExecutionInfo> GetTransformationNotifications(ExternalColumnProducer outputProducer);

		/// <summary>
		/// Swaps in a new list of transformations for the output producer; copyNotifications keeps
		/// the notifications of the current ones.
		/// </summary>
		void ReplaceTransformations(ExternalColumnProducer outputProducer, System.Collections.Generic.IEnumerable<DataTransformation> transformations, bool copyNotifications);

		/// <summary>
		/// Node for this updater in the data overview.
		/// </summary>
		DataSourceNode GetDataOverviewDataSourceNode();

		/// <summary>
		/// Starts an edit; the result tells whether anything changed.
		/// </summary>
		bool Edit();

		/// <summary>
		/// Returns a list of selections that are used by the updater, i.e. selections that will be applied on the data.
		/// </summary>
		System.Collections.Generic.IList<DataSelection> GetUsedSelections();

		/// <summary>
		/// Runs the update and returns the prompt requests it needs; continuation supplies the
		/// requests for the steps that follow.
		/// </summary>
		System.Collections.Generic.IEnumerable<PromptRequest> Execute(System.Func<System.Collections.Generic.IEnumerable<PromptRequest>> continuation);

		/// <summary>
		/// Generates a history of data transformations that were performed as part of the update
		/// </summary>
		DataHistoryBuilder GenerateDataHistory();

		/// <summary>
		/// Gets a trigger that activates when NeedsRefresh is changed
		/// </summary>
		Elteno.Dxp.Framework.DocumentModel.Trigger GetNeedsRefreshTrigger();

		/// <summary>
		/// Gets a trigger that activates when IsRefreshable is changed
		/// </summary>
		Elteno.Dxp.Framework.DocumentModel.Trigger GetIsRefreshableByNeedTrigger();

		/// <summary>
		/// Returns a list of prompt requests if any. 
		/// May contain duplicate requests that are all necessary.
		/// The caller should filter the requests.
		/// </summary>
		/// <param name="tableName">The table name.</param>
		/// <param name="tableId">The table Id.</param>
		/// <param name="dataLoadSettings">The current data load settings.</param>
		System.Collections.Generic.IEnumerable<PromptRequest> GetAllDataConnectionPromptRequests(
			string tableName, System.Guid? tableId, DataLoadSettings dataLoadSettings);

		/// <summary>
		/// Subscribes to streaming() data sources,
		/// Whenever this updater has streaming() enabled queries it will detect
		/// when new data is created in its transformations and fire triggers designed to
		/// handle streaming data, see StreamingAvailableEvents for a list of listenable events.
		/// </summary>
		StreamingSubscriptionHandle SubscribeToStreamingData();

		/// <summary>
		/// Gets a trigger that will be signalled if there's new data inside one or more streaming() data sources
		/// </summary>
		Trigger GetStreamingDataTrigger();

		/// <summary>
		/// Determines whether the updater is awaiting new data from one or more streaming() data sources
		/// </summary>
		bool IsAwaitingStreamingData();

		/// <summary>
		/// Gets a trigger that an event filter node may bind to in order to be notified when the node settings have changed.
		/// </summary>
		Trigger GetSettingsTrigger();
	}
}
