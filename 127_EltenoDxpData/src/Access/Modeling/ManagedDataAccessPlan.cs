namespace Elteno.Dxp.Data.Access.Modeling
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.Serialization;
	using Elteno.Dxp.Framework.ApplicationModel;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.Library;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal.Utilities;

	/// <summary>
	/// Represents a managed data access plan.
	/// </summary>
	[PersistenceVersion(12, 0)]
	[ExcludeSubtreeFromState]
	[Serializable]
	internal sealed class ManagedDataAccessPlan : DocumentNode
	{
		private readonly ManagedDataConnectionCollection dataConnections;

		/// <summary>
		/// Initializes a new instance of the <see cref="ManagedDataAccessPlan"/> class from serialized data.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> to populate with data.</param>
		/// <param name="context">The destination for this serialization.</param>
		public ManagedDataAccessPlan(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// This must read the same property name that GetObjectData writes, or the connections
			// are lost on reload.
			this.DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.DataConnections, out this.dataConnections);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ManagedDataAccessPlan"/> class.
		/// </summary>
		public ManagedDataAccessPlan()
		{
			this.CreateReadOnlyProperty(PrivatePropertyNames.DataConnections, new ManagedDataConnectionCollection(), out this.dataConnections);
		}

		/// <summary>
		/// Gets the discrete set of managed data connections for this data access plan.
		/// </summary>
		public ManagedDataConnectionCollection DataConnections
		{
			get { return this.dataConnections; }
		}

		/// <summary>
		/// Call this method after the limited load phase to update the data access plan.
		/// </summary>
		public void UpdateAfterLoad(DataAccessPlan accessPlan)
		{
			// All per-connection updates run inside one internal transaction, so they are applied
			// as a single change.
			this.InternalTransaction(() =>
				{
					foreach (var connection in this.DataConnections)
					{
						var guid = connection.Id;
						// Each connection is matched to its counterpart in the given plan by its
						// Id.
						connection.UpdateAfterLoad(accessPlan.GetDataConnection(guid));
					}
				});
		}

		/// <summary>
		/// Checks version of linked data connections stored in the visualization against current version in library.
		/// </summary>
		public void SynchronizeWithLibraryDuringLoad(List<Action> actionsToPerformBeforeLoadingOnDemand)
		{
			var connectivityService = this.Context.GetService<ConnectivityService>();
			var notificationService = this.Context.GetService<NotificationService>();
			// A missing connectivity service is treated the same as being offline, so the library
			// is never contacted and the linked connections keep their stored versions.
			if (connectivityService == null || !connectivityService.IsOnline)
			{
				var hasIssuedNotification = false;
				foreach (var connection in this.DataConnections)
				{
					if (connection.IsLinked || connection.ManagedDataConnectionLink.ManagedDataSource.IsLinked)
					{
						// Only one warning is raised per load, however many linked connections are
						// found; the flag keeps later matches from adding duplicates.
						if (!hasIssuedNotification)
						{
							notificationService.AddWarningNotification(Elteno.Dxp.Data.Properties.Resources.DataConnectionsOfflineOutOfDateTitle, Elteno.Dxp.Data.Properties.Resources.DataConnectionsOfflineOutOfDateSummary, string.Empty);
							hasIssuedNotification = true;
						}

						// Credentials are stripped from every linked connection, not only the
						// first one that triggered the warning.
						connection.ManagedDataConnectionLink.ManagedDataSource.RemoveEmbeddedCredentials();
					}
				}

				// Returns before the library manager and data access client are resolved, so
				// neither service is needed while offline.
				return;
			}

			var libraryManager = this.Context.GetService<LibraryManager>().InternalLibraryManager;
			var client = this.Context.GetService<DataAccessClient>();
			// Connections are synchronized without refreshing their data, so the load does not
			// fetch data at this point.
			DataConnectionSyncOptions SyncOptions = DataConnectionSyncOptions.NoDataRefresh;
			foreach (var connection in this.DataConnections)
			{
				// Synchronization at load time must not ask the user anything; any prompt request
				// it returns fails validation.
				Robustness.Validate(
					!connection.SynchronizeWithLibraryDuringLoad(notificationService, libraryManager, client, SyncOptions, actionsToPerformBeforeLoadingOnDemand).Any(),
					"There should not be any prompt requests.");
			}
		}

		/// <summary>
		/// Returns the Library dependency.
		/// </summary>
		internal HashSet<Guid> GetLibraryDependencies()
		{
			var linkDependency = new HashSet<Guid>();
			foreach (var connection in this.DataConnections)
			{
				var connectionLink = connection.GetLibraryDependency();
				// Connections without a library dependency report Guid.Empty and are left out, so
				// an empty set means nothing here depends on the library.
				if (!connectionLink.Equals(Guid.Empty))
				{
					// The set keeps each library item once even when several connections share it.
					linkDependency.Add(connectionLink);
				}
			}

			return linkDependency;
		}

		/// <summary>
		/// Create the data access plan.
		/// </summary>
		internal DataAccessPlan CreateDataAccessPlan()
		{
			return new DataAccessPlan(this.dataConnections.CreateImmutableDataConnectionList());
		}

		/// <summary>
		/// When overridden in a derived class, populates a <see cref="SerializationInfo"/> with the data needed to serialize the target object.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> to populate with data.</param>
		/// <param name="context">The destination (see <see cref="StreamingContext"/>) for this serialization.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			this.SerializeReadOnlyProperty(info, context, PrivatePropertyNames.DataConnections, this.dataConnections);
		}

		/// <summary>
		/// Defines the names of the properties exposed by document connection.
		/// </summary>
		public abstract new class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// For internal use.
			/// </summary>
			protected PropertyNames()
			{
			}
		}

		/// <summary>
		/// Defines private names of the properties supported by the ManagedDataAccessPlan class
		/// </summary>
		private new abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			protected PrivatePropertyNames()
			{
			}

			/// <summary>
			/// Property identifier for the DataConnections property.
			/// </summary>
			public static readonly PropertyName DataConnections = CreatePropertyName("DataConnections");
		}
	}
}
