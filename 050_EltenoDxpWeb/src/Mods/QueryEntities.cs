/*
 * Query contexts that let mods read document data. Each one names the document changes that should
 * re-run its query through GetTrigger, returns its data as a JsonBundle through Read, and in some
 * cases accepts a Modify call. The read-only property context keeps the last seen value for each
 * event key in a dictionary that the caller shares with it. The table contexts share TableBundle,
 * so a single table and the list of tables serialize the same way. The tooltip context holds a
 * render-result handle: it reads through a clone of that handle and releases the handle on
 * Dispose.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
#nullable enable

namespace Elteno.Dxp.Web.Mods {
	/// <summary>
	/// Entity used for managing querying of readonly views. 
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ReadonlyPropertyQueryContext : ModQueryContext {
		readonly DocumentNodeHandle<DataPropertyContainer> container;
		readonly DocumentNodeHandle<DataProperty> property;
		/// <summary>
		/// Supplied by the caller, so other contexts can share it; it maps an event-filter key to
		/// the last property value reported for that key.
		/// </summary>
		readonly ConcurrentDictionary<string, object> valueCache;

		/// <summary>
		/// Private, so Create is the only way to build one, and Create checks that the property
		/// exists and is usable by mods.
		/// </summary>
		ReadonlyPropertyQueryContext(DataPropertyContainer container, DataProperty property, ConcurrentDictionary<string, object> valueCache) {
			this.container = new DocumentNodeHandle<DataPropertyContainer>(container);
			this.property = new DocumentNodeHandle<DataProperty>(property);
			this.valueCache = valueCache;
		}

		/// <summary>
		/// Throws InvalidOperation if no property has this name or if its data type is not valid
		/// for the mod API.
		/// </summary>
		public static ReadonlyPropertyQueryContext Create(DataPropertyContainer container, string name, ConcurrentDictionary<string, object> valueCache) {
			if (container.TryGetDataProperty(name, out DataProperty? prop)) {
				if (prop.IsValidDataPropertyDataTypeForModApi()) {
					return new ReadonlyPropertyQueryContext(container, prop, valueCache);
				}
				else {
					throw ExceptionHelper.InvalidOperation("Property '{0}' is not valid for usage in a Mod.", name);
				}
			}
			throw ExceptionHelper.InvalidOperation("Property '{0}' does not exist.", name);
		}

		public override Trigger GetTrigger() {
			return Trigger.CreateSubTreeTrigger(container.Node, typeof(ManagedDataProperty), ManagedDataProperty.PropertyNames.Value);
		}

		public override Func<bool> GetEventFilter(string key) {
			// TryAdd keeps any existing entry, so a second filter with the same key does not reset
			// the stored value.
			valueCache.TryAdd(key, container.Node[property.Node.Name]);
			string name = property.Node.Name;
			// The filter returns true only when the live value is a different object from the
			// cached one and TryUpdate swaps it in. TryUpdate only succeeds if the cache still
			// holds the value read a moment before, so when threads race only one of them reports
			// a given change. The comparison is by reference, so a new object that is equal in
			// value still counts as a change.
			return () => !ReferenceEquals(valueCache[key], container.LiveNode[name]) && valueCache.TryUpdate(key, container.LiveNode[name], valueCache[key]);
		}

		public override void Modify(JsonBundle args) => throw ExceptionHelper.InvalidOperation("Property {0} does not allow modification.", property.LiveNode.Name);

		public override JsonBundle Read() => PropertyQueryContext.ToBundle(property.Node, container.Node);
	}

	internal class TableQueryContext : ModQueryContext {
		readonly DataTable dataTable;
		readonly ModVisualization mod;
		readonly bool isMainTable;

		/// <summary>
		/// Lets the main-table trigger follow whichever table DataTableReference points to, using
		/// the triggers that GetTriggerForTable builds for that table.
		/// </summary>
		static readonly ReferenceTriggerDeclarer<DataTable> DataTableReferenceTrigger = new(GetTriggerForTable);

		public TableQueryContext(DataTable dataTable, ModVisualization mod, bool isMainTable) {
			this.dataTable = dataTable;
			this.mod = mod;
			this.isMainTable = isMainTable;
		}

		/// <summary>
		/// The main-table context watches the mod's DataTableReference, so it reacts when the main
		/// table is swapped; any other context watches only its own table.
		/// </summary>
		public override Trigger GetTrigger() {
			if (isMainTable) {
				return Trigger.CreateMutablePropertyTrigger(mod.Data, VisualizationData.PropertyNames.DataTableReference, DataTableReferenceTrigger);
			}

			return GetTriggerForTable(dataTable);
		}

		public override JsonBundle Read() => TableBundle(dataTable);

		/// <summary>
		/// Expects args shaped like {"value": {"action": "setAsMainTable"}}; the action is compared
		/// ordinally, and any other action throws.
		/// </summary>
		public override void Modify(JsonBundle args) {
			string action = args.GetBundle("value").GetString("action");
			if ("setAsMainTable".EqualsOrdinal(action))
				mod.Data.DataTableReference = dataTable;
			else
				throw ExceptionHelper.InvalidOperation($"Unknown action '{action}' in TableQueryContext.");
		}

		internal static Trigger GetTriggerForTable(DataTable table) {
			// Fires on changes to a column's visibility, name, properties or data type.
			Trigger colVisTrig = Trigger.CreateSubTreeTrigger(table, typeof(DataColumn), DataColumn.PropertyNames.Visible, DataColumn.PropertyNames.Name, DataColumn.PropertyNames.Properties, DataColumn.PropertyNames.DataType);
			Trigger colTrig = Trigger.CreateSubTreeTrigger(table, typeof(DataColumnCollection), DataColumnCollection.PropertyNames.Items);
			Trigger dataPropTrig = Trigger.CreateSubTreeTrigger(table.DataPropertyContainer, typeof(DataProperty), DataProperty.PropertyNames.Value);
			Trigger propTrig = Trigger.CreatePropertyTrigger(table, DataTable.PropertyNames.Name, DataTable.PropertyNames.IncludeInAxisControls, DataTable.PropertyNames.PrimaryKey);
			// Combines the table's own Name, IncludeInAxisControls and PrimaryKey, the value of
			// any data property, column changes, and columns being added or removed.
			return Trigger.CreateCompositeTrigger(propTrig, dataPropTrig, colVisTrig, colTrig);
		}

		internal static JsonBundle? TableBundle(DataTable dataTable) {
			// Hidden geocoding tables give null, so the items array in TablesQueryContext.Read
			// holds null entries for them.
			if (dataTable.IsHiddenGeocodingTable) {
				return null;
			}
			return new JsonBundle()
			   .Add("name", dataTable.Name)
			   .Add("columnCount", dataTable.Columns.Count)
			   .Add("id", dataTable.Id);
		}
	}

	internal class TablesQueryContext : ModQueryContext {
		readonly DataTableCollection collection;

		public TablesQueryContext(DataTableCollection collection) {
			this.collection = collection;
		}

		public override Trigger GetTrigger() {
			// Fires when tables are added to or removed from the collection, and when any table is
			// renamed.
			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(collection, DataTableCollection.PropertyNames.Items),
				Trigger.CreateSubTreeTrigger(collection, typeof(DataTable), DataTable.PropertyNames.Name));
		}

		public override JsonBundle Read() => new JsonBundle()
		   .Add("items", collection.Select(TableQueryContext.TableBundle).ToArray());
	}

	internal class TooltipDataViewQueryContext : ModQueryContext {
		readonly ModVisualization modVisualization;
		readonly int tooltipRowIndex;
		/// <summary>
		/// Nullable because Dispose clears it; after that, Read throws.
		/// </summary>
		DisposeHandle<ModDataRenderResult>? renderResultHandle;

		public TooltipDataViewQueryContext(ModVisualization modVisualization, DisposeHandle<ModDataRenderResult> renderResultHandle, int rowIndex) {
			this.modVisualization = modVisualization;
			this.tooltipRowIndex = rowIndex;
			this.renderResultHandle = renderResultHandle;
		}

		public override Trigger GetTrigger() => modVisualization.GetRenderTrigger();

		public override void Modify(JsonBundle actionArgs) => throw ExceptionHelper.InvalidOperation("Trying to modify tooltip.");

		public override JsonBundle Read() {
			using DisposeHandle<ModDataRenderResult>? handle = renderResultHandle?.Clone();
			if (handle is null) {
				throw ExceptionHelper.InvalidOperation("Attempt to access disposed data view.");
			}
			var res = new JsonBundle().Add("token", handle.Value.Token);
			res.Add("tooltip", handle.Value.GetRowTooltip(tooltipRowIndex));
			return res;
		}

		protected override void Dispose(bool disposing) {
			base.Dispose(disposing);
			// Calls the base first and then releases the handle; setting it to null turns a
			// repeated Dispose into a no-op.
			renderResultHandle?.Dispose();
			renderResultHandle = null;
		}
	}

	internal class UnmaterializedDataViewQueryContext : ModQueryContext {
		readonly ModVisualization modVisualization;
		/// <summary>
		/// Read returns only this token; no row data is produced.
		/// </summary>
		readonly long token;

		public UnmaterializedDataViewQueryContext(ModVisualization modVisualization, long token) {
			this.modVisualization = modVisualization;
			this.token = token;
		}

		public override Trigger GetTrigger() => modVisualization.GetRenderTrigger();

		public override JsonBundle Read() => new JsonBundle().Add("token", token);
	}
}
