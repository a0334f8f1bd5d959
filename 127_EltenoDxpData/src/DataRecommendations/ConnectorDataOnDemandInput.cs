/*
 * Wraps a connector's virtual join view as an on-demand data input. Create builds on-demand
 * metadata from the table schema, registers a virtual join view with the data manager's on-demand
 * registry, and hands both to the base class with manual refresh. The connection, view id, schema
 * and prompt collection id are kept in fields. They let the input rebuild itself on restart, turn
 * into an imported or linked connector input, and load distinct values from the same connection
 * and schema.
 */
using System;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.OnDemand;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal.Utilities;
using System.Linq;

namespace Elteno.Dxp.Data.DataRecommendations
{
	/// <summary>
	/// Data input representing data on-demand from a library based connector.
	/// </summary>
	internal class ConnectorDataOnDemandInput : DataOnDemandInput
	{
		private readonly ManagedDataConnection dataConnection;
		/// <summary>
		/// Passed into each rebuilt view and each converted input, so prompts stay tied to the same
		/// collection.
		/// </summary>
		private readonly Guid promptCollectionId;
		private readonly Guid virtualJoinViewId;
		private readonly DataTableSchema tableSchema;

		private ConnectorDataOnDemandInput(OnDemand.DataOnDemand dataOnDemand,
			DataOnDemandMetadata metadata,
			DataTableRefreshMode refreshMode,
			Guid promptCollectionId,
			DataTableSchema tableSchema,
			string displayName,
			string suggestedTableName,
			DataManager dataManager,
			CxxSession session,
			GlobalMethodRegistry globalMethodRegistry,
			ManagedDataConnection dataConnection,
			Guid virtualJoinViewId, SupportedImportCapabilities supportedImportCapabilities)
			: base(dataOnDemand, metadata, refreshMode, displayName, suggestedTableName, dataManager, session, globalMethodRegistry, supportedImportCapabilities)
		{
			this.promptCollectionId = promptCollectionId;
			this.dataConnection = dataConnection;
			this.virtualJoinViewId = virtualJoinViewId;
			this.tableSchema = tableSchema;
		}

		/// <summary>
		/// Creates a new input with <see cref="Kind"/> <see cref="AddDataInput.KType.OnDemand"/> for a library based connector,
		/// backed by an on-demand expression.
		/// </summary>
		/// <param name="dataConnection">The data connection.</param>
		/// <param name="virtualJoinViewId">The view id for virtual join statements.</param>
		/// <param name="tableSchema">Metadata on the table schema.</param>
		/// <param name="promptCollectionId">The collection id of prompts.</param>
		/// <param name="dataManager">The data manager to use.</param>
		/// <param name="session">The cxx session to use.</param>
		/// <param name="globalMethodRegistry">The global method registry to use.</param>
		/// <param name="displayName">The display name.</param>
		/// <param name="suggestedTableName">The suggested table name.</param>
		/// <returns>A connector on-demand input.</returns>
		public static ConnectorDataOnDemandInput Create(ManagedDataConnection dataConnection,
			Guid virtualJoinViewId,
			DataTableSchema tableSchema,
			Guid promptCollectionId,
			DataManager dataManager, CxxSession session, GlobalMethodRegistry globalMethodRegistry,
			string displayName,
			string suggestedTableName, SupportedImportCapabilities supportedImportCapabilities)
		{
			DataOnDemandMetadata dataOnDemandMetadata = DataOnDemandMetadata.CreateFromConnector(tableSchema);
			// The new view starts with empty default settings. The true argument sits in the slot
			// that a restart fills with the current AllowCaching flag.
			OnDemand.DataOnDemand dataOnDemand = dataManager.DataOnDemand.AddConnectorImportVirtualJoinView(dataOnDemandMetadata, dataConnection, virtualJoinViewId, new DataOnDemandSettings(), true, promptCollectionId);
			return new ConnectorDataOnDemandInput(dataOnDemand, dataOnDemandMetadata, DataTableRefreshMode.Manual, promptCollectionId, tableSchema, displayName, suggestedTableName, dataManager, session, globalMethodRegistry, dataConnection, virtualJoinViewId, supportedImportCapabilities);
		}

