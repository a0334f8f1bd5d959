/*
 * Keeps JSON items for the current document's non-external data tables. The base class rebuilds
 * them when tables are added or removed, renamed, or change their IsExternal flag. Each item
 * carries the table id as a string, so TryGetExistingTable can later resolve the table in the
 * document's collection.
 */
using System;
using System.Linq;
using log4net;
using Elteno.Dxp.Application;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web {

	internal sealed class CurrentDocumentDataTables : CurrentDocumentData {

		private static readonly ILog Logger = LogManager.GetLogger(typeof(CurrentDocumentDataTables));

		private volatile ImmutableList<JsonBundle> existingTables = new ImmutableList<JsonBundle>(Array.Empty<JsonBundle>());

		public CurrentDocumentDataTables(AnalysisApplication analysisApplication) : base(analysisApplication) { }

		/// <summary>
		/// Returns the shared list itself, which is whichever list OnChangedCore assigned last.
		/// </summary>
		public ImmutableList<JsonBundle> GetExistingTablesJson() {
			return existingTables;
		}

		public bool TryGetExistingTable(Guid id, out DataTable table) {
			Document analysisDocument = AnalysisApplication.Document;
			// Fails with a logged warning when no document is open or the id is not among its
			// tables.
			if (analysisDocument != null && analysisDocument.Data.Tables.TryGetValue(id, out DataTable dt)) {
				table = dt;
				return true;
			}
			Logger.Warn("Could not find the table in the document.");
			table = null;
			return false;
		}

		protected override void OnChangedCore() {
			// Starts empty, so with no document open the refresh leaves an empty list.
			ImmutableList<JsonBundle> newTables = new ImmutableList<JsonBundle>(Array.Empty<JsonBundle>());
			var dataManager = AnalysisApplication.Document?.Data;
			if (dataManager != null) {
				// External tables are excluded, so a table that becomes external drops out at the
				// next refresh.
				newTables = new ImmutableList<JsonBundle>(dataManager.Tables.Where(t => !t.IsExternal).Select(CreateJsonItem));
			}
			existingTables = new ImmutableList<JsonBundle>(newTables);
		}

		protected override Trigger CreateTrigger(Document analysisDocument) {
			DataTableCollection dataTableCollection = analysisDocument.Data.Tables;
			// Watches Name and IsExternal because they are the table properties that change an
			// item's title or whether it is listed.
			return Trigger.CreateCompositeTrigger(Trigger.CreatePropertyTrigger(dataTableCollection, DataTableCollection.PropertyNames.Items), Trigger.CreateSubTreeTrigger(dataTableCollection, typeof(DataTable), DataTable.PropertyNames.Name, DataTable.PropertyNames.IsExternal));
		}

		private static JsonBundle CreateJsonItem(DataTable table) {
			JsonBundle json = new JsonBundle();
			json["id"] = table.Id.ToString();
			json["title"] = table.Name;
			json["method"] = "OpenFromExistingTable";
			json["enabled"] = true;
			return json;
		}
	}
}
