/*
 * Configuration that adds inputs to an existing table. It holds the table, its producer, a
 * reference-counted loading view for that producer and the target metadata. Converting from the
 * mutable form increments the loading view's reference count, and Dispose decrements it, so each
 * immutable instance owns one reference. Execution chains each item's output action, handing the
 * producer added by one item to the next.
 */
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal.Utilities;
using System.Collections.Generic;

namespace Elteno.Dxp.Data.DataRecommendations
{
	/// <summary>
	/// Add selected input into an existing table
	/// </summary>
	internal class ExistingTableOutputConfiguration : AddDataOutputConfiguration
	{
		private readonly CxxViewResult targetMetadata;
		private bool isExternal;

		private ExistingTableOutputConfiguration(DataTable dataTable, DataColumnProducer target,
			ReferenceCounted<LoadingView> targetProducerLoadingView, List<ConfigurationItem> items, bool isRecommended,
			CxxViewResult targetMetadata)
			: base(items, isExcluded: false, canAddInput: GetCanAddInput(items, dataTable), createsNewTable: false, isRecommended)
		{
			this.DataTable = dataTable;
			this.TargetProducer = target;
			this.TargetProducerLoadingView = targetProducerLoadingView;
			this.targetMetadata = targetMetadata;
			// The table's external flag is captured once and later decides whether the first input
			// may add rows or columns.
			this.isExternal = this.DataTable.IsExternal;
			this.ConfigurationName = dataTable.Name;
		}

		public override string ConfigurationName { get; }

		public override string ProgressName => this.ConfigurationName;

		private static bool GetCanAddInput(List<ConfigurationItem> items, DataTable dataTable)
		{
			// With no items, inputs can be added only to tables that are not external. Otherwise
			// the first item's import mode decides: Import or OnDemand allows more inputs, while
			// InDb does not.
			if (items.Count == 0)
				return !dataTable.IsExternal;
			var firstItem = items[0];
			return firstItem.Input.CurrentImportMode == AddDataInput.ImportMode.Import ||
					firstItem.Input.CurrentImportMode == AddDataInput.ImportMode.OnDemand;
		}

		/// <summary>
		/// The producer we are adding new data to
		/// </summary>
		public DataColumnProducer TargetProducer { get; }

		public DataTable DataTable { get; }

		/// <summary>
		/// The loading view of the target producer. Reference counted.
		/// </summary>
		public ReferenceCounted<LoadingView> TargetProducerLoadingView { get; }

		/// <summary>
		/// Information about the data schema of old and new data, as well as how to match columns
		/// in the two tables.
		/// </summary>
		public CxxViewResult TargetMetadata
		{
			get
			{
				return targetMetadata;
			}
		}

		public override MutableAddDataOutputConfiguration CreateMutableClone()
		{
			return MutableExistingTableOutputConfiguration.CloneFromImmutable(this);
		}

		/// <summary>
		/// Create configuration from a mutable version of it. Will also increase the reference count of the loading views.
		/// </summary>
		public static ExistingTableOutputConfiguration CloneFromMutable(
			MutableExistingTableOutputConfiguration configuration)
		{
			var configurationList = new List<ConfigurationItem>();
			foreach (var configItem in configuration.ConfigurationItems)
			{
				configurationList.Add(configItem.CreateImmutableClone());
			}
			var loadingView = configuration.TargetProducerLoadingView;
			// This reference belongs to the new instance and is balanced by the decrement in
			// Dispose; the mutable configuration keeps its own.
			loadingView.IncreaseReferenceCount();
			var metadata = configuration.TargetMetadata;
			return new ExistingTableOutputConfiguration(configuration.DataTable, configuration.TargetProducer,
				loadingView, configurationList, configuration.IsRecommended, metadata);
		}

		public override AddDataOutputExecutionResult CreateAndAttachToDocument(bool autoCreateFilters, DataFunctionContextProvider dataFunctionContextProvider)
		{
			// Seeding with the table's target producer makes the first item append to it.
			var executionResult = new AddDataOutputExecutionResult(DataTable, this.TargetProducer, isNewlyCreatedTable: false);
			foreach (var item in this.ConfigurationItems)
			{
				// Each Execute call gets the input's full view, the item's full view and the
				// previous LastAddedProducer, and its result feeds the next iteration. With no
				// items, the target producer is returned unchanged.
				executionResult = item.OutputAction.Execute(item.Input,
					item.Input.GetLoadingView().FullView,
					item.LoadingView.FullView,
					executionResult.LastAddedProducer,
					null,
					dataFunctionContextProvider);
			}
			return new AddDataOutputExecutionResult(DataTable, executionResult.LastAddedProducer, isNewlyCreatedTable: false);
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing)
			{
				this.TargetProducerLoadingView.DecreaseReferenceCount();
			}
		}

		protected override bool SupportsRowsOrColumns(int inputIndex)
		{
			// The first input may add rows or columns only when the table is not external; later
			// inputs follow CanAddInput.
			if (inputIndex == 0)
			{
				return !this.isExternal;
			}
			return this.CanAddInput;
		}
	}
}
