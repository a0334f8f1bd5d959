using System.Collections.Generic;
using System;

using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp;

namespace Elteno.Dxp.Data.DataOperations
{
	/// <summary>
	/// Represents a data source operation resulting from creating tables through loading data from data source through DataFlow.
	/// </summary>
	/// <remarks>
	/// <para>A <see cref="DataSourceOperation"/> is accessed without any input or condition check using the <see cref="Data.DataTable.TryGetOperation(out DataOperation)"/> method on the data table of interest.
	/// For each data source DataFlow, there is a single <see cref="DataSourceOperation"/> which is used for working with that DataFlow regardless of which DataTable used to access it.</para>
	/// </remarks>
	[ApiVersion("7.10.0")]
	public sealed class DataSourceOperation : DataOperation, IHasTransformations
	{
		private readonly SourceColumnProducer producer;
		
		internal DataSourceOperation(SourceColumnProducer producer)
			: base(producer)
		{
			this.producer = producer;
		}

		/// <inheritdoc />
		public override string DisplayName => this.producer.GetDataOverviewDataSourceNode().DisplayName;

		/// <inheritdoc />
		public override IReadOnlyList<DataOperation> Inputs => new ImmutableList<DataOperation>(Array.Empty<DataOperation>());

		/// <summary>
		/// Gets or sets the DataLoadingBehavior for the data operation. This controls which type of fallback behavior is used when the source data is unavailable according to the <see cref="DataLoadingBehavior"/> enumeration.
		/// </summary>
		public override DataLoadingBehavior DataLoadingBehavior
		{
			get => HasDataLoadingBehaviorCommon.GetDataLoadingBehavior(this.producer);
			set => HasDataLoadingBehaviorCommon.SetDataLoadingBehavior(this.producer, value);
		}

		/// <summary>
		/// Returns a copy of the <see cref="Import.DataFlow"/> for this operation.
		/// </summary>
		/// <remarks><see cref="DataFlow.DocumentTitle"/> for the returned instance is the same as the one for source column.</remarks>
		[ApiVersion("7.10.0")]
		public DataFlow GetDataFlow()
		{
			return (DataFlow)this.producer.DataFlow.Clone();
		}

		/// <summary>
		/// Replaces the current DataFlow and shares it with all source columns (represented by a <see cref="SourceColumnProducer"/>) in this table and loads data.
		/// </summary>
		/// <param name="dataFlow">The new data flow.</param>
		/// <exception cref="InvalidOperationException">Thrown if the data source of <paramref name="dataFlow"/> is a <see cref="DataTableDataSource"/>, or if the data flow cannot be replaced.</exception>
		[ApiVersion("7.10.0")]
		public void ReplaceDataFlow(DataFlow dataFlow)
		{
			// A data flow that reads from another table belongs to DataTableDataSourceOperation,
			// so it is refused here before any other check.
			if (dataFlow.OriginalDataSource is DataTableDataSource)
				throw new InvalidOperationException("The DataSource in the DataFlow cannot be a DataTableDataSource.");
			
			string reason = this.SetDataFlowNotAllowedReason();
			if (reason != null)
			{
				throw new InvalidOperationException(reason);
			}

			// The last argument is true, so existing operation identifiers are kept;
			// ReplaceTransformations passes false.
			EditAndRefreshSynchronously(this.producer, (p, loadSettings) => p.ReplaceDataFlowAndLoadData(dataFlow, loadSettings, true), refreshProducer: false);
		}

		/// <summary>
		/// Gets whether the DataFlow can be replaced.
		/// </summary>
		[ApiVersion("7.10.0")]
		public bool CanReplaceDataFlow()
		{
			return string.IsNullOrEmpty(this.SetDataFlowNotAllowedReason());
		}

		/// <summary>
		/// Unlike the transformations check, this does not require the source to be refreshable,
		/// because the new flow supplies its own data.
		/// </summary>
		private string SetDataFlowNotAllowedReason()
		{
			if (IsTopEmbedded(this.producer))
			{
				return IsTopEmbeddedExceptionMessage;
			}

			if (!CanProducerPathBeRefreshed(this.producer))
			{
				return CanProducerPathBeRefreshedExceptionMessage;
			}

			return null;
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
			// Goes through GetDataFlow, which clones the flow, so the returned list never shares
			// state with the producer.
			return new List<DataTransformation>(this.GetDataFlow().Transformations);
		}

		/// <summary>
		/// Replaces the current list of transformations and refreshes all the source data in this operation (including all children).
		/// Prompting will occur according to the behavior defined by the promptservice in the Context.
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
						// The data source and title are reused and only the transformations
						// change.
						var originalDataFlow = this.GetDataFlow();
						var newDataFlow = new DataFlow(originalDataFlow.DataSource, transformations, originalDataFlow.DocumentTitle);
						return p.ReplaceDataFlowAndLoadData(newDataFlow, loadSettings, false);
					},
				refreshProducer: false);
		}
		
		/// <inheritdoc />
		public override bool CanSetDataLoadingBehavior(DataLoadingBehavior behavior)
		{
			return HasDataLoadingBehaviorCommon.CanSetDataLoadingBehavior(this.producer, behavior);
		}

		/// <summary>
		/// Non-linkable sources offer only StoredData, because the fresher behaviors need a live
		/// link.
		/// </summary>
		internal override IEnumerable<DataLoadingBehavior> GetSupportedDataLoadingBehaviors()
		{
			// Only support "AlwaysNewData" and "NewDataWhenPossible" for linkable data sources
			if (this.GetDataFlow().IsLinkable)
			{
				yield return DataLoadingBehavior.AlwaysNewData;
				yield return DataLoadingBehavior.NewDataWhenPossible;
			}
			yield return DataLoadingBehavior.StoredData;
		}
		
		internal override T Accept<T>(IDataOperationVisitor<T> visitor)
		{
			return visitor.Visit(this);
		}
	}
}
