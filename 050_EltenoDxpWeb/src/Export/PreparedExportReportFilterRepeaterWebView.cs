/*
 * Serves the web view of a prepared export report's filter repeater section. It builds a JSON
 * settings bundle from the repeater's filtering scheme, data table, column and values filter, and
 * hands that bundle to client script at initialization and again after edits. Read calls answer
 * column lookups and pass value-filter reads on to the repeater's values filter. Modify calls
 * change the model inside transactions and then push refreshed settings to the client. The
 * dataTable field is shared by GetSettings and the "Update" handler, and the base InvokeModifyImpl
 * runs before any handling here.
 */
using System;

using IR=Elteno.Dxp.Application.WebView.ReadResultExtensions;
using System.Collections.Generic;
using System.Text;

using Elteno.Dxp.Application.Export.PreparedExportReport;

using Elteno.Dxp.Data;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Application.WebView;
using System.Linq;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.DocumentModel;

using JsonBundle=Elteno.Dxp.Json.JsonBundle;
using JsonSerializer=Elteno.Dxp.Json.JsonSerializer;

namespace Elteno.Dxp.Web.Export {
	


	[DoNotUseOutsideAssembly]
	class PreparedExportReportFilterRepeaterWebView : PreparedExportReportRepeaterWebView<PreparedExportReportSectionFilterRepeater> {
		/// <summary>
		/// Element id of the client container for the values filter; it goes into the show and hide
		/// scripts and into the filter's Initialize and Update calls.
		/// </summary>
		const string ValuesFilterId = "currentValuesFilter";
		/// <summary>
		/// Last table resolved for the settings. It is kept across calls, so when the model has no
		/// column the earlier choice stays instead of falling back to the document's default table.
		/// </summary>
		DataTable dataTable;
		/// <summary>
		/// Shared context passed to every values-filter Read; ModifyControl passes a new context to
		/// Modify instead.
		/// </summary>
		readonly FilterViewContext filterViewContext=new FilterViewContext();
		
		public PreparedExportReportFilterRepeaterWebView(PreparedExportReportSectionFilterRepeater model, IdempotentAggregatedTransactionHandler transactionHandler)
			: base(model, transactionHandler) {
		}

		protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, PreparedExportReportSectionFilterRepeater snapshotNode) {
			base.GetInitializationScriptCore(scriptBuilder, snapshotNode);
			scriptBuilder.Append(GetInitScript(snapshotNode));
		}

		internal JsonBundle GetSettings(PreparedExportReportSectionFilterRepeater repeater,bool updateFilter) {
			JsonBundle info=new JsonBundle();
			FilteringScheme currentScheme=repeater.FilteringScheme;
			Document doc=repeater.Context.GetAncestor<Document>();
			DataColumn column=repeater.DataColumn;
			// With a column, its owning table is used. Without one, the cached table is reused,
			// and the document's default table is taken only when nothing is cached yet.
			if (column!=null) dataTable=column.Context.GetAncestor<DataTable>();
			else if (dataTable==null) dataTable=doc.Data.Tables.DefaultTableReference;
			info["filteringScheme"]=(currentScheme!=null?currentScheme.DocumentNodeId.ToString():null);
			info["dataTable"]=(dataTable!=null?dataTable.Id.ToString():null);
			info["column"]=(column!=null?column.Id.ToString():null);
			List<DataColumn> cols=PreparedExportReportSectionFilterRepeater.GetSupportedColumns(dataTable).ToList();
			// The current column is added even when GetSupportedColumns does not return it, so the
			// client list can still show the present selection.
			if (column!=null && !cols.Contains(column)) cols.Add(column);
			info["filteringSchemes"]=doc.FilteringSchemes.Select(fs => new JsonBundle() { { "value",fs.DocumentNodeId }, { "text",fs.FilteringSelectionReference.Name } }).ToArray();
			// A table that is left out of axis controls is still listed when it is the current
			// table.
			info["dataTables"]=doc.Data.Tables.Where(dt => dt.IncludeInAxisControls || dt.Equals(dataTable)).Select(t => new JsonBundle() { { "value",t.Id }, { "text",t.Name } }).ToArray();
			info["columns"]=cols.Select(c => new JsonBundle() { { "value",c.Id }, { "text",c.Name } }).ToArray();

			info["includeEmpty"]=!repeater.SkipValuesFilteredOutByOther;
			// Including empty values is offered only for a table that exists and is not external.
			info["allowIncludeEmpty"]=dataTable!=null && !dataTable.IsExternal;
			info["valuesFilterId"]=ValuesFilterId;
			if (repeater.ValuesFilter!=null) {
				// The values-filter init script is built only on request: at initialization, and
				// after "Update" when the column changed.
				if (updateFilter) {
					var valueFilterSb=new StringBuilder();
					valueFilterSb.Append("$('#{0}').show();".Printf(ValuesFilterId));
					repeater.ValuesFilter.FilterBase.Initialize(valueFilterSb,ValuesFilterId,RenderPurpose.Display,0);
					info["valuesFilterInitScript"]=valueFilterSb.ToString();
				}
				info["hasFilterValues"] = !repeater.ValuesFilter.FilterBase.FilterSelection.IsEmpty();
				// Level names and the unfold level are sent only for hierarchy filters. For
				// example, a hierarchy with three levels yields three display names, read at
				// indexes 0 to 2.
				HierarchyFilter filter=repeater.ValuesFilter.FilterBase as HierarchyFilter;
				if (filter!=null) {
					var names=new List<string>();
					IDataHierarchyMetaData metadata=filter.HierarchyColumnImpl.MetaData;
					for (int i=0;i<metadata.LevelCount;i++) names.Add(metadata.GetLevelDisplayName(i));
					info["hierarchyUnfoldLevel"]=repeater.HierarchyUnfoldLevel;
					info["hierarchyLevels"]=names.ToArray();
				}
			} else {
				// With no values filter, the client container is hidden.
				info["valuesFilterInitScript"]="$('#{0}').hide();".FormatInvariant(ValuesFilterId);
			}
			return info;
		}

