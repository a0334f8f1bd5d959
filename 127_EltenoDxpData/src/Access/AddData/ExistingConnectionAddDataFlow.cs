/*
 * Runs the add-data steps for a connection that already exists, in a fixed order. First comes a
 * credentials step, only when the connection must prompt. Next comes a views step when new views
 * may be added, and configuration always follows. Credentials move forward through Init and are
 * written back to the shared connection in Complete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Access.AddData
{
	internal sealed class ExistingConnectionAddDataFlow : ConnectionAddDataFlow
	{
		private readonly ManagedDataConnection dataConnection;
		private readonly DataAccessClient dataAccessClient;

		public ExistingConnectionAddDataFlow(ManagedDataConnection dataConnection, DataAccessClient dataAccessClient)
		{
			this.dataConnection = dataConnection;
			this.dataAccessClient = dataAccessClient;
		}

		/// <summary>
		/// All three conditions must hold: the connection is not linked, it supports several
		/// tables, and its data source type is among the licensed authoring adapters.
		/// </summary>
		private bool CanAddView(ManagedDataConnection dataConnection)
		{
			var dataAdapterTypeId = dataConnection.ManagedDataConnectionLink.ManagedDataSource.DataSourceLink.TypeId.Name;
			return !dataConnection.IsLinked
			       && dataConnection.ConsolidatedCapabilities.SupportsMultipleTablesPerConnection
			       && this.dataAccessClient.LicensedAuthoringAdapters.Any(factoryInfo => factoryInfo.TypeId == dataAdapterTypeId);
		}

		protected override IEnumerable<AddDataStep> StartCore()
		{
			var executionContext = new DataAdapterExecutionContext(dataConnection);
			if (dataConnection.NeedsToPromptForCredentials())
			{
				yield return new ExistingConnectionCredentialsStep(executionContext, dataConnection);
			}

			if (this.CanAddView(dataConnection))
			{
				yield return new ViewsInConnectionStep(dataConnection, Info.DataDestination);
			}
			else
			{
				// When there is no views step, the existing views must still pass validation
				// before configuration.
				ValidateAnyViewSupported(dataConnection.ManagedDataConnectionLink.VirtualJoinViews,
					dataConnection.ManagedDataConnectionLink.ExtendedDataSchema);
			}
			yield return new DataConnectionConfigurationStep(this, Info.DataDestination, dataConnection);
		}

		private class ViewsInConnectionStep : ViewModelAddDataStep<VirtualJoinViewsModel>, IDataConnectionStep, ISelectViewsStep
		{
			private readonly ManagedDataConnection dataConnection;

			public ViewsInConnectionStep(ManagedDataConnection managedDataConnection, DataDestination destination)
			{
				this.dataConnection = managedDataConnection;

				// Views already on the connection are passed as the added set, so the model starts
				// out with them.
				var addedViewsIds =
					new HashSet<Guid>(managedDataConnection.ManagedDataConnectionLink.VirtualJoinViews.Select(vjv => vjv.Id));
				Model = VirtualJoinViewsModel.Create(managedDataConnection, addedViewsIds, destination: destination);
			}

			public override void Init(AddDataStep previousStep)
			{
				// A credentials step precedes this one only when the connection had to prompt;
				// otherwise the model's credentials stay as created.
				if (previousStep is CredentialsStep credentialsStep)
				{
					Model.TransientCredentials = credentialsStep.GetTransientCredentials();
				}
			}

			/// <summary>
			/// Credentials are written back before the views are updated, so the connection carries
			/// them when its views change.
			/// </summary>
			public override void Complete()
			{
				this.dataConnection.TransientCredentials = Model.TransientCredentials;
				Model.UpdateVirtualJoinViewsForDataConnection(dataConnection);
			}

			public ManagedDataConnection GetDataConnection() => this.dataConnection;

			/// <summary>
			/// Views the model marks read-only are left out, so only views open to selection are
			/// returned.
			/// </summary>
			public IEnumerable<Guid> GetSelectedViewsIds() =>
				this.dataConnection.ManagedDataConnectionLink.VirtualJoinViews
					.Select(vjv => vjv.Id)
					.Where(id => !Model.ReadOnlyViews.Contains(id));
		}


		private class ExistingConnectionCredentialsStep : CredentialsStep, IDataConnectionStep
		{
			private readonly ManagedDataConnection dataConnection;

			public ExistingConnectionCredentialsStep(DataAdapterExecutionContext executionContext, ManagedDataConnection dataConnection)
				: base(executionContext, dataConnection.ManagedDataConnectionLink.ManagedDataSource.DataSourceLink, dataConnection.Name)
			{
				this.dataConnection = dataConnection;
			}

			/// <summary>
			/// Stores the entered credentials on the shared connection, which carries them into the
			/// later steps.
			/// </summary>
			public override void Complete()
			{
				dataConnection.TransientCredentials = GetTransientCredentials();
			}

			public ManagedDataConnection GetDataConnection() => this.dataConnection;
		}
	}
}
