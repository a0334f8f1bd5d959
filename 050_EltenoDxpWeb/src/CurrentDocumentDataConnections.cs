/*
 * Tracks the current document's data connections whose adapter type is licensed and enabled, and
 * serves them to the web UI as JSON items. OnChangedCore rebuilds the list when connections are
 * added or removed or when a connection's DataConnection property changes.
 * OpenIfExistingConnection takes an item's method and args back and starts an add-data flow for
 * the connection with that id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Elteno.Dxp.Application;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web {

	internal sealed class CurrentDocumentDataConnections : CurrentDocumentData {

		private static readonly ILog Logger = LogManager.GetLogger(typeof(CurrentDocumentDataConnections));

		/// <summary>
		/// The list is only ever swapped as a whole in OnChangedCore; the field is volatile so
		/// readers on other threads see the latest reference.
		/// </summary>
		private volatile ImmutableList<ExistingConnection> existingConnections = new ImmutableList<ExistingConnection>(Array.Empty<ExistingConnection>());

		public CurrentDocumentDataConnections(AnalysisApplication analysisApplication) : base(analysisApplication) { }

		/// <summary>
		/// A null connectorTypeId returns every tracked connection; otherwise only connections
		/// whose adapter type name matches exactly are returned.
		/// </summary>
		public List<JsonBundle> GetExistingConnectionsJson(bool includeFileTypeDescription, string connectorTypeId = null) {
			return existingConnections.Where(c => connectorTypeId == null || c.TypeId.Name == connectorTypeId).Select(c => c.ToJson(includeFileTypeDescription)).ToList();
		}

		/// <summary>
		/// Any method other than OpenFromExistingConnection (ordinal comparison) is ignored; args
		/// must be a Guid string such as the one ToJson puts under "args", or Guid.Parse throws.
		/// </summary>
		public void OpenIfExistingConnection(AddDataEngine addDataEngine, string method, string args) {
			if ("OpenFromExistingConnection".Equals(method, StringComparison.Ordinal)) {
				if (TryGetConnection(Guid.Parse(args), out var connection)) {
					var dataAccessClient = AnalysisApplication.RequireService<DataAccessClient>();
					addDataEngine.StartFlow(new ExistingConnectionAddDataFlow(connection, dataAccessClient), null);
				} else {
					Logger.Warn("Could not find connection in the document.");
				}
			}
		}

		protected override void OnChangedCore() {
			List<ExistingConnection> newExistingConnections = new List<ExistingConnection>();
			DataManager dataManager = AnalysisApplication.Document?.Data;
			if (dataManager != null) {
				// The dictionary is keyed by adapter type id, and ToDictionary throws if two
				// licensed adapters share one.
				Dictionary<string, DataAdapterFactoryInfo> licensedFactories = AnalysisApplication.RequireService<DataAccessClient>().LicensedAdapters.ToDictionary(a=>a.TypeId,a=>a);
				foreach (ManagedDataConnection connection in dataManager.ManagedDataAccessPlan.DataConnections) {
					// Connections whose adapter type is unlicensed, or licensed but disabled, are
					// left out.
					if (licensedFactories.TryGetValue(connection.ManagedDataConnectionLink.ManagedDataSource.DataSourceLink.TypeId.Name, out var factoryInfo) && factoryInfo.IsEnabled) {
						newExistingConnections.Add(new ExistingConnection(connection));
					}
				}
			}
			// The list is assigned even with no document open, which leaves it empty.
			existingConnections = new ImmutableList<ExistingConnection>(newExistingConnections);
		}

		/// <summary>
		/// Refreshes on changes to the collection's items and on changes to the DataConnection
		/// property of any connection in it.
		/// </summary>
		protected override Trigger CreateTrigger(Document analysisDocument) {
			ManagedDataConnectionCollection connectionCollection = analysisDocument.Data.ManagedDataAccessPlan.DataConnections;
			return Trigger.CreateCompositeTrigger(Trigger.CreatePropertyTrigger(connectionCollection, ManagedDataConnectionCollection.PropertyNames.Items), Trigger.CreateSubTreeTrigger(connectionCollection, typeof(ManagedDataConnection), ManagedDataConnection.PropertyNames.DataConnection));
		}

		private bool TryGetConnection(Guid id, out ManagedDataConnection connection) {
			// DataManager is looked up as a service rather than through the document, and its
			// absence reports no connection.
			DataManager dataManager = AnalysisApplication.GetService<DataManager>();
			if (dataManager == null) {
				connection = null;
				return false;
			}
			return dataManager.ManagedDataAccessPlan.DataConnections.TryGetConnection(id, out connection);
		}

		private class ExistingConnection {
			private readonly ManagedDataConnection dataConnection;

			public ExistingConnection(ManagedDataConnection dataConnection) {
				TypeId = dataConnection.ManagedDataConnectionLink.ManagedDataSource.DataSourceLink.TypeId;
				this.dataConnection = dataConnection;
			}

			public DataAdapterTypeIdentifier TypeId { get; }

			public JsonBundle ToJson(bool includeTypeDescription) {
				JsonBundle bundle = null;
				// Properties are read inside a snapshot of the connection, and the bundle is built
				// in the callback and returned after the snapshot is disposed.
				using (var snapshot = Snapshot<ManagedDataConnection>.Create(dataConnection)) {
					snapshot.Read(dc => {
						bundle = new JsonBundle {
							["title"] = dc.Name,
							["method"] = "OpenFromExistingConnection",
							["args"] = dc.Id.ToString(),
							["path"] = dc.LibraryItem?.Path,
							["description"] = dc.Description,
							["connectorTypeId"] = TypeId.Name,
							["itemType"] = InternalLibraryItemType.KnownType.DataConnection
						};
					});
				}
				// fileType is added only on request and comes from resources, not from the
				// connection.
				if (includeTypeDescription) {
					bundle["fileType"] = WebControlResources.ExistingConnection_TypeDescription;
				}
				return bundle;
			}
		}
	}
}
