using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Persistence;

namespace Elteno.Dxp.Data.DataRecommendations
{
	/// <summary>
	/// A data recommendation action for addding all input data as a single table. This is used as a fallback
	/// when none of the other <see cref="AddDataOutputAction"/> can be used.
	/// </summary>
	internal sealed class AddTableAction : AddDataOutputAction
	{
		private readonly DataManager dataManager;

		/// <summary>
		/// Creates a new <see cref="AddTableAction"/>,
		/// </summary>
		/// <param name="dataManager">The data manager.</param>
		/// <param name="confidencePercentage">The confidence given as a percentage in the range 0..100.</param>
		public AddTableAction(DataManager dataManager, ushort confidencePercentage)
			: base(confidencePercentage, AddDataOutputType.Table, dataManager.Context.GetService<CxxSession>(), dataManager.Context.GetService<GlobalMethodRegistry>(), false)
		{
			this.dataManager = dataManager;
		}

		///<inheritdoc/>
		public override bool IsDependentOnInputDataForConfigurationIssues()
		{
			// Returning false means configuration issues for this action never need to be
			// recomputed when the input data changes, because the input is passed through
			// unchanged.
			return false;
		}

		///<inheritdoc/>
		public override AddDataOutputAction CloneWithNewConfidence(ushort newConfidence)
		{
			// The clone carries no other state than the data manager, so only the confidence
			// differs from the original.
			return new AddTableAction(dataManager, newConfidence);
		}

		///<inheritdoc/>
		public override bool TryGetAddRowsOriginColumn(out string columnName)
		{
			// Not for roles
			columnName = null;
			return false;
		}

		///<inheritdoc/>
		public override bool TryGetPropertyName(DataPropertyClass propertyClass, out string propertyName)
		{
			// Not for roles
			propertyName = null;
			return false;
		}

		///<inheritdoc/>
		public override LoadingView CreateLoadingView(LoadingView input, LoadingView target, DataManager dataManager)
		{
			// A table action always adds a new table and never writes into an existing one, so a
			// target view here signals a caller error.
			Elteno.Dxp.Internal.Utilities.Robustness.Validate(target == null, "Should not have target");
			// Never takes ownership over the inputview
			return new NonOwningLoadingViewWrapper(input, dataManager.Context.GetService<IPendingViewRequestsTrackerService>());
		}

		///<inheritdoc/>
		public override AddDataOutputExecutionResult Execute(AddDataInput input, CxxViewResult inputResult, CxxViewResult actionResult, DataColumnProducer target, AddDataOutputAction.ExecuteSettings settings, DataFunctionContextProvider dataFunctionContextProvider)
		{
			Elteno.Dxp.Internal.Utilities.Robustness.Validate(target == null, "Should not have a target");

			// The whole input becomes one new table under the unique name chosen by the caller,
			// and filters are created only if the settings ask for them.
			DataTable table = input.AddDataTable(inputResult, this.dataManager, settings.NewUniqueTableName, settings.AutoCreateFilters, dataFunctionContextProvider);

			// The new table's own producer is reported as the producer of the result, since no
			// existing producer is involved.
			return new AddDataOutputExecutionResult(table, table.Producer, true);
		}

		///<inheritdoc/>
		public override Elteno.Dxp.Data.Access.AddData.AddDataValidation Validate(AddDataInput addedData, System.Collections.Generic.ICollection<IDependentComponent> targetHardDependencies, DataColumnProducer targetExistingProducer, DataManager dataManager)
		{
			// An empty validation means adding a separate table has no blocking conditions, which
			// is why this action works as the fallback.
			return new Access.AddData.AddDataValidation();
		}

		///<inheritdoc/>
		public override CxxViewResult ComputeMetadataAndConfigurationIssues(CxxViewResult input, CxxViewResult target, DataManager dataManager, out DataExecutionInfo info)
		{
			// Nothing is executed here, so the execution info is empty and the input metadata
			// passes through as a clone that the caller owns.
			info = DataExecutionInfo.CreateEmpty();

			// No changes to input
			return input.CloneUnderlyingView();
		}

		///<inheritdoc/>
		[SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "0", Justification = "The method always thows an exception.")]
		public override DataRecommendationPromptModel CreatePromptModel(DataManager dataManager, CxxViewResult originalViewResult, CxxViewResult addedViewResult, AddDataInput input)
		{
			// This action has no editable settings, so reaching any prompt path is treated as an
			// invalid operation rather than ignored.
			throw Elteno.Dxp.Internal.Utilities.ExceptionHelper.InvalidOperation("Should not show any ui for editing add data table recommendation");
		}

		///<inheritdoc/>
		[SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "0", Justification = "The method always thows an exception.")]
		public override AddDataOutputAction CloneWithNewSettings(DataRecommendationPromptModel promptControl)
		{
			throw Elteno.Dxp.Internal.Utilities.ExceptionHelper.InvalidOperation("Should not show any ui for editing add data table recommendation");
		}
	}
}
