/*
 * Drives the side navigation of a data canvas. It lists data tables and data functions matching a
 * search string under two expandable headers, and turns client commands into selection changes on
 * the canvas model. Header expand state and the search string are held only in this view, and
 * GetState combines them with the document's DataManager each time an "initialize" or "update"
 * event is raised. A change to the canvas's side navigation items triggers an update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Canvas;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Web.Forms.Data.Canvas
{
	using Elteno.Dxp.Data.Collections;
	using Elteno.Dxp.Data.DataFunctions;

	internal class SideNavigationWebView : WebView<DataCanvas>
	{
		/// <summary>
		/// Both headers are seeded as expanded in the constructor because GetState indexes this
		/// dictionary directly.
		/// </summary>
		readonly Dictionary<SideNavigation.HeaderType, bool> expandedHeaders = new Dictionary<SideNavigation.HeaderType, bool>();
		string searchString = string.Empty;

		public SideNavigationWebView(DataCanvas model)
			: base(model)
		{
			expandedHeaders.Add(SideNavigation.HeaderType.DataTables, true);
			expandedHeaders.Add(SideNavigation.HeaderType.DataFunctions, true);

			var sideNavItemsTrigger = Trigger.CreatePropertyTrigger(model, DataCanvas.PropertyNames.SideNavItems);
			AddEventHandler(Update, sideNavItemsTrigger);
		}

		protected override void OnUpdateRequired(bool isStreaming)
		{
			Update();
		}

		protected override void InvokeModifyImpl(string method, string args)
		{
			// Handled before the enum parse, so "Initialize" needs no Command member; it sends the
			// full state plus the current search string.
			if (method == "Initialize")
			{
				TriggerEvent("initialize", new SideNavigation.InitialState(GetState(), searchString));
				return;
			}

			SideNavigation.Command commandType = (SideNavigation.Command)Enum.Parse(typeof(SideNavigation.Command), method);
			switch (commandType)
			{
				case SideNavigation.Command.SelectDataTable:
					HandleSelectDataTable(SideNavigation.SelectArgs.FromJson(args).Id);
					break;
				case SideNavigation.Command.SelectDataFunction:
					HandleSelectDataFunction(SideNavigation.SelectArgs.FromJson(args).Id);
					break;
				case SideNavigation.Command.HeaderSelected:
					HandleHeaderSelected(SideNavigation.ExpandedChangedArgs.FromJson(args).Type);
					break;
				case SideNavigation.Command.HeaderExpanded:
					// Expanding and collapsing only record the state; no update event is raised
					// here.
					expandedHeaders[SideNavigation.ExpandedChangedArgs.FromJson(args).Type] = true;
					break;
				case SideNavigation.Command.HeaderCollapsed:
					expandedHeaders[SideNavigation.ExpandedChangedArgs.FromJson(args).Type] = false;
					break;
				case SideNavigation.Command.Search:
					// A new search re-filters both lists and pushes the result at once.
					searchString = SideNavigation.SearchArgs.FromJson(args).Value;
					Update();
					break;
				default:
					throw new EnumNotImplementedException<SideNavigation.Command>(commandType);
			}
		}

		private void HandleSelectDataTable(Guid id)
		{
			// An id not found among the tables leaves the active table unchanged; the same holds
			// for functions below.
			var dm = ((DocumentNode)Model).Context.GetAncestor<DataManager>();
			if (dm.Tables.TryGetValue(id, out DataTable table))
			{
				Model.ActiveTable = table;
			}
		}

		private void HandleSelectDataFunction(Guid id)
		{
			var dm = ((DocumentNode)Model).Context.GetAncestor<DataManager>();
			if (dm.DataFunctions.TryGetValue(id, out DataFunction dataFunction))
			{
				Model.ActiveDataFunction = dataFunction;
			}
		}

		private void HandleHeaderSelected(SideNavigation.HeaderType type)
		{
			// Selecting a header has an effect only for the tables header, and only while the
			// overview feature toggle is on.
			if (FeatureToggles.EnableDataTableOverview && type == SideNavigation.HeaderType.DataTables)
			{
				Model.SetDataTableOverviewActive();
			}
		}

		private void Update()
		{
			TriggerEvent("update", GetState());
		}

		private SideNavigation.State GetState()
		{
			var headers = new List<SideNavigation.Header>();

			var dm = ((DocumentNode)Model).Context.GetService<DataManager>();

			var tableItems = SearchableCollection.FindAll(searchString, dm.Tables)
				.Select(t =>
				{
					string tooltip = null;
					// A tooltip is built only when the description is non-blank: the name, a blank
					// line, then the description. Otherwise the tooltip stays null.
					if (!string.IsNullOrWhiteSpace(t.Properties.Description))
					{
						tooltip = t.Name + "\n\n" + t.Properties.Description;
					}
					return new SideNavigation.Item(t.Name, t.Id, t == Model.ActiveTable, tooltip);
				});
			var functionItems = SearchableCollection.FindAll(searchString, dm.DataFunctions)
				.Select(df =>
				{
					string tooltip = null;
					if (!string.IsNullOrWhiteSpace(df.DataFunctionDefinition.Description))
					{
						tooltip = df.Name + "\n\n" + df.DataFunctionDefinition.Description;
					}
					// Functions are identified by their document node id, while tables use their
					// Id.
					return new SideNavigation.Item(df.Name, ((DocumentNode)df).DocumentNodeId, df == Model.ActiveDataFunction, tooltip);
				});

			var tableItemsArray = tableItems.ToArray();
			// A header is omitted when no item matches, so a search matching nothing yields no
			// headers at all.
			if (tableItemsArray.Length > 0)
			{
				headers.Add(new SideNavigation.Header(Dxp.Web.WebControlResources.DataCanvas_SideNav_DataTables, SideNavigation.HeaderType.DataTables,
					expandedHeaders[SideNavigation.HeaderType.DataTables], tableItemsArray, Model.ActiveType == DataCanvasItemType.DataTable,
					(bool?)FeatureToggles.EnableDataTableOverview));
			}

			var functionItemsArray = functionItems.ToArray();
			if (functionItemsArray.Length > 0)
			{
				// Unlike the tables header, the functions header is always passed false for the
				// active flag and gets no toggle argument.
				headers.Add(new SideNavigation.Header(Dxp.Web.WebControlResources.DataCanvas_SideNav_DataFunctions, SideNavigation.HeaderType.DataFunctions,
					expandedHeaders[SideNavigation.HeaderType.DataFunctions], functionItemsArray, false));
			}


			return new SideNavigation.State(headers.ToArray());
		}
	}
}