		internal string GetInitScript(PreparedExportReportSectionFilterRepeater repeater) {
			// Asks for the full settings, including the filter init script, and wraps them in the
			// client initialize call keyed by this view's Id.
			JsonBundle args=GetSettings(repeater,true);	
			return "Elteno.Export.Prepared.FilterRepeater.initialize('{0}', {1});".FormatInvariant(Id,JsonSerializer.Serialize(args));
		}
		
		protected override IReadResult InvokeReadImpl(string method,string args,PreparedExportReportSectionFilterRepeater filterRepeater,WebView<PreparedExportReportSectionFilterRepeater>.ReadContext readContext) {
			// Both guids must parse and resolve to a table and a scheme. Otherwise the reply is an
			// empty bundle with no "columns" entry.
			if ("GetColumns".Equals(method,StringComparison.Ordinal)) {
				Document doc=filterRepeater.Context.GetAncestor<Document>();
				JsonBundle argObj=JsonBundle.Deserialize(args);
				Guid tableGuid,filteringSchemeGuid;
				DataTable table;
				FilteringScheme scheme;
				JsonBundle resultObj=new JsonBundle();
				if (argObj.TryGetGuid("dataTable",out tableGuid) && argObj.TryGetGuid("filteringScheme",out filteringSchemeGuid) &&
					doc.Data.Tables.TryGetValue(tableGuid,out table) && doc.FilteringSchemes.TryGetValue(filteringSchemeGuid,out scheme)) {
					resultObj["columns"]=PreparedExportReportSectionFilterRepeater.GetSupportedColumns(table).Select(c => new JsonBundle() { { "value",c.Id }, { "text",c.Name } }).ToArray();
				}
                return resultObj.AsReadResult();
			}
			// Args is a JSON array of entries holding an id and filter args. Each filter read
			// result is stored under its entry's id, so a repeated id keeps the last result. With
			// no values filter the call returns null.
			if ("BatchReadControl".Equals(method,StringComparison.Ordinal)) {
				if (filterRepeater==null || filterRepeater.ValuesFilter==null) return null;
				JsonBundle[] array=JsonSerializer.Deserialize<JsonBundle[]>(args);
				JsonBundle result=new JsonBundle();
				foreach (JsonBundle reply in array) {
					string id=reply.GetString("id", null);
					result[id] = filterRepeater.ValuesFilter.FilterBase.Read(reply.GetString("args",null),filterViewContext);
				}
                return result.AsReadResult();
            }
			// Returns null when there is no values filter or when the filter's read yields null.
			if ("ReadControl".Equals(method,StringComparison.Ordinal)) {
				if (filterRepeater.ValuesFilter==null) return null;
				JsonBundle argsObj=JsonBundle.Deserialize(args);
				JsonBundle result=filterRepeater.ValuesFilter.FilterBase.Read(argsObj.GetString("args",null),filterViewContext);
				if (result==null) return null;
				return result.AsReadResult();
			}
			return base.InvokeReadImpl(method,args,filterRepeater,readContext);
		}

