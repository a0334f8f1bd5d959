using System;
using System.Collections.Generic;

using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataOperations
{
	/// <summary>
	/// Represents a <see cref="DataOperation"/> supporting <see cref="DataTableDataSourceColumnProducer"/>s.
	/// </summary>
	[ApiVersion("7.10.0")]
	public sealed class DataTableDataSourceOperation : DataOperation, IHasTransformations
	{
		private readonly DataTableDataSourceColumnProducer producer;
		
		internal DataTableDataSourceOperation(DataTableDataSourceColumnProducer producer)
			: base(producer)
		{
			this.producer = producer;
		}

		/// <inheritdoc />
		public override string DisplayName => this.producer.GetDataOverviewDataSourceNode().DisplayName;
		
		/// <inheritdoc />
		public override IReadOnlyList<DataOperation> Inputs => new ImmutableList<DataOperation>(Array.Empty<DataOperation>());

		/// <summary>
		/// Gets the <see cref="DataTable"/> from which the data is taken.
		/// </summary>
		[ApiVersion("7.10.0")]
		public DataTable DataTable  => this.producer.SourceTable;

		/// <summary>
		/// Gets or sets the update behavior of this instance.
		/// </summary>
		[ApiVersion("7.10.0")]
		public DataTableDataSourceUpdateBehavior UpdateBehavior
		{
			// This cast assumes the producer's original data source is always a
			// DataTableDataSource.
			get { return ((DataTableDataSource)this.producer.DataFlow.OriginalDataSource).UpdateBehavior; }
			set
			{
				// Setting the current value returns early, so no check runs and no reload happens.
				if (value == this.UpdateBehavior)
				{
					return;
				}

				string reason = SetUpdateBehaviorNotAllowedReason(value);
				if (!string.IsNullOrEmpty(reason))
				{
					throw new InvalidOperationException(reason);
				}

				var dataFlow = this.producer.DataFlow;
				var originalDataSource = (DataTableDataSource)dataFlow.DataSource;
				var previousBehavior = originalDataSource.UpdateBehavior;
				// This changes the data source object in place before the new flow is built around
				// it.
				originalDataSource.UpdateBehavior = value;
				var newDataFlow = new DataFlow(originalDataSource, dataFlow.Transformations, dataFlow.DocumentTitle);
				switch (value)
				{
					// Automatic reloads the data now; Manual only stores the new flow and loads
					// nothing.
					case DataTableDataSourceUpdateBehavior.Automatic:
						try
						{
							EditAndRefreshSynchronously(this.producer, (p, loadSettings) => p.ReplaceDataFlowAndLoadData(newDataFlow, loadSettings, false), refreshProducer: false);
						}
						finally
						{
							// The producer still holds the old flow, so the load did not take effect.
							if (ReferenceEquals(this.producer.DataFlow, dataFlow))
							{
								originalDataSource.UpdateBehavior = previousBehavior;
							}
						}
						break;
					case DataTableDataSourceUpdateBehavior.Manual:
						this.producer.DataFlow = newDataFlow;
						break;
					default:
						throw new EnumNotImplementedException<DataTableDataSourceUpdateBehavior>(value);
				}
			}
		}

		/// <summary>
		/// Gets or sets the <see cref="DataLoadingBehavior"/> for the data operation. This controls
		/// which type of fallback behavior is used when the source data is unavailable according to the <see cref="DataLoadingBehavior"/> enumeration.
		/// </summary>
		/// <exception cref="System.InvalidOperationException">Thrown if the behavior cannot be set for this operation.</exception>
		public override DataLoadingBehavior DataLoadingBehavior
		{
			get => HasDataLoadingBehaviorCommon.GetDataLoadingBehavior(this.producer);
			set => HasDataLoadingBehaviorCommon.SetDataLoadingBehavior(this.producer, value);
		}
		
		/// <inheritdoc />
		public override bool CanSetDataLoadingBehavior(DataLoadingBehavior behavior)
		{
			return HasDataLoadingBehaviorCommon.CanSetDataLoadingBehavior(this.producer, behavior);
		}
		
		/// <summary>
		/// Gets whether <paramref name="behavior"/> is supported by <see cref="UpdateBehavior"/>.
		/// </summary>
		[ApiVersion("7.10.0")]
		public bool CanSetUpdateBehavior(DataTableDataSourceUpdateBehavior behavior)
		{
			return string.IsNullOrEmpty(this.SetUpdateBehaviorNotAllowedReason(behavior));
		}
		
		/// <summary>
		/// Gets whether the transformations can be changed for this operation.
		/// </summary>
		[ApiVersion("7.10.0")]
		public bool CanReplaceTransformations()
		{
			return HasTransformationsCommon.CanReplaceTransformations(this.producer);
		}

		/// <summary>
		/// Returns a list of the transformations for this operation.
		/// </summary>
		/// <remarks>The list is a clone of the actual transformations list.</remarks>
		[ApiVersion("7.10.0")]
		public IList<DataTransformation> GetTransformations()
		{
			return new List<DataTransformation>(this.producer.DataFlow.Transformations);
		}

		/// <summary>
		/// Replaces the current list of transformations and refreshes all the source data in this operation (including all children).
		/// Prompting will occur according to the behavior defined by the <see cref="Framework.ApplicationModel.PromptService"/> in the Context.
		/// </summary>
		[ApiVersion("7.10.0")]
		public void ReplaceTransformations(IEnumerable<DataTransformation> transformations)
		{
			Robustness.ValidateArgumentNotNull(nameof(transformations), transformations);
			HasTransformationsCommon.ThrowIfNotCanReplaceTransformations(this.producer);

			EditAndRefreshSynchronously(
				this.producer,
				(p, loadSettings) =>
					{
						var originalDataFlow = this.producer.DataFlow;
						var newDataFlow = new DataFlow(originalDataFlow.DataSource, transformations, originalDataFlow.DocumentTitle);
						return p.ReplaceDataFlowAndLoadData(
							newDataFlow,
							loadSettings,
							resetCachingBehavior: false);
					},
				refreshProducer: false);
		}

		private string SetUpdateBehaviorNotAllowedReason(DataTableDataSourceUpdateBehavior behavior)
		{
			if (behavior == this.UpdateBehavior)
				return null;
			if (behavior == DataTableDataSourceUpdateBehavior.Automatic)
			{
				if (!this.producer.IsRefreshable(true))
					return SourceCannotBeRefreshedExceptionMessage;
				// The stored-data check is skipped when the whole table is embedded, so an
				// embedded table does not fail on that rule alone.
				if (!IsTopEmbedded(this.producer) && !this.producer.IsRefreshable(false))
					return SourceCannotBeRefreshedDueToStoredDataExceptionMessage;
				if (!CanProducerPathBeRefreshed(this.producer))
					return DataOperation.CanProducerPathBeRefreshedExceptionMessage;
			}

			return null;
		}
		
		/// <summary>
		/// Unlike DataSourceOperation, NewDataWhenPossible is never offered here.
		/// </summary>
		internal override IEnumerable<DataLoadingBehavior> GetSupportedDataLoadingBehaviors()
		{
			if (this.producer.DataFlow.IsLinkable)
				yield return DataLoadingBehavior.AlwaysNewData;
			yield return DataLoadingBehavior.StoredData;
		}

		internal override T Accept<T>(IDataOperationVisitor<T> visitor)
		{
			return visitor.Visit(this);
		}
	}
}