		/// <inheritdoc/>
		protected override IDataOnDemandDistinctValuesLoader CreateDistinctValuesLoader()
		{
			// Distinct values are loaded through the stored connection and schema.
			return new ConnectorDistinctValuesLoader(dataConnection, tableSchema);
		}

		///<inheritdoc/>
		public override bool TryGetOnDemandWarning(out string warning)
		{
			// A required parameter with no defined prompt and no setting value cannot be filled in
			// later. This check runs first, so its warning takes priority over the empty-settings
			// warnings below.
			if (Metadata.Parameters.Any(p => p.Required && !p.HasDefinedPrompt && DataOnDemand.Settings[p] == null))
			{
				warning = Properties.Resources.LoadOnDemandWarning_MissingRequiredParameters;
				return true;
			}

			// With no settings applied, a warning is always returned. Its wording depends on how
			// many prompted parameters still have no value.
			if (DataOnDemand.Settings.Count == 0)
			{
				// Check if there are prompted parameters with no default value
				int numMissing = Metadata.Parameters.Count(p => p.HasDefinedPrompt && DataOnDemand.Settings[p] == null);
				// For example, two prompted parameters without a setting give numMissing 2, which
				// is formatted into the prompt-specific message. With none, the generic
				// no-parameters message is used.
				warning = numMissing > 0 ? Localization.Format(Properties.Resources.LoadOnDemandWarning_NoParametersAppliedWithPromptsFromConnection, numMissing) : Properties.Resources.LoadOnDemandWarning_NoParametersApplied;
				return true;
			}

			warning = null;
			return false;
		}

		/// <inheritdoc/>
		protected override AddDataInput CreateWithNewImportModeCore(AddDataInput.ImportMode newImportMode, bool isRestart)
		{
			if (isRestart)
			{
				// A restart must keep the current mode. It registers a fresh virtual join view
				// from the same connection and view id, carrying over the current settings,
				// caching flag and refresh mode, instead of reusing the existing on-demand object.
				Robustness.Validate(newImportMode == this.CurrentImportMode, "Expected current import mode for restart");
				return new ConnectorDataOnDemandInput(this.DataManager.DataOnDemand.AddConnectorImportVirtualJoinView(Metadata, this.dataConnection, this.virtualJoinViewId, this.DataOnDemand.Settings, this.DataOnDemand.Implementation.FunctionDefinition.AllowCaching, this.promptCollectionId), Metadata, this.RefreshMode, this.promptCollectionId, this.tableSchema, DisplayName, SuggestedTableName, this.DataManager, this.Session, this.GlobalMethodRegistry, dataConnection, virtualJoinViewId, SupportedImportCapabilities);
			}

			switch (newImportMode)
			{
				// Converting to another mode builds a different input type from the view id,
				// schema, prompt collection and connection. The on-demand settings of this input
				// are not passed on.
				case ImportMode.Import: // Uncached -> Cached
					return new ConnectorImportInput(this.virtualJoinViewId, this.tableSchema, promptCollectionId, this.DataManager, DisplayName, SuggestedTableName, this.dataConnection, this.Session, this.GlobalMethodRegistry, SupportedImportCapabilities);
				case ImportMode.InDb: // Uncached -> Linked
					return new ConnectorInDbInput(virtualJoinViewId, tableSchema, promptCollectionId, DataManager, Session, GlobalMethodRegistry, DisplayName, SuggestedTableName, dataConnection, SupportedImportCapabilities);
				// Without a restart, any mode other than Import or InDb throws.
				default:
					throw new NotImplementedException();
			}
		}
	}
}