		protected override void InvokeModifyImpl(string method, string args) {
			base.InvokeModifyImpl(method, args);
			// The requested level is capped at the hierarchy's level count; for example, 5 on a
			// three-level hierarchy stores 3. A missing value stores 0. For filters that are not
			// hierarchies, the call changes nothing.
			if ("UpdateUnfoldLevel".Equals(method,StringComparison.Ordinal)) {
				JsonBundle objectArgs=JsonBundle.Deserialize(args);
				if (Model.ValuesFilter!=null && Model.ValuesFilter.FilterBase is HierarchyFilter) {
					IDataHierarchyMetaData metadata=((HierarchyFilter)Model.ValuesFilter.FilterBase).HierarchyColumnImpl.MetaData;
					int hierarchyUnfoldLevel=objectArgs.GetInt("hierarchyUnfoldLevel",0);
					Model.HierarchyUnfoldLevel=Math.Min(hierarchyUnfoldLevel,metadata.LevelCount);
				}
			} else if ("Update".Equals(method,StringComparison.Ordinal)) {
				JsonBundle objectArgs=JsonBundle.Deserialize(args);
				StringBuilder sb=new StringBuilder();
				var schemeGuidObj=objectArgs.TryGetGuid("filteringScheme", out var filteringSchemeGuid);
				var tableGuidObj=objectArgs.TryGetGuid("dataTable", out var tableGuid);
                var columnGuidObj=objectArgs.TryGetGuid("column", out var columnGuid);
                bool includeEmpty=objectArgs.GetBool("includeEmpty",false);
				bool columnChanged=false;
				// All model changes happen in one transaction. A scheme, table or column that is
				// not found is set to null.
				Model.Transactions.ExecuteTransaction(()	=> {
					Document doc=Model.Context.GetAncestor<Document>();
					FilteringScheme scheme=doc.FilteringSchemes.FirstOrDefault(s => s.DocumentNodeId.Equals(filteringSchemeGuid));
					DataTable table=doc.Data.Tables.FirstOrDefault(t => t.Id.Equals(tableGuid));
					DataColumn column=(table==null?null:table.Columns.FirstOrDefault(c => c.Id.Equals(columnGuid)));
					Model.FilteringScheme=scheme;
					Model.SkipValuesFilteredOutByOther=!includeEmpty;
					// The table is cached so that GetSettings still reports it when the column is
					// null.
					dataTable=table;
					// A column counts as changed when the model had none, even if the new one is
					// also null. Only then does GetSettings rebuild the values-filter init script.
					if (Model.DataColumn == null || !Model.DataColumn.Equals(column)) {
						Model.DataColumn=column;
                        columnChanged = true;
					}
				});
				JsonBundle newObjectArgs=GetSettings(Model,columnChanged);
				sb.Append("Elteno.Export.Prepared.FilterRepeater.update({0});".FormatInvariant(JsonSerializer.Serialize(newObjectArgs)));
				Update(sb.ToString());
			} else if ("ModifyControl".Equals(method,StringComparison.Ordinal)) {
				if (Model.ValuesFilter==null) return;
				JsonBundle objArgs=JsonBundle.Deserialize(args);
				// Starts true and becomes false only when Modify reports no change; in that case
				// nothing is sent to the client.
				bool didModify=true;
				Model.Transactions.ExecuteTransaction(() => {
					didModify=Model.ValuesFilter.FilterBase.Modify(objArgs.GetString("args",null),new FilterViewContext());
				});
				if (!didModify) return;
				StringBuilder sb=new StringBuilder();
				// The clientGeneration sent by the client is passed on to the filter update and
				// defaults to 0.
				Model.ValuesFilter.FilterBase.Update(sb,ValuesFilterId,null,objArgs.GetInt("clientGeneration",0),0,false);
				// The filter update is sent on its own first; the builder is then cleared,
				// so the second update carries only the settings refresh.
				Update(sb.ToString());
				sb.Clear();
				
				// Passes false so that the settings refresh does not re-initialize the filter that
				// the update above already refreshed.
				JsonBundle renderArgs=GetSettings(Model,false);
				sb.Append("Elteno.Export.Prepared.FilterRepeater.update({0});".FormatInvariant(JsonSerializer.Serialize(renderArgs)));	
				Update(sb.ToString());
			}
		}
	}
}
