/*
 * An add-data output configuration that wraps exactly one item, whose action must be a
 * DataFunctionSpecificOutputAction. Its configuration and progress names come from that action.
 * Running it executes the action against the full view of the item input's loading view. It passes
 * the shared DataFunctionContextProvider along, so data function results are reported to it.
 * Mutable and immutable clones convert through MutableDataFunctionSpecificOutputConfiguration and
 * carry only the first item and the excluded flag.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Data.DataRecommendations
{
	internal class DataFunctionSpecificOutputConfiguration : AddDataOutputConfiguration
	{
		public DataFunctionSpecificOutputConfiguration(AddDataOutputConfiguration.ConfigurationItem item, bool isExcluded)
		: base(new List<AddDataOutputConfiguration.ConfigurationItem>() { item }, isExcluded, false, false, false)
		{
		}

		/// <summary>
		/// Hidden from the UI when the wrapped action is an UpdateDataAction.
		/// </summary>
		public override bool ShowInUI => !(Action is UpdateDataAction);

		/// <summary>
		/// The cast throws if the single item's action is not a DataFunctionSpecificOutputAction.
		/// </summary>
		private DataFunctionSpecificOutputAction Action => (DataFunctionSpecificOutputAction)ConfigurationItems[0].OutputAction;

		public override string ConfigurationName => Action.OutputName;

		public override string ProgressName => Action.ProgressName;

		public override MutableAddDataOutputConfiguration CreateMutableClone()
		{
			return MutableDataFunctionSpecificOutputConfiguration.CloneFromImmutable(this);
		}

		public static DataFunctionSpecificOutputConfiguration CloneFromMutable(MutableDataFunctionSpecificOutputConfiguration configuration)
		{
			return new DataFunctionSpecificOutputConfiguration(configuration.ConfigurationItems[0].CreateImmutableClone(), configuration.IsExcluded);
		}

		public override AddDataOutputExecutionResult CreateAndAttachToDocument(bool autoCreateFilters, DataFunctionContextProvider dataFunctionContextProvider)
		{
			ConfigurationItem configurationItem = this.ConfigurationItems[0];
			return configurationItem.OutputAction.Execute(configurationItem.Input, configurationItem.Input.GetLoadingView().FullView, null, null, null, dataFunctionContextProvider);
		}

		/// <summary>
		/// Rows or columns are not supported for any input index.
		/// </summary>
		protected override bool SupportsRowsOrColumns(int inputIndex)
		{
			return false;
		}
	}
}
